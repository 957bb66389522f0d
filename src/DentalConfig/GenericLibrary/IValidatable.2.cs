using System.Collections.Generic;
using DentalConfig.Commands;

namespace DentalConfig.GenericLibrary;
/// <summary>
/// Both sets are passed by ref, so an implementation may replace the instances as well as add to
/// them. Callers must keep using the references they get back when sharing the sets across several
/// Validate calls.
/// </summary>
public interface IValidatable
{
    /// <summary>
    /// Validates the members of the calling object.
    /// </summary>
    /// <param name="scene">The scene from which dependent data can be read.</param>
    /// <returns>Validation result.</returns>
    ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords);

    /// <summary>
    /// To get all keywords of this object
    /// </summary>
    /// <returns></returns>
    string[] Keywords { get; }

    /// <summary>
    /// To get a description about this object to display without all keywords
    /// Needed e.g. for DisplayInformation
    /// </summary>
    /// <returns></returns>
    string DisplayInformationDescriptorForSelectedWithoutKeywords { get; }

    /// <summary>
    /// To get a description about this object to display with all keywords
    /// Needed e.g. for DisplayInformation
    /// </summary>
    /// <returns></returns>
    string DisplayInformationDescriptorForSelected { get; }

    /// <summary>
    /// To get a description about this object to display without all keywords which also have to appear on the CAM-Machine
    /// Needed e.g. for DisplayInformation on CAD PartInfo and CAM-Downloads
    /// </summary>
    /// <returns></returns>
    string CAMDescriptorForSelected { get; }

    string DRMName { get; }
}
