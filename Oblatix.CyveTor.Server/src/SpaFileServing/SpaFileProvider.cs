/*
 * Serves files from a physical root for the SPA default page, but rewrites index.html so the
 * request's PathBase is inserted into its <base href>. The index file is read once, with one
 * character removed right after the `<base href="` marker. A SpaIndexFileInfo is built per
 * normalised path base and kept in an LRU cache of 1000 entries. Requests with an empty or "/"
 * path base get the physical file unchanged. Directory listing and watching throw
 * NotSupportedException.
 */
using System;
using System.IO;
using Oblatix.CyveTor.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;

namespace Oblatix.CyveTor.Server.SpaFileServing;

public class SpaFileProvider : IFileProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PhysicalFileProvider _fileProvider;
    /// <summary>
    /// Loaded on first use and then reused for every path base, so later changes to the file on
    /// disk are not picked up.
    /// </summary>
    private string _indexFileContent;
    private int _indexFilePathBasePosition;
    /// <summary>
    /// Keyed by the path base with its trailing slash, holding at most 1000 entries.
    /// </summary>
    private readonly LruCache<string, IFileInfo> _indexFileInfoCache = new LruCache<string, IFileInfo>(1000);

    public SpaFileProvider(string root, IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
        _fileProvider = new PhysicalFileProvider(root);
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        var fileInfo = _fileProvider.GetFileInfo(subpath);
        // Matching is by file name only.
        if (fileInfo.Exists && fileInfo.Name == "index.html")
        {
            return CreateIndexFileInfo(fileInfo);
        }
        return fileInfo;
    }

    public IDirectoryContents GetDirectoryContents(string subpath)
    {
        throw new NotSupportedException();
    }

    public IChangeToken Watch(string filter)
    {
        throw new NotSupportedException();
    }

    private IFileInfo CreateIndexFileInfo(IFileInfo file)
    {
        void EnsureIndexFileContentLoaded()
        {
            if (_indexFileContent != null)
            {
                return;
            }
            using (var stream = file.CreateReadStream())
            using (var reader = new StreamReader(stream))
            {
                var content = reader.ReadToEnd();
                // Position of the first character of the href value; a marker at index 40 gives
                // 52. If the marker is absent, IndexOf returns -1 and the position becomes 11.
                _indexFilePathBasePosition = content.IndexOf("<base href=\"", StringComparison.Ordinal) + "<base href=\"".Length;
                _indexFileContent = content.Remove(_indexFilePathBasePosition, 1);
            }
        }

        // Needs an active HttpContext, since PathBase is read from the current request.
        var pathBase = (string)_httpContextAccessor.HttpContext.Request.PathBase;
        // With no path base to insert, the physical file is returned and nothing is loaded or
        // cached.
        if (string.IsNullOrEmpty(pathBase) || pathBase == "/")
        {
            return file;
        }
        // Normalising the trailing slash makes "/app" and "/app/" share one cache entry, both
        // inserting "/app/".
        if (!pathBase.EndsWith("/"))
        {
            pathBase += "/";
        }
            
        if (!_indexFileInfoCache.TryGetValue(pathBase, out var indexFile))
        {
            EnsureIndexFileContentLoaded();
            indexFile = new SpaIndexFileInfo(file.Name, _indexFileContent, pathBase, _indexFilePathBasePosition);
            _indexFileInfoCache[pathBase] = indexFile;
        }
        return indexFile;
    }
}
