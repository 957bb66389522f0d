/*
 * Hosts a WPF ValueSlider on a Windows Forms ToolStrip by wrapping it in an ElementHost, and
 * exposes the IValueSlider surface from there. Nearly every member forwards straight to the
 * wrapped slider. A few also keep the host item's own Enabled, Visible, Width or ToolTipText in
 * step with it. The slider's ValueChanged is re-raised with the host as sender, so listeners see
 * the tool strip item rather than the inner control. AddValueSliderToPanel moves the slider out of
 * the host into a WPF panel, and the forwarding members keep reaching that same instance
 * afterwards.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class ValueSliderForWindowsFormsToolStrip : System.Windows.Forms.ToolStripControlHost, IValueSlider
    {
        /// <summary>
        /// Initialize the tool strip host with a ValueSlider
        /// </summary>
        public ValueSliderForWindowsFormsToolStrip()
            : base(new ElementHost())
        {
            // The base constructor was given an ElementHost, so base.Control is that host; the
            // slider is made its child before the event is wired.
            ElementHost elementHost = base.Control as ElementHost;
            vs = new ValueSlider();
            elementHost.Child = vs;
            vs.ValueChanged += vs_ValueChanged;
        }
        private ValueSlider vs;

        public event ValueSliderChangedEventHandler ValueChanged;

        /// <summary>
        /// Passes the slider's own event args through unchanged but substitutes this as sender; the
        /// null check skips raising when nobody has subscribed.
        /// </summary>
        private void vs_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        /// <summary>
        /// Whether this call raises ValueChanged is decided inside the slider from
        /// raiseEventChanged.
        /// </summary>
        public void ConfigureSlider(double minValue, double maxValue, double? currentValue, bool raiseEventChanged, double? CustomStepSize=null, int? CustomDecimals=null)
        {
            vs.ConfigureSlider(minValue, maxValue, currentValue, raiseEventChanged, CustomStepSize, CustomDecimals);
        }

        /// <summary>
        /// Hidden keeps the Forms designer from writing these values into generated code, since
        /// they live on a slider created at runtime.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double? Value
        {
            get { return vs.Value; }
            set { vs.Value = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MinSlider
        {
            get { return vs.MinSlider; }
            set { vs.MinSlider = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MaxSlider
        {
            get { return vs.MaxSlider; }
            set { vs.MaxSlider = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool IsEnabled
        {
            // Reports enabled only when both the host item and the slider are enabled; the setter
            // writes both so they agree again.
            get { return base.Enabled && vs.IsEnabled; }
            set { vs.IsEnabled = value; base.Enabled = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AutoCompleteContextIsMaterialDependent
        {
            get { return vs.AutoCompleteContextIsMaterialDependent; }
            set { vs.AutoCompleteContextIsMaterialDependent = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string AutoCompleteContext
        {
            get { return vs.AutoCompleteContext; }
            set { vs.AutoCompleteContext = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double? DefaultValue
        {
            get { return vs.DefaultValue; }
            set { vs.DefaultValue = value; }
        }

        /// <summary>
        /// Reads the host item's Focused flag; focus of the inner WPF element is reported
        /// separately by IsActualySliderElementFocused.
        /// </summary>
        public new bool IsFocused { get { return base.Focused; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowMouseWheelWithoutFocus
        {
            get { return vs.AllowMouseWheelWithoutFocus; }
            set { vs.AllowMouseWheelWithoutFocus = value; }
        }

        public bool? IsActualySliderElementFocused
        {
            get { return vs.IsActualySliderElementFocused; }
        }

        public bool? FocusActualSliderElement()
        {
            return vs.FocusActualSliderElement();
        }

        /// <summary>
        /// Hides the base Focus and instead asks the WPF slider to take focus, returning its
        /// result.
        /// </summary>
        public new bool Focus()
        {
            return vs.Focus();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Windows.Visibility Visibility
        {
            // A hidden host item always reports Collapsed, whatever the slider's own value; in the
            // setter only Visible shows the item, so both Hidden and Collapsed remove the whole
            // item from the strip.
            get { if (!base.Visible) return Visibility.Collapsed; else return vs.Visibility; }
            set { vs.Visibility = value; if (value == Visibility.Visible) base.Visible = true; else base.Visible = false; }
        }

        public bool IsSliderVisibleForMouseWheelScrolling
        {
            get { return vs.IsSliderVisibleForMouseWheelScrolling; }
        }

        /// <summary>
        /// Mouse wheel event for ValueSlider
        /// </summary>
        public void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Lets outside code route wheel events to the slider with the original sender and
            // args.
            vs.ValueSlider_MouseWheel(sender, e);
        }

        /// <summary>
        /// Applies a wheel delta without a real mouse event.
        /// </summary>
        public void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true)
        {
            vs.DoMouseWheelEvent(delta, allowCTRLSHIFTHotkeysForSpeed);
        }

        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            System.Drawing.Size ret = base.GetPreferredSize(constrainingSize);
            // Widens the preferred size to the slider's MinWidth, truncated by the cast: base
            // width 60 and MinWidth 80.4 give 80. A zero base width is left alone, and a NaN
            // MinWidth fails the comparison so nothing changes.
            if (ret.Width > 0 && vs.MinWidth > ret.Width)
            {
                ret.Width = (int)vs.MinWidth;
            }
            return ret;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Description
        {
            get { return vs.Description; }
            set { vs.Description = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new string ToolTipText
        {
            get
            {
                return base.ToolTipText;
            }
            set
            {
                base.ToolTipText = value;
                // Only the host item's text is read back, but the value is mirrored onto the
                // slider's WPF ToolTip as well.
                vs.ToolTip = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Unit
        {
            get { return vs.Unit; }
            set { vs.Unit = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MinWidth
        {
            get { return vs.MinWidth; }
            // Also grows the host item if it is narrower: Width 50 and value 120.7 give Width 120.
            // NaN is skipped.
            set { vs.MinWidth = value; if (this.Width < value && !double.IsNaN(value)) this.Width = (int)value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MaxWidth
        {
            get { return vs.MaxWidth; }
            // Mirror of MinWidth: shrinks the host item when it is wider than the new maximum.
            set { vs.MaxWidth = value;  if (this.Width > value && !double.IsNaN(value)) this.Width = (int)value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new int Decimals
        {
            get { return vs.Decimals; }
            set { vs.Decimals = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AbsoluteMin
        {
            // The null-conditional yields NaN when no slider exists, and the setter then does
            // nothing.
            get { return vs?.AbsoluteMin ?? double.NaN; }
            set { if (vs != null) vs.AbsoluteMin = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double AbsoluteMax
        {
            get { return vs?.AbsoluteMax ?? double.NaN; }
            set { if (vs != null) vs.AbsoluteMax = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool MinMaxChangeableByUser
        {
            // Falls back to false when no slider exists.
            get { return vs?.MinMaxChangeableByUser ?? false; }
            set { if (vs != null) vs.MinMaxChangeableByUser = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SmallChange
        {
            get { return vs?.SmallChange ?? double.NaN; }
            set { if (vs != null) vs.SmallChange = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double LargeChange
        {
            get { return vs?.LargeChange ?? double.NaN; }
            set { if (vs != null) vs.LargeChange = value; }
        }




        /// <summary>
        /// Gives direct access to the wrapped slider for members not forwarded here.
        /// </summary>
        public ValueSlider ValueSlider
        {
            get { return vs; }
        }

        /// <summary>
        /// Removes the slider from the ToolStrip host and adds it to the given panel
        /// </summary>
        /// <param name="panel"></param>
        public void AddValueSliderToPanel(Panel panel)
        {
            (base.Control as ElementHost).Child = null; 

            //make margin bigger to offset the removal of the spinner
            vs.Margin = new Thickness(-2, 0, -2, 0);

            // The host's child was cleared first because a WPF element can have only one logical
            // parent. The host item stays on the strip but is empty.
            panel.Children.Add(vs);
        }

        public void CommitState(ValueSliderState state)
        {
            // A null state is ignored rather than passed on.
            if (vs != null && state != null)
                vs.CommitState(state);
        }
    }
}
