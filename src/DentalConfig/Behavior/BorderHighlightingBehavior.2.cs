/*
 * Highlights a Border or Control by running a looping storyboard on it once the attached element
 * has loaded. The thickness pulses between its original value and three times that value, and the
 * brush colour is set to an accent colour. StartAnimation chooses the element to animate and
 * records its original thickness and brush in shared fields. It then reads HighlightingStoryboard,
 * which builds the storyboard once from those fields and begins it. OnDetaching stops the
 * storyboard on the same target element and restores the saved brush, if one was recorded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using DentalGUIHelper;

namespace DentalConfig.Behavior
{
  internal class BorderHighlightingBehavior : Behavior<FrameworkElement>
  {
    /// <summary>
    /// Multiplier applied to every side of the original thickness for the peak of the pulse, so 1
    /// becomes 3.
    /// </summary>
    private const double SCALING_FACTOR = 3.0d;
    /// <summary>
    /// Built lazily by HighlightingStoryboard and cleared in OnAttached, so a fresh attach builds a
    /// new storyboard.
    /// </summary>
    private Storyboard _highlightingStoryboard;
    /// <summary>
    /// Element that the storyboard is begun, stopped and named on: the associated element, its
    /// inner control, or a Border found inside it.
    /// </summary>
    private FrameworkElement _animationTarget;
    private Border _border;
    private Control _control;
    /// <summary>
    /// Copy of the border brush taken before it is replaced; null means OnDetaching leaves the
    /// current brush in place.
    /// </summary>
    private Brush _originalBorderBrush;
    /// <summary>
    /// Thickness captured in StartAnimation before any animation runs; it is the From value and the
    /// base of the To value.
    /// </summary>
    private Thickness _originalThickness;

    /// <summary>
    /// Returns null until StartAnimation has set _border or _control. The first read after that
    /// builds four children in a fixed order, and the casts below rely on that order. Later reads
    /// return the cached instance.
    /// </summary>
    private Storyboard HighlightingStoryboard
    {
      get
      {
        if((_border == null) && (_control == null))
          return null;

        if(_highlightingStoryboard == null)
        {
          _highlightingStoryboard = new Storyboard();

          // The first two children hold false with zero duration, repeating forever, so
          // SnapsToDevicePixels and UseLayoutRounding stay off for as long as the storyboard runs.
          _highlightingStoryboard.Children.Add(new BooleanAnimationUsingKeyFrames
                                               { 
                                                 Duration = TimeSpan.FromSeconds(0),
                                                 RepeatBehavior = RepeatBehavior.Forever,
                                                 KeyFrames = new BooleanKeyFrameCollection
                                                             {
                                                               new DiscreteBooleanKeyFrame(false
                                                                                         , KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)))
                                                             }
                                               });

          _highlightingStoryboard.Children.Add(new BooleanAnimationUsingKeyFrames
                                               { 
                                                 Duration = TimeSpan.FromSeconds(0),
                                                 RepeatBehavior = RepeatBehavior.Forever,
                                                 KeyFrames = new BooleanKeyFrameCollection
                                                             {
                                                               new DiscreteBooleanKeyFrame(false
                                                                                         , KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)))
                                                             }
                                               });


          // Example: an original thickness of 1,2,1,2 grows to 3,6,3,6 over one second and then
          // reverses, so one full pulse takes two seconds.
          _highlightingStoryboard.Children.Add(new ThicknessAnimation
                                               {
                                                 From = _originalThickness,
                                                 To = new Thickness(_originalThickness.Left * SCALING_FACTOR,
                                                                    _originalThickness.Top * SCALING_FACTOR,
                                                                    _originalThickness.Right * SCALING_FACTOR,
                                                                    _originalThickness.Bottom * SCALING_FACTOR),
                                                 Duration = TimeSpan.FromSeconds(1),
                                                 EasingFunction = new SineEase {EasingMode = EasingMode.EaseInOut},
                                                 AutoReverse = true,
                                                 RepeatBehavior = RepeatBehavior.Forever
                                               });

          // Orange is used unless the lookup of "Accent500" replaces it through the ref argument.
          var accentColor = Colors.Orange;
          ConfigBase.ColorParams.TryGetColorFromXamlOrConfig("Accent500", ref accentColor);
          _highlightingStoryboard.Children.Add(new ColorAnimationUsingKeyFrames
                                               { 
                                                 Duration = TimeSpan.FromSeconds(0),
                                                 RepeatBehavior = RepeatBehavior.Forever,
                                                 KeyFrames = new ColorKeyFrameCollection
                                                             {
                                                               new DiscreteColorKeyFrame(accentColor
                                                                                         , KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)))
                                                             }
                                               });

          // Storyboard targets are resolved by name, so an unnamed target gets a name built from
          // its hash code.
          if(string.IsNullOrEmpty(_animationTarget.Name))
          {
            _animationTarget.Name = "BorderHighlightingBehaviorTarget_" + _animationTarget.GetHashCode();
          }

          // RegisterName needs a name scope on the element, so one is created when the element has
          // none of its own.
          if(NameScope.GetNameScope(_animationTarget) == null)
          {
            NameScope.SetNameScope(_animationTarget, new NameScope());
          }

          _animationTarget.RegisterName(_animationTarget.Name, _animationTarget);

          // The indexes match the order in which the four children were added above.
          var child1BorderThicknessAnimation = ((BooleanAnimationUsingKeyFrames)_highlightingStoryboard.Children[0]);
          var child2BorderThicknessAnimation = ((BooleanAnimationUsingKeyFrames)_highlightingStoryboard.Children[1]);
          var child3BorderThicknessAnimation = ((ThicknessAnimation)_highlightingStoryboard.Children[2]);
          var child4BorderThicknessAnimation = ((ColorAnimationUsingKeyFrames)_highlightingStoryboard.Children[3]);

          // Points every child at the target element directly through the Storyboard.Target
          // attached property.
          child1BorderThicknessAnimation.SetValue(Storyboard.TargetProperty, _animationTarget);
          child2BorderThicknessAnimation.SetValue(Storyboard.TargetProperty, _animationTarget);
          child3BorderThicknessAnimation.SetValue(Storyboard.TargetProperty, _animationTarget);
          child4BorderThicknessAnimation.SetValue(Storyboard.TargetProperty, _animationTarget);

          Storyboard.SetTargetProperty(child1BorderThicknessAnimation, new PropertyPath(Control.SnapsToDevicePixelsProperty));
          Storyboard.SetTargetProperty(child2BorderThicknessAnimation, new PropertyPath(FrameworkElement.UseLayoutRoundingProperty));

          // Only the property paths differ between a Border and a Control, because each type
          // declares its own BorderThickness and BorderBrush.
          if(_border != null)
          {
            Storyboard.SetTargetProperty(child3BorderThicknessAnimation, new PropertyPath(Border.BorderThicknessProperty));

            // A frozen brush cannot be animated, so it is replaced by a mutable clone. This covers
            // the frozen Brushes.Transparent that StartAnimation puts in place of a null brush.
            if((_border.BorderBrush != null) && _border.BorderBrush.IsFrozen)
            {
              _border.BorderBrush = _border.BorderBrush.Clone();
            }

            // This path works only when the brush is a SolidColorBrush, which StartAnimation
            // arranges in each branch.
            Storyboard.SetTargetProperty(child4BorderThicknessAnimation, new PropertyPath("(Border.BorderBrush).(SolidColorBrush.Color)"));
          }
          else if(_control != null)
          {
            Storyboard.SetTargetProperty(child3BorderThicknessAnimation, new PropertyPath(Control.BorderThicknessProperty));

            if((_control.BorderBrush != null) && _control.BorderBrush.IsFrozen)
            {
              _control.BorderBrush = _control.BorderBrush.Clone();
            }

            Storyboard.SetTargetProperty(child4BorderThicknessAnimation, new PropertyPath("(Control.BorderBrush).(SolidColorBrush.Color)"));
          }
        }

        return _highlightingStoryboard;
      }
    }

    /// <summary>
    /// Clears state from any earlier attachment, then starts at once if the element is already
    /// loaded, or otherwise waits for Loaded.
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();

      _border = null;
      _control = null;
      _highlightingStoryboard = null;
      _originalBorderBrush = null;

      if(AssociatedObject.IsLoaded)
      {
        this.StartAnimation();
      }
      else
      {
        // Removing the handler before adding it keeps one subscription even if this runs more than
        // once.
        AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
        AssociatedObject.Loaded += this.AssociatedObject_Loaded;
      }
    }

    private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribing first means a later Loaded event does not start the animation a second time.
      AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
      this.StartAnimation();
    }

    private void StartAnimation()
    {
      // Builds the template's visual tree, so that the inner control and the FindChild search have
      // elements to work on.
      AssociatedObject.ApplyTemplate();
      var associatedObject = (FrameworkElement)this.AssociatedObject;

      // A control implementing this interface is highlighted through the element it reports as
      // ActiveInnerControl, not through itself.
      if(AssociatedObject is IWorkflowHighlightableControl)
      {
        associatedObject = (AssociatedObject as IWorkflowHighlightableControl).ActiveInnerControl;
      }

      if(associatedObject is Border)
      {
        _border = associatedObject as Border;
        _originalThickness = _border.BorderThickness;
        _animationTarget = associatedObject;

        // A null brush is replaced by Transparent so that the colour animation has a
        // SolidColorBrush to act on.
        if(_border.BorderBrush == null)
        {
          _border.BorderBrush = Brushes.Transparent;
        }
        else
        {
          _originalBorderBrush = _border.BorderBrush.CloneCurrentValue();
          // The shared brush is replaced by a private solid brush so that animating the colour
          // does not affect other users of that brush. The original is kept for restoring on
          // detach. A non-solid brush is replaced by a transparent one.
          _border.BorderBrush = new SolidColorBrush(_border.BorderBrush is SolidColorBrush ? ((SolidColorBrush)_border.BorderBrush).Color : Colors.Transparent);
        }
      }
      else if(associatedObject is Control)
      {
        // Mirrors the Border branch, using Control's own BorderThickness and BorderBrush.
        _control = associatedObject as Control;
        _originalThickness = _control.BorderThickness;
        _animationTarget = associatedObject;

        if(_control.BorderBrush == null)
        {
          _control.BorderBrush = Brushes.Transparent;
        }
        else
        {
          _originalBorderBrush = _control.BorderBrush.CloneCurrentValue();
          _control.BorderBrush = new SolidColorBrush(_control.BorderBrush is SolidColorBrush ? ((SolidColorBrush)_control.BorderBrush).Color : Colors.Transparent);
        }
      }
      else
      {
        // For other element types, only a Border found inside is animated. Its original brush is
        // recorded only when it is not a solid brush, so detaching otherwise leaves that Border's
        // brush as it was changed.
        _border = UIHelper.FindChild<Border>(associatedObject);

        // When no Border is found, both fields stay null and the method returns below without
        // animating.
        if(_border != null)
        {
          _originalThickness = _border.BorderThickness;
          _animationTarget = _border;

          if(_border.BorderBrush == null)
          {
            _border.BorderBrush = Brushes.Transparent;
          }
          else if(!(_border.BorderBrush is SolidColorBrush))
          {
            _originalBorderBrush = _border.BorderBrush.CloneCurrentValue();
            _border.BorderBrush = new SolidColorBrush(Colors.Transparent);
          }
        }
      }

      // Reading HighlightingStoryboard here builds the storyboard from the fields set above.
      if(((_border == null) && (_control == null)) || (HighlightingStoryboard == null))
        return;

      // Passing true makes the storyboard controllable, which the Stop call in OnDetaching needs,
      // and makes the target the containing object for name lookups.
      HighlightingStoryboard.Begin(_animationTarget, true);
    }

    /// <summary>
    /// Stops the storyboard on the same target it was begun on, removes any remaining thickness
    /// animation, and puts back a copy of the saved brush.
    /// </summary>
    protected override void OnDetaching()
    {
      if(AssociatedObject != null)
      {
        AssociatedObject.Loaded -= this.AssociatedObject_Loaded;

        if(HighlightingStoryboard != null)
        {
          HighlightingStoryboard.Stop(_animationTarget);

          if(_border != null)
          {
            _border.BeginAnimation(Border.BorderThicknessProperty, null);
          }
          else if(_control != null)
          {
            _control.BeginAnimation(Control.BorderThicknessProperty, null);
          }
        }

        // When no brush was saved, the substitute brush installed by StartAnimation stays on the
        // element.
        if(_originalBorderBrush != null)
        {
          if(_border != null)
          {
            _border.BorderBrush = _originalBorderBrush.CloneCurrentValue();
          }
          else if(_control != null)
          {
            _control.BorderBrush = _originalBorderBrush.CloneCurrentValue();
          }
        }
      }

      base.OnDetaching();
    }
  }
}
