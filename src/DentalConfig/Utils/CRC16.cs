using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;

namespace DentalConfig.Utils
{
	/// <summary>Computes a CRC16 hash.</summary>
	/// <remarks>
	/// The CRC16 hash algorithm is a sixteen bit variant of the generic Cyclic Redundancy Checksum algorithm. Although cyclical
	/// redundancy checks are checksum oriented, error correcting codes, on the whole CRC algorithms can be used to determine if a
	/// message has changed. The hash size helps to determine how well the hash will be at detecting message changes, where a larger
	/// hash size makes collisions less probable. The CRC16 is well suited for checking large volumes of data that is changed relatively
	/// infrequently, on the other hand there are other variants of the CRC algorithm that are better suited for smaller amounts of data
	/// that change more frequently.
	/// </remarks>
	[XmlType ("CRC16Hash")]
	public class CRC16 : HashAlgorithm
	{
		public static readonly UInt16 DefaultPolynomial = 0x8408;
		private static UInt16 _allOnes = 0xFFFF;
		/// <summary>
		/// Shared by all instances and guarded by the lock in the constructor. Each polynomial's
		/// table is built only once.
		/// </summary>
		private static Dictionary<uint, UInt16[]> _crc16TablesCache = new Dictionary<uint, UInt16[]> ();

		private UInt16[] _crc16Table;
		private UInt16 _crc;

		/// <summary>Constructs a new CRC16 object using the default polynomial.</summary>
		/// <remarks>
		/// Changing the polynomial is not recommended. If a non-standard polynomial is desired, use 
		/// the CRC16(UInt16) constructor overload.
		/// </remarks>
		public CRC16 () : this (DefaultPolynomial)
		{
		}

		/// <summary>Constructs a new CRC16 object using the specified polynomial.</summary>
		/// <remarks>
		/// Passing 0x8408 as the polynomial produces the same output as the default constructor.
		/// <para></para>
		/// Tables are cached to speed object instantiation, if this is not desired then modify the code to always call the
		/// internal _buildCRC16Table method instead of checking the _crc16TablesCache member.
		/// </remarks>
		public CRC16 (UInt16 polynomial)
		{
			HashSizeValue = 16;

			lock (_crc16TablesCache) {
				if (!_crc16TablesCache.TryGetValue (polynomial, out _crc16Table)) {
					_crc16Table = _buildCRC16Table (polynomial);
					_crc16TablesCache.Add (polynomial, _crc16Table);
				}
			}

			Initialize ();
		}

		/// <summary>Initializes an implementation of the HashAlgorithm class.</summary>
		public override void Initialize ()
		{
			_crc = 0x0000;
		}

		/// <summary>Routes data written to the object into the hash algorithm for computing the hash.</summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <param name="offset">The offset into the byte array from which to begin using data.</param>
		/// <param name="count">The number of bytes in the byte array to use as data.</param>
		protected override void HashCore (byte[] buffer, int offset, int count)
		{


			for (int i = offset; i < (offset + count); i++) {
				// The low byte of the register XOR the input byte selects the table entry, and the
				// register shifts right. This matches the reflected table built below.
				byte index = (byte)(_crc ^ buffer[i]);
				_crc = (UInt16)((_crc >> 8) ^ _crc16Table[index]);
			}
		}

		/// <summary>Finalizes the hash computation after the last data is processed by the cryptographic stream object.</summary>
		/// <returns>The computed hash code.</returns>
		protected override byte[] HashFinal ()
		{
			var hash = new byte[2];
			// hash[0] holds the low byte, so BitConverter.ToUInt16 gives finalCRC back on
			// little-endian machines.
			UInt16 finalCRC = (UInt16)(_crc ^ _allOnes);

			hash[0] = (byte)((finalCRC >> 0) & 0xFF);
			hash[1] = (byte)((finalCRC >> 8) & 0xFF);

			return hash;
		}

		/// <summary>Computes a CRC16 hash for the given ASCII string and returns a byte array.</summary>
		/// <param name="asciiString">The ASCII string to hash.</param>
		/// <returns>The computed hash code.</returns>
		public byte[] ComputeHash (string asciiString)
		{
			// ASCII encoding turns non-ASCII characters into '?', so such strings share checksums.
			var buffer = System.Text.Encoding.ASCII.GetBytes (asciiString);

			return ComputeHash (buffer);
		}

		/// <summary>Computes a CRC16 hash for the given Stream and returns a byte array.</summary>
		/// <remarks>
		/// Data is read from the input stream in 4KB chunks.
		/// </remarks>
		/// <param name="inputStream">The input to compute the hash code for.</param>
		/// <returns>The computed hash code.</returns>
		public byte[] ComputeHash (Stream inputStream)
		{
			var buffer = new byte[4096];
			int bytesRead;

			while ((bytesRead = inputStream.Read (buffer, 0, buffer.Length)) > 0) {
				HashCore (buffer, 0, bytesRead);
			}

			return HashFinal ();
		}

		/// <summary>Computes a CRC16 hash for the given byte array.</summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <returns>The computed hash code.</returns>
		public byte[] ComputeHash (byte[] buffer)
		{
			return ComputeHash (buffer, 0, buffer.Length);
		}

		/// <summary>Computes a CRC16 hash for the given byte array.</summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <param name="offset">The offset into the byte array from which to begin.</param>
		/// <param name="count">The number of bytes in the array to use as data.</param>
		/// <returns>The computed hash code.</returns>
		public byte[] ComputeHash (byte[] buffer, int offset, int count)
		{
			// Does not reset the register, so it continues from the value left by earlier calls.
			// Compute calls Initialize first and therefore gives an independent result each time.
			HashCore (buffer, offset, count);

			return HashFinal ();
		}

		/// <summary>Computes a CRC16 hash for the given byte array and returns an unsigned integer.</summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <returns>The computed hash code.</returns>
		public UInt16 Compute (byte[] buffer)
		{
			return Compute (buffer, 0, buffer.Length);
		}

		/// <summary>Computes a CRC16 hash for the given byte array and returns an unsigned integer.</summary>
		/// <param name="buffer">The input to compute the hash code for.</param>
		/// <param name="offset">The offset into the byte array from which to begin.</param>
		/// <param name="count">The number of bytes in the array to use as data.</param>
		/// <returns>The computed hash code.</returns>
		public UInt16 Compute (byte[] buffer, int offset, int count)
		{
			// Resets the register so that earlier data does not leak into this result.
			Initialize ();
			return BitConverter.ToUInt16 (ComputeHash (buffer, offset, count), 0);
		}

		private static UInt16[] _buildCRC16Table (UInt16 polynomial)
		{
			var table = new UInt16[256];
			var value = 0;
			var iterations = 0;
			var temp = (UInt16)0;

			for (var i = 0; i < table.Length; ++i) {
				value = 0;
				temp = (UInt16)i;

				for (var bitCount = 0; bitCount < 8; ++bitCount) {
					// Processes the bits of i lowest first and XORs in the polynomial when the low
					// bit is set. Example: entry 0 stays 0.
					iterations = value ^ temp;
					if ((iterations & 0x0001) != 0) {
						value = (value >> 1) ^ polynomial;
					} else {
						value >>= 1;
					}

					temp >>= 1;
				}

				table[i] = (UInt16)value;
			}
			Debug.Assert (table.Length == 256);

			return table;
		}

		private static Int16 ToInt16 (byte[] buffer)
		{
			return BitConverter.ToInt16 (buffer, 0);
		}
	}
}
