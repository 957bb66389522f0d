/*
 * Stores per-user nesting preferences in nestingpreferences.xml inside the user settings
 * directory. The file holds strategy parameter choices and block holder choices, each keyed by
 * machine and material type names. DeserializeFromXml reads the file. On a content error it backs
 * the file up, writes an empty settings file and reads it again. Access and IO failures in reading
 * or writing are shown as notifications, other exceptions are passed to ErrorReporting, and none
 * of them propagate to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.Utils;
using DentalGUIHelper;

namespace DentalConfig.CAM
{
  [welnodor.GenerateXmlSerializerInclude]
  public class NestingUserSettings
  {
    [XmlArray]
    public List<NestingStrategyParametersSetting> NestingStrategyParametersSettings = new List<NestingStrategyParametersSetting>();

    [XmlArray]
    public List<NestingMaterlialBlockCreatorHolderSetting> NestingMaterlialBlockCreatorHolderSettings = new List<NestingMaterlialBlockCreatorHolderSetting>();

    [XmlIgnore]
    public static string StorageFullFileName
    {
      // The directory and file name are joined with a literal backslash.
      get { return ConfigBase.ApplicationSettings.UserSettingsStorageDir + "\\" + "nestingpreferences.xml"; }
    }

    /// <summary>
    /// Returns null on every failure path. A missing file is a FileNotFoundException, which is an
    /// IOException, so it shows the load IO notification.
    /// </summary>
    public static NestingUserSettings DeserializeFromXml()
    {
      var serializer = ConfigBase.GetXmlSerializer(typeof (NestingUserSettings));
      // The failure is carried out of the using blocks so that recovery runs after the file is
      // closed, because the backup step deletes that file.
      bool serializationFailed = false;
      InvalidOperationException serializationException = null;

      try
      {
        using (Stream fs = File.OpenRead(StorageFullFileName))
        {
          using (XmlReader xmlFile = XmlReader.Create(fs))
          {
            try
            {
              // XmlSerializer reports malformed or mismatched XML as an InvalidOperationException,
              // which starts the backup path below.
              return (NestingUserSettings) serializer.Deserialize(xmlFile);
            }
            catch (InvalidOperationException e)
            {
              serializationFailed = true;
              serializationException = e;
            }
          }
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.AccessDenied"], StorageFullFileName)
          + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(), "NestingStrategyUserPreferenceFile.AccessDenied.Title",
          "Error.SolverenNotification");
      }
      catch (IOException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.LoadIOError"], StorageFullFileName)
          + ":" + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(), "NestingStrategyUserPreferenceFile.LoadIOError.Title",
          "Error.SolverenNotification");
      }
      catch (Exception exception)
      {
        ErrorReporting.HandleException(new Exception("Deserialization of nestingpreferences.xml failed", exception), false,
          StorageFullFileName);
      }

      if (serializationFailed)
      {
        // On success the method calls itself to read the empty file just written. SerializeToXml
        // reports its own errors, so a write that failed leads to an IO notification on that
        // retry, and the retry returns null.
        if (CreateBackupAndSerializeEmptyFile())
        {
          SolverenNotification.Show(
            string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.BackupCreated"], StorageFullFileName) +
            Environment.NewLine + serializationException.Message, "NestingStrategyUserPreferenceFile.BackupCreated.Title",
            "Exclamation.SolverenNotification");

          return DeserializeFromXml();
        }
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.BackupFailed"], StorageFullFileName) + Environment.NewLine
          + serializationException.Message, "NestingStrategyUserPreferenceFile.BackupFailed.Title", "Error.SolverenNotification");
      }
      return null;
    }

    public void SerializeToXml()
    {
      SerializeToXml(this);
    }

    public static void SerializeToXml(NestingUserSettings nestingUserSettings)
    {
      XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof (NestingUserSettings));

      try
      {
        // The StreamWriter creates the file or truncates an existing one before the serializer
        // writes to it.
        using (StreamWriter file = new StreamWriter(StorageFullFileName))
        {
          serializer.Serialize(file, nestingUserSettings);
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.AccessDenied"], StorageFullFileName)
          + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(), "NestingStrategyUserPreferenceFile.AccessDenied.Title",
          "Error.SolverenNotification");
      }
      catch (IOException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.SaveIOError"], StorageFullFileName)
          + ":" + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(),
          "NestingStrategyUserPreferenceFile.SaveIOError.Title", "Error.SolverenNotification");
      }
      catch (Exception e)
      {
        ErrorReporting.HandleException(new Exception("Serialization of nestingpreferences.xml failed", e), false, StorageFullFileName);
      }
    }

    /// <summary>
    /// Copies the settings file to a sibling backup, for example nestingpreferences.xml to
    /// nestingpreferences_backup.xml, overwriting any earlier backup. It then deletes the original
    /// and writes default settings. When no file exists it only writes the defaults. It returns
    /// false after reporting any failure in the copy or delete.
    /// </summary>
    private static bool CreateBackupAndSerializeEmptyFile()
    {
      var backupFile = Path.Combine(Path.GetDirectoryName(StorageFullFileName),
        Path.GetFileNameWithoutExtension(StorageFullFileName) + "_backup.xml");
      try
      {
        if (File.Exists(StorageFullFileName))
        {
          File.Copy(StorageFullFileName, backupFile, true);
          File.Delete(StorageFullFileName);
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.CopyAccessDenied"], StorageFullFileName, backupFile)
          + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(), "NestingStrategyUserPreferenceFile.AccessDenied.Title",
          "Error.SolverenNotification");

        return false;
      }
      catch (IOException ex)
      {
        SolverenNotification.Show(
          string.Format(ConfigBase.Translation["NestingStrategyUserPreferenceFile.CopyIOError"], StorageFullFileName, backupFile)
          + ":" + Environment.NewLine + ex.GetExceptionMessageIncludingInnerExceptions(), "NestingStrategyUserPreferenceFile.CopyIOError.Title",
          "Error.SolverenNotification");

        return false;
      }
      catch (Exception exception)
      {
        ErrorReporting.HandleException(new Exception("Creating Backup of nestingpreferences.xml failed", exception), false,
          StorageFullFileName);

        return false;
      }

      // Default settings serialize with both lists empty.
      SerializeToXml(new NestingUserSettings());

      return true;
    }
  }

  /// <summary>
  /// One stored choice of strategy parameters, keyed by machine, material type and strategy names,
  /// which are written as XML attributes and default to "Default".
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
    /// XmlSerializer needs this parameterless constructor to create instances while reading.
    /// </summary>
    public NestingStrategyParametersSetting()
    { }

    public NestingStrategyParametersSetting(string machineName, string materialTypeName, string strategyName)
    {
      MachineName = machineName;
      MaterialTypeName = materialTypeName;
      StrategyName = strategyName;
    }
  }

  /// <summary>
  /// Links a strategy selection name, written as an attribute, to a parameter name, written as a
  /// child element.
  /// </summary>
  public class CNCStrategyParameterSelectionPair
  {
    [XmlAttribute]
    public string CNCStrategySelectionName = "Default";

    public string CNCStrategyParamenterName = "Default";

    public CNCStrategyParameterSelectionPair()
    { }

    public CNCStrategyParameterSelectionPair(string cncStrategySelectionName, string cncStrategyParamenterName)
    {
      CNCStrategySelectionName = cncStrategySelectionName;
      CNCStrategyParamenterName = cncStrategyParamenterName;
    }
  }

  /// <summary>
  /// Remembers the holder and slot chosen for one machine and material type. A null holder or slot
  /// is left out of the XML.
  /// </summary>
  public class NestingMaterlialBlockCreatorHolderSetting
  {
    [XmlAttribute]
    public string MachineName = "Default";

    [XmlAttribute]
    public string MaterialTypeName = "Default";

    public string SelectedHolderName;

    public string SelectedSlotID;

    public NestingMaterlialBlockCreatorHolderSetting()
    { }

    public NestingMaterlialBlockCreatorHolderSetting(string machineName, string materialTypeName)
    {
      MachineName = machineName;
      MaterialTypeName = materialTypeName;
    }
  }
}
