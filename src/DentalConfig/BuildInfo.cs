/*
 * Holds fixed build values: a build number, a descriptive build text, and a nullable flag saying
 * whether the portal client is mandatory.
 */
using System;

namespace DentalConfig
{
    public static class BuildInfo
    {
        /// <summary>
        /// These are static readonly rather than const. Other assemblies therefore read the value
        /// at run time instead of copying it into their own code when they compile.
        /// </summary>
        public static readonly int BuildNumberDay = 9823;
        /// <summary>
        /// Comma-separated "key: value" text describing the build. It also contains the
        /// BuildNumberDay value, so the two should be changed together.
        /// </summary>
        public static readonly string BuildSystemString = "welnodor GmbH, Dental CAD, Build System, Date: 2026-11-23-09:45:24, BuildDay: 9823, Type: generic-lab-net10, Compiler: VC2026-64bit MSBuild: 18.6.3.22110 CL: 19.44.35222 CSC: 5.9.0-1.26523.112, DotNetVersion: 10.0, VSSolution: DentalCAD/DentalCADWithDentalBaseForScanners.sln, VSConfiguration: ReleaseNET10|x64, BranchName: release3.3, Revisions: DLL.git@3bb54141a5e7e5c6299387104871f5f804b9be61 DentalCADAppLibraryTester.git@eefa3b986dbec6ff718d65faaf134f7ae4d6e3b6 DentalCADLibrary.git@65646593f10ea333501cda2bfb6bc5da39170999 DentalCADexocam.git@63d33ebf7c1f48e304be93ea1b2c3d8c51a6136d DentalConfigControl.git@e19b8968811d5ed9e7afdce44b3895a1787f461b Skins.git@091c8eb344d4329b5589923829db0f709c5e3286 buildscripts.git@64594153ee559fe587d6ae58086a7c97229dbdb7 dentalbase.git@6dbf47b467e6e97af646adef5b15982319ef8ac1 dentalbase.snk.git@e8025d4e763c82942014f5bff3f1d3279b0f4e80 dentalcad.git@f0796644af22b522a2e4f2e058438be8839da743 dentalcadapplaunchers.git@b6b71342ae1f41fc08334d9c1f7ba7cdc8a00c4e dentalconfig.git@1978e59b308d94ee7036f9c813d3db845056790c dentalscanners.git@23e4c283299d5ecacb81c5e9ac6709f3b180078e encryption.git@6d332985446c1d1dd77b9cd43d21502cff227f3f solverenImplantEditor.git@ef60c0872c2d442e89e221a1fa667c0fc47d8a98 exocadlicenseclientcsharp.git@eb9719f8b130c515f65f43b17c3b5ac04cbc026f exocsclientwebportal.git@17dd2d04517c7ba5b1d5a7c8d1c3df0ba723a68c opensource.dll-licenses.git@06f24ceffcd5e9d47eb6e5a10a36e3f013577f04 snk.git@303194d10edf0f41a383d2db0ae9881645c2f66d themida.git@e1917ea8de6a9c87af720c96ed877a183b3f537f toolselectioncontrolbinaries.git@9c453135c3920cbbec79fa1439f991f6992c8012 webviewExport.git@7c65e3c692e7330cb73e54563fab48ecb94f93f1";
        /// <summary>
        /// Being nullable, the flag has a third state, null, which readers must treat apart from
        /// false.
        /// </summary>
        public static readonly bool? PortalClientMandatory = true;
        
    }
}
