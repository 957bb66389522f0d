/*
 * Creates timers on request: thread-pool timers from System.Threading.Timer, and dispatcher timers
 * wrapped in SolverenDispatcherTimer. Each overload passes its arguments unchanged to the matching
 * constructor.
 */
using System.Threading;
using DentalConfig.Services.Timers.Model;
using System.Windows.Threading;
using System;

namespace DentalConfig.Services.Timers
{
    internal class TimerFactoryService : ITimerFactoryService
    {
        /// <summary>
        /// The callback-only Timer constructor leaves the timer unscheduled, so it never fires
        /// until it is rescheduled, and it passes the timer itself as the callback state.
        /// </summary>
        public ITimer CreateTimer(TimerCallback callback)
        {
            return new Timer(callback);
        }

        /// <summary>
        /// dueTime and period are in milliseconds. A due time of 0 fires at once, and
        /// Timeout.Infinite (-1) as the period makes it fire only once.
        /// </summary>
        public ITimer CreateTimer(TimerCallback callback, object? state, int dueTime, int period)
        {
            return new Timer(callback, state, dueTime, period);
        }

        public ITimer CreateTimer(TimerCallback callback, object? state, TimeSpan dueTime, TimeSpan period)
        {
            return new Timer(callback, state, dueTime, period);
        }

        /// <summary>
        /// Dispatcher timers are wrapped in SolverenDispatcherTimer because DispatcherTimer itself is
        /// sealed.
        /// </summary>
        public IDispatcherTimer CreateDispatcherTimer()
        {
            return new SolverenDispatcherTimer();
        }

        public IDispatcherTimer CreateDispatcherTimer(DispatcherPriority priority)
        {
            return new SolverenDispatcherTimer(priority);
        }

        public IDispatcherTimer CreateDispatcherTimer(DispatcherPriority priority, Dispatcher dispatcher)
        {
            return new SolverenDispatcherTimer(priority, dispatcher);
        }

        /// <summary>
        /// The returned timer is already running, because this constructor starts it.
        /// </summary>
        public IDispatcherTimer CreateDispatcherTimer(TimeSpan interval, DispatcherPriority priority, EventHandler callback, Dispatcher dispatcher)
        {
            return new SolverenDispatcherTimer(interval, priority, callback, dispatcher);
        }
    }
}
