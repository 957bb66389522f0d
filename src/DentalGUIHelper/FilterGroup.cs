namespace DentalGUIHelper;

/// <summary>
/// One group of files that the user can pick for a project, e.g. "Scans" with the scan files
/// of both jaws. The patterns are file masks relative to the project folder ("*.stl",
/// "Scans/{ProjectId}_*.ply"); "{ProjectId}" stands for the project's id.
/// </summary>
public class FilterGroup
{
    public string Description { get; set; }

    /// <summary>
    /// Every required pattern must match a file, or the group cannot be picked.
    /// </summary>
    public List<string> RequiredFilePatterns { get; set; } = new List<string>();

    public List<string> OptionalFilePatterns { get; set; } = new List<string>();

    /// <summary>
    /// Files of the group are shown per jaw (lower, upper, other) as the file names tell.
    /// </summary>
    public bool IsSeparateJaws { get; set; }

    /// <summary>
    /// The group is picked when the selection opens.
    /// </summary>
    public bool IsPreselected { get; set; }

    /// <summary>
    /// The file name (the additional information) is shown beside each file.
    /// </summary>
    public bool IsAdditionalInfo { get; set; }

    /// <summary>
    /// Custom functions whose handlers (from IFilterCustomFunctionService) supply further files.
    /// </summary>
    public List<FilterGroupCustomFunction> CustomFunctions { get; set; } = new List<FilterGroupCustomFunction>();
}

/// <summary>
/// A custom function of a filter group: its id for IFilterCustomFunctionService, and whether
/// the group needs its files.
/// </summary>
public class FilterGroupCustomFunction
{
    public string Id { get; set; }

    public bool IsRequired { get; set; }
}
