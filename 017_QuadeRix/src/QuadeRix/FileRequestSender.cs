using System;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.Data;
using System.Text;
using System.Collections;
using System.Net.Mail;
using System.Collections.Specialized;
using MelmeTro;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Security.Cryptography.X509Certificates;
using QuadeRix;

namespace QuadeRix
{
    internal sealed class ServiceChannel : MimeMessage
    {
        public ServiceChannel(object owner) : base(null, owner)
        {
        }

        protected internal override MimeEntity CreatePart()
        {
            return new EdiDocument(false, this);
        }

        internal sealed class CipherState
        {
            internal uint[] KeyWords;
            internal uint[] NonceWords;

            internal CipherState()
            {
            }
        }
    }

    /// 
    /// HTTP Request class for easy parsing of HTTP request headers & data.
    /// 
    
    internal sealed class HttpMessageCapture
    {
        private string headerText;
        private ValidateElement.ValidateState capture = new ValidateElement.ValidateState();

        private System.Web.HttpContext GetContext()
        {
            return (System.Web.HttpContext)ContextProvider.GetCurrentContext('ȕ', 'ɱ');
        }

        /// <summary>
        /// Capture happens at construction, so this type can only be built while an HTTP context is
        /// current.
        /// </summary>
        public HttpMessageCapture()
        {
            headerText = "";
            capture.data = new byte[0];
            capture.headers = null;
            ReadRequestBody();
        }

        public string GetHeaderText()
        {
            return headerText;
        }

        public byte[] GetBodyBytes()
        {
            return capture.data;
        }

        /// <summary>
        /// Rebuilds headerText as "Name: value" lines, each ending in CRLF, in the collection's key
        /// order.
        /// </summary>
        private void BuildHeaderText()
        {
            headerText = "";
            string[] keys = (string[])PgpEncryptionProcessor.GetAllKeys<NameValueCollection>(capture.headers, 'Ϗ', 944);
            for (int index = 0; index < keys.Length; index++)
            {
                string key = keys[index];
                string[] parts = new string[5];
                parts[0] = headerText;
                parts[1] = key;
                parts[2] = ": ";
                parts[3] = SignedDataStructParser.GetCollectionValue<NameValueCollection, string>(capture.headers, key, '\u031F', 853);
                parts[4] = "\r\n";
                headerText = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 928, 927);
            }
        }

        /// <summary>
        /// Copies the current request's headers and the whole body, read in 4096-byte blocks. It
        /// fails with 704 when there is no HTTP context. Other failures are wrapped as 703, while
        /// ConnectionException passes through unchanged.
        /// </summary>
        public void ReadRequestBody()
        {
            System.Web.HttpContext context = GetContext();
            if (context == null)
            {
                throw new ConnectionException(704, "There is not a current HTTP Context.");
            }
            try
            {
                System.Web.HttpRequest request = (System.Web.HttpRequest)HttpServiceAccessor.GetRequest<System.Web.HttpContext>(context, 665, 740);
                capture.headers = (NameValueCollection)MelmeTro.api.profile_rsd.GetHeaders<System.Web.HttpRequest>(request, 398, 430);
                Stream input = (Stream)RequestCaster.GetInputStream<System.Web.HttpRequest>(request, 654, 702);
                ByteBuffer5 body = new ByteBuffer5();
                byte[] buffer = new byte[4096];
                int read;
                while ((read = MelmeTro.XmlOps.Put.ReadBlock<Stream>(input, buffer, 0, buffer.Length, 'Τ', 'Ϫ')) > 0)
                {
                    body.AppendRange(buffer, 0, read);
                }
                capture.data = body.ToArray() as byte[];
                this.BuildHeaderText();
            }
            catch (Exception ex)
            {
                if (ex is ConnectionException)
                {
                    throw (ConnectionException)ex;
                }
                throw new ConnectionException(703, ConnectionException.GetExceptionText(ex));
            }
            // The header collection is dropped once the text form is built, so only headerText and
            // the body bytes are kept. On failure this line is never reached.
            capture.headers = null;
        }
    }

    /// <summary>
    /// Splits a raw response into header text and body bytes at the first blank line. The
    /// constructor does all the work, and the result is read from Headers and Body.
    /// </summary>
    internal sealed class HeaderSplitter
    {
        /// <summary>
        /// Treats LF (10), CR (13), space (32) and tab (9) as skippable padding before the header
        /// block.
        /// </summary>
        private bool IsWhitespace(byte value)
        {
            switch (value)
            {
                case 10:
                case 13:
                case 32:
                    return true;
            }
            return value == 9;
        }

        public string Headers = "";
        public byte[] Body = null;

        public HeaderSplitter(byte[] response)
        {
            int start = 0;
            while (IsWhitespace(response[start]))
            {
                start++;
            }
            bool found = false;
            int end = start;
            while (!found)
            {
                // The four-byte test (13,10,13,10) is CR LF CR LF, the blank line that ends the
                // header block. The loop has no bound, so a response without that sequence runs
                // past the end and throws IndexOutOfRangeException; the same happens at 147 if the
                // response is all whitespace or empty.
                if (response[end] == 13 && response[end + 2] == 13 && response[end + 1] == 10 && response[end + 3] == 10)
                {
                    found = true;
                }
                if (!found)
                {
                    end++;
                }
            }
            // Headers cover only the bytes from the first non-whitespace byte up to the separator,
            // so leading CR, LF, space and tab bytes are dropped before decoding.
            Headers = EncodingHelper.DecodeRangeText(response, start, end);
            // The body is everything after the four separator bytes. Example: a 100-byte response
            // whose separator starts at 40 gives a body of 100 - 40 - 4 = 56 bytes, copied from
            // offset 44.
            Body = new byte[response.Length - end - 4];
            UtilityHelpers.CopyArray(response, end + 4, Body, 0, Body.Length);
        }
    }

    internal sealed class FileRequestSender : As2Receiver, IRecordEvents, IClientSession
    {
        internal ForwardingAdapter protocol;
        private bool stayConnected;
        private IFileRequestListener listener;
        private PdfDocument.PdfFlags readyFlags;

        public FileRequestSender(object owner, object syncRoot) : base(owner, syncRoot)
        {
            InitializeProtocol();
            SetOwner(owner);
        }

        public override void SetOwner(object owner)
        {
            if (owner is IFileRequestListener)
            {
                this.listener = (IFileRequestListener)owner;
            }
            base.SetOwner(owner);
        }

        protected internal override bool IsReady()
        {
            return readyFlags.enabled;
        }

        public override void SetRemoteName(string name)
        {
            protocol.SetLocalHost(name);
        }

        public override string GetRemoteName()
        {
            return protocol.GetLocalHost() as string;
        }

        public void EnsureParentDirectory(string value)
        {
            base.dispositionNotificationTo = value;
        }

        /// <summary>
        /// Downloads the named request into a temporary ".as3" file and reads its headers. An empty
        /// filename is rejected before any transfer starts.
        /// </summary>
        public void UploadFile(string fileName)
        {
            if (TextHelper2.Matches<string, string>(fileName, "", 336, 359))
            {
                throw new ConnectionException(1001, "You must set the request filename first.");
            }
            protocol.iM(fileName);
            // When logDirectory is set, a fresh log file is opened and the ready flag is raised; IsReady
            // reports that flag, and ResetState clears it.
            if (!TextHelper2.Matches<string, string>(logDirectory, "", 987, 1004))
            {
                logger.ClearPath();
                logger.OpenLogFile(this);
                readyFlags.enabled = true;
            }
            string tempFile = logger.ResolvePath(".as3");
            protocol.SetUser(tempFile);
            protocol.GetFileSize();
            try
            {
                try
                {
                    requestFile = protocol.GetTargetFilePath();
                    requestStream = new FileReadStream(protocol.GetTargetFilePath());
                    ReadHeaders();
                    ListClearer.ClearList<System.Collections.ArrayList>(requestHeaders, 'ϔ', '·');
                }
                catch (IOException)
                {
                    throw new ConnectionException(SessionBase.CodeReadError, "Could not read file.");
                }
            }
            finally
            {
                if (requestStream != null)
                {
                    try
                    {
                        requestStream.Flush();
                        requestStream = null;
                    }
                    catch (Exception)
                    {
                        throw new ConnectionException(304, "Request file stream failed to close.");
                    }
                }
            }
        }

        public override void ResetState()
        {
            base.ResetState();
            readyFlags.enabled = false;
        }

        /// <summary>
        /// Writes the receipt (content text, a CRLF, then its bytes) to a temporary ".as3-mdn"
        /// file, then uploads it. The temp file is always written first, but the upload is refused
        /// unless a response target is set and the session is connected.
        /// </summary>
        public void WriteMdnFile(string remoteFileName)
        {
            if (TextHelper2.Matches<string, string>(remoteFileName, "", 718, 761))
            {
                throw new ConnectionException(903, "You must specify a remote file.");
            }
            if (!(logger.IsPathSet() || TextHelper2.Matches<string, string>(logDirectory, "", 1009, 966)))
            {
                logger = new LogFile();
                logger.OpenLogFile(this);
            }
            string tempFile = "";
            StreamWrapper output = null;
            try
            {
                try
                {
                    tempFile = logger.ResolvePath(".as3-mdn");
                    output = new FileWriteStream(tempFile);
                    byte[] data = EncodingHelper.EncodeDefault(receipt.GetContent());
                    output.WriteBlock(data, 0, data.Length);
                    output.WriteBlock(SessionBase.crLfBytes, 0, SessionBase.crLfBytes.Length);
                    data = receipt.GetBytes() as byte[];
                    output.WriteBlock(data, 0, data.Length);
                }
                catch (IOException)
                {
                    throw new ConnectionException(304, "Could not write file.");
                }
            }
            finally
            {
                try
                {
                    if (output != null)
                    {
                        output.Flush();
                    }
                }
                catch (IOException)
                {
                }
            }
            // GetDispositionNotificationTo() must be non-null and non-empty; this check runs after the file is written, so a
            // refused upload still leaves the temp file on disk.
            if (!(GetDispositionNotificationTo() != null && !TextHelper2.Matches<string, string>(GetDispositionNotificationTo(), "", 474, 493)))
            {
                throw new ConnectionException(1002, "A response was not requested or MDNTo was not specified.");
            }
            if (!protocol.IsSessionConnected())
            {
                throw new ConnectionException(0, "You must connect before.");
            }
            protocol.SetUser(tempFile);
            protocol.iM(remoteFileName);
            protocol.ListNames();
            if (!logger.IsPathSet())
            {
                new FileWrapper(tempFile).TryRemove();
            }
        }

        public string GetSignatureAlgorithm()
        {
            return base.GetMessageText();
        }

        public string GetSigningCertificate()
        {
            return base.GetAs2Version() as string;
        }

        public void SetSubject(string value)
        {
            base.ParseInt(value);
        }

        public void WriteRecord(string name, int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.OnMessage(name, code, text);
            }
        }

        public override void OnResult(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.OnStatus(code, text);
            }
        }

        public string GetMessageText()
        {
            return base.GetAs2From() as string;
        }

        public string GetSender()
        {
            return base.GetTimestamp() as string;
        }

        public void SetLocation(string fileName)
        {
            protocol.SetFileName(fileName);
        }

        public ElementList GetSyncObject()
        {
            return protocol.GetDirEntries() as ElementList;
        }

        public long GetSizeOf(string fileName)
        {
            protocol.iM(fileName);
            return protocol.GetFileSizeSafe();
        }

        public string AddSignedElementId(string fileName)
        {
            protocol.iM(fileName);
            return protocol.GetModifiedTimeSafe() as string;
        }

        public string GetRecipient()
        {
            return ((TransferConnection)protocol).GetResponseText() as string;
        }

        public string GetTimestamp()
        {
            return protocol.Wh();
        }

        public void GetConfigValue(string fileName)
        {
            protocol.iM(fileName);
        }

        public string GetBody()
        {
            return protocol.ParseWorkingDirectory() as string;
        }

        public void WriteString(string value)
        {
            protocol.ig(value);
        }

        /// <summary>
        /// Names the AS3 headers. Errors from the initial debug and transfer-type setup are ignored
        /// so that construction still completes.
        /// </summary>
        public override void InitializeProtocol()
        {
            base.InitializeProtocol();
            protocol = new ForwardingAdapter(this, ((SessionBase)this).syncObject);
            try
            {
                protocol.iD(true);
                protocol.SetTransferType(2);
            }
            catch (ConnectionException)
            {
            }
            as2FromHeaderName = "AS3-From";
            this.as2ToHeaderName = "AS3-To";
            this.as2VersionHeaderName = "AS3-Version";
        }

        public void GetTimeoutValue()
        {
            // stayConnected set keeps the connection open instead of being closed.
            if (!stayConnected)
            {
                protocol.GetSigningCertificate2();
            }
        }

        public void SetCulture(string fileName)
        {
            protocol.SetLocalFilePath(fileName);
        }

        public void ParseInt(string fileName)
        {
            protocol.iM(fileName);
            protocol.Quit();
        }

        public void DeleteMessage(string fileName)
        {
            protocol.iM(fileName);
            protocol.GetSignatureAlgorithm();
        }

        public void ResetProtocol()
        {
            protocol.Retr();
        }

        public void GetSigningCertificate2()
        {
            protocol.Stor();
        }

        protected internal override string ApplyConfigProperty(OptionSet setting)
        {
            if (setting.Is("SignatureType"))
            {
                if (setting.IsValueRequest())
                {
                    return base.GetSignatureType() as string;
                }
            }
            else if (setting.Is("EncryptionType"))
            {
                if (setting.IsValueRequest())
                {
                    return base.ThrowPendingErrors() as string;
                }
            }
            else if (setting.Is("UseIPv6"))
            {
                if (setting.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)protocol.GetDefaultHost(), 404, 409) as string;
                }
                protocol.SetConnected(setting.AsBool());
            }
            else if (setting.Is("LogFilename"))
            {
                if (setting.IsValueRequest())
                {
                    return GetLogFilename();
                }
                SetLogFilename(setting.AsString());
            }
            else
            {
                return protocol.ApplyConfigProperty(setting);
            }
            return "";
        }

        public void ConnectProtocol()
        {
            protocol.WaitShort();
        }

        internal override void AbortInternal()
        {
            protocol.AbortInternal();
        }

        public bool IsConnected()
        {
            return protocol.IsSessionConnected();
        }

        public void SetSecure(bool value)
        {
            protocol.ConnectOrDisconnect(value);
        }

        public string ThrowPendingErrors()
        {
            return protocol.Wa();
        }

        public void SetResponseText(string value)
        {
            protocol.ib(value);
        }

        public string GetHashAlgorithm()
        {
            return protocol.Wc() as string;
        }

        public void SetHostName(string value)
        {
            protocol.iV(value);
        }

        public string GetHostName()
        {
            return protocol.GetRemoteHostText();
        }

        public void SetPassword(string value)
        {
            protocol.SetHeaderText(value);
        }

        public int GetPort()
        {
            return protocol.GetPortNumber();
        }

        public void SetPort(int value)
        {
            protocol.SetPortNumber(value);
        }

        public int GetTimeout()
        {
            return protocol.GetTimeoutSeconds();
        }

        public void SetTimeout3(int value)
        {
            protocol.SetTimeout(value);
        }

        public void WriteRow(string name, string text, bool flag, long size, string details)
        {
            if (this.listener != null)
            {
                this.listener.OnTransfer(name, text, flag, size, details);
            }
        }

        public void ClearRow(int code)
        {
            if (this.listener != null)
            {
                this.listener.OnProgress(code);
            }
        }

        public void SetColumn(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.OnEntry(code, text);
            }
        }

        public void RemoveColumn(int code)
        {
            if (this.listener != null)
            {
                this.listener.OnCode(code);
            }
        }

        public void WriteBlock(int code, long total, int percent, byte[] data)
        {
            if (this.listener != null)
            {
                this.listener.OnChunk(code, total, percent, data);
            }
        }

        public void NotifyMessage(string message)
        {
            if (this.listener != null)
            {
                ((IClientSession)this.listener).uN(message);
            }
        }

        public void NotifyAttachments(byte[] messageInfo, string dispositionRecipient, string smtpStatus, string hostname, bool[] continueSending)
        {
            if (this.listener != null)
            {
                this.listener.J(messageInfo, dispositionRecipient, smtpStatus, hostname, continueSending);
            }
        }

        public void SetCertificate(FirewallSettings value)
        {
            if (protocol != null)
            {
                protocol.ChangeFirewall(value);
            }
        }

        public FirewallSettings GetCertificate()
        {
            return protocol.GetFirewallConfig() as FirewallSettings;
        }

        public void SetDebug(bool value)
        {
            if (protocol != null)
            {
                protocol.iD(value);
            }
        }

        public bool IsDebug()
        {
            return protocol.WR();
        }

        public void SetStream(CertificateRecord value)
        {
            protocol.SetTrustedServerCertificate(value);
        }

        public CertificateRecord GetStream()
        {
            return protocol.GetTrustedServerCertificate() as CertificateRecord;
        }

        public void SetReader(CertificateRecord value)
        {
            protocol.SetSslClientCertificate(value);
        }

        public CertificateRecord GetReader()
        {
            return protocol.GetPeerCertificate() as CertificateRecord;
        }

        public int GetBufferSize()
        {
            return protocol.GetStartMode();
        }

        public void SetBufferSize(int value)
        {
            protocol.GetRecipient(value);
        }
    }

    internal sealed class FileSender : As2Sender2, IRecordEvents, IClientSession
    {
        private bool logonAfterProcessing;
        private ByteBuffer.FileSenderState transfer = new ByteBuffer.FileSenderState();

        public FileSender(object owner, object context) : base(owner, context)
        {
            transfer.Owner = owner as ClientBase;
        }

        protected internal override string ApplyConfigProperty(OptionSet setting)
        {
            if (setting.Is("LogFilename"))
            {
                if (setting.IsValueRequest())
                {
                    return GetLogFilename();
                }
                SetLogFileName(setting.AsString());
            }
            else if (setting.Is("CalculateProcessingPercentDone"))
            {
                if (setting.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)transfer.CalculatePercent, 347, 342) as string;
                }
                transfer.CalculatePercent = setting.AsBool();
            }
            else if (setting.Is("LogonAfterProcessing"))
            {
                if (setting.IsValueRequest())
                {
                    return logonAfterProcessing ? "True" : "False";
                }
                logonAfterProcessing = setting.AsBool();
            }
            else
            {
                return transfer.Adapter.ApplyConfigProperty(setting);
            }
            return "";
        }

        /// <summary>
        /// Header names are set before the base call, so the base builds with the AS3 names.
        /// </summary>
        protected internal override void BuildHeaderNames()
        {
            FromHeaderName = "AS3-From";
            ToHeaderName = "AS3-To";
            VersionHeaderName = "AS3-Version";
            base.BuildHeaderNames();
        }

        /// <summary>
        /// Downloads the named receipt into a temporary ".as3-mdn" file, reads it fully into memory
        /// and processes it. The temp file is removed unless a log path is set.
        /// </summary>
        public void ReceiveMdn(string fileName)
        {
            if (TextHelper2.Matches<string, string>(fileName, "", 219, 236))
            {
                throw new ConnectionException(901, "You must specify a filename.");
            }
            transfer.Adapter.iM(fileName);
            if (!transfer.Adapter.IsSessionConnected())
            {
                transfer.Adapter.Retr();
            }
            // Logging to files is used only when a message file path is set; otherwise any earlier
            // log path is cleared.
            if (!TextHelper2.Matches<string, string>(base.MessageFilePath, "", 536, 559))
            {
                if (!Logger2.IsPathSet())
                {
                    Logger2.OpenLogFile(this);
                }
            }
            else
            {
                Logger2.ClearPath();
            }
            string tempPath = Logger2.ResolvePath(".as3-mdn");
            transfer.Adapter.SetUser(tempPath);
            transfer.Adapter.GetFileSize();
            byte[] fileBytes = null;
            StreamWrapper reader = null;
            try
            {
                try
                {
                    FileWrapper file = new FileWrapper(tempPath);
                    reader = new FileReadStream(file);
                    // The byte count is cast to int, so files of 2 GB or more cannot be read this
                    // way.
                    fileBytes = new byte[(int)file.Length];
                    reader.ReadBlock(fileBytes, 0, fileBytes.Length);
                    if (!Logger2.IsPathSet())
                    {
                        new FileWrapper(tempPath).TryRemove();
                    }
                }
                catch (IOException)
                {
                    throw new ConnectionException(902, "Could not read temporary file.");
                }
            }
            finally
            {
                try
                {
                    if (reader != null)
                    {
                        reader.Flush();
                    }
                }
                catch (IOException)
                {
                }
            }
            ProcessMdn(new MdnReport("", fileBytes));
        }

        /// <summary>
        /// Builds the outgoing message into a temporary ".as3" file, reporting progress when
        /// processing percent is enabled, and then uploads it under the given remote name.
        /// </summary>
        public void SetAsyncInfoDir(string remoteFileName)
        {
            if (TextHelper2.Matches<string, string>(remoteFileName, "", 654, 697))
            {
                throw new ConnectionException(903, "You must specify the remote filename.");
            }
            StreamWrapper input = null;
            try
            {
                try
                {
                    input = GetRequestStream() as StreamWrapper;
                    long totalBytes = -1L;
                    if (transfer.CalculatePercent)
                    {
                        try
                        {
                            // The size comes from the outgoing file on disk when one is named;
                            // otherwise it falls back to what the input stream reports as
                            // available. Any IOException leaves the total at -1, which turns off
                            // the percentage but not the progress calls.
                            if (OutgoingFile.GetDocument() == null && OutgoingFile.GetDotNetLabelText() != null && EncodeStream.GetStringLength<string>(OutgoingFile.GetDotNetLabelText(), 77, 122) > 0)
                            {
                                totalBytes = new FileWrapper(OutgoingFile.GetDotNetLabelText()).Length;
                            }
                            else
                            {
                                totalBytes = input.GetAvailable();
                            }
                        }
                        catch (IOException)
                        {
                            totalBytes = -1L;
                        }
                    }
                    // This connect runs only when the session is not connected and logging on is
                    // not deferred until after processing.
                    if (!(transfer.Adapter.IsSessionConnected() || logonAfterProcessing))
                    {
                        GetLogDirectory();
                    }
                    string tempFile = Logger2.ResolvePath(".as3");
                    try
                    {
                        StreamWrapper writer = new FileWriteStream(tempFile);
                        // The outgoing protocol headers are written first, then the message body
                        // is streamed after them, so the temp file is the complete message that
                        // gets uploaded.
                        writer.Write(EncodingHelper.EncodeDefault(this.OutgoingHeaders));
                        byte[] buffer = new byte[SessionBase.MaxBufferSize];
                        int bytesRead;
                        long totalBytesRead = 0L;
                        if (transfer.CalculatePercent)
                        {
                            RemoveColumn(0);
                        }
                        while ((bytesRead = input.ReadBlock(buffer, 0, buffer.Length)) > 0)
                        {
                            if (transfer.CalculatePercent)
                            {
                                totalBytesRead += bytesRead;
                                int percentDone = -1;
                                if (totalBytes > 0L)
                                {
                                    // Percent is whole bytes read times 100 over the expected
                                    // total, e.g. 5000 of 20000 bytes gives 25. It stays -1 when
                                    // the total is unknown or zero, and is capped at 100 because
                                    // the stream can yield more than the measured size.
                                    percentDone = (int)(totalBytesRead * 100L / totalBytes);
                                    if (percentDone > 100)
                                    {
                                        percentDone = 100;
                                    }
                                }
                                WriteBlock(0, totalBytesRead, percentDone, EncodingHelper.EncodeDefault("Processing Message"));
                            }
                            writer.WriteBlock(buffer, 0, bytesRead);
                        }
                        writer.Flush();
                        if (transfer.CalculatePercent)
                        {
                            ClearRow(0);
                        }
                        if (ExpectedMic == null)
                        {
                            ExpectedMic = MessageBuilder.GetContentBytes();
                        }
                        input.Flush();
                        input = null;
                    }
                    catch (IOException)
                    {
                        throw new ConnectionException(904, "Could not write temporary file.");
                    }
                    // This is the mirror of the check at 819: when logon was deferred, the connect
                    // happens now, after the temp file is written and before the upload.
                    if (!(transfer.Adapter.IsSessionConnected() || !logonAfterProcessing))
                    {
                        GetLogDirectory();
                    }
                    transfer.Adapter.SetUser(tempFile);
                    transfer.Adapter.iM(remoteFileName);
                    transfer.Adapter.ListNames();
                    // The temp file is kept only when a log path is set, so it stays as a record.
                    // Otherwise it is removed after the upload.
                    if (!Logger2.IsPathSet())
                    {
                        new FileWrapper(tempFile).TryRemove();
                    }
                }
                catch (ConnectionException ex)
                {
                    // Failures are appended to DebugInfo and, when logging is on, to both the .log
                    // and .err files before being rethrown to the caller.
                    this.DebugInfo = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.DebugInfo, "[AS3Sender] ERROR: ", ex.Describe(), SessionBase.NewLine, '±', 149);
                    if (Logger2.IsPathSet())
                    {
                        Logger2.WriteText(".log", PathAndCryptoSupport.JoinPaths<string, string>("\r\n\r\nFAILURE: ", ex.Describe(), 812, 779));
                        Logger2.WriteText(".err", PathAndCryptoSupport.JoinPaths<string, string>("FAILURE: ", ex.Describe(), 996, 963));
                    }
                    throw ex;
                }
            }
            finally
            {
                if (input != null)
                {
                    try
                    {
                        input.Flush();
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public void SetAs2From(string value)
        {
            base.SetAs2Version(value);
        }

        public string GetVersion()
        {
            return GetAs2Version() as string;
        }

        public void SetFrom(string value)
        {
            base.SetAs2From(value);
        }

        public void SetTo(string value)
        {
            base.SetAs2To(value);
        }

        public void WriteRecord(string name, int code, string text)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.ul(name, code, text);
            }
        }

        public override void OnResult(int code, string text)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.ON(code, text);
            }
        }

        public string GetFrom()
        {
            return base.GetAs2From() as string;
        }

        public string GetTo()
        {
            return GetAs2To();
        }

        public ElementList ListRemoteDirectory()
        {
            return transfer.Adapter.GetDirEntries() as ElementList;
        }

        public void SetRemoteFileName(string fileName)
        {
            transfer.Adapter.SetFileName(fileName);
        }

        public long SetAs2To(string fileName)
        {
            transfer.Adapter.iM(fileName);
            return transfer.Adapter.GetFileSizeSafe();
        }

        public string GetRemoteFileTime(string fileName)
        {
            transfer.Adapter.iM(fileName);
            return transfer.Adapter.GetModifiedTimeSafe() as string;
        }

        public string GetAsyncInfoDir()
        {
            return ((TransferConnection)transfer.Adapter).GetResponseText();
        }

        public string GetPayload()
        {
            return transfer.Adapter.Wh() as string;
        }

        public void SetAs2Version(string fileName)
        {
            transfer.Adapter.iM(fileName);
        }

        public string GetReceiptDeliveryOption()
        {
            return transfer.Adapter.ParseWorkingDirectory() as string;
        }

        public void SetPayload(string value)
        {
            transfer.Adapter.ig(value);
        }

        /// <summary>
        /// Each reset starts from a new transfer adapter with version "1.0". Setup errors are
        /// swallowed, so a reset never throws from here.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            base.SetAs2Version("1.0");
            transfer.KeepOpen = false;
            transfer.Adapter = new ForwardingAdapter(this, ((SessionBase)this).syncObject);
            try
            {
                transfer.Adapter.SetTransferType(2);
                transfer.Adapter.GetRecipient(3);
                SetTimeout(timeoutSeconds);
            }
            catch (Exception)
            {
            }
        }

        public void Logoff()
        {
            // When transfer.KeepOpen is set, the connection is kept open instead of being closed.
            if (!transfer.KeepOpen)
            {
                transfer.Adapter.GetSigningCertificate2();
            }
        }

        public void SetLocalFile(string fileName)
        {
            transfer.Adapter.SetLocalFilePath(fileName);
        }

        public void SetRequestUrl(string fileName)
        {
            transfer.Adapter.iM(fileName);
            transfer.Adapter.Quit();
        }

        public void DeleteRemoteFile(string fileName)
        {
            transfer.Adapter.iM(fileName);
            transfer.Adapter.GetSignatureAlgorithm();
        }

        public void GetLogDirectory()
        {
            transfer.Adapter.Retr();
        }

        public void GetAs2From()
        {
            transfer.Adapter.Stor();
        }

        public void Logon()
        {
            transfer.Adapter.WaitShort();
        }

        public void Interrupt()
        {
            transfer.Adapter.Abort();
        }

        public bool GetOutgoingFile()
        {
            return transfer.Adapter.IsSessionConnected();
        }

        public void SetConnection(bool value)
        {
            transfer.Adapter.ConnectOrDisconnect(value);
        }

        public string GetOriginalMic()
        {
            return transfer.Adapter.Wa() as string;
        }

        public void ShouldLog(string value)
        {
            transfer.Adapter.ib(value);
        }

        public string GetHashAlgorithmName()
        {
            return transfer.Adapter.Wc() as string;
        }

        public void SetRemoteHost(string value)
        {
            transfer.Adapter.iV(value);
        }

        public string GetRemoteHost()
        {
            return transfer.Adapter.GetRemoteHostText();
        }

        public void SetRemotePassword(string value)
        {
            transfer.Adapter.SetHeaderText(value);
        }

        public int GetRemotePort()
        {
            return transfer.Adapter.GetPortNumber();
        }

        public void SetRemotePort(int value)
        {
            transfer.Adapter.SetPortNumber(value);
        }

        public int GetRemoteTimeout()
        {
            return transfer.Adapter.GetTimeoutSeconds();
        }

        public override void SetTimeout(int value)
        {
            if (transfer.Adapter != null)
            {
                transfer.Adapter.SetTimeout(value);
            }
        }

        public override void SetMasterThread(bool value)
        {
            base.SetMasterThread(value);
            if (transfer.Adapter != null)
            {
                transfer.Adapter.SetMasterThread(value);
            }
        }

        public void WriteRow(string name, string text, bool flag, long size, string details)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.V(name, text, flag, size, details);
            }
        }

        public void ClearRow(int code)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.Bs(code);
            }
        }

        public void SetColumn(int code, string text)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.Ol(code, text);
            }
        }

        public void RemoveColumn(int code)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.BC(code);
            }
        }

        public void WriteBlock(int code, long total, int percent, byte[] data)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.t(code, total, percent, data);
            }
        }

        public void HandleSslParameters(string message)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.uN(message);
            }
        }

        public void NotifyAttachments(byte[] messageInfo, string dispositionRecipient, string smtpStatus, string hostname, bool[] continueSending)
        {
            if (transfer.Owner != null)
            {
                transfer.Owner.J(messageInfo, dispositionRecipient, smtpStatus, hostname, continueSending);
            }
        }

        public void SetFirewall(FirewallSettings value)
        {
            if (transfer.Adapter != null)
            {
                transfer.Adapter.ChangeFirewall(value);
            }
        }

        public FirewallSettings GetFirewall()
        {
            return (transfer.Adapter != null ? transfer.Adapter.GetFirewallConfig() : null) as FirewallSettings;
        }

        public void SetDebugMode(bool value)
        {
            if (transfer.Adapter != null)
            {
                transfer.Adapter.iD(value);
            }
        }

        public bool IsDebugMode()
        {
            return transfer.Adapter.WR();
        }

        public void SetTransferStream(CertificateRecord value)
        {
            transfer.Adapter.SetTrustedServerCertificate(value);
        }

        public CertificateRecord GetTransferStream()
        {
            return transfer.Adapter.GetTrustedServerCertificate() as CertificateRecord;
        }

        public void SetTransferReader(CertificateRecord value)
        {
            transfer.Adapter.SetSslClientCertificate(value);
        }

        public CertificateRecord GetTransferReader()
        {
            return transfer.Adapter.GetSslClientCertificate() as CertificateRecord;
        }

        public int GetTransferBufferSize()
        {
            return transfer.Adapter.GetStartMode();
        }

        public void SetTransferBufferSize(int value)
        {
            transfer.Adapter.GetRecipient(value);
        }

        internal sealed class EngineHolder
        {
            internal CompressionStreamBase sink;

            internal EngineHolder()
            {
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            NotifyAttachments(certificate, subject, issuer, status, accept);
        }
    }

    /// 
    /// Null class for the AS3 connection.
    /// 
    
    internal sealed class NullListener : IClientSession
    {
        public void NotifyMessage(string messageStatus)
        {
        }

        public void NotifyAttachments(byte[] messageInfo, string dispositionRecipient, string smtpStatus, string hostname, bool[] continueSending)
        {
        }

        public NullListener()
        {
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            NotifyAttachments(certificate, subject, issuer, status, accept);
        }
        void IClientSession.uN(string message) { NotifyMessage(message); }
    }
}
