using System.IO;

namespace DentalConfig.Services.FileSystem.Model;

/// <summary>
/// Represents a (name based) directory.
/// </summary>
/// <seealso cref="DentalConfig.Services.FileSystem.Model.PathInfoModelBase" />
/// <seealso cref="DentalConfig.Services.FileSystem.Model.IDirectoryInfoModel" />
internal class DirectoryInfoModel : PathInfoModelBase, IDirectoryInfoModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectoryInfoModel"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <exception cref="System.ArgumentNullException">path - null.</exception>
    /// <inheritdoc />
    public DirectoryInfoModel(string path) : base(path)
    {
        // Name is the last segment, read without disk access: "C:\data\scans" gives "scans", while
        // a root such as "C:\" keeps its whole text.
        DirectoryName = new DirectoryInfo(Path).Name;
    }

    /// <summary>
    /// Gets the name of the directory.
    /// </summary>
    /// <value>
    /// The name of the directory.
    /// </value>
    public string DirectoryName { get; }
}
