using System;
using System.Threading;

namespace DentalConfig.Utils.Threading
{
    /// <summary>
    /// Static helpers around a named Mutex; every process that opens the same name shares one lock.
    /// </summary>
    public class MutexHelper
    {
        /// <summary>
        /// Attempts to acquire or recover a named mutex. 
        /// </summary>
        /// <param name="mutexName">The name of the synchronization mutex instance.</param>
        /// <param name="mutex"> A mutex that can reference possibly-abandoned mutexes from other processes. </param>
        /// <param name="maximumTimeToWait">
        /// An optional time span that defines the maximum amount of time to wait to acquire the <paramref name="mutex"/>. 
        /// The smallest unit of time is milliseconds; if a lesser resolution of time or greater amounts of time are provided, an exception occurs.
        /// </param>
        /// <returns> A boolean indicating whether the mutex could be acquired or recovered within the allotted time. </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown if the maximum time to wait is less than 0 milliseconds or exceeds the maximum allowable time.
        /// </exception>
        /// <remarks>
        /// The largest interval that this method accepts is 2147483647 milliseconds. 
        /// More than likely, you won't ever need to wait for the mutex for more than a couple milliseconds. 
        /// This method does not provide a mechanism to wait indefinitely for a mutex to become available.
        /// </remarks>
        public static bool GetMutex(string mutexName, ref Mutex mutex, TimeSpan maximumTimeToWait = default)
        {
            try
            {
                // A TimeSpan of zero equals default, so an explicit zero also becomes the 1 ms
                // wait.
                if (maximumTimeToWait == default) // No maximum time was provided, use default of 1 millisecond
                {
                    maximumTimeToWait = TimeSpan.FromMilliseconds(1);
                }
                else
                {
                    if (maximumTimeToWait.TotalMilliseconds < 0) 
                        throw new ArgumentOutOfRangeException("The time to wait must not be negative.");

                    // WaitOne(TimeSpan) accepts at most Int32.MaxValue ms, about 24.8 days;
                    // checking here gives the caller a readable message.
                    if (maximumTimeToWait.TotalMilliseconds > Int32.MaxValue)
                        throw new ArgumentOutOfRangeException($"The time to wait must be at most '{TimeSpan.FromMilliseconds(Int32.MaxValue)}'.");
                }

                // The ref parameter is assigned before the wait, so the caller holds the handle
                // even when this returns false and must pass it to ReleaseMutex either way.
                mutex = new Mutex(
                    false, // false: the calling thread does not take initial ownership of the named mutex.
                    mutexName);
                // An abandoned mutex makes WaitOne throw, yet ownership is granted; the handle is
                // already assigned for the catch below.
                if (!mutex.WaitOne(maximumTimeToWait))
                {
                    // The wait timed out: another thread or process holds the mutex.
                    return false;
                }
                // Mutex is now acquired (either from being new, or another process releasing it).
                return true;
            }
            catch (AbandonedMutexException) 
            {
                // Another process exited without releasing the mutex; ownership has been acquired anyway.
                return true;
            }
        }

        /// <summary>
        /// Nulls the caller's reference, so a second call does nothing.
        /// </summary>
        public static void ReleaseMutex(ref Mutex mutex)
        {
            if (mutex != null)
            {
                // Throws when this thread does not own the mutex, e.g. after a timed-out wait.
                try { mutex.ReleaseMutex(); }
                catch (ApplicationException) { }
            }
            mutex?.Dispose();
            mutex = null;
        }
    }
}
