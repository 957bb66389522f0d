/*
 * Builds a serializable snapshot of a directory tree and later tells whether the disk has changed
 * since. A directory entry records its UTC write and creation times, then recursively builds child
 * directory entries down to a depth limit. It also builds file entries, filtered by a selector
 * callback and an extension list. Files may carry their raw bytes, and those whose extension is in
 * ExtensionManager.GetExtensionsForPictures() get a decoded bitmap plus PNG bytes. Content is read
 * during construction when loadContent is set, or later through LoadContentNow, which walks the
 * subtree; DidDirectoryOrFileTimesChange compares two snapshots node by node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DentalConfig.Utils.FileUtils
{
    /// <summary>
    /// Carries an optional object with the exception; the message constructor leaves ValidConfig
    /// null.
    /// </summary>
    public class CacheInvalidException : Exception
    {
        public object ValidConfig { get; set; }
        public CacheInvalidException(object validConfig)
            : base()
        {
            ValidConfig = validConfig;
        }
        public CacheInvalidException(string message)
            : base(message)
        {
            ValidConfig = null;
        }
    }

    [Serializable()]
    public class FileContentInSubdirectoriesCacheEntry
    {
        public string FullName;
        public string Name
        {
            get
            {
                // For a directory path without a trailing separator this yields the last folder
                // name.
                if (FullName != null) return Path.GetFileName(FullName);
                else return null;
            }
        }
        /// <summary>
        /// Both times stay null until a subclass constructor reads them from disk, and a null time
        /// always counts as a change.
        /// </summary>
        public DateTime? LastWriteTime = null;
        public DateTime? CreateTime = null;

        public FileContentInSubdirectoriesCacheEntry()
            : base()
        { }

        public FileContentInSubdirectoriesCacheEntry(string FullName)
            : this()
        {
            this.FullName = FullName;
        }
        /// <summary>
        /// Base entries have no content; file and directory subclasses override this, and a
        /// directory entry calls it on each child in its lists.
        /// </summary>
        protected internal virtual void LoadContentNow()
        {
        }

        public virtual bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            // Entries of different runtime types, e.g. a preview entry against a plain file entry
            // at the same list position, are treated as an invalid cache rather than as a change.
            if (otherEntry == null || this.GetType() != otherEntry.GetType())
            {
                // The cast selects the message constructor, so ValidConfig stays null.
                throw new CacheInvalidException((string)null);
            }

            // string.Equals is ordinal and case-sensitive, so a path differing only in casing
            // counts as changed.
            if (!string.Equals(this.FullName, otherEntry.FullName)) return true;
            // A missing time on either side counts as changed, so an entry whose constructor
            // failed before reading its times never compares as unchanged.
            if (!this.LastWriteTime.HasValue || !otherEntry.LastWriteTime.HasValue || this.LastWriteTime != otherEntry.LastWriteTime) return true;
            if (!this.CreateTime.HasValue || !otherEntry.CreateTime.HasValue || this.CreateTime != otherEntry.CreateTime) return true;
            return false;
        }

    }

    [Serializable()]
    public class FileContentInSubdirectoriesCachePreviewFileEntry : FileContentInSubdirectoriesCacheFileEntry
    {
        /// <summary>
        /// Only the PNG bytes in FileContent survive serialization; after deserializing, this
        /// bitmap is null until LoadContentNow runs again.
        /// </summary>
        [NonSerialized]
        public BitmapSource FileContentAsBitmapSource;
        /// <summary>
        /// Target decode width in pixels; 0 leaves BitmapImage at the image's own size.
        /// </summary>
        public int _decodePixelWidth;

        public FileContentInSubdirectoriesCachePreviewFileEntry()
            : base()
        {
        }

        public FileContentInSubdirectoriesCachePreviewFileEntry(string FullName, bool loadContent, System.IO.FileInfo fi = null, int decodePixelWidth = 0)
            : base(FullName, false, fi)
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


        protected internal override void LoadContentNow()
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.DecodePixelWidth = _decodePixelWidth;
            image.UriSource = new Uri(FullName);
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards;
            // Freeze makes the bitmap immutable so it can be shared across threads.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();

            FileContentAsBitmapSource = image;
            // FileContent holds a PNG re-encoding of the decoded, possibly downscaled image, not
            // the original file bytes.
            FileContent = this.toByteArray(image);
        }

        private byte[] toByteArray(BitmapImage image)
        {
            if (image == null) return null;
            try
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    return ms.ToArray();
                }
            }
            catch
            {
            }
            // Any encoding failure returns null, so a preview entry can hold a bitmap while
            // FileContent is null.
            return null;
        }
    }

    [Serializable()]
    public class FileContentInSubdirectoriesCacheFileEntry : FileContentInSubdirectoriesCacheEntry
    {
        /// <summary>
        /// Not serialized; used only while the constructor reads times and existence.
        /// </summary>
        [NonSerialized]
        private FileInfo _fi;

        public byte[] FileContent;

        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            if (base.DidDirectoryOrFileTimesChange(otherEntry)) return true;
            return false;
        }

        /// <summary>
        /// Needs loaded content: MemoryStream throws on a null array.
        /// </summary>
        public MemoryStream GetStream() => new MemoryStream(FileContent);

        public FileContentInSubdirectoriesCacheFileEntry()
            : base()
        {
        }

        public FileContentInSubdirectoriesCacheFileEntry(string FullName, bool loadContent, FileInfo fi = null)
            : base(FullName)
        {
            try
            {
                // A caller that is enumerating a directory passes its FileInfo so no second one is
                // built.
                if (fi == null)
                {
                    _fi = new System.IO.FileInfo(FullName);
                }
                else
                {
                    _fi = fi;
                }

                // Times are set before the existence check, so they are recorded even when content
                // is not loaded.
                LastWriteTime = _fi.LastWriteTimeUtc;
                CreateTime = _fi.CreationTimeUtc;

                // Content is read only for existing files; otherwise FileContent stays null.
                if (loadContent && _fi.Exists)
                {
                    this.LoadContentNow();
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex, true);
            }
        }
        /// <summary>
        /// Exceptions propagate, so inside a directory's LoadContentNow one failing file stops the
        /// rest of the walk.
        /// </summary>
        protected internal override void LoadContentNow()
        {
            FileContent = System.IO.File.ReadAllBytes(FullName);
        }
    }

    [Serializable()]
    public class FileContentInSubdirectoriesCacheDirectoryEntry : FileContentInSubdirectoriesCacheEntry
    {
        [NonSerialized]
        private DirectoryInfo _di;
        /// <summary>
        /// Depth this entry was built with; compared in DidDirectoryOrFileTimesChange, so a
        /// snapshot taken with another depth counts as changed.
        /// </summary>
        public int? AllowedDirectoryDepth = null;

        public override bool DidDirectoryOrFileTimesChange(FileContentInSubdirectoriesCacheEntry otherEntry)
        {
            if (base.DidDirectoryOrFileTimesChange(otherEntry)) return true;

            // The base call has already thrown on a type mismatch, so this cast gives a non-null
            // entry.
            FileContentInSubdirectoriesCacheDirectoryEntry otherEntry_ = otherEntry as FileContentInSubdirectoriesCacheDirectoryEntry;

            //Check if allowed directory depth changed
            if (!otherEntry_.AllowedDirectoryDepth.HasValue || !this.AllowedDirectoryDepth.HasValue || otherEntry_.AllowedDirectoryDepth != this.AllowedDirectoryDepth) return true;

            //Check child directories
            if (this.Directories != null)
            {
                // Lists are compared only when this entry has them; children are matched by
                // position, so the other snapshot must list them in the same order.
                if (otherEntry_.Directories == null || otherEntry_.Directories.Count != this.Directories.Count) return true;

                for (int i = 0; i < Directories.Count; i++)
                {
                    if (this.Directories[i].DidDirectoryOrFileTimesChange(otherEntry_.Directories[i])) return true;
                }
            }

            //Check child files
            if (this.Files != null)
            {
                if (otherEntry_.Files == null || otherEntry_.Files.Count != this.Files.Count) return true;

                for (int i = 0; i < Files.Count; i++)
                {
                    // Each file entry compares name and times only, never content; a plain and a
                    // preview entry at the same position make the base throw.
                    if (this.Files[i].DidDirectoryOrFileTimesChange(otherEntry_.Files[i])) return true;
                }
            }

            return false;
        }

        protected internal override void LoadContentNow()
        {
            // Files and Directories are null when the don't-look flags were set; a null list is
            // skipped then.
            foreach (var file in Files ?? Enumerable.Empty<FileContentInSubdirectoriesCacheFileEntry>())
            {
                // Child failures are not caught here and end the rest of the walk.
                file.LoadContentNow();
            }

            foreach (var directory in Directories ?? Enumerable.Empty<FileContentInSubdirectoriesCacheDirectoryEntry>())
            {
                directory.LoadContentNow();
            }
        }

        /// <summary>
        /// Both lists start empty; the constructor sets them to null when the matching don't-look
        /// flag is set, and Directories stays empty when depth is 0.
        /// </summary>
        public List<FileContentInSubdirectoriesCacheDirectoryEntry> Directories = new List<FileContentInSubdirectoriesCacheDirectoryEntry>();
        public List<FileContentInSubdirectoriesCacheFileEntry> Files = new List<FileContentInSubdirectoriesCacheFileEntry>();

        public FileContentInSubdirectoriesCacheDirectoryEntry(string FullName, bool loadContent, string[] fileExtensionsForCache, int DirectoryDepth, Func<string, bool, bool> fileOrDirectorySelector = null, DirectoryInfo di = null, bool dontLookForChangedFiles = false, bool dontLookForChangedFolders = false, FileContentInSubdirectoriesCacheDirectoryEntry generatingParent = null, int decodePixelWidth = 0)
            : base(FullName)
        {
            // Trace level decides logging: levels 1 and 2 log only a top-level entry that loads
            // content, level 3 every top-level entry, and 4 and up every entry. E.g. at level 3 a
            // child built with generatingParent set writes nothing.
            bool writeLog = false;

            if (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel > 0
                && ((ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel <= 2 && generatingParent == null && loadContent) ||
                (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel == 3 && generatingParent == null) ||
                (ConfigBase.ApplicationSettings.Debug_FileContentInSubdirectoriesCacheTraceLogLevel >= 4)))
            {
                writeLog = true;
            }

            try
            {
                if (writeLog)
                    Trace.WriteLine("FileContentInSubdirectoriesCache.Constructing(FullCacheFileName=" + this.FullName
                        + ", LoadContent=" + loadContent.ToString()
                        + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                        + ", DirectoryDepth=" + DirectoryDepth.ToString()
                        + ", DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                        + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                        + ")");

                if (di == null)
                {
                    _di = new System.IO.DirectoryInfo(this.FullName);
                }
                else
                {
                    _di = di;
                }

                LastWriteTime = _di.LastWriteTimeUtc;
                CreateTime = _di.CreationTimeUtc;
                // Each level down gets DirectoryDepth - 1, e.g. depth 2 reaches subdirectories two
                // levels below, and the entries built at depth 0 hold files only.
                AllowedDirectoryDepth = DirectoryDepth;

                if (DirectoryDepth > 0)
                {
                    if (dontLookForChangedFolders)
                    {
                        Directories = null;
                    }
                    else
                    {
                        var sw = new Stopwatch();
                        sw.Start();
                        foreach (System.IO.DirectoryInfo subdirectory in _di.EnumerateDirectories())
                        {
                            var subdirectoryFullName = subdirectory.FullName;
                            // The selector receives the full path and true for a directory;
                            // returning false skips that whole subtree.
                            if (fileOrDirectorySelector == null || fileOrDirectorySelector.Invoke(subdirectoryFullName, true))
                            {
                                FileContentInSubdirectoriesCacheDirectoryEntry de = new FileContentInSubdirectoriesCacheDirectoryEntry(subdirectoryFullName, loadContent, fileExtensionsForCache, DirectoryDepth - 1, fileOrDirectorySelector, subdirectory, dontLookForChangedFiles, dontLookForChangedFolders, this, decodePixelWidth);
                                Directories.Add(de);
                            }
                        }
                        sw.Stop();
                        if (writeLog)
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingDirectoriesFinished(FullCacheFileName=" + this.FullName
                                + ", LoadContent=" + loadContent.ToString()
                                + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                                + ", DirectoryDepth=" + DirectoryDepth.ToString()
                                + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                                + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                                + ", ExecutionTime:" + sw.ElapsedMilliseconds.ToString() + "ms)");
                    }
                }

                if (dontLookForChangedFiles)
                {
                    Files = null;
                }
                else
                {
                    var fileExtensionForFilesOnly = false;

                    if (fileExtensionsForCache != null && fileExtensionsForCache.Length > 0)
                    {
                        //entries starting with a backslash name single files that are looked up directly
                        var sw = new Stopwatch();
                        sw.Start();
                        // If every entry is a direct file name, the directory listing below is
                        // skipped. An empty array leaves this false, so the listing runs but
                        // matches nothing, whereas null accepts every file.
                        fileExtensionForFilesOnly = fileExtensionsForCache.All(fe => fe.StartsWith(@"\"));
                        foreach (var extension in fileExtensionsForCache)
                        {
                            if (extension.StartsWith(@"\"))
                            {
                                // E.g. an entry \config.xml is looked up as config.xml inside this
                                // directory; such files always become plain file entries, never
                                // preview entries.
                                var fn = Path.Combine(FullName, extension.Substring(1));
                                System.IO.FileInfo fi = new System.IO.FileInfo(fn);
                                if (fi.Exists)
                                {
                                    if (fileOrDirectorySelector == null || fileOrDirectorySelector.Invoke(fn, false))
                                    {
                                        FileContentInSubdirectoriesCacheFileEntry fe = new FileContentInSubdirectoriesCacheFileEntry(fn, loadContent, fi);
                                        Files.Add(fe);
                                    }
                                }
                            }
                        }
                        sw.Stop();
                        if (writeLog)
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingFileExtensionCacheFinished(FullCacheFileName=" + this.FullName
                                + ", LoadContent=" + loadContent.ToString()
                                + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                                + ", DirectoryDepth=" + DirectoryDepth.ToString()
                                + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                                + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                                + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");
                    }

                    if (!fileExtensionForFilesOnly)
                    {
                        //look for all files to make preview
                        var sw = new Stopwatch();
                        sw.Start();
                        foreach (System.IO.FileInfo fi in _di.EnumerateFiles())
                        {
                            var fullName = fi.FullName;
                            if (fileOrDirectorySelector == null || fileOrDirectorySelector.Invoke(fullName, false))
                            {
                                // Extensions are compared in lower case with their dot, so list
                                // entries must look like .png; backslash entries never match here.
                                if (fileExtensionsForCache == null || fileExtensionsForCache.Contains(Path.GetExtension(fullName).ToLowerInvariant()))
                                {
                                    // Picture extensions get a preview entry that decodes at
                                    // decodePixelWidth; all other files get a plain file entry.
                                    FileContentInSubdirectoriesCacheFileEntry fe = ExtensionManager.GetExtensionsForPictures().Contains(Path.GetExtension(fullName).ToLowerInvariant()) ? new FileContentInSubdirectoriesCachePreviewFileEntry(fullName, loadContent, fi, decodePixelWidth) : new FileContentInSubdirectoriesCacheFileEntry(fullName, loadContent, fi);
                                    Files.Add(fe);
                                }
                            }
                        }

                        sw.Stop();
                        if (writeLog)
                            Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingPreviewCacheFinished(FullCacheFileName=" + this.FullName
                                + ", LoadContent=" + loadContent.ToString()
                                + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                                + ", DirectoryDepth=" + DirectoryDepth.ToString()
                                + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                                + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                                + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");

                    }
                }

                if (loadContent)
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    // Children were built with the same loadContent flag, and this call then walks
                    // the whole subtree through LoadContentNow. Its timing is traced for a
                    // top-level entry whatever the trace level.
                    this.LoadContentNow();
                    sw.Stop();
                    if (writeLog || generatingParent == null)
                        Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingLoadContentNowFinished(FullCacheFileName=" + this.FullName
                            + ", LoadContent=" + loadContent.ToString()
                            + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                            + ", DirectoryDepth=" + DirectoryDepth.ToString()
                            + ",DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                            + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                            + ", ExecutionTime=" + sw.ElapsedMilliseconds.ToString() + "ms)");
                }
            }
            catch (Exception ex)
            {
                // On error the entry keeps whatever times and children were gathered before the
                // failure.
                Trace.WriteLine("FileContentInSubdirectoriesCache.ConstructingError(FullCacheFileName=" + this.FullName
                    + ", LoadContent=" + loadContent.ToString()
                    + " FileExtensionsForCache=" + (fileExtensionsForCache != null ? string.Join(";", fileExtensionsForCache) : "")
                    + ", DirectoryDepth=" + DirectoryDepth.ToString()
                    + ", DontLookForChangedFiles=" + dontLookForChangedFiles.ToString()
                    + ", DontLookForChangedFolders=" + dontLookForChangedFolders.ToString()
                    + ") " + ex?.ToString());
                ErrorReporting.HandleException(ex, true);
            }
        }
    }
}
