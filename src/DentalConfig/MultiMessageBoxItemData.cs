using System.Windows.Media;

namespace DentalConfig
{
    /// <summary>
    /// One answer of a MultiMessageBox: caption, description and icon of its button.
    /// </summary>
    public class MultiMessageBoxItemData
    {
        public MultiMessageBoxItemData(string caption, string description, ImageSource icon)
            : this(caption, description, icon, false, true)
        {
        }

        public MultiMessageBoxItemData(string caption, string description, ImageSource icon, bool isHighlighted, bool useIconColor)
        {
            Caption = caption;
            Description = description;
            Icon = icon;
            IsHighlighted = isHighlighted;
            UseIconColor = useIconColor;
        }

        /// <summary>
        /// The answer of a keyword: its translation as caption, the translation of
        /// "keyword.Description" (if any) as description and the icon "keyword.Icon".
        /// </summary>
        public static MultiMessageBoxItemData FromKeyword(string keyword, bool useIconColor = true)
        {
            string description;
            if (!ConfigBase.Translation.TryTranslate(keyword + ".Description", out description))
            {
                description = null;
            }
            return new MultiMessageBoxItemData(ConfigBase.Translation[keyword], description, ConfigBase.Icon[keyword + ".Icon"], false, useIconColor);
        }

        public string Caption { get; set; }
        public string Description { get; set; }
        public ImageSource Icon { get; set; }

        /// <summary>The answer is shown as its (large) icon only, which cannot be clicked.</summary>
        public bool UseIconOnly { get; set; }

        /// <summary>The icon keeps its own colours; otherwise it takes the button's text colour.</summary>
        public bool UseIconColor { get; set; }

        /// <summary>The recommended answer, shown emphasized.</summary>
        public bool IsHighlighted { get; set; }

        /// <summary>The answer exists (keeps its index) but is not shown.</summary>
        public bool HiddenFromUser { get; set; }
    }
}
