/*
 * Defines the text markers that tag scan kinds inside file names, along with the file extensions
 * for mesh, point-cloud, texture and implant data. It also holds process-wide scanner settings as
 * static properties. MESH_EXT and POINT_CLOUD_EXT read ConfigBase.ApplicationSettings anew on each
 * access. SCAN_DATA_EXTENSIONS copies both values once, when the class is first initialized, so
 * later setting changes do not reach that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dorlaNia.Model;

namespace DentalConfig.ScanManager;

/// <summary>
/// Naming conventions to use for Dental.
/// </summary>
public static class DentalProjectNaming
{
    // marker that are used to identify scans accordingly

    #region File marker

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

    /// <summary>
    /// Unlike the scan-kind markers above, these three begin with a hyphen.
    /// </summary>
    public const string MARKER_UNREGISTERED = "-unregistered";

    public const string MARKER_PREREGISTERED = "-preregistered";

    public const string MARKER_REGISTERED = "-registered";

    /// <summary>
    /// scan mesh extension
    /// </summary>
    public static string MESH_EXT => (ConfigBase.ApplicationSettings).ScanManagerMeshExtension;

    /// <summary>
    /// Gets the extension for datasets with texture (datasets, descriptions, imported from 4D).
    /// When no extension is configured or an extension is configured whose texture file has the same name as the scan mesh file,
    /// then ".obj" will be returned.
    /// </summary>
    public static string GetTextureModeExtension()
    {
        var extension = (ConfigBase.ApplicationSettings).ScanManagerMeshExtension;

        // Null or empty, ".stl" and ".off" (case-insensitive) all fall back to ".obj", so ".STL"
        // yields ".obj". Any other value, such as ".ply", is returned unchanged.
        if (string.IsNullOrEmpty(extension) || string.Equals(extension, ".stl", StringComparison.InvariantCultureIgnoreCase) ||
            string.Equals(extension, ".off", StringComparison.InvariantCultureIgnoreCase))
        {
            return ".obj";
        }

        return extension;
    }

    public static string IMPLANT_REFERENCE_EXT = ".implantreference";

    public static string IMPLANT_POSITION_EXT = ".implantposition";

    public static string POINT_CLOUD_EXT => (ConfigBase.ApplicationSettings).ScanManagerPointCloudExtension;

    /// <summary>
    /// Holds whatever the two settings contained at type initialization, not their current values.
    /// </summary>
    public static readonly List<string> SCAN_DATA_EXTENSIONS = new() { MESH_EXT, POINT_CLOUD_EXT };

    #endregion

    #region Scanner conventions

    public static bool ScannerHasZAxisOrientation { get; set; }
    public static AdditionalScanRegistrationType ScannerAdditionalScanRegistrationType { get; set; }
    public static bool ScannerSupportsModelAdjustmentOverCamera { get; set; }
    public static Func<ScanDefinition, bool>? DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate { get; set; }

    public static string ReplaceJawMarkerInFileNameByToothId(string fileName, int toothId)
    {
        // Upper jaw wins: the lower-jaw marker is only replaced when "upperjaw" is absent.
        // Matching is case-sensitive and every occurrence is replaced, so "scan_upperjaw.stl" with
        // tooth 14 becomes "scan_14.stl". A name with neither marker comes back unchanged.
        if (fileName.Contains(MARKER_UPPERJAW))
        {
            fileName = fileName.Replace(MARKER_UPPERJAW, toothId.ToString());
        }
        else if (fileName.Contains(MARKER_LOWERJAW))
        {
            fileName = fileName.Replace(MARKER_LOWERJAW, toothId.ToString());
        }
        return fileName;
    }

    #endregion
}
