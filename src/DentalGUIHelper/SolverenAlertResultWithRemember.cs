using DentalGUIHelper;

namespace DentalConfig.WPF
{
    /// <summary>
    /// The answer of a <see cref="SolverenAlert"/>: the button that was clicked (None when the
    /// wait was cancelled) and whether the user asked to remember it.
    /// </summary>
    public struct SolverenAlertResultWithRemember
    {
        public SolverenAlertButton Result;
        public bool Remember;
    }
}
