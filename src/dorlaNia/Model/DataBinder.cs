/*
 * Declares the enums of the dental case model: implant, preparation and antagonist types,
 * articulation options, additional-scan registration, scan types, origins and scan data types.
 * Most begin with Undefined or Unknown at zero, and default(T) is zero, so an unset field reads as
 * that member.
 */
using DentalConfig;
using DentalConfig.CaseManager;
using DentalConfig.Domain.Scanner;
using DentalConfig.Exception;
using DentalConfig.WelnodorIpc;
using DentalConfig.Logging;
using DentalConfig.Parameters;
using System;

namespace dorlaNia.Model
{
    /// <summary>
    /// Values after Undefined are numbered implicitly, so None is 1 and SubstructureScan is 10.
    /// Inserting a member mid-list renumbers every member after it.
    /// </summary>
    public enum ImplantTypes
    {
        Undefined = 0,
        None,
        StockAbutment,
        CustomAbutment,
        WithoutAbutment,
        CustomAbutmentWithImport,
        WithoutAbutmentWithImport,
        CustomAbutmentManual,
        WithoutAbutmentManual,
        PostAndCore,
        SubstructureScan
    }

    /// <summary>
    /// Values are explicit, and Crown is zero here, so an unset field of this type reads as Crown.
    /// </summary>
    public enum PreparationTypes
    {
        Crown = 0,
        Inlay = 1,
        Pontic = 2,
        Missing = 3,
        Healthy = 4,
        Antagonist = 5
    }
    /// <summary>
    /// The two negative members sit below Undefined (0). The named setups run from 1 to 12 with
    /// explicit values.
    /// </summary>
    public enum AntagonistType
    {
        /// <summary>
        /// SolveRen Articulator undefined jaw identificator
        /// </summary>
        ArticulatorUndefined = -2,
        /// <summary>
        /// Type of Antagonist could not (yet) be decided
        /// (mush bite - no marker system docking station / alignment jig used / undefined articulator)
        /// </summary>
        Error = -1,
        Undefined = 0,
        MushBite = 1,
        RegisteredJaws = 2,
        ArticulatorPforzheim = 3,
        ArticulatorPforzheimLegacy = 4,
        ArticulatorKoblach = 5,
        ArticulatorMunich = 6,
        ArticulatorBiberach = 7,
        SoftwareRegistration = 8,
        SoftwareRegistrationAD = 9,
        DigitalImpressionScan = 10,
        ArticulatorBrazil = 11,
        ArticulatorLouisville = 12
    }
    /// <summary>
    /// Explicit values from Undefined = 0 to Unregistered = 4.
    /// </summary>
    public enum ArticulationOption
    {
        Undefined = 0,
        ArticulatorPlate = 1,
        TransferPlate = 2,
        ArticulatorJig = 3,
        Unregistered = 4
    }
    /// <summary>
    /// Registered is 0 here, so an unset field of this type reads as Registered.
    /// </summary>
    public enum AdditionalScanRegistrationType
    {
        Registered = 0,
        Unregistered = 1,
        Preregistered = 2
    }

    /// <summary>
    /// Implicit numbering from Undefined = 0: OverviewScan is 1, and AestheticPlateScan is 22.
    /// Order matters wherever these values are stored as numbers.
    /// </summary>
    public enum ScanType
    {
        Undefined = 0,
        OverviewScan,
        StandardScan,
        PreparationScan,
        BiteImpressionScan,
        ScanAbutmentScan,
        PreviewScan,
        SingleScanFromCurrentView,
        Pontic,
        ImplantBridge,
        VestibularRegistrationScan,
        TactileScanOnePoint,
        TactileScanOnePointWithCyl,
        ImplantReferenceObjectForRegistration,
        Impression,
        ContactPointScan,
        MultidieScan,
        ArticulatorPlate,
        DesktopDigitalImpressionBiteRegistrationScan,
        ExtraBiteRegistrationScan,
        SubstructureScan,
        EdentulousJawScan,
        AestheticPlateScan
    }
    /// <summary>
    /// Unregistered (1) and Preregistered (2) match AdditionalScanRegistrationType, but Registered
    /// is 3 here and 0 there. A numeric cast from that enum therefore turns Registered into
    /// Unknown.
    /// </summary>
    public enum Origin
    {
        Unknown = 0,
        Unregistered = 1,
        Preregistered = 2,
        Registered = 3
    }
    /// <summary>
    /// Implicit numbering from Unknown = 0 to WaxupBothWay = 12.
    /// </summary>
    public enum ScanDataType
    {
        Unknown = 0,
        Preview,
        Situ,
        ScanAbutment,
        Overview,
        Gingiva,
        Antagonist,
        Waxup,
        Preparation,
        Registration,
        Healthy,
        Pontic,
        WaxupBothWay
    }
}
