/*
 * Implements a popup color picker that edits one color or, when gradients are allowed, a
 * primary/secondary pair, and reports changes through OnPreviewColorChanged and OnColorChanged.
 * The embedded colorPicker holds the edited color. The R, G, B and HTML text boxes write into it,
 * and its change handler mirrors the value back into those boxes and raises OnColorChanged. In
 * gradient mode, the color of the end whose radio button is not active is parked in
 * nonActiveCurrentColor and swapped with the picker when the user switches ends. OpenPopup sets
 * the starting colors; on close, cancel restores them and any other close reapplies the current
 * selection.
 */
using DentalConfig.MathUtils;
using DentalConfig.Utils;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace DentalConfig {
    /// <summary>
    /// Interaction logic for ColorPickerPopupControl.xaml
    /// </summary>
    public partial class ColorPickerPopupControl : Popup {

        /// <summary>
        /// Colors passed to OpenPopup, sent again through OnColorChanged when the popup is
        /// cancelled.
        /// </summary>
        Media.Color primaryColorBackup;
        Media.Color secondaryColorBackup;
        /// <summary>
        /// Color of the gradient end not currently being edited; InvokeColorChanged pairs it with
        /// the picker's color.
        /// </summary>
        Media.Color nonActiveCurrentColor;
        List<Media.Color> builtinPresets;
        /// <summary>
        /// While open, true means the close is a cancellation; Popup_Opened resets it to false and
        /// CloseOnClick sets it.
        /// </summary>
        bool clearColorOnClose = true;
        public bool ChangingSecondaryColor { get; private set; }

        /// <summary>
        /// After closing, true means the selection was applied and false that it was cancelled,
        /// because Popup_Closed inverts the flag as it handles it.
        /// </summary>
        public bool ApplyColor { get => clearColorOnClose; }

        public event ColorChangedEventHandler OnPreviewColorChanged;
        public event ColorChangedEventHandler OnColorChanged;

        public delegate void ColorChangedEventHandler(Media.Color primaryColor, Media.Color secondaryColor);


        /// <summary>
        /// All three channel boxes share one handler, since each edit rebuilds the whole color from
        /// all three. The preset toggle is hidden when there are no presets, and the contrast info
        /// shows only in the implant-planning app.
        /// </summary>
        public ColorPickerPopupControl(bool allowGradients, List<Media.Color> builtinPresets = null) {
            InitializeComponent();

            rBox.TextChanged += RBox_TextChanged;
            gBox.TextChanged += RBox_TextChanged;
            bBox.TextChanged += RBox_TextChanged;

            this.builtinPresets = builtinPresets;
            if ( builtinPresets == null || builtinPresets.Count == 0 )
                showDefaultColorsBtn.Visibility = Visibility.Hidden;
            else {
                BuildDefaultColorGrid( );
            }

            gradientStackPanel.Visibility = allowGradients ? Visibility.Visible : Visibility.Hidden;
            ContrastInfoTextStackPanel.Visibility = ConfigBase.ApplicationSettings.CurrentApp == DentalApps.ImplantPlanning ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checking gradientChkBox and topRBtn here fires their handlers, which write
        /// nonActiveCurrentColor. The backup step below then overwrites it with the secondary
        /// color, so this order must stay. A secondary color equal to the primary is treated as no
        /// gradient.
        /// </summary>
        public void OpenPopup(Media.Color primaryColor, Media.Color? secondaryColor = null) {

            // Force gradient if secondaryColor is set
            if ( secondaryColor.HasValue && secondaryColor.Value != primaryColor ) {
                gradientChkBox.IsChecked = true;
                topRBtn.IsChecked = true;
                topRBtn.Background = new SolidColorBrush( primaryColor );
            } else
                gradientChkBox.IsChecked = false;

            // Color Backup
            primaryColorBackup = primaryColor;
            // Without a secondary color, both backups equal the primary, so cancelling restores a
            // single solid color.
            if ( secondaryColor != null ) {
                secondaryColorBackup = secondaryColor.Value;
                nonActiveCurrentColor = secondaryColorBackup;
            } else
                secondaryColorBackup = primaryColor;

            // Color Bottombrush
            if ( secondaryColor != null )
                bottomRBtn.Background = new SolidColorBrush( secondaryColorBackup );

            // Open Popup
            IsOpen = true;
        }

        /// <summary>
        /// Adds one grid row per preset and five buttons per row. Each preset becomes a run of
        /// shades computed in HSV and converted back to RGB. Columns are created only while the
        /// first row is filled.
        /// </summary>
        private void BuildDefaultColorGrid() {
            Style buttonStyle = (Style)Application.Current.TryFindResource( "MaterialDesignRaisedButton" );

            // Colorsettings
            for ( int row = 0; row < builtinPresets.Count; row++ ) {
                RowDefinition rowDefinition = new RowDefinition( );
                defaultColorGrid.RowDefinitions.Add( rowDefinition );

                Media.Color startColor = builtinPresets[row];
                float max = Math.Max( startColor.R / 255f, Math.Max( startColor.G / 255f, startColor.B / 255f ) );
                float min = Math.Min( startColor.R / 255f, Math.Min( startColor.G / 255f, startColor.B / 255f ) );
                float hue = ColorUtil.ToWinformsColor( startColor ).GetHue( );

                float c = max - min;
                float s = c / max;
                float v = max;
                // Colored presets step saturation down from s in fifths. Gray presets (c is 0)
                // instead raise v toward white by (1 - v) / 25 per column, accumulating across
                // columns. For black, v starts at 0, SStep is 0.2 and each column adds 0.04,
                // giving channel values 10, 20, 30, 40 and 51.
                float SStep = c == 0 ? 1 - v : s;
                SStep /= 5;

                for ( int column = 0; column < 5; column++ ) {
                    float sAdded = 0;
                    if ( c == 0 ) {
                        v += SStep / 5;
                    } else {
                        sAdded = s - column * SStep;
                    }

                    // HSV-to-RGB conversion: chroma is the colored part, intermediate is the
                    // second channel for the hue's 60° sector, and match is the gray offset added
                    // to every channel. For pure red, column 2 has sAdded 0.6, so chroma is 0.6,
                    // intermediate 0 and match 0.4, giving (255, 102, 102).
                    float chroma = v * sAdded;
                    float intermediate = chroma * ( 1 - Math.Abs( ( hue / 60 ) % 2 - 1 ) );
                    float match = v - chroma;


                    // Picks the channel order from the hue sector; GetHue returns degrees from 0
                    // up to, but not including, 360.
                    if ( hue < 60 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( chroma + match ) * 255 ),
                            G = (byte)( ( intermediate + match ) * 255 ),
                            B = (byte)( ( match ) * 255 ),
                        };
                    } else if ( hue < 120 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( intermediate + match ) * 255 ),
                            G = (byte)( ( chroma + match ) * 255 ),
                            B = (byte)( ( match ) * 255 ),
                        };
                    } else if ( hue < 180 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( match ) * 255 ),
                            G = (byte)( ( chroma + match ) * 255 ),
                            B = (byte)( ( intermediate + match ) * 255 ),
                        };
                    } else if ( hue < 240 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( match ) * 255 ),
                            G = (byte)( ( intermediate + match ) * 255 ),
                            B = (byte)( ( chroma + match ) * 255 ),
                        };
                    } else if ( hue < 300 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( intermediate + match ) * 255 ),
                            G = (byte)( ( match ) * 255 ),
                            B = (byte)( ( chroma + match ) * 255 ),
                        };
                    } else if ( hue < 360 ) {
                        startColor = new Media.Color( ) {
                            R = (byte)( ( chroma + match ) * 255 ),
                            G = (byte)( ( match ) * 255 ),
                            B = (byte)( ( intermediate + match ) * 255 ),
                        };
                    }
                    // The object initializers leave alpha at 0, so it is set to opaque here.
                    startColor.A = 255;

                    if ( row == 0 ) {
                        ColumnDefinition columnDefinition = new ColumnDefinition( );
                        defaultColorGrid.ColumnDefinitions.Add( columnDefinition );
                    }

                    Button button = new Button( );
                    button.Style = buttonStyle;
                    // Hovering previews the button's color without changing the picker. Leaving
                    // sends Transparent for both colors. A click commits by setting the picker,
                    // which raises its change handler.
                    button.MouseEnter += ( object sender, MouseEventArgs e ) => {
                        InvokeColorChanged( true, ( (SolidColorBrush)button.Background ).Color );
                    };
                    button.MouseLeave += ( object sender, MouseEventArgs e ) => {
                        OnPreviewColorChanged?.Invoke( Media.Colors.Transparent, Media.Colors.Transparent );
                    };
                    button.Click += ( object sender, RoutedEventArgs e ) => {
                        colorPicker.Color = ( (SolidColorBrush)button.Background ).Color;
                    };
                    button.Margin = new Thickness( 3 );
                    button.Width = 24;
                    button.Height = 24;
                    button.Background = new SolidColorBrush( startColor );
                    Grid.SetColumn( button, column );
                    Grid.SetRow( button, row );
                    defaultColorGrid.Children.Add( button );

                }
            }

        }

        /// <summary>
        /// Unparseable text leaves a channel at 0, since TryParse outputs 0 on failure. Each value
        /// passes through Clamp(0, 255) before the byte conversion. Setting colorPicker.Color then
        /// flows back through ColorPicker_OnColorChanged.
        /// </summary>
        private void RebuildColor() {
            int.TryParse( rBox.Text, out int value );
            value = value.Clamp( 0, 255 );
            byte r = Convert.ToByte( value );
            int.TryParse( gBox.Text, out value );
            value = value.Clamp( 0, 255 );
            byte g = Convert.ToByte( value );
            int.TryParse( bBox.Text, out value );
            value = value.Clamp( 0, 255 );
            byte b = Convert.ToByte( value );
            colorPicker.Color = new Media.Color( ) {
                A = 255,
                R = r,
                G = g,
                B = b                
            };
        }

        private void SetHTMLColor(Media.Color color) {
            var drawingColor = ColorProvider.GetColorSystemDrawing( color );
            string htmlcode = System.Drawing.ColorTranslator.ToHtml( drawingColor  );
            htmlTextbox.Text = ( htmlcode );
        }

        /// <summary>
        /// Writing the boxes raises RBox_TextChanged, which rebuilds the color from them. The
        /// active gradient radio button is repainted to show the color being edited.
        /// </summary>
        private void UpdateColorPickerTextBoxes(Media.Color color) {
            rBox.Text = "" + color.R;
            gBox.Text = "" + color.G;
            bBox.Text = "" + color.B;
            if ( topRBtn.IsChecked == true )
                topRBtn.Background = new SolidColorBrush( color );
            else if ( bottomRBtn != null && bottomRBtn.IsChecked == true )
                bottomRBtn.Background = new SolidColorBrush( color );
        }

        /// <summary>
        /// Keeps the text boxes and the radio-button swatch in step with the picker, then reports
        /// the committed pair to the owner.
        /// </summary>
        private void ColorPicker_OnColorChanged(object source, Media.Color color) {
            SetHTMLColor( color );
            UpdateColorPickerTextBoxes( color );
            InvokeColorChanged( false );
        }

        /// <summary>
        /// Uses the given color, or the picker's color when none is given. In gradient mode that
        /// color goes to the end whose radio button is active, and nonActiveCurrentColor fills the
        /// other end. Otherwise both ends get the same color.
        /// </summary>
        private void InvokeColorChanged(bool preview, Media.Color? color = null) {

            Media.Color primaryColor;
            Media.Color secondaryColor;
            Media.Color targetColor = colorPicker.Color;
            if ( color.HasValue )
                targetColor = color.Value;
            // Set Colors   
            if ( gradientChkBox.IsChecked.Value ) {
                if ( topRBtn.IsChecked.Value ) {
                    primaryColor = targetColor;
                    secondaryColor = nonActiveCurrentColor;
                } else {
                    primaryColor = nonActiveCurrentColor;
                    secondaryColor = targetColor;
                }
            } else {
                primaryColor = targetColor;
                secondaryColor = primaryColor;
            }

            // Invoke
            if ( preview )
                OnPreviewColorChanged?.Invoke( primaryColor, secondaryColor );
            else
                OnColorChanged?.Invoke( primaryColor, secondaryColor );
        }

        /// <summary>
        /// Only the cancel button marks the close as a cancellation; any other button applies the
        /// selection.
        /// </summary>
        private void CloseOnClick(object sender, RoutedEventArgs e) {
            clearColorOnClose = ( sender == cancelBTN );
            IsOpen = false;
        }

        #region EVENTS
        /// <summary>
        /// Detaches the picker handler so changes made while closed raise nothing. A cancellation
        /// restores the backups; otherwise the current selection is reported again.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e) {
            colorPicker.OnColorChanged -= ColorPicker_OnColorChanged;

            // Clear or Apply Color
            if ( clearColorOnClose ) {
                clearColorOnClose = false;
                OnColorChanged?.Invoke( primaryColorBackup, secondaryColorBackup );
            } else {
                clearColorOnClose = true;
                InvokeColorChanged( false );
            }
        }

        /// <summary>
        /// Loads the primary backup into the picker and calls the change handler directly, so the
        /// boxes and the owner start in sync. Removing the handler before adding it keeps it from
        /// being attached twice across repeated openings. Resetting the flag makes any close other
        /// than cancel an apply.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e) {
            clearColorOnClose = false;
            colorPicker.Color = primaryColorBackup;
            ColorPicker_OnColorChanged( null, colorPicker.Color );
            colorPicker.OnColorChanged -= ColorPicker_OnColorChanged;
            colorPicker.OnColorChanged += ColorPicker_OnColorChanged;
        }

        private void showDefaultColorsBtn_Click(object sender, RoutedEventArgs e) {
            if ( defaultColorGrid.Visibility == Visibility.Collapsed ) {
                defaultColorGrid.Visibility = Visibility.Visible;
                DialogSeparator.Visibility = Visibility.Visible;
            } else {
                defaultColorGrid.Visibility = Visibility.Collapsed;
                DialogSeparator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only seven-character text such as #RRGGBB is parsed, so partial typing is ignored. Text
        /// the converter rejects leaves the picker unchanged.
        /// </summary>
        private void htmlTextbox_TextChanged(object sender, TextChangedEventArgs e) {
            if ( htmlTextbox.Text.Length != 7 )
                return;

            Media.Color newColor = colorPicker.Color;

            try {
                newColor = (Media.Color)Media.ColorConverter.ConvertFromString( htmlTextbox.Text );
                colorPicker.Color = (newColor);
            } catch {

            }
        }

        /// <summary>
        /// Strips non-digits; setting Text raises this handler again, and that pass finds nothing
        /// to strip. An emptied box becomes 0 with the digit selected, so the next keystroke
        /// replaces it.
        /// </summary>
        private void RBox_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox target = sender as TextBox;
            string fullNewText = Regex.Replace( target.Text, "[^\\d]", "" );
            if ( fullNewText != target.Text ) {
                target.Text = fullNewText;
            }

            if ( target.Text == string.Empty ) {
                target.Text = "0";
                target.SelectionLength = 1;
            }

            RebuildColor( );
        }

        /// <summary>
        /// Switching gradient ends swaps the picker's color with nonActiveCurrentColor. The picker
        /// handler is detached during the swap, so the switch itself does not raise OnColorChanged.
        /// </summary>
        private void topRBtn_Checked(object sender, RoutedEventArgs e) {
            ChangingSecondaryColor = false;
            Media.Color previousColor = colorPicker.Color;
            colorPicker.OnColorChanged -= ColorPicker_OnColorChanged;
            colorPicker.Color = nonActiveCurrentColor;
            SetHTMLColor( nonActiveCurrentColor );
            UpdateColorPickerTextBoxes( nonActiveCurrentColor );
            colorPicker.OnColorChanged += ColorPicker_OnColorChanged;
            nonActiveCurrentColor = previousColor;
        }

        /// <summary>
        /// Mirror of topRBtn_Checked for the bottom end. ChangingSecondaryColor tells outside code
        /// which end is being edited.
        /// </summary>
        private void topRBtn_Unchecked(object sender, RoutedEventArgs e) {
            ChangingSecondaryColor = true;

            Media.Color previousColor = colorPicker.Color;
            colorPicker.OnColorChanged -= ColorPicker_OnColorChanged;
            colorPicker.Color = nonActiveCurrentColor;
            SetHTMLColor( nonActiveCurrentColor );
            UpdateColorPickerTextBoxes( nonActiveCurrentColor );
            colorPicker.OnColorChanged += ColorPicker_OnColorChanged;
            nonActiveCurrentColor = previousColor;
        }

        /// <summary>
        /// Entering gradient mode starts both ends from the current color by saving it as the
        /// inactive end.
        /// </summary>
        private void gradientChkBox_Checked(object sender, RoutedEventArgs e) {
            nonActiveCurrentColor = colorPicker.Color;
            colorPicker.ColorFrameVisibility = Visibility.Hidden;
        }

        private void gradientChkBox_Unchecked(object sender, RoutedEventArgs e) {
            colorPicker.ColorFrameVisibility = Visibility.Visible;
        }
        #endregion
    }
}
