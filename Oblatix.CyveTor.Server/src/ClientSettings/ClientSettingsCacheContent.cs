/*
 * Pairs a serialized client settings payload with its ETag; both are fixed at construction and
 * read-only afterwards, so one instance is one snapshot.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Settings;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsCacheContent
{
    public string Content { get; }
    public string Etag { get; }

    public ClientSettingsCacheContent(string content, string etag)
    {
        Content = content;
        Etag = etag;
    }
}
