/*
 * Exception tagged with a query type; every constructor adds one to a process-wide static count of
 * created instances.
 */
using System;
using System.Threading;
using DentalConfig.Utils;

namespace DentalConfig;

public class solverenWMIErrorException : Exception
{
	/// <summary>
	/// Interlocked keeps the increment atomic across threads and returns the new total.
	/// </summary>
	public static int solverenWMIErrorExceptionCountIncrease()
	{
		return Interlocked.Increment(ref _solverenWMIErrorExceptionCount);
	}

	public static int solverenWMIErrorExceptionCount => _solverenWMIErrorExceptionCount;

	private static int _solverenWMIErrorExceptionCount;

	public solverenWMIErrorException(string queryType)
		: base("WMIErrorException(Query=" + queryType + ")")
	{
		solverenWMIErrorExceptionCountIncrease();
	}
	
	public solverenWMIErrorException(string queryType, Exception innerException)
		: base($"WMIErrorException(Query={queryType}, InnerExceptionMessage={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(innerException)})", innerException)
	{
		solverenWMIErrorExceptionCountIncrease();
	}
	
	/// <summary>
	/// Chains to the query-type constructor, so it is counted once, with query "undefined".
	/// </summary>
	public solverenWMIErrorException() : this("undefined")
	{
	}
}
