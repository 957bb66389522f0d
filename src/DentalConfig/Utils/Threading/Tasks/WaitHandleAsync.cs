using System;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils.Threading.Tasks;

public static class WaitHandleAsync
{
    /// <summary>
    /// Returns a task that completes when the WaitHandle is signaled.
    /// </summary>
    /// <param name="handle">The WaitHandle to wait for.</param>
    /// <param name="millisecondsTimeout">The timeout in milliseconds, or Timeout.Infinite (-1) to wait indefinitely.</param>
    /// <param name="cancellationToken">A cancellation token to attempt to cancel the wait.</param>
    /// <returns>A Task that will become signaled when the handle is signaled.</returns>
    /// <remarks>
    /// If cancellationToken fires, the task will become canceled.
    /// The task returns true when the handle is signaled, or false if the timeout is reached first.
    /// </remarks>
    public static async Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout, CancellationToken? cancellationToken)
    {
        RegisteredWaitHandle registeredHandle = null;
        CancellationTokenRegistration? tokenRegistration = null;
        try
        {
            // Signal, timeout and cancellation all use TrySet, so whichever comes first decides
            // the result and the others do nothing.
            var tcs = new TaskCompletionSource<bool>();
            registeredHandle = ThreadPool.RegisterWaitForSingleObject(
                handle,
                callBack: (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut),
                state: tcs,
                millisecondsTimeOutInterval: millisecondsTimeout,
                executeOnlyOnce: true);
            // A null token means the wait cannot be canceled; a token that is already canceled
            // completes the task as canceled at once.
            if (cancellationToken.HasValue)
                tokenRegistration = cancellationToken.Value.Register(
                    callback: state => ((TaskCompletionSource<bool>)state).TrySetCanceled(),
                    state: tcs);
            // Throws TaskCanceledException when cancellation wins.
            return await tcs.Task;
        }
        finally
        {
            // Removes the pool registration without waiting; when cancellation wins, this is what
            // stops the pending wait on the handle.
            if (registeredHandle is not null)
                registeredHandle.Unregister(waitObject: null);
            if (tokenRegistration.HasValue)
                tokenRegistration.Value.Dispose();
        }
    }

    /// <summary>
    /// Returns a task that completes when the WaitHandle is signaled.
    /// Can also complete when the cancellation token is signaled or on timeout
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken? cancellationToken)
    {
        // The cast drops fractions, so 1.9 ms becomes 1; InfiniteTimeSpan gives -1, which means
        // wait forever.
        return WaitOneAsync(handle, (int)timeout.TotalMilliseconds, cancellationToken);
    }

    /// <summary>
    /// Returns a task that completes when the WaitHandle is signaled.
    /// Can also complete when the cancellation token is signaled.
    /// </summary>
    public static Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken? cancellationToken)
    {
        // -1 is Timeout.Infinite.
        return WaitOneAsync(handle, millisecondsTimeout: -1, cancellationToken);
    }
}
