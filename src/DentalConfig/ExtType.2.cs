using System;

namespace DentalConfig
{
  /// <summary>
  /// This enum defines the opening type of data file.
  /// </summary>
  public enum ExtType 
    : Int32
  {
    /// <summary>Defines unknown data</summary>
    Unknown = 0,
    /// <summary>Defines that the file can be readed from ViewerObject</summary>
    Open = 1,
    /// <summary>Defines that the file can not be readed from ViewerObject</summary>
    Closed = 2,
    /// <summary>Defines that all supported files are choosen.</summary>
    AllSupported = 3
  }
}
