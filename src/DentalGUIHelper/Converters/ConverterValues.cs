using System.Globalization;

namespace DentalGUIHelper;

/// <summary>
/// Reads converter values and parameters that may come as numbers or as invariant strings
/// (a ConverterParameter set in XAML is a string).
/// </summary>
internal static class ConverterValues
{
    public static bool TryGetDouble(object value, out double result)
    {
        switch (value)
        {
            case double d:
                result = d;
                return true;
            case string s:
                return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            case IConvertible c:
                try
                {
                    result = c.ToDouble(CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
                {
                    break;
                }
        }
        result = double.NaN;
        return false;
    }
}
