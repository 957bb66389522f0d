using System;

namespace DentalConfig
{
  /// <summary>Contains selector for IEWebbrowser rending mode according to http://msdn.microsoft.com/en-us/library/ee330730(v=vs.85).aspx#browser_emulation . </summary>
  public enum IECompatMode
    : Int32
  {
    /// <summary>
    /// Values are browser emulation numbers, not ordinals. Force_IE9 is 9999 and Force_IE8 is 8888,
    /// not 9001 and 8001.
    /// </summary>
    Force_IE11 = 11001,
    IE11 = 11000,
    Force_IE10 = 10001,
    IE10 = 10000,
    Force_IE9 = 9999,
    IE9 = 9000,
    Force_IE8 = 8888,
    IE8 = 8000,
    IE7 = 7000
  }
}
