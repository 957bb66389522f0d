/*
 * A user control that edits an ARGB color with four sliders and a hex text box, shows the color in
 * a swatch and raises ColorPickerValueChanged. Slider moves go through ValueSliderChanged. The
 * Value setter writes the sliders while a counter mutes their change events, then refreshes and
 * notifies once. Text from lost focus, the Enter command or a paste is checked and normalized to
 * #AARRGGBB by SetHTMLColor and fed back through Value. Bad text shows a warning that a
 * DispatcherTimer hides again.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DentalGUIHelper {
    public partial class ColorPicker : UserControl {

        public event ColorPickerValueChangedHandler ColorPickerValueChanged;

        ICommand _KeyEnterDownCommand;
        public ICommand KeyEnterDownCommand { get { return _KeyEnterDownCommand; } }

        /// <summary>
        /// Legt den Text im Header der Groupbox fest bzw. gibt ihn zurück.
        /// </summary>
        public string ColorPickerDescription {
            get { return lName.Header.ToString(); }
            set { lName.Header = value; }
        }

        /// <summary>
        /// This is a counter rather than a flag, so nested Value sets only re-enable slider events
        /// after the outermost one finishes.
        /// </summary>
        int _IgnoreValueChangedEvents;
        public Boolean IgnoreValueChangedEvents { get { return _IgnoreValueChangedEvents > 0; } }

        public Color Value {
            get {
                // An empty slider counts as 0, and each double is truncated to a byte.
                return Color.FromArgb((byte)vsAlpha.Value.GetValueOrDefault(0d), (byte)vsRedFraction.Value.GetValueOrDefault(0d), (byte)vsGreenFraction.Value.GetValueOrDefault(0d), (byte)vsBlueFraction.Value.GetValueOrDefault(0d));
            }
            set {
                Boolean changed = false;
                try {
                    // Each slider write below would otherwise fire ValueSliderChanged and report a
                    // half-updated color. A slider is only rewritten when it is empty or its byte
                    // differs.
                    _IgnoreValueChangedEvents++;
                    if (!vsAlpha.Value.HasValue || (byte)vsAlpha.Value.Value != value.A) {
                        vsAlpha.Value = value.A;
                        changed = true;
                    }
                    if (!vsRedFraction.Value.HasValue || (byte)vsRedFraction.Value.Value != value.R) {
                        vsRedFraction.Value = value.R;
                        changed = true;
                    }
                    if (!vsGreenFraction.Value.HasValue || (byte)vsGreenFraction.Value.Value != value.G) {
                        vsGreenFraction.Value = value.G;
                        changed = true;
                    }
                    if (!vsBlueFraction.Value.HasValue || (byte)vsBlueFraction.Value.Value != value.B) {
                        vsBlueFraction.Value = value.B;
                        changed = true;
                    }
                }
                finally {
                    // The counter is released in finally even if a slider assignment throws. After
                    // that, the swatch and the event fire at most once per set.
                    _IgnoreValueChangedEvents -= 1;
                    if (changed) {
                        UpdateColorToUIPresenter();
                        OnColorPickerValueChanged(Value);
                    }
                }
            }
        }

        public ColorPicker() {
            if (_KeyEnterDownCommand == null) {
                _KeyEnterDownCommand = new RelayCommand(CommandBindingKeyEnterDownCommand_Executed);
            }
            InitializeComponent();
            DataContext = this;
            UpdateColorToUIPresenter();
            _removeWrongStringFormatWarningTimer = new DispatcherTimer();
            _removeWrongStringFormatWarningTimer.Tick += _removeWrongStringFormatWarningTimer_Tick;
            // Once started, the timer hides the warning after 3 seconds and stops itself.
            _removeWrongStringFormatWarningTimer.Interval = new TimeSpan(0, 0, 3);
        }

        DispatcherTimer _removeWrongStringFormatWarningTimer;
        Boolean _timerIsRunning;
        void _removeWrongStringFormatWarningTimer_Tick(object sender, EventArgs e) {
            tbWarning.Visibility = Visibility.Hidden;
            _removeWrongStringFormatWarningTimer.Stop();
            _timerIsRunning = false;
        }

        void ValueSliderChanged(object sender, RoutedPropertyChangedEventArgs<Double?> e) {
            // Slider events can fire during InitializeComponent, before every named slider field
            // is assigned.
            if (vsAlpha == null || vsRedFraction == null || vsGreenFraction == null || vsBlueFraction == null) {
                return;
            }
            if (!IgnoreValueChangedEvents) {
                // A real slider change hides any pending format warning at once by running the
                // tick handler directly.
                if (_timerIsRunning) {
                    _removeWrongStringFormatWarningTimer_Tick(null, null);
                }
                UpdateColorToUIPresenter();
                OnColorPickerValueChanged(Value);
            }
        }

        void UpdateColorToUIPresenter() {
            UpdateColorToUIPresenter((byte)vsAlpha.Value.GetValueOrDefault(0d), (byte)vsRedFraction.Value.GetValueOrDefault(0d), (byte)vsGreenFraction.Value.GetValueOrDefault(0d), (byte)vsBlueFraction.Value.GetValueOrDefault(0d));
        }
        void UpdateColorToUIPresenter(byte a, byte r, byte g, byte b) {
            // The text box may not exist yet while sliders fire during initialization.
            if (tbHTMLColor == null) {
                return;
            }
            System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb(a, r, g, b);
            // For example, a=255, r=0, g=128, b=16 gives "#FF008010".
            String html = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
            tbHTMLColor.Text = html;
            colorPresenter.Fill = new System.Windows.Media.SolidColorBrush(c);
        }

        void OnColorPickerValueChanged(Color newColor) {
            if (ColorPickerValueChanged != null) {
                ColorPickerValueChanged(this, newColor);
            }
        }


        void SetHTMLColor(String text) {

            // The text may have an optional '#' followed by exactly 6 or 8 hex digits. On a
            // mismatch, only the warning is shown, and the timer is restarted. The sliders and the
            // text are left unchanged.
            if (!Regex.IsMatch(text, "^#?(([0-9a-fA-F]{8})|([0-9a-fA-F]{6}))$", RegexOptions.CultureInvariant)) {
                tbWarning.Visibility = Visibility.Visible;
                _removeWrongStringFormatWarningTimer.Start();
                _timerIsRunning = true;
                return;
            }

            // Normalizes to #AARRGGBB, and a missing alpha becomes FF. "00FF00" becomes
            // "#FF00FF00", "#00FF00" (7 chars) becomes "#FF00FF00", and "12345678" becomes
            // "#12345678".
            if (!text.StartsWith("#")) {
                if (text.Count() == 6) {
                    tbHTMLColor.Text = "#FF" + text;
                }
                else {
                    tbHTMLColor.Text = "#" + text;
                }
            }
            else {
                if (text.Count() == 7) {
                    tbHTMLColor.Text = text.Replace("#", "#FF");
                }
                else {
                    tbHTMLColor.Text = text;
                }
            }
            // The normalized text is parsed and assigned through Value. This updates the sliders
            // and swatch and raises the event only if some channel differs.
            this.Value = System.Drawing.ColorTranslator.FromHtml(tbHTMLColor.Text);
        }

        void ProcessTextBox() {
            SetHTMLColor(tbHTMLColor.Text);
        }

        void tbHTMLColor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            ProcessTextBox();
        }
        void CommandBindingKeyEnterDownCommand_Executed(Object o) {
            ProcessTextBox();
        }

        private void tbHTMLColor_Pasting(object sender, DataObjectPastingEventArgs e) {
            if (e.DataObject.GetDataPresent(typeof(String))) {
                String text = (String)e.DataObject.GetData(typeof(String));
                // A paste equal to the current text, ignoring case, is not reprocessed.
                if (!String.Equals(tbHTMLColor.Text, text, StringComparison.InvariantCultureIgnoreCase)) {
                    SetHTMLColor(text);
                }
            }
            // The paste itself is always cancelled. The box therefore only takes pasted text
            // through SetHTMLColor, which writes it only when it is valid.
            e.CancelCommand();
        }
    }
}
