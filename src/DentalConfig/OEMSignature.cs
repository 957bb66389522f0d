using System.Collections.Generic;

namespace DentalConfig
{
    /// <summary>
    /// Holds the data for checking shipped files: the verifying key, the covered file names and the
    /// tolerated mismatches. The fields are static readonly, but the List and Dictionary themselves
    /// stay mutable, so entries can still be added or removed at runtime. The tolerance value is
    /// one string of bracketed four-field groups joined with no separator. A new entry is another
    /// four-field bracket group appended to that string, in the same field order.
    /// </summary>
    public class OEMSignature
    {
        /// <summary>
        /// This is the public part of the key pair. It can only verify the signature, it CANNOT CREATE A NEW SIGNATURE for a file.
        /// </summary>
        public static readonly string PublicKey = "6323f1789155240fb1c97a59db7ea8326b45f7fb945a913187d07299bead6e0f";

        /// <summary>
        /// All filenames + extension (must be without path) of files that are shipped by DentalOEM core
        /// </summary>
        public static readonly List<string> FileNames = new List<string> { "RegistrationTool.exe", "DentalConfig.dll", "DentalConfigOems.dll" ,
                                                                           "DentalDeviceProtect.exe", "Core2D.dll", "DentalBiogenericsTool.exe" };
        
        /// <summary>
        /// Entries for which a failing signature check is tolerated.
        /// The keys are partial upper case matches of the ID, the values list version, hash, file name and date of the accepted files.
        /// </summary>
        public static readonly Dictionary<string, string> IgnoreSignatureCheckWhenMatchOccures = new Dictionary<string, string>() { { "BIOGENERICS",
            "[21_01][3beca559b75b487cb63db1d982079c094d264005][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][ed0a9c49867f5af455bf5c82b634c8f6f01bd840][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][733446adad6c3f91849f58731d89432662f775cb][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][6e349e67ca2188099e898d0e30953d670c17e37c][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][c958c29edd8b94279be8790680ec4bff8647c7f2][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][e3beb32157bf9f45eab2c37b900176e7c4e0adc2][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][2466734601b278135abdcd5bc1fcf1730cf8f65c][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][62a7d5e8c845c6cd5b423b958e7c1eaadaabca36][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][1e3fbf03e18efdffbef2c56057d09910712b46e2][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][8f2714cc98180810f3937295890c69d7ae100c36][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][996445efdcc11ad252dfddf2b616199049559a7b][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][0f6fa28d07dfe04f6dd34c300b4d71ee542eeb66][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][4ec1f8a6de35482ed956217beff3242b4ebae1f5][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][881e4564ee86b9ea2984ebb778c105c832d07890][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][46fc2f2391dc934c6f2df9bea7bfca24862dc29f][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][15faf1f383c0aa39195c0bb9ff7370c13f165fb8][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][d63e767b59300f1072d1d69b179ecece5ba20ac5][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][7281e506bc892bb6cd959b5a68cedde4c0038d22][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][36eeafbd430aca8473026b1a28d87d816756a6e7][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][fce2101dac069e8d545c209aece02cc7c1460f8a][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][c65ad76a346bd504766cd1651a61fcb1d02ce4da][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][f8e8209cb8e6d6e0aa29097e369c76698f03c244][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][c2145334b89692f398ad8b1b735a38fa536c3f87][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][865a6db24c41687f0a78bad0dc4865bb1a7e13eb][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][0bcbd2c6e384314043d1a4c8aa89333d607382b6][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][97c53f05d29504b2ab88d788823a36a1ef4dd7db][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][cbdcc9192115942a4f621b2e9755f7d2a423f6b9][Core.dll][2022-03-13 10:00:00.000]" + "[21_01][992eaeece19bd0d76aedc188647141db34274049][Core.dll][2022-03-13 10:00:00.000]" +
            "[21_01][9c72f8dd30a53cd6d53cf47ad042a24633671022][Core.dll][2022-03-13 10:00:00.000]"
                                                                   } };

        /// <summary>
        /// Static readonly, so it is fixed at type initialization and changes only by editing this
        /// line.
        /// </summary>
        public static readonly string RequiredCustomerBranding = "";


    }

}
