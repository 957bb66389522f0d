using System.Runtime.InteropServices;
using dorlaNia.Model;

namespace dorlaNia
{
  /// <summary>
  /// This class is used to deliver all required settings and treatment information to the
  /// ScandDefinitionGenerator component. If there are general changes in the order creation
  /// it must be guaranteed, that as few as possible scanners must change their code. This
  /// is the reason for creating this class and the base classes.
  /// </summary>

  public class ScanDefinitionGeneratorSettingsDesktop
  {
    /// <summary>
    /// This property gives the ScanDefinitionGenerator information about what type
    /// of restoration should be scanned.
    /// </summary>
    public Treatment Treatment { get; set; }

    /// <summary>
    /// True, if the scanner supports a overview scan of the jaw, false otherwise.
    /// </summary>
    public bool OverviewScanSupported { get; set; }

    /// <summary>
    /// True, if the pontics should be scanned separately, false otherwise.
    /// </summary>
    public bool SeparateScanForPontic { get; set; }

    /// <summary>
    /// This object converts die ids used in treatment.xml to die ids used in the scanner
    /// plate to displays custom die ids in the GUI.
    /// </summary>
    public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

    /// <summary>
    /// Returns the die id count 
    /// </summary>
    public int? DieCount { get; set; }

    /// <summary>
    /// True, if prep. restorations and opposing teeth should be scanned in the same job, else false.
    /// </summary>
    public bool ScanPrepsOnMultiDie { get; set; }

    /// <summary>
    /// This property indicates if the suffix _extrajawscanrequired must be appended to
    /// _preparation scans.
    /// </summary>
    public bool UseExtraJawScanMarkerForScanPerUnit { get; set; }

    /// <summary>
    /// The _extrajawscanrequired marker is required for optimized preparation as well. Prior to build 654 
    /// a hack was used within the createScanDefinitions method. ScanPerUnit was set to false for optimized
    /// prep. treatments and UseExtraJawScanMarkerForScanPerUnit to true. A new property ForceExtraJawScan
    /// is the clean solution.
    /// </summary>
    public bool ForceExtraJawScanMarkerForOptimizedPreparations { get; set; }

    /// <summary>
    /// Indicates if the scanner needs a scan per unit during the working process.
    /// </summary>
    public bool UseScanPerUnit { get; set; }

    /// <summary>
    /// decides if a scan is required to perform implant (ref) registration
    /// </summary>
    public bool IsImplantReferenceScanner { get; set; }

    /// <summary>
    /// decides if a scan is required to perform implant position registration
    /// </summary>
    public bool IsImplantPositionScanner { get; set; }
    /// <summary>
    /// Carries a scanner capability to the scan definition generator; it is not read in this class.
    /// </summary>
    public bool ScannerDeliversTrianglePatchesInsteadOfPointClouds { get; set; }

    /// <summary>
    /// Wether or not the bilateral checkbox was ticker in form of the waxup scan - scanning starts with lower jaw first and second is upper jaw - vice versa
    /// </summary>
    public bool ScanWaxupFromBothWay { get; set; }

    /// <summary>
    /// Wether or not the articulator should be treated as registered jaws and no search for matching jaws is ever needed.
    /// In this case the article entity is marked as UpperJaw
    /// </summary>
    public bool TreatArticulatorAsRegisteredJaws { get; set; }

    /// <summary>
    /// Triggers the TreatArticulatorAsRegisteredJaws = true mechanism to ensure, that a vestibular scan is scanned. This
    /// scan may be a dummy scan without teeth scanned.
    /// </summary>
    public bool VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws { get; set; }

    /// <summary>
    /// Should be set true, if lower jaw scans must contain a flat plate with artificial 
    /// teeth from a transfer plate. If the scanner has a knowledge about the transfer plate, it's 
    /// able to scan it's stuff.
    /// </summary>
    public bool ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans { get; set; }

    /// <summary>
    /// The ScanManager may provide a scan per registration during
    /// scanning.
    /// </summary>
    public ArticulationOption ArticulationOptionForScanning { get; set; }

    /// <summary>
    /// Instead of preregistration marker this marker is added 
    /// </summary>
    public bool EnforcePreRegisteredRegistrationMarkerForPreparations { get; set; }

    /// <summary>
    /// This variable is used to enforce some extra scanmanager handling for some scanners w/o refactoring the scminmanager
    /// This should be removed if scminmanager is refactored and that handling is not required anymore.
    /// </summary>
    public string ScannerName { get; set; }
  }
}
