namespace DentalConfig.Services.ApplicationMonitoring
{
    using System;
    using System.Windows;

    /// <summary>
    /// AppActivated and the input idle time are nullable and must be checked. The idle time is a
    /// uint of milliseconds, so it tops out near 49.7 days.
    /// </summary>
    public interface IApplicationIdleMonitorService
    {
        /// <summary>
        /// Gets a value that represents application has state activated.
        /// </summary>
        bool? AppActivated { get; }

        /// <summary>
        /// Gets the unidle time overall.
        /// </summary>
        TimeSpan UnidleTimeOverall { get; }

        /// <summary>
        /// Gets the overall idle time overall.
        /// </summary>
        TimeSpan IdleTimeOverall { get; }

        /// <summary>
        /// Gets the current user input idle time in milliseconds.
        /// </summary>
        uint? CurrentUserInputIdleTimeInMilliseconds { get; }
    }
}
