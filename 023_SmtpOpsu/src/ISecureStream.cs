/*
 * Declares a secure stream. Encrypted input goes in through FeedEncrypted, plaintext comes out
 * through ReadPlaintext, records go out through SendRecord, and StartHandshake takes a
 * RecordWriter. Setters configure the target host and name, peer verification, revocation
 * checking, renegotiation, protocol flags, a certificate, a context and a logger.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal interface ISecureStream
    {
        bool HasPendingData();

        int ReadPlaintext(byte[] buffer, int offset, int count);

        void FeedEncrypted(byte[] buffer, int offset, int count);

        void SendRecord(byte[] buffer, int offset, int count, int flags);

        Object GetContext();

        Object GetSecurityContext();

        void StartHandshake(RecordWriter writer);

        void SetTargetHost(String host);

        void SetTargetName(String name);

        void SetVerifyPeer(bool verify);

        void SetCertificateProvider(Certificate certificate);

        void SetContext(Object context);

        void SetProtocolFlags(int flags);

        void SetIgnored(EntryCache cache);

        void SetInitialized(bool initialized);

        void SetCheckRevocation(bool check);

        void SetLogger(LogWriter logger);

        void TrySendShutdown();

        void SetRenegotiationAllowed(bool allowed);
    }
}
