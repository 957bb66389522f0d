using EnumerableExtensions;

namespace DentalConfig.Services.FileSystem.Model;

/// <summary>
/// Plain path model that ToPathInfo returns when a path is not identified as a file or directory.
/// </summary>
internal class PathInfoModel : PathInfoModelBase
{
    public PathInfoModel(string path) : base(path)
    {
    }
}
