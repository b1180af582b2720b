/*
 * Reads the stored configuration of one trading partner, named by the orgname input, and returns
 * it as a single result item of named outputs. Info describes the operation's inputs and outputs
 * as an rsb:info markup string, and Exec does the work. Exec settles the data directory and, when
 * a schema is given, may confirm the partner row exists in the database. It then points a
 * SecurePartner at the directory and name and copies each configuration entry into an output, with
 * some values defaulted or turned into paths under the data directory. Any failure is rethrown as
 * a GetPartner exception, and then no item is pushed.
 */
using System;
using System.IO;

using MelmeTro;
using MelmeTro.As2Ops;

namespace MelmeTro.As2profileOps
{
/// <summary>
/// Inherits PartnerOperationBase, which supplies the dataDir field and the configuration key
/// constants used in Exec. Info and Exec are the RSBOperation members.
/// </summary>
public class GetPartner : PartnerOperationBase, RSBOperation
{

/// <summary>
/// Builds the descriptor by plain string concatenation. The shared namespace, Util.DDIN and the
/// database inputs from DbHelper.INFO_INPUTS come before the operation's own entries. Only orgname
/// is declared as a required input; every other entry is an output whose name matches a key passed
/// to ctx.SetOutput in Exec. The returned string is a constant description and does not depend on
/// any partner's stored data.
/// </summary>
public string Info() {
	return "<rsb:info desc='Gets the configuration information for a trading partner'>" + 
		Util.NS + 
    	Util.DDIN +
		DbHelper.INFO_INPUTS +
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
		"<output name='supportchunkedencoding' desc='If true, the partner will support the chunked transfer encoding feature of AS2.'/>" +
		"<output name='logchunkedrequest' desc='If true, the partner will log the chunked transfer of the AS2 request.'/>" +
		"<output name='safeinterval' desc='The safe interval for sending or uploading, in seconds'/>" +
		"<output name='requestmdn' desc='If true, request an MDN receipt'/>" +
		"<output name='reqmdnsigned' desc='Should MDNs be signed or unsigned?'/>" +
		"<output name='reqmdnsync' desc='Should MDNs be synchronous or asynchronous?'/>" +
		"<output name='asyncmdntimeout' desc='The timeout for asynchronous MDN receipts. By default, this value is set to 60 seconds.'/>" +
		"<output name='encryptcert' desc='Encryption certificate'/>" +
		"<output name='signcert' desc='Signing certificate'/>" +
		"<output name='sslacceptcert' desc='The SSL certificate accept mode. Supported values are * (Accepts all certificates), TRUSTED (Accepts certificates trusted by the server machine), [Certificate Filename] and [Certificate Base64 Encoded String].' />" +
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
		"<output name='sendmailonautomationerror' desc='If true, send an email to administration if an error is encountered during automation'/>" +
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
		"<output name='encryptionalgorithm' desc='The encryption algorithm.'/>" +
		"<output name='signaturealgorithm' desc='The signature algorithm.'/>" +
		"<output name='sendfilenameincontenttype' desc='Send file name in content type.'/>" +
		"<output name='allowsslv2protocol' desc='Allows the application to use use SSL2 protocol.' />" +
		"<output name='as2version' desc='The version of AS2.'/>" +
		"<output name='mdnoptions' desc='The option of MDN.'/>" +
		"<output name='messageid' desc='The message id.'/>" +
		"<output name='decodequotedprintable' desc='Decode quoted printable.'/>" +
		"<output name='ftpremotehost' desc='FTP remote host name'/>" +
		"<output name='ftpport' desc='FTP remote Port'/>" +
		"<output name='ftpuser' desc='FTP user name'/>" +
		"<output name='ftppassword' desc='FTP password'/>" +
		"<output name='ftpuploadfiles' desc='If true, upload files from the outgoing dir to the remote server'/>" +
		"<output name='ftpuploaddir' desc='Folder where files in the outgoing dir should be uploaded'/>" +
		"<output name='ftpoverwriteremote' desc='If true, overwrite remote files'/>" +
		"<output name='ftpdownloadfiles' desc='If true, download files from the remote server to the incoming directory'/>" +
		"<output name='ftpdownloaddir' desc='Path to the download folder on the remote server'/>" +
		"<output name='ftpdownloadfilemask' desc='File mask for downloaded files from the remote server.'/>" +
		"<output name='ftpdeldownloaded' desc='If true, delete downloaded files'/>" +
		"<output name='ftppollinginterval' desc='FTP Polling interval (minutes)'/>" +
		"<output name='lastpoll' desc='FTP last poll'/>" +
        "<output name='localfilescheme' desc='FTP local file scheme'/>" +
		"<output name='authchallengecert' desc='Certificate used for the OFTP authentication challenge.'/>" +
		"<output name='signcert' desc='OFTP data verification certificate.'/>" +
		"<output name='receiptsigncert' desc='OFTP receipt verification certificate.'/>" +
		"<output name='rollovercert' desc='OFTP rollover certificate.'/>" +
		"<output name='routingpartner' desc='The partner via routing gateway.' />" +
		"<output name='filedescription' desc='The file description.' />" +
		"<output name='syncdownloadmodel' desc='The model download sync processing.'/>" +
		"<output name='syncuploadmodel' desc='The model upload sync processing.'/>" +
		"</rsb:info>";
}
    /// <summary>
    /// Returns nothing directly: results reach the caller through ctx.SetOutput and the final
    /// ctx.PushItem. The partner check runs before any output is set. Every step runs inside one
    /// try, so any exception, including the missing-partner one, is wrapped the same way and skips
    /// the push.
    /// </summary>
    public void Exec(RSBContext ctx) {
		try {
			// dataDir is inherited rather than declared here, and it is only filled when null or
			// empty. After the first successful mapping, later calls on the same instance keep
			// that value and ignore a different data-directory input.
			if(dataDir == null || dataDir.Length == 0) {
				// The input value is passed through ctx.MapPath before it is stored. The
				// certificate paths and command paths built further down are resolved against this
				// mapped directory.
				dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));
			}
			
			// The schema input is optional. When it is empty, the whole database existence check
			// is skipped and the partner is read straight from the configuration files.
			string schema		= ctx.GetInput(DbHelper.SCHEMA_INPUT);
			string profileorg	= ctx.GetInput("orgname");
			// Counts how many of the two expected tables are in the schema. Only a count of 2
			// enables the row lookup.
			int partnerTableVersion = 0;
			if(!Util.isEmpty(schema)) {
				RSBItem[] tables = DbHelper.ListTables(ctx, schema, 1);
				for(int i = 0; i < tables.Length; i++) {
					// Table names are lowercased before comparing, so "Partners" and "PARTNERS"
					// both match "partners".
					string table = tables[i].GetAttr("name").ToLower();
					// For example, a schema listing partners, properties and a third table gives a
					// count of 2 and the lookup runs. A schema listing only partners gives 1, and
					// Exec carries on without checking that the partner exists.
					if(table == "partners" || table == "properties") {
						partnerTableVersion++;
					}
				}
				if(partnerTableVersion == 2) {
					// Each single quote in the name is doubled so the name stays inside the SQL
					// string literal. For example, a'b becomes 'a''b' in the WHERE clause. If
					// orgname is null, Replace throws here, and the catch below wraps that error.
					// The final argument 1 is passed as given.
					RSBItem[] partnerResult = DbHelper.Query(ctx, schema, "SELECT * FROM partners WHERE name='" + profileorg.Replace("'", "''") + "'", 1);
					// An empty result means no partners row has this exact name. The exception
					// message quotes the name as the caller supplied it, with no doubled quotes.
					if(partnerResult.Length == 0) {
						throw new Exception("The partner '" + profileorg + "' doesn't exist, please check the name and try again.");
					}
				}
			}
			
			// The two setters give sPartner the data directory and the partner name. Every
			// getConfigItem and get-dir call below runs after them, so keep them ahead of any
			// read.
			SecurePartner sPartner = new SecurePartner();
			sPartner.setDir(dataDir);
			sPartner.setprofileorg(profileorg);

			// orgname is echoed back exactly as given, not read from storage.
			ctx.SetOutput("orgname", profileorg); 
			// When no friendly name is stored, as Util.ifNull decides, the partner name is output
			// in its place.
			ctx.SetOutput("friendlyname", Util.ifNull(sPartner.getConfigItem(PartnerOperationBase.FRIENDLY_NAME), profileorg));
			ctx.SetOutput("as2identifier", sPartner.getConfigItem(PartnerOperationBase.AS2IDENTIFIER));		
			// A partner with no stored type is reported as "AS2".
			ctx.SetOutput("type", Util.ifNull(sPartner.getConfigItem(PartnerOperationBase.PARTNER_TYPE), "AS2"));		
			ctx.SetOutput("url", sPartner.getConfigItem(PartnerOperationBase.URL));	
			// For incoming, outgoing and sent folders, a stored override wins. Otherwise the
			// folder SecurePartner derives for this partner is used.
			ctx.SetOutput("dirincoming", Util.ifNull(sPartner.getConfigItem(PartnerOperationBase.DIR_INCOMING), sPartner.getdirincoming()));
			ctx.SetOutput("diroutgoing", Util.ifNull(sPartner.getConfigItem(PartnerOperationBase.DIR_OUTGOING), sPartner.getdiroutgoing()));
			ctx.SetOutput("dirpending", sPartner.getdirpending());
			ctx.SetOutput("dirpendinginfo", sPartner.getdirpendinginfo());
			// The sent and received pending-info folders are not stored. Util.catDir joins a
			// relative "../" segment to the pending-info folder, which points at sibling folders
			// beside it.
			ctx.SetOutput("dirpendinginfosent", Util.catDir(sPartner.getdirpendinginfo(), "../PendingInfoSent"));
			ctx.SetOutput("dirpendinginforeceived", Util.catDir(sPartner.getdirpendinginfo(), "../PendingInfoReceived"));
			ctx.SetOutput("dirsent", Util.ifNull(sPartner.getConfigItem(PartnerOperationBase.DIR_SENT), sPartner.getdirsent()));
			ctx.SetOutput("dirdeleted", sPartner.getdirdeleted());
			ctx.SetOutput("dirlogs", sPartner.getdirlogs());
			// The locks and restart folders are worked out the same way, as siblings of the logs
			// folder. Moving the logs folder therefore moves these two outputs as well.
			ctx.SetOutput("dirlocks", Util.catDir(sPartner.getdirlogs(), "../Locks"));
			ctx.SetOutput("dirrestart", Util.catDir(sPartner.getdirlogs(), "../Restart"));
			// The decode and encode temp folders have no fallback. They are output as stored, even
			// when nothing is set.
			ctx.SetOutput("dirdecodetemp", sPartner.getConfigItem(PartnerOperationBase.DIR_DECODE_TEMP));
			ctx.SetOutput("direncodetemp", sPartner.getConfigItem(PartnerOperationBase.DIR_ENCODE_TEMP));
			
			// The five security switches are copied as stored, with no default or conversion, so
			// callers see whatever text the configuration holds.
			ctx.SetOutput("signoutgoing", sPartner.getConfigItem(PartnerOperationBase.OPTION_SIGN));
			ctx.SetOutput("encryptoutgoing", sPartner.getConfigItem(PartnerOperationBase.OPTION_ENCRYPT));
			ctx.SetOutput("signincoming", sPartner.getConfigItem(PartnerOperationBase.REQUIRE_SIGN));
			ctx.SetOutput("encryptincoming", sPartner.getConfigItem(PartnerOperationBase.REQUIRE_ENCRYPT));
			ctx.SetOutput("compressoutgoing", sPartner.getConfigItem(PartnerOperationBase.OPTION_COMPRESS));
			
			// Connection, restart, chunked-transfer and MDN settings follow, each passed through
			// unchanged.
			ctx.SetOutput("connectiontimeout", sPartner.getConfigItem(PartnerOperationBase.CONNECTION_TIMEOUT));
			ctx.SetOutput("forcefipscompliance", sPartner.getConfigItem(PartnerOperationBase.FORCE_FIPS_COMPLIANCE));
			ctx.SetOutput("supportrestart", sPartner.getConfigItem(PartnerOperationBase.SUPPORT_RESTART));
			ctx.SetOutput("supportchunkedencoding", sPartner.getConfigItem(PartnerOperationBase.SUPPORT_CHUNKED_ENCODING));
			ctx.SetOutput("logchunkedrequest", sPartner.getConfigItem(PartnerOperationBase.LOG_CHUNKED_REQUEST));	
			ctx.SetOutput("safeinterval", sPartner.getConfigItem(PartnerOperationBase.SAFE_INTERVAL));	
			ctx.SetOutput("requestmdn", sPartner.getConfigItem(PartnerOperationBase.REQUEST_MDN));	
			ctx.SetOutput("reqmdnsigned", sPartner.getConfigItem(PartnerOperationBase.REQUEST_MDN_SIGNED));	
			ctx.SetOutput("reqmdnsync", sPartner.getConfigItem(PartnerOperationBase.REQUEST_MDN_SYNCHRONOUS));	
			ctx.SetOutput("asyncmdntimeout", sPartner.getConfigItem(PartnerOperationBase.ASYNC_MDN_TIMEOUT));	
			// Certificate references go through Util.SmartFixPath together with dataDir. The
			// match-pattern values beside them are output exactly as stored.
			ctx.SetOutput("encryptcert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.ENCRYPTION_CERT)));	
			ctx.SetOutput("encryptcertmatchpattern", sPartner.getConfigItem(PartnerOperationBase.ENCRYPTION_CERT_MATCH_PATTERN));
			ctx.SetOutput("signcert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SIGNING_CERT)));
			ctx.SetOutput("signcertmatchpattern", sPartner.getConfigItem(PartnerOperationBase.SIGN_CERT_MATCH_PATTERN));
			ctx.SetOutput("sslacceptcert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SSL_CERT)));
			ctx.SetOutput("sslacceptcertmatchpattern", sPartner.getConfigItem(PartnerOperationBase.SSL_CERT_MATCH_PATTERN));
			ctx.SetOutput("sslclientcertfile", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SSL_CLIENT_CERT)));
			// The client certificate password and subject are copied as stored. Only the
			// certificate file reference gets the path treatment.
			ctx.SetOutput("sslclientcertpwd", sPartner.getConfigItem(PartnerOperationBase.SSL_CLIENT_CERT_PASSWORD));	
			ctx.SetOutput("sslclientcertsubject", sPartner.getConfigItem(PartnerOperationBase.SSL_CLIENT_CERT_SUBJECT));	
			
			// The HTTP authentication settings are read under their own keys. The output names
			// differ from the key names, for example httpauthtype comes from AUTH_SCHEME.
			ctx.SetOutput("usehttpauth", sPartner.getConfigItem(PartnerOperationBase.HTTP_AUTHENTICATION));	
			ctx.SetOutput("httpauthtype", sPartner.getConfigItem(PartnerOperationBase.AUTH_SCHEME));	
			ctx.SetOutput("httpauthuser", sPartner.getConfigItem(PartnerOperationBase.HTTP_USER));	
			ctx.SetOutput("httpauthpwd", sPartner.getConfigItem(PartnerOperationBase.HTTP_PASSWORD));	

			// automationenabled is read from the AUTOMATE_SEND key, and sendmailonautomationerror
			// from EMAIL_ON_FAIL.
			ctx.SetOutput("automationenabled", sPartner.getConfigItem(PartnerOperationBase.AUTOMATE_SEND));	
			ctx.SetOutput("retryinterval", sPartner.getConfigItem(PartnerOperationBase.RETRY_INTERVAL));	
			ctx.SetOutput("maxattempts", sPartner.getConfigItem(PartnerOperationBase.MAX_ATTEMPTS));	
			ctx.SetOutput("sendmailonautomationerror", sPartner.getConfigItem(PartnerOperationBase.EMAIL_ON_FAIL));					
			
			ctx.SetOutput("localas2identifier", sPartner.getConfigItem(PartnerOperationBase.LOCAL_AS2_IDENTIFIER));	
			// Of the alternate certificate settings, only the certificate reference is passed
			// through SmartFixPath. Its subject and password are copied unchanged.
			ctx.SetOutput("alternatecert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_CERT)));	
			ctx.SetOutput("alternatecertsubject", sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_CERT_SUBJECT));	
			ctx.SetOutput("alternatecertpassword", sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_CERT_PASSWORD));	
					
			// Each command value is joined onto dataDir with Util.catDir, while its arguments
			// value is copied unchanged. Commands stored as relative names come out under the data
			// directory.
			ctx.SetOutput("cmdbeforesend", Util.catDir(dataDir, sPartner.getConfigItem(PartnerOperationBase.BEFORE_SEND)));	
			ctx.SetOutput("cmdbeforesendargs", sPartner.getConfigItem(PartnerOperationBase.BEFORE_SEND_ARGS));	
			
			ctx.SetOutput("cmdaftersend", Util.catDir(dataDir, sPartner.getConfigItem(PartnerOperationBase.AFTER_SEND)));	
			ctx.SetOutput("cmdaftersendargs", sPartner.getConfigItem(PartnerOperationBase.AFTER_SEND_ARGS));	
			
			ctx.SetOutput("cmdaftersendfailure", Util.catDir(dataDir, sPartner.getConfigItem(PartnerOperationBase.AFTER_SEND_FAILURE)));	
			ctx.SetOutput("cmdaftersendfailureargs", sPartner.getConfigItem(PartnerOperationBase.AFTER_SEND_FAILURE_ARGS));	
			
			ctx.SetOutput("cmdafterrecv", Util.catDir(dataDir, sPartner.getConfigItem(PartnerOperationBase.AFTER_RECEIVE)));	
			ctx.SetOutput("cmdafterrecvargs", sPartner.getConfigItem(PartnerOperationBase.AFTER_RECEIVE_ARGS));	
			ctx.SetOutput("cmdafterrecvfailure", Util.catDir(dataDir, sPartner.getConfigItem(PartnerOperationBase.AFTER_RECEIVE_FAILURE)));	
			ctx.SetOutput("cmdafterrecvfailureargs", sPartner.getConfigItem(PartnerOperationBase.AFTER_RECEIVE_FAILURE_ARGS));	
			// The algorithm, content-type, protocol, MDN option and message-id settings are copied
			// unchanged.
			ctx.SetOutput("encryptionalgorithm", sPartner.getConfigItem(PartnerOperationBase.ENCRYPTION_ALGORITHM));	
			ctx.SetOutput("signaturealgorithm", sPartner.getConfigItem(PartnerOperationBase.SIGNATURE_ALGORITHM));	
			ctx.SetOutput("sendfilenameincontenttype", sPartner.getConfigItem(PartnerOperationBase.SEND_FILENAME_IN_CONTENT_TYPE));	
			ctx.SetOutput("allowsslv2protocol", sPartner.getConfigItem(PartnerOperationBase.AllOW_SSL_V2_PROTOCOL));	
			ctx.SetOutput("as2version", sPartner.getConfigItem(PartnerOperationBase.AS2_VERSION));	
			ctx.SetOutput("mdnoptions", sPartner.getConfigItem(PartnerOperationBase.MDN_OPTIONS));	
			ctx.SetOutput("messageid", sPartner.getConfigItem(PartnerOperationBase.MESSAGE_ID));	
			ctx.SetOutput("decodequotedprintable", sPartner.getConfigItem(PartnerOperationBase.DECODE_QUOTED_PRINTABLE));		
			// This output name was already set earlier in Exec from the same key.
			ctx.SetOutput("asyncmdntimeout", sPartner.getConfigItem(PartnerOperationBase.ASYNC_MDN_TIMEOUT));		
		
			// This output name is not declared in Info, though Exec still sets it.
			ctx.SetOutput("recursesubdir", sPartner.getConfigItem(PartnerOperationBase.RECURESE_SUB_DIRECTORIES));		
			
			// The outputs named with an ftp prefix, plus lastpoll and localfilescheme, are read
			// from keys whose names differ from the output names. For example, ftpuploaddir comes
			// from REMOTE_PATH_UPLOAD and ftpdeldownloaded from DELETE.
			ctx.SetOutput("ftpremotehost", sPartner.getConfigItem(PartnerOperationBase.REMOTE_HOST));		
			ctx.SetOutput("ftpport", sPartner.getConfigItem(PartnerOperationBase.REMOTE_PORT));		
			ctx.SetOutput("ftpuser", sPartner.getConfigItem(PartnerOperationBase.FTP_USER));		
			ctx.SetOutput("ftppassword", sPartner.getConfigItem(PartnerOperationBase.FTP_PASSWORD));		
			ctx.SetOutput("ftpuploadfiles", sPartner.getConfigItem(PartnerOperationBase.UPLOAD));		
			ctx.SetOutput("ftpuploaddir", sPartner.getConfigItem(PartnerOperationBase.REMOTE_PATH_UPLOAD));		
			ctx.SetOutput("ftpoverwriteremote", sPartner.getConfigItem(PartnerOperationBase.OVERWRITE_DOWNLOAD));		
			ctx.SetOutput("ftpdownloadfiles", sPartner.getConfigItem(PartnerOperationBase.DOWNLOAD));		
			ctx.SetOutput("ftpdownloaddir", sPartner.getConfigItem(PartnerOperationBase.REMOTE_PATH_DOWNLOAD));		
			ctx.SetOutput("ftpdownloadfilemask", sPartner.getConfigItem(PartnerOperationBase.DOWNLOAD_FILE_MASK));		
			ctx.SetOutput("ftpdeldownloaded", sPartner.getConfigItem(PartnerOperationBase.DELETE));		
			ctx.SetOutput("ftppollinginterval", sPartner.getConfigItem(PartnerOperationBase.POLL_INTERVAL));		
			ctx.SetOutput("lastpoll", sPartner.getConfigItem(PartnerOperationBase.LAST_POLL));		
			ctx.SetOutput("localfilescheme", sPartner.getConfigItem(PartnerOperationBase.LOCAL_FILE_SCHEME));		
			
			// Per-connection hook values and temporary upload and download extensions and paths
			// are copied as stored.
			ctx.SetOutput("aftercon", sPartner.getConfigItem(PartnerOperationBase.AFTER_CONNECT));		
			ctx.SetOutput("beforeput", sPartner.getConfigItem(PartnerOperationBase.BEFORE_PUT));		
			ctx.SetOutput("afterput", sPartner.getConfigItem(PartnerOperationBase.AFTER_PUT));		
			ctx.SetOutput("beforeget", sPartner.getConfigItem(PartnerOperationBase.BEFORE_GET));		
			ctx.SetOutput("afterget", sPartner.getConfigItem(PartnerOperationBase.AFTER_GET));		
			ctx.SetOutput("tempdlext", sPartner.getConfigItem(PartnerOperationBase.TEMP_DOWNLOAD_EXTENSION));		
			ctx.SetOutput("tempdlpath", sPartner.getConfigItem(PartnerOperationBase.TEMP_DOWNLOAD_PATH));		
			ctx.SetOutput("tempulext", sPartner.getConfigItem(PartnerOperationBase.TEMP_EXTENSION));		
			ctx.SetOutput("tempulpath", sPartner.getConfigItem(PartnerOperationBase.TEMP_PATH));		
			
			// The two sync model values are read and output unchanged.
			ctx.SetOutput("syncdownloadmodel", sPartner.getConfigItem(PartnerOperationBase.SYNC_DOWNLOAD_MODEL));		
			ctx.SetOutput("syncuploadmodel", sPartner.getConfigItem(PartnerOperationBase.SYNC_UPLOAD_MODEL));		
			
			// SSL mode and the data-channel and passive-mode switches follow. Only the server
			// certificate, sslserveracceptcert, is path-fixed against dataDir.
			ctx.SetOutput("sslmode", sPartner.getConfigItem(PartnerOperationBase.SSL_MODE));		
			ctx.SetOutput("sslserveracceptcert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SSL_SERVER_CERT)));		
			ctx.SetOutput("usesimpledirlist", sPartner.getConfigItem(PartnerOperationBase.USE_SIMPLE_DIR_LIST));		
			ctx.SetOutput("useprotwhenimplicit", sPartner.getConfigItem(PartnerOperationBase.USE_PROT_WHEN_IMPLICIT));		
			ctx.SetOutput("usecleardatachannel", sPartner.getConfigItem(PartnerOperationBase.USE_CLEAR_DATA_CHANNEL));		
			ctx.SetOutput("useclearchannel", sPartner.getConfigItem(PartnerOperationBase.USE_CLEAR_CHANNEL));		
			ctx.SetOutput("useoldauthssl", sPartner.getConfigItem(PartnerOperationBase.USE_OLD_AUTH_SSL));		
			ctx.SetOutput("useepsv", sPartner.getConfigItem(PartnerOperationBase.USE_EPSV));		
			ctx.SetOutput("useremotehostaddressforpassive", sPartner.getConfigItem(PartnerOperationBase.USE_REMOTE_HOST_ADDRESS_FOR_PASSIVE));		
			ctx.SetOutput("reusesslsessionindataconnection", sPartner.getConfigItem(PartnerOperationBase.REUSE_SSL_SESSION_IN_DI));		
			ctx.SetOutput("active", sPartner.getConfigItem(PartnerOperationBase.ACTIVE));		
			ctx.SetOutput("portrange", sPartner.getConfigItem(PartnerOperationBase.PORT_RANGE));		
			ctx.SetOutput("activemodeportaddress", sPartner.getConfigItem(PartnerOperationBase.ACTIVE_MODE_PORT_ADDRESS));		
			ctx.SetOutput("usefswitch", sPartner.getConfigItem(PartnerOperationBase.USE_F_SWITCH));		
			// Of the SSH settings, the client certificate and server host key are path-fixed. The
			// authentication mode, password and algorithm lists are output as stored.
			ctx.SetOutput("sshauthmode", sPartner.getConfigItem(PartnerOperationBase.AUTH_MODE));		
			ctx.SetOutput("sshclientcert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SSH_CLIENT_CERT)));		
			ctx.SetOutput("sshclientcertpwd", sPartner.getConfigItem(PartnerOperationBase.SSH_CLIENT_CERT_PASSWORD));		
			ctx.SetOutput("sshserverhostkey", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.SERVER_HOST_KEY)));		
			ctx.SetOutput("sshmacalgorithms", sPartner.getConfigItem(PartnerOperationBase.SSH_MAC_ALGORITHMS));		
			ctx.SetOutput("sshencryptionalgorithms", sPartner.getConfigItem(PartnerOperationBase.SSH_ENCRYPTION_ALGORITHMS));		
			// The alternate and server identity codes and passwords, together with the version,
			// SSL, receipt and file-format switches, are copied with no fallback.
			ctx.SetOutput("alternatessidcode", sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_SSID_CODE));		
			ctx.SetOutput("alternatesfidcode", sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_SFID_CODE));		
			ctx.SetOutput("alternatepassword", sPartner.getConfigItem(PartnerOperationBase.ALTERNATE_PASSWORD));		
			ctx.SetOutput("serverssidcode", sPartner.getConfigItem(PartnerOperationBase.SERVER_SSID_CODE));		
			ctx.SetOutput("serversfidcode", sPartner.getConfigItem(PartnerOperationBase.SERVER_SFID_CODE));		
			ctx.SetOutput("serverpassword", sPartner.getConfigItem(PartnerOperationBase.SERVER_PASSWORD));		
			ctx.SetOutput("oftpversion", sPartner.getConfigItem(PartnerOperationBase.OFTP_VERSION));		
			ctx.SetOutput("usessl", sPartner.getConfigItem(PartnerOperationBase.USE_SSL));		
			ctx.SetOutput("authscheme", sPartner.getConfigItem(PartnerOperationBase.SECURE_AUTHENTICATION));		
			ctx.SetOutput("signedreceipt", sPartner.getConfigItem(PartnerOperationBase.SIGNED_RECEIPT));		
			ctx.SetOutput("virtualfileformat", sPartner.getConfigItem(PartnerOperationBase.Virtual_File_Format));		
			ctx.SetOutput("serverdownloadfiles", sPartner.getConfigItem(PartnerOperationBase.SERVER_DOWNLOAD_FILES));		
			ctx.SetOutput("serveruploadfiles", sPartner.getConfigItem(PartnerOperationBase.SERVER_UPLOAD_FILES));		
			
			// Each certificate reference here is path-fixed against dataDir, while its match
			// pattern is copied unchanged, the same as the certificates set earlier in Exec.
			ctx.SetOutput("authchallengecert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.AUTH_CHALLENGE_CERT)));		
			ctx.SetOutput("authchallengecertmatchpattern", sPartner.getConfigItem(PartnerOperationBase.AUTH_CHALLENGE_CERT_MATCH_PATTERN));		
			ctx.SetOutput("receiptsigncert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.RECEIPT_SIGN_CERT)));		
			ctx.SetOutput("receiptsigncertmatchpattern", sPartner.getConfigItem(PartnerOperationBase.RECEIPT_SIGN_CERT_MATCH_PATTERN));		
			ctx.SetOutput("rollovercert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.ROLLOVER_CERT)));		
			ctx.SetOutput("rolloververifycert", Util.SmartFixPath(dataDir, sPartner.getConfigItem(PartnerOperationBase.ROLLOVER_VERIFY_CERT)));		
			ctx.SetOutput("routingpartner", sPartner.getConfigItem(PartnerOperationBase.ROUTING_PARTNER));		
		
			// This output name was already set earlier in Exec from the same key.
			ctx.SetOutput("maxrecordsize", sPartner.getConfigItem(PartnerOperationBase.MAX_RECORD_SIZE));		
			ctx.SetOutput("encryptionalgorithm", sPartner.getConfigItem(PartnerOperationBase.ENCRYPTION_ALGORITHM));		
			ctx.SetOutput("filedescription", sPartner.getConfigItem(PartnerOperationBase.FILE_DESCRIPTION_MAP));				
			ctx.SetOutput("virtualfilename", sPartner.getConfigItem(PartnerOperationBase.VIRTUAL_FILENAME_MAP));		
			// These last outputs close the list. Any new setting added to the result should be set
			// before the catch block, so that its failure is wrapped like the others.
			ctx.SetOutput("enforceprotocol", sPartner.getConfigItem(PartnerOperationBase.ENFORCE_PROTOCOL_VERSION));		
			ctx.SetOutput("connecttoreceive", sPartner.getConfigItem(PartnerOperationBase.CONNECT_TO_RECEIVE));		
		} catch (Exception e) {
			// The original exception is turned into a message by Util.GetLastError and rethrown
			// under the operation name "GetPartner". Callers therefore see one exception type,
			// whatever step failed.
			throw Util.CreateException("GetPartner", Util.GetLastError(e));
		}
		// This runs only when the try block completed. It emits all outputs set above as one
		// result item, so a failed call produces no partial item.
		ctx.PushItem();
	}
}
}
