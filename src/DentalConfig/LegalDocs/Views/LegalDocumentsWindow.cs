using System.Windows;
using System.Windows.Controls;
using DentalConfig.LegalDocs.ViewModels;

namespace DentalConfig.LegalDocs.Views
{
    /// <summary>
    /// Helper window creation methods.
    /// </summary>
    public class LegalDocumentsWindow
    {
        /// <summary>
        /// Shows the <see cref="LegalDocumentsWindow"/> modally.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="vm">The VM.</param>
        /// <param name="titleKeyword">The title keyword.</param>
        /// <returns>The user article choice.</returns>
        public static DentalConfig.LegalDocuments.LegalDocumentsDecision ShowDialog(Window owner, LegalDocumentsViewModel vm, string titleKeyword = "Legal.Title")
        {
            var window = new DentalGUIHelper.DentalToolWindowBase(
                owner,
                new DentalConfig.LegalDocs.Views.LegalDocumentsViewer(),
                titleKeyword)
            {
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // The close button is hidden. The Closed handler below still covers any other way the
            // window closes.
            window.ShowCloseButton = false;
            window.Control.DataContext = vm;

            DentalConfig.LegalDocuments.LegalDocumentsDecision? result = null;
            // Completed sets result before closing, so the "??=" in Closed keeps the user's
            // choice.
            vm.Completed += (r, rememberChoice) =>
            {
                result = new DentalConfig.LegalDocuments.LegalDocumentsDecision(r, rememberChoice);
                // DialogResult is true only for Accepted.
                window.DialogResult = r == LegalDocumentsDialogResult.Accepted;
                window.Close();
            };

            // Fallback if user clicks the X button
            window.Closed += (_, _) =>
            {
                // Closing without a choice counts as Declined, not remembered.
                result ??= new DentalConfig.LegalDocuments.LegalDocumentsDecision(LegalDocumentsDialogResult.Declined, false);
            };

            window.ShowDialog();
            // Closed has run by the time ShowDialog returns, so result holds a decision here.
            return result;
        }
   }
}
