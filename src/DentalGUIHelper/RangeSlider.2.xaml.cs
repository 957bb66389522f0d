using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalConfig;


namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : UserControl, IRangeSlider
    {
        private bool _loaded;
        private bool _extendedMode;
        private bool _differenceMode;

        private ObservableCollection<RangeSliderPreset> _presets = new ObservableCollection<RangeSliderPreset>();

        /// <summary>
        /// This ObservableCollection contains list of presets for RangeSlider.
        /// If UI is not rebinded for some reason, try ```RangeSlider.DataContext = null;followed by RangeSlider.DataContext = this;```
        /// <seealso cref="DentalGUIHelper.RangeSliderPreset"/>
        /// </summary>
        public ObservableCollection<RangeSliderPreset> Presets
        {
            get => _presets;
            set
            {
                // Assigning the same instance is ignored, which avoids a duplicate visibility
                // refresh.
                if (!ReferenceEquals(_presets, value))
                {
                    if (_presets != null)
                        _presets.CollectionChanged -= Presets_CollectionChanged;

                    _presets = value;

                    ((RepeatButton)Resources["btnContextMenu"]).ContextMenu.ItemsSource = _presets;

                    if (_presets != null)
                    {
                        // Unsubscribe from the CollectionChanged event to avoid multiple subscriptions
                        _presets.CollectionChanged -= Presets_CollectionChanged;

                        // Subscribe to the CollectionChanged event to detect changes
                        _presets.CollectionChanged += Presets_CollectionChanged;

                        // Called directly with null arguments so the preset button visibility
                        // matches the new collection right away. The handler ignores its
                        // arguments.
                        Presets_CollectionChanged(null, null);
                    }
                }
            }
        }

        public RangeSliderState RangeSliderState
        {
            get => new RangeSliderState(this);
            set
            {
                if (value != null)
                    CommitState(value);
            }
        }

        public void CommitState(RangeSliderState state)
        {
            // A partial state is ignored completely rather than applied to one handle only.
            if (state == null || state.LowerSliderState == null || state.UpperSliderState == null)
                return;

            // rs is the x:Name of this control, so this assignment points it at this same
            // instance.
            rs = this;
            // Both slider states are applied before one Update, so the progress bar is redrawn
            // once from the final positions.
            rs.LowerSlider.ValueSliderState = state.LowerSliderState;
            rs.UpperSlider.ValueSliderState = state.UpperSliderState;

            rs.Update();
        }

        public RangeSlider()
        {
            InitializeComponent();
            this.DataContext = this;

            SetRangeSliderStyle();

            LowerSlider.Loaded += OnLoaded;
            UpperSlider.Loaded += OnLoaded;

            LowerSlider.EnsureWheelEvent();

            // Get a reference to the context menu button from the resource dictionary
            RepeatButton contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
            LowerSlider.SetContextButton(contextMenuButton);

            // Connect it with submenu items
            contextMenuButton.ContextMenu.ItemsSource = Presets;
            contextMenuButton.ContextMenu.DisplayMemberPath = "Name";

            // Unsubscribe from the CollectionChanged event to avoid multiple subscriptions
            Presets.CollectionChanged -= Presets_CollectionChanged;

            // Subscribe to the CollectionChanged event to detect changes
            Presets.CollectionChanged += Presets_CollectionChanged;
        }

        private void Presets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This method will be called whenever the collection changes (add, remove, replace, clear)
            // Shows the preset button only if there are presets
            if (Presets.Count > 0)
            {
                RepeatButton contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
                contextMenuButton.Visibility = Visibility.Visible;
            }
            else
            {
                RepeatButton contextMenuButton = (RepeatButton)Resources["btnContextMenu"];
                contextMenuButton.Visibility = Visibility.Collapsed;
            }
        }

        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            // Convert original source into MenuItem
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem != null)
            {
                RangeSliderPreset selectedPreset = menuItem.Header as RangeSliderPreset;
                if (selectedPreset != null && !Double.IsNaN(selectedPreset.LValue) && !Double.IsNaN(selectedPreset.RValue))
                {
                    // A preset widens the visible limits to the absolute bounds first, so preset
                    // values outside the current MinSlider..MaxSlider range can still be applied.
                    MinSlider = AbsoluteMin;
                    MaxSlider = AbsoluteMax;
                    // LockDefaultMinMax is raised for the whole change so that setting values and
                    // limits does not derive new defaults. It is cleared again afterwards.
                    LockDefaultMinMax = true;

                    // Check if LValue is less than AbsoluteMin and set LowerValue
                    if (selectedPreset.LValue < AbsoluteMin)
                    {
                        LowerValue = AbsoluteMin;
                    }
                    else
                    {
                        LowerValue = selectedPreset.LValue;
                    }

                    // Check if RValue is greater than AbsoluteMax and set UpperValue
                    if (selectedPreset.RValue > AbsoluteMax)
                    {
                        UpperValue = AbsoluteMax;
                    }
                    else
                    {
                        UpperValue = selectedPreset.RValue;
                    }

                    // Set LowerValue again: the first set was clamped against the old UpperValue
                    LowerValue = selectedPreset.LValue < AbsoluteMin ? AbsoluteMin : selectedPreset.LValue;

                    LockDefaultMinMax = false;

                    ChangeRangeProgressBar();
                }
            }
        }

        private void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            RepeatButton contextMenuButton = sender as RepeatButton;
            if (contextMenuButton == null) return;

            if (contextMenuButton.ContextMenu != null)
                contextMenuButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Is fired after RangeSlider was loaded into GUI.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ValueSliderAdapter slider = sender as ValueSliderAdapter;
            if (slider == null) return;

            ChangeRangeProgressBar();

            // Every handler is removed before it is added, because Loaded can fire again (for
            // example after the control is re-parented) and must not attach duplicates.
            slider.ValueChanged -= ValueChanged;
            slider.ValueChanged += ValueChanged;

            slider.ValueSliderShowMinMaxErrorMessageBoxHandler -= OnValueSliderShowMinMaxErrorMessageBox;
            slider.ValueSliderShowMinMaxErrorMessageBoxHandler += OnValueSliderShowMinMaxErrorMessageBox;

            slider.MouseWheel -= RangeSlider_MouseWheel;
            slider.MouseWheel += RangeSlider_MouseWheel;

            slider.ProgressBarClicked -= RangeSlider_OnPreviewMouseLeftButtonDown;
            slider.ProgressBarClicked += RangeSlider_OnPreviewMouseLeftButtonDown;

            slider.ContextMenuOpened -= OnContextMenuOpening;
            slider.ContextMenuOpened += OnContextMenuOpening;

            slider.ExpandResetClicked -= OnMenuItemResetClick;
            slider.ExpandResetClicked += OnMenuItemResetClick;

            slider.ExpandLowClicked -= OnMenuItemExpandLowClick;
            slider.ExpandLowClicked += OnMenuItemExpandLowClick;

            slider.ExpandHighClicked -= OnMenuItemExpandHighClick;
            slider.ExpandHighClicked += OnMenuItemExpandHighClick;

            slider.CutLowClicked -= OnMenuItemCutLowClick;
            slider.CutLowClicked += OnMenuItemCutLowClick;

            slider.CutHighClicked -= OnMenuItemCutHighClick;
            slider.CutHighClicked += OnMenuItemCutHighClick;

            slider.SliderDragStarted -= actualSlider_DragStarted;
            slider.SliderDragStarted += actualSlider_DragStarted;

            slider.SliderDragCompleted -= actualSlider_DragCompleted;
            slider.SliderDragCompleted += actualSlider_DragCompleted;

            slider.UpdateVisualRepresentation -= actualSlider_UpdateVisualRepresentation;
            slider.UpdateVisualRepresentation += actualSlider_UpdateVisualRepresentation;

            // NOTE: Main event for MessageBox show up on value sliders
            // Every Descendant of this slider are allowed to define and handle this!
            slider.InitProcessMessageBoxDelegateHandler(MessageBoxOnBoundExceedingAndSetNewRangeIfNecessary);

            // _loaded gates OnSliderChanged. It turns true after the first slider loads, which may
            // be before the second one has.
            _loaded = true;
        }

        private void actualSlider_UpdateVisualRepresentation(object sender)
        {
            Update();
        }

        public event RangeSliderDragCompletedEventHandler RangeSliderDragCompleted;

        private void actualSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            if (RangeSliderDragCompleted != null)
            {
                RangeSliderDragCompleted(this, this.LowerValue, this.UpperValue);
            }
        }

        public event RangeSliderDragStartedEventHandler RangeSliderDragStarted;

        private void actualSlider_DragStarted(object sender, RoutedEventArgs e)
        {
            if (RangeSliderDragStarted != null)
            {
                RangeSliderDragStarted(this, this.LowerValue, this.UpperValue);
            }
        }

        private void RangeSlider_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ValueSliderAdapter slider = sender as ValueSliderAdapter;
            if (slider == null) return;

            if (LowerSlider == null || UpperSlider == null) return;

            slider.MoveThumbToPoint(e, LowerSlider, UpperSlider);
        }

        /// <summary>
        /// This method handles MouseWheel event when mouse is hovered over the slider.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">MouseWheel event arguments</param>
        public void RangeSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ValueSliderAdapter slider = sender as ValueSliderAdapter;
            if (slider == null) return;

            // ignore wheel event if other element is in focus and wheel is not directed to this slider by selecting it via focus
            if (!this.IsFocused && !slider.Slider.IsFocused)
                return;

            if (LowerSlider == null || UpperSlider == null) return;

            slider.DoMouseWheelEvent(e, LowerSlider, UpperSlider);
        }

        private void SetRangeSliderStyle()
        {
            if (LowerSlider == null || UpperSlider == null) return;

            LowerSlider.SetRangeSliderStyle("RangeSliderStyleLower");
            UpperSlider.SetRangeSliderStyle("RangeSliderStyleUpper");

            ValueSliderAdapter.BringOverlaidUserElementToForeground(LowerSlider, UpperSlider);
            LowerSlider.SetTextBlockBackgroundToTransparent();
        }

        /// <summary>
        /// Updates the appearance of the RangeSlider.
        /// </summary>
        public void Update()
        {
            ChangeRangeProgressBar();
        }

        /// <summary>
        /// Moves the progress bar between the sliders.
        /// </summary>
        private void ChangeRangeProgressBar()
        {
            if (LowerSlider == null || UpperSlider == null) return;

            // UpperSlider draws the bar between both thumbs, so it needs both X positions.
            UpperSlider.ChangeRangeProgressBar(LowerSlider.X, UpperSlider.X);
        }

        /// <summary>
        /// Keeps the handles at least MinimalSpanBetweenSliders apart after one of them moves, then
        /// hands off to the slider's ProcessMessageBox so the user can choose how to resolve the
        /// conflict. Nothing happens until both sliders have loaded.
        /// </summary>
        private void OnSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (LowerSlider == null || UpperSlider == null || !_loaded) return;

            ValueSlider slider = sender as ValueSlider;

            // sender is cast to ValueSlider and compared by reference with the adapter fields, so
            // this branch fires only when the sender is one of the two adapters themselves.
            if (slider == LowerSlider)
            {
                // The lower handle came within MinimalSpanBetweenSliders of the upper one. It is
                // pushed back a full span below the upper value but never below MinSlider.
                // Example: upper 10, span 2, lower dragged to 9, so lower becomes 8.
                if (LowerValue > UpperValue - MinimalSpanBetweenSliders)
                {
                    LowerValue = Math.Max((UpperValue - MinimalSpanBetweenSliders), MinSlider);

                    if (LowerSlider.ProcessMessageBox != null)
                        LowerSlider.ProcessMessageBox.Invoke(slider, e);
                }
                else if (UpperValue == LowerValue && (UpperValue == MinSlider || UpperValue == MaxSlider) && MinimalSpanBetweenSliders > 0)
                {
                    LowerValue = Math.Max((UpperValue - MinimalSpanBetweenSliders), MinSlider);

                    ChangeRangeProgressBar();

                    if (LowerSlider.ProcessMessageBox != null)
                        LowerSlider.ProcessMessageBox.Invoke(slider, e);
                }
            }
            else if (slider == UpperSlider)
            {
                // Mirror rule for the upper handle: it is pushed at least a span above the lower
                // value but never above MaxSlider. Example: lower 4, span 2, upper dragged to 5,
                // so upper becomes 6.
                if (UpperValue < LowerValue + MinimalSpanBetweenSliders)
                {
                    UpperValue = Math.Min((LowerValue + MinimalSpanBetweenSliders), MaxSlider);

                    if (UpperSlider.ProcessMessageBox != null)
                        UpperSlider.ProcessMessageBox.Invoke(slider, e);
                }
                else if (UpperValue == LowerValue)
                {
                    if (UpperValue == MinSlider || UpperValue == MaxSlider)
                    {
                        if (MinimalSpanBetweenSliders > 0)
                        {
                            UpperValue = Math.Min((LowerValue + MinimalSpanBetweenSliders), MaxSlider);

                            ChangeRangeProgressBar();

                            if (UpperSlider.ProcessMessageBox != null)
                                UpperSlider.ProcessMessageBox.Invoke(slider, e);
                        }
                    }
                }
            }

            // The bar is redrawn in every case, including when no clamping happened.
            ChangeRangeProgressBar();
        }

        private void LowerSlider_Loaded(object sender, RoutedEventArgs e)
        {
            LowerSlider.DisableProgressIndicator();
            RepeatButton contextMenuButton = (RepeatButton)Resources["btnContextMenu"];

            // When the preset button is visible, the spin boxes are shifted left by its width plus
            // its right margin; otherwise a fixed offset of 10 is used.
            LowerSlider.RearrangeSpinBoxes(contextMenuButton != null && contextMenuButton.IsVisible ? -contextMenuButton.Width - contextMenuButton.Margin.Right + 10 : 10);
        }

        private void UpperSlider_Loaded(object sender, RoutedEventArgs e)
        {
            UpperSlider.InitPreviewMouseLeftButtonDown();
        }

        public bool ExtendedMode
        {
            get { return _extendedMode; }
            set
            {
                _extendedMode = value;
                // Only switching the mode on installs a converter. Setting it back to false leaves
                // the extended converter in place.
                if (_extendedMode)
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxExtendedMode(this.Decimals);
            }
        }

        public bool DifferenceMode
        {
            get { return _differenceMode; }
            set
            {
                _differenceMode = value;
                if (_differenceMode)
                {
                    // Difference mode gives each slider its own converter with a reference to this
                    // control, flagged true for the lower slider and false for the upper one.
                    LowerSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(this.Decimals, this, true);
                    UpperSlider.ValueConverterForTextBox = new ValueConverterForTextBoxDifferenceMode(this.Decimals, this, false);
                }
            }
        }

        public double MinimalSpanBetweenSliders { get; set; }

        #region Precalculated ValueSliderAdapter Methods

        /// <summary>
        /// Captured min value for slider - at the left border.
        /// </summary>
        public double AbsoluteMin
        {
            get => LowerSlider.AbsoluteMin;
            set { LowerSlider.AbsoluteMin = value; UpperSlider.AbsoluteMin = value; }
        }

        /// <summary>
        /// Captured max value for slider - at the right border.
        /// </summary>
        public double AbsoluteMax
        {
            get => LowerSlider.AbsoluteMax;
            set { LowerSlider.AbsoluteMax = value; UpperSlider.AbsoluteMax = value; }
        }

        /// <summary>
        /// Min value for slider - left border.
        /// </summary>
        public double MinSlider
        {
            get => LowerSlider.MinSlider;
            set { LowerSlider.MinSlider = value; UpperSlider.MinSlider = value; }
        }

        /// <summary>
        /// Max value for slider - right border.
        /// </summary>
        public double MaxSlider
        {
            get => LowerSlider.MaxSlider;
            set { LowerSlider.MaxSlider = value; UpperSlider.MaxSlider = value; }
        }

        /// <summary>
        /// Options to change min and max value manually.
        /// </summary>
        public bool MinMaxChangeableByUser
        {
            get => LowerSlider.MinMaxChangeableByUser;
            set { LowerSlider.MinMaxChangeableByUser = value; UpperSlider.MinMaxChangeableByUser = value; }
        }

        public bool IsValueChangedRaisedByTimerToAvoidInputLag
        {
            get => LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag;
            set { LowerSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value; UpperSlider.IsValueChangedRaisedByTimerToAvoidInputLag = value; }
        }

        public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised
        {
            get => LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised;
            set { LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value; UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = value; }
        }

        public bool IfValueChangedRaisedByTimerForceUsingInterval
        {
            get => LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval;
            set { LowerSlider.IfValueChangedRaisedByTimerForceUsingInterval = value; UpperSlider.IfValueChangedRaisedByTimerForceUsingInterval = value; }
        }

        public bool IfValueChangedRaisedByTimerUseWaitCursor
        {
            get => LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor;
            set { LowerSlider.IfValueChangedRaisedByTimerUseWaitCursor = value; UpperSlider.IfValueChangedRaisedByTimerUseWaitCursor = value; }
        }

        public double IfValueChangedRaisedByTimerToAvoidInputLagInterval
        {
            get => LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval;
            set { LowerSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value; UpperSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = value; }
        }

        /// <summary>
        /// AutoComplete Feature context, please set the context before enabling AutoComplete Features, otherwise it does not work correctly!!!
        /// </summary>
        public string AutoCompleteContextLower
        {
            get { return LowerSlider.AutoCompleteContext; }
            set { LowerSlider.AutoCompleteContext = value; }
        }

        /// <summary>
        /// AutoComplete Feature context, please set the context before enabling AutoComplete Features, otherwise it does not work correctly!!!
        /// </summary>
        public string AutoCompleteContextUpper
        {
            get { return UpperSlider.AutoCompleteContext; }
            set { UpperSlider.AutoCompleteContext = value; }
        }

        /// <summary>
        /// set true if dependendsOnMaterialForValueSlider is dependend on a dental parameter, see globals MaterialManager for existing dental parameters to choose as MaterialVariable
        /// </summary>
        public bool AutoCompleteContextIsMaterialDependentLower
        {
            get => LowerSlider.AutoCompleteContextIsMaterialDependent;
            set { LowerSlider.AutoCompleteContextIsMaterialDependent = value; }
        }

        /// <summary>
        /// set true if dependendsOnMaterialForValueSlider is dependend on a dental parameter, see globals MaterialManager for existing dental parameters to choose as MaterialVariable
        /// </summary>
        public bool AutoCompleteContextIsMaterialDependentUpper
        {
            get => UpperSlider.AutoCompleteContextIsMaterialDependent;
            set { UpperSlider.AutoCompleteContextIsMaterialDependent = value; }
        }

        /// <summary>
        /// Current Lower value.
        /// </summary>
        public double LowerValue
        {
            // An unset lower value reads as double.MinValue and an unset upper value as
            // double.MaxValue, so the span comparisons treat a missing end as unbounded.
            get => LowerSlider.Value ?? double.MinValue;
            set => LowerSlider.Value = value;
        }

        /// <summary>
        /// Current Upper value.
        /// </summary>
        public double UpperValue
        {
            get => UpperSlider.Value ?? double.MaxValue;
            set => UpperSlider.Value = value;
        }

        //called DefaultValue in the entire code, we call it DefaultLowerValue here
        /// <summary>
        /// Default Lower value
        /// </summary>
        public double? DefaultLowerValue
        {
            get => LowerSlider.DefaultValue;
            set => LowerSlider.DefaultValue = value;
        }

        //called DefaultValue in the entire code, we call it DefaultUpperValue here
        /// <summary>
        /// Default Upper value
        /// </summary>
        public double? DefaultUpperValue
        {
            get => UpperSlider.DefaultValue;
            set => UpperSlider.DefaultValue = value;
        }

        /// <summary>
        /// Determines whether warnings appear about exceeding limits - default is true.
        /// </summary>
        public bool ShowLimitWarnings
        {
            get => LowerSlider.ShowLimitWarnings;
            set { LowerSlider.ShowLimitWarnings = value; UpperSlider.ShowLimitWarnings = value; }
        }

        /// <summary>
        /// Color for indicating changes from default.
        /// </summary>
        public System.Windows.Media.Color ColorForNonDefaultValue
        {
            get => LowerSlider.ColorForNonDefaultValue;
            set { LowerSlider.ColorForNonDefaultValue = value; UpperSlider.ColorForNonDefaultValue = value; }
        }

        /// <summary>
        /// Color for indicating default.
        /// </summary>
        public System.Windows.Media.Color ColorForDefaultValue
        {
            get => LowerSlider.ColorForDefaultValue;
            set { LowerSlider.ColorForDefaultValue = value; UpperSlider.ColorForDefaultValue = value; }
        }

        public bool AllowMouseWheelWithoutFocus
        {
            get => LowerSlider.AllowMouseWheelWithoutFocus;
            set { LowerSlider.AllowMouseWheelWithoutFocus = value; UpperSlider.AllowMouseWheelWithoutFocus = value; }
        }

        public bool? IsActualySliderElementFocused
        {
            // Returns null when UpperSlider does not exist, and false when its inner slider is
            // missing.
            get { return UpperSlider != null ? UpperSlider.Slider != null && UpperSlider.Slider.IsFocused : (bool?)null; }
        }

        public bool IsSliderVisibleForMouseWheelScrolling
        {
            get
            {
                // This checks UpperSlider for null but then reads LowerSlider. The slider counts
                // as scrollable only if both the inner slider and its window are visible.
                if (UpperSlider == null)
                    return false;

                Slider slider = LowerSlider.Slider;
                if (slider != null && slider.Visibility == Visibility.Visible)
                {
                    Window window = Window.GetWindow(slider);
                    if (window != null && window.Visibility == Visibility.Visible)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// focus actual slider element,
        /// can be used before calling WheelMouse methods for ensuring focus is given to this slider
        /// CONSTRAINT: only one sldider is considered to be focused in layout, consider subsequent controls more as container elements
        /// </summary>
        public bool? FocusActualSliderElement()
        {
            return UpperSlider?.Slider != null ? UpperSlider.Slider.Focus() : (bool?)null;
        }

        /// <summary>
        /// Determines whether the text box width should be expanded to the width of the actual text.
        /// </summary>
        public bool TextBoxWidthDetection
        {
            get => LowerSlider.TextBoxWidthDetection;
            set { LowerSlider.TextBoxWidthDetection = value; UpperSlider.TextBoxWidthDetection = value; }
        }

        /// <summary>
        /// Determines whether the textbox text should be alligned to center (true) or aligned left
        /// </summary>
        public bool TextBoxAllignedToCenter
        {
            get => LowerSlider.TextBoxAllignedToCenter;
            set => LowerSlider.TextBoxAllignedToCenter = value;
        }

        public bool UnitLabelVisible
        {
            get => LowerSlider.txtUnit.Visibility == Visibility.Visible;
            set { LowerSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed; UpperSlider.txtUnit.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Descriptive topic for this Slider - displayed in ValueSlider option menu.
        /// </summary>
        public string Description
        {
            get => LowerSlider.Description;
            set => LowerSlider.Description = value;
        }

        /// <summary>
        /// Defines whether the slider should be shown. Defaults to true.
        /// </summary>
        public virtual bool SliderVisible
        {
            set { LowerSlider.SliderVisible = value; UpperSlider.SliderVisible = value; }
            get => LowerSlider.SliderVisible;
        }

        /// <summary>
        /// Defines whether the textbox should be shown. Defaults to true.
        /// </summary>
        public virtual bool TextBoxVisible
        {
            set { LowerSlider.TextBoxVisible = value; UpperSlider.TextBoxVisible = value; }
            get => LowerSlider.TextBoxVisible;
        }

        /// <summary>
        /// Defines whether the increase and decrease buttons should be shown. Defaults to true.
        /// </summary>
        public virtual bool ButtonsVisible
        {
            set { LowerSlider.ButtonsVisible = value; UpperSlider.ButtonsVisible = value; }
            get => LowerSlider.ButtonsVisible;
        }

        #endregion



        #region Precalculated ValueSliderAdapter Properties

        /// <summary>
        /// Add or subtact from slider value when clicking on little arrows.
        /// </summary>
        public double SmallChange
        {
            get => LowerSlider.SmallChange;
            set { LowerSlider.SmallChange = value; UpperSlider.SmallChange = value; }
        }

        /// <summary>
        /// Add or subtact from slider value when clicking in slider track or leaving text box with default value - default behaviour of slider is 10% of Minimum and Maximum range.
        /// </summary>
        public double LargeChange
        {
            get => LowerSlider.LargeChange;
            set { LowerSlider.LargeChange = value; UpperSlider.LargeChange = value; }
        }

        /// <summary>
        /// Specifies the number of decimals the value has to follow.
        /// SmallChange and LargeChange will be corrected accordingly.
        /// Set to -1 to disable - default value is two decimals.
        /// </summary>
        public int Decimals
        {
            get => LowerSlider.Decimals;
            set { LowerSlider.Decimals = value; UpperSlider.Decimals = value; }
        }

        /// <summary>
        /// Reflects the wpf property of all wpf classes.
        /// </summary>
        public bool IsSnapToTickEnabled
        {
            get => LowerSlider.IsSnapToTickEnabled;
            set { LowerSlider.IsSnapToTickEnabled = value; UpperSlider.IsSnapToTickEnabled = value; }
        }

        /// <summary>
        /// Number of decimals for display.
        /// Set to -1 to disable - default is two digits - the number of digits of Decimals.
        /// </summary>
        public virtual int displayDecimals
        {
            get => LowerSlider.displayDecimals;
            set { LowerSlider.displayDecimals = value; UpperSlider.displayDecimals = value; }
        }

        /// <summary>
        /// Unit for each value - displayed in text box.
        /// </summary>
        public string Unit
        {
            get => LowerSlider.Unit;
            set { LowerSlider.Unit = value; UpperSlider.Unit = value; }
        }

        /// <summary>
        /// Every *TickFrequency* a alignment visibile line on the slider will be evidenced to indicate nearest value.
        /// Set to -1 to disable - default is decimals to the power of ten.
        /// </summary>
        public double TickFrequency
        {
            get => LowerSlider.TickFrequency;
            set { LowerSlider.TickFrequency = value; UpperSlider.TickFrequency = value; }
        }

        /// <summary>
        /// if true, no default min / default max will ever be derived again from the user,
        /// but in advance the MinSlider and MaxSlider must have been set by the integrator
        /// </summary>
        public bool LockDefaultMinMax
        {
            get => LowerSlider.LockDefaultMinMax;
            set { LowerSlider.LockDefaultMinMax = value; UpperSlider.LockDefaultMinMax = value; }
        }

        #endregion

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled keeps the menu closed. The same happens at the end when no
            // item would be visible.
            if (!MinMaxChangeableByUser)
            {
                e.Handled = true;
                return;
            }

            ValueSliderAdapter slider = sender as ValueSliderAdapter;
            if (slider == null) return;

            // Reset is offered only when the current limits differ from the defaults of the lower
            // slider.
            bool resetMenuVisible = MinSlider != LowerSlider.DefaultMin || MaxSlider != LowerSlider.DefaultMax;
            slider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.Reset, resetMenuVisible);

            // Expanding is offered only when a handle sits on a limit that can still move toward
            // its absolute bound.
            bool expandLowMenuVisible = LowerValue == MinSlider && MinSlider > AbsoluteMin;
            bool expandHighMenuVisible = UpperValue == MaxSlider && MaxSlider < AbsoluteMax;

            slider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandLow, expandLowMenuVisible);
            slider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.ExpandHigh, expandHighMenuVisible);

            bool cutLowMenuVisible = LowerValue != MinSlider;
            bool cutHighMenuVisible = UpperValue != MaxSlider;

            slider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutLow, cutLowMenuVisible);
            slider.ChangeMenuItemVisibility(ValueSliderAdapter.MenuItems.CutHigh, cutHighMenuVisible);

            if (cutLowMenuVisible)
                slider.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutLow,
                    DentalConfig.ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutLowAtValue", LowerSlider.tbValue.Text));

            if (cutHighMenuVisible)
                slider.ChangeMenuItemHeader(ValueSliderAdapter.MenuItems.CutHigh,
                    DentalConfig.ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutHighAtValue", UpperSlider.tbValue.Text));

            if (!resetMenuVisible && !expandLowMenuVisible && !expandHighMenuVisible && !cutLowMenuVisible && !cutHighMenuVisible)
                e.Handled = true;
        }

        private void OnMenuItemResetClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // The defaults are read from UpperSlider, while the Reset visibility check reads them
            // from LowerSlider. Both sliders are given the same limits, so the two should agree.
            MinSlider = UpperSlider.DefaultMin;
            MaxSlider = UpperSlider.DefaultMax;
            LockDefaultMinMax = false;

            ChangeRangeProgressBar();
        }

        private void OnMenuItemExpandLowClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            MinSlider = AbsoluteMin;
            LockDefaultMinMax = false;

            ChangeRangeProgressBar();
        }

        private void OnMenuItemExpandHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            MaxSlider = AbsoluteMax;
            LockDefaultMinMax = false;

            ChangeRangeProgressBar();
        }

        private void OnMenuItemCutLowClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            // The limit is moved to the handle's value first and the value is then assigned again,
            // so the handle rests exactly on the new edge.
            MinSlider = LowerValue;
            LockDefaultMinMax = false;

            LowerValue = MinSlider;

            ChangeRangeProgressBar();
        }

        private void OnMenuItemCutHighClick(object sender, RoutedEventArgs e)
        {
            LockDefaultMinMax = true;
            MaxSlider = UpperValue;
            LockDefaultMinMax = false;

            UpperValue = MaxSlider;

            ChangeRangeProgressBar();
        }

        public event RangeSliderChangedEventHandler RangeChanged;

        private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // OnSliderChanged, which does the span clamping, runs only when someone subscribes to
            // RangeChanged. Without a subscriber the handles are not kept apart here.
            if (RangeChanged != null)
            {
                OnSliderChanged(sender, e);
                RangeChanged(this, this.LowerValue, this.UpperValue);
            }
        }

        /// <summary>
        /// Handles the manipulation of both sliders if an exceeding of the minimal distance between sliders is detected.
        ///
        /// Here are the conditions in which a manipulation of one or both slider occur:
        ///
        /// After moving one slider, if after these sliders a distance less than minimal distance between sliders is detected
        /// a MessageBox Warning appears and provides two options:
        /// a) Move the UpperSlider minimal distance between sliders away, based either on LowerSlider actual position or its old position
        /// b) Move the LowerSlider minimal distance between sliders away, based either on UpperSlider actual position or its old position
        /// </summary>
        /// <param name="slider">sending slider object</param>
        private void MessageBoxOnBoundExceedingAndSetNewRangeIfNecessary(object slider, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!(slider is ValueSlider))
                return;

            // Both ValueChanged handlers are detached while the candidate values are applied, so
            // the assignments below do not re-enter OnSliderChanged and open a second dialog. They
            // are reattached at the end of the method, so any exception in between leaves the
            // range slider deaf to value changes.
            LowerSlider.ValueChanged -= ValueChanged;
            UpperSlider.ValueChanged -= ValueChanged;

            double oldValue = e.OldValue ?? 0;
            double newValue = e.NewValue ?? 0;

            // Slots in pairs (lower, upper): 0/1 are the single-value candidates when no span is
            // required, 2/3 move the other handle to keep the span from the new value, 4/5 are the
            // alternative range. Unfilled slots stay NaN, so the IsNaN checks below reject them.
            double[] newValues = new double[6];
            for (int i = 0; i < newValues.Length; i++)
                newValues[i] = Double.NaN;
            String[] newValuesAsTextBoxValue = new string[6];

            if (slider == LowerSlider)
            {
                if (newValue >= UpperValue - MinimalSpanBetweenSliders)
                {
                    // Example with MaxSlider 100 and span 5: the lower handle dragged to 98 cannot
                    // keep the span, so the only offer is 95..100 in slots 4/5.
                    if (newValue + MinimalSpanBetweenSliders > MaxSlider)
                    {
                        newValues[4] = MaxSlider - MinimalSpanBetweenSliders;
                        newValues[5] = MaxSlider;
                    }
                    else
                    {
                        newValues[0] = newValue;
                        newValues[1] = UpperValue;

                        newValues[2] = newValue;
                        newValues[3] = newValue + MinimalSpanBetweenSliders;

                        // The alternative range, which keeps the upper handle and puts the lower
                        // one a span below it, is offered only if it stays above MinSlider and is
                        // not just the position the handle came from.
                        if (UpperValue - MinimalSpanBetweenSliders > MinSlider && (UpperValue - MinimalSpanBetweenSliders) != oldValue)
                        {
                            newValues[4] = UpperValue - MinimalSpanBetweenSliders;
                            newValues[5] = UpperValue;
                        }
                    }
                }
            }
            else if (slider == UpperSlider)
            {
                if (newValue <= LowerValue + MinimalSpanBetweenSliders)
                {
                    // Mirror of the lower case. Example with MinSlider 0 and span 5: the upper
                    // handle dragged to 2 leaves only the range 0..5 as an offer.
                    if (newValue - MinimalSpanBetweenSliders < MinSlider)
                    {
                        newValues[4] = MinSlider;
                        newValues[5] = MinSlider + MinimalSpanBetweenSliders;
                    }
                    else
                    {
                        newValues[0] = newValue;
                        newValues[1] = LowerValue;

                        newValues[2] = newValue - MinimalSpanBetweenSliders;
                        newValues[3] = newValue;

                        if ((LowerValue + MinimalSpanBetweenSliders) < MaxSlider && (LowerValue + MinimalSpanBetweenSliders) != oldValue)
                        {
                            newValues[4] = LowerValue;
                            newValues[5] = LowerValue + MinimalSpanBetweenSliders;
                        }
                    }
                }
            }

            // Slots 3 and 5 are upper values and are formatted by UpperSlider, all the others by
            // LowerSlider, because each slider may use its own text converter (difference or
            // extended mode).
            for (int i = 0; i < newValues.Length; i++)
                newValuesAsTextBoxValue[i] = (i == 3 || i == 5 ? UpperSlider : LowerSlider).ConvertValueToTextBox(newValues[i]);

            List<MultiMessageBoxItemData> boxItems = new List<MultiMessageBoxItemData>();

            if (MinimalSpanBetweenSliders > 0)
            {
                if (!Double.IsNaN(newValues[2]) && !Double.IsNaN(newValues[3]))
                    boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["AdjustNewValue"],
                                                             DentalConfig.ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", newValuesAsTextBoxValue[2], newValuesAsTextBoxValue[3]),
                                                            DentalConfig.ConfigBase.Icon["Ok.Icon"]));

                if (!Double.IsNaN(newValues[4]) && !Double.IsNaN(newValues[5]))
                    boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["AcceptNewValue"],
                                                             DentalConfig.ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", newValuesAsTextBoxValue[4], newValuesAsTextBoxValue[5]),
                                                             DentalConfig.ConfigBase.Icon["Ok.Icon"]));

                boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["IgnoreAndContinue"], DentalConfig.ConfigBase.Translation["Discard"], DentalConfig.ConfigBase.Icon["Cancel.Icon"]));
            }
            else
            {
                // With no span required, each offer shows a single value as both ends of the
                // range, which is why slot 0 and slot 1 are each formatted twice.
                boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["AdjustNewValue"],
                                                         DentalConfig.ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", newValuesAsTextBoxValue[0], UpperSlider.ConvertValueToTextBox(newValues[0])),
                                                         DentalConfig.ConfigBase.Icon["Ok.Icon"]));

                // The second option appears only when the two candidates differ. Otherwise choice
                // 1 would be the same as choice 0, and the case 1 branch puts the old value back
                // instead.
                if (newValues[0] != newValues[1])
                    boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["AcceptNewValue"],
                                                             DentalConfig.ConfigBase.Translation.StringFormat("RangeSliderNewRange.Message", newValuesAsTextBoxValue[1], UpperSlider.ConvertValueToTextBox(newValues[1])),
                                                             DentalConfig.ConfigBase.Icon["Ok.Icon"]));

                boxItems.Add(new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["IgnoreAndContinue"], DentalConfig.ConfigBase.Translation["Discard"], DentalConfig.ConfigBase.Icon["Cancel.Icon"]));
            }

            // The returned index matches the order of boxItems and is mapped below onto the cases
            // when a span option was left out. If the second option was not
            // added, index 1 is the ignore button, so case 1 handles that situation by also
            // putting the old value back.
            int result = MultiMessageBox.Show(slider == LowerSlider ? DentalConfig.ConfigBase.Translation["RangeSliderThresholdToHighWarning.Message"] :
                                                                      DentalConfig.ConfigBase.Translation["RangeSliderThresholdToLowWarning.Message"],
                                                                      boxItems);

            if (MinimalSpanBetweenSliders > 0 && (Double.IsNaN(newValues[2]) || Double.IsNaN(newValues[3])) && result >= 0)
                result++;
            if (MinimalSpanBetweenSliders > 0 && (Double.IsNaN(newValues[4]) || Double.IsNaN(newValues[5])) && result == 1)
                result = 2;

            switch (result)
            {
                // Which handle is assigned first depends on the dragged slider. The other handle
                // moves first, so the pair never passes through an inverted state while both are
                // being set.
                case 0: // Click on "AdjustNewValue" - apply both shifted sliders
                    if (slider == LowerSlider)
                    {
                        if (MinimalSpanBetweenSliders > 0)
                        {
                            if (!Double.IsNaN(newValues[2]) && !Double.IsNaN(newValues[3]))
                            {
                                // The upper handle is set before the lower one, so the lower value
                                // never exceeds the upper one midway through.
                                UpperSlider.Value = newValues[3];
                                LowerSlider.Value = newValues[2];
                            }
                        }
                        else
                        {
                            UpperSlider.Value = newValues[0];
                            LowerSlider.Value = newValues[0];
                        }
                    }
                    else if (slider == UpperSlider)
                    {
                        if (MinimalSpanBetweenSliders > 0)
                        {
                            if (!Double.IsNaN(newValues[2]) && !Double.IsNaN(newValues[3]))
                            {
                                // The lower handle is set before the upper one, for the same
                                // reason in the other direction.
                                LowerSlider.Value = newValues[2];
                                UpperSlider.Value = newValues[3];
                            }
                        }
                        else
                        {
                            LowerSlider.Value = newValues[0];
                            UpperSlider.Value = newValues[0];
                        }
                    }

                    break;
                case 1: // Click on "AcceptNewValue" - expand both sliders on corresponding direction
                    if (MinimalSpanBetweenSliders > 0)
                    {
                        if (!Double.IsNaN(newValues[4]) && !Double.IsNaN(newValues[5]))
                        {
                            if (slider == LowerSlider)
                            {
                                // The upper handle goes to the new bound first; the lower one
                                // follows a span below it.
                                UpperSlider.Value = newValues[5];
                                LowerSlider.Value = newValues[4];
                            }
                            else if (slider == UpperSlider)
                            {
                                LowerSlider.Value = newValues[4];
                                UpperSlider.Value = newValues[5];
                            }
                        }
                    }
                    else
                    {
                        // Avoid slider stuck back and forth
                        if (newValues[0] == newValues[1])
                        {
                            (slider as ValueSlider).Value = oldValue;
                        }
                    }
                    break;
                // Putting the old value back on the dragged slider undoes the drag. ValueChanged
                // is still detached at this point, so RangeChanged is not raised for the rollback.
                case 2: // Click on "IgnoreAndContinue" - cancel the action, the slider not changes
                    (slider as ValueSlider).Value = oldValue;

                    break;
            }

            LowerSlider.ValueChanged += ValueChanged;
            UpperSlider.ValueChanged += ValueChanged;
        }

        /// <summary>
        /// Handles the case where the True Min or Max value specified by the user should not be modified.
        /// If the value is in bounds, then this event emits as usual.
        ///
        /// In such a case two options are offered via MessageBox:
        /// a) Adjust the configured Min or Max old-presented value to the user-specified value and upon confirmation send an event.
        /// b) Keep the configured Min or Max old-presented value and upon confirmation cancel the event AND restore user-specify value to UI slider.
        /// </summary>
        /// <param name="sender">Sending slider instance.</param>
        private void OnValueSliderShowMinMaxErrorMessageBox(object sender, string senderName, string Description, string Unit, String oldValueForDisplay, String newValueForDisplay,
            int minOrMaxError, bool doNotCallBeginInvoke)
        {
            try
            {
                double oldValue = (sender as ValueSlider).ParseValueFromTextBox(oldValueForDisplay);
                double newValue = (sender as ValueSlider).ParseValueFromTextBox(newValueForDisplay);

                // When the previous value lies inside the current range, the min/max warning is
                // suppressed completely.
                if (oldValue >= LowerValue && oldValue <= UpperValue)
                    return;

                // The warning shows the value the handle actually holds now, which may have been
                // clamped, rather than the text the user typed.
                if (sender == LowerSlider)
                    newValueForDisplay = LowerSlider.ConvertValueToTextBox(LowerValue);
                else if (sender == UpperSlider)
                    newValueForDisplay = UpperSlider.ConvertValueToTextBox(UpperValue);

                UpperSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(sender, this.Name, Description, Unit, oldValueForDisplay, newValueForDisplay,
                    minOrMaxError, doNotCallBeginInvoke);
            }
            catch (Exception)
            {
                UpperSlider.ShowMinMaxErrorMessageBoxOverriddenImplementation(sender, this.Name, Description, Unit, oldValueForDisplay, newValueForDisplay,
                    minOrMaxError, doNotCallBeginInvoke);
            }
        }

        /// <summary>
        /// Initializes range slider with corresponding settings.
        /// </summary>
        /// <param name="lowerValueLimit">Lower limit of corresponding value range.</param>
        /// <param name="upperValueLimit">Upper limit of corresponding value range.</param>
        /// <param name="currentLowerValue">Current lower value.</param>
        /// <param name="currentUpperValue">Current upper value.</param>
        /// <param name="raiseEventChanged">Indicates whether ValueChanged event should be raised.</param>
        public void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue, double currentUpperValue, bool raiseEventChanged, double? CustomStepSize = null)
        {
            // Only the upper slider may raise ValueChanged during setup. Both sliders get the same
            // limits and step size.
            LowerSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentLowerValue, false, CustomStepSize);
            UpperSlider.ConfigureSlider(lowerValueLimit, upperValueLimit, currentUpperValue, raiseEventChanged, CustomStepSize);
        }
    }
}
