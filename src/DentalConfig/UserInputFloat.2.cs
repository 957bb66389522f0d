using DentalConfig.Extensions;

namespace DentalConfig
{
    /// <summary>
    /// Parses typed numbers so that comma and point both work as the decimal separator.
    /// </summary>
    public static class UserInputFloat
    {
        /// <summary>
        /// String format consistent over time based on invariant culture (example: 1.23)
        /// </summary>
        /// <param name="str">The string</param>
        /// <param name="value">The result value</param>
        /// <returns>True if parsable, false otherwise</returns>
        public static bool TryParse(string str, ref double value)
        {
            if (str == null)
                return false;

            // replace , with . and parse
            str = str.Replace(',', '.');

            // Every comma is now a point, so "1,23" and "1.23" both give 1.23; text with both
            // separators no longer parses. On failure the out argument sets value to 0.
            return double.TryParse(str,
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowTrailingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint |
                System.Globalization.NumberStyles.AllowThousands |
                System.Globalization.NumberStyles.AllowExponent, System.Globalization.NumberFormatInfo.InvariantInfo, out value);
        }

        /// <summary>
        /// String format depending on given culture (example: 1,23)
        /// </summary>
        /// <param name="obj">The object</param>
        /// <param name="culture">Format to use for parsing</param>
        /// <param name="value">The result value</param>
        /// <returns>True if parsable, false otherwise</returns>
        public static bool TryParse(object obj, System.Globalization.CultureInfo culture, ref double value)
        {
            if (obj == null)
                return false;

            // The fallback is the UI culture, not CurrentCulture.
            if (culture == null)
                culture = System.Globalization.CultureInfo.CurrentUICulture;

            double num = double.NaN;
            string str = string.Empty;
            // Non-string objects go through ToString, which for numbers follows the current
            // culture.
            if (obj is string)
                str = obj as string;
            else
                str = obj.ToString();

            if (str.IsNullOrEmpty())
                return false;

            // The invariant parse is tried first. Only text it rejects reaches the culture parse,
            // which allows no thousands separators or exponent. num is local, so value keeps its
            // old content on failure.
            if (!TryParse(str, ref num) && !double.TryParse(str,
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint, culture, out num))
                return false;

            value = num;

            return true;
        }

        public static string ToString(double value, int numberOfDecimals, bool showEachDigit = false)
        {
            // Math.Round rounds midpoints to even, e.g. 2.5 with 0 decimals gives 2;
            // numberOfDecimals must be 0 to 15.
            var roundedValue = System.Math.Round(value, numberOfDecimals);

            // '#' drops trailing zeros and '0' keeps them: 1.5 with 2 decimals gives "1.5" or
            // "1.50". The separator follows the current culture.
            return roundedValue.ToString("0." + new string(showEachDigit ? '0' : '#', numberOfDecimals));
        }

        /// <summary>
        /// Parse the specified string.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <param name="defaultValue">The value to return if the string could not be parsed</param>
        /// <returns>The parsed string</returns>
        public static double Parse(string str, double defaultValue)
        {
            double num = defaultValue;
            if (!UserInputFloat.TryParse(str, ref num))
                num = defaultValue;
            return num;
        }

        /// <summary>
        /// Determines whether the specified str is parsable.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="value">The result value.</param>
        /// <returns>True if parsable</returns>
        public static bool TryParse(string str, ref float value)
        {
            if (str == null)
                return false;

            double dValue = value;

            bool success = UserInputFloat.TryParse(str, ref dValue);
            // dValue is local, so on failure the caller's value stays as it was; this is why
            // Parse(string, float) returns defaultValue.
            if (success)
                value = (float)dValue;

            return success;
        }

        /// <summary>
        /// Parse the specified string.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <param name="defaultValue">The value to return if the string could not be parsed</param>
        /// <returns>The parsed string</returns>
        public static float Parse(string str, float defaultValue)
        {
            float num = defaultValue;
            UserInputFloat.TryParse(str, ref num);
            return num;
        }

        public static string ToString(float value, int numberOfDecimals)
        {
            // The float is widened first, e.g. 0.1f becomes 0.100000001490116…; rounding to the
            // requested decimals hides this.
            return ToString(value, numberOfDecimals, false);
        }
    }
}
