/*
 * Exposes the body of an HttpWebRequest as a Stream. The constructor hands the request and the
 * verb "POST" to HttpRequestHelper.L, and only then obtains the request stream through
 * RequestStreamOpener.V. Every later stream operation is forwarded to a static helper with that
 * request stream. Disposal passes the request stream to RequestStreamCloser.L and afterwards
 * passes the request itself to RequestStreamOps.b, so the body is handed off before the request
 * object is used again.
 */
using System;
using System.Net;
using System.IO;

namespace shared30c
{
    internal sealed class HttpUploadService : MelmeTro.RSBFileService
    {
        private sealed class HttpRequestStream : Stream
        {
            /// <summary>
            /// Kept after construction because Dispose still needs the request once its body stream
            /// has been handed off.
            /// </summary>
            private HttpWebRequest m_request;
            /// <summary>
            /// Body stream returned for the request. It is null after Dispose, which makes repeated
            /// disposal a no-op.
            /// </summary>
            private Stream m_requestStream;

            public HttpRequestStream(HttpWebRequest request)
            {
                m_request = request;
                // Comes before RequestStreamOpener.V, so whatever the helper does with the verb is
                // applied while no body stream exists yet.
                HttpRequestHelper.L(m_request, "POST", 81, 74);
                m_requestStream = RequestStreamOpener.V(request, 242, 239);
            }
            protected override void Dispose(bool disposing)
            {
                // Only explicit disposal with a live body stream does any work; the finalizer path
                // and repeat calls are skipped.
                if(disposing && m_requestStream != null)
                {
                    RequestStreamCloser.L(m_requestStream, 48, 62);
                    CryptoFileService.RequestStreamOps.b(m_request, 876, 797);
                    m_requestStream = null;
                }
            }
            public override int EndRead(IAsyncResult asyncResult)
            {
                return AsyncReadHelper.W(m_requestStream, asyncResult, 861, 826);
            }
            public override void EndWrite(IAsyncResult asyncResult)
            {
                CryptoFileService.RequestStreamOps.k(m_requestStream, asyncResult, 1015, 962);
            }
            public override void Flush()
            {
                DesFeedbackCipher.FlushStream(m_requestStream, 499, 482);
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                return StreamReadHelper.O(m_requestStream, buffer, offset, count, 53, 125);
            }
            public override int ReadByte()
            {
                return StreamByteReader.OL(m_requestStream, 587, 576);
            }
            /// <summary>
            /// Seek, SetLength, Length and Position are forwarded unchanged. Whether they succeed
            /// depends on what the request stream supports, as reported through CanSeek.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                return StreamSeekHelper.L(m_requestStream, offset, origin, 880, 878);
            }
            public override void SetLength(long value)
            {
                StreamLengthSetter.W(m_requestStream, value, 248, 149);
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                StreamWriteHelper.O(m_requestStream, buffer, offset, count, 710, 669);
            }
            public override void WriteByte(byte value)
            {
                StreamByteWriter.W(m_requestStream, value, 880, 831);
            }
            public override bool CanRead
            {
                get
                {
                    return StreamReadabilityCheck.L(m_requestStream, 806, 879);
                }
            }
            public override bool CanWrite
            {
                get
                {
                    return StreamWritabilityCheck.W(m_requestStream, 788, 828);
                }
            }
            public override bool CanSeek
            {
                get
                {
                    return StreamSeekabilityCheck.O(m_requestStream, 203, 152);
                }
            }
            public override long Length
            {
                get
                {
                    return StreamLengthReader.Z(m_requestStream, 797, 825);
                }
            }
            public override long Position
            {
                get
                {
                    return FileStreamService.FileDescriptorSource.G(m_requestStream, 767, 712);
                }
                set
                {
                    StreamPositionSetter.OV(m_requestStream, value, 173, 242);
                }
            }
        }
    }
}
