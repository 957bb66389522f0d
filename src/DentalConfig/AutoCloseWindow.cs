/*
 * A WPF window that fades in when loaded, fades out before it closes, and can close itself after a
 * set number of milliseconds. Fade durations come from ConfigBase.ApplicationSettings, and a
 * duration of zero or less skips that animation. The first Close is cancelled, and a fade-out
 * storyboard starts instead; when it completes, it marks the fade as done and calls Close again,
 * which then goes through. The auto-close timer is created in SourceInitialized, so TimeToShow
 * must be set before the window is shown.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace DentalConfig;

public class AutoCloseWindow : Window
{
    int _time2Show;
    DispatcherTimer _autoCloseTimer;
    bool closeStoryBoardCompleted;
    bool _timerForcesClose;

    public int TimeToShow
    {
        get
        {
            return _time2Show;
        }
        set
        {
            _time2Show = value;
        }
    }

    public bool DisableFadeout { get; set; }

    public AutoCloseWindow()
    {
        if (ConfigBase.ApplicationSettings.AutoCloseWindow_FadeInDuration > 0)
        {
            // -- animate on show --

            EventTrigger trigger = new EventTrigger(LoadedEvent);
            BeginStoryboard bSb = new BeginStoryboard();
            bSb.Storyboard = GetLoadedStoryboard();
            trigger.Actions.Add(bSb);

            Triggers.Add(trigger);
        }

        // A positive fade-out duration leaves closeStoryBoardCompleted false, so the Closing
        // handler will intercept the first Close; otherwise the flag starts true and Close
        // proceeds at once.
        if (ConfigBase.ApplicationSettings.AutoCloseWindow_FadeOutDuration > 0)
        {
            // -- animate on close --

            EventTrigger trigger = new EventTrigger(UnloadedEvent);
            BeginStoryboard bSb = new BeginStoryboard();
            bSb.Storyboard = GetLoadedStoryboard();
            trigger.Actions.Add(bSb);

            Triggers.Add(trigger);
        }
        else
            closeStoryBoardCompleted = true;

        // Needed for opacity animation to reveal what lies behind the window; WPF requires
        // WindowStyle None when this is true, or showing the window throws
        // InvalidOperationException.
        AllowsTransparency = true;

        SourceInitialized += AutoCloseWindow_SourceInitialized;
        Closing += AutoCloseWindow_Closing;
    }

    void AutoCloseWindow_Closing(object sender, CancelEventArgs e)
    {
        // DisableFadeout lets Close go through immediately even when a fade-out is configured.
        if (!closeStoryBoardCompleted && !DisableFadeout)
        {
            // Each intercepted Close builds a new storyboard, so calling Close again during the
            // fade starts another fade and adds another Completed handler.
            GetCloseStoryboard().Begin();
            e.Cancel = true;
        }
    }

    Storyboard GetLoadedStoryboard()
    {
        Storyboard sb = new Storyboard();

        // --- fade in animation ---

        DoubleAnimation da = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(ConfigBase.ApplicationSettings.AutoCloseWindow_FadeInDuration)));
        da.AutoReverse = false;
        da.RepeatBehavior = new RepeatBehavior(1);

        // -- combine animations --
        sb.Children.Add(da);

        // make changes on this window
        Storyboard.SetTarget(da, this);
        Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

        return sb;
    }

    Storyboard GetCloseStoryboard()
    {
        Storyboard sb = new Storyboard();

        // --- fade out animation ---

        DoubleAnimation da = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromMilliseconds(ConfigBase.ApplicationSettings.AutoCloseWindow_FadeOutDuration)));
        da.AutoReverse = false;
        da.RepeatBehavior = new RepeatBehavior(1);

        // -- combine animations --
        sb.Children.Add(da);

        // make changes on this window
        Storyboard.SetTarget(da, this);
        Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

        // -- register processing when Completed event is fired --
        sb.Completed += sb_Completed;

        return sb;
    }

    void sb_Completed(object sender, EventArgs e)
    {
        // The flag is set before Close, so the Closing handler lets this close through instead of
        // starting another fade; exceptions from Close, such as on an already closed window, are
        // swallowed.
        closeStoryBoardCompleted = true;
        try
        {
            Close();
        }
        catch
        {
        }
    }

    public AutoCloseWindow(int time2Show_ms)
        : this()
    {
        // For example, 5000 closes the window about 5 s after its source is initialized, and the
        // fade-out time comes on top of that.
        _time2Show = time2Show_ms;
    }

    void _autoCloseTimer_Tick(object sender, EventArgs e)
    {
        // OnClosed nulls the field, so a tick that is still queued after closing only stops its
        // own timer and returns.
        if (_autoCloseTimer == null)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
                if (timer.IsEnabled)
                    timer.Stop();
            return;
        }
        _autoCloseTimer.Stop();
        // Marks that the timer has already stopped itself, so OnClosed skips stopping it again.
        _timerForcesClose = true;
        try
        {
            Close();
        }
        catch (Exception)
        {
        }
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (_autoCloseTimer != null && !_timerForcesClose)
            _autoCloseTimer.Stop();
        // Clearing the field sends any late tick down the early-return branch.
        _autoCloseTimer = null;
    }

    void AutoCloseWindow_SourceInitialized(object sender, EventArgs e)
    {
        // -- set name for AutomationProperties --
        try
        {
            // A default automation name is set only when none has been given, so UI automation can
            // still find the window.
            if (string.IsNullOrWhiteSpace(AutomationProperties.GetName(this)))
                AutomationProperties.SetName(this, "AutoCloseWindow");
        }
        catch
        {
        }


        // Zero or a negative value disables auto-close; the timer starts at source initialization,
        // so fade-in time counts toward the display time.
        if (_time2Show > 0)
        {
            _autoCloseTimer = new DispatcherTimer();
            _autoCloseTimer.Interval = TimeSpan.FromMilliseconds(_time2Show);
            _autoCloseTimer.Tick += _autoCloseTimer_Tick;
            _autoCloseTimer.Start();
        }
    }
}
