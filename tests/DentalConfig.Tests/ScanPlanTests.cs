/*
 * Checks the scan-planning helpers: FDI tooth numbering in ToothServices and ToothBlock
 * (neighbours, jaws, antagonists), cloning and XML round trips of Treatment, and the order
 * UpperThenLowerThenBothScanDefinitionComparer gives scan definitions. It also covers how
 * ScanManagerInfo tracks and renames scan files, strategy fallback in ScannerConfiguration,
 * loading of the tactile pin database, and the date conversions of usage statistics. Each fact
 * builds its own data, and the facts that write to disk remove their files in finally blocks.
 */
using DentalConfig.ScanManager.Model;
using dorlaNia;
using dorlaNia.Configuration.Model;
using dorlaNia.Model;
using welnodor.Maintenance;
using Xunit;

namespace DentalConfig.Tests;

public class ScanPlanTests
{
    [Fact]
    public void ToothNeighboursJawsAndAntagonistsHoldAtTheJawEdges()
    {
        // Neighbours cross the midline but not the back of the jaw, nor from one jaw into the other.
        Assert.Equal(21, ToothServices.TOOTH_NUMBER_NEXT(11));
        // 31 to 41 crosses the lower midline, as 11 to 21 does in the upper jaw.
        Assert.Equal(41, ToothServices.TOOTH_NUMBER_NEXT(31));
        // 28 and 48 are the last teeth in the NEXT direction and 18 and 38 in the PREV direction,
        // so each call returns 0.
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_NEXT(28));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_PREV(18));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_NEXT(48));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_PREV(38));
        Assert.True(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(31, 41));
        Assert.False(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(28, 38));
        // 19 is not a tooth number, so 18 and 19 are not neighbours even though they differ by
        // one.
        Assert.False(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(18, 19));
        // The string helpers cross the midline as well (mesial of 11 is 21) and return null where
        // no distal tooth exists (48).
        Assert.Equal("21", ToothServices.GetMesialToothIdForTooth("11"));
        Assert.Null(ToothServices.GetDistalToothIdForTooth("48"));

        // Quadrants 1 and 2 form the upper jaw and 3 and 4 the lower, so 28 is upper and 31 lower.
        Assert.True(ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(28));
        Assert.False(ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(31));
        Assert.Equal(Jaws.Lower, ToothServices.GetJawForTooth("38"));
        Assert.Equal(Jaws.Upper, ToothServices.GetOppositeJaw(Jaws.Lower));
        Assert.False(ToothServices.AllToothInSameJaws(new[] { "28", "38" }));
        // 16 lower teeth minus the third molars 38 and 48 leaves 14.
        Assert.Equal(14, ToothServices.GetTeethInJaw(Jaws.Lower, excludeThirdMolars: true).Count);

        // Antagonists mirror across the jaws: quadrant 1 pairs with 4 and 2 with 3, so 18 gives
        // 48, 28 gives 38 and 31 gives 21.
        Assert.Equal("48", ToothServices.GetAntagonistToothNumber("18"));
        Assert.Equal("38", ToothServices.GetAntagonistToothNumber("28"));
        Assert.Equal("21", ToothServices.GetAntagonistToothNumber("31"));

        var block = new ToothBlock();
        foreach (var n in new[] { 11, 21, 28 })
            block.AddTooth(new Tooth { Number = n });
        // The block keeps arch order, so the tooth after 11 is 21 and 28, the last, has no next.
        // All three teeth are upper teeth, so IsInUpperJaw holds.
        Assert.Equal(21, block.GetNext(block.ToothInBlock[0]).Number);
        Assert.False(block.HasNext(block.ToothInBlock[2]));
        Assert.True(block.IsInUpperJaw);
    }

    [Fact]
    public void AClonedTreatmentKeepsTheImplantTypeAndPlateScanOfEachTooth()
    {
        // The clone must carry over ImplantType and AestheticPlateScan. PreparationType is never
        // set here, and the copy reports Pontic.
        var implant = new Tooth { Number = 36, ImplantType = ImplantTypes.SubstructureScan, AestheticPlateScan = true };

        var copy = Assert.Single(((Treatment)new Treatment { Teeth = new List<Tooth> { implant } }.Clone()).Teeth);

        Assert.Equal(ImplantTypes.SubstructureScan, copy.ImplantType);
        Assert.True(copy.AestheticPlateScan);
        Assert.Equal(PreparationTypes.Pontic, copy.PreparationType);
    }

    [Fact]
    public void AnAntagonistTypeChangedAfterLoadIsSavedAndReadBack()
    {
        var xser = new System.Xml.Serialization.XmlSerializer(typeof(Treatment));
        // The enum is read from its name, written as element text.
        var loaded = (Treatment)xser.Deserialize(new StringReader("<Treatment><AntagonistType>MushBite</AntagonistType></Treatment>"));
        Assert.Equal(AntagonistType.MushBite, loaded.AntagonistType);

        // The value set after loading must be the one that is serialized.
        loaded.AntagonistType = AntagonistType.RegisteredJaws;
        var saved = new StringWriter();
        xser.Serialize(saved, loaded);

        Assert.Equal(AntagonistType.RegisteredJaws, ((Treatment)xser.Deserialize(new StringReader(saved.ToString()))).AntagonistType);
    }

    /// <summary>
    /// Scan definition of one type covering the given teeth, in the order given.
    /// </summary>
    private static ExtendedScanDefinition Scan(ScanDataType type, params int[] teeth) =>
        new ExtendedScanDefinition { ScanDataType = type, Teeth = teeth.Select(n => new Tooth { Number = n }).ToList() };

    /// <summary>
    /// Writes each scan's tooth numbers joined by commas, with " | " between scans, so an assertion
    /// compares whole sequences.
    /// </summary>
    private static string Order(IEnumerable<ExtendedScanDefinition> scans) =>
        string.Join(" | ", scans.Select(s => string.Join(",", s.ToothNumber)));

    [Fact]
    public void ComparerPutsUpperThenLowerThenBothJawsAndRegistrationLast()
    {
        var lowerPrep = Scan(ScanDataType.Preparation, 36);
        var bite = Scan(ScanDataType.Registration, 16, 46);
        var upperOverview = Scan(ScanDataType.Overview, 11, 12, 13);
        var bothJaws = Scan(ScanDataType.Antagonist, 11, 31);
        var upperPrep = Scan(ScanDataType.Preparation, 14);
        var lowerOverview = Scan(ScanDataType.Overview, 31, 32);
        var scans = new List<ExtendedScanDefinition> { lowerPrep, bite, upperOverview, bothJaws, upperPrep, lowerOverview };

        // Upper-jaw scans come first, then lower, then the both-jaw antagonist. Within a jaw,
        // scans follow the type list (Overview before Preparation), and the Registration bite,
        // whose type is not in the list, ends up last.
        UpperThenLowerThenBothScanDefinitionComparer.Sort(scans, new List<ScanDataType> { ScanDataType.Overview, ScanDataType.Preparation, ScanDataType.Antagonist }, isMushBite: false);
        Assert.Equal(Order(new[] { upperOverview, upperPrep, lowerOverview, lowerPrep, bothJaws, bite }), Order(scans));

        // Mush bite: an upper antagonist follows a lower scan whose type comes before Overview.
        var upperAntagonist = Scan(ScanDataType.Antagonist, 11, 12);
        var mush = new List<ExtendedScanDefinition> { upperAntagonist, lowerPrep };
        // Here Preparation is listed before Overview, and with isMushBite true the lower
        // preparation is placed before the upper antagonist.
        UpperThenLowerThenBothScanDefinitionComparer.Sort(mush, new List<ScanDataType> { ScanDataType.Preparation, ScanDataType.Overview, ScanDataType.Antagonist }, isMushBite: true);
        Assert.Equal(Order(new[] { lowerPrep, upperAntagonist }), Order(mush));

        // Multi-teeth in front: the bridge first, then single teeth in arch order (18 before 21).
        var single21 = Scan(ScanDataType.Preparation, 21);
        var bridge = Scan(ScanDataType.Preparation, 14, 15);
        var single18 = Scan(ScanDataType.Preparation, 18);
        var preps = new List<ExtendedScanDefinition> { single21, bridge, single18 };
        UpperThenLowerThenBothScanDefinitionComparer.Sort(preps, new List<ScanDataType> { ScanDataType.Preparation }, false, putMultiTeethInFront: true);
        Assert.Equal(Order(new[] { bridge, single18, single21 }), Order(preps));

        // A plate scan with no teeth goes before a both-jaw bite whichever comes first in the input.
        var plate = Scan(ScanDataType.Registration);
        var vestibular = Scan(ScanDataType.Registration, 11, 24, 41);
        var bites = new List<ExtendedScanDefinition> { plate, vestibular };
        UpperThenLowerThenBothScanDefinitionComparer.Sort(bites, new List<ScanDataType> { ScanDataType.Registration }, false, putMultiTeethInFront: true);
        Assert.Equal(Order(new[] { plate, vestibular }), Order(bites));
    }

    [Fact]
    public void ScanSessionFindsRenamesAndRemovesTheDataOfAScanDefinition()
    {
        // Each run gets its own temporary directory, which is deleted with its contents even when
        // an assertion fails.
        var dir = Directory.CreateTempSubdirectory("scanplan").FullName;
        try
        {
            var treatment = new Treatment { FullFileName = Path.Combine(dir, "case1.xml"), Teeth = new List<Tooth>() };
            // Loading for a treatment that has no saved scan info reports NewlyCreated.
            var info = ScanManagerInfo.Load(treatment);
            Assert.True(info.NewlyCreated);

            // AddDataForScanDef reads the settings (WPF at run time here), so the entry is added as it would add it.
            var upper = Scan(ScanDataType.Overview, 12, 11);
            var data = new ScanData(upper, Origin.Unregistered) { TemporaryFilename = "case1-upperjaw.stl", TemporaryFilenameWithDir = Path.Combine(dir, "case1-upperjaw.stl") };
            info.Scans.Add(data);
            // The lookup matches the teeth regardless of order (11,12 finds the scan made with
            // 12,11) but also matches the origin, so the Registered lookup finds nothing.
            Assert.Same(data, info.FindDataForScanDef(Scan(ScanDataType.Overview, 11, 12), Origin.Unregistered));
            Assert.Null(info.FindDataForScanDef(upper, Origin.Registered));

            File.WriteAllText(data.TemporaryFilenameWithDir, "solid");
            // RenameTo moves the file and records the first name; a second rename before undoing
            // returns false. UndoRename then restores the file under its original name.
            Assert.True(data.RenameTo("case1-upperjaw-old.stl"));
            Assert.False(data.RenameTo("twice.stl"));
            Assert.True(File.Exists(Path.Combine(dir, "case1-upperjaw-old.stl")));
            Assert.Equal("case1-upperjaw.stl", data.OriginalFilename);
            Assert.True(data.UndoRename());
            Assert.True(data.ScanDataExists);

            // Removing the definition deletes its file from disk and its entry from Scans.
            Assert.True(info.RemoveDataForScanDef(upper, Origin.Unregistered));
            Assert.False(File.Exists(Path.Combine(dir, "case1-upperjaw.stl")));
            Assert.Empty(info.Scans);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ScannerConfigurationFallsBackFromOptionToGeneralToRelatedTypeToStandard()
    {
        var standard = new ScanStrategy { ScanType = ScanType.StandardScan };
        var prep = new ScanStrategy { ScanType = ScanType.PreparationScan };
        var prepOnJig = new ScanStrategy { ScanType = ScanType.PreparationScan, ArticulationOption = ArticulationOption.ArticulatorJig };
        var impression = new ScanStrategy { ScanType = ScanType.Impression };
        var config = new ScannerConfiguration { ScanStrategies = new List<ScanStrategy> { standard, prep, prepOnJig, impression } };

        Assert.True(config.IsValidConfiguration);
        // Fallback order: exact type and articulation option, then the type without an option,
        // then a related type (multidie to preparation, desktop bite registration to impression),
        // and finally the standard strategy.
        Assert.Same(prepOnJig, config.GetStrategyForScanTypeOrStandard(ScanType.PreparationScan, ArticulationOption.ArticulatorJig));
        Assert.Same(prep, config.GetStrategyForScanTypeOrStandard(ScanType.PreparationScan, ArticulationOption.TransferPlate));
        Assert.Same(prep, config.GetStrategyForScanTypeOrStandard(ScanType.MultidieScan, ArticulationOption.Undefined));
        Assert.Same(impression, config.GetStrategyForScanTypeOrStandard(ScanType.DesktopDigitalImpressionBiteRegistrationScan, ArticulationOption.Undefined));
        Assert.Same(standard, config.GetStrategyForScanTypeOrStandard(ScanType.OverviewScan, ArticulationOption.Unregistered));
        // A configuration with no StandardScan strategy is invalid.
        Assert.False(new ScannerConfiguration { ScanStrategies = new List<ScanStrategy> { prep } }.IsValidConfiguration);
    }

    [Fact]
    public void TactilePinDatabaseReadsEachPinElementAndReportsAMissingFile()
    {
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "<TactilePinInfoDatabase><TactilePinInfo><PinType>A</PinType><PinScanType>2</PinScanType><NominalCylinderRadius>1.5</NominalCylinderRadius></TactilePinInfo><TactilePinInfo><PinType>B</PinType></TactilePinInfo></TactilePinInfoDatabase>");
            // The second pin element has only PinType, yet both pins are read.
            var loaded = TactilePinInfoDatabase.LoadFromFile(file);
            Assert.True(loaded.Success);
            Assert.Equal(new[] { "A", "B" }, loaded.Result.PinInfos.Select(p => p.PinType));
            Assert.Equal(1.5, loaded.Result.PinInfos[0].NominalCylinderRadius);

            // A missing file is reported through Errors, as a single FileNotFoundException,
            // instead of being thrown.
            var missing = TactilePinInfoDatabase.LoadFromFile(file + ".missing");
            Assert.False(missing.Success);
            Assert.IsType<FileNotFoundException>(Assert.Single(missing.Errors));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void UsageStatisticDaysGiveBackTheDayAndTheLargestSecondCountReads()
    {
        var day = new DateTime(2024, 2, 29, 0, 0, 0, DateTimeKind.Utc);
        // A UTC midnight must survive the round trip through an Int32 day count.
        Assert.Equal(day, SolverenAppInfo.DateTimeFromInt32UtcDays(SolverenAppInfo.DateTimeUtcToInt32(day)));
        // The seconds form adds its unsigned count to the epoch used in the expected value; even
        // uint.MaxValue, about 136 years, must convert.
        Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(uint.MaxValue), SolverenAppInfo.DateTimeFromUInt32UtcSeconds(uint.MaxValue));
    }
}
