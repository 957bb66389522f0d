/*
 * xUnit tests for the DentalConfig service and utility classes, one fact per helper or a close
 * group of helpers. Most tests are self-contained: file-based tests make their own temp file or
 * folder and delete it in a finally block, and the culture test restores the current culture
 * afterwards. The nested types are small fixtures for the XML tests, which feed them to
 * XmlSynonymSerializer, XmlHelper and the reflection-based deserializer, often through streams
 * written by XmlSerializer itself. The threading tests use a second thread or poll a background
 * task, so their outcome depends on timing bounds set inside each test.
 */
using System.Text;
using System.Xml.Serialization;
using DentalConfig.Services;
using DentalConfig.Services.FileSystem;
using DentalConfig.SimpleUndoRedo;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using DentalConfig.Utils.Threading;
using DentalConfig.Utils.Threading.Tasks;
using Xunit;

namespace DentalConfig.Tests;

public class ServicesUtilsTests
{
    [Fact]
    public void CrcOfTheCheckInput()
    {
        var data = Encoding.ASCII.GetBytes("123456789");
        // GetTempFileName already creates an empty file, so the finally block always has a file to
        // delete.
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, data);
            // 0xCBF43926 is the widely published CRC-32 check value for these nine ASCII digits;
            // the hex-string form is expected uppercase without a prefix.
            Assert.Equal(0xCBF43926u, new CRC32().GetCrc32(file));
            Assert.Equal("CBF43926", new CRC32().GetCRC32HexString(file));
        }
        finally
        {
            File.Delete(file);
        }

        // Reflected 0x8408, register starting at 0, result inverted.
        var crc16 = new CRC16();
        Assert.Equal(0xDE76, crc16.Compute(data));
        // The second call on the same instance must give the same value, so Compute may not carry
        // register state from one call to the next.
        Assert.Equal(0xDE76, crc16.Compute(data));
    }

    [Fact]
    public void UrlHelperJoinsEscapedSegmentsAndRejectsBadUrls()
    {
        // The trailing, leading and doubled slashes between the parts collapse to single
        // separators, and the space in the last segment is escaped to %20.
        Assert.Equal("https://example.com/api/v1/scan%20plans",
            UrlHelper.Join("https://example.com/api/", "/v1//", "scan plans"));

        // Only the scheme differs from a valid case, so the ftp scheme alone causes the rejection.
        Assert.Throws<ArgumentException>(() => UrlHelper.Join("ftp://example.com", "v1"));
        // A base with user info embedded before the host is refused.
        Assert.Throws<ArgumentException>(() => UrlHelper.Join("https://user:pw@example.com", "v1"));
        // '%2e%2e' is the percent-encoded form of '..', so an encoded parent-directory segment is
        // refused as well.
        Assert.Throws<ArgumentException>(() => UrlHelper.Join("https://example.com", "%2e%2e"));
        Assert.False(UrlHelper.IsValidUrl("no url at all", false, null, out _));
    }

    [Fact]
    public void ImageUtilsInvertsARotationWithFlipByItself()
    {
        // Rotation then flip is a reflection, which undoes itself.
        Assert.Equal(System.Drawing.RotateFlipType.Rotate90FlipX, Utils.ImageUtils.GetRotateFlipTypeInverse(System.Drawing.RotateFlipType.Rotate90FlipX));
        // Only the two rotate-and-flip cases are checked, and each must map to itself.
        Assert.Equal(System.Drawing.RotateFlipType.Rotate270FlipX, Utils.ImageUtils.GetRotateFlipTypeInverse(System.Drawing.RotateFlipType.Rotate270FlipX));
    }

    /// <summary>
    /// Fixture for the synonym test; its fields are public so the serializers can reach them.
    /// </summary>
    public class ScanSetting
    {
        /// <summary>
        /// The element names listed here are accepted as alternatives when DeviceName is read.
        /// </summary>
        [XmlSynonymSerializer.Synonyms("ScannerName", "Scanner")]
        public string DeviceName;

        public int Resolution;
    }

    [Fact]
    public void XmlSynonymSerializerFillsMembersFromOldNames()
    {
        // The XML uses the alias Scanner rather than DeviceName, while Resolution uses its own
        // name.
        const string xml = "<ScanSetting><Scanner>lab-1</Scanner><Resolution>40</Resolution></ScanSetting>";

        var setting = (ScanSetting)new XmlSynonymSerializer(typeof(ScanSetting)).Deserialize(new StringReader(xml));

        Assert.Equal("lab-1", setting.DeviceName);
        Assert.Equal(40, setting.Resolution);
    }

    public enum ScanMode { Coarse, Fine }

    /// <summary>
    /// Covers an attribute member, an element renamed with XmlElement, a primitive array, an enum
    /// and two lists.
    /// </summary>
    public class ScanJob
    {
        [XmlAttribute]
        public int Id;

        [XmlElement("Label")]
        public string Name;

        public float[] Weights;

        public ScanMode Mode;

        public List<ScanSetting> Settings;

        public List<string> Tags;
    }

    /// <summary>
    /// Label has a private setter and the initial value "none", which the test uses to tell whether
    /// it was written.
    /// </summary>
    public class ScanResult
    {
        public string Label { get; private set; } = "none";

        public int Teeth;
    }

    /// <summary>
    /// XmlSerializer writes a combination of these flags as space-separated names, as the ScanPoint
    /// attribute does.
    /// </summary>
    [Flags]
    public enum ScanSides { None = 0, Upper = 1, Lower = 2 }

    /// <summary>
    /// Every member is read either from an attribute or from the element's text, with no child
    /// elements.
    /// </summary>
    public class ScanPoint
    {
        [XmlAttribute] public bool? Done;
        [XmlAttribute] public int? Count;
        [XmlAttribute] public ScanMode Mode;
        [XmlAttribute] public ScanSides Sides;
        [XmlAttribute] public decimal Factor;
        [XmlText] public double Depth;
    }

    public class ScanLabel
    {
        /// <summary>
        /// An enum held as the element text rather than as a child element or attribute.
        /// </summary>
        [XmlText] public ScanMode Mode;
    }

    public class ScanTrack
    {
        /// <summary>
        /// XmlSerializer writes these arrays as repeated long and short elements.
        /// </summary>
        public long[] Ids;
        public short[] Steps;
    }

    [Fact]
    public void ReflectionXmlDeserializerReadsAttributesAliasesArraysAndEnums()
    {
        // The XML declaration, the comment and the unknown element with its child must all be
        // skipped; Mode comes after the unknown element, so reading it shows that parsing
        // continues past the skipped element.
        const string xml = "<?xml version=\"1.0\"?><!-- job --><ScanJob Id=\"7\"><Label>upper jaw</Label>"
            + "<Weights><float>1.5</float><float>2</float></Weights><Unknown><x/></Unknown><Mode>Fine</Mode></ScanJob>";

        var job = (ScanJob)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(
            typeof(ScanJob), new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        Assert.Equal(7, job.Id);
        Assert.Equal("upper jaw", job.Name);
        Assert.Equal(new[] { 1.5f, 2f }, job.Weights);
        Assert.Equal(ScanMode.Fine, job.Mode);

        // XmlHelper's plain string starts with the root; its list items, written without whitespace, read back.
        var plain = XmlHelper.SerializeToPlainXmlStringWithoutAnyHeader(new ScanJob { Settings = [new ScanSetting { Resolution = 40 }, new ScanSetting { Resolution = 80 }] });
        // Ordinal comparison makes sure that nothing at all, not even a declaration, comes before
        // the root element.
        Assert.StartsWith("<ScanJob", plain, StringComparison.Ordinal);
        var read = (ScanJob)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(typeof(ScanJob), new MemoryStream(Encoding.UTF8.GetBytes(plain)));
        Assert.Equal(new[] { 40, 80 }, read.Settings.Select(s => s.Resolution));
        // XmlSerializer's own indented output: the items of a list of strings read back.
        var indented = new MemoryStream();
        // Indent = true puts whitespace text nodes between the list items, which the reader must
        // pass over.
        using (var writer = System.Xml.XmlWriter.Create(indented, new System.Xml.XmlWriterSettings { Indent = true }))
            new XmlSerializer(typeof(ScanJob)).Serialize(writer, new ScanJob { Tags = ["upper", "lower"] });
        // The stream has to be rewound after writing, or the deserializer would start reading at
        // its end.
        indented.Position = 0;
        Assert.Equal(new[] { "upper", "lower" }, ((ScanJob)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(typeof(ScanJob), indented)).Tags);

        // The root element name does not match the requested type, and that mismatch raises an
        // XmlException.
        Assert.Throws<System.Xml.XmlException>(() => XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(
            typeof(ScanJob), new MemoryStream(Encoding.UTF8.GetBytes("<Other/>"))));

        // A property without a public setter is skipped, and the members after it are still read.
        var result = (ScanResult)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(
            typeof(ScanResult), new MemoryStream(Encoding.UTF8.GetBytes("<ScanResult><Label>upper</Label><Teeth>14</Teeth></ScanResult>")));
        // The Label element is present, but the private setter leaves the initial value in place.
        Assert.Equal("none", result.Label);
        Assert.Equal(14, result.Teeth);

        // Nullable and enum attributes, and numbers in attributes and text, read culture-invariantly.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // German formatting uses a comma as the decimal separator, so "1.5" and "2.5" would
            // not parse as expected under the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            var point = (ScanPoint)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(typeof(ScanPoint),
                new MemoryStream(Encoding.UTF8.GetBytes("<ScanPoint Done=\"true\" Count=\"3\" Mode=\"Fine\" Sides=\"Upper Lower\" Factor=\"1.5\">2.5</ScanPoint>")));
            // Comparing a tuple checks all six members in a single assertion.
            Assert.Equal((true, 3, ScanMode.Fine, ScanSides.Upper | ScanSides.Lower, 1.5m, 2.5), (point.Done, point.Count, point.Mode, point.Sides, point.Factor, point.Depth));
        }
        finally
        {
            // Restoring the culture keeps this change from leaking into other tests that run on
            // the same thread.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        // XmlSerializer's own long and short array items, and its enum text, read back.
        var track = new MemoryStream();
        // 5000000000 is above int.MaxValue (2147483647), so the result only matches if the items
        // are read as long without truncation; -4 checks the sign for short items.
        new XmlSerializer(typeof(ScanTrack)).Serialize(track, new ScanTrack { Ids = [5000000000, 7], Steps = [3, -4] });
        track.Position = 0;
        var readTrack = (ScanTrack)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(typeof(ScanTrack), track);
        Assert.Equal(new long[] { 5000000000, 7 }, readTrack.Ids);
        Assert.Equal(new short[] { 3, -4 }, readTrack.Steps);
        var label = new MemoryStream();
        new XmlSerializer(typeof(ScanLabel)).Serialize(label, new ScanLabel { Mode = ScanMode.Fine });
        label.Position = 0;
        Assert.Equal(ScanMode.Fine, ((ScanLabel)XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(typeof(ScanLabel), label)).Mode);
    }

    /// <summary>
    /// Reply has the same type as its owner, which gives a second level of nesting.
    /// </summary>
    public class ScanNote
    {
        public string Text;

        public ScanNote Reply;
    }

    public class ScanCase
    {
        /// <summary>
        /// A get-only property that the purifier must leave alone, since it cannot be set.
        /// </summary>
        public string Title => "Case";

        public ScanNote Note;
    }

    [Fact]
    public void PurifyingForXmlSkipsGetOnlyPropertiesAndReachesNestedObjects()
    {
        var scanCase = new ScanCase { Note = new ScanNote { Text = "a<b", Reply = new ScanNote { Text = "c\u0001&d" } } };

        // The full name of ScanNote is passed in the list argument, and with it both Note and the
        // nested Reply are purified.
        XmlHelper.PurifyObjectForXML(scanCase, new List<string> { typeof(ScanNote).FullName });

        Assert.Equal("a&lt;b", scanCase.Note.Text);
        Assert.Equal("c&amp;d", scanCase.Note.Reply.Text);
    }

    [Fact]
    public void FileSystemServiceCreatesCopiesMovesAndDeletesInATempFolder()
    {
        var fs = new FileSystemService();
        // A fresh GUID folder under the temp path keeps the test from touching any existing files.
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            var scan = fs.ToFile(root, "case", "scan.stl");
            // The case folder does not exist yet under the new root, and Exists still reports the
            // file afterwards.
            fs.Create(scan);
            Assert.True(fs.Exists(scan));

            // Copying to a directory keeps the file name, as the next check on export/scan.stl
            // shows.
            var copy = fs.Copy(scan, fs.ToDirectory(root, "export"));
            Assert.True(fs.Exists(fs.ToFile(root, "export", "scan.stl")));

            // Move returns the new path, and the old path no longer exists afterwards.
            var moved = fs.Move(copy, fs.ToFile(root, "export", "moved.stl"));
            Assert.False(fs.Exists(copy));
            Assert.True(fs.Exists(moved));

            fs.Delete(fs.ToDirectory(root, "export"), recursive: true);
            Assert.False(fs.Exists(Path.Combine(root, "export")));

            Assert.False(fs.GetFileNameOnlyContainsValidChars("a/b.stl"));
            Assert.True(fs.GetFileNameOnlyContainsValidChars("scan.stl"));
            // A file name containing a null character is rejected with the service's own exception
            // type.
            Assert.Throws<FileSystemServiceException>(() => fs.ToFile(root, "scan\0.stl"));
            // Joining a rooted path after a relative one is rejected.
            Assert.Throws<FileSystemServiceException>(() => fs.JoinPaths("case", root));
        }
        finally
        {
            // The cleanup runs even when an assertion fails, and it checks first because the root
            // may never have been created.
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    private class LengthConverter : IConverter<string, int>
    {
        /// <summary>
        /// Returns the string's length; a null value would throw here.
        /// </summary>
        public int Convert(string value) => value.Length;
    }

    [Fact]
    public void ConverterServiceServesRegisteredPairsOnly()
    {
        // AddConverter returns the service, so the registration can be chained onto construction.
        var service = new ConverterService().AddConverter<string, int, LengthConverter>();

        Assert.Equal(4, service.GetConverter<string, int>().Convert("scan"));
        // The lookup is by the pair of types, so a matching source type with a different target
        // type still throws.
        Assert.Throws<KeyNotFoundException>(() => service.GetConverter<string, long>());

        service.RemoveConverter<string, int>();
        Assert.Throws<KeyNotFoundException>(() => service.GetConverter<string, int>());
    }

    [Fact]
    public void RetryHelperRetriesUntilTheActionSucceedsOrTheTriesAreUsedUp()
    {
        int calls = 0;
        // Calls one and two throw and the third succeeds, which stays within the five allowed
        // tries.
        var result = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() =>
        {
            if (++calls < 3) throw new IOException("locked");
        }, "write", maxTries: 5, sleepMsBeforeRetry: 1);
        Assert.True(result.Success);
        Assert.Equal(3, calls);

        calls = 0;
        // Every call throws, so both allowed tries are used and the action is called exactly
        // twice.
        result = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => { calls++; throw new IOException("locked"); }, "write", maxTries: 2, sleepMsBeforeRetry: 1);
        Assert.False(result.Success);
        Assert.Equal(2, calls);
        // The failures arrive as a single AggregateException that holds one inner exception per
        // attempt.
        var error = Assert.IsType<AggregateException>(Assert.Single(result.Errors));
        Assert.Equal(2, error.InnerExceptions.Count);
    }

    [Fact]
    public void AReleasedNamedMutexCanBeTakenByAnotherThread()
    {
        // A GUID in the name keeps parallel or repeated runs from sharing the mutex.
        string name = "DentalConfig.Tests." + Guid.NewGuid().ToString("N");
        // Another handle keeps the named mutex alive, as another process's would.
        using var otherHandle = new Mutex(false, name);
        Mutex mutex = null;
        // GetMutex takes the mutex through the ref parameter and returns true when it is acquired.
        Assert.True(MutexHelper.GetMutex(name, ref mutex));
        MutexHelper.ReleaseMutex(ref mutex);

        bool taken = false;
        // Mutex ownership belongs to a thread, so the other thread can acquire it within its 200
        // ms wait only if the release above worked.
        var other = new Thread(() =>
        {
            Mutex otherMutex = null;
            taken = MutexHelper.GetMutex(name, ref otherMutex, TimeSpan.FromMilliseconds(200));
            MutexHelper.ReleaseMutex(ref otherMutex);
        });
        other.Start();
        // Join makes sure the thread has finished before taken is read.
        other.Join();
        Assert.True(taken);
    }

    private class TimingOutTask : RepeatingBackgroundTask
    {
        public int Runs;

        /// <summary>
        /// The work method below fails on every run, and that failure is what the test relies on.
        /// </summary>
        public TimingOutTask() : base(TimeSpan.Zero, TimeSpan.FromMinutes(1)) { }

        protected override async Task DoWorkAsync(TimeSpan interval, CancellationToken cancellationToken)
        {
            // Interlocked is needed because the work runs on another thread while the test polls
            // Runs.
            Interlocked.Increment(ref Runs);
            // Yield makes the exception surface after an asynchronous continuation rather than
            // synchronously inside the call.
            await Task.Yield();
            // A TaskCanceledException whose token was never cancelled, the way a timed-out request
            // shows up.
            throw new TaskCanceledException("The request timed out.");
        }
    }

    [Fact]
    public async Task ARepeatingTaskWhoseWorkTimesOutStopsAndCanStartAgain()
    {
        using var task = new TimingOutTask();
        // Two rounds show that after the task stops on the exception, Start can run it again.
        for (int run = 1; run <= 2; run++)
        {
            task.Start();
            // Polls at most 200 times, 10 ms apart (about 2 s), and stops early once this round's
            // run is counted and the task is no longer running or scheduled.
            for (int i = 0; i < 200 && (task.Runs < run || task.IsRunningOrScheduledToRun); i++)
                await Task.Delay(10);
            // Runs must equal the round number exactly, so the task must not have run again after
            // the exception.
            Assert.Equal(run, task.Runs);
            Assert.False(task.IsRunningOrScheduledToRun);
        }
    }

    private static void Change(SimpleUndoRedo.SimpleUndoRedo undoRedo, SimpleMementoOriginator value, string newValue)
    {
        // The four calls bracket the change in this order; in these tests each call of Change adds
        // one step that can be undone.
        undoRedo.Initialize(value);
        value.SetData(newValue);
        undoRedo.Finalize(value);
        undoRedo.Commit(value);
    }

    [Fact]
    public void UndoRedoOfChanges()
    {
        var undoRedo = new SimpleUndoRedo.SimpleUndoRedo();
        var value = new SimpleMementoOriginator("A");
        Change(undoRedo, value, "B");
        Change(undoRedo, value, "C");

        // Starting from A, then B, then C: the first undo gives B, the second gives A, and a third
        // has nothing left to undo.
        Assert.True(undoRedo.Undo(value));
        Assert.Equal("B", value.GetData());
        Assert.True(undoRedo.Undo(value));
        Assert.Equal("A", value.GetData());
        Assert.False(undoRedo.Undo(value));

        // Redo moves forward one step, from A to B.
        Assert.True(undoRedo.Redo(value));
        Assert.Equal("B", value.GetData());

        // A new change after an undo drops the undone one.
        Change(undoRedo, value, "D");
        // The undone step to C was dropped by the change to D, so there is nothing to redo and one
        // undo returns to B.
        Assert.False(undoRedo.Redo(value));
        Assert.True(undoRedo.Undo(value));
        Assert.Equal("B", value.GetData());
    }
}
