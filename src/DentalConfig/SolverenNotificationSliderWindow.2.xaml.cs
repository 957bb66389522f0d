/*
 * Shows a small auto-hiding slider window, pinned to a corner of an owner window, for editing one
 * named value. UpdateWindow configures the slider, wires the caller's delegate, attaches to the
 * owner and restarts a display timer; when the timer ticks, the window fades out and closes.
 * Slider changes, mouse events and further updates cancel the fade and restart the timer, and each
 * move of the owner recomputes the position. Value changes reach the delegate as the value name
 * plus a double, or an int for integer values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Automation;
using DentalGUIHelper;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for SolverenNotificationSliderWindow.xaml
    /// </summary>
    public partial class SolverenNotificationSliderWindow : Window
    {
        private CornerPosition Position;
        /// <summary>
        /// Called through DynamicInvoke with (name, value), so its signature is checked only at
        /// call time.
        /// </summary>
        private System.Delegate ValueChangedHandler;
        private DispatcherTimer Timer = new DispatcherTimer();
        private Storyboard FadeOutBoard;
        private bool IsIntegerValue;
        private string ValueName;

        public SolverenNotificationSliderWindow(string ValueName, double Value, double MaxValue, double MinValue, bool IsIntegerValue, System.Delegate ValueChangedHandler, double SmallChange, double LargeChange, string StringFormat, Window Parent, CornerPosition Position)
        {
            InitializeComponent();

            // Display time is read from application settings, in whole seconds.
            this.Timer.Interval = new TimeSpan(0, 0, ConfigBase.ApplicationSettings.SolverenNotificationSliderTime);
            this.Timer.Tick += this.Timer_Tick;

            AutomationProperties.SetName(this, "SolverenNotificationSliderWindow");

            this.UpdateWindow(ValueName, Value, MaxValue, MinValue, IsIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Parent, Position);
        }

        /// <summary>
        /// The constructor calls this once; later calls reconfigure the already open window in
        /// place.
        /// </summary>
        public void UpdateWindow(string ValueName, double Value, double MaxValue, double MinValue, bool IsIntegerValue, System.Delegate ValueChangedHandler, double SmallChange, double LargeChange, string StringFormat, Window Parent, CornerPosition Position)
        {
            this.SolverenSliderValueNameLabel.Text = ValueName;
            this.ValueName = ValueName;

            if (string.IsNullOrWhiteSpace(ValueName))
            {
                this.SolverenSliderValueNameLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SolverenSliderValueNameLabel.Visibility = Visibility.Visible;
            }

            // Value is set before the range, so the slider may coerce it against the previous
            // Minimum and Maximum. The handler is detached meanwhile, so this does not reach it.
            this.SolverenSlider.ValueChanged -= this.SolverenSlider_ValueChanged;
            this.SolverenSlider.Value = Value;
            this.SolverenSlider.Maximum = MaxValue;
            this.SolverenSlider.Minimum = MinValue;
            this.IsIntegerValue = IsIntegerValue;
            if (IsIntegerValue)
            {
                // Integer values snap to ticks one apart, counted from Minimum.
                this.SolverenSlider.IsSnapToTickEnabled = true;
                this.SolverenSlider.TickFrequency = 1;
            }
            else
            {
                this.SolverenSlider.IsSnapToTickEnabled = false;
            }
            this.SolverenSlider.SmallChange = SmallChange;
            this.SolverenSlider.LargeChange = LargeChange;
            this.SolverenSliderValueLabel.ContentStringFormat = StringFormat;
            // Re-reads the value label's binding so the current value shows in the new format at
            // once.
            SolverenSliderValueLabel.GetBindingExpression(System.Windows.Controls.ContentControl.ContentProperty).UpdateTarget();

            // A null handler keeps the previous one and leaves IsEnabled as it was; the slider is
            // only ever enabled here.
            if (ValueChangedHandler != null)
            {
                this.SolverenSlider.IsEnabled = true;
                this.ValueChangedHandler = ValueChangedHandler;
            }
            // Removing above before adding here keeps one subscription across repeated updates.
            if (this.ValueChangedHandler != null)
            {
                this.SolverenSlider.ValueChanged += this.SolverenSlider_ValueChanged;
            }
            if (Parent == null)
            {
                Parent = Application.Current.MainWindow;
            }
            // WPF cannot make a window the owner before that window has been shown, so an unloaded
            // parent is adopted from its Loaded event.
            if (!Parent.IsLoaded)
            {
                Parent.Loaded += this.Parent_Loaded;
            }
            else
            {
                this.SetOwner(Parent);

            }
            this.Position = Position;
            this.UpdatePosition();

            // Restarting the timer gives the popup a full display period after each update; a
            // running fade is cancelled as well.
            this.CancelFadeOut();
            Timer.Stop();
            Timer.Start();

            VisualTreeConfigurator.Walk(this);
            this.Activate();
        }

        /// <summary>
        /// Ignores updates for another value name or outside the current range. An accepted value
        /// raises ValueChanged, which restarts the timer and calls the delegate if one is attached.
        /// </summary>
        public void UpdateValue(string ValueName, double value)
        {
            if (ValueName != this.ValueName)
            {
                return;
            }
            if (value < this.SolverenSlider.Minimum || value > this.SolverenSlider.Maximum)
            {
                return;
            }

            this.SolverenSlider.Value = value;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // The fade length comes from settings, in seconds, and is written onto the
            // storyboard's first animation before it starts. Completed closes the window unless
            // CancelFadeOut detaches it first.
            FadeOutBoard = (Storyboard)FindResource("FadeOutStoryboard");
            ((Storyboard)FadeOutBoard).Children.FirstOrDefault().Duration = new TimeSpan(0, 0, ConfigBase.ApplicationSettings.SolverenNotificationSliderFadeOutTime);
            FadeOutBoard.Completed += this.storyBoard_Completed;
            FadeOutBoard.Begin();
        }

        private void storyBoard_Completed(object sender, EventArgs e)
        {
            // Detaching first keeps later moves of the owner from reaching a closed window.
            if (this.Owner != null)
            {
                this.Owner.LocationChanged -= this.win_LocationChanged;
            }
            this.Close();
        }

        private void Parent_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetOwner((Window)sender);
        }

        private void SolverenSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            this.CancelFadeOut();
            Timer.Stop();
            Timer.Start();
            if (ValueChangedHandler != null)
            {
                // Integers are truncated: 4.0 passes 4 and 2.7 would pass 2. In the integer branch
                // any exception from the call, such as one from a delegate expecting another
                // signature, is swallowed, while the double branch lets it propagate.
                if (!IsIntegerValue)
                {
                    ValueChangedHandler.DynamicInvoke(ValueName, e.NewValue);
                }
                else
                {
                    try
                    {
                        var intVal = (int)e.NewValue;
                        ValueChangedHandler.DynamicInvoke(ValueName, intVal);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Mouse activity over the window keeps it visible by the same cancel and restart that a
        /// slider change uses.
        /// </summary>
        private void MouseEvent(object sender, MouseEventArgs e)
        {
            this.CancelFadeOut();
            Timer.Stop();
            Timer.Start();
        }

        /// <summary>
        /// Cancels a running fade: detaching Completed keeps the window from closing, and Stop
        /// drops the animation so opacity returns to 1.
        /// </summary>
        private void CancelFadeOut()
        {
            if (FadeOutBoard != null)
            {
                FadeOutBoard.Completed -= this.storyBoard_Completed;
                FadeOutBoard.Stop();
                FadeOutBoard = null;
            }
        }

        private void SetOwner(Window win)
        {
            // Leaves the previous owner's LocationChanged so that only the current owner moves the
            // window.
            if (this.Owner != null)
            {
                this.Owner.LocationChanged -= this.win_LocationChanged;
            }
            this.Owner = win;
            win.LocationChanged += this.win_LocationChanged;
        }

        private void win_LocationChanged(object sender, EventArgs e)
        {
            this.UpdatePosition();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }

        private void UpdatePosition()
        {
            // Until an owner is set there is no frame to position against. After the deferred
            // SetOwner, the position is next computed when the owner moves or UpdateWindow runs
            // again.
            if (this.Owner == null)
            {
                return;
            }

            // Offsets push the window inward from the chosen corner, using the declared Width and
            // Height. For TopRight with owner Left 100, owner Width 800, window Width 300 and
            // OffsetX 20, Left is 100 + 800 - 300 - 20 = 580.
            if (this.Position == CornerPosition.TopLeft)
            {
                this.Left = this.Owner.Left + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                this.Top = this.Owner.Top + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (this.Position == CornerPosition.TopRight)
            {
                this.Left = this.Owner.Left + this.Owner.Width - this.Width - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                this.Top = this.Owner.Top + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (this.Position == CornerPosition.BottomRight)
            {
                this.Left = this.Owner.Left + this.Owner.Width - this.Width - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                this.Top = this.Owner.Top + this.Owner.Height - this.Height - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (this.Position == CornerPosition.BottomLeft)
            {
                this.Left = this.Owner.Left + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                this.Top = this.Owner.Top + this.Owner.Height - this.Height - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
        }
    }
}
