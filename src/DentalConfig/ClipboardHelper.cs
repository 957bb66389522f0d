/*
 * Wraps the clipboard for strings, byte arrays stored as audio, bitmaps, file drop lists, and
 * other types stored as JSON under their full type name. Writes retry up to ten times, 100 ms
 * apart. They can report, through a translated message, which process and window hold the
 * clipboard open, using user32 calls. Reads use the same type mapping, so a value written as type
 * X reads back with T = X. The instance methods only forward to the static ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public class ClipboardHelper
    {
        /// <summary>
        /// GetOpenClipboardWindow returns the handle of the window that has the clipboard open, or
        /// zero. The other two calls turn that handle into a title and an owning process id for the
        /// error message.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetOpenClipboardWindow();
        [DllImport ("user32.dll")]
        private static extern int GetWindowText(int hwnd, StringBuilder text, int count);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        public bool SetData(object data, bool showErrorMessage = false)
        {
            return SetClipboardData(data, showErrorMessage);
        }

        public OpResult<T> GetData<T>()
        {
            return GetClipboardData<T>();
        }

        public bool SetText(string text, bool showErrorMessage = false)
        {
            return SetClipboardText(text, showErrorMessage);
        }

        /// <summary>
        /// Reads the clipboard directly, without the retry loop the setters use.
        /// </summary>
        public string GetText()
        {
            return Clipboard.GetText();
        }

        /// <summary>
        /// Null or empty input leaves the clipboard untouched. The success result of the write is
        /// discarded.
        /// </summary>
        public void SetLines(IEnumerable<string> items, bool showErrorMessage = false)
        {
            if (items == null || !items.Any()) return;
            SetClipboardText(string.Join(Environment.NewLine, items), showErrorMessage);
        }

        /// <summary>
        /// An iterator, so the clipboard is read only when enumeration starts, not when this method
        /// is called.
        /// </summary>
        public IEnumerable<string> GetLines()
        {
            using (var sr = new StringReader(GetText()))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                    yield return line;
            }
        }

        public static bool SetClipboardData(object o, bool showErrorMessage)
        {
            int i;
            // After a successful attempt the loop breaks with i below 10. After ten failures i
            // ends at exactly 10, which the message check and the return value both test. A
            // failing Clear is ignored, and only a failing write causes a retry. Null data throws
            // inside the try on GetType and so counts as ten failures.
            for (i = 0; i < 10; i++)
            {
                bool error = false;
                try
                {
                    System.Windows.Forms.Clipboard.Clear();
                }
                catch
                {
                    //ignore
                }
                try
                {
                    SetDataToClipboard(o);
                }
                catch
                {
                    Thread.Sleep(100);
                    error = true;
                }

                if (!error)
                    break;
            }
            // An empty window text, meaning no holder was found or the window has no title, gives
            // the generic message.
            if(showErrorMessage && i == 10)
            {
                string windowText = OpenClipboardWindowText;
                string message = "";
                if(string.IsNullOrEmpty(windowText))
                    message = ConfigBase.Translation["ErrorCopyingtoclipboard.Unknown"];
                else
                {
                    // Name and path are read in separate try blocks because reading another
                    // process's details can throw. Whichever one fails stays "-".
                    Process openClipboardProcess = OpenClipboardProcess;
                    string processName = "-";
                    string processPath = "-";
                    if(openClipboardProcess != null)
                    {
                        try
                        {
                            processName = openClipboardProcess.ProcessName;
                        }
                        catch
                        {
                            //ignore
                        }
                        try
                        {
                            processPath = openClipboardProcess.MainModule.FileName;
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                    // The format arguments are process name, process path and window title, in
                    // that order.
                    message = string.Format(ConfigBase.Translation["ErrorCopyingtoclipboard.Locked"], processName, processPath, OpenClipboardWindowText);
                }
                SolverenMessageBox.Show(message);
            }
            return i != 10;
        }

        /// <summary>
        /// The "is T" test is also false for null, so a missing entry gives an error result instead
        /// of default(T). For string, GetText returns "" when there is no text, which counts as
        /// success.
        /// </summary>
        public static OpResult<T> GetClipboardData<T>()
        {
            T data;
            object value = GetDataFromClipboard<T>();

            if (value is T)
            {
                data = (T)value;
            }
            else
                return OpResult.FromError<T>("Could not retrieve " + typeof(T).FullName + " from clipboard.");

            return OpResult.FromSuccess(data);
        }

        public static bool SetClipboardText(string text, bool showErrorMessage)
        {
            return SetClipboardData(text, showErrorMessage);
        }

        #region help functions
        /// <summary>
        /// Returns null when no window holds the clipboard, when the id lookup fails, or when the
        /// process can no longer be opened.
        /// </summary>
        private static Process OpenClipboardProcess
        {
            get
            {
                Process result = null;
                uint processId = 0;
                try
                {
                    GetWindowThreadProcessId(GetOpenClipboardWindow(), out processId);
                }
                catch
                {
                    //ignore this
                }
                if (processId != 0)
                {
                    try
                    {
                        result = Process.GetProcessById((int)processId);
                    }
                    catch
                    {
                        //ignore this
                    }
                }
                return result;
            }
        }
        private static string OpenClipboardWindowText
        {
            get
            {
                IntPtr windowHandle = IntPtr.Zero;
                try
                {
                    windowHandle = GetOpenClipboardWindow();
                }
                catch
                {
                    //ignore this
                }
                if (windowHandle == IntPtr.Zero)
                {
                    return "";
                }
                // GetWindowText copies at most 500 characters including the terminator, so longer
                // titles come back cut short.
                StringBuilder stringBuilder = new StringBuilder(501);
                try
                {
                    GetWindowText(windowHandle.ToInt32(), stringBuilder, 500);
                }
                catch
                {
                    //ignore this
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The type checks run in order, and everything else goes to the JSON branch. Reflection is
        /// needed because the generic argument of SetDataAsJson is known only at run time. The
        /// format name is the data's full type name, which GetDataFromClipboard uses as its lookup
        /// key.
        /// </summary>
        private static void SetDataToClipboard(object data)
        {
            Type dataType = data.GetType();

            if (data is string stringData)
            {
                Clipboard.SetText(stringData);
            }
            else if (data is byte[] arrayData)
            {
                Clipboard.SetAudio(arrayData);
            }
            else if (data is BitmapSource bitmapData)
            {
                Clipboard.SetImage(bitmapData);
            }
            else if (data is StringCollection strings)
            {
                Clipboard.SetFileDropList(strings);
            }
            else
            {
                typeof(Clipboard).GetMethod("SetDataAsJson").MakeGenericMethod(dataType).Invoke(null, new object[]{dataType.FullName, data});
            }
        }

        private static object GetDataFromClipboard<T>()
        {
            Type dataType = typeof(T);

            if(dataType == typeof(string))
            {
                return Clipboard.GetText();
            }
            else if (dataType == typeof(byte[]))
            {
                // A missing audio stream gives null, which GetClipboardData turns into an error
                // result. Otherwise the stream is rewound and copied whole.
                var stream = Clipboard.GetAudioStream();
                if (stream == null)
                    return null;

                using (stream)
                {
                    stream.Position = 0;
                    var buffer = new byte[stream.Length];
                    stream.ReadExactly(buffer);
                    return buffer;
                }
            }
            else if(dataType == typeof(BitmapSource))
            {
                return Clipboard.GetImage();
            }
            else if (dataType == typeof(StringCollection))
            {
                return Clipboard.GetFileDropList();
            }

            // Looks up the same full-type-name format that SetDataAsJson wrote. Data stored under
            // the name of a different runtime type is not found.
            if (Clipboard.TryGetData(typeof(T).FullName, out T data))
            {
                return data;
            }

            return null;
        }

        #endregion
    }
}
