/*
 * Describes filter entries for a material block library, read from an XML file. Each entry holds
 * optional criteria. Its material descriptor is either plain text or a regular expression,
 * compiled on first use and cached. LoadFromFile returns null for a blank or missing file name and
 * for any load error, logging a session event for each load that succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DentalConfig.Utils;
using Microsoft.Win32;

namespace DentalConfig.CAM
{
  public class NestingMaterialBlockLibraryFilterEntry
  {
    public NestingMaterialBlockLibraryFilterEntryType? FilterType;

    public string MaterialDescriptor;

    public bool? MaterialDescriptorUseRegEx; 

    /// <summary>
    /// Compiled pattern cached after the first successful build and never written to XML.
    /// </summary>
    [NonSerialized] [XmlIgnore] private Regex _MaterialDescriptorRegEx;

    [XmlIgnore]
    public Regex MaterialDescriptorRegEx
    {
      // Returns null unless regex mode is on and the descriptor is not blank. Otherwise it
      // compiles the descriptor once, case-insensitive and culture-invariant, and returns that
      // cached instance on later reads, even if MaterialDescriptor changes afterwards.
      get
      {
        if (!MaterialDescriptorUseRegEx.GetValueOrDefault(false))
          return null;

        if (string.IsNullOrWhiteSpace(MaterialDescriptor))
          return null;

        if (_MaterialDescriptorRegEx != null)
          return _MaterialDescriptorRegEx;

        try
        {
          _MaterialDescriptorRegEx = new Regex(MaterialDescriptor, RegexOptions.IgnoreCase|RegexOptions.CultureInvariant);

        }
        catch(Exception e)
        {
          // An invalid pattern switches regex mode off, so later reads return null at the first
          // check and the error is reported only once.
          MaterialDescriptorUseRegEx = false;
          ErrorReporting.HandleException(new Exception("ErrorNestingMaterialBlockLibraryFilterEntryInvalidMaterialDescriptorRegEx(" +MaterialDescriptor + ")", e));
        }

        return _MaterialDescriptorRegEx;
      }
    }

    /// <summary>
    /// Gives the descriptor the XML element MaterialDescriptorRegEx. The getter yields it only in
    /// regex mode, and the setter turns regex mode on for any non-blank value read back.
    /// </summary>
    [XmlElement("MaterialDescriptorRegEx")]
    public string MaterialDescriptorRegExString
    {
      get
      {
        if (!MaterialDescriptorUseRegEx.GetValueOrDefault(false))
          return null;

        return MaterialDescriptor;
      }
      set
      {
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

  [welnodor.GenerateXmlSerializerInclude]

  public class NestingMaterialBlockLibraryFilterSettings
  {
    /// <summary>
    /// Returns null when the name is blank or the file does not exist. Any exception during reading
    /// is logged with its inner messages and also yields null.
    /// </summary>
    public static NestingMaterialBlockLibraryFilterSettings LoadFromFile(string fileName)
    {
      try
      {
        if(string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
          return null;

        XmlSerializer ser = ConfigBase.GetXmlSerializer(typeof(NestingMaterialBlockLibraryFilterSettings));

        using(FileStream fileStream = File.OpenRead(fileName))
        {
          var obj = ser.Deserialize(fileStream) as NestingMaterialBlockLibraryFilterSettings;
          ErrorReporting.AddSessionEvent("NestingMaterialBlockLibraryFilterSettingsLoaded(FileName=\"" + fileName + "\", FilterCount="+obj.FilterEntries.Count +")");

          return obj;
        }
      }
      catch(Exception e)
      {
        ErrorReporting.AddSessionEvent("ErrorNestingMaterialBlockLibraryFilterSettingsLoadFailed(FileName=\"" + fileName + "\", Exceptions: " + e.GetExceptionMessageIncludingInnerExceptions());
        return null;
      }
    }

    /// <summary>
    /// Written as a FilterEntries element that wraps one Filter element per entry.
    /// </summary>
    [XmlArray("FilterEntries")]
    [XmlArrayItem("Filter")]
    public List<NestingMaterialBlockLibraryFilterEntry> FilterEntries = new List<NestingMaterialBlockLibraryFilterEntry>();
  }
}
