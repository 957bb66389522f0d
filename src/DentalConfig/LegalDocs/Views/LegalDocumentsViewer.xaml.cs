/*
 * Connects the legal-documents view to its view model. When the control loads, it runs the view
 * model's load command. It passes scroll changes on to a command and fills in each document's
 * accept text in code. Clicked links open outside the app only when they are absolute https
 * addresses; any other link shows a warning.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalConfig.LegalDocs.ViewModels;
using DentalConfig.Utils;

namespace DentalConfig.LegalDocs.Views
{
    /// <summary>
    /// Interaction logic for LegalDocumentsViewer.xaml
    /// </summary>
    public partial class LegalDocumentsViewer : UserControl
    {
        public LegalDocumentsViewer()
        {
            InitializeComponent();
            // Loaded can fire more than once in WPF, for example when the control is added to the
            // visual tree again, so the handler relies on CanExecute to decide whether to load
            // again.
            Loaded += LegalDocumentsViewer_Loaded;
        }

        private async void LegalDocumentsViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The DataContext is set before the dialog is shown, so it is normally in place by the
            // time Loaded fires.
            if (DataContext is not LegalDocumentsViewModel vm)
            {
                return;
            }
            if (!vm.LoadCommand.CanExecute(null))
            {
                return;
            }
            await vm.LoadCommand.ExecuteAsync(null);
        }

        public void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var vm = DataContext as  DentalConfig.LegalDocs.ViewModels.LegalDocumentsViewModel;
            // Comparing with true covers both a missing view model and a command that refuses to
            // run.
            if (vm?.ScrollChangedCommand.CanExecute(e) != true)
            {
                return;
            }
            vm.ScrollChangedCommand.Execute(e);
        }

        /// <summary>
        /// Inlines cannot be bound, so each document's accept text is filled in here; an Inline
        /// belongs to one parent only, so inlines already shown elsewhere are not moved.
        /// </summary>
        private void AcceptText_Loaded(object sender, RoutedEventArgs e)
        {
            // Requiring an empty Inlines collection stops the text from being added twice when
            // Loaded fires again.
            if (sender is TextBlock text && text.Inlines.Count == 0 && text.DataContext is LegalDocumentViewModel doc)
            {
                var inlines = doc.AcceptDocumentWithNavigationButtonInlines;
                if (inlines.All(i => i.Parent == null))
                {
                    text.Inlines.AddRange(inlines);
                }
            }
        }

        private void Hyperlink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var uri = ((System.Windows.Documents.Hyperlink)sender).NavigateUri;
            if (uri == null)
            {
                return;
            }

            // Only absolute https addresses open; an http address or a relative link goes to the
            // warning instead.
            if (uri.IsAbsoluteUri && Uri.UriSchemeHttps.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                ProcessFactory.Start(uri.ToString());
            }
            else
            {
                _ = SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("Legal.LinkNotSecureToOpen", uri), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
