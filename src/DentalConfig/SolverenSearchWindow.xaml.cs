using DentalConfig;
using DentalConfig.Behavior;
using DentalConfig.DispatcherExtensions;
using DentalConfig.Extensions;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using DentalGUIHelper;
using welnodor.Maintenance;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace DentalConfig {
  /// <summary>
  /// Interaction logic for SolverenSearchWindow.xaml
  /// </summary>
  public partial class SolverenSearchWindow : UserControl, INotifyPropertyChanged, IDisposable {

    private static string _pathToSaveRecentSearches = Path.Combine(ApplicationSettingsProviderBase.UserSettingsDirectoryStatic, ApplicationSettingsProviderBase.UserSettingsStorageDirName);

    /// <summary>
    /// This cache is needed to prevent background translation of all images multiple times, and to save memory
    /// </summary>
    private static Dictionary<Bitmap, Bitmap> _translateToolstripBitmapCache = new Dictionary<Bitmap, Bitmap>();

    private const string TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX = "_ToolStripHelperTranslateTextInsteadOfName";

    public delegate void SearchItemSelectionChanged();

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string info) {
      // The handler is copied to a local so that unsubscribing on another thread cannot null it
      // between the check and the call.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        handler(this, new PropertyChangedEventArgs(info));
      }
    }

    /// <summary>
    /// A SolverenSearchAnchorElement holds all the information needed to position the SolverenSearchWindows relative to the ToolStrip button, and the ToolStrip itself
    /// Optimal use is with the ribbon and ribbon buttons
    /// </summary>
    public class SolverenSearchAnchorElement {
      /// <summary>
      /// the actual element the SolverenSearchWindow opens relative to
      /// </summary>
      public System.Windows.FrameworkElement AnchorElement;

      /// <summary>
      /// the horizontal offset between this SolverenSearchWindow and the element (in this case the ToolStripButton) specified in horizontalOffset
      /// </summary>
      public int HorizontalOffset;

      /// <summary>
      /// Holds all the information needed to position the SolverenSearchWindows relative to the ToolStrip button, and the ToolStrip itself
      /// </summary>
      /// <param name="anchorElement">the anchor element (usually a button) associated with this SolverenSearchWindow</param>
      /// <param name="horizontalOffset">the offset of alignment of this SolverenSearchWindow with the button (in pixels)</param>
      public SolverenSearchAnchorElement(FrameworkElement anchorElement, int horizontalOffset) {
        AnchorElement = anchorElement;
        HorizontalOffset = horizontalOffset;
      }
    }

    /// <summary>
    /// This WPF window is a toolstrip emulation that follows special search item handling. This means that items are extracted and can be searched through them,
    /// omitting the need to navigate through submenus
    /// </summary>
    /// <param name="ownerMainWindow">Owner MainWindow (or window that is parent to this SolverenSearchWindow)</param>
    /// <param name="isToolBarMode">Whether the toolbar mode is activated, making this SolverenSearchWindow window look like the SETUP window. It uses
    /// AddItems method to populate the search elements</param>
    public SolverenSearchWindow(Window ownerMainWindow, SolverenSearchWindowSetting setting, bool isToolBarMode = false, SolverenSearchAnchorElement anchorElementOrNull = null) {

      if (ownerMainWindow == null) {
        throw new ArgumentNullException(nameof(ownerMainWindow));
      }

      if (setting != null) {
        this._setting = setting;
      }

      SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.Constructor");

      OwnerMainWindow = ownerMainWindow;

      SolverenSearchWindowAnchorElement = anchorElementOrNull;

      var mainWindowHeight = ownerMainWindow.Height;

      //make this window hidden while populating items
      //and then we will show this window at the mouse location
      this.Visibility = Visibility.Hidden;

      TextHighLighter.SetGlobalActivation(ConfigBase.ApplicationSettings.SolverenSearchWindowActivateTextResultHighlighter);

      if (_clearTextCommand == null) {
        _clearTextCommand = new RelayCommand(ClearText);
      }

      InitializeComponent();

      this.UseLayoutRounding = true;

      // Fixed maximum heights apply when auto height is off or in toolbar mode. For example, an
      // owner height of 900 gives 820. NaN or a height under 80 gives 0.
      if (!ConfigBase.ApplicationSettings.AutoHeightSolverenSearchWindow | isToolBarMode) {
        this.SearchListBox.MaxHeight = ClampNegativeOrNaNValuesToZero(mainWindowHeight - 80);
        this.MenuListScrollViewer.MaxHeight = ClampNegativeOrNaNValuesToZero(mainWindowHeight - 80);
      }

      this.IsToolBarMode = isToolBarMode;

      if (IsToolBarMode) {
        // Toolbar mode reverses the row order: header on top, list in the middle, input at the
        // bottom.
        Grid.SetRow(this.HeaderTextBlock, 0);
        Grid.SetRow(this.ListBoxGrid, 1);
        Grid.SetRow(this.InputGrid, 2);

        this.InputGrid.Margin = new Thickness(0, 16, 0, 0);

        this.MenuListScrollViewer.Visibility = Visibility.Collapsed;
        this.SearchListBox.Visibility = Visibility.Visible;
      }

      ToolStripItemsWithTag = new List<System.Windows.Forms.ToolStripItem>();

      //registers the window hook once the control is loaded
      Loaded += SolverenSearchWindow_Loaded;
    }

    /// <summary>
    /// Registers a window hook that allows manual resetting the window from WS_EX_NOACTIVE to its normal behavior.
    /// This is necessary, because when using the WindowStyle=WindowExStyles.WS_EX_NOACTIVATE, the window cannot take
    /// focus any more, and does not show up in the alt-tab key combination. This method brings back this behavior.
    /// </summary>
    /// <param name="sender">The window whose hook should be registered.</param>
    /// <param name="e">Not used.</param>
    private void SolverenSearchWindow_Loaded(object sender, RoutedEventArgs e) {
      try {
        // Unsubscribed first, so the hook is added only once even if Loaded fires again.
        // Window.GetWindow can return null before the control is hosted; the resulting exception
        // is only logged.
        this.Loaded -= SolverenSearchWindow_Loaded;
        var helper = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this));
        System.Windows.Interop.HwndSource.FromHwnd(helper.Handle).AddHook(WndProc);
      } catch (Exception ex) {
        ErrorReporting.AddSessionEvent("SolverenSearchWindow: registering window hook failed -> " + ex.Message);
      }
    }

    /// <summary>
    /// This is a hook for the parent window, of the parent window is being changed by the OS.
    /// </summary>
    /// <param name="hwnd">A windows handle, can be cast to Window using HwndSource.FromHwnd(hwnd)</param>
    /// <param name="msg">The OS message. For example ACTIVATEAPP (0x001C) indicates the activation of the application. \see https://www.pinvoke.net/default.aspx/Enums/WindowsMessages.html </param>
    /// <param name="wParam">Depending on the message it indicates whether the window was activated by clicking on itself or not.</param>
    /// <param name="lParam">Only used for ACTIVATE, indicates the previous HWND. For our use only used to check if the SolverenSearch window was not activated ("wParam == 0 && lParam == IntPtr.Zero"), and then prevents that the main window is set to focusable.</param>
    /// <param name="handled">Set when the ACTIVATE message was handled.</param>
    /// <returns>Always returns IntPtr.Zero.</returns>
    private nint WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
      // An ACTIVATE message with a zero wParam and a zero lParam means the window became inactive
      // without another window of the thread taking over. The owner is made non-focusable in that
      // case and the message is marked handled.
      if (msg == (int)WindowsMessages.ACTIVATE) {
        if (wParam == IntPtr.Zero && lParam == IntPtr.Zero) {
          this.OwnerMainWindow.Focusable = false;
          handled = true;
        }
      } else if (msg == (int)WindowsMessages.ACTIVATEAPP) {
        // A zero wParam on ACTIVATEAPP means the whole application is being deactivated, so the
        // search window closes. Failures are only logged, because this runs inside the message
        // hook.
        if ((int)wParam == 0) {
          try {
            this.CloseThisSolverenSearchWindow();
          } catch (Exception ex) {
            ErrorReporting.AddSessionEvent("SolverenSearchWindow: closing on deactivate app failed -> " + ex.Message);
          }
        }
      } else if (msg == (int)WindowsMessages.DESTROY) {
        // The owner's focusability is restored, and the hook is removed on DESTROY so it does not
        // keep this control alive after its window is gone.
        this.OwnerMainWindow.Focusable = true;

        System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(hwnd);
        source.RemoveHook(WndProc);
      }

      return IntPtr.Zero;
    }

    /// <summary>
    /// Owner MainWindow (or window that is parent to this SolverenSearchWindow).
    /// </summary>
    public Window OwnerMainWindow { get; init; }

    /// <summary>
    /// When the SolverenSearchWindow is associated with a specific element, that element is being saved in SolverenSearchWindowAnchorElement.
    /// </summary>
    public SolverenSearchAnchorElement SolverenSearchWindowAnchorElement { get; init; }

    private List<SolverenSearchItem> _solverenSearchItemsCollection = new List<SolverenSearchItem>();

    private string _recentSearchesFileName = Path.Combine(_pathToSaveRecentSearches, "SolverenSearchWindow.xml");
    private HashSet<string> _recentSearchList = new HashSet<string>();

    private DispatcherTimer _typingTimer;

    public List<System.Windows.Forms.ToolStripItem> ToolStripItemsWithTag;

    private CollectionViewSource _collectionViewSource;

    public CollectionViewSource CollectionViewSource {
      get { return _collectionViewSource; }
      set {
        if (_collectionViewSource == value) {
          return;
        }
        _collectionViewSource = value;
        NotifyPropertyChanged("CollectionViewSource");
      }
    }

    private string _filterText;

    public string FilterText {
      get { return _filterText; }
      set {
        if (_filterText == value) {
          return;
        }
        _filterText = value;
        NotifyPropertyChanged("FilterText");
      }
    }

    public List<SolverenSearchItem> SolverenSearchItemsList {
      get { return _solverenSearchItemsCollection; }
      set {
        _solverenSearchItemsCollection = value;
        NotifyPropertyChanged("SolverenSearchItemsList");
      }
    }

    private string _solverenSearchWindowHeaderText;

    /// <summary>
    /// The header text of the window, taken from the context menu header labels
    /// </summary>
    public string SolverenSearchWindowHeaderText {
      get { return _solverenSearchWindowHeaderText; }
      set {
        _solverenSearchWindowHeaderText = value;
        NotifyPropertyChanged("SolverenSearchWindowHeaderText");
      }
    }

    private string _solverenSearchWindowDescriptionText;

    /// <summary>
    /// The description text of the window, taken from the remaining labels of the menu
    /// </summary>
    public string SolverenSearchWindowDescriptionText {
      get { return _solverenSearchWindowDescriptionText; }
      set {
        _solverenSearchWindowDescriptionText = value;
        NotifyPropertyChanged("SolverenSearchWindowDescriptionText");
      }
    }

    private object _solverenSearchWindowHeaderToolTip;

    public object SolverenSearchWindowHeaderToolTip {
      get { return _solverenSearchWindowHeaderToolTip; }
      set {
        _solverenSearchWindowHeaderToolTip = value;
        NotifyPropertyChanged("SolverenSearchWindowHeaderToolTip");
      }
    }

    private System.Windows.Media.SolidColorBrush _checkedBackgroundBrush = null;

    public System.Windows.Media.SolidColorBrush CheckedBackgroundBrush {
      get => _checkedBackgroundBrush;
      set {
        _checkedBackgroundBrush = value;
        NotifyPropertyChanged("CheckedBackgroundBrush");
      }
    }

    private RelayCommand _clearTextCommand;

    /// <summary>
    /// This is where the ClearText command is stored
    /// </summary>
    public ICommand ClearTextCommand {
      get { return _clearTextCommand; }
    }

    private RelayCommand _openContainingFolderCommand;

    /// <summary>
    /// This is where the OpenContainingFolder command is stored
    /// </summary>
    public RelayCommand OpenContainingFolderCommand {
      get => _openContainingFolderCommand;

      set {
        _openContainingFolderCommand = value;
        NotifyPropertyChanged("OpenContainingFolderCommand");
      }
    }

    private RelayCommand _copyFileNameCommand = null;
    public RelayCommand CopyFileNameCommand {
      get => _copyFileNameCommand;

      set {
        _copyFileNameCommand = value;
        NotifyPropertyChanged("CopyFileNameCommand");
      }
    }

    #region Variables

    /// <summary>
    /// Selects whether to use the toolstrip mode or not. Toolbar mode looks like the SETUP window, but the items inside have the potential to have the same buttons as the Ribbon.
    /// </summary>
    private bool _isToolBarMode = true;

    public bool IsToolBarMode {
      get { return _isToolBarMode; }
      set {
        if (_isToolBarMode == value) {
          return;
        }
        _isToolBarMode = value;
        this.NotifyPropertyChanged(nameof(IsToolBarMode));
      }
    }

    public bool ShowExtraContentSeparator =>
      !string.IsNullOrEmpty(SolverenSearchWindowHeaderText) && ExtraContentPanel !=
      null && ExtraContentPanel.Children.Count > 0;

    public RoutedEventHandler SubmenuOpened { get; set; }
    public void SubmenuClosed(object sender, RoutedEventArgs e) {
      var menuItemPressed = sender as MenuItem;
      if (menuItemPressed == null) {
        return;
      }

      // Closing a submenu closes the whole search window unless the mouse is over it.
      menuItemPressed.Focusable = false;
      var window = FindAnySolverenSearchWindow();
      if (window != null) {
        if (window.IsMouseOver) {
          return;
        }
        CloseAnySolverenSearchWindow();
      }

      menuItemPressed.Focusable = true;
    }

    private int _itemHeight = 20;

    private SolverenSearchWindowSetting _setting = new SolverenSearchWindowSetting();

    #endregion

    #region Events
    public event SearchItemSelectionChanged SearchItemSelectionChangedEvent;
    #endregion

    /// <summary>
    /// Method that adds the search items into the window.
    /// </summary>
    /// <param name="solverenSearchItem"></param>
    public void AddItems(List<SolverenSearchItem> solverenSearchItem) {
      if (this.SearchListBox != null) {
        // Only items visible in search are taken. Repeated calls append to the existing list
        // rather than replacing it.
        _solverenSearchItemsCollection.AddRange(solverenSearchItem.Where(item => item.IsVisibleInSearch));

        if (IsToolBarMode) {
          //sort to get recent searches first
          foreach (var item in _solverenSearchItemsCollection) {
            var recentItems = GetRecentSearchFromFile();
            // Recent items count only when the recent-list maximum is above zero. A priority of -1
            // sorts them before the others, which use their index in the passed list (0 or more).
            bool isRecent = recentItems.Where(i => i == item.Name).Count() > 0 && ConfigBase.ApplicationSettings.SolverenSearchWindowRecentSearchMaxItemsCount > 0;
            item.Priority = isRecent ? -1 : solverenSearchItem.IndexOf(item);
            item.GroupName = isRecent ? ConfigBase.Translation["Recent"] : ConfigBase.Translation["All"];
          }

          NotifyPropertyChanged("SolverenSearchItemsList");
          CollectionViewSource = this.FindResource("GroupedToolStripItem") as CollectionViewSource;
        } else {
          NotifyPropertyChanged("SolverenSearchItemsList");
          CollectionViewSource = this.FindResource("UngroupedToolStripItem") as CollectionViewSource;
        }

        // The filter runs on every refresh of the chosen view. InitLoader is hidden only after a
        // view exists.
        CollectionViewSource.Filter += FilterItem;
        this.InitLoader.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Adds Menu Items to this control
    /// </summary>
    /// <param name="toolStripItemCollection">The ToolStripMenuItemCollection that is going to be added</param>
    /// <param name="parentMenu"></param>
    /// <param name="forceLoadIcon"></param>
    public void AddMenuItems(
      System.Windows.Forms.ToolStripItemCollection toolStripItemCollection,
      System.Windows.Controls.MenuItem parentMenu = null,
      bool forceLoadIcon = false
    ) {
      bool firstSeparator = false;

      foreach (var item in toolStripItemCollection) {
        SolverenSearchMenuItemInformationTag menuTag = null;

        if (item is System.Windows.Forms.ToolStripLabel label) {
          // if the context menu should contain a context-menu-like header mostly self defined but with original context menu name as this label's name
          if (label.Name != "NoProjectLoaded" &&
              label.Name != "ObjectName" &&
              label.Name != "ProjectName" &&
              label.Name != "ObjectNameWithToolTip" &&
              parentMenu == null
          ) {
            if (label.Name == "GroupBoxContextMenuHeader" + TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX) {
              if (string.IsNullOrEmpty(SolverenSearchWindowHeaderText)) {
                SolverenSearchWindowHeaderText = label.Text;
              } else {
                SolverenSearchWindowHeaderText += Environment.NewLine + label.Text;
              }
              continue;
            }

            if (label.Tag != null && label.Tag.ToString() == "Nesting_ValueSliderSubTitle") {
              this.ExtraContentPanel.Children.Add(new System.Windows.Controls.TextBlock { Text = label.Text });
              continue;
            }

            // A newline is inserted when the previous description does not already end with one,
            // so consecutive labels end up on separate lines. Trailing newlines are trimmed once
            // all items are processed.
            if (!string.IsNullOrEmpty(SolverenSearchWindowDescriptionText) && !SolverenSearchWindowDescriptionText.EndsWith("\r\n")) {
              SolverenSearchWindowDescriptionText += Environment.NewLine + label.Text + Environment.NewLine;
            } else {
              SolverenSearchWindowDescriptionText += label.Text + Environment.NewLine;
            }
            continue;
          } else if (parentMenu != null) {
            //label is followed by a collection of items -> this collection must be a drop down likes menu item
            MenuItem dropdownMenu = new MenuItem {
              IsCheckable = false,
              Header = ConfigBase.Translation[label.Text],
            };

            if (label.Tag is SolverenSearchMenuItemInformationTag menuTagTmp) {
              menuTag = menuTagTmp;
              dropdownMenu.Tag = menuTagTmp;
            } else {
              dropdownMenu.Tag = menuTag = new SolverenSearchMenuItemInformationTag(false, label.Name);
            }

            // A label inside a submenu becomes a non-clickable heading for the items that follow
            // it.
            dropdownMenu.IsHitTestVisible = false;

            if (forceLoadIcon) {
              LoadIcon(dropdownMenu);
            }
            parentMenu.Items.Add(dropdownMenu);
          }
        }
        else if (item is System.Windows.Forms.ToolStripMenuItem toolStripMenuItem) {
          if (toolStripMenuItem.Name == "ObjectNameDropDown") {
            continue;
          }

          MenuItem menu = new MenuItem();

          if (toolStripMenuItem.Tag is SolverenSearchMenuItemInformationTag toolStripMenuItemTag) {
            menuTag = toolStripMenuItemTag;

            if (toolStripMenuItemTag.IsCurrentItem) {
              menu.FontWeight = FontWeights.Bold;
            }

            menu.Tag = toolStripMenuItemTag;
          } else {
            menu.Tag = menuTag = new SolverenSearchMenuItemInformationTag(false, toolStripMenuItem.Name);
          }

          if (!string.IsNullOrEmpty(toolStripMenuItem.Text)) {
            //cut the bit of string before the separator, create the title of the object (subitem's category)
            menu.Header = toolStripMenuItem.Text.IsNotNullNorEmpty() && !toolStripMenuItem.Text.Contains(ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator) ? toolStripMenuItem.Text : toolStripMenuItem.Text[(toolStripMenuItem.Text.IndexOf(ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator) + ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator.Length + 1)..];
          }

          if (toolStripMenuItem.Image != null) {
            menu.Icon = toolStripMenuItem.Image;
          }

          if (toolStripMenuItem.HasDropDownItems) {
            // a menu with sub items opens on hover, clicks on it are swallowed
            menu.PreviewMouseLeftButtonDown -= Menu_PreviewMouseLeftButtonDown;
            menu.PreviewMouseLeftButtonDown += Menu_PreviewMouseLeftButtonDown;

            menu.MouseEnter += Menu_MouseEnter;

            menu.MouseLeave -= Menu_MouseLeave;
            menu.MouseLeave += Menu_MouseLeave;

            // When enabled, the SubmenuOpened handler assigned from outside is attached.
            // Translation and styling are then done by that handler when the submenu opens.
            if (this._setting.MenuItemDropdownPostponeTranslationAndStyle) {
              //postpone translation and style until the submenu is opened
              menu.SubmenuOpened -= this.SubmenuOpened;
              menu.SubmenuOpened += this.SubmenuOpened;
            }

            //submenu closed
            menu.SubmenuClosed -= SubmenuClosed;
            menu.SubmenuClosed += SubmenuClosed;

            if (forceLoadIcon) {
              LoadIcon(menu);
            }

            // in case we have children, call this function recursively
            AddMenuItems(toolStripMenuItem.DropDownItems, menu, forceLoadIcon);
          } else {
            menu.IsCheckable = toolStripMenuItem.CheckOnClick;
            menu.IsChecked = toolStripMenuItem.CheckState == System.Windows.Forms.CheckState.Checked;

            // CommandBindings do not work with this ContextMenu
            menu.Command = new RelayCommand(clickEvent => {
              // menuTag is declared inside the foreach body, so each lambda captures the tag of
              // its own item, not the last one processed.
              ExecuteCommandForMenuItem(menuTag, () => { toolStripMenuItem.PerformClick(); });
            });

            MenuItemHelper.SetCheckedBackgroundBrush(menu, CheckedBackgroundBrush);
          }

          // For the "ObjectName" item, the tag name is replaced by the displayed header, so
          // logging uses the visible object name.
          if (toolStripMenuItem.Name == "ObjectName") {
            if (menu.Tag is SolverenSearchMenuItemInformationTag solverenSearchMenuItemInformationTag) {
              solverenSearchMenuItemInformationTag.Name = menu.Header as string;
              menu.Tag = solverenSearchMenuItemInformationTag;
            }
          }

          if (forceLoadIcon) {
            LoadIcon(menu);
          }

          if (parentMenu != null) {
            parentMenu.Items.Add(menu);
          } else {
            MenuList.Items.Add(menu);
          }
        }
        else if (item is System.Windows.Forms.ToolStripItem solverenToolStripItem) {
          if (solverenToolStripItem is System.Windows.Forms.ToolStripSeparator) {
            //the first top level separator is skipped
            if (!firstSeparator && parentMenu == null && solverenToolStripItem.Name != "ToolsMenuSeparator") {
              firstSeparator = true;
            } else {
              if (parentMenu != null) {
                parentMenu.Items.Add(new Separator());
              } else {
                MenuList.Items.Add(new Separator());
              }
            }
            continue;
          }

          // value sliders are added to the extra content panel
          if (solverenToolStripItem is DentalGUIHelper.ValueSliderForWindowsFormsToolStrip valueSlider) {
            valueSlider.AddValueSliderToPanel(ExtraContentPanel);
            continue;
          }

          //create root items for all the items that the menu has
          if (!(solverenToolStripItem is System.Windows.Forms.ToolStripLabel)) {
            MenuItem rootItem = new MenuItem();

            if (solverenToolStripItem.Tag is SolverenSearchMenuItemInformationTag solverenToolStripItemTag) {
              menuTag = solverenToolStripItemTag;
              rootItem.Tag = solverenToolStripItemTag;
            } else {
              rootItem.Tag = menuTag = new SolverenSearchMenuItemInformationTag(false, solverenToolStripItem.Name);
            }

            // The same separator rule as for menu items applies: text after the separator and one
            // following character becomes the header.
            rootItem.Header = solverenToolStripItem.Text.IsNotNullNorEmpty() && !solverenToolStripItem.Text.Contains(ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator) ? solverenToolStripItem.Text : solverenToolStripItem.Text[(solverenToolStripItem.Text.IndexOf(ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator) + ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator.Length + 1)..];
            rootItem.Icon = solverenToolStripItem.Image;

            rootItem.Command = new RelayCommand(clickEvent => {
              ExecuteCommandForMenuItem(menuTag, () => { solverenToolStripItem.PerformClick(); });
            });

            MenuItemHelper.SetCheckedBackgroundBrush(rootItem, CheckedBackgroundBrush);

            if (forceLoadIcon) {
              LoadIcon(rootItem);
            }

            if (parentMenu != null) {
              parentMenu.Items.Add(rootItem);
            } else {
              MenuList.Items.Add(rootItem);
            }
          }
        }
      }

      // Removes the trailing newline that the label loop always appends.
      if (string.IsNullOrWhiteSpace(SolverenSearchWindowDescriptionText) != true) {
        SolverenSearchWindowDescriptionText = SolverenSearchWindowDescriptionText.TrimEnd('\r', '\n');
      }
      // ShowExtraContentSeparator is computed, so the binding must be told explicitly once header
      // and extra content are final.
      NotifyPropertyChanged("ShowExtraContentSeparator");
    }

    private void Menu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      e.Handled = true;
    }

    private void Menu_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
      MenuItem m = sender as System.Windows.Controls.MenuItem;
      if (m != null) {
        m.IsSubmenuOpen = true;
      }
    }

    private void Menu_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
      MenuItem menu = sender as System.Windows.Controls.MenuItem;
      if (menu != null) {
        // The submenu closes only if the mouse has not returned within the delay. Focusable is
        // turned off around the close and restored afterwards.
        this.Dispatcher.BeginInvokeButDoNotExecuteUntilDelayTimeIsOver(ConfigBase.ApplicationSettings.SolverenSearchWindowCloseSubmenuDelay, () => {
          if (!menu.IsMouseOver) {
            menu.Focusable = false;
            menu.IsSubmenuOpen = false;
            menu.Focusable = true;
          }
        });
      }
    }

    private void ActivateSearchTextBox() {
      try {
        this.SearchTextBox.Focus();
      }
      catch (Exception) {
      }
    }

    private static double ClampNegativeOrNaNValuesToZero(double value) {
      if (double.IsNaN(value) || value < 0) {
        return 0;
      }

      return value;
    }

    private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
      try {
        if (ConfigBase.ApplicationSettings.AutoHeightSolverenSearchWindow) {
          if (System.Windows.Application.Current?.MainWindow != null) {
            var window = Window.GetWindow(this);
            if (window == null) {
              return;
            }
            System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;

            var screen = DentalConfig.Utils.WPFScreen.GetScreenFrom(new Point(point.X, point.Y)) ?? DentalConfig.Utils.WPFScreen.Primary;

            var dpiAwareWorkingArea = GetDpiAwareWorkingArea(screen);
            if (dpiAwareWorkingArea.Height <= 0 || double.IsNaN(dpiAwareWorkingArea.Height)) {
              return;
            }
            // When the window reaches the working-area height, the list heights are capped to what
            // remains. For example, an area of 1040 minus a header of 60, an input of 40, grid
            // margins 8 + 8 and anchor margin 0 gives 924. Negative or NaN results become 0.
            if(window.ActualHeight >= dpiAwareWorkingArea.Height) {
              var headerTextBlockActualHeight = HeaderTextBlock.ActualHeight +
                                      HeaderTextBlock.Margin.Top + HeaderTextBlock.Margin.Bottom;

              var inputActualHeight = InputGrid.ActualHeight +
                                      InputGrid.Margin.Top + InputGrid.Margin.Bottom;

              var margin = 0.0;
              if (IsToolBarMode && this.SolverenSearchWindowAnchorElement != null && this.SolverenSearchWindowAnchorElement.AnchorElement != null) {
                //in case we have an anchor element we have to subtract the margin that may be placed there
                var point1 = this.SolverenSearchWindowAnchorElement.AnchorElement.TranslatePoint(new Point(this.SolverenSearchWindowAnchorElement.AnchorElement.ActualWidth, this.SolverenSearchWindowAnchorElement.AnchorElement.ActualHeight), System.Windows.Application.Current.MainWindow);
                var point2 = new Point(System.Windows.Application.Current.MainWindow.ActualWidth, System.Windows.Application.Current.MainWindow.ActualHeight);

                // The margin is the distance from the anchor's bottom-right corner to the bottom
                // of the main window, which is space the window cannot use.
                margin = point2.Y - point1.Y;
              }

              var searchListBoxMaxHeight = ClampNegativeOrNaNValuesToZero(dpiAwareWorkingArea.Height -
                                          headerTextBlockActualHeight - inputActualHeight -
                                          this.SolverenSearchWindowContentGrid.Margin.Top -
                                          this.SolverenSearchWindowContentGrid.Margin.Bottom - margin);

              this.MenuListScrollViewer.MaxHeight = searchListBoxMaxHeight;
              this.SearchListBox.MaxHeight = searchListBoxMaxHeight;

              // A window still taller than the area after capping is pinned to the area top.
              if(window.ActualHeight > dpiAwareWorkingArea.Height) {
                window.Top = dpiAwareWorkingArea.Top;
              }
            } else {
                KeepWindowInBoundVertically(window, dpiAwareWorkingArea, window.Top + window.ActualHeight);
            }
          }
        }
      } catch (Exception ex) {
        ErrorReporting.HandleException(new Exception("SolverenSearchWindow_SizeChangedException", ex), true);
      }
    }

    /// <summary>
    /// Method that clears the search text, is invoked by clear button
    /// </summary>
    private void ClearText(object o) {
      this.SearchTextBox.ClearValue(System.Windows.Controls.TextBox.TextProperty);
    }

    /// <summary>
    /// Event when the textbox text is changed. Starts timer that filters the items shown according to the text inside SearchText box
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
      var textBox = sender as System.Windows.Controls.TextBox;

      // Every keystroke restarts the timer, so filtering runs only after typing pauses for the
      // configured delay. The interval is read once, when the timer is first created.
      if (textBox != null && textBox.Text.Length > 0) {
        if (_typingTimer == null) {
          _typingTimer = new DispatcherTimer();
          _typingTimer.Interval = new TimeSpan(0, 0, 0, 0, ConfigBase.ApplicationSettings.SolverenSearchWindowTypingDelay);
          _typingTimer.Tick += TypingTimer_Tick;
        }

        _typingTimer.Stop();
        _typingTimer.Start();
      } else {
        // Clearing the text resets the filter immediately without the timer and restores the
        // default view for the current mode.
        FilterText = string.Empty;
        this.SearchListBox.SelectedIndex = -1;
        this.SearchListBox.Visibility = IsToolBarMode ? Visibility.Visible : Visibility.Collapsed;
        this.MenuListScrollViewer.Visibility = IsToolBarMode ? Visibility.Collapsed : Visibility.Visible;

        TextboxHelper.SetClearTextButton(this.SearchTextBox, false);

        UpdateViewAndFilter();
      }
    }

    /// <summary>
    /// Applies the filter once the user has stopped typing
    /// </summary>
    private void TypingTimer_Tick(object sender, EventArgs e) {
      // The timer can still tick after Dispose, so it must not touch the view then.
      if (_isDisposed) {
        return;
      }

      // Stopping here makes the debounce timer one-shot per pause in typing.
      _typingTimer.Stop();

      //there was an exception about SearchTextBox being null occurring during this method
      if (SearchTextBox == null || SearchTextBox.Text.IsNullOrEmpty()) {
        return;
      }

      // Search items are translated lazily on the first filter, in case ContentRendered has not
      // run yet.
      if (!_searchItemsTranslated) {
        TranslateSolverenSearchItems();
      }

      FilterText = SearchTextBox.Text;

      if (!string.IsNullOrWhiteSpace(FilterText)) {
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.SearchTextFilter");
      }

      TextboxHelper.SetClearTextButton(this.SearchTextBox, true);

      UpdateViewAndFilter();
    }

    //bool? persists over the internal checks of exosearchwindow, so it should be perfectly safe for us to use them
    //by doing this we avoid multiple if's and passing filtered out items as arguments multiple times
    private bool? _FilterAllowFuzzySearch;

    public void UpdateViewAndFilter() {
      // FilterItem reads this flag during every Refresh, so it must be set before each Refresh
      // call. The first pass is a plain substring match unless fuzzy matching is configured to run
      // always.
      _FilterAllowFuzzySearch = false;
      if (ConfigBase.ApplicationSettings.SolverenSearchWindowFuzzySearchEnabled && !ConfigBase.ApplicationSettings.SolverenSearchWindowFuzzySearchEnabledOnlyWhenFilterEmpty) {
        _FilterAllowFuzzySearch = true;
      }

      CollectionViewSource.View.Refresh();

      //if fuzzy search is enabled, but only if the standard filters yield no results yet, and if the standard search yielded nothing
      if (ConfigBase.ApplicationSettings.SolverenSearchWindowFuzzySearchEnabled && CollectionViewSource.View.IsEmpty && _FilterAllowFuzzySearch == false) {
        _FilterAllowFuzzySearch = true;
        CollectionViewSource.View.Refresh();
      }

      if (CollectionViewSource.View.IsEmpty == false) {
        //when user has typed nothing: select tab
        if (string.IsNullOrWhiteSpace(this.SearchTextBox.Text)) {
          this.MenuListScrollViewer.Visibility = IsToolBarMode ? Visibility.Collapsed : Visibility.Visible;
          this.SearchListBox.Visibility = IsToolBarMode ? Visibility.Visible : Visibility.Collapsed;
        }
        //when user has typed anything
        else {
          this.SearchListBox.SelectedIndex = 0;
          this.MenuListScrollViewer.Visibility = Visibility.Collapsed;
          this.SearchListBox.Visibility = Visibility.Visible;
        }
      }

      else {
        this.MenuListScrollViewer.Visibility = Visibility.Collapsed;
        this.SearchListBox.Visibility = Visibility.Visible;
      }
    }

    private void FilterItem(object sender, FilterEventArgs e) {
      // The filter is trimmed and compared in lower case. An empty filter or a non-search item is
      // always accepted.
      var filterString = SearchTextBox?.Text.Trim();
      if (!string.IsNullOrEmpty(filterString)) {
        if (e.Item is SolverenSearchItem toolstripItem) {
          var lowercaseFilter = filterString.ToLower();
          var lowercaseToolstripItem = toolstripItem.DisplayName.ToLower();
          bool accepted = lowercaseToolstripItem.Contains(lowercaseFilter);
          if (accepted == false && _FilterAllowFuzzySearch == true) {
            accepted = IsFuzzyMatch(lowercaseFilter, lowercaseToolstripItem, out _);
          }
          e.Accepted = accepted;
          return;
        }
      }

      e.Accepted = true;
    }

    bool IsFuzzyMatch(string searchText, string targetText, out int matchingDistance) {
      var result = StringListUtils.IsStringSimilarityFuzzyMatch(searchText, targetText, compareMidString: true, ignoreExtraCharacters: true, useAlgorithm: true, ConfigBase.ApplicationSettings.SolverenSearchWindowFuzzySearchTypoStrictness);
      var value = result.Item1;
      matchingDistance = result.Item2;
      return value;
    }

    /// <summary>
    /// Method that handles keypresses in the search window
    /// If Escape is pressed, closes the window; Enter executes the selected item
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SolverenSearchWindow_PreviewKeyDown(object sender, KeyEventArgs e) {
      // Escape closes the window but does not return, so the switch below still raises
      // SearchItemSelectionChangedEvent when the list is visible.
      if (e.Key == Key.Escape) {
        CloseAnySolverenSearchWindow();
      }

      if (this.SearchListBox.IsVisible == false) {
        return;
      }

      if (e.Key == Key.Enter && this.SearchListBox.ItemsSource != null && this.SearchListBox.Items.Count > 0) {
        // Enter with nothing selected runs the first item in the view.
        if (this.SearchListBox.SelectedItem == null) {
          this.SearchListBox.SelectedItem = this.SearchListBox.Items[0];
        }

        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.SearchTextEnterKey");

        // The anchor toggle button is disabled for the duration of the call and re-enabled
        // afterwards. Null sender and args make the handler use SelectedItem.
        EnableAnchorElement(disableInstead: true);
        SearchListBox_PreviewMouseLeftButtonUp(null, null);
        EnableAnchorElement(disableInstead: false);

        e.Handled = true;
        return;
      }

      // Shift+Tab is handled before the switch because the Key.Tab case there would move forward.
      // Both directions wrap around at the ends of the list.
      if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) {
        if (!this.SearchListBox.Items.MoveCurrentToPrevious()) {
          this.SearchListBox.Items.MoveCurrentToLast();
        }
        e.Handled = true;
        return;
      }

      switch (e.Key) {
        case Key.Tab:
        case Key.Down:
          if (!this.SearchListBox.Items.MoveCurrentToNext()) {
            this.SearchListBox.Items.MoveCurrentToFirst();
          }
          break;
        case Key.OemBackTab:
        case Key.Up:
          if (!this.SearchListBox.Items.MoveCurrentToPrevious()) {
            this.SearchListBox.Items.MoveCurrentToLast();
          }
          break;
        case Key.Escape:
          if (this.SearchItemSelectionChangedEvent != null) {
            this.SearchItemSelectionChangedEvent();
          }
          break;
        default:
          e.Handled = false;
          return;
      }

      e.Handled = true;
    }

    /// <summary>
    /// Event that handles when an item from the listbox is chosen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SearchListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      var toolstripItem = this.SearchListBox.SelectedItem as SolverenSearchItem;

      if (toolstripItem != null) {
        if (this.SearchItemSelectionChangedEvent != null) {
          this.SearchItemSelectionChangedEvent();
        }

        SolverenSearchItem itemForCheckedButton = toolstripItem;

        // For a real click, the item under the pointer is preferred. Clicks on elements whose
        // DataContext is not an item, such as group headers, fall back to SelectedItem.
        if (sender != null && e != null) {
          //prefer the item that was actually clicked
          var clickedElement = e.OriginalSource as FrameworkElement;
          if (clickedElement != null) {
            var solverenSearchItem = clickedElement.DataContext as SolverenSearchItem;
            if (solverenSearchItem != null) {
              itemForCheckedButton = solverenSearchItem;
            }
          }
        }

        ExecuteCommandForSolverenSearchItem(itemForCheckedButton);
      }
    }

    /// <summary>
    /// This function executes a command relayed between the standard search window list of commands
    /// It logs the usage of the function usage, increasing the display order of the function
    /// </summary>
    /// <param name="solverenSearchItem">The search item whose command is executed</param>
    public void ExecuteCommandForSolverenSearchItem(SolverenSearchItem solverenSearchItem) {
      // The function identifier is used for logging when present, otherwise the item name.
      string id = solverenSearchItem.InternalIdentifierOfFunction;
      if (string.IsNullOrWhiteSpace(id)) {
        id = solverenSearchItem.Name;
      }

      try {
        ErrorReporting.AddSessionEvent($"SolverenSearchWindow.ExecuteCommand(Id={id}, FilterText={FilterText})");
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteCommand");
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteCommand.Id." + id);
        if (!string.IsNullOrWhiteSpace(FilterText)) {
          SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteCommand.UsedFilter");
        }
        solverenSearchItem.ClickCommand.Execute(null);
        // The recent list is updated only when the command did not throw.
        UpdateRecentSearchFile(solverenSearchItem.Name);
        UncheckAnchorElement();
      } catch (Exception e) {
        // Cancellations are recorded as session events only and are not reported as exceptions.
        if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(e, true)) {
          ErrorReporting.AddSessionEvent($"SolverenSearchWindowExecuteCommandCancelled(CommandId={id})");
        } else {
          ErrorReporting.AddSessionEvent($"SolverenSearchWindowExecuteCommandCrashed(CommandId={id})");
          ErrorReporting.HandleException(new Exception("SolverenSearchWindowExecuteCommandException", e), true, $"CommandId={id}");
        }
      }
    }

    /// <summary>
    /// This function executes a command relayed between the standard search window list of commands
    /// It logs the usage of the function usage, increasing the display order of the function
    /// </summary>
    /// <param name="menuTag">The menu tag used for logging purposes</param>
    /// <param name="action">Action performed by this menuitem command</param>
    public void ExecuteCommandForMenuItem(SolverenSearchMenuItemInformationTag menuTag, Action action) {
      // The window is closed before the action runs, with mouse interaction assumed, so the owner
      // window is reactivated and the search window is gone before the command executes.
      CloseThisSolverenSearchWindow(assumeMouseInteractionWithSolverenSearchWindowCausedClosing: true);

      string id = menuTag.InternalIdentifierOfFunction;
      if (string.IsNullOrWhiteSpace(id)) {
        id = menuTag.Name;
      }

      try {
        ErrorReporting.AddSessionEvent($"SolverenSearchWindow.ExecuteMenuItem(Id={id}, FilterText={FilterText})");
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteMenuItem");
        SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteMenuItem.Id." + id);
        if (!string.IsNullOrWhiteSpace(FilterText)) {
          SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ExecuteMenuItem.UsedFilter");
        }
        action();
      } catch (Exception e) {
        if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(e, true)) {
          ErrorReporting.AddSessionEvent($"SolverenSearchWindowExecuteMenuItemCancelled(CommandId={id})");
        } else {
          ErrorReporting.AddSessionEvent($"SolverenSearchWindowExecuteMenuItemCrashed(CommandId={id})");
          ErrorReporting.HandleException(new Exception("SolverenSearchWindowExecuteMenuItemException", e), true, $"CommandId={id}");
        }
      }
    }

    /// <summary>
    /// Adds item name to recents by updating the xml file if innerText is not there
    /// </summary>
    /// <param name="itemName">name of the item to be incremented</param>
    private void UpdateRecentSearchFile(string itemName) {
      this._recentSearchList.Add(itemName);

      if (this._recentSearchList.Count <= 0) {
        return;
      }

      // if we don't have recent search path, create it
      if (Directory.Exists(_pathToSaveRecentSearches) == false) {
        Directory.CreateDirectory(_pathToSaveRecentSearches);
      }

      try {
        // Entries are removed until the count fits the configured maximum. A maximum of 0 or less
        // empties the set and writes an empty root element.
        while (this._recentSearchList.Count > ConfigBase.ApplicationSettings.SolverenSearchWindowRecentSearchMaxItemsCount) {
          this._recentSearchList.Remove(this._recentSearchList.ToList().FirstOrDefault());
        }

        var xDoc = new XElement("SolverenSearchWindow");
        foreach (string key in this._recentSearchList) {
          // XmlConvert.EncodeName turns arbitrary item names, including ones with spaces or
          // leading digits, into valid XML element names. GetRecentSearchFromFile reverses this
          // with DecodeName, so the two calls must stay paired or stored names will not match item
          // names on reload.
          var singleItem = new XElement(XmlConvert.EncodeName(key));

          xDoc.Add(singleItem);
        }
        xDoc.Save(this._recentSearchesFileName);
      } catch (Exception ex) {
        ErrorReporting.HandleException(new Exception("SolverenSearchWindowUpdateRecentSearchFileException", ex), true);
      }
    }

    /// <summary>
    /// Entries from the file are merged into the in-memory set, so the result is the union of the
    /// file and picks made in this session.
    /// </summary>
    private List<string> GetRecentSearchFromFile() {
      if (File.Exists(this._recentSearchesFileName)) {
        var xDoc = XDocument.Load(this._recentSearchesFileName);
        var xRoot = xDoc.Root;
        foreach (XElement item in xRoot.Elements()) {
          var name = XmlConvert.DecodeName(item.Name.ToString());

          this._recentSearchList.Add(name);
        }
      }

      return this._recentSearchList.ToList();
    }

    public static Window FindAnySolverenSearchWindow() {
      return (System.Windows.Application.Current?.MainWindow != null) ? DentalToolWindowBase.IsToolWindowOpen(typeof(SolverenSearchWindow), System.Windows.Application.Current.MainWindow) : null;
    }

    public static Window CloseAnySolverenSearchWindow() {
      var window = FindAnySolverenSearchWindow();
      if (window == null) {
        return null;
      }

      // If the host window holds something other than a search window, the window is still closed
      // and emptied.
      var thisSolverenSearchWindow = window.Content as SolverenSearchWindow;
      if (thisSolverenSearchWindow != null) {
        thisSolverenSearchWindow.CloseThisSolverenSearchWindow(window);
      } else {
        Trace.Assert(window.Content == null, "SolverenSearchWindow was expected to be the Window.Content (or already empty)");

        window.Close();
        window.Content = null;
      }
      return window;
    }

    public bool CloseThisSolverenSearchWindowDelayStarted { get { return _CloseThisSolverenSearchWindowDelayStarted; } }
    public bool CloseThisSolverenSearchWindowStarted { get { return _CloseThisSolverenSearchWindowStarted; } }

    private bool _CloseThisSolverenSearchWindowDelayStarted = false;
    private bool _CloseThisSolverenSearchWindowStarted = false;

    /// <summary>
    /// Closes the SolverenSearchWindow and destroys its content and parent window proper
    /// </summary>
    /// <param name="myOwnKnownWindow">this window's known Window parent (if not assigned it will be acquired using Window.GetWindow())</param>
    /// <param name="assumeMouseInteractionWithSolverenSearchWindowCausedClosing">if mouse interactions with SolverenSearchWindow is assumed to be caused closing the window (if not assigned it will be acquired using this.IsMouseOver)</param>
    /// <param name="delayMilliSeconds">If the closing of the SolverenSearchWindow shuold be delayed</param>
    public void CloseThisSolverenSearchWindow(Window myOwnKnownWindow = null, bool? assumeMouseInteractionWithSolverenSearchWindowCausedClosing = null, int delayMilliSeconds = 0) {

      // Makes closing idempotent. Once a real close has begun, later calls from Deactivated,
      // LocationChanged, the hook or Escape return immediately.
      if (CloseThisSolverenSearchWindowStarted) {
        return;
      }

      var window = myOwnKnownWindow ?? Window.GetWindow(this);
      if (window == null) {
        return;
      }

      var thisSolverenSearchWindow = window.Content as SolverenSearchWindow;

      System.Diagnostics.Trace.Assert(window.Content == null || thisSolverenSearchWindow.Content != null, "SolverenSearchWindow was expected to be the Window.Content (or already empty)");

      bool mouseInteractionCausedClosing = assumeMouseInteractionWithSolverenSearchWindowCausedClosing ?? thisSolverenSearchWindow?.IsMouseOver ?? false;

      if (_isDisposed == false && thisSolverenSearchWindow != null && delayMilliSeconds > 0 && ConfigBase.HasHardShutdownStarted == false && this.Dispatcher != null) {
        // Only one delayed close is scheduled, even when several close events fire within the
        // delay. The rescheduled call passes no delay, so it closes immediately when it runs.
        if (_CloseThisSolverenSearchWindowDelayStarted) {
          return;
        }
        _CloseThisSolverenSearchWindowDelayStarted = true;
        ErrorReporting.AddSessionEvent("SolverenSearchWindowClosingSoon");
        this.Dispatcher.BeginInvokeButDoNotExecuteUntilDelayTimeIsOver(delayMilliSeconds, () => { CloseThisSolverenSearchWindow(myOwnKnownWindow, assumeMouseInteractionWithSolverenSearchWindowCausedClosing); });
        return;
      }
      ErrorReporting.AddSessionEvent("SolverenSearchWindowClosingNow");
      SolverenAppInfo.StatisticsLogUsage("SolverenSearchWindow.ClosingNow");

      _CloseThisSolverenSearchWindowStarted = true;

      thisSolverenSearchWindow?.SetEvents(false);

      // Close is skipped when a PositionRememberingWindow is already inside its Closing event,
      // since calling Window.Close while the window is closing throws in WPF.
      if (window is not PositionRememberingWindow positionRememberingWindow || positionRememberingWindow.IsClosingEventRunning == false) {
        window.Close();
      }

      // The control is disposed and detached from its host window after Close, so the host no
      // longer references it.
      thisSolverenSearchWindow?.Dispose();
      window.Content = null;

      // Activation is handed back only when the close was caused by interaction with this window
      // and no hard shutdown is running. The owner is used, or the main window if the owner is not
      // visible.
      if (thisSolverenSearchWindow != null && mouseInteractionCausedClosing && ConfigBase.HasHardShutdownStarted == false) {
        var anyOtherActiveVisibleWindow = System.Windows.Application.Current.Windows.OfType<Window>().Where(x => x.IsActive && x.Visibility != Visibility.Visible).FirstOrDefault();
        if (anyOtherActiveVisibleWindow == null) {
          Window windowToBeActivated = this.OwnerMainWindow;
          if (windowToBeActivated.Visibility != Visibility.Visible) {
            windowToBeActivated = System.Windows.Application.Current?.MainWindow;
          }
          windowToBeActivated.Activate();
        }
      }

      UncheckAnchorElement();
    }

    public void UncheckAnchorElement() {
      if (SolverenSearchWindowAnchorElement?.AnchorElement is System.Windows.Controls.Primitives.ToggleButton toggleButton) {
        toggleButton.IsChecked = false;
      }
    }

    public void EnableAnchorElement(bool disableInstead = false) {
      if (SolverenSearchWindowAnchorElement?.AnchorElement is System.Windows.Controls.Primitives.ToggleButton toggleButton) {
        toggleButton.IsEnabled = !disableInstead;
      }
    }

    /// <summary>
    /// set the events on or off according to bool
    /// </summary>
    /// <param name="onOff">whether the events are on or off</param>
    public void SetEvents(bool onOff, System.Windows.Window myWindow = null) {
      // The host window is found if not given. Turning events on requires a host; turning them off
      // tolerates none.
      if (myWindow == null) {
        myWindow = Window.GetWindow(this);
      }

      if (onOff && myWindow == null) {
        throw new ArgumentNullException(nameof(myWindow));
      }

      if (myWindow != null) {
        // Each handler is removed before it is optionally re-added, so repeated calls never
        // double-subscribe.
        myWindow.SizeChanged -= SolverenSearchWindow_SizeChanged;
        if (onOff)
          myWindow.SizeChanged += SolverenSearchWindow_SizeChanged;

        myWindow.Deactivated -= SolverenSearchWindow_Deactivated;
        if (onOff)
          myWindow.Deactivated += SolverenSearchWindow_Deactivated;

        myWindow.ContentRendered -= SolverenSearchWindow_ContentRendered;
        if (onOff)
          myWindow.ContentRendered += SolverenSearchWindow_ContentRendered;
      }

      var window = OwnerMainWindow;
      if (window != null) {
        window.PreviewMouseDown -= MainWindow_PreviewMouseDown;
        if (onOff) {
          window.PreviewMouseDown += MainWindow_PreviewMouseDown;
        }

        window.LocationChanged -= MainWindow_DoCloseEvents;
        if (onOff) {
          window.LocationChanged += MainWindow_DoCloseEvents;
        }

        window.SizeChanged -= MainWindow_DoCloseEvents;
        if (onOff) {
          window.SizeChanged += MainWindow_DoCloseEvents;
        }

        window.Deactivated -= MainWindow_DoCloseEvents;
        if (onOff) {
          window.Deactivated += MainWindow_DoCloseEvents;
        }

        window.Activated -= MainWindow_DoCloseEvents;
        if (onOff) {
          window.Activated += MainWindow_DoCloseEvents;
        }
      }

      //if events are off, remove the typing timer
      if (onOff == false) {
        // Turning events off also stops the debounce timer so no filter runs after closing.
        DestroyTypingTimer();
      }
    }

    /// <summary>
    /// Method that populates the searchbox after it is rendered - so the menu gets to look properly
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SolverenSearchWindow_ContentRendered(object sender, EventArgs e) {
      //populate the items inside
      if (this.IsToolBarMode == false) {
        // Population happens after the first render so the menu has its final layout. The window
        // stays hidden until this point.
        TranslateMenuItems(MenuList.Items);
      } else {
        //needs to be called, because the icons need to be found before the window is translated
        TranslateSolverenSearchItems();
        BizzySpinner.Visibility = Visibility.Collapsed;
        UpdateViewAndFilter();
      }

      this.Visibility = Visibility.Visible;

      ActivateSearchTextBox();

      // Clearing this flag lets SizeChanged re-place the window again. The first placement happens
      // only once.
      PlaceSolverenSearchWindowEventIsRunning = false;

      if (PlaceSolverenSearchWindowDone == false) {
        PlaceSolverenSearchWindow(sender as System.Windows.Window);
      }
    }

    /// <summary>
    /// Translates the menu items in the ribbon
    /// </summary>
    /// <param name="menuItems"></param>
    private void TranslateMenuItems(ItemCollection menuItems) {
      using (new BenchmarkToken("SolverenSearchWindow: MenuItems inside SolverenSearchWindow translated & icon for them generated")) {

        foreach (var item in menuItems) {
          if (item is MenuItem menuItem) {
            // The icon is loaded before the header is replaced by its translation, because
            // LoadIcon looks the icon up by the untranslated header text. Swapping these steps
            // would make icon lookups use translated strings.
            LoadIcon(menuItem);
            if (menuItem.HasItems) {
              TranslateMenuItems(menuItem.Items);
            }
            var headerStr = menuItem.Header as string;
            if (string.IsNullOrWhiteSpace(headerStr) == false) {
              if (headerStr.EndsWith(".Plural")) {
                string headerStrWithOutPost = headerStr.Substring(0, headerStr.Length - 7);
                menuItem.Header = ConfigBase.Translation.GetBestTranslationOrLast(headerStr, headerStrWithOutPost);
              } else if (menuItem.Name.IsNotNullNorEmpty()) {
                menuItem.Header = ConfigBase.Translation[this.Name];
              } else {
                var menuTag = menuItem.Tag as SolverenSearchMenuItemInformationTag;
                if (menuTag != null && StringExtension.IsNotNullNorEmpty(menuTag.Name) && menuTag.Name.Contains(TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX) == false) {
                  menuItem.Header = ConfigBase.Translation[menuTag.Name];
                } else {
                  menuItem.Header = ConfigBase.Translation[headerStr];
                }
              }
            }
          }
        }

        this.BizzySpinner.Visibility = Visibility.Collapsed;

        if (this.IsToolBarMode == false) {
          this.MenuListScrollViewer.Visibility = Visibility.Visible;
        }
        // Tags are restored once translation has used them. The list is set to null, so later
        // calls do nothing.
        RestoreToolStripOriginalTag();
      }
    }

    /// <summary>
    /// Translates the search items of the toolbar mode
    /// </summary>
    private void TranslateSolverenSearchItems() {
      if (SolverenSearchItemsList.Count == 0) {
        return;
      }

      foreach (var item in SolverenSearchItemsList) {
        // The icon is loaded before DisplayName is rewritten, so the icon lookup is independent of
        // the translated text.
        LoadIcon(item);
        var name =item.Name;
        if (string.IsNullOrWhiteSpace(name) == false && item.DisplayName.Contains(ConfigBase.ApplicationSettings.SolverenSearchItemAndSubItemCharacterSeparator) == false) {
          // subtracts the postfix so that the translation is whole
          if (name.EndsWith(".Plural")) {
            string nameWithoutPostFix = name.Substring(0, name.Length - 7);
            item.DisplayName = ConfigBase.Translation.GetBestTranslationOrLast(name, nameWithoutPostFix);
          }
          //in case of menu entries the plural entry doesnt get properly translated
          else if (name.Contains(TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX) == false) {
            if (name.Contains("MenuEntry")) {
              string nameWithoutPostFix = name.Contains("Plural") ? name.Substring(0, name.Length - 7) : string.Empty;
              item.DisplayName = StringExtension.IsNullOrEmpty(nameWithoutPostFix) ? ConfigBase.Translation.GetBestTranslationOrLast(name, name + ".Plural") : ConfigBase.Translation.GetBestTranslationOrLast(name, nameWithoutPostFix);
            }
            //titles or value slider's tooltips are translated as is
            else {
              item.DisplayName = ConfigBase.Translation[name];
            }
          }
        }
      }

      _searchItemsTranslated = true;

      RestoreToolStripOriginalTag();
    }
    private bool _searchItemsTranslated = false;

    public void AddToolStripItemToToolStripItemsWithTagList(System.Windows.Forms.ToolStripItem item) {
      if (ToolStripItemsWithTag == null) {
        ToolStripItemsWithTag = new List<System.Windows.Forms.ToolStripItem>();
      }

      ToolStripItemsWithTag.Add(item);
    }

    /// <summary>
    /// This method retains the original tags for ToolStripItems modified by the SolverenSearchWindow
    /// This affects values such as ToolTips, which will have their tag values replaced with the invariant culture value instead
    /// </summary>
    private void RestoreToolStripOriginalTag() {
      // Each tag that was replaced by a search tag gets its OriginalTag back. Tags that are not
      // search tags are left unchanged.
      if (EnumerableExtensions.EnumerableExtensions.IsNullOrEmpty(ToolStripItemsWithTag)) {
        return;
      }

      foreach (var itemWithTag in ToolStripItemsWithTag) {
        if (itemWithTag.Tag is SolverenSearchMenuItemInformationTag currentOriginalTag) {
          itemWithTag.Tag = currentOriginalTag.OriginalTag;
        }
      }

      // Setting the list to null makes the restore run only once per window.
      this.ToolStripItemsWithTag = null;
    }

    /// <summary>
    /// Loads the icon for the menu item or the SolverenSearchItem tag and sets it as the embedded image inside the SolverenSearchMenuItemInformationTag tag attached to the MenuItem
    /// First checks the values inside the stock icon library, if not, it goes to the tag of the menuitem
    /// </summary>
    /// <param name="o">a MenuItem or an SolverenSearchItem</param>
    private void LoadIcon(object o) {
      // Exactly one of these casts is expected to succeed. A null or whitespace key from either
      // returns early without touching the icon.
      MenuItem menuItem = o as MenuItem;
      SolverenSearchItem solverenItem = o as SolverenSearchItem;

      string iconKeyInStockLibraryOrTextDemand = string.Empty;

      var buttonText = menuItem is not null ? menuItem.Header as string : solverenItem is not null ? solverenItem.Name : string.Empty;
      if (string.IsNullOrWhiteSpace(buttonText)) {
        return;
      }

      //use text from library
      Bitmap iconBitmap = ConfigBase.Icon.GetBitmap(buttonText, scalePixelGraphicsAccordingToDisplayDPI: true, _setting.DpiScaleOfScreen);

      //if no icon is found, check the menu item for a suitable tag
      if (iconBitmap == null && menuItem is not null) {
        var currentTag = menuItem.Tag as SolverenSearchMenuItemInformationTag;
        // Tag names containing "Plural" are not used for icon lookup. The
        // translate-instead-of-name postfix is stripped before looking the name up in the stock
        // library.
        if (currentTag != null && currentTag.IsIconGenerated == false && string.IsNullOrWhiteSpace(currentTag.Name) == false && currentTag.Name.Contains("Plural") == false) {
          string name = currentTag.Name.Contains(TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX) ? currentTag.Name.Replace(TRANSLATE_TEXT_INSTEAD_NAME_POSTFIX, null) : currentTag.Name;
          iconBitmap = ConfigBase.Icon.GetBitmap(name, scalePixelGraphicsAccordingToDisplayDPI: true, _setting.DpiScaleOfScreen);
          iconKeyInStockLibraryOrTextDemand = name;
        }
      }

      Image image = null;
      string withoutPlural = null;
      // ".Plural" is 7 characters, so "Tooth.Plural" becomes "Tooth" as a fallback icon key.
      if (buttonText.EndsWith(".Plural")) {
        withoutPlural = buttonText.Substring(0, buttonText.Length - 7);
      }
      if (iconBitmap is null && string.IsNullOrWhiteSpace(withoutPlural) is false) {
        //use text from library
        iconBitmap = ConfigBase.Icon.GetBitmap(withoutPlural, scalePixelGraphicsAccordingToDisplayDPI: true, _setting.DpiScaleOfScreen);
      }

      //if no icon is found, default to the menuitem
      if (iconBitmap == null) {
        if (solverenItem != null && solverenItem.DisplayIcon != null) {
          // An item whose icon was already generated keeps it, which avoids re-processing the same
          // icon on every translation pass.
          if (solverenItem.IsIconGenerated == true) {
            return;
          }
          iconBitmap = new Bitmap(solverenItem.DisplayIcon);
        } else if (menuItem != null) {
          var drawingImage = menuItem.Icon as System.Drawing.Image;
          if (drawingImage != null) {
            iconBitmap = new Bitmap(drawingImage);

            //special case: if the original icon was generated in the MenuItem's tag, do everything that the stockIcon method would do
            var currentOriginalTag = menuItem.Tag as SolverenSearchMenuItemInformationTag;
            // Generated icons are converted to a WPF Image as they are, without margin, colour or
            // frame processing.
            if (currentOriginalTag != null && currentOriginalTag.IsIconGenerated == true) {
              using (var memoryStream = new MemoryStream()) {
                // Save to a memory stream...
                iconBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
                // Rewind the stream...
                memoryStream.Position = 0;
                // Tell the WPF image to use this stream...
                var bitmapImg = new BitmapImage();
                bitmapImg.BeginInit();
                // OnLoad decodes the whole stream during EndInit, which is required because the
                // MemoryStream is disposed when the using block ends.
                bitmapImg.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImg.StreamSource = memoryStream;
                bitmapImg.EndInit();
                image = new Image();
                image.Source = bitmapImg;
              }
              menuItem.Icon = image;
              return;
            }
          }
        }
      }

      //only load icons if the icon bitmap isnt null
      if (iconBitmap != null) {
        var overriddenIcon = iconBitmap;

        //if true, translate the icons state
        Bitmap translatedIconCache = null;
        if (_setting.MenuItemImageUseCache) {
          // The cache is static and shared by all instances, so access is locked. It is keyed by
          // the source bitmap object, not by icon name.
          lock (_translateToolstripBitmapCache) {
            _translateToolstripBitmapCache.TryGetValue(overriddenIcon, out translatedIconCache);
          }
        }
        //icons found through the menu tag are not taken from the cache
        if (translatedIconCache != null && StringExtension.IsNullOrEmpty(iconKeyInStockLibraryOrTextDemand)) {
          overriddenIcon = translatedIconCache;
        } else {
          var previousBitmap = iconBitmap;
          if (iconBitmap != null && this._itemHeight > 0) {
            // This pads the icon so it is centred in a square of at least the item height. For
            // example, an item height of 20 and an icon 16 wide gives a square of 20 and a margin
            // of (20 - 16) / 2 = 2. An icon 20 or wider gets no margin.
            var cachedOriginalSquareSize = Math.Max(this._itemHeight, iconBitmap.Width);
            int margin = (cachedOriginalSquareSize - iconBitmap.Width) / 2;
            if (margin > 0) {
              overriddenIcon = ConfigBase.Icon.AddMarginToIcon(iconBitmap, margin, 0, 0, 0);
            }
          }

          if (overriddenIcon != null && this._setting.ColorizeMenuIcons) {
            overriddenIcon = ConfigBase.Icon.ColorizeIcon(overriddenIcon, ConfigBase.ColorParams.GetColorFromXamlOrConfig("MenuIconColor"));
          }

          if (overriddenIcon != null && this._setting.MenuIconFrameColorCount > 0) {
            var frameColorNameToUse = withoutPlural ?? buttonText;
            if (StringExtension.IsNotNullNorEmpty(iconKeyInStockLibraryOrTextDemand)) {
              frameColorNameToUse = iconKeyInStockLibraryOrTextDemand;
            }
            var frameColor = ConfigBase.ColorParams.GetIconColor(
              frameColorNameToUse,
              this._setting.MenuIconFrameColorCount,
              this._setting.MenuColorsDarkThemeTargetContrast,
              this._setting.ToolStripDropDownBackground
            ).GetValueOrDefault();

            if ((this._setting.ColorizeMenuIconFrames))
              overriddenIcon = ConfigBase.Icon.AddFrameToIcon(overriddenIcon, this._setting.MenuIconFrameWidth, frameColor, this._setting.InvertIconsInMenu);

            //recolor the background picture after the frame
            if (this._setting.RecolorMenuIcons) {
              overriddenIcon = ConfigBase.Icon.RecolorIcon(overriddenIcon, frameColor);
            }
            else {
              overriddenIcon = ConfigBase.Icon.ColorizeIcon(overriddenIcon, frameColor);
            }
          }

          // The original bitmap (previousBitmap), not the padded or colorized one, is the cache
          // key, so the next lookup with the same source bitmap finds the processed result.
          if (this._setting.MenuItemImageUseCache && overriddenIcon != null) {
            lock (_translateToolstripBitmapCache) {
              _translateToolstripBitmapCache[previousBitmap] = overriddenIcon;
            }
          }
        }

        //this is being used for listboxes
        if (solverenItem != null) {
          solverenItem.DisplayIcon = overriddenIcon;
          //this is being used for menus
        } else if (menuItem is not null) {
          using (var memoryStream = new MemoryStream()) {
            // Save to a memory stream...
            overriddenIcon.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            // Rewind the stream...
            memoryStream.Position = 0;
            // Tell the WPF image to use this stream...
            var bitmapImg = new BitmapImage();
            bitmapImg.BeginInit();
            // OnLoad is needed here as well, because the stream is disposed right after EndInit.
            bitmapImg.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImg.StreamSource = memoryStream;
            bitmapImg.EndInit();
            image = new Image();
            image.Source = bitmapImg;
          }
          menuItem.Icon = image;
        }
      }
    }

    #region Move SolverenSearch

    /// <summary>
    /// If the specific SolverenSearchWindow is placed, this variable will report true
    /// </summary>
    public bool PlaceSolverenSearchWindowDone { get { return _PlaceSolverenSearchWindowDone > 0; } }
    private int _PlaceSolverenSearchWindowDone = 0;

    /// <summary>
    /// Sets SolverenSearchWindow if SolverenSearchWindow size is changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SolverenSearchWindow_SizeChanged(object sender, SizeChangedEventArgs e) {

      // The window is re-placed on resize only after the first placement and not while a placement
      // is in progress, which avoids re-entering from the size change caused by placing.
      if (this.Visibility == Visibility.Visible && PlaceSolverenSearchWindowDone && PlaceSolverenSearchWindowEventIsRunning == false) {
        PlaceSolverenSearchWindow(sender as System.Windows.Window);
      }

    }

    /// <summary>
    /// true if this window contains event locks for changes to its location so if you set the window position, it will not wait for mouse position
    /// </summary>
    private bool PlaceSolverenSearchWindowEventIsRunning = false;

    public void PlaceSolverenSearchWindow(System.Windows.Window myWindowIfKnown=null) {
      var window = myWindowIfKnown ?? Window.GetWindow(this);
      if (window == null) {
        return;
      }

      bool firstPlacement = PlaceSolverenSearchWindowDone == false;

      // A using statement with null is allowed, so the hourglass and benchmark apply only to the
      // first placement.
      using (firstPlacement ? new HourGlassHolder() : null) {
        using (firstPlacement ? new BenchmarkToken($"SolverenSearchWindow: PlaceSolverenSearchWindow(PlacedBefore={_PlaceSolverenSearchWindowDone})") : null) {
          if (SolverenSearchWindowAnchorElement != null && SolverenSearchWindowAnchorElement.AnchorElement != null) {
            MoveSolverenSearchWindowToAnchorElement(window, SolverenSearchWindowAnchorElement.AnchorElement);
          } else {
            //get the mouse position and place the SolverenSearchWindow accordingly
            PlaceSolverenSearchWindowEventIsRunning = true;
            // The counter is incremented here only for mouse placement.
            // MoveSolverenSearchWindowToAnchorElement increments it itself.
            CalculateWindowPositionUsingMousePosition(window);
            _PlaceSolverenSearchWindowDone++;
          }
        }
      }
    }

    /// <summary>
    /// place the window where the mouse is
    /// can only be called with mouse in MainWindow!
    /// </summary>
    /// <param name="dtw">the Window relative to which the new position will be calculated</param>
    public void CalculateWindowPositionUsingMousePosition(System.Windows.Window dtw) {
      // The window is hidden while it moves between screens and is clamped, so intermediate
      // positions are not shown.
      dtw.Opacity = 0;

      System.Drawing.Point point = System.Windows.Forms.Control.MousePosition;

      var screen = DentalConfig.Utils.WPFScreen.GetScreenFrom(new Point(point.X, point.Y));

      // The mouse position is in physical pixels and is divided by the screen's scale. For
      // example, 3000 px at a scale of 1.5 gives a Left of 2000.
      var mouseDpiAwareX = point.X / screen.DpiScaleFactor.DpiScaleX;
      dtw.Left = mouseDpiAwareX;

      //must not trigger width=... when we only want to know which screen we will move to
      if (screen.Equals(WPFScreen.GetScreenFrom(dtw)) == false) {
        WPFScreen.SetWindowScreen(dtw, screen, false);
      }

      var dpiAwareWorkingArea = GetDpiAwareWorkingArea(screen);

      var mouseDpiAwareY = point.Y / screen.DpiScaleFactor.DpiScaleY;
      dtw.Top = mouseDpiAwareY;

      double windowBottom = dtw.Top + dtw.ActualHeight;
      double windowRight = mouseDpiAwareX + dtw.ActualWidth;

      KeepWindowInBoundVertically(dtw, dpiAwareWorkingArea, windowBottom);
      KeepWindowInBoundHorizontally(dtw, dpiAwareWorkingArea, mouseDpiAwareX, windowRight);

      dtw.Opacity = 1;
    }

    private void KeepWindowInBoundVertically(Window dtw, Rect dpiAwareWorkingArea, double bottomLeft) {
      //if part of the window at the bottom goes outside of the working area of the current display, move the window up
      if (bottomLeft >= dpiAwareWorkingArea.Height) {
        dtw.Top = Math.Max(dtw.Top - dtw.ActualHeight, dpiAwareWorkingArea.Y);
      }

      // A window at least as tall as the area is pinned to the area top.
      if (dtw.ActualHeight >= dpiAwareWorkingArea.Height) {
        dtw.Top = dpiAwareWorkingArea.Y;
      }
    }

    private void KeepWindowInBoundHorizontally(Window dtw, Rect dpiAwareWorkingArea, double topLeft, double topRight) {
      //if part of the window at the right goes outside of the working area of the current display, move the window left
      if (topRight > dpiAwareWorkingArea.Right) {
        dtw.Left = Math.Max(topLeft - dtw.ActualWidth, dpiAwareWorkingArea.Left);
      }

      //if part of the window at the left goes outside of the working area of the current display, move the window right
      if (dtw.Left < dpiAwareWorkingArea.Left) {
        dtw.Left = dpiAwareWorkingArea.Left;
      }
    }

    private Rect GetDpiAwareWorkingArea(System.Windows.Window window) {
      var screen = window == null || WPFScreen.GetScreenFrom(window) == null ? WPFScreen.Primary : WPFScreen.GetScreenFrom(window);
      return GetDpiAwareWorkingArea(screen);
    }

    public Rect GetDpiAwareWorkingArea(WPFScreen screen) {
      var workingArea = screen.WorkingArea;
      var dpiAwareWorkingArea = new Rect(workingArea.X / screen.DpiScaleFactor.DpiScaleX,
        workingArea.Y / screen.DpiScaleFactor.DpiScaleY, workingArea.Width / screen.DpiScaleFactor.DpiScaleY,
        workingArea.Height / screen.DpiScaleFactor.DpiScaleY);
      return dpiAwareWorkingArea;
    }

    /// <summary>
    /// Move the SolverenSearchWindow to the right of the specified FrameworkElement.If none is specified, gets the SolverenSearchAnchorElement
    /// </summary>
    /// <param name="myWindowIfKnown">the Window that is the SolverenSearchWindow's Content's Window owner</param>
    /// <param name="anchorElement">anchor element to be positioned relative to</param>
    public void MoveSolverenSearchWindowToAnchorElement(System.Windows.Window myWindowIfKnown=null, System.Windows.FrameworkElement anchorElement = null) {

      if (anchorElement == null && this.SolverenSearchWindowAnchorElement?.AnchorElement == null) {
        return;
      }

      var dtw = (myWindowIfKnown ?? Window.GetWindow(this)) as DentalToolWindowBase;
      if (dtw == null) {
        return;
      }

      var requestedSolverenSearchWindowSize = new Point(dtw.ActualWidth, dtw.ActualHeight);
      var pos = GetAnchorElementWindowPosition(anchorElement, requestedSolverenSearchWindowSize);

      //place the window
      dtw.Left = pos.Left + this.SolverenSearchWindowAnchorElement.HorizontalOffset;
      // The window sits above the anchor position but never above the top of its working area.
      // This requires a DentalToolWindowBase host; other hosts are ignored.
      dtw.Top = Math.Max(pos.Top - dtw.ActualHeight, GetDpiAwareWorkingArea(dtw).Top);

      _PlaceSolverenSearchWindowDone++;
    }

    private WindowPositionToken GetAnchorElementWindowPosition(System.Windows.FrameworkElement anchorElement, Point solverenSearchWindowSize) {
      // Toolbar mode anchors to the bottom of the element, menu mode to the top, both outside and
      // left-aligned.
      return UIHelper.GetWindowPositionRelativeToFrameworkElement(anchorElement ?? this.SolverenSearchWindowAnchorElement.AnchorElement, this.IsToolBarMode == false ? (AnchorPositon.Left | AnchorPositon.Top | AnchorPositon.Outside) : (AnchorPositon.Left | AnchorPositon.Bottom | AnchorPositon.Outside), solverenSearchWindowSize);
    }
    #endregion

    #region MainWindow Events

    private void SolverenSearchWindow_Deactivated(object sender, EventArgs e) {
      if (this._isDisposed == false) {
        // Deactivation and main-window moves close the window after the configured delay.
        CloseThisSolverenSearchWindow(Window.GetWindow(this), delayMilliSeconds: ConfigBase.ApplicationSettings.SolverenSearchWindowClickInteractionCloseWindowDelay);
      }
    }

    private void MainWindow_DoCloseEvents(object sender, EventArgs e) {
      if (this._isDisposed == false) {
        CloseThisSolverenSearchWindow(Window.GetWindow(this), delayMilliSeconds: ConfigBase.ApplicationSettings.SolverenSearchWindowClickInteractionCloseWindowDelay);
      }
    }

    private void MainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      if (this._isDisposed == false) {
        // A click in the main window closes the search window immediately, without a delay.
        CloseThisSolverenSearchWindow();
      }
    }

    #endregion

    #region Misc

    private void DestroyTypingTimer() {
      if (_typingTimer != null) {
        _typingTimer.Tick -= TypingTimer_Tick;
        _typingTimer.Stop();
      }
      _typingTimer = null;
    }

    private bool _isDisposed;

    public bool IsDisposed { get { return _isDisposed; } }

    //code that runs when the search window should be closed
    public void Dispose() {
      if (IsDisposed==false) {

        SetEvents(false);
        this.ToolStripItemsWithTag = null;
      }

      // The timer is destroyed even on a repeated Dispose call. Event removal and tag release run
      // only the first time.
      DestroyTypingTimer();

      _isDisposed = true;
    }

    #endregion
  }
}
