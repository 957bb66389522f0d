using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace DentalGUIHelper
{
    /// <summary>
    /// One public property of the element selected in the WPFPropertiesEditor. A writable property
    /// of type Style also lists the application's styles that fit the element.
    /// </summary>
    public class Property
    {
        private FrameworkElement _owner;
        private PropertyInfo _propertyInfo;
        private List<PropertyStyle> _styles;

        public Property(FrameworkElement owner, PropertyInfo propertyInfo, RelayCommand refreshPropertiesCommand, RelayCommand demandRebuildTreeCommand)
        {
            _owner = owner;
            _propertyInfo = propertyInfo;
            Name = propertyInfo.Name;
        }

        public string Name { get; private set; }

        public bool IsStyleWritable
        {
            get { return _propertyInfo != null && _propertyInfo.CanWrite && _propertyInfo.PropertyType == typeof(Style); }
        }

        /// <summary>
        /// The styles of the application resources (merged dictionaries included) whose target
        /// type is the element's type or one of its base types; empty unless IsStyleWritable.
        /// </summary>
        public List<PropertyStyle> Styles
        {
            get
            {
                if (_styles == null)
                {
                    _styles = new List<PropertyStyle>();
                    if (IsStyleWritable && _owner != null && Application.Current != null)
                        CollectStyles(Application.Current.Resources, _styles);
                }
                return _styles;
            }
        }

        /// <summary>
        /// Drops the references to the element so a closed editor does not keep it alive.
        /// </summary>
        public void Cleanup()
        {
            _owner = null;
            _propertyInfo = null;
            _styles = null;
        }

        private void CollectStyles(ResourceDictionary dictionary, List<PropertyStyle> styles)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                Style style = entry.Value as Style;
                if (style != null && style.TargetType != null && style.TargetType.IsAssignableFrom(_owner.GetType()))
                    styles.Add(new PropertyStyle(entry.Key.ToString(), style));
            }
            foreach (ResourceDictionary merged in dictionary.MergedDictionaries)
                CollectStyles(merged, styles);
        }
    }
}
