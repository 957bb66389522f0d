/*
 * Reflection utilities that read and write a named field or property, find a member's type or a
 * collection's element type, and list a type's fields and properties in name order. They also look
 * up custom attributes with caching and index assemblies by file location. Member lists are cached
 * per type in a lock-guarded dictionary. Attribute arrays are cached in two concurrent
 * dictionaries keyed by (type or member, inherit flag, attribute type). Nothing in the class
 * removes entries, so cached results last as long as the process. IsDefined and the
 * single-attribute getters all go through the cached array getters.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace DentalConfig.Utils;

public static class ReflectionHelper
{
    public static void SetPropertyOrMemberValue(object objectToQuery, string propName, object? newValue)
    {
        // GetMember with only a name searches public instance and static members, so a non-public
        // member counts as unknown here.
        var memberInfos = objectToQuery.GetType().GetMember(propName);
        if (memberInfos is null || memberInfos.Length == 0)
        {
            throw new Exception("Unknown property:" + propName);
        }

        // Only the first match is used; if it is a method, event or nested type, the call reaches
        // the final throw.
        var memberInfo = memberInfos[0];
        if (memberInfo.MemberType == MemberTypes.Field)
        {
            ((FieldInfo)memberInfo).SetValue(objectToQuery, newValue);
            return;
        }

        if (memberInfo.MemberType == MemberTypes.Property)
        {
            ((PropertyInfo)memberInfo).SetValue(objectToQuery, newValue);
            return;
        }

        throw new Exception("Unknown member type for property:" + propName);
    }

    public static object? GetPropertyOrMemberValue(object objectToQuery, string propName)
    {
        var memberInfos = objectToQuery.GetType().GetMember(propName);
        if (memberInfos is null || memberInfos.Length == 0)
        {
            throw new Exception("Unknown property:" + propName);
        }

        var memberInfo = memberInfos[0];
        if (memberInfo.MemberType == MemberTypes.Field)
        {
            return ((FieldInfo)memberInfo).GetValue(objectToQuery);
        }

        if (memberInfo.MemberType == MemberTypes.Property)
        {
            return ((PropertyInfo)memberInfo).GetValue(objectToQuery);
        }

        throw new Exception("Unknown member type for property:" + propName);
    }

    public static string? GetPropertyOrMemberValueString(object objectToQuery, string propName)
    {
        // Returns null both for a null value and for a value that is not a string, so an int 5
        // also gives null.
        return GetPropertyOrMemberValue(objectToQuery, propName) as string;
    }

    public static Type? GetMemberInfoTypeOfPropertyOrField(MemberInfo? memberInfo)
    {
        if (memberInfo == null)
        {
            return null;
        }

        // Properties give PropertyType, fields give FieldType, and any other member kind gives
        // null.
        if (memberInfo is PropertyInfo)
        {
            return (memberInfo as PropertyInfo).PropertyType;
        }

        if (memberInfo is FieldInfo)
        {
            return (memberInfo as FieldInfo).FieldType;
        }

        return null;
    }

    private static Dictionary<Type, List<MemberInfo>> _GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache =
        new();

    public static IReadOnlyList<MemberInfo> GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache(
        this Type forThisType)
    {
        // The whole lookup-and-build runs under the lock because Dictionary is not thread-safe, so
        // concurrent first calls for one type build its list only once.
        lock (_GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache)
        {
            if (_GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache.TryGetValue(forThisType,
                    out var result))
            {
                return result;
            }

            result = new List<MemberInfo>();
            result.AddRange(forThisType.GetFields()); //first fields
            result.AddRange(forThisType.GetProperties()); //then properties
            // OrderBy is a stable sort, so members with equal names keep fields before properties;
            // a field "Age" and a property "Name" come out as Age, Name.
            result = result.OrderBy(o => o.Name).ToList();
            _GetMemberInfosOfPropertiesAndFieldsOrderedByMemberNameWithCache[forThisType] = result;
            return result;
        }
    }

    /// <summary>
    /// Three checks run in order: the element type of an array, pointer or by-ref type; then the
    /// single generic argument (List&lt;int&gt; gives int, but so does Task&lt;int&gt;); then the
    /// base type when it implements ICollection.
    /// </summary>
    public static Type? GetElementTypeOfArrayOrListOrCollection(Type? t)
    {
        if (t is null)
        {
            return null;
        }

        var arrayOrListType = t.GetElementType();
        if (arrayOrListType != null)
        {
            return arrayOrListType;
        }

        if (t.IsGenericType)
        {
            var elementTypes = t.GetGenericArguments();
            if (elementTypes is { Length: 1 })
            {
                return elementTypes[0];
            }
        }

        // A non-generic class deriving from List<string> resolves through its base to string,
        // whereas Dictionary<string,int> has two arguments and an object base, so it gives null.
        if (t.BaseType != null && typeof(ICollection).IsAssignableFrom(t.BaseType))
        {
            return GetElementTypeOfArrayOrListOrCollection(t.BaseType);
        }

        return null;
    }

    public static bool IsDefined_Attribute_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi,
        Type attributeType, bool? inherit = null)
    {
        // Returns true when at least one attribute matches, using the cached lookup for members.
        var result = GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(mi, attributeType, inherit);
        if (result is null || result.Length == 0)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// A null attribute type is part of the key and means "all attributes", so it is cached
    /// separately from each specific type.
    /// </summary>
    private static ConcurrentDictionary<(Type, bool?, Type), object[]?> _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType = new();

    public static object[]? GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(this Type t, Type attributeType, bool? inherit = null)
    {
        var cacheKey = (t, inherit, attributeType);
        if (attributeType is not null)
        {
            // GetOrAdd may run the factory more than once under concurrency, but only one array is
            // stored and returned. When inherit is null the overloads used return attribute
            // sequences, which are turned into object arrays.
            return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType.GetOrAdd(cacheKey,
                _ => inherit.HasValue ? t.GetCustomAttributes(attributeType, inherit.Value) : t.GetCustomAttributes(attributeType).ToArray<object>());
        }

        return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForType.GetOrAdd(cacheKey,
            _ => inherit.HasValue ? t.GetCustomAttributes(inherit.Value) : t.GetCustomAttributes().ToArray<object>());
    }

    public static object? GetCustomAttribute_WithCacheForSlowReflectionPerformanceReasons(this Type t, Type attributeType, bool? inherit = null)
    {
        var attributes = t.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(attributeType, inherit);
        if (attributes is null || attributes.Length == 0)
        {
            return null;
        }
        // No attributes gives null, exactly one gives that attribute, and more than one throws.
        // With a null attribute type, any type carrying two attributes therefore throws.
        if (attributes.Length > 1)
        {
            throw new AmbiguousMatchException($"Type {t} has more than one attribute {attributeType}");
        }
        return attributes[0];
    }


    /// <summary>
    /// Works like the per-type cache, keyed by member instead of type.
    /// </summary>
    private static ConcurrentDictionary<(MemberInfo, bool?, Type), object[]?> _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo = new();

    public static object[]? GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi, Type attributeType, bool? inherit = null)
    {
        var cacheKey = (mi, inherit, attributeType);
        if (attributeType is not null)
        {
            return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo.GetOrAdd(cacheKey,
                _ => inherit.HasValue ? mi.GetCustomAttributes(attributeType, inherit.Value) : mi.GetCustomAttributes(attributeType).ToArray<object>());
        }

        return _GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasonsCacheForMemberInfo.GetOrAdd(cacheKey,
            _ => inherit.HasValue ? mi.GetCustomAttributes(inherit.Value) : mi.GetCustomAttributes().ToArray<object>());
    }

    public static object? GetCustomAttribute_WithCacheForSlowReflectionPerformanceReasons(this MemberInfo mi, Type attributeType, bool? inherit = null)
    {
        var attributes = mi.GetCustomAttributes_WithCacheForSlowReflectionPerformanceReasons(attributeType, inherit);
        if (attributes is null || attributes.Length == 0)
        {
            return null;
        }
        if (attributes.Length > 1)
        {
            throw new AmbiguousMatchException($"MemberInfo {mi} has more than one attribute {attributeType}");
        }
        return attributes[0];
    }

    /// <summary>
    /// Maps each assembly's file location to the assembly. The default comparer ignores case, so
    /// paths differing only in case share one entry, and a later assembly with the same location
    /// overwrites an earlier one. A null input gives an empty dictionary.
    /// </summary>
    public static Dictionary<string, Assembly> GetAssembliesByLocation(
        IEnumerable<Assembly>? assemblies,
        IEqualityComparer<string>? comparer = null,
        Action<Assembly>? onDynamicAssembly = null, Action<Assembly, Exception>? onError = null)
    {
        comparer ??= StringComparer.InvariantCultureIgnoreCase;
        onDynamicAssembly ??= _ => { };
        onError ??= (_, _) => { };

        var result = new Dictionary<string, Assembly>(comparer);
        if (assemblies is null)
        {
            return result;
        }

        foreach (var assembly in assemblies)
        {
            try
            {
                // IsDynamic is checked first so that Location is only read for non-dynamic
                // assemblies; an empty location is handled like a dynamic assembly.
                if (assembly.IsDynamic)
                {
                    onDynamicAssembly(assembly);
                    continue;
                }

                var location = assembly.Location;
                if (string.IsNullOrEmpty(location))
                {
                    onDynamicAssembly(assembly);
                    continue;
                }

                result[location] = assembly;
            }
            catch (Exception ex)
            {
                // A failure for one assembly goes to onError and the loop carries on with the
                // rest; by default it is silently ignored.
                onError(assembly, ex);
            }
        }

        return result;
    }
}
