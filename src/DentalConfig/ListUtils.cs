/*
 * Extension helpers that join int or string lists into one string, plus enum member lookups cached
 * per type. Three static dictionaries cache, per enum type, the distinct values, the value–name
 * pairs and a value-to-name dictionary. Each cache is filled once under its own lock, and the same
 * instance is returned on every later call for that type. The later caches are built from the
 * earlier ones, so their locks are always taken in the order dictionary, pairs, values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    public static class ListUtils
    {
        private static Dictionary<Type, IList> _enumValueCache = new Dictionary<Type, IList>();
        private static Dictionary<Type, IList> _enumValueCacheWithNames = new Dictionary<Type, IList>();
        private static Dictionary<Type, IDictionary> _enumValueCacheWithNamesAsDict = new Dictionary<Type, IDictionary>();
        
        /// <summary>
        /// Each item is prefixed with the separator, and the leading separator is cut off at the
        /// end. For example, [1, 2, 3] with ", " builds ", 1, 2, 3" and returns "1, 2, 3". Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string ListAsString(this IList<int> list, string separator)
        {
            if (list == null || list.Count == 0)
                return "";

            string ret = "";
            foreach (int m in list)
                ret += separator + m.ToString();

            return ret.Substring(separator.Length);
        }

        /// <summary>
        /// Uses the same prefix-and-trim join as the int overload; a null item adds nothing after
        /// its separator.
        /// </summary>
        public static string ListAsString(this IList<string> list, string separator)
        {
            if (list == null || list.Count == 0)
                return "";

            string ret = "";
            foreach (string m in list)
                ret += separator + m;

            return ret.Substring(separator.Length);
        }

        /// <summary>
        /// Gets the enum values.
        /// </summary>
        public static System.Collections.Generic.List<T> GetEnumValues<T>()
        {
            Type enumType = typeof(T);

            lock (_enumValueCache)
            {
                IList list = null;
                if (_enumValueCache.TryGetValue(enumType, out list))
                {
                    return list as System.Collections.Generic.List<T>;
                }
                else
                {
                    // Enum.GetValues returns one element per member name, so members that share a
                    // value appear more than once. The Contains check keeps only the first
                    // occurrence, so an enum with A = 1, B = 1, C = 2 yields two values.
                    Array enumValuesArray = Enum.GetValues(enumType);
                    IList uniqueValues = new System.Collections.Generic.List<T>();
                    for (int i = 0; i < enumValuesArray.Length; i++)
                    {
                        T value = (T)enumValuesArray.GetValue(i);
                        if (!uniqueValues.Contains(value))
                            uniqueValues.Add(value);
                    }

                    // From here on, this same list instance is returned to every caller asking for
                    // this type.
                    _enumValueCache[enumType] = uniqueValues;

                    return uniqueValues as System.Collections.Generic.List<T>;
                }
            }
        }

        public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, string>> GetEnumValuesWithNames<T>()
        {
            Type enumType = typeof(T);

            lock (_enumValueCacheWithNames)
            {
                IList list = null;
                if (_enumValueCacheWithNames.TryGetValue(enumType, out list))
                {
                    return list as System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, string>>;
                }
                else
                {
                    System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, string>> values =
                        new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<T, string>>();
                    // Names come from ToString on each distinct value. For values shared by
                    // several members, the name is whichever one ToString picks for that number.
                    foreach (T item in GetEnumValues<T>())
                    {
                        values.Add(new System.Collections.Generic.KeyValuePair<T, string>(item, item.ToString()));
                    }

                    _enumValueCacheWithNames[enumType] = values;

                    return values;
                }
            }
        }

        public static Dictionary<T,string> GetEnumValueNameDictionary<T>()
        {
            Type enumType = typeof(T);

            lock (_enumValueCacheWithNamesAsDict)
            {
                
                if (_enumValueCacheWithNamesAsDict.TryGetValue(enumType, out IDictionary values))
                {
                    return values as Dictionary<T, string>;
                }
                else
                {
                    // Filled from the cached pairs; because those values are distinct, no key is
                    // written twice.
                    Dictionary<T, string> dict = new();
                
                    foreach( var kv in GetEnumValuesWithNames<T>() )
                    {
                        dict[kv.Key] = kv.Value;
                    }
                
                    _enumValueCacheWithNamesAsDict[enumType] = dict;
                
                    return dict;
                }
            }
        }

        /// <param name="e">enum object to convert to string</param>
        public static string EnumToString<T>(T e)
        {
            // Throws KeyNotFoundException for a value that is not one of the enum's distinct
            // values, such as a combination of flags.
            return GetEnumValueNameDictionary<T>()[e];
        }


        /// <summary>
        /// Appends the distinct values to the caller's list and returns how many were appended.
        /// </summary>
        public static int GetEnumValues<T>(IList<T> outAddToList)
        {
            var enumValues = GetEnumValues<T>();
            foreach (T t in enumValues)
            {
                outAddToList.Add(t);
            }

            return enumValues.Count;
        }
    } // ListUtils
}
