/*
 * Tells whether a path lies on a network location and tries to bring an offline one back.
 * ReconnectNetworkDriveIfOffline chains the public checks: IsNetworkDrive classifies the path and
 * IsOnline probes it. Connect starts a hidden explorer.exe on the path root and polls IsOnline
 * until the path is online or time runs out. Entry points strip a \\?\ or \\.\ prefix through
 * SanitizePath. The bool? results use null for unknown or error, and most exceptions are caught
 * and mapped to null or false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace DentalConfig.Utils
{
    public class NetworkUtil
    {
        /// <summary>
        /// Matches UNC paths such as \\server\share but not paths starting \\? or \\. .
        /// </summary>
        private static Regex _networkPathRegex = new Regex(@"^\\\\(?!(\.|\?))", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the \\?\ and \\.\ prefixes so SanitizePath can drop them: \\?\C:\data becomes
        /// C:\data.
        /// </summary>
        private static Regex _localLongPathRegex = new Regex(@"^\\\\(\.|\?)\\", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Takes a file path and returns a boolean indicating the following:
        ///   
        ///   NETWORK:  Returns true if the network drive is online or could be reconnected, otherwise false.
        ///   OTHER:    Returns null if the path is not on a network drive.
        ///   -------
        ///   On Error: Returns null.
        /// 
        ///   Note:  Reconnection attempts that take longer than maxTimeout milliseconds are aborted
        ///           and false is returned.  This differentiates them from the `null` error return.
        /// </summary>
        /// <param name="path">A UNC or local file path.</param>
        /// <returns></returns>
        public static bool? ReconnectNetworkDriveIfOffline(string path, int maxTimeout = 5000)
        {
            path = SanitizePath(path);

            try
            {
                var isNetDrive = IsNetworkDrive(path);

                if (isNetDrive != true)
                {
                    return null;
                }

                var isOnline = IsOnline(path);
                if (isOnline == null)
                {
                    return null;    //unknown
                }
                if (isOnline == false)
                {
                    // Connect's result is returned directly, so a failed or timed-out reconnect
                    // gives false rather than null.
                    return Connect(path, maxTimeout);
                }

                return true;
            }
            catch
            {
                return null;
            }
        }

        private static string SanitizePath(string path)
        {
            // Null or empty input comes back unchanged.
            if (String.IsNullOrEmpty(path))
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

            // Non-UNC paths are judged by the drive of their root through DriveInfo.IsReady; any
            // exception there gives null.
            if (!path.StartsWith(@"\\"))
            {
                try
                {
                    var drv = new DriveInfo(Path.GetPathRoot(path));

                    return drv.IsReady;
                }
                catch
                {
                    return null;
                }
            }

            // Example: \\srv\share\dir\f.txt splits to [srv, share, dir, f.txt], and \\srv\share
            // is probed; fewer than two parts gives null.
            string[] arr = path.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
            if (arr.Length < 2)
            {
                return default;
            }

            try
            {
                // Resolving the host turns an unresolvable server name into a SocketException,
                // which is reported as false; the entry itself is unused.
                var entry = Dns.GetHostEntry(arr[0]);
                return Directory.Exists(string.Format(@"\\{0}\{1}", arr[0], arr[1]));
            }
            catch (SocketException)
            {
                return false;
            }
            catch
            {
                return null;
            }
        }

        public static bool? IsNetworkDrive(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // This test runs before sanitizing, so paths starting \\? or \\. are not accepted here
            // and go on to the drive checks.
            if (_networkPathRegex.IsMatch(path))
            {
                return true;
            }

            path = SanitizePath(path);

            try
            {
                string rootPath = Path.GetPathRoot(path);
                // A root of \ or an empty root means a path without a drive, such as a relative
                // one, which counts as not network.
                if (@"\".Equals(rootPath) || "".Equals(rootPath))
                {
                    return false;
                }

                //test if driveInfo is available, check for network-type drive.
                try
                {
                    var driveInfo = new DriveInfo(rootPath);
                    // Network, Unknown and NoRootDirectory drive types fall through to the
                    // registry check, and a failing DriveInfo is ignored so the registry still
                    // decides.
                    var types2Ignore = new List<DriveType>() {DriveType.CDRom, DriveType.Fixed, DriveType.Removable, DriveType.Ram};

                    if (types2Ignore.Contains(driveInfo.DriveType))
                    {
                        return false;
                    }
                }
                catch {}

                // Subkeys of HKEY_CURRENT_USER\Network name persistent mapped drive letters; a
                // root such as Z:\ matches subkey Z case-insensitively.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Network"))
                {
                    if (key != null)
                    {
                        var deviceKeys = key.GetSubKeyNames();
                        foreach (var deviceKey in deviceKeys)
                        {
                            if (rootPath.StartsWith(deviceKey + ":", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch
            {
                return null;
            }
        }

        public static bool Connect(string path, int maxTimeout)
        {
            path = SanitizePath(path);

            Process explorerProcess = null;
            try
            {
                string rootPath = Path.GetPathRoot(path);

                //'nudge' into connection
                var explorerStartInfo = new ProcessStartInfo("explorer.exe", rootPath);
                explorerStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Opening the root in explorer is the step meant to restore the connection; the
                // loop below only observes the result.
                explorerStartInfo.UseShellExecute = true;

                explorerProcess = new Process();
                explorerProcess.StartInfo = explorerStartInfo;
                explorerProcess.Start();

                //confirm connection
                int ceaseFireRate = 100;
                var currentTimeout = TimeSpan.Zero;
                // Example: maxTimeout 5000 with 100 ms steps allows up to 50 checks, each after a
                // sleep.
                for (int currTime = 0; currTime < maxTimeout; currTime += ceaseFireRate)
                {
                    Thread.Sleep(ceaseFireRate);

                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    if (IsOnline(path) == true) //check if drive is available every 100 ms till maxTimeout
                    {
                        return true;
                    }
                    watch.Stop();
                    // Only the time spent inside IsOnline is accumulated, not the sleeps.
                    currentTimeout = currentTimeout.Add(watch.Elapsed);

                    //sometimes calls to IsOnline() will take so long to execute that maxTimeout will never be reached.  This is the failsafe for those cases.
                    if (currentTimeout.TotalMilliseconds > (maxTimeout * 3))
                    {
                        // The loop stops once checks alone exceed three times maxTimeout, which is
                        // 15000 ms for the default of 5000.
                        break;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (explorerProcess != null)
                {
                    try
                    {
                        // Close releases the Process object's resources without ending explorer.
                        explorerProcess.Close();
                    }
                    catch {}
                }
            }
        }
    }
}
