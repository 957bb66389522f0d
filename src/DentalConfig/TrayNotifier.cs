/*
 * Keeps one process-wide tray icon that lets a WPF application hide all its windows to the
 * notification area and bring them back. The singleton is created when the type is first used; at
 * that point it captures Application.Current, hooks its Activated event if an application exists,
 * and gives the icon the entry executable's icon and a one-item Exit menu. HideApplicationToTray
 * shows the icon and hides every window. A left click, or the application becoming active,
 * restores every window and hides the icon. Exit sets CloseAppDone, which blocks any further hide
 * or restore.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace DentalConfig
{
	public sealed class TrayNotifier : IDisposable
	{

		private System.Windows.Forms.NotifyIcon _trayIcon;
		System.Windows.Application _app;
		ContextMenuStrip _contextMenu;
		private bool _CloseAppDone;
		bool _disposed;

		/// <summary>
		/// The static initializer runs once, so the application and translation in effect at the
		/// first use are the ones captured.
		/// </summary>
		private static readonly TrayNotifier _instance = new TrayNotifier();

		public static TrayNotifier Instance
		{
			get { return _instance; }
		}

		TrayNotifier()
		{
			_app = System.Windows.Application.Current;
			if (_app != null)
				_app.Activated += _app_Activated;

			_trayIcon = new NotifyIcon();
			_trayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location);
			_trayIcon.MouseClick += _trayIcon_MouseClick;

			_contextMenu = new ContextMenuStrip();
			_contextMenu.Items.Add(new ToolStripMenuItem(ConfigBase.Translation["Exit"], null, CloseApp));

			_trayIcon.ContextMenuStrip = _contextMenu;
		}

		void _app_Activated(object sender, EventArgs e)
		{
			// Activation only restores when the icon is visible, that is, while the windows are
			// hidden to the tray.
			if (_app != null && _trayIcon != null && _trayIcon.Visible)
				RestoreApplicationFromTray();
		}

		public bool CloseAppDone { get { return _CloseAppDone; } }

		void CloseApp(object sender, EventArgs e)
		{
			_CloseAppDone = true;
			if (System.Windows.Application.Current != null)
			{
				if (System.Windows.Application.Current.MainWindow != null)
				{
					System.Windows.Application.Current.MainWindow.Close();
					// If the main window is still visible after Close, its closing was cancelled,
					// so the flag is reset and nothing shuts down.
					if (System.Windows.Application.Current.MainWindow.Visibility == System.Windows.Visibility.Visible)
					{
						_CloseAppDone = false;
						return;
					}
				}
				System.Windows.Application.Current.Shutdown();
			}
			else
			{
				// assuming a winforms application (not a WPF application or WinUI app)
				System.Environment.Exit(0);
			}
			Dispose();
		}

		void _trayIcon_MouseClick(object sender, MouseEventArgs e)
		{
			switch (e.Button)
			{
				case MouseButtons.Left:
					RestoreApplicationFromTray();
					break;
				case MouseButtons.Right:
					// The menu is shown at the current cursor position.
					_contextMenu.Show(Cursor.Position);
					break;
			}
		}

		public void RestoreApplicationFromTray()
		{
			// After Exit or Dispose, restore does nothing.
			if (_CloseAppDone || _trayIcon == null || _disposed)
				return;
			_trayIcon.Visible = false;

			foreach (System.Windows.Window win in _app.Windows)
			{
				win.Show();
				if (win.WindowState == System.Windows.WindowState.Minimized)
					win.WindowState = System.Windows.WindowState.Normal;
				win.Activate();
			}
		}

		public void HideApplicationToTray()
		{
			if (CloseAppDone)
				return;
			_trayIcon.Visible = true;
			foreach (System.Windows.Window win in _app.Windows)
			{
				win.Hide();
			}
		}

		#region IDisposable Members

		~TrayNotifier()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this._disposed)
			{
				// The flag is set first, so a repeated call from Dispose or from the finalizer
				// returns at once.
				this._disposed = true;

				// The NotifyIcon is disposed only on an explicit Dispose; from the finalizer,
				// managed objects are left alone.
				if (disposing)
				{
					// Dispose managed resources.
					if (_trayIcon != null)
						_trayIcon.Dispose();
					_trayIcon = null;
				}
			}
		}
		#endregion
	}
}
