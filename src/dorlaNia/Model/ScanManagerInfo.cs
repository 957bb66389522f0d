using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using DentalConfig;
namespace dorlaNia.Model
{
    /// <summary>
    ///   This class stores intermediate scan data during a scan session for a treatment until the whole treatment is
    ///   finished.
    /// </summary>
    [welnodor.GenerateXmlSerializerInclude]
    public class ScanManagerInfo
    {
        #region Constants

        // extension for temporary dormevio info file
        public const string EXT_SCANINFOFILE = ".scanManagerInfo";
        // the dormevio can add a marker to the actual scan data file name, used to identify scans that have not been finished, correct and confirmed
        public const string MARKER_TEMPSCANFILE = ".unfinished";

        #endregion

        #region Member Variables

        /// <summary>
        /// Both are private, so XmlSerializer never writes them. Load sets them after creating or
        /// reading the file. An instance made any other way has them null, so Save and Delete
        /// return false and added scans get no folder.
        /// </summary>
        private string Folder;
        // full path
        private string Filename;

        #endregion

        #region Serialized Values

        public string ProjectName { get; set; }
        /// <summary>
        /// These element names are part of the file format. The list is written as
        /// &lt;Scans&gt;&lt;Scan&gt;…&lt;/Scan&gt;&lt;/Scans&gt;, and renaming either name stops
        /// existing files from loading their scans.
        /// </summary>
        [XmlArray("Scans"), XmlArrayItem("Scan")]
        public List<ScanData> Scans { get; set; }

        // save static information and optional build information to help with error handling - do not log this information
        public string StaticInfo;
        /// <summary>
        /// These public fields are overwritten on every Save with the values current at that
        /// moment.
        /// </summary>
        public string ProductName;                                              // eg: welnodor DentalCAD Scan [Engine build 8391]
        public string EngineBuildString;                                        // VersionInfo, used to identify internal releases/PreReleases
        public string SaveTime;

        /// <summary>
        /// Written only while EngineBuildSpecified is true, following XmlSerializer's "Specified"
        /// convention. A value of 0 or less leaves the element out.
        /// </summary>
        public int EngineBuild;                                                 // added in 2.5.0 000

        /// <summary>
        /// Save replaces this list with the merged history, so it holds entries from earlier
        /// sessions plus the builds that saved in this one.
        /// </summary>
        [XmlArray("EngineBuildHistory")]
        [XmlArrayItem("EngineBuildHistoryToken")]
        public List<string> EngineBuildHistory;                                 // added in 2.5.1

        /// <summary>
        /// Marks that the info file was just created with no scandata.
        /// It is set only on creation and not used when saved into the xml.
        /// </summary>
        [XmlIgnore] public bool NewlyCreated { get; set; }

        #endregion

        #region Un-/Serialize

        /// <summary>
        ///   Tries to find an existing ScanManagerInfo for the project.
        ///   If nothing is found a new instance is returned.
        /// </summary>
        public static ScanManagerInfo Load(Treatment treatment)
        {
            ScanManagerInfo result = null;
            // The info file sits in the project folder and is named after the project. For
            // example, project "Case1" gives "Case1.scanManagerInfo" inside ProjectPath.
            string infoFilename = Path.Combine(treatment.ProjectPath, treatment.ProjectName + EXT_SCANINFOFILE);
            if (string.IsNullOrEmpty(infoFilename))
            {
                return null;
            }

            // A missing file is not an error. An empty instance is returned with NewlyCreated set,
            // and nothing is written until Save.
            if (!File.Exists(infoFilename))
            {
                // create new file name
                result = new ScanManagerInfo
                             {
                                 ProjectName = treatment.ProjectName, 
                                 Scans = new List<ScanData>(), 
                                 NewlyCreated = true, 
                                 Folder = treatment.ProjectPath, 
                                 Filename = infoFilename
                             };
                return result;
            }

            try
            {
                XmlSerializer s = ConfigBase.GetXmlSerializer(typeof(ScanManagerInfo));
                // FileShare.ReadWrite matches the sharing Save uses, so reading works while
                // another handle has the file open for writing.
                using (FileStream fs = new FileStream(infoFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // "as" gives null if the root element is some other type, and Load then
                        // returns null.
                        result = s.Deserialize(fs) as ScanManagerInfo;
                        if (result != null)
                        {
                            result.NewlyCreated = false;
                            // Folder and Filename are not in the XML and TemporaryFilenameWithDir
                            // is XmlIgnore. All of them are rebuilt from the current project
                            // folder, so a moved project still finds its scans by file name.
                            result.Folder = treatment.ProjectPath;
                            result.Filename = infoFilename;
                            foreach (ScanData data in result.Scans)
                            {
                                data.TemporaryFilenameWithDir = Path.Combine(result.Folder, data.TemporaryFilename);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // only trace, never show to the user
                        Trace.WriteLine("ScanManagerInfo: Error de-serializing file '" + infoFilename + "':\n" + e);
                        // Unlike Save and Delete, Load rethrows, so callers must handle
                        // exceptions. A read failure is traced twice, once here and once by the
                        // outer handler.
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                // only trace, never show to the user
                Trace.WriteLine("ScanManagerInfo: Error opening file '" + infoFilename + "':\n" + e);
                throw;
            }

            return result;
        }

        /// <summary>
        ///   Saves the current ScanManagerInfo to the file.
        ///   Overrides so save it at a different moment. Usally
        ///   the location is known from the Load-call.
        /// </summary>
        public bool Save()
        {
            // Filename comes only from Load. Without it there is nothing to write to.
            if (string.IsNullOrEmpty(Filename))
            {
                return false;
            }

            // now store static information for error reporting - only used when error reporting is enabled
            StaticInfo = ErrorReporting.GetMetaData("ErrorReportingStaticInfo");
            ProductName = ErrorReporting.GetMetaData("ProductName");
            EngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
            // Twelve digits at minute resolution, with invariant culture so the digits don't
            // depend on the user's locale. For example, 14:05 ends the string in "1405".
            SaveTime = DateTime.Now.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

            // The token must be added before the merge on the next line, so the saved file always
            // lists the build doing the save. Each Save adds one more token in memory, but the
            // merge writes a given build only once.
            AddScanInfoHistoryToken();
            EngineBuildHistory = ScanInfoHistoryProductInformationsForExport;

            // in 2.5.0 - 003 we started to save that information into a separate list, here we need to fill list from old token list
            
            XmlSerializer s = ConfigBase.GetXmlSerializer(typeof(ScanManagerInfo));
            try
            {
                // FileMode.Create replaces the previous contents of the file.
                using (FileStream fs = new FileStream(Filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    s.Serialize(fs, this);
                }
            }
            catch (Exception e)
            {
                // only trace, never show to the user
                Trace.WriteLine("ScanManagerInfo: Error saving file '" + Filename + "':\n" + e);
                // A failed write is traced and reported through the return value. NewlyCreated
                // keeps its old value.
                return false;
            }

            // Cleared only after the file was written.
            NewlyCreated = false;

            return true;
        }

        /// <summary>
        /// Removes only the info file; scan files stay. File.Delete does not throw for a missing
        /// file, so that case returns true.
        /// </summary>
        public bool Delete()
        {
            if (string.IsNullOrEmpty(Filename))
            {
                return false;
            }

            try
            {
                File.Delete(Filename);
            }
            catch (Exception e)
            {
                // only trace, never show to the user
                Trace.WriteLine("ScanManagerInfo: Error deleting file '" + Filename + "':\n" + e);
                return false;
            }

            return true;
        }

        #endregion

        #region Add/Remove/Find Scan Information


        /// <summary>
        /// Returns null when an entry for this definition and origin already exists. Use
        /// FindOrAddDataForScanDef to get the existing entry instead.
        /// </summary>
        public ScanData AddDataForScanDef(ExtendedScanDefinition esd, Origin origin, string tempFilename = null)
        {
            ScanData existingData = FindDataForScanDef(esd, origin);
            if (existingData != null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(tempFilename))
            {
                // The default name depends on origin. Registered and Preregistered use their raw
                // output names, and every other origin, including Unknown, uses OutputFilename.
                if (origin == Origin.Registered)
                {
                    tempFilename = esd.OutputFilenameRegisteredRaw;
                }
                else if (origin == Origin.Preregistered)
                {
                    tempFilename = esd.OutputFilenamePreregisteredRaw;
                }
                else
                {
                    tempFilename = esd.OutputFilename;
                }

                if (ConfigBase.ApplicationSettings.ScanManagerUseUnfinishedFileNames)
                {
                    // The marker goes in front of the extension, so "lower.stl" becomes
                    // "lower.unfinished.stl". A tempFilename passed in by the caller is used
                    // without the marker.
                    tempFilename = Path.ChangeExtension(tempFilename, MARKER_TEMPSCANFILE + Path.GetExtension(tempFilename));
                }
            }
            // 06/15/2012: To fix the scan filename prefix problem that we have left in , we force to complete path here
            if (string.IsNullOrEmpty(Path.GetDirectoryName(tempFilename)))
            {
                // A bare name goes into the project folder and a name with a directory is kept as
                // is. Load rebuilds the full path from the project folder, so after a reload a
                // file outside that folder is looked for inside it.
                tempFilename = Path.Combine(Folder, tempFilename);
            }

            ScanData data = new ScanData(esd, origin)
                                {
                                    TemporaryFilename = Path.GetFileName(tempFilename), 
                                    TemporaryFilenameWithDir = tempFilename
                                };
            Scans.Add(data);
            return data;
        }

        /// <summary>
        /// The entry is removed only if the scan file could be deleted, or if no deletion was
        /// needed. A failed delete leaves the entry and returns false. Changes are held in memory
        /// until Save.
        /// </summary>
        public bool RemoveData(ScanData data, bool deleteScanFile = true)
        {
            if (data == null)
            {
                return false;
            }

            if (data.ScanDataExists && deleteScanFile)
            {
                // the actual scan file for that scan definition also needs to be deleted
                try
                {
                    File.Delete(data.TemporaryFilenameWithDir);
                }
                catch (Exception e)
                {
                    // only trace, never show to the user
                    Trace.WriteLine("ScanManagerInfo: Error deleting scan file '" + data.TemporaryFilenameWithDir + "':\n" + e);
                    return false;
                }
            }

            // ScanData does not override Equals, so this removes by reference.
            return Scans.Remove(data);
        }

        public bool RemoveDataForScanDef(ExtendedScanDefinition esd, Origin origin, bool deleteScanFile = true)
        {
            return RemoveData(FindDataForScanDef(esd, origin), deleteScanFile);
        }

        /// <summary>
        /// Removes scan info for the given scan file.
        /// It is not checked that the scan file really exists.
        /// </summary>
        /// <param name="fileName">Name of the file to delete - this maybe the full filename with directory or filename without directory that is actually in the project.</param>
        /// <param name="deleteScanFile">When set to true, then the scan file is deleted - do not pass true if the file does not exist</param>
        /// <returns>False, when the scan file or the scan info file could not be deleted; otherwise True.</returns>
        public bool RemoveDataForScanFile(string fileName, bool deleteScanFile = true)
        {
            return RemoveData(FindDataForScanFile(fileName), deleteScanFile);
        }

        public ScanData FindDataForScanDef(ExtendedScanDefinition esd, Origin origin)
        {
            // The first match wins. AddDataForScanDef checks through here, so it never adds a
            // second entry for the same definition and origin.
            foreach (ScanData data in Scans)
            {
                if (data.IsEqual(esd, origin))
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds scan data for STL files.
        /// It is not tested wether the file really exists.
        /// </summary>
        /// <param name="fileName">Name of the STL file - this can contain full path or file name only. Any of the middle segments is removed during full path logic.</param>
        /// <returns>Null, when the file could not be found or when the STL file path is not unique; otherwise the appropriate scan data.</returns>
        public ScanData FindDataForScanFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            string tmpFilename = fileName;
            if (ConfigBase.ApplicationSettings.ScanManagerUseUnfinishedFileNames
                && !tmpFilename.Contains(MARKER_TEMPSCANFILE))
            {
                // Lets callers pass the finished name. For example, "lower.stl" is looked up as
                // "lower.unfinished.stl". Contains is case-sensitive and also matches the marker
                // inside directory names.
                tmpFilename = Path.ChangeExtension(fileName, MARKER_TEMPSCANFILE + Path.GetExtension(fileName));
            }
            
            if (string.IsNullOrEmpty(Path.GetDirectoryName(tmpFilename)))
            {
                // This mirrors AddDataForScanDef, so both sides are compared as full paths.
                tmpFilename = Path.Combine(Folder, tmpFilename);
            }

            ScanData foundData = null;
            foreach (ScanData data in Scans)
            {
                // Plain string Equals is ordinal and case-sensitive, so "Lower.stl" does not match
                // "lower.stl", and both paths must be spelled the same way.
                if (data.TemporaryFilenameWithDir.Equals(tmpFilename))
                {
                    if (foundData != null)
                    {
                        Trace.WriteLine("ScanManagerInfo: Found a duplicate file name while searching for '" + tmpFilename +
                                        "':\n- first  = " + foundData + "\n- second = " + data);
                        // Two entries on the same path give null rather than an arbitrary pick.
                        // The trace lists both.
                        return null;
                    }
                    foundData = data;
                }
            }
            return foundData;
        }

        /// <summary>
        /// Never returns null. When Find misses, Add's own lookup misses too, so Add creates the
        /// entry.
        /// </summary>
        public ScanData FindOrAddDataForScanDef(ExtendedScanDefinition esd, Origin origin, string tempFilename = null)
        {
            ScanData data = FindDataForScanDef(esd, origin);
            if (data == null)
            {
                data = AddDataForScanDef(esd, origin, tempFilename);
            }
            return data;
        }



        #endregion







        #region 2.5.0.000 History

        [XmlIgnore]
        public bool EngineBuildSpecified => EngineBuild > 0;

        /// <summary>
        /// A null or empty history leaves the element out. Reading such a file leaves
        /// EngineBuildHistory null.
        /// </summary>
        [XmlIgnore]
        public bool EngineBuildHistorySpecified => EngineBuildHistory is { Count: > 0 };

        /// <summary>
        /// Only tokens added in this session live here. Earlier sessions survive only as the
        /// strings in EngineBuildHistory.
        /// </summary>
        [XmlIgnore] private List<ScanInfoHistoryToken> _ScanInfoHistory = [];

        private List<ScanInfoHistoryToken> ScanInfoHistoryTokens => _ScanInfoHistory == null
                                                                        ? []
                                                                        : [.. _ScanInfoHistory];

        private List<string> ScanInfoHistoryProductInformationsForExport
        {
            get
            {
                // Loaded strings come first in their stored order. New tokens are appended and
                // exact duplicates are skipped.
                List<string> productInformations = EngineBuildHistorySpecified
                                                       ? [.. EngineBuildHistory]
                                                       : [];
                if (_ScanInfoHistory is not null)
                {
                    foreach (ScanInfoHistoryToken t in _ScanInfoHistory)
                    {
                        // Produces for example "EngineBuild(1234),DevType(…),ProductName(…)".
                        // Changing this format stops old entries from matching, so the same build
                        // would be listed twice.
                        string p = "EngineBuild(" + t.EngineBuild                       + "),"  +
                                   "DevType("     + t.DevelopmentTypeForDisplay         + ")," +
                                   "ProductName(" + t.ProductName                       + ")";
                        if (!productInformations.Contains(p))
                        {
                            productInformations.Add(p);
                        }
                    }
                }

                return productInformations;
            }
        }

        /// <summary>
        /// Each call adds an entry, even for the same build.
        /// </summary>
        public void AddScanInfoHistoryToken() => AddScanInfoHistoryToken(ScanInfoHistoryToken.NewToken);

        public void AddScanInfoHistoryToken(ScanInfoHistoryToken t)
        {
            // lock throws on null, so the list must exist first.
            if (_ScanInfoHistory is null)
            {
                _ScanInfoHistory = [];
            }

            lock (_ScanInfoHistory)
            {
                _ScanInfoHistory.Add(t);
            }
        }
        #endregion
    }

    /// <summary>
    /// Stores scan information for a single scan definition.
    /// </summary>
    public class ScanData
    {
        #region Not Serialized

        /// <summary>
        /// Serialized through XmlScanDataTypeString, so an unknown name loads as Unknown instead of
        /// failing the file.
        /// </summary>
        [XmlIgnore] public ScanDataType ScanDataType;

        /// <summary>
        /// Scan strategies which have been actually used.
        /// </summary>
        [XmlIgnore] public ScanType Strategy;

        /// <summary>
        /// If this is object scan data, then they are for these teeth.
        /// </summary>
        [XmlIgnore] public List<int> ToothNumber;

        /// <summary>
        /// Stores how this scan file came to be - this information is used to determine the matching processing steps.
        /// For example, a voodoo scan can be preregistered (rendering a preregistered scan) or registered (rendering
        /// a registered scan) - each case has different post-processing.
        /// </summary>
        [XmlIgnore] public Origin Origin;

        /// <summary>
        /// Optional flag that can be set, when a scans is found to be degraded. If not set, this info is not available.
        /// </summary>
        [XmlIgnore] public bool? IsDegraded;

        #endregion


        #region Serialized

        [XmlElement("Filename")]
        public string TemporaryFilename;                            // name of the last scan file, or specified after renaming (overwrites it)
        [XmlElement("OriginalFilename")]
        public string OriginalFilename;                             // name of the original scan file; only set when scan was renamed

        /// <summary>
        /// Rebuilt by Load from the project folder and TemporaryFilename.
        /// </summary>
        [XmlIgnore] public string TemporaryFilenameWithDir;         // full path to original scan file or renamed object scan; not serialized

        [XmlElement("ScanDataType")]
        public string XmlScanDataTypeString
        {
            get => ScanDataType.ToString();
            set => ScanDataType = StringToEnum(value, ScanDataType.Unknown);
        }

        [XmlElement("Strategy")]
        public string XmlStrategyString
        {
            get => Strategy.ToString();
            set => Strategy = StringToEnum(value, ScanType.Undefined);
        }

        [XmlElement("Teeth")]
        public string XmlTeethString
        {
            get
            {
                // With no teeth the element is left out. A list of 11, 12 and 13 is written as
                // "11,12,13".
                if (ToothNumber == null || ToothNumber.Count == 0)
                {
                    return null;
                }
                return string.Join(",", ToothNumber.ToArray());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    ToothNumber = null;
                    return;
                }
                try
                {
                    ToothNumber = [];
                    string[] split = value.Split(',');
                    foreach (string s in split)
                    {
                        // int.Parse allows spaces around each number, so "11, 12" reads. Any bad
                        // entry, such as "11,x" or "11,,12", discards the whole list.
                        ToothNumber.Add(int.Parse(s));
                    }
                }
                catch
                {
                    ToothNumber = null;
                }
            }
        }

        [XmlElement("Origin")]
        public string XmlOriginString
        {
            get => Origin.ToString();
            set => Origin = StringToEnum(value, Origin.Unknown);
        }

        [XmlElement("Degraded")]
        public string XmlDegradedString
        {
            // bool.ToString writes "True" or "False". bool.Parse ignores case, so "true" also
            // reads back.
            get => IsDegraded == null ? null : IsDegraded.ToString();
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    IsDegraded = null;
                    return;
                }
                try
                {
                    IsDegraded = bool.Parse(value);
                }
                catch (Exception)
                {
                    IsDegraded = null;
                }
            }
        }

        #endregion


        #region Constructors/Interface

        /// <summary>
        /// XmlSerializer needs a parameterless constructor.
        /// </summary>
        public ScanData() { }

        public ScanData(ExtendedScanDefinition esd, Origin origin)
        {
            ScanDataType = esd.ScanDataType;
            Strategy = esd.Strategy;
            // Teeth are stored sorted so IsEqual does not depend on the order of esd.Teeth. Null
            // Teeth gives null.
            ToothNumber = Sorted(esd.Teeth);
            Origin = origin;
        }

        [XmlIgnore]
        public bool ScanDataExists
        {
            get
            {
                bool result = false;
                if (!string.IsNullOrEmpty(TemporaryFilenameWithDir))
                {
                    return File.Exists(TemporaryFilenameWithDir);
                }
                return result;
            }
        }

        /// <summary>
        /// OriginalFilename is serialized, so the renamed state survives a reload.
        /// </summary>
        [XmlIgnore]
        public bool WasRenamed => !string.IsNullOrEmpty(OriginalFilename);

        public override string ToString()
        {
            string s = ScanDataType + "/" + Strategy;
            if (ScanDataType == dorlaNia.Model.ScanDataType.Overview)
            {
                bool lower = true;
                bool upper = true;
                // An empty tooth list leaves "lower" true, so an Overview with no teeth prints
                // "[LJ]".
                foreach (int number in ToothNumber ?? [])
                {
                    bool isUpper = dorlaNia.ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(number);
                    lower &= !isUpper;
                    upper &= isUpper;
                }
                if (lower)
                {
                    s += "[LJ]";
                } 
                else if (upper)
                {
                    s += "[UJ]";
                } else if (ToothNumber?.Count > 0)
                {
                    s += "[" + String.Join(",", ToothNumber) + "]";
                }
            }
            else if (Strategy != ScanType.VestibularRegistrationScan && ToothNumber?.Count > 0)
            {
                // Vestibular registration scans never list teeth.
                s += "[" + String.Join(",", ToothNumber) + "]";
            }

            s += "/" + Origin;

            s += ": " + (TemporaryFilename ?? "(no filename)");
            if (ScanDataExists)
            {
                s += " (exists)";
            }
            if (WasRenamed)
            {
                s += " (was:" + OriginalFilename + ")";
            }

            if (IsDegraded == true)
            {
                s += ", Degraded";
            }
            return s;
        }

        public bool IsEqual(ExtendedScanDefinition esd, Origin origin)
        {
            // Null and empty tooth lists count as equal. Both sides are sorted, so order does not
            // matter.
            return ScanDataType == esd.ScanDataType
                   && Strategy == esd.Strategy
                   && (ToothNumber ?? []).SequenceEqual(Sorted(esd.Teeth) ?? [])
                   && Origin == origin;
        }

        #endregion

        #region Rename
        /// <summary>
        /// Method sets the extension of TemporaryFilename and TemporaryFilenameWithDir.
        /// ONLY to be used when a file got newly generated and the extension changed. 
        /// </summary>
        /// <param name="newFileExtension">It must start with a "." (Example: ".mesh")</param>
        public void ChangeFileExtension(string newFileExtension)
        {
            // Changes only the stored names; the file on disk is not moved.
            TemporaryFilename = Path.ChangeExtension(TemporaryFilename, newFileExtension);
            TemporaryFilenameWithDir = Path.ChangeExtension(TemporaryFilenameWithDir, newFileExtension);
        }

        /// <summary>
        /// Rename the actual scan file to the new filename. This can be used if you want to 
        /// save a copy of the last version or just want a persistant link to the file.
        /// The original name will be stored. The name shall not contain any directory information,
        /// it will be placed in the same folder as the original file.
        /// </summary>
        /// <param name="newFilename">The new filename in the same folder.</param>
        /// <returns>True for success, false otherwise.</returns>
        public bool RenameTo(string newFilename)
        {
            if (WasRenamed)
            {
                // Only one rename at a time. UndoRename must run first so OriginalFilename keeps
                // the first name.
                return false;
            }

            // ensure there is a full path for the destination file
            string dir = Path.GetDirectoryName(newFilename);
            if (string.IsNullOrEmpty(dir))
            {
                // A bare name is placed in the folder of the current file.
                newFilename = Path.Combine(Path.GetDirectoryName(TemporaryFilenameWithDir), newFilename);
            }
            else if (!Path.GetDirectoryName(TemporaryFilenameWithDir).Equals(dir))
            {
                // Ordinal, case-sensitive comparison of directory strings. Any other folder is
                // refused.
                return false;
            }

            // File.Move throws if the target exists, so an existing file is never overwritten, and
            // the names stay unchanged on failure.
            if (!InternalRename(TemporaryFilenameWithDir, newFilename))
            {
                return false;
            }
            // Names are updated only after the move succeeded.
            OriginalFilename = TemporaryFilename;
            TemporaryFilename = Path.GetFileName(newFilename);
            TemporaryFilenameWithDir = newFilename;
            return true;
        }

        /// <summary>
        /// Undo's a rename request. The original file name is restored.
        /// </summary>
        /// <returns>True for success, false otherwise.</returns>
        public bool UndoRename()
        {
            if (!WasRenamed)
            {
                return false;
            }

            // The original name is resolved in the folder the file is currently in.
            string originalFullFilename = Path.Combine(Path.GetDirectoryName(TemporaryFilenameWithDir), OriginalFilename);
            if (!InternalRename(TemporaryFilenameWithDir, originalFullFilename))
            {
                return false;
            }

            TemporaryFilename = OriginalFilename;
            TemporaryFilenameWithDir = originalFullFilename;
            OriginalFilename = null;
            return true;
        }

        /// <summary>
        /// Turns an exception into false. The trace shows the full source path but only the
        /// target's file name.
        /// </summary>
        private bool InternalRename(string from, string to)
        {
            // rename the actual scan file
            try
            {
                File.Move(from, to);
            }
            catch (Exception e)
            {
                // only trace, never show to the user
                Trace.WriteLine("ScanManagerInfo: Failed to rename file from " + from + " to " + Path.GetFileName(to) + "\n" + e);
                return false;
            }

            return true;
        }
        #endregion


        #region Utils

        private List<int> Sorted(IList<Tooth> inList)
        {
            if (inList == null)
            {
                return null;
            }

            List<int> retval = inList.Select(t => t.Number).ToList();
            retval.Sort();

            return retval;
        }

        private T StringToEnum<T>(string stringValue, T defaultValue)
        {
            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    // Enum.Parse is case-sensitive and also accepts numeric strings, including
                    // numbers that are not defined. Any failure falls back to defaultValue.
                    return (T)Enum.Parse(typeof(T), stringValue);
                }
                catch
                {
                }
            }
            return defaultValue;
        }

        #endregion
    }

    // added in 2.5.0 000
    // information on versions - used for storing history in scan info and output files
    public class ScanInfoHistoryToken
    {
        public string ProductName;
        public string BuildInfo;                // added in 2.5.1
        public int EngineBuild;

        /// <summary>
        /// Always returns the same cached instance, created when the class is first used. Every
        /// token added through this property is that one object.
        /// </summary>
        public static ScanInfoHistoryToken NewToken => _NewTokenForCachingStaticInformation;
        private static ScanInfoHistoryToken GenerateNewTokenForCachingStaticInformation()
        {
            ScanInfoHistoryToken t = new();

            // The third part of the version is used. For example, version 2.5.8391.0 gives 8391.
            int engineBuild = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;
            t.ProductName = ConfigBase.ApplicationSettings.VendorProductName + " [Engine build " + engineBuild + "]";
            t.BuildInfo = DentalConfig.BuildInfo.BuildSystemString;
            t.EngineBuild = engineBuild;
            return t;
        }

        private static ScanInfoHistoryToken _NewTokenForCachingStaticInformation = GenerateNewTokenForCachingStaticInformation();

        /// <summary>
        /// Computed from the running application on each read, not stored in the token.
        /// </summary>
        public string DevelopmentTypeForDisplay => AppHelper.BuildInfo_GenerateInternalOrPrototypeVersion("");
    }
}
