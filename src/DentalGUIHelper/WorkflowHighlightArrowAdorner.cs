/*
 * Draws an animated arrowhead beside a target element and moves it between targets. Retarget
 * stores the target, direction and offsets and records where the arrow is drawn now as the
 * animation origin. It then starts a position animation and an endless bounce, plus a grow
 * animation when the arrow was hidden or inactive. These private dependency properties affect
 * rendering, so each tick calls OnRender, which builds the shape and has SetupTransform blend
 * origin and live target position, bounce and rotation. Exit freezes the position, stops the
 * bounce and shrinks the arrow away, and a window resize re-runs Retarget with the stored
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace DentalGUIHelper
{
    internal class WorkflowHighlightArrowAdorner : Adorner
    {
        /// <summary>
        /// Edge of the equilateral triangle the arrow fits in; half of it is the shape's vertical
        /// centre.
        /// </summary>
        private static double TRIANGLE_EDGE_LENGTH = 30;
        private static double TRIANGLE_HALF_EDGE_LENGTH = TRIANGLE_EDGE_LENGTH * 0.5;

        /// <summary>
        /// Height of that triangle, the arrow's length along its pointing axis: sqrt(30² − 15²) ≈
        /// 25.98.
        /// </summary>
        private static double TriangleWidth => Math.Sqrt(Math.Pow(TRIANGLE_EDGE_LENGTH, 2) - Math.Pow(TRIANGLE_HALF_EDGE_LENGTH, 2));

        /// <summary>
        /// Negative, so each bounce vector below points away from the target, toward the side the
        /// arrow comes from.
        /// </summary>
        private static double BOUNCE_DISTANCE = -10;

        /// <summary>
        /// Runs 0 to 1 after each Retarget and blends origin to target position, old to new bounce
        /// vector, and old to new angle.
        /// </summary>
        private static readonly DependencyProperty CurrentPositionInterpolationProperty = DependencyProperty.Register("CurrentPositionInterpolation", typeof(double), typeof(WorkflowHighlightArrowAdorner),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Goes 0 to 1 and back forever, scaling the bounce vector.
        /// </summary>
        private static readonly DependencyProperty CurrentBounceMagnitudeProperty = DependencyProperty.Register("CurrentBounceMagnitude", typeof(double), typeof(WorkflowHighlightArrowAdorner),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// At 0 nothing is drawn; 1 is full size.
        /// </summary>
        private static readonly DependencyProperty CurrentScaleProperty = DependencyProperty.Register("CurrentScale", typeof(double), typeof(WorkflowHighlightArrowAdorner),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Rotation in degrees, clockwise on screen, turning the right-pointing shape from OnRender
        /// toward the target: 90 points it down, 270 up.
        /// </summary>
        private static readonly Dictionary<WorkflowHighlighter.ArrowDirection, double> angleMapping = new Dictionary<WorkflowHighlighter.ArrowDirection, double>()
        {
            { WorkflowHighlighter.ArrowDirection.FromLeft, 0 },
            { WorkflowHighlighter.ArrowDirection.FromRight, 180 },
            { WorkflowHighlighter.ArrowDirection.FromTop, 90 },
            { WorkflowHighlighter.ArrowDirection.FromBottom, 270 }
        };

        private static readonly Dictionary<WorkflowHighlighter.ArrowDirection, Point> bouncePositionMapping = new Dictionary<WorkflowHighlighter.ArrowDirection, Point>()
        {
            { WorkflowHighlighter.ArrowDirection.FromLeft, new Point(BOUNCE_DISTANCE, 0) },
            { WorkflowHighlighter.ArrowDirection.FromRight, new Point(-BOUNCE_DISTANCE, 0) },
            { WorkflowHighlighter.ArrowDirection.FromTop, new Point(0, BOUNCE_DISTANCE) },
            { WorkflowHighlighter.ArrowDirection.FromBottom, new Point(0, -BOUNCE_DISTANCE) }
        };

        /// <summary>
        /// Top-left of the arrow's unrotated box relative to the anchor on the target, placing the
        /// box on the approach side and centred across it; FromLeft puts it 30 left and 15 up.
        /// </summary>
        private static readonly Dictionary<WorkflowHighlighter.ArrowDirection, Point> arrowPositionOffsetMapping = new Dictionary<WorkflowHighlighter.ArrowDirection, Point>()
        {
            { WorkflowHighlighter.ArrowDirection.FromLeft, new Point(-TRIANGLE_EDGE_LENGTH, -TRIANGLE_EDGE_LENGTH * 0.5) },
            { WorkflowHighlighter.ArrowDirection.FromRight, new Point(0, -TRIANGLE_EDGE_LENGTH * 0.5) },
            { WorkflowHighlighter.ArrowDirection.FromTop, new Point(-TRIANGLE_EDGE_LENGTH * 0.5, -TRIANGLE_EDGE_LENGTH) },
            { WorkflowHighlighter.ArrowDirection.FromBottom, new Point(-TRIANGLE_EDGE_LENGTH * 0.5, 0) }
        };

        private FrameworkElement _currentTarget;
        /// <summary>
        /// Position without direction offset that the travel starts from; while inactive the arrow
        /// simply stays here.
        /// </summary>
        private Point _positionAnimationOrigin;
        /// <summary>
        /// Top-left last drawn, including offset and bounce; set in SetupTransform and read by the
        /// next Retarget.
        /// </summary>
        private Point _currentPosition;
        private bool _isActive;
        private DoubleAnimation _bounceAnimation;
        private WorkflowHighlighter.ArrowDirection _currentDirection;
        private WorkflowHighlighter.ArrowDirection _animationOriginDirection;
        /// <summary>
        /// Angle drawn last during a turn, so a new Retarget starts turning from it.
        /// </summary>
        private double _animationCurrentAngle;
        private double _animationOriginAngle;
        private Point _positionOffsetAbsolute;
        private Point _positionOffsetRelativeToTargetSize;
        private double CurrentPositionInterpolation
        {
            get => (double)GetValue(CurrentPositionInterpolationProperty);
            set => SetValue(CurrentPositionInterpolationProperty, value);
        }

        private double CurrentBounceMagnitude
        {
            get => (double)GetValue(CurrentBounceMagnitudeProperty);
            set => SetValue(CurrentBounceMagnitudeProperty, value);
        }
        
        private double CurrentScale
        {
            get => (double)GetValue(CurrentScaleProperty);
            set => SetValue(CurrentScaleProperty, value);
        }
        
        public FrameworkElement CurrentTarget => _currentTarget;
       
        /// <summary>
        /// Hit testing is off so clicks pass through the arrow. Only the window holding the host at
        /// construction is watched for resizes.
        /// </summary>
        public WorkflowHighlightArrowAdorner(UIElement host) : base(host)
        {
            Window hostWindow = Window.GetWindow(host);
            if (hostWindow != null)
                hostWindow.SizeChanged += HostWindow_SizeChanged;

            IsHitTestVisible = false;
        }

        private void HostWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_currentTarget == null || !_isActive)
                return;
            // Retargeting to the same target restarts the travel, gliding the arrow from where it
            // is drawn to the target's new position.
            Retarget(_currentTarget, _currentDirection, _positionOffsetAbsolute, _positionOffsetRelativeToTargetSize);
        }

        public void Retarget(FrameworkElement targetElement, WorkflowHighlighter.ArrowDirection arrowDirection, Point positionOffsetAbsolute, Point positionOffsetRelativeToTarget)
        {
            if (targetElement == null)
            {
                Exit();
                throw new ArgumentNullException();
            }

            // The arrow is shown only while the target is visible; the converter collapses it
            // otherwise.
            Binding binding = new Binding(nameof(targetElement.IsVisible));
            binding.Source = targetElement;
            binding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
            
            SetBinding(VisibilityProperty, binding);
            
            // _currentPosition includes the old direction's offset. Removing the new one here
            // means that at interpolation 0, with the bounce restarted at 0, GetCurrentPosition
            // returns exactly the spot last drawn.
            _positionAnimationOrigin = Subtract(_currentPosition, arrowPositionOffsetMapping[arrowDirection]);
            _currentTarget = targetElement;
            _animationOriginDirection = _currentDirection;
            _animationOriginAngle = _animationCurrentAngle;
            _currentDirection = arrowDirection;
            _positionOffsetAbsolute = positionOffsetAbsolute;
            _positionOffsetRelativeToTargetSize = positionOffsetRelativeToTarget;
            
            // A hidden or inactive arrow doesn't travel: it starts at the target, already facing
            // the new direction, and grows from its current scale to full size.
            if (!_isActive || Visibility != Visibility.Visible)
            {
                _isActive = true;
                _positionAnimationOrigin = GetTargetPosition(_currentTarget, _currentDirection, _positionOffsetAbsolute, _positionOffsetRelativeToTargetSize);
                _animationOriginDirection = arrowDirection;
                _animationOriginAngle = angleMapping[arrowDirection];
                
                DoubleAnimation scaleAnimation = new DoubleAnimation
                {
                    From = CurrentScale,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.5),
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                
                BeginAnimation(CurrentScaleProperty, scaleAnimation);
            }

            // Restarted on every call, so each travel and turn takes one second from the recorded
            // origin.
            DoubleAnimation pointerMovementAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(1),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            BeginAnimation(CurrentPositionInterpolationProperty, pointerMovementAnimation);
            
            _bounceAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.7),
                AutoReverse = true,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                RepeatBehavior = RepeatBehavior.Forever
            };

            BeginAnimation(CurrentBounceMagnitudeProperty, _bounceAnimation);
        }

        private Point GetTargetPosition(FrameworkElement targetElement, WorkflowHighlighter.ArrowDirection arrowDirection, Point positionOffsetAbsolute, Point positionOffsetRelativeToTarget)
        {
            if (targetElement == null)
                return new Point();

            Point positionOffset = new Point();
            // TranslatePoint maps a point from this adorner into the target's coordinates. Mapping
            // the negated anchor and negating the result gives the anchor in adorner coordinates
            // when the two differ by translation only. Example: target at (100, 50), 80×20,
            // FromLeft: (0, −10) maps to (−100, −60), negated (100, 60), the middle of its left
            // edge.
            switch (arrowDirection)
            {
                case WorkflowHighlighter.ArrowDirection.FromLeft:
                    positionOffset = TranslatePoint(new Point(0, targetElement.ActualHeight * -0.5),targetElement);
                    break;
                case WorkflowHighlighter.ArrowDirection.FromRight:
                    positionOffset = TranslatePoint(new Point(-targetElement.ActualWidth, targetElement.ActualHeight * -0.5), targetElement);
                    break;
                case WorkflowHighlighter.ArrowDirection.FromTop:
                    positionOffset = TranslatePoint(new Point(targetElement.ActualWidth * -0.5, 0), targetElement);
                    break;
                case WorkflowHighlighter.ArrowDirection.FromBottom:
                    positionOffset = TranslatePoint(new Point(targetElement.ActualWidth * -0.5, -targetElement.ActualHeight), targetElement);
                    break;
            }

            // The absolute offset is in pixels, and the relative one in target sizes, so (0.5, 0)
            // moves the anchor half the target's width right.
            return Sum(Scale(positionOffset, -1), positionOffsetAbsolute, new Point(positionOffsetRelativeToTarget.X * targetElement.ActualWidth, positionOffsetRelativeToTarget.Y * targetElement.ActualHeight));
        }

        public void Exit()
        {
            // Freezes the arrow where it is drawn now; once inactive, GetCurrentPosition keeps
            // returning this point.
            _positionAnimationOrigin = GetCurrentPosition();
            _isActive = false;
            // Passing null removes the bounce animation, so the magnitude falls back to its
            // default 0.
            BeginAnimation(CurrentBounceMagnitudeProperty, null);
            _bounceAnimation = null;

            DoubleAnimation scaleAnimation = new DoubleAnimation
            {
                From = CurrentScale,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.5),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            BeginAnimation(CurrentScaleProperty, scaleAnimation);
            
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if(CurrentScale <= 0)
                return;

            // Uses the themed accent brush when found, orange otherwise; the zero-width pen leaves
            // only the fill visible.
            var brush = TryFindResource("SecondaryAccentBrush") as Brush;
            if (brush == null)
                brush = Brushes.Orange;
            var pen = new Pen(brush, 0);

            PathGeometry path = new PathGeometry();
            PathFigure figure = new PathFigure();
            figure.IsClosed = true;
            path.Figures.Add(figure);

            // Arrowhead pointing right: tip at (TriangleWidth, 15), back corners at y 0 and 30,
            // and a notch reaching 20 % of the width into the back. Segments are unstroked.
            figure.StartPoint = new Point(0, 0);
            figure.Segments.Add(new LineSegment(new Point(TriangleWidth, TRIANGLE_HALF_EDGE_LENGTH), false));
            figure.Segments.Add(new LineSegment(new Point(0, TRIANGLE_EDGE_LENGTH), false));
            figure.Segments.Add(new LineSegment(new Point(TriangleWidth * 0.2, TRIANGLE_HALF_EDGE_LENGTH), false));
            figure.Segments.Add(new LineSegment(new Point(0, 0), false));
           
            SetupTransform(ref path);
            
            drawingContext.DrawGeometry(brush, pen, path);
        }

        private Point GetCurrentBounceOffset()
        {
            // Blends the old and new bounce vectors by travel progress, then scales by the bounce
            // magnitude. Example, FromLeft to FromTop at 0.5 with magnitude 1: (−5, 0) + (0, −5) =
            // (−5, −5).
            Point originBounce = Scale(bouncePositionMapping[_animationOriginDirection], 1.0 - CurrentPositionInterpolation);
            Point currentBounce = Scale(bouncePositionMapping[_currentDirection], CurrentPositionInterpolation);
            return Scale(Sum(originBounce, currentBounce), CurrentBounceMagnitude);
        }
        
        private Point GetCurrentPosition()
        {
            if (!_isActive)
                return _positionAnimationOrigin;

            // The target position is recomputed every frame, so the arrow follows a target that
            // moves during the travel.
            Point targetPosition = GetTargetPosition(_currentTarget, _currentDirection, _positionOffsetAbsolute, _positionOffsetRelativeToTargetSize);
            Point positionAnimation = Sum(_positionAnimationOrigin, Scale(Subtract(targetPosition, _positionAnimationOrigin), CurrentPositionInterpolation));
            return Sum(positionAnimation, GetCurrentBounceOffset(), arrowPositionOffsetMapping[_currentDirection]);
        }
        
        private void SetupTransform(ref PathGeometry target)
        {
            Point position = GetCurrentPosition();
            // Centre of the translated box; scaling and rotation pivot here, so the arrow grows,
            // shrinks and turns in place.
            Point origin = new Point(position.X + TriangleWidth * 0.5, position.Y + TRIANGLE_HALF_EDGE_LENGTH);

            TransformGroup group = new TransformGroup();
            _currentPosition = position;
            group.Children.Add(new TranslateTransform(position.X, position.Y));
            group.Children.Add(new ScaleTransform(CurrentScale, CurrentScale, origin.X, origin.Y));

            if (_currentDirection != _animationOriginDirection || _animationOriginAngle != angleMapping[_currentDirection])
            {
                double originAngle = _animationOriginAngle;
                double currentAngle = angleMapping[_currentDirection];

                // Takes the shorter turn. Example, FromBottom (270) to FromLeft (0): the gap of
                // 270 exceeds 180, so the origin becomes −90 and the arrow turns 90° instead of
                // 270°, showing −45 halfway.
                if (Math.Abs(originAngle - currentAngle) > 180)
                {
                    if (originAngle > currentAngle)
                        originAngle -= 360;
                    else
                        currentAngle -= 360;
                }

                var currentAngleAnimation = originAngle + (currentAngle - originAngle) * CurrentPositionInterpolation;
                _animationCurrentAngle = currentAngleAnimation;
                group.Children.Add(new RotateTransform(currentAngleAnimation, origin.X, origin.Y));
            }
            else if(_currentDirection != WorkflowHighlighter.ArrowDirection.FromLeft)
                group.Children.Add(new RotateTransform(angleMapping[_animationOriginDirection], origin.X, origin.Y));

            target.Transform = group;
        }

        private static Point Sum(params Point[] points)
        {
            return new Point(points.Sum(p => p.X), points.Sum(p => p.Y));
        }

        private static Point Subtract(params Point[] points)
        {
            // First point minus all the others.
            return new Point(points[0].X + points.Skip(1).Sum(p => -p.X), points[0].Y + points.Skip(1).Sum(p => -p.Y));
        }

        /// <summary>
        /// Point is a struct, so the caller's value is left unchanged.
        /// </summary>
        private static Point Scale(Point p, double scale)
        {
            p.X *= scale;
            p.Y *= scale;
            return p;
        }
    }
}
