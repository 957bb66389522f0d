/*
 * Plain data holder pairing a lower and an upper bound with a snap value; it contains no logic.
 */
namespace DentalGUIHelper
{
    public class SliderSnapPoint
    {
        public double LowerBound { get; set; }

        public double UpperBound { get; set; }

        public double SnapValue { get; set; }
    }
}
