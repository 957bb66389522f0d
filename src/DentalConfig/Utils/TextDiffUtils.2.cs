/*
 * Builds a line-by-line text diff as a plain readable string. It splits two strings into lines and
 * formats each patch result returned by Diff.diff_patch.
 */
namespace DentalConfig.Utils {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SynchrotronNet;

    public class TextDiffUtils {
        public static string GenerateTextDiffAsSimpleReadableStringForDevelopers(string string1, string string2, string Outputprefix = "Differences") {

            string s1 = string1;
            string s2 = string2;
            if (s1 == null || s2 == null) {
                throw new ArgumentNullException("Strings null");
            }

            // Only leading and trailing newline, NUL and BEL characters are stripped, so blank
            // lines at either end do not count as differences, while inner ones are kept.
            s1 = s1.Trim(new char[] { '\n', '\0', '\u0007' });
            s2 = s2.Trim(new char[] { '\n', '\0', '\u0007' });

            // https://stackoverflow.com/questions/394763/line-splitting-in-c-sharp-streamreader-own-i-o-wrapper
            var lines2 = s2.Replace(Environment.NewLine, "\n").Split('\n');
            // Environment.NewLine is folded to \n before splitting, so a lone \r stays part of its
            // line.
            var lines1 = s1.Replace(Environment.NewLine, "\n").Split('\n');


            return GenerateTextDiffAsSimpleReadableStringForDevelopers(lines1, lines2, Outputprefix);
        }

        public static string GenerateTextDiffAsSimpleReadableStringForDevelopers(string[] stringLines1, string[] stringLines2,
            string Outputprefix = "Differences") {

            List<Diff.patchResult> diff = Diff.diff_patch(stringLines1, stringLines2);

            // An empty string means no differences were found.
            if (diff == null || diff.Count == 0)
                return "";

            int diffCounter = 0;
            string ret = Outputprefix + "(" + diff.Count.ToString() + " differences): " + Environment.NewLine;
            // For each patch, the second input's lines are listed as Diff(i,j) before the first
            // input's lines as DiffOrig(i,j), where i counts patches and j counts lines within the
            // patch. Two patches give the header "Differences(2 differences): " and the closing
            // line "Differences(2 differences) completed.".
            foreach (var df in diff) {
                diffCounter++;
                int diffLineCounter = 0;
                foreach (var dfl in df.file2.Chunk) {
                    diffLineCounter++;
                    ret += "                Diff(" + diffCounter.ToString() + "," + diffLineCounter.ToString() + "):" + dfl + Environment.NewLine;
                }
                diffLineCounter = 0;
                foreach (var dfl in df.file1.Chunk) {
                    diffLineCounter++;
                    ret += "                DiffOrig(" + diffCounter.ToString() + "," + diffLineCounter.ToString() + "):" + dfl + Environment.NewLine;
                }
            }
            ret += Outputprefix + "(" + diffCounter.ToString() + " differences) completed.";
            return ret;
        }
    }
}
