using System;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using System.Windows.Markup;
using System.Collections;
using DentalConfig.SolverenDentalApplicationRegisterer.Win7;
using DentalGUIHelper;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// This UserControl can be used to manage file associations in Windows.
    /// Currently just a button is provided to open the windows dialog.
    /// </summary>
    public partial class FileAssociationsWin7Control : UserControl, IDisposable
    {
        /// <summary>
        /// Holds the view model whose failure events are subscribed, so they can be unsubscribed
        /// when the DataContext changes or on Dispose.
        /// </summary>
        private FileAssociationsWin7ViewModel _vm;

        /// <summary>
        /// Creates a new FileAssociationsWin7Control.
        /// </summary>
        public FileAssociationsWin7Control()
        {
            InitializeComponent();
            // Subscribed before any DataContext is set, so the first view model assigned also gets
            // its failure handlers attached.
            DataContextChanged += OnDataContextChanged;
            Loaded += (s, e) =>
                {
                    VisualTreeConfigurator.Walk(this);
                    // Hidden only when both the OS major version is 10 or higher and the new
                    // settings page is enabled; on Windows 10 with the flag off the control stays
                    // visible.
                    if (Environment.OSVersion.Version.Major >= 10 &&
                        ConfigBase.ApplicationSettings.ShowNewSettingsPage)
                    {
                        //no need to show this control on Windows 10 anymore.
                        Visibility = System.Windows.Visibility.Collapsed;
                    }
                }; 
        }

        /// <summary>
        /// Releases the resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose only detaches handlers; it leaves _vm set, so a later DataContext change
            // would unsubscribe again, which is harmless for events.
            if (_vm != null)
            {
                _vm.OpenWindowsManageFileAssociationsDialogFailed -= ShowErrorSolverenMessageBox;
                _vm.RegisterApplicationForDefaultProgramsFailed -= ShowErrorSolverenNotification;
            }
        }

        /// <summary>
        /// Handles the DataContextChanged event of this UserControl.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing
        /// the event data.</param>
        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (_vm != null)
            {
                // Detaches from the old view model first so a replaced view model no longer raises
                // message boxes through this control.
                FileAssociationsWin7ViewModel vmOld = _vm;
                vmOld.OpenWindowsManageFileAssociationsDialogFailed -= ShowErrorSolverenMessageBox;
                vmOld.RegisterApplicationForDefaultProgramsFailed -= ShowErrorSolverenNotification;
            }
            // Any DataContext that is not a FileAssociationsWin7ViewModel, including null, leaves
            // _vm null and no handlers attached.
            FileAssociationsWin7ViewModel vmNew = e.NewValue as FileAssociationsWin7ViewModel;
            _vm = vmNew;
            if (vmNew != null)
            {
                vmNew.OpenWindowsManageFileAssociationsDialogFailed += ShowErrorSolverenMessageBox;
                vmNew.RegisterApplicationForDefaultProgramsFailed += ShowErrorSolverenNotification;
            }
            // Walked again because the new DataContext can change the bindings the configurator
            // works on.
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Shows an error message on the screen.
        /// </summary>
        /// <param name="errorMessage">The error message to show.</param>
        private void ShowErrorSolverenMessageBox(string errorMessage)
        {
			// Modal box for the dialog-open failure, unlike the registration failure, which uses a
			// notification.
			SolverenMessageBox.Show(errorMessage, ConfigBase.Translation["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
        }

        ///  <summary>
        /// Shows an error message on the screen.
        ///  </summary>
        ///  <param name="errorMessage">The error message to show.</param>
        private void ShowErrorSolverenNotification(string errorMessage)
        {
            SolverenNotification.Show(errorMessage, ConfigBase.Translation["Error"], MessageBoxImage.Error, true);
        }
    }

    /// <summary>
    /// ViewModel for the file association Windows 7 view.
    /// </summary>
    public class FileAssociationsWin7ViewModel : ViewModelBase
    {
        /// <summary>
        /// Exposed only as ICommand through ManageExtensionsCommand for the XAML binding.
        /// </summary>
        private RelayCommand _manageFileAssociationsCommand;
        private string _launchPath;
        private string _progName;
        private IList<string> _possiblySupportedExtensions;

        /// <summary>
        /// Occurs if it was failed to open the windows file association dialog.
        /// The string contains an error message in a presentable form.
        /// </summary>
        public event Action<string> OpenWindowsManageFileAssociationsDialogFailed;

        /// <summary>
        /// Occurs if it was failed to register the application for default programs.
        /// The string contains an error message in a presentable form.
        /// </summary>
        public event Action<string> RegisterApplicationForDefaultProgramsFailed;

        /// <summary>
        /// Gets the manage extensions command.
        /// </summary>
        /// <value>The manage extensions command.</value>
        public System.Windows.Input.ICommand ManageExtensionsCommand
        {
            get
            {
                return _manageFileAssociationsCommand;
            }
        }

        /// <summary>
        /// Creates a new FileAssociationsWin7ViewModel.
        /// </summary>
        /// <param name="extensions">The initial extensions to be registered (e.g. dxd).</param>
        /// <param name="progName">The program name wich handes the <paramref name="extensions"/>.</param>
        /// <param name="launchPath">The launch path of the application.</param>
        public FileAssociationsWin7ViewModel(IList<string> extensions, string progName, string launchPath)
        {
            if (extensions == null) { throw new ArgumentNullException("extensions"); }
            // An empty list is rejected, so the registration call always receives at least one
            // extension.
            if (extensions.Count == 0) { throw new ArgumentException("extensions"); }
            if (progName == null) { throw new ArgumentNullException("progName"); }
            // Names longer than 255 characters are rejected before anything is registered.
            if (progName.Length > 255) { throw new ArgumentException("progName"); }
            if (launchPath == null) { throw new ArgumentNullException("launchPath"); }
            // Covers empty and whitespace-only paths; the null check above keeps
            // ArgumentNullException for null.
            if (String.IsNullOrWhiteSpace(launchPath)) { throw new ArgumentException("launchPath"); }

            _launchPath = launchPath;
            _progName = progName;
            _possiblySupportedExtensions = extensions;

            // The false argument turns off weak references in the command, so the view model stays
            // referenced while the command lives.
            _manageFileAssociationsCommand = new RelayCommand(ManageFileAssociations, false);
        }

        /// <summary>
        /// Manages the file associations.
        /// </summary>
        private void ManageFileAssociations()
        {
            try
            {
                // Registration runs before the dialog opens so the program is known when the
                // associations window is shown for _progName.
                FileAssociationManager.RegisterApplication(_progName, "welnodor dental cad", _launchPath, _possiblySupportedExtensions);
            }
            catch (UserCancelException)
            {
                // A user cancel ends the whole operation silently, without opening the
                // associations window.
                return;
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException is reported to the user and also stops the dialog from
                // opening.
                OnRegisterApplicationForDefaultProgramsFailed(ex);
                return;
            }
            catch (Exception ex)
            {
                // Since this registration is pretty independent we should just allow it to fail.
                ErrorReporting.HandleException(ex);
            }

            // Reached after a successful registration or after an unexpected exception that was
            // only reported above.
            try
            {
                DefaultApplications.ShowAssociationsWindow(_progName);
            }
            catch (NotSupportedException ex)
            {
                // An unsupported OS is reported through ErrorReporting with false as its second
                // argument; no user event is raised.
                ErrorReporting.HandleException(new Exception("AppRegister.ShowRegistrationDialog.IvalidOSVersion", ex), false);
            }
            catch (Exception ex)
            {
                // Every other failure is turned into a translated message for the subscribed view.
                OnOpenWindowsManageFileAssociationsDialogFailed(ex);
            }
        }

        /// <summary>
        /// Invoked, if it was not possible to open the windows file associations dialog.
        /// </summary>
        /// <param name="ex">The occured exception.</param>
        protected void OnOpenWindowsManageFileAssociationsDialogFailed(Exception ex)
        {
            // With no subscriber the failure is dropped; nothing is shown or logged here.
            if (OpenWindowsManageFileAssociationsDialogFailed != null)
            {
                OpenWindowsManageFileAssociationsDialogFailed(ConfigBase.Translation.StringFormat("AppRegister.OpenManageFileAssociationsFailed", DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)));
            }
        }

        /// <summary>
        /// Invoked, if it was not possible to register the application for default programs.
        /// </summary>
        /// <param name="ex">The occured exception.</param>
        protected void OnRegisterApplicationForDefaultProgramsFailed(Exception ex)
        {
            if (RegisterApplicationForDefaultProgramsFailed != null)
            {
                // The message includes the text of all inner exceptions, formatted into the
                // translated template.
                RegisterApplicationForDefaultProgramsFailed(ConfigBase.Translation.StringFormat("AppRegister.RegisterApplicationForDefaultProgramsFailed", DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)));
            }
        }
    }
}
