/*
 * Extension helpers that join int or string lists into one separated string, plus lookups that
 * list the values and names of an enum type. Each of the three enum lookups keeps a per-type cache
 * guarded by a lock on that cache. GetEnumValueNameDictionary builds from GetEnumValuesWithNames,
 * which builds from GetEnumValues, so the locks are always taken in that order and each cache
 * fills once per type. The cached list or dictionary itself is returned, so a caller that changes
 * it changes what later calls see.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DentalConfig
{
    public static class ListUtils
    {
        /// <summary>
        /// Prepends the separator to every item and then cuts the first separator off; e.g. [1, 2,
        /// 3] with ", " builds ", 1, 2, 3" and returns "1, 2, 3". A null or empty list gives an
        /// empty string.
        /// </summary>
        public static string ListAsString(this IList<int> list, string separator)
        {
            if(list == null || list.Count == 0)
            {
                return "";
            }
            string retval = "";

            foreach (int str in list)
            {
                retval += separator + str;
            }

            return retval.Substring(separator.Length);
        }

        public static string ListAsString(this IList<string> list, string separator)
        {
            if (list == null || list.Count == 0)
            {
                return "";
            }
            string retval = "";

            foreach (string str in list)
            {
                retval += separator + str;
            }

            return retval.Substring(separator.Length);
        }

        public static List<T> GetEnumValues<T>()
        {
            Type t = typeof(T);
            lock (_enumValueCache)
            {
                IList values = null;
                if (_enumValueCache.TryGetValue(t, out values))
                {
                    return values as List<T>;
                }
                else
                {
                    // Throws if T is not an enum type, in which case nothing is cached.
                    Array enumValues = Enum.GetValues(t);
                    List<T> returnValues = new List<T>();
                    for (int i = 0; i < enumValues.Length; i++)
                    {
                        T typedValue = (T)enumValues.GetValue(i);
                        // Enum.GetValues lists one element per named member, so members sharing a
                        // numeric value appear more than once; this check keeps only the first
                        // occurrence.
                        if (!returnValues.Contains(typedValue))
                        {
                            returnValues.Add(typedValue);
                        }
                    }

                    _enumValueCache[t] = returnValues;
                    return returnValues;
                }
            }
        }
        private static Dictionary<Type, IList> _enumValueCache = new Dictionary<Type,IList>();

        public static List<KeyValuePair<T, string>> GetEnumValuesWithNames<T>()
        {
            Type t = typeof(T);
            lock (_enumValueCacheWithNames)
            {
                IList values = null;
                if (_enumValueCacheWithNames.TryGetValue(t, out values))
                {
                    return values as List<KeyValuePair<T, string>>;
                }
                else
                {
                    var returnValues = new List<KeyValuePair<T, string>>();
                    var underlyingValues = ListUtils.GetEnumValues<T>();
                    foreach (var a in underlyingValues)
                    {
                        // The name comes from the value's ToString, so for a value shared by
                        // several members only one name appears.
                        returnValues.Add(new KeyValuePair<T, string>(a, a.ToString()));
                    }

                    _enumValueCacheWithNames[t] = returnValues;
                    return returnValues;
                }
            }
        }
        private static Dictionary<Type, IList> _enumValueCacheWithNames = new Dictionary<Type, IList>();

        public static Dictionary<T, string> GetEnumValueNameDictionary<T>()
        {
            Type t = typeof(T);
            lock (_enumValueCacheWithNamesAsDict)
            {
                IDictionary values = null;
                if (_enumValueCacheWithNamesAsDict.TryGetValue(t, out values))
                {
                    return values as Dictionary<T, string>;
                }
                else
                {
                    var valuesWithNames = ListUtils.GetEnumValuesWithNames<T>();
                    var returnDict = new Dictionary<T, string>();
                    foreach (var a in valuesWithNames)
                    {
                        returnDict[a.Key] = a.Value;
                    }

                    _enumValueCacheWithNamesAsDict[t] = returnDict;
                    return returnDict;
                }
            }
        }
        private static Dictionary<Type, IDictionary> _enumValueCacheWithNamesAsDict = new Dictionary<Type, IDictionary>();

        public static string EnumToString<T>(T e)
        {
            // Throws KeyNotFoundException for a value that is not among the enum's defined values,
            // such as an integer cast to T.
            return ListUtils.GetEnumValueNameDictionary<T>()[e];
        }

        /// <summary>
        /// Appends every enum value to the given list and returns how many were appended.
        /// </summary>
        public static int GetEnumValues<T>(IList<T> outAddToList)
        {
            var values = GetEnumValues<T>();
            foreach (var v in values)
            {
                outAddToList.Add(v);
            }

            return values.Count;
        }

    }
}
