/*
 * Saves a window's normal bounds, maximized state, screen DPI, relative screen position and dock
 * anchor to a per-keyword XML file when it closes, and restores them when its native handle is
 * created. The keyword picks the file name, and the process DPI-awareness mode adds a prefix to
 * it. The file is written in OnClosing through PositionRememberingWindow_SaveToFile. It is read in
 * OnSourceInitialized through PositionRememberingWindow_ReloadFromFile, which rescales the saved
 * size to the target screen's DPI and applies it with native window placement. Both paths lock on
 * the window instance. After placement, a one-shot dispatcher timer forces a redraw, but only once
 * content has rendered at least once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <inheritdoc cref="DockableWindow"/>
    public class PositionRememberingWindow : OptionalCloseButtonWindow
    {
        #region members

        /// <summary>
        /// Created lazily on the first refresh request and reused afterwards; each tick stops it,
        /// so it acts as a one-shot 100 ms delay.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _refreshtimer;

        /// <summary>
        /// Set by OnContentRendered and never cleared. It decides whether a reload still sets a
        /// manual startup location, what the placement calls receive as their last argument, and
        /// whether a redraw may be scheduled.
        /// </summary>
        private bool _PositionRememberingWindowContentRenderedOnce;

        private string m_WindowPositionFile;
        private System.Nullable<bool> m_WindowPositionFileRestoresOriginalSizes;
        /// <summary>
        /// Three-state switch for reloads. Null or false keeps the current size for fixed-size
        /// windows. True always applies the saved size and also copies it into Width and Height
        /// when it is over 50 on an axis. Only an explicit value (true) reaches that copy step.
        /// </summary>
        public System.Nullable<bool> WindowPositionFileRestoresOriginalSizes
        {
            get { return this.m_WindowPositionFileRestoresOriginalSizes; }
            set { this.m_WindowPositionFileRestoresOriginalSizes = value; }
        }

        /// <summary>
        /// Derived types set this to opt in to the horizontal multi-screen correction; the
        /// application setting must also be on for it to run.
        /// </summary>
        protected bool IsCheckAndCorrectPositionIfNecessary;

        /// <summary>
        /// Static and shared by every window in the process: one entry per keyword records that
        /// deletion was already attempted. True means a file existed and was deleted, false means
        /// none was found or deletion failed. Because the entry exists either way, each keyword's
        /// file is deleted at most once per process.
        /// </summary>
        public static Dictionary<string, bool> RecreateWindowPositionForThisKeyword = new Dictionary<string, bool>();

        /// <summary>
        /// Starts from the application's reset setting; a keyword ending in "!" also sets it to
        /// true for this instance.
        /// </summary>
        public bool recreateFileOnStartup = DentalConfig.ConfigBase.ApplicationSettings.ResetWindowPositions;
        #endregion

        #region construction

        public PositionRememberingWindow()
        {
            // Reload on source initialization is on by default; derived windows can switch it off
            // and call PositionRememberingWindow_ReloadFromFile themselves later.
            this.PositionRememberingWindow_AutoReloadOnInitialize = true;
        }

        #endregion

        #region properties

        public string WindowPositionFile
        {
            get
            {
                // A null keyword yields a null path, and the reload, save and initialization code
                // all treat a null path as "do not remember the position".
                string res = this.KeywordWindowPosition;
                if (res == null)
                {
                    return null;
                }

                try
                {
                    // Any failure while querying DPI awareness is swallowed below, so the path
                    // then falls back to the unprefixed name.
                    int? dpiAwarenessOfThisProcessOrNull = DentalConfig.ConfigBase.Windows7OrLaterInterface.GetProcessDPIAwareness();

                    // Null or a level below system-aware adds no prefix. System-aware adds
                    // "dpiAware-". Any higher level adds "dpiAwarePM-". This keeps bounds saved
                    // under different scaling modes apart, e.g. keyword "Editor" in a system-aware
                    // process becomes "windowposition-dpiAware-Editor.xml".
                    if (dpiAwarenessOfThisProcessOrNull != null && dpiAwarenessOfThisProcessOrNull >= (int)NativeMethods.PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE)
                    {
                        if (dpiAwarenessOfThisProcessOrNull == (int)NativeMethods.PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE)
                        {
                            res = "dpiAware-" + res;
                        }
                        else if (dpiAwarenessOfThisProcessOrNull > (int)NativeMethods.PROCESS_DPI_AWARENESS.PROCESS_SYSTEM_DPI_AWARE)
                        {
                            res = "dpiAwarePM-" + res;
                        }
                    }
                }
                catch { }

                // The path is rebuilt on every read from the user settings directory, so changes
                // in DPI awareness or settings take effect on the next access.
                return DentalConfig.ConfigBase.ApplicationSettings.UserSettingsDirectory + "\\" + DentalConfig.ApplicationSettingsProviderBase.UserSettingsStorageDirName + @"\windowSettings\windowposition-" + res + ".xml";
            }
            private set
            {
                this.m_WindowPositionFile = value;
            }
        }

        private string _KeywordWindowPosition;
        public string KeywordWindowPosition
        {
            get
            {
                return this._KeywordWindowPosition;
            }
            // A trailing "!" is stripped before storing, e.g. "Editor!" stores "Editor" and forces
            // recreation. The file deleted is the one for the current DPI-awareness prefix only,
            // because the WindowPositionFile getter reads the keyword that was just stored.
            set
            {
                if (value == null)
                {
                    this._KeywordWindowPosition = null;
                    return;
                }

                this._KeywordWindowPosition = value;

                if (this._KeywordWindowPosition != null)
                {
                    if (this._KeywordWindowPosition.EndsWith("!"))
                    {
                        this._KeywordWindowPosition = this._KeywordWindowPosition.Substring(0, this._KeywordWindowPosition.Length - 1);
                        this.recreateFileOnStartup = true;
                    }

                    if (this.recreateFileOnStartup)
                    {
                        // The dictionary is keyed by the stripped keyword, so "Editor!" and
                        // "Editor" share one entry.
                        if (!RecreateWindowPositionForThisKeyword.ContainsKey(this._KeywordWindowPosition))
                        {
                            RecreateWindowPositionForThisKeyword[this._KeywordWindowPosition] = false;
                            try
                            {
                                // Exceptions during the existence check or the deletion are
                                // swallowed; the entry then stays false, and the file is not
                                // deleted again later in the process.
                                if (System.IO.File.Exists(this.WindowPositionFile))
                                {
                                    System.IO.File.Delete(this.WindowPositionFile);
                                    RecreateWindowPositionForThisKeyword[this._KeywordWindowPosition] = true;
                                }
                            }
                            catch (System.Exception) { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates are truncated toward zero by the int cast, e.g. 10.7 becomes 10.
        /// </summary>
        public void SetWindowPlacement(double left, double top)
        {
            SetWindowPlacement((int)left, (int)top);
        }

        public void SetWindowPlacement(int left, int top)
        {
            // A modal window with an owner is never repositioned or saved by position, matching
            // the same guard in the reload path.
            if (Owner != null && IsModal)
            {
                return;
            }

            // Keeps the current rendered size and moves only the top-left corner. The rectangle is
            // clamped to the screen, and the minimized state of this window or its owner is passed
            // on.
            SetWindowPlacement(this, left, top, (int)ActualWidth, (int)ActualHeight, PositionRememberingWindowMinimized, true);

            this.RefreshAfterWindowPlacement();
        }

        /// <summary>
        /// Fills a native WINDOWPLACEMENT from pixel coordinates and applies it to the window's
        /// handle. The window needs a handle already; before source initialization
        /// WindowInteropHelper yields a zero handle.
        /// </summary>
        public static void SetWindowPlacement(System.Windows.Window w, int left, int top, int width, int height, bool PositionRememberingWindowMinimized, bool clampToScreen)
        {
            WINDOWPLACEMENT pl1 = new WINDOWPLACEMENT();

            // Minimized wins over maximized. Otherwise the window is shown without being
            // activated, so repositioning does not steal focus.
            pl1.showCmd = (PositionRememberingWindowMinimized) ? NativeMethods.ShowWindowCommands.ShowMinimized : (w.WindowState == System.Windows.WindowState.Maximized) ? NativeMethods.ShowWindowCommands.ShowMaximized : NativeMethods.ShowWindowCommands.ShowNoActivate;
            pl1.flags = 0;
            pl1.length = WINDOWPLACEMENT.LengthOfStruct;
            // The normal rectangle is built as left/top plus size, e.g. (100,50) with 800x600
            // gives right 900 and bottom 650. The minimized and maximized positions reuse the same
            // corner.
            pl1.normalPosition = new RECT(left, top, left + width, top + height);
            pl1.minPosition = new POINT(left, top);
            pl1.maxPosition = new POINT(left, top);

            System.IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(w).Handle;
            pl1.SetWindowPlacement(hwnd, clampToScreen, true);
        }

        #endregion


        #region events

        /// <summary>
        /// The native handle exists once SourceInitialized runs, so placement can be applied before
        /// the window is first shown.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // No keyword means no file, so there is nothing to restore.
            if (this.WindowPositionFile == null)
            {
                return;
            }

            if (this.PositionRememberingWindow_AutoReloadOnInitialize)
            {
                PositionRememberingWindow_ReloadFromFile();
            }
        }

        /// <summary>
        /// Reads the saved token, validates it, rescales it to the chosen screen, builds a
        /// WINDOWPLACEMENT, applies it, and then syncs WPF state and the dock anchor. Every failure
        /// is logged as a session event and leaves the window where it was.
        /// </summary>
        public virtual void PositionRememberingWindow_ReloadFromFile()
        {
            if (this.WindowPositionFile == null)
            {
                return;
            }

            // Modal owned windows keep the position WPF gives them; this matches
            // SetWindowPlacement.
            if (this.Owner != null && IsModal)
            {
                return;
            }

            // Shares the instance lock with OnClosing, so a reload and a save of the same window
            // do not overlap.
            lock (this)
            {
                try
                {
                    // http://stackoverflow.com/questions/975511/what-makes-net-4-0-deserialize-stringreader-into-different-data-as-3-5
                    System.Xml.Serialization.XmlSerializer x1 = DentalConfig.ConfigBase.GetXmlSerializer(typeof(DentalConfig.WindowPositionToken));

                    try
                    {
                        if (System.IO.File.Exists(this.WindowPositionFile))
                        {
                            using (System.IO.FileStream sr = new System.IO.FileStream(this.WindowPositionFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                            {
                                // Only before the first render: switching to manual startup stops
                                // WPF from recentering the window over the restored bounds when it
                                // shows it.
                                if (!this._PositionRememberingWindowContentRenderedOnce)
                                {
                                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                                }

                                // The stream is opened with ReadWrite sharing, so a file held open
                                // by another reader or writer can still be read.
                                DentalConfig.WindowPositionToken WindowPositionToken = (DentalConfig.WindowPositionToken)x1.Deserialize(sr);

                                // https://www.pinvoke.net/default.aspx/Structures/WINDOWPLACEMENT.html

                                WINDOWPLACEMENT pl = new WINDOWPLACEMENT();

                                // Rejects NaN and any size of 20 or less (21 passes). The
                                // exception is caught below and logged, so a corrupt or tiny saved
                                // size is ignored instead of applied.
                                if (double.IsNaN(WindowPositionToken.Width) || WindowPositionToken.Width <= PositionRememberingWindowMinWidth)
                                {
                                    throw new Exception("WindowPositionToken Width=" + WindowPositionToken.Width + "<=" + PositionRememberingWindowMinWidth + "=PositionRememberingWindowMinWidth");
                                }
                                if (double.IsNaN(WindowPositionToken.Height) || WindowPositionToken.Height <= PositionRememberingWindowMinHeight)
                                {
                                    throw new Exception("WindowPositionToken Height=" + WindowPositionToken.Height + "<=" + PositionRememberingWindowMinHeight + "=PositionRememberingWindowMinHeight");
                                }

                                // Used only when both relative coordinates were saved. Otherwise
                                // the absolute left/top/width/height from the file are used
                                // unchanged.
                                if (WindowPositionToken.RelativePositionOnScreenX != null && WindowPositionToken.RelativePositionOnScreenY != null)
                                {
                                    // The default target screen is the one that contains the
                                    // centre of the saved rectangle.
                                    var wpfScreen = DentalConfig.Utils.WPFScreen.GetScreenFrom(new System.Windows.Point(WindowPositionToken.Left + WindowPositionToken.Width / 2, WindowPositionToken.Top + WindowPositionToken.Height / 2));
                                    // When the setting is on, every window except the main window
                                    // opens on the main window's screen instead.
                                    if (DentalConfig.ConfigBase.ApplicationSettings.PositionRememberingWindowsOpenOnSameScreenAsMainWindow && System.Windows.Application.Current != null && this != System.Windows.Application.Current.MainWindow)
                                    {
                                        wpfScreen = DentalConfig.Utils.WPFScreen.GetScreenFrom(System.Windows.Application.Current.MainWindow);
                                    }

                                    if (wpfScreen != null)
                                    {
                                        // compatibility of old versions
                                        if (WindowPositionToken.DpiX == null && WindowPositionToken.DpiScaleX != null)
                                        {
                                            // Older tokens only carry DpiScale. A value above 50
                                            // is taken as absolute DPI, otherwise as a factor of
                                            // 96: 1.5 becomes 144, 120 stays 120.
                                            WindowPositionToken.DpiX = (WindowPositionToken.DpiScaleX.Value > 50) ? WindowPositionToken.DpiScaleX.Value : WindowPositionToken.DpiScaleX.Value * 96;
                                        }
                                        if (WindowPositionToken.DpiY == null && WindowPositionToken.DpiScaleY != null)
                                        {
                                            WindowPositionToken.DpiY = (WindowPositionToken.DpiScaleY.Value > 50) ? WindowPositionToken.DpiScaleY.Value : WindowPositionToken.DpiScaleY.Value * 96;
                                        }

                                        // NaN, zero or negative DPI is cleared so the size below
                                        // is used without rescaling, which also avoids dividing by
                                        // zero.
                                        if (double.IsNaN(WindowPositionToken.DpiX ?? 0) || (WindowPositionToken.DpiX ?? 0) <= 0)
                                        {
                                            WindowPositionToken.DpiX = null;
                                        }
                                        if (double.IsNaN(WindowPositionToken.DpiY ?? 0) || (WindowPositionToken.DpiY ?? 0) <= 0)
                                        {
                                            WindowPositionToken.DpiY = null;
                                        }

                                        // Rescales from saved DPI to the target screen's DPI,
                                        // truncating: 800 wide saved at 96 DPI on a 144 DPI screen
                                        // becomes 1200.
                                        int width = (WindowPositionToken.DpiX != null) ? (int)(WindowPositionToken.Width / WindowPositionToken.DpiX.Value * wpfScreen.DpiAbsolute.X) : WindowPositionToken.Width;
                                        int height = (WindowPositionToken.DpiY != null) ? (int)(WindowPositionToken.Height / WindowPositionToken.DpiY.Value * wpfScreen.DpiAbsolute.Y) : WindowPositionToken.Height;

                                        // The top-left corner is recomputed from the normalized
                                        // position inside the target screen's working area using
                                        // the rescaled size. The token is then overwritten so
                                        // everything below works with the adjusted bounds.
                                        var topLeft = DentalConfig.Utils.WPFScreen.TopLeftFromNormalizedPosition(new System.Windows.Point(WindowPositionToken.RelativePositionOnScreenX.GetValueOrDefault(0), WindowPositionToken.RelativePositionOnScreenY.GetValueOrDefault(0)), wpfScreen.WindowsFormsScreen.WorkingArea, width, height, true);
                                        WindowPositionToken.Left = (int)topLeft.X;
                                        WindowPositionToken.Top = (int)topLeft.Y;
                                        WindowPositionToken.Width = width;
                                        WindowPositionToken.Height = height;
                                    }
                                }

                                if (this.WindowPositionFileRestoresOriginalSizes.GetValueOrDefault(false) == false)
                                {
                                    // Tool windows and windows that cannot be resized keep their
                                    // current rendered size. Only their saved corner is reused,
                                    // after an optional horizontal correction.
                                    if (this.WindowStyle == System.Windows.WindowStyle.ToolWindow || this.ResizeMode == System.Windows.ResizeMode.NoResize || this.ResizeMode == System.Windows.ResizeMode.CanMinimize)
                                    {
                                        // für Fenster mit festgelegter Größe setzen wir aktuelle Größe als Normalgröße
                                        if (this.IsCheckAndCorrectPositionIfNecessary && DentalConfig.ConfigBase.ApplicationSettings.CheckAndCorrectPositionOfPositionRememberingWindows)
                                        {
                                            CheckAndCorrectPositionIfNecessary(ref WindowPositionToken);
                                        }
                                        pl.normalPosition = new RECT(WindowPositionToken.Left, WindowPositionToken.Top, WindowPositionToken.Left + (int)this.ActualWidth, WindowPositionToken.Top + (int)this.ActualHeight);
                                    }
                                    else
                                    {
                                        // für Fenster mit variabler Größe setzen wir die abgespeicherte Größe als Normalgröße
                                        pl.normalPosition = new RECT(WindowPositionToken.Left, WindowPositionToken.Top, WindowPositionToken.Left + WindowPositionToken.Width, WindowPositionToken.Top + WindowPositionToken.Height);
                                    }
                                }
                                else
                                {
                                    // An explicit true always applies the saved size, whatever the
                                    // window's style.
                                    pl.normalPosition = new RECT(WindowPositionToken.Left, WindowPositionToken.Top, WindowPositionToken.Left + WindowPositionToken.Width, WindowPositionToken.Top + WindowPositionToken.Height);
                                }

                                // The length field must hold the struct size before native
                                // placement is applied.
                                pl.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));

                                pl.flags = 0;

                                // Combines not-activating with maximize or normal-show through
                                // bitwise OR, so restoring never takes focus.
                                pl.showCmd = NativeMethods.ShowWindowCommands.ShowNoActivate;

                                if (WindowPositionToken.maximized)
                                {
                                    pl.showCmd |= NativeMethods.ShowWindowCommands.Maximize;
                                }
                                else
                                {
                                    pl.showCmd |= NativeMethods.ShowWindowCommands.ShowNormal;
                                }

                                // The handle comes from WindowInteropHelper and is valid here
                                // because this runs from or after source initialization.
                                IntPtr c1 = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                                var w1 = WINDOWPLACEMENT.WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates(c1);
                                // Clamps against screen or workspace coordinates, depending on
                                // what the helper reports for this handle.
                                pl.ClampToScreen(w1);

                                pl.SetWindowPlacement(c1, true, this._PositionRememberingWindowContentRenderedOnce);

                                // do it twice
                                pl.SetWindowPlacement(c1, true, this._PositionRememberingWindowContentRenderedOnce);

                                // Copying into Width and Height keeps WPF's size consistent with
                                // the native placement. Sizes of 50 or less on an axis are left
                                // alone.
                                if (this.WindowPositionFileRestoresOriginalSizes != null)
                                {
                                    if (this.WindowPositionFileRestoresOriginalSizes.GetValueOrDefault(true))
                                    {
                                        int sizeX = System.Math.Abs(pl.normalPosition.Right - pl.normalPosition.Left);
                                        if (sizeX > 50)
                                        {
                                            this.Width = sizeX;
                                        }

                                        int sizeY = System.Math.Abs(pl.normalPosition.Bottom - pl.normalPosition.Top);
                                        if (sizeY > 50)
                                        {
                                            this.Height = sizeY;
                                        }
                                    }
                                }

                                // The WPF state is set after placement so that WindowState matches
                                // the saved state and a later save reads it correctly.
                                if (WindowPositionToken.maximized)
                                {
                                    this.WindowState = System.Windows.WindowState.Maximized;
                                }
                                else
                                {
                                    this.WindowState = System.Windows.WindowState.Normal;
                                }

                                // Dockable windows get their saved anchor back. Any anchor other
                                // than Floating turns docking on and snaps the window to it
                                // without the flag the update call receives as true.
                                if (this is DockableWindow)
                                {
                                    var tmp = this as DockableWindow;
                                    tmp.AnchorPositon = WindowPositionToken.AnchorPosition;
                                    if (WindowPositionToken.AnchorPosition != DentalConfig.AnchorPosition.Floating)
                                    {
                                        tmp.DockingAllowed = true;
                                        tmp.UpdateAnchorFromWindowPosition(false);
                                    }
                                }

                                // The redraw is scheduled only if content has already rendered; on
                                // the first load, before rendering, this does nothing.
                                this.RefreshAfterWindowPlacement();
                            }
                        }
                    }
                    catch (System.IO.FileNotFoundException) { }
                    catch (System.Exception ex)
                    {
                        // Covers parse errors and the size validation exceptions thrown above. A
                        // FileNotFoundException, for a file removed between the existence check
                        // and the open, is silently ignored by the catch just above.
                        System.Diagnostics.Trace.WriteLine("PositionRememberingWindowLoadError:" + ex.ToString() + " FileName:" + this.WindowPositionFile);
                        DentalConfig.ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + ex.Message + " FileName: " + this.WindowPositionFile);
                    }
                }
                catch (System.Exception ex)
                {
                    // Reached when the serializer itself cannot be created.
                    System.Diagnostics.Trace.WriteLine("PositionRememberingWindowLoadError:" + ex.ToString());
                    DentalConfig.ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Occurs if we have more than one screen and the window is located quite near to the outer sides:
        /// moves the window horizontally back into the working area of the leftmost or rightmost screen.
        /// </summary>
        private void CheckAndCorrectPositionIfNecessary(ref DentalConfig.WindowPositionToken wt)
        {
            // Any failure is logged and leaves the token unchanged. When no screens are reported
            // the method returns at once, so the indexing below always has at least one screen.
            try
            {
                if (System.Windows.Forms.Screen.AllScreens.Count() <= 0)
                {
                    return;
                }

                // Sorted by X, then by Y: index 0 is the leftmost screen and the last index the
                // rightmost. Only these two screens are looked at.
                List<System.Windows.Forms.Screen> screens = System.Windows.Forms.Screen.AllScreens.ToList();

                screens.Sort(delegate (System.Windows.Forms.Screen s1, System.Windows.Forms.Screen s2)
                {
                    if (s1.Bounds.X < s2.Bounds.X)
                    {
                        return -1;
                    }

                    if (s1.Bounds.X > s2.Bounds.X)
                    {
                        return +1;
                    }

                    if (s1.Bounds.Y < s2.Bounds.Y)
                    {
                        return -1;
                    }

                    if (s1.Bounds.Y > s2.Bounds.Y)
                    {
                        return +1;
                    }

                    return 0;
                });

                double defaultDpiScale = 1;
                // The main window's device-pixel factor (M11 of TransformToDevice) converts WPF
                // units to pixels. It is 1 when there is no main window or no presentation source.
                System.Windows.PresentationSource ps_mainWindow = (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != null) ? System.Windows.PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) : null;
                if (ps_mainWindow != null)
                {
                    defaultDpiScale = ps_mainWindow.CompositionTarget.TransformToDevice.M11;
                }
                try
                {
                    DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScaling_MainWindow", defaultDpiScale.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                }
                catch { }

                // This window's own factor is only reported in metadata, along with whether it
                // differs from the main window's. The conversion below uses the main window's
                // factor.
                double pixelScalingOfKeywordWindow = defaultDpiScale;
                try
                {
                    System.Windows.PresentationSource ps = System.Windows.PresentationSource.FromVisual(this);
                    if (ps != null)
                    {
                        pixelScalingOfKeywordWindow = ps.CompositionTarget.TransformToDevice.M11;
                        try
                        {
                            DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScaling_" + this.KeywordWindowPosition, pixelScalingOfKeywordWindow.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                        }
                        catch { }

                        if (pixelScalingOfKeywordWindow != defaultDpiScale)
                        {
                            DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + this.KeywordWindowPosition, "DifferentDPIScalingToMainWindow");
                        }
                        else
                        {
                            DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + this.KeywordWindowPosition, "Consistent");
                        }
                    }
                }
                catch { }

                // Example: ActualWidth 400 at factor 1.5 gives 600 pixels.
                int currentWindowWidthInPixels = (int)(ActualWidth * defaultDpiScale);
                // A left edge before the leftmost working area snaps to that area's left.
                // Otherwise a right edge past the rightmost working area is pulled back. For
                // example, with right 3840, left 3500 and width 600, left becomes 3240. Top is
                // never changed.
                if (wt.Left < screens[0].WorkingArea.Left)
                {
                    wt.Left = screens[0].WorkingArea.Left;
                }
                else if (wt.Left + currentWindowWidthInPixels > screens[screens.Count - 1].WorkingArea.Right)
                {
                    wt.Left = screens[screens.Count - 1].WorkingArea.Right - currentWindowWidthInPixels;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + ex.ToString());
                DentalConfig.ErrorReporting.AddSessionEvent("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + ex.Message);
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            // The first render is logged only once per window.
            if (!this._PositionRememberingWindowContentRenderedOnce)
            {
                try
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("ToolWindowRenderForFirstTime(Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
                }
                catch { }
            }

            // From this point on, reloads keep the current startup location and redraw requests
            // are honoured.
            this._PositionRememberingWindowContentRenderedOnce = true;
            base.OnContentRendered(e);
        }

        protected bool PositionRememberingWindowMinimized
        {
            // True if this window or its owner is minimized. This blocks saving, so minimized
            // bounds are never stored, and makes SetWindowPlacement show the window minimized.
            get { return (this.WindowState == System.Windows.WindowState.Minimized) || (this.Owner != null && this.Owner.WindowState == System.Windows.WindowState.Minimized); }
        }

        /// <summary>
        /// Checked only in OnSourceInitialized; set to true by the constructor.
        /// </summary>
        public bool PositionRememberingWindow_AutoReloadOnInitialize { get; set; }

        /// <summary>
        /// True only while the position is being saved and the base Closing handlers run. It is
        /// reset in the finally block even if saving throws.
        /// </summary>
        private bool _IsClosingEventRunning = false;

        public virtual bool IsClosingEventRunning
        {
            get
            {
                return this._IsClosingEventRunning;
            }
        }

        /// <summary>
        /// Saves the position before the base Closing handlers run. That means a handler that
        /// cancels the close still leaves the file updated.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // See the usual circumstances here: CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive (without @) !
            if (CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive(e, true, false))
            {
                // When the helper returns true, closing handling stops here: nothing is saved, the
                // base handlers are not raised from this call, and the running flag is not set.
                return;
            }

            // If pressing the own close button.
            lock (this)
            {
                try
                {
                    this._IsClosingEventRunning = true;
                    this.PositionRememberingWindow_SaveToFile();
                }
                finally
                {
                    // Raised in finally so that subscribers to Closing see the event even if
                    // saving throws.
                    base.OnClosing(e);
                    try
                    {
                        // If pressing the own close button the owner is not selected/focused. So set the focus to the owner
                        if (this.Owner != null)
                        {
                            // Focus goes back to the owner because closing through the window's
                            // own button does not reactivate it. Any failure is swallowed.
                            this.Owner.Focus();
                        }
                    }
                    catch (Exception) { }
                    this._IsClosingEventRunning = false;
                }
            }
        }

        /// <summary>
        /// Returns true only after the token was serialized. It returns false when minimized, when
        /// there is no file name, when the directory cannot be created, when the size is 20 or
        /// less, or on any exception. Each outcome except a failed directory creation and a
        /// too-small size is recorded as a session event.
        /// </summary>
        public virtual bool PositionRememberingWindow_SaveToFile()
        {
            if (this.PositionRememberingWindowMinimized)
            {
                try
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("ToolWindowClosedMinimized(Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
                }
                catch { }
                return false;
            }

            string fileName = this.WindowPositionFile;

            // Blank also covers a null keyword, because the getter then returns null.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("ToolWindowCloseButDidNotSavedPosition(Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
                }
                catch { }
                return false;
            }

            WINDOWPLACEMENT pl1 = new WINDOWPLACEMENT();
            pl1.length = WINDOWPLACEMENT.LengthOfStruct;
            // The normal position is the restored rectangle, so a maximized window still saves its
            // unmaximized bounds.
            WINDOWPLACEMENT.GetWindowPlacement(new System.Windows.Interop.WindowInteropHelper(this).Handle, out pl1);


            try
            {
                // http://stackoverflow.com/questions/975511/what-makes-net-4-0-deserialize-stringreader-into-different-data-as-3-5
                System.Xml.Serialization.XmlSerializer x1 = DentalConfig.ConfigBase.GetXmlSerializer(typeof(DentalConfig.WindowPositionToken));

                // The windowSettings directory is created on demand. If that fails, the method
                // gives up and returns false without logging.
                string directory = System.IO.Path.GetDirectoryName(fileName);
                if (!System.IO.Directory.Exists(directory))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                    catch
                    {
                        return false;
                    }
                }

                // FileMode.Create truncates an existing file, so each save fully replaces the
                // previous token.
                using (System.IO.FileStream fw = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    DentalConfig.WindowPositionToken WindowPositionToken = new DentalConfig.WindowPositionToken();
                    WindowPositionToken.Left = pl1.normalPosition.Left;
                    WindowPositionToken.Top = pl1.normalPosition.Top;
                    // The size is stored as a difference of edges, e.g. left 100 and right 900
                    // give a width of 800.
                    WindowPositionToken.Width = pl1.normalPosition.Right - WindowPositionToken.Left;
                    WindowPositionToken.Height = pl1.normalPosition.Bottom - WindowPositionToken.Top;

                    if (double.IsNaN(WindowPositionToken.Width) || WindowPositionToken.Width <= PositionRememberingWindowMinWidth)
                    {
                        return false;
                    }
                    if (double.IsNaN(WindowPositionToken.Height) || WindowPositionToken.Height <= PositionRememberingWindowMinHeight)
                    {
                        return false;
                    }

                    var wpfScreen = DentalConfig.Utils.WPFScreen.GetScreenFrom(this);
                    if (wpfScreen != null)
                    {
                        WindowPositionToken.DpiScaleX = wpfScreen.DpiAbsolute.X;
                        WindowPositionToken.DpiScaleY = wpfScreen.DpiAbsolute.Y;

                        // Both the legacy DpiScale pair and the DpiX/DpiY pair receive the same
                        // absolute DPI. When no screen is found, both stay unset and a reload
                        // skips rescaling.
                        WindowPositionToken.DpiX = wpfScreen.DpiAbsolute.X;
                        WindowPositionToken.DpiY = wpfScreen.DpiAbsolute.Y;
                    }

                    // The relative position inside the screen lets a reload place the window
                    // proportionally on a screen of a different size.
                    var normalizedPos = DentalConfig.Utils.WPFScreen.WindowRectToNormalizedPositionInScreen(this, true);
                    WindowPositionToken.RelativePositionOnScreenX = normalizedPos.X;
                    WindowPositionToken.RelativePositionOnScreenY = normalizedPos.Y;

                    try
                    {
                        // Treated as maximized if either the native show command or the WPF state
                        // says so.
                        WindowPositionToken.maximized = pl1.showCmd == NativeMethods.ShowWindowCommands.ShowMaximized || this.WindowState == System.Windows.WindowState.Maximized;
                    }
                    catch { }

                    // The anchor is written only while docking is allowed; otherwise the token
                    // keeps its default anchor.
                    if (this is DockableWindow)
                    {
                        var tmp = this as DockableWindow;
                        if (tmp.DockingAllowed)
                        {
                            WindowPositionToken.AnchorPosition = tmp.AnchorPositon;
                        }
                    }

                    x1.Serialize(fw, WindowPositionToken);

                    try
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("ToolWindowCloseAndSavedPosition(Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
                    }
                    catch { }
                    return true;
                }
            }
            catch { }

            // Reached only after an exception inside the try.
            try
            {
                DentalConfig.ErrorReporting.AddSessionEvent("ToolWindowCloseButDidNotSavedPosition(Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
            }
            catch { }
            return false;
        }

        #endregion

        /// <summary>
        /// Saved and loaded sizes must be strictly larger than these values.
        /// </summary>
        public static readonly int PositionRememberingWindowMinWidth = 20;
        public static readonly int PositionRememberingWindowMinHeight = 20;

        private const string m_noFileDefinedExceptionText = "Property WindowPositionFile is not set. Please set it appropriately (e.g. from the constructor of the class that is derived from PositionRememberingWindow)";

        /// <summary>
        /// Returns the cursor position in screen pixels from the native GetCursorPos call.
        /// </summary>
        public static POINT CursorPosOnScreen
        {
            get
            {
                POINT lpPoint = new POINT();
                WINDOWPLACEMENT.GetCursorPos(out lpPoint);
                return lpPoint;
            }
        }

        /// <summary>
        /// Gets the cursor position relativ to the topLeft position of the Window.
        /// </summary>
        public System.Windows.Point CursorPosOnWindow
        {
            get
            {
                // Returns NaN for both coordinates when the window is not connected to a
                // presentation source, because PointFromScreen needs one. Any other failure also
                // returns NaN, and breaks into an attached debugger first.
                try
                {
                    POINT lpPoint = CursorPosOnScreen;

                    if (PresentationSource.FromVisual(this) == null)
                    {
                        return new Point(Double.NaN, Double.NaN);
                    }

                    Point p = this.PointFromScreen(new Point(lpPoint.X, lpPoint.Y));
                    return p;
                }
                catch
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }

                    return new Point(Double.NaN, Double.NaN);
                }
            }
        }

        /// <summary>
        /// Before the first render this does nothing. Afterwards it starts the shared timer, so the
        /// redraw runs about 100 ms after placement instead of during it.
        /// </summary>
        public void RefreshAfterWindowPlacement()
        {
            if (!this._PositionRememberingWindowContentRenderedOnce)
            {
                return;
            }

            try
            {
                // Created only once, so the Tick handler is attached a single time however often a
                // refresh is requested.
                if (this._refreshtimer == null)
                {
                    this._refreshtimer = new System.Windows.Threading.DispatcherTimer();
                    this._refreshtimer.Interval = TimeSpan.FromMilliseconds(100);
                    this._refreshtimer.Tick += new System.EventHandler(this._refreshtimer_Tick);
                }
                this._refreshtimer.Start();
            }
            catch (System.Exception)
            {
            }
        }

        private void _refreshtimer_Tick(object sender, EventArgs e)
        {
            if (this._refreshtimer != null)
            {
                // Stopping first turns the timer into a one-shot for each Start.
                this._refreshtimer.Stop();
            }

            try
            {
                // The content and the window are invalidated in WPF, and then the native window is
                // invalidated and updated as well. Errors in either step are ignored.
                System.Windows.FrameworkElement c = this.Content as System.Windows.FrameworkElement;
                try
                {
                    if (c != null)
                    {
                        c.InvalidateVisual();
                    }

                    this.InvalidateVisual();

                    // https://stackoverflow.com/a/19932892
                    WINDOWPLACEMENT.InvalidateAndUpdateWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                }
                catch (System.Exception)
                {
                }

                // A synchronous Invoke of an empty action at Render priority returns only after
                // the dispatcher has processed queued work of Render priority or higher, so the
                // invalidation above is rendered before the tick ends.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(() =>
                {
                    return;
                }));
            }
            catch (System.Exception)
            {
            }
        }
    }
}
