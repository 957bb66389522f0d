using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using welnodor;

namespace DentalConfig.Lookup
{
    /// <summary>
    /// Replaces %NAME% placeholders in a text by the value of the environment variable NAME. The
    /// RegistryOrEnvironment instance also reads registry placeholders such as
    /// %HKEY_LOCAL_MACHINE\Software\Vendor\ValueName% (HKLM, HKCU and HKEY_CURRENT_USER work too):
    /// the last part is the value name, the rest the key. A placeholder that cannot be resolved
    /// stays in the text as it is.
    /// </summary>
    public class VariableSubstitutor
    {
        public static VariableSubstitutor Environment { get; } = new VariableSubstitutor(PathVariableSubstitution.Environment);

        public static VariableSubstitutor RegistryOrEnvironment { get; } = new VariableSubstitutor(PathVariableSubstitution.RegistryOrEnvironment);

        private static readonly Regex Placeholder = new Regex(@"%(?<registry>(?:HKEY_[A-Z_]+|HKLM|HKCU)\\[^%]+)%|%(?<name>[^%\\/:*?""<>|\r\n]+)%", RegexOptions.CultureInvariant);

        public PathVariableSubstitution Substitution { get; }

        public VariableSubstitutor(PathVariableSubstitution substitution)
        {
            Substitution = substitution;
        }

        public string Replace(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Placeholder.Replace(text, m =>
            {
                string value = m.Groups["registry"].Success ? ReadRegistry(m.Groups["registry"].Value) : System.Environment.GetEnvironmentVariable(m.Groups["name"].Value);
                return value ?? m.Value;
            });
        }

        private string ReadRegistry(string path)
        {
            if (Substitution != PathVariableSubstitution.RegistryOrEnvironment)
            {
                return null;
            }
            int firstSeparator = path.IndexOf('\\');
            int lastSeparator = path.LastIndexOf('\\');
            string root = path.Substring(0, firstSeparator).ToUpperInvariant();
            RegistryKey baseKey = root == "HKLM" || root == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine
                : root == "HKCU" || root == "HKEY_CURRENT_USER" ? Registry.CurrentUser
                : null;
            if (baseKey == null || lastSeparator <= firstSeparator)
            {
                return null;
            }
            string subKey = path.Substring(firstSeparator + 1, lastSeparator - firstSeparator - 1);
            string valueName = path.Substring(lastSeparator + 1);
            using (RegistryKey key = baseKey.OpenSubKey(subKey, false))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
