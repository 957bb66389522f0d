/*
 * Keeps one converter instance per input and output type pair in a two-level map. AddConverter
 * fills it, RemoveConverter drops single pairs, and GetConverter casts the stored object back to
 * its generic interface.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig.Services
{
	public class ConverterService : IConverterService
	{
		private readonly Dictionary<Type, Dictionary<Type, object>> _converterMap = new Dictionary<Type, Dictionary<Type, object>>();

		public IConverterService AddConverter<TIn, TOut, TConverter>() where TConverter : IConverter<TIn, TOut>, new()
		{
			if (!_converterMap.ContainsKey(typeof(TIn)))
			{
				_converterMap[typeof(TIn)] = new Dictionary<Type, object>();
			}

			// Registering the same pair again replaces the earlier instance, and returning this
			// lets registrations be chained.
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
			// Throws KeyNotFoundException when either type was never registered; it never returns
			// null.
			return (IConverter<TIn, TOut>)_converterMap[typeof(TIn)][typeof(TOut)];
		}
	}
}
