/*
 * Runs an OFTP listener and answers its per-session callbacks. InitializeVariables builds the
 * engine and a CertificateStoreClient once, with this instance as its sink, and adds the client to
 * the static serverList. ExecuteOperation then pushes settings, ports and certificates into it and
 * calls WriteStoreFlag(true). Each connection is keyed by its session string in the sessions
 * table, which holds a SessionState2 with its log, the file records it touched and the
 * ForwardTasks it queued. The callbacks check partners against the port store, create or find
 * OftpFile records in FileStore and queue tasks. OnMessage, which logs the disconnect, runs those
 * tasks in order, then settles the session log, deletes temp files, removes the session and
 * flushes FileStore.
 */
namespace MelmeTro.OftpportOps
{
    using System;
    using System.IO;

    using QuadeRix;

    public class StartServer : OftpOpBase, RSBOperation, IPublicSchemaSink
    {
    #region Static Variables

        /// <summary>
        /// Single-bit protection flags that can be combined with OR. GetCertificateUsage builds a
        /// mask from them and SaveReceivedCertificate decodes it; AllProtection is 1|2|4|8|16 = 31,
        /// the value that gets the "_All" suffix.
        /// </summary>
        public const int None = 0;
        public const int Authentication = 1;
        public const int Encryption = 2;
        public const int Signing = 4;
        public const int SignedReceipt = 8;
        public const int SslProtection = 16;
        public const int AllProtection = 31;

        public const int ProtocolAuthFlag = 1;
        public const int ProtocolEncryptFlag = 2;
        public const int ProtocolSignFlag = 3;
        public const int ProtocolSignedReceiptFlag = 4;
        public const int CertTypeAuthentication = 10;
        /// <summary>
        /// ConfigureRecipientCertificate maps CertTypeSecondary (11) to the port's SSL certificate
        /// path. It also keeps type 11 out of the fallback to the encryption certificate.
        /// </summary>
        public const int CertTypeSecondary = 11;

        public const int ExchangeCertType = 2;
        public const int SignCertType = 3;
        public const int ReceiptCertType = 3;
        public const int SslCertType = 4;
        public const int CertTypeRollover = 10;

        /// <summary>
        /// Sent back by OnRecordUpdate as the error code when FileStore already holds an in-flight
        /// transfer with the same originator, destination, virtual name and date.
        /// </summary>
        public const int ErrorFileInUse = 13;

        public const int PendingLimit = 682;
        public const int PendingLimitMax = 683;

        /// <summary>
        /// Static, so it is shared by every StartServer instance in the process;
        /// InitializeVariables adds each newly created oftpServer to it.
        /// </summary>
        public static UntypedList serverList;
        /// <summary>
        /// DeleteTempFiles appends each suffix to every file-record key and deletes the result. For
        /// a key "in/a.edi" that is "in/a.edi.verified", "in/a.edi.decompressed",
        /// "in/a.edi.decrypted" and "in/a.edi.tmp".
        /// </summary>
        public static string[] TempFileSuffixes;
        /// <summary>
        /// Static, so appends to the server log are serialized across all instances and sessions,
        /// not just within one server.
        /// </summary>
        private static object serverLogLock;

        #endregion

        /// <summary>
        /// Stays null until InitializeVariables runs. IsServerListening treats null as not
        /// listening, so the first start always builds a new client.
        /// </summary>
        public CertificateStoreClient oftpServer = null;
        /// <summary>
        /// Maps a session string to its SessionState2. Entries are made by EnsureSession and
        /// removed at the end of OnMessage.
        /// </summary>
        public ObjectTable sessions = null;

        /// <summary>
        /// Shared by every callback through GetContext, which locks on this object while it resets
        /// the engine and takes a context.
        /// </summary>
        public RSBEngine engine = null;

        /// <summary>
        /// Operation name that FireCertificateExchange calls or enqueues. It is read from the
        /// "exchangecertfeed" input during initialization.
        /// </summary>
        private string exchangeCertFeed = null;
        /// <summary>
        /// Filled from GetBuildInfo at initialization and written as the first session line in
        /// OnWarning.
        /// </summary>
        private string licenseInfo = "";

        /// <summary>
        /// When true, ExecuteOperation listens on the auto-reply port and never takes the SSL
        /// branch.
        /// </summary>
        public bool isAutoReply = false;

        /// <summary>
        /// An empty value turns WriteServerLog off. It is only set after every earlier
        /// configuration step succeeds, so a configuration failure leaves server logging off.
        /// </summary>
        private string serverLogFolder = "";

        /// <summary>
        /// Builds the shared list, suffix table and lock once, before any instance is used.
        /// </summary>
        static StartServer() {
            serverList = new UntypedList();
            TempFileSuffixes = new string[] { ".verified", ".decompressed", ".decrypted", ".tmp" };
            serverLogLock = new object();
        }

        public StartServer() {
            // PartnerName appears in the "[name_hash][session]" prefix of every file and server
            // log line.
            PartnerName = "startOftpServer";
            AuxName = "StartOftpServer";
        }

        public StartServer(bool isAutoReply)
            : this() {
            this.isAutoReply = isAutoReply;
        }

        public string Info() {
            return "<rsb:info desc='Starts listening for incoming OFTP requests.'>" + OftpConstants.OftpNamespaceXml + "</rsb:info>";
        }

        /// <summary>
        /// Runs GetLicenseInfo with empty buffers on the same context first, then passes the
        /// context to the inherited Run.
        /// </summary>
        public void Exec(RSBContext context) {
            PortOps.GetLicenseInfo.RunWithEmptyBuffers(context);
            Run(context);
        }

        /// <summary>
        /// Does nothing while a server is already listening, so a repeated start keeps the existing
        /// engine, client and session table instead of replacing them.
        /// </summary>
        protected internal override void InitializeVariables(RSBContext context) {
            if (!IsServerListening()) {
                RSBLanguageService language = (RSBLanguageService)context.GetService("language.service");
                RSBItem about = language.GetItem("_about") as RSBItem;

                // The engine is rooted at the "approot" and "appbin" attributes of the language
                // service's "_about" item. GetContext later resets and reuses it for every
                // callback.
                this.engine = new RSBEngine(about.GetAttr("approot"), about.GetAttr("appbin"));

                // The logger-ready flag is cleared before the base initialization runs.
                IsLoggerReady = false;

                this.licenseInfo = GetBuildInfo();

                base.InitializeVariables(context);

                this.exchangeCertFeed = context.GetInput("exchangecertfeed");

                // The client gets this instance as its IPublicSchemaSink, and the On* methods
                // below are those sink members. The session table is created fresh alongside it.
                oftpServer = new CertificateStoreClient((IPublicSchemaSink)this);
                sessions = new ObjectTable();

                serverList.Add(oftpServer);
            }
        }

        /// <summary>
        /// Skipped when already listening. Errors while configuring are reported through Fail with
        /// 2, and errors from the final start call with 6, so the two failures can be told apart.
        /// </summary>
        protected internal override void ExecuteOperation() {
            if (!IsServerListening()) {
                try {
                    // Trusted-certificate data is only passed in, and the store entries listed,
                    // when the settings turn trusted certificates on.
                    if (ClientSettings.UseTrustedCertificates()) {
                        oftpServer.ResolveStoreName("TrustedCertsData=" + ClientSettings.TrustedCertificatesData());
                        oftpServer.ListStoreEntries();
                    }

                    oftpServer.ResolveStoreName("SignNERPCreator=" + ClientSettings.SignNerpCreator());
                    oftpServer.ResolveStoreName("VirtualFileDateFormat=" + OftpConstants.ReceivedDateFormat);

                    // Fixed behaviour values, passed as "name=value" strings in the same form as
                    // the configurable ones around them.
                    oftpServer.ResolveStoreName("DisconnectAfterEndSession=false");
                    oftpServer.ResolveStoreName("FireEndResponseOnSend=true");
                    oftpServer.ResolveStoreName("GuiAvailable=false");
                    oftpServer.ResolveStoreName("SimplifyTransferEvent=true");

                    oftpServer.ResolveStoreName("DeleteOnError=" + ClientSettings.DeleteOnError());
                    oftpServer.ResolveStoreName("AllowWeakDHKeys=" + ClientSettings.AllowWeakDHKeys());

                    // SSL
                    if (!FileUtils.IsNullOrEmpty(ClientSettings.SslCipherSuites())) {
                        oftpServer.ResolveStoreName("SSLEnabledCipherSuites=" + ClientSettings.SslCipherSuites());
                    }

                    if (!FileUtils.IsNullOrEmpty(ClientSettings.SslProtocols())) {
                        // The comma list is matched case-insensitively, and each known name ORs in
                        // its own two-bit mask; unknown names add nothing. For "TLSv1.1, TLSv1.2"
                        // the value becomes 768 | 3072 = 3840.
                        string[] protocols = FileUtils.SplitByString(ClientSettings.SslProtocols(), true, ",");
                        int enabledProtocols = 0;

                        for (int i = 0; i < protocols.Length; i++) {
                            if (string.Equals(protocols[i].ToLower(), "sslv2")) {
                                enabledProtocols |= 12;
                            } else if (string.Equals(protocols[i].ToLower(), "sslv3")) {
                                enabledProtocols |= 48;
                            } else if (string.Equals(protocols[i].ToLower(), "tlsv1.0")) {
                                enabledProtocols |= 192;
                            } else if (string.Equals(protocols[i].ToLower(), "tlsv1.1")) {
                                enabledProtocols |= 768;
                            } else if (string.Equals(protocols[i].ToLower(), "tlsv1.2")) {
                                enabledProtocols |= 3072;
                            }

                            // Sent after each list entry, so the last call carries the OR of every
                            // recognised entry.
                            oftpServer.ResolveStoreName("SSLEnabledProtocols=" + enabledProtocols);
                        }
                    }

                    // Port, host, description and SSID are written before the auto-reply check,
                    // because that check overwrites the port value written here.
                    oftpServer.WriteStoreLength(ClientSettings.LocalPort());
                    oftpServer.WriteStoreTag(ClientSettings.LocalHost());
                    oftpServer.WriteStoreDescription(ClientSettings.LocalHost());
                    oftpServer.WriteStoreTitle(ClientSettings.GetSsid());

                    if (isAutoReply) {
                        oftpServer.WriteStoreLength(ClientSettings.AutoReplyPort());
                    }

                    // By De Morgan, this branch runs only when the server is not in auto-reply
                    // mode, SSL is on, and at least one of the SSL certificate or the private
                    // certificate is set. Every other case turns the store flag off.
                    if (!(isAutoReply || !ClientSettings.GetUseSsl() || FileUtils.IsNullOrEmpty(ClientSettings.SslCertificate()) && FileUtils.IsNullOrEmpty(ClientSettings.PrivateCertificate()))) {
                        if (HasFullLicense) {
                            throw new RSBException("StartServer", "You are using SSL, which is not available in the free version.");
                        }
                        oftpServer.SetStoreFlag(true);

                        // A dedicated SSL certificate takes precedence; otherwise the private
                        // certificate is used for SSL as well.
                        if (!FileUtils.IsNullOrEmpty(ClientSettings.SslCertificate())) {
                            oftpServer.AddStoreFields(CertificateHelper.GetCertificateType(ClientSettings.SslCertificate()), ClientSettings.SslCertificate(), ClientSettings.SslCertificatePassword(), ClientSettings.SslCertificateSubject());
                        } else {
                            oftpServer.AddStoreFields(CertificateHelper.GetCertificateType(ClientSettings.PrivateCertificate()), ClientSettings.PrivateCertificate(), ClientSettings.PrivateCertificatePassword(), ClientSettings.PrivateCertificateSubject());
                        }
                    } else {
                        oftpServer.SetStoreFlag(false);
                    }

                    // The private certificate is sent without a CertificateType value. Each later
                    // certificate first sends its own CertificateType (1, 3, 4 or 10) and then its
                    // fields.
                    if (!FileUtils.IsNullOrEmpty(ClientSettings.PrivateCertificate())) {
                        oftpServer.SendFields(CertificateHelper.GetCertificateType(ClientSettings.PrivateCertificate()), ClientSettings.PrivateCertificate(), ClientSettings.PrivateCertificatePassword(), ClientSettings.PrivateCertificateSubject());
                    }

                    if (!FileUtils.IsNullOrEmpty(ClientSettings.SigningCertificate())) {
                        oftpServer.ResolveStoreName("CertificateType=1");
                        oftpServer.SendFields(CertificateHelper.GetCertificateType(ClientSettings.SigningCertificate()), ClientSettings.SigningCertificate(), ClientSettings.SigningCertificatePassword(), ClientSettings.SigningCertificateSubject());
                    }

                    if (!FileUtils.IsNullOrEmpty(ClientSettings.RolloverCertificate())) {
                        oftpServer.ResolveStoreName("CertificateType=3");
                        oftpServer.SendFields(CertificateHelper.GetCertificateType(ClientSettings.RolloverCertificate()), ClientSettings.RolloverCertificate(), ClientSettings.RolloverCertificatePassword(), ClientSettings.RolloverCertificateSubject());
                    }

                    if (!FileUtils.IsNullOrEmpty(ClientSettings.ReceiptCertificate())) {
                        oftpServer.ResolveStoreName("CertificateType=4");
                        oftpServer.SendFields(CertificateHelper.GetCertificateType(ClientSettings.ReceiptCertificate()), ClientSettings.ReceiptCertificate(), ClientSettings.ReceiptCertificatePassword(), ClientSettings.ReceiptCertificateSubject());
                    }

                    if (!FileUtils.IsNullOrEmpty(ClientSettings.AsymmetricCertificate())) {
                        oftpServer.ResolveStoreName("CertificateType=10");
                        oftpServer.SendFields(CertificateHelper.GetCertificateType(ClientSettings.AsymmetricCertificate()), ClientSettings.AsymmetricCertificate(), ClientSettings.AsymmetricCertificatePassword(), ClientSettings.AsymmetricCertificateSubject());
                    }

                    // With no configured format, received files are named from the virtual file
                    // name and date, such as "%VirtualFileName%.%VirtualFileDate%".
                    if (FileUtils.IsNullOrEmpty(ClientSettings.ReceivedFileNameFormat())) {
                        oftpServer.ResolveStoreName("ReceivedFileNameFormat=%VirtualFileName%.%VirtualFileDate%");
                    } else {
                        oftpServer.ResolveStoreName("ReceivedFileNameFormat=" + ClientSettings.ReceivedFileNameFormat());
                    }

                    this.serverLogFolder = ClientSettings.ServerLogFolder();
                } catch (Exception ex) {
                    Fail(2, FileUtils.ExceptionMessage(ex));
                }

                try {
                    oftpServer.WriteStoreFlag(true);
                } catch (Exception ex) {
                    Fail(6, FileUtils.ExceptionMessage(ex));
                }
            }
        }

        /// <summary>
        /// The reset and GetContext pair runs under a lock on the shared engine, so two callbacks
        /// cannot interleave a reset with another's context fetch. The returned context is then
        /// used outside the lock.
        /// </summary>
        protected internal override RSBContext GetContext() {
            RSBContext context;
            lock (engine) {
                this.engine.Reset();
                context = this.engine.GetContext() as RSBContext;
            }
            return context;
        }

        /// <summary>
        /// Like Call2 and CallWithCallback below, this takes a freshly reset context from
        /// GetContext on every call.
        /// </summary>
        protected internal override RSBItem CreateItem2() {
            return GetContext().CreateItem() as RSBItem;
        }

        protected internal override void Call2(string operation, RSBItem item) {
            GetContext().Call(operation, item);
        }

        protected internal override void CallWithCallback(string operation, RSBItem item, RSBCallback callback) {
            GetContext().Call(operation, item, callback);
        }

        /// <summary>
        /// A code equal to the session's server SSID code (read back by passing only the key to
        /// ResolveStoreName) counts as known. Any other code is known only when a port with that id
        /// exists in the data directory.
        /// </summary>
        private bool IsUnknownPartner(string session, string ssidCode) {
            bool unknown;
            if (string.Equals(ssidCode, oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]"))) {
                unknown = false;
            } else {
                unknown = (OftpPort)OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), ssidCode) == null;
            }
            return unknown;
        }

        private bool IsServerListening() {
            return this.oftpServer != null && this.oftpServer.ReadStoreFlag();
        }

        /// <summary>
        /// Builds a DELIVER item carrying the organisation name and certificate. It is queued on
        /// AsyncWorker when async sending is on, otherwise the operation is called at once.
        /// </summary>
        private void FireCertificateExchange(string operation, string orgName, string certificate) {
            RSBItem item = CreateItem2();
            item.SetAttr("orgname", orgName);
            item.SetAttr("certificate", certificate);
            item.SetAttr("exchangetype", "DELIVER");

            if (AsyncSendEnabled) {
                AsyncWorker.Enqueue(operation, item);
            } else {
                Call2(operation, item);
            }
        }

        /// <summary>
        /// Collects up to five public certificates, skipping empty ones and exact duplicates. If
        /// the public and signing certificates name the same file, only one exchange is fired. Each
        /// certificate is sent on its own, and a failure is logged before the loop moves on to the
        /// next one.
        /// </summary>
        private void SendBackCertificates(string session, string portId) {
            OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), portId) as OftpPort;
            UntypedList certificates = new UntypedList();

            string certificate = ClientSettings.PublicCertificate();
            if (!(FileUtils.IsNullOrEmpty(certificate) || certificates.Contains(certificate))) {
                certificates.Add(certificate);
            }

            certificate = ClientSettings.PublicSigningCertificate();
            if (!(FileUtils.IsNullOrEmpty(certificate) || certificates.Contains(certificate))) {
                certificates.Add(certificate);
            }

            certificate = ClientSettings.PublicRolloverCertificate();
            if (!(FileUtils.IsNullOrEmpty(certificate) || certificates.Contains(certificate))) {
                certificates.Add(certificate);
            }

            certificate = ClientSettings.PublicReceiptCertificate();
            if (!(FileUtils.IsNullOrEmpty(certificate) || certificates.Contains(certificate))) {
                certificates.Add(certificate);
            }

            certificate = ClientSettings.PublicAsymmetricCertificate();
            if (!(FileUtils.IsNullOrEmpty(certificate) || certificates.Contains(certificate))) {
                certificates.Add(certificate);
            }

            for (int i = 0; i < certificates.CountItems(); i++) {
                LogSessionInfo(session, " Start to send back certificates:\r\n        PortId     : " + port.GetPortId()
                                        + "\r\n        Certificate : " + certificates.PeekAt(i));
                try {
                    FireCertificateExchange(exchangeCertFeed, port.GetPortId(), (string)certificates.PeekAt(i));
                } catch (Exception ex) {
                    LogSessionError(session, "Error on sendCert : " + FileUtils.ExceptionMessage(ex));
                }
            }
        }

        /// <summary>
        /// Loads the certificate file and reads its issuer, subject, key usage and extended usage.
        /// It then ORs in a protection bit for each port filter that matches; if the SSL and
        /// signing filters match, the result is 16 | 4 = 20. Any load failure returns whatever bits
        /// were set, which is 0 if nothing was read.
        /// </summary>
        private int GetCertificateUsage(string session, string portId, string certificateFile) {
            int usage = 0;

            try {
                KeyStoreClient certificate = new KeyStoreClient();
                certificate.WriteRecord(CertificateHelper.GetCertificateType(certificateFile), certificateFile, "", "*");

                string issuer = certificate.ReadKeyCharSequence() as string;
                string subject = certificate.ReadKeyComparableAlt() as string;
                string keyUsage = certificate.ReadKeyConvertibleTwo() as string;
                string extendedUsage = certificate.ReadKeyChars() as string;

                OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), portId) as OftpPort;

                // Each filter test has its own try, so a failing filter drops only its own bit and
                // keeps the bits already set.
                try {
                    if (MatchesCertificateFilter(port.GetSentSubfolder(), issuer, subject, keyUsage, extendedUsage)) {
                        usage |= 2;
                    }
                } catch (Exception) {
                }

                try {
                    if (MatchesCertificateFilter(port.SslCertificateFilter(), issuer, subject, keyUsage, extendedUsage)) {
                        usage |= 16;
                    }
                } catch (Exception) {
                }

                try {
                    if (MatchesCertificateFilter(port.SignCertificateFilter(), issuer, subject, keyUsage, extendedUsage)) {
                        usage |= 4;
                    }
                } catch (Exception) {
                }

                try {
                    if (MatchesCertificateFilter(port.ReceiptCertificateFilter(), issuer, subject, keyUsage, extendedUsage)) {
                        usage |= 8;
                    }
                } catch (Exception) {
                }

                try {
                    if (MatchesCertificateFilter(port.AuthCertificateFilter(), issuer, subject, keyUsage, extendedUsage)) {
                        usage |= 1;
                    }
                } catch (Exception) {
                }
            } catch (Exception) {
            }

            return usage;
        }

        /// <summary>
        /// A null, blank or "*" filter decides the result at once: the first two give false and "*"
        /// gives true. Otherwise the lowercased filter may hold issuer=, subject=, usage= and
        /// extusage= entries separated by ';'. Each entry with a value must be "*" or a substring
        /// of the lowercased certificate field, and one mismatch returns false.
        /// </summary>
        private bool MatchesCertificateFilter(string filter, string issuer, string subject, string keyUsage, string extendedUsage) {
            bool matched;
            int index, start, end;
            string part;

            if (filter == null) {
                return false;
            }

            filter = filter.Trim().ToLower();
            if (filter.Length == 0) {
                return false;
            }

            if (string.Equals(filter, "*")) {
                return true;
            }

            // Stays false unless at least one entry has a non-empty value. A filter like "issuer="
            // with nothing after it therefore matches nothing.
            matched = false;

            index = filter.IndexOf("issuer=");
            if (index >= 0) {
                start = index + "issuer=".Length;
                end = filter.IndexOf(";", start);
                if (end < 0) {
                    end = filter.Length;
                }
                // The value runs from just after the key to the next ';' or to the end. For
                // "subject=partner; usage=digital" the subject value is "partner", which matches a
                // subject of "CN=Partner Ltd" once that is lowercased.
                part = TextCodec.Substring(filter, start, end).Trim();
                if (part.Length > 0) {
                    if (!string.Equals(part, "*") && !issuer.ToLower().Contains(part)) {
                        return false;
                    }
                    matched = true;
                }
            }

            index = filter.IndexOf("subject=");
            if (index >= 0) {
                start = index + "subject=".Length;
                end = filter.IndexOf(";", start);
                if (end < 0) {
                    end = filter.Length;
                }
                part = TextCodec.Substring(filter, start, end).Trim();
                if (part.Length > 0) {
                    if (!string.Equals(part, "*") && !subject.ToLower().Contains(part)) {
                        return false;
                    }
                    matched = true;
                }
            }

            index = filter.IndexOf("usage=");
            if (index >= 0) {
                start = index + "usage=".Length;
                end = filter.IndexOf(";", start);
                if (end < 0) {
                    end = filter.Length;
                }
                part = TextCodec.Substring(filter, start, end).Trim();
                if (part.Length > 0) {
                    if (!string.Equals(part, "*") && !keyUsage.ToLower().Contains(part)) {
                        return false;
                    }
                    matched = true;
                }
            }

            index = filter.IndexOf("extusage=");
            if (index >= 0) {
                start = index + "extusage=".Length;
                end = filter.IndexOf(";", start);
                if (end < 0) {
                    end = filter.Length;
                }
                part = TextCodec.Substring(filter, start, end).Trim();
                if (part.Length > 0) {
                    if (!part.Equals("*") && !extendedUsage.ToLower().Contains(part)) {
                        return false;
                    }
                    matched = true;
                }
            }

            return matched;
        }

        /// <summary>
        /// Copies a received certificate into the data directory under a name tagged with its
        /// usage. When the usage is non-zero, the port's certificate settings are pointed at the
        /// copy.
        /// </summary>
        private void SaveReceivedCertificate(string session, string portId, string certificateFile, int requestType) {
            OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), portId) as OftpPort;
            int usage = GetCertificateUsage(session, portId, certificateFile);
            string suffix = "";

            // Full usage (31) becomes "_All"; any other mask lists its parts in a fixed order.
            // Usage 5 gives "_Auth_Sign", and usage 0 gives an empty suffix.
            if (usage == AllProtection) {
                suffix = "_All";
            } else {
                if ((usage & 1) > 0) {
                    suffix = suffix + "_Auth";
                }
                if ((usage & 2) > 0) {
                    suffix = suffix + "_Encrypt";
                }
                if ((usage & 4) > 0) {
                    suffix = suffix + "_Sign";
                }
                if ((usage & 8) > 0) {
                    suffix = suffix + "_SignReceipt";
                }
                if ((usage & 16) > 0) {
                    suffix = suffix + "_SSL";
                }
            }

            // The name is the port id, the suffix, "_" and the name from GetFileName3 with
            // "ODETTE_CERTIFICATE_" removed. For port "P1", usage 5 and "ODETTE_CERTIFICATE_x.cer"
            // that gives "P1_Auth_Sign_x.cer".
            string fileName = port.GetPortId() + suffix + "_" + FileUtils.GetFileName3(GetContext(), certificateFile).Replace("ODETTE_CERTIFICATE_", "");
            CopyFile(certificateFile, FileUtils.CombineRelativePath(((PortBase2)ClientSettings).DataDirectory(), fileName));

            // With usage 0 the copy is still made, but the port is neither changed nor saved.
            if (usage != 0) {
                // Request type 1 replaces the active certificates and clears the matching rollover
                // entries.
                if (requestType == 1) {
                    if ((usage & 1) > 0) {
                        port.SetValue("authchallengecert", fileName);
                    }
                    if ((usage & 2) > 0) {
                        port.SetValue("certificate", fileName);
                        port.SetValue("rollovercert", "");
                    }
                    if ((usage & 4) > 0) {
                        port.SetValue("signcert", fileName);
                        port.SetValue("rolloversigncert", "");
                    }
                    if ((usage & 8) > 0) {
                        port.SetValue("receiptsigncert", fileName);
                    }
                    if ((usage & 16) > 0) {
                        port.SetValue("sslcertificate", fileName);
                    }
                } else {
                    // Any other request type fills an empty encryption or signing slot first. If
                    // that slot is already set, the certificate goes into the rollover slot
                    // instead.
                    if ((usage & 1) > 0) {
                        port.SetValue("authchallengecert", fileName);
                    }
                    if ((usage & 2) > 0) {
                        if (FileUtils.IsNullOrEmpty(port.CertificatePath())) {
                            port.SetValue("certificate", fileName);
                        } else {
                            port.SetValue("rollovercert", fileName);
                        }
                    }
                    if ((usage & 4) > 0) {
                        if (FileUtils.IsNullOrEmpty(port.SignCertificatePath())) {
                            port.SetValue("signcert", fileName);
                        } else {
                            port.SetValue("rolloversigncert", fileName);
                        }
                    }
                    if ((usage & 8) > 0) {
                        port.SetValue("receiptsigncert", fileName);
                    }
                    if ((usage & 16) > 0) {
                        port.SetValue("sslcertificate", fileName);
                    }
                }
                port.Save();
            }
        }

        private SessionState2 GetSession(string session) {
            return (SessionState2)sessions.Get(session);
        }

        private void LogServiceError(string message) {
            LogToService("error", message);
        }

        /// <summary>
        /// Writes only when the session's isReady flag is set. That flag starts from LogDebug and
        /// is replaced by the port's debug setting once a client is accepted.
        /// </summary>
        private void LogSessionDebug(string session, string message) {
            if (GetSession(session).isReady) {
                AppendSessionLog(session, message);
                WriteToLogFile("[Debug]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
                WriteServerLog("[Debug]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
            }
        }

        /// <summary>
        /// Writes the same line to the session log, the instance log file and the shared server
        /// log.
        /// </summary>
        private void LogSessionInfo(string session, string message) {
            AppendSessionLog(session, message);
            WriteToLogFile("[Info ]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
            WriteServerLog("[Info ]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
        }

        /// <summary>
        /// Besides logging, this marks the session as failed and keeps only the latest message.
        /// OnMessage reads both to decide whether to keep the log file and whether to email the
        /// administrator.
        /// </summary>
        private void LogSessionError(string session, string message) {
            AppendSessionLog(session, message);
            LogServiceError("[" + session + "] " + message);
            GetSession(session).hasError = true;
            GetSession(session).errorMessage = message;
            WriteToLogFile("[Error]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
            WriteServerLog("[Error]", "[" + PartnerName + "_" + GetHashCode() + "][" + session + "] " + message);
        }

        /// <summary>
        /// Does nothing unless logging is enabled. Each line gets the session and a sortable
        /// timestamp. Lines are buffered in memory until OpenSession gives the session a log file,
        /// and a write failure reports to the service log and closes the session log.
        /// </summary>
        private void AppendSessionLog(string session, string message) {
            if (LoggingEnabled) {
                message = "[" + session + "] [" + FlexibleDateTime.Create().FormatWith("s") + "] " + message + FileUtils.ValueSeparator;
                try {
                    GetSession(session).WriteSessionLog(message);
                } catch (Exception ex) {
                    LogToService("error", "(OFTP) Unable to write log file (" + FileUtils.ExceptionMessage(ex) + ").");
                    GetSession(session).CloseLog();
                }
            }
        }

        /// <summary>
        /// Does nothing when no server log folder is configured. Every instance writes to the same
        /// "MelmeTro.OFTPServer.log" in that folder.
        /// </summary>
        private void WriteServerLog(string level, string message) {
            if (!FileUtils.IsNullOrEmpty(serverLogFolder)) {
                FlexibleDateTime now = FlexibleDateTime.Create();
                string logFile = FileUtils.CombineRelativePath(serverLogFolder, "MelmeTro.OFTPServer.log");

                try {
                    DateTime lastWrite = new FileInfo(logFile).LastWriteTime;
                    // The file's last-write time is converted so it can be compared with now by
                    // GetDay. When it is earlier, the live log is copied to a file named with
                    // today's yyyy-MM-dd date.
                    FlexibleDateTime modified = new FlexibleDateTime(lastWrite.ToFileTime(), true, true);
                    if (modified.GetDay() < now.GetDay()) {
                        FileUtils.CopyFileIfNewer(logFile, FileUtils.CombineRelativePath(serverLogFolder, "MelmeTro.OFTPServer-" + now.FormatWith("yyyy-MM-dd") + ".log"));
                    }
                } catch (Exception ex) {
                    LogToService("error", "Rotate Server Log Error: " + FileUtils.ExceptionMessage(ex));
                }

                // The rotation above runs outside the lock; only creating and appending to the
                // live file are serialized.
                try {
                    logFile = FileUtils.CombineRelativePath(serverLogFolder, "MelmeTro.OFTPServer.log");
                    lock (serverLogLock) {
                        if (!FileUtils.FileExists(logFile)) {
                            new FileInfoWrapper(logFile).Create();
                        }
                        FileUtils.AppendText("[" + now.FormatWith("yyyy-MM-dd HH:mm:ss.ffff") + "]" + level + "   " + message, logFile);
                    }
                } catch (Exception ex) {
                    LogToService("error", "Server Log Error: " + FileUtils.ExceptionMessage(ex));
                }
            }
        }

        /// <summary>
        /// Creates the state only once per session, so callbacks that may arrive in any order can
        /// all call it.
        /// </summary>
        private void EnsureSession(string session) {
            if (!sessions.ContainsKey(session)) {
                SessionState2 state = new SessionState2();
                state.isReady = LogDebug;
                sessions.Set(session, state);
            }
        }

        /// <summary>
        /// The file-record keys are the received file paths stored by OnListReceived; the side
        /// files built from them by adding each temp suffix are deleted.
        /// </summary>
        private void DeleteTempFiles(string session) {
            ListCursor files = GetSession(session).fileRecords.KeyList() as ListCursor;
            while (files.HasNext()) {
                string file = files.Next().ToString();
                for (int i = 0; i < TempFileSuffixes.Length; i++) {
                    FileUtils.DeleteDirectory(file + TempFileSuffixes[i]);
                }
            }
        }

        /// <summary>
        /// Picks the port certificate for the requested type: 1 authentication, 2 encryption, 3
        /// signing, 4 receipt, 10 asymmetric, 11 SSL. The chosen file is bound to this session as
        /// the recipient certificate.
        /// </summary>
        private void ConfigureRecipientCertificate(string session, string portId, int certificateType) {
            OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), portId) as OftpPort;
            string encryptionCertificate = port.CertificatePath();
            string certificate = "";

            switch (certificateType) {
            case 2:
                certificate = encryptionCertificate;
                break;
            case 1:
                certificate = port.AuthChallengeCertificatePath();
                break;
            case 3:
                certificate = port.SignCertificatePath();
                break;
            case 4:
                certificate = port.ReceiptCertificatePath();
                break;
            case 10:
                certificate = port.AsymmetricCertificatePath();
                break;
            case 11:
                certificate = port.SslCertificatePath();
                break;
            }

            // An empty choice falls back to the encryption certificate, except for types 10 and
            // 11. With no signing certificate, type 3 uses the encryption certificate, while type
            // 11 with no SSL certificate sets nothing.
            if (FileUtils.IsNullOrEmpty(certificate) && certificateType != 10 && certificateType != CertTypeSecondary) {
                certificate = encryptionCertificate;
            }

            if (!FileUtils.IsNullOrEmpty(certificate)) {
                oftpServer.ResolveStoreName("RecipientCertificateType=" + certificateType);
                oftpServer.SetItemCode(session, CertificateHelper.GetCertificateType(certificate));
                oftpServer.SetItemLiteral(session, certificate);
                oftpServer.SetItemLabel(session, "*");
            }
        }

        /// <summary>
        /// The lookup uses the file's destination port, and the log folder lies under that port's
        /// sent subfolder. The file is marked failed when an error message is present.
        /// </summary>
        private void ProcessResponseFile(string session, OftpFile file, string errorMessage) {
            OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), file.GetDestination()) as OftpPort;
            string logFolder = FileUtils.CombineRelativePath(port.GetSentSubfolder(), file.GetLogFolder());

            if (!FileUtils.IsNullOrEmpty(errorMessage)) {
                file.MarkFailed(logFolder, errorMessage);
            }

            string filePath = file.GetFilePath();
            int status = 0;

            // Status 2 needs reason code 0 and no error; anything else gives 3. The log text
            // describes the move ApplySendStatus performs for each status.
            if (file.GetReasonCode() == 0 && FileUtils.IsNullOrEmpty(errorMessage)) {
                status = 2;
                LogSessionInfo(session, "Received an EERP, moving the file from the Pending folder to the Sent folder (from '" + filePath
                                        + "' to '" + port.GetSentFolder() + "').");
            } else {
                status = 3;
                if (FileUtils.FileExists(file.GetFilePath())) {
                    LogSessionInfo(session, "Received a NERP, moving the file from the Pending folder to the Outgoing folder (from '" + filePath
                                            + "' to '" + port.GetSendFolder() + "').");
                } else {
                    LogSessionInfo(session, "Received a NERP, the file is exists in outgoing folder.");
                }
            }

            As2Connector.ApplySendStatus(port, file.GetMessageFile(), status, logFolder);
            WriteTransactionLog(1, port.GetPortId(), file, status, true);
        }

        /// <summary>
        /// The after-receive step's returned text goes into the session log; its exceptions are
        /// logged as session errors and are not rethrown.
        /// </summary>
        private void RunAfterReceive(string session, OftpFile file, OftpPort port, string errorMessage) {
            try {
                LogSessionInfo(session, As2Connector.RunAfterReceiveWithValues(BusContext, port, file.GetMessageFile().GetSourcePath(), file.GetFilePath(), file.GetLogFolder(), errorMessage, null));
            } catch (Exception ex) {
                LogSessionError(session, FileUtils.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Checks a connecting client. Results go back through the first element of the array
        /// parameters: the SSID must be known (else code 3), the password must match the port (else
        /// 4), and when the port enforces a version the client's must not be lower (else 10).
        /// </summary>
        public void OnDataBlock(string session, string ssidCode, string password, int version, int[] useVersion, bool[] accept, int[] errorCode, string[] errorText) {
            try {
                if (IsUnknownPartner(session, ssidCode)) {
                    errorCode[0] = 3;
                    accept[0] = false;
                    LogSessionError(session, "Client [" + ssidCode + "] supplied an invalid SSID code.");
                    return;
                }

                OftpPort port = (OftpPort)OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), ssidCode);
                if (!string.Equals(password, port.Password())) {
                    errorCode[0] = 4;
                    accept[0] = false;
                    LogSessionError(session, "Client [" + ssidCode + "] supplied wrong password.");
                    return;
                }

                LogSessionInfo(session, "Client [" + ssidCode + "] use OFTP version: " + GetVersionName(version) + ".");

                // With enforcement on, a client on version 4 against a configured 5 is refused. A
                // client on 5 against a configured 4 is accepted and told to use 4.
                if (port.EnforceVersion()) {
                    int configuredVersion = port.Version();
                    if (version < configuredVersion) {
                        errorCode[0] = 10;
                        accept[0] = false;
                        LogSessionError(session, "Client [" + ssidCode + "] used an incompatible version: " + GetVersionName(version)
                                                 + ", configured version: " + GetVersionName(configuredVersion) + ".");
                        return;
                    }
                    useVersion[0] = configuredVersion;
                    LogSessionInfo(session, "Server will work in configured version: " + GetVersionName(configuredVersion)
                                            + ", client version: " + GetVersionName(version) + ".");
                }

                LogSessionInfo(session, "Client [" + ssidCode + "] connected from " + oftpServer.GetItemValue(session));
                // Sets the authentication recipient certificate (type 1) for the session before
                // the per-session server SSID and password overrides.
                ConfigureRecipientCertificate(session, ssidCode, 1);

                // Per-session overrides are sent as "Key[session]=value"; IsUnknownPartner and the
                // other callbacks later read ServerSSIDCode[session] back.
                if (!FileUtils.IsNullOrEmpty(port.ServerSsidCode())) {
                    oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]=" + port.ServerSsidCode());
                    LogSessionInfo(session, "Using [" + port.ServerSsidCode() + "] as Server SSID code.");
                }

                if (!FileUtils.IsNullOrEmpty(port.ServerPassword())) {
                    oftpServer.ResolveStoreName("ServerPassword[" + session + "]=" + port.ServerPassword());
                    LogSessionInfo(session, "Using the configured Server Password.");
                }

                oftpServer.SetItemText(session, "./");
                // The session may not exist yet, so it is created before its debug flag is set
                // from the port.
                EnsureSession(session);
                GetSession(session).isReady = port.IsDebugEnabled();
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireAcceptConnection : " + FileUtils.ExceptionMessage(ex));
                accept[0] = false;
            }
        }

        /// <summary>
        /// Checks an incoming file offer and picks its local path. Both destination and originator
        /// must be known partners, and an identical in-flight transfer is refused with
        /// ErrorFileInUse so two sessions never write the same record.
        /// </summary>
        public void OnRecordUpdate(string session, string virtualFileName, string virtualFileDate, string destination, string originator, bool[] accept, string[] fileName, bool[] overwrite, int[] errorCode, string[] errorText) {
            try {
                if (IsUnknownPartner(session, destination)) {
                    errorCode[0] = 2;
                    accept[0] = false;
                    LogSessionError(session, "Destination [" + destination + "] is not identified by Server.");
                    return;
                }

                if (IsUnknownPartner(session, originator)) {
                    errorCode[0] = 3;
                    accept[0] = false;
                    LogSessionError(session, "Originator [" + originator + "] is not identified by Server.");
                    return;
                }

                if ((OftpFile)FileStore.FindTransfer(originator, destination, virtualFileName, virtualFileDate, 1) != null) {
                    errorCode[0] = ErrorFileInUse;
                    errorText[0] = "The file [" + virtualFileName + "] is transferring/pending in another session, please try again later.";
                    accept[0] = false;
                    LogSessionError(session, "The file [" + virtualFileName + "] is transferring/pending in another session, please try again later.");
                    return;
                }

                OftpPort port = (OftpPort)OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), originator);
                overwrite[0] = port.OverwriteFiles();

                // With logging on, the session log opens in the originator port's received
                // subfolder, and lines buffered so far are flushed into it.
                if (LoggingEnabled) {
                    GetSession(session).OpenSession(port, 2);
                }

                // The proposed file name is sanitized and placed in the originator port's receive
                // folder.
                fileName[0] = FileUtils.CombineRelativePath(port.GetReceiveFolder(), As2Connector.SanitizeFileName(FileUtils.GetFileName3(GetContext(), fileName[0])));

                bool notCertificate;
                // ".cer" is added only when the file is addressed to this server's SSID (ignoring
                // case) and its virtual name is a certificate command.
                if (string.Equals(destination.ToLower(), oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]").ToLower())) {
                    notCertificate = !IsCertificateCommand(virtualFileName);
                } else {
                    notCertificate = true;
                }
                if (!notCertificate) {
                    fileName[0] = fileName[0] + ".cer";
                }

                bool keepName;
                // Without overwrite, an existing target is renamed through ResolveDuplicateName.
                // With overwrite on, the proposed name is kept as is.
                if (!overwrite[0]) {
                    keepName = !new FileInfoWrapper(fileName[0]).Exists();
                } else {
                    keepName = true;
                }
                if (!keepName) {
                    fileName[0] = ResolveDuplicateName(fileName[0]);
                }

                LogSessionInfo(session, "Save file to: " + fileName[0] + ".");

                // Encryption, signing, asymmetric and secondary recipient certificates are all
                // bound for the originator before the data arrives.
                ConfigureRecipientCertificate(session, originator, 2);
                ConfigureRecipientCertificate(session, originator, 3);
                ConfigureRecipientCertificate(session, originator, 10);
                ConfigureRecipientCertificate(session, originator, CertTypeSecondary);
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireAcceptFile : " + FileUtils.ExceptionMessage(ex));
                accept[0] = false;
            }
        }

        /// <summary>
        /// Saves a certificate received in this session under the requester's port. For request
        /// type 0 it also queues a state-2 task, so our own certificates go back to the requester
        /// only after the client disconnects.
        /// </summary>
        public void OnStatusChanged(string session, string certificateFile, int requestType) {
            LogSessionInfo(session, "[Event:Server CertificateReceived] Received the certificate " + certificateFile + "\r\n");

            try {
                string requester = oftpServer.GetItemComparable(session);
                SaveReceivedCertificate(session, requester, certificateFile, requestType);

                if (requestType == 0) {
                    ForwardTask task = new ForwardTask();
                    task.SetState(2);
                    task.SetAttribute("CertRequester", requester);
                    GetSession(session).pendingTasks.Add(task);
                    LogSessionInfo(session, "Create send back certificate task, the certificate requester is '" + requester + "'");
                }
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireCertificateReceived : " + FileUtils.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Creates the session and writes the build and license line first, so every session log
        /// begins with it.
        /// </summary>
        public void OnWarning(string session, int code, string description) {
            EnsureSession(session);
            LogSessionInfo(session, licenseInfo);
            LogSessionInfo(session, "[Event:Server Connected] Connected, code: " + code + " description: " + description);
        }

        public void OnFlagsReceived(string session, int code, bool[] flags) {
        }

        /// <summary>
        /// Runs when the client disconnects. Queued tasks run in insertion order: 2 sends back
        /// certificates, 1 forwards a received file, 0 forwards an end response and 3 processes a
        /// response for a sent file. Only RSBException is caught around the loop, but the finally
        /// block below always runs.
        /// </summary>
        public void OnMessage(string session, int code, string description) {
            try {
                try {
                    LogSessionInfo(session, "[Event:Server Disconnected] Client [" + oftpServer.GetItemHint(session) + "] disconnected.");

                    UntypedList tasks = GetSession(session).pendingTasks;
                    for (int i = 0; i < tasks.CountItems(); i++) {
                        ForwardTask task = (ForwardTask)tasks.PeekAt(i);

                        if (task.GetState() == 2) {
                            SendBackCertificates(session, (string)task.GetAttribute("CertRequester"));
                        } else if (task.GetState() == 1) {
                            LogSessionInfo(session, " Start to forward file:\r\n        File         : " + (string)task.GetAttribute("File")
                                                    + "\r\n        DestPortId   : " + (string)task.GetAttribute("DestPortId")
                                                    + "\r\n        OftpFilePath : " + (string)task.GetAttribute("OftpFilePath"));
                            SendFileOperation((string)task.GetAttribute("File"), (string)task.GetAttribute("DestPortId"), (string)task.GetAttribute("OftpFilePath"));
                        } else if (task.GetState() == 0) {
                            OftpFile file = (OftpFile)task.GetAttribute("File");
                            LogInfo("Start to forward received response. The record file is '" + file.GetOftpPath() + "'");
                            this.ForwardEndResponse(file);
                        } else if (task.GetState() == 3) {
                            OftpFile file = (OftpFile)task.GetAttribute("File");
                            LogInfo("Start to process file after received response. The record file is '" + file.GetOftpPath() + "'");
                            ProcessResponseFile(session, file, (string)task.GetAttribute("ErrorMessage"));
                        }
                    }
                } catch (RSBException ex) {
                    LogSessionError(session, "Error on fireDisconnected : " + FileUtils.ExceptionMessage(ex));
                }
            } finally {
                GetSession(session).CloseLog();
                // The closed log is copied into each per-file log folder before the keep-or-delete
                // check below runs.
                GetSession(session).WriteTempFiles();

                try {
                    Port2 port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), oftpServer.GetItemComparable(session));
                    SessionState2 state = GetSession(session);

                    // The log is kept only when no per-file copies were made and at least one of
                    // these holds: the port is not an OftpPort, the log file is missing, files
                    // were recorded, or an error occurred. A clean session with no transfers
                    // therefore has its log deleted.
                    bool keepLog = (!(port is OftpPort) || !FileUtils.FileExists(state.logPath) || state.fileRecords.CountEntries() != 0 || state.hasError)
                                   && !(state.tempFiles.CountItems() > 0);
                    if (!keepLog) {
                        FileUtils.DeleteDirectory(state.logPath);
                    }

                    // The administrator email carries the last error message recorded for the
                    // session.
                    if (ClientSettings.NotifyByEmail() && state.hasError) {
                        As2Connector.NotifyAdministrator(BusContext, (ConnectionProfile)ClientSettings, "OFTP Automation Failure: Receive Failure.", state.errorMessage);
                    }
                } catch (Exception ex) {
                    LogSessionError(session, "Error on fireDisconnected : " + FileUtils.ExceptionMessage(ex));
                }

                // Temp files are removed before the session entry itself, because DeleteTempFiles
                // reads the session's file records.
                DeleteTempFiles(session);
                sessions.RemoveKey(session);
                FileStore.Flush();
            }
        }

        /// <summary>
        /// Response type 1 goes to the auto-send handler. Otherwise this is the end response for a
        /// file we sent, looked up with direction 0 and given status 3.
        /// </summary>
        public void OnSessionOpened(string session, string virtualFileName, string virtualFileDate, string userData, string destination, string originator
                                    , string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int responseType) {
            if (responseType == 1) {
                OnAutoSendEndResponse(session, virtualFileName, virtualFileDate, userData, destination, originator, creator, reasonCode, reasonText, fileHash, signature);
            } else {
                LogSessionInfo(session, "[Event:Server EndResponse] Receive the end response, file name: " + virtualFileName
                                        + " datetime: " + virtualFileDate
                                        + " userdata: " + userData
                                        + " destination: " + destination
                                        + " originator: " + originator + "\r\n");

                try {
                    // The receipt recipient certificate (type 4) is bound for the originator
                    // before the response is recorded.
                    ConfigureRecipientCertificate(session, originator, 4);

                    Port2 port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), originator);

                    OftpFile file = FileStore.FindByResponse(destination, originator, virtualFileName, virtualFileDate, 0) as OftpFile;
                    if (file == null) {
                        throw new RSBException("fireEndResponse", "Cannot find the file that corresponding to response.");
                    }
                    file.SetResponseCreator(creator);
                    file.SetReasonCode(reasonCode);
                    file.SetResponseReasonText(reasonText);
                    file.SetResponseSignature(signature);
                    file.SetResponseFileHash(fileHash[0]);
                    file.SetStatus(3);
                    file.Save();
                    // The record is finished into the originator port's sent subfolder, and the
                    // stored hash is then returned through fileHash.
                    file.Finish(port.GetSentSubfolder());

                    fileHash[0] = file.GetFileHash();

                    // A state-3 task is queued so ProcessResponseFile runs after disconnect, and
                    // it is also kept as the session's last task.
                    ForwardTask task = new ForwardTask();
                    task.SetState(3);
                    task.SetAttribute("File", file);
                    GetSession(session).pendingTasks.Add(task);

                    GetSession(session).lastTask = task;

                    // A response meant for another partner is also queued for forwarding (state 0)
                    // and saved to that partner's received subfolder. Its transaction status is 2
                    // when the reason code is 0 and 1 otherwise.
                    if (!string.Equals(destination, oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]"))) {
                        task = new ForwardTask();
                        task.SetState(0);
                        task.SetAttribute("File", file);
                        GetSession(session).pendingTasks.Add(task);
                        LogSessionInfo(session, "Create forward EndResponse task, the record file '" + file.GetOftpPath() + "'");

                        OftpPort destinationPort = (OftpPort)OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), destination);

                        file.SaveResponse(destinationPort.GetReceivedSubfolder(), false);

                        WriteTransactionLog(2, destinationPort.GetPortId(), file, reasonCode == 0 ? 2 : 1, true);
                    }

                    FileStore.Release(file);
                } catch (Exception ex) {
                    LogSessionError(session, "Error on fireEndResponse : " + FileUtils.ExceptionMessage(ex));
                }
            }
        }

        /// <summary>
        /// Handles the end response for a file received in this session, looked up with direction
        /// 1. The record is finished into the destination port's received subfolder.
        /// </summary>
        public void OnAutoSendEndResponse(string session, string virtualFileName, string virtualFileDate, string userData, string destination, string originator
                                          , string creator, int reasonCode, string reasonText, string[] fileHash, string signature) {
            LogSessionInfo(session, "[Event:Server AutoSendEndResponse] Send the end response, file name: " + virtualFileName
                                    + " datetime: " + virtualFileDate
                                    + " userdata: " + userData
                                    + " destination: " + destination
                                    + " originator: " + originator + "\r\n");

            try {
                OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), destination) as OftpPort;

                OftpFile file = FileStore.FindByResponse(destination, originator, virtualFileName, virtualFileDate, 1) as OftpFile;
                if (file == null) {
                    throw new RSBException("fireAutoSendEndResponse", "Cannot find the file that corresponding to response.");
                }
                file.SetResponseCreator(creator);
                file.SetReasonCode(reasonCode);
                file.SetResponseReasonText(reasonText);
                file.SetResponseSignature(signature);
                file.SetResponseFileHash(fileHash[0]);
                file.SetStatus(3);
                file.Save();
                file.Finish(port.GetReceivedSubfolder());

                WriteTransactionLog(2, port.GetPortId(), file, reasonCode == 0 ? 2 : 1, true);

                // With reason code 0 the message is marked processed and saved as a raw file with
                // a companion, or only logged. Any other reason resets the message file.
                if (reasonCode == 0) {
                    file.GetMessageFile().AddProcessResult(port.GetPortId(), 0);

                    if (port.IsMessageFormat()) {
                        file.GetMessageFile().SaveRawWithCompanion(port.GetReceiveFolder(),
                                                     port.IsLogMessages() ? FileUtils.CombineRelativePath(port.GetReceivedSubfolder(), file.GetLogFolder()) : null);
                    } else if (port.IsLogMessages()) {
                        // The storage path read before the logging save is written back as the
                        // source path afterwards, so later steps see the pre-save location as the
                        // source.
                        string originalPath = file.GetMessageFile().GetStoragePath();
                        file.GetMessageFile().SaveWithOptions(FileUtils.CombineRelativePath(port.GetReceivedSubfolder(), file.GetLogFolder()), true, false);
                        file.GetMessageFile().SetSourcePath(originalPath);
                    }
                } else {
                    file.GetMessageFile().Reset();
                }

                // Only files addressed to this server finish here. Certificate commands write a
                // certificate log; other files run the after-receive step, which gets "Error." if
                // the session has failed.
                if (string.Equals(file.GetDestination(), oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]"))) {
                    if (IsCertificateCommand(virtualFileName)) {
                        file.WriteCertificateLog(port.GetReceivedSubfolder());
                    } else {
                        OftpPort originatorPort = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), file.GetOriginator()) as OftpPort;
                        RunAfterReceive(session, file, originatorPort, GetSession(session).hasError ? "Error." : "");
                    }
                }

                FileStore.Release(file);
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireAutoSendEndResponse : " + FileUtils.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Marks a fully received file as status 2 and writes its output log and transaction log. A
        /// file meant for another partner is moved to that partner's send folder and queued for
        /// forwarding.
        /// </summary>
        public void OnTransferProgress(string session, int code, string virtualFileName, string virtualFileDate
                                       , string destination, string originator, long transferredBytes, string fileHash, bool[] discard) {
            LogSessionInfo(session, "[Event:Server EndTransfer] Successfully received file \"" + virtualFileName + "\" from client \"" + oftpServer.GetItemHint(session) + "\"");

            try {
                OftpFile file = FileStore.FindTransfer(originator, destination, virtualFileName, virtualFileDate, 1) as OftpFile;
                if (file == null) {
                    throw new RSBException("fireEndTransfer", "Cannot find the file that corresponding to response.");
                }

                file.SetFileHash(fileHash);
                file.SetStatus(2);
                file.Save();

                // The output log file name uses the session's log stamp, so it matches the session
                // log opened in OnRecordUpdate.
                LogBaseName = GetSession(session).logStamp;

                OftpPort port = OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), oftpServer.GetItemComparable(session)) as OftpPort;
                GetOutputLogFile(2, port.GetReceivedSubfolder(), (OftpFile)GetSession(session).fileRecords.Get(file.GetMessageFile().GetStoragePath()), false);
                WriteTransactionLog(2, port.GetPortId(), file, 4, false);

                if (!string.Equals(destination, oftpServer.ResolveStoreName("ServerSSIDCode[" + session + "]"))) {
                    OftpPort destinationPort = (OftpPort)OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), destination);

                    // For forwarding, the record is turned around: it points at the destination's
                    // pending folder with direction 0 and status 0. discard is cleared so the
                    // received data is not dropped.
                    file.GetMessageFile().SaveRaw(destinationPort.GetSendFolder());
                    file.SetFilePath(destinationPort.GetPendingInfoFolder());
                    file.SetDirection(0);
                    file.SetStatus(0);

                    FileUtils.DeleteDirectory(file.GetOftpPath());

                    file.SetOftpPath("");
                    file.Save();
                    discard[0] = false;

                    // The state-1 task is sent after the client disconnects, through
                    // SendFileOperation in OnMessage.
                    ForwardTask task = new ForwardTask();
                    task.SetState(1);
                    task.SetAttribute("File", file.GetFilePath());
                    task.SetAttribute("DestPortId", destinationPort.GetPortId());
                    task.SetAttribute("OftpFilePath", file.GetOftpPath());
                    GetSession(session).pendingTasks.Add(task);

                    LogSessionInfo(session, "Create forward file task:\r\n        File         : " + file.GetFilePath()
                                            + "\r\n        DestPortId  : " + destinationPort.GetPortId()
                                            + "\r\n        OftpFilePath : " + file.GetOftpPath());
                }
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireEndTransfer : " + FileUtils.ExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Logged as a warning. The session is marked failed only when state for it exists, so an
        /// error before the session is created does not change any session.
        /// </summary>
        public void OnError(string session, int code, string description) {
            LogWarning("[OFTP Server Warning] Code: " + code + " Description: " + description + "\r\n");

            SessionState2 state = GetSession(session);
            if (state != null) {
                state.hasError = true;
                state.errorMessage = description;
            }
        }

        /// <summary>
        /// Command 68 logs only the word DATA unless the session is in debug mode. Other commands
        /// log their text and any payload decoded as US-ASCII, and a decoding error is ignored.
        /// </summary>
        public void OnBinaryChunk(string session, int direction, byte[] data, int command, string text) {
            if (command == 68 && !GetSession(session).isReady) {
                LogSessionInfo(session, "[Event:Server PITrail] [" + LogSideNames[direction] + "]: DATA\r\n");
            } else {
                LogSessionInfo(session, "[Event:Server PITrail] [" + LogSideNames[direction] + "]: " + text + "\r\n");
                if (data != null && data.Length > 0) {
                    try {
                        LogSessionInfo(session, FileUtils.DecodeBytes(data, "US-ASCII"));
                    } catch (Exception) {
                    }
                }
            }
        }

        /// <summary>
        /// Logs the logoff and deletes the store entry kept for this session.
        /// </summary>
        public void OnClosed(string session) {
            LogInfo("[Event:Server ReadyToSend] Start to logoff connection:" + session);
            oftpServer.DeleteStoreEntry(session);
        }

        /// <summary>
        /// Logs the SSL client certificate details and the accept value it was given; accept is
        /// never changed here.
        /// </summary>
        public void OnFileReceived(string session, byte[] certificate, string subject, string issuer, string status, bool[] accept) {
            LogSessionInfo(session, "[Event:Server SSLClientAuthentication] Client authentication info:");

            try {
                LogSessionInfo(session, " Client Certificate (encoded): " + FileUtils.BytesToUtf8(certificate));
            } catch (Exception) {
                LogSessionInfo(session, " Parse client certificate error.");
            }

            if (!FileUtils.IsNullOrEmpty(subject)) {
                LogSessionInfo(session, " Client Cert Subject: " + subject);
            }

            if (!FileUtils.IsNullOrEmpty(issuer)) {
                LogSessionInfo(session, " Client Cert Issuer: " + issuer);
            }

            if (!FileUtils.IsNullOrEmpty(status)) {
                LogSessionInfo(session, " Status: " + status);
            }

            LogSessionInfo(session, string.Concat(" Accept Client Authentication: ", accept[0]));
        }

        /// <summary>
        /// Can arrive before any connect event, so the session is created before the debug log
        /// reads it.
        /// </summary>
        public void OnAttributeSet(string session, string status) {
            EnsureSession(session);
            LogSessionDebug(session, "SSL Status [" + session + "]: " + status);
        }

        /// <summary>
        /// Reuses an in-flight record for the same originator, destination, name and date, or
        /// creates one. The record's transfer attributes come from the session, and it is saved
        /// with status 1 in the originator's pending folder.
        /// </summary>
        public void OnListReceived(string session, int direction, string[] fileName, string virtualFileName, string virtualFileDate, string destination, string originator) {
            LogSessionInfo(session, "[Event:Server StartTransfer] File : " + virtualFileName + " start transfer. (" + fileName[0] + ")\r\n");

            try {
                OftpFile file = FileStore.FindTransfer(originator, destination, virtualFileName, virtualFileDate, 1) as OftpFile;
                if (file == null) {
                    file = FileStore.CreateFile(originator, destination, 1, OftpPort.ListPorts(((PortBase2)ClientSettings).DataDirectory(), originator).GetPendingInfoFolder()) as OftpFile;
                    file.GetMessageFile().SetStoragePath(fileName[0]);
                    file.GetMessageFile().SetSourcePath(fileName[0]);
                    file.SetVirtualFileName(virtualFileName);
                    file.SetVirtualFileDate(virtualFileDate);
                    file.SetFileFormat(oftpServer.GetItemCount(session));
                    file.SetSignedReceipt(oftpServer.HasItemFlag(session));
                    file.SetSecurityLevel(oftpServer.GetItemOffset(session));
                    file.SetCompressed(oftpServer.GetItemFlag(session));
                    file.SetMaxRecordSize(oftpServer.GetItemInt(session));
                    // A non-numeric encryption value throws here; the catch logs it, and the file
                    // is then not added to the session's file records.
                    file.SetEncryptionAlgorithm(FileUtils.ParseIntOrThrow(oftpServer.ResolveStoreName("ReceivedFileEncryptionAlg[" + session + "]")));
                    file.SetFileDescription(oftpServer.ResolveStoreName("ReceivedFileDescription[" + session + "]"));
                    file.SetStatus(1);
                    file.ResetLogFolder();
                    file.Save();

                    // Registers this file's log folder, so WriteTempFiles copies the session log
                    // there at disconnect.
                    GetSession(session).AddTempFile(file.GetLogFolder());

                    LogSessionInfo(session, "Create OftpFile on disk for the partner(" + originator + ").\r\n        FilePath        : " + fileName[0]
                                            + "\r\n        Originator      : " + originator
                                            + "\r\n        Destination     : " + destination
                                            + "\r\n        VirtualFileName : " + virtualFileName
                                            + "\r\n        VirtualFileDate : " + virtualFileDate
                                            + "\r\n        FileFormat      : " + file.GetFileFormat()
                                            + "\r\n        Direction       : Receive\r\n        SignedReceipt   : " + file.IsSignedReceipt()
                                            + "\r\n        SecurityLevel   : " + file.GetSecurityLevel()
                                            + "\r\n        Compression     : " + file.IsCompressed()
                                            + "\r\n        MaxRecordSize   : " + file.GetMaxRecordSize()
                                            + "\r\n        EncryptionAlg   : " + file.GetEncryptionAlgorithm()
                                            + "\r\n        FileDescription : " + file.GetFileDescription()
                                            + "\r\n        LogFolderName   : " + file.GetLogFolder());
                }

                // The key is the local file path. OnTransferProgress looks records up by the
                // message storage path, and DeleteTempFiles builds its side-file names from these
                // keys.
                GetSession(session).fileRecords.Set(fileName[0], file);
            } catch (Exception ex) {
                LogSessionError(session, "Error on fireStartTransfer : " + FileUtils.ExceptionMessage(ex));
            }
        }

        public void OnPayloadReceived(string session, int direction, string virtualFileName, string virtualFileDate, string destination, string originator, long transferredBytes, byte[] data) {
            LogSessionDebug(session, "[Event:Server Transfer] " + virtualFileName + " has transferred " + transferredBytes + " bytes.");
        }

        /// <summary>
        /// Per-session state. Log text collects in logWriter until OpenSession creates a
        /// FileLogger, and hasError and errorMessage decide log retention and email at disconnect.
        /// </summary>
        internal sealed class SessionState2
        {
            public bool hasError;
            public string errorMessage;
            public UntypedList pendingTasks;
            public ObjectTable fileRecords;
            public ForwardTask lastTask;
            public string logStamp;
            public string logPath;
            private FileLogger logger;
            public TextBuilder logWriter;
            public TypedList<string> tempFiles;
            public bool isReady;
            /// <summary>
            /// Only its Value is used, holding the folder chosen in OpenSession; AddTempFile builds
            /// its paths from it.
            /// </summary>
            private CDataMySqlProvider.ProviderInfo logFolder;

            public SessionState2() {
                logFolder = new CDataMySqlProvider.ProviderInfo();
                hasError = false;
                errorMessage = "";
                pendingTasks = new UntypedList();
                fileRecords = new ObjectTable();
                lastTask = null;
                logStamp = "";
                logPath = "";
                logger = null;
                logWriter = new TextBuilder();
                logFolder.Value = "";
                tempFiles = new TypedList<string>();
                isReady = false;
            }

            /// <summary>
            /// Writes to the file logger once one exists, and to the in-memory buffer before that.
            /// </summary>
            public void WriteSessionLog(string text) {
                if (logger != null) {
                    logger.WriteEntry(text);
                } else {
                    logWriter.Append(text);
                }
            }

            /// <summary>
            /// Direction 1 logs under the port's sent subfolder and any other value under its
            /// received subfolder. The log is named after a timestamp plus "-sent" or "-received",
            /// and the buffered text is written into it first. Failures are swallowed, and the
            /// buffer is replaced in finally either way.
            /// </summary>
            public void OpenSession(OftpPort port, int direction) {
                try {
                    logFolder.Value = direction == 1 ? ((Port2)port).GetSentSubfolder() : port.GetReceivedSubfolder();
                    if (!FileUtils.FileExists(logFolder.Value)) {
                        FileUtils.CreateDirectoryOrThrow(logFolder.Value);
                    }
                    logStamp = FlexibleDateTime.Create().FormatWith("") + (direction == 1 ? "-sent" : "-received");
                    logPath = FileUtils.CombineRelativePath(logFolder.Value, logStamp) + ".log";
                    logger = new FileLogger("OFTP", logPath);
                    WriteSessionLog(logWriter.ToString());
                } catch (Exception) {
                } finally {
                    logWriter = new TextBuilder();
                }
            }

            /// <summary>
            /// Depends on OpenSession having set logFolder and logStamp. Before that, both are
            /// empty and the path is built from the bare folder name.
            /// </summary>
            public void AddTempFile(string folderName) {
                string folder = FileUtils.CombineRelativePath(logFolder.Value, folderName);
                FileUtils.EnsureDirectory(folder);
                tempFiles.Add(FileUtils.CombineRelativePath(folder, logStamp) + ".log");
            }

            /// <summary>
            /// The logger reference is cleared only when Close succeeds; a failed close is ignored.
            /// </summary>
            public void CloseLog() {
                if (logger != null) {
                    try {
                        logger.Close();
                        logger = null;
                    } catch (Exception) {
                    }
                }
            }

            /// <summary>
            /// Copies the finished session log to every registered per-file path. A missing log or
            /// a copy failure is ignored.
            /// </summary>
            public void WriteTempFiles() {
                try {
                    if (FileUtils.FileExists(logPath)) {
                        for (int i = 0; i < tempFiles.CountItems(); i++) {
                            FileUtils.CopyFile(logPath, tempFiles.PeekAt(i), true);
                        }
                    }
                } catch (Exception) {
                }
            }
        }
    }
}
