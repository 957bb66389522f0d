using System.Text;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.Compression;
using DentalConfig.RenderEffectSettings.Parameters;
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
    public void Sha256OfAFileEqualsThatOfItsTextAndAMissingFileIsAnError()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        try
        {
            var fromFile = HashUtil.CreateSHA256HashFromFileContent(file);
            Assert.True(fromFile.Success);
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", fromFile.Result);
            Assert.Equal(fromFile.Result, HashUtil.CreateSHA256FromString("abc").Result);
        }
        finally
        {
            File.Delete(file);
        }

        Assert.False(HashUtil.CreateSHA256HashFromFileContent(file).Success);
    }

    [Fact]
    public void CompressedBytesDecompressToTheOriginal()
    {
        byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("crown;bridge;inlay;", 200)));

        byte[] packed = Compressor.CompressBytes(data);

        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, Compressor.DecompressBytes(packed));
    }

    [Fact]
    public void GenericParametersCloneWithNameAndValueAndKeepUnsetBoundsOutOfTheXml()
    {
        var color = new ColorParameter { ShortName = "Gingiva", TypedValue = System.Drawing.Color.FromArgb(128, 255, 0, 0) };
        var colorCopy = (ColorParameter)color.Clone();
        Assert.Equal("Gingiva", colorCopy.ShortName);
        Assert.Equal(System.Drawing.Color.FromArgb(128, 255, 0, 0).ToArgb(), colorCopy.TypedValue.ToArgb());

        var vec = new Vec3Parameter(1.5, 0, 2, 2.5, double.NaN, double.NaN, 3.5, double.NaN, 9) { ShortName = "Offset" };
        var serializer = new XmlSerializer(typeof(Vec3Parameter));
        var xml = new StringWriter();
        serializer.Serialize(xml, vec.Clone());
        Assert.DoesNotContain("y_min", xml.ToString());

        var read = (Vec3Parameter)serializer.Deserialize(new StringReader(xml.ToString()));
        Assert.Equal("Offset", read.ShortName);
        Assert.Equal((1.5, 0.0, 2.0, 2.5, 3.5, 9.0), (read.x, read.x_min, read.x_max, read.y, read.z, read.z_max));
        Assert.True(double.IsNaN(read.y_min) && double.IsNaN(read.z_min));
    }
}
