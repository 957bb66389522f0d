/*
 * Helpers for the highlighter: estimating line height for scrolling, reading an inline's plain
 * text, and joining those texts into one string. GetTextContentFromInlines collects the texts of a
 * TextBlock or Paragraph, and JoinLines then merges them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DentalConfig.Behavior;

public static class TextBlockHighLighterExtensions
{
    /// <summary>
    /// Uses the explicit LineHeight unless it is NaN (automatic), then estimates it from font
    /// metrics: FontSize 12 with LineSpacing 1.3 gives ceil(15.6) = 16.
    /// </summary>
    internal static double GetLineHeight(this TextBlock textBlock)
    {
        var lineHeight = textBlock.LineHeight;
        if (double.IsNaN(lineHeight))
        {
            lineHeight = System.Math.Ceiling(textBlock.FontSize * textBlock.FontFamily.LineSpacing);
        }

        return lineHeight;
    }

    internal static string GetTextContentFromInline(this Inline source)
    {
        var ts = source.ContentStart.GetPositionAtOffset(0, LogicalDirection.Forward);
        var te = source.ContentEnd;
        var tr = new TextRange(ts, te);

        return tr.Text;
    }

    /// <summary>
    /// Concatenates in order. With addWhiteSpaces, a space goes between items unless the item
    /// already ends in one, and never after the last: ["ab","cd"] gives "ab cd". An empty list
    /// yields an empty string.
    /// </summary>
    internal static string JoinLines(this List<string> source, bool addWhiteSpaces = false)
    {
        if (!source.Any())
            return string.Empty;

        StringBuilder builder = new();

        for (var i = 0; i < source.Count; i++)
        {
            builder.Append(source[i]);

            if (addWhiteSpaces && ! source[i].EndsWith(' ') && i < source.Count - 1)
                builder.Append(' ');
        }

        return builder.ToString();
    }

    /// <summary>
    /// Throws for anything but a TextBlock or Paragraph and returns null when there are no inlines.
    /// Otherwise it returns one entry per inline, with empty texts dropped.
    /// </summary>
    internal static List<string>? GetTextContentFromInlines(this DependencyObject source)
    {
        var textBlock = source as TextBlock;
        var paragraph = source as Paragraph;
        if (textBlock == null && paragraph == null)
            throw new ArgumentException("source must be of type TextBlock or Paragraph");

        var contents = new List<string>();
        if ((textBlock?.Inlines.Any() ?? false) == false &&
            (paragraph?.Inlines.Any() ?? false) == false)
            return null;

        // any text content lines after forced line breaks
        foreach (var inline in textBlock?.Inlines ?? paragraph!.Inlines)
        {
            var text = inline.GetTextContentFromInline();

            if (!string.IsNullOrEmpty(text))
            {
                contents.Add(text);
            }
        }

        return contents;
    }
}
