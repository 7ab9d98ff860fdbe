using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal class IntegrityCheck
{
    internal static unsafe void Verify()
    {
        Module module = typeof(IntegrityCheck).Module;
        byte* baseAddress = (byte*)Marshal.GetHINSTANCE(module);

        if ((IntPtr)baseAddress == new IntPtr(-1))
            return;

        string name = module.FullyQualifiedName;
        bool fileLayout = name.Length > 0 && name[0] == '<';

        byte* ntHeaders = baseAddress + *(uint*)(baseAddress + 60);
        ushort sectionCount = *(ushort*)(ntHeaders + 6);
        ushort optionalHeaderSize = *(ushort*)(ntHeaders + 20);
        uint* section = (uint*)(ntHeaders + 24 + optionalHeaderSize);

        uint h0 = 1146690384u;
        uint h1 = 1175922637u;
        uint h2 = 876381401u;
        uint h3 = 677354755u;
        uint expected = 0u;

        for (int index = 0; index < sectionCount; index++)
        {
            uint nameKey = section[0] * section[1];
            section += 2;

            if (nameKey == 2381882584u || nameKey == 1118119882u)
            {
                uint wordCount = section[0] >> 2;
                uint* data = (uint*)(baseAddress + (fileLayout ? section[3] : section[1]));

                if (nameKey == 2381882584u)
                {
                    data += 2;
                    wordCount -= 3;
                }

                for (uint k = 0; k < wordCount; k++)
                {
                    uint next = (h0 ^ *data++) + (h1 + h2) + h3;
                    h0 = h1;
                    h1 = h2;
                    h2 = h3;
                    h3 = next;
                }

                if (nameKey == 2381882584u)
                    expected = *data;
            }

            section += 8;
        }

        if (expected != h3)
            Fail();
    }

    internal static void Fail()
    {
        Environment.FailFast(null);
    }
}
