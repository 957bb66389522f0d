/*
 * Holds saved values keyed by the Guid of the originator that stored them.
 */
namespace DentalConfig.SimpleUndoRedo
{
	using System;
	using System.Collections.Generic;

	public class SimpleMemento
	{
		private Dictionary<Guid, object> stateList = new Dictionary<Guid, object>();

		public object GetState(Guid key)
		{
			// Throws KeyNotFoundException for a key that was never set.
			return stateList[key];
		}

		public void SetState(Guid key, object newState)
		{
			stateList[key] = newState;
		}
	}
}
