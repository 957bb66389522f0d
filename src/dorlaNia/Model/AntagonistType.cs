/*
 * Antagonist kinds with explicit codes: ArticulatorUndefined (-2) and Error (-1) sit below
 * Undefined (0), and positive values run from 1 to 12.
 */
namespace dorlaNia.Model
{
  public enum AntagonistType
  {
    ArticulatorUndefined = -2,
		Error = -1,
		Undefined = 0,
    MushBite = 1,
    RegisteredJaws = 2,
    ArticulatorPforzheim = 3,
    ArticulatorPforzheimLegacy = 4,
    ArticulatorKoblach = 5,
    ArticulatorMunich = 6,
    ArticulatorBiberach = 7,
    SoftwareRegistration = 8,
    SoftwareRegistrationAD = 9,
    DigitalImpressionScan = 10,
    ArticulatorBrazil = 11,
    ArticulatorLouisville = 12
  }
}
