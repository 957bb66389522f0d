/*
 * Top-level Rx payload: version, creation time and the general, doctor, lab, patient and jaw
 * sections, each pre-created so absent sections are not null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using DentalConfig.JsonSerialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

public class SolverenArtRx
{
    public string Version { get; set; } = string.Empty;

    [JsonConverter(typeof(NullableUniversalDateTimeOffsetJsonConverter))]
    public DateTimeOffset? Created { get; set; } = DateTimeOffset.UtcNow;
    public RxGeneral General { get; set; } = new();
    public Doctor Doctor { get; set; } = new();
    public Lab Lab { get; set; } = new();
    public Patient Patient { get; set; } = new();

    /// <summary>
    /// Deserialization fails with a JsonException if the jaw property is absent; an explicit null
    /// still yields a null Jaw.
    /// </summary>
    [JsonRequired]
    public RxJaw Jaw { get; set; } = new();

    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();
}
