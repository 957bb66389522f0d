/*
 * Holds one node of a library tree, in which each node wraps an instance of T and each level may
 * set values that deeper levels inherit. Read splits a nested XML library file into one document
 * per node, renames elements and deserializes each part into T, and WriteXmlString reverses this
 * to rebuild the nested file. BuildLibrary flattens the tree into one T per leaf: it fills each
 * leaf through ApplyDerivedProperty by walking up the parent chain, and it routes repeated
 * keywords or descriptors into a separate duplicate list. Per-T static lists of attributed
 * properties and level tag names are built once in the static constructor and shared by reading
 * and writing. Loading information and signature checks are kept on the root, and child nodes
 * defer to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Tree node that links a T payload to its parent and children. Its Level comes from the base
    /// item and is parent level plus one for nodes made by AddSubType, so depth in XML and Level
    /// stay in step.
    /// </summary>
    [Serializable]
	public class GenericLibraryEntry<T> : GenericTreeviewItem, IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk, IConfigWithPartInfo
        where T : class
	{
        /// <summary>
        /// Set only through AddSubType's object initializer; null marks the root.
        /// </summary>
        private GenericLibraryEntry<T> _parent;

		/// <summary>
		/// Public backing list for Childs; Read clears and refills it, and Remove takes a node out
		/// of its parent's copy.
		/// </summary>
		public ObservableCollection<GenericLibraryEntry<T>> _childs = new ObservableCollection<GenericLibraryEntry<T>>();

        /// <summary>
        /// Name of the element, placed under the root, that stores LibraryTypeString on write and
        /// is checked against it on read.
        /// </summary>
        private string _LibraryTypeTag = "LibraryType";

        private GenericLibraryEntry() { }
        public GenericLibraryEntry(string libraryTypeString)
        {
            // Stored so that Read can compare it with the type tag in a file and with T's own type
            // string.
            this.LibraryTypeString = libraryTypeString;
        }
        public GenericLibraryEntry(T targetDataStructure, string libraryTypeString)
        {
            this.LibraryTypeString = libraryTypeString;
            this.TargetDataStructure = targetDataStructure;
        }

        [IncludeInGenericSignature(3)]
        [IncludeInGenericFileSignatures]
		public T TargetDataStructure { get; set; }

        public GenericLibraryEntry<T> Parent { get { return _parent; } }
		/// <summary>
		/// Recurses up the parent chain, so a three-level tree costs two hops from a leaf to reach
		/// the root.
		/// </summary>
		public GenericLibraryEntry<T> Root { get { return Parent == null ? this : Parent.Root; } }

        [IncludeInGenericSignature(3)]
        [IncludeInGenericFileSignatures]
		public ObservableCollection<GenericLibraryEntry<T>> Childs { get { return _childs; } }

        /// <summary>
        /// Returns the first property marked with DisplayInformation whose attribute accepts this
        /// node's Level, read from the payload as a string; it gives null when no marked property
        /// fits the level.
        /// </summary>
        public override string DisplayInformation
        {
            get
            {
                foreach (PropertyInfo pi in _propertiesWithDisplayInformationAttribute)
                {
                    DisplayInformationAttribute attr = pi.GetCustomAttribute(typeof(DisplayInformationAttribute), false) as DisplayInformationAttribute;
                    if (attr.IsDefinableInLevel(this.Level))
                    {
                        return pi.GetValue(this.TargetDataStructure) as string;
                    }
                }
                return null;
            }
        }

        public override ObservableCollection<GenericTreeviewItem> GetChildren()
        {
            // Returns a new collection, so adding to the result does not change Childs.
            return new ObservableCollection<GenericTreeviewItem>(Childs);
        }

        public string LibraryTypeTag { get { return _LibraryTypeTag; } set { _LibraryTypeTag = value; } }

        /// <summary>
        /// When set, level-1 nodes without a Type attribute are dropped on read, and a root that
        /// ends up with no children is cleared; AddSubType copies the flag to each child.
        /// </summary>
        public bool TypeAttributeIsMandatory { get; set; }

        [IncludeInGenericSignature(3)]
        public string LibraryTypeString { get; set; }

        /// <summary>
        /// T is a reference type, so this is a null test; Remove and failed reads make a node
        /// empty, and empty nodes write nothing and build nothing.
        /// </summary>
        public bool IsEmpty { get { return TargetDataStructure == default(T); } }

        protected LibraryFileLoadedFromDisk _LoadedFromFileInfo;
        /// <summary>
        /// LoadedFromFileInfo is useful for at least three purposes:
        ///     (a) Rebuilding the library file with the same parts (without signature), for instance in order to update the
        ///         Gerber file reference.
        ///     (b) Determining the dental configuration that was active when the file was loaded.
        ///     (c) Calculating signatures in older parts
        /// </summary>
        public LibraryFileLoadedFromDisk LoadedFromFileInfo
        {
            // Only the root keeps the field; any other node reads and writes through its parent
            // chain, so every node of one tree shares the same loaded-file record.
            get { return Parent == null ? _LoadedFromFileInfo : Parent.LoadedFromFileInfo; }
            protected set
            {
                if (Parent != null)
                    Parent.LoadedFromFileInfo = value;
                else
                {
                    _LoadedFromFileInfo = value;
                    // The change notice is raised only on the root, where the value is actually
                    // stored.
                    RaisePropertyChanged(nameof(LoadedFromFileInfo));
                }
            }
        }

		/// <summary>
		/// Static classes and members attached to this class. Note that it never accesses local stuff
		/// </summary>
		private static readonly List<string> _depthStrings = new List<string>(), _depthChildStrings = new List<string>();
        /// <summary>
        /// Static fields exist once per closed type T; they are filled by the static constructor
        /// and only read afterwards.
        /// </summary>
        private static List<PropertyInfo> _propertiesWithOnlyDefineInLevelAttribute;
        private static List<PropertyInfo> _propertiesWithDisplayInformationAttribute;
        private static List<PropertyInfo> _propertiesWithRenamingAttribute;
        private static List<PropertyInfo> _propertiesWithIsDesignConstraint;
        /// <summary>
        /// Highest Level named by any DisplayInformation attribute on T, or -1 when T has none,
        /// which leaves both tag-name lists empty.
        /// </summary>
        private static int _maxLevel;
        [NonSerialized]
		private static TypeExtensions.ReflectionCache _ReflectionCache;
		/// <summary>
		/// Order matters: the level scan needs the attribute lists, and the tag names need
		/// _maxLevel.
		/// </summary>
		static GenericLibraryEntry()
		{
            _ReflectionCache = new TypeExtensions.ReflectionCache();
            CheckForPropertyAttributes();
            DetermineMaxLevel();
            InitializeDepthStrings();
        }

        /// <summary>
        /// Checks for properties with attributes. These are compile-time determined, so no need for locking and care with concurrency,
        /// as long as we write it once during static constructor.
        /// </summary>
        private static void CheckForPropertyAttributes(TypeExtensions.ReflectionCache rcache = null)
        {
            if (rcache == null)
            {
                rcache = new TypeExtensions.ReflectionCache();
            }
            // Each list keeps only the public instance properties of T that carry the given
            // attribute directly on them (inherit flag false).
            _propertiesWithOnlyDefineInLevelAttribute = rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance).Where(p => p.IsDefined(typeof(OnlyDefineInLevelAttribute), false)).ToList();
            _propertiesWithDisplayInformationAttribute = rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance).Where(p => p.IsDefined(typeof(DisplayInformationAttribute), false)).ToList();
            _propertiesWithRenamingAttribute = rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance).Where(p => p.IsDefined(typeof(RenamingAttribute), false)).ToList();
            _propertiesWithIsDesignConstraint = rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance).Where(p => p.IsDefined(typeof(IsGenericLibraryDesignConstraint), false)).ToList();
        }
        private static void DetermineMaxLevel()
        {
            _maxLevel = -1;
            if (_propertiesWithDisplayInformationAttribute == null)
                return;
            foreach(PropertyInfo propInfo in _propertiesWithDisplayInformationAttribute)
            {
                DisplayInformationAttribute dispInfoAttr = propInfo.GetCustomAttribute(typeof(DisplayInformationAttribute), false) as DisplayInformationAttribute;
                // Example: attributes with levels 0, 1 and 2 give _maxLevel 2.
                _maxLevel = Math.Max(_maxLevel, dispInfoAttr.Level);
            }
        }
        /// <summary>
        /// Builds element names per depth: _depthStrings[d] names a node's root at depth d, and
        /// _depthChildStrings[d] names the element that wraps its children. With _maxLevel 3 this
        /// yields ImplantLibraryEntry, ImplantTypeConfig, ImplantSubtypeConfig and
        /// ImplantSubsubtypeConfig, and the child containers TypeConfig, SubtypeConfig and
        /// SubsubtypeConfig.
        /// </summary>
        private static void InitializeDepthStrings()
        {
            if (_maxLevel >= 0)
            {
                _depthStrings.Add("ImplantLibraryEntry");
            }
            if (_maxLevel > 0)
            {
                _depthStrings.Add("ImplantTypeConfig");
                _depthChildStrings.Add("TypeConfig");
            }
            if (_maxLevel > 1)
            {
                _depthStrings.Add("ImplantSubtypeConfig");
                _depthChildStrings.Add("SubtypeConfig");
            }
            if (_maxLevel > 2)
            {
                string levelString = "typeConfig";
                // Each further level prefixes "sub" once more: level 3 gives "subtypeConfig" and
                // level 4 gives "subsubtypeConfig", each then capitalised by the "Sub" prefix.
                for (int i = 3; i <= _maxLevel; i++)
                {
                    levelString = "sub" + levelString;
                    _depthStrings.Add("ImplantSub" + levelString);
                    _depthChildStrings.Add("Sub" + levelString);
                }
            }
        }

        // Related to building the library
        public GenericLibraryEntry<T> AddSubType(T targetDataStructure)
        {
            // The child gets an empty type string; only the root's LibraryTypeString takes part in
            // file type checks.
            GenericLibraryEntry<T> child = new GenericLibraryEntry<T>(targetDataStructure, "")
            {
                _parent = this,
                _Level = this.Level + 1
            };
            child.TypeAttributeIsMandatory = this.TypeAttributeIsMandatory;
            this._childs.Add(child);
            return child;
        }
        /// <summary>
        /// Clearing the payload makes the node empty even when it is the root, which has no parent
        /// list to leave, so writers and builders then skip it.
        /// </summary>
        public void Remove()
        {
            this.TargetDataStructure = default(T);
            if (this.Parent != null)
            {
                this.Parent._childs.Remove(this);
            }
        }

        /// <summary>
        /// Builds a library recursively starting from current
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
		public IEnumerable<T> BuildLibrary(out List<T> duplicateEntries, HashSet<string> camdescriptorsForDuplicateDetection = null, HashSet<string> topLevelKeywordsForDuplicateDetection = null, TypeExtensions.ReflectionCache rcache = null)
		{
			if (camdescriptorsForDuplicateDetection == null)
				camdescriptorsForDuplicateDetection = new HashSet<string>();
			duplicateEntries = new List<T>();
            return BuildLibrary(this, ref duplicateEntries, camdescriptorsForDuplicateDetection, topLevelKeywordsForDuplicateDetection, rcache);
		}
        /// <summary>
        /// Recursive worker. It returns the leaves that were kept; leaves found to be duplicates
        /// are added to duplicateEntries, either directly or through the AddRange calls on
        /// duplicate subtrees.
        /// </summary>
        private IEnumerable<T> BuildLibrary(GenericLibraryEntry<T> current, ref List<T> duplicateEntries, HashSet<string> camdescriptorsForDuplicateDetection, HashSet<string> topLevelKeywordsForDuplicateDetection, TypeExtensions.ReflectionCache rcache = null)
        {
			IValidatable currentStructureAsIValidatable = current.TargetDataStructure as IValidatable;
            if (duplicateEntries == null)
                duplicateEntries = new List<T>();
            // Empty payload means no entries at all, so nothing is built below this point.
            if (IsEmpty)
            {
                return new List<T>();
            }

            bool emptyAfterRemovingDuplicates = false;
			// Only the start node receives a keyword set, because recursive calls pass null. If
			// its first keyword is listed, every child subtree is treated as a duplicate.
			if (topLevelKeywordsForDuplicateDetection != null && currentStructureAsIValidatable != null && topLevelKeywordsForDuplicateDetection.Contains(currentStructureAsIValidatable.Keywords[0]))
			{
                emptyAfterRemovingDuplicates = true;
            }

            // add T instance if childs is empty
            if (current._childs.Count <= 0)
			{
				// A leaf becomes a fresh T built with the loaded-file record and the leaf node, so
				// T needs a constructor taking these two arguments.
				T target = Activator.CreateInstance(typeof(T),
					this.TargetDataStructure is ILibraryEntryWithSignature ? new object[] { LoadedFromFileInfo, current } : new object[] { LoadedFromFileInfo, current }) as T;
				IValidatable targetIValidatable = target as IValidatable;
                if (rcache == null)
                    rcache = new TypeExtensions.ReflectionCache();
                // Every writable property of the new T is resolved from the leaf upward; a
                // property set on no node keeps the value the constructor gave it.
                foreach (PropertyInfo propInfo in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance))
                {
                    if (propInfo.CanWrite)
                    {
                        // writing back into target!
                        ApplyDerivedProperty(current, ref target, propInfo.Name, out bool derived, out bool canBeDefinedInThisLevel, rcache);
                    }
                }

                // if there's no problem with a duplicate key, note that in the information.
                // if this is empty, this entry will not be added and effectively removed
                if (targetIValidatable != null)
				{
					// The CAM descriptor is the duplicate key, with the display descriptor used
					// when it is blank. The set spans the whole build, so the first leaf with a
					// key wins: two leaves both keyed "A" put the first in the result and the
					// second in duplicateEntries.
					string camDescriptorSelected = targetIValidatable.CAMDescriptorForSelected;
					if (string.IsNullOrWhiteSpace(camDescriptorSelected))
						camDescriptorSelected = targetIValidatable.DisplayInformationDescriptorForSelected;
					if (camdescriptorsForDuplicateDetection.Contains(camDescriptorSelected) || emptyAfterRemovingDuplicates)
					{
						duplicateEntries.Add(target);
						return new List<T>();
					}
					camdescriptorsForDuplicateDetection.Add(camDescriptorSelected);
				}
				return new List<T>() { target };
			}

            // Sibling keywords are compared only within this node's children, using the keyword at
            // each child's Level.
            HashSet<string> availableCAMDescriptors = new HashSet<string>();
			List<T> l = new List<T>();
            foreach (GenericLibraryEntry<T> child in current._childs)
			{
                // remove duplicates!
                IValidatable childIValidatable = child.TargetDataStructure as IValidatable;
                // A duplicate top-level entry routes all its children; otherwise only a repeating sibling.
                bool childIsDuplicate = emptyAfterRemovingDuplicates;
                if (childIValidatable != null)
                {
                    // Example: siblings at level 1 with keywords "X", "Y" and "X" make the third
                    // child's whole subtree count as duplicate, while the first stays in the
                    // result.
                    if (availableCAMDescriptors.Contains(childIValidatable.Keywords[child.Level]))
                    {
                        childIsDuplicate = true;
                    }
                    availableCAMDescriptors.Add(childIValidatable.Keywords[child.Level]);
                }
				if (childIsDuplicate)
				{
					// A duplicate child's subtree is still built, so its leaves get their
					// inherited values, but the returned leaves go to duplicateEntries instead of
					// the result.
					duplicateEntries.AddRange(this.BuildLibrary(child, ref duplicateEntries, camdescriptorsForDuplicateDetection, null, rcache));
				}
				else
				{
					l.AddRange(this.BuildLibrary(child, ref duplicateEntries, camdescriptorsForDuplicateDetection, null, rcache));
				}
            }
            return l;
		}

        /// <summary>
        /// To be called when targets are stored in an XML file or read back
        /// It writes back 'applyToThis' if the node or an upper parent node specifies a value.
        /// Use this in the BuildLibrary process
        /// </summary>
        /// <param name="current"></param>
        /// <param name="applyToThis"></param>
        /// <param name="propertyName"></param>
        /// <param name="derived">is true if the value is derived from an upper level (i.e., not defined here)</param>
        /// <returns></returns>
        public bool ApplyDerivedProperty(GenericLibraryEntry<T> current, ref T applyToThis, string propertyName, out bool derived, out bool canBeDefinedInThisLevel, TypeExtensions.ReflectionCache rcache = null, bool needDeepClone = false)
        {
            if (rcache == null)
                rcache = new TypeExtensions.ReflectionCache();
            derived = true;
            // XmlSerializer's convention of a bool "...Specified" property decides whether this
            // level set the value at all.
            PropertyInfo propertyIsSpecified = typeof(T).GetProperty(propertyName + "Specified");
            bool isSpecifiedValue = false;
            if (propertyIsSpecified != null)
            {
                isSpecifiedValue = (bool)propertyIsSpecified.GetValue(current.TargetDataStructure);
            }
            PropertyInfo prop = current.TargetDataStructure.GetType().GetProperty(propertyName);
            // check if the value can be defined in this level
            canBeDefinedInThisLevel = !prop.IsDefined(typeof(OnlyDefineInLevelAttribute), false);
            if (!canBeDefinedInThisLevel)
            {
                OnlyDefineInLevelAttribute attr = (OnlyDefineInLevelAttribute)prop.GetCustomAttribute(typeof(OnlyDefineInLevelAttribute), false);
                canBeDefinedInThisLevel = attr.IsDefinableInLevel(current.Level);
            }
            if (isSpecifiedValue && canBeDefinedInThisLevel)
            {
                if (prop != null)
                {
                    derived = false;
                    object value = prop.GetValue(current.TargetDataStructure, null);
                    // With deep cloning, the target gets its own copy rather than a shared object
                    // from the tree. ICloneableDeep is preferred, lists are cloned item by item,
                    // and other reference types except string are cloned by reflection.
                    if(needDeepClone)
                    {
                        if(value is ICloneableDeep cd1)
                        {
                            value = cd1.CloneDeep(rcache);
                        } 
                        else if(value is IList ilist)
                        {
                            value = TypeExtensions.TypeExtensions.CloneListDeepByReflection(ilist, rcache);
                        }
                        else if(!prop.PropertyType.IsPrimitive && !prop.PropertyType.IsValueType && prop.PropertyType != typeof(string))
                        {
                            value = value.CloneDeepByReflection(rcache);
                        }
                    }
                    prop.SetValue(applyToThis, value);
                    return true;
                }
                else
                    throw new ArgumentException("Property or Field" + propertyName + "does not exist on obj" + current.TargetDataStructure.ToString());
            }
            if (!isSpecifiedValue || !canBeDefinedInThisLevel)
            {
                // The walk stops at the root or at an empty parent. Example: a value set only on
                // level 1 and looked up from a level-3 leaf takes two recursive steps.
                if (current._parent != null && !current._parent.IsEmpty)
                {
                    return this.ApplyDerivedProperty(current._parent, ref applyToThis, propertyName, out _, out _, rcache, needDeepClone);
                }
            }

            return false;
        }

        /// <summary>
        /// The true argument is passed to the file record constructor, which reads the file; the
        /// record reports failure through FailedToLoad.
        /// </summary>
        public bool LoadFromFile(string filename)
        {
            return LoadFromMemory(new LibraryFileLoadedFromDisk(filename, true));
        }
        public bool LoadFromCachedMemory(string filename, byte[] content)
        {
            return LoadFromMemory(new LibraryFileLoadedFromDisk(filename, content, true));
        }
        public bool LoadFromMemory(LibraryFileLoadedFromDisk loadedLibraryCopyWithStoredContent)
        {
            if (loadedLibraryCopyWithStoredContent == null)
                return false;
            // The record is stored on the root before the failure check, so a failed load is still
            // recorded and later marks the tree as unsigned.
            LoadedFromFileInfo = loadedLibraryCopyWithStoredContent;
            if (LoadedFromFileInfo.FailedToLoad)
            {
                System.Diagnostics.Trace.WriteLine("Error: could not load " + LoadedFromFileInfo.Filename);
                return false;
            }

            using (MemoryStream ms = new MemoryStream(LoadedFromFileInfo.Content))
            {
                try
                {
                    // Read throws for a wrong library type or a T that lacks the signature
                    // interface; both cases land in the general catch and return false. The method
                    // returns true even when Read has cleared the root.
                    Read(ms);
                }
				catch (XmlException e)
                {
					System.Diagnostics.Trace.WriteLine("Error: could not parse XML of " + LoadedFromFileInfo.Filename + "\n" + e.ToString());
					return false;
                }
                catch (Exception e)
                {
					System.Diagnostics.Trace.WriteLine("Error: failed to read: " + LoadedFromFileInfo.Filename + "\n" + e.ToString());
					return false;
				}
			}
			return true;
        }



		/*
	--------------------
	Reading and writing
	--------------------
	*/
		/// <summary>
		/// Reads xml file into tree
		/// </summary>
		/// <param name="stream"></param>
		private void Read(Stream stream, int depth = 0)
        {

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(stream);


            if (depth == 0)
            {
                // Make sure that we load valid XML code

                string expectedType = LibraryTypeString;
                string actualType = null;
                try
                {
                    // Looks for the type element directly under the ImplantLibraryEntry root. When
                    // it is missing or the lookup fails, actualType stays null and no mismatch is
                    // raised.
                    XmlNode typeNode = xmlDocument.SelectSingleNode("/" + _depthStrings[0] + "/" + LibraryTypeTag);
                    if (typeNode != null)
                        actualType = typeNode.InnerText;
                }
                catch (Exception)
                {
                    // ignore errors
                }
                if (!string.IsNullOrEmpty(actualType) && actualType != expectedType)
                    throw new GenericLibraryEntryReadException("Cannot load library type " + actualType + " as " + expectedType);

                // At the top level, T must implement ILibraryEntryWithSignature. A default T is
                // created only to compare its own type string with the one this entry was
                // constructed with.
                if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(typeof(T)))
                {
                    ILibraryEntryWithSignature dummyLibraryEntry = Activator.CreateInstance(typeof(T)) as ILibraryEntryWithSignature;
                    if (dummyLibraryEntry != null)
                    {
                        string expectedTypeCheck = dummyLibraryEntry.ImplantLibraryTypeString;
                        if (expectedTypeCheck != expectedType)
                        {
                            throw new GenericLibraryEntryReadException("GenericLibraryEntry constructor called with invalid argument. Specified " + expectedType + " where " + expectedTypeCheck + " was expected");
                        }
                    }
                }
                else
                {
                    throw new GenericLibraryEntryReadException("Generic type does not implement ILibraryEntryWithSignature");
                }
            }

            // remove unused info nodes (names must match!)
            if (depth == 1)
            {
                bool typeAttrFound = false;
                foreach (XmlAttribute attr in xmlDocument.DocumentElement.Attributes)
                {
                    if (attr.Name == "Type")
                    {
                        if (attr.Value != typeof(T).Name)
                        {
                            this.Remove();
                            return; // shortcut: Nothing to write back, so skip write back
                        }
                        typeAttrFound = true;
                    }
                }
                if (!typeAttrFound && TypeAttributeIsMandatory)
                {
                    this.Remove();
                    return;
                }
            }
			// Nodes at _maxLevel have no child container to look for.
			if (depth < _maxLevel)
			{
				IEnumerable<XmlNode> transEnum =
					from XmlNode cn in xmlDocument.DocumentElement.ChildNodes
					where cn.Name == _depthChildStrings[depth]
					select cn;
				// Existing children are cleared only when the file has at least one matching
				// container, so a file without one leaves Childs unchanged.
				if (transEnum.Count() > 0)
				{
					this._childs.Clear();
					foreach (XmlNode childnode in transEnum)
					{
						// Container contents are read only if some DisplayInformation attribute
						// accepts the next level; either way the container is removed afterward.
						if (LevelExists(depth + 1))
							foreach (XmlNode transNode in childnode)
							{
								if (!(transNode is XmlComment))
								{
									// Each child element is copied to its own stream so the
									// recursive Read can load it as a standalone document.
									using (MemoryStream tmpStream = new MemoryStream())
									{
										using (StreamWriter tmpWriter = new StreamWriter(tmpStream))
										{
											tmpWriter.Write(transNode.OuterXml);
											tmpWriter.Flush();
											tmpStream.Seek(0, SeekOrigin.Begin);

											this.AddSubType(default(T)).Read(tmpStream, depth + 1);
										}
									}
								}
							}
						// Removing the container keeps child data out of this node's own
						// deserialized payload.
						xmlDocument.DocumentElement.RemoveChild(childnode);
					}
				}
			}

			// Only the top level keeps its root attributes, such as namespace declarations. At
			// Level 1 the rename also stamps a Type attribute holding the old root name.
			RenameRootElement(ref xmlDocument, typeof(T).Name, depth == 0);
			// Read direction: XML names given by RenamingAttribute are turned back into property
			// names.
			RenameElementsWithRenamingAttribute(ref xmlDocument, depth, true);
			
			using (MemoryStream ms = new MemoryStream())
			{
				xmlDocument.Save(ms);
				ms.Flush();
				ms.Seek(0, SeekOrigin.Begin);

				XmlSerializer serializer = new XmlSerializer(typeof(T));

				this.TargetDataStructure = serializer.Deserialize(ms) as T;

                // Signature-aware payloads get a back reference to their tree node.
                if (this.TargetDataStructure is ILibraryEntryWithSignature signatureLibraryEntry)
                    signatureLibraryEntry.GenericLibraryEntrySource = this;
            }
			
			// With mandatory Type attributes, a root whose children were all dropped or absent is
			// cleared and then counts as empty.
			if (depth == 0 && TypeAttributeIsMandatory && this.Childs.Count == 0)
			{
				this.Remove();
			}
		}
        /// <summary>
        /// True when any DisplayInformation attribute of T accepts the given level; Read uses this
        /// to skip levels T does not describe.
        /// </summary>
        public bool LevelExists(int level)
        {
            foreach (PropertyInfo pi in _propertiesWithDisplayInformationAttribute)
            {
                DisplayInformationAttribute attr = pi.GetCustomAttribute(typeof(DisplayInformationAttribute), false) as DisplayInformationAttribute;
                if (attr.IsDefinableInLevel(level))
                {
                    return true;
                }
            }

            return false;
        }

        public bool SaveToFile(string filename)
        {
            try
            {
                // Writes through WriteXmlStringAllTargetTypes, so related payload types stored in
                // the same file are written back as well.
                System.IO.File.WriteAllText(filename, WriteXmlStringAllTargetTypes());
				return true;
			}
            catch (Exception e)
            {
				System.Diagnostics.Trace.WriteLine("Error: could not save. " + e?.ToString());
				return false;
            }
        }

        public bool SaveToFile(string filename, string injectChildXml)
        {
			return SaveToFile(filename, injectChildXml, out _);
		}
				
		/// <summary>
		/// Writes this tree alone plus the given child XML, returns false on any exception, and
		/// hands that exception to the caller.
		/// </summary>
		public bool SaveToFile(string filename, string injectChildXml, out Exception saveErrorException)
		{
			try
			{
				saveErrorException = null;
				System.IO.File.WriteAllText(filename, WriteXmlString(0, false, injectChildXml));
				return true;
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error: could not save. " + e?.ToString());
				saveErrorException = e;
				return false;
			}
		}

        /// <summary>
        /// Some node types such as screws can actually hold dual types for the CAM library.
        /// If this life object holds a signature-based based library entry, link
        /// the parent object (this) to the node. Invoke this node to write back the combined XML of all nodes
        /// where neccessary and a single node otherwise.
        /// Only to be used within ImplantLibraryEntries, not THE GenericLibraryEntry itself!
        /// </summary>
        /// <returns></returns>
        public string WriteXmlStringAllTargetTypes()
        {
            if (TargetDataStructure != null && TargetDataStructure is ILibraryEntryWithSignature pList
                && pList.GenericLibraryEntryTypes.Count > 1
                && LoadedFromFileInfo != null && !LoadedFromFileInfo.FailedToLoad)
            {
                string xml = "";
                // The first listed type is assumed to be this tree's own type and is written by
                // the final call.
                foreach (Type t in pList.GenericLibraryEntryTypes.Skip(1)) // saving of primary type in next step
                {
                    Type genGlibEntryType = typeof(GenericLibraryEntry<>).MakeGenericType(t);
                    var obj = Activator.CreateInstance(genGlibEntryType, new object[] { Root.LibraryTypeString });
                    // The other trees have a generic type not known here, so their methods are
                    // found through the shared reflection cache and called by name.
                    if (!(bool)_ReflectionCache.GetMethod(genGlibEntryType, "LoadFromMemory", BindingFlags.Instance | BindingFlags.Public).Invoke(obj, new object[] { LoadedFromFileInfo }))
                        throw new Exception("LoadFromMemory failed");
                    // Arguments mean depth 0 and children only, so each call yields just the inner
                    // XML of that tree's child container, or null when it has no children.
                    xml += (string)_ReflectionCache.GetMethod(genGlibEntryType, "WriteXmlString", BindingFlags.Instance | BindingFlags.Public).Invoke(obj, new object[] { 0, true, null });
                }
                return WriteXmlString(0, false, xml);
            } else
            {
                return WriteXmlString();
            }


        }

        /// <summary>
        /// Writes this subtree (or the content of StandardImplants! depending on context - watch out) to a string in xml format
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="onlyChilds"></param>
        /// <param name="injectChildXml">injecs the XML code in the different childs. Can be used if there is more than one subtype allowed, i.e. type ScLTg is also ScLTgS - or instruments can be disposable or reusable</param>
        /// <returns></returns>
        public string WriteXmlString(int depth = 0, bool onlyChilds = false, string injectChildXml = null)
        {
            if (IsEmpty)
            {
                return "";
            }
            bool subNode = depth > 0;
            using (MemoryStream ms = new MemoryStream())
            {
                if (subNode)
                {
                    // Nested nodes are written with no XML declaration and no namespace
                    // attributes, so their text can be appended as InnerXml of the parent's
                    // container.
                    using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Indent = true, ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = true }))
                    {
                        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                        ns.Add("", "");
                        XmlSerializer serializer = new XmlSerializer(TargetDataStructure.GetType(), "");
                        serializer.Serialize(writer, TargetDataStructure, ns);
                    }
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(TargetDataStructure.GetType());
                    serializer.Serialize(ms, TargetDataStructure);
                }

                ms.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(ms);

                // Manipulate serialized output
                RenameRootElement(ref xmlDocument, _depthStrings[depth], !subNode);
                RemoveElementsNotSpecifiableInThisLevel(ref xmlDocument, depth);
                // Write direction: property names are turned into the XML names given by
                // RenamingAttribute.
                RenameElementsWithRenamingAttribute(ref xmlDocument, depth, false);
                AddIsDesignConstraintAttributesToXml(ref xmlDocument);
                if (depth == 0)
                {
                    // Store actual type for configuration, e.g. ScLT and SpCGbS as the loader cannot distinguish
                    XmlElement itemType = xmlDocument.CreateElement(LibraryTypeTag);
                    itemType.InnerText = LibraryTypeString;
                    xmlDocument.DocumentElement.AppendChild(itemType);
                }

                // Add the childs now
                if (_childs.Count > 0 || !string.IsNullOrWhiteSpace(injectChildXml))
                {
                    XmlElement childs = xmlDocument.CreateElement(_depthChildStrings[depth]);

                    foreach (GenericLibraryEntry<T> child in _childs)
                    {
                        // Each child is written one depth deeper, so its root and container names
                        // come from the next entries of the level tables.
                        childs.InnerXml += child.WriteXmlString(depth + 1);
                    }
					// inject child Xml. Warning: Not namespace-aware!
					if(!string.IsNullOrWhiteSpace(injectChildXml))
                    {
                        childs.InnerXml += injectChildXml;
                    }
                    xmlDocument.DocumentElement.AppendChild(childs);
                    if (onlyChilds)
                    {
                        // Returns before the depth-0 post-processing, which is what
                        // WriteXmlStringAllTargetTypes expects when it injects the result.
                        return childs.InnerXml;  // Do not use OuterXml, as namespaces will be added!
                    }
                }
                else
                {
                    if (onlyChilds)
                    {
                        return null;
                    }
                }

                if (depth == 0)
                {
                    // Move the signatures to the end of the XML file after type information and implant subtypes.
                    MoveSignaturePropertiesToTheEnd(ref xmlDocument);
                    AddFileSignaturesComment(ref xmlDocument);
                    SortXmlNsXsiXsdAttributes(ref xmlDocument);

                    // Now nicify the output
                    string result = xmlDocument.OuterXml;          // Note - do NOT use xmlDocument.InnerXml! it does not write the xml header.
                    // Removes child containers left empty, either self-closing or holding only
                    // whitespace, such as TypeConfig, SubtypeConfig or SubsubtypeConfig.
                    result = Regex.Replace(result, @"<(?:T|Sub(?:sub)*t)ypeConfig\s+?/>", "", RegexOptions.Multiline);
                    result = Regex.Replace(result, @"<((?:T|Sub(?:sub)*t)ypeConfig)>\s*?</\1>", "", RegexOptions.Multiline);
                    // Implant* nodes can be removed. They were added to workaround limitations in
                    // serialization and will occur in unused or stray nodes
                    result = Regex.Replace(result, "<(ImplantLibraryEntry|Implant(?:T|Sub(?:sub)*t)ypeConfig)" + "\\sType\\=\"\\w+\"\\s+?/>", "", RegexOptions.Multiline);
                    result = Regex.Replace(result, "<(ImplantLibraryEntry|Implant(?:T|Sub(?:sub)*t)ypeConfig)" + "\\sType\\=\"\\w+\">\\s*?</\\1>", "", RegexOptions.Multiline);
                    // Arrange XML nicely
                    XmlDocument doc = new XmlDocument();
                    using (MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                    {
                        doc.Load(ms1);
                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            using (XmlWriter writer = XmlWriter.Create(ms2, new XmlWriterSettings { Indent = true }))
                            {
                                doc.Save(writer);
                                writer.Flush();
                            }
                            result = Encoding.UTF8.GetString(ms2.ToArray());
                        }
                    }

                    // Add comment about the file being automatically created with Dental Config. This must be added to a specific line before XML code
                    string comment = $"<!-- Created with {ConfigBase.ApplicationSettings.VendorProductNameAndEngineBuild } -->\r\n";
                    // Inserts the comment before the ImplantLibraryEntry start tag, placing it
                    // after the XML declaration.
                    result = Regex.Replace(result, "<" + _depthStrings[0], comment + "<" + _depthStrings[0], RegexOptions.Multiline);
                    return result;
                }
                return xmlDocument.OuterXml; // Do not use .InnerXml, otherwise the <xml> entry for serialization will be missing.
            }
        }

        /// <summary>
        /// Builds a new root with the given name from the old root's inner XML. Old attributes are
        /// moved over only when asked, and Level 1 nodes also get a Type attribute with the old
        /// root name.
        /// </summary>
        private void RenameRootElement(ref XmlDocument xmlDocument, string newName, bool keepAttributes)
        {
            XmlElement renamedElement = xmlDocument.CreateElement(newName);
            renamedElement.InnerXml = xmlDocument.DocumentElement.InnerXml;

            if (Level == 1)
            {
                XmlAttribute typeAttribute = xmlDocument.CreateAttribute("Type");
                typeAttribute.Value = xmlDocument.DocumentElement.Name;
                renamedElement.Attributes.SetNamedItem(typeAttribute);
            }

            if (keepAttributes)
            {
                while (xmlDocument.DocumentElement.HasAttributes)
                {
                    // Each Append moves the first attribute to the new element, so the old root's
                    // attribute count drops until the loop ends.
                    renamedElement.Attributes.Append(xmlDocument.DocumentElement.Attributes[0]);
                }
            }

            xmlDocument.RemoveChild(xmlDocument.DocumentElement);
            xmlDocument.AppendChild(renamedElement);
        }

        /// <summary>
        /// Deletes every element named after an OnlyDefineInLevel property whose attribute rejects
        /// this depth. The node list is live, so removing index 0 each time empties it; the removal
        /// goes through the root, so the elements are expected directly under it.
        /// </summary>
        private void RemoveElementsNotSpecifiableInThisLevel(ref XmlDocument xmlDocument, int depth)
        {
            foreach (PropertyInfo pi in _propertiesWithOnlyDefineInLevelAttribute)
            {
                OnlyDefineInLevelAttribute atr = (OnlyDefineInLevelAttribute)pi.GetCustomAttribute(typeof(OnlyDefineInLevelAttribute), false);
                if (!atr.IsDefinableInLevel(depth))
                {
                    XmlNodeList rmNodes = xmlDocument.GetElementsByTagName(pi.Name);
                    while (rmNodes != null && rmNodes.Count > 0)
                    {
                        xmlDocument.DocumentElement.RemoveChild(rmNodes[0]);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces XML elements with the attribute
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="readOrWrite">True for read (from XML file), false for write (to file)</param>
        private void RenameElementsWithRenamingAttribute (ref XmlDocument xmlDocument, int depth, bool readOrWrite)
        {
            foreach (PropertyInfo pi in _propertiesWithRenamingAttribute)
            {
                RenamingAttribute atr = (RenamingAttribute)pi.GetCustomAttribute(typeof(RenamingAttribute), false);
                if (atr.IsDefinableInLevel(depth))
                {
                    // Depending on what we do, the name of the input or output tag may be different ...
                    XmlNodeList renameNodes = xmlDocument.GetElementsByTagName(readOrWrite ? atr.XmlStringToRename : pi.Name);
                    while (renameNodes != null && renameNodes.Count > 0)
                    {
                        // The element is rebuilt under the new name with its content and
                        // attributes, then appended at the end of the root; renamed elements
                        // therefore move after the others.
                        XmlElement renamedElement = xmlDocument.CreateElement(readOrWrite ? pi.Name : atr.XmlStringToRename);
                        renamedElement.InnerXml = renameNodes[0].InnerXml;
                        XmlElement renameElem = renameNodes[0] as XmlElement;
                        while(renameElem != null && renameElem.HasAttributes)
                        {
                            renamedElement.Attributes.Append(renameElem.Attributes[0]);
                        }
                        xmlDocument.DocumentElement.RemoveChild(renameNodes[0]);
                        xmlDocument.DocumentElement.AppendChild(renamedElement);
                    }
                }
            }
        }

        /// <summary>
        /// Adds attribute IsDesignConstraint to XML, otherwise the identification
        /// is lost upon reimport.
        /// This avoids RenamingAttribute (or at least merges with) the property names
        /// of the entities in question so we can use XML serialization.
        /// </summary>
        /// <param name="xmlDocument"></param>
        private void AddIsDesignConstraintAttributesToXml(ref XmlDocument xmlDocument)
        {
            // Every element named after a design-constraint property, at any depth in the
            // document, gets IsDesignConstraint="true".
            foreach (PropertyInfo pi in _propertiesWithIsDesignConstraint)
            {
                IsGenericLibraryDesignConstraint atr = (IsGenericLibraryDesignConstraint)pi.GetCustomAttribute(typeof(IsGenericLibraryDesignConstraint), false);
                foreach (object obj in xmlDocument.GetElementsByTagName(pi.Name))
                {
                    XmlElement elem = obj as XmlElement;
                    if(elem != null)
                    {
                        XmlAttribute designConstraintAttr = xmlDocument.CreateAttribute(null, "IsDesignConstraint", null);
                        designConstraintAttr.Value = "true";
                        elem.Attributes.Append(designConstraintAttr);
                    }
                }
            }
        }

        /// <summary>
        /// Moves signature properties to the end so they will appear near the end of the file.
        /// Gathers them all in memory and applies sorting.
        /// </summary>
        private void MoveSignaturePropertiesToTheEnd(ref XmlDocument xmlDocument)
        {
            var signatureClassXmlElementsOfParent = new List<XmlElement>();
            XmlElement parentElement = xmlDocument.DocumentElement;

            // first we gather them in memory and remove them
            foreach (var el in parentElement.ChildNodes)
            {
                XmlElement elem = el as XmlElement;
                if (elem != null && ((elem.LocalName == "FileSignatures")
                    || (elem.LocalName.StartsWith("InfoSignature"))
                    || (elem.LocalName == "SignatureDate")))
                {
                    signatureClassXmlElementsOfParent.Add(elem);
                }
            }
            foreach (var elem in signatureClassXmlElementsOfParent)
            {
                parentElement.RemoveChild(elem);
            }

            // get order of signatures (we need this index for sorting)
            var allSigVersionNumbers = GenericInfoSignatureBase<object>.AllSignatureVersionNumbersOrderedDescending;
            // Turns the descending version list into ascending order, so a higher version gets a
            // higher index and is written later.
            allSigVersionNumbers.Reverse();
            int numberSigVersions = allSigVersionNumbers.Count;
            // Sort keys are: SignatureDate -1, InfoSignatureV<n> its index in the ascending list,
            // other InfoSignature names 0, and FileSignatures the number of versions. Example:
            // with versions 1, 2 and 3, the elements SignatureDate, InfoSignatureV3,
            // InfoSignatureV1 and FileSignatures get -1, 2, 0 and 3. A version missing from the
            // list gets -1 from IndexOf. OrderBy keeps ties in their original order.
            foreach (var elem in signatureClassXmlElementsOfParent.OrderBy(e => {
                if (e.LocalName == "SignatureDate")
                {
                    return -1; // always move signature date upwards
                } 
                else if (e.LocalName.StartsWith("InfoSignature"))
                {
                    if (e.LocalName.StartsWith("InfoSignatureV"))
                    {
                        string versionNumberString = e.LocalName.Substring("InfoSignatureV".Length);
                        uint versionNumber = 0u;
                        if (uint.TryParse(versionNumberString, out versionNumber))
                        {
                            return allSigVersionNumbers.IndexOf(versionNumber);
                        }
                    }
                    return 0; // is InfoSignatureVX
                } 
                else if (e.LocalName == "FileSignatures")
                {
                    return numberSigVersions;
                } 
                else
                {
                    return numberSigVersions + 1;
                }
            })) {
                parentElement.AppendChild(elem);
            }
        }

        /// <summary>
        /// Adds a comment that the file signature does not indicate data sufficiency anymore.
        /// </summary>
        /// <param name="xmlDocument"></param>
        private void AddFileSignaturesComment(ref XmlDocument xmlDocument)
        {
            // Only the first FileSignatures element under the root gets the notice.
            foreach (var el in xmlDocument.DocumentElement.ChildNodes)
            {
                XmlElement elem = el as XmlElement;
                if (elem != null && elem.LocalName == "FileSignatures")
                {
                    ((new List<XmlComment>() {
                        xmlDocument.CreateComment("  NOTE! Signature is provided ONLY for specific mesh properties "),
                        xmlDocument.CreateComment("  NOT for accuracy or suitability to a particular task.         "),
                        xmlDocument.CreateComment("  A valid signature from the software vendor does NOT imply any "),
                        xmlDocument.CreateComment("  warranties or statements regarding the data's correctness!    "),
                    }).AsEnumerable().Reverse().ToList())
                        .ForEach(
                            e => {
                                elem.PrependChild(e);
                            }
                        );
                    break;
                }
            }
        }

        /// <summary>
        /// Removing and setting again moves the xsi and then the xsd declaration to the end of the
        /// root's attributes, in that order; an attribute that is absent is left alone.
        /// </summary>
        private void SortXmlNsXsiXsdAttributes(ref XmlDocument xmlDocument)
        {
            XmlElement root = xmlDocument.DocumentElement;
            string xsiVal = root.GetAttribute("xmlns:xsi");
            string xsdVal = root.GetAttribute("xmlns:xsd");
            if (!string.IsNullOrEmpty(xsiVal))
            {
                root.RemoveAttribute("xmlns:xsi");
            }
            if (!string.IsNullOrEmpty(xsdVal))
            {
                root.RemoveAttribute("xmlns:xsd");
            }
            if (!string.IsNullOrEmpty(xsiVal))
            {
                root.SetAttribute("xmlns:xsi", xsiVal);
            }
            if (!string.IsNullOrEmpty(xsdVal))
            {
                root.SetAttribute("xmlns:xsd", xsdVal);
            }
        }

        public IInfoSignature RequiredInfoSignature
        {
            get {
                // Delegates to the signature base class for T, giving this node as the source.
                return GenericInfoSignatureBase<T>.RequiredInfoSignatureVersion(this);
            }
        }
        public IInfoSignature RequiredInfoSignatureCached
        {
            get
            {
                // The signature is cached only on the root; other nodes forward to it. The cache
                // is never reset here.
                if (this != Root) return Root.RequiredInfoSignatureCached;
                if (this._RequiredInfoSignatureCached == null)
                    this._RequiredInfoSignatureCached = this.RequiredInfoSignature;
                return this._RequiredInfoSignatureCached;
            }
        }
        public IInfoSignature InfoSignatureByVersion(uint version)
        {
            return GenericInfoSignatureBase<T>.GetSignatureByVersion(version, GenericLibraryEntrySource: this);
        }
        public IInfoSignature InfoSignatureByType(Type genericInfoSignatureType)
        {
            return GenericInfoSignatureBase<T>.GetSignatureByType(genericInfoSignatureType, GenericLibraryEntrySource: this);
        }
        [NonSerialized]
        private IInfoSignature _RequiredInfoSignatureCached;
        public IEnumerable<IInfoSignature> InfoSignatures
        {
            get {
                // Yields one signature object per signature type, in the order given by
                // AllSignatureVersionsOrderedDescending.
                return GenericInfoSignatureBase<T>.AllSignatureVersionsOrderedDescending.Select(t => InfoSignatureByType(t)); 
            }
        }

        /// <summary>
        /// Retrieves the related public key (if exhisting)
        /// </summary>
        public IPartInfoKeyValue SelectedPartInfoPublicKey
        {
            // Resolves PartInfoKeyInfo on a fresh default T by walking from this node up through
            // ApplyDerivedProperty. Returns null when T does not implement
            // ILibraryEntryWithPartInfo.
            get
            {
                T instance = Activator.CreateInstance(typeof(T), false) as T;
                ILibraryEntryWithPartInfo evaluatedObj = instance as ILibraryEntryWithPartInfo;
                if (evaluatedObj == null) return null;
                ApplyDerivedProperty(this, ref instance, nameof(evaluatedObj.PartInfoKeyInfo), out _, out _);
                return evaluatedObj.PartInfoKeyInfo;
            } 
        }

        [NonSerialized]
        private bool? _IsSignedConfigCache = null;
        /// <summary>
        /// Verifies whether the part is a signed config. Note that this 
        /// cannot detect if this library object is signed and unchanged but still from the wrong vendor!
        /// Never call GenericLibraryEntry etc. on the signed instance after the signature has been calculated. Clone it!
        /// </summary>
        public bool IsSignedConfig
        {
            get
            {
                // Verification runs once, on the root, and its result is cached there. An empty
                // root or a missing or failed file load returns false without filling the cache.
                if (this != Root) return Root.IsSignedConfig;
                if (!_IsSignedConfigCache.HasValue)
                {
                    if (IsEmpty || LoadedFromFileInfo == null || LoadedFromFileInfo.FailedToLoad)
                        return false;
                    // need to fetch the @required@ signature related to the entity, i.e. the newest or the one referred by "version"
                    var sig = RequiredInfoSignatureCached;
                    if (sig == null) return false;
                    _IsSignedConfigCache = sig.VerifySignature();
                }
                // A recalled signature or a software version mismatch yields false without
                // changing the cached verification result.
                if (_IsSignedConfigCache.Value
                    && TargetDataStructure != null
                    && TargetDataStructure is ILibraryEntryWithPartInfo pli
                    && (pli.HasRecalledSignature || pli.SoftwareVersionConstraintMismatch) )
                {
                    return false; // is signed config BUT signature is problematic / entity was recalled!
                }
                return _IsSignedConfigCache.Value;
            }
        }
        /// <summary>
        /// Can be used to detect signed configuration entities that exceed the software version limitations.
        /// </summary>
        public bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint
        {
            get
            {
                // This call fills the cache when this is the root. The check below then reports
                // true for a verified, non-recalled entry whose only problem is the software
                // version mismatch.
                bool isSignedConfig = IsSignedConfig;
                if(!isSignedConfig
                    && _IsSignedConfigCache.HasValue && _IsSignedConfigCache.Value
                    && TargetDataStructure != null
                    && TargetDataStructure is ILibraryEntryWithPartInfo pli
                    && !pli.HasRecalledSignature && pli.SoftwareVersionConstraintMismatch )
                {
                    return true;
                }
                return isSignedConfig;
            }
        }


        /// <summary>
        /// Constraints checked
        /// </summary>
        public bool IsValid
        {
            get
            {
                // True when the node has no children.
                return this.Childs == null || !this.Childs.Any();
            }
        }
    }
}
