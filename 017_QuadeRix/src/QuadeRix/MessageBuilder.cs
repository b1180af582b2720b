/*
 * Sets up header and certificate configuration for RosettaNet messages exchanged with a partner.
 * BuildSender creates and returns a new SolviTiaion whose root, version and connection fields come
 * from the receiver port and the sender profile. It then adds signing, encryption, verification,
 * notice and private certificates according to the port's flags, and throws RSBException when a
 * required certificate is missing. BuildReceiver configures an existing CryptoServiceProxy with
 * the verification and private certificates needed for incoming messages. Each certificate's type
 * is derived from its value through CertificateHelper.
 */
namespace QuadeRix
{
    public class MessageBuilder
    {
        public static SolviTiaion BuildSender(string processType, bool[] hasMdn, RnifCertificateSettings sender, RnifPortSettings receiver, bool nohash)
        {
            SolviTiaion m = new SolviTiaion();
            m.WriteRootText("RosettaNet");
            // Only the exact string "2.0" selects the V02.00 label and protocol code 1; any other
            // value, including "2.00", writes label 1.1 and code 0.
            bool flag = receiver.GetRnifVersion() == "2.0";
            if (flag)
            {
                m.WriteRootLabel("V02.00");
                m.WriteProtocolVersionCode(1);
            } 
            else
            {
                m.WriteRootLabel("1.1");
                m.WriteProtocolVersionCode(0);
            }
            m.WriteConnectionSecret(processType);
            m.WriteConnectionEndpoint(FlexibleDateTime.Create().FormatWith(""));
            // Identity and scope come from the receiver, format and origin from the sender, and
            // session token, encryption mode, timeout and sync name from the receiver again.
            m.WriteConnectionIdentity(receiver.GetBusinessIdentifier());
            m.WriteConnectionScope(receiver.GetBusinessLocation());
            m.WriteConnectionFormat(sender.GetBusinessIdentifier());
            m.WriteConnectionOrigin(sender.DataDirectory());
            m.WriteSessionToken(receiver.GetUrl());
            m.WriteEncryptionModeCode(receiver.GetEncryptionLevel());
            m.WriteSessionTimeout(receiver.GetTimeout());
            m.WriteSyncModeName(receiver.GetSendFolder());
            // When signing is on, the signing certificate is preferred, and the private
            // certificate from GetSettings is the fallback with its own password and subject; with
            // neither set, the build fails.
            flag = receiver.IsSignData();
            if (flag)
            {
                flag = !FileUtils.IsNullOrEmpty(sender.GetSigningCertificate());
                if (flag)
                {
                    m.SendTaggedBatch(CertificateHelper.GetCertificateType(sender.GetSigningCertificate()), sender.GetSigningCertificate(), sender.GetSigningCertificatePassword(), sender.GetSigningCertificateSubject());
                }
                else
                {
                    flag = !FileUtils.IsNullOrEmpty(sender.GetSettings());
                    if (flag)
                    {
                        m.SendTaggedBatch(CertificateHelper.GetCertificateType(sender.GetSettings()), sender.GetSettings(), sender.GetPrivateCertificatePassword(), sender.GetPrivateCertificateSubject());
                    }
                    else
                    {
                        throw new MelmeTro.RSBException("BuildSender", "No private certificate specified, and signing is required for this partner. Specify a private certificate in your profile settings.");
                    }
                }
            }
            // Any non-zero encryption level requires an encryption certificate; level 0 skips this
            // block.
            flag = receiver.GetEncryptionLevel() != 0;
            if (flag)
            {
                flag = !FileUtils.IsNullOrEmpty(receiver.GetEncryptionCertificate());
                if (flag)
                {
                    m.SendTaggedPacket(CertificateHelper.GetCertificateType(receiver.GetEncryptionCertificate()), receiver.GetEncryptionCertificate(), null, "*");
                }
                else
                {
                    throw new MelmeTro.RSBException("BuildSender", "No encryption certificate specified, and encryption is required for this partner.");
                }
            }
            // The verification certificate is preferred; without one the encryption certificate is
            // used, and with neither, nothing is added and no error is raised.
            flag = !FileUtils.IsNullOrEmpty(receiver.GetVerificationCertificate());
            if (flag)
            {
                m.SendTaggedMessage(CertificateHelper.GetCertificateType(receiver.GetVerificationCertificate()), receiver.GetVerificationCertificate(), null, "*");
            }
            else
            {
                flag = !FileUtils.IsNullOrEmpty(receiver.GetEncryptionCertificate());
                if (flag)
                {
                    m.SendTaggedMessage(CertificateHelper.GetCertificateType(receiver.GetEncryptionCertificate()), receiver.GetEncryptionCertificate(), null, "*");
                }
            }
            string mdnCertificate = receiver.GetSslServerCertificate();
            bool flag2 = !FileUtils.IsNullOrEmpty(mdnCertificate);
            if (flag2)
            {
                // hasMdn works as an output flag. With the value "*" and a non-null array, element
                // 0 is set true and no notice certificate is added, so the array needs at least
                // one element. If hasMdn is null, "*" itself is passed to SendTaggedNotice.
                bool flag3 = mdnCertificate == "*" && hasMdn != null;
                if (flag3)
                {
                    hasMdn[0] = true;
                }
                else
                {
                    m.SendTaggedNotice(CertificateHelper.GetCertificateType(mdnCertificate), mdnCertificate, null, "*");
                }
            }
            // The private certificate is added as the request certificate whenever it is
            // configured, whether or not signing used it above.
            flag = !FileUtils.IsNullOrEmpty(sender.GetSettings());
            if (flag)
            {
                m.SendTaggedRequest(CertificateHelper.GetCertificateType(sender.GetSettings()), sender.GetSettings(), sender.GetPrivateCertificatePassword(), sender.GetPrivateCertificateSubject());
            }
            SolviTiaion npd = m;
            return npd;
        }

        public static void BuildReceiver(CryptoServiceProxy message, RnifCertificateSettings sender, RnifPortSettings receiver, bool nohash)
        {
            // Signature checking mirrors BuildSender: the verification certificate first, the
            // encryption certificate as fallback, otherwise an error.
            bool flag = receiver.IsRequireSignature();
            if (flag)
            {
                flag = !FileUtils.IsNullOrEmpty(receiver.GetVerificationCertificate());
                if (flag)
                {
                    message.AddRecordFull(CertificateHelper.GetCertificateType(receiver.GetVerificationCertificate()), receiver.GetVerificationCertificate(), null, "*");
                }
                else
                {
                    flag = !FileUtils.IsNullOrEmpty(receiver.GetEncryptionCertificate());
                    if (flag)
                    {
                        message.AddRecordFull(CertificateHelper.GetCertificateType(receiver.GetEncryptionCertificate()), receiver.GetEncryptionCertificate(), null, "*");
                    }
                    else
                    {
                        throw new MelmeTro.RSBException("BuildReceive", "No verification certificate specified, and signature is required for this partner.");
                    }
                }
            }
            // Encryption on receipt needs the sender's private certificate with its password and
            // subject; without it the method throws.
            flag = receiver.RequireEncryption();
            if (flag)
            {
                flag = !FileUtils.IsNullOrEmpty(sender.GetSettings());
                if (flag)
                {
                    message.AddFullEntry(CertificateHelper.GetCertificateType(sender.GetSettings()), sender.GetSettings(), sender.GetPrivateCertificatePassword(), sender.GetPrivateCertificateSubject());
                }
                else
                {
                    throw new MelmeTro.RSBException("BuildReceive", "No private certificate specified, and encryption is required for this partner. Specify a private certificate in your profile settings.");
                }
            }
        }

        /// <summary>
        /// Internal holder of RSA key containers, text and byte buffers, certificate records, a
        /// mode value and a signed flag. It has no behaviour of its own, so any consistency between
        /// fields is kept by the code that fills it.
        /// </summary>
        internal sealed class BuildState
        {
            internal RsaAlgorithm Context;
            internal RsaKeyContainer SignerKey;
            internal RsaKeyContainer DecryptKey;
            internal RsaKeyContainer PrivateKey;
            internal TextBuffer2 Recipient;
            internal TextBuffer2 Sender;
            internal int Mode;
            internal CertificateRecord TimeStamp;
            internal CertificateRecord Nonce;
            internal IOffsetWriter2 Algorithm;
            internal ByteBuffer Envelope;
            internal TextBuffer2 Payload;
            internal TextBuffer2 Receipt;
            internal bool IsSigned;
        }
    }
}
