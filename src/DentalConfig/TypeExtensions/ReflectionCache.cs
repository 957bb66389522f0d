/*
 * Memoises four reflection look-ups in concurrent dictionaries, keyed by type and binding flags
 * and, for single members, the name as well. Later calls with an equal key get back the stored
 * result without reflecting again.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace DentalConfig.TypeExtensions
{
    /// <summary>
    /// Caches reflection look-ups per type, binding flags and name. Safe to share between threads.
    /// </summary>
    public class ReflectionCache
    {
        /// <summary>
        /// The same array instance is handed to every caller, so a change to one of its elements
        /// would be seen by all later callers.
        /// </summary>
        private readonly ConcurrentDictionary<(Type, BindingFlags), PropertyInfo[]> _properties = new ConcurrentDictionary<(Type, BindingFlags), PropertyInfo[]>();
        private readonly ConcurrentDictionary<(Type, BindingFlags), FieldInfo[]> _fields = new ConcurrentDictionary<(Type, BindingFlags), FieldInfo[]>();
        private readonly ConcurrentDictionary<(Type, string, BindingFlags), PropertyInfo> _property = new ConcurrentDictionary<(Type, string, BindingFlags), PropertyInfo>();
        private readonly ConcurrentDictionary<(Type, string, BindingFlags), MethodInfo> _method = new ConcurrentDictionary<(Type, string, BindingFlags), MethodInfo>();

        public PropertyInfo[] GetProperties(Type type, BindingFlags bindingFlags)
        {
            // On a first call from several threads at once the lambda may run more than once, but
            // only one result is stored and returned.
            return _properties.GetOrAdd((type, bindingFlags), key => key.Item1.GetProperties(key.Item2));
        }

        public FieldInfo[] GetFields(Type type, BindingFlags bindingFlags)
        {
            return _fields.GetOrAdd((type, bindingFlags), key => key.Item1.GetFields(key.Item2));
        }

        public PropertyInfo GetProperty(Type type, string name, BindingFlags bindingFlags)
        {
            // A null result for a missing property is stored too, so a repeated miss does not
            // reflect again.
            return _property.GetOrAdd((type, name, bindingFlags), key => key.Item1.GetProperty(key.Item2, key.Item3));
        }

        public MethodInfo GetMethod(Type type, string name, BindingFlags bindingFlags)
        {
            return _method.GetOrAdd((type, name, bindingFlags), key => key.Item1.GetMethod(key.Item2, key.Item3));
        }
    }
}
