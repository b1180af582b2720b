/*
 * Declares a sink that writes a byte range taken from a buffer.
 */
namespace SmtpOpsu
{
    internal interface ContextArgs
    {
        void Write(byte[] buffer, int offset, int count);
    }
}
