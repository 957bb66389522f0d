/*
 * Renders one notification as a bubble control and chooses its brushes.
 * NotificationBorderBackgroundBrushConverter maps a bound Notification to the major or normal
 * background or border brush from application resources. SolverenNotificationBubble caches the
 * Notification from its DataContext on first use and starts that notification's fade storyboard
 * once the bubble has a size and the main window is not minimized. It pauses the fade while the
 * pointer is over the bubble, and on a click it animates itself to zero opacity and height and
 * marks the notification seen. A bubble whose height becomes zero is hidden, and its notification
 * is removed from SolverenNotification.Default.
 */
using DentalGUIHelper;
using EnumerableExtensions;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalConfig
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
    public class NotificationBorderBackgroundBrushConverter : IValueConverter
    {
        /// <summary>
        /// IsBorder picks which brush pair is returned. A notification flagged MajorNotification
        /// gets the major brush of that pair; anything else, including null or a non-Notification
        /// value, gets the normal brush.
        /// </summary>
        public bool IsBorder { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Resources are looked up on every conversion, so replaced brushes are picked up the
            // next time a binding re-evaluates. A missing key, or a resource that is not a
            // SolidColorBrush, yields null.
            var BackgroundMajor = Application.Current.TryFindResource("SolverenNotificationMajorBackgroundBrush") as SolidColorBrush;
            var BorderMajor = Application.Current.TryFindResource("SolverenNotificationMajorBorderBrush") as SolidColorBrush;
            var Background = Application.Current.TryFindResource("SolverenNotificationBackgroundBrush") as SolidColorBrush;
            var Border = Application.Current.TryFindResource("SolverenNotificationBorderBrush") as SolidColorBrush;
            if (Background == null)
            {
                BackgroundMajor = new SolidColorBrush(Colors.Gray);
            }
            if (Border == null)
            {
                BorderMajor = new SolidColorBrush(Colors.Gray);
            }
            // Major brushes fall back to the normal ones, so resources that define only the normal
            // keys still colour major notifications.
            if (BackgroundMajor == null)
            {
                BackgroundMajor = Background;
            }
            if (BorderMajor == null)
            {
                BorderMajor = Border;
            }
            if (value != null)
            {
                var notification = value as Notification;
                // For example, with IsBorder true and the MajorNotification flag set, the result
                // is the major border brush; with the flag clear it is the normal border brush.
                if (notification != null && notification.AdditionalFlag.HasFlag(Notification.NotificationFlag.MajorNotification))
                {
                    if (IsBorder)
                    {
                        return BorderMajor as SolidColorBrush;
                    }
                    return BackgroundMajor as SolidColorBrush;
                }
            }
            if (IsBorder)
            {
                return Border as SolidColorBrush;
            }
            return Background as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way: Binding.DoNothing tells WPF to leave the source untouched.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Interaction logic for SolverenNotificationBubble.xaml
    /// </summary> 
    public partial class SolverenNotificationBubble : UserControl
    {
        #region Dependency Properties

        #region Bubble Border Corner Radius

        /// <summary>
        /// Property definition for the Bubble Border Corner Radius.
        /// </summary>
        public static readonly DependencyProperty BubbleBorderCornerRadiusProperty = DependencyProperty.Register(
                                   "BubbleBorderCornerRadius",
                                   typeof(CornerRadius),
                                   typeof(SolverenNotificationBubble),
                                   new PropertyMetadata(new CornerRadius(0), OnBubbleBorderCornerRadiusPropertyChanged));

        /// <summary>
        /// Corner radius of the bubble border
        /// </summary>
        [Description("Corner radius of the bubble border")]
        public CornerRadius BubbleBorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BubbleBorderCornerRadiusProperty); }
            set { SetValue(BubbleBorderCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Static event handler triggered when <see cref="BubbleBorderCornerRadius"/> CornerRadius changes
        /// </summary>
        /// <param name="source">Calling Dependency Object.</param>
        /// <param name="e">Event Arguments.</param>
        private static void OnBubbleBorderCornerRadiusPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var rateControl = source as SolverenNotificationBubble;
            if (rateControl == null)
            {
                return;
            }

            // The value is pushed straight onto the BubbleBorder element. The callback runs only
            // on a change, so the default CornerRadius(0) is never applied and the border keeps
            // its markup radius until a value is set.
            if (e.NewValue is CornerRadius)
            {
                var cornerRadius = (CornerRadius)e.NewValue;
                rateControl.BubbleBorder.CornerRadius = cornerRadius;
            }
        }

        #endregion Bubble Border Corner Radius

        #region Bubble Tail Visibility

        /// <summary>
        /// Visibility of the bubble tail
        /// </summary>
        [Description("Visibility of the bubble tail")]
        public Visibility BubbleTailVisibility
        {
            // This is a plain CLR wrapper around BubbleTail, not a dependency property, so it
            // cannot be the target of a binding or a style setter.
            get { return this.BubbleTail.Visibility; }
            set { this.BubbleTail.Visibility = value; }
        }

        #endregion Bubble Tail Visibility

#pragma warning restore SA1204

        #endregion Dependency Properties

        #region Properties

        /// <summary>
        /// Disable mouse over, mouse leave, mouse enter and loaded event which consists if the fade in/out and hide effect
        /// </summary>
        [Description("Disable mouse over, mouse leave, mouse enter and loaded event which consists if the fade in/out and hide effect")]
        public bool DisableAllMouseAndLoadedEvents
        {
            get { return _disableAllMouseAndLoadedEvents; }
            set
            {
                _disableAllMouseAndLoadedEvents = value;
                // Only a value of true acts: it detaches the five handlers. Setting the property
                // back to false does not re-attach them.
                if(_disableAllMouseAndLoadedEvents)
                {
                    this.SizeChanged -= this.NotificationGrid_OnSizeChanged;
                    this.Loaded -= this.NotificationGrid_OnLoaded;
                    this.MouseEnter -= this.NotificationGrid_OnMouseEnter;
                    this.MouseLeave -= this.NotificationGrid_OnMouseLeave;
                    this.MouseDown -= this.NotificationGrid_OnMouseDown;
                }
            }
        }

        #endregion Properties

        public SolverenNotificationBubble()
        {
            this.InitializeComponent();
            this.CheckForDataContext();
        }

        private Notification _notification;
        private bool _disableAllMouseAndLoadedEvents;
        private bool _initStoryBoardCalled;

        /// <summary>
        /// Caches the first Notification found in DataContext and keeps it even if DataContext
        /// later changes. The constructor call succeeds only if DataContext is already set;
        /// otherwise each handler retries here and returns early while it yields false.
        /// </summary>
        private bool CheckForDataContext()
        {
            if (_notification != null)
            {
                return true;
            }
            if (_notification == null)
            {
                var notification = this.DataContext as Notification;
                if (notification != null)
                {
                    _notification = notification;
                    return true;
                }
            }
            return false;
        }

        private void NotificationGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!CheckForDataContext())
            {
                return;
            }

            // Zero height is the bubble's collapsed end state, as after the click animation. The
            // bubble is hidden, and the notification with the same Id is removed from the shared
            // list.
            if (e.NewSize.Height == 0)
            {
                this.Visibility = Visibility.Hidden;
                SolverenNotification.Default.RemoveNotification(SolverenNotification.Default.Notifications().FirstOrDefault(n => n.Id == this._notification.Id), false);
            }
            else
            {
                var sourceElement = sender as FrameworkElement;
                // _initStoryBoardCalled lets the fade start only once per bubble. A minimized main
                // window postpones the start to ParentWindow_OnStateChanged.
                if (sourceElement != null && !_initStoryBoardCalled && Application.Current.MainWindow != null &&
                    Application.Current.MainWindow.WindowState != WindowState.Minimized)

                {
                    this._initStoryBoardCalled = true;
                    this._notification.InitFadeStoryboard(sourceElement);
                }
            }

            var window = Application.Current.MainWindow;
            if (window != null)
            {
                // Removing before adding keeps a single StateChanged subscription however often
                // the size changes.
                window.StateChanged -= ParentWindow_OnStateChanged;
                window.StateChanged += ParentWindow_OnStateChanged;
            }
        }

        private void ParentWindow_OnStateChanged(object sender, EventArgs e)
        {
            // Starts the postponed fade when the main window leaves the minimized state, unless a
            // size change has already started it.
            if (!_initStoryBoardCalled && Application.Current.MainWindow != null &&
                    Application.Current.MainWindow.WindowState != WindowState.Minimized)

            {
                _initStoryBoardCalled = true;
                this._notification.InitFadeStoryboard(this);
            }
        }

        private void NotificationGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Top corners are squared and bottom corners copy the bubble's, so the action bar fits
            // the bubble's bottom edge; a bubble radius of (8,8,8,8) gives the bar (0,0,8,8). This
            // runs even when events are disabled, because it comes before the disable check.
            ActionBarItemsControlBackgroundBorder.CornerRadius = new CornerRadius(0, 0, BubbleBorder.CornerRadius.BottomRight, BubbleBorder.CornerRadius.BottomLeft);

            if (_disableAllMouseAndLoadedEvents)
            {
                return;
            }

            if (CheckForDataContext() &&
                sender is FrameworkElement &&
                _notification.NotificationCommands.IsNullOrEmpty())
            {
                // The action bar is collapsed when the notification has no commands (null or
                // empty).
                ActionBarItemsControlBackgroundBorder.Visibility = Visibility.Collapsed;
            }
        }

        private void NotificationGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (CheckForDataContext())
            {
                // Hovering holds the notification's fade, and the leave handler below resumes it.
                this._notification.PauseFade();
            }
        }

        private void NotificationGrid_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (CheckForDataContext())
            {
                this._notification.ResumeFade();
            }
        }

        private void NotificationGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckForDataContext())
            {
                // Fades opacity from 1 to 0 and shrinks Height from ActualHeight to 0, each over
                // one second. A height of zero is the case the size-change handler handles by
                // hiding the bubble and removing the notification.
                Storyboard storyboard = new Storyboard();

                DoubleAnimation da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
                storyboard.Children.Add(da);
                this.BeginStoryboard(storyboard);

                da = new DoubleAnimation(this.ActualHeight, 0, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTargetProperty(da, new PropertyPath("Height"));
                storyboard.Children.Add(da);
                this.BeginStoryboard(storyboard);

                if (_notification != null)
                {
                    // Marks the notification seen and lets the bell, if one exists, refresh its
                    // badge.
                    _notification.NotificationSeen = true;
                    NotificationBell.InstanceBell?.UpdateBadge();
                }
            }
        }

        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            if(CheckForDataContext())
            {
                var horizontalLine = Environment.NewLine + "----------------------------------------------------------------------" + Environment.NewLine;
                // Clipboard text is the header, a dashed rule on its own line, then the message.
                // Other gets no prefix, Error gets the translated Error label, and every other
                // type gets the translated Warning label.
                if (_notification.MessageType == Notification.NotificationType.Other)
                {
                    Clipboard.SetText(_notification.Title + horizontalLine + _notification.Message);
                }
                else
                {
                    var message = _notification.MessageType == Notification.NotificationType.Error ? (ConfigBase.Translation["Error"] + " | " + _notification.Title) : (ConfigBase.Translation["Warning"]+ " | " + _notification.Title);
                    Clipboard.SetText(message + horizontalLine + _notification.Message);
                }
            }
        }
    }
}
