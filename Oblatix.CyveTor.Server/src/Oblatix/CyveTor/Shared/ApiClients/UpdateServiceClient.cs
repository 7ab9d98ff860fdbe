using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.ApiClients
{
    /// <summary>
    /// Asks the update service for the latest released version: its answer is JSON such as
    /// {"version": "2.5.0"}.
    /// </summary>
    public class UpdateServiceClient
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public async Task<Version> GetLatestVersionAsync(string url, CancellationToken cancellationToken)
        {
            var answer = await HttpClient.GetStringAsync(url, cancellationToken).ConfigureAwait(false);
            return Version.Parse((string)JObject.Parse(answer)["version"]);
        }
    }
}
