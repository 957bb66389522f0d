using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace DentalConfig
{
    /// <summary>
    /// Represents the result of an operation, providing information about success status and any errors encountered.
    /// </summary>
    /// <remarks>Use this class to return structured information about the outcome of asynchronous or long-running
    /// operations. This allows callers to easily determine success or failure and to retrieve detailed error information if
    /// needed.</remarks>
    public class OpResult
    {
        /// <summary>
        /// Defaults to false, so a result built with new OpResult() counts as failed until it is
        /// marked.
        /// </summary>
        public bool Success { get; set; } = false;

        /// <summary>
        /// Null on success. FromError passes its argument through unchanged, so an error result can
        /// also carry null or an empty list.
        /// </summary>
        public IEnumerable<Exception>? Errors { get; set; }

        public static OpResult FromError(string errorMessage)
        {
            return FromError(new Exception(errorMessage));
        }

        public static OpResult FromError(Exception error)
        {
            return FromError(new[] { error });
        }

        /// <summary>
        /// The sequence is stored as given, so a lazy sequence is enumerated again on every read.
        /// </summary>
        public static OpResult FromError(IEnumerable<Exception>? errors)
        {
            return new OpResult { Success = false, Errors = errors };
        }

        public static OpResult FromSuccess()
        {
            return new OpResult { Success = true };
        }

        /// <summary>
        /// Generic error results are typed OpResult&lt;T?&gt; and leave Result at its default.
        /// </summary>
        public static OpResult<T?> FromError<T>(string errorMessage)
        {
            return FromError<T>(new Exception(errorMessage));
        }

        public static OpResult<T?> FromError<T>(Exception error)
        {
            return FromError<T>(new[] { error });
        }

        public static OpResult<T?> FromError<T>(IEnumerable<Exception>? errors)
        {
            return new OpResult<T?>() { Success = false, Errors = errors };
        }

        public static OpResult<T> FromSuccess<T>()
        {
            return new OpResult<T>() { Success = true, Result = default(T) };
        }

        public static OpResult<T> FromSuccess<T>(T result)
        {
            return new OpResult<T>() { Success = true, Result = result };
        }

        /// <summary>
        /// Returns null when Errors is null, "" when it is empty, and otherwise one line per
        /// message, each ending in a line break.
        /// </summary>
        public string? GetErrorMessage()
        {
            if (this.Errors == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var error in this.Errors)
            {
                sb.AppendLine(error.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns normally when there are no errors; otherwise throws the first one.
        /// </summary>
        public void ThrowFirstError()
        {
            if (this.Errors != null)
            {
                foreach (var error in this.Errors)
                {
                    throw error;
                }
            }
        }

        public string? GetFullErrorDetails()
        {
            if (this.Errors == null)
            {
                return null;
            }

            var sb = new StringBuilder();
            foreach (var error in this.Errors)
            {
                sb.AppendLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(error));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Represents the result of an operation, including an optional result value and a success indicator.
    /// </summary>
    /// <typeparam name="T">The type of the result contained within this operation result.</typeparam>
    public class OpResult<T> : OpResult
    {
        /// <summary>
        /// Set only by FromSuccess; otherwise default(T).
        /// </summary>
        public T Result { get; set; }
    }
}
