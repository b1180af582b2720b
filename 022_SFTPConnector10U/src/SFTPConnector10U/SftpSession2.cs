/*
 * Declares a sealed subtype of SftpException2 that only forwards an integer code and message to
 * its base constructor.
 */
namespace SFTPConnector10U
{
    internal sealed class SftpSession2 : SftpException2
    {
        internal SftpSession2(int code, string message) : base(code, message)
        {
        }
    }
}
