/*
 * Fingerprints library files with Base64-encoded SHA-512 hashes and gathers the file names that
 * such fingerprints should cover. FileSignature holds a bare file name and a hash, and compares
 * them against a LibraryFileLoadedFromDisk. That class hashes a file from disk or from memory, and
 * signals failure by leaving its Filename or Hash empty rather than by throwing.
 * IncludeInGenericFileSignaturesAttribute walks the marked members of an entry by reflection to
 * collect those file names; for a GenericLibraryEntry it also reloads the same file as each
 * sibling entry type. LibraryDuplicatesChecker tracks library folders by their last path segment
 * and records later folders whose name repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Security.Cryptography;

namespace DentalConfig.GenericLibrary
{
	/// <summary>
	/// Serialized by XmlSerializer; the read-only Specified properties follow its name convention,
	/// so an empty Filename or Signature is left out of the XML.
	/// </summary>
	[System.Serializable]
	[welnodor.GenerateXmlSerializerInclude]
	[XmlType(Namespace = "welnodor://DentalConfig")]
	public class FileSignature : IEvaluateClassMembersByGenericInfoSignature, DentalConfig.TypeExtensions.ICloneableDeep
	{
		[IncludeInGenericSignature(3u, IncludeInGenericSignatureAttribute.ConditionFlags.Default , IncludeInGenericSignatureAttribute.EvaluationMode.Default)]
		[NotEncryptedByDefault]
		public string Filename { get; set; }
		public bool FilenameSpecified
		{
			get { return !string.IsNullOrEmpty(this.Filename); }
		}

		[IncludeInGenericSignature(3u, IncludeInGenericSignatureAttribute.ConditionFlags.Default, IncludeInGenericSignatureAttribute.EvaluationMode.Default)]
		public string Signature { get; set; }
		public bool SignatureSpecified
		{
			get { return !string.IsNullOrEmpty(this.Signature); }
		}

		/// <summary>
		/// Parameterless constructor required by XmlSerializer.
		/// </summary>
		public FileSignature() { }

		public FileSignature(string filename, string signature)
		{
			this.Filename = filename;
			this.Signature = signature;
		}

		/// <summary>
		/// Only the file name part is kept, so the same file found in another directory yields an
		/// equal Filename. A null or failed file leaves both properties null, so every later
		/// Matches call on this signature returns false.
		/// </summary>
		public FileSignature(LibraryFileLoadedFromDisk file)
		{
			if(file != null && !file.FailedToLoad)
			{
				this.Filename = Path.GetFileName(file.Filename);
				this.Signature = file.Hash;
			}
		}

		/// <summary>
		/// Only the hash is compared; Filename must be non-empty but is not checked against the
		/// file. A renamed file with unchanged content still matches.
		/// </summary>
		public bool Matches(LibraryFileLoadedFromDisk file)
		{
			//Wrong signature --> return
			if (string.IsNullOrEmpty(this.Signature) || string.IsNullOrEmpty(this.Filename))
			{
				return false;
			}

			//Loaded file invalid --> return
			if (file == null || file.FailedToLoad)
			{
				return false;
			}

			return file.Hash == this.Signature;
		}

		public bool Matches(string fullfilename)
		{
			//Wrong signature --> return
			if (string.IsNullOrEmpty(this.Signature) || string.IsNullOrEmpty(this.Filename))
			{
				return false;
			}

			//File not found --> return
			if (string.IsNullOrEmpty(fullfilename) || !File.Exists(fullfilename))
			{
				return false;
			}
			// Passes storeContent false, so the file is streamed and hashed without being kept in
			// memory.
			return this.Matches(new LibraryFileLoadedFromDisk(fullfilename, false));
		}

		/// <summary>
		/// Strings are immutable, so copying the two references gives a fully independent copy.
		/// </summary>
		public object CloneDeep(DentalConfig.TypeExtensions.ReflectionCache rcache = null)
		{
			return new FileSignature(this.Filename, this.Signature);
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
	public class IncludeInGenericFileSignaturesAttribute : Attribute
	{
		public IncludeInGenericFileSignaturesAttribute() : base() { }
		#region Helper methods (recursive search for "FilenamesToIncludeInGenericFileSignatures" and check for fields/properties with attribute [IncludeInGenericFileSignaturesAttribute] for retrieving them)

		/// <summary>
		/// Shared by every call of the static helper below, so reflection lookups are done once per
		/// type.
		/// </summary>
		[NonSerialized]
		protected static DentalConfig.TypeExtensions.ReflectionCache _ReflectionCache = new DentalConfig.TypeExtensions.ReflectionCache();

		/// <summary>
		/// Filled lazily per runtime type. Two threads may both build a list for the same type; the
		/// last write wins, and both lists hold the same members.
		/// </summary>
		private static System.Collections.Concurrent.ConcurrentDictionary<Type, List<MemberInfo>> _MembersCache = new System.Collections.Concurrent.ConcurrentDictionary<Type, List<MemberInfo>>();
		/// <summary>
		/// Returns a distinct, invariant-culture-sorted list, or an empty list for a null entry.
		/// Recursive calls pass false, so sibling entry types are only expanded at the top level.
		/// </summary>
		public static List<string> FilenamesToIncludeInGenericFileSignaturesRecursive(IEvaluateClassMembersByGenericInfoSignature entry, bool checkOtherGenericLibraryEntryTypes = true)
		{
			List<string> output = new List<string>();

			if (entry == null)
			{
				return output;
			}

			Type type = entry.GetType();

			if (!_MembersCache.ContainsKey(type))
			{
				List<MemberInfo> membs = new List<MemberInfo>();
				// Only public instance fields and properties that carry
				// IncludeInGenericFileSignaturesAttribute, including inherited attributes, are
				// considered.
				membs.AddRange(_ReflectionCache.GetFields(type, BindingFlags.Instance | BindingFlags.Public).Where(f => f.IsDefined(typeof(IncludeInGenericFileSignaturesAttribute), true)));
				membs.AddRange(_ReflectionCache.GetProperties(type, BindingFlags.Instance | BindingFlags.Public).Where(p => p.IsDefined(typeof(IncludeInGenericFileSignaturesAttribute), true)));
				_MembersCache[type] = membs;
			}

			foreach (MemberInfo memb in _MembersCache[type])
			{
				object value = null;

				if (memb is FieldInfo)
				{
					FieldInfo f = memb as FieldInfo;
					if (f != null)
					{
						value = f.GetValue(entry);
					}
				}
				else if (memb is PropertyInfo)
				{
					PropertyInfo p = memb as PropertyInfo;
					if (p != null)
					{
						value = p.GetValue(entry, null);
					}

				}

				// A string is collected only if its member also carries
				// IncludeInGenericSignatureAttribute, and empty strings are dropped. Other strings
				// fall through and are ignored, because string matches neither of the two branches
				// below.
				if (value is string && memb.IsDefined(typeof(IncludeInGenericSignatureAttribute), true))
				{
					string s = value as string;
					if (!string.IsNullOrEmpty(s))
					{
						output.Add(s);
					}
				}
				else if (value != null && typeof(IEvaluateClassMembersByGenericInfoSignature).IsAssignableFrom(value.GetType()))
				{
					output.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(value as IEvaluateClassMembersByGenericInfoSignature, false));
				}
				else if (value != null && typeof(System.Collections.IList).IsAssignableFrom(value.GetType()))
				{
					var inner_list = value as System.Collections.IList;
					foreach (var item in inner_list)
					{
						output.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(item as IEvaluateClassMembersByGenericInfoSignature, false));
					}
				}
			}

			// For GenericLibraryEntry<T> where T implements ILibraryEntryWithSignature, the file
			// this entry was loaded from is parsed again as each other type in
			// GenericLibraryEntryTypes. With types A, B and C and T being A, entries for B and C
			// are built and their file names are merged into the output.
			if (checkOtherGenericLibraryEntryTypes //Type from base class is sucessfully loaded, so other GenericLibraryEntryTypes are also going to be loaded
				&& type.IsGenericType && type.GetGenericTypeDefinition() == typeof(GenericLibraryEntry<>))
			{
				Type genericType = type.GetGenericArguments().First();

				if (typeof(ILibraryEntryWithSignature).IsAssignableFrom(genericType))
				{
					ILibraryEntryWithSignature obj = _ReflectionCache.GetProperty(type, nameof(GenericLibraryEntry<ILibraryEntry>.TargetDataStructure), BindingFlags.Instance | BindingFlags.Public).GetValue(entry) as ILibraryEntryWithSignature;

					// The current type is excluded so the entry is not reloaded as itself.
					foreach (Type t in obj.GenericLibraryEntryTypes.Where(t => t != genericType))
					{
						object genericRoot = _ReflectionCache.GetProperty(type, nameof(GenericLibraryEntry<ILibraryEntry>.Root), BindingFlags.Instance | BindingFlags.Public).GetValue(entry);
						string relativePathInContentFolder = _ReflectionCache.GetProperty(type, nameof(GenericLibraryEntry<ILibraryEntry>.LibraryTypeString), BindingFlags.Instance | BindingFlags.Public).GetValue(genericRoot) as string;

						LibraryFileLoadedFromDisk file = _ReflectionCache.GetProperty(type, nameof(GenericLibraryEntry<ILibraryEntry>.LoadedFromFileInfo), BindingFlags.Instance | BindingFlags.Public).GetValue(entry) as LibraryFileLoadedFromDisk;

						Type genericTypeType = typeof(GenericLibraryEntry<>).MakeGenericType(t);
						// The new entry is constructed with the library type string read from
						// Root, then filled from the already loaded file by LoadFromMemory, with
						// no second disk read.
						object subGenericLibraryEntry = Activator.CreateInstance(genericTypeType, relativePathInContentFolder);
						bool success = (bool)_ReflectionCache.GetMethod(genericTypeType, nameof(GenericLibraryEntry<ILibraryEntry>.LoadFromMemory), BindingFlags.Instance | BindingFlags.Public).Invoke(subGenericLibraryEntry, new object[] { file });
						// A sibling type that fails to load contributes no file names.
						if (success)
						{
							output.AddRange(FilenamesToIncludeInGenericFileSignaturesRecursive(subGenericLibraryEntry as IEvaluateClassMembersByGenericInfoSignature, false));
						}
					}
				}
			}


			// Duplicates from different members or sibling types are removed, and sorting makes
			// the result independent of member order and the current culture; for example, b, a, b
			// becomes a, b.
			return output.Distinct().OrderBy(o => o, System.StringComparer.InvariantCulture).ToList();

		}
		#endregion
	}

    /// <summary>
    /// Holds a file's path, the name of its parent folder, its hash and optionally its bytes;
    /// constructors never throw.
    /// </summary>
    [System.Serializable]
    public class LibraryFileLoadedFromDisk : DentalConfig.TypeExtensions.ICloneableDeep
    {
        public string Filename { get; private set; }
        public string LibrarySubFolderName { get; private set; }
        public string Hash { get; private set; }

        public byte[] Content { get; private set; }

        /// <summary>
        /// True when a constructor caught an exception or had no content to hash, because both
        /// leave Hash null.
        /// </summary>
        public bool FailedToLoad { get { return string.IsNullOrEmpty(this.Filename) || string.IsNullOrEmpty(this.Hash); } }

        /// <summary>
        /// With storeContent, the whole file is read into memory and hashed from that buffer.
        /// Otherwise it is streamed with FileShare.ReadWrite, so files open in other processes can
        /// still be read. Any exception, such as a missing file or denied access, is swallowed and
        /// leaves all properties null.
        /// </summary>
        public LibraryFileLoadedFromDisk(string fullFilename, bool storeContent)
        {
            this.Filename = null;
            this.LibrarySubFolderName = null;
            this.Hash = null;
            this.Content = null;

            try
            {

                Stream inputStream = null;
                byte[] streamData = null;

                if(storeContent)
                {
                    streamData = File.ReadAllBytes(fullFilename);
                    inputStream = new MemoryStream(streamData);
                }
                else
                {
                    inputStream = new FileStream(fullFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }

                String hash = null;
                   
                // Disposes whichever stream was created, closing the file handle once hashing
                // ends.
                using (inputStream)
                {
                    hash = ComputeBase64EncodedSHA512(inputStream);
				}

                // Properties are set only after hashing succeeded, so an I/O failure never leaves
                // Filename set.
                this.Filename = fullFilename;
                // Last directory segment: for a path Lib\Implants\x.xml this gives Implants.
                this.LibrarySubFolderName = Path.GetFileName(Path.GetDirectoryName(fullFilename));
                this.Hash = hash;


                if (storeContent)
                {
                    this.Content = streamData;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Null content leaves Hash null, so FailedToLoad is true even though Filename is set.
        /// Stored content is a clone, so later changes to the caller's array do not alter it.
        /// </summary>
        public LibraryFileLoadedFromDisk(string fullFilename, byte[] content, bool copyAndStoreContent)
        {
            this.Filename = null;
            this.LibrarySubFolderName = null;
            this.Hash = null;
            this.Content = null;

            try
            {
                string hash = null;

                if(content != null)
                {
                    using (Stream inputStream = new MemoryStream(content))
                    {
                        hash = ComputeBase64EncodedSHA512(inputStream);
                    }
                }

                this.Filename = fullFilename;
                this.LibrarySubFolderName = Path.GetFileName(Path.GetDirectoryName(fullFilename));
                this.Hash = hash;

                if (copyAndStoreContent && content != null)
                {
                    this.Content = content.Clone() as byte[];
                }
            }
            catch (Exception)
            {
            }
        }


		/// <summary>
		/// Hashes from the stream's current position to its end; the 64-byte digest becomes an
		/// 88-character Base64 string.
		/// </summary>
		public static string ComputeBase64EncodedSHA512(System.IO.Stream stream)
		{
			using (SHA512 sha512 = SHA512.Create())
			{
				byte[] hash = sha512.ComputeHash(stream);

				return Convert.ToBase64String(hash);
			}
		}

        /// <summary>
        /// Used only by CloneDeep, which sets the private setters directly.
        /// </summary>
        private LibraryFileLoadedFromDisk() { }

        /// <summary>
        /// The content array is cloned so a copy never shares its buffer with the original.
        /// </summary>
        public object CloneDeep(DentalConfig.TypeExtensions.ReflectionCache rcache = null)
        {
            return new LibraryFileLoadedFromDisk()
            {
                Filename = this.Filename,
                LibrarySubFolderName = this.LibrarySubFolderName,
                Hash = this.Hash,
                Content = this.Content != null ? this.Content.Clone() as byte[] : null

            };
        }

        /// <summary>
        /// File names and folders are ignored; only hashes are compared, and both sides must have
        /// loaded.
        /// </summary>
        public bool Matches(LibraryFileLoadedFromDisk other)
        {
            if (this.FailedToLoad || other == null || other.FailedToLoad)
            {
                return false;
            }

            return this.Hash == other.Hash;
        }

        public bool Matches(string fullFileName)
        {
			//Loaded file invalid --> return
			if (this.FailedToLoad || string.IsNullOrEmpty(this.Hash) || string.IsNullOrEmpty(fullFileName) || !File.Exists(fullFileName))
            {
                return false;
            }

			// Rehashes the file from disk on every call, without keeping its content.
			LibraryFileLoadedFromDisk loadedFile = new LibraryFileLoadedFromDisk(fullFileName, false);
			if (loadedFile.FailedToLoad)
            {
                return false;
            }

            return loadedFile.Hash ==  this.Hash;
        }

        
    }

	
	/// <summary>
	/// Detects library folders that share the same last path segment, in the order they are
	/// checked.
	/// </summary>
	public class LibraryDuplicatesChecker
	{
        public delegate void DuplicatesErrorHandler(LibraryDuplicatesChecker dupChecker);

        /// <summary>
        /// Folder name mapped to the full path most recently accepted under that name.
        /// </summary>
        private Dictionary<string, string> loadedFolderNamesWithFullPath;
        /// <summary>
        /// Rejected full path mapped to the earlier full path it collided with.
        /// </summary>
        private Dictionary<string, string> duplicates;

        public bool IgnoreIdenticalDuplicates
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the recorded duplicates.
        /// </summary>
        public Dictionary<string, string> Duplicates
        {
            get { return this.duplicates != null ? new Dictionary<string, string>(this.duplicates) : new Dictionary<string, string>(); }
        }

		public static DuplicatesErrorHandler ErrorHandlerInLibraryTesterMode
        {
            get;
            set;
        }


        /// <summary>
        /// Returns false and logs a duplicate when the folder name was already seen. For example,
        /// after X\Impl, a check of Y\Impl returns false, records Y\Impl against X\Impl, and leaves
        /// the map pointing to X\Impl. Folders named Placeholder are never reported; their entry is
        /// simply overwritten.
        /// </summary>
        public bool CheckAndStore(string fullPath)
        {

            bool okay = true;

            if (this.loadedFolderNamesWithFullPath == null)
            {
                this.loadedFolderNamesWithFullPath = new Dictionary<string,string>();
            }

            if (this.duplicates == null)
            {
                this.duplicates = new Dictionary<string, string>();
            }

            string path = Path.GetFileName(fullPath);

            string origFullPath;
            if (Path.GetFileName(path) != "Placeholder" && this.loadedFolderNamesWithFullPath.TryGetValue(path, out origFullPath))
            {
                //Only report errors if data is different
                if (this.IgnoreIdenticalDuplicates == false)
                {
                    okay = false;
                }
                else
                {
                    //Check if everything except the path is identical
					LibraryFolderInfo thisLibraryInfo = new LibraryFolderInfo(fullPath);
					LibraryFolderInfo origLibraryInfo = new LibraryFolderInfo(origFullPath);

                    if(!thisLibraryInfo.Matches(origLibraryInfo))
                    {
                        okay = false;
                    }
                }

                if (!okay)
                {
                    // Keys are full paths, so rejecting the same full path a second time makes Add
                    // throw.
                    this.duplicates.Add(fullPath, origFullPath);

                    return false;
                }
                
            }


            // Reached for a new name, for Placeholder, or for an accepted identical copy.
            this.loadedFolderNamesWithFullPath[path] = fullPath;
            return okay;

            
        }

        /// <summary>
        /// Forgets the names whose stored full path is listed, so those names can be loaded again;
        /// the duplicates log is kept. ToList copies the matches first, because removing entries
        /// while enumerating the dictionary would throw.
        /// </summary>
        public void Remove(IEnumerable<string> fullPaths)
        {
            if (this.loadedFolderNamesWithFullPath == null)
            {
                return;
            }

            this.loadedFolderNamesWithFullPath.Where(kvp => fullPaths.Contains(kvp.Value)).ToList().ForEach(kvp =>
            {
                this.loadedFolderNamesWithFullPath.Remove(kvp.Key);
            });
        }

        public void ShowDuplicatesErrorIfExisting()
        {
            if (this.duplicates != null && this.duplicates.Count > 0)
            {
                // Lists each rejected full path on its own line below the translated description.
                // Aggregate needs at least one key, which the Count check above guarantees.
                SolverenMessageBox.Show(ConfigBase.Translation["ImplantLibrary.Duplicate.Description"] + "\n\n" + this.duplicates.Keys.Aggregate(((string s1, string s2) => s1 + "\n" + s2)),
                    ConfigBase.Translation["ImplantLibrary.Duplicate.Title"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
	}


	/// <summary>
	/// Marks members, with a signature version, condition flags and an evaluation mode; several
	/// instances may be applied to one target.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
	public class IncludeInGenericSignatureAttribute : Attribute
	{
		// This is a positional argument
		public uint SignatureVersion;

		[Flags()]
		public enum ConditionFlags
		{
			None = 0,
			IgnoreIfSpecifiedExistsAndReturnsFalse = 1,
			IgnoreIfIsStringNullOrEmpty = 2,
			IgnoreIfNullableTypeIsNull = 4,
			IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck = 8,
			/// <summary>
			/// Combines the three ignore conditions, but not flag 8.
			/// </summary>
			Default = IgnoreIfSpecifiedExistsAndReturnsFalse | IgnoreIfIsStringNullOrEmpty | IgnoreIfNullableTypeIsNull,
			/// <summary>
			/// Sets every bit, including bits that no named flag uses.
			/// </summary>
			All = ~None
		}

		public ConditionFlags Flags;

		public enum EvaluationMode
		{
			Default = 0
		}

		public EvaluationMode Mode;

		public IncludeInGenericSignatureAttribute(uint signatureVersion, ConditionFlags conditions = ConditionFlags.Default, EvaluationMode evaluationMode = EvaluationMode.Default) : base()
		{
			this.SignatureVersion = signatureVersion;
			this.Flags = conditions;
			this.Mode = evaluationMode;
		}
    }
}
