using System;

namespace dorlaNia.Model
{
	// NOTE: We are using the CAD-Version of the ScanTypes, that's the one the user have to think about when scanning.
	public enum ScanType
	{
		/// <summary>
		/// Undefined 0 is the default. Every member has an explicit value, so existing numbers stay
		/// fixed; give new members new numbers.
		/// </summary>
		Undefined = 0,

		OverviewScan = 1,
		StandardScan = 2,
		PreparationScan = 3,
		BiteImpressionScan = 4,
		ScanAbutmentScan = 5,
		PreviewScan = 6,
		SingleScanFromCurrentView = 7,
        Pontic = 8,
        ImplantBridge = 9,
        VestibularRegistrationScan = 10,
        TactileScanOnePoint = 11,
        TactileScanOnePointWithCyl = 12,
        ImplantReferenceObjectForRegistration = 13,
        Impression = 14,
        ContactPointScan = 15,
        MultidieScan = 16,
        ArticulatorPlate = 17,
        DesktopDigitalImpressionBiteRegistrationScan = 18,
        ExtraBiteRegistrationScan = 19,
        SubstructureScan = 20,
        EdentulousJawScan = 21,
        AestheticPlateScan = 22
    }
}
