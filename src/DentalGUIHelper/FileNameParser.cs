using System.Text.RegularExpressions;

namespace DentalGUIHelper;

/// <summary>
/// Reads what a project file's name tells about it.
/// </summary>
public static class FileNameParser
{
    public enum JawTypes
    {
        Unspecified,
        LowerJaw,
        UpperJaw
    }

    private static readonly Regex WordSplit = new Regex(@"[^a-z0-9]+", RegexOptions.Compiled);

    private static readonly string[] LowerJawWords = { "lowerjaw", "lower", "mandible", "mandibular", "unterkiefer" };
    private static readonly string[] UpperJawWords = { "upperjaw", "upper", "maxilla", "maxillary", "oberkiefer" };

    /// <summary>
    /// The jaw that the file name (without folder, extension and project id) names as one of
    /// its words, e.g. "P12_LowerJaw.stl" or "p12-upper-prep.ply"; Unspecified where it names
    /// none or both.
    /// </summary>
    public static JawTypes ParseJawType(string file, string projectId)
    {
        string name = Path.GetFileNameWithoutExtension(file ?? "").ToLowerInvariant();
        if (!string.IsNullOrEmpty(projectId))
            name = name.Replace(projectId.ToLowerInvariant(), " ");

        string[] words = WordSplit.Split(name);
        bool lower = words.Any(w => LowerJawWords.Contains(w));
        bool upper = words.Any(w => UpperJawWords.Contains(w));
        if (lower == upper)
            return JawTypes.Unspecified;
        return lower ? JawTypes.LowerJaw : JawTypes.UpperJaw;
    }
}
