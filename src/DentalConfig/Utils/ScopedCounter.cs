/*
 * Counts open handles. Each Increment returns a handle that runs Decrement, and Interlocked keeps
 * the count atomic across threads. Callbacks fire on the step from zero to one and on the return
 * to zero, but only until the counter is disposed.
 */
using System;
using System.Threading;

namespace DentalConfig.Utils {
	public class ScopedCounter : IDisposable {

		private int _counter;
		private Action _onCounterZero;
		private Action _onCounterIncreasedToOne;

		#region diposing
		private int _disposed;
		#endregion

		public int Counter {
			get { return Volatile.Read(ref _counter); }
		}

		public bool HasHandles
		{
			get
			{
				return Volatile.Read(ref _counter)>0;
			}
		}



		public ScopedCounter(Action onCounterZero = null, Action onCounterIncreasedToOne = null) {
			_onCounterZero = onCounterZero;
			_onCounterIncreasedToOne = onCounterIncreasedToOne;
		}

		// Increments the counter and returns an IDisposable handle
		public IDisposable Increment() {
			var newValue = Interlocked.Increment(ref _counter);
			// Only the call whose increment lands exactly on 1 fires; two concurrent calls get 1
			// and 2, so the callback runs once.
			if (newValue == 1 && Volatile.Read(ref _disposed) == 0) {
				_onCounterIncreasedToOne?.Invoke();
			}

			return new DisposableAction(Decrement);
		}

		private void Decrement() {
			var newValue = Interlocked.Decrement(ref _counter);
			if (newValue == 0 && Volatile.Read(ref _disposed) == 0) {
				_onCounterZero?.Invoke();
			}
		}


		#region IDisposable

		public void Dispose() {
			// Exchange lets only the first Dispose act, and both callbacks then stay silent.
			if (Interlocked.Exchange(ref _disposed, 1) == 0) {
				_onCounterZero = null;
			}
		}

		#endregion
	}
}
