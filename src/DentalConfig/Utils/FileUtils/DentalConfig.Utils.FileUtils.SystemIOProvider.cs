using System.IO;

namespace DentalConfig.Utils.FileUtils;
/**
 * An implementation of ISystemIOProvider which leverages System.IO
 * to open, list, check for existence and delete files.
 */
public class SystemIOProvider : ISystemIOProvider
{
    public Stream Open(string file, FileMode mode, FileAccess fileAccess)
    {
        // This overload opens the file with no sharing.
        return System.IO.File.Open(file, mode, fileAccess);
    }

    public string[] GetDirectories(string path)
    {
        return System.IO.Directory.GetDirectories(path);
    }

    public string[] GetFiles(string path)
    {
        // Only files directly in path are returned, not files in subdirectories.
        return System.IO.Directory.GetFiles(path);
    }

    public bool Exists(string path)
    {
        // Returns false for directories and invalid paths instead of throwing.
        return System.IO.File.Exists(path);
    }

    public void Delete(string path)
    {
        System.IO.File.Delete(path);
    }
}
