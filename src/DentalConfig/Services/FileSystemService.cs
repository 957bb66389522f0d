/*
 * Thin wrapper that forwards file and directory queries and changes to the static System.IO File
 * and Directory methods, so callers can work through IFileSystemService.
 */
using System.Collections.Generic;
using System.IO;

namespace DentalConfig.Services;

public class FileSystemService : IFileSystemService
{
	public bool FileExists(string path)
	{
		return File.Exists(path);
	}

	public IEnumerable<string> GetFiles(string path, string searchPattern = "*.*", bool recursive = true)
	{
		// With recursive left at its default, every subdirectory is searched, not just the top
		// folder.
		return Directory.GetFiles(path, searchPattern,
			recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
	}

	public void CreateFile(string path)
	{
		// File.Create returns an open stream, and disposing it at once releases the handle,
		// leaving an empty file; an existing file is truncated.
		using (File.Create(path)) { }
	}

	public void DeleteFile(string path)
	{
		if (FileExists(path))
		{
			File.Delete(path);
		}
	}

	public bool DirectoryExists(string path)
	{
		return Directory.Exists(path);
	}

	public IEnumerable<string> GetDirectories(string path, string searchPattern = "*.*", bool recursive = true)
	{
		return Directory.GetDirectories(path, searchPattern,
			recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
	}

	public void CreateDirectory(string path)
	{
		Directory.CreateDirectory(path);
	}

	public void DeleteDirectory(string path, bool recursive = true)
	{
		Directory.Delete(path, recursive);
	}
}
