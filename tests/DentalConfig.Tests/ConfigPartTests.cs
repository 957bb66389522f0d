using System.Text;
using DentalConfig;
using DentalConfig.Compression;
using Xunit;

namespace DentalConfig.Tests;

public class ConfigPartTests
{
    [Fact]
    public void Fnv1aHashesGiveTheKnownDigestAndStartAfreshForEachInput()
    {
        byte[] a = Encoding.ASCII.GetBytes("a");
        using var fnv64 = new Fnv1a64();
        Assert.Equal(0xaf63dc4c8601ec8cUL, BitConverter.ToUInt64(fnv64.ComputeHash(a)));
        // A second input is hashed from the offset again, not from the first input's state.
        Assert.Equal(0xaf63dc4c8601ec8cUL, BitConverter.ToUInt64(fnv64.ComputeHash(a)));

        using var fnv32 = new Fnv1a32Folding();
        Assert.Equal(0xaf63dc4cU ^ 0x8601ec8cU, BitConverter.ToUInt32(fnv32.ComputeHash(a)));
    }

    [Fact]
    public void CompressedBytesDecompressToTheOriginal()
    {
        byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("crown;bridge;inlay;", 200)));

        byte[] packed = Compressor.CompressBytes(data);

        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, Compressor.DecompressBytes(packed));
    }
}
