using System;
using System.Windows;
using System.Windows.Threading;
using DentalGUIHelper;

namespace DentalConfig.Behavior;

/// <summary>
/// Holds data for one phase that is expected in a job that is long lasting. Records the expected time when the phase is done and a label text.
/// </summary>
/// <seealso cref="System.Windows.DependencyObject" />
public class PhaseETA : DependencyObject
{
    /// <summary>
    /// One converter instance shared by all phases. Second granularity matches the one-second
    /// refresh timer.
    /// </summary>
    private static readonly TimeSpanToStringConverter RemainingTimeConverter = new()
    {
        ShowAgoOrUntil = false,
        Granularity = TimeSpanToStringConverter.DisplayGranularity.Second
    };
    private DispatcherTimer DisplayStringUpdateTimer { get; set; } = null;
    /// <summary>
    /// Set only by ProgressBarETABehavior.PhaseETAs_Changed. While it is null, an ETA change only
    /// restarts this phase's timer.
    /// </summary>
    internal ProgressBarETABehavior ParentBehavior { get; set; } = null;

    ///<summary>ETA dependency property.</summary> 
    public static readonly DependencyProperty ETAProperty = DependencyProperty.Register(
        nameof(ETA),
        typeof(DateTime),
        typeof(PhaseETA),
        new PropertyMetadata()
        {
            PropertyChangedCallback = ETA_Changed
        });

    /// <summary>
    /// Gets or sets the ETA holds the time when this phase is expected to be done.
    /// </summary>
    public DateTime ETA
    {
        get { return (DateTime)this.GetValue(ETAProperty); }
        set { this.SetValue(ETAProperty, value); }
    }

    private static void ETA_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PhaseETA behavior)
        {
            return;
        }

        behavior.OnETA_Changed();
    }

    /// <summary>
    /// The parent rebuilds FinishTime and the dividers first. The timer is then restarted because
    /// it stops itself once the previous ETA has passed.
    /// </summary>
    private void OnETA_Changed()
    {
        this.ParentBehavior?.UpdateMaskAndLabelsNow();
        this.StartTimer();
    }

    ///<summary>Label dependency property.</summary> 
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(PhaseETA), new PropertyMetadata()
        {
            PropertyChangedCallback = Label_Changed
        });

    /// <summary>
    /// Gets or sets the label. Holds the names of a phase of a process.
    /// </summary>         
    public string Label
    {
        get { return (string)this.GetValue(LabelProperty); }
        set { this.SetValue(LabelProperty, value); }
    }

    /// <summary>
    /// The timer is created lazily, so calling this repeatedly reuses the existing one.
    /// </summary>
    public void StartTimer()
    {
        if (this.DisplayStringUpdateTimer == null)
        {
            DisplayStringUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            DisplayStringUpdateTimer.Tick += this.LabelUpdateTimer_Tick;
        }

        DisplayStringUpdateTimer.Start();
    }

    public void StopTimer()
    {
        DisplayStringUpdateTimer?.Stop();
        DisplayStringUpdateTimer = null;
    }

    /// <summary>
    /// Stops polling once the ETA is reached but still updates one last time, so the text switches
    /// to the done form. The timer is not nulled here, so StartTimer reuses it.
    /// </summary>
    private void LabelUpdateTimer_Tick(object sender, EventArgs e)
    {
        if (this.ETA <= DateTime.Now)
        {
            DisplayStringUpdateTimer?.Stop();
        }

        this.UpdateDisplayString();
    }

    private static void Label_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PhaseETA phaseEta)
        {
            return;
        }

        phaseEta.UpdateDisplayString();
    }

    ///<summary>DisplayString dependency property.</summary> 
    private static readonly DependencyPropertyKey DisplayStringPropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(DisplayString), typeof(string), typeof(PhaseETA),
            new PropertyMetadata());
    public static readonly DependencyProperty DisplayStringProperty = DisplayStringPropertyKey.DependencyProperty;

    /// <summary>
    /// The default literal matches ProgressBarETABehavior.DefaultDoneKeyword.
    /// </summary>
    public static readonly DependencyProperty DoneKeywordProperty = DependencyProperty.Register(
        nameof(DoneKeyword), typeof(string), typeof(PhaseETA), new PropertyMetadata()
        {
            DefaultValue = "ProgressBarETA.Done",
            PropertyChangedCallback = DoneKeyword_Changed
        });

    /// <summary>
    /// Gets or sets the DisplayString holds the text that is set together of the remaining time until <see cref="ETA"/> and <see cref="Label"/>.
    /// </summary>
    /// <remarks>
    /// Example if <see cref="DoneKeyword"/> is <code>"{0} is Done"</code>:
    /// * "5w 3d 7:13:19 Upload"
    /// * "5w 3d 7:13:19 Upload is Done"
    /// </remarks>
    public string DisplayString
    {
        get { return (string)this.GetValue(DisplayStringProperty); }
        private set { this.SetValue(DisplayStringPropertyKey, value); }
    }

    ///<summary>DoneKeyword dependency property.</summary> 
    public string DoneKeyword
    {
        get { return this.GetValue(DoneKeywordProperty) as string; }
        set { this.SetValue(DoneKeywordProperty, value); }
    }

    private static void DoneKeyword_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not PhaseETA behavior)
        {
            return;
        }

        behavior.UpdateDisplayString();
    }

    public void UpdateDisplayString()
    {
        TimeSpan remainingTime = (this.ETA - DateTime.Now);
        // An ETA equal to the current time already counts as done.
        if (remainingTime <= TimeSpan.Zero)
        {
            this.DisplayString = ConfigBase.Translation.StringFormat(string.IsNullOrEmpty(this.DoneKeyword) ? ProgressBarETABehavior.DefaultDoneKeyword : this.DoneKeyword, this.Label);
        }
        else
        {
            DisplayString =
                ConfigBase.Translation.StringFormat("ProgressBarETA.Remaining", this.Label,
                    RemainingTimeConverter.Convert(remainingTime, typeof(string), null, null));
        }
    }
}
