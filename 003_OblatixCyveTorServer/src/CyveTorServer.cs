using System.IO;

internal static class StreamCopier
{
	public static void Copy(Stream source, Stream target)
	{
		byte[] array = new byte[81920];
		while (true)
		{
			byte[] buffer = array;
			int num = source.Read(buffer, 0, buffer.Length);
			// A read of zero bytes or fewer ends the copy; neither stream is flushed, closed or
			// rewound here.
			if (num <= 0)
			{
				break;
			}
			target.Write(array, 0, num);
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
