/*
 * Collects timestamped lines in memory and writes the whole buffer to SavePath on each save,
 * replacing the file's contents; write failures come back as false rather than as an exception.
 */
using System;
using System.IO;
using System.Text;

namespace DentalConfig.Utils
{
	public class Customlogger
	{
		public string SavePath { get; set; }
		private StringBuilder _Builder = new StringBuilder();

		public string TimestampFormat { get; init; } = "HH:mm:ss";

		public Customlogger(string SavePath)
		{
			this.SavePath = SavePath;
		}

		/// <summary>
		/// s is always used as a composite format string, even when no arguments follow, so literal
		/// braces in it must be doubled.
		/// </summary>
		public void AppendLine(string s, params object[] p)
		{
			AppendLineWithTimestamp(string.Format(s, p));
		}

		public void AppendLineAndSave(string s, params object[] p)
		{
			AppendLine(s, p);
			this.Save();
		}


		public bool Save()
		{
			try {
				using (var sw = new StreamWriter(this.SavePath))
					sw.Write(this.Text);
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public bool Save(string FilePath)
		{
			this.SavePath = FilePath;
			return this.Save();
		}

		private void AppendLineWithTimestamp(string s)
		{
			_Builder.AppendLine(String.Format("{0}: {1}", DateTime.Now.ToString(TimestampFormat), s));
		}

		public string Text => _Builder.ToString();

		public void Reset()
		{
			_Builder = new StringBuilder();
		}
	}
}
