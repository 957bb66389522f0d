/*
 * File variant of the path model, exposing the name with and without extension, and the extension.
 */
namespace DentalConfig.Services.FileSystem.Model
{
    using System.ComponentModel;

    public interface IFileInfoModel : IPathInfoModel, INotifyPropertyChanged
    {
        string FileNameWithoutExtension { get; }

        string FileName { get; }

        string FileExtension { get; }
    }
}
