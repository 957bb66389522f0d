/*
 * Computes SHA-256 digests of a file's bytes or a string's UTF-8 bytes and returns them as
 * lowercase hex inside an OpResult, turning exceptions into error results.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DentalConfig;

public static class HashUtil {
  public static OpResult<string> CreateSHA256HashFromFileContent(string filePath) {
    try {
      using (SHA256 mySha256 = SHA256.Create()) {
        using FileStream fileStream = File.OpenRead(filePath);
        fileStream.Position = 0;
        byte[] hashBytes = mySha256.ComputeHash(fileStream);
        return OpResult.FromSuccess(HashBytesToString(hashBytes));
      }
    } catch (Exception ex) {
      return OpResult.FromError<string>(ex);
    }
  }

  public static OpResult<string> CreateSHA256FromString(string input) {
    // A null input throws here, outside the try, instead of becoming an error result.
    ArgumentNullException.ThrowIfNull(input);
    try {
      using (SHA256 mySha256 = SHA256.Create()) {
        byte[] utf8 = Encoding.UTF8.GetBytes(input);
        byte[] hashBytes = mySha256.ComputeHash(utf8);
        return OpResult.FromSuccess(HashBytesToString(hashBytes));
      }
    } catch (Exception ex) {
      return OpResult.FromError<string>(ex);
    }
  }
  
  private static string HashBytesToString(byte[] hashBytes) {
    var s = new StringBuilder();
    foreach (var b in hashBytes) {
      // "x2" gives two lowercase hex digits per byte, so byte 10 becomes "0a" and 32 digest bytes
      // become 64 characters.
      s.Append(b.ToString("x2"));
    }
    return s.ToString();
  }
}
