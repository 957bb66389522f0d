/*
 * Shows a modal prompt with a title, a label and one editable text, and hands the edited text back
 * to the caller. The static ShowDialog builds the control, wraps it in a window and picks an
 * owner. It then copies the arguments into the control's dependency properties and wires the OK
 * and Cancel buttons to the window's DialogResult. Because the constructor makes the control its
 * own DataContext, bindings in the markup read and write these properties directly.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using DentalConfig;

namespace DentalGUIHelper;

    /// <summary>
    /// Interaction logic for TextInputDialog.xaml
    /// </summary>
    public partial class TextInputDialog : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(nameof(TitleText), typeof(string), typeof(TextInputDialog),
                                        new PropertyMetadata(string.Empty));

        public string TitleText
        {
            get => (string)GetValue(TitleTextProperty);
            set => SetValue(TitleTextProperty, value);
        }

        public static readonly DependencyProperty TextBoxLabelTextProperty =
            DependencyProperty.Register(nameof(TextBoxLabelText), typeof(string), typeof(TextInputDialog),
                                        new PropertyMetadata(string.Empty));

        public string TextBoxLabelText
        {
            get => (string)GetValue(TextBoxLabelTextProperty);
            set => SetValue(TextBoxLabelTextProperty, value);
        }

        public static readonly DependencyProperty TextBoxTextProperty =
            DependencyProperty.Register(nameof(TextBoxText), typeof(string), typeof(TextInputDialog),
                                        new PropertyMetadata(string.Empty));

        public string TextBoxText
        {
            get => (string)GetValue(TextBoxTextProperty);
            set => SetValue(TextBoxTextProperty, value);
        }
        #endregion Dependency Properties
        public TextInputDialog()

        {
            InitializeComponent();

            // Bindings without an explicit source resolve against this control, so TitleText,
            // TextBoxLabelText and TextBoxText are reachable from the markup by name.
            DataContext = this;
        }

        public static bool ShowDialog(Window? owner, string title,
                                      string textBoxLabelText,
                                      ref string in_out_textBoxText)
        {
            var uc = new TextInputDialog();
            Window dialogWindow = new SolverenContentInStripeWindow(uc);

            #region Determine Owner

            // With no owner given, the application's main window is used; if there is no current
            // application, the window is left without an owner.
            if (owner == null)
            {
                var app = Application.Current;
                if (app != null)

                    owner = app.MainWindow;
            }

            dialogWindow.Owner = owner;

            #endregion Determine Owner

            #region Prepare Binding

            uc.TitleText = title;
            uc.TextBoxLabelText = textBoxLabelText;
            uc.TextBoxText = in_out_textBoxText;

            #endregion Prepare Binding

            // Setting DialogResult on a window opened with ShowDialog closes it, so these handlers
            // both end the dialog and choose its result.
            uc.buttonOk.Click += (_, _) => dialogWindow.DialogResult = true;
            uc.buttonCancel.Click += (_, _) => dialogWindow.DialogResult = false;

            //Set the focus to the input text box after the window is loaded
            uc.Loaded += (_, _) =>
                         {
                             uc.textBoxInput.Focus();
                             uc.textBoxInput.SelectAll();
                         };

            VisualTreeConfigurator.Walk(uc);

            using var l = new HourGlassHolder.TemporaryDisabledLock();
            // ShowDialog returns bool?, and a window closed without a result yields null, which
            // counts as false here.
            var result = dialogWindow.ShowDialog() == true;
            // The text is copied back whether the user confirmed or not. For example, input "abc"
            // edited to "abcd" and then cancelled returns false, with the ref argument now "abcd",
            // so callers must check the return value first.
            in_out_textBoxText = uc.TextBoxText;

            return result;
        }
    }
