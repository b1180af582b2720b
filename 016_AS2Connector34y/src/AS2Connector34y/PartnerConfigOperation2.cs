#region

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using MelmeTro;
#endregion

namespace AS2Connector34y
{
    public class PartnerConfigOperation2 : PartnerContext, RSBOperation
	{
        public string Info()
        {
            return "<rsb:info desc='Gets the configuration information for a trading partner'>" +
                   "<ns prefix='a2p' name='http://www.connector.example/ns?As2profileOps/v1/'/>" +
                   "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>" +
                   "<input name='conn' desc='The connection string' />" +
                   "<input name='orgname' desc='The organization Name.' required='true'/>" +
                   "<output name='orgname' desc='The organization Name.' />" +
                   "<output name='friendlyname' desc='The friendly name'/>" +
                   "<output name='as2identifier' desc='The AS2 Identifier'/>" +
                   "<output name='type' desc='Partner type'/>" +
                   "<output name='url' desc='Partner URL'/>" +
                   "<output name='dirincoming' desc='Directory for incoming files'/>" +
                   "<output name='diroutgoing' desc='Directory for outgoing files'/>" +
                   "<output name='dirpending' desc='Directory for files pending a delivery receipt'/>" +
                   "<output name='dirpendinginfo' desc='Directory for files pending info'/>" +
                   "<output name='dirpendinginfosent' desc='Directory for files pending info'/>" +
                   "<output name='dirpendinginforeceived' desc='Directory for files pending info'/>" +
                   "<output name='dirsent' desc='Directory for sent files'/>" +
                   "<output name='dirdeleted' desc='Directory for deleted files'/>" +
                   "<output name='dirlogs' desc='Directory for log files'/>" +
                   "<output name='dirlocks' desc='Directory for lock files'/>" +
                   "<output name='dirrestart' desc='Directory for restart files'/>" +
                   "<output name='dirdecodetemp' desc='Directory for temp decode incoming files.'/>" +
                   "<output name='direncodetemp' desc='Directory for temp encode outgoing files.'/>" +
                   "<output name='signoutgoing' desc='If true, outgoing messages are signed'/>" +
                   "<output name='encryptoutgoing' desc='If true, outgoing messages are encrypted'/>" +
                   "<output name='signincoming' desc='If true, incoming messages must be signed'/>" +
                   "<output name='encryptincoming' desc='If true, incoming messages must be encrypted'/>" +
                   "<output name='compressoutgoing' desc='If true, outgoing messages are compressed'/>" +
                   "<output name='connectiontimeout' desc='Connection Timeout in seconds'/>" +
                   "<output name='forcefipscompliance' desc='If true, force FIPS compliance'/>" +
                   "<output name='supportrestart' desc='If true, the partner will support the restart feature of AS2.'/>" +
                   "<output name='supportchunkedencoding' desc='If true, the partner will support the chunked transfer " +
                   "encoding feature of AS2.'/>" +
                   "<output name='logchunkedrequest' desc='If true, the partner will log the chunked transfer of the " +
                   "AS2 request.'/>" +
                   "<output name='safeinterval' desc='The safe interval for sending or uploading, in seconds'/>" +
                   "<output name='httpsubject' desc='The Subject header to include for outgoing messages.'/>" +
                   "<output name='requestmdn' desc='If true, request an MDN receipt'/>" +
                   "<output name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>" +
                   "<output name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>" +
                   "<output name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this " +
                   "value is set to 60 seconds.'/>" +
                   "<output name='asyncmdnresponsetimeout' desc='The timeout for waiting for asynchronous MDN " +
                   "receipts. By default, this value is set to 5 minutes.'/>" +
                   "<output name='reqsslmdn' desc='Use the AsyncMDNSSLURL'/>" +
                   "<output name='encryptcert' desc='Encryption certificate'/>" +
                   "<output name='signcert' desc='Signing certificate'/>" +
                   "<output name='sslacceptcert' desc='The SSL certificate accept mode. Supported values are * (Accepts " +
                   "all certificates), TRUSTED (Accepts certificates trusted by the server machine), " +
                   "[Certificate Filename] and [Certificate Base64 Encoded String].' />" +
                   "<output name='sslclientcertfile' desc='Path to PFX file containing the certificate'/>" +
                   "<output name='sslclientcertpwd' desc='Password for client cert'/>" +
                   "<output name='sslclientcertsubject' desc='Subject for client cert'/>" +
                   "<output name='usehttpauth' desc='If true, use HTTP authentication'/>" +
                   "<output name='httpauthtype' desc='HTTP authentication type (basic, digest)'/>" +
                   "<output name='httpauthuser' desc='HTTP authentication user name'/>" +
                   "<output name='httpauthpwd' desc='HTTP authentication password'/>" +
                   "<output name='automationenabled' desc='If true, enable automation'/>" +
                   "<output name='retryinterval' desc='The retry interval, in minutes'/>" +
                   "<output name='maxattempts' desc='Maximum number of retries'/>" +
                   "<output name='sendmailonautomationerror' desc='If true, send an email to administration if an " +
                   "error is encountered during automation'/>" +
                   "<output name='localas2identifier' desc='Local as2 identifier'/>" +
                   "<output name='alternatecert' desc='Alternate cert'/>" +
                   "<output name='alternatecertsubject' desc='Alternate cert subject'/>" +
                   "<output name='alternatecertpassword' desc='Alternate cert password'/>" +
                   "<output name='cmdbeforesend' desc='Command to execute before send'/>" +
                   "<output name='cmdbeforesendargs' desc='Arguments to before-send command'/>" +
                   "<output name='cmdaftersend' desc='Command to execute after send'/>" +
                   "<output name='cmdaftersendargs' desc='Arguments to after-send command'/>" +
                   "<output name='cmdaftersendfailure' desc='Command to execute after send failure'/>" +
                   "<output name='cmdaftersendfailureargs' desc='Arguments to after-send failure command'/>" +
                   "<output name='cmdafterrecv' desc='Command to execute after receive'/>" +
                   "<output name='cmdafterrecvargs' desc='Arguments to after-receive command'/>" +
                   "<output name='cmdafterrecvfailure' desc='Command to execute after receive failure'/>" +
                   "<output name='cmdafterrecvfailureargs' desc='Arguments to after-receive failure command'/>" +
                   "<output name='cmdafterasyncmdn' desc='Command to execute after receive asynchronous MDN'/>" +
                   "<output name='cmdafterasyncmdnargs' desc='Arguments to after-receive-async-mdn command'/>" +
                   "<output name='cmdafterasyncmdnfailure' desc='Command to execute after receive asynchronous MDN " +
                   "failure'/>" +
                   "<output name='cmdafterasyncmdnfailureargs' desc='Arguments to after-receive-async-mdn failure " +
                   "command'/>" +
                   "<output name='encryptionalgorithm' desc='The encryption algorithm.'/>" +
                   "<output name='signaturealgorithm' desc='The signature algorithm.'/>" +
                   "<output name='sendfilenameincontenttype' desc='Send file name in content type.'/>" +
                   "<output name='allowsslv2protocol' desc='Allows the application to use use SSL2 protocol.' />" +
                   "<output name='as2version' desc='The version of AS2.'/>" +
                   "<output name='mdnoptions' desc='The option of MDN.'/>" +
                   "<output name='messageid' desc='The message id.'/>" +
                   "<output name='decodequotedprintable' desc='Decode quoted printable.'/>" +
                   "<output name='insitutestcase' desc='Insitu test case file.'/>" +
                   "<output name='parsefdaextensions' desc='The FDA requires additional headers which allow for specific " +
                   "processing in their data centers.  When setting this option to true, the file name placed in " +
                   "the outgoing folder should have the FDA Center and FDA Submission type as the first two " +
                   "parts of the name separated by periods.  For example, the file name " +
                   "CDRH.Adverse_Events.myfile.tar.gz will be sent with the FDA required headers " +
                   "X-Cyclone-Metadata-FdaCenter: CDRH and X-Cyclone-Metadata-FdaSubmissionType: " +
                   "Adverse_Events, and the file name will be myfile.tar.gz.' />" +
                   "<output name='sslenabledciphersuites' desc='A list of supported cipher suites for SSL.' />" +
                   "<output name='sslenabledprotocols#' desc='SSL protocols that are enabled when connecting to your " +
                   "trading partner.' />" +
                   "<output name='ftpremotehost' desc='FTP remote host name'/>" +
                   "<output name='ftpport' desc='FTP remote Port'/>" +
                   "<output name='ftpuser' desc='FTP user name'/>" +
                   "<output name='ftppassword' desc='FTP password'/>" +
                   "<output name='ftpuploadfiles' desc='If true, upload files from the outgoing dir to the remote server'/>" +
                   "<output name='ftpuploaddir' desc='Folder where files in the outgoing dir should be uploaded'/>" +
                   "<output name='ftpoverwriteremote' desc='If true, overwrite remote files'/>" +
                   "<output name='ftpdownloadfiles' desc='If true, download files from the remote server to the incoming " +
                   "directory'/>" +
                   "<output name='ftpdownloaddir' desc='Path to the download folder on the remote server'/>" +
                   "<output name='ftpdownloadfilemask' desc='File mask for downloaded files from the remote server.'/>" +
                   "<output name='ftpdeldownloaded' desc='If true, delete downloaded files'/>" +
                   "<output name='ftppollinginterval' desc='FTP Polling interval (minutes)'/>" +
                   "<output name='uploadsingletransmission' desc='Whether to logoff after uploading a file.'/>" +
                   "<output name='lastpoll' desc='FTP last poll'/>" +
                   "<output name='localfilescheme' desc='FTP local file scheme'/>" +
                   "<output name='logsshpackets' desc='Whether nor not to log SSH packet information.'/>" +
                   "<output name='reusesslsessionindi' desc='Whether the SSL session will be reused for the DI connection.'/>" +
                   "<output name='reusepisslsessionindi' desc='Whether the PI SSL session will be reused for the DI " +
                   "connection.'/>" +
                   "<output name='authchallengecert' desc='Certificate used for the OFTP authentication challenge.'/>" +
                   "<output name='signcert' desc='OFTP data verification certificate.'/>" +
                   "<output name='receiptsigncert' desc='OFTP receipt verification certificate.'/>" +
                   "<output name='rollovercert' desc='OFTP rollover certificate.'/>" +
                   "<output name='routingpartner' desc='The partner via routing gateway'. />" +
                   "<output name='filedescription' desc='The file description.' />" +
                   "<output name=syncdownloadmodel desc='The model download sync processing.'/>" +
                   "<output name=syncuploadmodel desc='The model upload sync processing.'/>" +
                   "</rsb:info>";
        }
        public void Exec(RSBContext context)
		{
			try
			{
				string datadir = DataDirectory;

				if (datadir == null || datadir.Length == 0)
				{
					datadir = context.MapPath(context.GetInput("datadir")); 
					DataDirectory = datadir;
				}
				string orgname = context.GetInput("orgname"); 

                As2ConfigClient connection = new As2ConfigClient();

                connection.SetCertificate(datadir);
                connection.SetMdnUrl(orgname);
				context.SetOutput("orgname", orgname);

                context.SetOutput("friendlyname", FileHelper.DefaultIfEmpty(connection.GetMdn("FriendlyName"), orgname));

                context.SetOutput("as2identifier", connection.GetMdn("AS2Identifier"));
                context.SetOutput("type", FileHelper.DefaultIfEmpty(connection.GetMdn("PartnerType"), "AS2"));
                context.SetOutput("url", connection.GetMdn("Url"));

                context.SetOutput("dirincoming", FileHelper.DefaultIfEmpty(connection.GetMdn("DirIncoming"), connection.GetMessageId()));
                context.SetOutput("diroutgoing", FileHelper.DefaultIfEmpty(connection.GetMdn("DirOutgoing"), connection.GetFileName()));
                context.SetOutput("dirpending", connection.GetRecipient());
                context.SetOutput("dirpendinginfo", connection.GetSender());
                context.SetOutput("dirpendinginfosent", FileHelper.CombinePath(connection.GetSender(), "../PendingInfoSent"));
                context.SetOutput("dirpendinginforeceived", FileHelper.CombinePath(connection.GetSender(), 
                    "../PendingInfoReceived"));

                context.SetOutput("dirsent", FileHelper.DefaultIfEmpty(connection.GetMdn("DirSent"), connection.GetPayload()));
                context.SetOutput("dirdeleted", connection.GetSubject());
                context.SetOutput("dirlogs", connection.GetHash());
                context.SetOutput("dirlocks", FileHelper.CombinePath(connection.GetHash(), "../Locks"));
                context.SetOutput("dirrestart", FileHelper.CombinePath(connection.GetHash(), "../Restart"));
                context.SetOutput("dirdecodetemp", connection.GetMdn("DirDecodeTemp"));
                context.SetOutput("direncodetemp", connection.GetMdn("DirEncodeTemp"));
                context.SetOutput("signoutgoing", connection.GetMdn("OptionSign"));
                context.SetOutput("encryptoutgoing", connection.GetMdn("OptionEncrypt"));
                context.SetOutput("signincoming", connection.GetMdn("RequireSign"));
                context.SetOutput("encryptincoming", connection.GetMdn("RequireEncrypt"));
                context.SetOutput("compressoutgoing", connection.GetMdn("OptionCompress"));
                context.SetOutput("connectiontimeout", connection.GetMdn("ConnectionTimeout"));
                context.SetOutput("forcefipscompliance", connection.GetMdn("ForceFIPSCompliance"));
                context.SetOutput("supportrestart", connection.GetMdn("SupportRestart"));
                context.SetOutput("supportchunkedencoding", connection.GetMdn("SupportChunkedEncoding"));
                context.SetOutput("logchunkedrequest", connection.GetMdn("LogChunkedRequest"));

                context.SetOutput("safeinterval", connection.GetMdn("SafeInterval"));
                context.SetOutput("httpsubject", connection.GetMdn("HTTPSubject"));
                context.SetOutput("requestmdn", connection.GetMdn("RequestMDN"));
                context.SetOutput("reqmdnsigned", connection.GetMdn("RequestMDNSigned"));
                context.SetOutput("reqmdnsync", connection.GetMdn("RequestMDNSynchronous"));
                context.SetOutput("asyncmdntimeout", connection.GetMdn("AsyncMDNTimeout"));
                context.SetOutput("asyncmdnresponsetimeout", connection.GetMdn("AsyncMDNResponseTimeout"));
                context.SetOutput("reqsslmdn", connection.GetMdn("RequestSSLMDN"));

                context.SetOutput("encryptcert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("EncryptionCert")));
                context.SetOutput("encryptcertmatchpattern", connection.GetMdn("EncryptionCertMatchPattern"));
                context.SetOutput("signcert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("SigningCert")));
                context.SetOutput("signcertmatchpattern", connection.GetMdn("SignCertMatchPattern"));
                context.SetOutput("sslacceptcert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("SSLCert")));
                context.SetOutput("sslacceptcertmatchpattern", connection.GetMdn("SSLCertMatchPattern"));
                context.SetOutput("sslclientcertfile", MiscHelpers.ResolvePath(datadir, connection.GetMdn("SSLClientCert")));
                context.SetOutput("sslclientcertpwd", connection.GetMdn("SSLClientCertPassword"));
                context.SetOutput("sslclientcertsubject", connection.GetMdn("SSLClientCertSubject"));

                context.SetOutput("usehttpauth", connection.GetMdn("HTTPAuth"));
                context.SetOutput("httpauthtype", connection.GetMdn("AuthScheme"));
                context.SetOutput("httpauthuser", connection.GetMdn("HTTPUser"));
                context.SetOutput("httpauthpwd", connection.GetMdn("HTTPPassword"));
                context.SetOutput("automationenabled", connection.GetMdn("AutomateSend"));
                context.SetOutput("retryinterval", connection.GetMdn("RetryInterval"));
                context.SetOutput("maxattempts", connection.GetMdn("MaxAttempts"));
                context.SetOutput("sendmailonautomationerror", connection.GetMdn("EmailOnFail"));
                context.SetOutput("localas2identifier", connection.GetMdn("LocalAS2Identifier"));
                context.SetOutput("alternatecert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("AlternateCert")));
                context.SetOutput("alternatecertsubject", connection.GetMdn("AlternateCertSubject"));
                context.SetOutput("alternatecertpassword", connection.GetMdn("AlternateCertPassword"));
                context.SetOutput("cmdbeforesend", FileHelper.CombinePath(datadir, connection.GetMdn("BeforeSend")));
                context.SetOutput("cmdbeforesendargs", connection.GetMdn("BeforeSendArgs"));
                context.SetOutput("cmdaftersend", FileHelper.CombinePath(datadir, connection.GetMdn("AfterSend")));
                context.SetOutput("cmdaftersendargs", connection.GetMdn("AfterSendArgs"));
                context.SetOutput("cmdaftersendfailure", FileHelper.CombinePath(datadir, connection.GetMdn("AfterSendFailure")));
                context.SetOutput("cmdaftersendfailureargs", connection.GetMdn("AfterSendFailureArgs"));
                context.SetOutput("cmdafterrecv", FileHelper.CombinePath(datadir, connection.GetMdn("AfterRecv")));
                context.SetOutput("cmdafterrecvargs", connection.GetMdn("AfterRecvArgs"));
                context.SetOutput("cmdafterrecvfailure", FileHelper.CombinePath(datadir, connection.GetMdn("AfterRecvFailure")));
                context.SetOutput("cmdafterrecvfailureargs", connection.GetMdn("AfterRecvFailureArgs"));
                context.SetOutput("cmdafterasyncmdn", FileHelper.CombinePath(datadir, connection.GetMdn("AfterAsyncMDN")));
                context.SetOutput("cmdafterasyncmdnargs", connection.GetMdn("AfterAsyncMDNArgs"));
                context.SetOutput("cmdafterasyncmdnfailure", FileHelper.CombinePath(datadir, 
                    connection.GetMdn("AfterAsyncMDNFailure")));
                context.SetOutput("cmdafterasyncmdnfailureargs", connection.GetMdn("AfterAsyncMDNFailureArgs"));

                context.SetOutput("encryptionalgorithm", connection.GetMdn("EncryptionAlgorithm"));
                context.SetOutput("signaturealgorithm", connection.GetMdn("SignatureAlgorithm"));
                context.SetOutput("sendfilenameincontenttype", connection.GetMdn("SendFilenameInContentType"));
                context.SetOutput("as2version", connection.GetMdn("AS2Version"));
                context.SetOutput("mdnoptions", connection.GetMdn("MDNOptions"));
                context.SetOutput("messageid", connection.GetMdn("MessageID"));
                context.SetOutput("decodequotedprintable", connection.GetMdn("DecodeQuotedPrintable"));
                context.SetOutput("asyncmdntimeout", connection.GetMdn("AsyncMDNTimeout"));
                context.SetOutput("recursesubdirectories", connection.GetMdn("RecurseSubdirectories"));
                context.SetOutput("insitutestcase", connection.GetMdn("InsituTestCase"));
                context.SetOutput("parsefdaextensions", connection.GetMdn("ParseFDAExtensions"));
                context.SetOutput("sslenabledciphersuites", connection.GetMdn("SSLEnabledCipherSuites"));
                if (!FileHelper.IsEmpty(connection.GetMdn("SSLEnabledProtocols")))
                {
	                string[] sslprots = FileHelper.Split(connection.GetMdn("SSLEnabledProtocols"), true, ",");
	                for(int sslprotindex = 0; sslprotindex < sslprots.Length; sslprotindex++)
	                {
	                    context.SetOutput("sslenabledprotocols", sslprots[sslprotindex], sslprotindex);
	                }
                }
                else
                {
                    context.SetOutput("sslenabledprotocols", "TLSv1.0", 0);
                }
                
                context.SetOutput("ftpremotehost", connection.GetMdn("RemoteHost"));
				context.SetOutput("ftpport", connection.GetMdn("RemotePort"));
				context.SetOutput("ftpuser", connection.GetMdn("FTPUser"));
                context.SetOutput("ftppassword", connection.GetMdn("FTPPassword"));
				context.SetOutput("ftpuploadfiles", connection.GetMdn("Upload"));
				context.SetOutput("ftpuploaddir", connection.GetMdn("RemotePathUpload"));
				context.SetOutput("ftpoverwritelocal", connection.GetMdn("OverwriteDownload"));
				context.SetOutput("ftpdownloadfiles", connection.GetMdn("Download"));
				context.SetOutput("ftpdownloaddir", connection.GetMdn("RemotePathDownload"));
				context.SetOutput("ftpdownloadfilemask", connection.GetMdn("DownloadFileMask"));
				context.SetOutput("ftpdeldownloaded", connection.GetMdn("Delete"));
				context.SetOutput("ftppollinginterval", connection.GetMdn("PollInterval"));
				context.SetOutput("lastpoll", connection.GetMdn("LastPoll"));
				context.SetOutput("localfilescheme", connection.GetMdn("LocalFileScheme"));
				context.SetOutput("afterconnect", connection.GetMdn("AfterConnect"));
				context.SetOutput("beforeput", connection.GetMdn("BeforePut"));
				context.SetOutput("afterput", connection.GetMdn("AfterPut"));
				context.SetOutput("beforeget", connection.GetMdn("BeforeGet"));
				context.SetOutput("afterget", connection.GetMdn("AfterGet"));
                context.SetOutput("tempdownloadextension", connection.GetMdn("TempDownloadExtension"));
                context.SetOutput("tempdownloadpath", connection.GetMdn("TempDownloadPath"));
                context.SetOutput("tempextension", connection.GetMdn("TempExtension"));
				context.SetOutput("temppath", connection.GetMdn("TempPath"));

                context.SetOutput("syncdownloadmodel", connection.GetMdn("SyncDownloadModel"));
                context.SetOutput("syncuploadmodel", connection.GetMdn("SyncUploadModel"));

				context.SetOutput("ftpssltype", connection.GetMdn("SSLMode"));
				context.SetOutput("ftpsslservercert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("SSLServerCert")));
				context.SetOutput("usesimpledirlist", connection.GetMdn("UseSimpleDirList"));
				context.SetOutput("useprotwhenimplicit", connection.GetMdn("UseProtWhenImplicit"));
				context.SetOutput("usecleardatachannel", connection.GetMdn("UseClearDataChannel"));
                context.SetOutput("useclearchannel", connection.GetMdn("UseClearChannel"));
                context.SetOutput("useoldauthssl", connection.GetMdn("UseOldAuthSSL"));
                context.SetOutput("useepsv", connection.GetMdn("UseEPSV"));
                context.SetOutput("useremotehostaddressforpassive", connection.GetMdn("UseRemoteHostAddressForPassive"));
                context.SetOutput("reusesslsessionindi", connection.GetMdn("ReuseSSLSessionInDI"));
                context.SetOutput("active", connection.GetMdn("Active"));
                context.SetOutput("portrange", connection.GetMdn("PortRange"));
                context.SetOutput("activemodeportaddress", connection.GetMdn("ActiveModePORTAddress"));
                context.SetOutput("usefswitch", connection.GetMdn("UseFSwitch"));
				context.SetOutput("uploadsingletransmission", connection.GetMdn("UploadSingleTransmission"));
				context.SetOutput("reusepisslsessionindi", connection.GetMdn("ReusePISSLSessionInDI"));
				context.SetOutput("authmode", connection.GetMdn("AuthMode"));
				context.SetOutput("sshclientcert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("SSHClientCert")));
				context.SetOutput("sshclientcertpassword", connection.GetMdn("SSHClientCertPassword"));
				context.SetOutput("serverhostkey", MiscHelpers.ResolvePath(datadir, connection.GetMdn("ServerHostKey")));
				context.SetOutput("sshmacalgorithms", connection.GetMdn("SSHMacAlgorithms"));
                context.SetOutput("sshencryptionalgorithms", connection.GetMdn("SSHEncryptionAlgorithms"));
                context.SetOutput("deletelocaldirectories", connection.GetMdn("DeleteLocalDirectories"));
				context.SetOutput("logsshpackets", connection.GetMdn("LogSSHPackets"));
				context.SetOutput("alternatessidcode", connection.GetMdn("AlternateSSIDCode"));
                context.SetOutput("alternatesfidcode", connection.GetMdn("AlternateSFIDCode"));
				context.SetOutput("alternatepassword", connection.GetMdn("AlternatePassword"));
                context.SetOutput("serverssidcode", connection.GetMdn("ServerSSIDCode"));
                context.SetOutput("serversfidcode", connection.GetMdn("ServerSFIDCode"));
				context.SetOutput("serverpassword", connection.GetMdn("ServerPassword"));
                context.SetOutput("oftpversion", connection.GetMdn("OFTPVersion"));
                context.SetOutput("usessl", connection.GetMdn("UseSSL"));
                context.SetOutput("secureauthentication", connection.GetMdn("SecureAuthentication"));
                context.SetOutput("signedreceipt", connection.GetMdn("SignedReceipt"));
                context.SetOutput("virtualfileformat", connection.GetMdn("VirtualFileFormat"));
                context.SetOutput("serverdownloadfiles", connection.GetMdn("ServerDownloadFiles")); 
                context.SetOutput("serveruploadfiles", connection.GetMdn("ServerUploadFiles"));
                context.SetOutput("authchallengecert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("AuthChallengeCert")));
                context.SetOutput("authchallengecertmatchpattern", connection.GetMdn("AuthChallengeCertMatchPattern"));
                context.SetOutput("receiptsigncert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("ReceiptSignCert")));
                context.SetOutput("receiptsigncertmatchpattern", connection.GetMdn("ReceiptSignCertMatchPattern"));
                context.SetOutput("rollovercert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("RolloverCert")));
                context.SetOutput("rolloververifycert", MiscHelpers.ResolvePath(datadir, connection.GetMdn("RolloverVerifyCert")));
                context.SetOutput("routingpartner", connection.GetMdn("RoutingPartner"));
                context.SetOutput("maxrecordsize", connection.GetMdn("MaxRecordSize"));
                context.SetOutput("encryptionalgorithm", connection.GetMdn("EncryptionAlgorithm"));
                context.SetOutput("filedescriptionmap", connection.GetMdn("FileDescriptionMap"));
                context.SetOutput("virtualfilenamemap", connection.GetMdn("VirtualFilenameMap"));
                context.SetOutput("enforceprotocolversion", connection.GetMdn("EnforceProtocolVersion"));
                context.SetOutput("connecttoreceive", connection.GetMdn("ConnectToReceive"));
            }
            catch (Exception ex)
            {
                throw MiscHelpers.CreateProtocolException("GetPartner", FileHelper.GetErrorMessage(ex));
            }
            context.PushItem();

		}

        internal sealed class ContextHolder
        {
            internal RSBContext Context;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PartnerState
        {
            internal int Index;
            internal SegmentArrayList Record;
            internal CharBuffer Cursor;
            internal CharBuffer Entry;
            internal string Path;
            internal int Count;
            internal bool IsActive;
            internal bool IsReady;
            internal string Label;
        }
	}
}
