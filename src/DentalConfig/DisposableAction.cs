/*
 * Wraps an Action so that it runs when the object is disposed, typically at the end of a using
 * block, with the finalizer as a fallback.
 */
using System;

namespace DentalConfig
{
	/// <summary>
	/// RAII implementation
	/// </summary>
	public class DisposableAction : IDisposable
	{
		private Action _onDispose;

		string _nameForDebuggingPurposes;

		/// <summary>
		/// throws nullexception if onDispose is null
		/// </summary>
		public DisposableAction(Action onDispose, string nameForDebuggingPurposes = null)
		{
			_onDispose = onDispose ?? throw new ArgumentNullException(nameof(onDispose));
			_nameForDebuggingPurposes = nameForDebuggingPurposes;
		}

		public string NameForDebuggingPurposes
		{
			get { return _nameForDebuggingPurposes; }
		}

		public void Dispose()
		{
			// The field is cleared before the call, so later Dispose calls, including the one from
			// the finalizer, do nothing, even if the action threw.
			var onDispose = _onDispose; _onDispose = null; if (onDispose != null) onDispose();
			GC.SuppressFinalize(this);
		}

		~DisposableAction()
		{
			Dispose();
		}
	}
}
