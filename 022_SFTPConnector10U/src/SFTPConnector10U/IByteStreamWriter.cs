/*
 * Declares four handlers that share the buffer, offset and count shape, plus a setter that takes
 * all headers as one string.
 */
namespace SFTPConnector10U {
    public interface IByteStreamWriter
    {

        void DecryptChunk(byte[] buffer, int offset, int count);

        void SignedChunk(byte[] buffer, int offset, int count);

        void VerifyChunk(byte[] buffer, int offset, int count);

        void DecodeChunk(byte[] buffer, int offset, int count);

        void SetHeaders(string headers);
    }
}
