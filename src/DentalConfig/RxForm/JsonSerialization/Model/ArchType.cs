/*
 * Dental arch choice, serialized to JSON by name via JsonStringEnumConverter.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ArchType
    {
        Both,

        Upper,

        Lower
    }
}
