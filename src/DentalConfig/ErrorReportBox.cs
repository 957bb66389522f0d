/*
 * Shows a Windows Forms dialog for an error report. It displays the error text with optional
 * key/value metadata, warning images and a QR code, and it lets the user copy the report, start a
 * mailto message, open the written crash report file and choose whether sending to a URL is
 * allowed. Callers set ErrorText, nvData, SendURL and optionally ActionToDoASAP, then call
 * UpdateErrorContent themselves to fill the controls. ShowWrittenCrashReportFileLocation may be
 * called later from any thread. On first showing, the form brings itself to the front, can start
 * the email once and runs the pending action once. The static QR helpers build a query-style
 * string of report identifiers, UTC times, version, login hash and branch, then render it with
 * QRCoder.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using DentalGUIHelper;
using DentalConfig.Utils;
using System.Drawing;
using QRCoder;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Web;
using Application = System.Windows.Forms.Application;
namespace DentalConfig
{
    /// <summary>
    /// The send URL is kept in the check box Tag. The getters below return defaults when the check
    /// box is null, so they work before the controls exist.
    /// </summary>
    public class ErrorReportBox : Form
    {
        /// <summary>
        /// Used by BringWindowToFrontSoon after Activate to push the dialog into the foreground.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Version text shared by the title bar and the QR content. Fields stay null when
        /// GetExecutableInformation fails before it reaches them.
        /// </summary>
        public struct ExecutableInformation
        {
            public string ProdName { get; set; }
            public string ExecutableNameAndMajorMinorEngineBuild { get; set; }
            public string ExecutableNameAndMajorMinorEngineBuildShort { get; set; }
        }

        /// <summary>
        /// Report identifiers passed to the QR code. When this is null, GetQRCodeContent falls back
        /// to shared metadata and the current time.
        /// </summary>
        ErrorReportTraceabilityMetaData ErrorReportTraceabilityMetaData;
        /// <summary>
        /// One-shot callback consumed by the Shown handler, which clears it before running it.
        /// </summary>
        internal Action ActionToDoASAP;
        /// <summary>
        /// Written by ShowWrittenCrashReportFileLocation and read by the explorer button. An empty
        /// value means there is no file to show.
        /// </summary>
        string _CrashReportFile;
        /// <summary>
        /// Optional pairs that UpdateErrorContent appends under the error text as "key:value"
        /// lines.
        /// </summary>
        public NameValueCollection nvData;

        public ErrorReportBox()
        {
            InitializeComponent();
            // The initial check state comes from the shared default. The SendURL setter and
            // UpdateErrorContent uncheck it again when no usable URL is present.
            checkBoxAllowSend.Checked = ErrorReporting.SendURLCheckedByDefault;
            // The handler removes itself, so its work happens only on the first showing.
            this.Shown += ErrorReportBox_Shown;
        }

        public ErrorReportBox(ErrorReportTraceabilityMetaData errorReportTraceabilityMetaData) : this()
        {
            // The constructor is chained to the parameterless one, so the controls exist before
            // the metadata is stored.
            ErrorReportTraceabilityMetaData = errorReportTraceabilityMetaData;
        }

        private void ErrorReportBox_Shown(object sender, EventArgs e)
        {
            // Activation is queued through BeginInvoke, so it takes effect after this handler
            // returns.
            BringWindowToFrontSoon();
            this.Shown -= ErrorReportBox_Shown;

            // When this flag is set, the mail client is started immediately, just as if the email
            // button had been pressed.
            if (ErrorReporting.SBFD)
            {
                buttonEmail_Click(null, null);
            }

            // The action is copied and the field cleared first, so a repeated Shown cannot run it
            // a second time.
            Action action = ActionToDoASAP;
            ActionToDoASAP = null;
            if (action != null)
            {
                // Any exception from the action is swallowed so the dialog itself is not
                // disturbed.
                void safeActionToDoASAP()
                {
                    try
                    {
                        action();
                    }
                    catch (Exception) { }
                }

                // The action runs synchronously in these cases: a recovery is running, there is no
                // WPF application or dispatcher, or shutdown has begun. In each case a queued call
                // might never be processed.
                if (ErrorReporting.WindowsErrorReportingInterface.RecoveryProcedureRunning || System.Windows.Application.Current == null
                    || System.Windows.Application.Current.Dispatcher == null
                    || System.Windows.Application.Current.Dispatcher.HasShutdownStarted
                    || ConfigBase.HasHardShutdownStarted)
                {
                    // assume that a hard shutdown has been requested
                    safeActionToDoASAP();
                }
                else
                {
                    // after this modal Shown event has been processed otherwise safeActionToDoASAP
                    // with IsDialogOpen will be executed too quickly
                    try
                    {
                        // Input priority queues the action behind the current Shown processing. If
                        // BeginInvoke throws, the action is dropped.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(safeActionToDoASAP), DispatcherPriority.Input);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary> call only manually because the form will most likely be already open </summary>
        public void UpdateErrorContent()
        {
            // Nothing is filled in when the controls were never created.
            if (checkBoxAllowSend == null)
            {
                return;
            }

            // Sending is enabled only for a URL longer than four characters. Otherwise the box is
            // forced unchecked and disabled.
            if (SendURL != null && SendURL.Length > 4)
            {
                checkBoxAllowSend.Enabled = true;
            }
            else
            {
                checkBoxAllowSend.Checked = false;
                checkBoxAllowSend.Enabled = false;
            }

            var exeInfo = GetExecutableInformation();

            Text = $"{exeInfo.ProdName} {ErrorReporting.ErrorReportHeader} {exeInfo.ExecutableNameAndMajorMinorEngineBuild}";
            checkBoxAllowSend.Text = UIHelper.GetMinRagged(ErrorReporting.ErrorReportSendQuestion, 2);
            labelError.Text = ErrorReporting.ErrorOccured;
            labelAdditional.Text = ErrorReporting.ErrorAdditionalInfo;
            labelCorruptedDataHint.Text = ErrorReporting.ErrorCorruptedDataHint;

            if (ErrorReporting.WarningImageStream != null)
            {
                try
                {
                    // The shared stream is rewound first because earlier reads leave its position
                    // advanced.
                    ErrorReporting.WarningImageStream.Seek(0, SeekOrigin.Begin);
                    WarningImageBox.Image = new Bitmap(ErrorReporting.WarningImageStream);
                    WarningImageBox.Visible = true;
                }
                catch (Exception)
                {
                    // A stream that cannot be decoded only hides the image and does not fail the
                    // dialog.
                    WarningImageBox.Visible = false;
                }
            }
            else
            {
                WarningImageBox.Visible = false;
            }

            // The email button appears only when a recipient address is configured.
            if (ErrorReporting.ErrorEmail != null && ErrorReporting.ErrorEmail.Length > 0)
            {
                buttonEmail.Visible = true;
            }
            else
            {
                buttonEmail.Visible = false;
            }

            buttonShowInExplorer.Text = UIHelper.GetMinRagged(ErrorReporting.ErrorReportOpenInExplorer, 2);
            buttonCopy.Text = ErrorReporting.ErrorReportCopyToClipboard;
            buttonEmail.Text = ErrorReporting.ErrorReportEmailButton;
            // The text is built as ErrorText, a blank separator line, then one line per metadata
            // entry.
            StringBuilder result = new StringBuilder("");

            if (ErrorText != null)
            {
                result.Append(ErrorText).Append(Environment.NewLine);
            }

            try
            {
                if (nvData != null)
                {
                    result.Append($"{Environment.NewLine}{Environment.NewLine}");

                    // Entries are appended in collection order. A failing entry is skipped and the
                    // rest are still written.
                    for (int i = 0; i < nvData.Count; i++)
                    {
                        try
                        {
                            result.Append($"{nvData.GetKey(i)}:{nvData.Get(i)}{Environment.NewLine}");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Only a non-empty ErrorText is replaced by the combined text, so copy and email later
            // include the metadata lines. With no error text, the built metadata is discarded and
            // the box reads "Unknown Error".
            if (ErrorText != null && ErrorText.Length > 0)
            {
                ErrorText = result.ToString();
                textBoxError.Text = ErrorText;
            }
            else
            {
                textBoxError.Text = "Unknown Error";
            }

            if (ErrorReporting.ErrorOccuredInCurrentSessionImageStream != null)
            {
                try
                {
                    ErrorReporting.ErrorOccuredInCurrentSessionImageStream.Seek(0, SeekOrigin.Begin);
                    ErrorOccuredInCurrentSessionImageBox.Image = new Bitmap(ErrorReporting.ErrorOccuredInCurrentSessionImageStream);
                    ErrorOccuredInCurrentSessionImageBox.Visible = true;
                    ErrorOccuredInCurrentSessionImageBox.SizeMode = PictureBoxSizeMode.AutoSize;
                    // The image is aligned to the right edge of the top panel, 10 pixels below the
                    // user text box. An image 32 wide sits 50 pixels left of
                    // flowLayoutPanel2.Right; one 80 wide sits 80 pixels left.
                    ErrorOccuredInCurrentSessionImageBox.Location = new Point(flowLayoutPanel2.Right - Math.Max(ErrorOccuredInCurrentSessionImageBox.Width, 50), textBoxAdditional.Bottom + 10);
                    ErrorOccuredInCurrentSessionImageBox.BringToFront();
                }
                catch (Exception)
                {
                    ErrorOccuredInCurrentSessionImageBox.Visible = false;
                }
            }
            else
            {
                ErrorOccuredInCurrentSessionImageBox.Visible = false;
            }

            // Exceptions are requested from GetQRCode but caught below, so any QR failure just
            // hides the picture box.
            if (ErrorReporting.QRCodeEnabled)
            {
                try
                {
                    (var bitmap, _) = GetQRCode(ErrorReportTraceabilityMetaData, true);
                    // A null or zero-width bitmap means no content could be produced, so the box
                    // is hidden.
                    if (bitmap != null && bitmap.Width > 0)
                    {
                        pictureBoxQRCode.SizeMode = PictureBoxSizeMode.StretchImage;
                        pictureBoxQRCode.Image = bitmap;
                        pictureBoxQRCode.Visible = true;
                    }
                    else
                    {
                        pictureBoxQRCode.Visible = false;
                    }

                }
                catch (Exception)
                {
                    pictureBoxQRCode.Visible = false;
                }
            }
            else
            {
                pictureBoxQRCode.Visible = false;
            }
        }

        /// <summary>
        /// Builds the info from settings and the running assembly. An exception partway through
        /// returns whatever fields were filled so far.
        /// </summary>
        public static ExecutableInformation GetExecutableInformation()
        {
            var result = new ExecutableInformation();
            try
            {
                result.ProdName = ConfigBase.ApplicationSettings.VendorProductName;
                var prodNameAndVersion = ConfigBase.ApplicationSettings.VendorProductNameAndVersion;
                if (!string.IsNullOrWhiteSpace(prodNameAndVersion))
                {
                    // The name-with-version setting, when not blank, replaces the plain product
                    // name.
                    result.ProdName = prodNameAndVersion;
                }

                // Falls back to the calling assembly when no entry assembly is available.
                var assembly = (Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly() : Assembly.GetCallingAssembly());

                result.ExecutableNameAndMajorMinorEngineBuildShort = assembly.GetName().Name + " " + assembly.GetName().Version?.ToString();
                result.ExecutableNameAndMajorMinorEngineBuild = " (" + result.ExecutableNameAndMajorMinorEngineBuildShort + ")";

                var branchName = AppHelper._BuildInfo_GetBranchName(null);
                // The branch is appended only when the version text does not already contain it.
                if (!string.IsNullOrWhiteSpace(branchName) && !result.ExecutableNameAndMajorMinorEngineBuild.Contains(branchName))
                {
                    result.ExecutableNameAndMajorMinorEngineBuild = result.ExecutableNameAndMajorMinorEngineBuild + " BranchName: " + branchName;
                }
            }
            catch (Exception)
            {
                //ignore
            }
            return result;
        }

        /// <summary>
        /// Mandatory identifiers and UTC times come first, then optional parts only when present,
        /// and the result is cut to the configured maximum. On failure it traces, then rethrows or
        /// returns null depending on throwsExceptionOnError.
        /// </summary>
        public static string GetQRCodeContent(ErrorReportTraceabilityMetaData errorReportTraceabilityMetaData, bool throwsExceptionOnError)
        {
            try
            {
                var exeInfo = GetExecutableInformation();

                // 1) Guid of the whole dump creation is the same for the whole start of the appplication and all crashes (unique for each application start)
                // 2) start time of the application as it can't be queried any other way
                var dumpGuid = ErrorReporting.StartGuid;
                var applicationStartTime = ErrorReporting.StartTime;

                // 3) Guid of the current crash report
                string errorReportGuid = null;
                DateTime now = DateTime.Now;
                if (errorReportTraceabilityMetaData != null)
                {
                    errorReportGuid = errorReportTraceabilityMetaData.ErrorReportGuid;
                    // A report time stored in the metadata wins over the current time, so the same
                    // report always gives the same timestamp.
                    now = errorReportTraceabilityMetaData.ErrorReportNow ?? now;
                }

                if (string.IsNullOrEmpty(errorReportGuid))
                {
                    // If the metadata object has no report guid, the shared metadata value is
                    // used. A null value is written as an empty parameter by the interpolation.
                    errorReportGuid = ErrorReporting.GetMetaData("ErrorReportGuid");
                }

                // Invariant UTC formatting keeps the text independent of culture and time zone.
                // For example, a local time of 14:05:09 at UTC+2 on a given day becomes
                // "…-12-05-09".
                var qrContent = $"welnodorError&ER={errorReportGuid}&ERT={now.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}&S={dumpGuid}&ST={applicationStartTime.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}";

                // now adding optional values (otherwise shorter codes would be with empty params in between)

                // 4) executable name and version
                qrContent += "&EX=" + HttpUtility.UrlEncode(exeInfo.ExecutableNameAndMajorMinorEngineBuildShort);

                // 5) login state and user hash
                var errorReportLoginStatus = ErrorReporting.GetMetaData("WebPortalClient.LoginStatus");
                // If no current user hash is present, the last known hash is used and the status
                // is forced to "false".
                var errorReportLoginUserHash = ErrorReporting.GetMetaData("WebPortalClient.LoginUserHash");
                if (string.IsNullOrWhiteSpace(errorReportLoginUserHash))
                {
                    // fall back to the hash of the last login
                    errorReportLoginUserHash = ErrorReporting.GetMetaData("WebPortalClient.LoginUserHashLast");
                    if (!string.IsNullOrWhiteSpace(errorReportLoginUserHash))
                    {
                        errorReportLoginStatus = "false";
                    }
                }

                // Hash and status are emitted only when some hash exists. A status of "True" in
                // any letter case becomes LS=1; anything else, including null, becomes LS=0.
                if (!string.IsNullOrWhiteSpace(errorReportLoginUserHash))
                {
                    if (errorReportLoginStatus != null && errorReportLoginStatus.ToLowerInvariant() == "true")
                    {
                        errorReportLoginStatus = "1";
                    }
                    else
                    {
                        errorReportLoginStatus = "0";
                    }

                    qrContent += "&LH=" + errorReportLoginUserHash;
                    qrContent += "&LS=" + errorReportLoginStatus;
                }

                // 6) branch name
                var branchName = AppHelper._BuildInfo_GetBranchName(null);
                // The branch is added only when it is non-blank, not already in the version text
                // and not a release branch.
                if (!string.IsNullOrWhiteSpace(branchName) && !exeInfo.ExecutableNameAndMajorMinorEngineBuildShort.Contains(branchName) && !AppHelper._BuildInfo_CheckForReleaseBranch(false, null))
                {
                    qrContent += "&BR=" + HttpUtility.UrlEncode(branchName);
                }

                // 7) application name
                if (!string.IsNullOrWhiteSpace(ConfigBase.ApplicationSettings.VendorProductName))
                {
                    qrContent += "&PN=" + HttpUtility.UrlEncode(ConfigBase.ApplicationSettings.VendorProductName);
                }

                // The optional parts sit at the end, so truncation removes them first. For
                // example, a 230-character string with a limit of 200 loses its last 30
                // characters.
                int maxLen = ErrorReporting.QRCodeMaxLetters;
                // make sure string does not exceed max length for given QR code version
                if (qrContent.Length > maxLen)
                {
                    qrContent = qrContent.Substring(0, maxLen);
                }

                return qrContent;
            }
            catch (Exception e)
            {
                // The full exception is traced before the decision to rethrow.
                Trace.WriteLine("ErrorReportQRCodeError:" + e);
                if (throwsExceptionOnError)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Content is requested with throwing turned off, so content failures return (null, null)
        /// even when throwsExceptionOnError is true. Only rendering failures can be rethrown.
        /// </summary>
        public static (Bitmap Bitmap, string QRContent) GetQRCode(ErrorReportTraceabilityMetaData errorReportTraceabilityMetaData, bool throwsExceptionOnError)
        {
            try
            {
                var qrContent = GetQRCodeContent(errorReportTraceabilityMetaData, false);

                if (qrContent == null)
                    return (null, null);

                // Generator, code data and renderer are disposed here. The returned Bitmap is not,
                // so the caller owns it.
                using (var qrGenerator = new QRCodeGenerator())
                using (var qrCodeData = qrGenerator.CreateQrCode(qrContent, QRCodeGenerator.ECCLevel.H, true, false, QRCodeGenerator.EciMode.Utf8, ErrorReporting.QRCodeVersion))
                using (var qrCode = new QRCode(qrCodeData))
                {
                    // Each QR module is drawn as a square QRCodePixelPerModule pixels wide, which
                    // sets the bitmap size.
                    return (qrCode.GetGraphic(ErrorReporting.QRCodePixelPerModule), qrContent);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("ErrorReportQRCodeError:" + e);
                if (throwsExceptionOnError)
                {
                    throw;
                }
            }

            return (null, null);
        }

        private void buttonShowInExplorer_Click(object sender, EventArgs e)
        {
            // Without a recorded path, the button hides itself instead of doing anything.
            if (!string.IsNullOrEmpty(_CrashReportFile))
            {
                bool success = false;
                try
                {
                    if (FileUtil.OpenFileInExplorer(_CrashReportFile, null))
                    {
                        success = true;
                    }
                }
                catch (Exception)
                {
                }

                if (!success)
                {
                    // If the explorer call returns false or throws, the path is shown in a message
                    // box instead.
                    MessageBox.Show("Crash report is there: " + Environment.NewLine + _CrashReportFile);
                }
            }
            else
            {
                buttonShowInExplorer.Visible = false;
            }
        }

        /// <summary>
        /// May be called from any thread. A true saveIsStillRunning shows the button disabled until
        /// a later call with false or null.
        /// </summary>
        public void ShowWrittenCrashReportFileLocation(string crashReportFile, bool? saveIsStillRunning)
        {
            try
            {
                if (InvokeRequired)
                {
                    // The call re-posts itself to the UI thread with the same arguments, and the
                    // else branch runs there.
                    BeginInvoke(new Action<string, bool?>(ShowWrittenCrashReportFileLocation), crashReportFile, saveIsStillRunning);
                }
                else
                {
                    _CrashReportFile = crashReportFile;
                    if (string.IsNullOrEmpty(crashReportFile))
                    {
                        buttonShowInExplorer.Visible = false;
                    }
                    else
                    {
                        buttonShowInExplorer.Visible = true;
                        // Only an explicit true disables the button. Both false and null enable
                        // it.
                        if (saveIsStillRunning == true)
                        {
                            buttonShowInExplorer.Enabled = false;
                        }
                        else
                        {
                            buttonShowInExplorer.Enabled = true;
                        }
                    }

                    try
                    {
                        // Messages are pumped so the button change paints at once even while the
                        // UI thread is otherwise busy.
                        Application.DoEvents();
                    }
                    catch (Exception) { }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Stored in the check box Tag. Reading it returns null when the Tag is not a string.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String SendURL
        {
            get
            {
                if (checkBoxAllowSend != null)
                {
                    return checkBoxAllowSend.Tag as string;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                checkBoxAllowSend.Tag = value;
                // Null or shorter than 4 characters disables and unchecks the box. Otherwise the
                // box is enabled and its check state is left unchanged.
                if (value == null || value.Length < 4)
                {
                    checkBoxAllowSend.Enabled = false;
                    checkBoxAllowSend.Checked = false;
                }
                else
                {
                    checkBoxAllowSend.Enabled = true;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SendURLChecked
        {
            get
            {
                if (checkBoxAllowSend != null)
                {
                    return checkBoxAllowSend.Checked;
                }
                else
                {
                    return false;
                }
            }

            set
            {
                if (checkBoxAllowSend != null)
                {
                    checkBoxAllowSend.Checked = value;
                }
            }
        }

        /// <summary>
        /// The free-text comment the user types, appended to copy and email output.
        /// </summary>
        public String UserText
        {
            get { return textBoxAdditional.Text; }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // OK means sending is both allowed and possible. A disabled box yields Cancel even if
            // it stayed checked.
            DialogResult = checkBoxAllowSend.Enabled && checkBoxAllowSend.Checked ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        public TextBox textBoxAdditional;
        string _ErrorText;
        private IContainer components;
        private CheckBox checkBoxAllowSend;
        private TextBox textBoxError;
        private Label labelError;
        private Button buttonCopy;
        private Button buttonEmail;
        private Button buttonShowInExplorer;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button button1;
        private Label labelAdditional;
        private Label labelCorruptedDataHint;
        private PictureBox WarningImageBox;
        private PictureBox ErrorOccuredInCurrentSessionImageBox;
        private FlowLayoutPanel flowLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel3;
        private FlowLayoutPanel flowLayoutPanel4;
        private FlowLayoutPanel flowLayoutPanel5;
        private PictureBox pictureBoxQRCode;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ErrorText
        {
            get
            {
                return _ErrorText;
            }
            set
            {
                _ErrorText = value;
            }
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            // The clipboard text has the error, a blank line, a "User comment:" heading, then the
            // user text.
            ClipboardHelper.SetClipboardData(ErrorText + "\n\nUser comment:\n" + UserText, true);
        }

        private void buttonEmail_Click(object sender, EventArgs e)
        {
            // Null texts become the literal "null" so the escaping step always receives a string.
            SendEMailErrorReport(ErrorText ?? "null", UserText ?? "null");
        }

        /// <summary>
        /// Percent-escapes text of any length by splitting it into chunks below the length that
        /// Uri.EscapeDataString rejects on .NET Framework.
        /// </summary>
        private static string UriEscapeDataString(string data)
        {
            int len = data.Length;

            // use fast path
            if (len < 32766)
            {
                // Short input is escaped in a single call.
                return Uri.EscapeDataString(data);
            }

            // exceptional case: large data

            var result = new System.Text.StringBuilder(len + (len / 4));

            int pos = 0;
            while (pos < len)
            {
                // For example, 70000 characters are escaped as chunks of 32766, 32766 and 4468,
                // concatenated in order.
                int nextPos = Math.Min(pos + 32766, len);
                int subLen = nextPos - pos;
                string subStr = data.Substring(pos, subLen);

                result.Append(Uri.EscapeDataString(subStr));

                pos = nextPos;
            }

            return result.ToString();
        }

        /// <summary>
        /// Makes at most two attempts. The first uses the full body; the second truncates it.
        /// Success breaks the loop, and any caught exception leads to the second attempt.
        /// </summary>
        private void SendEMailErrorReport(string errorText, string userText)
        {
            string escErrorText = UriEscapeDataString(errorText);
            string escUserText = UriEscapeDataString(userText);

            for (int iTryCount = 0; iTryCount < 2; iTryCount++)
            {
                var tryCountIsMoreThanOne = iTryCount > 0;
                string mailToProcessStart = null;
                try
                {
                    if (tryCountIsMoreThanOne)
                    {
                        // Microsoft advises to not use mailto with more than 2,000 characters:
                        // https://learn.microsoft.com/en-us/previous-versions/office/developer/office-2007/cc764916(v=office.12)?redirectedfrom=MSDN#how-big-can-my-email-message-be-when-i-use-mailto
                        const int maxUserTextCount = 2000;
                        // The user text is capped at 2000 escaped characters, and the rest of the
                        // 30000 budget goes to the error text. With 5000 characters of user text,
                        // the error text keeps 28000.
                        var userTextCount = Math.Min(escUserText.Length, maxUserTextCount);

                        const int maxMailSizeCount = 30000; // Windows has other mailto character limit within a certain version
                        int maxCountErrorText = maxMailSizeCount - userTextCount;
                        if (escErrorText.Length > maxCountErrorText)
                        {
                            const string tooLongText = @" [...]";
                            // An escaped " [...]" marks the cut so the reader can see the text was
                            // shortened.
                            escErrorText = escErrorText.Substring(0, maxCountErrorText) + Uri.EscapeDataString(tooLongText);
                        }

                        const int maxCountUserText = maxUserTextCount;
                        if (escUserText.Length > maxCountUserText)
                        {
                            const string tooLongText = @" [...]";
                            escUserText = escUserText.Substring(0, maxCountUserText) + Uri.EscapeDataString(tooLongText);
                        }
                    }

                    var nl = Environment.NewLine;
                    // Every part of the body is escaped separately before joining, and the subject
                    // is always "Error".
                    var body = escErrorText + Uri.EscapeDataString(nl + nl + @"User comment:" + nl) + escUserText;
                    mailToProcessStart = string.Format("mailto:{0}?subject={1}&body={2}",
                        ErrorReporting.ErrorEmail,
                        @"Error",
                        body);
                    // Shell execution hands the mailto URI to the system's default mail handler.
                    Process.Start(new ProcessStartInfo(mailToProcessStart) { UseShellExecute = true });
                    break;
                }
                catch (Win32Exception win32Err) when (win32Err.ErrorCode == -2147467259 && win32Err.NativeErrorCode == 2)
                {
                    // this is the genuine (intentional) fail case to know "the mail body was too long"
                    if (tryCountIsMoreThanOne)
                    {
                        // On the second attempt, the full exception and the attempted URI are
                        // traced.
                        Trace.WriteLine("ErrorStartingMailToProcess(" + win32Err + ". MAILTOPROCESSSTART=" + mailToProcessStart + ")");
                    }
                    else
                    {
                        Trace.WriteLine($@"Unable to call mailto (ErrorCode = {win32Err.ErrorCode}, NativeErrorCode = {win32Err.NativeErrorCode}). The body might exceed the maximum length. Retrying with a reduced body length.");
                    }
                }
                catch (Exception ex)
                {
                    // Other failures are also traced with the URI. The loop still goes on to the
                    // truncated attempt if this was the first one.
                    Trace.WriteLine("ErrorStartingMailToProcess(" + ex + ". MAILTOPROCESSSTART=" + mailToProcessStart + ")");
                }
            }
        }

        /// <summary>
        /// Wired by the designer. It has no effect, so check changes are only read through
        /// SendURLChecked.
        /// </summary>
        private void checkBoxAllowSend_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Defers activation to the form's message loop. Any failure, including a missing handle,
        /// is ignored.
        /// </summary>
        private void BringWindowToFrontSoon()
        {
            try
            {
                BeginInvoke(new Action(() =>
                {
                    try
                    {
                        Activate();
                    }
                    catch
                    {
                        // ignore
                    }

                    try
                    {
                        // SetForegroundWindow is called only when a non-zero handle is available,
                        // after Activate has run.
                        if (Handle != IntPtr.Zero)
                        {
                            SetForegroundWindow(Handle);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }));
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// The designer's components container is disposed only on explicit disposal, then the base
        /// form releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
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
            this.pictureBoxQRCode = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorOccuredInCurrentSessionImageBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WarningImageBox)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel5.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBoxAllowSend
            // 
            this.checkBoxAllowSend.AutoSize = true;
            this.checkBoxAllowSend.Location = new System.Drawing.Point(202, 11);
            this.checkBoxAllowSend.Margin = new System.Windows.Forms.Padding(4, 11, 4, 4);
            this.checkBoxAllowSend.Name = "checkBoxAllowSend";
            this.checkBoxAllowSend.Size = new System.Drawing.Size(135, 19);
            this.checkBoxAllowSend.TabIndex = 0;
            this.checkBoxAllowSend.Text = "AllowSendToInternet";
            this.checkBoxAllowSend.UseVisualStyleBackColor = true;
            this.checkBoxAllowSend.CheckedChanged += new System.EventHandler(this.checkBoxAllowSend_CheckedChanged);
            // 
            // textBoxError
            // 
            this.textBoxError.Location = new System.Drawing.Point(4, 148);
            this.textBoxError.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxError.Multiline = true;
            this.textBoxError.Name = "textBoxError";
            this.textBoxError.ReadOnly = true;
            this.textBoxError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxError.Size = new System.Drawing.Size(1124, 419);
            this.textBoxError.TabIndex = 1;
            this.textBoxError.WordWrap = false;
            // 
            // labelError
            // 
            this.labelError.AutoSize = true;
            this.labelError.Location = new System.Drawing.Point(4, 0);
            this.labelError.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(92, 15);
            this.labelError.TabIndex = 2;
            this.labelError.Text = "AnErrorOccured";
            // 
            // buttonCopy
            // 
            this.buttonCopy.Location = new System.Drawing.Point(4, 4);
            this.buttonCopy.Margin = new System.Windows.Forms.Padding(4);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(96, 37);
            this.buttonCopy.TabIndex = 3;
            this.buttonCopy.Text = "copy";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // buttonShowInExplorer
            // 
            this.buttonShowInExplorer.AutoSize = true;
            this.buttonShowInExplorer.Location = new System.Drawing.Point(345, 4);
            this.buttonShowInExplorer.Margin = new System.Windows.Forms.Padding(4);
            this.buttonShowInExplorer.Name = "buttonShowInExplorer";
            this.buttonShowInExplorer.Size = new System.Drawing.Size(194, 40);
            this.buttonShowInExplorer.TabIndex = 5;
            this.buttonShowInExplorer.Text = "Open in Explorer...";
            this.buttonShowInExplorer.UseVisualStyleBackColor = true;
            this.buttonShowInExplorer.Visible = false;
            this.buttonShowInExplorer.Click += new System.EventHandler(this.buttonShowInExplorer_Click);
            // 
            // buttonEmail
            // 
            this.buttonEmail.Location = new System.Drawing.Point(108, 4);
            this.buttonEmail.Margin = new System.Windows.Forms.Padding(4);
            this.buttonEmail.Name = "buttonEmail";
            this.buttonEmail.Size = new System.Drawing.Size(86, 37);
            this.buttonEmail.TabIndex = 4;
            this.buttonEmail.Text = "email";
            this.buttonEmail.UseVisualStyleBackColor = true;
            this.buttonEmail.Click += new System.EventHandler(this.buttonEmail_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.buttonCopy);
            this.flowLayoutPanel1.Controls.Add(this.buttonEmail);
            this.flowLayoutPanel1.Controls.Add(this.checkBoxAllowSend);
            this.flowLayoutPanel1.Controls.Add(this.buttonShowInExplorer);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(307, 684);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(550, 48);
            this.flowLayoutPanel1.TabIndex = 5;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // ErrorOccuredInCurrentSessionImageBox
            // 
            this.ErrorOccuredInCurrentSessionImageBox.Location = new System.Drawing.Point(6, 69);
            this.ErrorOccuredInCurrentSessionImageBox.Margin = new System.Windows.Forms.Padding(6);
            this.ErrorOccuredInCurrentSessionImageBox.Name = "ErrorOccuredInCurrentSessionImageBox";
            this.ErrorOccuredInCurrentSessionImageBox.Size = new System.Drawing.Size(60, 51);
            this.ErrorOccuredInCurrentSessionImageBox.TabIndex = 11;
            this.ErrorOccuredInCurrentSessionImageBox.TabStop = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(18, 688);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 4, 47, 4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(163, 37);
            this.button1.TabIndex = 5;
            this.button1.Text = "Close";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBoxAdditional
            // 
            this.textBoxAdditional.Location = new System.Drawing.Point(22, 619);
            this.textBoxAdditional.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxAdditional.Multiline = true;
            this.textBoxAdditional.Name = "textBoxAdditional";
            this.textBoxAdditional.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxAdditional.Size = new System.Drawing.Size(954, 47);
            this.textBoxAdditional.TabIndex = 6;
            // 
            // labelAdditional
            // 
            this.labelAdditional.AutoSize = true;
            this.labelAdditional.Location = new System.Drawing.Point(10, 596);
            this.labelAdditional.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelAdditional.Name = "labelAdditional";
            this.labelAdditional.Size = new System.Drawing.Size(83, 15);
            this.labelAdditional.TabIndex = 7;
            this.labelAdditional.Text = "AdditionalText";
            // 
            // labelCorruptedDataHint
            // 
            this.labelCorruptedDataHint.AutoSize = true;
            this.labelCorruptedDataHint.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelCorruptedDataHint.Location = new System.Drawing.Point(4, 15);
            this.labelCorruptedDataHint.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCorruptedDataHint.MaximumSize = new System.Drawing.Size(826, 196);
            this.labelCorruptedDataHint.Name = "labelCorruptedDataHint";
            this.labelCorruptedDataHint.Size = new System.Drawing.Size(108, 15);
            this.labelCorruptedDataHint.TabIndex = 8;
            this.labelCorruptedDataHint.Text = "CorruptedDataHint";
            // 
            // WarningImageBox
            // 
            this.WarningImageBox.Location = new System.Drawing.Point(6, 6);
            this.WarningImageBox.Margin = new System.Windows.Forms.Padding(6);
            this.WarningImageBox.Name = "WarningImageBox";
            this.WarningImageBox.Size = new System.Drawing.Size(60, 51);
            this.WarningImageBox.TabIndex = 9;
            this.WarningImageBox.TabStop = false;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel3);
            this.flowLayoutPanel2.Controls.Add(this.textBoxError);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(14, 14);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(1135, 579);
            this.flowLayoutPanel2.TabIndex = 10;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel5);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel4);
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(4, 4);
            this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(1118, 136);
            this.flowLayoutPanel3.TabIndex = 12;
            // 
            // flowLayoutPanel5
            // 
            this.flowLayoutPanel5.Controls.Add(this.WarningImageBox);
            this.flowLayoutPanel5.Controls.Add(this.ErrorOccuredInCurrentSessionImageBox);
            this.flowLayoutPanel5.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel5.Location = new System.Drawing.Point(4, 4);
            this.flowLayoutPanel5.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new System.Drawing.Size(72, 133);
            this.flowLayoutPanel5.TabIndex = 14;
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel4.Controls.Add(this.labelError);
            this.flowLayoutPanel4.Controls.Add(this.labelCorruptedDataHint);
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(84, 4);
            this.flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new System.Drawing.Size(1035, 133);
            this.flowLayoutPanel4.TabIndex = 13;
            this.flowLayoutPanel4.WrapContents = false;
            // 
            // pictureBoxQRCode
            // 
            this.pictureBoxQRCode.Location = new System.Drawing.Point(984, 583);
            this.pictureBoxQRCode.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBoxQRCode.Name = "pictureBoxQRCode";
            this.pictureBoxQRCode.Size = new System.Drawing.Size(168, 168);
            this.pictureBoxQRCode.TabIndex = 13;
            this.pictureBoxQRCode.TabStop = false;
            // 
            // ErrorReportBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1153, 750);
            this.Controls.Add(this.pictureBoxQRCode);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.labelAdditional);
            this.Controls.Add(this.textBoxAdditional);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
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
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQRCode)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
