/*
 * Base path model with Path and AbsolutePath strings and INotifyPropertyChanged support.
 */
namespace DentalConfig.Services.FileSystem.Model
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    public interface IPathInfoModel : INotifyPropertyChanged
    {
        string AbsolutePath { get; }

        string Path { get; }
    }
}
