/*
 * Describes the JSON shape of an Rx form: a root whose required solverenARTRX object holds general
 * case settings and a jaw with upper and lower tooth maps. Every class except the root collects
 * unknown JSON properties in AdditionalData, so reading and writing back keeps fields this model
 * does not declare.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

public class RxFormRoot
{
    /// <summary>
    /// Deserialization fails if "solverenARTRX" is absent. The default instance applies only when a root
    /// is created in code.
    /// </summary>
    [JsonPropertyName("solverenARTRX")]
    [JsonRequired]
    public SolverenArtRx SolverenArtRx
    {
        get;
        set;
    } = new()
    {
        General = new RxGeneral(),
        Jaw = new RxJaw
        {
            Upper = new Dictionary<int, RxTooth>(),
            Lower = new Dictionary<int, RxTooth>()
        }
    };

    /// <summary>
    /// Excluded from JSON in both directions; it only holds whatever raw text the caller assigns.
    /// </summary>
    [JsonIgnore]
    public string OriginalJsonString
    {
        get;
        set;
    } = string.Empty;
}

public class RxGeneral
{
    public string ScanId
    {
        get;
        set;
    } = string.Empty;

    public string ClientName
    {
        get;
        set;
    } = string.Empty;

    public string PatientName
    {
        get;
        set;
    } = string.Empty;

    public string ToothShade
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Enum properties missing from the JSON keep the enum's zero value.
    /// </summary>
    public RxToothAlignmentEngine FiposEngine
    {
        get;
        set;
    }

    public string PlannedRestorativeMaterial
    {
        get;
        set;
    } = string.Empty;

    public string Notes
    {
        get;
        set;
    } = string.Empty;

    public ArchType Arch
    {
        get;
        set;
    }

    public VideoSelection Video
    {
        get;
        set;
    }

    public PhotoSelection Photo
    {
        get;
        set;
    }

    public ReportSelection Report
    {
        get;
        set;
    }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData
    {
        get;
        set;
    } = [];
}

public class RxJaw
{
    /// <summary>
    /// JsonRequired checks only that the property is present; tooth numbers are JSON property names
    /// parsed as int keys, so {"11": {...}} yields key 11.
    /// </summary>
    [JsonRequired]
    public Dictionary<int, RxTooth> Upper
    {
        get;
        set;
    } = [];

    [JsonRequired]
    public Dictionary<int, RxTooth> Lower
    {
        get;
        set;
    } = [];

    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData
    {
        get;
        set;
    } = [];
}

/// <summary>
/// Flags absent from the JSON stay false and ToothIntegrity stays at its default enum value.
/// </summary>
public class RxTooth
{
    public bool Extracted
    {
        get;
        set;
    }

    public bool Unmovable
    {
        get;
        set;
    }

    public bool Attachment
    {
        get;
        set;
    }

    public bool Crown
    {
        get;
        set;
    }

    public bool Veneer
    {
        get;
        set;
    }

    public ToothIntegrity ToothIntegrity
    {
        get;
        set;
    }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData
    {
        get;
        set;
    } = [];
}
