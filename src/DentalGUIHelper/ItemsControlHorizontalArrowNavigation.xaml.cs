/*
 * Shows fading left and right arrows over a horizontally scrolling target element and scrolls the
 * target when an arrow is pressed. The target comes from TargetItemsControl. Its mouse enter and
 * leave events, and the ScrollChanged event of the ScrollViewer found inside it, all lead to
 * UpdateItemsControlScrollArrowVisibility, which starts the four arrow storyboards. Animations
 * never write the ScrollViewer directly: storyboards animate ScrollOffsetItemsControl, and its
 * change callback calls ScrollToHorizontalOffset. A short press on an arrow scrolls about one
 * viewport, while holding it longer than the system double-click time scrolls continuously to the
 * end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Timers;

namespace DentalGUIHelper
{
    /// <summary>
    /// ItemsControlHorizontalArrowNavigation.xaml 的互動邏輯
    /// For smooth changes in navigation
    /// </summary>
    public partial class ItemsControlHorizontalArrowNavigation : UserControl
    {
        /// <summary>
        /// LoadStoryboardAnimation builds the four arrow storyboards once. A show storyboard makes
        /// its arrow Visible and fades opacity to 1; a hide storyboard fades opacity to 0 and sets
        /// Visibility to Hidden.
        /// </summary>
        private Storyboard _showLeftArrow = null;
        private Storyboard _hideLeftArrow = null;

        private Storyboard _showRightArrow = null;
        private Storyboard _hideRightArrow = null;

        /// <summary>
        /// _itemsControlScroll drives one page step. _itemsControlScrollContinous drives
        /// press-and-hold scrolling and is paused, not stopped, on release or leave. Both animate
        /// ScrollOffsetItemsControl on this control.
        /// </summary>
        private Storyboard _itemsControlScroll;
        private Storyboard _itemsControlScrollContinous;

        /// <summary>
        /// These animations are kept as fields because the arrow handlers rewrite From, To,
        /// Duration and the easing ratios before each Begin.
        /// </summary>
        private DoubleAnimation _itemsControlScrollAnimation;
        private DoubleAnimation _itemsControlScrollAnimationContinous;

        /// <summary>
        /// A one-shot timer is started on each arrow press. If it elapses before release, the press
        /// counts as a hold and _isContinuousScrolling becomes true, which tells the mouse-up
        /// handlers not to add a page step.
        /// </summary>
        private System.Timers.Timer _arrowtimer;
        private bool _isContinuousScrolling = false;

        public static readonly DependencyProperty ScrollOffsetItemsControlProperty =
          DependencyProperty.Register("ScrollOffsetItemsControl", typeof(double), typeof(ItemsControlHorizontalArrowNavigation),new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnScrollOffsetItemsControlChanged)));


        /// <summary>
        /// Element whose descendant ScrollViewer is controlled. Changing it moves the mouse enter
        /// and leave handlers from the old element to the new one.
        /// </summary>
        public static readonly DependencyProperty TargetItemsControlProperty =
            DependencyProperty.Register("TargetItemsControl", typeof(UIElement), typeof(ItemsControlHorizontalArrowNavigation), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsControlChanged)));

        public ItemsControlHorizontalArrowNavigation()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the storyboards target LeftArrow and
            // RightArrow, which exist only once the XAML is loaded.
            LoadStoryboardAnimation();
        }

        public UIElement TargetItemsControl
        {
            get { return (UIElement)GetValue(TargetItemsControlProperty); }
            set { SetValue(TargetItemsControlProperty, value); }
        }
        #region 主要功能
        //當與滑鼠有互動時，於mouse事件內使用
        private static void OnItemsControlChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is ItemsControlHorizontalArrowNavigation navigation))
                return;

            if (!(navigation.TargetItemsControl is UIElement uielement))
                return;

            // Detaching from the old element stops a replaced target from still toggling the
            // arrows.
            if (args.OldValue is UIElement oldVal)
            {
                oldVal.MouseEnter -= navigation.ItemsControl_MouseEnter;
                oldVal.MouseLeave -= navigation.ItemsControl_MouseLeave;
            }
            uielement.MouseEnter += navigation.ItemsControl_MouseEnter;
            uielement.MouseLeave += navigation.ItemsControl_MouseLeave;
        }

        private void ItemsControl_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateItemsControlScrollArrowVisibility();
        }

        /// <summary>
        /// Stops any pending press timer and freezes a continuous scroll where it is, then hides
        /// both arrows. If the pointer has moved onto an arrow, arrow_MouseEnter shows it again,
        /// because UpdateItemsControlScrollArrowVisibility counts a hovered arrow as hovering the
        /// target.
        /// </summary>
        private void ItemsControl_MouseLeave(object sender, MouseEventArgs e)
        {
            StopArrowTimer();
            _itemsControlScrollContinous.Pause();
            _hideLeftArrow.Begin();
            _hideRightArrow.Begin();
        }

        /// <summary>
        /// Fires for animated scrolling as well as user scrolling, and also when the extent or
        /// viewport changes, so the arrows follow the offset as content moves.
        /// </summary>
        private void ItemsControl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateItemsControlScrollArrowVisibility();
        }

        // Update button Visibility
        private void UpdateItemsControlScrollArrowVisibility()
        {
            // Both arrows stay hidden unless the pointer is over the target or either arrow. The
            // left arrow shows once the offset is above 0, and the right arrow while the offset is
            // below ScrollableWidth.
            if (this.itemsControlScrollViewer == null || this.TargetItemsControl == null)
                return;

            bool mouseOverItem = TargetItemsControl.IsMouseOver || LeftArrow.IsMouseOver || RightArrow.IsMouseOver;

            if (mouseOverItem && itemsControlScrollViewer.HorizontalOffset > 0)
            {
                _showLeftArrow.Begin();

            }
            else
            {
                _hideLeftArrow.Begin();
            };

            if (mouseOverItem && itemsControlScrollViewer.HorizontalOffset - itemsControlScrollViewer.ScrollableWidth < 0)
            {
                _showRightArrow.Begin();

            }
            else
            {
                _hideRightArrow.Begin();
            };

            // This check runs after the previous one and overrides it. An offset that differs from
            // ScrollableWidth only by a fraction also hides the right arrow: offset 999.6 and
            // ScrollableWidth 999.9 both floor to 999.
            if (mouseOverItem && Math.Floor(itemsControlScrollViewer.HorizontalOffset) == Math.Floor(itemsControlScrollViewer.ScrollableWidth))
            {
                _hideRightArrow.Begin();
            };

        }

        #endregion

        //滾動依賴屬性
        private static void OnScrollOffsetItemsControlChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is ItemsControlHorizontalArrowNavigation navigation))
                return;

            if (!(navigation.itemsControlScrollViewer is ScrollViewer sv))
                return;

            // Runs on every tick of a scroll animation, so the viewer follows the animated value
            // frame by frame.
            sv.ScrollToHorizontalOffset(navigation.ScrollOffsetItemsControl);

            // Uses the same floor comparison as UpdateItemsControlScrollArrowVisibility, so the
            // right arrow hides within one unit of the end. Hover is not checked here, so arrows
            // are shown or hidden during any animated scroll.
            if (Math.Floor(sv.HorizontalOffset) == Math.Floor(sv.ScrollableWidth))
            {
                navigation._hideRightArrow.Begin();
            }
            else
            {
                navigation._showRightArrow.Begin();
            }

            // The left arrow follows the requested offset rather than the viewer's. A page step
            // whose target is -200 therefore still hides it.
            if (navigation.ScrollOffsetItemsControl <= 0)
            {
                navigation._hideLeftArrow.Begin();
            }
            else
            {
                navigation._showLeftArrow.Begin();
            }
        }

        /// <summary>
        /// The ScrollViewer is found again through UIHelper.FindChild on every access, so each use
        /// repeats the search. The property returns null while no target is set.
        /// </summary>
        private ScrollViewer itemsControlScrollViewer
        {
            get
            {
                if (TargetItemsControl == null)
                    return null;

                return UIHelper.FindChild<ScrollViewer>(this.TargetItemsControl);
            }
        }

        public double ScrollOffsetItemsControl
        {
            get { return (double)GetValue(ScrollOffsetItemsControlProperty); }
            set { SetValue(ScrollOffsetItemsControlProperty, value); }
        }

        #region side arrow movement
        private void LoadStoryboardAnimation()
        {
            //出現左右邊的箭頭 
            TimeSpan ts = TimeSpan.FromSeconds(0);
            // du, 0.2 s, is the length of every arrow fade and of each hide Visibility animation.
            Duration du = new Duration(TimeSpan.FromSeconds(0.2));




            // Every fade uses FillBehavior.Stop, so opacity returns to its base value when the
            // fade ends. The Visibility animations keep the default hold, and they are what leave
            // an arrow shown or hidden.
            var rightArrowFadeIn = new DoubleAnimation()
            {
                To = 1d,
                BeginTime = ts,
                Duration = du,
                FillBehavior = FillBehavior.Stop
            };

            var leftArrowFadeOut = new DoubleAnimation()
            {
                To = 0d,
                BeginTime = ts,
                Duration = du,
                FillBehavior = FillBehavior.Stop
            };

            var leftArrowFadeIn = new DoubleAnimation()
            {
                To = 1d,
                BeginTime = ts,
                Duration = du,
                FillBehavior = FillBehavior.Stop
            }; var rightArrowFadeOut = new DoubleAnimation()
            {
                To = 0d,
                BeginTime = ts,
                Duration = du,
                FillBehavior = FillBehavior.Stop
            };

            // The show Visibility animation has zero duration, so the arrow becomes Visible as its
            // fade-in starts. The hide animation lasts du, the same length as the fade-out.
            var objLeftAniOnShow =
                new ObjectAnimationUsingKeyFrames()
                {
                    Duration = new Duration(TimeSpan.FromSeconds(0))
                };
            var objLeftAniOnHide =
              new ObjectAnimationUsingKeyFrames()
              {
                  Duration = du
              };

            // One Visible key frame and one Hidden key frame are shared by the animations of both
            // arrows.
            DiscreteObjectKeyFrame visShowkeyframed = new DiscreteObjectKeyFrame(Visibility.Visible);
            DiscreteObjectKeyFrame visHidekeyframed = new DiscreteObjectKeyFrame(Visibility.Hidden);
            objLeftAniOnShow.KeyFrames.Add(visShowkeyframed);

            objLeftAniOnHide.KeyFrames.Add(visHidekeyframed);

            var objRightAniOnShow =
             new ObjectAnimationUsingKeyFrames()
             {
                 Duration = new Duration(TimeSpan.FromSeconds(0))
             };
            var objRightAniOnHide =
             new ObjectAnimationUsingKeyFrames()
             {
                 Duration = du
             };
            objRightAniOnShow.KeyFrames.Add(visShowkeyframed);
            objRightAniOnHide.KeyFrames.Add(visHidekeyframed);

            _showLeftArrow = new Storyboard();
            _hideLeftArrow = new Storyboard();
            _showRightArrow = new Storyboard();
            _hideRightArrow = new Storyboard();



            PropertyPath ppVis = new PropertyPath(UIElement.VisibilityProperty);
            PropertyPath ppOpac = new PropertyPath(UIElement.OpacityProperty);
            //arrowLeft
            #region left arrow
            //Hidden -> Visible
            Storyboard.SetTarget(objLeftAniOnShow, LeftArrow);
            Storyboard.SetTargetProperty(objLeftAniOnShow, ppVis);

            Storyboard.SetTarget(leftArrowFadeIn, LeftArrow);
            Storyboard.SetTargetProperty(leftArrowFadeIn, ppOpac);

            //Visible -> Hidden
            Storyboard.SetTarget(leftArrowFadeOut, LeftArrow);
            Storyboard.SetTargetProperty(leftArrowFadeOut, ppOpac);

            Storyboard.SetTarget(objLeftAniOnHide, LeftArrow);
            Storyboard.SetTargetProperty(objLeftAniOnHide, ppVis);

            _showLeftArrow.Children.Add(objLeftAniOnShow);
            _showLeftArrow.Children.Add(leftArrowFadeIn);

            _hideLeftArrow.Children.Add(leftArrowFadeOut);
            _hideLeftArrow.Children.Add(objLeftAniOnHide);
            #endregion

            #region right arrow
            //arrowRight
            Storyboard.SetTarget(objRightAniOnShow, RightArrow);
            Storyboard.SetTargetProperty(objRightAniOnShow, ppVis);

            Storyboard.SetTarget(rightArrowFadeIn, RightArrow);
            Storyboard.SetTargetProperty(rightArrowFadeIn, ppOpac);

            //Visible -> Hidden
            Storyboard.SetTarget(rightArrowFadeOut, RightArrow);
            Storyboard.SetTargetProperty(rightArrowFadeOut, ppOpac);

            Storyboard.SetTarget(objRightAniOnHide, RightArrow);
            Storyboard.SetTargetProperty(objRightAniOnHide, ppVis);

            _showRightArrow.Children.Add(objRightAniOnShow);
            _showRightArrow.Children.Add(rightArrowFadeIn);

            _hideRightArrow.Children.Add(rightArrowFadeOut);
            _hideRightArrow.Children.Add(objRightAniOnHide);
            #endregion


            // duration2, 0.3 s, sets the page-step length and the initial length of the continuous
            // animation; the hold handlers replace the latter.
            Duration duration2 = new Duration(TimeSpan.FromSeconds(0.3));

            #region 移動Items的 動畫函數

            // The page step eases over its first and last 30 percent and holds its end value, so
            // ScrollOffsetItemsControl stays at the target offset after the step.
            _itemsControlScrollAnimation = new DoubleAnimation()
            {
                BeginTime = ts,
                Duration = duration2,
                FillBehavior = FillBehavior.HoldEnd,
                AccelerationRatio = 0.3,
                DecelerationRatio = 0.3
            };
            _itemsControlScrollAnimationContinous = new DoubleAnimation()
            {
                BeginTime = ts,
                Duration = duration2,
                FillBehavior = FillBehavior.Stop
            };
            #endregion
            Storyboard.SetTarget(_itemsControlScrollAnimation, this);
            Storyboard.SetTarget(_itemsControlScrollAnimationContinous, this);

            Storyboard.SetTargetProperty(_itemsControlScrollAnimation, new PropertyPath(ScrollOffsetItemsControlProperty));
            Storyboard.SetTargetProperty(_itemsControlScrollAnimationContinous, new PropertyPath(ScrollOffsetItemsControlProperty));

            _itemsControlScroll = new Storyboard();
            _itemsControlScroll.Children.Add(_itemsControlScrollAnimation);
            // The storyboard duration is pinned to the same 0.3 s as its single child.
            _itemsControlScroll.Duration = duration2;

            _itemsControlScrollContinous = new Storyboard();
            _itemsControlScrollContinous.Children.Add(_itemsControlScrollAnimationContinous);
        }
        #endregion

        private void ItemsControlHorizontalArrowNavigation_Loaded(object sender, RoutedEventArgs e)
        {
            if (TargetItemsControl == null)
            {
                // _loadCount counts only successful hookups, so these trace messages repeat on
                // each load until one succeeds, and never after that.
                if (_loadCount == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Dear developer, please bind your ItemsControl to ItemsControlHorizontalArrowNavigation");
                }
                return;
            }
            if (itemsControlScrollViewer == null)
            {
                if (_loadCount == 0)
                {
                    System.Diagnostics.Trace.WriteLine("Dear developer, please make sure your ItemsControl has ScrollViewer");
                }
                return;
            }
            // Removing before adding keeps a single ScrollChanged subscription when Loaded fires
            // more than once.
            itemsControlScrollViewer.ScrollChanged -= new ScrollChangedEventHandler(ItemsControl_ScrollChanged);
            itemsControlScrollViewer.ScrollChanged += new ScrollChangedEventHandler(ItemsControl_ScrollChanged);
            _loadCount++;
        }
        private int _loadCount = 0;

        #region 滾動按鈕邏輯
        private void arrow_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateItemsControlScrollArrowVisibility();
        }

        // Dim arrow when mouse is out
        private void arrow_MouseLeave(object sender, MouseEventArgs e)
        {
            StopArrowTimer();
            _itemsControlScrollContinous.Pause();
            // While the pointer is back over the target the arrows stay as they are; otherwise
            // both are hidden.
            if (this.TargetItemsControl.IsMouseOver)
                return;

            _hideLeftArrow.Begin();
            _hideRightArrow.Begin();
        }
        #region 短時間點擊滑鼠僅滾動一格
        /// <summary>
        /// Starts a fresh one-shot timer set to the system double-click time. If the timer elapses
        /// before mouse up, the list scrolls continuously back to offset 0.
        /// </summary>
        private void arrow_ScrollLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isContinuousScrolling = false;
            // Each press creates a new timer, and StopArrowTimer stops only the most recent one.
            _arrowtimer = new System.Timers.Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
            _arrowtimer.AutoReset = false;

            // Elapsed runs on a thread-pool thread, so the WPF animation is set up through
            // Dispatcher.BeginInvoke.
            _arrowtimer.Elapsed += new ElapsedEventHandler((s, arg) =>
            {
                _isContinuousScrolling = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _itemsControlScrollAnimationContinous.FillBehavior = FillBehavior.Stop;
                    _itemsControlScrollAnimationContinous.From = itemsControlScrollViewer.HorizontalOffset;
                    _itemsControlScrollAnimationContinous.To = 0;
                    // Speed is constant at 0.8 ms per unit of offset: from offset 500, the scroll
                    // to 0 takes 400 ms.
                    _itemsControlScrollAnimationContinous.Duration = new Duration(TimeSpan.FromMilliseconds((itemsControlScrollViewer.HorizontalOffset) * 0.8));

                    // The easing ratio is a third of the viewport divided by the distance, capped
                    // at 0.3. Viewport 600 and offset 500 give 0.4, capped to 0.3; offset 2000
                    // gives 0.1. Acceleration plus deceleration therefore stays below 1.
                    double effect = Math.Min(0.3, Math.Max(0, ((itemsControlScrollViewer.ViewportWidth / 3) / itemsControlScrollViewer.HorizontalOffset)));

                    _itemsControlScrollAnimationContinous.AccelerationRatio = effect;
                    _itemsControlScrollAnimationContinous.DecelerationRatio = effect;
                    _itemsControlScrollContinous.Begin();
                }));
            });

            _arrowtimer.Start();
        }
        /// <summary>
        /// Release stops the timer and pauses any continuous scroll where it is. Only a short press
        /// then animates one page to the left.
        /// </summary>
        private void arrow_ScrollLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            StopArrowTimer();
            _itemsControlScrollContinous.Pause();
            if (!_isContinuousScrolling)
            {
                _itemsControlScrollAnimation.From = itemsControlScrollViewer.HorizontalOffset;
                // The page step is the viewport width minus 104: offset 900 with viewport 600
                // moves to 404.
                _itemsControlScrollAnimation.To = itemsControlScrollViewer.HorizontalOffset - itemsControlScrollViewer.ViewportWidth + 104;
                _itemsControlScroll.Begin();
            }
        }

        /// <summary>
        /// Mirrors the left press, but the continuous scroll runs toward ScrollableWidth.
        /// </summary>
        private void arrow_ScrollRightMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isContinuousScrolling = false;
            _arrowtimer = new System.Timers.Timer(System.Windows.Forms.SystemInformation.DoubleClickTime);
            _arrowtimer.AutoReset = false;

            _arrowtimer.Elapsed += new ElapsedEventHandler((s, arg) =>
            {
                _isContinuousScrolling = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _itemsControlScrollAnimationContinous.FillBehavior = FillBehavior.Stop;
                    _itemsControlScrollAnimationContinous.From = itemsControlScrollViewer.HorizontalOffset;
                    _itemsControlScrollAnimationContinous.To = itemsControlScrollViewer.ScrollableWidth;
                    var range = itemsControlScrollViewer.ScrollableWidth - itemsControlScrollViewer.HorizontalOffset;
                    // range is the remaining distance: ScrollableWidth 1000 at offset 200 gives
                    // 800, so the scroll takes 640 ms.
                    _itemsControlScrollAnimationContinous.Duration = new Duration(TimeSpan.FromMilliseconds(range * 0.8));

                    // With viewport 600 and range 800, the ratio is 200 / 800 = 0.25, which is
                    // under the 0.3 cap.
                    var effect = Math.Min(0.3, Math.Max(0, ((itemsControlScrollViewer.ViewportWidth / 3) / range)));

                    _itemsControlScrollAnimationContinous.AccelerationRatio = effect;
                    _itemsControlScrollAnimationContinous.DecelerationRatio = effect;
                    _itemsControlScrollContinous.Begin();
                }));
            });

            _arrowtimer.Start();
        }
        private void arrow_ScrollRightMouseUp(object sender, MouseButtonEventArgs e)
        {
            StopArrowTimer();

            _itemsControlScrollContinous.Pause();
            if (!_isContinuousScrolling)
            {
                _itemsControlScrollAnimation.From = itemsControlScrollViewer.HorizontalOffset;
                // Offset 300 with viewport 600 moves to 300 + 600 - 104 = 796.
                _itemsControlScrollAnimation.To = itemsControlScrollViewer.HorizontalOffset + itemsControlScrollViewer.ViewportWidth - 104;
                _itemsControlScroll.Begin();
            }
        }
        #endregion
        /// <summary>
        /// Stopping the timer before Elapsed keeps a short press from turning into a continuous
        /// scroll.
        /// </summary>
        private void StopArrowTimer()
        {
            if (_arrowtimer != null)
            {
                _arrowtimer.Stop();
            }
        }
        #endregion
    }
}
