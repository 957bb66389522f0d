namespace DentalConfig.Services
{

	/// <summary>
	/// Enumeration of all possible status behaviors expected on executed service client function (wrapped RPC).
	/// </summary>
	public enum RpcEventType
	{
		/// <summary>
		/// Case session will be processed normally, RPC function executed 
		/// </summary>
		Undefined,

		/// <summary>
		/// Respones has been received and the Task of RPC is deactivated.
		/// </summary>
		FinishedWithResult,

		/// <summary>
		/// Service provider reports about progress of executed service_function.
		/// </summary>
		Progress,

		/// <summary>
		/// Exception-like cancellation by a sucessful executed error handler.
		/// </summary>
		Cancelled,

		/// <summary>
		/// Event which is not expected (according to expected progess feedback of execution)
		/// </summary>
		Information,

		/// <summary>
		/// Exception-like cancellation after controlled abortation of operation (e.g. timeout) by proper control code
		/// </summary>
		Warning
	}
}
