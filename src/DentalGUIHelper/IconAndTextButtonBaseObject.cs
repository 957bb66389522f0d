/*
 * Builds and maintains the icon-and-text content shared by the button wrappers: a StackPanel
 * holding an Image and a TextBlock becomes the host button's Content. Translation, icon and
 * tooltip keys come from the host's Name unless set explicitly, and they are resolved through
 * ConfigBase on Loaded, with raw keys shown in design mode. UpdateButton is the single rebuild
 * path: it sizes the image, refills the panel and retries any pending content alignment. Alignment
 * is set on the template's ContentPresenter, so it takes effect only once the visual tree exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DentalConfig;
using static DentalConfig.VisualTreeConfigurator;

namespace DentalGUIHelper;

internal class IconAndTextButtonBaseObject
    {
        private StackPanel _contentStackPanel = new StackPanel();
        private TextBlock _buttonTextBlock = new TextBlock();
        private Image _buttonImage = new Image();
        private ButtonBase _baseButton;
        private IconAndTextButtonIconPosition _iconPosition = IconAndTextButtonIconPosition.Top;
        /// <summary>
        /// This is false while a ButtonContentPosition change could not be applied because no
        /// ContentPresenter was found. Only the ButtonContentPosition setter changes it, so once it
        /// is false every UpdateButton reapplies the alignment.
        /// </summary>
        private bool _contentPositionUpToDate = true;
        private IconAndTextButtonContentPosition _buttonContentPosition = IconAndTextButtonContentPosition.Center;
        /// <summary>
        /// Size.Empty means there is no explicit size, so UpdateButton uses the image source's
        /// size, or 32 by 32 when there is no source.
        /// </summary>
        private Size _imageSize = Size.Empty;
        private bool _showText = true;
        private bool _restrictImageSize = false;
        
        public IconAndTextButtonBaseObject(ButtonBase baseButton)
        {
            if(baseButton == null)
            {
                throw new Exception("Base button of IconAndTextButton must not be null.");
            }
            _baseButton = baseButton;
            _buttonImage.HorizontalAlignment = HorizontalAlignment.Center;
            _buttonImage.VerticalAlignment = VerticalAlignment.Center;
            _buttonTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            _buttonTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // The style lookup runs only when the host reports NaN, and it returns NaN itself when
            // no FontSize setter is found.
            _buttonTextBlock.FontSize = double.IsNaN(_baseButton.FontSize) ? FindButtonFontSize() : _baseButton.FontSize;
            _baseButton.Loaded += _baseButton_Loaded;
            _baseButton.SizeChanged += _baseButton_SizeChanged;
            _buttonTextBlock.Tag = new IgnoreToken();
            // This replaces any Content the host had, and the panel stays empty until the first
            // UpdateButton.
            _baseButton.Content = _contentStackPanel;
        }

        private void UpdateButton()
        {
            // Example: an empty ImageSize with a 48x48 source gives a 48x48 image, an ImageSize of
            // 24x24 overrides that, and no source with no ImageSize gives 32x32.
            if(_buttonImage.Source != null)
            {
                _buttonImage.Width = ImageSize.IsEmpty ? _buttonImage.Source.Width : ImageSize.Width;
                _buttonImage.Height = ImageSize.IsEmpty ? _buttonImage.Source.Height : ImageSize.Height;
            }
            else
            {
                _buttonImage.Width = ImageSize.IsEmpty ? 32 : ImageSize.Width;
                _buttonImage.Height = ImageSize.IsEmpty ? 32 : ImageSize.Height;
            }

            if (RestrictImageSize)
            {
                // The clamp uses the explicit Width and Height, not the rendered size, and each
                // axis is clamped separately. For an auto-sized button these are NaN, so the > 0
                // tests fail and nothing is clamped. Example: Width 40 with left and right margins
                // of 4 clamps a 48-wide image to 32.
                double innerWidth = _baseButton.Width - _buttonImage.Margin.Left - _buttonImage.Margin.Right;
                if (innerWidth > 0 && _buttonImage.Width > innerWidth)
                {
                    _buttonImage.Width = innerWidth;
                }

                double innerHeight = _baseButton.Height - _buttonImage.Margin.Top - _buttonImage.Margin.Bottom;
                if (innerHeight > 0 && _buttonImage.Height > innerHeight)
                {
                    _buttonImage.Height = innerHeight;
                }
            }


            // The panel is cleared and refilled on every call, so the image is added exactly once:
            // the two icon-position tests are complementary, and only the text block depends on
            // ShowText.
            _contentStackPanel.Children.Clear();
            _contentStackPanel.Orientation = OrientationIsHorizontal ? Orientation.Horizontal : Orientation.Vertical;
            if(IconPosition == IconAndTextButtonIconPosition.Left || IconPosition == IconAndTextButtonIconPosition.Top)
            {
                _contentStackPanel.Children.Add(_buttonImage);
            }
            if(ShowText)
            {
                _contentStackPanel.Children.Add(_buttonTextBlock);
            }
            if(IconPosition != IconAndTextButtonIconPosition.Left && IconPosition != IconAndTextButtonIconPosition.Top)
            {
                _contentStackPanel.Children.Add(_buttonImage);
            }
            if (!_contentPositionUpToDate)
            {
                UpdateButtonContentPosition();
            }
        }

        private bool UpdateButtonContentPosition()
        {
            // Returns false when the host has no ContentPresenter in its visual tree yet, for
            // example before its template is applied, and leaves the retry to the caller.
            ContentPresenter? presenter = FindVisualChild<ContentPresenter>(_baseButton);
            if (presenter is null) return false;
            // Each value maps to one cell of a 3x3 grid of horizontal and vertical alignments. A
            // value not listed leaves the presenter untouched but still returns true.
            switch(ButtonContentPosition)
            {
                case IconAndTextButtonContentPosition.LeftTop:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.Top:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.RightTop:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IconAndTextButtonContentPosition.Right:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case IconAndTextButtonContentPosition.RightBottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Right;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.Bottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.LeftBottom:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case IconAndTextButtonContentPosition.Left:
                    presenter.HorizontalAlignment = HorizontalAlignment.Left;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case IconAndTextButtonContentPosition.Center:
                    presenter.HorizontalAlignment = HorizontalAlignment.Center;
                    presenter.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
            return true;
        }

        private childItem? FindVisualChild<childItem>(DependencyObject? obj)
            where childItem : DependencyObject
        {
            // The search is depth-first: each child is tested, then its whole subtree is searched
            // before the next sibling. The first match in that order wins, which is not
            // necessarily the shallowest one.
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (
                    child != null && 
                    child is childItem item)
                {
                    return item;
                }
                else
                {
                    childItem? childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        private double FindButtonFontSize()
        {
            if(_baseButton == null) return double.NaN;

            object style = null;
            // Looks up the implicit style keyed by the control type: RadioButton for radio
            // buttons, and Button for every other host, including toggle buttons.
            if(_baseButton is RadioButton)
            {
                style = _baseButton.TryFindResource(typeof(RadioButton));
            }
            else
            {
                style = _baseButton.TryFindResource(typeof(Button)); 
            }

            if(style != null && style is Style)
            {
                Style btnStyle = (Style)style;
                if(btnStyle.Setters != null)
                {
                    // Only this style's own setters are scanned, not a BasedOn style, and the
                    // first FontSize setter holding a double wins.
                    foreach(SetterBase setter in btnStyle.Setters)
                    {
                        Setter s = (Setter)setter;
                        if(s.Property == Control.FontSizeProperty && s.Value is double)
                        {
                            return (double)s.Value;
                        }
                    }
                }
            }
            return double.NaN;
        }

        public string? Keyword
        {
            get
            {
                // Null and empty both count as unset and fall back to the host's Name.
                if(!string.IsNullOrEmpty(_Keyword))
                {
                    return _Keyword;
                }
                if(_baseButton == null)
                {
                    return null;
                }
                return _baseButton.Name;
            }
            set
            {
                _Keyword = value;
            }
        }

        public string? KeywordIcon
        {
            get
            {
                if(!string.IsNullOrEmpty(_KeywordIcon))
                {
                    return _KeywordIcon;
                }
                // With Keyword "Save" this yields "Save.Icon"; a null Keyword still yields
                // ".Icon", because string concatenation treats null as empty.
                return Keyword + ".Icon";
            }
            set
            {
                _KeywordIcon = value;
                // Setting the key, even to null, immediately reloads the image from
                // ConfigBase.Icon and rebuilds the content, with no design-mode check.
                OnKeywordIconChanged();
            }
        }

        public string? KeywordText
        {
            get
            {
                if(!string.IsNullOrEmpty(_KeywordText))
                {
                    return _KeywordText;
                }
                return Keyword + ".Text";
            }
            set
            {
                // The value is only stored; the text block is filled from this key on the next
                // Loaded event.
                _KeywordText = value;
            }
        }

        public string? KeywordToolTip
        {
            get
            {
                if(!string.IsNullOrEmpty(_KeywordToolTip))
                {
                    return _KeywordToolTip;
                }
                // Unlike the icon and text keys, no tooltip key is derived from a blank Keyword,
                // which switches off the tooltip lookup in the Loaded handler.
                if(string.IsNullOrWhiteSpace(Keyword)) return null;
                return Keyword + ".ToolTip";
            }
            set
            {
                _KeywordToolTip = value;
            }
        }

        private void OnKeywordIconChanged()
        {
            _buttonImage.Source = ConfigBase.Icon[KeywordIcon];
            UpdateButton();
        }
        
        private void _baseButton_Loaded(object sender, RoutedEventArgs e)
        {
            if(_baseButton == null)
            {
                return;
            }
            // Outside the designer the keys are resolved through ConfigBase. In design mode only
            // the raw text key is shown, and the icon and tooltip are left alone.
            if (!DesignerProperties.GetIsInDesignMode(_baseButton))
            {
                _buttonTextBlock.Text = ConfigBase.Translation[KeywordText];
                _buttonImage.Source = ConfigBase.Icon[KeywordIcon];
                if(!string.IsNullOrWhiteSpace(KeywordToolTip))
                {
                    string? tooltip = KeywordToolTip;
                    // The tooltip key is tried first; only if that fails and no tooltip key was
                    // set explicitly is the text key plus ".ToolTip" tried. Example: Name "Save"
                    // tries "Save.ToolTip", then "Save.Text.ToolTip". A blank translation sets no
                    // tooltip.
                    if ((ConfigBase.Translation.TryTranslate(tooltip, out tooltip) ||
                         (string.IsNullOrWhiteSpace(_KeywordToolTip) &&
                          ConfigBase.Translation.TryTranslate($"{KeywordText}.ToolTip", out tooltip))) && !string.IsNullOrWhiteSpace(tooltip))
                    {
                        _buttonTextBlock.ToolTip = tooltip;
                        _buttonImage.ToolTip = tooltip;
                    }
                }
            }
            else
            {
                _buttonTextBlock.Text = KeywordText;
            }
            // WPF raises Loaded again when the control is reattached, so the lookups and the
            // rebuild repeat each time.
            UpdateButton();
        }

        private void _baseButton_SizeChanged(object sender, SizeChangedEventArgs? e)
        {
            if (e == null)
            {
                return;
            }
            // A rebuild is needed here because RestrictImageSize clamps against the host's Width
            // and Height.
            UpdateButton();    
        }
        
        public TextBlock ButtonTextBlock
        {
            get { return _buttonTextBlock; }
        }

        public Image ButtonImage
        {
            get { return _buttonImage; }
        }

        public IconAndTextButtonIconPosition IconPosition
        {
            get
            {
                return _iconPosition;
            }
            set
            {
                // The value is only stored; orientation and order change on the next UpdateButton.
                _iconPosition = value;
            }
        }

        public IconAndTextButtonContentPosition ButtonContentPosition
        {
            get
            {
                return _buttonContentPosition;
            }
            set
            {
                // The setter tries to apply the position right away, and the change counts as done
                // if a presenter was found or the value did not change. Example: setting Right
                // before the template exists gives false || false, so the next UpdateButton
                // applies it.
                bool positionIsEqual = _buttonContentPosition == value;
                _buttonContentPosition = value;
                _contentPositionUpToDate = UpdateButtonContentPosition() || positionIsEqual;
            }
        }


        public Size ImageSize
        {
            get
            {
                return _imageSize;
            }
            set
            {
                _imageSize = value;
                // A non-empty size is written to the image at once. Size.Empty takes effect only
                // at the next UpdateButton, and so does clamping by RestrictImageSize.
                if(!ImageSize.IsEmpty)
                {
                    _buttonImage.Height = _imageSize.Height;
                    _buttonImage.Width = _imageSize.Width;
                }
            }
        }

        public bool ShowText
        {
            get
            {
                return _showText;
            }
            set
            {
                // The panel is rebuilt immediately, so the text block is added or removed without
                // waiting for a load or a resize.
                _showText = value;
                if(_baseButton != null)
                {
                    UpdateButton();
                }
            }
        }

        private bool OrientationIsHorizontal
        {
            get
            {
                return IconPosition == IconAndTextButtonIconPosition.Left || IconPosition == IconAndTextButtonIconPosition.Right;
            }
        }

        public double TextFontSize 
        {
            get 
            {
                return _buttonTextBlock.FontSize;
            }
            set 
            {
                // Positive or negative infinity is ignored without notice, and any other value
                // goes straight to the text block.
                if(Double.IsInfinity(value))
                {
                    return;
                }
                _buttonTextBlock.FontSize = value;
            }
        }

        public TextWrapping TextWrapping
        {
            get 
            {
                return _buttonTextBlock.TextWrapping;
            }
            set 
            {
                _buttonTextBlock.TextWrapping = value;
            }
        }

        public Thickness IconMargin
        {
            get
            {
                return _buttonImage.Margin;
            }
            set
            {
                _buttonImage.Margin = value;
            }
        }

        public bool RestrictImageSize 
        {
            get
            {
                return _restrictImageSize;
            }
            set
            {
                // The value is only stored; the clamp is applied on the next UpdateButton.
                _restrictImageSize = value;
            }
        }

        /// <summary>
        /// These hold the explicitly set keys; null or empty means the matching key is derived from
        /// Keyword.
        /// </summary>
        private string? _Keyword;
        private string? _KeywordIcon;
        private string? _KeywordText;
        private string? _KeywordToolTip;
    }
