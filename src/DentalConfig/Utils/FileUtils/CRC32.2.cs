/*
 * Computes table-driven CRC checksums of files and writes a manifest of them. The constructor
 * fills a 256-entry lookup table once, GetCrc32 streams a file through that table 1024 bytes at a
 * time, and GetCRC32HexString formats the result as hex. ComputeCRC uses one instance to build a
 * "name checksum" line per file and writes the lines to a new temp file. It returns that file's
 * path, plus the summed size of the listed files and the manifest.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

namespace DentalConfig.Utils.FileUtils
{
    [XmlType("CRC32FileHash")]
    public class CRC32
    {
        private uint[] crc32Table;
        private const int BUFFER_SIZE = 1024;

        public uint GetCrc32(string filename)
        {
            try
            {
                using (System.IO.FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
                {
                    uint temp = 0xFFFFFFFF;
                    byte[] buffer = new byte[BUFFER_SIZE];
                    int bufferSize = BUFFER_SIZE;
                    int count = fs.Read(buffer, 0, bufferSize);
                    while (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // The table index is the low byte of the running register XORed with
                            // the input byte; e.g. for a first input byte 0x00 the start register
                            // 0xFFFFFFFF gives index 0xFF.
                            byte temp_buffer = (byte)((temp & 0xFF) ^ buffer[i]);
                            temp = (temp >> 8) ^ crc32Table[temp_buffer];
                        }
                        count = fs.Read(buffer, 0, bufferSize);
                    }
                    return ~temp;
                }
            }
            catch
            {
                // Any failure, such as a missing or locked file, yields 0 instead of an exception.
                return 0;
            }
        }

        public string GetCRC32HexString(string filename)
        {
            // Uppercase hex without leading zeros, e.g. 0x0000ABCD becomes "ABCD".
            return GetCrc32(filename).ToString("X");
        }

        public CRC32()
        {
            uint poly = 0xedb88320;
            crc32Table = new uint[256];
            for (int i = 0; i < crc32Table.Length; ++i)
            {
                uint temp = (uint)i;
                // Each entry gets eight right shifts, XORing in the polynomial whenever the
                // dropped bit is 1; entry 0 stays 0.
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (uint)((temp >> 1) ^ poly);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                crc32Table[i] = temp;
            }
        }

        public static string ComputeCRC(IList<string> fileList, out long uploadSize)
        {
            long size = 0;
            string data = string.Empty;
            var crc32 = new CRC32();

            foreach (string filePath in fileList)
            {
                try
                {
                    FileInfo info = new FileInfo(filePath);
                    size += info.Length;
                    // A file whose lookup throws, e.g. a missing one, is skipped and adds neither
                    // size nor a line.
                    data += info.Name + " " + crc32.GetCRC32HexString(filePath) + Environment.NewLine;
                }
                catch
                {
                }
            }

            string filename = WriteToTempFile(data);
            if (string.IsNullOrEmpty(filename))
            {
                uploadSize = size;
                return null;
            }

            // The reported upload size includes the manifest file itself.
            size += new System.IO.FileInfo(filename).Length;

            uploadSize = size;
            return filename;
        }

        private static string WriteToTempFile(string Data)
        {
            // GetTempFileName creates an empty file, so appending starts at offset 0; WriteLine
            // adds one more newline after the last manifest line.
            string NameOfFile = Path.GetTempFileName();
            StreamWriter SW;
            SW = new StreamWriter(new System.IO.FileStream(NameOfFile, System.IO.FileMode.Append, System.IO.FileAccess.Write));
            SW.BaseStream.Seek(0, SeekOrigin.End);
            SW.WriteLine(Data);
            SW.Flush();
            SW.Close();
            return NameOfFile;
        }

    }
}
