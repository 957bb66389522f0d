using System.ComponentModel;
using System.Windows.Media;

namespace DentalConfig.CAM
{
    /// <summary>
    /// Defines contents of the status bar.
    /// </summary>
    public class StatusMessage : INotifyPropertyChanged
    {
        private ImageSource _Icon;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            // Copying the delegate first means a handler removed after the null check cannot leave
            // a null reference to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Gets or sets status message.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged, even
                // when the text is unchanged.
                _Text = value;
                NotifyPropertyChanged("Text");
            }
        }

        private string _Text = "";
        /// <summary>
        /// Gets or sets message background color.
        /// </summary>
        public Brush Brush
        {
            get { return _Brush; }
            set
            {
                _Brush = value;
                NotifyPropertyChanged("Brush");
            }
        }

        /// <summary>
        /// Views start with a black background, empty text and a null icon.
        /// </summary>
        private Brush _Brush = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// Gets or sets icon.
        /// </summary>
        public ImageSource Icon
        {
            get { return _Icon; }
            set
            {
                _Icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Sets status message, icon and color.
        /// </summary>
        /// <param name="text">Status message.</param>
        /// <param name="icon">Icon.</param>
        /// <param name="color">Background color.</param>
        public void Set(string text, string icon, Color color)
        {
            Text = text;
            // icon is a key into ConfigBase.Icon. If this lookup throws, Text has already changed
            // and notified, and Brush keeps its old value.
            Icon = ConfigBase.Icon[icon];
            Brush = new SolidColorBrush(color);
        }
    }
}
