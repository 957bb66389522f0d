/*
 * Holds fixed facts about the build as static fields that other code can read at run time.
 */
using System;

namespace DentalConfig
{
    public static class BuildInfo
    {
        /// <summary>
        /// These are static readonly rather than const, so callers read the values from this
        /// assembly at run time instead of having them copied in at compile time.
        /// </summary>
        public static readonly Int32 BuildNumberDay = 8820;
        /// <summary>
        /// One descriptive text about the build, kept as a single string; nothing in this class
        /// splits or parses it.
        /// </summary>
        public static readonly String BuildSystemString = "welnodor GmbH, Dental CAD, Build System, Date: 2024-02-24-22:00:00, BuildDay: 8820, Type: generic-lab-net6, Compiler: VC2022-64bit MSBuild: 17.6.3.22601 CL: 19.36.32545 CSC: 4.6.0-3.23329.3, DotNetVersion: 6.0, VSSolution: DentalCAD/DentalCADWithDentalBaseForScanners.sln, VSConfiguration: ReleaseNET6|x64, BranchName: release3.2, Revisions: selmetec/buildscripts.git@a72b8bc7b5bf55ed669e1614e68a4a2026aa3d09 selmetec/dentalbase.git@21f1611502a523bc7de09ddf2d048e24f43597bd selmetec/dentalbase.snk.git@79f7b9f95286951e0ccff7218b53156f3f86f12a selmetec/DentalBaseDotNetCSharp.git@2c4334e1d53dc988de9ec0deff38e099ce508a86 selmetec/dentalcad.git@2f3c38f6f9a65d37b09a38d864fb7e5af7c8ae38 selmetec/DentalCADAppLibraryTester.git@11d998973275764baec9ed281200bc7b23d98783 selmetec/DentalCADexocam.git@f25de05e2583d5770698bd2bc8227a7a6305d270 selmetec/DentalCADLibrary.git@ff506771a750e9d8b375b25e045ded91da17dd0b selmetec/dentalconfig.git@0595fd1a545086973189f7be97d8d2efd50f685a selmetec/DentalConfigControl.git@8f69f10cc661402772c3bae7fadc4d3a3ba2fa86 selmetec/dentalscanners.git@af2d440aee206d7e00fb226b5ea16fa77c016483 selmetec/DLL.git@cd04004e7cadb23a6593f634312559f95bcbe311 selmetec/encryption.git@aa2763b4f3401a468bdea21c8f8a6a41810984ad selmetec/exocadlicenseclientcsharp.git@b4f05494fe8d57427c754f3e332a49c34b42a63c selmetec/exocsclientwebportal.git@987b0957e3e4f61a24f0d6d7b3038314bed133ca selmetec/solviZa.git@dd3568cb7a01d2b4129ca4bea420219dd0c66e6f selmetec/opensource.dll-licenses.git@d67b3574acfc83070af1f56bb907ca83193bd828 selmetec/Skins.git@7cb1eb48ab66b1645cdb41ea1ce559de469a0935 selmetec/snk.git@68095f78bf417ff470d5c0baaa78e73dce524c7e selmetec/toolselectioncontrolbinaries.git@1cb7cc497288a8f5b51fdf9a4fe1bfe8ebbdc53f selmetec/webviewExport.git@5d01a79061f6f6b120f23d0b6af12814f4fb08b7 evlelia/dentalcadapplaunchers.git@2488d035b95d478ab455e87215a9fe2136d8f54a evlelia/themida.git@4118cbfd66881c6c83f3ea68a5f972ad9ee61aad";
        /// <summary>
        /// A nullable Boolean set to true. It is readonly and this class has no static constructor,
        /// so it stays true.
        /// </summary>
        public static readonly Boolean? PortalClientMandatory = true;
    }
}
