using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Win32;

namespace DentalConfig.ApplicationMonitoring;

/// <summary>
/// Funnels several sources into two static events: mouse button messages on the UI thread, WPF
/// Window mouse events, application deactivation, and session ending or end. Deactivation and
/// session events raise only MouseUp. One click may be reported by both the message filter and the
/// Window class handler, so handlers must tolerate repeats. The event args carry no button or
/// position.
/// </summary>
public static class WindowMouseEventBroker
{
    // Windows API for low level mouse event messages
    private const int WM_LBUTTONDOWN = 0x0201; // Mouse left button down
    private const int WM_LBUTTONUP = 0x0202; // Mouse left button up
    private const int WM_RBUTTONDOWN = 0x0204; // Mouse right button down
    private const int WM_RBUTTONUP = 0x0205; // Mouse right button up
    private const int WM_MBUTTONDOWN = 0x0207; // Mouse middle button down
    private const int WM_MBUTTONUP = 0x0208; // Mouse middle button up
    private const int WM_XBUTTONDOWN = 0x020B; // Mouse x button down
    private const int WM_XBUTTONUP = 0x020C; // Mouse x button up

    private const int WM_NCLBUTTONDOWN = 0x00A1; // Non-client area left mouse button down
    private const int WM_NCLBUTTONUP = 0x00A2; // Non-client area left mouse button up
    private const int WM_NCRBUTTONDOWN = 0x00A4; // Non-client area right mouse button down
    private const int WM_NCRBUTTONUP = 0x00A5; // Non-client area right mouse button up
    private const int WM_NCMBUTTONDOWN = 0x00A7; // Non-client area middle mouse button down
    private const int WM_NCMBUTTONUP = 0x00A8; // Non-client area middle mouse button up

    private static readonly object _lock = new object();
    /// <summary>
    /// Hooks are installed once and never removed. Removing the last subscriber leaves them in
    /// place.
    /// </summary>
    private static bool _globalHooksInstalled = false;
    private static bool _mouseUpClassHandlerRegistered = false;
    private static RoutedEventHandler? _mouseUp;
    private static bool _mouseDownClassHandlerRegistered = false;
    private static RoutedEventHandler? _mouseDown;



    private static void EnsureGlobalHooksInstalled()
    {
        //
        // Not thread safe because it's expected to be called from the UI thread.
        //

        if(_globalHooksInstalled)
        {
            return;
        }

        _globalHooksInstalled = true; // Block re-entrancy.

        // ComponentDispatcher runs around WPF message-loop
        ComponentDispatcher.ThreadFilterMessage += OnComponentDispatcherThreadFilterMessage;

        // Application deactivated / alt-tab away...

        Application? app = Application.Current;

        // Checked only on the first install. If no Application exists at that moment, deactivation
        // is never observed.
        if(app != null)
        {
            app.Deactivated += OnApplicationDeactivated;
        }

        // Windows-level session ending/ended (logoff/shutdown)...

        SystemEvents.SessionEnding += OnSessionEnding;
        // These SystemEvents handlers may run off the UI thread, which is why they go through
        // RaiseMouseUpOnDispatcher.
        SystemEvents.SessionEnded += OnSessionEnded;
    }

    private static void OnComponentDispatcherThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
    {
        // handled is never set, so every message still reaches WPF.
        switch(msg.message)
        {
            case WM_LBUTTONUP:
            case WM_RBUTTONUP:
            case WM_MBUTTONUP:
            case WM_XBUTTONUP:
            case WM_NCLBUTTONUP:
            case WM_NCRBUTTONUP:
            case WM_NCMBUTTONUP:
                RaiseMouseUp(null);
                break;

            case WM_LBUTTONDOWN:
            case WM_RBUTTONDOWN:
            case WM_MBUTTONDOWN:
            case WM_XBUTTONDOWN:
            case WM_NCLBUTTONDOWN:
            case WM_NCRBUTTONDOWN:
            case WM_NCMBUTTONDOWN:
                RaiseMouseDown(null);
                break;
        }
    }

    private static void OnApplicationDeactivated(object? sender, EventArgs e)
    {
        RaiseMouseUpOnDispatcher(sender);
    }

    private static void OnSessionEnding(object? sender, SessionEndingEventArgs e)
    {
        RaiseMouseUpOnDispatcher(sender);
    }

    private static void OnSessionEnded(object? sender, SessionEndedEventArgs e)
    {
        RaiseMouseUpOnDispatcher(sender);
    }

    private static void RaiseMouseUpOnDispatcher(object? sender)
    {
        Dispatcher? dispatcher = Application.Current?.Dispatcher;

        // Without an Application dispatcher, subscribers run synchronously on the calling thread.
        if(dispatcher == null)
        {
            RaiseMouseUp(sender);
            return;
        }

        // Prefer same thread; otherwise Normal marshal
        // BeginInvoke to avoid re-entrancy problems.
        if(dispatcher.CheckAccess())
        {
            RaiseMouseUp(sender);
        }
        else
        {
            try
            {
                // Queued rather than invoked, so subscribers run later on the UI thread. A failure
                // to queue, for example on a shut-down dispatcher, is ignored.
                _ = dispatcher.BeginInvoke(new Action(() => RaiseMouseUp(sender)), DispatcherPriority.Normal);
            }
            catch
            {
                // Best-effort (mostly used for writing statistics & diag.logs).
            }
        }
    }

    public static event RoutedEventHandler? MouseUp
    {
        add
        {
            lock(_lock)
            {
                EnsureGlobalHooksInstalled();

                if(!_mouseUpClassHandlerRegistered)
                {
                    // Registered once per process, since class handlers cannot be unregistered.
                    // handledEventsToo also counts clicks that controls have already handled.
                    EventManager.RegisterClassHandler(typeof(Window), UIElement.MouseUpEvent, new RoutedEventHandler(OnWpfWindowMouseUp), handledEventsToo: true);

                    _mouseUpClassHandlerRegistered = true;
                }

                _mouseUp += value;
            }
        }

        remove
        {
            lock(_lock)
            {
                _mouseUp -= value;
            }
        }
    }

    private static void OnWpfWindowMouseUp(object sender, RoutedEventArgs e)
    {
        RaiseMouseUp(sender);
    }

    private static void RaiseMouseUp(object? sender)
    {
        // The ?. reads the delegate field once, so a concurrent remove cannot cause a null call.
        // The read itself is not locked.
        _mouseUp?.Invoke(sender, new RoutedEventArgs());
    }

    public static event RoutedEventHandler? MouseDown
    {
        add
        {
            lock(_lock)
            {
                EnsureGlobalHooksInstalled();

                if(!_mouseDownClassHandlerRegistered)
                {
                    EventManager.RegisterClassHandler(typeof(Window), UIElement.MouseDownEvent, new RoutedEventHandler(OnWpfWindowMouseDown), handledEventsToo: true);

                    _mouseDownClassHandlerRegistered = true;
                }

                _mouseDown += value;
            }
        }

        remove
        {
            lock(_lock)
            {
                _mouseDown -= value;
            }
        }
    }

    private static void OnWpfWindowMouseDown(object sender, RoutedEventArgs e)
    {
        RaiseMouseDown(sender);
    }

    private static void RaiseMouseDown(object? sender)
    {
        _mouseDown?.Invoke(sender, new RoutedEventArgs());
    }
}
