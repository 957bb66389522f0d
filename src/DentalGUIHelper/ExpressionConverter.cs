using System.ComponentModel;
using System.Globalization;

namespace DentalGUIHelper;
/// <summary>
/// Turns a XAML attribute string into an <see cref="IExpression"/>. A number is read with the
/// invariant culture (as XAML writes numbers) and becomes an expression of that constant value.
/// </summary>
public class ExpressionConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string text)
        {
            return new ConstantExpression(double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
        }
        return base.ConvertFrom(context, culture, value);
    }

    private sealed class ConstantExpression : IExpression
    {
        private readonly double _value;

        public ConstantExpression(double value)
        {
            _value = value;
        }

        public double GetValue()
        {
            return _value;
        }
    }
}
