/*
 * Serialized by name; Residual is 0 and the next four members are 1 to 4.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
	using System.Text.Json.Serialization;

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum ToothIntegrity
	{
		Residual = 0,
		PreviouslyReconstructed,
		ReplacementPlanned,
		MissingOmit,
		RestorativePlanned,
	}
}
