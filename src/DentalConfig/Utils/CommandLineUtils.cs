/*
 * Splits a command-line string into arguments with the Windows shell parser and turns options of
 * the form /key=value into key and value pairs. The argument splitter feeds both the pair list and
 * the single-option lookup, ProceedSingleArg parses each argument, and the integer lookup is built
 * on the string lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;

namespace DentalConfig.Utils
{
	public class CommandLineUtils
	{
		[DllImport ("shell32.dll", SetLastError = true)]
		private static extern IntPtr CommandLineToArgvW (
		  [MarshalAs (UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

		public static string[] GetCommandLineArgsForCustomCommandLine (string CommandLine)
		{
			if (CommandLine == null)
				return null;

			if (string.IsNullOrWhiteSpace (CommandLine))
				return new string[0];

			int argc;
			var argv = CommandLineToArgvW (" " + CommandLine + " ", out argc);
			// A zero pointer means the shell call failed; the Win32Exception picks up that call's
			// last error because SetLastError is declared on the import.
			if (argv == IntPtr.Zero)
				throw new Win32Exception ();
			try {
				var args = new List<string> ();
				for (var i = 0; i < argc; i++) {
					// argv points to an array of argc pointers to UTF-16 strings, so entry i sits
					// at i times the pointer size.
					var p = Marshal.ReadIntPtr (argv, i * IntPtr.Size);
					// For strings use LPWSTR rather than IntPtr
					// and the MarshalAs attribute to ensure that you get a string
					// alternatively use Marshal.PtrToStringUni
					var arg = Marshal.PtrToStringUni (p);
					if (!string.IsNullOrWhiteSpace (arg)) {
						args.Add (arg);
					}
				}
				return args.ToArray ();
			} finally {
				Marshal.FreeHGlobal (argv);
			}
		}

		/// <summary>
		/// Null input gives null, not an empty list; arguments without a leading slash are skipped,
		/// and repeated keys are all kept in their original order.
		/// </summary>
		public static List<KeyValuePair<string, string>> GetCommandLineKeyValueForCustomCommandLine (string CommandLine = null)
		{
			if (CommandLine == null)
				return null;

			var args = GetCommandLineArgsForCustomCommandLine (CommandLine);

			var result = new List<KeyValuePair<string, string>> ();
			foreach (var arg in args) {
				var parseResult = ProceedSingleArg (arg);
				if (parseResult != null) {
					result.Add (new KeyValuePair<string, string> (parseResult?.key, parseResult?.value));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null unless the trimmed argument, with surrounding quotes removed, starts with a
		/// slash. The key ends at the first '=', so "/a=b=c" gives ("a", "b=c"), and a bare
		/// "/verbose" gives ("verbose", "true").
		/// </summary>
		public static (string key, string value)? ProceedSingleArg (string carg)
		{

			var arg = carg.Trim ();

			if (arg.StartsWith ("\"", StringComparison.Ordinal) && arg.EndsWith ("\"", StringComparison.Ordinal)) {
				arg = arg.TrimStart ('"');
				arg = arg.TrimEnd ('"');
			}

			// Option Text
			if (!arg.StartsWith ("/", StringComparison.Ordinal))
				return null; // ERROR - not a command line arg. proceeding.

			arg = arg.Substring (1); // Slash rausnehmen

			var key = arg;
			var delimiterPos = arg.IndexOf ("=", StringComparison.Ordinal);
			var value = "";
			if (delimiterPos >= 0) {
				key = arg.Substring (0, delimiterPos);
				value = arg.Substring (delimiterPos + 1);
			} else {
				value = "true";
			}

			// replacing special chars that can't be passed into textbox
			// otherwise app will crash on textbox.text assignment
			key = key.Replace ((char)160, ' ');

			return (key, value);
		}

		public static string ParseValueFromCommandLine (string CommandLine, string OptionName)
		{
			if (string.IsNullOrWhiteSpace (CommandLine))
				return null;

			if (string.IsNullOrWhiteSpace (OptionName))
				throw new ArgumentNullException ("OptionName");

			var strSearch = "/" + OptionName;

			// Takes the first argument that begins with "/" plus the name, ignoring case, so
			// matching is by prefix rather than by whole key.
			if (GetCommandLineArgsForCustomCommandLine (CommandLine)?.FirstOrDefault (x => x.StartsWith (strSearch, StringComparison.InvariantCultureIgnoreCase)) is string proceedResult) {
				if (ProceedSingleArg (proceedResult) is (var key, var value)) {
					return value;
				}
			}


			return null;
		}

		/// <summary>
		/// Returns null when the option is absent, empty or not an integer: a bare "/port" yields
		/// "true" and so null, while "/port=42" yields 42.
		/// </summary>
		public static int? ParseValueFromCommandLineInt (string CommandLine, string OptionName)
		{
			var txt = ParseValueFromCommandLine (CommandLine, OptionName);
			if (string.IsNullOrWhiteSpace (txt))
				return null;
			txt = txt.Trim ();
			int result = 0;
			if (int.TryParse (txt, out result)) {
				return result;
			}
			return null;
		}
	}
}
