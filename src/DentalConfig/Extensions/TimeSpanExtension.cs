/*
 * Converts between TimeSpan values and calendar-like units that have fixed lengths: a year is 365
 * days, a month 30 days and a week 7 days. The Get methods break a span into whole years, then
 * whole months of what is left, then weeks, then days, and each one recomputes the larger units
 * before it. The GetTotal methods return the whole span as a fractional count of a single unit.
 */
namespace DentalConfig.Extensions
{
    public static class TimeSpanExtension
    {
        private static TimeSpan Year = TimeSpan.FromDays(365);
        private static TimeSpan Month = TimeSpan.FromDays(30);
        private static TimeSpan Week = TimeSpan.FromDays(7);

        public static TimeSpan FromYears(double years)
        {
            return years * Year;
        }

        public static TimeSpan FromMonths(double months)
        {
            return months * Month;
        }

        public static TimeSpan FromWeeks(double weeks)
        {
            return weeks * Week;
        }

        public static TimeSpan Absolute(this TimeSpan timeSpan)
        {
            // Negates the span only when it is negative, so the result is never below zero.
            return timeSpan.TotalMilliseconds >= 0 ? timeSpan : timeSpan * -1;
        }

        public static int GetYears(this TimeSpan timeSpan)
        {
            // Math.Floor rounds down, so a span of minus 10 days gives minus 1 year, not 0.
            return (int)Math.Floor(timeSpan / Year);
        }

        public static int GetMonths(this TimeSpan timeSpan)
        {
            return (int)Math.Floor((timeSpan - (GetYears(timeSpan) * Year)) / Month);
        }

        public static int GetWeeks(this TimeSpan timeSpan)
        {
            return (int)Math.Floor((timeSpan
                - (GetYears(timeSpan) * Year)
                - (GetMonths(timeSpan) * Month)) / Week);
        }

        public static int GetDaysWithinWeek(this TimeSpan timeSpan)
        {
            // For a span of 400 days: 1 year leaves 35 days, 1 month leaves 5 days, 0 weeks leaves
            // 5 days, and the result is 5.
            return (int)Math.Floor((timeSpan
                - (GetYears(timeSpan) * Year)
                - (GetMonths(timeSpan) * Month)
                - (GetWeeks(timeSpan) * Week)) / TimeSpan.FromDays(1));
        }

        public static double GetTotalYears(this TimeSpan timeSpan)
        {
            return timeSpan / Year;
        }

        public static double GetTotalMonths(this TimeSpan timeSpan)
        {
            return timeSpan / Month;
        }

        public static double GetTotalWeeks(this TimeSpan timeSpan)
        {
            return timeSpan / Week;
        }
    }
}
