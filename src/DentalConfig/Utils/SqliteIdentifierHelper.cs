using System;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils {
    /// <summary>
    /// Identifiers are limited to 1 to 64 ASCII letters, digits or underscores, and must not start
    /// with a digit.
    /// </summary>
    public static class SqliteIdentifierHelper
    {
        // SQLite identifier rules:
        // - Cannot be empty
        // - Must start with a letter (a-z, A-Z) or underscore
        // - Subsequent characters can be letters, digits, or underscores
        // - Should not be SQLite keywords

        private static readonly Regex ValidIdentifierPattern = new Regex(
            @"^[A-Za-z_][A-Za-z0-9_]{0,63}$",
            RegexOptions.Compiled);

        // Validates and quotes an identifier for safe use in SQLite queries
        public static string SanitizeIdentifier(string identifier) {
            // A valid identifier never contains a double quote, so quoting only wraps it. For
            // example, order becomes "order", which SQLite reads as a name and not as a keyword.
            if(IsValidIdentifier(identifier)) {
                return QuoteIdentifier(identifier);
            }

            throw new ArgumentException($"Invalid SQLite identifier: {identifier}", nameof(identifier));
        }

        // Checks if an identifier is valid according to SQLite rules
        public static bool IsValidIdentifier(string identifier) {
            if(string.IsNullOrWhiteSpace(identifier))
                return false;

            // The pattern is anchored at both ends, so a single trailing space or a non-ASCII
            // letter makes the identifier invalid.
            return ValidIdentifierPattern.IsMatch(identifier);
        }

        // Properly escapes double quotes within the identifier and wraps it in double quotes
        public static string QuoteIdentifier(string identifier) {
            // This skips the pattern check, so any non-blank text is accepted. For example, a"b
            // becomes "a""b".
            if(string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("Identifier cannot be null or empty", nameof(identifier));

            // Escape any existing double quotes by doubling them
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
