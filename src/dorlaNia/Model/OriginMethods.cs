namespace dorlaNia.Model
{
    // The origin is just a new type specifically for the dormevio to help
    // keeping track of different scan types with the same basic scan information
    // This is in here to avoid changing the DentalConfig part of the game plan.
    public static class OriginMethods
    {
        /// <summary>
        /// A null definition or an empty OutputFilename gives Unknown. Any ForcedOrigin other than
        /// Unknown wins over the file name flags.
        /// </summary>
        public static Origin FromFilename(ExtendedScanDefinition esd)
        {
            Origin result = Origin.Unknown;
            if (esd != null)
            {
                result = esd.ForcedOrigin;

                if (result == Origin.Unknown && !string.IsNullOrEmpty(esd.OutputFilename))
                {
                    // 3.3.407.0000: we need to check first if the output file name is flagged explicitly as unregistered
                    if (esd.OutputFilenameIsUnregistered == true)
                    {
                        // The unregistered flag is checked first, so a name flagged both ways
                        // counts as unregistered.
                        result = Origin.Unregistered;
                    } 
                    else if (esd.OutputFilenameIsPreregistered == true)
                    {
                        result = Origin.Preregistered;
                    } 
                    else
                    {
                        // Neither flag true, whether false or null, means registered.
                        result = Origin.Registered;
                    }
                }
            }
            return result;
        }
    }
}
