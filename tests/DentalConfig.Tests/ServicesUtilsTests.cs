using System.Text;
using DentalConfig.Services;
using DentalConfig.SimpleUndoRedo;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using Xunit;

namespace DentalConfig.Tests;

public class ServicesUtilsTests
{
    [Fact]
    public void CrcOfTheCheckInput()
    {
        var data = Encoding.ASCII.GetBytes("123456789");
        var file = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(file, data);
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
        Assert.Equal(0xDE76, crc16.Compute(data));
    }

    [Fact]
    public void UrlHelperJoinsEscapedSegmentsAndRejectsBadUrls()
    {
        Assert.Equal("https://example.com/api/v1/scan%20plans",
            UrlHelper.Join("https://example.com/api/", "/v1//", "scan plans"));

        Assert.Throws<ArgumentException>(() => UrlHelper.Join("ftp://example.com", "v1"));
        Assert.Throws<ArgumentException>(() => UrlHelper.Join("https://user:pw@example.com", "v1"));
        Assert.Throws<ArgumentException>(() => UrlHelper.Join("https://example.com", "%2e%2e"));
        Assert.False(UrlHelper.IsValidUrl("no url at all", false, null, out _));
    }

    public class ScanSetting
    {
        [XmlSynonymSerializer.Synonyms("ScannerName", "Scanner")]
        public string DeviceName;

        public int Resolution;
    }

    [Fact]
    public void XmlSynonymSerializerFillsMembersFromOldNames()
    {
        const string xml = "<ScanSetting><Scanner>lab-1</Scanner><Resolution>40</Resolution></ScanSetting>";

        var setting = (ScanSetting)new XmlSynonymSerializer(typeof(ScanSetting)).Deserialize(new StringReader(xml));

        Assert.Equal("lab-1", setting.DeviceName);
        Assert.Equal(40, setting.Resolution);
    }

    private class LengthConverter : IConverter<string, int>
    {
        public int Convert(string value) => value.Length;
    }

    [Fact]
    public void ConverterServiceServesRegisteredPairsOnly()
    {
        var service = new ConverterService().AddConverter<string, int, LengthConverter>();

        Assert.Equal(4, service.GetConverter<string, int>().Convert("scan"));
        Assert.Throws<KeyNotFoundException>(() => service.GetConverter<string, long>());

        service.RemoveConverter<string, int>();
        Assert.Throws<KeyNotFoundException>(() => service.GetConverter<string, int>());
    }

    [Fact]
    public void RetryHelperRetriesUntilTheActionSucceedsOrTheTriesAreUsedUp()
    {
        int calls = 0;
        var result = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() =>
        {
            if (++calls < 3) throw new IOException("locked");
        }, "write", maxTries: 5, sleepMsBeforeRetry: 1);
        Assert.True(result.Success);
        Assert.Equal(3, calls);

        calls = 0;
        result = DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() => { calls++; throw new IOException("locked"); }, "write", maxTries: 2, sleepMsBeforeRetry: 1);
        Assert.False(result.Success);
        Assert.Equal(2, calls);
        var error = Assert.IsType<AggregateException>(Assert.Single(result.Errors));
        Assert.Equal(2, error.InnerExceptions.Count);
    }

    private static void Change(SimpleUndoRedo.SimpleUndoRedo undoRedo, SimpleMementoOriginator value, string newValue)
    {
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

        Assert.True(undoRedo.Undo(value));
        Assert.Equal("B", value.GetData());
        Assert.True(undoRedo.Undo(value));
        Assert.Equal("A", value.GetData());
        Assert.False(undoRedo.Undo(value));

        Assert.True(undoRedo.Redo(value));
        Assert.Equal("B", value.GetData());

        // A new change after an undo drops the undone one.
        Change(undoRedo, value, "D");
        Assert.False(undoRedo.Redo(value));
        Assert.True(undoRedo.Undo(value));
        Assert.Equal("B", value.GetData());
    }
}
