/*
 * Extends a scan definition with working state used to decide whether a scan's output already
 * exists on disk. Everything is keyed on the output filename: assigning it, or the treatment
 * modification date, recomputes ScanDataExists through ScanRequired. ScanRequired probes candidate
 * paths built from the registered, unregistered and preregistered variants of that name, each
 * combined with a list of extensions. Variants are derived by stripping or inserting the
 * "-unregistered" and "-preregistered" markers just before the extension. When scan-data XML
 * writing is enabled in application settings, existence is read from the attached ScanData or
 * DowngradableScan instead of the stored flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dorlaNia.Model;
using System.IO;
using System.Text.RegularExpressions;
using DentalConfig;
using DentalConfig.ScanManager;



namespace dorlaNia
{
  /// <summary>
  /// Extend the base class ScanDefinition to stick some working values for the ScanManager to this object.
  /// </summary>
  public class ExtendedScanDefinition : ScanDefinition
  {
    #region Properties

    public String Description { get; set; }
    public String FileNameUserFriendly { get; set; }
    public String UserScanHelpImageString { get; set; }
    public Boolean CombineScanHelpImageWithTeeth { get; set; }

    public Boolean StoreAsPointCloud { get; set; }

    private DateTime? _lastTreatmentModDate = null;

    /// <summary>
    /// Wether or not the multiple die plate will be used for this scan
    /// </summary>
    public Boolean EnforceMultiDiePlate { get; set; }
    public string ProjectName { get; set; }
    /// <summary>
    /// Stores the name here and in the base class, then refreshes ScanDataExists: a null or empty
    /// name means no data, otherwise existence is the negation of ScanRequired, so every assignment
    /// queries the file system.
    /// </summary>
    public override string OutputFilename
    {
      get => _outputFileName;
      set
      {
        _outputFileName = value;
        base.OutputFilename = value;
        if(string.IsNullOrEmpty(_outputFileName))
        {
          ScanDataExists = false;
          return;
        }
        // This assignment has no effect while ScanData is attached, because the ScanDataExists
        // setter returns early in that case.
        ScanDataExists = !ScanRequired();
      }
    }

    public bool IsImpressionScan { get; set; }

    public bool IsImplantPositionScan { get; set; }

    [Obsolete]
    public string OutputFilenameUnregistered
    {
      get
      {
        // No unregistered version if filename is empty
        if (string.IsNullOrEmpty(_outputFileName))
          return _outputFileName;
        
        // If scanner has z-axis orientation there will always be an registered file and an unregistered file. Other scanners will only have an unregistered version
        // Impression scans will only have one dataset in the future
        if (!DentalProjectNaming.ScannerHasZAxisOrientation || IsImpressionScan)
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
    /// Null for an empty name; otherwise the file name without extension is tested
    /// case-insensitively, so "C:\p\jaw-Unregistered.stl" gives true and
    /// "C:\p\jaw-unregistered-x.stl" gives false.
    /// </summary>
    public bool? OutputFilenameIsUnregistered
    {
      get
      {
        if (string.IsNullOrEmpty(_outputFileName))
          return null;
        else if (!Path.GetFileNameWithoutExtension(_outputFileName).ToLowerInvariant().EndsWith("-unregistered".ToLowerInvariant()))
          return false;
        else
          return true;
      }
    }

    /// <summary>
    /// Built from the registered raw name, so an existing marker is replaced rather than doubled:
    /// "C:\p\jaw-preregistered.stl" becomes "C:\p\jaw.stl" and then "C:\p\jaw-unregistered.stl".
    /// </summary>
    public string OutputFilenameUnregisteredRaw
    {
      get { return InsertMarkerIntoRegisteredFilename("-unregistered"); }
    }

    public string OutputFilenameRegisteredRaw
    {
      get
      {
        // If no output filename is set then ret empty string because code goes crazy otherwise
        if (string.IsNullOrEmpty(_outputFileName))
          return _outputFileName;

        // The unregistered marker is checked first, and only one marker is stripped per call.
        if (OutputFilenameIsUnregistered == true)
        {
          return ExtractLastOccurenceOfString(_outputFileName, "-unregistered");
        }
        else if (OutputFilenameIsPreregistered == true)
        {
          return ExtractLastOccurenceOfString(_outputFileName, "-preregistered");
        }

        return _outputFileName;
      }
    }

    /// <summary>
    /// Removes only the last case-insensitive occurrence, which may lie anywhere in the path; for
    /// example "a-unregistered.stl" minus "-unregistered" gives "a.stl". The string is returned
    /// unchanged when there is no match.
    /// </summary>
    private string ExtractLastOccurenceOfString(string str, string str2Search)
    {
      var idx = str.LastIndexOf(str2Search, StringComparison.InvariantCultureIgnoreCase);
      if (idx >= 0)
      {
        return str.Substring(0, idx) + str.Substring(idx + str2Search.Length);
      }
      return str;
    }

    private string InsertMarkerIntoRegisteredFilename(string marker)
    {
      string fileName = OutputFilenameRegisteredRaw;

      if (string.IsNullOrEmpty(fileName))
        return fileName;

      var dirname = Path.GetDirectoryName(fileName);
      var filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
      var extension = Path.GetExtension(fileName);

      // The marker goes between the name and the extension, joined with a backslash; for example
      // "C:\p\jaw.stl" with "-preregistered" gives "C:\p\jaw-preregistered.stl".
      return $"{dirname}\\{filenameWithoutExtension}{marker}{extension}";
    }

    public bool? OutputFilenameIsPreregistered
    {
      get
      {
        if (string.IsNullOrEmpty(_outputFileName))
          return null;
        else if (!Path.GetFileNameWithoutExtension(_outputFileName).ToLowerInvariant().EndsWith("-preregistered".ToLowerInvariant()))
          return false;
        else
          return true;
      }
    }

    public string OutputFilenamePreregisteredRaw
    {
      get { return InsertMarkerIntoRegisteredFilename("-preregistered"); }
    }

    /// <summary>
    /// Assigning the date re-evaluates ScanDataExists in the same way as the OutputFilename setter.
    /// </summary>
    public DateTime? LastTreatmentModDate
    {
      get
      {
        return this._lastTreatmentModDate;
      }
      set
      {
        this._lastTreatmentModDate = value;
        if (string.IsNullOrEmpty(OutputFilename))
        {
          ScanDataExists = false;
          return;
        }
        ScanDataExists = !ScanRequired();
      }
    }

    public string ColorKeyForAll { get; set; }

    private bool _scanDataExists;
    /// <summary>
    /// In XML mode, ScanData takes precedence, then DowngradableScan, else false. Otherwise the
    /// locally stored flag is returned. The setter only stores the value and raises a change
    /// notification when no ScanData is attached.
    /// </summary>
    public bool ScanDataExists 
    {
      get
      {
        if (ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
        {
          if(ScanData != null)
            return ScanData.ScanDataExists;
          else
            return DowngradableScan != null && DowngradableScan.ScanDataExists;
        }
        else
        {
          return _scanDataExists;
        }
      }
      set
      {
        if (ScanData != null)
          return;
        _scanDataExists = value;
        this.OnPropertyChanged("ScanDataExists");
      }
    }

    /// <summary>
    /// When set, ScanData overrides both the stored existence flag and the filename probing in
    /// ScanRequired; DowngradableScan is consulted only while ScanData is null.
    /// </summary>
    public ScanData ScanData;
    public ScanData DowngradableScan;
    private Origin _forcedOrigin;
    public Origin ForcedOrigin
    {
      get { return _forcedOrigin; }
      set { _forcedOrigin = value; }
    }
    #endregion

    /// <summary>
    /// Lets outside code raise the base class change notification for any property name.
    /// </summary>
    public void TriggerPropertyChange(string propName)
    {
      OnPropertyChanged(propName);
    }
    #region Methods

    /// <summary>
    /// Check if this scan is required - compare the data from the scan to the Treatment last modification 
    /// </summary>
    /// <returns></returns>
    public Boolean ScanRequired()
    {
      // Candidates are either the temporary file of the attached scan data or, when there is none,
      // every marker variant of the output name with every extension to check.
      List<String> possibleScanOutputFilenames = new List<string>();

      // A temporary file makes it the sole candidate, so the filename variants are not probed at
      // all.
      if (ScanData != null && !string.IsNullOrEmpty(ScanData.TemporaryFilenameWithDir))
        possibleScanOutputFilenames.Add(ScanData.TemporaryFilenameWithDir);
      if (ScanData == null && DowngradableScan != null && !string.IsNullOrEmpty(DowngradableScan.TemporaryFilenameWithDir))
        possibleScanOutputFilenames.Add(DowngradableScan.TemporaryFilenameWithDir);
      if (possibleScanOutputFilenames.Count == 0)
      {
        // Probe order is unregistered, registered, then preregistered, each with the current
        // extension first; the first existing path ends the check.
        possibleScanOutputFilenames.AddRange(GetPossibleOutputFileNamesUnregistered());
        possibleScanOutputFilenames.AddRange(GetPossibleOutputFileNamesRegistered());
        possibleScanOutputFilenames.AddRange(GetPossibleOutputFileNamesPreregistered());
      }
      // check if one of the generated output files exist -> scan is not required
      foreach(var scanOutputFilename in possibleScanOutputFilenames)
      {
        if (File.Exists(scanOutputFilename))
          return false;
      }

      // Check special case that the existing filename is implant ref or implant pos => in this case the scan is not required
      String existingFileName = GetExistingOutputFileName();
      List<String> exTx = new List<string>() { DentalProjectNaming.IMPLANT_REFERENCE_EXT, DentalProjectNaming.IMPLANT_POSITION_EXT };
      // GetExistingOutputFileName falls back to OutputFilename when nothing exists, so this branch
      // can be entered on the implant extension alone.
      if (!string.IsNullOrEmpty(existingFileName) && exTx.Contains(Path.GetExtension(existingFileName), StringComparer.InvariantCultureIgnoreCase))
      {
        // Check teeth numbers. All teeth should exists in the preScaned file. otherwise rescan is required
        GetPossibleFileNamesForExt(existingFileName, GetExtensionsToCheck());
        // Without tooth numbers an implant file counts as sufficient and no scan is required.
        if (ToothNumber != null && ToothNumber.Count > 0)
        {
          foreach (var toothNumber in ToothNumber)
          {
            var tempScanTome = DentalProjectNaming.ReplaceJawMarkerInFileNameByToothId(existingFileName, toothNumber);
            var finFileName = "";
            var unModFileName = "";
            // Each tooth is checked in both spellings: if the name carries "-unregistered", every
            // occurrence is removed to get the plain form; otherwise the marker is inserted before
            // the extension. A tooth missing in both forms makes the scan required.
            if (tempScanTome.IndexOf("-unregistered", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
              finFileName = Regex.Replace(tempScanTome, "-unregistered", "", RegexOptions.IgnoreCase);
              unModFileName = tempScanTome;
            }
            else
            {
              finFileName = tempScanTome;
              var extension = Path.GetExtension(finFileName);
              var directory = Path.GetDirectoryName(finFileName);
              var fileNameWithout = Path.GetFileNameWithoutExtension(finFileName);
              unModFileName = directory + @"\" + fileNameWithout + "-unregistered" + extension;
            }

            if (!File.Exists(finFileName) && !File.Exists(unModFileName))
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
    /// Any two definitions with the same OutputFilename are equal; the string comparison is ordinal
    /// and case-sensitive.
    /// </summary>
    public override bool Equals(object obj)
    {
      // If both are null, or both are same instance, return true.
      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      // If one is null, but not both, return false.
      if (obj is not ExtendedScanDefinition)
        return false;

      var item2 = obj as ExtendedScanDefinition;

      return (OutputFilename == item2.OutputFilename);

    }


    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// If the marker-free registered variant exists and differs, ignoring case, from the current
    /// output name, it is deleted. A failed delete shows a translated message with the path and
    /// error text and is not rethrown.
    /// </summary>
    public void PerformPostScanOperations()
    {
      // delete unregistered file if existin
      if (string.IsNullOrEmpty(OutputFilename))
        return;
      if (File.Exists(OutputFilenameRegisteredRaw) &&
          !OutputFilename.Equals(OutputFilenameRegisteredRaw, StringComparison.InvariantCultureIgnoreCase))
      {
        try
        {
          File.Delete(OutputFilenameRegisteredRaw);
        }
        catch (Exception exc)
        {
          SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ScanManager.ErrorDeletingFile"],
            OutputFilenameRegisteredRaw, exc.Message));
        }
      }

    }

    /// <summary>
    /// Returns the first existing path in this order: the output name with each extension, then
    /// registered variants when the current name is unregistered, then the vestibular jaw-toggled
    /// names. Otherwise it returns OutputFilename whether or not it exists.
    /// </summary>
    public string GetExistingOutputFileName()
    {
      List<string> possibleScanOutputFilenames = GetPossibleOutputFileNames();

      bool foundPreScanFile = false;
      foreach (var scanOutputFilename in possibleScanOutputFilenames)
      {
        // The first hit returns immediately, so the accumulated flag is only false after the loop.
        foundPreScanFile |= File.Exists(scanOutputFilename);
        if (foundPreScanFile)
          return scanOutputFilename;
      }

      if (!foundPreScanFile && OutputFilenameIsUnregistered == true)
      {
        foundPreScanFile = false;
        possibleScanOutputFilenames = GetPossibleOutputFileNamesRegistered();
        foreach (var scanOutputFilename in possibleScanOutputFilenames)
        {
          foundPreScanFile |= File.Exists(scanOutputFilename);
          if (File.Exists(scanOutputFilename))
            return scanOutputFilename;
        }

      }

      // Special Case for VestibularRegistrationScan => Can happen, that the VestibularRegistrationScan has to be modded lowerjaw. This should not be checked here.
      if (!foundPreScanFile && Strategy == dorlaNia.Model.ScanType.VestibularRegistrationScan && ConfigBase.ApplicationSettings.ScanManagerWriteScanDataXmlFile)
      {
        string fileNameModded;
        // Toggles the jaw part of the name: a name containing "lowerjaw" loses "-lowerjaw", while
        // "p\biteregister.stl" becomes "p\lowerjaw-biteregister.stl".
        if(OutputFilename.Contains("lowerjaw"))
          fileNameModded = OutputFilename.Replace("-lowerjaw", "");
        else
          fileNameModded = OutputFilename.Replace("biteregister", "lowerjaw-biteregister");
        var possibleFileNames = GetPossibleFileNamesForExt(fileNameModded, GetExtensionsToCheck());
        foreach (String file in possibleFileNames)
        {
          foundPreScanFile |= File.Exists(file);
          if (File.Exists(file))
            return file;
        }
        if (!foundPreScanFile)
        {
          // The same toggle is retried on the registered raw name when the current name carries
          // the unregistered marker.
          if (OutputFilenameIsUnregistered == true)
          {
            if (OutputFilenameRegisteredRaw.Contains("lowerjaw"))
              fileNameModded = OutputFilenameRegisteredRaw.Replace("-lowerjaw", "");
            else
              fileNameModded = OutputFilenameRegisteredRaw.Replace("biteregister", "lowerjaw-biteregister");

            possibleFileNames = GetPossibleFileNamesForExt(fileNameModded, GetExtensionsToCheck());
            foreach (String file in possibleFileNames)
            {
              foundPreScanFile |= File.Exists(file);
              if (File.Exists(file))
                return file;
            }
          }
        }
      }

      return OutputFilename;
    }

    /// <summary>
    /// Implant extensions are exclusive and return a one-element list. Otherwise the supported
    /// extensions are returned with the current one moved to the front, so a supported list of A, B
    /// with current extension B gives B, A.
    /// </summary>
    private List<string> GetExtensionsToCheck()
    {
      var resultExtensions = new List<string>();
      // First priority is the extension of the exporter output filename (normally scanOutputExt)
      var scanExt = System.IO.Path.GetExtension(_outputFileName);
      List<string> exclusiveExt = new List<string>() { DentalProjectNaming.IMPLANT_REFERENCE_EXT, DentalProjectNaming.IMPLANT_POSITION_EXT };
      if(exclusiveExt.Contains(scanExt, StringComparer.InvariantCultureIgnoreCase))
      {
        return new List<string> { scanExt };
      }
      resultExtensions.AddRange(ExtensionManager.GetAllSupportedExtensionsForQuadaRix());
      if (resultExtensions.Contains(scanExt))
      {
        resultExtensions.Remove(scanExt);
      }
      resultExtensions.Insert(0, scanExt);
      return resultExtensions;
    }

    /// <summary>
    /// Create all possible output filenames based on the output filename/extension
    /// <returns>Returns List with filenames.</returns>
    private List<string> GetPossibleOutputFileNamesUnregistered()
    {
      return GetPossibleFileNamesForExt(OutputFilenameUnregisteredRaw, GetExtensionsToCheck());
    }

    private List<string> GetPossibleOutputFileNamesRegistered()
    {
      return GetPossibleFileNamesForExt(OutputFilenameRegisteredRaw, GetExtensionsToCheck());
    }

    private List<string> GetPossibleOutputFileNamesPreregistered()
    {
      return GetPossibleFileNamesForExt(OutputFilenamePreregisteredRaw, GetExtensionsToCheck());
    }
     
    private List<string> GetPossibleOutputFileNames()
    {

      return GetPossibleFileNamesForExt(OutputFilename, GetExtensionsToCheck());
    }
    /// <summary>
    /// Yields one path per extension in list order via Path.ChangeExtension, keeping duplicates. A
    /// file name without an extension simply gets each one appended.
    /// </summary>
    private List<string> GetPossibleFileNamesForExt(string fileName, List<string> extList)
    {
      List<string> scanOutputFilenames = new List<string>();

      foreach (string ext in extList)
      {
        string scanOutputFilename = System.IO.Path.ChangeExtension(fileName, ext);
        scanOutputFilenames.Add(scanOutputFilename);
      }
      return scanOutputFilenames;
    }

    /// <summary>
    /// Builds a label from Strategy, ScanDataType, a jaw or tooth suffix and the output extension.
    /// </summary>
    public string Debug_FileName
    {
      get
      {
        string fileappendix = "";
        if (OutputFilename.Contains("upperjaw"))
        {
          fileappendix = "-upperjaw";
        }
        else if (OutputFilename.Contains("lowerjaw"))
        {
          fileappendix = "-lowerjaw";
        }
        else if (this.Teeth != null && this.Teeth.Count > 0)
        {
          // The digit width follows the first tooth: 3 if its number exceeds 99, else 2. The
          // repeat count is the number of teeth, so teeth 14 and 15 give "(-[0-9]{2}){2}", which
          // matches "-14-15".
          string re = "(-[0-9]{" +
                      (this.Teeth[0].Number > 99 ? "3" : "2") +
                      "}){" + this.Teeth.Count.ToString() + "}";
          Regex toothNumbers = new Regex(re);
          MatchCollection matches = toothNumbers.Matches(OutputFilename);
          if (matches.Count > 0)
          {
            // When several runs of tooth numbers match, the last one in the name is used.
            fileappendix = (new System.Collections.ArrayList(matches)[matches.Count - 1] as Match).Value;
          }
        }

        return this.Strategy.ToString() + "-" + this.ScanDataType.ToString() + fileappendix + Path.GetExtension(OutputFilename);
      }
    }

    #endregion
  }
}
