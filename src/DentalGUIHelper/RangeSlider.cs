/*
 * Combines two ValueSliderAdapter controls, LowerSlider and UpperSlider, into one WPF range
 * control with a lower thumb, an upper thumb and a bar drawn between them. Most public properties
 * pass straight through: they read one slider and write the same value to both, so the pair stays
 * in step as long as callers go through this class. Each slider's Loaded event wires its adapter
 * events to handlers here. Those handlers keep the thumbs MinimalSpanBetweenSliders apart, redraw
 * the bar and raise RangeChanged and the drag events. They also run the context menu that resets,
 * expands or cuts the visible range. A separate button, shown while Presets has items, opens a
 * menu that applies a stored lower and upper pair.
 */
using System;
using System.Collections.ObjectModel;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using DentalConfig;
using MenuItem = System.Windows.Controls.MenuItem;

namespace DentalGUIHelper
{
    /// <summary>
    ///     Interaction logic for RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : IRangeSlider
    {
        /// <summary>
        /// Backing list for Presets. It starts as an empty collection, which the constructor binds
        /// to the preset button's menu.
        /// </summary>
        private ObservableCollection<RangeSliderPreset> _presets = new ObservableCollection<RangeSliderPreset>();
        /// <summary>
        /// Set by OnLoaded once a slider has loaded. Until then OnSliderChanged returns at once, so
        /// value changes made during construction are not clamped against each other.
        /// </summary>
        private bool _loaded;

        // note: only one of DifferenceMode or ExtendedMode should be active
        private bool _extendedMode;
        private bool _differenceMode;


        /// <summary>
        /// Replacing the collection moves the CollectionChanged subscription from the old list to
        /// the new one and rebinds the preset menu. Changes to a discarded list therefore no longer
        /// toggle the button.
        /// </summary>
        public ObservableCollection<RangeSliderPreset> Presets
        {
            get { return _presets; }
            set
            {
                if (_presets != value)
                {
                    if (_presets != null)
                        _presets.CollectionChanged -= Presets_CollectionChanged;
                    _presets = value;
                    ((RepeatButton)Resources["btnContextMenu"]).ContextMenu.ItemsSource = _presets;
                    if (_presets != null)
                    {
                        // Removing before adding keeps the handler attached exactly once, even if
                        // this list was already subscribed.
                        _presets.CollectionChanged -= Presets_CollectionChanged;
                        _presets.CollectionChanged += Presets_CollectionChanged;
                        // Called directly with null arguments, which the handler never reads. The
                        // button's visibility then matches the new list's count at once, without
                        // waiting for the list's next change.
                        Presets_CollectionChanged(null, null);
                    }
                }
            }
        }

        public RangeSlider()
        {
            // InitializeComponent must run first, because LowerSlider, UpperSlider and the
            // resources used below come from it.
            InitializeComponent();
            // The control is its own DataContext, so bindings in its markup resolve against the
            // properties of this class.
            this.DataContext = this;
            SetRangeSliderStyle();
            // Both sliders share OnLoaded, and the adapter events are wired there rather than in
            // the constructor.
            this.LowerSlider.Loaded += this.OnLoaded;
            this.UpperSlider.Loaded += this.OnLoaded;

            this.LowerSlider.EnsureWheelEvent(); // fix (almost) not existing WheelEvent
            var contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
            // The lower slider receives the preset button. LowerSlider_Loaded later offsets the
            // spin boxes by the button's width while it is visible.
            this.LowerSlider.SetContextButton(contextMenuButton);
            contextMenuButton.ContextMenu.ItemsSource = Presets;
            // Menu entries show each preset's Name, while each entry's Header remains the preset
            // object that MenuItemClicked reads back.
            contextMenuButton.ContextMenu.DisplayMemberPath = "Name";
            // Same remove-then-add pattern as the Presets setter, so the initial collection
            // carries a single subscription.
            Presets.CollectionChanged -= Presets_CollectionChanged;
            Presets.CollectionChanged += Presets_CollectionChanged;
        }

        /// <summary>
        /// Ignores its event arguments and looks only at the current count, which is why the
        /// Presets setter can call it with nulls. Collapsed, rather than Hidden, frees the button's
        /// space when there are no presets.
        /// </summary>
        private void Presets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (Presets.Count > 0)
            {
                var contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
                contextMenuButton.Visibility = Visibility.Visible;
            }
            else
            {
                var contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
                contextMenuButton.Visibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Get and commit the complete RangeSlider's state.
        /// </summary>
        public RangeSliderState RangeSliderState
        {
            get
            {
                // Each read constructs a new RangeSliderState from this control. The setter
                // ignores a null assignment and otherwise defers to CommitState.
                return new RangeSliderState(this);
            }
            set
            {
                if (value != null)
                {
                    CommitState(value);
                }
            }
        }

        /// <summary>
        ///     Apply a predefined RangeSliderState.
        /// </summary>
        /// <param name="state">The state to apply.</param>
        public void CommitState(RangeSliderState state)
        {
            // Guard against null state or missing sub-states
            if (state == null || state.LowerSliderState == null || state.UpperSliderState == null)
            {
                // A state missing either sub-state is rejected as a whole, so one slider is never
                // updated without the other.
                return;
            }
            var r = this;
            // The lower state is applied before the upper one. Update then redraws the bar from
            // both new thumb positions.
            r.LowerSlider.ValueSliderState = state.LowerSliderState;
            r.UpperSlider.ValueSliderState = state.UpperSliderState;
            r.Update();
        }

        /// <summary>
        ///     Apply the chosen preset. It changes the lower and upper values
        ///     and the range of the range-slider
        /// </summary>
        /// <param name="sender"> The reference to the element, that called the method. Not used here</param>
        /// <param name="e"> Used to get acces to the reference of the MenuItem in the ContextMenu</param>
        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the menu item that was clicked. Because the menu is filled through
            // ItemsSource, that item's Header is the RangeSliderPreset itself.
            var chosenItem = e.OriginalSource as MenuItem;
            if (chosenItem != null)
            {
                var preset = chosenItem.Header as RangeSliderPreset;

                if (preset != null)
                {
                    // A preset whose lower or upper value is NaN is skipped entirely, leaving
                    // range and values untouched.
                    if (!double.IsNaN(preset.LValue) && !double.IsNaN(preset.RValue))
                    {
                        // The visible range is first widened to the absolute limits, so the preset
                        // values are not held back by a narrower MinSlider or MaxSlider.
                        MinSlider = AbsoluteMin;
                        MaxSlider = AbsoluteMax;
                        LockDefaultMinMax = true;
                        // Only the outer sides are clamped: a lower value below AbsoluteMin
                        // becomes AbsoluteMin, and an upper value above AbsoluteMax becomes
                        // AbsoluteMax.
                        LowerValue = preset.LValue < AbsoluteMin ? AbsoluteMin : preset.LValue;
                        UpperValue = preset.RValue > AbsoluteMax ? AbsoluteMax : preset.RValue;
                        // LowerValue is set a second time after UpperValue. When the preset lies
                        // above the old range, OnSliderChanged can pull the first assignment down
                        // against the old upper value. Example: old values 10 and 20, a span of 1
                        // and a preset of 30 to 40. The lower thumb first lands on 19, the upper
                        // moves to 40, and this line then puts the lower thumb on 30.
                        LowerValue = preset.LValue < AbsoluteMin ? AbsoluteMin : preset.LValue;
                        LockDefaultMinMax = false;
                        // Redraws the bar for the widened range and the new thumb positions.
                        ChangeRangeProgressBar();
                    }
                }
            }
        }

        /// <summary>
        ///     After clicking on the menu-button, the context menu with the presets
        ///     opens and places itself below the menu-button
        /// </summary>
        /// <param name="sender"> The reference to the element, that called the method - the menu-button</param>
        /// <param name="e"> Not used here.</param>
        private void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Opening the menu from code lets the preset list appear on a plain left click of the
            // button.
            var button = sender as RepeatButton;

            if (button == null)
            {
                return;
            }
            if (button.ContextMenu != null)
            {
                button.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        ///     Called, after the both ValueSliders are loaded. Sets the range-colour, if the current value
        ///     isn't the default-value and the event wich is called, if the slider value is changed..
        /// </summary>
        /// <param name="sender">The reference to the loaded slider</param>
        /// <param name="e ">unused</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs once for each slider, and again whenever WPF raises Loaded for it again. Each
            // subscription is removed before it is added, so repeated loads never attach a handler
            // twice.
            var valueSliderAdapter = sender as ValueSliderAdapter;
            if (valueSliderAdapter == null)
            {
                return;
            }
            // Redraws the bar with the thumb positions known at this moment.
            ChangeRangeProgressBar();
            valueSliderAdapter.ValueChanged -= ValueChanged;
            valueSliderAdapter.ValueChanged += ValueChanged;
            valueSliderAdapter.MouseWheel -= RangeSlider_MouseWheel;
            valueSliderAdapter.MouseWheel += RangeSlider_MouseWheel;
            valueSliderAdapter.ProgressBarClicked -= RangeSlider_OnPreviewMouseLeftButtonDown;
            valueSliderAdapter.ProgressBarClicked += RangeSlider_OnPreviewMouseLeftButtonDown;
            valueSliderAdapter.ContextMenuOpened -= OnContextMenuOpening;
            valueSliderAdapter.ContextMenuOpened += OnContextMenuOpening;
            valueSliderAdapter.ExpandResetClicked -= OnMenuItemResetClick;
            valueSliderAdapter.ExpandResetClicked += OnMenuItemResetClick;
            valueSliderAdapter.ExpandLowClicked -= OnMenuItemExpandLowClick;
            valueSliderAdapter.ExpandLowClicked += OnMenuItemExpandLowClick;
            valueSliderAdapter.ExpandHighClicked -= OnMenuItemExpandHighClick;
            valueSliderAdapter.ExpandHighClicked += OnMenuItemExpandHighClick;
            valueSliderAdapter.CutLowClicked -= OnMenuItemCutLowClick;
            valueSliderAdapter.CutLowClicked += OnMenuItemCutLowClick;
            valueSliderAdapter.CutHighClicked -= OnMenuItemCutHighClick;
            valueSliderAdapter.CutHighClicked += OnMenuItemCutHighClick;
            valueSliderAdapter.SliderDragStarted -= actualSlider_DragStarted;
            valueSliderAdapter.SliderDragStarted += actualSlider_DragStarted;
            valueSliderAdapter.SliderDragCompleted -= actualSlider_DragCompleted;
            valueSliderAdapter.SliderDragCompleted += actualSlider_DragCompleted;
            valueSliderAdapter.UpdateVisualRepresentation -= actualSlider_UpdateVisualRepresentation;
            valueSliderAdapter.UpdateVisualRepresentation += actualSlider_UpdateVisualRepresentation;
            valueSliderAdapter.ProcessMessageBox -= MessageBoxOnBoundExceeding;
            valueSliderAdapter.ProcessMessageBox += MessageBoxOnBoundExceeding;
            valueSliderAdapter.SynchronizeMinMaxSlider -= OnMinMaxSliderChanged;
            valueSliderAdapter.SynchronizeMinMaxSlider += OnMinMaxSliderChanged;
            // Becomes true after the first slider loads, not the second, so OnSliderChanged may
            // start enforcing the span before the other slider has loaded.
            _loaded = true;
        }

        /// <summary>
        /// Raised by either adapter when the composite needs redrawing; it leads only to a bar
        /// redraw through Update.
        /// </summary>
        private void actualSlider_UpdateVisualRepresentation(object sender)
        {
            Update();
        }

        /// <summary>
        /// Raised when a drag on either thumb completes. It passes both current values, not just
        /// the dragged one.
        /// </summary>
        public event RangeSliderDragCompletedEventHandler RangeSliderDragCompleted;
        private void actualSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            if (RangeSliderDragCompleted != null)
                RangeSliderDragCompleted(this, LowerValue, UpperValue);
        }


        /// <summary>
        /// Raised when a drag on either thumb starts, again with both current values.
        /// </summary>
        public event RangeSliderDragStartedEventHandler RangeSliderDragStarted;
        private void actualSlider_DragStarted(object sender, RoutedEventArgs e)
        {
            if (RangeSliderDragStarted != null)
                RangeSliderDragStarted(this, LowerValue, UpperValue);
        }
        /// <summary>
        /// Called, after clicking with the left mouse-button to the progress bar.
        /// </summary>
        /// <param name="sender"> The reference to a element, where the method is called</param>
        /// <param name="e"> Is used to get, where the mouse-cursor is.</param>
        private void RangeSlider_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only adapters are handled. The adapter that owns the clicked bar receives the mouse
            // event and both sliders, and the thumb movement itself happens there.
            var valueSliderAdapter = sender as ValueSliderAdapter;
            if (valueSliderAdapter == null)
            {
                return;
            }
            if (LowerSlider == null || UpperSlider == null)
            {
                return;
            }
            valueSliderAdapter.MoveThumbToPoint(e, LowerSlider, UpperSlider);
        }

        /// <summary>
        ///     Called, when the mousewheel is scrolled. When one of the sliders have focus, method is called and handels the result.
        /// </summary>
        /// <param name="sender"> The reference to the element, where this function is called</param>
        /// <param name="e"> mouse-event args. Needed to get the direction, the mouse is scolled.</param>
        public void RangeSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var valueSliderAdapter = sender as ValueSliderAdapter;
            if (valueSliderAdapter == null)
            {
                return;

            }
            // Wheel input is ignored unless this control or the sending adapter's inner slider has
            // keyboard focus, so scrolling the mouse over an unfocused control changes nothing
            // here.
            if (!IsFocused && !valueSliderAdapter.Slider.IsFocused)
            {
                return;
            }
            if (LowerSlider == null || UpperSlider == null)
            {
                return;
            }
            // The adapter gets both sliders so the wheel step can be applied with the other thumb
            // in view.
            valueSliderAdapter.DoMouseWheelEvent(e, LowerSlider, UpperSlider);
        }

        /// <summary>
        /// use the RangeSliderStyle for new styles for the rangeslider.
        /// also rearrange sliderSpinBox in the DataTemplate for the lowerSlider, brings the overlaid UserElement to the foreground
        /// and set the Textblock-backround, if the Tooltip is to long, transparent.
        /// </summary>
        private void SetRangeSliderStyle()
        {
            // Called from the constructor; without both sliders no style is applied.
            if (LowerSlider == null || UpperSlider == null)
            {
                return;
            }
            // Each slider gets its own style key, one for the lower thumb and one for the upper.
            // Only the lower slider's text block background is made transparent.
            LowerSlider.SetRangeSliderStyle("RangeSliderStyleLower");
            UpperSlider.SetRangeSliderStyle("RangeSliderStyleUpper");
            ValueSliderAdapter.BringOverlaidUserElementToForeground(LowerSlider, UpperSlider);
            LowerSlider.SetTextBlockBackgroundToTransparent();
        }

        /// <summary>
        /// Change view form the RangeSlider-Control
        /// </summary>
        public void Update()
        {
            // Used by CommitState and by adapters through UpdateVisualRepresentation. It only
            // redraws the bar.
            ChangeRangeProgressBar();
        }

        /// <summary>
        ///     Function to change the progressBar - the blue bar between to sliders
        /// </summary>
        private void ChangeRangeProgressBar()
        {
            if (LowerSlider == null || UpperSlider == null)
            {
                return;
            }
            // The upper slider draws the bar from the X positions of both thumbs.
            // LowerSlider_Loaded turns the lower slider's own indicator off, so only this one bar
            // appears.
            UpperSlider.ChangeRangeProgressBar(LowerSlider.X, UpperSlider.X);
        }


        /// <summary>
        /// Function to configure the lower and upper range - the sliders don't overtake the other one value
        /// </summary>
        /// <param name="sender"> reference to the both ValueSliders</param>
        /// <param name="e"> unused</param>
        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Does nothing before a slider has loaded or while either slider is missing.
            if (LowerSlider == null || UpperSlider == null || !_loaded)
            {
                return;
            }
            var actualSlider = sender as ValueSlider;
            if (actualSlider == LowerSlider)
            {
                // Keeps the lower value at least MinimalSpanBetweenSliders below the upper one,
                // but never below MinSlider. Example: UpperValue 50, span 5, lower moved to 48.
                // The result is Max(45, MinSlider): 45 when MinSlider is 0, or 47 when MinSlider
                // is 47, and then the span is not met.
                if (LowerValue > (UpperValue - MinimalSpanBetweenSliders))
                {
                    LowerValue = Math.Max((UpperValue - MinimalSpanBetweenSliders), MinSlider);
                }
            }
            else if (actualSlider == UpperSlider)
            {
                if (UpperValue < (LowerValue + MinimalSpanBetweenSliders))
                {
                    // Mirror rule for the upper thumb. With LowerValue 20, span 5 and the upper
                    // value dragged to 22, the upper value becomes Min(25, MaxSlider). With a span
                    // of 0, the default of the auto-property, the thumbs can meet but not cross.
                    UpperValue = Math.Min((LowerValue + MinimalSpanBetweenSliders), MaxSlider);
                }
            }

            // Reached after every change that passed the guard, whichever slider sent it, so the
            // bar always follows the final values.
            ChangeRangeProgressBar();
        }

        /// <summary>
        /// set the default-value for the DataTemplate and rearrange the SliderSpinBoxes
        /// </summary>
        /// <param name="sender"> unused </param>
        /// <param name="e"> unused</param>
        private void LowerSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // disable the progress indicator for the lower slider
            LowerSlider.DisableProgressIndicator();
            var contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
            // The spin boxes move by 10 while the preset button is hidden. While it is visible
            // they move left by the button's width plus its right margin, less 10. Example: width
            // 24 and margin 4 give -24 - 4 + 10 = -18.
            LowerSlider.RearrangeSpinBoxes(contextMenuButton != null && contextMenuButton.IsVisible ? -contextMenuButton.Width - contextMenuButton.Margin.Right + 10 : 10);

        }

        /// <summary>
        /// Initialize the preview mouse-left-button-down handling for the upper-slider
        /// </summary>
        /// <param name="sender"> unused </param>
        /// <param name="e"> unused </param>
		private void UpperSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the upper slider sets up preview left-button handling; the lower slider has no
            // counterpart in this class.
            UpperSlider.InitPreviewMouseLeftButtonDown();
        }


        /// <summary>
        /// Set the value-converter, which converts the LowerValue in an extended mode,
        /// when the value in the associated textblock is changed
        /// </summary>
        /// <param name="extendedMode">bool-flag, if the extended-mode is on</param>
        public bool ExtendedMode
        {
            get { return _extendedMode; }
            set
            {
                // Only the upper slider gets the extended-mode converter, built with the Decimals
                // value current at this moment, so Decimals must be set first. Setting false only
                // clears the flag, and a converter already installed stays on the slider.
                _extendedMode = value;
                if (_extendedMode)
                {
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxExtendedMode(this.Decimals);
                }
            }
        }


        /// <summary>
        /// Set the value-converter, which converts the LowerValue and UpperValue in a difference mode,
        /// when the value in the associated textblock is changed
        /// </summary>
        /// <param name="differenceMode">bool-flag, if the difference-mode is on</param>
        public bool DifferenceMode
        {
            get { return _differenceMode; }
            set
            {
                _differenceMode = value;
                if (_differenceMode)
                {
                    // Both sliders get a difference-mode converter that holds a reference to this
                    // control; it receives true for the lower slider and false for the upper one.
                    // As with ExtendedMode, Decimals is read once here and setting false leaves
                    // the converters in place.
                    LowerSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(this.Decimals, this, true);
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(this.Decimals, this, false);
                }
            }
        }

        /// <summary>
        /// Minimum distance OnSliderChanged keeps between the two values; 0 unless set.
        /// </summary>
        public double MinimalSpanBetweenSliders { get; set; }

        /// <summary>
        /// Read from the lower slider but written to both. Most properties below follow this
        /// read-one, write-both pattern, so setting one slider directly can leave the pair out of
        /// step with what these getters return.
        /// </summary>
        public double AbsoluteMin
        {
            get
            {
                return LowerSlider.AbsoluteMin;
            }
            set
            {
                LowerSlider.AbsoluteMin = value;
                UpperSlider.AbsoluteMin = value;
            }
        }

        /// <summary>
        /// Unlike AbsoluteMin, this limit is read back from the upper slider; MaxSlider below does
        /// the same.
        /// </summary>
        public double AbsoluteMax
        {
            get
            {
                return UpperSlider.AbsoluteMax;
            }
            set
            {
                LowerSlider.AbsoluteMax = value;
                UpperSlider.AbsoluteMax = value;
            }
        }

        public double MinSlider
        {
            get
            {
                return LowerSlider.MinSlider;
            }
            set
            {
                LowerSlider.MinSlider = value;
                UpperSlider.MinSlider = value;
            }
        }

        public double MaxSlider
        {
            get
            {
                return UpperSlider.MaxSlider;
            }
            set
            {
                LowerSlider.MaxSlider = value;
                UpperSlider.MaxSlider = value;
            }
        }

        public bool MinMaxChangeableByUser
        {
            get
            {
                return LowerSlider.MinMaxChangeableByUser;
            }
            set
            {
                LowerSlider.MinMaxChangeableByUser = value;
                UpperSlider.MinMaxChangeableByUser = value;
            }
        }

        /// <summary>
        /// The timer settings here and below are forwarded to both sliders and read back from the
        /// lower one.
        /// </summary>
        public bool IsValueChangedRaisedByTimerToAvoidInputLag
        {
            get
            {
                return LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag;
            }
            set
            {
                LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value;
                UpperSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value;
            }
        }

        public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised
        {
            get
            {
                return LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised;
            }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value;
                UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value;
            }
        }

        public bool IfValueChangedRaisedByTimerForceUsingInterval
        {
            get
            {
                return LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval;
            }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval = value;
                UpperSlider.IfValueChangedRaisedByTimerForceUsingInterval = value;
            }
        }

        public bool IfValueChangedRaisedByTimerUseWaitCursor
        {
            get
            {
                return LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor;
            }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor = value;
                UpperSlider.IfValueChangedRaisedByTimerUseWaitCursor = value;
            }
        }

        public double IfValueChangedRaisedByTimerToAvoidInputLagInterval
        {
            get
            {
                return LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval;
            }
            set
            {
                LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value;
                UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value;
            }
        }

        /// <summary>
        /// Auto-complete settings are kept per slider and are not copied across.
        /// </summary>
        public string AutoCompleteContextLower
        {
            get
            {
                return LowerSlider.AutoCompleteContext;
            }
            set
            {
                LowerSlider.AutoCompleteContext = value;
            }
        }

        public string AutoCompleteContextUpper
        {
            get
            {
                return UpperSlider.AutoCompleteContext;
            }
            set
            {
                UpperSlider.AutoCompleteContext = value;
            }
        }

        public bool AutoCompleteContextIsMaterialDependentLower
        {
            get
            {
                return LowerSlider.AutoCompleteContextIsMaterialDependent;
            }
            set
            {
                LowerSlider.AutoCompleteContextIsMaterialDependent = value;
            }
        }

        public bool AutoCompleteContextIsMaterialDependentUpper
        {
            get
            {
                return UpperSlider.AutoCompleteContextIsMaterialDependent;
            }
            set
            {
                UpperSlider.AutoCompleteContextIsMaterialDependent = value;
            }
        }


        public double LowerValue
        {
            get
            {
                // An empty lower value reads as double.MinValue, and an empty upper value reads as
                // double.MaxValue, so an empty side acts as an open end. In OnSliderChanged,
                // UpperValue minus the span then stays at double.MaxValue and never pulls the
                // lower thumb down.
                return LowerSlider.Value ?? double.MinValue;
            }
            set
            {
                LowerSlider.Value = value;
            }
        }

        public double UpperValue
        {
            get
            {
                return UpperSlider.Value ?? double.MaxValue;
            }
            set
            {
                UpperSlider.Value = value;
            }
        }


        /// <summary>
        /// Defaults are nullable and kept per slider, not copied across.
        /// </summary>
        public double? DefaultLowerValue
        {
            get
            {
                return LowerSlider.DefaultValue;
            }
            set
            {
                LowerSlider.DefaultValue = value;
            }
        }

        public double? DefaultUpperValue
        {
            get
            {
                return UpperSlider.DefaultValue;
            }
            set
            {
                UpperSlider.DefaultValue = value;
            }
        }

        public bool ShowLimitWarnings
        {
            get
            {
                return LowerSlider.ShowLimitWarnings;
            }
            set
            {
                LowerSlider.ShowLimitWarnings = value;
                UpperSlider.ShowLimitWarnings = value;
            }
        }

        public Color ColorForNonDefaultValue
        {
            get
            {
                return LowerSlider.ColorForNonDefaultValue;
            }
            set
            {
                LowerSlider.ColorForNonDefaultValue = value;
                UpperSlider.ColorForNonDefaultValue = value;
            }
        }

        public Color ColorForDefaultValue
        {
            get
            {
                return LowerSlider.ColorForDefaultValue;
            }
            set
            {
                LowerSlider.ColorForDefaultValue = value;
                UpperSlider.ColorForDefaultValue = value;
            }
        }

        public bool AllowMouseWheelWithoutFocus
        {
            get
            {
                return LowerSlider.AllowMouseWheelWithoutFocus;
            }
            set
            {
                LowerSlider.AllowMouseWheelWithoutFocus = value;
                UpperSlider.AllowMouseWheelWithoutFocus = value;
            }
        }

        public bool? IsActualySliderElementFocused
        {
            get
            {
                // Null when there is no upper slider. Otherwise true only when the upper slider's
                // inner slider exists and has focus.
                if (UpperSlider == null)
                    return null;
                return UpperSlider.Slider != null && UpperSlider.Slider.IsFocused;
            }
        }

        public bool IsSliderVisibleForMouseWheelScrolling
        {
            get
            {
                if (UpperSlider == null)
                    return false;
                // Visibility is judged from the lower slider's inner slider. It counts only when
                // that slider is Visible and sits in a window that is also Visible;
                // Window.GetWindow returns null outside a window, which yields false.
                var actualSlider = LowerSlider.Slider;
                if (actualSlider != null && actualSlider.Visibility == Visibility.Visible)
                {
                    var parentWindow = Window.GetWindow(actualSlider);
                    if (parentWindow != null && parentWindow.Visibility == Visibility.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool? FocusActualSliderElement()
        {
            // Returns what Focus reports for the upper slider's inner slider, true when it took
            // keyboard focus, or null when there is no such element.
            if (UpperSlider == null) return null;
            if (UpperSlider.Slider != null)
                return UpperSlider.Slider.Focus();
            else
                return null;
        }

        public bool TextBoxWidthDetection
        {
            get
            {
                return LowerSlider.TextBoxWidthDetection;
            }
            set
            {
                LowerSlider.TextBoxWidthDetection = value;
                UpperSlider.TextBoxWidthDetection = value;
            }
        }

        /// <summary>
        /// Applies to the lower slider only.
        /// </summary>
        public bool TextBoxAllignedToCenter
        {
            get
            {
                return LowerSlider.TextBoxAllignedToCenter;
            }
            set
            {
                LowerSlider.TextBoxAllignedToCenter = value;
            }
        }

        public bool UnitLabelVisible
        {
            get
            {
                // Read from the lower slider's unit text and written to both. False collapses both
                // labels so they take no space.
                return LowerSlider.txtUnit.Visibility == Visibility.Visible;
            }
            set
            {
                LowerSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                UpperSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only the lower slider carries the description.
        /// </summary>
        public string Description
        {
            get
            {
                return LowerSlider.Description;
            }
            set
            {
                LowerSlider.Description = value;
            }
        }

        public virtual bool SliderVisible
        {
            get
            {
                return LowerSlider.SliderVisible;
            }
            set
            {
                LowerSlider.SliderVisible = value;
                UpperSlider.SliderVisible = value;
            }
        }

        public virtual bool TextBoxVisible
        {
            get
            {
                return LowerSlider.TextBoxVisible;
            }
            set
            {
                LowerSlider.TextBoxVisible = value;
                UpperSlider.TextBoxVisible = value;
            }
        }

        public virtual bool ButtonsVisible
        {
            get
            {
                return LowerSlider.ButtonsVisible;
            }
            set
            {
                LowerSlider.ButtonsVisible = value;
                UpperSlider.ButtonsVisible = value;
            }
        }

        public double SmallChange
        {
            get
            {
                return LowerSlider.SmallChange;
            }
            set
            {
                LowerSlider.SmallChange = value;
                UpperSlider.SmallChange = value;
            }
        }

        public double LargeChange
        {
            get
            {
                return LowerSlider.LargeChange;
            }
            set
            {
                LowerSlider.LargeChange = value;
                UpperSlider.LargeChange = value;
            }
        }

        /// <summary>
        /// ExtendedMode and DifferenceMode read this value when they build their converters, so set
        /// it before enabling either mode.
        /// </summary>
        public int Decimals
        {
            get
            {
                return LowerSlider.Decimals;
            }
            set
            {
                LowerSlider.Decimals = value;
                UpperSlider.Decimals = value;
            }
        }

        public bool IsSnapToTickEnabled
        {
            get
            {
                return LowerSlider.IsSnapToTickEnabled;
            }
            set
            {
                LowerSlider.IsSnapToTickEnabled = value;
                UpperSlider.IsSnapToTickEnabled = value;
            }
        }

        public virtual int displayDecimals
        {
            get
            {
                return LowerSlider.displayDecimals;
            }
            set
            {
                LowerSlider.displayDecimals = value;
                UpperSlider.displayDecimals = value;
            }
        }

        public string Unit
        {
            get
            {
                return LowerSlider.Unit;
            }
            set
            {
                LowerSlider.Unit = value;
                UpperSlider.Unit = value;
            }
        }

        public double TickFrequency
        {
            get
            {
                return LowerSlider.TickFrequency;
            }
            set
            {
                LowerSlider.TickFrequency = value;
                UpperSlider.TickFrequency = value;
            }
        }

        /// <summary>
        /// Raised by MenuItemClicked and the menu handlers around their changes to MinSlider and
        /// MaxSlider, then lowered again; both sliders always get the same value through here.
        /// </summary>
        public bool LockDefaultMinMax
        {
            get
            {
                return LowerSlider.LockDefaultMinMax;
            }
            set
            {
                LowerSlider.LockDefaultMinMax = value;
                UpperSlider.LockDefaultMinMax = value;
            }
        }

        #region ==============================ContextMenuItem's Events==============================


        /// <summary>
        /// Changes the visiblity of the used MenuItems, if MinMaxChangeableByUser is set to true.
        /// </summary>
        /// <param name="sender">The reference to the element, that called the method </param>
        /// <param name="e">unused. </param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // While the user may not change the limits, marking the event handled keeps the menu
            // from opening.
            if (!MinMaxChangeableByUser)
            {
                e.Handled = true;
                return;
            }
            var valueSliderAdapter = sender as ValueSliderAdapter;
            if (valueSliderAdapter == null)
            {
                return;
            }
            // For MenuItemReset
            bool isHiddenMode = MinSlider != LowerSlider.DefaultMin || MaxSlider != LowerSlider.DefaultMax;
            // Reset is offered only while the visible range differs from the lower slider's
            // default range.
            valueSliderAdapter.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.Reset, isHiddenMode);
            // For MenuItemExpandLow, MenuItemExpandHigh
            bool isExpandLowEnabled = LowerValue == MinSlider && MinSlider > AbsoluteMin;
            // Expand is offered only when a thumb sits exactly on its visible edge and the
            // absolute limit leaves room beyond it. Example: AbsoluteMin 0, MinSlider 10 and
            // LowerValue 10 show Expand Low, while LowerValue 12 does not. Expand High mirrors
            // this at the top.
            bool isExpandHighEnabled = UpperValue == MaxSlider && MaxSlider < AbsoluteMax;
            valueSliderAdapter.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandLow, isExpandLowEnabled);
            valueSliderAdapter.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandHigh, isExpandHighEnabled);
            // For MenuItemCutLow, MenuItemCutHigh
            bool isCutLowEnabled = LowerValue != MinSlider;
            // Cut is offered whenever a thumb is away from its edge. This is an exact double
            // comparison, so any difference counts.
            bool isCutHighEnabled = UpperValue != MaxSlider;
            valueSliderAdapter.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutLow, isCutLowEnabled);
            valueSliderAdapter.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutHigh, isCutHighEnabled);
            if (isCutLowEnabled)
            {
                // The item header embeds the text the lower text box currently shows, formatted
                // through the translation key.
                valueSliderAdapter.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutLow, DentalConfig.ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutLowAtValue", LowerSlider.tbValue.Text));
            }
            if (isCutHighEnabled)
            {
                valueSliderAdapter.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutHigh, DentalConfig.ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutHighAtValue", UpperSlider.tbValue.Text));
            }
            // When event should not be handled
            if (!(isHiddenMode || isExpandLowEnabled || isExpandHighEnabled || isCutLowEnabled || isCutHighEnabled))
            {
                // When no item would be visible, the event is handled so that an empty menu does
                // not open.
                e.Handled = true;
            }
        }

        private void OnMenuItemResetClick(object sender, RoutedEventArgs e)
        {
            // Reset takes the defaults from the upper slider and sets both limits while
            // LockDefaultMinMax is raised; the thumb values are not touched.
            LockDefaultMinMax = true;
            MinSlider = UpperSlider.DefaultMin;
            MaxSlider = UpperSlider.DefaultMax;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        private void OnMenuItemExpandLowClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Opens the range down to AbsoluteMin and leaves the thumb values as they are.
            MinSlider = AbsoluteMin;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        private void OnMenuItemExpandHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Opens the range up to AbsoluteMax and leaves the thumb values as they are.
            MaxSlider = AbsoluteMax;
            LockDefaultMinMax = false;
            ChangeRangeProgressBar();
        }

        private void OnMenuItemCutLowClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Moves the visible minimum up to the current lower value. After the lock is lowered,
            // LowerValue is written back from MinSlider so the thumb matches the new minimum as
            // the slider reports it. Example: range 0 to 100 with lower 30 becomes range 30 to 100
            // with lower 30.
            MinSlider = LowerValue;
            LockDefaultMinMax = false;
            LowerValue = MinSlider;
            ChangeRangeProgressBar();
        }

        private void OnMenuItemCutHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // Mirror of Cut Low: the visible maximum becomes the current upper value, and the
            // upper thumb is then set to it.
            MaxSlider = UpperValue;
            LockDefaultMinMax = false;
            UpperValue = MaxSlider;
            ChangeRangeProgressBar();
        }

        #endregion

        #region ==============================Slider-EventHandler==============================

        /// <summary>
        /// Raised with both values after a slider value change, once OnSliderChanged has applied
        /// the span rule.
        /// </summary>
        public event RangeSliderChangedEventHandler RangeChanged;

        private void ValueChanged(object sender,
            RoutedPropertyChangedEventArgs<double?> e)
        {
            // OnSliderChanged, and with it the span rule and the bar redraw, runs only while
            // RangeChanged has at least one subscriber.
            if (RangeChanged != null)
            {
                OnSliderChanged(sender, e);
                RangeChanged(this, LowerValue, UpperValue);
            }
        }
        private void MessageBoxOnBoundExceeding(object slider, RoutedPropertyChangedEventArgs<string> e)
        {
            // The arguments carry the text before and after an edit. The handler returns when
            // either text is missing, the sender is not an adapter, warnings are off, or the user
            // may not change the limits.
            if (e.OldValue == null || e.NewValue == null)
            {
                return;
            }
            if (!(slider is ValueSliderAdapter))
            {
                return;
            }
            if (!ShowLimitWarnings)
            {
                return;
            }
            if (!MinMaxChangeableByUser)
            {
                return;
            }
            var valueSlider = slider as ValueSliderAdapter;
            // Unparsable text becomes NaN. notException is true only when the old text parsed, and
            // an unchanged number ends the handler here.
            var oldValue = valueSlider.ParseValueFromTextBox(e.OldValue, double.NaN);
            var newValue = valueSlider.ParseValueFromTextBox(e.NewValue, double.NaN);

            var notException = !double.IsNaN(oldValue);
            if (notException && Equals(oldValue, newValue))
            {
                return;
            }
            // The values are compared again as the text box would show them, so 0 against -0, or
            // numbers equal at the shown precision, raise no message.
            var oldValueConvToTxtBox = valueSlider.ConvertValueToTextBox(oldValue);
            var newValueConvToTxtBox = valueSlider.ConvertValueToTextBox(newValue);

            if (notException)
            {
                if (((oldValueConvToTxtBox == newValueConvToTxtBox)
                     || ((oldValueConvToTxtBox == "0") && (newValueConvToTxtBox == "-0"))
                     || ((oldValueConvToTxtBox == "-0") && (newValueConvToTxtBox == "0"))))
                {
                    return;
                }
            }
            if (slider == LowerSlider)
            {
                // For the lower slider a message is shown when the old text did not parse, the
                // value went down, or the old value was already below MinSlider. Example:
                // MinSlider 10 and the text changed from 12 to 5. The lower slider passes 1 here
                // and the upper slider passes -1.
                if (!notException || (oldValue > newValue) || (oldValue < MinSlider))
                {
                    valueSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(slider, Name, "", Unit, e.OldValue, newValueConvToTxtBox, 1, true);
                }
            }
            else if (slider == UpperSlider)
            {
                // Mirror test for the upper slider: a rise in value, or an old value already above
                // MaxSlider. Example: MaxSlider 100 and the text changed from 90 to 120.
                if (!notException || (oldValue < newValue) || (oldValue > MaxSlider))
                {
                    valueSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(slider, Name, "", Unit, e.OldValue, newValueConvToTxtBox, -1, true);
                }
            }
        }
        private void OnMinMaxSliderChanged(object sender)
        {
            if (!(sender is ValueSliderAdapter))
            {
                return;
            }

            // Copies the sending slider's limits into both sliders through MinSlider and
            // MaxSlider, so a limit changed on one side also applies to the other.
            var valueSlider = sender as ValueSliderAdapter;

            // When one of the upper-limits are changed, update both sliders
            MinSlider = valueSlider.MinSlider;
            MaxSlider = valueSlider.MaxSlider;
        }
        #endregion


        /// <summary>
        ///     Set all Properties of the range-slider with one function.
        /// </summary>
        public void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue,
                                    double currentUpperValue, bool raiseEventChanged, double? CustomStepSize = null)
        {
            // The lower slider is configured first and never asks for a change event; only the
            // upper call passes raiseEventChanged. Any notification the caller asks for therefore
            // comes from the upper slider's call, after the lower value has been set. Both sliders
            // get the same limits and step size.
            LowerSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentLowerValue, false, CustomStepSize);
            UpperSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentUpperValue, raiseEventChanged, CustomStepSize);
        }
    }
}
