/*
 * String helpers for cleaning keyword lists and merging similar messages. WhitelistFilter strips
 * regex matches from each keyword and replaces the list with the distinct nonblank results.
 * ConcatStringsWithoutRepeatingExistingPrefixes joins strings while dropping the part of each that
 * repeats the start of the text built so far.
 * TryToCombineTheMiddleOfTwoStringsWithSamePrefixAndPostfix merges two messages sharing a
 * beginning and end into one holding both middles. IsStringSimilarityFuzzyMatch compares texts by
 * exact containment or by the edit distance from LevenshteinDistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DentalConfig
{
    public static class StringListUtils
    {
        public static int WhitelistFilter(ref List<string> keywords, Regex _keywordRestriction)
        {
            Dictionary<string, string> changedKeywords;
            return WhitelistFilter(ref keywords, _keywordRestriction, out changedKeywords);
        }

        public static int WhitelistFilter(ref List<string> keywords, Regex _keywordRestriction, out Dictionary<string, string> changedKeywords)
        {
            int changed = 0;
            changedKeywords = new Dictionary<string, string>();
            // A HashSet collapses duplicate results, so the new list has no repeats and its order
            // need not follow the input.
            HashSet<string> filtered = new HashSet<string>();
            foreach (var keyword in keywords)
            {
                // Every regex match is removed, so the regex describes what may not stay. Example:
                // with \d, ["ab1", "ab1", "cd"] becomes ["ab", "cd"] in some order, returns 2 and
                // maps "ab1" to "ab".
                string newWord = _keywordRestriction.Replace(keyword, string.Empty);
                if (!string.IsNullOrWhiteSpace(newWord))
                {
                    filtered.Add(newWord);
                }
                
                // Counted per input occurrence, including keywords that end up blank and are
                // dropped from the list but still appear in the map.
                if(newWord != keyword)
                {
                    changed++;
                    // A changed keyword that appears more than once in the input list keeps one
                    // entry.
                    changedKeywords[keyword] = newWord;
                }
            }
            keywords = filtered.ToList();
            return changed;
        }

        public static string ConcatStringsWithoutRepeatingExistingPrefixes(IEnumerable<string> strings, string separator)
        {
            if (strings == null)
            {
                return null;
            }

            StringBuilder fullString = new StringBuilder();
            foreach (string str in strings)
            {
                int overlapLength = 0;
                // The prefix at i = 0 is empty and always matches, so overlapLength stays 0 when
                // nothing overlaps. The comparison ignores case.
                for (int i = fullString.Length; i >= 0; i--)
                {
                    // Checks prefixes of the built text from longest to shortest, starting with
                    // the full text itself.
                    if (str.ToLowerInvariant().StartsWith(fullString.ToString(0, i).ToLowerInvariant()))
                    {
                        overlapLength = i;
                        break;
                    }
                }

                if (fullString.Length > 0)
                {
                    if (separator == null)
                    {
                        separator = "";
                    }
                    fullString.Append(separator);
                }
                // Only the part after the overlap is added, after the separator. Example with "/":
                // "Tooth 12" then "tooth 12a" gives "Tooth 12/a", and "abc" then "xyz" gives
                // "abc/xyz".
                fullString.Append(str.Substring(overlapLength));
            }
            return fullString.ToString();
        }

        /// <summary>
        /// Returns null when either message is blank or no shared beginning or end remains after
        /// digits are moved out. Example with the default separator: old "Teeth 11, 12 missing" and
        /// new "Teeth 14 missing" share "Teeth 1", which is cut back to "Teeth " so the number is
        /// not split. The common end " missing" starts at index 12 of old, and the middles "11, 12"
        /// and "14" give "Teeth 11, 12, 14 missing".
        /// </summary>
        public static string TryToCombineTheMiddleOfTwoStringsWithSamePrefixAndPostfix(string messageOldWhichIsTypicallyLongerAndStartsWithSamePrefixPosfix, string messageNewWhichIsTypicallySameLengthOrShorter, string separator = ", ")
        {
            var messageOld = messageOldWhichIsTypicallyLongerAndStartsWithSamePrefixPosfix;
            var messageNew = messageNewWhichIsTypicallySameLengthOrShorter;
            if (string.IsNullOrWhiteSpace(messageOld) || string.IsNullOrWhiteSpace(messageNew))
            {
                return null;
            }

            int minLen = Math.Min(messageOld.Length, messageNew.Length);
            int maxPrefixIndex = -1;
            int postfixStartIndex = messageOld.Length;

            // maxPrefixIndex ends at the last index where both messages agree from the start, or
            // -1 if their first characters differ.
            for (int i = 0; i < minLen; i++)
            {
                if (messageOld[i] != messageNew[i])
                {
                    break;
                }

                maxPrefixIndex = i;
            }

            string strPrefixCut = null;
            string strPostfixCut = null;

            int dummyParseHelper;

            //Sweitch prefix cut to previous full number if cut a few digits:
            if (maxPrefixIndex >= 0 && maxPrefixIndex < messageNew.Length)
            {
                strPrefixCut = messageNew.Substring(0, Math.Min(messageNew.Length, maxPrefixIndex + 1));
                // Drops trailing characters that parse as a digit, lowering maxPrefixIndex with
                // each, so a shared number head such as the 1 of 11 and 14 moves into the middles.
                for (; strPrefixCut.Length > 0;
                       strPrefixCut = strPrefixCut.Substring(0, strPrefixCut.Length - 1))
                {
                    bool isDigit = Int32.TryParse(strPrefixCut.Substring(strPrefixCut.Length - 1, 1),out dummyParseHelper);
                    if (!isDigit)
                    {
                        break;
                    }

                    maxPrefixIndex--;
                }
            }

            for (int i = 0; i < minLen; i++)
            {
                // The common end is searched backwards from the last character and may not reach
                // into the prefix in either message, so prefix and postfix never overlap.
                if (messageNew.Length - i - 1 <= maxPrefixIndex || messageOld.Length - i - 1 <= maxPrefixIndex)
                {
                    break;
                }

                if (messageOld[messageOld.Length - i - 1] != messageNew[messageNew.Length - i - 1])
                {
                    break;
                }

                postfixStartIndex = messageOld.Length - i - 1;
            }

            if (postfixStartIndex < messageOld.Length)
            {
                //Sweitch postfix cut to previous full number if cut a few digits:
                strPostfixCut = messageOld.Substring(postfixStartIndex);
                // Leading digits are moved out of the postfix in the same way, so a number cut at
                // its start goes back into the middles.
                for (; strPostfixCut.Length > 0;
                       strPostfixCut = strPostfixCut.Substring(1))
                {
                    bool isDigit = Int32.TryParse(strPostfixCut.Substring(0, 1), out dummyParseHelper);
                    if (!isDigit)
                    {
                        break;
                    }

                    postfixStartIndex++;
                }
            }

            if (!string.IsNullOrEmpty(strPrefixCut) || !string.IsNullOrEmpty(strPostfixCut))
            {
                if (strPrefixCut == null)
                {
                    strPrefixCut = "";
                }

                if (strPostfixCut == null)
                {
                    strPostfixCut = "";
                }

                string strMidMessageOld = messageOld.Substring(strPrefixCut.Length, messageOld.Length - strPostfixCut.Length - strPrefixCut.Length);
                string strMidMessageNew = messageNew.Substring(strPrefixCut.Length,
                    messageNew.Length - strPostfixCut.Length - strPrefixCut.Length);

                // A blank new middle means the old message already covers the new one; a blank old
                // middle returns the new message.
                if (string.IsNullOrWhiteSpace(strMidMessageNew))
                {
                    return messageOld;
                }
                else if (string.IsNullOrWhiteSpace(strMidMessageOld))
                {
                    return messageNew;
                }
                else
                {
                    // The separator's first non-space character, or ',' for a blank separator, is
                    // trimmed together with spaces and commas where the middles meet, so the
                    // separator is not doubled.
                    char chSeparator = (separator.Trim().Length == 0 ? ',' : separator.Trim().ToCharArray()[0]);
                    return strPrefixCut + strMidMessageOld.TrimEnd(' ', ',', chSeparator) + separator +
                           strMidMessageNew.TrimStart(' ', ',', chSeparator) + strPostfixCut;
                }
            }

            return null;
        }

        /// <summary>
        /// Tells whether the search text matches the target text up to a few typos. Item2 is the
        /// edit (Levenshtein) distance of the best match. compareMidString lets the match start
        /// anywhere in the target, not only at its start; ignoreExtraCharacters compares the search
        /// text only with target parts of its own length, so a longer target costs nothing extra;
        /// without useAlgorithm only exact containment counts. typoStrictness is the share of the
        /// search text's characters that must be right (1 = no typo, 0 = anything matches).
        /// </summary>
        public static (bool, int) IsStringSimilarityFuzzyMatch(string searchText, string targetText, bool compareMidString, bool ignoreExtraCharacters, bool useAlgorithm, double typoStrictness)
        {
            if (string.IsNullOrEmpty(searchText) || targetText == null)
            {
                return (false, int.MaxValue);
            }

            if (!useAlgorithm)
            {
                bool contained = compareMidString ? targetText.Contains(searchText) : targetText.StartsWith(searchText);
                return (contained, contained ? 0 : int.MaxValue);
            }

            int bestDistance = int.MaxValue;
            // With compareMidString every start up to the last one leaving searchText.Length
            // characters is tried, otherwise only start 0; a target shorter than the search text
            // gets one try at start 0.
            int lastStart = compareMidString ? Math.Max(0, targetText.Length - searchText.Length) : 0;
            for (int start = 0; start <= lastStart; start++)
            {
                // Without ignoreExtraCharacters the whole rest of the target is compared, so
                // trailing target characters add to the distance.
                string part = ignoreExtraCharacters ? targetText.Substring(start, Math.Min(searchText.Length, targetText.Length - start)) : targetText.Substring(start);
                bestDistance = Math.Min(bestDistance, LevenshteinDistance(searchText, part));
            }

            // Example: "molar" in "premolar" with compareMidString and ignoreExtraCharacters tries
            // "premo", "remol", "emola" and "molar"; the last has distance 0 and share 1. With
            // typoStrictness 0.75 a five-letter search passes at distance 1 (share 0.8) but fails
            // at distance 2 (share 0.6).
            double correctShare = 1.0 - (double)bestDistance / searchText.Length;
            return (correctShare >= typoStrictness, bestDistance);
        }

        private static int LevenshteinDistance(string a, string b)
        {
            // Two rolling rows of the edit-distance table; row 0 holds 0..b.Length, the cost of
            // building each prefix of b from nothing. The rows swap after each pass, so the last
            // computed row ends in previous and its last cell is the result. An empty a gives
            // b.Length.
            int[] previous = Enumerable.Range(0, b.Length + 1).ToArray();
            int[] current = new int[b.Length + 1];
            for (int i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                    current[j] = Math.Min(substitution, Math.Min(previous[j] + 1, current[j - 1] + 1));
                }
                (previous, current) = (current, previous);
            }
            return previous[b.Length];
        }
    }
}
