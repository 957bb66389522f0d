/*
 * Describes a shortcut: a title, an instruction, a list of keyboard keys and a list of mouse
 * clicks. A TypeConverter turns comma-separated text into those input lists and back. The derived
 * properties turn the inputs into display pieces or yes/no flags for individual mouse buttons and
 * the Delete key. IsVisible is the only property that raises PropertyChanged.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using DentalConfig;
using EnumerableExtensions;
using System.Windows;
using System.Windows.Input;

namespace DentalGUIHelper;

/// <summary>
/// Base for one input; the derived classes give Value a name fitting its enum.
/// </summary>
public abstract class HotkeyInput<T>
{
    public T Value { get; set; }
}

[DebuggerDisplay("{Key}")]
public class InputKey : HotkeyInput<Key>
{
    public Key Key
    {
        get => Value;
        set => Value = value;
    }
}

[DebuggerDisplay("{MouseClick}")]
public class InputMouse : HotkeyInput<Hotkey.MouseClick>
{
    public Hotkey.MouseClick MouseClick
    {
        get => Value;
        set => Value = value;
    }
}

/// <summary>
/// Converts between text such as "LeftCtrl, S" and a List of T whose Values are members of enum U.
/// </summary>
public class HotkeyInputConverter<T, U> : TypeConverter where T : HotkeyInput<U>, new() where U : Enum
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
            return true;
        return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string str)
        {
            // Entries are trimmed and empty ones dropped, so "LeftCtrl, , S" yields two parts.
            var parts = str.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var result = new List<T>();

            foreach (var part in parts)
            {
                // Enum.TryParse here is case-sensitive, and parts that fail to parse are skipped
                // silently rather than raising an error.
                if (Enum.TryParse(typeof(U), part, out object enumValue) && enumValue is U enumInstance)
                {
                    result.Add(new T { Value = enumInstance });
                }
            }

            return result;
        }

        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string))
        {
            if (value is List<T> hotkeyInputs)
            {
                // Joins with a bare comma, for example "LeftCtrl,S", which ConvertFrom reads back
                // into the same list.
                return string.Join(',', hotkeyInputs.Select(hotkeyInput => hotkeyInput.Value.ToString()));
            }
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }
}

public class Hotkey : INotifyPropertyChanged
{
    private bool _isVisible = true;

    /// <summary>
    /// The converter lets the list be given as comma-separated key names in text.
    /// </summary>
    [TypeConverter(typeof(HotkeyInputConverter<InputKey, Key>))]
    public List<InputKey> Keys { get; set; } = [];

    [TypeConverter(typeof(HotkeyInputConverter<InputMouse, MouseClick>))]
    public List<InputMouse> MouseClicks { get; set; } = [];

    /// <summary>
    /// Parameterless constructor is needed for deserialization
    /// </summary>
    public Hotkey()
    {
    }

    public string Title { get; set; }
    public string Instruction { get; set; }

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible != value)
            {
                _isVisible = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Builds the display pieces of the key combination, with "+" between keys and Ctrl/Shift taken
    /// from the translation table. Delete is left out, and null is returned when there are no keys
    /// or the only key is Delete. Example: [LeftCtrl, S] gives [Ctrl text, "+", "S"].
    /// </summary>
    public List<string> FormattedKeys
    {
        get
        {
            if (Keys.IsNullOrEmpty() || (Keys.Count == 1 && Keys.FirstOrDefault(item => item.Key == Key.Delete) != null))
            {
                return null;
            }
            List<string> formattedKeyList = [];

            for (int i = 0; i < Keys.Count; i++)
            {
                if (Keys[i].Key == Key.Delete)
                {
                    continue;
                }

                string keyAsString = Keys[i].Key switch
                {
                    Key.LeftCtrl or Key.RightCtrl => ConfigBase.Translation["CtrlKey"],
                    Key.LeftShift or Key.RightShift => ConfigBase.Translation["ShiftKey"],
                    _ => Keys[i].Key.ToString(),
                };
                formattedKeyList.Add(keyAsString);

                if (i < Keys.Count - 1)
                {
                    formattedKeyList.Add("+");
                }
            }

            return formattedKeyList;
        }
    }

    public bool IsWithDoubleMouseClickLeft
    {
        get
        {
            if (!MouseClicks.IsNullOrEmpty())
            {
                return MouseClicks.Any(item => item.MouseClick == MouseClick.DoubleLeft);
            }
            else
            {
                return false;
            }
        }
    }

    public bool IsWithDoubleMouseClickRight
    {
        get
        {
            if (!MouseClicks.IsNullOrEmpty())
            {
                return MouseClicks.Any(item => item.MouseClick == MouseClick.DoubleRight);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Also true for DoubleLeft, so a double click counts as a left click here.
    /// </summary>
    public bool IsWithMouseClickLeft
    {
        get
        {
            if (!MouseClicks.IsNullOrEmpty())
            {
                return MouseClicks.Any(item => item.MouseClick == MouseClick.Left || item.MouseClick == MouseClick.DoubleLeft);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Also true for DoubleRight.
    /// </summary>
    public bool IsWithMouseClickRight
    {
        get
        {
            if (!MouseClicks.IsNullOrEmpty())
            {
                return MouseClicks.Any(item => item.MouseClick == MouseClick.Right || item.MouseClick == MouseClick.DoubleRight);
            }
            else
            {
                return false;
            }
        }
    }

    public bool IsWithMouseClickMiddle
    {
        get
        {
            if (!MouseClicks.IsNullOrEmpty())
            {
                return MouseClicks.Any(item => item.MouseClick == MouseClick.Middle);
            }
            else
            {
                return false;
            }
        }
    }

    public bool IsWithDeleteButton
    {
        get
        {
            if (!Keys.IsNullOrEmpty())
            {
                return Keys.Any(item => item.Key == Key.Delete);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// An omitted mouseClicks argument replaces the default empty list with null, which is why the
    /// getters check IsNullOrEmpty.
    /// </summary>
    public Hotkey(string title, string instruction, List<InputKey> keys, List<InputMouse> mouseClicks = null)
    {
        Title = title;
        Instruction = instruction;
        Keys = keys;
        MouseClicks = mouseClicks;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Members are numbered 0 to 4 in declaration order.
    /// </summary>
    public enum MouseClick
    {
        Left = 0,
        Right,
        DoubleLeft,
        DoubleRight,
        Middle
    }
}
