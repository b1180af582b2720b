/*
 * Internal contract for a channel that reads, receives and sends byte ranges, reports whether data
 * is buffered, connects over an IStreamOps and closes, and takes its configuration through
 * setters: server and target names, credentials and whether to use them, a certificate context,
 * protocol flags, revocation, renegotiation and client-certificate switches, a CacheManager
 * callback sink and an ILineSink logger.
 */
using System;
namespace SFTPConnector10U {
    internal interface IStreamChannel
    {

        bool HasBufferedData();

        Int32 ReadData(byte[] buffer, int offset, int count);

        void ReceiveData(byte[] buffer, int offset, int count);

        void SendEncrypted(byte[] buffer, int offset, int count, int flags);

        object GetCredentials();

        object GetSecurityContext();

        void Connect(IStreamOps stream);

        void SetServerName(String name);

        void SetTargetName(System.String name);

        void SetRequireClientCertificate(Boolean value);

        void SetContextProvider(Certificate certificate);

        void SetCredentials(Object credentials);

        void SetProtocols(int protocols);

        void SetCallbackSink(CacheManager sink);

        void SetUseCredentials(bool value);

        void SetCheckRevocation(bool value);

        void SetLogger(ILineSink logger);

        void CloseSafely();

        void SetAllowRenegotiate(bool value);
    }
}
