/*
 * Gives WPF elements generated UI Automation IDs the first time they are sized.
 * RegisterAllClassHandlers hooks SizeChanged for chosen element types, depending on two settings.
 * The shared handler builds an ID from the element's type, then the type of its nearest
 * UserControl ancestor or else its window, then its Name. Elements without a Name get a running
 * number per ID, counted in a dictionary stored on that UserControl or window, or in a static one
 * when there is neither. Every generated ID starts with ID_PREFIX, and that is how later size
 * changes skip elements already handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalConfig;

namespace DentalConfig
{
    /// <summary>
    /// Instruction:
    /// - Call AutomationIdHelper.RegisterAllClassHandlers() from main window constructor
    /// - Set ConfigBase.ApplicationSettings.GenerateAutomatedAutomationIds or GenerateAutomatedAutomationIdsForAllElements
    /// </summary>
    public static class AutomationIdHelper
    {
        /// <summary>
        /// Every generated ID starts with this prefix, and the size-changed handler checks for it
        /// to skip elements already done. Any existing AutomationId without it, including one set
        /// by hand, is replaced.
        /// </summary>
        public const string ID_PREFIX = "id_";
        /// <summary>
        /// Holds the per-parent counter dictionary used by CheckForName. It is registered without a
        /// default, so it reads null until the first nameless child of that parent is counted.
        /// </summary>
        private static readonly DependencyProperty NamelessObjectsInPathCounterProperty = DependencyProperty.RegisterAttached("NamelessObjectsInPathCounter", typeof(Dictionary<string, int>), typeof(AutomationIdHelper), new PropertyMetadata());

        /// <summary>
        /// Counter dictionary for nameless elements that have neither a UserControl ancestor nor a
        /// window. CheckForName creates it when it is first needed.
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

        public static void RegisterAllClassHandlers()
        {
            // The settings are read only when this runs, so changing them later adds or removes no
            // handlers. If both settings are on, a Button gets the UIElement handler and the
            // ButtonBase handler; whichever runs first sets the ID, and the other then skips the
            // element because of the prefix.
            if (ConfigBase.ApplicationSettings.GenerateAutomatedAutomationIdsForAllElements)
            {
                EventManager.RegisterClassHandler(typeof(UIElement), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<UIElement>));
                EventManager.RegisterClassHandler(typeof(ContentElement), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ContentElement>));
            }

            if (ConfigBase.ApplicationSettings.GenerateAutomatedAutomationIds)
            {
                // In this mode only the listed control types and their subclasses get IDs.
                EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Window>));
                EventManager.RegisterClassHandler(typeof(Popup), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Popup>));

                EventManager.RegisterClassHandler(typeof(ButtonBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ButtonBase>));
                EventManager.RegisterClassHandler(typeof(Selector), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Selector>));

                EventManager.RegisterClassHandler(typeof(ListBoxItem), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ListBoxItem>));

                EventManager.RegisterClassHandler(typeof(TabItem), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<TabItem>));

                EventManager.RegisterClassHandler(typeof(HeaderedItemsControl), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<HeaderedItemsControl>));

                EventManager.RegisterClassHandler(typeof(MenuBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<MenuBase>));
                EventManager.RegisterClassHandler(typeof(DocumentViewerBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<DocumentViewerBase>));

                EventManager.RegisterClassHandler(typeof(ResizeGrip), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ResizeGrip>));
                EventManager.RegisterClassHandler(typeof(Thumb), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Thumb>));
                EventManager.RegisterClassHandler(typeof(Expander), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Expander>));

                EventManager.RegisterClassHandler(typeof(TextBoxBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<TextBoxBase>));
                EventManager.RegisterClassHandler(typeof(PasswordBox), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<PasswordBox>));

                EventManager.RegisterClassHandler(typeof(DocumentViewerBase), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<DocumentViewerBase>));
                EventManager.RegisterClassHandler(typeof(Slider), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<Slider>));
                EventManager.RegisterClassHandler(typeof(ScrollViewer), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ScrollViewer>));
                EventManager.RegisterClassHandler(typeof(ScrollBar), FrameworkElement.SizeChangedEvent, new RoutedEventHandler(SetupAutomationId_OnSizeChanged<ScrollBar>));
            }
        }

        /// <summary>
        /// T only filters which event sources are handled. The prefix check makes the work run once
        /// per element, even though SizeChanged is raised again on every resize.
        /// </summary>
        private static void SetupAutomationId_OnSizeChanged<T>(object sender, RoutedEventArgs e) where T : DependencyObject
        {
            if (e.OriginalSource is T fe && !fe.GetValue(AutomationProperties.AutomationIdProperty).ToString().StartsWith(ID_PREFIX))
            {
                // An element that is itself a UserControl counts as its own parent here, so its ID
                // uses its own type in the parent part.
                DependencyObject automationParent_ = GetAutomationIdParent<UserControl>(e.OriginalSource);
                string pathId = null;

                if (automationParent_ != null)
                {
                    pathId = GetAutomationIdBasedOnParentOfType<UserControl>(e.OriginalSource, null);
                }
                else
                {
                    // With no UserControl ancestor, the window owns the nameless-element counter.
                    // If there is no window either, this is null and CheckForName uses the static
                    // counter.
                    automationParent_ = Window.GetWindow(fe);
                    pathId = GetAutomationIdBasedOnParentWindow(e.OriginalSource, null);
                }

                // A source that is not a FrameworkElement passes null, which leaves pathId
                // unchanged. For example, a ContentElement ends up with just "id_".
                pathId = CheckForName(e.OriginalSource as FrameworkElement, automationParent_, pathId);

                fe.SetValue(AutomationProperties.AutomationIdProperty, pathId);
            }
        }

        /// <summary>
        /// Returns source itself when it is already a T, otherwise the nearest T on the logical
        /// Parent chain. The walk stops at the first parent that is not a FrameworkElement, and a
        /// source that is not a FrameworkElement gives null.
        /// </summary>
        private static T GetAutomationIdParent<T>(object source) where T : class
        {
            if (source is T type)
                return type;

            if (source is FrameworkElement fe)
                while (fe.Parent != null)
                {
                    if (fe.Parent is T result)
                        return result;

                    if (fe.Parent is FrameworkElement parentFe)
                        fe = parentFe;
                    else
                        break;
                }

            return null;
        }

        /// <summary>
        /// Gets an ID for this item where its parent is of the type T (where for instance T = typeof(UserControl)). 
        /// The format: id_ + element type + "_" + parent type + "." + element name.
        /// </summary>
        public static string GetAutomationIdBasedOnParentOfType<T>(object value, string suffixParameter) where T : class
        {
            // A source that is not a FrameworkElement, or an element that is itself a T, gets its
            // ID here and returns early. Otherwise fe and suffix are set for the steps below.
            string result = GetAutomationIdIfObjectIsTargetType<T>(value, suffixParameter, out FrameworkElement fe, out string suffix);

            if (result != null)
            {
                return result;
            }

            // find its parent of type T which is a property of a class T not a GridParent or StackPanel
            T UserControlParent = GetAutomationIdParent<T>(fe);

            if (UserControlParent != null)
            {
                // Example: a Button named okButton inside a UserControl of type App.Views.Settings
                // gives "id_Button_App.Views.Settings.okButton". The element uses its short type
                // name and the parent its namespace-qualified one.
                return GetPrefixWithType(fe) + GetNameWithoutGenericArity(UserControlParent.GetType().ToString()) + suffix;
            }

            // With no T ancestor, only the prefix, element type and name remain, e.g.
            // "id_Button_.okButton".
            return GetPrefixWithType(fe) + suffix;
        }

        /// <summary>
        /// Gets an ID for this item where its parent is a Window-derived class (The format: id_ + element type + "_" + window type + "." + element name)
        /// </summary>
        public static string GetAutomationIdBasedOnParentWindow(object value, string suffixParameter)
        {
            string result = GetAutomationIdIfObjectIsTargetType<Window>(value, suffixParameter, out FrameworkElement fe, out string suffix);

            if (result != null)
            {
                return result;
            }

            // fe is not null here, because a null element returned earlier. An element not
            // attached to any window gets the shorter form below.
            Window win = Window.GetWindow(fe);

            if (win != null)
            {
                return GetPrefixWithType(fe) + GetNameWithoutGenericArity(win.GetType().ToString()) + suffix;
            }

            return GetPrefixWithType(fe) + suffix;
        }

        /// <summary>
        /// Get automation id if the parent is of the specified type. 
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="value">The value.</param>
        /// <returns>if the object is a framework element, and the parent is not of type</returns>
        private static string GetAutomationIdIfObjectIsTargetType<T>(object value, string suffixParameter, out FrameworkElement frameworkElement, out string suffix) where T : class
        {
            frameworkElement = value as FrameworkElement;
            // An explicit suffixParameter wins. Otherwise a named element gives "." + Name, e.g.
            // ".okButton". An unnamed element, or one that is not a FrameworkElement, gives an
            // empty suffix, and CheckForName then adds a counter instead.
            suffix = suffixParameter != null ? suffixParameter : (string.IsNullOrEmpty(frameworkElement?.Name) ? "" : "." + frameworkElement.Name);

            // if the target is not a frameworkelement, return an default Id
            if (frameworkElement == null)
            {
                // The result is "id_" plus the suffix, so just "id_" when no suffixParameter was
                // given.
                return ID_PREFIX + suffix;
            }

            // if the element itself is of type T, return an ID based on prefix/suffix and nameparameter of element
            if (frameworkElement is T)
            {
                // Example: a Window subclass App.MainWindow named main gives
                // "id_MainWindow_App.MainWindow.main".
                return GetPrefixWithType(frameworkElement) + GetNameWithoutGenericArity(frameworkElement.GetType().ToString()) + suffix;
            }

            // no automation id created based on type of this framework element.
            return null;
        }

        /// <summary>
        /// The prefix of a generated automation id would include the name of the framework element as well.
        /// </summary>
        /// <param name="frameworkElement">The framework element.</param>
        /// <returns>The prefix</returns>
        private static string GetPrefixWithType(FrameworkElement frameworkElement)
        {
            if (frameworkElement != null)
            {
                // Uses the short type name only, e.g. "id_TextBox_", while parent types elsewhere
                // are namespace-qualified.
                return ID_PREFIX + frameworkElement.GetType().Name + "_";
            }

            return ID_PREFIX;
        }

        /// <summary>
        /// Cuts everything from the first backtick, e.g. "App.Views.Host`1[System.String]" becomes
        /// "App.Views.Host". A name without a backtick comes back unchanged.
        /// </summary>
        private static string GetNameWithoutGenericArity(string name)
        {
            int num = name.IndexOf('`');
            if (num == -1)
            {
                return name;
            }

            return name.Substring(0, num);
        }

        /// <summary>
        /// Checking if frameworkElement has no name; in this case a counter per path id is added: "id_ClassName.1_Path".
        /// Example:
        ///     pathId = id_Label_SomeWindow
        ///     result = id_Label.1_SomeWindow
        /// </summary>
        private static string CheckForName(FrameworkElement frameworkElement, DependencyObject automationParent, string pathId)
        {
            if (frameworkElement != null && string.IsNullOrEmpty(frameworkElement.Name))
            {
                string className = frameworkElement.GetType().Name;
                // Counters live on the automation parent through the attached property, so
                // numbering restarts for each UserControl or window. With no parent, the static
                // dictionary is shared by all such elements.
                Dictionary<string, int> namelessObjectsInPathCounterDict = automationParent == null ? GlobalNamelessObjectsInPathCounter : GetNamelessObjectsInPathCounter(automationParent);
                if (namelessObjectsInPathCounterDict == null)
                {
                    namelessObjectsInPathCounterDict = new Dictionary<string, int>();
                }
                int sameIdCount;
                // Counts start at 1: when the key is missing, TryGetValue leaves sameIdCount at 0
                // and the increment makes it 1. The numbers depend on the order in which elements
                // are first sized.
                if (namelessObjectsInPathCounterDict.TryGetValue(pathId, out sameIdCount))
                {
                    ++sameIdCount;
                    namelessObjectsInPathCounterDict[pathId] = sameIdCount;
                }
                else
                {
                    ++sameIdCount;
                    namelessObjectsInPathCounterDict.Add(pathId, sameIdCount);
                }

                string nameKeyword = className + "." + sameIdCount;
                if (automationParent != null)
                {
                    // Storing the dictionary back matters the first time, when it was just created
                    // above.
                    SetNamelessObjectsInPathCounter(automationParent, namelessObjectsInPathCounterDict);
                }
                else
                {
                    GlobalNamelessObjectsInPathCounter = namelessObjectsInPathCounterDict;
                }

                nameKeyword = nameKeyword + "_";

                if (pathId.StartsWith(ID_PREFIX))
                {
                    // Example, the second nameless TextBox in a UserControl App.Views.Settings:
                    // pathId "id_TextBox_App.Views.Settings" loses "id_" and then "TextBox_",
                    // giving "id_TextBox.2_App.Views.Settings".
                    string path = pathId.Substring(ID_PREFIX.Length);
                    if (path.StartsWith(className + "_"))
                    {
                        path = path.Substring((className + "_").Length);
                    }
                    pathId = ID_PREFIX + nameKeyword + path;
                }
                else
                {
                    // The prefix is put in front here too, so the result always starts with
                    // ID_PREFIX and later size changes skip it.
                    pathId = ID_PREFIX + nameKeyword + pathId;
                }
            }

            return pathId;
        }
    }
}
