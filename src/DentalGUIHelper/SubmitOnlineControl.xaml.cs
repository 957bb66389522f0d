/*
 * Backs a control through which the user sends the current error report online, optionally with
 * their own text; it can also show a QR code with a translated title and tooltip.
 * SubmitOnlineCommand creates its RelayCommand once and reuses it. Running the command calls
 * SubmitOnline, which records usage statistics and a session event and then posts
 * SubmitOnlineErrorData together with the user text. It reports success or failure through a
 * notification plus a further statistics entry and session event. SubmitOnlineErrorData should be
 * set before the command runs; otherwise the report's guid and time read as null.
 */
using DentalConfig;
using welnodor.Maintenance;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for SubmitOnlineControl.xaml
    /// </summary>
    public partial class SubmitOnlineControl :
        UserControl
    {
        /// <summary>
        /// Holds the text typed by the user; SubmitOnline reads it through the private wrapper
        /// below.
        /// </summary>
        static readonly DependencyProperty SubmitOnlineUserTextProperty =
            DependencyProperty.Register(
                nameof(SubmitOnlineUserText),
                typeof(string),
                typeof(SubmitOnlineControl),
                new PropertyMetadata(null));

        string _qrCodeTitle;
        RelayCommand _submitOnlineCommand;

        public BitmapSource QRImage { get; init; }

        public string QRImageContent { get; init; }

        /// <summary>
        /// True only when an image was supplied, so the QR section can be shown conditionally.
        /// </summary>
        public bool HasQRCodeImage => QRImage != null;

        /// <summary>
        /// When unset, the title comes from the "SolverenNotificationQRCodeTitleDefault" translation,
        /// falling back to the built-in English text if that is missing or blank. A set value is
        /// treated as a translation key and looked up on every read.
        /// </summary>
        public string QRCodeTitle
        {
            get
            {
                if (_qrCodeTitle == null)
                {
                    string fallback = "";
                    return
                        ConfigBase.Translation.TryTranslate("SolverenNotificationQRCodeTitleDefault", out fallback) && !string.IsNullOrWhiteSpace(fallback) ? fallback :
                        "QR Code, required for technical support";
                }

                // A title that has been set is a translation key, not literal text, and is
                // translated on each read.
                return ConfigBase.Translation[_qrCodeTitle];
            }
            set
            {
                _qrCodeTitle = value;
            }
        }

        public string QRCodeTitleToolTip
        {
            get
            {
                string fallback = null;
                // When the tooltip translation is missing or blank, QRImageContent itself is
                // passed in as the translation key.
                return
                    ConfigBase.Translation.TryTranslate("SolverenNotificationQRCodeTitleDefault.ToolTip", out fallback) && !string.IsNullOrWhiteSpace(fallback) ? fallback :
                    ConfigBase.Translation[QRImageContent];
            }
        }

        public NameValueCollection SubmitOnlineErrorData { get; set; }

        private string SubmitOnlineUserText
        {
            get => GetValue(SubmitOnlineUserTextProperty) as string;
            set => SetValue(SubmitOnlineUserTextProperty, value);
        }

        public ICommand SubmitOnlineCommand
        {
            get
            {
                // Created on first read and returned from then on, so every binding sees the same
                // command instance.
                _submitOnlineCommand = _submitOnlineCommand ?? new RelayCommand(SubmitOnline);
                return _submitOnlineCommand;
            }
        }

        public SubmitOnlineControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, the command's call returns once the first await begins, while the post
        /// and notification finish later.
        /// </summary>
        private async void SubmitOnline(object parameter)
        {
            string StartGuid = DentalConfig.ErrorReporting.StartGuid;
            // The null-conditional reads leave both values null when no error data is set; string
            // interpolation then renders them as empty text.
            string ErrorGuid = SubmitOnlineErrorData?.Get("ErrorReportGuid");
            string ErrorTime = SubmitOnlineErrorData?.Get("NowTimeStampUtc");

            SolverenAppInfo.StatisticsLogUsage(nameof(SubmitOnlineControl));
            var submittedText = "";
            // Whitespace-only text counts as none: the report is marked as sent without text, and
            // no WithText statistics entry is logged.
            if (!string.IsNullOrWhiteSpace(SubmitOnlineUserText))
            {
                SolverenAppInfo.StatisticsLogUsage($"{nameof(SubmitOnlineControl)}.WithText");
                submittedText = $"{nameof(SubmitOnlineControl)}_UserSubmitOnlineText: {SubmitOnlineUserText}";
            }
            else
            {
                submittedText = $"{nameof(SubmitOnlineControl)}_UserSubmitOnlineWithoutText";
            }  
            // Logged before posting, so the session record shows the attempt even when the post
            // fails.
            DentalConfig.ErrorReporting.AddSessionEvent($"{nameof(SubmitOnlineControl)}_UserSubmitOnlineText(ErrorGuid=\"{ErrorGuid}\", ErrorTime=\"{ErrorTime}\", Text=\"{submittedText}\")");

            // The holder spans both the post and the notification and is disposed when the block
            // ends.
            using (new HourGlassHolder())
            {
                // The returned bool alone picks the branch. Both branches show a notification with
                // the start guid, error guid and time, then log statistics and a session event
                // with a matching suffix.
                if (!await DentalConfig.ErrorReporting.DoPostErrorInformationManuallyAsync(SubmitOnlineErrorData, submittedText))
                {
                    SolverenNotification.Show(
                        ConfigBase.Translation.StringFormat("SubmitOnlineControl.SubmitButton.Failed.Description", StartGuid, ErrorGuid, ErrorTime),
                        "SubmitOnlineControl.SubmitButton.Failed",
                        MessageBoxImage.Error,
                        true);
                    SolverenAppInfo.StatisticsLogUsage($"{nameof(SubmitOnlineControl)}.Failed");
                    DentalConfig.ErrorReporting.AddSessionEvent($"{nameof(SubmitOnlineControl)}_UserSubmitOnlineTextFailed(ErrorGuid=\"{ErrorGuid}\", ErrorTime=\"{ErrorTime}\", Text=\"{submittedText}\")");
                }
                else
                {
                    SolverenNotification.Show(
                        ConfigBase.Translation.StringFormat("SubmitOnlineControl.SubmitButton.Succeeded.Description", StartGuid, ErrorGuid, ErrorTime),
                        "SubmitOnlineControl.SubmitButton.Succeeded",
                        MessageBoxImage.Information,
                        true);
                    SolverenAppInfo.StatisticsLogUsage($"{nameof(SubmitOnlineControl)}.Succeeded");
                    DentalConfig.ErrorReporting.AddSessionEvent($"{nameof(SubmitOnlineControl)}_UserSubmitOnlineTextSucceeded(ErrorGuid=\"{ErrorGuid}\", ErrorTime=\"{ErrorTime}\", Text=\"{submittedText}\")");
                }
            }
        }
    }
}
