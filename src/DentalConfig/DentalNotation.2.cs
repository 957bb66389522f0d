/*
 * Tooth numbering schemes stored as Int32; FDI two-digit is the default.
 */
using System;

namespace DentalConfig
{
  public enum DentalNotation 
    : Int32
  {
    FDITwoDigit = 0,
    UniversalNumberingSystem = 1,
    Palmer = 2,
    PalmerDigital = 3
  }
}
