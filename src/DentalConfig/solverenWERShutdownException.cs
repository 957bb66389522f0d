/*
 * Carries no message or data; only its type identifies the condition.
 */
using System;

namespace DentalConfig;

public class solverenWERShutdownException : Exception
{
	public solverenWERShutdownException()
	{
	}
}
