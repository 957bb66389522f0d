using System.Windows.Controls;

namespace DentalConfig
{
    /// <summary>
    /// A ListView view without columns: the items are shown one below the other through their
    /// item template, like in a ListBox.
    /// </summary>
    public class PlainView : ViewBase
    {
        protected override object DefaultStyleKey
        {
            get { return typeof(ListBox); }
        }

        protected override object ItemContainerDefaultStyleKey
        {
            get { return typeof(ListBoxItem); }
        }
    }
}
