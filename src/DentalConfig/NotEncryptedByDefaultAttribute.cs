/*
 * Marks public string fields or properties that hold file names which should not be treated as
 * encrypted, and collects those names by walking an entry's object graph with reflection. The walk
 * picks the members to visit for each runtime type once and caches them, then reads each value. A
 * non-empty string is collected, a nested entry or list items are walked recursively, and any
 * other non-null value throws. For a GenericLibraryEntry<T> whose T implements
 * ILibraryEntryWithSignature, entries of the other types listed by TargetDataStructure are built
 * from the same loaded file and walked once too. The combined names are deduplicated and sorted.
 */
using DentalConfig.GenericLibrary;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DentalConfig.TypeExtensions;

namespace DentalConfig
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class NotEncryptedByDefaultAttribute : Attribute
    {
        public NotEncryptedByDefaultAttribute()
        {
        }

        /// <summary>
        /// Looks for a property with the given name first and falls back to a field. It returns
        /// false when neither exists, and otherwise reports whether the attribute is on that
        /// member, including inherited declarations.
        /// </summary>
        public static bool IsDefined(Type type, string propertyOrFieldName)
        {
            var member = type.GetProperty(propertyOrFieldName) as MemberInfo;

            if (member == null)
                member = type.GetField(propertyOrFieldName);
            
            return (member != null) ? Attribute.IsDefined(member, typeof(NotEncryptedByDefaultAttribute)) : false;
        }

        public static IEnumerable<string> ExtensionsForCryptoFiles = ExtensionManager.GetExtensionsForCryptoFiles();
        /// <summary>
        /// The file's extension is lowercased and keeps its leading dot, so "Scan.DCM" is looked up
        /// as ".dcm". The check matches only if that exact string is in the list.
        /// </summary>
        public static bool IsConsideredEncrypted(string filename) => ExtensionsForCryptoFiles.Contains(Path.GetExtension(filename).ToLowerInvariant());

        protected static ReflectionCache _ReflectionCache = new ReflectionCache();
        /// <summary>
        /// Holds, per runtime entry type, the members the walk reads. It is filled the first time
        /// each type is walked and reused afterwards.
        /// </summary>
        protected static ConcurrentDictionary<Type, List<MemberInfo>> _MembersCache = new ConcurrentDictionary<Type, List<MemberInfo>>();

        public static List<string> FilenamesNotEncryptedByDefaultRecursive(
            IEvaluateClassMembersByGenericInfoSignature entry,
            bool checkOtherGenericLibraryEntryTypes = true)
        {
            List<string> result = new List<string>();
            if (entry == null)
                return result;

            var entryType = entry.GetType();

            // Members carrying the attribute are selected. For closed GenericLibraryEntry<> types,
            // members named TargetDataStructure or _childs are also selected even without the
            // attribute, so the walk can descend into the entry's data and children.
            if (_MembersCache.ContainsKey(entryType) == false)
            {
                var members = new List<MemberInfo>();
                members.AddRange(_ReflectionCache.GetFields(entryType, BindingFlags.Instance | BindingFlags.Public).Where(f => f.IsDefined(typeof(NotEncryptedByDefaultAttribute), inherit: true) ||
                                                                                                                                (entryType.IsGenericType &&
                                                                                                                                 entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                                                                                                                                 (f.Name == "TargetDataStructure" ||
                                                                                                                                  f.Name == "_childs"))));
                members.AddRange(_ReflectionCache.GetProperties(entryType, BindingFlags.Instance | BindingFlags.Public).Where(p => p.IsDefined(typeof(NotEncryptedByDefaultAttribute), inherit: true) ||
                                                                                                                                   (entryType.IsGenericType &&
                                                                                                                                    entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                                                                                                                                    (p.Name == "TargetDataStructure" ||
                                                                                                                                     p.Name == "_childs"))));
                _MembersCache[entryType] = members;
            }

            foreach (var member in _MembersCache[entryType])
            {
                object memberValue = null;

                if (member is FieldInfo)
                {
                    var fi = member as FieldInfo;
                    if (fi != null)
                        memberValue = fi.GetValue(entry);
                }
                else if (member is PropertyInfo)
                {
                    var pi = member as PropertyInfo;
                    if (pi != null)
                        memberValue = pi.GetValue(entry, null);
                }

                // A string is collected only when the member itself has the attribute, because
                // TargetDataStructure and _childs can be selected without it. Null or empty names
                // are skipped.
                if ((memberValue is string) && member.IsDefined(typeof(NotEncryptedByDefaultAttribute), inherit: true))
                {
                    var filename = memberValue as string;
                    if (string.IsNullOrEmpty(filename) == false)
                        result.Add(filename);
                }
                else if ((memberValue != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(memberValue.GetType())))
                {
                    // Nested entries are walked with the same sibling-expansion flag that this
                    // call received.
                    result.AddRange(FilenamesNotEncryptedByDefaultRecursive(memberValue as IEvaluateClassMembersByGenericInfoSignature,  checkOtherGenericLibraryEntryTypes));
                }
                else if (memberValue != null && typeof(IList).IsAssignableFrom(memberValue.GetType()))
                {
                    // List items that do not implement the interface become null, and the
                    // recursive call returns an empty list for them.
                    foreach (var item in (memberValue as IList))
                        result.AddRange(FilenamesNotEncryptedByDefaultRecursive(item as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes));
                }
                else if (memberValue != null)
                    throw new NotImplementedException();
            }

            // Sibling expansion applies only to GenericLibraryEntry<T> whose T implements
            // ILibraryEntryWithSignature. Each other entry type named by its TargetDataStructure
            // is built and walked as well.
            if (checkOtherGenericLibraryEntryTypes)
            {
                if (entryType.IsGenericType &&
                    entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>))
                {
                    var genericType = entryType.GetGenericArguments().First();

                    if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(genericType))
                    {
                        var targetDataStructure = _ReflectionCache.GetProperty(entryType, "TargetDataStructure", BindingFlags.Public | BindingFlags.Instance).GetValue(entry) as ILibraryEntryWithSignature;

                        // The entry's own generic argument is excluded, so only the other types in
                        // the list are built.
                        foreach (var childGenericEntryType in targetDataStructure.GenericLibraryEntryTypes.Where(t => t != genericType))
                        {
                            var root = _ReflectionCache.GetProperty(entryType, "Root", BindingFlags.Public | BindingFlags.Instance).GetValue(entry);
                            // LibraryTypeString is read from the Root object through the property
                            // lookup of this entry's type, and it is passed to the new entry's
                            // constructor.
                            var libraryTypeString = _ReflectionCache.GetProperty(entryType, "LibraryTypeString", BindingFlags.Public | BindingFlags.Instance).GetValue(root) as string;
                            var loadedFromFileInfo = _ReflectionCache.GetProperty(entryType, "LoadedFromFileInfo", BindingFlags.Public | BindingFlags.Instance).GetValue(entry) as LibraryFileLoadedFromDisk;

                            var genericEntryType = typeof(GenericLibraryEntry<>).MakeGenericType(new Type[] { childGenericEntryType });

                            // The new entry is created with the library type string and filled
                            // from the same LoadedFromFileInfo through LoadFromMemory. It is
                            // walked only if that load returns true.
                            var childGenericEntryTypeInstance = Activator.CreateInstance(genericEntryType, new object[] { libraryTypeString });
                            var childGenericEntryTypeInstanceLoadResult = (bool)_ReflectionCache.GetMethod(genericEntryType, "LoadFromMemory", BindingFlags.Public | BindingFlags.Instance).Invoke(childGenericEntryTypeInstance, new object[] { loadedFromFileInfo });
                            
                            if(childGenericEntryTypeInstanceLoadResult)
                                result.AddRange(FilenamesNotEncryptedByDefaultRecursive(childGenericEntryTypeInstance as IEvaluateClassMembersByGenericInfoSignature, checkOtherGenericLibraryEntryTypes: false));
                        }
                    }
                }
            }

            // Names found in several places, for example in a nested entry and again in a sibling,
            // collapse to one entry. The list is then ordered with the invariant-culture comparer.
            return result.Distinct().OrderBy(o => o, System.StringComparer.InvariantCulture).ToList(); //sort list by invariant culture type
        }
    }
}
