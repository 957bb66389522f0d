using System;
using System.Windows.Threading;

namespace DentalConfig.DispatcherExtensions
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Queues the action on the dispatcher's thread, to run once the delay (in milliseconds)
        /// is over; with no delay it is queued at once.
        /// </summary>
        public static void BeginInvokeButDoNotExecuteUntilDelayTimeIsOver(this Dispatcher dispatcher, int delayMilliseconds, Action action)
        {
            if (delayMilliseconds <= 0)
            {
                dispatcher.BeginInvoke(action);
                return;
            }
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(delayMilliseconds),
            };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
