/*
 * Runs an action on the thread pool and retries it after a pause until it completes or the failure
 * count reaches maxTries, then reports the outcome as an OpResult; the synchronous entry point
 * blocks on the asynchronous one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DentalConfig.Utils
{
	public class DelegateHelper
	{
		/// <summary>
		/// Blocking access to action with retries.
		/// </summary>
		/// <returns>The action until complete or tries exceeded.</returns>
		/// <param name="action">Action.</param>
		/// <param name="maxTries">Max tries.</param>
		/// <param name="sleepMsBeforeRetry">Sleep ms before retry.</param>
		public static OpResult ExecuteActionUntilCompleteOrTriesExceeded (Action action, string id, int maxTries = 5, int sleepMsBeforeRetry = 200)
		{
			OpResult result = null;
			try {
				// Exceptions thrown while waiting on the task are wrapped together with the id.
				result = Task.Run (async () => {
					return await ExecuteActionUntilCompleteOrTriesExceededAsync (action, id, maxTries, sleepMsBeforeRetry);
				}).Result;
			} catch (Exception e) {
				return OpResult.FromError (new Exception ($"Async action execution failed:{id}", e));
			}
			return result;
		}

		public static async Task<OpResult> ExecuteActionUntilCompleteOrTriesExceededAsync (Action action, string id, int maxTries = 5, int sleepMsBeforeRetry = 200)
		{
			var tryCount = 0;
			var isExecuted = false;
			var exceptions = new List<Exception> ();

			// The do-while always makes at least one attempt, even when maxTries is zero. With
			// maxTries 3 and every attempt throwing, three attempts run and the AggregateException
			// holds all three errors.
			do {
				try {
					await Task.Run (action);
					isExecuted = true;
				} catch (Exception e) {
					tryCount++;
					exceptions.Add (e);
				}
				if (!isExecuted) {
					await Task.Delay (sleepMsBeforeRetry);
				}
			} while (!isExecuted && tryCount < maxTries);

			if (!isExecuted) {
				return OpResult.FromError (new AggregateException ($"Could not execute action: {id}", exceptions));
			}
			return OpResult.FromSuccess ();
		}
	}
}
