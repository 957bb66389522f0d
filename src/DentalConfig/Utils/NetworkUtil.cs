/*
 * Decides whether a path lies on a UNC share or a mapped drive, checks whether it is reachable,
 * and tries to reconnect it by opening the drive root in Explorer and polling.
 * ReconnectNetworkDriveIfOffline chains these steps: IsNetworkDrive, then IsOnline, then Connect.
 * Each public method first strips a \\?\ or \\.\ prefix through SanitizePath. Most failures are
 * turned into null, meaning undetermined, or false instead of exceptions.
 */
#pragma warning disable IDE0079 // Entferne unnötige Unterdrückung
#pragma warning disable CA1708 // Bezeichner unterscheiden sich nur durch die Groß- und Kleinschreibung
#pragma warning disable format
#pragma warning disable CA1303
#pragma warning disable CA1416 // Plattformkompatibilität überprüfen
#pragma warning disable CS8600
#pragma warning disable CS8602

using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils
{
    public class NetworkUtil
    {

        /// <summary>
        /// This matches a leading \\ that is not followed by '.' or '?', which is a UNC path rather
        /// than a device or long-path prefix.
        /// </summary>
        private static Regex _networkPathRegex = new Regex(@"^\\\\(?!(\.|\?))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// This matches the \\.\ or \\?\ prefix, so that \\?\Z:\data is treated as Z:\data.
        /// </summary>
        private static Regex _localLongPathRegex = new Regex(@"^\\\\(\.|\?)\\", RegexOptions.Compiled | RegexOptions.IgnoreCase); 

        /// <summary>
        /// Tries to reconnect a lost network drive
        /// </summary>
        /// <param name="path">may be a directory or a file as network drives are lost in both cases</param>
        /// <returns>null if path is no network drive or its state could not be determined, true if it is online, otherwise the result of the reconnection attempt</returns>
        public static bool? ReconnectNetworkDriveIfOffline(string path, int maxTimeout = 5000)
        {
            path = SanitizePath(path);
            try
            {
                bool? isNetworkDrive = IsNetworkDrive(path);
                // An undetermined result (null) is handled the same as "not a network drive", and
                // no reconnect is attempted.
                if (isNetworkDrive != true)
                {
                    return null;
                }

                bool? isOnline = IsOnline(path);
                if (isOnline == null)
                {
                    return null;
                }
                if (isOnline == false)
                {
                    // Only an offline drive triggers Connect, and its bool result is returned as
                    // the method's result.
                    return Connect(path, maxTimeout);
                }

                return true;
            }
            catch { return null; }
        }

        private static string SanitizePath(string path) 
        {
            // A null or empty path is returned unchanged; callers handle it themselves.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            if (_localLongPathRegex.IsMatch(path))
            {
                path = _localLongPathRegex.Replace(path, "");
            }
            return path;
        }

        public static bool? IsOnline(string path)
        {
            path = SanitizePath(path);
            // For a drive-letter path, readiness comes from the drive root. For example, Z:\docs
            // checks whether Z:\ is ready.
            if (!path.StartsWith(@"\\"))//normal local path
            {
                try
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
                    return drive.IsReady;
                }
                catch { return null; }
            }

            // \\server\share\dir splits into server, share and dir. At least a server and a share
            // are needed to test anything.
            string[] splitPath = path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitPath.Length < 2)
            {
                return null;
            }

            try
            {
                // The host name is resolved first. An unresolvable name raises SocketException,
                // which gives a definite false. Other failures give null, and a resolved host
                // defers to whether \\server\share exists.
                IPHostEntry ipHostEntry = System.Net.Dns.GetHostEntry(splitPath[0]);
                return Directory.Exists(string.Format(@"\\{0}\{1}", splitPath[0], splitPath[1]));
            }
            catch (SocketException)
            {
                return false;
            }
            catch { return null; }
        }

        public static bool? IsNetworkDrive(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // UNC paths are recognised before sanitising. A \\?\ prefixed path fails this test and
            // is handled by the drive-letter logic after stripping.
            if (_networkPathRegex.IsMatch(path))
            {
                return true;
            }

            path = SanitizePath(path);

            try
            {
                string pathRoot = Path.GetPathRoot(path);
                // A root of "\" or "" means there is no drive letter to look up.
                if (@"\".Equals(pathRoot) || "".Equals(pathRoot))
                {
                    return false;
                }
                try
                {
                    DriveInfo driveInfo = new DriveInfo(pathRoot);
                    // Local drive types are ruled out at once. Network, Unknown and
                    // NoRootDirectory drives, and any DriveInfo failure, fall through to the
                    // registry check.
                    List<DriveType> DoNotReconnect = new List<DriveType> { DriveType.CDRom, DriveType.Fixed, DriveType.Removable, DriveType.Ram };
                    if (DoNotReconnect.Contains(driveInfo.DriveType))
                    {
                        return false;
                    }
                }
                catch { }
                // HKEY_CURRENT_USER\Network has one subkey per persistent mapped drive letter. A
                // subkey named Z matches the root Z:\.
                using (RegistryKey networkDrives = Registry.CurrentUser.OpenSubKey("Network"))
                {
                    if (networkDrives != null)
                    {
                        foreach (string driveLetter in networkDrives.GetSubKeyNames())
                        {
                            if (pathRoot.StartsWith(driveLetter + ":", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch { return null; }
        }

        public static bool Connect(string path, int maxTimeout)
        {
            path = SanitizePath(path);
            Process p = null;
            try
            {
                string pathRoot = Path.GetPathRoot(path);
                // Opening the drive root in Explorer with shell execute lets the shell reconnect
                // the mapping. The hidden window style keeps this out of view.
                ProcessStartInfo cmdsi = new ProcessStartInfo("explorer.exe", pathRoot)
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true
                };
                p = new Process();
                p.StartInfo = cmdsi;
                p.Start();

                const int sleep = 100;
                TimeSpan spentTime = TimeSpan.Zero;
                // The loop runs at most maxTimeout/100 rounds; 5000 gives 50 rounds. Each round
                // sleeps 100 ms and then re-tests the path.
                for (int i = 0; i < maxTimeout; i += sleep)
                {
                    Thread.Sleep(sleep);
                    Stopwatch sw = Stopwatch.StartNew();
                    if (IsOnline(path) == true)
                    {
                        return true;
                    }
                    sw.Stop();
                    // Only the time spent inside IsOnline is added up. The loop stops early once
                    // that exceeds three times maxTimeout, for example 15 s when maxTimeout is
                    // 5000.
                    spentTime = spentTime.Add(sw.Elapsed);
                    if (spentTime.TotalMilliseconds > maxTimeout * 3)
                    {
                        break;
                    }

                }
                return false;
            }
            catch { return false; }
            finally
            {
                if (p != null)
                {
                    // Close releases the Process object's resources without ending the Explorer
                    // process. Errors from Close are ignored so they cannot change the result.
                    try { p.Close(); }
                    catch { }
                }
            }
        }
    }
}

#pragma warning restore CS8602
#pragma warning restore CS8600
#pragma warning restore CA1416 // Plattformkompatibilität überprüfen
#pragma warning restore CA1303 
#pragma warning restore format
#pragma warning restore CA1708 // Bezeichner unterscheiden sich nur durch die Groß- und Kleinschreibung
#pragma warning restore IDE0079 // Entferne unnötige Unterdrückung
