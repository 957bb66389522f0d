/*
 * Reads and writes nullable DateTimeOffset values as UTC strings with exactly three fractional
 * digits in one fixed invariant-culture pattern, mapping null or empty strings to null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace DentalConfig.JsonSerialization
{
    public class NullableUniversalDateTimeOffsetJsonConverter : JsonConverter<DateTimeOffset?>
    {
        public const string UniversalSortableDateTimePatternIncludingMilliseconds = "yyyy-MM-ddTHH:mm:ss.fffZ";

        public override DateTimeOffset? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            String? value = reader.GetString();
            if (String.IsNullOrEmpty(value))
                return null;
            // Any text that does not match the pattern exactly, such as a value without the three
            // millisecond digits, makes ParseExact throw a FormatException.
            return DateTimeOffset.ParseExact(value, UniversalSortableDateTimePatternIncludingMilliseconds, CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset? dateTimeOffsetValue, JsonSerializerOptions options)
        {
            if (dateTimeOffsetValue == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                // Converting to UTC first makes the literal Z accurate, so 14:00 at +02:00 is
                // written as 12:00Z; fff truncates any sub-millisecond ticks.
                writer.WriteStringValue(dateTimeOffsetValue.Value.ToUniversalTime().ToString(UniversalSortableDateTimePatternIncludingMilliseconds, CultureInfo.InvariantCulture));
            }
        }
    }
}
