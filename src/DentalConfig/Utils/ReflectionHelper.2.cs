/*
 * Reads and writes object members by name through reflection, and looks up member lists,
 * collection element types and custom attributes. Results are cached in static dictionaries so
 * repeated lookups skip reflection. The get and set helpers take the first public member with the
 * given name and dispatch on whether it is a field or a property. The member-list cache is guarded
 * by a lock and both attribute caches are concurrent dictionaries, so these lookups can run on
 * several threads. The single-attribute and defined checks build on the attribute array lookup.
 */
namespace DentalConfig.Utils {
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Mail;
    using System.Net.Sockets;
    using System.Net.Security;
    using System.Windows.Controls;
    using System.Windows;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Reflection;

    public static class ReflectionHelper {

        /// <summary>
        /// Only the first public member that GetMember returns for the name is used, so a name that
        /// resolves first to a method or event ends in the unknown member type exception. newValue
        /// must be assignable to the member type, or SetValue throws.
        /// </summary>
        public static void SetPropertyOrMemberValue(object objectToQuery, string propName, object newValue)
        {
            MemberInfo[] members = objectToQuery.GetType().GetMember(propName);
            if (members == null || members.Length == 0) {
                throw new Exception("Unknown property:"+propName);
            }
            MemberInfo member = members[0];
            if (member.MemberType == MemberTypes.Field) {
                FieldInfo f = (FieldInfo)member;
                f.SetValue(objectToQuery, newValue);
                return;
            }             
            if (member.MemberType == MemberTypes.Property) {
                PropertyInfo f = (PropertyInfo)member;
                f.SetValue(objectToQuery, newValue);
                return;
            }
            throw new Exception("Unknown member type for property:" + propName);
        }
    

        /// <summary>
        /// Uses the same lookup and dispatch as the setter, and a missing name throws instead of
        /// returning null.
        /// </summary>
        public static object GetPropertyOrMemberValue(object objectToQuery, string propName) {
            MemberInfo[] members = objectToQuery.GetType().GetMember(propName);
            if (members == null || members.Length == 0) {
                throw new Exception("Unknown property:"+propName);
            }
            MemberInfo member = members[0];
            if (member.MemberType == MemberTypes.Field) {
                FieldInfo f = (FieldInfo)member;
                return f.GetValue(objectToQuery);
            }             
            if (member.MemberType == MemberTypes.Property) {
                PropertyInfo f = (PropertyInfo)member;
                return f.GetValue(objectToQuery);
            }
            throw new Exception("Unknown member type for property:" + propName);
        }

        /// <summary>
        /// Uses as rather than ToString, so a non-string value gives null: a member holding the int
        /// 5 returns null, not "5".
        /// </summary>
        public static string GetPropertyOrMemberValueString(object objectToQuery, string propName) {            
            return GetPropertyOrMemberValue(objectToQuery, propName) as string;
        }

        /// <summary>
        /// Gives null for null input or for any other member kind, such as a method.
        /// </summary>
        public static Type GetMemberInfoTypeOfPropertyOrField(MemberInfo memberInfo) {
            if (memberInfo==null) return null;
            if (memberInfo is PropertyInfo) {
                return (memberInfo as PropertyInfo).PropertyType;
            }
            if (memberInfo is FieldInfo) {
                return (memberInfo as FieldInfo).FieldType;
            }
            return null;
        }



        /// <summary>
        /// Also serves as the lock object, and entries are never removed, so each queried type
        /// stays cached for the life of the process.
        /// </summary>
        static Dictionary<Type, List<MemberInfo>> _GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache = new Dictionary<Type, List<MemberInfo>>();

        /// <summary>
        /// Builds the list once per type under the lock and returns the cached List itself, which
        /// every caller shares. Only public fields and properties are included, sorted by Name, so
        /// a field b and a property a give [a, b].
        /// </summary>
        public static IReadOnlyList<MemberInfo> GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(this Type forThisType)
        {
            lock (_GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache)
            {
                if (_GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache.TryGetValue(forThisType, out var result))
                {
                    return result;
                }

                result = new List<MemberInfo>();
                result.AddRange(forThisType.GetFields());
                result.AddRange(forThisType.GetProperties());
                result = result.OrderBy(o => o.Name).ToList();

                _GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache[forThisType] = result;

                return result;
            }
        }

        /// <summary>
        /// Tries three rules in order: the array element type, a single generic argument, then the
        /// base class if it implements ICollection. For a non-generic Foo : List&lt;Bar&gt;, the
        /// first two rules fail and recursion on List&lt;Bar&gt; yields Bar. Nullable&lt;int&gt;
        /// also yields int, while Dictionary&lt;K,V&gt; has two arguments and an object base, so it
        /// gives null.
        /// </summary>
        public static Type GetElementTypeOfArrayOrListOrCollection(Type t) {
            if (t == null) return null;

            // code for Arrays
            var elementTypeOfArray = t.GetElementType();
            if (elementTypeOfArray != null) return elementTypeOfArray;


            // code for Generic List<>, ObservableCollection<> and other
            if (t.IsGenericType) { // e.g. t.IsGenericType==true for List<Investigation_DTO>

                var ga = t.GetGenericArguments();
                if (ga != null && ga.Length == 1) {
                    // List<Investigation_DTO>.GetGenericArguments().Length==1, GetGenericArguments()[0]==typeof(Investigation_DTO);
                    return ga[0];
                }
            }


            // The recursion ends because the base chain stops at object, whose BaseType is null.
            if (t.BaseType != null && typeof(ICollection).IsAssignableFrom(t.BaseType)) {
                // t is derived from ICollection, check its BaseType
                return GetElementTypeOfArrayOrListOrCollection(t.BaseType);
            }
            return null;
        }


        // cache for GetCustomAttributes, because attribute lookup by reflection is slow
        // https://stackoverflow.com/questions/21660386/why-does-attribute-getcustomattribute-so-poor
        //
        // no lock is needed here,
        //   because ConcurrentDictionary<TKey, TValue> is meant to be used by multiple threads
        //   https://docs.microsoft.com/en-us/dotnet/api/system.collections.concurrent.concurrentdictionary-2

        static ConcurrentDictionary<Tuple<Type, bool?, Type>, object[]> _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType = new ConcurrentDictionary<Tuple<Type, bool?, Type>, object[]>();

        /// <summary>
        /// The cache key is type, inherit and attributeType. A null inherit is its own key and uses
        /// the overloads without an inherit flag, and a null attributeType asks for all attributes.
        /// The same cached array goes to every caller, so it must not be modified.
        /// </summary>
        public static object[] GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(this Type t, Type attributeType, bool? inherit = null) {
            Tuple<Type, bool?, Type> key = new Tuple<Type, bool?, Type>(t, inherit, attributeType);
            if (attributeType != null)
                return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType.GetOrAdd(key,
                    y => inherit.HasValue ? t.GetCustomAttributes(attributeType, inherit.Value) :t.GetCustomAttributes(attributeType).ToArray());

            return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType.GetOrAdd(key,
                y => inherit.HasValue ? t.GetCustomAttributes(inherit.Value) : t.GetCustomAttributes().ToArray());
        }


        /// <summary>
        /// Returns null when nothing matches and throws AmbiguousMatchException for more than one
        /// match. With a null attributeType, any two attributes of any kind throw.
        /// </summary>
        public static object GetCustomAttribute_WithCacheForSlowReflectionPerformanceReasons(this Type t, Type attributeType, bool? inherit = null) {

            var res = t.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(attributeType, inherit);
            if (res == null || res.Length == 0)
                return null;

            if(res.Length>1)
                throw new AmbiguousMatchException("Type " + t + " has more than one attribute " + attributeType);

            return res[0];
        }

        static ConcurrentDictionary<Tuple<MemberInfo, bool?, Type>, object[]> _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo = new ConcurrentDictionary<Tuple<MemberInfo, bool?, Type>, object[]>();

        public static object[] GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi, Type attributeType, bool? inherit = null) {
            var key = new Tuple<MemberInfo, bool?, Type>(mi, inherit, attributeType);

            if (attributeType != null)
                return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo.GetOrAdd(key,
                    y => inherit.HasValue ? mi.GetCustomAttributes(attributeType, inherit.Value) : mi.GetCustomAttributes(attributeType).ToArray());

            return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo.GetOrAdd(key,
                y => inherit.HasValue ? mi.GetCustomAttributes(inherit.Value) : mi.GetCustomAttributes().ToArray());
        }


        /// <summary>
        /// Works like the Type version for members, with the same null and ambiguity rules.
        /// </summary>
        public static object GetCustomAttribute_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi, Type attributeType, bool? inherit = null) {

            var res = mi.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(attributeType, inherit);
            if (res == null || res.Length == 0)
                return null;

            if (res.Length > 1)
                throw new AmbiguousMatchException("MemberInfo " + mi + " has more than one attribute " + attributeType);

            return res[0];
        }


        /// <summary>
        /// True when there is at least one match; unlike the single getter, several matches do not
        /// throw.
        /// </summary>
        public static bool IsDefined_Attribute_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi, Type attributeType, bool? inherit = null) {

            var res = mi.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(attributeType, inherit);
            if (res == null || res.Length == 0)
                return false;

            return true;
        }


        /// <summary>
        /// Maps each file location to its assembly, ignoring case unless a comparer is given, so
        /// Lib.dll and lib.DLL share one key and the later assembly wins. Dynamic or location-less
        /// assemblies go to onDynamicAssembly and are skipped. Exceptions go to onError and the
        /// loop continues, and a null sequence gives an empty dictionary.
        /// </summary>
        public static Dictionary<string,Assembly> GetAssembliesByLocation(
            IEnumerable<Assembly> assemblies,
            IEqualityComparer<string> comparer=null,
            Action<Assembly> onDynamicAssembly= null,
            Action<Assembly,Exception> onError=null) {

            comparer = comparer ?? StringComparer.InvariantCultureIgnoreCase;
            onDynamicAssembly = onDynamicAssembly ?? (_ => { });
            onError = onError ?? ((_,__) => { });

            var whereToEmail = new Dictionary<string , Assembly>(comparer);

            if (assemblies == null) return whereToEmail;
            foreach (var a in assemblies) {
                try {
                    if (a.IsDynamic) {
                        onDynamicAssembly(a);
                        continue;
                    }

                    var loc = a.Location;
                    // Assemblies loaded from a byte array have an empty Location, so they are
                    // reported the same way as dynamic ones.
                    if (string.IsNullOrEmpty(loc)) {
                        onDynamicAssembly(a);
                        continue;
                    }

                    whereToEmail[loc] = a;

                } catch (Exception ee) {
                    onError(a,ee);
                }
            }            
            return whereToEmail;
        }
    }
}
