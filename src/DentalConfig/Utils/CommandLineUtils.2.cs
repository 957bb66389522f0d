namespace DentalConfig.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    public class CommandLineUtils
    {
        [DllImport("shell32.dll", SetLastError = true)]
        private static extern IntPtr CommandLineToArgvW
            ([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        /// <summary>
        /// Splits a command line using standard Win32 API:CommandLineToArgvW
        /// Adding a leading and a tailing space fixes the issue with arguments passed to the parser, i.e.
        /// argument name and value now has proper separation.
        /// </summary>
        /// <param name="CommandLine"></param>
        /// <returns></returns>
        public static string[] GetCommandLineArgsForCustomCommandLine(string CommandLine)
        {
            if (CommandLine == null)
                return null;
            if (string.IsNullOrWhiteSpace(CommandLine))
                return new string[] { };
            // The padding spaces keep the first token from being treated as a program path by the
            // shell parser's special first-argument rules.
            var adjustedCommandLine = $" {CommandLine} ";
            int argc;
            var argv = CommandLineToArgvW(adjustedCommandLine, out argc);
            // Win32Exception picks up the last Win32 error, which is captured because the import
            // sets SetLastError.
            if (argv == IntPtr.Zero)
                throw new Win32Exception();
            try
            {
                var args = new List<string>();
                // Each argv entry is a pointer-sized slot, so the offset steps by IntPtr.Size.
                // Blank entries such as the padding are dropped.
                for (var i = 0; i < argc; i++)
                {
                    var p = Marshal.ReadIntPtr(argv, (i * IntPtr.Size));
                    var arg = Marshal.PtrToStringUni(p);
                    if (!string.IsNullOrWhiteSpace(arg))
                    {
                        args.Add(arg);
                    }
                }
                return args.ToArray();
            }
            finally
            {
                // The array comes from a single allocation that must be freed with LocalFree.
                // FreeHGlobal uses LocalFree on Windows.
                Marshal.FreeHGlobal(argv);
            }
        }

        /// <summary>
        /// Updated function to do all the job. Cleans up values of quotes and splits everything to arg/value pair
        /// </summary>
        /// <param name="CommandLine"></param>
        /// <returns></returns>
        public static List<KeyValuePair<string, string>> GetCommandLineKeyValueForCustomCommandLine(string CommandLine = null)
        {
            if (CommandLine == null)
                return null;

            var parsedArguments = GetCommandLineArgsForCustomCommandLine(CommandLine);

            var keyValuePair = new List<KeyValuePair<string, string>>();
            // Tokens not starting with '/' are silently ignored. Duplicate keys are kept as
            // separate pairs in input order.
            foreach (var cla in parsedArguments)
            {
                var arg = cla.Trim();
                // First remove double quotes enclosing individual arguments
                if (arg.StartsWith("\"") && arg.EndsWith("\""))
                {
                    // Trimming strips every leading and trailing quote, not just one pair, so
                    // "\"\"a\"\"" becomes a.
                    arg = arg.TrimStart('"');
                    arg = arg.TrimEnd('"');
                }
                if (arg.StartsWith("/"))
                {
                    // Remove prefix forward slash
                    arg = arg.Substring(1);

                    // we look for arguments in the form /foo=bar and
                    // split them into key value pairs accordingly.

                    string key = arg;
                    string val = "";

                    // look for = delimiter
                    int idx = arg.IndexOf("=");
                    if (idx < 0)
                    {
                        key = arg;
                        val = "true";
                    }
                    else
                    {
                        key = arg.Substring(0, idx);
                        val = arg.Substring(idx + 1);
                    }

                    // We need to decode the keys passed from the CMD line as in some cases "space" can be passed as char 0xA0 (non-existing character)
                    // To be able to retrieve the string value, we just need to replace decoded key with regular key (we don't decode the values passed)
                    key = key.Replace(Convert.ToChar(160), ' ');
                    keyValuePair.Add(new KeyValuePair<string, string>(key, val));
                }
            }
            return keyValuePair;
        }
    }
}
