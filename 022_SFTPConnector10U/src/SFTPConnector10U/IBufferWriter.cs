/*
 * Declares one Write method taking a byte array plus the offset and count of the range to use.
 */
namespace SFTPConnector10U {
    public interface IBufferWriter
    {

        void Write(byte[] buffer, int offset, int count);
    }
}
