/*
 * A user control that asks for one line of text, with a static ShowDialog helper that wraps it in
 * a SolverenContentInStripeWindow and shows it modally. The helper fills in the title, label and
 * text. It maps OK and Cancel to the window's DialogResult, which closes the modal window, and
 * focuses and selects the text once the control has loaded. The edited text is written back
 * through the ref parameter whichever way the dialog closes, so callers have to check the returned
 * bool.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalGUIHelper;

/// <summary>
/// Interaction logic for TextInputDialog.xaml
/// </summary>
public partial class TextInputDialog : UserControl
{
    #region Darstellungsassoziierte Eigenschaften

    public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register(nameof(TitleText), typeof(string),
        typeof(TextInputDialog), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TextBoxLabelTextProperty =
        DependencyProperty.Register(nameof(TextBoxLabelText), typeof(string), typeof(TextInputDialog),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TextBoxTextProperty = DependencyProperty.Register(nameof(TextBoxText), typeof(string),
        typeof(TextInputDialog), new PropertyMetadata(string.Empty));


    public string TitleText
    {
        get { return (string)GetValue(TitleTextProperty); }
        set { SetValue(TitleTextProperty, value); }
    }

    public string TextBoxLabelText
    {
        get { return (string)GetValue(TextBoxLabelTextProperty); }
        set { SetValue(TextBoxLabelTextProperty, value); }
    }

    public string TextBoxText
    {
        get { return (string)GetValue(TextBoxTextProperty); }
        set { SetValue(TextBoxTextProperty, value); }
    }

    #endregion

    #region Logik zum Anzeigen des Dialogs

    public TextInputDialog()
    {
        InitializeComponent();

        // Bindings in the control's markup that have no explicit source resolve against this
        // control's own TitleText, TextBoxLabelText and TextBoxText.
        DataContext = this;
    }

    public static bool ShowDialog(Window owner, string title, string textBoxLabelText, ref string in_out_textBoxText)
    {
        TextInputDialog dlg = new();
        Window wnd = new SolverenContentInStripeWindow(dlg);

        // A null owner falls back to the application's main window, and stays null when there is
        // no current Application.
        if (owner == null)
            owner = System.Windows.Application.Current?.MainWindow;

        wnd.Owner = owner;
        dlg.TitleText = title;
        dlg.TextBoxLabelText = textBoxLabelText;
        dlg.TextBoxText = in_out_textBoxText;

        dlg.buttonOk.Click += (sender, e) => wnd.DialogResult = true;
        dlg.buttonCancel.Click += (sender, e) => wnd.DialogResult = false;
        dlg.Loaded += (sender, e) =>
        {
            dlg.textBoxInput.Focus();
            dlg.textBoxInput.SelectAll();
        };

        VisualTreeConfigurator.Walk(dlg);

        // When dialog is shown, hour glass is temporarely disabled. It's not possible to set cursor on hourglass.
        using (var hourGlass = new HourGlassHolder.TemporaryDisabledLock())
        {
            bool? result = wnd.ShowDialog();

            in_out_textBoxText = dlg.TextBoxText;

            // A null result counts as cancelled, the same as the Cancel button.
            return result ?? false;
        }
    }

    #endregion
}
