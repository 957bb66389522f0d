/*
 * Collects timestamped lines in memory and writes the whole buffer to SavePath on demand,
 * overwriting the file each time. AppendLineAndSave saves after every line. Reset empties the
 * buffer but leaves the file alone until the next save.
 */
using System;
using System.IO;
using System.Text;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Custom logger that can save the logs to file set in the constructor of this class, allows for reset, appending and sections
    /// </summary>
    public class Customlogger
    {
        public string SavePath { get; set; }
        private StringBuilder _Builder = new StringBuilder();

        public Customlogger(string SavePath)
        {
            this.SavePath = SavePath;
        }

        public void AppendLine(string s, params object[] p)
        {
            // The text always goes through string.Format, so literal braces must be doubled even
            // when no arguments are passed.
            AppendLineWithTimestamp(string.Format(s, p));
        }

        public void AppendLineAndSave(string s, params object[] p)
        {
            AppendLineWithTimestamp(string.Format(s, p));
            Save();
        }

        public bool Save()
        {
            try
            {
                // Any failure, such as a bad path, is swallowed and shows only as the false
                // return.
                using (var r = new StreamWriter(this.SavePath))
                {
                    r.Write(Text);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Save(string FilePath)
        {
            // The new path replaces SavePath for all later saves.
            SavePath = FilePath;
            return Save();
        }

        private void AppendLineWithTimestamp(string s)
        {
            // Only the time of day is stamped, as in "14:05:09: message".
            _Builder.AppendLine(string.Format("{0}: {1}", DateTime.Now.ToString("HH:mm:ss"), s));
        }

        public string Text
        {
            get
            {
                return _Builder.ToString();
            }
        }

        public void Reset()
        {
            _Builder = new StringBuilder();
        }
    }
}
