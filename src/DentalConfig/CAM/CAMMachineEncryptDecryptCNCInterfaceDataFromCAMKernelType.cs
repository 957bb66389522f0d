/*
 * Bit flags choosing which streams to decrypt; All is 15, the OR of the four kinds.
 */
using System;

namespace DentalConfig.CAM
{
  [Flags]
  public enum CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType
  {
    None = 0,
    CNC = 1,
    Xml = 2,
    Image = 4,
    GeneralPurpose = 8,
    All =  CNC
          |Xml
          |Image
          |GeneralPurpose
  }
}
