/*
 * Wraps a WPF DispatcherTimer behind the IDispatcherTimer interface so consumers can receive it as
 * an interface. Every member forwards straight to the single inner timer created in the
 * constructor.
 */
using System;
using System.Windows.Threading;

namespace DentalConfig.Services.Timers.Model
{
    //Needed to be used in constructor-based dependency injection (due to sealed class DispatcherTimer)
    internal class SolverenDispatcherTimer : IDispatcherTimer
    {
        /// <summary>
        /// Each constructor creates this timer once and it is never replaced, so all properties,
        /// events and calls act on the same timer.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;

        /// <summary>
        /// Without a dispatcher argument, DispatcherTimer binds to the dispatcher of the thread
        /// that constructs it, so create this on the UI thread when Tick must run there.
        /// </summary>
        public SolverenDispatcherTimer()
        {
            _dispatcherTimer = new DispatcherTimer();
        }

        public SolverenDispatcherTimer(DispatcherPriority priority)
        {
            _dispatcherTimer = new DispatcherTimer(priority);
        }

        public SolverenDispatcherTimer(DispatcherPriority priority, Dispatcher dispatcher)
        {
            _dispatcherTimer = new DispatcherTimer(priority, dispatcher);
        }

        /// <summary>
        /// This overload starts the timer at once, because the wrapped DispatcherTimer constructor
        /// that takes an interval and a callback starts it.
        /// </summary>
        public SolverenDispatcherTimer(TimeSpan interval, DispatcherPriority priority, EventHandler callback, Dispatcher dispatcher)
        {
            _dispatcherTimer = new DispatcherTimer(interval, priority, callback, dispatcher);
        }

        public Dispatcher Dispatcher => _dispatcherTimer.Dispatcher;

        public TimeSpan Interval { get { return _dispatcherTimer.Interval; } set { _dispatcherTimer.Interval = value; } }

        public bool IsEnabled { get { return _dispatcherTimer.IsEnabled; } set{ _dispatcherTimer.IsEnabled = value; } }

        public object? Tag { get { return _dispatcherTimer.Tag; } set{ _dispatcherTimer.Tag = value; } }

        /// <summary>
        /// Handlers are attached to the inner timer directly, so removing one works only with the
        /// same delegate that was added.
        /// </summary>
        public event EventHandler Tick { add { _dispatcherTimer.Tick += value; } remove { _dispatcherTimer.Tick -= value; } }


        public void Start()
        {
            _dispatcherTimer.Start();
        }

        public void Stop()
        {
            _dispatcherTimer.Stop();
        }
    }
}
