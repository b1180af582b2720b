/*
 * Updates a trading partner's configuration from the inputs of an operation context. Each supplied
 * value goes into a file profile manager and, when the schema list holds both a partners and a
 * properties table, into the database as well. Exec reads the data directory, connection, schema
 * table list and the old and new organization names into fields, then dispatches on the partner
 * type. AS2 goes to UpdateAs2Partner; FTP, SFTP and OFTP first run their type-specific setter and
 * then UpdateFtpCommon, which does the shared validation and the database write. Every setter goes
 * through SetProperty, which hands a non-null value to the profile manager and appends a SELECT
 * row to insProperty, later used in one INSERT OR REPLACE into properties. Failures inside
 * UpdateAs2Partner and UpdateFtpCommon become warning outputs, and once dispatch starts Exec
 * pushes the output item whether or not the update succeeded.
 */
using System;

using MelmeTro;

using NHashTable = System.Collections.Hashtable;

using MelmeTro.As2Ops;

namespace MelmeTro.As2profileOps
{
	/// <summary>
	/// Info describes the accepted inputs and outputs, and Exec performs the update. Instance
	/// fields carry state from Exec into the private helpers, so the helpers depend on Exec having
	/// set those fields before calling them.
	/// </summary>
	public class SetPartner: PartnerOperationBase,RSBOperation
	{
		/// <summary>
		/// Returns a fixed metadata string and does no work against the context. The opening tag is
		/// followed by Util.NS, Util.DDIN and Util.CONN_INFO, then one input element per accepted
		/// parameter and two output elements. The 'warning#' output matches the name the Warning
		/// helper writes.
		/// </summary>
		public string Info()
		{
			string sRet = "";
			// The input list is descriptive only: the update methods read their inputs through
			// PartnerOperationBase field names, not from this string. Adding an input here
			// therefore does not make any setter read it, and a setter must be added separately.
			sRet = "<rsb:info desc='Sets the configuration information for a trading partner'>"
				+ Util.NS
				+ Util.DDIN
				+ Util.CONN_INFO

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
				+ "<input name='requestmdn' desc='If true, request an MDN receipt'/>"
				+ "<input name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>"
				+ "<input name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>"
				+ "<input name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this value is set to 60 seconds.'/>"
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
				+ "<input name='dirincoming' desc='The directory for incoming files.'/>"
				+ "<input name='diroutgoing' desc='The directory for outgoing files.'/>"
				+ "<input name='dirsent' desc='The directory for sent files.'/>"
				+ "<input name='dirdecodetemp' desc='The directory for temp decode incoming files.'/>"
				+ "<input name='direncodetemp' desc='The directory for temp encode outgoing files.'/>"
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
				+ "<input name='lastpoll' desc='FTP last poll'/>"
				+ "<input name='ftpssltype' desc='Type of SSL to use for FTP connections'/>"
				+ "<input name='ftpsslservercert' desc='FTP SSL Server Certificate'/>"
				+ "<input name='authmode' desc='SFTP Authentication Mode'/>"
				+ "<input name='sshclientcert' desc='SFTP ssh client private key file. (PEM format)'/>"
				+ "<input name='sshclientcertpassword' desc='Password of SFTP ssh client private key file'/>"
				+ "<input name='serverhostkey' desc='Public key of the SFTP server which are connecting to.'/>"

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

			return sRet;
		}
		
		/// <summary>
		/// Accumulates the SELECT rows built by SetProperty for the partner being updated.
		/// UpdateAs2Partner and UpdateFtpCommon append it after "INSERT OR REPLACE INTO
		/// properties(partner, name, value)". It starts empty, and SetProperty uses its size to
		/// decide whether a UNION ALL separator is needed.
		/// </summary>
		internal MelmeTro.As2profileOps.FileProfileManagerBase.ProfileProperty insProperty = new MelmeTro.As2profileOps.FileProfileManagerBase.ProfileProperty();
		/// <summary>
		/// Connection input read in Exec. The update methods pass it to Util.query for the
		/// duplicate check, the writes and the rollback delete. It is null until Exec runs.
		/// </summary>
		internal string conn = null;
        /// <summary>
        /// Target partner name, read and unescaped in Exec from the 'neworgname' input. It is both
        /// the key of the partners row and the partner column of every properties row SetProperty
        /// builds, so it must be set before any SetProperty call.
        /// </summary>
        internal string newOrgName = null;
        /// <summary>
        /// Schema table items from Util.getUpgradeSchemaSqls. It stays an empty array when no
        /// connection is given, which keeps rev at 0 in the update methods and so skips every
        /// database step.
        /// </summary>
        internal RSBItem[] tables = new RSBItem[0];

		/// <summary>
		/// Reads the shared inputs into fields, prepares a profile manager and routes to the update
		/// method for the partner type. Any exception that escapes, including the unknown-type one,
		/// is rethrown wrapped by Util.CreateException with the message from
		/// AS2Util.GetLocalizedErrorMessage.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			try
			{
				// dataDir is resolved from the DATA_DIR input through ctx.MapPath only when it is
				// null or empty, so a value already present on the instance is kept.
				if(dataDir==null || dataDir.Length<1)
				{
					dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));
				}

                // A new profile manager is created for each call. It receives the data directory
                // and, when given, the current organization name, and the SetProperty calls then
                // feed it each supplied value.
                MelmeTro.As2profileOps.FileProfileManagerBase profileMgr = new MelmeTro.As2profileOps.FileProfileManagerBase();
                    profileMgr.SetDataDir(dataDir);

					// The schema table list is fetched only when the connection input has a value;
					// otherwise tables keeps its current contents, an empty array by default.
					conn = ctx.GetInput(Util.CONN);
					if(Util.StringHasValue(conn)){
						tables = Util.getUpgradeSchemaSqls(ctx, conn, 1);
					}

					// The existing organization name, unescaped when present and left null
					// otherwise. An empty value marks a new partner, and the update methods test
					// the same input again to decide whether the duplicate-name check runs.
					string orgName = ctx.GetInput(PartnerOperationBase.ORGANIZATION);
					if(orgName!=null)
					{
						orgName = AS2Util.UnescapeSqlParam(orgName);
					}

					// Only a non-empty name is handed to the profile manager.
					if(Util.StringHasValue(orgName))
					{
						profileMgr.SetOrgName(orgName);
					}

					try
					{
						newOrgName = ctx.GetInput("neworgname");//the new organization name if the user want to update the name.
						if(newOrgName!=null)
						{
							newOrgName = AS2Util.UnescapeSqlParam(newOrgName);
						}

						// Util.Nvl receives TYPE_AS2 as the fallback for a missing type input.
						// Each comparison below unescapes the value again before matching it
						// against a PartnerOperationBase constant.
						String type = Util.Nvl(ctx.GetInput(PartnerOperationBase.PARTNER_TYPE), TYPE_AS2);

						// AS2 partners are handled entirely by UpdateAs2Partner, which both queues
						// its own property set and writes it.
						if(PartnerOperationBase.TYPE_AS2.Equals(AS2Util.UnescapeSqlParam(type)))
						{
							UpdateAs2Partner(profileMgr, ctx, dataDir);
						}
						else if(PartnerOperationBase.TYPE_FTP.Equals(AS2Util.UnescapeSqlParam(type)) || PartnerOperationBase.TYPE_SFTP.Equals(AS2Util.UnescapeSqlParam(type))
                            || PartnerOperationBase.TYPE_OFTP.Equals(AS2Util.UnescapeSqlParam(type)))
						{
						// Exactly one of these three branches runs, because the enclosing
						// condition already matched one of the three types.
						if(PartnerOperationBase.TYPE_FTP.Equals(AS2Util.UnescapeSqlParam(type)))
						{
							UpdateFtpPartner(profileMgr, ctx, dataDir);
						}
						else if(  PartnerOperationBase.TYPE_SFTP.Equals(AS2Util.UnescapeSqlParam(type))){
							UpdateSftpPartner(profileMgr, ctx, dataDir);
						}
						else if(PartnerOperationBase.TYPE_OFTP.Equals(AS2Util.UnescapeSqlParam(type))){
							UpdateOftpPartner(profileMgr, ctx, dataDir);
						}
						
						// This runs after the type-specific setter so that the rows the setter
						// queued in insProperty go into the single properties INSERT issued inside
						// UpdateFtpCommon. Calling it first would leave those rows out of the
						// database write.
						UpdateFtpCommon(profileMgr, ctx, dataDir);
						}
						else
						{
							// Reached for any type other than the four constants. The outer catch
							// rewraps this exception with a localized message after the finally
							// block has pushed the item.
							throw Util.CreateException("SetPartner", "Unknown partner type.");
						}

					}finally{
						// Runs whether the update succeeded, returned early with a warning, or
						// threw. The output item, carrying any 'warning#' or organization value
						// set so far, is pushed in each of these cases.
						ctx.PushItem();
					}	
				}
			catch(Exception e)
			{
				throw  Util.CreateException("SetPartner", AS2Util.GetLocalizedErrorMessage(e));
			}
		}

	/// <summary>
	/// Validates and stores an AS2 partner. Warnings and caught exceptions are reported through the
	/// 'warning#' output instead of being thrown, so Exec sees a normal return. The database is
	/// touched only when both tables appear in the schema list.
	/// </summary>
	private void UpdateAs2Partner(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, RSBContext ctx, string dataDir)
	{
		try
		{
			// rev counts schema entries named partners or properties, after
			// AS2Util.EscapeSqlIdentifier and an exact, case-sensitive Equals. For example, a list
			// holding each name once gives rev 2, which enables the duplicate check and the writes
			// below. A list with only partners gives rev 1 and leaves the database alone.
			int rev = 0;
			for (int i = 0 ; i < tables.Length ; i++)
			{
				string tname = AS2Util.EscapeSqlIdentifier(tables[i].GetAttr("name"));

                if ("partners".Equals(tname)
                   || "properties".Equals(tname))
				{
					rev++;
				}
			}
		
			// Without a target name there is no key for the partners row, so the method warns and
			// stops before any property is queued.
			if(!Util.StringHasValue(newOrgName))
			{
				Warning(ctx, "The AS2 Identifier must be set");
				return;
			}

			// The duplicate check applies only to a new partner, meaning one with no ORGANIZATION
			// input, and only when both tables exist. When an existing partner is being updated,
			// this check is skipped and the code goes straight to INSERT OR REPLACE.
			if (!Util.StringHasValue(ctx.GetInput(PartnerOperationBase.ORGANIZATION)) && rev == 2)
			{
				// A result of exactly one row is treated as a name collision, and the method
				// returns before queueing anything.
				RSBItem[] parts = Util.query(ctx, conn, "SELECT * FROM partners WHERE name='" + Util.EscapeSqlParam(newOrgName) + "'", 1);
				if (parts.Length == 1)
				{
					Warning(ctx, "The AS2 Identifier " + newOrgName + " already exists, please try other name.");
					return;
				}
			}
		
			// ORGANIZATION is queued first with newOrgName, which is known to be non-empty here.
			// This guarantees that insProperty holds at least one SELECT by the time the INSERT
			// text is built.
			SetProperty(profileMgr, PartnerOperationBase.ORGANIZATION, newOrgName);
			// Each remaining input is queued only when present. SetProperty ignores null values,
			// so an input left out is neither passed to the profile manager nor written as a
			// properties row by this call.
			SetProperty(profileMgr, PartnerOperationBase.FRIENDLY_NAME, ctx.GetInput(PartnerOperationBase.FRIENDLY_NAME));
			SetProperty(profileMgr, PartnerOperationBase.AS2IDENTIFIER, ctx.GetInput(PartnerOperationBase.AS2IDENTIFIER));
			SetProperty(profileMgr, PartnerOperationBase.PARTNER_TYPE, ctx.GetInput(PartnerOperationBase.PARTNER_TYPE));
			SetProperty(profileMgr, PartnerOperationBase.URL, ctx.GetInput(PartnerOperationBase.URL));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_SIGN, ctx.GetInput(PartnerOperationBase.OPTION_SIGN));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_ENCRYPT, ctx.GetInput(PartnerOperationBase.OPTION_ENCRYPT));
			SetProperty(profileMgr, PartnerOperationBase.REQUIRE_SIGN, ctx.GetInput(PartnerOperationBase.REQUIRE_SIGN));
			SetProperty(profileMgr, PartnerOperationBase.REQUIRE_ENCRYPT, ctx.GetInput(PartnerOperationBase.REQUIRE_ENCRYPT));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_COMPRESS, ctx.GetInput(PartnerOperationBase.OPTION_COMPRESS));
			SetProperty(profileMgr, PartnerOperationBase.CONNECTION_TIMEOUT, ctx.GetInput(PartnerOperationBase.CONNECTION_TIMEOUT));
			SetProperty(profileMgr, PartnerOperationBase.FORCE_FIPS_COMPLIANCE, ctx.GetInput(PartnerOperationBase.FORCE_FIPS_COMPLIANCE));
			SetProperty(profileMgr, PartnerOperationBase.SUPPORT_RESTART, ctx.GetInput(PartnerOperationBase.SUPPORT_RESTART));
			SetProperty(profileMgr, PartnerOperationBase.SUPPORT_CHUNKED_ENCODING, ctx.GetInput(PartnerOperationBase.SUPPORT_CHUNKED_ENCODING));
			SetProperty(profileMgr, PartnerOperationBase.LOG_CHUNKED_REQUEST, ctx.GetInput(PartnerOperationBase.LOG_CHUNKED_REQUEST));
			SetProperty(profileMgr, PartnerOperationBase.REQUEST_MDN, ctx.GetInput(PartnerOperationBase.REQUEST_MDN));
			SetProperty(profileMgr, PartnerOperationBase.REQUEST_MDN_SIGNED, ctx.GetInput(PartnerOperationBase.REQUEST_MDN_SIGNED));
			SetProperty(profileMgr, PartnerOperationBase.REQUEST_MDN_SYNCHRONOUS, ctx.GetInput(PartnerOperationBase.REQUEST_MDN_SYNCHRONOUS));
			SetProperty(profileMgr, PartnerOperationBase.ASYNC_MDN_TIMEOUT, ctx.GetInput(PartnerOperationBase.ASYNC_MDN_TIMEOUT));
			SetProperty(profileMgr, PartnerOperationBase.ENCRYPTION_CERT, ctx.GetInput(PartnerOperationBase.ENCRYPTION_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SIGNING_CERT, ctx.GetInput(PartnerOperationBase.SIGNING_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CERT, ctx.GetInput(PartnerOperationBase.SSL_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT));
			SetProperty(profileMgr, PartnerOperationBase.HTTP_AUTHENTICATION, ctx.GetInput(PartnerOperationBase.HTTP_AUTHENTICATION));
			SetProperty(profileMgr, PartnerOperationBase.AUTH_SCHEME, ctx.GetInput(PartnerOperationBase.AUTH_SCHEME));
			SetProperty(profileMgr, PartnerOperationBase.HTTP_USER, ctx.GetInput(PartnerOperationBase.HTTP_USER));
			SetProperty(profileMgr, PartnerOperationBase.HTTP_PASSWORD, ctx.GetInput(PartnerOperationBase.HTTP_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.SAFE_INTERVAL, ctx.GetInput(PartnerOperationBase.SAFE_INTERVAL));
			SetProperty(profileMgr, PartnerOperationBase.AUTOMATE_SEND, ctx.GetInput(PartnerOperationBase.AUTOMATE_SEND));
			SetProperty(profileMgr, PartnerOperationBase.RETRY_INTERVAL, ctx.GetInput(PartnerOperationBase.RETRY_INTERVAL));
			SetProperty(profileMgr, PartnerOperationBase.MAX_ATTEMPTS, ctx.GetInput(PartnerOperationBase.MAX_ATTEMPTS));
			SetProperty(profileMgr, PartnerOperationBase.EMAIL_ON_FAIL, ctx.GetInput(PartnerOperationBase.EMAIL_ON_FAIL));
			SetProperty(profileMgr, PartnerOperationBase.LOCAL_AS2_IDENTIFIER, ctx.GetInput(PartnerOperationBase.LOCAL_AS2_IDENTIFIER));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT_SUBJECT, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT_SUBJECT));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_SEND, ctx.GetInput(PartnerOperationBase.BEFORE_SEND));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_SEND_ARGS, ctx.GetInput(PartnerOperationBase.BEFORE_SEND_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND, ctx.GetInput(PartnerOperationBase.AFTER_SEND));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_SEND_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_FAILURE, ctx.GetInput(PartnerOperationBase.AFTER_SEND_FAILURE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_FAILURE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_SEND_FAILURE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_FAILURE, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_FAILURE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_FAILURE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_FAILURE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AS2_VERSION, ctx.GetInput(PartnerOperationBase.AS2_VERSION));
			SetProperty(profileMgr, PartnerOperationBase.DECODE_QUOTED_PRINTABLE, ctx.GetInput(PartnerOperationBase.DECODE_QUOTED_PRINTABLE));
			SetProperty(profileMgr, PartnerOperationBase.ENCRYPTION_ALGORITHM, ctx.GetInput(PartnerOperationBase.ENCRYPTION_ALGORITHM));
			SetProperty(profileMgr, PartnerOperationBase.SIGNATURE_ALGORITHM, ctx.GetInput(PartnerOperationBase.SIGNATURE_ALGORITHM));
			SetProperty(profileMgr, PartnerOperationBase.MESSAGE_ID, ctx.GetInput(PartnerOperationBase.MESSAGE_ID));
			SetProperty(profileMgr, PartnerOperationBase.MDN_OPTIONS, ctx.GetInput(PartnerOperationBase.MDN_OPTIONS));
			SetProperty(profileMgr, PartnerOperationBase.SEND_FILENAME_IN_CONTENT_TYPE, ctx.GetInput(PartnerOperationBase.SEND_FILENAME_IN_CONTENT_TYPE));
			SetProperty(profileMgr, PartnerOperationBase.AllOW_SSL_V2_PROTOCOL, ctx.GetInput(PartnerOperationBase.AllOW_SSL_V2_PROTOCOL));
			SetProperty(profileMgr, PartnerOperationBase.DIR_INCOMING, ctx.GetInput(PartnerOperationBase.DIR_INCOMING));
			SetProperty(profileMgr, PartnerOperationBase.DIR_OUTGOING, ctx.GetInput(PartnerOperationBase.DIR_OUTGOING));
			SetProperty(profileMgr, PartnerOperationBase.DIR_SENT, ctx.GetInput(PartnerOperationBase.DIR_SENT));
            SetProperty(profileMgr, PartnerOperationBase.DIR_DECODE_TEMP, ctx.GetInput(PartnerOperationBase.DIR_DECODE_TEMP));
            SetProperty(profileMgr, PartnerOperationBase.DIR_ENCODE_TEMP, ctx.GetInput(PartnerOperationBase.DIR_ENCODE_TEMP));

			//INSERT OR REPLACE

			if (rev == 2)
			{
			// The partners row is written before the properties rows. INSERT OR REPLACE lets this
			// statement succeed whether the name is new or already stored.
			Util.query(ctx, conn, "INSERT OR REPLACE INTO partners(name) SELECT '" + Util.EscapeSqlParam(newOrgName) + "'", 1);
                
			    try
			    {
				    // All queued properties go into one statement. For example, " SELECT 'P', 'a',
				    // '1' UNION ALL SELECT 'P', 'b', '2'" appended after the column list inserts
				    // two rows for partner P.
				    Util.query(ctx, conn, "INSERT OR REPLACE INTO properties(partner, name, value) "
									    + insProperty.ToString(), 1);
			    } catch (RSBException e)
			    {
				    // If the properties write fails, the partners row for newOrgName is deleted
				    // and the exception is rethrown. The outer catch then turns the exception into
				    // a warning.
				    Util.query(ctx, conn, "DELETE FROM partners WHERE name='" + Util.EscapeSqlParam(newOrgName) + "'", 1);
				    throw e;
			    }

			}
			    // Reached after the database step and also when rev is not 2. The new name is then
			    // set as the ORGANIZATION output that Exec's PushItem emits.
			    profileMgr.RemoveProfileManager(newOrgName);
			    ctx.SetOutput(PartnerOperationBase.ORGANIZATION, newOrgName);


		}
		catch(Exception e)
		{
			// Any failure, including the rethrown RSBException, becomes a localized warning. Exec
			// then continues as if the update had returned normally.
			Warning(ctx, AS2Util.GetLocalizedErrorMessage(e));
		}
	}

	/// <summary>
	/// Shared final step for FTP, SFTP and OFTP partners. It uses the same validation, duplicate
	/// check and database write as UpdateAs2Partner. It applies them to the transfer, polling,
	/// automation, hook-command and directory properties common to these types, plus whatever the
	/// type-specific setter already queued.
	/// </summary>
	private void UpdateFtpCommon(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, RSBContext ctx, string dataDir)
	{
		try
		{
			// Same table count as in UpdateAs2Partner: rev 2 enables the duplicate check and the
			// writes.
			int rev = 0;
			for (int i = 0 ; i < tables.Length ; i++)
			{
				string tname = AS2Util.EscapeSqlIdentifier(tables[i].GetAttr("name"));

				if ("partners".Equals(tname)
					|| "properties".Equals(tname))
				{
					rev++;
				}
			}
			// Returning here leaves the rows queued by the type-specific setter in insProperty,
			// and those values have already been handed to the profile manager. Nothing is written
			// to the database.
			if(!Util.StringHasValue(newOrgName))
			{
				Warning(ctx, "The organization name must be set");
				return;
			}

			// Same rule as the AS2 path: the check runs only when no ORGANIZATION input was given
			// and both tables exist.
			if (!Util.StringHasValue(ctx.GetInput(PartnerOperationBase.ORGANIZATION)) && rev == 2)
			{
				RSBItem[] parts = Util.query(ctx, conn, "SELECT * FROM partners WHERE name='" + Util.EscapeSqlParam(newOrgName) + "'", 1);
				if (parts.Length == 1)
				{
					Warning(ctx, "The organization " + newOrgName + " already exists, please try other name.");
					return;
				}
			}
			// Even when the type-specific setter queued rows first, this row is added because
			// newOrgName passed the check above.
			SetProperty(profileMgr, PartnerOperationBase.ORGANIZATION, newOrgName);
			SetProperty(profileMgr, PartnerOperationBase.PARTNER_TYPE, ctx.GetInput(PartnerOperationBase.PARTNER_TYPE));
			SetProperty(profileMgr, PartnerOperationBase.REMOTE_HOST, ctx.GetInput(PartnerOperationBase.REMOTE_HOST));
			SetProperty(profileMgr, PartnerOperationBase.REMOTE_PORT, ctx.GetInput(PartnerOperationBase.REMOTE_PORT));
			SetProperty(profileMgr, PartnerOperationBase.FTP_USER, ctx.GetInput(PartnerOperationBase.FTP_USER));
			SetProperty(profileMgr, PartnerOperationBase.FTP_PASSWORD, ctx.GetInput(PartnerOperationBase.FTP_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.UPLOAD, ctx.GetInput(PartnerOperationBase.UPLOAD));
			SetProperty(profileMgr, PartnerOperationBase.REMOTE_PATH_UPLOAD, ctx.GetInput(PartnerOperationBase.REMOTE_PATH_UPLOAD));
			SetProperty(profileMgr, PartnerOperationBase.OVERWRITE_DOWNLOAD, ctx.GetInput(PartnerOperationBase.OVERWRITE_DOWNLOAD));
			SetProperty(profileMgr, PartnerOperationBase.DOWNLOAD, ctx.GetInput(PartnerOperationBase.DOWNLOAD));
			SetProperty(profileMgr, PartnerOperationBase.REMOTE_PATH_DOWNLOAD, ctx.GetInput(PartnerOperationBase.REMOTE_PATH_DOWNLOAD));
			SetProperty(profileMgr, PartnerOperationBase.DOWNLOAD_FILE_MASK, ctx.GetInput(PartnerOperationBase.DOWNLOAD_FILE_MASK));
			SetProperty(profileMgr, PartnerOperationBase.DELETE, ctx.GetInput(PartnerOperationBase.DELETE));
			SetProperty(profileMgr, PartnerOperationBase.POLL_INTERVAL, ctx.GetInput(PartnerOperationBase.POLL_INTERVAL));
			SetProperty(profileMgr, PartnerOperationBase.SAFE_INTERVAL, ctx.GetInput(PartnerOperationBase.SAFE_INTERVAL));
			SetProperty(profileMgr, PartnerOperationBase.AUTOMATE_SEND, ctx.GetInput(PartnerOperationBase.AUTOMATE_SEND));
			SetProperty(profileMgr, PartnerOperationBase.RETRY_INTERVAL, ctx.GetInput(PartnerOperationBase.RETRY_INTERVAL));
			SetProperty(profileMgr, PartnerOperationBase.MAX_ATTEMPTS, ctx.GetInput(PartnerOperationBase.MAX_ATTEMPTS));
			SetProperty(profileMgr, PartnerOperationBase.EMAIL_ON_FAIL, ctx.GetInput(PartnerOperationBase.EMAIL_ON_FAIL));
			SetProperty(profileMgr, PartnerOperationBase.FORCE_FIPS_COMPLIANCE, ctx.GetInput(PartnerOperationBase.FORCE_FIPS_COMPLIANCE));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_SEND, ctx.GetInput(PartnerOperationBase.BEFORE_SEND));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_SEND_ARGS, ctx.GetInput(PartnerOperationBase.BEFORE_SEND_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND, ctx.GetInput(PartnerOperationBase.AFTER_SEND));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_SEND_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_FAILURE, ctx.GetInput(PartnerOperationBase.AFTER_SEND_FAILURE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_SEND_FAILURE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_SEND_FAILURE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_FAILURE, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_FAILURE));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_RECEIVE_FAILURE_ARGS, ctx.GetInput(PartnerOperationBase.AFTER_RECEIVE_FAILURE_ARGS));
			SetProperty(profileMgr, PartnerOperationBase.LAST_POLL, ctx.GetInput(PartnerOperationBase.LAST_POLL));
			SetProperty(profileMgr, PartnerOperationBase.LOCAL_FILE_SCHEME, ctx.GetInput(PartnerOperationBase.LOCAL_FILE_SCHEME));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_CONNECT, ctx.GetInput(PartnerOperationBase.AFTER_CONNECT));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_GET, ctx.GetInput(PartnerOperationBase.AFTER_GET));
			SetProperty(profileMgr, PartnerOperationBase.AFTER_PUT, ctx.GetInput(PartnerOperationBase.AFTER_PUT));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_GET, ctx.GetInput(PartnerOperationBase.BEFORE_GET));
			SetProperty(profileMgr, PartnerOperationBase.BEFORE_PUT, ctx.GetInput(PartnerOperationBase.BEFORE_PUT));
			SetProperty(profileMgr, PartnerOperationBase.TEMP_DOWNLOAD_EXTENSION, ctx.GetInput(PartnerOperationBase.TEMP_DOWNLOAD_EXTENSION));
			SetProperty(profileMgr, PartnerOperationBase.TEMP_DOWNLOAD_PATH, ctx.GetInput(PartnerOperationBase.TEMP_DOWNLOAD_PATH));
			SetProperty(profileMgr, PartnerOperationBase.TEMP_EXTENSION, ctx.GetInput(PartnerOperationBase.TEMP_EXTENSION));
			SetProperty(profileMgr, PartnerOperationBase.TEMP_PATH, ctx.GetInput(PartnerOperationBase.TEMP_PATH));
			SetProperty(profileMgr, PartnerOperationBase.RECURESE_SUB_DIRECTORIES, ctx.GetInput(PartnerOperationBase.RECURESE_SUB_DIRECTORIES));
			SetProperty(profileMgr, PartnerOperationBase.DIR_INCOMING, ctx.GetInput(PartnerOperationBase.DIR_INCOMING));
			SetProperty(profileMgr, PartnerOperationBase.DIR_OUTGOING, ctx.GetInput(PartnerOperationBase.DIR_OUTGOING));
			SetProperty(profileMgr, PartnerOperationBase.DIR_SENT, ctx.GetInput(PartnerOperationBase.DIR_SENT));
			SetProperty(profileMgr, PartnerOperationBase.SYNC_DOWNLOAD_MODEL, ctx.GetInput(PartnerOperationBase.SYNC_DOWNLOAD_MODEL));
			SetProperty(profileMgr, PartnerOperationBase.SYNC_UPLOAD_MODEL, ctx.GetInput(PartnerOperationBase.SYNC_UPLOAD_MODEL));

			//INSERT OR REPLACE

			if (rev == 2)
			{
				// Same two-step write and rollback as in UpdateAs2Partner. Here the properties
				// statement also carries the type-specific rows.
				Util.query(ctx, conn, "INSERT OR REPLACE INTO partners(name) SELECT '" + Util.EscapeSqlParam(newOrgName) + "'", 1);
                
			    try
			    {
				    Util.query(ctx, conn, "INSERT OR REPLACE INTO properties(partner, name, value) "
									    + insProperty.ToString(), 1);
			    } catch (RSBException e)
			    {
				    Util.query(ctx, conn, "DELETE FROM partners WHERE name='" + Util.EscapeSqlParam(newOrgName) + "'", 1);
				    throw e;
			    }

			}
			    // Same finishing step as the AS2 path, reached whether or not the database was
			    // written.
			    profileMgr.RemoveProfileManager(newOrgName);
			    ctx.SetOutput(PartnerOperationBase.ORGANIZATION, newOrgName);
		}
		catch(Exception e)
		{
			// Failures become warnings here too, so Exec's outer catch does not see them.
			Warning(ctx, AS2Util.GetLocalizedErrorMessage(e));
		}
	}

		/// <summary>
		/// Queues the FTP-only SSL, active/passive mode and listing options. It validates nothing
		/// and writes nothing to the database; Exec calls UpdateFtpCommon next to do that. An
		/// exception raised here is not caught locally and reaches Exec's outer catch.
		/// </summary>
		private void UpdateFtpPartner(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, RSBContext ctx, string dataDir)
		{
			SetProperty(profileMgr, PartnerOperationBase.SSL_MODE, ctx.GetInput(PartnerOperationBase.SSL_MODE));
			SetProperty(profileMgr, PartnerOperationBase.SSL_SERVER_CERT, ctx.GetInput(PartnerOperationBase.SSL_SERVER_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT));
			SetProperty(profileMgr, PartnerOperationBase.ACTIVE, ctx.GetInput(PartnerOperationBase.ACTIVE));
			SetProperty(profileMgr, PartnerOperationBase.ACTIVE_MODE_PORT_ADDRESS, ctx.GetInput(PartnerOperationBase.ACTIVE_MODE_PORT_ADDRESS));
			SetProperty(profileMgr, PartnerOperationBase.PORT_RANGE, ctx.GetInput(PartnerOperationBase.PORT_RANGE));
			SetProperty(profileMgr, PartnerOperationBase.USE_CLEAR_CHANNEL, ctx.GetInput(PartnerOperationBase.USE_CLEAR_CHANNEL));
			SetProperty(profileMgr, PartnerOperationBase.USE_CLEAR_DATA_CHANNEL, ctx.GetInput(PartnerOperationBase.USE_CLEAR_DATA_CHANNEL));
			SetProperty(profileMgr, PartnerOperationBase.USE_EPSV, ctx.GetInput(PartnerOperationBase.USE_EPSV));
			SetProperty(profileMgr, PartnerOperationBase.USE_F_SWITCH, ctx.GetInput(PartnerOperationBase.USE_F_SWITCH));
			SetProperty(profileMgr, PartnerOperationBase.USE_OLD_AUTH_SSL, ctx.GetInput(PartnerOperationBase.USE_OLD_AUTH_SSL));
			SetProperty(profileMgr, PartnerOperationBase.USE_PROT_WHEN_IMPLICIT, ctx.GetInput(PartnerOperationBase.USE_PROT_WHEN_IMPLICIT));
			SetProperty(profileMgr, PartnerOperationBase.USE_REMOTE_HOST_ADDRESS_FOR_PASSIVE, ctx.GetInput(PartnerOperationBase.USE_REMOTE_HOST_ADDRESS_FOR_PASSIVE));
			SetProperty(profileMgr, PartnerOperationBase.USE_SIMPLE_DIR_LIST, ctx.GetInput(PartnerOperationBase.USE_SIMPLE_DIR_LIST));
			
		}

		/// <summary>
		/// Queues the SFTP authentication, client key, host key and SSH algorithm options. Like
		/// UpdateFtpPartner, it relies on UpdateFtpCommon for validation and storage.
		/// </summary>
		private void UpdateSftpPartner(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, RSBContext ctx, string dataDir)
		{
			SetProperty(profileMgr, PartnerOperationBase.AUTH_MODE, ctx.GetInput(PartnerOperationBase.AUTH_MODE));
			SetProperty(profileMgr, PartnerOperationBase.SSH_CLIENT_CERT, ctx.GetInput(PartnerOperationBase.SSH_CLIENT_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSH_CLIENT_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.SSH_CLIENT_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_HOST_KEY, ctx.GetInput(PartnerOperationBase.SERVER_HOST_KEY));
			SetProperty(profileMgr, PartnerOperationBase.SSH_ENCRYPTION_ALGORITHMS, ctx.GetInput(PartnerOperationBase.SSH_ENCRYPTION_ALGORITHMS));
		}
		/// <summary>
		/// Queues OFTP identity codes, passwords, certificates with their match patterns, and
		/// protocol options; storage again happens in UpdateFtpCommon. Several names, such as
		/// ALTERNATE_CERT, SSL_CLIENT_CERT and OPTION_SIGN, are also set by the AS2 setter, so they
		/// map to the same property name whichever partner type sets them.
		/// </summary>
		private void UpdateOftpPartner(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, RSBContext ctx, string dataDir)
		{
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_SSID_CODE, ctx.GetInput(PartnerOperationBase.ALTERNATE_SSID_CODE));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_SFID_CODE, ctx.GetInput(PartnerOperationBase.ALTERNATE_SFID_CODE));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_PASSWORD, ctx.GetInput(PartnerOperationBase.ALTERNATE_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.ALTERNATE_CERT_SUBJECT, ctx.GetInput(PartnerOperationBase.ALTERNATE_CERT_SUBJECT));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_SSID_CODE, ctx.GetInput(PartnerOperationBase.SERVER_SSID_CODE));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_SFID_CODE, ctx.GetInput(PartnerOperationBase.SERVER_SFID_CODE));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_PASSWORD, ctx.GetInput(PartnerOperationBase.SERVER_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.OFTP_VERSION, ctx.GetInput(PartnerOperationBase.OFTP_VERSION));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT, ctx.GetInput(PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT));
			SetProperty(profileMgr, PartnerOperationBase.ENCRYPTION_CERT, ctx.GetInput(PartnerOperationBase.ENCRYPTION_CERT));
			SetProperty(profileMgr, PartnerOperationBase.ENCRYPTION_CERT_MATCH_PATTERN, ctx.GetInput(PartnerOperationBase.ENCRYPTION_CERT_MATCH_PATTERN));
			SetProperty(profileMgr, PartnerOperationBase.SIGNING_CERT, ctx.GetInput(PartnerOperationBase.SIGNING_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CERT, ctx.GetInput(PartnerOperationBase.SSL_CERT));
			SetProperty(profileMgr, PartnerOperationBase.SSL_CERT_MATCH_PATTERN, ctx.GetInput(PartnerOperationBase.SSL_CERT_MATCH_PATTERN));
			SetProperty(profileMgr, PartnerOperationBase.USE_SSL, ctx.GetInput(PartnerOperationBase.USE_SSL));
			SetProperty(profileMgr, PartnerOperationBase.SECURE_AUTHENTICATION, ctx.GetInput(PartnerOperationBase.SECURE_AUTHENTICATION));
			SetProperty(profileMgr, PartnerOperationBase.SIGNED_RECEIPT, ctx.GetInput(PartnerOperationBase.SIGNED_RECEIPT));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_SIGN, ctx.GetInput(PartnerOperationBase.OPTION_SIGN));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_ENCRYPT, ctx.GetInput(PartnerOperationBase.OPTION_ENCRYPT));
			SetProperty(profileMgr, PartnerOperationBase.OPTION_COMPRESS, ctx.GetInput(PartnerOperationBase.OPTION_COMPRESS));
			SetProperty(profileMgr, PartnerOperationBase.Virtual_File_Format, ctx.GetInput(PartnerOperationBase.Virtual_File_Format));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_DOWNLOAD_FILES, ctx.GetInput(PartnerOperationBase.SERVER_DOWNLOAD_FILES));
			SetProperty(profileMgr, PartnerOperationBase.SERVER_UPLOAD_FILES, ctx.GetInput(PartnerOperationBase.SERVER_UPLOAD_FILES));
			SetProperty(profileMgr, PartnerOperationBase.AUTH_CHALLENGE_CERT, ctx.GetInput(PartnerOperationBase.AUTH_CHALLENGE_CERT));
			SetProperty(profileMgr, PartnerOperationBase.AUTH_CHALLENGE_CERT_MATCH_PATTERN, ctx.GetInput(PartnerOperationBase.AUTH_CHALLENGE_CERT_MATCH_PATTERN));
			SetProperty(profileMgr, PartnerOperationBase.SIGN_CERT_MATCH_PATTERN, ctx.GetInput(PartnerOperationBase.SIGN_CERT_MATCH_PATTERN));
			SetProperty(profileMgr, PartnerOperationBase.RECEIPT_SIGN_CERT, ctx.GetInput(PartnerOperationBase.RECEIPT_SIGN_CERT));
			SetProperty(profileMgr, PartnerOperationBase.RECEIPT_SIGN_CERT_MATCH_PATTERN, ctx.GetInput(PartnerOperationBase.RECEIPT_SIGN_CERT_MATCH_PATTERN));
			SetProperty(profileMgr, PartnerOperationBase.ROLLOVER_CERT, ctx.GetInput(PartnerOperationBase.ROLLOVER_CERT));
			SetProperty(profileMgr, PartnerOperationBase.ROLLOVER_VERIFY_CERT, ctx.GetInput(PartnerOperationBase.ROLLOVER_VERIFY_CERT));
			SetProperty(profileMgr, PartnerOperationBase.ROUTING_PARTNER, ctx.GetInput(PartnerOperationBase.ROUTING_PARTNER));
			SetProperty(profileMgr, PartnerOperationBase.MAX_RECORD_SIZE, ctx.GetInput(PartnerOperationBase.MAX_RECORD_SIZE));
			SetProperty(profileMgr, PartnerOperationBase.ENCRYPTION_ALGORITHM, ctx.GetInput(PartnerOperationBase.ENCRYPTION_ALGORITHM));
			SetProperty(profileMgr, PartnerOperationBase.FILE_DESCRIPTION_MAP, ctx.GetInput(PartnerOperationBase.FILE_DESCRIPTION_MAP));
			SetProperty(profileMgr, PartnerOperationBase.VIRTUAL_FILENAME_MAP, ctx.GetInput(PartnerOperationBase.VIRTUAL_FILENAME_MAP));
			SetProperty(profileMgr, PartnerOperationBase.ENFORCE_PROTOCOL_VERSION, ctx.GetInput(PartnerOperationBase.ENFORCE_PROTOCOL_VERSION));
			SetProperty(profileMgr, PartnerOperationBase.CONNECT_TO_RECEIVE, ctx.GetInput(PartnerOperationBase.CONNECT_TO_RECEIVE));
		
		}

		/// <summary>
		/// Writes the message to the 'warning#' output named in Info. Each caller returns or
		/// finishes right after calling it, so a warning ends the update in progress.
		/// </summary>
		private void Warning(RSBContext ctx, string warning)
		{
			ctx.SetOutput("warning#", warning);
		
		}

		/// <summary>
		/// Central sink for every setter. A non-null value is both queued as a SQL SELECT row for
		/// the properties table and passed to the profile manager. A null value means the input was
		/// absent, and then nothing is queued or passed.
		/// </summary>
		private void SetProperty(MelmeTro.As2profileOps.FileProfileManagerBase profileMgr, string name, string value)
		{
			if (value == null)
				return;
			// The separator goes before every row except the first. For example, three calls give
			// " SELECT ... UNION ALL SELECT ... UNION ALL SELECT ...".
			if (insProperty.size() > 0)
				insProperty.append(" UNION ALL");
			// The partner name and the value go through Util.EscapeSqlParam, while the property
			// name is appended as given. Each row reads (newOrgName, name, value), so newOrgName
			// must already be set.
			insProperty.append(" SELECT '").append(Util.EscapeSqlParam(newOrgName)).append("', '").append(name).append("', '").append(Util.EscapeSqlParam(value)).append("'");
			// The profile manager receives the raw value, not the escaped one that was placed in
			// the SQL text.
			profileMgr.SetProfileManager(name, value);
		}
	}
}
