/*
 * Shows a modal alert as an overlay on top of an owner control and lets callers await which button
 * was pressed. The static Show methods build the alert, wrap it in an AdornerContentPresenter
 * sized to the owner, and await WaitForResponse, which blocks a pool thread until the private
 * ButtonClicked event fires or the cancellation token is signalled. Button clicks flow through
 * OnButtonClicked into that event, together with the remember state. Changes to CanRemember,
 * Remember or ForceResultWhenRemember recompute which buttons are enabled, and
 * TranslationConverter turns the title and message keys into text or icons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using DentalConfig;
using DentalConfig.Converters;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaktionslogik für SolverenAlert.xaml
    /// </summary>
    public partial class SolverenAlert : UserControl
    {
        /// <summary>
        /// Defaults to the key "Warning"; the six-argument Show always overwrites it with the
        /// caller's titleKey, even when that is null.
        /// </summary>
        public static readonly DependencyProperty TitleKeyProperty = DependencyProperty.Register("TitleKey", typeof(string), typeof(SolverenAlert), new PropertyMetadata("Warning"));
        public string TitleKey
        {
            get { return GetValue(TitleKeyProperty) as string; }
            set { SetValue(TitleKeyProperty, value); }
        }

        /// <summary>
        /// Defaults to the key "SolverenAlert", which is also the prefix TranslationConverter falls
        /// back to for keys without a translation.
        /// </summary>
        public static readonly DependencyProperty MessageKeyProperty = DependencyProperty.Register("MessageKey", typeof(string), typeof(SolverenAlert), new PropertyMetadata("SolverenAlert"));
        public string MessageKey
        {
            get { return GetValue(MessageKeyProperty) as string; }
            set { SetValue(MessageKeyProperty, value); }
        }

        /// <summary>
        /// Names the one button that stays usable while remembering is on; None turns the rule off,
        /// so both buttons stay enabled.
        /// </summary>
        public static readonly DependencyProperty ForceResultWhenRememberProperty = DependencyProperty.Register("ForceResultWhenRemember", typeof(SolverenAlertButton), typeof(SolverenAlert), new PropertyMetadata(SolverenAlertButton.None));
        public SolverenAlertButton ForceResultWhenRemember
        {
            get { return (SolverenAlertButton)GetValue(ForceResultWhenRememberProperty); }
            set { SetValue(ForceResultWhenRememberProperty, value); }
        }

        /// <summary>
        /// Gates the remember feature: while it is false, Remember has no effect on the buttons and
        /// is reported as false on click.
        /// </summary>
        public static readonly DependencyProperty CanRememberProperty = DependencyProperty.Register("CanRemember", typeof(bool), typeof(SolverenAlert), new PropertyMetadata(false));
        public bool CanRemember
        {
            get { return (bool)GetValue(CanRememberProperty); }
            set { SetValue(CanRememberProperty, value); }
        }

        public static readonly DependencyProperty RememberProperty = DependencyProperty.Register("Remember", typeof(bool), typeof(SolverenAlert), new PropertyMetadata(false));
        public bool Remember
        {
            get { return (bool)GetValue(RememberProperty); }
            set { SetValue(RememberProperty, value); }
        }

        /// <summary>
        /// The setter is private because the value is derived; only UpdateButtonsEnabled writes it,
        /// and the same holds for CancelButtonEnabled below.
        /// </summary>
        public static readonly DependencyProperty OkButtonEnabledProperty = DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(SolverenAlert), new PropertyMetadata(true));
        public bool OkButtonEnabled
        {
            get { return (bool)GetValue(OkButtonEnabledProperty); }
            private set { SetValue(OkButtonEnabledProperty, value); }
        }

        public static readonly DependencyProperty CancelButtonEnabledProperty = DependencyProperty.Register("CancelButtonEnabled", typeof(bool), typeof(SolverenAlert), new PropertyMetadata(true));
        public bool CancelButtonEnabled
        {
            get { return (bool)GetValue(CancelButtonEnabledProperty); }
            private set { SetValue(CancelButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Returns null for a null or empty key. Bitmap targets get an icon, looked up by the key
        /// and then by key + ".Icon". Text targets get a translation of the key, or of key.context
        /// when a converter parameter is given. For example, value "Ok" with parameter "Title"
        /// tries "Ok.Title", then "SolverenAlert.Title", and otherwise shows "Ok.Title" itself.
        /// </summary>
        public static readonly IValueConverter TranslationConverter = new GenericValueConverter((value, targetType, parameter, culture) =>
        {
            var pureKey = value as string;
            var context = parameter as string;

            if (string.IsNullOrEmpty(pureKey))
                return null;

            // handle icons
            if (targetType != typeof(object) && targetType.IsAssignableFrom(typeof(BitmapSource)))
            {
                if (DentalConfig.ConfigBase.Icon.ContainsIconForIndex(pureKey))
                    return DentalConfig.ConfigBase.Icon[pureKey];
                else if (DentalConfig.ConfigBase.Icon.ContainsIconForIndex(pureKey + ".Icon"))
                    return DentalConfig.ConfigBase.Icon[pureKey + ".Icon"];
                else
                    return null;
            }
            else
            {
                // Request translation as (key.context)         or         SolverenAlert.(key.context)
                // Request translation as (key) (no context)    or         SolverenAlert.(key)
                // return input key if translation is not found

                string translation = null;

                string translationKey = string.IsNullOrEmpty(context) ? pureKey : pureKey + "." + context;
                if (DentalConfig.ConfigBase.Translation.TryTranslate(translationKey, out translation))
                    return translation;

                // The fallback depends only on the context, so every untranslated key with the
                // same context shares one generic text, for example the one under
                // "SolverenAlert.Title".
                string SolverenAlertKey = string.IsNullOrEmpty(context) ? "SolverenAlert" : "SolverenAlert." + context;
                if (DentalConfig.ConfigBase.Translation.TryTranslate(SolverenAlertKey, out translation))
                    return translation;

                // Returning the composed key rather than null keeps a missing translation visible
                // as its key.
                return translationKey;
            }
        });

        public SolverenAlert()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            OnButtonClicked(SolverenAlertButton.Cancel);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            OnButtonClicked(SolverenAlertButton.Ok);
        }

        /// <summary>
        /// With CanRemember and Remember both true and ForceResultWhenRemember set to Cancel, Ok is
        /// disabled and Cancel stays enabled; clearing any one of the three conditions enables both
        /// again.
        /// </summary>
        private void UpdateButtonsEnabled()
        {
            if (CanRemember && Remember && ForceResultWhenRemember != SolverenAlertButton.None)
            {
                OkButtonEnabled = ForceResultWhenRemember == SolverenAlertButton.Ok;
                CancelButtonEnabled = ForceResultWhenRemember == SolverenAlertButton.Cancel;
            }
            else
            {
                OkButtonEnabled = CancelButtonEnabled = true;
            }
        }

        /// <summary>
        /// Recomputes the enabled state whenever any of the three inputs changes, whether it is set
        /// from code or through a binding.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == SolverenAlert.CanRememberProperty
                || e.Property == SolverenAlert.RememberProperty
                || e.Property == SolverenAlert.ForceResultWhenRememberProperty)
            {
                UpdateButtonsEnabled();
            }
            base.OnPropertyChanged(e);
        }

        /// <param name="button">index of button</param>
        /// <param name="remember">remember checkbox state</param>
        private event Action<SolverenAlertButton, bool> ButtonClicked;
        private void OnButtonClicked(SolverenAlertButton button)
        {
            // Without a subscriber, that is while no WaitForResponse is pending, a click has no
            // effect.
            if (ButtonClicked != null)
            {
                // The remember flag is reported only when remembering is allowed, so a ticked
                // Remember with CanRemember false arrives as false.
                ButtonClicked(button, CanRemember && Remember);
            }
        }

        /// <summary>
        /// Result None with Remember false is what a cancelled wait returns.
        /// </summary>
        public struct SolverenAlertResultWithRemember
        {
            public bool Remember;
            public SolverenAlertButton Result;
        }

        /// <summary>
        /// Blocks a thread-pool thread, not the caller, until either a button is clicked or the
        /// given token is cancelled; the caller keeps ownership of the token source.
        /// </summary>
        public Task<SolverenAlertResultWithRemember> WaitForResponse(CancellationTokenSource cancellation)
        {
            return Task.Run(() =>
            {
                using (AutoResetEvent responseWaitHandle = new AutoResetEvent(false))
                {
                    SolverenAlertResultWithRemember result = default(SolverenAlertResultWithRemember);
                    // Runs on the thread that raises the click and fills the captured result
                    // before calling Set, so the waiting thread reads the filled-in values once it
                    // wakes.
                    Action<SolverenAlertButton, bool> clickedCallback = (button, remember) =>
                    {
                        result.Result = button;
                        result.Remember = remember;
                        responseWaitHandle.Set();
                    };
                    this.ButtonClicked += clickedCallback;
                    try
                    {
                        // Index 0 is the cancellation handle; WaitAny returns the lowest signalled
                        // index, so cancellation wins when both are set at once.
                        if (WaitHandle.WaitAny(new[] { cancellation.Token.WaitHandle, responseWaitHandle }) == 0)
                        {
                            return new SolverenAlertResultWithRemember()
                            {
                                Remember = false,
                                Result = SolverenAlertButton.None,
                            };
                        }
                        else
                        {
                            return result;
                        }
                    }
                    finally
                    {
                        // Unsubscribing in finally, before the using block disposes the wait
                        // handle, keeps a later click from calling Set on a disposed handle.
                        this.ButtonClicked -= clickedCallback;
                    }
                }
            });
        }

        /// <summary>
        /// A three-argument call binds to this overload rather than to the one with default
        /// parameters, since C# prefers the candidate that needs no default values.
        /// </summary>
        public static async Task<SolverenAlertButton> Show(Control owner, string titleKey, string messageKey)
        {
            return (await Show(owner, titleKey, messageKey, false, SolverenAlertButton.None)).Result;
        }

        public static async Task<SolverenAlertResultWithRemember> Show(Control owner, string titleKey, string messageKey, bool canRemember, SolverenAlertButton forceResultWhenRemember, CancellationTokenSource cancellation)
        {
            SolverenAlert alert = new SolverenAlert
            {
                TitleKey = titleKey,
                MessageKey = messageKey,
                CanRemember = canRemember,
                ForceResultWhenRemember = forceResultWhenRemember,
            };
            // The alert takes the owner's size at this moment; later resizing of the owner is not
            // followed here.
            AdornerContentPresenter overlay = new AdornerContentPresenter(owner, alert);
            alert.Width = owner.ActualWidth;
            alert.Height = owner.ActualHeight;
            // cancel the wait for response when the owner gets hidden
            var onVisibleChanged = new DependencyPropertyChangedEventHandler((sender, e) =>
            {
                // Any visibility change, hiding or showing, cancels the token, which ends the wait
                // with Result None.
                cancellation.Cancel();
            });
            owner.IsVisibleChanged += onVisibleChanged;
            overlay.Show();
            // Hiding the overlay and unsubscribing run whether the wait ended by a click, by
            // cancellation or by an exception, so the overlay does not stay up after Show returns.
            try
            {
                return await alert.WaitForResponse(cancellation);
            }
            finally
            {
                overlay.Hide();
                owner.IsVisibleChanged -= onVisibleChanged;
            }
        }

        public static async Task<SolverenAlertResultWithRemember> Show(Control owner, string titleKey, string messageKey, bool canRemember = false, SolverenAlertButton forceResultWhenRemember = SolverenAlertButton.None)
        {
            // The token source exists only for this call and is disposed after the awaited result
            // arrives, so only a visibility change of the owner can cancel it.
            using (var cancellation = new CancellationTokenSource())
            {
                return await Show(owner, titleKey, messageKey, canRemember, forceResultWhenRemember, cancellation);
            }
        }
    }
}
