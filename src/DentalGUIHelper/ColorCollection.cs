using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// A list of colours that a theme can hold as a resource, e.g.
/// &lt;local:ColorCollection x:Key="..."&gt;&lt;Color&gt;#FF3060A0&lt;/Color&gt;...&lt;/local:ColorCollection&gt;;
/// ColorProvider picks one of them by a hash.
/// </summary>
public class ColorCollection : List<Color>
{
}
