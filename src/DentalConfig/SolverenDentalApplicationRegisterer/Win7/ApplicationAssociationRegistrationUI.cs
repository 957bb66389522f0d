using System;
using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
	/// <summary>
	/// Implementation of Windows Vista ApplicationAssociationRegistrationUI.
	/// </summary>
	[ComImport]
	[Guid("1968106D-F3B5-44CF-890E-116FCB9ECEF1")]
	[ClassInterface(ClassInterfaceType.None)]
	internal class ApplicationAssociationRegistrationUI : IApplicationAssociationRegistrationUI
	{
		/// <inheritdoc />
		public extern HResult LaunchAdvancedAssociationUI([MarshalAs(UnmanagedType.LPWStr)] string pszAppRegistryName);
	}

	/// <summary>
	/// Interface of Windows Vista ApplicationAssociationRegistrationUI.
	/// </summary>
	[ComImport]
	[Guid("1F76A169-F994-40AC-8FC8-0959E8874710")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IApplicationAssociationRegistrationUI
	{
		/// <summary>
		/// Launches the advanced association dialog box available in Windows.
		/// </summary>
		/// <param name="pszAppRegistryName">
		/// An application registered name. This is how the application is identified in the registry.
		/// </param>
		/// <returns>HRESULT code.</returns>
		[PreserveSig]
		HResult LaunchAdvancedAssociationUI([MarshalAs(UnmanagedType.LPWStr)] string pszAppRegistryName);
	}

	/// <summary>
	/// HResult values.
	/// </summary>
	internal enum HResult : uint
	{
		/// <summary>
		/// S_OK HResult.
		/// </summary>
		S_OK = 0x00000000,

		/// <summary>
		/// E_INVALIDARG HResult.
		/// </summary>
		E_INVALIDARG = 0x80070057
	}
}
