/*
 * Holds regular expression patterns for section headers, braces, blank lines, key-value lines and
 * tab- or space-separated calibration and position rows, plus a helper that compiles a pattern and
 * reports failures instead of throwing.
 */
namespace DentalConfig.Utils {
    using System;
    using System.Text.RegularExpressions;

    public class RegExUtils {
        // https://regex101.com/

        public const string sectionNameExpr = @"\[[^]]+\]";
        public const string openBlockExpr = @"^\s*\{\s*$";
        public const string closeBlockExpr = @"^\s*\}\s*$";
        public const string emptyLineExpr = @"^\s*$";
        public const string keyValuePairExpr = @"^[^:\n]+:[^:\n]+$";
        // support tabs!
        public const string csvHeaderExpr =              @"^[ \t]*time[ \t]+left.x[ \t]+left.y[ \t]+left.z[ \t]+right.x[ \t]+right.y[ \t]+right.z[ \t]+ant.x[ \t]+ant.y[ \t]+ant.z[ \t]*[\r\n]?$";
        /// <summary>
        /// Matches calib followed by exactly nine numbers, each optionally negative, with a comma
        /// or dot decimal part.
        /// </summary>
        public const string calibLineExpr = @"^[ \t]*calib([ \t]+[-]?[0-9]+([,.][0-9]+)?){9}[ \t]*[\r\n]?$";
        public const string posLineExpr = @"^[ \t]*[0-9]+([ \t]+[-]?[0-9]+([,.][0-9]+)?){9}[ \t]*[\r\n]?$";



        /// <summary>
        /// Compiles case-insensitively and culture-invariantly, so CALIB also matches. On an
        /// invalid pattern the wrapped error goes to ErrorReporting and null is returned, so
        /// callers must check the result.
        /// </summary>
        public static Regex TryInitRegex(string regex, string regexSettingName) {

            Regex regexInstance=null;
            try {
                regexInstance = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            } catch (Exception ee) {
                ErrorReporting.HandleException(
                    new Exception($"Invalid Regular Expression {regexSettingName}={regex}", ee) ,
                    false
                    );
            }
            return regexInstance;
        }
    }
}
