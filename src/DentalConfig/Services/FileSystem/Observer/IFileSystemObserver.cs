/*
 * Disposable watcher over file events: Activate and Deactivate switch it on and off, and the
 * create, change and delete events carry file operation arguments while rename carries its own
 * arguments.
 */
namespace DentalConfig.Services.FileSystem.Observer
{
    using System;

    public interface IFileSystemObserver : IDisposable
    {
        void Activate();

        void Deactivate();

        event EventHandler<FileSystemObserverFileOperationEventArgs> FileCreated;

        event EventHandler<FileSystemObserverFileOperationEventArgs> FileChanged;

        event EventHandler<FileSystemObserverFileOperationEventArgs> FileDeleted;

        event EventHandler<FileSystemObserverFileRenamedEventArgs> FileRenamed;
    }
}
