/*
 * Preparation kinds, numbered explicitly from Crown (0) to Antagonist (5).
 */
namespace dorlaNia.Model
{
	public enum PreparationTypes
	{
		Crown = 0,
		Inlay = 1,
		Pontic = 2,
		Missing = 3,
		Healthy = 4,
        Antagonist = 5
	}
}
