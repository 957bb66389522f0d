/*
 * Replaces the [Accept] and [Decline] placeholders in document text with the translated button
 * captions. Null, empty or whitespace-only text is returned unchanged.
 */
using System;
using System.Data.SqlTypes;

namespace DentalConfig.LegalDocuments.Services
{
    internal class DialogButtonCaptionLegalDocumentPreprocessor : ILegalDocumentPreprocessor
    {
        public string Process(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }
            content = content.Replace("[Accept]", DentalConfig.ConfigBase.Translation["Legal.Dialog.Accept"]);
            content = content.Replace("[Decline]", DentalConfig.ConfigBase.Translation["Legal.Dialog.Decline"]);

            return content;
        }
    }
}
