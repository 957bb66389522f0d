using System.Collections.ObjectModel;


namespace DentalGUIHelper
{
    /// <summary>
    /// Represents the possible steps that could be taken when a collection of items. It's a helper class used to map a dumb
    /// and unnavigable collection of items to a user-friendly slider.
    /// </summary>
    public class SliderSnapPointsCollection : Collection<SliderSnapPoint>
    {
    }
}
