using DentalConfig.Ioc;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DentalConfig.Utils.Threading.Tasks;

/// <summary>
/// A debouncer that delays the execution of an action until a quiet period has elapsed.
/// </summary>
/// <remarks>
/// Reusable: each trigger restarts the quiet period while events keep occurring. Thread-safe.
/// As an example, in a search UI, you might use this to only issue a search when a certain duration has elapsed since the last event.
///
/// To use:
/// <code>
/// readonly Debouncer debouncer = new (TimeSpan.FromSeconds(2), () => IssueSearch());
/// void SearchBoxKeyUp() => debouncer.Fire();
/// </code>
///
/// Inspired by: https://stackoverflow.com/a/11057179
/// and https://stackoverflow.com/a/28439201/168959
/// </remarks>
public sealed class Debouncer : IDisposable
{
    /// <summary>
    /// Guards _cancellationTokenSource and _disposed; every read or write of either happens inside
    /// it.
    /// </summary>
    private readonly object _lock = new();
    private readonly Action _action;
    private readonly TimeSpan _delay;
    private readonly IErrorReportingService _errorReporting;
    /// <summary>
    /// Non-null only while a trigger is pending; CancelCore always clears it, so null means nothing
    /// is pending.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private readonly bool _automaticallyFlush;
    private readonly Action<Exception> _exceptionHandler;
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="Debouncer"/> class.
    /// </summary>
    /// <param name="delay">
    /// The quiet delay time before the action runs.
    /// Use <see cref="TimeSpan.Zero"/> for no delay; <see cref="System.Threading.Timeout.InfiniteTimeSpan"/> disables the scheduled trigger (<see cref="Flush"/> may still run it).
    /// </param>
    /// <param name="action">The action to run after the quiet delay.</param>
    /// <param name="automaticallyFlush">If true, on <see cref="Dispose"/> or app shutdown, any pending action is run before releasing resources.</param>
    /// <param name="exceptionHandler">Optional exception handler called when the action throws. If omitted, exceptions are reported via <see cref="IErrorReportingService"/>.</param>
    public Debouncer(TimeSpan delay, Action action, bool automaticallyFlush = true, Action<Exception> exceptionHandler = null)
    {
        ArgumentNullException.ThrowIfNull(action);
        if (delay < TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(delay), "Delay must be non-negative. Timeout.Infinite is not supported.");

        _action = action;
        _delay = delay;
        _exceptionHandler = exceptionHandler;
        // Resolved once here; used both when no handler is given and when a handler throws.
        _errorReporting = DependencyLocator.GetDependency<IErrorReportingService>();
        _automaticallyFlush = automaticallyFlush;

        // Without a WPF Application, such as in a console or test host, there is no exit hook and
        // only Dispose can flush.
        if (_automaticallyFlush && Application.Current is { } app)
            TrySubscribeToApplicationExit(app);
    }

    /// <summary>
    /// Subscribes to <see cref="Application.Exit"/> on the UI thread when available, so a pending action can be flushed during normal shutdown.
    /// </summary>
    private void TrySubscribeToApplicationExit(Application app)
    {
        // Application.Exit must be touched on the dispatcher thread, so this posts itself there
        // and returns.
        if (!app.Dispatcher.CheckAccess())
        {
            _ = app.Dispatcher.BeginInvoke(() => TrySubscribeToApplicationExit(app));
            return;
        }

        lock (_lock)
        {
            // Checked again under the lock because the posted call may run after Dispose, which
            // would leave a handler that is never removed.
            if (_disposed || ConfigBase.HasHardShutdownStarted)
                return;

            app.Exit += OnApplicationExit;
        }
    }
    
    /// <summary>
    /// Schedules deferred invocation of the action after the configured delay. 
    /// Any prior scheduled trigger is canceled, and a new quiet period begins.
    /// </summary>
    public void Fire()
    {
        CancellationTokenSource cts;
        CancellationToken token;

        lock (_lock)
        {
            ThrowIfDisposed();

            // Ends the previous generation; its delay continuation sees IsCanceled and does
            // nothing.
            CancelCore();
            _cancellationTokenSource = new CancellationTokenSource();
            // Kept to tell later whether this generation is still the current one.
            cts = _cancellationTokenSource;
            token = _cancellationTokenSource.Token;
        }

        // Delay on a timer thread; cancellation from Cancel/Flush/a new Fire completes the task without waiting the full delay.
        Task.Delay(_delay, token).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                InvokeExceptionHandler(t.Exception);
                return;
            }

            if (t.IsCanceled)
                return;

            // Not from an older generation.
            lock (_lock)
            {
                // A newer Fire, a Cancel, a Flush or Dispose may have replaced or cleared the
                // source after the delay ended; only the current generation runs.
                if (!ReferenceEquals(_cancellationTokenSource, cts) || _disposed)
                    return;
                // Clears the pending state before running, so a Flush or Dispose arriving now
                // finds nothing pending and cannot run the action a second time.
                CancelCore();
            }
            // Trigger the action
            InvokeAction();
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Cancel a deferred action without invoking it.
    /// </summary>
    public void Cancel()
    {
        lock (_lock)
        {
            ThrowIfDisposed();

            CancelCore();
        }
    }
    
    /// <summary>
    /// Immediately invoke any pending deferred action,
    /// and then cancel so any later (possibly already running) delay does nothing.
    /// </summary>
    public void Flush() => FlushCore(canThrowObjectDisposedException: true);
    
    /// <summary>
    /// Immediately invoke any pending deferred action,
    /// and then cancel so any later (possibly already running) delay does nothing.
    /// </summary>
    private void FlushCore(bool canThrowObjectDisposedException)
    {
        bool mustInvokeAction;
        
        lock (_lock)
        {
            if (canThrowObjectDisposedException)
                ThrowIfDisposed();
            else if (_disposed)
                return; // Already disposed; nothing to flush.
            
            // Check in the lock so another Flush/Dispose(true) cannot invoke the same action twice.
            mustInvokeAction = HasPendingAction();
            if(mustInvokeAction)
                CancelCore();
        }
        
        // Runs outside the lock so a slow action does not block Fire or Cancel on other threads.
        if(mustInvokeAction)
            InvokeAction();
    }
    
    private void CancelCore()
    {
        // Callers must hold _lock.
        var cts = _cancellationTokenSource;
        if (cts != null)
        {
            _cancellationTokenSource = null;
            // Cancel before Dispose so a pending Task.Delay completes as canceled instead of
            // waiting out the full delay.
            cts.Cancel();
            cts.Dispose();
        }
    }

    private bool HasPendingAction()
    {
        return _cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested == false;
    }

    private void InvokeAction()
    {
        try
        {
            _action.Invoke();
        }
        catch (Exception ex)
        {
            InvokeExceptionHandler(ex);
        }
    }

    /// <summary>
    /// Never rethrows: a failing handler is logged as two session events and then reported, so the
    /// delay continuation never faults.
    /// </summary>
    private void InvokeExceptionHandler(Exception ex)
    {
        try
        {
            if(_exceptionHandler is not null)
            {
                _exceptionHandler.Invoke(ex);
            }
            else
            {
                _errorReporting.HandleException(ex, suppressExceptionWindow: true);
            }
        }
        catch(Exception ex2)
        {
            string exceptionMessage = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex);
            _errorReporting.AddSessionEvent($"DebouncerExceptionHandlerCouldNotHandleException({exceptionMessage})");
            string handlerExceptionMessage = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex2);
            _errorReporting.AddSessionEvent($"DebouncerExceptionHandlerCreatedException({handlerExceptionMessage})");
            _errorReporting.HandleException(ex2, suppressExceptionWindow: true);
        }
    }

    /// <summary>
    /// Non-throwing variant, since Exit can arrive after Dispose has run but before the posted
    /// unsubscribe.
    /// </summary>
    private void OnApplicationExit(object sender, ExitEventArgs e)
    {
        FlushCore(canThrowObjectDisposedException: false);
    }

    /// <summary>
    /// Invokes any pending deferred action if automatic flushing is enabled, and releases resources.
    /// Subsequent methods on this instance throw <see cref="ObjectDisposedException"/>.
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // There is no finalizer, so only the disposing path does any work.
        if (!disposing)
            return;

        bool mustInvokeAction;
        lock (_lock)
        {
            if (_disposed)
                return;

            // Set before the action runs so later Fire or Flush calls throw and any delay
            // continuation returns early.
            _disposed = true;
            // Do this check before cancellation so we don't double-invoke the action on a delay already in progress and Dispose.
            mustInvokeAction = HasPendingAction();
            CancelCore();
        }

        SafelyUnsubscribeAppExitEvent();

        // Without automatic flushing, the pending action has already been canceled above and is
        // discarded.
        if (mustInvokeAction && _automaticallyFlush)
            InvokeAction();
    }

    private void SafelyUnsubscribeAppExitEvent()
    {
        if (Application.Current is { } app)
        {
            // Unsubscribing must also happen on the dispatcher thread.
            if (!app.Dispatcher.CheckAccess())
            {
                _ = app.Dispatcher.BeginInvoke(SafelyUnsubscribeAppExitEvent);
                return;
            }

            app.Exit -= OnApplicationExit;
        }
    }

    /// <summary>
    /// Throws if the Debouncer has been disposed.
    /// </summary>
    private void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(_disposed, typeof(Debouncer));
    }
}
