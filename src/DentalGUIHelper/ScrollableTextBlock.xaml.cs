/*
 * Shows a single line of text that fits its available width and lets the hidden part be scrolled
 * into view, either by dropping whole leading characters or by shifting the rendered text sideways
 * by pixels. A new Text value rebuilds a per-character width table. It then recomputes the full
 * text width (Extent), the overflow beyond the measured width (ScrollableWidth) and the clamped
 * scroll position (InternalOffset). UpdateViewport then redraws for the current ScrollMode. The
 * public Offset and OffsetRelative properties, and the looping key-frame animation driven by
 * PlayScrollAnimation or AutoScroll, all feed InternalOffset. MeasureOverride records the width
 * constraint that every overflow calculation depends on, and SizeChanged reruns the recalculation
 * once layout has settled.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    public partial class ScrollableTextBlock : UserControl
	{
        /// <summary>
        /// Selects how the hidden part is revealed: Character replaces dropped leading characters
        /// with an ellipsis, while Pixel slides the whole text left through a render transform.
        /// </summary>
        public enum ScrollModeType
        {
            Character,
            Pixel
        }

        #region Private Classes

        /// <summary>
        /// One entry per character of Text, built by ResetTextCharacters and searched by
        /// UpdateViewport in Character mode.
        /// </summary>
        private class TextCharacter
	    {
		    public char Character { get; set; }
		    public string CharacterAsString { get { return Character.ToString(); } }
		    /// <summary>
		    /// Measured width of this character on its own.
		    /// </summary>
		    public double Width { get; set; }
		    /// <summary>
		    /// Measured width of the whole prefix up to and including this character. It is
		    /// measured as one string rather than summed from the Width values.
		    /// </summary>
		    public double CumulativeWidth { get; set; }

            public override string ToString()
            {
                return this.CharacterAsString;
            }
	    };

        #endregion Private Classes

        #region Private Fields

        /// <summary>
        /// Backing value for Ellipsis; no member of the class assigns it, so it keeps this default.
        /// </summary>
        private string _ellipsis = "...";

        #endregion Private Fields

        #region Public Properties

        public string Ellipsis
        {
            get { return _ellipsis; }
        }

        /// <summary>
        /// Horizontal space one ellipsis takes: the measured width of Ellipsis in the content text
        /// block's font plus LeftEllipsis's left and right margins. Both Character and Pixel modes
        /// subtract or offset by this amount.
        /// </summary>
        private double EllipsisWidth
        {
            get
            {
                return
                    UIHelper.MeasureString(this.Ellipsis, this.ContentTextBlock).Width + 
                    this.LeftEllipsis.Margin.Left + 
                    this.LeftEllipsis.Margin.Right;
            }
        }

        /// <summary>
        /// Rebuilt whenever Text changes; empty rather than null once Text has been set at least
        /// once.
        /// </summary>
        private List<TextCharacter> TextCharacters { get; set; }
        /// <summary>
        /// Measured width of the whole Text, or 0 when Text is null or empty; MeasureOverride and
        /// the Character-mode cut-off both read it.
        /// </summary>
        private double TextWidth { get; set; }
        /// <summary>
        /// Last width constraint passed to MeasureOverride. It is 0 until the first measure pass,
        /// so overflow values computed before layout treat the available width as zero.
        /// </summary>
        private double TextWidthConstraint { get; set; }

        #region Text Property

        /// <summary>
        /// AffectsMeasure makes a text change schedule a new layout pass, which refreshes
        /// TextWidthConstraint through MeasureOverride.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(ScrollableTextBlock),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Order matters: the character table and TextWidth must be rebuilt before
        /// ResetContentTextBlockText, because UpdateViewport reads both.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null)
            {
                return;
            }

            scrollableTextBlock.ResetTextCharacters();

            scrollableTextBlock.ResetContentTextBlockText();
        }

        #endregion Text Property

        #region TextAlignment Property

        /// <summary>
        /// Registered with a Left default and AffectsRender, so changing it requests a re-render.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register(
                "TextAlignment",
                typeof(TextAlignment),
                typeof(ScrollableTextBlock),
                new FrameworkPropertyMetadata(
                    TextAlignment.Left,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        #endregion TextAlignment Property

        #region Extent Property

        /// <summary>
        /// Read-only total width of the measured Text, kept at zero or above by CoerceExtent.
        /// </summary>
        private static readonly DependencyPropertyKey ExtentPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Extent",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(0.0) { CoerceValueCallback = CoerceExtent });

        public static readonly DependencyProperty ExtentProperty = ExtentPropertyKey.DependencyProperty;

        public double Extent
        {
            get { return (double)GetValue(ExtentProperty); }
            protected set { SetValue(ExtentPropertyKey, value); }
        }

        private static object CoerceExtent(DependencyObject d, object baseValue)
        {
            // A value that is not a double becomes 0, and negative widths are raised to 0.
            double v = baseValue is double ? (double)baseValue : 0.0;

            return Math.Max(0.0, v);
        }

        #endregion Extent Property

        #region ScrollableWidth Property

        /// <summary>
        /// Read-only overflow width, the number of pixels the text can be scrolled. NaN is the
        /// default and means not yet computed or cleared; it passes through coercion unchanged.
        /// </summary>
        private static readonly DependencyPropertyKey ScrollableWidthPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ScrollableWidth",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(double.NaN) { PropertyChangedCallback = OnScrollableWidthChanged, CoerceValueCallback = CoerceScrollableWidth });

        public static readonly DependencyProperty ScrollableWidthProperty = ScrollableWidthPropertyKey.DependencyProperty;

        public double ScrollableWidth
        {
            get { return (double)GetValue(ScrollableWidthProperty); }
            protected set { SetValue(ScrollableWidthPropertyKey, value); }
        }

        private static void OnScrollableWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is double))
            {
                return;
            }

            double v = (double)e.NewValue;

            // This is the only place IsTextTrimmed is set. A NaN or 0 overflow leaves it false,
            // while any positive overflow sets it true.
            scrollableTextBlock.IsTextTrimmed = v > 0.0;
        }

        /// <summary>
        /// Limits the overflow to the range 0 through Extent minus TextWidthConstraint. For
        /// example, with Extent 300 and a constraint of 120, a value of 250 becomes 180 and -5
        /// becomes 0.
        /// </summary>
        private static object CoerceScrollableWidth(DependencyObject d, object baseValue)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(baseValue is double))
            {
                return 0.0;
            }

            double v = (double)baseValue;
            if (double.IsNaN(v))
            {
                return v;
            }

            return Math.Min(Math.Max(0.0, scrollableTextBlock.Extent - scrollableTextBlock.TextWidthConstraint), Math.Max(0.0, v));
        }

        #endregion ScrollableWidth Property

        #region Offset Property

        /// <summary>
        /// Absolute scroll position in pixels; each change is forwarded to InternalOffset, where it
        /// is clamped.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(
                "Offset",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(0.0) { PropertyChangedCallback = OnOffsetChanged });

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        private static void OnOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is double))
            {
                return;
            }

            double v = (double)e.NewValue;

            // Forwarded unclamped; CoerceInternalOffset limits it to the range 0 through
            // ScrollableWidth.
            scrollableTextBlock.InternalOffset = v;
        }

        #endregion Offset Property

        #region OffsetRelative Property

        /// <summary>
        /// Scroll position as a fraction of ScrollableWidth, where 0 is the start and 1 is fully
        /// scrolled; the scroll animations target this property.
        /// </summary>
        public static readonly DependencyProperty OffsetRelativeProperty =
            DependencyProperty.Register(
                "OffsetRelative",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(0.0) { PropertyChangedCallback = OnOffsetRelativeChanged });

        public double OffsetRelative
        {
            get { return (double)GetValue(OffsetRelativeProperty); }
            set { SetValue(OffsetRelativeProperty, value); }
        }

        private static void OnOffsetRelativeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is double))
            {
                return;
            }

            double v = (double)e.NewValue;

            // Converts the fraction to pixels: 0.5 with a ScrollableWidth of 180 gives 90. A NaN
            // ScrollableWidth yields NaN here, which CoerceInternalOffset turns into 0.
            scrollableTextBlock.InternalOffset = v * scrollableTextBlock.ScrollableWidth;
        }

        #endregion OffsetRelative Property

        #region InternalOffset Property

        /// <summary>
        /// Shared pixel offset that Offset, OffsetRelative and ResetContentTextBlockText write and
        /// UpdateViewport reads.
        /// </summary>
        private static readonly DependencyProperty InternalOffsetProperty =
            DependencyProperty.Register(
                "InternalOffset",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(0.0) { PropertyChangedCallback = OnInternalOffsetChanged, CoerceValueCallback = CoerceInternalOffset });

        private double InternalOffset
        {
            get { return (double)GetValue(InternalOffsetProperty); }
            set { SetValue(InternalOffsetProperty, value); }
        }

        private static void OnInternalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null)
            {
                return;
            }

            // Every accepted offset change redraws the visible text immediately.
            scrollableTextBlock.UpdateViewport();
        }

        /// <summary>
        /// A NaN or non-double value becomes 0. Otherwise the value is held in the range 0 through
        /// ScrollableWidth, with a NaN ScrollableWidth treated as 0; for example, 250 with
        /// ScrollableWidth 180 gives 180.
        /// </summary>
        private static object CoerceInternalOffset(DependencyObject d, object baseValue)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                baseValue is not double v ||
                double.IsNaN(v))
            {
                return 0.0;
            }

            return Math.Min((double.IsNaN(scrollableTextBlock.ScrollableWidth) ? 0.0 : scrollableTextBlock.ScrollableWidth), Math.Max(0.0, v));
        }

        #endregion InternalOffset Property

        #region OffsetForTransform Property

        /// <summary>
        /// Read-only horizontal shift for Pixel mode; OnScrollModeChanged binds a
        /// TranslateTransform's X to it.
        /// </summary>
        private static readonly DependencyPropertyKey OffsetForTransformPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "OffsetForTransform",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(0.0));

        public static readonly DependencyProperty OffsetForTransformProperty = OffsetForTransformPropertyKey.DependencyProperty;

        public double OffsetForTransform
        {
            get { return (double)GetValue(OffsetForTransformProperty); }
            protected set { SetValue(OffsetForTransformPropertyKey, value); }
        }

        #endregion OffsetForTransform Property

        #region ScrollMode Property

        /// <summary>
        /// Defaults to Character. The changed callback only runs on an actual change, so the
        /// Character setup in OnScrollModeChanged does not run for the default; MeasureOverride
        /// applies the same trimming instead.
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register(
                "ScrollMode",
                typeof(ScrollModeType),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(ScrollModeType.Character)
                {
                    PropertyChangedCallback = OnScrollModeChanged
                });

        public ScrollModeType ScrollMode
        {
            get { return (ScrollModeType)GetValue(ScrollModeProperty); }
            set { SetValue(ScrollModeProperty, value); }
        }

        private static void OnScrollModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is ScrollModeType))
            {
                return;
            }

            ScrollModeType v = (ScrollModeType)e.NewValue;

            switch (v)
            {
                // Character mode uses no separate ellipsis elements and no transform, so both are
                // removed.
                case ScrollModeType.Character:
                    scrollableTextBlock.LeftEllipsis.Visibility = Visibility.Collapsed;
                    scrollableTextBlock.RightEllipsis.Visibility = Visibility.Collapsed;

                    scrollableTextBlock.ClearValue(OffsetForTransformPropertyKey);
                    scrollableTextBlock.ContentTextBlock.ClearValue(UIElement.RenderTransformProperty);

                    // Built-in trailing trimming with MaxWidth handles overflow at the right end;
                    // UpdateViewport handles the left end by cutting leading characters.
                    scrollableTextBlock.ContentTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    scrollableTextBlock.ContentTextBlock.MaxWidth = scrollableTextBlock.TextWidthConstraint;

                    break;
                case ScrollModeType.Pixel:

                    // The transform's X follows OffsetForTransform through a binding, so
                    // UpdateViewport only has to set that property for the text to move.
                    TranslateTransform contentTextBlockTranslateTransform = new TranslateTransform();
                    Binding contentTextBlockTranslateXBinding = new Binding("OffsetForTransform") { Source = scrollableTextBlock };
                    BindingOperations.SetBinding(contentTextBlockTranslateTransform, TranslateTransform.XProperty, contentTextBlockTranslateXBinding);
                    scrollableTextBlock.ContentTextBlock.RenderTransform = contentTextBlockTranslateTransform;

                    // Trimming and MaxWidth are cleared so the full text is laid out and can be
                    // shifted under the visible area.
                    scrollableTextBlock.ContentTextBlock.ClearValue(TextBlock.TextTrimmingProperty);
                    scrollableTextBlock.ContentTextBlock.ClearValue(FrameworkElement.MaxWidthProperty);

                    break;
            }

            // Redraws in the new mode using the current offset.
            scrollableTextBlock.UpdateViewport();
        }

        #endregion ScrollMode Property

        #region IsTextTrimmed Property

        /// <summary>
        /// True while the text is wider than the available width; derived only from
        /// ScrollableWidth.
        /// </summary>
        private static readonly DependencyPropertyKey IsTextTrimmedPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsTextTrimmed",
                typeof(bool),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedPropertyKey.DependencyProperty;

        public bool IsTextTrimmed
        {
            get { return (bool)GetValue(IsTextTrimmedProperty); }
            protected set { SetValue(IsTextTrimmedPropertyKey, value); }
        }

        #endregion IsTextTrimmed Property

        #region AutoScrollPixelsPerSecondSpeed Property

        /// <summary>
        /// Scroll speed used to compute the duration of the sweep in PlayScrollAnimation.
        /// </summary>
        public static readonly DependencyProperty AutoScrollPixelsPerSecondSpeedProperty =
            DependencyProperty.Register(
                "AutoScrollPixelsPerSecondSpeed",
                typeof(double),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(50.0));

        public double AutoScrollPixelsPerSecondSpeed
        {
            get { return (double)GetValue(AutoScrollPixelsPerSecondSpeedProperty); }
            set { SetValue(AutoScrollPixelsPerSecondSpeedProperty, value); }
        }

        #endregion AutoScrollPixelsPerSecondSpeed Property

        #region AutoScrollInitialWaitMilliseconds Property

        /// <summary>
        /// Pause at the start of each animation cycle before scrolling begins.
        /// </summary>
        public static readonly DependencyProperty AutoScrollInitialWaitMillisecondsProperty =
            DependencyProperty.Register(
                "AutoScrollInitialWaitMilliseconds",
                typeof(int),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(1000));

        public int AutoScrollInitialWaitMilliseconds
        {
            get { return (int)GetValue(AutoScrollInitialWaitMillisecondsProperty); }
            set { SetValue(AutoScrollInitialWaitMillisecondsProperty, value); }
        }

        #endregion AutoScrollInitialWaitMilliseconds Property

        #region AutoScrollEndWaitMilliseconds Property

        /// <summary>
        /// Pause at the fully scrolled position before the animation repeats from the start.
        /// </summary>
        public static readonly DependencyProperty AutoScrollEndWaitMillisecondsProperty =
            DependencyProperty.Register(
                "AutoScrollEndWaitMilliseconds",
                typeof(int),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(2000));

        public int AutoScrollEndWaitMilliseconds
        {
            get { return (int)GetValue(AutoScrollEndWaitMillisecondsProperty); }
            set { SetValue(AutoScrollEndWaitMillisecondsProperty, value); }
        }

        #endregion AutoScrollEndWaitMilliseconds Property

        #region PlayScrollAnimation Property

        public static readonly DependencyProperty PlayScrollAnimationProperty =
            DependencyProperty.Register(
                "PlayScrollAnimation",
                typeof(bool),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(false)
                {
                    PropertyChangedCallback = OnPlayScrollAnimationChanged
                });

        public bool PlayScrollAnimation
        {
            get { return (bool)GetValue(PlayScrollAnimationProperty); }
            set { SetValue(PlayScrollAnimationProperty, value); }
        }

        /// <summary>
        /// True starts a repeating key-frame animation on OffsetRelative; false removes it so
        /// OffsetRelative falls back to its non-animated value.
        /// </summary>
        private static void OnPlayScrollAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is bool))
            {
                return;
            }

            bool v = (bool)e.NewValue;

            if (v)
            {
                double pixelsPerSecondSpeed = scrollableTextBlock.AutoScrollPixelsPerSecondSpeed;
                // Sweep duration is ScrollableWidth divided by speed, never below 1 second. A NaN
                // width or a speed of 0 or less gives 1 second; ScrollableWidth 200 at 50 px/s
                // gives 4 seconds. The duration is fixed when the animation starts and does not
                // follow later width changes.
                double seconds =
                    Math.Max(!double.IsNaN(scrollableTextBlock.ScrollableWidth) && pixelsPerSecondSpeed > 0.0 ? scrollableTextBlock.ScrollableWidth / pixelsPerSecondSpeed : 0.0, 1.0);

                int initialWaitMilliseconds = scrollableTextBlock.AutoScrollInitialWaitMilliseconds;
                int endWaitMilliseconds = scrollableTextBlock.AutoScrollEndWaitMilliseconds;
                // Four key frames form one cycle: hold at 0 until the initial wait, ramp linearly
                // to 1, then hold at 1 for the end wait. With 4 seconds and the default waits of
                // 1000 and 2000 ms, the frames fall at 0, 1000, 5000 and 7000 ms.
                DoubleAnimationUsingKeyFrames animation =
                    new DoubleAnimationUsingKeyFrames()
                    {
                        KeyFrames =
                        {
                            new LinearDoubleKeyFrame()
                            {
                                KeyTime = KeyTime.FromTimeSpan(new TimeSpan()),
                                Value = 0.0
                            },
                            new LinearDoubleKeyFrame()
                            {
                                KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, initialWaitMilliseconds)),
                                Value = 0.0
                            },
                            new LinearDoubleKeyFrame()
                            {
                                KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, ((int)(seconds * 1000)) + initialWaitMilliseconds)),
                                Value = 1.0
                            },
                            new LinearDoubleKeyFrame()
                            {
                                KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, ((int)(seconds * 1000)) + initialWaitMilliseconds + endWaitMilliseconds)),
                                Value = 1.0
                            },
                        },
                        RepeatBehavior = RepeatBehavior.Forever
                    };

                // Animating OffsetRelative goes through its change callback, so each tick updates
                // InternalOffset and the viewport.
                scrollableTextBlock.BeginAnimation(OffsetRelativeProperty, animation);
            }
            else
            {
                scrollableTextBlock.BeginAnimation(OffsetRelativeProperty, null);
            }
        }

        #endregion PlayScrollAnimation Property

        #region AutoScroll Property

        /// <summary>
        /// When true, hovering plays the scroll animation and leaving the control snaps the text
        /// back to its start.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.Register(
                "AutoScroll",
                typeof(bool),
                typeof(ScrollableTextBlock),
                new PropertyMetadata(false)
                {
                    PropertyChangedCallback = OnAutoScrollChanged
                });

        public bool AutoScroll
        {
            get { return (bool)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        private static void OnAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = d as ScrollableTextBlock;
            if (scrollableTextBlock == null ||
                !(e.NewValue is bool))
            {
                return;
            }

            bool v = (bool)e.NewValue;

            // Handlers are removed first so that turning AutoScroll on repeatedly never attaches
            // them twice; the handlers are static, so the same delegates are removed.
            scrollableTextBlock.MouseEnter -= AutoScroll_MouseEnter;
            scrollableTextBlock.MouseLeave -= AutoScroll_MouseLeave;

            if (v)
            {
                scrollableTextBlock.MouseEnter += AutoScroll_MouseEnter;
                scrollableTextBlock.MouseLeave += AutoScroll_MouseLeave;

                // Pins OffsetRelative at 0 so the text starts unscrolled until the mouse enters.
                scrollableTextBlock.BeginScrollAtZeroAnimation();
            }
            else
            {
                // Removes any running animation; OffsetRelative then returns to its non-animated
                // value.
                scrollableTextBlock.BeginAnimation(OffsetRelativeProperty, null);
            }
        }

        private static void AutoScroll_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = sender as ScrollableTextBlock;
            if (scrollableTextBlock == null)
            {
                return;
            }

            scrollableTextBlock.PlayScrollAnimation = true;
        }

        /// <summary>
        /// Stops the sweep, then replaces it with a zero-holding animation so the text returns to
        /// the start rather than to whatever non-animated OffsetRelative value was set.
        /// </summary>
        private static void AutoScroll_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ScrollableTextBlock scrollableTextBlock = sender as ScrollableTextBlock;
            if (scrollableTextBlock == null)
            {
                return;
            }

            scrollableTextBlock.PlayScrollAnimation = false;
            scrollableTextBlock.BeginScrollAtZeroAnimation();
        }

        /// <summary>
        /// A From 0 To 0 animation uses the default one-second duration and HoldEnd fill, so it
        /// keeps OffsetRelative at 0 until another animation replaces it.
        /// </summary>
        private void BeginScrollAtZeroAnimation()
        {
            DoubleAnimation moveToStartAnimation =
                new DoubleAnimation() 
                { 
                    From = 0.0, 
                    To = 0.0 
                };

            this.BeginAnimation(OffsetRelativeProperty, moveToStartAnimation);
        }

        #endregion AutoScroll Property

        #endregion Public Properties

        #region Initialization

        /// <summary>
        /// InitializeComponent must run first because the handlers use the named child elements it
        /// creates.
        /// </summary>
        public ScrollableTextBlock()
        {
            this.InitializeComponent();

            // After a resize, the overflow and offset are recomputed against the
            // TextWidthConstraint that the latest measure pass stored.
            this.SizeChanged +=
                (o, e) =>
                {
                    this.ResetContentTextBlockText();
                };
        }

        #endregion Initialization

        #region Private Methods

        /// <summary>
        /// Rebuilds TextWidth and the per-character table from the current Text. This makes one
        /// measure call per character for the character alone and one for its whole prefix, so the
        /// measured text grows with the square of the length.
        /// </summary>
        private void ResetTextCharacters()
        {
            if (this.TextCharacters == null)
            {
                this.TextCharacters = new List<TextCharacter>();
            }
            else
            {
                this.TextCharacters.Clear();
            }

            // With no text, or before the named text block exists, the table stays empty and the
            // width is 0, so Character mode shows the text unchanged.
            if (string.IsNullOrEmpty(this.Text) ||
                this.ContentTextBlock == null)
            {
                this.TextWidth = 0.0;
                return;
            }

            this.TextWidth = UIHelper.MeasureString(this.Text, this.ContentTextBlock).Width;

            for (int i = 0; i < this.Text.Length; i++)
            {
                this.TextCharacters.Add(
                    new TextCharacter()
                    {
                        Character = this.Text[i],
                        Width = UIHelper.MeasureString(this.Text[i].ToString(), this.ContentTextBlock).Width,
                        CumulativeWidth = UIHelper.MeasureString(this.Text.Substring(0, (i + 1)), this.ContentTextBlock).Width
                    });
            }
        }

        /// <summary>
        /// Recomputes Extent, ScrollableWidth and InternalOffset for the current Text and width,
        /// then redraws. Empty text clears all three back to their defaults and hides the content
        /// block.
        /// </summary>
        private void ResetContentTextBlockText()
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.ClearValue(ExtentPropertyKey);
                this.ClearValue(ScrollableWidthPropertyKey);
                this.ClearValue(InternalOffsetProperty);

                this.ContentTextBlock.Visibility = Visibility.Collapsed;
                this.ContentTextBlock.ClearValue(TextBlock.TextProperty);

                return;
            }

            this.ContentTextBlock.Visibility = Visibility.Visible;

            double width = UIHelper.MeasureString(this.Text, this.ContentTextBlock).Width;
            this.Extent = width;

            // Text that fits resets the overflow and the scroll position and shows the text as is.
            if (width <= this.TextWidthConstraint)
            {
                this.ClearValue(ScrollableWidthPropertyKey);
                this.ClearValue(InternalOffsetProperty);

                this.ContentTextBlock.Visibility = Visibility.Visible;
                this.ContentTextBlock.Text = this.Text;
            }

            // Runs in both cases. When the text fits, the difference is 0 or negative and is
            // coerced to 0, leaving IsTextTrimmed false. Example: Extent 300 and constraint 120
            // give 180.
            this.ScrollableWidth = this.Extent - this.TextWidthConstraint;
            // InternalOffset is only coerced when it is set, so it is set again here to bring a
            // previous offset within a smaller new overflow.
            this.InternalOffset = Math.Min(this.InternalOffset, this.ScrollableWidth);

            this.UpdateViewport();
        }

        /// <summary>
        /// Renders the text for the current offset and mode.
        /// </summary>
        private void UpdateViewport()
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.LeftEllipsis.Visibility = Visibility.Collapsed;
                this.RightEllipsis.Visibility = Visibility.Collapsed;
                this.ContentTextBlock.Visibility = Visibility.Collapsed;
                this.ContentTextBlock.ClearValue(TextBlock.TextProperty);
                this.OffsetForTransform = 0.0;

                return;
            }

            switch (this.ScrollMode)
            {
                case ScrollModeType.Character:

                    // Finds the first character whose prefix width reaches TextWidth - constraint
                    // + EllipsisWidth: how much of the start must go for the rest plus a leading
                    // ellipsis to fit. With TextWidth 300, constraint 120 and EllipsisWidth 12,
                    // the cut-off is the first prefix of at least 192 px.
                    if (this.TextCharacters != null &&
                        this.TextCharacters.Count > 0)
                    {
                        int endCharacterIdx = this.TextCharacters.FindIndex(c => c.CumulativeWidth >= this.TextWidth - this.TextWidthConstraint + this.EllipsisWidth);

                        // Untrimmed text, or no prefix wide enough, shows the whole text and
                        // leaves any overflow to trailing trimming.
                        if (!this.IsTextTrimmed ||
                            endCharacterIdx == -1)
                        {
                            this.ContentTextBlock.Text = this.Text;
                        }
                        else if (this.ScrollableWidth > 0.0)
                        {
                            // Maps the offset fraction onto the first endCharacterIdx + 1
                            // characters. With endCharacterIdx 9 and the offset halfway through
                            // ScrollableWidth, floor(10 × 0.5) gives 5, so the first five
                            // characters are dropped; a full offset drops ten.
                            int firstCharacterIdx = (int)Math.Floor(((double)(endCharacterIdx + 1)) * (this.InternalOffset / this.ScrollableWidth));

                            // A leading "..." marks dropped characters; with none dropped, the
                            // text starts at its first character with no ellipsis.
                            this.ContentTextBlock.Text = (firstCharacterIdx > 0 ? "..." : "") + this.Text.Substring(firstCharacterIdx);
                        }
                        else
                        {
                            this.ContentTextBlock.ClearValue(TextBlock.TextProperty);
                        }
                    }

                    break;
                case ScrollModeType.Pixel:
                    
                    // The left ellipsis appears once scrolled at all. The right one stays while
                    // the offset is at or below the floored overflow, so it is still shown at the
                    // fully scrolled position.
                    this.LeftEllipsis.Visibility = this.IsTextTrimmed && this.InternalOffset > 0.0 ? Visibility.Visible : Visibility.Collapsed;
                    this.RightEllipsis.Visibility = this.IsTextTrimmed && this.InternalOffset <= Math.Floor(this.ScrollableWidth) ? Visibility.Visible : Visibility.Collapsed;

                    // The text moves left by the offset plus one ellipsis width, so its visible
                    // part begins after the left ellipsis: offset 30 with EllipsisWidth 12 gives
                    // -42. At offset 0 there is no shift and no left ellipsis.
                    this.OffsetForTransform = this.InternalOffset > 0.0 ? ((this.EllipsisWidth + this.InternalOffset) * -1) : 0.0;
                    this.ContentTextBlock.Text = this.Text;

                    break;
            }

            // The panel's minimum height follows the content block's current rendered height.
            this.RootPanel.MinHeight = this.ContentTextBlock.ActualHeight;
        }

        /// <summary>
        /// Records the width constraint for the overflow calculations and reports a width no wider
        /// than the constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.TextWidthConstraint = constraint.Width;

            if (this.ScrollMode == ScrollModeType.Character)
            {
                // Character mode caps the content block at the available width each pass, so
                // built-in trailing trimming tracks resizes.
                this.ContentTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                this.ContentTextBlock.MaxWidth = constraint.Width;
            }

            Size s = base.MeasureOverride(constraint);
            // Width is the larger of the child's desired width and TextWidth, limited to the
            // constraint. With constraint 100 and TextWidth 250 it reports 100; with an infinite
            // constraint it reports the larger of the two.
            s.Width = Math.Min(constraint.Width, Math.Max(s.Width, this.TextWidth));

            return s;
        }

        #endregion Private Methods
    }
}
