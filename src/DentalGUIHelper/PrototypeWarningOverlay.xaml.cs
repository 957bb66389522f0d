/*
 * Overlay control that shows a prototype warning and fades it out. The fade starts either when the
 * mouse enters or on the first render inside an initialized window, and it plays the "FadeOut"
 * storyboard from the control's resources. The control is its own DataContext, and its properties
 * supply the XAML: the icon, text from the medical or the general translation key, and a target
 * opacity of 0 for a complete fade or 0.1 for a faint remainder.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DentalConfig;

namespace DentalGUIHelper
{
	public partial class PrototypeWarningOverlay : UserControl
	{
		private bool _isMedicalPrototype;
		private bool _fadeOutCompletely;
		public PrototypeWarningOverlay(bool fadeOutCompletely, bool isMedicalPrototype)
		{
			InitializeComponent();
			_fadeOutCompletely = fadeOutCompletely;
			_isMedicalPrototype = isMedicalPrototype;
			this.DataContext = this;
		}
		public PrototypeWarningOverlay(bool fadeOutCompletely)
			: this (fadeOutCompletely, false)
        {
		}
		public PrototypeWarningOverlay()
			: this (true, false)
        {
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (IsHitTestVisible)
			{
				StartFadeOut();
				e.Handled = true;
			}
		}

		public void StartFadeOut()
		{

			// Cleared first so that neither MouseEnter nor OnRender starts the fade again.
			IsHitTestVisible = false;


			// Löst die Animation aus
			Storyboard sb = (Storyboard)FindResource("FadeOut");

			// Ziel-ID mitteilen
			Storyboard.SetTarget(sb, this);

			// Animation starten
			sb.Begin();
		}
		public ImageSource WarningImage { get { return ConfigBase.Icon["MedicalPrototypeWarningIcon"]; } }

		public string WarningText { get { return ConfigBase.Translation[_isMedicalPrototype?"MedicalPrototypeWarningMessageEECs":"PrototypeWarningMessage"]; } }

		public double FadeToValue { get
			{
				return _fadeOutCompletely? 0 : 0.1;
			} }



		/// <summary>
		/// The fade is queued at ApplicationIdle so it begins after pending work. Hit testing is
		/// turned off at once so that later renders do not queue it again.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (IsHitTestVisible)
			{
				var window = System.Windows.Window.GetWindow(this);
				if (window != null && window.IsInitialized)
				{


					IsHitTestVisible = false;
					window.Dispatcher.BeginInvoke(new System.Action(StartFadeOut), DispatcherPriority.ApplicationIdle);
				}
			}

			base.OnRender(drawingContext);
		}
	}
}
