namespace DentalConfig.Services.Interface
{
	/// <summary>
	/// Service contract for a PDF service.
	/// </summary>
	public interface IPDFService
	{
		/// <summary>
		/// Opens the PDF with specified parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		bool OpenPDFWithArguments(PDFOpenParameters parameters);
	}
}
