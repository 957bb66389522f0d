using System.ComponentModel;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// One file extension shown with a check box in the <see cref="AppRegistererControl"/>.
    /// </summary>
    public class ExtensionItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The extension, e.g. "dxd".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether the extension is (to be) mapped to the program group.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
