namespace DentalConfig
{
    /// <summary>
    /// Options of a single message box.
    /// </summary>
    public class SolverenMessageBoxSetting
    {
        /// <summary>
        /// The first (OK) button is disabled while the extra content has validation errors.
        /// </summary>
        public bool DisableOkButtonOnValidationError { get; set; }
    }
}
