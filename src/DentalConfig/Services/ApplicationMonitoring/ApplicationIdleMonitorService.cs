/*
 * Exposes the static ApplicationIdleMonitor figures through the IApplicationIdleMonitorService
 * interface. Each property reads the static value on every access, and the class holds no state of
 * its own.
 */
using System;
using DentalConfig.ApplicationMonitoring;

namespace DentalConfig.Services.ApplicationMonitoring;

public class ApplicationIdleMonitorService : IApplicationIdleMonitorService
{
    public bool? AppActivated => ApplicationIdleMonitor.AppActivated;

    public TimeSpan UnidleTimeOverall => ApplicationIdleMonitor.UnidleTimeOverall;

    public TimeSpan IdleTimeOverall => ApplicationIdleMonitor.IdleTimeOverall;

    public uint? CurrentUserInputIdleTimeInMilliseconds => ApplicationIdleMonitor.CurrentUserInputIdleTimeInMilliseconds;
}
