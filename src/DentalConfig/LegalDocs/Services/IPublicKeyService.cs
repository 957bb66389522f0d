namespace DentalConfig.LegalDocs.Services
{
    using System.Collections.Generic;

    using Microsoft.IdentityModel.Tokens;

    /// <summary>
    /// The SecurityKey list fits TokenValidationParameters.IssuerSigningKeys directly.
    /// </summary>
    public interface IPublicKeyService
    {
        /// <summary>
        /// Gets all available public keys as RSAKey Objects.
        /// </summary>
        /// <returns>
        /// List of <see cref="SecurityKey"/>
        /// </returns>
        List<SecurityKey> GetKeys();
    }
}
