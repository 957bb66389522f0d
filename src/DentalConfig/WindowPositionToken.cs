using welnodor;
using System;

namespace DentalConfig
{
  /// <remarks>
  /// Struct provides a strict serialization to string shape.
  /// <para>Needed for [SessionStateSaving].</para>
  /// </remarks>
  [Serializable]
  [GenerateXmlSerializerInclude]
  public struct WindowPositionToken
  {
    /// <summary>
    /// Plain int pixel fields. The nullable DPI and relative fields below are null when read from
    /// tokens that lack them.
    /// </summary>
    public int Left;
    public int Top;
    public int Width;
    public int Height;
    /// <remarks>Old serialized window token may miss this.</remarks>
    public double? DpiScaleX;
    /// <remarks>Old serialized window token may miss this.</remarks>
    public double? DpiScaleY;
    /// <summary>
    /// Contains dpi as given at MonitorDpiResettingWindowToMonitor load.
    /// </summary>
    /// <remarks>Old serialized window token may miss this.</remarks>
    public double? DpiX;
    /// <summary>
    /// Contains dpi as given at MonitorDpiResettingWindowToMonitor load.
    /// </summary>
    /// <remarks>Old serialized window token may miss this.</remarks>
    public double? DpiY;
    /// <summary>May be null for Window.Owner==null.</summary>
    /// <remarks>Old serialized window token may miss this.</remarks>
    public double? RelativePositionOnScreenX;
    /// <summary>May be null for Window.Owner==null.</summary>
    /// <remarks>Old serialized window token may miss this. Do NOT Dependen on .RelativePositionOnScreen[X|Y], the monitor might be gone.</remarks>
    public double? RelativePositionOnScreenY;
    /// <summary>
    /// When absent from a serialized token, this reads as None (0).
    /// </summary>
    public AnchorPositon AnchorPosition;
    /// <summary>
    /// Lowercase, unlike the other fields. Public field names form the serialized shape, so
    /// renaming one breaks stored tokens.
    /// </summary>
    public bool maximized;
  }
}
