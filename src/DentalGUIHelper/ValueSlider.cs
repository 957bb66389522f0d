using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalConfig;

namespace DentalGUIHelper;

/// <summary>
/// A slider with a text box, spin buttons, a unit and an optional description, for one nullable
/// value. MinSlider..MaxSlider is the range the slider shows; where MinMaxChangeableByUser is
/// set, the user may move these limits (by typing a value beyond them or through the context
/// menu) within AbsoluteMin..AbsoluteMax. Limits set while LockDefaultMinMax is off also become
/// the defaults that "Reset" returns to.
/// </summary>
public partial class ValueSlider : UserControl, IValueSlider
{
    private double? _value;
    private double _minSlider;
    private double _maxSlider = 100d;
    private double _absoluteMin = double.NegativeInfinity;
    private double _absoluteMax = double.PositiveInfinity;
    private int _decimals = 2;
    private int _displayDecimals = -1;
    private IValueConverter _valueConverterForTextBox;
    private Color _colorForDefaultValue = SystemColors.HighlightColor;
    private Color _colorForNonDefaultValue = Colors.DarkOrange;
    private bool _progressIndicatorEnabled = true;

    // > 0 while the code sets the inner slider, so its change is not taken as a user change
    private int _updatingSlider;

    // value change waiting for the input-lag timer
    private DispatcherTimer _valueChangedTimer;
    private double? _pendingValue;
    private bool _hasPendingValue;

    private readonly ContextMenu _menu = new ContextMenu();
    private readonly MenuItem _miReset = new MenuItem();
    private readonly MenuItem _miExpandLow = new MenuItem();
    private readonly MenuItem _miExpandHigh = new MenuItem();
    private readonly MenuItem _miCutLow = new MenuItem();
    private readonly MenuItem _miCutHigh = new MenuItem();

    public ValueSlider()
    {
        InitializeComponent();

        Slider.Minimum = _minSlider;
        Slider.Maximum = _maxSlider;
        Slider.ValueChanged += Slider_ValueChanged;
        Slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(Slider_DragStarted));
        Slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(Slider_DragCompleted));
        Slider.SizeChanged += (s, e) => OnVisualRepresentationChanged();

        btnDecrease.Click += (s, e) => StepValue(-SmallChange);
        btnIncrease.Click += (s, e) => StepValue(SmallChange);

        tbValue.KeyDown += TbValue_KeyDown;
        tbValue.LostKeyboardFocus += (s, e) => CommitTextBox();

        _miReset.Click += MenuItemReset_Click;
        _miExpandLow.Click += MenuItemExpandLow_Click;
        _miExpandHigh.Click += MenuItemExpandHigh_Click;
        _miCutLow.Click += MenuItemCutLow_Click;
        _miCutHigh.Click += MenuItemCutHigh_Click;
        _menu.Items.Add(_miReset);
        _menu.Items.Add(_miExpandLow);
        _menu.Items.Add(_miExpandHigh);
        _menu.Items.Add(_miCutLow);
        _menu.Items.Add(_miCutHigh);
        gridMain.ContextMenu = _menu;
        gridMain.ContextMenuOpening += GridMain_ContextMenuOpening;

        MouseWheel += ValueSlider_MouseWheel;

        UpdateTextBox();
    }

    #region Events

    public event ValueSliderChangedEventHandler ValueChanged;

    /// <summary>
    /// Raised when a value beyond the limits was entered and cut back. Without a handler the
    /// slider shows its own message (ShowMinMaxErrorMessageBoxOverriddenImplementation).
    /// </summary>
    public event ValueSliderShowMinMaxErrorMessageBoxHandler ValueSliderShowMinMaxErrorMessageBoxHandler;

    public event SliderDragStartedEventHandler SliderDragStarted;

    public event SliderDragCompletedEventHandler SliderDragCompleted;

    /// <summary>
    /// Raised when the position of the thumb on screen may have changed without a value change
    /// (size or limits).
    /// </summary>
    public event UpdateVisualRepresentationHandler UpdateVisualRepresentation;

    /// <summary>
    /// Raised while the limits menu opens, after the slider has set which items it shows, so a
    /// handler can change them (or set Handled to keep the menu closed).
    /// </summary>
    public event ContextMenuOpenedEventHandler ContextMenuOpened;

    // The menu events replace the slider's own action when handled.
    public event MenuItemResetClickedEventHandler ExpandResetClicked;
    public event MenuItemExpandLowClickedEventHandler ExpandLowClicked;
    public event MenuItemExpandHighClickedEventHandler ExpandHighClicked;
    public event MenuItemCutLowClickedEventHandler CutLowClicked;
    public event MenuItemCutHighClickedEventHandler CutHighClicked;

    /// <summary>
    /// The handler through which a slider that contains this one resolves values that conflict
    /// with it (see InitProcessMessageBoxDelegateHandler).
    /// </summary>
    public ProcessMessageBoxDelegateHandler ProcessMessageBox { get; private set; }

    public void InitProcessMessageBoxDelegateHandler(ProcessMessageBoxDelegateHandler handler)
    {
        ProcessMessageBox = handler;
    }

    #endregion

    #region Value and limits

    /// <summary>
    /// The value, or null for none (the text box is then empty).
    /// </summary>
    public double? Value
    {
        get
        {
            if (_hasPendingValue && !IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised)
                return _pendingValue;
            return _value;
        }
        set { SetValue(value, true); }
    }

    public double MinSlider
    {
        get => _minSlider;
        set
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return;
            _minSlider = Math.Max(value, AbsoluteMin);
            if (!LockDefaultMinMax)
                DefaultMin = _minSlider;
            if (_maxSlider < _minSlider)
                _maxSlider = _minSlider;
            ApplyLimitsToSlider();
        }
    }

    public double MaxSlider
    {
        get => _maxSlider;
        set
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return;
            _maxSlider = Math.Min(value, AbsoluteMax);
            if (!LockDefaultMinMax)
                DefaultMax = _maxSlider;
            if (_minSlider > _maxSlider)
                _minSlider = _maxSlider;
            ApplyLimitsToSlider();
        }
    }

    /// <summary>
    /// The lowest value the user may extend MinSlider to; no limit by default.
    /// </summary>
    public double AbsoluteMin
    {
        get => _absoluteMin;
        set
        {
            _absoluteMin = value;
            if (_minSlider < value)
                MinSlider = value;
        }
    }

    /// <summary>
    /// The highest value the user may extend MaxSlider to; no limit by default.
    /// </summary>
    public double AbsoluteMax
    {
        get => _absoluteMax;
        set
        {
            _absoluteMax = value;
            if (_maxSlider > value)
                MaxSlider = value;
        }
    }

    /// <summary>
    /// The limits that "Reset" restores: the last ones set while LockDefaultMinMax was off.
    /// </summary>
    public double DefaultMin { get; private set; }

    public double DefaultMax { get; private set; } = 100d;

    /// <summary>
    /// While set, changes of MinSlider and MaxSlider leave DefaultMin and DefaultMax alone.
    /// </summary>
    public bool LockDefaultMinMax { get; set; }

    public double? DefaultValue
    {
        get => _defaultValue;
        set
        {
            _defaultValue = value;
            UpdateColors();
        }
    }
    private double? _defaultValue;

    public bool MinMaxChangeableByUser { get; set; }

    /// <summary>
    /// Whether a value beyond the limits that is cut back is reported.
    /// </summary>
    public bool ShowLimitWarnings { get; set; } = true;

    public double SmallChange
    {
        get => Slider.SmallChange;
        set => Slider.SmallChange = value;
    }

    public double LargeChange
    {
        get => Slider.LargeChange;
        set => Slider.LargeChange = value;
    }

    public double TickFrequency
    {
        get => Slider.TickFrequency;
        set => Slider.TickFrequency = value;
    }

    public bool IsSnapToTickEnabled
    {
        get => Slider.IsSnapToTickEnabled;
        set => Slider.IsSnapToTickEnabled = value;
    }

    /// <summary>
    /// Values taken from the slider are rounded to this many decimals; the text box shows them
    /// unless displayDecimals is set.
    /// </summary>
    public int Decimals
    {
        get => _decimals;
        set
        {
            _decimals = Math.Max(0, value);
            UpdateTextBox();
        }
    }

    /// <summary>
    /// Decimals shown in the text box; below 0 (the default) Decimals is used.
    /// </summary>
    public int displayDecimals
    {
        get => _displayDecimals;
        set
        {
            _displayDecimals = value;
            UpdateTextBox();
        }
    }

    /// <summary>
    /// Converts between the value and the text box text (e.g. a difference or offset display);
    /// null for the plain number.
    /// </summary>
    public IValueConverter ValueConverterForTextBox
    {
        get => _valueConverterForTextBox;
        set
        {
            _valueConverterForTextBox = value;
            UpdateTextBox();
        }
    }

    public void ConfigureSlider(double minValue, double maxValue, double? currentValue, bool raiseEventChanged, double? CustomStepSize = null, int? CustomDecimals = null)
    {
        if (CustomDecimals.HasValue)
            Decimals = CustomDecimals.Value;
        if (CustomStepSize.HasValue && CustomStepSize.Value > 0)
        {
            SmallChange = CustomStepSize.Value;
            LargeChange = CustomStepSize.Value * 10;
            TickFrequency = CustomStepSize.Value;
        }

        // widen first, so the new limits are not cut by the old ones
        _minSlider = Math.Min(_minSlider, minValue);
        _maxSlider = Math.Max(_maxSlider, maxValue);
        MinSlider = minValue;
        MaxSlider = maxValue;

        SetValue(currentValue, raiseEventChanged);
    }

    public ValueSliderState ValueSliderState
    {
        get => new ValueSliderState(this);
        set
        {
            if (value != null)
                CommitState(value);
        }
    }

    public void CommitState(ValueSliderState state)
    {
        if (state == null)
            return;

        bool locked = LockDefaultMinMax;
        LockDefaultMinMax = true;
        _minSlider = Math.Min(_minSlider, state.MinSlider);
        _maxSlider = Math.Max(_maxSlider, state.MaxSlider);
        MinSlider = state.MinSlider;
        MaxSlider = state.MaxSlider;
        LockDefaultMinMax = locked;
        Value = state.Value;
    }

    /// <summary>
    /// Sets the value; with raiseEvent ValueChanged follows when it differs.
    /// </summary>
    private void SetValue(double? newValue, bool raiseEvent)
    {
        StopValueChangedTimer(false);

        double? old = _value;
        _value = newValue;
        UpdateSlider();
        UpdateTextBox();
        UpdateColors();
        OnVisualRepresentationChanged();

        if (raiseEvent && old != newValue)
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(old, newValue));
    }

    private void ApplyLimitsToSlider()
    {
        _updatingSlider++;
        try
        {
            Slider.Minimum = _minSlider;
            Slider.Maximum = _maxSlider;
        }
        finally
        {
            _updatingSlider--;
        }
        UpdateSlider();
        OnVisualRepresentationChanged();
    }

    private void UpdateSlider()
    {
        _updatingSlider++;
        try
        {
            Slider.Value = Math.Clamp(_value ?? _minSlider, _minSlider, _maxSlider);
        }
        finally
        {
            _updatingSlider--;
        }
    }

    #endregion

    #region Slider input

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_updatingSlider > 0)
            return;

        double newValue = Math.Round(e.NewValue, _decimals);
        if (!IsValueChangedRaisedByTimerToAvoidInputLag)
        {
            SetValue(newValue, true);
            return;
        }

        // the value is handed on when the timer runs out, so fast drags do not flood the handlers
        _pendingValue = newValue;
        _hasPendingValue = true;
        UpdateTextBox();
        UpdateColors();
        OnVisualRepresentationChanged();

        if (_valueChangedTimer == null)
        {
            _valueChangedTimer = new DispatcherTimer(DispatcherPriority.Input, Dispatcher);
            _valueChangedTimer.Tick += (s, args) => StopValueChangedTimer(true);
        }

        bool timerWasRunning = _valueChangedTimer.IsEnabled;
        _valueChangedTimer.Stop();
        if (!timerWasRunning && !IfValueChangedRaisedByTimerForceUsingInterval)
        {
            // the first change of a series goes out at once
            StopValueChangedTimer(true);
            _valueChangedTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, IfValueChangedRaisedByTimerToAvoidInputLagInterval));
            _valueChangedTimer.Start();
            return;
        }

        _valueChangedTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, IfValueChangedRaisedByTimerToAvoidInputLagInterval));
        _valueChangedTimer.Start();
        if (IfValueChangedRaisedByTimerUseWaitCursor)
            Mouse.OverrideCursor = Cursors.Wait;
    }

    /// <summary>
    /// Ends a waiting timer; with apply the waiting value is set and announced.
    /// </summary>
    private void StopValueChangedTimer(bool apply)
    {
        _valueChangedTimer?.Stop();

        if (IfValueChangedRaisedByTimerUseWaitCursor && Mouse.OverrideCursor == Cursors.Wait)
            Mouse.OverrideCursor = null;

        if (!_hasPendingValue)
            return;

        double? pending = _pendingValue;
        _hasPendingValue = false;
        _pendingValue = null;
        if (apply)
            SetValue(pending, true);
    }

    public bool IsValueChangedRaisedByTimerToAvoidInputLag { get; set; }

    /// <summary>
    /// While a change waits for the timer, Value still gives the previous value.
    /// </summary>
    public bool IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised { get; set; }

    /// <summary>
    /// Also the first change of a series waits for the timer.
    /// </summary>
    public bool IfValueChangedRaisedByTimerForceUsingInterval { get; set; }

    public bool IfValueChangedRaisedByTimerUseWaitCursor { get; set; }

    /// <summary>
    /// Milliseconds between two announced changes while dragging.
    /// </summary>
    public double IfValueChangedRaisedByTimerToAvoidInputLagInterval { get; set; } = 250d;

    private void Slider_DragStarted(object sender, DragStartedEventArgs e)
    {
        SliderDragStarted?.Invoke(this, e);
    }

    private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        StopValueChangedTimer(true);
        SliderDragCompleted?.Invoke(this, e);
    }

    private void StepValue(double step)
    {
        double current = Value ?? _minSlider;
        SetValue(Math.Clamp(Math.Round(current + step, _decimals), _minSlider, _maxSlider), true);
    }

    #endregion

    #region Text box

    private void TbValue_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter || e.Key == Key.Return)
        {
            CommitTextBox();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            UpdateTextBox();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Takes the typed value. Beyond the limits it widens them where the user may (up to the
    /// absolute limits), otherwise it is cut back to the limit and reported.
    /// </summary>
    private void CommitTextBox()
    {
        string oldText = ConvertValueToTextBoxOrEmpty(Value);
        string text = tbValue.Text;
        if (text == oldText)
            return;

        if (string.IsNullOrWhiteSpace(text))
        {
            SetValue(null, true);
            return;
        }

        double newValue;
        try
        {
            newValue = ParseValueFromTextBox(text);
        }
        catch (FormatException)
        {
            UpdateTextBox();
            return;
        }

        int minOrMaxError = -1;
        if (newValue < _minSlider)
        {
            if (MinMaxChangeableByUser && newValue >= AbsoluteMin)
                WithLockedDefaults(() => MinSlider = newValue);
            else
            {
                minOrMaxError = 1;
                newValue = MinMaxChangeableByUser ? AbsoluteMin : _minSlider;
                if (MinMaxChangeableByUser)
                    WithLockedDefaults(() => MinSlider = newValue);
            }
        }
        else if (newValue > _maxSlider)
        {
            if (MinMaxChangeableByUser && newValue <= AbsoluteMax)
                WithLockedDefaults(() => MaxSlider = newValue);
            else
            {
                minOrMaxError = 0;
                newValue = MinMaxChangeableByUser ? AbsoluteMax : _maxSlider;
                if (MinMaxChangeableByUser)
                    WithLockedDefaults(() => MaxSlider = newValue);
            }
        }

        SetValue(newValue, true);

        if (minOrMaxError >= 0 && ShowLimitWarnings)
        {
            string newText = ConvertValueToTextBox(newValue);
            if (ValueSliderShowMinMaxErrorMessageBoxHandler != null)
                ValueSliderShowMinMaxErrorMessageBoxHandler(this, Name, Description, Unit, text, newText, minOrMaxError, false);
            else
                ShowMinMaxErrorMessageBoxOverriddenImplementation(this, Name, Description, Unit, text, newText, minOrMaxError, false);
        }
    }

    private void WithLockedDefaults(Action action)
    {
        bool locked = LockDefaultMinMax;
        LockDefaultMinMax = true;
        try
        {
            action();
        }
        finally
        {
            LockDefaultMinMax = locked;
        }
    }

    /// <summary>
    /// The text the text box shows for a value.
    /// </summary>
    public string ConvertValueToTextBox(double value)
    {
        if (_valueConverterForTextBox != null)
            return _valueConverterForTextBox.Convert(value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?.ToString() ?? "";
        return UserInputFloat.ToString(value, _displayDecimals >= 0 ? _displayDecimals : _decimals);
    }

    private string ConvertValueToTextBoxOrEmpty(double? value)
    {
        return value.HasValue ? ConvertValueToTextBox(value.Value) : "";
    }

    /// <summary>
    /// The value of a text as the text box reads it. Throws a FormatException for text that is
    /// no number.
    /// </summary>
    public double ParseValueFromTextBox(string text)
    {
        if (_valueConverterForTextBox != null)
        {
            object converted = _valueConverterForTextBox.ConvertBack(text, typeof(double), null, System.Globalization.CultureInfo.CurrentCulture);
            if (converted is double d && !double.IsNaN(d))
                return d;
            throw new FormatException(text);
        }

        double value = double.NaN;
        if (!UserInputFloat.TryParse(text, ref value) || double.IsNaN(value))
            throw new FormatException(text);
        return value;
    }

    /// <summary>
    /// Tells the user that a value beyond the limits was cut back. minOrMaxError is 1 for the
    /// lower limit, 0 for the upper one. Unless doNotCallBeginInvoke is set, the message comes
    /// after the current input has been handled.
    /// </summary>
    public void ShowMinMaxErrorMessageBoxOverriddenImplementation(object sender, string senderName, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke)
    {
        string key = minOrMaxError == 1 ? "ValueSlider.MinError.Message" : minOrMaxError == 0 ? "ValueSlider.MaxError.Message" : "ValueSlider.MinMaxError.Message";
        string message = ConfigBase.Translation.StringFormat(key, string.IsNullOrEmpty(Description) ? senderName : Description, oldValueForDisplay, newValueForDisplay, Unit);

        if (doNotCallBeginInvoke)
            SolverenMessageBox.Show(message);
        else
            Dispatcher.BeginInvoke(new Action(() => SolverenMessageBox.Show(message)));
    }

    private void UpdateTextBox()
    {
        if (tbValue == null)
            return;
        tbValue.Text = ConvertValueToTextBoxOrEmpty(Value);
        if (TextBoxWidthDetection)
            UpdateTextBoxWidth();
    }

    /// <summary>
    /// Makes the text box wide enough for the widest text of the limits.
    /// </summary>
    public bool TextBoxWidthDetection
    {
        get => _textBoxWidthDetection;
        set
        {
            _textBoxWidthDetection = value;
            if (value)
                UpdateTextBoxWidth();
            else
                tbValue.ClearValue(WidthProperty);
        }
    }
    private bool _textBoxWidthDetection;

    private void UpdateTextBoxWidth()
    {
        string widest = new[] { ConvertValueToTextBox(_minSlider), ConvertValueToTextBox(_maxSlider), tbValue.Text }
            .OrderByDescending(s => s.Length).First();
        var formatted = new FormattedText(widest + "0", System.Globalization.CultureInfo.CurrentCulture, tbValue.FlowDirection,
            new Typeface(tbValue.FontFamily, tbValue.FontStyle, tbValue.FontWeight, tbValue.FontStretch), tbValue.FontSize, Brushes.Black,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        tbValue.Width = formatted.WidthIncludingTrailingWhitespace + tbValue.Padding.Left + tbValue.Padding.Right + tbValue.BorderThickness.Left + tbValue.BorderThickness.Right + 4;
    }

    public bool TextBoxAllignedToCenter
    {
        get => tbValue.TextAlignment == TextAlignment.Center;
        set => tbValue.TextAlignment = value ? TextAlignment.Center : TextAlignment.Right;
    }

    #endregion

    #region Look

    public string Description
    {
        get => txtDescription.Text;
        set
        {
            txtDescription.Text = value;
            txtDescription.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public string Unit
    {
        get => txtUnit.Text;
        set => txtUnit.Text = value;
    }

    public bool SliderVisible
    {
        get => gridSlider.Visibility == Visibility.Visible;
        set => gridSlider.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public bool TextBoxVisible
    {
        get => tbValue.Visibility == Visibility.Visible;
        set => tbValue.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public bool ButtonsVisible
    {
        get => btnDecrease.Visibility == Visibility.Visible;
        set
        {
            btnDecrease.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            btnIncrease.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Colour of the progress indicator while the value is the default value.
    /// </summary>
    public Color ColorForDefaultValue
    {
        get => _colorForDefaultValue;
        set
        {
            _colorForDefaultValue = value;
            UpdateColors();
        }
    }

    /// <summary>
    /// Colour of the progress indicator while the value differs from the default value.
    /// </summary>
    public Color ColorForNonDefaultValue
    {
        get => _colorForNonDefaultValue;
        set
        {
            _colorForNonDefaultValue = value;
            UpdateColors();
        }
    }

    private void UpdateColors()
    {
        if (rectProgress == null)
            return;
        bool isDefault = !DefaultValue.HasValue || Value == DefaultValue;
        rectProgress.Fill = new SolidColorBrush(isDefault ? _colorForDefaultValue : _colorForNonDefaultValue);
    }

    /// <summary>
    /// The horizontal position of the thumb's centre in the slider area.
    /// </summary>
    public double X
    {
        get
        {
            double value = Math.Clamp(Value ?? _minSlider, _minSlider, _maxSlider);
            double ratio = _maxSlider > _minSlider ? (value - _minSlider) / (_maxSlider - _minSlider) : 0d;
            if (Slider.Template?.FindName("PART_Track", Slider) is Track track && track.Thumb != null && track.ActualWidth > 0)
            {
                double thumbWidth = track.Thumb.ActualWidth;
                Point trackOrigin = track.TranslatePoint(new Point(0, 0), gridSlider);
                return trackOrigin.X + thumbWidth / 2 + ratio * (track.ActualWidth - thumbWidth);
            }
            return ratio * gridSlider.ActualWidth;
        }
    }

    private void OnVisualRepresentationChanged()
    {
        if (_progressIndicatorEnabled && rectProgress != null && !_rangeBarShown)
            rectProgress.Width = Math.Max(0, X);
        UpdateVisualRepresentation?.Invoke(this);
    }

    // set once the bar shows a range (see ValueSliderAdapter.ChangeRangeProgressBar)
    protected bool _rangeBarShown;

    protected void SetProgressIndicator(bool enabled)
    {
        _progressIndicatorEnabled = enabled;
        rectProgress.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
    }

    #endregion

    #region Focus and mouse wheel

    public bool AllowMouseWheelWithoutFocus { get; set; }

    /// <summary>
    /// Not used by the slider itself: the key under which the hosting tool offers earlier values
    /// for the text box.
    /// </summary>
    public string AutoCompleteContext { get; set; }

    public bool AutoCompleteContextIsMaterialDependent { get; set; }

    public bool? IsActualySliderElementFocused => Slider?.IsFocused;

    public bool? FocusActualSliderElement() => Slider?.Focus();

    public bool IsSliderVisibleForMouseWheelScrolling
    {
        get
        {
            if (Slider == null || !Slider.IsVisible)
                return false;
            Window window = Window.GetWindow(Slider);
            return window != null && window.Visibility == Visibility.Visible;
        }
    }

    public void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (e.Handled || !IsEnabled)
            return;
        if (!AllowMouseWheelWithoutFocus && !IsKeyboardFocusWithin)
            return;
        if (!IsSliderVisibleForMouseWheelScrolling)
            return;

        DoMouseWheelEvent(e.Delta);
        e.Handled = true;
    }

    /// <summary>
    /// One wheel notch moves the value by SmallChange; with Ctrl by LargeChange, with Shift by a
    /// tenth of SmallChange (where allowed).
    /// </summary>
    public void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true)
    {
        if (delta == 0)
            return;

        double step = SmallChange;
        if (allowCTRLSHIFTHotkeysForSpeed)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                step = LargeChange;
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                step = SmallChange / 10d;
        }
        StepValue(Math.Sign(delta) * step);
    }

    #endregion

    #region Limits menu

    private void GridMain_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (!MinMaxChangeableByUser)
        {
            e.Handled = true;
            return;
        }

        double value = Value ?? _minSlider;
        _miReset.Header = ConfigBase.Translation["ValueSlider.MenuItem.Reset"];
        _miExpandLow.Header = ConfigBase.Translation["ValueSlider.MenuItem.ExpandLow"];
        _miExpandHigh.Header = ConfigBase.Translation["ValueSlider.MenuItem.ExpandHigh"];
        _miCutLow.Header = ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutLowAtValue", tbValue.Text);
        _miCutHigh.Header = ConfigBase.Translation.StringFormat("ValueSlider.MenuItem.CutHighAtValue", tbValue.Text);

        _miReset.Visibility = ToVisibility(_minSlider != DefaultMin || _maxSlider != DefaultMax);
        _miExpandLow.Visibility = ToVisibility(!double.IsInfinity(AbsoluteMin) && _minSlider > AbsoluteMin);
        _miExpandHigh.Visibility = ToVisibility(!double.IsInfinity(AbsoluteMax) && _maxSlider < AbsoluteMax);
        _miCutLow.Visibility = ToVisibility(Value.HasValue && value > _minSlider);
        _miCutHigh.Visibility = ToVisibility(Value.HasValue && value < _maxSlider);

        ContextMenuOpened?.Invoke(this, e);

        if (!e.Handled && _menu.Items.OfType<MenuItem>().All(i => i.Visibility != Visibility.Visible))
            e.Handled = true;
    }

    private static Visibility ToVisibility(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    protected MenuItem GetMenuItem(ValueSliderAdapter.MenuItems item)
    {
        return item switch
        {
            ValueSliderAdapter.MenuItems.Reset => _miReset,
            ValueSliderAdapter.MenuItems.ExpandLow => _miExpandLow,
            ValueSliderAdapter.MenuItems.ExpandHigh => _miExpandHigh,
            ValueSliderAdapter.MenuItems.CutLow => _miCutLow,
            _ => _miCutHigh
        };
    }

    private void MenuItemReset_Click(object sender, RoutedEventArgs e)
    {
        if (ExpandResetClicked != null)
        {
            ExpandResetClicked(this, e);
            return;
        }
        WithLockedDefaults(() =>
        {
            _minSlider = Math.Min(_minSlider, DefaultMin);
            _maxSlider = Math.Max(_maxSlider, DefaultMax);
            MinSlider = DefaultMin;
            MaxSlider = DefaultMax;
        });
        KeepValueInLimits();
    }

    private void MenuItemExpandLow_Click(object sender, RoutedEventArgs e)
    {
        if (ExpandLowClicked != null)
        {
            ExpandLowClicked(this, e);
            return;
        }
        WithLockedDefaults(() => MinSlider = AbsoluteMin);
    }

    private void MenuItemExpandHigh_Click(object sender, RoutedEventArgs e)
    {
        if (ExpandHighClicked != null)
        {
            ExpandHighClicked(this, e);
            return;
        }
        WithLockedDefaults(() => MaxSlider = AbsoluteMax);
    }

    private void MenuItemCutLow_Click(object sender, RoutedEventArgs e)
    {
        if (CutLowClicked != null)
        {
            CutLowClicked(this, e);
            return;
        }
        if (Value.HasValue)
            WithLockedDefaults(() => MinSlider = Value.Value);
    }

    private void MenuItemCutHigh_Click(object sender, RoutedEventArgs e)
    {
        if (CutHighClicked != null)
        {
            CutHighClicked(this, e);
            return;
        }
        if (Value.HasValue)
            WithLockedDefaults(() => MaxSlider = Value.Value);
    }

    /// <summary>
    /// After the limits moved, a value outside them is set to the nearest limit.
    /// </summary>
    private void KeepValueInLimits()
    {
        if (Value.HasValue && (Value.Value < _minSlider || Value.Value > _maxSlider))
            SetValue(Math.Clamp(Value.Value, _minSlider, _maxSlider), true);
    }

    #endregion
}
