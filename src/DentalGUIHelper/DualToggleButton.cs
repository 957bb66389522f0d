using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Defines a type of <see cref="DualButton"/> that supports two <see cref="ToggleButton"/> controls.
/// </summary>
/// <seealso cref="DualButton" />
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1010:Generic interface should also be implemented", Justification = "by design")]
public class DualToggleButton : DualButton
{
	#region Routed Events

	/// <summary>
	/// Identifies the <c>LeftChecked</c> routed event.
	/// </summary>
	public static readonly RoutedEvent LeftCheckedEvent =
		EventManager.RegisterRoutedEvent(nameof(LeftChecked), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Identifies the <c>RightChecked</c> routed event.
	/// </summary>
	public static readonly RoutedEvent RightCheckedEvent =
		EventManager.RegisterRoutedEvent(nameof(RightChecked), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Identifies the <c>LeftUnchecked</c> routed event.
	/// </summary>
	public static readonly RoutedEvent LeftUncheckedEvent =
		EventManager.RegisterRoutedEvent(nameof(LeftUnchecked), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Identifies the <c>RightUnchecked</c> routed event.
	/// </summary>
	public static readonly RoutedEvent RightUncheckedEvent =
		EventManager.RegisterRoutedEvent(nameof(RightUnchecked), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Identifies the <c>LeftIndeterminate</c> routed event.
	/// </summary>
	public static readonly RoutedEvent LeftIndeterminateEvent =
		EventManager.RegisterRoutedEvent(nameof(LeftIndeterminate), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Identifies the <c>RightIndeterminate</c> routed event.
	/// </summary>
	public static readonly RoutedEvent RightIndeterminateEvent =
		EventManager.RegisterRoutedEvent(nameof(RightIndeterminate), RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(DualToggleButton));

	/// <summary>
	/// Occurs when the <see cref="LeftIsChecked"/> property has become <see langword="true"/>,
	/// which can occur when a user clicks a <see cref="DualButton.LeftButton"/> that supports
	/// toggling or when the <see cref="LeftIsChecked"/> property is set to <see langword="true"/> in code.
	/// </summary>
	public event RoutedEventHandler LeftChecked
	{
		// LeftChecked bubbles, so a parent element can handle it without holding a reference to
		// this control.
		add => AddHandler(LeftCheckedEvent, value);
		remove => RemoveHandler(LeftCheckedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="RightIsChecked"/> property has become <see langword="true"/>,
	/// which can occur when a user clicks a <see cref="DualButton.RightButton"/> that supports
	/// toggling or when the <see cref="RightIsChecked"/> property is set to <see langword="true"/> in code.
	/// </summary>
	public event RoutedEventHandler RightChecked
	{
		add => AddHandler(RightCheckedEvent, value);
		remove => RemoveHandler(RightCheckedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="LeftIsChecked"/> property has become <see langword="false"/>,
	/// which can occur when a user clicks a toggled <see cref="DualButton.LeftButton"/> or when
	/// the <see cref="LeftIsChecked"/> property is set to <see langword="false"/> in code.
	/// </summary>
	public event RoutedEventHandler LeftUnchecked
	{
		add => AddHandler(LeftUncheckedEvent, value);
		remove => RemoveHandler(LeftUncheckedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="RightIsChecked"/> property has become <see langword="false"/>,
	/// which can occur when a user clicks a toggled <see cref="DualButton.RightButton"/> or when
	/// the <see cref="RightIsChecked"/> property is set to <see langword="false"/> in code.
	/// </summary>
	public event RoutedEventHandler RightUnchecked
	{
		add => AddHandler(RightUncheckedEvent, value);
		remove => RemoveHandler(RightUncheckedEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="LeftIsChecked"/> property has become <see langword="null"/>,
	/// which can occur when a user clicks a toggled <see cref="DualButton.LeftButton"/> or when
	/// the <see cref="LeftIsChecked"/> property is set to <see langword="null"/> in code.
	/// </summary>
	public event RoutedEventHandler LeftIndeterminate
	{
		add => AddHandler(LeftIndeterminateEvent, value);
		remove => RemoveHandler(LeftIndeterminateEvent, value);
	}

	/// <summary>
	/// Occurs when the <see cref="RightIsChecked"/> property has become <see langword="null"/>,
	/// which can occur when a user clicks a toggled <see cref="DualButton.RightButton"/> or when
	/// the <see cref="RightIsChecked"/> property is set to <see langword="null"/> in code.
	/// </summary>
	public event RoutedEventHandler RightIndeterminate
	{
		add => AddHandler(RightIndeterminateEvent, value);
		remove => RemoveHandler(RightIndeterminateEvent, value);
	}

	#endregion

	#region DependencyProperty LeftIsChecked

	/// <summary>
	/// Identifies the <c>LeftIsChecked</c> dependency property.
	/// </summary>
	public static readonly DependencyProperty LeftIsCheckedProperty =
		DependencyProperty.Register(
			nameof(LeftIsChecked), typeof(bool?), typeof(DualToggleButton),
			new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.
					BindsTwoWayByDefault,
				LeftIsCheckedChanged));

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="LeftButton"/> is checked.
	/// This is a dependency property.
	/// </summary>
	/// <returns>
	/// <see langword="true"/> if the <see cref="DualButton.LeftButton"/> is checked; <see langword="false"/>
	/// if the <see cref="DualButton.LeftButton"/> is unchecked; <see langword="null"/> if the <see cref="DualButton.LeftButton"/> is indeterminate;
	/// otherwise, <see langword="null"/>. The default is <see langword="false"/>.
	/// </returns>
	/// <remarks>
	/// If <see cref="DualButton.LeftButton"/> does not support a true, false and null state, <see cref="LeftIsChecked"/> can only be <see langword="true"/>, <see langword="false"/>.
	/// </remarks>
	/// <seealso cref="LeftIsCheckedProperty"/>
	public bool? LeftIsChecked
	{
		get => (bool?)GetValue(LeftIsCheckedProperty);
		set => SetValue(LeftIsCheckedProperty, value);
	}

	/// <summary>
	/// Pushes the new value into the templated left ToggleButton. Setting IsChecked there raises
	/// its Checked, Unchecked or Indeterminate event, which reaches RaiseLeftChecked or its
	/// siblings. The routed Left events therefore fire for changes made in code as well as for
	/// clicks.
	/// </summary>
	private static void LeftIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not DualToggleButton dtb)
		{
			return;
		}

		var newValue = (bool?)e.NewValue;
		// Before the template is applied, or when the part is not a ToggleButton, the value is
		// only stored and no Left event is raised. The inequality check ends the round trip: the
		// ToggleButton handler writes back into LeftIsChecked, and that second write is skipped
		// once both sides agree.
		if (dtb.LeftButton is ToggleButton leftButton && leftButton.IsChecked != newValue)
		{
			leftButton.IsChecked = newValue;
		}
	}

	#endregion

	#region DependencyProperty RightIsChecked

	/// <summary>
	/// Identifies the <c>RightIsChecked</c> dependency property.
	/// </summary>
	public static readonly DependencyProperty RightIsCheckedProperty =
		DependencyProperty.Register(
			nameof(RightIsChecked), typeof(bool?), typeof(DualToggleButton),
			new FrameworkPropertyMetadata(false,
				FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.
					BindsTwoWayByDefault,
				RightIsCheckedChanged));

	/// <summary>
	/// Gets or sets a value indicating whether the <see cref="RightButton"/> is checked.
	/// This is a dependency property.
	/// </summary>
	/// <returns>
	/// <see langword="true"/> if the <see cref="RightButton"/> is checked; <see langword="false"/>
	/// if the <see cref="RightButton"/> is unchecked; <see langword="null"/> if the <see cref="RightButton"/> is indeterminate;
	/// otherwise, <see langword="null"/>. The default is <see langword="false"/>.
	/// </returns>
	/// <remarks>
	/// If <see cref="RightButton"/> does not support a true, false and null state, <see cref="RightIsChecked"/> can only be <see langword="true"/>, <see langword="false"/>.
	/// </remarks>
	/// <seealso cref="RightIsCheckedProperty"/>
	public bool? RightIsChecked
	{
		get => (bool?)GetValue(RightIsCheckedProperty);
		set => SetValue(RightIsCheckedProperty, value);
	}

	/// <summary>
	/// Mirrors LeftIsCheckedChanged for the right part.
	/// </summary>
	private static void RightIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not DualToggleButton dtb)
		{
			return;
		}

		var newValue = (bool?)e.NewValue;
		// While RightButton is not a ToggleButton, the value is only stored. The inequality check
		// ends the write-back loop with the RaiseRight handlers.
		if (dtb.RightButton is ToggleButton rightButton && rightButton.IsChecked != newValue)
		{
			rightButton.IsChecked = newValue;
		}
	}

	#endregion

	#region IsThreeState properties

	/// <summary>
	/// Identifies the <c>LeftIsThreeState</c> dependency property.
	/// </summary>
	public static readonly DependencyProperty LeftIsThreeStateProperty =
		DependencyProperty.Register("LeftIsThreeState", typeof(bool), typeof(DualToggleButton),
			new FrameworkPropertyMetadata(false));

	/// <summary>
	/// Identifies the <c>RightIsThreeState</c> dependency property.
	/// </summary>
	public static readonly DependencyProperty RightIsThreeStateProperty =
		DependencyProperty.Register("RightIsThreeState", typeof(bool), typeof(DualToggleButton),
			new FrameworkPropertyMetadata(false));

	/// <summary>
	/// Gets or sets a value indicating whether <see cref="LeftButton"/> can toggle between 3-states.
	/// </summary>
	/// <returns>
	/// <see langword="true"/> if <see cref="LeftButton"/> can toggle between three states; otherwise, <see langword="false"/>. The default is <see langword="false"/>.
	/// </returns>
	public bool LeftIsThreeState
	{
		get => (bool)GetValue(LeftIsThreeStateProperty);
		set => SetValue(LeftIsThreeStateProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether <see cref="RightButton"/> can toggle between 3-states.
	/// </summary>
	/// <returns>
	/// <see langword="true"/> if <see cref="RightButton"/> can toggle between three states; otherwise, <see langword="false"/>. The default is <see langword="false"/>.
	/// </returns>
	public bool RightIsThreeState
	{
		get => (bool)GetValue(RightIsThreeStateProperty);
		set => SetValue(RightIsThreeStateProperty, value);
	}

	#endregion

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		if (LeftButton is ToggleButton leftToggleButton)
		{
			// OneWayToSource makes LeftIsThreeState the driver. Its value is written into the
			// button's IsThreeState, and changes made directly on the button do not flow back.
			// SetBinding replaces any local value already set on LeftIsThreeState, so that value
			// is read first and set again through the binding.
			var leftThreeState = LeftIsThreeState;
			var bindingL = new Binding(nameof(ToggleButton.IsThreeState))
			{
				Source = leftToggleButton,
				Mode = BindingMode.OneWayToSource
			};

			SetBinding(LeftIsThreeStateProperty, bindingL);
			SetCurrentValue(LeftIsThreeStateProperty, leftThreeState);
			leftToggleButton.IsChecked = LeftIsChecked;
			// Removing before adding keeps a single subscription when the template is applied
			// again and the same ToggleButton instance comes back.
			leftToggleButton.Checked -= RaiseLeftChecked;
			leftToggleButton.Checked += RaiseLeftChecked;
			leftToggleButton.Unchecked -= RaiseLeftUnchecked;
			leftToggleButton.Unchecked += RaiseLeftUnchecked;
			leftToggleButton.Indeterminate -= RaiseLeftIndeterminate;
			leftToggleButton.Indeterminate += RaiseLeftIndeterminate;
		}

		if (RightButton is ToggleButton rightToggleButton)
		{
			var rightThreeState = RightIsThreeState;
			var bindingR = new Binding(nameof(ToggleButton.IsThreeState))
			{
				Source = rightToggleButton,
				Mode = BindingMode.OneWayToSource
			};
			// Same binding direction as the left part: RightIsThreeState feeds the button's
			// IsThreeState.
			SetBinding(RightIsThreeStateProperty, bindingR);
			SetCurrentValue(RightIsThreeStateProperty, rightThreeState);
			rightToggleButton.IsChecked = RightIsChecked;
			// Removing before adding prevents duplicate handlers on a reapplied template.
			rightToggleButton.Checked -= RaiseRightChecked;
			rightToggleButton.Checked += RaiseRightChecked;
			rightToggleButton.Unchecked -= RaiseRightUnchecked;
			rightToggleButton.Unchecked += RaiseRightUnchecked;
			rightToggleButton.Indeterminate -= RaiseRightIndeterminate;
			rightToggleButton.Indeterminate += RaiseRightIndeterminate;
		}
	}

	/// <summary>
	/// LeftChecked is raised before LeftIsChecked is updated. On a user click, LeftChecked handlers
	/// still read the previous LeftIsChecked; when the change came from code, the property already
	/// holds true. The write-back keeps bindings on LeftIsChecked in step with clicks. The
	/// resulting LeftIsCheckedChanged call finds the button already matching and does nothing.
	/// </summary>
	private void RaiseLeftChecked(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(LeftCheckedEvent));
		if (LeftButton is ToggleButton && LeftIsChecked != true)
		{
			LeftIsChecked = true;
		}
	}

	/// <summary>
	/// Same order as RaiseLeftChecked: the routed event first, then the write-back to
	/// RightIsChecked.
	/// </summary>
	private void RaiseRightChecked(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(RightCheckedEvent));
		if (RightButton is ToggleButton && RightIsChecked != true)
		{
			RightIsChecked = true;
		}
	}

	/// <summary>
	/// Routed event first, then LeftIsChecked is set to false only if it differs, so no redundant
	/// write occurs.
	/// </summary>
	private void RaiseLeftUnchecked(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(LeftUncheckedEvent));
		if (LeftButton is ToggleButton && LeftIsChecked != false)
		{
			LeftIsChecked = false;
		}
	}
	/// <summary>
	/// Routed event first, then RightIsChecked is set to false only if it differs.
	/// </summary>
	private void RaiseRightUnchecked(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(RightUncheckedEvent));
		if (RightButton is ToggleButton && RightIsChecked != false)
		{
			RightIsChecked = false;
		}
	}

	/// <summary>
	/// A click reaches this only when the button is three-state; a null set in code reaches it
	/// regardless. LeftIsChecked then becomes null.
	/// </summary>
	private void RaiseLeftIndeterminate(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(LeftIndeterminateEvent));
		if (LeftButton is ToggleButton && LeftIsChecked != null)
		{
			LeftIsChecked = null;
		}
	}
	/// <summary>
	/// Same as RaiseLeftIndeterminate for the right part.
	/// </summary>
	private void RaiseRightIndeterminate(object sender, RoutedEventArgs e)
	{
		RaiseEvent(new RoutedEventArgs(RightIndeterminateEvent));
		if (RightButton is ToggleButton && RightIsChecked != null)
		{
			RightIsChecked = null;
		}
	}
}
