/*
 * Registration state of an extra scan; Registered is the zero default.
 */
namespace dorlaNia.Model
{
	public enum AdditionalScanRegistrationType
	{
		Registered,
		Unregistered,
		Preregistered
  }
}
