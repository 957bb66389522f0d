/*
 * Shows a list of hotkeys, grouped by title, in a user control. Each group works as a set of pages
 * with one hotkey visible at a time. The constructor builds the groups from Hotkeys after
 * InitializeComponent. When a group's page list changes selection or loads, only the hotkey at the
 * selected index stays visible. Extra content can be added to a custom panel, which Dispose
 * empties again.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DentalConfig;
using DentalConfig.Extensions;
using EnumerableExtensions;

namespace DentalGUIHelper;

public class HotkeyGroup
{
    #region Properties

    public List<Hotkey> HotkeysList { get; set; }
    public string Title { get; set; }
    public List<int> PagesList { get; private set; } = [];
    public bool ShowsPageList => PagesList.Count > 1;


    #endregion

    #region Constructors

    /// <summary>
    /// The first hotkey starts visible and the rest hidden. Pages are numbered from 1, so three
    /// hotkeys give PagesList [1, 2, 3] and ShowsPageList true.
    /// </summary>
    public HotkeyGroup(string title, List<Hotkey> hotkeysList)
    {
        Title = title;
        HotkeysList = hotkeysList;

        for (int i = 0; i < HotkeysList.Count; i++)
        {
            if (i > 0)
            {
                HotkeysList[i].IsVisible = false;
            }

            PagesList.Add(i + 1);
        }
    }

    #endregion
}

/// <summary>
/// Interaction logic for HotkeysGroupBox.xaml
/// </summary>
public partial class HotkeysGroupBox : UserControl, INotifyPropertyChanged, IDisposable
{
    #region Properties

    public List<Hotkey> Hotkeys { get; set; }
    public List<HotkeyGroup> HotkeyGroup { get; private set; }

    private bool _isMovable;

    public bool IsMovable
    {
        get => _isMovable;
        set
        {
            _isMovable = value;
            NotifyPropertyChanged();
        }
    }

    public string Title { get; set; } = ConfigBase.Translation["HotkeyList.Header"];
    #endregion

    #region Constructors

    public HotkeysGroupBox(List<Hotkey> hotkeys)
    {
        Hotkeys = hotkeys;
        InitializeComponent();
        CreateHotKeyGroup();
    }
    #endregion

    #region Methods

    /// <summary>
    /// When every title is null or empty, each hotkey becomes its own group. Otherwise hotkeys
    /// sharing a title form one group, in the order each title first appears. Groups are appended
    /// to any existing list, and bindings are told that the list changed.
    /// </summary>
    public void CreateHotKeyGroup()
    {
        if (Hotkeys.IsNullOrEmpty())
        {
            return;
        }

        HotkeyGroup ??= [];

        if (Hotkeys.All(item => item.Title.IsNullOrEmpty()))
        {
            foreach (Hotkey hotkey in Hotkeys)
            {
                HotkeyGroup hotkeyGroup = new(hotkey.Title, [hotkey]);

                HotkeyGroup.Add(hotkeyGroup);
            }
        }
        else
        {
            // Takes one representative per distinct title; the loop below then collects all
            // hotkeys with that title.
            List<Hotkey> groupedHotkeys = [.. Hotkeys.GroupBy(item => item.Title).Select(group => group.FirstOrDefault())];

            foreach (Hotkey groupItem in groupedHotkeys)
            {
                List<Hotkey> hotkeyList = [.. Hotkeys.Where(item => item.Title == groupItem.Title)];
                HotkeyGroup hotkeyGroup = new(groupItem.Title, hotkeyList);

                HotkeyGroup.Add(hotkeyGroup);
            }
        }

        NotifyPropertyChanged(nameof(HotkeyGroup));
    }

    public void AddCustomContent(FrameworkElement customContent, string title)
    {
        _ = CustomControlStackPanel.Children.Add(customContent);
        CustomControlStackPanelTextBlock.Text = title;
        CustomControlStackPanel.Visibility = Visibility.Visible;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Window parent = Window.GetWindow(this);
        parent?.Close();
    }

    /// <summary>
    /// Looks up the group through the DataContext of the ListBox's parent DockPanel and shows the
    /// hotkey at the selected index.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            if (listBox.Parent is DockPanel dockPanel)
            {
                if (dockPanel.DataContext is HotkeyGroup Group)
                {
                    ShowSelectedIndexHotKeyList(listBox, Group);
                }
            }
        }
    }

    /// <summary>
    /// Applies the initial selection when the list first appears.
    /// </summary>
    private void ListBox_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is ListBox listBox)
        {
            if (listBox.Parent is DockPanel dockPanel)
            {
                if (dockPanel.DataContext is HotkeyGroup Group)
                {
                    ShowSelectedIndexHotKeyList(listBox, Group);
                }
            }
        }
    }

    /// <summary>
    /// Hides every hotkey of the group and then shows the one whose position equals the ListBox's
    /// SelectedIndex.
    /// </summary>
    private void ShowSelectedIndexHotKeyList(ListBox listBox, HotkeyGroup group)
    {
        foreach (Hotkey hotkey in group.HotkeysList)
        {
            hotkey.IsVisible = false;
        }

        group.HotkeysList[listBox.SelectedIndex].IsVisible = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
        CustomControlStackPanel?.Children?.Clear();
    }
    #endregion

    /// <summary>
    /// Marking the press as handled stops the default mouse-down handling; selection happens on
    /// button release instead.
    /// </summary>
    private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    private void ListBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is ListBoxItem listBoxItem)
        {
            listBoxItem.IsSelected = true;
        }
    }
}
