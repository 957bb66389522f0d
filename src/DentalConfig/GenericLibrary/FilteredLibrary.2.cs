/*
 * Reads the DisplayInformation and Keyword attributes on T's public properties once per closed
 * type, mapping each attribute level to its property and tracking the highest level. That highest
 * level goes to the base constructor. Per-item lookups then use the maps to read a keyword and a
 * display string for a given level by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DentalConfig.GenericLibrary
{
    public class FilteredLibrary<T> : FilteredLibraryBase<T>, System.ComponentModel.INotifyPropertyChanged where T : class
    {
        /// <summary>
        /// Highest level found on either attribute; it stays 0 when T has neither.
        /// </summary>
        private static int _MaxLevel = 0;
        private static Dictionary<int, System.Reflection.PropertyInfo> _DisplayInformationOfLevel;
        private static Dictionary<int, System.Reflection.PropertyInfo> _KeywordOfLevel;

        static FilteredLibrary()
        {
            _DisplayInformationOfLevel = new Dictionary<int, System.Reflection.PropertyInfo>();
            _KeywordOfLevel = new Dictionary<int, System.Reflection.PropertyInfo>();
            foreach (var pi in typeof(T).GetProperties().Where(p => Attribute.IsDefined(p, typeof(DisplayInformationAttribute))))
            {
                var displayInfoAttribute = (DisplayInformationAttribute)pi.GetCustomAttribute(typeof(DisplayInformationAttribute), false);
                // A second property with the same level replaces the first one in the map.
                _DisplayInformationOfLevel[displayInfoAttribute.Level] = pi;
                // For example, display levels 1 and 3 with keyword level 2 give _MaxLevel 3.
                if (displayInfoAttribute.Level > _MaxLevel)
                    _MaxLevel = displayInfoAttribute.Level;
            }
            foreach (var pi in typeof(T).GetProperties().Where(p => Attribute.IsDefined(p, typeof(KeywordAttribute))))
            {
                var keywordInfoAttribute = (KeywordAttribute)pi.GetCustomAttribute(typeof(KeywordAttribute), false);
                _KeywordOfLevel[keywordInfoAttribute.Level] = pi;
                if (keywordInfoAttribute.Level > _MaxLevel)
                    _MaxLevel = keywordInfoAttribute.Level;
            }
        }
        /// <summary>
        /// _MaxLevel is already filled because the static constructor runs before the first
        /// instance is created.
        /// </summary>
        public FilteredLibrary(IGenericLibrary<T> libraryToFilter) : base(libraryToFilter, _MaxLevel)
        {
        }

        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(T s, int level)
        {
            // Levels beyond the maximum return null without any reflection.
            if (level > MaxLevel)
                return null;
            return DisplayInformationOfLevelStatic(s, level);
        }

        protected static KeywordAndDisplayInformation? DisplayInformationOfLevelStatic(T s, int level)
        {
            string keyword = null;
            if (_KeywordOfLevel.TryGetValue(level, out var pi))
                keyword = (string)pi.GetValue(s);
            // A level with no display property gives no entry, even when it has a keyword.
            if (!_DisplayInformationOfLevel.TryGetValue(level, out var displayPi))
                return null;
            var resVal = new KeywordAndDisplayInformation(keyword, (string)displayPi.GetValue(s));
            // So an entry needs a non-null keyword: a display value on its own still returns null.
            if (resVal.Keyword == null)
                return null;
            return resVal;

        }

    }
}
