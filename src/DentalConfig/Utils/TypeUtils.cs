/*
 * Reads property metadata from lambdas such as () => obj.Prop. Both methods take the member
 * expression body: one looks up the PropertyInfo on the accessed object's type, the other returns
 * only the member name.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;



namespace DentalConfig.Utils {
	public class TypeUtils {

		public static PropertyInfo GetPropertyInfo<TValue>(
				Expression<Func<TValue>> memberAccess) {
			return ((MemberExpression)memberAccess.Body).Expression.Type
					.GetProperty(((MemberExpression)memberAccess.Body).Member.Name);
		}

		public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda) {
			if (!(propertyLambda.Body is MemberExpression member))
				throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");

			return member.Member.Name;
		}
	}
}
