/*
 * Compresses and decompresses whole byte arrays in memory as raw deflate data, adding no header or
 * checksum of its own.
 */
using System.IO;
using System.IO.Compression;

namespace DentalConfig.Compression
{
    // https://forums.actian.com/rwt/FAQ%20-%20JARs,%20JDBC%20Drivers,%20NuGet,%20Python,%20Spark,%20PHP,%20.NET/Actian_Zen_JDBC_Driver_Java_Code_Sample_-_Compression__Array__XML___BLOB_support

    public static class Compressor
    {
        public static byte[] CompressBytes(byte[] data)
        {
            using (MemoryStream msLoc = new MemoryStream()) {
                using (MemoryStream ms = new MemoryStream(data)) {
                    // The deflate stream must be disposed before ToArray so that its final block
                    // is written into msLoc. Disposing it also closes msLoc, but
                    // MemoryStream.ToArray still works on a closed stream.
                    using (DeflateStream deflated = new DeflateStream(msLoc, CompressionMode.Compress)) {
                        ms.CopyTo(deflated);
                    }
                    return msLoc.ToArray();
                }
            }
        }

        public static byte[] DecompressBytes(byte[] data)
        {
            using (MemoryStream msLoc = new MemoryStream()) {
                using (MemoryStream ms = new MemoryStream(data)) {
                    // Input that is not valid deflate data makes CopyTo throw.
                    using (DeflateStream deflated = new DeflateStream(ms, CompressionMode.Decompress)) {
                        deflated.CopyTo(msLoc);
                    }
                    return msLoc.ToArray();
                }
            }
        }
    }
}
