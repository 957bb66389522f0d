/*
 * Exercises library-part and configuration helpers through xUnit facts. The assembly metadata
 * tests read this test assembly's own file, so the marker types and the assembly-level names
 * attribute declared here are the very data those lookups find. FilteredLibrary and
 * GenericLibraryEntry are driven by small part classes whose DisplayInformation indexes define the
 * selection levels. Other facts cover the process-wide dependency locator, parsing of user-typed
 * numbers, INI reading, splitting of renderer reports, render effect overrides and Rx form JSON
 * export. A legal-document fetch runs against a local HttpListener that returns signed tokens.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using DentalConfig.GenericLibrary;
using DentalConfig.Reflection;
using Xunit;
using DentalConfig.Ioc;
using DentalConfig.RenderEffectSettings.Parameters;
using Microsoft.Extensions.DependencyInjection;
using DentalConfig.Compression;
using DentalConfig.LegalDocs.Infrastructure;
using DentalConfig.LegalDocs.Models;
using DentalConfig.LegalDocs.Services;
using DentalConfig.RxForm.JsonSerialization.Model;
using DentalConfig.RxForm.JsonSerialization;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text;
using System.Xml.Serialization;

[assembly: DentalConfig.Tests.LibraryPartTestNames(new[] { "a", "b" }, null)]

namespace DentalConfig.Tests;

/// <summary>
/// Marker interface that the metadata test searches for; the classes below are its expected and
/// excluded implementers.
/// </summary>
public interface ILibraryPartTestMarker { }

public class LibraryPartTestBase : ILibraryPartTestMarker { }

/// <summary>
/// Implements the marker only through its base class, so finding it shows that the lookup walks
/// base types.
/// </summary>
public class LibraryPartTestDerived : LibraryPartTestBase { }

/// <summary>
/// Abstract implementer: it is found only when LookupOptions sets IncludeAbstractTypes.
/// </summary>
public abstract class LibraryPartTestAbstract : ILibraryPartTestMarker { }

/// <summary>
/// Applied to this assembly with a string array and a null note, so the attribute-instance test can
/// rebuild both argument kinds.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public class LibraryPartTestNamesAttribute(string[] names, string note) : Attribute
{
    public string[] Names { get; } = names;
    public string Note { get; } = note;
}

public class LibraryPartTests
{
    [Fact]
    public void AssemblyMetadataFindsImplementersThroughBaseTypesAndReadsAssemblyAttributes()
    {
        // Loads the metadata of the running test assembly from its own file path; the using
        // declaration disposes it when the test ends.
        using var metadata = AssemblyMetadata.Load(typeof(LibraryPartTests).Assembly.Location);

        // With default options, the result is expected to hold exactly the base and derived
        // classes, with the abstract one left out. The names are sorted so the comparison does not
        // depend on metadata order.
        var implementers = metadata.GetTypesImplementingOrExtending(typeof(ILibraryPartTestMarker), LookupOptions.Default)
            .Select(t => t.FullName).OrderBy(n => n).ToList();
        var withAbstract = metadata.GetTypesImplementingOrExtending(typeof(ILibraryPartTestMarker), new LookupOptions { IncludeAbstractTypes = true });
        // Single throws if TargetFrameworkAttribute is absent or repeated; only the prefix of its
        // first fixed argument, the framework moniker string, is checked.
        var framework = metadata.GetAssemblyAttributes().Single(a => a.FullTypeName == typeof(TargetFrameworkAttribute).FullName);

        Assert.Equal(new[] { typeof(LibraryPartTestBase).FullName, typeof(LibraryPartTestDerived).FullName }, implementers);
        Assert.Contains(withAbstract, t => t.FullName == typeof(LibraryPartTestAbstract).FullName);
        Assert.StartsWith(".NETCoreApp", (string)framework.FixedArguments[0]);
    }

    [Fact]
    public void AnAssemblyAttributeWithAnArrayAndANullArgumentIsCreated()
    {
        using var metadata = AssemblyMetadata.Load(typeof(LibraryPartTests).Assembly.Location);

        // CreateAttributeInstance must pass the string array and the null note into the primary
        // constructor.
        var names = metadata.GetAssemblyAttributes().Single(a => a.FullTypeName == typeof(LibraryPartTestNamesAttribute).FullName)
            .CreateAttributeInstance<LibraryPartTestNamesAttribute>();

        Assert.Equal(new[] { "a", "b" }, names.Names);
        Assert.Null(names.Note);
    }

    /// <summary>
    /// Two selection levels: DisplayInformation index 0 groups by maker and index 1 by line.
    /// KeywordAttribute(1) gives level 1 its keyword, which is why identifiers hold LineKey values
    /// such as L rather than Long.
    /// </summary>
    public class Part
    {
        [DisplayInformation(0)] public string Maker { get; set; }
        [DisplayInformation(1)] public string Line { get; set; }
        [KeywordAttribute(1)] public string LineKey { get; set; }
    }

    /// <summary>
    /// Index 1 is skipped, so objects of this type have nothing on the type level; the sparse-level
    /// test depends on this gap.
    /// </summary>
    public class SparsePart
    {
        [DisplayInformation(0)] public string Maker { get; set; }
        [DisplayInformation(2)] public string Size { get; set; }
    }

    /// <summary>
    /// In-memory library where only Entries, AddEntries and ResetLibrary do real work; the load
    /// members throw NotSupportedException, so any call to them fails the test.
    /// </summary>
    private class PartLibrary : IGenericLibrary<Part>
    {
        public List<Part> Parts = new();
        public IEnumerable<Part> Entries => Parts;
        public event PropertyChangedEventHandler PropertyChanged;
        public void AddEntries(IEnumerable<Part> entriesToAdd) => Parts.AddRange(entriesToAdd);
        public KeywordAndDisplayInformation LastLoaded => default;
        public void LoadFolder(string path) => throw new NotSupportedException();
        public Task LoadFolderAsync(string path) => throw new NotSupportedException();
        public bool LoadFromFile(string path) => throw new NotSupportedException();
        public void ResetLibrary() => Parts.Clear();
        public object GetLibraryItemFromIdentifier(string identifier) => null;
    }

    [Fact]
    public void FilteredLibrarySelectsLevelByLevelStepsAndRestoresFromIdentifier()
    {
        var library = new PartLibrary();
        library.AddEntries(new[]
        {
            new Part { Maker = "Acme", Line = "Short", LineKey = "S" },
            new Part { Maker = "Acme", Line = "Long", LineKey = "L" },
            new Part { Maker = "Bolt", Line = "Mini", LineKey = "M" },
        });
        // The levels are built from the library entries in entry order; processed counts each
        // SelectionChangedAndEventsProcessed raised from here on.
        var filtered = new FilteredLibrary<Part>(library);
        var processed = 0;
        filtered.SelectionChangedAndEventsProcessed += (s, e) => processed++;

        // Selecting the first library, Acme, fills CurrentTypes with its two lines but selects no
        // object, because no line has been chosen yet.
        filtered.SelectedLibrary = filtered.LibraryNames.First();
        Assert.Equal(new[] { "Short", "Long" }, filtered.CurrentTypes.Select(t => t.DisplayInformation));
        Assert.Null(filtered.SelectedObject);

        // Choosing the last type, Long, completes the path to Parts[1]. The identifier joins the
        // maker keyword and the line keyword with an underscore, giving Acme_L.
        filtered.SelectedType = filtered.CurrentTypes.Last();
        Assert.Same(library.Parts[1], filtered.SelectedObject);
        Assert.Equal("Acme_L", filtered.ReconstructIdentifierFromSelection());

        // SelectNext moves across library boundaries, from Acme Long to Bolt Mini. Called again
        // with numLevelsSelectedFromCode 1, it is expected to leave the selection on Parts[2].
        filtered.SelectNext();
        Assert.Same(library.Parts[2], filtered.SelectedObject);
        filtered.SelectNext(numLevelsSelectedFromCode: 1);
        Assert.Same(library.Parts[2], filtered.SelectedObject);

        // The identifier is split back into keywords per level. The unknown line keyword X selects
        // no object and sets SelectedNonExistingValues instead of throwing.
        filtered.SelectBasedOnIdentifier("Acme_S");
        Assert.Same(library.Parts[0], filtered.SelectedObject);
        filtered.SelectBasedOnIdentifier("Acme_X");
        Assert.Null(filtered.SelectedObject);
        Assert.True(filtered.SelectedNonExistingValues);

        // Two objects with the same maker but different lines make a mixed selection, while the
        // library level still shows the maker they share.
        filtered.SelectedObjects.Add(library.Parts[0]);
        filtered.SelectedObjects.Add(library.Parts[1]);
        Assert.True(filtered.IsMixedSelection);
        Assert.Equal("Acme", filtered.SelectedLibrary?.Keyword);
        // The expected 8 is the sum of the events raised by every selection step above; adding or
        // removing a step changes it.
        Assert.Equal(8, processed);
    }

    [Fact]
    public void FilteredLibraryOfSparseLevelsSelectsAnObjectWithNothingOnTheMissingLevel()
    {
        // Built with a null library. Setting SelectedObject alone must derive each level from the
        // object's attributes.
        var filtered = new FilteredLibrary<SparsePart>(null);

        filtered.SelectedObject = new SparsePart { Maker = "Acme", Size = "5mm" };

        Assert.Equal("Acme", filtered.SelectedLibrary?.Keyword);
        // SparsePart has no level 1, so SelectedType stays null and index 2 lands in
        // SelectedSubType. The identifier skips the empty level: Acme_5mm, not Acme__5mm.
        Assert.Null(filtered.SelectedType);
        Assert.Equal("5mm", filtered.SelectedSubType?.Keyword);
        Assert.Equal("Acme_5mm", filtered.ReconstructIdentifierFromSelection());
    }

    [Fact]
    public void DependencyLocatorResolvesPlainAndKeyedServices()
    {
        var plain = new List<string> { "plain" };
        var keyed = new List<string> { "keyed" };
        var services = new ServiceCollection().AddSingleton(plain).AddKeyedSingleton("k", keyed);
        // The provider is set process-wide, and the last assertion shows that a second set throws
        // InvalidOperationException. This test therefore needs to be the first in the run to set
        // it.
        DependencyFactoryContainer.SetServiceProviderSingleton(services.BuildServiceProvider());

        Assert.Same(plain, DependencyLocator.GetDependency<List<string>>());
        Assert.Same(keyed, DependencyLocator.GetDependency<List<string>>("k"));
        // A key with no registration gives null instead of throwing.
        Assert.Null(DependencyLocator.GetDependency<List<string>>("other"));
        Assert.Throws<InvalidOperationException>(() => DependencyFactoryContainer.SetServiceProviderSingleton(services.BuildServiceProvider()));
    }

    [Fact]
    public void UserInputFloatAcceptsCommaAndPointAndKeepsTheValueOnFailure()
    {
        double value = 0;
        // A comma is read as the decimal separator: 1,5 gives 1.5.
        Assert.True(UserInputFloat.TryParse("1,5", ref value));
        Assert.Equal(1.5, value);
        // Surrounding spaces are ignored and exponent form is accepted: -2.25e1 is -22.5.
        Assert.True(UserInputFloat.TryParse(" -2.25e1 ", ref value));
        Assert.Equal(-22.5, value);
        // Mixing a thousands separator and a decimal point, as in 1,000.5, is rejected.
        Assert.False(UserInputFloat.TryParse("1,000.5", ref value));
        // Parse returns the given fallback when the text is not a number; there are float and
        // double overloads.
        Assert.Equal(3f, UserInputFloat.Parse("abc", 3f));
        Assert.Equal(7.5, UserInputFloat.Parse("abc", 7.5));
        // Values are rounded to the given digits and trailing zeros are dropped: 1.499999 at two
        // digits becomes 1.50, written as 1.5. -0.0001 rounds to zero and is written 0, without a
        // minus sign.
        Assert.Equal("1.5", UserInputFloat.ToString(1.499999, 2));
        Assert.Equal("0", UserInputFloat.ToString(-0.0001, 2));
    }

    [Fact]
    public void IniFileReadsDefaultAndNamedSections()
    {
        var path = Path.GetTempFileName();
        // The line before any section header, top=1, is expected in DefaultSection rather than in
        // a named section.
        File.WriteAllText(path, "top=1\r\n[Scanner]\r\nName=Alpha\r\nPort=7\r\n[Scanner2]\r\nName=Beta\r\n");
        var ini = new IniFile(path);

        Assert.True(ini.Init(out var error), error?.ToString());
        Assert.Equal("1", ini.DefaultSection["top"]);
        // GetSections matches section names against ^Scanner, which covers both Scanner and
        // Scanner2; their values come back in file order.
        Assert.Equal(new[] { "Alpha", "Beta" }, ini.GetSections("^Scanner").Select(s => s["Name"]));
        Assert.Equal("7", ini.Sections.Single(s => s.Name == "Scanner")["Port"]);
        File.Delete(path);
        // Once the file is deleted, Init returns false and hands back the FileNotFoundException
        // through its out parameter instead of throwing it.
        Assert.False(new IniFile(path).Init(out error));
        Assert.IsType<FileNotFoundException>(error);
    }

    [Fact]
    public void ARendererReportSplitsIntoVendorRendererAndVersionWithEmptyPartsWhereLinesAreMissing()
    {
        // Lines may end in CRLF or LF, and the prefix before each colon names the part. The
        // registry value joins vendor, renderer and version with " | ".
        NVDriverHelper.DriverInfoFromRendererString("GL_VENDOR:V\r\nGL_RENDERER:R 1\nGL_VERSION:4.6", out var vendor, out var renderer, out var version, out var registryValue);
        Assert.Equal(("V", "R 1", "4.6", "V | R 1 | 4.6"), (vendor, renderer, version, registryValue));
        // A report with only the renderer line leaves vendor and version as empty strings, not
        // null.
        NVDriverHelper.DriverInfoFromRendererString("GL_RENDERER:R 1", out vendor, out renderer, out version, out registryValue);
        Assert.Equal(("", "R 1", ""), (vendor, renderer, version));
        // Empty input gives four empty strings, including the registry value.
        NVDriverHelper.DriverInfoFromRendererString("", out vendor, out renderer, out version, out registryValue);
        Assert.Equal(("", "", "", ""), (vendor, renderer, version, registryValue));
    }
}

public class LibraryPartSettingsTests
{
    // RenderEffectSettings.Load/Save and OrthoRxFormJsonSerializer.Import go through ConfigBase,
    // whose static fields hold WPF types that cannot load here; what runs is tested.
    [Fact]
    public void RenderEffectSettingsOverrideMatchesByNameAndAppendsOnlyWhenAsked()
    {
        // The target starts with one int parameter; the source has an int with the same ShortName
        // plus an extra double.
        var target = new DentalConfig.RenderEffectSettings.RenderEffectSettings("Base");
        target.IntParameters.Add(new IntParameter { ShortName = "passes", TypedValue = 2 });
        var source = new DentalConfig.RenderEffectSettings.RenderEffectSettings("Glass");
        source.IntParameters.Add(new IntParameter { ShortName = "passes", TypedValue = 5 });
        source.DoubleParameters.Add(new DoubleParameter { ShortName = "alpha", TypedValue = 0.5 });

        // With onlyExistingSettings true, only parameters whose ShortName already exists in the
        // target are overwritten, so alpha is not added. RenderEffectName is also taken from the
        // source.
        target.OverrideSettingsFrom(source, null, onlyExistingSettings: true);
        Assert.Equal(5, target.IntParameters.Single().TypedValue);
        Assert.Empty(target.DoubleParameters);
        Assert.Equal("Glass", target.RenderEffectName);

        // With onlyExistingSettings false, the extra double is appended as a copy rather than as
        // the source's own instance.
        target.OverrideSettingsFrom(source, false, onlyExistingSettings: false);
        Assert.Equal(0.5, target.DoubleParameters.Single().TypedValue);
        Assert.NotSame(source.DoubleParameters[0], target.DoubleParameters[0]);
        // A small value is stored in exponent form ("1E-05") and reads back as itself.
        Assert.Equal(0.00001, new DoubleParameter { ShortName = "blur", TypedValue = 0.00001 }.TypedValue);
    }

    [Fact]
    public void RxFormExportWritesTheNamesImportReads()
    {
        // The nested General, Patient and Jaw objects are used without being assigned, so the new
        // root must create them.
        var form = new RxFormRoot();
        form.SolverenArtRx.General.PatientName = "Doe";
        form.SolverenArtRx.Patient.DateOfBirth = new DateTime(1984, 7, 12);
        // Upper-jaw teeth are keyed by tooth number; key 11 is written as the JSON property name
        // "11".
        form.SolverenArtRx.Jaw.Upper[11] = new RxTooth { Extracted = true };

        // Export writes camelCase names under a root property spelled solverenARTRX, and
        // GetProperty matches that spelling case-sensitively.
        var root = JsonDocument.Parse(OrthoRxFormJsonSerializer.Export(form)).RootElement.GetProperty("solverenARTRX");

        Assert.Equal("Doe", root.GetProperty("general").GetProperty("patientName").GetString());
        Assert.True(root.GetProperty("jaw").GetProperty("upper").GetProperty("11").GetProperty("extracted").GetBoolean());

        // Import's own JSON step with its options (its tooth check needs ConfigBase): the birth date reads back.
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) } };
        // Case-insensitive matching with the same options as Import maps the camelCase names back
        // onto the model properties.
        Assert.Equal(new DateTime(1984, 7, 12), root.Deserialize<SolverenArtRx>(options).Patient.DateOfBirth);
    }

    [Fact]
    public void RxFormExportWritesTheCreatedTimeAsUtc()
    {
        var form = new RxFormRoot();
        // 12:30 at an offset of +2 hours is 10:30 UTC; Export writes it with milliseconds and a Z
        // suffix.
        form.SolverenArtRx.Created = new DateTimeOffset(2024, 5, 6, 12, 30, 0, TimeSpan.FromHours(2));

        var root = JsonDocument.Parse(OrthoRxFormJsonSerializer.Export(form)).RootElement.GetProperty("solverenARTRX");

        Assert.Equal("2024-05-06T10:30:00.000Z", root.GetProperty("created").GetString());
    }
}

/// <summary>
/// Library entry for the generic-library tests. DisplayInformation gives the maker and line levels,
/// IncludeInGenericSignature marks Diameter and Length, and each Specified property reports whether
/// its value is set.
/// </summary>
public class LibraryPartImplant : ILibraryEntryWithSignature
{
    public LibraryPartImplant() { }
    public LibraryPartImplant(LibraryFileLoadedFromDisk file, GenericLibraryEntry<LibraryPartImplant> entry) { }

    [DisplayInformation(0)] public string Maker { get; set; }
    public bool MakerSpecified => Maker != null;
    [IncludeInGenericSignature(3)] public double? Diameter { get; set; }
    public bool DiameterSpecified => Diameter.HasValue;
    [DisplayInformation(1)] public string Line { get; set; }
    public bool LineSpecified => Line != null;
    [IncludeInGenericSignature(7)] public double? Length { get; set; }
    public bool LengthSpecified => Length.HasValue;

    /// <summary>
    /// Reports the library type Implants, the same string as the XML LibraryType and the entry
    /// constructor.
    /// </summary>
    string ILibraryEntryWithSignature.ImplantLibraryTypeString => "Implants";
    IConfigWithPartInfo ILibraryEntryWithSignature.GenericLibraryEntrySource { get; set; }
    List<Type> ILibraryEntryWithSignature.GenericLibraryEntryTypes => [typeof(LibraryPartImplant)];
    string ILibraryEntryWithSignature.InfoSignature { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV2 { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV3 { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV4 { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV5 { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV6 { get; set; }
    string ILibraryEntryWithSignature.InfoSignatureV7 { get; set; }
    bool ILibraryEntryWithSignature.HasRecalledSignature => false;
    bool ILibraryEntryWithSignature.SoftwareVersionConstraintMismatch => false;
    /// <summary>
    /// Each signature check from here on throws NotSupportedException, so any test that calls one
    /// fails.
    /// </summary>
    bool ILibraryEntryWithSignature.IsSigned => throw new NotSupportedException();
    bool ILibraryEntryWithSignature.IsSignedAndOfIntegrity => throw new NotSupportedException();
    bool ILibraryEntryWithSignature.ConfigurationEquals(ILibraryEntryWithSignature c, bool s, bool h) => throw new NotSupportedException();
    bool ILibraryEntryWithSignature.IsLibraryAvailableAndOfIntegrity(object t, bool h, out bool? a, out bool? b, out List<object> c, out List<object> d, out List<string> e, out List<Type> f) => throw new NotSupportedException();
    bool ILibraryEntryWithSignature.IsInstalled(bool c, out List<Type> m) => throw new NotSupportedException();
    ILibraryEntryWithSignature ILibraryEntryWithSignature.FindInstalled(bool c, out List<Type> m) => throw new NotSupportedException();
    bool ILibraryEntryWithSignature.InfoSignatureSpecified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV2Specified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV3Specified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV4Specified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV5Specified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV6Specified => false;
    bool ILibraryEntryWithSignature.InfoSignatureV7Specified => false;
    bool ILibraryEntryWithSignature.FileSignaturesSpecified => false;
    List<FileSignature> ILibraryEntryWithSignature.FileSignatures { get; set; }
    List<string> ILibraryEntryWithSignature.FilenamesToIncludeInFileSignatures => [];
    List<string> ILibraryEntryWithSignature.FilenamesForViewerObjects => [];
    List<string> ILibraryEntryWithSignature.FilenamesNotEncryptedByDefault => [];
    List<string> ILibraryEntryWithSignature.FilenamesNotEncryptedBecauseMeshIsDummy => [];
    object ILibraryEntryWithSignature.ImplantLibraryType => null;
    string ILibraryEntryWithSignature.SignatureDate { get; set; }
    string ILibraryEntryWithSignature.SignatureDateNow() => throw new NotSupportedException();
    LibraryFileLoadedFromDisk ILibraryFileLoadedFromDisk.LoadedFromFileInfo => null;
}

/// <summary>
/// Keyed entry without signatures. Keywords is [Maker, Line], so two siblings with the same line
/// have identical keywords; the duplicate test relies on this.
/// </summary>
public class LibraryPartKeyedImplant : IValidatable
{
    public LibraryPartKeyedImplant() { }
    public LibraryPartKeyedImplant(LibraryFileLoadedFromDisk file, GenericLibraryEntry<LibraryPartKeyedImplant> entry) { }

    [DisplayInformation(0)] public string Maker { get; set; }
    public bool MakerSpecified => Maker != null;
    [DisplayInformation(1)] public string Line { get; set; }
    public bool LineSpecified => Line != null;

    public string[] Keywords => [Maker, Line];
    public string CAMDescriptorForSelected => Maker + " " + Line;
    public string DisplayInformationDescriptorForSelected => CAMDescriptorForSelected;
    public string DisplayInformationDescriptorForSelectedWithoutKeywords => "";
    public string DRMName => "";
    public ValidateResult Validate(object scene, ref HashSet<string> files, ref HashSet<string> keywords) => throw new NotSupportedException();
}

public class GenericLibraryPartTests
{
    /// <summary>
    /// The root gives maker Acme and diameter 4.5. Each LibraryPartImplant TypeConfig adds a line
    /// and a length, and Long overrides the diameter with 5. The Foreign entry of Type Other is not
    /// among the expected parts.
    /// </summary>
    private const string LibraryXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <ImplantLibraryEntry>
          <DisplayInformation>Acme</DisplayInformation>
          <Diameter>4.5</Diameter>
          <LibraryType>Implants</LibraryType>
          <TypeConfig>
            <ImplantTypeConfig Type="LibraryPartImplant"><DisplayInformation>Short</DisplayInformation><Length>8</Length></ImplantTypeConfig>
            <ImplantTypeConfig Type="Other"><DisplayInformation>Foreign</DisplayInformation></ImplantTypeConfig>
            <ImplantTypeConfig Type="LibraryPartImplant"><DisplayInformation>Long</DisplayInformation><Diameter>5</Diameter><Length>12</Length></ImplantTypeConfig>
          </TypeConfig>
        </ImplantLibraryEntry>
        """;

    [Fact]
    public void GenericLibraryReadsLevelsIntoAFlatListAndAnUnsignedFileIsNotSigned()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, LibraryXml);
        var root = new GenericLibraryEntry<LibraryPartImplant>("Implants");

        // BuildLibrary flattens the root and its type configs into one part per leaf, filling in
        // values inherited from the root.
        Assert.True(root.LoadFromFile(path));
        var parts = root.BuildLibrary(out var duplicates).ToList();

        Assert.Empty(duplicates);
        Assert.Equal(new[] { "Short", "Long" }, parts.Select(p => p.Line));
        Assert.All(parts, p => Assert.Equal("Acme", p.Maker));
        // Short has no diameter of its own and inherits 4.5 from the root; Long keeps its own 5.
        Assert.Equal(new double?[] { 4.5, 5 }, parts.Select(p => p.Diameter));
        Assert.Equal(new double?[] { 8, 12 }, parts.Select(p => p.Length));
        Assert.False(root.IsSignedConfig);
        // The required signature version is 7 even though this file is unsigned.
        Assert.Equal(7u, root.RequiredInfoSignature.Version);
        // An entry created for Screws refuses the same file, whose LibraryType is Implants.
        Assert.False(new GenericLibraryEntry<LibraryPartImplant>("Screws").LoadFromFile(path));
        File.Delete(path);
    }

    [Fact]
    public void GenericLibraryDropsOnlyTheSiblingThatRepeatsAKeyword()
    {
        // The root is built in code from a part object instead of being loaded from a file.
        var root = new GenericLibraryEntry<LibraryPartKeyedImplant>(new LibraryPartKeyedImplant { Maker = "Acme" }, "Implants");
        foreach (var line in new[] { "Short", "Short", "Long" })
            root.AddSubType(new LibraryPartKeyedImplant { Line = line });

        // The second Short repeats the first one's keywords, so it goes to duplicates and only the
        // first is kept; Long is unaffected.
        var parts = root.BuildLibrary(out var duplicates).ToList();

        Assert.Equal(new[] { "Short", "Long" }, parts.Select(p => p.Line));
        Assert.Equal("Short", Assert.Single(duplicates).Line);
    }
}

public class LegalDocsTests
{
    /// <summary>
    /// Gives the service exactly one trusted key, so a token signed with any other key fails
    /// validation.
    /// </summary>
    private class KeyService(SecurityKey key) : IPublicKeyService
    {
        public List<SecurityKey> GetKeys() => [key];
    }

    /// <summary>
    /// Builds the token the server returns. Its Content claim holds the documents, the list of
    /// missing documents and status 3, which is expected to read back as PartiallyNotFound. Each
    /// document body is compressed UTF-8 text in Base64.
    /// </summary>
    private static string SignedResponse(RsaSecurityKey signingKey, string eulaText)
    {
        var content = new Dictionary<string, object>
        {
            ["LegalDocs"] = new[] { new Dictionary<string, object> { ["Type"] = "Eula", ["Hash"] = "h1", ["Version"] = "3", ["Content"] = Convert.ToBase64String(Compressor.CompressBytes(Encoding.UTF8.GetBytes(eulaText))) } },
            ["MissingLegalDocuments"] = new[] { "Cookies" },
            ["Status"] = 3,
        };
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Claims = new Dictionary<string, object> { ["Content"] = content },
            SigningCredentials = new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256),
        });
    }

    [Fact]
    public async Task FetchDownloadsValidatesAndDecompressesAndRejectsAForeignSignature()
    {
        // The service trusts only serverKey; otherKey signs the response that must be rejected.
        var serverKey = new RsaSecurityKey(RSA.Create(2048));
        var otherKey = new RsaSecurityKey(RSA.Create(2048));
        var port = 0;
        HttpListener listener = null;
        // Tries random ports up to 20 times, closing each listener that fails to start.
        for (var attempt = 0; listener == null && attempt < 20; attempt++)
        {
            port = Random.Shared.Next(20000, 60000);
            var candidate = new HttpListener();
            candidate.Prefixes.Add($"http://127.0.0.1:{port}/");
            try { candidate.Start(); listener = candidate; } catch (HttpListenerException) { candidate.Close(); }
        }
        var requestedUrls = new List<string>();
        var serving = Task.Run(async () =>
        {
            // Serves exactly two requests: the first signed with the trusted key, the second with
            // the foreign one.
            for (var i = 0; i < 2; i++)
            {
                var context = await listener.GetContextAsync();
                // requestedUrls is filled on the server task and read only after that task is
                // awaited, so both entries are visible by then.
                requestedUrls.Add(context.Request.RawUrl);
                var body = Encoding.UTF8.GetBytes(SignedResponse(i == 0 ? serverKey : otherKey, "Terms text"));
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        using var client = new HttpClient();
        var builder = new LegalDocumentsEndpointBuilder { BaseUrl = $"http://127.0.0.1:{port}/" };
        var service = new LegalDocumentService(client, builder, new KeyService(serverKey));
        var request = new LegalDocumentsRequest { Product = "P", ProductVersion = "1", BrandingId = "b", ChannelId = "c", LanguageId = "en", EngineBuild = 7, Docs = ["EULA"] };

        // The first fetch validates and decompresses the response. The second gets the foreign
        // signature and must throw a SecurityTokenException subclass, which is why ThrowsAnyAsync
        // is used.
        var result = (await service.FetchAsync([request])).Single();
        await Assert.ThrowsAnyAsync<SecurityTokenException>(() => service.FetchAsync([request]));
        // Awaiting the server task surfaces any exception thrown while serving.
        await serving;
        listener.Close();

        var eula = Assert.Single(result.LegalDocuments);
        Assert.Equal(LegalDocumentType.Eula, eula.Type);
        Assert.Equal("Terms text", eula.Content);
        Assert.Equal(["Cookies"], result.MissingLegalDocuments);
        Assert.Equal(DocumentsResponseStatus.PartiallyNotFound, result.Status);
        // The first request goes to the v1/eula path, with the product as the first query
        // parameter.
        Assert.StartsWith("/v1/eula?product=P&", requestedUrls[0]);
    }
}
