/*
 * Reports the old and new project file names when the treatment changes.
 */
namespace DentalConfig
{
  public delegate void TreatmentChangedEventHandler(string oldDentalProjectFileName, string newDentalProjectFileName);
}
