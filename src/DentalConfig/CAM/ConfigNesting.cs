/*
 * Holds the XML-serializable settings used for nesting. There are two groups: material block
 * library filter entries loaded from a caller-given file, and per-user nesting preferences kept in
 * a fixed file under the user settings directory. The preferences hold strategy parameter
 * selections per machine, material and strategy, and holder/slot selections per machine and
 * material. Load and save failures are shown as notifications or reported rather than thrown, and
 * callers receive null on a failed load. A preferences file the serializer cannot parse is backed
 * up, replaced by an empty settings file, and read again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.Utils;
using DentalGUIHelper;
using welnodor;

namespace DentalConfig.CAM
{
    /// <summary>
    /// One filter rule; its nullable fields stay null when the element is absent from the XML, so
    /// callers can tell "unset" from false.
    /// </summary>
    public class NestingMaterialBlockLibraryFilterEntry
    {
        public NestingMaterialBlockLibraryFilterEntryType? FilterType;
        public string MaterialDescriptor;
        public bool? MaterialDescriptorUseRegEx;

        /// <summary>
        /// Compiled-regex cache; excluded from both binary and XML serialization, so it is rebuilt
        /// lazily after loading.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private Regex _MaterialDescriptorRegEx;

        /// <summary>
        /// Null unless regex mode is on and the descriptor is non-blank. Otherwise the pattern is
        /// compiled once, case-insensitive and culture-invariant, and the cached instance is
        /// returned on later reads.
        /// </summary>
        [XmlIgnore]
        public Regex MaterialDescriptorRegEx
        {
            get
            {
                if (!(MaterialDescriptorUseRegEx ?? false))
                    return null;
                if (string.IsNullOrWhiteSpace(MaterialDescriptor))
                    return null;
                if (_MaterialDescriptorRegEx != null)
                    return _MaterialDescriptorRegEx;
                try
                {
                    _MaterialDescriptorRegEx = new Regex(MaterialDescriptor, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                }
                catch (Exception ex)
                {
                    // Turning regex mode off makes every later read return null at the first check
                    // instead of retrying the bad pattern. This read also returns null because the
                    // cache field was never set.
                    MaterialDescriptorUseRegEx = false;
                    ErrorReporting.HandleException(new Exception("ErrorNestingMaterialBlockLibraryFilterEntryInvalidMaterialDescriptorRegEx(" + MaterialDescriptor + ")", ex));
                }
                return _MaterialDescriptorRegEx;
            }
        }

        /// <summary>
        /// XML alias of `MaterialDescriptor`: it is written only in regex mode, and reading a
        /// non-blank element sets the descriptor and turns regex mode on. For example,
        /// `&lt;MaterialDescriptorRegEx&gt;Zr.*&lt;/MaterialDescriptorRegEx&gt;` yields
        /// `MaterialDescriptor` "Zr.*" with `MaterialDescriptorUseRegEx` true.
        /// </summary>
        [XmlElement("MaterialDescriptorRegEx")]
        public string MaterialDescriptorRegExString
        {
            get
            {
                if (!(MaterialDescriptorUseRegEx ?? false))
                    return null;
                return MaterialDescriptor;
            }
            set
            {
                // A blank or empty element is ignored, so it neither clears a plain descriptor nor
                // switches regex mode on.
                if (string.IsNullOrWhiteSpace(value))
                    return;
                MaterialDescriptor = value;
                MaterialDescriptorUseRegEx = true;
            }
        }

        public string ConstructionMaterialNameShort;
        public string MaterialType;
        public string MaterialTypeID;
        public string ProductCodeMaterialId;
        public bool? AllowOnlyOneReconstruction;
        public bool? AllowOnlySingleTeeth;
        public bool? IsGrindingMaterial;
    }

    [GenerateXmlSerializerInclude]
    public class NestingMaterialBlockLibraryFilterSettings
    {
        [XmlArray("FilterEntries")]
        [XmlArrayItem("Filter")]
        public List<NestingMaterialBlockLibraryFilterEntry> FilterEntries = new List<NestingMaterialBlockLibraryFilterEntry>();

        /// <summary>
        /// Returns null for a blank name or a missing file. Any exception, including malformed XML,
        /// is logged as a session event instead of being thrown, and null is returned. A success is
        /// logged with the number of filter entries.
        /// </summary>
        public static NestingMaterialBlockLibraryFilterSettings LoadFromFile(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
                    return null;
                var reader = ConfigBase.GetXmlSerializer(typeof(NestingMaterialBlockLibraryFilterSettings));
                using (var fs = File.OpenRead(fileName))
                {
                    var retVal = reader.Deserialize(fs) as NestingMaterialBlockLibraryFilterSettings;
                    ErrorReporting.AddSessionEvent($"NestingMaterialBlockLibraryFilterSettingsLoaded(FileName=\"{fileName}\", FilterCount={retVal.FilterEntries.Count})");
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent($"ErrorNestingMaterialBlockLibraryFilterSettingsLoadFailed(FileName=\"{fileName}\", Exceptions: {ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)}");
                return null;
            }

        }
    }

    [GenerateXmlSerializerInclude]
    public class NestingUserSettings
    {

        /// <summary>
        /// Each preferences list starts empty, so a freshly constructed instance serializes as a
        /// valid empty preferences file.
        /// </summary>
        [XmlArray]
        public List<NestingStrategyParametersSetting> NestingStrategyParametersSettings = new List<NestingStrategyParametersSetting>();

        [XmlArray]
        public List<NestingMaterlialBlockCreatorHolderSetting> NestingMaterlialBlockCreatorHolderSettings = new List<NestingMaterlialBlockCreatorHolderSetting>();

        /// <summary>
        /// The path is the user settings directory with "\nestingpreferences.xml" appended by
        /// string concatenation, so the directory value must not already end in a backslash to
        /// avoid a doubled separator.
        /// </summary>
        [XmlIgnore]
        public static string StorageFullFileName => ConfigBase.ApplicationSettings.UserSettingsStorageDir + @"\nestingpreferences.xml";

        /// <summary>
        /// Returns the parsed settings, or null after showing or reporting the failure. A missing
        /// file surfaces as `FileNotFoundException`, an `IOException`, so it takes the
        /// load-IO-error notification path and returns null.
        /// </summary>
        public static NestingUserSettings DeserializeFromXml()
        {
            var reader = ConfigBase.GetXmlSerializer(typeof(NestingUserSettings));
            bool reCreate = false;
            Exception exceptionDuringDeserialization = null;
            try
            {
                using (Stream file = File.OpenRead(StorageFullFileName))
                using (XmlReader xmlReader = XmlReader.Create(file))
                {
                    // Only serializer failures are caught here. Opening the file or creating the
                    // reader fails in the outer handlers, which do not trigger recreation.
                    try
                    {
                        return (NestingUserSettings)reader.Deserialize(xmlReader);
                    }
                    catch(InvalidOperationException ex)
                    {
                        // The exception is kept so the notification shown after recreation can
                        // include its message; the `using` blocks close the file before backup and
                        // delete run.
                        exceptionDuringDeserialization = ex;
                        reCreate = true;
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.AccessDenied"],StorageFullFileName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.AccessDenied.Title", "Error.SolverenNotification");
            }
            catch (IOException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.LoadIOError"], StorageFullFileName) + ":" + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.LoadIOError.Title", "Error.SolverenNotification");
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("Deserialization of nestingpreferences.xml failed", e), false, StorageFullFileName);
            }

            // Recovery path for unreadable content: back up and replace the file, then call this
            // method again to read the freshly written empty settings.
            if (reCreate)
            {
                if (CreateBackupAndSerializeEmptyFile())
                {
                    DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.BackupCreated"], StorageFullFileName) + Environment.NewLine + exceptionDuringDeserialization.Message, "NestingStrategyUserPreferenceFile.BackupCreated.Title", "Exclamation.SolverenNotification");
                    return DeserializeFromXml();
                }

                // The backup step failed, so the original file is left in place and the caller
                // receives null.
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.BackupFailed"], StorageFullFileName) + Environment.NewLine + exceptionDuringDeserialization.Message, "NestingStrategyUserPreferenceFile.BackupFailed.Title", "Error.SolverenNotification");
                return null;
            }            

            return null;
        }

        /// <summary>
        /// Instance shortcut for the static overload, writing this object to the fixed storage
        /// path.
        /// </summary>
        public void SerializeToXml()
        {
            SerializeToXml(this);
        }

        /// <summary>
        /// Overwrites the file (append is false). Errors are shown or reported but never rethrown,
        /// so callers cannot tell from this method whether the save succeeded.
        /// </summary>
        public static void SerializeToXml(NestingUserSettings nestingUserSettings)
        {
            var reader = ConfigBase.GetXmlSerializer(typeof(NestingUserSettings));
            try
            {
                using (StreamWriter file = new StreamWriter(StorageFullFileName, false))
                {
                    reader.Serialize(file, nestingUserSettings);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.AccessDenied"], StorageFullFileName) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.AccessDenied.Title", "Error.SolverenNotification");
            }
            catch (IOException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.SaveIOError"], StorageFullFileName) + ":" + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.SaveIOError.Title", "Error.SolverenNotification");
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("Serialization of nestingpreferences.xml failed", e), false, StorageFullFileName);
            }
        }

        /// <summary>
        /// Copies the current file to "nestingpreferences_backup.xml" in the same directory,
        /// overwriting any earlier backup. It then deletes the original and writes empty settings.
        /// If the file does not exist, only the empty file is written.
        /// </summary>
        private static bool CreateBackupAndSerializeEmptyFile()
        {
            var backupFilename = Path.Combine(Path.GetDirectoryName(StorageFullFileName), Path.GetFileNameWithoutExtension(StorageFullFileName) + "_backup.xml");
            try
            {
                if (File.Exists(StorageFullFileName))
                {
                    // Copy before delete, so a failure during copy leaves the original untouched
                    // and the method returns false.
                    File.Copy(StorageFullFileName, backupFilename, overwrite: true);
                    File.Delete(StorageFullFileName);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.CopyAccessDenied"], StorageFullFileName, backupFilename) + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.AccessDenied.Title", "Error.SolverenNotification");
                return false;
            }
            catch (IOException e)
            {
                DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.CopyIOError"], StorageFullFileName, backupFilename) + ":" + Environment.NewLine + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e), "NestingStrategyUserPreferenceFile.CopyIOError.Title", "Error.SolverenNotification");
                return false;
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("Creating Backup of nestingpreferences.xml failed", e), false, StorageFullFileName);
                return false;
            }
            // `SerializeToXml` swallows its own errors, so true means the backup step succeeded,
            // not necessarily that the empty file was written.
            SerializeToXml(new NestingUserSettings());
            return true;
        }
    }

    /// <summary>
    /// Saved parameter selections for one machine, material and strategy combination; each name
    /// defaults to "Default" and is stored as an XML attribute.
    /// </summary>
    public class NestingStrategyParametersSetting
    {

        [XmlAttribute]
        public string MachineName = "Default";
        [XmlAttribute]
        public string MaterialTypeName = "Default";
        [XmlAttribute]
        public string StrategyName = "Default";

        [XmlArray]
        public List<CNCStrategyParameterSelectionPair> ParameterSelectionPair = new List<CNCStrategyParameterSelectionPair>();

        /// <summary>
        /// Parameterless constructor needed by `XmlSerializer`; it leaves the "Default" field
        /// values in place.
        /// </summary>
        public NestingStrategyParametersSetting()
        {

        }

        public NestingStrategyParametersSetting(string machineName, string materialTypeName, string strategyName)
        {
            MachineName = machineName;
            MaterialTypeName = materialTypeName;
            StrategyName = strategyName;
        }

    }

    /// <summary>
    /// One selection-to-parameter mapping. The selection name is written as an attribute and the
    /// parameter name as a child element, since only the first field carries `[XmlAttribute]`.
    /// </summary>
    public class CNCStrategyParameterSelectionPair
    {

        [XmlAttribute]
        public string CNCStrategySelectionName = "Default";
        public string CNCStrategyParamenterName = "Default";

        public CNCStrategyParameterSelectionPair()
        {

        }

        public CNCStrategyParameterSelectionPair(string cncStrategySelectionName, string cncStrategyParamenterName)
        {
            CNCStrategySelectionName = cncStrategySelectionName;
            CNCStrategyParamenterName = cncStrategyParamenterName;
        }
    }

    /// <summary>
    /// Remembered holder and slot choice for one machine and material. The holder and slot are
    /// child elements and stay null until a choice is saved.
    /// </summary>
    public class NestingMaterlialBlockCreatorHolderSetting
    {
        [XmlAttribute]
        public string MachineName = "Default";

        [XmlAttribute]
        public string MaterialTypeName = "Default";

        public string SelectedHolderName;
        public string SelectedSlotID;

        /// <summary>
        /// Parameterless constructor for `XmlSerializer`; machine and material keep "Default".
        /// </summary>
        public NestingMaterlialBlockCreatorHolderSetting()
        {

        }

        public NestingMaterlialBlockCreatorHolderSetting(string machineName, string materialTypeName)
        {
            MachineName = machineName;
            MaterialTypeName = materialTypeName;           
        }

    }
}
