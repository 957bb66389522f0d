/*
 * Drives a ProgressBar from wall-clock time: each second a timer sets Value to the share of the
 * span from StartTime to FinishTime that has passed, where FinishTime is the latest ETA among the
 * PhaseETAs. The bar's Background is bound to a converted copy of its Foreground. An opacity mask
 * cuts a thin gap at each phase boundary except the last, and one adorner per phase shows that
 * phase's DisplayString. UpdateMaskAndLabelsNow rebuilds FinishTime, mask and labels whenever
 * StartTime, PhaseETAs or a phase ETA changes, the last through PhaseETA.ParentBehavior. Loaded
 * and Unloaded build and tear down the same visuals and timers, so they exist only while the bar
 * is in the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using DentalConfig.Converters;
using DentalGUIHelper;
using MaterialDesignThemes.Wpf.Converters;
using Microsoft.Xaml.Behaviors;
using EnumerableExtensions;

namespace DentalConfig.Behavior;

/// <summary>
/// This behavior is meant to be used on a ProgressBar that should show the remaining time until
/// a job is done. The background of the ProgressBar will show the progress as leftright filling bar.
/// Above the background it has labels with remaining time strings for the names phases, tha the ProgressBar makes.
/// </summary>
/// <seealso cref="Microsoft.Xaml.Behaviors.Behavior{ProgressBar}" />
public class ProgressBarETABehavior : Behavior<ProgressBar>
{
    /// <summary>
    /// Also the fallback PhaseETA uses when its own DoneKeyword is null or empty; the text goes
    /// through ConfigBase.Translation.StringFormat with the phase label as argument.
    /// </summary>
    public const string DefaultDoneKeyword = "ProgressBarETA.Done";

    /// <summary>
    /// Ticks once a second while the bar is shown; it is set to null on stop, so the next start
    /// builds a fresh timer and attaches its Tick handler again.
    /// </summary>
    private DispatcherTimer ProgressUpdateTimer { get; set; } = null;
    /// <summary>
    /// Set by SetBackground; ResetBackground clears Background only when this is true, otherwise
    /// the binding from SetBackground stays on the bar.
    /// </summary>
    private bool ProgressBarBackgroundWasTransparent { get; set; } = false;

    /// <summary>
    /// Holds the value of the word that is shown int the label when a phase is done.
    /// {0} is the placeholder for the phase name label.
    /// </summary>
    public static readonly DependencyProperty DoneKeywordProperty = DependencyProperty.Register(
        nameof(DoneKeyword), typeof(string), typeof(ProgressBarETABehavior), new PropertyMetadata()
        {
            DefaultValue = DefaultDoneKeyword,
            PropertyChangedCallback = DoneKeyword_Changed
        });

    /// <summary>
    /// Gets or sets the value of the word that is shown int the label when a phase is done. Format: {0} is the placeholder for the phase name label.
    /// </summary>
    public string DoneKeyword
    {
        get { return this.GetValue(DoneKeywordProperty) as string; }
        set { this.SetValue(DoneKeywordProperty, value); }
    }

    /// <summary>
    /// Holds the value of the time when the full job starts.
    /// </summary>
    public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
        nameof(StartTime), typeof(DateTime), typeof(ProgressBarETABehavior), new PropertyMetadata()
        {
            PropertyChangedCallback = StartTime_Changed
        });

    /// <summary>
    /// Gets or sets the value of the time when the full job starts.
    /// </summary>
    public DateTime StartTime
    {
        get { return (DateTime)this.GetValue(StartTimeProperty); }
        set { this.SetValue(StartTimeProperty, value); }
    }

    ///<summary>PhaseETAs dependecy property.</summary> 
    public static readonly DependencyProperty PhaseETAsProperty = DependencyProperty.Register(
        nameof(PhaseETAs), typeof(IEnumerable<PhaseETA>), typeof(ProgressBarETABehavior), new PropertyMetadata()
        {
            PropertyChangedCallback = PhaseETAs_Changed
        });

    /// <summary>
    /// Gets or sets the PhaseETAs
    /// </summary>         
    public IEnumerable<PhaseETA> PhaseETAs
    {
        get { return (IEnumerable<PhaseETA>)this.GetValue(PhaseETAsProperty); }
        set { this.SetValue(PhaseETAsProperty, value); }
    }

    ///<summary>FinishTime dependency property.</summary> 
    private static readonly DependencyPropertyKey FinishTimePropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(FinishTime), typeof(DateTime), typeof(ProgressBarETABehavior), new PropertyMetadata());
    public static readonly DependencyProperty FinishTimeProperty = FinishTimePropertyKey.DependencyProperty;

    /// <summary>
    /// Gets or sets the FinishTime holds the time when the last phase is done and the job is over.
    /// </summary>         
    public DateTime FinishTime
    {
        get { return (DateTime)this.GetValue(FinishTimeProperty); }
        private set { this.SetValue(FinishTimePropertyKey, value); }
    }

    /// <summary>
    /// Builds everything at once in case the bar is already loaded; ProgressBar_Loaded repeats
    /// these steps, and each step first removes what it adds, so the repeat does not duplicate
    /// masks, labels or timers.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        this.AddEventHandling();
        this.SetBackground();
        this.AddOpacityMask();
        this.AddLabels();
        this.StartProgressUpdateTimer();
    }

    /// <summary>
    /// Reverses OnAttached and also stops each phase's own display timer, which the phases start
    /// themselves when their ETA changes.
    /// </summary>
    protected override void OnDetaching()
    {
        this.RemoveEventHandling();
        this.ResetBackground();
        this.RemoveOpacityMask();
        this.RemoveLabels();
        this.StopProgressUpdateTimer();
        this.StopPhaseEtaTimers();
        base.OnDetaching();
    }

    private void AddEventHandling()
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        // Removing before adding keeps a single subscription if this runs more than once.
        this.AssociatedObject.Loaded -= this.ProgressBar_Loaded;
        this.AssociatedObject.Loaded += this.ProgressBar_Loaded;
        this.AssociatedObject.Unloaded -= this.ProgressBar_Unloaded;
        this.AssociatedObject.Unloaded += this.ProgressBar_Unloaded;
    }

    private void RemoveEventHandling()
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        this.AssociatedObject.Loaded -= this.ProgressBar_Loaded;
        this.AssociatedObject.Unloaded -= this.ProgressBar_Unloaded;
    }

    private void ProgressBar_Loaded(object sender, RoutedEventArgs e)
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        // Loaded unsubscribes itself and Unloaded subscribes Loaded again, so the two handlers
        // alternate and a bar that is unloaded and loaded again is rebuilt each time.
        this.AssociatedObject.Loaded -= this.ProgressBar_Loaded;
        this.AssociatedObject.Unloaded -= this.ProgressBar_Unloaded;
        this.AssociatedObject.Unloaded += this.ProgressBar_Unloaded;
        this.SetBackground();
        this.AddOpacityMask();
        this.AddLabels();
        this.StartProgressUpdateTimer();

        // Phase timers are stopped on Unloaded, so they are restarted here; each one stops itself
        // once its ETA has passed.
        if (this.PhaseETAs != null)
        {
            foreach (PhaseETA phaseEta in this.PhaseETAs)
            {
                phaseEta.StartTimer();
            }
        }
    }

    private void ProgressBar_Unloaded(object sender, RoutedEventArgs e)
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        this.AssociatedObject.Unloaded -= this.ProgressBar_Unloaded;
        this.AssociatedObject.Loaded -= this.ProgressBar_Loaded;
        this.AssociatedObject.Loaded += this.ProgressBar_Loaded;
        this.ResetBackground();
        this.RemoveOpacityMask();
        this.RemoveLabels();
        this.StopProgressUpdateTimer();
        this.StopPhaseEtaTimers();
    }

    private void StopPhaseEtaTimers()
    {
        if (this.PhaseETAs != null)
        {
            foreach (PhaseETA phaseEta in this.PhaseETAs)
            {
                phaseEta.StopTimer();
            }
        }
    }

    private void SetBackground()
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        // remember if the background is transparent because we want it to restore at the end
        this.ProgressBarBackgroundWasTransparent =
            this.AssociatedObject.Background == null
            || (this.AssociatedObject.Background is SolidColorBrush solidBrush
                && (solidBrush.Opacity == 0 || solidBrush.Color.A == 0));

        // and do it
        Binding bgGradientBinding = new()
        {
            Path = new PropertyPath("Foreground"),
            Source = this.AssociatedObject,
            Converter = new BrushToTransmittantBrushConverter(),
            ConverterParameter = 0.5
        };
        // Background now follows Foreground through BrushToTransmittantBrushConverter with
        // parameter 0.5, so a change of Foreground also changes the background. The transparency
        // flag above is computed again on every call, from whatever Background the bar has at that
        // moment.
        this.AssociatedObject.SetBinding(Control.BackgroundProperty, bgGradientBinding);
    }

    private void ResetBackground()
    {
        if (this.AssociatedObject == null || false == this.ProgressBarBackgroundWasTransparent)
        {
            return;
        }

        this.AssociatedObject.ClearValue(ProgressBar.BackgroundProperty);
    }

    private void AddOpacityMask()
    {
        // Cleared first so every early return below leaves the bar without a stale mask.
        this.RemoveOpacityMask();

        // Only boundaries between phases get a gap, so fewer than two phases need no mask;
        // FinishTime after StartTime keeps totalTimeSpan below positive.
        if (this.AssociatedObject == null
            || this.PhaseETAs == null
            || this.PhaseETAs.Count() < 2
            || this.FinishTime <= this.StartTime)
        {
            return;
        }

        RectangleGeometry fullRectangle = new(new Rect(new Size(this.AssociatedObject.ActualWidth,
            this.AssociatedObject.ActualHeight)));
        // With EvenOdd, area covered by both the full rectangle and a gap rectangle counts twice
        // and stays unfilled, so the white mask is opaque everywhere except the gaps, where the
        // bar turns transparent.
        GeometryGroup maskGeom = new GeometryGroup() { FillRule = FillRule.EvenOdd };
        maskGeom.Children.Add(fullRectangle);

        TimeSpan totalTimeSpan = (this.FinishTime - this.StartTime);
        List<PhaseETA> orderedPhaseEtas = this.PhaseETAs.OrderBy(phaseEta => phaseEta.ETA).ToList();

        // The last phase ends at FinishTime, the right edge of the bar, so the loop stops one
        // short and gives it no gap.
        for (int i = 0; i < orderedPhaseEtas.Count() - 1; i++)
        {
            // Each gap is 2 pixels wide and centred on the phase's share of the total span;
            // StartTime 10:00, FinishTime 10:10, ETA 10:02 and width 200 give x = 0.2 * 200 - 1 =
            // 39, a gap from 39 to 41.
            RectangleGeometry mask = new RectangleGeometry(
                new Rect(((orderedPhaseEtas[i].ETA - this.StartTime) / totalTimeSpan) * this.AssociatedObject.ActualWidth - 1,
                0, 2, this.AssociatedObject.ActualHeight));
            maskGeom.Children.Add(mask);
        }

        GeometryDrawing drawingOpacityMask =
            new GeometryDrawing { Brush = Brushes.White, Geometry = maskGeom };
        // Stretch None with top-left alignment draws the geometry at its own size from the bar's
        // top-left corner, so the gap positions stay in the bar's pixel coordinates.
        this.AssociatedObject.OpacityMask = new DrawingBrush
        {
            Stretch = Stretch.None,
            AlignmentX = AlignmentX.Left,
            AlignmentY = AlignmentY.Top,
            Drawing = drawingOpacityMask
        };
        // The mask is built from the width and height at build time, so it is rebuilt on each
        // resize; this handler is attached only once a mask has been built.
        this.AssociatedObject.SizeChanged -= this.ProgressBar_SizeChanged;
        this.AssociatedObject.SizeChanged += this.ProgressBar_SizeChanged;
    }

    /// <summary>
    /// Marker type: RemoveLabels removes only adorners of this type, leaving any other adorners on
    /// the bar in place.
    /// </summary>
    private class PhaseLabelAdorner : DentalGUIHelper.ControlAdorner
    {
        public PhaseLabelAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }
    }

    private void AddLabels()
    {
        this.RemoveLabels();
        AdornerLayer adornerLayer;

        // GetAdornerLayer returns null when no adorner layer is found above the bar, as before it
        // is in the visual tree; ProgressBar_Loaded calls this again for that case.
        if (this.AssociatedObject == null
            || (adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject)) == null
            || this.PhaseETAs == null
            || false == this.PhaseETAs.Any())
        {
            return;
        }

        List<PhaseETA> orderedPhaseEtas = this.PhaseETAs.OrderBy(phaseEta => phaseEta.ETA).ToList();
        for (int i = 0; i < orderedPhaseEtas.Count(); i++)
        {
            // create text to display
            PhaseETA currentPhaseEta = orderedPhaseEtas[i];
            // Copies the behavior's DoneKeyword into each phase before building its text, so all
            // labels use the same done format.
            currentPhaseEta.DoneKeyword = this.DoneKeyword;
            currentPhaseEta.UpdateDisplayString();

            Binding elementBinding =
                new Binding()
                {
                    Path = new PropertyPath(PhaseETA.DisplayStringProperty),
                    Mode = BindingMode.OneWay,
                    Source = currentPhaseEta
                };

            // Each label is at most an equal share of the bar's current width and wraps beyond it;
            // with 4 phases on a 400 pixel bar that is 100 pixels.
            TextBlock labelText =
                new TextBlock()
                {
                    MaxWidth = this.AssociatedObject.ActualWidth / orderedPhaseEtas.Count(),
                    TextWrapping = TextWrapping.Wrap,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
            labelText.SetBinding(TextBlock.TextProperty, elementBinding);
            // Four values go through DoublesToThicknessMultiConverter; the second is the label's
            // own ActualHeight multiplied by -1, so the margin follows the label's height as
            // wrapping changes it.
            MultiBinding marginBinding = new MultiBinding() { Converter = new DoublesToThicknessMultiConverter() };
            marginBinding.Bindings.Add(new Binding() { Source = 0 });
            marginBinding.Bindings.Add(new Binding()
            {
                Path = new PropertyPath(FrameworkElement.ActualHeightProperty),
                Mode = BindingMode.OneWay,
                Converter = new MathConverter() { Operation = MathOperation.Multiply },
                ConverterParameter = -1,
                Source = labelText
            });
            marginBinding.Bindings.Add(new Binding() { Source = 0 });
            marginBinding.Bindings.Add(new Binding() { Source = 0 });
            labelText.SetBinding(FrameworkElement.MarginProperty, marginBinding);
            Binding foregroundBinding = new Binding()
            {
                Path = new PropertyPath(Control.ForegroundProperty),
                Source = this.AssociatedObject
            };
            // Labels take the bar's Foreground, the same brush the background is derived from.
            labelText.SetBinding(TextBlock.ForegroundProperty, foregroundBinding);

            // wrap it in the adorner
            PhaseLabelAdorner phaseLabel = new(this.AssociatedObject)
            {
                Child = labelText
            };
            // The earliest phase's adorner stretches and the latest is right aligned; others keep
            // the adorner's default alignment. With a single phase the first branch applies, so it
            // stretches.
            if (i == 0)
            {
                phaseLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
            }
            else if (i == orderedPhaseEtas.Count() - 1)
            {
                phaseLabel.HorizontalAlignment = HorizontalAlignment.Right;
            }

            // Labels are shown only while the bar's IsVisible is true and are collapsed otherwise.
            Binding visibilityBinding = new Binding()
            {
                Path = new PropertyPath(ProgressBar.IsVisibleProperty),
                Source = this.AssociatedObject,
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
            };
            phaseLabel.SetBinding(ProgressBar.VisibilityProperty, visibilityBinding);

            // and put it on the adorner layer
            adornerLayer.Add(phaseLabel);
        }
    }

    private void RemoveOpacityMask()
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        // ClearValue removes the local mask so the bar's default or styled OpacityMask applies
        // again.
        this.AssociatedObject.ClearValue(ProgressBar.OpacityMaskProperty);
    }

    private void RemoveLabels()
    {
        AdornerLayer adornerLayer;
        Adorner[] oldAdorners;

        // GetAdorners returns null when nothing adorns the bar, in which case there is nothing to
        // remove.
        if (this.AssociatedObject == null
            || (adornerLayer = AdornerLayer.GetAdornerLayer(this.AssociatedObject)) == null
            || (oldAdorners = adornerLayer.GetAdorners(this.AssociatedObject)) == null)
        {
            return;
        }

        foreach (Adorner adorner in oldAdorners)
        {
            if (adorner is PhaseLabelAdorner)
            {
                adornerLayer.Remove(adorner);
            }
        }
    }

    private void StartProgressUpdateTimer()
    {
        if (this.ProgressUpdateTimer == null)
        {
            ProgressUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1), };
            ProgressUpdateTimer.Tick += this.ProgressUpdateTimer_Tick;
        }

        ProgressUpdateTimer.Start();
        // The value is set right away instead of waiting up to a second for the first tick.
        this.UpdateValueNow();
    }

    private void StopProgressUpdateTimer()
    {
        ProgressUpdateTimer?.Stop();
        ProgressUpdateTimer = null;
    }

    private void ProgressUpdateTimer_Tick(object sender, EventArgs e)
    {
        this.UpdateValueNow();
    }

    private void ProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.AddOpacityMask();
    }

    private static void DoneKeyword_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Returns early when there are no phases; otherwise it pushes the new text into each
        // phase, whose own callback then rebuilds its DisplayString.
        if (d is not ProgressBarETABehavior progressBarEta || progressBarEta.PhaseETAs.IsNullOrEmpty())
        {
            return;
        }

        progressBarEta.PhaseETAs.ForEach(phaseETA => phaseETA.DoneKeyword = progressBarEta.DoneKeyword);
    }

    private static void StartTime_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ProgressBarETABehavior behavior)
        {
            return;
        }

        // A new StartTime moves every gap and the current value; the timer is started again
        // because UpdateValueNow stops it once the job has finished or has no phases.
        behavior.UpdateMaskAndLabelsNow();
        behavior.StartProgressUpdateTimer();
    }

    private static void PhaseETAs_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ProgressBarETABehavior behavior)
        {
            return;
        }

        if (behavior.PhaseETAs != null)
        {
            foreach (PhaseETA phaseEta in behavior.PhaseETAs)
            {
                // Gives each phase a link back, so a change of its ETA calls
                // UpdateMaskAndLabelsNow on this behavior.
                phaseEta.ParentBehavior = behavior;
            }
        }

        behavior.UpdateMaskAndLabelsNow();
        behavior.StartProgressUpdateTimer();
    }

    private void UpdateValueNow()
    {
        if (this.AssociatedObject == null)
        {
            return;
        }

        // Without phases there is no span to measure, so the bar shows indeterminate and stops
        // updating until StartTime or PhaseETAs change.
        if (this.PhaseETAs == null || this.PhaseETAs.Any() == false)
        {
            this.AssociatedObject.IsIndeterminate = true;
            this.StopProgressUpdateTimer();
            return;
        }

        this.AssociatedObject.IsIndeterminate = false;

        // Once FinishTime has passed, the value is fixed at 100 and the timer stops until
        // StartTime or PhaseETAs change.
        if (this.FinishTime <= DateTime.Now)
        {
            this.AssociatedObject.Value = 100.0;
            this.StopProgressUpdateTimer();
            return;
        }

        // Value is Minimum plus the elapsed share of the span times the range; StartTime 10:00,
        // FinishTime 10:10, now 10:04, Minimum 0 and Maximum 100 give 0 + 0.4 * 100 = 40. Before
        // StartTime the share is negative.
        TimeSpan expectedTimeSpan = this.FinishTime - this.StartTime;
        TimeSpan doneSoFarTimeSpan = DateTime.Now - this.StartTime;
        this.AssociatedObject.Value = this.AssociatedObject.Minimum +
                                      (doneSoFarTimeSpan / expectedTimeSpan) *
                                      (this.AssociatedObject.Maximum - this.AssociatedObject.Minimum);
    }

    /// <summary>
    /// FinishTime is set before UpdateValueNow and AddOpacityMask because both read it; without
    /// phases it becomes equal to StartTime.
    /// </summary>
    public void UpdateMaskAndLabelsNow()
    {
        this.RemoveOpacityMask();
        this.RemoveLabels();

        if (this.PhaseETAs != null && this.PhaseETAs.Any())
        {
            this.FinishTime = this.PhaseETAs.Max(phaseEta => phaseEta.ETA);
        }
        else
        {
            this.FinishTime = this.StartTime;
        }

        this.UpdateValueNow();
        this.AddOpacityMask();
        this.AddLabels();
    }
}
