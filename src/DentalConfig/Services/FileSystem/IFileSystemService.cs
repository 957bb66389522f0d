namespace DentalConfig.Services.FileSystem
{
    using System;
    using System.Collections.Generic;

    using Model;
    using Observer;

    /// <summary>
    /// Service contract for file system services.
    /// </summary>
    /// <remarks>
    /// <para>Comments on <see href="https://docs.microsoft.com/en-us/dotnet/api/system.io.file">Attribute observation duration</see>:</para>
    /// <para>After a single read from a file is performed, the attribute has been cached for 500 ms.</para>
    /// <para>This caching may cause the information obtained about a file to be obsolete.</para>
    /// <para>To force an update of the cached information, use the Refresh method.</para>
    /// </remarks>
    public interface IFileSystemService
    {
        void Create(IDirectoryInfoModel directoryInfo);

        /// <summary>
        /// overrideIfExists defaults to false and createMissingDirectories to true.
        /// </summary>
        void Create(IFileInfoModel fileInfo, bool overrideIfExists = false, bool createMissingDirectories = true);

        /// <summary>
        /// The returned observer is IDisposable; the caller owns it and must dispose it.
        /// </summary>
        IFileSystemObserver CreateObserver(IDirectoryInfoModel directoryToObserve, FileSystemObserverSettings setup = null);

        void Delete(IFileInfoModel fileInfo);

        void Delete(IDirectoryInfoModel directoryInfo, bool recursive = false);

        bool Exists(IPathInfoModel path);

        bool Exists(IFileInfoModel file);

        bool Exists(IDirectoryInfoModel directory);

        bool Exists(string path);

        /// <summary>
        /// Searches only the given directory unless recursive is true; the default pattern is
        /// "*.*".
        /// </summary>
        IEnumerable<IDirectoryInfoModel> GetDirectories(IDirectoryInfoModel directoryInfo, string searchPattern = "*.*", bool recursive = false);

        IEnumerable<IFileInfoModel> GetFiles(IDirectoryInfoModel directoryInfo, string searchPattern = "*.*", bool recursive = false);

        IDirectoryInfoModel GetParentDirectory(IPathInfoModel child);

        IDirectoryInfoModel GetRootDirectory(IPathInfoModel child);

        bool IsPathRooted(IPathInfoModel path);

        IPathInfoModel JoinPaths(params IPathInfoModel[] paths);

        string JoinPaths(params string[] paths);

        /// <summary>
        /// overwrite defaults to false, so an existing target is not replaced unless asked.
        /// </summary>
        IFileInfoModel Copy(IFileInfoModel @from, IFileInfoModel to, bool overwrite = false);

        IFileInfoModel Copy(IFileInfoModel @from, IDirectoryInfoModel to, bool overwrite = false, bool createMissingDirectories = true);

        /// <summary>
        /// Move has no overwrite option, unlike Copy.
        /// </summary>
        IFileInfoModel Move(IFileInfoModel @from, IFileInfoModel to);

        IFileInfoModel Move(IFileInfoModel @from, IDirectoryInfoModel to, bool createMissingDirectories = true);

        IDirectoryInfoModel Move(IDirectoryInfoModel @from, IDirectoryInfoModel to);

        IDirectoryInfoModel ToDirectory(params string[] paths);

        IFileInfoModel ToFile(params string[] paths);

        IPathInfoModel ToPathInfo(params string[] paths);

        /// <summary>
        /// Pair with GetFileNameOnlyContainsValidChars, which also checks name length.
        /// </summary>
        int GetFileNameMaxLength();

        /// <summary>
        /// https://stackoverflow.com/questions/3122803/how-to-detect-illegal-characters-in-a-name-to-be-used-in-a-file-save-dialog
        /// Tests if the provided string contains only valid filename characters and is not too long.
        /// </summary>
        /// <param name="name">the string to test for.
        /// </param>
        /// <returns>True if name contains only valid filename characters and is not too long</returns>
        bool GetFileNameOnlyContainsValidChars(string name);
    }
}
