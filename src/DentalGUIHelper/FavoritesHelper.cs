/*
 * Adds a favorite toggle to each item of a WPF ItemsControl once a group name is attached, keeping
 * each group's favorites in memory and in per-group XML files. A nested file manager caches one
 * Favorites object per group, rereads the file when its write time changes, and saves on unload or
 * window close. The mutually exclusive favorites-first and favorites-only switches are restored
 * from that file and applied to the collection view as a comparer, grouping, sort or filter.
 * Per-control handlers live on a wrapper held in a private attached property, so setup can detach
 * before reattaching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Serialization;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// <para>Manages favorited items in <see cref="ItemsControl"/>s that were defined in a <see cref="FrameworkElement"/> (e.g. inside a <see cref="Window"/> or <see cref="UserControl"/>).</para>
    /// <para>This class manages all file read/write access to favorites xml files.</para>
    /// <para>Attach to an <see cref="ItemsControl"/> by setting "FavoriteGroupName". Each item then gets a toggle button that marks it as favorite (see "ContentControlExtension.IsFavorite").</para>
    /// </summary>
    public class FavoritesHelper
    {
        #region "Global"

        #region "Constants"

        /// <summary> Sort favorites descending so that favorites are listed first. </summary>
        private static SortDescription ShowFavoritesFirstSortDescription = new SortDescription("IsFavorite", ListSortDirection.Descending);

        #endregion "Constants"

        #region "XML files"

        /// <summary>
        /// Adds nothing to ControlAdorner but gives the favorite button its own adorner type, which
        /// is the type argument passed to the adorner helpers below when checking for, adding and
        /// removing the button.
        /// </summary>
        private class FavoriteButtonAdorner : ControlAdorner
        {
            public FavoriteButtonAdorner(UIElement adornedElement) : base(adornedElement)
            {
            }
        }

        /// <summary>
        /// Owns the per-group Favorites objects and their XML files behind a lazily created private
        /// instance; outside code reaches it through the static GetFavoritesGroup,
        /// SetFavoritesGroup and Save.
        /// </summary>
        public class FavoritesFileManager
        {
            /// <summary>
            /// Serialized form of one group: the two display switches plus the set of favorited
            /// item identifiers. XmlSerializer writes public fields under their names, so renaming
            /// a field changes the file format, and values stored under the old name are no longer
            /// read back.
            /// </summary>
            [welnodor.GenerateXmlSerializerInclude]
            public class Favorites
            {
                public bool ShowFavoritesOnly;
                public bool ShowFavoritesFirst;

                /// <summary>
                /// A set, so favoriting the same identifier twice stores it once. The entries are
                /// the strings produced by GetItemIdentifier, so changing how identifiers are
                /// computed means existing entries no longer match any item.
                /// </summary>
                public HashSet<string> FavoriteEntries = new HashSet<string>();

                #region "Helpers"

                /// <summary>
                /// Feeds the DebugWriteGroup trace line, e.g. "ShowFavoritesOnly: False;
                /// ShowFavoritesFirst: True; FavoriteEntries[3]". A null set gives
                /// "FavoriteEntries[]", because the null count string is concatenated as empty.
                /// </summary>
                public override string ToString()
                {
                    string[] s = { "ShowFavoritesOnly: ", ShowFavoritesOnly.ToString(), "; ShowFavoritesFirst: ", ShowFavoritesFirst.ToString(), "; FavoriteEntries[", FavoriteEntries?.Count.ToString(), "]" };
                    return string.Concat(s);
                }

                #endregion "Helpers"
            }

            // Singleton

            #region "Singleton"

            private static FavoritesFileManager _instance = null;

            /// <summary>
            /// Created on first access and reused for the rest of the process; no code path
            /// replaces it.
            /// </summary>
            private static FavoritesFileManager Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new FavoritesFileManager();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Private so that the one instance Instance creates is the only one.
            /// </summary>
            private FavoritesFileManager()
            {
            }

            #endregion "Singleton"

            #region "Properties"

            /// <summary>
            /// Static initializer, evaluated once when the type is first used; changing the setting
            /// afterwards does not switch tracing on or off here.
            /// </summary>
            private static bool _outputDebugInfo = ConfigBase.ApplicationSettings.FavoritesHelperOutputDebugInfo;

            /// <summary>
            /// Group name to cached Favorites object. GetFavoritesGroup hands out these same
            /// references, so callers mutate them in place and Save writes whatever state they hold
            /// at that moment.
            /// </summary>
            private Dictionary<string, Favorites> _XMLFavoritesByGroup = new Dictionary<string, Favorites>();

            private Dictionary<string, Favorites> XMLFavoritesByGroup
            {
                get
                {
                    return _XMLFavoritesByGroup;
                }
                set
                {
                    _XMLFavoritesByGroup = value;
                }
            }

            /// <summary>
            /// Keyed by full file path, not by group name. Its only writer is Save, which records
            /// the file's UTC write time right after writing, so Load can tell its own writes apart
            /// from changes made by someone else.
            /// </summary>
            private Dictionary<string, DateTime> _lastWriteTimeUTCByGroup = new Dictionary<string, DateTime>();

            private Dictionary<string, DateTime> LastWriteTimeUTCByGroup
            {
                get
                {
                    return _lastWriteTimeUTCByGroup;
                }
                set
                {
                    _lastWriteTimeUTCByGroup = value;
                }
            }

            #endregion "Properties"

            #region "Methods"

            /// <summary>
            /// Example: group "Patients" gives "Favorites_Patients.xml". The group name is used
            /// verbatim.
            /// </summary>
            protected static string GetFileName(string groupName)
            {
                return "Favorites_" + groupName + ".xml";
            }

            /// <summary>
            /// The file lives in the user settings storage directory from ConfigBase, so every
            /// control using the same group name shares one file.
            /// </summary>
            private static string GetFullFileName(string groupName)
            {
                return Path.Combine(ConfigBase.ApplicationSettings.UserSettingsStorageDir, GetFileName(groupName));
            }

            /// <summary>
            /// Ensures XMLFavoritesByGroup holds a non-null entry for the group. A cached object is
            /// kept unless the file exists and its write time differs from the time Save recorded;
            /// then, or when nothing is cached, the file is deserialized. If there is no file or
            /// reading fails, the previously cached object or a new empty Favorites is stored
            /// instead.
            /// </summary>
            private void Load(string groupName)
            {
                XMLFavoritesByGroup.TryGetValue(groupName, out Favorites xmlFavoritesTmp);
                // Kept aside so a failed reload can fall back to what was cached before instead of
                // losing it.
                Favorites oldXMLFavoritesTmp = xmlFavoritesTmp;

                string fullFileName = GetFullFileName(groupName);
                // Without a recorded time the default DateTime is used, so an existing file then
                // always counts as changed.
                LastWriteTimeUTCByGroup.TryGetValue(fullFileName, out DateTime lastWriteTimeUTC);

                if (xmlFavoritesTmp != null)
                {
                    try
                    {
                        // Errors while checking the file (for example access problems) are
                        // swallowed, leaving the cached object in place.
                        if (File.Exists(fullFileName) && File.GetLastWriteTimeUtc(fullFileName) != lastWriteTimeUTC)
                        {
                            xmlFavoritesTmp = null;
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }

                // Reached when nothing was cached, or when the file changed on disk since the last
                // Save.
                if (xmlFavoritesTmp == null)
                {
                    try
                    {
                        if (File.Exists(fullFileName))
                        {
                            // The file is opened read-only with FileShare.Read, so other readers
                            // are not blocked while it is deserialized.
                            XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(Favorites));
                            using FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                            lastWriteTimeUTC = File.GetLastWriteTimeUtc(fullFileName);
                            xmlFavoritesTmp = (Favorites)xmlSerializer.Deserialize(fileStream);
                            // Replaces a stale entry or adds the first one for this group.
                            if (XMLFavoritesByGroup.ContainsKey(groupName))
                            {
                                XMLFavoritesByGroup[groupName] = xmlFavoritesTmp;
                            }
                            else
                            {
                                XMLFavoritesByGroup.Add(groupName, xmlFavoritesTmp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read and parse errors are caught here and handed to ErrorReporting,
                        // wrapped in an exception that names the failing step.
                        ErrorReporting.HandleException(new Exception("Error loading FavoriteFilename", ex), true);
                    }

                    // No file, or reading failed: the object cached before the reload attempt is
                    // reused, otherwise an empty group is started. Example: first use of
                    // "Patients" with no file gives both switches false and no entries.
                    if (xmlFavoritesTmp == null)
                    {
                        // reuse old favorites
                        if (oldXMLFavoritesTmp != null)
                        {
                            xmlFavoritesTmp = oldXMLFavoritesTmp;
                        }
                        else
                        {
                            xmlFavoritesTmp = new Favorites();
                        }

                        if (XMLFavoritesByGroup.ContainsKey(groupName))
                        {
                            XMLFavoritesByGroup[groupName] = xmlFavoritesTmp;
                        }
                        else
                        {
                            XMLFavoritesByGroup.Add(groupName, xmlFavoritesTmp);
                        }
                    }
                }

                // Traces only when debug output is enabled; CallerMemberName supplies "Load" as
                // the member name.
                DebugWriteGroup(groupName, xmlFavoritesTmp);
            }

            /// <summary>
            /// Writes the cached group object to its file, creating the settings directory if
            /// needed, then records the file's new write time so a later Load does not treat this
            /// write as an outside change. A group that was never loaded or set has nothing cached
            /// and is skipped, so no file is created for it.
            /// </summary>
            public static void Save(string groupName)
            {
                Instance.XMLFavoritesByGroup.TryGetValue(groupName, out Favorites xmlFavorites);

                if (xmlFavorites == null)
                {
                    // nothing to save
                    return;
                }

                try
                {
                    string fullFileName = GetFullFileName(groupName);
                    Instance.LastWriteTimeUTCByGroup.TryGetValue(fullFileName, out DateTime lastWriteTimeUTC);
                    XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(Favorites));

                    // The directory may not exist on first run; CreateDirectory also creates any
                    // missing parent directories.
                    string dirName = Path.GetDirectoryName(fullFileName);
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }

                    // FileMode.Create truncates an existing file, so its content is fully replaced
                    // by the current in-memory state.
                    using (FileStream fileStream = new FileStream(fullFileName, FileMode.Create))
                    {
                        xmlSerializer.Serialize(fileStream, xmlFavorites);
                    }
                    // Read after the stream has been disposed, so the recorded time belongs to the
                    // finished write.
                    lastWriteTimeUTC = File.GetLastWriteTimeUtc(fullFileName);
                    if (Instance.LastWriteTimeUTCByGroup.ContainsKey(fullFileName))
                    {
                        Instance.LastWriteTimeUTCByGroup[fullFileName] = lastWriteTimeUTC;
                    }
                    else
                    {
                        Instance.LastWriteTimeUTCByGroup.Add(fullFileName, lastWriteTimeUTC);
                    }

                    DebugWriteGroup(groupName, xmlFavorites);
                }
                catch (Exception ex)
                {
                    // Any failure in directory creation, serialization or timestamp reading goes
                    // to ErrorReporting; the recorded write time is then left as it was.
                    ErrorReporting.HandleException(ex, true);
                }
            }

            /// <summary>
            /// Returns the cached object for the group, loading it on first request. Because Load
            /// always stores an entry, the result is non-null unless SetFavoritesGroup stored null.
            /// A null group name throws from the dictionary lookup.
            /// </summary>
            public static Favorites GetFavoritesGroup(string groupName)
            {
                Instance.XMLFavoritesByGroup.TryGetValue(groupName, out Favorites xmlFavorites);

                if (xmlFavorites == null)
                {
                    Instance.Load(groupName);
                    Instance.XMLFavoritesByGroup.TryGetValue(groupName, out xmlFavorites);
                }

                // Traced on every call, including cache hits, with "GetFavoritesGroup" as the
                // member name.
                DebugWriteGroup(groupName, xmlFavorites);

                return xmlFavorites;
            }

            /// <summary>
            /// Stores the given object as the group's cache entry, replacing any previous one;
            /// nothing reaches disk until Save. The helpers below pass back the same object they
            /// got, so this mainly produces a trace line.
            /// </summary>
            public static void SetFavoritesGroup(string groupName, Favorites xmlFavorites)
            {
                if (Instance.XMLFavoritesByGroup.ContainsKey(groupName))
                {
                    Instance.XMLFavoritesByGroup[groupName] = xmlFavorites;
                }
                else
                {
                    Instance.XMLFavoritesByGroup.Add(groupName, xmlFavorites);
                }

                DebugWriteGroup(groupName, xmlFavorites);
            }

            /// <summary>
            /// Writes "member group - state" to Trace when enabled, e.g. "Save Patients -
            /// ShowFavoritesOnly: False; ShowFavoritesFirst: False; FavoriteEntries[2]".
            /// string.Join turns a null group object into an empty string.
            /// </summary>
            private static void DebugWriteGroup(string groupName, Favorites xmlFavorites, [CallerMemberName] string memberName = "")
            {
                if (!_outputDebugInfo)
                {
                    return;
                }

                Trace.WriteLine(string.Join(" ", new object[] { memberName, groupName, "-", xmlFavorites }));
            }

            #endregion "Methods"
        }

        #endregion "XML files"

        #endregion "Global"

        #region "Regular item modification"

        #region "Helpers"

        /// <summary>
        /// Static but globally "per group" shared dictionary which is synced back to the XML file (e.g. on Save).
        /// </summary>
        private static Dictionary<string, Dictionary<string, bool>> _favoritesByGroupAndIdentifier;

        /// <summary>
        /// Static but globally "per group" shared dictionary which is synced back to the XML file (e.g. on Save).
        /// </summary>
        private static Dictionary<string, Dictionary<string, bool>> FavoritesByGroupAndIdentifier
        {
            // Group name, then item identifier, to the favorite flag. False is stored as well, so
            // an identifier already known to be a non-favorite is not looked up in the XML set
            // again.
            get
            {
                if (_favoritesByGroupAndIdentifier == null)
                {
                    _favoritesByGroupAndIdentifier = new Dictionary<string, Dictionary<string, bool>>();
                }

                return _favoritesByGroupAndIdentifier;
            }
        }

        /// <summary>
        /// Always updates the in-memory flag; with updateXmlFile set it also adds or removes the
        /// identifier in the group's Favorites object. The file itself is written only later, by
        /// Save. GetItemIsFavorite passes false because it only caches a value it has just read
        /// from that object.
        /// </summary>
        private static void SetItemIsFavorite(string groupName, string identifier, bool isFavorite, bool updateXmlFile)
        {
            // update global/memory version
            FavoritesByGroupAndIdentifier.TryGetValue(groupName, out Dictionary<string, bool> favoritesByIdentifier);
            if (favoritesByIdentifier == null)
            {
                favoritesByIdentifier = new Dictionary<string, bool>();
            }

            // Overwrites any earlier flag for this identifier; the reassignment on the next line
            // also stores an inner dictionary that was just created.
            favoritesByIdentifier[identifier] = isFavorite;
            FavoritesByGroupAndIdentifier[groupName] = favoritesByIdentifier;

            // optionally update file version
            if (updateXmlFile)
            {
                FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);
                // Removing first and then adding only for favorites leaves the set in the
                // requested state whether or not the identifier was already in it.
                xmlFavorites.FavoriteEntries.Remove(identifier);
                if (isFavorite)
                {
                    xmlFavorites.FavoriteEntries.Add(identifier);
                }
                FavoritesFileManager.SetFavoritesGroup(groupName, xmlFavorites);
            }
        }

        /// <summary>
        /// Memory first; on a miss it reads the group's XML set and caches the answer, true or
        /// false, so each identifier is checked against the XML set once per group for the life of
        /// the process. Example: the first query for "Smith" in group "Patients", with "Smith" in
        /// FavoriteEntries, returns true and stores Patients/Smith = true.
        /// </summary>
        private static bool GetItemIsFavorite(string groupName, string identifier)
        {
            bool isFavorite = false;

            // look up global/memory version
            FavoritesByGroupAndIdentifier.TryGetValue(groupName, out Dictionary<string, bool> favoritesByIdentifier);
            bool foundValue = false;
            if (favoritesByIdentifier != null)
            {
                foundValue = favoritesByIdentifier.TryGetValue(identifier, out isFavorite);
            }

            // could not find global/memory version, lookup xml and create global/memory version
            if (!foundValue)
            {
                FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);
                // HashSet.TryGetValue gives back the stored equal string; a non-empty result means
                // the identifier is listed, so an empty identifier never reads as a favorite.
                xmlFavorites.FavoriteEntries.TryGetValue(identifier, out string identifierValue);
                if (!string.IsNullOrEmpty(identifierValue))
                {
                    isFavorite = true;
                }

                // cache global/memory version
                SetItemIsFavorite(groupName, identifier, isFavorite, false);
            }

            return isFavorite;
        }

        /// <summary>
        /// Changes the shared cached object in place; the value is persisted at the next Save of
        /// this group.
        /// </summary>
        private static void SetXmlGroupShowFavoritesOnly(string groupName, bool showFavoritesOnly)
        {
            FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);
            xmlFavorites.ShowFavoritesOnly = showFavoritesOnly;
            FavoritesFileManager.SetFavoritesGroup(groupName, xmlFavorites);
        }

        /// <summary>
        /// Falls back to false when the group lookup yields no object.
        /// </summary>
        private static bool GetXmlGroupShowFavoritesOnly(string groupName)
        {
            bool showFavoritesOnly = false;
            FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);

            if (xmlFavorites != null)
            {
                showFavoritesOnly = xmlFavorites.ShowFavoritesOnly;
            }

            return showFavoritesOnly;
        }

        /// <summary>
        /// Same pattern as the favorites-only setter: an in-place change on the cached object,
        /// written at the next Save.
        /// </summary>
        private static void SetXmlGroupShowFavoritesFirst(string groupName, bool showFavoritesFirst)
        {
            FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);
            xmlFavorites.ShowFavoritesFirst = showFavoritesFirst;
            FavoritesFileManager.SetFavoritesGroup(groupName, xmlFavorites);
        }

        /// <summary>
        /// Falls back to false when the group lookup yields no object.
        /// </summary>
        private static bool GetXmlGroupShowFavoritesFirst(string groupName)
        {
            bool showFavoritesFirst = false;
            FavoritesFileManager.Favorites xmlFavorites = FavoritesFileManager.GetFavoritesGroup(groupName);

            if (xmlFavorites != null)
            {
                showFavoritesFirst = xmlFavorites.ShowFavoritesFirst;
            }

            return showFavoritesFirst;
        }

        #endregion "Helpers"

        #region "ButtonMargin property"

        /// <summary>
        /// Margin of the favorite button adorner, 4 on every side by default. It is read from the
        /// ItemsControl by SharedProperties and copied onto each item container.
        /// </summary>
        public static readonly DependencyProperty ButtonMarginProperty =
            DependencyProperty.RegisterAttached("ButtonMargin", typeof(Thickness), typeof(FavoritesHelper), new PropertyMetadata(new Thickness(4.0)));

        public static Thickness GetButtonMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(ButtonMarginProperty);
        }

        public static void SetButtonMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(ButtonMarginProperty, value);
        }

        #endregion "ButtonMargin property"

        #region "ButtonHorizontalAlignment property"

        /// <summary>
        /// Horizontal placement of the button inside the item container, Right by default; copied
        /// to each container like ButtonMargin.
        /// </summary>
        public static readonly DependencyProperty ButtonHorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("ButtonHorizontalAlignment", typeof(HorizontalAlignment), typeof(FavoritesHelper), new PropertyMetadata(HorizontalAlignment.Right));

        public static HorizontalAlignment GetButtonHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(ButtonHorizontalAlignmentProperty);
        }

        public static void SetButtonHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(ButtonHorizontalAlignmentProperty, value);
        }

        #endregion "ButtonHorizontalAlignment property"

        #region "ButtonVerticalAlignment property"

        /// <summary>
        /// Vertical placement of the button inside the item container, Center by default; copied to
        /// each container like ButtonMargin.
        /// </summary>
        public static readonly DependencyProperty ButtonVerticalAlignmentProperty =
            DependencyProperty.RegisterAttached("ButtonVerticalAlignment", typeof(VerticalAlignment), typeof(FavoritesHelper), new PropertyMetadata(VerticalAlignment.Center));

        public static VerticalAlignment GetButtonVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(ButtonVerticalAlignmentProperty);
        }

        public static void SetButtonVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(ButtonVerticalAlignmentProperty, value);
        }

        #endregion "ButtonVerticalAlignment property"

        #region "AttachedPropertiesWrapper property"

        /// <summary>
        /// Private per-object slot for the FavoritesAttachedPropertiesWrapper, which keeps handlers
        /// and cached objects that must survive between callbacks for the same control.
        /// </summary>
        private static readonly DependencyProperty AttachedPropertiesWrapperProperty =
            DependencyProperty.RegisterAttached("AttachedPropertiesWrapper", typeof(FavoritesAttachedPropertiesWrapper), typeof(FavoritesHelper), new PropertyMetadata(null));

        private static FavoritesAttachedPropertiesWrapper GetAttachedPropertiesWrapper(DependencyObject obj)
        {
            return (FavoritesAttachedPropertiesWrapper)obj.GetValue(AttachedPropertiesWrapperProperty);
        }

        private static void SetAttachedPropertiesWrapper(DependencyObject obj, FavoritesAttachedPropertiesWrapper value)
        {
            obj.SetValue(AttachedPropertiesWrapperProperty, value);
        }

        /// <summary>
        /// Creates and attaches a wrapper on first use, so later calls for the same object return
        /// the same instance. That identity is what lets the stored delegates be unsubscribed with
        /// -= later.
        /// </summary>
        private static FavoritesAttachedPropertiesWrapper GetOrInitializeAttachedPropertiesWrapper(DependencyObject obj)
        {
            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetAttachedPropertiesWrapper(obj);

            if (attachedPropertiesWrapper == null)
            {
                attachedPropertiesWrapper = new FavoritesAttachedPropertiesWrapper(obj);
                SetAttachedPropertiesWrapper(obj, attachedPropertiesWrapper);
            }

            return attachedPropertiesWrapper;
        }

        /// <summary>
        /// Shared path for both switches: it saves the current value into the group's Favorites
        /// object through setXmlValue, then runs executeChange (sorting or filtering) on the
        /// control. It stops early while containers are being generated and applies nothing when
        /// generation has not started. For ComboBoxes it also subscribes a cached StatusChanged
        /// handler while the switch is on, so the change is applied again once the dropdown's
        /// containers exist.
        /// </summary>
        private static void InternalBoolProperty_HandleChanged(ItemsControl parentItemsControl, FavoritesAttachedPropertiesWrapper.InternalBoolProperty internalBoolProperty, Action<string, bool> setXmlValue, Action<ItemsControl> executeChange)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            GeneratorStatus generatorStatus = parentItemsControl.ItemContainerGenerator.Status;
            // While containers are being generated, nothing is saved or applied.
            if (generatorStatus == GeneratorStatus.GeneratingContainers)
            {
                return;
            }

            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);

            // The value is read from the dependency property at run time, not taken from a
            // callback argument, so when this runs deferred it stores whatever the switch holds by
            // then.
            setXmlValue(GetFavoriteGroupName(parentItemsControl), attachedPropertiesWrapper.GetValue(internalBoolProperty));

            // If ItemsControl is a ComboBox, its items (in the dropdown) might not be repopulated yet at this point.
            // Therefore, we have to refresh the sorting/filtering after the collection is repopulated.
            if (parentItemsControl is ComboBox)
            {
                // The handler is created once per switch and kept on the wrapper, so the same
                // delegate instance can be removed before it is optionally added again; repeated
                // calls therefore never subscribe it twice.
                EventHandler handler = attachedPropertiesWrapper.GetContainerGeneratorStatusChangedHandler(internalBoolProperty);
                if (handler == null)
                {
                    handler = (o, e) => InternalBoolProperty_ItemContainerGenerator_StatusChanged(o, parentItemsControl, internalBoolProperty, executeChange);
                    attachedPropertiesWrapper.SetContainerGeneratorStatusChangedHandler(internalBoolProperty, handler);
                }
                parentItemsControl.ItemContainerGenerator.StatusChanged -= handler;

                if (attachedPropertiesWrapper.GetValue(internalBoolProperty))
                {
                    parentItemsControl.ItemContainerGenerator.StatusChanged += handler;
                }
            }

            // If the containers have not been generated yet, the change is executed later.
            if (generatorStatus == GeneratorStatus.NotStarted)
            {
                // The value has been saved, but with no containers yet nothing is applied now; for
                // ComboBoxes the StatusChanged handler above applies it once generation finishes.
                return;
            }

            executeChange(parentItemsControl);
        }

        /// <summary>
        /// Used for ComboBoxes only so we can refresh the sorting or filtering again when the items are populated.
        /// </summary>
        private static void InternalBoolProperty_ItemContainerGenerator_StatusChanged(object sender, ItemsControl parentItemsControl, FavoritesAttachedPropertiesWrapper.InternalBoolProperty internalBoolProperty, Action<ItemsControl> executeChange)
        {
            // Only the ContainersGenerated transition is acted on; any other status or sender is
            // ignored.
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                var attachedProperties = GetAttachedPropertiesWrapper(parentItemsControl);

                // unregister so we can execute a sorting/filtering refresh below without direct recursion
                EventHandler handler = attachedProperties.GetContainerGeneratorStatusChangedHandler(internalBoolProperty);
                parentItemsControl.ItemContainerGenerator.StatusChanged -= handler;

                // Looked up here rather than captured earlier, because the control's ItemsSource
                // may have changed since the handler was registered.
                ICollectionView parentCollectionView = GetCollectionView(parentItemsControl);

                ComboBox parentComboboxBox = parentItemsControl as ComboBox;
                if (parentComboboxBox != null)
                {
                    if (parentCollectionView != null)
                    {
                        // The CollectionChanged handler on the view subscribes the status handler
                        // again, but only after the dispatcher reaches ContextIdle and only while
                        // the switch is still on. The refresh started by executeChange below
                        // therefore does not immediately re-enter this method, while a later
                        // repopulation of the dropdown still reapplies the change.
                        NotifyCollectionChangedEventHandler collectionViewCollectionChangedHandler = attachedProperties.GetCollectionViewCollectionChangedHandler(internalBoolProperty);
                        if (collectionViewCollectionChangedHandler == null)
                        {
                            collectionViewCollectionChangedHandler = (o, e) => {
                                if (parentComboboxBox != null)
                                {
                                #pragma warning disable 4014
                                    // Wait with low priority before re-registering the status changed handler.
                                    parentComboboxBox.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                                        parentComboboxBox.ItemContainerGenerator.StatusChanged -= handler;
                                        if (attachedProperties.GetValue(internalBoolProperty))
                                        {
                                            parentComboboxBox.ItemContainerGenerator.StatusChanged += handler;
                                        }
                                    }));
                                #pragma warning restore 4014
                                }
                            };
                            attachedProperties.SetCollectionViewCollectionChangedHandler(internalBoolProperty, collectionViewCollectionChangedHandler);
                        }
                        // The same remove-then-add pattern keeps at most one subscription of the
                        // cached delegate, and none once the switch is off.
                        parentCollectionView.CollectionChanged -= collectionViewCollectionChangedHandler;

                        if (attachedProperties.GetValue(internalBoolProperty))
                        {
                            parentCollectionView.CollectionChanged += collectionViewCollectionChangedHandler;
                        }
                    }

                    // Execute the change for the combobox later with low priority.
                #pragma warning disable 4014
                    parentComboboxBox.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => { executeChange(parentComboboxBox); }));
                #pragma warning restore 4014
                }
                else
                {
                    // For a control that is not a ComboBox the change is applied immediately.
                    executeChange(parentItemsControl);
                }
            }
        }

        /// <summary>
        /// Prefers the default view of ItemsSource. GetDefaultView returns null for a null source,
        /// and then the view over the Items collection is used, so controls filled directly in XAML
        /// or code also get a view.
        /// </summary>
        private static ICollectionView GetCollectionView(ItemsControl parentItemsControl)
        {
            if (parentItemsControl == null)
            {
                return null;
            }

            ICollectionView collectionView = CollectionViewSource.GetDefaultView(parentItemsControl.ItemsSource);
            if (collectionView == null)
            {
                collectionView = CollectionViewSource.GetDefaultView(parentItemsControl.Items);
            }

            return collectionView;
        }

        #endregion "AttachedPropertiesWrapper property"

        #region "ShowFavoritesFirst property"

        /// <summary>
        /// If enabled, show favorites first, when set to true. Except when ShowFavoriteOnly is enabled.
        /// When enabled, updates are performed when items are favorited/unfavorited:
        /// 1) Update saved Xml file upon leaving the view (e.g. on unload of a UserControl).
        /// 2) Live sorting collections
        /// </summary>
        public static readonly DependencyProperty ShowFavoritesFirstProperty =
            DependencyProperty.RegisterAttached("ShowFavoritesFirst", typeof(bool), typeof(FavoritesHelper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                PropertyChangedCallback = (obj, changeEvent) =>
                {
                    // Enabling favorites-first turns favorites-only off, and
                    // ShowFavoritesOnly_Changed does the reverse. Setting the other switch to
                    // false raises its callback only if it was true, and that callback then sets
                    // nothing back, so the two switches never loop.
                    if (!(obj is ItemsControl parentItemsControl))
                    {
                        return;
                    }

                    if (!(changeEvent.NewValue is bool newValue))
                    {
                        return;
                    }

                    if (newValue)
                    {
                        SetShowFavoritesOnly(parentItemsControl, false);
                    }

                    // Saving and the second apply run at ContextIdle, after pending layout and
                    // binding work, through the shared handler with RefreshSorting as the change.
                    parentItemsControl.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => {
                        InternalBoolProperty_HandleChanged(parentItemsControl, FavoritesAttachedPropertiesWrapper.InternalBoolProperty.ShowFavoritesFirst, SetXmlGroupShowFavoritesFirst, RefreshSorting);
                    }));

                    // Applied at once as well, so the view reorders without waiting for the idle
                    // pass; RefreshSorting skips this call if containers are being generated.
                    RefreshSorting(parentItemsControl);
                }
            });

        public static bool GetShowFavoritesFirst(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowFavoritesFirstProperty);
        }

        public static void SetShowFavoritesFirst(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowFavoritesFirstProperty, value);
        }

        /// <summary>
        /// Uses the switch's current value from the control.
        /// </summary>
        private static void RefreshSorting(ItemsControl parentItemsControl)
        {
            RefreshSorting(parentItemsControl, GetShowFavoritesFirst(parentItemsControl));
        }

        /// <summary>
        /// Uses one of two strategies, depending on the view. A ListCollectionView gets a
        /// ShowFavoritesFirstComparer as CustomSort, wrapping any existing CustomSort so favorites
        /// lead and ties keep the original order; turning the switch off restores the wrapped
        /// comparer. Other views are grouped by the favorite flag when they can group, and
        /// otherwise get the IsFavorite sort description. Every change happens inside DeferRefresh,
        /// so the view refreshes once when the using block ends.
        /// </summary>
        private static void RefreshSorting(ItemsControl parentItemsControl, bool favoritesFirst)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            GeneratorStatus generatorStatus = parentItemsControl.ItemContainerGenerator.Status;
            if (generatorStatus == GeneratorStatus.GeneratingContainers)
            {
                return;
            }

            ICollectionView collectionView = GetCollectionView(parentItemsControl);

            if (collectionView is ListCollectionView listCollectionView)
            {
                using (listCollectionView.DeferRefresh())
                {
                    if (favoritesFirst)
                    {
                        // Wraps only when the comparer is not already wrapped, so repeated calls
                        // do not nest comparers. The comparer in place at that moment is kept as
                        // the fallback for ties.
                        if (!(listCollectionView.CustomSort is ShowFavoritesFirstComparer))
                        {
                            IComparer originalComparer = listCollectionView.CustomSort is ShowFavoritesFirstComparer showFavoritesFirstComparer ? showFavoritesFirstComparer.OriginalComparer : listCollectionView.CustomSort;
                            listCollectionView.CustomSort = new ShowFavoritesFirstComparer(GetFavoriteGroupName(parentItemsControl), GetItemIdentifierPropertyName(parentItemsControl), originalComparer);
                        }
                    }
                    else
                    {
                        // Unwraps by restoring the comparer that was in place before wrapping,
                        // which may be null.
                        if (listCollectionView.CustomSort is ShowFavoritesFirstComparer showFavoritesFirstComparer)
                        {
                            listCollectionView.CustomSort = (showFavoritesFirstComparer != null ? showFavoritesFirstComparer.OriginalComparer : null);
                        }
                    }
                }
            }
            else
            {
                using (collectionView.DeferRefresh())
                {
                    // The wrapper is needed here because the group description must be the same
                    // instance on every call.
                    FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);
                    if (collectionView.CanGroup)
                    {
                        // Created once per control and cached on the wrapper, so Remove below
                        // finds the exact instance that was added; removing before adding keeps
                        // exactly one copy in GroupDescriptions.
                        PropertyGroupDescription propertyGroupDescription = attachedPropertiesWrapper.ShowFavoritesFirstGroupDescription;

                        if (propertyGroupDescription == null)
                        {
                            // GroupNameFromItem is overridden to group by the favorite flag,
                            // giving the groups true and false.
                            propertyGroupDescription = new ShowFavoritesFirstGroupDescription("ShowFavoritesFirstGroup", GetFavoriteGroupName(parentItemsControl), GetItemIdentifierPropertyName(parentItemsControl));
                            attachedPropertiesWrapper.ShowFavoritesFirstGroupDescription = propertyGroupDescription;
                        }

                        collectionView.GroupDescriptions.Remove(propertyGroupDescription);

                        if (favoritesFirst)
                        {
                            collectionView.GroupDescriptions.Add(propertyGroupDescription);
                        }
                    }
                    else
                    {
                        CollectionViewSource collectionViewSource = collectionView as CollectionViewSource;
                        // Removed first, so repeated calls keep at most one copy; SortDescription
                        // compares by property name and direction, so Remove matches the shared
                        // static value.
                        collectionView.SortDescriptions.Remove(ShowFavoritesFirstSortDescription);
                        collectionViewSource?.LiveSortingProperties.Remove("IsFavorite");

                        if (favoritesFirst)
                        {
                            // A descending sort on a boolean puts true before false, so items
                            // whose own IsFavorite property is true come first. This only sorts if
                            // the items expose an IsFavorite property.
                            collectionView.SortDescriptions.Add(ShowFavoritesFirstSortDescription);

                            if (collectionViewSource != null)
                            {
                                collectionViewSource.IsLiveSortingRequested = true;
                                collectionViewSource.LiveSortingProperties.Add("IsFavorite");
                            }
                        }
                    }
                }
            }
        }

        #endregion "ShowFavoritesFirst property"

        #region "ShowFavoritesOnly property"

        /// <summary>
        /// If enabled, show only favorites when set to true.
        /// When enabled, updates are performed when items are favorited/unfavorited:
        /// 1) Update saved Xml file upon leaving the view (e.g. on unload of a UserControl).
        /// 2) Filter the CollectionView
        /// </summary>
        public static readonly DependencyProperty ShowFavoritesOnlyProperty =
            DependencyProperty.RegisterAttached("ShowFavoritesOnly", typeof(bool), typeof(FavoritesHelper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                PropertyChangedCallback = ShowFavoritesOnly_Changed
            });

        public static bool GetShowFavoritesOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowFavoritesOnlyProperty);
        }

        public static void SetShowFavoritesOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowFavoritesOnlyProperty, value);
        }

        /// <summary>
        /// Turning favorites-only on switches favorites-first off. Unlike favorites-first, saving
        /// and filtering run immediately here rather than at ContextIdle.
        /// </summary>
        private static void ShowFavoritesOnly_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ItemsControl parentItemsControl = d as ItemsControl;
            if (parentItemsControl == null)
            {
                return;
            }

            if (!(e.NewValue is bool newValue))
            {
                return;
            }

            if (newValue)
            {
                SetShowFavoritesFirst(parentItemsControl, false);
            }

            ShowFavoritesOnly_HandleChanged(parentItemsControl);

            // show favorites only needs to be updated when the selection changes, since the selected item is always shown.
            // Filter needs to be reassigned, therefore we reassign on selection changed and on favorite changes.

            if (parentItemsControl is Selector selector)
            {
                // A delegate made from the same static method compares equal each time, so -=
                // removes the earlier subscription without caching it, and switching on repeatedly
                // leaves a single subscription.
                selector.SelectionChanged -= ShowFavoritesOnly_SelectionChanged;
                if (newValue)
                {
                    selector.SelectionChanged += ShowFavoritesOnly_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Sets up the filter again whenever the selection changes, because the selected item is
        /// kept visible by the filter.
        /// </summary>
        private static void ShowFavoritesOnly_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ItemsControl parentItemsControl = sender as ItemsControl;
            if (parentItemsControl == null)
            {
                return;
            }

            ShowFavoritesOnly_HandleChanged(parentItemsControl);
        }

        private static void ShowFavoritesOnly_HandleChanged(ItemsControl parentItemsControl)
        {
            InternalBoolProperty_HandleChanged(parentItemsControl, FavoritesAttachedPropertiesWrapper.InternalBoolProperty.ShowFavoritesOnly, SetXmlGroupShowFavoritesOnly, SetupFilter);
        }

        /// <summary>
        /// Adds or removes the favorites-only predicate on the control's view according to the
        /// current switch value; a null control or view does nothing. The predicate is combined
        /// into any existing Filter delegate with Delegate.Combine rather than replacing it.
        /// </summary>
        private static void SetupFilter(ItemsControl parentItemsControl)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            ICollectionView collectionView = GetCollectionView(parentItemsControl);

            if (collectionView == null)
            {
                return;
            }

            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);

            // The predicate closes over this control and is cached on the wrapper, so the same
            // delegate instance can later be removed from Filter.
            var handler = attachedPropertiesWrapper.ParentItemsControlFilterHandler;
            if (handler == null)
            {
                handler = (o) =>
                {
                    return ShowFavoritesOnly_Filter(parentItemsControl, o);
                };
                attachedPropertiesWrapper.ParentItemsControlFilterHandler = handler;
            }

            // Allow multiple calls to this procedure by always cleaning up the old filter (otherwise this filter line might be added multiple times)
            collectionView.Filter = (Predicate<object>)Delegate.Remove(collectionView.Filter, handler);
            if (GetShowFavoritesOnly(parentItemsControl))
            {
                collectionView.Filter = (Predicate<object>)Delegate.Combine(collectionView.Filter, handler);
            }
        }

        /// <summary>
        /// Determines whether to show an item of the <paramref name="parentItemsControl"/>.
        /// </summary>
        /// <param name="parentItemsControl"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static bool ShowFavoritesOnly_Filter(ItemsControl parentItemsControl, object obj)
        {
            // An item may be its own container (for example a ListBoxItem declared directly);
            // otherwise the generated container is looked up, which is null for items that have no
            // container yet.
            ContentControl itemObjectContainer = obj as ContentControl;
            if (itemObjectContainer == null)
            {
                itemObjectContainer = parentItemsControl.ItemContainerGenerator.ContainerFromItem(obj) as ContentControl;
            }

            bool? isFavorite = null;
            if (itemObjectContainer != null)
            {
                // IsFavorite stays null on a container until AddAdornerToItem sets it, and in that
                // case the stored flag is used below.
                isFavorite = ContentControlExtension.GetIsFavorite(itemObjectContainer);
            }
            // The container's identifier when there is one, otherwise the raw item's ToString.
            string itemObjectIdentifier = GetItemIdentifier(itemObjectContainer ?? obj); // uses GetItemIdentifierPropertyName internally

            // If item is not yet overwritten by it's container (or does not have one) get the value from this collection
            if (isFavorite == null)
            {
                // Without a container, the identifier is computed from the item with the control's
                // ItemIdentifierPropertyName, falling back to the ToString-based one when the
                // property value is null.
                isFavorite = GetItemIsFavorite(GetFavoriteGroupName(parentItemsControl), itemObjectContainer != null ? itemObjectIdentifier : GetItemIdentifier(obj, GetItemIdentifierPropertyName(parentItemsControl)) ?? itemObjectIdentifier);
            }

            // always show selected item - ignoring the setting (regardless of whether custom containers are used or not)
            object selectedItem = (parentItemsControl as Selector)?.SelectedItem;

            // An item is hidden only if it is not a favorite, its identifier differs from that of
            // the Selector's SelectedItem, and its container, when it is a ListBoxItem,
            // ComboBoxItem or TabItem, is not marked selected. Example: a selected non-favorite
            // row stays visible.
            if (!isFavorite.GetValueOrDefault() && (selectedItem == null || GetItemIdentifier(selectedItem) != itemObjectIdentifier) && (itemObjectContainer as ListBoxItem)?.IsSelected != true && (itemObjectContainer as ComboBoxItem)?.IsSelected != true && (itemObjectContainer as TabItem)?.IsSelected != true)
            {
                return false;
            }

            return true;
        }

        #endregion "ShowFavoritesOnly property"

        #region "ItemIdentifierPropertyName property"

        /// <summary>
        /// Name of a public property on each item whose value, as a string, identifies the item in
        /// the favorites file; when it is null or empty, or the property is missing, the item's
        /// ToString is used. SharedProperties.Paste also copies it onto each container.
        /// </summary>
        public static readonly DependencyProperty ItemIdentifierPropertyNameProperty =
            DependencyProperty.RegisterAttached("ItemIdentifierPropertyName", typeof(string), typeof(FavoritesHelper), new PropertyMetadata(null));

        public static string GetItemIdentifierPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(ItemIdentifierPropertyNameProperty);
        }

        public static void SetItemIdentifierPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(ItemIdentifierPropertyNameProperty, value);
        }

        /// <summary>
        /// Groups items by their favorite flag, using the favorites group and identifier property
        /// captured when it was created.
        /// </summary>
        private class ShowFavoritesFirstGroupDescription : PropertyGroupDescription
        {
            private string FavoritesGroupName { get; set; }

            private string ItemIdentifierProperty { get; set; }

            public ShowFavoritesFirstGroupDescription(string groupName, string favoritesGroupName, string itemIdentifierProperty) : base(groupName)
            {
                FavoritesGroupName = favoritesGroupName;
                ItemIdentifierProperty = itemIdentifierProperty;
            }

            /// <summary>
            /// Returns a boxed bool, so items fall into a true group or a false group.
            /// </summary>
            public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
            {
                return GetItemIsFavorite(FavoritesGroupName, GetItemIdentifier(item, ItemIdentifierProperty));
            }
        }

        /// <summary>
        /// Orders favorites before non-favorites and defers to the wrapped comparer within each
        /// class. Example: with x a favorite and y not, Compare returns -1, and the reverse gives
        /// 1; with both favorites and no original comparer it returns 0. After the first lookup per
        /// identifier, both flags come from the in-memory dictionary.
        /// </summary>
        private class ShowFavoritesFirstComparer : IComparer
        {
            /// <summary>
            /// The CustomSort that was in place when wrapping; RefreshSorting restores it when
            /// favorites-first is turned off.
            /// </summary>
            public IComparer OriginalComparer { get; private set; }

            private string FavoritesGroupName { get; set; }

            private string ItemIdentifierProperty { get; set; }

            public ShowFavoritesFirstComparer(string groupName, string itemIdentifierProperty, IComparer originalComparer)
            {
                FavoritesGroupName = groupName;
                ItemIdentifierProperty = itemIdentifierProperty;
                OriginalComparer = originalComparer;
            }

            public int Compare(object x, object y)
            {
                bool isXFavorite = GetItemIsFavorite(FavoritesGroupName, GetItemIdentifier(x, ItemIdentifierProperty));
                bool isYFavorite = GetItemIsFavorite(FavoritesGroupName, GetItemIdentifier(y, ItemIdentifierProperty));

                if (isXFavorite == isYFavorite)
                {
                    if (OriginalComparer != null)
                    {
                        return OriginalComparer.Compare(x, y);
                    }

                    return 0;
                }

                if (!isXFavorite)
                {
                    return 1;
                }

                return -1;
            }
        }

        /// <summary>
        /// Identifies the ItemsObject using the ItemIdentifierPropertyName. If no value was set for the property, the object value will be identified using .ToString().
        /// </summary>
        /// <param name="item">If its a ContentControl, uses ItemIdentifierPropertyName</param>
        /// <returns>The ItemIdentifierPropertyName value for ContentControl items or a object's .ToString() value.</returns>
        internal static string GetItemIdentifier(object item)
        {
            // An item that is not a container is identified by ToString; a container is identified
            // through its Content.
            ContentControl itemAsContentControl = item as ContentControl;

            if (itemAsContentControl == null)
            {
                if (item == null)
                {
                    return null;
                }
                else
                {
                    return item.ToString();
                }
            }

            // An empty container has no identity, so null is returned, and the IsFavorite callback
            // then ignores it.
            if (itemAsContentControl.Content == null)
            {
                return null;
            }

            string itemIdentifier = "";
            // The property name is looked up on the container first, where Paste copies it, and
            // then on the parent ItemsControl.
            string itemIdentifierProperty = GetItemIdentifierPropertyName(itemAsContentControl);

            if (string.IsNullOrEmpty(itemIdentifierProperty))
            {
                ItemsControl parentItemsControl = ItemsControl.ItemsControlFromItemContainer(itemAsContentControl);
                if (parentItemsControl != null)
                {
                    itemIdentifierProperty = GetItemIdentifierPropertyName(parentItemsControl);
                }
            }

            if (!string.IsNullOrEmpty(itemIdentifierProperty))
            {
                // Reflection on the content's runtime type. A missing property, or a null or empty
                // value, falls through to ToString; e.g. content whose Id is null is identified by
                // its type name unless ToString is overridden.
                var itemValueProperty = itemAsContentControl.Content.GetType().GetProperty(itemIdentifierProperty);
                if (itemValueProperty != null)
                {
                    itemIdentifier = itemValueProperty.GetValue(itemAsContentControl.Content)?.ToString();
                }
            }

            if (string.IsNullOrEmpty(itemIdentifier))
            {
                itemIdentifier = itemAsContentControl.Content.ToString();
            }

            return itemIdentifier;
        }

        /// <summary>
        /// Identifies the ItemsObject using the given property. If no value was set for the property, the object value will be identified using .ToString().
        /// </summary>
        /// <param name="item">If it's a ContentControl, its content is used</param>
        /// <param name="propertyName"></param>
        /// <returns>The property value or a object's ToString() value.</returns>
        internal static string GetItemIdentifier(object item, string propertyName)
        {
            // Unlike the one-argument overload, a null property value gives null here rather than
            // falling back, and the property name comes from the caller instead of the attached
            // properties.
            if (item == null)
            {
                return null;
            }

            // A container with content is unwrapped to that content; an empty container is
            // identified as itself.
            if (item is ContentControl itemAsContentControl && itemAsContentControl.Content != null)
            {
                item = itemAsContentControl.Content;
            }

            if (!string.IsNullOrEmpty(propertyName))
            {
                var itemValueProperty = item.GetType().GetProperty(propertyName);
                if (itemValueProperty != null)
                {
                    return itemValueProperty.GetValue(item)?.ToString();
                }
            }

            return item.ToString();
        }

        #endregion "ItemIdentifierPropertyName property"

        #region "ItemContainerIsVisibleChangedHandler property"

        /// <summary>
        /// Per-container slot for the IsVisibleChanged handler built in AddAdornerToItem, stored so
        /// that RemoveAdornerFromItem can detach the same delegate.
        /// </summary>
        private static readonly DependencyProperty ItemContainerIsVisibleChangedHandlerProperty =
            DependencyProperty.RegisterAttached("ItemContainerIsVisibleChangedHandler", typeof(DependencyPropertyChangedEventHandler), typeof(FavoritesHelper), new PropertyMetadata(null));

        private static DependencyPropertyChangedEventHandler GetItemContainerIsVisibleChangedHandler(DependencyObject obj)
        {
            return (DependencyPropertyChangedEventHandler)obj.GetValue(ItemContainerIsVisibleChangedHandlerProperty);
        }

        private static void SetItemContainerIsVisibleChangedHandler(DependencyObject obj, DependencyPropertyChangedEventHandler value)
        {
            obj.SetValue(ItemContainerIsVisibleChangedHandlerProperty, value);
        }

        #endregion "ItemContainerIsVisibleChangedHandler property"

        #region "FavoriteGroupName property"

        /// <summary>
        /// Sets the current XML file that is loaded/saved automatically, based on the group name.
        /// </summary>
        public static readonly DependencyProperty FavoriteGroupNameProperty =
          DependencyProperty.RegisterAttached("FavoriteGroupName", typeof(string), typeof(FavoritesHelper), new PropertyMetadata(null)
          {
              PropertyChangedCallback = (obj, changeEvent) =>
              {
                  // Entry point of the whole feature. A non-empty name hooks Unloaded for saving
                  // and, if the control is already loaded, the window's Closed handler; clearing
                  // the name detaches Closed. Setup waits for Loaded when the control is not
                  // loaded yet; otherwise the switches are restored from the file and the buttons
                  // are added, or for ComboBoxes deferred until their containers are generated.
                  ItemsControl parentItemsControl = obj as ItemsControl;
                  if (parentItemsControl == null)
                  {
                      return;
                  }

                  // Unsubscribing first means that changing the name repeatedly leaves a single
                  // Unloaded handler.
                  parentItemsControl.Unloaded -= FavoriteGroupName_Unloaded;
                  string newValue = changeEvent.NewValue as string;
                  if (!string.IsNullOrEmpty(newValue))
                  {
                      parentItemsControl.Unloaded += FavoriteGroupName_Unloaded;
                      if (parentItemsControl.IsLoaded) // Attach in case this property is changed after Load event
                      {
                          // Loaded has already fired, so FavoriteGroupName_Loaded will not run for
                          // this control and the Closed handler is attached here.
                          SetupWindowClosedHandler(parentItemsControl);
                      }
                  }
                  else
                  {
                      FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);
                      // GetWindow returns null for a control that is not inside a Window, so
                      // nothing is detached then.
                      Window parentWindow = Window.GetWindow(parentItemsControl);
                      if (parentWindow != null)
                      {
                          if (attachedPropertiesWrapper.ParentWindowClosedHandler != null)
                          {
                              parentWindow.Closed -= attachedPropertiesWrapper.ParentWindowClosedHandler;
                          }
                      }
                  }

                  // Initialize once the control is loaded.
                  parentItemsControl.Loaded -= FavoriteGroupName_Loaded;
                  // The control is not loaded yet: FavoriteGroupName_Loaded does the remaining
                  // setup and then unsubscribes itself.
                  if (!parentItemsControl.IsLoaded && !string.IsNullOrEmpty(newValue))
                  {
                      parentItemsControl.Loaded += FavoriteGroupName_Loaded;
                      return;
                  }

                  // Load settings from XML and set properties
                  if (newValue != null)
                  {
                      // Restoring the switches raises their callbacks when the values change, and
                      // those callbacks save the values back and apply sorting or filtering.
                      SetShowFavoritesOnly(parentItemsControl, GetXmlGroupShowFavoritesOnly(newValue));
                      SetShowFavoritesFirst(parentItemsControl, GetXmlGroupShowFavoritesFirst(newValue));
                  }

                  // If ItemsControl is a ComboBox, its items might not be generated yet at this point.
                  ComboBox parentComboBox = parentItemsControl as ComboBox;
                  // A ComboBox's dropdown containers may not exist yet, so the status handler adds
                  // the buttons once they are generated.
                  if (parentComboBox != null)
                  {
                      SetupComboBoxContainerGeneratorStatusChangedHandler(parentComboBox);
                      return;
                  }

                  // With an empty group name this removes the buttons instead of adding them.
                  AddOrRemoveAdornerToItems(parentItemsControl);
              }
          });

        public static string GetFavoriteGroupName(DependencyObject obj)
        {
            return (string)obj.GetValue(FavoriteGroupNameProperty);
        }

        public static void SetFavoriteGroupName(DependencyObject obj, string value)
        {
            obj.SetValue(FavoriteGroupNameProperty, value);
        }

        /// <summary>
        /// Detaches the window Closed handler first, so the group is not saved a second time when
        /// the window closes later, and then saves.
        /// </summary>
        private static void FavoriteGroupName_Unloaded(object sender, RoutedEventArgs e)
        {
            ItemsControl parentItemsControl = sender as ItemsControl;

            if (parentItemsControl == null)
            {
                return;
            }

            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);
            Window parentWindow = Window.GetWindow(parentItemsControl);

            if (parentWindow != null && attachedPropertiesWrapper.ParentWindowClosedHandler != null)
            {
                parentWindow.Closed -= attachedPropertiesWrapper.ParentWindowClosedHandler;
            }

            SaveXmlFavorites(parentItemsControl);
        }

        /// <summary>
        /// Saves the whole cached group object, including changes made through other controls that
        /// share the same group name.
        /// </summary>
        private static void SaveXmlFavorites(ItemsControl parentItemsControl)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            string groupName = GetFavoriteGroupName(parentItemsControl);
            if (groupName == null || string.IsNullOrEmpty(groupName))
            {
                return;
            }

            FavoritesFileManager.Save(groupName);
        }

        /// <summary>
        /// Runs once: it unsubscribes itself and then performs the same restore-and-decorate steps
        /// that the property callback performs for a control that is already loaded.
        /// </summary>
        private static void FavoriteGroupName_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is ItemsControl parentItemsControl))
            {
                return;
            }

            parentItemsControl.Loaded -= FavoriteGroupName_Loaded;

            // Setup this late so we can raise notifications
            SetupWindowClosedHandler(parentItemsControl);

            string groupName = GetFavoriteGroupName(parentItemsControl);

            // Both switches come from the group file, so a control shows the state that was saved
            // when the last control using the same group was unloaded or its window closed.
            SetShowFavoritesOnly(parentItemsControl, GetXmlGroupShowFavoritesOnly(groupName));
            SetShowFavoritesFirst(parentItemsControl, GetXmlGroupShowFavoritesFirst(groupName));

            ComboBox parentComboBox = parentItemsControl as ComboBox;
            if (parentComboBox != null)
            {
                SetupComboBoxContainerGeneratorStatusChangedHandler(parentComboBox);
                return;
            }

            AddOrRemoveAdornerToItems(parentItemsControl);
        }

        /// <summary>
        /// Saves the group when the window hosting the control closes. The handler closes over this
        /// control, is created once and cached on the wrapper, and a control outside any Window
        /// gets no handler.
        /// </summary>
        private static void SetupWindowClosedHandler(ItemsControl parentItemsControl)
        {
            Window parentWindow = Window.GetWindow(parentItemsControl);
            if (parentWindow != null)
            {
                FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);
                if (attachedPropertiesWrapper.ParentWindowClosedHandler == null)
                {
                    attachedPropertiesWrapper.ParentWindowClosedHandler = (o, e) => {
                        SaveXmlFavorites(parentItemsControl);
                    };
                }

                parentWindow.Closed -= attachedPropertiesWrapper.ParentWindowClosedHandler; // Unregister in case this property is changed after Loaded event
                parentWindow.Closed += attachedPropertiesWrapper.ParentWindowClosedHandler;
            }
        }

        /// <summary>
        /// Adds the buttons each time the ComboBox's generator reports ContainersGenerated. The
        /// handler stays attached, so every regeneration is decorated, and AddAdornerToItem skips
        /// containers that already carry the button.
        /// </summary>
        private static void SetupComboBoxContainerGeneratorStatusChangedHandler(ComboBox parentComboBox)
        {
            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentComboBox);
            if (attachedPropertiesWrapper.ComboBoxContainerGeneratorStatusChangedHandler == null)
            {
                attachedPropertiesWrapper.ComboBoxContainerGeneratorStatusChangedHandler = (o, arg) => {
                    FavoriteGroupName_ComboBoxContainerGenerator_StatusChanged(parentComboBox, o, arg);
                };
            }

            parentComboBox.ItemContainerGenerator.StatusChanged -= attachedPropertiesWrapper.ComboBoxContainerGeneratorStatusChangedHandler;
            parentComboBox.ItemContainerGenerator.StatusChanged += attachedPropertiesWrapper.ComboBoxContainerGeneratorStatusChangedHandler;
        }

        private static void FavoriteGroupName_ComboBoxContainerGenerator_StatusChanged(ComboBox parentComboBox, object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                AddOrRemoveAdornerToItems(parentComboBox);
            }
        }

        /// <summary>
        /// With a group name, it subscribes to the view's CollectionChanged so later additions and
        /// resets get buttons, then decorates every item whose container exists. Without one, it
        /// removes the buttons and their visibility handlers. Items that have no container are
        /// skipped.
        /// </summary>
        private static void AddOrRemoveAdornerToItems(ItemsControl parentItemsControl)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            ItemContainerGenerator generator = parentItemsControl.ItemContainerGenerator;

            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);

            if (attachedPropertiesWrapper.ItemCollectionChangedHandler == null)
            {
                attachedPropertiesWrapper.ItemCollectionChangedHandler = (o, e) => {
                    FavoriteGroupName_CollectionChanged(parentItemsControl, o, e);
                };
            }

            // Runs pending layout first so that containers for the current items exist before
            // ContainerFromItem is asked for them.
            parentItemsControl.UpdateLayout();

            ICollectionView collectionView = GetCollectionView(parentItemsControl);

            // Always unsubscribed, so a control whose group name was cleared stops reacting and a
            // repeated run does not subscribe twice.
            collectionView.CollectionChanged -= attachedPropertiesWrapper.ItemCollectionChangedHandler;

            string groupName = GetFavoriteGroupName(parentItemsControl);

            if (!string.IsNullOrEmpty(groupName))
            {
                collectionView.CollectionChanged += attachedPropertiesWrapper.ItemCollectionChangedHandler;

                // The control's attached settings are read once and reused for every item.
                SharedProperties sharedProperties = new SharedProperties(parentItemsControl);

                foreach (object itemObject in parentItemsControl.Items)
                {
                    ContentControl itemContainer = generator.ContainerFromItem(itemObject) as ContentControl;
                    if (itemContainer != null)
                    {
                        AddAdornerToItem(parentItemsControl, itemContainer, sharedProperties);
                    }
                }
            }
            else
            {
                // Remove adorners in case this property has been changed
                foreach (object itemObject in parentItemsControl.Items)
                {
                    ContentControl itemContainer = generator.ContainerFromItem(itemObject) as ContentControl;
                    if (itemContainer != null)
                    {
                        RemoveAdornerFromItem(itemContainer);
                    }
                }
            }
        }

        /// <summary>
        /// Only Add and Reset are handled: added items get buttons, and on Reset every current item
        /// is revisited; Remove, Replace and Move are ignored.
        /// </summary>
        private static void FavoriteGroupName_CollectionChanged(ItemsControl parentItemsControl, object sender, NotifyCollectionChangedEventArgs e)
        {
            if (parentItemsControl == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                AddAdornerToAllItems(parentItemsControl, e.NewItems);
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                AddAdornerToAllItems(parentItemsControl, parentItemsControl.Items);
            }
        }

        /// <summary>
        /// The same loop as in AddOrRemoveAdornerToItems but over a given list, such as the
        /// NewItems of an Add event; layout is updated first so that containers for the new items
        /// can exist.
        /// </summary>
        private static void AddAdornerToAllItems(ItemsControl parentItemsControl, IList items)
        {
            ItemContainerGenerator generator = parentItemsControl.ItemContainerGenerator;
            parentItemsControl.UpdateLayout();

            SharedProperties sharedProperties = new SharedProperties(parentItemsControl);

            for (int i = 0; i < items.Count; i++)
            {
                object obj = items[i];
                ContentControl itemContainer = generator.ContainerFromItem(obj) as ContentControl;
                if (itemContainer != null)
                {
                    AddAdornerToItem(parentItemsControl, itemContainer, sharedProperties);
                }
            }
        }

        /// <summary>
        /// Snapshot of the control's attached settings. Paste copies them onto a container because
        /// the container-level code, the IsFavorite callback and GetItemIdentifier, reads the group
        /// name and identifier property from the container itself, not from its parent.
        /// </summary>
        private struct SharedProperties
        {
            public Thickness ButtonMargin { get; private set; }

            public HorizontalAlignment ButtonHorizontalAlignment { get; private set; }

            public VerticalAlignment ButtonVerticalAlignment { get; private set; }

            public string FavoriteGroupName { get; private set; }

            public string ItemIdentifierPropertyName { get; private set; }

            public SharedProperties(ItemsControl parentItemsControl)
            {
                ButtonMargin = GetButtonMargin(parentItemsControl);
                ButtonHorizontalAlignment = GetButtonHorizontalAlignment(parentItemsControl);
                ButtonVerticalAlignment = GetButtonVerticalAlignment(parentItemsControl);
                FavoriteGroupName = GetFavoriteGroupName(parentItemsControl);
                ItemIdentifierPropertyName = GetItemIdentifierPropertyName(parentItemsControl);
            }

            public void Paste(ContentControl itemContainer)
            {
                SetButtonMargin(itemContainer, ButtonMargin);
                SetButtonHorizontalAlignment(itemContainer, ButtonHorizontalAlignment);
                SetButtonVerticalAlignment(itemContainer, ButtonVerticalAlignment);
                SetFavoriteGroupName(itemContainer, FavoriteGroupName);
                SetItemIdentifierPropertyName(itemContainer, ItemIdentifierPropertyName);
            }
        }

        /// <summary>
        /// Builds one favorite button per container: it copies the shared settings onto it, creates
        /// the adorner with a styled ToggleButton, binds its opacity to hover or checked state,
        /// initializes the container's IsFavorite from the stored flag, binds the button two-way to
        /// it, and installs an IsVisibleChanged handler. Without a running Application nothing is
        /// added.
        /// </summary>
        private static void AddAdornerToItem(ItemsControl parentItemsControl, ContentControl itemContainer, SharedProperties sharedProperties)
        {
            // only add favorite-icon to item once on add
            if (Application.Current == null || itemContainer == null || AdornerExtensions.ContainsAdorner<FavoriteButtonAdorner>(AdornerLayer.GetAdornerLayer(itemContainer), itemContainer))
            {
                return;
            }

            // Clears any leftover button and the old IsVisibleChanged subscription before a new
            // adorner is built.
            RemoveAdornerFromItem(itemContainer);
            sharedProperties.Paste(itemContainer);

            // Create the actual drawn core adorner
            FavoriteButtonAdorner adorner = new FavoriteButtonAdorner(itemContainer);

            ToggleButton favoriteButton = new ToggleButton();
            // Looked up by key in the application resources; a missing resource gives a null
            // Style, so the ToggleButton keeps its default look.
            favoriteButton.Style = Application.Current.TryFindResource("MaterialDesignFavoriteToggleButton") as Style;
            favoriteButton.ToolTip = ConfigBase.Translation["FavoritesHelper.ToggleButton.ToolTip"];

            adorner.Child = favoriteButton;

            adorner.Margin = sharedProperties.ButtonMargin;
            adorner.HorizontalAlignment = sharedProperties.ButtonHorizontalAlignment;
            adorner.VerticalAlignment = sharedProperties.ButtonVerticalAlignment;

            // show the button when the mouse moves over either the item or the FavoriteButton or the ToggleButton is checked
            MultiBinding isVisibleBinding = new MultiBinding()
            {
                Converter = new BooleanMultiConverter(),

                Bindings =
                {
                    // Bind with the item-container (the adorns parent)
                    new Binding() { Path = new PropertyPath(UIElement.IsMouseOverProperty), Source = itemContainer },
                    new Binding() { Path = new PropertyPath(UIElement.IsMouseOverProperty), RelativeSource = RelativeSource.Self },
                    new Binding() { Path = new PropertyPath(ToggleButton.IsCheckedProperty), Source = favoriteButton, Mode = BindingMode.OneWay }
                }
            };
            // The three inputs are combined by BooleanMultiConverter into the private
            // IsAdornerVisibleProxy property on the adorner; RelativeSource.Self in the second
            // binding refers to the adorner, because it is the binding target.
            adorner.SetBinding(IsAdornerVisibleProxyProperty, isVisibleBinding);

            // Turn the button's visibility property into a converted opacity
            Binding opacityBinding = new Binding() { Path = new PropertyPath(IsAdornerVisibleProxyProperty), Source = adorner, Converter = new BoolToDoubleConverter(), ConverterParameter = "1.0" };
            // Uses opacity rather than Visibility, so the adorner stays in place and can still
            // report its own IsMouseOver, which is one of the inputs above.
            adorner.SetBinding(UIElement.OpacityProperty, opacityBinding);

            FavoritesAttachedPropertiesWrapper attachedPropertiesWrapper = GetOrInitializeAttachedPropertiesWrapper(parentItemsControl);
            // The flag is off while IsFavorite is initialized and bound, so the callback still
            // saves the value but does not refresh the parent's sorting and filtering for every
            // item being decorated; it is switched back on before the adorner is added.
            attachedPropertiesWrapper.RefreshParentFilterAndSortingOnIsFavoriteChanged = false;

            // The initial value comes from memory or the XML set. Setting it from null raises the
            // IsFavorite callback, which writes the same value back into the group's Favorites
            // object.
            ContentControlExtension.SetIsFavorite(itemContainer, GetItemIsFavorite(sharedProperties.FavoriteGroupName, GetItemIdentifier(itemContainer)));

            // Link the favorite button with the value stored on the ContentControl
            Binding favoriteBinding = new Binding() { Path = new PropertyPath(ContentControlExtension.IsFavoriteProperty), Source = itemContainer, Mode = BindingMode.TwoWay };
            // Two-way, so clicking the button changes IsFavorite and through its callback the
            // stored favorites.
            favoriteButton.SetBinding(ToggleButton.IsCheckedProperty, favoriteBinding);

            attachedPropertiesWrapper.RefreshParentFilterAndSortingOnIsFavoriteChanged = true;

            AdornerExtensions.TryAddAdorner<FavoriteButtonAdorner>(itemContainer, adorner);

            var handler = GetItemContainerIsVisibleChangedHandler(itemContainer);
            if (handler == null)
            {
                // Hidden containers lose the button but keep this handler, so showing them again
                // rebuilds it with the same captured settings.
                handler = (o, e) => {
                    if (e.NewValue is bool visible && visible == true)
                    {
                        AddAdornerToItem(parentItemsControl, itemContainer, sharedProperties);
                    }
                    else
                    {
                        RemoveAdornerFromItem(itemContainer, false);
                    }
                };

                SetItemContainerIsVisibleChangedHandler(itemContainer, handler);
            }

            // Removing before adding keeps one subscription of the cached delegate per container.
            itemContainer.IsVisibleChanged -= handler;
            itemContainer.IsVisibleChanged += handler;
        }

        /// <summary>
        /// Removes the favorite adorners and, by default, the IsVisibleChanged subscription; the
        /// cached handler stays in its attached property for reuse.
        /// </summary>
        private static void RemoveAdornerFromItem(ContentControl itemContainer, bool removeIsVisibleChangedHandler = true)
        {
            if (itemContainer == null)
            {
                return;
            }

            if (removeIsVisibleChangedHandler)
            {
                var handler = GetItemContainerIsVisibleChangedHandler(itemContainer);
                if (handler != null)
                {
                    itemContainer.IsVisibleChanged -= handler;
                }
            }

            AdornerExtensions.TryRemoveAdorners<FavoriteButtonAdorner>(itemContainer);
        }

        /// <summary>
        /// A binding target used only to combine hover and checked state before that state is
        /// converted to opacity; false by default.
        /// </summary>
        private static readonly DependencyProperty IsAdornerVisibleProxyProperty =
            DependencyProperty.RegisterAttached("IsAdornerVisibleProxy", typeof(bool), typeof(FavoritesHelper), new PropertyMetadata(false));

        /// <summary>
        /// Provides access to the xml group and item identifier as well as the global dictionary (the cached in-memory xml).
        /// </summary>
        private static class ContentControlExtension
        {
            /// <summary>
            /// Marks and stores an item container as favorite in its favorites group.
            /// </summary>
            public static readonly DependencyProperty IsFavoriteProperty =
                DependencyProperty.Register("IsFavorite", typeof(bool?), typeof(ContentControl), new PropertyMetadata(null)
                {
                    PropertyChangedCallback = (obj, changeEvent) =>
                    {
                        // Nullable, so "not yet initialized" (null) differs from false, and
                        // ShowFavoritesOnly_Filter falls back to the stored flag for null. A
                        // change to a bool records the flag in memory and in the group's Favorites
                        // object, then refreshes the parent's sorting and filter; for ComboBoxes
                        // the refresh waits until the dropdown closes.
                        ContentControl itemContainer = obj as ContentControl;
                        if (itemContainer == null)
                        {
                            return;
                        }

                        string groupName = GetFavoriteGroupName(itemContainer);
                        // Containers get the group name from SharedProperties.Paste, so a
                        // container that never got it is not tracked.
                        if (groupName == null)
                        {
                            return;
                        }

                        string identifier = GetItemIdentifier(itemContainer); // use the value of the "Identifier Property"
                        if (identifier == null)
                        {
                            return;
                        }

                        // Resetting to null leaves the stored favorites unchanged.
                        if (!(changeEvent.NewValue is bool newValue))
                        {
                            return;
                        }

                        SetItemIsFavorite(groupName, identifier, newValue, true);

                        ItemsControl parentItemsControl = ItemsControl.ItemsControlFromItemContainer(itemContainer);
                        // Skipped while AddAdornerToItem is initializing, because the flag on the
                        // wrapper is false during that time.
                        if (parentItemsControl != null && GetOrInitializeAttachedPropertiesWrapper(parentItemsControl).RefreshParentFilterAndSortingOnIsFavoriteChanged)
                        {
                            if (parentItemsControl is ComboBox parentComboBox)
                            {
                                // Remove then add, so there is one DropDownClosed subscription no
                                // matter how many items change while the dropdown is open.
                                parentComboBox.DropDownClosed -= IsFavorite_DropDownClosed;
                                parentComboBox.DropDownClosed += IsFavorite_DropDownClosed;
                            }
                            else
                            {
                                RefreshParentCollectionSorting(itemContainer);
                                // Sets up the favorites-only filter again, so an item that was
                                // just unfavorited disappears if that mode is on.
                                ShowFavoritesOnly_HandleChanged(parentItemsControl);
                            }
                        }
                    }
                });

            public static bool? GetIsFavorite(DependencyObject obj)
            {
                return (bool?)obj.GetValue(IsFavoriteProperty);
            }

            public static void SetIsFavorite(DependencyObject obj, bool? value)
            {
                obj.SetValue(IsFavoriteProperty, value);
            }

            private static void RefreshParentCollectionSorting(ContentControl itemContainer)
            {
                if (itemContainer == null)
                {
                    return;
                }

                ItemsControl parentItemsControl = ItemsControl.ItemsControlFromItemContainer(itemContainer);
                if (parentItemsControl != null)
                {
                    RefreshCollectionSorting(parentItemsControl);
                }
            }

            /// <summary>
            /// Does nothing unless favorites-first is on, and calls Refresh only on views that are
            /// not a ListCollectionView; views sorted through CustomSort are not refreshed here.
            /// </summary>
            private static void RefreshCollectionSorting(ItemsControl parentItemsControl)
            {
                if (parentItemsControl == null)
                {
                    return;
                }

                bool favoritesFirst = GetShowFavoritesFirst(parentItemsControl);
                if (!favoritesFirst)
                {
                    return;
                }

                ICollectionView collectionView = GetCollectionView(parentItemsControl);

                if (collectionView != null && !(collectionView is ListCollectionView))
                {
                    collectionView.Refresh();
                }
            }

            /// <summary>
            /// Applies the sorting and filter refresh that the IsFavorite callback postponed for a
            /// ComboBox. The handler stays subscribed, so later closings refresh again.
            /// </summary>
            private static void IsFavorite_DropDownClosed(object sender, EventArgs e)
            {
                ComboBox parentCombobox = sender as ComboBox;
                if (parentCombobox == null)
                {
                    return;
                }

                if (GetOrInitializeAttachedPropertiesWrapper(parentCombobox).RefreshParentFilterAndSortingOnIsFavoriteChanged)
                {
                    RefreshCollectionSorting(parentCombobox);
                    ShowFavoritesOnly_HandleChanged(parentCombobox);
                }
            }
        }

        /// <summary>
        /// Per-control state stored in the AttachedPropertiesWrapper attached property. It holds
        /// the delegates that must be identical between subscribe and unsubscribe, the cached group
        /// description and the refresh flag, and it maps each switch to its dependency property so
        /// the shared code can read it by enum.
        /// </summary>
        internal class FavoritesAttachedPropertiesWrapper
        {
            public DependencyObject Owner { get; private set; }

            public enum InternalBoolProperty
            {
                ShowFavoritesFirst,
                ShowFavoritesOnly
            }

            /// <summary>
            /// Per switch: its dependency property plus the two ComboBox-only handlers created by
            /// the status-change logic.
            /// </summary>
            private class InternalBoolPropertyWrapper
            {
                public InternalBoolPropertyWrapper(DependencyProperty property)
                {
                    Property = property;
                }

                public DependencyProperty Property { get; set; }

                public EventHandler ContainerGeneratorStatusChangedHandler { get; set; }

                public NotifyCollectionChangedEventHandler CollectionViewCollectionChangedHandler { get; set; }
            }

            /// <summary>
            /// One entry per enum value, so the lookups below find an entry for every defined
            /// value.
            /// </summary>
            private Dictionary<InternalBoolProperty, InternalBoolPropertyWrapper> InternalBoolProperties = new Dictionary<InternalBoolProperty, InternalBoolPropertyWrapper>()
            {
                { InternalBoolProperty.ShowFavoritesFirst, new InternalBoolPropertyWrapper(ShowFavoritesFirstProperty) },
                { InternalBoolProperty.ShowFavoritesOnly, new InternalBoolPropertyWrapper(ShowFavoritesOnlyProperty) }
            };

            public bool GetValue(InternalBoolProperty property)
            {
                // Reads the switch from the owner; an unset property returns its registered
                // default, false.
                return (bool)Owner.GetValue(InternalBoolProperties[property].Property);
            }

            public EventHandler GetContainerGeneratorStatusChangedHandler(InternalBoolProperty property)
            {
                return InternalBoolProperties[property].ContainerGeneratorStatusChangedHandler;
            }

            public void SetContainerGeneratorStatusChangedHandler(InternalBoolProperty property, EventHandler eventHandler)
            {
                var wrapper = InternalBoolProperties[property];
                wrapper.ContainerGeneratorStatusChangedHandler = eventHandler;
                InternalBoolProperties[property] = wrapper;
                // Each setter stores this instance on the owner again through the attached
                // property, so the owner's slot always points at the wrapper holding the latest
                // delegates.
                SetAttachedPropertiesWrapper(Owner, this);
            }

            public NotifyCollectionChangedEventHandler GetCollectionViewCollectionChangedHandler(InternalBoolProperty property)
            {
                return InternalBoolProperties[property].CollectionViewCollectionChangedHandler;
            }

            public void SetCollectionViewCollectionChangedHandler(InternalBoolProperty property, NotifyCollectionChangedEventHandler eventHandler)
            {
                var wrapper = InternalBoolProperties[property];
                wrapper.CollectionViewCollectionChangedHandler = eventHandler;
                InternalBoolProperties[property] = wrapper;
                SetAttachedPropertiesWrapper(Owner, this);
            }

            #region "Properties"

            private PropertyGroupDescription _showFavoritesFirstGroupDescription;

            public PropertyGroupDescription ShowFavoritesFirstGroupDescription
            {
                get
                {
                    return _showFavoritesFirstGroupDescription;
                }
                set
                {
                    _showFavoritesFirstGroupDescription = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            /// <summary>
            /// Created in SetupWindowClosedHandler; detached on Unloaded and when the group name is
            /// cleared.
            /// </summary>
            private EventHandler _parentWindowClosedHandler;

            /// <summary>
            /// Remove upon unload
            /// </summary>
            public EventHandler ParentWindowClosedHandler
            {
                get
                {
                    return _parentWindowClosedHandler;
                }
                set
                {
                    _parentWindowClosedHandler = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            private EventHandler _comboBoxContainerGeneratorStatusChangedHandler;

            /// <summary>
            /// Used to initialize the favorites adorner. Not detached.
            /// </summary>
            public EventHandler ComboBoxContainerGeneratorStatusChangedHandler
            {
                get
                {
                    return _comboBoxContainerGeneratorStatusChangedHandler;
                }
                set
                {
                    _comboBoxContainerGeneratorStatusChangedHandler = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            private NotifyCollectionChangedEventHandler _itemCollectionChangedHandler;

            /// <summary>
            /// Used to initialize the favorites adorner. Not detached.
            /// </summary>
            public NotifyCollectionChangedEventHandler ItemCollectionChangedHandler
            {
                get
                {
                    return _itemCollectionChangedHandler;
                }
                set
                {
                    _itemCollectionChangedHandler = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            private Predicate<object> _parentItemsControlFilterHandler;

            public Predicate<object> ParentItemsControlFilterHandler
            {
                get
                {
                    return _parentItemsControlFilterHandler;
                }
                set
                {
                    _parentItemsControlFilterHandler = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            private bool _refreshParentFilterAndSortingOnIsFavoriteChanged;

            /// <summary>
            /// Starts false for a new wrapper, and AddAdornerToItem sets it true after initializing
            /// a container, so IsFavorite changes do not refresh the parent before any container
            /// has been decorated.
            /// </summary>
            public bool RefreshParentFilterAndSortingOnIsFavoriteChanged
            {
                get
                {
                    return _refreshParentFilterAndSortingOnIsFavoriteChanged;
                }
                set
                {
                    _refreshParentFilterAndSortingOnIsFavoriteChanged = value;
                    SetAttachedPropertiesWrapper(Owner, this);
                }
            }

            #endregion Properties

            /// <summary>
            /// Reads the debug setting each time a wrapper is created, separately from the file
            /// manager's flag, which is read once.
            /// </summary>
            public FavoritesAttachedPropertiesWrapper(DependencyObject owner)
            {
                Owner = owner;

                if (ConfigBase.ApplicationSettings.FavoritesHelperOutputDebugInfo)
                {
                    SetupDebugOutputOnEvents();
                }
            }

            /// <summary>
            /// Traces collection, dropdown and generator events for the owner when debug output is
            /// enabled. The lambdas are attached once per wrapper, which is created once per
            /// control; an owner that is not an ItemsControl gets none.
            /// </summary>
            private void SetupDebugOutputOnEvents()
            {
                ItemsControl itemsControl = Owner as ItemsControl;

                if (itemsControl != null)
                {
                    // Hooks both the view over Items and, when ItemsSource is set, the view over
                    // ItemsSource, so changes arriving through either are logged.
                    ICollectionView parentCollectionView = CollectionViewSource.GetDefaultView(itemsControl.Items);
                    if (parentCollectionView != null)
                    {
                        parentCollectionView.CollectionChanged += (obj, e) => {
                            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
                            Trace.WriteLine("------------------------------------------------------------------------------------------");
                            Trace.WriteLine("ItemsControl.Items ICollectionView.CollectionChanged; " + itemsControl.GetType()?.ToString() + "; NewItems.Count: " + e.NewItems?.Count.ToString());
                            Trace.WriteLine("ItemsControl ItemContainerGenerator.Items.Count: " + generator.Items?.Count.ToString() + "; Status: " + generator.Status.ToString());
                        };
                    }

                    ICollectionView definitelyParentItemsControlsCollectionView = CollectionViewSource.GetDefaultView(itemsControl.ItemsSource);
                    if (definitelyParentItemsControlsCollectionView != null)
                    {
                        definitelyParentItemsControlsCollectionView.CollectionChanged += (obj, e) => {
                            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
                            Trace.WriteLine("------------------------------------------------------------------------------------------");
                            Trace.WriteLine("ItemsControl.ItemsSource ICollectionView.CollectionChanged; " + itemsControl.GetType()?.ToString() + "; NewItems.Count: " + e.NewItems?.Count.ToString());
                            Trace.WriteLine("ItemsControl ItemContainerGenerator.Items.Count: " + generator.Items?.Count.ToString() + "; Status: " + generator.Status.ToString());
                        };
                    }

                    ComboBox parentCombbox = itemsControl as ComboBox;
                    if (parentCombbox != null)
                    {
                        parentCombbox.DropDownOpened += (obj, e) => {
                            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
                            Trace.WriteLine("------------------------------------------------------------------------------------------");
                            Trace.WriteLine("ComboBox.DropDownOpened;" + itemsControl.GetType()?.ToString());
                            Trace.WriteLine("ItemsControl ItemContainerGenerator.Items.Count: " + generator.Items?.Count.ToString() + "; Status: " + generator.Status.ToString());
                        };
                    }

                    // Generator events are logged with its item count and status, which helps
                    // trace when ComboBox containers appear relative to the handlers above.
                    itemsControl.ItemContainerGenerator.ItemsChanged += (obj, e) => {
                        ItemContainerGenerator generator = obj as ItemContainerGenerator;
                        Trace.WriteLine("------------------------------------------------------------------------------------------");
                        Trace.WriteLine("ItemContainerGenerator.ItemsChanged;" + itemsControl.GetType()?.ToString());
                        Trace.WriteLine("ItemsControl ItemContainerGenerator.Items.Count: " + generator?.Items?.Count.ToString() + "; Status: " + generator?.Status);
                    };

                    itemsControl.ItemContainerGenerator.StatusChanged += (obj, e) => {
                        ItemContainerGenerator generator = obj as ItemContainerGenerator;
                        Trace.WriteLine("------------------------------------------------------------------------------------------");
                        Trace.WriteLine("ItemContainerGenerator.StatusChanged; " + itemsControl.GetType()?.ToString());
                        Trace.WriteLine("ItemsControl ItemContainerGenerator.Items.Count: " + generator?.Items?.Count.ToString() + "; Status: " + generator?.Status);
                    };
                }
            }
        }

        #endregion "FavoriteGroupName property"

        #endregion "Regular item modification"
    }
}
