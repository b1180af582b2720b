using System;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    internal abstract class SshTransport : FirewallSocketClient
    {
        private static byte[] zlibHeader = new byte[] { 120, 156 };

        private static ParseDate versionPattern = new ParseDate("SSH-(1.99|2.0)-(.*)", 4);

        protected internal bool FailOnBadVersion;

        protected internal string RemoteVersion;

        protected internal string KeyExchangeAlgorithm;

        protected internal string HostKeyAlgorithm;

        protected internal Hashtable Channels;

        protected internal int LastChannelId;

        private int maxPacketSize;

        protected internal int KexState;

        protected internal bool SendLocalKeysAfterRemoteKeys;

        protected internal bool KexGuessWrong;

        private bool logDebug;

        private bool puttyCompatible;

        private bool openSshCompatible;

        private string[] keyExchangeList;

        private string[] macList;

        private string[] compressionList;

        protected internal BigNumber DhPrime;

        protected internal BigNumber DhGenerator;

        protected internal BigNumber ClientPublicValue;

        protected internal BigNumber SharedSecret;

        protected internal BigNumber ServerPublicValue;

        protected internal BigNumber ExchangeValue;

        protected internal BigNumber PrimeSpare;

        protected internal int GroupIndex;

        protected internal int MinWindowSize;

        protected internal int MaxBufferSize;

        protected internal bool UseCompression;

        protected internal HashAlgorithm ExchangeHashAlgorithm;

        protected internal byte[] ExchangeHash;

        protected internal byte[] SessionId2;

        protected internal string LocalVersion;

        protected internal string PeerVersion;

        protected internal byte[] ClientKexInitPayload;

        protected internal byte[] ServerKexInitPayload;

        protected internal byte[] ServerHostKeyBlob;

        protected internal bool ReceiveGuard;

        protected internal string ClientCipher;

        protected internal byte[] EncryptionKeyClientToServer;

        protected internal byte[] IvClientToServer;

        protected internal string ClientMac;

        protected internal byte[] MacKeyClientToServer;

        protected internal byte[] InboundIv;

        protected internal byte[] OutboundIv;

        public string ClientCompression;

        protected internal string ServerCipher;

        protected internal byte[] EncryptionKeyServerToClient;

        protected internal byte[] IvServerToClient;

        protected internal string ServerMac;

        protected internal byte[] MacKeyServerToClient;

        public string ServerCompression;

        private ICryptoTransform outboundTransform;

        private int outBlockSize;

        private ICryptoTransform inboundTransform;

        private int inPacketLength;

        private int inDecrypted;

        private int inMacLength;

        private byte[] inMac;

        private int outSequence;

        private int inSequence;

        private byte[] compressBuffer;

        private Inflater inflater;

        private bool inflaterHeaderRead;

        private bool expectRawSignature;

        private bool useBugCompatibleHmac;

        protected internal bool Rekeying;

        private SftpConnection.ConnectionOptions options;

        internal Certificate HostKey2;

        internal string Identity;

        internal bool AwaitingKexReply;

        internal string ClientIdentity;

        public abstract void SetSharedSecret(BigNumber value);

        public abstract void SetExchangeValue(BigNumber value);

        public abstract void SetLocalVersion(string version);

        public abstract void NotifyRemoteVersion(string version);

        public abstract void SetSessionId(byte[] data);

        public abstract void SetServerKeyBlob(byte[] data);

        public abstract void ResetHashState();

        protected internal abstract void SendKeyExchangeComplete();

        protected internal abstract void ActivateNewKeys();

        protected internal abstract string NegotiateAlgorithm(string[] local, string[] remote);

        protected internal abstract void OnChannelClosed(SftpChannel channel);

        protected internal abstract void OnChannelRequest(SftpChannel channel, PacketBuffer packet);

        protected internal abstract void RaiseChannelOpening(string channelId, string channelType, byte[] extraData, bool[] accepted);

        protected internal abstract void OnChannelOpened(SftpChannel channel);

        protected internal abstract void HandleChannelRequest(SftpChannel channel, string requestName, PacketBuffer packet, bool[] handled);

        protected internal abstract void HandleChannelExit(SftpChannel channel, string requestName, PacketBuffer packet);

        protected internal abstract void LogMessage(string message);

        /// <summary>
        /// Tests to see if the given version string is valid.
        /// </summary>
        public static bool IsValidVersionString(string version)
        {
            return versionPattern.IsMatch(version);
        }

        public SshTransport(object owner, Socket socket, object context) : base(owner, socket, context)
        {
            options = new SftpConnection.ConnectionOptions();
            options.settings = new ObjectList();
            FailOnBadVersion = true;
            RemoteVersion = null;
            KeyExchangeAlgorithm = "";
            HostKeyAlgorithm = "";
            Channels = new Hashtable();
            LastChannelId = 0;
            MaxWindowSize = 1048576;
            maxPacketSize = 32768;
            KexState = 0;
            SendLocalKeysAfterRemoteKeys = false;
            KexGuessWrong = false;
            options.timeout = 1073741824L;
            options.maxSize = 0L;
            options.useCompression = false;
            LogPacketBytes = true;
            logDebug = false;
            puttyCompatible = true;
            openSshCompatible = true;
            keyExchangeList = SshAlgorithms.KeyExchangeAlgorithms;
            options.hostKeys = SshAlgorithms.HostKeyAlgorithms;
            options.userKeys = SshAlgorithms.CipherAlgorithms;
            macList = SshAlgorithms.MacAlgorithms;
            compressionList = SshAlgorithms.CompressionAlgorithms;
            options.proxy = null;
            DhPrime = null;
            DhGenerator = null;
            ClientPublicValue = null;
            SharedSecret = null;
            ServerPublicValue = null;
            ExchangeValue = null;
            PrimeSpare = null;
            GroupIndex = 0;
            MinWindowSize = 1024;
            MaxBufferSize = 8192;
            UseCompression = false;
            ExchangeHashAlgorithm = null;
            ExchangeHash = null;
            SessionId2 = null;
            LocalVersion = "";
            PeerVersion = "";
            ClientKexInitPayload = null;
            ServerKexInitPayload = null;
            ServerHostKeyBlob = null;
            options.isSecure = false;
            options.keepAlive = false;
            ReceiveGuard = false;
            ClientCipher = null;
            EncryptionKeyClientToServer = null;
            IvClientToServer = null;
            ClientMac = null;
            MacKeyClientToServer = null;
            InboundIv = null;
            OutboundIv = null;
            ClientCompression = null;
            ServerCipher = null;
            EncryptionKeyServerToClient = null;
            IvServerToClient = null;
            ServerMac = null;
            MacKeyServerToClient = null;
            ServerCompression = null;
            outboundTransform = null;
            outBlockSize = 0;
            inboundTransform = null;
            InBlockSize = 0;
            options.keyData = new byte[65536];
            IsRunning = 0;
            inPacketLength = 0;
            options.retryCount = 0;
            inDecrypted = 0;
            options.hashAlgorithm = null;
            InboundMac = null;
            OutMacLength = 0;
            inMacLength = 0;
            inMac = SftpConnectionBase.EmptyBytes;
            InMacIndex = 0;
            outSequence = 0;
            inSequence = 0;
            Listener = null;
            compressBuffer = SftpConnectionBase.EmptyBytes;
            options.verbose = false;
            inflater = null;
            options.salt = SftpConnectionBase.EmptyBytes;
            inflaterHeaderRead = false;
            expectRawSignature = false;
            useBugCompatibleHmac = false;
            Rekeying = false;
            options.strictHostCheck = true;
            IgnoreInvalidPackets = false;
            Transport.SetReady(true);
            SetSynchronizeEvents(false);
            SetMaxLineLength(65536);
            SetBinaryMode(false);
            SetTcpNoDelay(true);
            SetTimeout(60);
            InitializeSession();
        }

        public string Reset()
        {
            return GetRemoteHost();
        }

        /// <summary>
        /// Gets a string that names the supported compression algorithms.
        /// </summary>
        public string GetCompressionAlgorithms()
        {
            return PemCodec.JoinStrings(",", compressionList);
        }

        /// <summary>
        /// Gets a string that names the supported encryption algorithms.
        /// </summary>
        public string GetSynchronizeEvents()
        {
            return PemCodec.JoinStrings(",", options.userKeys);
        }

        /// <summary>
        /// Gets a string that names the supported key exchange algorithms.
        /// </summary>
        public string GetKeyExchangeAlgorithms()
        {
            return PemCodec.JoinStrings(",", keyExchangeList);
        }

        /// <summary>
        /// Gets a string that names the supported Mac algorithms.
        /// </summary>
        public string GetRecordFile()
        {
            return PemCodec.JoinStrings(",", macList);
        }

        /// <summary>
        /// Gets a string that names the supported server key algorithms.
        /// </summary>
        public string GetHostKeyAlgorithms()
        {
            return PemCodec.JoinStrings(",", options.hostKeys);
        }

        public string GetRemoteVersion()
        {
            return RemoteVersion;
        }

        public Hashtable GetChannels()
        {
            return Channels;
        }

        public bool GetLogPackets()
        {
            return options.useCompression;
        }

        public void SetIdentity(string value)
        {
            SetRemoteHost(value);
        }

        public void SetBufferSize(int value)
        {
            SetRemotePort(value);
        }

        public void SetCompressionAlgorithms(string value)
        {
            SetCompressionList(PemCodec.SplitTextTrimmed(value, ",", true));
        }

        public void SetEncryptionAlgorithms(string value)
        {
            SetEncryptionList(PemCodec.SplitTextTrimmed(value, ",", true));
        }

        public void SetKeyExchangeAlgorithms(string value)
        {
            SetKeyExchangeList(PemCodec.SplitTextTrimmed(value, ",", true));
        }

        public void SetMacAlgorithms(string value)
        {
            SetMacList(PemCodec.SplitTextTrimmed(value, ",", true));
        }

        public void SetHostKeyAlgorithms(string value)
        {
            SetHostKeyList(PemCodec.SplitTextTrimmed(value, ",", true));
        }

        public void SetCompressionList(string[] values)
        {
            compressionList = SshAlgorithms.FilterCompression(values);
        }

        public void SetEncryptionList(string[] values)
        {
            options.userKeys = SshAlgorithms.FilterCiphers(values);
        }

        public void SetKeyExchangeList(string[] values)
        {
            keyExchangeList = SshAlgorithms.FilterKeyExchange(values);
        }

        public void SetMacList(string[] values)
        {
            macList = SshAlgorithms.FilterMacs(values);
        }

        public void SetHostKeyList(string[] values)
        {
            options.hostKeys = SshAlgorithms.FilterHostKeys(values);
        }

        /// <summary>
        /// Sets the RSA/DSA SSH Certificate.
        /// </summary>
        public void SetPrivateKey(Certificate certificate)
        {
            if (!(certificate == null || certificate.HasPrivateKey()))
            {
                throw new SftpException2(223, "SSHCert must have a private key.");
            }
            options.proxy = certificate;
        }

        public void SetRemoteVersion(string value)
        {
            if (!IsValidVersionString(value))
            {
                throw new SftpException2(1002, "Unrecognized remote SSH version string format: " + value);
            }
            RemoteVersion = value;
        }

        protected internal override string ApplyConfig(ConfigEntry entry)
        {
            if (entry.IsNamed("X"))
            {
                if (entry.IsQuery())
                {
                    return GetClientPublicValueHex();
                }
                SetServerPublicValue(entry.GetValue());
            }
            else if (entry.IsNamed("SendLocalKeysAfterRemoteKeys"))
            {
                if (entry.IsQuery())
                {
                    return "" + GetSendLocalKeysAfterRemote();
                }
                SetSendLocalKeysAfterRemote(entry.GetBool());
            }
            else if (entry.IsNamed("FailOnBadSSHVersion"))
            {
                if (entry.IsQuery())
                {
                    return "" + FailOnBadVersion;
                }
                FailOnBadVersion = entry.GetBool();
            }
            else if (entry.IsNamed("SSHVersion"))
            {
                if (entry.IsQuery())
                {
                    return GetRemoteVersion();
                }
                SetRemoteVersion(entry.GetValue());
            }
            else if (entry.IsNamed("KeyRenegotiationThreshold"))
            {
                if (entry.IsQuery())
                {
                    return "" + GetRekeyThreshold();
                }
                SetRekeyThreshold(entry.GetLong());
            }
            else if (entry.IsNamed("MaxWindowSize"))
            {
                if (entry.IsQuery())
                {
                    return "" + MaxWindowSize;
                }
                MaxWindowSize = entry.GetInt();
            }
            else if (entry.IsNamed("MaxPacketSize"))
            {
                if (entry.IsQuery())
                {
                    return "" + maxPacketSize;
                }
                maxPacketSize = entry.GetInt();
            }
            else if (entry.IsNamed("SSHKeyRenegotiate") && entry.IsQuery())
            {
                PerformKeyExchange();
            }
            else if (entry.IsNamed("SSHEncryptionAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetSynchronizeEvents();
                }
                SetEncryptionAlgorithms(entry.GetValue());
            }
            else if (entry.IsNamed("SSHMacAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetRecordFile();
                }
                SetMacAlgorithms(entry.GetValue());
            }
            else if (entry.IsNamed("SSHCompressionAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetCompressionAlgorithms();
                }
                SetCompressionAlgorithms(entry.GetValue());
            }
            else if (entry.IsNamed("SSHKeyExchangeAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetKeyExchangeAlgorithms();
                }
                SetKeyExchangeAlgorithms(entry.GetValue());
            }
            else if (entry.IsNamed("SSHPublicKeyAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetHostKeyAlgorithms();
                }
                SetHostKeyAlgorithms(entry.GetValue());
            }
            else if (entry.IsNamed("PuttyCompatible"))
            {
                if (entry.IsQuery())
                {
                    return "" + puttyCompatible;
                }
                puttyCompatible = entry.GetBool();
            }
            else if (entry.IsNamed("OpenSSHCompatible"))
            {
                if (entry.IsQuery())
                {
                    return "" + openSshCompatible;
                }
                openSshCompatible = entry.GetBool();
            }
            else if (entry.IsNamed("LogSSHPackets"))
            {
                if (entry.IsQuery())
                {
                    return "" + options.useCompression;
                }
                options.useCompression = entry.GetBool();
            }
            else if (entry.IsNamed("LogSSHPacketsBytes"))
            {
                if (entry.IsQuery())
                {
                    return "" + LogPacketBytes;
                }
                LogPacketBytes = entry.GetBool();
            }
            else if (entry.IsNamed("LogDebug"))
            {
                if (entry.IsQuery())
                {
                    return "" + logDebug;
                }
                logDebug = entry.GetBool();
            }
            else if (entry.IsNamed("ExpectRawSignature"))
            {
                if (entry.IsQuery())
                {
                    return "" + expectRawSignature;
                }
                expectRawSignature = entry.GetBool();
            }
            else if (entry.IsNamed("UseBugCompatibleHMAC"))
            {
                if (entry.IsQuery())
                {
                    return "" + useBugCompatibleHmac;
                }
                useBugCompatibleHmac = entry.GetBool();
            }
            else if (entry.IsNamed("SSHHostIP") && entry.IsQuery())
            {
                return GetCurrentStatus();
            }
            else if (entry.IsNamed("SendEOFBeforeCloseChannel"))
            {
                if (entry.IsQuery())
                {
                    return "" + options.strictHostCheck;
                }
                options.strictHostCheck = entry.GetBool();
            }
            else if (entry.IsNamed("IgnoreInvalidPackets"))
            {
                if (entry.IsQuery())
                {
                    return string.Concat("", IgnoreInvalidPackets);
                }
                IgnoreInvalidPackets = entry.GetBool();
            }
            else
            {
                return base.ApplyConfig(entry);
            }
            return "";
        }

        /// <summary>
        ///  Converts bytes to a string.
        /// </summary>
        public string BytesToString(byte[] data)
        {
            return ChannelRequest.DecodeString(data);
        }

        /// <summary>
        ///  Converts a string to bytes.
        /// </summary>
        public byte[] StringToBytes(string text)
        {
            return ChannelRequest.EncodeString(text);
        }

        /// <summary>
        ///  Creates a new SSH packet of the given message type.
        /// </summary>
        public static PacketBuffer CreateMessage(byte messageType)
        {
            PacketBuffer packet = new PacketBuffer();
            packet.WriteUInt32(0);
            packet.AppendByteInt(0);
            packet.AppendByte(messageType);
            return packet;
        }

        protected internal virtual void InitializeSession()
        {
        }

        protected internal void SendPacket(PacketBuffer packet)
        {
            WritePacket(packet, false);
        }

        protected internal virtual bool IsKexComplete()
        {
            return KexState == 4;
        }

        protected internal void WritePacket(PacketBuffer packet, bool keyExchange)
        {
            lock (SyncRoot)
            {
                while (options.isSecure)
                {
                    UpdateRemainingTimeout();
                }
                if (!keyExchange)
                {
                    while (!IsKexComplete())
                    {
                        UpdateRemainingTimeout();
                    }
                }
                options.isSecure = true;
            }
            LogPacket(packet, true);
            byte[] buffer = null;
            int length = packet.GetLength();
            int total = 0;
            int padding = 0;
            try
            {
                if (Listener != null)
                {
                    int compressed = 0;
                    if (!options.verbose)
                    {
                        NetworkHelpers.CopyArray(zlibHeader, 0, compressBuffer, 0, zlibHeader.Length);
                        compressed += zlibHeader.Length;
                        options.verbose = true;
                    }
                    Listener.SetInput(packet.GetRawBuffer(), 5, length - 5);
                    do
                    {
                        Listener.SetFinishState();
                        compressed += Listener.ProcessBlock(compressBuffer, compressed, compressBuffer.Length - compressed);
                    } while (!Listener.IsIdle());
                    compressed += Listener.ReadFinalBlock(compressBuffer, compressed, compressBuffer.Length - compressed);
                    length = 5 + compressed;
                }
                total = PemCodec.RoundUpToMultiple(Math.Max(length + 4, 16), outBlockSize);
                padding = total - length;
                buffer = new byte[total + OutMacLength];
                PemCodec.WriteBigEndian((long)(total - 4), buffer, 0, 4);
                buffer[4] = (byte)padding;
                if (Listener != null)
                {
                    NetworkHelpers.CopyArray(compressBuffer, 0, buffer, 5, length - 5);
                }
                else
                {
                    packet.CopyTo(5, length - 5, buffer, 5);
                }
                CryptoHelper.FillRandom(buffer, total - padding, padding);
                if (options.hashAlgorithm != null)
                {
                    options.hashAlgorithm.Initialize();
                    byte[] sequence = PemCodec.Int32ToBytes(outSequence);
                    options.hashAlgorithm.TransformBlock(sequence, 0, sequence.Length, sequence, 0);
                    options.hashAlgorithm.TransformBlock(buffer, 0, total, buffer, 0);
                    options.hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                    NetworkHelpers.CopyArray(CryptoHelper.GetHash(options.hashAlgorithm), 0, buffer, total, OutMacLength);
                }
                if (outboundTransform != null)
                {
                    DecryptBlock(outboundTransform, OutboundIv, buffer, 0, total, buffer, 0);
                }
            }
            catch (Exception ex)
            {
                string message = "Error encrypting packet: " + SftpException2.GetErrorText(ex);
                try
                {
                    Connect(false, false);
                }
                finally
                {
                    lock (SyncRoot)
                    {
                        options.isSecure = false;
                        MimeTypeTable.PulseAll(SyncRoot);
                    }
                }
                throw new SftpException2(ex, 1014, message);
            }
            lock (SyncRoot)
            {
                try
                {
                    SendBytes(buffer, 0, total + OutMacLength, 1);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Connect(false, false);
                    }
                    finally
                    {
                        options.isSecure = false;
                    }
                    string message = "Error sending packet: " + SftpException2.GetErrorText(ex);
                    throw new SftpException2(ex, 1000, message);
                }
                outSequence++;
                options.isSecure = false;
                if (KexState == 4)
                {
                    options.maxSize += total;
                }
                MimeTypeTable.PulseAll(SyncRoot);
            }
        }

        internal override void SignalInterrupt()
        {
            if (!IsConnected())
            {
                return;
            }
            lock (SyncRoot)
            {
                if (!ReceiveGuard)
                {
                    ReceiveGuard = true;
                    while (options.isSecure || options.keepAlive)
                    {
                        UpdateRemainingTimeout();
                    }
                }
                base.SignalInterrupt();
                ReceiveGuard = false;
                MimeTypeTable.PulseAll(SyncRoot);
            }
        }

        protected internal PacketBuffer ReceivePacket()
        {
            lock (SyncRoot)
            {
                while (options.settings.GetCount() == 0)
                {
                    UpdateRemainingTimeout();
                    if (!IsConnected())
                    {
                        throw new SftpException2(1001, "Encountered error while waiting for packet: remote end disconnected.");
                    }
                }
                try
                {
                    return (PacketBuffer)options.settings.GetItemAt(0);
                }
                finally
                {
                    options.settings.RemoveItemAt(0);
                }
            }
        }

        protected internal bool VerifySignature(Certificate certificate, string algorithm, byte[] signatureBlob, byte[] data)
        {
            PacketBuffer reader = new PacketBuffer(signatureBlob);
            byte[] signature = null;
            if (expectRawSignature)
            {
                signature = signatureBlob;
            }
            else
            {
                string found = reader.ReadBigNumber();
                if (!(algorithm.Length <= 0 || string.Equals(algorithm, found)))
                {
                    throw new SftpException2(1010, string.Concat(new string[]
                    {
                        "Cannot verify signature: found public key algorithm \"",
                        found,
                        "\" while parsing signature blob; expected \"",
                        algorithm,
                        "\"."
                    }));
                }
                signature = reader.ReadLengthPrefixedBytes();
            }
            object parameters = GetKeyParameters(certificate, true);
            return CryptoHelper.VerifySignature(parameters, signature, data, "SHA1");
        }

        private static byte[] ToUnsignedBytes(BigNumber value)
        {
            if (value == null)
            {
                return null;
            }
            byte[] bytes = value.ToByteArray();
            if (bytes[0] == 0)
            {
                bytes = PemCodec.Slice(bytes, 1, bytes.Length - 1);
            }
            return bytes;
        }

        protected internal static object GetKeyParameters(Certificate certificate, bool publicOnly)
        {
            if (certificate.GetKeyAlgorithmCode() == 1)
            {
                IChannelBase privateKey = null;
                if (!publicOnly)
                {
                    privateKey = (IChannelBase)certificate.GetPrivateKeyInfo();
                }
                IChannelSource publicKey = (IChannelSource)certificate.GetPublicKeyInfo();
                if (privateKey == null && publicKey == null)
                {
                    return null;
                }
                RSAParameters rsa = default(RSAParameters);
                if (publicKey != null)
                {
                    rsa.Modulus = ToUnsignedBytes(publicKey.GetModulus());
                    rsa.Exponent = ToUnsignedBytes(publicKey.GetSecond());
                }
                if (privateKey != null)
                {
                    rsa.Modulus = ToUnsignedBytes(privateKey.GetModulus());
                    rsa.D = ToUnsignedBytes(privateKey.GetSecond());
                    IChannelExtended fullKey = privateKey as IChannelExtended;
                    if (fullKey != null)
                    {
                        rsa.Exponent = ToUnsignedBytes(fullKey.GetDp());
                        rsa.P = ToUnsignedBytes(fullKey.GetDq());
                        rsa.Q = ToUnsignedBytes(fullKey.GetQInverse());
                        rsa.DP = ToUnsignedBytes(fullKey.GetD());
                        rsa.DQ = ToUnsignedBytes(fullKey.GetP());
                        rsa.InverseQ = ToUnsignedBytes(fullKey.GetQ());
                    }
                }
                return rsa;
            }
            else
            {
                IChannelFactory privateKey = null;
                if (!publicOnly)
                {
                    privateKey = (IChannelFactory)certificate.GetPrivateKeyInfo();
                }
                IChannelReader publicKey = (IChannelReader)certificate.GetPublicKeyInfo();
                if (privateKey == null && publicKey == null)
                {
                    return null;
                }
                DSAParameters dsa = default(DSAParameters);
                IStateActions parameters = null;
                if (publicKey != null)
                {
                    dsa.Y = ToUnsignedBytes(publicKey.PublicValue());
                    parameters = (IStateActions)publicKey.Parameters();
                }
                if (privateKey != null)
                {
                    dsa.X = ToUnsignedBytes(privateKey.PrivateValue());
                    if (publicKey == null)
                    {
                        parameters = (IStateActions)privateKey.Parameters();
                    }
                }
                if (parameters != null)
                {
                    dsa.P = ToUnsignedBytes(parameters.Prime());
                    dsa.G = ToUnsignedBytes(parameters.Generator());
                    dsa.Q = ToUnsignedBytes(parameters.SubPrime());
                }
                return dsa;
            }
        }

        protected internal void SignData(PacketBuffer packet, byte[] data)
        {
            try
            {
                byte[] signature = null;
                object parameters = null;
                try
                {
                    parameters = GetKeyParameters(options.proxy, false);
                    signature = CryptoHelper.SignHash(parameters, data, "SHA1");
                }
                catch (StringJoiner ex)
                {
                    StringJoiner error = ex;
                    if (SftpConnectionBase.UsePlatformSecurity)
                    {
                        try
                        {
                            parameters = GetKeyParameters(options.proxy, true);
                            if (options.proxy.GetNativeHandle() != IntPtr.Zero)
                            {
                                signature = nsoftware.Sys.Internal.Public.SystemCrypto.SignHash(data, options.proxy.GetNativeHandle(), 32772);
                            }
                        }
                        catch
                        {
                            throw error;
                        }
                    }
                    else
                    {
                        throw error;
                    }
                }
                string keyType = "";
                if (parameters is RSAParameters)
                {
                    keyType = "ssh-rsa";
                }
                else
                {
                    keyType = "ssh-dss";
                }
                packet.WriteUInt32(keyType.Length + signature.Length + 8);
                packet.WriteString(keyType);
                packet.WriteBuffer(signature);
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1013, "Cannot sign data: " + SftpException2.GetErrorText(ex));
            }
        }

        protected internal virtual void SendChannelData(SftpChannel channel, byte[] data, int offset, int count)
        {
            int sent = 0;
            int chunk = 0;
            while (sent < count)
            {
                while (channel.GetBytesRemaining() == 0L)
                {
                    UpdateRemainingTimeout();
                    if (!(IsConnected() && !channel.IsEnded()))
                    {
                        throw new SftpException2(1001, "Cannot send channel data: remote end disconnected before adjusting window.");
                    }
                }
                lock (SyncRoot)
                {
                    chunk = Math.Min(count - sent, channel.GetChannelFlags() - 48);
                    chunk = (int)Math.Min((long)chunk, channel.GetBytesRemaining());
                    PacketBuffer message = CreateMessage(94);
                    message.WriteUInt32(channel.GetStatusCode());
                    message.WriteStringBytes(data, offset + sent, chunk);
                    SendPacket(message);
                    channel.ConsumeBytes(chunk);
                    sent += chunk;
                }
            }
        }

        protected internal PacketBuffer WaitForReply(byte[] messageTypes)
        {
            options.keepAlive = true;
            PacketBuffer packet = null;
            lock (SyncRoot)
            {
                try
                {
                    while (options.keepAlive)
                    {
                        packet = ReceivePacket();
                        if (packet != null)
                        {
                            for (int i = 0; i < messageTypes.Length && options.keepAlive; i++)
                            {
                                options.keepAlive = ReadMessageType(packet) != messageTypes[i];
                            }
                            if (messageTypes.Length == 0)
                            {
                                options.keepAlive = false;
                            }
                            if (options.keepAlive)
                            {
                                ProcessMessage(packet);
                            }
                        }
                    }
                }
                finally
                {
                    options.keepAlive = false;
                    MimeTypeTable.PulseAll(SyncRoot);
                }
            }
            return packet;
        }

        protected internal PacketBuffer SendRequest(PacketBuffer packet, byte replyType)
        {
            return SendAndWait(packet, new byte[] { replyType });
        }

        protected internal PacketBuffer SendAndWait(PacketBuffer packet, byte[] replyTypes)
        {
            PacketBuffer reply;
            lock (SyncRoot)
            {
                SendPacket(packet);
                reply = WaitForReply(replyTypes);
            }
            return reply;
        }

        protected internal virtual void ResetConnectionState()
        {
            keyExchangeList = SshAlgorithms.FilterKeyExchange(keyExchangeList);
            options.hostKeys = SshAlgorithms.FilterHostKeys(options.hostKeys);
            options.userKeys = SshAlgorithms.FilterCiphers(options.userKeys);
            macList = SshAlgorithms.FilterMacs(macList);
            compressionList = SshAlgorithms.FilterCompression(compressionList);
            outSequence = 0;
            inSequence = 0;
            outboundTransform = null;
            inboundTransform = null;
            options.hashAlgorithm = null;
            InboundMac = null;
            OutMacLength = 0;
            inMacLength = 0;
            InMacIndex = 0;
            compressBuffer = SftpConnectionBase.EmptyBytes;
            options.salt = SftpConnectionBase.EmptyBytes;
            inMac = SftpConnectionBase.EmptyBytes;
            Listener = null;
            inflater = null;
            options.verbose = false;
            inflaterHeaderRead = false;
            IsRunning = 0;
            inPacketLength = 0;
            options.retryCount = 0;
            inDecrypted = 0;
            outBlockSize = 8;
            InBlockSize = 8;
            DhPrime = null;
            DhGenerator = null;
            ClientPublicValue = null;
            ServerPublicValue = null;
            ExchangeValue = null;
            SharedSecret = null;
            ExchangeHashAlgorithm = null;
            ExchangeHash = null;
            SessionId2 = null;
            LocalVersion = "";
            PeerVersion = "";
            ClientKexInitPayload = null;
            ServerKexInitPayload = null;
            ServerHostKeyBlob = null;
            LastChannelId = 0;
            Channels.Clear();
            options.settings.Clear();
            ResetStage();
            NegotiateVersion();
            PerformKeyExchange();
        }

        protected internal void NegotiateVersion()
        {
            SetLocalVersion(RemoteVersion);
            LogMessage("Sending local version: \"" + RemoteVersion + "\".");
            SendLine(RemoteVersion);
            SetProxyPreamble(SftpConnectionBase.CrLfBytes);
            SetLineMode(true);
            string line = null;
            string received = "";
            while (true)
            {
                line = ReadLine(1024);
                received = received + line;
                if (!line.StartsWith("SSH-") && received.Length < 65536)
                {
                    received = received + "\r\n";
                }
                else
                {
                    if (IsValidVersionString(line))
                    {
                        break;
                    }
                    SftpException2 error = new SftpException2(1002, "Unrecognized remote SSH version string format: " + line);
                    if (FailOnBadVersion)
                    {
                        throw error;
                    }
                    ReportError(error);
                }
            }
            LogMessage("Read remote version string: \"" + line + "\".");
            NotifyRemoteVersion(received);
            SetLineMode(false);
            SetProxyPreamble(SftpConnectionBase.EmptyBytes);
        }

        protected internal void SendAlgorithmList()
        {
            LogMessage("Preparing algorithm negotiation.");
            PacketBuffer message = CreateMessage(20);
            message.WriteZeros(16);
            message.WriteString(PemCodec.JoinWithSeparator(keyExchangeList, ","));
            message.WriteString(PemCodec.JoinWithSeparator(options.hostKeys, ","));
            message.WriteString(PemCodec.JoinWithSeparator(options.userKeys, ","));
            message.WriteString(PemCodec.JoinWithSeparator(options.userKeys, ","));
            message.WriteString(PemCodec.JoinWithSeparator(macList, ","));
            message.WriteString(PemCodec.JoinWithSeparator(macList, ","));
            message.WriteString(PemCodec.JoinWithSeparator(compressionList, ","));
            message.WriteString(PemCodec.JoinWithSeparator(compressionList, ","));
            message.WriteString("");
            message.WriteString("");
            message.WriteBool(false);
            message.WriteBuffer(SftpConnectionBase.EmptyBytes);
            SetSessionId(message.CopyFrom(5));
            KexState = 0;
            LogMessage("Sending local enabled algorithm list.");
            WritePacket(message, true);
        }

        public void SetHostKeyBlob(byte[] blob)
        {
            ServerHostKeyBlob = blob;
        }

        public BigNumber GetExchangeValue()
        {
            return ServerPublicValue;
        }

        public void SetServerPublicValue(string value)
        {
            SetSharedValue(new BigNumber(value, 16));
        }

        public string GetClientPublicValueHex()
        {
            return ClientPublicValue != null ? ClientPublicValue.ToRadixString(16) : "";
        }

        public void GenerateDhKeys()
        {
            int bits = 0;
            try
            {
                if (string.Equals(KeyExchangeAlgorithm, SshAlgorithms.DhGroup1Sha1))
                {
                    DhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381FFFFFFFFFFFFFFFF", 16);
                    DhGenerator = new BigNumber("2", 10);
                    bits = 1024;
                    ExchangeHashAlgorithm = CryptoHelper.CreateHashAlgorithm("SHA1");
                }
                else if (string.Equals(KeyExchangeAlgorithm, SshAlgorithms.DhGroup14Sha1))
                {
                    DhPrime = new BigNumber("FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD129024E088A67CC74020BBEA63B139B22514A08798E3404DDEF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7EDEE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3DC2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F83655D23DCA3AD961C62F356208552BB9ED529077096966D670C354E4ABC9804F1746C08CA18217C32905E462E36CE3BE39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9DE2BCBF6955817183995497CEA956AE515D2261898FA051015728E5A8AACAA68FFFFFFFFFFFFFFFF", 16);
                    DhGenerator = new BigNumber("2", 10);
                    bits = 2048;
                    ExchangeHashAlgorithm = CryptoHelper.CreateHashAlgorithm("SHA1");
                }
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1006, "Cannot generate X: " + SftpException2.GetErrorText(ex));
            }
            SetSharedValue(new BigNumber(CryptoHelper.GetRandomBytes(bits / 8)));
        }

        public void SetSharedValue(BigNumber value)
        {
            ClientPublicValue = value;
            SetSharedSecret(DhGenerator.ModPow(ClientPublicValue, DhPrime));
        }

        protected internal virtual void ProcessAlgorithmList(PacketBuffer packet)
        {
            LogMessage("Reading remote enabled algorithm list.");
            SetServerKeyBlob(packet.ToArray());
            packet.ReadBytes(16);
            string[] remoteKeyExchange = PemCodec.SplitLines(packet.ReadBigNumber(), ",");
            string[] remoteHostKeys = PemCodec.SplitLines(packet.ReadBigNumber(), ",");
            KeyExchangeAlgorithm = ChooseAlgorithm(keyExchangeList, remoteKeyExchange, "key exchange");
            HostKeyAlgorithm = ChooseAlgorithm(options.hostKeys, remoteHostKeys, "server host key");
            ClientCipher = ChooseAlgorithm(options.userKeys, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "client encryption");
            ServerCipher = ChooseAlgorithm(options.userKeys, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "server encryption");
            ClientMac = ChooseAlgorithm(macList, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "client MAC");
            ServerMac = ChooseAlgorithm(macList, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "server MAC");
            ClientCompression = ChooseAlgorithm(compressionList, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "client compression");
            ServerCompression = ChooseAlgorithm(compressionList, PemCodec.SplitLines(packet.ReadBigNumber(), ","), "server compression");
            packet.ReadBigNumber();
            packet.ReadBigNumber();
            KexGuessWrong = false;
            bool firstKexFollows = packet.ReadBool();
            if (firstKexFollows)
            {
                if (!(PemCodec.EqualsIgnoreCase(KeyExchangeAlgorithm, remoteKeyExchange[0]) && PemCodec.EqualsIgnoreCase(HostKeyAlgorithm, remoteHostKeys[0])))
                {
                    KexGuessWrong = true;
                }
            }
            LogMessage("Algorithm negotiation complete.");
        }

        public void SetSendLocalKeysAfterRemote(bool value)
        {
            SendLocalKeysAfterRemoteKeys = value;
        }

        public bool GetSendLocalKeysAfterRemote()
        {
            return SendLocalKeysAfterRemoteKeys;
        }

        public void SetRekeyThreshold(long value)
        {
            options.timeout = value;
        }

        public long GetRekeyThreshold()
        {
            return options.timeout;
        }

        protected internal void PerformKeyExchange()
        {
            lock (SyncRoot)
            {
                LogMessage("Beginning key exchange.");
                SendAlgorithmList();
                SetBinaryMode(true);
                while (KexState != 4)
                {
                    if (!IsConnected())
                    {
                        throw new SftpException2(1001, "Other end disconnected during key negotiation.");
                    }
                    UpdateRemainingTimeout();
                }
            }
        }

        private string StripVersionPrefix(string version)
        {
            int index = version.ToUpper().IndexOf("SSH-");
            if (index > 0)
            {
                return PemCodec.SubstringFrom(version, index);
            }
            return version;
        }

        protected internal void ComputeExchangeHash()
        {
            ResetHashState();
            PacketBuffer buffer = new PacketBuffer();
            buffer.WriteString(StripVersionPrefix(LocalVersion));
            buffer.WriteString(StripVersionPrefix(PeerVersion));
            buffer.WriteBuffer(ClientKexInitPayload);
            buffer.WriteBuffer(ServerKexInitPayload);
            buffer.WriteBuffer(ServerHostKeyBlob);
            if (SshAlgorithms.IsGssKeyExchange(KeyExchangeAlgorithm))
            {
                if (!UseCompression)
                {
                    buffer.WriteUInt32(MinWindowSize);
                }
                buffer.WriteUInt32(GroupIndex);
                if (!UseCompression)
                {
                    buffer.WriteUInt32(MaxBufferSize);
                }
                buffer.WriteBuffer(DhPrime.ToByteArray());
                buffer.WriteBuffer(DhGenerator.ToByteArray());
                buffer.WriteBuffer(ServerPublicValue.ToByteArray());
                buffer.WriteBuffer(ExchangeValue.ToByteArray());
                buffer.WriteBuffer(SharedSecret.ToByteArray());
            }
            else
            {
                buffer.WriteBuffer(ServerPublicValue.ToByteArray());
                buffer.WriteBuffer(ExchangeValue.ToByteArray());
                buffer.WriteBuffer(SharedSecret.ToByteArray());
            }
            try
            {
                ExchangeHash = ExchangeHashAlgorithm.ComputeHash(buffer.ToArray());
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1011, "Failed to generate exchange hash: " + SftpException2.GetErrorText(ex));
            }
            if (SessionId2 == null)
            {
                SessionId2 = ExchangeHash;
            }
        }

        public byte[] GetExchangeHash()
        {
            if (ExchangeHash == null)
            {
                ComputeExchangeHash();
            }
            return ExchangeHash;
        }

        public byte[] GetSessionId()
        {
            if (SessionId2 == null)
            {
                ComputeExchangeHash();
            }
            return SessionId2;
        }

        protected internal void DeriveKeys()
        {
            IvClientToServer = DeriveKey('A', AlgorithmSizes.GetCipherBlockSize(ClientCipher));
            EncryptionKeyClientToServer = DeriveKey('C', AlgorithmSizes.GetCipherKeySize(ClientCipher));
            MacKeyClientToServer = DeriveKey('E', AlgorithmSizes.GetMacSize(ClientMac, useBugCompatibleHmac));
            IvServerToClient = DeriveKey('B', AlgorithmSizes.GetCipherBlockSize(ServerCipher));
            EncryptionKeyServerToClient = DeriveKey('D', AlgorithmSizes.GetCipherKeySize(ServerCipher));
            MacKeyServerToClient = DeriveKey('F', AlgorithmSizes.GetMacSize(ServerMac, useBugCompatibleHmac));
        }

        public byte[] DeriveKey(char letter, int length)
        {
            try
            {
                byte[] key = new byte[length];
                byte[] hash = GetExchangeHash();
                byte[] secret = SharedSecret.ToByteArray();
                PacketBuffer buffer = new PacketBuffer();
                buffer.WriteBuffer(secret);
                buffer.WriteAll(hash);
                buffer.AppendByte((byte)letter);
                buffer.WriteAll(SessionId2);
                byte[] digest = ExchangeHashAlgorithm.ComputeHash(buffer.ToArray());
                int filled = Math.Min(digest.Length, length);
                NetworkHelpers.CopyArray(digest, 0, key, 0, filled);
                while (filled < key.Length)
                {
                    buffer = new PacketBuffer();
                    buffer.WriteBuffer(secret);
                    buffer.WriteAll(hash);
                    buffer.AppendRange(key, 0, filled);
                    digest = ExchangeHashAlgorithm.ComputeHash(buffer.ToArray());
                    NetworkHelpers.CopyArray(digest, 0, key, filled, Math.Min(length - filled, digest.Length));
                    filled += digest.Length;
                }
                return key;
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1012, "Failed to calculate key '" + letter + "': " + SftpException2.GetErrorText(ex));
            }
        }

        private static string GetHmacName(string macAlgorithm)
        {
            string[] parts = PemCodec.SplitLines(macAlgorithm, "-");
            string name = PemCodec.JoinFrom("", parts, 0, 2);
            if (string.Equals(name, "hmacsha2"))
            {
                if (!(parts.Length >= 3 && !string.Equals(parts[2], "256")))
                {
                    name = "hmacsha256";
                }
                else
                {
                    name = "hmacsha" + parts[2];
                }
            }
            return name;
        }

        protected internal void InitializeOutboundCipher(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression)
        {
            try
            {
                OutboundIv = null;
                outboundTransform = CreateCipher(cipher, 1, key, iv);
                outBlockSize = CryptoHelper.GetBlockSize(outboundTransform);
                if (string.Equals(cipher, "arcfour128") || string.Equals(cipher, "arcfour256"))
                {
                    try
                    {
                        outboundTransform.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (string.Equals(mac, "none"))
                {
                    options.hashAlgorithm = null;
                    OutMacLength = 0;
                }
                else
                {
                    options.hashAlgorithm = (KeyedHashAlgorithm)CryptoHelper.CreateHmac(GetHmacName(mac));
                    CryptoHelper.SetHmacKey(options.hashAlgorithm, macKey);
                    OutMacLength = CryptoHelper.GetHashSize(options.hashAlgorithm);
                    if (mac.IndexOf("-96") > -1)
                    {
                        OutMacLength = 96;
                    }
                    OutMacLength /= 8;
                }
                if (string.Equals(compression, "zlib"))
                {
                    Listener = new DeflateCompressor();
                    compressBuffer = new byte[65536];
                }
                else
                {
                    Listener = null;
                    compressBuffer = null;
                }
                options.verbose = false;
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1006, "Error calculating encryption keyset: " + SftpException2.GetErrorText(ex));
            }
        }

        protected internal ICryptoTransform CreateCipher(string cipher, int direction, byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = null;
            bool counterMode = false;
            byte[] transformIv = iv;
            if (cipher.EndsWith("-ctr"))
            {
                if (SftpConnectionBase.UseFipsCompliant)
                {
                    throw new SftpException2(702, "Could not create symmetric algorithm: " + cipher + ". Not supported in FIPS mode.");
                }
                cipher = PemCodec.Substring(cipher, 0, cipher.Length - 4);
                algorithm = CryptoHelper.CreateSymmetricAlgorithm(cipher);
                CryptoHelper.SetMode(algorithm, CipherMode.ECB);
                transformIv = null;
                counterMode = true;
            }
            else
            {
                algorithm = CryptoHelper.CreateSymmetricAlgorithm(cipher);
                CryptoHelper.SetMode(algorithm, CipherMode.CBC);
            }
            CryptoHelper.SetPadding(algorithm, PaddingMode.None);
            if (direction == 0)
            {
                if (counterMode)
                {
                    InboundIv = (byte[])iv.Clone();
                    return algorithm.CreateEncryptor(key, transformIv);
                }
                InboundIv = null;
                return algorithm.CreateDecryptor(key, transformIv);
            }
            if (counterMode)
            {
                OutboundIv = (byte[])iv.Clone();
            }
            else
            {
                OutboundIv = null;
            }
            return algorithm.CreateEncryptor(key, transformIv);
        }

        protected internal void InitializeInboundCipher(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression)
        {
            try
            {
                InboundIv = null;
                inboundTransform = CreateCipher(cipher, 0, key, iv);
                InBlockSize = CryptoHelper.GetBlockSize(inboundTransform);
                if (string.Equals(cipher, "arcfour128") || string.Equals(cipher, "arcfour256"))
                {
                    try
                    {
                        inboundTransform.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (string.Equals(mac, "none"))
                {
                    InboundMac = null;
                    inMacLength = 0;
                }
                else
                {
                    InboundMac = CryptoHelper.CreateHmac(GetHmacName(mac));
                    CryptoHelper.SetHmacKey(InboundMac, macKey);
                    inMacLength = CryptoHelper.GetHashSize(InboundMac);
                    if (mac.IndexOf("-96") > -1)
                    {
                        inMacLength = 96;
                    }
                    inMacLength /= 8;
                }
                inMac = new byte[inMacLength];
                if (string.Equals(compression, "zlib"))
                {
                    inflater = new Inflater();
                    options.salt = new byte[65536];
                }
                else
                {
                    inflater = null;
                    options.salt = null;
                }
                inflaterHeaderRead = false;
            }
            catch (CryptographicException ex)
            {
                throw new SftpException2(1006, "Error calculating decryption keyset: " + SftpException2.GetErrorText(ex));
            }
        }

        protected internal int DecryptBlock(ICryptoTransform transform, byte[] counter, byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if (counter == null)
            {
                return transform.TransformBlock(input, inputOffset, count, output, outputOffset);
            }
            int remaining = count;
            byte[] keyStream = new byte[counter.Length];
            while (remaining > 0)
            {
                transform.TransformBlock(counter, 0, counter.Length, keyStream, 0);
                for (int i = 0; i < counter.Length; i++)
                {
                    output[outputOffset + i] = (byte)(keyStream[i] ^ input[inputOffset + i]);
                }
                outputOffset += counter.Length;
                inputOffset += counter.Length;
                remaining -= counter.Length;
                IncrementCounter(counter);
            }
            return count;
        }

        private void IncrementCounter(byte[] counter)
        {
            int index = counter.Length - 4;
            while (index > 0)
            {
                long value = PemCodec.ReadUnsignedBigEndianLong(counter, index, 4);
                value++;
                if (value <= 4294967295L)
                {
                    PemCodec.WriteBigEndian(value, counter, index, 4);
                    return;
                }
                value = 0L;
                PemCodec.WriteBigEndian(value, counter, index, 4);
                index -= 4;
            }
        }

        protected internal int GetKeyBlockSize()
        {
            if (options.proxy != null && options.proxy.HasPrivateKey())
            {
                return options.proxy.GetKeyAlgorithmCode();
            }
            return 0;
        }

        protected internal byte[] GetPublicKeyBlob()
        {
            PacketBuffer buffer = new PacketBuffer();
            object parameters = GetKeyParameters(options.proxy, true);
            if (parameters is RSAParameters)
            {
                RSAParameters rsa = (RSAParameters)parameters;
                buffer.WriteString("ssh-rsa");
                buffer.WriteBuffer(new BigNumber(1, rsa.Exponent).ToByteArray());
                buffer.WriteBuffer(new BigNumber(1, rsa.Modulus).ToByteArray());
            }
            else
            {
                DSAParameters dsa = (DSAParameters)parameters;
                buffer.WriteString("");
                buffer.WriteBuffer(new BigNumber(1, dsa.P).ToByteArray());
                buffer.WriteBuffer(new BigNumber(1, dsa.Q).ToByteArray());
                buffer.WriteBuffer(new BigNumber(1, dsa.G).ToByteArray());
                buffer.WriteBuffer(new BigNumber(1, dsa.Y).ToByteArray());
            }
            return buffer.ToArray();
        }

        protected internal SftpChannel CreateChannel(string channelType)
        {
            return OpenChannelWithArgs(channelType, (object[])null);
        }

        protected internal SftpChannel OpenChannelWithArgs(string channelType, object[] args)
        {
            SftpChannel channel = OpenChannel(channelType);
            SendChannelOpen(channel, args);
            return channel;
        }

        public void SendChannelOpen(SftpChannel channel, object[] args)
        {
            string channelType = channel.GetProductTag();
            PacketBuffer message = CreateMessage(90);
            message.WriteString(channelType);
            message.WriteUInt32(channel.GetWindowStart());
            message.WriteUInt32(channel.GetWindowSize());
            message.WriteUInt32(channel.GetWindowCount());
            if (PemCodec.EqualsIgnoreCase(channelType, "direct-tcpip") || PemCodec.EqualsIgnoreCase(channelType, "forwarded-tcpip"))
            {
                message.WriteString((string)args[0]);
                message.WriteUInt32((int)args[1]);
                message.WriteString((string)args[2]);
                message.WriteUInt32((int)args[3]);
            }
            PacketBuffer reply = SendAndWait(message, new byte[] { 91, 92 });
            switch (ReadMessageType(reply))
            {
                case 91:
                    channel = GetChannelForMessage(reply, false);
                    if (channel == null)
                    {
                        break;
                    }
                    channel.ConfigureBuffer(reply.ReadUInt32(), reply.ReadUnsigned(4), reply.ReadUInt32());
                    LogMessage(string.Concat(new string[]
                    {
                        "Successfully opened \"",
                        channel.GetProductTag(),
                        "\" channel [",
                        channel.GetHandle(),
                        "]."
                    }));
                    OnChannelOpened(channel);
                    break;
                case 92:
                    channel = GetChannelForMessage(reply, false);
                    if (channel == null)
                    {
                        break;
                    }
                    Channels.Remove(channel.GetHandle());
                    throw new SftpException2(1020, "Could not open channel.");
            }
        }

        public virtual SftpChannel OpenChannel(string channelType)
        {
            int id = LastChannelId;
            while (Channels["" + id] != null)
            {
                id = (id + 1) % 100;
                if (id == LastChannelId)
                {
                    throw new SftpException2(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            LogMessage(string.Concat(new object[] { "Attempting to open \"", channelType, "\" channel [", id, "]." }));
            SftpChannel channel = new SftpChannel(this, channelType, "" + id);
            channel.SetWindow(id, MaxWindowSize, maxPacketSize);
            Channels["" + id] = channel;
            return channel;
        }

        protected internal virtual void HandleChannelOpen(PacketBuffer packet)
        {
            int id = LastChannelId;
            while (Channels["" + id] != null)
            {
                id = (id + 1) % 100;
                if (id == LastChannelId)
                {
                    throw new SftpException2(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            string channelType = packet.ReadBigNumber();
            int senderId = packet.ReadUInt32();
            long windowSize = packet.ReadUInt32();
            int maxPacket = packet.ReadUInt32();
            byte[] extraData = packet.CopyRange(packet.GetOffset(), packet.GetLength() - packet.GetOffset());
            bool[] accepted = new bool[1];
            RaiseChannelOpening("" + id, channelType, extraData, accepted);
            if (!accepted[0])
            {
                packet = CreateMessage(92);
                packet.WriteUInt32(senderId);
                packet.WriteUInt32(2);
                packet.WriteString("Connection denied by software.");
                packet.WriteString("");
            }
            else
            {
                SftpChannel channel = new SftpChannel(this, channelType, "" + id);
                channel.SetWindow(LastChannelId, 1048576, 16384);
                channel.ConfigureBuffer(senderId, windowSize, maxPacket);
                Channels["" + id] = channel;
                packet = CreateMessage(91);
                packet.WriteUInt32(channel.GetStatusCode());
                packet.WriteUInt32(channel.GetWindowStart());
                packet.WriteUInt32(channel.GetWindowSize());
                packet.WriteUInt32(channel.GetWindowCount());
                OnChannelOpened(channel);
            }
            SendPacket(packet);
        }

        protected internal SftpChannel GetChannel(string channelId)
        {
            if (!Channels.ContainsKey(channelId))
            {
                throw new SftpException2(1021, "Invalid channel id.");
            }
            return (SftpChannel)Channels[channelId];
        }

        protected internal SftpChannel GetChannelForMessage(PacketBuffer packet, bool consumeWindow)
        {
            string channelId = "" + packet.ReadUInt32();
            if (!Channels.ContainsKey(channelId))
            {
                if (IgnoreInvalidPackets)
                {
                    return null;
                }
                throw new SftpException2(1023, "Received channel message with an invalid channel id.");
            }
            SftpChannel channel = (SftpChannel)Channels[channelId];
            if (consumeWindow)
            {
                int length = packet.GetLength();
                channel.ConsumeWindow(length);
                if (channel.GetWindowSize() <= 0 && IsKexComplete())
                {
                    SendWindowAdjust(channel);
                }
            }
            return channel;
        }

        protected internal void SendWindowAdjust(SftpChannel channel)
        {
            int increment = MaxWindowSize - channel.GetWindowSize();
            PacketBuffer message = CreateMessage(93);
            message.WriteUInt32(channel.GetStatusCode());
            message.WriteUInt32(increment);
            SendPacket(message);
            channel.ExtendWindow(increment);
        }

        public void CloseChannelData(SftpChannel channel)
        {
            if (options.strictHostCheck)
            {
                channel.SendEof();
            }
            channel.SendClose();
        }

        protected internal void RequestService(string service)
        {
            LogMessage("Requesting service: \"" + service + "\".");
            PacketBuffer message = CreateMessage(5);
            message.WriteString(service);
            SendRequest(message, 6);
            LogMessage("Service request \"" + service + "\" accepted.");
        }

        private string ChooseAlgorithm(string[] local, string[] remote, string kind)
        {
            string selected = NegotiateAlgorithm(local, remote);
            if (selected == null)
            {
                throw new SftpException2(1003, string.Concat(new string[]
                {
                    "Could not negotiate ",
                    kind,
                    " algorithm. Remote host supports the following algorithms: \"",
                    PemCodec.JoinWithSeparator(remote, ","),
                    "\"."
                }));
            }
            LogMessage(string.Concat(new string[] { "Selected ", kind, " algorithm \"", selected, "\"." }));
            return selected;
        }

        protected internal static string FindCommonAlgorithm(string[] local, string[] remote)
        {
            for (int i = 0; i < local.Length; i++)
            {
                for (int j = 0; j < remote.Length; j++)
                {
                    if (PemCodec.EqualsIgnoreCase(local[i], remote[j]))
                    {
                        return local[i];
                    }
                }
            }
            return null;
        }

        public static int ReadMessageType(PacketBuffer packet)
        {
            return packet.ReadByteAt(0);
        }

        protected internal virtual void SetChannelWindow(SftpChannel channel, int bytes)
        {
            channel.AddBytes(bytes);
        }

        protected internal virtual bool ProcessMessage(PacketBuffer packet)
        {
            if (Rekeying && ReadMessageType(packet) == 20)
            {
                KexState = 0;
                Rekeying = false;
            }
            SftpChannel channel;
            switch (ReadMessageType(packet))
            {
                case 1:
                    int reasonCode = packet.ReadUInt32();
                    string description = packet.ReadBigNumber();
                    packet.ReadBigNumber();
                    LogMessage(string.Concat(new object[] { "Disconnected: [", reasonCode, "] ", description }));
                    Connect(false, false);
                    return true;
                case 2:
                    return true;
                case 20:
                    if (KexState == 4)
                    {
                        LogMessage("Server requested renegotiation of SSH session keys. Beginning key exchange.");
                        SendAlgorithmList();
                    }
                    else if (KexState != 0)
                    {
                        throw new SftpException2(13003, "Received unexpected message SSH_MSG_KEXINIT during kex exchange.");
                    }
                    ProcessAlgorithmList(packet);
                    KexState = 1;
                    return true;
                case 21:
                    if (KexState != 3)
                    {
                        throw new SftpException2(13003, "Received unexpected message SSH_MSG_NEWKEYS.");
                    }
                    ActivateNewKeys();
                    if (SendLocalKeysAfterRemoteKeys)
                    {
                        SendKeyExchangeComplete();
                    }
                    LogMessage("Key exchange complete.");
                    KexState = 4;
                    options.maxSize = 0L;
                    foreach (SftpChannel openChannel in Channels.Values)
                    {
                        if (openChannel.GetWindowSize() <= 0)
                        {
                            SendWindowAdjust(openChannel);
                        }
                    }
                    ProcessQueuedPackets();
                    return true;
                case 90:
                    HandleChannelOpen(packet);
                    return true;
                case 93:
                    if (Rekeying)
                    {
                        return false;
                    }
                    channel = GetChannelForMessage(packet, false);
                    if (channel != null)
                    {
                        SetChannelWindow(channel, packet.ReadUInt32());
                    }
                    return true;
                case 94:
                    if (Rekeying)
                    {
                        return false;
                    }
                    channel = GetChannelForMessage(packet, true);
                    if (channel != null)
                    {
                        OnChannelRequest(channel, packet);
                    }
                    return true;
                case 95:
                    channel = GetChannelForMessage(packet, true);
                    if (channel != null)
                    {
                        OnChannelData(channel, packet);
                    }
                    return true;
                case 96:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    LogMessage("Reached end of data channel [" + channel.GetHandle() + "].");
                    OnChannelEof(channel);
                    return true;
                case 97:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    CloseChannelData(channel);
                    Channels.Remove("" + channel.GetWindowStart());
                    LogMessage("SSH channel [" + channel.GetHandle() + "] closed.");
                    OnChannelClosed(channel);
                    return true;
                case 98:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    string requestName = packet.ReadBigNumber();
                    bool wantReply = packet.ReadBool();
                    bool[] handled = new bool[1];
                    if (puttyCompatible && PemCodec.EqualsIgnoreCase(requestName, "winadj@putty.projects.tartarus.org"))
                    {
                        options.timeout = 0L;
                    }
                    else
                    {
                        HandleChannelRequest(channel, requestName, packet, handled);
                    }
                    if (wantReply)
                    {
                        PacketBuffer reply = null;
                        if (handled[0])
                        {
                            reply = CreateMessage(99);
                        }
                        else
                        {
                            reply = CreateMessage(100);
                        }
                        reply.WriteUInt32(channel.GetStatusCode());
                        channel.Send(reply);
                    }
                    if (handled[0])
                    {
                        HandleChannelExit(channel, requestName, packet);
                    }
                    return true;
                default:
                    return false;
            }
        }

        private void ProcessQueuedPackets()
        {
            lock (SyncRoot)
            {
                while (options.settings.GetCount() > 0)
                {
                    try
                    {
                        PacketBuffer packet = (PacketBuffer)options.settings.GetItemAt(0);
                        if (!ProcessMessage(packet))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        options.settings.RemoveItemAt(0);
                    }
                }
            }
        }

        protected internal void ResetCompressionState()
        {
            inflater = new Inflater();
            options.salt = new byte[65536];
            inflaterHeaderRead = false;
            Listener = new DeflateCompressor();
            compressBuffer = new byte[65536];
            options.verbose = false;
        }

        private void AppendAndDecrypt(byte[] data, int offset, int count)
        {
            try
            {
                NetworkHelpers.CopyArray(data, offset, options.keyData, options.retryCount, count);
            }
            catch (Exception ex)
            {
                throw new SftpException2(ex, 1015, "Packet processing failed: " + SftpException2.GetErrorText(ex));
            }
            options.retryCount += count;
            if (inboundTransform != null)
            {
                int length = (options.retryCount - inDecrypted) / InBlockSize * InBlockSize;
                if (length > 0)
                {
                    try
                    {
                        inDecrypted += DecryptBlock(inboundTransform, InboundIv, options.keyData, inDecrypted, length, options.keyData, inDecrypted);
                    }
                    catch (Exception ex)
                    {
                        throw new SftpException2(1015, "Packet decryption failed: " + SftpException2.GetErrorText(ex));
                    }
                }
            }
        }

        public override void OnDataReceived(byte[] data, bool last)
        {
            try
            {
                if (logDebug)
                {
                    WriteDebug(string.Concat(new object[] { "Received ", data.Length, " bytes:\r\n", ToHexDump(data) }));
                    WriteDebug(string.Concat(new object[]
                    {
                        "Parameters:\r\n  SingleLineMode:  ", IsLineMode(),
                        "\r\n  ProcessState:    ", IsRunning,
                        "\r\n  InRead:          ", options.retryCount,
                        "\r\n  InDecrypted:     ", inDecrypted,
                        "\r\n  InPacketLength:  ", inPacketLength,
                        "\r\n  BlockSize:       ", InBlockSize,
                        "\r\n  InMacLength:     ", inMacLength,
                        "\r\n  InMacIndex:      ", InMacIndex,
                        "\r\n"
                    }));
                }
                if (IsLineMode())
                {
                    return;
                }
                int remaining = data.Length;
                int offset = 0;
                while (remaining > 0)
                {
                    int count = 0;
                    if (IsRunning == 0)
                    {
                        InMacIndex = 0;
                        inDecrypted = 0;
                        options.retryCount = 0;
                        inPacketLength = 0;
                        IsRunning = 1;
                    }
                    if (IsRunning == 1)
                    {
                        count = Math.Min(remaining, InBlockSize - options.retryCount);
                        AppendAndDecrypt(data, offset, count);
                        offset += count;
                        remaining -= count;
                        if (options.retryCount < InBlockSize)
                        {
                            continue;
                        }
                        inPacketLength = PemCodec.ReadInt32BigEndian(options.keyData, 0) + 4;
                        if (inPacketLength < options.retryCount || inPacketLength < 5 || inPacketLength > GetMaxInboundPacketLength())
                        {
                            throw new SftpException2(1015, "SSH packet verification failed: invalid packet length (sequence number " + inSequence + ").");
                        }
                        if (logDebug)
                        {
                            WriteDebug(string.Concat(new object[]
                            {
                                "Header Read(", options.retryCount,
                                ") bytes, Decrypted(", inDecrypted,
                                ") bytes:\r\n", FormatHex(options.keyData, 0, options.retryCount),
                                "\r\nPacket Length: ", inPacketLength
                            }));
                        }
                        if (inPacketLength > options.keyData.Length)
                        {
                            byte[] larger = new byte[inPacketLength];
                            NetworkHelpers.CopyArray(options.keyData, 0, larger, 0, options.retryCount);
                            options.keyData = larger;
                        }
                        IsRunning = 2;
                    }
                    if (IsRunning == 2)
                    {
                        count = Math.Min(remaining, inPacketLength - options.retryCount);
                        AppendAndDecrypt(data, offset, count);
                        offset += count;
                        remaining -= count;
                        if (logDebug)
                        {
                            WriteDebug(string.Concat(new object[]
                            {
                                "Body Read(", options.retryCount,
                                ") bytes, Decrypted(", inDecrypted,
                                ") bytes:\r\n", FormatHex(options.keyData, 0, options.retryCount)
                            }));
                        }
                        if (options.retryCount < inPacketLength)
                        {
                            continue;
                        }
                        IsRunning = 3;
                    }
                    if (inMacLength > 0)
                    {
                        count = Math.Min(remaining, inMacLength - InMacIndex);
                        NetworkHelpers.CopyArray(data, offset, inMac, InMacIndex, count);
                        InMacIndex += count;
                        offset += count;
                        remaining -= count;
                    }
                    if (InMacIndex < inMacLength)
                    {
                        continue;
                    }
                    if (InboundMac != null)
                    {
                        InboundMac.Initialize();
                        byte[] sequence = PemCodec.Int32ToBytes(inSequence);
                        InboundMac.TransformBlock(sequence, 0, sequence.Length, sequence, 0);
                        InboundMac.TransformBlock(options.keyData, 0, inPacketLength, options.keyData, 0);
                        InboundMac.TransformFinalBlock(SftpConnectionBase.EmptyBytes, 0, 0);
                        byte[] computed = CryptoHelper.GetHash(InboundMac);
                        for (int i = 0; i < inMacLength; i++)
                        {
                            if (computed[i] != inMac[i])
                            {
                                throw new SftpException2(1015, string.Concat("SSH packet verification failed: HMAC mismatch (sequence number ", inSequence, ")."));
                            }
                        }
                    }
                    inSequence++;
                    byte[] payload = PemCodec.Slice(options.keyData, 5, inPacketLength - 5 - options.keyData[4]);
                    int index = 0;
                    if (inflater != null)
                    {
                        if (!inflaterHeaderRead)
                        {
                            string error = null;
                            int method = payload[index++] & 255;
                            int flags = payload[index++] & 255;
                            if ((method & 15) != 8)
                            {
                                error = "Unsupported compression algorithm, or stream is not in zlib format.";
                            }
                            else if (method > 127)
                            {
                                error = "Unsupported LZ77 window size.";
                            }
                            else if ((flags & 32) == 32)
                            {
                                error = "Dictionaries are not supported.";
                            }
                            else if (((method << 8) + flags) % 31 != 0)
                            {
                                error = "FCHECK value is incorrect.";
                            }
                            if (error != null)
                            {
                                throw new SftpException2(1016, error);
                            }
                            inflaterHeaderRead = true;
                        }
                        inflater.SetInput(payload, index, payload.Length - index);
                        int inflated = 0;
                        do
                        {
                            inflated += inflater.Inflate(options.salt, inflated, options.salt.Length - inflated);
                        } while (inflater.GetPendingOutput() > 0);
                        payload = PemCodec.Slice(options.salt, 0, inflated);
                    }
                    IsRunning = 0;
                    PacketBuffer packet = new PacketBuffer(payload);
                    packet.ReadByte();
                    LogPacket(packet, false);
                    if (!ProcessMessage(packet))
                    {
                        options.settings.Add(packet);
                    }
                    MimeTypeTable.PulseAll(SyncRoot);
                    if (KexState == 4)
                    {
                        options.maxSize += inPacketLength;
                        if (!(options.maxSize < options.timeout || options.timeout <= 0L || Rekeying))
                        {
                            LogMessage("Key renegotiation threshold exceeded. Beginning key renegotiation.");
                            SendAlgorithmList();
                            Rekeying = true;
                            KexState = 4;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(ex is SftpException2 ? (SftpException2)ex : new SftpException2(ex));
            }
        }

        private long GetMaxInboundPacketLength()
        {
            return Math.Max((long)options.keyData.Length, Math.Max((long)MaxWindowSize, (long)maxPacketSize) + 65536L);
        }

        private void LogPacket(PacketBuffer packet, bool outgoing)
        {
            if (!options.useCompression)
            {
                return;
            }
            TextBuffer text = new TextBuffer();
            TextBuffer ascii = new TextBuffer();
            text.Append("[SSH] ");
            text.Append(outgoing ? "Outgoing" : "Incoming");
            text.Append(" packet type ");
            int start = outgoing ? 5 : 0;
            byte[] raw = packet.GetRawBuffer();
            int length = packet.GetLength() - start;
            int rounded = length + (16 - length % 16);
            text.Append(string.Concat("(", raw[start], ")"));
            string name = "Unknown";
            switch (raw[start])
            {
                case 1: name = "SSH_MSG_DISCONNECT"; break;
                case 2: name = "SSH_MSG_IGNORE"; break;
                case 3: name = "SSH_MSG_UNIMPLEMENTED"; break;
                case 4: name = "SSH_MSG_DEBUG"; break;
                case 5: name = "SSH_MSG_SERVICE_REQUEST"; break;
                case 6: name = "SSH_MSG_SERVICE_ACCEPT"; break;
                case 20: name = "SSH_MSG_KEXINIT"; break;
                case 21: name = "SSH_MSG_NEWKEYS"; break;
                case 30: name = "SSH_MSG_KEXDH_INIT"; break;
                case 31: name = "SSH_MSG_KEXDH_REPLY"; break;
                case 32: name = "SSH_MSG_KEX_DH_GEX_INIT"; break;
                case 33: name = "SSH_MSG_KEX_DH_GEX_REPLY"; break;
                case 34: name = "SSH_MSG_KEX_DH_GEX_REQUEST"; break;
                case 50: name = "SSH_MSG_USERAUTH_REQUEST"; break;
                case 51: name = "SSH_MSG_USERAUTH_FAILURE"; break;
                case 52: name = "SSH_MSG_USERAUTH_SUCCESS"; break;
                case 53: name = "SSH_MSG_USERAUTH_BANNER"; break;
                case 60: name = "SSH_MSG_USERAUTH_PK_OK"; break;
                case 61: name = "SSH_MSG_USERAUTH_INFO_RESPONSE"; break;
                case 63: name = "SSH_MSG_USERAUTH_GSSAPI_EXCHANGE_COMPLETE"; break;
                case 64: name = "SSH_MSG_USERAUTH_GSSAPI_ERROR"; break;
                case 65: name = "SSH_MSG_USERAUTH_GSSAPI_ERRTOK"; break;
                case 66: name = "SSH_MSG_USERAUTH_GSSAPI_MIC"; break;
                case 80: name = "SSH_MSG_GLOBAL_REQUEST"; break;
                case 81: name = "SSH_MSG_REQUEST_SUCCESS"; break;
                case 82: name = "SSH_MSG_REQUEST_FAILURE"; break;
                case 90: name = "SSH_MSG_CHANNEL_OPEN"; break;
                case 91: name = "SSH_MSG_CHANNEL_OPEN_CONFIRMATION"; break;
                case 92: name = "SSH_MSG_CHANNEL_OPEN_FAILURE"; break;
                case 93: name = "SSH_MSG_CHANNEL_WINDOW_ADJUST"; break;
                case 94: name = "SSH_MSG_CHANNEL_DATA"; break;
                case 95: name = "SSH_MSG_CHANNEL_EXTENDED_DATA"; break;
                case 96: name = "SSH_MSG_CHANNEL_EOF"; break;
                case 97: name = "SSH_MSG_CHANNEL_CLOSE"; break;
                case 98: name = "SSH_MSG_CHANNEL_REQUEST"; break;
                case 99: name = "SSH_MSG_CHANNEL_SUCCESS"; break;
                case 100: name = "SSH_MSG_CHANNEL_FAILURE"; break;
            }
            text.Append(name);
            text.Append(".");
            if (LogPacketBytes)
            {
                int position = 0;
                while (position < rounded)
                {
                    text.Append("\r\n");
                    text.Append(PemCodec.LongToBase64Text(position, 4, true));
                    text.Append("  ");
                    ascii.SetLength(0);
                    for (int column = 0; column < 16; column++, position++)
                    {
                        char shown;
                        if (position >= length)
                        {
                            text.Append("  ");
                            shown = ' ';
                        }
                        else
                        {
                            text.Append(PemCodec.LongToBase64Text(raw[start + position], 1, true));
                            byte value = raw[start + position];
                            shown = (value >= 32 && value <= 126) ? (char)value : '.';
                        }
                        text.Append(' ');
                        ascii.Append(shown);
                    }
                    text.Append("  ").Append(ascii.ToText());
                }
            }
            LogMessage(text.ToText());
        }

        private void WriteDebug(string message)
        {
            if (logDebug)
            {
                if (!message.EndsWith("\r\n"))
                {
                    message = message + "\r\n";
                }
                LogMessage("[Debug] " + message);
            }
        }

        private string ToHexDump(byte[] data)
        {
            return FormatHex(data, 0, data.Length);
        }

        private string FormatHex(byte[] data, int offset, int count)
        {
            TextBuffer text = new TextBuffer();
            int index = offset;
            int end = Math.Min(data.Length, offset + count);
            while (index < end)
            {
                for (int column = 0; column < 16 && index < data.Length; column++, index++)
                {
                    text.Append(PemCodec.LongToBase64Text(data[index], 1, true));
                    text.Append(" ");
                }
                text.Append("\r\n");
            }
            return text.ToText();
        }

        protected internal virtual void OnChannelEof(SftpChannel channel)
        {
        }

        protected internal virtual void OnChannelData(SftpChannel channel, PacketBuffer packet)
        {
        }
    }
}
