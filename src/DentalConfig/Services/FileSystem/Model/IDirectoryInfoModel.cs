/*
 * Directory variant of the path model, adding DirectoryName and change notification.
 */
namespace DentalConfig.Services.FileSystem.Model
{
    using System.ComponentModel;
    using System.Security.AccessControl;

    public interface IDirectoryInfoModel : IPathInfoModel, INotifyPropertyChanged
    {
        string DirectoryName { get; }
    }
}
