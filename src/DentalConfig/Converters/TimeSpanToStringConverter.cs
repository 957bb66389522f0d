/*
 * Formats a TimeSpan for display. Convert takes off the sign, Format writes weeks and days from
 * span.Days and then hours, minutes and seconds down to Granularity, and Convert wraps the result
 * in "ago" or "in" when ShowAgoOrUntil is set. A value that is not a TimeSpan gives an empty
 * string.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// Writes a TimeSpan as e.g. "5w 3d 7:13:19", down to the
    /// unit chosen by Granularity.
    /// </summary>
    public class TimeSpanToStringConverter : IValueConverter
    {
        /// <summary>
        /// The smallest unit that is written.
        /// </summary>
        public enum DisplayGranularity
        {
            /// <summary>
            /// The members run from coarsest to finest. Format compares them with &gt;=, so
            /// reordering them changes which units are written.
            /// </summary>
            Week,
            Day,
            Hour,
            Minute,
            Second
        }

        public DisplayGranularity Granularity { get; set; } = DisplayGranularity.Second;

        /// <summary>
        /// When set, a span in the past reads "... ago" and one in the future "in ...".
        /// </summary>
        public bool ShowAgoOrUntil { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan span)) {
                return string.Empty;
            }

            // Format works on the magnitude, and the sign only picks the wording. Zero counts as
            // not past, so at Second granularity it reads "in 0:00:00".
            bool past = span < TimeSpan.Zero;
            string text = Format(past ? span.Negate() : span);
            if (!ShowAgoOrUntil) {
                return text;
            }
            return past ? text + " ago" : "in " + text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        private string Format(TimeSpan span)
        {
            // Days beyond a week fold into weeks: 38 days give 5w 3d.
            long weeks = span.Days / 7;
            int days = span.Days % 7;
            var text = new StringBuilder();
            // Weeks are written whenever they are non-zero, at any granularity. At Week
            // granularity they are always written, even as "0w".
            if (weeks > 0 || Granularity == DisplayGranularity.Week) {
                text.Append(weeks).Append("w ");
            }
            // Days appear only at Day granularity or finer. They are written only when non-zero,
            // unless Day is the smallest unit.
            if (Granularity >= DisplayGranularity.Day && (days > 0 || Granularity == DisplayGranularity.Day)) {
                text.Append(days).Append("d ");
            }
            // At Week or Day granularity nothing is added here, so hours and smaller units are
            // dropped. Hours are not padded: 1 day, 2 hours and 5 minutes at Minute granularity
            // give "1d 2:05".
            switch (Granularity) {
                case DisplayGranularity.Hour:
                    text.Append(span.Hours).Append('h');
                    break;
                case DisplayGranularity.Minute:
                    text.Append(span.Hours).Append(':').Append(span.Minutes.ToString("00"));
                    break;
                case DisplayGranularity.Second:
                    text.Append(span.Hours).Append(':').Append(span.Minutes.ToString("00")).Append(':').Append(span.Seconds.ToString("00"));
                    break;
            }
            // Removes the space left after the last "w " or "d " when no time part follows.
            return text.ToString().TrimEnd();
        }
    }
}
