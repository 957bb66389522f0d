using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalGUIHelper;

// EXAMPLE USE
// Put a parent Canvas inside a parent Grid that both span the desired display area
// The control you want to align with the other control should be inside the parent Canvas
// ReSharper disable once StructuredMessageTemplateProblem
// Use this as an attached property, i.e. <localHelpers:CanvasHelper.PositionAndSizeTarget="{Binding ElementName=MyControl}" />
// This will set the target control's horizontal and vertical position to "Left" and "Top" properties based on your other control's offset from its parent canvas
// This will also bind the target control's "Width" and "Height" properties to your other control's "ActualWidth" and "ActualHeight" properties
// And most importantly, this will also bind your target control's Visibility property to your other control's IsVisible property
// You can also auto-size your control to the entire display by setting
// <localHelpers:CanvasHelper.PositionAndSizeTarget="{Binding ElementName=ParentCanvasControl}" />
// To hide your target control off-screen, use <localHelpers:CanvasHelper.HideOffScreen="True" />

/// <summary>
/// An attached property helper class for positioning and sizing the target control using a Canvas control.
/// Use this as an attached property, i.e. <localHelpers:CanvasHelper.PositionAndSizeTarget="{Binding ElementName=MyControl}" />
/// This will set the target control's horizontal and vertical position to "Left" and "Top" properties based on the MyControl's offset from its parent canvas
/// This will also bind the target control's "Width" and "Height" properties to MyControl's "ActualWidth" and "ActualHeight" properties
/// This will also bind your target control's Visibility property to your MyControl's IsVisible property
/// </summary>
public class CanvasHelper
{
    /// <summary>
    /// Shared by every element that uses PositionAndSizeTarget. It maps true to Visible and false
    /// to Collapsed, so a hidden target collapses the overlay instead of leaving an invisible box.
    /// </summary>
    private static BooleanToVisibilityConverter BoolToVis = new BooleanToVisibilityConverter();

    /// <summary>
    /// Private per-element storage for the LayoutUpdated handler subscribed to the current target.
    /// It lets the next change or a HideOffScreen toggle unsubscribe the same delegate instance.
    /// </summary>
    private static readonly DependencyProperty PositionAndSizeTargetEventHandlerProperty = DependencyProperty.RegisterAttached("PositionAndSizeTargetEventHandler",
        typeof(EventHandler),
        typeof(CanvasHelper),
        new PropertyMetadata());
    private static EventHandler GetPositionAndSizeTargetEventHandler(DependencyObject obj) => (EventHandler)obj.GetValue(PositionAndSizeTargetEventHandlerProperty);
    private static void SetPositionAndSizeTargetEventHandler(DependencyObject obj, EventHandler value) => obj.SetValue(PositionAndSizeTargetEventHandlerProperty, value);

    /// <summary>
    /// Makes the element follow the given target's position, size and visibility. It only acts when
    /// the element's direct logical parent is a Canvas; otherwise setting it does nothing.
    /// </summary>
    public static readonly DependencyProperty PositionAndSizeTargetProperty = DependencyProperty.RegisterAttached("PositionAndSizeTarget",
        typeof(FrameworkElement),
        typeof(CanvasHelper),
        new PropertyMetadata
        {
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                FrameworkElement frameworkElement = obj as FrameworkElement;
                if (frameworkElement == null) return;

                // Position is computed relative to this canvas, so the element must be an
                // immediate child of it.
                Canvas parentCanvas = frameworkElement.Parent as Canvas;
                if (parentCanvas == null) return;

                // Unsubscribes the handler created for the previous target. Without this the old
                // target would keep moving the element after the target changes.
                EventHandler layoutUpdatedHandler = GetPositionAndSizeTargetEventHandler(frameworkElement);
                if (layoutUpdatedHandler != null)
                {
                    FrameworkElement oldPositionAndSizeTarget = changeEvent.OldValue as FrameworkElement;
                    if (oldPositionAndSizeTarget != null)
                        oldPositionAndSizeTarget.LayoutUpdated -= layoutUpdatedHandler;
                }

                FrameworkElement newPositionAndSizeTarget = changeEvent.NewValue as FrameworkElement;
                if (newPositionAndSizeTarget != null)
                {
                    // A new delegate is made on every change, so the -= on the next line cannot
                    // remove a handler from an earlier change; only the stored handler removes
                    // that one.
                    layoutUpdatedHandler = (o, e) =>
                    {
                        // The target's top-left corner in canvas coordinates. A target at (120,
                        // 40) inside the canvas puts the element at Left 120, Top 40.
                        Point relativeLocation = newPositionAndSizeTarget.TranslatePoint(new Point(0, 0), parentCanvas);
                        Canvas.SetLeft(frameworkElement, relativeLocation.X);
                        Canvas.SetTop(frameworkElement, relativeLocation.Y);
                    };

                    // While parked off-screen, the handler is stored but not subscribed, so layout
                    // passes cannot pull the element back. HideOffScreen subscribes it again when
                    // cleared.
                    if (GetHideOffScreen(frameworkElement) == false)
                    {
                        newPositionAndSizeTarget.LayoutUpdated -= layoutUpdatedHandler;
                        newPositionAndSizeTarget.LayoutUpdated += layoutUpdatedHandler;
                    }

                    // Size and visibility are bound, not set, so they keep tracking the target
                    // without the LayoutUpdated handler, even while the element is off-screen.
                    Binding bindingWidth = new Binding
                    {
                        Path = new PropertyPath("ActualWidth"),
                        Source = newPositionAndSizeTarget
                    };
                    frameworkElement.SetBinding(FrameworkElement.WidthProperty, bindingWidth);

                    Binding bindingHeight = new Binding
                    {
                        Path = new PropertyPath("ActualHeight"),
                        Source = newPositionAndSizeTarget
                    };
                    frameworkElement.SetBinding(FrameworkElement.HeightProperty, bindingHeight);

                    Binding bindingVisible = new Binding
                    {
                        Path = new PropertyPath("IsVisible"),
                        Source = newPositionAndSizeTarget,
                        Converter = BoolToVis
                    };
                    frameworkElement.SetBinding(FrameworkElement.VisibilityProperty, bindingVisible);
                }
                else
                {
                    // A null target clears the stored handler and the three bindings, leaving
                    // Left/Top at their last values.
                    layoutUpdatedHandler = null;
                    BindingOperations.ClearBinding(frameworkElement, FrameworkElement.WidthProperty);
                    BindingOperations.ClearBinding(frameworkElement, FrameworkElement.HeightProperty);
                    BindingOperations.ClearBinding(frameworkElement, FrameworkElement.VisibilityProperty);
                }

                SetPositionAndSizeTargetEventHandler(frameworkElement, layoutUpdatedHandler);
            }
        });
    public static FrameworkElement GetPositionAndSizeTarget(DependencyObject obj) => (FrameworkElement)obj.GetValue(PositionAndSizeTargetProperty);
    public static void SetPositionAndSizeTarget(DependencyObject obj, FrameworkElement value) => obj.SetValue(PositionAndSizeTargetProperty, value);

    /// <summary>
    /// Parks the element far below all screens while keeping its bindings. It only acts on elements
    /// whose direct parent is a Canvas and only when the value actually changes.
    /// </summary>
    public static readonly DependencyProperty HideOffScreenProperty = DependencyProperty.RegisterAttached("HideOffScreen",
        typeof(bool),
        typeof(CanvasHelper),
        new PropertyMetadata
        {
            DefaultValue = false,
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                FrameworkElement element = obj as FrameworkElement;
                if (element == null) return;

                Canvas parentCanvas = element.Parent as Canvas;
                if (parentCanvas == null) return;

                bool hideOffScreen = (bool)changeEvent.NewValue;
                // Equal old and new values mean nothing to do.
                bool oldHideOffScreen = (bool)changeEvent.OldValue;

                if (oldHideOffScreen == hideOffScreen)
                    return;

                FrameworkElement positionAndSizeTarget = GetPositionAndSizeTarget(element);
                EventHandler layoutUpdatedHandler = GetPositionAndSizeTargetEventHandler(element);

                if (hideOffScreen == true)
                {
                    // Stops position tracking, otherwise the next layout pass would set Top back
                    // onto the target.
                    if (positionAndSizeTarget != null && layoutUpdatedHandler != null)
                        positionAndSizeTarget.LayoutUpdated -= layoutUpdatedHandler;

                    double totalHeight = 0;

                    // Sums the device heights of all monitors. For example, two 1080-pixel screens
                    // give 2160, so Top becomes 8640.
                    foreach (DentalConfig.Utils.WPFScreen screen in DentalConfig.Utils.WPFScreen.AllScreens)
                    {
                        totalHeight += screen.DeviceBounds.Height;
                    }

                    // To fully hide off screen message regardless of what the ideal setting would be for the screen,
                    // the off screen offset is set to be the total height of all monitors, times a factor of 4 for good measure.
                    Canvas.SetTop(element, totalHeight * 4);
                }
                else
                {
                    // Clearing Top before resubscribing avoids leaving the parked offset in place
                    // if no handler exists.
                    element.ClearValue(Canvas.TopProperty);
                    
                    if (positionAndSizeTarget != null && layoutUpdatedHandler != null)
                    {
                        positionAndSizeTarget.LayoutUpdated -= layoutUpdatedHandler;
                        positionAndSizeTarget.LayoutUpdated += layoutUpdatedHandler;
                        // Repositions immediately instead of waiting for the target's next layout
                        // pass; the handler ignores its arguments, so nulls are fine.
                        layoutUpdatedHandler.Invoke(null, null);
                    }
                }
            }
        });
    public static bool GetHideOffScreen(DependencyObject obj) => (bool)obj.GetValue(HideOffScreenProperty);
    public static void SetHideOffScreen(DependencyObject obj, bool value) => obj.SetValue(HideOffScreenProperty, value);
}
