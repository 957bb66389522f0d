/*
 * Walks a WPF element tree to replace literal text with entries from ConfigBase.Translation and to
 * give named, empty Image elements an icon from ConfigBase.Icon, one visit per object. It also
 * loads resources from embedded "Themes.Embedded.xaml" dictionaries, swaps images on mouse and
 * enabled-state events, and pumps the dispatcher on request. A nestable lock object can hold back
 * that pumping until the last lock is disposed. The remaining members search the logical or visual
 * tree and test whether a screen point lies over an element. State lives in static fields: a
 * resource cache and an element-to-images map, each guarded by a lock on itself, plus the counters
 * of the redraw machinery.
 */
using DentalGUIHelper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace DentalConfig
{
    public class VisualTreeConfigurator
    {
        /// <summary>
        /// Cache of embedded theme dictionaries, keyed by manifest resource name such as
        /// "X.Themes.Embedded.xaml" for a loaded dictionary, or by assembly name for an assembly
        /// that failed to load. A null value under either kind of key means the attempt was already
        /// made and failed or found nothing, so later lookups skip it. All reads and writes happen
        /// under lock on this dictionary inside LoadXAMLResource.
        /// </summary>
        [NonSerialized]
        static Dictionary<string, ResourceDictionary> m_LoadedXAMLResources = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Built once by the static constructor and put on grayscale icons inside buttons. It stays
        /// null if the XAML fails to parse, because CreateObjectFromXamlString returns default on
        /// any error.
        /// </summary>
        static Style imageButtonStyle = null;
        public static Style ImageButtonStyle { get { return imageButtonStyle; } }

        /// <summary>
        /// Shared converter instances, so bindings can reuse one object rather than creating a new
        /// converter each time.
        /// </summary>
        public static ConverterBooleanToCursorPen ConverterBooleanToCursorPen = new ConverterBooleanToCursorPen();
        public static ConverterBooleanToVisibilityHidden ConverterBooleanToVisibilityHidden = new ConverterBooleanToVisibilityHidden();
        public static ConvertDateToTwoLineCompactString ConvertDateToTwoLineCompactString = new ConvertDateToTwoLineCompactString();
        public static ConverterRoundFloats ConverterRoundFloats = new ConverterRoundFloats();

        /// <summary>
        /// Maps each element that has mouse effects to its image set. Entries are added by
        /// AttachMouseEffects and removed by UnattachMouseEffects, which also runs when the element
        /// raises Unloaded. Access is under lock on this dictionary.
        /// </summary>
        static Dictionary<FrameworkElement, AttachedImages> m_AttachedImages = new Dictionary<FrameworkElement, AttachedImages>();

        /// <summary>
        /// Static field initializers run before this body, so the assignments here replace those
        /// instances and put the redraw counters back to their start values before any static
        /// member is used.
        /// </summary>
        static VisualTreeConfigurator()
        {
            //
            // Make sure to create frequently used converters once at startup instead of recreating every time
            //
            ConverterBooleanToCursorPen = new ConverterBooleanToCursorPen();
            ConverterBooleanToVisibilityHidden = new ConverterBooleanToVisibilityHidden();
            ConvertDateToTwoLineCompactString = new ConvertDateToTwoLineCompactString();
            ConverterRoundFloats = new ConverterRoundFloats();
            m_AttachedImages = new Dictionary<FrameworkElement, AttachedImages>();

            _DoWPFRedrawEventsLockCount = 0;
            _DoWPFRedrawPending = false;
            _DoWPFRedrawEventsLockObject = new object();
            _DoWPFRedrawEventsCount = 0;
            _DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents = 0;

            // Image style with a DataTrigger bound to IsEnabled of the nearest ButtonBase
            // ancestor: while that button is disabled, the image's Opacity drops to 0.25. The
            // default WPF and "x" namespaces come from the ParserContext that the one-argument
            // CreateObjectFromXamlString sets up.
            imageButtonStyle = CreateObjectFromXamlString<Style>(
                            "\r\n" +
                           @"<Style TargetType=""{x:Type Image}"">
                               <Style.Triggers>                
                                   <DataTrigger Binding=""{Binding RelativeSource={RelativeSource AncestorType={x:Type ButtonBase}}, Path=IsEnabled}"" Value=""False"">
                                        <Setter Property=""Opacity"" Value=""0.25""></Setter>
                                   </DataTrigger>
                               </Style.Triggers>
                           </Style>");
        }

        /// <summary>
        /// Finds a resource by key in a fixed order: the element's own resource lookup, then
        /// Application resources, then the embedded theme dictionary of each listed assembly,
        /// stopping at the first hit. For example, with no assembly names and an element from
        /// assembly "Foo", it tries "DentalConfig.Themes.Embedded.xaml" and then
        /// "Foo.Themes.Embedded.xaml". Returns null when the name is empty or the key is found
        /// nowhere.
        /// </summary>
        public static object LoadXAMLResource(object forThisElement, string name, params string[] assemblyNames)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // The whole lookup runs under this lock, so two callers never parse the same
            // dictionary at once or change the cache during a read.
            lock (m_LoadedXAMLResources)
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                object result = null;
                if (forThisElement is FrameworkElement)
                    result = (forThisElement as FrameworkElement).TryFindResource(name);
                if (result == null && Application.Current != null)
                    result = Application.Current.TryFindResource(name);

                if (result == null)
                {
                    // This can happen the first time Walk() is executed, this makes sure that all themes are loaded (no matter if requested later or not)

                    Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource:" + name + " for " + forThisElement);

                    if (assemblyNames == null || assemblyNames.Length == 0)
                    {
                        // Default search list. With a null element the second entry is an empty
                        // string; Assembly.Load throws on it, and the outer catch stores that
                        // empty key as a failed assembly.
                        assemblyNames = new string[2] { "DentalConfig", forThisElement == null ? "" : forThisElement.GetType().Assembly.ToString() };
                    }

                    foreach (var assemblyName in assemblyNames)
                    {
                        // A null entry under the assembly name marks an earlier Assembly.Load
                        // failure. ContainsKey comes first because the indexer throws on a missing
                        // key.
                        if (m_LoadedXAMLResources.ContainsKey(assemblyName) && m_LoadedXAMLResources[assemblyName] == null)
                            continue;

                        try
                        {
                            var assembly = Assembly.Load(assemblyName);
                            // Manifest name built from the simple assembly name. The dictionary
                            // must be embedded under exactly this name, e.g. "Foo" gives
                            // "Foo.Themes.Embedded.xaml".
                            var resourceName = assembly.GetName().Name + ".Themes.Embedded.xaml";
                            // Each dictionary is parsed at most once. After that, a hit returns
                            // straight from the cache, and a miss or a failed (null) entry moves
                            // on to the next assembly.
                            if (m_LoadedXAMLResources.ContainsKey(resourceName))
                            {
                                var d = m_LoadedXAMLResources[resourceName];
                                if (d != null && d.Contains(name))
                                {
                                    return d[name];
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Marks the dictionary as tried before parsing. A missing stream, a
                            // parse error or a non-dictionary root then leaves null here, and the
                            // load is not attempted again.
                            m_LoadedXAMLResources[resourceName] = null;
                            try
                            {

                                // GetManifestResourceStream gives null when no resource has that
                                // name. XamlReader.Load then throws, and the inner catch keeps the
                                // cache entry null.
                                using (Stream sr = assembly.GetManifestResourceStream(resourceName))
                                {
                                    var resourceDictionary = XamlReader.Load(sr) as ResourceDictionary;
                                    m_LoadedXAMLResources[resourceName] = resourceDictionary;

                                    if (resourceDictionary != null)
                                    {
                                        Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource.LoadedResourceDirectory:" + resourceName + " for " + name + " for " + forThisElement);

                                        // The ResourceDictionary indexer returns null for an
                                        // absent key, so a dictionary that loads but lacks the
                                        // name falls through to the next assembly.
                                        result = resourceDictionary[name];


                                        if (result == null)
                                        {
                                            Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource.LoadedResourceDirectory:" + resourceName + " for " + name + " for " + forThisElement + " COULD NOT BE FOUND");
                                        }

                                        if (result != null)
                                            return result;
                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                // Load failures are reported only while a debugger is attached;
                                // otherwise the cache entry simply stays null.
                                if (Debugger.IsAttached)
                                    ErrorReporting.HandleException(ex1);
                                m_LoadedXAMLResources[resourceName] = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.IsAttached)
                                ErrorReporting.HandleException(ex);
                            m_LoadedXAMLResources[assemblyName] = null;
                        }
                    }

                }

                // Reached with a non-null result only from the element or Application lookup,
                // because every embedded-dictionary hit returns from inside the loop.
                if (result == null)
                {
                    return null;
                }
                return result;
            }
        }

        /// <summary>
        /// Same lookup as LoadXAMLResource, but a resource that is not a DataTemplate also gives
        /// null.
        /// </summary>
        public static DataTemplate LoadDataTemplate(object forThisElement, string name, params string[] assemblyNames)
        {
            return LoadXAMLResource(forThisElement, name, assemblyNames) as DataTemplate;
        }

        /// <summary>
        /// Entry point for a whole tree. It does nothing in the designer and passes a null visited
        /// set, which makes the recursive overload treat this call as the top one.
        /// </summary>
        public static void Walk(DependencyObject v)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(v))
                return;

            Walk(v, null);
        }

        /// <summary>
        /// Marker type. An element whose Tag holds an instance is left out of Walk with everything
        /// reached only through it, and its tooltip is not translated.
        /// </summary>
        public class IgnoreToken
        {

        };


        /// <summary>
        /// Raised with true when Walk starts processing an object and with false from the finally
        /// block. Objects already visited, and those tagged with IgnoreToken, get the false call
        /// without a true call before it.
        /// </summary>
        public static event VisualTreeConfiguratorWalkEventHandler OnVisualTreeConfiguratorWalk;

        /// <summary>
        /// Recursive walk over visual children plus objects outside the visual tree: Content,
        /// Items, Headers, tooltips, Popup.Child, SplitButton context menus, DataGrid column
        /// headers and TabItem content. The shared set ensures each object is processed once. Each
        /// translation asks ConfigBase.Translation for the current text and keeps the original when
        /// it returns null. After the subtree is done, the finally block recomputes layout.
        /// </summary>
        public static void Walk(DependencyObject v, HashSet<DependencyObject> done)
        {
            if (v == null)
                return;

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(v))
                return;

            if (Application.Current == null)
                return;

            bool cancelUpdateLayout = false;
            // True only for the top call (a null or empty set). The finally block then also
            // updates the layout of the logical parent and of the owning window.
            bool firstIteration = done == null || done.Count == 0;

            try
            {
                if (done == null)
                {
                    done = new HashSet<DependencyObject>();
                }
                else if (done.Contains(v))
                {
                    // An object reached again through a second path is skipped, and the flag stops
                    // its layout from being updated a second time.
                    cancelUpdateLayout = true;
                    return;
                }

                // Ignored elements return before being added to the set, so none of their children
                // are visited. The finally block still raises the event and updates their layout.
                if (v is FrameworkElement && (v as FrameworkElement).Tag is IgnoreToken)
                {
                    return;
                }

                // Added before any recursion so that cycles, such as Content pointing back up the
                // tree, end at the visited check.
                done.Add(v);

                OnVisualTreeConfiguratorWalk?.Invoke(v, true);

                // String content is translated only when it was set as a local value and is not a
                // binding. Content that comes from a style or template is not local and is left
                // alone, and bound text is not overwritten.
                if (v is ContentControl)
                {
                    var c = (ContentControl)v;
                    if (c.Content is string)
                    {
                        var b = BindingOperations.GetBinding(c, ContentControl.ContentProperty);
                        var en = c.GetLocalValueEnumerator();
                        bool isBindedManually = false;
                        while (en.Count > 0 && en.MoveNext())
                        {
                            if (en.Current.Property == ContentControl.ContentProperty)
                            {
                                isBindedManually = true;
                                break;
                            }
                        }
                        if (b == null && isBindedManually)
                        {
                            string value = c.Content as string;
                            if (value != null && value.Length > 0)
                            {
                                // The translation indexer is keyed by the displayed text; a null
                                // result leaves the content unchanged.
                                string translated = DentalConfig.ConfigBase.Translation[value];
                                if (translated != null)
                                {
                                    c.Content = translated;
                                }
                            }
                        }
                    }
                }

                // A SplitButton's ContextMenu is not in its visual tree, so it is walked
                // explicitly.
                if (v is SplitButton)
                {
                    Walk((v as SplitButton).ContextMenu, done);
                }

                // Header text is translated the same way as string content. Non-string headers are
                // walked further down as DependencyObjects.
                if (v is HeaderedContentControl)
                {
                    var hc = (HeaderedContentControl)v;
                    string h = hc.Header as string;
                    if (!string.IsNullOrEmpty(h))
                    {
                        string translated = DentalConfig.ConfigBase.Translation[h];
                        if (translated != null)
                        {
                            hc.Header = translated;
                        }
                        done.Add(v);
                    }
                }

                // Walks content objects that may not be connected to the visual tree yet. Walk
                // returns at once for null, so non-DependencyObject content is harmless.
                if (v is ContentControl)
                {
                    Walk((v as ContentControl).Content as DependencyObject, done);
                }

                // VisualTreeHelper throws for objects that are neither Visual nor Visual3D (e.g.
                // content elements such as Run), so those get a count of zero.
                var cnt = v is Visual || v is Visual3D ? VisualTreeHelper.GetChildrenCount(v) : 0;

                // Index -1 runs the type-specific checks below on v itself, and indices 0..cnt-1
                // run them on each child. For a Button with one Border child: i = -1 handles the
                // Button, i = 0 walks and handles the Border. Walk(v) at i = -1 returns
                // immediately because v is already in the set.
                for (int i = -1; i < cnt; i++)
                {
                    DependencyObject t = i < 0 ? v : VisualTreeHelper.GetChild(v, i);
                    if (t != null)
                    {
                        // The child's subtree is walked first, then the same checks are applied to
                        // the child here. Nested Walk calls on objects already in the set return
                        // immediately.
                        Walk(t, done);

                        if (t is ItemsControl)
                        {
                            // Items can be data objects rather than elements. Those become null
                            // through the cast, and Walk ignores null.
                            foreach (var item in (t as ItemsControl).Items)
                            {
                                Walk(item as DependencyObject, done);
                            }
                        }

                        if (t is System.Windows.Controls.HeaderedItemsControl)
                        {
                            var headerItemsControl = (t as HeaderedItemsControl);
                            if (headerItemsControl.Header is string)
                            {
                                // Item headers are replaced with the text the table returns, and
                                // a missing entry keeps the original header.
                                string translatedHeader = DentalConfig.ConfigBase.Translation[headerItemsControl.Header as string];
                                if (translatedHeader != null)
                                    headerItemsControl.Header = translatedHeader;
                            }
                            // A non-string header, e.g. a StackPanel inside a MenuItem or
                            // TreeViewItem header, is walked as its own tree.
                            Walk(headerItemsControl.Header as DependencyObject, done);
                        }

                        if (t is System.Windows.Controls.HeaderedContentControl)
                        {
                            var hcc = (t as HeaderedContentControl);
                            Walk(hcc.Header as DependencyObject, done);
                            Walk(hcc.Content as DependencyObject, done);
                        }

                        // DataGridColumn objects are not visual, so the column's Header object is
                        // reached through the header element that shows it.
                        if (t is DataGridColumnHeader)
                        {
                            var dgch = (t as DataGridColumnHeader);
                            if (dgch.Column != null)
                            {
                                Walk(dgch.Column.Header as DependencyObject, done);
                            }
                            Walk(dgch.Content as DependencyObject, done);
                        }

                        if (t is DataGridRowHeader)
                        {
                            var dgrh = (t as DataGridRowHeader);
                            Walk(dgrh.Content as DependencyObject, done);
                        }

                        // A TextBlock is translated only when its text is non-empty and either its
                        // Tag is the string "ForceTranslate", or its Text has no binding and its
                        // DataContext is null. DataContext is inherited, so a TextBlock anywhere
                        // under a data-bound container is skipped unless it is forced.
                        if (t is TextBlock)
                        {
                            var tb = (t as TextBlock);
                            if (tb.Text != null && tb.Text != null && tb.Text != "")
                            {
                                bool forceTranslate = tb.Tag != null && tb.Tag is string && "ForceTranslate".Equals(tb.Tag.ToString());
                                Binding b = System.Windows.Data.BindingOperations.GetBinding(tb, TextBlock.TextProperty);
                                if (forceTranslate || (b == null && tb.DataContext == null))
                                {
                                    string key = tb.Text;
                                    string translatedText = DentalConfig.ConfigBase.Translation[key];
                                    if (translatedText != null)
                                        tb.Text = translatedText;
                                }
                            }
                        }

                        // Object tooltips, such as a ToolTip element, are walked as trees. String
                        // tooltips are replaced by their translation. Elements tagged with
                        // IgnoreToken keep their tooltip untouched.
                        if (t is FrameworkElement)
                        {
                            var fe = t as FrameworkElement;
                            if (fe.ToolTip != null && !(fe.Tag is IgnoreToken))
                            {
                                if (fe.ToolTip is DependencyObject)
                                {
                                    Walk(fe.ToolTip as DependencyObject, done);
                                }
                                else if (fe.ToolTip is string)
                                {
                                    string translatedToolTip = DentalConfig.ConfigBase.Translation[fe.ToolTip as string];
                                    if (translatedToolTip != null)
                                        fe.ToolTip = translatedToolTip;
                                }
                            }
                        }

                        // For each TabItem the header and content are walked. When the
                        // "BlackBrush" resource exists and AutoStyleTabControlText is on, the
                        // content also gets TextElement.Foreground, an inherited property, so text
                        // below it that sets no foreground of its own uses that brush.
                        if (t is TabControl)
                        {
                            var tbc = (t as TabControl);

                            if (tbc.Items != null && tbc.Items.Count > 0)
                            {
                                foreach (var tabItem in tbc.Items)
                                {
                                    Walk(tabItem as DependencyObject, done);
                                    var ti = tabItem as TabItem;
                                    if (ti != null)
                                    {
                                        Walk(ti.Header as DependencyObject, done);
                                        var fecp = ti.Content as FrameworkElement;
                                        if (fecp != null)
                                        {
                                            var textBrush = (Application.Current.TryFindResource("BlackBrush") as Brush);
                                            if (textBrush != null && DentalConfig.ConfigBase.ApplicationSettings.AutoStyleTabControlText)
                                            {
                                                fecp.SetValue(TextElement.ForegroundProperty, textBrush);
                                            }
                                        }

                                        Walk(ti.Content as DependencyObject, done);
                                    }

                                }
                            }
                        }
                        // A named Image without a Source gets its icon from its name. The Tag
                        // string "VisualTreeConfigurator.Ignore" opts out, and an Image that
                        // already has a Source is never changed.
                        if (t is Image)
                        {
                            var img = t as Image;
                            if (img.Name != null && img.Name.Length > 0 && img.Source == null)
                            {
                                if (img.Tag == null || !(img.Tag is string) || img.Tag.ToString() != "VisualTreeConfigurator.Ignore")
                                {
                                    CreateAndConfigureImageSource(img);
                                }
                            }
                        }

                        // Popup.Child is not a visual child of the Popup, so it is walked
                        // explicitly.
                        if (t is System.Windows.Controls.Primitives.Popup)
                        {
                            Walk((t as System.Windows.Controls.Primitives.Popup).Child, done);
                        }

                        if (t is ContentControl)
                        {
                            Walk((t as ContentControl).Content as DependencyObject, done);
                        }

                        if (t is ContentPresenter)
                        {
                            Walk((t as ContentPresenter).Content as DependencyObject, done);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the early returns above, so handlers always
                // see the closing false call.
                OnVisualTreeConfiguratorWalk?.Invoke(v, false);

                var tfe = v as FrameworkElement;
                // Layout is updated for each visited FrameworkElement after its subtree has been
                // changed, so translated text and new icons are measured at once. Errors here are
                // reported, not thrown.
                if (tfe != null && !cancelUpdateLayout)
                {
                    try
                    {
                        tfe.UpdateLayout();
                        if (firstIteration)
                        {
                            var tfeP = tfe.Parent as FrameworkElement;
                            if (tfeP != null)
                            {
                                tfeP.UpdateLayout();
                            }
                            var tfeW = Window.GetWindow(tfe);
                            if (tfeW != null)
                            {
                                tfeW.UpdateLayout();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(ex, true);
                    }
                }
            }
        }

        /// <summary>
        /// A name of the form "key__number" uses only "key" as the icon key, so several images,
        /// whose names must differ within a name scope, can share one icon. For example, "Save__2"
        /// splits into ["Save", "2"] and loads "Save". "Save__a" and "a__b__c" do not parse as
        /// exactly two parts with a numeric second part, so they use the whole name. "__5" drops
        /// its empty first part, leaving one part, and also uses the whole name.
        /// </summary>
        private static void CreateAndConfigureImageSource(Image image)
        {
            if (image.Name.Contains("__"))
            {
                string[] arr = image.Name.Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 2)
                {
                    long number = 0;
                    if (long.TryParse(arr[1], out number))
                    {
                        CreateAndConfigureImageSource(image, arr[0]);
                        return;
                    }
                }
            }


            CreateAndConfigureImageSource(image, image.Name);
        }


        /// <summary>
        /// Looks the icon up in ConfigBase.Icon and sets it as the Source. The grayscale mask and
        /// the dimming style are added only when a ButtonBase is found within four logical parents.
        /// When the key has no icon, the Image may be collapsed depending on settings and Tag.
        /// </summary>
        public static void CreateAndConfigureImageSource(Image img, string imageSourceKey, bool useGrayScaleEffect)
        {
            var image = DentalConfig.ConfigBase.Icon[imageSourceKey];
            if (image != null)
            {
                img.Source = image;

                var myControl = FindAncestor<ButtonBase>(img, 4); // only 4 steps allowed upwards

                if (useGrayScaleEffect && myControl != null)
                {
                    // A Gray8 copy of the icon becomes the Image's OpacityMask. Freezing makes the
                    // converted bitmap read-only and shareable.
                    var iconCopy = image.Clone() as BitmapSource;
                    var format = new FormatConvertedBitmap();
                    format.BeginInit();
                    format.DestinationFormat = PixelFormats.Gray8;
                    format.Source = iconCopy;
                    format.EndInit();
                    format.Freeze();

                    var blackWhiteMask = new ImageBrush(format);
                    img.OpacityMask = blackWhiteMask;
                    img.Style = VisualTreeConfigurator.imageButtonStyle;
                }

                img.SnapsToDevicePixels = true;
            }
            else
            {
                // With IconsThatAreMissingAreCollapsed on, an Image is collapsed only when its Tag
                // is a string other than "DontCollapseImageWhenSourceIsMissing"; an Image with no
                // Tag stays visible. With the setting off, only Tag
                // "CollapseImageWhenSourceIsMissing" collapses it.
                if (DentalConfig.ConfigBase.ApplicationSettings.IconsThatAreMissingAreCollapsed)
                {
                    if (img.Tag is string && ((string)img.Tag) != "DontCollapseImageWhenSourceIsMissing")
                    {
                        img.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (img.Tag is string && ((string)img.Tag) == "CollapseImageWhenSourceIsMissing")
                    {
                        img.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the logical Parent chain only. maxDepth counts steps from the child: with 4, the
        /// parent through the great-great-grandparent are checked. The result is null when none of
        /// them is a T or the chain ends first.
        /// </summary>
        static T FindAncestor<T>(FrameworkElement child, int maxDepth) where T : FrameworkElement
        {
            var spParent = child.Parent as FrameworkElement;

            int i = 1;

            while ((spParent != null)
                && !(spParent is T)
                && i < maxDepth)
            {
                spParent = spParent.Parent as FrameworkElement;
                i++;
            }

            return spParent as T;
        }

        /// <summary>
        /// Uses the GrayOutIconOnDisabledButton application setting to decide whether button icons
        /// get the grayscale treatment.
        /// </summary>
        public static void CreateAndConfigureImageSource(Image img, string imageSource)
        {
            CreateAndConfigureImageSource(img, imageSource, DentalConfig.ConfigBase.ApplicationSettings.GrayOutIconOnDisabledButton);
        }

        /// <summary>
        /// Maps the default XML namespace to WPF presentation and "x" to the XAML language
        /// namespace, so snippets can omit xmlns declarations.
        /// </summary>
        static T CreateObjectFromXamlString<T>(string templateString) where T : DispatcherObject
        {
            var pc = new ParserContext();
            pc.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            pc.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

            return CreateObjectFromXamlString<T>(templateString, pc);
        }

        /// <summary>
        /// Returns default(T) on any failure, including a parse error or a root object of another
        /// type, because every exception is swallowed. The string is encoded as ASCII, so any
        /// character outside that range reaches the parser as '?'.
        /// </summary>
        public static T CreateObjectFromXamlString<T>(string xamlString, ParserContext pc) where T : DispatcherObject
        {
            T result = default(T);

            MemoryStream ms = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(xamlString));

            try
            {
                result = (T)XamlReader.Load(ms, pc);
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Climbs from fe through its logical Parent, or its TemplatedParent when there is no
        /// logical parent, and returns the first element whose exact runtime type is in the list;
        /// subclasses do not match. fe itself and up to maxUpIteration ancestors are checked: with
        /// 1, fe and one parent. Returns null for empty input, when the steps run out, or on any
        /// exception.
        /// </summary>
        public static FrameworkElement GetParentOfType(FrameworkElement fe, List<Type> allowedTypes, int maxUpIteration)
        {
            if (fe == null || allowedTypes == null || allowedTypes.Count == 0)
                return null;

            try
            {
                int countUp = 0;

                while (fe != null)
                {
                    if (allowedTypes.Contains(fe.GetType()))
                    {
                        return fe;
                    }

                    var p = fe.Parent as FrameworkElement;
                    if (p == null)
                    {
                        fe = fe.TemplatedParent as FrameworkElement;
                    }
                    else
                    {
                        fe = p;
                    }

                    countUp++;

                    if (countUp > maxUpIteration)
                        return null;
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Restores the normal (or disabled) image, removes every handler that AttachMouseEffects
        /// adds, then drops the map entry. The restore must come before Remove, because
        /// UpdateAttachedImage does nothing for elements that are not in the map. Removing handlers
        /// that were never added is harmless, and Monitor locks are re-entrant, so the nested lock
        /// in UpdateAttachedImage does not block.
        /// </summary>
        public static void UnattachMouseEffects(FrameworkElement attachOn)
        {
            if (attachOn == null)
                return;

            try
            {
                lock (m_AttachedImages)
                {
                    try
                    {
                        UpdateAttachedImage(attachOn, null, false);
                    }
                    catch (Exception ex)
                    {
                    }

                    attachOn.MouseDown -= attachOn_MouseDown;
                    attachOn.MouseEnter -= attachOn_MouseEnter;
                    attachOn.MouseLeave -= attachOn_MouseLeave;
                    attachOn.MouseUp -= attachOn_MouseUp;
                    attachOn.Unloaded -= attachOn_Unloaded;
                    attachOn.IsEnabledChanged -= attachOn_IsEnabledChanged;

                    attachOn.PreviewMouseLeftButtonDown -= attachOn_PreviewMouseLeftButtonDown;
                    attachOn.PreviewMouseLeftButtonUp -= attachOn_PreviewMouseLeftButtonUp;

                    m_AttachedImages.Remove(attachOn);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Replaces any earlier effect set on the element. The target defaults to the element
        /// itself. A null normal image leaves the element detached, because every state falls back
        /// to it. Each handler is removed before it is added, so repeated calls never subscribe
        /// twice.
        /// </summary>
        public static void AttachMouseEffects(FrameworkElement attachOn, FrameworkElement targetImage, BitmapSource normalImage, BitmapSource disabledImage, BitmapSource hoverImage, BitmapSource pressedImage)
        {
            if (attachOn == null)
                return;

            UnattachMouseEffects(attachOn);

            if (targetImage == null)
                targetImage = attachOn;

            if (normalImage == null)
                return;

            lock (m_AttachedImages)
            {
                attachOn.MouseDown -= attachOn_MouseDown;
                attachOn.MouseEnter -= attachOn_MouseEnter;
                attachOn.MouseLeave -= attachOn_MouseLeave;
                attachOn.MouseUp -= attachOn_MouseUp;

                attachOn.MouseDown += attachOn_MouseDown;
                attachOn.MouseEnter += attachOn_MouseEnter;
                attachOn.MouseLeave += attachOn_MouseLeave;
                attachOn.MouseUp += attachOn_MouseUp;

                attachOn.Unloaded -= attachOn_Unloaded;
                attachOn.Unloaded += attachOn_Unloaded;

                attachOn.IsEnabledChanged -= attachOn_IsEnabledChanged;
                attachOn.IsEnabledChanged += attachOn_IsEnabledChanged;

                attachOn.PreviewMouseLeftButtonDown -= attachOn_PreviewMouseLeftButtonDown;
                attachOn.PreviewMouseLeftButtonUp -= attachOn_PreviewMouseLeftButtonUp;

                attachOn.PreviewMouseLeftButtonDown += attachOn_PreviewMouseLeftButtonDown;
                attachOn.PreviewMouseLeftButtonUp += attachOn_PreviewMouseLeftButtonUp;

                var ai = new AttachedImages();
                ai.normalImage = normalImage;
                ai.disabledImage = disabledImage;
                ai.hoverImage = hoverImage;
                ai.pressedImage = pressedImage;
                // Only a weak reference to the target is kept, so the map does not keep the target
                // element alive; UpdateAttachedImage does nothing once it has been collected.
                ai.targetImageRef = new WeakReference(targetImage);

                m_AttachedImages[attachOn] = ai;
            }
        }


        /// <summary>
        /// Preview button events pass true for "inside", so UpdateAttachedImage chooses between
        /// pressed and normal based on the current left-button state.
        /// </summary>
        private static void attachOn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, true);
        }

        private static void attachOn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, true);
        }

        /// <summary>
        /// Re-evaluates with no event args and outside, so enabling shows the normal image and
        /// disabling shows the disabled image (or normal if that is null).
        /// </summary>
        private static void attachOn_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, null, false);
        }

        /// <summary>
        /// Unloading fully detaches the element. If it is loaded again, it has no effects until
        /// AttachMouseEffects is called again.
        /// </summary>
        private static void attachOn_Unloaded(object sender, RoutedEventArgs e)
        {
            UnattachMouseEffects(sender as FrameworkElement);
        }

        /// <summary>
        /// Chooses an image: disabled element → disabledImage. Enabled and inside with a
        /// mouse-button event → pressedImage while the left button is down, else normalImage.
        /// Inside with another event, e.g. MouseEnter → hoverImage. Outside → normalImage. Any null
        /// choice falls back to normalImage. So enter shows hover, left press shows pressed, and
        /// release shows normal until the next enter.
        /// </summary>
        private static void UpdateAttachedImage(FrameworkElement v, EventArgs e, bool mouseSeemsToBeInsideElement)
        {
            if (v == null)
                return;

            try
            {
                lock (m_AttachedImages)
                {
                    if (!m_AttachedImages.ContainsKey(v))
                        return;

                    var a = m_AttachedImages[v];

                    if (a.targetImageRef == null)
                        return;

                    var targetElement = a.targetImageRef.Target as FrameworkElement;
                    if (targetElement == null)
                        return;

                    ImageSource imageSourceToApply = null;

                    if (!v.IsEnabled)
                    {
                        imageSourceToApply = a.disabledImage;
                    }
                    else if (mouseSeemsToBeInsideElement)
                    {
                        if (e is MouseButtonEventArgs)
                        {
                            if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed)
                            {
                                imageSourceToApply = a.pressedImage;
                            }
                            else
                            {
                                imageSourceToApply = a.normalImage;
                            }
                        }
                        else
                        {
                            imageSourceToApply = a.hoverImage;
                        }
                    }
                    if (imageSourceToApply == null)
                        imageSourceToApply = a.normalImage;

                    // An Image target gets the picture as Source, any other Control gets it as an
                    // ImageBrush Background, and other FrameworkElements are left unchanged.
                    if (imageSourceToApply != null)
                    {
                        if (targetElement is System.Windows.Controls.Image)
                        {
                            (targetElement as System.Windows.Controls.Image).Source = imageSourceToApply;
                        }
                        else if (targetElement is System.Windows.Controls.Control)
                        {
                            (targetElement as System.Windows.Controls.Control).Background = new ImageBrush(imageSourceToApply);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// MouseUp and MouseDown also pass true and go through the same left-button check, so a
        /// right click shows the normal image.
        /// </summary>
        private static void attachOn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, true);
        }

        /// <summary>
        /// Leaving the element shows the normal image, or the disabled image while the element is
        /// disabled.
        /// </summary>
        private static void attachOn_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, false);
        }

        private static void attachOn_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, true);
        }

        private static void attachOn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UpdateAttachedImage(sender as FrameworkElement, e, true);
        }

        /// <summary>
        /// The number of undisposed DoWPFRedrawEventsLock instances, the flag for a pump that was
        /// held back or requested by such a lock, and the monitor that serializes
        /// DoWPFRedrawEvents.
        /// </summary>
        [NonSerialized]
        static volatile int _DoWPFRedrawEventsLockCount = 0;
        [NonSerialized]
        static bool _DoWPFRedrawPending = false;
        [NonSerialized]
        static object _DoWPFRedrawEventsLockObject = new object();

        /// <summary>
        /// Use in a using block. While any instance is undisposed, DoWPFRedrawEvents returns
        /// without pumping and sets the pending flag. When the count drops back to zero, one
        /// Render-priority pump runs if something is pending. With two nested locks, the inner
        /// Dispose takes the count from 2 to 1 and does nothing; the outer one takes it to 0 and
        /// pumps.
        /// </summary>
        public class DoWPFRedrawEventsLock : System.IDisposable
        {
            public DoWPFRedrawEventsLock(bool enforceDoWPFRedrawOnDispose, bool cancelWindowClosingEventsOnDoWPFRedrawEvents = true)
            {
                Interlocked.Increment(ref _DoWPFRedrawEventsLockCount);

                // Sets the pending flag now, so disposal pumps even if no DoWPFRedrawEvents call
                // was held back.
                if (enforceDoWPFRedrawOnDispose)
                    _DoWPFRedrawPending = true;

                // Only the instance whose Dispose brings the count to zero uses this option for
                // the pump it starts.
                _cancelWindowClosingEventsOnDoWPFRedrawEvents = cancelWindowClosingEventsOnDoWPFRedrawEvents;
            }

            bool disposed = false;
            bool _cancelWindowClosingEventsOnDoWPFRedrawEvents = true;

            public void Dispose()
            {
                // A second Dispose returns here, so one instance never decrements the shared count
                // twice.
                if (disposed)
                    return;
                disposed = true;
                if (Interlocked.Decrement(ref _DoWPFRedrawEventsLockCount) == 0)
                {
                    if (Application.Current == null)
                        return;
                    if (_DoWPFRedrawPending)
                    {
                        // DoWPFRedrawEvents returns at once off the dispatcher thread, so from
                        // another thread the pump is queued on the dispatcher.
                        if (!Application.Current.Dispatcher.CheckAccess())
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => { DoWPFRedrawEvents(DispatcherPriority.Render, _cancelWindowClosingEventsOnDoWPFRedrawEvents); }));
                        else
                            DoWPFRedrawEvents(DispatcherPriority.Render, _cancelWindowClosingEventsOnDoWPFRedrawEvents);
                    }
                }
            }
        }

        /// <summary>
        /// The first counter is the nesting depth of running DoWPFRedrawEvents calls. The second
        /// counts how many of those asked for window Closing events to be cancelled. The properties
        /// below expose both.
        /// </summary>
        [NonSerialized]
        static volatile int _DoWPFRedrawEventsCount = 0;
        [NonSerialized]
        static volatile int _DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents = 0;

        /// <summary>
        /// Is a <see cref="DoWPFRedrawEvents(DispatcherPriority, bool)">DoWPFRedrawEvents</see> call currently running?
        /// </summary>
        public static bool DoWPFRedrawEventsActive { get { return _DoWPFRedrawEventsCount > 0; } }

        /// <summary>
        /// Is the cancelation of window Closing events enabled for <see cref="DoWPFRedrawEvents(DispatcherPriority, bool)">DoWPFRedrawEvents</see>?
        /// </summary>
        public static bool DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents { get { return _DoWPFRedrawEventsCount > 0 && _DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents > 0; } }

        /// <summary>
        /// Force WPF to process redraw events now.
        /// When exexuting long lasting operations, the frontend gets stuck as WPF won't process any WPF GUI events until the current operation finishes.
        /// To avoid that, a DoWPFRedrawEvents call should be made regulary e.g. once within each loop iteration.
        /// </summary>
        /// <param name="processEventsWithHigherPriorityThanThis">Sets the minimum priority that shall be processed with this call</param>
        /// <param name="cancelWindowClosingEventsWhileThisOperationIsRunning">Set this to true to avoid duplicate execution of closing events. 
        /// Set this to true is a critical campaign such as a Save operation or a data acquisition is running.</param>
        public static void DoWPFRedrawEvents(
            System.Windows.Threading.DispatcherPriority processEventsWithHigherPriorityThanThis = System.Windows.Threading.DispatcherPriority.Render,
            bool cancelWindowClosingEventsWhileThisOperationIsRunning = true)
        {
            // Pumps only on the dispatcher thread while that thread is running. It waits up to 500
            // ms for the monitor, which is re-entrant, so nested calls from handlers run inside
            // the pump enter at once, and a call from elsewhere that times out returns without
            // pumping. An open DoWPFRedrawEventsLock turns the call into a pending request.
            if (Application.Current != null)
            {
                bool acquired = false;

                try
                {
                    try
                    {
                        if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
                            return;
                        if (Application.Current.Dispatcher.Thread.ThreadState != System.Threading.ThreadState.Running)
                            return;
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    //
                    // Call the DoWPFRedrawEvents command, this will cause the backend (C# code) to run again automatically (enforced by WPF framework)
                    // that process the side effects of showing the popup dialog and prevent it from showing up later automatically.
                    // Its really difficult to control those redraw (Arrange, Measure & Render...) events, 
                    // especially from datagrids without virtualizing (currently not used in CAD behind this part of the code)
                    //

                    if (acquired = Monitor.TryEnter(_DoWPFRedrawEventsLockObject, 500))
                    {
                        if (_DoWPFRedrawEventsLockCount > 0)
                        {
                            _DoWPFRedrawPending = true;
                            return;
                        }

                        System.IDisposable disableContextMenuLock = null;

                        if (cancelWindowClosingEventsWhileThisOperationIsRunning)
                            Interlocked.Increment(ref _DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents);
                        try
                        {
                            int cnt = 0;
                            // Each call raises the depth first. A nested call (depth above 1)
                            // below Render priority, such as Background, returns. At Render or
                            // higher it continues up to depth 3, and a fourth nested call logs a
                            // warning and returns. The finally block undoes the counters on every
                            // path.
                            if ((cnt = Interlocked.Increment(ref _DoWPFRedrawEventsCount)) > 1 &&
                                processEventsWithHigherPriorityThanThis < DispatcherPriority.Render)
                            {
                                return;
                            }

                            int maxCnt = 3;
                            if (cnt > maxCnt)
                            {
                                Trace.WriteLine("Warning: DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents re-entrant code detected, DoWPFRedrawEventsCount = " + cnt);
                                if (Debugger.IsAttached)
                                    Debugger.Break();
                                return;
                            }

                            var cw = Application.Current.MainWindow as DentalConfig.ICADWindow;
                            if (cw != null)
                            {
                                // When the main window implements ICADWindow, its context-menu
                                // lock is held for the duration of the pump and disposed in the
                                // finally block.
                                disableContextMenuLock = cw.GetContextMenuDisabledLock();
                            }

                            // Invoking an empty action at the given priority from the dispatcher
                            // thread makes WPF process queued work of higher priority, such as
                            // layout and rendering, before returning. The 5-second timeout bounds
                            // how long this call can block.
                            Application.Current.Dispatcher.Invoke(processEventsWithHigherPriorityThanThis, new TimeSpan(0, 0, 5), new Action(() => { }));

                            // When this call ran at depth 2 or more and the depth read after the
                            // pump is still higher than its own, the stack trace is logged for
                            // diagnosis.
                            if (_DoWPFRedrawEventsCount > cnt && cnt > maxCnt - 1)
                            {
                                string stacktraceString = "";
                                try
                                {
                                    stacktraceString = System.Environment.StackTrace;
                                }
                                catch { }
                                Trace.WriteLine("Warning: DentalConfig.VisualTreeConfigurator.DoWPFRedrawEvents re-entrant code detected AFTER Invoke, DoWPFRedrawEventsCount = " + cnt + " StackTrace:" + stacktraceString);
                                if (Debugger.IsAttached)
                                    Debugger.Break();
                            }
                        }
                        finally
                        {
                            if (cancelWindowClosingEventsWhileThisOperationIsRunning)
                                Interlocked.Decrement(ref _DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents);

                            Interlocked.Decrement(ref _DoWPFRedrawEventsCount);

                            if (disableContextMenuLock != null)
                            {
                                disableContextMenuLock.Dispose();
                                disableContextMenuLock = null;
                            }

                            // Cleared after every call that got past the lock check, including
                            // those that stopped at the depth limits, because one pump request has
                            // been handled.
                            _DoWPFRedrawPending = false;
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    // Errors are reported, not rethrown. The second argument is true for Render
                    // priority or higher.
                    ErrorReporting.HandleException(ex, processEventsWithHigherPriorityThanThis >= DispatcherPriority.Render);
                }
                finally
                {
                    if (acquired)
                        Monitor.Exit(_DoWPFRedrawEventsLockObject);
                }
            }
        }

        /// <summary>
        /// Generic function to find a visual child with a certain name.
        /// </summary>
        /// <typeparam name="T">The data type of the faimeframeworkelement to locate, must be derived from DependencyObject.</typeparam>
        /// <param name="parent">The parent faimeframeworkelement to search within.</param>
        /// <param name="name">The name to search for.</param>
        /// <returns></returns>
        public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            // Depth-first search in visual-child order; parent itself is never compared. Names are
            // matched with ordinal, case-sensitive equality on the Name property. Returns null for
            // null arguments or when no child matches.
            if (parent == null || name == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                string controlName = child.GetValue(FrameworkElement.NameProperty) as string;
                if (controlName != null && string.Equals(controlName, name))
                    return child as T;

                T result = FindVisualChildByName<T>(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Finds the logical child by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent">The parent.</param>
        public static T FindLogicalChildByType<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            // LogicalTreeHelper can return non-element children such as strings. They are tested
            // against T and, when they are not DependencyObjects, passed on as null, which ends
            // that branch. Unlike GetLogicalChildren, subclasses of T match here; the first match
            // in depth-first order is returned and parent is not tested.
            foreach (var Child in LogicalTreeHelper.GetChildren(parent))
            {
                if (typeof(T).IsAssignableFrom(Child.GetType()))
                    return Child as T;

                T FindResult = FindLogicalChildByType<T>(Child as DependencyObject);
                if (FindResult != null) return FindResult;
            }

            return null;
        }

        /// <summary>
        /// Gets the logical children.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="current">The element to start from.</param>
        /// <returns></returns>
        public static Collection<T> GetLogicalChildren<T>(DependencyObject current) where T : DependencyObject
        {
            // Returns null for null input and otherwise a collection in depth-first order,
            // including current itself when it matches. Only objects whose runtime type is exactly
            // T are collected, so an element of a type derived from T is skipped while its
            // children are still searched.
            if (current == null)
                return null;

            Collection<T> children = new Collection<T>();

            GetLogicalChildren<T>(current, children);

            return children;

        }

        /// <summary>
        /// Recurses through every logical child. Non-DependencyObject children become null and are
        /// ignored by the null check.
        /// </summary>
        private static void GetLogicalChildren<T>(DependencyObject current, Collection<T> children) where T : DependencyObject
        {
            if (current != null)
            {
                if (current.GetType() == typeof(T))
                {
                    children.Add((T)current);
                }

                foreach (object vObj in LogicalTreeHelper.GetChildren(current))
                {
                    GetLogicalChildren<T>(vObj as DependencyObject, children);
                }
            }
        }

        /// <summary>
        /// Get the children.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="current">The element to start from.</param>
        /// <returns></returns>
        public static Collection<T> GetVisualChildren<T>(DependencyObject current) where T : DependencyObject
        {
            // Same rules as GetLogicalChildren, applied to visual children. current must be a
            // Visual or Visual3D, because VisualTreeHelper throws for other objects.
            if (current == null)
                return null;

            Collection<T> children = new Collection<T>();

            GetVisualChildren<T>(current, children);

            return children;

        }

        private static void GetVisualChildren<T>(DependencyObject current, Collection<T> children) where T : DependencyObject
        {
            if (current != null)
            {
                if (current.GetType() == typeof(T))
                {
                    children.Add((T)current);
                }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    GetVisualChildren<T>(VisualTreeHelper.GetChild(current, i), children);
                }
            }
        }

        /// <summary>
        /// Climbs visual parents to the first FrameworkElement and decides on that element alone:
        /// it must be visible, have a non-zero height, and contain the point after PointFromScreen.
        /// For a 100×40 element, a point mapped to (99.5, 10) is inside and (100, 10) is outside.
        /// The climb stops at a Window. Exceptions, e.g. from an element without a presentation
        /// source, are reported and give false.
        /// </summary>
        public static bool AreMouseCoordinatesAbove(DependencyObject v, System.Windows.Point pointOnScreen)
        {
            if (v == null)
                return false;

            try
            {
                while (v != null)
                {
                    var fe = v as FrameworkElement;
                    if (fe != null)
                    {
                        if (!fe.IsVisible)
                            return false;

                        var p = fe.PointFromScreen(pointOnScreen);
                        if (!(fe.ActualHeight > 0 && fe.ActualHeight > 0))
                            return false;

                        if (p.X >= 0 &&
                            p.Y >= 0 &&
                            p.X < fe.ActualWidth &&
                            p.Y < fe.ActualHeight)
                        {
                            return true;
                        }

                        return false;
                    }

                    var v2 = (v as Window != null ? null : VisualTreeHelper.GetParent(v));
                    if (v2 == null)
                        return false;

                    v = v2;
                }

            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(e, true);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Calculates the effective opacity of this _Visual object at the current mouse/screen coordinates.
        /// </summary>
        /// <param name="v"></param>
        /// <param name="pointOnScreen"></param>
        /// <returns>TRUE if the point on screen is above this _Visual object AND the height and with of this object is greater than zero</returns>
        public static bool AreMouseCoordinatesAboveAndGetLayerOpacity(DependencyObject v, System.Windows.Point pointOnScreen, out double maxOpacity)
        {
            // The owning window must exist, be Visible and not be minimized. The walk then climbs
            // visual parents up to the Window or the root, and every FrameworkElement on the way
            // must have Visibility.Visible. Before any element contains the point, the first
            // element that is zero-sized or misses the point gives false; after that, ancestors
            // that miss it are ignored. An opaque window returns opacity 1 as soon as one element
            // contains the point.
            maxOpacity = 0;

            if (v == null)
                return false;

            Window w = null;
            bool containingElementFound = false;

            try
            {
                w = System.Windows.Window.GetWindow(v);
                if (w == null)
                    return false;
                if (w.Visibility != Visibility.Visible)
                    return false;
                if (w.WindowState == WindowState.Minimized)
                    return false;
            }
            catch (Exception e)
            {
                return false;
            }

            try
            {
                while (v != null)
                {
                    var fe = v as FrameworkElement;
                    if (fe != null)
                    {
                        if (fe.Visibility != Visibility.Visible)
                            return false;

                        var p = fe.PointFromScreen(pointOnScreen);
                        if (!(fe.ActualHeight > 0 && fe.ActualHeight > 0))
                        {
                            if (!containingElementFound)
                                return false;
                        }

                        if (p.X >= 0 &&
                            p.Y >= 0 &&
                            p.X < fe.ActualWidth &&
                            p.Y < fe.ActualHeight)
                        {
                            containingElementFound = true;
                            if (!w.AllowsTransparency)
                            {
                                maxOpacity = 1;
                                return true;
                            }
                            else
                            {
                                // For a window with transparency, the result is the largest single
                                // Opacity among elements that contain the point, not their
                                // product. Element 0.3, panel 0.6 and window 0.8 give 0.8.
                                // Reaching 1 returns at once.
                                if (fe.Opacity > 0)
                                {
                                    maxOpacity = Math.Max(maxOpacity, fe.Opacity);
                                    if (maxOpacity >= 1)
                                        return true;
                                }
                            }
                        }
                        else
                        {
                            if (!containingElementFound)
                                return false;
                        }
                    }

                    var v2 = (v as Window != null ? null : VisualTreeHelper.GetParent(v));
                    if (v2 == null)
                        break;

                    v = v2;
                }

            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(e, true);
                return false;
            }

            // True only when some containing element had an Opacity above zero, so a point over
            // fully transparent elements gives false.
            if (maxOpacity > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Value type stored by value in m_AttachedImages, so each lookup returns a copy. The
        /// target is held weakly and the four bitmaps strongly, and any bitmap except the normal
        /// one may be null.
        /// </summary>
        private struct AttachedImages
        {
            public WeakReference targetImageRef;
            public BitmapSource normalImage;
            public BitmapSource disabledImage;
            public BitmapSource hoverImage;
            public BitmapSource pressedImage;
        }

    }
}
