/*
 * Decides whether a scanner name is allowed, using three optional static checks set by callers. It
 * also looks on disk for a laser scanner plugin for an allowed name, and splits an import prefix
 * off order ids.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils
{
	public class DentalScannerHelper
	{
		public static Regex allowedScannerNameRegEx = null;
		public static Regex forbiddenScannerNameRegEx = null;
		public static IsForbiddenScannerNameCheckDelegate IsForbiddenScannerNameCheckDelegate = null;

		const string LASER_KEYWORD = "laser#";

		public static bool IsAllowedScannerName(string scannerName)
		{
			DateTime? trialPeriodEnd = null;
			if (!IsAllowedScannerName(scannerName, out trialPeriodEnd))
				return false;
			return true;
		}

		/// <summary>
		/// The checks run in order: allowed pattern, then forbidden pattern, then the delegate, and
		/// any check left null is skipped; trialPeriodEnd stays null unless the delegate sets it.
		/// </summary>
		public static bool IsAllowedScannerName(string scannerName, out DateTime? trialPeriodEnd)
		{
			trialPeriodEnd = null;

			if (string.IsNullOrEmpty(scannerName))
				return false;

			if (allowedScannerNameRegEx != null) {
				if (!allowedScannerNameRegEx.IsMatch(scannerName))
					return false;
			}

			if (forbiddenScannerNameRegEx != null) {
				if (forbiddenScannerNameRegEx.IsMatch(scannerName))
					return false;
			}

			if (IsForbiddenScannerNameCheckDelegate != null) {
				if (IsForbiddenScannerNameCheckDelegate(scannerName, out trialPeriodEnd))
					return false;
			}
			return true;
		}

		public static bool IsDentalLaserScannerPluginPresent(string pluginDirectory, string scannerName)
		{
			if (!File.Exists(pluginDirectory + "\\Laser\\LaserScanLib.dll"))
				return false;

			if (!IsAllowedScannerName(scannerName))
				return false;

			// For name "X1" this looks for Laser\LaserX1ScanLib\LaserX1ScanLib.dll under
			// pluginDirectory, after the shared Laser\LaserScanLib.dll has been found.
			var dllFileName = String.Format("Laser{0}ScanLib", scannerName);
			return File.Exists(pluginDirectory + String.Format("\\Laser\\{0}\\{0}.dll", dllFileName));
		}

		public static string ParseImportedOrderIdWithoutImportPrefix(string importedOrderId, out string importedOrderIdPrefix)
		{
			importedOrderIdPrefix = null;

			if (importedOrderId == null)
				return null;

			var txt = importedOrderId.Trim();
			if (string.IsNullOrEmpty(txt)) {
				return txt;
			}
			// Only ids containing "Import" (case-sensitive) are split, at the first '@':
			// "Import7@A-100" gives prefix "Import7" and returns "A-100". Any other id comes back
			// trimmed but otherwise unchanged.
			if (txt.Contains("Import")) {
				var idxOfSeperator = txt.IndexOf('@');
				if (idxOfSeperator >= 0) {
					importedOrderIdPrefix = txt.Substring(0, idxOfSeperator);
					txt = txt.Substring(idxOfSeperator + 1);
				}
			}
			return txt;
		}
	}
}
