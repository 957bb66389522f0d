/*
 * Draws a ring of dots once and spins the whole element through an animated RotateTransform
 * instead of redrawing it. Changes to Spin, SpinRate, SpinDirection and visibility all go through
 * UpdateAnimation, which starts or removes the animation. The brushes and SpinnerSpace only
 * trigger a new render.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DentalGUIHelper;

/// <summary>
/// A busy indicator: a ring of dots that runs from LeaderBrush (the head) to TailBrush, turning
/// SpinRate times a second while Spin is true.
/// </summary>
public class BizzySpinner : FrameworkElement
{
    private const int DotCount = 12;

    /// <summary>
    /// The transform that UpdateAnimation animates; OnRender itself always draws the ring
    /// unrotated.
    /// </summary>
    private readonly RotateTransform _rotation = new RotateTransform();

    public static readonly DependencyProperty SpinProperty =
        DependencyProperty.Register(nameof(Spin), typeof(bool), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(false, (d, e) => ((BizzySpinner)d).UpdateAnimation()));

    public static readonly DependencyProperty SpinRateProperty =
        DependencyProperty.Register(nameof(SpinRate), typeof(double), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(1.0, (d, e) => ((BizzySpinner)d).UpdateAnimation()));

    public static readonly DependencyProperty SpinDirectionProperty =
        DependencyProperty.Register(nameof(SpinDirection), typeof(BizzySpinnerDirection), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(BizzySpinnerDirection.Clockwise, (d, e) => ((BizzySpinner)d).UpdateAnimation()));

    public static readonly DependencyProperty LeaderBrushProperty =
        DependencyProperty.Register(nameof(LeaderBrush), typeof(Brush), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(Brushes.DimGray, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty TailBrushProperty =
        DependencyProperty.Register(nameof(TailBrush), typeof(Brush), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty SpinnerSpaceProperty =
        DependencyProperty.Register(nameof(SpinnerSpace), typeof(double), typeof(BizzySpinner),
            new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public BizzySpinner()
    {
        // The origin in the middle makes the ring turn about its centre; hiding the spinner also
        // stops the animation.
        RenderTransformOrigin = new Point(0.5, 0.5);
        RenderTransform = _rotation;
        IsVisibleChanged += (s, e) => UpdateAnimation();
    }

    public bool Spin
    {
        get => (bool)GetValue(SpinProperty);
        set => SetValue(SpinProperty, value);
    }

    /// <summary>
    /// Turns per second; 0 or less stops the turning.
    /// </summary>
    public double SpinRate
    {
        get => (double)GetValue(SpinRateProperty);
        set => SetValue(SpinRateProperty, value);
    }

    public BizzySpinnerDirection SpinDirection
    {
        get => (BizzySpinnerDirection)GetValue(SpinDirectionProperty);
        set => SetValue(SpinDirectionProperty, value);
    }

    /// <summary>
    /// Space between the ring and the spinner's edge.
    /// </summary>
    public double SpinnerSpace
    {
        get => (double)GetValue(SpinnerSpaceProperty);
        set => SetValue(SpinnerSpaceProperty, value);
    }

    public Brush LeaderBrush
    {
        get => (Brush)GetValue(LeaderBrushProperty);
        set => SetValue(LeaderBrushProperty, value);
    }

    public Brush TailBrush
    {
        get => (Brush)GetValue(TailBrushProperty);
        set => SetValue(TailBrushProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // square, as large as offered, 16 px where the space is unbounded
        double side = Math.Min(availableSize.Width, availableSize.Height);
        // E.g. unbounded width and 30 high gives 30 by 30; both unbounded gives 16 by 16.
        if (double.IsInfinity(side))
            side = double.IsInfinity(availableSize.Width) ? (double.IsInfinity(availableSize.Height) ? 16 : availableSize.Height) : availableSize.Width;
        return new Size(side, side);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        // A negative SpinnerSpace counts as 0; nothing is drawn when the spacing leaves no room.
        double side = Math.Min(ActualWidth, ActualHeight) - 2 * Math.Max(0, SpinnerSpace);
        if (side <= 0)
            return;

        Point center = new Point(ActualWidth / 2, ActualHeight / 2);
        // E.g. side 48 gives dots of radius 4 on a ring of radius 20, so the outer dot edges just
        // reach the side.
        double dotRadius = side / 12;
        double ringRadius = side / 2 - dotRadius;
        // Clockwise places the later dots counter-clockwise from the leader, so they trail behind
        // it as the element turns.
        int sign = SpinDirection == BizzySpinnerDirection.Clockwise ? -1 : 1;

        // the leader is at the top; the dots behind it fade from the leader's look to the tail's
        for (int i = 0; i < DotCount; i++)
        {
            // Each dot is 30 degrees further on, starting at the top; e.g. clockwise, i = 3 gives
            // -180 degrees, the left side.
            double angle = sign * i * 2 * Math.PI / DotCount - Math.PI / 2;
            Point p = new Point(center.X + ringRadius * Math.Cos(angle), center.Y + ringRadius * Math.Sin(angle));
            // fade runs from 0 at the leader to 1 at the last dot, which gets opacity 0.3 and 0.6
            // of the full radius.
            double fade = (double)i / (DotCount - 1);
            drawingContext.PushOpacity(1.0 - 0.7 * fade);
            drawingContext.DrawEllipse(i == 0 ? LeaderBrush : TailBrush, null, p, dotRadius * (1.0 - 0.4 * fade), dotRadius * (1.0 - 0.4 * fade));
            drawingContext.Pop();
        }
    }

    private void UpdateAnimation()
    {
        if (!Spin || SpinRate <= 0 || !IsVisible)
        {
            // Passing null removes the animation, so the angle goes back to its base value.
            _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            return;
        }

        double to = SpinDirection == BizzySpinnerDirection.Clockwise ? 360 : -360;
        // One turn takes 1 / SpinRate seconds; e.g. SpinRate 2 gives 0.5 s. Each restart begins
        // again at 0 degrees.
        var animation = new DoubleAnimation(0, to, new Duration(TimeSpan.FromSeconds(1.0 / SpinRate)))
        {
            RepeatBehavior = RepeatBehavior.Forever
        };
        _rotation.BeginAnimation(RotateTransform.AngleProperty, animation);
    }
}
