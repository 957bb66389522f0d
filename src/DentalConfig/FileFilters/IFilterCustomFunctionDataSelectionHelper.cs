namespace DentalConfig.FileFilters
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Defines interface for providing additional UI when selecting file filter data
    /// </summary>
    public interface IFilterCustomFunctionDataSelectionHelper
    {
        /// <summary>
        /// Gets a unique id that can be used to verify the correct helper
        /// </summary>
        /// <remarks>
        /// If no key is provided the view-model will always use the associated data selection helper
        /// </remarks>
        string SelectionHelperKey { get; }

        /// <summary>
        /// Gets a value indicating whether a "select files" button should be displayed
        /// </summary>
        bool ShowSelectFilesButton { get; }

        /// <summary>
        /// Gets the content for the "select files" button
        /// </summary>
        string SelectFilesButtonText { get; }

        /// <summary>
        /// Gets a value indicating whether a transparent overlay should be displayed to block the filter window
        /// </summary>
        bool BlockWindowOnSelection { get; }

        /// <summary>
        /// Gets the content for the "blocked" window filter overlay
        /// </summary>
        string BlockWindowMessageText { get; }

        /// <summary>
        /// Gets a command to start performing file selection
        /// </summary>
        /// <remarks>
        /// This command should signal <see cref="NotifySelectionClosed"/> once the selection process is completed or aborted.
        /// </remarks>
        ICommand SelectFilesCommand { get; }

        /// <summary>
        /// Gets a command that should cancel a running selection command gracefully
        /// </summary>
        ICommand CancelSelectionCommand { get; }

        /// <summary>
        /// Implementors should signal once either: 
        /// 1) Selection has been performed or canceled and the dialog should continue (<see cref="SelectFilesCommand"/>)
        /// 2) Selection has been aborted and the dialog should either close or restore it's previous state
        /// </summary>
        event EventHandler NotifySelectionClosed;
    }
}
