using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;

namespace DentalConfig
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow(ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom)
		{
			InitializeComponent();

			AutomationProperties.SetName(this, "AboutWindow");

			Version thisVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

			// The marketing name is read from the static ConfigBase settings, not from the
			// parameter; a null name adds nothing, and any other name is appended after the minor
			// version with a leading space.
			string marketingExtension = ConfigBase.ApplicationSettings.HardCodedMarketingName;
			if (marketingExtension == null)
				marketingExtension = "";
			else
				marketingExtension = " " + marketingExtension;

			// With version 3.2, build 8000 and a null marketing name, the last part reads "Version
			// 3.2 Engine build 8000 (yyyy-MM-dd) ", where the date is derived from that same build
			// number.
			tbAboutInfo.Text =
				ApplicationSettings.VendorProductName + ", version " + ApplicationSettings.VendorProductVersion + " " + ApplicationSettings.VendorProductVersionAboutBoxExtended + Environment.NewLine + Environment.NewLine +
				"Developed by welnodor GmbH" + Environment.NewLine +
				"Copyright © " + copyrightYearFrom + "-" + ApplicationSettings.CopyrightYearTo + " welnodor GmbH" + Environment.NewLine +
				"Version " +
				thisVersion.Major.ToString() + "." +
				thisVersion.Minor.ToString() + marketingExtension + 
				" Engine build " + thisVersion.Build.ToString() +
				" (" + BuildDateString + ") ";

			VisualTreeConfigurator.Walk(this);

			// translations must be re-provided AFTER the VisualTreeConfigurator.Walk has been called - subsequently translations get lost
			string defaultTranslation = "About";
			// When the key has no translation, the English "About" stays as the title.
			if (Translation.TryTranslate("AboutWindow", out string translation)) defaultTranslation = translation;
			this.Title = defaultTranslation;
		}

		public static void Show(System.Windows.Window owner, ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom)
		{
			AboutWindow aboutWindow = new AboutWindow(ApplicationSettings, Translation, copyrightYearFrom);
			aboutWindow.Owner = owner;
			// ShowDialog blocks the caller until the window closes, for example through bClose.
			aboutWindow.ShowDialog();
		}

		public static void AddToContextMenu(System.Windows.Window owner, ToolStripItemCollection objectItem, ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom)
		{
			ToolStripMenuItem itemAbout = null;
			// The menu text is translated once, when the item is added, while the delegate
			// captures the arguments so that each click builds a new window.
			itemAbout = new System.Windows.Forms.ToolStripMenuItem(Translation["AboutBox"], null, delegate (
				object sender, EventArgs args) { Show(owner, ApplicationSettings, Translation, copyrightYearFrom); });
			objectItem.Add(itemAbout);
		}

		public static DateTime BuildDate
		{
			get
			{
				DateTime startTimeD = new DateTime(2000, 01, 01);
				// The build number is taken as a day offset, so build 366 gives the base date plus
				// 366 days.
				return startTimeD.AddDays(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build);
			}
		}
		public static string BuildDateString
		{
			get
			{
				DateTime buildDate = BuildDate;
				string retval = buildDate.Year.ToString() + "-";
				// Month and day are zero-padded to two digits, so month 7 becomes "07" and the
				// result has the form yyyy-MM-dd.
				if (buildDate.Month.ToString().Length < 2)
					retval += "0";
				retval += buildDate.Month.ToString() + "-";
				if (buildDate.Day.ToString().Length < 2)
					retval += "0";
				retval += buildDate.Day.ToString();
				return retval;
			}
		}

		private void bClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
