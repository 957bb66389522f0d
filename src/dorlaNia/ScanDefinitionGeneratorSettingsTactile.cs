/*
 * Holds the treatment and three flags for tactile scan-definition generation, as plain settable
 * properties.
 */
using dorlaNia.Model;
using DentalConfig;
using DentalConfig.ScanManager;

namespace dorlaNia {
	public class ScanDefinitionGeneratorSettingsTactile {
		public Treatment Treatment { get; set; }
		public bool ForcePreparationsAsExtraJawScanOnly { get; set; }
		public bool UseScanPerUnit { get; set; }
		public bool UseExtraJawScanMarkerForScanPerUnit { get; set; }
	}

}
