namespace QuadeRix {
    internal class SecureClient : IStreamReceiver, IClientSession, System.IDisposable {
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;
        private PointerSupport client;
        private As2Message.StateHolder state;
        public SecureClient() : this((ISessionCloseSink)null) {
        }
        public SecureClient(ISessionCloseSink handler) {
            state = new As2Message.StateHolder();
            client = null;
            state.Session = handler;
            try {
                client = new PointerSupport(this, this);
                client.SetPassiveEnabled(false);
                client.SetSslEnabled(true);
                client.SetLocalPort(0);
                client.SetHeaderText("");
                ((ProxyClient)client).GetRecipient(0);
                client.SetTimeout(0);
                client.SetSslCompressed(false);
            } catch (ConnectionException) {
            }
        }
        public void Dispose() {
            if (client != null) {
                client.Dispose();
                client = null;
            }
        }
        public void SetHandler(ISessionCloseSink handler) {
            state.Session = handler;
        }
        public bool IsOpen() {
            return client.IsOpen();
        }
        public void SetFlag(bool value) {
            try {
                client.SetFlag(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetPort() {
            return client.GetPort();
        }
        public void SetPortValue(int value) {
            try {
                client.SetPortValue(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public bool GetFlag() {
            return client.GetFlag();
        }
        public void SetBoolOption(bool value) {
            try {
                client.SetBoolOption(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void WriteBytes(byte[] data) {
            try {
                client.WriteBytes(data);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void WriteBytesRange(byte[] data, int offset, int length) {
            try {
                client.WriteBytes(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void WriteText(string text) {
            try {
                client.WriteBytes(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void WriteByteValue(int value) {
            try {
                client.WriteByteValue(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetIntOption(int value) {
            try {
                client.SetIntOption(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendBytes(byte[] data) {
            try {
                client.SendBytes(data);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendBytesRange(byte[] data, int offset, int length) {
            try {
                client.SendBytes(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendText(string text) {
            try {
                client.SendBytes(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendFileRequest() {
            try {
                client.SetFirewall(new FirewallSettings());
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public bool IsOptionEnabled() {
            return client.GetFirewall().GetFrameworkLabel();
        }
        public void SetOptionEnabled(bool value) {
            try {
                client.GetFirewall().SetAutoDetect(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetOptionCode() {
            return client.GetFirewall().GetFirewallType();
        }
        public string GetProxyTypeName() {
            try {
                int value = GetOptionCode();
                switch (value) {
                case 0:
                    return "NONE";
                case 1:
                    return "TUNNEL";
                case 2:
                    return "SOCKS4";
                case 3:
                    return "SOCKS5";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 923, 1019));
                }
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetProxyType(int value) {
            try {
                client.GetFirewall().SetFirewallType(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetProxyTypeFromName(string name) {
            try {
                if (name == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string normalized = EnumParser.Normalize<string>(name, 637, 628) as string;
                if (normalized != null) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "NONE", 'R', 'o')) {
                        SetProxyType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "TUNNEL", 'ȱ', 'Ȍ')) {
                        SetProxyType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "SOCKS4", 'ΰ', '\u038D')) {
                        SetProxyType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "SOCKS5", 'İ', 'č')) {
                        SetProxyType(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", name, "' is invalid."));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetOptionText() {
            return client.GetFirewall().GetHost();
        }
        public void SetOptionText(string value) {
            try {
                client.GetFirewall().SetHost(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetOptionList() {
            return client.GetFirewall().GetPassword();
        }
        public void SetOptionList(string value) {
            try {
                client.GetFirewall().SetPassword(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCount() {
            return client.GetFirewall().GetPort();
        }
        public void SetCount(int value) {
            try {
                client.GetFirewall().SetPort(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetOptionLabel() {
            return client.GetFirewall().GetUser();
        }
        public void SetOptionLabel(string value) {
            try {
                client.GetFirewall().SetUser(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public bool IsPassiveEnabled() {
            return client.IsPassiveEnabled();
        }
        public void SetPassiveEnabled(bool value) {
            try {
                client.SetPassiveEnabled(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public bool IsSslEnabled() {
            return client.IsSslEnabled();
        }
        public void SetSslEnabled(bool value) {
            try {
                client.SetSslEnabled(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetRemoteName() {
            return client.GetLocalHost();
        }
        public void SetRemoteName(string value) {
            try {
                client.SetLocalHost(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetTimeout() {
            return client.GetLocalPort();
        }
        public void SetTimeout(int value) {
            try {
                client.SetLocalPort(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetHostName() {
            return client.GetHostName();
        }
        public void SetHostName(string value) {
            try {
                client.SetHeaderText(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetPortNumber() {
            return client.GetPortNumber();
        }
        public void SetPortNumber(int value) {
            try {
                client.SetPortNumber(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendEmptyKeyInfo() {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord());
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoName(string name) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(name));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoBytes(byte[] data) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 83, '^') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoFields(int storeType, string store, string password, string subject) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(storeType, store, password, subject));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoFieldsBytes(int storeType, string store, string password, byte[] encoded) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 756, '˹') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoLeadBytes(int storeType, byte[] store, string password, string subject) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 412, 'Ƒ') : null, password, subject));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendKeyInfoBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
            try {
                client.SetKeyInfoCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 637, 'ɰ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 452, 'ǉ') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetStoreText() {
            return client.GetKeyInfoCertificate().GetValidFromText();
        }
        public byte[] GetStoreBytes() {
            return client.GetKeyInfoCertificate().GetExportData();
        }
        public void SetStoreBytes(byte[] data) {
            try {
                client.GetKeyInfoCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 617, 'ɤ') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetStoreBytesRange(byte[] data, int offset, int length) {
            try {
                client.GetKeyInfoCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetStoreText(string text) {
            try {
                client.GetKeyInfoCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetStoreName() {
            return client.GetKeyInfoCertificate().GetValidToText();
        }
        public string GetStoreFile() {
            return client.GetKeyInfoCertificate().GetEnhancedKeyUsage();
        }
        public void SetStoreFile(string value) {
            try {
                client.GetKeyInfoCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetStoreAlias() {
            return client.GetKeyInfoCertificate().GetSshPublicKey();
        }
        public string GetStoreKey() {
            return client.GetKeyInfoCertificate().GetSerialNumber();
        }
        public string GetStoreSecret() {
            return client.GetKeyInfoCertificate().GetTextData();
        }
        public bool IsStoreEnabled() {
            return client.GetKeyInfoCertificate().HasPrivateKey();
        }
        public string GetStoreTag() {
            return client.GetKeyInfoCertificate().GetKeyContainer();
        }
        public string GetStoreCopy() {
            return client.GetKeyInfoCertificate().GetCharData();
        }
        public string GetStoreLabel() {
            return client.GetKeyInfoCertificate().GetKeyAlgorithmName();
        }
        public void SetStoreLabel(string value) {
            try {
                client.GetKeyInfoCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetStoreIndex() {
            return client.GetKeyInfoCertificate().GetVersion();
        }
        public string GetStoreOwner() {
            return client.GetKeyInfoCertificate().GetFriendlyName();
        }
        public string GetStoreIssuer() {
            return client.GetKeyInfoCertificate().GetSubjectSummary();
        }
        public byte[] GetStoreData() {
            return client.GetKeyInfoCertificate().GetStoreBytes();
        }
        public void SetStoreData(byte[] data) {
            try {
                client.GetKeyInfoCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 932, 'Ω') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetStoreDataRange(byte[] data, int offset, int length) {
            try {
                client.GetKeyInfoCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetStoreSubject(string text) {
            try {
                client.GetKeyInfoCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetStoreSubject() {
            return client.GetKeyInfoCertificate().GetDotNetLabelText();
        }
        public void SetStoreSerial(string value) {
            try {
                client.GetKeyInfoCertificate().SetStorePath(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetStoreKeyType() {
            return client.GetKeyInfoCertificate().GetStoreType();
        }
        public string GetKeyStoreName() {
            try {
                int value = GetStoreKeyType();
                switch (value) {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 171, 203));
                }
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetKeyStoreType(int value) {
            try {
                client.GetKeyInfoCertificate().SetStoreType(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetKeyStoreFromName(string name) {
            try {
                if (name == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string normalized = EnumParser.Normalize<string>(name, 865, 872) as string;
                switch (normalized) {
                case "USER": SetKeyStoreType(0); return;
                case "MACHINE": SetKeyStoreType(1); return;
                case "PFXFILE": SetKeyStoreType(2); return;
                case "PFXBLOB": SetKeyStoreType(3); return;
                case "JKSFILE": SetKeyStoreType(4); return;
                case "JKSBLOB": SetKeyStoreType(5); return;
                case "PEMKEY_FILE": SetKeyStoreType(6); return;
                case "PEMKEY_BLOB": SetKeyStoreType(7); return;
                case "PUBLIC_KEY_FILE": SetKeyStoreType(8); return;
                case "PUBLIC_KEY_BLOB": SetKeyStoreType(9); return;
                case "SSHPUBLIC_KEY_BLOB": SetKeyStoreType(10); return;
                case "P7BFILE": SetKeyStoreType(11); return;
                case "P7BBLOB": SetKeyStoreType(12); return;
                case "SSHPUBLIC_KEY_FILE": SetKeyStoreType(13); return;
                case "PPKFILE": SetKeyStoreType(14); return;
                case "PPKBLOB": SetKeyStoreType(15); return;
                case "XMLFILE": SetKeyStoreType(16); return;
                case "XMLBLOB": SetKeyStoreType(17); return;
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u0008', '\u0003'));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetKeyStoreAlias() {
            return client.GetKeyInfoCertificate().GetSubjectName();
        }
        public void SetKeyStoreAlias(string value) {
            try {
                client.GetKeyInfoCertificate().LoadBySubject(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetKeyStorePath() {
            return client.GetKeyInfoCertificate().GetSubjectAltNameText();
        }
        public string GetKeyStorePassword() {
            return client.GetKeyInfoCertificate().GetThumbprintText();
        }
        public string GetKeyStoreUser() {
            return client.GetKeyInfoCertificate().GetIssuerText();
        }
        public string GetKeyStoreHost() {
            return client.GetKeyInfoCertificate().GetKeyUsageText();
        }
        public void SetKeyStoreHost(string value) {
            try {
                client.GetKeyInfoCertificate().SetKeyUsageText(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetKeyStoreFlags() {
            return client.GetKeyInfoCertificate().GetKeyUsageFlags();
        }
        public void SetKeyStoreFlags(int value) {
            try {
                client.GetKeyInfoCertificate().SetKeyUsageFlags(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetKeyStoreTitle() {
            return client.GetKeyInfoCertificate().GetPrivateKeyName();
        }
        public void SendEmptyCertificate() {
            try {
                client.SetAcceptCertificate(new CertificateRecord());
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateName(string name) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(name));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateBytes(byte[] data) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 475, 'ǖ') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateFields(int storeType, string store, string password, string subject) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(storeType, store, password, subject));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateFieldsBytes(int storeType, string store, string password, byte[] encoded) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 468, 'Ǚ') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateLeadBytes(int storeType, byte[] store, string password, string subject) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 207, 'Â') : null, password, subject));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SendCertificateBothBytes(int storeType, byte[] store, string password, byte[] encoded) {
            try {
                client.SetAcceptCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 457, 'Ǆ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 87, 'Z') : null));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateText() {
            return client.GetAcceptCertificate().GetValidFromText();
        }
        public byte[] GetCertificateBytes() {
            return client.GetAcceptCertificate().GetExportData();
        }
        public void SetCertificateBytes(byte[] data) {
            try {
                client.GetAcceptCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 27, '\u0016') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateBytesRange(byte[] data, int offset, int length) {
            try {
                client.GetAcceptCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateText(string text) {
            try {
                client.GetAcceptCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateSubject() {
            return client.GetAcceptCertificate().GetValidToText();
        }
        public string GetCertificateIssuer() {
            return client.GetAcceptCertificate().GetEnhancedKeyUsage();
        }
        public void SetCertificateIssuer(string value) {
            try {
                client.GetAcceptCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateSerial() {
            return client.GetAcceptCertificate().GetSshPublicKey();
        }
        public string GetCertificateThumbprint() {
            return client.GetAcceptCertificate().GetSerialNumber();
        }
        public string GetCertificateAlias() {
            return client.GetAcceptCertificate().GetTextData();
        }
        public bool IsCertificateValid() {
            return client.GetAcceptCertificate().HasPrivateKey();
        }
        public string GetCertificateCopy() {
            return client.GetAcceptCertificate().GetKeyContainer();
        }
        public string GetCertificateData() {
            return client.GetAcceptCertificate().GetCharData();
        }
        public string GetCertificateKey() {
            return client.GetAcceptCertificate().GetKeyAlgorithmName();
        }
        public void SetCertificateKey(string value) {
            try {
                client.GetAcceptCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateIndex() {
            return client.GetAcceptCertificate().GetVersion();
        }
        public string GetCertificateOwner() {
            return client.GetAcceptCertificate().GetFriendlyName();
        }
        public string GetCertificateName() {
            return client.GetAcceptCertificate().GetSubjectSummary();
        }
        public byte[] GetCertificateBlob() {
            return client.GetAcceptCertificate().GetStoreBytes();
        }
        public void SetCertificateBlob(byte[] data) {
            try {
                client.GetAcceptCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 84, 'Y') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateBlobRange(byte[] data, int offset, int length) {
            try {
                client.GetAcceptCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateFile(string text) {
            try {
                client.GetAcceptCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateFile() {
            return client.GetAcceptCertificate().GetDotNetLabelText();
        }
        public void SetCertificatePassword(string value) {
            try {
                client.GetAcceptCertificate().SetStorePath(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateType() {
            return client.GetAcceptCertificate().GetStoreType();
        }
        public string GetCertificateTypeName() {
            try {
                int value = GetCertificateType();
                switch (value) {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 1019, 923));
                }
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateTypeValue(int value) {
            try {
                client.GetAcceptCertificate().SetStoreType(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateTypeFromName(string name) {
            try {
                if (name == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string normalized = EnumParser.Normalize<string>(name, 560, 569) as string;
                switch (normalized) {
                case "USER": SetCertificateTypeValue(0); return;
                case "MACHINE": SetCertificateTypeValue(1); return;
                case "PFXFILE": SetCertificateTypeValue(2); return;
                case "PFXBLOB": SetCertificateTypeValue(3); return;
                case "JKSFILE": SetCertificateTypeValue(4); return;
                case "JKSBLOB": SetCertificateTypeValue(5); return;
                case "PEMKEY_FILE": SetCertificateTypeValue(6); return;
                case "PEMKEY_BLOB": SetCertificateTypeValue(7); return;
                case "PUBLIC_KEY_FILE": SetCertificateTypeValue(8); return;
                case "PUBLIC_KEY_BLOB": SetCertificateTypeValue(9); return;
                case "SSHPUBLIC_KEY_BLOB": SetCertificateTypeValue(10); return;
                case "P7BFILE": SetCertificateTypeValue(11); return;
                case "P7BBLOB": SetCertificateTypeValue(12); return;
                case "SSHPUBLIC_KEY_FILE": SetCertificateTypeValue(13); return;
                case "PPKFILE": SetCertificateTypeValue(14); return;
                case "PPKBLOB": SetCertificateTypeValue(15); return;
                case "XMLFILE": SetCertificateTypeValue(16); return;
                case "XMLBLOB": SetCertificateTypeValue(17); return;
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '̿', '̴'));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateStore() {
            return client.GetAcceptCertificate().GetSubjectName();
        }
        public void SetCertificateStore(string value) {
            try {
                client.GetAcceptCertificate().LoadBySubject(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateHash() {
            return client.GetAcceptCertificate().GetSubjectAltNameText();
        }
        public string GetCertificateSignature() {
            return client.GetAcceptCertificate().GetThumbprintText();
        }
        public string GetCertificateKeyName() {
            return client.GetAcceptCertificate().GetIssuerText();
        }
        public string GetCertificateSubjectName() {
            return client.GetAcceptCertificate().GetKeyUsageText();
        }
        public void SetCertificateSubjectName(string value) {
            try {
                client.GetAcceptCertificate().SetKeyUsageText(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateCount() {
            return client.GetAcceptCertificate().GetKeyUsageFlags();
        }
        public void SetCertificateCount(int value) {
            try {
                client.GetAcceptCertificate().SetKeyUsageFlags(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateUser() {
            return client.GetAcceptCertificate().GetPrivateKeyName();
        }
        public string GetCertificateInfo() {
            return client.GetServerCertificate().GetValidFromText();
        }
        public byte[] GetCertificateInfoBytes() {
            return client.GetServerCertificate().GetExportData();
        }
        public void SetCertificateInfoBytes(byte[] data) {
            try {
                client.GetServerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 265, 'Ą') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoRange(byte[] data, int offset, int length) {
            try {
                client.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoText(string text) {
            try {
                client.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoPath() {
            return client.GetServerCertificate().GetValidToText();
        }
        public string GetCertificateInfoAlias() {
            return client.GetServerCertificate().GetEnhancedKeyUsage();
        }
        public void SetCertificateInfoAlias(string value) {
            try {
                client.GetServerCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoSerial() {
            return client.GetServerCertificate().GetSshPublicKey();
        }
        public string GetCertificateInfoDigest() {
            return client.GetServerCertificate().GetSerialNumber();
        }
        public string GetCertificateInfoAuthority() {
            return client.GetServerCertificate().GetTextData();
        }
        public bool IsCertificateInfoValid() {
            return client.GetServerCertificate().HasPrivateKey();
        }
        public string GetCertificateInfoChain() {
            return client.GetServerCertificate().GetKeyContainer();
        }
        public string GetCertificateInfoName() {
            return client.GetServerCertificate().GetCharData();
        }
        public string GetCertificateInfoData() {
            return client.GetServerCertificate().GetKeyAlgorithmName();
        }
        public void SetCertificateInfoData(string value) {
            try {
                client.GetServerCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateInfoCount() {
            return client.GetServerCertificate().GetVersion();
        }
        public string GetCertificateInfoLabel() {
            return client.GetServerCertificate().GetFriendlyName();
        }
        public string GetCertificateInfoTag() {
            return client.GetServerCertificate().GetSubjectSummary();
        }
        public byte[] GetCertificateInfoBlob() {
            return client.GetServerCertificate().GetStoreBytes();
        }
        public void SetCertificateInfoBlob(byte[] data) {
            try {
                client.GetServerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 886, 'ͻ') : null);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoBlobRange(byte[] data, int offset, int length) {
            try {
                client.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoFile(string text) {
            try {
                client.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoFile() {
            return client.GetServerCertificate().GetDotNetLabelText();
        }
        public void SetCertificateInfoPassword(string value) {
            try {
                client.GetServerCertificate().SetStorePath(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateInfoType() {
            return client.GetServerCertificate().GetStoreType();
        }
        public string GetCertificateInfoTypeName() {
            try {
                int value = GetCertificateInfoType();
                switch (value) {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 35, 67));
                }
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoTypeValue(int value) {
            try {
                client.GetServerCertificate().SetStoreType(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetCertificateInfoTypeFromName(string name) {
            try {
                if (name == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string normalized = EnumParser.Normalize<string>(name, 80, 89) as string;
                switch (normalized) {
                case "USER": SetCertificateInfoTypeValue(0); return;
                case "MACHINE": SetCertificateInfoTypeValue(1); return;
                case "PFXFILE": SetCertificateInfoTypeValue(2); return;
                case "PFXBLOB": SetCertificateInfoTypeValue(3); return;
                case "JKSFILE": SetCertificateInfoTypeValue(4); return;
                case "JKSBLOB": SetCertificateInfoTypeValue(5); return;
                case "PEMKEY_FILE": SetCertificateInfoTypeValue(6); return;
                case "PEMKEY_BLOB": SetCertificateInfoTypeValue(7); return;
                case "PUBLIC_KEY_FILE": SetCertificateInfoTypeValue(8); return;
                case "PUBLIC_KEY_BLOB": SetCertificateInfoTypeValue(9); return;
                case "SSHPUBLIC_KEY_BLOB": SetCertificateInfoTypeValue(10); return;
                case "P7BFILE": SetCertificateInfoTypeValue(11); return;
                case "P7BBLOB": SetCertificateInfoTypeValue(12); return;
                case "SSHPUBLIC_KEY_FILE": SetCertificateInfoTypeValue(13); return;
                case "PPKFILE": SetCertificateInfoTypeValue(14); return;
                case "PPKBLOB": SetCertificateInfoTypeValue(15); return;
                case "XMLFILE": SetCertificateInfoTypeValue(16); return;
                case "XMLBLOB": SetCertificateInfoTypeValue(17); return;
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", 'ŧ', 'Ŭ'));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoStore() {
            return client.GetServerCertificate().GetSubjectName();
        }
        public void SetCertificateInfoStore(string value) {
            try {
                client.GetServerCertificate().LoadBySubject(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoHash() {
            return client.GetServerCertificate().GetSubjectAltNameText();
        }
        public string GetCertificateInfoSignature() {
            return client.GetServerCertificate().GetThumbprintText();
        }
        public string GetCertificateInfoKeyName() {
            return client.GetServerCertificate().GetIssuerText();
        }
        public string GetCertificateInfoSubjectName() {
            return client.GetServerCertificate().GetKeyUsageText();
        }
        public void SetCertificateInfoSubjectName(string value) {
            try {
                client.GetServerCertificate().SetKeyUsageText(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetCertificateInfoTotal() {
            return client.GetServerCertificate().GetKeyUsageFlags();
        }
        public void SetCertificateInfoTotal(int value) {
            try {
                client.GetServerCertificate().SetKeyUsageFlags(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string GetCertificateInfoUser() {
            return client.GetServerCertificate().GetPrivateKeyName();
        }
        public int GetSslMode() {
            return client.GetSslMode();
        }
        public string GetSslModeName() {
            try {
                int value = GetSslMode();
                switch (value) {
                case 0:
                    return "AUTOMATIC";
                case 1:
                    return "IMPLICIT";
                case 2:
                    return "EXPLICIT";
                case 3:
                    return "NONE";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 124, 28));
                }
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslModeValue(int value) {
            try {
                ((ProxyClient)client).GetRecipient(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslModeFromName(string name) {
            try {
                if (name == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string normalized = EnumParser.Normalize<string>(name, 940, 933) as string;
                if (normalized != null) {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "AUTOMATIC", 'ʴ', 'ʉ')) {
                        SetSslModeValue(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "IMPLICIT", 'ʤ', 'ʙ')) {
                        SetSslModeValue(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "EXPLICIT", 'õ', 'È')) {
                        SetSslModeValue(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(normalized, "NONE", 'ƨ', 'ƕ')) {
                        SetSslModeValue(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", name, "' is invalid."));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public int GetSslTimeout() {
            return client.GetTimeoutSeconds();
        }
        public void SetSslTimeout(int value) {
            try {
                client.SetTimeout(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public bool IsSslCompressed() {
            return client.IsSslCompressed();
        }
        public void SetSslCompressed(bool value) {
            try {
                client.SetSslCompressed(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslBytes(byte[] data) {
            try {
                client.SetSslBytes(data);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslBytesRange(byte[] data, int offset, int length) {
            try {
                client.SetSslBytes(EncodingHelper.SliceBytes(data, offset, length));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslText(string text) {
            try {
                client.SetSslBytes(EncodingHelper.EncodeDefault(text));
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslFlags(int value) {
            try {
                client.SetSslFlags(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslLevel(int value) {
            try {
                client.SetSslLevel(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public string ResolveSslString(string name) {
            try {
                return ((SessionBase)client).GetConfigValue(name);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslHost(string value) {
            try {
                client.SetSslHost(value);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void ConnectSsl() {
            try {
                client.ConnectSsl();
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void DisconnectSsl() {
            try {
                client.WaitShort();
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public void SetSslPayload(byte[] data) {
            try {
                client.SetSslPayload(data);
            } catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }
        public virtual void RaiseCode(int code) {
            if (state.Session != null) {
                state.Session.OnCodeReceived(code);
            }
        }
        public virtual void RaiseCodeText(int code, string text) {
            if (state.Session != null) {
                state.Session.OnErrorReported(code, text);
            }
        }
        public virtual void RaiseNamedValue(string name, int code, string text) {
            if (state.Session != null) {
                state.Session.OnMessageLogged(name, code, text);
            }
        }
        public virtual void RaiseData(byte[] data) {
            if (state.Session != null) {
                state.Session.OnDataReceived(data);
            }
        }
        public virtual void RaiseIdText(int code, string text) {
            if (state.Session != null) {
                state.Session.OnWarningRaised(code, text);
            }
        }
        public virtual void RaiseStatus(int value) {
            if (state.Session != null) {
                state.Session.OnProgressChanged(value);
            }
        }
        public virtual void RaiseCount(int value) {
            if (state.Session != null) {
                state.Session.OnStateChanged(value);
            }
        }
        public virtual void RaiseStatusText(int code, string text) {
            if (state.Session != null) {
                state.Session.OnInfoRaised(code, text);
            }
        }
        public virtual void RaiseComplete() {
            if (state.Session != null) {
                state.Session.OnReset();
            }
        }
        public virtual void OnRecordReceived(byte[] data, string first, string second, string third, bool[] flags) {
            if (state.Session != null) {
                state.Session.OnRecordsFetched(data, first, second, third, flags);
            }
        }
        public virtual void OnNameReceived(string name) {
            if (state.Session != null) {
                state.Session.OnNameChanged(name);
            }
        }
        public virtual void RaiseChunk(byte[] data) {
            if (state.Session != null) {
                state.Session.OnBufferFlushed(data);
            }
        }
        public virtual void RaiseSize(int value) {
            if (state.Session != null) {
                state.Session.OnCountChanged(value);
            }
        }
        public virtual void RaiseTimeout(int value) {
            if (state.Session != null) {
                state.Session.OnTimeoutElapsed(value);
            }
        }
        internal sealed class ConnectionState2 {
            internal bool IsActive;
            internal bool IsSigned;
            internal bool IsEncrypted;
            internal string Subject;
            internal string MessageId;
            internal string ContentType;
            internal ElementList Headers;
            internal bool IsCompressed;
            internal CertificateRecord LocalCertificate;
            internal CertificateRecord PartnerCertificate;
            internal CertificateRecord SignerCertificate;
            internal CertificateRecord RecipientCertificate;
            internal bool RequestReceipt;
            internal bool IsAsync;
            internal CertificateExchangeMessage ExchangeMessage;
            internal string FileName;
            internal string SenderId;
            internal string ReceiverId;
            internal string Url;
            internal ISoapClientEngine Connection;
            internal ServiceChannel Channel;
            internal bool IsProcessed;
            internal ConnectionBase BaseConnection;
            internal string ErrorText;
            internal bool IsComplete;
            internal ConnectionState2() {
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnRecordReceived(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnNameReceived(message);
        }
    }
}
