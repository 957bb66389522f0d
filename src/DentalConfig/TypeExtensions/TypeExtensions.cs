using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DentalConfig.TypeExtensions
{
    public static class TypeExtensions
    {
        private const BindingFlags AllInstanceFieldsDeclaredOnly = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// The object cast to T, or null when it is null or not a T.
        /// </summary>
        public static T As<T>(this object obj) where T : class
        {
            return obj as T;
        }

        /// <summary>
        /// Deep copy through the instance fields of the object and its base classes. Strings,
        /// primitives, enums, types and delegates are shared; ICloneableDeep objects clone
        /// themselves; an object met twice is cloned once.
        /// </summary>
        public static object CloneDeepByReflection(this object obj, ReflectionCache rcache = null)
        {
            return CloneDeep(obj, rcache ?? new ReflectionCache(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);
        }

        /// <summary>
        /// A new list of the same type holding deep copies of the elements.
        /// </summary>
        public static IList CloneListDeepByReflection(IList list, ReflectionCache rcache = null)
        {
            if (list == null)
            {
                return null;
            }
            return (IList)CloneDeep(list, rcache ?? new ReflectionCache(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);
        }

        private static bool IsShared(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(Type).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type);
        }

        private static object CloneDeep(object obj, ReflectionCache rcache, Dictionary<object, object> cloned, bool useCloneableDeep = true)
        {
            if (obj == null)
            {
                return null;
            }
            Type type = obj.GetType();
            if (IsShared(type))
            {
                return obj;
            }
            if (!type.IsValueType && cloned.TryGetValue(obj, out object known))
            {
                return known;
            }
            // The object handed in itself is copied here even if it is ICloneableDeep, so its own
            // CloneDeep may call this method.
            if (useCloneableDeep && obj is ICloneableDeep cloneableDeep && !type.IsValueType)
            {
                object selfCloned = cloneableDeep.CloneDeep(rcache);
                cloned[obj] = selfCloned;
                return selfCloned;
            }
            if (obj is Array array)
            {
                Array arrayCopy = (Array)array.Clone();
                cloned[obj] = arrayCopy;
                if (!IsShared(type.GetElementType()))
                {
                    int[] index = new int[array.Rank];
                    CopyArrayElements(array, arrayCopy, 0, index, rcache, cloned);
                }
                return arrayCopy;
            }
            if (obj is IList list && !type.IsValueType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                cloned[obj] = listCopy;
                foreach (object item in list)
                {
                    listCopy.Add(CloneDeep(item, rcache, cloned));
                }
                return listCopy;
            }

            object copy = type.IsValueType ? obj : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
            {
                cloned[obj] = copy;
            }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in rcache.GetFields(t, AllInstanceFieldsDeclaredOnly))
                {
                    field.SetValue(copy, CloneDeep(field.GetValue(obj), rcache, cloned));
                }
            }
            return copy;
        }

        private static void CopyArrayElements(Array source, Array target, int dimension, int[] index, ReflectionCache rcache, Dictionary<object, object> cloned)
        {
            for (int i = source.GetLowerBound(dimension); i <= source.GetUpperBound(dimension); i++)
            {
                index[dimension] = i;
                if (dimension + 1 < source.Rank)
                {
                    CopyArrayElements(source, target, dimension + 1, index, rcache, cloned);
                }
                else
                {
                    target.SetValue(CloneDeep(source.GetValue(index), rcache, cloned), index);
                }
            }
        }
    }
}
