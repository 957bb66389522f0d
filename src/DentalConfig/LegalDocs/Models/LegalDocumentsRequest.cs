/*
 * Parameters for one download. LegalDocumentService passes each field to
 * LegalDocumentsEndpointBuilder.Build, where a blank LicenseModel is omitted and Docs selects the
 * endpoint.
 */
using System.Collections.Generic;

namespace DentalConfig.LegalDocs.Models
{
    public class LegalDocumentsRequest
    {
        public string Product { get; set; }
        public string ProductVersion { get; set; }
        public string BrandingId { get; set; }
        public string ChannelId { get; set; }
        public string LanguageId { get; set; }
        public string LicenseModel { get; set; }             
        public int EngineBuild { get; set; }          
        public IReadOnlyList<string> Docs { get; set; }               
    }
}
