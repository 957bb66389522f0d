using System;
using System.Windows.Input;

namespace DentalConfig.FileFilters
{
  /// <summary>
  /// Once a selection has started, the implementation must raise NotifySelectionClosed, including
  /// after CancelSelectionCommand stops it. Otherwise the selection never ends, and a window
  /// blocked through BlockWindowOnSelection stays blocked. CancelSelectionCommand may run at any
  /// moment, so the reset it does cannot depend on selection progress.
  /// </summary>
  public interface IFilterCustomFunctionDataSelectionHelper
  {
  /// <summary>
  /// This helps to determine that the selection was already selected before.
  /// </summary>
  string SelectionHelperKey { get; }
  /// <summary>
  /// In case this is true, input files can be selected via the selection helper.
  /// </summary>
  bool ShowSelectFilesButton { get; }
  /// <summary>
  /// This is the text shown at the button.
  /// </summary>
  string SelectFilesButtonText { get; }
  /// <summary>
  /// In case this option is available, the text and the command of the selection helper will
  /// block the whole CAD window including the panels.
  /// </summary>
  bool BlockWindowOnSelection { get; }
  /// <summary>
  /// This is the text shown at the block window overlay.
  /// </summary>
  string BlockWindowMessageText { get; }
  /// <summary>
  /// This is the command being executed when the user clicking the select files button.
  /// Per default ExecuteWindow gets called.
  /// </summary>
  /// <remarks>Avoid relying on SelectFilesCommand.CanExecute(CommandParameter)==true.</remarks>
  ICommand SelectFilesCommand { get; }
  /// <summary>
  /// The cancel selection command may be run any time. If the command is executed, the data
  /// provider must stop working and reset all settings.
  /// </summary>
  ICommand CancelSelectionCommand { get; }
    /// <summary>
    /// If a selection process was created, the implementation of this data helper must execute
    /// the NotifySelectionClosed event. Otherwise the windows selection will be endless.
    /// </summary>
    event EventHandler NotifySelectionClosed;
  }
}
