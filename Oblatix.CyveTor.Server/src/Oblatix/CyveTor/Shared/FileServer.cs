using System;
using System.IO;

namespace Oblatix.CyveTor.Shared
{
    public static class FileServer
    {
        /// <summary>
        /// The web root that the program ships beside its binaries.
        /// </summary>
        public static string ContentFolder { get; } = Path.Combine(AppContext.BaseDirectory, "wwwroot");
    }
}
