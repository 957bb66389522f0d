/*
 * Carries the outcome of an operation as a success flag plus zero or more exceptions, instead of
 * throwing. Static factories build failures from a message, an exception or a sequence, and
 * successes with or without a value. The generic subclass adds Result. Errors are read back as
 * plain messages, as full details including inner exceptions, or by rethrowing the first one.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DentalConfig
{
	public class OpResult
	{
		public bool Success { get; set; }
		public IEnumerable<System.Exception> Errors { get; set; }

		public static OpResult FromError(string errorMessage)
		{
			return FromError(new System.Exception(errorMessage));
		}

		public static OpResult FromError(System.Exception error)
		{
			return FromError(new[] { error });
		}

		public static OpResult FromError(IEnumerable<System.Exception> errors)
		{
			return new OpResult()
			{
				Success = false,
				Errors = errors
			};
		}

		public static OpResult FromSuccess()
		{
			return new OpResult()
			{
				Success = true
			};
		}

		public static OpResult<T> FromError<T>(string errorMessage)
		{
			return FromError<T>(new System.Exception(errorMessage));
		}

		public static OpResult<T> FromError<T>(System.Exception error)
		{
			return FromError<T>(new[] { error });
		}

		public static OpResult<T> FromError<T>(IEnumerable<System.Exception> errors)
		{
			return new OpResult<T>()
			{
				Success = false,
				Errors = errors
			};
		}

		public static OpResult<T> FromSuccess<T>()
		{
			// Result is default(T), for example null for reference types or 0 for int.
			return new OpResult<T>()
			{
				Success = true,
				Result = default(T)
			};
		}

		public static OpResult<T> FromSuccess<T>(T result)
		{
			return new OpResult<T>()
			{
				Success = true,
				Result = result
			};
		}

		public String GetErrorMessage()
		{
			// Results built by FromSuccess leave Errors null, so this returns null rather than an
			// empty string.
			if (Errors == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			foreach (System.Exception ex in Errors)
			{
				sb.AppendLine(ex.Message);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns normally when Errors is null or empty; otherwise throws the first exception and
		/// never reaches the rest.
		/// </summary>
		public void ThrowFirstError()
		{
			if (Errors != null)
			{
				foreach (System.Exception ex in Errors)
				{
					throw ex;
				}
			}
		}


		public string GetFullErrorDetails()
		{
			if (Errors == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			foreach (System.Exception ex in Errors)
			{
				// Each exception contributes one line holding its message chain, including inner
				// exceptions.
				sb.AppendLine(
				DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
			}

			return sb.ToString();
		}
	}

	public class OpResult<T> : OpResult
	{
		public T Result { get; set; }
	}
}
