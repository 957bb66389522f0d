/*
 * COM interop for the Windows shell dialog that lets a user set file associations for an
 * application registry name. Creating the ComImport class instantiates the COM object through its
 * CLSID. Because of PreserveSig, a call through the interface returns the HRESULT directly instead
 * of throwing.
 */
using System;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType (ComInterfaceType.InterfaceIsIUnknown), Guid ("1F76A169-F994-40AC-8FC8-0959E8874710")]
    interface IApplicationAssociationRegistrationUI
    {
        [PreserveSig]
        HResult LaunchAdvancedAssociationUI (string pszAppRegistryName);
    }

    enum HResult : uint
    {
        S_OK = 0x00000000,

        /// <summary>
        /// Invalid arguments
        /// </summary>
        E_INVALIDARG = 0x80070057
    }

    [ComImport, Guid ("1968106D-F3B5-44CF-890E-116FCB9ECEF1"), ClassInterface (ClassInterfaceType.None)]
    class ApplicationAssociationRegistrationUI : IApplicationAssociationRegistrationUI
    {
        [PreserveSig]
        public extern HResult LaunchAdvancedAssociationUI (string pszAppRegistryName);
    }
}
