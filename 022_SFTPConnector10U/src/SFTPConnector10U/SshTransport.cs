/*
 * Implements the SSH transport layer over a socket client. It exchanges version lines, negotiates
 * algorithms from comma-separated preference lists, runs Diffie-Hellman key exchange and derives
 * keys, then frames, pads, MACs, encrypts and optionally compresses each outgoing packet. Incoming
 * bytes arrive through OnDataReceived, which reassembles, decrypts, verifies and inflates packets
 * and hands each to HandleMessage, or queues it for ReceivePacket and WaitForReply. Writers take
 * turns on syncObject through options.isSecure, and packets other than key exchange wait in
 * WritePacket until sessionState reaches 4. Channels are kept in a hashtable keyed by decimal
 * local id, and subclasses supply the abstract hooks for version lines, DH messages, algorithm
 * choice and channel events.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace QuadeRix
{
    /// <summary>
    /// Several options fields carry transport roles here: isSecure marks a write in progress,
    /// keepAlive a WaitForReply in progress, settings is the queue of unhandled packets, keyData
    /// the inbound packet buffer, retryCount the bytes read into it, salt the inflate output
    /// buffer, verbose whether the outbound compressed-stream header was written, useCompression
    /// the packet-logging switch, timeout the rekey byte threshold, maxSize the bytes counted since
    /// keys took effect, strictHostCheck the send-EOF-before-close switch, and proxy the local
    /// certificate.
    /// </summary>
    internal abstract class SshTransport : ProxyClient
    {
        /// <summary>
        /// Copied once to the front of the first compressed output of each outbound compression
        /// context; options.verbose records that it has been written.
        /// </summary>
        private static byte[] zlibHeader = new byte[] { 120, 156 };

        /// <summary>
        /// Used by IsValidVersionString both for the configured local version and for each received
        /// SSH- line in NegotiateVersion.
        /// </summary>
        private static ListingPatternParser versionPattern = new ListingPatternParser("SSH-(1.99|2.0)-(.*)", 4);

        /// <summary>
        /// When true, NegotiateVersion throws on a received SSH- line that fails the version
        /// pattern; when false, it reports the error and keeps reading lines.
        /// </summary>
        protected internal bool FailOnBadVersion;

        /// <summary>
        /// Holds the version line that NegotiateVersion sends as the local identification;
        /// SetRemoteVersion and the SSHVersion setting check it against versionPattern before
        /// storing it.
        /// </summary>
        protected internal string RemoteVersion;

        /// <summary>
        /// Negotiated key exchange name; InitDhGroup compares it to the two fixed group names and
        /// ComputeExchangeHash uses it to pick the group-exchange hash layout.
        /// </summary>
        protected internal string KexAlgorithm;

        protected internal string ServerHostKeyAlgorithm;

        /// <summary>
        /// Maps the decimal local channel id, as a string, to its SshChannel; ids stay in 0 to 99
        /// because both id searches wrap modulo 100.
        /// </summary>
        protected internal Hashtable channels;

        /// <summary>
        /// Start point of the free-id search in OpenChannel and HandleChannelOpen; each search
        /// stores the id it settles on here.
        /// </summary>
        protected internal int LastChannelId;

        /// <summary>
        /// Maximum packet size set on channels this side opens, and one input to the inbound packet
        /// length limit in GetMaxInboundPacketLength.
        /// </summary>
        private int maxPacketSize;

        /// <summary>
        /// Key exchange progress: 0 once our KEXINIT is sent, 1 after the peer's is read, NEWKEYS
        /// accepted only in 3, and 4 once the new keys are active; WritePacket holds every non-kex
        /// packet until 4.
        /// </summary>
        protected internal int sessionState;

        /// <summary>
        /// When set, OnKeysActivated runs as the peer's NEWKEYS is handled, before OnNewKeysSent.
        /// </summary>
        protected internal bool SendLocalKeysAfterRemote;

        /// <summary>
        /// Set by ReadAlgorithmList when the peer announces a guessed first kex packet whose first
        /// kex or host key name differs from the negotiated one.
        /// </summary>
        protected internal bool KexGuessWrong;

        private bool logDebug;

        private bool puttyCompatible;

        private bool openSshCompatible;

        /// <summary>
        /// Local preference lists; order matters because FindCommonAlgorithm returns the first
        /// local entry the peer also lists.
        /// </summary>
        private string[] keyExchangeList;

        private string[] macList;

        private string[] compressionList;

        /// <summary>
        /// Prime and generator set by InitDhGroup for the fixed groups; SetDhKey needs both, and
        /// ComputeExchangeHash writes them for group exchange.
        /// </summary>
        protected internal BigNumber DhPrime;

        protected internal BigNumber DhGenerator;

        /// <summary>
        /// Holds the value SetDhKey receives; the value actually passed to SendDhInit is
        /// DhGenerator raised to it modulo DhPrime, and GetClientPublicValueHex returns this field
        /// in hex.
        /// </summary>
        protected internal BigNumber DhLocalPublic;

        /// <summary>
        /// Written as the last mpint of the exchange hash input and as the leading mpint of every
        /// DeriveKey input.
        /// </summary>
        protected internal BigNumber DhPeerPublic;

        /// <summary>
        /// Both values enter the exchange hash as frames, client value before server value, after
        /// any group parameters.
        /// </summary>
        protected internal BigNumber clientKexValue;

        protected internal BigNumber serverKexValue;

        protected internal BigNumber PrimeSpare;

        /// <summary>
        /// Group-exchange values for the hash input: MinWindowSize and MaxBufferSize are written
        /// only while UseCompression is false, WindowSizeSeed is always written.
        /// </summary>
        protected internal int WindowSizeSeed;

        protected internal int MinWindowSize;

        protected internal int MaxBufferSize;

        /// <summary>
        /// Selects the group-exchange hash layout in ComputeExchangeHash; the packet compression
        /// set up from the negotiated compression names does not read it.
        /// </summary>
        protected internal bool UseCompression;

        /// <summary>
        /// Hash chosen by InitDhGroup; ComputeExchangeHash and DeriveKey both call it, so it must
        /// be set before either runs.
        /// </summary>
        protected internal HashAlgorithm exchangeHasher;

        protected internal byte[] ExchangeHash;

        /// <summary>
        /// Takes the first exchange hash and keeps it across later exchanges, since
        /// ComputeExchangeHash fills it only while null; ResetSession clears it for a new session.
        /// </summary>
        protected internal byte[] SessionId2;

        /// <summary>
        /// Both version strings pass through StripVersionPrefix before they are hashed, so leading
        /// banner text is left out.
        /// </summary>
        protected internal string localVersionString;

        protected internal string remoteVersionString;

        /// <summary>
        /// Payloads of each side's KEXINIT, written as length-prefixed frames into the exchange
        /// hash.
        /// </summary>
        protected internal byte[] clientKexInit;

        protected internal byte[] serverKexInit;

        protected internal byte[] ServerHostKeyBlob;

        /// <summary>
        /// Set while AbortInternal waits for writes and reply waits to finish, so a nested abort on
        /// the same thread skips the wait instead of blocking on itself.
        /// </summary>
        protected internal bool ReceiveGuard;

        /// <summary>
        /// Client-to-server names come from ReadAlgorithmList, and the byte arrays from
        /// SetupCipherKeys; the server-to-client fields below mirror them.
        /// </summary>
        protected internal string clientCipherName;

        protected internal byte[] clientCipherKeyIv;

        protected internal byte[] clientCipherKey;

        protected internal string clientMacName;

        protected internal byte[] clientMacKey;

        /// <summary>
        /// Counter blocks for -ctr ciphers, cloned from the IV by CreateCipher and advanced by
        /// DecryptBlock; null for CBC, which tells DecryptBlock to call TransformBlock directly.
        /// </summary>
        protected internal byte[] InboundIv;

        protected internal byte[] OutboundIv;

        public string clientCompressionName;

        protected internal string serverCipherName;

        protected internal byte[] serverCipherKeyIv;

        protected internal byte[] serverCipherKey;

        protected internal string serverMacName;

        protected internal byte[] serverMacKey;

        public string serverCompressionName;

        private ICryptoTransform outboundTransform;

        /// <summary>
        /// Padding granularity in WritePacket, which divides by it, so it must be nonzero before
        /// the first write: the constructor leaves it 0, ResetSession sets 8, SetClientKeys sets
        /// the cipher's size.
        /// </summary>
        private int outBlockSize;

        private ICryptoTransform inboundTransform;

        /// <summary>
        /// Length of the inbound packet being parsed, including its own 4-byte length field.
        /// </summary>
        private int inPacketLength;

        /// <summary>
        /// Bytes of options.keyData already decrypted; AppendAndDecrypt advances it only by whole
        /// blocks.
        /// </summary>
        private int inDecrypted;

        /// <summary>
        /// MAC length in bytes expected after each inbound packet; 0 when the MAC is none.
        /// </summary>
        private int inMacLength;

        private byte[] inMac;

        /// <summary>
        /// Per-direction packet counters fed into each MAC; both start at 0 in ResetSession and are
        /// not reset by a later key exchange.
        /// </summary>
        private int outSequence;

        private int inSequence;

        /// <summary>
        /// Deflate output buffer, 65536 bytes when zlib is chosen; WritePacket copies the
        /// compressed payload from it into the packet.
        /// </summary>
        private byte[] compressBuffer;

        private DecoderBase inflater;

        /// <summary>
        /// Tells OnDataReceived whether the two-byte header at the start of the inbound compressed
        /// stream has already been checked.
        /// </summary>
        private bool inflaterHeaderRead;

        /// <summary>
        /// When set, VerifySignature takes the whole blob as the signature instead of reading an
        /// algorithm name and a length-prefixed signature from it.
        /// </summary>
        private bool expectRawSignature;

        /// <summary>
        /// Passed to CipherSizeResolver.GetMacSize when sizing the derived MAC keys.
        /// </summary>
        private bool useBugCompatibleHmac;

        /// <summary>
        /// Set when this side starts a renegotiation from the byte threshold; while set,
        /// window-adjust and data messages are left unhandled and queued, and the next KEXINIT
        /// received resets sessionState to 0.
        /// </summary>
        protected internal bool Rekeying;

        private SFTPConnector10U.SftpConnection.ConnectionOptions options;















        /// <summary>
        /// Window given to channels this side opens and the level SendWindowAdjust refills to;
        /// 1048576 by default.
        /// </summary>
        protected internal int MaxWindowSize;

        protected internal bool LogPacketBytes;

        /// <summary>
        /// When set, channel messages naming an unknown channel id make GetChannelForMessage return
        /// null and are dropped instead of throwing 1023.
        /// </summary>
        protected internal bool IgnoreInvalidPackets;

        /// <summary>
        /// Inbound cipher block size: OnDataReceived reads this many bytes before decoding the
        /// length, and decryption proceeds in multiples of it.
        /// </summary>
        protected internal int InBlockSize;

        protected internal int OutMacLength;

        protected internal KeyedHashAlgorithm InboundMac;

        /// <summary>
        /// Number of MAC bytes collected so far for the current inbound packet.
        /// </summary>
        protected internal int InMacIndex;

        /// <summary>
        /// Receive parser state: 0 starts a packet, 1 gathers the first block, 2 reads the rest of
        /// the packet, 3 means the body is complete and the MAC is being collected.
        /// </summary>
        protected internal int IsRunning;

        /// <summary>
        /// Outbound deflate encoder when zlib is negotiated; null means WritePacket sends the
        /// payload uncompressed.
        /// </summary>
        protected internal DeflateEncoder Listener;

        protected internal string Name;

        internal CertificateRecord HostKey2;

        internal string Identity;

        internal bool AwaitingKexReply;

        internal string ClientIdentity;

        /// <summary>
        /// Receives DhGenerator raised to DhLocalPublic modulo DhPrime, computed by SetDhKey.
        /// </summary>
        public abstract void SendDhInit(BigNumber value);

        public abstract void SendDhReply(BigNumber value);

        /// <summary>
        /// Called first in NegotiateVersion, with RemoteVersion as the line to send.
        /// </summary>
        public abstract void SendLocalVersion(string version);

        /// <summary>
        /// Receives all text read up to and including the accepted version line, with each earlier
        /// non-SSH line followed by CRLF.
        /// </summary>
        public abstract void ReceiveRemoteVersion(string version);

        /// <summary>
        /// Receives our KEXINIT from the type byte onward, just before it is sent.
        /// </summary>
        public abstract void SetExchangeHash(byte[] data);

        /// <summary>
        /// Receives the peer's KEXINIT as the packet's full array, handed over before any field is
        /// read.
        /// </summary>
        public abstract void SetServerKexInit(byte[] data);

        /// <summary>
        /// Called at the start of every ComputeExchangeHash.
        /// </summary>
        public abstract void ResetExchangeState();

        protected internal abstract void OnNewKeysSent();

        protected internal abstract void OnKeysActivated();

        /// <summary>
        /// Returns the chosen name, or null to make ChooseAlgorithm throw 1003; FindCommonAlgorithm
        /// offers a local-preference-first choice.
        /// </summary>
        protected internal abstract string NegotiateAlgorithm(string[] local, string[] remote);

        protected internal abstract void OnChannelClosed(SshChannel channel);

        protected internal abstract void OnChannelData(SshChannel channel, PacketBuffer2 packet);

        /// <summary>
        /// The handler sets accepted[0] to true to accept; otherwise HandleChannelOpen answers with
        /// an open failure.
        /// </summary>
        protected internal abstract void OnChannelOpenRequest(string channelId, string channelType, byte[] extraData, bool[] accepted);

        protected internal abstract void OnChannelOpened(SshChannel channel);

        /// <summary>
        /// The handler sets handled[0] to true to have a success reply sent when one is wanted and
        /// OnChannelRequestReply called afterwards.
        /// </summary>
        protected internal abstract void OnChannelRequest(SshChannel channel, string requestName, PacketBuffer2 packet, bool[] handled);

        protected internal abstract void OnChannelRequestReply(SshChannel channel, string requestName, PacketBuffer2 packet);

        protected internal abstract void LogMessage(string message);

        public abstract string ReadVersionLine();

        /// <summary>
        /// Tests to see if the given version string is valid.
        /// </summary>
        public static bool IsValidVersionString(string version)
        {
            return versionPattern.IsMatch(version);
        }

        /// <summary>
        /// Defaults include a rekey threshold of 1073741824 bytes (1 GiB), a 65536-byte inbound
        /// buffer, channel window 1048576 and packet size 32768. outBlockSize stays 0 here, so
        /// ResetSession must run before any packet is written.
        /// </summary>
        public SshTransport(object owner, Socket socket, object context) : base(owner, socket, context)
        {
            options = new SFTPConnector10U.SftpConnection.ConnectionOptions();
            options.settings = new ElementList();
            FailOnBadVersion = true;
            RemoteVersion = null;
            KexAlgorithm = "";
            ServerHostKeyAlgorithm = "";
            channels = new Hashtable();
            LastChannelId = 0;
            MaxWindowSize = 1048576;
            maxPacketSize = 32768;
            sessionState = 0;
            SendLocalKeysAfterRemote = false;
            KexGuessWrong = false;
            options.timeout = 1073741824L;
            options.maxSize = 0L;
            options.useCompression = false;
            LogPacketBytes = true;
            logDebug = false;
            puttyCompatible = true;
            openSshCompatible = true;
            keyExchangeList = SshAlgorithmNames.GetKeyExchangeAlgorithms();
            options.hostKeys = SshAlgorithmNames.GetPublicKeyAlgorithms();
            options.userKeys = SshAlgorithmNames.GetCipherAlgorithms();
            macList = SshAlgorithmNames.GetMacAlgorithms();
            compressionList = SshAlgorithmNames.GetCompressionAlgorithms();
            options.proxy = null;
            DhPrime = null;
            DhGenerator = null;
            DhLocalPublic = null;
            DhPeerPublic = null;
            clientKexValue = null;
            serverKexValue = null;
            PrimeSpare = null;
            WindowSizeSeed = 0;
            MinWindowSize = 1024;
            MaxBufferSize = 8192;
            UseCompression = false;
            exchangeHasher = null;
            ExchangeHash = null;
            SessionId2 = null;
            localVersionString = "";
            remoteVersionString = "";
            clientKexInit = null;
            serverKexInit = null;
            ServerHostKeyBlob = null;
            options.isSecure = false;
            options.keepAlive = false;
            ReceiveGuard = false;
            clientCipherName = null;
            clientCipherKeyIv = null;
            clientCipherKey = null;
            clientMacName = null;
            clientMacKey = null;
            InboundIv = null;
            OutboundIv = null;
            clientCompressionName = null;
            serverCipherName = null;
            serverCipherKeyIv = null;
            serverCipherKey = null;
            serverMacName = null;
            serverMacKey = null;
            serverCompressionName = null;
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
            inMac = SessionBase.emptyBytes;
            InMacIndex = 0;
            outSequence = 0;
            inSequence = 0;
            Listener = null;
            compressBuffer = SessionBase.emptyBytes;
            options.verbose = false;
            inflater = null;
            options.salt = SessionBase.emptyBytes;
            inflaterHeaderRead = false;
            expectRawSignature = false;
            useBugCompatibleHmac = false;
            Rekeying = false;
            options.strictHostCheck = true;
            IgnoreInvalidPackets = false;
            SetReady(true);
            SetAutoJapanese(false);
            SetImportance(65536);
            SetAcceptData(false);
            SetTcpNoDelay(true);
            SetTimeout(60);
            // Runs after every default is set, so an override can change any of them.
            OnInitialized();
        }

        public string Reset()
        {
            // Returns the remote host and changes no state.
            return GetRemoteHost();
        }

        /// <summary>
        /// Gets a string that names the supported compression algorithms.
        /// </summary>
        public string GetCompressionAlgorithms()
        {
            return string.Join(",", compressionList);
        }

        /// <summary>
        /// Gets a string that names the supported encryption algorithms.
        /// </summary>
        public string GetClientEncryption()
        {
            return string.Join(",", options.userKeys);
        }

        /// <summary>
        /// Gets a string that names the supported key exchange algorithms.
        /// </summary>
        public string GetKeyExchangeAlgorithms()
        {
            return string.Join(",", keyExchangeList);
        }

        /// <summary>
        /// Gets a string that names the supported Mac algorithms.
        /// </summary>
        public string GetRecordFile()
        {
            return string.Join(",", macList);
        }

        // The algorithm lists under the names the SSH components' wrappers (SshSession,
        // SshConnection, the SFTP clients) read and set them by: compression, key exchange, MAC.
        public new string GetEncryptionType() { return GetCompressionAlgorithms(); }
        public new string GetAttachments() { return GetKeyExchangeAlgorithms(); }
        public new void StringToString(string value) { SetKeyExchangeAlgorithms(value); }
        public new string GetTimeoutValue() { return GetRecordFile(); }
        public void SetMacList(string value) { SetMacAlgorithms(value); }

        /// <summary>
        /// Gets a string that names the supported server key algorithms.
        /// </summary>
        public string GetHostKeyAlgorithms()
        {
            return string.Join(",", options.hostKeys);
        }

        public string GetRemoteVersion()
        {
            return RemoteVersion;
        }

        public Hashtable GetChannels()
        {
            return channels;
        }

        /// <summary>
        /// Reads the packet-logging switch that LogPacket checks, kept in options.useCompression.
        /// </summary>
        public bool GetLogPackets()
        {
            return options.useCompression;
        }

        /// <summary>
        /// Passes the value to SetHeaderText; nothing is read or returned.
        /// </summary>
        public void GetConfigValue(string value)
        {
            SetHeaderText(value);
        }

        public void SetIntSetting(int value)
        {
            // Passes the value to SetRemotePort.
            SetRemotePort(value);
        }

        public void SetCompressionList(string value)
        {
            SetCompressionList(EncodingHelper.SplitTextSimple(value, ",", true));
        }

        /// <summary>
        /// Parses a comma-separated list and replaces the encryption list used for both directions.
        /// </summary>
        public void SetCulture(string value)
        {
            SetEncryptionList(EncodingHelper.SplitTextSimple(value, ",", true));
        }

        public void SetKeyExchangeAlgorithms(string value)
        {
            SetKeyExchangeList(EncodingHelper.SplitTextSimple(value, ",", true));
        }

        public void SetMacAlgorithms(string value)
        {
            SetMacList(EncodingHelper.SplitTextSimple(value, ",", true));
        }

        public void SetHostKeyAlgorithms(string value)
        {
            SetHostKeyArray(EncodingHelper.SplitTextSimple(value, ",", true));
        }

        /// <summary>
        /// Each array setter stores the result of the matching SshAlgorithmNames filter, not the
        /// array passed in.
        /// </summary>
        public void SetCompressionList(string[] values)
        {
            compressionList = SshAlgorithmNames.FilterCompressionAlgorithms(values);
        }

        public void SetEncryptionList(string[] values)
        {
            options.userKeys = SshAlgorithmNames.FilterCipherAlgorithms(values);
        }

        public void SetKeyExchangeList(string[] values)
        {
            keyExchangeList = SshAlgorithmNames.FilterKeyExchangeAlgorithms(values);
        }

        public void SetMacList(string[] values)
        {
            macList = SshAlgorithmNames.FilterMacAlgorithms(values);
        }

        public void SetHostKeyArray(string[] values)
        {
            options.hostKeys = SshAlgorithmNames.FilterPublicKeyAlgorithms(values);
        }

        /// <summary>
        /// Sets the RSA/DSA SSH CertificateRecord.
        /// </summary>
        public void SetHostKey(CertificateRecord certificate)
        {
            // null is accepted and clears the local key; a certificate without a private key
            // throws 223, because SignData signs with it.
            if (!(certificate == null || certificate.HasPrivateKey()))
            {
                throw new ConnectionException(223, "SSHCert must have a private key.");
            }
            options.proxy = certificate;
        }

        public void SetRemoteVersion(string value)
        {
            if (!IsValidVersionString(value))
            {
                throw new ConnectionException(1002, "Unrecognized remote SSH version string format: " + value);
            }
            RemoteVersion = value;
        }

        /// <summary>
        /// Handles one named setting: a query returns the current value as text, a set applies the
        /// value and returns an empty string, and unknown names go to the base class. Booleans
        /// render through string concatenation, so they read True or False.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet entry)
        {
            // Querying X returns the local DH value in hex; setting it parses hex into SetDhKey,
            // which computes and sends the DH init value at once.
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
                // A threshold of zero or less turns off byte-count rekeying in OnDataReceived.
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
                RunKeyExchange();
            }
            else if (entry.IsNamed("SSHEncryptionAlgorithms"))
            {
                if (entry.IsQuery())
                {
                    return GetClientEncryption();
                }
                SetCulture(entry.GetValue());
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
                SetCompressionList(entry.GetValue());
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
                return GetRemoteAddress();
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
                return base.ApplyConfigProperty(entry);
            }
            return "";
        }

        /// <summary>
        ///  Converts bytes to a string.
        /// </summary>
        public string ToHex(byte[] data)
        {
            // Produces hex text from the bytes through FileUtils.BytesToHex, decoded to a string.
            return EncodingHelper.DecodeBytesToText(FileUtils.BytesToHex(data, true));
        }

        /// <summary>
        ///  Converts a string to bytes.
        /// </summary>
        public byte[] FromHex(string text)
        {
            return HexToBytes(text);
        }

        /// <summary>
        /// Reads two hex digits per byte, so "0aff" gives {10, 255}; an odd trailing digit is
        /// dropped by the integer halving, and a non-hex pair throws from Convert.ToByte.
        /// </summary>
        private static byte[] HexToBytes(string text)
        {
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return data;
        }

        public void SendData(string channelId, byte[] data)
        {
            // An unknown id throws 1021 from GetChannel before anything is sent.
            SendChannelData(GetChannel(channelId), data, 0, data.Length);
        }

        /// <summary>
        /// Same as SendData but takes the channel object directly.
        /// </summary>
        protected internal void c(SshChannel channel, byte[] data)
        {
            SendChannelData(channel, data, 0, data.Length);
        }

        /// <summary>Sends the bytes on the channel with the given id.</summary>
        public void A(string channelId, byte[] data)
        {
            SendChannelData(GetChannel(channelId), data, 0, data.Length);
        }

        protected internal void CloseChannelById(string channelId)
        {
            // An unknown id throws 1021 from GetChannel.
            CloseChannel(GetChannel(channelId));
        }

        protected internal void q(SshChannel channel, byte[] data, int offset, int count)
        {
            SendChannelData(channel, data, offset, count);
        }

        public bool GetOpenSshCompatible()
        {
            return openSshCompatible;
        }

        protected internal new string[] GenerateKeyParameters()
        {
            return options.hostKeys;
        }

        public CertificateRecord GetHostKey()
        {
            return options.proxy;
        }

        public int ReadIntSetting()
        {
            return GetRemotePort();
        }

        protected internal SshChannel OpenDirectChannel(string host, int port, string originatorHost, int originatorPort)
        {
            // The argument order must match what SendChannelOpen reads: host, port, originator
            // host, originator port.
            return OpenChannelWithData("direct-tcpip", new object[] { host, port, originatorHost, originatorPort });
        }

        /// <summary>
        ///  Creates a new SSH packet of the given message type.
        /// </summary>
        public static PacketBuffer2 CreatePacket(byte messageType)
        {
            PacketBuffer2 packet = new PacketBuffer2();
            packet.WriteInt32(0);
            packet.WriteByte(0);
            packet.PutByte(messageType);
            return packet;
        }

        protected internal virtual void OnInitialized()
        {
        }

        protected internal void SendPacket(PacketBuffer2 packet)
        {
            WritePacket(packet, false);
        }

        protected internal virtual bool IsKexComplete()
        {
            // State 4 means the new keys are active; WritePacket waits on this for every non-kex
            // packet.
            return sessionState == 4;
        }

        /// <summary>
        /// Builds and sends one binary packet: it optionally deflates the payload, pads to a block
        /// multiple with random bytes, MACs the sequence number and plaintext, encrypts and sends.
        /// options.isSecure lets one writer through at a time, and non-kex packets also wait for
        /// key exchange to finish.
        /// </summary>
        protected internal void WritePacket(PacketBuffer2 packet, bool keyExchange)
        {
            lock (syncObject)
            {
                // Waits out any other writer; the flag is cleared and waiters pulsed after the
                // send or on failure.
                while (options.isSecure)
                {
                    WaitRemaining();
                }
                // Key exchange packets skip this wait, since KEXINIT and the DH messages are what
                // bring sessionState to 4.
                if (!keyExchange)
                {
                    while (!IsKexComplete())
                    {
                        WaitRemaining();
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
                    // The header bytes go out once per compression context; SetClientKeys and
                    // ResetReceiveState clear options.verbose so a new context writes them again.
                    if (!options.verbose)
                    {
                        UtilityHelpers.CopyArray(zlibHeader, 0, compressBuffer, 0, zlibHeader.Length);
                        compressed += zlibHeader.Length;
                        options.verbose = true;
                    }
                    // Compresses the payload only, starting after the 5 reserved header bytes.
                    Listener.SetInputRange(packet.GetRawBuffer(), 5, length - 5);
                    // Calls SetStateCompleted before each read and reads encoder output until
                    // IsInitial reports true, then takes one more read; the compressed size
                    // replaces the plaintext size.
                    do
                    {
                        Listener.SetStateCompleted();
                        compressed += Listener.ReadBytes(compressBuffer, compressed, compressBuffer.Length - compressed);
                    } while (!Listener.IsInitial());
                    compressed += Listener.ReadBytes(compressBuffer, compressed, compressBuffer.Length - compressed);
                    length = 5 + compressed;
                }
                // Covers length field, padding byte, payload and padding, at least 16 bytes,
                // rounded up to outBlockSize; the +4 keeps padding at 4 or more. Example: length
                // 25 gives max(29, 16) = 29, rounded to 32 with block 8, so padding is 7.
                total = (Math.Max(length + 4, 16) + outBlockSize - 1) / outBlockSize * outBlockSize;
                padding = total - length;
                buffer = new byte[total + OutMacLength];
                // The length field counts everything after itself, so total minus 4; the MAC is
                // outside it.
                EncodingHelper.WriteBigEndian((long)(total - 4), buffer, 0, 4);
                buffer[4] = (byte)padding;
                if (Listener != null)
                {
                    UtilityHelpers.CopyArray(compressBuffer, 0, buffer, 5, length - 5);
                }
                else
                {
                    packet.CopyOut(5, length - 5, buffer, 5);
                }
                // Fills the padding region after the payload with random bytes.
                CryptoHelper.FillRandomRange(buffer, total - padding, padding);
                // The MAC covers the 4-byte sequence number and the whole unencrypted packet; only
                // the first OutMacLength bytes of the hash are appended, which truncates for -96
                // MACs.
                if (options.hashAlgorithm != null)
                {
                    options.hashAlgorithm.Initialize();
                    byte[] sequence = EncodingHelper.EncodeIntBytes(outSequence, 4);
                    options.hashAlgorithm.TransformBlock(sequence, 0, sequence.Length, sequence, 0);
                    options.hashAlgorithm.TransformBlock(buffer, 0, total, buffer, 0);
                    options.hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
                    UtilityHelpers.CopyArray(CryptoHelper.GetHashValue(options.hashAlgorithm), 0, buffer, total, OutMacLength);
                }
                if (outboundTransform != null)
                {
                    // Encrypts in place; DecryptBlock serves both directions, calling the
                    // transform directly for CBC or XORing a counter keystream when OutboundIv is
                    // set.
                    DecryptBlock(outboundTransform, OutboundIv, buffer, 0, total, buffer, 0);
                }
            }
            catch (Exception ex)
            {
                // On an encoding failure the connection is dropped, the writer flag cleared and
                // waiters woken before rethrowing 1014, so blocked writers can see the disconnect.
                string message = "Error encrypting packet: " + ConnectionException.GetExceptionText(ex);
                try
                {
                    ChangeConnection(false, false);
                }
                finally
                {
                    lock (syncObject)
                    {
                        options.isSecure = false;
                        Monitor.PulseAll(syncObject);
                    }
                }
                throw new ConnectionException(ex, 1014, message);
            }
            lock (syncObject)
            {
                try
                {
                    Send(buffer, 0, total + OutMacLength);
                }
                catch (Exception ex)
                {
                    // A send failure also drops the connection and clears the writer flag before
                    // rethrowing 1000.
                    try
                    {
                        ChangeConnection(false, false);
                    }
                    finally
                    {
                        options.isSecure = false;
                    }
                    string message = "Error options.isSecure packet: " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(ex, 1000, message);
                }
                // The sequence number advances only after a successful send, keeping it in step
                // with the count the peer keeps for its MAC checks.
                outSequence++;
                options.isSecure = false;
                // Bytes sent under active keys add to the rekey counter, which is reset when new
                // keys take effect; the threshold itself is checked only in OnDataReceived.
                if (sessionState == 4)
                {
                    options.maxSize += total;
                }
                Monitor.PulseAll(syncObject);
            }
        }

        /// <summary>
        /// Waits for any write in progress and any reply wait to finish before closing;
        /// ReceiveGuard lets a nested call skip the wait, then the guard is cleared and waiters
        /// woken.
        /// </summary>
        internal override void AbortInternal()
        {
            if (!IsConnected())
            {
                return;
            }
            lock (syncObject)
            {
                if (!ReceiveGuard)
                {
                    ReceiveGuard = true;
                    while (options.isSecure || options.keepAlive)
                    {
                        WaitRemaining();
                    }
                }
                base.AbortInternal();
                ReceiveGuard = false;
                Monitor.PulseAll(syncObject);
            }
        }

        /// <summary>
        /// Takes the oldest queued packet that HandleMessage did not consume, waiting while the
        /// queue is empty; a disconnect during the wait throws 1001. The finally removes the entry
        /// after the return value has been read.
        /// </summary>
        protected internal PacketBuffer2 ReceivePacket()
        {
            lock (syncObject)
            {
                while (options.settings.GetCount() == 0)
                {
                    WaitRemaining();
                    if (!IsConnected())
                    {
                        throw new ConnectionException(1001, "Encountered error while waiting for packet: remote end disconnected.");
                    }
                }
                try
                {
                    return (PacketBuffer2)options.settings[0];
                }
                finally
                {
                    options.settings.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Unless expectRawSignature is set, the blob holds an algorithm name and then a
        /// length-prefixed signature; an empty expected algorithm skips the name check.
        /// Verification uses only the certificate's public key and SHA1.
        /// </summary>
        protected internal bool VerifySignature(CertificateRecord certificate, string algorithm, byte[] signatureBlob, byte[] data)
        {
            PacketBuffer2 reader = new PacketBuffer2(signatureBlob);
            byte[] signature = null;
            if (expectRawSignature)
            {
                signature = signatureBlob;
            }
            else
            {
                string found = reader.ReadStringValue();
                if (!(algorithm.Length <= 0 || string.Equals(algorithm, found)))
                {
                    throw new ConnectionException(1010, string.Concat(new string[]
                    {
                        "Cannot verify signature: found public key algorithm \"",
                        found,
                        "\" while parsing signature blob; expected \"",
                        algorithm,
                        "\"."
                    }));
                }
                signature = reader.ReadFrame();
            }
            object parameters = GetKeyParameters(certificate, true);
            return CryptoHelper.VerifyData(parameters, signature, data, "SHA1");
        }

        /// <summary>
        /// Key kind 1 builds RSA parameters and every other kind builds DSA; publicOnly passes null
        /// for the private parts.
        /// </summary>
        protected internal static object GetKeyParameters(CertificateRecord certificate, bool publicOnly)
        {
            if (certificate.GetKeyKind() == 1)
            {
                return CryptoKeyCodec.BuildRsaParameters(publicOnly ? null : (IRsaPrivateKeyParts)certificate.GetPrivateKey(), (IRsaPublicKeyParts)certificate.GetPublicKey());
                }
            return CryptoKeyCodec.BuildDsaParameters(publicOnly ? null : (IDsaPrivateKeyParts)certificate.GetPrivateKey(), (IDsaPublicKeyParts)certificate.GetPublicKey());
        }

        /// <summary>
        /// Signs with the local certificate's private key and SHA1, then appends an outer length,
        /// the key type string and the length-prefixed signature. If software signing throws a
        /// CryptographicException and platform security is on, it retries through the certificate's
        /// native handle when one is present; a failure there rethrows the first exception.
        /// </summary>
        protected internal void SignData(PacketBuffer2 packet, byte[] data)
        {
            try
            {
                byte[] signature = null;
                object parameters = null;
                try
                {
                    parameters = GetKeyParameters(options.proxy, false);
                    signature = CryptoHelper.SignData(parameters, data, "SHA1");
                }
                catch (CryptographicException ex)
                {
                    CryptographicException error = ex;
                    if (SessionBase.usePlatformSecurity)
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
                // The type name follows the parameters built: RSAParameters gives ssh-rsa,
                // anything else ssh-dss.
                if (parameters is RSAParameters)
                {
                    keyType = "ssh-rsa";
                }
                else
                {
                    keyType = "ssh-dss";
                }
                // Outer length is two 4-byte prefixes plus both contents: a 7-byte name and a
                // 128-byte signature give 143.
                packet.WriteInt32(keyType.Length + signature.Length + 8);
                packet.WriteString(keyType);
                packet.WriteFrame(signature);
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(1013, "Cannot sign data: " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// Splits the data into channel data messages, each limited by the remaining peer window
        /// and by GetChannelFlags minus 48. Example: 100000 bytes, flags value 32768 and a large
        /// window send chunks of 32720. While the window is 0 it waits outside the lock and throws
        /// 1001 if the connection or channel closes.
        /// </summary>
        protected internal virtual void SendChannelData(SshChannel channel, byte[] data, int offset, int count)
        {
            int sent = 0;
            int chunk = 0;
            while (sent < count)
            {
                while (channel.GetBytesRemaining() == 0L)
                {
                    WaitRemaining();
                    if (!(IsConnected() && !channel.IsClosed()))
                    {
                        throw new ConnectionException(1001, "Cannot send channel data: remote end disconnected before adjusting window.");
                    }
                }
                lock (syncObject)
                {
                    chunk = Math.Min(count - sent, channel.GetChannelFlags() - 48);
                    chunk = (int)Math.Min((long)chunk, channel.GetBytesRemaining());
                    // Type 94 is channel data; the recipient is the peer's id for this channel.
                    PacketBuffer2 message = CreatePacket(94);
                    message.WriteInt32(channel.GetRemoteId());
                    message.WriteLengthPrefixed(data, offset + sent, chunk);
                    SendPacket(message);
                    // The window is charged only for the data bytes in this chunk.
                    channel.ConsumeBytes(chunk);
                    sent += chunk;
                }
            }
        }

        /// <summary>
        /// Reads queued packets until one has a type in messageTypes and returns it; packets of
        /// other types go through HandleMessage. An empty array accepts the first packet.
        /// options.keepAlive marks the wait for AbortInternal and is cleared in the finally with a
        /// pulse.
        /// </summary>
        protected internal PacketBuffer2 WaitForReply(byte[] messageTypes)
        {
            options.keepAlive = true;
            PacketBuffer2 packet = null;
            lock (syncObject)
            {
                try
                {
                    while (options.keepAlive)
                    {
                        packet = ReceivePacket();
                        if (packet != null)
                        {
                            // keepAlive also means not yet matched: it turns false at the first
                            // matching type and ends the scan.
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
                                HandleMessage(packet);
                            }
                        }
                    }
                }
                finally
                {
                    options.keepAlive = false;
                    Monitor.PulseAll(syncObject);
                }
            }
            return packet;
        }

        protected internal PacketBuffer2 SendRequest(PacketBuffer2 packet, byte replyType)
        {
            return SendAndWaitFor(packet, new byte[] { replyType });
        }

        /// <summary>
        /// Sends the packet, then returns the first reply whose type is in replyTypes.
        /// </summary>
        protected internal PacketBuffer2 SendAndWaitFor(PacketBuffer2 packet, byte[] replyTypes)
        {
            PacketBuffer2 reply;
            lock (syncObject)
            {
                SendPacket(packet);
                reply = WaitForReply(replyTypes);
            }
            return reply;
        }

        /// <summary>
        /// Starts a fresh session: it re-filters the lists, clears counters, crypto and compression
        /// state, channels and the packet queue, then runs the version exchange and a full key
        /// exchange and returns once sessionState is 4.
        /// </summary>
        protected internal virtual void ResetSession()
        {
            keyExchangeList = SshAlgorithmNames.FilterKeyExchangeAlgorithms(keyExchangeList);
            options.hostKeys = SshAlgorithmNames.FilterPublicKeyAlgorithms(options.hostKeys);
            options.userKeys = SshAlgorithmNames.FilterCipherAlgorithms(options.userKeys);
            macList = SshAlgorithmNames.FilterMacAlgorithms(macList);
            compressionList = SshAlgorithmNames.FilterCompressionAlgorithms(compressionList);
            outSequence = 0;
            inSequence = 0;
            outboundTransform = null;
            inboundTransform = null;
            options.hashAlgorithm = null;
            InboundMac = null;
            OutMacLength = 0;
            inMacLength = 0;
            InMacIndex = 0;
            compressBuffer = SessionBase.emptyBytes;
            options.salt = SessionBase.emptyBytes;
            inMac = SessionBase.emptyBytes;
            Listener = null;
            inflater = null;
            options.verbose = false;
            inflaterHeaderRead = false;
            IsRunning = 0;
            inPacketLength = 0;
            options.retryCount = 0;
            inDecrypted = 0;
            // Block size 8 applies until keys are active; WritePacket divides by outBlockSize and
            // OnDataReceived reads InBlockSize bytes before the length.
            outBlockSize = 8;
            InBlockSize = 8;
            DhPrime = null;
            DhGenerator = null;
            DhLocalPublic = null;
            clientKexValue = null;
            serverKexValue = null;
            DhPeerPublic = null;
            exchangeHasher = null;
            ExchangeHash = null;
            SessionId2 = null;
            localVersionString = "";
            remoteVersionString = "";
            clientKexInit = null;
            serverKexInit = null;
            ServerHostKeyBlob = null;
            LastChannelId = 0;
            channels.Clear();
            options.settings.Clear();
            BeginTimeout();
            NegotiateVersion();
            RunKeyExchange();
        }

        /// <summary>
        /// Sends our version, then reads lines with ReadCount(1024) until an SSH- line passes the
        /// pattern. Lines not starting with SSH- collect with CRLF until 65536 characters have been
        /// read; past that every line is checked as a version line.
        /// </summary>
        protected internal void NegotiateVersion()
        {
            SendLocalVersion(RemoteVersion);
            LogMessage("Sending local version: \"" + RemoteVersion + "\".");
            SetDate(RemoteVersion);
            // These reader settings hold only for the version exchange and are switched back at
            // the end, before binary packets arrive.
            SetEol(SessionBase.crLfBytes);
            SetOverwriteFlag(true);
            string line = null;
            string received = "";
            while (true)
            {
                line = ReadCount(1024);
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
                    ConnectionException error = new ConnectionException(1002, "Unrecognized remote SSH version string format: " + line);
                    if (FailOnBadVersion)
                    {
                        throw error;
                    }
                    // With FailOnBadVersion off, the bad line is reported and the loop keeps
                    // reading; that line stays in the collected text.
                    ReportResult(error);
                }
            }
            LogMessage("Read remote version string: \"" + line + "\".");
            // The peer's whole text is passed on, banner lines included; StripVersionPrefix
            // removes them before hashing.
            ReceiveRemoteVersion(received);
            SetOverwriteFlag(false);
            SetEol(SessionBase.emptyBytes);
        }

        /// <summary>
        /// Builds KEXINIT: 16 zero bytes, then the kex and host key lists, and the same cipher, MAC
        /// and compression lists for both directions, two empty language lists, a false guess flag
        /// and an empty frame.
        /// </summary>
        protected internal void SendAlgorithmList()
        {
            LogMessage("Preparing algorithm negotiation.");
            PacketBuffer2 message = CreatePacket(20);
            message.WriteZeros(16);
            message.WriteString(string.Join(",", keyExchangeList));
            message.WriteString(string.Join(",", options.hostKeys));
            message.WriteString(string.Join(",", options.userKeys));
            message.WriteString(string.Join(",", options.userKeys));
            message.WriteString(string.Join(",", macList));
            message.WriteString(string.Join(",", macList));
            message.WriteString(string.Join(",", compressionList));
            message.WriteString(string.Join(",", compressionList));
            message.WriteString("");
            message.WriteString("");
            message.WriteBool(false);
            message.WriteFrame(SessionBase.emptyBytes);
            // The payload from the type byte onward is handed over for the exchange hash before
            // the packet is sent.
            SetExchangeHash(message.SliceFrom(5));
            // Resets to 0 both for the first exchange and when answering or starting a rekey.
            sessionState = 0;
            LogMessage("Sending local enabled algorithm list.");
            WritePacket(message, true);
        }

        public void SetSessionId(byte[] blob)
        {
            ServerHostKeyBlob = blob;
        }

        public BigNumber GetClientKexValue()
        {
            return clientKexValue;
        }

        /// <summary>
        /// Parses hex and passes it to SetDhKey, which computes and sends the DH init value.
        /// </summary>
        public void SetServerPublicValue(string value)
        {
            SetDhKey(new BigNumber(value, 16));
        }

        public string GetClientPublicValueHex()
        {
            return DhLocalPublic != null ? ToHex(DhLocalPublic.ToByteArray()) : "";
        }

        /// <summary>
        /// For group1 and group14 it sets the fixed prime, generator 2, SHA1 and a random value of
        /// 1024 or 2048 bits (128 or 256 bytes), then SetDhKey sends the result. For other names
        /// nothing is set here, so DhPrime, DhGenerator and exchangeHasher must already be set.
        /// </summary>
        public void InitDhGroup()
        {
            int bits = 0;
            try
            {
                if (string.Equals(KexAlgorithm, SshAlgorithmNames.DiffieHellmanGroup1Sha1Kex))
                {
                    DhPrime = new BigNumber(SshAlgorithmNames.DhGroup1Prime, 16);
                    DhGenerator = new BigNumber("2", 10);
                    bits = 1024;
                    exchangeHasher = CryptoHelper.CreateHashAlgorithm("SHA1");
                }
                else if (string.Equals(KexAlgorithm, SshAlgorithmNames.DiffieHellmanGroup14Sha1Kex))
                {
                    DhPrime = new BigNumber(SshAlgorithmNames.DhGroup14Prime, 16);
                    DhGenerator = new BigNumber("2", 10);
                    bits = 2048;
                    exchangeHasher = CryptoHelper.CreateHashAlgorithm("SHA1");
                }
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(1006, "Cannot generate X: " + ConnectionException.GetExceptionText(ex));
            }
            SetDhKey(new BigNumber(CryptoHelper.GenerateRandomBytes(bits / 8)));
        }

        /// <summary>
        /// Stores the value, then passes DhGenerator to the power of it modulo DhPrime to
        /// SendDhInit.
        /// </summary>
        public void SetDhKey(BigNumber value)
        {
            DhLocalPublic = value;
            SendDhInit(DhGenerator.ModPow(DhLocalPublic, DhPrime));
        }

        /// <summary>
        /// Reads fields in the order SendAlgorithmList writes them, after the type byte consumed in
        /// OnDataReceived: 16 bytes skipped, then kex, host key, two cipher, two MAC and two
        /// compression lists, with the two language lists discarded. Each choice goes through
        /// ChooseAlgorithm, which throws 1003 when nothing matches.
        /// </summary>
        protected internal virtual void ReadAlgorithmList(PacketBuffer2 packet)
        {
            LogMessage("Reading remote enabled algorithm list.");
            SetServerKexInit(packet.ToArray());
            packet.ReadBytes(16);
            string[] remoteKeyExchange = packet.ReadStringValue().Split(',');
            string[] remoteHostKeys = packet.ReadStringValue().Split(',');
            KexAlgorithm = ChooseAlgorithm(keyExchangeList, remoteKeyExchange, "key exchange");
            ServerHostKeyAlgorithm = ChooseAlgorithm(options.hostKeys, remoteHostKeys, "server host key");
            clientCipherName = ChooseAlgorithm(options.userKeys, packet.ReadStringValue().Split(','), "client encryption");
            serverCipherName = ChooseAlgorithm(options.userKeys, packet.ReadStringValue().Split(','), "server encryption");
            clientMacName = ChooseAlgorithm(macList, packet.ReadStringValue().Split(','), "client MAC");
            serverMacName = ChooseAlgorithm(macList, packet.ReadStringValue().Split(','), "server MAC");
            clientCompressionName = ChooseAlgorithm(compressionList, packet.ReadStringValue().Split(','), "client compression");
            serverCompressionName = ChooseAlgorithm(compressionList, packet.ReadStringValue().Split(','), "server compression");
            packet.ReadStringValue();
            packet.ReadStringValue();
            KexGuessWrong = false;
            // If the peer says a guessed kex packet follows, the guess counts as right only when
            // both its first kex and first host key names match the negotiated ones, ignoring
            // case.
            bool firstKexFollows = packet.ReadBool();
            if (firstKexFollows)
            {
                if (!(EncodingHelper.EqualsIgnoreCaseText(KexAlgorithm, remoteKeyExchange[0]) && EncodingHelper.EqualsIgnoreCaseText(ServerHostKeyAlgorithm, remoteHostKeys[0])))
                {
                    KexGuessWrong = true;
                }
            }
            LogMessage("Algorithm negotiation complete.");
        }

        public void SetSendLocalKeysAfterRemote(bool value)
        {
            SendLocalKeysAfterRemote = value;
        }

        public bool GetSendLocalKeysAfterRemote()
        {
            return SendLocalKeysAfterRemote;
        }

        /// <summary>
        /// Bytes counted in options.maxSize before OnDataReceived starts a renegotiation; zero or
        /// less turns it off.
        /// </summary>
        public void SetRekeyThreshold(long value)
        {
            options.timeout = value;
        }

        public long GetRekeyThreshold()
        {
            return options.timeout;
        }

        /// <summary>
        /// Sends KEXINIT, turns on data reception and waits until sessionState reaches 4, throwing
        /// 1001 on disconnect; the rest of the exchange is driven by HandleMessage on the receive
        /// path.
        /// </summary>
        protected internal void RunKeyExchange()
        {
            lock (syncObject)
            {
                LogMessage("Beginning key exchange.");
                SendAlgorithmList();
                SetAcceptData(true);
                while (sessionState != 4)
                {
                    if (!IsConnected())
                    {
                        throw new ConnectionException(1001, "Other end disconnected during key negotiation.");
                    }
                    WaitRemaining();
                }
            }
        }

        /// <summary>
        /// Drops any text before the first SSH-, ignoring case, so "hello\r\nSSH-2.0-x" becomes
        /// "SSH-2.0-x"; a string with SSH- at the start or without it comes back unchanged.
        /// </summary>
        private string StripVersionPrefix(string version)
        {
            int index = version.ToUpper().IndexOf("SSH-");
            if (index > 0)
            {
                return version.Substring(index);
            }
            return version;
        }

        /// <summary>
        /// Hashes, in this order, both version strings, both KEXINIT payloads and the host key
        /// blob, then for group exchange the size values, prime and generator, followed by
        /// clientKexValue, serverKexValue and DhPeerPublic. The peer hashes the same fields, so the
        /// order cannot change. The first result becomes SessionId2.
        /// </summary>
        protected internal void ComputeExchangeHash()
        {
            ResetExchangeState();
            PacketBuffer2 buffer = new PacketBuffer2();
            buffer.WriteString(StripVersionPrefix(localVersionString));
            buffer.WriteString(StripVersionPrefix(remoteVersionString));
            buffer.WriteFrame(clientKexInit);
            buffer.WriteFrame(serverKexInit);
            buffer.WriteFrame(ServerHostKeyBlob);
            if (SshAlgorithmNames.IsGroupExchangeKex(KexAlgorithm))
            {
                if (!UseCompression)
                {
                    buffer.WriteInt32(MinWindowSize);
                }
                buffer.WriteInt32(WindowSizeSeed);
                if (!UseCompression)
                {
                    buffer.WriteInt32(MaxBufferSize);
                }
                buffer.WriteFrame(DhPrime.ToByteArray());
                buffer.WriteFrame(DhGenerator.ToByteArray());
                buffer.WriteFrame(clientKexValue.ToByteArray());
                buffer.WriteFrame(serverKexValue.ToByteArray());
                buffer.WriteFrame(DhPeerPublic.ToByteArray());
            }
            else
            {
                buffer.WriteFrame(clientKexValue.ToByteArray());
                buffer.WriteFrame(serverKexValue.ToByteArray());
                buffer.WriteFrame(DhPeerPublic.ToByteArray());
            }
            try
            {
                ExchangeHash = exchangeHasher.ComputeHash(buffer.ToArray());
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(1011, "Failed to generate exchange hash: " + ConnectionException.GetExceptionText(ex));
            }
            if (SessionId2 == null)
            {
                SessionId2 = ExchangeHash;
            }
        }

        /// <summary>
        /// Computes the hash on first use; later calls return the stored value until ExchangeHash
        /// is cleared.
        /// </summary>
        public byte[] GetExchangeHash()
        {
            if (ExchangeHash == null)
            {
                ComputeExchangeHash();
            }
            return ExchangeHash;
        }

        public byte[] GetSessionHash()
        {
            if (SessionId2 == null)
            {
                ComputeExchangeHash();
            }
            return SessionId2;
        }

        /// <summary>
        /// Derives six values with letters A to F. A and B are sized by GetIvSize and stored in the
        /// CipherKey fields, C and D by GetKeySize into the CipherKeyIv fields, E and F by the MAC
        /// size, for client and server in turn.
        /// </summary>
        protected internal void SetupCipherKeys()
        {
            clientCipherKey = DeriveKey('A', CipherSizeResolver.GetIvSize(clientCipherName));
            clientCipherKeyIv = DeriveKey('C', CipherSizeResolver.GetKeySize(clientCipherName));
            clientMacKey = DeriveKey('E', CipherSizeResolver.GetMacSize(clientMacName, useBugCompatibleHmac));
            serverCipherKey = DeriveKey('B', CipherSizeResolver.GetIvSize(serverCipherName));
            serverCipherKeyIv = DeriveKey('D', CipherSizeResolver.GetKeySize(serverCipherName));
            serverMacKey = DeriveKey('F', CipherSizeResolver.GetMacSize(serverMacName, useBugCompatibleHmac));
        }

        /// <summary>
        /// The first block hashes the mpint secret, exchange hash, letter and session id; each
        /// further block hashes the secret, exchange hash and all key bytes so far, until the
        /// length is filled. Example: SHA1 (20 bytes) and length 32 take two hashes, copying 20 and
        /// then 12 bytes.
        /// </summary>
        public byte[] DeriveKey(char letter, int length)
        {
            try
            {
                byte[] key = new byte[length];
                byte[] hash = GetExchangeHash();
                byte[] secret = DhPeerPublic.ToByteArray();
                PacketBuffer2 buffer = new PacketBuffer2();
                buffer.WriteFrame(secret);
                buffer.AppendBytes(hash);
                buffer.PutByte((byte)letter);
                buffer.AppendBytes(SessionId2);
                byte[] digest = exchangeHasher.ComputeHash(buffer.ToArray());
                int filled = Math.Min(digest.Length, length);
                UtilityHelpers.CopyArray(digest, 0, key, 0, filled);
                while (filled < key.Length)
                {
                    buffer = new PacketBuffer2();
                    buffer.WriteFrame(secret);
                    buffer.AppendBytes(hash);
                    buffer.AppendRange(key, 0, filled);
                    digest = exchangeHasher.ComputeHash(buffer.ToArray());
                    UtilityHelpers.CopyArray(digest, 0, key, filled, Math.Min(length - filled, digest.Length));
                    // filled may pass length on the last round; the loop only needs it to reach
                    // length.
                    filled += digest.Length;
                }
                return key;
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(1012, "Failed to calculate key '" + letter + "': " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// Joins the first two dash-separated parts: "hmac-sha1" gives "hmacsha1" and "hmac-md5-96"
        /// gives "hmacmd5". For hmac-sha2, a third part of 256 or none gives hmacsha256, any other
        /// third part gives hmacsha plus it, as "hmac-sha2-512" gives "hmacsha512". A name with one
        /// part throws in string.Join.
        /// </summary>
        private static string GetHmacName(string macAlgorithm)
        {
            string[] parts = macAlgorithm.Split('-');
            string name = string.Join("", parts, 0, 2);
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

        /// <summary>
        /// Installs outbound state: the cipher (direction 1) and its block size, a 1536-byte
        /// keystream discard for arcfour128 and arcfour256, the MAC with its length in bytes, and
        /// deflate when compression is zlib. Exceptions from the discard are swallowed.
        /// </summary>
        protected internal void SetClientKeys(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression)
        {
            try
            {
                OutboundIv = null;
                outboundTransform = CreateCipher(cipher, 1, key, iv);
                outBlockSize = CryptoHelper.GetInputBlockSize(outboundTransform);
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
                    options.hashAlgorithm = (KeyedHashAlgorithm)CryptoHelper.CreateKeyedHashAlgorithm(GetHmacName(mac));
                    CryptoHelper.SetHashKey(options.hashAlgorithm, macKey);
                    OutMacLength = CryptoHelper.GetHashSize(options.hashAlgorithm);
                    if (mac.IndexOf("-96") > -1)
                    {
                        // 96 bits, which the division below turns into 12 bytes; a full SHA1 hash
                        // of 160 bits gives 20.
                        OutMacLength = 96;
                    }
                    OutMacLength /= 8;
                }
                if (string.Equals(compression, "zlib"))
                {
                    Listener = new DeflateEncoder();
                    compressBuffer = new byte[65536];
                }
                else
                {
                    Listener = null;
                    compressBuffer = null;
                }
                // A new compression context writes its header again on the next packet.
                options.verbose = false;
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(1006, "Error calculating encryption keyset: " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// For -ctr names the suffix is removed ("aes128-ctr" becomes "aes128"), an ECB encryptor
        /// is built for either direction and the IV is cloned as the counter, so DecryptBlock XORs
        /// a keystream. Other names use CBC with the IV, and direction 0 gets a decryptor. No
        /// padding is used; FIPS mode rejects -ctr with 702.
        /// </summary>
        protected internal ICryptoTransform CreateCipher(string cipher, int direction, byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = null;
            bool counterMode = false;
            byte[] transformIv = iv;
            if (cipher.EndsWith("-ctr"))
            {
                if (SessionBase.useFipsCompliant)
                {
                    throw new ConnectionException(702, "Could not create symmetric algorithm: " + cipher + ". Not supported in FIPS mode.");
                }
                cipher = cipher.Substring(0, cipher.Length - 4);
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

        /// <summary>
        /// Mirrors SetClientKeys for the inbound side: decryptor, block size, MAC and its length,
        /// the MAC buffer, and the inflater with a 65536-byte output buffer when zlib is chosen.
        /// </summary>
        protected internal void SetServerKeys(string cipher, byte[] iv, byte[] key, string mac, byte[] macKey, string compression)
        {
            try
            {
                InboundIv = null;
                inboundTransform = CreateCipher(cipher, 0, key, iv);
                InBlockSize = CryptoHelper.GetInputBlockSize(inboundTransform);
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
                    InboundMac = CryptoHelper.CreateKeyedHashAlgorithm(GetHmacName(mac));
                    CryptoHelper.SetHashKey(InboundMac, macKey);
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
                    inflater = new DecoderBase();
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
                throw new ConnectionException(1006, "Error calculating decryption keyset: " + ConnectionException.GetExceptionText(ex));
            }
        }

        /// <summary>
        /// With a null counter this is a plain TransformBlock. Otherwise, for each block it
        /// encrypts the counter into keystream, XORs it into the output and increments the counter.
        /// It works in whole blocks, and both callers pass block multiples.
        /// </summary>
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

        /// <summary>
        /// Treats the counter as big-endian 32-bit words and adds 1 to the last word, carrying into
        /// earlier words on overflow. A word at FFFFFFFF becomes 0 and the word before it is
        /// incremented; the loop stops at index 0, so bytes 0 to 3 are not changed.
        /// </summary>
        private void IncrementCounter(byte[] counter)
        {
            int index = counter.Length - 4;
            while (index > 0)
            {
                long value = EncodingHelper.ReadBigEndianLong(counter, index, 4);
                value++;
                if (value <= 4294967295L)
                {
                    EncodingHelper.WriteBigEndian(value, counter, index, 4);
                    return;
                }
                value = 0L;
                EncodingHelper.WriteBigEndian(value, counter, index, 4);
                index -= 4;
            }
        }

        /// <summary>
        /// Returns the local certificate's key kind, or 0 when there is no certificate with a
        /// private key.
        /// </summary>
        protected internal int GetKeySize()
        {
            if (options.proxy != null && options.proxy.HasPrivateKey())
            {
                return options.proxy.GetKeyKind();
            }
            return 0;
        }

        /// <summary>
        /// The RSA blob holds "ssh-rsa", the exponent and the modulus as positive mpints; otherwise
        /// an empty name string is followed by DSA p, q, g and y.
        /// </summary>
        protected internal byte[] GetPublicKeyBlob()
        {
            PacketBuffer2 buffer = new PacketBuffer2();
            object parameters = GetKeyParameters(options.proxy, true);
            if (parameters is RSAParameters)
            {
                RSAParameters rsa = (RSAParameters)parameters;
                buffer.WriteString("ssh-rsa");
                buffer.WriteFrame(new BigNumber(1, rsa.Exponent).ToByteArray());
                buffer.WriteFrame(new BigNumber(1, rsa.Modulus).ToByteArray());
            }
            else
            {
                DSAParameters dsa = (DSAParameters)parameters;
                buffer.WriteString("");
                buffer.WriteFrame(new BigNumber(1, dsa.P).ToByteArray());
                buffer.WriteFrame(new BigNumber(1, dsa.Q).ToByteArray());
                buffer.WriteFrame(new BigNumber(1, dsa.G).ToByteArray());
                buffer.WriteFrame(new BigNumber(1, dsa.Y).ToByteArray());
            }
            return buffer.ToArray();
        }

        protected internal SshChannel CreateChannel(string channelType)
        {
            return OpenChannelWithData(channelType, (object[])null);
        }

        protected internal SshChannel OpenChannelWithData(string channelType, object[] args)
        {
            SshChannel channel = OpenChannel(channelType);
            SendChannelOpen(channel, args);
            return channel;
        }

        /// <summary>
        /// Sends CHANNEL_OPEN with the type, local id and window values set by SetWindow, plus host
        /// and port pairs for tcpip types, then waits for confirmation or failure. A confirmation
        /// stores the peer's id, window and packet size and calls OnChannelOpened; a failure
        /// removes the channel and throws 1020. An unknown id with IgnoreInvalidPackets set returns
        /// silently.
        /// </summary>
        public void SendChannelOpen(SshChannel channel, object[] args)
        {
            string channelType = channel.GetProductTag();
            PacketBuffer2 message = CreatePacket(90);
            message.WriteString(channelType);
            message.WriteInt32(channel.GetLocalId());
            message.WriteInt32(channel.GetWindowSize());
            message.WriteInt32(channel.GetWindowCount());
            if (EncodingHelper.EqualsIgnoreCaseText(channelType, "direct-tcpip") || EncodingHelper.EqualsIgnoreCaseText(channelType, "forwarded-tcpip"))
            {
                message.WriteString((string)args[0]);
                message.WriteInt32((int)args[1]);
                message.WriteString((string)args[2]);
                message.WriteInt32((int)args[3]);
            }
            PacketBuffer2 reply = SendAndWaitFor(message, new byte[] { 91, 92 });
            switch (ReadMessageType(reply))
            {
                case 91:
                    channel = GetChannelForMessage(reply, false);
                    if (channel == null)
                    {
                        break;
                    }
                    channel.ConfigureBuffer(reply.ReadInt32(), reply.ReadInteger(4), reply.ReadInt32());
                    LogMessage(string.Concat(new string[]
                    {
                        "Successfully opened \"",
                        channel.GetProductTag(),
                        "\" channel [",
                        channel.GetIdString(),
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
                    channels.Remove(channel.GetIdString());
                    throw new ConnectionException(1020, "Could not open channel.");
            }
        }

        /// <summary>
        /// Searches ids upward from LastChannelId, wrapping modulo 100, for one not in use; with
        /// all 100 taken it throws 1020. Example: LastChannelId 99 in use and 0 free gives 0.
        /// </summary>
        public virtual SshChannel OpenChannel(string channelType)
        {
            int id = LastChannelId;
            while (channels["" + id] != null)
            {
                id = (id + 1) % 100;
                if (id == LastChannelId)
                {
                    throw new ConnectionException(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            LogMessage(string.Concat(new object[] { "Attempting to open \"", channelType, "\" channel [", id, "]." }));
            SshChannel channel = new SshChannel(this, channelType, "" + id);
            channel.SetWindow(id, MaxWindowSize, maxPacketSize);
            channels["" + id] = channel;
            return channel;
        }

        /// <summary>
        /// Picks an id the same way, reads type, sender id, initial window and maximum packet, and
        /// passes the rest as extraData. A rejection sends a failure with reason code 2; an
        /// acceptance creates a channel with window 1048576 and packet size 16384 and sends a
        /// confirmation. LastChannelId moves in either case.
        /// </summary>
        protected internal virtual void HandleChannelOpen(PacketBuffer2 packet)
        {
            int id = LastChannelId;
            while (channels["" + id] != null)
            {
                id = (id + 1) % 100;
                if (id == LastChannelId)
                {
                    throw new ConnectionException(1020, "No channels available.");
                }
            }
            LastChannelId = id;
            string channelType = packet.ReadStringValue();
            int senderId = packet.ReadInt32();
            long windowSize = packet.ReadInt32();
            int maxPacket = packet.ReadInt32();
            byte[] extraData = packet.CopyBytes(packet.GetReadPosition(), packet.GetLength() - packet.GetReadPosition());
            bool[] accepted = new bool[1];
            OnChannelOpenRequest("" + id, channelType, extraData, accepted);
            if (!accepted[0])
            {
                packet = CreatePacket(92);
                packet.WriteInt32(senderId);
                packet.WriteInt32(2);
                packet.WriteString("Connection denied by software.");
                packet.WriteString("");
            }
            else
            {
                SshChannel channel = new SshChannel(this, channelType, "" + id);
                channel.SetWindow(LastChannelId, 1048576, 16384);
                channel.ConfigureBuffer(senderId, windowSize, maxPacket);
                channels["" + id] = channel;
                packet = CreatePacket(91);
                packet.WriteInt32(channel.GetRemoteId());
                packet.WriteInt32(channel.GetLocalId());
                packet.WriteInt32(channel.GetWindowSize());
                packet.WriteInt32(channel.GetWindowCount());
                OnChannelOpened(channel);
            }
            SendPacket(packet);
        }

        protected internal SshChannel GetChannel(string channelId)
        {
            if (!channels.ContainsKey(channelId))
            {
                throw new ConnectionException(1021, "Invalid channel id.");
            }
            return (SshChannel)channels[channelId];
        }

        /// <summary>
        /// Reads the recipient id from the packet, so it must be called where that field comes
        /// next. With consumeWindow it charges the whole packet length to the local window and
        /// sends an adjust once the window is 0 or below, but only after key exchange and while the
        /// channel is receiving.
        /// </summary>
        protected internal SshChannel GetChannelForMessage(PacketBuffer2 packet, bool consumeWindow)
        {
            string channelId = "" + packet.ReadInt32();
            if (!channels.ContainsKey(channelId))
            {
                if (IgnoreInvalidPackets)
                {
                    return null;
                }
                throw new ConnectionException(1023, "Received channel message with an invalid channel id.");
            }
            SshChannel channel = (SshChannel)channels[channelId];
            if (consumeWindow)
            {
                int length = packet.GetLength();
                channel.ConsumeWindow(length);
                if (channel.GetWindowSize() <= 0 && IsKexComplete() && channel.IsReceiving())
                {
                    SendWindowAdjust(channel);
                }
            }
            return channel;
        }

        /// <summary>
        /// Refills the window to MaxWindowSize: a window of -200 with the default 1048576 gives an
        /// increment of 1048776.
        /// </summary>
        protected internal void SendWindowAdjust(SshChannel channel)
        {
            int increment = MaxWindowSize - channel.GetWindowSize();
            PacketBuffer2 message = CreatePacket(93);
            message.WriteInt32(channel.GetRemoteId());
            message.WriteInt32(increment);
            SendPacket(message);
            channel.ExtendWindow(increment);
        }

        public void CloseChannel(SshChannel channel)
        {
            // Sends EOF first only when the setting kept in options.strictHostCheck is on.
            if (options.strictHostCheck)
            {
                channel.SendEof();
            }
            channel.Close();
        }

        /// <summary>
        /// Sends SERVICE_REQUEST and returns once SERVICE_ACCEPT (6) arrives.
        /// </summary>
        protected internal void RequestService(string service)
        {
            LogMessage("Requesting service: \"" + service + "\".");
            PacketBuffer2 message = CreatePacket(5);
            message.WriteString(service);
            SendRequest(message, 6);
            LogMessage("Service request \"" + service + "\" accepted.");
        }

        private string ChooseAlgorithm(string[] local, string[] remote, string kind)
        {
            string selected = NegotiateAlgorithm(local, remote);
            if (selected == null)
            {
                throw new ConnectionException(1003, string.Concat(new string[]
                {
                    "Could not negotiate ",
                    kind,
                    " algorithm. Remote host supports the following algorithms: \"",
                    string.Join(",", remote),
                    "\"."
                }));
            }
            LogMessage(string.Concat(new string[] { "Selected ", kind, " algorithm \"", selected, "\"." }));
            return selected;
        }

        /// <summary>
        /// Local order wins and the local spelling is returned: local {a, b} and remote {B, a} give
        /// a. Returns null when nothing matches.
        /// </summary>
        protected internal static string FindCommonAlgorithm(string[] local, string[] remote)
        {
            for (int i = 0; i < local.Length; i++)
            {
                for (int j = 0; j < remote.Length; j++)
                {
                    if (EncodingHelper.EqualsIgnoreCaseText(local[i], remote[j]))
                    {
                        return local[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Byte 0 is the type only for received packets; packets built by CreatePacket have it at
        /// offset 5.
        /// </summary>
        public static int ReadMessageType(PacketBuffer2 packet)
        {
            return packet.GetByte(0);
        }

        protected internal virtual void SetChannelWindow(SshChannel channel, int bytes)
        {
            channel.AddBytes(bytes);
        }

        /// <summary>
        /// Returns true when the packet was consumed; false leaves it for the caller, which queues
        /// it in OnDataReceived or stops in ProcessQueuedPackets.
        /// </summary>
        protected internal virtual bool HandleMessage(PacketBuffer2 packet)
        {
            // The first KEXINIT after a locally started rekey resets state to 0, so the case below
            // reads it as the reply instead of answering with another KEXINIT.
            if (Rekeying && ReadMessageType(packet) == 20)
            {
                sessionState = 0;
                Rekeying = false;
            }
            SshChannel channel;
            switch (ReadMessageType(packet))
            {
                case 1:
                    int reasonCode = packet.ReadInt32();
                    string description = packet.ReadStringValue();
                    packet.ReadStringValue();
                    LogMessage(string.Concat(new object[] { "Disconnected: [", reasonCode, "] ", description }));
                    ChangeConnection(false, false);
                    return true;
                case 2:
                    return true;
                // In state 4 a KEXINIT is a rekey started by the peer, so ours is sent first; in
                // state 0 it answers ours; any other state throws 13003.
                case 20:
                    if (sessionState == 4)
                    {
                        LogMessage("Server requested renegotiation of SSH session keys. Beginning key exchange.");
                        SendAlgorithmList();
                    }
                    else if (sessionState != 0)
                    {
                        throw new ConnectionException(13003, "Received unexpected message SSH_MSG_KEXINIT during kex exchange.");
                    }
                    ReadAlgorithmList(packet);
                    sessionState = 1;
                    return true;
                case 21:
                    if (sessionState != 3)
                    {
                        throw new ConnectionException(13003, "Received unexpected message SSH_MSG_NEWKEYS.");
                    }
                    // The peer's new keys take effect now; ours were sent after the key exchange
                    // reply unless they wait for the peer's.
                    if (SendLocalKeysAfterRemote)
                    {
                        OnKeysActivated();
                    }
                    OnNewKeysSent();
                    LogMessage("Key exchange complete.");
                    sessionState = 4;
                    // Restarts the rekey byte count, refills any window that ran out while keys
                    // were changing, then replays packets queued during the exchange.
                    options.maxSize = 0L;
                    foreach (SshChannel openChannel in channels.Values)
                    {
                        if (openChannel.GetWindowSize() <= 0 && openChannel.IsReceiving())
                        {
                            SendWindowAdjust(openChannel);
                        }
                    }
                    ProcessQueuedPackets();
                    return true;
                case 90:
                    HandleChannelOpen(packet);
                    return true;
                // During a locally started rekey, window adjust and data return false so
                // OnDataReceived queues them until NEWKEYS.
                case 93:
                    if (Rekeying)
                    {
                        return false;
                    }
                    channel = GetChannelForMessage(packet, false);
                    if (channel != null)
                    {
                        SetChannelWindow(channel, packet.ReadInt32());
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
                        OnChannelData(channel, packet);
                    }
                    return true;
                // Extended data charges the window like data and is handled even during a rekey.
                case 95:
                    channel = GetChannelForMessage(packet, true);
                    if (channel != null)
                    {
                        OnChannelExtended(channel, packet);
                    }
                    return true;
                case 96:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    LogMessage("Reached end of data channel [" + channel.GetIdString() + "].");
                    OnChannelEof(channel);
                    return true;
                case 97:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    CloseChannel(channel);
                    // The channel is removed under its local id, the key used in channels.
                    channels.Remove("" + channel.GetLocalId());
                    LogMessage("SSH channel [" + channel.GetIdString() + "] closed.");
                    OnChannelClosed(channel);
                    return true;
                case 98:
                    channel = GetChannelForMessage(packet, false);
                    if (channel == null)
                    {
                        return true;
                    }
                    string requestName = packet.ReadStringValue();
                    bool wantReply = packet.ReadBool();
                    bool[] handled = new bool[1];
                    // With puttyCompatible, this request name bypasses OnChannelRequest and sets
                    // options.timeout (the rekey threshold) to 0, which turns off byte-count
                    // rekeying; handled stays false, so a wanted reply is a failure (100).
                    if (puttyCompatible && EncodingHelper.EqualsIgnoreCaseText(requestName, "winadj@putty.projects.tartarus.org"))
                    {
                        options.timeout = 0L;
                    }
                    else
                    {
                        OnChannelRequest(channel, requestName, packet, handled);
                    }
                    if (wantReply)
                    {
                        PacketBuffer2 reply = null;
                        if (handled[0])
                        {
                            reply = CreatePacket(99);
                        }
                        else
                        {
                            reply = CreatePacket(100);
                        }
                        reply.WriteInt32(channel.GetRemoteId());
                        channel.Send(reply);
                    }
                    if (handled[0])
                    {
                        OnChannelRequestReply(channel, requestName, packet);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Replays queued packets in arrival order and stops at the first one HandleMessage does
        /// not consume; the finally removes that packet too.
        /// </summary>
        private void ProcessQueuedPackets()
        {
            lock (syncObject)
            {
                while (options.settings.GetCount() > 0)
                {
                    try
                    {
                        PacketBuffer2 packet = (PacketBuffer2)options.settings[0];
                        if (!HandleMessage(packet))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        options.settings.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Creates fresh inflate and deflate contexts with 65536-byte buffers and clears both
        /// header flags, so compression starts over in both directions.
        /// </summary>
        protected internal void ResetReceiveState()
        {
            inflater = new DecoderBase();
            options.salt = new byte[65536];
            inflaterHeaderRead = false;
            Listener = new DeflateEncoder();
            compressBuffer = new byte[65536];
            options.verbose = false;
        }

        /// <summary>
        /// Appends bytes to options.keyData at options.retryCount, then decrypts each whole block
        /// not yet decrypted. Example: with block 16, after 10 bytes nothing is decrypted; 6 more
        /// bytes decrypt 16.
        /// </summary>
        private void AppendAndDecrypt(byte[] data, int offset, int count)
        {
            try
            {
                UtilityHelpers.CopyArray(data, offset, options.keyData, options.retryCount, count);
            }
            catch (Exception ex)
            {
                throw new ConnectionException(ex, 1015, "Packet processing failed: " + ConnectionException.GetExceptionText(ex));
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
                        throw new ConnectionException(1015, "Packet decryption failed: " + ConnectionException.GetExceptionText(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Parses the stream incrementally, since one chunk may hold part of a packet or several
        /// packets. For each packet it gathers the first block and reads the length, then the rest,
        /// then the MAC; it verifies the MAC, strips padding, inflates and dispatches. Exceptions
        /// go to SetError rather than out of this method.
        /// </summary>
        public override void OnDataReceived(byte[] data, bool last)
        {
            try
            {
                if (logDebug)
                {
                    WriteDebug(string.Concat(new object[] { "Received ", data.Length, " bytes:\r\n", ToHexDump(data) }));
                    WriteDebug(string.Concat(new object[]
                    {
                        "Parameters:\r\n  SingleLineMode:  ", GetHashAlgorithm(),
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
                // When GetHashAlgorithm returns true, the received data is ignored.
                if (GetHashAlgorithm())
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
                        // Reads at most one block before the length is known, because the length
                        // field sits in the first encrypted block.
                        count = Math.Min(remaining, InBlockSize - options.retryCount);
                        AppendAndDecrypt(data, offset, count);
                        offset += count;
                        remaining -= count;
                        if (options.retryCount < InBlockSize)
                        {
                            continue;
                        }
                        // Adds 4 so the length covers its own field: a field of 28 gives 32.
                        inPacketLength = EncodingHelper.ReadBigEndianInt(options.keyData, 0, 4) + 4;
                        // Rejects lengths below what is already read, below the 5-byte header, or
                        // above GetMaxInboundPacketLength.
                        if (inPacketLength < options.retryCount || inPacketLength < 5 || inPacketLength > GetMaxInboundPacketLength())
                        {
                            throw new ConnectionException(1015, "SSH packet verification failed: invalid packet length (sequence number " + inSequence + ").");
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
                        // Grows the buffer to the packet size and keeps the bytes read so far.
                        if (inPacketLength > options.keyData.Length)
                        {
                            byte[] larger = new byte[inPacketLength];
                            UtilityHelpers.CopyArray(options.keyData, 0, larger, 0, options.retryCount);
                            options.keyData = larger;
                        }
                        IsRunning = 2;
                    }
                    if (IsRunning == 2)
                    {
                        // Reads only up to the end of the packet; later bytes belong to the MAC or
                        // the next packet.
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
                    // MAC bytes are copied as received and not decrypted, matching WritePacket,
                    // which encrypts only the bytes before the MAC.
                    if (inMacLength > 0)
                    {
                        count = Math.Min(remaining, inMacLength - InMacIndex);
                        UtilityHelpers.CopyArray(data, offset, inMac, InMacIndex, count);
                        InMacIndex += count;
                        offset += count;
                        remaining -= count;
                    }
                    // Here remaining is 0, so the loop ends with the state kept, and the next
                    // chunk resumes the MAC.
                    if (InMacIndex < inMacLength)
                    {
                        continue;
                    }
                    if (InboundMac != null)
                    {
                        InboundMac.Initialize();
                        byte[] sequence = EncodingHelper.EncodeIntBytes(inSequence, 4);
                        InboundMac.TransformBlock(sequence, 0, sequence.Length, sequence, 0);
                        InboundMac.TransformBlock(options.keyData, 0, inPacketLength, options.keyData, 0);
                        InboundMac.TransformFinalBlock(SessionBase.emptyBytes, 0, 0);
                        byte[] computed = CryptoHelper.GetHashValue(InboundMac);
                        for (int i = 0; i < inMacLength; i++)
                        {
                            // Compares the first inMacLength bytes of the computed hash, so
                            // truncated MACs check only their prefix.
                            if (computed[i] != inMac[i])
                            {
                                throw new ConnectionException(1015, string.Concat("SSH packet verification failed: HMAC mismatch (sequence number ", inSequence, ")."));
                            }
                        }
                    }
                    // The sequence number advances for every packet, with or without a MAC.
                    inSequence++;
                    // Skips the length and padding-length bytes and drops the padding: length 32
                    // with padding 6 leaves 21 bytes.
                    byte[] payload = EncodingHelper.SliceBytes(options.keyData, 5, inPacketLength - 5 - options.keyData[4]);
                    int index = 0;
                    if (inflater != null)
                    {
                        // Checks the two-byte header on the first compressed packet: low nibble of
                        // the first byte 8, first byte at most 127, flag bit 32 clear, and the two
                        // bytes as a 16-bit number divisible by 31.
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
                                throw new ConnectionException(1016, error);
                            }
                            inflaterHeaderRead = true;
                        }
                        inflater.SetInputRange(payload, index, payload.Length - index);
                        int inflated = 0;
                        // Inflates into options.salt until the decoder needs more input; the
                        // output becomes the payload.
                        do
                        {
                            inflated += inflater.Inflate(options.salt, inflated, options.salt.Length - inflated);
                        } while (!inflater.NeedsInput());
                        payload = EncodingHelper.SliceBytes(options.salt, 0, inflated);
                    }
                    // The parser is reset before dispatch, so the next packet starts cleanly even
                    // if handling throws.
                    IsRunning = 0;
                    PacketBuffer2 packet = new PacketBuffer2(payload);
                    // Skips the type byte so handlers read fields directly; ReadMessageType still
                    // reads byte 0.
                    packet.ReadByte();
                    LogPacket(packet, false);
                    if (!HandleMessage(packet))
                    {
                        // Unconsumed packets are queued for ReceivePacket, WaitForReply or
                        // ProcessQueuedPackets.
                        options.settings.Add(packet);
                    }
                    Monitor.PulseAll(syncObject);
                    // Inbound bytes under active keys add to the counter; once it reaches a
                    // positive threshold and no rekey is running, KEXINIT is sent and Rekeying
                    // set. sessionState stays 4, so the peer's reply is recognized through the
                    // Rekeying branch in HandleMessage.
                    if (sessionState == 4)
                    {
                        options.maxSize += inPacketLength;
                        if (!(options.maxSize < options.timeout || options.timeout <= 0L || Rekeying))
                        {
                            LogMessage("Key renegotiation threshold exceeded. Beginning key renegotiation.");
                            SendAlgorithmList();
                            Rekeying = true;
                            sessionState = 4;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetError(ex is ConnectionException ? (ConnectionException)ex : new ConnectionException(ex));
            }
        }

        /// <summary>
        /// The larger of the current buffer size and the larger of window and packet size plus
        /// 65536; defaults give max(65536, 1048576 + 65536) = 1114112.
        /// </summary>
        private long GetMaxInboundPacketLength()
        {
            return Math.Max((long)options.keyData.Length, Math.Max((long)MaxWindowSize, (long)maxPacketSize) + 65536L);
        }

        /// <summary>
        /// Runs only when the switch kept in options.useCompression is on. Outgoing packets start
        /// after the 5 reserved bytes and incoming ones at 0. Bytes are dumped as rows of 16 with
        /// an ASCII column showing '.' for non-printable values; rounded always adds at least one
        /// position, so a length of 32 shows a third, blank row.
        /// </summary>
        private void LogPacket(PacketBuffer2 packet, bool outgoing)
        {
            if (!options.useCompression)
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            StringBuilder ascii = new StringBuilder();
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
                    text.Append(((long)position).ToString("X8"));
                    text.Append("  ");
                    ascii.Length = 0;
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
                            text.Append(((long)raw[start + position]).ToString("X2"));
                            byte value = raw[start + position];
                            shown = (value >= 32 && value <= 126) ? (char)value : '.';
                        }
                        text.Append(' ');
                        ascii.Append(shown);
                    }
                    text.Append("  ").Append(ascii.ToString());
                }
            }
            LogMessage(text.ToString());
        }

        private void WriteDebug(string message)
        {
            // Adds a trailing CRLF when missing and writes through LogMessage only while logDebug
            // is on.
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

        /// <summary>
        /// Writes 16 hex bytes per row, each row ended by CRLF.
        /// </summary>
        private string FormatHex(byte[] data, int offset, int count)
        {
            StringBuilder text = new StringBuilder();
            int index = offset;
            int end = Math.Min(data.Length, offset + count);
            while (index < end)
            {
                for (int column = 0; column < 16 && index < data.Length; column++, index++)
                {
                    text.Append(((long)data[index]).ToString("X2"));
                    text.Append(" ");
                }
                text.Append("\r\n");
            }
            return text.ToString();
        }

        /// <summary>
        /// The default ignores channel EOF; an override receives it from HandleMessage.
        /// </summary>
        protected internal virtual void OnChannelEof(SshChannel channel)
        {
        }

        /// <summary>
        /// The default ignores extended data, which has already been charged to the window.
        /// </summary>
        protected internal virtual void OnChannelExtended(SshChannel channel, PacketBuffer2 packet)
        {
        }
    }
}
