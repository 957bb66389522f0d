/*
 * Provides a button that can draw a dashed focus frame in its adorner layer, and a FocusAdorner
 * that both draws the frame and takes over the button's mouse handling. The adorner is created
 * once in OnApplyTemplate, added or removed when ShowFocusVisual changes on a loaded button, and
 * from then on follows IsEnabled through IsEnabledChangedHandler. While present, the adorner
 * receives left clicks and hover events itself and passes them on to the button as Click, command
 * execution and IsMouseEntered.
 */
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static DentalConfig.ConfigBase;

namespace DentalGUIHelper
{
    public class SolverenButton : Button
    {
        public static readonly DependencyProperty ShowFocusVisualProperty = DependencyProperty.Register(nameof(ShowFocusVisual), typeof(bool), typeof(SolverenButton), new UIPropertyMetadata(false, (o, e) =>
        {
            var element = o as SolverenButton;
            // A change made before the button is loaded only stores the value; the adorner is not
            // added and the IsEnabled handler is not attached then.
            if (element.IsLoaded)
            {
                if ((bool)e.NewValue)
                {
                    AdornerLayer.GetAdornerLayer(element).Add(element.focusAdorner);
                    // Subscribing here ties enable tracking to ShowFocusVisual, so a button
                    // removes and restores its frame on IsEnabled changes only while the visual is
                    // switched on.
                    element.IsEnabledChanged += element.IsEnabledChangedHandler;
                }
                else
                {
                    AdornerLayer.GetAdornerLayer(element).Remove(element.focusAdorner);
                    element.IsEnabledChanged -= element.IsEnabledChangedHandler;
                }
            }
        }));
        public bool ShowFocusVisual
        {
            get { return (bool)GetValue(ShowFocusVisualProperty); }
            set { SetValue(ShowFocusVisualProperty, value); }
        }

        public static readonly DependencyProperty IsMouseEnteredProperty = DependencyProperty.Register(nameof(IsMouseEntered), typeof(bool), typeof(SolverenButton), new UIPropertyMetadata(false));
        /// <summary>
        /// Set by FocusAdorner on enter and leave, since the adorner receives the mouse events the
        /// button would otherwise get.
        /// </summary>
        public bool IsMouseEntered
        {
            get { return (bool)GetValue(IsMouseEnteredProperty); }
            set { SetValue(IsMouseEnteredProperty, value); }
        }

        public FocusAdorner focusAdorner { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The null check keeps a single adorner per button across repeated template
            // applications, so the Remove calls target the same instance that was added.
            if (focusAdorner == null)
            {
                focusAdorner = new FocusAdorner(this);
            }
        }

        private void IsEnabledChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only real transitions act: true to false removes the frame, and false to true adds
            // it back.
            if ((bool)e.OldValue == true && (bool)e.NewValue == false)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(focusAdorner);
            }
            if ((bool)e.OldValue == false && (bool)e.NewValue == true)
            {
                AdornerLayer.GetAdornerLayer(this).Add(focusAdorner);
            }
        }
    }

    public class FocusAdorner : Adorner
    {
        public FocusAdorner(UIElement element) : base(element)
        {

        }

        /// <summary>
        /// The adorner covers the button and receives its mouse input. Left clicks are therefore
        /// forwarded as Click, on press rather than release. Hover is mirrored into IsMouseEntered.
        /// Both expect the adorned element to be an SolverenButton.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var button = base.AdornedElement as Button;
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var command = button.Command;
            // A RoutedCommand is checked and run against CommandTarget, or against the button
            // itself when none is set; other commands use the plain ICommand calls, and in both
            // cases execution is skipped when CanExecute is false.
            if (command is RoutedCommand routed)
            {
                var target = button.CommandTarget ?? button;
                if (routed.CanExecute(button.CommandParameter, target))
                {
                    routed.Execute(button.CommandParameter, target);
                }
            }
            else if (command != null && command.CanExecute(button.CommandParameter))
            {
                command.Execute(button.CommandParameter);
            }
            // Marking the press handled stops it from travelling further as unhandled mouse input.
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            (base.AdornedElement as SolverenButton).IsMouseEntered = true;
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            (base.AdornedElement as SolverenButton).IsMouseEntered = false;
            e.Handled = true;
        }

        private delegate Point OffsetBuilder(Point entry, double margin_x, double margin_y);

        // modified to dev draw it inside the element
        protected override void OnRender(DrawingContext drawingContext)
        {
            var adornedElementRect = new Rect(AdornedElement.RenderSize);

            // Some arbitrary drawing implements.
            OffsetBuilder offsetter = (entry, margin_x, margin_y) =>
            {
                entry.Offset(margin_x, margin_y);
                return entry;
            };

            var myPen = new Pen(Application.Current.Resources["BrandBrush2"] as Brush, 2);
            myPen.DashStyle = new DashStyle();
            // Dash and gap lengths are multiples of the pen thickness, so with thickness 2 this
            // draws 2-unit dashes separated by 4-unit gaps.
            myPen.DashStyle.Dashes.Add(1);
            myPen.DashStyle.Dashes.Add(2);

            // Draw the four sides of the dashed rectangle.
            var margin = 4.0;
            base.OnRender(drawingContext);
            // Each corner is pulled 4 units inward, so a 100 by 30 button gets a frame from (4,4)
            // to (96,26).
            drawingContext.DrawLine(myPen, offsetter(adornedElementRect.TopLeft, margin, margin), offsetter(adornedElementRect.BottomLeft, margin, -margin));
            drawingContext.DrawLine(myPen, offsetter(adornedElementRect.TopLeft, margin, margin), offsetter(adornedElementRect.TopRight, -margin, margin));
            drawingContext.DrawLine(myPen, offsetter(adornedElementRect.BottomRight, -margin, -margin), offsetter(adornedElementRect.TopRight, -margin, margin));
            drawingContext.DrawLine(myPen, offsetter(adornedElementRect.BottomRight, -margin, -margin), offsetter(adornedElementRect.BottomLeft, margin, -margin));
        }
    }
}
