/*
 * Holds the user's dialog choice and whether to remember it.
 */
using System.Windows.Controls;

namespace DentalConfig.LegalDocuments
{
    public record LegalDocumentsDecision(DentalConfig.LegalDocs.LegalDocumentsDialogResult Choice, bool RememberChoice);
}
