using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Maps file extensions to a program group (ProgID) for the current user, under
    /// HKEY_CURRENT_USER\Software\Classes.
    /// </summary>
    public static class AppRegisterer
    {
        private const string ClassesKey = @"Software\Classes\";
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const uint SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// True if the extension opens with the program group; with an executable path given, the
        /// group's open command must also start that executable.
        /// </summary>
        public static bool ContainsProgram2FileExtMapping(string extension, string programGroupName, string executablePath)
        {
            using (var extKey = Registry.CurrentUser.OpenSubKey(ClassesKey + ToExtension(extension)))
            {
                if (!string.Equals(extKey?.GetValue(null) as string, programGroupName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            if (string.IsNullOrEmpty(executablePath))
            {
                return true;
            }
            using (var commandKey = Registry.CurrentUser.OpenSubKey(CommandKeyName(programGroupName)))
            {
                return string.Equals(commandKey?.GetValue(null) as string, OpenCommand(executablePath), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Maps each extension to the program group and sets the group's open command.
        /// Returns true if anything in the registry was changed.
        /// </summary>
        public static bool Register(IEnumerable<string> extensions, string executablePath, string programGroupName)
        {
            bool changed = false;
            foreach (var extension in extensions)
            {
                if (ContainsProgram2FileExtMapping(extension, programGroupName, executablePath))
                {
                    continue;
                }
                using (var extKey = Registry.CurrentUser.CreateSubKey(ClassesKey + ToExtension(extension)))
                {
                    extKey.SetValue(null, programGroupName);
                }
                changed = true;
            }
            if (changed)
            {
                using (var commandKey = Registry.CurrentUser.CreateSubKey(CommandKeyName(programGroupName)))
                {
                    commandKey.SetValue(null, OpenCommand(executablePath));
                }
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            return changed;
        }

        /// <summary>
        /// Removes the mapping of one extension, if it points to the program group.
        /// </summary>
        public static void UnregisterSingle(string extension, string programGroupName)
        {
            using (var extKey = Registry.CurrentUser.OpenSubKey(ClassesKey + ToExtension(extension), true))
            {
                if (extKey == null || !string.Equals(extKey.GetValue(null) as string, programGroupName, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                extKey.DeleteValue(string.Empty, false);
            }
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        internal static string ToExtension(string extension)
        {
            return extension.StartsWith(".") ? extension : "." + extension;
        }

        internal static string OpenCommand(string executablePath)
        {
            return "\"" + executablePath + "\" \"%1\"";
        }

        private static string CommandKeyName(string programGroupName)
        {
            return ClassesKey + programGroupName + @"\shell\open\command";
        }
    }
}
