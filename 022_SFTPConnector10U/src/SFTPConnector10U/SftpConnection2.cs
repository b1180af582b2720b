/*
 * Declares a sealed internal subclass of SftpException2 that adds no members of its own.
 */
using MelmeTro;

namespace SFTPConnector10U
{ 
    #region CustomExceptions
    internal sealed class SftpConnection2 : SftpException2
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor.
        /// </summary>
        internal SftpConnection2(int i, string s)
            : base(i, s)
        {

        }
    }
    #endregion
}
