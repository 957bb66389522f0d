/*
 * Turns the left and right parts of a DualButton into a pair of linked toggles, when the template
 * supplies ToggleButtons for them. OnApplyTemplate wires each ToggleButton in: its Checked,
 * Unchecked and Indeterminate events are re-raised as this control's own bubbling routed events,
 * and its IsThreeState is fed from LeftIsThreeState or RightIsThreeState. Each side's IsChecked
 * and LeftIsChecked or RightIsChecked are copied both ways. Each copy first checks whether the
 * value already matches, which stops the two directions from calling each other without end. If a
 * side's part is not a ToggleButton, its properties only store values and none of its events fire.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class DualToggleButton : DualButton
    {
        #region Constructors

        #endregion Constructors
        #region Routed Events

        /// <summary>
        /// Registered with RoutingStrategy.Bubble, so handlers on any ancestor element can catch
        /// these events by name, not only handlers on this control.
        /// </summary>
        public static readonly RoutedEvent LeftCheckedEvent = EventManager.RegisterRoutedEvent(
            "LeftChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        public static readonly RoutedEvent RightCheckedEvent = EventManager.RegisterRoutedEvent(
            "RightChecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        public static readonly RoutedEvent LeftUncheckedEvent = EventManager.RegisterRoutedEvent(
            "LeftUnchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        public static readonly RoutedEvent RightUncheckedEvent = EventManager.RegisterRoutedEvent(
            "RightUnchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        public static readonly RoutedEvent LeftIndeterminateEvent = EventManager.RegisterRoutedEvent(
            "LeftIndeterminate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        public static readonly RoutedEvent RightIndeterminateEvent = EventManager.RegisterRoutedEvent(
            "RightIndeterminate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DualToggleButton));

        // Provide CLR accessors for the event 
        public event RoutedEventHandler LeftChecked
        {
            // The CLR event only forwards to the routed-event handler store, so subscribing in
            // XAML or C# is the same as calling AddHandler with LeftCheckedEvent.
            add => AddHandler(LeftCheckedEvent, value);
            remove => RemoveHandler(LeftCheckedEvent, value);
        }

        public event RoutedEventHandler RightChecked
        {
            add => AddHandler(RightCheckedEvent, value);
            remove => RemoveHandler(RightCheckedEvent, value);
        }

        public event RoutedEventHandler LeftUnchecked
        {
            add => AddHandler(LeftUncheckedEvent, value);
            remove => RemoveHandler(LeftUncheckedEvent, value);
        }

        public event RoutedEventHandler RightUnchecked
        {
            add => AddHandler(RightUncheckedEvent, value);
            remove => RemoveHandler(RightUncheckedEvent, value);
        }

        public event RoutedEventHandler LeftIndeterminate
        {
            add => AddHandler(LeftIndeterminateEvent, value);
            remove => RemoveHandler(LeftIndeterminateEvent, value);
        }

        public event RoutedEventHandler RightIndeterminate
        {
            add => AddHandler(RightIndeterminateEvent, value);
            remove => RemoveHandler(RightIndeterminateEvent, value);
        }

        // This method raises the LeftChecked event 
        private void RaiseLeftChecked(object sender, RoutedEventArgs e)
        {
            // The routed event is raised before LeftIsChecked is updated. When the user clicks the
            // button, a LeftChecked handler can therefore still read the old value. For example,
            // LeftIsChecked is false, the handler runs and reads false, and only afterwards does
            // it become true.
            RaiseEvent(new RoutedEventArgs(LeftCheckedEvent));

            // Guards against a loop. Setting LeftIsChecked runs LeftIsCheckedChanged, which checks
            // the button's IsChecked. That is already true here, so the change stops there.
            if (LeftButton is ToggleButton && LeftIsChecked != true)
                LeftIsChecked = true;
        }

        // This method raises the RightChecked event 
        private void RaiseRightChecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RightCheckedEvent));

            if (RightButton is ToggleButton && RightIsChecked != true)
                RightIsChecked = true;
        }

        // This method raises the LeftUnchecked event 
        private void RaiseLeftUnchecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LeftUncheckedEvent));

            // Same loop guard as the checked case, with the value false.
            if (LeftButton is ToggleButton && LeftIsChecked != false)
                LeftIsChecked = false;
        }

        // This method raises the RightUnchecked event 
        private void RaiseRightUnchecked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RightUncheckedEvent));

            if (RightButton is ToggleButton && RightIsChecked != false)
                RightIsChecked = false;
        }

        // This method raises the LeftIndeterminate event 
        private void RaiseLeftIndeterminate(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(LeftIndeterminateEvent));

            // Null is the indeterminate value of a three-state toggle. It is copied like true or
            // false.
            if (LeftButton is ToggleButton && LeftIsChecked != null)
                LeftIsChecked = null;
        }

        // This method raises the RightIndeterminate event 
        private void RaiseRightIndeterminate(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(RightIndeterminateEvent));

            if (RightButton is ToggleButton && RightIsChecked != null)
                RightIsChecked = null;
        }
        #endregion


        #region IsChecked (Dependency Property)
        /// <summary>
        /// IsChecked Dependency Property
        /// </summary>
        public static readonly DependencyProperty LeftIsCheckedProperty =
            DependencyProperty.Register(nameof(LeftIsChecked), typeof(bool?), typeof(DualToggleButton),
                new FrameworkPropertyMetadata((bool?)false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, LeftIsCheckedChanged));


        /// <summary>
        /// The value defaults to false. With BindsTwoWayByDefault, a binding that sets no Mode
        /// writes button clicks back to the bound source.
        /// </summary>
        public bool? LeftIsChecked
        {
            get => (bool?)GetValue(LeftIsCheckedProperty);
            set => SetValue(LeftIsCheckedProperty, value);
        }

        private static void LeftIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only instances of this class register the callback, so the guard just gives a typed
            // reference.
            if (d is not DualToggleButton tb) return;

            bool? newValue = (bool?)e.NewValue;

            // This is the property-to-button direction. Changing the button's IsChecked makes it
            // raise Checked, Unchecked or Indeterminate, which comes back through RaiseLeftChecked
            // and its siblings. Those then find LeftIsChecked already equal and stop.
            if (tb.LeftButton is ToggleButton tbLeft && tbLeft.IsChecked != newValue)
                tbLeft.IsChecked = newValue;
        }
        #endregion

        #region IsChecked (Dependency Property)
        /// <summary>
        /// IsChecked Dependency Property
        /// </summary>
        public static readonly DependencyProperty RightIsCheckedProperty =
            DependencyProperty.Register(nameof(RightIsChecked), typeof(bool?), typeof(DualToggleButton),
                new FrameworkPropertyMetadata((bool?)false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, RightIsCheckedChanged));


        public bool? RightIsChecked
        {
            get => (bool?)GetValue(RightIsCheckedProperty);
            set => SetValue(RightIsCheckedProperty, value);
        }

        private static void RightIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DualToggleButton tb) return;

            bool? newValue = (bool?)e.NewValue;

            // If no ToggleButton is in place yet, the value is not lost. OnApplyTemplate pushes it
            // to the button later.
            if (tb.RightButton is ToggleButton tbRight && tbRight.IsChecked != newValue)
                tbRight.IsChecked = newValue;
        }
        #endregion
        #region IsThreeState (Dependency Property)
        /// <summary>
        /// IsThreeState Dependency Property
        /// </summary>
        public static readonly DependencyProperty LeftIsThreeStateProperty =
            DependencyProperty.Register(nameof(LeftIsThreeState), typeof(bool), typeof(DualToggleButton),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// There is no changed callback. The value reaches the button only through the binding set
        /// in OnApplyTemplate, so changes made before the template is applied take effect only
        /// then.
        /// </summary>
        public bool LeftIsThreeState
        {
            get => (bool)GetValue(LeftIsThreeStateProperty);
            set => SetValue(LeftIsThreeStateProperty, value);
        }
        #endregion

        #region IsThreeState (Dependency Property)
        /// <summary>
        /// IsThreeState Dependency Property
        /// </summary>
        public static readonly DependencyProperty RightIsThreeStateProperty =
            DependencyProperty.Register(nameof(RightIsThreeState), typeof(bool), typeof(DualToggleButton),
                new FrameworkPropertyMetadata(false));

        public bool RightIsThreeState
        {
            get => (bool)GetValue(RightIsThreeStateProperty);
            set => SetValue(RightIsThreeStateProperty, value);
        }
        #endregion

        #region Base Class Overrides
        /// <summary>
        /// Runs each time a template is applied. The two sides are set up on their own, so a
        /// template may make just one side a toggle.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (LeftButton is ToggleButton l)
            {
                // OneWayToSource makes LeftIsThreeState the binding target and the button's
                // IsThreeState the source. Values flow only from this control to the button, and
                // changes made on the button are not read back.
                Binding b = new()
                {
                    Source = l,
                    Mode = BindingMode.OneWayToSource,
                    Path = new PropertyPath("IsThreeState")
                };

                // Replaces any binding already on LeftIsThreeState, so a user of the control can
                // only set it, not bind it; a value set earlier is carried over.
                bool leftThreeState = LeftIsThreeState;
                SetBinding(LeftIsThreeStateProperty, b);
                LeftIsThreeState = leftThreeState;
                // Pushes the control's checked state into the new button, so a value set before
                // the template was applied wins over the button's own default.
                if (l.IsChecked != LeftIsChecked)
                    l.IsChecked = LeftIsChecked;

                // This registers the event handler with the button 
                l.Checked -= RaiseLeftChecked;
                // Each handler is removed before it is added. If the same button instance comes
                // back after a second template application, it ends up with one subscription
                // instead of two, and so raises each routed event once.
                l.Checked += RaiseLeftChecked;
                l.Unchecked -= RaiseLeftUnchecked;
                l.Unchecked += RaiseLeftUnchecked;
                l.Indeterminate -= RaiseLeftIndeterminate;
                l.Indeterminate += RaiseLeftIndeterminate;
            }
            // Same wiring as the left side: the three-state binding, the initial checked-state
            // copy and the event forwarding.
            if (RightButton is ToggleButton r)
            {
                Binding b = new()
                {
                    Source = r,
                    Mode = BindingMode.OneWayToSource,
                    Path = new PropertyPath("IsThreeState")
                };

                bool rightThreeState = RightIsThreeState;
                SetBinding(RightIsThreeStateProperty, b);
                RightIsThreeState = rightThreeState;
                // As on the left, RightIsChecked is the value that wins when the button's state
                // differs.
                if (r.IsChecked != RightIsChecked)
                    r.IsChecked = RightIsChecked;

                // This registers the event handler with the button 
                r.Checked -= RaiseRightChecked;
                // The remove-then-add pattern keeps a single subscription per event if the
                // template is applied again with the same button.
                r.Checked += RaiseRightChecked;
                r.Unchecked -= RaiseRightUnchecked;
                r.Unchecked += RaiseRightUnchecked;
                r.Indeterminate -= RaiseRightIndeterminate;
                r.Indeterminate += RaiseRightIndeterminate;
            }
        }

        #endregion Base Class Overrides
    }
}
