/*
 * Pairs a package name with its version-date text, both held as plain strings.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Web;

namespace welnodor.Maintenance
{
    public struct InstalledPackageInformation
    {
        public string VersionDateString;
        public string PackageName;
    }
}
