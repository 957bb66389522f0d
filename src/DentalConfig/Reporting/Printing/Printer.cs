/*
 * Wraps the Windows spooler API in winspool.drv to open a printer, start a document and one page,
 * write a byte buffer and close everything again. It reports failure as a Win32 error code rather
 * than by throwing. It also finds a local print queue by driver name and lazily creates a shared
 * default PDF printer.
 */
using System;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;

namespace DentalConfig.Reporting.Printing
{
    public static class Printer
    {
        /// <summary>
        /// Created on the first read of DefaultPdfPrinter and reused afterwards.
        /// </summary>
        private static IDocumentPrinter _defaultPdfPrinter;

        /// <summary>
        /// Sequential layout with ANSI string fields matches the spooler's level-1 document info
        /// structure, which StartDocPrinter receives with level 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;

            /// <summary>
            /// When set, the spooler writes the job to this file path instead of sending it to a
            /// device port.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;

            /// <summary>
            /// "RAW" tells the spooler to hand the bytes to the driver without further processing.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
            ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter,
            IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
            ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level,
            [In] [MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

        public static IDocumentPrinter DefaultPdfPrinter
        {
            get
            {
                if (_defaultPdfPrinter == null)
                {
                    _defaultPdfPrinter = new SeltanorPdfPrinter();
                }

                return _defaultPdfPrinter;
            }
        }

        /// <summary>
        /// Returns the first queue of the requested types whose driver name equals driverName
        /// exactly, or null if none matches. The PrintServer is disposed here, but the returned
        /// queue is left for the caller to dispose.
        /// </summary>
        public static PrintQueue GetPrintQueue(string driverName, EnumeratedPrintQueueTypes[] flags)
        {
            try
            {
                using (var localPrintServer = new PrintServer())
                {
                    return localPrintServer.GetPrintQueues(flags)
                        .FirstOrDefault(lq => lq.QueueDriver.Name == driverName);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Calls run in the order open, start document, start page, write, end page, end document,
        /// close, and each end or close call is made only if its matching start succeeded. Returns
        /// 0 on success, otherwise the last recorded Win32 error; jobId stays 0 if the printer
        /// could not be opened.
        /// </summary>
        public static int SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount, DOCINFOA documentInfo,
            out int jobId)
        {
            jobId = 0;
            var dwWritten = 0;
            var success = false;
            var lastError = 0;

            // Normalize applies Unicode normalization form C to the printer name before it is
            // marshalled as an ANSI string.
            if (OpenPrinter(szPrinterName.Normalize(), out var hPrinter, IntPtr.Zero))
            {
                // StartDocPrinter returns 0 on error. We must close the printer
                // before exiting the function.
                jobId = StartDocPrinter(hPrinter, 1, documentInfo);
                if (jobId <= 0)
                {
                    lastError = Marshal.GetLastWin32Error();
                }

                // The page and write steps run only once a job exists; otherwise success stays
                // false and the StartDocPrinter error is returned.
                if (jobId > 0)
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write the data to the printer.
                        success = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        if (!success)
                        {
                            lastError = Marshal.GetLastWin32Error();
                        }

                        EndPagePrinter(hPrinter);
                    }
                    else
                    {
                        lastError = Marshal.GetLastWin32Error();
                    }

                    EndDocPrinter(hPrinter);
                }

                ClosePrinter(hPrinter);
            }
            else
            {
                lastError = Marshal.GetLastWin32Error();
            }

            // If the data was not written, return the error recorded right after the failing call.
            if (!success)
            {
                // Only a successful WritePrinter yields 0; a failure at any earlier step leaves
                // success false.
                return lastError;
            }

            return 0;
        }
    }
}
