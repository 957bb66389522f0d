using System;
using System.Text.RegularExpressions;

namespace DentalConfig
{
    /// <summary>
    /// Reads the fields of BuildInfo.BuildSystemString ("Key: value" pairs separated by commas).
    /// </summary>
    public static class AppHelper
    {
        /// <summary>
        /// The value of a field of the build string, or null when it has no such field.
        /// </summary>
        private static string GetBuildInfoField(string key, string buildSystemString = null)
        {
            buildSystemString = buildSystemString ?? BuildInfo.BuildSystemString;
            if (string.IsNullOrEmpty(buildSystemString))
            {
                return null;
            }
            Match m = Regex.Match(buildSystemString, @"(?:^|[,\s])" + Regex.Escape(key) + @":\s*(?<value>[^,]*)");
            return m.Success ? m.Groups["value"].Value.Trim() : null;
        }

        public static string _BuildInfo_GetBranchName(string buildSystemString = null)
        {
            return GetBuildInfoField("BranchName", buildSystemString) ?? "";
        }

        /// <summary>
        /// True for a "release..." branch; resultIfNoBranchName when the build string names no
        /// branch.
        /// </summary>
        public static bool _BuildInfo_CheckForReleaseBranch(bool resultIfNoBranchName, string buildSystemString = null)
        {
            string branchName = _BuildInfo_GetBranchName(buildSystemString);
            if (string.IsNullOrWhiteSpace(branchName))
            {
                return resultIfNoBranchName;
            }
            return branchName.StartsWith("release", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the build string was written by the build system, which names a non-zero
        /// build day in it.
        /// </summary>
        public static bool _BuildInfo_CheckIfBuildsystemWasUsed()
        {
            return int.TryParse(GetBuildInfoField("BuildDay"), out int buildDay) && buildDay != 0;
        }

        /// <summary>
        /// prefix + "Prototype" for a build without build day, prefix + "Internal" for a build
        /// made without the build system, and "" for a released build.
        /// </summary>
        public static string BuildInfo_GenerateInternalOrPrototypeVersion(string prefix)
        {
            if (BuildInfo.BuildNumberDay == 0)
            {
                return prefix + "Prototype";
            }
            if (!_BuildInfo_CheckIfBuildsystemWasUsed())
            {
                return prefix + "Internal";
            }
            return "";
        }
    }
}
