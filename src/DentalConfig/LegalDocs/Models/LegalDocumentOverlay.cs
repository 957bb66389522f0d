namespace DentalConfig.LegalDocs.Models
{
	/// <summary>
	/// Define all possible modes for legal document overlay types.
	/// </summary>
	public enum LegalDocumentOverlay
	{
		/// <summary>
		/// The overlay will look like a modal dialog but not close / shut down dentalconfig (could be used for updates).
		/// </summary>
		TaskBlocking
	}
}
