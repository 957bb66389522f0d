/*
 * Puts an object on the Windows clipboard with retries. When copying keeps failing, it tells the
 * user which process and window hold the clipboard open. SetClipboardData runs the retry loop. The
 * two private properties ask user32 for the window that has the clipboard open, its title text and
 * its owning process, and these feed the translated error message.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DentalConfig {
    public class ClipboardHelper {

        [DllImport("user32.dll")]
        static extern IntPtr GetOpenClipboardWindow();
        [DllImport("user32.dll")]
        static extern int GetWindowText(int hwnd, StringBuilder text, int count);
        [DllImport("user32.dll", SetLastError = true)]
        static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        /// <summary>
        /// Makes up to 10 attempts. Each attempt clears the clipboard, ignoring failures, then
        /// calls SetDataObject, which itself retries 5 times 100 ms apart. A locked clipboard can
        /// therefore cost about 10 × 5 × 100 ms before this gives up. Returns whether any attempt
        /// succeeded.
        /// </summary>
        public static bool SetClipboardData(object o, bool showErrorMessage) {
            bool Copied = false;
            for ( int i = 0; i < 10; i++ ) {
                try {
                    Clipboard.Clear( );
                } catch { }

                try {
                    Clipboard.SetDataObject( o, copy: true, 5, 100 );
                    Copied = true;
                } catch {
                    continue;
                }
                break;
            }

            if ( !Copied & showErrorMessage ) {
                string ClipboardWindowText = OpenClipboardWindowText;
                string ErrorText = "";
                // An empty title, which includes the case where no window has the clipboard open,
                // falls back to the generic unknown-cause message.
                if ( string.IsNullOrEmpty( ClipboardWindowText ) )
                    ErrorText = ConfigBase.Translation["ErrorCopyingtoclipboard.Unknown"];
                else {
                    Process P = OpenClipboardProcess;
                    string PName = "-", PPath = "-";
                    // Reading the name and path can throw, for example when the process has
                    // exited, so each stays "-" on failure.
                    if ( P != null ) {
                        try { PName = P.ProcessName; } catch { }
                        try { PPath = P.MainModule.FileName; } catch { }
                    }
                    ErrorText = string.Format( ConfigBase.Translation["ErrorCopyingtoclipboard.Locked"], PName, PPath, OpenClipboardWindowText );
                }
                SolverenMessageBox.Show( ErrorText );
            }
            return Copied;
        }

        private static Process OpenClipboardProcess {
            get {
                Process p = null;
                UInt32 pid = 0;
                try {
                    // pid stays 0 if there is no owner window or the call throws, and the property
                    // then returns null.
                    GetWindowThreadProcessId( GetOpenClipboardWindow( ), out pid );
                } catch { }
                if ( pid != 0 ) {
                    try {
                        p = Process.GetProcessById( (int)pid );
                    } catch { }
                }
                return p;
            }
        }

        private static string OpenClipboardWindowText {
            get {
                IntPtr openClipboardWindow = IntPtr.Zero;
                try {
                    openClipboardWindow = GetOpenClipboardWindow( );
                } catch { }
                if ( openClipboardWindow == IntPtr.Zero )
                    return "";
                // The buffer holds one more character than the count of 500 passed to
                // GetWindowText.
                StringBuilder stringBuilder = new StringBuilder( 501 );
                try {
                    GetWindowText( openClipboardWindow.ToInt32( ), stringBuilder, 500 );
                } catch { }
                return stringBuilder.ToString( );
            }
        }
    }
}
