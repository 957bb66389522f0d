/*
 * Adds up the application's unidle time only across the intervals between Start and Stop. At each
 * Start it reads the idle monitor service's cumulative UnidleTimeOverall, and at each Stop it adds
 * the growth since then. If asked to in the constructor, it subscribes to
 * WindowMouseEventBroker.MouseUp, so mouse button releases, application deactivation or a session
 * ending stop the measurement. StatisticsEmitNow logs the total under StatisticsKeyword in
 * seconds, deciseconds or milliseconds and raises OnStatisticsEmitNow. Finish or Dispose stops the
 * measurement, optionally emits, unsubscribes and marks the instance done.
 */
using System;
using System.Windows;
using DentalConfig.Ioc;
using DentalConfig.Services.ApplicationMonitoring;

namespace DentalConfig.ApplicationMonitoring;

public class ApplicationInteractionMonitorForStatistics : IDisposable
{
    private readonly IApplicationIdleMonitorService _applicationIdleMonitorService;
    private readonly IApplicationStatisticsService _applicationStatisticsService;

    private bool _isSubscribedToWindowMouseUp = false;
    private bool _isDisposed;
    private bool _isRunning;

    /// <summary>
    /// Service UnidleTimeOverall value at the latest Start, or at the latest Stop that added time.
    /// </summary>
    private TimeSpan _lastUnidleTimeOverallStart;
    /// <summary>
    /// Sum over all completed Start–Stop intervals; emitting does not reset it, so every emit logs
    /// the running total.
    /// </summary>
    private TimeSpan _unidleTimeOverall;



    /// <summary>
    /// The subscription is made before autoStart runs, so a mouse release can end even the first
    /// interval; missing services come from DependencyLocator.
    /// </summary>
    public ApplicationInteractionMonitorForStatistics(bool autoStart,
                                                      bool autoStopOnMouseUpEvents,
                                                      string? statisticsKeyword = null,

                                                      IApplicationIdleMonitorService? idleMonitorService = null,
                                                      IApplicationStatisticsService? statisticsService = null)
    {
        _applicationIdleMonitorService = idleMonitorService ?? DependencyLocator.GetDependency<IApplicationIdleMonitorService>();
        _applicationStatisticsService = statisticsService ?? DependencyLocator.GetDependency<IApplicationStatisticsService>();

        StatisticsKeyword = statisticsKeyword;

        if(autoStopOnMouseUpEvents)
        {
            _isSubscribedToWindowMouseUp = true;
            WindowMouseEventBroker.MouseUp += OnWindowMouseUp;
        }

        if(autoStart)
            Start();

        return;
    }

    /// <summary>
    /// Only ends the current interval and emits nothing; Start must be called again to keep
    /// measuring.
    /// </summary>
    private void OnWindowMouseUp(object sender, RoutedEventArgs e)
    {
        Stop();
    }

    /// <summary>
    /// Example: a Start at 10 s of service unidle total followed by a Stop at 14 s adds 4 s; a
    /// later Start at 20 s and Stop at 23 s brings the total to 7 s.
    /// </summary>
    public void Stop()
    {
        if(_isDisposed)
            return;

        if(!_isRunning)
        {
            return;
        }

        _isRunning = false;
        TimeSpan currentUnidleTimeOverall = _applicationIdleMonitorService.UnidleTimeOverall;

        // If the service total has not grown, nothing is added and the baseline stays as it was.
        if(currentUnidleTimeOverall > _lastUnidleTimeOverallStart)
        {
            _unidleTimeOverall += currentUnidleTimeOverall - _lastUnidleTimeOverallStart;
            _lastUnidleTimeOverallStart = currentUnidleTimeOverall;
        }

        return;
    }

    /// <summary>
    /// Ignored while already running, so the baseline of the current interval is never moved
    /// forward.
    /// </summary>
    public void Start()
    {
        if(_isDisposed)
            return;

        if(_isRunning)
        {
            return;
        }

        _lastUnidleTimeOverallStart = _applicationIdleMonitorService.UnidleTimeOverall;
        _isRunning = true;
    }

    /// <summary>
    /// Stop runs before the disposed check because it returns early on its own when disposed.
    /// Emitting happens before unsubscribing, and afterwards Start, Stop and Finish do nothing.
    /// </summary>
    public void Finish(bool emitStatistics)
    {
        Stop();

        if(_isDisposed)
            return;

        if(emitStatistics)
        {
            StatisticsEmitNow();
        }

        if(_isSubscribedToWindowMouseUp)
        {
            WindowMouseEventBroker.MouseUp -= OnWindowMouseUp;
            _isSubscribedToWindowMouseUp = false;
        }

        _isDisposed = true;
    }

    /// <summary>
    /// Same as Finish with emitting enabled; an instance that has already finished is left
    /// untouched.
    /// </summary>
    public void Dispose()
    {
        if(!_isDisposed)
        {
            Finish(emitStatistics: true);

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Stops a running measurement first so the interval in progress is counted, and restarts it
    /// afterwards only if restart is true. Nothing is logged or raised when the keyword is blank,
    /// the total is under 0.01 s, or it is a year or more.
    /// </summary>
    public void StatisticsEmitNow(bool restart = false)
    {
        bool oldIsRunning = IsRunning;

        if(oldIsRunning)
            Stop();

        string? tokenName = StatisticsKeyword;

        if(!string.IsNullOrWhiteSpace(tokenName))
        {
            TimeSpan unidleTime = UnidleTimeOverall;

            if(unidleTime.TotalSeconds >= 0.01 && unidleTime.TotalSeconds < 365.0 * 24.0 * 60.0 * 60.0)
            {
                // An explicit StatisticsKeywordTimeUnit takes precedence; otherwise the unit is
                // read from the keyword.
                ApplicationMonitoringTimeUnit timeUnit = (StatisticsKeywordTimeUnit == ApplicationMonitoringTimeUnit.AutoDetectByKeyword
                                                            ? ApplicationMonitoringTimeUnitDetect(tokenName)
                                                            : StatisticsKeywordTimeUnit);

                switch(timeUnit)
                {
                    case ApplicationMonitoringTimeUnit.Seconds:
                        // Rounded values are raised to at least 1, so a total of 0.3 s still logs
                        // 1 second.
                        uint completedSeconds = Math.Max((uint)Math.Round(unidleTime.TotalSeconds), 1);
                        _applicationStatisticsService.StatisticsLogUsageWithCount(StatisticsKeyword, completedSeconds);
                        break;

                    case ApplicationMonitoringTimeUnit.MilliSeconds:
                        uint completedMSeconds = Math.Max((uint)Math.Round(unidleTime.TotalMilliseconds), 1);
                        _applicationStatisticsService.StatisticsLogUsageWithCount(StatisticsKeyword, completedMSeconds);
                        break;

                    case ApplicationMonitoringTimeUnit.DeciSeconds:
                        uint completedDeciSeconds = Math.Max((uint)Math.Round(unidleTime.TotalSeconds * 10), 1);
                        _applicationStatisticsService.StatisticsLogUsageWithCount(StatisticsKeyword, completedDeciSeconds);
                        break;
                }

                // Raised after logging, with the unrounded total and the unit actually used.
                OnStatisticsEmitNow?.Invoke(this, new StatisticsEmitNowEventArgs(timeUnit, tokenName, unidleTime));
            }
        }

        if(oldIsRunning && restart)
            Start();
    }

    /// <summary>
    /// Statistics keyword under which the unidle time is logged.
    /// Unless StatisticsKeywordTimeUnit is set, the unit (DeciSeconds, MilliSeconds, otherwise seconds) is detected from this keyword.
    /// </summary>
    public string? StatisticsKeyword { get; set; }

    /// <summary>
    /// Defaults to AutoDetectByKeyword, which means the time unit will be deduced from the statisticsKeyword.
    /// </summary>
    public ApplicationMonitoringTimeUnit StatisticsKeywordTimeUnit { get; set; } = ApplicationMonitoringTimeUnit.AutoDetectByKeyword;

    public event EventHandler<StatisticsEmitNowEventArgs>? OnStatisticsEmitNow;

    /// <summary>
    /// A case-insensitive "DeciSeconds" or case-sensitive "DSeconds" selects deciseconds and is
    /// checked first; "MilliSeconds" or "MSeconds" then selects milliseconds. Anything else,
    /// including null, means seconds, so "ScanMSeconds" gives MilliSeconds.
    /// </summary>
    public static ApplicationMonitoringTimeUnit ApplicationMonitoringTimeUnitDetect(string? statisticsKeyword)
    {
        if(statisticsKeyword == null)
            return ApplicationMonitoringTimeUnit.Seconds;

        if(statisticsKeyword.Contains("DeciSeconds", StringComparison.OrdinalIgnoreCase) ||
           statisticsKeyword.Contains("DSeconds", StringComparison.Ordinal))
        {
            return ApplicationMonitoringTimeUnit.DeciSeconds;
        }

        if(statisticsKeyword.Contains("MilliSeconds", StringComparison.OrdinalIgnoreCase) ||
           statisticsKeyword.Contains("MSeconds", StringComparison.Ordinal))
        {
            return ApplicationMonitoringTimeUnit.MilliSeconds;
        }

        return ApplicationMonitoringTimeUnit.Seconds;
    }

    public object? Tag { get; set; } = null;
    public bool IsDisposed => _isDisposed;
    public bool IsRunning => _isRunning;

    public TimeSpan UnidleTimeOverall => _unidleTimeOverall;
}



/// <summary>
/// Carries the unit, the keyword and the unrounded unidle time of one emit to OnStatisticsEmitNow
/// handlers.
/// </summary>
public sealed class StatisticsEmitNowEventArgs : EventArgs
{
    public StatisticsEmitNowEventArgs(ApplicationMonitoringTimeUnit timeUnit,
                                      string statisticsKeyword,
                                      TimeSpan unidleTime)
    {
        TimeUnit = timeUnit;
        StatisticsKeyword = statisticsKeyword;
        UnidleTime = unidleTime;
    }

    public ApplicationMonitoringTimeUnit TimeUnit { get; }
    public string StatisticsKeyword { get; }
    public TimeSpan UnidleTime { get; }
}
