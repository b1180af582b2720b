/*
 * Runs the server side of a file-transfer protocol. It holds server-wide settings and a set of
 * certificate slots chosen by the RetryCount index, and it passes per-connection commands to
 * OftpClientSession objects looked up by connection id. The constructor sets defaults and then
 * calls Initialize. Configuration reads and writes go through ApplyConfigProperty, which either
 * changes fields here or reaches into the connection named by the option's text. CreateConnection
 * copies the current Text, HostName, OldText, UserName and IsTrusted values into each new
 * connection. Certificates given to SetMessage are first checked by SendMessage against
 * RequestQueue, and connection events are relayed to Authenticator when it is set.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace QuadeRix
{
    internal sealed class OftpSession : SecureServerAdapter
    {
        /// <summary>
        /// Certificate slot read by GetMessageByIndex for index 2 and written by SetMessage when
        /// RetryCount is 2 or 0.
        /// </summary>
        private CertificateRecord certificateType2;
        /// <summary>
        /// Certificate slot for index 4, also filled by SetMessage when RetryCount is 0.
        /// </summary>
        private CertificateRecord certificateType4;
        private bool friendlyLogFormat;
        /// <summary>
        /// Certificate slot returned for both index 0 and index 1, and written by SetMessage when
        /// RetryCount is 1 or 0.
        /// </summary>
        private CertificateRecord certificateType1;
        /// <summary>
        /// Chooses between throwing and only reporting through OnResult when SendMessage finds a
        /// certificate untrusted.
        /// </summary>
        private bool failOnUntrustedCert;
        /// <summary>
        /// Store type passed to TrustList.ExportCertificate by SendEncryptedFile; set through the
        /// ExchangeCertStoreType option.
        /// </summary>
        private int exchangeCertStoreType;
        private string receivedFileNameFormat;
        /// <summary>
        /// Shared holder. Text is copied to new connections as sender name, OldText as recipient
        /// name, NewText is the trust-list source used by PersistState, Matched backs
        /// FireEndResponseOnSend, and Builder is certificate slot 10.
        /// </summary>
        private SubstituteFunction.SubstituteState state;

        public OftpSession(object listener, object options) : base(listener, options)
        {
            // state must exist before the following lines assign its members; otherwise those
            // assignments would fail.
            this.state = new SubstituteFunction.SubstituteState();
            base.Authenticator = null;
            this.state.Text = "";
            base.HostName = "";
            this.state.OldText = "";
            base.UserName = "";
            // Default trust-list source; PersistState imports from it unless the TrustedCertsData
            // option replaces it.
            this.state.NewText = "http://www.odette.org/tsl/tsl_oftp2.xml";
            this.friendlyLogFormat = true;
            base.IsSecure = true;
            this.failOnUntrustedCert = true;
            this.IsTrusted = true;
            this.state.Matched = false;
            base.AllowReconnect = true;
            this.IsLogging = true;
            this.IsStarted = false;
            this.IsPaused = false;
            // ServerBanner holds a date format string here; the VirtualFileDateFormat option reads
            // and writes it, and GetTimeoutValue returns it.
            base.ServerBanner = "MM/dd/yyyy HH:mm:ss";
            // Default store type handed to ExportCertificate in SendEncryptedFile.
            this.exchangeCertStoreType = 8;
            this.LocalAddress = "*";
            // Default pattern returned by GetMaxLineLength and the ReceivedFileNameFormat option.
            this.receivedFileNameFormat = "%VirtualFileName%";
            // RetryCount is the certificate slot index, so the session starts on slot 0, which
            // SetMessage treats as "fill every slot".
            this.RetryCount = 0;
            base.PortNumber = 0;
            base.BufferSize = 0;
            this.certificateType2 = null;
            this.state.Builder = null;
            this.certificateType4 = null;
            this.Scheduler = null;
            this.certificateType1 = null;
            // RequestQueue is the collection that PersistState imports trust data into and that
            // SendMessage validates certificates against.
            base.RequestQueue = new ElementList();
            // Authenticator receives events only when the listener is a ProtocolListener. For any
            // other listener it stays null, and every Notify method below does nothing.
            if (listener is ProtocolListener)
                base.Authenticator = (ProtocolListener)listener;
            // Initialize runs last so its setters act on a fully defaulted object.
            this.Initialize();
        }

        /// <summary>
        /// Applies base defaults: "*" for the SSL provider, 60 for the timeout and 3305 for the
        /// local port. The constructor calls it, and calling it again resets these three values.
        /// </summary>
        public void Initialize()
        {
            this.SetSslProvider("*");
            this.SetTimeout2(60);
            this.SetLocalPort(3305);
        }

        /// <summary>
        /// Reads the slot chosen by RetryCount. For example, after SetCertificateType(2), this
        /// returns certificateType2.
        /// </summary>
        public CertificateRecord GetCurrentMessage()
        {
            return this.GetMessageByIndex(this.RetryCount);
        }

        /// <summary>
        /// Maps a slot index to its field. Index 0 and 1 both give certificateType1, 3 gives
        /// Scheduler and 10 gives state.Builder. Any other index, such as 5 or -1, gives null. The
        /// final 'as' cast also gives null if the slot holds a node that is not a
        /// CertificateRecord.
        /// </summary>
        public CertificateRecord GetMessageByIndex(int index)
        {
            EdiNodeBase certificate;
            switch (index)
            {
                case 0:
                    certificate = this.certificateType1;
                    break;
                case 1:
                    certificate = this.certificateType1;
                    break;
                case 2:
                    certificate = this.certificateType2;
                    break;
                case 3:
                    certificate = this.Scheduler;
                    break;
                case 4:
                    certificate = this.certificateType4;
                    break;
                case 10:
                    certificate = this.state.Builder;
                    break;
                default:
                    certificate = null;
                    break;
            }
            return certificate as CertificateRecord;
        }

        public void SetMessage(CertificateRecord certificate)
        {
            // Validation comes first. If SendMessage throws because failOnUntrustedCert is set, no
            // slot is changed. If it only reports, the certificate is stored anyway.
            this.SendMessage(certificate);
            switch (this.RetryCount)
            {
                // Slot 0 installs one certificate into slots 1 to 4 and clears slot 10. For
                // example, with RetryCount 0 and certificate C, GetMessageByIndex(3) then returns
                // C and GetMessageByIndex(10) returns null.
                case 0:
                    this.certificateType4 = certificate;
                    this.Scheduler = certificate;
                    this.certificateType2 = certificate;
                    this.certificateType1 = certificate;
                    this.state.Builder = null;
                    break;
                case 1:
                    this.certificateType1 = certificate;
                    break;
                case 2:
                    this.certificateType2 = certificate;
                    break;
                case 3:
                    this.Scheduler = certificate;
                    break;
                case 4:
                    this.certificateType4 = certificate;
                    break;
                // An index outside 0 to 4 and 10 is still validated above, but nothing is stored.
                case 10:
                    this.state.Builder = certificate;
                    break;
            }
        }

        /// <summary>
        /// Returns state.Text, the value CreateConnection gives each new connection as its sender
        /// name.
        /// </summary>
        public string GetSfidCode()
        {
            return this.state.Text;
        }

        /// <summary>
        /// Changes only the value future connections copy; existing connections keep their sender
        /// name.
        /// </summary>
        public void SetResponseText(string value)
        {
            this.state.Text = value;
        }

        /// <summary>
        /// HostName serves as the server SSID; Start refuses to listen while it is empty after
        /// trimming.
        /// </summary>
        public string GetServerSsid()
        {
            return base.HostName;
        }

        /// <summary>
        /// Like SetResponseText, this only affects connections created afterwards through
        /// CreateConnection.
        /// </summary>
        public void SetServerSsid(string value)
        {
            base.HostName = value;
        }

        /// <summary>
        /// Returns state.OldText, which CreateConnection passes to each new connection's
        /// SetRecipientName.
        /// </summary>
        public string HasPendingWrite()
        {
            return this.state.OldText;
        }

        public void ParseIntValue2(string value)
        {
            this.state.OldText = value;
        }

        /// <summary>
        /// True for every start mode except 3.
        /// </summary>
        public bool ListenLoop()
        {
            return this.GetStartMode() != 3;
        }

        public ElementList GetAttachments()
        {
            return base.RequestQueue as ElementList;
        }

        /// <summary>
        /// Maps true to 1 and false to 3 before calling GetRecipient.
        /// </summary>
        public void SetConnected(bool connected)
        {
            ((ProxyClient)this).GetRecipient(connected ? 1 : 3);
        }

        /// <summary>
        /// Returns the certificate slot index that GetCurrentMessage and SetMessage use.
        /// </summary>
        public int GetSignatureAlgorithm()
        {
            return this.RetryCount;
        }

        public string GetTimeoutValue()
        {
            return base.ServerBanner;
        }

        public string GetMaxLineLength()
        {
            return this.receivedFileNameFormat;
        }

        /// <summary>
        /// Only moves the slot pointer; certificates already stored stay where they are.
        /// </summary>
        public void SetCertificateType(int value)
        {
            this.RetryCount = value;
        }

        /// <summary>
        /// PortNumber stores the recipient certificate type, read and written through the
        /// RecipientCertificateType option.
        /// </summary>
        public int GetRecipientCertificateType()
        {
            return base.PortNumber;
        }

        public void SetRecipientCertificateType(int value)
        {
            base.PortNumber = value;
        }

        public bool GetSignNerpCreator()
        {
            return this.IsTrusted;
        }

        public bool GetFireEndResponseOnSend()
        {
            return this.state.Matched;
        }

        public bool GetDisconnectAfterEndSession()
        {
            return base.AllowReconnect;
        }

        public bool GetAllowRouting()
        {
            return this.IsLogging;
        }

        public bool GetSimplifyTransferEvent()
        {
            return this.IsStarted;
        }

        public bool GetSendCdAfterEfpa()
        {
            return this.IsPaused;
        }

        /// <summary>
        /// Besides storing the flag for future connections, this pushes it to every existing
        /// connection in Connections so old and new sessions agree.
        /// </summary>
        public void SetSignNerpCreator(bool value)
        {
            this.IsTrusted = value;
            IEnumerator keys = NetworkHelper.GetDictionaryKeysEnumerator((IDictionary)this.Connections) as IEnumerator;
            while (keys.MoveNext())
            {
                ((OftpClientSession)this.GetConnection(keys.Current)).SetSecureFlag(value);
            }
        }

        public bool GetFriendlyLogFormat()
        {
            return this.friendlyLogFormat;
        }

        /// <summary>
        /// IsSecure backs the DeleteOnError option.
        /// </summary>
        public bool GetDeleteOnError()
        {
            return base.IsSecure;
        }

        /// <summary>
        /// Looks up the connection by id and asks it to send the file with the given operation
        /// name.
        /// </summary>
        public void SendChannelCommand(string connectionId, string fileName, string filePath, string operation)
        {
            ((OftpClientSession)this.GetConnection(connectionId)).SendFile(fileName, filePath, operation);
        }

        /// <summary>
        /// The exported copy replaces filePath. exported becomes true only after ExportCertificate
        /// returns, so a failed export never deletes the caller's original file. A successful
        /// export is removed in finally even if the send throws.
        /// </summary>
        public void SendEncryptedFile(string connectionId, string fileName, string filePath, int operation)
        {
            bool exported = false;
            try
            {
                filePath = TrustList.ExportCertificate(filePath, this.exchangeCertStoreType, this.LocalAddress, base.UserName);
                exported = true;
                // The integer operation is turned into its name by OdetteFtpHelper before it
                // reaches SendChannelCommand.
                this.SendChannelCommand(connectionId, fileName, filePath, OdetteFtpHelper.GetCertificateOperationName(operation));
            }
            finally
            {
                if (exported)
                {
                    new FileWrapper(filePath).TryRemove();
                }
            }
        }

        /// <summary>
        /// Asks the named connection to send its end-session message.
        /// </summary>
        public void ResetChannel(string connectionId)
        {
            ((OftpClientSession)this.GetConnection(connectionId)).SendEndSession();
        }

        /// <summary>
        /// Passes all ten values straight to the named connection's SendEndToEndResponse.
        /// </summary>
        public void SetChannelState(string connectionId, string value1, string value2, string value3, string value4, string value5, int code, string value6, string value7, string value8)
        {
            ((OftpClientSession)this.GetConnection(connectionId)).SendEndToEndResponse(value1, value2, value3, value4, value5, code, value6, value7, value8);
        }

        /// <summary>
        /// Loads trust data from state.NewText into RequestQueue, which later SendMessage calls
        /// validate against. BufferSize is the value set through the FollowRedirects option.
        /// </summary>
        public void PersistState()
        {
            TrustList.ImportTrustList(this.state.NewText, base.RequestQueue, ((SessionBase)this).GetSigningCertificate(), base.BufferSize);
        }

        /// <summary>
        /// Despite its name, this only validates; it neither stores nor transmits the certificate.
        /// </summary>
        public void SendMessage(CertificateRecord certificate)
        {
            try
            {
                TrustList.ValidateCertificate(certificate, base.RequestQueue);
            }
            catch (Exception ex)
            {
                // The exception text is taken once so both outcomes below report the same message
                // under code 690.
                string message = ConnectionException.GetExceptionText(ex) as string;
                if (this.failOnUntrustedCert)
                {
                    throw new ConnectionException(690, message);
                }
                // Reached only when failOnUntrustedCert is false; the caller then continues as if
                // validation passed.
                this.OnResult(690, message);
            }
        }

        public override void Start(bool listening)
        {
            // The check runs only when listening is true, so stopping never needs an SSID. A value
            // made only of characters removed by TrimText counts as empty.
            bool missingSsid = listening && EncodeStream.GetLength<string>(EnumParser.TrimText<string>(this.GetServerSsid(), 670, 660), 218, 237) == 0;
            if (missingSsid)
            {
                throw new ConnectionException(672, "ServerSSID must be set before Listening is set to true.");
            }
            base.Start(listening);
        }

        /// <summary>
        /// Each branch handles one option name; IsValueRequest decides between reading and writing.
        /// Reads return the value as text, writes fall through to the final empty string, and
        /// unknown names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            OftpClientSession connection;
            // An empty option text means the server-wide temp path, which is stored in UserName
            // and pushed to all connections. Any other text names one connection whose own temp
            // path is read or set.
            if (option.Is("TempPath"))
            {
                if (EncodingHelper.IsNullOrEmpty(option.AsText()))
                {
                    if (option.IsValueRequest())
                    {
                        return base.UserName;
                    }
                    base.UserName = option.AsRawText();
                    this.UpdateTempPaths();
                }
                else
                {
                    connection = (OftpClientSession)this.GetConnection(option.AsText());
                    if (option.IsValueRequest())
                    {
                        return connection.GetTempPath();
                    }
                    connection.SetTempPath(option.AsRawText());
                }
            }
            else if (option.Is("TrustedCertsData"))
            {
                if (option.IsValueRequest())
                {
                    return this.state.NewText;
                }
                this.state.NewText = option.AsRawText();
            }
            else if (option.Is("FriendlyLogFormat"))
            {
                if (option.IsValueRequest())
                {
                    return this.friendlyLogFormat ? "True" : "False";
                }
                this.friendlyLogFormat = option.AsBool();
            }
            else if (option.Is("DeleteOnError"))
            {
                if (option.IsValueRequest())
                {
                    return base.IsSecure ? "True" : "False";
                }
                base.IsSecure = option.AsBool();
            }
            else if (option.Is("FollowRedirects"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.BufferSize, 900, 905) as string;
                }
                base.BufferSize = option.AsInt();
            }
            else if (option.Is("CertificateType"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetSignatureAlgorithm(), 491, 486) as string;
                }
                this.SetCertificateType(option.AsInt());
            }
            else if (option.Is("RecipientCertificateType"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.GetRecipientCertificateType(), 94, 83) as string;
                }
                this.SetRecipientCertificateType(option.AsInt());
            }
            else if (option.Is("FailOnUntrustedCert"))
            {
                if (option.IsValueRequest())
                {
                    return this.failOnUntrustedCert ? "True" : "False";
                }
                this.failOnUntrustedCert = option.AsBool();
            }
            else if (option.Is("AllowRouting"))
            {
                if (option.IsValueRequest())
                {
                    return this.IsLogging ? "True" : "False";
                }
                this.IsLogging = option.AsBool();
            }
            else if (option.Is("SimplifyTransferEvent"))
            {
                if (option.IsValueRequest())
                {
                    return this.IsStarted ? "True" : "False";
                }
                this.IsStarted = option.AsBool();
            }
            else if (option.Is("VirtualFileDateFormat"))
            {
                if (option.IsValueRequest())
                {
                    return base.ServerBanner;
                }
                base.ServerBanner = option.AsString();
            }
            else if (option.Is("ReceivedFileDescription") && option.IsValueRequest())
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                return (connection == null) ? "" : connection.IsDeliveryMode().GetFileDescription();
            }
            else if (option.Is("ReceivedFileEncryptionAlg") && option.IsValueRequest())
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection == null)
                {
                    return "0";
                }
                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.IsDeliveryMode().GetCipherSelection(), 757, 760) as string;
            }
            else if (option.Is("SignNERPCreator"))
            {
                if (option.IsValueRequest())
                {
                    return this.GetSignNerpCreator() ? "True" : "False";
                }
                this.SetSignNerpCreator(option.AsBool());
            }
            else if (option.Is("FireEndResponseOnSend"))
            {
                if (option.IsValueRequest())
                {
                    return this.state.Matched ? "True" : "False";
                }
                this.state.Matched = option.AsBool();
            }
            else if (option.Is("DisconnectAfterEndSession"))
            {
                if (option.IsValueRequest())
                {
                    return base.AllowReconnect ? "True" : "False";
                }
                base.AllowReconnect = option.AsBool();
            }
            else if (option.Is("ExchangeBufferSize"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.HasPendingWrite().GetDataBufferSize(), 382, 371) as string;
                    }
                    connection.HasPendingWrite().SetDataBufferSize(option.AsInt());
                }
            }
            else if (option.Is("CreditCount"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.GetCreditCount(), 13, 0) as string;
                    }
                    connection.SetCreditCount(option.AsInt());
                }
            }
            else if (option.Is("ConnectionType"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.HasPendingWrite().GetCapabilityCode(), 849, 860) as string;
                    }
                    connection.HasPendingWrite().SetCapabilityCode(option.AsInt());
                }
            }
            else if (option.Is("ReceivedConnectionType"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.ListenLoop().GetCapabilityCode(), 159, 146) as string;
                    }
                    connection.ListenLoop().SetCapabilityCode(option.AsInt());
                }
            }
            else if (option.Is("FileDescription"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return connection.GetFileDescription();
                    }
                    connection.SetFileDescription(option.AsString());
                }
            }
            else if (option.Is("ServerSFIDCode"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return connection.GetSenderName();
                    }
                    connection.SetSenderName(option.AsString());
                }
            }
            else if (option.Is("ServerSSIDCode"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return connection.GetRecipientCode();
                    }
                    connection.SetRecipientCode(option.AsString());
                }
            }
            else if (option.Is("ServerPassword"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return connection.GetRecipientName();
                    }
                    connection.SetRecipientName(option.AsString());
                }
            }
            else if (option.Is("SendingFileDateTime"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        // The connection's GetConfigValue serves both cases: a bare name reads the
                        // value, and a "SendingFileDateTime=value" string sets it.
                        return connection.GetConfigValue("SendingFileDateTime");
                    }
                    connection.GetConfigValue(PathAndCryptoSupport.Concat2<string, string>("SendingFileDateTime=", option.AsString(), 515, 548));
                }
            }
            else if (option.Is("ReceivedFileDateTime") && option.IsValueRequest())
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    return connection.GetConfigValue("ReceivedFileDateTime");
                }
            }
            else if (option.Is("CheckCertTrusted") && !option.IsValueRequest())
            {
                try
                {
                    this.SendMessage(new CertificateRecord(8, option.AsString(), "", "*"));
                }
                catch (Exception ex)
                {
                    return ConnectionException.GetExceptionText(ex) as string;
                }
                return "";
            }
            else if (option.Is("CDAfterSendEndResponse"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.IsSignedReceipt(), 252, 241) as string;
                    }
                    connection.SetSignedReceipt(option.AsBool());
                }
            }
            else if (option.Is("ChangeDirection") && option.IsValueRequest())
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    connection.SendEndOfFileAck();
                }
            }
            else if (option.Is("AllowRetry"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.IsEncrypted3(), 625, 636) as string;
                    }
                    connection.SetEncrypted(option.AsBool());
                }
            }
            else if (option.Is("Retry"))
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                if (connection != null)
                {
                    if (option.IsValueRequest())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", connection.IsCompressed3(), 753, 764) as string;
                    }
                    connection.SetCompressed(option.AsBool());
                }
            }
            else if (option.Is("ExchangeCertStoreType"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.exchangeCertStoreType, 917, 920) as string;
                }
                this.exchangeCertStoreType = option.AsInt();
            }
            else if (option.Is("ExchangeCertSubject"))
            {
                if (option.IsValueRequest())
                {
                    return this.LocalAddress;
                }
                this.LocalAddress = option.AsString();
            }
            else if (option.Is("ReceivedFileNameFormat"))
            {
                if (option.IsValueRequest())
                {
                    return this.receivedFileNameFormat;
                }
                this.receivedFileNameFormat = option.AsString();
            }
            else if (option.Is("ReceivedFileName") && option.IsValueRequest())
            {
                connection = (OftpClientSession)this.GetConnection(option.AsText());
                return (connection == null) ? "" : connection.GetRecipientCertName();
            }
            else if (option.Is("SendCDAfterEFPA"))
            {
                if (option.IsValueRequest())
                {
                    // Concatenating a bool gives its ToString form, "True" or "False", matching
                    // the other boolean options.
                    return "" + this.IsPaused;
                }
                this.IsPaused = option.AsBool();
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            return "";
        }

        /// <summary>
        /// Each new connection gets a snapshot of the current server values. Later changes to Text,
        /// HostName or OldText do not reach it, while temp path and secure flag are pushed again by
        /// UpdateTempPaths and SetSignNerpCreator.
        /// </summary>
        protected internal override ProxyClient CreateConnection(Socket socket, string connectionId)
        {
            OftpClientSession connection = new OftpClientSession(this, socket, ((SessionBase)this).syncObject, connectionId);
            connection.SetSenderName(this.state.Text);
            connection.SetRecipientCode(base.HostName);
            connection.SetRecipientName(this.state.OldText);
            connection.SetTempPath(base.UserName);
            connection.SetSecureFlag(this.IsTrusted);
            return connection;
        }

        /// <summary>
        /// Sets every connection's temp path to UserName while holding syncObject, so the
        /// connection dictionary is not changed by other code that takes the same lock. The lock is
        /// released in finally even if the loop fails.
        /// </summary>
        private void UpdateTempPaths()
        {
            object syncRoot;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot = ((SessionBase)this).syncObject, 'ʌ', 677);
            try
            {
                IEnumerator keys = NetworkHelper.GetDictionaryKeysEnumerator((IDictionary)base.GetAttachments()) as IEnumerator;
                try
                {
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;
                        // Each value is fetched again by key from GetAttachments rather than
                        // enumerated directly.
                        OftpClientSession connection = (OftpClientSession)NetworkHelper.GetDictionaryValue((IDictionary)base.GetAttachments(), key);
                        connection.SetTempPath(base.UserName);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(syncRoot, 'Ƿ', 496);
            }
        }

        /// <summary>
        /// Like every Notify method below, this forwards its arguments to Authenticator cast to
        /// CertificateStoreClient. When no Authenticator was set in the constructor, the event is
        /// dropped.
        /// </summary>
        public void NotifyReceiveStart(string connectionId, string fileName, string fileDate, int code, int[] codes, bool[] flags, int[] values, string[] texts)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyKeyCreated(connectionId, fileName, fileDate, code, codes, flags, values, texts);
            }
        }

        /// <summary>
        /// Forwards send-start details to NotifyKeyImported, unchanged.
        /// </summary>
        public void NotifySendStart(string connectionId, string fileName, string fileDate, string destination, string originator, bool[] flags, string[] texts, bool[] options, int[] values, string[] results)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyKeyImported(connectionId, fileName, fileDate, destination, originator, flags, texts, options, values, results);
            }
        }

        /// <summary>
        /// Forwards pending flags to NotifyFlagsChanged.
        /// </summary>
        protected internal override void NotifyPending(string connectionId, int code, bool[] flags)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyFlagsChanged(connectionId, code, flags);
            }
        }

        /// <summary>
        /// Forwards the close code and description to NotifyEntryUpdated.
        /// </summary>
        protected internal override void NotifyClosed(string connectionId, int code, string description)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyEntryUpdated(connectionId, code, description);
            }
        }

        /// <summary>
        /// Forwards the disconnect code and description to NotifyLabelChanged.
        /// </summary>
        protected internal override void NotifyDisconnecting(string connectionId, int code, string description)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyLabelChanged(connectionId, code, description);
            }
        }

        /// <summary>
        /// Forwards the log level and message to NotifyEntryRemoved.
        /// </summary>
        protected internal override void NotifyLog(string connectionId, int level, string message)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyEntryRemoved(connectionId, level, message);
            }
        }

        /// <summary>
        /// Forwards received-file details, including size and local file, to NotifyRecordCopied.
        /// </summary>
        public void NotifyFileReceived(string connectionId, int direction, string fileName, string fileDate, string destination, string originator, long size, string localFile, bool[] flags)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyRecordCopied(connectionId, direction, fileName, fileDate, destination, originator, size, localFile, flags);
            }
        }

        /// <summary>
        /// Forwards the raw bytes and their length to NotifyBlobStored without copying.
        /// </summary>
        public void NotifyBinaryChunk(string connectionId, int direction, byte[] data, int length, string description)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyBlobStored(connectionId, direction, data, length, description);
            }
        }

        /// <summary>
        /// Forwards a message with no connection id to NotifyEntryPurged.
        /// </summary>
        public override void NotifyMessage(string message)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyEntryPurged(message);
            }
        }

        /// <summary>
        /// Forwards the file list and four values to NotifyTagsAssigned.
        /// </summary>
        public void NotifyFileList(string connectionId, int code, string[] files, string value1, string value2, string value3, string value4)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyTagsAssigned(connectionId, code, files, value1, value2, value3, value4);
            }
        }

        /// <summary>
        /// Forwards a data block and its position to NotifyRecordArchived.
        /// </summary>
        public void NotifyDataBlock(string connectionId, int direction, string fileName, string fileDate, string destination, string originator, long position, byte[] data)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyRecordArchived(connectionId, direction, fileName, fileDate, destination, originator, position, data);
            }
        }

        /// <summary>
        /// Forwards the value and code to NotifyKeyRenamed.
        /// </summary>
        public void NotifyUpdate(string connectionId, string value, int code)
        {
            if (base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyKeyRenamed(connectionId, value, code);
            }
        }

        /// <summary>
        /// Unlike the other Notify methods, this one is also dropped when lastError is set, so no
        /// routing event is raised after an error has been recorded.
        /// </summary>
        public void NotifyRoutingInfo(string connectionId, string value1, string value2, string value3, string value4, string value5, string value6, int code, string value7, string[] values, string value8, int result)
        {
            if (((SessionBase)this).lastError == null && base.Authenticator != null)
            {
                ((CertificateStoreClient)base.Authenticator).NotifyRecordWritten(connectionId, value1, value2, value3, value4, value5, value6, code, value7, values, value8, result);
            }
        }
    }
}
