/*
 * Shows an error report dialog in Windows Forms. It displays the error text plus extra name/value
 * data and takes an optional user comment. From there the user can copy the report to the
 * clipboard, open a mailto message, locate a written crash report file, or agree to an internet
 * send. Callers set ErrorText, SendURL and nvData, then call UpdateErrorContent, which fills the
 * title, labels and images from ErrorReporting's static strings and streams. On first show the
 * window pushes itself to the foreground, may start the email at once, and runs ActionToDoASAP a
 * single time. The crash report path can arrive from another thread and is marshalled onto the
 * form's thread.
 */
using DentalConfig.Helpers;
using DentalConfig.Utils;

using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;

namespace DentalConfig
{
    public class ErrorReportBox : Form
    {
        /// <summary>
        /// If set, the action is executed once after the window has been shown.
        /// </summary>
        internal Action ActionToDoASAP;

        /// <summary>
        /// Path set by ShowWrittenCrashReportFileLocation and read by the explorer button; null or
        /// empty means there is no file to show.
        /// </summary>
        string _CrashReportFile;
        /// <summary>
        /// Pairs appended below the error text by UpdateErrorContent, one "key : value" line each,
        /// so this must be set before that call.
        /// </summary>
        public NameValueCollection nvData;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox checkBoxAllowSend;
        private System.Windows.Forms.TextBox textBoxError;
        private System.Windows.Forms.Label labelError;
        private System.Windows.Forms.Button buttonCopy;
        private System.Windows.Forms.Button buttonEmail;
        private System.Windows.Forms.Button buttonShowInExplorer;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label labelAdditional;
        public System.Windows.Forms.TextBox textBoxAdditional;
        private System.Windows.Forms.Label labelCorruptedDataHint;
        private System.Windows.Forms.PictureBox WarningImageBox;
        private System.Windows.Forms.PictureBox ErrorOccuredInCurrentSessionImageBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;

        /// <summary>
        /// Native call used by BringWindowToFrontSoon to activate this window's handle.
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        public ErrorReportBox()
        {
            InitializeComponent();

            // Default comes from ErrorReporting, but the SendURL setter and UpdateErrorContent
            // later clear and disable the box when no usable URL is set.
            checkBoxAllowSend.Checked = ErrorReporting.SendURLCheckedByDefault;

            this.Shown += ErrorReportBox_Shown;
        }

        private void ErrorReportBox_Shown(object sender, EventArgs e)
        {
            // Queued rather than run inline, so the raise-to-front loop starts after the Shown
            // handling below has finished.
            BringWindowToFrontSoon();

            // calling only once since this causes a new window to open
            this.Shown -= ErrorReportBox_Shown;

            // When ErrorReporting.SBFD is true, the mail client is opened straight away, exactly
            // as if the email button had been clicked.
            if (ErrorReporting.SBFD)
            {
                buttonEmail_Click(null, null);
            }

            // The action is copied and cleared before it runs, so it can run at most once even if
            // it throws or the window is shown again.
            var actionToDoASAP = ActionToDoASAP;
            ActionToDoASAP = null;
            if (actionToDoASAP != null)
            {
                // When the WPF application object or its dispatcher is missing or shutting down,
                // during recovery, or after a hard shutdown, there is no dispatcher to queue on,
                // so the action runs directly on this thread instead.
                if (ErrorReporting.WindowsErrorReportingInterface.RecoveryProcedureRunning
                    || System.Windows.Application.Current == null || System.Windows.Application.Current.Dispatcher == null
                    || System.Windows.Application.Current.Dispatcher.HasShutdownStarted
                    || ConfigBase.HasHardShutdownStarted)
                {
                    try
                    {
                        // executes in GUI thread (AFTER window has been opened!)
                        actionToDoASAP();
                    }
                    catch (Exception)
                    {
                        // eat
                    }
                }
                else
                {
                    // Otherwise the action is queued on the WPF dispatcher at Input priority;
                    // failures both in queuing and in the action are swallowed.
                    try
                    {
                        // executes in GUI thread (AFTER window has been opened!)
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                actionToDoASAP();
                                return;
                            }
                            catch (Exception)
                            {
                                // eat
                            }
                        }), System.Windows.Threading.DispatcherPriority.Input);
                    }
                    catch (Exception)
                    {
                        // eat
                    }
                }
            }
        }

        /// <summary>
        /// Call this at least once whenever the wndow language has changed and the window should be retranslated.
        /// Set properties, e.g. ErrorText and SendURL - and then call this!?.
        /// </summary>
        public void UpdateErrorContent()
        {
            // The checkbox exists only after InitializeComponent, so its absence means the form is
            // not built and nothing can be filled.
            if (this.checkBoxAllowSend == null)
            {
                return;
            }

            // A URL must be longer than 4 characters to enable the checkbox here, while the
            // SendURL setter enables it from 4 characters on.
            if (SendURL != null && SendURL.Length > 4)
            {
                checkBoxAllowSend.Enabled = true;
            }
            else
            {
                // hide internet send checkbox if no server info is there
                checkBoxAllowSend.Checked = false;
                checkBoxAllowSend.Enabled = false;
            }

            string productAndBranchInfo = "";
            string vendorProductName = "";

            try
            {
                // The plain product name is the fallback; a non-blank name-and-version string
                // replaces it.
                vendorProductName = ConfigBase.ApplicationSettings.VendorProductName;

                string productAndVersion = ConfigBase.ApplicationSettings.VendorProductNameAndVersion;
                if (!String.IsNullOrWhiteSpace(productAndVersion))
                {
                    vendorProductName = productAndVersion;
                }

                // GetEntryAssembly returns null when the process was not started from a managed
                // executable, hence the calling-assembly fallback.
                var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
                productAndBranchInfo = " (" + entryAssembly.GetName().Name + " " + entryAssembly.GetName().Version + ")";

                var branchName = AppHelper._BuildInfo_GetBranchName(null);
                if (!String.IsNullOrWhiteSpace(branchName) && !productAndBranchInfo.Contains(branchName))
                    productAndBranchInfo += " BranchName: " + branchName;
            } catch(Exception)
            {
                // eat, too paranoid
            }

            // Title is the product name, the report header and the assembly info, each separated
            // by a space; on any failure above the first and last parts stay empty.
            this.Text = vendorProductName + " "
                + ErrorReporting.ErrorReportHeader + " " + productAndBranchInfo;

            checkBoxAllowSend.Text = ErrorReporting.ErrorReportSendQuestion;
            labelError.Text = ErrorReporting.ErrorOccured;
            labelAdditional.Text = ErrorReporting.ErrorAdditionalInfo;
            labelCorruptedDataHint.Text = ErrorReporting.ErrorCorruptedDataHint;

            if (ErrorReporting.WarningImageStream != null)
            {
                try
                {
                    // The image stream is static and read again on each call, so it is rewound
                    // first; otherwise a second call would start at its end.
                    ErrorReporting.WarningImageStream.Seek(0, System.IO.SeekOrigin.Begin);
                    this.WarningImageBox.Image = new System.Drawing.Bitmap(ErrorReporting.WarningImageStream);
                    this.WarningImageBox.Visible = true;
                }
                catch (Exception)
                {
                    this.WarningImageBox.Visible = false;
                }
            } else
            {
                this.WarningImageBox.Visible = false;
            }

            // The email button is shown only when an error address is configured.
            if (ErrorReporting.ErrorEmail != null && ErrorReporting.ErrorEmail.Length > 0)
            {
                buttonEmail.Visible = true;
            }
            else
            {
                buttonEmail.Visible = false;
            }
            buttonShowInExplorer.Text = ErrorReporting.ErrorReportOpenInExplorer;
            buttonCopy.Text = ErrorReporting.ErrorReportCopyToClipboard;
            buttonEmail.Text = ErrorReporting.ErrorReportEmailButton;

            string errText = "";

            // Error text is followed by a newline, then two more newlines and the nvData lines,
            // e.g. "Boom\r\n\r\n\r\nUser : anna\r\n" on Windows.
            if (ErrorText != null)
            {
                errText = ErrorText + System.Environment.NewLine;
            }

            try
            {
                if (nvData != null)
                {
                    errText += System.Environment.NewLine + System.Environment.NewLine;
                    for (int i=0;i< nvData.Count; ++i)
                    {
                        // Each pair has its own try so one failing entry does not stop the rest.
                        try
                        {
                            errText += nvData.GetKey(i) + " : " + nvData.Get(i) + System.Environment.NewLine;
                        } catch(Exception)
                        {
                            // eat, so further info ( nvData ) can still be written
                        }
                    }
                }
            } catch (Exception)
            {
                // eat
            }

            // With an empty ErrorText the nvData lines are dropped and a fixed "Unknown Error" is
            // shown instead. Since ErrorText reads this text box, the built text becomes the new
            // ErrorText.
            if (ErrorText != null && ErrorText.Length > 0)
            {
                textBoxError.Text = errText;
            }
            else
            {
                textBoxError.Text = "Unknown Error";
            }

            // show then box for errors from current session (IFF it is what should be there)
            if (ErrorReporting.ErrorOccuredInCurrentSessionImageStream != null)
            {
                try
                {
                    // Same rewind as for the warning image, for the same shared-stream reason.
                    ErrorReporting.ErrorOccuredInCurrentSessionImageStream.Seek(0, System.IO.SeekOrigin.Begin);
                    this.ErrorOccuredInCurrentSessionImageBox.Image = new System.Drawing.Bitmap(ErrorReporting.ErrorOccuredInCurrentSessionImageStream);

                    this.ErrorOccuredInCurrentSessionImageBox.Visible = true;
                    this.ErrorOccuredInCurrentSessionImageBox.SizeMode = PictureBoxSizeMode.AutoSize;
                    // Placed 10 pixels below the comment box and right-aligned to
                    // flowLayoutPanel2, using at least 50 as width; e.g. panel right 985 and image
                    // width 40 give x = 935.
                    this.ErrorOccuredInCurrentSessionImageBox.Location = new System.Drawing.Point(
                        this.flowLayoutPanel2.Right - Math.Max(this.ErrorOccuredInCurrentSessionImageBox.Width, 50),
                        this.textBoxAdditional.Bottom + 10);
                    this.ErrorOccuredInCurrentSessionImageBox.BringToFront();
                }
                catch (Exception)
                {
                    this.ErrorOccuredInCurrentSessionImageBox.Visible = false;
                }
            } else
            {
                this.ErrorOccuredInCurrentSessionImageBox.Visible = false;
            }
        }

        private void buttonShowInExplorer_Click(object sender, EventArgs e)
        {
            // With no known file the button hides itself rather than doing nothing visibly.
            if (!String.IsNullOrEmpty(_CrashReportFile))
            {
                bool Success = false;

                try
                {
                    if (DentalConfig.Utils.FileUtil.OpenFileInExplorer(_CrashReportFile, null))
                    {
                        Success = true;
                    }
                }
                catch (Exception)
                {
                    // eat
                }

                // If the explorer call returns false or throws, the path is shown in a message box
                // so the user can still find it.
                if (!Success)
                {
                    MessageBox.Show("Crash report is there: " + System.Environment.NewLine + _CrashReportFile);
                }
            }
            else
            {
                this.buttonShowInExplorer.Visible = false;
            }
        }

        /// <summary>
        /// Shows the crash fileName of the written crashReport to the user.
        /// Might be called asynchronously from a different thread, so this might return
        /// right away waiting for the form to exist - and then join the GUI thread
        /// to set that file and show it on the GUI.
        /// </summary>
        public void ShowWrittenCrashReportFileLocation(
            String crashReportFile
            , bool? saveIsStillRunning)
        {
            try
            {
                // Called from another thread, the call re-posts itself with the same arguments to
                // the form's thread and returns without waiting.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action<string, bool?>(ShowWrittenCrashReportFileLocation), crashReportFile, saveIsStillRunning);
                }
                else
                {
                    this._CrashReportFile = crashReportFile;

                    if (String.IsNullOrEmpty(crashReportFile))
                    {
                        this.buttonShowInExplorer.Visible = false;
                    }
                    else
                    {
                        // present send URL button and update crash report file fileName and location
                        this.buttonShowInExplorer.Visible = true;

                        // A null flag counts as false; while the save runs the button is visible
                        // but disabled, and a later call with false enables it.
                        if (saveIsStillRunning.GetValueOrDefault())
                        {
                            this.buttonShowInExplorer.Enabled = false;

                        }
                        else
                        {
                            this.buttonShowInExplorer.Enabled = true;
                        }
                    }

                    try
                    {
                        // Pumps pending messages so the button change is painted at once.
                        Application.DoEvents(); // update form ASAP
                    }
                    catch (Exception)
                    {
                        // eat, just do this as soon as we can, not important if a window manager thread is running and this crashes
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// get or set the comunication server (not null) to decide whether a specifc error may be sent
        /// to the internet instead of only to email (to get more error details and more easily fine debugging info
        /// and also compile this information and count it.
        /// </summary>
        public string SendURL
        {
            get
            {
                if (this.checkBoxAllowSend == null)
                {
                    return null;
                }

                // The URL is stored in the checkbox Tag, so any non-string Tag reads back as null.
                return checkBoxAllowSend.Tag as String;
            }

            set
            {
                this.checkBoxAllowSend.Tag = value;
                // URLs shorter than 4 characters, or null, clear and disable the checkbox so an
                // internet send cannot be chosen.
                if (value == null || value.Length < 4)
                {
                    // hide internet send checkbox if no server info is there
                    checkBoxAllowSend.Enabled = false;
                    checkBoxAllowSend.Checked = false;
                }
                else
                {
                    checkBoxAllowSend.Enabled = true;
                }
            }
        }
        public bool SendURLChecked
        {
            get
            {
                return this.checkBoxAllowSend != null && checkBoxAllowSend.Checked;
            }
            set
            {
                if (this.checkBoxAllowSend != null)
                {
                    checkBoxAllowSend.Checked = value;
                }
            }
        }

        public string UserText
        {
            get
            {
                return this.textBoxAdditional.Text;
            }
        }

        /// <summary>
        /// Yes is returned only when the internet send checkbox is both enabled and checked; every
        /// other case closes with No.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (checkBoxAllowSend.Enabled && checkBoxAllowSend.Checked)
            {
                DialogResult = DialogResult.Yes;
            } else
            {
                DialogResult = DialogResult.No;
            }
            Close();
        }

        /// <summary>
        /// Backed directly by the error text box, so after UpdateErrorContent it also holds the
        /// nvData lines that copy and email then send.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.textBoxError.Text;
            }
            set
            {
                this.textBoxError.Text = value;
            }
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            // Clipboard text is the error, a blank line, "User comment:" and the comment on the
            // next line.
            DentalConfig.Helpers.ClipboardHelper.SetClipboardData(ErrorText + "\n\n" + "User comment:" + "\n"
                + UserText
                , true);
        }

        private void buttonEmail_Click(object sender, EventArgs e)
        {
            // Null texts are sent as the literal word "null" so escaping never gets a null string.
            SendEMailErrorReport(ErrorText != null ? ErrorText : "null", UserText != null ? UserText : "null");
        }

        /// <summary>
        /// Unlike Uri.EscapeDataString() the method will work with very long strings, by splitting them up until escaping
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string UriEscapeDataString(string data)
        {
            // Inputs are escaped in pieces of 32766 characters; e.g. 70000 characters become
            // pieces of 32766, 32766 and 4468, whose escaped results are concatenated.
            int escapeAtOnceSize = 32766;
            int escapeDataLength = data.Length;
            
            if (escapeDataLength < escapeAtOnceSize)
            {
                return Uri.EscapeDataString(data);
            }

            // Capacity adds a quarter for escape growth; the builder still grows if escaping
            // expands the text more than that.
            var builder = new StringBuilder(escapeDataLength + (escapeDataLength / 4));
            for (int i = 0; i < escapeDataLength; i += escapeAtOnceSize)
            {
                var nextUntil = Math.Min(i + escapeAtOnceSize, escapeDataLength);
                var length = nextUntil - i;
                var str = data.Substring(i, length);
                builder.Append(Uri.EscapeDataString(str));
            }

            return builder.ToString();
        }

        private void SendEMailErrorReport(string errorText, string userText)
        {
            var escapedError = UriEscapeDataString(errorText);
            var escapedUserText = UriEscapeDataString(userText);
            // At most two attempts: the first with the full body, the second with a shortened one.
            // Any exception on the first attempt, not just the filtered one, leads to the retry
            // because both catch blocks let the loop continue.
            for(int forceBodyReduction = 0; forceBodyReduction < 2; forceBodyReduction++)
            {
                bool isSecondAttempt = forceBodyReduction != 0;

                string mailToLinkStr = null;
                try
                {
                    
                    if (isSecondAttempt)
                    {
                        // On retry the escaped comment keeps at most 2000 characters and the error
                        // gets the rest of 30000. E.g. error 40000 and comment 5000 give 28000 and
                        // 2000, each followed by an escaped " [...]"; a 500-character comment
                        // leaves 29500 for the error.
                        int maxUserText = Math.Min(escapedUserText.Length, 2000);
                        int maxError = 30000 - maxUserText;
                        if (escapedError.Length > maxError)
                        {
                            escapedError = escapedError.Substring(0, maxError) + Uri.EscapeDataString(" [...]");
                        }

                        if (escapedUserText.Length > maxUserText)
                        {
                            escapedUserText = escapedUserText.Substring(0, maxUserText) + Uri.EscapeDataString(" [...]");
                        }
                    }

                    string newLine = System.Environment.NewLine;
                    // The error and the comment are already escaped, so only the joining separator
                    // is escaped here.
                    var mailTo = escapedError + Uri.EscapeDataString(newLine + newLine + "User comment:" + newLine) + escapedUserText;

                    // Subject is always the fixed word "Error"; the recipient comes from
                    // ErrorReporting.ErrorEmail.
                    mailToLinkStr = string.Format(
                        "mailto:{0}?subject={1}&body={2}",
                        ErrorReporting.ErrorEmail,
                        "Error",
                        mailTo);

                    // A mailto URL can only be started through the shell, so UseShellExecute must be true.
                    Process.Start(new ProcessStartInfo(mailToLinkStr)
                    {
                        UseShellExecute = true
                    });
                    // Success ends the loop, so the retry only happens after a failure.
                    return;
                }
                catch (System.ComponentModel.Win32Exception w32) when (w32.ErrorCode == -2147467259 && w32.NativeErrorCode == 2)
                {
                    // This filter matches only the exception codes that the trace message reads as
                    // a possibly too-long body; on the second attempt the full link is logged
                    // instead.
                    if (!isSecondAttempt)
                    {
                        Trace.WriteLine(
                            $"Unable to call mailto (ErrorCode = {w32.ErrorCode}, NativeErrorCode = {w32.NativeErrorCode}). The body might exceed the maximum length. Retrying with a reduced body length.");
                    }
                    else
                    {
                        Trace.WriteLine("ErrorStartingMailToProcess(" + w32?.ToString() + ". MAILTOPROCESSSTART=" + mailToLinkStr + ")");
                    }
                }
                catch (Exception e)
                {
                    // Other failures are logged with the link that was tried; on the first attempt
                    // the loop still goes on to the shortened retry.
                    Trace.WriteLine("ErrorStartingMailToProcess(" + e?.ToString() + ". MAILTOPROCESSSTART=" + mailToLinkStr + ")");
                }
            }
        }

        private void checkBoxAllowSend_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void BringWindowToFrontSoon()
        {
            try
            {
                // Queued on the form's thread. Topmost is toggled four times with 50 ms sleeps,
                // blocking that thread about 200 ms, to raise the window above others.
                this.BeginInvoke(new Action(
                    delegate
                    {
                        for (int i = 0; i < 4; ++i)
                        {
                            TopMost = true;
                            SetForegroundWindow(this.Handle);
                            System.Threading.Thread.Sleep(50);
                            TopMost = false;
                        }
                    }
                ));
            }
            catch
            {
                // eat
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose, not when called
            // from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. flowLayoutPanel2 stacks a header above the read-only error box; the
        /// header holds the two images beside the error label and hint label. Below come the
        /// comment box and then a bottom row: the close button anchored left, and flowLayoutPanel1
        /// anchored right with copy, email, send checkbox and the explorer button, which starts
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBoxAllowSend = new System.Windows.Forms.CheckBox();
            this.textBoxError = new System.Windows.Forms.TextBox();
            this.labelError = new System.Windows.Forms.Label();
            this.buttonCopy = new System.Windows.Forms.Button();
            this.buttonShowInExplorer = new System.Windows.Forms.Button();
            this.buttonEmail = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ErrorOccuredInCurrentSessionImageBox = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.textBoxAdditional = new System.Windows.Forms.TextBox();
            this.labelAdditional = new System.Windows.Forms.Label();
            this.labelCorruptedDataHint = new System.Windows.Forms.Label();
            this.WarningImageBox = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel5 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorOccuredInCurrentSessionImageBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WarningImageBox)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxAllowSend
            // 
            this.checkBoxAllowSend.AutoSize = true;
            this.checkBoxAllowSend.Location = new System.Drawing.Point(171, 10);
            this.checkBoxAllowSend.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.checkBoxAllowSend.Name = "checkBoxAllowSend";
            this.checkBoxAllowSend.Size = new System.Drawing.Size(125, 17);
            this.checkBoxAllowSend.TabIndex = 0;
            this.checkBoxAllowSend.Text = "AllowSendToInternet";
            this.checkBoxAllowSend.UseVisualStyleBackColor = true;
            this.checkBoxAllowSend.CheckedChanged += new System.EventHandler(this.checkBoxAllowSend_CheckedChanged);
            // 
            // textBoxError
            // 
            this.textBoxError.Location = new System.Drawing.Point(3, 127);
            this.textBoxError.Multiline = true;
            this.textBoxError.Name = "textBoxError";
            this.textBoxError.ReadOnly = true;
            this.textBoxError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxError.Size = new System.Drawing.Size(964, 364);
            this.textBoxError.TabIndex = 1;
            // 
            // labelError
            // 
            this.labelError.AutoSize = true;
            this.labelError.Location = new System.Drawing.Point(3, 0);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(83, 13);
            this.labelError.TabIndex = 2;
            this.labelError.Text = "AnErrorOccured";
            // 
            // buttonCopy
            // 
            this.buttonCopy.Location = new System.Drawing.Point(3, 3);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(82, 32);
            this.buttonCopy.TabIndex = 3;
            this.buttonCopy.Text = "copy";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // buttonShowInExplorer
            // 
            this.buttonShowInExplorer.AutoSize = true;
            this.buttonShowInExplorer.Location = new System.Drawing.Point(302, 3);
            this.buttonShowInExplorer.Name = "buttonShowInExplorer";
            this.buttonShowInExplorer.Size = new System.Drawing.Size(166, 32);
            this.buttonShowInExplorer.TabIndex = 5;
            this.buttonShowInExplorer.Text = "Open in Explorer...";
            this.buttonShowInExplorer.UseVisualStyleBackColor = true;
            this.buttonShowInExplorer.Visible = false;
            this.buttonShowInExplorer.Click += new System.EventHandler(this.buttonShowInExplorer_Click);
            // 
            // buttonEmail
            // 
            this.buttonEmail.Location = new System.Drawing.Point(91, 3);
            this.buttonEmail.Name = "buttonEmail";
            this.buttonEmail.Size = new System.Drawing.Size(74, 32);
            this.buttonEmail.TabIndex = 4;
            this.buttonEmail.Text = "email";
            this.buttonEmail.UseVisualStyleBackColor = true;
            this.buttonEmail.Click += new System.EventHandler(this.buttonEmail_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.buttonCopy);
            this.flowLayoutPanel1.Controls.Add(this.buttonEmail);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxAllowSend);
            this.flowLayoutPanel1.Controls.Add(this.buttonShowInExplorer);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(263, 593);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(471, 41);
            this.flowLayoutPanel1.TabIndex = 5;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // ErrorOccuredInCurrentSessionImageBox
            // 
            this.ErrorOccuredInCurrentSessionImageBox.Location = new System.Drawing.Point(5, 59);
            this.ErrorOccuredInCurrentSessionImageBox.Margin = new System.Windows.Forms.Padding(5);
            this.ErrorOccuredInCurrentSessionImageBox.Name = "ErrorOccuredInCurrentSessionImageBox";
            this.ErrorOccuredInCurrentSessionImageBox.Size = new System.Drawing.Size(51, 44);
            this.ErrorOccuredInCurrentSessionImageBox.TabIndex = 11;
            this.ErrorOccuredInCurrentSessionImageBox.TabStop = false;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button1.Location = new System.Drawing.Point(15, 596);
            this.button1.Margin = new System.Windows.Forms.Padding(3, 3, 40, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(140, 32);
            this.button1.TabIndex = 5;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBoxAdditional
            // 
            this.textBoxAdditional.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAdditional.Location = new System.Drawing.Point(12, 536);
            this.textBoxAdditional.Multiline = true;
            this.textBoxAdditional.Name = "textBoxAdditional";
            this.textBoxAdditional.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxAdditional.Size = new System.Drawing.Size(954, 41);
            this.textBoxAdditional.TabIndex = 6;
            // 
            // labelAdditional
            // 
            this.labelAdditional.AutoSize = true;
            this.labelAdditional.Location = new System.Drawing.Point(9, 517);
            this.labelAdditional.Name = "labelAdditional";
            this.labelAdditional.Size = new System.Drawing.Size(74, 13);
            this.labelAdditional.TabIndex = 7;
            this.labelAdditional.Text = "AdditionalText";
            // 
            // labelCorruptedDataHint
            // 
            this.labelCorruptedDataHint.AutoSize = true;
            this.labelCorruptedDataHint.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelCorruptedDataHint.Location = new System.Drawing.Point(3, 13);
            this.labelCorruptedDataHint.MaximumSize = new System.Drawing.Size(708, 170);
            this.labelCorruptedDataHint.Name = "labelCorruptedDataHint";
            this.labelCorruptedDataHint.Size = new System.Drawing.Size(95, 13);
            this.labelCorruptedDataHint.TabIndex = 8;
            this.labelCorruptedDataHint.Text = "CorruptedDataHint";
            // 
            // WarningImageBox
            // 
            this.WarningImageBox.Location = new System.Drawing.Point(5, 5);
            this.WarningImageBox.Margin = new System.Windows.Forms.Padding(5);
            this.WarningImageBox.Name = "WarningImageBox";
            this.WarningImageBox.Size = new System.Drawing.Size(51, 44);
            this.WarningImageBox.TabIndex = 9;
            this.WarningImageBox.TabStop = false;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel3);
            this.flowLayoutPanel2.Controls.Add(this.textBoxError);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(12, 12);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(973, 502);
            this.flowLayoutPanel2.TabIndex = 10;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel5);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel4);
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(958, 118);
            this.flowLayoutPanel3.TabIndex = 12;
            // 
            // flowLayoutPanel5
            // 
            this.flowLayoutPanel5.Controls.Add(this.WarningImageBox);
            this.flowLayoutPanel5.Controls.Add(this.ErrorOccuredInCurrentSessionImageBox);
            this.flowLayoutPanel5.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel5.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new System.Drawing.Size(62, 115);
            this.flowLayoutPanel5.TabIndex = 14;
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel4.Controls.Add(this.labelError);
            this.flowLayoutPanel4.Controls.Add(this.labelCorruptedDataHint);
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(71, 3);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(887, 115);
            this.flowLayoutPanel4.TabIndex = 13;
            this.flowLayoutPanel4.WrapContents = false;
            // 
            // ErrorReportBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(988, 631);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.labelAdditional);
            this.Controls.Add(this.textBoxAdditional);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ErrorReportBox";
            this.Text = "ErrorReportBox";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorOccuredInCurrentSessionImageBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WarningImageBox)).EndInit();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel5.ResumeLayout(false);
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
