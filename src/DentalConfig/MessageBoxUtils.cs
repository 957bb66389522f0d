/*
 * Reports a UI dialog that was about to open during an automated run, instead of letting it block.
 * LogShowMsgBox formats the class name and the given details, optionally preceded by the caller's
 * stack from GetCallStack, into one block via ListToMultilineSeparated. It then either writes that
 * block to standard error and shuts the process down when ConfigBase's AutoExit setting is on, or
 * only traces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace DentalConfig
{
    public static class MessageBoxUtils
    {
        public static void LogShowMsgBox(string className, bool includeCallStack, params string[] args)
        {
            var argList = args.ToList();
            if (includeCallStack)
            {
                // Skipping two frames drops GetCallStack and this method, so the listing starts at
                // whoever called LogShowMsgBox.
                argList.Insert(0, GetCallStack(2));
            }

            string output = string.Format("App tried to open a {0} which would block " +
                                          "AutoRun-feature, details following:\n", className) + ListToMultilineSeparated(argList);
            
            if (ConfigBase.ApplicationSettings.AutoExit)
            {
                //use stderr for output in case its piped (to differentiate outputs)
                Console.Error.WriteLine(output);
                // Flushed before the shutdown call so the message is written out before the
                // process ends.
                Console.Error.Flush();
                ConfigBase.HardShutdownAndExit(ConfigBase.ApplicationSettings.AutoExitErrorCode, true);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(output);
            }
        }

        /// <summary>
        /// Every item is framed by separator lines: ["a", "", "b"] gives separator, a, separator,
        /// separator, b, separator. An empty item still adds a separator line, and a null or empty
        /// list gives two separator lines.
        /// </summary>
        public static string ListToMultilineSeparated(List<string> list, string lineSeparation = "---------------------------")
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(lineSeparation);

            if(list == null || list.Count == 0)
            {
                sb.AppendLine(lineSeparation);
                return sb.ToString();
            }
                        
            foreach(var str in list)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    sb.AppendLine(str);
                }
                sb.AppendLine(lineSeparation);
            }
            return sb.ToString();
        }

        public static string ListToMultilineSeparated(params string[] args)
        {
            return ListToMultilineSeparated(args.ToList());
        }

        //Only retrieve first frames 
        private static string GetCallStack(int framesToSkip, int maxFramesToInclude = 5)
        {
            StringBuilder sb = new StringBuilder();
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            try
            {
                for (int i = framesToSkip; i < st.FrameCount; i++)
                {
                    var method = st.GetFrame(i).GetMethod();
                    // Frames of methods named Show are passed over, so the listing starts at the
                    // first other frame and covers at most maxFramesToInclude frames from there.
                    if (!method.Name.Equals("Show"))
                    {
                        sb.AppendLine("Call stack discovered:");

                        for (int j = i; j < Math.Min(st.FrameCount, i + maxFramesToInclude); j++)
                        {
                            MethodBase m = st.GetFrame(j).GetMethod();
                            sb.AppendLine(m.DeclaringType.FullName + "." + m.Name);
                        }
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                // A failure while reading frames discards any partial text, and an empty result
                // falls back to a fixed message.
                sb.Clear();
            }
            if(sb.Length == 0)
            {
                sb.AppendLine("(unable to retrieve call stack)");
            }
            return sb.ToString();
        }
    }
}
