using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DentalConfig.Utils {
	public static class FileUtil {
		/// <summary>
		/// True when both streams hold the same bytes from their current positions to their ends.
		/// </summary>
		public static bool StreamsContentsAreEqual(Stream stream1, Stream stream2) {
			if (ReferenceEquals(stream1, stream2)) {
				return true;
			}
			if (stream1 == null || stream2 == null) {
				return false;
			}
			if (stream1.CanSeek && stream2.CanSeek && stream1.Length - stream1.Position != stream2.Length - stream2.Position) {
				return false;
			}
			const int bufferSize = 64 * 1024;
			byte[] buffer1 = new byte[bufferSize];
			byte[] buffer2 = new byte[bufferSize];
			while (true) {
				int read1 = StreamUtils.ReadAtLeast(stream1, buffer1, 0, bufferSize);
				int read2 = StreamUtils.ReadAtLeast(stream2, buffer2, 0, bufferSize);
				if (read1 != read2) {
					return false;
				}
				if (read1 == 0) {
					return true;
				}
				if (!buffer1.AsSpan(0, read1).SequenceEqual(buffer2.AsSpan(0, read2))) {
					return false;
				}
			}
		}

		/// <summary>
		/// True when both names lead to the same full path; case and trailing separators are
		/// ignored, as on Windows file systems.
		/// </summary>
		public static bool IsSameFilePath(string path1, string path2) {
			if (string.IsNullOrWhiteSpace(path1) || string.IsNullOrWhiteSpace(path2)) {
				return false;
			}
			string full1 = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path1));
			string full2 = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path2));
			return string.Equals(full1, full2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads a text file that another program may hold open for writing; the encoding is taken
		/// from its byte order mark, UTF-8 without one.
		/// </summary>
		public static string ReadAllText(string fileName) {
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (StreamReader reader = new StreamReader(fs, Encoding.UTF8, true)) {
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Opens an Explorer window with the file selected. When the file is missing, the folder
		/// given (or else the file's own folder) is opened if it exists; false when there is nothing
		/// to open.
		/// </summary>
		public static bool OpenFileInExplorer(string fileName, string folderIfFileIsMissing) {
			if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) {
				Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + Path.GetFullPath(fileName) + "\"") { UseShellExecute = true });
				return true;
			}
			string folder = !string.IsNullOrEmpty(folderIfFileIsMissing) ? folderIfFileIsMissing : (string.IsNullOrEmpty(fileName) ? null : Path.GetDirectoryName(Path.GetFullPath(fileName)));
			if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) {
				Process.Start(new ProcessStartInfo("explorer.exe", "\"" + folder + "\"") { UseShellExecute = true });
				return true;
			}
			return false;
		}

		/// <summary>
		/// Shows the shell's properties dialog of the file, opened at the named page (an empty name
		/// opens the first page). False when the shell could not show it.
		/// </summary>
		public static bool ShowFileProperties(string fileName, string pageName) {
			SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
			info.cbSize = Marshal.SizeOf(info);
			info.lpVerb = "properties";
			info.lpFile = fileName;
			info.lpParameters = string.IsNullOrEmpty(pageName) ? null : pageName;
			info.nShow = SW_SHOW;
			info.fMask = SEE_MASK_INVOKEIDLIST;
			return ShellExecuteEx(ref info);
		}

		private const int SW_SHOW = 5;
		private const uint SEE_MASK_INVOKEIDLIST = 12;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHELLEXECUTEINFO {
			public int cbSize;
			public uint fMask;
			public IntPtr hwnd;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpVerb;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpFile;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpParameters;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpDirectory;
			public int nShow;
			public IntPtr hInstApp;
			public IntPtr lpIDList;
			[MarshalAs(UnmanagedType.LPWStr)] public string lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);
	}
}
