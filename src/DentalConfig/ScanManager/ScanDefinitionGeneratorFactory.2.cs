using System;
using dorlaNia;
using dorlaNia.Model;

namespace DentalConfig.ScanManager {
  /// <summary>
  /// Factory to create the ScanDefinition generators
  /// </summary>
  public static class ScanDefinitionGeneratorFactory {
    /// <summary>
    /// Gets or sets the article plate scanning upper or lower.
    /// </summary>
    /// <value>
    /// The article plate scanning upper or lower.
    /// </value>
    public static ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [article plate scanning include vestibulaer].
    /// </summary>
    /// <value>
    /// <c>true</c> if [article plate scanning include vestibulaer]; otherwise, <c>false</c>.
    /// </value>
    public static bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }

    [Obsolete]
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(dorlaNia.Model.Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit) {
      return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, null);
    }

    [Obsolete]
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit, IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter) {
      return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, false, dieIdToDisplayStringConverter);
    }

    /// <summary>
    /// Creates a desktop scanner specific scan definition generator
    /// </summary>
    /// <param name="treatment">must not be null</param>
    /// <param name="useExtraJawScanMarkerForScanPerUnit">activate if tooth positions integration should be used - this requires an extra jaw scan</param>
    /// <returns></returns>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit, bool useExtraJawScanMarkerForScanPerUnit, IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter) {
      // Every value passed to this method goes into the settings object; the two articulator plate
      // values are copied from the static defaults afterwards.
      var results = new ScanDefinitionGeneratorDesktop(new ScanDefinitionGeneratorSettingsDesktop() {
        Treatment = treatment,
        OverviewScanSupported = overviewScanSupported,
        SeparateScanForPontic = singleScanForPontic,
        UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
        DieIdConverter = dieIdToDisplayStringConverter,
        UseScanPerUnit = useSingleScanPerUnit

      });

      // The static articulator plate defaults are copied in when the generator is created, so
      // changing them later does not affect generators that already exist.
      results.ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer;
      results.ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower;

      return results;
    }

    /// <summary>
    /// Creates a desktop scanner specific scan definition generator
    /// </summary>
    /// <param name="settings">must not be null</param>
    /// <returns></returns>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(ScanDefinitionGeneratorSettingsDesktop settings) {
      var result = new ScanDefinitionGeneratorDesktop(settings);

      result.ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer;
      result.ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower;

      return result;
    }

    /// <summary>
    /// Creates the IO-Scanner specific scan definition generator.
    /// </summary>
    /// <param name="treatment">must not be null</param>
    /// <param name="IsDesktopScanner">Is the scanner a Desktop-Scanner or an IO-scanner</param>
    /// <returns></returns>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorIO(dorlaNia.Model.Treatment treatment, bool IsDesktopScanner) {
      return new ScanDefinitionGeneratorIO(treatment, IsDesktopScanner);
    }

    /// <summary>
    /// Creates the implant-only saving scanner specific scan definition generator.
    /// </summary>
    /// <param name="treatment">must not be null</param>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorImplantOnly(dorlaNia.Model.Treatment treatment, ScanType scanType, bool makeImplantReferenceScan) {
      // The trailing false is always passed; callers of this factory method cannot set it.
      return new ScanDefinitionGeneratorImplantOnly(treatment, scanType, makeImplantReferenceScan, false);
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactile(dorlaNia.Model.Treatment treatment, bool useExtraJawScanMarkerForScanPerUnit, bool mergeJobsOfSameType) {
      var result = new ScanDefinitionGeneratorTactile(
          new ScanDefinitionGeneratorSettingsTactile() {
            Treatment = treatment,
            UseScanPerUnit = !mergeJobsOfSameType,
            UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit
          });
      // Only this tactile factory applies the omit setting; the preparations-only generator below
      // leaves it at its default.
      result.OmitRegistrationMarkerForPreparations = ConfigBase.ApplicationSettings.ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner;

      return result;
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactilePreparationsOnly(dorlaNia.Model.Treatment treatment) {
      return new ScanDefinitionGeneratorTactile(
          new ScanDefinitionGeneratorSettingsTactile() {
            ForcePreparationsAsExtraJawScanOnly = true,
            Treatment = treatment
          });
    }
  }
}
