using System.Windows;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper;

    /// <summary>
    /// It is a composite control that provides two parts ToggleButtons and one DropDown
    /// function. One part of ToggleButton can be toggled as usual, but when
    /// another part of ToggleButton is pressed, the DropDown appears. This is
    /// suitable for some graphic tools to enable choose color or its size or
    /// anything further.
    /// </summary>
    public class ToggleSplitDropDownButton : SplitDropDownButton
    {
        /// <summary>
        /// The template's left part. It is null when the template lacks it or the part is not a
        /// ToggleButton.
        /// </summary>
        private ToggleButton _leftToggle;

        #region Functions

        /// <summary>
        /// ToggleSplitDropDown button overrides this to get control template
        /// object in time and use control templates like states.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // OnApplyTemplate can run again when the template changes. Detaching from the previous
            // part stops it from still raising Left events.
            if (_leftToggle != null)
            {
                _leftToggle.Checked -= LeftToggle_Checked;
                _leftToggle.Unchecked -= LeftToggle_Unchecked;
                _leftToggle.Indeterminate -= LeftToggle_Indeterminate;
            }
            // The base applies its own template parts before the left part is looked up.
            base.OnApplyTemplate();

            _leftToggle = GetTemplateChild(LeftButtonPartName) as ToggleButton;

            if (_leftToggle != null)
            {
                _leftToggle.Checked += LeftToggle_Checked;
                _leftToggle.Unchecked += LeftToggle_Unchecked;
                _leftToggle.Indeterminate += LeftToggle_Indeterminate;
            }
        }

        private void ClosePopupIfOpen()
        {
            // Does nothing when there is no popup or it is already closed.
            if (_popup?.IsOpen == true)
                _popup.IsOpen = false;
        }

        /// <summary>
        /// The left ToggleButton's Checked event handler that updated the logical
        /// value to depended properties.
        /// </summary>
        private void LeftToggle_Checked(object sender, RoutedEventArgs e)
        {
            if (_leftToggle != null)
            {
                // Copies the part's state into IsLeftChecked.
                IsLeftChecked = _leftToggle.IsChecked;

            }

            // Toggling the left part closes the drop-down so it does not stay open over the new
            // state.
            ClosePopupIfOpen();

            RaiseEvent(new RoutedEventArgs(LeftCheckedEvent));
            // Marks the part's own Checked as handled, so ancestors react to LeftChecked from this
            // control instead of the inner button's event.
            e.Handled = true;
        }

        /// <summary>
        /// The left ToggleButton's Unchecked event handler that updated the logical
        /// value to depended properties.
        /// </summary>
        private void LeftToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_leftToggle != null)
            {

                IsLeftChecked = _leftToggle.IsChecked;

            }


            ClosePopupIfOpen();

            RaiseEvent(new RoutedEventArgs(LeftUncheckedEvent));
            e.Handled = true;
        }

        /// <summary>
        /// The left ToggleButton's Indeterminate event handler that updated the logical
        /// value to depended properties.
        /// </summary>
        private void LeftToggle_Indeterminate(object sender, RoutedEventArgs e)
        {
            if (_leftToggle != null)
            {

                IsLeftChecked = _leftToggle.IsChecked;

            }

            ClosePopupIfOpen();

            RaiseEvent(new RoutedEventArgs(LeftIndeterminateEvent));
            e.Handled = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The dependency property to this <see cref="IsLeftChecked"/> property. But
        /// in this property, it is currently the left ToggleButton depends on it. 
        /// </summary>
        public static readonly DependencyProperty IsLeftCheckedProperty =
                    DependencyProperty.Register("IsLeftChecked", typeof(bool?), typeof(ToggleSplitDropDownButton), new PropertyMetadata(false));


        /// <summary>
        /// The left ToggleButton's CheckState value. This is dependency
        /// property.
        /// </summary>
        public bool? IsLeftChecked
        {
            // Nullable so the indeterminate state of the left part can be held. The default is
            // false.
            get { return (bool?)GetValue(IsLeftCheckedProperty); }
            set { SetValue(IsLeftCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsThreeStateProperty =
            DependencyProperty.Register(nameof(IsThreeState), typeof(bool), typeof(ToggleSplitDropDownButton),
                                        new PropertyMetadata(false));

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        /// <summary>
        /// The event that represents when the left ToggleButton is checked.
        /// </summary>
        public static readonly RoutedEvent LeftCheckedEvent =
            EventManager.RegisterRoutedEvent("LeftChecked", RoutingStrategy.Bubble,
                              typeof(RoutedEventHandler), typeof(ToggleSplitDropDownButton));
        /// <summary>
        /// The event that represents when the left ToggleButton is checked.
        /// </summary>
        public event RoutedEventHandler LeftChecked
        {
            add { AddHandler(LeftCheckedEvent, value); }
            remove { RemoveHandler(LeftCheckedEvent, value); }
        }

        /// <summary>
        /// The event that represents when the left ToggleButton is unchecked.
        /// </summary>
        public static readonly RoutedEvent LeftUncheckedEvent =
            EventManager.RegisterRoutedEvent("LeftUnchecked", RoutingStrategy.Bubble,
                              typeof(RoutedEventHandler), typeof(ToggleSplitDropDownButton));
        /// <summary>
        /// The event that represents when the left ToggleButton is unchecked.
        /// </summary>
        public event RoutedEventHandler LeftUnchecked
        {
            add { AddHandler(LeftUncheckedEvent, value); }
            remove { RemoveHandler(LeftUncheckedEvent, value); }
        }

        /// <summary>
        /// Raised only when the left part enters the indeterminate state.
        /// </summary>
        public static readonly RoutedEvent LeftIndeterminateEvent =
            EventManager.RegisterRoutedEvent("LeftIndeterminate", RoutingStrategy.Bubble,
                              typeof(RoutedEventHandler), typeof(ToggleSplitDropDownButton));
        public event RoutedEventHandler LeftIndeterminate
        {
            add { AddHandler(LeftIndeterminateEvent, value); }
            remove { RemoveHandler(LeftIndeterminateEvent, value); }
        }

        #endregion

        static ToggleSplitDropDownButton()
        {
            // Keys the default style to this type, so the theme's style for this control is used
            // instead of the base class's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSplitDropDownButton), new FrameworkPropertyMetadata(typeof(ToggleSplitDropDownButton)));
        }
    }
