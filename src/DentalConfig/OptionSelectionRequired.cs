namespace DentalConfig
{
    /// <summary>
    /// GENERIC DELEGATE
    /// </summary>
    public delegate bool OptionSelectionRequired(int selection);
}
