/*
 * A flags enum for the CNC, XML, image and general-purpose data kinds, where All is 1|2|4|8 = 15.
 * The interface has an init call, an encrypt call taking a file name plus one stream per kind, and
 * a decrypt call that returns kind and stream pairs for the kinds selected by flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DentalConfig.CAM {
    [Flags]
    public enum CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType {
        None=0,
        CNC=1,
        Xml=2,
        Image=4,
        GeneralPurpose=8,
        All=None | CNC | Xml | Image | GeneralPurpose
    }
    public interface CAMMachineEncryptDecryptCNCInterface {
        List<KeyValuePair<CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType, Stream>> DecryptDataFromCAMKernel(string fileName, CAMMachineEncryptDecryptCNCInterfaceDataFromCAMKernelType thisDataTypes);
        bool InitCAMMachineEncryptDecryptCNCInterface();
        void EncryptDataForCAM(string fileName, Stream cncData, Stream xmlData, Stream imgData, Stream gpData);
    }
}
