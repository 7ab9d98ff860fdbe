using System;
using System.IO;
using System.Reflection;

internal class EmbeddedAssemblyResolver
{
    private static Assembly loadedAssembly;

    private static object syncRoot;

    private static int initialized;

    private static string[] resourceNames;

    private static NameDecoder nameDecoder;

    static EmbeddedAssemblyResolver()
    {
        syncRoot = new object();
        nameDecoder = new NameDecoder(DecodeName);
    }

    public static void Initialize()
    {
        if (initialized == 0)
        {
            lock (syncRoot)
            {
                if (initialized == 0)
                {
                    AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
                    initialized = 1;
                }
            }
        }
    }

    public static string DecodeName(int key)
    {
        char[] chars = "".ToCharArray();

        for (int i = chars.Length - 1; i >= 0; i--)
            chars[i] = (char)(chars[i] ^ 90 ^ key);

        return new string(chars);
    }

    public static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
    {
        return Resolve(args.Name);
    }

    private static Assembly Resolve(string name)
    {
        if (resourceNames == null)
        {
            lock (syncRoot)
            {
                try
                {
                    if (resourceNames == null)
                    {
                        Stream stream = typeof(EmbeddedAssemblyResolver).Assembly.GetManifestResourceStream(nameDecoder(133));
                        if (stream != null)
                            loadedAssembly = LoadAssembly(stream);
                    }
                }
                catch
                {
                }
            }
        }

        if (resourceNames == null)
            return null;

        string[] names = resourceNames;
        for (int i = 0; i < names.Length; i++)
        {
            if (string.Equals(name, names[i], StringComparison.OrdinalIgnoreCase))
                return loadedAssembly;
        }

        return null;
    }

    private static Assembly LoadAssembly(Stream stream)
    {
        BinaryReader reader = new BinaryReader(akg.ift(stream));

        int count = reader.ReadInt32() ^ 963522012;
        string[] names = new string[count];

        for (int i = 0; i < count; i++)
        {
            string encoded = reader.ReadString();
            char[] chars = new char[encoded.Length];

            for (int j = 0; j < chars.Length; j++)
                chars[j] = (char)(encoded[j] ^ 3654);

            names[i] = new string(chars);
        }

        resourceNames = names;

        int length = reader.ReadInt32() ^ 1318617942;
        byte[] data = new byte[length];
        reader.Read(data, 0, length);
        return Assembly.Load(data);
    }

    private delegate string NameDecoder(int key);
}
