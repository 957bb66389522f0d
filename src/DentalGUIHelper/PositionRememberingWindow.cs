/*
 * Saves a WPF window's placement to a per-keyword XML file when it closes, and restores it once
 * the window handle exists. KeywordWindowPosition selects the file, and WindowPositionFile builds
 * its path from the user settings directory plus a prefix for the process's DPI awareness.
 * OnClosing calls PositionRememberingWindow_SaveToFile, which turns the Win32 placement into a
 * token through CreateWindowPositionToken and serializes it. OnSourceInitialized calls
 * PositionRememberingWindow_ReloadFromFile, which deserializes the token, rescales its size for
 * the DPI of the target screen, rebuilds the top-left corner from the stored normalized position
 * and applies the result. Placement changes made after the first render trigger a delayed repaint
 * through a timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

#pragma warning disable SYSLIB0012

namespace DentalGUIHelper
{
	/// <summary>
	/// Remembers its position and restores it when is shown again
	/// </summary>
	public class PositionRememberingWindow : DentalConfig.OptionalCloseButtonWindow
	{

		/// <summary>
		/// if you close and restart the application, the window positions will be remembered
		/// if true, the window positions will not be remembered but will be reset
		/// </summary>
		public bool recreateFileOnStartup = DentalConfig.ConfigBase.ApplicationSettings.ResetWindowPositions;
		/// <summary>
		/// Shared by all instances in the process. When a reset is requested, the first window that
		/// sets a keyword adds an entry here, true only if it actually deleted a file. Later
		/// windows with the same keyword then find the entry and keep the file that has been
		/// written since.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, bool> RecreateWindowPositionForThisKeyword = new System.Collections.Generic.Dictionary<string, bool>();

		#region Variables

		/// <summary>
		/// Created lazily by RefreshAfterWindowPlacement and reused afterwards. Each tick stops it,
		/// so every refresh request repaints once.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _refreshtimer;
		/// <summary>
		/// Set by OnContentRendered. Until then RefreshAfterWindowPlacement does nothing, and a
		/// reload switches WindowStartupLocation to Manual so that WPF does not reposition the
		/// window after the restored placement is applied.
		/// </summary>
		private bool _PositionRememberingWindowContentRenderedOnce = false;

		/// <summary>
		/// A saved or loaded width or height that is NaN or at most 20 makes the token invalid.
		/// </summary>
		public static readonly int PositionRememberingWindowMinWidth = 20;

		public static readonly int PositionRememberingWindowMinHeight = 20;

		#endregion

		private string m_WindowPositionFile;
		private bool? m_WindowPositionFileRestoresOriginalSizes;

		/// <summary>
		/// if true, the position is restored from the position file when the window source is initialized
		/// </summary>
		public bool PositionRememberingWindow_AutoReloadOnInitialize { get; set; }

		/// <summary>
		/// Read fresh from the Win32 cursor on every access, in screen pixels.
		/// </summary>
		public static POINT CursorPosOnScreen
		{
			get
			{
				POINT pt = new POINT();
				WINDOWPLACEMENT.GetCursorPos(out pt);
				return (pt);
			}
		}
		/// <summary>
		/// Returns (NaN, NaN) when the window has no presentation source, for example before it is
		/// shown, or when the conversion throws. Callers can test for NaN instead of catching an
		/// exception.
		/// </summary>
		public Point CursorPosOnWindow
		{
			get
			{
				try
				{
					POINT ptMouseOnScreen = CursorPosOnScreen;
					// PointFromScreen needs a presentation source, so that case is checked before
					// the conversion.
					if(PresentationSource.FromVisual(this) == null)
					{
						return new Point(Double.NaN, Double.NaN);
					}
					return (PointFromScreen(new Point(ptMouseOnScreen.X, ptMouseOnScreen.Y)));
				}
				catch
				{
					if(System.Diagnostics.Debugger.IsAttached)
					{
						System.Diagnostics.Debugger.Break();
					}
					return new Point(Double.NaN, Double.NaN);
				}
			}
		}

		/// <summary>
		/// Schedules a repaint 100 ms later. It is skipped before the first render because the
		/// window is still being laid out at that point. Exceptions raised while creating or
		/// starting the timer are swallowed.
		/// </summary>
		public void RefreshAfterWindowPlacement()
		{
			if(!_PositionRememberingWindowContentRenderedOnce)
			{
				return;
			}

			try
			{
				if(_refreshtimer == null)
				{
					_refreshtimer = new System.Windows.Threading.DispatcherTimer();
					_refreshtimer.Interval = TimeSpan.FromMilliseconds(100); // wait a bit and refresh
					_refreshtimer.Tick += _refreshtimer_Tick;
				}
				_refreshtimer.Start();
				return;
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Stops the timer first so that the repaint runs once. It then invalidates the content and
		/// the window and asks Win32 to redraw the handle. Finally it synchronously invokes an
		/// empty delegate at Render priority, which makes the dispatcher process the work queued
		/// ahead of it before returning.
		/// </summary>
		private void _refreshtimer_Tick(object sender, EventArgs e)
		{
			if(_refreshtimer != null)
			{
				_refreshtimer.Stop();
			}

			try
			{
				FrameworkElement frameworkElement = base.Content as FrameworkElement;
				try
				{
					if(frameworkElement != null)
					{
						frameworkElement.InvalidateVisual();
					}

					this.InvalidateVisual();

					WINDOWPLACEMENT.InvalidateAndUpdateWindow(new WindowInteropHelper(this).Handle);
				}
				catch(Exception)
				{
				}

				// establishes at least a minimal context switch
				void delegatemethod()
				{
				}

				System.Threading.ThreadStart ts = new System.Threading.ThreadStart(delegatemethod);
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, ts);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Sets the position of the window
		/// </summary>
		public void SetWindowPlacement(double left, double top)
		{
			// The int casts truncate toward zero, so 10.9 becomes 10.
			this.SetWindowPlacement((int)left, (int)top);
		}

		/// <summary>
		/// Sets the position of the window
		/// </summary>
		public void SetWindowPlacement(int left, int top)
		{
			// An owned modal dialog keeps the position WPF gave it.
			if((base.Owner != null) && this.IsModal)
			{
				// don't mess with position of modality
				return;
			}

			// Only the window is moved: it keeps its current rendered size, and it stays minimized
			// if it is minimized now.
			SetWindowPlacement(this, left, top, (int)this.ActualWidth, (int)this.ActualHeight, PositionRememberingWindowMinimized, true);
			RefreshAfterWindowPlacement();
		}

		/// <summary>
		/// Minimized takes precedence over maximized; otherwise the window is shown without
		/// activation. normalPosition is the rectangle from left/top plus the size, so left 100,
		/// top 50 and 800x600 give (100, 50, 900, 650). The minimized and maximized positions are
		/// both set to that same corner.
		/// </summary>
		public static void SetWindowPlacement(Window w, int left, int top, int width, int height, bool PositionRememberingWindowMinimized, bool clampToScreen)
		{
			WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
			wp.showCmd = PositionRememberingWindowMinimized ? (int)Win32Constants.ShowWindowCommands.SW_SHOWMINIMIZED : (w.WindowState == WindowState.Maximized ? (int)Win32Constants.ShowWindowCommands.SW_SHOWMAXIMIZED : (int)Win32Constants.ShowWindowCommands.SW_SHOWNOACTIVATE);

			wp.flags = 0;
			wp.length = WINDOWPLACEMENT.LengthOfStruct;
			wp.normalPosition = new RECT(left, top, left + width, top + height);
			wp.minPosition = new POINT(left, top);
			wp.maxPosition = new POINT(left, top);

			IntPtr Hwnd_Actual = new WindowInteropHelper(w).Handle;

			wp.SetWindowPlacement(Hwnd_Actual, clampToScreen, true);
		}
		/// <summary>
		/// The session event is logged only on the first render. After that the flag enables
		/// delayed refreshes and stops later reloads from changing WindowStartupLocation.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			const string keywordForToolWindowRenderForFirstTime = "ToolWindowRenderForFirstTime(";
			;
			if(!_PositionRememberingWindowContentRenderedOnce)
			{
				try
				{
					DentalConfig.ErrorReporting.AddSessionEvent(keywordForToolWindowRenderForFirstTime + "Title=" + this.Title + ", Keyword=" + this.KeywordWindowPosition + ")");
				}
				catch
				{
				}
			}
			_PositionRememberingWindowContentRenderedOnce = true;
			base.OnContentRendered(e);
		}

		/// <summary>
		/// Derived classes can clear this flag before the handle is created if they want to restore
		/// the position themselves.
		/// </summary>
		public PositionRememberingWindow()
		{
			this.PositionRememberingWindow_AutoReloadOnInitialize = true;
		}

		public bool? WindowPositionFileRestoresOriginalSizes
		{
			get
			{
				return m_WindowPositionFileRestoresOriginalSizes;
			}
			set
			{
				m_WindowPositionFileRestoresOriginalSizes = value;
			}
		}
		/// <summary>
		/// The path is rebuilt on every read and is null when no keyword is set. A DPI awareness of
		/// 1 adds the prefix "dpiAware-" and a value above 1 adds "dpiAwarePM-". For example,
		/// keyword "Tools" in a per-monitor-aware process maps to
		/// ...\windowSettings\windowposition-dpiAwarePM-Tools.xml, so placements saved under
		/// different awareness modes are kept apart. If the awareness query throws, the keyword is
		/// used unprefixed.
		/// </summary>
		public string WindowPositionFile {
			get
			{
				string keyword = KeywordWindowPosition;
				if(keyword == null)
				{
					return null;
				}

				try
				{
					int? dpiAwareness = DentalConfig.ConfigBase.Windows7OrLaterInterface.GetProcessDPIAwareness();
					if(dpiAwareness.HasValue && dpiAwareness.Value >= 1)
					{
						if(dpiAwareness.Value == 1)
						{
							keyword = "dpiAware-" + keyword;
						}
						else if(dpiAwareness.Value > 1)
						{
							keyword = "dpiAwarePM-" + keyword;
						}
					}
				}
				catch
				{
				}

				return DentalConfig.ConfigBase.ApplicationSettings.UserSettingsDirectory + "\\" + DentalConfig.ApplicationSettingsProviderBase.UserSettingsStorageDirName + "\\windowSettings\\windowposition-" + keyword + ".xml";
			}
			private set
			{
				m_WindowPositionFile = value;
			}
		}

		string _KeywordWindowPosition = null;
		/// <summary>
		/// A trailing "!" is stripped and forces a reset for this window: "Editor!" becomes keyword
		/// "Editor" with recreateFileOnStartup set to true. With reset on, only the first keyword
		/// set in the process deletes the existing file. Deletion errors are swallowed. Set the
		/// keyword before the handle is created, or OnSourceInitialized will find no file to
		/// restore from.
		/// </summary>
		public string KeywordWindowPosition
		{
			get
			{
				return _KeywordWindowPosition;
			}
			set
			{
				if(value == null)
				{
					_KeywordWindowPosition = null;
					return;
				}

				_KeywordWindowPosition = value;

				if(this._KeywordWindowPosition != null)
				{
					if (_KeywordWindowPosition.EndsWith("!"))
					{
						_KeywordWindowPosition = _KeywordWindowPosition.Substring(0, _KeywordWindowPosition.Length - 1);
						this.recreateFileOnStartup = true;
					}

					if (this.recreateFileOnStartup)
					{
						if (!RecreateWindowPositionForThisKeyword.ContainsKey(_KeywordWindowPosition))
						{
							RecreateWindowPositionForThisKeyword[_KeywordWindowPosition] = false;
							try
							{
								// WindowPositionFile already sees the stripped keyword here, so
								// the file deleted is the same one that later loads and saves use.
								if (File.Exists(this.WindowPositionFile))
								{
									File.Delete(this.WindowPositionFile);
									RecreateWindowPositionForThisKeyword[_KeywordWindowPosition] = true;
								}
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes effect only together with the application setting, and only for fixed-size or tool
		/// windows whose sizes are not restored.
		/// </summary>
		protected bool IsCheckAndCorrectPositionIfNecessary;

		/// <summary>
		/// The placement calls need the Win32 handle, which exists from this point on. The base
		/// call runs first.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			if(WindowPositionFile == null)
			{
				return;
			}

			if(PositionRememberingWindow_AutoReloadOnInitialize)
			{
				PositionRememberingWindow_ReloadFromFile();
			}
		}

		/// <summary>
		/// Adjusts only the horizontal position. Screens are sorted left to right, then top to
		/// bottom, and the left edge is clamped between the leftmost screen's working area and the
		/// rightmost one's. For example, with working areas 0..1920 and 1920..3840, an actual width
		/// of 400 at scale 1.5 becomes 600 px, so a Left of 3500 becomes 3240 and a Left of -50
		/// becomes 0. Errors are traced and logged, and the token is left as far as it got.
		/// </summary>
		void CheckAndCorrectPositionIfNecessary(
			ref DentalConfig.WindowPositionToken wt)
		{
			try
			{
				if(System.Windows.Forms.Screen.AllScreens.Count() <= 0)
				{
					return;
				}

				var screens = System.Windows.Forms.Screen.AllScreens.ToList();
				// Ties on X are ordered by Y, so the first and last screens are the leftmost and
				// rightmost.
				screens.Sort((s1, s2) =>
				{
					if(s1.Bounds.X < s2.Bounds.X)
					{
						return -1;
					}
					else if(s1.Bounds.X > s2.Bounds.X)
					{
						return 1;
					}
					else
					{
						if(s1.Bounds.Y < s2.Bounds.Y)
						{
							return -1;
						}
						else if(s1.Bounds.Y > s2.Bounds.Y)
						{
							return 1;
						}
					}

					return 0;
				});

				// Device-pixel scale of the main window. It stays 1.0 when there is no main window
				// or it has no presentation source yet. This factor converts the width used for
				// clamping.
				double _DefaultIsZoomingFactor = 1.0;
				PresentationSource psMainWindow = null;
				if(Application.Current != null && Application.Current.MainWindow != null)
				{
					psMainWindow = PresentationSource.FromVisual(Application.Current.MainWindow);
				}
				if(psMainWindow != null)
				{
					_DefaultIsZoomingFactor = psMainWindow.CompositionTarget.TransformToDevice.M11;
				}
				try
				{
					DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScaling_MainWindow", _DefaultIsZoomingFactor.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
				}
				catch
				{
				}


				// This window's own scale is only reported as metadata and compared with the main
				// window's; the clamping does not use it.
				double _DefaultIsZoomingFactorKeywordOverride = _DefaultIsZoomingFactor;
				try
				{
					PresentationSource ps = PresentationSource.FromVisual(this);
					if(ps != null)
					{
						_DefaultIsZoomingFactorKeywordOverride = ps.CompositionTarget.TransformToDevice.M11;
						try
						{
							DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScaling_" + KeywordWindowPosition, _DefaultIsZoomingFactorKeywordOverride.ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
						}
						catch
						{
						}
						if(_DefaultIsZoomingFactorKeywordOverride != _DefaultIsZoomingFactor)
						{
							DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + KeywordWindowPosition, "DifferentDPIScalingToMainWindow");
						}
						else
						{
							DentalConfig.ErrorReporting.AddMetaData("PRWWpfPixelScalingConsistent_" + KeywordWindowPosition, "Consistent");
						}
					}
				}
				catch
				{
				}

				int widthActual = (int)(this.ActualWidth * _DefaultIsZoomingFactor);
				if(wt.Left < screens[0].WorkingArea.Left)
				{
					wt.Left = screens[0].WorkingArea.Left;
				}
				else if(wt.Left + widthActual > screens[screens.Count - 1].WorkingArea.Right)
				{
					wt.Left = screens[screens.Count - 1].WorkingArea.Right - widthActual;
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + e);
				DentalConfig.ErrorReporting.AddSessionEvent ("PositionRememberingWindowCheckAndCorrectPositionIfNecessaryError:" + e.Message);
			}
		}
		/// <summary>
		/// Also treated as minimized when the owner is minimized. Saving is then skipped, and
		/// SetWindowPlacement sends the minimized command.
		/// </summary>
		protected bool PositionRememberingWindowMinimized
		{
			get
			{
				if(this.WindowState == WindowState.Minimized)
				{
					return (true);
				}

				if(this.Owner != null)
				{
					if(this.Owner.WindowState == WindowState.Minimized)
						return (true);
				}

				return (false);
			}
		}

		const string m_noFileDefinedExceptionText = "Property WindowPositionFile is not set. Please set it appropriately (e.g. from the constructor of the class that is derived from PositionRememberingWindow)";

		bool _IsClosingEventRunning = false;
		/// <summary>
		/// true, while closing event is running (and we have taken control over it; or have not released control over it yet)
		/// </summary>
		public virtual bool IsClosingEventRunning { get { return _IsClosingEventRunning; } }

		/// <summary>
		/// set to false to allow closing
		/// for situations when we wait for something to do, e.g. wait for 3rd Party DLL helper processes to terminate
		/// </summary>
		public bool OnClosing_Check_CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive = true;
		/// <summary>
		/// If the inherited redraw-events check handles the close, the method returns without
		/// saving. Otherwise the position is saved before base.OnClosing runs, so it is kept even
		/// if a Closing handler cancels the close. The finally block guarantees that base.OnClosing
		/// runs, the owner regains focus and the running flag is cleared, even when saving throws.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if(this.OnClosing_Check_CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive && this.CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive(e, true, false))
			{
				return;
			}

			lock(this)
			{
				try
				{
					_IsClosingEventRunning = true;
					PositionRememberingWindow_SaveToFile();
				}
				finally
				{
					base.OnClosing(e);
					try
					{
						if(this.Owner != null)
							this.Owner.Focus();
					}
					catch(Exception)
					{
					}

					_IsClosingEventRunning = false;
				}
			}
		}

		/// <summary>
		/// Returns true only after the file has been written. A minimized window, an empty path, a
		/// token that is too small or any exception logs a session event and returns false. A
		/// directory that cannot be created returns false without logging. FileMode.Create
		/// overwrites an existing file.
		/// </summary>
		public virtual bool PositionRememberingWindow_SaveToFile()
		{
			const string keywordForToolWindowClosedMinimized = "ToolWindowClosedMinimized(";
			const string keywordToolWindowCloseButDidNotSavedPosition = "ToolWindowCloseButDidNotSavedPosition(";
			;
			const string keywordToolWindowCloseAndSavedPosition = "ToolWindowCloseAndSavedPosition(";

			if(PositionRememberingWindowMinimized)
			{
				try
				{
					DentalConfig.ErrorReporting.AddSessionEvent(keywordForToolWindowClosedMinimized + "Title=" + Title + ", " + "Keyword=" + this.KeywordWindowPosition + ")");
				}
				catch
				{
				}
				return (false);
			}

			string storageFile = this.WindowPositionFile;

			if(string.IsNullOrWhiteSpace(storageFile))
			{
				try
				{
					DentalConfig.ErrorReporting.AddSessionEvent(keywordToolWindowCloseButDidNotSavedPosition + "Title=" + Title + ", " + "Keyword=" + this.KeywordWindowPosition + ")");
				}
				catch
				{
				}
				return (false);
			}

			try
			{
				DentalConfig.WindowPositionToken? token = CreateWindowPositionToken();
				if(!token.HasValue)
				{
					try
					{
						DentalConfig.ErrorReporting.AddSessionEvent(keywordToolWindowCloseButDidNotSavedPosition + "Title=" + Title + ", " + "Keyword=" + this.KeywordWindowPosition + ")");
					}
					catch
					{
					}
					return (false);
				}

				DentalConfig.WindowPositionToken wt = token.Value;

				var x = DentalConfig.ConfigBase.GetXmlSerializer(typeof(DentalConfig.WindowPositionToken));

				string storageDirectory = Path.GetDirectoryName(storageFile);
				if(!Directory.Exists(storageDirectory))
				{
					try
					{
						Directory.CreateDirectory(storageDirectory);
					}
					catch
					{
						return (false);
					}
				}

				using (FileStream writer = new FileStream(storageFile, FileMode.Create))
				{
					x.Serialize(writer, wt);
					try
					{
						DentalConfig.ErrorReporting.AddSessionEvent(keywordToolWindowCloseAndSavedPosition + "Title=" + Title + ", " + "Keyword=" + this.KeywordWindowPosition + ")");
					}
					catch
					{
					}
					return (true);
				}
			}
			catch { }

			try
			{
				DentalConfig.ErrorReporting.AddSessionEvent(keywordToolWindowCloseButDidNotSavedPosition + "Title=" + Title + ", " + "Keyword=" + this.KeywordWindowPosition + ")");
			}
			catch
			{
			}


			return (false);
		}

		/// <summary>
		/// Reads the Win32 normal (restored) rectangle, so a maximized window saves its restored
		/// size together with the maximized flag. Returns null when the width or height is at most
		/// 20. DpiScaleX/Y receive the absolute DPI as well, which the loader's "above 50" test
		/// treats as absolute.
		/// </summary>
		private DentalConfig.WindowPositionToken? CreateWindowPositionToken()
		{
			WINDOWPLACEMENT wp = new WINDOWPLACEMENT();

			wp.length = WINDOWPLACEMENT.LengthOfStruct;
			WINDOWPLACEMENT.GetWindowPlacement(new WindowInteropHelper(this).Handle, out wp);

			DentalConfig.WindowPositionToken wt = new DentalConfig.WindowPositionToken();
			wt.Left = wp.normalPosition.Left;
			wt.Top = wp.normalPosition.Top;
			wt.Width = wp.normalPosition.Right - wt.Left;
			wt.Height = wp.normalPosition.Bottom - wt.Top;

			if(double.IsNaN(wt.Width) || wt.Width <= PositionRememberingWindowMinWidth || double.IsNaN(wt.Height) || wt.Height <= PositionRememberingWindowMinHeight)
			{
				return null;
			}

			if (DentalConfig.Utils.WPFScreen.GetScreenFrom(this) is DentalConfig.Utils.WPFScreen s)
			{
				wt.DpiScaleX = s.DpiAbsolute.X;
				wt.DpiScaleY = s.DpiAbsolute.Y;
				wt.DpiX = s.DpiAbsolute.X;
				wt.DpiY = s.DpiAbsolute.Y;
			}

			Point p = DentalConfig.Utils.WPFScreen.WindowRectToNormalizedPositionInScreen(this, true);
			wt.RelativePositionOnScreenX = p.X;
			wt.RelativePositionOnScreenY = p.Y;

			try
			{
				wt.maximized = wp.showCmd == (int)Win32Constants.ShowWindowCommands.SW_SHOWMAXIMIZED || this.WindowState == WindowState.Maximized;
			}
			catch
			{
			}

			// The anchor is stored only while docking is allowed; otherwise the token keeps its
			// default anchor.
			if(this is DockableWindow dw)
            {
				if(dw.DockingAllowed)
                {
					wt.AnchorPosition = dw.AnchorPositon;
				}
			}

			return wt;
		}

		/// <summary>
		/// The lock serializes reloads with saves on this window. Before the first render the
		/// startup location is made Manual so that WPF keeps the restored position. A token that is
		/// too small throws and is logged like any other load error. Owned modal dialogs and
		/// windows without a file are skipped.
		/// </summary>
		public virtual void PositionRememberingWindow_ReloadFromFile()
		{
			if(WindowPositionFile == null)
			{
				return;
			}

			if((base.Owner != null) && this.IsModal)
			{
				// this is a modal dialog. don't mess with its position
				return;
			}

			lock (this) {
				try
				{
					System.Xml.Serialization.XmlSerializer x = DentalConfig.ConfigBase.GetXmlSerializer(typeof(DentalConfig.WindowPositionToken));
					try
					{
						if(File.Exists(this.WindowPositionFile))
						{
							using (FileStream reader = new FileStream(this.WindowPositionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							{
								if (!this._PositionRememberingWindowContentRenderedOnce)
								{
									this.WindowStartupLocation = WindowStartupLocation.Manual;
								}

								DentalConfig.WindowPositionToken wt = (DentalConfig.WindowPositionToken)x.Deserialize(reader);
								WINDOWPLACEMENT wp = new WINDOWPLACEMENT();

								if ((double.IsNaN(wt.Width) || wt.Width <= PositionRememberingWindowMinWidth)) { throw new Exception($"WindowPositionToken Width={wt.Width}<={PositionRememberingWindowMinWidth}=PositionRememberingWindowMinWidth"); }
								if ((double.IsNaN(wt.Height) || wt.Height <= PositionRememberingWindowMinHeight)) { throw new Exception($"WindowPositionToken Height={wt.Height}<={PositionRememberingWindowMinHeight}=PositionRememberingWindowMinHeight"); }

								if (wt.RelativePositionOnScreenX != null && wt.RelativePositionOnScreenY != null)
								{
									// The screen containing the saved window's centre becomes the
									// target, unless the setting sends non-main windows to the
									// main window's screen.
									Point topLeftCenter = new Point(wt.Left + wt.Width / 2, wt.Top + wt.Height / 2);

									var s = DentalConfig.Utils.WPFScreen.GetScreenFrom(topLeftCenter);
									if(DentalConfig.ConfigBase.ApplicationSettings.PositionRememberingWindowsOpenOnSameScreenAsMainWindow)
									{ 
										if (Application.Current != null && this != Application.Current.MainWindow)
                                        {
											s = DentalConfig.Utils.WPFScreen.GetScreenFrom(Application.Current.MainWindow);
										}
                                    }

									if (s != null)
									{
										// Older tokens may hold a scale factor instead of a DPI.
										// Values above 50 are taken as absolute DPI and smaller
										// ones are multiplied by 96, so 1.25 gives 120 while 144
										// stays 144.
										if (wt.DpiX == null && wt.DpiScaleX != null)
										{
											wt.DpiX = wt.DpiScaleX.Value > 50.0 ? wt.DpiScaleX.Value : wt.DpiScaleX.Value * (96);
										}
										if (wt.DpiY == null && wt.DpiScaleY != null)
										{
											wt.DpiY = wt.DpiScaleY.Value > 50.0 ? wt.DpiScaleY.Value : wt.DpiScaleY.Value * (96);
										}

										// A DPI that is NaN or not positive is dropped, and the
										// saved size is then used unscaled.
										if (double.IsNaN(wt.DpiX ?? 0) || (wt.DpiX ?? 0) <= 0)
										{
											wt.DpiX = null;
										}
										if (double.IsNaN(wt.DpiY ?? 0) || (wt.DpiY ?? 0) <= 0)
										{
											wt.DpiY = null;
										}

										// Scales the size by target DPI over saved DPI: 800 px
										// saved at 96 DPI and restored on a 144 DPI screen gives
										// 1200.
										int width_new = wt.DpiX == null ? wt.Width : (int)(wt.Width / (wt.DpiX.Value) * s.DpiAbsolute.X);
										int height_new = wt.DpiY == null ? wt.Height : (int)(wt.Height / (wt.DpiY.Value) * s.DpiAbsolute.Y);

										// The top-left corner is rebuilt from the normalized
										// position inside the target screen's working area, using
										// the rescaled size, so the window lands on that screen
										// even if its absolute coordinates have changed.
										Point topLeft_new = DentalConfig.Utils.WPFScreen.TopLeftFromNormalizedPosition(new Point(wt.RelativePositionOnScreenX ?? 0, wt.RelativePositionOnScreenY ?? 0), s.WindowsFormsScreen.WorkingArea, width_new, height_new, true);

										wt.Left = (int)topLeft_new.X;
										wt.Top = (int)topLeft_new.Y;
										wt.Width = width_new;
										wt.Height = height_new;
									}
								}

								// Tool windows and windows that cannot be resized keep their
								// current rendered size and only take the saved position, unless
								// WindowPositionFileRestoresOriginalSizes is true.
								if ((this.WindowPositionFileRestoresOriginalSizes != true) && (
									this.WindowStyle == WindowStyle.ToolWindow || this.ResizeMode == ResizeMode.NoResize || this.ResizeMode == ResizeMode.CanMinimize
									))
								{
										// there was an issue where some tools kind of have been moved off the screen, probably due to partial screenruns or resolutions changes
									if (IsCheckAndCorrectPositionIfNecessary)
									{
										if(DentalConfig.ConfigBase.ApplicationSettings.CheckAndCorrectPositionOfPositionRememberingWindows)
										{
											CheckAndCorrectPositionIfNecessary(ref wt);
										}
									}
									wp.normalPosition = new RECT(wt.Left, wt.Top, wt.Left + (int)this.ActualWidth, wt.Top + (int)this.ActualHeight);
								}
								else
								{
									wp.normalPosition = new RECT(wt.Left, wt.Top, wt.Left + wt.Width, wt.Top + wt.Height);
								}

								wp.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));
								wp.flags = 0;
								wp.showCmd = (int)Win32Constants.ShowWindowCommands.SW_SHOWNOACTIVATE;
								if (wt.maximized)
								{
									wp.showCmd |= (int)Win32Constants.ShowWindowCommands.SW_SHOWMAXIMIZED;
								}
								else
								{
									wp.showCmd |= (int)Win32Constants.ShowWindowCommands.SW_SHOWNORMAL;
								}

								IntPtr Hwnd_Actual = new WindowInteropHelper(this).Handle;
								// Clamps in whichever coordinate space this window's placement
								// uses, workspace or screen.
								bool WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates = WINDOWPLACEMENT.WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates(Hwnd_Actual);
								wp.ClampToScreen(WindowPlacementActsInWorkspaceCoordinatesInsteadOfScreenCoordinates);

								wp.SetWindowPlacement(Hwnd_Actual, true, this._PositionRememberingWindowContentRenderedOnce);

								wp.SetWindowPlacement(Hwnd_Actual, true, this._PositionRememberingWindowContentRenderedOnce);

								// Only an explicit true also copies the applied rectangle into the
								// WPF Width and Height. Sides of 50 or less are ignored.
								if (WindowPositionFileRestoresOriginalSizes != null)
								{
									if (WindowPositionFileRestoresOriginalSizes.GetValueOrDefault(true))
									{
										int w = System.Math.Abs(wp.normalPosition.Right - wp.normalPosition.Left);
										if (w > 50)
										{
											this.Width = w;
										}
										int h = System.Math.Abs(wp.normalPosition.Bottom - wp.normalPosition.Top);
										if (h > 50)
										{
											this.Height = h;
										}
									}
								}

								// The WPF state is set explicitly so that it matches the restored
								// placement.
								if (wt.maximized)
								{
									this.WindowState = WindowState.Maximized;
								}
								else
								{
									this.WindowState = WindowState.Normal;
								}

								// The saved anchor is always copied back, and any anchor other
								// than None turns docking on and re-aligns the window to it.
								if (this is DockableWindow dw)
								{
									dw.AnchorPositon = wt.AnchorPosition;
									if(wt.AnchorPosition != DentalConfig.AnchorPositon.None)
									{
										dw.DockingAllowed = true;
										dw.UpdateAnchorFromWindowPosition(false);
									}
								}
								RefreshAfterWindowPlacement();
							}
						}

					}
					catch(FileNotFoundException)
					{
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("PositionRememberingWindowLoadError:" + ex + " FileName:" + this.WindowPositionFile);
						DentalConfig.ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + ex.Message + " FileName: " + this.WindowPositionFile);
					}
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine("PositionRememberingWindowLoadError:" + e);
					DentalConfig.ErrorReporting.AddSessionEvent("PositionRememberingWindowLoadError:" + e.Message);
				}
			}
		}
	}
}
#pragma warning restore SYSLIB0012
