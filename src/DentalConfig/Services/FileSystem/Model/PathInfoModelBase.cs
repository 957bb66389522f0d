using DentalConfig.ComponentModel;

namespace DentalConfig.Services.FileSystem.Model;

/// <summary>
/// Describes base API for a program-internal model of a file system path (file or directory).
/// </summary>
/// <seealso cref="DentalConfig.ComponentModel.NotifyPropertyChangedBase" />
/// <seealso cref="DentalConfig.Services.FileSystem.Model.IPathInfoModel" />
internal abstract class PathInfoModelBase : NotifyPropertyChangedBase, IPathInfoModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PathInfoModelBase"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    protected PathInfoModelBase(string path)
    {
        // Stored as given, neither normalized nor made absolute. AbsolutePath resolves it on every
        // read against the current directory: "scans" under "C:\app" gives "C:\app\scans".
        Path = path;
    }

    /// <summary>
    /// Gets the absolute path.
    /// </summary>
    /// <value>
    /// The absolute path.
    /// </value>
    public string AbsolutePath => System.IO.Path.GetFullPath(Path);

    /// <summary>
    /// Gets the path.
    /// </summary>
    /// <value>
    /// The path.
    /// </value>
    public string Path { get; }

    /// <summary>
    /// Returns the relative path (see <see cref="DentalConfig.Services.FileSystem.Model.IPathInfoModel.Path"/>).
    /// </summary>
    /// <returns>
    /// The relative path (see <see cref="DentalConfig.Services.FileSystem.Model.IPathInfoModel.Path"/>)
    /// </returns>
    public override string ToString() => Path;
}
