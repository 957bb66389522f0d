namespace DentalConfig.Behavior
{
  #region Using Declarations

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;

  using DentalConfig.SolverenDentalApplicationRegisterer;
  using DentalConfig.Utils;

  using DentalGUIHelper;

  using static ConfigBase;

  #endregion

  /// <summary>
  /// Lays a window implementing IModalOverlayWindow over its owner, sized to the owner minus its
  /// resize margin, and drags the other windows along when it moves. When that is not possible the
  /// window is maximized.
  /// </summary>
  public static class ModalOverlayWindowBehavior
  {
    #region Fields

    public static readonly DependencyProperty IsAttachedProperty = DependencyProperty.RegisterAttached("IsAttached",
                                                                                                        typeof(bool),
                                                                                                        typeof(
                                                                                                                 ModalOverlayWindowBehavior
                                                                                                          ),
                                                                                                        new
                                                                                                          PropertyMetadata(
                                                                                                                           false
                                                                                                          ,
                                                                                                                           OnIsAttached));
    public static readonly string IgnoreThisWindowWhenCreatingOverlay = "IgnoreThisWindowWhenCreatingOverlay";

    /// <summary>
    /// Maps each overlay window to its owner chain; the last entry is the window it is sized
    /// against. Entries are removed on Closed, so closed windows are not held here.
    /// </summary>
    private static readonly Dictionary<Window, List<Window>> WindowAncestry = new Dictionary<Window, List<Window>>();

    #endregion

    #region Class Methods

    /// <summary>
    /// Builds the owner chain of modalWindow, or of MainWindow when it has no owner. Returns false
    /// if any visible, laid-out window on that chain lies outside MainWindow.
    /// </summary>
    public static bool AreAllParentWindowsContainedWithinMainWindow(Window modalWindow)
    {
      var rootWindow = modalWindow.Owner ?? Application.Current.MainWindow;
      var Ancestry = new List<Window> { rootWindow };
      while (Ancestry[Ancestry.Count - 1].Owner != null)
      {
        var directParent = Ancestry[Ancestry.Count - 1].Owner;
        // Stops at an owner already listed, so an ownership cycle cannot loop forever.
        if (Ancestry.Contains(directParent)) break;
        Ancestry.Add(directParent);
      }

      foreach (Window win in Application.Current.Windows)
      {
        if (win == Application.Current.MainWindow)
          continue;

        if (win == modalWindow)
          continue;

        if (win.Visibility != Visibility.Visible)
          continue;

        if (!win.IsVisible)
          continue;

        // Windows with NaN size or 1 unit or less across are skipped.
        if (double.IsNaN(win.ActualWidth) || win.ActualWidth <= 1d)
          continue;

        if (double.IsNaN(win.ActualHeight) || win.ActualHeight <= 1d)
          continue;

        if (!win.IsInitialized)
          continue;

        if (!Ancestry.Contains(win)) continue; // Different branch of scene graph
        if (!Contains(Application.Current.MainWindow, win)) return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the last owner of the Ancestry (there can be more than one). The root also must also respect the boundaries defined in Contains(this Window win, Window containedWindow).
    /// There are exeptions from these rules. One is, that a not maximized modal has to be contained in it's owner. Otherwise the modal is maximized in standard manner. There is,
    /// however, one exception: When the non-maximized modal window lies within the boundaries of its owners but some aspect ratios does not fit, then it is maximized on the owner.
    /// </summary>
    private static Window GetOriginalOwnerIfWithinBounds(Window win, ref List<Window> Ancestry)
    {
      // Ancestry collects every window visited, and its last element is always the window
      // returned.
      Ancestry.Add(win);
      if (win.Owner == null)
        return win;

      if (win.Owner.Contains(win))
      {
        var grandOwner = win.Owner.Owner;
        if (grandOwner != null)
        {
          return GetOriginalOwnerIfWithinBounds(grandOwner, ref Ancestry);
        }

        Ancestry.Add(win.Owner);
        return win.Owner;
      }

      return win;
    }

    private static Thickness GetWindowMargin(Window win)
    {
      // Only Windows 10 and Server 2016 get a margin; other versions use zero.
      var osVersion = OSUtil.GetOSVersion;
      if (osVersion != OSNames.Win10 && osVersion != OSNames.WinS2016)
        return new Thickness();

      // A margin from WindowTitleBarHelper takes precedence over the one derived from system
      // parameters.
      var thickness = WindowTitleBarHelper.GetMarginForModalOverlayWindows(win);
      if (thickness != null)
        return thickness.Value;

      // Horizontal margin is twice the resize frame width, vertical once: a 4-unit frame gives
      // 8,4,8,4.
      var horMargin = SystemParameters.ResizeFrameVerticalBorderWidth * 2;
      var vertMargin = SystemParameters.ResizeFrameVerticalBorderWidth;

      // Windows without title bar do not have margin for resize area
      if (win.WindowStyle == WindowStyle.None)
        return new Thickness();

      return new Thickness(horMargin, vertMargin, horMargin, vertMargin);
    }

    /// <summary>
    /// Makes sure all windows behind the modal window are released from memory
    /// </summary>
    private static void ModalOverlayWindow_Closed(object sender, EventArgs e)
    {
      var win = (Window)sender;
      WindowAncestry.Remove(win);

      // Unsubscribing drops the static handlers' hold on the window.
      win.Closed -= ModalOverlayWindow_Closed;
      win.LocationChanged -= ModalOverlayWindow_LocationChanged;
      win.MouseLeftButtonDown -= ModalOverlayWindow_MouseLeftButtonDown;
    }

    /// <summary>
    /// When a modal window moves, the other windows have
    /// to move to compensate.
    /// </summary>
    private static void ModalOverlayWindow_LocationChanged(object sender, EventArgs e)
    {
      var win = (Window)sender;
      if (!WindowAncestry.ContainsKey(win))
        return;

      var owner = WindowAncestry[win].Last();
      var margin = GetWindowMargin(owner);

      var positionDifference =
        new Vector(win.Left - owner.Left, win.Top - owner.Top);

      // Every other window shifts by the drag distance. Example: owner at 100, margin 8, overlay
      // at 108. Dragging the overlay to 128 gives a difference of 28, minus 8 = 20, so the owner
      // moves to 120 and the overlay again sits 8 inside it.
      foreach (Window win2 in Application.Current.Windows)
      {
        if (win2 == win)
          continue;

        win2.Left += positionDifference.X - margin.Left;
        win2.Top += positionDifference.Y - margin.Top;
      }
    }

    private static void ModalOverlayWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove needs the left button down, so only a press starts a drag.
      if (e.ButtonState == MouseButtonState.Pressed)
      {
        var window = (Window)sender;
        window.DragMove();
      }
    }

    /// <summary>
    /// Gets a value indicating whether the window is operating modal.
    /// </summary>
    /// <param name="obj">
    /// The obj.
    /// </param>
    /// <returns>
    /// True if the window is operating modal. False otherwise.
    /// </returns>
    public static bool GetIsAttached(DependencyObject obj)
    {
      return (bool)obj.GetValue(IsAttachedProperty);
    }

    /// <summary>
    /// Turns the modal behavior of a window on or of.
    /// </summary>
    /// <param name="obj">
    /// The window to be bound.
    /// </param>
    /// <param name="value">
    /// If true, the window will operate imitate modal
    /// behavior.
    /// </param>
    public static void SetIsAttached(DependencyObject obj, bool value)
    {
      obj.SetValue(IsAttachedProperty, value);
    }

    /// <summary>
    /// Activates modal behavior.
    /// </summary>
    public static void OnIsAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Any element that is not an IModalOverlayWindow throws, even when the value is set to
      // false.
      if (!(d is IModalOverlayWindow))
        throw new ArgumentException("ModalOverlayWindowBehavior may only be applied to Windows which implement IModalOverlayWindow!");

      if (!(bool)e.NewValue)
        return;

      if (!(d is Window win))
        return;

      if (win.IsInitialized)
      {
        InitializeModalBehavior(win);
      }
      else
      {
        win.SourceInitialized += win_SourceInitialized;
      }
    }

    private static void win_SourceInitialized(object sender, EventArgs e)
    {
      var win = sender as Window;

      if (win != null)
      {
        // Process only first call.
        win.SourceInitialized -= win_SourceInitialized;
        InitializeModalBehavior(win);
      }
    }

    /// <summary>
    /// When the modal window is about to show, its position and
    /// size must be set to be contained by the owner window.
    /// </summary>
    private static void InitializeModalBehavior(Window win)
    {
      // Maximizes instead when the setting is off, there is no owner, the owner is maximized, or
      // the owner chain leaves MainWindow. MaximizeBehavior is attached only when the setting is
      // on.
      if (!ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || win.Owner == null || win.Owner.WindowState == WindowState.Maximized ||
          !AreAllParentWindowsContainedWithinMainWindow(win))
      {
        if (ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
        {
          MaximizeBehavior.Attach(win);
        }

        win.WindowState = WindowState.Maximized;
        return;
      }

      SetSizeAndPosition(win);
      win.ShowInTaskbar = false;

      // These handlers are attached only on the overlay path, and Closed removes all three.
      win.LocationChanged += ModalOverlayWindow_LocationChanged;
      win.MouseLeftButtonDown += ModalOverlayWindow_MouseLeftButtonDown;
      win.Closed += ModalOverlayWindow_Closed;
    }

    private static void SetSizeAndPosition(Window win)
    {
      if (win == null || win.Owner == null)
        return;

      // The chain is computed once per window and reused while it is open.
      if (!WindowAncestry.ContainsKey(win))
      {
        var Ancestry = new List<Window>();
        GetOriginalOwnerIfWithinBounds(win.Owner, ref Ancestry);
        WindowAncestry.Add(win, Ancestry);
      }

      var owner = WindowAncestry[win].Last();
      var margin = GetWindowMargin(owner);

      // Example: an owner of 1000x700 with margin 8,4,8,4 gives 984x692 for the overlay.
      var ownerWidth = owner.Width - margin.Left - margin.Right;
      var ownerHeight = owner.Height - margin.Top - margin.Bottom;

      var ownerSize = new Size(ownerWidth, ownerHeight);

      var modal = (IModalOverlayWindow)win;
      // Maximizes when the owner is maximized, shorter than the minimum message height plus two
      // transparency margins, narrower than the minimum message width, or when the content reports
      // it does not fit.
      if (owner.WindowState == WindowState.Maximized || ownerSize.Height < ApplicationSettings.SolverenMessageBoxMinMessageHeight + 2 *
                                                       ApplicationSettings.SolverenMessageBoxMinTransparencyMargin ||
          ownerSize.Width < ApplicationSettings.SolverenMessageBoxMinMessageWidth || !modal.DoesContentFit(ownerSize))
      {
        MaximizeBehavior.Attach(win);
        win.WindowState = WindowState.Maximized;
        return;
      }

      win.Top = owner.Top + margin.Top;
      win.Left = owner.Left + margin.Left;
      win.Height = ownerSize.Height;
      win.Width = ownerSize.Width;
    }

    /// <summary>
    /// Tests whether a window would fit within another window.
    /// </summary>
    /// <param name="win">The containing window</param>
    /// <param name="containedWindow">The would-be-fitted window</param>
    /// <remarks>
    /// <p>
    /// We test whether:
    /// <list>
    /// <item>
    /// <description>they are on the same screen</description>
    /// </item>
    /// <item>
    /// <description>the borders of the other window exceed ours</description>
    /// </item>
    /// </list>
    /// </p>
    /// <p>
    /// We cannot test whether other windows space out far enough
    /// as you can use Window.Width/Height = Double.NaN (autoscaling)
    /// </p>
    /// </remarks>
    private static bool Contains(this Window win, Window containedWindow)
    {
      var containedMargin = GetWindowMargin(containedWindow);
      var winMargin = GetWindowMargin(win);

      var containedWindowScreen = WPFScreen.GetScreenFrom(containedWindow);
      var winScreen = WPFScreen.GetScreenFrom(win);

      // Windows on different screens never contain each other.
      if (winScreen.DeviceName != containedWindowScreen.DeviceName)
        return false;

      // A maximized window is always fitable on the same display
      if (win.WindowState == WindowState.Maximized)
        return true;

      // Top and left edges may coincide. The bottom and right edges, with margins removed, must
      // lie strictly inside.
      if (containedWindow.Top >= win.Top &&
         containedWindow.Top + containedWindow.Height - containedMargin.Top - containedMargin.Bottom < win.Top + win.Height - winMargin.Top &&
         containedWindow.Left >= win.Left &&
         containedWindow.Left + containedWindow.Width - containedMargin.Left - containedMargin.Right < win.Left + win.Width - winMargin.Top)
        return true;
      return false;
    }

    #endregion
  }
}
