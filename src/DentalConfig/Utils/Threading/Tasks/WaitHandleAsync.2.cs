using System;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils.Threading.Tasks;

/// <summary>
/// Provides helpers for integrating <see cref="WaitHandle" /> with <see cref="Task" />.
/// </summary>
public static class WaitHandleAsync
{
  /// <summary>
  /// Asynchronously waits for <paramref name="handle"/> to be signaled.
  /// </summary>
  /// <param name="handle">The handle to wait on.</param>
  /// <param name="millisecondsTimeout">The timeout, or <c>-1</c> to wait indefinitely.</param>
  /// <param name="cancellationToken">The cancellation token.</param>
  /// <returns>
  /// <c>true</c> if the <paramref name="handle"/> was signaled; <c>false</c> if the timeout occurred.
  /// </returns>
  public static async Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout, CancellationToken? cancellationToken)
  {
    RegisteredWaitHandle registeredHandle = null;
    CancellationTokenRegistration? _tokenRegistration = null;
    try
    {
      TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();
      // executeOnlyOnce is true, so the callback runs at most once; timedOut is inverted so a
      // signal yields true and an expired timeout yields false.
      registeredHandle = ThreadPool.RegisterWaitForSingleObject(handle, (_state, _timedOut) => ((TaskCompletionSource<bool>)_state)
        .TrySetResult(!_timedOut), _tcs, millisecondsTimeout, true);
      if (cancellationToken != null)
        _tokenRegistration = cancellationToken.Value.Register(_state => ((TaskCompletionSource<bool>)_state).TrySetCanceled(), _tcs);
      // Awaiting here keeps the finally block pending until the task completes, so both
      // registrations stay alive for the whole wait and are released whether it ends by signal,
      // timeout or cancellation.
      return await _tcs.Task;
    }
    finally
    {
      // Unregistering with a null wait object releases the thread pool registration without
      // waiting for a running callback to finish.
      if (registeredHandle != null)
        registeredHandle.Unregister(null);
      if (_tokenRegistration != null)
        _tokenRegistration.Value.Dispose();
    }
  }

  /// <summary>
  /// Asynchronously waits for <paramref name="handle"/> to be signaled.
  /// </summary>
  /// <param name="handle">The handle to wait on.</param>
  /// <param name="timeout">The timeout.</param>
  /// <param name="cancellationToken">The cancellation token.</param>
  /// <returns>
  /// <c>true</c> if the <paramref name="handle"/> was signaled; <c>false</c> if the timeout occurred.
  /// </returns>
  public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken? cancellationToken)
  {
    // The cast truncates fractional milliseconds, so 1.9 ms becomes 1.
    return handle.WaitOneAsync((int)timeout.TotalMilliseconds, cancellationToken);
  }

  /// <summary>
  /// Asynchronously waits for <paramref name="handle"/> to be signaled.
  /// </summary>
  /// <param name="handle">The handle to wait on.</param>
  /// <param name="cancellationToken">The cancellation token.</param>
  public static Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken? cancellationToken)
  {
    return handle.WaitOneAsync(-1, cancellationToken);
  }
}
