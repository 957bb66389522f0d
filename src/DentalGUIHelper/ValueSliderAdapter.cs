using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// A ValueSlider made to be one of the two overlaid sliders of a RangeSlider: the range slider
/// handles the wheel, the limits menu and clicks on the bar for both, the upper slider draws the
/// bar between both thumbs, and the lower one's text box moves to the start of the bar.
/// </summary>
public class ValueSliderAdapter : ValueSlider
{
    public enum MenuItems
    {
        Reset,
        ExpandLow,
        ExpandHigh,
        CutLow,
        CutHigh
    }

    /// <summary>
    /// Raised for a left click on the bar that is not on a thumb (see InitPreviewMouseLeftButtonDown).
    /// </summary>
    public event MouseButtonEventHandler ProgressBarClicked;

    public ValueSliderAdapter()
    {
        // the range slider decides which of the two sliders the wheel moves
        MouseWheel -= ValueSlider_MouseWheel;
    }

    public void ChangeMenuItemVisibility(MenuItems item, bool visible)
    {
        GetMenuItem(item).Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public void ChangeMenuItemHeader(MenuItems item, string header)
    {
        GetMenuItem(item).Header = header;
    }

    /// <summary>
    /// Lets the slider catch the wheel over its empty parts too.
    /// </summary>
    public void EnsureWheelEvent()
    {
        if (Background == null)
            Background = Brushes.Transparent;
    }

    /// <summary>
    /// Shows the button (e.g. the range slider's preset button) at the end of the slider.
    /// </summary>
    public void SetContextButton(RepeatButton button)
    {
        if (button != null && button.Parent is ContentControl oldHost && oldHost != ccContextButton)
            oldHost.Content = null;
        ccContextButton.Content = button;
    }

    /// <summary>
    /// Applies the slider style of the given resource key to the inner slider, where the theme
    /// has one.
    /// </summary>
    public void SetRangeSliderStyle(string styleKey)
    {
        if (TryFindResource(styleKey) is Style style && style.TargetType.IsAssignableFrom(typeof(Slider)))
            Slider.Style = style;
    }

    /// <summary>
    /// The description gets a transparent background, so its tooltip shows over the whole text.
    /// </summary>
    public void SetTextBlockBackgroundToTransparent()
    {
        txtDescription.Background = Brushes.Transparent;
    }

    /// <summary>
    /// Makes both sliders of a range share their column widths, so their bars lie on top of each
    /// other, and puts the lower one in front with only its thumb taking the mouse, so both thumbs
    /// can be dragged.
    /// </summary>
    public static void BringOverlaidUserElementToForeground(ValueSliderAdapter lower, ValueSliderAdapter upper)
    {
        if (lower == null || upper == null)
            return;

        if (VisualTreeHelper.GetParent(lower) is UIElement parent)
            Grid.SetIsSharedSizeScope(parent, true);
        else
            lower.Loaded += (s, e) =>
            {
                if (VisualTreeHelper.GetParent(lower) is UIElement loadedParent)
                    Grid.SetIsSharedSizeScope(loadedParent, true);
            };

        Panel.SetZIndex(lower, 1);
        Panel.SetZIndex(upper, 0);
        lower.gridSlider.Background = null;
        lower.Slider.Background = null;
        lower.Slider.Loaded += (s, e) => MakeOnlyThumbHitTestVisible(lower.Slider);
        upper.gridSlider.Background = Brushes.Transparent;
    }

    private static void MakeOnlyThumbHitTestVisible(Slider slider)
    {
        slider.ApplyTemplate();
        if (slider.Template?.FindName("PART_Track", slider) is Track track)
        {
            if (track.DecreaseRepeatButton != null)
                track.DecreaseRepeatButton.IsHitTestVisible = false;
            if (track.IncreaseRepeatButton != null)
                track.IncreaseRepeatButton.IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// Clicks on the bar that do not hit a thumb raise ProgressBarClicked.
    /// </summary>
    public void InitPreviewMouseLeftButtonDown()
    {
        gridSlider.PreviewMouseLeftButtonDown -= GridSlider_PreviewMouseLeftButtonDown;
        gridSlider.PreviewMouseLeftButtonDown += GridSlider_PreviewMouseLeftButtonDown;
    }

    private void GridSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        for (DependencyObject d = e.OriginalSource as DependencyObject; d != null && d != gridSlider; d = VisualTreeHelper.GetParent(d))
        {
            if (d is Thumb)
                return;
        }
        ProgressBarClicked?.Invoke(this, e);
    }

    /// <summary>
    /// Moves the thumb nearer to the clicked point (of the lower and upper slider) there.
    /// </summary>
    public void MoveThumbToPoint(MouseButtonEventArgs e, ValueSliderAdapter lower, ValueSliderAdapter upper)
    {
        double value = ValueAtX(e.GetPosition(gridSlider).X);
        ValueSliderAdapter target = Nearer(value, lower, upper);
        target.Value = Math.Clamp(Math.Round(value, target.Decimals), target.MinSlider, target.MaxSlider);
        e.Handled = true;
    }

    /// <summary>
    /// Turns the wheel on the thumb nearer to the mouse (of the lower and upper slider).
    /// </summary>
    public void DoMouseWheelEvent(MouseWheelEventArgs e, ValueSliderAdapter lower, ValueSliderAdapter upper)
    {
        double value = ValueAtX(e.GetPosition(gridSlider).X);
        Nearer(value, lower, upper).DoMouseWheelEvent(e.Delta);
        e.Handled = true;
    }

    private static ValueSliderAdapter Nearer(double value, ValueSliderAdapter lower, ValueSliderAdapter upper)
    {
        double lowerValue = lower.Value ?? lower.MinSlider;
        double upperValue = upper.Value ?? upper.MaxSlider;
        if (value <= lowerValue)
            return lower;
        if (value >= upperValue)
            return upper;
        return value - lowerValue <= upperValue - value ? lower : upper;
    }

    /// <summary>
    /// The value under a horizontal position in the slider area, the inverse of X.
    /// </summary>
    private double ValueAtX(double x)
    {
        double left = 0, width = gridSlider.ActualWidth;
        if (Slider.Template?.FindName("PART_Track", Slider) is Track track && track.Thumb != null && track.ActualWidth > 0)
        {
            double thumbWidth = track.Thumb.ActualWidth;
            left = track.TranslatePoint(new Point(0, 0), gridSlider).X + thumbWidth / 2;
            width = track.ActualWidth - thumbWidth;
        }
        if (width <= 0)
            return MinSlider;
        double ratio = Math.Clamp((x - left) / width, 0d, 1d);
        return MinSlider + ratio * (MaxSlider - MinSlider);
    }

    /// <summary>
    /// Draws the bar between the two thumb positions.
    /// </summary>
    public void ChangeRangeProgressBar(double lowerX, double upperX)
    {
        _rangeBarShown = true;
        double left = Math.Min(lowerX, upperX);
        rectProgress.Margin = new Thickness(Math.Max(0, left), 0, 0, 0);
        rectProgress.Width = Math.Abs(upperX - lowerX);
    }

    /// <summary>
    /// Hides this slider's own bar (the lower slider of a range draws none).
    /// </summary>
    public void DisableProgressIndicator()
    {
        SetProgressIndicator(false);
    }

    /// <summary>
    /// Moves the text box and spin buttons to the start of the bar, offset pixels away from it
    /// (the lower slider of a range).
    /// </summary>
    public void RearrangeSpinBoxes(double offset)
    {
        Grid.SetColumn(spSpinBoxes, 1);
        spSpinBoxes.Margin = new Thickness(0, 0, Math.Max(0, offset), 0);
    }
}
