/*
 * Hooks into the WPF data-binding trace source on construction, passes each error-level message
 * line to a callback, and unhooks itself on dispose.
 */
using System;
using System.Diagnostics;

namespace DentalConfig.UI;

public class BindingErrorListener : TraceListener
{
	private readonly Action<string> _errorHandler;

	public BindingErrorListener(Action<string> errorHandler)
	{
		_errorHandler = errorHandler;
		var source = PresentationTraceSources.DataBindingSource;
		source.Listeners.Add(this);
		source.Switch.Level = SourceLevels.Error;
	}

	protected override void Dispose(bool disposing)
	{
		PresentationTraceSources.DataBindingSource.Listeners.Remove(this);
		base.Dispose(disposing);
	}

	public override void WriteLine(string message)
	{
		_errorHandler?.Invoke(message);
	}

	/// <summary>
	/// Only WriteLine reaches the handler, so message fragments sent through Write are dropped.
	/// </summary>
	public override void Write(string message) { }
}
