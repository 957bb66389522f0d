/*
 * Names three kinds of comparison: less than, greater than and equal.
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
