/*
 * Builds the clickable button for one answer of the message box from its data. A two-column grid
 * holds an optional 32-pixel icon at its natural width and, in the remaining width, the wrapped
 * caption above the dimmed description. The button is the control's whole content and is exposed
 * together with the data and both text blocks.
 */
using DentalGUIHelper;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// The button of one MultiMessageBox answer: icon, caption and (if any) description.
    /// </summary>
    public class MultiMessageBoxItem : UserControl
    {
        public MultiMessageBoxItem(string keyword)
            : this(MultiMessageBoxItemData.FromKeyword(keyword))
        {
        }

        public MultiMessageBoxItem(MultiMessageBoxItemData data)
        {
            Data = data;

            labelContent = new TextBlock { Text = data.Caption ?? "", TextWrapping = TextWrapping.Wrap, FontWeight = data.IsHighlighted ? FontWeights.Bold : FontWeights.Normal };
            labelDescription = new TextBlock { Text = data.Description ?? "", TextWrapping = TextWrapping.Wrap, Opacity = 0.8 };
            // A null or empty description is collapsed, so it takes no space below the caption.
            labelDescription.Visibility = string.IsNullOrEmpty(data.Description) ? Visibility.Collapsed : Visibility.Visible;

            var texts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(labelContent);
            texts.Children.Add(labelDescription);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            if (data.Icon != null)
            {
                var image = new Image { Source = data.Icon, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0) };
                FrameworkElement icon = image;
                if (!data.UseIconColor)
                {
                    // Without its own colours the icon is wrapped in a RecoloredPresenter whose
                    // fill is bound to the Foreground of the nearest enclosing Button, so it
                    // follows the button's text colour.
                    var recolored = new RecoloredPresenter { Content = image };
                    // This ancestor lookup can only succeed once the grid becomes the button's
                    // content further down.
                    recolored.SetBinding(RecoloredPresenter.FillProperty, new Binding(nameof(Foreground)) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Button), 1) });
                    icon = recolored;
                }
                grid.Children.Add(icon);
            }
            // The texts go into the star column; column 0 is Auto, so it shrinks to nothing when
            // there is no icon.
            Grid.SetColumn(texts, 1);
            grid.Children.Add(texts);

            Button = new Button
            {
                Content = grid,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 4, 0, 4),
            };
            Content = Button;
        }

        public MultiMessageBoxItemData Data { get; }

        public Button Button { get; }

        public TextBlock labelContent { get; }

        public TextBlock labelDescription { get; }
    }
}
