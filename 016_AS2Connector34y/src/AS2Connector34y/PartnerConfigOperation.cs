/*
 * Saves a trading partner's settings for AS2, FTP, SFTP or OFTP as name/value rows in a SQL
 * properties table, grouped by app and organization. Exec finds or creates the app row and the
 * group row for the organization. It then dispatches on the type input to setter methods, which
 * read inputs and pass each one to AddSetStatement. AddSetStatement appends one SELECT row to the
 * shared Builder and also records the pair on the secure store client, and ApplyPartnerSettings
 * then runs a single REPLACE INTO over all the rows. GroupId must be set and Builder reset before
 * any setter runs, because every row embeds GroupId; problems come back as warning# outputs or as
 * protocol exceptions.
 */
using System;
using System.IO;
using System.Runtime;
using System.Data.Common;
using Microsoft.VisualBasic;

using MelmeTro;

namespace AS2Connector34y
{
  /// <summary>
  /// The fields below carry state from Exec into the setter methods during one call. Exec
  /// overwrites them each time, so each call starts from the app, group and builder it resolves
  /// itself.
  /// </summary>
  public class PartnerConfigOperation : PartnerContext, MelmeTro.RSBOperation
  {
    /// <summary>
    /// Returns the operation's metadata as an XML string. Each input element names a parameter;
    /// req='true' marks app as the one required input, values lists the allowed choices, and the
    /// output elements name what Exec may set. Names ending in # are the repeatable ones:
    /// sslenabledprotocols is read by index, and warning# may be set once per problem.
    /// </summary>
    public string Info()
    {
      // The type input's values AS2, FTP, SFTP and OFTP match the branches in Exec. Most other
      // inputs are consumed by only one partner type's setter.
      return 
        "<rsb:info desc='Sets the configuration information for a trading partner'>" +
        "<ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/>" +
        "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>" +
        "<input name='conn' desc='The connection string' />" +
        "<input name='app' desc='The app name of settings.' req='true'/>" +
        "<input name='orgname' desc='The organization Name.'/>" +
        "<input name='neworgname' desc='The new organization Name.'/>" +
        "<input name='friendlyname' desc='The friendly name'/>" +
        "<input name='as2identifier' desc='The as2 identifier, if different from the organization name.'/>" +
        "<input name='type' desc='Partner type' values='AS2,FTP,SFTP,OFTP'/>" +
        "<input name='url' desc='Partner URL'/>" +
        "<input name='signoutgoing' desc='If true, outgoing messages are signed'/>" +
        "<input name='encryptoutgoing' desc='If true, outgoing messages are encrypted'/>" +
        "<input name='signincoming' desc='If true, incoming messages must be signed'/>" +
        "<input name='encryptincoming' desc='If true, incoming messages must be encrypted'/>" +
        "<input name='compressoutgoing' desc='If true, outgoing messages are compressed'/>" +
        "<input name='connectiontimeout' desc='Connection Timeout in seconds'/>" +
        "<input name='forcefipscompliance' desc='If true, force FIPS compliance'/>" +
        "<input name='supportrestart' desc='If true, the partner will support the restart feature of AS2.'/>" +
        "<input name='supportchunkedencoding' desc='If true, the partner will support the chunked tranfer encoding feature of AS2.'/>" +
        "<input name='logchunkedrequest' desc='If true, the partner will log the chunked tranfer request of AS2.'/>" +
        "<input name='safeinterval' desc='The safe interval for sending or uploading, in seconds'/>" +
        "<input name='insitutestcase' desc='Insitu test case.'/>" +
        "<input name='parsefdaextensions'  desc='The FDA requires additional headers which allow for specific processing in their data centers.  When setting this option to true, the file name placed in the outgoing folder should have the FDA Center and FDA Submission type as the first two parts of the name separated by periods.  For example, the file name CDRH.Adverse_Events.myfile.tar.gz will be sent with the FDA required headers X-Cyclone-Metadata-FdaCenter: CDRH and X-Cyclone-Metadata-FdaSubmissionType: Adverse_Events, and the file name will be myfile.tar.gz.'/>" +
        "<input name='httpsubject' desc='The Subject header to include for outgoing messages.'/>" +
        "<input name='requestmdn' desc='If true, request an MDN receipt'/>" +
        "<input name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>" +
        "<input name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>" +
        "<input name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this value is set to 60 seconds.'/>" +
        "<input name='asyncmdnresponsetimeout' desc='The timeout for waiting for asynchronous MDN receipts. By default, this value is set to 5 minutes.'/>" +
        "<input name='reqsslmdn' desc='Use the AsyncMDNSSLURL'/>" +
        "<input name='encryptcert' desc='Encryption certificate'/>" +
        "<input name='signcert' desc='Signing certificate'/>" +
        "<input name='sslacceptcert' desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />" +
        "<input name='sslclientcertfile' desc='Path to PFX file containing the certificate'/>" +
        "<input name='sslclientcertpwd' desc='Password for client cert'/>" +
        "<input name='sslclientcertsubject' desc='Subject for client cert'/>" +
        "<input name='usehttpauth' desc='If true, use HTTP authentication'/>" +
        "<input name='httpauthtype' desc='HTTP authentication type (basic, digest)'/>" +
        "<input name='httpauthuser' desc='HTTP authentication user name'/>" +
        "<input name='httpauthpwd' desc='HTTP authentication password'/>" +
        "<input name='automationenabled' desc='If true, enable automation'/>" +
        "<input name='retryinterval' desc='The retry interval, in minutes'/>" +
        "<input name='maxattempts' desc='Maximum number of retries'/>" +
        "<input name='sendmailonautomationerror' desc='If true, send an email to administration if an error is encountered during automation'/>" +
        "<input name='localas2identifier' desc='Local as2 identifier'/>" +
        "<input name='alternatecert' desc='Alternate cert'/>" +
        "<input name='alternatecertsubject' desc='Alternate cert subject'/>" +
        "<input name='alternatecertpassword' desc='Alternate cert password'/>" +
        "<input name='invalidfilenamemdnaction' desc='Invalid Filename Mdn Action.' values='Continue, Warning, Failure' def='Continue'/>" +
        "<input name='cmdbeforesend' desc='Command to execute before send'/>" +
        "<input name='cmdbeforesendargs' desc='Arguments to before-send command'/>" +
        "<input name='cmdaftersend' desc='Command to execute after send'/>" +
        "<input name='cmdaftersendargs' desc='Arguments to after-send command'/>" +
        "<input name='cmdaftersendfailure' desc='Command to execute after send failure'/>" +
        "<input name='cmdaftersendfailureargs' desc='Arguments to after-send failure command'/>" +
        "<input name='cmdafterrecv' desc='Command to execute after receive'/>" +
        "<input name='cmdafterrecvargs' desc='Arguments to after-receive command'/>" +
        "<input name='cmdafterrecvfailure' desc='Command to execute after receive failure'/>" +
        "<input name='cmdafterrecvfailureargs' desc='Arguments to after-receive failure command'/>" +
        "<input name='cmdafterasyncmdn' desc='Command to execute after receive asynchronous MDN'/>" +
        "<input name='cmdafterasyncmdnargs' desc='Arguments to after-receive-async-mdn command'/>" +
        "<input name='cmdafterasyncmdnfailure' desc='Command to execute after receive asynchronous MDN failure'/>" +
        "<input name='cmdafterasyncmdnfailureargs' desc='Arguments to after-receive-async-mdn failure command'/>" +
        "<input name='dirincoming' desc='The directory for incoming files.'/>" +
        "<input name='diroutgoing' desc='The directory for outgoing files.'/>" +
        "<input name='dirsent' desc='The directory for sent files.'/>" +
        "<input name='dirdecodetemp' desc='The directory for temp decode incoming files.'/>" +
        "<input name='direncodetemp' desc='The directory for temp encode outgoing files.'/>" +
        "<input name='sslenabledprotocols#' desc='SSL protocols that are enabled when connecting to your trading partner.' values='SSLv2,SSLv3,TLSv1.0,TLSv1.1,TLSv1.2' default='TLSv1.1'/>" +
        "<input name='ftpremotehost' desc='FTP remote host name'/>" +
        "<input name='ftpport' desc='FTP remote Port'/>" +
        "<input name='ftpuser' desc='FTP user name'/>" +
        "<input name='ftppassword' desc='FTP password'/>" +
        "<input name='ftpuploadfiles' desc='If true, upload files from the outgoing dir to the remote server'/>" +
        "<input name='ftpuploaddir' desc='Folder where files in the outgoing dir should be uploaded'/>" +
        "<input name='ftpoverwritelocal' desc='If true, overwrite local files'/>" +
        "<input name='ftpdownloadfiles' desc='If true, download files from the remote server to the incoming directory'/>" +
        "<input name='ftpdownloaddir' desc='Path to the download folder on the remote server'/>" +
        "<input name='ftpdownloadfilemask' desc='File mask for downloaded files from the remote server.'/>" +
        "<input name='ftpdeldownloaded' desc='If true, delete downloaded files'/>" +
        "<input name='ftppollinginterval' desc='FTP Polling interval (minutes)'/>" +
        "<input name='uploadsingletransmission' desc='Whether to logoff after uploading a file.'/>" +
        "<input name='lastpoll' desc='FTP last poll'/>" +
        "<input name='ftpssltype' desc='Type of SSL to use for FTP connections'/>" +
        "<input name='ftpsslservercert' desc='FTP SSL Server Certificate'/>" +
        "<input name='reusesslsessionindi' desc='Whether the SSL session will be reused for the DI connection.'/>" +
        "<input name='reusepisslsessionindi' desc='Whether the PI SSL session will be reused for the DI connection.'/>" +
        "<input name='authmode' desc='SFTP Authentication Mode'/>" +
        "<input name='sshclientcert' desc='SFTP ssh client private key file. (PEM format)'/>" +
        "<input name='sshclientcertpassword' desc='Password of SFTP ssh client private key file'/>" +
        "<input name='serverhostkey' desc='Public key of the SFTP server which are connecting to.'/>" +
        "<input name='logsshpackets' desc='Whether nor not to log SSH packet information.'/>" +
        "<input name=alternatessidcode   desc='The identification code of the client. ' />" +
        "<input name=alternatesfidcode   desc='SFID code. (usually the same as the SSID code)' />" +
        "<input name=alternatepassword   desc='The password assigned to the client in the bilateral agreement.' />" +
        "<input name=serverssidcode      desc='The identification code of the server.' />" +
        "<input name=serversfidcode      desc='SFID code. (usually the same as the SSID code)' />" +
        "<input name=serverpassword      desc='The password assigned to the server in the bilateral agreement.' />" +
        "<input name=oftpversion         desc='Specify which version of the oftp protocol the component is using. (Ver1.2 is 0, Ver 1.3 is 1, Ver 1.4 is 2, Ver 2.0 is 3)' default='3' />" +
        "<input name=usessl              desc='Use this property to determine whether the bean uses SSL to connect with the RemoteHost. This property is only valid when using version 2.0 of the protocol.'/>" +
        "<input name=secureauthentication desc='If true, the bean will perform secure authentication when connecting to the server. This property is only valid when using version 2.0 of the protocol.'/>" +
        "<input name=signedreceipt       desc='Whether or not to require signed receipts.'/>" +
        "<input name=virtualfileformat   desc='The structure of the outgoing file.'/>" +
        "<input name=serverdownloadfiles desc='If true, incoming requests can download files.' />" +
        "<input name=serveruploadfiles   desc='If true, incoming requests will attempt to upload files.' />" +
        "<input name=syncdownloadmodel   desc='The model download sync processing.'/>" +
        "<input name=syncuploadmodel     desc='The model upload sync processing.'/>" +
        "<input name='authchallengecert' desc='Certificate used for the OFTP authentication challenge.'/>" +
        "<input name='signcert' desc='OFTP data verification certificate.'/>" +
        "<input name='receiptsigncert' desc='OFTP receipt verification certificate.'/>" +
        "<input name='rollovercert' desc='OFTP rollover certificate.'/>" +
        "<input name=routingpartner      desc='The partner via routing gateway.' />" +
        "<input name=maxrecordsize       desc='Length in octets of the longest logical record which may be transferred.' />" +
        "<input name=filedescription     desc='The description of virtual file.'/>" +
        "<output name='orgname' desc='The organization Name.' />" +
        "<output name='warning#' desc='Any warning messages during an update'  />" +
        "</rsb:info>";
    }

    /// <summary>
    /// Collects the " SELECT ..." rows joined by UNION ALL. Exec replaces it with a fresh instance
    /// once GroupId is known, so rows from an earlier call are not applied again.
    /// </summary>
    internal App.Data.Sql.TextBuilder Builder = new App.Data.Sql.TextBuilder();
    /// <summary>
    /// Connection and Provider are taken from the conn and provider inputs and passed unchanged to
    /// every SqliteOperations call, including the final REPLACE.
    /// </summary>
    internal string Connection = null;
    internal string Provider = null;
    /// <summary>
    /// Holds the trimmed neworgname input. This is the name written as the Organization property
    /// and returned in the orgname output, while strOrgname in Exec holds the existing name used to
    /// find the store.
    /// </summary>
    internal string OrgName = null;
    /// <summary>
    /// AppId and GroupId are the id attributes read back from cdata_apps and cdata_groups rows.
    /// GroupId is embedded as a literal in every property row that AddSetStatement builds.
    /// </summary>
    internal string AppId = null;
    internal string GroupId = null;

    /// <summary>
    /// Runs in this order: resolve the data directory, read names and connection inputs, get or
    /// create the app id, get or create the group id (refusing name clashes), reset Builder, then
    /// dispatch on type. Any exception is rethrown as a protocol exception.
    /// </summary>
    public void Exec(RSBContext context) 
    {
      try
      {
        // DataDirectory is only derived when it is still empty. The datadir input defaults to an
        // empty string in Info and is mapped to a path through the context.
        if (DataDirectory == null || DataDirectory.Length == 0)
        {
          DataDirectory = context.MapPath(context.GetInput("datadir"));
        }

        QuadeRix.SecureStoreClient oDService = new QuadeRix.SecureStoreClient();
        // A fresh data folder (the program's profiles folder) is made here, where the partner is written.
        if (!QuadeRix.FileUtils.IsNullOrEmpty(DataDirectory)) QuadeRix.FileUtils.EnsureDirectory(DataDirectory);
        // The label is set from DataDirectory even when it is empty, because the directory step
        // above is skipped only in that case.
        oDService.SetLabel(DataDirectory);
        
        // A null orgname stays null, and any other value is trimmed, so "  Acme " becomes "Acme".
        // The later IsNullOrEmpty checks therefore see "" for a blank name.
        string strOrgname = (string)context.GetInput("orgname");
        if (strOrgname != null)
        {
          strOrgname = strOrgname.Trim();
        }

        // neworgname is the name that will be stored. It is required by every setter, so an update
        // has to send it even when the name is unchanged.
        this.OrgName = context.GetInput("neworgname");
        if (this.OrgName != null)
        {
          this.OrgName = this.OrgName.Trim();
        }

        // app is cast to String below. If it is missing, Replace on null throws, and the outer
        // catch reports that as a SetPartner protocol exception.
        object app = context.GetInput("app");
        Connection = context.GetInput("conn");
        Provider = context.GetInput("provider"); 

        // The item carries named parameters as paramname/paramvalue attribute pairs; index 0 binds
        // @app. Single quotes in the value are doubled, so O'Neil becomes O''Neil.
        RSBItem name = context.CreateItem();
        name.SetAttr("paramname", "app", 0);
        name.SetAttr("paramvalue", ((String)app).Replace("'", "''"), 0);

        // The app tables are created before the first SELECT so that the lookup below has tables
        // to read on a new database.
        QuadeRix.SqliteOperations.CreateAppTables(context, Provider, Connection, "");
        RSBItem[] appDefs = QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "SELECT id FROM cdata_apps WHERE app_name=@app", "", (RSBItem)name);
        // Uses a select, insert if missing, then select again pattern, so AppId always comes from
        // a row read from the table. Only the first row's id is used.
        if (appDefs.Length == 0)
        {
          QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "INSERT INTO cdata_apps (app_name) VALUES (@app)", "", (RSBItem)name);
          appDefs = QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "SELECT id FROM cdata_apps WHERE app_name=@app", "", (RSBItem)name);
        }
        AppId = (string)appDefs[0].GetAttr("id");

        // A fresh item holds two parameters: index 0 binds @group and index 1 binds @appid, so the
        // group name is unique only within one app.
        name = context.CreateItem();
        name.SetAttr("paramname", "group", 0);
        // The group is looked up by neworgname when given, else by orgname. If both are empty,
        // strOrgname may be null and Replace throws into the outer catch.
        name.SetAttr("paramvalue", (QuadeRix.FileUtils.IsNullOrEmpty(this.OrgName) ? strOrgname : this.OrgName).Replace("'", "''"), 0);
        name.SetAttr("paramname", "appid", 1);
        name.SetAttr("paramvalue", AppId.Replace("'", "''"), 1);
        RSBItem[] orgs = QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", (RSBItem)name);
        // When no group exists it is created and read back the same way as the app, giving a new
        // GroupId.
        if (orgs.Length == 0)
        {
          QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", "", (RSBItem)name);
          orgs = QuadeRix.SqliteOperations.QueryRowsWithParent(context, Provider, Connection, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", "", (RSBItem)name);
        }
        else
        {
          // An existing group is accepted only as an update of itself. With orgname empty (a
          // create), or with a neworgname that differs from orgname (a rename onto a taken name),
          // the call stops. For example, orgname "A" with neworgname "B" stops when "B" exists,
          // while orgname "A" with neworgname "A" goes on.
          if (QuadeRix.FileUtils.IsNullOrEmpty(context.GetInput("orgname"))
              || (!QuadeRix.FileUtils.IsNullOrEmpty(this.OrgName) && !this.OrgName.Equals(strOrgname)))
          {
            Warning(context, "The name '" + this.OrgName + "' already exists, please try other name.");
            // The item is pushed here because this early return happens before the try/finally
            // below that normally pushes it.
            context.PushItem();
            return;
          }
        }
        GroupId = (string)orgs[0].GetAttr("id");
        // The builder is reset only after GroupId is set, since every row appended from here on
        // embeds GroupId as a literal.
        Builder = new App.Data.Sql.TextBuilder();

        // The store is connected under the existing name only when orgname was supplied; a new
        // partner skips this step.
        if (!QuadeRix.FileUtils.IsNullOrEmpty(strOrgname))
        {
          oDService.ConnectStore(strOrgname);
        }

        try
        {
          // A missing or empty type falls back to "AS2". The comparisons use ToUpper, so "sftp"
          // and "SFTP" pick the same branch.
          string type = QuadeRix.FileUtils.DefaultIfEmpty(context.GetInput("type"), "AS2");

          if ("AS2".Equals(type.ToUpper()))
          {
            SetAS2Partner(oDService, context, DataDirectory);
          }
          else if ("FTP".Equals(type.ToUpper()) || "SFTP".Equals(type.ToUpper()) || "OFTP".Equals(type.ToUpper()) )
          {
            // The type-specific setter runs first and only appends statements. SetFTPPartner then
            // adds the shared FTP-family rows and applies them all in one REPLACE. These
            // type-specific setters have no catch of their own, so their exceptions reach the
            // outer catch instead of becoming warnings.
            if ("FTP".Equals(type.ToUpper()))
            {
              SetFTPSSLPartner(oDService, context, DataDirectory);
            }
            else if ("SFTP".Equals(type.ToUpper()))
            {
              SetSFTPPartner(oDService, context, DataDirectory);
            }
            else if ("OFTP".Equals(type.ToUpper()))
            {
              SetOFTPPartner(oDService, context, DataDirectory);
            }

            SetFTPPartner(oDService, context, DataDirectory);
          }
          else
          {
            // This exception still passes through the finally block, which pushes the item, and is
            // then rewrapped by the outer catch.
            throw MiscHelpers.CreateProtocolException("SetPartner", "Unknown partner type.");
          }
        }
        finally
        {
          // Pushing in finally means the caller gets an output item whether the setter succeeds,
          // warns or throws.
          context.PushItem();
        }
      }
      catch (Exception ex)
      {
        // Every failure, including the protocol exception thrown above, is rethrown as a
        // SetPartner protocol exception carrying the message from ExceptionMessage.
        throw MiscHelpers.CreateProtocolException("SetPartner", QuadeRix.FileUtils.ExceptionMessage(ex));
      }
    }

    /// <summary>
    /// Writes the AS2 settings for the group. It requires OrgName, and any exception becomes a
    /// warning# output rather than a thrown error, so Exec's catch never sees AS2 failures. The
    /// orgname output is set only when the whole save succeeds.
    /// </summary>
    private void SetAS2Partner(QuadeRix.SecureStoreClient oDService, RSBContext context, string strTpDataDir)
    {
      try
      {
        object app = context.GetInput("app");

        // Without neworgname nothing is written and only the warning is returned.
        if (QuadeRix.FileUtils.IsNullOrEmpty(OrgName))
        {
          Warning(context, "The AS2 Identifier must be set");
          return;
        }

        // Organization is always written first. Each later call skips inputs that were not
        // supplied, so the REPLACE touches only rows named in this call, and properties not sent
        // keep their stored values.
        this.AddSetStatement(oDService, "Organization", this.OrgName);
        this.AddSetStatement(oDService, "FriendlyName", context.GetInput("friendlyname"));
        this.AddSetStatement(oDService, "AS2Identifier", context.GetInput("as2identifier"));
        // PartnerType stores the raw type input. When type was absent, Exec still chose AS2, but
        // this value is null and is therefore not written.
        this.AddSetStatement(oDService, "PartnerType", context.GetInput("type"));
        this.AddSetStatement(oDService, "Url", context.GetInput("url"));
        this.AddSetStatement(oDService, "OptionSign", context.GetInput("signoutgoing"));
        this.AddSetStatement(oDService, "OptionEncrypt", context.GetInput("encryptoutgoing"));
        this.AddSetStatement(oDService, "RequireSign", context.GetInput("signincoming"));
        this.AddSetStatement(oDService, "RequireEncrypt", context.GetInput("encryptincoming"));
        this.AddSetStatement(oDService, "OptionCompress", context.GetInput("compressoutgoing"));
        this.AddSetStatement(oDService, "ConnectionTimeout", context.GetInput("connectiontimeout"));
        this.AddSetStatement(oDService, "ForceFIPSCompliance", context.GetInput("forcefipscompliance"));
        this.AddSetStatement(oDService, "SupportRestart", context.GetInput("supportrestart"));
        this.AddSetStatement(oDService, "SupportChunkedEncoding", context.GetInput("supportchunkedencoding"));
        this.AddSetStatement(oDService, "LogChunkedRequest", context.GetInput("logchunkedrequest"));
        this.AddSetStatement(oDService, "HTTPSubject", context.GetInput("httpsubject"));
        this.AddSetStatement(oDService, "RequestMDN", context.GetInput("requestmdn"));
        this.AddSetStatement(oDService, "RequestMDNSigned", context.GetInput("reqmdnsigned"));
        this.AddSetStatement(oDService, "RequestMDNSynchronous", context.GetInput("reqmdnsync"));
        this.AddSetStatement(oDService, "AsyncMDNTimeout", context.GetInput("asyncmdntimeout"));
        this.AddSetStatement(oDService, "AsyncMDNResponseTimeout", context.GetInput("asyncmdnresponsetimeout"));
        this.AddSetStatement(oDService, "RequestSSLMDN", context.GetInput("reqsslmdn"));
        // Input names and property names differ in places: sslacceptcert is stored as SSLCert and
        // sslclientcertfile as SSLClientCert. Renaming either side changes which row is updated.
        this.AddSetStatement(oDService, "EncryptionCert", context.GetInput("encryptcert"));
        this.AddSetStatement(oDService, "SigningCert", context.GetInput("signcert"));
        this.AddSetStatement(oDService, "SSLCert", context.GetInput("sslacceptcert"));
        this.AddSetStatement(oDService, "SSLClientCert", context.GetInput("sslclientcertfile"));
        this.AddSetStatement(oDService, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
        this.AddSetStatement(oDService, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
        this.AddSetStatement(oDService, "HTTPAuth", context.GetInput("usehttpauth"));
        this.AddSetStatement(oDService, "AuthScheme", context.GetInput("httpauthtype"));
        this.AddSetStatement(oDService, "HTTPUser", context.GetInput("httpauthuser"));
        this.AddSetStatement(oDService, "HTTPPassword", context.GetInput("httpauthpwd"));
        this.AddSetStatement(oDService, "SafeInterval", context.GetInput("safeinterval"));
        
        // The automation inputs map to AutomateSend, RetryInterval, MaxAttempts and EmailOnFail.
        // Values are stored as the strings received, with no range or type checks here.
        this.AddSetStatement(oDService, "AutomateSend", context.GetInput("automationenabled"));
        this.AddSetStatement(oDService, "RetryInterval", context.GetInput("retryinterval"));
        this.AddSetStatement(oDService, "MaxAttempts", context.GetInput("maxattempts"));
        this.AddSetStatement(oDService, "EmailOnFail", context.GetInput("sendmailonautomationerror"));
        
        this.AddSetStatement(oDService, "LocalAS2Identifier", context.GetInput("localas2identifier"));
        
        this.AddSetStatement(oDService, "AlternateCert", context.GetInput("alternatecert"));
        this.AddSetStatement(oDService, "AlternateCertPassword", context.GetInput("alternatecertpassword"));
        this.AddSetStatement(oDService, "AlternateCertSubject", context.GetInput("alternatecertsubject"));

        this.AddSetStatement(oDService, "BeforeSend", context.GetInput("cmdbeforesend"));
        this.AddSetStatement(oDService, "BeforeSendArgs", context.GetInput("cmdbeforesendargs"));
        this.AddSetStatement(oDService, "AfterSend", context.GetInput("cmdaftersend"));
        this.AddSetStatement(oDService, "AfterSendArgs", context.GetInput("cmdaftersendargs"));

        this.AddSetStatement(oDService, "AfterSendFailure", context.GetInput("cmdaftersendfailure"));
        this.AddSetStatement(oDService, "AfterSendFailureArgs", context.GetInput("cmdaftersendfailureargs"));

        this.AddSetStatement(oDService, "AfterRecv", context.GetInput("cmdafterrecv"));
        this.AddSetStatement(oDService, "AfterRecvArgs", context.GetInput("cmdafterrecvargs"));

        this.AddSetStatement(oDService, "AfterRecvFailure", context.GetInput("cmdafterrecvfailure"));
        this.AddSetStatement(oDService, "AfterRecvFailureArgs", context.GetInput("cmdafterrecvfailureargs"));

        this.AddSetStatement(oDService, "AfterAsyncMDN", context.GetInput("cmdafterasyncmdn"));
        this.AddSetStatement(oDService, "AfterAsyncMDNArgs", context.GetInput("cmdafterasyncmdnargs"));

        this.AddSetStatement(oDService, "AfterAsyncMDNFailure", context.GetInput("cmdafterasyncmdnfailure"));
        this.AddSetStatement(oDService, "AfterAsyncMDNFailureArgs", context.GetInput("cmdafterasyncmdnfailureargs"));

        // These options are passed through the same way as the rest: null is skipped and any other
        // string is stored verbatim.
        this.AddSetStatement(oDService, "AS2Version", context.GetInput("as2version"));
        this.AddSetStatement(oDService, "DecodeQuotedPrintable", context.GetInput("decodequotedprintable"));
        this.AddSetStatement(oDService, "EncryptionAlgorithm", context.GetInput("encryptionalgorithm"));
        this.AddSetStatement(oDService, "SignatureAlgorithm", context.GetInput("signaturealgorithm"));
        this.AddSetStatement(oDService, "MessageID", context.GetInput("messageid"));
        this.AddSetStatement(oDService, "MDNOptions", context.GetInput("mdnoptions"));
        this.AddSetStatement(oDService, "SendFilenameInContentType", context.GetInput("sendfilenameincontenttype"));
        this.AddSetStatement(oDService, "InsituTestCase", context.GetInput("insitutestcase"));
        this.AddSetStatement(oDService, "ParseFDAExtensions", context.GetInput("parsefdaextensions"));

        // Joins the repeated sslenabledprotocols inputs into one comma-separated value. For
        // example, TLSv1.1 and TLSv1.2 give "TLSv1.1,TLSv1.2". With no such input, str stays null
        // and no row is written.
        String str = null;
        if (context.GetInputCount("sslenabledprotocols") > 0)
        {
          str = "";
          for (int i = 0; i < context.GetInputCount("sslenabledprotocols"); i++)
          {
            str = str + (i > 0 ? "," : "") + context.GetInput("sslenabledprotocols", i);
          }
        }
        this.AddSetStatement(oDService, "SSLEnabledProtocols", (String)str);

        this.AddSetStatement(oDService, "DirIncoming", context.GetInput("dirincoming"));
        this.AddSetStatement(oDService, "DirOutgoing", context.GetInput("diroutgoing"));
        this.AddSetStatement(oDService, "DirSent", context.GetInput("dirsent"));
        this.AddSetStatement(oDService, "DirDecodeTemp", context.GetInput("dirdecodetemp"));
        this.AddSetStatement(oDService, "DirEncodeTemp", context.GetInput("direncodetemp"));
        // Applied only after every AddSetStatement, because the REPLACE uses whatever Builder
        // holds at this moment.
        ApplyPartnerSettings(context);

        // The store is removed under the new name after the properties are written, so a failed
        // REPLACE leaves the store untouched.
        oDService.RemoveStore(this.OrgName);
        context.SetOutput("orgname", this.OrgName);
      }
      catch (Exception ex)
      {
        // The exception text is reported as a warning, and the orgname output is left unset, which
        // tells a failed save apart from a successful one.
        this.Warning(context, QuadeRix.FileUtils.ExceptionMessage(ex));
      }
    }

    /// <summary>
    /// Writes the settings shared by FTP, SFTP and OFTP partners and performs the single apply for
    /// those types. Because Exec calls it after the type-specific setter, those rows are already in
    /// Builder and go into the same REPLACE.
    /// </summary>
    private void SetFTPPartner(QuadeRix.SecureStoreClient oDService, RSBContext context, string strTpDataDir)
    {
      try
      {
        object app = context.GetInput("app");

        // When neworgname is missing, this returns before ApplyPartnerSettings. Any rows the
        // type-specific setter already appended are never written, and Exec discards them on its
        // next call.
        if (QuadeRix.FileUtils.IsNullOrEmpty(OrgName))
        {
          Warning(context, "The organization name must be set");
          return;
        }

        this.AddSetStatement(oDService, "Organization", this.OrgName);

        this.AddSetStatement(oDService, "PartnerType", context.GetInput("type"));
        
        // The ftp* inputs map to generic property names such as RemoteHost and RemotePort, which
        // all three protocols share.
        this.AddSetStatement(oDService, "RemoteHost", context.GetInput("ftpremotehost"));
        this.AddSetStatement(oDService, "RemotePort", context.GetInput("ftpport"));

        this.AddSetStatement(oDService, "FTPUser", context.GetInput("ftpuser"));
        this.AddSetStatement(oDService, "FTPPassword", context.GetInput("ftppassword"));

        this.AddSetStatement(oDService, "ConnectionTimeout", context.GetInput("connectiontimeout"));

        this.AddSetStatement(oDService, "Upload", context.GetInput("ftpuploadfiles"));
        this.AddSetStatement(oDService, "RemotePathUpload", context.GetInput("ftpuploaddir"));

        // ftpoverwritelocal is stored as OverwriteDownload and ftpdeldownloaded as Delete.
        this.AddSetStatement(oDService, "OverwriteDownload", context.GetInput("ftpoverwritelocal"));

        this.AddSetStatement(oDService, "Download", context.GetInput("ftpdownloadfiles"));
        this.AddSetStatement(oDService, "RemotePathDownload", context.GetInput("ftpdownloaddir"));
        this.AddSetStatement(oDService, "DownloadFileMask", context.GetInput("ftpdownloadfilemask"));
        this.AddSetStatement(oDService, "Delete", context.GetInput("ftpdeldownloaded"));

        this.AddSetStatement(oDService, "PollInterval", context.GetInput("ftppollinginterval"));
        this.AddSetStatement(oDService, "SafeInterval", context.GetInput("safeinterval"));
        this.AddSetStatement(oDService, "UploadSingleTransmission", context.GetInput("uploadsingletransmission"));
        
        this.AddSetStatement(oDService, "AutomateSend", context.GetInput("automationenabled"));
        this.AddSetStatement(oDService, "RetryInterval", context.GetInput("retryinterval"));
        this.AddSetStatement(oDService, "MaxAttempts", context.GetInput("maxattempts"));
        this.AddSetStatement(oDService, "EmailOnFail", context.GetInput("sendmailonautomationerror"));

        this.AddSetStatement(oDService, "ForceFIPSCompliance", context.GetInput("forcefipscompliance"));

        this.AddSetStatement(oDService, "BeforeSend", context.GetInput("cmdbeforesend"));
        this.AddSetStatement(oDService, "BeforeSendArgs", context.GetInput("cmdbeforesendargs"));
        this.AddSetStatement(oDService, "AfterSend", context.GetInput("cmdaftersend"));
        this.AddSetStatement(oDService, "AfterSendArgs", context.GetInput("cmdaftersendargs"));

        this.AddSetStatement(oDService, "AfterSendFailure", context.GetInput("cmdaftersendfailure"));
        this.AddSetStatement(oDService, "AfterSendFailureArgs", context.GetInput("cmdaftersendfailureargs"));

        this.AddSetStatement(oDService, "AfterRecv", context.GetInput("cmdafterrecv"));
        this.AddSetStatement(oDService, "AfterRecvArgs", context.GetInput("cmdafterrecvargs"));

        this.AddSetStatement(oDService, "AfterRecvFailure", context.GetInput("cmdafterrecvfailure"));
        this.AddSetStatement(oDService, "AfterRecvFailureArgs", context.GetInput("cmdafterrecvfailureargs"));

        // LastPoll is written straight from the input, so a caller that omits it leaves the stored
        // value unchanged.
        this.AddSetStatement(oDService, "LastPoll", context.GetInput("lastpoll"));
        this.AddSetStatement(oDService, "LocalFileScheme", context.GetInput("localfilescheme"));
        this.AddSetStatement(oDService, "AfterConnect", context.GetInput("afterconnect"));
        this.AddSetStatement(oDService, "AfterGet", context.GetInput("afterget"));
        this.AddSetStatement(oDService, "AfterPut", context.GetInput("afterput"));
        this.AddSetStatement(oDService, "BeforeGet", context.GetInput("beforeget"));
        this.AddSetStatement(oDService, "BeforePut", context.GetInput("beforeput"));
        this.AddSetStatement(oDService, "TempDownloadExtension", context.GetInput("tempdownloadextension"));
        this.AddSetStatement(oDService, "TempDownloadPath", context.GetInput("tempdownloadpath"));
        this.AddSetStatement(oDService, "TempExtension", context.GetInput("tempextension"));
        this.AddSetStatement(oDService, "TempPath", context.GetInput("temppath"));
        this.AddSetStatement(oDService, "RecurseSubdirectories", context.GetInput("recursesubdirectories"));
        this.AddSetStatement(oDService, "DirIncoming", context.GetInput("dirincoming"));
        this.AddSetStatement(oDService, "DirOutgoing", context.GetInput("diroutgoing"));
        this.AddSetStatement(oDService, "DirSent", context.GetInput("dirsent"));
        this.AddSetStatement(oDService, "SyncDownloadModel", context.GetInput("syncdownloadmodel"));
        this.AddSetStatement(oDService, "SyncUploadModel", context.GetInput("syncuploadmodel"));

        // Uses the same comma join as the AS2 setter; no input means no SSLEnabledProtocols row.
        String str = null;
        if (context.GetInputCount("sslenabledprotocols") > 0)
        {
          str = "";
          for (int i = 0; i < context.GetInputCount("sslenabledprotocols"); i++)
          {
            str = str + (i > 0 ? "," : "") + context.GetInput("sslenabledprotocols", i);
          }
        }
        this.AddSetStatement(oDService, "SSLEnabledProtocols", (String)str);

        // All rows from the type-specific setter and from this method are written together here.
        ApplyPartnerSettings(context);

        oDService.RemoveStore(this.OrgName);
        context.SetOutput("orgname", this.OrgName);
      }
      catch (Exception ex)
      {
        this.Warning(context, QuadeRix.FileUtils.ExceptionMessage(ex));
      }
    }

    /// <summary>
    /// Only appends FTPS-specific rows and does not apply them. Exec follows it with SetFTPPartner,
    /// which does the apply. The client-certificate inputs use the same property names as the AS2
    /// setter.
    /// </summary>
    private void SetFTPSSLPartner(QuadeRix.SecureStoreClient oDService, RSBContext context, string strTpDataDir)
    {
      this.AddSetStatement(oDService, "SSLMode", context.GetInput("ftpssltype"));
      this.AddSetStatement(oDService, "SSLServerCert", context.GetInput("ftpsslservercert"));
      this.AddSetStatement(oDService, "SSLClientCert", context.GetInput("sslclientcertfile"));
      this.AddSetStatement(oDService, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
      this.AddSetStatement(oDService, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
      this.AddSetStatement(oDService, "ReuseSSLSessionInDI", context.GetInput("reusesslsessionindi"));
      this.AddSetStatement(oDService, "ReusePISSLSessionInDI", context.GetInput("reusepisslsessionindi"));
      this.AddSetStatement(oDService, "Active", context.GetInput("active"));
      this.AddSetStatement(oDService, "ActiveModePORTAddress", context.GetInput("activemodeportaddress"));
      this.AddSetStatement(oDService, "PortRange", context.GetInput("portrange"));
      this.AddSetStatement(oDService, "UseClearChannel", context.GetInput("useclearchannel"));
      this.AddSetStatement(oDService, "UseClearDataChannel", context.GetInput("usecleardatachannel"));
      this.AddSetStatement(oDService, "UseEPSV", context.GetInput("useepsv"));
      this.AddSetStatement(oDService, "UseFSwitch", context.GetInput("usefswitch"));
      this.AddSetStatement(oDService, "UseOldAUTHSSL", context.GetInput("useoldauthssl"));
      this.AddSetStatement(oDService, "UseProtWhenImplicit", context.GetInput("useprotwhenimplicit"));
      this.AddSetStatement(oDService, "UseRemoteHostAddressForPassive", context.GetInput("useremotehostaddressforpassive"));
      this.AddSetStatement(oDService, "UseSimpleDirList", context.GetInput("usesimpledirlist"));
    }

    /// <summary>
    /// Only appends SFTP key and authentication rows. They are written when SetFTPPartner applies
    /// the builder.
    /// </summary>
    private void SetSFTPPartner(QuadeRix.SecureStoreClient oDService, RSBContext context, string strTpDataDir)
    {
      this.AddSetStatement(oDService, "AuthMode", context.GetInput("authmode"));
      this.AddSetStatement(oDService, "SSHClientCert", context.GetInput("sshclientcert"));
      this.AddSetStatement(oDService, "SSHClientCertPassword", context.GetInput("sshclientcertpassword"));
      this.AddSetStatement(oDService, "ServerHostKey", context.GetInput("serverhostkey"));
      this.AddSetStatement(oDService, "SSHEncryptionAlgorithms", context.GetInput("sshencryptionalgorithms"));
      this.AddSetStatement(oDService, "LogSSHPackets", context.GetInput("logsshpackets"));
    }

    /// <summary>
    /// Only appends OFTP rows, including certificates and their match patterns. The signcert input
    /// is stored as SigningCert, the same property name the AS2 setter uses, and everything here is
    /// applied by SetFTPPartner.
    /// </summary>
    private void SetOFTPPartner(QuadeRix.SecureStoreClient oDService, RSBContext context, string strTpDataDir)
    {
      this.AddSetStatement(oDService, "AlternateSSIDCode", context.GetInput("alternatessidcode"));
      this.AddSetStatement(oDService, "AlternateSFIDCode", context.GetInput("alternatesfidcode"));
      this.AddSetStatement(oDService, "AlternatePassword", context.GetInput("alternatepassword"));
      this.AddSetStatement(oDService, "AlternateCert", context.GetInput("alternatecert"));
      this.AddSetStatement(oDService, "AlternateCertPassword", context.GetInput("alternatecertpassword"));
      this.AddSetStatement(oDService, "AlternateCertSubject", context.GetInput("alternatecertsubject"));
      this.AddSetStatement(oDService, "ServerSSIDCode", context.GetInput("serverssidcode"));
      this.AddSetStatement(oDService, "ServerSFIDCode", context.GetInput("serversfidcode"));
      this.AddSetStatement(oDService, "ServerPassword", context.GetInput("serverpassword"));
      this.AddSetStatement(oDService, "OFTPVersion", context.GetInput("oftpversion"));
      this.AddSetStatement(oDService, "SSLClientCert", context.GetInput("sslclientcertfile"));
      this.AddSetStatement(oDService, "SSLClientCertPassword", context.GetInput("sslclientcertpwd"));
      this.AddSetStatement(oDService, "SSLClientCertSubject", context.GetInput("sslclientcertsubject"));
      this.AddSetStatement(oDService, "EncryptionCert", context.GetInput("encryptcert"));
      this.AddSetStatement(oDService, "EncryptionCertMatchPattern", context.GetInput("encryptcertmatchpattern"));
      this.AddSetStatement(oDService, "SigningCert", context.GetInput("signcert"));
      this.AddSetStatement(oDService, "SSLCert", context.GetInput("sslacceptcert"));
      this.AddSetStatement(oDService, "SSLCertMatchPattern", context.GetInput("sslacceptcertmatchpattern"));
      this.AddSetStatement(oDService, "UseSSL", context.GetInput("usessl"));
      this.AddSetStatement(oDService, "SecureAuthentication", context.GetInput("secureauthentication"));
      this.AddSetStatement(oDService, "SignedReceipt", context.GetInput("signedreceipt"));
      this.AddSetStatement(oDService, "OptionSign", context.GetInput("signoutgoing"));
      this.AddSetStatement(oDService, "OptionEncrypt", context.GetInput("encryptoutgoing"));
      this.AddSetStatement(oDService, "OptionCompress", context.GetInput("compressoutgoing"));
      this.AddSetStatement(oDService, "VirtualFileFormat", context.GetInput("virtualfileformat"));
      this.AddSetStatement(oDService, "ServerDownloadFiles", context.GetInput("serverdownloadfiles"));
      this.AddSetStatement(oDService, "ServerUploadFiles", context.GetInput("serveruploadfiles"));
      this.AddSetStatement(oDService, "AuthChallengeCert", context.GetInput("authchallengecert"));
      this.AddSetStatement(oDService, "AuthChallengeCertMatchPattern", context.GetInput("authchallengecertmatchpattern"));
      this.AddSetStatement(oDService, "SignCertMatchPattern", context.GetInput("signcertmatchpattern"));
      this.AddSetStatement(oDService, "ReceiptSignCert", context.GetInput("receiptsigncert"));
      this.AddSetStatement(oDService, "ReceiptSignCertMatchPattern", context.GetInput("receiptsigncertmatchpattern"));
      this.AddSetStatement(oDService, "RolloverCert", context.GetInput("rollovercert"));
      this.AddSetStatement(oDService, "RolloverVerifyCert", context.GetInput("rolloververifycert"));
      this.AddSetStatement(oDService, "RoutingPartner", context.GetInput("routingpartner"));
      this.AddSetStatement(oDService, "MaxRecordSize", context.GetInput("maxrecordsize"));
      this.AddSetStatement(oDService, "EncryptionAlgorithm", context.GetInput("encryptionalgorithm"));
      this.AddSetStatement(oDService, "FileDescriptionMap", context.GetInput("filedescriptionmap"));
      this.AddSetStatement(oDService, "VirtualFilenameMap", context.GetInput("virtualfilenamemap"));
      this.AddSetStatement(oDService, "EnforceProtocolVersion", context.GetInput("enforceprotocolversion"));
      this.AddSetStatement(oDService, "ConnectToReceive", context.GetInput("connecttoreceive"));
    }

    /// <summary>
    /// Sets the repeatable warning# output declared in Info. Both the validation checks and the
    /// catch blocks use it in place of throwing.
    /// </summary>
    private void Warning(RSBContext context, string msg)
    {
      context.SetOutput("warning#", msg);
    }

    /// <summary>
    /// Records one property in two places: as a row in Builder and on the store client. For
    /// example, with GroupId "7", the calls Organization=Acme and then Url=x build " SELECT '7',
    /// 'Organization', 'Acme' UNION ALL SELECT '7', 'Url', 'x'".
    /// </summary>
    private void AddSetStatement(QuadeRix.SecureStoreClient oDService, string attr, string val)
    {
      // Only null is skipped. An empty string is still stored, which is how a caller clears a
      // property.
      if (val == null) return;
      
      // The separator goes before every row except the first, so the text never starts or ends
      // with UNION ALL.
      if (Builder.GetLength() > 0)
        Builder.AppendText(" UNION ALL");
      
      // Only the value has its quotes doubled, so it's'ok becomes 'it''s''ok'. GroupId comes from
      // the database and attr from constants in this class.
      Builder.AppendText(" SELECT '").AppendText(GroupId).AppendText("', '").AppendText(attr).AppendText("', '")
        .AppendText(val.Replace("'", "''")).AppendText("'");

      // The store client receives the original value, not the quote-doubled copy.
      oDService.AddStoreMapping(attr, val);
    }

    // Apply the additional properties
    private void ApplyPartnerSettings(RSBContext context)
    {
      // Prefixes the accumulated rows with the column list, giving one statement such as "REPLACE
      // INTO cdata_properties(group_id, prop_name, prop_value)  SELECT '7', 'Organization', 'Acme'
      // ...". The callers always add Organization before this runs, so Builder is never empty
      // here.
      QuadeRix.SqliteOperations.BuildQueryRows(context, Provider, Connection,
        "REPLACE INTO cdata_properties(group_id, prop_name, prop_value) " + Builder.ToText(),
        "", (RSBItem)null, 2);
    }
  }
}
