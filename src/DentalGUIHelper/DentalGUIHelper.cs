/*
 * Adds WPF helpers for sliders and list-view columns. SliderService exposes attached properties
 * that hook static handlers onto a Slider: one makes the value follow the pointer while a mouse or
 * stylus is dragged, one tracks which configured snap range the value is in during a drag, sets
 * the value to that range's snap value on release and places a SnapPointAdorner on the slider's
 * adorner layer, and one steps the value by SmallChange on the mouse wheel when the required
 * modifier keys are held. The handlers are shared by every slider, so per-slider state is kept
 * only in attached properties. SortableGridViewColumn adds sort settings, header translation, hide
 * and restore through zero width, and Width coercion against fixed, minimum and maximum limits.
 * ColumnViewportConverter turns a number into a Rect.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System;

namespace DentalGUIHelper;

#region slider point 

/// <summary>
/// Setting one of these attached properties adds or removes the matching handlers. Targets that are
/// not a Slider are ignored.
/// </summary>
public class SliderService : DependencyObject
{
    /// <summary>
    /// The callback returns early when the new and old values are equal, so setting true twice
    /// never adds the six handlers twice. Setting false removes exactly the handlers that true
    /// added.
    /// </summary>
    public static readonly DependencyProperty MoveToPointOnDragProperty =
        DependencyProperty.RegisterAttached("MoveToPointOnDrag", typeof(bool), typeof(SliderService),
            new PropertyMetadata((obj, changeEvent) =>
            {
                if (obj is not Slider slider
                    || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue) return;
                if ((bool)changeEvent.NewValue)
                {
                    slider.MouseDown += MoveToPointOnDrag_MouseDown;
                    slider.MouseMove += MoveToPointOnDrag_MouseMove;
                    // The tunneling preview event reaches the slider before its child elements, so
                    // the release that ends capture is seen even if a child handles the bubbling
                    // event.
                    slider.PreviewMouseLeftButtonUp += MoveToPointOnDrag_MouseUp;
                    slider.StylusDown += MoveToPointOnDrag_StylusDown;
                    slider.StylusMove += MoveToPointOnDrag_StylusMove;
                    slider.StylusUp += MoveToPointOnDrag_StylusUp;
                }
                else
                {
                    slider.MouseDown -= MoveToPointOnDrag_MouseDown;
                    slider.MouseMove -= MoveToPointOnDrag_MouseMove;
                    slider.PreviewMouseLeftButtonUp -= MoveToPointOnDrag_MouseUp;
                    slider.StylusDown -= MoveToPointOnDrag_StylusDown;
                    slider.StylusMove -= MoveToPointOnDrag_StylusMove;
                    slider.StylusUp -= MoveToPointOnDrag_StylusUp;
                }
            }));

    public static bool GetMoveToPointOnDrag(DependencyObject obj)
        => (bool)obj.GetValue(MoveToPointOnDragProperty);

    public static void SetMoveToPointOnDrag(DependencyObject obj, bool value)
        => obj.SetValue(MoveToPointOnDragProperty, value);

    /// <summary>
    /// Mouse capture starts only for the left button, so MouseMove keeps arriving when the pointer
    /// leaves the slider. HandleMove can then clamp to Minimum or Maximum.
    /// </summary>
    private static void MoveToPointOnDrag_MouseDown(object obj, MouseEventArgs mouseEvent)
    {
        if (obj is not Slider slider
        || mouseEvent.LeftButton is not MouseButtonState.Pressed)
            return;

        slider.CaptureMouse();
    }

    private static void MoveToPointOnDrag_StylusDown(object obj, StylusDownEventArgs e)
    {
        if (obj is not Slider slider)
            return;

        slider.CaptureStylus();
    }

    /// <summary>
    /// Moves count only while the left button is down. The position is taken relative to the
    /// slider, which is the frame HandleMove expects.
    /// </summary>
    private static void MoveToPointOnDrag_MouseMove(object obj, MouseEventArgs mouseEvent)
    {
        if (obj is not Slider slider)
            return;

        if (mouseEvent.LeftButton == MouseButtonState.Pressed)
        {
            var pos = mouseEvent.GetPosition(slider);
            HandleMove(slider, pos);
        }
    }

    /// <summary>
    /// No button or contact check is made here; every StylusMove the slider receives moves the
    /// value.
    /// </summary>
    private static void MoveToPointOnDrag_StylusMove(object obj, StylusEventArgs stylusEvent)
    {
        var slider = obj as Slider;
        var device = stylusEvent.StylusDevice;
        if (slider == null || device == null)
            return;

        var pos = device.GetPosition(slider);
        HandleMove(slider, pos);
    }

    /// <summary>
    /// Maps the horizontal position linearly onto the value range and reads only X. Example:
    /// ActualWidth 200, X 50, Minimum 0, Maximum 10 gives perc 0.25 and Value 2.5. Points left of
    /// the slider give Minimum, and points at or past the right edge give Maximum.
    /// </summary>
    public static void HandleMove(Slider? slider, Point pos)
    {
        if (slider is null)
            return;

        // The mouse is captured again on each move, on the stylus path too. The capture lasts
        // until MoveToPointOnDrag_MouseUp releases it.
        slider.CaptureMouse();
        if (pos.X <= 0)
            slider.Value = slider.Minimum;

        else if (pos.X >= slider.ActualWidth)
            slider.Value = slider.Maximum;

        else
        {
            // This branch runs only when 0 < X < ActualWidth, so ActualWidth is positive here.
            // With ActualWidth 0, every X falls into one of the two clamps above.
            var perc = 1.0 / slider.ActualWidth * pos.X;
            var diff = slider.Maximum - slider.Minimum;

            slider.Value = slider.Minimum + diff * perc;
        }
    }

    /// <summary>
    /// Ends the capture taken on MouseDown or in HandleMove, so later moves without a button no
    /// longer go to the slider.
    /// </summary>
    private static void MoveToPointOnDrag_MouseUp(object obj, MouseButtonEventArgs mouseEvent)
    {
        if (obj is not Slider slider)
            return;

        slider.ReleaseMouseCapture();
    }

    private static void MoveToPointOnDrag_StylusUp(object obj, StylusEventArgs e)
    {
        if (obj is not Slider slider)
            return;

        slider.ReleaseStylusCapture();
    }

    /// <summary>
    /// Holds the SliderSnapPoint whose bounds contain the value during the current drag, or null.
    /// Only this class can write it, through the private key, and a change marks the slider for
    /// re-render.
    /// </summary>
    private static readonly DependencyPropertyKey CurrentSnapTargetValueKey =
        DependencyProperty.RegisterAttachedReadOnly("CurrentSnapTargetValue", typeof(SliderSnapPoint),
            typeof(SliderService), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty CurrentSnapTargetValueProperty
        = CurrentSnapTargetValueKey.DependencyProperty;

    /// <summary>
    /// Keeps the adorner created for each slider, so a later change of SnapPoints can find it and
    /// take it off the adorner layer.
    /// </summary>
    private static readonly DependencyProperty CurrentSnapPointAdornerProperty
        = DependencyProperty.RegisterAttached("CurrentSnapPointAdorner", typeof(SnapPointAdorner),
            typeof(SliderService), new PropertyMetadata());

    public static SliderSnapPoint GetCurrentSnapTargetValue(DependencyObject obj)
        => (SliderSnapPoint)obj.GetValue(CurrentSnapTargetValueProperty);

    private static void SetCurrentSnapTargetValue(DependencyObject obj, SliderSnapPoint value)
        => obj.SetValue(CurrentSnapTargetValueKey, value);

    private static SnapPointAdorner GetCurrentSnapPointAdorner(DependencyObject obj)
        => (SnapPointAdorner)obj.GetValue(CurrentSnapPointAdornerProperty);

    private static void SetCurrentSnapPointAdorner(DependencyObject obj, SnapPointAdorner value)
        => obj.SetValue(CurrentSnapPointAdornerProperty, value);

    /// <summary>
    /// The callback always unsubscribes first, so replacing the collection never stacks handlers.
    /// It then drops any old adorner and, for a non-empty collection, subscribes again and adds a
    /// new adorner. Without an adorner layer, for example before the slider is in a visual tree,
    /// the handlers are still hooked but no adorner is created or removed. The Count check happens
    /// only when the property value itself is replaced.
    /// </summary>
    public static readonly DependencyProperty SnapPointsProperty =
        DependencyProperty.RegisterAttached("SnapPoints", typeof(SliderSnapPointsCollection),
            typeof(SliderService), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = (obj, changeEvent) =>
            {
                if (obj is not Slider slider)
                    return;
                var layer = AdornerLayer.GetAdornerLayer(slider);

                slider.ValueChanged -= SnapPoints_ValueChanged;
                slider.PreviewMouseUp -= SnapPoints_PreviewMouseUp;

                if (layer is not null
                    && GetCurrentSnapPointAdorner(slider) is { } oldSnapPointAdorner)
                {
                    oldSnapPointAdorner.RemoveDragHandlers();
                    layer.Remove(oldSnapPointAdorner);
                    SetCurrentSnapPointAdorner(slider, null);
                }

                if (changeEvent.NewValue is SliderSnapPointsCollection { Count: > 0 })
                {
                    slider.ValueChanged += SnapPoints_ValueChanged;
                    slider.PreviewMouseUp += SnapPoints_PreviewMouseUp;

                    if (layer is not null)
                    {
                        var snapPointAdorner = new SnapPointAdorner(slider);
                        layer.Add(snapPointAdorner);
                        SetCurrentSnapPointAdorner(slider, snapPointAdorner);
                    }
                }
            } });

    public static SliderSnapPointsCollection GetSnapPoints(DependencyObject obj)
        => (SliderSnapPointsCollection)obj.GetValue(SnapPointsProperty);

    public static void SetSnapPoints(DependencyObject obj, SliderSnapPointsCollection value)
        => obj.SetValue(SnapPointsProperty, value);

    /// <summary>
    /// A snap target is chosen only while the user is dragging: with no capture inside the slider
    /// and either the left button up or the pointer outside, the target is cleared. Keyboard and
    /// code changes therefore select nothing.
    /// </summary>
    private static void SnapPoints_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (sender is not Slider slider
            || GetSnapPoints(slider) is not { Count: > 0 } snapPoints)
            return;


        if (slider.IsMouseCaptureWithin == false &&
            (!Mouse.LeftButton.HasFlag(MouseButtonState.Pressed)
             || !slider.IsMouseOver))
        {
            slider.ClearValue(CurrentSnapTargetValueKey);
            return;
        }


        // The value is normalised to 0–1. Example: Minimum 0, Maximum 50, Value 20 gives 0.4,
        // which matches a point with bounds 0.3 and 0.5. When Maximum equals Minimum the ratio is
        // NaN and no bounds test passes.
        var relativeSliderValuePos = (slider.Value - slider.Minimum) / (slider.Maximum - slider.Minimum);

        // Bounds are inclusive, and the first matching point in collection order wins when ranges
        // overlap.
        foreach (var snapPoint in snapPoints)
        {
            if (snapPoint.LowerBound <= relativeSliderValuePos &&
                snapPoint.UpperBound >= relativeSliderValuePos)
            {
                SetCurrentSnapTargetValue(slider, snapPoint);
                slider.InvalidateVisual();
                return;
            }
        }

        SetCurrentSnapTargetValue(slider, null);
    }

    /// <summary>
    /// On release the value is set to the current target's SnapValue. That assignment raises
    /// ValueChanged, so the target is evaluated again.
    /// </summary>
    private static void SnapPoints_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Slider slider
            || GetSnapPoints(slider) is not { Count: > 0 } snapPoints)
            return;

        var snapPoint = GetCurrentSnapTargetValue(slider);

        if (snapPoint != null)
        {
            slider.Value = snapPoint.SnapValue;
        }
    }

    /// <summary>
    /// The handler is added with handledEventsToo set to true, so the wheel still steps the slider
    /// after another element marks the event handled. Removal with a new delegate works because
    /// delegates to the same static method compare equal.
    /// </summary>
    public static readonly DependencyProperty UseMouseWheelProperty =
        DependencyProperty.RegisterAttached("UseMouseWheel", typeof(bool), typeof(SliderService),
            new UIPropertyMetadata((obj, changeEvent) =>
            {
                if (obj is not Slider slider
                    || (bool)changeEvent.NewValue == (bool)changeEvent.OldValue) return;
                if ((bool)changeEvent.NewValue)
                {
                    slider.AddHandler(
                        UIElement.PreviewMouseWheelEvent,
                        new MouseWheelEventHandler(UseMouseWheel_PreviewMouseWheel), true);
                }
                else
                {
                    slider.RemoveHandler(
                        UIElement.PreviewMouseWheelEvent,
                        new MouseWheelEventHandler(UseMouseWheel_PreviewMouseWheel));
                }
            }));

    public static bool GetUseMouseWheel(Slider slider)
        => (bool)slider.GetValue(UseMouseWheelProperty);

    public static void SetUseMouseWheel(Slider slider, bool value)
        => slider.SetValue(UseMouseWheelProperty, value);

    /// <summary>
    /// The modifier combination that must be held for the wheel to act. The default None means no
    /// key is needed.
    /// </summary>
    public static readonly DependencyProperty MouseWheelModifierKeyProperty =
        DependencyProperty.RegisterAttached("MouseWheelModifierKey", typeof(ModifierKeys), typeof(SliderService),
            new FrameworkPropertyMetadata(ModifierKeys.None,
                (obj, changeEvent) =>
                {
                    if (obj is not Slider slider
                        || changeEvent.NewValue == changeEvent.OldValue)
                        return;

                    SetMouseWheelModifierKey(slider, (ModifierKeys)changeEvent.NewValue);
                }));

    public static ModifierKeys GetMouseWheelModifierKey(Slider slider)
        => (ModifierKeys)slider.GetValue(MouseWheelModifierKeyProperty);

    public static void SetMouseWheelModifierKey(Slider slider, ModifierKeys value)
        => slider.SetValue(MouseWheelModifierKeyProperty, value);

    /// <summary>
    /// Every required key must be down, and extra keys are allowed. Example: with Control required,
    /// Ctrl+Shift passes and Shift alone fails. A positive Delta adds SmallChange up to Maximum;
    /// zero or negative subtracts down to Minimum. Marking the event handled keeps it from also
    /// scrolling an enclosing scroll viewer.
    /// </summary>
    private static void UseMouseWheel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not Slider slider)
            return;

        var modifierKey = GetMouseWheelModifierKey(slider);
        if ((Keyboard.Modifiers & modifierKey) != modifierKey)
            return;

        if (e.Delta > 0)
        {
            slider.Value = Math.Min(slider.Maximum, slider.Value + slider.SmallChange);
        }
        else
        {
            slider.Value = Math.Max(slider.Minimum, slider.Value - slider.SmallChange);
        }

        e.Handled = true;
    }
}

#endregion slider point 

#region sortable grid view column

/// <summary>
/// Adds sort settings, header translation, visibility and width limits to a GridView column. The
/// visibility and width limits are dependency properties registered on this type.
/// </summary>
public class SortableGridViewColumn : GridViewColumn
{
    /// <summary>
    /// Set while the translated text is written back to Header, so the resulting property change is
    /// not translated a second time.
    /// </summary>
    private bool _TranslateByI18nActiveRightNow = false;
    private bool _TranslateByI18n = true;
    private bool _AllowSorting = true;

    private System.ComponentModel.ListSortDirection _ListSortDirectionDefault;

    /// <summary>
    /// Registers this type's dependency properties. Each width limit re-coerces Width when it
    /// changes, and Width gets OnCoerceWidth as its coercion step on this type.
    /// </summary>
    static SortableGridViewColumn()
    {
        SortPropertyNameProperty = DependencyProperty.Register("SortPropertyName", typeof(string),
            typeof(SortableGridViewColumn),
            new UIPropertyMetadata(""));
        IsDefaultSortColumnProperty = DependencyProperty.Register("IsDefaultSortColumn", typeof(bool),
            typeof(SortableGridViewColumn), new UIPropertyMetadata(false));

        //opens propertychanged event for visibility
        VisibilityProperty = DependencyProperty.Register("Visibility",
            typeof(Visibility),
            typeof(SortableGridViewColumn),
            new UIPropertyMetadata(Visibility.Visible, new PropertyChangedCallback(VisibilityChangedCallback)));

        // override behavior of width to apply pixel width limits
        MinWidthProperty = DependencyProperty.Register(nameof(MinWidth), typeof(double), typeof(SortableGridViewColumn),
            new FrameworkPropertyMetadata(
                0.0, new PropertyChangedCallback(OnWidthLimitChanged)
            ));
        MaxWidthProperty = DependencyProperty.Register(nameof(MaxWidth), typeof(double), typeof(SortableGridViewColumn),
            new FrameworkPropertyMetadata(
                double.PositiveInfinity, new PropertyChangedCallback(OnWidthLimitChanged)
            ));
        FixedWidthProperty = DependencyProperty.Register(nameof(FixedWidth), typeof(double),
            typeof(SortableGridViewColumn),
            new FrameworkPropertyMetadata(
                double.NaN, new PropertyChangedCallback(OnWidthLimitChanged)
            ));
        WidthProperty.OverrideMetadata(
            typeof(SortableGridViewColumn),
            new FrameworkPropertyMetadata(
                null,
                OnCoerceWidth
            )
        );
    }

    public SortableGridViewColumn()
        : base()
    {
    }

    /// <summary>
    /// With translation on, each non-empty string Header is passed to TryTranslate, and on success
    /// the output replaces the header. Header objects that are not strings, such as a
    /// GridViewColumnHeader, are left as they are. DependencyProperty.ToString returns the property
    /// name, which is what the comparison relies on.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (TranslateByI18n == true && _TranslateByI18nActiveRightNow == false)
        {
            if (e.Property.ToString() == "Header")
            {
                object o = e.NewValue;
                if (o is string)
                {
                    string s = o as String;
                    if (
                        (s != null && s != "" 
                        && DentalConfig.ConfigBase.Translation.TryTranslate(s, out s)))
                    {
                        _TranslateByI18nActiveRightNow = true;
                        this.Header = s;
                        _TranslateByI18nActiveRightNow = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A plain CLR property, so it cannot be bound, and changing it does not re-translate a header
    /// that is already set.
    /// </summary>
    public bool TranslateByI18n
    {
        get { return _TranslateByI18n; }
        set { _TranslateByI18n = value; }
    }

    public ListSortDirection SortDirectionDefault
    {
        get { return _ListSortDirectionDefault; }
        set { _ListSortDirectionDefault = value; }
    }

    public bool AllowSorting
    {
        get { return _AllowSorting; }
        set { _AllowSorting = value; }
    }

    public static readonly DependencyProperty SortPropertyNameProperty;

    /// <summary>
    /// Returns null when sorting is off. Otherwise it returns the explicit name, or the path of
    /// DisplayMemberBinding when none is set. Example: DisplayMemberBinding {Binding Patient.Name}
    /// with no SortPropertyName gives "Patient.Name". Bindings read the dependency property
    /// directly, so they never see this fallback.
    /// </summary>
    public string SortPropertyName
    {
        get
        {
            if (AllowSorting == false)
            {
              return null;
            }

            string sResult =  (string)GetValue(SortPropertyNameProperty);
            if (sResult == null || sResult == "")
            {
                Binding binding = DisplayMemberBinding as Binding;
                if (binding != null)
                {
                    if (binding.Path != null)
                    {
                        sResult = binding.Path.Path;
                    }
                }
            }
            return sResult;
        }
        set
        {
            SetValue(SortPropertyNameProperty, value);
        }
    }

    public static readonly DependencyProperty IsDefaultSortColumnProperty;

    public bool IsDefaultSortColumn
    {
        get { return (bool)GetValue(IsDefaultSortColumnProperty); }
        set { SetValue(IsDefaultSortColumnProperty, value); }
    }

    /// <summary>
    /// Only a positive ActualWidth is stored, so hiding a column that was already hidden keeps the
    /// earlier width.
    /// </summary>
    double m_oldWidth = 0; // Holding the width value for when the column is shown again

    public static readonly DependencyProperty VisibilityProperty;

    public Visibility Visibility
    {
        get
          { 
            return (Visibility)GetValue(VisibilityProperty); 
          }
        set 
        { 
            SetValue(VisibilityProperty, value); 
        }
    }

    /// <summary>
    /// Hiding saves the current width and sets Width to 0. Showing restores that width, or NaN
    /// (auto) when none was saved. The header is resized only when Header is a GridViewColumnHeader
    /// object. Width assignments pass through OnCoerceWidth, so a FixedWidth or a positive MinWidth
    /// decides the width that is actually stored.
    /// </summary>
    static void VisibilityChangedCallback(DependencyObject sender,
                                                     DependencyPropertyChangedEventArgs e)
    {
        if (sender is SortableGridViewColumn column
            && e.NewValue is Visibility visibility)
        {
            var header = column.Header as GridViewColumnHeader;

            if (visibility != Visibility.Visible)
            {
                if (column.ActualWidth > 0) column.m_oldWidth = column.ActualWidth;
                column.Width = 0;
                if (header != null) header.Width = 0;
            }
            else
            {
                column.Width = column.m_oldWidth > 0 ? column.m_oldWidth : double.NaN;
                if (header != null) header.Width = column.Width;
            }
        }
    }

    // Absolute Minimum width (values < 0 are ignored)
    public double MinWidth
    {
        get { return (double)GetValue(MinWidthProperty); }
        set { SetValue(MinWidthProperty, value); }
    }
    public static readonly DependencyProperty MinWidthProperty;

    // Absolute Maximum width (values < 0 are ignored)
    public double MaxWidth
    {
        get { return (double)GetValue(MaxWidthProperty); }
        set { SetValue(MaxWidthProperty, value); }
    }
    public static readonly DependencyProperty MaxWidthProperty;

    // Fixed Width (Double.NaN means ignored, normal Width property applies)
    public double FixedWidth
    {
        get { return (double)GetValue(FixedWidthProperty); }
        set { SetValue(FixedWidthProperty, value); }
    }
    public static readonly DependencyProperty FixedWidthProperty;

    /// <summary>
    /// Re-coerces Width so that a new limit applies at once instead of at the next Width
    /// assignment.
    /// </summary>
    private static void OnWidthLimitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
        if (o is SortableGridViewColumn column)
        {
            column.CoerceValue(WidthProperty);
        }
    }

    /// <summary>
    /// FixedWidth overrides everything else. Otherwise the width is clamped to the limits that are
    /// not negative. Example: MinWidth 50, MaxWidth 200 turns 30 into 50 and 250 into 200, and
    /// keeps 120. An auto width of NaN fails both comparisons and is returned unchanged, and the
    /// default MaxWidth of +∞ never clamps.
    /// </summary>
    private static object OnCoerceWidth(DependencyObject o, object baseValue)
    {
        if (o is not SortableGridViewColumn column)
            return baseValue;

        // handle fixed width
        if (!double.IsNaN(column.FixedWidth))
            return column.FixedWidth;

        // else handle Min and Max widths
        double currentWidth;
        if (baseValue is double width)
            currentWidth = width;
        else
            return baseValue;

        if (!double.IsNaN(column.MinWidth) && column.MinWidth >= 0 && currentWidth < column.MinWidth)
            return column.MinWidth;

        if (!double.IsNaN(column.MaxWidth) && column.MaxWidth >= 0 && currentWidth > column.MaxWidth)
            return column.MaxWidth;

        return currentWidth;
    }
}

/// <summary>
/// Turns a number into a Rect at the origin with width 1 and twice the number as height. Example:
/// 12 gives (0, 0, 1, 24). A null value converts to 0 and gives a zero-height Rect, while a value
/// that does not convert throws.
/// </summary>
public class ColumnViewportConverter : IValueConverter
{
    #region IValueConverter Members

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        double height = System.Convert.ToDouble(value);

        return new Rect(0, 0, 1, height * 2);
    }

    /// <summary>
    /// One-way only: any attempt to convert back throws NotSupportedException.
    /// </summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException("Source shouldn't be updated");
    }

    #endregion
}

#endregion sortable grid view column
