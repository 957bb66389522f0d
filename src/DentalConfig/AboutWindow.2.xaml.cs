using System;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;

namespace DentalConfig {
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window {
    /// <summary>
    /// Initializes a new instance of the <see cref="AboutWindow"/> class.
    /// </summary>
    /// <param name="ApplicationSettings">The application settings.</param>
    /// <param name="Translation">The translation.</param>
    /// <param name="copyrightYearFrom">The copyright year from.</param>
    public AboutWindow(ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom) {
      // The later steps need the named parts from the XAML, so InitializeComponent must run first;
      // tbAboutInfo is null before it.
      this.InitializeComponent();
      AutomationProperties.SetName(this, "AboutWindow");
      // Build is reused by BuildDate below, where it counts days since 1 January 2000.
      Version version = Assembly.GetEntryAssembly().GetName().Version;
      // A space is added only when a name is set, so without one the text reads "Version 3.1
      // Engine build …" with a single space.
      string marketingNameAddition = ConfigBase.ApplicationSettings.HardCodedMarketingName == null ? "" : " " + ConfigBase.ApplicationSettings.HardCodedMarketingName;
      this.tbAboutInfo.Text = String.Concat(new string[] {
        ApplicationSettings.VendorProductName,
        ", version ",
        ApplicationSettings.VendorProductVersion,
        " ",
        ApplicationSettings.VendorProductVersionAboutBoxExtended,
        System.Environment.NewLine,
        System.Environment.NewLine,
        "Developed by welnodor GmbH",
        System.Environment.NewLine,
        "Copyright © ",
        copyrightYearFrom,
        "-",
        ApplicationSettings.CopyrightYearTo,
        " welnodor GmbH",
        System.Environment.NewLine,
        "Version ",
        version.Major.ToString(),
        ".",
        version.Minor.ToString(),
        marketingNameAddition,
        " Engine build ",
        version.Build.ToString(),
        " (",
        BuildDateString,
        ") "
      });
      // This runs after the text is filled in, so the walk sees the window with its final content.
      VisualTreeConfigurator.Walk(this);

      // The English text is the starting value; TryTranslate gets it by ref, so it stays the title
      // unless the call replaces it.
      string title = "About";
      Translation.TryTranslate("AboutWindow", ref title);
      this.Title = title;
    }

    /// <summary>
    /// Shows the specified owner.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="ApplicationSettings">The application settings.</param>
    /// <param name="Translation">The translation.</param>
    /// <param name="copyrightYearFrom">The copyright year from.</param>
    public static void Show(Window owner, ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom) {
      // ShowDialog blocks until the window closes; Owner keeps it above the calling window.
      new AboutWindow(ApplicationSettings, Translation, copyrightYearFrom) {
        Owner = owner
      }.ShowDialog();
    }

    /// <summary>
    /// Adds to context menu.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <param name="objectItem">The object item.</param>
    /// <param name="ApplicationSettings">The application settings.</param>
    /// <param name="Translation">The translation.</param>
    /// <param name="copyrightYearFrom">The copyright year from.</param>
    public static void AddToContextMenu(Window owner, ToolStripItemCollection objectItem, ApplicationSettingsProviderBase ApplicationSettings, ITranslationProvider Translation, string copyrightYearFrom) {

      ToolStripMenuItem menu = null;
      // The handler captures the arguments given here, so each click builds a new window from the
      // values passed when the menu was made.
      menu = new ToolStripMenuItem(Translation["AboutBox"], null, delegate (object sender, EventArgs args) {
        AboutWindow.Show(owner, ApplicationSettings, Translation, copyrightYearFrom);
      });
      objectItem.Add(menu);
    }

    /// <summary>
    /// Gets the build date.
    /// </summary>
    /// <value>
    /// The build date.
    /// </value>
    public static System.DateTime BuildDate {
      get {
        // Build counts days from this date, e.g. Build 366 gives 2001-01-01 because 2000 is a leap
        // year.
        System.DateTime startDate = new System.DateTime(2000, 1, 1);

        return startDate.AddDays(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build);
      }
    }
    /// <summary>
    /// Gets the build date string.
    /// </summary>
    /// <value>
    /// The build date string.
    /// </value>
    public static string BuildDateString {
      get {
        System.DateTime buildDate = BuildDate;

        // Month and day are zero-padded and no culture is used, so 5 March 2021 always gives
        // "2021-03-05".
        var result = buildDate.Year.ToString() + "-";
        if (buildDate.Month.ToString().Length < 2)
          result += "0";

        result += buildDate.Month.ToString() + "-";
        if (buildDate.Day.ToString().Length < 2)
          result += "0";

        result += buildDate.Day.ToString();

        return result;
      }
    }

    /// <summary>
    /// Handles the Click event of the bClose control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void bClose_Click(object sender, RoutedEventArgs e) {
      this.Close();
    }
  }
}
