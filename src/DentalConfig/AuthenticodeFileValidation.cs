/*
 * Decides whether an executable or DLL may be used by checking its Authenticode signature in two
 * stages: the signer certificate read from the file must match one of a fixed list of subject and
 * public-key pairs, and then Windows WinVerifyTrust must accept the file's signature.
 * CheckTrustedExeOrDllCertificateOnFile drives the check through CertificateLoader, IsOurSignature
 * and AuthenticodeTools.IsTrusted, and turns the outcome into a result code. That code decides the
 * session log entries, optional warning dialogs and the boolean returned, and a user's OK on the
 * confirmation dialog can accept a file that failed. AuthenticodeTools builds the native argument
 * blocks in unmanaged memory with the structs and pointer wrapper of this namespace and frees them
 * after the call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Interop;
using DentalConfig;
using DentalConfig.Utils;

// ReSharper disable AssignNullToNotNullAttribute

namespace DentalConfig
{
    internal static class AuthenticodeFileValidation
    {
        /// <summary>
        /// Returns true when the file passes both stages, or when it fails, askToContinue is set
        /// and the user answers OK; otherwise false. showError decides whether certificate details
        /// and exception text reach the dialogs and whether the non-asking path shows a dialog at
        /// all. softwareName only labels the dialogs.
        /// </summary>
        public static bool CheckTrustedExeOrDllCertificateOnFile(string fullPathNameToExeOrDll, bool showError, bool askToContinue, string softwareName = null)
        {
            // Collects detail text for the failure dialogs; it is shown only when showError is
            // true.
            var innerError = "";
            // Only 1 counts as success. The outer catch sets -1 for any exception, so -1 covers a
            // missing file, a certificate that cannot be read and a failed WinVerifyTrust check
            // alike.
            int rc = 0; // 1 = ok, -1 = file not found, -2 = no cert on file or cant read cert, > 1 = other errors
            try
            {
                // A blank path or a missing file is turned into an exception so it takes the same
                // catch path as other failures and ends with rc = -1.
                if (string.IsNullOrWhiteSpace(fullPathNameToExeOrDll) || !File.Exists(fullPathNameToExeOrDll))
                {
                    throw new FileNotFoundException(fullPathNameToExeOrDll);
                }

                // Default label for the dialogs, e.g. C:\App\plugin.dll becomes plugin.dll.
                if (string.IsNullOrWhiteSpace(softwareName))
                {
                    softwareName = Path.GetFileName(fullPathNameToExeOrDll);
                }

                ErrorReporting.AddSessionEvent($"CheckTrustedExeOrDllCertificateOnFile(FileName=\"{fullPathNameToExeOrDll}\")");

                // Only reads the signer certificate embedded in the file; no chain or trust check
                // happens here, which is why a matching certificate still goes through
                // AuthenticodeTools.IsTrusted below.
                var cert = CertificateLoader.LoadCertificateFromSignedFile(fullPathNameToExeOrDll);

                if (cert != null)
                {
                    // Subject, issuer and public key are recorded before the list match, so they
                    // appear whether the failure comes from the list or from the trust check.
                    if (showError)
                    {
                        innerError = "(cert.Subject=\"" + cert.Subject +
                                     "\" cert.Issuer=\"" + cert.Issuer +
                                     "\" cert.PublicKeyString=\"" + cert.GetPublicKeyString() +
                                     "\")";
                    }

                    // The publisher check comes first: a certificate not in KnownCertificates ends
                    // with rc = 2 without calling WinVerifyTrust.
                    if (!IsOurSignature(cert))
                    {
                        rc = 2; // other errors
                    }
                    else
                    {
                        try
                        {
                            // A false result is raised as an exception so the inner catch can tag
                            // the message and rethrow; the outer catch then sets rc to -1.
                            if (!AuthenticodeTools.IsTrusted(fullPathNameToExeOrDll))
                            {
                                throw new Exception("IsTrusted");
                            }

                            rc = 1; // ok
                        }
                        catch (Exception)
                        {
                            // Appended whatever showError is; the later branch clears innerError
                            // when showError is false, so this tag stays out of the dialogs then.
                            innerError += "NotTrused";
                            throw;
                        }
                    }
                }
                else
                {
                    if (showError)
                    {
                        innerError = "No certificate";
                    }
                    rc = -2; // no cert on file or cant read cert
                }
            }
            catch (Exception e)
            {
                // Logged for every exception, which is why the generic failure event below skips
                // rc == -1.
                ErrorReporting.AddSessionEvent($"CheckTrustedExeOrDllCertificateOnFileFailedWithException(FileName=\"{fullPathNameToExeOrDll}\", Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e)})");
                rc = -1; // file not found
                if (showError)
                {
                    innerError += ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e);
                }
            }

            if (rc != 1)
            {
                // Avoids a second failure entry for -1, which the catch already logged with the
                // exception text.
                if (rc != -1) // -1 = file not found
                {
                    ErrorReporting.AddSessionEvent($"CheckTrustedExeOrDllCertificateOnFileFailed(FileName=\"{fullPathNameToExeOrDll}\", ErrorString=\"{innerError}\")");
                }
                if (showError)
                {
                    // Non-empty detail text is moved onto its own line below the warning sentence.
                    if (innerError != "")
                        innerError = Environment.NewLine + innerError;
                }
                else
                {
                    // Without showError no details go into any dialog, including the NotTrused tag
                    // added above.
                    innerError = "";
                }
                // The confirmation dialog is shown whether or not showError is set; only its
                // detail text depends on showError.
                if (askToContinue)
                {
                    // Any result other than OK, such as Cancel or closing the dialog, rejects the
                    // file.
                    if (MessageBoxResult.OK != SolverenMessageBox.Show("WARNING: The software or component '" + softwareName + "' does not have a correct digital security certificate to be used with " + ConfigBase.ApplicationSettings.VendorProductNameAndVersionAndEngineBuild + ", do you really want to continue with that security risk?" + innerError, ConfigBase.ApplicationSettings.VendorProductName + " with component " + softwareName, MessageBoxButton.OKCancel, MessageBoxImage.Warning))
                    {
                        return false;
                    }
                    else
                    {
                        // The user's override is logged so the session record shows that a failed
                        // file was accepted.
                        ErrorReporting.AddSessionEvent("CheckTrustedExeOrDllCertificateOnFileIgnoreAndContinue(FileName=\"" + fullPathNameToExeOrDll + "\")");
                        return true;
                    }

                }
                else // warn only without asking
                {
                    // Without askToContinue and without showError the failure is silent to the
                    // user: only the log entry is written and false is returned.
                    if (showError)
                    {
                        SolverenMessageBox.Show("WARNING: The software or component '" + softwareName + "' does not have a correct digital security certificate to be used with " + ConfigBase.ApplicationSettings.VendorProductNameAndVersionAndEngineBuild + "." + innerError, ConfigBase.ApplicationSettings.VendorProductName + " with component " + softwareName, MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                    ErrorReporting.AddSessionEvent("CheckTrustedExeOrDllCertificateOnFileFailed(FileName=\"" + fullPathNameToExeOrDll + "\")");
                    return false;
                }
            }
            else
            {
                // Example: a file signed with a listed certificate that WinVerifyTrust answers
                // with 0 gives rc = 1, reaches this branch and returns true.
                ErrorReporting.AddSessionEvent("CheckTrustedExeOrDllCertificateOnFileSucceeded(FileName=\"" + fullPathNameToExeOrDll + "\")");
            }

            return true;
        }

        /// <summary>
        /// Accepts the certificate only when one entry matches both its Subject and its public key
        /// string; a matching subject with another key, or the reverse, is rejected.
        /// </summary>
        public static bool IsOurSignature(X509Certificate cert)
        {
            if (cert == null) return false;
            // Each tuple is deconstructed into its subject and key for the comparison.
            foreach ((string subject, string pubKey) in KnownCertificates)
            {
                // Both comparisons are ordinal and case-sensitive, so the subject must equal the
                // distinguished name text exactly, including component order and spacing, and the
                // key must equal the exact text GetPublicKeyString produces.
                if (cert.Subject.Equals(subject) && cert.GetPublicKeyString() == pubKey)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Allowed signer certificates as subject and public-key string pairs. Entries share
        /// subjects and differ in key, and one subject has a different component list, so each pair
        /// is matched literally. Adding a signing certificate means adding its exact Subject text
        /// and GetPublicKeyString output here.
        /// </summary>
        public static Tuple<string, string>[] KnownCertificates { get; } = {
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082020A02820201009348779A572E8FE75561DB0283B3E793E6D35AAC0C3AE77CE3A1EBE52294266DA24CDB013D03BA1C3C2339FFFC4F969D3CF59795838488AF134E93BF6CA034C083F5BB9029A3B7D8B55DECE04ACFC3B3631A8030A7CBB0817838759ECAC0EDEE9BD6CAFE5BE08D70129D5FB0851E4A57ABD00348E6CB9722E75F19E9B357CAD4A1BCBDF3275E7A45A19237EA80E0C4D55C2F5134CFA7F3B33363B823422C48F88901C93C8534EA549C7C4D33BB5846A70465D078FB1979E495746CF995B814FC31EFE34D20C13BE37D9697AE2F84BB465A7B41166676709FFA1BBC544AFD793B768EB703C4DF2EAB5091AF72E96EAAE4F2D88A580606654CCB02BAA3F744CC7ADBBD039ABAFA6973352C4916B69D2A1D2FF166E24A811A318F5A3441AD53072B4A00396501F11ACDF7128655F20CADF80BAD653E10E334CCC6CA31D2F206996EA666649DCBAB158A40B4BE600945B87BD77BD50AF16367420496AD89C6A7C2D326BEFAA22AF747EDE0847209DB0BD7E4DE38F966532AFBB69A259D9507DD04CAAFF517323CB820BB71AFF784647FAA6A8C058EB72D53834A1D931F8688AB83B1F815EB0939F50D4F0DBE8A3D41B54C7651367CC6FCDEB58E569066371405FFBFF82E2FB824762EC6CB899D51435C82ED1A94C4B50CE503AB94EC18CD2DAB8F38445AACE3D9CD013C535C05A69496F6DF2B3E89C3FA1CB9D18ECB0494872F27530203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082020A0282020100B7F8B5ED8C3224757C73B0998A399823DE892CEDE9AE85E5DC7A39EF83A05C44CC500068D87400E1D36A892EBA262772B0F4DDA855ABA8DAF911D47FF45702446E28F001CF89DE1446DAEA2AA8617383B25B3630BD922FBECCDFA9155737385C6E7634AD80868FA30D121FF9D5F32741D62A6635078E93250C384800ED903BEC938F3D7CF871314170968611F124A9B392A0B52014E020A7482979BDE7DAED7AEEDD625B3D69584F04483CB93E5076FF83937B8CC5BE419A3892760617F012C3EF39C649272EC94FCC6E393B7DB0035147BB17C786BF29EE282ED051A37F79CE583D7EF5D959847AE929CAF7537439CBFA5AC07FD9B49762A869EA04DF1C811C3F7F0E34D73B068ED1E55E81E8A4041F957A4766F33F810A4E84EC9E8C912982E9D1FC6D64C3B4B701E05FE8AD05BB017E5D5C578D527B67049A9BAB0947814BB28485B3755B0F9D5D93DDC3B5EA93C091436BB30B62EB1A8A813C7F66021471816316993DED02F23EC0ECBECD7D175CC7B6D909172CBDDE712B0F8490416D7D6AB54256BA71093C2F8C7B9B25AE3FF5707D543420E26909E34D6C4DF38413E230A6AD8280996D06BDC5B720E87663F315E547062FB1288FD581309E5D303557D82795A384A694E048138E8602172926C9B3AD1E23A6655D61EF3DADB5B67D1394E3CBBD9CC794CD8043FFFA8A2D50A679E0EFD01F71D32248D1E4C6D8C7AC270203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082020A0282020100AB0B83F651ADF2844DFDFBF7062D24567DBAC847C862387DD3EEA80FB6B8671715433B8F253DBDC741A62525B9686F11337A27E4DD08F6B45CB9F94C286C200BB393277E3288FE397F62CD617A8339448851BAE0E180F933038D3E458C26FA6435B0A0B5849F2389AED060AFB44983BCD4D1C7E3131B49C40C75892E61C6D2825DFF4E53C900A9A4DC43308B2F209A97502E0CC81B32834C58233E5B56D1F4B9E6ED97BF74B1E01F3311D75216912E11668414C57D3EDA6C5F73F86B8CCDD0762393C7DCE0E6A522A67703B0CA455B803261CDA1C0079A9509927CD064842E149E98FB3B1DC9858B1BDC0C9B3D44FF5B9CAA8254A6133E9E2B69C15BD656C5242826B704D832825BD8C0AA0728D19E87CBE53D52684F8F942CAC9D67AF3227A0D5F06D12E61D436AEAF29A0ADF3F3718E9FB3573D64D3D8A8E439138AB5954BE072BB012A7181FCE272B96DE7E4977C1A4826621415D17B1018B6C74700B3075DC73B9F1A8753EA75D47917E146710141563AADF845D7ABE027DCF2638EF51904EAA4EC9D8BE90FD6FAF7D0D7C4D2B8EBD7E7BF8880B50D7BC9F4252C82A338DCDD3AA48B01C0C6208DE87B7393022A44228A1410A5ADED08C8C71011EA3FAC4B5D3F5D7F23E6A94EA65E4857EE1E481D795B3B4AD2782113BCE5FD96403A9ED443D76AD310C36520C9B64CE83BDF80C45CC3FB1AD79B03B00EB9FF0345AC3F90203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082018A02820181009B4966407FE6966866CC482026B595F168C32416CC11C8945A5C88273843876729932702422F00781C62DE05F9B6B5F1CD649318B273C26D35A092A2578EAD38142BEF14D84E214A3818F898761C3ED9B4B08C8322182D520A28A4A6310D2C7C10AE4E2A9AAD5E379159E6AB4E03FB7F120DB3752612BCCC0F5747DE47B1259184388B3D4640A725D27E4FAC4753ECC7A3546D946F6D8A437F5732D064079027DE581A1AC08731D8E042840440109B62F46993F23634E082F5B7DA08E67230B11C37C34EEABE23B3C9A1776CAB49F0FCFBCBE25A80938A2C0287B6265191B9A8A030F25C96A76A45E5965D1EF1867EF670B05D9A6F11E85DED0439334B12CE5C6AAAE31926A1E4A4AC4B209EC58F15D217EC87758203FC81425B4F68B153F73E82310E2CFF389DC5D6B6AED21FB9FBCF35763A88891847CE3959DD24F4DFC905DCD079425F33E7035E2C72B5976F83F059A66C72C611688A2EB714CE72F388F57C54824A4AF8DBE606768643A495526EC71B1A766432E13050DF82DC817DE7D50203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, C=DE",
                "3082010A0282010100B31046A4EBD65877CC0255DBC8F640E9939293B4EB1DBD7678D018F504FC0D85F0B827E916950FC523658569586BA3BE8FD9EC83810F079D6F65593813000FF894728470F966122505A82BE026D03CA9C82844016E29420E900745A88B3B9D6808AC5EA434CA105B3C73DDC9C7B02D4138ED0A972DB49EC34DC60890006B2AF57BF554B9ABB7EF7B411025F27406A9839743F8AB8BC6A5F5CB076F5712FD162105D47F57E71B403EA69A18AE4091F0A9921F7F1BA26E982F4CF98995B9CCE166B9846C172EBC06FB39D1BDDDC57FF968E5D756D6B1064BBC361ED34DF7BF4BD28DFFCE9074FB1D7CDCB3121E76B5ACFC68B7648F291D541B8EEF6EB3733F09D50203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082010A0282010100B25E600A8622D745250D0F29A1C9E749AC822D9459C4F66EF8318F62E141FACA800D838692BC194561EDC9D79E36451C52B22363922CF0018F0FB24901977B403B789515C628FD0CAD80B6D192C9330C2CEAD4284D60E9F440FFB43B38525F4EB5E2DBC666E503FFC16779A4C3522ECEEB588CD8E4BE46618482B3CF950909C9AB878442CE0DC8D8C2434BA6BC3ADB72207D478EB8DA1AF4DD3C7A1F103E105FEDD1EBC2DCA4F9D9A0F338BE672A844FC6BB1F7B92BC7934283301A35700CE5BF13A9E0DF4518CD3C026366D5E312AB8B48DC89203601E5ECCEDE5A9B8BF5C4039500CDF4F8E140D7434D8D670D532F4159B316CA1535C34847C9E12C3C5EB4D0203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082010A0282010100BE500B80F24B89B705A42C5BE9972E0A1D9374C896D96A83E70DBA869698A462619080FE75D07239C13F1F6AFDC5FE5AB4151D9292E2920AF1B7D2C3C5EB241A802E8C3DC5E15736496D8A17FED9EEC14C0C21FF72F9A473BDB5C3B40E6EF587239E83B033FF842A0BBD9327D70CCFACD0F36C3EB015D6D0AD5F1DC2404ED2FE4025AF1C41497C16760EC5BC477D5300283A156A91B8823FB05C43C7E3E255C65D366C70BBEBB17FA7F3DB5A3EF3E975F481FB738B73940AFD560FBD920444CB33B5E36593AFD315DA9931ED3F419EEEC9C3A28F497276F7604BF249A619A3155F558865304DFA75BF408447D78D158A5F14D8A535BD28996268A5E40032D3ED0203010001"
                ),
            Tuple.Create(
                "CN=welnodor GmbH, O=welnodor GmbH, L=Sampleton, S=Exampleshire, C=DE",
                "3082010A0282010100C5DB694ED1D1A37055AF85EA37AD6789D59C5C802AFAF492319AE1BD589A9AAB3C3FE9D6DD6DD6CD5AD73834073FE8641EEB2CFE7BC61E8ACF997C5A768AAC558A662D24A4DE6EAFF268BF48B0352ADB2ECDD40AC45237479A934E6042DD90871621FDD019A8E66B8E8CF40E656A1A3FC681C7D6E4EB0A067E40D45B9B5B539DC6FFFBA5A1B333371F161BD70DB486CD446F356804E13FC2D27B68BCE0EB2658055E599158754BEEEC2029F4955853B2CA03D003C39405D0987B8DEB21BF6805FA6AD4AE8F9939CC851CE15841074F5E5AF9C17703E9A4CC3B580387246A1CEFEA261EED7E2F8F8488622401EAF45A0769131D610F5C5414FA6CF7A20C3A941F0203010001"
                )
        };
    }


    /// <summary>
    /// Keeps the platform-specific certificate read behind one call, marked Windows-only for
    /// platform analysis.
    /// </summary>
    internal static class CertificateLoader
    {
        [SupportedOSPlatform("windows")]
        public static X509Certificate LoadCertificateFromSignedFile(string path) =>
            X509Certificate.CreateFromSignedFile(path);
    }

    /// <summary>
    /// Calls WinVerifyTrust with argument blocks built in unmanaged memory and reduces its result
    /// to a boolean.
    /// </summary>
    internal static class AuthenticodeTools
    {
        /// <summary>
        /// PreserveSig keeps the raw return value instead of turning failures into exceptions; a
        /// nonzero value means the file was not accepted.
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        /// <summary>
        /// Builds the inputs WinVerifyTrust needs and returns its raw code. The action GUID goes
        /// into the block held by pWinTrustFileInfo, which is sized for a Guid; WINTRUST_DATA is
        /// written into the second block and carries its own unmanaged copy of the file info in
        /// pInfoStruct. All blocks stay alive until the call returns, and the using scopes then
        /// free them in reverse order.
        /// </summary>
        private static uint WinVerifyTrust(string fileName)
        {
            // Authenticode is a Windows function, that verifies signatures
            // fileName is the fully qualified path of the file to be checked
            var winTrustSubjectActionGenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            // Ends as 0 only if the call itself returns 0, the one value IsTrusted accepts.
            uint retval = 0;
            // Guid.Empty leaves pgKnownSubject at zero, so no known subject is passed and this
            // struct's Dispose has nothing to free.
            using (WINTRUST_FILE_INFO winTrustFileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (var pWinTrustFileInfo = new UnmanagedPointer(
                    Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
                    AllocMethod.HGlobal))
            using (UnmanagedPointer pWinTrustData = new UnmanagedPointer(
                  Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
                  AllocMethod.HGlobal))
            {
                // The implicit conversion exposes the raw addresses; the wrappers still own the
                // memory and free it when their using scopes end.
                IntPtr pGuidActionV2 = pWinTrustFileInfo;
                IntPtr pWVTData = pWinTrustData;
                using WINTRUST_DATA winTrustData = new WINTRUST_DATA(winTrustFileInfo);
                // Both blocks must be filled before the call; the native function reads the action
                // GUID and the data structure from these addresses, and through pInfoStruct it
                // reaches the file path copy that winTrustData owns.
                Marshal.StructureToPtr(winTrustSubjectActionGenericVerifyV2, pGuidActionV2, true);
                Marshal.StructureToPtr(winTrustData, pWVTData, true);
                // A zero window handle passes no parent window to the trust check.
                retval = WinVerifyTrust(IntPtr.Zero, pGuidActionV2, pWVTData);
            }
            return retval;
        }

        /// <summary>
        /// Only a return value of exactly 0 counts as trusted; any other code yields false.
        /// </summary>
        public static bool IsTrusted(string fileName)
        {
            return WinVerifyTrust(fileName) == 0;
        }
    }
}
