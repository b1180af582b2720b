/*
 * Adapts a stream produced by an EncryptionTransform to the Stream API. The nested
 * BufferedFileStream builds the transform from a FileDescriptorSource and takes its inner stream
 * from the transform's Ux call. It then forwards every stream operation and property to a static
 * helper along with that inner stream, using the same helpers as the CryptoFileService wrapper.
 * Disposal hands the inner stream to StreamCloser.L and then calls the transform's UQ.
 */
using System;
using System.IO;

namespace shared30c
{
    internal sealed partial class FileStreamService : MelmeTro.RSBFileService
    {
        private sealed class BufferedFileStream : Stream
        {
            /// <summary>
            /// Held until disposal, so that UQ can be called on it once the inner stream has been
            /// handed off.
            /// </summary>
            private FileStreamService.EncryptionTransform _transform;
            /// <summary>
            /// Target of all forwarding. Dispose clears it, so later Dispose calls see null and
            /// skip the cleanup.
            /// </summary>
            private Stream _stream;

            /// <summary>
            /// The transform is created first because the inner stream is obtained from it. If Ux
            /// throws, no wrapper is returned and no cleanup runs.
            /// </summary>
            public BufferedFileStream(FileStreamService.FileDescriptorSource source) { _transform = new FileStreamService.EncryptionTransform(source); _stream = _transform.Ux(); }
            protected override void Dispose(bool disposing)
            {
                // With disposing false, as from a finalizer, nothing is released here.
                if(disposing && _stream != null)
                {
                    StreamCloser.L(_stream, 210, 203);
                    _transform.UQ();
                    _stream = null;
                }
            }
            public override int EndRead(IAsyncResult asyncResult)
            {
                return AsyncReadHelper.W(_stream, asyncResult, 498, 405);
            }
            public override void EndWrite(IAsyncResult asyncResult)
            {
                CryptoFileService.RequestStreamOps.k(_stream, asyncResult, 177, 132);
            }
            public override void Flush()
            {
                DesFeedbackCipher.FlushStream(_stream, 406, 391);
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                return StreamReadHelper.O(_stream, buffer, offset, count, 433, 505);
            }
            public override int ReadByte()
            {
                return StreamByteReader.OL(_stream, 132, 143);
            }
            public override long Seek(long offset, SeekOrigin origin)
            {
                return StreamSeekHelper.L(_stream, offset, origin, 384, 414);
            }
            public override void SetLength(long value)
            {
                StreamLengthSetter.W(_stream, value, 579, 558);
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                StreamWriteHelper.O(_stream, buffer, offset, count, 716, 663);
            }
            public override void WriteByte(byte value)
            {
                StreamByteWriter.W(_stream, value, 15, 64);
            }
            public override bool CanRead
            {
                get
                {
                    return StreamReadabilityCheck.L(_stream, 632, 561);
                }
            }
            public override bool CanWrite
            {
                get
                {
                    return StreamWritabilityCheck.W(_stream, 438, 414);
                }
            }
            public override bool CanSeek
            {
                get
                {
                    return StreamSeekabilityCheck.O(_stream, 912, 963);
                }
            }
            public override long Length
            {
                get
                {
                    return StreamLengthReader.Z(_stream, 759, 723);
                }
            }
            public override long Position
            {
                get
                {
                    // Position reads go through FileDescriptorSource.G, a helper on the source
                    // type, while writes go through StreamPositionSetter.OV.
                    return FileStreamService.FileDescriptorSource.G(_stream, 707, 756);
                }
                set
                {
                    StreamPositionSetter.OV(_stream, value, 422, 505);
                }
            }
        }
    }
}
