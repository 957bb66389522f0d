using System;
using System.Globalization;

namespace DentalConfig.CloudStorage
{
	/// <summary>
	/// Date stamps for file names that sort by time when sorted by name.
	/// </summary>
	public static class SortableDateFileNameHelper
	{
		/// <summary>
		/// E.g. 2026-03-05_14-07-09-123; holds no character that a file name may not hold. The
		/// value is written as given, so pass UTC for names that sort across time zones.
		/// </summary>
		public static string GetDateAsSortableString(DateTime date)
		{
			return date.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture);
		}
	}
}
