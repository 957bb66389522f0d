using dorlaNia.Model;

namespace dorlaNia.Configuration.Model
{
    /// <summary>
    /// One scanning program of the scanner configuration: the scan type it serves and, optionally,
    /// the articulation option it is meant for (Undefined for a general program).
    /// </summary>
    public class ScanStrategy
    {
        public ScanType ScanType { get; set; }

        public ArticulationOption ArticulationOption { get; set; }
    }
}
