namespace DentalConfig.LegalDocs.Models
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Define all possible types for legal documents.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum LegalDocumentType
    {
        /// <summary>
        /// No type given.
        /// </summary>
        Unknown,

        /// <summary>
        /// Cookie statement.
        /// </summary>
        Cookies,

        /// <summary>
        /// EULA.
        /// </summary>
        Eula,

        /// <summary>
        /// Privacy policy.
        /// </summary>
        Privacy,

        /// <summary>
        /// Terms and Conditions.
        /// </summary>
        Terms
    }
}
