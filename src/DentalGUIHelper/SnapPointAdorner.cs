/*
 * Draws an overlay on a Slider that marks every snap point and highlights the snap target the
 * slider is currently near. Bindings copy the slider's visibility, mouse-over, opacity, foreground
 * and current snap target from SliderService onto private dependency properties of the adorner.
 * Mouse capture on the slider sets a dragging flag. Changes to the target or the dragging flag
 * animate SnapAnimationProgress between 0 and 1, and each frame re-renders. OnRender draws
 * gradient areas out to the target's bounds and two bars growing toward the middle, both scaled by
 * that progress, then small fixed ticks at the top and bottom for every snap point. SnapValue and
 * the bounds are multiplied by the slider's width, so they are used as fractions of it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    /// <summary>
    /// Implementation of an adorner to be placed above a slider visual that shows
    /// its snap points and animates the snap area during dragging.
    /// </summary>
    public class SnapPointAdorner : Adorner
    {
        #region ##### CONSTANTS #####
        /// <summary>
        /// Each tick is 2 px wide and 4 px tall; the width is halved to center the ticks on the
        /// snap position.
        /// </summary>
        private static Size SNAP_TICK_SIZE = new Size(2, 4);
        #endregion ##### CONSTANTS #####

        #region ##### DEPENDENCY PROPERTIES #####
        /// <summary>
        /// Fed one-way from SliderService.CurrentSnapTargetValueProperty on the slider; each change
        /// restarts the fade animation.
        /// </summary>
        private static readonly DependencyProperty CurrentSnapTargetProperty =
            DependencyProperty.Register("CurrentSnapTarget",
                typeof(SliderSnapPoint),
                typeof(SnapPointAdorner),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
                {PropertyChangedCallback = CurrentSnapTargerOrSnapAnimationVisibleChanged});

        /// <summary>
        /// Null when the slider is not near any snap point.
        /// </summary>
        private SliderSnapPoint CurrentSnapTarget
        {
            get => (SliderSnapPoint)GetValue(CurrentSnapTargetProperty);
            set => SetValue(CurrentSnapTargetProperty, value);
        }

        /// <summary>
        /// Plain property, not a dependency property. It keeps the previous target so that OnRender
        /// can still draw around it while the fade-out runs after CurrentSnapTarget becomes null.
        /// </summary>
        private SliderSnapPoint LastSnapTarget { get; set; }



        /// <summary>
        /// True from the slider gaining mouse capture until it loses it. It shares the change
        /// callback with CurrentSnapTarget.
        /// </summary>
        private static readonly DependencyProperty SliderIsDraggingProperty =
            DependencyProperty.Register("SliderIsDragging",
                typeof(bool),
                typeof(SnapPointAdorner),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
                    {PropertyChangedCallback = CurrentSnapTargerOrSnapAnimationVisibleChanged});

        private bool SliderIsDragging
        {
            get => (bool)GetValue(SliderIsDraggingProperty);
            set => SetValue(SliderIsDraggingProperty, value);
        }



        /// <summary>
        /// Runs from 0 to 1 and is only ever changed by animations. AffectsRender makes each
        /// animation frame redraw the adorner.
        /// </summary>
        private static readonly DependencyProperty SnapAnimationProgressProperty =
            DependencyProperty.Register("SnapAnimationProgress",
                typeof(double),
                typeof(SnapPointAdorner),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Shared callback for the target and the dragging flag.
        /// </summary>
        private static void CurrentSnapTargerOrSnapAnimationVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            {
                if (d is not SnapPointAdorner snapPointAdorner) return;

                // A dragging-flag change has bool values, so LastSnapTarget is only updated when a
                // snap target changes. Going from target A to null stores A; going from null to B
                // stores null.
                if (e.NewValue is SliderSnapPoint || e.OldValue is SliderSnapPoint)
                {
                    // store the last Snap-Value for the animation
                    snapPointAdorner.LastSnapTarget = e.OldValue as SliderSnapPoint;
                }

                // lastly determine if the animation should fade-in or fade-out
                snapPointAdorner.PlayOrStopSnapAnimation();
            }
        }

        /// <summary>
        /// fades in / fades out the animation
        /// </summary>
        private void PlayOrStopSnapAnimation()
        {
            // Starting each new animation from the current animated value lets an interrupted fade
            // continue from where it is, without a jump.
            double animationBegin = this.SnapAnimationProgress;

            // can we currently snap to a value?
            if (this.CurrentSnapTarget != null && this.SliderIsDragging)
            {
                // animate to 100% -> snap value available & slider being dragged
                DoubleAnimation snapValueInAnimation =
                    new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(500)))
                    {
                        // Fades in over 500 ms with ease-out, only while a target exists and the
                        // slider is being dragged.
                        From = animationBegin,
                        EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                    };

                // BeginAnimation replaces any running animation on this property.
                this.BeginAnimation(SnapAnimationProgressProperty, snapValueInAnimation);
            }
            else
            {
                // animate to 0 % -> no snap value / slider not being dragged
                DoubleAnimation snapValueOutAnimation =
                    new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(200)))
                    {
                        // Fades out over a shorter 200 ms with ease-in, as soon as either
                        // condition stops holding.
                        From = animationBegin,
                        EasingFunction = new QuadraticEase 
                        { 
                            EasingMode = EasingMode.EaseIn 
                        }
                    };

                // After the fade-out ends, the property stays at 0, so nothing animated is drawn.
                this.BeginAnimation(SnapAnimationProgressProperty, snapValueOutAnimation);
            }
        }

        private double SnapAnimationProgress
        {
            get => (double)GetValue(SnapAnimationProgressProperty);
            set => SetValue(SnapAnimationProgressProperty, value);
        }



        /// <summary>
        /// Bound to the slider's Foreground; each change rebuilds the gradient brushes so they
        /// match the current color.
        /// </summary>
        private static readonly DependencyProperty TargetForegroundProperty =
            DependencyProperty.Register("TargetForeground",
                typeof(Brush),
                typeof(SnapPointAdorner),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
                {
                    // make sure, we always have the correct background color
                    PropertyChangedCallback = (o, e) =>
                    {
                        if (o is not SnapPointAdorner snapPointAdorner) return;
                        snapPointAdorner.InitializeBrushes();
                    }
                });

        /// <summary>
        /// Also fills the animated bars and the static ticks, which work with any brush type,
        /// unlike the gradients.
        /// </summary>
        private Brush TargetForeground
        {
            get => (Brush)GetValue(TargetForegroundProperty);
            set => SetValue(TargetForegroundProperty, value);
        }
        #endregion ##### DEPENDENCY PROPERTIES #####

        //Brushes for the Gradients
        private LinearGradientBrush LeftSnapAreaBrush;
        /// <summary>
        /// Both gradient brushes are null whenever the foreground is not a SolidColorBrush; the
        /// gradient areas are then skipped.
        /// </summary>
        private LinearGradientBrush RightSnapAreaBrush;

        /// <summary>
        /// InitializeBrushes runs after InitializeBindings so it can read the bound foreground.
        /// </summary>
        public SnapPointAdorner(Slider adornedSlider) : base(adornedSlider)
        {
            this.InitializeBindings();
            this.InitializeBrushes();
            this.AddEventHandlers();

            // let mouse events bubble up
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Every binding's source is the adorned slider, set directly rather than through a
        /// DataContext.
        /// </summary>
        private void InitializeBindings()
        {
            // Visibility depends on Adorned-Visibility + IsMouseOver
            MultiBinding visibilityBinding = new MultiBinding { Converter = new BooleanToVisibilityMultiConverter(), ConverterParameter = "c" };

            // nameof resolves to the IsVisible property name, which the binding path reads on the
            // slider.
            Binding adornedVisibilityBinding = new Binding { Source = this.AdornedElement, Path = new PropertyPath(nameof(this.IsVisible)) };
            visibilityBinding.Bindings.Add(adornedVisibilityBinding);

            // The slider's IsMouseOver is the second input; BooleanToVisibilityMultiConverter with
            // parameter "c" combines the two values into the adorner's Visibility.
            Binding mouseOverBinding = new Binding { Source = this.AdornedElement, Path = new PropertyPath(nameof(this.IsMouseOver)) };
            visibilityBinding.Bindings.Add(mouseOverBinding);

            this.SetBinding(VisibilityProperty, visibilityBinding);

            //Bind Opacity to the Opacity of the Slider
            Binding opacityBinding = new() { Source = this.AdornedElement, Path = new(nameof(this.AdornedElement.Opacity)) };
            // Fading or dimming the slider affects the overlay in the same way.
            this.SetBinding(OpacityProperty, opacityBinding);

            // get the current Foreground-Brush from the Adorned Slider
            Binding foregroundBinding = new Binding { Source = this.AdornedElement, Path = new PropertyPath("Foreground") };
            // Setting this binding feeds TargetForegroundProperty, whose callback rebuilds the
            // brushes.
            this.SetBinding(TargetForegroundProperty, foregroundBinding);

            // get the current Snap Value
            Binding currentValueBinding = new Binding
            {
                Path = new PropertyPath(SliderService.CurrentSnapTargetValueProperty),
                Source = this.AdornedElement,
                Mode = BindingMode.OneWay
            };

            // One-way, so the adorner only reads the snap target and never writes it back to the
            // slider.
            this.SetBinding(CurrentSnapTargetProperty, currentValueBinding);
        }

        /// <summary>
        /// derive the Brushes from the Former Foreground
        /// </summary>
        private void InitializeBrushes()
        {
            // Cleared first, so a later non-solid foreground leaves no stale gradients from an
            // earlier color.
            this.LeftSnapAreaBrush = null;
            this.RightSnapAreaBrush = null;

            if (this.TargetForeground is not SolidColorBrush)
                return;

            // Prepare color conversions
            DentalConfig.Converters.BrushToTransmittantBrushConverter brushToTransparentBrushConverter = new DentalConfig.Converters.BrushToTransmittantBrushConverter();
            // ApplyOpacityToAlpha is set so the brush's opacity is included in the colors the
            // converter returns.
            BrushToColorConverter brushToColorConverter = new BrushToColorConverter { ApplyOpacityToAlpha = true };

            // Get main color and transparent color
            SolidColorBrush solidTransparentBrush = brushToTransparentBrushConverter.Convert(this.TargetForeground, typeof(SolidColorBrush), "0.0", CultureInfo.InvariantCulture) as SolidColorBrush;
            // Full-strength color for the outer ends of both gradients.
            Color mainColor = (Color)brushToColorConverter.Convert(this.TargetForeground, typeof(Color), null, CultureInfo.InvariantCulture);
            // The color of the brush converted with parameter "0.0"; it is used where the
            // gradients meet at the snap position.
            Color transparentColor = (Color)brushToColorConverter.Convert(solidTransparentBrush, typeof(Color), null, CultureInfo.InvariantCulture);

            // Left-Side Gradient
            this.LeftSnapAreaBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            // The left area ends at the snap position, so this gradient is full color at its outer
            // left end and fades toward the snap value.
            this.LeftSnapAreaBrush.GradientStops.Add(new GradientStop(mainColor, 0));
            this.LeftSnapAreaBrush.GradientStops.Add(new GradientStop(transparentColor, 1));

            // Right-Side-Gradient
            this.RightSnapAreaBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };

            // The right area begins at the snap position, so this gradient fades in from the snap
            // value to full color at its outer right end.
            this.RightSnapAreaBrush.GradientStops.Add(new GradientStop(transparentColor, 0));
            this.RightSnapAreaBrush.GradientStops.Add(new GradientStop(mainColor, 1));
        }

        /// <summary>
        /// Mouse capture is used as the dragging signal; it begins and ends with a press on the
        /// slider.
        /// </summary>
        private void AddEventHandlers()
        {
            // register events to the adorned slider
            this.AdornedElement.GotMouseCapture += this.AdornedElement_GotMouseCapture;
            this.AdornedElement.LostMouseCapture += this.AdornedElement_LostMouseCapture;
        }

        /// <summary>
        /// The constructor attaches these handlers and nothing here detaches them, so the code that
        /// owns the adorner must call this method when it removes the adorner.
        /// </summary>
        public void RemoveDragHandlers()
        {
            if (this.AdornedElement == null) return;

            this.AdornedElement.GotMouseCapture -= this.AdornedElement_GotMouseCapture;
            this.AdornedElement.LostMouseCapture -= this.AdornedElement_LostMouseCapture;
        }

        /// <summary>
        /// Setting the dependency property fires the shared callback, which starts the fade-in if a
        /// target exists.
        /// </summary>
        private void AdornedElement_GotMouseCapture(Object sender, MouseEventArgs e)
        {
            this.SliderIsDragging = true;
        }

        /// <summary>
        /// Setting the dependency property fires the shared callback, which starts the fade-out.
        /// </summary>
        private void AdornedElement_LostMouseCapture(Object sender, MouseEventArgs e)
        {
            this.SliderIsDragging = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws nothing when the adorned element is not a Slider.
            if (this.AdornedElement is not Slider slider) return;

            SliderSnapPointsCollection snapPoints = SliderService.GetSnapPoints(slider);

            // With no snap points, nothing is drawn at all, including the animated target.
            if (snapPoints is null or { Count: 0 }) return; // do not show otherwise

            // All positions are relative to the slider's rendered size, with the origin at its
            // top-left.
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // invisible pen
            Pen invisiblePen = new Pen(Brushes.Transparent, 0);

            // Prefers the current target; when there is none, it falls back to LastSnapTarget so
            // the fade-out still has a position to shrink toward.
            SliderSnapPoint snapTarget = null;

            if (this.CurrentSnapTarget != null)
                snapTarget = this.CurrentSnapTarget;
            else if (this.LastSnapTarget != null)
                snapTarget = this.LastSnapTarget;

            // Animated parts are drawn first, so the static ticks drawn last appear on top of
            // them.
            if (snapTarget != null)
            {
                // Draw animated background
                this.DrawAnimatedAreaBetweenBounds(drawingContext, snapTarget, adornedElementRect, invisiblePen);

                // Draw animated snap ticks
                this.DrawAnimatedSnapValue(drawingContext, snapTarget, adornedElementRect, invisiblePen);
            }

            // draw static, unanimated Snap-Ticks on Top
            this.DrawSnapTicks(drawingContext, snapPoints, adornedElementRect, invisiblePen);
        }

        /// <summary>
        /// Each side's width is the distance from the snap value to its bound, scaled by the width
        /// and the progress. Example: width 200, snap 0.5, bounds 0.4 and 0.7, progress 1 gives
        /// left 20 and right 40, drawn over x 80 to 100 and 100 to 140; at progress 0.5 the widths
        /// are 10 and 20.
        /// </summary>
        private void DrawAnimatedAreaBetweenBounds(DrawingContext drawingContext,
            SliderSnapPoint snapTarget, Rect adornedElementRect, Pen pen)
        {
            // A lower bound at or above the snap value gives zero or a negative width here, and
            // that side is skipped.
            double snapPixelPositionLeft = adornedElementRect.Width * (snapTarget.SnapValue - snapTarget.LowerBound) * this.SnapAnimationProgress;
            double snapPixelPositionRight = adornedElementRect.Width * (snapTarget.UpperBound - snapTarget.SnapValue) * this.SnapAnimationProgress;

            // Abort here -> no animated background
            if (snapPixelPositionLeft <= 0 && snapPixelPositionRight <= 0) return;

            // The snap position in pixels; both areas start from it, one growing left and one
            // growing right.
            double snapValuePositionHorizontal = adornedElementRect.Width * snapTarget.SnapValue;

            // Left-Side Gradient
            if (snapPixelPositionLeft > 0 && this.LeftSnapAreaBrush != null)
                drawingContext.DrawGeometry(this.LeftSnapAreaBrush, pen,
                    new RectangleGeometry(new Rect(snapValuePositionHorizontal - snapPixelPositionLeft, 0,
                        snapPixelPositionLeft, adornedElementRect.Height)));

            // Right-Side-Gradient
            if (snapPixelPositionRight > 0 && this.RightSnapAreaBrush != null)
                drawingContext.DrawGeometry(this.RightSnapAreaBrush, pen,
                    new RectangleGeometry(new Rect(snapValuePositionHorizontal, 0, snapPixelPositionRight, adornedElementRect.Height)));

        }

        /// <summary>
        /// Draw the vertical snap ticks that are animated by growing in height
        /// </summary>
        private void DrawAnimatedSnapValue(DrawingContext drawingContext, SliderSnapPoint snapTarget, Rect adornedElementRect, Pen pen)
        {
            // Example: width 200 and snap 0.5 give x = 100 - 1 = 99, centering the 2 px bar. With
            // height 20 and progress 1, verticalPosition = (10 - 4) * 1 = 6.
            double horizontalPosition = adornedElementRect.Width * snapTarget.SnapValue - SNAP_TICK_SIZE.Width / 2;
            // At full progress the bars fill the space between the static ticks: in the example
            // the top bar spans y 4 to 10 and the bottom bar spans y 10 to 16.
            double verticalPosition = (adornedElementRect.Height / 2 - SNAP_TICK_SIZE.Height) * this.SnapAnimationProgress;

            // The top bar starts just below the static top tick. The bottom bar ends just above
            // the static bottom tick, and both grow toward the vertical middle.
            GeometryGroup group = new GeometryGroup();
            // Top
            group.Children.Add(new RectangleGeometry(new Rect(horizontalPosition, SNAP_TICK_SIZE.Height,
                SNAP_TICK_SIZE.Width,
                verticalPosition)));
            // Bottom
            group.Children.Add(new RectangleGeometry(new Rect(horizontalPosition,
                adornedElementRect.Height - SNAP_TICK_SIZE.Height - verticalPosition,
                SNAP_TICK_SIZE.Width,
                verticalPosition)));

            // Both bars are filled in one call with the slider's foreground.
            drawingContext.DrawGeometry(this.TargetForeground, pen,  group);


        }

        /// <summary>
        /// Puts a 2x4 tick at the top edge and at the bottom edge for every snap point, all in one
        /// geometry group drawn in a single call.
        /// </summary>
        private void DrawSnapTicks(DrawingContext drawingContext,
            SliderSnapPointsCollection snapPoints, Rect adornedElementRect, Pen pen)
        {
            GeometryGroup group = new GeometryGroup();

            foreach (SliderSnapPoint snapPoint in snapPoints)
            {
                // Same centering as the animated bars, so the static and animated marks line up on
                // each snap value.
                double horizontalPosition = adornedElementRect.Width * snapPoint.SnapValue - SNAP_TICK_SIZE.Width / 2;

                group.Children.Add(new RectangleGeometry(new Rect(horizontalPosition, 0,
                    SNAP_TICK_SIZE.Width, SNAP_TICK_SIZE.Height)));

                group.Children.Add(new RectangleGeometry(new Rect(horizontalPosition,
                    adornedElementRect.Height - SNAP_TICK_SIZE.Height,
                    SNAP_TICK_SIZE.Width,
                    SNAP_TICK_SIZE.Height)));
            }

            // Uses the raw foreground, so the ticks are drawn even when the gradient brushes are
            // null.
            drawingContext.DrawGeometry(this.TargetForeground, pen, group);
        }

    }
}
