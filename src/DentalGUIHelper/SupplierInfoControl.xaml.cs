/*
 * Shows a supplier's logo, caption and description, turning links in the description into
 * clickable hyperlinks and optionally showing an unsigned-attachment warning. Logo, Caption and
 * Text keep the last assigned value in a backing field and push it into the named XAML elements.
 * The size and font properties have no field and read or write those elements directly. All
 * setters touch elements created by InitializeComponent, so they can only be used after the
 * constructor has run.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for SupplierInfoControl.xaml
    /// </summary>
    public partial class SupplierInfoControl : UserControl
    {
        private ImageSource _logo = null;
        private string _caption = null;
        private string _text = null;

        /// <summary>
        /// Clearing Source first means that reassigning the same ImageSource still counts as a
        /// change on the image element.
        /// </summary>
        public ImageSource Logo { get { return _logo; } set { _logo = value; imageManufacturerLogo.Source = null; imageManufacturerLogo.Source = _logo; } }
        
		public double LogoMinHeight { get { return imageManufacturerLogo.MinHeight; } set { imageManufacturerLogo.MinHeight = value; } }
		public double LogoMaxHeight { get { return imageManufacturerLogo.MaxHeight; } set { imageManufacturerLogo.MaxHeight = value; } }
		public double LogoMinWidth { get { return imageManufacturerLogo.MinWidth; } set { imageManufacturerLogo.MinWidth = value; } }
		public double LogoMaxWidth { get { return imageManufacturerLogo.MaxWidth; } set { imageManufacturerLogo.MaxWidth = value; } }
		public double LogoHeight { get { return imageManufacturerLogo.Height; } set { imageManufacturerLogo.Height = value; } }
		public double LogoWidth { get { return imageManufacturerLogo.Width; } set { imageManufacturerLogo.Width = value; } }
		
        /// <summary>
        /// Blanking the text first means that setting the same string again still counts as a
        /// change on the text block.
        /// </summary>
        public string Caption { get { return _caption; } set { _caption = value; caption.Text = ""; caption.Text = _caption; } }
		public double CaptionFontSize { get { return caption.FontSize; } set { caption.FontSize = value; } }
		public FontWeight CaptionFontWeight { get { return caption.FontWeight; } set { caption.FontWeight = value; } }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            { 
                _text = value;

                // The old inlines are removed so that text from an earlier assignment does not
                // remain in front of the new content.
                this.description.Inlines.Clear();

                // When the static LinkClickHandler is set, it replaces OnNavigationRequest for
                // every instance. The handler is picked only when Text is assigned, so later
                // changes to LinkClickHandler leave existing links alone.
                IEnumerable<Inline> inlines = InTextUrlReplacer.GenerateClickableTextBlockContent(_text, LinkClickHandler ?? new RoutedEventHandler(OnNavigationRequest), true);

                this.description.Inlines.AddRange(inlines);
            }
        }

        public static RoutedEventHandler LinkClickHandler = null;

        public void OnNavigationRequest(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = e.OriginalSource as Hyperlink;

            if (hyperlink != null)
            {
                string url = hyperlink.NavigateUri.ToString();

                // Any failure to start the URL is caught and shown to the user as a translated
                // message that includes the URL.
                try
                {
                    DentalConfig.Utils.ProcessFactory.Start(url);
                }
                catch
                {
                    SolverenMessageBox.Show(string.Format(ConfigBase.Translation["CouldNotOpenWebbrowserForURL"], url));
                }
            }
        }
        
        public SupplierInfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property is write-only. The icon's visibility follows the value, but the tooltip,
        /// image source and warning text are only filled in when it is true.
        /// </summary>
        public bool ShowUnsignedWarning 
        {
            set 
            { 
                this.UnsignedAttachmentWarningIcon.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                if (value)
                {
                    this.UnsignedAttachmentWarningIcon.ToolTip = ConfigBase.Translation["UnsignedAttachmentWarning"];
                    this.UnsignedAttachmentWarningIcon.Source = ConfigBase.Icon["UnsignedAttachmentWarningIcon"];
                    this.UnsignedAttachmentWarningText.Text = ConfigBase.Translation["UnsignedAttachmentWarning"];
                    this.UnsignedAttachmentWarningText.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
