namespace DentalConfig.Services
{

	/// <summary>
	/// Enumeration of all possible error behaviors (unexpected) on executed RPC.
	/// </summary>
	public enum RpcErrorEventType
	{
		/// <summary>
		/// An unexpected/unknown error throwned an exception or produced a HTTP exception code.
		/// </summary>
		UnknownError,

		/// <summary>
		/// The RPC function executed by still not returned a response.
		/// </summary>
		FinishedWithoutResult,

		/// <summary>
		/// Connectivity through proxy or firewall has failed inside the RPC.
		/// </summary>
		NetworkError
	}
}
