/*
 * Stream helpers that keep calling Read or ReadAsync until the requested byte count is filled or
 * the stream ends, because one read may return fewer bytes than asked. Two comparison wrappers
 * hand off to FileUtil.
 */
namespace DentalConfig.Utils {
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics; // for Trace
    using System.IO;
    using System.Threading.Tasks;
    using System.Threading;

    public static class StreamUtils {


        /// <summary>
        /// Despite the name, this returns at most count bytes and stops early only at end of
        /// stream. With count 10, reads of 4 and then 6 return 10, while reads of 4 and then 0
        /// return 4, so callers must compare the result with count.
        /// </summary>
        public static int ReadAtLeast(this Stream s, byte[] buffer, int offset, int count) {

            if (offset < 0)
                throw new ArgumentException("offset");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            // A negative count passes this check and is rejected by the count test below.
            if (buffer.Length - offset < count)
                throw new ArgumentException("buffer too small");
            if (s == null)
                throw new ArgumentNullException("Stream=null");
            if (count <= 0)
                throw new ArgumentException("count<=0");

            int bytesToRead = count;
            int bytesReadAtAll = 0;
            while (bytesToRead > 0) {

                // Each read writes after the bytes already collected, at offset plus
                // bytesReadAtAll.
                int bytesReadJustNow = s.Read(buffer, offset + bytesReadAtAll, bytesToRead);

                // "While reading, we use the return value to verify that we haven't reached the end of the file."
                // from https://docs.microsoft.com/en-us/dotnet/api/system.io.filestream.read?view=netframework-4.8
                if (bytesReadJustNow <= 0) break;

                bytesToRead -= bytesReadJustNow;
                bytesReadAtAll += bytesReadJustNow;

                Trace.Assert(bytesToRead >= 0);
            }

            return bytesReadAtAll;
        }


        // https://docs.microsoft.com/en-us/dotnet/api/system.io.filestream.readasync?view=netframework-4.8
        public static async Task<int> ReadAtLeastAsync(
            this Stream s,
            byte[] buffer,
            int offset,
            int count,
            CancellationToken? cancelToken = null) {

            // Because this is an async method, these argument exceptions surface through the
            // returned task rather than at the call itself.
            if (offset < 0)
                throw new ArgumentException("offset");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length - offset < count)
                throw new ArgumentException("buffer too small");
            if (s == null)
                throw new ArgumentNullException("Stream=null");
            if (count <= 0)
                throw new ArgumentException("count<=0");

            int bytesToRead = count;
            int bytesReadAtAll = 0;
            while (bytesToRead > 0) {

                // Cancellation is checked before each read and the token is also passed to
                // ReadAsync, so a cancelled read throws instead of returning the partial count.
                cancelToken?.ThrowIfCancellationRequested();

                var bytesReadJustNow = (cancelToken.HasValue) ?
                                    await s.ReadAsync(buffer, offset + bytesReadAtAll, bytesToRead, cancelToken.Value)
                                    : await s.ReadAsync(buffer, offset + bytesReadAtAll, bytesToRead);

                // "While reading, we use the return value to verify that we haven't reached the end of the file."
                // from https://docs.microsoft.com/en-us/dotnet/api/system.io.filestream.read?view=netframework-4.8
                if (bytesReadJustNow <= 0) break;

                bytesToRead -= bytesReadJustNow;
                bytesReadAtAll += bytesReadJustNow;

                Trace.Assert(bytesToRead >= 0);
            }

            return bytesReadAtAll;
        }

        /// <summary>
        /// Both wrappers pass straight to FileUtil.StreamsContentsAreEqual; the extension form only
        /// adds the stream1.IsStreamContentEqualTo(stream2) syntax.
        /// </summary>
        public static bool StreamsContentsAreEqual(Stream stream1, Stream stream2) {
            return FileUtil.StreamsContentsAreEqual(stream1, stream2);
        }
        public static bool IsStreamContentEqualTo(this Stream stream1, Stream stream2) {
            return FileUtil.StreamsContentsAreEqual(stream1, stream2);
        }
    }
}
