namespace SFTPConnector10U
{
using System;
using System.Windows.Forms;
using MelmeTro;
using System.Web;


public class PartnerConfigOperation: PathHelper, RSBOperation
{
    public string Info()
    {
		return "<rsb:info desc='Gets the configuration information for a trading partner'>"
                + "<ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/>"
                + "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>"
				+ "<input name='conn' desc='The connection string' />"
                + "<input name='orgname' desc='The organization Name.' required='true'/>"
				+ "<output name='orgname' desc='The organization Name.' />"
				+ "<output name='friendlyname' desc='The friendly name'/>"
				+ "<output name='as2identifier' desc='The AS2 Identifier'/>"
				+ "<output name='type' desc='Partner type'/>"
				+ "<output name='url' desc='Partner URL'/>"
				+ "<output name='dirincoming' desc='Directory for incoming files'/>"
				+ "<output name='diroutgoing' desc='Directory for outgoing files'/>"
				+ "<output name='dirpending' desc='Directory for files pending a delivery receipt'/>"
				+ "<output name='dirpendinginfo' desc='Directory for files pending info'/>"
				+ "<output name='dirpendinginfosent' desc='Directory for files pending info'/>"
				+ "<output name='dirpendinginforeceived' desc='Directory for files pending info'/>"
				+ "<output name='dirsent' desc='Directory for sent files'/>"
				+ "<output name='dirdeleted' desc='Directory for deleted files'/>"
				+ "<output name='dirlogs' desc='Directory for log files'/>"
				+ "<output name='dirlocks' desc='Directory for lock files'/>"
				+ "<output name='dirrestart' desc='Directory for restart files'/>"
				+ "<output name='dirdecodetemp' desc='Directory for temp decode incoming files.'/>"
				+ "<output name='direncodetemp' desc='Directory for temp encode outgoing files.'/>"
				+ "<output name='signoutgoing' desc='If true, outgoing messages are signed'/>"
				+ "<output name='encryptoutgoing' desc='If true, outgoing messages are encrypted'/>"
				+ "<output name='signincoming' desc='If true, incoming messages must be signed'/>"
				+ "<output name='encryptincoming' desc='If true, incoming messages must be encrypted'/>"
				+ "<output name='compressoutgoing' desc='If true, outgoing messages are compressed'/>"
				+ "<output name='connectiontimeout' desc='Connection Timeout in seconds'/>"
				+ "<output name='forcefipscompliance' desc='If true, force FIPS compliance'/>"
				+ "<output name='supportrestart' desc='If true, the partner will support the restart feature of AS2.'/>"
				+ "<output name='supportchunkedencoding' desc='If true, the partner will support the chunked transfer encoding feature of AS2.'/>"
				+ "<output name='logchunkedrequest' desc='If true, the partner will log the chunked transfer of the AS2 request.'/>"
				+ "<output name='safeinterval' desc='The safe interval for sending or uploading, in seconds'/>"
                + "<output name='httpsubject' desc='The Subject header to include for outgoing messages.'/>"				
				+ "<output name='requestmdn' desc='If true, request an MDN receipt'/>"
				+ "<output name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>"
				+ "<output name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>"
				+ "<output name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this value is set to 60 seconds.'/>"
				+ "<output name='asyncmdnresponsetimeout' desc='The timeout for waiting for asynchronous MDN receipts. By default, this value is set to 5 minutes.'/>"
				+ "<output name='reqsslmdn' desc='Use the AsyncMDNSSLURL'/>"
				+ "<output name='encryptcert' desc='Encryption certificate'/>"
				+ "<output name='signcert' desc='Signing certificate'/>"
				+ "<output name='sslacceptcert' desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />"
				+ "<output name='sslclientcertfile' desc='Path to PFX file containing the certificate'/>"
				+ "<output name='sslclientcertpwd' desc='Password for client cert'/>"
				+ "<output name='sslclientcertsubject' desc='Subject for client cert'/>"
				+ "<output name='usehttpauth' desc='If true, use HTTP authentication'/>"
				+ "<output name='httpauthtype' desc='HTTP authentication type (basic, digest)'/>"
				+ "<output name='httpauthuser' desc='HTTP authentication user name'/>"
				+ "<output name='httpauthpwd' desc='HTTP authentication password'/>"
				+ "<output name='automationenabled' desc='If true, enable automation'/>"
				+ "<output name='retryinterval' desc='The retry interval, in minutes'/>"
				+ "<output name='maxattempts' desc='Maximum number of retries'/>"
				+ "<output name='sendmailonautomationerror' desc='If true, send an email to administration if an error is encountered during automation'/>"
				+ "<output name='localas2identifier' desc='Local as2 identifier'/>"
				+ "<output name='alternatecert' desc='Alternate cert'/>"
				+ "<output name='alternatecertsubject' desc='Alternate cert subject'/>"
				+ "<output name='alternatecertpassword' desc='Alternate cert password'/>"
				+ "<output name='cmdbeforesend' desc='Command to execute before send'/>"
				+ "<output name='cmdbeforesendargs' desc='Arguments to before-send command'/>"
				+ "<output name='cmdaftersend' desc='Command to execute after send'/>"
				+ "<output name='cmdaftersendargs' desc='Arguments to after-send command'/>"
				+ "<output name='cmdaftersendfailure' desc='Command to execute after send failure'/>"
				+ "<output name='cmdaftersendfailureargs' desc='Arguments to after-send failure command'/>"
				+ "<output name='cmdafterrecv' desc='Command to execute after receive'/>"
				+ "<output name='cmdafterrecvargs' desc='Arguments to after-receive command'/>"
				+ "<output name='cmdafterrecvfailure' desc='Command to execute after receive failure'/>"
				+ "<output name='cmdafterrecvfailureargs' desc='Arguments to after-receive failure command'/>"
				+ "<output name='cmdafterasyncmdn' desc='Command to execute after receive asynchronous MDN'/>"
				+ "<output name='cmdafterasyncmdnargs' desc='Arguments to after-receive-async-mdn command'/>"
				+ "<output name='cmdafterasyncmdnfailure' desc='Command to execute after receive asynchronous MDN failure'/>"
				+ "<output name='cmdafterasyncmdnfailureargs' desc='Arguments to after-receive-async-mdn failure command'/>"
				+ "<output name='encryptionalgorithm' desc='The encryption algorithm.'/>"
				+ "<output name='signaturealgorithm' desc='The signature algorithm.'/>"
				+ "<output name='sendfilenameincontenttype' desc='Send file name in content type.'/>"
				+ "<output name='allowsslv2protocol' desc='Allows the application to use use SSL2 protocol.' />"
				+ "<output name='as2version' desc='The version of AS2.'/>"
				+ "<output name='mdnoptions' desc='The option of MDN.'/>"
				+ "<output name='messageid' desc='The message id.'/>"
				+ "<output name='decodequotedprintable' desc='Decode quoted printable.'/>"
				+ "<output name='insitutestcase' desc='Insitu test case file.'/>"
				+ "<output name='parsefdaextensions' desc='The FDA requires additional headers which allow for specific processing in their data centers.  When setting this option to true, the file name placed in the outgoing folder should have the FDA Center and FDA Submission type as the first two parts of the name separated by periods.  For example, the file name CDRH.Adverse_Events.myfile.tar.gz will be sent with the FDA required headers X-Cyclone-Metadata-FdaCenter: CDRH and X-Cyclone-Metadata-FdaSubmissionType: Adverse_Events, and the file name will be myfile.tar.gz.' />"
				+ "<output name='sslenabledciphersuites' desc='A list of supported cipher suites for SSL.' />"
				+ "<output name='sslenabledprotocols#' desc='SSL protocols that are enabled when connecting to your trading partner.' />"
                //FTP properties
				+ "<output name='ftpremotehost' desc='FTP remote host name'/>"
				+ "<output name='ftpport' desc='FTP remote Port'/>"
				+ "<output name='ftpuser' desc='FTP user name'/>"
				+ "<output name='ftppassword' desc='FTP password'/>"
				+ "<output name='ftpuploadfiles' desc='If true, upload files from the outgoing dir to the remote server'/>"
				+ "<output name='ftpuploaddir' desc='Folder where files in the outgoing dir should be uploaded'/>"
				+ "<output name='ftpoverwriteremote' desc='If true, overwrite remote files'/>"
				+ "<output name='ftpdownloadfiles' desc='If true, download files from the remote server to the incoming directory'/>"
				+ "<output name='ftpdownloaddir' desc='Path to the download folder on the remote server'/>"
				+ "<output name='ftpdownloadfilemask' desc='File mask for downloaded files from the remote server.'/>"
				+ "<output name='ftpdeldownloaded' desc='If true, delete downloaded files'/>"
				+ "<output name='ftppollinginterval' desc='FTP Polling interval (minutes)'/>"
				+ "<output name='uploadsingletransmission' desc='Whether to logoff after uploading a file.'/>"
                + "<output name='lastpoll' desc='FTP last poll'/>"
                + "<output name='localfilescheme' desc='FTP local file scheme'/>"
                + "<output name='logsshpackets' desc='Whether nor not to log SSH packet information.'/>"
                + "<output name='reusesslsessionindi' desc='Whether the SSL session will be reused for the DI connection.'/>"
                + "<output name='reusepisslsessionindi' desc='Whether the PI SSL session will be reused for the DI connection.'/>"
                + "<output name='authchallengecert' desc='Certificate used for the OFTP authentication challenge.'/>"
                + "<output name='signcert' desc='OFTP data verification certificate.'/>"
                + "<output name='receiptsigncert' desc='OFTP receipt verification certificate.'/>"
				+ "<output name='rollovercert' desc='OFTP rollover certificate.'/>"
				+ "<output name='routingpartner' desc='The partner via routing gateway'. />"
				+ "<output name='filedescription' desc='The file description.' />"
				+ "<output name=syncdownloadmodel desc='The model download sync processing.'/>"
				+ "<output name=syncuploadmodel desc='The model upload sync processing.'/>"
		
				+ "</rsb:info>";
    }
     
    public void Exec(MelmeTro.RSBContext ctx)
    {
			try
			{
				if (Path == null || Path == "")
				{
					Path = ctx.MapPath(ctx.GetInput("datadir"));
				}
				
				string orgname = ctx.GetInput("orgname");

				
				DataFileHandle settings = new DataFileHandle();
				settings.SetDataDir(Path);
                settings.SetOrgName(orgname);
							
				
				ctx.SetOutput("orgname", orgname);
				ctx.SetOutput("friendlyname", ConfigHelpers.DefaultIfEmpty(settings.Get("FriendlyName"), orgname));

				
				ctx.SetOutput("as2identifier", settings.Get("AS2Identifier"));
				ctx.SetOutput("type", ConfigHelpers.DefaultIfEmpty(settings.Get("PartnerType"), "AS2"));
				ctx.SetOutput("url", settings.Get("Url"));

				ctx.SetOutput("dirincoming", ConfigHelpers.DefaultIfEmpty(settings.Get("DirIncoming"), settings.ReceiveFolder()));
				ctx.SetOutput("diroutgoing", ConfigHelpers.DefaultIfEmpty(settings.Get("DirOutgoing"), settings.OutgoingFolder()));
				ctx.SetOutput("dirpending", settings.DirPending());
				ctx.SetOutput("dirpendinginfo", settings.DirPendingInfo());
				ctx.SetOutput("dirpendinginfosent", ConfigHelpers.FormatUrl(settings.DirPendingInfo(), "../PendingInfoSent"));
				ctx.SetOutput("dirpendinginforeceived", ConfigHelpers.FormatUrl(settings.DirPendingInfo(), "../PendingInfoReceived"));
				ctx.SetOutput("dirsent", ConfigHelpers.DefaultIfEmpty(settings.Get("DirSent"), settings.ArchiveFolder()));
                ctx.SetOutput("dirdeleted", settings.DirDeleted());
                ctx.SetOutput("dirlogs", settings.DirLogs());
				ctx.SetOutput("dirlocks", ConfigHelpers.FormatUrl(settings.DirLogs(), "../Locks"));
				ctx.SetOutput("dirrestart", ConfigHelpers.FormatUrl(settings.DirLogs(), "../Restart"));
                ctx.SetOutput("dirdecodetemp", settings.Get("DirDecodeTemp"));
                ctx.SetOutput("direncodetemp", settings.Get("DirEncodeTemp"));
				ctx.SetOutput("signoutgoing", settings.Get("OptionSign"));
				ctx.SetOutput("encryptoutgoing", settings.Get("OptionEncrypt"));
				ctx.SetOutput("signincoming", settings.Get("RequireSign"));
				ctx.SetOutput("encryptincoming", settings.Get("RequireEncrypt"));
				ctx.SetOutput("compressoutgoing", settings.Get("OptionCompress"));				
				ctx.SetOutput("connectiontimeout", settings.Get("ConnectionTimeout"));
                ctx.SetOutput("forcefipscompliance", settings.Get("ForceFIPSCompliance"));								
				ctx.SetOutput("supportrestart", settings.Get("SupportRestart"));
				ctx.SetOutput("supportchunkedencoding", settings.Get("SupportChunkedEncoding"));
				ctx.SetOutput("logchunkedrequest", settings.Get("LogChunkedRequest"));
				ctx.SetOutput("safeinterval", settings.Get("SafeInterval"));

				ctx.SetOutput("httpsubject", settings.Get("HTTPSubject"));

				ctx.SetOutput("requestmdn", settings.Get("RequestMDN"));
				ctx.SetOutput("reqmdnsigned", settings.Get("RequestMDNSigned"));
				ctx.SetOutput("reqmdnsync", settings.Get("RequestMDNSynchronous"));
				ctx.SetOutput("asyncmdntimeout", settings.Get("AsyncMDNTimeout"));
				ctx.SetOutput("asyncmdnresponsetimeout", settings.Get("AsyncMDNResponseTimeout"));
				ctx.SetOutput("reqsslmdn", settings.Get("RequestSSLMDN"));

				ctx.SetOutput("encryptcert", As2Helpers.ResolveCertificate(Path, settings.Get("EncryptionCert")));
				ctx.SetOutput("encryptcertmatchpattern", settings.Get("EncryptionCertMatchPattern"));
				ctx.SetOutput("signcert", As2Helpers.ResolveCertificate(Path, settings.Get("SigningCert")));
				ctx.SetOutput("signcertmatchpattern", settings.Get("SignCertMatchPattern"));
				ctx.SetOutput("sslacceptcert", As2Helpers.ResolveCertificate(Path, settings.Get("SSLCert")));
				ctx.SetOutput("sslacceptcertmatchpattern", settings.Get("SSLCertMatchPattern"));
				ctx.SetOutput("sslclientcertfile", As2Helpers.ResolveCertificate(Path, settings.Get("SSLClientCert")));
				ctx.SetOutput("sslclientcertpwd", settings.Get("SSLClientCertPassword"));
				ctx.SetOutput("sslclientcertsubject", settings.Get("SSLClientCertSubject"));
				ctx.SetOutput("usehttpauth", settings.Get("HTTPAuth"));
				ctx.SetOutput("httpauthtype", settings.Get("AuthScheme"));
				ctx.SetOutput("httpauthuser", settings.Get("HTTPUser"));
				ctx.SetOutput("httpauthpwd", settings.Get("HTTPPassword"));

				ctx.SetOutput("automationenabled", settings.Get("AutomateSend"));
				ctx.SetOutput("retryinterval", settings.Get("RetryInterval"));
				ctx.SetOutput("maxattempts", settings.Get("MaxAttempts"));
				ctx.SetOutput("sendmailonautomationerror", settings.Get("EmailOnFail"));

				ctx.SetOutput("localas2identifier", settings.Get("LocalAS2Identifier"));
				ctx.SetOutput("alternatecert", As2Helpers.ResolveCertificate(Path, settings.Get("AlternateCert")));
				ctx.SetOutput("alternatecertsubject", settings.Get("AlternateCertSubject"));
				ctx.SetOutput("alternatecertpassword", settings.Get("AlternateCertPassword"));

				//commands
				ctx.SetOutput("cmdbeforesend", ConfigHelpers.FormatUrl(Path, settings.Get("BeforeSend")));
				ctx.SetOutput("cmdbeforesendargs", settings.Get("BeforeSendArgs"));
				ctx.SetOutput("cmdaftersend", ConfigHelpers.FormatUrl(Path, settings.Get("AfterSend")));
				ctx.SetOutput("cmdaftersendargs", settings.Get("AfterSendArgs"));
				ctx.SetOutput("cmdaftersendfailure", ConfigHelpers.FormatUrl(Path, settings.Get("AfterSendFailure")));
				ctx.SetOutput("cmdaftersendfailureargs", settings.Get("AfterSendFailureArgs"));
				ctx.SetOutput("cmdafterrecv", ConfigHelpers.FormatUrl(Path, settings.Get("AfterRecv")));
				ctx.SetOutput("cmdafterrecvargs", settings.Get("AfterRecvArgs"));
				ctx.SetOutput("cmdafterrecvfailure", ConfigHelpers.FormatUrl(Path, settings.Get("AfterRecvFailure")));
				ctx.SetOutput("cmdafterrecvfailureargs", settings.Get("AfterRecvFailureArgs"));
				ctx.SetOutput("cmdafterasyncmdn", ConfigHelpers.FormatUrl(Path, settings.Get("AfterAsyncMDN")));
				ctx.SetOutput("cmdafterasyncmdnargs", settings.Get("AfterAsyncMDNArgs"));
				ctx.SetOutput("cmdafterasyncmdnfailure", ConfigHelpers.FormatUrl(Path, settings.Get("AfterAsyncMDNFailure")));
				ctx.SetOutput("cmdafterasyncmdnfailureargs", settings.Get("AfterAsyncMDNFailureArgs"));

				ctx.SetOutput("encryptionalgorithm", settings.Get("EncryptionAlgorithm"));
				ctx.SetOutput("signaturealgorithm", settings.Get("SignatureAlgorithm"));
				ctx.SetOutput("sendfilenameincontenttype", settings.Get("SendFilenameInContentType"));

				ctx.SetOutput("as2version", settings.Get("AS2Version"));
				ctx.SetOutput("mdnoptions", settings.Get("MDNOptions"));
				ctx.SetOutput("messageid", settings.Get("MessageID"));
				ctx.SetOutput("decodequotedprintable", settings.Get("DecodeQuotedPrintable"));
				ctx.SetOutput("asyncmdntimeout", settings.Get("AsyncMDNTimeout"));
                ctx.SetOutput("recursesubdirectories", settings.Get("RecurseSubdirectories"));
                                
				ctx.SetOutput("insitutestcase", settings.Get("InsituTestCase"));

                ctx.SetOutput("parsefdaextensions", settings.Get("ParseFDAExtensions"));
                ctx.SetOutput("sslenabledciphersuites", settings.Get("SSLEnabledCipherSuites"));

                if (!ConfigHelpers.IsNullOrEmpty(settings.Get("SSLEnabledProtocols")))
                {
                    Object[] protocols =  ConfigHelpers.split(settings.Get("SSLEnabledProtocols"), true, ",");

                    for (int i = 0; i < ((string[])protocols).Length; i++)
				    {
				        ctx.SetOutput("sslenabledprotocols", ((String[])protocols)[i], i);
				    }
                }
                else
                {
                    ctx.SetOutput("sslenabledprotocols", "TLSv1.0", 0);
                }




				//FTP properties
				ctx.SetOutput("ftpremotehost", settings.Get("RemoteHost"));
				ctx.SetOutput("ftpport", settings.Get("RemotePort"));
				ctx.SetOutput("ftpuser", settings.Get("FTPUser"));
				ctx.SetOutput("ftppassword", settings.Get("FTPPassword"));
				ctx.SetOutput("ftpuploadfiles", settings.Get("Upload"));
				ctx.SetOutput("ftpuploaddir", settings.Get("RemotePathUpload"));
				ctx.SetOutput("ftpoverwritelocal", settings.Get("OverwriteDownload"));
				ctx.SetOutput("ftpdownloadfiles", settings.Get("Download"));
				ctx.SetOutput("ftpdownloaddir", settings.Get("RemotePathDownload"));
				ctx.SetOutput("ftpdownloadfilemask", settings.Get("DownloadFileMask"));
				ctx.SetOutput("ftpdeldownloaded", settings.Get("Delete"));
				ctx.SetOutput("ftppollinginterval", settings.Get("PollInterval"));
                
				ctx.SetOutput("lastpoll", settings.Get("LastPoll"));
                ctx.SetOutput("localfilescheme", settings.Get("LocalFileScheme"));
                ctx.SetOutput("afterconnect", settings.Get("AfterConnect"));
                ctx.SetOutput("beforeput", settings.Get("BeforePut"));
                ctx.SetOutput("afterput", settings.Get("AfterPut"));
                ctx.SetOutput("beforeget", settings.Get("BeforeGet"));
                ctx.SetOutput("afterget", settings.Get("AfterGet"));
                ctx.SetOutput("tempdownloadextension", settings.Get("TempDownloadExtension"));
                ctx.SetOutput("tempdownloadpath", settings.Get("TempDownloadPath"));
                ctx.SetOutput("tempextension", settings.Get("TempExtension"));
                ctx.SetOutput("temppath", settings.Get("TempPath"));
				ctx.SetOutput("syncdownloadmodel", settings.Get("SyncDownloadModel"));
				ctx.SetOutput("syncuploadmodel", settings.Get("SyncUploadModel"));
                ctx.SetOutput("ftpssltype", settings.Get("SSLMode"));
                ctx.SetOutput("ftpsslservercert", As2Helpers.ResolveCertificate(Path, settings.Get("SSLServerCert")));
                ctx.SetOutput("usesimpledirlist", settings.Get("UseSimpleDirList"));
                ctx.SetOutput("useprotwhenimplicit", settings.Get("UseProtWhenImplicit"));
                ctx.SetOutput("usecleardatachannel", settings.Get("UseClearDataChannel"));
                ctx.SetOutput("useclearchannel", settings.Get("UseClearChannel"));
                ctx.SetOutput("useoldauthssl", settings.Get(""));
                ctx.SetOutput("useepsv", settings.Get("UseEPSV"));
                ctx.SetOutput("useremotehostaddressforpassive", settings.Get("UseRemoteHostAddressForPassive"));
                ctx.SetOutput("reusesslsessionindi", settings.Get("ReuseSSLSessionInDI"));
                ctx.SetOutput("active", settings.Get("Active"));
                ctx.SetOutput("portrange", settings.Get("PortRange"));
                ctx.SetOutput("activemodeportaddress", settings.Get("ActiveModePORTAddress"));
                ctx.SetOutput("usefswitch", settings.Get("UseFSwitch"));
                ctx.SetOutput("uploadsingletransmission", settings.Get("UploadSingleTransmission"));
                ctx.SetOutput("reusepisslsessionindi", settings.Get("ReusePISSLSessionInDI"));
                ctx.SetOutput("authmode", settings.Get("AuthMode"));

				//sftp properties
				ctx.SetOutput("sshclientcert", As2Helpers.ResolveCertificate(Path, settings.Get("SSHClientCert")));
                ctx.SetOutput("sshclientcertpassword", settings.Get("SSHClientCertPassword"));
                ctx.SetOutput("serverhostkey", As2Helpers.ResolveCertificate(Path, settings.Get("ServerHostKey")));
                ctx.SetOutput("sshmacalgorithms", settings.Get("SSHMacAlgorithms"));
                ctx.SetOutput("sshencryptionalgorithms", settings.Get("SSHEncryptionAlgorithms"));
                ctx.SetOutput("deletelocaldirectories", settings.Get("DeleteLocalDirectories"));
                ctx.SetOutput("logsshpackets", settings.Get("LogSSHPackets"));

				//oftp properties
				ctx.SetOutput("alternatessidcode", settings.Get("AlternateSSIDCode"));
				ctx.SetOutput("alternatesfidcode", settings.Get("AlternateSFIDCode"));
				ctx.SetOutput("alternatepassword", settings.Get("AlternatePassword"));
				
				ctx.SetOutput("serverssidcode", settings.Get("ServerSSIDCode"));
				ctx.SetOutput("serversfidcode", settings.Get("ServerSFIDCode"));
				ctx.SetOutput("serverpassword", settings.Get("ServerPassword"));
				ctx.SetOutput("oftpversion", settings.Get("OFTPVersion"));
				ctx.SetOutput("usessl", settings.Get("UseSSL"));
				ctx.SetOutput("secureauthentication", settings.Get("SecureAuthentication"));
				ctx.SetOutput("signedreceipt", settings.Get("SignedReceipt"));
				ctx.SetOutput("virtualfileformat", settings.Get("VirtualFileFormat"));
				ctx.SetOutput("serverdownloadfiles", settings.Get("ServerDownloadFiles"));
				ctx.SetOutput("serveruploadfiles", settings.Get("ServerUploadFiles"));
				ctx.SetOutput("authchallengecert", As2Helpers.ResolveCertificate(Path, settings.Get("AuthChallengeCert")));
				ctx.SetOutput("authchallengecertmatchpattern", settings.Get("AuthChallengeCertMatchPattern"));
				ctx.SetOutput("receiptsigncert", As2Helpers.ResolveCertificate(Path, settings.Get("ReceiptSignCert")));
				ctx.SetOutput("receiptsigncertmatchpattern", settings.Get("ReceiptSignCertMatchPattern"));
				ctx.SetOutput("rollovercert", As2Helpers.ResolveCertificate(Path, settings.Get("RolloverCert")));
				ctx.SetOutput("rolloververifycert", As2Helpers.ResolveCertificate(Path, settings.Get("RolloverVerifyCert")));

				ctx.SetOutput("routingpartner", settings.Get("RoutingPartner"));
				ctx.SetOutput("maxrecordsize", settings.Get("MaxRecordSize"));
                ctx.SetOutput("encryptionalgorithm", settings.Get("EncryptionAlgorithm"));
				ctx.SetOutput("filedescriptionmap", settings.Get("FileDescriptionMap"));
                ctx.SetOutput("virtualfilenamemap", settings.Get("VirtualFilenameMap")); 
                //OFTPConnector properties
                ctx.SetOutput("enforceprotocolversion", settings.Get("EnforceProtocolVersion"));
                ctx.SetOutput("connecttoreceive", settings.Get("ConnectToReceive"));
				

            }
            catch (Exception e)
            {
				throw As2Helpers.CreateError("GetPartner", ConfigHelpers.ParseDotNetExceptionMessage(e));
            }

            ctx.PushItem(); //always ensure this last!
	
    }
}
}
