using System;
using DentalConfig.Services.FileSystem.Model;

namespace DentalConfig.Services.FileSystem.Observer;

/// <summary>
/// Provides event details.
/// </summary>
/// <seealso cref="System.EventArgs" />
public class FileSystemObserverFileOperationEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemObserverFileOperationEventArgs"/> class.
    /// </summary>
    /// <param name="pathInfoModel">The source.</param>
    public FileSystemObserverFileOperationEventArgs(IPathInfoModel pathInfoModel)
    {
        // Comes from ToPathInfo, so its runtime type reflects what existed when the event fired.
        // Deleted paths arrive as a plain path model.
        PathInfoModel = pathInfoModel;
    }

    /// <summary>
    /// Gets the model of the source of the file operation.
    /// </summary>
    /// <value>
    /// The source.
    /// </value>
    public IPathInfoModel PathInfoModel { get; }
}
