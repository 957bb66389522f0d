/*
 * Turns a filter string of alternating description and pattern segments, separated by '|', into
 * FileFilterInfo entries. Each entry holds a description and its ';'-separated wildcard patterns.
 * Parse pairs segment i with segment i+1, so a string with an odd number of segments is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalGUIHelper
{
    public class FileFilterInfo
    {
        public FileFilterInfo(string descr, string wcard)
        {
            Description = descr;
            Wildcard = new List<string> { wcard };
        }
        public FileFilterInfo(string descr, List<string> wcard)
        {
            Description = descr;
            Wildcard = wcard;
        }
        public string Description { get; private set; }

        public List<string> Wildcard { get; private set; }

        #region Object Methods
        public override string ToString()
        {
            // Example: description "Text" with patterns "*.txt" and "*.log" renders as "Text
            // (*.txt,*.log)".
            return string.Format("{0} ({1})", Description, string.Join(",", this.Wildcard));
        }
        #endregion
    }
    public static class FileDialogFilterParser
    {

        public static IEnumerable<FileFilterInfo> Parse(string s)
        {
            // Null, empty or whitespace-only input yields an empty list, not an exception.
            if (string.IsNullOrWhiteSpace(s)) return new List<FileFilterInfo>();
            var parts = s.Split('|');
            var numParts = parts.Length;
            // Example: "Text|*.txt|All|*.*" splits into four parts and yields two entries, while
            // "Text|*.txt|All" has three parts and throws ArgumentException.
            if ((numParts % 2) != 0) throw new System.ArgumentException();
            List<FileFilterInfo> ret = new List<FileFilterInfo>();
            for (int i = 0; i < numParts; i += 2)
            {
                var wcard = parts[i + 1];
                // RemoveEmptyEntries drops blanks from a doubled or trailing ';', so
                // "*.txt;;*.log;" gives two patterns, and an empty pattern segment gives an empty
                // list.
                ret.Add(new FileFilterInfo(parts[i], wcard.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList()));
            }
            return ret;
        }
    }
}
