using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DentalConfig.TypeExtensions;
using System.Linq;
using System.Reflection;


namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Define this type of attribute for all properties
    /// of classes which filenames should be opened with the Viewer
    /// </summary>
	[AttributeUsage(AttributeTargets.Property)]
    public class ViewerObjectAttribute : Attribute
    {
        /// <summary>
        /// Contains reflection information
        /// for speeding up calls to FilenamesForViewerObjectsRecursive
        /// </summary>
        [NonSerialized]
        protected static ReflectionCache _ReflectionCache = new ReflectionCache();

        /// <summary>
        /// Cache for speeding up search of ViewerObjectAttributes
        /// </summary>
        [NonSerialized]
        protected static ConcurrentDictionary<Type, List<MemberInfo>> 
            _MembersCache = new ConcurrentDictionary<Type, List<MemberInfo>>();

        /// <summary>
        /// Define this type of attribute for all propertie
        /// of classes which filenames should be opened with the Viewer
        /// </summary>
        /// <param name="propertyWithFilename">If the attribute is defined for a property which
        /// does not contain the property that holds the filename,
        /// this value can be provided for defining it</param>
		public ViewerObjectAttribute(string propertyWithFilename = null)
        {
            PropertyWithFilename = propertyWithFilename;
        }

        /// <summary>
        /// Gets the filename property which is stored somewhere else,
        /// thus it does not have to hold a string value
        /// </summary>
        public string PropertyWithFilename { get; private set; }

        /// <summary>
        /// Gets a list of all filenames which should be opened
        /// within the viewer for the given IEvaluateClassMembersByGenericInfoSignature entry
        /// </summary>
        /// <param name="entry">
        ///     Passes the IEvaluateClassMembersByGenericInfoSignature
        ///     from which the viewer objects should be looked for
        /// </param>
        /// <param name="checkOtherGenericLibraryEntryTypes">
        ///     If the entry parameter is a class of type
        ///     GenericLibraryEntry{...}, then the signature is waiting for 3
        ///     different generic types. However
        ///     it is not always allowed to pass all entries, this parameter
        ///     defines if the check should run for all available types.
        /// </param>
        /// <param name="ignoreNonPhysical">
        ///     Defines if properties not being part of the physical representation should be ignored
        /// </param>
        public static List<string> FilenamesForViewerObjectsRecursive(
                                      IEvaluateClassMembersByGenericInfoSignature entry,
                                      bool checkOtherGenericLibraryEntryTypes = true,
                                      bool ignoreNonPhysical = false)
        {
            List<string> filenames = new List<string>();
            // A null entry, including a list element that is not an
            // IEvaluateClassMembersByGenericInfoSignature, adds nothing to the result.
            if (entry == null)
            {
                return filenames;
            }

            Type entryType = entry.GetType();

            // Members are gathered once per entry type and reused on later calls.
            if (!_MembersCache.ContainsKey(entryType))
            {
                // All properties of GenericLibraryEntry allowed names/types have to be checked
                List<MemberInfo> allMembers = new List<MemberInfo>();
                // Keeps public instance members that carry ViewerObjectAttribute. For
                // GenericLibraryEntry<> it also keeps TargetDataStructure and _childs, which are
                // walked even without the attribute.
                allMembers.AddRange(
                    _ReflectionCache.GetFields(entryType, BindingFlags.Instance | BindingFlags.Public)
                        .Where(f => f.IsDefined(typeof(ViewerObjectAttribute), true) ||
                            (entryType.IsGenericType &&
                            entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                            (f.Name == nameof(GenericLibraryEntry<string>.TargetDataStructure) ||
                             f.Name == "_childs"))).ToList());
                allMembers.AddRange(
                    _ReflectionCache.GetProperties(entryType, BindingFlags.Instance | BindingFlags.Public)
                        .Where(p => p.IsDefined(typeof(ViewerObjectAttribute), true) ||
                            (entryType.IsGenericType &&
                            entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>) &&
                            (p.Name == nameof(GenericLibraryEntry<string>.TargetDataStructure) ||
                             p.Name == "_childs"))).ToList());
                _MembersCache[entryType] = allMembers;
            }
            foreach (MemberInfo member in _MembersCache[entryType]
                         .Where(m => !ignoreNonPhysical || !m.IsDefined(typeof(IsNonPhysicalPartAttribute), true)))
            {
                MemberInfo targetMember = member;
                // Check if the member has the attribute
                ViewerObjectAttribute viewAttr = (member
                    .GetCustomAttribute(typeof(ViewerObjectAttribute), true)) as ViewerObjectAttribute;

                // If the attribute is given and the PropertyWithFilename not empty,
                // modify the targetMemeber to the member required,
                // else we will just get the filename by the member name
                if (viewAttr != null && !string.IsNullOrEmpty(viewAttr.PropertyWithFilename))
                {
                    // The value is read from the public instance member named by PropertyWithFilename.
                    // An unknown name yields null and this member
                    // contributes nothing.
                    targetMember = entryType
                        .GetMember(viewAttr.PropertyWithFilename, BindingFlags.Instance | BindingFlags.Public)
                        .FirstOrDefault();
                }

                // Stays null when the target is neither a field nor a property, or when it was not
                // found.
                object memberValue = null;
                if (targetMember is FieldInfo)
                {
                    FieldInfo finfo = targetMember as FieldInfo;
                    if (finfo != null)
                    {
                        memberValue = finfo.GetValue(entry);
                    }
                }
                else if (targetMember is PropertyInfo)
                {
                    PropertyInfo pinfo = targetMember as PropertyInfo;
                    if (pinfo != null)
                    {
                        memberValue = pinfo.GetValue(entry);
                    }
                }

                // If the member is somehow a filename and it is the one with the attribute
                // (the do not use attribute case was just for addiditional props and not members themselfes)
                if (memberValue is string && member.IsDefined(typeof(ViewerObjectAttribute), true))
                {
                    // A string counts only when the member itself carries the attribute, and empty
                    // strings are skipped. A non-null value that is not a string, an
                    // IEvaluateClassMembersByGenericInfoSignature or an IList ends in
                    // NotImplementedException. This includes a string taken from
                    // TargetDataStructure or _childs.
                    string filename = (memberValue as string);
                    if (!string.IsNullOrEmpty(filename))
                    {
                        filenames.Add(filename);
                    }
                }
                // If we have another structure which can be treated in the same way, i.e. FilenamesForViewerObjects
                // call itself again
                else if (memberValue != null && typeof(IEvaluateClassMembersByGenericInfoSignature)
                    .IsAssignableFrom(memberValue.GetType()))
                {
                    // Nested calls pass false, so merging over the other library entry types
                    // happens only at the top level.
                    filenames.AddRange(FilenamesForViewerObjectsRecursive(
                                            memberValue as IEvaluateClassMembersByGenericInfoSignature,
                                            false, ignoreNonPhysical));
                }
                // Also a list containing structures which can be treated in the same way
                else if (memberValue != null && typeof(IList).IsAssignableFrom(memberValue.GetType()))
                {
                    // Each element is handled like a single entry. Elements of another type become
                    // null through the cast and add nothing.
                    foreach (object listMemberValue in memberValue as IList)
                    {
                        filenames.AddRange(FilenamesForViewerObjectsRecursive(
                                                listMemberValue as IEvaluateClassMembersByGenericInfoSignature,
                                                false, ignoreNonPhysical));
                    }
                }
                else if (memberValue != null)
                {
                    // Other member value types are not supported
                    throw new NotImplementedException();
                }
            }

            // Merging all subpaths of library paths, which match all but the last node,
            // then checking them for additional filenames
            if (checkOtherGenericLibraryEntryTypes && entryType.IsGenericType &&
                entryType.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>))
            {
                // Only the first generic argument is used as the already handled target type.
                Type targetType = entryType.GetGenericArguments().First();

                if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(targetType))
                {
                    // Only loop over all different types
                    var types = (_ReflectionCache.GetProperty(entryType, nameof(GenericLibraryEntry<string>.TargetDataStructure), 
                                 BindingFlags.Instance | BindingFlags.Public)
                        .GetValue(entry) as ILibraryEntryWithSignature).GenericLibraryEntryTypes.Where(t => t != targetType);

                    // For each other type, a fresh GenericLibraryEntry of that type is built from
                    // the Root's library type string. It is filled from the same loaded file, and
                    // its filenames are added only when LoadFromMemory returns true.
                    foreach (Type type in types)
                    {
                        // Read the data depending on signatures,
                        // also folder or filenames are possible
                        object mergedLibraryPath = _ReflectionCache.GetProperty(entryType, nameof(GenericLibraryEntry<string>.Root),
                                                   BindingFlags.Instance | BindingFlags.Public)
                            .GetValue(entry);
                        string mergedLibraryString = _ReflectionCache.GetProperty(entryType, 
                                                        nameof(GenericLibraryEntry<string>.LibraryTypeString),
                                                        BindingFlags.Instance | BindingFlags.Public)
                            .GetValue(mergedLibraryPath) as string;
                        LibraryFileLoadedFromDisk mergedFile = _ReflectionCache.GetProperty(entryType,
                                                                    nameof(GenericLibraryEntry<string>.LoadedFromFileInfo),
                                                                    BindingFlags.Instance | BindingFlags.Public)
                            .GetValue(entry) as LibraryFileLoadedFromDisk;
                        var genericLibraryEntryType = typeof(GenericLibraryEntry<>).MakeGenericType(type);
                        // The generic entry type needs a public constructor taking one string.
                        // Otherwise Activator.CreateInstance throws.
                        var libraryEntryGeneric = Activator.CreateInstance(genericLibraryEntryType, mergedLibraryString);
                        if ((bool)_ReflectionCache.GetMethod(genericLibraryEntryType,
                              nameof(GenericLibraryEntry<string>.LoadFromMemory), 
                              BindingFlags.Instance | BindingFlags.Public)
                            .Invoke(libraryEntryGeneric, new object[] { mergedFile }))
                        {
                            filenames.AddRange(FilenamesForViewerObjectsRecursive(
                                                    libraryEntryGeneric as IEvaluateClassMembersByGenericInfoSignature,
                                                    false, ignoreNonPhysical));
                        }
                    }
                }
            }

            // Duplicates from several members or merged types collapse, and the invariant-culture
            // order keeps the result stable. For example, "b.stl", "a.stl", "b.stl" becomes
            // "a.stl", "b.stl".
            return filenames.Distinct().OrderBy(o => o, StringComparer.InvariantCulture).ToList();
        }
    }


}
