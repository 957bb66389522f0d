/*
 * Shows a small window with a named slider near a corner of its owner window, passes slider
 * changes to a caller-supplied delegate, and fades out and closes after a period without
 * interaction. The constructor sets up the idle timer and hands off to UpdateWindow, which can be
 * called again on the same instance to reuse it with new settings. The timer is restarted by
 * UpdateWindow, by slider changes and by mouse activity. When it ticks, the fade storyboard
 * starts, and its completion closes the window. The owner's LocationChanged event calls
 * UpdatePosition, so the window follows the owner as it moves.
 */
using DentalGUIHelper;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for SolverenNotificationSliderWindow.xaml
    /// </summary>
    public partial class SolverenNotificationSliderWindow : Window
    {
        /// <summary>
        /// Each interaction restarts it with Stop then Start, so the idle period counts from the
        /// last one. Timer_Tick stops it, so it fires once per cycle.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();
        private CornerPosition Position;
        /// <summary>
        /// Called through DynamicInvoke with the value name and then a double, or an int when
        /// IsIntegerValue is set, so its parameters must accept those types.
        /// </summary>
        private Delegate ValueChangedHandler;
        /// <summary>
        /// Non-null only while a fade is running. CancelFadeOut uses this to tell whether there is
        /// a fade to stop.
        /// </summary>
        private Storyboard FadeOutBoard;
        private bool IsIntegerValue = false;
        /// <summary>
        /// Passed as the first argument to the handler and compared in UpdateValue, so outside
        /// updates reach only the matching window.
        /// </summary>
        private string ValueName;

        public SolverenNotificationSliderWindow(string ValueName, double Value, double MaxValue, double MinValue, bool IsIntegerValue, Delegate ValueChangedHandler, double SmallChange, double LargeChange, string StringFormat, System.Windows.Window Parent, CornerPosition Position)
        {
            InitializeComponent();
            // TimeSpan(hours, minutes, seconds) reads the setting as whole seconds, so a setting
            // of 3 gives a 3-second idle period.
            Timer.Interval = new System.TimeSpan(0, 0, ConfigBase.ApplicationSettings.SolverenNotificationSliderTime);
            Timer.Tick += Timer_Tick;

            System.Windows.Automation.AutomationProperties.SetName(this, nameof(SolverenNotificationSliderWindow));
            UpdateWindow(ValueName, Value, MaxValue, MinValue, IsIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Parent, Position);
        }

        public void UpdateWindow(string ValueName, double Value, double MaxValue, double MinValue, bool IsIntegerValue, Delegate ValueChangedHandler, double SmallChange, double LargeChange, string StringFormat, System.Windows.Window Parent, CornerPosition Position)
        {
            SolverenSliderValueNameLabel.Text = ValueName;
            this.ValueName = ValueName;

            if (string.IsNullOrWhiteSpace(ValueName))
            {
                SolverenSliderValueNameLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                SolverenSliderValueNameLabel.Visibility = Visibility.Visible;
            }

            // Detached while the new settings are applied, so they do not reach the handler.
            SolverenSlider.ValueChanged -= SolverenSlider_ValueChanged;
            SolverenSlider.Value = Value;
            SolverenSlider.Maximum = MaxValue;
            SolverenSlider.Minimum = MinValue;

            this.IsIntegerValue = IsIntegerValue;
            if (IsIntegerValue)
            {
                // Snapping at frequency 1 makes the thumb stop only at whole steps counted from
                // Minimum.
                SolverenSlider.IsSnapToTickEnabled = true;
                SolverenSlider.TickFrequency = 1.0;
            }
            else
            {
                SolverenSlider.IsSnapToTickEnabled = false;
            }

            SolverenSlider.SmallChange = SmallChange;
            SolverenSlider.LargeChange = LargeChange;
            SolverenSliderValueLabel.ContentStringFormat = StringFormat;
            // Re-reads the label's binding so the new ContentStringFormat is shown at once.
            SolverenSliderValueLabel.GetBindingExpression(Label.ContentProperty).UpdateTarget();

            // The slider stays disabled, as the XAML sets it, unless a handler is given. A null
            // handler on a later call keeps the earlier handler. Removing above before adding here
            // keeps exactly one subscription across repeated calls.
            if (ValueChangedHandler != null)
            {
                SolverenSlider.IsEnabled = true;
                this.ValueChangedHandler = ValueChangedHandler;
            }
            if (this.ValueChangedHandler != null)
            {
                SolverenSlider.ValueChanged += SolverenSlider_ValueChanged;
            }
            if (Parent is null)
            {
                // With no parent given, the application's main window becomes the owner.
                Parent = System.Windows.Application.Current.MainWindow;
            }
            // Owner is set only once the parent has loaded. Until then UpdatePosition returns
            // early because Owner is null.
            if (!Parent.IsLoaded)
            {
                Parent.Loaded += Parent_Loaded;
            }
            else
            {
                SetOwner(Parent);
            }
            this.Position = Position;
            // Repositions at once when the owner is known. Otherwise the window waits for SetOwner
            // and a later owner move.
            UpdatePosition();
            // A running fade is cancelled as well, so the reused window stays open.
            CancelFadeOut();
            Timer.Stop();
            Timer.Start();
            VisualTreeConfigurator.Walk(this);
            Activate();
        }

        /// <summary>
        /// Moves the slider from outside code. A different value name or an out-of-range value is
        /// ignored silently. A real change raises ValueChanged like a user change, which calls the
        /// handler and restarts the idle timer.
        /// </summary>
        public void UpdateValue(string ValueName, double value)
        {
            if (ValueName != this.ValueName)
            {
                return;
            }
            // Both limits are inclusive: with Minimum 0 and Maximum 10, a value of 10 is applied
            // and 10.5 is ignored.
            if (value < SolverenSlider.Minimum || value > SolverenSlider.Maximum)
            {
                return;
            }
            SolverenSlider.Value = value;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // Looked up on every tick because CancelFadeOut clears the field. Completed is
            // attached here and detached there, so only one attachment is live per running fade.
            FadeOutBoard = (Storyboard)FindResource("FadeOutStoryboard");
            var tl = FadeOutBoard.Children.FirstOrDefault();
            // Only the first child timeline gets the configured fade duration, in whole seconds.
            tl.Duration = new System.TimeSpan(0, 0, ConfigBase.ApplicationSettings.SolverenNotificationSliderFadeOutTime);
            FadeOutBoard.Completed += new EventHandler(storyBoard_Completed);
            FadeOutBoard.Begin();
        }

        private void storyBoard_Completed(object sender, EventArgs e)
        {
            // Unhooks the owner before closing so that later owner moves no longer call
            // UpdatePosition on this window.
            if (Owner != null)
            {
                Owner.LocationChanged -= win_LocationChanged;
            }
            Close();
        }

        private void Parent_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender is the parent whose Loaded event fired.
            SetOwner((Window)sender);
        }

        private void SolverenSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider change counts as interaction, so any fade stops and the idle period starts
            // over before the handler runs.
            CancelFadeOut();
            Timer.Stop();
            Timer.Start();
            if (ValueChangedHandler != null)
            {
                if (!IsIntegerValue)
                {
                    // Any exception thrown by the handler here reaches the caller wrapped by
                    // DynamicInvoke.
                    ValueChangedHandler.DynamicInvoke(ValueName, e.NewValue);
                }
                else
                {
                    try
                    {
                        // The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2. Any
                        // exception from the cast or the handler is swallowed by the empty catch.
                        int val = (int)e.NewValue;
                        ValueChangedHandler.DynamicInvoke(ValueName, val);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Mouse activity keeps the window visible in the same way a slider change does.
        /// </summary>
        private void MouseEvent(object sender, MouseEventArgs e)
        {
            CancelFadeOut();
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
                FadeOutBoard.Completed -= storyBoard_Completed;
                FadeOutBoard.Stop();
                FadeOutBoard = null;
            }
        }

        /// <summary>
        /// Moves the LocationChanged subscription from the old owner to the new one, so only the
        /// current owner repositions the window.
        /// </summary>
        private void SetOwner(Window win)
        {
            if (Owner != null)
            {
                Owner.LocationChanged -= win_LocationChanged;
            }
            Owner = win;
            win.LocationChanged += win_LocationChanged;
        }

        private void win_LocationChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Places the window at the chosen corner, inset by the configured offsets. For example,
        /// with TopRight, owner Left 100, owner Width 800, this Width 200 and OffsetX 10, Left =
        /// 100 + 800 - 200 - 10 = 690. A position outside the four listed corners leaves the window
        /// where it is.
        /// </summary>
        private void UpdatePosition()
        {
            if (Owner is null)
            {
                return;
            }

            if (Position == CornerPosition.TopLeft)
            {
                Left = Owner.Left + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                Top = Owner.Top + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (Position == CornerPosition.TopRight)
            {
                Left = Owner.Left + Owner.Width - this.Width - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                Top = Owner.Top + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (Position == CornerPosition.BottomRight)
            {
                Left = Owner.Left + Owner.Width - this.Width - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                Top = Owner.Top + Owner.Height - this.Height - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
            else if (Position == CornerPosition.BottomLeft)
            {
                Left = Owner.Left + ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetX;
                Top = Owner.Top + Owner.Height - this.Height - ConfigBase.ApplicationSettings.SolverenNotificationSliderOffsetY;
            }
        }

    }
}
