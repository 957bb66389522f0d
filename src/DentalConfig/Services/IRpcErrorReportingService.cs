namespace DentalConfig.Services
{
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Service contract for welnodor "Intense Error reporting".
	/// </summary>
	public interface IRpcErrorReportingService
	{
		/// <summary>
		/// Intensified session tracking to improve retrieval of critical problems.
		/// </summary>
		/// <param name="type">Retrieved session status on the EXPECTED execution.</param>
		/// <param name="data">
		/// Data that come along the reported issue which can be inspected at log on server side.
		/// </param>
		/// <param name="callerFilePath">The compiler helps to inject automatically the source file where the resp. RPC function is in.</param>
		/// <param name="nameOfFunction">The compiler helps to inject automatically the parent name where the resp. RPC function is in.</param>
	    void AddSessionEvent(RpcEventType type, List<(string name, string value)> data = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string nameOfFunction = null);

		/// <summary>
		/// Intensified session tracking to improve retrieval of critical problems.
		/// </summary>
		/// <param name="type">Retrieved session status on the UNEXPECTED execution.</param>
		/// <param name="data">
		/// Data that come along the reported issue which can be inspected at log on server side.
		/// </param>
		/// <param name="callerFilePath">The compiler helps to inject automatically the source file where the resp. RPC function is in.</param>
		/// <param name="nameOfFunction">The compiler helps to inject automatically the parent name where the resp. RPC function is in.</param>
        void AddSessionEvent(RpcErrorEventType type, List<(string name, string value)> data = null, [CallerFilePath] string callerFilePath = null, [CallerMemberName] string nameOfFunction = null);

    }
}
