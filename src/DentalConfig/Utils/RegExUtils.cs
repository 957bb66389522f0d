using System;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils {
	/// <summary>
	/// The position-data patterns expect a time column followed by nine coordinate columns, in the
	/// order of the csv header. Calib and position lines take numbers with an optional minus sign
	/// and either ',' or '.' as the decimal separator, and allow one trailing '\r' or '\n'. A key
	/// value line needs exactly one colon with text on both sides, so "a:b:c" does not match.
	/// </summary>
	public class RegExUtils {

		// This regular expression is used to determine
		// whether a line is a section name
		// e.g. [material]
		public const string sectionNameExpr = @"\[[^]]+\]";

		// This regular expression is used to determine
		// whether a line is the opening brace of the json file
		public const string openBlockExpr = @"^\s*\{\s*$";

		// This regular expression is used to determine
		// whether a line is the closing brace of the json file
		public const string closeBlockExpr = @"^\s*\}\s*$";

		// This regular expression is used to determine
		// whether a line is blank
		public const string emptyLineExpr = @"^\s*$";

		// This regular expression is used to determine
		// whether a line is key value pair
		// e.g. height : 11
		public const string keyValuePairExpr = @"^[^:\n]+:[^:\n]+$";

		// This regular expression is used to determine
		// whether a line is a csv header
		public const string csvHeaderExpr = @"^[ \t]*time[ \t]+left.x[ \t]+left.y[ \t]+left.z[ \t]+right.x[ \t]+right.y[ \t]+right.z[ \t]+ant.x[ \t]+ant.y[ \t]+ant.z[ \t]*[\r\n]?$";

		// This regular expression is used to determine
		// whether a line is a csv line containing calib position values
		public const string calibLineExpr = @"^[ \t]*calib([ \t]+[-]?[0-9]+([,.][0-9]+)?){9}[ \t]*[\r\n]?$";

		// This regular expression is used to determine
		// whether a line is a csv line containing live position values
		public const string posLineExpr = @"^[ \t]*[0-9]+([ \t]+[-]?[0-9]+([,.][0-9]+)?){9}[ \t]*[\r\n]?$";

		/// <summary>
		/// Escapes a replacement text so that '$' is inserted literally instead of being handled as a regex substitution character
		/// </summary>
		/// <param name="replacement">Text to be inserted into the regex replacement-string</param>
		/// <returns></returns>
		public static string EscapeReplacement(string replacement) {
			// A null input returns null. Doubling '$' keeps a group reference such as "$1"
			// literal, so "cost $1" is inserted as written rather than as capture group 1.
			return replacement?.Replace("$", "$$");
		}
		/// <summary>
		/// To be used, if a normal escapable regex-replacement should be interpreted literally, even though it should be a regex-replacement
		/// </summary>
		/// <param name="input"></param>
		/// <param name="literalReplacement"></param>
		/// <returns></returns>
		public static string ReplaceWithLiteral(string input, string pattern, string literalReplacement, RegexOptions options = RegexOptions.None) {
			return Regex.Replace(input, pattern, EscapeReplacement(literalReplacement), options);
		}
		/// <summary>
		/// To be used, if a normal escapable regex-replacement should be interpreted literally, even though it should be a regex-replacement
		/// </summary>
		/// <param name="input"></param>
		/// <param name="literalReplacement"></param>
		/// <returns></returns>
		public static string ReplaceWithLiteral(Regex expression, string input, string literalReplacement) {
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			return expression.Replace(input, EscapeReplacement(literalReplacement));
		}

		/// <summary>
		/// Parsing and creating Regex filter.
		/// </summary>
		/// <param name="regex">The Regex to parse</param>
		/// <param name="regexSettingName">The name of the setting for logging purposes only</param>
		/// <returns></returns>
		public static Regex TryInitRegex(string regex, string regexSettingName) {
			Regex outfilter = null;
			try {
				// Matching ignores case and does not depend on the current culture.
				outfilter = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			} catch (Exception ex) {
				// An invalid pattern is reported here and not rethrown.
				ErrorReporting.HandleException(new Exception($"Invalid Regular Expression {regexSettingName}={regex}", ex), false);
			}
			// Null when the pattern did not compile, so callers must check for null before using
			// the filter.
			return outfilter;
		}
	}
}
