using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;


namespace DentalGUIHelper
{
    /// <summary>
    /// Shows a bitmap snapshot of the adorned element that fades from opacity 1 to 0 while growing
    /// from scale 1 to 2 about its centre, repeated, then removes itself. It is only created
    /// through the static Pulse methods.
    /// </summary>
    public class PulseAdorner : ControlAdorner
    {
        /// <summary>
        /// This is the total time in seconds for all pulses together, and each pulse lasts this
        /// divided by the pulse count.
        /// </summary>
        private const double DEFAULT_DURATION = 1d;
        private const int DEFAULT_AMOUNT = 3;
        private ScaleTransform ChildScaleTransform { get; set; }
        private Action _pulseAfterLayout;

        private PulseAdorner(UIElement adornedElement) : base(adornedElement)
        {
            if (adornedElement == null)
            {
                return;
            }

            // The pulse image must not take clicks meant for the control below.
            IsHitTestVisible = false;

            // Render the target element to an image only if the target layout is up to date, 
            // otherwise subsribe to the LayoutUpdated event of the target and render the image later.
            if (!adornedElement.IsMeasureValid || !adornedElement.IsArrangeValid)
            {
                adornedElement.LayoutUpdated -= AdornedElement_LayoutUpdated;   // First remove already existing eventhandler if somehow still there
                adornedElement.LayoutUpdated += AdornedElement_LayoutUpdated;   // Add eventhandler
            }
            else
            {
                RenderAdornedElementToChild();
            }
        }

        /// <summary>
        /// LayoutUpdated fires after any layout pass, not only this element's, so validity is
        /// checked again each time.
        /// </summary>
        private void AdornedElement_LayoutUpdated(object sender, EventArgs e)
        {
            // WPF layout calculations still not completed yet, wait for the next LayoutUpdated
            if (!AdornedElement.IsMeasureValid || !AdornedElement.IsArrangeValid)
            {
                return;
            }

            // Render only once
            AdornedElement.LayoutUpdated -= AdornedElement_LayoutUpdated;
            RenderAdornedElementToChild();
            _pulseAfterLayout?.Invoke();
        }

        private void RenderAdornedElementToChild()
        {

            // RenderTargetBitmap needs a positive pixel size, so for an empty element nothing is
            // rendered and Child stays null.
            if (AdornedElement.DesiredSize.Width <= 0 || AdornedElement.DesiredSize.Height <= 0)
            {
                return;
            }

            Rect area = new Rect(AdornedElement.DesiredSize);

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(AdornedElement), null, area);
            }

            // The bitmap is fixed at 96 DPI, which is one pixel per device-independent unit. The
            // cast truncates, so a 120.6 x 30.4 element gives a 120 x 30 bitmap.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int)area.Width,
                (int)area.Height,
                96,
                96,
                PixelFormats.Default);

            rtb.Render(drawingVisual);

            // The transform is kept in a property so Pulse can animate it. Origin 0.5,0.5 makes
            // the image grow from its centre.
            ChildScaleTransform = new ScaleTransform(1, 1);
            Child = new Image
            {
                Source = rtb,
                Width = AdornedElement.DesiredSize.Width,
                Height = AdornedElement.DesiredSize.Height,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = ChildScaleTransform
            };

            // This makes ControlAdorner.ArrangeOverride centre the image over the element.
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        private void Pulse(double durationSeconds, int pulseAmount)
        {
            // This is set first because the change to true calls the static Pulse. That call finds
            // this adorner already in the layer and returns, so no second pulse starts.
            SetIsPulsing(AdornedElement, true);

            // Zero or negative arguments clean up at once instead of animating.
            if (durationSeconds <= 0 || pulseAmount <= 0)
            {
                // Release pulse adorning and set IsPulsing back to false from Animation_Completed
                Animation_Completed(null, null);
                return;
            }

            // Without a snapshot there is nothing to animate: a snapshot still waiting for the
            // layout starts the pulse once it is taken, otherwise clean up at once.
            if (ChildScaleTransform == null)
            {
                if (_pulseAfterLayout == null && (!AdornedElement.IsMeasureValid || !AdornedElement.IsArrangeValid))
                {
                    _pulseAfterLayout = () => Pulse(durationSeconds, pulseAmount);
                    return;
                }
                AdornedElement.LayoutUpdated -= AdornedElement_LayoutUpdated;
                Animation_Completed(null, null);
                return;
            }

            // Define animation properties
            var duration = new Duration(TimeSpan.FromSeconds(durationSeconds / pulseAmount));
            var repeatBehavior = new RepeatBehavior(pulseAmount);
            // Each pulse changes fast at the start and slows towards the end.
            var fade = new QuadraticEase { EasingMode = EasingMode.EaseOut };

            // Animate the target opacity 
            if (Child != null)
            {
                var doubleAnimation = new DoubleAnimation(1, 0, duration)
                {
                    RepeatBehavior = repeatBehavior,
                    EasingFunction = fade
                };
                Child.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
            }

            // Animate the target scale
            if (ChildScaleTransform != null)
            {
                // One timeline drives both ScaleX and ScaleY so the image grows evenly.
                var scaleDoubleAnimation = new DoubleAnimation(1, 2, duration)
                {
                    RepeatBehavior = repeatBehavior,
                    EasingFunction = fade
                };
                // Wait for the completion of the last pulse before removing the adorner
                scaleDoubleAnimation.Completed -= Animation_Completed;  // First remove already existing eventhandler if somehow still there
                scaleDoubleAnimation.Completed += Animation_Completed;  // Add eventhandler
                ChildScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleDoubleAnimation);
                ChildScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleDoubleAnimation);
            }
        }

        /// <summary>
        /// Passing null to BeginAnimation stops the animations and drops the snapshot, then every
        /// PulseAdorner on the element is removed. Sender and args are not used, so it can be
        /// called directly.
        /// </summary>
        private void Animation_Completed(object sender, EventArgs e)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);

            if (adornerLayer == null)
            {
                return;
            }

            Adorner[] adorners = adornerLayer.GetAdorners(AdornedElement);
            if (adorners == null)
            {
                return;
            }

            if (Child != null)
            {
                Child.BeginAnimation(UIElement.OpacityProperty, null);
                Child = null;
            }

            if (ChildScaleTransform != null)
            {
                ChildScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                ChildScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                ChildScaleTransform = null;
            }

            foreach (Adorner adorner in adorners)
            {
                if (adorner is PulseAdorner pulseAdorner)
                {
                    // Release so the pulse adorner can be collected by GC
                    adornerLayer.Remove(pulseAdorner);

                    // Reset so the next setting of is pulsing to true triggers pulsing again
                    SetIsPulsing(pulseAdorner.AdornedElement, false);
                }
            }
        }

        /// <summary>
        /// With Inherits, descendants take the value too, and the change callback runs for each of
        /// them.
        /// </summary>
        public static readonly DependencyProperty IsPulsingProperty =
            DependencyProperty.RegisterAttached("IsPulsing",
            typeof(bool),
            typeof(PulseAdorner),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnIsPulsingChanged)));

        /// <summary>
        /// Shorthand for Pulse(target, 1, 3)
        /// </summary>
        /// <param name="target">UIElement to animate with pulse effect</param>
        public static void Pulse(UIElement target)
        {
            Pulse(target, DEFAULT_DURATION);
        }

        /// <summary>
        /// Shorthand for Pulse(target, durationSeconds, 3)
        /// </summary>
        /// <param name="target">UIElement to animate with pulse effect</param>
        /// <param name="durationSeconds">Duration of the pulse effect in seconds</param>
        public static void Pulse(UIElement target, double durationSeconds)
        {
            Pulse(target, durationSeconds, DEFAULT_AMOUNT);
        }

        /// <summary>
        /// Shorthand for Pulse(target, 1, pulseAmount)
        /// </summary>
        /// <param name="target">UIElement to animate with pulse effect</param>
        /// <param name="pulseAmount">Amount of pulses</param>
        public static void Pulse(UIElement target, int pulseAmount)
        {
            Pulse(target, DEFAULT_DURATION, pulseAmount);
        }

        /// <summary>
        /// Animates the provided UIElement with a radiating fade out effect.
        /// </summary>
        /// <param name="target">UIElement to animate with pulse effect</param>
        /// <param name="durationSeconds">Duration of the pulse effect in seconds</param>
        /// <param name="pulseAmount">Amount of pulses</param>
        public static void Pulse(UIElement target, double durationSeconds, int pulseAmount)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(target);
            if (adornerLayer == null)
            {
                return;
            }

            // If a PulseAdorner already exists, return from this method without doing anything
            Adorner[] adorners = adornerLayer.GetAdorners(target);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    if (adorner is PulseAdorner)
                    {
                        return;
                    }
                }
            }

            PulseAdorner pulseAdorner = new PulseAdorner(target);
            // It is added before pulsing so the IsPulsing callback raised inside Pulse finds it.
            adornerLayer.Add(pulseAdorner);

            pulseAdorner.Pulse(durationSeconds, pulseAmount);
        }

        public static void SetIsPulsing(UIElement element, bool value)
        {
            // A null element is ignored, and GetIsPulsing reports false for it.
            element?.SetValue(IsPulsingProperty, value);
        }

        public static bool GetIsPulsing(UIElement element)
        {
            return (bool?)element?.GetValue(IsPulsingProperty) ?? false;
        }

        private static void OnIsPulsingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Only a change from false to true starts a pulse. Setting false does nothing.
            if (!(sender is UIElement uiElement) || !(bool)args.NewValue || (bool)args.OldValue == (bool)args.NewValue)
            {
                return;
            }

            // Just use the default duration and pulseAmount values for now
            Pulse(uiElement);
        }
    }
}
