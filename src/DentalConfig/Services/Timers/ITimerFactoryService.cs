/*
 * Factory for two timer kinds: ITimer driven by a System.Threading TimerCallback with optional
 * state, due time and period given as int or TimeSpan, and IDispatcherTimer tied to a WPF
 * Dispatcher with optional priority, interval and Tick handler.
 */
namespace DentalConfig.Services.Timers
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    using DentalConfig.Services.Timers.Model;

    public interface ITimerFactoryService
    {
        ITimer CreateTimer(TimerCallback callback);

        ITimer CreateTimer(TimerCallback callback, object state, int dueTime, int period);

        ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period);

        IDispatcherTimer CreateDispatcherTimer();

        IDispatcherTimer CreateDispatcherTimer(DispatcherPriority priority);

        IDispatcherTimer CreateDispatcherTimer(DispatcherPriority priority, Dispatcher dispatcher);

        IDispatcherTimer CreateDispatcherTimer(TimeSpan interval, DispatcherPriority priority, EventHandler callback, Dispatcher dispatcher);
    }
}
