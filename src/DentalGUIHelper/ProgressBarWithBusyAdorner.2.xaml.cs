/*
 * Combines a standard ProgressBar and a BizzySpinner inside one RangeBase control whose template
 * comes from its own "spinnerTemplate" resource. Minimum, Maximum and Value are mirrored onto the
 * template's ProgressBar. The spinner's brushes, spin flag, rate and spacing are forwarded from
 * dependency properties on this control. Template parts are looked up by name on every access and
 * are null until the template is applied, so each change callback skips forwarding while a part is
 * missing, and the Loaded handler copies every current value across. IsIndeterminate switches
 * between an indeterminate bar with the spinner hidden and a visible, spinning spinner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for ProgressBarWithBusyAdorner.xaml
    /// </summary>
    public partial class ProgressBarWithBusyAdorner : RangeBase
    {
        #region Depedency properties
        /// <summary>
        /// Defaults to true. UpdateState writes this property from IsIndeterminate, so an explicit
        /// value is replaced whenever that state is applied again, including at Loaded.
        /// </summary>
        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Spin.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SpinProperty =
        DependencyProperty.Register("Spin", typeof(bool), typeof(ProgressBarWithBusyAdorner), new FrameworkPropertyMetadata(true, OnSpinChanged));

        /// <summary>
        /// Forwards the new value only when the spinner part already exists; otherwise the Loaded
        /// handler supplies it later.
        /// </summary>
        private static void OnSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner spw = (ProgressBarWithBusyAdorner)d;
            if (spw.BizzySpinner != null)
            {
                spw.BizzySpinner.Spin = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Last fallback for the tail brush, used when neither TailBrush nor the
        /// ProgressBarSpinnerTailBrush resource yields a brush; each instance converts its own
        /// brush from the hex string.
        /// </summary>
        public readonly Brush DefaultTailBrush = (Brush)new BrushConverter().ConvertFrom("#6319A9");
        /// <summary>
        /// Last fallback for the leader brush, used after LeaderBrush and the
        /// ProgressBarSpinnerLeaderBrush resource.
        /// </summary>
        public readonly Brush DefaultLeaderBrush = (Brush)new BrushConverter().ConvertFrom("#6319A9");

        public ProgressBarWithBusyAdorner()
        {
            InitializeComponent();
            // Has to follow InitializeComponent, which fills Resources; the named part lookups
            // below depend on this template.
            Template = (ControlTemplate)Resources["spinnerTemplate"];
            // Values set before the template parts exist are not forwarded by the change
            // callbacks, so Loaded pushes all of them across in one pass.
            Loaded += ProgressBarWithBusyAdorner_Loaded;
        }
        private void ProgressBarWithBusyAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the range and value that may have been set before the bar part could be
            // found.
            if (ProgressBar != null)
            {
                ProgressBar.Minimum = Minimum;
                ProgressBar.Maximum = Maximum;
                ProgressBar.Value = Value;
            }

            if (BizzySpinner != null)
            {
                // Brush priority: an explicit LeaderBrush, then the ProgressBarSpinnerLeaderBrush
                // resource found from this element, then DefaultLeaderBrush; OnLeaderBrushChanged
                // uses the same order.
                if (LeaderBrush != null)
                {
                    BizzySpinner.LeaderBrush = LeaderBrush;
                }
                else if (SpinnerLeaderBrushFromStyle != null)
                {
                    BizzySpinner.LeaderBrush = SpinnerLeaderBrushFromStyle;
                }
                else
                {
                    BizzySpinner.LeaderBrush = DefaultLeaderBrush; // Defaults
                }

                // Same priority for the tail brush, matching OnTailBrushChanged.
                if (TailBrush != null)
                {
                    BizzySpinner.TailBrush = TailBrush;
                }
                else if (SpinnerTailBrushFromStyle != null)
                {
                    BizzySpinner.TailBrush = SpinnerTailBrushFromStyle;
                }
                else
                {
                    BizzySpinner.TailBrush = DefaultTailBrush; // Defaults
                }


                // Spin is copied here, but UpdateState, called next, sets it again from
                // IsIndeterminate.
                BizzySpinner.Spin = Spin;
                BizzySpinner.SpinRate = SpinRate;
                BizzySpinner.SpinnerSpace = SpinnerSpace;
                UpdateState();
            }
        }
        /// <summary>
        /// The base handler runs first, then the new bound goes to the inner bar, so both controls
        /// keep the same range once the template exists.
        /// </summary>
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            if (ProgressBar != null)
            {
                ProgressBar.Maximum = newMaximum;
            }
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            if (ProgressBar != null)
            {
                ProgressBar.Minimum = newMinimum;
            }
        }

        /// <summary>
        /// Forwarding each change keeps the visible bar in step with this control's Value; before
        /// the part exists, the Loaded handler does the copy instead.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (ProgressBar != null)
            {
                ProgressBar.Value = newValue;
            }
        }

        protected System.Windows.Controls.ProgressBar ProgressBar
        {
            // FindName searches the template as applied to this instance, so the result is null
            // before the template is applied; each access repeats the search.
            get { return Template.FindName("pb", this) as System.Windows.Controls.ProgressBar; }
        }
        protected BizzySpinner BizzySpinner
        {
            get { return Template.FindName("bizzySpinner", this) as BizzySpinner; }
        }
        protected Brush SpinnerLeaderBrushFromStyle
        {
            // TryFindResource searches up through element and application resources and returns
            // null when the key is absent, so a style or theme can supply the brush without
            // setting the property.
            get { return TryFindResource("ProgressBarSpinnerLeaderBrush") as Brush; }
        }
        protected Brush SpinnerTailBrushFromStyle
        {
            get { return TryFindResource("ProgressBarSpinnerTailBrush") as Brush; }
        }

        public Brush LeaderBrush
        {
            get { return (Brush)GetValue(LeaderBrushProperty); }
            set { SetValue(LeaderBrushProperty, value); }
        }
        public static readonly DependencyProperty LeaderBrushProperty =
            DependencyProperty.Register("LeaderBrush", typeof(Brush), typeof(ProgressBarWithBusyAdorner), new FrameworkPropertyMetadata(null, OnLeaderBrushChanged));

        /// <summary>
        /// Setting LeaderBrush back to null does not clear the spinner's brush; the spinner falls
        /// back to the style resource or to the default.
        /// </summary>
        private static void OnLeaderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner spw = (ProgressBarWithBusyAdorner)d;
            if (spw.BizzySpinner != null)
            {
                Brush lb = (Brush)e.NewValue;
                if (lb != null)
                {
                    spw.BizzySpinner.LeaderBrush = lb;
                }
                else if (spw.SpinnerLeaderBrushFromStyle != null)
                {
                    spw.BizzySpinner.LeaderBrush = spw.SpinnerLeaderBrushFromStyle;
                }
                else
                {
                    spw.BizzySpinner.LeaderBrush = spw.DefaultLeaderBrush; // Defaults
                }
            }
        }

        public Brush TailBrush
        {
            get { return (Brush)GetValue(TailBrushProperty); }
            set { SetValue(TailBrushProperty, value); }
        }
        public static readonly DependencyProperty TailBrushProperty =
            DependencyProperty.Register("TailBrush", typeof(Brush), typeof(ProgressBarWithBusyAdorner), new FrameworkPropertyMetadata(null, OnTailBrushChanged));

        /// <summary>
        /// Mirrors OnLeaderBrushChanged for the tail brush, including the fallback when the new
        /// value is null.
        /// </summary>
        private static void OnTailBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner spw = (ProgressBarWithBusyAdorner)d;
            if (spw.BizzySpinner != null)
            {
                Brush lb = (Brush)e.NewValue;
                if (lb != null)
                {
                    spw.BizzySpinner.TailBrush = lb;
                }
                else if (spw.SpinnerTailBrushFromStyle != null)
                {
                    spw.BizzySpinner.TailBrush = spw.SpinnerTailBrushFromStyle;
                }
                else
                {
                    spw.BizzySpinner.TailBrush = spw.DefaultTailBrush; // Defaults
                }
            }
        }

        public double SpinRate
        {
            get { return (double)GetValue(SpinRateProperty); }
            set { SetValue(SpinRateProperty, value); }
        }
        /// <summary>
        /// Defaults to 1.0 and is forwarded unchanged; no range is enforced here.
        /// </summary>
        public static readonly DependencyProperty SpinRateProperty =
                DependencyProperty.Register("SpinRate", typeof(double), typeof(ProgressBarWithBusyAdorner),
                            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnSpinRatePropertyChanged));
        private static void OnSpinRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner spw = (ProgressBarWithBusyAdorner)d;
            if (spw.BizzySpinner != null)
            {
                spw.BizzySpinner.SpinRate = (double)e.NewValue;
            }
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
        /// <summary>
        /// Defaults to false, so after Loaded the spinner is visible and spinning unless this
        /// property is set.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty =
                DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBarWithBusyAdorner), new FrameworkPropertyMetadata(false, OnIsIndeterminateChanged));
        private static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProgressBarWithBusyAdorner)d).UpdateState();
        }

        /// <summary>
        /// Called on IsIndeterminate changes and at the end of Loaded, with each part checked
        /// separately because either may be missing. True gives an indeterminate bar, a collapsed
        /// spinner and Spin false; false gives a determinate bar, a visible spinner and Spin true.
        /// </summary>
        private void UpdateState()
        {
            if (ProgressBar != null)
            {
                ProgressBar.IsIndeterminate = IsIndeterminate;
            }
            if (BizzySpinner != null)
            {
                BizzySpinner.Visibility = IsIndeterminate ? Visibility.Collapsed : Visibility.Visible;
                // Writing Spin goes through OnSpinChanged, which forwards the value to the
                // spinner.
                this.Spin = !IsIndeterminate;
            }
        }

        public double SpinnerSpace
        {
            get
            {
                return (double) GetValue(SpinnerSpaceProperty);
            }
            set
            {
                SetValue(SpinnerSpaceProperty, value);
            }
        }
        /// <summary>
        /// Defaults to 2.0. It is forwarded to the spinner on change once the template part exists;
        /// until then, Loaded copies it across.
        /// </summary>
        public static readonly DependencyProperty SpinnerSpaceProperty =
                DependencyProperty.Register("SpinnerSpace", typeof(double), typeof(ProgressBarWithBusyAdorner),
                            new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.None, OnSpinnerSpacePropertyChanged));
        private static void OnSpinnerSpacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner spw = (ProgressBarWithBusyAdorner)d;
            if (spw.BizzySpinner != null)
            {
                spw.BizzySpinner.SpinnerSpace = (double)e.NewValue;
            }
        }
        #endregion
    }
}
