/*
 * Converts between numbers typed by the user and doubles or floats, accepting a comma or a dot as
 * the decimal mark, and formats values with a fixed count of decimals. The string overload of
 * TryParse for doubles is the core: it turns commas into dots and parses with the invariant
 * culture. The object overload falls back to a parse in a given culture, and the float and Parse
 * variants delegate to the core. Every TryParse leaves the ref value untouched on failure, which
 * is how Parse returns its default.
 */
using DentalConfig.Extensions;
using System;
using System.Globalization;

namespace DentalConfig
{
	public static class UserInputFloat
	{
		public static bool TryParse(string str, ref double value)
		{
			if (str == null)
				return false;
			// !!!!! Windows replaced the regional separator (likely!!!) because of groups of thousands !!!!
			str = str.Replace(',', '.');
			if (!double.TryParse(str, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo, out double parsed))
				return false;
			value = parsed;
			return true;
		}

		public static bool TryParse(object obj, CultureInfo culture, ref double value)
		{
			if (obj == null)
				return false;
			if (culture == null)
				culture = CultureInfo.CurrentUICulture;

			double doublevalue = double.NaN;
			string s = string.Empty;
			if (obj is string)
				s = obj as string;
			else
				s = obj.ToString();

			if (s.IsNullOrEmpty())
				return false;
			// in de_DE the separator is , instead of .
			if (TryParse(s, ref doublevalue) == false && double.TryParse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, culture, out doublevalue) == false)
				return false;
			value = doublevalue;
			return true;
		}

		public static string ToString(double value, int numberOfDecimals, bool showEachDigit = false, bool allowNegativeZero = false)
		{
			double roundedValue = Math.Round(value, numberOfDecimals); // fix for 0.9999999999999999
			// For 2.5 with 2 decimals the format is "0.##;;0", giving "2.5", or "2.50" with
			// showEachDigit; the third section gives zero its own plain "0" format, so zero prints
			// without a minus sign.
			return roundedValue.ToString("0." + new string(showEachDigit ? '0' : '#', numberOfDecimals) + (allowNegativeZero ? "" : ";;0"));
		}

		public static double Parse(string str, double defaultValue)
		{
			double retval = defaultValue;
			// Null or unparsable text leaves retval at defaultValue.
			TryParse(str, ref retval); // try parse set it to result, but not returned
			return retval;
		}

		public static bool TryParse(string str, ref float value)
		{
			if (str == null)
				return false;
			// The value is parsed as a double and then narrowed to float, which can lose precision
			// or become infinity outside the float range.
			double retval = value;
			bool parsed = TryParse(str, ref retval);
			if (parsed)
				value = (float)retval;
			return parsed;
		}
		public static float Parse(string str, float defaultValue)
		{
			float retval = defaultValue;
			TryParse(str, ref retval);
			return retval;
		}
		public static string ToString(float value, int numberOfDecimals)
		{
			// The defaults apply here: trailing zeros are hidden and zero never shows a minus
			// sign.
			return UserInputFloat.ToString((double)value, numberOfDecimals);
		}

	}
}
