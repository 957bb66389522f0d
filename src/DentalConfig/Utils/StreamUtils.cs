/*
 * Extension methods that keep reading until the requested count has arrived or the stream returns
 * zero. The synchronous and asynchronous variants share the same argument checks and loop. Stream
 * equality is handed on to FileUtil.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils {
	public static class StreamUtils {
		public static int ReadAtLeast(this System.IO.Stream s, byte[] buffer, int offset, int count) {
			if (offset < 0) {
				throw new ArgumentException("offset");
			} else if (buffer == null) {
				throw new ArgumentNullException("buffer");
			} else if (buffer.Length - offset < count) {
				throw new ArgumentException("buffer too small");
			} else if (s == null) {
				throw new ArgumentNullException("Stream=null");
			} else if (count <= 0) {
				throw new ArgumentException("count<=0");
			}

			int bytesToRead = count;
			int bytesReadAtAll = 0;
			while (bytesToRead > 0) {
				int bytesJustRead = s.Read(buffer, offset + bytesReadAtAll, bytesToRead);
				// A read of zero ends the loop early, so the returned total can be below count,
				// e.g. 3 of 8 requested bytes at end of stream.
				if (bytesJustRead <= 0) {
					break;
				}

				bytesToRead -= bytesJustRead;
				bytesReadAtAll += bytesJustRead;
				Trace.Assert(bytesToRead >= 0, "bytesToRead >= 0");
			}
			return bytesReadAtAll;
		}

		public async static Task<int> ReadAtLeastAsync(this System.IO.Stream s, byte[] buffer, int offset, int count, CancellationToken? cancelToken = null) {
			if (offset < 0) {
				throw new ArgumentException("offset");
			} else if (buffer == null) {
				throw new ArgumentNullException("buffer");
			} else if (buffer.Length - offset < count) {
				throw new ArgumentException("buffer too small");
			} else if (s == null) {
				throw new ArgumentNullException("Stream=null");
			} else if (count <= 0) {
				throw new ArgumentException("count<=0");
			}

			int bytesToRead = count;
			int bytesReadAtAll = 0;
			while (bytesToRead > 0) {
				// Cancellation is checked before every read as well as passed to ReadAsync, so a
				// token cancelled between reads throws instead of returning a partial total.
				cancelToken?.ThrowIfCancellationRequested();


				int bytesJustRead;
				if (cancelToken != null) {
					bytesJustRead = await s.ReadAsync(buffer, offset + bytesReadAtAll, bytesToRead, cancelToken.Value);
				} else {
					bytesJustRead = await s.ReadAsync(buffer, offset + bytesReadAtAll, bytesToRead);
				}
				if (bytesJustRead <= 0) {
					break;
				}

				bytesToRead -= bytesJustRead;
				bytesReadAtAll += bytesJustRead;
				Trace.Assert(bytesToRead >= 0, "bytesToRead >= 0");
			}
			return bytesReadAtAll;
		}

		public static bool StreamsContentsAreEqual(Stream stream1, Stream stream2) => FileUtil.StreamsContentsAreEqual(stream1, stream2);
		public static bool IsStreamContentEqualTo(this Stream stream1, Stream stream2) {
			return FileUtil.StreamsContentsAreEqual(stream1, stream2);
		}


	}
}
