/*
 * Debounces an event trigger: each event restarts one shared timer, and the actions run once,
 * Delay milliseconds after the last event, with that event's args.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    public sealed class DelayedEventTrigger : EventTrigger
    {
        public static readonly DependencyProperty DelayProperty =
      DependencyProperty.Register(
      "Delay",
      typeof(double),
      typeof(DelayedEventTrigger),
      new PropertyMetadata(0.0));

        private EventArgs _eventArgs;
        private DispatcherTimer _delayTimer;

        public double Delay
        {
            get => (double)GetValue(DelayProperty);
            set => SetValue(DelayProperty, value);
        }

        protected override void OnDetaching()
        {
            if (_delayTimer != null)
            {
                _delayTimer.Stop();
                _delayTimer = null;
            }

            base.OnDetaching();
        }

        protected override void OnEvent(EventArgs eventArgs)
        {
            if (_delayTimer == null)
            {
                _delayTimer = new DispatcherTimer();
                // Delay is read only when the timer is first created, so later changes to it do
                // not affect this timer.
                _delayTimer.Interval = TimeSpan.FromMilliseconds(Delay);
                _delayTimer.Tick += TimerTick;
            }
            else
            {
                // Restarting resets the countdown: events 100 ms apart with Delay 500 fire the
                // actions once, 500 ms after the last event.
                _delayTimer.Stop();
            }

            _eventArgs = eventArgs;
            _delayTimer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping keeps the timer from firing again every interval.
            if (_delayTimer != null)
                _delayTimer.Stop();

            InvokeActions(_eventArgs);
        }
    }
}
