using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace DentalConfig.JsonSerialization;

/// <summary>
/// Transform DateTime? objects when reading a json date string from server instead of using string.
/// </summary>
public class NullableDateTimeJsonConverter : JsonConverter<DateTime?>
{
    // "1984-07-12" > DateTime
    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A JSON null reads as a null string and is handled below. A non-string token makes
        // GetString throw.
        var dateString = reader.GetString();

        //date is not a mandatory info for user registration, so it might be omitted
        if (string.IsNullOrEmpty(dateString))
        {
            return null;
        }
        
        // Only "yyyy-MM-dd" and "yyyy/MM/dd" are accepted, and other formats throw FormatException.
        // The result has Unspecified kind and a midnight time.
        return DateTime.ParseExact(
            dateString,
            new[] { "yyyy-MM-dd", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    // DateTime > "1984/07/12"
    // using '/' on purpose
    public override void Write(Utf8JsonWriter writer, DateTime? dateTimeValue, JsonSerializerOptions options)
    {
        if (dateTimeValue == null)
        {
            writer.WriteNullValue();
        }
        else
        {
            writer.WriteStringValue(
                dateTimeValue.Value.ToString(
                    "yyyy/MM/dd",
                    CultureInfo.InvariantCulture));    
        }
    }
}
