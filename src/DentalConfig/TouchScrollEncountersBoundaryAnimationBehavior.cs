/*
 * An attached bool that suppresses WPF's touch boundary feedback, the movement of the window when
 * a pan reaches the end of the scroll range. When it is true on an ItemsControl, every
 * ManipulationBoundaryFeedback event is marked handled. Setting it back to false removes the
 * handler, and elements that are not ItemsControls are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalConfig
{
	public static class TouchScrollEncountersBoundaryAnimationBehavior
	{
		public static readonly DependencyProperty SuppressEncountersBoundaryAnimationProperty =
			DependencyProperty.RegisterAttached(
				"SuppressEncountersBoundaryAnimation",
				typeof (bool),
				typeof (TouchScrollEncountersBoundaryAnimationBehavior),
				new UIPropertyMetadata(false, OnSuppressEncountersBoundaryAnimation));

		public static bool GetSuppressEncountersBoundaryAnimation (DependencyObject obj)
		{
			return (bool)obj.GetValue(SuppressEncountersBoundaryAnimationProperty);
		}

		public static void SetSuppressEncountersBoundaryAnimation (DependencyObject obj, bool value)
		{
			obj.SetValue(SuppressEncountersBoundaryAnimationProperty, value);
		}

		private static void OnSuppressEncountersBoundaryAnimation (object sender, DependencyPropertyChangedEventArgs e)
		{
			var itemsControl = sender as ItemsControl;
			if (itemsControl != null)
			{
				if ((bool)e.NewValue)
				{
					// Removing the handler before adding it keeps at most one subscription of this
					// handler on the control.
					itemsControl.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
					itemsControl.ManipulationBoundaryFeedback += MyManipulationBoundaryFeedbackHandler;
				}
				else
				{
					itemsControl.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
				}
			}
		}

		private static void MyManipulationBoundaryFeedbackHandler (object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			// Marking the event handled keeps the boundary feedback from being applied further up,
			// so the window does not move.
			e.Handled = true;
		}
	}
}
