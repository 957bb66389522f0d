/*
 * Three comparison kinds: less than, greater than, or equal.
 */
namespace DentalGUIHelper
{
	public enum ComparisonType
	{
		LessThan,
		GreaterThan,
		Equal
	}
}
