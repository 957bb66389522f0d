using System.Reflection;
using System.Text;

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// "Type: Message" of the exception and of each inner exception, joined by " ---> ". All
        /// inner exceptions of an AggregateException are listed, each in brackets.
        /// </summary>
        public static string GetExceptionMessageIncludingInnerExceptions(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            AppendMessage(sb, ex);
            return sb.ToString();
        }

        private static void AppendMessage(StringBuilder sb, Exception ex)
        {
            sb.Append(ex.GetType().Name).Append(": ").Append(ex.Message);
            if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count > 0)
            {
                sb.Append(" ---> ");
                for (int i = 0; i < aggregate.InnerExceptions.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append('[');
                    AppendMessage(sb, aggregate.InnerExceptions[i]);
                    sb.Append(']');
                }
            }
            else if (ex.InnerException != null)
            {
                sb.Append(" ---> ");
                AppendMessage(sb, ex.InnerException);
            }
        }

        /// <summary>
        /// True when the exception, or the inner exception it wraps, is a cancellation
        /// (OperationCanceledException, TaskCanceledException, ThreadInterruptedException); an
        /// AggregateException counts when all of its inner exceptions do. With
        /// ignoreShutdownExceptions the exceptions thrown because the application shuts down
        /// (solverenWERShutdownException, DAccessSynchronizerAfterShutdownException) count as well.
        /// </summary>
        public static bool IsOperationCancelledExceptionOrSimilarCause(Exception ex, bool ignoreShutdownExceptions = false)
        {
            while (ex != null)
            {
                if (ex is OperationCanceledException || ex is ThreadInterruptedException)
                {
                    return true;
                }
                if (ignoreShutdownExceptions && (ex is solverenWERShutdownException || ex is DAccessSynchronizerAfterShutdownException))
                {
                    return true;
                }
                if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count > 0)
                {
                    return aggregate.InnerExceptions.All(inner => IsOperationCancelledExceptionOrSimilarCause(inner, ignoreShutdownExceptions));
                }
                ex = ex.InnerException;
            }
            return false;
        }
    }
}
