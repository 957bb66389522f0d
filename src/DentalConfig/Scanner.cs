/*
 * Scanner manager contract and its delegates. The manager exposes the application and CAD windows,
 * scanner identity and state, a treatment path and CAD arguments. It loads and closes projects and
 * auto-connects, and it raises events before a scan is written, when the treatment changes and
 * when a scan finishes. It is IDisposable.
 */
using System;
using System.Windows;

namespace DentalConfig {
    public delegate void ScannerManagerOnBeforeWritingScanToFile(string pluginName, string fileName, object ViewerObjectToWrite);
    public delegate void TreatmentChangedEventHandler(string oldDentalProjectFileName, string newDentalProjectFileName);
    public delegate bool OptionSelectionRequired(int selection);

    public interface ScannerManager : IDisposable {
        event ScannerManagerOnBeforeWritingScanToFile OnBeforeWritingScanToFile;
        event TreatmentChangedEventHandler TreatmentChanged;
        Window SolverenWindow { get; }

        string ScannerName { get; }
        int ScannerManagerVersion1 { get; }
        /// <summary>
        /// These nullable members can be null, which callers must handle before reading the value.
        /// </summary>
        DevelopmentState? ScannerDevelopmentState { get; }
        bool? IsDesktopScanner { get; }
        /// <summary>
        /// Gets or sets the Instance of the cad window
        /// </summary>
        /// <value>The cad window.</value>
        System.Windows.Window CADWindow { get; set; }
        /// <summary>
        /// A settable trial expiry date that may be null.
        /// </summary>
        DateTime? TrialExpireDate { get; set; }
        /// <summary>
        /// Params the CAD passes to the ScannerManager
        /// </summary>
        object[] ScannerArguments { get; set; }
        string TreatmentPath { get; }        
        bool RequiredScansAlreadyExecuted { get; }
        event ScanFinishedEventHandler ScanFinished;
        bool CloseProject(bool askForConfirmation);
        bool LoadProject(string dentalProjectFileName);
        bool AutoConnectToScannerIfRequired();
    }

    /// <summary>
    /// Declared after the interface that uses it; order within a namespace doesn't matter in C#.
    /// </summary>
    public delegate void ScanFinishedEventHandler(string treatmentPath, bool succeeded, string additionalInfo, int option);
    /// <summary>
    /// The bool is true when a walk over the object starts and false when it stops.
    /// </summary>
    public delegate void VisualTreeConfiguratorWalkEventHandler(System.Windows.DependencyObject walkingThisObjectRightNow, bool if_true_started_otherwise_stoped);
}
