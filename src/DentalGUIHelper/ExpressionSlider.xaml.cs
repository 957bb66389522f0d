/*
 * IExpression yields a double through GetValue. Its attribute makes ExpressionConverter the
 * TypeConverter that System.ComponentModel and XAML use for this type.
 */
using DentalConfig.ExpressionParser;
using System.ComponentModel;
using System.Windows;

namespace DentalGUIHelper
{
    [TypeConverter(typeof(ExpressionConverter))]
    public interface IExpression
    {
        double GetValue();       
    }
}
