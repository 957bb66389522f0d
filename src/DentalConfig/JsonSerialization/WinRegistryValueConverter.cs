/*
 * Serializes WinRegistryValue objects to JSON in one direction only, because reading throws. Write
 * opens an object and lets WriteRegistryValue choose the payload property from the runtime
 * subtype. That payload goes through the generic null-guarding helper to a typed writer, and Name
 * is added afterwards. SerializerOptions packages this converter with indented, field-including
 * settings.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Win32;

namespace DentalConfig.JsonSerialization
{
    public sealed class WinRegistryValueConverter : JsonConverter<WinRegistryValue>
    {
        /// <summary>
        /// The converter registers itself in Converters, so callers can pass these options straight
        /// to JsonSerializer for WinRegistryValue instances.
        /// </summary>
        public static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions
        {
            WriteIndented = true,
            IncludeFields = true,
            IgnoreReadOnlyFields = false,
            IgnoreReadOnlyProperties = false,
            Converters =
            {
                new WinRegistryValueConverter()
            }
        };

        public override WinRegistryValue Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            throw new NotImplementedException($"{nameof(WinRegistryValueConverter)} does not support {nameof(Read)} operations.");
        }

        public override void Write(
            Utf8JsonWriter writer,
            WinRegistryValue value,
            JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            // The payload property is written before Name, so a DWORD value 5 named X produces
            // {"Value": 5, "Name": "X"}.
            WriteRegistryValue(writer, value);
            writer.WriteString("Name", value.Name);

            writer.WriteEndObject();
        }

        private void WriteRegistryValue(Utf8JsonWriter writer, WinRegistryValue baseValue)
        {
            // The match is on the runtime subtype; a subtype with no case writes no payload,
            // leaving only Name in the object.
            switch (baseValue)
            {
                case WinRegistryValueBinary value:
                    // Binary values use the lowercase data member and property name, unlike the
                    // other cases.
                    WriteRegistryValue(writer, "data", value.data, WriteByteArray);
                    break;

                case WinRegistryValueDWORD value:
                    WriteRegistryValue(writer, "Value", value.Value, WriteNumber32);
                    break;

                case WinRegistryValueQWORD value:
                    WriteRegistryValue(writer, "Value", value.Value, WriteNumber64);
                    break;

                case WinRegistryValueString value:
                    WriteRegistryValue(writer, "Value", value.Value, WriteString);
                    break;

                case WinRegistryValueMultiString value:
                    WriteRegistryValue(writer, "Values", value.Values, WriteMultiString);
                    break;
            }
        }

        /// <summary>
        /// Writes an explicit JSON null under the property name when the value is null, so the
        /// typed writers only receive non-null values.
        /// </summary>
        private static void WriteRegistryValue<T>(Utf8JsonWriter writer, string valuePropertyName, T value, Action<Utf8JsonWriter, string, T> write)
        {
            if (value == null)
            {
                writer.WriteNull(valuePropertyName);
            }
            else
            {
                write(writer, valuePropertyName, value);
            }
        }

        private static void WriteString(Utf8JsonWriter writer, string valuePropertyName, string value)
        {
            writer.WriteString(valuePropertyName, value);
        }

        private static void WriteNumber32(Utf8JsonWriter writer, string valuePropertyName, int? value)
        {
            writer.WriteNumber(valuePropertyName, value ?? 0);
        }

        private static void WriteNumber64(Utf8JsonWriter writer, string valuePropertyName, long? value)
        {
            writer.WriteNumber(valuePropertyName, value ?? 0);
        }

        private static void WriteByteArray(Utf8JsonWriter writer, string valuePropertyName, byte[] value)
        {
            writer.WriteStartArray(valuePropertyName);
            foreach (var element in value)
            {
                // Each byte is written as a number from 0 to 255, so the bytes {1, 255} become [1,
                // 255] rather than a Base64 string.
                writer.WriteNumberValue((int)element);
            }
            writer.WriteEndArray();
        }

        private static void WriteMultiString(Utf8JsonWriter writer, string valuePropertyName, string[] value)
        {
            writer.WriteStartArray(valuePropertyName);
            foreach (var element in value)
            {
                // Each string becomes one array element, and a null element is written as a JSON
                // null.
                writer.WriteStringValue(element);
            }
            writer.WriteEndArray();
        }
    }
}
