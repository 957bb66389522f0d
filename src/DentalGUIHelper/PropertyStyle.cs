using System.Windows;

namespace DentalGUIHelper
{
    /// <summary>
    /// A style that can be previewed on the element of a <see cref="Property"/> in the
    /// WPFPropertiesEditor, with the resource key it is stored under.
    /// </summary>
    public class PropertyStyle
    {
        public PropertyStyle(string key, Style style)
        {
            Key = key;
            Style = style;
        }

        public string Key { get; private set; }

        public Style Style { get; private set; }
    }
}
