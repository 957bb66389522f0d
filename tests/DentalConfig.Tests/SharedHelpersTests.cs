/*
 * Covers small shared helpers: string escaping and hex output, keyword filtering and prefix
 * joining, deep cloning by reflection, file path and stream comparison, and environment-variable
 * substitution. The private Part, SelfCloning and Holder classes give the clone test a graph with
 * an array, a list, a back-reference, a private readonly field and a type that clones itself.
 */
using System.Collections;
using System.Text;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.TypeExtensions;
using DentalConfig.Lookup;
using DentalConfig.Utils;
using Xunit;

namespace DentalConfig.Tests;

public class SharedHelpersTests
{
    [Fact]
    public void StringHelpersWriteRegFileNamesAndHexBytes()
    {
        // Backslashes are doubled, and each double quote gets a backslash before it.
        Assert.Equal(@"C:\\Program Files\\app \""x\"".exe", @"C:\Program Files\app ""x"".exe".AddSlashes());
        // Every byte is followed by the separator, as the .reg multi-string export joins them.
        Assert.Equal("61,00,2e,00,", "a.".ToHex(Encoding.Unicode, ","));
        Assert.False("".IsNotNullNorEmpty());
        Assert.True("x".IsNotNullNorEmpty());
        // Called as an extension method, it accepts a null string and counts it as empty.
        Assert.True(((string)null).IsNullOrEmpty());
    }

    [Fact]
    public void StringListUtilsMergeDuplicateKeywordsAndSharedPrefixes()
    {
        // The same keyword twice, changed by the filter, is merged into one entry.
        var keywords = new List<string> { "crown-1", "crown-1", "bridge" };
        // Both crown-1 entries become crown and merge into one, and bridge is untouched. The
        // returned 2 matches the two entries left.
        Assert.Equal(2, StringListUtils.WhitelistFilter(ref keywords, new System.Text.RegularExpressions.Regex("-1"), out var changed));
        Assert.Equal(new[] { "bridge", "crown" }, keywords.OrderBy(k => k));
        // Only one rename is reported, although crown-1 occurred twice.
        Assert.Equal(new KeyValuePair<string, string>("crown-1", "crown"), Assert.Single(changed));

        // The documented example: the whole text built so far is a shared prefix.
        Assert.Equal("abc-d", StringListUtils.ConcatStringsWithoutRepeatingExistingPrefixes(new[] { "abc", "abcd" }, "-"));
    }

    private class Part
    {
        public string Name;
        public int[] Sizes;
        public Part Parent;
        public List<Part> Children = new List<Part>();
        /// <summary>
        /// The field is private, readonly and has no setter, so only field-level reflection can
        /// copy it.
        /// </summary>
        private readonly Part _hidden;
        public Part(Part hidden = null) { _hidden = hidden; }
        public Part Hidden => _hidden;
    }

    private class SelfCloning : ICloneableDeep
    {
        public int Calls;
        /// <summary>
        /// It counts calls and returns an object marked -1, which shows whether CloneDeep was used
        /// rather than field copying.
        /// </summary>
        public object CloneDeep(ReflectionCache rcache = null) { Calls++; return new SelfCloning { Calls = -1 }; }
    }

    private class Holder
    {
        public SelfCloning Inner = new SelfCloning();
    }

    [Fact]
    public void DeepCloneCopiesEveryReachableObjectOnceAndLeavesTheOriginalAlone()
    {
        // The child's Parent points back to root, which makes a cycle that the clone must resolve
        // to its own copy.
        var root = new Part(new Part { Name = "hidden" }) { Name = "root", Sizes = new[] { 1, 2 } };
        var child = new Part { Name = "child", Parent = root };
        root.Children.Add(child);

        var copy = (Part)root.CloneDeepByReflection();

        Assert.NotSame(root, copy);
        Assert.Equal("root", copy.Name);
        Assert.NotSame(root.Sizes, copy.Sizes);
        Assert.Equal(new[] { 1, 2 }, copy.Sizes);
        Assert.NotSame(root.Children, copy.Children);
        Assert.NotSame(child, copy.Children[0]);
        // The cycle child -> parent leads back to the copy, not to the original.
        Assert.Same(copy, copy.Children[0].Parent);
        Assert.Equal("hidden", copy.Hidden.Name);
        // The private readonly part is copied, not shared.
        Assert.NotSame(root.Hidden, copy.Hidden);
        copy.Sizes[0] = 9;
        copy.Children.Clear();
        Assert.Equal(1, root.Sizes[0]);
        Assert.Single(root.Children);

        // Nested ICloneableDeep objects clone themselves.
        var holder = new Holder();
        var holderCopy = (Holder)holder.CloneDeepByReflection(new ReflectionCache());
        // The original's count of 1 shows that CloneDeep ran once, and the object it returned
        // became the copy's Inner.
        Assert.Equal(1, holder.Inner.Calls);
        Assert.Equal(-1, holderCopy.Inner.Calls);

        IList list = new List<Part> { child };
        IList listCopy = TypeExtensions.TypeExtensions.CloneListDeepByReflection(list);
        // The concrete List<Part> type survives the list clone.
        Assert.IsType<List<Part>>(listCopy);
        Assert.NotSame(child, listCopy[0]);
        Assert.Equal("child", ((Part)listCopy[0]).Name);
    }

    [Fact]
    public void PathHelpersCompareFilesByPathAndByContent()
    {
        string dir = Path.Combine(Path.GetTempPath(), "SharedHelpersTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string file = Path.Combine(dir, "a.txt");
            // A path through a nonexistent sub folder, then .., and in different case still names
            // the same file.
            Assert.True(FileUtil.IsSameFilePath(file, Path.Combine(dir, "sub", "..", "A.TXT")));
            Assert.False(FileUtil.IsSameFilePath(file, Path.Combine(dir, "b.txt")));

            File.WriteAllText(file, "[Section]\r\nKey=Value");
            // Read while another writer still holds the file open.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Assert.Equal("[Section]\r\nKey=Value", FileUtil.ReadAllText(file));
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }

        byte[] data = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
        byte[] changedAtEnd = (byte[])data.Clone();
        // Only the last byte differs, so every earlier byte matches first.
        changedAtEnd[^1] ^= 1;
        Assert.True(new MemoryStream(data).IsStreamContentEqualTo(new MemoryStream((byte[])data.Clone())));
        Assert.False(new MemoryStream(data).IsStreamContentEqualTo(new MemoryStream(changedAtEnd)));
        // A stream one byte shorter with the same prefix is unequal, so length counts too.
        Assert.False(new MemoryStream(data).IsStreamContentEqualTo(new MemoryStream(data, 0, data.Length - 1)));
    }

    [Fact]
    public void EnvironmentSubstitutorReplacesSetVariablesAndLeavesTheRest()
    {
        Environment.SetEnvironmentVariable("SHARED_HELPERS_TEST_DIR", @"D:\Data");
        try
        {
            Assert.Equal(@"D:\Data\CAD-Data", VariableSubstitutor.Environment.Replace(@"%SHARED_HELPERS_TEST_DIR%\CAD-Data"));
            // An unset variable stays as written, percent signs included.
            Assert.Equal(@"%SHARED_HELPERS_TEST_UNSET%\x", VariableSubstitutor.Environment.Replace(@"%SHARED_HELPERS_TEST_UNSET%\x"));
            // The Program Files marker %x and a registry placeholder are not environment names.
            Assert.Equal(@"%x\app\D:\Data", VariableSubstitutor.Environment.Replace(@"%x\app\%SHARED_HELPERS_TEST_DIR%"));
            Assert.Equal(@"%HKLM\Software\Vendor\Path%", VariableSubstitutor.Environment.Replace(@"%HKLM\Software\Vendor\Path%"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("SHARED_HELPERS_TEST_DIR", null);
        }
    }
}
