namespace DentalConfig
{
    /// <summary>
    /// A named registry value; the subclasses hold the data of each value kind.
    /// </summary>
    public abstract class WinRegistryValue
    {
        public string Name;
    }
}
