/*
 * Turns a SynchrotronNet line diff into a text report. The string overload trims both inputs and
 * splits them into lines. The array overload then lists each patch's lines from the second input
 * as Diff(n,k), followed by those from the first as DiffOrig(n,k).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynchrotronNet;

namespace DentalConfig.Utils {
	public class TextDiffUtils {


		public static string GenerateTextDiffAsSimpleReadableStringForDevelopers(string string1, string string2, string Outputprefix = "Differences") {
			string adaptedA = string1;
			string adaptedB = string2;
			if (adaptedA == null || adaptedB == null) { throw new ArgumentNullException("Strings null"); }

			//in case of CompleteIniBackupFile Trimmed is2 more than Trimmed1, however the last line of File2 contains the trimmed off characters again.
			adaptedA = adaptedA.Trim(new char[] { '\n', '\0', (char)7 }); //special char 7 to remove last file character.
			adaptedB = adaptedB.Trim(new char[] { '\n', '\0', (char)7 }); //special char 7 to remove last file character.

			// Platform newlines become '\n' before splitting, so where the newline is "\r\n" the
			// text "a\r\nb" yields the lines a and b.
			string[] splittedA = adaptedA.Replace(Environment.NewLine, "\n").Split('\n');
			string[] splittedB = adaptedB.Replace(Environment.NewLine, "\n").Split('\n');
			return GenerateTextDiffAsSimpleReadableStringForDevelopers(splittedA, splittedB, Outputprefix);
		}
		public static string GenerateTextDiffAsSimpleReadableStringForDevelopers(string[] stringLines1, string[] stringLines2, string Outputprefix = "Differences") {
			List<SynchrotronNet.Diff.patchResult> resultPosFile = SynchrotronNet.Diff.diff_patch(stringLines1, stringLines2);
			// No patches yields an empty string rather than a header reporting zero differences.
			if (resultPosFile == null || resultPosFile.Count == 0) { return ""; }

			int diffCounter = 0;


			string posFileDiffs = Outputprefix + "(" + resultPosFile.Count.ToString() + " differences): " + Environment.NewLine;
			foreach (SynchrotronNet.Diff.patchResult diff in resultPosFile) {
				diffCounter++;

				// The line number restarts for each chunk list, so Diff(2,1) is the first
				// second-input line of the second patch.
				int Line = 0;
				foreach (var chunk in diff.file2.Chunk) {
					Line++;
					posFileDiffs += "                Diff(" + diffCounter.ToString() + "," + Line.ToString() + "):" + chunk + Environment.NewLine;
				}

				Line = 0;
				foreach (var chunk in diff.file1.Chunk) {
					Line++;
					posFileDiffs += "                DiffOrig(" + diffCounter.ToString() + "," + Line.ToString() + "):" + chunk + Environment.NewLine;
				}
			}
			posFileDiffs += Outputprefix + "(" + diffCounter.ToString() + " differences) completed.";
			return posFileDiffs;
		}
	}
}
