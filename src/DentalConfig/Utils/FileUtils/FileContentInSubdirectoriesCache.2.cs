/*
 * Keeps a Deflate-compressed BinaryFormatter snapshot of a scanned directory tree on disk and
 * decides when that snapshot can be reused. OpenOrCreate reads the snapshot through Open and
 * compares it with a fresh scan of directory and file times. It then returns the snapshot
 * unchanged, rebuilds it with content, or loads content into the fresh scan, and writes any
 * rebuilt result back to the cache file. Each result OpenOrCreate returns is kept in a static
 * dictionary keyed by cache file path, and CheckCacheIntegrityOfSubfolder reads that dictionary
 * (or falls back to Open) to test one subfolder of a cached tree. A snapshot is accepted only when
 * its stored EngineBuildString equals the one computed for the running build. Failed reads delete
 * the file, and failed reads or writes drop its dictionary entry, so a later call starts from a
 * new scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace DentalConfig.Utils.FileUtils
{
    /// <summary>
    /// The whole instance is what gets written to the cache file: the inherited directory tree plus
    /// EngineBuildString. Fields marked NonSerialized are not stored.
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCache : FileContentInSubdirectoriesCacheDirectoryEntry
    {
        #region public

        /// <summary>
        /// Stamped just before serialization in OpenOrCreate and compared by Open against the
        /// current build string; a mismatch makes Open discard the snapshot.
        /// </summary>
        public string EngineBuildString;
        /// <summary>
        /// True on results built or reloaded during the OpenOrCreate call that returned them.
        /// Because it is not serialized, a snapshot read back from disk has the default false until
        /// a refresh sets it.
        /// </summary>
        [NonSerialized]
        public bool JustRefreshed;
        #endregion

        #region protected

        /// <summary>
        /// Reached only through OpenOrCreate. loadContent is true when a full cache with content is
        /// built, and false when only the directory and file times are needed for comparison. A new
        /// empty HashSet and two null arguments are passed on to the base constructor for every
        /// cache root.
        /// </summary>
        protected FileContentInSubdirectoriesCache(string Fullname, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, Boolean, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, Boolean dontLookForChangedFolders = false, int decodePixelWidth = 0, int? resizeImagesToWidth = null, FileContentInSubdirectoriesCacheEntry.ProgressCallbackDelegate progressCallback = null) : base(Fullname, loadContent, fileExtensionsForCache, DirectoryDepth, new HashSet<string>(), fileOrDirectorySelector, null, dontLookForChangedFiles, dontLookForChangedFolders, null, decodePixelWidth, resizeImagesToWidth, progressCallback)
        {
        }
        #endregion

        #region internalImplementation
        /// <summary>
        /// Caches returned by OpenOrCreate, keyed by the exact cache file path string. The
        /// dictionary is also its own lock object, and every read or write of it takes that lock.
        /// Entries are added only at the end of OpenOrCreate and removed wherever a snapshot is
        /// found stale or a read or write fails.
        /// </summary>
        private static Dictionary<string, FileContentInSubdirectoriesCache> _loadedCaches = new Dictionary<string, FileContentInSubdirectoriesCache>();

        /// <summary>
        /// Binds only the types the cache writes. Any other type in a cache file throws, so Open
        /// treats the file as invalid and the cache is built anew.
        /// </summary>
        private sealed class CacheTypesBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Adding a new serialized entry type requires listing it here. Otherwise BindToType
            /// throws for files containing it, Open treats them as unreadable and deletes them, and
            /// the cache is rebuilt on every start.
            /// </summary>
            private static readonly Type[] _cacheTypes = new Type[] { typeof(FileContentInSubdirectoriesCache), typeof(FileContentInSubdirectoriesCacheDirectoryEntry), typeof(FileContentInSubdirectoriesCacheFileEntry), typeof(FileContentInSubdirectoriesCachePreviewFileEntry), typeof(FileContentInSubdirectoriesCacheResizedImageFileEntry), typeof(List<FileContentInSubdirectoriesCacheDirectoryEntry>), typeof(List<FileContentInSubdirectoriesCacheFileEntry>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // assemblyName is ignored and only the full type name is matched, so a file
                // written by another assembly version still binds if the type names agree.
                Type type = _cacheTypes.FirstOrDefault(t => t.FullName == typeName);
                if (type == null)
                {
                    throw new System.Runtime.Serialization.SerializationException("FileContentInSubdirectoriesCache: type not allowed in the cache file (" + typeName + ")");
                }
                return type;
            }
        }
        #endregion

        #region public

        /// <summary>
        /// Returns true only when a cached tree holds an entry whose FullName equals
        /// subdirectoryPath exactly and whose directory and file times still match a fresh scan. It
        /// returns false when no usable cache exists, when the build string differs, or when the
        /// entry is missing or stale. CacheInvalidException, IOException and
        /// UnauthorizedAccessException are also turned into false; other exceptions propagate to
        /// the caller.
        /// </summary>
        public static bool CheckCacheIntegrityOfSubfolder(string subdirectoryPath, string fullCacheFileName, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, Boolean, bool> fileOrDirectorySelector = null, int? expectImagesToBeCachedInResizedFormat = null)
        {
            try
            {
                // This method traces at level 3 and above, while Open traces from level 2.
                Boolean TraceEnabled = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 2;
                if (TraceEnabled) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolder(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ")");
                System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
                w.Start();

                FileContentInSubdirectoriesCache ResultPrefetchedContent;
                string EngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
                if (string.IsNullOrEmpty(EngineBuildString))
                {
                    EngineBuildString = "Engine build " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;
                }
                // The parent path is used only in Open's trace and failure messages.
                String directoryName = Directory.GetParent(subdirectoryPath).FullName;

                // The lookup and the Open fallback run under one lock, so concurrent checks do not
                // read the same file at once. Open may take the same lock again on failure, which
                // is allowed because Monitor locks are reentrant on one thread. A snapshot loaded
                // here is not added to the dictionary.
                lock (_loadedCaches)
                {
                    if (!_loadedCaches.TryGetValue(fullCacheFileName, out ResultPrefetchedContent))
                    {
                        ResultPrefetchedContent = Open(directoryName, fullCacheFileName, EngineBuildString);
                    }
                }
                if (ResultPrefetchedContent == null)
                {
                    return false;
                }
                // Compared by exact string, so the same folder written with another case or a
                // trailing separator is not found and counts as stale.
                var oldDirectoryEntry = ResultPrefetchedContent.Directories.FirstOrDefault(dc => dc.FullName == subdirectoryPath);
                // A structure-only scan of the subfolder without content, using the caller's
                // extensions, depth and selector. expectImagesToBeCachedInResizedFormat goes in
                // the argument slot OpenOrCreate uses for resizeImagesToWidth.
                FileContentInSubdirectoriesCacheDirectoryEntry currentDirectoryEntry = new FileContentInSubdirectoriesCacheDirectoryEntry(subdirectoryPath, false, fileExtensionsForCache, DirectoryDepth, new HashSet<string>(), fileOrDirectorySelector, null, false, false, null, 0, expectImagesToBeCachedInResizedFormat, null);
                // A stale subfolder evicts the whole cached tree from the dictionary, so the next
                // OpenOrCreate reads the file again. The cache file itself is left on disk.
                if (((oldDirectoryEntry == null) || (currentDirectoryEntry.DidDirectoryOrFileTimesChange(oldDirectoryEntry))))
                {
                    w.Stop();
                    // Unlike the valid-cache trace below, this line is written at every trace
                    // level.
                    System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFoundInvalidOldCache(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", " + w.ElapsedMilliseconds.ToString() + "ms )");
                    lock (_loadedCaches)
                    {
                        if (_loadedCaches.ContainsKey(fullCacheFileName)) _loadedCaches.Remove(fullCacheFileName);
                    }
                    return false;
                }
                w.Stop();
                if (TraceEnabled) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFoundValidOldCache(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", " + w.ElapsedMilliseconds.ToString() + "ms )");
                return true;

            }
            catch (CacheInvalidException)
            {
                // Only these three exception types are converted to false; others reach the
                // caller.
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:CacheInvalidException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
                return false;
            }
            catch (IOException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:IOException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:UnauthorizedAccessException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
                return false;
            }
        }

        /// <summary>
        /// Removes only the file and leaves any dictionary entry in place, so an already loaded
        /// copy can still be served by CheckCacheIntegrityOfSubfolder. I/O and access errors are
        /// recorded under the OpenOrCreateFailed event name and not rethrown.
        /// </summary>
        public static void Delete(string fullCacheFileName)
        {
            try
            {
                if ((!string.IsNullOrEmpty(fullCacheFileName)) && (File.Exists(fullCacheFileName)))
                {
                    File.Delete(fullCacheFileName);
                }
            }
            catch (IOException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:IOException, FullCacheFileName = " + fullCacheFileName + ")");
            }
            catch (UnauthorizedAccessException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:UnauthorizedAccessException, FullCacheFileName = " + fullCacheFileName + ")");
            }
        }

        /// <summary>
        /// Returns null when the path is empty or the file is missing, when the stored build string
        /// differs, or when reading fails. Progress is reported as OpeningCache followed by
        /// LoadedCache, or as CacheLoadingFailed, or as CacheNotFound. LoadedCache is reported even
        /// when a build mismatch has just nulled the result.
        /// </summary>
        private static FileContentInSubdirectoriesCache Open(string directoryName, string fullCacheFileName, string EngineBuildString, FileContentInSubdirectoriesCacheEntry.ProgressCallbackDelegate progressCallback = null)
        {
            Boolean TraceEnabled = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 1;
            FileContentInSubdirectoriesCache ResultPrefetchedContent = null;
            if ((!string.IsNullOrEmpty(fullCacheFileName)) && (File.Exists(fullCacheFileName)))
            {
                try
                {
                    if (progressCallback != null)
                    {
                        progressCallback(FileContentInSubdirectoriesCacheEntry.ProgressStatus.OpeningCache, fullCacheFileName, 0, 0);
                    }
                    System.Diagnostics.Stopwatch w = new System.Diagnostics.Stopwatch();
                    w.Start();
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    // Restricts deserialization to the cache's own types; anything else throws and
                    // lands in the catch below.
                    binaryFormatter.Binder = new CacheTypesBinder();

                    // FileShare.ReadWrite lets the read proceed while another handle has the file
                    // open for writing. The stream layering file, Deflate decompression, buffer
                    // mirrors the write in OpenOrCreate in reverse.
                    using (FileStream fileStream = new FileStream(fullCacheFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var deflate = new DeflateStream(fileStream, CompressionMode.Decompress))
                    using (BufferedStream bufferedStream = new BufferedStream(deflate))
                    {
                        // A root object of another type throws InvalidCastException, which is
                        // handled like any other read failure.
                        ResultPrefetchedContent = (FileContentInSubdirectoriesCache)binaryFormatter.Deserialize(bufferedStream);
                        // A build mismatch leaves the file on disk; OpenOrCreate then rebuilds and
                        // overwrites it.
                        if (!string.Equals(EngineBuildString, ResultPrefetchedContent.EngineBuildString))
                        {
                            ResultPrefetchedContent = null;
                        }
                    }
                    w.Stop();
                    if (TraceEnabled)
                    {
                        System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.Open(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", LoadCacheFileExecutionTime=" + w.ElapsedMilliseconds.ToString() + "ms)");
                    }
                    if (progressCallback != null)
                    {
                        progressCallback(FileContentInSubdirectoriesCacheEntry.ProgressStatus.LoadedCache, fullCacheFileName, 0, 0);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is handled here, including binder rejections, corrupt
                    // compressed data and cast failures.
                    System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", " + ex.Message + ")");
                    ErrorReporting.HandleException(ex, true);
                    // Eviction runs only after the delete succeeds, and exceptions from either
                    // step are ignored so Open still returns null instead of throwing.
                    try
                    {
                        File.Delete(fullCacheFileName);
                        lock (_loadedCaches)
                        {
                            if (_loadedCaches.ContainsKey(fullCacheFileName)) _loadedCaches.Remove(fullCacheFileName);
                        }
                    }
                    catch (Exception) { }
                    if (progressCallback != null)
                    {
                        progressCallback(FileContentInSubdirectoriesCacheEntry.ProgressStatus.CacheLoadingFailed, fullCacheFileName, 0, 0);
                    }
                }
            }
            else
            {
                if (progressCallback != null)
                {
                    progressCallback(FileContentInSubdirectoriesCacheEntry.ProgressStatus.CacheNotFound, fullCacheFileName, 0, 0);
                }
                if (TraceEnabled)
                {
                    System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenCacheFileNotFound(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ")");
                }
            }
            return ResultPrefetchedContent;
        }


        /// <summary>
        /// Main entry point. It has four outcomes: a full build when no usable snapshot exists, the
        /// snapshot as is when both change flags are set or nothing changed, a full rebuild when
        /// changes are found and either flag is set, or the fresh scan with content loaded when
        /// changes are found and neither flag is set. Rebuilt results are written to disk before
        /// being returned. It returns null on write failures and on the three caught exception
        /// types.
        /// </summary>
        public static FileContentInSubdirectoriesCache OpenOrCreate(string directoryName, string fullCacheFileName, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, Boolean, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, Boolean dontLookForChangedFolders = false, int decodePixelWidth = 0, int? resizeImagesToWidth = null, FileContentInSubdirectoriesCacheEntry.ProgressCallbackDelegate progressCallback = null)
        {
            try
            {
                // Must match the computation in CheckCacheIntegrityOfSubfolder; the value is
                // stamped into any cache written below.
                string EngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
                if (string.IsNullOrEmpty(EngineBuildString))
                {
                    EngineBuildString = "Engine build " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;
                }
                System.Diagnostics.Stopwatch totalStopWatch = new System.Diagnostics.Stopwatch();
                totalStopWatch.Start();
                // Level 3 and above enables per-branch traces; level 1 and above enables the
                // creation, write and total-time traces.
                Boolean TraceExtraVerbose = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 2;
                Boolean TraceVerbose = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 0;

                if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreate(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + ((fileExtensionsForCache != null) ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                FileContentInSubdirectoriesCache ResultPrefetchedContent = Open(directoryName, fullCacheFileName, EngineBuildString, progressCallback);
                FileContentInSubdirectoriesCache ResultFiles = null;
                Boolean FilesCacheWasRefreshed = false;
                // No usable snapshot: a full build with content is made, with both
                // change-detection flags forced false regardless of the caller's values.
                if (ResultPrefetchedContent == null)
                {
                    if (TraceVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenFailedCreatingNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + ((fileExtensionsForCache != null) ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                    if (!Directory.Exists(Path.GetFullPath(directoryName)))
                    {
                        // DirectoryNotFoundException derives from IOException, so the catch at the
                        // end turns this into a null return.
                        throw new DirectoryNotFoundException();
                    }
                    if (progressCallback != null)
                    {
                        progressCallback(FileContentInSubdirectoriesCacheEntry.ProgressStatus.CreatingNewCache, fullCacheFileName, 0, 0);
                    }
                    ResultPrefetchedContent = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false, decodePixelWidth, resizeImagesToWidth, progressCallback);
                    FilesCacheWasRefreshed = true;
                    ResultPrefetchedContent.JustRefreshed = true;
                    ResultFiles = ResultPrefetchedContent;
                }
                else
                {
                    // With both flags set, the snapshot is returned without touching the
                    // directory, even if the directory no longer exists.
                    if ((dontLookForChangedFiles) && (dontLookForChangedFolders))
                    {
                        if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringAnyChanges(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                        ResultFiles = ResultPrefetchedContent;
                    }
                    else
                    {
                        if (!Directory.Exists(Path.GetFullPath(directoryName)))
                        {
                            throw new DirectoryNotFoundException();
                        }
                        if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringCheckingForChanges(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                        // A structure-only scan with the caller's flags, used only to compare
                        // times against the snapshot. No progress callback is passed to it.
                        FileContentInSubdirectoriesCache ResultVerifiedPrefetchedContent = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), false, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, dontLookForChangedFiles, dontLookForChangedFolders, decodePixelWidth, resizeImagesToWidth);
                        if (ResultVerifiedPrefetchedContent.DidDirectoryOrFileTimesChange(ResultPrefetchedContent))
                        {
                            // From here on the loaded snapshot is discarded and one of two new
                            // results is chosen.
                            ResultPrefetchedContent = null;
                            // A scan made with either check turned off is not reused; a new full
                            // build with both flags false replaces it.
                            if ((dontLookForChangedFolders) || (dontLookForChangedFiles))
                            {
                                if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededCheckingForChangesFailedTriggerFullRefresh(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                                // Progress for this rebuild is reported through the same callback.
                                ResultFiles = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false, decodePixelWidth, resizeImagesToWidth, progressCallback);
                                ResultFiles.JustRefreshed = true;
                            }
                            else
                            {
                                System.Diagnostics.Stopwatch w2 = new System.Diagnostics.Stopwatch();
                                w2.Start();
                                // Neither flag was set, so the fresh scan already reflects the
                                // current tree and only needs its content read in.
                                ResultVerifiedPrefetchedContent.LoadDirectoryContentNow(progressCallback);
                                w2.Stop();
                                if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededCheckingForChangesUsesVerifiedResult(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", LoadContentExecutionTime=" + w2.ElapsedMilliseconds.ToString() + "ms)");

                                ResultFiles = ResultVerifiedPrefetchedContent;                                
                                ResultFiles.JustRefreshed = true;
                            }
                            // Causes the result to be written to disk below.
                            FilesCacheWasRefreshed = true;
                        }
                        else
                        {
                            if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringCheckingForChangesAllFine(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                            // Nothing changed: the snapshot is returned with JustRefreshed left
                            // false, and no file is written.
                            ResultFiles = ResultPrefetchedContent;
                        }
                    }
                }

                // Only rebuilt results are written, and only when a cache path is given.
                if ((FilesCacheWasRefreshed) && (!String.IsNullOrEmpty(fullCacheFileName)))
                {
                    if (TraceVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                    try
                    {
                        // The old file is deleted and its dictionary entry dropped before writing.
                        // If deletion fails, the freshly built result is discarded and null is
                        // returned.
                        if (File.Exists(fullCacheFileName))
                        {
                            File.Delete(fullCacheFileName);
                        }
                        lock (_loadedCaches)
                        {
                            if (_loadedCaches.ContainsKey(fullCacheFileName)) _loadedCaches.Remove(fullCacheFileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCacheErrorDeleteFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                        ErrorReporting.HandleException(new IOException("FileContentInSubdirectoriesCache.WriteingNewCacheDeleteOldFailed(" + fullCacheFileName + ")", ex), true);
                        lock (_loadedCaches)
                        {
                            if (_loadedCaches.ContainsKey(fullCacheFileName)) _loadedCaches.Remove(fullCacheFileName);
                        }
                        return null;
                    }
                    try
                    {
                        // Stamped before serialization so the next Open of this file accepts it.
                        ResultFiles.EngineBuildString = EngineBuildString;
                        System.Diagnostics.Stopwatch w2 = new System.Diagnostics.Stopwatch();
                        w2.Start();
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                        // Creates the cache directory on first use.
                        if (!Directory.Exists(Path.GetDirectoryName(fullCacheFileName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fullCacheFileName));
                        }

                        // FileMode.Create truncates an existing file. The using blocks dispose the
                        // buffer first, flushing it into the Deflate stream, then the Deflate
                        // stream, which writes its final block, then the file. This order is
                        // needed for a complete compressed stream.
                        using (FileStream fileStream = new FileStream(fullCacheFileName, FileMode.Create))
                        using (var deflate = new DeflateStream(fileStream, CompressionLevel.Optimal))
                        using (BufferedStream bufferedStream = new BufferedStream(deflate))
                        {
                            binaryFormatter.Serialize(bufferedStream, ResultFiles);
                        }

                        w2.Stop();
                        if (TraceExtraVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreateWriteNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", WriteExecutionTime=" + w2.ElapsedMilliseconds.ToString() + "ms)");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCacheErrorSerializationFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                        // A serialization failure returns null even though a valid result was
                        // built in memory, and the dictionary entry for this path is dropped.
                        ErrorReporting.HandleException(ex, true);
                        lock (_loadedCaches)
                        {
                            if (_loadedCaches.ContainsKey(fullCacheFileName)) _loadedCaches.Remove(fullCacheFileName);
                        }
                        return null;
                    }
                }
                totalStopWatch.Stop();
                if (TraceVerbose) System.Diagnostics.Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreate(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime:" + totalStopWatch.ElapsedMilliseconds.ToString() + "ms)");


                // Each successful return is recorded under its exact path string, including
                // unchanged snapshots and results loaded with both flags set. A null path is
                // skipped, since Dictionary keys cannot be null.
                lock (_loadedCaches)
                {
                    if (fullCacheFileName != null)
                    {
                        _loadedCaches[fullCacheFileName] = ResultFiles;
                    }
                }
                return ResultFiles;
            }
            catch (CacheInvalidException)
            {
                // Only these three exception types become null; other exceptions propagate.
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:CacheInvalidException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
                return null;
            }
            catch (IOException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:IOException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:UnauthorizedAccessException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + ((fileExtensionsForCache != null) ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
                return null;
            }
        }

        /// <summary>
        /// Builds the name as prefix, a dash, ConfigBase.ApplicationSettings.AppDirHashMD5 and
        /// ".cache", placed in the configured FileCacheDirectory. For example, the prefix "Images"
        /// gives "Images-" followed by that value and ".cache" inside that directory.
        /// </summary>
        public static String GenerateStandardCacheFullFileName(string cacheFilePrefix)
        {
            String fileName = cacheFilePrefix + "-" + ConfigBase.ApplicationSettings.AppDirHashMD5 + ".cache";
            return Path.Combine(ConfigBase.ApplicationSettings.FileCacheDirectory, fileName);
        }

        #endregion


    }
}
