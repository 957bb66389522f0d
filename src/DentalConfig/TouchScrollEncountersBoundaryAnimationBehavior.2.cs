/*
 * Provides an attached bool property that, when true on an ItemsControl, marks its
 * ManipulationBoundaryFeedback events as handled. This stops WPF's default feedback when touch
 * scrolling reaches the end of the content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalConfig
{
    // https://stackoverflow.com/questions/14608853/disable-boundary-feedback-for-itscontrol
    public static class TouchScrollEncountersBoundaryAnimationBehavior
    {
        /// <summary>
        /// Defaults to false. The change callback does the wiring, so setting it on anything other
        /// than an ItemsControl has no effect.
        /// </summary>
        public static readonly DependencyProperty SuppressEncountersBoundaryAnimationProperty =
            DependencyProperty.RegisterAttached("SuppressEncountersBoundaryAnimation", typeof(bool),
            typeof(TouchScrollEncountersBoundaryAnimationBehavior),
            new UIPropertyMetadata(false, OnSuppressEncountersBoundaryAnimation));

        public static bool GetSuppressEncountersBoundaryAnimation(DependencyObject obj)
        {
            return (bool)obj.GetValue(SuppressEncountersBoundaryAnimationProperty);
        }

        public static void SetSuppressEncountersBoundaryAnimation(DependencyObject obj, bool value)
        {
            obj.SetValue(SuppressEncountersBoundaryAnimationProperty, value);
        }

        private static void OnSuppressEncountersBoundaryAnimation(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ItemsControl d)
            {
                if ((bool)e.NewValue)
                {
                    // Removing the handler first means it is never attached twice.
                    d.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
                    d.ManipulationBoundaryFeedback += MyManipulationBoundaryFeedbackHandler;
                }
                else
                {
                    d.ManipulationBoundaryFeedback -= MyManipulationBoundaryFeedbackHandler;
                }
            }
        }

        private static void MyManipulationBoundaryFeedbackHandler(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled is what suppresses the boundary feedback; nothing else in
            // the event is used.
            e.Handled = true;
        }
    }
}
