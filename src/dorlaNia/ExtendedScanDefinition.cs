using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using dorlaNia.Model;

namespace dorlaNia
{
/// <summary>
/// Adds on-disk existence tracking to a scan definition. A scan's file may be found under its own
/// name, a registered name, or a -unregistered or -preregistered variant, each with several
/// extensions. Setting OutputFilename or LastTreatmentModDate rechecks the disk at once.
/// </summary>
[SuppressMessage("ReSharper", "StringLiteralTypo")]
[SuppressMessage("ReSharper", "InconsistentNaming")]
public class ExtendedScanDefinition : ScanDefinition
{
    private DateTime? _lastTreatmentModDate;
    private bool _scanDataExists;
    private Origin _forcedOrigin;

    #region Variables

    /// <summary>
    /// a scan data object assigned to the scan definition
    /// used to determine exact scan requirements
    /// </summary>
    public ScanData? ScanData;

    #endregion

    #region Public Properties

    /// <summary>
    /// Short description of the scan
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Simple string which identifies the file name to the user in the scan assistant output
    /// </summary>
    public string? FileNameUserFriendly { get; set; }

    /// <summary>
    /// Path to a image, which shows the scan position of the item after a scan with the 3D-scanner.
    /// </summary>
    public string? UserScanHelpImageString { get; set; }
    
    /// <summary>
    /// Set true to combine the image with the teeth shape.
    /// E.g. Combine the image "scanAssistant_singleImpressionScan_965xX_4by3.png" with the upper- and lowerjaw.
    /// </summary>
    public bool CombineScanHelpImageWithTeeth { get; set; }

    /// <summary>
    /// when true, the scan data is stored as point cloud data
    /// </summary>
    public bool StoreAsPointCloud { get; set; }

    /// <summary>
    /// when true, the scan data is stored forced as a multi die plate used to identify inter-plate
    /// scanner registration issues
    /// </summary>
    public bool EnforceMultiDiePlate { get; set; }

    /// <summary>
    /// Used for dentist studio
    /// </summary>
    public string? ProjectName { get; set; }

    /// <summary>
    /// Keeps the local field and the base value in step. Every set runs ScanRequired, which touches
    /// the file system. A null or empty name marks the data as missing without a disk check.
    /// </summary>
    public override string? OutputFilename
    {
        get => _outputFileName;
        set
        {
            _outputFileName = value;
            base.OutputFilename = value;
            if (string.IsNullOrEmpty(_outputFileName))
            {
                ScanDataExists = false;
                return;
            }

            // ScanRequired returns false when a file is found, so existence is its negation. The
            // result is dropped while ScanData is assigned; see the ScanDataExists setter.
            ScanDataExists = !(ScanRequired());
        }
    }
    
    public bool IsImpressionScan { get; set; }
    
    public bool IsImplantPositionScan { get; set; }

    /// <summary>
    /// computes unregistered output file name if OutputFileName is set, if it is not set it returns the value of OutputFileName
    /// CAM uses this to search for the correct stl
    /// </summary>
    
    [Obsolete]
    public string? OutputFilenameUnregistered
    {
        get
        {
            if (string.IsNullOrEmpty(_outputFileName))
            {
                return _outputFileName;
            }

            // The plain name is returned only for a scanner with Z axis orientation on a
            // non-impression scan. All other cases get the -unregistered variant.
            if (!DentalConfig.ScanManager.DentalProjectNaming.ScannerHasZAxisOrientation || IsImpressionScan)
            {
                return OutputFilenameUnregisteredRaw;
            }
            else
            {
                return _outputFileName;
            }
        }
    }

    /// <summary>
    /// is OutputFilename the unregistered output filename
    /// </summary>
    public bool? OutputFilenameIsUnregistered
    {
        get
        {
            if (string.IsNullOrEmpty(_outputFileName))
            {
                return null;
            }
            // Only the end of the file name without extension counts, ignoring case. Example:
            // C:\case\a-Unregistered.stl gives true; C:\case\a-unregistered-x.stl gives false.
            if (!Path.GetFileNameWithoutExtension(_outputFileName)
                     .ToLowerInvariant().EndsWith("-unregistered".ToLowerInvariant()))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// computes unregistered output file name if OutputFileName is set, if it is not set it returns the value of OutputFileName
    /// CAM uses this to search for the correct stl
    /// </summary>
    public string? OutputFilenameUnregisteredRaw => InsertMarkerIntoRegisteredFilename("-unregistered");
    
    /// <summary>
    /// OutputFilename without the unregistered or preregistered marker
    /// CAM uses this to search for the correct stl
    /// </summary>
    public string? OutputFilenameRegisteredRaw
    {
        get
        {
            if (string.IsNullOrEmpty(_outputFileName))
            {
                return _outputFileName;
            }
            // The unregistered marker is tested first, so a name ending in it is stripped of that
            // marker only. Example: C:\case\a-unregistered.stl gives C:\case\a.stl.
            if (OutputFilenameIsUnregistered.GetValueOrDefault(false))
            {
                return ExtractLastOccurenceOfString(_outputFileName, "-unregistered");
            }
            if (OutputFilenameIsPreregistered.GetValueOrDefault(false))
            {
                return ExtractLastOccurenceOfString(_outputFileName, "-preregistered");
            }
            return _outputFileName;
        }
    }

    private string ExtractLastOccurenceOfString(string str, string str2Search)
    {
        // This removes the last match anywhere in the string, ignoring case. Callers reach here
        // only when the name without extension ends with the marker, so that suffix is the one
        // removed and the extension stays.
        var index = str.LastIndexOf(str2Search, StringComparison.InvariantCultureIgnoreCase);
        if (index >= 0)
        {
            return str.Substring(0, index) + str.Substring(index + str2Search.Length);
        }
        return str;
    }

    /// <summary>
    /// Builds from the registered name, so a name already carrying one marker is switched rather
    /// than stacked. Example: C:\case\a-preregistered.stl with -unregistered gives
    /// C:\case\a-unregistered.stl. A backslash always joins directory and name.
    /// </summary>
    private string? InsertMarkerIntoRegisteredFilename(string marker)
    {
        var registeredFileName = OutputFilenameRegisteredRaw;
        if (string.IsNullOrEmpty(registeredFileName))
        {
            return registeredFileName;
        }
        var directory = Path.GetDirectoryName(registeredFileName);
        var fileName = Path.GetFileNameWithoutExtension(registeredFileName);
        var extension = Path.GetExtension(registeredFileName);
        return string.Format("{0}\\{1}{2}{3}", directory, fileName, marker, extension);
    }

    /// <summary>
    /// is OutputFilename the preregistered output filename
    /// </summary>
    public bool? OutputFilenameIsPreregistered
    {
        get
        {
            if (string.IsNullOrEmpty(_outputFileName))
            {
                return null;
            }
            if (!Path.GetFileNameWithoutExtension(_outputFileName)
                     .ToLowerInvariant().EndsWith("-preregistered".ToLowerInvariant()))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// computes preregistered output file name if OutputFileName is set, if it is not set it returns the value of OutputFileName
    /// CAM uses this to search for the correct stl
    /// </summary>
    public string? OutputFilenamePreregisteredRaw => InsertMarkerIntoRegisteredFilename("-preregistered");

    public DateTime? LastTreatmentModDate
    {
        get => _lastTreatmentModDate;
        set
        {
            _lastTreatmentModDate = value;
            // The date is not read by ScanRequired. Setting it only forces a fresh disk check of
            // the current name.
            if (string.IsNullOrEmpty(OutputFilename))
            {
                ScanDataExists = false;
                return;
            }
            ScanDataExists = !(ScanRequired());
        }
    }

    /// <summary>
    /// the name of the stl binary wax-up or casting block corresponding to the opposite Parallelisation type e.g.
    /// InvPrep corresponding to Prep
    /// </summary>
    public string? ColorKeyForAll { get; set; }

    /// <summary>
    /// Simple notifier that data for the assigned ScanDefinition exists on disk
    /// </summary>
    public bool ScanDataExists
    {
        get
        {
            // With the XML setting on, existence comes from ScanData, or from DowngradableScan
            // when no ScanData is assigned, and the stored flag is ignored. If neither is assigned
            // the result is false.
            if (DentalConfig.ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
            {
                // If the ScanData is available, use it to determine existence
                if (ScanData != null)
                {
                    return ScanData.ScanDataExists;
                }
                // Otherwise, check if DowngradableScan is available and use it if it exists
                return DowngradableScan != null && DowngradableScan.ScanDataExists;
            }
            return _scanDataExists;
        }
        set
        {
            // While ScanData is assigned, sets are dropped without a change notification. With the
            // XML setting on and no ScanData, the value is stored and notified but the getter does
            // not read it.
            if (ScanData != null)
            {
                return;
            }
            _scanDataExists = value;
            OnPropertyChanged(nameof(ScanDataExists));
        }
    }

    /// <summary>
    /// If set, this decides whether the scan is supposed to be a lower scan onto upper scan or an upper scan
    /// onto lowerscan
    /// </summary>
    public Origin ForcedOrigin
    {
        get => _forcedOrigin;
        set => _forcedOrigin = value;
    }
    
    /// <summary>
    /// Downgradable scan set by function
    /// </summary>
    public ScanData? DowngradableScan;
    




    #endregion
    
    /// <summary>
    /// trigger ui changes for frontend
    /// </summary>
    /// <param name="propName"></param>
    public void TriggerPropertyChange(string propName)
    {
        OnPropertyChanged(propName);
    }
    
    /// <summary>
    /// Check if data exists
    /// </summary>
    /// <returns></returns>
    public bool ScanRequired()
    {
        // First stage: a temporary file name from ScanData, or from DowngradableScan when ScanData
        // is null, replaces the normal candidates. Only when neither has one are the unregistered,
        // registered and preregistered names checked across all extensions. Any existing file
        // means no scan is required.
        var candidateFileNames = new List<string>();
        // used prior to processing and transfer
        if (ScanData != null && !string.IsNullOrEmpty(ScanData.TemporaryFilenameWithDir))
        {
            candidateFileNames.Add(ScanData.TemporaryFilenameWithDir);
        }
        
        if (ScanData == null && DowngradableScan != null && !string.IsNullOrEmpty(DowngradableScan.TemporaryFilenameWithDir))
        {
            candidateFileNames.Add(DowngradableScan.TemporaryFilenameWithDir);
        }
        
        if (candidateFileNames.Count == 0)
        {
            candidateFileNames.AddRange(GetPossibleOutputFileNamesUnregistered());
            candidateFileNames.AddRange(GetPossibleOutputFileNamesRegistered());
            candidateFileNames.AddRange(GetPossibleOutputFileNamesPreregistered());
        }

        foreach (var candidateFileName in candidateFileNames)
        {
            if (File.Exists(candidateFileName))
            {
                return false;
            }
        }

        // Second stage, reached only when no first-stage candidate exists. Implant reference and
        // position files are kept per tooth. For such an extension the scan is required as soon as
        // one tooth has neither a registered nor an unregistered file, and with no tooth numbers
        // it is not required. Any other extension means required.
        var existingOutputFileName = GetExistingOutputFileName();
        var implantExtensions = new List<string>
        {
            DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_REFERENCE_EXT,
            DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_POSITION_EXT
        };
        if (!string.IsNullOrEmpty(existingOutputFileName) && implantExtensions.Contains(Path.GetExtension(existingOutputFileName), StringComparer.InvariantCultureIgnoreCase))
        {
            if (ToothNumber != null && ToothNumber.Count > 0)
            {
                foreach (int toothId in ToothNumber)
                {
                    var toothFileName = DentalConfig.ScanManager.DentalProjectNaming.ReplaceJawMarkerInFileNameByToothId(existingOutputFileName, toothId);
                    string registeredFileName;
                    string unregisteredFileName;
                    // Regex.Replace drops every occurrence of the marker, ignoring case, unlike
                    // ExtractLastOccurenceOfString, which drops only the last.
                    if (toothFileName.IndexOf("-unregistered", StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        registeredFileName = System.Text.RegularExpressions.Regex.Replace(toothFileName, "-unregistered", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        unregisteredFileName = toothFileName;
                    }
                    else
                    {
                        registeredFileName = toothFileName;
                        var extension = Path.GetExtension(registeredFileName);
                        var directory = Path.GetDirectoryName(registeredFileName);
                        var fileName = Path.GetFileNameWithoutExtension(registeredFileName);
                        // The marker goes before the extension: dir\name.ext becomes
                        // dir\name-unregistered.ext.
                        unregisteredFileName = directory + "\\" + fileName + "-unregistered" + extension;
                    }
                    if (!File.Exists(registeredFileName) && !File.Exists(unregisteredFileName))
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Equality compares OutputFilename ordinally and case-sensitively. Two instances with null
    /// names are equal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        if (obj is not ExtendedScanDefinition other)
        {
            return false;
        }
        return OutputFilename == other.OutputFilename;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Deletes the registered file if the output file is a different one
    /// </summary>
    public void PerformPostScanOperations()
    {
        if (string.IsNullOrEmpty(OutputFilename))
        {
            return;
        }
        // Deletes the file under the registered name only when the output is a different name,
        // ignoring case. Example: output C:\case\a-unregistered.stl removes C:\case\a.stl if
        // present. A failed delete is shown to the user and not rethrown.
        if (File.Exists(OutputFilenameRegisteredRaw) && !OutputFilename.Equals(OutputFilenameRegisteredRaw, StringComparison.InvariantCultureIgnoreCase))
        {
            try
            {
                File.Delete(OutputFilenameRegisteredRaw!);
            }
            catch (Exception ex)
            {
                DentalConfig.SolverenMessageBox.Show(string.Format(DentalConfig.ConfigBase.Translation["ScanManager.ErrorDeletingFile"], OutputFilenameRegisteredRaw, ex.Message));
            }
        }
    }
    
    /// <summary>
    /// Get the existing output filename before the initial one
    /// </summary>
    [SuppressMessage("ReSharper", "AssignmentInConditionalExpression")]
    public string? GetExistingOutputFileName()
    {
        // Search order is the output name with each extension, own extension first; then, for an
        // unregistered output, the registered name; then the bite-register fallback below. The
        // first existing path wins. If none exists, the output name is returned even though it is
        // not on disk.
        var outputNameCandidates = GetPossibleOutputFileNames();
        var alreadyExists = false;
        foreach (var candidateFileName in outputNameCandidates)
        {
            alreadyExists |= File.Exists(candidateFileName);
            if (alreadyExists)
            {
                return candidateFileName;
            }
        }

        if (OutputFilenameIsUnregistered.GetValueOrDefault())
        {
            alreadyExists = false;
            foreach (var candidateFileName in GetPossibleOutputFileNamesRegistered())
            {
                alreadyExists |= File.Exists(candidateFileName);
                if (File.Exists(candidateFileName))
                {
                    return candidateFileName;
                }
            }
        }
        
        // particular workaround for 2jaws zscan that uses biteregistration and lowerjaw
        if (!alreadyExists && Strategy == ScanType.VestibularRegistrationScan && DentalConfig.ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
        {
            String nameToCheck;
            // Swaps the jaw marker to find the other naming of a bite registration. Example:
            // case-lowerjaw-biteregister.stl is checked as case-biteregister.stl, and
            // case-biteregister.stl as case-lowerjaw-biteregister.stl. Contains is case-sensitive
            // and Replace changes every occurrence.
            if (OutputFilename!.Contains("lowerjaw"))
            {
                nameToCheck = OutputFilename.Replace("-lowerjaw", "");
            }
            else
            {
                nameToCheck = OutputFilename.Replace("biteregister", "lowerjaw-biteregister");
            }
            foreach (var candidateFileName in GetPossibleFileNamesForExt(nameToCheck, GetExtensionsToCheck()))
            {
                alreadyExists |= File.Exists(candidateFileName);
                if (File.Exists(candidateFileName))
                {
                    return candidateFileName;
                }
            }

            if (!alreadyExists && OutputFilenameIsUnregistered.GetValueOrDefault())
            {
                // Same swap, applied to the name without the -unregistered marker.
                if (OutputFilenameRegisteredRaw!.Contains("lowerjaw"))
                {
                    nameToCheck = OutputFilenameRegisteredRaw.Replace("-lowerjaw", "");
                }
                else
                {
                    nameToCheck = OutputFilenameRegisteredRaw.Replace("biteregister", "lowerjaw-biteregister");
                }
            
                foreach (var candidateFileName in GetPossibleFileNamesForExt(nameToCheck, GetExtensionsToCheck()))
                {
                    alreadyExists |= File.Exists(candidateFileName);
                    if (File.Exists(candidateFileName))
                    {
                        return candidateFileName;
                    }
                }
            }
        }
        // if nothing exists, use output filename
        return OutputFilename;
    }
    
    /// <summary>
    /// gets the current extension of the outputfilename (2nd value) and adds extensions in given priority to the output filename from extensionmanagers perspective (1st value)
    /// </summary>
    /// <returns></returns>
    private List<string> GetExtensionsToCheck()
    {
        // Order sets the search priority: the output's own extension first, then every supported
        // extension without a repeat. Contains and Remove here are case-sensitive, unlike the
        // implant check.
        var extensions = new List<string>();
        var newExt = Path.GetExtension(_outputFileName);
        // implantScanner uses own extensions that cannot be retrieved from the extension manager
        if (new List<string> { DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_REFERENCE_EXT, DentalConfig.ScanManager.DentalProjectNaming.IMPLANT_POSITION_EXT }.Contains(newExt, StringComparer.InvariantCultureIgnoreCase))
        {
            return new List<string> { newExt }; // Ignore file.outputextension
        }
        
        extensions.AddRange(DentalConfig.ExtensionManager.GetAllSupportedExtensionsForQuadaRix()!);
        
        if ( extensions.Contains(newExt))
        {
            extensions.Remove(newExt);
        }
        extensions.Insert(0, newExt);
        return extensions;
    }
    
    /// <summary>
    /// Get all possible output file names (check file system for unregistered file name)
    /// </summary>
    /// <returns></returns>
    private List<string> GetPossibleOutputFileNamesUnregistered()
    {
        return GetPossibleFileNamesForExt(OutputFilenameUnregisteredRaw!, GetExtensionsToCheck());
    }
    private List<string> GetPossibleOutputFileNamesRegistered()
    {
        return GetPossibleFileNamesForExt(OutputFilenameRegisteredRaw!, GetExtensionsToCheck());
    }
    
    /// <summary>
    /// Get all possible output file names (check file system for preregistered file name)
    /// </summary>
    /// <returns></returns>
    private List<string> GetPossibleOutputFileNamesPreregistered()
    {
        return GetPossibleFileNamesForExt(OutputFilenamePreregisteredRaw!, GetExtensionsToCheck());
    }
    
    /// <summary>
    /// Get all possible output file names for the output filename
    /// </summary>
    /// <returns></returns>
    private List<string> GetPossibleOutputFileNames()
    {
        return GetPossibleFileNamesForExt(OutputFilename!, GetExtensionsToCheck());
    }

    private List<String> GetPossibleFileNamesForExt(string fileName, List<String> extList)
    {
        var retVal = new List<string>();
        foreach (var extElement in extList)
        {
            // If the output filename does not have an extension or the extension is not supported, we will force
            //  a change to the extension ourselves.
            var changedFilename = Path.ChangeExtension(fileName, extElement);
            retVal.Add(changedFilename);
        }
        return retVal;
    }

    /// <summary>
    /// Not safe. Use with caution!
    /// </summary>
    public string Debug_FileName
    {
        get
        {
            string jawMarker = "";
            // Markers are tested upper jaw first, then lower jaw, then tooth ids, and matching is
            // case-sensitive. A null OutputFilename throws here.
            if (OutputFilename!.Contains("upperjaw"))
            {
                jawMarker = "-upperjaw";
            }
            else
            {
                if (OutputFilename!.Contains("lowerjaw"))
                {
                    jawMarker = "-lowerjaw";
                }
                else
                {
                    if (Teeth is { Count: > 0 })
                    {
                        // The digit width comes from the first tooth only: three digits above 99,
                        // else two. With two teeth numbered from 23 the pattern is (-[0-9]{2}){2},
                        // and the last match in the name is used.
                        var singleIdsRegex = $"(-[0-9]{{{((Teeth[0].Number > 99) ? 3 : 2)}}}){{{Teeth.Count}}}"; // Returns for example two markers -23-24
                        var matchRegex = new System.Text.RegularExpressions.Regex(singleIdsRegex);
                        var matches = matchRegex.Matches(OutputFilename);
                        if (matches.Count > 0)
                        {
                            jawMarker = matches[matches.Count - 1].Value;
                        }
                    }
                }
            }
            // Example: Strategy X, ScanDataType Y, marker -upperjaw and extension .stl give
            // X-Y-upperjaw.stl.
            return $"{Strategy}-{ScanDataType}{jawMarker}{Path.GetExtension(OutputFilename)}";
        }
    }
}

/// <summary>
/// Plain settings holder. Nothing here sets defaults, so flags start false, nullable values start
/// null and ArticulationOptionForScanning starts at its enum default.
/// </summary>
[SuppressMessage("ReSharper", "CommentTypo")]
[SuppressMessage("ReSharper", "StringLiteralTypo")]
public class ScanDefinitionGeneratorSettingsDesktop
{
    /// <summary>
    /// Often used by customer specific impl.
    /// </summary>
    public Treatment? Treatment { get; set; }

    /// <summary>
    /// Old customer magic. If true, no full scans of the upper and lower jaw are needed.
    /// </summary>
    public bool OverviewScanSupported { get; set; }

    /// <summary>
    /// Old debug magic. Instructs the ScanAssistant to run a dedicated scan for the pontic.
    /// </summary>
    public bool SeparateScanForPontic { get; set; }

    /// <summary>
    /// Old debug magic. Conversion of internal Die IDs to user visible Die Display IDs.
    /// Important: The lowerjaw has usually a different numbering than the upperjaw!
    /// </summary>
    public IDieIdToDieDisplayIdConverter? DieIdConverter { get; set; }

    /// <summary>
    /// Old debug magic. Statistic about maximum dies in scene.
    /// </summary>
    public int? DieCount { get; set; }

    /// <summary>
    /// Old debug magic. For each die, 3 scans will be generated instead of 3 scans.
    /// Scan example:
    /// PrepA-U.stl
    /// PrepB-U.stl
    /// PrepC-U.stl
    /// would be replaced by:
    /// ScanA-U-1.stl
    /// ScanB-U-1.stl
    /// ScanC-U-1.stl
    /// ScanA-U-2.stl
    /// ScanB-U-2.stl
    /// ....
    /// </summary>
    public bool ScanPrepsOnMultiDie { get; set; }

    /// <summary>
    /// In particular for Barracuda scanner which struggles with duplicate dies in the scene. For supported workflows, this replaces the catRataJSON parameter "advancedScanMarker"
    /// </summary>
    public bool UseExtraJawScanMarkerForScanPerUnit { get; set; }

    /// <summary>
    /// Often used by customer specific impl.
    /// </summary>
    public Boolean ForceExtraJawScanMarkerForOptimizedPreparations { get; set; }
    
    /// <summary>
    /// If true hddingolpex.scanner.filename.dotScanPerUnitForGivenFilenames parameter is ignored
    /// </summary>
    public bool UseScanPerUnit { get; set; }

    /// <summary>
    /// True if scanner creates implant reference scans
    /// </summary>
    public bool IsImplantReferenceScanner { get; set; }
    
    /// <summary>
    /// True if scanner creates implant position scans
    /// </summary>
    public bool IsImplantPositionScanner { get; set; }
    
    /// <summary>
    /// Scanners which produce triangle patches cannot be processed in CAM directly.
    /// With this property, the data gets converted to a point cloud and can then be used in CAM, although not ideal.
    /// </summary>
    public bool ScannerDeliversTrianglePatchesInsteadOfPointClouds { get; set; }

    /// <summary>
    /// Some scanner needs a top down and a bottom up waxup scan
    /// </summary>
    public bool ScanWaxupFromBothWay { get; set; }

    /// <summary>
    /// Registration strategy for mostly optical articulator requires a scan of both jaws without articulator.
    /// In CAM both scans are individually saved and treated as a registered pair/wide-spread overview
    /// </summary>
    public bool TreatArticulatorAsRegisteredJaws { get; set; }

    /// <summary>
    /// If true with TreatArticulatorAsRegisteredJaws it requires a unique markerId. This way two scans (unregistered and registered) are created id the usermight forget to remove the articulator
    /// </summary>
    public bool VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws { get; set; }

    /// <summary>
    /// Flag which tells the scanmanager whether the scannerclient requires the displayname of the current transfer plate as an info.
    /// This can be used as VestibularScan marker for example
    /// </summary>
    public bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans { get; set; }

    /// <summary>
    /// Does the Scanner support full size dental arches, compressed jaws or individual teeth for for single- or double-jaw scans?
    /// </summary>
    public ArticulationOption ArticulationOptionForScanning { get; set; }
    
    /// <summary>
    /// When set to true, another scan needs to be added to the plan: The ignore preparation scan
    /// This scan contains just the opposite jaw without any preparation that have been scanned prior.
    /// This scan is important for scanners that register every scan independently, because sticking plates
    /// will make the registration of scans between premolars and molars of the opposite jaw less accurately.
    /// As of time of writing, the myScan panda with multidie plate doesn't need the ignore preparation scan, 
    /// because the single-Die-view overlays to make the registration more accurate for all own preparations
    /// If a scanner can store multiple scans per scan taking, this might not be needed.
    /// </summary>
    public bool EnforcePreRegisteredRegistrationMarkerForPreparations { get; set; }

    /// <summary>
    /// For logging
    /// </summary>
    public string? ScannerName { get; set; }
}
}
