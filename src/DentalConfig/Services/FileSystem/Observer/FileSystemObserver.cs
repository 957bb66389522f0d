using System;
using System.IO;
using DentalConfig.Services.FileSystem.Model;

namespace DentalConfig.Services.FileSystem.Observer;

/// <summary>
/// Observes file system events for a given directory.
/// </summary>
/// <seealso cref="DentalConfig.Services.FileSystem.Observer.IFileSystemObserver" />
/// <seealso cref="System.IDisposable" />
internal sealed class FileSystemObserver : IFileSystemObserver
{
    private readonly IFileSystemService _service;
    /// <summary>
    /// Created with the observer. EnableRaisingEvents starts false, so no events fire until
    /// Activate.
    /// </summary>
    internal readonly FileSystemWatcher Watcher = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemObserver"/> class.
    /// </summary>
    /// <param name="directoryModel">The directory model.</param>
    /// <param name="setup">The setup.</param>
    /// <param name="service">The file system service.</param>
    /// <exception cref="System.ArgumentException">The given <paramref name="directoryModel"/> is not pointing to a directory.</exception>
    /// <exception cref="ArgumentNullException">
    /// directoryModel
    /// or
    /// setup
    /// or
    /// service
    /// </exception>
    /// <remarks>
    /// If no setup is provided, default settings are used.
    /// </remarks>
    public FileSystemObserver(IDirectoryInfoModel directoryModel, FileSystemObserverSettings setup,
        IFileSystemService service)
    {
        if (directoryModel == null)
        {
            throw new ArgumentNullException(nameof(directoryModel));
        }

        if (setup == null)
        {
            throw new ArgumentNullException(nameof(setup));
        }

        if (service == null)
        {
            throw new ArgumentNullException(nameof(service));
        }

        _service = service;
        // Resolved once to an absolute path against the current directory. The watcher setter
        // throws ArgumentException, unwrapped, if the directory does not exist.
        Watcher.Path = directoryModel.AbsolutePath;
        Watcher.Filter = setup.Filter;
        Watcher.IncludeSubdirectories = setup.IncludeSubdirectories;
        // Without a SynchronizingObject the watcher raises these on thread-pool threads, so
        // subscribers receive them off the UI thread.
        Watcher.Created += OnFileCreated;
        Watcher.Changed += OnFileChanged;
        Watcher.Deleted += OnFileDeleted;
        Watcher.Renamed += OnFileRenamed;
    }

    /// <summary>
    /// Performs the cleanup.
    /// </summary>
    public void Dispose()
    {
        // Stops raising before the handlers are detached, so no event arrives half-unsubscribed.
        Deactivate(); // in a case the observer is still active
        Watcher.Created -= OnFileCreated;
        Watcher.Changed -= OnFileChanged;
        Watcher.Deleted -= OnFileDeleted;
        Watcher.Renamed -= OnFileRenamed;
        Watcher.Dispose();
    }

    /// <summary>
    /// Activates the observer. Any file system changes are handled now.
    /// </summary>
    public void Activate()
    {
        Watcher.EnableRaisingEvents = true;
    }

    /// <summary>
    /// Deactivates the observer.
    /// </summary>
    public void Deactivate()
    {
        Watcher.EnableRaisingEvents = false;
    }

    #region IFileSystemObserver Members

    /// <summary>
    /// Occurs when a new file is created.
    /// </summary>
    public event EventHandler<FileSystemObserverFileOperationEventArgs>? FileCreated;

    /// <summary>
    /// Occurs when a file as changed.
    /// </summary>
    public event EventHandler<FileSystemObserverFileOperationEventArgs>? FileChanged;

    /// <summary>
    /// Occurs when a file was deleted.
    /// </summary>
    public event EventHandler<FileSystemObserverFileOperationEventArgs>? FileDeleted;

    /// <summary>
    /// Occurs when a file was renamed.
    /// </summary>
    public event EventHandler<FileSystemObserverFileRenamedEventArgs>? FileRenamed;

    #endregion

    private void OnFileChanged(object sender, FileSystemEventArgs fileSystemEventArgs) =>
        FileChanged?.Invoke(this, ToEventArgs(fileSystemEventArgs));

    private void OnFileCreated(object sender, FileSystemEventArgs fileSystemEventArgs) =>
        FileCreated?.Invoke(this, ToEventArgs(fileSystemEventArgs));

    /// <summary>
    /// The deleted path no longer exists, so ToPathInfo returns a plain PathInfoModel rather than a
    /// file or directory model.
    /// </summary>
    private void OnFileDeleted(object sender, FileSystemEventArgs fileSystemEventArgs) =>
        FileDeleted?.Invoke(this, ToEventArgs(fileSystemEventArgs));

    private void OnFileRenamed(object sender, RenamedEventArgs renamedEventArgs) =>
        FileRenamed?.Invoke(this,
            new FileSystemObserverFileRenamedEventArgs(_service.ToPathInfo(renamedEventArgs.OldFullPath),
                _service.ToPathInfo(renamedEventArgs.FullPath)));

    /// <summary>
    /// ToPathInfo reads the disk at event time. It throws on this watcher thread if the path
    /// vanishes between its existence check and the attribute read.
    /// </summary>
    private FileSystemObserverFileOperationEventArgs ToEventArgs(FileSystemEventArgs fileSystemEventArgs) =>
        new(_service.ToPathInfo(fileSystemEventArgs.FullPath));
}
