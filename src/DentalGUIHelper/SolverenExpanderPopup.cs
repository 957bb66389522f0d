/*
 * A templated control that pairs an Expander toggle with a SolverenPopup and keeps the two in
 * step. OnApplyTemplate looks up the close button, expander and popup template parts and wires
 * their events. Expanding the Expander opens the popup and raises Expanded. Collapsing it, or
 * releasing the mouse over the close button, closes the popup, raises Collapsed and resets the
 * Expander, and any close of the popup collapses the Expander. StaysOpen decides whether the
 * Expander stays clickable while the popup is open, PopupPlacementOffset is forwarded to the
 * popup, and PopupContent is both the XAML content and a logical child.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace DentalGUIHelper
{
    /// <summary>
    /// Child content written inside this control in XAML is assigned to PopupContent.
    /// </summary>
    [ContentProperty("PopupContent")]
    public class SolverenExpanderPopup : Control
    {
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SolverenExpanderPopup));
        /// <summary>
        /// Raised by RaiseExpanded after the popup is opened; bubbles so ancestors can handle it.
        /// </summary>
        public static readonly RoutedEvent ExpandedEvent = EventManager.RegisterRoutedEvent("Expanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SolverenExpanderPopup));
        /// <summary>
        /// Raised by RaiseCollapsed, which runs both on Expander.Collapsed and on mouse-up over the
        /// close button.
        /// </summary>
        public static readonly RoutedEvent CollapsedEvent = EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SolverenExpanderPopup));

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }
        public event RoutedEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }
        public event RoutedEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        /// <summary>
        /// Callers can only read this; OnApplyTemplate binds it to the close button's IsPressed, so
        /// it follows the press without any handler code.
        /// </summary>
        public static readonly DependencyProperty CloseIsPressedProperty = DependencyProperty.Register("CloseIsPressed", typeof(bool), typeof(SolverenExpanderPopup), new PropertyMetadata(false));
        public bool CloseIsPressed
        {
            get { return (bool)GetValue(CloseIsPressedProperty); }
            protected set { SetValue(CloseIsPressedProperty, value); }
        }

        /// <summary>
        /// OnStaysOpenChanged reads this value, not the Expander's own IsExpanded, to decide
        /// whether the Expander should take hit tests.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(SolverenExpanderPopup), new PropertyMetadata(false));
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// When false, RaiseExpanded stops the Expander from taking hit tests while the popup is
        /// open, so a click cannot toggle it until RaiseCollapsed restores hit testing; when true
        /// it stays clickable. It also decides, at template time, whether Popup.Opened re-expands
        /// the Expander.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(SolverenExpanderPopup), new PropertyMetadata(false, OnStaysOpenChanged));
        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        public static readonly DependencyProperty SolverenPopupCloseButtonVisibilityProperty = DependencyProperty.Register("SolverenPopupCloseButtonVisibility", typeof(Visibility), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility SolverenPopupCloseButtonVisibility
        {
            get { return (Visibility)GetValue(SolverenPopupCloseButtonVisibilityProperty); }
            set { SetValue(SolverenPopupCloseButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SolverenExpanderPopupGroupNameProperty = DependencyProperty.Register("SolverenExpanderPopupGroupName", typeof(string), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(string.Empty));
        public string SolverenExpanderPopupGroupName
        {
            get { return (string)GetValue(SolverenExpanderPopupGroupNameProperty); }
            set { SetValue(SolverenExpanderPopupGroupNameProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(null));
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.Register("IsIndicatorVisible", typeof(bool), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(false));
        public bool IsIndicatorVisible
        {
            get { return (bool)GetValue(IsIndicatorVisibleProperty); }
            set { SetValue(IsIndicatorVisibleProperty, value); }
        }

        /// <summary>
        /// The default Right of -4 becomes the popup's HorizontalOffset when it sits right of its
        /// target, shifting it 4 units left. OnApplyTemplate copies the value to the popup part,
        /// and later changes are forwarded by OnPopupPlacementOffsetChanged.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementOffsetProperty = DependencyProperty.Register("PopupPlacementOffset", typeof(Thickness), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(new Thickness(0, 0, -4, 0), OnPopupPlacementOffsetChanged));
        public Thickness PopupPlacementOffset
        {
            get { return (Thickness)GetValue(PopupPlacementOffsetProperty); }
            set { SetValue(PopupPlacementOffsetProperty, value); }
        }

        public static readonly DependencyProperty ShowDescriptionProperty = DependencyProperty.Register("ShowDescription", typeof(bool), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(true));
        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        public static readonly DependencyProperty DescriptionTextProperty = DependencyProperty.Register("DescriptionText", typeof(string), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(string.Empty));
        public string DescriptionText
        {
            get { return (string)GetValue(DescriptionTextProperty); }
            set { SetValue(DescriptionTextProperty, value); }
        }

        /// <summary>
        /// Template parts found in OnApplyTemplate; each is null when the template lacks the named
        /// part or it has another type.
        /// </summary>
        public ButtonBase CloseButton { get; protected set; }
        public Expander Expander { get; protected set; }
        public SolverenPopup Popup { get; protected set; }

        /// <summary>
        /// Each change updates the logical tree through OnContentChanged, so the content gets this
        /// control as its logical parent.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(object), typeof(SolverenExpanderPopup), new FrameworkPropertyMetadata(null, OnContentChanged));
        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        /// <summary>
        /// Gets an enumerator for logical child elements of this element.
        /// Provides logical tree linkage for popup content so that bindings on child elements can resolve their parent.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                if (PopupContent == null)
                {
                    return null;
                }
                else
                {
                    // A one-element array gives an enumerator over just the content.
                    return new[] { PopupContent }.GetEnumerator();
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are looked up again on every template application; a missing part leaves its
            // property null and its wiring is skipped.
            this.CloseButton = GetTemplateChild("PART_CloseButton") as ButtonBase;
            if (CloseButton != null)
            {
                // Because the binding targets the dependency property directly, it bypasses the
                // protected setter and keeps CloseIsPressed equal to the button's IsPressed.
                Binding isPressedBinding = new Binding("IsPressed");
                isPressedBinding.Source = CloseButton;
                SetBinding(CloseIsPressedProperty, isPressedBinding);
                // Removing before adding means a reapplied template on the same button never
                // attaches the handler twice. RaiseCollapsed's RoutedEventArgs parameter accepts
                // the MouseButtonEventArgs of this event by delegate contravariance.
                CloseButton.PreviewMouseUp -= RaiseCollapsed;
                CloseButton.PreviewMouseUp += RaiseCollapsed;
            }
            this.Expander = GetTemplateChild("PART_ExpanderToggleButton") as Expander;
            if (Expander != null)
            {
                // Toggling the Expander drives the popup: expanding opens it and collapsing closes
                // it.
                Expander.Expanded -= RaiseExpanded; Expander.Expanded += RaiseExpanded;
                Expander.Collapsed -= RaiseCollapsed; Expander.Collapsed += RaiseCollapsed;
            }
            this.Popup = GetTemplateChild("PART_SolverenPopup") as SolverenPopup;
            if (Popup != null)
            {
                // Copied once here, because OnPopupPlacementOffsetChanged can forward only changes
                // made while Popup exists.
                Popup.PopupPlacementOffset = PopupPlacementOffset;
                // However the popup closes, the Expander is collapsed to match.
                Popup.Closed -= CloseExpanderOnPopupClosed; Popup.Closed += CloseExpanderOnPopupClosed;
                // The Opened handler is attached only if StaysOpen is true when the template is
                // applied; later StaysOpen changes neither add nor remove it.
                if (StaysOpen)
                {
                    Popup.Opened -= Popup_Opened; Popup.Opened += Popup_Opened;
                }
            }
        }

        void Popup_Opened(object sender, EventArgs e)
        {
            if (Expander != null)
            {
                Expander.IsExpanded = true;
            }
        }

        void CloseExpanderOnPopupClosed(object sender, EventArgs e)
        {
            if (Expander != null)
            {
                Expander.IsExpanded = false;
            }
        }

        /// <summary>
        /// Opens the popup, then leaves the Expander hit-testable only when StaysOpen is true.
        /// Expanded is raised even when there is no popup part.
        /// </summary>
        void RaiseExpanded(object sender, RoutedEventArgs e)
        {
            if (Popup != null)
            {
                Popup.IsOpen = true;
                Expander.IsHitTestVisible = StaysOpen;
            }
            RaiseEvent(new RoutedEventArgs(ExpandedEvent));
        }
        /// <summary>
        /// Closes the popup first, then raises Collapsed, then resets the Expander. Hit testing is
        /// restored before collapsing, so an Expander disabled by RaiseExpanded can be clicked to
        /// open again.
        /// </summary>
        void RaiseCollapsed(object sender, RoutedEventArgs e)
        {
            if (Popup != null)
            {
                Popup.IsOpen = false;
            }
            this.RaiseEvent(new RoutedEventArgs(CollapsedEvent));
            if (Expander != null)
            {
                Expander.IsHitTestVisible = true;
                Expander.IsExpanded = false;
            }
        }

        /// <summary>
        /// Runs on every PopupContent change, so the logical child always matches what
        /// LogicalChildren reports.
        /// </summary>
        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SolverenExpanderPopup expander = d as SolverenExpanderPopup;
            if (expander == null)
            {
                return;
            }
            // Maintain logical tree linkage so bindings can resolve relative to this logical parent.
            expander.RemoveLogicalChild(e.OldValue);
            expander.AddLogicalChild(e.NewValue);
        }
        /// <summary>
        /// Applies a new StaysOpen at once. While IsExpanded is true, the Expander's hit testing
        /// equals the new value, and otherwise it is turned on. For example, if StaysOpen is set to
        /// false while expanded, the Expander stops taking clicks.
        /// </summary>
        static void OnStaysOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SolverenExpanderPopup expander = d as SolverenExpanderPopup;
            if (expander != null && expander.Expander != null && e.NewValue is bool)
            {
                bool newValue = (bool)e.NewValue;
                expander.Expander.IsHitTestVisible = expander.IsExpanded ? newValue : true;
            }
        }

        /// <summary>
        /// Forwards new offsets to the popup part, whose setter recomputes HorizontalOffset and
        /// VerticalOffset; before the template is applied Popup is null and nothing is forwarded.
        /// </summary>
        static void OnPopupPlacementOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SolverenExpanderPopup expander = d as SolverenExpanderPopup;
            if (expander != null && expander.Popup != null && e.NewValue is Thickness)
            {
                Thickness newValue = (Thickness)e.NewValue;
                expander.Popup.PopupPlacementOffset = newValue;
            }
        }
    }
}
