/*
 * Reads the configuration stored for the partner named "self" and publishes each setting as an
 * output of an RSB operation. Exec maps the optional datadir input into the inherited Value, then
 * hands it to WriteProfileOutputs. WriteProfileOutputs builds a QuadeRix.ProfileManager over this
 * instance and copies its settings to context outputs. Along the way, SetHeaderInput fills the
 * headerValues table with "Header_" entries, and those entries are then emitted as indexed
 * name/value pairs. The two generic static helpers at the end are independent of this flow.
 */
using System;
using MelmeTro;
using System.IO;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
  public class ProfileOperation : ValueHolder, MelmeTro.RSBOperation, IDirectoryOps
  {
    /// <summary>
    /// Holds the custom header settings for one WriteProfileOutputs call. It is recreated on each
    /// call, filled only by SetHeaderInput, and read right after SyncSettings, so it is null until
    /// the first call has reached that point.
    /// </summary>
    private PropertyTable headerValues;

    #region RSBOperation Members

    /// <summary>
    /// Returns a fixed metadata string for the operation. It declares one input, datadir, whose
    /// default is empty, plus the outputs it documents. WriteProfileOutputs also sets some outputs
    /// that are not listed here, such as headername, headervalue and pxauthscheme.
    /// </summary>
    public string Info() {
      return 
        "<rsb:info desc='Gets configuration for the self.'>" +
            "<ns prefix='a2p' name='http://www.connector.example/ns?As2profileOps/v1/'/>" +
            "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>" +
            "<output name='orgname' desc='The organization Name.(AS2 identifier)' />" +
            "<output name='email' desc='The Email Address' />" +
            "<output name='sendurl' desc='The automated send url' />" +
            "<output name='certpfx' desc='Path for personal certificate PFX file' />" +
            "<output name='certpassword' desc='Personal Certificate password' />" +
            "<output name='encryptioncertsubject' desc='The encryption cert subject' />" +
            "<output name='publiccert' desc='The public certificate.' />" +
            "<output name='asyncmdnurl' desc='URL where asynchronous MDNs should be posted' />" +
            "<output name='asyncmdnsslurl' desc='URL where asynchronous SSL MDNs should be posted' />" +
            "<output name='recvurl' desc='The Receiving URL' />" +
            "<output name='enablepublicprofile' desc='Enable public profile.' />" +
            "<output name='publicprofilebanner' desc='The public welcome banner.' />" +
            "<output name='smtpserver' desc='The SMTP server hostname or IP address.' />" +
            "<output name='smtpuser' desc='The SMTP username.' />" +
            "<output name='smtppassword' desc='The SMTP password.' />" +
            "<output name='isreliability' desc='Transfer reliability for as2 transofer' />" +
            "<output name='header_*' desc='The custom headers.' />" +
            "<output name='fwtype' desc='Firewall Type. none,tunnel,socks4,socks5,http' />" +
            "<output name='fwhost' desc='Firewall host name' />" +
            "<output name='fwport' desc='Firewall port' />" +
            "<output name='fwuser' desc='Firewall user name' />" +
            "<output name='fwpassword' desc='Firewall password' />" +
            "<output name='allownonfipscompliantalgorithms' desc='Allow non FIPS compliant algorithms.' />" +
            "<output name='extensionmap' desc='The extension map.'  />" + 
            "<output name='oftpserversecondport' desc='Listen on a second port.'  />" +
            "<output name='usemanagedsecurityapi' desc='Is use managed Security API .' />" +
            "<output name='oftpserversslenabledciphersuites' desc='The enabled SSL Cipher Suites for OFTP Server.' />" +
            "<output name='oftpdeleteonerror' desc='Delete error files.'  />" +
            "<output name='clientssidcode' desc='The client SSID code.'/>" +
            "<output name='clientpassword' desc='The client password.'/>" +
            "<output name='usesslincoming' desc='Require SSL for incoming connections.'/>" +
            "<output name='oftpserverport' desc='The port for incoming OFTP connections.'/>" +
            "<output name='sslservercert' desc='Path for ssl server certificate PFX file.'/>" +
            "<output name='sslcertpassword' desc='SSL Server Certificate password.'/>" +
            "<output name='sslcertpassword' desc='SSL Server Certificate password.'/>" +
            "<output name='authchallengepfx' desc='Certificate used for the OFTP authentication challenge.'/>" +
            "<output name='authchallengepfxpassword' desc='Authentication challenge certificate password.'/>" +
            "<output name='authchallengepubliccert' desc='Authentication challenge public certificate.'/>" +
            "<output name='signpfx' desc='OFTP data verification certificate.'/>" +
            "<output name='signpfxpassword' desc='Data signing certificate password.'/>" +
            "<output name='signpubliccert' desc='Data signing public certificate.'/>" +
            "<output name='receiptsignpfx' desc='OFTP receipt verification certificate.'/>" +
            "<output name='receiptsignpfxpassword' desc='Receipt signing certificate password.'/>" +
            "<output name='receiptsignpubliccert' desc='Receipt signing public certificate.'/>" +
            "<output name='rolloverdecryptionpfx' desc='OFTP rollover decryption certificate.'/>" +
            "<output name='rolloverdecryptionpfxpassword' desc='Rollover decryption certificate password.'/>" +
            "<output name='rolloverdecryptionpubliccert' desc='Rollover decryption public certificate.'/>" +
            "<output name='verifycerts' desc='Enable certificate verification.'/>" +
            "<output name='certtslfile' desc='Certificate TSL file.' />" +
            "<output name='useplatformsecurityapi' desc='Use platform security api.' />" +
            "<output name='insitudirectory' desc='The insitu directory.' />" +
        "</rsb:info>";
    }

    /// <summary>
    /// Runs the operation. Whether it succeeds or fails, the finally block pushes exactly one item
    /// to the context.
    /// </summary>
    public void Exec(MelmeTro.RSBContext context) {
      try {
        try {
          // Value is replaced only when datadir is non-empty. Otherwise it keeps whatever the
          // ValueHolder base already held, and that value is used as the data directory.
          if (!(StringHelper.IsNullOrEmpty(context.GetInput("datadir")))) this.Value = context.MapPath(context.GetInput("datadir"));
          WriteProfileOutputs(Value, context);
        } catch (Exception ex ) {
          // Any failure while mapping the path or reading the settings is rethrown as a "GetSelf"
          // error. Its message has Value substituted for {0}, so the error names the directory
          // that was tried.
          throw As2Helpers.CreateError("GetSelf", StringHelper.Format(StringJoiner.JoinStrings<string, string>("Unable to access application data directory! Please make sure the data directory({0}) exist for this application. ", StringHelper.GetMessage(ex), 804, '\u0356'), new string[] { Value }));
        }

      } finally {
        // This runs even after the error above is thrown, so a failed call still pushes one item,
        // carrying whatever outputs were set before the failure.
        context.PushItem();
      }
    }

    /// <summary>
    /// Copies the profile settings for "self" out of the directory dataDir, one context output per
    /// setting. Certificate and file settings go through As2Helpers.ResolveCertificate together
    /// with dataDir. Most passwords and plain values are output exactly as GetSetting returns them.
    /// </summary>
    private void WriteProfileOutputs(string dataDir, MelmeTro.RSBContext context) {
      // The same instance is passed both as the IDirectoryOps callback target and as the second
      // argument. That is how calls from the manager can reach SetHeaderInput and the empty
      // setters below.
      QuadeRix.ProfileManager l = new QuadeRix.ProfileManager((IDirectoryOps) this, this);
      // The manager is given dataDir and the partner name before any GetSetting call, and every
      // later read depends on this order.
      l.GetConfigValue(dataDir);
      l.SetPartnerName("self");
      context.SetOutput("orgname", l.GetSetting("Organization"));
      context.SetOutput("email", l.GetSetting("Email"));
      // This echoes the resolved directory path, not the raw datadir input.
      context.SetOutput("datadir", dataDir);
      context.SetOutput("sendurl", l.GetSetting("AutomatedSendUrl"));
      context.SetOutput("certpfx", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("EncryptionCert")));
      context.SetOutput("certpassword", l.GetSetting("EncryptionCertPassword"));
      context.SetOutput("encryptioncertsubject", l.GetSetting("EncryptionCertSubject"));
      context.SetOutput("publiccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("PublicCert")));
      context.SetOutput("asyncmdnurl", l.GetSetting("AsyncMDNUrl"));
      context.SetOutput("asyncmdnsslurl", l.GetSetting("AsyncMDNSSLUrl"));
      context.SetOutput("recvurl", l.GetSetting("ReceiveUrl"));
      context.SetOutput("enablepublicprofile", l.GetSetting("EnablePublicProfile"));
      context.SetOutput("publicprofilebanner", l.GetSetting("PublicProfileBanner"));
      context.SetOutput("smtpserver", l.GetSetting("SMTPServer"));
      context.SetOutput("smtpuser", l.GetSetting("SMTPUser"));
      context.SetOutput("smtppassword", l.GetSetting("SMTPPassword"));
      context.SetOutput("isreliability", l.GetSetting("IsReliability"));
      // The table must exist before SyncSettings runs. If SetHeaderInput is called while
      // headerValues is null, the ReplaceValue call throws a NullReferenceException. Creating a
      // new table here also drops the headers left over from a previous call.
      headerValues = new PropertyTable();
      l.SyncSettings();
      // v is the shared index for each headername/headervalue pair. The first header goes to index
      // 0, the second to index 1, and so on, so entries with the same index belong together.
      int v = 0;
      ItemEnumerator p = (ItemEnumerator) headerValues.GetKeyEnumerator();
      while (p.HasNext()) {
        string k = (string) p.NextItem();
        string txtValue = (string) headerValues.GetValue(k);
        // Each key is passed through StringJoiner2.Replace with "Header_" and an empty string
        // before it is output as headername. The value is output under the same index v.
        context.SetOutput("headername", StringJoiner2.Replace<string, string, string>(k, "Header_", "", 792, 781), v);
        context.SetOutput("headervalue", txtValue, v);
        v = v + 1;
      }

      // Converts the stored firewall code into a word, following the mapping in the trailing
      // comment. For example, a stored "3" is output as "socks5". Any value other than "0" to "4",
      // including an empty one, passes through to fwtype unchanged.
      string m = l.GetSetting("FirewallType");
      if (CodeLengthEncoder.AreStringsEqual<string, string>("0", m, '\u01CD', 505)) m = "none"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("1", m, '\u033C', 776)) m = "tunnel"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("2", m, '\u0153', 359)) m = "socks4"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("3", m, '\u035B', 879)) m = "socks5"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("4", m, '\u02B0', 644)) m = "http";//None=0;Tunnel=1;Socks4=2;Socks5=3;Http=4;
      context.SetOutput("fwtype", m);
      context.SetOutput("fwhost", l.GetSetting("FirewallHost"));
      context.SetOutput("fwport", l.GetSetting("FirewallPort"));
      context.SetOutput("fwuser", l.GetSetting("FirewallUser"));
      context.SetOutput("fwpassword", l.GetSetting("FirewallPassword"));
      // Uses the same conversion pattern as the firewall type, with the mapping in the trailing
      // comment. For example, "4" becomes "ntlm". Unmatched values are output as stored under
      // pxauthscheme.
      string psType = l.GetSetting("ProxyAuthScheme");//Basic=0;Digest=1;Proprietary=2;None=3;NTLM=4
      if (CodeLengthEncoder.AreStringsEqual<string, string>("0", psType, '\u02FA', 718)) psType = "basic"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("1", psType, '\u0379', 845)) psType = "digest"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("2", psType, '\u00C3', 247)) psType = "proprietary"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("3", psType, '\u030D', 825)) psType = "none"; else if (CodeLengthEncoder.AreStringsEqual<string, string>("4", psType, '\u027A', 590)) psType = "ntlm";
      context.SetOutput("pxauthscheme", psType);
      context.SetOutput("allownonfipscompliantalgorithms", l.GetSetting("AllowNonFIPSCompliantAlgorithms"));
      context.SetOutput("useplatformsecurityapi", l.GetSetting("UsePlatformSecurityAPI"));
      context.SetOutput("insitudirectory", l.GetSetting("InsituDirectory"));
      context.SetOutput("extensionmap", l.GetSetting("ExtensionMap"));
      context.SetOutput("signnerpcreator", l.GetSetting("SignNERPCreator"));
      context.SetOutput("oftpserversecondport", l.GetSetting("OFTPServerSecondPort"));
      context.SetOutput("usemanagedsecurityapi", l.GetSetting("UseManagedSecurityAPI"));
      context.SetOutput("oftpserversslenabledciphersuites", l.GetSetting("OFTPServerSSLEnabledCipherSuites"));
      context.SetOutput("oftpdeleteonerror", l.GetSetting("DeleteOnError"));
      context.SetOutput("clientssidcode", l.GetSetting("ClientSSIDCode"));
      context.SetOutput("clientpassword", l.GetSetting("ClientPassword"));
      context.SetOutput("oftpserverport", l.GetSetting("OFTPServerPort"));
      context.SetOutput("usesslincoming", l.GetSetting("UseSSLIncoming"));
      context.SetOutput("oftpdecryptioncert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("OFTPDecryptionCert")));
      context.SetOutput("oftpdecryptioncertpassword", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("OFTPDecryptionCertPassword")));
      context.SetOutput("oftpdecryptionpubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("OFTPDecryptionPublicCert")));
      context.SetOutput("sslservercert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("SSLServerCert")));
      context.SetOutput("sslcertpassword", l.GetSetting("SSLCertPassword"));
      context.SetOutput("sslpubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("SSLPublicCert")));
      context.SetOutput("authchallengepfx", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("AuthChallengePFX")));
      context.SetOutput("authchallengepfxpassword", l.GetSetting("AuthChallengePFXPassword"));
      context.SetOutput("authchallengepubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("AuthChallengePublicCert")));
      context.SetOutput("signpfx", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("SignPFX")));
      context.SetOutput("signpfxpassword", l.GetSetting("SignPFXPassword"));
      context.SetOutput("signpubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("SignPublicCert")));
      context.SetOutput("receiptsignpfx", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("ReceiptSignPFX")));
      context.SetOutput("receiptsignpfxpassword", l.GetSetting("ReceiptSignPFXPassword"));
      context.SetOutput("receiptsignpubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("ReceiptSignPublicCert")));
      context.SetOutput("rolloverdecryptionpfx", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("RolloverDecryptionPFX")));
      context.SetOutput("rolloverdecryptionpfxpassword", l.GetSetting("RolloverDecryptionPFXPassword"));
      context.SetOutput("rolloverdecryptionpubliccert", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("RolloverDecryptionPublicCert")));
      context.SetOutput("verifycerts", As2Helpers.ResolveCertificate(dataDir, l.GetSetting("VerifyCerts")));
      context.SetOutput("certtslfile", l.GetSetting("CertTSLFile"));
      context.SetOutput("systemlogpath", l.GetSetting("SystemLogPath"));
      context.SetOutput("enablelogging", l.GetSetting("EnableLogging"));
      context.SetOutput("receviedfilenameformat", l.GetSetting("ReceviedFileNameFormat"));

    }
    #endregion

    #region IDirectoryOps Members

    /// <summary>
    /// These three setters ignore their arguments, so index, single and multi-value inputs from the
    /// manager are discarded.
    /// </summary>
    public void SetIndexedInput(int configId, string value) {
    }

    public void SetInputValue(string name, string value) {
    }

    public void SetInputValues(string name, string[] values) {
    }

    /// <summary>
    /// Only names that start with "Header_" are stored. The check is case-sensitive, so "header_x"
    /// is ignored. A null name throws before the check.
    /// </summary>
    public void SetHeaderInput(string name, string value) {
      if (name.StartsWith("Header_"))
        headerValues.ReplaceValue(name, value);

    }

    #endregion

    /// <summary>
    /// Hashes count bytes of buffer starting at offset, using the supplied HashAlgorithm instance.
    /// The two reserved parameters are not used.
    /// </summary>
    internal static byte[] ComputeDigest<T0>(T0 algorithm, byte[] buffer, int offset, int count, short reserved1, char reserved2) where T0 : HashAlgorithm {
      return algorithm.ComputeHash(buffer, offset, count);
    }

    /// <summary>
    /// Both arguments are converted with "as string", so any argument that is not a string becomes
    /// null. Path.Combine then throws ArgumentNullException. The two reserved parameters are not
    /// used.
    /// </summary>
    internal static string CombinePaths<T0, T1>(T1 first, T0 second, char reserved1, int reserved2) where T0 : class where T1 : class {
      return Path.Combine(first as string, second as string);
    }
  }
}
