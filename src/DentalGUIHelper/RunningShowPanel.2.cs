/*
 * Cycles through the panel's children, showing one at a time by animating their opacity, and
 * stacks all of them in the same area. When loaded, a DispatcherTimer ticks every
 * ShowDurationPerChild seconds and calls StartNextShowAnimation, which advances CurrentChildIndex.
 * The change callback for that index fades the previous child out and plays the show animation on
 * the new one. The timer exists only between the Loaded and Unloaded events. Setting
 * SourceTranslationKeyword replaces the generated TextBlock children with one per translation
 * keyword that starts with the given prefix.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DentalConfig;
using DentalConfig.Extensions;
using EnumerableExtensions;

namespace DentalGUIHelper {
    public class RunningShowPanel : Panel {
        /// <summary>
        /// Backing field for Timer; it holds a timer only between the Loaded and Unloaded handlers
        /// and is null otherwise.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;

        public double ShowDurationPerChild {
            get { return (double)GetValue(ShowDurationPerChildProperty); }
            set { SetValue(ShowDurationPerChildProperty, value); }
        }
        public static readonly DependencyProperty ShowDurationPerChildProperty = DependencyProperty.Register("ShowDurationPerChild", typeof(double), typeof(RunningShowPanel), new PropertyMetadata(5.0) {
            CoerceValueCallback = ShowDurationPerChild_CoerceValue,
            PropertyChangedCallback = ShowDurationPerChild_Changed
        });
        /// <summary>
        /// Clamps the show time to at least 0.01 seconds, so the timer interval and the show
        /// animation's length stay positive; a non-double value becomes 0.01.
        /// </summary>
        private static object ShowDurationPerChild_CoerceValue(DependencyObject d, object baseValue) {
            return (baseValue is double) ? System.Math.Max(0.01, (double)baseValue) : 0.01;
        }
        private static void ShowDurationPerChild_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var obj = d as RunningShowPanel;
            // CrossFadeDuration depends on this value, so it is coerced again; a fade of 4 becomes
            // 1.99 when the show time drops to 2.
            obj?.CoerceValue(CrossFadeDurationProperty);
            // The timer is null while the panel is not loaded; the new interval is used from then
            // on.
            if (obj is not null && obj.Timer is not null) {
                obj.Timer.Interval = System.TimeSpan.FromSeconds(obj.ShowDurationPerChild);
            }
        }

        public double CrossFadeDuration {
            get { return (double)GetValue(CrossFadeDurationProperty); }
            set { SetValue(CrossFadeDurationProperty, value); }
        }
        public static readonly DependencyProperty CrossFadeDurationProperty = DependencyProperty.Register("CrossFadeDuration", typeof(double), typeof(RunningShowPanel), new PropertyMetadata(0.3) {
            CoerceValueCallback = CrossFadeDuration_CoerceValue
        });
        private static object CrossFadeDuration_CoerceValue(DependencyObject d, object baseValue) {
            var obj = d as RunningShowPanel;
            double val;
            if (obj is not null && baseValue is double) {
                val = (double)baseValue;
            } else {
                // A non-double value, or an owner that is not this panel, gives no cross-fade.
                return 0.0;
            }

            // Keeps the cross-fade shorter than the time each child is shown, so the show
            // animation's length ShowDurationPerChild - CrossFadeDuration stays positive. For
            // example, with a show time of 5 a fade of 6 becomes 4.99 and a fade of -1 becomes 0.
            // The value is re-coerced when CrossFadeDuration or ShowDurationPerChild is set.
            return (obj.ShowDurationPerChild > val) ? System.Math.Max(0, val) : (obj.ShowDurationPerChild - 0.01);
        }

        public VerticalAlignment VerticalContentAlignment {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(RunningShowPanel), new FrameworkPropertyMetadata(VerticalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsArrange) {
            PropertyChangedCallback = VerticalContentAlignment_Changed
        });
        /// <summary>
        /// Pushes the new alignment onto every FrameworkElement child; AffectsArrange then re-runs
        /// ArrangeOverride.
        /// </summary>
        private static void VerticalContentAlignment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var obj = d as RunningShowPanel;
            if (obj is null) {
                return;
            }

            foreach (var child in obj.Children.Cast<UIElement>()) {
                if (child is FrameworkElement fe) {
                    fe.VerticalAlignment = obj.VerticalContentAlignment;
                }
            }
        }

        public HorizontalAlignment HorizontalContentAlignment {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(RunningShowPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsArrange) {
            PropertyChangedCallback = HorizontalContentAlignment_Changed
        });
        private static void HorizontalContentAlignment_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var obj = d as RunningShowPanel;
            if (obj is null) {
                return;
            }

            foreach (var child in obj.Children.Cast<UIElement>()) {
                if (child is FrameworkElement fe) {
                    fe.HorizontalAlignment = obj.HorizontalContentAlignment;
                }
            }
        }

        /// <summary>
        /// Index of the child on show; -1 means none. Setting it directly also starts the fade
        /// animations once the panel is loaded.
        /// </summary>
        public int CurrentChildIndex {
            get { return (int)GetValue(CurrentChildIndexProperty); }
            set { SetValue(CurrentChildIndexProperty, value); }
        }
        public static readonly DependencyProperty CurrentChildIndexProperty = DependencyProperty.Register("CurrentChildIndex", typeof(int), typeof(RunningShowPanel), new PropertyMetadata(-1) {
            PropertyChangedCallback = CurrentChildIndex_Changed
        });
        private static void CurrentChildIndex_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var obj = d as RunningShowPanel;
            if (obj is null) {
                return;
            }

            // Nothing is animated before loading, with no children, or for a negative index such
            // as the -1 set when the children run out.
            if (obj.Children.Count <= 0 || obj.CurrentChildIndex < 0 || !obj.IsLoaded) {
                return;
            }

            // With a single child there is no cross-fade: its animation is removed so the local
            // Opacity of 1 takes effect, and it stays visible.
            if (obj.Children.Count == 1) {
                obj.CurrentChildIndex = 0;
                obj.Children[0].BeginAnimation(UIElement.OpacityProperty, null);
                obj.Children[0].Opacity = 1.0;
                return;
            }

            // 前の子要素は不透明度アニメーションでオフにする。
            int preIdx = System.Math.Max(0, System.Math.Min((int)e.OldValue, obj.Children.Count - 1));
            // The old index is clamped into range, so -1 or an index past a removed child still
            // names a real child. From -1 to 0 both indices are 0, and the show animation below
            // replaces this fade-out.
            obj.Children[preIdx]?.BeginAnimation(UIElement.OpacityProperty, obj.GetFadeOutAnimation());

            // CurrentChild を可視にして、表示アニメーションを開始する。
            int curIdx = System.Math.Max(0, System.Math.Min(obj.CurrentChildIndex, obj.Children.Count - 1));
            // Both animations run at the same time, so during CrossFadeDuration the old child
            // fades out while the new one fades in.
            obj.Children[curIdx]?.BeginAnimation(UIElement.OpacityProperty, obj.GetShowAnimation());
        }

        public string SourceTranslationKeyword {
            get { return (string)GetValue(SourceTranslationKeywordProperty); }
            set { SetValue(SourceTranslationKeywordProperty, value); }
        }
        public static readonly DependencyProperty SourceTranslationKeywordProperty = DependencyProperty.Register("SourceTranslationKeyword", typeof(string), typeof(RunningShowPanel), new PropertyMetadata(null) {
            PropertyChangedCallback = SourceTranslationKeyword_Changed
        });
        /// <summary>
        /// Rebuilds only the children this panel generated; children added in markup or by other
        /// code are kept.
        /// </summary>
        private static void SourceTranslationKeyword_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var obj = d as RunningShowPanel;
            if (obj is null) {
                return;
            }

            // SourceTranslationKeyword でバインディングさせた子要素を除去。
            for (var i = obj.Children.Count - 1; i >= 0; i--) {
                // The loop runs backwards so RemoveAt does not shift the indices still to be
                // checked.
                var child = obj.Children[i] as FrameworkElement;
                if (child is not null && child.Tag is SourceTranslationKeywordTag) {
                    obj.Children.RemoveAt(i);
                }
            }

            // 再バインド対象でなければ終了。
            if (obj.SourceTranslationKeyword.IsNullOrEmpty()) {
                return;
            }

            // 翻訳からキーワードに一致するキー名称を選出。
            var keywordList = ConfigBase.Translation.AllKeywordListInAnyOrder
                .Where(keyword => keyword.StartsWith(obj.SourceTranslationKeyword));

            // With no matching keyword the generated children stay removed and nothing is added.
            if (keywordList.IsNullOrEmpty()) {
                return;
            }

            // 該当する翻訳を動的にバインディング。
            foreach (var keyword in keywordList) {
                // Each text starts invisible and appears only when the cycle reaches it; the tag
                // marks it for removal on the next rebuild.
                var child = new TextBlock {
                    Opacity = 0.0,
                    Text = ConfigBase.Translation[keyword],
                    TextWrapping = TextWrapping.Wrap,
                    Tag = new SourceTranslationKeywordTag()
                };
                obj.Children.Add(child);
            }
        }

        #region 初期設定
        /// <summary>
        /// Timer creation and teardown follow the Loaded and Unloaded events, so the cycle runs
        /// only while the panel is in the tree.
        /// </summary>
        public RunningShowPanel() {
            base.Unloaded += RunningShowPanel_Unloaded;
            base.Loaded += RunningShowPanel_Loaded;
        }
        #endregion

        #region 終了処理
        private void RunningShowPanel_Unloaded(object sender, RoutedEventArgs e) {
            // 子要素のアニメーションを解除する。
            this.CurrentChildIndex -= 1;
            foreach (var child in this.Children.Cast<UIElement>()) {
                child.BeginAnimation(UIElement.OpacityProperty, null);
            }

            // タイマーを構築していたら、その処理は停止する。
            if (this.Timer is not null) {
                this.Timer.Stop();
            }
            // Dropping the timer tells ShowDurationPerChild_Changed there is no interval left to
            // update; the next Loaded builds a new one.
            this.Timer = null;
        }
        #endregion

        #region 内部データ
        private System.Windows.Threading.DispatcherTimer Timer {
            get { return _timer; }
            set { _timer = value; }
        }
        #endregion

        #region 表示
        private void RunningShowPanel_Loaded(object sender, RoutedEventArgs e) {

            // 子要素を初期化
            foreach (var child in this.Children.Cast<UIElement>()) {
                // Hides every child, so the first show animation starts from full transparency.
                child.Opacity = 0.0;
            }

            // 一定間隔で初期化・実行アニメーションを開始する。
            this.Timer = new System.Windows.Threading.DispatcherTimer {
                Interval = System.TimeSpan.FromSeconds(this.ShowDurationPerChild)
            };
            // Each tick advances to the next child; the interval is kept in step with
            // ShowDurationPerChild by its change callback.
            this.Timer.Tick += (s, arg) => StartNextShowAnimation();
            this.Timer.Stop();
            // The first tick comes only after one full interval, so the call below shows a child
            // at once.
            this.Timer.Start();

            // 最初の1回目は、先にアニメーション開始を行う。
            this.StartNextShowAnimation();
        }

        /// <summary>
        /// Advances the index and lets CurrentChildIndex_Changed do the animating.
        /// </summary>
        private void StartNextShowAnimation() {
            // 子要素無しのシナリオで CurrentChildIndex を -1 に戻す。
            if (this.Children.Count <= 0) {
                // Resetting to -1 makes the cycle start again at child 0 once children are added.
                this.CurrentChildIndex = -1;
                return;
            }

            // 子要素が1つのシナリオで、さらに初期状態の CurrentChildIndex = -1 において、
            // 常に 0 にアニメーションを行わせる。
            if (this.Children.Count == 1) {
                // If the index is already 0 the value does not change and no callback runs, so the
                // single child is not re-animated on each tick.
                this.CurrentChildIndex = 0;
                return;
            }

            // CurrentChildIndex を増加させ、CurrentChildIndex_Changed でアニメーションさせる。
            this.CurrentChildIndex = (this.CurrentChildIndex + 1) % this.Children.Count;
        }

        // タイマーの間隔で、CurrentChildIndexが変わったときに再生するアニメーションを取得する。
        private AnimationTimeline GetShowAnimation() {

            // CurrentChildIndexのアニメーションとして、
            // 全体の Duration=ShowDurationPerChild-CrossFadeDuration で、
            // CrossFadeDuration までに不透明度を 1 にするアニメーションを作る。
            var doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            // With the defaults 5 and 0.3 this lasts 4.7 seconds, and the opacity of 1 is then
            // held until the next tick replaces the animation.
            doubleAnimationUsingKeyFrames.Duration = System.TimeSpan.FromSeconds(this.ShowDurationPerChild - this.CrossFadeDuration);
            // The key frame at time zero snaps the opacity to 0, even if the child was still
            // partly visible.
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.0, new System.Windows.Media.Animation.KeyTime()));
            // Eases up to full opacity in CrossFadeDuration seconds, 0.3 by default.
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new EasingDoubleKeyFrame(1.0, System.Windows.Media.Animation.KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(this.CrossFadeDuration)), new CubicEase()));
            return doubleAnimationUsingKeyFrames;
        }

        /// <summary>
        /// Fades the previous child out over the same CrossFadeDuration as the new child's fade-in.
        /// </summary>
        private AnimationTimeline GetFadeOutAnimation() {
            var duration = new DoubleAnimation();
            duration.Duration = System.TimeSpan.FromSeconds(this.CrossFadeDuration);
            // Starting at 1 means a child that is cut off mid fade-in jumps to full opacity before
            // it fades out.
            duration.From = 1.0;
            duration.To = 0.0;
            duration.EasingFunction = new ExponentialEase();
            return duration;
        }

        /// <summary>
        /// Sets the content alignment on each child before measuring, then reports the largest
        /// width and height found.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {

            var maxWidth = 0.0;
            var maxHeight = 0.0;
            foreach (var child in this.Children.Cast<UIElement>()) {
                // 子要素の配置サイズを早めに確定しておきたい。
                if (child is FrameworkElement fe) {
                    fe.VerticalAlignment = this.VerticalContentAlignment;
                    fe.HorizontalAlignment = this.HorizontalContentAlignment;
                }

                // 子要素の希望サイズを計測する
                child.Measure(availableSize);

                // 記録
                maxWidth = System.Math.Max(maxWidth, child.DesiredSize.Width);
                // Width and height are taken separately, because all children share the same area;
                // children of 100x20 and 50x40 give 100x40.
                maxHeight = System.Math.Max(maxHeight, child.DesiredSize.Height);
            }

            // 最大サイズを返す。
            return new Size(maxWidth, maxHeight);
        }

        /// <summary>
        /// Places each child at its desired size inside finalSize, using the panel's content
        /// alignment.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            foreach (var child in this.Children.Cast<UIElement>()) {
                // Starts at the top-left corner with the child's desired size; the switches below
                // change only the offset, or the size for Stretch.
                var rect = new Rect(child.DesiredSize);

                if (child is FrameworkElement fe) {

                    /* 垂直方向 */
                    switch (this.VerticalContentAlignment) {
                        case VerticalAlignment.Center:
                            // 中央にする。
                            rect.Y = finalSize.Height / 2.0 - child.DesiredSize.Height / 2.0;
                            break;
                        case VerticalAlignment.Bottom:
                            // 最下部に配置する。
                            rect.Y = finalSize.Height - child.DesiredSize.Height;
                            break;
                        case VerticalAlignment.Stretch:
                            // 配置に指定された領域いっぱいに指定する。
                            rect.Height = (rect.Height <= 0) ? finalSize.Height : rect.Height;
                            break;
                        default:
                            // 既定値 VerticalAlignment.Top は、パネルの上端に配置する。
                            rect.Y = 0;
                            break;
                    }

                    /* 水平方向 */
                    switch (this.HorizontalContentAlignment) {
                        case HorizontalAlignment.Center:
                            // 中央に配置する。
                            rect.X = finalSize.Width / 2.0 - child.DesiredSize.Width / 2.0;
                            break;
                        case HorizontalAlignment.Right:
                            // 右端に配置する。
                            rect.X = finalSize.Width - child.DesiredSize.Width;
                            break;
                        case HorizontalAlignment.Stretch:
                            // 配置に指定された領域いっぱいに指定する。
                            rect.Width = (rect.Width <= 0) ? finalSize.Width : rect.Width;
                            break;
                        default:
                            // 既定値 HorizontalAlignment.Left に配置する。
                            break;
                    }
                }

                // A child that is not a FrameworkElement is placed at the top-left with its
                // desired size.
                child.Arrange(rect);
            }
            return finalSize;
        }
        #endregion

        #region タグ付け用のクラス
        /// <summary>
        /// Marker type stored in Tag; because it is private, only this panel can create the tagged
        /// TextBlocks that the keyword rebuild removes.
        /// </summary>
        private class SourceTranslationKeywordTag { }
        #endregion
    }
}
