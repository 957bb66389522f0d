using System.Text;

namespace DentalConfig.Extensions
{
    public static class StringExtension
    {
        public static bool IsNotNullNorEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The bytes of the text in the given encoding as two lower-case hex digits each, every byte
        /// followed by the separator: "ab" in UTF-16 with "," gives "61,00,62,00,".
        /// </summary>
        public static string ToHex(this string value, Encoding encoding, string separator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in encoding.GetBytes(value ?? ""))
            {
                sb.Append(b.ToString("x2"));
                sb.Append(separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Escapes backslashes and double quotes with a backslash, as quoted names in .reg files
        /// need them.
        /// </summary>
        public static string AddSlashes(this string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
