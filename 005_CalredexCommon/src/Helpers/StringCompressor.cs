/*
 * Converts text to and from GZip-compressed bytes, using UTF-8 in both directions.
 */
using System.IO.Compression;
using System.Text;

namespace Calredex.Common.Helpers
{
    public static class StringCompressor
    {
        public static byte[] CompressString(string text)
        {
            using var output = new MemoryStream();
            // Disposing the GZipStream before ToArray writes the final block and trailer. ToArray
            // still works on the MemoryStream after it is closed.
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }

            return output.ToArray();
        }

        public static string DecompressString(byte[] compressed)
        {
            using var gzip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
