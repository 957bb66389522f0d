namespace DentalConfig.SolverenDentalApplicationRegisterer
{
	using System.Security.AccessControl;
	using System.Security.Principal;

	using DentalConfig.Crypto;
	using DentalConfig.SolverenDentalApplicationRegisterer.Win7;

	using Microsoft.Win32;

	/// <summary>
	/// Values are implicit and follow declaration order, roughly oldest release first; inserting a
	/// member renumbers all later ones.
	/// </summary>
	public enum OSNames
	{
		/// <summary>
		/// Default choice.
		/// </summary>
		Unknown,

		/// <summary>
		/// Win 95.
		/// </summary>
		Win95,

		/// <summary>
		/// Win 98.
		/// </summary>
		Win98,

		/// <summary>
		/// Win ME.
		/// </summary>
		WinME,

		/// <summary>
		/// Win NT 4.
		/// </summary>
		WinNT40,

		/// <summary>
		/// Win 2000.
		/// </summary>
		Win2000,

		/// <summary>
		/// Win XP.
		/// </summary>
		WinXP,

		/// <summary>
		/// Win Server 2003.
		/// </summary>
		WinS2003,

		/// <summary>
		/// Win Vista.
		/// </summary>
		WinVista,

		/// <summary>
		/// Win 7.
		/// </summary>
		Win7,

		/// <summary>
		/// Win Server 2008.
		/// </summary>
		WinS2008,

		/// <summary>
		/// Win Server 2008 R2.
		/// </summary>
		WinS2008R2,

		/// <summary>
		/// Win 8.
		/// </summary>
		Win8,

		/// <summary>
		/// Win Server 2012.
		/// </summary>
		WinS2012,

		/// <summary>
		/// Win 8.1.
		/// </summary>
		Win81,

		/// <summary>
		/// Win Server 2012 R2.
		/// </summary>
		WinS2012R2,

		/// <summary>
		/// Win 10.
		/// </summary>
		Win10,

		/// <summary>
		/// Win Server 2016.
		/// </summary>
		WinS2016,

		/// <summary>
		/// Separate from Unknown, which as the first member is the zero default of an unset field.
		/// </summary>
		Undetermined
	}
}
