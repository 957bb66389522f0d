using DentalConfig.CAM;

namespace DentalConfig
{
    /// <summary>
    /// Failure is signalled by succeeded being false, not by an exception.
    /// </summary>
    public delegate void ScanFinishedEventHandler(string treatmentPath, bool succeeded, string additionalInfo, int option); //the int is only for pm support. cant control process end in custom code.
}
