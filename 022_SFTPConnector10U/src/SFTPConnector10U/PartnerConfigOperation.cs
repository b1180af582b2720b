/*
 * Reports one trading partner's stored configuration. Info returns a fixed descriptor of the
 * accepted inputs and the advertised outputs, and Exec produces those outputs. Exec first settles
 * the inherited Path, keeping an existing value or else mapping the datadir input. It then loads a
 * QuadeRix.ProfileManager from that Path, selects the partner by orgname and copies settings onto
 * ctx outputs one key at a time. Most values pass through unchanged; certificate settings go
 * through As2Helpers.ResolveCertificate and command paths through ConfigHelpers.FormatUrl, both
 * against Path, and a few directories get defaults. Any failure becomes a GetPartner error, and
 * only a successful run reaches ctx.PushItem.
 */
namespace SFTPConnector10U
{
using System;
using System.Windows.Forms;
using MelmeTro;
using System.Web;


/// <summary>
/// Path, used throughout Exec, is not declared in this class and is inherited; Exec both reads it
/// and may assign it, so a value set by one call stays on the instance for the next.
/// </summary>
public class PartnerConfigOperation: PathHelper, RSBOperation
{
    /// <summary>
    /// Returns the same literal descriptor on every call and reads no state; of the inputs it
    /// declares, Exec reads datadir (sourced from tp_datadir) and orgname, the one marked required.
    /// </summary>
    public string Info()
    {
		// Output names such as friendlyname and dirincoming are the same keys Exec writes through
		// ctx.SetOutput, so renaming one side without the other breaks the match between what is
		// advertised and what is produced.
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
     
    /// <summary>
    /// Outputs are written one after another, so when a later step throws, the earlier SetOutput
    /// calls have already been made on ctx before the error propagates.
    /// </summary>
    public void Exec(MelmeTro.RSBContext ctx)
    {
			// Everything from Path resolution to the last output sits inside this block, so an
			// exception from any helper or settings read is turned into a single GetPartner error
			// below.
			try
			{
				// Only a null or empty Path is replaced; a Path already set on this instance, for
				// example by an earlier Exec, is kept, and the datadir input is then not read at
				// all.
				if (Path == null || Path == "")
				{
					// ctx.MapPath turns the datadir input into the directory used for the profile
					// load and for resolving certificates and commands further down.
					Path = ctx.MapPath(ctx.GetInput("datadir"));
				}
				
				// Info marks orgname as required, but Exec does not check it; the value selects
				// the partner and is echoed back unchanged as the orgname output.
				string orgname = ctx.GetInput("orgname");

				
				// One ProfileManager instance, constructed with null and this operation, serves
				// every read in this method.
				QuadeRix.ProfileManager settings = new QuadeRix.ProfileManager(null, this);
				// Loading from Path happens before SetPartnerName and before any GetSetting or
				// Get...Profile call, and every later read goes through this same settings object.
				settings.GetConfigValue(Path);
                settings.SetPartnerName(orgname);
							
				
				// This output is the raw input, not a value read from the profile.
				ctx.SetOutput("orgname", orgname);
				// The stored FriendlyName is passed first, and orgname second as the
				// DefaultIfEmpty default.
				ctx.SetOutput("friendlyname", ConfigHelpers.DefaultIfEmpty(settings.GetSetting("FriendlyName"), orgname));

				
				// The AS2 identifier and URL have no default and are forwarded exactly as
				// GetSetting returns them.
				ctx.SetOutput("as2identifier", settings.GetSetting("AS2Identifier"));
				// A partner without a PartnerType setting is given the literal "AS2" as the
				// DefaultIfEmpty default.
				ctx.SetOutput("type", ConfigHelpers.DefaultIfEmpty(settings.GetSetting("PartnerType"), "AS2"));
				ctx.SetOutput("url", settings.GetSetting("Url"));

				// Incoming and outgoing directories prefer a stored DirIncoming or DirOutgoing and
				// use the profile's own incoming or outgoing directory as the default.
				ctx.SetOutput("dirincoming", ConfigHelpers.DefaultIfEmpty(settings.GetSetting("DirIncoming"), settings.GetIncomingProfile()));
				ctx.SetOutput("diroutgoing", ConfigHelpers.DefaultIfEmpty(settings.GetSetting("DirOutgoing"), settings.GetOutgoingProfile()));
				// Pending and pending-info directories come straight from the profile; no stored
				// setting overrides them here.
				ctx.SetOutput("dirpending", settings.GetPendingProfile());
				ctx.SetOutput("dirpendinginfo", settings.GetPendingInfo());
				// The relative part begins with "..", so once it is resolved against the
				// pending-info directory it names a sibling PendingInfoSent folder rather than a
				// subfolder; the next line does the same for PendingInfoReceived.
				ctx.SetOutput("dirpendinginfosent", ConfigHelpers.FormatUrl(settings.GetPendingInfo(), "../PendingInfoSent"));
				ctx.SetOutput("dirpendinginforeceived", ConfigHelpers.FormatUrl(settings.GetPendingInfo(), "../PendingInfoReceived"));
				ctx.SetOutput("dirsent", ConfigHelpers.DefaultIfEmpty(settings.GetSetting("DirSent"), settings.GetHostName()));
                ctx.SetOutput("dirdeleted", settings.GetTimeout());
                // GetLogsProfile is read three times: once as the logs directory and twice as the
                // base for the sibling Locks and Restart folders.
                ctx.SetOutput("dirlogs", settings.GetLogsProfile());
				ctx.SetOutput("dirlocks", ConfigHelpers.FormatUrl(settings.GetLogsProfile(), "../Locks"));
				ctx.SetOutput("dirrestart", ConfigHelpers.FormatUrl(settings.GetLogsProfile(), "../Restart"));
                // Temporary decode and encode directories are forwarded as stored, with no
                // default.
                ctx.SetOutput("dirdecodetemp", settings.GetSetting("DirDecodeTemp"));
                ctx.SetOutput("direncodetemp", settings.GetSetting("DirEncodeTemp"));
				// The sign, encrypt and compress flags are passed on as raw setting strings;
				// nothing here parses or normalises them to booleans.
				ctx.SetOutput("signoutgoing", settings.GetSetting("OptionSign"));
				ctx.SetOutput("encryptoutgoing", settings.GetSetting("OptionEncrypt"));
				ctx.SetOutput("signincoming", settings.GetSetting("RequireSign"));
				ctx.SetOutput("encryptincoming", settings.GetSetting("RequireEncrypt"));
				ctx.SetOutput("compressoutgoing", settings.GetSetting("OptionCompress"));				
				// Info gives this timeout in seconds; the value is neither converted nor
				// range-checked in this method.
				ctx.SetOutput("connectiontimeout", settings.GetSetting("ConnectionTimeout"));
                ctx.SetOutput("forcefipscompliance", settings.GetSetting("ForceFIPSCompliance"));								
				ctx.SetOutput("supportrestart", settings.GetSetting("SupportRestart"));
				ctx.SetOutput("supportchunkedencoding", settings.GetSetting("SupportChunkedEncoding"));
				ctx.SetOutput("logchunkedrequest", settings.GetSetting("LogChunkedRequest"));
				ctx.SetOutput("safeinterval", settings.GetSetting("SafeInterval"));

				ctx.SetOutput("httpsubject", settings.GetSetting("HTTPSubject"));

				// MDN settings map to differently named keys (reqmdnsync comes from
				// RequestMDNSynchronous), so the output name cannot be used to guess the setting
				// key.
				ctx.SetOutput("requestmdn", settings.GetSetting("RequestMDN"));
				ctx.SetOutput("reqmdnsigned", settings.GetSetting("RequestMDNSigned"));
				ctx.SetOutput("reqmdnsync", settings.GetSetting("RequestMDNSynchronous"));
				ctx.SetOutput("asyncmdntimeout", settings.GetSetting("AsyncMDNTimeout"));
				ctx.SetOutput("asyncmdnresponsetimeout", settings.GetSetting("AsyncMDNResponseTimeout"));
				ctx.SetOutput("reqsslmdn", settings.GetSetting("RequestSSLMDN"));

				// Certificate settings are resolved against Path through ResolveCertificate, while
				// each paired match-pattern setting is forwarded raw.
				ctx.SetOutput("encryptcert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("EncryptionCert")));
				ctx.SetOutput("encryptcertmatchpattern", settings.GetSetting("EncryptionCertMatchPattern"));
				ctx.SetOutput("signcert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("SigningCert")));
				ctx.SetOutput("signcertmatchpattern", settings.GetSetting("SignCertMatchPattern"));
				// Per Info, sslacceptcert may also be *, TRUSTED or a Base64 string; those values
				// pass through ResolveCertificate too, so changes to that helper affect them as
				// well.
				ctx.SetOutput("sslacceptcert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("SSLCert")));
				ctx.SetOutput("sslacceptcertmatchpattern", settings.GetSetting("SSLCertMatchPattern"));
				ctx.SetOutput("sslclientcertfile", As2Helpers.ResolveCertificate(Path, settings.GetSetting("SSLClientCert")));
				ctx.SetOutput("sslclientcertpwd", settings.GetSetting("SSLClientCertPassword"));
				ctx.SetOutput("sslclientcertsubject", settings.GetSetting("SSLClientCertSubject"));
				// HTTP authentication values come from keys that differ from the output names
				// (usehttpauth from HTTPAuth, httpauthtype from AuthScheme), and this mapping must
				// be kept when renaming either side.
				ctx.SetOutput("usehttpauth", settings.GetSetting("HTTPAuth"));
				ctx.SetOutput("httpauthtype", settings.GetSetting("AuthScheme"));
				ctx.SetOutput("httpauthuser", settings.GetSetting("HTTPUser"));
				ctx.SetOutput("httpauthpwd", settings.GetSetting("HTTPPassword"));

				// Automation settings come from AutomateSend and EmailOnFail; per Info,
				// RetryInterval is in minutes and MaxAttempts caps the retries.
				ctx.SetOutput("automationenabled", settings.GetSetting("AutomateSend"));
				ctx.SetOutput("retryinterval", settings.GetSetting("RetryInterval"));
				ctx.SetOutput("maxattempts", settings.GetSetting("MaxAttempts"));
				ctx.SetOutput("sendmailonautomationerror", settings.GetSetting("EmailOnFail"));

				ctx.SetOutput("localas2identifier", settings.GetSetting("LocalAS2Identifier"));
				// The alternate certificate is resolved against Path like the other certificates,
				// while its subject and password are forwarded raw.
				ctx.SetOutput("alternatecert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("AlternateCert")));
				ctx.SetOutput("alternatecertsubject", settings.GetSetting("AlternateCertSubject"));
				ctx.SetOutput("alternatecertpassword", settings.GetSetting("AlternateCertPassword"));

				//commands
				ctx.SetOutput("cmdbeforesend", ConfigHelpers.FormatUrl(Path, settings.GetSetting("BeforeSend")));
				// Each command path, like the before-send one above, is resolved against Path with
				// FormatUrl, while its argument string is forwarded as stored; the same pairing
				// repeats for every hook down to the async-MDN failure command.
				ctx.SetOutput("cmdbeforesendargs", settings.GetSetting("BeforeSendArgs"));
				ctx.SetOutput("cmdaftersend", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterSend")));
				ctx.SetOutput("cmdaftersendargs", settings.GetSetting("AfterSendArgs"));
				ctx.SetOutput("cmdaftersendfailure", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterSendFailure")));
				ctx.SetOutput("cmdaftersendfailureargs", settings.GetSetting("AfterSendFailureArgs"));
				ctx.SetOutput("cmdafterrecv", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterRecv")));
				ctx.SetOutput("cmdafterrecvargs", settings.GetSetting("AfterRecvArgs"));
				ctx.SetOutput("cmdafterrecvfailure", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterRecvFailure")));
				ctx.SetOutput("cmdafterrecvfailureargs", settings.GetSetting("AfterRecvFailureArgs"));
				ctx.SetOutput("cmdafterasyncmdn", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterAsyncMDN")));
				ctx.SetOutput("cmdafterasyncmdnargs", settings.GetSetting("AfterAsyncMDNArgs"));
				ctx.SetOutput("cmdafterasyncmdnfailure", ConfigHelpers.FormatUrl(Path, settings.GetSetting("AfterAsyncMDNFailure")));
				ctx.SetOutput("cmdafterasyncmdnfailureargs", settings.GetSetting("AfterAsyncMDNFailureArgs"));

				// Algorithm names are forwarded as stored; no list of allowed values is checked
				// here.
				ctx.SetOutput("encryptionalgorithm", settings.GetSetting("EncryptionAlgorithm"));
				ctx.SetOutput("signaturealgorithm", settings.GetSetting("SignatureAlgorithm"));
				ctx.SetOutput("sendfilenameincontenttype", settings.GetSetting("SendFilenameInContentType"));

				ctx.SetOutput("as2version", settings.GetSetting("AS2Version"));
				ctx.SetOutput("mdnoptions", settings.GetSetting("MDNOptions"));
				ctx.SetOutput("messageid", settings.GetSetting("MessageID"));
				ctx.SetOutput("decodequotedprintable", settings.GetSetting("DecodeQuotedPrintable"));
				ctx.SetOutput("asyncmdntimeout", settings.GetSetting("AsyncMDNTimeout"));
                ctx.SetOutput("recursesubdirectories", settings.GetSetting("RecurseSubdirectories"));
                                
				// InsituTestCase is forwarded as stored, and no file lookup is made here.
				ctx.SetOutput("insitutestcase", settings.GetSetting("InsituTestCase"));

                // Only the ParseFDAExtensions flag is reported; the file-name splitting described
                // in Info is not done by this method.
                ctx.SetOutput("parsefdaextensions", settings.GetSetting("ParseFDAExtensions"));
                // Cipher suites stay a single raw string, unlike the protocols below, which are
                // split into one indexed output per entry.
                ctx.SetOutput("sslenabledciphersuites", settings.GetSetting("SSLEnabledCipherSuites"));

                // The SSLEnabledProtocols setting is read twice, once for this check and once for
                // the split.
                if (!ConfigHelpers.IsNullOrEmpty(settings.GetSetting("SSLEnabledProtocols")))
                {
                    Object[] protocols =  ConfigHelpers.split(settings.GetSetting("SSLEnabledProtocols"), true, ",");

                    // The split result is typed Object[] but is cast to string[], so split must
                    // return an actual string array; otherwise the InvalidCastException ends in
                    // the catch block.
                    for (int i = 0; i < ((string[])protocols).Length; i++)
				    {
				        // Each protocol is written under the same output name with its position as
				        // the index; for example "TLSv1.1,TLSv1.2" yields TLSv1.1 at index 0 and
				        // TLSv1.2 at index 1, and Info declares this output with a trailing "#".
				        ctx.SetOutput("sslenabledprotocols", ((String[])protocols)[i], i);
				    }
                }
                else
                {
                    // With no protocols stored, a single TLSv1.0 entry is written at index 0.
                    ctx.SetOutput("sslenabledprotocols", "TLSv1.0", 0);
                }




				//FTP properties
				ctx.SetOutput("ftpremotehost", settings.GetSetting("RemoteHost"));
				// FTP outputs carry an ftp prefix but read unprefixed keys such as RemoteHost,
				// RemotePort and Upload.
				ctx.SetOutput("ftpport", settings.GetSetting("RemotePort"));
				ctx.SetOutput("ftpuser", settings.GetSetting("FTPUser"));
				ctx.SetOutput("ftppassword", settings.GetSetting("FTPPassword"));
				// Upload, Download and Delete are raw flag strings; the directories and the file
				// mask are forwarded without checks.
				ctx.SetOutput("ftpuploadfiles", settings.GetSetting("Upload"));
				ctx.SetOutput("ftpuploaddir", settings.GetSetting("RemotePathUpload"));
				ctx.SetOutput("ftpoverwritelocal", settings.GetSetting("OverwriteDownload"));
				ctx.SetOutput("ftpdownloadfiles", settings.GetSetting("Download"));
				ctx.SetOutput("ftpdownloaddir", settings.GetSetting("RemotePathDownload"));
				ctx.SetOutput("ftpdownloadfilemask", settings.GetSetting("DownloadFileMask"));
				ctx.SetOutput("ftpdeldownloaded", settings.GetSetting("Delete"));
				// Per Info the polling interval is in minutes; the stored LastPoll value below is
				// also forwarded unchanged.
				ctx.SetOutput("ftppollinginterval", settings.GetSetting("PollInterval"));
                
				ctx.SetOutput("lastpoll", settings.GetSetting("LastPoll"));
                ctx.SetOutput("localfilescheme", settings.GetSetting("LocalFileScheme"));
                // Connection and transfer hooks, from AfterConnect through AfterGet, are forwarded
                // raw, unlike the cmd* commands above, which are resolved against Path with
                // FormatUrl.
                ctx.SetOutput("afterconnect", settings.GetSetting("AfterConnect"));
                ctx.SetOutput("beforeput", settings.GetSetting("BeforePut"));
                ctx.SetOutput("afterput", settings.GetSetting("AfterPut"));
                ctx.SetOutput("beforeget", settings.GetSetting("BeforeGet"));
                ctx.SetOutput("afterget", settings.GetSetting("AfterGet"));
                ctx.SetOutput("tempdownloadextension", settings.GetSetting("TempDownloadExtension"));
                ctx.SetOutput("tempdownloadpath", settings.GetSetting("TempDownloadPath"));
                ctx.SetOutput("tempextension", settings.GetSetting("TempExtension"));
                ctx.SetOutput("temppath", settings.GetSetting("TempPath"));
				ctx.SetOutput("syncdownloadmodel", settings.GetSetting("SyncDownloadModel"));
				ctx.SetOutput("syncuploadmodel", settings.GetSetting("SyncUploadModel"));
                // ftpssltype is read from the SSLMode key, and the server certificate on the next
                // line is the only FTP value resolved against Path.
                ctx.SetOutput("ftpssltype", settings.GetSetting("SSLMode"));
                ctx.SetOutput("ftpsslservercert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("SSLServerCert")));
                ctx.SetOutput("usesimpledirlist", settings.GetSetting("UseSimpleDirList"));
                ctx.SetOutput("useprotwhenimplicit", settings.GetSetting("UseProtWhenImplicit"));
                ctx.SetOutput("usecleardatachannel", settings.GetSetting("UseClearDataChannel"));
                ctx.SetOutput("useclearchannel", settings.GetSetting("UseClearChannel"));
                ctx.SetOutput("useoldauthssl", settings.GetSetting(""));
                ctx.SetOutput("useepsv", settings.GetSetting("UseEPSV"));
                ctx.SetOutput("useremotehostaddressforpassive", settings.GetSetting("UseRemoteHostAddressForPassive"));
                ctx.SetOutput("reusesslsessionindi", settings.GetSetting("ReuseSSLSessionInDI"));
                // Active-mode, port-range and PORT-address settings are forwarded as stored, and
                // no port-range format is checked here.
                ctx.SetOutput("active", settings.GetSetting("Active"));
                ctx.SetOutput("portrange", settings.GetSetting("PortRange"));
                ctx.SetOutput("activemodeportaddress", settings.GetSetting("ActiveModePORTAddress"));
                ctx.SetOutput("usefswitch", settings.GetSetting("UseFSwitch"));
                ctx.SetOutput("uploadsingletransmission", settings.GetSetting("UploadSingleTransmission"));
                ctx.SetOutput("reusepisslsessionindi", settings.GetSetting("ReusePISSLSessionInDI"));
                ctx.SetOutput("authmode", settings.GetSetting("AuthMode"));

				//sftp properties
				ctx.SetOutput("sshclientcert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("SSHClientCert")));
                // The SSH client certificate and the server host key are both resolved against
                // Path, while the certificate password and the algorithm lists are forwarded raw.
                ctx.SetOutput("sshclientcertpassword", settings.GetSetting("SSHClientCertPassword"));
                ctx.SetOutput("serverhostkey", As2Helpers.ResolveCertificate(Path, settings.GetSetting("ServerHostKey")));
                ctx.SetOutput("sshmacalgorithms", settings.GetSetting("SSHMacAlgorithms"));
                ctx.SetOutput("sshencryptionalgorithms", settings.GetSetting("SSHEncryptionAlgorithms"));
                ctx.SetOutput("deletelocaldirectories", settings.GetSetting("DeleteLocalDirectories"));
                ctx.SetOutput("logsshpackets", settings.GetSetting("LogSSHPackets"));

				//oftp properties
				ctx.SetOutput("alternatessidcode", settings.GetSetting("AlternateSSIDCode"));
				ctx.SetOutput("alternatesfidcode", settings.GetSetting("AlternateSFIDCode"));
				ctx.SetOutput("alternatepassword", settings.GetSetting("AlternatePassword"));
				
				ctx.SetOutput("serverssidcode", settings.GetSetting("ServerSSIDCode"));
				ctx.SetOutput("serversfidcode", settings.GetSetting("ServerSFIDCode"));
				ctx.SetOutput("serverpassword", settings.GetSetting("ServerPassword"));
				// The OFTP version, SSL use and secure-authentication settings are forwarded as
				// raw setting strings.
				ctx.SetOutput("oftpversion", settings.GetSetting("OFTPVersion"));
				ctx.SetOutput("usessl", settings.GetSetting("UseSSL"));
				ctx.SetOutput("secureauthentication", settings.GetSetting("SecureAuthentication"));
				ctx.SetOutput("signedreceipt", settings.GetSetting("SignedReceipt"));
				ctx.SetOutput("virtualfileformat", settings.GetSetting("VirtualFileFormat"));
				ctx.SetOutput("serverdownloadfiles", settings.GetSetting("ServerDownloadFiles"));
				ctx.SetOutput("serveruploadfiles", settings.GetSetting("ServerUploadFiles"));
				// Each OFTP certificate is resolved against Path; the match patterns stay raw, and
				// the rollover verify certificate has no pattern output.
				ctx.SetOutput("authchallengecert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("AuthChallengeCert")));
				ctx.SetOutput("authchallengecertmatchpattern", settings.GetSetting("AuthChallengeCertMatchPattern"));
				ctx.SetOutput("receiptsigncert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("ReceiptSignCert")));
				ctx.SetOutput("receiptsigncertmatchpattern", settings.GetSetting("ReceiptSignCertMatchPattern"));
				ctx.SetOutput("rollovercert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("RolloverCert")));
				ctx.SetOutput("rolloververifycert", As2Helpers.ResolveCertificate(Path, settings.GetSetting("RolloverVerifyCert")));

				// The routing partner, record size and the two name maps are forwarded as stored
				// strings.
				ctx.SetOutput("routingpartner", settings.GetSetting("RoutingPartner"));
				ctx.SetOutput("maxrecordsize", settings.GetSetting("MaxRecordSize"));
                ctx.SetOutput("encryptionalgorithm", settings.GetSetting("EncryptionAlgorithm"));
				ctx.SetOutput("filedescriptionmap", settings.GetSetting("FileDescriptionMap"));
                ctx.SetOutput("virtualfilenamemap", settings.GetSetting("VirtualFilenameMap")); 
                //OFTPConnector properties
                ctx.SetOutput("enforceprotocolversion", settings.GetSetting("EnforceProtocolVersion"));
                ctx.SetOutput("connecttoreceive", settings.GetSetting("ConnectToReceive"));
				

            }
            catch (Exception e)
            {
				// Any exception is replaced by an As2Helpers error named GetPartner that carries
				// only the message parsed from e, so callers do not receive the original exception
				// object.
				throw As2Helpers.CreateError("GetPartner", ConfigHelpers.ParseDotNetExceptionMessage(e));
            }

            // The catch always throws, so this call is reached only after the whole try block has
            // succeeded and every output above has been set.
            ctx.PushItem(); //always ensure this last!
	
    }
}
}
