using DC = System.Drawing;

namespace DentalConfig
{
  public interface IColorProvider
  {
    /// <summary>
    /// Returns a plain Color, unlike FindColor's nullable result. fallbackKeys is a params array,
    /// so it may be omitted and arrive empty.
    /// </summary>
    System.Drawing.Color GetColor (string key, params string[] fallbackKeys);

    DC.Color? FindColor (string key, params string[] fallbackKeys);

    /// <summary>
    /// Tries to get color with given <paramref name="key"/>
    /// </summary>
    /// <param name="key">Key of color to return</param>
    /// <param name="color">Returned color (or <code>null</code> in case of problems)</param>
    /// <param name="fallbackKeys">Keys of fallback colors if <paramref name="key"/> does not exist</param>
    /// <returns>True is color or fallback color was found, otherwise false</returns>
    bool TryGetColor (string key, out DC.Color? color, params string[] fallbackKeys);
  }
}
