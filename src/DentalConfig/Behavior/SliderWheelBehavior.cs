/*
 * Lets the mouse wheel move a Slider's Value by a fixed step per wheel event, when application
 * settings allow it and the slider is enabled. The step is SliderWheelDelta or a hundredth of the
 * range, optionally scaled by Ctrl or Shift, and the result is clamped between Minimum and
 * Maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Math = System.Math;

namespace DentalConfig.Behavior;

/// <summary>
/// Class to represent a behavior for a Slider which reacts on mouse wheel events
/// </summary>
public class SliderWheelBehavior : Behavior<Slider>
{
    /// <summary>
    /// Zero, the default, or any negative value selects the default step of one hundredth of the
    /// range.
    /// </summary>
    public static readonly DependencyProperty SliderWheelDeltaProperty =
        DependencyProperty.RegisterAttached(
            nameof(SliderWheelDelta),
            typeof(double),
            typeof(SliderWheelBehavior),
            new PropertyMetadata(0.0d)
        );

    public double SliderWheelDelta
    {
        get { return (double)this.GetValue(SliderWheelDeltaProperty); }
        set { this.SetValue(SliderWheelDeltaProperty, value); }
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        this.AssociatedObject.PreviewMouseWheel += this.PreviewMouseWheel;
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.PreviewMouseWheel -= this.PreviewMouseWheel;

        base.OnDetaching();
    }

    private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (false == ConfigBase.ApplicationSettings.SliderAllowChangingValauePerWheel)
        {
            return;
        }

        if (e.Delta == 0)
        {
            return;
        }
        else
        {

            if (this.AssociatedObject.IsEnabled)
            {

                // Only the direction of Delta is used, so each wheel event moves exactly one step
                // whatever its magnitude.
                double sign = e.Delta < 0 ? -1.0d : 1.0d;

                // By default 100 wheel deltas will traverse from min to max value
                double delta = SliderWheelDelta > 0 ? SliderWheelDelta
                    : (this.AssociatedObject.Maximum - this.AssociatedObject.Minimum) / 100;

                // Ctrl alone divides the step by the slow factor and Shift alone multiplies it by
                // the fast factor; ModifierKeys is compared for equality, so any other combination
                // keeps the base step. For a range of 0 to 50 the base step is 0.5.
                if (ConfigBase.ApplicationSettings.SliderWheelAllowCTRLSHIFTForSpeedChanging)
                {
                    bool ctrl = System.Windows.Forms.Control.ModifierKeys == Keys.Control;
                    bool shift = System.Windows.Forms.Control.ModifierKeys == Keys.Shift;
                    if (ctrl && shift)
                    {
                        delta += 0;
                    }
                    else if (ctrl)
                    {
                        delta /= ConfigBase.ApplicationSettings.ValueSliderMouseWheelHotkeyFactorSlow;
                    }
                    else if (shift)
                    {
                        delta *= ConfigBase.ApplicationSettings.ValueSliderMouseWheelHotkeyFactorFast;
                    }
                }

                // Clamping keeps Value within Minimum and Maximum when a step would overshoot
                // either end.
                this.AssociatedObject.Value = Math.Min(Math.Max(this.AssociatedObject.Value + delta * sign, this.AssociatedObject.Minimum), this.AssociatedObject.Maximum);
            }
        }
    }
}
