namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    public enum OSNames : int
    {
        /// <summary>
        /// Members are numbered implicitly in declaration order, so inserting one shifts every
        /// later value.
        /// </summary>
        Unknown,

        Win95,
        Win98,
        WinME,

        WinNT40,
        Win2000,
        WinXP,

        /// <summary>Windows Server 2003/R2, includes WinXP x64 and Home Server. Basically all with NT 5.2.</summary>
        WinS2003,

        WinVista,
        Win7,
        WinS2008,
        WinS2008R2,

        Win8,

        WinS2012,

        Win81,

        WinS2012R2,

        Win10,

        WinS2016,

        Undetermined
    }
}
