using System;

namespace DentalConfig
{
  /// <summary>
  /// for future
  /// </summary>
  /// <remarks>API is not stable.</remarks>
  public enum IOMode
    : Int32
  {
    /// <summary>
    /// ReadWrite is 3, the bitwise OR of Read (1) and Write (2).
    /// </summary>
    None = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3
  }
}
