namespace DentalConfig.Lookup
{
    /// <summary>
    /// A value the settings give an environment variable that is not set yet.
    /// </summary>
    public class EnvironmentVariableDefault
    {
        public string Key;
        public string Value;
    }
}
