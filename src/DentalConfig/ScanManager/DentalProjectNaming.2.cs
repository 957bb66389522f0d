/*
 * Holds the marker strings and file extensions used to build and rewrite scan output file names,
 * plus static scanner capability settings that other code sets and later reads. MESH_EXT and
 * POINT_CLOUD_EXT read application settings on every access. SCAN_DATA_EXTENSIONS captures both
 * values once, when the class is initialized.
 */
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig.ScanManager {
  public static class DentalProjectNaming {

    #region naming

    public const string MARKER_UPPERJAW = "upperjaw";
    public const string MARKER_LOWERJAW = "lowerjaw";
    public const string MARKER_SITU = "situ";
    public const string MARKER_SCANABUTMENT = "marker";
    public const string MARKER_SCANABUTMENT_PRECISE = "markerprecise";
    public const string MARKER_GINGIVA = "gingiva";
    public const string MARKER_WAXUP = "waxup";
    public const string MARKER_VESTIBULAR_SCAN = "biteregister";
    public const string MARKER_VESTIBULAR_EXTRASCAN = "extrabiteregister";
    public const string MARKER_ARTI_SCAN = "artiregister";
    public const string MARKER_EXTRAJAWSCAN = "extrajawscan";
    public const string MARKER_IMPLANTREFERENCE = "implantreference";
    public const string MARKER_IMPLANTPOSITION = "implantposition";
    public const string MARKER_EXTRA_MULTIDIESCAN = "extramultidiescan";
    public const string MARKER_WAXUP_BOTHWAY = "extrawaxupscan";
    public const string MARKER_AESTHETIC_PLATE = "aestheticplate";
    public const string MARKER_UNREGISTERED = "-unregistered";
    public const string MARKER_PREREGISTERED = "-preregistered";
    public const string MARKER_REGISTERED = "-registered";

    public static string MESH_EXT {
      get {
        return ConfigBase.ApplicationSettings.ScanManagerMeshExtension;
      }
    }

    /// <summary>
    /// Falls back to ".obj" when the configured mesh extension is empty, ".stl" or ".off", compared
    /// case-insensitively. For example, ".STL" gives ".obj" and ".ply" is returned unchanged.
    /// </summary>
    public static string GetTextureModeExtension() {
      string meshExt = ConfigBase.ApplicationSettings.ScanManagerMeshExtension;
      if (string.IsNullOrEmpty(meshExt) || string.Equals(meshExt, ".stl", StringComparison.InvariantCultureIgnoreCase) || string.Equals(meshExt, ".off", StringComparison.InvariantCultureIgnoreCase)) {
        return ".obj";
      }

      return meshExt;
    }

    public static string POINT_CLOUD_EXT {
      get {
        return ConfigBase.ApplicationSettings.ScanManagerPointCloudExtension;
      }
    }

    public static bool ScannerHasZAxisOrientation { get; set; }

    // registration seems to be a bad name for this one tooth preps scans... (but still useful)
    public static AdditionalScanRegistrationType ScannerAdditionalScanRegistrationType { get; set; }

    public static bool ScannerSupportsModelAdjustmentOverCamera { get; set; }

    /// <summary>
    /// Consulted by PostProcessScanDefinitionNaming only when
    /// ScannerSupportsModelAdjustmentOverCamera is true; leaving it null means no scan is treated
    /// as displaced.
    /// </summary>
    public static Func<ScanDefinition, bool> DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate { get; set; }

    /// <summary>
    /// The lower jaw marker is replaced only when no upper jaw marker is present. For example,
    /// "case-upperjaw-waxup.stl" with 14 becomes "case-14-waxup.stl". A null fileName throws.
    /// </summary>
    public static string ReplaceJawMarkerInFileNameByToothId(string fileName, int toothId) {
      if (fileName.Contains(MARKER_UPPERJAW)) {
        fileName = fileName.Replace(MARKER_UPPERJAW, toothId.ToString());
      }
      else if (fileName.Contains(MARKER_LOWERJAW)) {
        fileName = fileName.Replace(MARKER_LOWERJAW, toothId.ToString());
      }

      return fileName;
    }

    public static string IMPLANT_REFERENCE_EXT = ".implantreference";
    public static string IMPLANT_POSITION_EXT = ".implantposition";

    /// <summary>
    /// Filled once at type initialization from the settings, so ConfigBase must be ready by first
    /// use, and later changes to the extensions are not reflected here.
    /// </summary>
    public static readonly List<string> SCAN_DATA_EXTENSIONS = new List<string> { MESH_EXT, POINT_CLOUD_EXT };
    #endregion
  }
}
