/*
 * Keeps a snapshot of a directory tree's entries and file content in two places: a
 * Deflate-compressed BinaryFormatter file on disk and a static in-memory dictionary keyed by the
 * cache file path. OpenOrCreate reads the file through Open and compares its directory and file
 * times against a fresh header-only scan. It then returns the old snapshot, loads content into the
 * scan, or builds a full new snapshot; any new snapshot is written back to disk before it is
 * stored in the dictionary. CheckCacheIntegrityOfSubfolder tells whether one subdirectory's entry
 * in its parent's cache still matches the disk, and drops the in-memory cache when it does not. A
 * snapshot stamped with a different engine build string is discarded on load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DentalConfig.Utils.FileUtils;

/// <summary>
/// Marked serializable so BinaryFormatter can write the whole snapshot graph; reading is limited by
/// CacheTypesBinder further down.
/// </summary>
[Serializable()]
public class FileContentInSubdirectoriesCache : FileContentInSubdirectoriesCacheDirectoryEntry
{
    /// <summary>
    /// OpenOrCreate stamps this just before writing the file, and Open discards any loaded snapshot
    /// whose value differs from the current build string, so every build change forces a rebuild.
    /// </summary>
    public string EngineBuildString;

    /// <summary>
    /// Not serialized, so a snapshot read from disk always has false here. OpenOrCreate sets it to
    /// true only when it builds or reloads content, so false tells the caller the snapshot came
    /// unchanged from the file.
    /// </summary>
    [NonSerialized()]
    public bool JustRefreshed;

    /// <summary>
    /// Hands every argument to the base scan, with null for two base parameters. The shown code
    /// creates instances only in OpenOrCreate: with loadContent true for a full build, and with
    /// false for a header-only scan used to compare times.
    /// </summary>
    protected FileContentInSubdirectoriesCache(string Fullname, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false, int decodePixelWidth = 0) : base(Fullname, loadContent, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, null, dontLookForChangedFiles, dontLookForChangedFolders, null, decodePixelWidth)
    {
    }

    // Checks whether a cached version of the folder exists and if it does / is fully in sync
    public static bool CheckCacheIntegrityOfSubfolder(string subdirectoryPath, string fullCacheFileName, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null)
    {
        // Only the three exception types caught below become false plus a session event; any other
        // exception reaches the caller. A DirectoryNotFoundException is an IOException, so a
        // missing directory also gives false.
        try
        {
            // Trace level above 2 turns on the detailed messages; the message for a stale cache
            // further down is written at every level.
            var DebugFileContentInSubdirectoriesCacheOutput = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 2;

            if (DebugFileContentInSubdirectoriesCacheOutput)
                Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolder(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ")");

            var TotalCachingWatch = new System.Diagnostics.Stopwatch();
            TotalCachingWatch.Start();

            // The same build string that OpenOrCreate stamps into the file. When the metadata is
            // empty it falls back to the entry assembly's build number, e.g. build 412 gives
            // "Engine build 412", so Open rejects files written by another build.
            var EngineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
            if (string.IsNullOrEmpty(EngineBuildString)) EngineBuildString = "Engine build " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;

            // the directory actually contains the cache
            var directoryName = Directory.GetParent(subdirectoryPath).FullName;

            FileContentInSubdirectoriesCache cache;
            // The lock covers both the lookup and the disk read, so concurrent checks read one at
            // a time. A cache read from disk here is used only for this check; it is not added to
            // _loadedCaches, which only OpenOrCreate fills.
            lock (_loadedCaches)
            {
                if (!_loadedCaches.TryGetValue(fullCacheFileName, out cache))
                    cache = Open(directoryName, fullCacheFileName, EngineBuildString);
            }
            // Open returns null for a missing or unreadable file and for a build string mismatch,
            // so each of these counts as out of sync.
            if (cache == null)
                return false;

            // Matching is by exact FullName string, so a path spelled differently from the stored
            // one (another case or a trailing separator) finds no entry and is treated as stale.
            var oldDir = cache.Directories.FirstOrDefault(dc => dc.FullName == subdirectoryPath);
            // loadContent is false, so this scan reads only directory and file header information,
            // enough for the time comparison without loading content.
            var directoryRequestedCacheEntry = new FileContentInSubdirectoriesCacheDirectoryEntry(subdirectoryPath, false, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector);

            if (oldDir == null || directoryRequestedCacheEntry.DidDirectoryOrFileTimesChange(oldDir))
            {
                TotalCachingWatch.Stop();
                // Written regardless of the trace level, unlike the success message below, so
                // stale caches always show up in the trace.
                Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFoundInvalidOldCache(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", " + TotalCachingWatch.ElapsedMilliseconds.ToString() + "ms )");

                // Drops the stale object so a later check here reads the file again instead of
                // reusing it; the file itself is left on disk.
                lock (_loadedCaches)
                {
                    if (_loadedCaches.ContainsKey(fullCacheFileName))
                    {
                        // delete in memory cache
                        _loadedCaches.Remove(fullCacheFileName);
                    }
                }
                return false;
            }
            else
            {
                TotalCachingWatch.Stop();
                if (DebugFileContentInSubdirectoriesCacheOutput)
                    Trace.WriteLine("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFoundValidOldCache(DirectoryName=" + subdirectoryPath + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", " + TotalCachingWatch.ElapsedMilliseconds.ToString() + "ms )");

                return true;
            }
        }
        catch (CacheInvalidException)
        {
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:CacheInvalidException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
            return false;
        }
        catch (IOException)
        {
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:IOException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolderFailed(Reason:UnauthorizedAccessException, DirectoryName = " + subdirectoryPath + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + ")");
            return false;
        }
    }

    /// <summary>
    /// Removes only the file; any entry for it in _loadedCaches stays, so
    /// CheckCacheIntegrityOfSubfolder can still find that object in memory. An empty name or a
    /// missing file does nothing, and IO or access errors are recorded as session events, not
    /// thrown.
    /// </summary>
    public static void Delete(string fullCacheFileName)
    {
        try
        {
            if (!string.IsNullOrEmpty(fullCacheFileName) && File.Exists(fullCacheFileName))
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

    // caches all loaded caches
    static readonly Dictionary<string, FileContentInSubdirectoriesCache> _loadedCaches = new();

    // Binds only the types the cache writes. Any other type in a cache file throws, so Open
    // treats the file as invalid and the cache is built anew.
    private sealed class CacheTypesBinder : System.Runtime.Serialization.SerializationBinder
    {
        /// <summary>
        /// Only these six types may appear in a cache file. BindToType matches on the type's
        /// FullName alone and does not look at assemblyName.
        /// </summary>
        static readonly Type[] _cacheTypes = { typeof(FileContentInSubdirectoriesCache), typeof(FileContentInSubdirectoriesCacheDirectoryEntry), typeof(FileContentInSubdirectoriesCacheFileEntry), typeof(FileContentInSubdirectoriesCachePreviewFileEntry), typeof(List<FileContentInSubdirectoriesCacheDirectoryEntry>), typeof(List<FileContentInSubdirectoriesCacheFileEntry>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            return _cacheTypes.FirstOrDefault(t => t.FullName == typeName) ?? throw new System.Runtime.Serialization.SerializationException("FileContentInSubdirectoriesCache: type not allowed in the cache file (" + typeName + ")");
        }
    }

    /// <summary>
    /// Returns null when the name is empty, the file is missing, the stored build string differs,
    /// or reading fails. On failure it also deletes the file and the in-memory entry, so the next
    /// OpenOrCreate builds a new snapshot.
    /// </summary>
    private static FileContentInSubdirectoriesCache Open(string directoryName, string fullCacheFileName, string EngineBuildString)
    {
        // Open logs its load timing from trace level 2 upward, one level lower than the detailed
        // messages elsewhere.
        var DebugFileContentInSubdirectoriesCacheOutput = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 1;

        FileContentInSubdirectoriesCache Result = null;

        if (!string.IsNullOrEmpty(fullCacheFileName) && File.Exists(fullCacheFileName))
        {
            try
            {
                // FTWatch4Test
                var DiskLoadWatch = new System.Diagnostics.Stopwatch();
                DiskLoadWatch.Start();

                // Simple assembly style and the restricting binder together decide which stored
                // type names resolve; a name outside the allowed list throws, and the catch below
                // handles it.
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bIn = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple, Binder = new CacheTypesBinder() };
                // FileShare.ReadWrite lets the file be opened even while other handles have it
                // open for reading or writing. The Decompress mode must match the Deflate
                // compression used when OpenOrCreate writes the file.
                using (Stream fStream = new FileStream(fullCacheFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (System.IO.Compression.DeflateStream decompressionStream = new System.IO.Compression.DeflateStream(fStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    // A graph whose root is another allowed type fails this cast, and the catch
                    // below handles it like any other read error.
                    Result = (FileContentInSubdirectoriesCache)bIn.Deserialize(decompressionStream);

                    // recreate cache if engine build string does not match
                    if (!string.Equals(EngineBuildString, Result.EngineBuildString))
                        Result = null;
                }
                DiskLoadWatch.Stop();

                if (DebugFileContentInSubdirectoriesCacheOutput)
                    Trace.WriteLine("FileContentInSubdirectoriesCache.Open(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", LoadCacheFileExecutionTime=" + DiskLoadWatch.ElapsedMilliseconds.ToString() + "ms)");
            }
            catch (Exception e)
            {
                // Every kind of read failure lands here: corrupt data, a disallowed type, or a
                // failed cast. The error is reported before the cleanup.
                Trace.WriteLine("FileContentInSubdirectoriesCache.OpenFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", " + e.Message + ")");
                ErrorReporting.HandleException(e, true);
                // Errors while deleting the file or clearing the dictionary entry are ignored, so
                // Open still returns null and never throws from here.
                try
                {
                    File.Delete(fullCacheFileName);

                    lock (_loadedCaches)
                    {
                        if (_loadedCaches.ContainsKey(fullCacheFileName))
                        {
                            // delete in memory cache
                            _loadedCaches.Remove(fullCacheFileName);
                        }
                    }
                }
                catch (Exception)
                {
                    // Nothing we can do here
                }
            }
        }
        else if (DebugFileContentInSubdirectoriesCacheOutput)
            Trace.WriteLine("FileContentInSubdirectoriesCache.OpenCacheFileNotFound(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ")");

        return Result;
    }

    /// <summary>
    /// Returns the snapshot for directoryName, or null when the directory is missing, the old file
    /// cannot be removed, or writing fails. The flags decide how much is checked: with both set, an
    /// existing snapshot is returned without scanning. With one set, any change forces a full
    /// rebuild; with neither set, changed times reuse the header scan and load its content.
    /// </summary>
    public static FileContentInSubdirectoriesCache OpenOrCreate(string directoryName, string fullCacheFileName, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false, int decodePixelWidth = 0)
    {
        try
        {
            // Computed the same way as in CheckCacheIntegrityOfSubfolder, so both methods accept
            // the same files.
            var engineBuildString = ErrorReporting.GetMetaData("EngineBuildString");
            if (string.IsNullOrEmpty(engineBuildString)) engineBuildString = "Engine build " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Build;

            // FTWatch4Test
            var TotalCachingWatch = new System.Diagnostics.Stopwatch();
            TotalCachingWatch.Start();

            var DebugFileContentInSubdirectoriesCacheOutput = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 2;
            // Level above 0 enables the high-level messages (new cache, writing, total time); the
            // detailed ones need a level above 2.
            var DebugFileContentInSubdirectoriesCacheHighLevelOutput = ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 0;

            // FTWatch4Test
            if (DebugFileContentInSubdirectoriesCacheOutput)
                Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreate(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

            // Make sure we have a good content snapshot
            var oldCacheInstance = Open(directoryName, fullCacheFileName, engineBuildString);


            // writeCachedVersion turns true only when new content was built, so an unchanged
            // snapshot is never rewritten to disk.
            FileContentInSubdirectoriesCache Result = null;
            var writeCachedVersion = false;

            if (oldCacheInstance == null)
            {
                if (DebugFileContentInSubdirectoriesCacheHighLevelOutput)
                    Trace.WriteLine("FileContentInSubdirectoriesCache.OpenFailedCreatingNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                // The DirectoryNotFoundException is an IOException, so the catch at the end turns
                // it into a session event and a null result.
                if (!Directory.Exists(Path.GetFullPath(directoryName)))
                    throw (new DirectoryNotFoundException());

                // A full build always passes false for both change flags, whatever the caller
                // asked for, so the new snapshot covers the whole tree.
                Result = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false, decodePixelWidth);
                writeCachedVersion = true;
                Result.JustRefreshed = true;
            }
            else
            {
                // we have a cached version - either from disk or from memory
                if (dontLookForChangedFiles & dontLookForChangedFolders)
                {
                    if (DebugFileContentInSubdirectoriesCacheOutput)
                        Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringAnyChanges(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                    Result = oldCacheInstance;
                }
                else
                {
                    if (!Directory.Exists(Path.GetFullPath(directoryName)))
                        throw (new DirectoryNotFoundException());

                    if (DebugFileContentInSubdirectoriesCacheOutput)
                        Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringCheckingForChanges(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                    // Lets see whether any changes need to be applied
                    // This call will only load the header information of the directories and files, but not the content files
                    var currentCacheInstance = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), false, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, dontLookForChangedFiles, dontLookForChangedFolders, decodePixelWidth);

                    // Compares the fresh header scan with the loaded snapshot. For example, one
                    // file edited since the last write, with neither flag set, reuses this scan
                    // and loads its content. With either flag set, the same edit leads to a full
                    // rebuild.
                    if (currentCacheInstance.DidDirectoryOrFileTimesChange(oldCacheInstance))
                    {
                        oldCacheInstance = null;

                        // The scan was built with the caller's flags and so skipped some checks;
                        // it is not reused, and a full scan with content replaces it instead.
                        if (dontLookForChangedFolders | dontLookForChangedFiles)
                        {
                            if (DebugFileContentInSubdirectoriesCacheOutput)
                                Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededCheckingForChangesFailedTriggerFullRefresh(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                            Result = new FileContentInSubdirectoriesCache(Path.GetFullPath(directoryName), true, fileExtensionsForCache, DirectoryDepth, fileOrDirectorySelector, false, false, decodePixelWidth);
                            Result.JustRefreshed = true;
                        }
                        else
                        {

                            // FTWatch
                            var LoadContentWatch = new System.Diagnostics.Stopwatch();
                            LoadContentWatch.Start();
                            // The scan already holds current header information, so only content
                            // is added here, which saves a second walk of the tree.
                            currentCacheInstance.LoadContentNow();
                            LoadContentWatch.Stop();

                            if (DebugFileContentInSubdirectoriesCacheOutput)
                                Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededCheckingForChangesUsesVerifiedResult(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", LoadContentExecutionTime=" + LoadContentWatch.ElapsedMilliseconds.ToString() + "ms)");

                            Result = currentCacheInstance;
                            Result.JustRefreshed = true;
                        }
                        writeCachedVersion = true;
                    }
                    else
                    {
                        // nothing to do...
                        if (DebugFileContentInSubdirectoriesCacheOutput)
                            Trace.WriteLine("FileContentInSubdirectoriesCache.OpenSucceededIgnoringCheckingForChangesAllFine(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                        // Nothing changed, so the loaded snapshot is returned with JustRefreshed
                        // false and no file is written.
                        Result = oldCacheInstance;
                    }
                }
            }


            // write serialized file to disk
            if (writeCachedVersion && !string.IsNullOrEmpty(fullCacheFileName))
            {
                // Writing needs both a new snapshot and a non-empty cache file name; otherwise the
                // result lives only in memory and the dictionary.
                if (DebugFileContentInSubdirectoriesCacheHighLevelOutput)
                    Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");

                try
                {
                    // The old file and its in-memory entry are removed before writing. If the
                    // delete fails, the method returns null even though a valid new snapshot was
                    // built.
                    if (File.Exists(fullCacheFileName))
                    {
                        File.Delete(fullCacheFileName);
                    }

                    lock (_loadedCaches)
                    {
                        if (_loadedCaches.ContainsKey(fullCacheFileName))
                        {
                            // delete in memory cache
                            _loadedCaches.Remove(fullCacheFileName);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCacheErrorDeleteFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                    ErrorReporting.HandleException(new IOException("FileContentInSubdirectoriesCache.WriteingNewCacheDeleteOldFailed(" + fullCacheFileName + ")", e), true);

                    lock (_loadedCaches)
                    {
                        if (_loadedCaches.ContainsKey(fullCacheFileName))
                        {
                            // delete in memory cache
                            _loadedCaches.Remove(fullCacheFileName);
                        }
                    }

                    return null;
                }

                try
                {
                    // FTWatch
                    Result.EngineBuildString = engineBuildString;

                    // FTWatch4Test
                    var DiskWriteWatch = new System.Diagnostics.Stopwatch();
                    DiskWriteWatch.Start();

                    // The build string was stamped just before this, so Open accepts the new file
                    // only while the build string stays the same. This writer has no binder; only
                    // reading goes through CacheTypesBinder.
                    var bOut = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };

                    // Creates the cache folder on first use, so a fresh FileCacheDirectory needs
                    // no setup.
                    if (!Directory.Exists(Path.GetDirectoryName(fullCacheFileName)))
                        Directory.CreateDirectory(Path.GetDirectoryName(fullCacheFileName));

                    // FileMode.Create truncates any existing file. CompressionLevel.Optimal pairs
                    // with the Decompress mode in Open, since both use the same Deflate format.
                    using (Stream fStream = new FileStream(fullCacheFileName, FileMode.Create))
                    using (System.IO.Compression.DeflateStream compressionStream = new System.IO.Compression.DeflateStream(fStream, System.IO.Compression.CompressionLevel.Optimal))
                    {
                        bOut.Serialize(compressionStream, Result);
                    }

                    DiskWriteWatch.Stop();

                    if (DebugFileContentInSubdirectoriesCacheOutput)
                        Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreateWriteNewCache(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", WriteExecutionTime=" + DiskWriteWatch.ElapsedMilliseconds.ToString() + "ms)");
                }
                catch (Exception e)
                {
                    Trace.WriteLine("FileContentInSubdirectoriesCache.WriteingNewCacheErrorSerializationFailed(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                    // A failed serialization also returns null rather than the built snapshot, and
                    // any stale in-memory entry is dropped below.
                    ErrorReporting.HandleException(e, true);

                    lock (_loadedCaches)
                    {
                        if (_loadedCaches.ContainsKey(fullCacheFileName))
                        {
                            // delete in memory cache
                            _loadedCaches.Remove(fullCacheFileName);
                        }
                    }

                    return null;
                }
            }

            TotalCachingWatch.Stop();

            if (DebugFileContentInSubdirectoriesCacheHighLevelOutput)
                Trace.WriteLine("FileContentInSubdirectoriesCache.OpenOrCreate(DirectoryName=" + directoryName + ", FullCacheFileName=" + fullCacheFileName + ", FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + " ,DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime:" + TotalCachingWatch.ElapsedMilliseconds.ToString() + "ms)");

            lock (_loadedCaches)
            {
                // Replaces the entry on every success, including an unchanged snapshot just read
                // from disk; CheckCacheIntegrityOfSubfolder looks here before going to disk.
                _loadedCaches[fullCacheFileName] = Result; // update dictionary in case it was loaded from disk
            }

            return Result;
        }
        catch (CacheInvalidException)
        {
            // Each of the three caught failures records a session event and returns null, so
            // callers test for null instead of catching exceptions.
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:CacheInvalidException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
            return null;
        }
        catch (IOException)
        {
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:IOException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
            return null;
        }
        catch (UnauthorizedAccessException)
        {
            ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Reason:UnauthorizedAccessException, DirectoryName = " + directoryName + ", FullCacheFileName = " + fullCacheFileName + ", FileExtensionsForCache = " + (fileExtensionsForCache != null ? string.Join("; ", fileExtensionsForCache) : "") + ", DirectoryDepth = " + DirectoryDepth.ToString() + " ,DontLookForChangedFiles = " + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders = " + dontLookForChangedFolders.ToString() + ")");
            return null;
        }
    }

    /// <summary>
    /// Joins the prefix and the app directory hash under the configured cache folder; for example,
    /// prefix "images" gives images-&lt;AppDirHashMD5&gt;.cache inside FileCacheDirectory.
    /// </summary>
    public static string GenerateStandardCacheFullFileName(string cacheFilePrefix)
    {
        string cacheFileName = cacheFilePrefix + "-" + ConfigBase.ApplicationSettings.AppDirHashMD5 + ".cache";
        return Path.Combine(ConfigBase.ApplicationSettings.FileCacheDirectory, cacheFileName);
    }
}
