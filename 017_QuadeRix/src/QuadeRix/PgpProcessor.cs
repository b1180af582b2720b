/*
 * Drives OpenPGP encoding and decoding for one object at a time. Callers first fill key lists,
 * option buffers and input and output sources through the setters and the string-keyed
 * ApplyConfigProperty switch, then start a run through one of the SetMode methods. RunMode locks
 * the object to one mode in the inherited keyLength field and opens input and output in
 * OpenStreams. It then dispatches to the in-memory or streaming encoder or decoder, and in a
 * finally block reports any error, closes the streams it owns and clears the mode. Encoders build
 * literal, signature, compressed and encrypted packets from configured or auto-selected algorithm
 * names, while decoders classify packets by tag, decrypt, decompress, verify signatures and write
 * literal data out. Status lines, progress, passphrase requests and signature results go to the
 * owner given to the constructor when it implements ProcessEventSink.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{

    /// <summary>
    /// Per-run settings live partly in this class's own fields and partly in fields inherited from
    /// PgpKeyBase. Several inherited fields back settings whose names differ from the field names:
    /// canEncrypt holds the armor flag, isPrimary the detached-signature flag, canSign the
    /// overwrite flag, isLocked AllowEmptyInput and keyLength the running mode. The getter and
    /// setter pairs below are therefore the reliable map of which field backs which setting.
    /// </summary>
    internal sealed class PgpProcessor : PgpKeyBase, ILongWriter, IKeyedWriter
    {

        /// <summary>
        /// Run modes are stored in keyLength while a run is active, and ModeNone means idle;
        /// RunMode refuses to start while keyLength holds any other value. ModeReset only calls
        /// ResetState and opens no streams, while every other mode opens streams and either encodes
        /// or decodes.
        /// </summary>
        private const int ModeNone = 0;
        private const int ModeReset = 1;
        private const int ModeEncrypt = 2;
        private const int ModeSign = 3;
        private const int ModeSignAndEncrypt = 4;
        private const int ModeDecrypt = 5;
        private const int ModeVerify = 6;
        private const int ModeDecryptAndVerify = 7;
        private const int ModeDecodeOnly = 8;

        /// <summary>
        /// Decoder states are chosen from the tag of the first packet in a group. ReadPackets and
        /// DecodePackets keep the chosen state for the packets that follow until a branch sets it
        /// back to StateNone.
        /// </summary>
        private const int StateNone = 0;
        private const int StateEncrypted = 1;
        private const int StateSigned = 2;
        private const int StateCompressed = 3;
        private const int StateLiteral = 4;
        private const int StateOnePass = 5;

        /// <summary>
        /// Signature outcomes passed to ReportSignatureResult and from there to OnSignatureStatus;
        /// VerifySignature starts from VerifyKeyNotFound and changes it only when a key is found.
        /// </summary>
        private const int VerifySucceeded = 0;
        private const int VerifyFailed = 1;
        private const int VerifyKeyNotFound = 2;

        /// <summary>
        /// Direction codes passed to OnProgress: ProgressUpdate comes from UpdateProgress while
        /// input is consumed, ProgressRead from OnReadProgress and ProgressWrite from
        /// OnWriteProgress.
        /// </summary>
        private const int ProgressUpdate = 0;
        private const int ProgressRead = 1;
        private const int ProgressWrite = 2;

	    /// <summary>
	    /// Keys that session keys are encrypted to. CreateSessionKeyPackets uses each entry that
	    /// has a public or secret key, and SelectAlgorithms reads cipher and compression
	    /// preferences from the same entries when auto-selection is on.
	    /// </summary>
	    private ElementList recipientKeys;

	    /// <summary>
	    /// Collects output when no output file or stream is set; CloseStreams copies the in-memory
	    /// stream's bytes here. It also holds chunks waiting for a write-progress event, and PGPZip
	    /// extraction reads it when there is no output file.
	    /// </summary>
	    private TextBuffer2 outputMessage;

	    /// <summary>
	    /// Public keyring file name; this class only stores it and returns it through the
	    /// PublicKeyringFile option, and ResetState sets it to pubring.gpg.
	    /// </summary>
	    private TextBuffer2 publicKeyringFile;

	    /// <summary>
	    /// When this is set in a signing mode, both encoders take the clear-signature path and
	    /// ignore compression and encryption.
	    /// </summary>
	    private bool clearSign;

	    /// <summary>
	    /// Output file path. OpenStreams writes to it when neither an output stream nor
	    /// write-progress mode is set, and CloseStreams uses it as the archive to extract when
	    /// decoding PGPZip.
	    /// </summary>
	    private TextBuffer2 outputFile;

	    /// <summary>
	    /// Source read by the encoders and decoders, either supplied by the caller or created in
	    /// OpenStreams. CloseStreams sets it back to null only when canCertify says this object
	    /// owns it, so a caller's stream otherwise stays set for the next run.
	    /// </summary>
	    private StreamWrapper inputStream;

	    /// <summary>
	    /// Receiver of every event raised here. It is null when the owner does not implement
	    /// ProcessEventSink, and then every On method does nothing.
	    /// </summary>
	    private ProcessEventSink eventSink;
	    /// <summary>
	    /// Destination for all encoded or decoded bytes. It follows the same ownership rule as
	    /// inputStream, with isDisabled deciding whether CloseStreams releases it.
	    /// </summary>
	    private StreamWrapper outputStream;

	    /// <summary>
	    /// Hash name picked by SelectAlgorithms; while it is empty, GetSigningAlgorithm falls back
	    /// to the configured hash name.
	    /// </summary>
	    private TextBuffer2 selectedHashAlgorithm;

	    /// <summary>
	    /// Compression name picked by SelectAlgorithms; while it is empty, GetEncryptionAlgorithm
	    /// falls back to the configured compression name.
	    /// </summary>
	    private TextBuffer2 selectedCompression;

	    /// <summary>
	    /// PGPZip directory. When it is set, encoding first archives the directory in OpenStreams
	    /// and uses the archive as input, and decrypt or verify runs extract into it in
	    /// CloseStreams after decoding.
	    /// </summary>
	    private TextBuffer2 pgpZipDir;

	    /// <summary>
	    /// Verbosity of status messages: info needs 1, verbose and packet dumps need 2, debug needs
	    /// 3. ResetState sets 1, and a value of 0 or less suppresses every status message.
	    /// </summary>
	    private int logLevel;

	    /// <summary>
	    /// Bytes counted by AddProgress during the current run; OpenStreams zeroes it at the start
	    /// of each run.
	    /// </summary>
	    private long bytesProcessed;

	    /// <summary>
	    /// When true, RunMode uses EncodeInMemory and DecodeInMemory, which read the whole input
	    /// before processing; when false, the streaming versions run. ResetState leaves this value
	    /// unchanged.
	    /// </summary>
	    private bool useMemoryMode;

	    /// <summary>
	    /// Set by AutoSelectCipherAlgorithm or AutoSelectAlgorithms; it makes SelectAlgorithms take
	    /// the cipher from the recipients' keys.
	    /// </summary>
	    private bool autoSelectCipher;

	    /// <summary>
	    /// Set by AutoSelectMACAlgorithm or AutoSelectAlgorithms; it makes SelectAlgorithms take
	    /// the signature hash from each signing key.
	    /// </summary>
	    private bool autoSelectMac;

	    /// <summary>
	    /// When true, OpenStreams replaces the output with a ProgressOutputSink built on this
	    /// object, and OnWriteProgress requires this flag.
	    /// </summary>
	    private bool writeToProgressEvent;

	    /// <summary>
	    /// When true, SelectAlgorithms clears hasPassphrase for any recipient whose
	    /// GetSecretKeyFlags() is 0. That makes the encoders write a plain symmetric packet instead
	    /// of an integrity-protected one.
	    /// </summary>
	    private bool allowOldPacketType;

	    /// <summary>
	    /// Used as a bag of settings. Element is the configured compression name and Parent the
	    /// detached signature data. IsComplete decides whether literal data is decoded again as
	    /// packets, IsGroup is RequireValidSignature, and IsSegment and IsMessage are auto-select
	    /// options. IsCodeList is ReadFromProgressEvent, HasChildren is SplitHeaders and Counter is
	    /// the progress event threshold.
	    /// </summary>
	    private MessageParser.ParseFrame options;

	    /// <summary>
	    /// Takes owner as the event sink only when it implements ProcessEventSink, and passes both
	    /// owner and context to the PacketSink kept in trustLevel for PGPZip work. Every buffer and
	    /// list must exist before ResetState runs, because ResetState writes to all of them. The
	    /// close-after-process flags isRevoked and isExpired are set only here, so ResetState does
	    /// not change them.
	    /// </summary>
	    public PgpProcessor(System.Object owner, System.Object context) : base(context)
        {
			if(owner is ProcessEventSink)
			{
				eventSink = (ProcessEventSink)owner;
			}
			else
			{
				eventSink = null;
			}
			
			userIds = new ElementList();
			recipientKeys = new ElementList();
			signatures = new ElementList();
			subkeys = new ElementList();
			options.Element = new TextBuffer2();
		    base.fingerprintBuffer = new TextBuffer2();
		    base.nameBuffer = new TextBuffer2();
		    base.emailBuffer = new TextBuffer2();
		    commentBuffer = new TextBuffer2();
		    outputMessage = new TextBuffer2();
		    outputFile = new TextBuffer2();
		    base.keyIdBuffer = new TextBuffer2();
		    options.Parent = new TextBuffer2();
		    // trustLevel is the PacketSink that archives and extracts PGPZip directories in
		    // OpenStreams and CloseStreams.
		    this.trustLevel = new PacketSink(owner, context);
		    base.canCertify = false;
		    base.isDisabled = false;
		    inputStream = null;
		    this.outputStream = null;
		    // isRevoked backs CloseInputStreamAfterProcess and isExpired backs
		    // CloseOutputStreamAfterProcess. Both default to true and matter only for streams the
		    // caller supplied, because streams this object creates are always released.
		    base.isRevoked = true;
		    base.isExpired = true;
		    publicKeyringFile = new TextBuffer2();
		    trustBuffer = new TextBuffer2();
		    selectedHashAlgorithm = new TextBuffer2();
		    ownerBuffer = new TextBuffer2();
		    selectedCompression = new TextBuffer2();
		    pgpZipDir = new TextBuffer2();
		    passphraseBuffer = new TextBuffer2();
		    useMemoryMode = false;
		    allowOldPacketType = false;
		    options.IsComplete = false;
		    preferenceIndex = 0;
		    options.Counter = 0;
		    expirationTime = 0L;
		    // ResetState sets the remaining defaults, including ModeNone, so the object starts
		    // idle.
		    ResetState();
	    }

        /// <summary>
        /// Returns the ASCII armor flag held in canEncrypt, which SetAsciiArmor and j write.
        /// EncodeStreaming and EncodeInMemory wrap their output in armor when it is true.
        /// </summary>
        public bool GetTimeoutValue()
        {
            return base.canEncrypt;
        }

        public void SetAsciiArmor(bool value)
        {
            base.canEncrypt = value;
        }

        public bool IsClearSignedMode()
        {
            return clearSign;
        }

        public void SetClearSignature(bool value)
        {
            clearSign = value;
        }

        /// <summary>
        /// Returns the compression name used for encoding: the one SelectAlgorithms chose, or,
        /// while that is empty, the configured name from SetCompressionMethod, which defaults to
        /// zip.
        /// </summary>
        public string GetEncryptionAlgorithm()
        {
            // GetLength() > 0 is the only test, so any non-empty auto-selected value overrides the
            // configured one.
            if (selectedCompression.GetLength() > 0)
            {
                return selectedCompression.GetText();
            }
            return GetDefaultAlgorithm();
        }

        /// <summary>
        /// Returns the configured compression name from options.Element. SelectAlgorithms maps it
        /// to an id as its starting compression choice.
        /// </summary>
        public string GetDefaultAlgorithm()
        {
            return options.Element.GetText();
        }

        public void SetCompressionMethod(string value)
        {
            options.Element.Set(value);
        }

        /// <summary>
        /// Reads the detached-signature flag held in isPrimary. EncodeStreaming hands detached
        /// signing to EncodeInMemory, which then writes signature packets only.
        /// </summary>
        public bool IsDetachedSignature()
        {
            return base.isPrimary;
        }

        public void SetDetachedSignature(bool value)
        {
            base.isPrimary = value;
        }

        /// <summary>
        /// Returns the text in nameBuffer, the same buffer SetPassphrase writes. Decryption and
        /// CreateSessionKeyPackets treat it as a passphrase whenever it is not empty.
        /// </summary>
        public string GetInputFileName()
        {
            return base.nameBuffer.GetText();
        }

        public void SetPassphrase(string value)
        {
            base.nameBuffer.Set(value);
        }

        /// <summary>
        /// Returns the symmetric cipher name used to encrypt: the one SelectAlgorithms chose from
        /// the recipients, otherwise the configured name from StringToString, which defaults to
        /// AES128.
        /// </summary>
        public string GetCompressionAlgorithm()
        {
            if (ownerBuffer.GetLength() > 0)
            {
                return ownerBuffer.GetText();
            }
            return GetDefaultCompression();
        }

        /// <summary>
        /// Configured cipher name in emailBuffer. A name whose symmetric id is 0 makes the encoders
        /// skip encryption, and SelectAlgorithms then reads no recipient preferences.
        /// </summary>
        public string GetDefaultCompression()
        {
            return base.emailBuffer.GetText();
        }

        public void StringToString(string value)
        {
            base.emailBuffer.Set(value);
        }

        /// <summary>
        /// Overwrite flag held in canSign. OpenStreams uses it to decide whether an existing output
        /// or PGPZip file is accepted, and it is passed to the archiver through
        /// SetCreateDirectories.
        /// </summary>
        public bool IsOverwriteAllowed()
        {
            return base.canSign;
        }

        public void SetOverwrite(bool value)
        {
            base.canSign = value;
        }

        /// <summary>
        /// Keys used for signing. FindDecryptionKey also searches this list for secret keys to
        /// decrypt with.
        /// </summary>
        public ElementList GetSignatureAlgorithm()
        {
            return userIds;
        }

        /// <summary>
        /// List of TextAccumulator2 armor headers. Decoders refill it from the armor they read, and
        /// AddHeaders copies it into the armor when encoding.
        /// </summary>
        public ElementList GetSigningCertificate()
        {
            return subkeys;
        }

        /// <summary>
        /// Recipients for encryption; see recipientKeys.
        /// </summary>
        public ElementList GetRecipientList()
        {
            return recipientKeys;
        }

        /// <summary>
        /// Keys searched by FindVerifyingKey when a signature is checked.
        /// </summary>
        public ElementList GetKeyList()
        {
            return signatures;
        }

        /// <summary>
        /// InputMessage bytes from commentBuffer. They are read when no read-progress source,
        /// caller stream or input file is set, and PGPZip encoding to memory replaces them with the
        /// archive.
        /// </summary>
        public byte[] GetInputMessage()
        {
            return commentBuffer.ToArray();
        }

        public void SetInputMessage(byte[] value)
        {
            commentBuffer.P(value);
        }

        /// <summary>
        /// Output collected in memory when no output file or stream was given.
        /// </summary>
        public byte[] GetInputMessageBytes()
        {
            return outputMessage.ToArray();
        }

        public void SetOutputMessage(byte[] value)
        {
            outputMessage.P(value);
        }

        /// <summary>
        /// Returns the input file path held in keyIdBuffer, which SetInputFile writes. OpenStreams
        /// opens it for reading, and the encoders derive the literal packet's file name from it
        /// when Filename is empty.
        /// </summary>
        public string GetPublicKeyring()
        {
            return base.keyIdBuffer.GetText();
        }

        public void SetInputFile(string value)
        {
            base.keyIdBuffer.Set(value);
        }

        /// <summary>
        /// Output file path from outputFile, written by AddSignedElementId.
        /// </summary>
        public string GetOutputFileName()
        {
            return outputFile.GetText();
        }

        public void AddSignedElementId(string value)
        {
            outputFile.Set(value);
        }

        /// <summary>
        /// Configured hash algorithm name in fingerprintBuffer; ResetState sets SHA1.
        /// </summary>
        public string GetPassphraseHash()
        {
            return base.fingerprintBuffer.GetText();
        }

        public void SetHashAlgorithm(string value)
        {
            base.fingerprintBuffer.Set(value);
        }

        /// <summary>
        /// Hash name used for signing: the auto-selected one when present, otherwise the configured
        /// one.
        /// </summary>
        public string GetSigningAlgorithm()
        {
            if (selectedHashAlgorithm.GetLength() > 0)
            {
                return selectedHashAlgorithm.GetText();
            }
            return GetPassphraseHash();
        }

        /// <summary>
        /// Stores the value as given. It is treated as encoded data only when its first two
        /// characters are letters or digits and PgpUtil.LooksLikeFilePath rejects it; then the
        /// buffer is reset and refilled through PgpUtil.AddBase64Decoded. Example: "/tmp/a.sig"
        /// starts with '/', so it is kept as text, and the decoders later load it as a file. A
        /// value shorter than two characters is also kept as given.
        /// </summary>
        public void SetDetachedSignatureData(string value)
        {
            options.Parent.Set(value);
            if (options.Parent.GetLength() >= 2 && PgpUtil.IsLetterOrDigit(options.Parent.CharAt(0)) && PgpUtil.IsLetterOrDigit(options.Parent.CharAt(1)) && !PgpUtil.LooksLikeFilePath(options.Parent.GetText()))
            {
                options.Parent.Reset();
                PgpUtil.AddBase64Decoded(value, options.Parent);
            }
        }

        // The setters under the names the mail processors, PgpMessageTools, PgpClient and ZipArchive call.
        public void j(bool value) { SetAsciiArmor(value); }
        public void w(bool value) { SetClearSignature(value); }
        public void v(string value) { SetCompressionMethod(value); }
        public void D(bool value) { SetDetachedSignature(value); }
        public void E(string value) { StringToString(value); }
        public void y(bool value) { SetOverwrite(value); }
        public void F(byte[] value) { SetInputMessage(value); }
        public void L(byte[] value) { SetOutputMessage(value); }
        public void I(string value) { SetInputFile(value); }
        public void c(string value) { SetHashAlgorithm(value); }
        public void wj(string value) { SetDetachedSignatureData(value); }
        public void wu(StreamWrapper stream) { SetInputStream(stream); }
        public void wK(StreamWrapper stream) { SetOutputStream(stream); }
        public void ww(int value) { SetLogLevel(value); }
        public string b(string value) { return GetConfigValue(value); }
        public string wg(OptionSet option) { return Config(option); }

        public int GetLogLevel()
        {
            return logLevel;
        }

        /// <summary>
        /// The level is read on every log call, so changing it mid-run takes effect for the next
        /// message.
        /// </summary>
        public void SetLogLevel(int value)
        {
            logLevel = value;
        }

        /// <summary>
        /// Each SetMode method only chooses the mode that RunMode runs; this one runs ModeDecrypt.
        /// </summary>
        public void SetModeDecodeStart()
        {
            RunMode(ModeDecrypt);
        }

        /// <summary>
        /// Runs ModeDecryptAndVerify, which decrypts and checks signatures in one pass.
        /// </summary>
        public void SetModeEncodeStart()
        {
            RunMode(ModeDecryptAndVerify);
        }

        /// <summary>
        /// Runs ModeEncrypt, which encrypts without signing.
        /// </summary>
        public void SetModeSignStart()
        {
            RunMode(ModeEncrypt);
        }

        /// <summary>
        /// Runs ModeDecodeOnly, which reports recipients and stops at the encrypted data without
        /// decrypting.
        /// </summary>
        public void SetModeDecodeEnd()
        {
            RunMode(ModeDecodeOnly);
        }

        /// <summary>
        /// Runs ModeReset, which opens no streams and only restores defaults.
        /// </summary>
        public void SetModeEncodeOnly()
        {
            RunMode(ModeReset);
        }

        /// <summary>
        /// A stream set here is released after the run only when CloseInputStreamAfterProcess is
        /// true, and a read-progress source takes precedence over it.
        /// </summary>
        public void SetInputStream(StreamWrapper stream)
        {
            inputStream = stream;
        }

        /// <summary>
        /// A stream set here is released after the run only when CloseOutputStreamAfterProcess is
        /// true, and write-progress mode takes precedence over it.
        /// </summary>
        public void SetOutputStream(StreamWrapper stream)
        {
            outputStream = stream;
        }

        /// <summary>
        /// Runs ModeSign, which signs without encrypting.
        /// </summary>
        public void SetModeEncrypt()
        {
            RunMode(ModeSign);
        }

        /// <summary>
        /// Runs ModeSignAndEncrypt.
        /// </summary>
        public void SetModeCompress()
        {
            RunMode(ModeSignAndEncrypt);
        }

        /// <summary>
        /// Runs ModeVerify, which checks signatures and writes the signed data out.
        /// </summary>
        public void SetModeVerify()
        {
            RunMode(ModeVerify);
        }

        /// <summary>
        /// Public entry to the option switch, returning the same text as ApplyConfigProperty.
        /// </summary>
        public string Config(OptionSet option)
        {
            return ApplyConfigProperty(option);
        }

        /// <summary>
        /// Handles one named option. A value request returns the current setting as text; otherwise
        /// the value is stored and an empty string is returned. Names not listed go to the base
        /// class. DetachedSignatureData can only be set here, so a value request for it falls
        /// through to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("DetachedSignatureData") && !option.IsValueRequest())
            {
                SetDetachedSignatureData(option.AsString());
            }
            else if (option.Is("VersionHeader"))
            {
                if (option.IsValueRequest())
                {
                    return PgpUtil.GetVersionText();
                }
                // Setting VersionHeader only passes the text to PgpUtil.WriteLog and stores
                // nothing in this object.
                PgpUtil.WriteLog(option.AsString());
            }
            else if (option.Is("KeyIdLength"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)PgpUtil.SizeFactor, 821, 824) as string;
                }
                // Only 8 is kept; any other value, for example 16 or 0, becomes 4. The value is
                // stored on PgpUtil, so every instance shares it.
                PgpUtil.SizeFactor = option.AsInt() == 8 ? 8 : 4;
            }
            else if (option.Is("CloseInputStreamAfterProcess"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.isRevoked, 302, 291) as string;
                }
                base.isRevoked = option.AsBool();
            }
            else if (option.Is("CloseOutputStreamAfterProcess"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.isExpired, 601, 596) as string;
                }
                base.isExpired = option.AsBool();
            }
            else if (option.Is("RequireValidSignature"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.IsGroup, 668, 657) as string;
                }
                // IsGroup decides whether VerifySignature throws on a missing key or a failed
                // check, or only reports the result.
                options.IsGroup = option.AsBool();
            }
            else if (option.Is(""))
            {
                if (option.IsValueRequest())
                {
                    return GetInputFileName();
                }
                // This branch reads and writes the same buffer as GetInputFileName and
                // SetPassphrase.
                SetPassphrase(option.AsString());
            }
            else if (option.Is("LogLevel"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)logLevel, 678, 683) as string;
                }
                logLevel = option.AsInt();
            }
            else if (option.Is("CompressionLevel"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.algorithmCode, 869, 872) as string;
                }
                // algorithmCode is the compression level passed to CompressedDataPacket.SetLevel;
                // ResetState sets 4.
                base.algorithmCode = option.AsInt();
            }
            else if (option.Is("UseMemoryMode"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)useMemoryMode, 982, 987) as string;
                }
                useMemoryMode = option.AsBool();
            }
            else if (option.Is("PublicKeyringFile"))
            {
                if (option.IsValueRequest())
                {
                    return publicKeyringFile.GetText();
                }
                // The keyring file names are only stored and returned by this class; ResetState
                // restores pubring.gpg and secring.gpg.
                publicKeyringFile.Set(option.AsString());
            }
            else if (option.Is("SecretKeyringFile"))
            {
                if (option.IsValueRequest())
                {
                    return trustBuffer.GetText();
                }
                trustBuffer.Set(option.AsString());
            }
            else if (option.Is("AutoSelectDSASignatureHashAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.IsSegment, 694, 699) as string;
                }
                // IsSegment makes SelectAlgorithms run ChooseHashAlgorithm for each signing key;
                // ResetState turns it on.
                options.IsSegment = option.AsBool();
            }
            else if (option.Is("AutoSelectAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.IsMessage, 65, 76) as string;
                }
                // AutoSelectAlgorithms turns on compression, cipher and MAC auto-selection
                // together. Setting one of the individual options afterwards can still change that
                // one choice.
                options.IsMessage = option.AsBool();
                isSecret = options.IsMessage;
                autoSelectCipher = options.IsMessage;
                autoSelectMac = options.IsMessage;
            }
            else if (option.Is("AutoSelectCompressionAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)isSecret, 812, 801) as string;
                }
                // isSecret turns on compression auto-selection in SelectAlgorithms.
                isSecret = option.AsBool();
            }
            else if (option.Is("AutoSelectCipherAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)autoSelectCipher, 360, 357) as string;
                }
                autoSelectCipher = option.AsBool();
            }
            else if (option.Is("AutoSelectMACAlgorithm"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)autoSelectMac, 582, 587) as string;
                }
                autoSelectMac = option.AsBool();
            }
            else if (option.Is("PGPZipDir"))
            {
                if (option.IsValueRequest())
                {
                    return pgpZipDir.GetText();
                }
                // pgpZipDir is read by OpenStreams and CloseStreams, so a change takes effect on
                // the next run.
                pgpZipDir.Set(option.AsString());
            }
            else if (option.Is("ReadFromProgressEvent"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.IsCodeList, SessionBase.CodeRecordError, 290) as string;
                }
                // IsCodeList makes OpenStreams read input through a ProgressInputSource, and
                // OnReadProgress throws code 508 when it is off.
                options.IsCodeList = option.AsBool();
            }
            else if (option.Is("WriteToProgressEvent"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)writeToProgressEvent, 759, 762) as string;
                }
                // writeToProgressEvent makes OpenStreams send output through a ProgressOutputSink,
                // and OnWriteProgress throws code 508 when it is off.
                writeToProgressEvent = option.AsBool();
            }
            else if (option.Is("ProgressEventThreshold"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.Counter, 1003, 998) as string;
                }
                // Counter is the byte count FireProgress accumulates before it raises the next
                // progress event; 0 raises an event on every call.
                options.Counter = option.AsInt();
            }
            else if (option.Is("AllowEmptyInput"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.isLocked, 913, 924) as string;
                }
                // isLocked is AllowEmptyInput. When it is false, each encoder and decoder throws
                // code 141 on input with no bytes.
                base.isLocked = option.AsBool();
            }
            else if (option.Is("UseFipsCompliantAlgorithms"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)PgpUtil.IsFipsMode(), 883, 894) as string;
                }
                // The FIPS setting is kept in PgpUtil, so it is shared by every instance instead
                // of stored per object.
                PgpUtil.UseFipsMode(option.AsBool());
            }
            else if (option.Is("RecursiveDecryptMode"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)preferenceIndex, 568, 565) as string;
                }
                // preferenceIndex is RecursiveDecryptMode. RunMode maps 1 to decoding literal data
                // again as packets and 2 to not doing so, and with 0 the decoders decide from the
                // armor headers.
                preferenceIndex = option.AsInt();
            }
            else if (option.Is("SplitHeaders"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)options.HasChildren, 60, 49) as string;
                }
                // HasChildren is SplitHeaders and is passed to the armor codec's SetWrapLines when
                // encoding.
                options.HasChildren = option.AsBool();
            }
            else if (option.Is("AllowOldPacketType"))
            {
                if (option.IsValueRequest())
                {
                    return string.Concat("", allowOldPacketType);
                }
                // allowOldPacketType is read only by SelectAlgorithms during encryption.
                allowOldPacketType = option.AsBool();
            }
            else if (option.Is("Filename"))
            {
                if (option.IsValueRequest())
                {
                    return string.Concat("", passphraseBuffer.GetText());
                }
                // passphraseBuffer holds the literal packet's file name. Encoders write it into
                // the literal packet, and decoders store the name read from the literal packet
                // here.
                passphraseBuffer.Set(option.AsString());
            }
            else
            {
                // Names not handled above are passed to PgpKeyBase.
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        /// <summary>
        /// Runs one operation. keyLength doubles as a busy flag: any non-idle value means a run is
        /// in progress, and a second start throws code 129. In the finally block an error is first
        /// reported through ReportError, then the streams are closed and the mode is cleared so the
        /// object can run again. The saved ConnectionException is rethrown only after that, and
        /// exceptions of other types are not reported here.
        /// </summary>
        private void RunMode(int mode)
        {
            if (base.keyLength != ModeNone)
            {
                throw new ConnectionException(129, PgpUtil.PacketErrorText(129));
            }
            ConnectionException error = null;
            try
            {
                // The mode must be stored before OpenStreams, because OpenStreams reads it to
                // decide whether PGPZip archiving runs.
                base.keyLength = mode;
                if (base.keyLength != ModeNone && base.keyLength != ModeReset)
                {
                    OpenStreams();
                }
                switch (base.keyLength)
                {
                    case ModeNone:
                    case ModeReset:
                        ResetState();
                        break;
                    case ModeEncrypt:
                    case ModeSign:
                    case ModeSignAndEncrypt:
                        LogInfo("Starting PGP message encoding");
                        // SelectAlgorithms runs before either encoder so that the getters they
                        // call already return the auto-selected names.
                        SelectAlgorithms();
                        if (useMemoryMode)
                        {
                            EncodeInMemory();
                        }
                        else
                        {
                            EncodeStreaming();
                        }
                        LogInfo("Finished PGP message encoding");
                        break;
                    case ModeDecrypt:
                    case ModeVerify:
                    case ModeDecryptAndVerify:
                    case ModeDecodeOnly:
                        LogInfo("Starting PGP message decoding");
                        // Settings 2 and 1 fix the recursive-decode choice before decoding starts;
                        // with 0, DecodeStreaming and DecodeInMemory set it from the armor
                        // headers.
                        if (preferenceIndex == 2)
                        {
                            options.IsComplete = false;
                        }
                        else if (preferenceIndex == 1)
                        {
                            options.IsComplete = true;
                        }
                        if (useMemoryMode)
                        {
                            DecodeInMemory();
                        }
                        else
                        {
                            DecodeStreaming();
                        }
                        LogInfo("Finished PGP message decoding");
                        break;
                }
            }
            catch (ConnectionException ex)
            {
                error = ex;
            }
            finally
            {
                // The error is reported before the streams are closed, so the result event arrives
                // while output may still be open.
                if (error != null)
                {
                    this.ReportError(error.ReadErrorCode(), error.Describe());
                }
                // Only modes that opened streams close them. That closing step is also where
                // PGPZip extraction runs after decoding.
                if (base.keyLength != ModeNone && base.keyLength != ModeReset)
                {
                    CloseStreams();
                }
                // The mode is cleared on success and on ConnectionException alike, which is what
                // lets the next SetMode call run.
                base.keyLength = ModeNone;
            }
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Restores the defaults of a fresh run: SHA1, AES128 and zip, no armor, no clear or
        /// detached signing, empty key and header lists, log level 1, compression level 4 and
        /// signature checking required. It leaves useMemoryMode, allowOldPacketType,
        /// preferenceIndex, the progress threshold, the detached signature data and the
        /// close-after-process flags as they are.
        /// </summary>
        private void ResetState()
        {
            base.keyLength = ModeNone;
            base.isPrimary = false;
            clearSign = false;
            base.fingerprintBuffer.Set("SHA1");
            base.nameBuffer.Reset();
            base.emailBuffer.Set("AES128");
            options.Element.Set("zip");
            commentBuffer.Reset();
            outputMessage.Reset();
            base.keyIdBuffer.Reset();
            outputFile.Reset();
            publicKeyringFile.Set("pubring.gpg");
            trustBuffer.Set("secring.gpg");
            selectedHashAlgorithm.Reset();
            ownerBuffer.Reset();
            selectedCompression.Reset();
            pgpZipDir.Reset();
            this.trustLevel.IsStreamingEnabled();
            passphraseBuffer.Reset();
            base.canEncrypt = false;
            base.canSign = false;
            // The recipient, signing, verification and header lists are emptied so that no keys or
            // headers from an earlier run remain.
            ListClearer.ClearList<ArrayList>(recipientKeys, 'ǀ', 'Ɠ');
            ListClearer.ClearList<ArrayList>(userIds, '͈', '̛');
            ListClearer.ClearList<ArrayList>(signatures, 'Ș', 'ɋ');
            ListClearer.ClearList<ArrayList>(subkeys, 'Û', '\u0088');
            base.canCertify = false;
            base.isDisabled = false;
            logLevel = 1;
            options.IsGroup = true;
            base.algorithmCode = 4;
            creationTime = 0L;
            bytesProcessed = 0L;
            expirationTime = 0L;
            options.IsSegment = true;
            options.IsMessage = false;
            isSecret = false;
            autoSelectCipher = false;
            autoSelectMac = false;
            options.IsCodeList = false;
            writeToProgressEvent = false;
            base.isVerified = false;
            base.isLocked = false;
            options.HasChildren = true;
            // hasPassphrase true selects integrity-protected encryption. In this class only
            // ResetState sets it back to true once SelectAlgorithms has cleared it.
            hasPassphrase = true;
        }

        /// <summary>
        /// Opens input and output for the mode in keyLength. It records in canCertify and
        /// isDisabled whether CloseStreams must release each stream: streams created here are
        /// always released, and caller streams only when the matching close-after-process option is
        /// set. It also zeroes the per-run counters and, for encoding with a PGPZip directory,
        /// archives that directory first so the archive becomes the input.
        /// </summary>
        private void OpenStreams()
        {
            TextBuffer2 message = new TextBuffer2();
            creationTime = bytesProcessed = 0L;
            expirationTime = 0L;
            base.isVerified = false;
            // Stops with code 135 before anything is opened when output would go to OutputFile,
            // Overwrite is false and PgpUtil.LooksLikeFilePath accepts that name. A caller output
            // stream or write-progress mode skips this check.
            if (!writeToProgressEvent && this.outputStream == null && outputFile.GetLength() > 0 && !base.canSign && PgpUtil.LooksLikeFilePath(outputFile.GetText()))
            {
                throw new ConnectionException(135, "OutputFile already exists and Overwrite is False.");
            }
            // PGPZip is archived only for the three encoding modes. The archive goes to the input
            // file path when one is set, or into InputMessage otherwise, so the input selection
            // below reads the archive.
            if (pgpZipDir.GetLength() > 0 && (base.keyLength == ModeEncrypt || base.keyLength == ModeSign || base.keyLength == ModeSignAndEncrypt))
            {
                // The same overwrite rule applies to the archive file, with the same code 135.
                if (base.keyIdBuffer.GetLength() > 0 && !base.canSign && PgpUtil.LooksLikeFilePath(base.keyIdBuffer.GetText()))
                {
                    throw new ConnectionException(135, "PGPZip temp file already exists and Overwrite is False.");
                }
                this.trustLevel.IsStreamingEnabled();
                this.trustLevel.SetCreateDirectories(base.canSign);
                message.Set("Starting to compress PGPZip files \"");
                message.Append(pgpZipDir.GetText());
                message.Append("\" to ");
                if (base.keyIdBuffer.GetLength() > 0)
                {
                    this.trustLevel.SetArchivePath(base.keyIdBuffer.GetText());
                    message.Append("\"");
                    message.Append(base.keyIdBuffer.GetText());
                    message.Append("\"");
                }
                else
                {
                    // commentBuffer is reset so the archive does not follow earlier InputMessage
                    // bytes.
                    commentBuffer.Reset();
                    this.trustLevel.SetTarget(commentBuffer);
                    message.Append("memory");
                }
                LogInfo(message.GetText());
                this.trustLevel.GetConfigValue(pgpZipDir.GetText());
                this.trustLevel.Prepare();
                LogInfo("Finished compressing PGPZip files");
            }
            base.canCertify = base.isDisabled = false;
            // The input source is chosen in this order: read-progress events, then a caller
            // stream, then the input file, then InputMessage.
            if (options.IsCodeList)
            {
                LogVerbose("Starting to read data from Progress event");
                inputStream = new ProgressInputSource(this);
                base.canCertify = true;
            }
            else if (inputStream == null)
            {
                if (base.keyIdBuffer.GetLength() > 0)
                {
                    try
                    {
                        LogInfo(TransferPump.ReplaceText<string, string, string>("Starting to read data from \"", base.keyIdBuffer.GetText(), "\"", 'ȵ', 'Ⱦ'));
                        inputStream = new FileReadStream(base.keyIdBuffer.GetText());
                    }
                    catch (FileNotFoundException ex)
                    {
                        // A missing input file becomes code 115.
                        throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 475, 508));
                    }
                }
                else
                {
                    LogVerbose("Starting to read data from InputMessage property");
                    inputStream = new ByteArrayStream(commentBuffer.ToArray());
                }
                base.canCertify = true;
            }
            else
            {
                LogVerbose("Starting to read data from InputStream property");
                // A caller stream is released after the run only when CloseInputStreamAfterProcess
                // is true.
                base.canCertify = base.isRevoked;
            }
            try
            {
                // creationTime holds the total input size for progress percentages. It is -1 when
                // the source throws, which makes AddProgress return -1.
                creationTime = inputStream.GetAvailable();
            }
            catch (Exception)
            {
                creationTime = -1L;
            }
            // The output is chosen in the same order as the input: write-progress events, then a
            // caller stream, then the output file, then an in-memory buffer.
            if (writeToProgressEvent)
            {
                LogVerbose("Starting to write data to Progress event");
                this.outputStream = new ProgressOutputSink(this);
                base.isDisabled = true;
            }
            else if (this.outputStream == null)
            {
                if (outputFile.GetLength() > 0)
                {
                    try
                    {
                        LogInfo(TransferPump.ReplaceText<string, string, string>("Starting to write data to \"", outputFile.GetText(), "\"", 'ΐ', 'Λ'));
                        this.outputStream = new FileWriteStream(outputFile.GetText());
                    }
                    catch (FileNotFoundException ex)
                    {
                        // Failing to create the output file becomes code 116.
                        throw new ConnectionException(116, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 316, 283));
                    }
                }
                else
                {
                    LogVerbose("Starting to write data to OutputMessage property");
                    this.outputStream = new MemoryBufferStream();
                }
                base.isDisabled = true;
            }
            else
            {
                LogVerbose("Starting to write data to OutputStream property");
                // A caller output stream is released after the run only when
                // CloseOutputStreamAfterProcess is true.
                base.isDisabled = base.isExpired;
            }
        }

        /// <summary>
        /// Logs what was read and written, then releases the streams this object owns. An in-memory
        /// output is copied into outputMessage before it is flushed, and an IOException here
        /// becomes code 116. After ModeDecrypt, ModeVerify or ModeDecryptAndVerify with a PGPZip
        /// directory, the output file or outputMessage is extracted into that directory.
        /// ModeDecodeOnly is not in that list, so it extracts nothing.
        /// </summary>
        private void CloseStreams()
        {
            TextBuffer2 message = new TextBuffer2();
            if (base.keyIdBuffer.GetLength() > 0)
            {
                message.Set("Finished reading data from file \"");
                message.Append(base.keyIdBuffer.GetText());
                message.Append("\"");
                LogInfo(message.GetText());
            }
            else
            {
                LogVerbose("Finished reading data");
            }
            if (outputFile.GetLength() > 0)
            {
                message.Set("Finished writing data to file \"");
                message.Append(outputFile.GetText());
                message.Append("\"");
                LogInfo(message.GetText());
            }
            else
            {
                LogVerbose("Finished writing data");
            }
            try
            {
                // Only owned streams have their reference cleared, so a caller stream that is not
                // to be closed stays set for the next run.
                if (base.canCertify && inputStream != null)
                {
                    LogDebug("Closing input stream");
                    inputStream.Flush();
                    inputStream = null;
                }
                if (base.isDisabled && this.outputStream != null)
                {
                    LogDebug("Closing output stream");
                    if (this.outputStream is MemoryBufferStream)
                    {
                        // The copy must happen before Flush, because OutputMessage is read from
                        // outputMessage after the run.
                        outputMessage.P(((MemoryBufferStream)this.outputStream).ToArray2());
                    }
                    this.outputStream.Flush();
                    this.outputStream = null;
                }
            }
            catch (IOException)
            {
                throw new ConnectionException(116, "Error writing data.");
            }
            if (pgpZipDir.GetLength() > 0 && (base.keyLength == ModeDecrypt || base.keyLength == ModeVerify || base.keyLength == ModeDecryptAndVerify))
            {
                this.trustLevel.IsStreamingEnabled();
                this.trustLevel.SetCreateDirectories(base.canSign);
                this.trustLevel.SetBasePath(pgpZipDir.GetText());
                message.Set("Starting to extract PGPZip files from ");
                if (outputFile.GetLength() > 0)
                {
                    this.trustLevel.SetArchivePath(outputFile.GetText());
                    message.Append("\"");
                    message.Append(outputFile.GetText());
                    message.Append("\"");
                }
                else
                {
                    // With no output file, extraction reads the decoded bytes collected in
                    // outputMessage.
                    this.trustLevel.ReadFromBytes(outputMessage.ToArray());
                    message.Append("memory");
                }
                message.Append(" to \"");
                message.Append(pgpZipDir.GetText());
                message.Append("\"");
                // A ConnectionException from Reset2 is swallowed and only skips extraction, so a
                // broken archive does not fail a run that has already decoded.
                bool ready = false;
                try
                {
                    this.trustLevel.Reset2();
                    ready = true;
                }
                catch (ConnectionException)
                {
                }
                if (ready)
                {
                    LogInfo(message.GetText());
                    ((ArchiveExtractorBase)this.trustLevel).GetArchivePath();
                    LogInfo("Finished extracting PGPZip files");
                }
            }
        }

        /// <summary>
        /// Decides the names stored in selectedHashAlgorithm, selectedCompression and ownerBuffer,
        /// which the getters prefer over the configured names when they are not empty. For signing
        /// with any auto-select option on, each signing key with a secret part is visited; for
        /// encryption, each recipient with a public or secret key. A later key overwrites an
        /// earlier key's choice, so the last usable key decides. Example: with autoSelectMac on and
        /// two signers whose lists start with different ids, the second key's id is used.
        /// </summary>
        private void SelectAlgorithms()
        {
            selectedHashAlgorithm.bo(base.fingerprintBuffer);
            selectedCompression.bo(options.Element);
            ownerBuffer.bo(base.emailBuffer);
            TextBuffer2 buffer = new TextBuffer2();
            // compression starts from the configured compression id and changes only when isSecret
            // is set and a visited key supplies an id.
            byte compression = PgpUtil.CompressionAlgorithmId(GetDefaultAlgorithm());
            bool sign = base.keyLength == ModeSign || base.keyLength == ModeSignAndEncrypt;
            bool encrypt = base.keyLength == ModeEncrypt || base.keyLength == ModeSignAndEncrypt;
            // A cipher name that maps to id 0 means no encryption, so no recipient preferences are
            // read below.
            if (encrypt && PgpUtil.SymmetricAlgorithmId(GetDefaultCompression()) == 0)
            {
                encrypt = false;
            }
            if (sign && (options.IsSegment || autoSelectMac || isSecret))
            {
                byte hash = 0;
                ElementList keys = userIds;
                for (int i = 0; i < keys.GetCount(); i++)
                {
                    PgpKey key = (PgpKey)keys.GetItem(i);
                    if (!key.HasSecretKey())
                    {
                        continue;
                    }
                    if (autoSelectMac)
                    {
                        buffer.Reset();
                        key.WriteSubkeyList(buffer);
                        // The first character written by WriteSubkeyList is taken as the hash id.
                        hash = (byte)buffer.CharAt(0);
                    }
                    // Signer compression preferences apply only when not encrypting; when
                    // encrypting, the recipients' preferences below take their place.
                    if (!encrypt && isSecret)
                    {
                        buffer.Reset();
                        key.WriteUserIdList(buffer);
                        compression = (byte)buffer.CharAt(0);
                    }
                    if (options.IsSegment)
                    {
                        // With no key-provided hash yet, the configured hash is the starting point
                        // that ChooseHashAlgorithm may change for this key's name and validity
                        // days.
                        if (hash == 0)
                        {
                            hash = PgpUtil.HashAlgorithmId(GetPassphraseHash());
                        }
                        hash = PgpUtil.ChooseHashAlgorithm(key.GetName(), key.GetValidityDays(), hash);
                    }
                }
                // The hash name is stored only when an option that affects the hash is on.
                // isSecret alone leaves it empty, so the configured hash stays in use.
                if (options.IsSegment || autoSelectMac)
                {
                    selectedHashAlgorithm.Set(PgpUtil.HashAlgorithmName(hash));
                    buffer.Set("Automatically selected signature hash algorithm: \"");
                    buffer.Append(selectedHashAlgorithm.GetText());
                    buffer.Append("\"");
                    LogInfo(buffer.GetText());
                }
            }
            if (encrypt)
            {
                byte cipher = 0;
                ElementList keys = recipientKeys;
                for (int i = 0; i < keys.GetCount(); i++)
                {
                    PgpKey key = (PgpKey)keys.GetItem(i);
                    if (!(key.HasPublicKey() || key.HasSecretKey()))
                    {
                        continue;
                    }
                    // The first character written by WritePrimaryKey is taken as the cipher id.
                    if (autoSelectCipher)
                    {
                        buffer.Reset();
                        key.WritePrimaryKey(buffer);
                        cipher = (byte)buffer.CharAt(0);
                    }
                    if (isSecret)
                    {
                        buffer.Reset();
                        key.WriteUserIdList(buffer);
                        compression = (byte)buffer.CharAt(0);
                    }
                    // With AllowOldPacketType on, a single recipient whose GetSecretKeyFlags() is
                    // 0 switches the whole message to the plain symmetric packet.
                    if (allowOldPacketType)
                    {
                        if (key.GetSecretKeyFlags() == 0)
                        {
                            hasPassphrase = false;
                        }
                    }
                }
                if (autoSelectCipher)
                {
                    ownerBuffer.Set(PgpUtil.SymmetricAlgorithmName(cipher));
                    buffer.Set("Automatically selected encryption algorithm: \"");
                    buffer.Append(ownerBuffer.GetText());
                    buffer.Append("\"");
                    LogInfo(buffer.GetText());
                }
            }
            // isSecret always stores a compression name, even when no key changed it. In that case
            // the configured compression comes back through selectedCompression.
            if (isSecret)
            {
                selectedCompression.Set(PgpUtil.CompressionName(compression));
                buffer.Set("Automatically selected compression method: \"");
                buffer.Append(selectedCompression.GetText());
                buffer.Append("\"");
                LogInfo(buffer.GetText());
            }
        }

        /// <summary>
        /// Decodes without holding the whole message. For a verify mode with detached signature
        /// data present, the signature is checked against the input stream. Otherwise the armor
        /// codec reads the input stream, and block type 99, the type EncodeStreaming sets when
        /// armor is off, means no armor was found. Armor headers are copied into the header list,
        /// block type 6 is verified as clear-signed text, and block type 5 is refused. Any other
        /// message is read packet by packet through ReadPackets.
        /// </summary>
        private void DecodeStreaming()
        {
            bool detached = false;
            bool clearSigned = false;
            PgpArmorCodec armor = new PgpArmorCodec();
            ListClearer.ClearList<ArrayList>(subkeys, 'Į', 'Ž');
            // Detached data counts only in ModeVerify and ModeDecryptAndVerify; in other modes it
            // is ignored and the input is decoded normally.
            if (options.Parent != null && options.Parent.GetLength() > 0 && (base.keyLength == ModeVerify || base.keyLength == ModeDecryptAndVerify))
            {
                detached = true;
                LogInfo("Detached signature is present");
                // A value accepted as a file path is replaced by that file's contents before use.
                if (PgpUtil.LooksLikeFilePath(options.Parent.GetText()))
                {
                    TextBuffer2 data = new TextBuffer2();
                    data.Set("Read deatched signature data from: \"");
                    data.b(options.Parent.GetText(), options.Parent.GetLength());
                    data.Append("\"");
                    LogInfo(data.GetText());
                    data.Reset();
                    PgpUtil.LoadKeyFile(options.Parent.GetText(), data);
                    options.Parent.bo(data);
                }
                LogVerbose("Checking if detached signature is ASCII armored or not");
                // A first byte with the high bit clear is taken as ASCII armor, because a binary
                // OpenPGP packet header always has that bit set.
                if (PgpUtil.HighBitClear(options.Parent.ToArray()[0]))
                {
                    LogVerbose("Detached signature is ASCII armored, starting to decode");
                    armor.DecodeFrom(options.Parent, false);
                    LogVerbose("ASCII armored decoding complete");
                    // Armored detached data must be a signature block, type 5, which
                    // EncodeInMemory writes for detached output; anything else is code 119.
                    if (armor.GetBlockType() != 5)
                    {
                        throw new ConnectionException(119, "Not a signature message.");
                    }
                    VerifyDetachedSignature(armor.GetOsMajorVersion(), armor.GetBinaryLength());
                }
                else
                {
                    LogVerbose("Detached signature is not ASCII armored");
                    VerifyDetachedSignature(options.Parent.ToArray(), options.Parent.GetLength());
                }
                // The detached data is cleared after one use, so the next verify run needs it set
                // again.
                options.Parent.Reset();
            }
            else
            {
                armor.SetProgressSink(this);
                armor.DecodeStream(inputStream, base.isLocked);
            }
            // Block type 99 means unarmored input with no headers, so the header list stays empty.
            if (armor.GetBlockType() != 99)
            {
                LogVerbose("Starting to read message headers");
                for (int i = 0; i < armor.GetHeaderCount(); i++)
                {
                    SessionHandler.CollectState<ArrayList, object>(subkeys, new TextAccumulator2(armor.GetHeaderName(i), armor.GetHeaderValue(i)), 101, 0);
                }
                LogVerbose("Finished reading message headers");
            }
            // With RecursiveDecryptMode 0, any header value containing "PGP Command Line" turns on
            // decoding literal data again as packets; without such a header it is off for this
            // run.
            if (preferenceIndex == 0)
            {
                options.IsComplete = false;
                int count = armor.GetHeaderCount();
                for (int i = 0; i < count; i++)
                {
                    TextBuffer2 header = new TextBuffer2();
                    header.Set(armor.GetHeaderValue(i));
                    if (header.IndexOf("PGP Command Line") >= 0)
                    {
                        options.IsComplete = true;
                        LogVerbose("Found special version header, will recursive decode the message.");
                        break;
                    }
                }
            }
            // Unarmored input and armored block types other than 5 and 6 fall through to packet
            // reading.
            if (!detached && armor.GetBlockType() != 99)
            {
                LogVerbose("Message is ASCII armored, starting to decode");
                if (armor.GetBlockType() == 6)
                {
                    clearSigned = true;
                    VerifyClearSignedStream(armor);
                }
                else if (armor.GetBlockType() == 5)
                {
                    throw new ConnectionException(119, "No signed message.");
                }
            }
            // Detached and clear-signed messages are finished here, so only other messages have
            // packets to read.
            if (!detached && !clearSigned)
            {
                SessionState3 state = new SessionState3();
                LogInfo("Starting to read packets");
                // The mode becomes three flags: decodeOnly for ModeDecodeOnly, decrypt for the two
                // decrypt modes and verify for the two verify modes.
                ReadPackets((IByteCounter)armor, base.keyLength == ModeDecodeOnly, base.keyLength == ModeDecrypt || base.keyLength == ModeDecryptAndVerify, base.keyLength == ModeVerify || base.keyLength == ModeDecryptAndVerify, state);
                LogInfo("Finished reading packets");
            }
        }

        /// <summary>
        /// Reads packets one at a time from source and acts on each as it arrives. It calls itself
        /// for compressed and decrypted contents with the same state, so one-pass counts and hashes
        /// from an outer level still apply to the literal data inside. state.Logger holds hash ids
        /// and state.Options3 the hash objects at matching positions, and VerifyWithHash relies on
        /// that pairing. The loop ends when no new packet is read, and leftover one-pass packets or
        /// unused leading signatures then raise code 134.
        /// </summary>
        private void ReadPackets(IByteCounter source, bool decodeOnly, bool decrypt, bool verify, SessionState3 state)
        {
            int packetState = StateNone;
            ElementList packets = new ElementList();
            ElementList signaturePackets = new ElementList();
            // Literal data is copied in 128 KiB chunks through this buffer.
            byte[] buffer = new byte[131072];
            while (true)
            {
                int index = packets.GetCount();
                LogVerbose("Reading next packet");
                // packets keeps every packet read at this level. When the call adds no packet, the
                // source is exhausted.
                KeyRingIo.I(source, packets);
                if (packets.GetCount() <= index)
                {
                    LogVerbose("No more packets");
                    break;
                }
                PgpPacket packet = (PgpPacket)packets.GetItem(index);
                LogPacket(packet);
                // The state is chosen only from the first packet of a group and then kept; for
                // example, a session-key packet (tag 1) keeps StateEncrypted for the tag 9 or 18
                // packet that follows. A marker packet (tag 10) leaves the state unset and is
                // skipped, and any other tag stops with code 123.
                if (packetState == StateNone)
                {
                    int tag = packet.GetTag();
                    if (tag == 1 || tag == 3 || tag == 9 || tag == 18)
                    {
                        packetState = StateEncrypted;
                        LogInfo("Found encrypted packet");
                    }
                    else if (tag == 2)
                    {
                        packetState = StateSigned;
                        LogInfo("Found signed packet");
                    }
                    else if (tag == 4)
                    {
                        packetState = StateOnePass;
                        LogInfo("Found one-pass signature packet");
                    }
                    else if (tag == 8)
                    {
                        packetState = StateCompressed;
                        LogInfo("Found compressed packet");
                    }
                    else if (tag == 11)
                    {
                        packetState = StateLiteral;
                        LogInfo("Found literal packet");
                    }
                    else if (tag == 10)
                    {
                        LogInfo("Skip marker packet");
                    }
                    else
                    {
                        throw new ConnectionException(123, "Unknown PGP message type");
                    }
                }
                switch (packetState)
                {
                    case StateEncrypted:
                        if (packet.GetTag() == 1)
                        {
                            TextBuffer2 keyId = new TextBuffer2();
                            CipherWriter sessionKey = (CipherWriter)packet;
                            keyId.Reset();
                            // The eight-byte recipient key id is formatted into keyId before it is
                            // reported.
                            PgpUtil.AddBase64(sessionKey.j(), 8, keyId);
                            this.OnRecipientInfo(keyId.GetText(), PgpUtil.PublicKeyAlgorithmName(sessionKey.y()));
                        }
                        else if (packet.GetTag() == 9 || packet.GetTag() == 18)
                        {
                            // ModeDecodeOnly stops at the encrypted data, after the recipient
                            // packets before it have been reported.
                            if (decodeOnly)
                            {
                                return;
                            }
                            // packets is passed along so the session-key packets read before this
                            // one can be searched for a key.
                            DecryptStreamingPacket(packet, packets, decodeOnly, decrypt, verify, state);
                        }
                        break;
                    case StateSigned:
                    case StateLiteral:
                        if (packet.GetTag() == 11)
                        {
                            LogInfo("Starting to output message");
                            LiteralDataPacket literal = (LiteralDataPacket)packet;
                            // With recursive decoding on, the literal data is first tried as
                            // nested packets. Any exception rewinds the literal so the loop below
                            // outputs it as plain data.
                            if (options.IsComplete)
                            {
                                try
                                {
                                    LogInfo("trying to recursive decode.");
                                    SessionState3 nested = new SessionState3();
                                    ReadPackets((IByteCounter)literal, decodeOnly, decrypt, verify, nested);
                                }
                                catch (Exception)
                                {
                                    LogInfo("Rrecursive decode fail, rolling back.");
                                    literal.ResetRead();
                                }
                            }
                            try
                            {
                                int read;
                                // ReadDecoded returns a negative count at the end. A zero count
                                // writes nothing and the loop continues.
                                do
                                {
                                    read = literal.ReadDecoded(buffer, 131072);
                                    if (read > 0)
                                    {
                                        if (verify)
                                        {
                                            // When no hash has been announced yet, all seven
                                            // preferred hashes are started so a later signature
                                            // can still find its algorithm. Ids and hash objects
                                            // are added at the same positions.
                                            if (state.Options3.GetCount() <= 0)
                                            {
                                                for (int i = 0; i < 7; i++)
                                                {
                                                    state.Logger.@do(PgpConstants2.PreferredHashAlgorithms[i]);
                                                    HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)PgpConstants2.PreferredHashAlgorithms[i]);
                                                    SessionHandler.CollectState<ArrayList, object>(state.Options3, hash, 441, 476);
                                                }
                                            }
                                            try
                                            {
                                                for (int i = 0; i < state.Options3.GetCount(); i++)
                                                {
                                                    PgpUtil.UpdateHashRange((HashAlgorithm)state.Options3.GetItem(i), buffer, 0, read);
                                                }
                                            }
                                            catch (CryptographicException ex)
                                            {
                                                throw new ConnectionException(ex);
                                            }
                                        }
                                        // Output is written whether or not verification is on, and
                                        // before any signature is checked.
                                        this.outputStream.WriteBlock(buffer, 0, read);
                                    }
                                } while (read >= 0);
                            }
                            catch (IOException ex)
                            {
                                throw new ConnectionException(ex, 116, "Error writing data.");
                            }
                            // The literal's file name is stored where the Filename option reads
                            // it.
                            passphraseBuffer.Set(literal.b());
                            LogInfo("Finished outputting message");
                            // Signatures that came before the literal data, with no one-pass
                            // packet, are checked once the whole literal has been hashed.
                            for (int i = 0; i < signaturePackets.GetCount(); i++)
                            {
                                LogInfo("Starting to verify message");
                                PgpVerifierKey signature = (PgpVerifierKey)signaturePackets.GetItem(i);
                                VerifyWithHash(signature, state.Logger, state.Options3);
                                LogInfo("Finished verifying message");
                                ListClearer.ClearList<ArrayList>(signaturePackets, '̒', '́');
                            }
                        }
                        else if (verify && packet.GetTag() == 2)
                        {
                            // RetryCount counts one-pass packets still waiting for their
                            // signature. With none pending, the signature comes before the data,
                            // so it is kept and its hash is started. Otherwise it closes a
                            // one-pass pair and is checked now against the hashes already filled.
                            if (state.RetryCount <= 0)
                            {
                                PgpVerifierKey signature = (PgpVerifierKey)packet;
                                int hashId = signature.GetHashAlgorithm();
                                SessionHandler.CollectState<ArrayList, object>(signaturePackets, packet, 640, 741);
                                state.Logger.@do((byte)(hashId & 255));
                                HashAlgorithm hash = PgpUtil.NewHashAlgorithm(hashId);
                                SessionHandler.CollectState<ArrayList, object>(state.Options3, hash, 566, 595);
                            }
                            else
                            {
                                LogInfo("Starting to verify message");
                                state.RetryCount--;
                                VerifyWithHash((PgpVerifierKey)packet, state.Logger, state.Options3);
                                LogInfo("Finished verifying message");
                            }
                        }
                        break;
                    case StateCompressed:
                        if (packet.GetTag() == 8)
                        {
                            LogInfo("Starting to decompress message");
                            ReadPackets((IByteCounter)(CompressedDataPacket)packet, decodeOnly, decrypt, verify, state);
                            LogInfo("Finished decompressing message");
                        }
                        break;
                    case StateOnePass:
                        LogInfo("Found One-pass signature, starting to compute hash");
                        // Each one-pass packet adds a pending count and starts a hash for its
                        // algorithm. The state returns to StateNone so the next packet is
                        // classified afresh.
                        if (verify)
                        {
                            state.RetryCount++;
                            DataWriter onePass = (DataWriter)packet;
                            state.Logger.@do((byte)(onePass.D() & 255));
                            HashAlgorithm hash = PgpUtil.NewHashAlgorithm(onePass.D());
                            SessionHandler.CollectState<ArrayList, object>(state.Options3, hash, 277, 368);
                        }
                        packetState = StateNone;
                        break;
                }
            }
            // Pending one-pass packets or unused leading signatures mean the structure was not
            // matched, giving code 134.
            if (state.RetryCount > 0 || signaturePackets.GetCount() > 0)
            {
                throw new ConnectionException(134, "Unsupported signature structure.");
            }
        }

        /// <summary>
        /// Finds a session key among the packets read before packet, then decrypts packet and reads
        /// its contents through ReadPackets. The first pass accepts an exact key-id match with a
        /// secret part, or a passphrase-protected session key when a passphrase is set. Only when
        /// that finds nothing does the second pass allow the wildcard key search, and the first
        /// session key found ends either pass.
        /// </summary>
        private void DecryptStreamingPacket(PgpPacket packet, ElementList packets, bool decodeOnly, bool decrypt, bool verify, SessionState3 state)
        {
            TextBuffer2 keyId = new TextBuffer2();
            TextBuffer2 sessionKey = new TextBuffer2();
            byte algorithm = 0;
            for (int i = 0; sessionKey.GetLength() <= 0 && i < packets.GetCount(); i++)
            {
                PgpPacket item = (PgpPacket)packets.GetItem(i);
                if (item.GetTag() == 1)
                {
                    CipherWriter encrypted = (CipherWriter)item;
                    keyId.Reset();
                    PgpUtil.AddBase64(encrypted.j(), 8, keyId);
                    // false keeps this pass to keys whose id matches directly.
                    PgpKey key = this.FindDecryptionKey(keyId.GetText(), false);
                    if (key != null)
                    {
                        key.SetKeyContext(this);
                        key.ApplyKeyFilter(encrypted);
                        sessionKey.S(encrypted.S(), encrypted.U());
                        algorithm = encrypted.G();
                    }
                }
                else if (item.GetTag() == 3)
                {
                    if (!PgpUtil.IsEmpty(GetInputFileName()))
                    {
                        SymmetricKeyEncSessionPacket symmetric = (SymmetricKeyEncSessionPacket)item;
                        // The passphrase is the text from GetInputFileName, which SetPassphrase
                        // sets.
                        symmetric.DecryptSessionKey(GetInputFileName(), sessionKey);
                        algorithm = symmetric.GetSymmetricAlgorithm();
                    }
                }
            }
            TextBuffer2 message = new TextBuffer2();
            message.Set("Symmetric algorithm is: ");
            message.Append(PgpUtil.SymmetricAlgorithmName(algorithm));
            LogInfo(message.GetText());
            // The loop condition skips this pass entirely once the first pass has a session key.
            for (int i = 0; sessionKey.GetLength() <= 0 && i < packets.GetCount(); i++)
            {
                PgpPacket item = (PgpPacket)packets.GetItem(i);
                if (item.GetTag() == 1)
                {
                    CipherWriter encrypted = (CipherWriter)item;
                    keyId.Reset();
                    PgpUtil.AddBase64(encrypted.j(), 8, keyId);
                    PgpKey key = this.FindDecryptionKey(keyId.GetText(), true);
                    if (key != null)
                    {
                        key.SetKeyContext(this);
                        key.ApplyKeyFilter(encrypted);
                        sessionKey.S(encrypted.S(), encrypted.U());
                        algorithm = encrypted.G();
                    }
                }
            }
            // No key found in either pass gives code 130.
            if (sessionKey.GetLength() <= 0)
            {
                throw new ConnectionException(130, "The required decryption key was not specified.");
            }
            // The cipher must be among the first 8 entries of PreferredSymmetricAlgorithms,
            // otherwise code 125.
            if (!PgpUtil.HasByte(PgpConstants2.PreferredSymmetricAlgorithms, 8, algorithm))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported symmetric algorithm: ");
                error.Append(PgpUtil.SymmetricAlgorithmName(algorithm));
                error.Append(".");
                throw new ConnectionException(125, error.GetText());
            }
            LogVerbose("Decrypted packets:");
            if (packet.GetTag() == 9)
            {
                SymmetricEncDataPacket data = (SymmetricEncDataPacket)packet;
                data.DecryptPrefix(sessionKey.ToArray(), sessionKey.GetLength(), (int)algorithm);
                ReadPackets((IByteCounter)data, decodeOnly, decrypt, verify, state);
            }
            else if (packet.GetTag() == 18)
            {
                SymmetricEncIntegrityPacket data = (SymmetricEncIntegrityPacket)packet;
                data.VerifyPrefix(sessionKey.ToArray(), sessionKey.GetLength(), algorithm);
                ReadPackets((IByteCounter)data, decodeOnly, decrypt, verify, state);
                // For tag 18 the trailer is checked only after all nested packets have been read.
                data.VerifyTrailer();
            }
        }

        /// <summary>
        /// Verifies a clear-signed armor block while streaming. The cleartext part is written to
        /// the output unchanged and hashed in its line-split form; then the signature part is
        /// collected, and each signature packet in it is checked against the hash for its
        /// algorithm. Hashes are started for the algorithms named in the armor's hash headers, or
        /// for all seven preferred ones when there are none, and hashIds and hashes keep matching
        /// positions.
        /// </summary>
        private void VerifyClearSignedStream(PgpArmorCodec armor)
        {
            TextBuffer2 message = new TextBuffer2();
            TextBuffer2 hashHeaders = new TextBuffer2();
            hashHeaders.Set(armor.GetHashHeaders());
            ElementList hashes = new ElementList();
            TextBuffer2 hashIds = new TextBuffer2();
            if (hashHeaders.GetLength() > 0)
            {
                // Walks a comma-separated list. Example "SHA1,SHA256" (length 11): the first pass
                // has start 0 and IndexOf gives 4, so the span is 4, and end becomes 5. The second
                // pass gets -1 from IndexOf, so end becomes 11 and the span is 6; end then becomes
                // 12, which ends the loop.
                int end = 0;
                int start = 0;
                TextBuffer2 name = new TextBuffer2();
                do
                {
                    start = end;
                    end = hashHeaders.IndexOf(",", start);
                    end = end < 0 ? hashHeaders.GetLength() : end;
                    name.k(hashHeaders.bv(start), end - start);
                    name.b();
                    hashIds.@do(PgpUtil.HashAlgorithmId(name.GetText()));
                    HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)PgpUtil.HashAlgorithmId(name.GetText()));
                    SessionHandler.CollectState<ArrayList, object>(hashes, hash, 149, 240);
                    end++;
                } while (end <= hashHeaders.GetLength());
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    hashIds.@do(PgpConstants2.PreferredHashAlgorithms[i]);
                    HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)PgpConstants2.PreferredHashAlgorithms[i]);
                    SessionHandler.CollectState<ArrayList, object>(hashes, hash, 17, 116);
                }
            }
            byte[] buffer = new byte[131072];
            TextBuffer2 line = new TextBuffer2();
            TextBuffer2 pending = new TextBuffer2();
            int read = 0;
            do
            {
                try
                {
                    // The true flag reads the cleartext part, and the loop stops on a negative
                    // count.
                    read = armor.ReadDecodedWithFlag(buffer, 131072, true);
                    if (read > 0)
                    {
                        line.Reset();
                        // pending carries an incomplete last line from one chunk to the next, so a
                        // line split across chunks is hashed only once it is whole.
                        PgpUtil.SplitChunkIntoLines(buffer, read, false, line, pending);
                        for (int i = 0; i < hashes.GetCount(); i++)
                        {
                            PgpUtil.UpdateHashRange((HashAlgorithm)hashes.GetItem(i), line.ToArray(), 0, line.GetLength());
                        }
                        this.outputStream.WriteBlock(buffer, 0, read);
                    }
                    else
                    {
                        // On a non-positive read, the partial line still in pending is hashed.
                        TextBuffer2 rest = new TextBuffer2();
                        PgpUtil.SplitIntoLines(pending, rest);
                        if (rest.GetLength() > 0)
                        {
                            for (int i = 0; i < hashes.GetCount(); i++)
                            {
                                PgpUtil.UpdateHash((HashAlgorithm)hashes.GetItem(i), rest.ToArray(), rest.GetLength());
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    throw new ConnectionException(ex, 116, "Error writing data.");
                }
                catch (CryptographicException ex)
                {
                    throw new ConnectionException(ex);
                }
            } while (read >= 0);
            TextBuffer2 signatureData = new TextBuffer2();
            // The false flag reads the signature part that follows the cleartext, and its bytes
            // are collected for parsing.
            do
            {
                read = armor.ReadDecodedWithFlag(buffer, 131072, false);
                if (read > 0)
                {
                    signatureData.F(buffer, read);
                }
            } while (read >= 0);
            ElementList packets = new ElementList();
            KeyRingIo.c(packets, signatureData.ToArray(), signatureData.GetLength());
            message.Set("Packets in clear signature: count = ");
            message.v(packets.GetCount());
            LogVerbose(message.GetText());
            LogPackets(packets);
            for (int i = 0; i < packets.GetCount(); i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 2)
                {
                    // Each signature is matched to its hash by algorithm id, and an algorithm with
                    // no started hash gives code 119.
                    VerifyWithHash((PgpVerifierKey)packet, hashIds, hashes);
                }
            }
        }

        /// <summary>
        /// Reports the signer, looks up its key and checks hash against the signature. The result
        /// is VerifyKeyNotFound when no key matches, otherwise succeeded or failed. With
        /// RequireValidSignature on, a missing key throws 114 and a failed check throws 119 before
        /// any result is reported; with it off, every result is only reported.
        /// </summary>
        private void VerifySignature(PgpVerifierKey signature, HashAlgorithm hash)
        {
            TextBuffer2 keyId = new TextBuffer2();
            PgpUtil.AddBase64(signature.GetIssuerKeyId(), 8, keyId);
            OnSignatureInfo(keyId.GetText(), PgpUtil.HashAlgorithmName(signature.GetHashAlgorithm()), PgpUtil.PublicKeyAlgorithmName(signature.GetPublicKeyAlgorithm()));
            int result = VerifyKeyNotFound;
            PgpKey key = FindVerifyingKey(keyId.GetText());
            if (key != null)
            {
                bool valid = key.VerifyData(signature, keyId.GetText(), hash);
                result = valid ? VerifySucceeded : VerifyFailed;
            }
            if (options.IsGroup)
            {
                if (result == VerifyKeyNotFound)
                {
                    throw new ConnectionException(114, "The required signer key could not be found.");
                }
                if (result == VerifyFailed)
                {
                    throw new ConnectionException(119, "The signature could not be verified.");
                }
            }
            this.ReportSignatureResult(keyId.GetText(), result);
        }

        /// <summary>
        /// Starts one hash per signature packet in order, streams the whole input through all of
        /// them while copying it to the output, then checks each signature with the hash at the
        /// same index. Input with no bytes throws 141 unless AllowEmptyInput is set.
        /// </summary>
        private void VerifyDetachedSignature(byte[] data, int length)
        {
            ElementList packets = new ElementList();
            TextBuffer2 message = new TextBuffer2();
            KeyRingIo.c(packets, data, length);
            message.Set("Packets in detached signature: count = ");
            message.v(packets.GetCount());
            LogVerbose(message.GetText());
            LogPackets(packets);
            ElementList hashes = new ElementList();
            for (int i = 0; i < packets.GetCount(); i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 2)
                {
                    HashAlgorithm hash = PgpUtil.NewHashAlgorithm(((PgpVerifierKey)packet).GetHashAlgorithm());
                    SessionHandler.CollectState<ArrayList, object>(hashes, hash, 131, 230);
                }
            }
            try
            {
                byte[] buffer = new byte[131072];
                bool hasData = false;
                int read;
                // The loop stops on the first Read that returns 0 or less.
                while ((read = inputStream.Read(buffer)) > 0)
                {
                    hasData = true;
                    for (int i = 0; i < hashes.GetCount(); i++)
                    {
                        PgpUtil.UpdateHashRange((HashAlgorithm)hashes.GetItem(i), buffer, 0, read);
                    }
                    this.outputStream.WriteBlock(buffer, 0, read);
                    UpdateProgress(read);
                }
                if (!base.isLocked && !hasData)
                {
                    throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
                }
            }
            catch (IOException ex)
            {
                throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), SessionBase.CodeRecordError, 264));
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
            // hashIndex advances only on signature packets, in the same order in which the hashes
            // were created above.
            int hashIndex = 0;
            for (int i = 0; i < packets.GetCount(); i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 2)
                {
                    HashAlgorithm hash = (HashAlgorithm)hashes.GetItem(hashIndex++);
                    this.VerifySignature((PgpVerifierKey)packet, hash);
                }
            }
        }

        /// <summary>
        /// Reads the whole input, or takes the detached signature data, into one buffer and removes
        /// ASCII armor when present. Clear-signed text and armored detached signatures are handled
        /// and return. Other data is parsed into a packet list and processed by DecodePackets.
        /// Empty data returns without output once AllowEmptyInput has allowed it.
        /// </summary>
        private void DecodeInMemory()
        {
            TextBuffer2 data = new TextBuffer2();
            bool detached = false;
            if (options.Parent != null && options.Parent.GetLength() > 0 && (base.keyLength == ModeVerify || base.keyLength == ModeDecryptAndVerify))
            {
                detached = true;
                LogInfo("Detached signature is present, starting to verify detached signature");
                if (PgpUtil.LooksLikeFilePath(options.Parent.GetText()))
                {
                    TextBuffer2 signature = new TextBuffer2();
                    signature.Set("Read deatched signature data from: \"");
                    signature.b(options.Parent.GetText(), options.Parent.GetLength());
                    signature.Append("\"");
                    LogInfo(signature.GetText());
                    signature.Reset();
                    PgpUtil.LoadKeyFile(options.Parent.GetText(), signature);
                    options.Parent.bo(signature);
                }
                // In detached mode the buffer holds the signature, and VerifyDetachedSignature
                // later reads the signed data from the input stream.
                data.bo(options.Parent);
                options.Parent.Reset();
            }
            else
            {
                ReadAll(inputStream, data);
                if (!base.isLocked && data.GetLength() <= 0)
                {
                    throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
                }
            }
            // Reached with empty data only when AllowEmptyInput is set, or when the detached data
            // was empty after loading.
            if (data.GetLength() <= 0)
            {
                return;
            }
            ListClearer.ClearList<ArrayList>(subkeys, 'þ', '\u00AD');
            if (PgpUtil.HighBitClear(data.ToArray()[0]))
            {
                PgpArmorCodec armor = new PgpArmorCodec();
                LogInfo("Message is ASCII armored, starting to decode ASCII armor");
                armor.DecodeFrom(data, false);
                // From here on, data holds the binary packets from inside the armor.
                data.S(armor.GetOsMajorVersion(), armor.GetBinaryLength());
                for (int i = 0; i < armor.GetHeaderCount(); i++)
                {
                    SessionHandler.CollectState<ArrayList, object>(subkeys, new TextAccumulator2(armor.GetHeaderName(i), armor.GetHeaderValue(i)), 259, 358);
                }
                if (armor.GetBlockType() == 6)
                {
                    this.VerifyClearSignedText(armor.GetArmorText(), armor.GetOsMajorVersion(), armor.GetBinaryLength());
                    return;
                }
                // An armored signature block is accepted only as detached data; on its own it
                // gives code 119.
                if (armor.GetBlockType() == 5)
                {
                    if (detached)
                    {
                        VerifyDetachedSignature(armor.GetOsMajorVersion(), armor.GetBinaryLength());
                    }
                    else
                    {
                        throw new ConnectionException(119, "Not a signed message.");
                    }
                    return;
                }
                if (preferenceIndex == 0)
                {
                    options.IsComplete = false;
                    int count = armor.GetHeaderCount();
                    for (int i = 0; i < count; i++)
                    {
                        TextBuffer2 header = new TextBuffer2();
                        header.Set(armor.GetHeaderValue(i));
                        if (header.IndexOf("PGP Command Line") >= 0)
                        {
                            options.IsComplete = true;
                            LogVerbose("Found special Version header, will recursive decode the message.");
                            break;
                        }
                    }
                }
            }
            else if (detached)
            {
                VerifyDetachedSignature(data.ToArray(), data.GetLength());
            }
            ElementList packets = new ElementList();
            KeyRingIo.c(packets, data.ToArray(), data.GetLength());
            LogInfo("Starting to decode packets");
            LogPackets(packets);
            DecodePackets(packets, base.keyLength == ModeDecodeOnly, base.keyLength == ModeDecrypt || base.keyLength == ModeDecryptAndVerify, base.keyLength == ModeVerify || base.keyLength == ModeDecryptAndVerify);
            LogInfo("Finished decoding packets");
        }

        /// <summary>
        /// Processes a packet list in place as a state machine. Each state replaces or removes the
        /// packets it handles and moves index back, so the new content at that position is
        /// classified again. The loop runs one step past the end with a null packet, so a run of
        /// encrypted packets at the end of the list is still decrypted. Literal data is decoded as
        /// a nested list through a recursive call.
        /// </summary>
        private void DecodePackets(ElementList packets, bool decodeOnly, bool decrypt, bool verify)
        {
            if (packets == null || packets.GetCount() <= 0)
            {
                return;
            }
            int packetState = StateNone;
            int start = 0;
            TextBuffer2 message = new TextBuffer2();
            for (int index = 0; index <= packets.GetCount(); index++)
            {
                PgpPacket packet = index < packets.GetCount() ? (PgpPacket)packets.GetItem(index) : null;
                switch (packetState)
                {
                    case StateNone:
                        if (packet == null)
                        {
                            return;
                        }
                        if (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)
                        {
                            packetState = StateEncrypted;
                            LogInfo("Found encrypted packet");
                        }
                        else if (packet.GetTag() == 2 || packet.GetTag() == 4)
                        {
                            packetState = StateSigned;
                            LogInfo("Found signed packet");
                        }
                        else if (packet.GetTag() == 8)
                        {
                            packetState = StateCompressed;
                            LogInfo("Found compressed packet");
                        }
                        else if (packet.GetTag() == 11)
                        {
                            packetState = StateLiteral;
                            LogInfo("Found literal packet");
                        }
                        else if (packet.GetTag() == 10)
                        {
                            LogInfo("Skip marker packet");
                        }
                        else
                        {
                            throw new ConnectionException(123, "Unknown PGP message type");
                        }
                        // start marks the first packet of the group, and index moves back so the
                        // same packet is handled under its new state in the next step.
                        if (packetState != StateNone)
                        {
                            start = index;
                            index--;
                        }
                        break;
                    case StateEncrypted:
                        // The encrypted group runs from start to the first packet that is not a
                        // session-key or encrypted packet, or to the end. Example: [tag 1, tag 18]
                        // with start 0; at index 2 the packet is null, so packets 0 and 1 are
                        // decrypted, removed and replaced by the plaintext packets starting at 0,
                        // and index moves back to revisit position 0.
                        if (!(packet != null && (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)))
                        {
                            // Without decrypt or decodeOnly the group is left in the list and the
                            // state returns to StateNone.
                            if (decodeOnly || decrypt)
                            {
                                ElementList decrypted = new ElementList();
                                LogInfo("Starting to decrypt message");
                                DecryptPackets(packets, start, index, decodeOnly, decrypted);
                                while (index > start)
                                {
                                    packets.RemoveAtIndex(start);
                                    index--;
                                }
                                for (int i = 0; i < decrypted.GetCount(); i++)
                                {
                                    packets.InsertItem(decrypted.GetItem(i), index + i);
                                }
                                LogInfo("Finished decrypting message");
                            }
                            packetState = StateNone;
                            index--;
                        }
                        break;
                    case StateSigned:
                        if (verify && packet != null)
                        {
                            LogInfo("Starting to verify message");
                            // A one-pass packet is paired with its signature by depth: nested
                            // one-pass packets raise it, signatures lower it, and the signature
                            // that brings it to 0 is the match. Example: [OPS a, OPS b, LIT, SIG
                            // b, SIG a] from index 0 gives depths 1, 2, 2, 1, 0, so SIG a at
                            // position 4 is checked against LIT.
                            if (packet.GetTag() == 4)
                            {
                                LiteralDataPacket literal = null;
                                int depth = 0;
                                int position;
                                for (position = index; position < packets.GetCount(); position++)
                                {
                                    PgpPacket item = (PgpPacket)packets.GetItem(position);
                                    if (item.GetTag() == 4)
                                    {
                                        depth++;
                                    }
                                    else if (item.GetTag() == 11)
                                    {
                                        literal = (LiteralDataPacket)item;
                                    }
                                    else if (item.GetTag() == 2)
                                    {
                                        depth--;
                                        if (depth == 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // A missing literal or no matching signature gives code 134.
                                if (!(literal != null && position < packets.GetCount()))
                                {
                                    throw new ConnectionException(134, "Unsupported signature structure.");
                                }
                                this.VerifyLiteral((PgpVerifierKey)packets.GetItem(position), literal);
                                // The signature is removed first because it sits at the higher
                                // position, so removing the one-pass packet afterwards does not
                                // shift it. The next step revisits the same index.
                                packets.RemoveAtIndex(position);
                                packets.RemoveAtIndex(index);
                                packetState = StateNone;
                                index--;
                            }
                            else if (packet.GetTag() == 2)
                            {
                                // A signature directly followed by a literal packet is verified
                                // against it and removed, leaving the literal at index for the
                                // next step.
                                if (index + 1 < packets.GetCount())
                                {
                                    PgpPacket next = (PgpPacket)packets.GetItem(index + 1);
                                    if (next.GetTag() == 11)
                                    {
                                        this.VerifyLiteral((PgpVerifierKey)packet, (LiteralDataPacket)next);
                                        packets.RemoveAtIndex(index);
                                        packetState = StateNone;
                                        index--;
                                    }
                                }
                            }
                            LogInfo("Finished verifying message");
                        }
                        break;
                    case StateCompressed:
                        // The compressed packet is replaced in place by its decompressed packets,
                        // and the next step starts with the first of them.
                        if (packet != null && packet.GetTag() == 8)
                        {
                            ElementList decompressed = new ElementList();
                            TextBuffer2 data = new TextBuffer2();
                            LogInfo("Starting to decompress message");
                            ((CompressedDataPacket)packet).Decompress(data);
                            KeyRingIo.c(decompressed, data.ToArray(), data.GetLength());
                            message.Set("Decompressed packets: count = ");
                            message.v(decompressed.GetCount());
                            LogVerbose(message.GetText());
                            LogPackets(decompressed);
                            packets.RemoveAtIndex(index);
                            for (int i = 0; i < decompressed.GetCount(); i++)
                            {
                                packets.InsertItem(decompressed.GetItem(i), index + i);
                            }
                            packetState = StateNone;
                            index--;
                            LogInfo("Finished decompressing message");
                        }
                        break;
                    case StateLiteral:
                        if (packet != null && packet.GetTag() == 11)
                        {
                            LogInfo("Starting to output message");
                            LiteralDataPacket literal = (LiteralDataPacket)packet;
                            bool recursed = false;
                            // A successful nested pass takes the place of writing this literal;
                            // any exception falls back to writing it as is.
                            if (options.IsComplete)
                            {
                                try
                                {
                                    LogInfo("trying to recursive decode.");
                                    ElementList nested = new ElementList();
                                    KeyRingIo.c(nested, literal.v(), literal.y());
                                    LogInfo("Starting to decode packets");
                                    LogPackets(packets);
                                    DecodePackets(nested, decodeOnly, decrypt, verify);
                                    recursed = true;
                                }
                                catch (Exception)
                                {
                                    LogInfo("Rrecursive decode finished.");
                                }
                            }
                            if (!recursed)
                            {
                                try
                                {
                                    this.outputStream.WriteBlock(literal.v(), 0, literal.y());
                                }
                                catch (IOException ex)
                                {
                                    throw new ConnectionException(ex, 116, "Error writing data.");
                                }
                                passphraseBuffer.Set(literal.b());
                                LogInfo("Finished outputing message");
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the position of the signature's hash id in hashIds, comparing the low byte of each
        /// character, and checks the signature with the hash object at the same position, passed
        /// through PgpUtil.Unwrap. The first match is used. With no match the result is code 119
        /// and nothing is reported.
        /// </summary>
        private void VerifyWithHash(PgpVerifierKey signature, TextBuffer2 hashIds, ElementList hashes)
        {
            for (int i = 0; i < hashIds.GetLength(); i++)
            {
                if (signature.GetHashAlgorithm() == (hashIds.CharAt(i) & 255))
                {
                    HashAlgorithm hash = PgpUtil.Unwrap((HashAlgorithm)hashes.GetItem(i));
                    this.VerifySignature(signature, hash);
                    return;
                }
            }
            throw new ConnectionException(119, "Cannot find hash value.");
        }

        /// <summary>
        /// Hashes the literal content with a fresh hash of the signature's algorithm, so signatures
        /// never share hash state here.
        /// </summary>
        private void VerifyLiteral(PgpVerifierKey signature, LiteralDataPacket literal)
        {
            HashAlgorithm hash = PgpUtil.NewHashAlgorithm(signature.GetHashAlgorithm());
            try
            {
                PgpUtil.UpdateHash(hash, literal.v(), literal.y());
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
            this.VerifySignature(signature, hash);
        }

        /// <summary>
        /// Writes the cleartext to the output before checking, so output exists even if a signature
        /// then fails. The signatures are verified against a literal built from the line-split form
        /// of that text.
        /// </summary>
        private void VerifyClearSignedText(string armorText, byte[] data, int length)
        {
            TextBuffer2 text = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            PgpUtil.AddDecodedText(text, armorText);
            try
            {
                this.outputStream.WriteBlock(text.ToArray(), 0, text.GetLength());
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex, 116, "Error writing data.");
            }
            ElementList packets = new ElementList();
            KeyRingIo.c(packets, data, length);
            message.Set("Packets in clear signature: count = ");
            message.v(packets.GetCount());
            LogVerbose(message.GetText());
            LogPackets(packets);
            TextBuffer2 canonical = new TextBuffer2();
            LiteralDataPacket literal = new LiteralDataPacket();
            PgpUtil.SplitIntoLines(text, canonical);
            literal.A(canonical.ToArray(), canonical.GetLength());
            literal.o(116);
            for (int i = 0; i < packets.GetCount(); i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 2)
                {
                    this.VerifyLiteral((PgpVerifierKey)packet, literal);
                }
            }
        }

        /// <summary>
        /// Decrypts the packets from start up to end (exclusive) and adds every packet found in the
        /// plaintext to decrypted. Every recipient is reported first, even in ModeDecodeOnly, which
        /// then returns with decrypted empty. The key search matches DecryptStreamingPacket: exact
        /// ids and the passphrase first, wildcard ids only if that fails.
        /// </summary>
        private void DecryptPackets(ElementList packets, int start, int end, bool decodeOnly, ElementList decrypted)
        {
            TextBuffer2 keyId = new TextBuffer2();
            for (int i = start; i < end; i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 1)
                {
                    CipherWriter encrypted = (CipherWriter)packet;
                    keyId.Reset();
                    PgpUtil.AddBase64(encrypted.j(), 8, keyId);
                    this.OnRecipientInfo(keyId.GetText(), PgpUtil.PublicKeyAlgorithmName(encrypted.y()));
                }
            }
            if (decodeOnly)
            {
                return;
            }
            TextBuffer2 sessionKey = new TextBuffer2();
            byte algorithm = 0;
            for (int i = start; sessionKey.GetLength() <= 0 && i < end; i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 1)
                {
                    CipherWriter encrypted = (CipherWriter)packet;
                    keyId.Reset();
                    PgpUtil.AddBase64(encrypted.j(), 8, keyId);
                    PgpKey key = this.FindDecryptionKey(keyId.GetText(), false);
                    if (key != null)
                    {
                        key.SetKeyContext(this);
                        key.ApplyKeyFilter(encrypted);
                        sessionKey.S(encrypted.S(), encrypted.U());
                        algorithm = encrypted.G();
                    }
                }
                else if (packet.GetTag() == 3)
                {
                    if (!PgpUtil.IsEmpty(GetInputFileName()))
                    {
                        SymmetricKeyEncSessionPacket symmetric = (SymmetricKeyEncSessionPacket)packet;
                        symmetric.DecryptSessionKey(GetInputFileName(), sessionKey);
                        algorithm = symmetric.GetSymmetricAlgorithm();
                    }
                }
            }
            TextBuffer2 message = new TextBuffer2();
            message.Set("Symmetric algorithm is: ");
            message.Append(PgpUtil.SymmetricAlgorithmName(algorithm));
            LogInfo(message.GetText());
            for (int i = start; sessionKey.GetLength() <= 0 && i < end; i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 1)
                {
                    CipherWriter encrypted = (CipherWriter)packet;
                    keyId.Reset();
                    PgpUtil.AddBase64(encrypted.j(), 8, keyId);
                    PgpKey key = this.FindDecryptionKey(keyId.GetText(), true);
                    if (key != null)
                    {
                        key.SetKeyContext(this);
                        key.ApplyKeyFilter(encrypted);
                        sessionKey.S(encrypted.S(), encrypted.U());
                        algorithm = encrypted.G();
                    }
                }
            }
            if (sessionKey.GetLength() <= 0)
            {
                throw new ConnectionException(130, "The required decryption key was not specified.");
            }
            // The same rule as in streaming applies: only the first 8 preferred ciphers are
            // accepted, otherwise code 125.
            if (!PgpUtil.HasByte(PgpConstants2.PreferredSymmetricAlgorithms, 8, algorithm))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported symmetric algorithm: ");
                error.Append(PgpUtil.SymmetricAlgorithmName(algorithm));
                error.Append(".");
                throw new ConnectionException(125, error.GetText());
            }
            LogVerbose("Decrypted packets:");
            TextBuffer2 plain = new TextBuffer2();
            // Only tag 9 and 18 packets produce plaintext. Session-key packets in the range leave
            // plain empty and add nothing.
            for (int i = start; i < end; i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                plain.Reset();
                if (packet.GetTag() == 9)
                {
                    SymmetricEncDataPacket data = (SymmetricEncDataPacket)packet;
                    data.DecryptInto(sessionKey.ToArray(), sessionKey.GetLength(), algorithm, plain);
                }
                else if (packet.GetTag() == 18)
                {
                    SymmetricEncIntegrityPacket data = (SymmetricEncIntegrityPacket)packet;
                    data.DecryptAndVerify(sessionKey.ToArray(), sessionKey.GetLength(), algorithm, plain);
                    data.VerifyTrailer();
                }
                if (plain.GetLength() > 0)
                {
                    KeyRingIo.c(decrypted, plain.ToArray(), plain.GetLength());
                }
            }
            LogPackets(decrypted);
        }

        /// <summary>
        /// Encodes while reading input in 128 KiB chunks through a chain of writers. The literal
        /// packet writes into the compressed packet, the compressed packet into the encrypted
        /// packet, and the encrypted packet into the armor codec over the output stream; layers
        /// that are off are left out. Clear signing goes to ClearSignStreaming, and detached
        /// signing goes to EncodeInMemory.
        /// </summary>
        private void EncodeStreaming()
        {
            bool sign = base.keyLength == ModeSign || base.keyLength == ModeSignAndEncrypt;
            if (sign && clearSign)
            {
                LogInfo("Clear signature selected, encryption and compression will be ignored");
                ClearSignStreaming();
                return;
            }
            if (sign && base.isPrimary)
            {
                EncodeInMemory();
                return;
            }
            PgpArmorCodec armor = new PgpArmorCodec();
            AddHeaders(armor);
            armor.SetWrapLines(options.HasChildren);
            // Block type 0 is used when armor is on and 99 when it is off; DecodeStreaming treats
            // 99 as unarmored.
            armor.SetBlockType(GetTimeoutValue() ? 0 : 99);
            armor.BeginEncode(this.outputStream);
            // Compression is skipped when the compression name maps to id 0.
            bool compress = PgpUtil.CompressionAlgorithmId(GetEncryptionAlgorithm()) != 0;
            bool encrypt = base.keyLength == ModeEncrypt || base.keyLength == ModeSignAndEncrypt;
            if (encrypt && PgpUtil.SymmetricAlgorithmId(GetDefaultCompression()) == 0)
            {
                encrypt = false;
            }
            IStreamControl target = (IStreamControl)armor;
            TextBuffer2 message = new TextBuffer2();
            SymmetricEncDataPacket encrypted = new SymmetricEncDataPacket();
            SymmetricEncIntegrityPacket protectedPacket = new SymmetricEncIntegrityPacket();
            CompressedDataPacket compressed = new CompressedDataPacket();
            if (encrypt)
            {
                message.Set("Starting to encrypt, encryption algorithm is ");
                message.Append(GetCompressionAlgorithm());
                LogInfo(message.GetText());
                // hasPassphrase picks the integrity-protected packet. WriteSessionKeys writes the
                // session-key packets to the outer target before the encrypted layer becomes the
                // target.
                if (hasPassphrase)
                {
                    protectedPacket.SetSink(target);
                    this.WriteSessionKeys(target, protectedPacket);
                    target = (IStreamControl)protectedPacket;
                }
                else
                {
                    encrypted.SetSink(target);
                    this.WriteSessionKeys(target, encrypted);
                    target = (IStreamControl)encrypted;
                }
            }
            // target always ends as the innermost writer, so each layer added later wraps the ones
            // before it.
            if (compress)
            {
                message.Set("Starting to compress, compression algorithm is ");
                message.Append(GetEncryptionAlgorithm());
                LogInfo(message.GetText());
                compressed.SetSink(target);
                compressed.SetLevel(base.algorithmCode);
                compressed.SetAlgorithm(PgpUtil.CompressionAlgorithmId(GetEncryptionAlgorithm()));
                LogPacket(compressed);
                target = (IStreamControl)compressed;
            }
            ElementList signers = userIds;
            HashAlgorithm hash = null;
            // One-pass packets go into the same chain before the literal data, and the hash then
            // follows the raw input bytes as they are written.
            if (sign)
            {
                message.Set("Starting one pass signature, signing algorithm is ");
                message.Append(GetSigningAlgorithm());
                LogInfo(message.GetText());
                byte hashId = PgpUtil.HashAlgorithmId(GetSigningAlgorithm());
                // The hash must be among the first seven preferred entries, otherwise code 126,
                // before anything is written through the chain.
                if (!PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashId))
                {
                    TextBuffer2 error = new TextBuffer2();
                    error.Set("Unsupported signing algorithm: ");
                    error.Append(GetSigningAlgorithm());
                    error.Append(".");
                    throw new ConnectionException(126, error.GetText());
                }
                TextBuffer2 data = new TextBuffer2();
                ElementList packets = new ElementList();
                hash = PgpUtil.NewHashAlgorithm((int)hashId);
                AddSignaturePackets(hash, signers, packets, true, false);
                LogPackets(packets);
                KeyRingIo.m(packets, data);
                target.WriteBytes(data.ToArray(), data.GetLength());
            }
            LogInfo("Starting to write PGPLiteralDataPacket");
            LiteralDataPacket literal = new LiteralDataPacket();
            // The literal file name comes from the Filename option or is derived from the input
            // file path. A derived name stays in passphraseBuffer until ResetState.
            if (passphraseBuffer.GetLength() > 0)
            {
                literal.L(passphraseBuffer.GetText());
            }
            else if (base.keyIdBuffer.GetLength() > 0)
            {
                PgpUtil.AddLiteralText(base.keyIdBuffer.GetText(), passphraseBuffer);
                literal.L(passphraseBuffer.GetText());
            }
            literal.SetSink(target);
            LogPacket(literal);
            int read = 0;
            byte[] buffer = new byte[131072];
            bool hasData = false;
            do
            {
                try
                {
                    read = inputStream.ReadBlock(buffer, 0, 131072);
                }
                catch (IOException ex)
                {
                    throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 436, 403));
                }
                if (read > 0)
                {
                    hasData = true;
                    literal.WriteBytes(buffer, read);
                    if (sign)
                    {
                        try
                        {
                            PgpUtil.UpdateHash(hash, buffer, read);
                        }
                        catch (CryptographicException ex)
                        {
                            throw new ConnectionException(ex);
                        }
                    }
                }
                // UpdateProgress ignores counts of 0 or less, including the final negative read.
                UpdateProgress(read);
            } while (read >= 0);
            // The empty-input check runs after the headers and one-pass packets have already gone
            // into the chain.
            if (!base.isLocked && !hasData)
            {
                throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
            }
            literal.FinishEncode(false);
            LogInfo("Finished writing PGPLiteralDataPacket");
            // Signature packets follow the literal data inside the same compression and encryption
            // layers.
            if (sign)
            {
                message.Set("Starting signing, signing algorithm is ");
                message.Append(GetSigningAlgorithm());
                LogInfo(message.GetText());
                TextBuffer2 data = new TextBuffer2();
                ElementList packets = new ElementList();
                AddSignaturePackets(hash, signers, packets, false, true);
                LogPackets(packets);
                KeyRingIo.m(packets, data);
                target.WriteBytes(data.ToArray(), data.GetLength());
                LogInfo("Finished signing");
            }
            // FinishEncode(true) is called only on the innermost target.
            target.FinishEncode(true);
            if (compress)
            {
                LogInfo("Finished compressing data");
            }
            if (encrypt)
            {
                LogInfo("Finished encrypting data");
            }
        }

        /// <summary>
        /// Writes the session-key packets for the chosen cipher to target, then gives the same
        /// session key to the encrypted packet. packet must be the integrity-protected type when
        /// hasPassphrase is true and the plain type otherwise, which is how EncodeStreaming passes
        /// it. A cipher id of 0 writes nothing, and a cipher outside the first 8 preferred entries
        /// gives code 125.
        /// </summary>
        private void WriteSessionKeys(IStreamControl target, CompressedPacketBase packet)
        {
            byte algorithm = PgpUtil.SymmetricAlgorithmId(GetCompressionAlgorithm());
            if (algorithm == 0)
            {
                return;
            }
            if (!PgpUtil.HasByte(PgpConstants2.PreferredSymmetricAlgorithms, 8, algorithm))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported symmetric algorithm: ");
                error.Append(GetCompressionAlgorithm());
                error.Append(".");
                throw new ConnectionException(125, error.GetText());
            }
            TextBuffer2 sessionKey = new TextBuffer2();
            ElementList packets = new ElementList();
            this.CreateSessionKeyPackets(packets, sessionKey);
            LogPackets(packets);
            TextBuffer2 data = new TextBuffer2();
            KeyRingIo.m(packets, data);
            // The session-key packets go to the outer writer, so they come before the encrypted
            // packet in the output.
            target.WriteBytes(data.ToArray(), data.GetLength());
            if (hasPassphrase)
            {
                ((SymmetricEncIntegrityPacket)packet).InitializeDecryption(sessionKey.ToArray(), sessionKey.GetLength(), (int)algorithm);
            }
            else
            {
                ((SymmetricEncDataPacket)packet).PrepareResyncCipher(sessionKey.ToArray(), sessionKey.GetLength(), algorithm);
            }
        }

        /// <summary>
        /// Writes the input unchanged inside a clear-signed armor, block type 6, while hashing its
        /// line-ending-normalized, line-split form, then appends the signatures. The hash must be
        /// among the first seven preferred entries, otherwise code 126. pending keeps an incomplete
        /// line between chunks so splitting always sees whole lines.
        /// </summary>
        private void ClearSignStreaming()
        {
            byte hashId = PgpUtil.HashAlgorithmId(GetSigningAlgorithm());
            if (!PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashId))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported signing algorithm: ");
                error.Append(GetSigningAlgorithm());
                error.Append(".");
                throw new ConnectionException(126, error.GetText());
            }
            PgpArmorCodec armor = new PgpArmorCodec();
            AddHeaders(armor);
            armor.SetBlockType(6);
            armor.SetHashHeaders(GetSigningAlgorithm());
            HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)hashId);
            armor.BeginEncode(this.outputStream);
            LogInfo("Starting to write message");
            int read = 0;
            byte[] buffer = new byte[131072];
            bool hasData = false;
            TextBuffer2 canonical = new TextBuffer2();
            TextBuffer2 escaped = new TextBuffer2();
            TextBuffer2 pending = new TextBuffer2();
            do
            {
                try
                {
                    read = inputStream.ReadBlock(buffer, 0, 131072);
                }
                catch (IOException ex)
                {
                    throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 367, 328));
                }
                if (read > 0)
                {
                    hasData = true;
                    // The raw bytes go to the armor, while the hash below sees only the normalized
                    // form.
                    armor.WriteBuffered(buffer, read, true);
                    try
                    {
                        canonical.Reset();
                        escaped.Reset();
                        PgpUtil.NormalizeLineEndings(buffer, read, escaped);
                        PgpUtil.SplitChunkIntoLines(escaped.ToArray(), escaped.GetLength(), false, canonical, pending);
                        PgpUtil.UpdateHash(hash, canonical.ToArray(), canonical.GetLength());
                    }
                    catch (CryptographicException ex)
                    {
                        throw new ConnectionException(ex);
                    }
                }
                else
                {
                    // On a non-positive read, the partial line left in pending is normalized and
                    // hashed.
                    TextBuffer2 rest = new TextBuffer2();
                    escaped.Reset();
                    PgpUtil.NormalizeLineEndings(pending.ToArray(), pending.GetLength(), escaped);
                    PgpUtil.SplitIntoLines(escaped, rest);
                    if (rest.GetLength() > 0)
                    {
                        try
                        {
                            PgpUtil.UpdateHash(hash, rest.ToArray(), rest.GetLength());
                        }
                        catch (CryptographicException ex)
                        {
                            throw new ConnectionException(ex);
                        }
                    }
                }
                UpdateProgress(read);
            } while (read >= 0);
            // The empty-input check comes after the armor has been started, so some armor may
            // already be written when it throws 141.
            if (!base.isLocked && !hasData)
            {
                throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
            }
            LogInfo("Finished writing message");
            TextBuffer2 message = new TextBuffer2();
            message.Set("Starting signing, signing algorithm is ");
            message.Append(GetSigningAlgorithm());
            LogInfo(message.GetText());
            ElementList signers = userIds;
            ElementList packets = new ElementList();
            // The signatures are made from the single hash filled above, passed to
            // AddSignaturePackets in signature mode.
            AddSignaturePackets(hash, signers, packets, false, true);
            LogInfo("Finished signing");
            TextBuffer2 data = new TextBuffer2();
            KeyRingIo.m(packets, data);
            armor.WriteBytes(data.ToArray(), data.GetLength());
            armor.FinishEncode(true);
        }

        /// <summary>
        /// Adds one packet per signing key with a secret part: one-pass headers when onePass is
        /// set, finished signatures when signature is set. Exactly one flag must be set; both false
        /// does nothing and both true throws 508. Keys without a secret part are skipped, and none
        /// at all gives code 120. In signature mode each key signs PgpUtil.Unwrap of the shared
        /// hash.
        /// </summary>
        private void AddSignaturePackets(HashAlgorithm hash, ElementList signers, ElementList packets, bool onePass, bool signature)
        {
            if (!onePass && !signature)
            {
                return;
            }
            if (onePass && signature)
            {
                throw new ConnectionException(508, "Should not happen!");
            }
            byte hashId = PgpUtil.HashAlgorithmId(GetSigningAlgorithm());
            int count = 0;
            for (int i = 0; i < signers.GetCount(); i++)
            {
                PgpKey key = (PgpKey)signers.GetItem(i);
                if (!key.HasSecretKey())
                {
                    continue;
                }
                count++;
                if (onePass)
                {
                    for (int j = 0; j < packets.GetCount(); j++)
                    {
                        PgpPacket packet = (PgpPacket)packets.GetItem(j);
                        if (packet.GetTag() == 4)
                        {
                            ((DataWriter)packet).L(true);
                        }
                    }
                    DataWriter header = new DataWriter();
                    // SetPreferredCipher fills the one-pass header for this key and hash id.
                    key.SetPreferredCipher(hashId, header);
                    SessionHandler.CollectState<ArrayList, object>(packets, header, 841, 812);
                }
                if (signature)
                {
                    PgpVerifierKey signaturePacket = new PgpVerifierKey();
                    HashAlgorithm copy = PgpUtil.Unwrap(hash);
                    key.SetKeyContext(this);
                    key.SignData(copy, hashId, signaturePacket);
                    SessionHandler.CollectState<ArrayList, object>(packets, signaturePacket, 3, 102);
                }
            }
            if (count == 0)
            {
                throw new ConnectionException(120, "A signing key was not specified.");
            }
        }

        /// <summary>
        /// Builds the whole packet list in memory: the literal, optional one-pass and signature
        /// packets around it, compression over the serialized list, then encryption over that
        /// result. Detached mode skips all of that and produces signature packets only. The list is
        /// serialized once, wrapped in armor when enabled (block 5 for detached, 0 otherwise) and
        /// written in a single block.
        /// </summary>
        private void EncodeInMemory()
        {
            bool sign = base.keyLength == ModeSign || base.keyLength == ModeSignAndEncrypt;
            if (sign && clearSign)
            {
                LogInfo("Clear signature selected, encryption and compression will be ignored");
                ClearSignInMemory();
                return;
            }
            ElementList packets = new ElementList();
            if (base.isPrimary)
            {
                LogInfo("Detached signature selected, encryption and compression will be ignored");
                CreateDetachedSignatures(packets);
            }
            else
            {
                bool compress = PgpUtil.CompressionAlgorithmId(GetEncryptionAlgorithm()) != 0;
                bool encrypt = base.keyLength == ModeEncrypt || base.keyLength == ModeSignAndEncrypt;
                if (encrypt && PgpUtil.SymmetricAlgorithmId(GetDefaultCompression()) == 0)
                {
                    encrypt = false;
                }
                LiteralDataPacket literal = new LiteralDataPacket();
                TextBuffer2 data = new TextBuffer2();
                LogInfo("Starting to build PGPLiteralDataPacket");
                // The whole input is read before any packet is built, so memory use grows with
                // input size.
                ReadAll(inputStream, data);
                if (!base.isLocked && data.GetLength() <= 0)
                {
                    throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
                }
                if (passphraseBuffer.GetLength() > 0)
                {
                    literal.L(passphraseBuffer.GetText());
                }
                else if (base.keyIdBuffer.GetLength() > 0)
                {
                    PgpUtil.AddLiteralText(base.keyIdBuffer.GetText(), passphraseBuffer);
                    literal.L(passphraseBuffer.GetText());
                }
                literal.A(data.ToArray(), data.GetLength());
                LogPacket(literal);
                LogInfo("Finished building PGPLiteralDataPacket");
                TextBuffer2 message = new TextBuffer2();
                if (sign)
                {
                    message.Set("Starting signing, signing algorithm is ");
                    message.Append(GetSigningAlgorithm());
                    LogInfo(message.GetText());
                    ListClearer.ClearList<ArrayList>(packets, 'Š', 'ĳ');
                    // SignLiteral adds the literal itself, so only the unsigned branch below adds
                    // it directly.
                    SignLiteral(literal, packets);
                    LogPackets(packets);
                    LogInfo("Finished signing");
                }
                else
                {
                    SessionHandler.CollectState<ArrayList, object>(packets, literal, 109, 8);
                }
                if (compress)
                {
                    message.Set("Starting to compress, compression algorithm is ");
                    message.Append(GetEncryptionAlgorithm());
                    LogInfo(message.GetText());
                    CompressedDataPacket compressed = new CompressedDataPacket();
                    TextBuffer2 plain = new TextBuffer2();
                    compressed.SetLevel(base.algorithmCode);
                    compressed.SetAlgorithm(PgpUtil.CompressionAlgorithmId(GetEncryptionAlgorithm()));
                    KeyRingIo.m(packets, plain);
                    // The serialized packets are passed to CompressedDataPacket.Decompress, and
                    // the list is then replaced by that single compressed packet.
                    compressed.Decompress(plain.ToArray(), plain.GetLength());
                    ListClearer.ClearList<ArrayList>(packets, 'ɬ', 'ȿ');
                    SessionHandler.CollectState<ArrayList, object>(packets, compressed, 772, 865);
                    LogPackets(packets);
                    LogInfo("Finished compressing data");
                }
                if (encrypt)
                {
                    message.Set("Starting to encrypt, encryption algorithm is ");
                    message.Append(GetCompressionAlgorithm());
                    LogInfo(message.GetText());
                    // EncryptPackets replaces the list with session-key packets and one encrypted
                    // packet.
                    EncryptPackets(packets);
                    LogPackets(packets);
                    LogInfo("Finished encrypting data");
                }
            }
            LogInfo("Starting to write output");
            LogPackets(packets);
            TextBuffer2 output = new TextBuffer2();
            KeyRingIo.m(packets, output);
            ListClearer.ClearList<ArrayList>(packets, 'ɿ', 'Ȭ');
            if (GetTimeoutValue())
            {
                PgpArmorCodec armor = new PgpArmorCodec();
                AddHeaders(armor);
                armor.SetWrapLines(options.HasChildren);
                armor.SetBlockType(base.isPrimary ? 5 : 0);
                armor.SetBinaryData(output.ToArray(), output.GetLength());
                output.Reset();
                armor.WriteArmor(output);
            }
            try
            {
                this.outputStream.WriteBlock(output.ToArray(), 0, output.GetLength());
            }
            catch (IOException ex)
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("An I/O exception has occurred: ");
                error.Append(ConnectionException.GetExceptionText(ex));
                throw new ConnectionException(116, error.GetText());
            }
            LogInfo("Finished writing output");
        }

        /// <summary>
        /// Copies each header in the header list into the armor unless the armor already has a
        /// header with that name, adding one slot per copy. The first entry for a name wins.
        /// </summary>
        private void AddHeaders(PgpArmorCodec armor)
        {
            for (int i = 0; i < subkeys.GetCount(); i++)
            {
                TextAccumulator2 header = (TextAccumulator2)subkeys.GetItem(i);
                string name = header.GetFrameworkLabel();
                string value = header.GetBuffer();
                if (armor.FindHeaderIndex(name) < 0)
                {
                    int count = armor.GetHeaderCount();
                    armor.SetHeaderCount(count + 1);
                    armor.SetHeaderName(count, name);
                    armor.SetHeaderValue(count, value);
                }
            }
        }

        /// <summary>
        /// Keeps hashes and usable at the same positions as signers, with a null hash and a 0 flag
        /// for keys without a secret part, so the final loop can take hashes.GetItem(i) for signer
        /// i. The input is only hashed, not copied to output. Example: signers [A with secret, B
        /// without, C with] give flags 1, 0, 1, and signatures come out for A and then C.
        /// </summary>
        private void CreateDetachedSignatures(ElementList packets)
        {
            byte hashId = PgpUtil.HashAlgorithmId(GetSigningAlgorithm());
            if (!PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashId))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported signing algorithm: ");
                error.Append(GetSigningAlgorithm());
                error.Append(".");
                throw new ConnectionException(126, error.GetText());
            }
            ElementList signers = userIds;
            int count = 0;
            ElementList hashes = new ElementList();
            TextBuffer2 usable = new TextBuffer2();
            for (int i = 0; i < signers.GetCount(); i++)
            {
                PgpKey key = (PgpKey)signers.GetItem(i);
                if (key.HasSecretKey())
                {
                    HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)hashId);
                    usable.@do(1);
                    SessionHandler.CollectState<ArrayList, object>(hashes, hash, 483, 390);
                    count++;
                }
                else
                {
                    SessionHandler.CollectState<ArrayList, object>(hashes, null, 224, 133);
                    usable.@do(0);
                }
            }
            if (count == 0)
            {
                throw new ConnectionException(120, "A signing key was not specified.");
            }
            try
            {
                byte[] buffer = new byte[131072];
                bool hasData = false;
                int read;
                while ((read = inputStream.Read(buffer)) > 0)
                {
                    hasData = true;
                    for (int i = 0; i < hashes.GetCount(); i++)
                    {
                        if (usable.CharAt(i) != 0 && hashes.GetItem(i) != null)
                        {
                            PgpUtil.UpdateHashRange((HashAlgorithm)hashes.GetItem(i), buffer, 0, read);
                        }
                    }
                    UpdateProgress(read);
                }
                if (!base.isLocked && !hasData)
                {
                    throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
                }
            }
            catch (IOException ex)
            {
                throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 393, 430));
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
            for (int i = 0; i < signers.GetCount(); i++)
            {
                PgpKey key = (PgpKey)signers.GetItem(i);
                if (key.HasSecretKey())
                {
                    PgpVerifierKey signature = new PgpVerifierKey();
                    key.SetKeyContext(this);
                    key.SignData((HashAlgorithm)hashes.GetItem(i), hashId, signature);
                    SessionHandler.CollectState<ArrayList, object>(packets, signature, 876, 777);
                }
            }
        }

        /// <summary>
        /// Signs the line-ending-normalized, line-split form of the whole input but puts the
        /// original text into the clear-signed armor. Only the signature packets from SignLiteral
        /// go into the binary part.
        /// </summary>
        private void ClearSignInMemory()
        {
            TextBuffer2 data = new TextBuffer2();
            TextBuffer2 canonical = new TextBuffer2();
            TextBuffer2 escaped = new TextBuffer2();
            LiteralDataPacket literal = new LiteralDataPacket();
            ReadAll(inputStream, data);
            PgpUtil.NormalizeLineEndings(data.ToArray(), data.GetLength(), escaped);
            PgpUtil.SplitIntoLines(escaped, canonical);
            // The empty check uses the normalized text, after the whole input has been read.
            if (!base.isLocked && canonical.GetLength() <= 0)
            {
                throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
            }
            literal.A(canonical.ToArray(), canonical.GetLength());
            literal.o(116);
            ElementList signaturePackets = new ElementList();
            ElementList packets = new ElementList();
            SignLiteral(literal, packets);
            for (int i = 0; i < packets.GetCount(); i++)
            {
                PgpPacket packet = (PgpPacket)packets.GetItem(i);
                if (packet.GetTag() == 2)
                {
                    SessionHandler.CollectState<ArrayList, object>(signaturePackets, packet, 670, 763);
                }
            }
            PgpArmorCodec armor = new PgpArmorCodec();
            TextBuffer2 text = new TextBuffer2();
            TextBuffer2 output = new TextBuffer2();
            AddHeaders(armor);
            armor.SetBlockType(6);
            PgpUtil.AddBytes(text, data.ToArray(), 0, data.GetLength());
            armor.SetArmorText(text.GetText());
            armor.SetHashHeaders(GetSigningAlgorithm());
            escaped.Reset();
            KeyRingIo.m(signaturePackets, escaped);
            armor.SetBinaryData(escaped.ToArray(), escaped.GetLength());
            armor.WriteArmor(output);
            try
            {
                this.outputStream.WriteBlock(output.ToArray(), 0, output.GetLength());
            }
            catch (IOException ex)
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("An I/O exception has occurred: ");
                error.Append(ConnectionException.GetExceptionText(ex));
                throw new ConnectionException(ex, 116, error.GetText());
            }
        }

        /// <summary>
        /// Puts the literal into packets. For each key with a secret part, it hashes the literal
        /// content separately and places that key's header before the literal and its signature
        /// after it. Example with keys A then B: [LIT] becomes [OPS A, LIT, SIG A], then [OPS A,
        /// OPS B, LIT, SIG B, SIG A], the nesting DecodePackets pairs by depth.
        /// </summary>
        private void SignLiteral(LiteralDataPacket literal, ElementList packets)
        {
            byte hashId = PgpUtil.HashAlgorithmId(GetSigningAlgorithm());
            if (!PgpUtil.HasByte(PgpConstants2.PreferredHashAlgorithms, 7, hashId))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported signing algorithm: ");
                error.Append(GetSigningAlgorithm());
                error.Append(".");
                throw new ConnectionException(126, error.GetText());
            }
            ElementList signers = userIds;
            int count = 0;
            SessionHandler.CollectState<ArrayList, object>(packets, literal, 239, 138);
            for (int i = 0; i < signers.GetCount(); i++)
            {
                PgpKey key = (PgpKey)signers.GetItem(i);
                if (!key.HasSecretKey())
                {
                    continue;
                }
                DataWriter header = new DataWriter();
                key.SetPreferredCipher(hashId, header);
                HashAlgorithm hash = PgpUtil.NewHashAlgorithm((int)hashId);
                try
                {
                    PgpUtil.UpdateHash(hash, literal.v(), literal.y());
                }
                catch (CryptographicException ex)
                {
                    throw new ConnectionException(ex);
                }
                PgpVerifierKey signature = new PgpVerifierKey();
                key.SetKeyContext(this);
                key.SignData(hash, hashId, signature);
                count++;
                for (int j = 0; j < packets.GetCount(); j++)
                {
                    PgpPacket packet = (PgpPacket)packets.GetItem(j);
                    if (packet.GetTag() == 4)
                    {
                        ((DataWriter)packet).L(true);
                    }
                    else if (packet.GetTag() == 11)
                    {
                        // The signature is inserted after the literal first, so inserting the
                        // header at j afterwards moves both to the right together.
                        packets.InsertItem(signature, j + 1);
                        packets.InsertItem(header, j);
                        break;
                    }
                }
            }
            if (count == 0)
            {
                throw new ConnectionException(120, "A signing key was not specified.");
            }
        }

        /// <summary>
        /// Replaces the packet list with session-key packets followed by one encrypted packet
        /// holding the serialized previous list. A cipher id of 0 leaves the list untouched, and an
        /// unsupported cipher gives code 125. hasPassphrase picks the integrity-protected packet.
        /// </summary>
        private void EncryptPackets(ElementList packets)
        {
            byte algorithm = PgpUtil.SymmetricAlgorithmId(GetCompressionAlgorithm());
            if (algorithm == 0)
            {
                return;
            }
            if (!PgpUtil.HasByte(PgpConstants2.PreferredSymmetricAlgorithms, 8, algorithm))
            {
                TextBuffer2 error = new TextBuffer2();
                error.Set("Unsupported symmetric algorithm: ");
                error.Append(GetCompressionAlgorithm());
                error.Append(".");
                throw new ConnectionException(125, error.GetText());
            }
            TextBuffer2 plain = new TextBuffer2();
            KeyRingIo.m(packets, plain);
            ListClearer.ClearList<ArrayList>(packets, '¿', 'ì');
            TextBuffer2 sessionKey = new TextBuffer2();
            this.CreateSessionKeyPackets(packets, sessionKey);
            if (hasPassphrase)
            {
                SymmetricEncIntegrityPacket packet = new SymmetricEncIntegrityPacket();
                packet.EncryptWithMdc(sessionKey.ToArray(), sessionKey.GetLength(), (int)algorithm, plain.ToArray(), plain.GetLength());
                SessionHandler.CollectState<ArrayList, object>(packets, packet, 155, 254);
            }
            else
            {
                SymmetricEncDataPacket packet = new SymmetricEncDataPacket();
                packet.DecryptChunk(sessionKey.ToArray(), sessionKey.GetLength(), (int)algorithm, plain.ToArray(), plain.GetLength());
                packets.Add(packet);
            }
        }

        /// <summary>
        /// With a passphrase set, one passphrase-protected session-key packet is added and the
        /// recipients are ignored. Otherwise a random key is made with the cipher's key size in
        /// bytes (a 128-bit size gives 16 bytes), and each recipient with a public or secret key
        /// gets a packet carrying it. No usable recipient gives code 123.
        /// </summary>
        private void CreateSessionKeyPackets(ElementList packets, TextBuffer2 sessionKey)
        {
            byte algorithm = PgpUtil.SymmetricAlgorithmId(GetCompressionAlgorithm());
            if (!PgpUtil.IsEmpty(GetInputFileName()))
            {
                SymmetricKeyEncSessionPacket packet = new SymmetricKeyEncSessionPacket();
                packet.SetSymmetricAlgorithm(algorithm);
                packet.DecryptSessionKey(GetInputFileName(), sessionKey);
                SessionHandler.CollectState<ArrayList, object>(packets, packet, 30, 123);
            }
            else
            {
                int keySize = PgpUtil.SymmetricKeySizeOf(algorithm) / 8;
                sessionKey.Reset();
                PgpUtil.AddRandomBytes(sessionKey, keySize);
                ElementList recipients = recipientKeys;
                int count = 0;
                for (int i = 0; i < recipients.GetCount(); i++)
                {
                    PgpKey key = (PgpKey)recipients.GetItem(i);
                    if (key.HasPublicKey() || key.HasSecretKey())
                    {
                        count++;
                        CipherWriter packet = new CipherWriter();
                        packet.S(algorithm);
                        packet.w(sessionKey.ToArray(), sessionKey.GetLength());
                        key.ApplyPublicKeyFilter(packet);
                        SessionHandler.CollectState<ArrayList, object>(packets, packet, 181, 208);
                    }
                }
                if (count == 0)
                {
                    throw new ConnectionException(123, "An encryption key was not specified.");
                }
            }
        }

        /// <summary>
        /// Searches the verification keys first for a key matching keyId with a public packet. It
        /// then looks, among keys whose raw text passes dn("*"), for a subkey with that id and a
        /// public packet. It returns null when nothing matches.
        /// </summary>
        private PgpKey FindVerifyingKey(string keyId)
        {
            ElementList keys = signatures;
            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey key = (PgpKey)keys.GetItem(i);
                if (key.ContainsSignatureUser(keyId) && key.GetPublicPacket() != null)
                {
                    return key;
                }
            }
            TextBuffer2 text = new TextBuffer2();
            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey key = (PgpKey)keys.GetItem(i);
                text.Set(key.GetRawText());
                if (text.dn("*"))
                {
                    PgpKey subkey = key.FindKeyById(keyId);
                    if (subkey != null && subkey.GetPublicPacket() != null)
                    {
                        return subkey;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the signing key list for a key matching keyId with a secret part; the
        /// subkey-by-id pass runs only when wildcard is true. Callers try without the wildcard over
        /// all packets first, then with it.
        /// </summary>
        private PgpKey FindDecryptionKey(string keyId, bool wildcard)
        {
            ElementList keys = userIds;
            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey key = (PgpKey)keys.GetItem(i);
                if (key.ContainsSignatureUser(keyId) && key.HasSecretKey())
                {
                    return key;
                }
            }
            if (!wildcard)
            {
                return null;
            }
            TextBuffer2 text = new TextBuffer2();
            for (int i = 0; i < keys.GetCount(); i++)
            {
                PgpKey key = (PgpKey)keys.GetItem(i);
                text.Set(key.GetRawText());
                if (text.dn("*"))
                {
                    PgpKey subkey = key.FindKeyById(keyId);
                    if (subkey != null && subkey.HasSecretKey())
                    {
                        return subkey;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Three thresholds on logLevel: info needs 1, verbose 2 and debug 3.
        /// </summary>
        private void LogInfo(string message)
        {
            if (logLevel >= 1)
            {
                OnStatusMessage(message);
            }
        }

        private void LogVerbose(string message)
        {
            if (logLevel >= 2)
            {
                OnStatusMessage(message);
            }
        }

        private void LogDebug(string message)
        {
            if (logLevel >= 3)
            {
                OnStatusMessage(message);
            }
        }

        /// <summary>
        /// Packet dumps appear from level 2, and level 3 requests the detailed form from
        /// WriteSubpackets.
        /// </summary>
        private void LogPackets(ElementList packets)
        {
            if (logLevel >= 2)
            {
                TextBuffer2 text = new TextBuffer2();
                PgpPacket.WriteSubpackets(text, packets, logLevel >= 3);
                OnStatusMessage(text.GetText());
            }
        }

        private void LogPacket(PgpPacket packet)
        {
            if (logLevel >= 2)
            {
                OnStatusMessage(logLevel >= 3 ? EdiHelpers.FormatAsString<object>(packet, '̛', 861) : packet.Describe());
            }
        }

        /// <summary>
        /// Adds count to the running total and returns it as a percentage of creationTime, capped
        /// at 100. It returns -1 when the total is unknown (0 or -1). Example: 150 of 200 bytes
        /// gives 75, and 250 of 200 gives 100.
        /// </summary>
        private int AddProgress(long count)
        {
            bytesProcessed += count;
            int percent = -1;
            if (creationTime > 0L)
            {
                percent = (int)(bytesProcessed * 100L / creationTime);
                if (percent > 100)
                {
                    percent = 100;
                }
            }
            return percent;
        }

        public override void DerivePassphraseKey(string user, string keyId, string[] passphrase)
        {
            TryPassphrase(user, keyId, passphrase);
        }

        /// <summary>
        /// Answers a read request from the progress source. It returns at once when isVerified is
        /// set and throws 508 when ReadFromProgressEvent is off. It raises a ProgressRead event,
        /// passes commentBuffer to data.bo and then resets commentBuffer so the same bytes are not
        /// passed again.
        /// </summary>
        public void OnReadProgress(TextBuffer2 data)
        {
            if (base.isVerified)
            {
                return;
            }
            if (!options.IsCodeList)
            {
                throw new ConnectionException(508, "ReadFromProgressEvent is false, should not happen");
            }
            bool[] flags = new bool[1];
            flags[0] = base.isVerified;
            int percent = AddProgress(0L);
            OnProgress(bytesProcessed, percent, ProgressRead, flags);
            data.bo(commentBuffer);
            commentBuffer.Reset();
        }

        /// <summary>
        /// Receives an output chunk while WriteToProgressEvent is on, otherwise code 508. The chunk
        /// is passed to outputMessage.F, and an empty chunk sets flags[0], which FireProgress never
        /// skips. When an event is raised, outputMessage is reset, so chunks held back by the
        /// threshold are delivered together.
        /// </summary>
        public void OnWriteProgress(TextBuffer2 data)
        {
            if (!writeToProgressEvent)
            {
                throw new ConnectionException(508, "WriteToProgressEvent is false, should not happen");
            }
            outputMessage.F(data.ToArray(), data.GetLength());
            bool[] flags = new bool[1];
            flags[0] = data.GetLength() <= 0;
            int percent = AddProgress(0L);
            // The count passed is the whole length waiting in outputMessage, not only this chunk.
            if (FireProgress((long)outputMessage.GetLength(), bytesProcessed, percent, ProgressWrite, flags))
            {
                outputMessage.Reset();
            }
        }

        /// <summary>
        /// Reads until Read returns 0 or less and passes each chunk to data.F; an IOException
        /// becomes code 115.
        /// </summary>
        private static void ReadAll(StreamWrapper stream, TextBuffer2 data)
        {
            int read = 0;
            byte[] buffer = new byte[131072];
            try
            {
                while ((read = stream.Read(buffer)) > 0)
                {
                    data.F(buffer, read);
                }
            }
            catch (IOException ex)
            {
                throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 555, 524));
            }
        }

        /// <summary>
        /// Logs the request, trims the key id through PgpUtil.Trim and forwards the user, the
        /// trimmed id and the passphrase array to OnPassphrase.
        /// </summary>
        public void TryPassphrase(string user, string keyId, string[] passphrase)
        {
            TextBuffer2 id = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Trying passphrase for key(");
            message.Append(user);
            message.Append(", id=");
            message.Append(keyId);
            message.Append(")");
            LogVerbose(message.GetText());
            id.Set(keyId);
            PgpUtil.Trim(id);
            OnPassphrase(user, id.GetText(), passphrase);
        }

        /// <summary>
        /// Logs the recipient at verbose level, trims the id and forwards it with the algorithm
        /// name to OnRecipientKeyInfo.
        /// </summary>
        public void OnRecipientInfo(string keyId, string algorithm)
        {
            TextBuffer2 id = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Found recipient info. Key id is \"");
            message.Append(keyId);
            message.Append("\", public key algorithm is \"");
            message.Append(algorithm);
            message.Append("\"");
            LogVerbose(message.GetText());
            id.Set(keyId);
            PgpUtil.Trim(id);
            OnRecipientKeyInfo(id.GetText(), algorithm);
        }

        /// <summary>
        /// Logs the signer at verbose level, trims the id and forwards the id with both algorithm
        /// names to OnSignatureKeyInfo.
        /// </summary>
        public void OnSignatureInfo(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
        {
            TextBuffer2 id = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            message.Set("Found signature info. Key id is \"");
            message.Append(keyId);
            message.Append("\", signing algorithm is \"");
            message.Append(hashAlgorithm);
            message.Append("\", public key algorithm is \"");
            message.Append(publicKeyAlgorithm);
            message.Append("\"");
            LogVerbose(message.GetText());
            id.Set(keyId);
            PgpUtil.Trim(id);
            this.OnSignatureKeyInfo(id.GetText(), hashAlgorithm, publicKeyAlgorithm);
        }

        /// <summary>
        /// Describes the result in the log, where a value outside the three known codes adds no
        /// text, then forwards the trimmed id and the code to OnSignatureStatus.
        /// </summary>
        public void ReportSignatureResult(string keyId, int result)
        {
            TextBuffer2 id = new TextBuffer2();
            TextBuffer2 message = new TextBuffer2();
            message.Set("The signature of key(id=");
            message.Append(keyId);
            message.Append(") ");
            switch (result)
            {
                case VerifySucceeded:
                    message.Append("verification succeeded");
                    break;
                case VerifyFailed:
                    message.Append("verification failed");
                    break;
                case VerifyKeyNotFound:
                    message.Append("required key could not be found");
                    break;
            }
            LogVerbose(message.GetText());
            id.Set(keyId);
            PgpUtil.Trim(id);
            OnSignatureStatus(id.GetText(), result);
        }

        /// <summary>
        /// Errors are logged at info level as "Error[code]: description" and then passed to
        /// OnResult.
        /// </summary>
        public void ReportError(int code, string description)
        {
            TextBuffer2 message = new TextBuffer2();
            message.Set("Error[");
            message.v(code);
            message.Append("]: ");
            message.Append(description);
            LogInfo(message.GetText());
            OnResult(code, description);
        }

        /// <summary>
        /// expirationTime is reused as the byte count since the last event. An event is held back
        /// only while that count is below the threshold, percent is under 100 and flags[0] is
        /// false. Example: threshold 1000 and percent 40 with counts of 300: three calls reach 900
        /// and raise nothing, the fourth reaches 1200, raises an event and sets the count back to
        /// 0.
        /// </summary>
        private bool FireProgress(long count, long total, int percent, int direction, bool[] flags)
        {
            expirationTime = expirationTime + count;
            bool skip;
            if (expirationTime < options.Counter && percent < 100)
            {
                skip = !flags[0];
            }
            else
            {
                skip = false;
            }
            if (!skip)
            {
                OnProgress(total, percent, direction, flags);
                expirationTime = 0L;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts of 0 or less change nothing. Otherwise the running total grows and FireProgress
        /// decides whether an event is raised.
        /// </summary>
        public void UpdateProgress(long count)
        {
            if (count <= 0L)
            {
                return;
            }
            bool[] flags = new bool[1];
            int percent = AddProgress(count);
            FireProgress(count, bytesProcessed, percent, ProgressUpdate, flags);
        }

        /// <summary>
        /// Each On method forwards to eventSink only when one was given; with no sink the event is
        /// dropped.
        /// </summary>
        public override void OnResult(int code, string description)
        {
            if (eventSink != null)
            {
                eventSink.O(code, description);
            }
        }

        public void OnPassphrase(string user, string keyId, string[] passphrase)
        {
            if (eventSink != null)
            {
                eventSink.ui(user, keyId, passphrase);
            }
        }

        public void OnRecipientKeyInfo(string keyId, string algorithm)
        {
            if (eventSink != null)
            {
                eventSink.QN(keyId, algorithm);
            }
        }

        public void OnSignatureKeyInfo(string keyId, string hashAlgorithm, string publicKeyAlgorithm)
        {
            if (eventSink != null)
            {
                eventSink.uu(keyId, hashAlgorithm, publicKeyAlgorithm);
            }
        }

        public void OnSignatureStatus(string keyId, int result)
        {
            if (eventSink != null)
            {
                eventSink.Ql(keyId, result);
            }
        }

        public void OnStatusMessage(string message)
        {
            if (eventSink != null)
            {
                eventSink.Yg(message);
            }
        }

        public void OnProgress(long total, int percent, int direction, bool[] flags)
        {
            if (eventSink != null)
            {
                eventSink.K(total, percent, direction, flags);
            }
        }
        internal static long ComputeChecksum(System.IntPtr buffer, int key, int seed) { return buffer.ToInt64(); }
    }
}
