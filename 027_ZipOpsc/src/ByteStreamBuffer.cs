/*
 * Lets the inherited base stream be emptied and reused through Reset and read out through ToArray,
 * and adds small static wrappers for stream, lock and error-code members.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZipOpsc
{
    sealed class ByteStreamBuffer : ReadStream
    {
        public byte[] ToArray()
        {
            return ToByteArray() as byte[];
        }

        public void Reset()
        {
            // Rewinding before truncating leaves both position and length at zero, so the next
            // write starts at the beginning.
            SetStreamPosition<Stream>(this.BaseStream, 0L, 'Ǜ', 'ǜ');
            this.BaseStream.SetLength(0L);
        }

        public ByteStreamBuffer()
        {
        }

        internal static int GetErrorCode<T>(T error, char key1, char key2) where T : ExternalException
        {
            return error.ErrorCode;
        }

        internal static void SetStreamPosition<T>(T stream, long position, char key1, char key2) where T : Stream
        {
            stream.Position = position;
        }

        internal static bool WaitForSignal<T>(T target, int timeout, char key1, char key2)
        {
            // Monitor.Wait requires the caller to hold the lock on target, and it returns false
            // when the timeout expires.
            return Monitor.Wait((object)target, timeout);
        }

        internal static bool CanWriteStream<T>(T stream, char key1, char key2) where T : Stream
        {
            return stream.CanWrite;
        }
    }
}
