/*
 * Base window that adds modality tracking, startup placement, idle-monitor notifications and UI
 * Automation naming. It follows the main window: when that is minimized, a window with some other
 * owner saves its visibility and hides, then restores it when the main window leaves the minimized
 * state. Show and ShowDialog apply an optional fixed start point, raise the static OnNewWindowShow
 * event and record whether the window is modal. For windows shown any other way, modality is read
 * by reflection once the native window exists. A message hook is attached only when the
 * keep-hidden or disable-close flags ask for it.
 */
using DentalConfig.ApplicationMonitoring;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace DentalConfig
{
	public partial class OptionalCloseButtonWindow : Window, System.Windows.Forms.IWin32Window
	{
		Visibility m_previousVisibility;
		bool m_previousVisibilitySaved = false;
		/// <summary>
		/// Null until OnClosed starts, false while it runs, and true afterwards.
		/// CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive checks it.
		/// </summary>
		protected bool? m_ClosedEventDone = null;

		/// <summary>
		/// Null until Show or ShowDialog runs; in that case OnSourceInitialized fills it by
		/// reflection.
		/// </summary>
		private bool? _IsModal = null;
		
		/// <summary>
		/// When set, Show and ShowDialog place the window's top-left here with a manual startup
		/// location.
		/// </summary>
		public Point? StartupLocationOrNullForDefault = null;
		private bool _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;
		bool m_DisableCloseButtonUsedOnce = false;
		bool m_DisableCloseButton = false;

		bool m_ShowWindowCalled = false;

		bool m_HookAdded = false;


		#region Windows API
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

		private const uint MF_BYCOMMAND = 0x00000000;
		private const uint MF_ENABLED = 0x00000000;
		private const uint MF_GRAYED = 0x00000001;

		private const uint SC_CLOSE = 0xF060;
		private const int WM_SHOWWINDOW = 0x00000018;
		private const int WM_CLOSE = 0x0010;
		#endregion

		public OptionalCloseButtonWindow()
			: base()
		{
			DpiChanged += OptionalCloseButtonWindow_DpiChanged;

			Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
			// The main window is looked up once, at construction. A window created before any main
			// window exists never follows minimize and restore.
			var mw = Application.Current.MainWindow;
			if (mw != null)
				mw.StateChanged += MainWindow_StateChanged;

			if (DentalConfig.ConfigBase.ApplicationSettings.AutoStyleTextBlock)
			{
				this.SetResourceReference(Window.ForegroundProperty, "BlackBrush");
			}
		}



		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			var mw = Application.Current.MainWindow;
			if (Owner != null && mw != null)
			{
				// Windows owned by the main window are skipped, since Win32 owned windows already
				// hide and reappear with their owner.
				if (Owner != mw)
				{
					if (mw.WindowState == WindowState.Minimized)
					{
						DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserIdleNow();
						m_previousVisibility = Visibility;
						m_previousVisibilitySaved = true;
						// This assignment goes through the Visibility override below, so hiding
						// leaves the keep-hidden flag alone. Restoring Visible later clears it.
						this.Visibility = Visibility.Hidden;
					}
					else
					{
						if (m_previousVisibilitySaved)
						{
							this.Visibility = m_previousVisibility;
							m_previousVisibilitySaved = false;
						}
						DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
					}
				}
			}
		}




		public bool? ClosedEventDone
		{
			get { return m_ClosedEventDone; }
		}
		protected override void OnClosed(EventArgs e)
		{
			// The finally block sets true even if unsubscribing or base.OnClosed throws, so a
			// close in progress can be told apart from a finished one.
			m_ClosedEventDone = false;
			try
			{
				// SystemEvents is static and keeps this window reachable until its handler is
				// removed. This removes the subscriptions made in the constructor.
				Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
				var mw = Application.Current.MainWindow;
				if (mw != null)
					mw.StateChanged -= MainWindow_StateChanged;

				base.OnClosed(e);
			}
			finally
			{
				m_ClosedEventDone = true;
			}
		}

		void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("SystemEvents_DisplaySettingsChanged");
		}

		void OptionalCloseButtonWindow_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			SolverenSystemHelper.OnDpiChanged(this, e.NewDpi);
		}

		protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
		{
			SolverenSystemHelper.OnDpiChanged(this, newDpi);
			base.OnDpiChanged(oldDpi, newDpi);
		}


		public bool IsModal
		{
			// False until set, and also false when the reflection check returned null.
			get { return _IsModal.GetValueOrDefault(false); }
		}

		/// <summary>
		/// Hides Window.ShowDialog and does not return its bool? result. A fixed start point takes
		/// priority over centring on the owner; with neither, WPF's default placement is kept.
		/// </summary>
		public void ShowDialog()
		{
			_IsModal = true;
			if (StartupLocationOrNullForDefault.HasValue)
			{
				this.WindowStartupLocation = WindowStartupLocation.Manual;
				this.Left = StartupLocationOrNullForDefault.Value.X;
				this.Top = StartupLocationOrNullForDefault.Value.Y;
			}
			else if (this.Owner != null)
			{
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				// After loading, the handler moves the dialog so that its top-left is never above
				// or left of the owner's.
				Loaded += DialogCenterOwnerOptionalCloseButtonWindow_Loaded;
			}
			if (OnNewWindowShow != null)
				OnNewWindowShow(this, new EventArgs());

			ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();

			base.ShowDialog();
		}

		/// <summary>
		/// Re-enables closing first. For modal windows it sets DialogResult from the argument; a
		/// non-bool argument makes the cast throw, which is swallowed. Either way Close is then
		/// called.
		/// </summary>
		public virtual void CloseFromOutsideCodeBehind(object useThisResult)
		{
			if (this.DisableCloseButton)
				this.DisableCloseButton = false;
			if (_IsModal.GetValueOrDefault(false))
			{
				if (useThisResult == null)
					this.DialogResult = null;
				else
				{
					try
					{
						this.DialogResult = (bool?)useThisResult;
					}
					catch
					{
					}
				}
			}
			this.Close();
		}
		void DialogCenterOwnerOptionalCloseButtonWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Window winOwner = this.Owner;
			if (winOwner != null)
			{
				if (WindowState == WindowState.Minimized)
				{
					ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
				}
				else if (WindowState == WindowState.Maximized)
				{
					DentalConfig.Utils.WPFScreen.SetWindowScreen(this, winOwner);
					ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
				}
				else
				{
					// Example: owner at (100,100) and dialog at (80,120) gives (100,120); dialog
					// at (120,130) is left in place.
					System.Windows.Point posOwner = ExtensionMethods.WindowExtensions.ActualLeftTop(winOwner);
					System.Windows.Point pos = ExtensionMethods.WindowExtensions.ActualLeftTop(this);
					bool change = false;
					if (pos.Y < posOwner.Y)
					{
						Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing top");
						pos.Y = posOwner.Y;
						change = true;
					}
					if (pos.X < posOwner.X)
					{
						Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing left");
						pos.X = posOwner.X;
						change = true;
					}
					if (change)
						ExtensionMethods.WindowExtensions.SetActualLeftTop(this, pos.X, pos.Y, true, winOwner);
					ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
				}
			}
		}


		public static event System.EventHandler OnNewWindowInitialized;

		public static event System.EventHandler OnNewWindowShow;

		/// <summary>
		/// Setting true attaches the hook right away if the native window exists; otherwise
		/// OnSourceInitialized attaches it later. Setting false does not detach it.
		/// </summary>
		public bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored
		{
			get { return _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored; }
			set {
				_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = value;
				if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
					AddHookIfRequired();
				}
		}

		/// <summary>
		/// Hides Window.Hide; it records the keep-hidden flag, then hides the window.
		/// </summary>
		new public void Hide()
		{
			this.Hide(false);
		}
		new public void Hide(bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
		{
			// Unlike the property setter, this stores the flag without calling AddHookIfRequired.
			_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored;
			base.Hide();
		}

		/// <summary>
		/// Only code holding this type sees this setter. Code using a Window reference or a binding
		/// sets the base property and leaves the flag as it is.
		/// </summary>
		new public Visibility Visibility
		{
			get { return base.Visibility; }
			set
			{

				// Making the window Visible clears the keep-hidden request; Hidden and Collapsed
				// leave it set.
				if (value == Visibility.Visible)
					_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;

				base.Visibility = value;
			}
		}

		/// <summary>
		/// Unlike ShowDialog, this sets up no owner centring.
		/// </summary>
		new public void Show()
		{
			if (StartupLocationOrNullForDefault.HasValue)
			{
				this.WindowStartupLocation = WindowStartupLocation.Manual;
				this.Left = StartupLocationOrNullForDefault.Value.X;
				this.Top = StartupLocationOrNullForDefault.Value.Y;
			}
			_IsModal = false;
			if (OnNewWindowShow != null)
				OnNewWindowShow(this, new EventArgs());

			base.Show();
		}

		public bool DisableCloseButton
		{
			get { return m_DisableCloseButton; }
			// Only records the value. The hook for it is attached only by a later
			// AddHookIfRequired call, such as the one in OnSourceInitialized.
			set
			{
				m_DisableCloseButtonUsedOnce = true;
				m_DisableCloseButton = value;
			}
		}


		void AddHookIfRequired()
		{
			// If there is no HwndSource yet, m_HookAdded stays false so a later call can try
			// again. Exceptions are ignored.
			if (!m_HookAdded)
			{
				if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored || m_DisableCloseButton)
				{
					try
					{
						HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
						if (source != null)
						{
							source.AddHook(HwndSourceHook);
							m_HookAdded = true;
						}
					}
					catch (Exception)
					{
						//do not crash, just ignore if this fails 
					}
				}
			}
		}


		void RemoveHookIfNotRequiredAnyMore()
		{
			// The hook is detached only when neither flag still needs it.
			if (m_HookAdded &&
				!_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored &&
				m_DisableCloseButton == false
				)
			{
				try
				{
					HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
					if (source != null)
					{
						m_HookAdded = false;
						source.RemoveHook(HwndSourceHook);
					}
				}
				catch (Exception)
				{
					//do not crash, just ignore if this fails 
				}
			}
		}





		public static bool? IsModalCheckByReflection(Window window)
		{
			object o;
			try
			{
				// Reads Window's private _showingAsDialog field. A missing field makes GetValue
				// throw, which ends in the catch and returns null.
				o = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
				if (o==null)
					return null;
				return (bool)o;
			}
			catch
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();
			}
			return null;
		}
		protected virtual string SetAutomationNameToDefault_DefaultKeyword
		{
			// Example: type AboutWindow titled "Main.Config" gives
			// "WelnodorWindowOfType_AboutWindow_Title_Main.Config".
			get { return  "WelnodorWindowOfType_"+this.GetType().Name + "_Title_"+this.Title; }
		}
		/// <summary>
		/// sets a default automation name if none is set and returns the resulting name
		/// </summary>
		public virtual string SetAutomationNameToDefault(bool forceOverwriteExisting = false)
		{
			try
			{
				string value = System.Windows.Automation.AutomationProperties.GetName(this);//prevent crashes  
				if (string.IsNullOrWhiteSpace(value) || forceOverwriteExisting)
				{
					//Automation/Appium gets crashd by missing name, result: Error: Cannot connect to Appium server URL - Missing Element exception
					if (string.IsNullOrWhiteSpace(this.Name)==false)
					{
						value = this.Name;
					}
					else
					{
						value = SetAutomationNameToDefault_DefaultKeyword;
						if (string.IsNullOrWhiteSpace(value))
						{
							throw new ArgumentException("SetAutomationNameToDefault_DefaultKeyword=null");
						}
						value = value.Replace(".", "_").Replace("+", "_").Replace(" ", "_").Replace("'", "_").Replace("´", "_").Replace("`", "_").Replace("\"", "_");
					}
					System.Windows.Automation.AutomationProperties.SetName(this, value);
				}
				return value;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine($"Warning: System.Windows.Automation.AutomationProperties.GetName crashed for WindowType={this.GetType().ToString()} with Title={this.Title} Exception: {ex.ToString()}");
				if (DentalConfig.BuildInfo.BuildNumberDay == 0)
					throw;
			}
			return null;
		}


		protected override void OnSourceInitialized(EventArgs e)
		{
			
			base.OnSourceInitialized(e);

			SetAutomationNameToDefault();

			// Show and ShowDialog set _IsModal before the native window exists, so reflection is
			// needed only for windows shown some other way.
			if (!_IsModal.HasValue)
				_IsModal = IsModalCheckByReflection(this);

			// Attaches the hook for flags set before the native window existed.
			AddHookIfRequired();

			if (OnNewWindowInitialized != null)
				OnNewWindowInitialized(this, new EventArgs());
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// Preview events tunnel before child controls handle them, so any click, mouse move or
			// key press inside the window marks the user as active.
			DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
			base.OnPreviewMouseDown(e);
		}
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
			base.OnPreviewMouseMove(e);
		}
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
			base.OnPreviewKeyDown(e);
		}
		/// <summary>
		/// The base OnActivated is called, so the Activated event is raised for these
		/// windows.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			m_ShowWindowCalled = true;

			DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
			base.OnActivated(e);
		}



		/// <summary>
		/// Takes the CancelEventArgs of a Closing event. Returns true and cancels only while redraw
		/// events are active and, unless the first flag is false, marked to cancel closings. It
		/// returns false if closing has already begun, the close was already cancelled, hard
		/// shutdown has started, or anything throws.
		/// </summary>
		public bool CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive(CancelEventArgs e, bool OnlyIfDoWPFRedrawEventsCountThatShallCancelWindowClosingEvents = true,
			bool ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows = false)
		{
			if (ClosedEventDone != null)
				return false;
			if (e.Cancel)
				return false;

			try
			{
				if (DentalConfig.ConfigBase.HasHardShutdownStarted)
					return false;
				if (VisualTreeConfigurator.DoWPFRedrawEventsActive)
				{
					if ((!OnlyIfDoWPFRedrawEventsCountThatShallCancelWindowClosingEvents) || (VisualTreeConfigurator.DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents))
					{
						e.Cancel = true;
						// The queued Close runs at Input priority and rechecks that the window is
						// not closing, is still loaded and that no hard shutdown has begun.
						if (ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows)
							base.Dispatcher.BeginInvoke(new System.Action(() =>
							{
								if (ClosedEventDone != null)
									return;
								try
								{
									if (DentalConfig.ConfigBase.HasHardShutdownStarted || this.IsLoaded==false)
										return;
									this.Close();
								}
								catch (Exception)
								{
								}
							}), System.Windows.Threading.DispatcherPriority.Input);
						return true;
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Implements IWin32Window for Windows Forms APIs. It returns IntPtr.Zero until the native
		/// window has been created.
		/// </summary>
		public IntPtr Handle { get { return new WindowInteropHelper(this).Handle; } private set { } }

		
	}
}
