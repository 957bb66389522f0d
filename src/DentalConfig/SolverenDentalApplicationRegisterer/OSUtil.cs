namespace DentalConfig.SolverenDentalApplicationRegisterer
{
	using System;

	using Microsoft.Win32;

	/// <summary>
	/// Tells which Windows release the program runs on.
	/// </summary>
	public static class OSUtil
	{
		/// <summary>
		/// The release from the OS version number; server and client editions of one version are
		/// told apart by the registry's InstallationType. Not Windows gives Undetermined.
		/// </summary>
		public static OSNames GetOSVersion
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				Version v = os.Version;
				if (os.Platform == PlatformID.Win32Windows)
				{
					if (v.Major != 4)
						return OSNames.Unknown;
					return v.Minor == 0 ? OSNames.Win95 : v.Minor == 10 ? OSNames.Win98 : v.Minor == 90 ? OSNames.WinME : OSNames.Unknown;
				}
				if (os.Platform != PlatformID.Win32NT)
					return OSNames.Undetermined;

				bool server = IsServer();
				switch (v.Major)
				{
					case 4:
						return OSNames.WinNT40;
					case 5:
						return v.Minor == 0 ? OSNames.Win2000 : v.Minor == 1 ? OSNames.WinXP : OSNames.WinS2003;
					case 6:
						switch (v.Minor)
						{
							case 0: return server ? OSNames.WinS2008 : OSNames.WinVista;
							case 1: return server ? OSNames.WinS2008R2 : OSNames.Win7;
							case 2: return server ? OSNames.WinS2012 : OSNames.Win8;
							case 3: return server ? OSNames.WinS2012R2 : OSNames.Win81;
						}
						return OSNames.Unknown;
					case 10:
						return server ? OSNames.WinS2016 : OSNames.Win10;
				}
				return OSNames.Unknown;
			}
		}

		private static bool IsServer()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
			{
				string installationType = key?.GetValue("InstallationType") as string;
				return installationType != null && installationType.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
