/*
 * Implements FNV-1a as HashAlgorithm subclasses: a 64-bit hash, and a 32-bit variant that keeps
 * the same 64-bit state and folds it at the end. Each input byte is XOR-ed into the state, which
 * is then multiplied by the 64-bit FNV prime, wrapping modulo 2^64. Initialize resets the state to
 * the offset basis so one instance can hash again.
 */
using System.Security.Cryptography;

namespace DentalConfig
{
	public class Fnv1a64 : HashAlgorithm {
		private static readonly ulong _prime = 1099511628211;
		private static readonly ulong _offset = 14695981039346656037;
		private ulong _hash;

		public Fnv1a64() {
			HashSizeValue = 64;
			Reset();
		}

		public override void Initialize() {
			Reset();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize) {
			for (int i = ibStart; i < ibStart + cbSize; i++) {
				_hash ^= array[i];
				_hash *= _prime;
			}
		}

		protected override byte[] HashFinal() {
			// BitConverter emits the bytes in the platform's byte order, so on little-endian
			// hardware the low byte of the state comes first.
			return System.BitConverter.GetBytes(_hash);
		}

		private void Reset() {
			_hash = _offset;
		}
	}

	public class Fnv1a32Folding : HashAlgorithm {
		private static readonly ulong _prime = 1099511628211;
		private static readonly ulong _offset = 14695981039346656037;
		private static readonly uint _mask = uint.MaxValue;
		private ulong _hash;

		public Fnv1a32Folding() {
			HashSizeValue = 32;
			Reset();
		}

		public override void Initialize() {
			Reset();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize) {
			for (int i = ibStart; i < ibStart + cbSize; i++) {
				_hash ^= array[i];
				_hash *= _prime;
			}
		}

		protected override byte[] HashFinal() {
			// Folds by XOR-ing the high and low 32-bit halves; for example, state
			// 0x0000000100000002 gives 0x00000001 ^ 0x00000002 = 0x00000003.
			return System.BitConverter.GetBytes((uint)((_hash >> 32) ^ (_hash & _mask)));
		}

		private void Reset() {
			_hash = _offset;
		}
	}
}
