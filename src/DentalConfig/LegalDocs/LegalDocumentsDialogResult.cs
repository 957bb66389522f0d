namespace DentalConfig.LegalDocs
{
	/// <summary>
	/// Result of the legal documents dialog.
	/// </summary>
	public enum LegalDocumentsDialogResult
	{
		/// <summary>
		/// Default choice.
		/// </summary>
		None,

		/// <summary>
		/// Accepted everything.
		/// </summary>
		Accepted,

		/// <summary>
		/// Declined eula.
		/// </summary>
		Declined
	}
}
