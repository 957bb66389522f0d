/*
 * Holds the lab section of an Rx form for System.Text.Json. Each string defaults to empty, so a
 * field absent from the input reads as empty rather than null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

public class Lab
{
    public string LaboratoryName { get; set; } = string.Empty;
    public string WelnodorUser { get; set; } = string.Empty;
    public string UserId { get; set; } = string.Empty;
    public string IteroLabUserId { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;

    /// <summary>
    /// Unmatched JSON properties land here on read and are written back on write, so fields this
    /// class does not declare are kept.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();
}
