// Stand-in for the SynchrotronNet package (not served here). Holds only what
// DentalConfig.Utils.TextDiffUtils calls: Diff.diff_patch and the patchResult it returns, a line
// diff built on the longest common subsequence of the two texts.
using System.Collections.Generic;

namespace SynchrotronNet
{
	public static class Diff
	{
		/// <summary>The lines of one text that belong to a difference.</summary>
		public class patchDescription
		{
			public string[] Chunk;
		}

		/// <summary>One difference: the lines of file1 that file2 replaces with its own lines.</summary>
		public class patchResult
		{
			public patchDescription file1;
			public patchDescription file2;
		}

		/// <summary>
		/// Lists, in order, each run of lines where file1 and file2 differ. Lines on the longest
		/// common subsequence are shared; every gap between them is one patchResult holding the
		/// lines of file1 that were removed and the lines of file2 that were added there.
		/// </summary>
		public static List<patchResult> diff_patch(string[] file1, string[] file2)
		{
			int n = file1.Length;
			int m = file2.Length;
			// lcs[i, j] is the LCS length of file1[i..] and file2[j..].
			int[,] lcs = new int[n + 1, m + 1];
			for (int i = n - 1; i >= 0; i--) {
				for (int j = m - 1; j >= 0; j--) {
					lcs[i, j] = file1[i] == file2[j] ? lcs[i + 1, j + 1] + 1 : System.Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
				}
			}

			var result = new List<patchResult>();
			var removed = new List<string>();
			var added = new List<string>();
			int a = 0, b = 0;
			while (a < n || b < m) {
				if (a < n && b < m && file1[a] == file2[b]) {
					Flush(result, removed, added);
					a++;
					b++;
				} else if (b >= m || (a < n && lcs[a + 1, b] >= lcs[a, b + 1])) {
					removed.Add(file1[a++]);
				} else {
					added.Add(file2[b++]);
				}
			}
			Flush(result, removed, added);
			return result;
		}

		private static void Flush(List<patchResult> result, List<string> removed, List<string> added)
		{
			if (removed.Count == 0 && added.Count == 0) {
				return;
			}
			result.Add(new patchResult {
				file1 = new patchDescription { Chunk = removed.ToArray() },
				file2 = new patchDescription { Chunk = added.ToArray() }
			});
			removed.Clear();
			added.Clear();
		}
	}
}
