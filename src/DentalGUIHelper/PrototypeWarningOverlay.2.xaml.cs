/*
 * Shows a prototype warning image and text over other content and fades it out with the FadeOut
 * storyboard resource. The fade starts when the mouse enters, or on its own once the hosting
 * window is initialized and the control renders. IsHitTestVisible works as a one-shot flag: it is
 * cleared before each fade starts, so the fade is triggered only once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using DentalConfig;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaktionslogik für PrototypeWarningOverlay.xaml
    /// </summary>
    public partial class PrototypeWarningOverlay : UserControl
    {
        private bool _isMedicalPrototype;
        private bool _fadeOutCompletely;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="PrototypeWarningOverlay"/>-Klasse.
        /// </summary>
        public PrototypeWarningOverlay(bool fadeOutCompletely, bool isMedicalPrototype)
        {
            this.InitializeComponent();
            this._fadeOutCompletely = fadeOutCompletely;
            this._isMedicalPrototype = isMedicalPrototype;
            // The control is its own data context, so the XAML can bind to WarningImage,
            // WarningText and FadeToValue.
            this.DataContext = this;
        }
        public PrototypeWarningOverlay(bool fadeOutCompletely) : this(fadeOutCompletely, false) { }
        public PrototypeWarningOverlay() : this(true, false) { }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Marking the event handled keeps it from bubbling to parent elements.
            if (IsHitTestVisible)
            {
                StartFadeOut();
                e.Handled = true;
            }
        }

        public void StartFadeOut()
        {
            // Cleared first, so the overlay stops catching mouse input during the fade and neither
            // trigger starts it again.
            IsHitTestVisible = false;

            Storyboard fadeOutStoryboard = this.FindResource("FadeOut") as Storyboard;
            Storyboard.SetTarget(fadeOutStoryboard, this);
            fadeOutStoryboard.Begin();
        }

        public ImageSource WarningImage => ConfigBase.Icon["MedicalPrototypeWarningIcon"];
        /// <summary>
        /// Chooses between two translation keys depending on the medical prototype flag.
        /// </summary>
        public string WarningText => (_isMedicalPrototype == false) ? ConfigBase.Translation["PrototypeWarningMessage"] : ConfigBase.Translation["MedicalPrototypeWarningMessageEECs"];
        /// <summary>
        /// Target opacity of the fade: 0 hides the overlay completely, 0.1 leaves a faint trace.
        /// </summary>
        public double FadeToValue => (_fadeOutCompletely == true) ? 0 : 0.1;
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (IsHitTestVisible)
            {
                Window win = Window.GetWindow(this);
                if (win != null && win.IsInitialized)
                {
                    // The fade is deferred until the application is idle, so it starts after
                    // loading work instead of in the middle of rendering.
                    IsHitTestVisible = false;

                    win.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.StartFadeOut();
                    }), DispatcherPriority.ApplicationIdle);
                }
            }
            base.OnRender(drawingContext);
        }
    }
}
