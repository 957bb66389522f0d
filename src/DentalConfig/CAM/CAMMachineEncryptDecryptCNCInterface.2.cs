/*
 * Contract for encrypting CNC, XML, image and general-purpose streams into a named file, and for
 * decrypting a file back into streams tagged by type; an init method reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DentalConfig.CAM
{
  public interface CAMMachineEncryptDecryptCNCInterface
  {
    List<KeyValuePair<CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType, Stream>> DecryptDataFromCAMKernel (String fileName, CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType thisDataTypes);
    Boolean InitCAMMachineEncryptDecryptCNCInterface ();
    void EncryptDataForCAM (String fileName, Stream cncData, Stream xmlData, Stream imgData, Stream gpData);
  }
}
