/*
 * Runs an action on the thread pool and retries after each failure until it succeeds or the try
 * limit is reached, reporting the outcome as an OpResult. The synchronous method blocks on the
 * async one and wraps anything it throws.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DentalConfig.Utils
{
    public class DelegateHelper
    {
        public static OpResult ExecuteActionUntilCompleteOrTriesExceeded(Action action, string id, int maxTries = 5, int sleepMsBeforeRetry = 200)
        {
            OpResult result = null;
            try
            {
                result = Task.Run(
                async () =>
                {
                    return await ExecuteActionUntilCompleteOrTriesExceededAsync(action, id, maxTries, sleepMsBeforeRetry);
                }).Result;
            }
            catch (Exception e)
            {
                return OpResult.FromError(new Exception($"Async action execution failed:{id}", e));
            }

            return result;
        }

        public async static Task<OpResult> ExecuteActionUntilCompleteOrTriesExceededAsync(Action action, string id, int maxTries = 5, int sleepMsBeforeRetry = 200)
        {
            // tryCount counts failures only. Because of the do-while, the action runs at least
            // once even when maxTries is 0 or less.
            var tryCount = 0;
            var isExecuted = false;
            var exceptions = new List<Exception>();
            do
            {
                try
                {
                    await Task.Run(action);
                    isExecuted = true;
                }
                catch (Exception e)
                {
                    ++tryCount;
                    exceptions.Add(e);
                }
                if(!isExecuted)
                    await Task.Delay(sleepMsBeforeRetry);
            } while (!isExecuted && tryCount < maxTries);
            if (!isExecuted)
            {
                // Every caught exception is kept in the AggregateException, in the order of the
                // tries.
                return OpResult.FromError(
                    new AggregateException($"Could not execute action: {id}", exceptions));
            }

            return OpResult.FromSuccess();
        }
    }
}
