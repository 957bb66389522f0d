/*
 * Computes the SHA-256 hash of a file's bytes and returns it as a 64-character lowercase hex
 * string inside a successful OpResult. Any exception, such as a missing or locked file, is passed
 * to OpResult.FromError instead of being thrown.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DentalConfig
{
    public static class HashUtil
    {
        public static OpResult<string> CreateSHA256HashFromFileContent(string filePath)
        {
            try
            {
                using (SHA256 mySHA256 = SHA256.Create())
                {
                    using FileStream readeStream = File.OpenRead(filePath);
                    readeStream.Position = 0;
                    var hashValue = mySHA256.ComputeHash(readeStream);
                    var resultBuilder = new StringBuilder();
                    foreach (var single in hashValue)
                    {
                        // x2 writes each byte as two lowercase hex digits, so byte 10 becomes "0a"
                        // and the 32 hash bytes give 64 characters.
                        resultBuilder = resultBuilder.Append($"{single:x2}");
                    }

                    return OpResult.FromSuccess(resultBuilder.ToString());
                }
            }
            catch(Exception ex) 
            { 
                return OpResult.FromError<string>(ex);
            }
        }
    }
}
