using System;
using System.IO;
using System.Windows;

using System.Runtime.InteropServices;
using DentalConfig.Ioc;
using DentalConfig.Services.Interface;

namespace DentalConfig {
  /// <summary>
  /// Default user manual manager for all applications that ship a pdf manual with an welnodor application.
  /// For applications without a pdf manual or with a doc or similar manual it is the default behavior to 
  /// overwrite this class and manage the access to other documents with these methods
  /// </summary>
  public partial class UserManualManager {
    /// <summary>
    /// Gets the user manual path.
    /// </summary>
    /// <value>
    /// The user manual path.
    /// </value>
    public string UserManualPath {
      get {
        // The leading backslash makes the combined path rooted but not fully qualified, so it
        // takes the relative branch below.
        const string MANUALS_DIR = @"\manuals\";  // directly under the installation directory of the application

        var localizedManualsDirectory = GetLocalizedManualPath();

        // The result is "\manuals\<languageId>\<name>_<culture>.pdf"; a rooted second part would
        // make Combine drop MANUALS_DIR.
        var localizedManualPath = Path.Combine(MANUALS_DIR, localizedManualsDirectory);

        if (MANUALS_DIR == null)
          return "";
        // GetFullPath resolves a root-relative path against the current drive, so only a fully
        // qualified path is equal to its full form.
        if (localizedManualPath == Path.GetFullPath(localizedManualPath))
          return localizedManualPath; // path is absolute.
        else {
          // The backslash is trimmed because Path.Combine drops AppDir when the second part is
          // rooted.
          if (Path.IsPathRooted(localizedManualPath))
            localizedManualPath = localizedManualPath.TrimStart('\\');
          // path is relative with respect to the application directory.
          return Path.Combine(this.AppDir, localizedManualPath);
        }
      }
    }

    /// <summary>
    /// Gets the application directory.
    /// </summary>
    /// <value>
    /// The application directory.
    /// </value>
    public string AppDir { get; private set; }

    /// <summary>
    /// Gets the name of the user manual.
    /// </summary>
    /// <value>
    /// The name of the user manual.
    /// </value>
    public string UserManualName { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the manual directory is existing.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is user manual directory existing; otherwise, <c>false</c>.
    /// </value>
    public bool IsUserManualDirectoryExisting {
      get {
        // This checks the folder of the localized file, not the English folder.
        return Directory.Exists(Path.GetDirectoryName(this.UserManualPath));
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="UserManualManager"/> is available locally.
    /// </summary>
    /// <value>
    ///   <c>true</c> if available; otherwise, <c>false</c>.
    /// </value>
    public bool IsLocalUserManualAvailable {
      get {
        return File.Exists(this.UserManualPath);
      }
    }

    /// <summary>
    /// Gets the English user manual path.
    /// </summary>
    /// <value>
    /// The English user manual path.
    /// </value>
    public string PathOfEnglishManual {
      get {
        // The English manual skips the language folder, e.g. AppDir\manuals\english\Name_en.pdf.
        return Path.Combine(this.AppDir, @"manuals\english\" + this.EnglishUserManualName);
      }
    }

    /// <summary>
    /// Gets a value indicating whether English user manual is available.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [is English user manual available]; otherwise, <c>false</c>.
    /// </value>
    public bool IsEnglishUserManualAvailable {
      get {
        return File.Exists(this.PathOfEnglishManual);
      }
    }

    /// <summary>
    /// Gets the name of the English user manual.
    /// </summary>
    /// <value>
    /// The name of the English user manual.
    /// </value>
    public string EnglishUserManualName {
      get {
        return this.UserManualName + "_en.pdf";
      }
    }

    /// <summary>
    /// The windows message to close a program.
    /// </summary>
    private const uint WM_CLOSE = 0x0010;

    /// <summary>
    /// Find a window by class name or window name.
    /// </summary>
    /// <param name="lpClassName">Name of the class ('\0' is wildcard).</param>
    /// <param name="lpWindowName">Name of the window ('\0' is wildcard).</param>
    /// <returns></returns>
    [DllImport("user32.dll")]
    private static extern IntPtr FindWindowA(string lpClassName, string lpWindowName);

    /// <summary>
    /// Sends a message to the window with given handle.
    /// </summary>
    /// <param name="hWnd">The window handle.</param>
    /// <param name="Msg">The message.</param>
    /// <param name="wParam">Additional message-specific information.</param>
    /// <param name="lParam">Additional message-specific information.</param>
    /// <returns>
    /// Nonzero if the function succeeds. Zero if the message was not posted.
    /// </returns>
    [DllImport("user32.dll")]
    private static extern IntPtr SendNotifyMessageA(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Initializes a new instance of the <see cref="UserManualManager"/> class.
    /// </summary>
    /// <param name="appdir">The app directory.</param>
    /// <param name="manualName">Name of the manual.</param>
    public UserManualManager(string appdir, string manualName) {
      // No checks are done here; a null appdir makes the path properties throw, because
      // Path.Combine rejects null.
      this.AppDir = appdir;
      this.UserManualName = manualName;
    }

    /// <summary>
    /// Opens a user manual chapter.
    /// </summary>
    /// <param name="targetChapter">The target chapter.</param>
    public void OpenLocalUserManual(string targetChapter = null) {
      // If the file is missing, nothing happens; only OpenUserManual(string) warns the user.
      if (IsLocalUserManualAvailable) {
        OpenUserManual(UserManualPath, targetChapter);
      }
    }
    
    /// <summary>
    /// Opens the English user manual.
    /// </summary>
    /// <param name="targetChapter">The target chapter.</param>
    public void OpenEnglishUserManual(string targetChapter = null) {
      
      if (IsEnglishUserManualAvailable) {
        OpenUserManual(this.PathOfEnglishManual, targetChapter);
      }
    }

    /// <summary>
    /// Opens a dynamic specific user manual chapter.
    /// </summary>
    /// <param name="targetChapter">The target chapter.</param>
    public void OpenUserManual(string targetChapter = null) {
      // The order is localized, then English, then the warning. Each Open method checks the file
      // again before opening it.
      if (IsLocalUserManualAvailable) {
        OpenLocalUserManual(targetChapter);
      }
      else if (IsEnglishUserManualAvailable) {
        OpenEnglishUserManual(targetChapter);
      }
      else {
        SolverenMessageBox.Show(ConfigBase.Translation["NoManualFound.Message"],
          ConfigBase.Translation["NoManualFound.Caption"], MessageBoxButton.OK, MessageBoxImage.Warning);
      }
    }
    
    /// <summary>
    /// Opens the manual file at manualPath on the target chapter through the registered PDF
    /// service; without a service, or when it fails to open the file, the user is told.
    /// </summary>
    private void OpenUserManual(string manualPath, string targetChapter) {
      var pdfService = DependencyLocator.GetDependency<IPDFService>();
      if (pdfService == null || !pdfService.OpenPDFWithArguments(new PDFOpenParameters(true, targetChapter, 75, manualPath, string.IsNullOrEmpty(targetChapter)))) {
        SolverenMessageBox.Show(ConfigBase.Translation["AdobeReaderNotInstalled.Description"],
          ConfigBase.Translation["AdobeReaderNotInstalled.Caption"], MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Gets the localized manual path.
    /// </summary>
    /// <returns></returns>
    private string GetLocalizedManualPath() {
      var languageId = ConfigBase.ApplicationSettings.LanguageId;
      var manualName =  this.UserManualName;

      // languageId is the folder name and the mapped culture name is the file suffix.
      var cultureName = I18nProvider.CultureNameForLanguageSetting[ConfigBase.ApplicationSettings.LanguageId];
      manualName = manualName + "_" + cultureName + ".pdf";

      return Path.Combine(languageId, manualName);
    }
  }
}
