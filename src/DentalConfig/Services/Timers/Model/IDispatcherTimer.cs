/*
 * Mirrors the public surface of WPF's DispatcherTimer, including its Dispatcher, Interval, enable
 * state, Tag and Tick event.
 */
namespace DentalConfig.Services.Timers.Model
{
    using System;
    using System.Windows.Threading;

    public interface IDispatcherTimer
    {
        Dispatcher Dispatcher { get; }

        TimeSpan Interval { get; set; }

        bool IsEnabled { get; set; }

        object Tag { get; set; }

        event EventHandler Tick;

        void Start();

        void Stop();
    }
}
