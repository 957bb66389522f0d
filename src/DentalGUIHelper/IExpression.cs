/*
 * An expression that yields a double; type conversion goes through ExpressionConverter.
 */
using System.ComponentModel;

namespace DentalGUIHelper;
[TypeConverter(typeof(ExpressionConverter))]
public interface IExpression
{
    double GetValue();
}
