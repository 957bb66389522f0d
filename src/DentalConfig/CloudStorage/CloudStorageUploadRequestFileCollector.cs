/*
 * Collects pending upload file paths per project name behind a single lock, so adds and reads from
 * different threads do not interleave. Paths build up across calls until SelectFilesForProject
 * removes the whole list. The next call for that project then starts from an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DentalConfig.Utils;

namespace DentalConfig.CloudStorage
{
	public class CloudStorageUploadRequestFileCollector : ICloudStorageUploadRequestFileCollector
	{
		public void AddFilesToProject(string projectName, IEnumerable<string> files)
		{
			using var _ = _dictionaryAccessLock.EnterScope();
			if (_pendingProjectFiles.TryGetValue(projectName, out var projectFileList))
			{
				foreach (var file in files)
				{
					if (IsValidFileToAdd(file, projectFileList))
						projectFileList.Add(file);
				}
			}
			else
			{
				var newProjectFiles = new List<string>();
				foreach (var file in files)
				{
					if (IsValidFileToAdd(file, newProjectFiles))
						newProjectFiles.Add(file);
				}

				_pendingProjectFiles.Add(projectName, newProjectFiles);
			}
		}

		/// <summary>
		/// Skips blank paths and files that do not exist at add time, and it rejects paths that
		/// FileUtil.IsSameFilePath matches with a path already in the list.
		/// </summary>
		private static bool IsValidFileToAdd(string file, List<string> existingFiles)
		{
			return !string.IsNullOrWhiteSpace(file) && File.Exists(file) && !existingFiles.Any(f => FileUtil.IsSameFilePath(f, file));
		}

		public IEnumerable<string> SelectFilesForProject(string projectName)
		{
			using var _ = _dictionaryAccessLock.EnterScope();
			// Removing the entry drains the project, so a second call with no adds in between
			// returns an empty sequence.
			if (_pendingProjectFiles.Remove(projectName, out var result))
				return result ?? [];

			return [];
		}

		private readonly Dictionary<string, List<string>> _pendingProjectFiles = new();
		private readonly Lock _dictionaryAccessLock = new();
	}
}
