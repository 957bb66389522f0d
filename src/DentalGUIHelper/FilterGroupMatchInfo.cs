namespace DentalGUIHelper;

/// <summary>
/// The files of a project folder that the patterns of a filter group match.
/// </summary>
public class FilterGroupMatchInfo
{
    public const string ProjectIdPlaceholder = "{ProjectId}";

    public List<string> RequiredFiles { get; } = new List<string>();

    public List<string> OptionalFiles { get; } = new List<string>();

    /// <summary>
    /// A required pattern matched no file.
    /// </summary>
    public bool RequiredMissing { get; private set; }

    /// <summary>
    /// Some file matched, or the group has custom functions that may supply files.
    /// </summary>
    public bool HasMatch { get; private set; }

    public static FilterGroupMatchInfo Match(FilterGroup group, string baseDir, string projectId)
    {
        var info = new FilterGroupMatchInfo();
        foreach (string pattern in group.RequiredFilePatterns ?? new List<string>())
        {
            List<string> files = FindFiles(pattern, baseDir, projectId);
            if (files.Count == 0)
                info.RequiredMissing = true;
            info.RequiredFiles.AddRange(files.Where(f => !info.RequiredFiles.Contains(f, StringComparer.OrdinalIgnoreCase)));
        }
        foreach (string pattern in group.OptionalFilePatterns ?? new List<string>())
        {
            info.OptionalFiles.AddRange(FindFiles(pattern, baseDir, projectId)
                .Where(f => !info.RequiredFiles.Contains(f, StringComparer.OrdinalIgnoreCase) && !info.OptionalFiles.Contains(f, StringComparer.OrdinalIgnoreCase)));
        }
        info.HasMatch = info.RequiredFiles.Count > 0 || info.OptionalFiles.Count > 0 || group.CustomFunctions is { Count: > 0 };
        return info;
    }

    private static List<string> FindFiles(string pattern, string baseDir, string projectId)
    {
        if (string.IsNullOrWhiteSpace(pattern) || string.IsNullOrEmpty(baseDir))
            return new List<string>();

        string path = Path.Combine(baseDir, pattern.Replace(ProjectIdPlaceholder, projectId ?? "", StringComparison.OrdinalIgnoreCase));
        string dir = Path.GetDirectoryName(path);
        string mask = Path.GetFileName(path);
        if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(mask) || !Directory.Exists(dir))
            return new List<string>();

        return Directory.GetFiles(dir, mask).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
    }
}
