using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DentalConfig.FileFilters;

namespace DentalGUIHelper;

/// <summary>
/// A node of the file selection tree: a group, a jaw, a custom function or one file (FilePath).
/// Its children are the nodes below it. IsChecked is true, false or null (some children
/// checked); checking a node checks its enabled children, and a child's change updates its
/// parents.
/// </summary>
public class FileFilterModel : ObservableCollection<FileFilterModel>
{
    private bool? _isChecked = false;
    private bool _isEnabled = true;
    private bool _isRequiredMissing;
    private bool _isMandatory;
    private bool _isAdditionalInfoVisibile;

    public FileFilterModel(string description)
        : this(description, null)
    {
    }

    public FileFilterModel(string description, string additionalInfo)
    {
        Description = description;
        AdditionalInfo = additionalInfo;
    }

    /// <summary>
    /// Raised for the node's own properties (IsChecked, IsEnabled, ...).
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;

    public string Description { get; }

    /// <summary>
    /// Shown beside the description where IsAdditionalInfoVisibile is set (e.g. the jaw of a
    /// jaw node, or the file name of a file).
    /// </summary>
    public string AdditionalInfo { get; set; }

    /// <summary>
    /// The file of a file node; null for the other nodes.
    /// </summary>
    public string FilePath { get; set; }

    public FileFilterModel Parent { get; private set; }

    /// <summary>
    /// The node supplies its files through CustomFunctionHandler instead of through its
    /// children.
    /// </summary>
    public bool DoNotUseChildrenElementsForSelectedFilesGeneration { get; set; }

    public IFilterCustomFunctionHandler CustomFunctionHandler { get; set; }

    /// <summary>
    /// A node that stands for its children: without children it cannot be checked.
    /// </summary>
    public bool ShouldHaveChilden { get; set; }

    /// <summary>
    /// The children always take the node's state; they cannot be picked one by one.
    /// </summary>
    public bool ForceSynchronizeItemSelectionChildren { get; set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set => SetIsChecked(value, true, true);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetField(ref _isEnabled, value);
    }

    /// <summary>
    /// Files that the node needs are missing.
    /// </summary>
    public bool IsRequiredMissing
    {
        get => _isRequiredMissing;
        set => SetField(ref _isRequiredMissing, value);
    }

    /// <summary>
    /// The node goes with its parent: unchecking it alone while the parent is checked is
    /// refused.
    /// </summary>
    public bool IsMandatory
    {
        get => _isMandatory;
        set => SetField(ref _isMandatory, value);
    }

    public bool IsAdditionalInfoVisibile
    {
        get => _isAdditionalInfoVisibile;
        set => SetField(ref _isAdditionalInfoVisibile, value);
    }

    private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
    {
        if (value == _isChecked)
            return;
        if (value == false && IsMandatory && updateParent && Parent?.IsChecked == true)
            return;
        if (value != false && ShouldHaveChilden && Count == 0)
            value = false;

        _isChecked = value;

        if ((updateChildren || ForceSynchronizeItemSelectionChildren) && value.HasValue)
        {
            foreach (FileFilterModel child in this)
            {
                if (child.IsEnabled || value == false)
                    child.SetIsChecked(value, true, false);
            }
        }

        OnPropertyChanged(nameof(IsChecked));

        if (updateParent)
            Parent?.VerifyCheckState();
    }

    /// <summary>
    /// Sets the node's state from its children: true when all enabled children are checked,
    /// false when none is, otherwise null. Where ForceSynchronizeItemSelectionChildren is set the
    /// children take the node's state instead.
    /// </summary>
    public void VerifyCheckState()
    {
        if (ShouldHaveChilden && Count == 0)
        {
            SetIsChecked(false, false, true);
            return;
        }
        if (Count == 0)
            return;

        if (ForceSynchronizeItemSelectionChildren)
        {
            foreach (FileFilterModel child in this)
                child.SetIsChecked(_isChecked ?? true, true, false);
            Parent?.VerifyCheckState();
            return;
        }

        List<FileFilterModel> counted = this.Where(c => c.IsEnabled).ToList();
        if (counted.Count == 0)
            counted = this.ToList();

        bool? state;
        if (counted.All(c => c.IsChecked == true))
            state = true;
        else if (counted.All(c => c.IsChecked == false))
            state = false;
        else
            state = null;
        SetIsChecked(state, false, true);
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems != null)
        {
            foreach (FileFilterModel child in e.NewItems)
                child.Parent = this;
        }
        if (e.OldItems != null)
        {
            foreach (FileFilterModel child in e.OldItems)
            {
                if (child.Parent == this)
                    child.Parent = null;
            }
        }
        base.OnCollectionChanged(e);
    }

    private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        OnPropertyChanged(propertyName);
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
