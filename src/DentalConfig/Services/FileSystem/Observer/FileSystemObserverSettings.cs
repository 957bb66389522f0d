namespace DentalConfig.Services.FileSystem.Observer;

/// <summary>
/// Describes the settings for observing changes within file system structures.
/// </summary>
public sealed class FileSystemObserverSettings
{
    /// <summary>
    /// Gets or sets a value that indicates whether the <see cref="DentalConfig.Services.FileSystem.Observer.IFileSystemObserver" /> should observe subdirectories recursively.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the observer should observe subdirectories recursively; otherwise, <c>false</c>.
    /// </value>
    public bool IncludeSubdirectories { get; set; }

    /// <summary>
    /// Gets or sets the filter describing which tzpe of files to observe.
    /// </summary>
    /// <value>
    /// The filter.
    /// </value>
    public string Filter { get; set; } = "*.*";
}
