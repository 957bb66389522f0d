/*
 * Converts a JsonElement into a plain CLR value: strings, numbers and booleans become typed
 * values, and every other kind comes back as its raw JSON text.
 */
using System.Text.Json;

namespace DentalConfig.JsonSerialization;

public static class JsonElementExtension
{
    /// <summary>
    /// Does not support all types of JsonElement
    /// </summary>
    public static object GetObject(this JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                // A number that fits Int32 becomes int, e.g. 42; a larger or fractional one
                // becomes double, e.g. 3.5.
                if (element.TryGetInt32(out int i))
                    return i;
                else
                    return element.GetDouble();
            case JsonValueKind.True:
            case JsonValueKind.False:
                return element.GetBoolean();
            case JsonValueKind.Undefined:
            case JsonValueKind.Object:
            case JsonValueKind.Null:
            default:
                // Objects, arrays and null come back as their JSON source text, e.g. "null".
                return element.GetRawText();
        }
    }
}
