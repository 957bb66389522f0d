/*
 * Holds the doctor section of an Rx form for System.Text.Json. Each string defaults to empty, so a
 * field absent from the input reads as empty rather than null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

public class Doctor
{
    public string CompanyName { get; set; } = string.Empty;
    public string ClinicalId { get; set; } = string.Empty;
    public string DoctorId { get; set; } = string.Empty;
    public string IteroDoctorId { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string ClinicAddress { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;

    /// <summary>
    /// On read, JSON properties that match no declared property are collected here; on write they
    /// are emitted again, so unknown fields survive a round trip.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> AdditionalData { get; set; } = new ();
}
