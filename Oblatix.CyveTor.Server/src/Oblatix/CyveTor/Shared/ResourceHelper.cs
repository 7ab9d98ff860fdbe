using System;
using System.IO;

namespace Oblatix.CyveTor.Shared
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Reads an embedded resource of this assembly by its logical name; a missing one throws.
        /// </summary>
        public static string GetStringResource(string name)
        {
            using (var stream = typeof(ResourceHelper).Assembly.GetManifestResourceStream(name)
                ?? throw new InvalidOperationException($"Resource '{name}' not found."))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
