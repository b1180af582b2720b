using System;
using System.Collections;
using System.IO;

namespace QuadeRix
{
    internal class RemoteClient : ClientComponentBase, IClientSession, IDisposable
    {
        public const int ModeNone = 0;
        public const int ModeFirst = 1;
        public const int FlagZero = 0;
        public const int FlagOne = 1;
        public const int FlagTwo = 2;
        public const int FlagThree = 3;
        private IEventStreamSink eventSink;
        private PgpArmorCodec.OriginHolder holder;

        public RemoteClient()
            : this((IEventStreamSink)null)
        {
        }

        public RemoteClient(IEventStreamSink sink)
        {
            this.holder = new PgpArmorCodec.OriginHolder();
            this.holder.Origin = null;
            eventSink = sink;
            try
            {
                // Assign default values.
                this.holder.Origin = new DispositionNotifier(this, this);
                this.holder.Origin.SetSubject("");
                this.holder.Origin.StringToString("");
                this.holder.Origin.AddSignedElementId("");
                this.holder.Origin.WriteString("");
                this.holder.Origin.SetRequestData(new byte[0]);
                this.holder.Origin.SetRequestHeadersText("");
                this.holder.Origin.SetSender("");
                this.holder.Origin.SetRetryLimit(3);
                this.holder.Origin.SetHeader("");
            }
            catch (ConnectionException)
            {
            }
        }

        public void Dispose()
        {
            if (this.holder.Origin != null)
            {
                this.holder.Origin.Dispose();
                this.holder.Origin = null;
            }
        }

        public void SetEventSink(IEventStreamSink sink)
        {
            eventSink = sink;
        }

        // Attachments

        public int GetAttachmentCount()
        {
            return Pop3Connection.CountItems<ArrayList>(holder.Origin.GetAttachmentParts(), 720, 'ʜ');
        }

        public string GetAttachmentContentType(int index)
        {
            return (string)((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'Ƣ', 403)).GetContentType();
        }

        public void SetAttachmentContentType(int index, string value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '˨', 729)).SetContentType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public byte[] GetAttachmentData(int index)
        {
            return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'd', 85)).GetBytes() as byte[];
        }

        public string GetAttachmentDataString(int index)
        {
            object result;
            try
            {
                result = CodecHelper.GetString(((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ƿ', 398)).GetBytes(), ((SessionBase)holder.Origin).GetSigningCertificate());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return (string)result;
        }

        public void SetAttachmentData(int index, byte[] value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ϫ', 986)).SetBytes(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 671, 'ʒ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetAttachmentData(int index, byte[] source, int offset, int length)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '̿', 782)).SetBytes(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetAttachmentData(int index, string value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ϳ', 962)).SetBytes(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAttachmentFileName(int index)
        {
            return (string)((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '˦', 727)).GetFileName();
        }

        public void SetAttachmentFileName(int index, string value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ʹ', 648)).SetFileName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAttachmentHeaders(int index)
        {
            return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ȑ', 544)).GetHeadersText() as string;
        }

        public void SetAttachmentHeaders(int index, string value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '[', 106)).SetHeadersFromText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public Stream GetAttachmentInputStream(int index)
        {
            return (Stream)((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ɋ', 634)).GetContentId();
        }

        public void SetAttachmentInputStream(int index, Stream value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, ':', 11)).SetFile((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetAttachmentName(int index)
        {
            return ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '/', 30)).GetFrameworkLabel() as string;
        }

        public void SetAttachmentName(int index, string value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ŵ', 324)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public Stream GetAttachmentOutputStream(int index)
        {
            return (Stream)((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, '\u0088', 185)).TryGetFile();
        }

        public void SetAttachmentOutputStream(int index, Stream value)
        {
            try
            {
                ((EdiDocument)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetAttachmentParts(), index, 'ϳ', 962)).AddFile((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Certificate

        public void ResetCert()
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(string encoded)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(byte[] encoded)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 536, 'ȕ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(int storeType, string store, string password, string subject)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 974, 'σ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 241, 'ü') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 395, 'Ɔ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 714, 'ˇ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertEffectiveDate()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetValidFromText();
        }

        public byte[] GetCertEncoded()
        {
            return (byte[])((As2Receiver)holder.Origin).GetAttachments().GetExportData();
        }

        public void SetCertEncoded(byte[] value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 721, '˜') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertEncoded(byte[] source, int offset, int length)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertEncoded(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertExpirationDate()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetValidToText();
        }

        public string GetCertExtendedKeyUsage()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetEnhancedKeyUsage() as string;
        }

        public void SetCertExtendedKeyUsage(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertFingerprint()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetSshPublicKey();
        }

        public string GetCertFingerprintSHA1()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetSerialNumber();
        }

        public string GetCertFingerprintSHA256()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetTextData();
        }

        public bool HasCertPrivateKey()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().HasPrivateKey();
        }

        public string GetCertPrivateKeyContainer()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetKeyContainer();
        }

        public string GetCertPublicKey()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetCharData();
        }

        public string GetCertPublicKeyAlgorithm()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetKeyAlgorithmName() as string;
        }

        public void SetCertPublicKeyAlgorithm(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetCertPublicKeyLength()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetVersion();
        }

        public string GetCertSerialNumber()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetFriendlyName();
        }

        public string GetCertSignatureAlgorithm()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetSubjectSummary();
        }

        public byte[] GetCertStore()
        {
            return (byte[])((As2Receiver)holder.Origin).GetAttachments().GetStoreBytes();
        }

        public void SetCertStore(byte[] value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 373, 'Ÿ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStore(byte[] source, int offset, int length)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStore(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertStorePassword()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetDotNetLabelText() as string;
        }

        public void SetCertStorePassword(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetCertStoreTypeCode()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetStoreType();
        }

        public string GetCertStoreTypeName()
        {
            try
            {
                int code = GetCertStoreTypeCode();
                switch (code)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 975, 943));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStoreTypeCode(int value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 682, 675);
                switch (trimmed)
                {
                    case "USER": SetCertStoreTypeCode(0); return;
                    case "MACHINE": SetCertStoreTypeCode(1); return;
                    case "PFXFILE": SetCertStoreTypeCode(2); return;
                    case "PFXBLOB": SetCertStoreTypeCode(3); return;
                    case "JKSFILE": SetCertStoreTypeCode(4); return;
                    case "JKSBLOB": SetCertStoreTypeCode(5); return;
                    case "PEMKEY_FILE": SetCertStoreTypeCode(6); return;
                    case "PEMKEY_BLOB": SetCertStoreTypeCode(7); return;
                    case "PUBLIC_KEY_FILE": SetCertStoreTypeCode(8); return;
                    case "PUBLIC_KEY_BLOB": SetCertStoreTypeCode(9); return;
                    case "SSHPUBLIC_KEY_BLOB": SetCertStoreTypeCode(10); return;
                    case "P7BFILE": SetCertStoreTypeCode(11); return;
                    case "P7BBLOB": SetCertStoreTypeCode(12); return;
                    case "SSHPUBLIC_KEY_FILE": SetCertStoreTypeCode(13); return;
                    case "PPKFILE": SetCertStoreTypeCode(14); return;
                    case "PPKBLOB": SetCertStoreTypeCode(15); return;
                    case "XMLFILE": SetCertStoreTypeCode(16); return;
                    case "XMLBLOB": SetCertStoreTypeCode(17); return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʵ', 'ʾ'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertSubject()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetSubjectName();
        }

        public void SetCertSubject(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertSubjectAltNames()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetSubjectAltNameText() as string;
        }

        public string GetCertThumbprintMD5()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetThumbprintText();
        }

        public string GetCertThumbprintSHA1()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetIssuerText();
        }

        public string GetCertUsage()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetKeyUsageText();
        }

        public void SetCertUsage(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetCertUsageFlags()
        {
            return ((As2Receiver)holder.Origin).GetAttachments().GetKeyUsageFlags();
        }

        public void SetCertUsageFlags(int value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetAttachments().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetCertVersion()
        {
            return (string)((As2Receiver)holder.Origin).GetAttachments().GetPrivateKeyName();
        }

        // Compression

        public int GetCompressionCode()
        {
            return ((As2Receiver)holder.Origin).GenerateKeyParameters();
        }

        public string GetCompressionName()
        {
            try
            {
                int code = GetCompressionCode();
                switch (code)
                {
                    case 0: return "NONE";
                    case 1: return "ZLIB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 623, 527));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public bool IsActive()
        {
            return holder.Origin.IsActive();
        }

        public void SetActive(bool value)
        {
            try
            {
                holder.Origin.SetCloseStream(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // EDI data

        public byte[] GetEdiData()
        {
            return (byte[])((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetData();
        }

        public void SetEdiData(byte[] value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 132, '\u0089') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetEdiData(byte[] source, int offset, int length)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetEdiData(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetEdiType()
        {
            return ((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetFrameworkLabel() as string;
        }

        public void SetEdiType(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().ParseMimeType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetEdiFileName()
        {
            return (string)((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetDotNetLabelText();
        }

        public void SetEdiFileName(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public Stream GetEdiInputStream()
        {
            return (Stream)((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetDocument();
        }

        public void SetEdiInputStream(Stream value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetDocument((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetEdiName()
        {
            return ((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetLookupText() as string;
        }

        public void SetEdiName(string value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetFileName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public Stream GetEdiOutputStream()
        {
            return (Stream)((As2Receiver)holder.Origin).GetSignatureAlgorithm().GetOsMajorVersion();
        }

        public void SetEdiOutputStream(Stream value)
        {
            try
            {
                ((As2Receiver)holder.Origin).GetSignatureAlgorithm().SetAttachment((StreamWrapper)value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Firewall

        public void ResetFirewall()
        {
            try
            {
                holder.Origin.SetCertificate(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public bool GetFirewallAutoDetect()
        {
            return holder.Origin.GetCertificate().GetFrameworkLabel();
        }

        public void SetFirewallAutoDetect(bool value)
        {
            try
            {
                holder.Origin.GetCertificate().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetProxyTypeCode()
        {
            return holder.Origin.GetCertificate().GetFirewallType();
        }

        public string GetProxyTypeName()
        {
            try
            {
                int code = GetProxyTypeCode();
                switch (code)
                {
                    case 0: return "NONE";
                    case 1: return "TUNNEL";
                    case 2: return "SOCKS4";
                    case 3: return "SOCKS5";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 812, 844));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetProxyTypeCode(int value)
        {
            try
            {
                holder.Origin.GetCertificate().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetProxyType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 508, 501);
                if (trimmed != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "NONE", 'Ȼ', 'Ȇ'))
                    {
                        this.SetProxyTypeCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "TUNNEL", 'Ɨ', 'ƪ'))
                    {
                        this.SetProxyTypeCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS4", 'μ', '\u0381'))
                    {
                        this.SetProxyTypeCode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS5", 'ͥ', '͘'))
                    {
                        this.SetProxyTypeCode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetFirewallHost()
        {
            return holder.Origin.GetCertificate().GetHost() as string;
        }

        public void SetFirewallHost(string value)
        {
            try
            {
                holder.Origin.GetCertificate().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetFirewallPassword()
        {
            return (string)holder.Origin.GetCertificate().GetPassword();
        }

        public void SetFirewallPassword(string value)
        {
            try
            {
                holder.Origin.GetCertificate().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetFirewallPort()
        {
            return holder.Origin.GetCertificate().GetPort();
        }

        public void SetFirewallPort(int value)
        {
            try
            {
                holder.Origin.GetCertificate().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetFirewallUser()
        {
            return (string)holder.Origin.GetCertificate().GetUser();
        }

        public void SetFirewallUser(string value)
        {
            try
            {
                holder.Origin.GetCertificate().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Message settings

        public string GetRecipient()
        {
            return holder.Origin.GetRecipient() as string;
        }

        public void SetRecipient(string value)
        {
            try
            {
                holder.Origin.SetSubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetRemoteName()
        {
            return holder.Origin.GetRemoteName() as string;
        }

        public void SetRemoteName(string value)
        {
            try
            {
                holder.Origin.SetRemoteName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetResponseFileName()
        {
            return (string)holder.Origin.GetResponseFileName();
        }

        public void SetResponseFileName(string value)
        {
            try
            {
                holder.Origin.StringToString(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiverHashAlgorithm()
        {
            return (string)((As2Receiver)holder.Origin).GetHashAlgorithm();
        }

        public string GetTimeoutValue()
        {
            return holder.Origin.GetTimeoutValue() as string;
        }

        public int GetCount()
        {
            return holder.Origin.GetCount();
        }

        public string GetSignatureAlgorithm()
        {
            return holder.Origin.GetSignatureAlgorithm() as string;
        }

        public string GetHeaderText()
        {
            return holder.Origin.HasValidHeader() as string;
        }

        public string GetBody()
        {
            return holder.Origin.GetBody() as string;
        }

        public int GetTimeout()
        {
            return holder.Origin.ThrowPendingErrors();
        }

        public void SetTimeout(int value)
        {
            try
            {
                holder.Origin.SetTimeout4(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetKeyParameters()
        {
            return (string)holder.Origin.GenerateKeyParameters();
        }

        public int GetTimestamp()
        {
            return holder.Origin.GetTimestamp();
        }

        public string GetCharacterSet()
        {
            return (string)holder.Origin.GetCharacterSet();
        }

        public string GetFileName()
        {
            return (string)holder.Origin.GetFileName();
        }

        public string GetAddress()
        {
            return holder.Origin.GetAddress() as string;
        }

        public string GetHashAlgorithm()
        {
            return holder.Origin.GetHashAlgorithm() as string;
        }

        public string GetUserName()
        {
            return (string)holder.Origin.GetUserName();
        }

        public void SetSignedElementId(string value)
        {
            try
            {
                holder.Origin.AddSignedElementId(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // MDN receipt

        public void ResetMdnReceipt()
        {
            try
            {
                holder.Origin.SetReceipt(new MdnReport());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetMdnReceipt(string headers, byte[] content)
        {
            try
            {
                holder.Origin.SetReceipt(new MdnReport(headers, content != null ? (byte[])SinkBase.CloneObject<System.Array>(content, 5, '\u0008') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public byte[] GetMdnBytes()
        {
            return (byte[])holder.Origin.GetReceipt().GetBytes();
        }

        public string GetMdnContent()
        {
            return holder.Origin.GetReceipt().GetContent() as string;
        }

        public string GetMdnNotification()
        {
            return (string)holder.Origin.GetReceipt().GetNotification();
        }

        public string GetMdnText()
        {
            return holder.Origin.GetReceipt().GetTextBody() as string;
        }

        public string GetMdnReceivedMic()
        {
            return holder.Origin.GetReceipt().GetReceivedMic() as string;
        }

        public string GetMdnProtocol()
        {
            return (string)holder.Origin.GetReceipt().GetProtocol();
        }

        public string GetMessageId()
        {
            return holder.Origin.GetMessageId() as string;
        }

        public string GetReceiptDelivery()
        {
            return (string)holder.Origin.GetReceiptDeliveryOption();
        }

        public string GetDefaultName()
        {
            return (string)holder.Origin.GetDefaultName();
        }

        public void SetDefaultName(string value)
        {
            try
            {
                holder.Origin.WriteString(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public byte[] GetPayload()
        {
            return holder.Origin.GetRequestData() as byte[];
        }

        public void SetPayload(byte[] value)
        {
            try
            {
                holder.Origin.SetRequestData(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetPayload(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.SetRequestData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetPayload(string value)
        {
            try
            {
                holder.Origin.SetRequestData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Custom headers

        public void RemoveHeader(int index)
        {
            BusException.RemoveItemAt<ArrayList>(holder.Origin.GetRequestHeaders(), index, '¦', 'à');
        }

        public void ClearHeaders()
        {
            ListClearer.ClearList<ArrayList>(holder.Origin.GetRequestHeaders(), 'ė', 'ń');
        }

        public void AddHeader()
        {
            SessionHandler.AddToList<ArrayList, object>(holder.Origin.GetRequestHeaders(), new TextAccumulator2(), 452, 417);
        }

        public void AddHeader(string field, string value)
        {
            SessionHandler.AddToList<ArrayList, object>(holder.Origin.GetRequestHeaders(), new TextAccumulator2(field, value), 553, 588);
        }

        public int GetHeaderCount()
        {
            return Pop3Connection.CountItems<ArrayList>(holder.Origin.GetRequestHeaders(), 22, 'Z');
        }

        public string GetHeaderField(int index)
        {
            return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetRequestHeaders(), index, 'w', 70)).GetFrameworkLabel() as string;
        }

        public void SetHeaderField(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetRequestHeaders(), index, 'Ƞ', 529)).SetText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetHeaderValue(int index)
        {
            return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetRequestHeaders(), index, '¨', 153)).GetBuffer() as string;
        }

        public void SetHeaderValue(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(holder.Origin.GetRequestHeaders(), index, 'î', 223)).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetProfileName()
        {
            return holder.Origin.GetRequestHeadersText() as string;
        }

        public void SetProfileName(string value)
        {
            try
            {
                holder.Origin.SetRequestHeadersText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetResultCode()
        {
            return holder.Origin.GetProcessingFlags();
        }

        public string GetSender()
        {
            return holder.Origin.GetAttachments() as string;
        }

        public void SetSender(string value)
        {
            try
            {
                holder.Origin.SetSender(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Receipt signer certificate

        public void ResetReceiptSignerCert()
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(string encoded)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(byte[] encoded)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 827, '̶') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(int storeType, string store, string password, string subject)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 465, 'ǜ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 732, 'ˑ') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadReceiptSignerCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetSignerCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 533, 'Ș') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 956, 'α') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertEffectiveDate()
        {
            return holder.Origin.GetSignerCert().GetValidFromText() as string;
        }

        public byte[] GetReceiptSignerCertEncoded()
        {
            return holder.Origin.GetSignerCert().GetExportData() as byte[];
        }

        public void SetReceiptSignerCertEncoded(byte[] value)
        {
            try
            {
                holder.Origin.GetSignerCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 954, 'η') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertEncoded(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSignerCert().LoadFromData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertEncoded(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertExpirationDate()
        {
            return (string)holder.Origin.GetSignerCert().GetValidToText();
        }

        public string GetReceiptSignerCertExtendedKeyUsage()
        {
            return holder.Origin.GetSignerCert().GetEnhancedKeyUsage() as string;
        }

        public void SetReceiptSignerCertExtendedKeyUsage(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertFingerprint()
        {
            return (string)holder.Origin.GetSignerCert().GetSshPublicKey();
        }

        public string GetReceiptSignerCertFingerprintSHA1()
        {
            return holder.Origin.GetSignerCert().GetSerialNumber() as string;
        }

        public string GetReceiptSignerCertFingerprintSHA256()
        {
            return holder.Origin.GetSignerCert().GetTextData() as string;
        }

        public bool HasReceiptSignerCertPrivateKey()
        {
            return holder.Origin.GetSignerCert().HasPrivateKey();
        }

        public string GetReceiptSignerCertPrivateKeyContainer()
        {
            return (string)holder.Origin.GetSignerCert().GetKeyContainer();
        }

        public string GetReceiptSignerCertPublicKey()
        {
            return holder.Origin.GetSignerCert().GetCharData() as string;
        }

        public string GetReceiptSignerCertPublicKeyAlgorithm()
        {
            return holder.Origin.GetSignerCert().GetKeyAlgorithmName() as string;
        }

        public void SetReceiptSignerCertPublicKeyAlgorithm(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetReceiptSignerCertPublicKeyLength()
        {
            return holder.Origin.GetSignerCert().GetVersion();
        }

        public string GetReceiptSignerCertSerialNumber()
        {
            return holder.Origin.GetSignerCert().GetFriendlyName() as string;
        }

        public string GetReceiptSignerCertSignatureAlgorithm()
        {
            return holder.Origin.GetSignerCert().GetSubjectSummary() as string;
        }

        public byte[] GetReceiptSignerCertStore()
        {
            return holder.Origin.GetSignerCert().GetStoreBytes() as byte[];
        }

        public void SetReceiptSignerCertStore(byte[] value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 839, '͊') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertStore(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSignerCert().SetStoreData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertStore(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertStorePassword()
        {
            return (string)holder.Origin.GetSignerCert().GetDotNetLabelText();
        }

        public void SetReceiptSignerCertStorePassword(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetReceiptSignerCertStoreTypeCode()
        {
            return holder.Origin.GetSignerCert().GetStoreType();
        }

        public string GetReceiptSignerCertStoreTypeName()
        {
            try
            {
                int code = this.GetReceiptSignerCertStoreTypeCode();
                switch (code)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 824, 856));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertStoreTypeCode(int value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetReceiptSignerCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 471, 478);
                switch (trimmed)
                {
                    case "USER": SetReceiptSignerCertStoreTypeCode(0); return;
                    case "MACHINE": SetReceiptSignerCertStoreTypeCode(1); return;
                    case "PFXFILE": SetReceiptSignerCertStoreTypeCode(2); return;
                    case "PFXBLOB": SetReceiptSignerCertStoreTypeCode(3); return;
                    case "JKSFILE": SetReceiptSignerCertStoreTypeCode(4); return;
                    case "JKSBLOB": SetReceiptSignerCertStoreTypeCode(5); return;
                    case "PEMKEY_FILE": SetReceiptSignerCertStoreTypeCode(6); return;
                    case "PEMKEY_BLOB": SetReceiptSignerCertStoreTypeCode(7); return;
                    case "PUBLIC_KEY_FILE": SetReceiptSignerCertStoreTypeCode(8); return;
                    case "PUBLIC_KEY_BLOB": SetReceiptSignerCertStoreTypeCode(9); return;
                    case "SSHPUBLIC_KEY_BLOB": SetReceiptSignerCertStoreTypeCode(10); return;
                    case "P7BFILE": SetReceiptSignerCertStoreTypeCode(11); return;
                    case "P7BBLOB": SetReceiptSignerCertStoreTypeCode(12); return;
                    case "SSHPUBLIC_KEY_FILE": SetReceiptSignerCertStoreTypeCode(13); return;
                    case "PPKFILE": SetReceiptSignerCertStoreTypeCode(14); return;
                    case "PPKBLOB": SetReceiptSignerCertStoreTypeCode(15); return;
                    case "XMLFILE": SetReceiptSignerCertStoreTypeCode(16); return;
                    case "XMLBLOB": SetReceiptSignerCertStoreTypeCode(17); return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0016', '\u001D'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertSubject()
        {
            return (string)holder.Origin.GetSignerCert().GetSubjectName();
        }

        public void SetReceiptSignerCertSubject(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertSubjectAltNames()
        {
            return (string)holder.Origin.GetSignerCert().GetSubjectAltNameText();
        }

        public string GetReceiptSignerCertThumbprintMD5()
        {
            return (string)holder.Origin.GetSignerCert().GetThumbprintText();
        }

        public string GetReceiptSignerCertThumbprintSHA1()
        {
            return holder.Origin.GetSignerCert().GetIssuerText() as string;
        }

        public string GetReceiptSignerCertUsage()
        {
            return holder.Origin.GetSignerCert().GetKeyUsageText() as string;
        }

        public void SetReceiptSignerCertUsage(string value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetReceiptSignerCertUsageFlags()
        {
            return holder.Origin.GetSignerCert().GetKeyUsageFlags();
        }

        public void SetReceiptSignerCertUsageFlags(int value)
        {
            try
            {
                holder.Origin.GetSignerCert().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetReceiptSignerCertVersion()
        {
            return (string)holder.Origin.GetSignerCert().GetPrivateKeyName();
        }

        // Signer certificate

        public void ResetSignerCert()
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(string encoded)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(byte[] encoded)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 30, '\u0013') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(int storeType, string store, string password, string subject)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 402, 'Ɵ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 74, 'G') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSignerCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetCredential(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 28, '\u0011') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 1020, 'ϱ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertEffectiveDate()
        {
            return holder.Origin.GetSecureStream().GetValidFromText() as string;
        }

        public byte[] GetSignerCertEncoded()
        {
            return holder.Origin.GetSecureStream().GetExportData() as byte[];
        }

        public void SetSignerCertEncoded(byte[] value)
        {
            try
            {
                holder.Origin.GetSecureStream().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 138, '\u0087') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertEncoded(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSecureStream().LoadFromData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertEncoded(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertExpirationDate()
        {
            return holder.Origin.GetSecureStream().GetValidToText() as string;
        }

        public string GetSignerCertExtendedKeyUsage()
        {
            return (string)holder.Origin.GetSecureStream().GetEnhancedKeyUsage();
        }

        public void SetSignerCertExtendedKeyUsage(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertFingerprint()
        {
            return (string)holder.Origin.GetSecureStream().GetSshPublicKey();
        }

        public string GetSignerCertFingerprintSHA1()
        {
            return holder.Origin.GetSecureStream().GetSerialNumber() as string;
        }

        public string GetSignerCertFingerprintSHA256()
        {
            return holder.Origin.GetSecureStream().GetTextData() as string;
        }

        public bool HasSignerCertPrivateKey()
        {
            return holder.Origin.GetSecureStream().HasPrivateKey();
        }

        public string GetSignerCertPrivateKeyContainer()
        {
            return holder.Origin.GetSecureStream().GetKeyContainer() as string;
        }

        public string GetSignerCertPublicKey()
        {
            return holder.Origin.GetSecureStream().GetCharData() as string;
        }

        public string GetSignerCertPublicKeyAlgorithm()
        {
            return (string)holder.Origin.GetSecureStream().GetKeyAlgorithmName();
        }

        public void SetSignerCertPublicKeyAlgorithm(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSignerCertPublicKeyLength()
        {
            return holder.Origin.GetSecureStream().GetVersion();
        }

        public string GetSignerCertSerialNumber()
        {
            return (string)holder.Origin.GetSecureStream().GetFriendlyName();
        }

        public string GetSignerCertSignatureAlgorithm()
        {
            return holder.Origin.GetSecureStream().GetSubjectSummary() as string;
        }

        public byte[] GetSignerCertStore()
        {
            return (byte[])holder.Origin.GetSecureStream().GetStoreBytes();
        }

        public void SetSignerCertStore(byte[] value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 388, 'Ɖ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertStore(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSecureStream().SetStoreData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertStore(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertStorePassword()
        {
            return holder.Origin.GetSecureStream().GetDotNetLabelText() as string;
        }

        public void SetSignerCertStorePassword(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSignerCertStoreTypeCode()
        {
            return holder.Origin.GetSecureStream().GetStoreType();
        }

        public string GetSignerCertStoreTypeName()
        {
            try
            {
                int code = this.GetSignerCertStoreTypeCode();
                switch (code)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 610, 514));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertStoreTypeCode(int value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSignerCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 901, 908);
                switch (trimmed)
                {
                    case "USER": this.SetSignerCertStoreTypeCode(0); return;
                    case "MACHINE": this.SetSignerCertStoreTypeCode(1); return;
                    case "PFXFILE": this.SetSignerCertStoreTypeCode(2); return;
                    case "PFXBLOB": this.SetSignerCertStoreTypeCode(3); return;
                    case "JKSFILE": this.SetSignerCertStoreTypeCode(4); return;
                    case "JKSBLOB": this.SetSignerCertStoreTypeCode(5); return;
                    case "PEMKEY_FILE": this.SetSignerCertStoreTypeCode(6); return;
                    case "PEMKEY_BLOB": this.SetSignerCertStoreTypeCode(7); return;
                    case "PUBLIC_KEY_FILE": this.SetSignerCertStoreTypeCode(8); return;
                    case "PUBLIC_KEY_BLOB": this.SetSignerCertStoreTypeCode(9); return;
                    case "SSHPUBLIC_KEY_BLOB": this.SetSignerCertStoreTypeCode(10); return;
                    case "P7BFILE": this.SetSignerCertStoreTypeCode(11); return;
                    case "P7BBLOB": this.SetSignerCertStoreTypeCode(12); return;
                    case "SSHPUBLIC_KEY_FILE": this.SetSignerCertStoreTypeCode(13); return;
                    case "PPKFILE": this.SetSignerCertStoreTypeCode(14); return;
                    case "PPKBLOB": this.SetSignerCertStoreTypeCode(15); return;
                    case "XMLFILE": this.SetSignerCertStoreTypeCode(16); return;
                    case "XMLBLOB": this.SetSignerCertStoreTypeCode(17); return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u001B', '\u0010'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertSubject()
        {
            return holder.Origin.GetSecureStream().GetSubjectName() as string;
        }

        public void SetSignerCertSubject(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertSubjectAltNames()
        {
            return (string)holder.Origin.GetSecureStream().GetSubjectAltNameText();
        }

        public string GetSignerCertThumbprintMD5()
        {
            return holder.Origin.GetSecureStream().GetThumbprintText() as string;
        }

        public string GetSignerCertThumbprintSHA1()
        {
            return holder.Origin.GetSecureStream().GetIssuerText() as string;
        }

        public string GetSignerCertUsage()
        {
            return (string)holder.Origin.GetSecureStream().GetKeyUsageText();
        }

        public void SetSignerCertUsage(string value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSignerCertUsageFlags()
        {
            return holder.Origin.GetSecureStream().GetKeyUsageFlags();
        }

        public void SetSignerCertUsageFlags(int value)
        {
            try
            {
                holder.Origin.GetSecureStream().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSignerCertVersion()
        {
            return holder.Origin.GetSecureStream().GetPrivateKeyName() as string;
        }

        // SSL certificate

        public void ResetSslCert()
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(string encoded)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(byte[] encoded)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 596, 'ə') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(int storeType, string store, string password, string subject)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 161, '¬') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 185, '´') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void LoadSslCert(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                holder.Origin.SetSslCert(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 214, 'Û') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 367, 'Ţ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertEffectiveDate()
        {
            return (string)holder.Origin.GetSslCert().GetValidFromText();
        }

        public byte[] GetSslCertEncoded()
        {
            return holder.Origin.GetSslCert().GetExportData() as byte[];
        }

        public void SetSslCertEncoded(byte[] value)
        {
            try
            {
                holder.Origin.GetSslCert().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 936, 'Υ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertEncoded(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSslCert().LoadFromData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertEncoded(string value)
        {
            try
            {
                holder.Origin.GetSslCert().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertExpirationDate()
        {
            return holder.Origin.GetSslCert().GetValidToText() as string;
        }

        public string GetSslCertExtendedKeyUsage()
        {
            return holder.Origin.GetSslCert().GetEnhancedKeyUsage() as string;
        }

        public void SetSslCertExtendedKeyUsage(string value)
        {
            try
            {
                holder.Origin.GetSslCert().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertFingerprint()
        {
            return holder.Origin.GetSslCert().GetSshPublicKey() as string;
        }

        public string GetSslCertFingerprintSHA1()
        {
            return (string)holder.Origin.GetSslCert().GetSerialNumber();
        }

        public string GetSslCertFingerprintSHA256()
        {
            return holder.Origin.GetSslCert().GetTextData() as string;
        }

        public bool HasSslCertPrivateKey()
        {
            return holder.Origin.GetSslCert().HasPrivateKey();
        }

        public string GetSslCertPrivateKeyContainer()
        {
            return holder.Origin.GetSslCert().GetKeyContainer() as string;
        }

        public string GetSslCertPublicKey()
        {
            return (string)holder.Origin.GetSslCert().GetCharData();
        }

        public string GetSslCertPublicKeyAlgorithm()
        {
            return holder.Origin.GetSslCert().GetKeyAlgorithmName() as string;
        }

        public void SetSslCertPublicKeyAlgorithm(string value)
        {
            try
            {
                holder.Origin.GetSslCert().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslCertPublicKeyLength()
        {
            return holder.Origin.GetSslCert().GetVersion();
        }

        public string GetSslCertSerialNumber()
        {
            return (string)holder.Origin.GetSslCert().GetFriendlyName();
        }

        public string GetSslCertSignatureAlgorithm()
        {
            return holder.Origin.GetSslCert().GetSubjectSummary() as string;
        }

        public byte[] GetSslCertStore()
        {
            return holder.Origin.GetSslCert().GetStoreBytes() as byte[];
        }

        public void SetSslCertStore(byte[] value)
        {
            try
            {
                holder.Origin.GetSslCert().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 687, 'ʢ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertStore(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSslCert().SetStoreData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertStore(string value)
        {
            try
            {
                holder.Origin.GetSslCert().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertStorePassword()
        {
            return holder.Origin.GetSslCert().GetDotNetLabelText() as string;
        }

        public void SetSslCertStorePassword(string value)
        {
            try
            {
                holder.Origin.GetSslCert().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslCertStoreTypeCode()
        {
            return holder.Origin.GetSslCert().GetStoreType();
        }

        public string GetSslCertStoreTypeName()
        {
            try
            {
                int code = GetSslCertStoreTypeCode();
                switch (code)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 84, 52));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertStoreTypeCode(int value)
        {
            try
            {
                holder.Origin.GetSslCert().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 428, 421);
                switch (trimmed)
                {
                    case "USER": SetSslCertStoreTypeCode(0); return;
                    case "MACHINE": SetSslCertStoreTypeCode(1); return;
                    case "PFXFILE": SetSslCertStoreTypeCode(2); return;
                    case "PFXBLOB": SetSslCertStoreTypeCode(3); return;
                    case "JKSFILE": SetSslCertStoreTypeCode(4); return;
                    case "JKSBLOB": SetSslCertStoreTypeCode(5); return;
                    case "PEMKEY_FILE": SetSslCertStoreTypeCode(6); return;
                    case "PEMKEY_BLOB": SetSslCertStoreTypeCode(7); return;
                    case "PUBLIC_KEY_FILE": SetSslCertStoreTypeCode(8); return;
                    case "PUBLIC_KEY_BLOB": SetSslCertStoreTypeCode(9); return;
                    case "SSHPUBLIC_KEY_BLOB": SetSslCertStoreTypeCode(10); return;
                    case "P7BFILE": SetSslCertStoreTypeCode(11); return;
                    case "P7BBLOB": SetSslCertStoreTypeCode(12); return;
                    case "SSHPUBLIC_KEY_FILE": SetSslCertStoreTypeCode(13); return;
                    case "PPKFILE": SetSslCertStoreTypeCode(14); return;
                    case "PPKBLOB": SetSslCertStoreTypeCode(15); return;
                    case "XMLFILE": SetSslCertStoreTypeCode(16); return;
                    case "XMLBLOB": SetSslCertStoreTypeCode(17); return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Û', 'Ð'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertSubject()
        {
            return holder.Origin.GetSslCert().GetSubjectName() as string;
        }

        public void SetSslCertSubject(string value)
        {
            try
            {
                holder.Origin.GetSslCert().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertSubjectAltNames()
        {
            return (string)holder.Origin.GetSslCert().GetSubjectAltNameText();
        }

        public string GetSslCertThumbprintMD5()
        {
            return holder.Origin.GetSslCert().GetThumbprintText() as string;
        }

        public string GetSslCertThumbprintSHA1()
        {
            return (string)holder.Origin.GetSslCert().GetIssuerText();
        }

        public string GetSslCertUsage()
        {
            return (string)holder.Origin.GetSslCert().GetKeyUsageText();
        }

        public void SetSslCertUsage(string value)
        {
            try
            {
                holder.Origin.GetSslCert().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslCertUsageFlags()
        {
            return holder.Origin.GetSslCert().GetKeyUsageFlags();
        }

        public void SetSslCertUsageFlags(int value)
        {
            try
            {
                holder.Origin.GetSslCert().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslCertVersion()
        {
            return holder.Origin.GetSslCert().GetPrivateKeyName() as string;
        }

        // SSL server certificate

        public string GetSslServerCertEffectiveDate()
        {
            return holder.Origin.GetSecureSocket().GetValidFromText() as string;
        }

        public byte[] GetSslServerCertEncoded()
        {
            return holder.Origin.GetSecureSocket().GetExportData() as byte[];
        }

        public void SetSslServerCertEncoded(byte[] value)
        {
            try
            {
                holder.Origin.GetSecureSocket().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 276, 'ę') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertEncoded(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSecureSocket().LoadFromData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertEncoded(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertExpirationDate()
        {
            return (string)holder.Origin.GetSecureSocket().GetValidToText();
        }

        public string GetSslServerCertExtendedKeyUsage()
        {
            return holder.Origin.GetSecureSocket().GetEnhancedKeyUsage() as string;
        }

        public void SetSslServerCertExtendedKeyUsage(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertFingerprint()
        {
            return holder.Origin.GetSecureSocket().GetSshPublicKey() as string;
        }

        public string GetSslServerCertFingerprintSHA1()
        {
            return holder.Origin.GetSecureSocket().GetSerialNumber() as string;
        }

        public string GetSslServerCertFingerprintSHA256()
        {
            return holder.Origin.GetSecureSocket().GetTextData() as string;
        }

        public bool HasSslServerCertPrivateKey()
        {
            return holder.Origin.GetSecureSocket().HasPrivateKey();
        }

        public string GetSslServerCertPrivateKeyContainer()
        {
            return holder.Origin.GetSecureSocket().GetKeyContainer() as string;
        }

        public string GetSslServerCertPublicKey()
        {
            return holder.Origin.GetSecureSocket().GetCharData() as string;
        }

        public string GetSslServerCertPublicKeyAlgorithm()
        {
            return (string)holder.Origin.GetSecureSocket().GetKeyAlgorithmName();
        }

        public void SetSslServerCertPublicKeyAlgorithm(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslServerCertPublicKeyLength()
        {
            return holder.Origin.GetSecureSocket().GetVersion();
        }

        public string GetSslServerCertSerialNumber()
        {
            return holder.Origin.GetSecureSocket().GetFriendlyName() as string;
        }

        public string GetSslServerCertSignatureAlgorithm()
        {
            return (string)holder.Origin.GetSecureSocket().GetSubjectSummary();
        }

        public byte[] GetSslServerCertStore()
        {
            return (byte[])holder.Origin.GetSecureSocket().GetStoreBytes();
        }

        public void SetSslServerCertStore(byte[] value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 169, '¤') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertStore(byte[] source, int offset, int length)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetStoreData(EncodingHelper.SliceBytes(source, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertStore(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertStorePassword()
        {
            return holder.Origin.GetSecureSocket().GetDotNetLabelText() as string;
        }

        public void SetSslServerCertStorePassword(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslServerCertStoreTypeCode()
        {
            return holder.Origin.GetSecureSocket().GetStoreType();
        }

        public string GetSslServerCertStoreTypeName()
        {
            try
            {
                int code = this.GetSslServerCertStoreTypeCode();
                switch (code)
                {
                    case 0: return "USER";
                    case 1: return "MACHINE";
                    case 2: return "PFXFILE";
                    case 3: return "PFXBLOB";
                    case 4: return "JKSFILE";
                    case 5: return "JKSBLOB";
                    case 6: return "PEMKEY_FILE";
                    case 7: return "PEMKEY_BLOB";
                    case 8: return "PUBLIC_KEY_FILE";
                    case 9: return "PUBLIC_KEY_BLOB";
                    case 10: return "SSHPUBLIC_KEY_BLOB";
                    case 11: return "P7BFILE";
                    case 12: return "P7BBLOB";
                    case 13: return "SSHPUBLIC_KEY_FILE";
                    case 14: return "PPKFILE";
                    case 15: return "PPKBLOB";
                    case 16: return "XMLFILE";
                    case 17: return "XMLBLOB";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 553, 585));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertStoreTypeCode(int value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetSslServerCertStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 142, 135);
                switch (trimmed)
                {
                    case "USER": SetSslServerCertStoreTypeCode(0); return;
                    case "MACHINE": SetSslServerCertStoreTypeCode(1); return;
                    case "PFXFILE": SetSslServerCertStoreTypeCode(2); return;
                    case "PFXBLOB": SetSslServerCertStoreTypeCode(3); return;
                    case "JKSFILE": SetSslServerCertStoreTypeCode(4); return;
                    case "JKSBLOB": SetSslServerCertStoreTypeCode(5); return;
                    case "PEMKEY_FILE": SetSslServerCertStoreTypeCode(6); return;
                    case "PEMKEY_BLOB": SetSslServerCertStoreTypeCode(7); return;
                    case "PUBLIC_KEY_FILE": SetSslServerCertStoreTypeCode(8); return;
                    case "PUBLIC_KEY_BLOB": SetSslServerCertStoreTypeCode(9); return;
                    case "SSHPUBLIC_KEY_BLOB": SetSslServerCertStoreTypeCode(10); return;
                    case "P7BFILE": SetSslServerCertStoreTypeCode(11); return;
                    case "P7BBLOB": SetSslServerCertStoreTypeCode(12); return;
                    case "SSHPUBLIC_KEY_FILE": SetSslServerCertStoreTypeCode(13); return;
                    case "PPKFILE": SetSslServerCertStoreTypeCode(14); return;
                    case "PPKBLOB": SetSslServerCertStoreTypeCode(15); return;
                    case "XMLFILE": SetSslServerCertStoreTypeCode(16); return;
                    case "XMLBLOB": SetSslServerCertStoreTypeCode(17); return;
                }
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0093', '\u0098'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertSubject()
        {
            return holder.Origin.GetSecureSocket().GetSubjectName() as string;
        }

        public void SetSslServerCertSubject(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertSubjectAltNames()
        {
            return holder.Origin.GetSecureSocket().GetSubjectAltNameText() as string;
        }

        public string GetSslServerCertThumbprintMD5()
        {
            return holder.Origin.GetSecureSocket().GetThumbprintText() as string;
        }

        public string GetSslServerCertThumbprintSHA1()
        {
            return holder.Origin.GetSecureSocket().GetIssuerText() as string;
        }

        public string GetSslServerCertUsage()
        {
            return (string)holder.Origin.GetSecureSocket().GetKeyUsageText();
        }

        public void SetSslServerCertUsage(string value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public int GetSslServerCertUsageFlags()
        {
            return holder.Origin.GetSecureSocket().GetKeyUsageFlags();
        }

        public void SetSslServerCertUsageFlags(int value)
        {
            try
            {
                holder.Origin.GetSecureSocket().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetSslServerCertVersion()
        {
            return (string)holder.Origin.GetSecureSocket().GetPrivateKeyName();
        }

        // Start mode

        public int GetCertStoreUsageCode()
        {
            return holder.Origin.GetRetryLimit();
        }

        public string GetCertStoreUsageName()
        {
            try
            {
                int code = this.GetCertStoreUsageCode();
                switch (code)
                {
                    case 0: return "AUTOMATIC";
                    case 1: return "IMPLICIT";
                    case 2: return "EXPLICIT";
                    case 3: return "NONE";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 209, 177));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStoreUsageCode(int value)
        {
            try
            {
                holder.Origin.SetRetryLimit(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetCertStoreUsage(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 976, 985);
                if (trimmed != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "AUTOMATIC", 'd', 'Y'))
                    {
                        SetCertStoreUsageCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "IMPLICIT", 'ú', 'Ç'))
                    {
                        SetCertStoreUsageCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "EXPLICIT", '͌', 'ͱ'))
                    {
                        SetCertStoreUsageCode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "NONE", 'ʐ', 'ʭ'))
                    {
                        SetCertStoreUsageCode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public string GetDelimiter()
        {
            return holder.Origin.GetDelimiter() as string;
        }

        public void SetDelimiter(string value)
        {
            try
            {
                holder.Origin.SetHeader(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Operations

        public string Config(string setting)
        {
            object result;
            try
            {
                result = holder.Origin.GetConfigValue(setting);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
            return (string)result;
        }

        public void ApplyTransport()
        {
            try
            {
                holder.Origin.ApplyTransport();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetRequestParameters(string first, string second, string third)
        {
            try
            {
                holder.Origin.CreateReceipt(first, second, third);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Close()
        {
            try
            {
                holder.Origin.Close2();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Reset()
        {
            try
            {
                holder.Origin.Reset();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void ParseRequest()
        {
            try
            {
                holder.Origin.ParseRequest();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Configure(string value)
        {
            try
            {
                holder.Origin.Configure(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void ResetState()
        {
            try
            {
                holder.Origin.ResetState();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SetResponseText(string value)
        {
            try
            {
                holder.Origin.SetResponseText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void Prepare()
        {
            try
            {
                holder.Origin.Prepare();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void InitializeProtocol()
        {
            try
            {
                holder.Origin.InitializeProtocol();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        public void SendResponse()
        {
            try
            {
                holder.Origin.SendResponse();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }

        // Events

        public virtual void OnLogMessage(string message, int level, string type)
        {
            if (eventSink != null)
            {
                eventSink.OnSegment(message, level, type);
            }
        }

        public virtual void OnConnected()
        {
            if (eventSink != null)
            {
                eventSink.OnStart();
            }
        }

        public virtual void OnStatusChanged(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnValue(code, description);
            }
        }

        public virtual void OnHeaderReceived(string field, string value)
        {
            if (eventSink != null)
            {
                eventSink.OnPair(field, value);
            }
        }

        public virtual void OnProgress(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.OnIndexed(code, description);
            }
        }

        public virtual void OnCookieReceived(string name, string value)
        {
            if (eventSink != null)
            {
                eventSink.OnNamed(name, value);
            }
        }

        public virtual void OnDataReceived(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (eventSink != null)
            {
                eventSink.OnBlock(data, first, second, third, flags);
            }
        }

        public virtual void OnMessageReceived(string message)
        {
            if (eventSink != null)
            {
                eventSink.OnText(message);
            }
        }

        public virtual void OnDisconnected()
        {
            if (eventSink != null)
            {
                eventSink.OnEnd();
            }
        }

        public virtual void OnBytesTransferred(long bytes)
        {
            if (eventSink != null)
            {
                eventSink.OnLength(bytes);
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnDataReceived(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnMessageReceived(message);
        }
    }
}
