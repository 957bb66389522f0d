/*
 * Gives WPF elements generated UI Automation ids. Class handlers catch each element's SizeChanged
 * event, and only elements that raise that event after RegisterAllClassHandlers has run are
 * covered. The handler builds an id from the element's own type, then the full type name of its
 * nearest UserControl in the logical tree, or of its window if there is none, then ".Name" when
 * the element has a Name. For elements with no Name, CheckForName inserts a running number. It
 * keeps that number in a dictionary on the UserControl or window, or in one static dictionary when
 * there is neither, so the numbers follow the order in which elements are first sized.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Primitives = System.Windows.Controls.Primitives;

namespace DentalConfig
{ 	
	public static class AutomationIdHelper
	{
		/// <summary>
		/// Every generated id starts with this prefix. The handler treats an AutomationId that
		/// already starts with it as done, and CheckForName removes it and puts it back when it
		/// inserts the running number.
		/// </summary>
		public const string ID_PREFIX = "id_";

		/// <summary>
		/// Attached to a UserControl or window. It maps a path id to how many nameless elements
		/// have received that id so far. The metadata gives no default, so it starts as null and
		/// CheckForName creates it on first use.
		/// </summary>
		private static readonly DependencyProperty NamelessObjectsInPathCounterProperty = DependencyProperty.RegisterAttached(
			"NamelessObjectsInPathCounter",
			typeof (Dictionary<string, int>),
			typeof (AutomationIdHelper),
			new PropertyMetadata());

		/// <summary>
		/// Counter used for nameless elements that have neither a UserControl ancestor nor a
		/// window. Because it is static, it is shared by every such element in the process.
		/// </summary>
		private static Dictionary<string, int> GlobalNamelessObjectsInPathCounter { get; set; }

		private static Dictionary<string, int> GetNamelessObjectsInPathCounter(DependencyObject obj)
		{
			return (Dictionary<string, int>)obj.GetValue(NamelessObjectsInPathCounterProperty);
		}

		private static void SetNamelessObjectsInPathCounter(DependencyObject obj, Dictionary<string, int> value)
		{
			obj.SetValue(NamelessObjectsInPathCounterProperty, value);
		}

		/// <summary>
		/// The two settings are checked separately and both can be on. One covers every UIElement
		/// and ContentElement, the other a list of window, popup and control types. When both
		/// handlers fire for the same element, the second finds the "id_" prefix and returns, so
		/// the counter is not bumped twice.
		/// </summary>
		public static void RegisterAllClassHandlers ()
		{
			if (ConfigBase.ApplicationSettings.GenerateAutomatedAutomationIdsForAllElements)
			{
				// sizeChanged instead of loaded, because somehow we cannot get a correct name for any element in the loaded event
				EventManager.RegisterClassHandler(typeof (UIElement), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<UIElement>));
				EventManager.RegisterClassHandler(typeof (ContentElement), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ContentElement>));
			}
			if (ConfigBase.ApplicationSettings.GenerateAutomatedAutomationIds)
			{
				// sizeChanged instead of loaded, because somehow we cannot get a correct name for any element in the loaded event
				EventManager.RegisterClassHandler(typeof (Window), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Window>));
				EventManager.RegisterClassHandler(typeof (Primitives.Popup), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.Popup>));
				EventManager.RegisterClassHandler(typeof (Primitives.ButtonBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.ButtonBase>));
				EventManager.RegisterClassHandler(typeof (Primitives.Selector), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.Selector>));
				EventManager.RegisterClassHandler(typeof (ListBoxItem), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ListBoxItem>));
				EventManager.RegisterClassHandler(typeof (TabItem), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<TabItem>));
				EventManager.RegisterClassHandler(typeof (HeaderedItemsControl), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<HeaderedItemsControl>));
				EventManager.RegisterClassHandler(typeof (Primitives.MenuBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.MenuBase>));
				EventManager.RegisterClassHandler(typeof (Primitives.DocumentViewerBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.DocumentViewerBase>));
				EventManager.RegisterClassHandler(typeof (Primitives.ResizeGrip), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.ResizeGrip>));
				EventManager.RegisterClassHandler(typeof (Primitives.Thumb), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.Thumb>));
				EventManager.RegisterClassHandler(typeof (Expander), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Expander>));
				EventManager.RegisterClassHandler(typeof (Primitives.TextBoxBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.TextBoxBase>));
				EventManager.RegisterClassHandler(typeof (PasswordBox), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<PasswordBox>));
				EventManager.RegisterClassHandler(typeof (Primitives.DocumentViewerBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.DocumentViewerBase>));
				EventManager.RegisterClassHandler(typeof (Slider), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Slider>));
				EventManager.RegisterClassHandler(typeof (ScrollViewer), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ScrollViewer>));
				EventManager.RegisterClassHandler(typeof (Primitives.ScrollBar), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Primitives.ScrollBar>));
			}
		}

		/// <summary>
		/// SizeChanged fires on every resize. The prefix check is what keeps a resize from
		/// rebuilding an existing id and raising the counters again. A source that is not a T is
		/// ignored.
		/// </summary>
		private static void SetupAutomationId_OnSizeChanged<T> (object sender, RoutedEventArgs e) where T : DependencyObject
		{
			T dependencyObject = e.OriginalSource as T;
			if (dependencyObject == null || dependencyObject.GetValue(AutomationProperties.AutomationIdProperty).ToString().StartsWith(ID_PREFIX))
				return;

			//  parent e.g. control
			DependencyObject parent = GetAutomationIdParent<UserControl>(dependencyObject);
			string automationId;
			// With a UserControl ancestor, that control owns the counter and names the path.
			// Otherwise the window does both. With no window, parent stays null and CheckForName
			// falls back to the static counter.
			if (parent != null)
				automationId = GetAutomationIdBasedOnParentOfType<UserControl>(dependencyObject, null);
			else
			{
				//  no control found, get parent window
				parent = Window.GetWindow(dependencyObject);
				automationId = GetAutomationIdBasedOnParentWindow(dependencyObject, null);
			}
			// Every id passed here starts with "id_", and so does the result. That is what makes
			// the prefix check above hold on later resizes.
			automationId = CheckForName(dependencyObject as FrameworkElement, parent, automationId);
			dependencyObject.SetValue(AutomationProperties.AutomationIdProperty, automationId);
		}

		/// <summary>
		/// Returns the source itself if it is a T. Otherwise it walks up through
		/// FrameworkElement.Parent, the logical parent, and returns the first T it finds. It gives
		/// null when the chain ends or reaches a parent that is not a FrameworkElement.
		/// </summary>
		private static T GetAutomationIdParent<T> (object source) where T : class
		{
			var t = source as T;
			if (t != null)
				return t;

			var frameworkElement = source as FrameworkElement;
			if (frameworkElement == null)
				return default(T);
			while (frameworkElement != null && frameworkElement.Parent != null)
			{
				t = frameworkElement.Parent as T;
				if (t != null)
					return t;
				frameworkElement = frameworkElement.Parent as FrameworkElement;
			}

			return default(T);
		}

		/// <summary>
		/// The suffix is suffixParameter when one is given, else "." plus the element's Name, else
		/// empty. Example: a TextBox named Search inside a UserControl of type MyNs.Form gives
		/// id_TextBox_MyNs.Form.Search.
		/// </summary>
		public static string GetAutomationIdBasedOnParentOfType<T>(object value, string suffixParameter) where T : class
		{
			string returnValue = GetAutomationIdIfObjectIsTargetType<T>(value, suffixParameter, out FrameworkElement frameworkElement, out string suffix);
			if (returnValue != null)
				return returnValue;

			//  parent e.g. control
			var parent = GetAutomationIdParent<T>(frameworkElement);
			// With no ancestor of type T, the id keeps its trailing underscore, e.g.
			// "id_TextBox_.Search".
			return parent != null ? GetPrefixWithType(frameworkElement) + GetNameWithoutGenericArity(parent.GetType().ToString()) + suffix
				: GetPrefixWithType(frameworkElement) + suffix;
		}

		/// <summary>
		/// Same shape as the UserControl variant, but the ancestor comes from Window.GetWindow
		/// rather than from the logical Parent chain.
		/// </summary>
		public static string GetAutomationIdBasedOnParentWindow(object value, string suffixParameter)
		{
			string returnValue = GetAutomationIdIfObjectIsTargetType<Window>(value, suffixParameter, out FrameworkElement frameworkElement, out string suffix);
			if (returnValue != null)
				return returnValue;

			var parent = Window.GetWindow(frameworkElement);
			return parent != null ? GetPrefixWithType(frameworkElement) + GetNameWithoutGenericArity(parent.GetType().ToString()) + suffix
				: GetPrefixWithType(frameworkElement) + suffix;
		}

		/// <summary>
		/// First step shared by both builders. It returns ID_PREFIX plus the suffix for values that
		/// are not FrameworkElements. It returns a full id when the element is itself a T, with its
		/// own type name taking the place of the parent's. It returns null to tell the caller to
		/// look for an ancestor.
		/// </summary>
		private static string GetAutomationIdIfObjectIsTargetType<T>(object value, string suffixParameter, out FrameworkElement frameworkElement, out string suffix) where T : class
		{
			frameworkElement = value as FrameworkElement;
			// Only a null suffixParameter falls back to the Name, so passing "" gives an empty
			// suffix even for a named element.
			suffix = suffixParameter ?? (string.IsNullOrEmpty(frameworkElement?.Name) ? "" : "." + frameworkElement.Name);
			if (frameworkElement == null)
				return ID_PREFIX + suffix;

			if (frameworkElement is T)
				return GetPrefixWithType(frameworkElement) + GetNameWithoutGenericArity(frameworkElement.GetType().ToString()) + suffix;

			return null;
		}
		/// <summary>
		/// Uses the short type name. The parent part uses the namespace-qualified ToString(), so
		/// ids look like id_Button_MyNs.Panel.
		/// </summary>
		private static string GetPrefixWithType(FrameworkElement frameworkElement)
		{
			if (frameworkElement != null)
				return ID_PREFIX + frameworkElement.GetType().Name + "_";
			else
				return ID_PREFIX;
		}
		/// <summary>
		/// Generic type names print as Name`arity[...]. Cutting at the first grave accent turns
		/// MyNs.Box`1[System.Int32] into MyNs.Box.
		/// </summary>
		private static string GetNameWithoutGenericArity(string name)
		{
			const string grave = "`";
			int index = name.IndexOf(grave, System.StringComparison.Ordinal);
			if (index != -1)
				return name.Substring(0, index);
			else
				return name;
		}

		/// <summary>
		/// Named elements pass through unchanged. For a nameless element, the count is keyed by the
		/// whole path id. Example: two nameless Buttons in MyNs.Panel both arrive as
		/// id_Button_MyNs.Panel and leave as id_Button.1_MyNs.Panel and id_Button.2_MyNs.Panel.
		/// </summary>
		private static string CheckForName(FrameworkElement frameworkElement, DependencyObject automationParent, string pathId)
		{
			if (frameworkElement != null && string.IsNullOrEmpty(frameworkElement.Name))
			{
				string frameworkElementName = frameworkElement.GetType().Name;
				var frameworkElementsInPathCounter = automationParent == null ? GlobalNamelessObjectsInPathCounter : GetNamelessObjectsInPathCounter(automationParent);
				if (frameworkElementsInPathCounter == null)
					frameworkElementsInPathCounter = new Dictionary<string, int>();
				// On a miss, TryGetValue leaves alreadyIn at 0, so both branches give 1 for the
				// first element with this path id.
				if (frameworkElementsInPathCounter.TryGetValue(pathId, out int alreadyIn))
				{
					alreadyIn++;
					frameworkElementsInPathCounter[pathId] = alreadyIn;
				}
				else
				{
					alreadyIn++;
					frameworkElementsInPathCounter.Add(pathId, alreadyIn);
				}
				string nameForParentBefore = frameworkElementName + "." + alreadyIn;
				// Writes the dictionary back, which is needed when it was just created above.
				if (automationParent != null)
					SetNamelessObjectsInPathCounter(automationParent, frameworkElementsInPathCounter);
				else
					GlobalNamelessObjectsInPathCounter = frameworkElementsInPathCounter;
				nameForParentBefore += @"_";
				// Removes the type name that follows the prefix, so the numbered type, e.g.
				// "Button.1_", appears only once.
				if (pathId.StartsWith(ID_PREFIX))
				{
					string pathWithoutID_PREFIX = pathId.Substring(ID_PREFIX.Length);
					if (pathWithoutID_PREFIX.StartsWith(frameworkElementName + "_"))
					{
						pathWithoutID_PREFIX = pathWithoutID_PREFIX.Substring((frameworkElementName + "_").Length);
					}
					pathId = ID_PREFIX + nameForParentBefore + pathWithoutID_PREFIX;
				}
				else
				{
					pathId = ID_PREFIX + nameForParentBefore + pathId;
				}
			}
			return pathId;
		}
	}
}
