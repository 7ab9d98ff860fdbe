/*
 * Copies one stream into another in 81920-byte chunks, and also declares an index pair and a Hex
 * or Base32 choice.
 */
using System.IO;

internal static class StreamCopier
{
	public static void Copy(Stream source, Stream target)
	{
		byte[] buffer = new byte[81920];
		while (true)
		{
			int bytesRead = source.Read(buffer, 0, buffer.Length);
			// A read of zero bytes marks the end of the source stream.
			if (bytesRead <= 0)
			{
				break;
			}
			target.Write(buffer, 0, bytesRead);
		}
	}
}

internal struct IndexRange
{
	public int Start;

	public int End;
}

internal enum EncodingFormat
{
	Hex,
	Base32
}
