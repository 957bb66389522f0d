/*
 * Wraps basic file-system calls: opening streams, listing, existence checks and deletion.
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
