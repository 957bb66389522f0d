/*
 * Gives a WPF RadioButton the same icon-plus-text content as the other icon-and-text controls by
 * forwarding each property to an IconAndTextButtonBaseObject bound to this instance. Because the
 * host is a RadioButton, the helper reads its fallback font size from the implicit RadioButton
 * style. Grouping and checked state stay with RadioButton itself, while the helper builds and
 * places the content.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalGUIHelper;

public class IconAndTextRadioButton : RadioButton
    {
        public IconAndTextRadioButton()
        {
            // The helper is created here so that Content is replaced and Loaded is hooked before
            // XAML sets any attributes, since every property below dereferences _baseObject.
            _baseObject = new IconAndTextButtonBaseObject(this);
        }

        public string? Keyword
        {
            get
            {
                return _baseObject.Keyword;
            }
            set
            {
                _baseObject.Keyword = value;
            }
        }
        /// <summary>
        /// Changing the icon key reloads the image immediately, even in design mode, and an empty
        /// value reverts to Keyword plus ".Icon".
        /// </summary>
        public string? KeywordIcon
        {
            get
            {
                return _baseObject.KeywordIcon;
            }
            set
            {
                _baseObject.KeywordIcon = value;
            }
        }
        /// <summary>
        /// This key is read only when the control loads, so changing it afterwards does not update
        /// the displayed text.
        /// </summary>
        public string? KeywordText
        {
            get
            {
                return _baseObject.KeywordText;
            }
            set
            {
                _baseObject.KeywordText = value;
            }
        }
        public TextBlock ButtonTextBlock
        {
            get 
            { 
                return _baseObject.ButtonTextBlock; 
            }
        }

        public Image ButtonImage
        {
            get 
            {
                return _baseObject.ButtonImage;
            }
        }

        public double TextFontSize 
        {
            get 
            {
                return _baseObject.TextFontSize;
            }
            set 
            {
                _baseObject.TextFontSize = value;
            }
        }

        public TextWrapping TextWrapping 
        { 
            get 
            {
                return _baseObject.TextWrapping; 
            }
            set 
            {
                _baseObject.TextWrapping = value;
            }
        }

        public IconAndTextButtonIconPosition IconPosition
        {
            get
            {
                return _baseObject.IconPosition;
            }
            set
            {
                _baseObject.IconPosition = value;
            }
        }

        /// <summary>
        /// A non-empty size is written to the image immediately, and Size.Empty brings back the
        /// source's own size on the next rebuild.
        /// </summary>
        public Size ImageSize
        {
            get
            {
                return _baseObject.ImageSize;
            }
            set
            {
                _baseObject.ImageSize = value;
            }
        }

        /// <summary>
        /// The content panel is rebuilt right away, dropping or re-adding the text block.
        /// </summary>
        public bool ShowText
        {
            get
            {
                return _baseObject.ShowText;
            }
            set
            {
                _baseObject.ShowText = value;
            }
        }

        public Thickness IconMargin
        {
            get
            {
                return _baseObject.IconMargin;
            }
            set
            {
                _baseObject.IconMargin = value;
            }
        }

        public IconAndTextButtonContentPosition ButtonContentPosition
        {
            get
            {
                return _baseObject.ButtonContentPosition;
            }
            set
            {
                _baseObject.ButtonContentPosition = value;
            }
        }

        private IconAndTextButtonBaseObject _baseObject;
    }
