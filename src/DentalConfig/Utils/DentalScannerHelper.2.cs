using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils
{
    public class DentalScannerHelper
    {
        private const string LASER_KEYWORD = "laser#";
        // Scanner names that are allowed by default when no restrictions are defined in Portal
        public static Regex allowedScannerNameRegEx;

        // Scanner names that are forbidden by default
        public static Regex forbiddenScannerNameRegEx;

        /// <summary>
        /// Delegate for checking the name of scanner.
        /// The boolean parameter trialPeriodEnd will be false by default and will only be set to true if the scanner to be checked is a trial scanner and the end of trial period is reached.
        /// </summary>
        public static IsForbiddenScannerNameCheckDelegate IsForbiddenScannerNameCheckDelegate;

        public static bool IsAllowedScannerName(string scannerName)
        {
            DateTime? trialPeriodEnd = default;

            if (!IsAllowedScannerName(scannerName, out trialPeriodEnd))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A name must match the allow pattern when one is set, must not match the deny pattern,
        /// and must not be rejected by the delegate. An empty name is never allowed.
        /// </summary>
        public static bool IsAllowedScannerName(string scannerName, out DateTime? trialPeriodEnd)
        {
            trialPeriodEnd = default;
            if (string.IsNullOrEmpty(scannerName))
            {
                return false;
            }

            if (allowedScannerNameRegEx != null &&
                allowedScannerNameRegEx.IsMatch(scannerName) == false)
            {
                return false;
            }

            if (forbiddenScannerNameRegEx != null &&
                forbiddenScannerNameRegEx.IsMatch(scannerName))
            {
                return false;
            }

            // The delegate runs last, so trialPeriodEnd is only filled in when both regex checks
            // have passed.
            if (IsForbiddenScannerNameCheckDelegate != null &&
                IsForbiddenScannerNameCheckDelegate.Invoke(scannerName, out trialPeriodEnd))
            {
                return false;
            }

            return true;
        }

        public static bool IsDentalLaserScannerPluginPresent(string pluginDirectory, string scannerName)
        {
            //If laser scan lib is missing then laser scan wont work irrespective of individual/generic laser plugin
            if (!File.Exists(pluginDirectory + @"\Laser\LaserScanLib.dll"))
            {
                return false;
            }
            if (!IsAllowedScannerName(scannerName))
            {
                return false;
            }
            // For a scanner named X, this expects
            // <pluginDirectory>\Laser\LaserXScanLib\LaserXScanLib.dll.
            string libFolder = string.Format("Laser{0}ScanLib", scannerName);
            return File.Exists(pluginDirectory + string.Format(@"\Laser\{0}\{0}.dll", libFolder));
        }
    }
}
