/*
 * Sends one outgoing file as an AS4 user message to a partner and records the outcome. Setup loads
 * the partner port and the AS4 profile into PartnerSettings and PortSettings, which every later
 * step reads. OnBeforeSend fills empty routing headers from the partner. RunOperation then builds
 * a ConnectionClient2 from those settings and headers, attaches the body and any attachment files
 * that still exist, sends, and checks a synchronous receipt. The class registers itself as the
 * client's message sink, so the callback methods write the client's events to the operation log.
 * OnSendResult copies attachments to the sent or pending folder, CloseLog copies the per-message
 * log files, and OnStart moves pending messages whose receipt wait has run out back to the send
 * folder.
 */
using System;
using System.IO;
using QuadeRix;
using MelmeTro;

namespace MelmeTro.As4portOps {
  using CertificateHelper = QuadeRix.CertificateHelper; // not the global one of 015
    public class SendFile : MelmeTro.PortOps.SendFileOpBase, QuadeRix.IMessageSink {
        /// <summary>
        /// Partner port settings (identifiers, URL, certificates, receipt options, folders); null
        /// until Setup runs.
        /// </summary>
        protected PortInfo PartnerSettings = null;
        /// <summary>
        /// AS4 profile settings for the local party (identifier and signing or private
        /// certificate); null until Setup runs.
        /// </summary>
        protected ConnectionSettings8 PortSettings = null;
        /// <summary>
        /// Client built fresh by each RunOperation call; CloseLog reads its message ID afterwards.
        /// </summary>
        protected ConnectionClient2 Sender = null;

        /// <summary>
        /// A one-element array, so NotifyAttachment can read the flag that BuildSender sets.
        /// Element 0 becomes true only when the partner's SSL server certificate setting is "*",
        /// and nothing here resets it, so it stays true for the rest of this instance.
        /// </summary>
        private bool[] acceptAnyServerCert = new bool[1];
        /// <summary>
        /// Set by OnSendResult. Once it is true, RunOperation stops adding attachments and
        /// OnSendResult stops copying them, so each attachment is copied at most once per instance.
        /// </summary>
        private bool attachmentsHandled = false;

        /// <summary>
        /// Returns 2 when the message was sent and either no receipt is configured or a matching
        /// synchronous receipt arrived. Returns 1 when a receipt is expected but the mode is not
        /// synchronous; GetStatusText shows status 1 as Pending Receipt. Throws when a required
        /// synchronous receipt is empty or refers to another message ID.
        /// </summary>
        protected override int RunOperation(MimeMessage3 message, string[] attachments)
        {
            // BuildSender copies the Agreement, Service, ServiceType, ServiceAction and
            // ConversationID headers, so OnBeforeSend's defaults reach the client only if it has
            // already run.
            Sender = BuildSender(message);
            // Registering this instance routes the client's events to the callback methods below,
            // including the SSL server check that reads acceptAnyServerCert.
            Sender.SetSink((QuadeRix.IMessageSink)this);

            LogConfiguration();

            Object body = message.GetBodyStream();
            try
            {
                // Removes any earlier parts and then adds part 0, which carries the message body;
                // the indexed setters that follow all address that part.
                Sender.ClearEdiData();
                Sender.AddEdiData();
                Sender.SetEdiFileName(0, message.GetFileName());
                Sender.SetEdiContentType(0, message.GetContentType());
                Sender.SetEdiHeaderStream(0, body as Stream);
                // Attachments are skipped when already handled, null or empty; otherwise each one
                // becomes an extra part after the body.
                if((attachmentsHandled || attachments == null) || (!(attachments.Length>0)))
                    {
                }
                else
                {
                    foreach (var attachment in attachments as string[])
                    {
                        // An empty path or a file that no longer exists is skipped without failing
                        // the send.
                        if((FileUtils.IsNullOrEmpty(attachment) || (!FileUtils.FileExists(attachment))))
                            {
                        }
                        else
                        {
                            Sender.AddEdiData(attachment, As2Connector.GetMimeType(attachment, null));
                        }
                    }
                }

                Sender.SendUserMessage();
            }
            finally
            {
                // Closes the body only when GetBodyStream returned a Stream, and does so even when
                // the send throws; in that case the exception propagates and the receipt check
                // below does not run.
                if(body as Stream == null)
                    {
                }
                else
                {
                    IoHelper.CloseStream<Stream>(body as Stream, 'Å', 206);
                }
            }

            //Handle Receipt.
            if(PartnerSettings.UseReceipt())
            {
                // Only synchronous mode (case-insensitive) checks the receipt here; for any other
                // mode the code skips to returning 1.
                if(FileUtils.EqualsIgnoreCase(PartnerSettings.ReceiptDeliveryMode(), "synchronous"))
                    {
                    // BuildSender set the outgoing ID with AddressUtil.BuildAddress, so the local
                    // part of the receipt's reference is what gets compared with the plain message
                    // ID.
                    string receiptMessageId=AddressUtil.GetLocalPart(Sender.GetReceiptRefToMessageId());
                    string receiptContent=Sender.GetReceiptContent();

                    if(FileUtils.IsNullOrEmpty(receiptContent))
                        {
                        throw new RSBException("SendFile", "Receipt is empty, but it is required for this partner.");
                    } else
                        {
                    if(TextHelper2.Matches<string, string>(receiptMessageId, message.GetMessageId(), 677, 658))
                        {
                        WriteLog("Received Receipt.");
                                return 2;
                    } else
                        throw new RSBException("SendFile", PathAndCryptoSupport.JoinPaths<string, string>("Wrong Message ID: ", receiptMessageId, 990, 1017));
                    }
                }

                // A receipt is requested but not synchronously. When OnSendResult receives this 1,
                // it copies the attachments to the pending folder.
                return 1;
            }

            // No receipt is configured, so a send that did not throw counts as complete.
            return 2;
        }

        /// <summary>
        /// Must run before the other overrides, because they dereference PartnerSettings and
        /// PortSettings, which stay null until this method sets them. The casts throw if the stored
        /// port or the AS4 profile is of another type.
        /// </summary>
        protected override void Setup(RSBContext rsbContext)
        {
            base.Setup(rsbContext);
            PartnerSettings = (PortInfo)Port2.GetPort(profileName, rsbContext.GetInput(MelmeTro.PortOps.SendFileOpBase.PortIdName));
            PortSettings = (ConnectionSettings8)ConnectionProfile.GetProfile(profileName, "AS4");
            // Hands the same two objects to the base class fields.
            this.portInfo = PartnerSettings;
            this.profileInfo = PortSettings;
        }

        /// <summary>
        /// Fills each routing header only when the message left it empty, so values already on the
        /// message take priority over the partner defaults.
        /// </summary>
        protected override void OnBeforeSend(MimeMessage3 message, string[] attachments)
        {
            base.OnBeforeSend(message, attachments);
            if(FileUtils.IsNullOrEmpty(message.GetHeaderValue("Agreement")))
                {
                message.SetHeaderValue("Agreement", PartnerSettings.GetSendFolder());
            }

            if(FileUtils.IsNullOrEmpty(message.GetHeaderValue("Service")))
                {
                message.SetHeaderValue("Service", PartnerSettings.Service());
            }

            if(FileUtils.IsNullOrEmpty(message.GetHeaderValue("ServiceType")))
                {
                message.SetHeaderValue("ServiceType", PartnerSettings.ServiceType());
            }

            if(FileUtils.IsNullOrEmpty(message.GetHeaderValue("ServiceAction")))
                {
                message.SetHeaderValue("ServiceAction", PartnerSettings.ServiceAction());
            }

            if(FileUtils.IsNullOrEmpty(message.GetHeaderValue("ConversationID")))
                {
                // The partner template may contain %portid%, %messageid%, %datetime% and %guid%,
                // which ExpandConversationId fills in.
                message.SetHeaderValue("ConversationID", ExpandConversationId(PartnerSettings.ConversationId(), PartnerSettings.GetPortId(), message.GetMessageId()));
            }
        }

        /// <summary>
        /// For result 2, each existing attachment is copied into the partner's sent folder under
        /// its file name. For result 1, it is copied into the pending folder under a name made by
        /// TransferPump.ReplaceText from the message ID, "." and the file name. Any other result
        /// copies nothing.
        /// </summary>
        protected override void OnSendResult(MimeMessage3 message, string[] attachments, int result, Exception error)
        {
            base.OnSendResult(message, attachments, result, error);
            if(attachmentsHandled || attachments == null)
                {
            } else
                {
                // Set before the loop, so a later call skips the copying even if this pass throws
                // partway through.
                attachmentsHandled = true;

                foreach (var attachment in attachments as string[])
                {
                    if((FileUtils.IsNullOrEmpty(attachment) || (!FileUtils.FileExists(attachment))))
                        {
                    } else
                        {
                        try
                        {
                            if(result == 2)
                                {
                                string sentPath=FileUtils.CombineRelativePath(PartnerSettings.GetSentFolder(), FileUtils.GetPathName(attachment));
                                FileUtils.CopyFileIfNewer(attachment as string, sentPath as string);
                            } else
                                {
                                if(result == 1)
                                    {
                                    string pendingPath= FileUtils.CombineRelativePath(PartnerSettings.GetPendingFolder(), QuadeRix.TransferPump.ReplaceText<string, string, string>(message.GetMessageId(), ".", FileUtils.GetPathName(attachment as string), 'ǵ', 'Ǿ'));

                                    FileUtils.CopyFileIfNewer(attachment as string, pendingPath as string);
                                }
                                }
                        }
                        catch(IOException ex)
                        {
                            // An IO failure while copying becomes an RSBException tagged afterSend
                            // and stops the loop at that attachment.
                            throw new RSBException("afterSend", FileUtils.ExceptionMessage(ex));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the operation log to a file named from Sender's message ID plus .log. It also
        /// copies the raw outgoing and incoming data files, when present, to the same ID plus .req
        /// and .resp. Sender must already have been built by RunOperation. Any failure is logged,
        /// with a stack trace in verbose mode, and is not rethrown.
        /// </summary>
        protected override void CloseLog()
        {
            try
            {
                string logFile=FileUtils.CombineRelativePath(logPath, logFileName);
                string messageLog=FileUtils.CombineRelativePath(logPath, PathAndCryptoSupport.JoinPaths<string, string>(Sender.GetMessageId(), ".log", 309, 274));
                // The copies below are taken only after the base class has closed the log.
                base.CloseLog();
                // A copy left by an earlier run is removed before the new copy is made.
                if(FileUtils.FileExists(messageLog as string))
                    {
                    FileUtils.DeleteDirectory(messageLog as string);
                }

                FileUtils.CopyFileIfNewer(logFile as string, messageLog as string);
                string outgoingData=FileUtils.CombineRelativePath(logPath, PathAndCryptoSupport.JoinPaths<string, string>(Sender.GetMessageId(), ".dat.out", 765, 730));
                if(FileUtils.FileExists(outgoingData as string))
                    {
                    FileUtils.CopyFileIfNewer(outgoingData as string, FileUtils.CombineRelativePath(logPath, PathAndCryptoSupport.JoinPaths<string, string>(Sender.GetMessageId(), ".req", 201, 238)));
                }

                string incomingData=FileUtils.CombineRelativePath(logPath, PathAndCryptoSupport.JoinPaths<string, string>(Sender.GetMessageId(), ".dat.in", 596, 627));
                if(FileUtils.FileExists(incomingData as string))
                    {
                    FileUtils.CopyFileIfNewer(incomingData as string, FileUtils.CombineRelativePath(logPath, PathAndCryptoSupport.JoinPaths<string, string>(Sender.GetMessageId(), ".resp", 708, 739)));
                }
            }
            catch(Exception ex)
            {
                if(!(logger == null))
                    {
                    logger.LogError(FileUtils.ExceptionMessage(ex));
                    if(verboseLogging)
                        {
                        logger.Log("debug", "Stack Trace: " + FileUtils.ExceptionText(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Scans the partner's pending folder and sends back to the send folder every message whose
        /// wait for an asynchronous receipt has expired, logging each one and sending the
        /// administrator at most one e-mail. Every exception is caught and logged, including the
        /// missing-directory one thrown below. As a result a failure never leaves this method, but
        /// it does end the scan at the failing message.
        /// </summary>
        protected override void OnStart()
        {
            try
            {
                FileInfoWrapper pendingDirectory=new FileInfoWrapper(PartnerSettings.GetPendingFolder());
                if(pendingDirectory.Exists() && pendingDirectory.IsDirectory())
                    {
                    bool anyResent=false;
                    TypedList<MimeMessage3> pending=MimeMessage3.ListMessages(PartnerSettings.GetPortId(), PartnerSettings.GetPendingFolder());
                    for (int i=0; i<pending.CountItems(); i++)
                    {
                        bool expired=false;
                        MimeMessage3 pendingMessage=pending.PeekAt(i);
                        string lastResult=pendingMessage.GetLastProcessResult();
                        // Only messages whose last result is type 2 are checked. The third
                        // ';'-separated field of that result is parsed as a date, and a result
                        // with fewer fields never expires.
                        if(MimeMessage3.ParseProcessResultType(lastResult)==2)
                            {
                            string[] parts=FileUtils.SplitByString(lastResult, false, ";");
                            if((parts.Length>2))
                                {
                                FlexibleDateTime deadline=FlexibleDateTime.TryParse(parts[2]);
                                // The deadline comes from that date through SetHour with the
                                // partner's resend interval; a deadline at or before now counts as
                                // expired.
                                deadline.SetHour(PartnerSettings.ResendInterval());
                                if(deadline.CompareValue(FlexibleDateTime.Create())<=0)
                                    {
                                    expired=true;
                                }
                            }
                        }

                        if(expired)
                            {
                            anyResent=true;
                            // Type 3 is the result type that CanSend counts as a resend against
                            // the partner's resend limit; SaveRaw writes the message into the send
                            // folder so it is picked up again.
                            pendingMessage.AddProcessResult(PartnerSettings.GetPortId(), 3);
                            pendingMessage.SaveRaw(((Port2)PartnerSettings).GetSendFolder());
                            ((RSBLogService)context.GetService("log.service")).LogError(QuadeRix.TransferPump.ReplaceText<string, string, string>("The file ", pendingMessage.GetFileName(), " has exceeded its resend interval while waiting for an asynchronous receipt and is being moved back to the outgoing directory to be resent.", 'ʳ', 'ʸ'));
                            ApplyStatus(pendingMessage, 3);
                        }
                    }

                    // Sends one e-mail per scan however many messages expired, and only when the
                    // profile enables notification.
                    if(anyResent && PortSettings.NotifyByEmail())
                        {
                        As2Connector.NotifyAdministrator(context, (ConnectionProfile)PortSettings, "AS4 Failure: Receipt Timeout.", "Some files have exceeded their resend interval while waiting for an asynchronous receipt and is being moved back to the outgoing directory to be resent.");
                    }
                } else
                    throw new RSBException("sendfile", "The pending files could not be moved: The directory was not found.");
            }
            catch(Exception ex)
            {
                ((RSBLogService)context.GetService("log.service")).LogError(ex);
            }
        }

        /// <summary>
        /// Manual sends are always allowed. For automation, the Processed header entries are walked
        /// from the last one backwards: a type 3 entry counts a resend and restarts the attempt
        /// count, a type 1 entry counts an attempt, and reaching either partner limit refuses the
        /// send. For example, with an attempt limit of 3, three type 1 entries after the latest
        /// resend bring attempts to 3 on the third step, and the method returns false. With no
        /// entries, the safe-interval check at the end decides.
        /// </summary>
        protected override bool CanSend(MimeMessage3 message)
        {
            if(!isAutomation)
                {
                return true;
            }

            object processed=message.GetHeaderValues("Processed");
            int attempts=0;
            int resends=0;
            if(processed is TypedList<string> && (processed as TypedList<string>).CountItems()>0)
                {
                for (int index=(processed as TypedList<string>).CountItems()-1; index>=0; index--)
                {
                    Object entry=(processed as TypedList<string>).PeekAt(index);
                    if(MimeMessage3.ParseProcessResultType(entry as string)==3)
                        {
                        resends++;
                        attempts=0;
                    } else
                        {
                        if(MimeMessage3.ParseProcessResultType(entry as string)==1)
                            {
                            attempts++;
                        }
                    }

                    if(!(attempts<PartnerSettings.GetAutomationMaxAttempts() && resends<PartnerSettings.ResendMaxAttempts()))
                        {
                        return false;
                    }
                }

                // When the last entry is a type 1 attempt with a third ';' field, a retry time is
                // derived from that date through SetSecond with the retry interval times 60.
                // Sending is allowed once that time is not later than now.
                Object last=(processed as TypedList<string>).Pop();
                if(MimeMessage3.ParseProcessResultType(last as string)==1)
                    {
                    string[] parts=FileUtils.SplitByString(last as string, false, ";");
                    if((parts.Length>2))
                        {
                        FlexibleDateTime retryAt=FlexibleDateTime.TryParse(parts[2]);
                        retryAt.SetSecond(PartnerSettings.GetAutomationRetryInterval()*60);
                        return !(retryAt.CompareValue(FlexibleDateTime.Create())>0);
                    }
                }

                // A last entry of another type, or one without a date field, allows sending at
                // once.
                return true;
            }
            
            // Reached only in automation mode with no Processed entries; the result depends on the
            // source file's path and the partner's safe interval.
            return As2Connector.IsTimedOut(message.GetSourcePath(), PartnerSettings.GetSafeInterval());
        }

        /// <summary>
        /// Only direction 0 with status 1 gets its own text here; every other pair uses the base
        /// class text.
        /// </summary>
        protected override string GetStatusText(int status, int direction)
        {
            if((direction==0 && status==1))
                {
                return "Pending Receipt";
            } else
                return base.GetStatusText(status, direction);
        }
        /// <summary>
        /// Writes one log line listing the parties, roles, URL and the signing, encryption,
        /// compression and receipt options, with each value separated by FileUtils.ValueSeparator.
        /// Must run after Sender is built.
        /// </summary>
        private void LogConfiguration()
        {
            Object summary=MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new Object[]{
                "Configuration: ",
                FileUtils.ValueSeparator,
                "From ID: ",
                Sender.GetFromPartyId(),
                FileUtils.ValueSeparator,
                "From Role: ",
                Sender.GetFromRole(),
                FileUtils.ValueSeparator,
                "To ID: ",
                Sender.GetToPartyId(),
                FileUtils.ValueSeparator,
                "To Role: ",
                Sender.GetToRole(),
                FileUtils.ValueSeparator,
                "URL: ",
                Sender.GetUrl(),
                FileUtils.ValueSeparator,
                "MPC: ",
                Sender.GetOriginalMessage(),
                FileUtils.ValueSeparator,
                "Signature: ",
                PartnerSettings.UseSigning(),
                FileUtils.ValueSeparator,
                "Encryption: ",
                PartnerSettings.UseEncryption(),
                FileUtils.ValueSeparator,
                "Compression: ",
                PartnerSettings.UseCompression(),
                FileUtils.ValueSeparator,
                "Receipt Delivery Type: ",
                PartnerSettings.ReceiptDeliveryMode()
            }, 93, '\u001E');
            WriteLog((string)summary);
        }

        /// <summary>
        /// Returns the template unchanged when it is null or empty. Otherwise it substitutes, in
        /// this order, %portid%, %messageid%, %datetime% (the current time formatted with an empty
        /// pattern) and %guid% (a new ID from As2Connector.CreateMessageId). CreateMessageId is
        /// called on every non-empty call, even when the template has no %guid%.
        /// </summary>
        static private string ExpandConversationId(string template, string portId, string messageId)
        {
            if(!FileUtils.IsNullOrEmpty(template))
                {
                template=FileUtils.ReplaceFirst(template, "%portid%", portId);
                template=FileUtils.ReplaceFirst(template, "%messageid%", messageId);
                template=FileUtils.ReplaceFirst(template, "%datetime%", FlexibleDateTime.Create().FormatWith(""));
                template=FileUtils.ReplaceFirst(template, "%guid%", As2Connector.CreateMessageId());
            }

            return template;
        }

        /// <summary>
        /// Builds a new client from the AS4 profile (local party and signing certificate) and the
        /// partner port (remote party, URL, certificates and options), plus the routing headers
        /// already on the message. Throws RSBException when the partner requires signing or
        /// encryption and the needed certificate is not configured.
        /// </summary>
        private ConnectionClient2 BuildSender(MimeMessage3 message)
        {
            ConnectionClient2 sender=new ConnectionClient2();
            sender.SetFromParty(PortSettings.GetIdentifier(), "", PartnerSettings.InitiatorRole());
            sender.SetToParty(PartnerSettings.Identifier(), "", PartnerSettings.ResponderRole());
            sender.SetUrl(PartnerSettings.Url());
            if(!FileUtils.IsNullOrEmpty(PartnerSettings.TokenUser()))
                {
                sender.SetTokenUser(PartnerSettings.TokenUser());
                sender.SetTokenPassword(PartnerSettings.TokenPassword());
                sender.SetTokenPasswordType(PartnerSettings.TokenPasswordType());
            }

            // Signing uses the profile's signing certificate if set, and otherwise falls back to
            // its private certificate; with neither, the send is refused.
            if(PartnerSettings.UseSigning())
                {
                if(!FileUtils.IsNullOrEmpty(PortSettings.GetSigningCertificate()))
                    {
                    sender.SetSignerCert(QuadeRix.CertificateHelper.GetCertificateType(PortSettings.GetSigningCertificate()), PortSettings.GetSigningCertificate(), PortSettings.GetSigningCertificatePassword(), PortSettings.GetSigningCertificateSubject());
                } else
                    {
                    if(!FileUtils.IsNullOrEmpty(PortSettings.GetPrivateCertificate()))
                        {
                        sender.SetSignerCert(QuadeRix.CertificateHelper.GetCertificateType(PortSettings.GetPrivateCertificate()), PortSettings.GetPrivateCertificate(), PortSettings.GetPrivateCertificatePassword(), PortSettings.GetPrivateCertificateSubject());
                    } else
                        throw new RSBException("BuildSender", "No private certificate specified, and signing is required for this partner. Specify a private certificate in your profile settings.");
                }
            }

            if(PartnerSettings.UseEncryption())
                {
                if(!FileUtils.IsNullOrEmpty(PartnerSettings.EncryptionCertificate()))
                    {
                    sender.AddRecipientCert(QuadeRix.CertificateHelper.GetCertificateType(PartnerSettings.EncryptionCertificate()), PartnerSettings.EncryptionCertificate(), null, "*");
                } else
                    throw new RSBException("BuildSender", "No encryption certificate specified, and encryption is required for this partner.");
            }

            // The server certificate to accept is the partner's verification certificate, or its
            // encryption certificate when no verification certificate is set; with neither, none
            // is set.
            if(!FileUtils.IsNullOrEmpty(PartnerSettings.VerificationCertificate()))
                {
                sender.SetAcceptedServerCert(QuadeRix.CertificateHelper.GetCertificateType(PartnerSettings.VerificationCertificate()), PartnerSettings.VerificationCertificate(), null, "*");
            } else
                {
                if(!FileUtils.IsNullOrEmpty(PartnerSettings.EncryptionCertificate()))
                    {
                    sender.SetAcceptedServerCert(QuadeRix.CertificateHelper.GetCertificateType(PartnerSettings.EncryptionCertificate()), PartnerSettings.EncryptionCertificate(), null, "*");
                }
            }

            if(PartnerSettings.UseCompression())
                {
                sender.SetCompressionFormatName("GZIP");
            }

            // Applied after the identities, certificates and compression, and before receipt mode,
            // headers and log options.
            sender.ApplySettings(PartnerSettings.GetSettingsCursor());
            // A synchronous mode (case-insensitive) maps to SYNC, any other configured mode to
            // ASYNC, and no receipt to NONE. RunOperation uses the same test to decide whether to
            // check the receipt.
            if(PartnerSettings.UseReceipt())
                {
                if(FileUtils.EqualsIgnoreCase(PartnerSettings.ReceiptDeliveryMode(), "synchronous"))
                    {
                    sender.SetReceiptReplyModeName("SYNC");
                } else
                    {
                    sender.SetReceiptReplyModeName("ASYNC");
                }
            } else
                {
                sender.SetReceiptReplyModeName("NONE");
            }

            sender.SetAgreementRef(message.GetHeaderValue("Agreement"));
            sender.SetService(message.GetHeaderValue("Service"));
            sender.SetServiceType(message.GetHeaderValue("ServiceType"));
            sender.SetServiceAction(message.GetHeaderValue("ServiceAction"));
            sender.SetConversationId(message.GetHeaderValue("ConversationID"));
            string sslServerCert=PartnerSettings.SslServerCertificate();
            // A value of "*" only sets the flag that NotifyAttachment reads and loads no
            // certificate; any other non-empty value is loaded as the expected SSL server
            // certificate.
            if(!FileUtils.IsNullOrEmpty(sslServerCert))
                {
                if(TextHelper2.Matches<string, string>(sslServerCert, "*", 872, 863) && !(acceptAnyServerCert==null))
                    {
                    acceptAnyServerCert[0]=true;
                } else
                    {
                    sender.SetSslCert(QuadeRix.CertificateHelper.GetCertificateType(PartnerSettings.SslServerCertificate()), PartnerSettings.SslServerCertificate(), null, "*");
                }
            }

            sender.SetLogDirectory(FileUtils.CombineRelativePath(PartnerSettings.GetSentSubfolder(), message.GetMessageId()));
            sender.SetAsyncReceiptInfoDir(PartnerSettings.GetPendingInfoFolder());
            // RunOperation compares the receipt's reference against the local part of this
            // combined ID.
            sender.SetMessageId(AddressUtil.BuildAddress(message.GetMessageId(), PartnerSettings.Identifier()));

            // Debug mode logs at level 2 with full incoming and outgoing messages. Otherwise the
            // level is 1, and only incoming and outgoing traffic is logged when LogRequests is
            // set, or nothing when it is not.
            if(PartnerSettings.IsLogDebug())
                {
                sender.Config("LogLevel=2");
                sender.Config("LogOptions=Incoming, Outgoing, IncomingMessage, OutgoingMessage");
            } else
                {
                sender.Config("LogLevel=1");
                if(PartnerSettings.LogRequests())
                    {
                    sender.Config("LogOptions=Incoming, Outgoing");
                } else
                    {
                    sender.Config("LogOptions=");
                }
            }

            // Only the ENTSOG business profile (case-insensitive) sets a profile name here.
            if(FileUtils.EqualsIgnoreCase(PartnerSettings.BusinessProfile(), "ENTSOG"))
                {
                sender.SetProfileName("ENTSOG");
            }

            return sender;
        }

        /// <summary>
        /// Each sink callback from here on writes one tagged line to the operation log. The
        /// exceptions are NotifyMessage and NotifyFullRecord, which write nothing, and
        /// NotifyAttachment, which can also accept the server certificate.
        /// </summary>
        public void NotifyStatus(int statusCode, string description)
        {
            WriteLog(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new Object[]{
                "[Connected]: StatusCode: ",
                statusCode,
                " Description: ",
                description
            }, 391, 'Ǆ'));
        }

        public void NotifyWarning(int statusCode, string description)
        {
            WriteLog(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new Object[]{
                "[Disconnected]: StatusCode: ",
                statusCode,
                " Description: ",
                description
            }, 599, 'Ȕ'));
        }

        public void NotifyCode(int direction)
        {
            WriteLog(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("[EndTransfer]: Direction: ", (object)direction, 216, 213));
        }

        public void OnAllocate(int errorCode, string description)
        {
            WriteLog(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new Object[]{
                "[Error]: ErrorCode: ",
                errorCode,
                " Description: ",
                description
            }, 25, 'Z'));
        }

        public void NotifyMessage(string name, string value)
        {
        }

        public void OnNameChanged(string logType, string text)
        {
            WriteLog(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("[Log]: Type: ", logType, " Message: ", text, 'λ', 927));
        }

        public void OnFieldsWritten(string issuer, string serialNumber, string encryptionAlgorithm, string subjectKeyIdentifier)
        {
            WriteLog(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{
                "[RecipientInfo]: Issuer: ",
                issuer,
                " SerialNumber: ",
                serialNumber,
                " EncryptionAlgorithm: ",
                encryptionAlgorithm,
                " SubjectKeyIdentifier: ",
                subjectKeyIdentifier
            }, 420, 411));
        }

        public void NotifyFullRecord(string issuer, string serialNumber, string subject, string keyIdentifier, string algorithm, bool valid)
        {
        }

        public void OnValueSet(string issuer, string serialNumber, string subjectKeyIdentifier)
        {
            WriteLog(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{
                "[SignerCertInfo]: Issuer: ",
                issuer,
                " SerialNumber: ",
                serialNumber,
                " SubjectKeyIdentifier: ",
                subjectKeyIdentifier
            }, 746, 725));
        }

        /// <summary>
        /// Receives a one-element accept array for the SSL server certificate. When BuildSender saw
        /// "*", element 0 is set true; otherwise the incoming decision is left unchanged. The
        /// logged Accept value is the final decision.
        /// </summary>
        public void NotifyAttachment(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            if(acceptAnyServerCert[0])
                {
                accept[0]=true;
            }

            WriteLog(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
                "[SSLServerAuthentication]: CertSubject: ",
                certSubject,
                " CertIssuer: ",
                certIssuer,
                " Status: ",
                status,
                " Accept: ",
                accept[0]
            }, 100, '\''));
        }

        public void NotifyText(string status)
        {
            WriteLog(PathAndCryptoSupport.JoinPaths<string, string>("[SSLStatus]: Status: ", status, 658, 693));
        }

        public void NotifyIndex(int direction)
        {
            WriteLog(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("[StartTransfer]: Direction: ", (object)direction, 406, 411));
        }

        public void NotifyBlock(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            WriteLog(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new Object[]{
                "[Transfer]: Direction: ",
                direction,
                " BytesTransferred: ",
                bytesTransferred,
                " PercentDone : ",
                percentDone
            }, 4, 'G'));
        }

        /// <summary>
        /// Casts context to System.Web.HttpContext and returns its Server property. The integer
        /// arguments are not used, and any other type makes the cast yield null, so the property
        /// access throws NullReferenceException.
        /// </summary>
        internal static System.Web.HttpServerUtility i<T0>(T0 context, int key1, int key2) where T0 : class
        {
            return (context as System.Web.HttpContext).Server;
        }
    }
}
