using System;
using System.Windows;
using System.Windows.Media.Animation;
using DentalConfig;
using GalaSoft.MvvmLight;

namespace DentalGUIHelper
{
    /// <summary>
    /// Base of <see cref="Notification"/>: holds the message text and runs the fade of the element
    /// that shows it. The element stays fully visible for the reading time, fades out, and then
    /// its height collapses to 0; the notification bubble removes its notification when its height
    /// reaches 0.
    /// </summary>
    public class FadingMessageContainer : ObservableObject
    {
        private static readonly TimeSpan FadeOutDuration = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan CollapseDuration = TimeSpan.FromMilliseconds(300);

        protected string _message;

        private Storyboard _fadeStoryboard;
        private FrameworkElement _fadeElement;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    RaisePropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// The time the message stays fully visible: SolverenNotificationHideAfterSeconds, or
        /// longer when reading its words at SolverenNotificationsWordsPerMinuteReadingTime takes
        /// longer.
        /// </summary>
        private TimeSpan VisibleDuration
        {
            get
            {
                double seconds = ConfigBase.ApplicationSettings.SolverenNotificationHideAfterSeconds;
                int wordsPerMinute = ConfigBase.ApplicationSettings.SolverenNotificationsWordsPerMinuteReadingTime;
                if (wordsPerMinute > 0 && !string.IsNullOrWhiteSpace(_message))
                {
                    int words = _message.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
                    seconds = Math.Max(seconds, words * 60.0 / wordsPerMinute);
                }
                return TimeSpan.FromSeconds(Math.Max(0, seconds));
            }
        }

        /// <summary>
        /// Starts the fade on the element that shows this message, replacing a fade that runs on
        /// another element.
        /// </summary>
        public void InitFadeStoryboard(FrameworkElement element)
        {
            StopAndDetachAnimation();
            if (element == null)
                return;

            _fadeElement = element;
            _fadeStoryboard = CreateStoryboard(element, VisibleDuration, FadeOutDuration);
            _fadeStoryboard.Begin(element, HandoffBehavior.SnapshotAndReplace, true);
        }

        public void PauseFade()
        {
            if (_fadeStoryboard != null)
                _fadeStoryboard.Pause(_fadeElement);
        }

        public void ResumeFade()
        {
            if (_fadeStoryboard != null)
                _fadeStoryboard.Resume(_fadeElement);
        }

        /// <summary>
        /// Shows the message fully again and starts its fade from the beginning.
        /// </summary>
        public void StopAndRestartAnimation()
        {
            if (_fadeElement != null)
                InitFadeStoryboard(_fadeElement);
        }

        /// <summary>
        /// Skips the remaining visible time and collapses the element at once.
        /// </summary>
        public void StartCollapseAnimation()
        {
            FrameworkElement element = _fadeElement;
            StopAndDetachAnimation();
            if (element == null)
                return;

            _fadeElement = element;
            _fadeStoryboard = CreateStoryboard(element, TimeSpan.Zero, TimeSpan.Zero);
            _fadeStoryboard.Begin(element, HandoffBehavior.SnapshotAndReplace, true);
        }

        /// <summary>
        /// Stops the fade and releases the element; its opacity and height return to their own
        /// values.
        /// </summary>
        public void StopAndDetachAnimation()
        {
            if (_fadeStoryboard != null && _fadeElement != null)
            {
                _fadeStoryboard.Stop(_fadeElement);
                _fadeStoryboard.Remove(_fadeElement);
            }
            _fadeStoryboard = null;
            _fadeElement = null;
        }

        private static Storyboard CreateStoryboard(FrameworkElement element, TimeSpan visible, TimeSpan fadeOut)
        {
            var opacity = new DoubleAnimation(1, 0, new Duration(fadeOut)) { BeginTime = visible };
            Storyboard.SetTarget(opacity, element);
            Storyboard.SetTargetProperty(opacity, new PropertyPath(UIElement.OpacityProperty));

            // Height is NaN while it is sized by its content, so the collapse starts from the
            // height the element has now.
            var height = new DoubleAnimation(element.ActualHeight, 0, new Duration(CollapseDuration)) { BeginTime = visible + fadeOut };
            Storyboard.SetTarget(height, element);
            Storyboard.SetTargetProperty(height, new PropertyPath(FrameworkElement.HeightProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(opacity);
            storyboard.Children.Add(height);
            return storyboard;
        }
    }
}
