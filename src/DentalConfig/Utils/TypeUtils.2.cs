/*
 * Reads member names and property metadata from lambda expressions such as () => obj.Property by
 * inspecting the expression tree, without evaluating it.
 */
using System.Linq.Expressions;
using System;
using System.Reflection;

namespace DentalConfig.Utils
{
    /// <summary>
    /// A utility class to read property names and metadata from lambda expressions.
    /// </summary>
    public class TypeUtils
    {
		public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
		{
			// Body is a MemberExpression only when the lambda is a plain member access; anything
			// else gives null here.
			var me = propertyLambda.Body as MemberExpression;

			if (me == null)
			{
				throw new ArgumentException(
					"You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
			}

			return me.Member.Name;
		}

		public static PropertyInfo GetPropertyInfo<TValue>(Expression<Func<TValue>> memberAccess)
		{
			string propertyName = ((MemberExpression)memberAccess.Body).Member.Name;
			// The property is looked up by name on the static type of the accessed object, e.g. ()
			// => order.Total looks up Total on order's type.
			return ((MemberExpression)memberAccess.Body).Expression!.Type.GetProperty(propertyName)!;
		}

	}
}
