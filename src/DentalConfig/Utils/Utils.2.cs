/*
 * Helpers for converting values to a runtime type, including nullable targets, and for merging one
 * dictionary's entries into another in place.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig.Utils
{
	/// <summary>
	/// A set of general helper methods.
	/// </summary>
	public static class Utils
	{

		public static object ConvertChangeTypeAllowNullable(object originalValue, Type TargetType)
		{
			// GetUnderlyingType returns null unless TargetType is a Nullable<>, e.g. int? gives
			// int, so the conversion targets the inner type.
			Type underlyingType = Nullable.GetUnderlyingType(TargetType);

			if (underlyingType != null)
			{   //if is nullable
				//convert it
				object tempObj = Convert.ChangeType(originalValue, underlyingType);
				//return instance of nullable
				return Activator.CreateInstance(TargetType, tempObj);
			}
			else
			{
				return Convert.ChangeType(originalValue, TargetType);
			}
		}

		/// <summary>
		/// Copies entries from you into me and returns how many were written; with
		/// overwriteExisting false, merging {a:1,b:2} into {a:9} writes only b and returns 1.
		/// </summary>
		public static int MergeDirectory<K, T>(this Dictionary<K, T> me, Dictionary<K, T> you, bool overwriteExisting)
		{
			int changeCount = 0;
			foreach (K key in you.Keys)
			{
				if (overwriteExisting || !me.ContainsKey(key))
				{
					me[key] = you[key];
					++changeCount;
				}
			}
			return changeCount;
		}
	}
}
