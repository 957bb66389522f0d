namespace DentalConfig.LegalDocs.Models
{
	/// <summary>
	/// Document response status codes.
	/// </summary>
	public enum DocumentsResponseStatus
	{
		/// <summary>
		/// Everything fine. Document found.
		/// </summary>
		Ok, 

		/// <summary>
		/// Indicates a access denial on server.
		/// </summary>
		RequestDenied,

		/// <summary>
		/// Could not find associated document.
		/// </summary>
		NotFound,

		/// <summary>
		/// Partially not found documents received.
		/// </summary>
		PartiallyNotFound
	}
}
