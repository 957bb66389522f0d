/*
 * Inspects the running WPF application from inside it. One TreeView mirrors the visual tree of the
 * main window and the windows it owns, and a second shows the logical tree around whichever
 * element is selected. Selecting a tree item, or hovering over UI while Ctrl+Shift is held, makes
 * that FrameworkElement current and outlines it with an adorner. After a 500 ms debounce timer,
 * the bound Properties list fills with reflected Property wrappers that a search box filters. A
 * styles tab renders the current element once per applicable style so each style can be tried or
 * applied, and its context menu opens the defining XAML file in an editor configured through a
 * small XML settings file. The host window's Closed event stops the timers and releases the cached
 * trees, properties and handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for WPFPropertiesEditor.xaml
    /// </summary>
    public partial class WPFPropertiesEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bindings in the XAML see changes to Properties and DemandRebuidTree through this event,
        /// because the constructor makes the control its own DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set when the host window closes; the timer ticks and the Ctrl+Shift mouse handler check
        /// it so no tree or property work runs once teardown has begun.
        /// </summary>
        private bool _isDestroyed = false;
        /// <summary>
        /// Set to true by the command handed to every Property and cleared again only by the
        /// rebuild button, so a binding can show that the visual tree mirror may be stale.
        /// </summary>
        private bool _demandRebuidTree = false;
        public bool DemandRebuidTree
        {
            get { return _demandRebuidTree; }
            set
            {
                _demandRebuidTree = value;
                OnPropertyChanged(nameof(DemandRebuidTree));
            }
        }
        
        /// <summary>
        /// Maps each TreeViewItem of the visual tree mirror to its depth, with the synthetic root
        /// at 0 and the main window at 1. AddElementToVisualTree finds a new item's parent as the
        /// last key it meets at depth minus one, so the build depends on keys coming back in the
        /// order they were added. The Ctrl+Shift handler, the search box and the rebuild button
        /// also scan these keys to map an element back to its item through Tag.
        /// </summary>
        private Dictionary<TreeViewItem, int> _visualTree = new Dictionary<TreeViewItem, int>();
        /// <summary>
        /// The same kind of depth map for the logical tree mirror, rebuilt by
        /// InitializeLogicalTree; its root item sits at depth 0 and is the first key added.
        /// </summary>
        private Dictionary<TreeViewItem, int> _logicalTree = new Dictionary<TreeViewItem, int>();
        /// <summary>
        /// Header-only item labelled as the application; its Tag stays null, so selecting it does
        /// not change the current element.
        /// </summary>
        private System.Windows.Controls.TreeViewItem _visualTreeRoot;
        /// <summary>
        /// Root of the logical tree currently shown; InitializeLogicalTree compares against it and
        /// skips the rebuild when the newly selected element lives under the same root.
        /// </summary>
        private object _logicalTreeRoot;
        /// <summary>
        /// Last Mouse.DirectlyOver seen while Ctrl+Shift was held. The handler runs for every
        /// hooked element in the bubbling MouseMove route, and this value lets it act only once per
        /// change of hovered element. It is cleared when either key is released.
        /// </summary>
        private System.Windows.IInputElement _objectUnderMouse;
        /// <summary>
        /// Passed to every Property built in UpdateProperties; the refresh command calls
        /// RefreshProperties and the other sets DemandRebuidTree. Both are nulled on close.
        /// </summary>
        private RelayCommand _refreshPropertiesCommand;
        private RelayCommand _demandRebuidTreeCommand;

        private List<Property> _properties = new List<Property>();
        /// <summary>
        /// Bound list shown by listView, holding either the full cached list or a filtered copy of
        /// it. UpdateProperties and the search replace it as a whole so the setter raises
        /// PropertyChanged.
        /// </summary>
        public List<Property> Properties
        {
            get { return _properties; }
            set
            {
                _properties = value;
                OnPropertyChanged(nameof(Properties));
            }
        }

        /// <summary>
        /// Unfiltered, name-sorted Property list for the current element. The search filters it,
        /// InitializeStylesPreview looks up style lists in it, and Closed calls Cleanup on each
        /// entry.
        /// </summary>
        private List<Property> _propertiesCache = new List<Property>();
        /// <summary>
        /// Element currently selected in the visual tree mirror. It carries the red adorner and is
        /// the target of property reflection, style previews, loaded styles and the logical tree.
        /// </summary>
        private FrameworkElement _lastSelectedUIElement;

        /// <summary>
        /// Each timer is one-shot: its Tick stops it first, and callers restart it with Stop then
        /// Start, so repeated triggers inside the interval collapse into one tick after the last
        /// trigger. The visual tree timer refreshes properties, the logical timer rebuilds the
        /// logical mirror, and the thumbnail timer shows the hover preview.
        /// </summary>
        private DispatcherTimer _visualTreeUpdateTimer;
        private DispatcherTimer _logicalTreeUpdateTimer;
        private DispatcherTimer _thumbnailUpdateTimer;
        /// <summary>
        /// Delays in milliseconds, read once in the constructor when the intervals are set;
        /// changing them afterwards does not alter the existing timers.
        /// </summary>
        private int _visualTreeUpdateTimerSpanInMS = 500;
        private int _logicalTreeUpdateTimerSpanInMS = 500;
        private int _thumbnailUpdateTimerSpanInMS = 500;

        /// <summary>
        /// Shows a thumbnail of the element behind the hovered tree item, to the left of that item.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup _tumbnailPopup;
        /// <summary>
        /// e.Source of the last MouseMove over the visual tree; a repeat of the same source does
        /// not restart the thumbnail timer, and MouseLeave resets it to null.
        /// </summary>
        private object _lastTreeMouseOverElement;

        /// <summary>
        /// Records that Ctrl was held when the pointer entered a style preview, so leaving that
        /// preview restores the original style even if Ctrl was released in between.
        /// </summary>
        private bool _isCtrlInStyleTabPressed = false;

        /// <summary>
        /// Combined with the user settings directory wherever the settings path is needed.
        /// </summary>
        private string _settingsFileName = "WPFPropertyEditor.xml";
        /// <summary>
        /// Written to a new settings file, and used by WriteSettings whenever a text box is missing
        /// or empty.
        /// </summary>
        private string _textEditorDefaultPath = "c:\\Program Files\\Notepad++\\notepad++.exe";
        private string _textEditorDefaultParameters = "{0} -lxml -n{1}";

        /// <summary>
        /// Order matters. InitializeComponent creates the named controls that everything else
        /// touches, and the DataContext makes the XAML bindings target this instance. The visual
        /// tree mirror is built before the timers and mouse handlers that select items in it exist.
        /// </summary>
        public WPFPropertiesEditor()
        {
            GC.Collect();

            InitializeComponent();

            this.DataContext = this;

            // The mirror is a snapshot taken at this moment; later changes appear only after the
            // rebuild button runs InitializeVisualTree again.
            InitializeVisualTree();

            // AllowsTransparency lets the thumbnail's transparent background show through, and
            // Left placement puts the popup beside the hovered item.
            _tumbnailPopup = new System.Windows.Controls.Primitives.Popup();
            _tumbnailPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;            
            _tumbnailPopup.AllowsTransparency = true;

            _refreshPropertiesCommand = new RelayCommand((object o) =>
            {
                RefreshProperties();
            });

            _demandRebuidTreeCommand = new RelayCommand((object o) =>
            {
                DemandRebuidTree = true;
            });

            _visualTreeUpdateTimer = new DispatcherTimer(DispatcherPriority.Input);
            _visualTreeUpdateTimer.Tick += _visualTreeUpdateTimer_Tick;
            _visualTreeUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, _visualTreeUpdateTimerSpanInMS);
            _logicalTreeUpdateTimer = new DispatcherTimer(DispatcherPriority.Input);
            _logicalTreeUpdateTimer.Tick += _logicalTreeUpdateTimer_Tick;
            _logicalTreeUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, _logicalTreeUpdateTimerSpanInMS);
            _thumbnailUpdateTimer = new DispatcherTimer(DispatcherPriority.Input);
            _thumbnailUpdateTimer.Tick += _thumbnailUpdateTimer_Tick;
            _thumbnailUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, _thumbnailUpdateTimerSpanInMS);

            // InitializeSettings is async void and is not awaited, so the constructor continues
            // and the settings controls appear once the file has been read.
            InitializeSettings();

            // Hooks MouseMove on the elements under the main window and its owned windows as they
            // exist now; elements created later are not hooked.
            InitializeEvents(Application.Current.MainWindow);

            // Tells the user which gesture FrameworkElement_MouseMoveEvent reacts to.
            SolverenNotification.Show("Press CTRL + SHIFT and move mouse over UI", "WPF Properties Editor");
        }

        /// <summary>
        /// Restarts the thumbnail timer only when the pointer moves onto a different source. The
        /// thumbnail therefore appears after the pointer has rested on one item for the timer
        /// interval, not on every pixel of movement.
        /// </summary>
        private void visualTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Source == _lastTreeMouseOverElement)
            {
                return;
            }

            _lastTreeMouseOverElement = e.Source;

            if (_thumbnailUpdateTimer != null)
            {
                _thumbnailUpdateTimer.Stop();
                _thumbnailUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Clearing the remembered source means re-entering the same item counts as a new source
        /// and starts the timer again.
        /// </summary>
        private void visualTreeView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_tumbnailPopup != null)
            {
                _tumbnailPopup.IsOpen = false;
            }
            _lastTreeMouseOverElement = null;
        }

        /// <summary>
        /// Stops itself so the thumbnail is built once per rest; the null check covers a tick
        /// arriving after Closed has released the timer. A thumbnail is built only while
        /// btnShowThumbnails is checked.
        /// </summary>
        private void _thumbnailUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (_thumbnailUpdateTimer != null)
            {
                _thumbnailUpdateTimer.Stop();

                if (btnShowThumbnails.IsChecked == true)
                {
                    OnTreeViewItemMouseEnter();
                }
            }
        }

        /// <summary>
        /// Rebuilds the logical mirror once the selection has stayed put for the interval; the
        /// timer is only started while the logical tab is selected.
        /// </summary>
        private void _logicalTreeUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (_logicalTreeUpdateTimer != null)
            {
                _logicalTreeUpdateTimer.Stop();
            }

            if (!_isDestroyed)
            {
                InitializeLogicalTree();
            }
        }

        /// <summary>
        /// Despite its name, this timer refreshes the property list rather than the tree, so
        /// reflection over a selected element happens only after the selection settles.
        /// </summary>
        private void _visualTreeUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (_visualTreeUpdateTimer != null)
            {
                _visualTreeUpdateTimer.Stop();
            }

            if (!_isDestroyed)
            {
                UpdateProperties();
            }
        }

        /// <summary>
        /// Callers pass nameof explicitly; CallerMemberName fills in the name only when the
        /// argument is omitted.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// InitializeEvents attaches this to each FrameworkElement through a weak handler, so it
        /// runs once for every hooked element along the bubbling MouseMove route. The comparison
        /// with _objectUnderMouse lets the first call act and the rest return early. Selecting the
        /// matching tree item raises visualTreeView_SelectedItemChanged, which does the actual
        /// work. If Mouse.DirectlyOver is not in the mirror, nothing is selected.
        /// </summary>
        private void FrameworkElement_MouseMoveEvent(object sender, EventArgs e)
        {
            if ((Keyboard.Modifiers).HasFlag(ModifierKeys.Control) &&
                (Keyboard.Modifiers).HasFlag(ModifierKeys.Shift))
            {
                if (!_isDestroyed)
                {
                    if (_objectUnderMouse == Mouse.DirectlyOver)
                    {
                        return;
                    }

                    _objectUnderMouse = Mouse.DirectlyOver;

                    foreach (var item in _visualTree.Keys)
                    {
                        // The loop does not break, so every item tagged with the element is
                        // selected in turn; the mirror normally holds one item per element.
                        if (item.Tag == Mouse.DirectlyOver)
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                // Releasing Ctrl or Shift forgets the hovered element, so pressing them again over
                // the same element re-selects it.
                _objectUnderMouse = null;
            }
        }

        /// <summary>
        /// Preview buttons carry a Tuple whose Item1 is the previewed style and whose Item2 is the
        /// style the element had when the previews were built. A click applies Item1. If Ctrl was
        /// held on entering the preview, MouseLeave still puts Item2 back afterwards, so only a
        /// click made without Ctrl on entry stays applied.
        /// </summary>
        private void FrameworkElement_Click(object sender, EventArgs e)
        {
            if (sender is FrameworkElement &&
                (sender as FrameworkElement).Tag is Tuple<Style, Style> &&
                _lastSelectedUIElement != null)
            {
                _lastSelectedUIElement.Style = ((sender as FrameworkElement).Tag as Tuple<Style,Style>).Item1;
            }
        }

        /// <summary>
        /// Restores Item2 when the pointer leaves a preview, if Ctrl is held now or was held on
        /// entry, and clears the entry flag. Item2 is the style captured when the previews were
        /// rendered, so leaving reverts to it even if another preview was clicked since.
        /// </summary>
        private void FrameworkElement_MouseLeave(object sender, EventArgs e)
        {
            if (sender is FrameworkElement)
            {
                if ((Keyboard.Modifiers).HasFlag(ModifierKeys.Control) || _isCtrlInStyleTabPressed)
                {
                    if ((sender as FrameworkElement).Tag is Tuple<Style, Style>) 
                    {
                        _isCtrlInStyleTabPressed = false;
                        if (_lastSelectedUIElement != null)
                        {
                            _lastSelectedUIElement.Style = ((sender as FrameworkElement).Tag as Tuple<Style, Style>).Item2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the previewed style while the pointer is over the preview, but only when Ctrl is
        /// held on entry; without Ctrl, hovering changes nothing.
        /// </summary>
        private void FrameworkElement_MouseEnter(object sender, EventArgs e)
        {
            if (sender is FrameworkElement)
            {
                if ((Keyboard.Modifiers).HasFlag(ModifierKeys.Control))
                {
                    if ((sender as FrameworkElement).Tag is Tuple<Style, Style>)
                    {
                        _isCtrlInStyleTabPressed = true;
                        if (_lastSelectedUIElement != null)
                        {
                            _lastSelectedUIElement.Style = ((sender as FrameworkElement).Tag as Tuple<Style, Style>).Item1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Window.GetWindow needs the control to be inside a window, which is certain once it has
        /// loaded. Unsubscribing Loaded makes this a one-time setup, and removing before adding
        /// keeps a single Closed subscription. The weak manager keeps the window's event from
        /// holding this control alive.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= UserControl_Loaded;
            WeakEventManager<Window, EventArgs>.RemoveHandler(Window.GetWindow(this), "Closed", WPFPropertiesEditor_Closed);
            WeakEventManager<Window, EventArgs>.AddHandler(Window.GetWindow(this), "Closed", WPFPropertiesEditor_Closed);
        }

        /// <summary>
        /// _isDestroyed is set before the first await, so timer ticks that run while settings are
        /// being written already do nothing. Leaving the Settings tab writes settings through
        /// TabControl_SelectionChanged, so the write here covers closing while that tab is still
        /// open. After the await, the timers, adorner, tree mirrors, Property objects and popup are
        /// released.
        /// </summary>
        private async void WPFPropertiesEditor_Closed(object sender, EventArgs e)
        {
            _isDestroyed = true;

            if (tiSettings.IsSelected)
            {
                await WriteSettings();
            }

            if (_visualTreeUpdateTimer != null)
            {
                _visualTreeUpdateTimer.Stop();
                _visualTreeUpdateTimer.Tick -= _visualTreeUpdateTimer_Tick;
            }
            _visualTreeUpdateTimer = null;

            if (_logicalTreeUpdateTimer != null)
            {
                _logicalTreeUpdateTimer.Stop();
                _logicalTreeUpdateTimer.Tick -= _logicalTreeUpdateTimer_Tick;
            }
            _logicalTreeUpdateTimer = null;

            if (_thumbnailUpdateTimer != null)
            {
                _thumbnailUpdateTimer.Stop();
                _thumbnailUpdateTimer.Tick -= _thumbnailUpdateTimer_Tick;
            }
            _thumbnailUpdateTimer = null;

            if (_lastSelectedUIElement != null)
            {
                _lastSelectedUIElement.TryRemoveAdorners<SelectedUIElementAdorner>();
            }
            _lastSelectedUIElement = null;

            _visualTree.Clear();
            _logicalTree.Clear();

            _objectUnderMouse = null;

            _refreshPropertiesCommand = null;
            _demandRebuidTreeCommand = null;

            // Cleanup runs on the cached Property objects before the lists are emptied. Properties
            // is the cache or a subset of it, so every shown entry is covered.
            _propertiesCache.ForEach((Property v) =>
            {
                v.Cleanup();
            });
            _properties.Clear();
            _propertiesCache.Clear();

            _visualTreeRoot = null;
            _logicalTreeRoot = null;

            visualTreeView.Items.Clear();
            logicalTreeView.Items.Clear();

            listView.ItemsSource = null;

            if (_tumbnailPopup != null)
            {
                _tumbnailPopup.IsOpen = false;
            }
            _tumbnailPopup = null;
            _lastTreeMouseOverElement = null;

            btnTranslate.MouseLeftButtonDown -= btnTranslate_MouseLeftButtonDown;
            btnTranslate.MouseLeftButtonUp -= btnTranslate_MouseLeftButtonUp;
        }

        /// <summary>
        /// Only items whose Tag is a FrameworkElement change the selection; the application root
        /// and non-framework visuals are ignored. Both timers are stopped here and restarted at the
        /// end. A burst of selections, such as Ctrl+Shift hovering, therefore refreshes properties
        /// and the logical mirror once, after the last one.
        /// </summary>
        private void visualTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem)
            {
                FrameworkElement newFrameworkElement = (e.NewValue as TreeViewItem).Tag as FrameworkElement;
                if (newFrameworkElement != null)
                {
                    if (_visualTreeUpdateTimer != null)
                    {
                        _visualTreeUpdateTimer.Stop();
                    }
                    if (_logicalTreeUpdateTimer != null)
                    {
                        _logicalTreeUpdateTimer.Stop();
                    }

                    // The old element's adorner is removed before the new one is added, so the red
                    // rectangle moves from the previous element to the new one.
                    if (this.btnOnOffRectangle.IsChecked == true)
                    {
                        if (_lastSelectedUIElement != null)
                        {
                            _lastSelectedUIElement.TryRemoveAdorners<SelectedUIElementAdorner>();
                        }

                        FrameworkElement layer = newFrameworkElement;
                        FrameworkElement elementForAdorner = newFrameworkElement;
                        Shape visual = new Rectangle { Stroke = Brushes.Red };

                        layer.TryAddAdorner(new SelectedUIElementAdorner(elementForAdorner, visual));
                    }

                    // Runs before _lastSelectedUIElement changes and discards previews rendered
                    // for the previous element.
                    HandleTabItemsOnSelectedFrameworkElementChanged();

                    _lastSelectedUIElement = newFrameworkElement;

                    if (_visualTreeUpdateTimer != null)
                    {
                        _visualTreeUpdateTimer.Start();
                    }
                    // The logical mirror is refreshed only while its tab is visible;
                    // TabControlTree_SelectionChanged rebuilds it when the tab is opened.
                    if (this.tiLogicalTree.IsSelected)
                    {
                        if (_logicalTreeUpdateTimer != null)
                        {
                            _logicalTreeUpdateTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enter selects the first item, in build order, whose element's Name contains the box
        /// text, ignoring case. Unnamed elements never match non-empty text, and an empty box
        /// matches the first FrameworkElement. Pressing Enter again finds the same item rather than
        /// the next one.
        /// </summary>
        private void tbSearchVisualTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                foreach (var item in _visualTree.Keys)
                {
                    if (item.Tag is FrameworkElement && 
                        (item.Tag as FrameworkElement).Name.ToLowerInvariant().Contains((sender as TextBox).Text.ToLowerInvariant()))
                    {
                        item.IsSelected = true;
                        item.BringIntoView();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same search over the logical mirror; items holding non-FrameworkElement logical
        /// children, such as strings, are skipped.
        /// </summary>
        private void tbSearchLogicalTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                foreach (var item in _logicalTree.Keys)
                {
                    if (item.Tag is FrameworkElement && 
                        (item.Tag as FrameworkElement).Name.ToLowerInvariant().Contains((sender as TextBox).Text.ToLowerInvariant()))
                    {
                        item.IsSelected = true;
                        item.BringIntoView();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both handlers rebuild the filtered list from the full cache, so a filter never narrows
        /// an already filtered list. KeyDown runs before the key reaches the text, and TextChanged
        /// then picks up the new text.
        /// </summary>
        private void tbSearchGridView_TextChanged(object sender, TextChangedEventArgs e)
        {
            PopulatePropertiesAccordingToSearchingText();
        }

        private void tbSearchGridView_KeyDown(object sender, KeyEventArgs e)
        {
            PopulatePropertiesAccordingToSearchingText();
        }

        /// <summary>
        /// Rebuilding replaces every TreeViewItem, so the selected element is remembered by
        /// reference and its new item is reselected. That re-runs the selection handler and the
        /// adorner. If the element is no longer in the tree, nothing is reselected.
        /// </summary>
        private void btnRebuidVisualTree_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement selectedFrameworkElement = visualTreeView.SelectedItem is TreeViewItem ? (visualTreeView.SelectedItem as TreeViewItem).Tag as FrameworkElement : null;

            InitializeVisualTree();

            if (selectedFrameworkElement != null)
            {
                foreach (var item in _visualTree.Keys)
                {
                    if (item.Tag == selectedFrameworkElement)
                    {
                        item.IsSelected = true;
                        item.BringIntoView();
                    }
                }
            }

            DemandRebuidTree = false;
        }

        /// <summary>
        /// Reads the button's Background as a SolidColorBrush to seed the picker. A new brush is
        /// assigned instead of editing the old one, since brushes such as the predefined Brushes
        /// are frozen. The color is applied only when Result equals 1.
        /// </summary>
        private void btnBrush_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }

            ColorPickerWindow cpw = new ColorPickerWindow();
            cpw.Color = ((sender as Button).Background as SolidColorBrush).Color;
            cpw.ShowDialog();

            if (cpw.Result == 1)
            {
                SolidColorBrush scb = new SolidColorBrush(cpw.Color);
                (sender as Button).Background = scb;
            }
        }

        /// <summary>
        /// The text box holds either a file path or raw XAML: an existing file is read, otherwise
        /// the text itself is parsed. Markup without a ResourceDictionary element is wrapped in one
        /// that declares the default WPF and XAML namespaces, so a bare &lt;Style x:Key="A"
        /// TargetType="Button"/&gt; loads as a one-entry dictionary. Parse errors, and a root that
        /// is not a ResourceDictionary, end in the catch and are reported.
        /// </summary>
        private void btnLoadResourceDictionary_Click(object sender, RoutedEventArgs e)
        {
            string xmlStart = @"<ResourceDictionary xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">";
            string xmlEnd = @"</ResourceDictionary>";
            string xmlMark = @"<ResourceDictionary";

            try
            {
                string xmlResourceDictionary = tbLoadResourceDictionary.Text;
                if (File.Exists(tbLoadResourceDictionary.Text))
                {
                    xmlResourceDictionary = System.IO.File.ReadAllText(tbLoadResourceDictionary.Text);
                }

                if (!xmlResourceDictionary.Contains(xmlMark))
                {
                    xmlResourceDictionary = xmlStart + Environment.NewLine + xmlResourceDictionary + Environment.NewLine + xmlEnd;
                }

                ResourceDictionary resourceDictionary = (ResourceDictionary)System.Windows.Markup.XamlReader.Load(XmlReader.Create(new System.IO.StringReader(xmlResourceDictionary)));
                AddToMergedDictionaryAndApplyFirstProperStyle(resourceDictionary);
            }
            catch (Exception ex)
            {
                SolverenNotification.Show(ex.Message, "Load ResourceDictionary exception", true);
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked: the adorner is always removed first and re-added
        /// only when the toggle ends up checked.
        /// </summary>
        private void btnOnOffRectangle_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (_lastSelectedUIElement != null)
            {
                _lastSelectedUIElement.TryRemoveAdorners<SelectedUIElementAdorner>();
                
                if (this.btnOnOffRectangle.IsChecked == true)
                {
                    FrameworkElement layer = _lastSelectedUIElement;
                    FrameworkElement elementForAdorner = _lastSelectedUIElement;
                    Shape visual = new Rectangle { Stroke = Brushes.Red };
                    
                    layer.TryAddAdorner(new SelectedUIElementAdorner(elementForAdorner, visual));
                }
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors such as the property list and the
        /// inner tree tabs, so only events naming these specific tab items act. Opening the Styles
        /// tab renders previews, and leaving the Settings tab saves the text boxes.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Contains(tiStyles))
            {
                InitializeStylesPreview();
            }

            if (e.RemovedItems.Contains(tiSettings))
            {
                await WriteSettings();
            }
        }

        /// <summary>
        /// Opening the logical tab builds its mirror at once rather than waiting for the timer.
        /// Returning to the visual tab stops the pending logical rebuild and scrolls the current
        /// element's item into view.
        /// </summary>
        private void TabControlTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Contains(this.tiLogicalTree))
            {
                InitializeLogicalTree();
            }

            if (e.AddedItems.Contains(this.tiVisualTree))
            {
                if (_logicalTreeUpdateTimer != null)
                {
                    _logicalTreeUpdateTimer.Stop();
                }

                FrameworkElement selectedFrameworkElement = _lastSelectedUIElement;
                foreach (var item in _visualTree.Keys)
                {
                    if (item.Tag == selectedFrameworkElement)
                    {
                        item.BringIntoView();
                    }
                }
            }
        }

        private void btnUpdateStylesPreview_Click(object sender, RoutedEventArgs e)
        {
            InitializeStylesPreview();
        }

        /// <summary>
        /// Seeds the picker from the first preview's color, then gives every preview the same new
        /// brush. All children are preview buttons built by InitializeStylesPreview.
        /// </summary>
        private void btnChangeBackground_Click(object sender, RoutedEventArgs e)
        {
            // Without previews there is no color to seed the picker from, so the user is told and
            // nothing changes.
            if (ugStyles.Children.Count <= 0)
            {
                SolverenNotification.Show("There are no elements present", "ChangeBackground", true);
                return;
            }

            ColorPickerWindow cpw = new ColorPickerWindow();
            cpw.Color = ((ugStyles.Children[0] as Button).Background as SolidColorBrush).Color;
            cpw.ShowDialog();

            if (cpw.Result == 1)
            {
                SolidColorBrush scb = new SolidColorBrush(cpw.Color);
                foreach (var b in ugStyles.Children)
                {
                    (b as Button).Background = scb;
                }
            }
        }

        /// <summary>
        /// The cursor is made from the button before its content is removed. Capturing the mouse
        /// means the release still reaches this button's handler after the pointer has left it.
        /// </summary>
        private void btnTranslate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Mouse.OverrideCursor = CursorHelper.CreateCursor(btnTranslate, 5, 5);
            btnTranslate.CaptureMouse();
            // hide content for not being translated by visual tree configurator
            btnTranslate.Content = null;
        }

        /// <summary>
        /// Hit-tests the release point against the main window and every window it owns, skipping
        /// the window that hosts this control. The loop does not stop at a hit, so when windows
        /// overlap, the last one in owner-before-owned order wins. That window is passed to
        /// DentalConfig.VisualTreeConfigurator.Walk.
        /// </summary>
        private void btnTranslate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            List<Window> windows = new List<Window>();
            FindAllWindows(Application.Current.MainWindow, windows);

            Window windowToTranslate = null;
            foreach (var item in windows)
            {
                if (item.Content != this)
                {
                    // find point relative to the Visual.
                    Point p = Mouse.GetPosition(item);
                    // make hit test.
                    HitTestResult result = VisualTreeHelper.HitTest(item, p);

                    if (result != null)
                    {
                        windowToTranslate = item;
                    }
                }
            }

            if (windowToTranslate != null)
            {
                DentalConfig.VisualTreeConfigurator.Walk(windowToTranslate);
            }

            Mouse.OverrideCursor = null;
            btnTranslate.ReleaseMouseCapture();
            // show content for being translated by visual tree configurator
            btnTranslate.Content = "ForceTranslate";
        }

        /// <summary>
        /// If the file is missing or unreadable, the settings are written and read once more, so
        /// the second read can build the settings text boxes that WriteSettings and OpenStyleFile
        /// look up.
        /// </summary>
        private async void InitializeSettings()
        {
            bool res = await ReadSettings();
            if (!res)
            {
                await WriteSettings();
                res = await ReadSettings();
            }
        }

        /// <summary>
        /// Returns false when the file does not exist, or when reading it or building the controls
        /// throws; in the latter case the error is also shown. Any element named Path or Parameters
        /// anywhere in the file counts, and a later one overrides an earlier one.
        /// </summary>
        private async Task<bool> ReadSettings()
        {
            bool res = false;

            string settingsFilePath = $"{DentalConfig.ConfigBase.ApplicationSettings.UserSettingsStorageDir}{System.IO.Path.DirectorySeparatorChar}{_settingsFileName}";

            if (System.IO.File.Exists(settingsFilePath))
            {
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.Async = true;

                string textEditorPath = string.Empty;
                string textEditorParameters = string.Empty;

                try
                {
                    using (XmlReader reader = XmlReader.Create(settingsFilePath, xrs))
                    {
                        while (await reader.ReadAsync())
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Path")
                            {
                                textEditorPath = reader.ReadElementContentAsString();
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Parameters")
                            {
                                textEditorParameters = reader.ReadElementContentAsString();
                            }
                        }
                    }

                    // The two text boxes are registered in this control's name scope, so
                    // WriteSettings and OpenStyleFile find them with FindName. The old children
                    // are cleared before the new ones are added.
                    ugSettings.Children.Clear();

                    TextBlock txtBlock0 = new TextBlock();
                    txtBlock0.Text = "Text Editor Path:";
                    txtBlock0.FontSize = 10;

                    TextBox textBox0 = new TextBox();
                    textBox0.Text = textEditorPath;
                    textBox0.Name = "tBoxPath";
                    RegisterName(textBox0.Name, textBox0);

                    StackPanel stPanel0 = new StackPanel();
                    stPanel0.Margin = new Thickness(10);
                    stPanel0.Children.Add(txtBlock0);
                    stPanel0.Children.Add(textBox0);

                    TextBlock txtBlock1 = new TextBlock();
                    txtBlock1.Text = "Text Editor Parameters ({0} - file path, {1} - line number):";
                    txtBlock1.FontSize = 10;

                    TextBox textBox1 = new TextBox();
                    textBox1.Text = textEditorParameters;
                    textBox1.Name = "tBoxParam";
                    RegisterName(textBox1.Name, textBox1);

                    StackPanel stPanel1 = new StackPanel();
                    stPanel1.Margin = new Thickness(10);
                    stPanel1.Children.Add(txtBlock1);
                    stPanel1.Children.Add(textBox1);

                    StackPanel stPanel = new StackPanel();
                    stPanel.Margin = new Thickness(10);
                    stPanel.Children.Add(stPanel0);
                    stPanel.Children.Add(stPanel1);
                    ugSettings.Children.Add(stPanel);

                    res = true;

                }
                catch (Exception e)
                {
                    SolverenNotification.Show(e.Message, "Can not read XML settings file", true);
                    res = false;
                }

                return res;
            }

            return false;
        }

        /// <summary>
        /// Writes a TextEditor element holding Path and Parameters, replacing any existing file.
        /// Values come from the text boxes only when the file already exists and the box is
        /// non-empty; on first run, or for an empty box, the defaults are written. Returns false
        /// and shows the error when writing fails.
        /// </summary>
        private async Task<bool> WriteSettings()
        {
            bool res = false;

            string settingsFilePath = $"{DentalConfig.ConfigBase.ApplicationSettings.UserSettingsStorageDir}{System.IO.Path.DirectorySeparatorChar}{_settingsFileName}";

            string textEditorPath = _textEditorDefaultPath;
            string textEditorParameters = _textEditorDefaultParameters;

            if (System.IO.File.Exists(settingsFilePath))
            {
                //read current state ?
                object item = this.FindName("tBoxPath");

                if (item != null && item is TextBox)
                {
                    if (!string.IsNullOrEmpty((item as TextBox).Text))
                    {
                        textEditorPath = (item as TextBox).Text;
                    }
                }

                item = this.FindName("tBoxParam");
                if (item != null && item is TextBox)
                {
                    if (!string.IsNullOrEmpty((item as TextBox).Text))
                    {
                        textEditorParameters = (item as TextBox).Text;
                    }
                }
            }

            try
            {
                XmlWriterSettings xws = new XmlWriterSettings();
                xws.Indent = true;
                xws.Async = true;
                xws.NewLineOnAttributes = true;
                using (XmlWriter writer = XmlWriter.Create(settingsFilePath, xws))
                {
                    await writer.WriteStartElementAsync(null, "TextEditor", null);
                    await writer.WriteElementStringAsync(null, "Path", null, textEditorPath);
                    await writer.WriteElementStringAsync(null, "Parameters", null, textEditorParameters);
                    await writer.WriteEndElementAsync();
                    await writer.FlushAsync();
                }

                res = true;

            }
            catch (Exception e)
            {
                SolverenNotification.Show(e.Message, "Can not write XML settings file", true);
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Scrolls the selected element's item into view when the visual tab is visible. It then
        /// wraps every readable public property of the element's runtime type in a Property, sorted
        /// by name. The same list becomes both the cache and the shown list.
        /// </summary>
        private void UpdateProperties()
        {
            if (_lastSelectedUIElement != null)
            {
                FrameworkElement selectedFrameworkElement = _lastSelectedUIElement;
                foreach (var item in _visualTree.Keys)
                {
                    if ((item.Tag == selectedFrameworkElement) && this.tiVisualTree.IsSelected)
                    {
                        item.BringIntoView();
                    }
                }

                // GetProperties with no binding flags returns public properties only, so
                // non-public ones never appear.
                PropertyInfo[] pis = _lastSelectedUIElement.GetType().GetProperties();
                List<Property> pp = new List<Property>();

                foreach (PropertyInfo pi in pis)
                {
                    if (pi.CanRead)
                    {
                        pp.Add(new Property(_lastSelectedUIElement, pi, _refreshPropertiesCommand, _demandRebuidTreeCommand));
                    }
                }

                // string.CompareTo orders names by the current culture's rules.
                pp.Sort((p1, p2) =>
                {
                    return p1.Name.CompareTo(p2.Name);
                });

                _propertiesCache = pp;
                Properties = pp;
            }
        }

        /// <summary>
        /// Builds in preorder: the root item gets depth 0 and the main window starts at depth 1, so
        /// AddElementToVisualTree hangs the window under the root. The root is added to the
        /// TreeView only after the whole subtree is attached.
        /// </summary>
        private void InitializeVisualTree()
        {
            _visualTree.Clear();
            visualTreeView.Items.Clear();

            _visualTreeRoot = new TreeViewItem();
            _visualTreeRoot.Header = "[000] Application";
            _visualTree[_visualTreeRoot] = 0;

            GenerateVisualTree(Application.Current.MainWindow, 1);

            visualTreeView.Items.Add(_visualTreeRoot);
        }

        /// <summary>
        /// Does nothing until an element is selected. The mirror is rebuilt only when the selected
        /// element's topmost logical ancestor differs from the one shown, so moving within one tree
        /// only moves the selection. The first key added is the depth-0 root item, which is the one
        /// placed in the TreeView.
        /// </summary>
        private void InitializeLogicalTree()
        {
            if (_lastSelectedUIElement != null)
            {
                DependencyObject logicalTreeRoot = FindLogicalTreeRoot(_lastSelectedUIElement);

                if (logicalTreeRoot != _logicalTreeRoot)
                {
                    this.tbLogicalTreeTip.Visibility = Visibility.Collapsed;

                    _logicalTree.Clear();
                    logicalTreeView.Items.Clear();
                    _logicalTreeRoot = logicalTreeRoot;
                    GenerateLogicalTree(_logicalTreeRoot, 0);

                    if (_logicalTree.Count > 0)
                    {
                        logicalTreeView.Items.Add(_logicalTree.Keys.First());
                    }
                }

                DependencyObject currentFrameworkElement = logicalTreeRoot != _lastSelectedUIElement ? FindClosestLogicalAncestor(_lastSelectedUIElement) : _lastSelectedUIElement;
                // Every item tagged with that element is selected and scrolled to; if none
                // matches, the selection is left as it is.
                foreach (var item in _logicalTree.Keys)
                {
                    if (item.Tag == currentFrameworkElement)
                    {
                        item.IsSelected = true;
                        item.BringIntoView();
                    }
                }
            }
        }

        /// <summary>
        /// Preorder: each window is added before the windows it owns, recursively.
        /// </summary>
        private void FindAllWindows(Window w, List<Window> lst)
        {
            lst.Add(w);

            foreach (var item in w.OwnedWindows)
            {
                FindAllWindows(item as Window, lst);
            }
        }

        /// <summary>
        /// Previews belong to the element they were rendered from, so they are cleared when the
        /// selection changes while the Styles tab is open. Otherwise they stay until the tab is
        /// next opened and rebuilds them.
        /// </summary>
        private void HandleTabItemsOnSelectedFrameworkElementChanged()
        {
            if(this.tiStyles.IsSelected)
            {
                ugStyles.Children.Clear();
            }
        }

        /// <summary>
        /// Renders the element at its unconstrained size. It records the element's offset within
        /// its parent and its current size, measures with infinite space, and arranges at the
        /// origin so the bitmap starts at the element's top-left. After rendering, it measures and
        /// arranges the element back at the recorded offset and size. At 150% scaling (DpiScaleX
        /// 1.5, 144 pixels per inch), a 100×40 element gives a 150×60 bitmap at 144 DPI, which
        /// displays again as 100×40. A null element returns null.
        /// </summary>
        BitmapSource RenderFrameworkElement(FrameworkElement target)
        {
            if (target == null)
            {
                return null;
            }

            var parentPoint = new System.Windows.Point(0.0, 0.0);
            if (target.Parent is FrameworkElement)
            {
                parentPoint = target.TranslatePoint(new System.Windows.Point(0.0, 0.0), target.Parent as FrameworkElement);
            }

            var renderSize = new Size(target.RenderSize.Width, target.RenderSize.Height);

            target.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            target.Arrange(new System.Windows.Rect(0, 0, target.DesiredSize.Width, target.DesiredSize.Height));

            // Math.Max() keeps the bitmap size at least 1, since zero or negative sizes cause an exception.
            var result = new RenderTargetBitmap(
                Math.Max(1, (int)(target.DesiredSize.Width * VisualTreeHelper.GetDpi(target).DpiScaleX)),
                Math.Max(1, (int)(target.DesiredSize.Height * VisualTreeHelper.GetDpi(target).DpiScaleY)),
                VisualTreeHelper.GetDpi(target).PixelsPerInchX,
                VisualTreeHelper.GetDpi(target).PixelsPerInchY,
                PixelFormats.Pbgra32);
            result.Render(target);

            target.Measure(renderSize);
            target.Arrange(new System.Windows.Rect(parentPoint.X, parentPoint.Y, renderSize.Width, renderSize.Height));
            target.InvalidateVisual();

            return result;
        }

        /// <summary>
        /// Finds which XAML files under the skin directory mention the style key in quotes and
        /// opens the chosen one in a text editor at the matching line. With several matches the
        /// user picks one through DentalConfig.MultiMessageBoxWithOptions, a single match is used
        /// directly, and no match is reported. Any failure, from a missing directory to a malformed
        /// parameter format, is caught and shown.
        /// </summary>
        private void OpenStyleFile(string styleName)
        {
            try
            {
                Dictionary<string, int> pathDic = new Dictionary<string, int>();
                ProcessDirectory(DentalConfig.ConfigBase.ApplicationSettings.SkinDir, "*.xaml", styleName, pathDic);

                var keys = pathDic.Keys.ToList();

                string stylePath = string.Empty;
                if (pathDic.Count > 1)
                {
                    DentalConfig.MultiMessageBoxOptionsSettings<string> options = new DentalConfig.MultiMessageBoxOptionsSettings<string>(null, null, keys, new List<int>(), keys.First());
                    stylePath = DentalConfig.MultiMessageBoxWithOptions.Show("Select path:", options, new List<string>() { "Ok" }).SelectedOption;
                }
                else if (pathDic.Count == 1)
                {
                    stylePath = pathDic.Keys.First();
                }
                else
                {
                    SolverenNotification.Show("Couldn't find file containing this style", true);
                }

                if (!string.IsNullOrEmpty(stylePath))
                {
                    // With a settings file present, the configured editor starts only when both
                    // text boxes are non-empty, with the path as {0} and the matching line number
                    // as {1}. Without a settings file, the notepad command opens the file with no
                    // line number.
                    string settingsFilePath = $"{DentalConfig.ConfigBase.ApplicationSettings.UserSettingsStorageDir}{System.IO.Path.DirectorySeparatorChar}{_settingsFileName}";

                    if (File.Exists(settingsFilePath))
                    {
                        string textEditorPath = string.Empty;

                        //read current state ?
                        object item = this.FindName("tBoxPath");

                        if (item != null && item is TextBox)
                        {
                            if (!string.IsNullOrEmpty((item as TextBox).Text))
                            {
                                textEditorPath = (item as TextBox).Text;
                            }
                        }

                        string textEditorParameters = string.Empty;
                        item = this.FindName("tBoxParam");
                        if (item != null && item is TextBox)
                        {
                            if (!string.IsNullOrEmpty((item as TextBox).Text))
                            {
                                textEditorParameters = (item as TextBox).Text;
                            }
                        }

                        if (!string.IsNullOrEmpty(textEditorPath) && !string.IsNullOrEmpty(textEditorParameters))
                        {
                            System.Diagnostics.Process.Start(textEditorPath, string.Format(textEditorParameters, stylePath, pathDic[stylePath]));
                        }
                    }
                    else
                    {
                        var startInfo = new System.Diagnostics.ProcessStartInfo("notepad");
                        startInfo.ArgumentList.Add(stylePath);
                        System.Diagnostics.Process.Start(startInfo);
                    }
                }

            }
            catch (Exception e)
            {
                SolverenNotification.Show(e.Message, "OpenStyleFile exception", true);
            }
        }

        /// <summary>
        /// Searches every subdirectory for *.xaml files. Directory.EnumerateFiles yields paths
        /// lazily, and an inaccessible directory throws into OpenStyleFile's catch.
        /// </summary>
        private void ProcessDirectory(string targetDirectory, string searchPattern, string styleName, Dictionary<string, int> pathDic)
        {
            //to go thru only those files which are of type .xaml 
            foreach (string fileName in Directory.EnumerateFiles(targetDirectory, "*.xaml", SearchOption.AllDirectories))
                ProcessFile(fileName, styleName, pathDic);
        }

        private void ProcessFile(string path, string styleName, Dictionary<string, int> pathDic)
        {
            int i = 1;
            string line;
            string pattern = "\"" + styleName.ToLowerInvariant() + "\"";

            using (StreamReader file = new StreamReader(path))
            {
                while ((line = file.ReadLine()) != null)
                {
                    if (line.ToLowerInvariant().Contains(pattern))
                    {
                        pathDic[path] = i;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Needs a selected element with a non-zero rendered size; collapsed elements render at
        /// zero and are skipped. The style list comes from the first cached Property that accepts a
        /// style and whose first style targets the element's type or a base type. It therefore
        /// depends on UpdateProperties having filled the cache for this element. The element's own
        /// style is restored in finally, even if rendering fails.
        /// </summary>
        private void InitializeStylesPreview()
        {
            if (_lastSelectedUIElement == null)
            {
                return;
            }

            if (_lastSelectedUIElement.RenderSize.Width == 0 || _lastSelectedUIElement.RenderSize.Height == 0)
            {
                return;
            }

            Property styles = _propertiesCache.FirstOrDefault(v => v.IsStyleWritable && v.Styles.Count > 0 && (v.Styles[0].Style.TargetType == _lastSelectedUIElement.GetType() || _lastSelectedUIElement.GetType().IsSubclassOf(v.Styles[0].Style.TargetType)));

            if (styles == null)
            {
                SolverenNotification.Show("Selected FrameworkElement hasn't any styles", "InitializeStylesPreview", true);
                return;
            }

            Style beginStyle = _lastSelectedUIElement.Style;

            try
            {
                ugStyles.Children.Clear();

                foreach (PropertyStyle st in styles.Styles)
                {
                    _lastSelectedUIElement.Style = st.Style;
                    // An empty Invoke at ContextIdle blocks until the dispatcher has processed all
                    // higher-priority work, including layout and rendering, so the new style's
                    // template is in place before the snapshot.
                    Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle);
                    
                    BitmapSource image = RenderFrameworkElement(_lastSelectedUIElement);
                    Image im = new Image();
                    im.Source = image;

                    Button bt = new Button();
                    // Item2 is the style from before any preview, which MouseLeave restores; Item1
                    // is what clicking or Ctrl-hovering applies.
                    bt.Tag = new Tuple<Style, Style>(st.Style, beginStyle);
                    bt.ToolTip = st.Key;
                    bt.SetResourceReference(Button.StyleProperty, "MatarialDesignRaisedButton");
                    bt.Background = Brushes.Bisque;

                    StackPanel sp = new StackPanel();
                    sp.Children.Add(im);

                    bt.Content = sp;
                    ugStyles.Children.Add(bt);

                    bt.ContextMenu = new System.Windows.Controls.ContextMenu();
                    MenuItem mit = new MenuItem();
                    mit.Header = "Open style file";
                    // The foreach variable is fresh for each iteration, so every menu item opens
                    // the file for its own style.
                    mit.Click += (object sender, RoutedEventArgs e) =>
                    {
                        OpenStyleFile(st.Key);
                    };

                    bt.ContextMenu.Items.Add(mit);

                    // Removing before adding keeps one weak subscription per event, even if the
                    // same button were processed twice.
                    WeakEventManager<Button, EventArgs>.RemoveHandler(bt, "MouseEnter", FrameworkElement_MouseEnter);
                    WeakEventManager<Button, EventArgs>.AddHandler(bt, "MouseEnter", FrameworkElement_MouseEnter);
                    WeakEventManager<Button, EventArgs>.RemoveHandler(bt, "MouseLeave", FrameworkElement_MouseLeave);
                    WeakEventManager<Button, EventArgs>.AddHandler(bt, "MouseLeave", FrameworkElement_MouseLeave);
                    WeakEventManager<Button, EventArgs>.RemoveHandler(bt, "Click", FrameworkElement_Click);
                    WeakEventManager<Button, EventArgs>.AddHandler(bt, "Click", FrameworkElement_Click);
                }
            }
            catch (Exception e)
            {
                SolverenNotification.Show(e.Message, "RenderVisual exception", true);
            }
            finally
            {
                _lastSelectedUIElement.Style = beginStyle;
            }
        }

        /// <summary>
        /// Merging into the application resources makes the dictionary's keys visible to every
        /// resource lookup in the app. When the checkbox is on and an element is selected, the
        /// first Style found while enumerating Keys whose TargetType is exactly the element's type,
        /// not a base type, is applied and the property list refreshed. Later matches are ignored.
        /// </summary>
        private void AddToMergedDictionaryAndApplyFirstProperStyle(ResourceDictionary dic)
        {
            if (dic != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(dic);

                if (this.chbLoadResourceDictionary.IsChecked == true && _lastSelectedUIElement != null)
                {
                    foreach (var item in dic.Keys)
                    {
                        if (dic[item] is Style)
                        {
                            if ((dic[item] as Style).TargetType == _lastSelectedUIElement.GetType())
                            {
                                _lastSelectedUIElement.Style = dic[item] as Style;
                                RefreshProperties();
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through visual children and through the windows a window owns, hooking
        /// MouseMove on every FrameworkElement below the starting object but not on the object
        /// itself. Removing before adding keeps a single subscription if an element is visited
        /// again.
        /// </summary>
        private void InitializeEvents(DependencyObject dobj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dobj); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(dobj, i);

                if (d is FrameworkElement)
                {
                    WeakEventManager<FrameworkElement, EventArgs>.RemoveHandler(d as FrameworkElement, "MouseMove", FrameworkElement_MouseMoveEvent);
                    WeakEventManager<FrameworkElement, EventArgs>.AddHandler(d as FrameworkElement, "MouseMove", FrameworkElement_MouseMoveEvent);
                }

                InitializeEvents(d);
            }

            if (dobj is Window)
            {
                foreach (var item in (dobj as Window).OwnedWindows)
                {
                    InitializeEvents(item as DependencyObject);
                }
            }
        }

        /// <summary>
        /// Flushing the dispatcher to ContextIdle lets bindings and layout catch up with a property
        /// change. Items.Refresh then re-creates the list's view, so current values are read again.
        /// </summary>
        private void RefreshProperties()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle);
            listView.Items.Refresh();
        }

        /// <summary>
        /// Matches property names against the box text as a case-insensitive substring, over the
        /// whole cache; an empty box keeps every property. A new list is assigned so bound views
        /// are notified.
        /// </summary>
        private void PopulatePropertiesAccordingToSearchingText()
        {
            List<Property> properties = new List<Property>();

            foreach (Property item in _propertiesCache)
            {
                if (item.Name.ToLowerInvariant().Contains(tbSearchGridView.Text.ToLowerInvariant()))
                {
                    properties.Add(item);
                }
            }

            Properties = properties;
        }

        /// <summary>
        /// Counts all descendants, owned windows and their contents included, not just direct
        /// children: a Border holding a Grid that holds a TextBlock gives 2 for the Border.
        /// </summary>
        private void CountVisualChildren(DependencyObject current, ref int descendantCount)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(current, i);
                descendantCount++;
                CountVisualChildren(d, ref descendantCount);
            }

            if (current is Window)
            {
                foreach (var item in (current as Window).OwnedWindows)
                {
                    descendantCount++;
                    CountVisualChildren(item as DependencyObject, ref descendantCount);
                }
            }
        }

        /// <summary>
        /// Depth-first preorder, which is the order AddElementToVisualTree's parent lookup relies
        /// on; owned windows are placed one level below their owner.
        /// </summary>
        private void GenerateVisualTree(DependencyObject current, int indentLevel)
        {
            AddElementToVisualTree(current, indentLevel);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(current, i);
                GenerateVisualTree(d, indentLevel + 1);
            }

            if (current is Window)
            {
                foreach (var item in (current as Window).OwnedWindows)
                {
                    GenerateVisualTree(item as DependencyObject, indentLevel + 1);
                }
            }
        }

        /// <summary>
        /// The header reads like "[002] Grid (LayoutRoot)  (015)": the depth padded to three
        /// digits, the last dot-separated part of the type name, the Name if set, and the
        /// descendant count when non-zero. The parent is the last item added at the previous depth,
        /// which in preorder is the nearest open ancestor. For example, after a Border at 2 and a
        /// Grid at 3, a second child of the Border at depth 3 finds the Border. With no item at the
        /// previous depth, the item is only recorded in the map.
        /// </summary>
        private void AddElementToVisualTree(DependencyObject elem, int indentLevel)
        {
            int descendantCount = 0;
            CountVisualChildren(elem, ref descendantCount);

            TreeViewItem topItem = new TreeViewItem();
            topItem.Tag = elem;
            topItem.Header = "[" + indentLevel.ToString("D3") + "] " + elem.GetType().ToString().Split('.').Last()
                + ((elem is FrameworkElement && !string.IsNullOrEmpty((elem as FrameworkElement).Name)) ? " (" + (elem as FrameworkElement).Name + ") " : "")
                + (descendantCount > 0 ? " (" + descendantCount.ToString("D3") + ")" : "");

            TreeViewItem viewParent = null;
            foreach (var item in _visualTree.Keys)
            {
                if (_visualTree[item] == indentLevel - 1)
                {
                    viewParent = item;
                }
            }

            if (viewParent != null)
            {
                viewParent.Items.Add(topItem);
            }

            _visualTree[topItem] = indentLevel;
        }

        /// <summary>
        /// Logical children may be plain objects such as strings. They are counted, and the
        /// recursion stops at them because the cast yields null.
        /// </summary>
        private void CountLogicalChildren(DependencyObject current, ref int descendantCount)
        {
            if (current == null)
            {
                return;
            }

            foreach (var item in LogicalTreeHelper.GetChildren(current))
            {
                descendantCount++;
                CountLogicalChildren(item as DependencyObject, ref descendantCount);
            }
        }

        /// <summary>
        /// Uses the same header format and parent lookup as the visual mirror, but elem may be any
        /// object, so a string child shows as "[003] String".
        /// </summary>
        private void AddElementToLogicalTree(object elem, int indentLevel)
        {
            int descendantCount = 0;
            CountLogicalChildren(elem as DependencyObject, ref descendantCount);

            TreeViewItem topItem = new TreeViewItem();
            topItem.Tag = elem;
            topItem.Header = "[" + indentLevel.ToString("D3") + "] " + elem.GetType().ToString().Split('.').Last()
                + ((elem is FrameworkElement && !string.IsNullOrEmpty((elem as FrameworkElement).Name)) ? " (" + (elem as FrameworkElement).Name + ") " : "")
                + (descendantCount > 0 ? " (" + descendantCount.ToString("D3") + ")" : "");

            TreeViewItem viewParent = null;
            foreach (var item in _logicalTree.Keys)
            {
                if (_logicalTree[item] == indentLevel - 1)
                {
                    viewParent = item;
                }
            }

            if (viewParent != null)
            {
                viewParent.Items.Add(topItem);
            }

            _logicalTree[topItem] = indentLevel;
        }

        /// <summary>
        /// Recurses only into DependencyObjects; other logical children become leaves.
        /// </summary>
        private void GenerateLogicalTree(object current, int indentLevel)
        {
            AddElementToLogicalTree(current, indentLevel);

            DependencyObject currentDO = current as DependencyObject;

            if (currentDO != null)
            {
                foreach (object element in LogicalTreeHelper.GetChildren(currentDO))
                {
                    GenerateLogicalTree(element, indentLevel + 1);
                }
            }
        }

        /// <summary>
        /// Climbs logical parents and returns the topmost one. An element with no logical parent,
        /// such as a template part, is its own root, and a null input gives null.
        /// </summary>
        private DependencyObject FindLogicalTreeRoot(DependencyObject initial)
        {
            DependencyObject current = initial;
            DependencyObject result = initial;

            while (current != null)
            {
                result = current;
                current = LogicalTreeHelper.GetParent(current);
            }

            return result;
        }

        /// <summary>
        /// Climbs visual parents, starting with initial itself, to the first node that has a
        /// logical parent, and returns that node; if none has one, initial is returned.
        /// </summary>
        private DependencyObject FindClosestLogicalAncestor(DependencyObject initial)
        {
            DependencyObject current = initial;
            DependencyObject result = initial;

            while (current != null)
            {
                if (LogicalTreeHelper.GetParent(current) != null)
                {
                    result = current;
                    break;
                }
                current = VisualTreeHelper.GetParent(current);
            }

            return result;
        }

        /// <summary>
        /// Writes each logical node, prefixed with "+++&gt;", to the trace output in depth-first
        /// preorder.
        /// </summary>
        private void TraverseLogicalTree(object current)
        {
            Trace.WriteLine("+++>" + current);
            DependencyObject currentDO = current as DependencyObject;

            if (currentDO != null)
            {
                foreach (object logicalChild in LogicalTreeHelper.GetChildren(currentDO))
                {
                    TraverseLogicalTree(logicalChild);
                }
            }
        }

        /// <summary>
        /// Builds the hover thumbnail only for a visible FrameworkElement with a non-zero size;
        /// other targets leave the popup as it is, and a source that is not a TreeViewItem closes
        /// it.
        /// </summary>
        private void OnTreeViewItemMouseEnter()
        {
            if (_tumbnailPopup != null)
            {
                if (_lastTreeMouseOverElement is TreeViewItem)
                {                    
                    FrameworkElement fe = (_lastTreeMouseOverElement as TreeViewItem).Tag as FrameworkElement;

                    if (fe != null && fe.Visibility == Visibility.Visible && fe.ActualHeight != 0 && fe.ActualWidth != 0)
                    {
                        // Thumbnails are 200 units high unless the element is more than twice as
                        // wide as it is high, in which case the width is held at 400. So 800×100
                        // gives 400×50, 300×200 gives 300×200, and a 100×1000 element gives
                        // 20×200.
                        double szHeight = 200;
                        if (fe.ActualWidth / fe.ActualHeight > 2)
                        {
                            szHeight = 2 * szHeight / (fe.ActualWidth / fe.ActualHeight);
                        }

                        double szWidth = szHeight * fe.ActualWidth / fe.ActualHeight;

                        var rect = new Rect(0, 0, szWidth, szHeight);

                        // The VisualBrush stretches the live element into the rectangle, so the
                        // thumbnail is drawn at thumbnail size without laying out the element
                        // again.
                        var db = new DrawingVisual();
                        using (var ctx = db.RenderOpen())
                        {
                            var visualBrush = new VisualBrush(fe);

                            ctx.DrawRectangle(Brushes.Transparent, null, rect);
                            ctx.DrawRectangle(visualBrush, null, rect);
                        }

                        double dpiX = 300;
                        double dpiY = 300;

                        // Since PixelsPerInchX is 96 × DpiScaleX, each factor comes to 300/96 =
                        // 3.125 at any monitor scale. A 400×50 thumbnail becomes a 1250×156 pixel
                        // bitmap at 300 DPI, which displays again as 400×50.
                        double scaleX = dpiX / VisualTreeHelper.GetDpi(fe).PixelsPerInchX * VisualTreeHelper.GetDpi(fe).DpiScaleX;
                        double scaleY = dpiY / VisualTreeHelper.GetDpi(fe).PixelsPerInchY * VisualTreeHelper.GetDpi(fe).DpiScaleY;
                        var bmp = new RenderTargetBitmap(
                            Math.Max(1, (int)(rect.Width * scaleX)),
                            Math.Max(1, (int)(rect.Height * scaleY)),
                            dpiX,
                            dpiY,
                            PixelFormats.Pbgra32);

                        bmp.Render(db);

                        Image im = new Image();
                        im.Source = bmp;

                        // The popup is re-targeted to the hovered item each time, so with Left
                        // placement it opens beside that item.
                        _tumbnailPopup.Child = im;
                        _tumbnailPopup.PlacementTarget = _lastTreeMouseOverElement as UIElement;
                        _tumbnailPopup.IsOpen = true;
                    }
                }
                else
                {
                    _tumbnailPopup.IsOpen = false;
                }
            }
        }
    }
}
