/*
 * Builds the registry entries that a Default Programs registration needs and compares each one
 * with HKEY_LOCAL_MACHINE. Those entries are the open command under Classes, ApplicationName and
 * ApplicationDescription under Capabilities, one FileAssociations value per extension, and the
 * RegisteredApplications pointer to Capabilities. If any entry differs, all of them are written to
 * a temporary UTF-16 .reg file and imported by reg.exe through the "runas" verb.
 * RegisterApplication drives the whole path: GetEntries, then IsInRegistry, then ToRegFile with
 * Quote, then the elevated process. It turns a declined prompt into UserCancelException and a
 * nonzero exit code into InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Registers an application with Windows "Default Programs" (RegisteredApplications and its
    /// Capabilities under HKEY_LOCAL_MACHINE), so it is offered in the file associations window.
    /// Writing there needs administrator rights, so the entries are imported by an elevated reg.exe.
    /// </summary>
    public static class FileAssociationManager
    {
        /// <summary>
        /// Native error code that Process.Start reports through Win32Exception when the user
        /// declines the UAC prompt.
        /// </summary>
        private const int ERROR_CANCELLED = 1223;

        /// <summary>
        /// Registers the application for the extensions (e.g. "dxd"). Nothing is written if the
        /// registration is already in place.
        /// </summary>
        /// <exception cref="UserCancelException">The user declined the elevation prompt.</exception>
        /// <exception cref="InvalidOperationException">The import failed.</exception>
        public static void RegisterApplication(string progName, string description, string launchPath, IList<string> extensions)
        {
            var entries = GetEntries(progName, description, launchPath, extensions);
            // One differing or missing entry is enough to re-import every entry, not only the
            // differing ones. An empty extension list still yields the four base entries.
            if (entries.All(e => IsInRegistry(e.Key, e.Name, e.Value)))
            {
                return;
            }

            // The "N" format gives 32 hex digits without dashes, so concurrent registrations never
            // share a file.
            var regFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reg");
            // reg.exe reads a file with the "Version 5.00" header as UTF-16, which
            // Encoding.Unicode writes together with its byte order mark.
            File.WriteAllText(regFile, ToRegFile(entries), Encoding.Unicode);
            try
            {
                // The "runas" verb only takes effect with UseShellExecute set to true.
                var startInfo = new ProcessStartInfo("reg.exe", "import \"" + regFile + "\"")
                {
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process process;
                try
                {
                    process = Process.Start(startInfo);
                }
                catch (Win32Exception ex) when (ex.NativeErrorCode == ERROR_CANCELLED)
                {
                    throw new UserCancelException("The registration of " + progName + " was cancelled.", ex);
                }
                using (process)
                {
                    // Blocks the calling thread until the import has finished, so that ExitCode
                    // can be read.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException("reg.exe import of the registration of " + progName + " exited with code " + process.ExitCode + ".");
                    }
                }
            }
            finally
            {
                // Runs on success, on failure and on cancellation alike.
                File.Delete(regFile);
            }
        }

        /// <summary>
        /// A null Name stands for the key's default value, which ToRegFile writes as "@".
        /// </summary>
        private static List<(string Key, string Name, string Value)> GetEntries(string progName, string description, string launchPath, IList<string> extensions)
        {
            var capabilities = @"SOFTWARE\" + progName + @"\Capabilities";
            var entries = new List<(string Key, string Name, string Value)>
            {
                (@"SOFTWARE\Classes\" + progName + @"\shell\open\command", null, AppRegisterer.OpenCommand(launchPath)),
                (capabilities, "ApplicationName", progName),
                (capabilities, "ApplicationDescription", description),
                (@"SOFTWARE\RegisteredApplications", progName, capabilities)
            };
            foreach (var extension in extensions)
            {
                // For example, "dxd" becomes the value ".dxd" with data progName.
                entries.Add((capabilities + @"\FileAssociations", AppRegisterer.ToExtension(extension), progName));
            }
            return entries;
        }

        /// <summary>
        /// The comparison ignores case; a missing key or value reads as null.
        /// </summary>
        private static bool IsInRegistry(string key, string name, string value)
        {
            using (var regKey = Registry.LocalMachine.OpenSubKey(key))
            {
                return string.Equals(regKey?.GetValue(name) as string, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string ToRegFile(List<(string Key, string Name, string Value)> entries)
        {
            var text = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
            // GroupBy keeps the order in which each key first appears, so the two Capabilities
            // values share one section. FileAssociations gets a section of its own after
            // RegisteredApplications.
            foreach (var group in entries.GroupBy(e => e.Key))
            {
                text.Append("\r\n[HKEY_LOCAL_MACHINE\\").Append(group.Key).Append("]\r\n");
                foreach (var entry in group)
                {
                    text.Append(entry.Name == null ? "@" : Quote(entry.Name)).Append('=').Append(Quote(entry.Value)).Append("\r\n");
                }
            }
            return text.ToString();
        }

        private static string Quote(string value)
        {
            // Backslashes are doubled before quotes are escaped; otherwise the backslash added
            // before a quote would be doubled too. For example, "C:\app.exe" becomes
            // "\"C:\\app.exe\"".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
