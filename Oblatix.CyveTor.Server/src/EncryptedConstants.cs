using System;
using System.IO;
using System.Reflection;

internal class EncryptedConstants
{
    public static int GetInt32(int index)
    {
        return ConstantTable.Instance.Int32Values[index];
    }

    public static long GetInt64(int index)
    {
        return ConstantTable.Instance.Int64Values[index];
    }

    public static float GetSingle(int index)
    {
        return ConstantTable.Instance.SingleValues[index];
    }

    public static double GetDouble(int index)
    {
        return ConstantTable.Instance.DoubleValues[index];
    }

    public static Array ReadArray(byte[] data)
    {
        using (Stream stream = akg.ift(new MemoryStream(data)))
            return ConstantTable.Deserialize(stream);
    }

    public static string GetResourceName()
    {
        char[] array = "Oblatix.CyveTor.Server".ToCharArray();

        for (int i = array.Length - 1; i >= 0; i--)
            array[i] = (char)(array[i] ^ 86);

        return new string(array);
    }

    private sealed class ConstantTable
    {
        private static readonly ResourceNameProvider resourceNameProvider;

        public static readonly ConstantTable Instance;

        internal int[] Int32Values;

        internal long[] Int64Values;

        internal float[] SingleValues;

        internal double[] DoubleValues;

        static ConstantTable()
        {
            resourceNameProvider = new ResourceNameProvider(GetResourceName);
            Instance = new ConstantTable();
        }

        private ConstantTable()
        {
            Stream stream = akg.ift(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
            Load(stream);
        }

        private void Load(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            int count = reader.ReadInt32() ^ 0x7C6DFBCF;
            if (count > 0)
            {
                Int32Values = new int[count];
                while (--count >= 0)
                    Int32Values[count] = reader.ReadInt32() ^ 0x22114D69;
            }

            count = reader.ReadInt32() ^ 0x5A89B096;
            if (count > 0)
            {
                Int64Values = new long[count];
                while (--count >= 0)
                    Int64Values[count] = reader.ReadInt64() ^ 0x6819D3F4;
            }

            count = reader.ReadInt32() ^ 0x5102862E;
            if (count > 0)
            {
                SingleValues = new float[count];
                while (--count >= 0)
                    SingleValues[count] = reader.ReadSingle();
            }

            count = reader.ReadInt32() ^ 0x64B531AE;
            if (count > 0)
            {
                DoubleValues = new double[count];
                while (--count >= 0)
                    DoubleValues[count] = reader.ReadDouble();
            }
        }

        internal static Array Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            string typeName = reader.ReadString();
            int length = reader.ReadInt32() ^ 0x5A141932;
            byte kind = reader.ReadByte();
            Type elementType = Type.GetType(typeName, true);

            if (kind == 1)
            {
                byte[] bytes = new byte[length];
                reader.Read(bytes, 0, length);
                return bytes;
            }

            if (kind == 2)
                return reader.ReadChars(length);

            Array array = Array.CreateInstance(elementType, length);
            Fill(kind, array, length, reader);
            return array;
        }

        private static void Fill(byte kind, Array array, int length, BinaryReader reader)
        {
            for (int i = 0; i < length; i++)
            {
                object value;

                switch (kind)
                {
                    case 3:
                        value = reader.ReadBoolean();
                        break;
                    case 4:
                        value = reader.ReadDouble();
                        break;
                    case 5:
                        value = reader.ReadInt16();
                        break;
                    case 6:
                        value = reader.ReadInt32();
                        break;
                    case 7:
                        value = reader.ReadInt64();
                        break;
                    case 8:
                        value = reader.ReadSByte();
                        break;
                    case 9:
                        value = reader.ReadSingle();
                        break;
                    case 10:
                        value = reader.ReadUInt16();
                        break;
                    case 11:
                        value = reader.ReadUInt32();
                        break;
                    case 12:
                        value = reader.ReadUInt64();
                        break;
                    case 13:
                        value = reader.ReadDecimal();
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                array.SetValue(value, i);
            }
        }
    }

    private delegate string ResourceNameProvider();
}
