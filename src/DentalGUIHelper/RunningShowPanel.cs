/*
 * Stacks all children in the same area and shows one at a time, cross-fading their opacity. A
 * DispatcherTimer started on Loaded calls StartNextShowAnimation every ShowDurationPerChild
 * seconds. That call advances CurrentChildIndex, and the index's change callback fades the
 * previous child out and the new one in. Unloaded stops the timer, clears the animations and steps
 * the index back so the next load resumes on the same child. The panel can also add one TextBlock
 * per translation keyword starting with SourceTranslationKeyword, and each keyword change replaces
 * only those generated blocks.
 */
using DentalConfig.Extensions;
using EnumerableExtensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    public class RunningShowPanel : Panel
    {
        #region ShowDurationPerChild

        /// <summary>
        /// Seconds each child stays on screen, and also the timer interval; the default is 5.
        /// </summary>
        public static readonly DependencyProperty ShowDurationPerChildProperty =
            DependencyProperty.Register(
                "ShowDurationPerChild",
                typeof(double),
                typeof(RunningShowPanel),
                new PropertyMetadata(5.0)
                {
                    CoerceValueCallback = ShowDurationPerChild_CoerceValue,
                    PropertyChangedCallback = ShowDurationPerChild_Changed,
                });
        public double ShowDurationPerChild
        {
            get => (double)GetValue(ShowDurationPerChildProperty);
            set => SetValue(ShowDurationPerChildProperty, value);
        }
        /// <summary>
        /// Keeps the show time at 0.01 seconds or more: 0 or -3 become 0.01, 5 stays 5, and a
        /// non-double base value yields 0.01.
        /// </summary>
        private static object ShowDurationPerChild_CoerceValue(DependencyObject d, object baseValue)
        {
            if (baseValue is double showDurationPerChild)
            {
                return Math.Max(0.01, showDurationPerChild);
            }
            return 0.01;
        }
        private static void ShowDurationPerChild_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RunningShowPanel panel) return;
            // CrossFadeDuration is coerced against the show time, so a shorter show time must
            // re-check it. For example, a show time of 0.2 turns a cross-fade of 0.3 into 0.19.
            panel.CoerceValue(CrossFadeDurationProperty);
            // There is no timer before Loaded or after Unloaded; Loaded reads the current value
            // when it creates one.
            if (panel.Timer is null) return;

            panel.Timer.Interval = TimeSpan.FromSeconds(panel.ShowDurationPerChild);
        }

        #endregion

        #region CrossFadeDuration

        public static readonly DependencyProperty CrossFadeDurationProperty =
            DependencyProperty.Register(
                "CrossFadeDuration",
                typeof(double),
                typeof(RunningShowPanel),
                new PropertyMetadata(0.3)
                {
                    CoerceValueCallback = CrossFadeDuration_CoerceValue,
                });
        public double CrossFadeDuration
        {
            get => (double)GetValue(CrossFadeDurationProperty);
            set => SetValue(CrossFadeDurationProperty, value);
        }
        /// <summary>
        /// The cross-fade must be shorter than the show time so the show animation keeps a
        /// non-negative length. With a show time of 5, a cross-fade of 0.3 stays 0.3, 6 becomes
        /// 4.99, and -1 becomes 0. This is checked again whenever CrossFadeDuration or
        /// ShowDurationPerChild is set.
        /// </summary>
        private static object CrossFadeDuration_CoerceValue(DependencyObject d, object baseValue)
        {
            if (d is not RunningShowPanel panel || baseValue is not double crossFadeDuration)
            {
                return 0.0;
            }
            return panel.ShowDurationPerChild > crossFadeDuration ? Math.Max(0, crossFadeDuration) : (panel.ShowDurationPerChild - 0.01);
        }

        #endregion

        #region VerticalContentAlignment

        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register(
                "VerticalContentAlignment",
                typeof(VerticalAlignment),
                typeof(RunningShowPanel),
                new FrameworkPropertyMetadata(VerticalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsArrange)
                {
                    PropertyChangedCallback = VerticalContentAlignment_Changed,
                });
        public VerticalAlignment VerticalContentAlignment
        {
            get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty);
            set => SetValue(VerticalContentAlignmentProperty, value);
        }
        /// <summary>
        /// Writes the alignment into every FrameworkElement child currently present.
        /// </summary>
        private static void VerticalContentAlignment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RunningShowPanel panel) return;
            foreach (var child in panel.Children.Cast<UIElement>())
            {
                if (child is FrameworkElement frameworkElement)
                {
                    frameworkElement.VerticalAlignment = panel.VerticalContentAlignment;
                }
            }
        }

        #endregion

        #region HorizontalContentAlignment

        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register(
                "HorizontalContentAlignment",
                typeof(HorizontalAlignment),
                typeof(RunningShowPanel),
                new FrameworkPropertyMetadata(HorizontalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsArrange)
                {
                    PropertyChangedCallback = HorizontalContentAlignment_Changed,
                });
        public HorizontalAlignment HorizontalContentAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }
        /// <summary>
        /// Horizontal counterpart of VerticalContentAlignment_Changed.
        /// </summary>
        private static void HorizontalContentAlignment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RunningShowPanel panel) return;
            foreach (var child in panel.Children.Cast<UIElement>())
            {
                if (child is FrameworkElement frameworkElement)
                {
                    frameworkElement.HorizontalAlignment = panel.HorizontalContentAlignment;
                }
            }
        }

        #endregion

        #region CurrentChildIndex

        /// <summary>
        /// Index of the child being shown, where -1 means none. StartNextShowAnimation sets it, and
        /// setting it directly triggers the same cross-fade.
        /// </summary>
        public static readonly DependencyProperty CurrentChildIndexProperty =
            DependencyProperty.Register(
                "CurrentChildIndex",
                typeof(int),
                typeof(RunningShowPanel),
                new PropertyMetadata(-1)
                {
                    PropertyChangedCallback = CurrentChildIndex_Changed,
                }
                );
        public int CurrentChildIndex
        {
            get => (int)GetValue(CurrentChildIndexProperty);
            set => SetValue(CurrentChildIndexProperty, value);
        }
        /// <summary>
        /// Runs the cross-fade for a change of index. It does nothing without children, for a
        /// negative index or before the panel is loaded, so a value set then takes effect only at
        /// the next change.
        /// </summary>
        private static void CurrentChildIndex_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RunningShowPanel panel) return;
            if (panel.Children.Count <= 0 ||
                panel.CurrentChildIndex < 0 ||
                !panel.IsLoaded)
            {
                return;
            }

            // A single child never fades: any index snaps to 0, and the child becomes fully opaque
            // with its animation removed. Setting 0 from another index re-enters this callback,
            // which takes this same branch.
            if (panel.Children.Count == 1)
            {
                panel.CurrentChildIndex = 0;
                panel.Children[0].BeginAnimation(OpacityProperty, null);
                panel.Children[0].Opacity = 1;
                return;
            }

            // Both indexes are clamped into range, so an old value of -1 fades out child 0. Going
            // from -1 to 0 with three children, child 0 first gets the fade-out and then the show
            // animation, which replaces it, so child 0 just fades in.
            var previousChildIndex = Math.Max(0, Math.Min((int)(e.OldValue), panel.Children.Count - 1));
            panel.Children[previousChildIndex]?.BeginAnimation(OpacityProperty, panel.GetFadeOutAnimation());

            var currentChildIndex = Math.Max(0, Math.Min(panel.CurrentChildIndex, panel.Children.Count - 1));
            panel.Children[currentChildIndex]?.BeginAnimation(OpacityProperty, panel.GetShowAnimation());
        }

        #endregion

        #region SourceTranslationKeyword

        public static readonly DependencyProperty SourceTranslationKeywordProperty =
            DependencyProperty.Register(
                "SourceTranslationKeyword",
                typeof(string),
                typeof(RunningShowPanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure)
            {
                PropertyChangedCallback = SourceTranslationKeyword_Changed,
            });
        public string SourceTranslationKeyword
        {
            get => (string)GetValue(SourceTranslationKeywordProperty);
            set => SetValue(SourceTranslationKeywordProperty, value);
        }
        /// <summary>
        /// A new keyword swaps the generated TextBlocks and makes the panel re-measure and
        /// re-arrange.
        /// </summary>
        private static void SourceTranslationKeyword_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not RunningShowPanel panel) return;

            panel.UpdateChildTextBoxes();
            panel.InvalidateMeasure();
            panel.InvalidateArrange();
        }

        /// <summary>
        /// Marker type: a Tag holding an instance of it identifies a TextBlock this panel
        /// generated. UpdateChildTextBoxes can then remove exactly those and keep children added by
        /// other means.
        /// </summary>
        class SourceTranslationKeywordTag
        {
        }
        private void UpdateChildTextBoxes()
        {
            // Walks backwards so each RemoveAt leaves the indexes still to be visited unchanged.
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is FrameworkElement frameworkElement && frameworkElement.Tag is SourceTranslationKeywordTag)
                    Children.RemoveAt(i);
            }

            // When IsNullOrEmpty reports the keyword as unset, only the removal above happens.
            if (SourceTranslationKeyword.IsNullOrEmpty()) return;

            // Matches by StartsWith, which with a string argument uses the current culture's
            // comparison; blocks are added in the order the keyword list yields them.
            var allKeywords = DentalConfig.ConfigBase.Translation.AllKeywordListInAnyOrder
                .Where(keyword => keyword.StartsWith(SourceTranslationKeyword));
            if (allKeywords.IsNullOrEmpty()) return;
            foreach (var keyword in allKeywords)
            {
                var textBlock = new System.Windows.Controls.TextBlock();
                // Starts hidden like every child, so only the show animation makes it visible.
                textBlock.Opacity = 0;
                textBlock.Text = DentalConfig.ConfigBase.Translation[keyword];
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.Tag = new SourceTranslationKeywordTag();

                Children.Add(textBlock);
            }
            // Advances at once so new content appears without waiting for a tick; the fade-in
            // itself only runs once the panel is loaded.
            StartNextShowAnimation();
        }
        #endregion

        public RunningShowPanel()
        {
            Unloaded += RunningShowPanel_Unloaded;
            Loaded += RunningShowPanel_Loaded;
        }
        /// <summary>
        /// Stepping the index back one makes the StartNextShowAnimation call in the next Loaded
        /// handler return to the child that was showing: index 2 becomes 1, then (1 + 1) % 3 = 2.
        /// From -1 the index becomes -2, and because the C# remainder keeps the dividend's sign,
        /// (-2 + 1) % 3 = -1, so the first show waits for a timer tick.
        /// </summary>
        private void RunningShowPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            CurrentChildIndex = CurrentChildIndex - 1;
            foreach (UIElement child in Children.Cast<UIElement>())
            {
                // Passing null removes each opacity animation, leaving only the child's
                // non-animated opacity and nothing running while unloaded.
                child.BeginAnimation(OpacityProperty, null);
            }

            // The timer is discarded, so the next Loaded creates a fresh one with a single Tick
            // handler.
            Timer?.Stop();
            Timer = null;
        }

        private DispatcherTimer? _timer;
        private DispatcherTimer? Timer
        {
            get => _timer;
            set => _timer = value;
        }

        /// <summary>
        /// Hides every child, starts the periodic timer and shows the next child immediately rather
        /// than after the first interval.
        /// </summary>
        private void RunningShowPanel_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (UIElement child in Children.Cast<UIElement>())
            {
                child.Opacity = 0;
            }

            Timer = Timer ?? new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(ShowDurationPerChild);
            Timer.Tick += (s, arg) =>
            {
                StartNextShowAnimation();
            };
            // Stopping before starting restarts the interval count, so the first tick comes a full
            // ShowDurationPerChild after the immediate show below.
            Timer.Stop();
            Timer.Start();
            StartNextShowAnimation();
        }

        /// <summary>
        /// Advances the show by one child. Zero children give index -1, one child is shown without
        /// animation, and more wrap around, so with three children 2 becomes 0. The single-child
        /// branch sets opacity itself because assigning 0 when the index is already 0 raises no
        /// change callback.
        /// </summary>
        private void StartNextShowAnimation()
        {
            if (Children.Count <= 0)
            {
                CurrentChildIndex = -1;
                return;
            }
            else if (Children.Count == 1)
            {
                CurrentChildIndex = 0;
                Children[0].BeginAnimation(OpacityProperty, null);
                Children[0].Opacity = 1;
                return;
            }
            CurrentChildIndex = (CurrentChildIndex + 1) % Children.Count;
        }

        /// <summary>
        /// Fade-in for the new child: opacity jumps to 0, eases to 1 over CrossFadeDuration, then
        /// stays at 1 through the end and afterwards under the default HoldEnd fill. With 5 and 0.3
        /// the animation lasts 4.7 seconds, and the first 0.3 of them are the fade.
        /// </summary>
        private AnimationTimeline GetShowAnimation()
        {
            var animation = new DoubleAnimationUsingKeyFrames();
            animation.Duration = TimeSpan.FromSeconds(ShowDurationPerChild - CrossFadeDuration);
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0));
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(CrossFadeDuration)), new CubicEase()));
            return animation;
        }

        /// <summary>
        /// Fade-out for the previous child over the same CrossFadeDuration. It starts together with
        /// the show animation, so the two overlap, and the default fill keeps the child at 0
        /// afterwards.
        /// </summary>
        private AnimationTimeline GetFadeOutAnimation()
        {
            var animation = new DoubleAnimation();
            animation.Duration = TimeSpan.FromSeconds(CrossFadeDuration);
            animation.From = 1;
            animation.To = 0;
            animation.EasingFunction = new ExponentialEase();
            return animation;
        }

        /// <summary>
        /// Every child is measured with the full available size, and because the children overlap
        /// the panel asks for the largest width and the largest height among them. For example,
        /// 100x20 and 60x40 give 100x40, and no children give 0x0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var resultSize = new Size(0, 0);
            foreach (UIElement child in Children.Cast<UIElement>())
            {
                if (child is FrameworkElement frameworkElement)
                {
                    // Alignment is pushed onto each child before measuring, which also covers
                    // children added after an alignment change.
                    frameworkElement.VerticalAlignment = this.VerticalContentAlignment;
                    frameworkElement.HorizontalAlignment = this.HorizontalContentAlignment;
                }
                child.Measure(availableSize);
                resultSize.Width = Math.Max(resultSize.Width, child.DesiredSize.Width);
                resultSize.Height = Math.Max(resultSize.Height, child.DesiredSize.Height);
            }
            return resultSize;
        }

        /// <summary>
        /// Each child keeps its desired size. Alignment only sets the offset, computed from
        /// finalSize. For example, with a final height of 100, a child 30 high centred
        /// vertically gets Y = 35.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (System.Windows.UIElement child in Children.Cast<UIElement>())
            {
                var rect = new System.Windows.Rect(child.DesiredSize);
                if (child is FrameworkElement frameworkElement)
                {
                    switch (this.VerticalContentAlignment)
                    {
                        case System.Windows.VerticalAlignment.Center:
                            rect.Y = ((finalSize.Height) / 2) - (frameworkElement.DesiredSize.Height / 2);
                            break;
                        case System.Windows.VerticalAlignment.Bottom:
                            rect.Y = finalSize.Height - frameworkElement.DesiredSize.Height;
                            break;
                        case VerticalAlignment.Stretch:
                            // Stretch fills the final height only when the child wants no height;
                            // otherwise the child keeps its desired height at Y = 0.
                            rect.Height = rect.Height <= 0 ? finalSize.Height : rect.Height;
                            break;
                        default:
                            rect.Y = 0;
                            break;
                    }
                    switch (this.HorizontalContentAlignment)
                    {
                        case System.Windows.HorizontalAlignment.Center:
                            rect.X = ((finalSize.Width) / 2) - (frameworkElement.DesiredSize.Width / 2);
                            break;
                        case System.Windows.HorizontalAlignment.Right:
                            // Example: with a final width of 200, a child 50 wide aligned Right
                            // gets X = 150.
                            rect.X = finalSize.Width - frameworkElement.DesiredSize.Width;
                            break;
                        case HorizontalAlignment.Stretch:
                            rect.Width = rect.Width <= 0 ? finalSize.Width : rect.Width;
                            break;
                        // Left leaves X at 0, because the rect starts at the origin.
                        default:
                            break;
                    }
                }

                // Every child gets a rect in the same area, so the children overlap and only their
                // opacity decides which one is seen.
                child.Arrange(rect);
            }
            // Always claims the full final size, whatever the children need.
            return finalSize;
        }

    }
}
