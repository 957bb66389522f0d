using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Claims;
using System.Security.Principal;

namespace DentalConfig.Utils {
	public static class NTSecurity {
		/// <summary>
		/// True when the access control list of the file or directory grants the current user
		/// (directly or through one of the user's groups) all rights of accessMask and denies none
		/// of them.
		/// </summary>
		public static bool AccessCheck(string pathName, FileSystemRights accessMask, bool verbose) {
			AuthorizationRuleCollection rules;
			if (Directory.Exists(pathName)) {
				rules = new DirectoryInfo(pathName).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
			} else {
				rules = new FileInfo(pathName).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
			}

			using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
				var sids = new System.Collections.Generic.HashSet<SecurityIdentifier>();
				if (identity.User != null) {
					sids.Add(identity.User);
				}
				if (identity.Groups != null) {
					foreach (IdentityReference group in identity.Groups) {
						if (group is SecurityIdentifier sid) {
							sids.Add(sid);
						}
					}
				}

				FileSystemRights allowed = 0;
				FileSystemRights denied = 0;
				foreach (FileSystemAccessRule rule in rules) {
					if (!(rule.IdentityReference is SecurityIdentifier ruleSid) || !sids.Contains(ruleSid)) {
						continue;
					}
					if (rule.AccessControlType == AccessControlType.Deny) {
						denied |= rule.FileSystemRights;
					} else {
						allowed |= rule.FileSystemRights;
					}
				}

				bool result = (allowed & accessMask) == accessMask && (denied & accessMask) == 0;
				if (verbose && !result) {
					Trace.WriteLine($"NTSecurity.AccessCheck(Path={pathName}, Desired=0x{(int)accessMask:X8}, Allowed=0x{(int)allowed:X8}, Denied=0x{(int)denied:X8}) failed");
				}
				return result;
			}
		}

		public class WindowsIdentityEx {
			private static readonly SecurityIdentifier AdministratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

			/// <summary>
			/// Member of the local Administrators group, also when the group is only present for
			/// deny checks because the process runs without elevation.
			/// </summary>
			public bool IsUserAdministratorsMember { get; private set; }

			/// <summary>
			/// The identity of the current process user, or null when it cannot be read.
			/// </summary>
			public static WindowsIdentityEx GetCurrent() {
				try {
					using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
						bool inGroups = identity.Groups != null && identity.Groups.Contains(AdministratorsSid);
						bool denyOnly = identity.Claims.Any(c => c.Type == ClaimTypes.DenyOnlySid && c.Value == AdministratorsSid.Value);
						return new WindowsIdentityEx { IsUserAdministratorsMember = inGroups || denyOnly };
					}
				} catch (Exception ex) {
					Trace.WriteLine("WindowsIdentityEx.GetCurrent failed: " + ex.Message);
					return null;
				}
			}
		}
	}
}
