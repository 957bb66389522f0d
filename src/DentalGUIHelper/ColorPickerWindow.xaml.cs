/*
 * Shows a color picker window that keeps an HSL picker and an RGB picker on the same color and
 * exposes that color to bindings as R/G/B, H/S/L and an HTML code. A change raised by either
 * picker goes through colorPicker_OnColorChanged, which copies it to the other picker, raises
 * PropertyChanged for every derived property and forwards it through OnColorChanged. The first
 * color assigned after construction is kept as a backup, so cancelling reports that color again. A
 * grid of preset swatches previews a color on hover and keeps it on click.
 */
namespace DentalGUIHelper {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow : DentalConfig.OptionalCloseButtonWindow, INotifyPropertyChanged {

        public event Action<Color> OnColorChanged = delegate { };

        /// <summary>
        /// Re-entry flag: while the handler pushes the color into the other picker, a nested call
        /// to the handler only clears this flag instead of copying the color back again.
        /// </summary>
        bool echoSet = false;

        /// <summary>
        /// 0 means cancel and 1 means accept. Escape and Enter set it directly, and the buttons set
        /// it by parsing their Tag.
        /// </summary>
        public int Result { get; private set; }

        public int SelectedTab { get; set; } = 0;

        public bool IsHSLVisible => SelectedTab == 0;

        public bool IsRGBVisible => SelectedTab == 1;

        /// <summary>
        /// Color shown before a swatch hover began, restored on MouseLeave unless the swatch was
        /// clicked.
        /// </summary>
        Color prevColor;

        bool isSet;
        Color? _colorBackup;

        ICommand _switchTabCommand;
        public ICommand SwitchTabCommand => _switchTabCommand ??= new RelayCommand(SwitchTabCommandAction);

        public byte R {
            get { return Color.R; }
            set { Color = Color.FromRgb(value, Color.G, Color.B); }
        }

        public byte G {
            get { return Color.G; }
            set { Color = Color.FromRgb(Color.R, value, Color.B); }
        }

        public byte B {
            get { return Color.B; }
            set { Color = Color.FromRgb(Color.R, Color.G, value); }
        }

        public double H {
            // Rounded to three decimals for display; the setter writes the unrounded value
            // straight to the HSL picker.
            get => Math.Round(colorPickerHSL.H.Value, 3);
            set => colorPickerHSL.H.Value = value;
        }

        public double S {
            get => Math.Round(colorPickerHSL.S.Value, 3);
            set => colorPickerHSL.S.Value = value;
        }

        public double L {
            get => Math.Round(colorPickerHSL.L.Value, 3);
            set => colorPickerHSL.L.Value = value;
        }

        public string Code {
            get => DentalConfig.Utils.ColorUtil.ToHtml(Color);
            set {
                try {
                    // Unparsable text is ignored and the color stays unchanged, so a partly typed
                    // code does not throw.
                    Color = DentalConfig.Utils.ColorUtil.ToWPFColor(DentalConfig.Utils.ColorUtil.FromHtml(value));
                } catch (Exception) { }
            }
        }

        public Color Color {
            get {
                // The HSL picker is the source for reads; the setter writes both pickers so they
                // agree.
                return colorPickerHSL.Color;
            }
            set {
                colorPickerHSL.Color = value;
                colorPickerRGB.Color = value;
                // Only the first assignment after the backup is cleared is kept, so later edits
                // never overwrite the value that cancel restores.
                if (!_colorBackup.HasValue) {
                    _colorBackup = value;
                }
            }
        }

        public bool IsColorGridVisible { 
            get => defaultColorGrid.Visibility == Visibility.Visible;
            set => defaultColorGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }


        public ColorPickerWindow() {
            Owner = Application.Current.MainWindow;
            InitializeComponent();
            DisableCloseButton = true;
            KeyDown += Window_KeyDown;
            DataContext = this;
            // The pickers exist only after InitializeComponent. Red is the start color, and the
            // backup is then cleared so the caller's first assignment becomes the restore value
            // instead of red.
            Color = Colors.Red;
            _colorBackup = null;
            DentalConfig.VisualTreeConfigurator.Walk(this);
            BuildDefaultColorGrid();
        }

        /// <summary>
        /// Clamps to 0..255, for example 2 * 128 = 256 becomes 255.
        /// </summary>
        byte getColorPart(int part) {
            if (part > 255) {
                part = 255;
            }
            if (part < 0) {
                part = 0;
            }
            return (byte)part;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            if (Keyboard.FocusedElement is TextBox) {
                // Moving focus off a text box pushes its typed value to the default Text binding,
                // and then the window is dragged from any empty area.
                Keyboard.Focus(SelectedTab == 0 ? this.colorPickerHSL.C : this.colorPickerRGB.C);
            }
            DragMove();
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Escape || e.Key == Key.Enter) {
                // The first Enter or Escape inside a text box only leaves it; a second press
                // closes the window.
                if (Keyboard.FocusedElement is TextBox) {
                    Keyboard.Focus(SelectedTab == 0 ? this.colorPickerHSL.C : this.colorPickerRGB.C);
                } else {
                    Result = e.Key == Key.Escape ? 0 : 1;
                    FinishDialog();
                }
            }
        }

        void FinishDialog() {
            // On cancel, listeners get the backup color so they can undo the live previews they
            // received.
            if (Result == 0 && _colorBackup.HasValue) {
                OnColorChanged(_colorBackup.Value);
            }
            DisableCloseButton = false;
            Close();
        }


        private void colorPicker_OnColorChanged(object source, Color color) {
            // The picker of the selected tab is taken to be the source, so the other one is
            // updated.
            var other = SelectedTab == 0 ? colorPickerRGB : (IColorPicker)colorPickerHSL;
            if (!echoSet) {
                echoSet = true;
                other.Color = color;
                Notify(nameof(R));
                Notify(nameof(G));
                Notify(nameof(B));
                Notify(nameof(H));
                Notify(nameof(S));
                Notify(nameof(L));
                Notify(nameof(Code));
                OnColorChanged(color);
            } else {
                echoSet = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // For example, a Tag of "0" cancels and "1" accepts.
            Result = int.Parse((sender as Button).Tag.ToString());
            FinishDialog();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void Notify(string propName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        private void BuildDefaultColorGrid() {
            Style style = (Style)Application.Current.FindResource("MaterialDesignRaisedButton");
            List<Color> colors = new List<Color>();
            // Each channel takes 0, 128 or 255, which gives 27 colors ordered from black to white.
            for (int r = 0; r <= 2; r++) {
                for (int g = 0; g <= 2; g++) {
                    for (int b = 0; b <= 2; b++) {
                        colors.Add(Color.FromRgb(getColorPart(r * 128), getColorPart(g * 128), getColorPart(b * 128)));
                    }
                }
            }

            // Silver goes just before white, which makes 28 colors, exactly 7 rows by 4 columns
            // for the index row * 4 + col.
            colors.Insert(colors.Count - 1, Colors.Silver);

            for (int row = 0; row < 7; row++) {
                RowDefinition rowDef = new RowDefinition();
                defaultColorGrid.RowDefinitions.Add(rowDef);

                for (int col = 0; col < 4; col++) {
                    Color color = colors[row * 4 + col];
                    if (row == 0) {
                        ColumnDefinition colDef = new ColumnDefinition();
                        defaultColorGrid.ColumnDefinitions.Add(colDef);
                    }
                    Button button = new Button();
                    button.Click += (o, e) => {
                        // isSet keeps the MouseLeave that follows from reverting the clicked
                        // color.
                        Color = ((button.Background as SolidColorBrush)).Color;
                        isSet = true;
                    };
                    button.MouseEnter += (o, e) => {
                        // Saves the current color, then previews the swatch through Color, which
                        // also raises OnColorChanged.
                        prevColor = Color;
                        Color = ((button.Background as SolidColorBrush)).Color;
                    };
                    button.MouseLeave += (o, e) => {
                        if (!isSet) {
                            Color = prevColor;
                        } else {
                            isSet = false;
                        }
                    };
                    button.Style = style;
                    button.Margin = new Thickness(5);
                    button.Width = 24;
                    button.Height = 24;
                    button.Background = new SolidColorBrush(color);
                    Grid.SetColumn(button, col);
                    Grid.SetRow(button, row);
                    defaultColorGrid.Children.Add(button);
                }
            }
        }

        private void SwitchTabCommandAction(object o) {
            // "0" selects the HSL tab and "1" selects the RGB tab, and both visibility flags are
            // re-raised.
            SelectedTab = int.Parse(o.ToString());
            Notify(nameof(IsRGBVisible));
            Notify(nameof(IsHSLVisible));
        }
    }
}
