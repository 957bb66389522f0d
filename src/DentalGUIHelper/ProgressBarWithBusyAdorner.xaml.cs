/*
 * Wraps a ProgressBar and a BizzySpinner, taken from the "spinnerTemplate" resource, behind one
 * RangeBase so callers set Minimum, Maximum, Value and the spinner settings on the outer control
 * only. Each setting is copied to the matching inner part when it changes. The parts are looked up
 * in the applied template on every access and may not exist yet, so changes made before then are
 * skipped there and the Loaded handler pushes all current values at once. Spinner brushes fall
 * back from the local property to a theme resource to a built-in default. IsIndeterminate switches
 * between the spinning spinner and an indeterminate bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for ProgressBarWithBusyAdorner.xaml
    /// </summary>
    public partial class ProgressBarWithBusyAdorner : RangeBase
    {
        /// <summary>
        /// Defaults to true. UpdateState also writes this property, so it ends up false whenever
        /// IsIndeterminate is true and true otherwise, replacing any value set earlier.
        /// </summary>
        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register(
                "Spin",
                typeof(bool),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(true, OnSpinChanged)
            );
        public bool Spin
        {
            get => (bool)GetValue(SpinProperty);
            set => SetValue(SpinProperty, value);
        }
        /// <summary>
        /// Forwards the new value to the spinner once it exists; before that the value is only
        /// stored, and the Loaded handler copies it later.
        /// </summary>
        private static void OnSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyAdorner = (ProgressBarWithBusyAdorner)d;
            if (busyAdorner.BizzySpinner != null)
            {
                busyAdorner.BizzySpinner.Spin = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Last fallbacks for the tail and leader colours when neither the brush property nor its
        /// style resource provides one; both are parsed from the same colour string.
        /// </summary>
        public readonly Brush DefaultTailBrush =
            (Brush)new BrushConverter().ConvertFrom("#6319A9");
        public readonly Brush DefaultLeaderBrush =
            (Brush)new BrushConverter().ConvertFrom("#6319A9");
        public ProgressBarWithBusyAdorner()
        {
            InitializeComponent();
            // Because it is a local value, this template takes precedence over any Template set by
            // a style. The ProgressBar and BizzySpinner properties rely on the parts named "pb"
            // and "bizzySpinner" existing in it.
            Template = (ControlTemplate)Resources["spinnerTemplate"];
            // By the Loaded event the template has been applied, so this is where initial values
            // reach the inner parts.
            Loaded += ProgressBarWithBusyAdorner_Loaded;
        }

        /// <summary>
        /// Pushes every current value to the inner parts, because property callbacks that ran
        /// before the template was applied found no parts and did nothing.
        /// </summary>
        private void ProgressBarWithBusyAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            if (ProgressBar != null)
            {
                // Minimum and Maximum are set first so that Value is coerced against the final
                // range rather than the ProgressBar's earlier one.
                ProgressBar.Minimum = this.Minimum;
                ProgressBar.Maximum = this.Maximum;
                ProgressBar.Value = this.Value;
            }

            if (BizzySpinner != null)
            {
                // Brush precedence, also used by OnLeaderBrushChanged: an explicit LeaderBrush,
                // else a brush found under the ProgressBarSpinnerLeaderBrush resource key, else
                // DefaultLeaderBrush.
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
                    BizzySpinner.LeaderBrush = DefaultLeaderBrush;
                }

                // The same three-step precedence applies to the tail brush, using
                // ProgressBarSpinnerTailBrush and DefaultTailBrush.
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
                    BizzySpinner.TailBrush = DefaultTailBrush;
                }

                BizzySpinner.Spin = Spin;
                BizzySpinner.SpinRate = SpinRate;
                BizzySpinner.SpinnerSpace = SpinnerSpace;
                // Runs last, so the visibility and Spin derived from IsIndeterminate override the
                // Spin value copied just above.
                UpdateState();
            }
        }
        /// <summary>
        /// Mirrors the RangeBase maximum onto the inner ProgressBar; OnMinimumChanged and
        /// OnValueChanged do the same for their own values.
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

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (ProgressBar != null)
            {
                ProgressBar.Value = newValue;
            }
        }

        /// <summary>
        /// Found by name in the applied template on each access and never cached; the result is
        /// null when no ProgressBar named "pb" is found.
        /// </summary>
        protected System.Windows.Controls.ProgressBar ProgressBar
        {
            get
            {
                return Template.FindName("pb", this) as System.Windows.Controls.ProgressBar;
            }
        }

        /// <summary>
        /// The same per-access lookup for the part named "bizzySpinner"; every caller checks the
        /// result for null.
        /// </summary>
        protected BizzySpinner BizzySpinner
        {
            get
            {
                return Template.FindName("bizzySpinner", this) as BizzySpinner;
            }
        }

        /// <summary>
        /// TryFindResource returns null when the key is absent, and the as cast also yields null
        /// for a resource that is not a Brush, so either case moves on to the next fallback.
        /// </summary>
        protected System.Windows.Media.Brush SpinnerLeaderBrushFromStyle => TryFindResource("ProgressBarSpinnerLeaderBrush") as System.Windows.Media.Brush;
        protected System.Windows.Media.Brush SpinnerTailBrushFromStyle => TryFindResource("ProgressBarSpinnerTailBrush") as System.Windows.Media.Brush;


        /// <summary>
        /// LeaderBrush dependency property.
        ///
        /// Color of the spinner leading end.
        /// </summary>
        public static readonly DependencyProperty LeaderBrushProperty =
            DependencyProperty.Register(
                "LeaderBrush",
                typeof(System.Windows.Media.Brush),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(null, OnLeaderBrushChanged));
        public System.Windows.Media.Brush LeaderBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(LeaderBrushProperty); }
            set { SetValue(LeaderBrushProperty, value); }
        }
        /// <summary>
        /// Reapplies the brush precedence from the Loaded handler. Clearing LeaderBrush to null
        /// therefore falls back to the resource or the default instead of passing null to the
        /// spinner.
        /// </summary>
        private static void OnLeaderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyAdorner = (ProgressBarWithBusyAdorner)d;
            if (busyAdorner.BizzySpinner != null)
            {
                var newValue = (System.Windows.Media.Brush)e.NewValue;
                if (newValue != null)
                {
                    busyAdorner.BizzySpinner.LeaderBrush = newValue;
                }
                else if (busyAdorner.SpinnerLeaderBrushFromStyle != null)
                {
                    busyAdorner.BizzySpinner.LeaderBrush = busyAdorner.SpinnerLeaderBrushFromStyle;
                }
                else
                {
                    busyAdorner.BizzySpinner.LeaderBrush = busyAdorner.DefaultLeaderBrush;
                }
            }
        }

        /// <summary>
        /// TailBrush dependency property.
        ///
        /// Color of the spinner tail.
        /// </summary>
        public static readonly DependencyProperty TailBrushProperty =
            DependencyProperty.Register(
                "TailBrush",
                typeof(System.Windows.Media.Brush),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(null, OnTailBrushChanged));
        public System.Windows.Media.Brush TailBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(TailBrushProperty); }
            set { SetValue(TailBrushProperty, value); }
        }
        /// <summary>
        /// Counterpart of OnLeaderBrushChanged for the tail brush, with the same fallback order.
        /// </summary>
        private static void OnTailBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyAdorner = (ProgressBarWithBusyAdorner)d;
            if (busyAdorner.BizzySpinner != null)
            {
                var newValue = (System.Windows.Media.Brush)e.NewValue;
                if (newValue != null)
                {
                    busyAdorner.BizzySpinner.TailBrush = newValue;
                }
                else if (busyAdorner.SpinnerTailBrushFromStyle != null)
                {
                    busyAdorner.BizzySpinner.TailBrush = busyAdorner.SpinnerTailBrushFromStyle;
                }
                else
                {
                    busyAdorner.BizzySpinner.TailBrush = busyAdorner.DefaultTailBrush;
                }
            }
        }

        /// <summary>
        /// SpinRate dependency property.
        ///
        /// The property can be used to control spinner rotation speed of a
        /// specific ProgressBarWithBusyAdorner instance.
        /// </summary>
        public static readonly DependencyProperty SpinRateProperty =
            DependencyProperty.Register(
                "SpinRate",
                typeof(double),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnSpinRatePropertyChanged));
        public double SpinRate
        {
            get { return (double)GetValue(SpinRateProperty); }
            set { SetValue(SpinRateProperty, value); }
        }
        /// <summary>
        /// Passes the rate on unchanged, with no range check here; the default is 1.0.
        /// </summary>
        private static void OnSpinRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarWithBusyAdorner item = (ProgressBarWithBusyAdorner)d;
            if (item.BizzySpinner != null)
            {
                item.BizzySpinner.SpinRate = (double)e.NewValue;
            }
        }

        /// <summary>
        /// IsIndeterminate dependency property.
        ///
        /// True to show an indeterminate progress bar instead of the spinner
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register(
                "IsIndeterminate",
                typeof(bool),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(false, OnIsIndeterminateChanged));
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
        /// <summary>
        /// Any change reruns UpdateState, which derives the spinner's visibility and Spin from the
        /// new flag.
        /// </summary>
        private static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var busyAdorner = (ProgressBarWithBusyAdorner)d;
            busyAdorner.UpdateState();
        }
        /// <summary>
        /// Derives the displayed mode from IsIndeterminate. The ProgressBar gets the same flag, and
        /// the spinner is collapsed and stopped while the bar is indeterminate, shown and spinning
        /// otherwise. Example: IsIndeterminate true gives Collapsed with Spin false.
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
                // Setting Spin goes through OnSpinChanged, which passes the value on to the
                // spinner.
                Spin = IsIndeterminate ? false : true;
            }
        }

        /// <summary>
        /// SpinnerSpace dependency property.
        ///
        ///Space between the spinner and its parent
        /// </summary>
        public static readonly DependencyProperty SpinnerSpaceProperty =
            DependencyProperty.Register(
                "SpinnerSpace",
                typeof(double),
                typeof(ProgressBarWithBusyAdorner),
                new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.None, OnSpinnerSpacePropertyChanged));
        public double SpinnerSpace
        {
            get { return (double)GetValue(SpinnerSpaceProperty); }
            set { SetValue(SpinnerSpaceProperty, value); }
        }

        /// <summary>
        /// SpinnerSpace defaults to 2.0 and is passed on unchanged once the spinner exists.
        /// </summary>
        private static void OnSpinnerSpacePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (ProgressBarWithBusyAdorner)d;
            if (item.BizzySpinner != null)
            {
                item.BizzySpinner.SpinnerSpace = (double)e.NewValue;
            }
        }
    }
}
