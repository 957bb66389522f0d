/*
 * Two-way report choice written to JSON as its member name.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ReportSelection
    {
        Yes,

        No
    }
}
