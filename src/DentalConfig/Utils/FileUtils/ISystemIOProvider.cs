/*
 * Puts file-system access behind an interface: opening streams, listing directories and files,
 * checking existence, and deleting.
 */
using System.IO;

namespace DentalConfig.Utils.FileUtils
{
    public interface ISystemIOProvider
    {
        Stream Open(string file, FileMode mode, FileAccess fileAccess);

        string[] GetDirectories(string path);
        string[] GetFiles(string path);
        bool Exists(string path);
        void Delete(string path);
    }
}
