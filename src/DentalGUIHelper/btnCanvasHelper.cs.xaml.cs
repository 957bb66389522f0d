/*
 * Adds two attached properties for elements placed directly in a Canvas. PositionAndSizeTarget
 * makes an element follow another one: a LayoutUpdated handler on the target copies its position
 * within the canvas into Canvas.Left and Top, and bindings copy its ActualWidth, ActualHeight and
 * IsVisible. The handler is kept in a private attached property so it can be unsubscribed later.
 * HideOffScreen works with that stored handler: setting it to true unsubscribes the handler and
 * moves the element far down, and setting it back to false clears Top, resubscribes the handler
 * and runs it once.
 */
using DentalConfig.TypeExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalGUIHelper
{
	public class CanvasHelper
	{
#region PositionAndSizeTarget
		// Stores the event handler for clean removal
		static readonly DependencyProperty PositionAndSizeTargetEventHandlerProperty =
			DependencyProperty.RegisterAttached("PositionAndSizeTargetEventHandler",
				typeof(EventHandler), typeof(CanvasHelper), new PropertyMetadata());

		static EventHandler? GetPositionAndSizeTargetEventHandler(DependencyObject obj)
		{
			return (EventHandler?)obj.GetValue(PositionAndSizeTargetEventHandlerProperty);
		}

		static void SetPositionAndSizeTargetEventHandler(DependencyObject obj, EventHandler? value)
		{
			obj.SetValue(PositionAndSizeTargetEventHandlerProperty, value);
		}

		public static readonly DependencyProperty PositionAndSizeTargetProperty =
			DependencyProperty.RegisterAttached("PositionAndSizeTarget",
					typeof(FrameworkElement), typeof(CanvasHelper),
					new PropertyMetadata
					{
						PropertyChangedCallback = (obj, changeEvent) =>
						{
							// The element must already be a child of a Canvas when the value
							// changes; otherwise the change is stored but nothing is hooked up.
							var target = obj as FrameworkElement;
							if (target == null)
								return;

							if (target.Parent == null || !(target.Parent is Canvas canvas))
								return;

							// The stored handler was subscribed on the previous target, so it is
							// removed from OldValue.
							var prevSubscriptionFired = GetPositionAndSizeTargetEventHandler(target);
							if (prevSubscriptionFired != null)
							{
								var oldTarget = changeEvent.OldValue as FrameworkElement;
								if (oldTarget != null)
								{
									oldTarget.LayoutUpdated -= prevSubscriptionFired;
								}
							}

							var newTarget = changeEvent.NewValue as FrameworkElement;
							if (newTarget != null)
							{
								// The handler maps the target's (0,0) into canvas coordinates; for
								// example, a target drawn at 120,40 in the canvas gives Left 120
								// and Top 40. LayoutUpdated fires after any layout pass, so this
								// runs often.
								var handler = new EventHandler((o, e) =>
								{
									var positionInCanvas = newTarget.TranslatePoint(new Point(), canvas);
									Canvas.SetLeft(target, positionInCanvas.X);
									Canvas.SetTop(target, positionInCanvas.Y);
								});

								// While the element is hidden the handler is not subscribed, so
								// Top stays off screen; it is still stored, so clearing
								// HideOffScreen can subscribe it.
								if (!GetHideOffScreen(target))
								{
									newTarget.LayoutUpdated -= handler; // just in case
									newTarget.LayoutUpdated += handler;
								}

								var ActualWidth_Binding = new Binding("ActualWidth") { Source = newTarget };
								target.SetBinding(FrameworkElement.WidthProperty, ActualWidth_Binding);

								var ActualHeight_Binding = new Binding("ActualHeight") { Source = newTarget };
								target.SetBinding(FrameworkElement.HeightProperty, ActualHeight_Binding);

								// The converter turns false into Collapsed, so the element
								// disappears together with its target.
								var IsVisible_Binding = new Binding("IsVisible") { Source = newTarget, Converter = BoolToVis };
								target.SetBinding(FrameworkElement.VisibilityProperty, IsVisible_Binding);


								SetPositionAndSizeTargetEventHandler(target, handler);
							}
							else
							{
								// With no new target, clearing the bindings returns Width, Height
								// and Visibility to their default or local values.
								SetPositionAndSizeTargetEventHandler(target, null);
								BindingOperations.ClearBinding(target, FrameworkElement.WidthProperty);
								BindingOperations.ClearBinding(target, FrameworkElement.HeightProperty);
								BindingOperations.ClearBinding(target, FrameworkElement.VisibilityProperty);
							}
						},
					}
		);

		public static FrameworkElement? GetPositionAndSizeTarget(DependencyObject obj)
		{
			return (FrameworkElement?)obj.GetValue(PositionAndSizeTargetProperty);
		}

		public static void SetPositionAndSizeTarget(DependencyObject obj, FrameworkElement value)
		{
			obj.SetValue(PositionAndSizeTargetProperty, value);
		}
		/// <summary>
		/// A single converter instance is shared by every IsVisible binding made here.
		/// </summary>
		private static BooleanToVisibilityConverter BoolToVis = new BooleanToVisibilityConverter(); // for visibility checks

#endregion

#region HideOffScreen
		public static readonly DependencyProperty HideOffScreenProperty =
			DependencyProperty.RegisterAttached("HideOffScreen",
				typeof(bool), typeof(CanvasHelper),
				new PropertyMetadata()
				{
						DefaultValue = false,
						PropertyChangedCallback = (obj, changeEvent) =>
						{
							var target = obj as FrameworkElement;
							if (target == null)
								return;

							if (target.Parent == null || !(target.Parent is Canvas))
								return;

							bool newVal = (bool)changeEvent.NewValue;
							bool oldVal = (bool)changeEvent.OldValue;

							// Nothing is done when the value has not actually changed.
							if (oldVal == newVal)
								return;


							//get positioning behaviors that shouldn't be triggered while we are manually setting top
							var otherDependencyPropertyTarget = GetPositionAndSizeTarget(target);
							// This is null when PositionAndSizeTarget never had a target; hiding
							// then only moves Top.
							var prevSubscriptionFired = GetPositionAndSizeTargetEventHandler(target);

							if (newVal)
							{
								//moving to storage, we should stop updating other positioning behaviors
								if (otherDependencyPropertyTarget != null && prevSubscriptionFired != null)
									otherDependencyPropertyTarget.LayoutUpdated -= prevSubscriptionFired;

								//i know this is really hacky but it's a hack anyway, moving storage only for now
								double m_FinalHeight = 0;
								// Adds up the device heights of all screens to get a distance that
								// lies past every one of them.
								foreach (var screen in DentalConfig.Utils.WPFScreen.AllScreens)
								{
									m_FinalHeight += screen.DeviceBounds.Height;
								}

								// Example: two screens 1080 high add up to 2160, and multiplying
								// by four puts Top at 8640.
								Canvas.SetTop(target, m_FinalHeight * 4);
							}
							else
							{
								// Clearing Top leaves it unset until the handler, run just below,
								// sets it again from the target.
								target.ClearValue(Canvas.TopProperty);

								//add cleanup for all positioning behaviors
								if (otherDependencyPropertyTarget != null && prevSubscriptionFired != null)
								{
									//stop to double up subscription
									otherDependencyPropertyTarget.LayoutUpdated -= prevSubscriptionFired;
									otherDependencyPropertyTarget.LayoutUpdated += prevSubscriptionFired;

									//make the subscription fire the first time so our object updates
									prevSubscriptionFired.Invoke(null, null);
								}
							}
						},
					}
				);

		/// <summary>
		/// The PositionAndSizeTarget callback reads this to decide whether to subscribe its handler
		/// right away.
		/// </summary>
		public static bool GetHideOffScreen(DependencyObject obj)
		{
			return (bool)obj.GetValue(HideOffScreenProperty);
		}

		public static void SetHideOffScreen(DependencyObject obj, bool value)
		{
			obj.SetValue(HideOffScreenProperty, value);
		}
#endregion
	}
}
