/*
 * Checks the developer text diff: a counted header, each changed run's new lines before the
 * original ones, a closing line, and an empty string for equal texts.
 */
using DentalConfig.Utils;
using Xunit;

namespace DentalConfig.Tests;

public class StubsTests
{
    [Fact]
    public void TextDiffListsEachChangedRunWithNewLinesBeforeOriginalOnesAndNothingForEqualTexts()
    {
        string nl = Environment.NewLine;
        string diff = TextDiffUtils.GenerateTextDiffAsSimpleReadableStringForDevelopers("a\nb\nc\n", "a\nx\nc\nd\0", "Ini");

        Assert.Equal(
            "Ini(2 differences): " + nl +
            "                Diff(1,1):x" + nl +
            "                DiffOrig(1,1):b" + nl +
            "                Diff(2,1):d" + nl +
            "Ini(2 differences) completed.", diff);
        // These texts differ only in blank lines and give no diff.
        Assert.Equal("", TextDiffUtils.GenerateTextDiffAsSimpleReadableStringForDevelopers("a\nb\n\n", "\na\nb"));
    }
}
