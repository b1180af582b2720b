/*
 * Reads the local ("self") profile's configuration from an application data directory and
 * publishes each setting as an output of the calling RSB context. SelfOperationBase holds the data
 * directory and the property-name keys used to look settings up. GetSelf.Exec resolves the
 * directory, either from the DATA_DIR input or from an earlier SetDataDir call. GetInfo then opens
 * a Config for the self profile with GetSelf itself as the listener, and copies plain values, path
 * values and translated numeric codes into outputs. Custom headers are gathered through
 * FireProperty into the shared headersTable field and emitted as indexed pairs. Exec ends by
 * pushing the item whether reading succeeded or failed.
 */
namespace MelmeTro.As2profileOps{
	using System;
	using System.Web;

	using nsoftware.Sys.Internal.Public;
    using System.Collections;
    using AS2Connector32g;
	using nsoftware.Base;

	/// <summary>
	/// Base for self-profile operations: carries the data directory and the string keys under which
	/// each setting is stored in the profile configuration. Lookups match the key text exactly, so
	/// changing any of these strings changes which stored property is read.
	/// </summary>
	public class SelfOperationBase{
		
		/// <summary>
		/// Data directory used for the profile; it starts as "" and is shared across calls on the
		/// same instance. Exec overwrites it whenever a DATA_DIR input is supplied, so a later Exec
		/// without that input reuses the last mapped path rather than falling back to "".
		/// </summary>
		protected internal string dataDir = "";
		
		/// <summary>
		/// Supplies the directory Exec uses when the context has no DATA_DIR input; a non-empty
		/// input later replaces it.
		/// </summary>
		public void SetDataDir(string dataDir) {
			this.dataDir = dataDir;
		}
		/// <summary>
		/// Firewall and proxy keys; GetInfo reads FirewallType and ProxyAuthScheme as numeric codes
		/// and translates them before output.
		/// </summary>
		protected internal static string FIREWALL_TYPE = "FirewallType";
		
		protected internal static string FIREWALL_HOST = "FirewallHost";
		
		protected internal static string FIREWALL_USER = "FirewallUser";
		
		protected internal static string FIREWALL_PASSWORD = "FirewallPassword";
		
		protected internal static string FIREWALL_PORT = "FirewallPort";
		
		protected internal static string PROXY_AUTH_SCHEME = "ProxyAuthScheme";
		
		protected internal static string ORGANIZATION = "Organization";
		
		protected internal static string EMAIL = "Email";
		
		protected internal static string SMTP_SERVER = "SMTPServer";
		
		protected internal static string SMTP_USER = "SMTPUser";
		
		protected internal static string SMTP_PASSWORD = "SMTPPassword";
        
        /// <summary>
        /// Key for the extension map setting, output unchanged as stored.
        /// </summary>
        protected internal static string EXTENSION_MAP = "ExtensionMap";
		
		protected internal static string SIGN_NERP_CREATOR = "SignNERPCreator";
		
		protected internal static string AFTER_SAVE_SCRIPT = "AfterSaveScript";
		
		/// <summary>
		/// Key for the public certificate path, one of the values GetInfo passes through
		/// SmartFixPath with the data directory.
		/// </summary>
		protected internal static string PUBLIC_CERT = "PublicCert";
		
		protected internal static string ENABLE_PUBLIC_PROFILE = "EnablePublicProfile";
		
		protected internal static string PUBLIC_PROFILE_BANNER = "PublicProfileBanner";

        protected internal static string ALLOW_NON_FIPS_COMPLIANT_ALGORITHMS = "AllowNonFIPSCompliantAlgorithms";
		
		protected internal static string RECEIVE_URL = "ReceiveUrl";
		
		protected internal static string AUTOMATED_SEND_URL = "AutomatedSendUrl";
		protected internal static string IS_RELIABILITY = "IsReliability";

        protected internal static string CLIENT_SSID_CODE = "ClientSSIDCode";

        protected internal static string CLIENT_PASSWORD = "ClientPassword";
		
		/// <summary>
		/// Prefix that marks custom header properties: FireProperty keeps only names starting with
		/// it, and GetInfo strips it from each name before output.
		/// </summary>
		protected internal static string HEADHERS_PREFIX = "Header_";

        /// <summary>
        /// Keys from here down belong to the OFTP settings, covering ports, SSL, certificate PFX
        /// files with their passwords and public certificates, verification, and logging.
        /// </summary>
        protected internal static string OFTP_SERVER_PORT = "OFTPServerPort";

        protected internal static string OFTP_USE_SSL_INCOMING = "UseSSLIncoming";

        protected internal static string OFTP_DECRPTION_CERT = "OFTPDecryptionCert";

        protected internal static string OFTP_DECRPTION_PASSWORD = "OFTPDecryptionCertPassword";

        protected internal static string OFTP_DECRPTION_SUBJECT = "OFTPDecryptionCertSubject";

        protected internal static string OFTP_DECRPTION_PUBLIC_CERT = "OFTPDecryptionPublicCert";

        protected internal static string OFTP_SSL_SERVER_CERT = "SSLServerCert";

        protected internal static string OFTP_SSL_CERT_PASSWORD = "SSLCertPassword";

        protected internal static string OFTP_SSL_PUBLIC_CERT = "SSLPublicCert";

        protected internal static string OFTP_AUTH_CHALLENGE_PFX = "AuthChallengePFX";

        protected internal static string OFTP_AUTH_CHALLENGE_PFX_PASSWORD = "AuthChallengePFXPassword";

        protected internal static string OFTP_AUTH_CHALLENGE_PUBLIC_CERT = "AuthChallengePublicCert";

        protected internal static string OFTP_SIGN_PFX = "SignPFX";

        protected internal static string OFTP_SIGN_PFX_PASSWORD = "SignPFXPassword";

        protected internal static string OFTP_SIGN_PUBLIC_CERT = "SignPublicCert";

        protected internal static string OFTP_RECEIPT_SIGN_PFX = "ReceiptSignPFX";

        protected internal static string OFTP_RECEIPT_SIGN_PFX_PASSWORD = "ReceiptSignPFXPassword";

        protected internal static string OFTP_RECEIPT_SIGN_PUBLIC_CERT = "ReceiptSignPublicCert";

        protected internal static string OFTP_ROLLOVER_DECRYPTION_PFX = "RolloverDecryptionPFX";

        protected internal static string OFTP_ROLLOVER_DECRYPTION_PFX_PASSWORD = "RolloverDecryptionPFXPassword";

        protected internal static string OFTP_ROLLOVER_DECRYPTION_PUBLIC_CERT  = "RolloverDecryptionPublicCert";

        protected internal static string OFTP_VERIFY_CERTS = "VerifyCerts";

        protected internal static string OFTP_CERT_TSL_FILE = "CertTSLFile";

        protected internal static string USE_PLATFORM_SECURITY_API = "UsePlatformSecurityAPI";

        protected internal static string OFTP_SYSTEM_LOG_PATH = "SystemLogPath";

        protected internal static string OFTP_ENABLE_LOGGING = "EnableLogging";

        /// <summary>
        /// The key text is spelled as stored in the configuration, so it must stay exactly as
        /// written for the lookup to find the value.
        /// </summary>
        protected internal static string OFTP_RECEIVED_FILENAME_FORMAT = "ReceviedFileNameFormat";
    }
	
	/// <summary>
	/// RSB operation that returns the self profile's settings; it also acts as the IConfigListener
	/// handed to Config, which is how custom header properties reach headersTable.
	/// </summary>
	public class GetSelf:SelfOperationBase, RSBOperation, IConfigListener{
		
		/// <summary>
		/// Returns a fixed descriptor: an rsb:info element, with the Util NS and DDIN strings
		/// placed after its opening tag, followed by one output element per documented result.
		/// </summary>
		public string Info() {
            string INFO = "<rsb:info desc=\'Gets configuration for the self.\'>" + nsoftware.Base.Util.NS + nsoftware.Base.Util.DDIN + "<output name=\'orgname\' desc=\'The organization Name.(AS2 identifier)\' />" + "<output name=\'email\' desc=\'The Email Address\' />" + "<output name=\'sendurl\' desc=\'The automated send url\' />" + "<output name=\'certpfx\' desc=\'Path for personal certificate PFX file\' />" + "<output name=\'certpassword\' desc=\'Personal Certificate password\' />" + "<output name=\'encryptioncertsubject\' desc=\'The encryption cert subject\' />" + "<output name=\'publiccert\' desc=\'The public certificate.\' />" + "<output name=\'asyncmdnurl\' desc=\'URL where asynchronous MDNs should be posted\' />" + "<output name=\'recvurl\' desc=\'The Receiving URL\' />" + "<output name=\'enablepublicprofile\' desc=\'Enable public profile.\' />" + "<output name=\'publicprofilebanner\' desc=\'The public welcome banner.\' />" + "<output name=\'smtpserver\' desc=\'The SMTP server hostname or IP address.\' />" + "<output name=\'smtpuser\' desc=\'The SMTP username.\' />" + "<output name=\'smtppassword\' desc=\'The SMTP password.\' />" + "<output name=\'isreliability\' desc=\'Transfer reliability for as2 transofer\' />" + "<output name=\'header_*\' desc=\'The custom headers.\' />" + "<output name=\'fwtype\' desc=\'Firewall Type. none,tunnel,socks4,socks5,http\' />" + "<output name=\'fwhost\' desc=\'Firewall host name\' />" + "<output name=\'fwport\' desc=\'Firewall port\' />" + "<output name=\'fwuser\' desc=\'Firewall user name\' />" + "<output name=\'fwpassword\' desc=\'Firewall password\' />" + "<output name=\'allownonfipscompliantalgorithms\' desc=\'Allow non FIPS compliant algorithms.\' />" + "<output name=\'extensionmap\' desc=\'The extension map.\'  />" + "<output name=\'clientssidcode\' desc=\'The client SSID code.\'/>" + "<output name=\'clientpassword\' desc=\'The client password.\'/>" + "<output name=\'usesslincoming\' desc=\'Require SSL for incoming connections.\'/>" + "<output name=\'oftpserverport\' desc=\'The port for incoming OFTP connections.\'/>" + "<output name=\'sslservercert\' desc=\'Path for ssl server certificate PFX file.\'/>" + "<output name=\'sslcertpassword\' desc=\'SSL Server Certificate password.\'/>" + "<output name=\'sslcertpassword\' desc=\'SSL Server Certificate password.\'/>" + "<output name=\'authchallengepfx\' desc=\'Certificate used for the OFTP authentication challenge.\'/>" + "<output name=\'authchallengepfxpassword\' desc=\'Authentication challenge certificate password.\'/>" + "<output name=\'authchallengepubliccert\' desc=\'Authentication challenge public certificate.\'/>" + "<output name=\'signpfx\' desc=\'OFTP data verification certificate.\'/>" + "<output name=\'signpfxpassword\' desc=\'Data signing certificate password.\'/>" + "<output name=\'signpubliccert\' desc=\'Data signing public certificate.\'/>" + "<output name=\'receiptsignpfx\' desc=\'OFTP receipt verification certificate.\'/>" + "<output name=\'receiptsignpfxpassword\' desc=\'Receipt signing certificate password.\'/>" + "<output name=\'receiptsignpubliccert\' desc=\'Receipt signing public certificate.\'/>" + "<output name=\'rolloverdecryptionpfx\' desc=\'OFTP rollover decryption certificate.\'/>" + "<output name=\'rolloverdecryptionpfxpassword\' desc=\'Rollover decryption certificate password.\'/>" + "<output name=\'rolloverdecryptionpubliccert\' desc=\'Rollover decryption public certificate.\'/>" + "<output name=\'verifycerts\' desc=\'Enable certificate verification.\'/>" + "<output name=\'certtslfile\' desc=\'Certificate TSL file.\' />" + "<output name=\'useplatformsecurityapi\' desc=\'Use platform security api.\' />" + "</rsb:info>";
            return INFO;
		}
		
		/// <summary>
		/// Entry point called by the RSB host: it resolves the data directory, fills all outputs
		/// via GetInfo, and pushes the item in every case.
		/// </summary>
		public void Exec(RSBContext ctx) {
			try {
				// Only a supplied DATA_DIR input overrides the directory; otherwise the current
				// field value, from SetDataDir or an earlier call, is used.
				bool isEmpty = common.IsEmpty(ctx.GetInput(nsoftware.Base.Util.DATA_DIR));
				if (!isEmpty) {
					// The input is mapped through the context before being stored, so the field
					// holds the mapped path rather than the raw input text.
					dataDir = ctx.MapPath(ctx.GetInput(nsoftware.Base.Util.DATA_DIR));
				}
				GetInfo(dataDir, ctx);
			}catch (System.Exception) {
				// Any exception from GetInfo, including ones raised by Config or SetOutput, is
				// replaced by this single error naming the data directory. The original
				// exception's details are not passed on.
				throw nsoftware.Base.Util.CreateException("GetSelf", common.Format("Unable to access application data directory! Please make sure the data directory({0}) exist for this application.", new string[]{dataDir}));
			}finally {
				// Runs on success and on failure before the exception reaches the caller, so
				// outputs set before a failure still end up in the pushed item.
				ctx.PushItem();
			}
		}
		
		/// <summary>
		/// Opens the self profile under dataDir and writes every setting to ctx. Plain values are
		/// copied as stored, certificate and PFX paths go through SmartFixPath with dataDir, and
		/// FirewallType and ProxyAuthScheme codes are turned into names. Headers are emitted as
		/// indexed headername/headervalue pairs.
		/// </summary>
		private void GetInfo(string dataDir, RSBContext ctx) {
			// Passing this registers GetSelf as the listener, so Config's property callbacks
			// arrive in FireProperty and feed headersTable.
			Config c = new Config(this);
			// The directory and profile are set on Config before any GetProperty call below reads
			// from it.
			c.SetDataDir(dataDir);
			c.Init(nsoftware.Base.Util.PROFILE_SELF);
			ctx.SetOutput(AS2Constants.Params.ORGNAME, c.GetProperty(SelfOperationBase.ORGANIZATION));
			ctx.SetOutput(AS2Constants.Params.EMAIL, c.GetProperty(SelfOperationBase.EMAIL));
			// Echoes the directory actually used, which may be the mapped DATA_DIR input.
			ctx.SetOutput(AS2Constants.Params.DATADIR, dataDir);
			ctx.SetOutput(AS2Constants.Params.AUTOMATEDSENDURL, c.GetProperty(SelfOperationBase.AUTOMATED_SEND_URL));
			// Certificate file paths are passed through SmartFixPath together with dataDir,
			// whereas passwords and subjects on neighbouring lines are output exactly as stored.
			ctx.SetOutput(AS2Constants.Params.CERTPFX, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(OperationConstants.CERT_PFX)));
			ctx.SetOutput(AS2Constants.Params.CERTPASSWORD, c.GetProperty(OperationConstants.CERT_PASSWORD));
			ctx.SetOutput(AS2Constants.Params.ENCRYPTIONCERTSUBJECT, c.GetProperty(OperationConstants.ENCRYPTION_CERT_SUBJECT));
			ctx.SetOutput(AS2Constants.Params.PUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.PUBLIC_CERT)));
			ctx.SetOutput(AS2Constants.Params.ASYNCMDNURL, c.GetProperty(OperationConstants.ASYNC_MDN_URL));
			ctx.SetOutput(AS2Constants.Params.RECVURL, c.GetProperty(SelfOperationBase.RECEIVE_URL));
			ctx.SetOutput(AS2Constants.Params.ENABLEPUBLICPROFILE, c.GetProperty(SelfOperationBase.ENABLE_PUBLIC_PROFILE));
			ctx.SetOutput(AS2Constants.Params.PUBLICPROFILEBANNER, c.GetProperty(SelfOperationBase.PUBLIC_PROFILE_BANNER));
			ctx.SetOutput(AS2Constants.Params.SMTPSERVER, c.GetProperty(SelfOperationBase.SMTP_SERVER));
			ctx.SetOutput(AS2Constants.Params.SMTPUSER , c.GetProperty(SelfOperationBase.SMTP_USER));
			ctx.SetOutput(AS2Constants.Params.SMTPPASSWORD, c.GetProperty(SelfOperationBase.SMTP_PASSWORD));
			ctx.SetOutput(AS2Constants.Params.ISRELIABILITY, c.GetProperty(SelfOperationBase.IS_RELIABILITY));

			// A fresh table is created before GetPropertyValues so that FireProperty has a
			// non-null target, and so headers from an earlier Exec on this instance are not output
			// again.
			headersTable = new Hashtable();
            c.GetPropertyValues();
			// Output index shared by each header's name and value, so headername[i] and
			// headervalue[i] describe the same header. Order follows Hashtable enumeration, not
			// the order properties were reported.
			int index = 0;
			
			for (System.Collections.IEnumerator keys = headersTable.Keys.GetEnumerator(); keys.MoveNext(); ) {
				string key = (string) keys.Current;
				string headerValue = (string) headersTable[key];
				// Example: a stored key Header_AS2-Version with value 1.2 yields headername
				// "AS2-Version" and headervalue "1.2" at index 0. Replace removes every occurrence
				// of the prefix text, not only the leading one.
				ctx.SetOutput("headername", key.Replace(SelfOperationBase.HEADHERS_PREFIX, ""), index);
				ctx.SetOutput("headervalue", headerValue, index);
				index++;
			}
			// Stored codes "0" through "4" map to NONE, TUNNEL, SOCKS4, SOCKS5 and HTTP; for
			// example "3" becomes SOCKS5. Any other value, including null or text that is already
			// a name, falls through every branch and is output unchanged.
			string fwType = c.GetProperty(SelfOperationBase.FIREWALL_TYPE);
			if (string.Equals("0", fwType)) {
				fwType = AS2Constants.FirewallType.NONE;
			}
			else if (string.Equals("1", fwType)) {
				fwType = AS2Constants.FirewallType.TUNNEL;
			}
			else if (string.Equals("2", fwType)) {
				fwType = AS2Constants.FirewallType.SOCKS4;
			}
			else if (string.Equals("3", fwType)) {
				fwType = AS2Constants.FirewallType.SOCKS5;
			}
			else if (string.Equals("4", fwType)) {
				fwType = AS2Constants.FirewallType.HTTP;
			}
			ctx.SetOutput(AS2Constants.Params.FIREWALLTYPE, fwType);
			ctx.SetOutput(AS2Constants.Params.FIREWALLHOST, c.GetProperty(SelfOperationBase.FIREWALL_HOST));
			ctx.SetOutput(AS2Constants.Params.FIREWALLPORT, c.GetProperty(SelfOperationBase.FIREWALL_PORT));
			ctx.SetOutput(AS2Constants.Params.FIREWALLUSER, c.GetProperty(SelfOperationBase.FIREWALL_USER));
			ctx.SetOutput(AS2Constants.Params.FIREWALLPASSWORD, c.GetProperty(SelfOperationBase.FIREWALL_PASSWORD));
			// Same translation for the proxy scheme: "0" through "4" become NONE, BASIC, DIGEST,
			// NEGOTIATE and the NTML constant, and unmatched values, null included, pass through
			// as read.
			string proxyAuthScheme = c.GetProperty(SelfOperationBase.PROXY_AUTH_SCHEME);
			if (string.Equals("0", proxyAuthScheme)) {
				proxyAuthScheme = AS2Constants.AuthScheme.NONE;
			}
			else if (string.Equals("1", proxyAuthScheme)) {
				proxyAuthScheme = AS2Constants.AuthScheme.BASIC;
			}
			else if (string.Equals("2", proxyAuthScheme)) {
				proxyAuthScheme = AS2Constants.AuthScheme.DIGEST;
			}
			else if (string.Equals("3", proxyAuthScheme)) {
				proxyAuthScheme = AS2Constants.AuthScheme.NEGOTIATE;
			}
			else if (string.Equals("4", proxyAuthScheme)) {
				proxyAuthScheme = AS2Constants.AuthScheme.NTML;
			}
			ctx.SetOutput(AS2Constants.Params.PROXYAUTHSCHEME, proxyAuthScheme);
			ctx.SetOutput(AS2Constants.Params.ALLOWNONFIPSCOMPLIANTALGORITHMS, c.GetProperty(SelfOperationBase.ALLOW_NON_FIPS_COMPLIANT_ALGORITHMS));
            ctx.SetOutput(AS2Constants.Params.USEPLATFORMSECURITYAPI, c.GetProperty(SelfOperationBase.USE_PLATFORM_SECURITY_API));
            ctx.SetOutput(AS2Constants.Params.EXTENSIONMAP, c.GetProperty(SelfOperationBase.EXTENSION_MAP));
			ctx.SetOutput(AS2Constants.Params.SIGN_NERP_CREATOR, c.GetProperty(SelfOperationBase.SIGN_NERP_CREATOR));

            ctx.SetOutput(AS2Constants.Params.CLIENT_SSID_CODE, c.GetProperty(SelfOperationBase.CLIENT_SSID_CODE));
            ctx.SetOutput(AS2Constants.Params.CLIENT_PASSWORD, c.GetProperty(SelfOperationBase.CLIENT_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.OFTPSERVERPORT, c.GetProperty(SelfOperationBase.OFTP_SERVER_PORT));
            ctx.SetOutput(AS2Constants.Params.USESSLINCOMING, c.GetProperty(SelfOperationBase.OFTP_USE_SSL_INCOMING));
            // Each OFTP certificate and PFX path from here on goes through SmartFixPath with
            // dataDir, while each matching password is output as stored.
            ctx.SetOutput(AS2Constants.Params.OFTPDECPRTIONCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_DECRPTION_CERT)));
            ctx.SetOutput(AS2Constants.Params.OFTPDECRYPTIONPASSWORD, c.GetProperty(SelfOperationBase.OFTP_DECRPTION_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.OFTPDECRYPTIONPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_DECRPTION_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.SSLSERVERCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_SSL_SERVER_CERT)));
            ctx.SetOutput(AS2Constants.Params.SSLCERTPASSWORD, c.GetProperty(SelfOperationBase.OFTP_SSL_CERT_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.SSLPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_SSL_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.AUTHCHALLENGEPFX, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_AUTH_CHALLENGE_PFX)));
            ctx.SetOutput(AS2Constants.Params.AUTHCHALLENGEPFXPASSWORD, c.GetProperty(SelfOperationBase.OFTP_AUTH_CHALLENGE_PFX_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.AUTHCHALLENGEPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_AUTH_CHALLENGE_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.SIGNPFX, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_SIGN_PFX)));
            ctx.SetOutput(AS2Constants.Params.SIGNPFXPASSWORD, c.GetProperty(SelfOperationBase.OFTP_SIGN_PFX_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.SIGNPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_SIGN_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.RECEIPTSIGNPFX, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_RECEIPT_SIGN_PFX)));
            ctx.SetOutput(AS2Constants.Params.RECEIPTSIGNPFXPASSWORD, c.GetProperty(SelfOperationBase.OFTP_RECEIPT_SIGN_PFX_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.RECEIPTSIGNPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_RECEIPT_SIGN_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.ROLLOVERDECRYPTIONPFX, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PFX)));
            ctx.SetOutput(AS2Constants.Params.ROLLOVERDECRYPTIONPFXPASSWORD, c.GetProperty(SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PFX_PASSWORD));
            ctx.SetOutput(AS2Constants.Params.ROLLOVERDECRYPTIONPUBLICCERT, nsoftware.Base.Util.SmartFixPath(dataDir, c.GetProperty(SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PUBLIC_CERT)));
            ctx.SetOutput(AS2Constants.Params.VERIFYCERTS, c.GetProperty(SelfOperationBase.OFTP_VERIFY_CERTS));
            // The TSL file and system log path are output as read, without the SmartFixPath
            // treatment given to the certificate paths above.
            ctx.SetOutput(AS2Constants.Params.CERTTSLFILE, c.GetProperty(SelfOperationBase.OFTP_CERT_TSL_FILE));
            ctx.SetOutput(AS2Constants.Params.SYSTEMLOGPATH, c.GetProperty(SelfOperationBase.OFTP_SYSTEM_LOG_PATH));
            ctx.SetOutput(AS2Constants.Params.ENABLELOGGING, c.GetProperty(SelfOperationBase.OFTP_ENABLE_LOGGING ));
            ctx.SetOutput(AS2Constants.Params.RECEVIEDFILENAMEFORMAT, c.GetProperty(SelfOperationBase.OFTP_RECEIVED_FILENAME_FORMAT));
		}
		

		public void FireError(int arg0, string arg1) {
			
		}
		
		public void FirePartner(string arg0, string arg1) {
			
		}
		
		public void FirePartnerDirectory(string arg0, string[] arg1) {
			
		}
		
		/// <summary>
		/// Header properties collected during GetInfo, keyed by full property name including the
		/// prefix. It is replaced on every GetInfo run and read right after GetPropertyValues.
		/// </summary>
		private Hashtable headersTable;
		/// <summary>
		/// Listener callback that keeps only properties whose names begin with the header prefix. A
		/// repeated name overwrites the earlier value, so the last one reported wins. It writes
		/// into the table GetInfo created, so it depends on GetInfo having run first.
		/// </summary>
		public void FireProperty(string name, string value) {
			
			// The single-argument StartsWith compares using the current culture, and the match is
			// case-sensitive, so "header_x" is not collected.
			if (name.StartsWith(SelfOperationBase.HEADHERS_PREFIX)) {
				headersTable[name] = value;
			}
		}
	}
}
