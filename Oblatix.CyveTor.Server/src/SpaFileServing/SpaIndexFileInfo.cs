/*
 * In-memory index page: each read stream inserts the path base into the stored content at the
 * given character position and encodes the result as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Extensions.FileProviders;

namespace Oblatix.CyveTor.Server.SpaFileServing;

public class SpaIndexFileInfo : IFileInfo
{
    private const string PathBaseKeyword = "{PathBase}";
    private readonly string _content;
    private readonly string _pathBase;
    private readonly int _pathBasePosition;

    public SpaIndexFileInfo(string name, string content, string pathBase, int pathBasePosition)
    {
        _content = content;
        _pathBase = pathBase;
        _pathBasePosition = pathBasePosition;
        // The sum of the two UTF-8 byte counts matches the number of bytes CreateReadStream
        // produces after insertion.
        Length = Encoding.UTF8.GetByteCount(content) + Encoding.UTF8.GetByteCount(pathBase);
        Name = name;
        // Set when this object is created, not taken from the file on disk.
        LastModified = DateTimeOffset.Now;
    }

    public bool Exists => true;

    public long Length { get; }

    /// <summary>
    /// There is no file on disk, so consumers must read through CreateReadStream.
    /// </summary>
    public string PhysicalPath => null;

    public string Name { get; }

    public DateTimeOffset LastModified { get; }

    public bool IsDirectory => false;
        
    public Stream CreateReadStream()
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(_content.Insert(_pathBasePosition, _pathBase)));
    }
}
