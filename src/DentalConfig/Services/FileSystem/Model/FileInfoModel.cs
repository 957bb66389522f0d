using System.IO;

namespace DentalConfig.Services.FileSystem.Model;

/// <summary>
/// Represents a (name based) file.
/// </summary>
/// <seealso cref="DentalConfig.Services.FileSystem.Model.PathInfoModelBase" />
/// <seealso cref="DentalConfig.Services.FileSystem.Model.IFileInfoModel" />
internal class FileInfoModel : PathInfoModelBase, IFileInfoModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileInfoModel"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <inheritdoc />
    public FileInfoModel(string path) : base(path)
    {
    }

    /// <summary>
    /// Gets the name of the file without extension (see <see cref="FileExtension"/>).
    /// </summary>
    /// <value>
    /// The name of the file without extension.
    /// </value>
    public string FileNameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(Path);

    /// <summary>
    /// Gets the name of the file including its extension.
    /// </summary>
    /// <value>
    /// The name of the file.
    /// </value>
    public string FileName => System.IO.Path.GetFileName(Path);

    /// <summary>
    /// Gets the extension of the file.
    /// </summary>
    /// <value>
    /// The extension.
    /// </value>
    public string? FileExtension => System.IO.Path.GetExtension(Path);
}
