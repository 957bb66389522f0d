/*
 * Pulls a keyword and display text out of each element of a filtered view of another library, one
 * pair per numbered level. The static constructor runs once per element type T and maps each level
 * to the properties carrying DisplayInformationAttribute or KeywordAttribute, keeping the highest
 * level found by either. That maximum goes to the base class at construction. A lookup gives null
 * past the level limit, when the level has no display-information property, or when the keyword is
 * null.
 */
using DentalConfig.DatabaseAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DentalConfig.GenericLibrary
{
    public class FilteredLibrary<T> : FilteredLibraryBase<T>, System.ComponentModel.INotifyPropertyChanged where T: class
    {
        private static int _MaxLevel;

        private static Dictionary<int, System.Reflection.PropertyInfo> _DisplayInformationOfLevel;

        private static Dictionary<int, System.Reflection.PropertyInfo> _KeywordOfLevel;

        static FilteredLibrary()
        {
            _MaxLevel = 0;
            _DisplayInformationOfLevel = new Dictionary<int, System.Reflection.PropertyInfo>();
            _KeywordOfLevel = new Dictionary<int, System.Reflection.PropertyInfo>();
            // When two properties share a level, the one later in GetProperties order replaces the
            // earlier.
            foreach (var property in typeof(T).GetProperties().Where(p => Attribute.IsDefined(p, typeof(DisplayInformationAttribute))))
            {
                DisplayInformationAttribute displayInfoAttr = (DisplayInformationAttribute)property.GetCustomAttribute(typeof(DisplayInformationAttribute),false);

                _DisplayInformationOfLevel[displayInfoAttr.Level] = property;
                if (displayInfoAttr.Level > _MaxLevel)
                {
                    _MaxLevel = displayInfoAttr.Level;
                }
            }
            // Keyword-only levels still raise _MaxLevel: display levels 1 and 2 plus keyword level
            // 3 give 3.
            foreach (var property in typeof(T).GetProperties().Where(p => Attribute.IsDefined(p, typeof(KeywordAttribute))))
            {
                KeywordAttribute keywordAttr = (KeywordAttribute)property.GetCustomAttribute(typeof(KeywordAttribute), false);

                _KeywordOfLevel[keywordAttr.Level] = property;
                if (keywordAttr.Level > _MaxLevel)
                {
                    _MaxLevel = keywordAttr.Level;
                }
            }

        }

        /// <summary>
        /// _MaxLevel is final here, since the static constructor finishes before any instance is
        /// built.
        /// </summary>
        public FilteredLibrary(IGenericLibrary<T> libraryToFilter) : base(libraryToFilter, _MaxLevel)
        {
        }

        protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(T s, int level)
        {
            // The limit is the base class's MaxLevel, not the static field read directly.
            if (level > MaxLevel)
            {
                return null;
            }
            return DisplayInformationOfLevelStatic(s, level);
        }

        protected static KeywordAndDisplayInformation? DisplayInformationOfLevelStatic(T s, int level)
        {
            string? a = null;
            System.Reflection.PropertyInfo info;
            if (_KeywordOfLevel.TryGetValue(level,out info))
            {
                // The property's value must be a string or null, or this cast throws.
                a = (string?)info.GetValue(s);
            }

            // A level with no display-information property gives no result, even when it has a
            // keyword.
            System.Reflection.PropertyInfo displayInfo;
            if (!_DisplayInformationOfLevel.TryGetValue(level, out displayInfo))
            {
                return null;
            }
            var aResult = new KeywordAndDisplayInformation(a, (string?)displayInfo.GetValue(s));

            // A level with a display property but no keyword property, or whose keyword value is
            // null, also yields null.
            if (aResult.Keyword == null)
            {
                return null;
            }

            return aResult;
        }
    }
}
