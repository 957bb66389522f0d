/*
 * Shows a description label beside an editable text box, and raises TextPickerValueChanged when a
 * key release leaves the text different from the last value assigned through Value.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>Editlenebilir dosyalar için kullanılan UserControl sınıfı</summary>
    public partial class TextPicker : UserControl
    {
        public event TextPickerValueChangedHandler TextPickerValueChanged;
        /// <summary>Editlenebilir dosyanın açıklamasını alıp verir</summary>
        public string Description
        {
            get
            {
                if (lDescription.Content != null)
                    return lDescription.Content.ToString();
                else
                    return "";
            }
            set
            {
                lDescription.Content = value;
            }
        }

        /// <summary>
        /// Baseline for change detection; only the Value setter updates it, so typing never resets
        /// it.
        /// </summary>
        string _oldContent = "";

        /// <summary>Editlenebilir dosyanın değeri alıp verir</summary>
        public string Value
        {
            get
            {
                return tbContent.Text;
            }
            set
            {
                tbContent.Text = value;
                _oldContent = value;
            }
        }


        /// <summary>UserControl propları ile event lar register edilir</summary>
        public TextPicker() : base()
        {
            InitializeComponent();
            // Attached to KeyUp, so the text box already holds the typed character when the
            // handler compares.
            tbContent.KeyUp += new KeyEventHandler(tbContent_KeyDown);
        }

        private void tbContent_KeyDown(object sender, KeyEventArgs e)
        {
            // With Value set to "abc", typing "d" fires; every later key release, even an arrow
            // key, fires again until Value is reassigned.
            if (_oldContent != tbContent.Text)
            {
                OnTextPickerValueChanged();
            }
        }
        /// <summary>TextPickerValueChanged event'ını fire eden fonksiyon</summary>
        protected void OnTextPickerValueChanged()
        {
            // With no subscribers the raise is skipped.
            if (TextPickerValueChanged != null)
            {
                TextPickerValueChanged(this);
            }
        }
    }
}
