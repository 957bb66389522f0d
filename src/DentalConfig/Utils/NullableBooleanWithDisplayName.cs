#pragma warning disable format
using System.Collections.Generic;

namespace DentalConfig.Utils;

/// <summary>
/// A data container for plugins that have the option to present a MessageBox result as a
/// boolean :-( (it was done that way currently in the patient overview ui)
/// </summary>
public class NullableBooleanWithDisplayName
{
    /// <summary>
    /// A new list with freshly translated names is built on every get. Items from separate reads
    /// are distinct instances, and the order is always default, true, false.
    /// </summary>
    public static List<NullableBooleanWithDisplayName> AllBooleanValues
    {
        get
        {
            return new List<NullableBooleanWithDisplayName>
            {
                new NullableBooleanWithDisplayName(null,
                    ConfigBase.Translation["NullableBooleanWithDisplayName.Default.DisplayName"]),
                new NullableBooleanWithDisplayName(true,
                    ConfigBase.Translation["NullableBooleanWithDisplayName.True.DisplayName"]),
                new NullableBooleanWithDisplayName(false,
                    ConfigBase.Translation["NullableBooleanWithDisplayName.False.DisplayName"]),
            };
        }
    } //this one for converters in XAML

    /// <summary>
    /// Null stands for the default choice.
    /// </summary>
    public bool? BooleanValue { get; set; }
    public string DisplayName { get; set; }

    public NullableBooleanWithDisplayName(bool? booleanValue, string displayName)
    {
        BooleanValue = booleanValue;
        DisplayName = displayName;
    }
}
#pragma warning restore format
