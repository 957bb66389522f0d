using DentalConfig.CAM;
using System;
using System.Windows;

namespace DentalConfig
{
    /// <summary>Indterface for scanner drivermanagement.</summary>
    /// <remarks>implementation is found in TDT, IOS, DualScan.</remarks>
    public interface ScannerManager
        : IDisposable
    {
        /// <summary>
        /// Implementations are IDisposable, so owners must call Dispose. The interface holds
        /// references to subscribers of these events until they unsubscribe.
        /// </summary>
        event ScannerManagerOnBeforeWritingScanToFile OnBeforeWritingScanToFile;
        /// <summary>
        /// Passes the old and new project file names, so subscribers can drop state tied to the old
        /// project.
        /// </summary>
        event TreatmentChangedEventHandler TreatmentChanged;
        event ScanFinishedEventHandler ScanFinished;
        /// <summary>Get Scanner program window. If this is not null, the scan manager window is running and visible.</summary>
        Window SolverenWindow { get; }
        /// <summary>Gets the scanner name.</summary>
        string ScannerName { get; }
        /// <summary>Get the nuber of the ScannerManager version.</summary>
        /// <remarks>With Version 2 welnodor respect the window ontop property.</remarks>
        int ScannerManagerVersion1 { get; }
        /// <summary>Gets the Development state of the scanner.</summary>
        DevelopmentState? ScannerDevelopmentState { get; }
        /// <summary>Gets true if Scanner is desktopScanner.</summary>
        bool? IsDesktopScanner { get; }
        /// <summary>Internal, do not use.</summary>
        Window CADWindow { get; set; }
        /// <summary>Contains the expire date of the evaluation version.</summary>
        DateTime? TrialExpireDate { get; set; }
        /// <summary>Passes additional Arguments to custom code.</summary>
        /// <remarks>For usage example see InternalScannerWrapper</remarks>
        object[] ScannerArguments { get; set; }

        /// <summary>Gets the treatmentpath of the currently loaded project.</summary>
        string TreatmentPath { get; }
        /// <summary>Bool if the required scans have been executed</summary>
        bool RequiredScansAlreadyExecuted { get; }

        /// <summary>
        /// The bool result reports whether the project was closed. With askForConfirmation true,
        /// the user is asked before closing.
        /// </summary>
        bool CloseProject (bool askForConfirmation);
        bool LoadProject (string dentalProjectFileName);
        /// <summary>
        /// Allows to trigger an AutoConnect to the scanner device.
        /// </summary>
        /// <returns>True, when AutoConnect succeded, otherwise false.</returns>
        Boolean AutoConnectToScannerIfRequired();
    }
}
