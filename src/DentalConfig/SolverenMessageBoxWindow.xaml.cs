/*
 * Builds a whole message box in its constructor. It sets the title and description texts, a
 * 48-pixel icon found by keyword, and optional extra content from a template and data. It colors
 * the title by status, applies the MessageBoxOptions flags, and adds one button per answer of the
 * MessageBoxButton. Each button stores its answer in Result and closes the window. The
 * MessageBoxImage constructor turns the image into a keyword through the static map, and
 * IconKeywordToMessageBoxImage goes the other way. After the first render,
 * SetScrollViewerMaxHeightForScreen caps the scroller so the box fits its screen. Derived windows
 * can override IsMoveable to turn off dragging and change how the height is limited.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
    /// <summary>
    /// The window of SolverenMessageBox: icon, title, text, optional extra content (a data
    /// template with its data) and the buttons of a MessageBoxButton. Result holds the answer.
    /// </summary>
    public partial class SolverenMessageBoxWindow : Window
    {
        /// <summary>
        /// MessageBoxImage has alias members of equal value (Hand and Stop for Error, Exclamation
        /// for Warning, Asterisk for Information), so those map here too. None maps to no entry.
        /// </summary>
        private static readonly Dictionary<MessageBoxImage, string> _iconKeywords = new Dictionary<MessageBoxImage, string>
        {
            { MessageBoxImage.Error, "Error.SolverenMessageBox" },
            { MessageBoxImage.Warning, "Exclamation.SolverenMessageBox" },
            { MessageBoxImage.Question, "Question.SolverenMessageBox" },
            { MessageBoxImage.Information, "Asterix.SolverenMessageBox" },
        };

        /// <summary>
        /// Converts the image to a keyword and delegates; an unmapped image gives "", which means
        /// no icon.
        /// </summary>
        public SolverenMessageBoxWindow(string description, string title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, DataTemplate dataTemplate, object data, SolverenMessageGroupBox.SolverenMessageGroupBoxStatus status, SolverenMessageBoxSetting setting = null)
            : this(description, title, MessageBoxImageToIconKeyword(icon), button, defaultResult, options, dataTemplate, data, status, setting)
        {
        }

        public SolverenMessageBoxWindow(string description, string title, string iconKeyword, MessageBoxButton button, MessageBoxResult defaultResult, MessageBoxOptions options, DataTemplate dataTemplate, object data, SolverenMessageGroupBox.SolverenMessageGroupBoxStatus status, SolverenMessageBoxSetting setting = null)
        {
            // Must run first, because it creates the named elements (messageTitle, buttonPanel and
            // the others) that the following lines set.
            InitializeComponent();
            Setting = setting;
            Status = status;

            Title = title ?? "";
            messageTitle.Text = title ?? "";
            // An empty title collapses the heading, and the window caption becomes "".
            messageTitle.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
            messageDescription.Text = description ?? "";

            var iconSource = string.IsNullOrEmpty(iconKeyword) ? null : ConfigBase.Icon[iconKeyword];
            // When no image source comes back, the icon area collapses instead of leaving an empty
            // gap.
            if (iconSource != null)
            {
                messageIconRecoloredPresenter.Content = new Image { Source = iconSource, Width = 48, Height = 48 };
            }
            else
            {
                messageIconRecoloredPresenter.Visibility = Visibility.Collapsed;
            }

            // Either a template or data alone is enough to show the extra content area.
            if (dataTemplate != null || data != null)
            {
                messageExtraContent.ContentTemplate = dataTemplate;
                messageExtraContent.Content = data;
                messageExtraContent.Visibility = Visibility.Visible;
            }

            // Any other status leaves the title in the color set by the markup.
            switch (status)
            {
                case SolverenMessageGroupBox.SolverenMessageGroupBoxStatus.Negative:
                    messageTitle.Foreground = Brushes.Firebrick;
                    break;
                case SolverenMessageGroupBox.SolverenMessageGroupBoxStatus.Positive:
                    messageTitle.Foreground = Brushes.ForestGreen;
                    break;
            }

            // The options are flags and may be combined, so each flag is tested on its own.
            if ((options & MessageBoxOptions.RtlReading) != 0)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
            if ((options & MessageBoxOptions.RightAlign) != 0)
            {
                messageDescription.TextAlignment = TextAlignment.Right;
            }
            // Either of these two flags only makes the box topmost.
            if ((options & (MessageBoxOptions.DefaultDesktopOnly | MessageBoxOptions.ServiceNotification)) != 0)
            {
                Topmost = true;
            }

            // closing the window without a button is the answer of the cancelling button
            switch (button)
            {
                case MessageBoxButton.OK:
                    Result = MessageBoxResult.OK;
                    // AddButton calls run left to right, and buttonPanel's child count tells
                    // AddButton which button is first.
                    AddButton(MessageBoxResult.OK, "OK", defaultResult, true);
                    break;
                case MessageBoxButton.OKCancel:
                    // For example, with OKCancel, Escape triggers the IsCancel Cancel button, and
                    // closing by the title bar keeps this preset Cancel.
                    Result = MessageBoxResult.Cancel;
                    AddButton(MessageBoxResult.OK, "OK", defaultResult, false);
                    AddButton(MessageBoxResult.Cancel, "Cancel", defaultResult, true);
                    break;
                case MessageBoxButton.YesNo:
                    Result = MessageBoxResult.No;
                    AddButton(MessageBoxResult.Yes, "Yes", defaultResult, false);
                    AddButton(MessageBoxResult.No, "No", defaultResult, true);
                    break;
                case MessageBoxButton.YesNoCancel:
                    Result = MessageBoxResult.Cancel;
                    AddButton(MessageBoxResult.Yes, "Yes", defaultResult, false);
                    AddButton(MessageBoxResult.No, "No", defaultResult, false);
                    AddButton(MessageBoxResult.Cancel, "Cancel", defaultResult, true);
                    break;
            }

            // Runs after rendering, when the Actual sizes that the height limit relies on are
            // known.
            ContentRendered += (sender, e) => SetScrollViewerMaxHeightForScreen(IsMoveable, this, messageScroller, mainBorder, messageTitle);
        }

        private void AddButton(MessageBoxResult result, string keyword, MessageBoxResult defaultResult, bool isCancel)
        {
            var button = new Button
            {
                Content = ConfigBase.Translation[keyword],
                MinWidth = 90,
                Margin = new Thickness(8, 0, 0, 0),
                IsCancel = isCancel,
                // without a default answer the first button is the default
                IsDefault = defaultResult == result || (defaultResult == MessageBoxResult.None && buttonPanel.Children.Count == 0),
            };
            // Stores the answer before closing, so the value is set when ShowDialog returns.
            button.Click += (sender, e) =>
            {
                Result = result;
                Close();
            };
            buttonPanel.Children.Add(button);
        }

        /// <summary>
        /// The setter is protected so that derived windows can also set the answer.
        /// </summary>
        public MessageBoxResult Result { get; protected set; }

        public SolverenMessageBoxSetting Setting { get; }

        public SolverenMessageGroupBox.SolverenMessageGroupBoxStatus Status { get; }

        /// <summary>
        /// A moveable box is dragged by its background and sized to its content.
        /// </summary>
        public virtual bool IsMoveable
        {
            get { return true; }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove throws unless the left button is pressed, so the button state is checked
            // first.
            if (IsMoveable && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Icon keyword of a MessageBoxImage ("Error.SolverenMessageBox", ...); "" for None.
        /// </summary>
        public static string MessageBoxImageToIconKeyword(MessageBoxImage icon)
        {
            return _iconKeywords.TryGetValue(icon, out string keyword) ? keyword : "";
        }

        /// <summary>
        /// The MessageBoxImage of an icon keyword (its part before the first dot names it:
        /// "Error", "Exclamation"/"Warning", "Question", "Asterix"/"Information"); None otherwise.
        /// </summary>
        public static MessageBoxImage IconKeywordToMessageBoxImage(string iconKeyword)
        {
            if (string.IsNullOrEmpty(iconKeyword))
            {
                return MessageBoxImage.None;
            }
            // A keyword without a dot is used whole; for example, "Error.SolverenMessageBox" gives
            // "error". Matching ignores case.
            var name = iconKeyword.Split('.')[0];
            switch (name.ToLowerInvariant())
            {
                case "error":
                // Besides the names in the summary, the alias names "hand", "stop" and "asterisk"
                // are also accepted.
                case "hand":
                case "stop":
                    return MessageBoxImage.Error;
                case "exclamation":
                case "warning":
                    return MessageBoxImage.Warning;
                case "question":
                    return MessageBoxImage.Question;
                case "asterix":
                case "asterisk":
                case "information":
                    return MessageBoxImage.Information;
                default:
                    return MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Limits the scrolling content so that the whole box fits on its screen: a moveable box
        /// on the working area of its screen, a maximized (overlay) one inside the window less the
        /// transparency margins. The parts around the scroller (title, buttons, border) keep their
        /// size.
        /// </summary>
        public static void SetScrollViewerMaxHeightForScreen(bool isMoveable, Window window, ScrollViewer scrollViewer, Border mainBorder, TextBlock title)
        {
            // Without a window or a scroller there is nothing to measure or limit.
            if (window == null || scrollViewer == null)
            {
                return;
            }
            double available;
            if (isMoveable)
            {
                var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                var workingArea = System.Windows.Forms.Screen.FromHandle(handle).WorkingArea;
                var dpi = VisualTreeHelper.GetDpi(window);
                // The working area is in device pixels and is divided by the DPI scale to get WPF
                // units. For example, 1040 pixels at 150% gives about 693.
                available = workingArea.Height / dpi.DpiScaleY;
            }
            else
            {
                // The overlay case loses the transparency margin at both the top and the bottom.
                available = window.ActualHeight - 2 * ConfigBase.ApplicationSettings.SolverenMessageBoxMinTransparencyMargin;
            }
            double outer = mainBorder != null ? mainBorder.ActualHeight : window.ActualHeight;
            // Everything that is not the scroller; for example, a border of 400 around a scroller
            // of 300 gives 100.
            double fixedParts = Math.Max(0, outer - scrollViewer.ActualHeight);
            double minimum = title != null && title.IsVisible ? title.ActualHeight : 0;
            // The floor is 50 or the visible title's height, whichever is larger. For example, 693
            // minus 100 gives 593, while 120 minus 100 gives 20, which is raised to at least 50.
            scrollViewer.MaxHeight = Math.Max(Math.Max(minimum, 50), available - fixedParts);
        }
    }
}
