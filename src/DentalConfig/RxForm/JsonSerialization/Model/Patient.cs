/*
 * JSON model of a patient: names default to empty strings, the optional birth date goes through
 * NullableDateTimeJsonConverter, and unrecognized JSON properties are kept in AdditionalData so
 * they survive a round trip.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using DentalConfig.JsonSerialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

public class Patient
{
    public string LastName
    {
        get;
        set;
    } = string.Empty;

    public string FirstName
    {
        get;
        set;
    } = string.Empty;

    [JsonConverter(typeof(NullableDateTimeJsonConverter))]
    public DateTime? DateOfBirth
    {
        get;
        set;
    }

    public Gender Gender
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
