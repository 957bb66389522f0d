using System.ComponentModel;
using DentalConfig.FileFilters;
using DentalConfig.Ioc;

namespace DentalGUIHelper;

/// <summary>
/// The file selection of a project folder: one tree (Root) with a node per filter group, built
/// by Create from the groups' patterns, and the files the user has checked in it.
/// </summary>
public class FilterInfoModel : INotifyPropertyChanged
{
    public FilterInfoModel(string workingDir, string projectId, bool isSelectionOptional)
    {
        WorkingDir = workingDir;
        ProjectId = projectId;
        IsSelectionOptional = isSelectionOptional;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The project folder.
    /// </summary>
    public string WorkingDir { get; }

    public string ProjectId { get; }

    /// <summary>
    /// The user may go on without picking any file.
    /// </summary>
    public bool IsSelectionOptional { get; }

    public FileFilterModel Root { get; } = new FileFilterModel("");

    /// <summary>
    /// Files that a group needs are missing.
    /// </summary>
    public bool IsRequiredMissing { get; set; }

    /// <summary>
    /// Whether the selection may be confirmed: with some file picked, or where picking is
    /// optional.
    /// </summary>
    public bool CanContinue => IsSelectionOptional || AnyFileChecked(Root);

    private static bool AnyFileChecked(FileFilterModel node)
    {
        if ((node.FilePath != null || node.DoNotUseChildrenElementsForSelectedFilesGeneration) && node.IsChecked != false)
            return true;
        return node.Any(AnyFileChecked);
    }

    /// <summary>
    /// The checked files, in tree order, each once. A checked custom-function node gives the
    /// files of its handler.
    /// </summary>
    public IEnumerable<string> SelectedFiles
    {
        get
        {
            var files = new List<string>();
            CollectSelectedFiles(Root, files);
            return files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    private static void CollectSelectedFiles(FileFilterModel node, List<string> files)
    {
        if (node.DoNotUseChildrenElementsForSelectedFilesGeneration)
        {
            if (node.IsChecked != false && node.CustomFunctionHandler != null)
            {
                // the handler may be asynchronous inside; it runs off this thread so that it
                // cannot wait for this one
                IFilterCustomFunctionHandler handler = node.CustomFunctionHandler;
                List<string> handlerFiles = Task.Run(() => handler.GetFinalFiles(CancellationToken.None, null)).GetAwaiter().GetResult();
                if (handlerFiles != null)
                    files.AddRange(handlerFiles);
            }
            return;
        }

        if (node.FilePath != null && node.IsChecked == true)
            files.Add(node.FilePath);

        foreach (FileFilterModel child in node)
            CollectSelectedFiles(child, files);
    }

    /// <summary>
    /// Builds the tree for the groups from the files in baseDir. Groups with custom functions
    /// get their files through the IFilterCustomFunctionService of the service provider; without
    /// one, a group that requires a custom function cannot be picked.
    /// </summary>
    public static FilterInfoModel Create(IEnumerable<FilterGroup> filterGroups, string baseDir, string projectId, bool isSelectionOptional)
    {
        var model = new FilterInfoModel(baseDir, projectId, isSelectionOptional);
        IFilterCustomFunctionService customFunctionService = DependencyLocator.GetDependency<IFilterCustomFunctionService>();

        foreach (FilterGroup group in filterGroups ?? Enumerable.Empty<FilterGroup>())
        {
            FilterGroupMatchInfo matchInfo = FilterGroupMatchInfo.Match(group, baseDir, projectId);
            var jawFilterSet = new JawFilterSet(model, group, matchInfo);
            jawFilterSet.GetRequiredFiles();
            jawFilterSet.GetOptionalFiles();

            if (customFunctionService != null)
                jawFilterSet.ApplyCustomFunctionsAsync(customFunctionService, CancellationToken.None, false).GetAwaiter().GetResult();
            else if (group.CustomFunctions != null && group.CustomFunctions.Any(cf => cf.IsRequired))
                jawFilterSet.anyCustomFunctionFileMissing = true;

            model.IsRequiredMissing |= matchInfo.RequiredMissing;
            jawFilterSet.UpdateState();
            jawFilterSet.AddTo(model.Root);
        }

        model.Root.PropertyChanged += model._root_PropertyChanged;
        return model;
    }

    /// <summary>
    /// Adds a file node below parent. Required files go with their group (see
    /// FileFilterModel.IsMandatory).
    /// </summary>
    public static FileFilterModel CreateFileFilterModel(FilterInfoModel model, FileFilterModel parent, string file, FilterGroup group, bool isRequired, bool isChecked)
    {
        var node = new FileFilterModel(Path.GetFileName(file), file)
        {
            FilePath = file,
            IsMandatory = isRequired,
            IsAdditionalInfoVisibile = group.IsAdditionalInfo,
            IsChecked = isChecked
        };
        node.PropertyChanged += model._root_PropertyChanged;
        parent.Add(node);
        return node;
    }

    /// <summary>
    /// Handler for the nodes' changes: a changed check state changes the selection.
    /// </summary>
    public void _root_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(FileFilterModel.IsChecked))
            return;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedFiles)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanContinue)));
    }
}
