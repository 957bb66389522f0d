/*
 * Builds an in-memory tree that mirrors a directory down to a given depth, with directory entries
 * holding child directory entries and file entries. A file entry holds either raw bytes, a PNG
 * re-encoding of a decoded preview, or a resized image from IResizedImageCacheService; resized
 * images are deduplicated by content hash through a HashSet shared across the whole tree.
 * Construction scans first and creates every child with loadContent false, then the root loads the
 * content of the whole subtree, optionally running subdirectories in parallel.
 * DidDirectoryOrFileTimesChange walks two trees side by side, comparing paths, timestamps, depth
 * and child lists in order, to tell whether a stored tree is stale. Entries are [Serializable],
 * while the FileInfo, DirectoryInfo, decoded bitmap and shared hash set are not serialized.
 */
using DentalConfig.Ioc;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace DentalConfig.Utils.FileUtils
{

    /// <summary>
    /// Cache all files and read them in the background to avoid slow loading later on when the file is accessed.
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheEntry
    {
        /// <summary>
        /// Reported through ProgressCallbackDelegate; the directory constructor and loader below
        /// raise only CreatingNewCacheFolderEntry and CreatingNewCacheFolderContentEntry.
        /// </summary>
        public enum ProgressStatus
        {
            Unknown = 0,
            OpeningCache,
            CacheNotFound,
            CacheLoadingFailed,
            LoadedCache,
            CreatingNewCache,
            CreatingNewCacheFolderEntry,
            CreatingNewCacheFolderContentEntry
        }

        /// <summary>
        /// The step arguments mean different things per status. For CreatingNewCacheFolderEntry the
        /// call passes 0 and the running index of the subdirectory. For
        /// CreatingNewCacheFolderContentEntry it passes the count of finished subdirectories and
        /// their total, e.g. (1,3), (2,3), (3,3) for three subdirectories.
        /// </summary>
        public delegate void ProgressCallbackDelegate(ProgressStatus status, string fullCacheFileName, int currentStep, int totalSteps);

        /// <summary>
        /// Path compared with string.Equals, which is ordinal and case-sensitive, so "C:\A" and
        /// "c:\a" count as different entries.
        /// </summary>
        public string FullName;
        public string Name => (FullName != null) ? Path.GetFileName(FullName) : null;
        /// <summary>
        /// UTC times set by the subclass constructors; if either stays null, every comparison
        /// involving this entry reports a change.
        /// </summary>
        public DateTime? LastWriteTime = null;
        public DateTime? CreateTime = null;

        public FileContentInSubdirectoriesCacheEntry()
        {
        }

        public FileContentInSubdirectoriesCacheEntry(string FullName)
        {
            this.FullName = FullName;
        }

        /// <summary>
        /// Does nothing here; subclasses override it, and it is internal so a directory entry can
        /// load its children.
        /// </summary>
        protected internal virtual void LoadContentNow()
        {
        }

        /// <summary>
        /// Check if the time changed or the directory content has changed (same count of cache entries)
        /// </summary>
        public virtual bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            // A null entry or one of a different runtime type makes the whole comparison throw. A
            // preview entry compared with a plain file entry at the same position therefore throws
            // instead of returning true.
            if (otherEntry == null || this.GetType() != otherEntry.GetType())
            {
                throw new CacheInvalidException((string)null);
            }

            if (!string.Equals(this.FullName, otherEntry.FullName))
            {
                return true;
            }

            // A missing timestamp on either side counts as a change, so entries whose constructor
            // failed before reading the times never match.
            if (!this.LastWriteTime.HasValue || !otherEntry.LastWriteTime.HasValue || this.LastWriteTime != otherEntry.LastWriteTime
                || !this.CreateTime.HasValue || !otherEntry.CreateTime.HasValue || this.CreateTime != otherEntry.CreateTime)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Cache only preview of pictures or the file itself
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheResizedImageFileEntry : FileContentInSubdirectoriesCacheFileEntry
    {
        /// <summary>
        /// Target width handed to the resize service.
        /// </summary>
        private int _width;
        /// <summary>
        /// Hash reported by the service; it is set back to null when a load fails but still returns
        /// an image key.
        /// </summary>
        private string _fileContentHash;
        private string _imageKey;
        private bool _isNewFile;

        /// <summary>
        /// One set is shared by all resized entries of one tree build. It is not serialized, so
        /// after deserialization it is null and every reload counts as a new file.
        /// </summary>
        [NonSerialized]
        private HashSet<string> _seenFileContentCache;

        public FileContentInSubdirectoriesCacheResizedImageFileEntry() : base()
        {
        }

        /// <summary>
        /// The base is called with loadContent false so it does not read raw bytes; loading happens
        /// here after _width and the shared set are stored, because LoadContentNow needs both.
        /// </summary>
        public FileContentInSubdirectoriesCacheResizedImageFileEntry(string FullName, bool loadContent, int width, HashSet<string> seenFileContentHashCache, FileInfo fi = null) : base(FullName, false, fi)
        {
            _seenFileContentCache = seenFileContentHashCache;
            _width = width;
            if (loadContent)
            {
                try
                {
                    this.LoadContentNow();
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, true);
                }
            }
        }

        public int Width => _width;

        public string FileContentHash => _fileContentHash;

        public string ImageKey => _imageKey;

        public bool IsNewFile => _isNewFile;

        /// <summary>
        /// Only the first entry with a given content hash keeps the bytes. For identical a.jpg and
        /// b.jpg, a.jpg finds hash H unseen, stores FileContent, adds H and gets IsNewFile true.
        /// b.jpg then finds H and keeps only the hash and key, with FileContent null and IsNewFile
        /// false.
        /// </summary>
        protected internal override void LoadContentNow()
        {
            // The resize call runs before the lock is taken, so resizing on several threads is not
            // serialized by the shared set.
            CacheResizedImageResult img = DependencyLocator.GetDependency<IResizedImageCacheService>().CacheResizedImage(this.FullName, _width);

            if (_seenFileContentCache != null)
            {
                // The lock is on the shared set itself because subdirectories may load
                // concurrently under Parallel.ForEach.
                Monitor.Enter(_seenFileContentCache);
            }

            // The matching Monitor.Exit sits in this action, which is tied to the using block so
            // the exit follows the early return too.
            using (DisposableAction syncObj = new DisposableAction(() =>
            {
                if (_seenFileContentCache != null)
                {
                    Monitor.Exit(_seenFileContentCache);
                }
            }, null))
            {

                // A file is new when there is no shared set, no hash, or a hash not seen before.
                bool fileIsNew = _seenFileContentCache == null || string.IsNullOrWhiteSpace(img?.FileContentHash) || !_seenFileContentCache.Contains(img.FileContentHash);

                // The load fails on a null result, on a new file with empty content, or on a
                // missing hash or key. A duplicate with empty content is not a failure because its
                // bytes are not kept.
                if (img == null || fileIsNew && (img.FileContent == null || img.FileContent.Length == 0) || string.IsNullOrWhiteSpace(img.FileContentHash) || string.IsNullOrWhiteSpace(img.CacheImageKey))
                {
                    // Above 999 the failure is reported as an exception, from 1 to 999 only as a
                    // session event, and at 0 or below not at all.
                    if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 999)
                    {
                        ErrorReporting.HandleException(new InvalidOperationException($"FileContentInSubdirectoriesCacheResizedImageFileEntry.LoadContentNowFailed(FullName={this.FullName}, Width={_width}, FileContentHash={img?.FileContentHash}, CacheImageKey={img?.CacheImageKey}, FileContentLength={img?.FileContent?.Length}"), false);
                    }
                    else if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 0)
                    {
                        ErrorReporting.AddSessionEvent($"FileContentInSubdirectoriesCacheResizedImageFileEntry.LoadContentNowFailed(FullName={this.FullName}, Width={_width}, FileContentHash={img?.FileContentHash}, CacheImageKey={img?.CacheImageKey}, FileContentLength={img?.FileContent?.Length}");
                    }

                    // With a usable key, the key is kept and the hash, content and new flag are
                    // cleared; with no key, all fields keep their earlier values.
                    if (img != null && !string.IsNullOrWhiteSpace(img.CacheImageKey))
                    {
                        _imageKey = img.CacheImageKey;
                        _fileContentHash = null;
                        this.FileContent = null;
                        _isNewFile = false;
                    }
                    return;
                }

                // Only new files store the bytes and register their hash.
                if (fileIsNew)
                {
                    this.FileContent = img.FileContent;
                    _seenFileContentCache?.Add(img.FileContentHash);
                }
                _fileContentHash = img.FileContentHash;
                _imageKey = img.CacheImageKey;
                _isNewFile = fileIsNew;
            }

        }
    }

    /// <summary>
    /// Cache only preview of pictures or the file itself
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCachePreviewFileEntry : FileContentInSubdirectoriesCacheFileEntry
    {
        /// <summary>
        /// The decoded, frozen image. It is not serialized, so after deserialization only the PNG
        /// bytes in FileContent remain.
        /// </summary>
        [NonSerialized]
        public BitmapSource FileContentAsBitmapSource;
        /// <summary>
        /// A value of 0 makes BitmapImage decode at the image's own width.
        /// </summary>
        public int _decodePixelWidth;

        public FileContentInSubdirectoriesCachePreviewFileEntry() : base()
        {
        }

        /// <summary>
        /// Same pattern as the resized entry: the base does not load, and this constructor loads
        /// after the width is stored.
        /// </summary>
        public FileContentInSubdirectoriesCachePreviewFileEntry(string FullName, bool loadContent, FileInfo fi = null, int decodePixelWidth = 0) : base(FullName, false, fi)
        {
            _decodePixelWidth = decodePixelWidth;
            if (loadContent)
            {
                try
                {
                    this.LoadContentNow();
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, true);
                }
            }
        }

        /// <summary>
        /// Decodes the file, keeps the frozen bitmap, and stores a PNG re-encoding in FileContent,
        /// so the bytes differ from the original file.
        /// </summary>
        protected internal override void LoadContentNow()
        {
            var bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            bitmapImage.DecodePixelWidth = this._decodePixelWidth;
            // new Uri needs an absolute path; a relative FullName throws UriFormatException here.
            bitmapImage.UriSource = new Uri(this.FullName);
            // bitmapImage.UriSource instead of bitmapImage.StreamSource used to resolve ssues with incorrect aspect ratios (https://developercommunity.visualstudio.com/t/wpf-stream-bound-bitmapimage-fails-to-honor-aspec/1412681)
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards.
            bitmapImage.EndInit();
            // Freezing makes the bitmap usable from threads other than the one that created it,
            // which matters when loads run in parallel workers.
            bitmapImage.Freeze();
            FileContentAsBitmapSource = bitmapImage;
            /// Convert BitmapImage directly to byte array
            FileContent = toByteArray(bitmapImage);
        }

        /// <summary>
        /// Encodes the image as a single PNG frame; returns null for a null image or on any encoder
        /// failure.
        /// </summary>
        private byte[] toByteArray(BitmapImage image)
        {
            if (image == null) return null;
            try
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var stream = new System.IO.MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }
            catch
            {
                // wenn es nicht als bytearray abrufbar ist muss es entsprechend in aufrufenden Funktionen abgehandelt werden
            }
            return null;
        }
    }

    /// <summary>
    /// Cache only preview of pictures or the file itself
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheFileEntry : FileContentInSubdirectoriesCacheEntry
    {
        [NonSerialized]
        private FileInfo _fi;

        /// <summary>
        /// Raw file bytes for plain entries, PNG bytes for previews, and resized bytes for the
        /// first-seen resized images; null until loaded or after a failed load.
        /// </summary>
        public byte[] FileContent;

        /// <summary>
        /// Check if the time changed or the directory content has changed (same count of cache entries)
        /// </summary>
        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            // The result is the base result, so file contents are never compared, only path and
            // timestamps.
            if (base.DidDirectoryOrFileTimesChange(otherEntry))
            {
                return true;
            }

            return false;
        }

        public MemoryStream GetStream()
        {
            // Throws when FileContent is null, i.e. for unloaded entries and for resized
            // duplicates.
            return new MemoryStream(this.FileContent);
        }

        public FileContentInSubdirectoriesCacheFileEntry() : base()
        {
        }
        /// <summary>
        /// Derived classes pass loadContent false here and load the content themselves.
        /// </summary>
        public FileContentInSubdirectoriesCacheFileEntry(string FullName, bool loadContent, FileInfo fi = null) : base(FullName)
        {
            try
            {
                // Important to first load the FileInfo to avoid accessing the disk multiple times
                if (fi == null)
                {
                    _fi = new FileInfo(FullName);
                }
                else
                {
                    _fi = fi;
                }
                // A missing file still yields timestamps, but its content is not loaded because of
                // the Exists check below.
                this.LastWriteTime = _fi.LastWriteTimeUtc;
                this.CreateTime = _fi.CreationTimeUtc;

                if (loadContent && _fi.Exists)
                {
                    this.LoadContentNow();
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, and the entry keeps whatever it held before the failure.
                ErrorReporting.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Reads the whole file; exceptions go to the caller, and the directory loader does not
        /// catch them.
        /// </summary>
        protected internal override void LoadContentNow()
        {
            this.FileContent = File.ReadAllBytes(this.FullName);
        }
    }

    /// <summary>
    /// Cache all files and read them in the background to avoid slow loading later on when the file is accessed.
    /// </summary>
    [Serializable]
    public class FileContentInSubdirectoriesCacheDirectoryEntry : FileContentInSubdirectoriesCacheEntry
    {
        [NonSerialized]
        private DirectoryInfo _di;

        /// <summary>
        /// Set to null when dontLookForChangedFolders is true, and left empty when the depth is 0
        /// or less.
        /// </summary>
        public List<FileContentInSubdirectoriesCacheDirectoryEntry> Directories = new List<FileContentInSubdirectoriesCacheDirectoryEntry>();
        /// <summary>
        /// Set to null when dontLookForChangedFiles is true.
        /// </summary>
        public List<FileContentInSubdirectoriesCacheFileEntry> Files = new List<FileContentInSubdirectoriesCacheFileEntry>();

        /// <summary>
        /// Remaining depth this entry was scanned with; null makes the comparison report a change.
        /// </summary>
        public int? AllowedDirectoryDepth = null;

        /// <summary>
        /// Count of finished subdirectory loads; workers only ever increase it, with Interlocked.
        /// </summary>
        private int _DirectoryContentLoaded;

        /// <summary>
        /// Check if the time changed or the directory content has changed (same count of cache entries)
        /// </summary>
        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            if (base.DidDirectoryOrFileTimesChange(otherEntry))
            {
                return true;
            }

            // This cast is safe because the base check throws for a different type.
            var otherDir = otherEntry as FileContentInSubdirectoriesCacheDirectoryEntry;

            // The depth must match exactly, so a tree scanned with depth 2 counts as changed
            // against one scanned with depth 3.
            if (!otherDir.AllowedDirectoryDepth.HasValue || !this.AllowedDirectoryDepth.HasValue || otherDir.AllowedDirectoryDepth != this.AllowedDirectoryDepth)
            {
                return true;
            }

            // Children are compared by index, so the same subdirectories listed in a different
            // order count as a change. When this side's list is null, subdirectories are not
            // compared at all.
            if (this.Directories != null)
            {
                if (otherDir.Directories == null || otherDir.Directories.Count != this.Directories.Count)
                {
                    return true;
                }
                for (int i = 0; i < this.Directories.Count; i++)
                {
                    if (this.Directories[i].DidDirectoryOrFileTimesChange(otherDir.Directories[i]))
                    {
                        return true;
                    }
                }
            }
            if (this.Files != null)
            {
                if (otherDir.Files == null || otherDir.Files.Count != this.Files.Count)
                {
                    return true;
                }
                for (int i = 0; i < this.Files.Count; i++)
                {
                    if (this.Files[i].DidDirectoryOrFileTimesChange(otherDir.Files[i]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans one directory: it reads the timestamps, recurses into the selected subdirectories
        /// with depth minus one and loadContent false, collects the file entries, and finally, if
        /// asked, loads the content of the whole subtree. With DirectoryDepth 1, the root scans its
        /// subdirectories at depth 0, and those list their files but no further subdirectories.
        /// Children receive this entry as generatingParent but no progress callback.
        /// </summary>
        public FileContentInSubdirectoriesCacheDirectoryEntry(string FullName, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, HashSet<string> seenFileContentHashCache, Func<string, bool, bool> fileOrDirectorySelector = null, DirectoryInfo di = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false, FileContentInSubdirectoriesCacheDirectoryEntry generatingParent = null, int decodePixelWidth = 0, int? resizeImagesToWidth = null, ProgressCallbackDelegate progressCallback = null) : base(FullName)
        {
            // Levels 1 and 2 trace only a root that loads content, level 3 traces only a root, and
            // higher levels trace every directory.
            bool logTrace = false;
            if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 0)
            {
                if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel <= 2)
                {
                    logTrace = generatingParent == null && loadContent;
                }
                else if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel == 3)
                {
                    logTrace = generatingParent == null;
                }
                else
                {
                    logTrace = true;
                }
            }

            try
            {
                if (logTrace)
                {
                    Trace.WriteLine("FileContentInSubdirectoriesCache.Constructing(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ")");
                }
                if (di == null)
                {
                    _di = new DirectoryInfo(FullName);
                }
                else
                {
                    _di = di;
                }
                this.LastWriteTime = _di.LastWriteTimeUtc;
                this.CreateTime = _di.CreationTimeUtc;
                this.AllowedDirectoryDepth = DirectoryDepth;

                if (DirectoryDepth > 0)
                {
                    if (dontLookForChangedFolders)
                    {
                        this.Directories = null;
                    }
                    else
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();

                        int currentIndex = 0;

                        foreach (var di2 in _di.EnumerateDirectories())
                        {
                            string fullNameOfEntry = di2.FullName;

                            // The selector receives true for directories and false for files.
                            if (fileOrDirectorySelector == null || fileOrDirectorySelector(fullNameOfEntry, true))
                            {
                                if (progressCallback != null)
                                {
                                    // At the third selected subdirectory this reports
                                    // (CreatingNewCacheFolderEntry, FullName, 0, 2).
                                    progressCallback(ProgressStatus.CreatingNewCacheFolderEntry, FullName, 0, currentIndex);
                                }
                                // Children never load content themselves; the root loads the whole
                                // subtree once the scan is complete.
                                var cdi = new FileContentInSubdirectoriesCacheDirectoryEntry(fullNameOfEntry, false, fileExtensionsForCache, DirectoryDepth - 1, seenFileContentHashCache, fileOrDirectorySelector, di2, dontLookForChangedFiles, dontLookForChangedFolders, this, decodePixelWidth, resizeImagesToWidth);
                                Directories.Add(cdi);
                                currentIndex++;
                            }
                        }
                        sw.Stop();
                        if (logTrace)
                        {
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingDirectoriesFinished(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime:" + sw.ElapsedMilliseconds.ToString() + "ms)");
                        }
                    }
                }

                if (dontLookForChangedFiles)
                {
                    this.Files = null;
                }
                else
                {
                    // Patterns that start with a backslash name files relative to this directory:
                    // \config.xml becomes Path.Combine(FullName, "config.xml"). Only when every
                    // pattern is of this kind is the directory listing skipped.
                    bool wasFileExtensionCache = false;
                    if (fileExtensionsForCache != null && fileExtensionsForCache.Length > 0)
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();

                        wasFileExtensionCache = fileExtensionsForCache.All(fe => fe.StartsWith("\\"));

                        foreach (var fe in fileExtensionsForCache)
                        {
                            if (fe.StartsWith("\\"))
                            {
                                // Files named this way become plain file entries even when they
                                // are pictures.
                                var relativePathToFile = Path.Combine(this.FullName, fe.Substring(1));
                                var fi = new FileInfo(relativePathToFile);
                                if (fi.Exists)
                                {
                                    if (fileOrDirectorySelector == null || fileOrDirectorySelector(relativePathToFile, false))
                                    {
                                        var cfi = new FileContentInSubdirectoriesCacheFileEntry(relativePathToFile, false, fi);
                                        Files.Add(cfi);
                                    }
                                }
                            }
                        }
                        sw.Stop();
                        if (logTrace)
                        {
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingFileExtensionCacheFinished(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");
                        }
                    }

                    if (!wasFileExtensionCache)
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        foreach (var fi in _di.EnumerateFiles())
                        {
                            string fullNameOfEntry = fi.FullName;

                            if (fileOrDirectorySelector == null || fileOrDirectorySelector(fullNameOfEntry, false))
                            {
                                // Extensions are compared in lower case with the dot, such as
                                // ".png". A null list accepts all files, while an empty array
                                // accepts none.
                                if (fileExtensionsForCache == null || fileExtensionsForCache.Contains(Path.GetExtension(fullNameOfEntry).ToLowerInvariant()))
                                {
                                    // Pictures become resized entries when a resize width is
                                    // given, and preview entries otherwise.
                                    if (ExtensionManager.GetExtensionsForPictures().Contains(Path.GetExtension(fullNameOfEntry).ToLowerInvariant()))
                                    {
                                        if (resizeImagesToWidth != null)
                                        {
                                            this.Files.Add(new FileContentInSubdirectoriesCacheResizedImageFileEntry(fullNameOfEntry, false, resizeImagesToWidth ?? 0, seenFileContentHashCache, fi));
                                        }
                                        else
                                        {
                                            this.Files.Add(new FileContentInSubdirectoriesCachePreviewFileEntry(fullNameOfEntry, false, fi, decodePixelWidth));
                                        }
                                    }
                                    else
                                    {
                                        this.Files.Add(new FileContentInSubdirectoriesCacheFileEntry(fullNameOfEntry, false, fi));
                                    }
                                }
                            }
                        }
                        sw.Stop();
                        if (logTrace)
                        {
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingPreviewCacheFinished(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");
                        }
                    }

                    // Nothing is loaded when dontLookForChangedFiles is true, not even for
                    // subdirectories, because this block sits in the else branch.
                    if (loadContent)
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        this.LoadDirectoryContentNow(progressCallback);
                        sw.Stop();
                        // The root always traces its load time.
                        if (logTrace || generatingParent == null)
                        {
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingLoadContentNowFinished(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any scan error is traced and reported, and the entry keeps the partly filled
                // lists and timestamps.
                Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingError(FullCacheFileName=" + FullName + ", LoadContent=" + loadContent.ToString() + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "") + ", DirectoryDepth=" + DirectoryDepth.ToString() + ", DontLookForChangedFiles=" + dontLookForChangedFiles.ToString() + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString() + ") " + ex?.ToString());
                ErrorReporting.HandleException(ex, true);
            }
        }

        protected internal override void LoadContentNow()
        {
            this.LoadDirectoryContentNow();
        }

        /// <summary>
        /// Loads this directory's files one after another on the current thread, then each
        /// subdirectory recursively. Only completions of direct subdirectories are reported,
        /// because nested calls receive no callback.
        /// </summary>
        protected virtual void LoadDirectoryContentNow(ProgressCallbackDelegate progressCallback = null)
        {
            foreach (var cd in Files)
            {
                cd.LoadContentNow();
            }

            if (this.Directories == null)
            {
                return;
            }

            int nDirectoriesTotal = this.Directories.Count;

            // The counter rises after a subdirectory's whole subtree has loaded, so progress
            // counts completions in whatever order they finish.
            var cacheDirectoryHandler = (FileContentInSubdirectoriesCacheDirectoryEntry d, ParallelLoopState _) =>
            {
                d.LoadDirectoryContentNow();

                int parallelLoopCurrentState = Interlocked.Increment(ref _DirectoryContentLoaded);
                if (progressCallback != null)
                {
                    progressCallback(ProgressStatus.CreatingNewCacheFolderContentEntry, FullName, parallelLoopCurrentState, nDirectoriesTotal);
                }

            };

            // The thread limit applies to each Parallel.ForEach separately, and every subdirectory
            // load checks this setting again and may start its own parallel loop.
            if (ConfigBase.ApplicationSettings.FileContentInSubdirectoriesCache_UseMultiThreadingToCreateCache)
            {
                Parallel.ForEach(
                    this.Directories,
                    new ParallelOptions { MaxDegreeOfParallelism = ConfigBase.ApplicationSettings.FileContentInSubdirectoriesCache_MaxThreadCount },
                    new Action<FileContentInSubdirectoriesCacheDirectoryEntry, ParallelLoopState>(cacheDirectoryHandler)
                );
            }
            else
            {
                foreach (var cd in Directories)
                {
                    // The loop state is passed as null here because the handler does not use it.
                    cacheDirectoryHandler(cd, null);
                }
            }
        }
    }
}
