/*
 * Tests two GUI helpers: parsing a file-dialog filter string into description and pattern entries,
 * and the bulk operations of RangeObservableCollection, which raise one notification per batch.
 */
using System.Collections.Specialized;
using DentalGUIHelper;
using Xunit;

namespace DentalConfig.Tests;

public class ControlsTests
{
    [Fact]
    public void FileDialogFilterParserSplitsPairsAndPatternsAndGivesNothingForAnEmptyFilter()
    {
        // Descriptions and pattern lists alternate, and the trailing semicolon after *.jpg adds no
        // empty pattern.
        var filters = FileDialogFilterParser.Parse("Text|*.txt|Images|*.png;*.jpg;").ToList();

        Assert.Equal(2, filters.Count);
        Assert.Equal("Text", filters[0].Description);
        Assert.Equal(new[] { "*.txt" }, filters[0].Wildcard);
        Assert.Equal(new[] { "*.png", "*.jpg" }, filters[1].Wildcard);
        Assert.Equal("Images (*.png,*.jpg)", filters[1].ToString());

        Assert.Empty(FileDialogFilterParser.Parse(""));
        // A description with no pattern after it is rejected.
        Assert.Throws<ArgumentException>(() => FileDialogFilterParser.Parse("Text|*.txt|Images"));
    }

    [Fact]
    public void RangeObservableCollectionRaisesOneChangeForAddRangeAndRemoveAll()
    {
        var c = new RangeObservableCollection<int>();
        var actions = new List<NotifyCollectionChangedAction>();
        c.CollectionChanged += (_, e) => actions.Add(e.Action);
        var properties = new List<string>();
        ((System.ComponentModel.INotifyPropertyChanged)c).PropertyChanged += (_, e) => properties.Add(e.PropertyName);

        c.AddRange(new[] { 1, 2, 3, 4, 5 });
        // Five added items raise one Reset, not five Add events.
        Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, actions);

        actions.Clear();
        properties.Clear();
        var removed = c.RemoveAll(i => i % 2 == 1, alwaysEmitResetEvent: false);
        // Removed items come back last first: 5, 3, 1.
        Assert.Equal(new[] { 5, 3, 1 }, removed);
        Assert.Equal(new[] { 2, 4 }, c);
        Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, actions);
        Assert.Equal(new[] { "Count", "Item[]" }, properties);

        actions.Clear();
        c.RemoveAll(i => i == 4, alwaysEmitResetEvent: false);
        // With alwaysEmitResetEvent false, removing several items still raises Reset, but a single
        // removal raises Remove.
        Assert.Equal(new[] { NotifyCollectionChangedAction.Remove }, actions);
        Assert.Equal(new[] { 2 }, c);
    }
}
