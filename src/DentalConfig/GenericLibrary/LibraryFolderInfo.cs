using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// The content of one library folder: each file's path relative to the folder with the SHA-512
    /// hash of its content. Two folders match when they hold the same files with the same content,
    /// wherever they are.
    /// </summary>
    public class LibraryFolderInfo
    {
        /// <summary>
        /// Relative file path (with '/' as separator) to the Base64 SHA-512 hash of the file. Empty
        /// when the folder does not exist.
        /// </summary>
        public IReadOnlyDictionary<string, string> FileHashes { get; }

        public LibraryFolderInfo(string fullPath)
        {
            var hashes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(fullPath) && Directory.Exists(fullPath))
            {
                foreach (string file in Directory.EnumerateFiles(fullPath, "*", SearchOption.AllDirectories))
                {
                    string relative = Path.GetRelativePath(fullPath, file).Replace('\\', '/');
                    hashes[relative] = new LibraryFileLoadedFromDisk(file, false).Hash;
                }
            }
            FileHashes = hashes;
        }

        public bool Matches(LibraryFolderInfo other)
        {
            if (other == null || other.FileHashes.Count != FileHashes.Count)
            {
                return false;
            }

            // A file that could not be read has a null hash and never matches.
            return FileHashes.All(kvp => kvp.Value != null
                && other.FileHashes.TryGetValue(kvp.Key, out string otherHash)
                && otherHash == kvp.Value);
        }
    }
}
