/*
 * Saves a trading partner's settings from operation inputs into two stores: a partner profile and
 * a database table of properties. Exec resolves the data directory, then finds or creates an app
 * row and a group row that key the partner's stored properties. It then sends control to one Save
 * method chosen by partner type. Each SetProperty call stages one name/value pair in the profile
 * and also adds it to a single pending REPLACE statement held in the instance fields.
 * SaveAs2Settings or SaveTransferSettings then runs that statement through SaveProperties and
 * saves the profile under the new organization name. Warnings and the saved name go back as
 * outputs, and the output item is pushed at the end.
 */
using System;
using MelmeTro;

namespace SFTPConnector10U
  {
  /// <summary>
  /// An RSB operation for setting partner configuration. Fields are set by Exec and then read by
  /// SetProperty and SaveProperties, so an instance holds the state of one Exec run at a time.
  /// </summary>
  public class PartnerConfigurator : PathHelper,
     RSBOperation
     {
     internal Formattersu.TextBuilder Sql = new Formattersu.TextBuilder();
     /// <summary>
     /// Holds paramname/paramvalue attribute pairs at indexes 0..SqlParameterCount-1, one pair for
     /// each fragment in Sql.
     /// </summary>
     internal RSBItem SqlParameters = null;
     internal int SqlParameterCount = 0;
     /// <summary>
     /// Taken from the "conn" input and passed, along with Provider, to every SqliteCommands call.
     /// </summary>
     internal string ConnectionString = null;
     internal string Provider = null;
     /// <summary>
     /// The trimmed "neworgname" input. It is the name the profile is saved under and the name
     /// written to the "orgname" output.
     /// </summary>
     internal string OrgName = null;
     /// <summary>
     /// Id of the cdata_apps row for the "app" input, found or created in Exec.
     /// </summary>
     internal string AppId = null;
     /// <summary>
     /// Id of the cdata_groups row for this partner. SetProperty writes it into the SQL text, so it
     /// must be set before any SetProperty call.
     /// </summary>
     internal string GroupId = null;
    /// <summary>
    /// Returns the operation's descriptor markup: the documented inputs with descriptions, allowed
    /// values and defaults, plus the "orgname" and "warning#" outputs. Exec and the Save methods
    /// read inputs by the same names.
    /// </summary>
    public string Info()
      {
      return "<rsb:info desc='Sets the configuration information for a trading partner'>"
        + "<ns prefix='a2p' name='http://www.partnerhub.example/ns?As2profileOps/v1/'/>"
        + "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>"
        + "<input name='conn' desc='The connection string' />"
        + "<input name='app' desc='The app name of settings.' req='true'/>"
        + "<input name='orgname' desc='The organization Name.'/>"
        + "<input name='neworgname' desc='The new organization Name.'/>"
        + "<input name='friendlyname' desc='The friendly name'/>"
        + "<input name='as2identifier' desc='The as2 identifier, if different from the organization name.'/>"
        + "<input name='type' desc='Partner type' values='AS2,FTP,SFTP,OFTP'/>"
        + "<input name='url' desc='Partner URL'/>"
        + "<input name='signoutgoing' desc='If true, outgoing messages are signed'/>"
        + "<input name='encryptoutgoing' desc='If true, outgoing messages are encrypted'/>"
        + "<input name='signincoming' desc='If true, incoming messages must be signed'/>"
        + "<input name='encryptincoming' desc='If true, incoming messages must be encrypted'/>"
        + "<input name='compressoutgoing' desc='If true, outgoing messages are compressed'/>"
        + "<input name='connectiontimeout' desc='Connection Timeout in seconds'/>"
        + "<input name='forcefipscompliance' desc='If true, force FIPS compliance'/>"
        + "<input name='supportrestart' desc='If true, the partner will support the restart feature of AS2.'/>"
        + "<input name='supportchunkedencoding' desc='If true, the partner will support the chunked tranfer encoding feature of AS2.'/>"
        + "<input name='logchunkedrequest' desc='If true, the partner will log the chunked tranfer request of AS2.'/>"
        + "<input name='safeinterval' desc='The safe interval for sending or uploading, in seconds'/>"
        + "<input name='insitutestcase' desc='Insitu test case.'/>"
        + "<input name='parsefdaextensions'  desc='The FDA requires additional headers which allow for specific processing in their data centers.  When setting this option to true, the file name placed in the outgoing folder should have the FDA Center and FDA Submission type as the first two parts of the name separated by periods.  For example, the file name CDRH.Adverse_Events.myfile.tar.gz will be sent with the FDA required headers X-Cyclone-Metadata-FdaCenter: CDRH and X-Cyclone-Metadata-FdaSubmissionType: Adverse_Events, and the file name will be myfile.tar.gz.'/>"
        + "<input name='httpsubject' desc='The Subject header to include for outgoing messages.'/>"
        + "<input name='requestmdn' desc='If true, request an MDN receipt'/>"
        + "<input name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>"
        + "<input name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>"
        + "<input name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this value is set to 60 seconds.'/>"
        + "<input name='asyncmdnresponsetimeout' desc='The timeout for waiting for asynchronous MDN receipts. By default, this value is set to 5 minutes.'/>"
        + "<input name='reqsslmdn' desc='Use the AsyncMDNSSLURL'/>"
        + "<input name='encryptcert' desc='Encryption certificate'/>"
        + "<input name='signcert' desc='Signing certificate'/>"
        + "<input name='sslacceptcert' desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />"
        + "<input name='sslclientcertfile' desc='Path to PFX file containing the certificate'/>"
        + "<input name='sslclientcertpwd' desc='Password for client cert'/>"
        + "<input name='sslclientcertsubject' desc='Subject for client cert'/>"
        + "<input name='usehttpauth' desc='If true, use HTTP authentication'/>"
        + "<input name='httpauthtype' desc='HTTP authentication type (basic, digest)'/>"
        + "<input name='httpauthuser' desc='HTTP authentication user name'/>"
        + "<input name='httpauthpwd' desc='HTTP authentication password'/>"
        + "<input name='automationenabled' desc='If true, enable automation'/>"
        + "<input name='retryinterval' desc='The retry interval, in minutes'/>"
        + "<input name='maxattempts' desc='Maximum number of retries'/>"
        + "<input name='sendmailonautomationerror' desc='If true, send an email to administration if an error is encountered during automation'/>"
        + "<input name='localas2identifier' desc='Local as2 identifier'/>"
        + "<input name='alternatecert' desc='Alternate cert'/>"
        + "<input name='alternatecertsubject' desc='Alternate cert subject'/>"
        + "<input name='alternatecertpassword' desc='Alternate cert password'/>"
        + "<input name='invalidfilenamemdnaction' desc='Invalid Filename Mdn Action.' values='Continue, Warning, Failure' def='Continue'/>"
        + "<input name='cmdbeforesend' desc='Command to execute before send'/>"
        + "<input name='cmdbeforesendargs' desc='Arguments to before-send command'/>"
        + "<input name='cmdaftersend' desc='Command to execute after send'/>"
        + "<input name='cmdaftersendargs' desc='Arguments to after-send command'/>"
        + "<input name='cmdaftersendfailure' desc='Command to execute after send failure'/>"
        + "<input name='cmdaftersendfailureargs' desc='Arguments to after-send failure command'/>"
        + "<input name='cmdafterrecv' desc='Command to execute after receive'/>"
        + "<input name='cmdafterrecvargs' desc='Arguments to after-receive command'/>"
        + "<input name='cmdafterrecvfailure' desc='Command to execute after receive failure'/>"
        + "<input name='cmdafterrecvfailureargs' desc='Arguments to after-receive failure command'/>"
        + "<input name='cmdafterasyncmdn' desc='Command to execute after receive asynchronous MDN'/>"
        + "<input name='cmdafterasyncmdnargs' desc='Arguments to after-receive-async-mdn command'/>"
        + "<input name='cmdafterasyncmdnfailure' desc='Command to execute after receive asynchronous MDN failure'/>"
        + "<input name='cmdafterasyncmdnfailureargs' desc='Arguments to after-receive-async-mdn failure command'/>"
        + "<input name='dirincoming' desc='The directory for incoming files.'/>"
        + "<input name='diroutgoing' desc='The directory for outgoing files.'/>"
        + "<input name='dirsent' desc='The directory for sent files.'/>"
        + "<input name='dirdecodetemp' desc='The directory for temp decode incoming files.'/>"
        + "<input name='direncodetemp' desc='The directory for temp encode outgoing files.'/>"
        + "<input name='sslenabledprotocols#' desc='SSL protocols that are enabled when connecting to your trading partner.' values='SSLv2,SSLv3,TLSv1.0,TLSv1.1,TLSv1.2' default='TLSv1.1'/>"
        + "<input name='ftpremotehost' desc='FTP remote host name'/>"
        + "<input name='ftpport' desc='FTP remote Port'/>"
        + "<input name='ftpuser' desc='FTP user name'/>"
        + "<input name='ftppassword' desc='FTP password'/>"
        + "<input name='ftpuploadfiles' desc='If true, upload files from the outgoing dir to the remote server'/>"
        + "<input name='ftpuploaddir' desc='Folder where files in the outgoing dir should be uploaded'/>"
        + "<input name='ftpoverwritelocal' desc='If true, overwrite local files'/>"
        + "<input name='ftpdownloadfiles' desc='If true, download files from the remote server to the incoming directory'/>"
        + "<input name='ftpdownloaddir' desc='Path to the download folder on the remote server'/>"
        + "<input name='ftpdownloadfilemask' desc='File mask for downloaded files from the remote server.'/>"
        + "<input name='ftpdeldownloaded' desc='If true, delete downloaded files'/>"
        + "<input name='ftppollinginterval' desc='FTP Polling interval (minutes)'/>"
        + "<input name='uploadsingletransmission' desc='Whether to logoff after uploading a file.'/>"
        + "<input name='lastpoll' desc='FTP last poll'/>"
        + "<input name='ftpssltype' desc='Type of SSL to use for FTP connections'/>"
        + "<input name='ftpsslservercert' desc='FTP SSL Server Certificate'/>"
        + "<input name='reusesslsessionindi' desc='Whether the SSL session will be reused for the DI connection.'/>"
        + "<input name='reusepisslsessionindi' desc='Whether the PI SSL session will be reused for the DI connection.'/>"
        + "<input name='authmode' desc='SFTP Authentication Mode'/>"
        + "<input name='sshclientcert' desc='SFTP ssh client private key file. (PEM format)'/>"
        + "<input name='sshclientcertpassword' desc='Password of SFTP ssh client private key file'/>"
        + "<input name='serverhostkey' desc='Public key of the SFTP server which are connecting to.'/>"
        + "<input name='logsshpackets' desc='Whether nor not to log SSH packet information.'/>"
        + "<input name=alternatessidcode   desc='The identification code of the client. ' />"
        + "<input name=alternatesfidcode   desc='SFID code. (usually the same as the SSID code)' />"
        + "<input name=alternatepassword   desc='The password assigned to the client in the bilateral agreement.' />"
        + "<input name=serverssidcode      desc='The identification code of the server.' />"
        + "<input name=serversfidcode      desc='SFID code. (usually the same as the SSID code)' />"
        + "<input name=serverpassword      desc='The password assigned to the server in the bilateral agreement.' />"
        + "<input name=oftpversion         desc='Specify which version of the oftp protocol the component is using. (Ver1.2 is 0, Ver 1.3 is 1, Ver 1.4 is 2, Ver 2.0 is 3)' default='3' />"
        + "<input name=usessl              desc='Use this property to determine whether the bean uses SSL to connect with the RemoteHost. This property is only valid when using version 2.0 of the protocol.'/>"
        + "<input name=secureauthentication desc='If true, the bean will perform secure authentication when connecting to the server. This property is only valid when using version 2.0 of the protocol.'/>"
        + "<input name=signedreceipt       desc='Whether or not to require signed receipts.'/>"
        + "<input name=virtualfileformat   desc='The structure of the outgoing file.'/>"
        + "<input name=serverdownloadfiles desc='If true, incoming requests can download files.' />"
        + "<input name=serveruploadfiles   desc='If true, incoming requests will attempt to upload files.' />"
        + "<input name=syncdownloadmodel   desc='The model download sync processing.'/>"
        + "<input name=syncuploadmodel     desc='The model upload sync processing.'/>"
        + "<input name='authchallengecert' desc='Certificate used for the OFTP authentication challenge.'/>"
        + "<input name='signcert' desc='OFTP data verification certificate.'/>"
        + "<input name='receiptsigncert' desc='OFTP receipt verification certificate.'/>"
        + "<input name='rollovercert' desc='OFTP rollover certificate.'/>"
        + "<input name=routingpartner      desc='The partner via routing gateway.' />"
        + "<input name=maxrecordsize       desc='Length in octets of the longest logical record which may be transferred.' />"
        + "<input name=filedescription     desc='The description of virtual file.'/>"
        + "<output name='orgname' desc='The organization Name.' />"
        + "<output name='warning#' desc='Any warning messages during an update'  />"
        + "</rsb:info>";
      }
    /// <summary>
    /// Runs the whole save. Data directory setup comes first, then the app and group lookups, then
    /// the save for the chosen type. Any exception is rethrown as a SetPartner error.
    /// </summary>
    public void Exec(RSBContext context)
      {
      try
        {
        //initialize
        if (string.IsNullOrEmpty(Path))
          {
          // Path comes from the PathHelper base class. A Path already set is kept, and only an
          // empty one is filled from the "datadir" input mapped by the context.
          Path = context.MapPath(context.GetInput("datadir"));
          }
        QuadeRix.ProfileManager partner = new QuadeRix.ProfileManager(null, this);
        // The partner is written under the data directory, which is made here on first use.
        if (!string.IsNullOrEmpty(Path)) System.IO.Directory.CreateDirectory(Path);
        // Called only after the directory has been created, so the profile manager receives a path
        // that exists whenever Path is non-empty.
        partner.GetConfigValue(Path);
        string orgName = context.GetInput("orgname");
        if (orgName != null)
          {
          // Trimming lets " Acme " and "Acme" compare equal in the duplicate check below.
          orgName = orgName.Trim();
          }
        // The new name and the current name are kept apart. OrgName is what gets saved, while
        // orgName says which existing partner is being edited.
        OrgName = context.GetInput("neworgname");
        if (OrgName != null)
          {
          OrgName = OrgName.Trim();
          }
        string app = context.GetInput("app");
        ConnectionString = context.GetInput("conn");
        Provider = context.GetInput("provider");
        RSBItem parameters = context.CreateItem();
        parameters.SetAttr("paramname", "app", 0);
        // Single quotes are doubled before binding; for example, "Acme's app" becomes "Acme''s
        // app". The lookup and the insert both use this same form, so they stay consistent with
        // each other.
        parameters.SetAttr("paramvalue", app.Replace("'", "''"), 0);
        // The app tables are set up before the first query against cdata_apps.
        SqliteCommands.CreateAppTables(context, Provider, ConnectionString, "");
        // A select, insert if missing, then select again. The second select reads back the id of
        // the newly inserted row, so either way rows[0] holds the app's id.
        RSBItem[] rows = SqliteCommands.Query(context, Provider, ConnectionString, "SELECT id FROM cdata_apps WHERE app_name=@app", "", parameters);
        if (rows.Length == 0)
          {
          SqliteCommands.Query(context, Provider, ConnectionString, "INSERT INTO cdata_apps (app_name) VALUES (@app)", "", parameters);
          rows = SqliteCommands.Query(context, Provider, ConnectionString, "SELECT id FROM cdata_apps WHERE app_name=@app", "", parameters);
          }
        // If no row comes back even after the insert, indexing rows[0] throws, and the outer catch
        // reports that as a SetPartner error.
        AppId = rows[0].GetAttr("id");
        parameters = context.CreateItem();
        parameters.SetAttr("paramname", "group", 0);
        // The group name prefers the new name. With orgname "Acme" and neworgname "AcmeEU", the
        // lookup is for "AcmeEU". If both are empty, orgName is null, Replace throws, and the
        // outer catch reports it.
        parameters.SetAttr("paramvalue", (StringHelper.IsNullOrEmpty(OrgName) ? orgName : OrgName).Replace("'", "''"), 0);
        // A second pair at index 1 binds @appid, so a group name only has to be unique within its
        // app.
        parameters.SetAttr("paramname", "appid", 1);
        parameters.SetAttr("paramvalue", AppId.Replace("'", "''"), 1);
        rows = SqliteCommands.Query(context, Provider, ConnectionString, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", parameters);
        if (rows.Length == 0)
          {
          // A missing group is created and read back, the same way as the app row above.
          SqliteCommands.Query(context, Provider, ConnectionString, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", "", parameters);
          rows = SqliteCommands.Query(context, Provider, ConnectionString, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", parameters);
          }
        else if (StringHelper.IsNullOrEmpty(context.GetInput("orgname"))
            || (!StringHelper.IsNullOrEmpty(OrgName) && !OrgName.Equals(orgName)))
          {
          AddWarning(context, "The name '" + OrgName + "' already exists, please try other name.");
          // The item is pushed before the early return so that the caller still receives the
          // warning output.
          context.PushItem();
          return;
          }
        GroupId = rows[0].GetAttr("id");
        // The SQL builder, parameters and counter start fresh here, so properties staged by an
        // earlier Exec on this same instance are not written again.
        Sql = new Formattersu.TextBuilder();
        SqlParameters = context.CreateItem();
        SqlParameterCount = 0;
        if (!StringHelper.IsNullOrEmpty(orgName))
          {
          // Given only when an existing partner is being edited. The Save methods later save under
          // OrgName, which may be a different name.
          partner.SetPartnerName(orgName);
          }
        try
          {
          // A missing type defaults to AS2. Comparisons use ToUpper, so "sftp" and "SFTP" pick the
          // same branch.
          string type = StringHelper.DefaultIfEmpty(context.GetInput("type"), "AS2");
          if ("AS2".Equals(type.ToUpper()))
            {
            SaveAs2Settings(partner, context, Path);
            }
          else if ("FTP".Equals(type.ToUpper())
              || "SFTP".Equals(type.ToUpper())
              || "OFTP".Equals(type.ToUpper()))
            {
            // These protocol-specific methods only stage properties. Nothing is persisted until
            // SaveTransferSettings runs right after them.
            if ("FTP".Equals(type.ToUpper()))
              {
              SaveFtpSettings(partner, context, Path);
              }
            else if ("SFTP".Equals(type.ToUpper()))
              {
              SaveSftpSettings(partner, context, Path);
              }
            else if ("OFTP".Equals(type.ToUpper()))
              {
              SaveOftpSettings(partner, context, Path);
              }
            // Runs last for FTP, SFTP and OFTP. Its single REPLACE and profile save therefore
            // include the protocol-specific properties staged just before it.
            SaveTransferSettings(partner, context, Path);
            }
          else
            {
            // Thrown inside the try, so the finally below still pushes the item, and the outer
            // catch then wraps this error into another SetPartner error.
            throw As2Helpers.CreateError("SetPartner", "Unknown partner type.");
            }
          }
        finally
          {
          // The output item is pushed on success, when a Save method returns early with a warning,
          // and when the type is unknown.
          context.PushItem();
          }
        }
      catch (Exception ex)
        {
        // Every failure, including one already created by As2Helpers, is reported as a SetPartner
        // error carrying the exception's message.
        throw As2Helpers.CreateError("SetPartner", StringHelper.ExceptionMessage(ex));
        }
      }
    /// <summary>
    /// Stages every AS2 property, writes them all to the database, then saves the profile. Failures
    /// here become warnings rather than errors, so Exec still completes and pushes its item.
    /// </summary>
    private void SaveAs2Settings(QuadeRix.ProfileManager partner, RSBContext context, string dataDir)
      {
      try
        {
        //general
        if (StringHelper.IsNullOrEmpty(OrgName))
          {
          AddWarning(context, "The AS2 Identifier must be set");
          return;
          }

        // Organization is always staged with a non-empty value, so Sql is never empty when
        // SaveProperties runs below.
        SetProperty(partner, "Organization", OrgName);
        // Inputs that were not supplied come back null, and SetProperty skips them, so those
        // settings are neither written to the table nor set on the profile.
        SetProperty(partner, "FriendlyName", context.GetInput("friendlyname"));
        SetProperty(partner, "AS2Identifier", context.GetInput("as2identifier"));
        SetProperty(partner, "PartnerType", context.GetInput("type"));
        SetProperty(partner, "Url", context.GetInput("url"));
        SetProperty(partner, "OptionSign", context.GetInput("signoutgoing"));
        SetProperty(partner, "OptionEncrypt", context.GetInput("encryptoutgoing"));
        SetProperty(partner, "RequireSign", context.GetInput("signincoming"));
        SetProperty(partner, "RequireEncrypt", context.GetInput("encryptincoming"));
        SetProperty(partner, "OptionCompress", context.GetInput("compressoutgoing"));
        SetProperty(partner, "ConnectionTimeout", context.GetInput("connectiontimeout"));
        SetProperty(partner, "ForceFIPSCompliance", context.GetInput("forcefipscompliance"));
        SetProperty(partner, "SupportRestart", context.GetInput("supportrestart"));
        SetProperty(partner, "SupportChunkedEncoding", context.GetInput("supportchunkedencoding"));
        SetProperty(partner, "LogChunkedRequest", context.GetInput("logchunkedrequest"));
        SetProperty(partner, "HTTPSubject", context.GetInput("httpsubject"));
        SetProperty(partner, "RequestMDN", context.GetInput("requestmdn"));
        SetProperty(partner, "RequestMDNSigned", context.GetInput("reqmdnsigned"));
        SetProperty(partner, "RequestMDNSynchronous", context.GetInput("reqmdnsync"));
        SetProperty(partner, "AsyncMDNTimeout", context.GetInput("asyncmdntimeout"));
        SetProperty(partner, "AsyncMDNResponseTimeout", context.GetInput("asyncmdnresponsetimeout"));
        SetProperty(partner, "RequestSSLMDN", context.GetInput("reqsslmdn"));
        SetProperty(partner, "EncryptionCert", context.GetInput("encryptcert"));
        SetProperty(partner, "SigningCert", context.GetInput("signcert"));
        SetProperty(partner, "SSLCert", context.GetInput("sslacceptcert"));
        SetProperty(partner, "SSLClientCert", context.GetInput("sslclientcertfile"));
        SetProperty(partner, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
        SetProperty(partner, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
        SetProperty(partner, "HTTPAuth", context.GetInput("usehttpauth"));
        SetProperty(partner, "AuthScheme", context.GetInput("httpauthtype"));
        SetProperty(partner, "HTTPUser", context.GetInput("httpauthuser"));
        SetProperty(partner, "HTTPPassword", context.GetInput("httpauthpwd"));
        SetProperty(partner, "SafeInterval", context.GetInput("safeinterval"));
        SetProperty(partner, "AutomateSend", context.GetInput("automationenabled"));
        SetProperty(partner, "RetryInterval", context.GetInput("retryinterval"));
        SetProperty(partner, "MaxAttempts", context.GetInput("maxattempts"));
        SetProperty(partner, "EmailOnFail", context.GetInput("sendmailonautomationerror"));
        SetProperty(partner, "LocalAS2Identifier", context.GetInput("localas2identifier"));
        SetProperty(partner, "AlternateCert", context.GetInput("alternatecert"));
        SetProperty(partner, "AlternateCertPassword", context.GetInput("alternatecertpassword"));
        SetProperty(partner, "AlternateCertSubject", context.GetInput("alternatecertsubject"));

        // Command and argument inputs for each send, receive and async MDN event are stored as
        // plain setting strings.
        SetProperty(partner, "BeforeSend", context.GetInput("cmdbeforesend"));
        SetProperty(partner, "BeforeSendArgs", context.GetInput("cmdbeforesendargs"));
        SetProperty(partner, "AfterSend", context.GetInput("cmdaftersend"));
        SetProperty(partner, "AfterSendArgs", context.GetInput("cmdaftersendargs"));
        SetProperty(partner, "AfterSendFailure", context.GetInput("cmdaftersendfailure"));
        SetProperty(partner, "AfterSendFailureArgs", context.GetInput("cmdaftersendfailureargs"));
        SetProperty(partner, "AfterRecv", context.GetInput("cmdafterrecv"));
        SetProperty(partner, "AfterRecvArgs", context.GetInput("cmdafterrecvargs"));
        SetProperty(partner, "AfterRecvFailure", context.GetInput("cmdafterrecvfailure"));
        SetProperty(partner, "AfterRecvFailureArgs", context.GetInput("cmdafterrecvfailureargs"));
        SetProperty(partner, "AfterAsyncMDN", context.GetInput("cmdafterasyncmdn"));
        SetProperty(partner, "AfterAsyncMDNArgs", context.GetInput("cmdafterasyncmdnargs"));
        SetProperty(partner, "AfterAsyncMDNFailure", context.GetInput("cmdafterasyncmdnfailure"));
        SetProperty(partner, "AfterAsyncMDNFailureArgs", context.GetInput("cmdafterasyncmdnfailureargs"));

        // These inputs are read by name even though the descriptor does not list them, so a caller
        // can still pass them.
        SetProperty(partner, "AS2Version", context.GetInput("as2version"));
        SetProperty(partner, "DecodeQuotedPrintable", context.GetInput("decodequotedprintable"));
        SetProperty(partner, "EncryptionAlgorithm", context.GetInput("encryptionalgorithm"));
        SetProperty(partner, "SignatureAlgorithm", context.GetInput("signaturealgorithm"));
        SetProperty(partner, "MessageID", context.GetInput("messageid"));
        SetProperty(partner, "MDNOptions", context.GetInput("mdnoptions"));
        SetProperty(partner, "SendFilenameInContentType", context.GetInput("sendfilenameincontenttype"));
        SetProperty(partner, "InsituTestCase", context.GetInput("insitutestcase"));
        SetProperty(partner, "ParseFDAExtensions", context.GetInput("parsefdaextensions"));

        // Joins every value of the multi-valued "sslenabledprotocols" input with commas; for
        // example, TLSv1.1 and TLSv1.2 become "TLSv1.1,TLSv1.2".
        string protocols = "";
        for (int i = 0; i < context.GetInputCount("sslenabledprotocols"); i++)
          {
          protocols += (i > 0 ? "," : "") + context.GetInput("sslenabledprotocols", i);
          }
        // When no protocols are given, the result is an empty string rather than null. It is still
        // staged, so an empty value is written.
        SetProperty(partner, "SSLEnabledProtocols", protocols);
        SetProperty(partner, "DirIncoming", context.GetInput("dirincoming"));
        SetProperty(partner, "DirOutgoing", context.GetInput("diroutgoing"));
        SetProperty(partner, "DirSent", context.GetInput("dirsent"));
        SetProperty(partner, "DirDecodeTemp", context.GetInput("dirdecodetemp"));
        SetProperty(partner, "DirEncodeTemp", context.GetInput("direncodetemp"));

        //save
        SaveProperties(context);
        // The profile is saved only after the database REPLACE. If that statement throws, the
        // profile is not saved, and the failure becomes a warning.
        partner.SavePartner(OrgName);
        // Reports the name the partner was saved under, which is the new name.
        context.SetOutput("orgname", OrgName);
        }
      catch (Exception ex)
        {
        // Any exception, whether from the database or the profile save, turns into a "warning#"
        // output instead of failing the operation.
        AddWarning(context, StringHelper.ExceptionMessage(ex));
        }
      }
    /// <summary>
    /// The shared save step for FTP, SFTP and OFTP partners. It adds the common transfer properties
    /// to those staged by the protocol-specific method, then writes them all and saves the profile.
    /// </summary>
    private void SaveTransferSettings(QuadeRix.ProfileManager partner, RSBContext context, string dataDir)
      {
      try
        {
        //general
        if (StringHelper.IsNullOrEmpty(OrgName))
          {
          AddWarning(context, "The organization name must be set");
          return;
          }

        // As in the AS2 path, this guarantees at least one fragment in Sql before SaveProperties.
        SetProperty(partner, "Organization", OrgName);
        SetProperty(partner, "PartnerType", context.GetInput("type"));
        SetProperty(partner, "RemoteHost", context.GetInput("ftpremotehost"));
        SetProperty(partner, "RemotePort", context.GetInput("ftpport"));
        SetProperty(partner, "FTPUser", context.GetInput("ftpuser"));
        SetProperty(partner, "FTPPassword", context.GetInput("ftppassword"));
        SetProperty(partner, "ConnectionTimeout", context.GetInput("connectiontimeout"));
        SetProperty(partner, "Upload", context.GetInput("ftpuploadfiles"));
        SetProperty(partner, "RemotePathUpload", context.GetInput("ftpuploaddir"));
        SetProperty(partner, "OverwriteDownload", context.GetInput("ftpoverwritelocal"));
        SetProperty(partner, "Download", context.GetInput("ftpdownloadfiles"));
        SetProperty(partner, "RemotePathDownload", context.GetInput("ftpdownloaddir"));
        SetProperty(partner, "DownloadFileMask", context.GetInput("ftpdownloadfilemask"));
        SetProperty(partner, "Delete", context.GetInput("ftpdeldownloaded"));
        SetProperty(partner, "PollInterval", context.GetInput("ftppollinginterval"));
        SetProperty(partner, "SafeInterval", context.GetInput("safeinterval"));
        SetProperty(partner, "UploadSingleTransmission", context.GetInput("uploadsingletransmission"));

        SetProperty (partner, "AutomateSend", context.GetInput("automationenabled"));
        SetProperty (partner, "RetryInterval", context.GetInput("retryinterval"));
        SetProperty (partner, "MaxAttempts", context.GetInput("maxattempts"));
        SetProperty (partner, "EmailOnFail", context.GetInput("sendmailonautomationerror"));
        SetProperty (partner, "ForceFIPSCompliance", context.GetInput("forcefipscompliance"));

        SetProperty (partner, "BeforeSend", context.GetInput("cmdbeforesend"));
        SetProperty (partner, "BeforeSendArgs", context.GetInput("cmdbeforesendargs"));
        SetProperty (partner, "AfterSend", context.GetInput("cmdaftersend"));
        SetProperty (partner, "AfterSendArgs", context.GetInput("cmdaftersendargs"));
        SetProperty (partner, "AfterSendFailure", context.GetInput("cmdaftersendfailure"));
        SetProperty (partner, "AfterSendFailureArgs", context.GetInput("cmdaftersendfailureargs"));
        SetProperty (partner, "AfterRecv", context.GetInput("cmdafterrecv"));
        SetProperty (partner, "AfterRecvArgs", context.GetInput("cmdafterrecvargs"));
        SetProperty (partner, "AfterRecvFailure", context.GetInput("cmdafterrecvfailure"));
        SetProperty (partner, "AfterRecvFailureArgs", context.GetInput("cmdafterrecvfailureargs"));

        // Extra inputs that the descriptor does not list are still read here by name.
        SetProperty (partner, "LastPoll", context.GetInput("lastpoll"));
        SetProperty (partner, "LocalFileScheme", context.GetInput("localfilescheme"));
        SetProperty (partner, "AfterConnect", context.GetInput("afterconnect"));
        SetProperty (partner, "AfterGet", context.GetInput("afterget"));
        SetProperty (partner, "AfterPut", context.GetInput("afterput"));
        SetProperty (partner, "BeforeGet", context.GetInput("beforeget"));
        SetProperty (partner, "BeforePut", context.GetInput("beforeput"));
        SetProperty (partner, "TempDownloadExtension", context.GetInput("tempdownloadextension"));
        SetProperty (partner, "TempDownloadPath", context.GetInput("tempdownloadpath"));
        SetProperty (partner, "TempExtension", context.GetInput("tempextension"));
        SetProperty (partner, "TempPath", context.GetInput("temppath"));
        SetProperty (partner, "RecurseSubdirectories", context.GetInput("recursesubdirectories"));
        SetProperty (partner, "DirIncoming", context.GetInput("dirincoming"));
        SetProperty (partner, "DirOutgoing", context.GetInput("diroutgoing"));
        SetProperty (partner, "DirSent", context.GetInput("dirsent"));

        // These sync model inputs are saved for every transfer type.
        SetProperty (partner, "SyncDownloadModel", context.GetInput("syncdownloadmodel"));
        SetProperty (partner, "SyncUploadModel", context.GetInput("syncuploadmodel"));

        // Builds the same comma-joined protocol list as the AS2 path. An empty list is still
        // staged as an empty string.
        string protocols = "";
        for (int i = 0; i < context.GetInputCount("sslenabledprotocols"); i++)
          {
          protocols += (i > 0 ? "," : "") + context.GetInput("sslenabledprotocols", i);
          }
        SetProperty (partner, "SSLEnabledProtocols", protocols);
        //save
        SaveProperties(context);
        // Runs after the REPLACE statement, for the same reason as in SaveAs2Settings.
        partner.SavePartner(OrgName);
        context.SetOutput("orgname", OrgName);
        }
      catch (Exception ex)
        {
        // Failures become warnings here too. SaveSftpSettings, SaveFtpSettings and
        // SaveOftpSettings have no catch of their own, so an exception in them reaches Exec and
        // becomes an error instead.
        AddWarning(context, StringHelper.ExceptionMessage(ex));
        }
      }
    /// <summary>
    /// Every warning goes to the "warning#" output, the one the descriptor declares.
    /// </summary>
    private void AddWarning(RSBContext context, string message)
      {
      context.SetOutput("warning#", message);
      }
    /// <summary>
    /// Stages the SSH authentication, key and host key settings. It depends on GroupId and on the
    /// fresh SQL state that Exec set up.
    /// </summary>
    private void SaveSftpSettings(QuadeRix.ProfileManager partner, RSBContext context, string dataDir)
      {
      //ssh
      SetProperty(partner, "AuthMode", context.GetInput("authmode"));
      SetProperty(partner, "SSHClientCert", context.GetInput("sshclientcert"));
      SetProperty(partner, "SSHClientCertPassword", context.GetInput("sshclientcertpassword"));
      SetProperty(partner, "ServerHostKey", context.GetInput("serverhostkey"));
      SetProperty(partner, "SSHEncryptionAlgorithms", context.GetInput("sshencryptionalgorithms"));
      SetProperty(partner, "LogSSHPackets", context.GetInput("logsshpackets"));
      }
    /// <summary>
    /// Stages the FTP SSL and connection-mode settings. The client certificate inputs have the same
    /// names as the AS2 ones.
    /// </summary>
    private void SaveFtpSettings(QuadeRix.ProfileManager partner, RSBContext context, string dataDir)
      {
      //FTP client cert
      SetProperty(partner, "SSLMode", context.GetInput("ftpssltype"));
      SetProperty(partner, "SSLServerCert", context.GetInput("ftpsslservercert"));
      SetProperty(partner, "SSLClientCert", context.GetInput("sslclientcertfile"));
      SetProperty(partner, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
      SetProperty(partner, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
      SetProperty(partner, "ReuseSSLSessionInDI", context.GetInput("reusesslsessionindi"));
      SetProperty(partner, "ReusePISSLSessionInDI", context.GetInput("reusepisslsessionindi"));
      SetProperty(partner, "Active", context.GetInput("active"));
      SetProperty(partner, "ActiveModePORTAddress", context.GetInput("activemodeportaddress"));
      SetProperty(partner, "PortRange", context.GetInput("portrange"));
      SetProperty(partner, "UseClearChannel", context.GetInput("useclearchannel"));
      SetProperty(partner, "UseClearDataChannel", context.GetInput("usecleardatachannel"));
      SetProperty(partner, "UseEPSV", context.GetInput("useepsv"));
      SetProperty(partner, "UseFSwitch", context.GetInput("usefswitch"));
      SetProperty(partner, "UseOldAUTHSSL", context.GetInput("useoldauthssl"));
      SetProperty(partner, "UseProtWhenImplicit", context.GetInput("useprotwhenimplicit"));
      SetProperty(partner, "UseRemoteHostAddressForPassive", context.GetInput("useremotehostaddressforpassive"));
      SetProperty(partner, "UseSimpleDirList", context.GetInput("usesimpledirlist"));
      }
    /// <summary>
    /// Stages the OFTP identity, security and advanced settings. Several of them, such as the
    /// alternate and signing certificates, read the same input names as the AS2 path.
    /// </summary>
    private void SaveOftpSettings(QuadeRix.ProfileManager partner, RSBContext context, string dataDir)
      {
      //general
      SetProperty(partner, "AlternateSSIDCode", context.GetInput("alternatessidcode"));
      SetProperty(partner, "AlternateSFIDCode", context.GetInput("alternatesfidcode"));
      SetProperty(partner, "AlternatePassword", context.GetInput("alternatepassword"));
      SetProperty(partner, "AlternateCert", context.GetInput("alternatecert"));
      SetProperty(partner, "AlternateCertPassword", context.GetInput("alternatecertpassword"));
      SetProperty(partner, "AlternateCertSubject", context.GetInput("alternatecertsubject"));
      SetProperty(partner, "ServerSSIDCode", context.GetInput("serverssidcode"));
      SetProperty(partner, "ServerSFIDCode", context.GetInput("serversfidcode"));
      SetProperty(partner, "ServerPassword", context.GetInput("serverpassword"));
      // Stored exactly as given. The descriptor documents a default of 3, but nothing here applies
      // that default.
      SetProperty(partner, "OFTPVersion", context.GetInput("oftpversion"));
      //security
      SetProperty(partner, "SSLClientCert", context.GetInput("sslclientcertfile"));
      SetProperty(partner, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
      SetProperty(partner, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
      SetProperty(partner, "EncryptionCert", context.GetInput("encryptcert"));
      SetProperty(partner, "EncryptionCertMatchPattern", context.GetInput("encryptcertmatchpattern"));
      SetProperty(partner, "SigningCert", context.GetInput("signcert"));
      SetProperty(partner, "SSLCert", context.GetInput("sslacceptcert"));
      SetProperty(partner, "SSLCertMatchPattern", context.GetInput("sslacceptcertmatchpattern"));
      SetProperty(partner, "UseSSL", context.GetInput("usessl"));
      SetProperty(partner, "SecureAuthentication", context.GetInput("secureauthentication"));
      SetProperty(partner, "SignedReceipt", context.GetInput("signedreceipt"));
      SetProperty(partner, "OptionSign", context.GetInput("signoutgoing"));
      SetProperty(partner, "OptionEncrypt", context.GetInput("encryptoutgoing"));
      SetProperty(partner, "OptionCompress", context.GetInput("compressoutgoing"));
      SetProperty(partner, "VirtualFileFormat", context.GetInput("virtualfileformat"));
      SetProperty(partner, "ServerDownloadFiles", context.GetInput("serverdownloadfiles"));
      SetProperty(partner, "ServerUploadFiles", context.GetInput("serveruploadfiles"));
      //advanced
      SetProperty(partner, "AuthChallengeCert", context.GetInput("authchallengecert"));
      SetProperty(partner, "AuthChallengeCertMatchPattern", context.GetInput("authchallengecertmatchpattern"));
      SetProperty(partner, "SignCertMatchPattern", context.GetInput("signcertmatchpattern"));
      SetProperty(partner, "ReceiptSignCert", context.GetInput("receiptsigncert"));
      SetProperty(partner, "ReceiptSignCertMatchPattern", context.GetInput("receiptsigncertmatchpattern"));
      SetProperty(partner, "RolloverCert", context.GetInput("rollovercert"));
      SetProperty(partner, "RolloverVerifyCert", context.GetInput("rolloververifycert"));
      SetProperty(partner, "RoutingPartner", context.GetInput("routingpartner"));
      SetProperty(partner, "MaxRecordSize", context.GetInput("maxrecordsize"));
      SetProperty(partner, "EncryptionAlgorithm", context.GetInput("encryptionalgorithm"));
      SetProperty(partner, "FileDescriptionMap", context.GetInput("filedescriptionmap"));
      SetProperty(partner, "VirtualFilenameMap", context.GetInput("virtualfilenamemap"));
      SetProperty(partner, "EnforceProtocolVersion", context.GetInput("enforceprotocolversion"));
      SetProperty(partner, "ConnectToReceive", context.GetInput("connecttoreceive"));
      }
    /// <summary>
    /// Stages one property in two places: it sets it on the profile, and it adds a SELECT fragment
    /// plus a bound parameter for the later REPLACE. The SQL fragment is added before the profile
    /// setting.
    /// </summary>
    private void SetProperty(QuadeRix.ProfileManager partner, string name, string value)
      {
      // Null means the input was not supplied, so the property is left untouched. An empty string
      // is not null, so it is still staged.
      if (value == null)
        {
        return;
        }
      // " UNION ALL" goes only between fragments, so the first property starts the list without
      // it.
      if (Sql.GetLength() > 0)
        {
        Sql.AppendString(" UNION ALL");
        }
      // Each value gets its own parameter name. For example, with two properties staged before it,
      // this call binds "@propvalue2" at index 2.
      string paramName = "propvalue" + SqlParameterCount;
      SqlParameters.SetAttr("paramname", paramName, SqlParameterCount);
      SqlParameters.SetAttr("paramvalue", value, SqlParameterCount);
      SqlParameterCount++;
      // The group id and the property name are written into the SQL text as literals, and only the
      // value goes through a parameter. For example, GroupId "7" and name "Url" give " SELECT '7',
      // 'Url', @propvalue0".
      Sql.AppendString(" SELECT '").AppendString(GroupId).AppendString("', '").AppendString(name).AppendString("', @")
        .AppendString(paramName);

      // The profile receives the raw value, the same one that was bound as the SQL parameter.
      partner.SetSetting(name, value);
      }
    /// <summary>
    /// Writes every staged property in one statement: the REPLACE header followed by the UNION ALL
    /// chain of SELECTs collected in Sql, with SqlParameters supplying the values.
    /// </summary>
    private void SaveProperties(RSBContext context)
      {
      // Sql is turned into a string through concatenation. The column order group_id, prop_name,
      // prop_value matches the order of the three values in each SELECT fragment.
      SqliteCommands.BuildQuery(context, Provider, ConnectionString,
        "REPLACE INTO cdata_properties(group_id, prop_name, prop_value) " + Sql, "", SqlParameters, 2);
      }
    }
  }
