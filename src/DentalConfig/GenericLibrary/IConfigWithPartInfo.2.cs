using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using DentalConfig.Model;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// General base interface for solveren libraries with signatures and thus part info
    /// Right now there are only the general config library and scan config library implementing this
    /// </summary>
    public interface IConfigWithPartInfo
    {
        // Part info related methods

        /// <summary>
        /// The current required InfoSignature used when creating a new signed (Part)config
        /// So for the moment evaluates to the InfoSignatureV6, 
        /// as this Signature includes Geometry-FromFileClear-Check
        /// 
        /// So if someone would duplicate a (custom)config with an old stamp the new RequiredInfoSignature would be applied
        /// 
        /// NOTE: If this is not guaranteed then it is NOT allowed to implement "RequiredInfoSignature"
        ///       as this can break ALL SIGNATURES AT ONCE!
        /// </summary>
        IInfoSignature RequiredInfoSignature { get; }

        /// <summary>
        /// Caches to avoid calling RequiredInfoSignature more often than necessary
        /// </summary>
        IInfoSignature RequiredInfoSignatureCached { get; }

        /// <summary>
        /// Return the signature matching this exact version.
        /// Returns null if no signature of this version exists
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        IInfoSignature InfoSignatureByVersion(uint version);

        /// <summary>
        /// Find the signature for given genericInfoSignature type
        /// Returns null if there is no signature found with this type
        /// </summary>
        /// <param name="genericInfoSignatureType"></param>
        /// <returns></returns>
        IInfoSignature InfoSignatureByType(Type genericInfoSignatureType);

        /// <summary>
        /// All InfoSignatures
        /// </summary>
        IEnumerable<IInfoSignature> InfoSignatures { get; }

        /// <summary>
        /// Returns the PartInfo key for the currently active library
        /// null if IsSignedConfig == false
        /// </summary>
        IPartInfoKeyValue SelectedPartInfoPublicKey { get; }

        /// <summary>
        /// Is this a signed libray which allows "DisableEncryptLogic"
        /// </summary>
        bool IsSignedConfig { get; }

        /// <summary>
        /// Same as <see cref="IsSignedConfig"/> but even returns true
        /// if SoftwareVersionConstraintMismatch is true. Needed by
        /// DentalDXPluginDesignerControl who cannot process not by
        /// Planer recognized libraries, but the control always should
        /// do the real checking and say why the DesignerControl cannot
        /// be activated.
        /// </summary>
        bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint { get; }

        /// <summary>
        /// Get if PartInfo is valid or not
        /// </summary>
        bool IsValid { get; }
    }
}
