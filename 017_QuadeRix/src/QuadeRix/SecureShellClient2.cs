/*
 * Runs text commands over an SSH session channel and turns their XML output into PsObject items,
 * and transfers single files over a separate "psfile" channel, optionally through AES stream
 * wrappers keyed from a password. Commands go out on the "shell" channel in the chosen charset.
 * Channel data feeds an XmlParser, whose callbacks build items into authMethodList. Each public
 * operation follows the same order: EnsureIdle, connect if needed, set settings.state, run,
 * restore StateReady, then reset any session it opened itself. Callbacks and wait loops share
 * three pieces of state: commandDone ends every wait loop, settings.awaitingStatus marks an
 * expected transfer status reply, and lastError carries failures from callbacks back to the
 * caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

#pragma warning disable 1591     // Missing XML comment for publicly visible type or member

namespace QuadeRix
{
    internal sealed class SecureShellClient2 : SshClientSession, ConnectionBase2, IXmlEventSink
    {
        /// <summary>
        /// Codes placed in ConnectionException by this client; the specific errors follow the base
        /// value.
        /// </summary>
        public const int ErrorBase = 1500;
        public const int ErrorInvalidIndex = 1501;
        public const int ErrorDisconnected = 1502;
        public const int ErrorCommandFailed = 1503;
        public const int ErrorTransferFailed = 1504;
        public const int ErrorUnknown = 1505;
        /// <summary>
        /// Values stored in settings.state. EnsureIdle accepts only StateReady (1), and StateIdle19
        /// has the same value.
        /// </summary>
        public const int StateReady = 1;
        public const int StateIdle19 = 1;
        public const int StateUpload = 2;
        public const int StateDownload = 3;

        private const string PsObjListElement = "psobjlist";
        private const string PropElement = "prop";
        private const string PsObjElement = "psobj";
        private const string NetObjElement = "netobj";
        private const string ExceptionElement = "exception";
        /// <summary>
        /// Status byte values of file-transfer replies; OnChannelData compares the byte only
        /// against StatusFailed (99).
        /// </summary>
        private const int StatusOk = 0;
        private const int StatusContinue = 1;
        private const int StatusFailed = 99;

        /// <summary>
        /// Polled by every wait loop. It is set by OnChannelData, OnItemComplete, OnChannelClosed
        /// and Abort, and also when a transfer reports failure.
        /// </summary>
        private bool commandDone;
        /// <summary>
        /// Created fresh for each command in RunCommand and dropped in ExecuteCommand's finally;
        /// OnChannelData discards output while it is null.
        /// </summary>
        private XmlParser parser;
        /// <summary>
        /// Position of the current output item used by IsDeliveryMode and the item accessors;
        /// ClearItems resets it to 0 and SetAuthMode range-checks it.
        /// </summary>
        private int itemIndex;
        /// <summary>
        /// Target that OnChannelData writes file data to during a download; DownloadCore sets it
        /// and clears it in its finally.
        /// </summary>
        private StreamWrapper downloadStream;
        /// <summary>
        /// Unix milliseconds. On upload it is read from the local file; on download it comes from
        /// the server's status reply and is applied to the local file when preserveTimes is on.
        /// </summary>
        private long modifiedTimeMillis;
        private ListAccessor.SessionSettings settings;
        private string charsetName;
        private string encryptionPassword;
        /// <summary>
        /// Byte offset written into both transfer requests. Upload seeks the local file to it, and
        /// download passes true as FileWriteStream's second argument when it is above zero.
        /// </summary>
        private long resumeOffset;
        /// <summary>
        /// Stream the upload loop reads from; it is either the raw file stream or the wrapper
        /// around it.
        /// </summary>
        private StreamWrapper sourceStream;
        private long creationTimeMillis;

        /// <summary>
        /// Starts in StateReady with an empty output list, ISO-8859-1 for command text, empty file
        /// paths, no password and offset zero. An owner that implements ITokenWriter becomes the
        /// event sink.
        /// </summary>
        public SecureShellClient2(object owner, object container) : base(owner, container)
        {
            settings = new ListAccessor.SessionSettings();
            authMethodList = new ElementList();
            itemIndex = 0;
            settings.streamingMode = false;
            settings.oemSerialNumber = "";
            charsetName = "ISO-8859-1";
            settings.localFile = "";
            settings.remoteFile = "";
            encryptionPassword = "";
            resumeOffset = 0L;
            settings.state = StateReady;

            if (owner is ITokenWriter)
            {
                eventSink = (ITokenWriter)owner;
            }

            SetAutoJapanese(true);
        }

        /// <summary>
        /// A new owner that is not an ITokenWriter leaves the previous event sink in place.
        /// </summary>
        public override void SetSettingsObject(object owner)
        {
            if (owner is ITokenWriter)
            {
                eventSink = (ITokenWriter)owner;
            }
            base.SetSettingsObject(owner);
        }

        /// <summary>
        /// Returns the charset name that RunCommand uses to encode commands and OnChannelData uses
        /// to decode output.
        /// </summary>
        public string GetAttachments()
        {
            return charsetName;
        }

        public void SetEncoding(string value)
        {
            charsetName = value;
        }

        /// <summary>
        /// The returned list is the live collection filled by AddOutputItem.
        /// </summary>
        public ElementList GetKexList()
        {
            return authMethodList;
        }

        public int GetEncryptionType()
        {
            return authMethodList.GetCount();
        }

        /// <summary>
        /// Null once itemIndex reaches the count, for example index 0 on an empty list after
        /// ClearItems.
        /// </summary>
        public PsObject IsDeliveryMode()
        {
            return (itemIndex >= authMethodList.GetCount()) ? null : (PsObject)authMethodList.GetItem(itemIndex);
        }

        public Hashtable HasValidHeader()
        {
            PsObject item = IsDeliveryMode();
            return (item == null) ? null : item.GetProperties();
        }

        /// <summary>
        /// Like GetDefaultHost, this returns an empty string rather than null when there is no
        /// current item.
        /// </summary>
        public string GetCurrentName()
        {
            PsObject item = IsDeliveryMode();
            return (item == null) ? "" : item.GetName();
        }

        public string GetDefaultHost()
        {
            PsObject item = IsDeliveryMode();
            return (item == null) ? "" : item.GetValue();
        }

        public int GetSigningCertificate()
        {
            return itemIndex;
        }

        /// <summary>
        /// Accepts 0 through count minus 1. With 3 items, the value 3 throws ErrorInvalidIndex;
        /// with no items, every value throws.
        /// </summary>
        public void SetAuthMode(int value)
        {
            if (value < 0 || value >= GetEncryptionType())
                throw new ConnectionException(ErrorInvalidIndex, "Invalid output item index");
            itemIndex = value;
        }

        public void SetAutoRetry(bool value)
        {
            // preserveTimes decides whether transfers read and apply file timestamps.
            settings.preserveTimes = value;
        }

        public bool GetSigningCertificate2()
        {
            return settings.preserveTimes;
        }

        public string GetMaxPacketSize()
        {
            return settings.localFile;
        }

        public void SetCompressionList(string value)
        {
            settings.localFile = value;
        }

        public string GetHashAlgorithm()
        {
            return settings.remoteFile;
        }

        public void SetCulture(string value)
        {
            settings.remoteFile = value;
        }

        public string GetCipherKey()
        {
            return encryptionPassword;
        }

        public void StringToString(string value)
        {
            encryptionPassword = value;
        }

        public long GetResumeOffset()
        {
            return resumeOffset;
        }

        public void SetResumeOffset(long value)
        {
            // Negative offsets are clamped, so -5 is stored as 0.
            resumeOffset = (value < 0L) ? 0L : value;
        }

        /// <summary>
        /// Connects, then opens a session channel with a terminal and a "shell" service. The
        /// channel id is kept in settings.channelId, where RunCommand sends commands and Abort
        /// sends its interrupt.
        /// </summary>
        public void OpenSession(string host, int port)
        {
            // A configured OEM serial number is appended to the remote version string before
            // connecting.
            if (settings.oemSerialNumber != null && settings.oemSerialNumber.Length > 0)
                SetRemoteVersion("SSH-2.0-BribeNex! SSH sno=" + settings.oemSerialNumber);

            // GetHostKey values 4 and 1 are rejected before any connection is made; every other
            // value proceeds to connect.
            switch (GetHostKey())
            {
                case 4:
                    throw new ConnectionException(SessionBase.CodeAborted, "'Keyboard-Interactive' authentication not supported at this time.");
                case 1:
                    throw new ConnectionException(SessionBase.CodeAborted, "'Multifactor' authentication not supported at this time.");
                default:
                    Connect(host, port);

                    try
                    {
                        // hostName also holds the psfile channel id, so it is cleared to keep a
                        // stale id from surviving into the new session.
                        hostName = null;
                        settings.channelId = EnsureParentDirectory("session");
                        RequestTerminal(settings.channelId, "psterm", 80, 24, false, "\0");
                        RequestService(settings.channelId, "shell", "");
                    }
                    catch (ConnectionException)
                    {
                        // Clears the channel ids before rethrowing, so the next call opens its
                        // channel from scratch.
                        ResetSessionState();				// resets the control to the initial state
                        throw;
                    }
                    return;
            }
        }

        /// <summary>
        /// With an open command channel, sends byte 3 (ETX, Ctrl-C) as data and sets commandDone so
        /// the waiting loop returns. A failed send is ignored so the wait still ends. Without a
        /// channel, it falls back to the base abort.
        /// </summary>
        public override void Abort()
        {
            if (settings.channelId != null && settings.channelId.Length > 0)
            {
                byte[] interrupt = { 3 };
                try
                {
                    ((SshTransport)this).SendData(settings.channelId, interrupt);
                }
                catch (Exception)
                {
                }
                commandDone = true;
            }
            else
            {
                base.AbortInternal();
            }
        }

        /// <summary>
        /// Forgets both channel ids after calling GetState; callers use it to undo a session they
        /// opened themselves.
        /// </summary>
        public void ResetSessionState()
        {
            GetState();
            settings.channelId = null;
            hostName = null;
        }

        /// <summary>
        /// After this, IsDeliveryMode returns null until new items arrive.
        /// </summary>
        public void ClearItems()
        {
            authMethodList.Clear();
            itemIndex = 0;
        }

        /// <summary>
        /// Throws code 143 while a command or transfer is still in progress.
        /// </summary>
        public void AddSignedElementId(string command)
        {
            EnsureIdle();
            ExecuteCommand(command);
        }

        /// <summary>
        /// A session is opened on demand, and one opened here is reset afterwards. The finally
        /// block drops the parser and restores StateReady even when RunCommand throws. An error
        /// that a callback left in lastError is thrown only after that cleanup.
        /// </summary>
        private void ExecuteCommand(string command)
        {
            bool connected = false;

            if (!IsConnected())
            {
                // The arguments fill OpenSession's host and port parameters from the transport.
                OpenSession(((SshTransport)this).GetSigningCertificate(), ReadIntSetting());
                connected = true;
            }

            try
            {
                SetTransferState(StateReady);
                // Cleared so an error left by an earlier call is not thrown again.
                lastError = null;
                RunCommand(command);
            }
            finally
            {
                parser = null;
                SetTransferState(StateReady);

                if (connected)
                {
                    ResetSessionState();
                }
            }

            if (lastError != null)
                throw lastError;
        }

        /// <summary>
        /// A missing item, a missing property or a property flagged null all give an empty string.
        /// </summary>
        public string GetPropertyValue(string name)
        {
            PsObject item = IsDeliveryMode();
            if (item == null)
                return "";
            PsProperty property = item.GetProperty(name);
            return (property != null && !property.IsNull()) ? property.GetValueText() : "";
        }

        public void SetReadStream(StreamWrapper value)
        {
            sourceStream = value;
        }

        /// <summary>
        /// lastError is thrown inside the try, so ThrowPendingErrors, the state reset and the
        /// session reset in finally still run.
        /// </summary>
        public void UploadFile()
        {
            EnsureIdle();
            bool connected = false;
            if (!IsConnected())
            {
                OpenSession(((SshTransport)this).GetSigningCertificate(), ReadIntSetting());
                connected = true;
            }
            try
            {
                CloseSession();							// prepares the control for command execution
                SetTransferState(StateUpload);				// sets the control to the uploading state
                UploadCore();
                if (lastError != null)
                    throw lastError;
            }
            finally
            {
                ((ProxyClient)this).ThrowPendingErrors();
                SetTransferState(StateReady);				// reset the control to the initial state
                if (connected)
                {
                    ResetSessionState();
                }
            }
        }

        /// <summary>
        /// Opens the local file at resumeOffset and may wrap it for AES. It then sends the put
        /// request and, if no failure came back, streams the file in 4096-byte blocks over the
        /// psfile channel.
        /// </summary>
        private void UploadCore()
        {
            StreamWrapper stream = null;
            // Keeps the raw file stream separately so it can be closed even after stream is
            // replaced by the wrapper.
            StreamWrapper file = null;
            hostName = null;

            try
            {
                commandDone = false;

                stream = file = new FileReadStream(settings.localFile);
                stream.SeekTo(resumeOffset);

                if (encryptionPassword != null && encryptionPassword.Length > 0)
                {
                    try
                    {
                        // Buffers of 32 and 16 bytes match an AES-256 key and the 16-byte AES
                        // block, and both are filled from the password.
                        byte[] key = new byte[32];
                        byte[] iv = new byte[16];
                        KeyDerivation derivation = new KeyDerivation();
                        derivation.SetPassword(encryptionPassword);
                        derivation.FillDerivedKey(0, key, iv, false);
                        AesEncryptor encryptor = new AesEncryptor(key, iv, CipherMode.ECB, PaddingMode.PKCS7);
                        stream = new DecryptingStream(stream, encryptor);
                    }
                    catch (Exception)
                    {
                        // Any setup failure becomes code 2801 without an inner exception.
                        throw new ConnectionException(2801, "Error setting up encryption streams.");
                    }
                }

                SetReadStream(stream);
                SendUploadRequest();

                // A failure status sets lastError in OnChannelData, which skips the send loop.
                if (lastError == null)
                {
                    byte[] buffer = new byte[4096];
                    int read;
                    // Stops when ReadBlock returns 0, and SliceBytes trims each block to the bytes
                    // read. A 10000-byte file goes out as 4096, 4096 and 1808 bytes.
                    while ((read = sourceStream.ReadBlock(buffer, 0, buffer.Length)) > 0)
                    {
                        ((SshTransport)this).SendData(hostName, EncodingHelper.SliceBytes(buffer, 0, read));
                    }
                }
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex);
            }
            finally
            {
                // Cleanup errors are swallowed so they do not replace the original exception. The
                // wrapper is flushed before the underlying file is closed.
                if (stream != null)
                {
                    try
                    {
                        stream.Flush();
                    }
                    catch (IOException) {}

                    try
                    {
                        file.Close();
                    }
                    catch (IOException) {}

                    SetReadStream(null);
                }

                // The psfile channel is closed and its id cleared whether or not the transfer
                // succeeded.
                if (hostName != null)
                {
                    try
                    {
                        CloseChannelById(hostName);
                    }
                    catch (Exception) {}
                    hostName = null;
                }
            }
        }

        /// <summary>
        /// Writes, in order, a zero byte, the remote path in UTF-8, the resume offset, and then the
        /// creation, access and modification times as 64-bit values. The times stay 0 when
        /// preserveTimes is off or the local file does not exist.
        /// </summary>
        private void SendUploadRequest()
        {
            hostName = EnsureParentDirectory("psfile");
            RequestService(hostName, "ps-put-file", "");

            PacketBuffer2 request = new PacketBuffer2();
            request.WriteByte(0);
            request.WriteEncodedString(settings.remoteFile, "UTF-8");
            request.WriteInt64(resumeOffset);

            creationTimeMillis = 0L;
            settings.accessTimeMillis = 0L;
            modifiedTimeMillis = 0L;

            FileWrapper localFile = new FileWrapper(settings.localFile);
            if (GetSigningCertificate2() && localFile.Exists())
            {
                try
                {
                    modifiedTimeMillis = localFile.LastModifiedMillis();
                }
                catch (Exception)
                {
                }
                // Unlike the modified time, exceptions from reading the creation or access time
                // propagate to UploadCore.
                creationTimeMillis = new DateTimeHelper(System.IO.File.GetCreationTimeUtc(settings.localFile)).GetUnixMilliseconds();
                settings.accessTimeMillis = new DateTimeHelper(MelmeTro.help.mft.pg_idoclogon_rst.GetFileLastAccessUtc<string>(settings.localFile, 166, 175)).GetUnixMilliseconds();
            }

            request.WriteInt64(creationTimeMillis);
            request.WriteInt64(settings.accessTimeMillis);
            request.WriteInt64(modifiedTimeMillis);

            // awaitingStatus tells OnChannelData that the next packet is the status reply. The
            // loop runs until that reply arrives, the channel closes or Abort is called, and it
            // throws if the connection drops.
            settings.awaitingStatus = true;
            ((SshTransport)this).SendData(hostName, request.ToArray());

            while (settings.awaitingStatus && !commandDone)
            {
                WaitRemaining();
                if (!IsConnected())
                {
                    throw new ConnectionException(ErrorDisconnected, "Server disconnected while waiting for file to upload.");
                }
            }
        }

        public void SetWriteStream(StreamWrapper value)
        {
            downloadStream = value;
        }

        /// <summary>
        /// Same connect-on-demand and reset pattern as UploadFile.
        /// </summary>
        public void DownloadFile()
        {
            EnsureIdle();
            bool connected = false;
            if (!IsConnected())
            {
                OpenSession(((SshTransport)this).GetSigningCertificate(), ReadIntSetting());
                connected = true;
            }
            try
            {
                // StateDownload makes OnChannelData route incoming packets to the download path.
                SetTransferState(StateDownload);			// sets the control to the downloading state
                DownloadCore();
            }
            finally
            {
                SetTransferState(StateReady);				// reset the control to the initial state
                if (connected)
                {
                    ResetSessionState();
                }
            }
        }

        /// <summary>
        /// Opens the local file for writing, optionally with an AES wrapper, and sends the get
        /// request. It then waits while OnChannelData writes each data packet to downloadStream.
        /// </summary>
        private void DownloadCore()
        {
            StreamWrapper stream = null;
            hostName = null;

            try
            {
                commandDone = false;

                stream = new FileWriteStream(settings.localFile, resumeOffset > 0L);

                if (encryptionPassword != null && encryptionPassword.Length > 0)
                {
                    try
                    {
                        byte[] key = new byte[32];
                        byte[] iv = new byte[16];
                        KeyDerivation derivation = new KeyDerivation();
                        derivation.SetPassword(encryptionPassword);
                        derivation.FillDerivedKey(0, key, iv, false);
                        AesDecryptor decryptor = new AesDecryptor(key, iv, CipherMode.ECB, PaddingMode.PKCS7);
                        stream = new EncryptingStream(stream, decryptor);
                    }
                    catch (Exception)
                    {
                        throw new ConnectionException(2801, "Error setting up decryption streams.");
                    }
                }

                SetWriteStream(stream);
                SendDownloadRequest();

                // The end of a download is signalled only by commandDone, which a channel close,
                // Abort or a failure status sets.
                while (!commandDone)
                {
                    WaitRemaining();
                    if (!IsConnected())
                    {
                        throw new ConnectionException(ErrorDisconnected, "Server disconnected while waiting for file to download.");
                    }
                }

                downloadStream.Close();
            }
            catch (IOException ex)
            {
                throw new ConnectionException(ex);
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Flush();
                    }
                    catch (IOException) {}

                    // Times from the server's status reply are applied after the flush. Each
                    // setter fails silently so one failure does not stop the others.
                    if (GetSigningCertificate2())
                    {
                        try
                        {
                            new FileWrapper(settings.localFile).SetLastModified(modifiedTimeMillis);
                        }
                        catch (Exception) {}

                        try
                        {
                            MelmeTro.help.mft.pg_op_excelopen_rst.ApplyFileCreationTime<string>(settings.localFile, new DateTimeHelper(creationTimeMillis).GetDateTime(), 'ʡ', SessionBase.CodeProtocol);
                        }
                        catch { }

                        try
                        {
                            System.IO.File.SetLastAccessTime(settings.localFile, new DateTimeHelper(settings.accessTimeMillis).GetDateTime());
                        }
                        catch { }
                    }

                    SetWriteStream(null);
                }

                if (hostName != null)
                {
                    try
                    {
                        CloseChannelById(hostName);
                    }
                    catch (Exception) {}
                    hostName = null;
                }
            }
        }

        /// <summary>
        /// Same header as the upload request but without timestamps; the server's status reply can
        /// carry them back. It does not wait, because DownloadCore's loop does.
        /// </summary>
        private void SendDownloadRequest()
        {
            hostName = EnsureParentDirectory("psfile");
            RequestService(hostName, "ps-get-file", "");

            PacketBuffer2 request = new PacketBuffer2();
            request.WriteByte(0);
            request.WriteEncodedString(settings.remoteFile, "UTF-8");
            request.WriteInt64(resumeOffset);

            settings.awaitingStatus = true;
            ((SshTransport)this).SendData(hostName, request.ToArray());
        }

        /// <summary>
        /// Handles three options here and passes the rest to the base. A get returns the current
        /// value as text, so a bool becomes "True" or "False"; a set stores the value and returns
        /// an empty string.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.HasName("StreamingMode"))
            {
                if (option.IsGet())
                    return "" + settings.streamingMode;
                settings.streamingMode = option.GetBool();
            }
            else if (option.HasName("Encoding"))
            {
                if (option.IsGet())
                    return GetAttachments();
                SetEncoding(option.GetText());
            }
            else if (option.HasName("OEMSerialNumber"))
            {
                if (option.IsGet())
                    return settings.oemSerialNumber;
                settings.oemSerialNumber = option.GetText();
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        /// <summary>
        /// Leaving StateReady clears lastError so each operation starts clean. Returning to
        /// StateReady keeps it, so ExecuteCommand can still throw it afterwards.
        /// </summary>
        private void SetTransferState(int state)
        {
            settings.state = state;
            if (state != StateReady)
            {
                lastError = null;
            }
        }

        private void EnsureIdle()
        {
            if (settings.state != StateReady)
            {
                throw new ConnectionException(143, "Component is busy.");
            }
        }

        /// <summary>
        /// Builds a fresh parser for each command with DOM building off, so elements arrive only
        /// through the callbacks. The command is sent in the chosen charset with a trailing NUL.
        /// The loop waits until the end of psobjlist, a NUL-terminated chunk, a channel close or
        /// Abort sets commandDone. A null or empty command only clears the output.
        /// </summary>
        private void RunCommand(string command)
        {
            ClearItems();
            commandDone = false;
            parser = new XmlParser(this, this);
            parser.SetBuildDom(false);

            if (command != null && command.Length != 0)
            {
                byte[] data = EncodingHelper.EncodeWithCharset(command + "\0", charsetName);
                ((SshTransport)this).SendData(settings.channelId, data);

                while (!commandDone)
                {
                    WaitRemaining();
                    if (!IsConnected())
                    {
                        throw new ConnectionException(ErrorDisconnected, "Server disconnected while waiting for command to finish");
                    }
                }
            }
        }

        #region Output parsing

        /// <summary>
        /// Starts a new current item in channelList and names it from the first attribute that
        /// matches baseType; the loop stops there.
        /// </summary>
        private void ReadPsObject(ElementList attributes)
        {
            channelList = new PsObject();

            for (int i = 0; i < attributes.GetCount(); i++)
            {
                PropertyEntry item = (PropertyEntry)attributes.GetItem(i);

                if (TextHelper2.Matches<string, string>(item.GetKey(), "baseType", 940, 923))
                {
                    channelList.SetName(item.GetContent());
                    break;
                }
            }
        }

        /// <summary>
        /// Starts a new current item: the type attribute becomes its name and the value attribute
        /// its value, with the last occurrence winning.
        /// </summary>
        private void ReadNetObject(ElementList attributes)
        {
            channelList = new PsObject();

            for (int i = 0; i < attributes.GetCount(); i++)
            {
                PropertyEntry item = (PropertyEntry)attributes.GetItem(i);

                if (TextHelper2.Matches<string, string>(item.GetKey(), "type", 952, 911))
                {
                    channelList.SetName(item.GetContent());
                }
                else if (TextHelper2.Matches<string, string>(item.GetKey(), "value", 5, 50))
                {
                    channelList.SetValue(item.GetContent());
                }
            }
        }

        /// <summary>
        /// Builds a property from the element's attributes and attaches it to the current item, so
        /// a prop element relies on a preceding psobj or netobj start. The null flag is set when
        /// EqualsIgnoreCaseText matches "true".
        /// </summary>
        private void ReadPsProperty(ElementList attributes)
        {
            PsProperty property = new PsProperty();

            for (int i = 0; i < attributes.GetCount(); i++)
            {
                PropertyEntry item = (PropertyEntry)attributes.GetItem(i);

                if (TextHelper2.Matches<string, string>(item.GetKey(), "name", 801, 790))
                {
                    property.SetName(item.GetContent());
                }
                else if (TextHelper2.Matches<string, string>(item.GetKey(), "type", 701, 650))
                {
                    property.SetTypeName(item.GetContent());
                }
                else if (TextHelper2.Matches<string, string>(item.GetKey(), "isnull", 494, 473))
                {
                    property.SetIsNull(EncodingHelper.EqualsIgnoreCaseText("true", item.GetContent()));
                }
                else if (TextHelper2.Matches<string, string>(item.GetKey(), "value", 954, 909))
                {
                    property.SetValueText(item.GetContent());
                }
            }

            channelList.AddProperty(property);
        }

        /// <summary>
        /// Joins type and message, so type X and message Y give "X: Y", and with both missing the
        /// text is ": ". The result is reported through OnResult and stored in lastError.
        /// </summary>
        private void ReadException(ElementList attributes)
        {
            string type = "";
            string message = "";

            for (int i = 0; i < attributes.GetCount(); i++)
            {
                PropertyEntry item = (PropertyEntry)attributes.GetItem(i);

                if (TextHelper2.Matches<string, string>(item.GetKey(), "type", 657, 678))
                {
                    type = item.GetContent();
                }
                else if (TextHelper2.Matches<string, string>(item.GetKey(), "message", 838, 881))
                {
                    message = item.GetContent();
                }
            }

            string errorText = type + ": " + message;
            OnResult(ErrorCommandFailed, errorText);
            lastError = new ConnectionException(ErrorCommandFailed, errorText);
        }

        /// <summary>
        /// In streaming mode the list is cleared first so it holds only the newest item. Each item
        /// is also raised with its name and value.
        /// </summary>
        private void AddOutputItem(PsObject item)
        {
            if (settings.streamingMode)
                ClearItems();

            authMethodList.Add(item);

            OnNotification(item.GetName(), item.GetValue());
        }

        #endregion

        #region Events

        /// <summary>
        /// Answers every interactive prompt with an empty response.
        /// </summary>
        protected internal override void PromptUser(string title, string instructions, string prompt, string[] response, bool echo)
        {
            response[0] = "";
        }

        /// <summary>
        /// These event overrides forward to eventSink only when an ITokenWriter owner was set;
        /// otherwise the event is dropped.
        /// </summary>
        protected internal override void LogMessage(string message)
        {
            if (eventSink != null)
                eventSink.OnError(message);
        }

        protected internal override void NotifyHostKeyVerify(byte[] data, string charset, string source, bool[] flags)
        {
            if (eventSink != null)
                eventSink.OnData(data, charset, source, flags);
        }

        public override void OnError(int code, string description)
        {
            if (eventSink != null)
                eventSink.OnStatus(code, description);
        }

        public override void OnMessageReceived(string text, int code, string detail, string extra)
        {
            if (eventSink != null)
                eventSink.OnDetail(text, code, detail);
        }

        public override void OnClosed(int code, string description)
        {
            if (eventSink != null)
                eventSink.OnProgress(code, description);
            // Also passes the close to the base after notifying.
            base.OnClosed(code, description);
        }

        public override void OnResult(int code, string description)
        {
            if (eventSink != null)
                eventSink.OnWarning(code, description);
        }

        #endregion

        /// <summary>
        /// Routes each packet by settings.state. During a download, the first packet after the
        /// request is the status reply and later packets are file data. During an upload, only the
        /// status reply is read. In any other state the data is command output for the parser. Once
        /// commandDone is set, packets are ignored.
        /// </summary>
        protected internal override void OnChannelData(SshChannel channel, PacketBuffer2 packet)
        {
            try
            {
                if (commandDone) return;

                if (settings.state == StateDownload)
                {
                    if (settings.awaitingStatus)
                    {
                        // The leading 32-bit value is read and discarded to reach the status byte.
                        packet.ReadInt32();

                        int status = packet.ReadByte();

                        // A failure status carries a message string, and setting commandDone ends
                        // the transfer wait.
                        if (status == StatusFailed)
                        {
                            string errorText = "Could not download file: " + packet.ReadStringValue();
                            lastError = new ConnectionException(ErrorTransferFailed, errorText);
                            commandDone = true;
                        }

                        // Any remaining bytes hold the remote file's creation, access and
                        // modification times, in the same order the upload request writes them.
                        if (packet.GetRemaining() > 0)
                        {
                            creationTimeMillis = packet.ReadInt64();

                            settings.accessTimeMillis = packet.ReadInt64();

                            modifiedTimeMillis = packet.ReadInt64();
                        }

                        // Cleared after the status reply so that later packets in the download
                        // path are treated as file data.
                        settings.awaitingStatus = false;
                    }
                    else
                    {
                        // Each frame goes to downloadStream through whatever wrapper DownloadCore
                        // installed.
                        byte[] data = packet.ReadFrame();

                        downloadStream.WriteBlock(data, 0, data.Length);
                    }
                }
                else if (settings.state == StateUpload)
                {
                    if (settings.awaitingStatus)
                    {
                        packet.ReadInt32();

                        int status = packet.ReadByte();

                        if (status == StatusFailed)
                        {
                            string errorText = "Could not upload file: " + packet.ReadStringValue();
                            lastError = new ConnectionException(ErrorTransferFailed, errorText);
                            commandDone = true;
                        }

                        settings.awaitingStatus = false;
                    }
                }
                else
                {
                    byte[] data = packet.ReadFrame();

                    // Empty frames are dropped, and so is output that arrives while no command
                    // parser exists.
                    if (data == null || data.Length == 0)
                    {
                        return;
                    }

                    string text = EncodingHelper.DecodeWithCharset(data, charsetName);

                    if (text == null || parser == null)
                    {
                        return;
                    }

                    parser.AppendString(text);

                    // A decoded chunk that passes the MatchesSuffix check against a NUL marks the
                    // command as finished.
                    if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(text, "\0", 939, 'ζ'))
                    {
                        commandDone = true;
                    }
                }
            }
            catch (IOException ex)
            {
                // Stored rather than thrown because this runs in a transport callback;
                // ExecuteCommand and UploadFile throw it afterwards.
                lastError = new ConnectionException(ex);
            }
        }

        protected internal override void OnChannelClosed(SshChannel channel)
        {
            // A closed channel ends a pending status wait and every wait loop.
            settings.awaitingStatus = false;
            commandDone = true;
        }

        #region Parser callbacks

        /// <summary>
        /// Raised by AddOutputItem once for each finished item.
        /// </summary>
        public void OnNotification(string name, string value)
        {
            if (eventSink != null)
                eventSink.OnMessage(name, value);
        }

        /// <summary>
        /// Called at each element start. The current element's attributes go to the handler that
        /// matches the element name, and other elements are ignored.
        /// </summary>
        public void OnItem(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            ElementList attributes = parser.GetCurrentAttributes() as ElementList;

            if (TextHelper2.Matches<string, string>(elementName, PsObjElement, 443, 396))
            {
                ReadPsObject(attributes);
            }
            else if (TextHelper2.Matches<string, string>(elementName, NetObjElement, 50, 5))
            {
                ReadNetObject(attributes);
            }
            else if (TextHelper2.Matches<string, string>(elementName, PropElement, 835, 884))
            {
                ReadPsProperty(attributes);
            }
            else if (TextHelper2.Matches<string, string>(elementName, ExceptionElement, 867, 852))
            {
                ReadException(attributes);
            }
        }

        /// <summary>
        /// Example: &lt;psobjlist&gt;&lt;psobj baseType='A'&gt;&lt;prop name='p'
        /// value='1'/&gt;&lt;/psobj&gt;&lt;/psobjlist&gt; yields one item named A with property p,
        /// and then sets commandDone.
        /// </summary>
        public void OnItemComplete(string namespaceUri, string elementName, string qualifiedName, bool isEmpty)
        {
            if (TextHelper2.Matches<string, string>(elementName, PsObjElement, 570, 525) || TextHelper2.Matches<string, string>(elementName, NetObjElement, 50, 5))
            {
                AddOutputItem(channelList);
            }
            else if (TextHelper2.Matches<string, string>(elementName, PsObjListElement, 446, 393))
            {
                commandDone = true;
            }
        }

        /// <summary>
        /// The remaining parser callbacks do nothing.
        /// </summary>
        public void OnBinaryMessage(byte[] data) { }

        public void OnInfo(string text) { }

        public void OnDebugLine(string text) { }

        public void OnPromptList(string name, string[] values) { }

        public void OnBannerLine(string text) { }

        public void OnAlert(string text) { }

        public void OnFlush(string text) { }

        public void OnHeader(string name, string value) { }

        public void OnTrailer(string name, string value) { }

        // The events of the XmlParser that reads the command output.
        void IXmlEventSink.uf(byte[] text) { OnBinaryMessage(text); }
        void IXmlEventSink.uV(string text) { OnInfo(text); }
        void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnItemComplete(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.uZ(string prefix) { OnDebugLine(prefix); }
        /// <summary>
        /// Parser errors routed here reach OnResult and so eventSink.OnWarning.
        /// </summary>
        void IXmlEventSink.O(int code, string description) { OnResult(code, description); }
        void IXmlEventSink.M(string entity, string[] value) { OnPromptList(entity, value); }
        void IXmlEventSink.Qi(string text) { OnBannerLine(text); }
        void IXmlEventSink.Qu(string text) { OnAlert(text); }
        void IXmlEventSink.QQ(string text) { OnFlush(text); }
        void IXmlEventSink.e(string sectionId, string text) { OnHeader(sectionId, text); }
        void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { OnItem(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.g(string prefix, string uri) { OnTrailer(prefix, uri); }

        #endregion
    }
}
