/*
 * Holds a ChangeType that also accepts Nullable targets, and a dictionary merge that counts the
 * entries it writes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace DentalConfig.Utils {
	public static class Utils {
		public static object ConvertChangeTypeAllowNullable(object originalValue, Type TargetType) {

			Type underlyingType = Nullable.GetUnderlyingType(TargetType);
			if (underlyingType != null) {
				// For int? the value is converted to int and then wrapped via the Nullable
				// constructor, since Convert.ChangeType rejects Nullable target types.
				object underlyingConvert = Convert.ChangeType(originalValue, underlyingType);
				return Activator.CreateInstance(TargetType, underlyingConvert);
			}
			else {
				return Convert.ChangeType(originalValue, TargetType);
			}
		}

		public static int MergeDirectory<K, T>(this Dictionary<K, T> me, Dictionary<K, T> you, bool overwriteExisting) {
			int itemCount = 0;
			foreach (var key in you.Keys) {
				// Without overwrite, existing keys keep their values and are not counted; me {a}
				// merged with {a,b} returns 1.
				if (overwriteExisting || !me.ContainsKey(key)) {
					me[key] = you[key]; itemCount++;
				}
			}
			return itemCount;
		}
	}

}
