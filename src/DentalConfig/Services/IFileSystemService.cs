/*
 * File and directory existence checks, listing, creation and deletion behind one interface.
 */
using System.Collections.Generic;

namespace DentalConfig.Services
{
    public interface IFileSystemService
    {
        //
        // Files
        //

        bool FileExists(string path);
        /// <summary>
        /// Listing defaults to the every-name pattern and descends into subdirectories unless
        /// recursive is false.
        /// </summary>
        IEnumerable<string> GetFiles(string path, string searchPattern = "*.*", bool recursive = true);
        void CreateFile(string path);
        void DeleteFile(string path);


        //
        // Directories
        //

        bool DirectoryExists(string path);
        IEnumerable<string> GetDirectories(string path, string searchPattern = "*.*", bool recursive = true);
        void CreateDirectory(string path);
        /// <summary>
        /// Deletes recursively unless told otherwise.
        /// </summary>
        void DeleteDirectory(string path, bool recursive = true);
    }
}
