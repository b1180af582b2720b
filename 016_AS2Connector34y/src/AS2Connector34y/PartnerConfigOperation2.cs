/*
 * Answers a request for one trading partner's stored settings: Info returns the operation's inputs
 * and outputs as a fixed rsb:info XML string, and Exec carries the request out. Exec first settles
 * the data directory, reusing DataDirectory when it is set and otherwise mapping the datadir input
 * and caching the result. It then connects a fresh SecureStoreClient using that directory and
 * orgname, and copies more than a hundred stored values onto the context's outputs. Certificate
 * and command values are resolved against the data directory, some folders are derived from
 * folders the client reports, and SSL protocols become an indexed list. Any failure is rethrown as
 * a protocol exception tagged GetPartner, and PushItem is reached only when every read has
 * succeeded.
 */
#region

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using MelmeTro;
#endregion

namespace AS2Connector34y
{
    /// <summary>
    /// Info publishes the parameter contract as text and Exec does the work. DataDirectory is
    /// inherited from PartnerContext, and Exec writes it back once resolved, so one instance keeps
    /// the first directory it found for every later Exec.
    /// </summary>
    public class PartnerConfigOperation2 : PartnerContext, RSBOperation
	{
        /// <summary>
        /// Reads and changes no state and returns the same text on every call, so it does not
        /// depend on Exec having run.
        /// </summary>
        public string Info()
        {
            // Of the inputs, datadir is bound to the tp_datadir source with an empty default,
            // orgname is the only one marked required, and conn carries only a description. The
            // output elements name keys that Exec writes with SetOutput. The desc text is
            // documentation only, because Exec never reads this string. The a2p namespace prefix
            // is declared once, at the top of the descriptor.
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
        /// <summary>
        /// Reads one partner's record through the store client and sets each value as an output on
        /// context. PushItem sits after the try block, so it runs only when the whole block
        /// completes.
        /// </summary>
        public void Exec(RSBContext context)
		{
			// Every step that touches the context or the store is inside this block, so any
			// exception from path mapping, connecting or reading leaves through the single
			// GetPartner wrapper below.
			try
			{
				// A directory already held by the instance takes precedence over the datadir input
				// of this request.
				string datadir = DataDirectory;

				// Both null and empty count as unset. If mapping ever yields an empty string, it
				// is cached as empty and therefore recomputed on the next call.
				if (datadir == null || datadir.Length == 0)
				{
					// The raw input is passed through MapPath before use, so the directory used
					// below is whatever path the context maps the datadir value to.
					datadir = context.MapPath(context.GetInput("datadir")); 
					// Caching here means later Exec calls on this instance skip the datadir input
					// and keep this directory, even if a request sends a different one.
					DataDirectory = datadir;
				}
				// Passed unchecked to ConnectStore and echoed back as the orgname output.
				string orgname = context.GetInput("orgname"); 

                // A new client is created on every Exec, so no store state carries over between
                // calls; only DataDirectory does.
                QuadeRix.SecureStoreClient connection = new QuadeRix.SecureStoreClient();

                // The data directory goes to the client before ConnectStore receives orgname.
                // Every ResolveStoreText and Read call below relies on the client after both calls
                // have run.
                connection.SetLabel(datadir);
                connection.ConnectStore(orgname);
				// Echoes the request value, so the caller gets back exactly the name it asked for,
				// not a value read from the store.
				context.SetOutput("orgname", orgname);

                // DefaultIfEmpty pairs the stored FriendlyName with orgname as its alternative.
                // For a partner saved with no friendly name, orgname is the value offered in its
                // place.
                context.SetOutput("friendlyname", QuadeRix.FileUtils.DefaultIfEmpty(connection.ResolveStoreText("FriendlyName"), orgname));

                context.SetOutput("as2identifier", connection.ResolveStoreText("AS2Identifier"));
                // The same pattern with a literal: the string AS2 is the alternative given for an
                // empty PartnerType.
                context.SetOutput("type", QuadeRix.FileUtils.DefaultIfEmpty(connection.ResolveStoreText("PartnerType"), "AS2"));
                context.SetOutput("url", connection.ResolveStoreText("Url"));

                // The directory outputs fall into groups. This one, diroutgoing and dirsent pair a
                // stored Dir value with a client Read value as the alternative. dirpending,
                // dirpendinginfo, dirdeleted and dirlogs come straight from Read calls and have no
                // stored override.
                context.SetOutput("dirincoming", QuadeRix.FileUtils.DefaultIfEmpty(connection.ResolveStoreText("DirIncoming"), connection.ReadVersion()));
                context.SetOutput("diroutgoing", QuadeRix.FileUtils.DefaultIfEmpty(connection.ResolveStoreText("DirOutgoing"), connection.ReadDescription()));
                context.SetOutput("dirpending", connection.ReadPath());
                context.SetOutput("dirpendinginfo", connection.ReadUri());
                // The two PendingInfo folders have no setting of their own. Each is derived from
                // the ReadUri folder plus a relative part starting with '../', so they are named
                // relative to that folder's parent.
                context.SetOutput("dirpendinginfosent", QuadeRix.FileUtils.CombineRelativePath(connection.ReadUri(), "../PendingInfoSent"));
                context.SetOutput("dirpendinginforeceived", QuadeRix.FileUtils.CombineRelativePath(connection.ReadUri(), 
                    "../PendingInfoReceived"));

                context.SetOutput("dirsent", QuadeRix.FileUtils.DefaultIfEmpty(connection.ResolveStoreText("DirSent"), connection.ReadHost()));
                context.SetOutput("dirdeleted", connection.ReadCode());
                context.SetOutput("dirlogs", connection.ReadName());
                // Locks and Restart are built the same way from ReadName, which is also the
                // dirlogs value, so a change in what ReadName returns moves all three folders.
                context.SetOutput("dirlocks", QuadeRix.FileUtils.CombineRelativePath(connection.ReadName(), "../Locks"));
                context.SetOutput("dirrestart", QuadeRix.FileUtils.CombineRelativePath(connection.ReadName(), "../Restart"));
                // From here on most values pass through as the stored text with no alternative. An
                // unset setting therefore reaches its output as whatever ResolveStoreText returns
                // for it.
                context.SetOutput("dirdecodetemp", connection.ResolveStoreText("DirDecodeTemp"));
                context.SetOutput("direncodetemp", connection.ResolveStoreText("DirEncodeTemp"));
                // Store keys and output names differ: OptionSign becomes signoutgoing and
                // RequireSign becomes signincoming. Renaming either side means keeping this
                // mapping in step with the keys listed in Info.
                context.SetOutput("signoutgoing", connection.ResolveStoreText("OptionSign"));
                context.SetOutput("encryptoutgoing", connection.ResolveStoreText("OptionEncrypt"));
                context.SetOutput("signincoming", connection.ResolveStoreText("RequireSign"));
                context.SetOutput("encryptincoming", connection.ResolveStoreText("RequireEncrypt"));
                context.SetOutput("compressoutgoing", connection.ResolveStoreText("OptionCompress"));
                context.SetOutput("connectiontimeout", connection.ResolveStoreText("ConnectionTimeout"));
                context.SetOutput("forcefipscompliance", connection.ResolveStoreText("ForceFIPSCompliance"));
                context.SetOutput("supportrestart", connection.ResolveStoreText("SupportRestart"));
                context.SetOutput("supportchunkedencoding", connection.ResolveStoreText("SupportChunkedEncoding"));
                context.SetOutput("logchunkedrequest", connection.ResolveStoreText("LogChunkedRequest"));

                context.SetOutput("safeinterval", connection.ResolveStoreText("SafeInterval"));
                context.SetOutput("httpsubject", connection.ResolveStoreText("HTTPSubject"));
                // The MDN settings are copied as stored text. The 60-second and 5-minute defaults
                // quoted in Info's descriptions are not applied here.
                context.SetOutput("requestmdn", connection.ResolveStoreText("RequestMDN"));
                context.SetOutput("reqmdnsigned", connection.ResolveStoreText("RequestMDNSigned"));
                context.SetOutput("reqmdnsync", connection.ResolveStoreText("RequestMDNSynchronous"));
                context.SetOutput("asyncmdntimeout", connection.ResolveStoreText("AsyncMDNTimeout"));
                context.SetOutput("asyncmdnresponsetimeout", connection.ResolveStoreText("AsyncMDNResponseTimeout"));
                context.SetOutput("reqsslmdn", connection.ResolveStoreText("RequestSSLMDN"));

                // Certificate file settings go through MiscHelpers.ResolvePath with the data
                // directory. The match pattern, password and subject outputs beside them are raw
                // text, so only the file-like values depend on datadir.
                context.SetOutput("encryptcert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("EncryptionCert")));
                context.SetOutput("encryptcertmatchpattern", connection.ResolveStoreText("EncryptionCertMatchPattern"));
                context.SetOutput("signcert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("SigningCert")));
                context.SetOutput("signcertmatchpattern", connection.ResolveStoreText("SignCertMatchPattern"));
                context.SetOutput("sslacceptcert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("SSLCert")));
                context.SetOutput("sslacceptcertmatchpattern", connection.ResolveStoreText("SSLCertMatchPattern"));
                context.SetOutput("sslclientcertfile", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("SSLClientCert")));
                context.SetOutput("sslclientcertpwd", connection.ResolveStoreText("SSLClientCertPassword"));
                context.SetOutput("sslclientcertsubject", connection.ResolveStoreText("SSLClientCertSubject"));

                context.SetOutput("usehttpauth", connection.ResolveStoreText("HTTPAuth"));
                context.SetOutput("httpauthtype", connection.ResolveStoreText("AuthScheme"));
                context.SetOutput("httpauthuser", connection.ResolveStoreText("HTTPUser"));
                context.SetOutput("httpauthpwd", connection.ResolveStoreText("HTTPPassword"));
                // The automation outputs come from AutomateSend and EmailOnFail, whose store names
                // do not match the output keys.
                context.SetOutput("automationenabled", connection.ResolveStoreText("AutomateSend"));
                context.SetOutput("retryinterval", connection.ResolveStoreText("RetryInterval"));
                context.SetOutput("maxattempts", connection.ResolveStoreText("MaxAttempts"));
                context.SetOutput("sendmailonautomationerror", connection.ResolveStoreText("EmailOnFail"));
                context.SetOutput("localas2identifier", connection.ResolveStoreText("LocalAS2Identifier"));
                context.SetOutput("alternatecert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("AlternateCert")));
                context.SetOutput("alternatecertsubject", connection.ResolveStoreText("AlternateCertSubject"));
                context.SetOutput("alternatecertpassword", connection.ResolveStoreText("AlternateCertPassword"));
                // Each hook command is combined with datadir through CombineRelativePath, while
                // its Args value stays raw text, so only the command location depends on the data
                // directory. The hooks use a different helper from the certificates, which go
                // through ResolvePath.
                context.SetOutput("cmdbeforesend", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("BeforeSend")));
                context.SetOutput("cmdbeforesendargs", connection.ResolveStoreText("BeforeSendArgs"));
                context.SetOutput("cmdaftersend", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("AfterSend")));
                context.SetOutput("cmdaftersendargs", connection.ResolveStoreText("AfterSendArgs"));
                context.SetOutput("cmdaftersendfailure", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("AfterSendFailure")));
                context.SetOutput("cmdaftersendfailureargs", connection.ResolveStoreText("AfterSendFailureArgs"));
                context.SetOutput("cmdafterrecv", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("AfterRecv")));
                context.SetOutput("cmdafterrecvargs", connection.ResolveStoreText("AfterRecvArgs"));
                context.SetOutput("cmdafterrecvfailure", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("AfterRecvFailure")));
                context.SetOutput("cmdafterrecvfailureargs", connection.ResolveStoreText("AfterRecvFailureArgs"));
                context.SetOutput("cmdafterasyncmdn", QuadeRix.FileUtils.CombineRelativePath(datadir, connection.ResolveStoreText("AfterAsyncMDN")));
                context.SetOutput("cmdafterasyncmdnargs", connection.ResolveStoreText("AfterAsyncMDNArgs"));
                context.SetOutput("cmdafterasyncmdnfailure", QuadeRix.FileUtils.CombineRelativePath(datadir, 
                    connection.ResolveStoreText("AfterAsyncMDNFailure")));
                context.SetOutput("cmdafterasyncmdnfailureargs", connection.ResolveStoreText("AfterAsyncMDNFailureArgs"));

                context.SetOutput("encryptionalgorithm", connection.ResolveStoreText("EncryptionAlgorithm"));
                context.SetOutput("signaturealgorithm", connection.ResolveStoreText("SignatureAlgorithm"));
                context.SetOutput("sendfilenameincontenttype", connection.ResolveStoreText("SendFilenameInContentType"));
                context.SetOutput("as2version", connection.ResolveStoreText("AS2Version"));
                context.SetOutput("mdnoptions", connection.ResolveStoreText("MDNOptions"));
                context.SetOutput("messageid", connection.ResolveStoreText("MessageID"));
                context.SetOutput("decodequotedprintable", connection.ResolveStoreText("DecodeQuotedPrintable"));
                context.SetOutput("asyncmdntimeout", connection.ResolveStoreText("AsyncMDNTimeout"));
                context.SetOutput("recursesubdirectories", connection.ResolveStoreText("RecurseSubdirectories"));
                context.SetOutput("insitutestcase", connection.ResolveStoreText("InsituTestCase"));
                context.SetOutput("parsefdaextensions", connection.ResolveStoreText("ParseFDAExtensions"));
                context.SetOutput("sslenabledciphersuites", connection.ResolveStoreText("SSLEnabledCipherSuites"));
                // The store value is fetched twice, once for this emptiness test and once for the
                // split, and the list below matches the test only when both calls return the same
                // text.
                if (!QuadeRix.FileUtils.IsNullOrEmpty(connection.ResolveStoreText("SSLEnabledProtocols")))
                {
	                // Splits the stored text on commas. The true argument is passed to
	                // SplitByString unchanged.
	                string[] sslprots = QuadeRix.FileUtils.SplitByString(connection.ResolveStoreText("SSLEnabledProtocols"), true, ",");
	                for(int sslprotindex = 0; sslprotindex < sslprots.Length; sslprotindex++)
	                {
	                    // The third argument is the position in the list, so the entries become
	                    // indexed values of one sslenabledprotocols output, the key declared with
	                    // a trailing # in Info. A stored 'TLSv1.2,TLSv1.3' gives index 0 = TLSv1.2
	                    // and index 1 = TLSv1.3.
	                    context.SetOutput("sslenabledprotocols", sslprots[sslprotindex], sslprotindex);
	                }
                }
                else
                {
                    // With nothing stored, a partner is reported with this two-item list, TLSv1.1
                    // at index 0 and TLSv1.2 at index 1, rather than with no protocols.
                    context.SetOutput("sslenabledprotocols", "TLSv1.1", 0);
                    context.SetOutput("sslenabledprotocols", "TLSv1.2", 1);
                }
                
                // The FTP block maps store keys such as RemoteHost, RemotePort, Upload, Download
                // and Delete to ftp-prefixed outputs. The hook-like keys that follow, AfterConnect
                // through AfterGet, are raw text and, unlike the cmd outputs above, are not
                // combined with datadir.
                context.SetOutput("ftpremotehost", connection.ResolveStoreText("RemoteHost"));
				context.SetOutput("ftpport", connection.ResolveStoreText("RemotePort"));
				context.SetOutput("ftpuser", connection.ResolveStoreText("FTPUser"));
                context.SetOutput("ftppassword", connection.ResolveStoreText("FTPPassword"));
				context.SetOutput("ftpuploadfiles", connection.ResolveStoreText("Upload"));
				context.SetOutput("ftpuploaddir", connection.ResolveStoreText("RemotePathUpload"));
				context.SetOutput("ftpoverwritelocal", connection.ResolveStoreText("OverwriteDownload"));
				context.SetOutput("ftpdownloadfiles", connection.ResolveStoreText("Download"));
				context.SetOutput("ftpdownloaddir", connection.ResolveStoreText("RemotePathDownload"));
				context.SetOutput("ftpdownloadfilemask", connection.ResolveStoreText("DownloadFileMask"));
				context.SetOutput("ftpdeldownloaded", connection.ResolveStoreText("Delete"));
				context.SetOutput("ftppollinginterval", connection.ResolveStoreText("PollInterval"));
				context.SetOutput("lastpoll", connection.ResolveStoreText("LastPoll"));
				context.SetOutput("localfilescheme", connection.ResolveStoreText("LocalFileScheme"));
				context.SetOutput("afterconnect", connection.ResolveStoreText("AfterConnect"));
				context.SetOutput("beforeput", connection.ResolveStoreText("BeforePut"));
				context.SetOutput("afterput", connection.ResolveStoreText("AfterPut"));
				context.SetOutput("beforeget", connection.ResolveStoreText("BeforeGet"));
				context.SetOutput("afterget", connection.ResolveStoreText("AfterGet"));
                // The temp extension and temp path settings are copied raw, with no resolving
                // against datadir.
                context.SetOutput("tempdownloadextension", connection.ResolveStoreText("TempDownloadExtension"));
                context.SetOutput("tempdownloadpath", connection.ResolveStoreText("TempDownloadPath"));
                context.SetOutput("tempextension", connection.ResolveStoreText("TempExtension"));
				context.SetOutput("temppath", connection.ResolveStoreText("TempPath"));

                context.SetOutput("syncdownloadmodel", connection.ResolveStoreText("SyncDownloadModel"));
                context.SetOutput("syncuploadmodel", connection.ResolveStoreText("SyncUploadModel"));

				// SSLMode is reported as ftpssltype. In this group of FTP SSL flags, the server
				// certificate is the only value resolved against datadir.
				context.SetOutput("ftpssltype", connection.ResolveStoreText("SSLMode"));
				context.SetOutput("ftpsslservercert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("SSLServerCert")));
				context.SetOutput("usesimpledirlist", connection.ResolveStoreText("UseSimpleDirList"));
				context.SetOutput("useprotwhenimplicit", connection.ResolveStoreText("UseProtWhenImplicit"));
				context.SetOutput("usecleardatachannel", connection.ResolveStoreText("UseClearDataChannel"));
                context.SetOutput("useclearchannel", connection.ResolveStoreText("UseClearChannel"));
                context.SetOutput("useoldauthssl", connection.ResolveStoreText("UseOldAuthSSL"));
                context.SetOutput("useepsv", connection.ResolveStoreText("UseEPSV"));
                context.SetOutput("useremotehostaddressforpassive", connection.ResolveStoreText("UseRemoteHostAddressForPassive"));
                context.SetOutput("reusesslsessionindi", connection.ResolveStoreText("ReuseSSLSessionInDI"));
                context.SetOutput("active", connection.ResolveStoreText("Active"));
                context.SetOutput("portrange", connection.ResolveStoreText("PortRange"));
                context.SetOutput("activemodeportaddress", connection.ResolveStoreText("ActiveModePORTAddress"));
                context.SetOutput("usefswitch", connection.ResolveStoreText("UseFSwitch"));
				context.SetOutput("uploadsingletransmission", connection.ResolveStoreText("UploadSingleTransmission"));
				context.SetOutput("reusepisslsessionindi", connection.ResolveStoreText("ReusePISSLSessionInDI"));
				context.SetOutput("authmode", connection.ResolveStoreText("AuthMode"));
				// The SSH client certificate and the server host key are file-like values resolved
				// against datadir, while the SSH password and algorithm lists stay raw text.
				context.SetOutput("sshclientcert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("SSHClientCert")));
				context.SetOutput("sshclientcertpassword", connection.ResolveStoreText("SSHClientCertPassword"));
				context.SetOutput("serverhostkey", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("ServerHostKey")));
				context.SetOutput("sshmacalgorithms", connection.ResolveStoreText("SSHMacAlgorithms"));
                context.SetOutput("sshencryptionalgorithms", connection.ResolveStoreText("SSHEncryptionAlgorithms"));
                context.SetOutput("deletelocaldirectories", connection.ResolveStoreText("DeleteLocalDirectories"));
				context.SetOutput("logsshpackets", connection.ResolveStoreText("LogSSHPackets"));
				// The OFTP identity codes and passwords, for both the alternate and the server
				// side, are copied as stored text.
				context.SetOutput("alternatessidcode", connection.ResolveStoreText("AlternateSSIDCode"));
                context.SetOutput("alternatesfidcode", connection.ResolveStoreText("AlternateSFIDCode"));
				context.SetOutput("alternatepassword", connection.ResolveStoreText("AlternatePassword"));
                context.SetOutput("serverssidcode", connection.ResolveStoreText("ServerSSIDCode"));
                context.SetOutput("serversfidcode", connection.ResolveStoreText("ServerSFIDCode"));
				context.SetOutput("serverpassword", connection.ResolveStoreText("ServerPassword"));
                context.SetOutput("oftpversion", connection.ResolveStoreText("OFTPVersion"));
                context.SetOutput("usessl", connection.ResolveStoreText("UseSSL"));
                context.SetOutput("secureauthentication", connection.ResolveStoreText("SecureAuthentication"));
                context.SetOutput("signedreceipt", connection.ResolveStoreText("SignedReceipt"));
                context.SetOutput("virtualfileformat", connection.ResolveStoreText("VirtualFileFormat"));
                context.SetOutput("serverdownloadfiles", connection.ResolveStoreText("ServerDownloadFiles")); 
                context.SetOutput("serveruploadfiles", connection.ResolveStoreText("ServerUploadFiles"));
                // The OFTP certificates follow the certificate rule: each certificate path goes
                // through ResolvePath and each match pattern stays raw.
                context.SetOutput("authchallengecert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("AuthChallengeCert")));
                context.SetOutput("authchallengecertmatchpattern", connection.ResolveStoreText("AuthChallengeCertMatchPattern"));
                context.SetOutput("receiptsigncert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("ReceiptSignCert")));
                context.SetOutput("receiptsigncertmatchpattern", connection.ResolveStoreText("ReceiptSignCertMatchPattern"));
                context.SetOutput("rollovercert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("RolloverCert")));
                context.SetOutput("rolloververifycert", MiscHelpers.ResolvePath(datadir, connection.ResolveStoreText("RolloverVerifyCert")));
                context.SetOutput("routingpartner", connection.ResolveStoreText("RoutingPartner"));
                context.SetOutput("maxrecordsize", connection.ResolveStoreText("MaxRecordSize"));
                context.SetOutput("encryptionalgorithm", connection.ResolveStoreText("EncryptionAlgorithm"));
                context.SetOutput("filedescriptionmap", connection.ResolveStoreText("FileDescriptionMap"));
                context.SetOutput("virtualfilenamemap", connection.ResolveStoreText("VirtualFilenameMap"));
                context.SetOutput("enforceprotocolversion", connection.ResolveStoreText("EnforceProtocolVersion"));
                // This is the last output. Anything added after it inside the try is still covered
                // by the GetPartner wrapping and still runs before PushItem.
                context.SetOutput("connecttoreceive", connection.ResolveStoreText("ConnectToReceive"));
            }
            catch (Exception ex)
            {
                // Only the name GetPartner and the text from ExceptionMessage(ex) are passed to
                // CreateProtocolException; ex itself is not handed on. The throw replaces the
                // original exception for the caller.
                throw MiscHelpers.CreateProtocolException("GetPartner", QuadeRix.FileUtils.ExceptionMessage(ex));
            }
            // Reached only after every SetOutput above has run. When any step throws, control
            // leaves through the catch and this call is skipped.
            context.PushItem();

		}

        /// <summary>
        /// Wraps an RSBContext in a reference type, so every holder of the same instance sees one
        /// shared Context field, and that field is null until it is assigned.
        /// </summary>
        internal sealed class ContextHolder
        {
            internal RSBContext Context;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order these fields as it chooses, so the struct has no
        /// fixed memory layout and cannot be marshaled to native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct PartnerState
        {
            /// <summary>
            /// As a value type, each assignment or by-value pass copies all nine fields, so an
            /// update such as Index or Count made on a copy does not reach the original unless it
            /// is passed by ref or stored back. A default instance has zero counts, false flags and
            /// null references.
            /// </summary>
            internal int Index;
            internal QuadeRix.UntypedList Record;
            internal QuadeRix.CharBuffer Cursor;
            internal QuadeRix.CharBuffer Entry;
            internal string Path;
            internal int Count;
            internal bool IsActive;
            internal bool IsReady;
            internal string Label;
        }
	}
}
