/*
 * Makes the border of the attached element pulse as a highlight: the border's thickness grows and
 * shrinks without end and its colour is set to the accent colour. When the element is loaded,
 * StartAnimation picks the Border or Control whose border will be animated and gives it a fresh
 * brush. The lazily built HighlightingStoryboard then targets that element, and OnDetaching stops
 * the storyboard and puts the saved brush back. The shared fields are filled by StartAnimation
 * before the storyboard is first read, so the storyboard must not be built earlier.
 */
namespace DentalConfig.Behavior
{
  #region Using Declarations

  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  using DentalConfig.Ioc;

  using DentalGUIHelper;

  using Microsoft.Xaml.Behaviors;

  using static DentalConfig.ConfigBase;
  #endregion

  internal class BorderHighlightingBehavior : Behavior<FrameworkElement>
  {
    /// <summary>
    /// The thickness animation multiplies each side by this: a 1-wide border grows to 3, then
    /// shrinks back to 1.
    /// </summary>
    private const double SCALING_FACTOR = 3;
    private Storyboard _highlightingStoryboard;
    private FrameworkElement _animationTarget;
    private Border _border;
    private Control _control;
    /// <summary>
    /// Stays null unless StartAnimation saved a copy of the brush; OnDetaching restores the brush
    /// only when this is set.
    /// </summary>
    private Brush _originalBorderBrush;
    private Thickness _originalThickness;

    private Storyboard HighlightingStoryboard
    {
      get
      {
        // Nothing was found to animate, so no storyboard is built and callers skip beginning or
        // stopping it.
        if (_border == null && _control == null)
          return null;

        if (_highlightingStoryboard == null)
        {
          _highlightingStoryboard = new Storyboard();

          // This and the next animation hold SnapsToDevicePixels and UseLayoutRounding at false
          // while the storyboard runs, so the in-between fractional thickness values are not
          // rounded to whole pixels.
          var isSnappedToDevicePixelsStoryBoard = new BooleanAnimationUsingKeyFrames()
                                                    {
                                                      Duration = TimeSpan.FromSeconds(0),
                                                      RepeatBehavior = RepeatBehavior.Forever,
                                                      KeyFrames = new BooleanKeyFrameCollection {
                                                        new DiscreteBooleanKeyFrame(false, TimeSpan.FromSeconds(0)),
                                                      },
                                                    };

          _highlightingStoryboard.Children.Add(isSnappedToDevicePixelsStoryBoard);

          var isLayoutRoundedStoryBoard = new BooleanAnimationUsingKeyFrames()
                                           {
                                             Duration = TimeSpan.FromSeconds(0),
                                             RepeatBehavior = RepeatBehavior.Forever,
                                             KeyFrames = new BooleanKeyFrameCollection {
                                               new DiscreteBooleanKeyFrame(false, TimeSpan.FromSeconds(0)),
                                               },
                                           };
          _highlightingStoryboard.Children.Add(isLayoutRoundedStoryBoard);

          // AutoReverse makes one cycle two seconds long: one second growing and one second
          // shrinking back to the original thickness.
          var thicknessStoryBoard = new ThicknessAnimation
                                      {
                                        From = _originalThickness,
                                        To = new Thickness(_originalThickness.Left * SCALING_FACTOR, _originalThickness.Top * SCALING_FACTOR,
                                                           _originalThickness.Right * SCALING_FACTOR, _originalThickness.Bottom * SCALING_FACTOR),
                                        Duration = TimeSpan.FromSeconds(1.0),
                                        EasingFunction = new SineEase() { EasingMode = EasingMode.EaseInOut },
                                        AutoReverse = true,
                                        RepeatBehavior = RepeatBehavior.Forever,
                                      };
          _highlightingStoryboard.Children.Add(thicknessStoryBoard);

          // Orange is used unless the by-ref lookup of "Accent500" replaces it.
          var accentColor = Colors.Orange;
          ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("Accent500", ref accentColor);

          var borderBrushBindingStoryboardObject = new ColorAnimationUsingKeyFrames()
                                                     {
                                                       Duration = TimeSpan.FromSeconds(0),
                                                       RepeatBehavior = RepeatBehavior.Forever,
                                                       KeyFrames = new ColorKeyFrameCollection {
                                                         new DiscreteColorKeyFrame(accentColor, TimeSpan.FromSeconds(0)),
                                                       },
                                                     };
          _highlightingStoryboard.Children.Add(borderBrushBindingStoryboardObject);

          // The element gets a name from its hash code when it has none, so it can be registered
          // in a name scope below.
          if (string.IsNullOrEmpty(_animationTarget.Name))
          {
            _animationTarget.Name = "BorderHighlightingBehaviorTarget_" + _animationTarget.GetHashCode().ToString();
          }

          if (NameScope.GetNameScope(_animationTarget) == null)
          {
            // _animationTarget does not have a name scope. This can happen if temtes create
            // their own direct object graph via XamlReader.Parse . In this case we may
            // need to set it ourselves.

            NameScope.SetNameScope(_animationTarget, new NameScope());
          }

          // RegisterName needs a name scope to register into; the check above ensures the element
          // itself has one.
          _animationTarget.RegisterName(_animationTarget.Name, _animationTarget);

          isSnappedToDevicePixelsStoryBoard.SetValue(Storyboard.TargetProperty, _animationTarget);
          isLayoutRoundedStoryBoard.SetValue(Storyboard.TargetProperty, _animationTarget);
          thicknessStoryBoard.SetValue(Storyboard.TargetProperty, _animationTarget);
          borderBrushBindingStoryboardObject.SetValue(Storyboard.TargetProperty, _animationTarget);

          Storyboard.SetTargetProperty(isSnappedToDevicePixelsStoryBoard, new PropertyPath(UIElement.SnapsToDevicePixelsProperty));
          Storyboard.SetTargetProperty(isLayoutRoundedStoryBoard, new PropertyPath(FrameworkElement.UseLayoutRoundingProperty));

          if (_border != null)
          {
            Storyboard.SetTargetProperty(thicknessStoryBoard, new PropertyPath(Border.BorderThicknessProperty));
            // StartAnimation may have assigned Brushes.Transparent, which is frozen. A frozen
            // brush's Color cannot be animated, so an unfrozen clone replaces it.
            if (_border.BorderBrush != null && _border.BorderBrush.IsFrozen)
            {
              // HighlightingStoryboard Error: Cannot apply a new ‘ColorAnimationUsingKeyFrames Animation’ animation on ‘(0).(1)’ for ‘Animate_ActivatedState_Brush’ because ‘__Animate_ActivatedState_Brush_ColorAnimation’ is currently in use.
              _border.BorderBrush = _border.BorderBrush.Clone();
            }

            // This path only resolves when the brush is a SolidColorBrush, which StartAnimation
            // ensures in every case where it assigns the brush.
            Storyboard.SetTargetProperty(borderBrushBindingStoryboardObject,
                                         new PropertyPath("(Border.BorderBrush).(SolidColorBrush.Color)"));
          }
          else if (_control != null)
          {
            Storyboard.SetTargetProperty(thicknessStoryBoard, new PropertyPath(Control.BorderThicknessProperty));
            if (_control.BorderBrush != null && _control.BorderBrush.IsFrozen)
            {
              // HighlightingStoryboard Error: Cannot apply a new ‘ColorAnimationUsingKeyFrames Animation’ animation on ‘(0).(1)’ for ‘Animate_ActivatedState_Brush’ because ‘__Animate_ActivatedState_Brush_ColorAnimation’ is currently in use.
              _control.BorderBrush = _control.BorderBrush.Clone();
            }

            Storyboard.SetTargetProperty(borderBrushBindingStoryboardObject,
                                         new PropertyPath("(Control.BorderBrush).(SolidColorBrush.Color)"));
          }
        }
        return _highlightingStoryboard;
      }
    }
    protected override void OnAttached()
    {
      base.OnAttached();

      // The fields are cleared so that state left from an earlier attachment of the same instance
      // is not reused.
      _border = null;
      _control = null;
      _highlightingStoryboard = null;
      _originalBorderBrush = null;

      if (this.AssociatedObject.IsLoaded)
      {
        StartAnimation();
      }
      else
      {
        // Removing the handler first keeps it from being subscribed twice if OnAttached runs again
        // before Loaded fires.
        AssociatedObject.Loaded -= AssociatedObject_Loaded;
        AssociatedObject.Loaded += AssociatedObject_Loaded;
      }
    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler unsubscribes itself, so the animation starts only on the first Loaded.
      AssociatedObject.Loaded -= AssociatedObject_Loaded;
      StartAnimation();
    }

    /// <summary>
    /// The actual animation logic.
    /// It finds the actual border of a button or control or how ever you want to call it.
    /// </summary>
    private void StartAnimation()
    {
      // The template is applied first so that its visual tree exists when FindChild searches it
      // for a Border.
      this.AssociatedObject.ApplyTemplate();

      var targetFrameworkElement = AssociatedObject;
      if (AssociatedObject is IWorkflowHighlightableControl)
      {
        // A control of this kind names its own inner element to highlight, and that element is
        // used in place of the attached one.
        targetFrameworkElement = (AssociatedObject as IWorkflowHighlightableControl).ActiveInnerControl;
      }

      if (targetFrameworkElement is Border)
      {
        // Target Framework element is the border we want to animate.

        _border = targetFrameworkElement as Border;
        _originalThickness = _border.BorderThickness;
        _animationTarget = targetFrameworkElement;
        if (_border.BorderBrush == null)
        {
          _border.BorderBrush = Brushes.Transparent;
        }
        else
        {
          // CloneCurrentValue saves the brush as it looks now, for OnDetaching to restore. It is
          // replaced by a new unfrozen SolidColorBrush of the same colour, or Transparent when the
          // brush is not solid, so the storyboard can animate its Color.
          _originalBorderBrush = _border.BorderBrush.CloneCurrentValue();
          _border.BorderBrush = new SolidColorBrush((_border.BorderBrush as SolidColorBrush)?.Color ?? Colors.Transparent);
        }
      }
      else if (targetFrameworkElement is Control)
      {
        _control = targetFrameworkElement as Control;
        _originalThickness = _control.BorderThickness;
        _animationTarget = targetFrameworkElement;
        if (_control.BorderBrush == null)
        {
          // Without a brush the colour animation would have no Color to target; the storyboard
          // later clones this frozen brush.
          _control.BorderBrush = Brushes.Transparent;
        }
        else
        {
          _originalBorderBrush = _control.BorderBrush.CloneCurrentValue();
          _control.BorderBrush = new SolidColorBrush((_control.BorderBrush as SolidColorBrush)?.Color ?? Colors.Transparent);
        }
      }
      else
      {
        // Otherwise the first Border in the tree is animated. Its original brush is saved only when
        // it is not a solid brush, so OnDetaching otherwise leaves its brush as it is.
        _border = UIHelper.FindChild<Border>(targetFrameworkElement);
        if (_border != null)
        {
          // Main Frame of AssociatedObject.
          _originalThickness = _border.BorderThickness;
          _animationTarget = _border;
          if (_border.BorderBrush == null)
          {
            _border.BorderBrush = Brushes.Transparent;
          }
          else if (!(_border.BorderBrush is SolidColorBrush))
          {
            _originalBorderBrush = _border.BorderBrush.CloneCurrentValue();
            _border.BorderBrush = new SolidColorBrush(Colors.Transparent);
          }
        }
      }

      // Reading HighlightingStoryboard here builds the storyboard the first time, from the fields
      // set above.
      if ((_border == null && _control == null) || HighlightingStoryboard == null)
        return;

      // The second argument makes the storyboard controllable, which OnDetaching's Stop on the
      // same element depends on.
      HighlightingStoryboard.Begin(_animationTarget, true);
    }

    protected override void OnDetaching()
    {
      if (AssociatedObject != null)
      {
        // The handler is removed in case the element was never loaded while the behavior was
        // attached.
        AssociatedObject.Loaded -= AssociatedObject_Loaded;

        if (HighlightingStoryboard != null)
        {
          // Stop is called on the same element that Begin used.
          HighlightingStoryboard.Stop(_animationTarget);

          // Clearing the thickness animation removes any animated value still applied, so the
          // border's own thickness shows again.
          if (_border != null)
            _border.BeginAnimation(System.Windows.Controls.Border.BorderThicknessProperty, null);
          else if (_control != null)
            _control.BeginAnimation(System.Windows.Controls.Control.BorderThicknessProperty, null);
        }

        if (_originalBorderBrush != null)
        {
          // A copy of the saved brush is assigned.
          if (_border != null)
            _border.BorderBrush = _originalBorderBrush.CloneCurrentValue();
          else if (_control != null)
            _control.BorderBrush = _originalBorderBrush.CloneCurrentValue();
        }
      }

      base.OnDetaching();
    }
  }
}
