/*
 * Defines an RSBException subtype built from either a message or a caught exception.
 */
using System;
using MelmeTro;
namespace SFTPConnector10U
{
    public class SftpConnectorException : RSBException 
    {
        public SftpConnectorException(string Message) : base("", Message) { }

        /// <summary>
        /// Reuses the caught exception's message and passes it on as the cause.
        /// </summary>
        public SftpConnectorException(Exception exception): base("", exception.Message, exception) {}
    }
}
