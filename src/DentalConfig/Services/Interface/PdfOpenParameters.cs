/*
 * Bundles the options for opening a PDF into one immutable object: the file path, whether to use a
 * new window, an optional label to jump to, an optional zoom level, and whether falling back to
 * the default reader is allowed.
 */
using DentalConfig.UI;

namespace DentalConfig.Services.Interface
{
    public class PDFOpenParameters
    {
        public PDFOpenParameters(
            bool openInNewWindow,
            string? jumpToLabel,
            int? zoomLevel,
            string pathToPDF,
            bool allowFallbackToDefaultReader
            )
        {
            OpenInNewWindow = openInNewWindow;
            JumpToLabel = jumpToLabel;
            ZoomLevel = zoomLevel;
            PathToPDF = pathToPDF;
            AllowFallbackToDefaultReader = allowFallbackToDefaultReader;
        }

        public bool OpenInNewWindow { get; }
        public string? JumpToLabel { get; }
        public int? ZoomLevel { get; }
        public string PathToPDF { get; }
        public bool AllowFallbackToDefaultReader { get; }
    }
}
