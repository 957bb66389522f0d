using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalConfig.Services.FileSystem.Model;
using DentalConfig.Services.FileSystem.Observer;
using EnumerableExtensions;

namespace DentalConfig.Services.FileSystem;

/// <summary>
/// Provides convenient file system actions, as well as observing file system changes.
/// </summary>
/// <seealso cref="DentalConfig.Services.FileSystem.IFileSystemService" />
public class FileSystemService : IFileSystemService
{
    /// <summary>
    /// Cached once and read only by GetFileNameOnlyContainsValidChars. AssertFileNamePath fetches
    /// its own copy on each call.
    /// </summary>
    private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

    /// <summary>
    /// Creates the specified directory info.
    /// </summary>
    /// <param name="directoryInfo">The directory information.</param>
    /// <exception cref="System.ArgumentNullException">directoryInfo - null</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">Could not create directory.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Create(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel)" />
    public void Create(IDirectoryInfoModel directoryInfo)
    {
        EnsureParameterIsNotNull(directoryInfo, nameof(directoryInfo));
        // CreateDirectory also creates every missing parent and succeeds when the directory
        // already exists. Any failure comes out as FileSystemServiceException.
        Execute(() => Directory.CreateDirectory(directoryInfo.Path));
    }

    /// <summary>
    /// Creates a specified file.
    /// </summary>
    /// <param name="fileInfo">The file information.</param>
    /// <param name="overrideIfExists">if set to <c>true</c> the file will be overwritten if it exists already.</param>
    /// <param name="createMissingDirectories">if set to <c>true</c> the respective directory is created if missing.</param>
    /// <exception cref="System.ArgumentNullException">directoryInfo - null</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">Could not create file.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Create(DentalConfig.Services.FileSystem.Model.IFileInfoModel, System.Boolean, System.Boolean)" />
    public void Create(IFileInfoModel fileInfo, bool overrideIfExists = false, bool createMissingDirectories = true)
    {
        EnsureParameterIsNotNull(fileInfo, nameof(fileInfo));

        // Exists(IFileInfoModel) checks files only. An existing file without overrideIfExists
        // returns silently and keeps its content. A directory at the same path lets the call
        // continue and fail in File.Create.
        if (Exists(fileInfo) && !overrideIfExists)
        {
            return;
        }

        if (createMissingDirectories)
        {
            // GetParentDirectory returns null for a bare name such as "a.stl", and the helper
            // ignores null, so the file is then created relative to the current directory.
            CreateMissingDirectoriesForFile(GetParentDirectory(fileInfo));
        }

        // File.Create truncates an existing file to zero length. The stream is disposed at once so
        // no handle stays open.
        Execute(() => { using FileStream _ = File.Create(fileInfo.Path); });
    }

    /// <summary>
    /// Creates an files system observer.
    /// </summary>
    /// <param name="directoryToObserve">The directory to observe.</param>
    /// <param name="setup">The setup to apply to the observer.</param>
    /// <returns>
    /// A <see cref="IFileSystemObserver" /> instance.
    /// </returns>
    /// <remarks>This observer is per default deactivated. To enabled observing call the <see cref="DentalConfig.Services.FileSystem.Observer.IFileSystemObserver.Activate" />-member.</remarks>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// The path '{directory.Path}' is rooted. Expected was an relative path.
    /// or
    /// directory - null.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.CreateObserver" />
    public IFileSystemObserver CreateObserver(IDirectoryInfoModel directoryToObserve,
        FileSystemObserverSettings? setup = null) => new FileSystemObserver(directoryToObserve,
        setup ?? new FileSystemObserverSettings(), this);

    /// <summary>
    /// Deletes the specified file.
    /// </summary>
    /// <param name="fileInfo">The file information.</param>
    /// <exception cref="System.ArgumentNullException">directoryInfo - null</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">Could not delete file.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Delete(DentalConfig.Services.FileSystem.Model.IFileInfoModel)" />
    public void Delete(IFileInfoModel fileInfo)
    {
        EnsureParameterIsNotNull(fileInfo, nameof(fileInfo));

        // A missing file is a no-op rather than an error.
        if (Exists(fileInfo))
        {
            Execute(() => File.Delete(fileInfo.Path));
        }
    }

    /// <summary>
    /// Deletes the specified directory.
    /// </summary>
    /// <param name="directoryInfo">The directory information.</param>
    /// <param name="recursive">if set to <c>true</c> also files and sub directories will be deleted.</param>
    /// <exception cref="System.ArgumentNullException">directoryInfo - null</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">Could not delete directory.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Delete(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, System.Boolean)" />
    public void Delete(IDirectoryInfoModel directoryInfo, bool recursive = false)
    {
        EnsureParameterIsNotNull(directoryInfo, nameof(directoryInfo));

        // A missing directory is skipped. A non-empty one with recursive false makes
        // Directory.Delete throw, and Execute wraps that.
        if (Exists(directoryInfo))
        {
            Execute(() => Directory.Delete(directoryInfo.Path, recursive));
        }
    }

    /// <summary>
    /// Checks if the specified file or directory exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <exception cref="System.ArgumentNullException">path - null</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Exists(DentalConfig.Services.FileSystem.Model.IPathInfoModel)" />
    public bool Exists(IPathInfoModel path)
    {
        EnsureParameterIsNotNull(path, nameof(path));

        // True when either a file or a directory has this path, whatever the model's type.
        return File.Exists(path.Path) || Directory.Exists(path.Path);
    }

    /// <summary>
    /// Checks if the specified file exists.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <exception cref="System.ArgumentNullException">file - null</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Exists(DentalConfig.Services.FileSystem.Model.IFileInfoModel)" />
    public bool Exists(IFileInfoModel file)
    {
        EnsureParameterIsNotNull(file, nameof(file));

        return File.Exists(file.Path);
    }

    /// <summary>
    /// Checks if the specified directory exists.
    /// </summary>
    /// <param name="directory">The directory.</param>
    /// <exception cref="System.ArgumentNullException">directory - null</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Exists(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel)" />
    public bool Exists(IDirectoryInfoModel directory)
    {
        EnsureParameterIsNotNull(directory, nameof(directory));

        return Directory.Exists(directory.Path);
    }

    /// <summary>
    /// Checks if the specified file or directory exists.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <exception cref="System.ArgumentNullException">path - null</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Exists(System.String)" />
    public bool Exists(string path)
    {
        // Only null throws. An empty or blank string reaches File.Exists and Directory.Exists and
        // yields false.
        EnsureParameterIsNotNull(path, nameof(path));

        return File.Exists(path) || Directory.Exists(path);
    }

    /// <summary>
    /// Gets sub directories in the specified directory.
    /// </summary>
    /// <param name="directoryInfo">The directory to search in.</param>
    /// <param name="searchPattern">The (file) search pattern to use.</param>
    /// <param name="recursive">if set to <c>true</c> the search will go through the specified directory recursively.</param>
    /// <exception cref="System.ArgumentException">
    /// searchPattern contains one or more invalid characters defined by InvalidPathChars.<para />-or-<para />searchPattern
    /// does not contain a valid pattern.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">searchPattern is null.</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// searchPattern contains a pattern that is not valid.-or-<paramref name="path" /> is a file.-or-<paramref name="path" />
    /// does not exist.
    /// </exception>
    /// <remarks>This is a collecting operation. Depending on the number of directories contained, this operation may take awhile to return.</remarks>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.GetDirectories(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, System.String, System.Boolean)" />
    public IEnumerable<IDirectoryInfoModel> GetDirectories(IDirectoryInfoModel directoryInfo, string searchPattern = "*.*",
        bool recursive = false)
    {
        EnsureParameterIsNotNull(directoryInfo, nameof(directoryInfo));
        EnsureParameterIsNotNull(searchPattern, nameof(searchPattern));

        // GetDirectories enumerates eagerly inside Execute, so a missing directory or bad pattern
        // is wrapped here. The returned sequence is lazy only in building the models.
        return Execute(() => Directory.GetDirectories(directoryInfo.Path,
                searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Select(ToDirectory));
    }

    /// <summary>
    /// Gets files in the specified directory.
    /// </summary>
    /// <param name="directoryInfo">The directory to search in.</param>
    /// <param name="searchPattern">The (file) search pattern to use.</param>
    /// <param name="recursive">if set to <c>true</c> the search will go through the specified directory recursively.</param>
    /// <exception cref="System.ArgumentException">
    /// searchPattern contains one or more invalid characters defined by InvalidPathChars.<para />-or-<para />searchPattern
    /// does not contain a valid pattern.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">searchPattern is null.</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// searchPattern contains a pattern that is not valid.-or-<paramref name="path" /> is a file.-or-<paramref name="path" />
    /// does not exist.
    /// </exception>
    /// <remarks>This is a collecting operation. Depending on the number of files contained, this operation may take awhile to return.</remarks>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.GetFiles(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, System.String, System.Boolean)" />
    public IEnumerable<IFileInfoModel> GetFiles(IDirectoryInfoModel directoryInfo, string searchPattern = "*.*", bool recursive = false)
    {
        EnsureParameterIsNotNull(directoryInfo, nameof(directoryInfo));
        EnsureParameterIsNotNull(searchPattern, nameof(searchPattern));

        // Results are built with the private ToFile(string), so names returned by the OS skip the
        // file-name validation of the public ToFile.
        return Execute(() => Directory.GetFiles(directoryInfo.Path,
                searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Select(ToFile));
    }

    /// <summary>
    /// Gets the parent directory.
    /// </summary>
    /// <param name="child">The path to obtain the parent for.</param>
    /// <returns>
    /// The direct parent directory. Or <c>null</c> if the top directory is reached or no parent can be created for
    /// the given instance.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">child - null</exception>
    /// <remarks>If no parent is available, e.g. in case <paramref name="child" /> represents the top drive, <c>null</c> is returned.</remarks>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.GetParentDirectory(DentalConfig.Services.FileSystem.Model.IPathInfoModel)" />
    public IDirectoryInfoModel? GetParentDirectory(IPathInfoModel child)
    {
        EnsureParameterIsNotNull(child, nameof(child));

        // GetDirectoryName returns null for a root and an empty string for a name without a
        // folder, and both become null. Example: "scans\a.stl" gives "scans", while "a.stl" and
        // "C:\" give null.
        string? parent = Execute(() => Path.GetDirectoryName(child.Path));

        return string.IsNullOrWhiteSpace(parent) ? null : ToDirectory(parent);
    }

    /// <summary>
    /// Gets the root directory, on which the specified path exists.
    /// </summary>
    /// <param name="child">The path to get the root from.</param>
    /// <returns>
    /// The root of the given <paramref name="child" />. If no root can be built, <c>null</c> is returned.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">child - null</exception>
    /// <remarks>If no root is available, <c>null</c> is returned.</remarks>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.GetRootDirectory(DentalConfig.Services.FileSystem.Model.IPathInfoModel)" />
    public IDirectoryInfoModel? GetRootDirectory(IPathInfoModel child)
    {
        EnsureParameterIsNotNull(child, nameof(child));
        // Not wrapped in Execute. A relative path has no root: "C:\scans\a.stl" gives "C:\", and
        // "scans\a.stl" gives null.
        string? root = Path.GetPathRoot(child.Path);
        return string.IsNullOrWhiteSpace(root) ? null : ToDirectory(root);
    }

    /// <summary>
    /// Determines whether the specified path is rooted.
    /// </summary>
    /// <param name="path">The path to check.</param>
    /// <returns>
    /// <c>true</c> if the base directory contains <paramref name="path" />; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">path - null</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.IsPathRooted(DentalConfig.Services.FileSystem.Model.IPathInfoModel)" />
    public bool IsPathRooted(IPathInfoModel path)
    {
        EnsureParameterIsNotNull(path, nameof(path));

        return Path.IsPathRooted(path.Path);
    }

    /// <summary>
    /// Joins the given paths.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <returns>
    /// A new <see cref="IPathInfoModel" />-instance.
    /// </returns>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// All path segments, except the first must not
    /// be rooted.
    /// </exception>
    /// <exception cref="System.ArgumentNullException">path - null.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.JoinPaths(DentalConfig.Services.FileSystem.Model.IPathInfoModel[])" />
    public IPathInfoModel JoinPaths(params IPathInfoModel[] paths) =>
        ToPathInfo(JoinPaths(paths.Select(p => p.Path).ToArray()));

    /// <summary>
    /// Copies the specified file.
    /// </summary>
    /// <remarks>Currently, this method does not support directories.</remarks>
    /// <param name="from">The source.</param>
    /// <param name="to">The target.</param>
    /// <param name="overwrite">
    /// if set to <c>true</c> the target will be overwritten in case it exists. Otherwise an exception
    /// is thrown.
    /// </param>
    /// <exception cref="System.ArgumentNullException">Not to get copied.</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">Could not copy file.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Copy(DentalConfig.Services.FileSystem.Model.IFileInfoModel, DentalConfig.Services.FileSystem.Model.IFileInfoModel, System.Boolean)" />
    public IFileInfoModel Copy(IFileInfoModel from, IFileInfoModel to, bool overwrite = false)
    {
        EnsureParameterIsNotNull(from, nameof(from));
        EnsureParameterIsNotNull(to, nameof(to));

        // The target's parent is not created here, unlike the directory overload. An existing
        // target with overwrite false throws, wrapped.
        Execute(() => File.Copy(from.Path, to.Path, overwrite));
        return ToFile(to.Path);
    }

    /// <summary>
    /// Copies the specified file to the given directory, with the same filename as presented in the source (<paramref name="from" />).
    /// </summary>
    /// <remarks>Currently, this method does not support directories.</remarks>
    /// <param name="from">The source to copy.</param>
    /// <param name="to">The directory to copy the source in.</param>
    /// <param name="overwrite">
    /// if set to <c>true</c> the target will be overwritten in case it exists. Otherwise an exception
    /// is thrown.
    /// </param>
    /// <param name="createMissingDirectories">if set to <c>true</c> the respective directory is created if missing.</param>
    /// <returns>
    /// A new instance of <see cref="IFileInfoModel" />, which points to the new location of <paramref name="from" />.&gt;
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// from - null.-or-<para />
    /// to - null.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Copy(DentalConfig.Services.FileSystem.Model.IFileInfoModel, DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, System.Boolean, System.Boolean)" />
    public IFileInfoModel Copy(IFileInfoModel from, IDirectoryInfoModel to, bool overwrite = false,
        bool createMissingDirectories = true)
    {
        EnsureParameterIsNotNull(from, nameof(from));
        EnsureParameterIsNotNull(to, nameof(to));
        // Joining first means an empty or invalid source name fails before any directory is
        // created. A source path ending in a separator has an empty name and throws
        // ArgumentNullException.
        var newPath = JoinPaths(to.Path, from.FileName);
        if (createMissingDirectories)
        {
            // Runs outside Execute, so failures while creating the directory surface as the raw IO
            // exceptions.
            CreateMissingDirectoriesForFile(to);
        }

        Execute(() => File.Copy(from.Path, newPath, overwrite));
        return ToFile(newPath);
    }

    /// <summary>
    /// Move the specified source file (<paramref name="from" />) to the given location (<paramref name="to" />).
    /// </summary>
    /// <param name="from">The file to move.</param>
    /// <param name="to">The location to move the file to.</param>
    /// <returns>
    /// A new instance of <see cref="IFileInfoModel" />, which points to the new location of <paramref name="from" />.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// from - null.-or-<para />
    /// to - null.
    /// </exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// from - could not be moved.-or-<para />
    /// Source and destination path must have identical roots. Move will not work across volumes.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Move(DentalConfig.Services.FileSystem.Model.IFileInfoModel, DentalConfig.Services.FileSystem.Model.IFileInfoModel)" />
    public IFileInfoModel Move(IFileInfoModel from, IFileInfoModel to)
    {
        EnsureParameterIsNotNull(from, nameof(from));
        EnsureParameterIsNotNull(to, nameof(to));

        // The two-argument File.Move never overwrites, so an existing target throws, wrapped.
        Execute(() => File.Move(from.Path, to.Path));
        return ToFile(to.Path);
    }

    /// <summary>
    /// Move the specified source file (<paramref name="from" />) to the given directory (<paramref name="to" />).
    /// This operation preservers the filename.
    /// </summary>
    /// <param name="from">The datamodel to move.</param>
    /// <param name="to">The target directory.</param>
    /// <param name="createMissingDirectories">if set to <c>true</c> the respective directory is created if missing.</param>
    /// <returns>
    /// A new instance of <see cref="IFileInfoModel" />, which points to the new location of <paramref name="from" />.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// from - null.-or-<para />
    /// to - null.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Move(DentalConfig.Services.FileSystem.Model.IFileInfoModel, DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, System.Boolean)" />
    public IFileInfoModel Move(IFileInfoModel from, IDirectoryInfoModel to, bool createMissingDirectories = true)
    {
        EnsureParameterIsNotNull(from, nameof(from));
        EnsureParameterIsNotNull(to, nameof(to));
        var newPath = JoinPaths(to.Path, from.FileName);
        if (createMissingDirectories)
        {
            CreateMissingDirectoriesForFile(to);
        }

        Execute(() => File.Move(from.Path, newPath));
        return ToFile(newPath);
    }

    /// <summary>
    /// Moves the specified source directory (<paramref name="from" />) to the given location (<paramref name="to" />).
    /// </summary>
    /// <param name="from">The directory to move.</param>
    /// <param name="to">The location to move <paramref name="to" /> to.</param>
    /// <returns>
    /// A new instance of <see cref="IDirectoryInfoModel" />, which points to the new location of <paramref name="from" />.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">
    /// from - null.-or-<para />
    /// to - null.
    /// </exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// from - could not be moved.-or-<para />
    /// Source and destination path must have identical roots. Move will not work across volumes.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.Move(DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel, DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel)" />
    public IDirectoryInfoModel Move(IDirectoryInfoModel from, IDirectoryInfoModel to)
    {
        EnsureParameterIsNotNull(from, nameof(from));
        EnsureParameterIsNotNull(to, nameof(to));

        // Directory.Move requires that the target does not exist yet and works only within one
        // volume.
        Execute(() => Directory.Move(from.Path, to.Path));
        return ToDirectory(to.Path);
    }

    /// <summary>
    /// Creates a new <see cref="IDirectoryInfoModel" />-instance for the specified path.
    /// </summary>
    /// <param name="paths">The path to create the instance from.</param>
    /// <returns>
    /// A new <see cref="IDirectoryInfoModel" />-instance.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">path - null.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.ToDirectory(System.String[])" />
    public IDirectoryInfoModel ToDirectory(params string[] paths) => ToDirectory(JoinPaths(paths));

    /// <summary>
    /// Creates a new <see cref="IFileInfoModel" />-instance for the specified path.
    /// </summary>
    /// <param name="paths">The path to create the instance from.</param>
    /// <returns>
    /// A new <see cref="IFileInfoModel" />-instance.
    /// </returns>
    /// <exception cref="System.ArgumentNullException">path - null.</exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// The filename '{name}' contains invalid characters: {new string(invalidChars.ToArray())}.
    /// </exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.ToFile(System.String[])" />
    public IFileInfoModel ToFile(params string[] paths)
    {
        // JoinPaths checks only the path character set. The stricter file-name set is then applied
        // to the last segment, so a name accepted as a directory may be rejected here.
        string path = JoinPaths(paths);
        AssertFileNamePath(path);
        // Resolves to the private string overload, which skips validation and so does not recurse.
        return ToFile(path);
    }

    /// <summary>
    /// Creates a new <see cref="IPathInfoModel" />-instance for the specified path.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <returns>A new <see cref="IPathInfoModel" />-instance.</returns>
    /// <exception cref="System.ArgumentNullException">path - null.</exception>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.ToPathInfo(System.String[])" />
    public IPathInfoModel ToPathInfo(params string[] paths)
    {
        string path = JoinPaths(paths);
        // A path that does not exist cannot be classified and becomes a plain PathInfoModel. The
        // existence check and File.GetAttributes run outside Execute, so a path removed in between
        // throws the raw IO exception.
        if (!Exists(path))
        {
            return new PathInfoModel(path);
        }

        // having an actual path here, lets check the path parameter
        FileAttributes attributes = File.GetAttributes(path);
        // Checked before the file flags, since a directory can also carry the Archive flag.
        if (attributes.HasFlag(FileAttributes.Directory))
        {
            return ToDirectory(path);
        }

        // Normal is only reported when no other flag is set. A file carrying, say, ReadOnly or
        // Hidden without Archive therefore falls through to a plain PathInfoModel.
        if (attributes.HasFlag(FileAttributes.Normal) || attributes.HasFlag(FileAttributes.Archive))
        {
            return ToFile(path);
        }

        // we return a basic instance, if we cant identify the type or currently inspect nothing more than this.

        return new PathInfoModel(path);
    }

    /// <summary>
    /// Joins the given paths.
    /// </summary>
    /// <param name="paths">The paths.</param>
    /// <returns>A new combined path.</returns>
    /// <exception cref="System.ArgumentNullException">
    /// path - null.-or-<para />
    /// Invalid path: {path}.
    /// </exception>
    /// <exception cref="DentalConfig.Services.FileSystem.FileSystemServiceException">
    /// The path '{path}' contains invalid characters:
    /// {new string(invalidChars.ToArray())}.-or-<para />
    /// All path segments, except the first must not
    /// be rooted.
    /// </exception>
    /// <remarks>
    /// Note, that the validation is not 100% accurate. The exception message might differ for sub paths of
    /// <paramref name="paths" />.
    /// </remarks>
    /// <inheritdoc cref="DentalConfig.Services.FileSystem.IFileSystemService.JoinPaths(System.String[])" />
    public string JoinPaths(params string[] paths)
    {
        // A null array throws here, and each null or blank segment throws ArgumentNullException in
        // AssertPath. An empty array passes both checks and joins to an empty string.
        string[] pathSegments = paths ?? throw new ArgumentNullException(nameof(paths));
        pathSegments.ForEach(AssertPath);
        // Path.Join would keep a rooted later segment as plain text instead of starting over, so
        // it is rejected outright: JoinPaths("scans", "C:\x") throws.
        if (pathSegments.Skip(1).Any(Path.IsPathRooted))
        {
            throw new FileSystemServiceException("All path segments, except the first must not be rooted.");
        }

        // A separator is inserted only where neither side has one, and nothing is normalized:
        // ("scans", "case1", "a.stl") gives "scans\case1\a.stl" on Windows.
        return Path.Join(pathSegments);
    }

    private void AssertFileNamePath(string path)
    {
        var fileName = Path.GetFileName(path);
        var invalidChars = Path.GetInvalidFileNameChars();
        // A path ending in a separator has an empty file name and passes this check.
        var invalidChar = fileName.Where(character => invalidChars.Contains(character)).ToArray();
        if (!invalidChar.IsNullOrEmpty())
        {
            throw new FileSystemServiceException(
                $"The filename '{fileName}' contains invalid characters: {new string(invalidChar.ToArray())}");
        }
    }

    private static void AssertPath(string path)
    {
        // Whitespace-only segments are treated like null and are not wrapped in
        // FileSystemServiceException.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentNullException($"Invalid path: {path ?? "NULL"}");
        }

        var invalidChars = Path.GetInvalidPathChars();
        char[] invalidChar = path.Where(character => invalidChars.Contains(character)).ToArray();
        if (!invalidChar.IsNullOrEmpty())
        {
            throw new FileSystemServiceException(
                $"The path '{path}' contains invalid characters: {new string(invalidChar.ToArray())}");
        }
    }

    /// <summary>
    /// Takes the target directory itself. Null, as returned for a bare file name, is a no-op, and
    /// CreateDirectory adds all missing levels.
    /// </summary>
    private void CreateMissingDirectoriesForFile(IDirectoryInfoModel? fileDirectory)
    {
        if (fileDirectory != null && !Exists(fileDirectory))
        {
            Directory.CreateDirectory(fileDirectory.Path);
        }
    }

    /// <summary>
    /// Null arguments throw ArgumentNullException directly, never FileSystemServiceException,
    /// because this runs before Execute.
    /// </summary>
    private static void EnsureParameterIsNotNull(object? obj, string objName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(objName);
        }
    }

    /// <summary>
    /// Every exception, including ArgumentException from a bad search pattern, becomes
    /// FileSystemServiceException with the original as inner exception.
    /// </summary>
    private T Execute<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch (Exception exception)
        {
            throw new FileSystemServiceException(exception);
        }
    }

    private void Execute(Action action)
    {
        try
        {
            action();
        }
        catch (Exception exception)
        {
            throw new FileSystemServiceException(exception);
        }
    }

    /// <summary>
    /// No validation and no disk access; the model only stores the path.
    /// </summary>
    private IDirectoryInfoModel ToDirectory(string path) => new DirectoryInfoModel(path);

    private IFileInfoModel ToFile(string path) => new FileInfoModel(path);

    /// <summary>
    /// Gets the max length of a file name.
    /// </summary>
    /// <returns>Max name length for a file.</returns>
    public int GetFileNameMaxLength()
    {
        // Fixed value; the actual file system is not queried.
        return 255;
    }

    /// <summary>
    /// Evaluates that a name could be used as valid file name
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>True if the name could be used as valid file name, otherwise false</returns>
    public bool GetFileNameOnlyContainsValidChars(string name)
    {
        // Trim only guards against blank names, so "  a.stl " passes while "   " and "a/b" fail.
        // Length is not compared with GetFileNameMaxLength.
        return name != null && name.Trim().Length > 0 && !InvalidChars.Any(name.Contains);
    }
}
