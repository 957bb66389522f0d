/*
 * Checks several independent DentalConfig parts: FNV-1a hashing, the SHA-256 helpers, byte
 * compression, parameter cloning and XML round trips, the feature-permission expression language,
 * cloud upload requests and CAM machine merging. Temporary files and folders that a test makes are
 * deleted at its end. The feature test reaches the internal parser through a reflection helper
 * that unwraps invocation exceptions, so the asserts see the parser's own exception type.
 */
using System.Text;
using System.Xml.Serialization;
using DentalConfig;
using DentalConfig.CloudStorage;
using DentalConfig.CAM;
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
        // The digest bytes are read as one 64-bit integer in BitConverter's machine byte order and
        // compared as a number.
        Assert.Equal(0xaf63dc4c8601ec8cUL, BitConverter.ToUInt64(fnv64.ComputeHash(a)));
        // A second input is hashed from the offset again, not from the first input's state.
        Assert.Equal(0xaf63dc4c8601ec8cUL, BitConverter.ToUInt64(fnv64.ComputeHash(a)));

        using var fnv32 = new Fnv1a32Folding();
        // The expected value is the 64-bit digest's upper 32 bits XORed with its lower 32 bits, so
        // the folding variant halves the 64-bit result.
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

        // Once the file is gone, the helper reports Success as false rather than throwing.
        Assert.False(HashUtil.CreateSHA256HashFromFileContent(file).Success);
    }

    [Fact]
    public void CompressedBytesDecompressToTheOriginal()
    {
        // The 19 characters repeated 200 times give 3800 very repetitive bytes, which must shrink.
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

        // The arguments run x, x_min, x_max, y, y_min, y_max, z, z_min, z_max, as the read-back
        // checks bear out. NaN marks an unset bound, so y has no bounds and z has only a maximum.
        var vec = new Vec3Parameter(1.5, 0, 2, 2.5, double.NaN, double.NaN, 3.5, double.NaN, 9) { ShortName = "Offset" };
        var serializer = new XmlSerializer(typeof(Vec3Parameter));
        var xml = new StringWriter();
        serializer.Serialize(xml, vec.Clone());
        // An unset bound is left out of the XML rather than written as NaN, and it reads back as
        // NaN.
        Assert.DoesNotContain("y_min", xml.ToString());

        var read = (Vec3Parameter)serializer.Deserialize(new StringReader(xml.ToString()));
        Assert.Equal("Offset", read.ShortName);
        Assert.Equal((1.5, 0.0, 2.0, 2.5, 3.5, 9.0), (read.x, read.x_min, read.x_max, read.y, read.z, read.z_max));
        Assert.True(double.IsNaN(read.y_min) && double.IsNaN(read.z_min));
    }

    /// <summary>
    /// The option validator reads ConfigBase.ApplicationSettings, whose WPF colour fields cannot
    /// load here, so the expressions go to the parser it calls (internal) directly.
    /// </summary>
    private static bool? EvaluateFeatureExpression(string expression, FeatureEnabledCheckDelegate check)
    {
        var parse = typeof(FeatureEnabledCheckDelegate).Assembly.GetType("DentalConfig.FeaturePermissionParser")!.GetMethod("Parse")!;
        object permission;
        try
        {
            permission = parse.Invoke(null, new object[] { expression, check });
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            // Reflection wraps whatever Parse throws in a TargetInvocationException. Rethrowing
            // the inner exception with its stack lets Assert.Throws see
            // FeatureExpressionParseException.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException!).Throw();
            // Not reached, but without it the compiler treats permission as possibly unassigned
            // below.
            throw;
        }
        // A null parse result gives null. Otherwise the object's Evaluate is called by reflection
        // and its result is unboxed.
        return permission == null ? null : (bool)permission.GetType().GetMethod("Evaluate")!.Invoke(permission, null)!;
    }

    [Fact]
    public void FeatureExpressionsCombineAndOrNotAndAnExpiredFeatureStaysOff()
    {
        // Implant never expires, Bridge expires in 30 days and Ortho expired yesterday. Any other
        // name, such as Model, is unlicensed.
        var licensed = new Dictionary<string, DateTime?>
        {
            ["Implant"] = null,
            ["Bridge"] = DateTime.Now.AddDays(30),
            ["Ortho"] = DateTime.Now.AddDays(-1),
        };
        FeatureEnabledCheckDelegate check = (string name, out DateTime? expiry) => licensed.TryGetValue(name, out expiry);

        // From these cases, a comma needs every name, a semicolon needs any one, and ! negates.
        // Implant,Model fails because Model is unknown.
        Assert.True(EvaluateFeatureExpression("Implant,Bridge", check));
        Assert.False(EvaluateFeatureExpression("Implant,Model", check));
        Assert.True(EvaluateFeatureExpression("Model;Implant", check));
        // True under either grouping: Model is false, Bridge is true, and !Ortho is true because
        // Ortho has expired.
        Assert.True(EvaluateFeatureExpression("Model;Bridge,!Ortho", check));
        Assert.True(EvaluateFeatureExpression("!Model", check));
        Assert.False(EvaluateFeatureExpression("!Implant", check));
        Assert.False(EvaluateFeatureExpression("Ortho", check));
        Assert.True(EvaluateFeatureExpression("Bridge", check));
        // A ! with no name after it is a parse error, not a false result.
        Assert.Throws<FeatureExpressionParseException>(() => EvaluateFeatureExpression("Implant,!", check));
    }

    [Fact]
    public void AnUploadRequestIsWrittenWithTheCollectedFilesAndReadsBack()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        string project = Path.Combine(root, "Case12");
        Directory.CreateDirectory(project);
        string scan = Path.Combine(project, "upper.stl");
        File.WriteAllText(scan, "solid");
        var collector = new CloudStorageUploadRequestFileCollector();
        // The scan goes in twice and a nonexistent file once, yet the request read back lists the
        // scan only once.
        collector.AddFilesToProject("Case12", new[] { scan, scan, Path.Combine(project, "missing.stl") });
        var service = new UploadRequestBasedCloudStorageTransferService(collector, "Cloud", Path.Combine(root, "requests"));

        var result = service.RequestUpload(new CloudStorageUploadRequest { ProjectName = "Case12", ProjectDirectory = project, RequestUuid = Guid.NewGuid() });

        Assert.True(result.Success);
        // One request file is written, named with the project name, a hyphen and further text.
        string file = Assert.Single(Directory.GetFiles(Path.Combine(root, "requests"), "Case12-*.cloudStorageUploadRequest"));
        CloudStorageUploadRequest read;
        using (var stream = File.OpenRead(file))
            read = (CloudStorageUploadRequest)new XmlSerializer(typeof(CloudStorageUploadRequest)).Deserialize(stream)!;
        Assert.Equal("Cloud", read.ProviderName);
        Assert.Equal(project, read.ProjectDirectory);
        Assert.Equal(new[] { scan }, read.Files);
        // The collected files went with the request; a request without a project folder is refused.
        Assert.Empty(collector.SelectFilesForProject("Case12"));
        Assert.False(service.RequestUpload(new CloudStorageUploadRequest { ProjectName = "Case12" }).Success);
        Directory.Delete(root, true);
    }

    [Fact]
    public void AMachineUpdateMergesMaintenanceByIdInPlaceAndTheMissingMachinesAreThoseTheNewListLacks()
    {
        var spindle = new CAMMaintenanceValue { ID = "Spindle", Value = "10" };
        var machine = new CAMMachine { Name = "A" };
        machine.Maintenance.Values.Add(spindle);
        machine.Maintenance.Values.Add(new CAMMaintenanceValue { ID = "Filter" });
        var reported = new CAMMachine { Name = "A" };
        reported.Maintenance.Values.Add(new CAMMaintenanceValue { ID = "Spindle", Value = "12" });
        reported.Maintenance.Values.Add(new CAMMaintenanceValue { ID = "Coolant" });

        // Maintenance merges by ID in the report's order. Spindle keeps its object and takes the
        // new value, Filter goes because the report lacks it, and Coolant is added.
        machine.Update(reported);

        Assert.Equal(new[] { "Spindle", "Coolant" }, machine.Maintenance.Values.Select(v => v.ID));
        Assert.Same(spindle, machine.Maintenance.Values[0]);
        Assert.Equal("12", spindle.Value);

        // The missing machines are those in the first list that are absent from the second, here
        // only A. The two separate B objects still match, so the comparison is not by reference.
        var missing = CAMMachine.GetMissingMachines(new List<CAMMachine> { machine, new CAMMachine { Name = "B" } }, new List<CAMMachine> { new CAMMachine { Name = "B" }, new CAMMachine { Name = "C" } });
        Assert.Same(machine, Assert.Single(missing));
    }
}
