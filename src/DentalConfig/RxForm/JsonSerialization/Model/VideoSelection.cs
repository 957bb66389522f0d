/*
 * Video choice across initial and alignment plans, with the same members as PhotoSelection,
 * written to JSON by name.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum VideoSelection
    {
        No,

        InitialPlan,

        AlignmentPlan,

        InitialAndAlignment
    }
}
