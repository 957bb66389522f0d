using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace EnumerableExtensions
{
    /// <summary>
    /// IEnumerable related extension methods
    /// </summary>
    [SuppressMessage("ReSharper", "CommentTypo")]
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns given IEnumerable&lt;T&gt; if not null else empty IEnumerable&lt;T&gt;
        /// </summary>
        public static IEnumerable<T> GetOrDefault<T>(this IEnumerable<T> caller)
        {
            // A null sequence gives an empty one. The caller can then enumerate it without a null
            // check.
            return caller ?? Enumerable.Empty<T>();
        }
    
        /// <summary>
        /// Executes provided action for each item in IEnumerable&lt;T&gt;
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // This runs at once, not deferred. A null sequence throws as soon as it is enumerated.
            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        /// <summary>
        /// Returns the first matched or null
        /// </summary>
        public static TValueType? FirstOrNull<TValueType>(this IEnumerable<TValueType> enumerable, Predicate<TValueType> predicate) where TValueType : struct
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Every item is tested and all matches are copied before the first is taken, so the
            // predicate runs over the whole sequence even after a hit. Null means no match, which
            // is distinct from a match equal to the default value.
            var arr = enumerable.Where(item => predicate(item)).ToArray();
            if (!arr.Any())
            {
                return null;
            }
            return arr.First();
        }
    
        /// <summary>
        /// Checks if IEnumerable&lt;T&gt; is null or empty
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> caller)
        {
            return caller == null || !caller.Any();
        }
        
        /// <summary>
        /// Returns all elements that are not null
        /// </summary>
        public static IEnumerable<TSource> WhereNotNull<TSource>(this IEnumerable<TSource> source)
        {
            // OfType drops null references. For a non-nullable value type nothing is removed.
            return source.OfType<TSource>();
        }

        /// <summary>
        /// Simple helper to get a single item from a IEnumerable in a safe way. If more than one item is found, the result will be <see langword="null"/>.
        /// </summary>
        /// <typeparam name="T">Type of source and target</typeparam>
        /// <param name="source">source to extract one item</param>
        /// <param name="predicate">Optional search predicate</param>
        /// <returns>default(T) or item if and only if exactly one item was found in source</returns>
        public static T? FindSingleItemOnlyOrNull<T>(this IEnumerable<T> source, Func<T, bool>? predicate = null) where T : class
        {
            ArgumentNullException.ThrowIfNull(source, nameof(source));

            predicate ??= _ => true;
            // Two items are enough to tell one match from several, so enumeration stops there.
            // Zero matches and two or more matches both give null.
            var matches = source.Where(predicate).Take(2).ToList();

            return matches.Count == 1 ? matches[0] : null;
        }
    }
}
