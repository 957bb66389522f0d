/*
 * Measures how long a scope lasts and how much of it the application was idle or not. It records
 * the start time and the idle monitor service's cumulative idle and unidle totals at construction,
 * then subtracts those baselines from later readings. On Dispose each of the three durations is
 * rounded to whole seconds and logged as its own usage counter, named by BuildCounterName. Unless
 * turned off in the constructor, the instance is registered with ErrorReporting while alive and
 * unregistered by either dispose method, each of which does its work only once.
 */
using System;
using System.Diagnostics;
using DentalConfig.Ioc;
using DentalConfig.Services.ApplicationMonitoring;
using Microsoft.Win32;

namespace DentalConfig.ApplicationMonitoring;

public class ApplicationIdleMonitorForStatistics : IDisposable
{
    /// <summary>
    /// Remembers the constructor choice so the dispose methods only unregister an instance that was
    /// registered.
    /// </summary>
    private readonly bool _registeredAsSessionEvent;
    private readonly IApplicationIdleMonitorService _applicationIdleMonitorService;
    private readonly IApplicationStatisticsService _applicationStatisticsService;

    private bool _isDisposed;

    public bool EmitStatisticsOnDispose { get; set; } = true;
    /// <summary>
    /// Each duration must be strictly greater than this to be logged; with the default 0.1 s, an
    /// idle time of 0.05 s produces no Idle counter.
    /// </summary>
    public TimeSpan MinimumEmittedDuration { get; set; } = TimeSpan.FromSeconds(0.1);

    private readonly DateTimeOffset _startTimeUtc = DateTimeOffset.MinValue;
    /// <summary>
    /// Service idle total at construction; a later total minus this gives the idle time within this
    /// scope, and the unidle baseline below works the same way.
    /// </summary>
    private readonly TimeSpan _idleTimeAtStart = TimeSpan.Zero;
    private readonly TimeSpan _unidleTimeAtStart = TimeSpan.Zero;



    /// <summary>
    /// Missing services are taken from DependencyLocator. Registration failures are written to
    /// Trace and swallowed, so they never make construction fail.
    /// </summary>
    public ApplicationIdleMonitorForStatistics(string statisticsKeywordPrefix,
                                               string? statisticsKeywordSuffix = null,
                                               bool registerAsSessionEvent = true,

                                               IApplicationIdleMonitorService? idleMonitorService = null,
                                               IApplicationStatisticsService? statisticsService = null)
    {
        _startTimeUtc = DateTimeOffset.UtcNow;

        _applicationIdleMonitorService = idleMonitorService ?? DependencyLocator.GetDependency<IApplicationIdleMonitorService>();
        _applicationStatisticsService = statisticsService ?? DependencyLocator.GetDependency<IApplicationStatisticsService>();

        _idleTimeAtStart = _applicationIdleMonitorService.IdleTimeOverall;
        _unidleTimeAtStart = _applicationIdleMonitorService.UnidleTimeOverall;

        StatisticsKeywordPrefix = statisticsKeywordPrefix;
        StatisticsKeywordSuffix = statisticsKeywordSuffix;
        _registeredAsSessionEvent = registerAsSessionEvent;

        if(_registeredAsSessionEvent)
        {
            try
            {
                ErrorReporting.RegisterApplicationIdleMonitorForStatistics(this);
            }
            catch(Exception ex)
            {
                Trace.WriteLine("ApplicationIdleMonitorForStatistics: register failed: " + ex);
            }
        }
    }

    public StatisticsKeywordStyle KeywordStyle { get; set; }





    /// <summary>
    /// Ends the instance like Dispose, including unregistering, but logs nothing; a later Dispose
    /// then returns at once because _isDisposed is already set.
    /// </summary>
    public void DisposeWithoutEmitting()
    {
        if(_isDisposed)
            return;

        _isDisposed = true;

        if(_registeredAsSessionEvent)
        {
            try
            {
                ErrorReporting.UnregisterApplicationIdleMonitorForStatistics(this);
            }
            catch(Exception ex)
            {
                Trace.WriteLine("ApplicationIdleMonitorForStatistics: unregister failed: " + ex);
            }
        }

        return;
    }

    public void Dispose()
    {
        if(_isDisposed)
            return;

        // Marked disposed before any other work, so a repeated call returns immediately.
        _isDisposed = true;

        if(_registeredAsSessionEvent)
        {
            try
            {
                ErrorReporting.UnregisterApplicationIdleMonitorForStatistics(this);
            }
            catch(Exception ex)
            {
                Trace.WriteLine("ApplicationIdleMonitorForStatistics: unregister failed: " + ex);
            }
        }

        if(!EmitStatisticsOnDispose)
            return;

        // Without a prefix nothing is logged; the underscore style also needs a suffix, because
        // the suffix sits between the prefix and the token.
        if(string.IsNullOrWhiteSpace(StatisticsKeywordPrefix))
            return;

        if(KeywordStyle == StatisticsKeywordStyle.SecondsUnderscoreKeyDotToken && string.IsNullOrWhiteSpace(StatisticsKeywordSuffix))
            return;

        // Take exactly one snapshot, use consistently throughout function.
        var ( overallDuration, idleTime, unidleTime ) = GetSnapshot();

        // The three counters are checked independently, so any subset of them may be emitted.
        if(overallDuration > MinimumEmittedDuration)
        {
            _applicationStatisticsService.StatisticsLogUsageWithCount(BuildCounterName("Overall"),
                                                                    TimeSpanToUIntSeconds_Saturated(overallDuration));
        }

        if(idleTime > MinimumEmittedDuration)
        {
            _applicationStatisticsService.StatisticsLogUsageWithCount(BuildCounterName("Idle"), TimeSpanToUIntSeconds_Saturated(idleTime));
        }

        if(unidleTime > MinimumEmittedDuration)
        {
            _applicationStatisticsService.StatisticsLogUsageWithCount(BuildCounterName("Unidle"), TimeSpanToUIntSeconds_Saturated(unidleTime));
        }
    }

    /// <summary>
    /// Appends "Seconds" and a separator to the prefix when they are missing. For prefix "Scan",
    /// suffix "Crown" and token "Idle", the underscore style gives "ScanSeconds_Crown.Idle" and the
    /// default style gives "ScanSeconds.Idle.Crown"; a null prefix counts as empty.
    /// </summary>
    public string BuildCounterName(string token)
    {
        string p = StatisticsKeywordPrefix ?? "";

        switch(KeywordStyle)
        {
            case StatisticsKeywordStyle.SecondsUnderscoreKeyDotToken:
                // A prefix already ending in "Seconds_" or "Seconds." keeps its separator and gets
                // nothing appended.
                if(!p.EndsWith("Seconds") && !p.EndsWith("Seconds_") && !p.EndsWith("Seconds."))
                {
                    p += "Seconds";
                }

                if(!p.EndsWith("_") && !p.EndsWith("."))
                {
                    p += "_";
                }

                return p + StatisticsKeywordSuffix + "." + token;

            default:
                if(!p.EndsWith("Seconds"))
                {
                    p += "Seconds";
                }

                if(!p.EndsWith(".") && !p.EndsWith("_"))
                {
                    p += ".";
                }

                // A null suffix adds nothing; a suffix not starting with a dot or underscore gets
                // a leading dot to separate it from the token.
                string? suffix = StatisticsKeywordSuffix;
                if(suffix == null)
                {
                    suffix = string.Empty;
                }
                else if(!suffix.StartsWith(".") && !suffix.StartsWith("_"))
                {
                    suffix = "." + suffix;
                }

                return p + token + suffix;
        }
    }

    /// <summary>
    /// Rounds to the nearest whole second and clamps to the uint range: 1.4 s gives 1, 0.4 s or any
    /// negative span gives 0, and spans of uint.MaxValue seconds or more give uint.MaxValue.
    /// </summary>
    public static uint TimeSpanToUIntSeconds_Saturated(TimeSpan ts)
    {
        double secs = Math.Round(ts.TotalSeconds);

        if(secs <= 0)
            return 0;

        if(secs >= uint.MaxValue)
            return uint.MaxValue;

        return (uint)secs;
    }



    /// <summary>
    /// Returns the wall-clock time since construction and how much the service's idle and unidle
    /// totals have grown since then; the result is all zeros if the start time is still MinValue.
    /// </summary>
    public (TimeSpan applicationDuration, TimeSpan idleTime, TimeSpan unidleTime) GetSnapshot()
    {
        if(_startTimeUtc > DateTimeOffset.MinValue)
        {
            TimeSpan applicationDurationTimeSpan = (DateTimeOffset.UtcNow - _startTimeUtc);

            TimeSpan idleTimeTimeSpan = _applicationIdleMonitorService.IdleTimeOverall - _idleTimeAtStart;
            TimeSpan unidleTimeTimeSpan = _applicationIdleMonitorService.UnidleTimeOverall - _unidleTimeAtStart;

            return (applicationDurationTimeSpan, idleTimeTimeSpan, unidleTimeTimeSpan);
        }

        return (TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero);
    }
    public (DateTimeOffset startTimeUtc, TimeSpan idleTimeAtStart, TimeSpan unidleTimeAtStart) GetStartTimes()
    {
        return (_startTimeUtc, _idleTimeAtStart, _unidleTimeAtStart);
    }

    public string? StatisticsKeywordPrefix { get; set; } = null;
    public string? StatisticsKeywordSuffix { get; set; } = null;

    public object? Tag { get; set; } = null;
    public bool IsDisposed => _isDisposed;
    public DateTimeOffset StartTimeUtc => _startTimeUtc;
}
