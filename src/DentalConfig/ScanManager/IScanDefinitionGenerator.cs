using System;
using System.Collections.Generic;
using System.Linq;
using dorlaNia;
using dorlaNia.Model;

namespace DentalConfig.ScanManager;

/// <summary>
/// Base for the scan list builders. Subclasses build the list in GetScanDefinitions and may pass it
/// through PostProcessScanDefinitionNaming to pick between the registered and unregistered file
/// names.
/// </summary>
public abstract class IScanDefinitionGenerator
{
    private Treatment _Treatment;
    private Treatment originalTreatment;

    protected internal IScanDefinitionGenerator()
    {
        VestibularScanIsRegistered = false;
    }

    public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

    /// <summary>
    /// The getter returns the caller's object, and subclasses read the clone through WorkingCopy.
    /// The clone is only refreshed when Treatment is assigned again, and assigning null clears
    /// both.
    /// </summary>
    public Treatment Treatment
    {
        get => originalTreatment;
        set
        {
            originalTreatment = value;
            _Treatment = value == null ? null : (Treatment)value.Clone();
        }
    }

    /// <summary>
    /// This is null until Treatment is set. CreateWaxupScanDefinitions and the multi-scan naming
    /// path dereference it without a check.
    /// </summary>
    protected Treatment WorkingCopy => _Treatment;

    public string Warnings { get; set; }

    public ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }

    public bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }

    public bool VestibularScanIsRegistered { get; set; }

    /// <summary>
    /// The factory sets this only for the tactile generator, from an application setting read when
    /// the generator is created.
    /// </summary>
    protected internal bool OmitRegistrationMarkerForPreparations { get; set; }

    public abstract IList<ExtendedScanDefinition> GetScanDefinitions();

    /// <summary>
    /// Rewrites OutputFilename in place with one of the raw registered, unregistered or
    /// preregistered names. A null or empty list is left untouched, and the loops skip entries
    /// whose OutputFilename is null or empty.
    /// </summary>
    protected virtual void PostProcessScanDefinitionNaming(List<ExtendedScanDefinition> scanDefList)
    {
        if (scanDefList == null || scanDefList.Count <= 0) return;

        /*
             * Naming scheme agreed upon with Welnodor, which we will use to automatically rename files taken from a registration scanner that is capable to output only registered data to *.ply
             *
             * (A) Case for which we have high resolution OverviewScan
             *
             * (1) Registration scan only contains Overview data and is only one scan. It shall have type=attribute Registered, name= upperjaw-registered.*, will be passed to ERA through CAD.
             *
             * (2) If registration scan is followed by additional preparation scans, the preparation scans shall be typified as Registered and named Preparation0x-registered.
             *
             * (3) If registration scan is followed by an overview scan, the overview scan naming schema is applied as follows: upperjaw-unregistered_overview.* with type=attribute Unregistered.
        *
             * (B) Case for which we do not have high resolution OverviewScan
        *
             * (1) unpacking of registration scan. This scan is typified as Unregistered and the extension of the file is .obj. This scan is block 01 / first scan.
        *
             * (2) Possible subsequent preparations. Named with Preparation01 (zero-one)- unregistered.obj or preparation02 with type= attribute Unregistered and so forth.
        *
             */


        if (DentalProjectNaming.ScannerHasZAxisOrientation)
        {
            //In single scan case, we just write registered file name
            if (scanDefList.Count <= 1 && !ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan)
            {
                // With at most one scan, and preparations-only mode off, an unregistered name is
                // switched to the registered one. The method then returns so that none of the
                // rules below apply.
                foreach (var scan in scanDefList)
                    if (scan.OutputFilenameIsUnregistered.GetValueOrDefault(false))
                        scan.OutputFilename = scan.OutputFilenameRegisteredRaw;
                return;
            }

            // True when any scan has data type Registration. It only gates the Overview rule
            // further down.
            var hasOverviewScan = scanDefList.FirstOrDefault(scan => scan.ScanDataType == ScanDataType.Registration) != null;
            var antagonistBothArches = WorkingCopy.IsLowerAntagonist;

            //Additional scan (pre preps) -> unregistered, unpacking for upper -> registered, unpacking for lower -> unregistered
            Action<ExtendedScanDefinition> otherScans = null;
            // For any other registration type otherScans stays null, so the last branch of the
            // loop changes nothing. Implant position scans keep their name in both cases.
            switch (DentalProjectNaming.ScannerAdditionalScanRegistrationType)
            {
                case AdditionalScanRegistrationType.Unregistered:
                    otherScans = sd =>
                    {
                        if (!sd.IsImplantPositionScan) sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                    };
                    break;
                case AdditionalScanRegistrationType.Preregistered:
                    otherScans = sd =>
                    {
                        if (!sd.IsImplantPositionScan) sd.OutputFilename = sd.OutputFilenamePreregisteredRaw;
                    };
                    break;
            }

            // The delegate may be null, and it is checked before every call.
            Func<ScanDefinition, bool> isDataMaybyDisplaced = DentalProjectNaming.DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate;

            // Within this loop the first matching branch wins. A preparation is handled as a
            // preparation even when the displacement delegate would also match it.
            foreach (var sd in scanDefList)
                if (!string.IsNullOrEmpty(sd.OutputFilename))
                {
                    // Implant-only mode is checked before preparations-only mode, so it wins when
                    // both settings are on.
                    if (ConfigBase.ApplicationSettings.ScanManagerImplantPositionOnly)
                    {
                        //Mark as unregistered if we're scanning only implants, except implant-ref scans
                        if (!sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) &&
                            sd.Strategy != ScanType.ImplantReferenceObjectForRegistration)
                            sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                    }
                    else if (ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan)
                    {
                        // In preparations-only mode every named scan becomes unregistered,
                        // including tactile and implant reference scans.
                        sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                    }
                    else
                    {
                        //Implant-Ref and tactile scans keep their names
                        if (sd.Strategy != ScanType.TactileScanOnePointWithCyl &&
                            sd.Strategy != ScanType.TactileScanOnePoint &&
                            sd.Strategy != ScanType.ImplantReferenceObjectForRegistration)
                        {
                            if (sd.ScanDataType == ScanDataType.Preparation)
                            {
                                // With the omit flag set, preparations keep their current name.
                                // The exception is a name that contains "extrajawscan", and that
                                // check is case-sensitive.
                                if (!OmitRegistrationMarkerForPreparations || sd.OutputFilename.Contains("extrajawscan"))
                                {
                                    //Preparations are unregistered, unless we're using Tactile scanner,
                                    //we skipped registration for it. Then it will be registered
                                    //but that case we won't rename it
                                    if (!sd.OutputFilenameIsUnregistered.GetValueOrDefault(false)) sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                                }
                            }
                            else if (DentalProjectNaming.ScannerSupportsModelAdjustmentOverCamera && isDataMaybyDisplaced != null && isDataMaybyDisplaced(sd))
                            {
                                //Movable data is affected by adjustment over camera as it does not know about
                                //data displacements. In that case data can not be considered registgered. Moreover
                                //welnodor are investigating this case to address it in the future. Tiil then we label
                                //all abutment scans unregistered
                                sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                            }
                            else if (sd.ScanDataType == ScanDataType.Registration)
                            {
                                //Registration scans are named unregistered, except the vestibular scan if it is registered
                                if (sd.Strategy == ScanType.VestibularRegistrationScan && VestibularScanIsRegistered)
                                    sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
                                else if (!sd.OutputFilenameIsUnregistered.GetValueOrDefault(false)) sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                            }
                            else if (sd.ScanDataType == ScanDataType.WaxupBothWay || sd.Strategy == ScanType.AestheticPlateScan)
                            {
                                //Waxup scans are always unregistered, even both-way scan
                                if (!sd.OutputFilenameIsUnregistered.GetValueOrDefault(false)) sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                            }
                            else if (hasOverviewScan && sd.ScanDataType == ScanDataType.Overview)
                            {
                                //when we have overview scan, high-resolution overview scan file name is a must
                                //when we have to deal with mixed-type of teeth. Low-resolution reg scan is taken
                                // as unregistered, once (only) we have overview scan. As this lower reg scan is used by CAD
                                // to describe position of upper, we can safely rename it unregistered. But we can only do that
                                //if we have overview scan, in oder to comply with the naming scheme above.
                                // In cases where we have only vestibular scan (even when only upper teeth), that scan shall be
                                // named registered
                                if (sd.OnlyUpperTeeth || VestibularScanIsRegistered)
                                {
                                    // Otherwise an Overview scan keeps its current name.
                                    if (!sd.OutputFilenameIsUnregistered.GetValueOrDefault(false))
                                        sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                                }
                            }
                            else if (otherScans != null)
                            {
                                // The additional-scan rule reaches only these strategies and data
                                // types. Every other scan keeps its name.
                                if (sd.Strategy == ScanType.ScanAbutmentScan || sd.Strategy == ScanType.Pontic || sd.ScanDataType == ScanDataType.Waxup || sd.ScanDataType == ScanDataType.Situ || sd.ScanDataType == ScanDataType.Gingiva)
                                {
                                    otherScans(sd);
                                }
                            }
                        }
                    }
                }
        }
        else
        {
            // Without Z-axis orientation every named scan is renamed to its unregistered variant.
            // The flag check only skips names that are already unregistered.
            foreach (var sd in scanDefList)
                if (!string.IsNullOrEmpty(sd.OutputFilename))
                {
                    if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false))
                        continue;
                    sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                }
        }
    }

    /// <summary>
    /// Every message is prefixed with a newline, so Warnings always begins with one. For example,
    /// null followed by "x" gives Environment.NewLine + "x".
    /// </summary>
    protected void AppendError(string p)
    {
        if (Warnings == null)
            Warnings = "";

        Warnings = Warnings + Environment.NewLine + p;
    }

    /// <summary>
    /// Labels include the tooth numbers by default.
    /// </summary>
    protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId)
    {
        CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId, true);
    }

    /// <summary>
    /// A multi-die treatment yields at most one lower waxup scan, named "&lt;name&gt;-waxup", and
    /// the upper flag is ignored. Otherwise upper and lower are produced separately, as
    /// "&lt;name&gt;-upperjaw-waxup" and "&lt;name&gt;-lowerjaw-waxup".
    /// </summary>
    protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId, bool DisplayToothNumber)
    {
        if (WorkingCopy.IsMultiDieTreatment)
        {
            if (WorkingCopy.IsSeparateWaxUpScanRequiredLower)
            {
                var lowerWaxupScanDef = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-waxup" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.MultidieScan,
                    Teeth = WorkingCopy.SeparateWaxUpScanTeethLower
                };


                // Multi-die labels go through the given die id formatter and are sorted as
                // strings, so "10" comes before "9".
                var workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw = lowerWaxupScanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id))
                    .OrderBy(idString => idString).ToList();
                // Exactly one id selects the singular key. Zero or several select the plural key.
                var single = workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw.Count == 1;

                lowerWaxupScanDef.Description = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Lower"];

                lowerWaxupScanDef.FileNameUserFriendly = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Lower"];

                lowerWaxupScanDef.ColorKeyForAll = "Scan.Waxup";
                lowerWaxupScanDef.ScanDataType = ScanDataType.Waxup;

                scanDefList.Add(lowerWaxupScanDef);
            }
        }
        else
        {
            if (WorkingCopy.IsSeparateWaxUpScanRequiredUpper)
            {
                var upperWaxupScanDef = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-waxup" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = WorkingCopy.SeparateWaxUpScanTeethUpper
                };

                // Here the numbers stay in the treatment's tooth order and are not sorted.
                var workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForUpperJaw = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethUpper);
                var single = workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForUpperJaw.Count == 1;

                upperWaxupScanDef.Description = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForUpperJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Upper"];

                upperWaxupScanDef.FileNameUserFriendly = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForUpperJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Upper"];

                upperWaxupScanDef.ColorKeyForAll = "Scan.Waxup";
                upperWaxupScanDef.ScanDataType = ScanDataType.Waxup;

                scanDefList.Add(upperWaxupScanDef);
            }

            if (WorkingCopy.IsSeparateWaxUpScanRequiredLower)
            {
                var lowerWaxupScanDef = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-waxup" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = WorkingCopy.SeparateWaxUpScanTeethLower
                };


                var workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethLower);
                var single = workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw.Count == 1;

                lowerWaxupScanDef.Description = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Lower"];

                lowerWaxupScanDef.FileNameUserFriendly = DisplayToothNumber
                    ? string.Format(ConfigBase.Translation[single ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(workingCopyOrderedSeprateWaxUpScanToothNumberStringArrayForLowerJaw, " "))
                    : ConfigBase.Translation["FileName.WaxupScan.Lower"];

                lowerWaxupScanDef.ColorKeyForAll = "Scan.Waxup";
                lowerWaxupScanDef.ScanDataType = ScanDataType.Waxup;

                scanDefList.Add(lowerWaxupScanDef);
            }
        }
    }

    protected static ExtendedScanDefinition CreateScanDefinition(string outputFileName,
        ScanType scanStrategy,
        ScanDataType scanDataType,
        IList<Tooth> toothList,
        string descr,
        string fileNameUserFriendly,
        string colorKeyForAll,
        string userScanHelpImageString)
    {
        return new ExtendedScanDefinition
        {
            Teeth = toothList,
            OutputFilename = outputFileName,
            Strategy = scanStrategy,
            Description = descr,
            FileNameUserFriendly = fileNameUserFriendly,
            ColorKeyForAll = colorKeyForAll,
            UserScanHelpImageString = userScanHelpImageString,
            ScanDataType = scanDataType,
        };
    }

    /// <summary>
    /// A null list yields an empty list instead of throwing.
    /// </summary>
    protected static List<string> GetTeethNumberLocalized(IList<Tooth> teeth)
    {
        return teeth == null ? [] : teeth.Select(t => I18nProvider.GetToothNumberForDisplay(t.Number)).ToList();
    }

    /// <summary>
    /// A null tooth yields "".
    /// </summary>
    protected static string GetTeethNumberLocalized(Tooth tooth)
    {
        if (tooth == null) return "";
        return GetTeethNumberLocalized(new List<Tooth>() { tooth })[0];
    }



    /// <summary>
    /// Without a converter the die id is shown as plain digits, so 5 becomes "5".
    /// </summary>
    protected string DisplayDieIdFromDieId(int id)
    {
        return DieIdConverter == null ? $"{id}" : DieIdConverter.GetDisplayIdFromDieId(id);
    }

    /// <summary>
    /// Tries the scanner-specific key first: "X" and "Scan" give "XScan". It falls back to the
    /// plain keyword when scannerKeyword is empty or no icon is registered under the combined key.
    /// </summary>
    protected string GetScannerSpecificIconKeyword(string keyword, string scannerKeyword)
    {
        if (string.IsNullOrEmpty(scannerKeyword)) return keyword;
        var specificIconKeyword = string.Format("{0}{1}", scannerKeyword, keyword);
        if (ConfigBase.Icon.ContainsIconForIndex(specificIconKeyword))
            return specificIconKeyword;

        return keyword;
    }

    /// <summary>
    /// The key is "AntagonistType.Value." followed by the enum member name. Without a translation
    /// the member name is returned.
    /// </summary>
    public static string TranslateAntagonist(AntagonistType antagonistType)
    {
        var s = antagonistType.ToString();
        if (ConfigBase.Translation.TryTranslate("AntagonistType.Value." + s, out var translated)) s = translated;
        return s;
    }

    /// <summary>
    /// A substructure scan takes priority over an edentulous scan, and the lower-jaw helpers below
    /// follow the same order.
    /// </summary>
    protected static ScanType GetScanTypeForUpper(Treatment t, ScanType defaultType)
    {
        if (t.IsSubstructureScanRequiredUpper) return ScanType.SubstructureScan;
        if (t.IsEdentulousJawScanRequiredUpper) return ScanType.EdentulousJawScan;
        return defaultType;
    }

    protected static string GetScanDescriptionForUpper(Treatment t, string defaultDescr)
    {
        if (t.IsSubstructureScanRequiredUpper) return "FileName.StructureOnModel.Upper";
        if (t.IsEdentulousJawScanRequiredUpper) return "FileName.EdentulousModel.Upper";
        return defaultDescr;
    }

    protected static string GetScanDescriptionForLower(Treatment t, string defaultDescr)
    {
        if (t.IsSubstructureScanRequiredLower) return "FileName.StructureOnModel.Lower";
        if (t.IsEdentulousJawScanRequiredLower) return "FileName.EdentulousModel.Lower";
        return defaultDescr;
    }

    protected ScanType GetScanTypeForLower(Treatment t, ScanType defaultType)
    {
        if (t.IsSubstructureScanRequiredLower) return ScanType.SubstructureScan;
        if (t.IsEdentulousJawScanRequiredLower) return ScanType.EdentulousJawScan;
        return defaultType;
    }
}
