namespace DentalConfig.GenericLibrary
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for validatable objects
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Validates this instance.
        /// An object of this interface provides also versions of its keyword and display informations as well as information about
        /// its compatiblities to be able to return error indicating incompatiblities.
        /// That means, that contextual information about the validated instance is used to return verbose error information.
        /// </summary>
        /// <param name="scene">The scene / config the validated instance shall be contained by.</param>
        /// <param name="alreadyValidatedFiles">A set of already validated files. This is to avoid circular dependencies
        /// and because a file may be validated twice when calling validation functions while the validation hasn't finished yet.</param>
        /// <param name="alreadyValidatedKeywords">A set of already validated keywords. This is to avoid circular dependencies
        /// and because a file may be validated twice when calling validation functions while the validation hasn't finished yet.</param>
        /// <returns>A validation result reporting incompatibilies and providing version information.</returns>
        ValidateResult Validate(
            object scene,
            ref HashSet<string> alreadyValidatedFiles,
            ref HashSet<string> alreadyValidatedKeywords);

        /// <summary>
        /// Keywords of this instance, as tracked across calls in alreadyValidatedKeywords to stop
        /// circular validation.
        /// </summary>
        string[] Keywords { get; }

        /// <summary>
        /// DisplayInformationDescriptorForSelected without the keyword part.
        /// </summary>
        string DisplayInformationDescriptorForSelectedWithoutKeywords { get; }

        string DisplayInformationDescriptorForSelected { get; }

        /// <summary>
        /// Descriptor of the selection as used for CAM.
        /// </summary>
        string CAMDescriptorForSelected { get; }

        string DRMName { get; }
    }
}
