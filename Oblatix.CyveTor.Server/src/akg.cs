using System;
using System.IO;

/// <summary>
/// Unpacks the program's hidden resources; the unpacking is not part of this build.
/// </summary>
internal static class akg
{
    internal static Stream ift(Stream stream)
    {
        throw new NotSupportedException();
    }
}
