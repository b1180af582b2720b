/*
 * Adapts a ByteSink to the Stream API as a write-only, forward-only output. Writes and flushes go
 * straight to the sink, and closing the stream calls the sink's Finish. Reading, seeking, length
 * and position all throw NotSupportedException. Two static helpers sit alongside: one returns a
 * KeySizes minimum, and one passes two SecHandle references to SystemNTLM.FreeHandles.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace shared30N {
    internal partial class ForwardingStream : Stream {
        #region Construction
        /// <summary>
        /// The sink is the only state kept, and every write, flush and close is delegated to it, so
        /// the sink must stay usable for as long as the stream is.
        /// </summary>
        internal ForwardingStream(ByteSink parent) {
            fwd = parent;
        }
        #endregion

        #region Stream Overrides
        public override bool CanRead {
            get {
                System.Boolean canRead = false;
                return canRead;
            }
        }
        public override bool CanWrite {
            get {
                System.Boolean canWrite = true;
                return canWrite;
            }
        }
        public override bool CanSeek {
            get {
                System.Boolean canSeek = false;
                return canSeek;
            }
        }
        public override long Length {
            get {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override long Position {
            get {
                throw new NotSupportedException("Position property not supported.");
            }
            set {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        /// <summary>
        /// Close calls Finish rather than Flush, so closing is where the sink learns that the data
        /// has ended.
        /// </summary>
        public override void Close() {
            fwd.Finish();
        }
        public override void Flush() {
            fwd.Flush();
        }
        public override int Read(byte[] buffer, int offset, int count) {
            throw new NotSupportedException("Reading not supported.");
        }
        public override int ReadByte() {
            throw new NotSupportedException("Reading not supported.");
        }
        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException("Seeking not supported.");
        }
        public override void SetLength(long len) {
            throw new NotSupportedException("SetLength not supported.");
        }
        /// <summary>
        /// Buffer, offset and count are handed on as given, so any range checking happens in the
        /// sink.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) {
            fwd.Write(buffer, offset, count);
        }
        public override void WriteByte(byte b) {
            fwd.WriteByte(b);
        }
        #endregion

        #region Utility
        /// <summary>
        /// Returns sizes.MinSize, so a range of 128 to 256 yields 128.
        /// </summary>
        internal static int GetMinimumKeySize(KeySizes sizes, int minSize, int maxSize) {
            return sizes.MinSize;
        }
        /// <summary>
        /// Both handles go by reference, so FreeHandles acts on the caller's own variables.
        /// </summary>
        internal static void ReleaseHandles(ref SecHandle pszContinue, ref SecHandle pszNegotiate,  int type, int method) {
            SystemNTLM.FreeHandles(ref pszContinue, ref pszNegotiate);
        }
        #endregion
    }
}
