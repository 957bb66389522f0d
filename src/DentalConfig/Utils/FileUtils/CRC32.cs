/*
 * Computes standard reflected CRC-32 checksums of files using a 256-entry lookup table built in
 * the constructor. ComputeCRC then writes a temporary file with one line per listed file, holding
 * the file name and its checksum. It reports the summed size of the listed files plus that
 * temporary file.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.Utils.FileUtils;

[XmlType("CRC32FileHash")]
public class CRC32
{
    /// <summary>
    /// Lookup table indexed by the low byte of the running CRC XORed with the next input byte; it
    /// is filled once per instance.
    /// </summary>
    private uint[] crc32Table;
    private const int BUFFER_SIZE = 1024;

    public uint GetCrc32(string filename)
    {
        try
        {
            using var fs = new FileStream(
                filename, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);

            // The CRC starts from all ones and the result is inverted at the end, as the standard
            // CRC-32 requires.
            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[BUFFER_SIZE];
            int readSize = BUFFER_SIZE;
            int bytesRead = fs.Read(buffer, 0, readSize);
            while (bytesRead > 0)
            {
                for (int i = 0; i < bytesRead; i++)
                {
                    byte b = (byte)((crc & 0xFF) ^ buffer[i]);
                    crc = (crc >> 8) ^ crc32Table[b];
                }

                bytesRead = fs.Read(buffer, 0, readSize);
            }

            return ~crc;
        }
        catch
        {
            // Any failure to open or read the file, including a missing file, yields 0 instead of
            // an exception.
            return 0;
        }
    }

    public string GetCRC32HexString(string filename)
    {
        // Format "X" adds no padding, so 0x0000ABCD becomes "ABCD".
        return GetCrc32(filename).ToString("X");
    }

    public CRC32()
    {
        const uint polynomial = 0xedb88320;

        crc32Table = new uint[0x100];
        for (int i = 0; i < crc32Table.Length; i++)
        {
            uint remainder = (uint)i;
            int bit = 8;

            // Each byte value gets eight shift steps, and an odd remainder also XORs in the
            // polynomial; entry 0 therefore stays 0.
            while (--bit >= 0)
            {
                if ((remainder & 1) == 1)
                {
                    remainder = (remainder >> 1) ^ polynomial;
                }
                else
                {
                    remainder >>= 1;
                }
            }

            crc32Table[i] = remainder;
        }
    }

    /// <summary>
    /// Computes the CRC hash of the content of the files in the specified list
    /// </summary>
    public static string ComputeCRC(IList<string> fileList, out long uploadSize)
    {
        long iUploadSize = 0;

        string crcString = string.Empty;
        CRC32 calc = new CRC32();

        foreach (string path in fileList)
        {
            try
            {
                var fileInfo = new FileInfo(path);
                iUploadSize += fileInfo.Length;
                // A file whose length cannot be read is skipped entirely, while a file that exists
                // but cannot be read still gets a line with checksum "0".
                crcString += fileInfo.Name + " " + calc.GetCRC32HexString(path) + System.Environment.NewLine;
            }
            catch
            {
            }
        }

        string crcFileName = WriteToTempFile(crcString);
        if (string.IsNullOrEmpty(crcFileName))
        {
            uploadSize = iUploadSize;
            return null;
        }
        // The total includes the list file itself: two 1000-byte files plus a 40-byte list give
        // 2040.
        iUploadSize += new FileInfo(crcFileName).Length;
        uploadSize = iUploadSize;
        return crcFileName;
    }

    private static string WriteToTempFile(string Data)
    {
        string TempFile = Path.GetTempFileName();

        var writer = new StreamWriter(new FileStream(TempFile,
        FileMode.Append, FileAccess.Write));
        writer.BaseStream.Seek(0, SeekOrigin.End);

        writer.WriteLine(Data);
        writer.Flush();
        writer.Close();

        return TempFile;
    }
} // class
