using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Shared pieces of the value converters.
/// </summary>
public static class ConverterHelper
{
    /// <summary>
    /// What a multi-value ConvertBack returns to write nothing back: Binding.DoNothing for each
    /// of the count sources.
    /// </summary>
    public static object[] DoNothingBindingArray(int count)
    {
        object[] result = new object[count];
        Array.Fill(result, Binding.DoNothing);
        return result;
    }
}
