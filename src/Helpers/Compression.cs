/*
 * Gzip-compresses a string or byte array into a caller's stream and decompresses such data back,
 * using UTF-8 for text on both sides. Every GZipStream here leaves the caller's stream open. After
 * GZip into a MemoryStream, the caller must rewind it before calling GUnZip.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace beldato.Helpers
{
    public class Compression
    {
        public static void GZip(Stream stream, string data)
        {
            var bytes = Encoding.UTF8.GetBytes(data);
            GZip(stream, bytes);
        }

        public static void GZip(Stream stream, byte[] data)
        {
            // Disposing the GZipStream writes the gzip trailer, so the output is incomplete until
            // this block ends.
            using (var gZipStream = new GZipStream(stream, CompressionMode.Compress, true))
            {
                gZipStream.Write(data, 0, data.Length);
            }
        }

        public static string GUnZipToString(Stream stream)
        {
            var bytes = GUnZip(stream);
            return Encoding.UTF8.GetString(bytes);
        }

        public static byte[] GUnZip(Stream stream)
        {
            using (var decompressionStream = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    decompressionStream.CopyTo(decompressedStream);
                    // final bytes
                    return decompressedStream.ToArray();
                }
            }
        }
    }
}
