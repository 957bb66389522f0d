using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace DentalGUIHelper;

/// <summary>
/// Turns a plain text into text-block inlines in which the web addresses are clickable links.
/// </summary>
public static class InTextUrlReplacer
{
    // http(s)/ftp addresses, and addresses that start with "www."; a trailing full stop, comma,
    // closing bracket etc. stays text
    private static readonly Regex UrlPattern = new Regex(
        @"(?<url>(?:(?:https?|ftp)://|www\.)[^\s<>""]+?)(?=[.,;:!?)\]'""]*(?:\s|$))",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Runs for the text and Hyperlinks for the addresses in it; each link raises clickHandler
    /// (the link is the event's original source). With includeAddressesWithoutScheme, addresses
    /// that start with "www." become links too (to http://...).
    /// </summary>
    public static IEnumerable<Inline> GenerateClickableTextBlockContent(string text, RoutedEventHandler clickHandler, bool includeAddressesWithoutScheme)
    {
        var inlines = new List<Inline>();
        if (string.IsNullOrEmpty(text))
            return inlines;

        int position = 0;
        foreach (Match match in UrlPattern.Matches(text))
        {
            string url = match.Groups["url"].Value;
            bool hasScheme = !url.StartsWith("www.", StringComparison.OrdinalIgnoreCase);
            if (!hasScheme && !includeAddressesWithoutScheme)
                continue;
            if (!Uri.TryCreate(hasScheme ? url : "http://" + url, UriKind.Absolute, out Uri uri))
                continue;

            if (match.Index > position)
                inlines.Add(new Run(text.Substring(position, match.Index - position)));

            var link = new Hyperlink(new Run(url)) { NavigateUri = uri };
            if (clickHandler != null)
                link.Click += clickHandler;
            inlines.Add(link);
            position = match.Index + match.Length;
        }

        if (position < text.Length)
            inlines.Add(new Run(text.Substring(position)));
        return inlines;
    }
}
