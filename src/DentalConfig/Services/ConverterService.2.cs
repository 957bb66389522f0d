/*
 * Holds one converter instance per input/output type pair in a two-level map keyed first by input
 * type; registering a pair again replaces the earlier instance.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig.Services;

internal class ConverterService : IConverterService
{
	private readonly Dictionary<Type, Dictionary<Type, object>> _converterMap = new();

	public IConverterService AddConverter<TIn, TOut, TConverter>()
		where TConverter : IConverter<TIn, TOut>, new()
	{
		// Create new list for inType
		if (!_converterMap.ContainsKey(typeof(TIn)))
		{
			_converterMap[typeof(TIn)] = new Dictionary<Type, object>();
		}

		// Add outType-converter combo
		_converterMap[typeof(TIn)][typeof(TOut)] = new TConverter();
		return this;
	}

	public void RemoveConverter<TIn, TOut>()
	{
		if (!_converterMap.ContainsKey(typeof(TIn)))
		{
			return;
		}

		_converterMap[typeof(TIn)].Remove(typeof(TOut));
	}

	public IConverter<TIn, TOut> GetConverter<TIn, TOut>()
	{
		// Throws KeyNotFoundException when either the input type or this output type was never
		// registered; nothing is created on demand.
		return (IConverter<TIn, TOut>)_converterMap[typeof(TIn)][typeof(TOut)];
	}
}
