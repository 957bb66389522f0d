/*
 * Scan data kinds, numbered explicitly from Unknown (0) to WaxupBothWay (12), so reordering
 * members keeps their numbers.
 */
namespace dorlaNia.Model
{
	public enum ScanDataType
	{
		Unknown = 0,
        Preview = 1,
        Situ = 2,
        ScanAbutment = 3,
        Overview = 4,
        Gingiva = 5,
        Antagonist = 6,
        Waxup = 7,
        Preparation = 8,
        Registration = 9,
        Healthy = 10,
        Pontic=11,
        WaxupBothWay = 12
    }
}
