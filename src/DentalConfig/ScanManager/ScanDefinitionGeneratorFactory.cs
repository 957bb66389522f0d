/*
 * Builds the concrete scan definition generators for desktop, intraoral-flag, implant-only and
 * tactile use. The two static articulator plate properties are copied onto each desktop generator
 * when it is created, so they must be set before the call; later changes do not reach generators
 * already built. The obsolete overloads chain down to the six-argument overload. Generators from
 * the other methods do not receive those static values.
 */
using System;
using dorlaNia;
using dorlaNia.Model;

namespace DentalConfig.ScanManager;

public static class ScanDefinitionGeneratorFactory
{
    public static ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }

    public static bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }

    [Obsolete]
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment,
        bool overviewScanSupported,
        bool singleScanForPontic,
        bool useSingleScanPerUnit)
    {
        // Forwards with a null die id converter, so DisplayDieIdFromDieId falls back to the plain
        // number.
        return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, null);
    }

    [Obsolete]
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment,
        bool overviewScanSupported,
        bool singleScanForPontic,
        bool useSingleScanPerUnit,
        IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter)
    {
        // The extra-jaw-scan marker for scan-per-unit is fixed to false on this path.
        return GetScanDefinitionGeneratorDesktop(treatment, overviewScanSupported, singleScanForPontic, useSingleScanPerUnit, false, dieIdToDisplayStringConverter);
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(Treatment treatment,
        bool overviewScanSupported, bool singleScanForPontic, bool useSingleScanPerUnit, bool useExtraJawScanMarkerForScanPerUnit, IDieIdToDieDisplayIdConverter dieIdToDisplayStringConverter)
    {
        return new ScanDefinitionGeneratorDesktop(new ScanDefinitionGeneratorSettingsDesktop
        {
            Treatment = treatment,
            OverviewScanSupported = overviewScanSupported,
            SeparateScanForPontic = singleScanForPontic,
            UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
            DieIdConverter = dieIdToDisplayStringConverter,
            UseScanPerUnit = useSingleScanPerUnit,
        })
        {
            // The object initializer runs after the constructor, so these values overwrite
            // whatever the constructor set.
            ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer,
            ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower
        };
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorDesktop(ScanDefinitionGeneratorSettingsDesktop settings)
    {
        return new ScanDefinitionGeneratorDesktop(settings)
        {
            ArticulatorPlateScanningIncludeVestibulaer = ArticulatorPlateScanningIncludeVestibulaer,
            ArticulatorPlateScanningUpperOrLower = ArticulatorPlateScanningUpperOrLower
        };
    }

    /// <summary>
    /// Only the treatment and desktop flag reach this generator; the articulator plate statics are
    /// not applied.
    /// </summary>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorIO(Treatment treatment, bool IsDesktopScanner)
    {
        return new ScanDefinitionGeneratorIO(treatment, IsDesktopScanner);
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorImplantOnly(Treatment treatment, ScanType scanType, bool makeImplantReferenceScan)
    {
        // The fourth constructor argument is always false here.
        return new ScanDefinitionGeneratorImplantOnly(treatment, scanType, makeImplantReferenceScan, false);
    }

    public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactile(Treatment treatment, bool useExtraJawScanMarkerForScanPerUnit, bool mergeJobsOfSameType)
    {
        // Scan-per-unit is the inverse of merging jobs of the same type: merging true gives one
        // scan per job type.
        return new ScanDefinitionGeneratorTactile(new ScanDefinitionGeneratorSettingsTactile
        {
            Treatment = treatment, UseScanPerUnit = !mergeJobsOfSameType, UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
        })
        {
            // Read from application settings at creation. When true, in the orientation-aware
            // branch of PostProcessScanDefinitionNaming, a preparation scan whose file name lacks
            // "extrajawscan" keeps its name instead of being renamed unregistered.
            OmitRegistrationMarkerForPreparations = ConfigBase.ApplicationSettings.ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner
        };
    }

    /// <summary>
    /// Forces preparations into extra-jaw scans only; this method does not set the
    /// omit-registration-marker flag or the articulator plate values.
    /// </summary>
    public static IScanDefinitionGenerator GetScanDefinitionGeneratorTactilePreparationsOnly(Treatment treatment)
    {
        return new ScanDefinitionGeneratorTactile(new ScanDefinitionGeneratorSettingsTactile
        {
            ForcePreparationsAsExtraJawScanOnly = true,
            Treatment = treatment
        });
    }
}
