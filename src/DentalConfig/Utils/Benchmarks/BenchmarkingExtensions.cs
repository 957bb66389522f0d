/*
 * Times code blocks with disposable BenchmarkToken objects and can total the timings per name in a
 * static, thread-safe store that Dump prints through Trace. Timing only happens when the command
 * line contains /benchmark. A token starts its stopwatch on construction, and disposing it stops
 * the watch, adds a sample when accumulation is on, and writes a message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace DentalConfig.Utils.Benchmarks;

public class BenchmarkProfileManager
{
	public enum SortTokenSamplesBy
	{
		None,
		Name,
		TotalTime,
		Samples
	}

	private struct TokenSamples
	{
		public double Total;
		public int Samples;
	}

	private static ConcurrentDictionary<string, TokenSamples> _samples;

	static BenchmarkProfileManager()
	{
		_samples = new ConcurrentDictionary<string, TokenSamples>();
	}

	public static void AddSample(string tokenName, double time)
	{
		// A name's first sample starts at a count of one, so the average in Dump never divides by
		// zero; for example, samples of 12.5 and 7.5 ms give Total 20 and Samples 2, which prints
		// an average of 10.0.
		_samples.AddOrUpdate(tokenName, new TokenSamples { Total = time, Samples = 1 }, (key, oldvalue) => new TokenSamples { Total = oldvalue.Total + time, Samples = oldvalue.Samples + 1 });
	}

	public static int SampleCount => _samples.Count;

	public static void ClearSamples()
	{
		_samples.Clear();
	}
	public static void ClearSamples(string name)
	{
		_samples.TryRemove(name, out _);
	}

	public static KeyValuePair<double, int>? GetTotalSampleTimeAndCount(string tokenName)
	{
		if (_samples.TryGetValue(tokenName, out var foundSample))
		{
			return new KeyValuePair<double, int>(foundSample.Total, foundSample.Samples);
		}

		return null;
	}

	public static void Dump(SortTokenSamplesBy sortSamplesBy = SortTokenSamplesBy.None)
	{
		var orderedSamples = _samples.ToArray();
		// Name and total time sort ascending, while sample count sorts descending because a's
		// count is subtracted from b's.
		if (sortSamplesBy == SortTokenSamplesBy.Name)
		{
			Array.Sort(orderedSamples, (a, b) => a.Key.CompareTo(b.Key));
		}
		else if (sortSamplesBy == SortTokenSamplesBy.TotalTime)
		{
			Array.Sort(orderedSamples, (a, b) => a.Value.Total.CompareTo(b.Value.Total));
		}
		else if (sortSamplesBy == SortTokenSamplesBy.Samples)
		{
			Array.Sort(orderedSamples, (a, b) => b.Value.Samples - a.Value.Samples);
		}
		foreach (var sampleCollection in orderedSamples)
		{
			var sample = sampleCollection.Value;
			Trace.WriteLine($"\"{sampleCollection.Key}\" took a total: {sample.Total,4:0.0} ms, #{sample.Samples} operations, avg: {sample.Total / sample.Samples,4:0.0} ms");
		}
	}
}

public class BenchmarkToken : IDisposable
{
	private readonly string benchmarkText;
	/// <summary>
	/// Both flags are fixed once per process; because the check is a substring match,
	/// /benchmarktokenaccumulate also switches on /benchmark.
	/// </summary>
	private static bool _showBenchmarks = Environment.CommandLine.ToLowerInvariant().Contains("/Benchmark".ToLowerInvariant());
	private static bool _accumulateBenchmarkTokenGlobal = Environment.CommandLine.ToLowerInvariant().Contains("/benchmarktokenaccumulate");

	private Stopwatch _sw;
	private bool _accumulateBenchmarkToken = _accumulateBenchmarkTokenGlobal;

	/// <summary>
	/// When benchmarks are off, the stopwatch stays null, and Dispose and ShowTimeMessage then
	/// return after their null checks without doing anything.
	/// </summary>
	public BenchmarkToken()
	{
		benchmarkText = string.Empty;
		if (!_showBenchmarks)
		{
			return;
		}

		Restart();
	}

	public BenchmarkToken(string text)
		: this(text, _accumulateBenchmarkTokenGlobal)
	{ }

	/// <summary>
	/// Runs the parameterless constructor first, so the stopwatch is already running before the
	/// text is set; with benchmarks off, the text stays empty.
	/// </summary>
	public BenchmarkToken(string text, bool accumulateBenchmarkToken)
		: this()
	{
		_accumulateBenchmarkToken = accumulateBenchmarkToken;
		if (!_showBenchmarks)
		{
			return;
		}

		benchmarkText = text;
	}

	/// <summary>
	/// Records the sample and clears the stopwatch itself, so the Dispose call that follows finds
	/// nothing and writes no message.
	/// </summary>
	public void DisposeWithoutMessage()
	{
		if (_sw != null)
		{
			_sw.Stop();

			if (_accumulateBenchmarkToken)
			{
				BenchmarkProfileManager.AddSample(benchmarkText, _sw.Elapsed.TotalMilliseconds);
			}

			_sw = null;
		}

		Dispose();
	}

	public void Dispose()
	{
		if (_sw != null)
		{
			_sw.Stop();

			// The sample is added before the message is built, so the totals shown include this
			// run.
			if (_accumulateBenchmarkToken)
			{
				BenchmarkProfileManager.AddSample(benchmarkText, _sw.Elapsed.TotalMilliseconds);
			}

			ShowTimeMessage(false);

			_sw = null;
		}
	}

	public void Restart()
	{
		if (!_showBenchmarks)
		{
			return;
		}

		if (_sw == null)
		{
			_sw = new Stopwatch();
			_sw.Start();
		}
		else
		{
			_sw.Restart();
		}
	}

	public void ShowTimeMessageIntermediate(string additionalText)
	{
		ShowTimeMessage(false, additionalText);
	}

	public void ShowTimeMessageAndRestart(string additionalText)
	{
		ShowTimeMessage(false, additionalText);
		Restart();
	}

	/// <summary>
	/// Passing true stops and drops the stopwatch without adding a sample, unlike Dispose.
	/// </summary>
	public void ShowTimeMessage(bool disposeAfterSHow)
	{
		ShowTimeMessage(disposeAfterSHow, null);
	}

	public void ShowTimeMessage(bool disposeAfterSHow, string additionalText)
	{
		if (_sw == null)
		{
			return;
		}

		if (!_showBenchmarks)
		{
			return;
		}

		var elapsedMilliseconds = _sw.ElapsedMilliseconds;

		if (disposeAfterSHow)
		{
			_sw.Stop();
			_sw = null;
		}

		// For text Load, extra text parse and 42 ms, this builds Benchmark(Load - parse): 42 ms,
		// while a token made without text shows Benchmark(): 42 ms.
		var displayText = "Benchmark";
		if (additionalText != null)
		{
			if (benchmarkText != null)
			{
				additionalText = benchmarkText + " - " + additionalText;
			}
		}
		else
		{
			additionalText = benchmarkText;
		}
		if (additionalText != null)
		{
			displayText += "(" + additionalText + ")";
		}

		displayText += ": " + elapsedMilliseconds + " ms";

		// Totals come only from samples already stored under this token's text, so an intermediate
		// message shows earlier completed runs only.
		if (_accumulateBenchmarkToken)
		{
			var sample = BenchmarkProfileManager.GetTotalSampleTimeAndCount(benchmarkText);

			if (sample != null)
			{
				var total = sample.Value.Key;
				var samples = sample.Value.Value;

				displayText += "(TotalTime: " + total + "ms, TotalSamples: " + samples + ")";
			}
		}

		Trace.WriteLine(displayText);
	}
}
