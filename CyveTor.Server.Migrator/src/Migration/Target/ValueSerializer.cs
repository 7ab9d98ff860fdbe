/*
 * Turns entity values, or arrays of change DTOs, into gzip-compressed UTF-8 JSON bytes using
 * Newtonsoft's default settings rather than the camel-case document settings.
 */
using CyveTor.Server.Migrator.Migration.Target.Dto;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CyveTor.Server.Migrator.Migration.Target
{
    public static class ValueSerializer
    {
        public static byte[] Serialize(EntityValues values)
        {
            // Empty values yield null instead of a compressed empty object.
            if (values.IsEmpty)
                return null;

            var serializedValues = JsonConvert.SerializeObject(values);
            return Zip(Encoding.UTF8.GetBytes(serializedValues));
        }

        public static byte[] SerializeChanges(TargetChangeDto[] changes)
        {
            var serializedChanges = JsonConvert.SerializeObject(changes);
            return Zip(Encoding.UTF8.GetBytes(serializedChanges));
        }

        private static byte[] Zip(byte[] bytes)
        {
            using (var srcStream = new MemoryStream(bytes))
            using (var destStream = new MemoryStream())
            {
                // The gzip stream is disposed before destStream is read, because disposing writes
                // the final compressed block and footer.
                using (var gzipStream = new GZipStream(destStream, CompressionMode.Compress))
                    srcStream.CopyTo(gzipStream);
                return destStream.ToArray();
            }
        }
    }
}
