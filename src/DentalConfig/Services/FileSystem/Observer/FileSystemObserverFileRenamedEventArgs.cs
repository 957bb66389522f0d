using System;
using DentalConfig.Services.FileSystem.Model;

namespace DentalConfig.Services.FileSystem.Observer;

/// <summary>
/// Provides event details.
/// </summary>
/// <seealso cref="System.EventArgs" />
public class FileSystemObserverFileRenamedEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemObserverFileRenamedEventArgs"/> class.
    /// </summary>
    /// <param name="oldPath">The old path.</param>
    /// <param name="newPath">The new path.</param>
    public FileSystemObserverFileRenamedEventArgs(IPathInfoModel oldPath, IPathInfoModel newPath)
    {
        // Each path is classified separately when the event fires. The old path is normally gone
        // by then and arrives as a plain path model.
        OldPath = oldPath;
        NewPath = newPath;
    }

    /// <summary>
    /// Gets the modelof the old path.
    /// </summary>
    /// <value>
    /// The old path.
    /// </value>
    public IPathInfoModel OldPath { get; }

    /// <summary>
    /// Gets the model of the new path.
    /// </summary>
    /// <value>
    /// The new path.
    /// </value>
    public IPathInfoModel NewPath { get; }
}
