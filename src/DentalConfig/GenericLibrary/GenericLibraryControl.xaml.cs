/*
 * Shows a library selection as up to three cascading comboboxes, each bound to a level of an
 * IFilteredLibrary: library names, types and subtypes. An optional favorites user control can
 * mirror the library-name level. ResetBindings is the central routine: it rebuilds the combobox
 * bindings and event subscriptions whenever the library, the level offset, or the load state
 * changes. Loaded and Unloaded pair up, so bindings and handlers are dropped while the control is
 * off-screen and rebuilt when it returns. Selection changes flow both ways between the library and
 * the favorites control, with a flag that stops the echo. The control can also load a folder into
 * the library, synchronously or asynchronously.
 */
using DentalGUIHelper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DentalConfig.GenericLibrary;
using System.Reflection;

namespace DentalConfig.GenericLibrary
{
	/// <summary>
	/// Interaction logic for GenericLibraryControl.xaml
	/// </summary>
	public partial class GenericLibraryControl : UserControl
	{
		#region Variables
		/// <summary>
		/// Holds the library whose SelectionChangedAndEventsProcessed event this control is
		/// attached to. LibraryChanged sets it to the new library, and ResetBindings and
		/// UserControl_Unloaded use it to attach or detach Library_SelectionChanged.
		/// </summary>
		private IFilteredLibrary _oldLibrary = null;
		/// <summary>
		/// Set true by UserControl_loaded and false by UserControl_Unloaded. While it is false,
		/// LibraryChanged skips rebinding, and ResetBindings pushes initial values into the
		/// favorites control itself.
		/// </summary>
		private bool loaded = false;
		/// <summary>
		/// True only while favControlI_PropertyChanged writes Library.SelectedLibrary. It lets
		/// library_PropertyChanged skip copying that same value back into the favorites control.
		/// </summary>
		private bool _applyingFromFavcontrol = false;
		#endregion

		#region Dependency Properties
		private static readonly DependencyProperty AllowLoadProperty = DependencyProperty.Register("AllowLoad", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
		private static readonly DependencyProperty AllowClearProperty = DependencyProperty.Register("AllowClear", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(true));
		private static readonly DependencyProperty AllowAsyncLoadProperty = DependencyProperty.Register("AllowAsyncLoad", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
		private static readonly DependencyProperty DisableSubSelectionsProperty =
			DependencyProperty.Register("DisableSubSelections", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));
		/// <summary>
		/// Created lazily on first access and then reused. Its CanExecute is CanLoadFolder, which
		/// is false while an async load runs.
		/// </summary>
		public ICommand LoadFolderCommand { get { if(_LoadFolderCommand == null) _LoadFolderCommand = new RelayCommand(LoadFolder, CanLoadFolder); return _LoadFolderCommand; } }
		public ICommand ClearSelectionCommand { get
			{
				// Clears the selection at the first level the comboboxes show. At level offset 0
				// it clears SelectedLibrary, at 1 SelectedType, at 2 SelectedSubType. Any other
				// offset does nothing.
				if(_ClearSelectionCommand == null) _ClearSelectionCommand = new RelayCommand((o)=>
				{
					if(Library == null) return;
					// The levels shift with NumLevelsSelectedFromCode, matching the way
					// ResetBindings binds the first combobox to libraries, types or subtypes.
					if(NumLevelsSelectedFromCode == 0) Library.SelectedLibrary = null;
					else if(NumLevelsSelectedFromCode == 1) Library.SelectedType = null;
					else if(NumLevelsSelectedFromCode == 2) Library.SelectedSubType = null;
				}, (o) => { if(Library != null && (Library.SelectedLibrary.HasValue && string.IsNullOrWhiteSpace(Library.SelectedLibrary.Value.Keyword) == false ||
					Library.IsMixedSelection || Library.SelectedNonExistingValues)) return true; return false; });
				// The command is enabled only when a library is set and it has a library selected
				// with a non-blank Keyword, or it reports a mixed selection, or it reports
				// selected values that do not exist.
				return _ClearSelectionCommand;
			} }

		public bool AllowLoad
		{
			get => (bool)GetValue(AllowLoadProperty);
			set => SetValue(AllowLoadProperty, value);
		}
		public bool AllowClear
		{
			get => (bool) GetValue(AllowClearProperty);
			set => SetValue(AllowClearProperty, value);
		}

		public bool AllowAsyncLoad
		{
			get => (bool) GetValue(AllowAsyncLoadProperty);
			set => SetValue(AllowAsyncLoadProperty, value);
		}

		public bool DisableSubSelections
		{
			get => (bool) GetValue(DisableSubSelectionsProperty);
			set => SetValue(DisableSubSelectionsProperty, value);
		}

		public static readonly DependencyProperty LibraryProperty =
			DependencyProperty.Register("Library", typeof(IFilteredLibrary), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(null, LibraryChanged));

		// #####################
		// #### public Library
		// #####################
		public IFilteredLibrary Library
		{
			// The as-cast returns null both when nothing is set and when the stored value is not
			// an IFilteredLibrary.
			get => GetValue(LibraryProperty) as IFilteredLibrary;
			set
			{
				// Setting this runs LibraryChanged, which updates the labels and, once the control
				// has loaded, rebinds the comboboxes.
				SetValue(LibraryProperty, value);
			}
		}

		public static readonly DependencyProperty SelectEntryTextProperty =
			DependencyProperty.Register("SelectEntryText", typeof(string), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(ConfigBase.Translation["GenericLibraryControl.SelectEntry"]));

		// #####################
		// #### public SelectEntryText
		// #####################
		public string SelectEntryText
		{
			get => GetValue(SelectEntryTextProperty) as string;
			set { SetValue(SelectEntryTextProperty, value); }
		}

		public static readonly DependencyProperty NotInstalledTextProperty =
			DependencyProperty.Register("NotInstalledText", typeof(string), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(ConfigBase.Translation["GenericLibraryControl.NotInstalled"]));

		// #####################
		// #### public NotInstalledText
		// #####################
		public string NotInstalledText
		{
			// Used as the favorites hint when the library reports selected values that do not
			// exist; this takes precedence over the mixed text.
			get => GetValue(NotInstalledTextProperty) as string;
			set { SetValue(NotInstalledTextProperty, value); }
		}
		// #####################
		// #### public Mixed Text
		// #####################
		public string MixedText
		{
			// This is a plain property, not a dependency property, so it raises no change
			// notification. It is read each time a hint label is built.
			get => ConfigBase.Translation["GenericLibraryControl.MixedSelection"];
		}

		public static readonly DependencyProperty SelectTypeTextProperty =
			DependencyProperty.Register("SelectTypeText", typeof(string), typeof(GenericLibraryControl), new FrameworkPropertyMetadata("Select Type"));

		// #####################
		// #### public SelectTypeText
		// #####################
		public string SelectTypeText
		{
			get => GetValue(SelectTypeTextProperty) as string;
			set => SetValue(SelectTypeTextProperty, value);
		}

		public static readonly DependencyProperty SelectSubtypeTextProperty =
			DependencyProperty.Register("SelectSubtypeText", typeof(string), typeof(GenericLibraryControl), new FrameworkPropertyMetadata("Select Subtype"));

		// #####################
		// #### public SelectSubtypeText
		// #####################
		public string SelectSubtypeText
		{
			get => GetValue(SelectSubtypeTextProperty) as string;
			set => SetValue(SelectSubtypeTextProperty, value);
		}

		private static readonly DependencyProperty OnlyLibrarySelectableProperty =
			DependencyProperty.Register("OnlyLibrarySelectable", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));

		public bool OnlyLibrarySelectable
		{
			get => (bool) GetValue(OnlyLibrarySelectableProperty);
			set => SetValue(OnlyLibrarySelectableProperty, value);
		}

		/// <summary>
		///     When the GenericLibraryControl is in any of the special modes, you can write to this property and it will show
		///     from which level onwards you want to have a selection possibility
		///     IF
		///     you have 2 items for selection/combobox, then only the second combobox/item can be selected
		///     This is needed in cases where you target doesnt directly offer the selection, but you can pass a complete string
		///     (containing salts), but
		///     also want to allow previously selected items to be selectable
		/// </summary>
		private static readonly DependencyProperty NumLevelsSelectedFromCodeProperty =
			DependencyProperty.Register("NumLevelsSelectedFromCode", typeof(int), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(0, DependencyPropertyChangedEvent));

		/// <summary>
		/// Changing this value immediately calls ResetBindings through
		/// DependencyPropertyChangedEvent. Only 0, 1 and 2 lead to any combobox being bound.
		/// </summary>
		public int NumLevelsSelectedFromCode
		{
			get => (int) GetValue(NumLevelsSelectedFromCodeProperty);
			set => SetValue(NumLevelsSelectedFromCodeProperty, value);
		}

		/// <summary>
		///     When the GenericLibraryControl is in any of the special modes, you can write to this property and it will show
		///     how many combobox entries will be available (regardless of if set programmatically or not)
		/// </summary>
		private static readonly DependencyProperty NumLevelsUserSelectableProperty =
			DependencyProperty.Register("NumLevelsUserSelectable", typeof(int), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(3));

		/// <summary>
		/// With the default 3 and an offset of 0, all three comboboxes are bound. With 1, only the
		/// first one is bound. Values greater than 1 and greater than 2 are what unlock the second
		/// and third comboboxes.
		/// </summary>
		public int NumLevelsUserSelectable
		{
			get => (int) GetValue(NumLevelsUserSelectableProperty);
			set => SetValue(NumLevelsUserSelectableProperty, value);
		}

		public static readonly DependencyProperty ComboBoxHeightProperty =
			DependencyProperty.Register("ComboBoxHeight", typeof(int), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(25));

		// #####################
		// #### public ComboBoxHeight
		// #####################
		public int ComboBoxHeight
		{
			get => (int) GetValue(ComboBoxHeightProperty);
			set => SetValue(ComboBoxHeightProperty, value);
		}

		/// <summary>
		/// No change callback is registered, so a new value only matters the next time LoadFolder
		/// opens the dialog.
		/// </summary>
		public static readonly DependencyProperty FolderProperty =
			DependencyProperty.Register("Folder", typeof(string), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(null, null));
		/// <summary>
		/// if a path is set, will be used by librabry LoadFolderButton as initial directory
		/// </summary>
		public string Folder
		{
			// When this is blank, LoadFolder starts in the application directory instead.
			get => (string) GetValue(FolderProperty);
			set => SetValue(FolderProperty, value);
		}

		private static readonly DependencyProperty AllComboboxesVerticallyAlignedProperty =
			DependencyProperty.Register("AllComboboxesVerticallyAligned", typeof(bool), typeof(GenericLibraryControl), new FrameworkPropertyMetadata(false));

		public bool AllComboboxesVerticallyAligned
		{
			get => (bool) GetValue(AllComboboxesVerticallyAlignedProperty);
			set => SetValue(AllComboboxesVerticallyAlignedProperty, value);
		}

		private static readonly DependencyProperty FavoritesControlProperty =
			DependencyProperty.Register("FavoritesControl", typeof(UserControl), typeof(GenericLibraryControl),
				new FrameworkPropertyMetadata(null, FavoritesControlPropertyChangedEvent));

		/// <summary>
		/// Any UserControl can be stored here. The synchronization code only uses it when it also
		/// implements IFavoritesControlForGenericLibraryControl.
		/// </summary>
		public UserControl FavoritesControl
		{
			get => (UserControl) GetValue(FavoritesControlProperty);
			set => SetValue(FavoritesControlProperty, value);
		}

		private static readonly DependencyProperty UseFavoritesControlProperty =
			DependencyProperty.Register("UseFavoritesControl", typeof(bool), typeof(GenericLibraryControl),
				new FrameworkPropertyMetadata(false, FavoritesControlPropertyChangedEvent));

		public bool UseFavoritesControl
		{
			// Changing this, or FavoritesControl, runs FavoritesControlPropertyChangedEvent. That
			// method creates a default favorites control whenever none is set, whichever value
			// this flag takes.
			get => (bool) GetValue(UseFavoritesControlProperty);
			set => SetValue(UseFavoritesControlProperty, value);
		}

		private static void FavoritesControlPropertyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// Does nothing if a favorites control is already set. Otherwise it creates one from a
			// type resolved by its assembly-qualified name and seeds it from this control's
			// current state.
			var glc = sender as GenericLibraryControl;
			if(glc.FavoritesControl == null)
			{
				// Type.GetType returns null if that assembly or type cannot be resolved.
				var userControl = Activator.CreateInstance(Type.GetType("DentalProcessorControls.Utility.LibraryFavoritesControl,DentalProcessorControls")) as UserControl;

				// The padding property is looked up by reflection and set only if the created
				// control exposes it publicly and it is writable.
				var pToSet = userControl.GetType().GetProperty("cbLibraryEntriesPadding", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
				if (null != pToSet && pToSet.CanWrite)
				{
					pToSet.SetValue(userControl, new Thickness(4, 4, 20, 4));
				}

				// Assigning FavoritesControl fires this same callback again. The null check at the
				// top ends that second call, because the property is no longer null.
				glc.FavoritesControl = userControl;

				var favControlI = userControl as IFavoritesControlForGenericLibraryControl;
				// The download settings and the async helper are copied here once. After that,
				// their own change callbacks keep them in sync.
				favControlI.DownloadMoreURL = glc.DownloadMoreURL;
				favControlI.ShowDownloadURL = glc.ShowDownloadURL;
				favControlI.DownloadMoreLibraryTypeName = glc.DownloadMoreLibraryTypeName;
				favControlI.IsRestoringSelectedItem = false;
				favControlI.AsyncHelper = glc.AsyncAwaitHelper;

				if (glc.Library != null)
				{
					favControlI.SourceGenericCollection = glc.Library.LibraryNames;
					favControlI.CurrentlySelectedGenerictem = glc.Library.SelectedLibrary;
					string labelText = glc.SelectEntryText;
					// The later assignment wins, so if both flags are true, the not-installed text
					// is shown instead of the mixed text.
					if(glc.Library.IsMixedSelection) labelText = glc.MixedText;
					if(glc.Library.SelectedNonExistingValues) labelText = glc.NotInstalledText;
					favControlI.HintLabel = labelText;
				}
				else if (glc.loaded)
				{
					favControlI.HintLabel = glc.SelectEntryText;
				}
			}
		}

		// DependencyProperty สำหรับ AsyncAwaitHelper
		public static readonly DependencyProperty AsyncAwaitHelperProperty =
			DependencyProperty.Register(
				"AsyncAwaitHelper",
				typeof(AsyncAwaitHelperBase),
				typeof(GenericLibraryControl),
				new UIPropertyMetadata(null, AsyncAwaitHelperPropertyChangedEvent));

		public AsyncAwaitHelperBase AsyncAwaitHelper
		{
			get => (AsyncAwaitHelperBase)GetValue(AsyncAwaitHelperProperty);
			set => SetValue(AsyncAwaitHelperProperty, value);
		}

		private static void AsyncAwaitHelperPropertyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// Forwards the helper to an existing favorites control. The initial copy happens when
			// that control is created.
			var glc = sender as GenericLibraryControl;
			if (glc == null) return;

			var favControlI = glc.FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI != null)
			{
				favControlI.AsyncHelper = glc.AsyncAwaitHelper;
			}
		}

		// DependencyProperties สำหรับ Download More
		public static readonly DependencyProperty DownloadMoreURLProperty =
			DependencyProperty.Register(
				"DownloadMoreURL",
				typeof(string),
				typeof(GenericLibraryControl),
				new UIPropertyMetadata(null, DownloadMorePropertyChangedEvent));

		public static readonly DependencyProperty DownloadMoreLibraryTypeNameProperty =
			DependencyProperty.Register(
				"DownloadMoreLibraryTypeName",
				typeof(string),
				typeof(GenericLibraryControl),
				new UIPropertyMetadata(null, DownloadMorePropertyChangedEvent));

		public static readonly DependencyProperty ShowDownloadURLProperty =
			DependencyProperty.Register(
				"ShowDownloadURL",
				typeof(bool),
				typeof(GenericLibraryControl),
				new UIPropertyMetadata(false, DownloadMorePropertyChangedEvent));

		// Properties
		public string DownloadMoreURL
		{
			get => (string)GetValue(DownloadMoreURLProperty);
			set => SetValue(DownloadMoreURLProperty, value);
		}

		public string DownloadMoreLibraryTypeName
		{
			get => (string)GetValue(DownloadMoreLibraryTypeNameProperty);
			set => SetValue(DownloadMoreLibraryTypeNameProperty, value);
		}

		public bool ShowDownloadURL
		{
			get => (bool)GetValue(ShowDownloadURLProperty);
			set => SetValue(ShowDownloadURLProperty, value);
		}

		// Helper method สำหรับอัพเดท FavoritesControl
		private static void DownloadMorePropertyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// This callback is shared by all three download properties, so every change re-sends
			// all three values to the favorites control.
			var glc = sender as GenericLibraryControl;
			var favControlI = glc.FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI != null)
			{
				favControlI.DownloadMoreURL = glc.DownloadMoreURL;
				favControlI.DownloadMoreLibraryTypeName = glc.DownloadMoreLibraryTypeName;
				favControlI.ShowDownloadURL = glc.ShowDownloadURL;
			}
		}
		#endregion
		#region Private static Methods
		private static void DependencyPropertyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// Registered only for NumLevelsSelectedFromCode, so changing the level offset
			// immediately rebuilds all combobox bindings.
			ResetBindings(sender as GenericLibraryControl);
		}

		private bool _bindingsCleared = false;
		private void UserControl_loaded(object sender, RoutedEventArgs e)
		{
			// Bindings are rebuilt on the first Loaded event and again after an Unloaded event
			// cleared them. A repeated Loaded event without an unload in between keeps the
			// existing bindings.
			if (_bindingsCleared || loaded == false)
			{
				ResetBindings(this);
			}
			loaded = true;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			{
				// Removes all six combobox bindings and both PropertyChanged subscriptions. This
				// way an unloaded control does not react to library or favorites changes;
				// _bindingsCleared then makes the next Loaded event rebuild them.
				BindingOperations.ClearBinding(cbbCompareEntry, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(cbbCompareEntry, ItemsControl.ItemsSourceProperty);
				BindingOperations.ClearBinding(cbbCompareType, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(cbbCompareType, ItemsControl.ItemsSourceProperty);
				BindingOperations.ClearBinding(cbbCompareSubType, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(cbbCompareSubType, ItemsControl.ItemsSourceProperty);
				if(_oldLibrary != null) _oldLibrary.SelectionChangedAndEventsProcessed -= Library_SelectionChanged;
			}

			IFavoritesControlForGenericLibraryControl favControlI = FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI != null)
			{
				INotifyPropertyChanged notifyPropChanged = Library as INotifyPropertyChanged;
				if(notifyPropChanged != null) notifyPropChanged.PropertyChanged -= library_PropertyChanged;
				notifyPropChanged = favControlI as INotifyPropertyChanged;
				if(notifyPropChanged != null) notifyPropChanged.PropertyChanged -= favControlI_PropertyChanged;
			}

			_bindingsCleared = true;
			loaded = false;
		}
		/// <summary>
		/// Every call first clears all bindings, then binds the comboboxes according to the level
		/// offset. It attaches handlers with a remove-then-add pattern, so repeated calls never add
		/// duplicates. With resetGuiValues, the combobox selections are also set to null before
		/// rebinding.
		/// </summary>
		public static void ResetBindings(GenericLibraryControl c, bool resetGuiValues = false)
		{
			if (c == null) return;
			// stop bindings, if available
			{
				BindingOperations.ClearBinding(c.cbbCompareEntry, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(c.cbbCompareEntry, ItemsControl.ItemsSourceProperty);
				BindingOperations.ClearBinding(c.cbbCompareType, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(c.cbbCompareType, ItemsControl.ItemsSourceProperty);
				BindingOperations.ClearBinding(c.cbbCompareSubType, Selector.SelectedValueProperty);
				BindingOperations.ClearBinding(c.cbbCompareSubType, ItemsControl.ItemsSourceProperty);
				if(resetGuiValues)
				{
					c.cbbCompareEntry.SelectedItem = null;
					c.cbbCompareType.SelectedItem = null;
					c.cbbCompareSubType.SelectedItem = null;
				}
			}

			// everytime? or only when loaded? idk... i think its better this way. we just have to remove the event before we fill it up again
			// setup sources and update sources when library changes (clears itemssources, which would break ui thread)

			Binding librarySource = new Binding("LibraryNames")
			{
				Source = c.Library,
				Mode = BindingMode.OneWay
			};
			// All sources are one-way and all selections two-way, so choosing an item in a
			// combobox writes straight back into the library's Selected* property.
			Binding typeSource = new Binding("CurrentTypes")
			{
				Source = c.Library,
				Mode = BindingMode.OneWay
			};
			Binding subTypeSource = new Binding("CurrentSubtypes")
			{
				Source = c.Library,
				Mode = BindingMode.OneWay
			};

			Binding librarySelectionTwoWay = new Binding("SelectedLibrary")
			{
				Source = c.Library,
				Mode = BindingMode.TwoWay
			};
			Binding typeSelectionTwoWay = new Binding("SelectedType")
			{
				Source = c.Library,
				Mode = BindingMode.TwoWay
			};
			Binding subTypeSelectionTwoWay = new Binding("SelectedSubType")
			{
				Source = c.Library,
				Mode = BindingMode.TwoWay
			};

			// The offset shifts which library level each combobox shows. For example, with
			// NumLevelsSelectedFromCode = 1 and NumLevelsUserSelectable = 3, the first combobox
			// shows CurrentTypes, the second shows CurrentSubtypes, and the third stays unbound.
			if (c.NumLevelsSelectedFromCode == 0)
			{
				c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, librarySource);
				c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, librarySelectionTwoWay);
				if(c.NumLevelsUserSelectable > 1)
				{
					c.cbbCompareType.SetBinding(ItemsControl.ItemsSourceProperty, typeSource);
					c.cbbCompareType.SetBinding(Selector.SelectedValueProperty, typeSelectionTwoWay);
				}
				if(c.NumLevelsUserSelectable > 2)
				{
					c.cbbCompareSubType.SetBinding(ItemsControl.ItemsSourceProperty, subTypeSource);
					c.cbbCompareSubType.SetBinding(Selector.SelectedValueProperty, subTypeSelectionTwoWay);
				}
			}
			else if (c.NumLevelsSelectedFromCode == 1)
			{
				c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, typeSource);
				c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, typeSelectionTwoWay);
				if(c.NumLevelsUserSelectable > 1)
				{
					c.cbbCompareType.SetBinding(ItemsControl.ItemsSourceProperty, subTypeSource);
					c.cbbCompareType.SetBinding(Selector.SelectedValueProperty, subTypeSelectionTwoWay);
				}
			}
			else if (c.NumLevelsSelectedFromCode == 2)
			{
					// With two levels already chosen from code, only the subtype level remains,
					// and it goes into the first combobox whatever NumLevelsUserSelectable is.
					c.cbbCompareEntry.SetBinding(ItemsControl.ItemsSourceProperty, subTypeSource);
					c.cbbCompareEntry.SetBinding(Selector.SelectedValueProperty, subTypeSelectionTwoWay);
			}
			// This subscribes to _oldLibrary, which LibraryChanged keeps equal to the current
			// library. Removing the handler before adding it keeps at most one subscription.
			if (c._oldLibrary != null)
			{
				c._oldLibrary.SelectionChangedAndEventsProcessed -= c.Library_SelectionChanged;
				c._oldLibrary.SelectionChangedAndEventsProcessed += c.Library_SelectionChanged;
			}

			IFavoritesControlForGenericLibraryControl favControlI = c.FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI != null)
			{
				INotifyPropertyChanged notifyPropChanged = c.Library as INotifyPropertyChanged;
				if (notifyPropChanged != null)
				{
					notifyPropChanged.PropertyChanged -= c.library_PropertyChanged;
					notifyPropChanged.PropertyChanged += c.library_PropertyChanged;
				}

				notifyPropChanged = favControlI as INotifyPropertyChanged;
				if (notifyPropChanged != null)
				{
					notifyPropChanged.PropertyChanged -= c.favControlI_PropertyChanged;
					notifyPropChanged.PropertyChanged += c.favControlI_PropertyChanged;
				}

				// Initial values are pushed only before the first load. After loading,
				// LibraryChanged and library_PropertyChanged keep the favorites control updated.
				if (c.loaded == false && c.Library != null)
				{
					favControlI.SourceGenericCollection = c.Library.LibraryNames;
					favControlI.CurrentlySelectedGenerictem = c.Library.SelectedLibrary;
					string labelText = c.SelectEntryText;
					if(c.Library.IsMixedSelection) labelText = c.MixedText;
					if(c.Library.SelectedNonExistingValues) labelText = c.NotInstalledText;
					favControlI.HintLabel = labelText;
				}
				else if (c.loaded == false)
				{
					favControlI.HintLabel = ConfigBase.Translation["GenericLibraryControl.SelectEntry"];
				}

			}

			{
				// On the first binding, if the library already has a selection, the selection
				// handler is run once. This raises SelectionChanged and checks that the combobox
				// text matches the selected values.
				if (c.loaded == false && c.Library != null && c.Library.SelectedObject != null)
				{
					c.Library_SelectionChanged(c, new EventArgs()); //either is a mul lib or need to read in mul "mixed". did not work wihtout. or rather sometime not.
				}
			}
			// Marks the bindings as present, so a later Loaded event without an unload skips
			// rebuilding them.
			c._bindingsCleared = false;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Only builds the XAML tree. Bindings are created by ResetBindings on Loaded.
		/// </summary>
		public GenericLibraryControl()
		{
			InitializeComponent();
		}

		public GenericLibraryControl(IFilteredLibrary library)
		{
			// The library is set before InitializeComponent, so LibraryChanged runs while loaded
			// is false. It only sets labels and _oldLibrary; binding waits for the Loaded event.
			Library = library;
			InitializeComponent();
		}
		#endregion

		#region Events
		public event EventHandler SelectionChanged;

		/// <summary>
		/// When the user code uses the Clear method on the Libary, the textbox/combobox wont update to show empty.
		/// This listener is invoked when the internal selection change and can be used to fix this issue.
		/// </summary>
		private void Library_SelectionChanged(object sender, EventArgs e)
		{
			// fires after the above events
			SelectionChanged?.Invoke(this, new EventArgs());
			// A combobox whose displayed Text differs from its SelectedValue's string means the
			// binding and the display disagree. For example, if the text still reads an old entry
			// after the library reloaded, every binding is rebuilt and the combobox selections are
			// cleared so they follow the library again.
			if ((cbbCompareEntry != null && cbbCompareEntry.SelectedValue != null && cbbCompareEntry.Text != cbbCompareEntry.SelectedValue.ToString())
				||
				(cbbCompareType != null && cbbCompareType.SelectedValue != null && cbbCompareType.Text != cbbCompareType.SelectedValue.ToString())
				||
				(cbbCompareSubType != null && cbbCompareSubType.SelectedValue != null && cbbCompareSubType.Text != cbbCompareSubType.SelectedValue.ToString())
				)
			{
				Trace.WriteLine("Bindings error. Reseting Bindings... Known case where this happen: reloading of an entry if after cache invalid check");
				ResetBindings(this, resetGuiValues: true);
			}
		}
		#endregion

		/// <summary>
		/// Each dropdown event from the comboboxes is re-raised with this control as the sender.
		/// </summary>
		private void cbbCompareType_DropDownOpened(object sender, EventArgs e)
		{
			DropDownOpened?.Invoke(this, new EventArgs());
		}
		public event EventHandler DropDownOpened;
		private void cbb_DropDownClosed(object sender, EventArgs e)
		{
			DropDownClosed?.Invoke(this, new EventArgs());
		}
		public event EventHandler DropDownClosed;

		private RelayCommand _LoadFolderCommand = null;
		private RelayCommand _ClearSelectionCommand = null;

		public event EventHandler BeforeLoadFolder = null;
		public event EventHandler AfterLoadFolder = null;
		public event EventHandler LoadedFolder = null;

		/// <summary>
		/// While true, CanLoadFolder returns false, so the load command is disabled during an async
		/// load.
		/// </summary>
		bool _IsLoading = false;
		/// <summary>
		/// BeforeLoadFolder fires before the dialog opens, and AfterLoadFolder fires in the finally
		/// block even when the dialog is cancelled or loading throws. LoadedFolder fires only after
		/// a folder was chosen and loaded.
		/// </summary>
		protected async void LoadFolder(object param)
		{
			BeforeLoadFolder?.Invoke(this, new EventArgs());
			try
			{
				var fld = new System.Windows.Forms.FolderBrowserDialog();

				fld.RootFolder = Environment.SpecialFolder.MyComputer;
				if(!string.IsNullOrWhiteSpace(Folder) ) fld.SelectedPath = Folder;
				else fld.SelectedPath = ConfigBase.ApplicationSettings.AppDir;
				

				// The as-cast gives null when the main window does not implement the WinForms
				// interface, or when there is no application.
				var window = Application.Current?.MainWindow as System.Windows.Forms.IWin32Window; // Cast to IWin32Window
				if (fld.ShowDialog(window) == System.Windows.Forms.DialogResult.OK)
				{
					if(AllowAsyncLoad)
					{
						_IsLoading = true;
						// Asks WPF to re-evaluate CanExecute, so bound buttons disable as soon as
						// the async load starts and re-enable once it finishes.
						CommandManager.InvalidateRequerySuggested();
						await Library.LibraryToFilter.LoadFolderAsync(fld.SelectedPath);
						_IsLoading = false;
						CommandManager.InvalidateRequerySuggested();
					}
					else
					{
						// Without AllowAsyncLoad, the folder is loaded on the calling thread and
						// _IsLoading is never set.
						Library.LibraryToFilter.LoadFolder(fld.SelectedPath);
					}
					LoadedFolder?.Invoke(this, new EventArgs());
				}
			}
			finally
			{
				AfterLoadFolder?.Invoke(this, new EventArgs());
			}
		}
		/// <summary>
		/// Derived classes can override this to add conditions to the load command.
		/// </summary>
		protected virtual bool CanLoadFolder(object param)
		{
			return !_IsLoading;
		}
		/// <summary>
		/// Runs whenever Library changes. It sets the three combobox labels from display
		/// attributes, switches the selection-event subscription to the new library, and rebinds if
		/// the control is already loaded. If the new value is null, it returns before touching
		/// _oldLibrary.
		/// </summary>
		private static void LibraryChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			GenericLibraryControl glc = sender as GenericLibraryControl;
			if (glc == null || glc.Library == null) return;
			if(glc.Library.LibraryObjectType != null)
			{
				// Only public properties marked with DisplayInformationAttribute on the library's
				// object type take part in choosing labels.
				var propertys_with_dispInfoRaw =
				from p in glc.Library.LibraryObjectType.GetProperties()
				where System.Attribute.IsDefined(p, typeof(DisplayInformationAttribute))
				select p;
				var propertys_with_dispInfo = propertys_with_dispInfoRaw.ToList();

				foreach (var p in propertys_with_dispInfo)
				{
					DisplayInformationAttribute pInfo = (DisplayInformationAttribute)p.GetCustomAttribute(typeof(DisplayInformationAttribute), false);
					string typeName = glc.Library.LibraryToFilter?.GetType().Name;
					string potLocalizedText = "";
					// Each label is matched to the attribute's level shifted by the offset. For
					// example, with offset 1, a property definable at level 2 labels the second
					// combobox, using the translation key GenericLibraryControl.<filter type
					// name>.Select.<property name> if it exists, or the generic text otherwise. If
					// several properties match the same level, the last one wins.
					if(pInfo.IsDefinableInLevel(glc.NumLevelsSelectedFromCode))
						glc.SelectEntryText = (typeName != null && ConfigBase.Translation.TryTranslate("GenericLibraryControl." + typeName + ".Select." + p.Name, out potLocalizedText)) ? potLocalizedText : ConfigBase.Translation["GenericLibraryControl.SelectEntry"];
					if(pInfo.IsDefinableInLevel(1 + glc.NumLevelsSelectedFromCode))
						glc.SelectTypeText = (typeName != null && ConfigBase.Translation.TryTranslate("GenericLibraryControl." + typeName + ".Select." + p.Name, out potLocalizedText)) ? potLocalizedText : ConfigBase.Translation["GenericLibraryControl.SelectType"];
					if(pInfo.IsDefinableInLevel(2 + glc.NumLevelsSelectedFromCode))
						glc.SelectSubtypeText = (typeName != null && ConfigBase.Translation.TryTranslate("GenericLibraryControl." + typeName + ".Select." + p.Name, out potLocalizedText)) ? potLocalizedText : ConfigBase.Translation["GenericLibraryControl.SelectSubtype"];
				}
			}
			// The handler is removed here and added back by ResetBindings. Before loading, the new
			// library gets its subscription on the Loaded event.
			if (glc._oldLibrary != null) glc._oldLibrary.SelectionChangedAndEventsProcessed -= glc.Library_SelectionChanged;
			glc._oldLibrary = glc.Library;
			if (glc.loaded)
			{
				ResetBindings(sender as GenericLibraryControl);

				IFavoritesControlForGenericLibraryControl favControlI = glc.FavoritesControl as IFavoritesControlForGenericLibraryControl;
				if (favControlI != null)
				{
					// ResetBindings does not push values into the favorites control once loaded,
					// so the new library's names and selection are copied here.
					favControlI.SourceGenericCollection = glc.Library.LibraryNames;
					favControlI.CurrentlySelectedGenerictem = glc.Library.SelectedLibrary;
				}

				if (glc.Library != null && glc.Library.SelectedObject != null)
				{
					glc.Library_SelectionChanged(glc, new EventArgs());//either is a mul lib or need to read in mul "mixed". did not work wihtout.
				}
			}
		}

		private void favControlI_PropertyChanged(object sender, PropertyChangedEventArgs a)
		{
			// Selection changes from the favorites control are queued on the dispatcher. The
			// library is updated on the UI thread after the current event has finished.
			var favControlI = FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI == null) return;
			Dispatcher.BeginInvoke(new Action(
			() =>
			{
				if(Library == null || favControlI == null) return;
				if(a.PropertyName == "CurrentlySelectedGenerictem")
				{
					// Set SelectedObject from setting CurrentlySelectedObject
					if(Library.SelectedLibrary != favControlI.CurrentlySelectedGenerictem)
					{
						try
						{
							// The flag covers the write to SelectedLibrary, so
							// library_PropertyChanged does not write the same value back into the
							// favorites control. The finally block clears it even if the setter
							// throws.
							_applyingFromFavcontrol = true;
							Library.SelectedLibrary = favControlI.CurrentlySelectedGenerictem;
						}
						finally
						{
							_applyingFromFavcontrol = false;
						}
					}
				}
			}), null);
		}
		private void library_PropertyChanged(object sender, PropertyChangedEventArgs a)
		{
			// Library notifications may arrive on any thread. They are re-posted to the UI thread,
			// and the handler runs again there before touching the favorites control.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(
				() =>
				{
					library_PropertyChanged(sender, a);
				}), null);
				return;
			}

			var favControlI = FavoritesControl as IFavoritesControlForGenericLibraryControl;
			if (favControlI == null) return;
			// Update the list contents of the favorites control when LibraryNames changes
			if (a.PropertyName == "LibraryNames" && Library != null)
			{
				favControlI.SourceGenericCollection = Library.LibraryNames;
			}
			// Skipped while the value came from the favorites control itself, which prevents a
			// feedback loop between the two.
			if (a.PropertyName == "SelectedLibrary" && Library != null && !_applyingFromFavcontrol)
			{
				// Update the CurrentlySelectedObject when SelectedObject changes
				favControlI.CurrentlySelectedGenerictem = Library.SelectedLibrary;
			}

			// Update hint based on selection
			if (a.PropertyName == "SelectedNonExistingValues" || a.PropertyName == "IsMixedSelection")
			{
				if (Library == null || favControlI == null)
					return;

				// Priority is not-installed, then mixed, then the default select text. For
				// example, with IsMixedSelection true and SelectedNonExistingValues false, the
				// hint becomes MixedText.
				string labelText = SelectEntryText;
				if (Library.IsMixedSelection)
					labelText = MixedText;
				if (Library.SelectedNonExistingValues)
					labelText = NotInstalledText;
				favControlI.HintLabel = labelText;
			}
		}
	}
}
