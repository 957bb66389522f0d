/*
 * Builds a static registry of file-extension descriptors from an ExtensionManagerConfig and
 * answers queries about it. The queries produce open-file dialog filter strings, a regular
 * expression of loadable mesh extensions and extension lists per data kind, and say whether an
 * extension names a scene, project or construction. Init fills the shared list through one of two
 * builders and only then sets the flag that the dialog, regex and full-list methods check, so
 * those throw until Init has run. The other queries read whatever list is present, which is empty
 * by default. Separately, the class wraps the Shell association query and can open a properties
 * dialog on an empty placeholder file, so the user can change which program opens an extension.
 */
#nullable enable

using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls.Primitives;
using System.IO;

namespace DentalConfig
{
    #region CLASSES

    /// <summary>
    /// One registry entry. Instances are built through Create so that SkipInLoadDialog, IOMode and
    /// WriteOnly stay consistent; only Extension can be reassigned afterwards.
    /// </summary>
    public class ExtensionDescriptor
    {
        #region PUBLIC_PROPERTIES

        public string? Extension { get; set; }

        /// <summary>
        /// Strips every leading dot, so '.stl' gives 'stl' and null stays null. The regex builder
        /// uses this form for its alternatives.
        /// </summary>
        public string? ExtensionNoDot
        {
            get
            {
                return Extension?.TrimStart( '.' );
            }
        }

        public ExtType Type { get; private set; }

        public ExtDataType DataType { get; private set; }

        /// <summary>
        /// Names the dialog group an entry belongs to and forms its translation key. Entries with a
        /// null or empty keyword get no group of their own.
        /// </summary>
        public string? FileFilterKeyword { get; private set; }

        public bool SkipInLoadDialog { get; private set; }

        public bool WriteOnly { get; private set; }

        public IOMode IOMode { get; private set; }

        #endregion PUBLIC_PROPERTIES

        #region PUBLIC_METHODS

        /// <summary>
        /// The shorter overloads default skipInLoadDialog to false and IOMode to ReadWrite.
        /// </summary>
        public static ExtensionDescriptor Create( string ext, ExtType type, ExtDataType datatype, string? ffKeyword )
        {
            return Create( ext, type, datatype, false, ffKeyword );
        }

        public static ExtensionDescriptor Create( string ext, ExtType type, ExtDataType datatype, bool skipInLoadDialog, string? ffKeyword )
        {
            return Create( ext, type, datatype, skipInLoadDialog, IOMode.ReadWrite, ffKeyword );
        }

        public static ExtensionDescriptor Create( string ext, ExtType type, ExtDataType datatype, bool skipInLoadDialog, IOMode ioMode, string? ffKeyword )
        {
            var newDesc = new ExtensionDescriptor();
            // Only whitespace is trimmed; the dot and the case stay as given, and every later
            // comparison uses exactly this string.
            newDesc.Extension = ext.Trim();
            newDesc.Type = type;
            newDesc.DataType = datatype;
            newDesc.FileFilterKeyword = ffKeyword;
            // The application setting overrides the caller: when it is on, every entry is shown in
            // the load dialog. For example '.eoff', registered with skip true, then appears
            // anyway.
            if( ConfigBase.ApplicationSettings.LoadMeshDialogShowEOFFByDefault )
            {
                newDesc.SkipInLoadDialog = false;
            }
            else
            {
                newDesc.SkipInLoadDialog = skipInLoadDialog;
            }
            newDesc.IOMode = ioMode;
            // Only the pure Write mode counts as write-only, so Read and ReadWrite entries stay
            // loadable.
            newDesc.WriteOnly = ioMode == IOMode.Write;
            return newDesc;
        }

        #endregion PUBLIC_METHODS
    }

    /// <summary>
    /// Switches read by Init and DoInit. AllowPointClouds is the only one on by default; the rest
    /// start false or null.
    /// </summary>
    public class ExtensionManagerConfig
    {
        public bool AllowPointClouds = true;

        public bool AllowForeignDataType1;

        /// <summary>
        /// When set and longer than four characters, DoInit also derives OBJ and PLY variants from
        /// it.
        /// </summary>
        public string? CryptoMeshLoadExtension;

        public string? CryptoPointCloudWithNormalsExtension;

        public string? CryptoMeshSaveExtension;

        public bool ShowFileExtensionOnMeshLoadDialog_SNX;

        public bool AllowImplantPlanningDataTypesOnly;

        public bool AllowConstructions;

        public bool AllowProject;

        public bool AllowScene;

        public bool AllowSolverenViewerScene;

        public bool AllowSolverenViewerAllSupportedScenes;

        /// <summary>
        /// Null defers to the application setting for the same decision, while true or false
        /// overrides it.
        /// </summary>
        public bool? Allow_LCSDFA_AsMeshFormat;
    }

    #endregion CLASSES

    #region STATIC_CLASSES

    public static class ExtensionManager
    {
        #region PUBLIC_METHODS

        /// <summary>
        /// Registered extensions and file filters whose availability can be queried through methods in this file (currently Import dialog and Export dialog and for Program to check whether
        /// a file is of a certain type.
        /// </summary>
        public static void Init(ExtensionManagerConfig configOptions)
        {
            if( configOptions == null )
            {
                throw new ArgumentNullException( "ExtensionManager.Init called with null as argument" );
            }

            // Stored for DoInit, which reads it while building the list.
            _configurationOptions = configOptions;

            // The implant planning mode registers only four basic mesh formats and ignores every
            // other switch.
            if( _configurationOptions.AllowImplantPlanningDataTypesOnly )
            {
                DoInitForImplantPlanning();
            }
            else
            {
                DoInit();
            }

            // Records the registered point-cloud and triangulated extensions, joined by
            // semicolons, as error-report metadata. It runs after the list is built, so it
            // reflects the chosen mode.
            ErrorReporting.AddMetaData( "FileExtensionsPointcloud", string.Join( ";", _extensionList.Where( t => ( t.DataType & ExtDataType.Pointcloud ) != 0 ).Select( e => e.Extension ) ) );
            ErrorReporting.AddMetaData( "FileExtensionsTriangulated", string.Join( ";", _extensionList.Where( t => ( t.DataType & ExtDataType.Triangulated ) != 0 ).Select( e => e.Extension ) ) );
            // Set only after the list and the metadata are in place, so the guarded methods keep
            // throwing if anything above threw.
            _wasInitCalled = true;
        }

        private static void DoInit()
        {

            // A fresh list is made on each call, so calling Init again replaces the earlier
            // registration instead of appending to it.
            _extensionList = new List<ExtensionDescriptor>();
            _extensionList.Add( ExtensionDescriptor.Create( ".stl", ExtType.Open, ExtDataType.Triangulated, "STL" ) );
            _extensionList.Add( ExtensionDescriptor.Create( ".off", ExtType.Open, ExtDataType.Triangulated, "OFF" ) );
            // Shares the OFF group but is hidden from the load dialog unless the application
            // setting forces every entry to be visible.
            _extensionList.Add( ExtensionDescriptor.Create( ".eoff", ExtType.Open, ExtDataType.Triangulated, true, "OFF" ) );

            _extensionList.Add( ExtensionDescriptor.Create( ".obj", ExtType.Open, ExtDataType.Triangulated, "OBJ" ) );
            // Derives an OBJ variant by dropping the last three characters and appending 'obj':
            // '.xyzabc' (length 7, more than 4) becomes '.xyzobj'. The step is skipped when the
            // lowercase value already contains '.obj'.
            if( !string.IsNullOrEmpty( _configurationOptions.CryptoMeshLoadExtension ) && _configurationOptions.CryptoMeshLoadExtension!.Length > 4
                && !_configurationOptions.CryptoMeshLoadExtension.ToLowerInvariant().Contains( ".obj" ) )
            {
                string SDFAasOBJ = _configurationOptions.CryptoMeshLoadExtension!.Substring( 0, _configurationOptions.CryptoMeshLoadExtension.Length - 3 ) + "obj";
                // The derived extension is also its own keyword, so it forms a separate dialog
                // group named after itself unless a translation exists.
                _extensionList.Add( ExtensionDescriptor.Create( SDFAasOBJ, ExtType.Open, ExtDataType.Triangulated, SDFAasOBJ ) );
            }

            _extensionList.Add( ExtensionDescriptor.Create( ".ply", ExtType.Open, ExtDataType.AllSupportedMeshes, "PLY" ) );
            // Same derivation as above, giving a PLY variant registered with the
            // AllSupportedMeshes data type.
            if( !string.IsNullOrEmpty( _configurationOptions.CryptoMeshLoadExtension ) && _configurationOptions.CryptoMeshLoadExtension!.Length > 4
                && !_configurationOptions.CryptoMeshLoadExtension.ToLowerInvariant().Contains( ".ply" ) )
            {
                string SDFAasPLY = _configurationOptions.CryptoMeshLoadExtension!.Substring( 0, _configurationOptions.CryptoMeshLoadExtension.Length - 3 ) + "ply";
                _extensionList.Add( ExtensionDescriptor.Create( SDFAasPLY, ExtType.Open, ExtDataType.AllSupportedMeshes, SDFAasPLY ) );
            }

            _extensionList.Add( ExtensionDescriptor.Create( ".alfexo.zip", ExtType.Open, ExtDataType.AllSupportedMeshes, "ALFEXO" ) );

            _extensionList.Add(ExtensionDescriptor.Create(".draco", ExtType.Open, ExtDataType.AllSupportedMeshes, "DRACO"));
            _extensionList.Add(ExtensionDescriptor.Create(".drc", ExtType.Open, ExtDataType.AllSupportedMeshes, "DRACO"));

            if ( _configurationOptions.AllowForeignDataType1 )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".dcm", ExtType.Closed, ExtDataType.AllSupportedMeshes, "ForeignDataType1" ) );
            }

            // Registers the encrypted load extension as closed and read-only. It is skipped when
            // it equals '.stl' in any case, which would duplicate the open STL entry.
            if ( string.IsNullOrEmpty(_configurationOptions.CryptoMeshLoadExtension) == false &&
                    !_configurationOptions.CryptoMeshLoadExtension.Equals( ".stl", StringComparison.InvariantCultureIgnoreCase ) )
            {
                _extensionList.Add( ExtensionDescriptor.Create( _configurationOptions.CryptoMeshLoadExtension, ExtType.Closed, ExtDataType.Triangulated, false, IOMode.Read, "Encrypted" ) );
            }

            // A null setting passes the null-forgiving operator and then fails the IsNullOrEmpty
            // test below, so nothing is added.
            string writeExt = _configurationOptions.CryptoMeshSaveExtension!;
            if( string.IsNullOrEmpty( writeExt ) == false && !".stl".Equals( writeExt, StringComparison.InvariantCultureIgnoreCase ) )
            {
                // Write-only, hidden and without a keyword, so it stays out of the regex and the
                // load filters but is still returned by GetAllSupportedExtensionsForQuadaRix.
                _extensionList.Add(ExtensionDescriptor.Create(writeExt, ExtType.Closed, ExtDataType.Triangulated, true, IOMode.Write, null));
            }
            if ( _configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX )
            {
                // Inside this branch the switch is true, so the negated skip argument is always
                // false and all three entries are shown under the 'Medit' group.
                _extensionList.Add( ExtensionDescriptor.Create( ".identica", ExtType.Open, ExtDataType.Triangulated, !_configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit" ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".snx", ExtType.Open, ExtDataType.Triangulated, !_configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit" ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".i3d", ExtType.Open, ExtDataType.Triangulated, !_configurationOptions.ShowFileExtensionOnMeshLoadDialog_SNX, "Medit" ) );
            }

            if ( _configurationOptions.Allow_LCSDFA_AsMeshFormat ?? ConfigBase.ApplicationSettings.CryptoMeshLCSDFAAllowedAsStandardCADMeshExtension )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".lcsdfa", ExtType.Open, ExtDataType.Triangulated, false, "EncryptedLCSDFA") );
            }

            if ( _configurationOptions.AllowPointClouds )
            {
                // Point-cloud entries have no keyword, so they appear only in the combined
                // filters, never in a group of their own.
                _extensionList.Add( ExtensionDescriptor.Create( ".xyz", ExtType.Open, ExtDataType.PointcloudWithoutNormals, null ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".xyzn", ExtType.Open, ExtDataType.PointcloudWithNormals, null ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".xyznb", ExtType.Open, ExtDataType.PointcloudWithNormals, null ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".xyzc", ExtType.Open, ExtDataType.PointcloudWithNormals, null ) );

                _extensionList.Add( ExtensionDescriptor.Create( ".asc", ExtType.Open, ExtDataType.PointcloudWithoutNormals, null ) );

                string pointCloudWithNormalsExtension = _configurationOptions.CryptoPointCloudWithNormalsExtension!;
                // A value of only whitespace counts as unset.
                if( pointCloudWithNormalsExtension != null && pointCloudWithNormalsExtension.Trim() != "" )
                {
                    _extensionList.Add( ExtensionDescriptor.Create( pointCloudWithNormalsExtension, ExtType.Closed, ExtDataType.PointcloudWithNormals, "Encrypted" ) );
                }
            }

            if ( _configurationOptions.AllowProject )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".dentalproject", ExtType.Closed, ExtDataType.Project, "ProjectFiles" ) );
            }

            if( _configurationOptions.AllowConstructions )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".constructioninfo", ExtType.Closed, ExtDataType.Construction, "ConstructionInfoFiles" ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".scaninfo", ExtType.Closed, ExtDataType.Construction, "ConstructionInfoFiles" ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".modelinfo", ExtType.Closed, ExtDataType.Construction, "ConstructionInfoFiles" ) );
            }

            if ( _configurationOptions.AllowScene )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".dentalcad", ExtType.Closed, ExtDataType.Scene, "SceneFiles" ) );
            }

            if ( _configurationOptions.AllowSolverenViewerScene )
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".exoviewerscene", ExtType.Closed, ExtDataType.SolverenViewerScene, "SolverenViewerSceneFiles" ) );
            }

            // With both scene kinds allowed, each scene extension is registered a second time
            // under 'AllSceneFiles', which gives a combined dialog group.
            // GetFilterFromExtensionList and the Distinct in GetExtensionsForNonMeshDataTypes
            // collapse the copies, while other list queries return them twice.
            if ( _configurationOptions.AllowScene &&  _configurationOptions.AllowSolverenViewerScene)
            {
                _extensionList.Add( ExtensionDescriptor.Create( ".dentalcad", ExtType.Closed, ExtDataType.Scene, "AllSceneFiles" ) );
                _extensionList.Add( ExtensionDescriptor.Create( ".exoviewerscene", ExtType.Closed, ExtDataType.SolverenViewerScene, "AllSceneFiles" ) );
            }
        }


        /// <summary>
        /// Minimal registration for implant-planning-only mode. No configuration switch is read,
        /// and no encrypted, point-cloud, scene or project entries are added.
        /// </summary>
        private static void DoInitForImplantPlanning()
        {
            _extensionList = new List<ExtensionDescriptor>();
            _extensionList.Add(ExtensionDescriptor.Create(".stl", ExtType.Open, ExtDataType.Triangulated, "STL"));
            _extensionList.Add(ExtensionDescriptor.Create(".off", ExtType.Open, ExtDataType.Triangulated, "OFF"));
            _extensionList.Add(ExtensionDescriptor.Create(".obj", ExtType.Open, ExtDataType.Triangulated, "OBJ"));
            _extensionList.Add(ExtensionDescriptor.Create(".ply", ExtType.Open, ExtDataType.AllSupportedMeshes, "PLY"));
        }

        private static List<string> GetExtensionsByType(ExtDataType type)
        {
            // Returns an empty list when no list exists. Otherwise it returns the extensions of
            // entries sharing any bit with the given type.
            if (_extensionList == null) return new List<string>();
            return GetExtensionDescriptorsByType(type).Select(d => d.Extension!).ToList();
        }

        private static IEnumerable<ExtensionDescriptor> GetExtensionDescriptorsByType(ExtDataType type)
        {
            if (_extensionList == null) return new List<ExtensionDescriptor>();
            // Matches on any shared bit, not all bits. The result is materialized, so callers that
            // filter it further work on a snapshot.
            return _extensionList.Where(ext => (ext.DataType & type) != 0).ToList();
        }

        private static string GetFilterFromExtensionList(IEnumerable<ExtensionDescriptor> extensions, string? keyword)
        {
            // Keeps the first entry per extension string, so the duplicated scene registrations
            // add one pattern each. The comparison is exact, so two spellings that differ only in
            // case stay separate.
            extensions = extensions.GroupBy((ex) => ex.Extension).Select(group => group.First());

            string concatenatedExtensions = string.Join(";", extensions.Select(d => "*" + d.Extension).ToArray());

            // The label comes from the translation 'FileExtensionGroup.<keyword>' and falls back
            // to the raw keyword. With keyword 'STL', only .stl and no translation, the result is
            // 'STL|*.stl'.
            string resourceKey = "FileExtensionGroup." + keyword;
            string translatedString = keyword!;
            if (ConfigBase.Translation.TryTranslate(resourceKey, out string translation)) translatedString = translation;

            return string.Format("{0}|{1}", translatedString, concatenatedExtensions);
        }

        /// <summary>
        /// Extensions are supposed to be with a dot
        /// </summary>
        public static string GetSupportedMeshFileExtensionsRegExp(bool loadPointClouds)
        {
            // Before Init the list would still be the empty default, so the call throws instead.
            if (_wasInitCalled == false)
            {
                throw new Exception("Call Init first");
            }

            string resultRegex = "";
            // With point clouds, entries of either kind are taken. Write-only entries are then
            // dropped because they cannot be loaded.
            IEnumerable<ExtensionDescriptor> filteredExtensions = GetExtensionDescriptorsByType(loadPointClouds ? (ExtDataType.Pointcloud | ExtDataType.Triangulated) : ExtDataType.Triangulated);
            filteredExtensions = filteredExtensions.Where(d => d.WriteOnly == false);
            resultRegex = string.Join("|", filteredExtensions.Select(d => d.ExtensionNoDot).ToArray());
            // Builds an alternation anchored at the end of the name: entries .stl and .off give
            // '\.(stl|off)$'.
            return string.Format(@"\.({0})$", resultRegex);
        }

        public static List<string> GetAllSupportedExtensionsForQuadaRix()
        {
            if (_wasInitCalled == false)
            {
                throw new Exception("Call Init first");
            }

            // Every registered entry in registration order, including write-only, hidden and
            // duplicated ones.
            return _extensionList.Select(d => d.Extension!).ToList();
        }

        /// <summary>
        /// Builds a file dialog filter of label|pattern pairs. The first pair is the dialog's
        /// default selection, so the two flags decide which combined filter comes first.
        /// </summary>
        public static string GetLoadMeshDialogFilter(bool loadPointClouds, bool defaultSelectionShowsTriangulatedFiles)
        {
            if (_wasInitCalled == false)
            {
                throw new Exception("Call Init first");
            }

            List<string> filters = new();

            var pointCloudExt = GetExtensionDescriptorsByType(ExtDataType.Pointcloud);
            var triangulatedExt = GetExtensionDescriptorsByType(ExtDataType.Triangulated);

            // Without point clouds the combined set is the triangulated one. With point clouds it
            // is the whole registry, so scenes, projects and constructions appear too.
            IEnumerable<ExtensionDescriptor> allExtensions = loadPointClouds ? _extensionList : triangulatedExt;
            // Hidden and write-only entries are removed from all three sets before any filter is
            // built.
            allExtensions = allExtensions.Where(d => d.SkipInLoadDialog == false && d.WriteOnly == false);

            pointCloudExt = pointCloudExt.Where(d => d.SkipInLoadDialog == false && d.WriteOnly == false);
            triangulatedExt = triangulatedExt.Where(d => d.SkipInLoadDialog == false && d.WriteOnly == false);

            if(loadPointClouds == false)
            {
                // Only one combined filter here, because the full set equals the triangulated set
                // and point clouds are not wanted.
                filters.Add(GetFilterFromExtensionList(triangulatedExt, "AllSupportedTriangulated"));
            }
            else if (defaultSelectionShowsTriangulatedFiles)
            {
                filters.Add(GetFilterFromExtensionList(triangulatedExt, "AllSupportedTriangulated"));
                filters.Add(GetFilterFromExtensionList(allExtensions, "AllSupported"));
                filters.Add(GetFilterFromExtensionList(pointCloudExt, "AllSupportedPointClouds"));
            }
            else
            {
                filters.Add(GetFilterFromExtensionList(allExtensions, "AllSupported"));
                filters.Add(GetFilterFromExtensionList(triangulatedExt, "AllSupportedTriangulated"));
                filters.Add(GetFilterFromExtensionList(pointCloudExt, "AllSupportedPointClouds"));
            }


            // Then one filter per keyword, in order of first appearance. Entries with a null or
            // empty keyword, such as the point clouds, are left out of these groups.
            foreach (var group in allExtensions.GroupBy((d) => d.FileFilterKeyword))
            {
                if (string.IsNullOrEmpty(group.Key) == false)
                {
                    filters.Add(GetFilterFromExtensionList(group, group.Key));
                }
            }
            
            // The pairs are joined with the same '|' used inside each pair, for example
            // 'All|*.stl;*.off|STL|*.stl'.
            return string.Join( "|", filters.ToArray() );
        }

        public static IEnumerable<string> GetExtensionsForAllMeshes()
        {
            // This and the list queries below skip the Init check, so before Init they yield
            // nothing. They are deferred and enumerate the list instance that was current when the
            // method was called.
            return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.Triangulated)).Select(e => e.Extension!);
        }

        public static IEnumerable<string> GetExtensionsForCADMeshes()
        {
            // Selects entries whose IOMode shares any bit with ReadWrite.
            return _extensionList.Where(e => IsFlagSet(e.IOMode, IOMode.ReadWrite)).Select(e => e.Extension!);
        }

        public static IEnumerable<string> GetExtensionsForPictures()
        {
            // A fixed list that does not depend on Init or the configuration.
            return new List<string>() { ".jpg", ".png", ".jpeg", ".bmp" };
        }

        public static IEnumerable<string> GetExtensionsForCryptoFiles()
        {
            // A fixed list, independent of the registry and of which encrypted extensions were
            // configured.
            return new List<string>() { ".sdfa", ".drmsdfa", ".csdfa", ".lcsdfa" };
        }

        public static string GetExtensionsForScene()
        {
            // A ready-made filter string with two label|pattern pairs, not drawn from the
            // registry.
            return "Dental Scene|*.dentalCAD|Implant Planning Scene|*.implantPlanningScene";
        }

        public static IEnumerable<string> GetExtensionsForScanMeshes()
        {
            // Selects entries whose IOMode shares any bit with Read.
            return _extensionList.Where(e => IsFlagSet(e.IOMode, IOMode.Read)).Select(e => e.Extension!);
        }

        public static IEnumerable<string> GetExtensionsForAllPointclouds()
        {
            return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.Pointcloud)).Select(e => e.Extension!);
        }

        public static IEnumerable<string> GetExtensionsForPointcloudsWithNormals()
        {
            return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.PointcloudWithNormals)).Select(e => e.Extension!);
        }

        public static IEnumerable<string> GetExtensionsForNonMeshDataTypes()
        {
            // Distinct removes the second copies registered under 'AllSceneFiles'.
            return _extensionList.Where
            (
                e => IsFlagSet(e.DataType, ExtDataType.Project)
                        || IsFlagSet(e.DataType, ExtDataType.Scene)
                        || IsFlagSet(e.DataType, ExtDataType.SolverenViewerScene)
                        || IsFlagSet(e.DataType, ExtDataType.Construction)
            ).Select(e => e.Extension!).Distinct();
        }

        public static bool IsScene(string ext)
        {
            // A null or empty argument is never treated as a match.
            if( string.IsNullOrEmpty( ext ) )
            {
                return false;
            }

            // A case-insensitive substring test: '.DentalCAD' matches '.dentalcad', and so does a
            // fragment such as 'cad'.
            return _extensionList.Where( e => IsFlagSet( e.DataType, ExtDataType.Scene ) || IsFlagSet( e.DataType, ExtDataType.SolverenViewerScene ) ).Select( e => e.Extension! ).Any( v => v.ToLowerInvariant().Contains( ext.ToLowerInvariant() ) );
        }

        public static bool IsProject(string ext)
        {
            if( string.IsNullOrEmpty( ext ) )
            {
                return false;
            }

            // Same substring test as IsScene, against project entries only.
            return _extensionList.Where( e => IsFlagSet( e.DataType, ExtDataType.Project ) ).Select( e => e.Extension! ).Any(v => v.ToLowerInvariant().Contains(ext.ToLowerInvariant()));
        }

        public static bool IsConstruction(string ext)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }

            // Same substring test, against construction entries only.
            return _extensionList.Where(e => IsFlagSet(e.DataType, ExtDataType.Construction)).Select(e => e.Extension!).Any(v => v.ToLowerInvariant().Contains(ext.ToLowerInvariant()));
        }

        public static IEnumerable<string> GetExtensionsForMeshDataTypes()
        {
            // Distinct collapses entries registered more than once with the same string.
            return _extensionList.Where( e => IsFlagSet( e.DataType, ExtDataType.AllSupportedMeshes ) ).Select( e => e.Extension! ).Distinct();
        }

        /// <summary>
        /// Binds the Unicode variant of the Shell association query, which returns an HRESULT as
        /// uint.
        /// </summary>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string? pszExtra, [Out] StringBuilder? pszOut, ref uint pcchOut);


        #endregion PUBLIC_METHODS

        #region PRIVATE_METHODS

        /// <summary>
        /// Both overloads test for any shared bit, so a combined flag matches an entry that has
        /// just one of its bits.
        /// </summary>
        private static bool IsFlagSet(IOMode mask, IOMode flag) => (mask & flag) != 0;

        private static bool IsFlagSet(ExtDataType mask, ExtDataType flag) => (mask & flag) != 0;

        /// <summary>
        /// Lets the user change the default app association (open with doubleclick) of the extension shown on the toggle button.
        /// This method will trigger an OS dialog that allows changing the default file extension association on some systems
        /// </summary>
        public static void ChangeDefaultAppAssociationUsingFileProperties(ToggleButton? sender)
        {
            // The toggle button's text is used as the extension; missing or blank text does
            // nothing.
            if (sender is null || sender.Content is null || string.IsNullOrWhiteSpace(sender.Content.ToString()))
            {
                return;
            }

            try
            {
                // Clears earlier placeholder files. Failures such as a missing folder or a file
                // still in use are ignored, so the dialog still opens.
                Directory.Delete(_pathToSaveDummyFile, true);
            }
            catch
            {
            }

            // The properties dialog opens on a new empty file with the chosen extension; that file
            // is what lets the system offer the association change.
            FileUtil.ShowFileProperties(GenerateFakeFile(sender.Content.ToString()!, _pathToSaveDummyFile), "");
        }

        private static string GenerateFakeFile(string extension, string pathToSave)
        {
            // The name is the translated instruction text followed by the extension. The directory
            // is recreated first because it may just have been deleted.
            string fileToCreate = Path.Combine(pathToSave, ConfigBase.Translation["ExtensionManager.Instruction"] + extension);
            Directory.CreateDirectory(pathToSave);
            // Zero-length content; only the file name and extension matter.
            File.WriteAllText(fileToCreate, string.Empty);
            return fileToCreate;
        }
        #endregion PRIVATE_METHODS

        #region STATIC_MEMBERS

        /// <summary>
        /// Checked only by the dialog, regex and full-list methods.
        /// </summary>
        static bool _wasInitCalled = false;

        static ExtensionManagerConfig? _configurationOptions = null;

        /// <summary>
        /// Starts empty rather than null, so the unguarded queries work before Init and return
        /// nothing.
        /// </summary>
        static List<ExtensionDescriptor> _extensionList = new List<ExtensionDescriptor>();

        /// <summary>
        /// Folder for placeholder files under the user settings storage; it is deleted and
        /// recreated on each association change.
        /// </summary>
        static string _pathToSaveDummyFile = Path.Combine(ApplicationSettingsProviderBase.UserSettingsDirectoryStatic, ApplicationSettingsProviderBase.UserSettingsStorageDirName, "extensionManagerCache");

        #endregion STATIC_MEMBERS

        #region HELPER
        /// <summary>
        /// Flag bits for AssocQueryString. Init_ByExeName and Open_ByExeName share one value, so
        /// either name sets the same bit.
        /// </summary>
        [Flags]
        public enum AssocF
        {
            None = 0x0000000,
            Init_NoRemapCLSID = 0x0000001,
            Init_ByExeName = 0x0000002,
            Open_ByExeName = 0x0000002,
            Init_DefaultToStar = 0x0000004,
            Init_DefaultToFolder = 0x0000008,
            NoUserSettings = 0x0000010,
            NoTruncate = 0x0000020,
            Verify = 0x0000040,
            RemapRunDll = 0x0000080,
            NoFixUps = 0x0000100,
            IgnoreBaseClass = 0x0000200,
            Init_IgnoreUnknown = 0x0000400,
            Init_Fixed_ProgId = 0x0000800,
            Is_Protocol = 0x0001000,
            Init_For_File = 0x0002000,
        }

        /// <summary>
        /// Kinds of association string; numbering starts at 1 and each later member is one higher.
        /// </summary>
        public enum AssocStr
        {
            Command = 1,
            Executable,
            FriendlyDocName,
            FriendlyAppName,
            NoOpen,
            ShellNewValue,
            DDECommand,
            DDEIfExec,
            DDEApplication,
            DDETopic,
            InfoTip,
            QuickTip,
            TileInfo,
            ContentType,
            DefaultIcon,
            ShellExtension,
            DropTarget,
            DelegateExecute,
            Supported_Uri_Protocols,
            ProgID,
            AppID,
            AppPublisher,
            AppIconReference,
            Max,
        }

        /// <summary>
        /// Queries the association string of the given kind for a specific file extension
        /// </summary>
        /// <param name="association">kind of association string to query</param>
        /// <param name="extension">'.exe', '.stl', etc</param>
        public static string AssocQueryString(AssocStr association, string extension)
        {
            // Two-call pattern. The first call passes no buffer and, on success, returns S_FALSE
            // (1) with the needed length, terminator included, in pcchOut; any other code yields
            // an empty string.
            uint pcchOut = 0;
            
            if (AssocQueryString(AssocF.None, association, extension, null, null, ref pcchOut) != 1)
            {
                return "";
            }
            // The buffer is sized from the reported length. The second call must return S_OK (0),
            // or the result is again an empty string.
            var pszOut = new StringBuilder((int)pcchOut);
            
            if (AssocQueryString(AssocF.None, association, extension, null, pszOut, ref pcchOut) != 0)
            {
                return "";
            }

            return pszOut.ToString();
        }
        #endregion
    }
    #endregion STATIC_CLASSES
}
