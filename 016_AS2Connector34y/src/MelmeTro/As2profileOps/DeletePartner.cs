/*
 * Deletes an AS2 trading partner for an organization and reports the result through the operation
 * context. Exec first resolves the data directory, then reads the partner name and the
 * organization name from the inputs. It checks that the organization has both a partners table and
 * a properties table before deleting the partner's row and its property rows. If removing the
 * properties fails, a partners row holding only the name is inserted again before the error goes
 * on. The deletion is then logged, and a success flag is written to an output item that is pushed
 * on every path. The base class holds the data directory and the string key names for partner
 * settings.
 */
using System;
using MelmeTro;
using RSBOperation = MelmeTro.RSBOperation;
using RSBException = MelmeTro.RSBException;
using MelmeTro.As2Ops;


namespace MelmeTro.As2profileOps
{
    /// <summary>
    /// Base for partner operations: it holds the data directory and a shared set of setting key
    /// names that subclasses can use.
    /// </summary>
    public class PartnerOperationBase
    {
        /// <summary>
        /// Callers can set the directory before Exec runs; Exec works out a directory from the
        /// inputs only when this is still null or empty.
        /// </summary>
        public void SetDataDir(string dataDir) { this.dataDir = dataDir; }
        /// <summary>
        /// The empty default tells Exec to derive the directory from the request input.
        /// </summary>
        public string dataDir = "";

        /// <summary>
        /// Each constant is the exact spelling of a setting key, so code that uses these names
        /// depends on the strings staying unchanged.
        /// </summary>
        public static string FRIENDLY_NAME = "FriendlyName";
        public static string AS2IDENTIFIER = "AS2Identifier";
        public static string IDENTIFIER = "Identifier";
        public static string PARTNER_TYPE = "PartnerType";
        public static string TYPE_AS2 = "AS2";
        public static string TYPE_FTP = "FTP";
        public static string TYPE_SFTP = "SFTP";
        public static string TYPE_OFTP = "OFTP";
        public static string TYPE_NULL = "NULL";
        public static string ORGANIZATION = "Organization";
        public static string SSL_CLIENT_CERT = "SSLClientCert";
        public static string SSL_CLIENT_CERT_PASSWORD = "SSLClientCertPassword";
        public static string SSL_CLIENT_CERT_SUBJECT = "SSLClientCertSubject";
        public static string AUTOMATE_SEND = "AutomateSend";
        public static string RETRY_INTERVAL = "RetryInterval";
        public static string SAFE_INTERVAL = "SafeInterval";
        public static string MAX_ATTEMPTS = "MaxAttempts";
        public static string EMAIL_ON_FAIL = "EmailOnFail";
        public static string BEFORE_SEND = "BeforeSend";
        public static string AFTER_SEND = "AfterSend";
        public static string AFTER_SEND_FAILURE = "AfterSendFailure";
        public static string AFTER_RECEIVE = "AfterRecv";
        public static string AFTER_RECEIVE_FAILURE = "AfterRecvFailure";
        public static string BEFORE_SEND_ARGS = "BeforeSendArgs";
        public static string AFTER_SEND_ARGS = "AfterSendArgs";
        public static string AFTER_SEND_FAILURE_ARGS = "AfterSendFailureArgs";
        public static string AFTER_RECEIVE_ARGS = "AfterRecvArgs";
        public static string AFTER_RECEIVE_FAILURE_ARGS = "AfterRecvFailureArgs";
        public static string URL = "Url";
        public static string OPTION_SIGN = "OptionSign";
        public static string OPTION_ENCRYPT = "OptionEncrypt";
        public static string REQUIRE_SIGN = "RequireSign";
        public static string REQUIRE_ENCRYPT = "RequireEncrypt";
        public static string CONNECTION_TIMEOUT = "ConnectionTimeout";
        public static string REQUEST_MDN = "RequestMDN";
        public static string REQUEST_MDN_SIGNED = "RequestMDNSigned";
        public static string REQUEST_MDN_SYNCHRONOUS = "RequestMDNSynchronous";
        public static string OPTION_COMPRESS = "OptionCompress";
        public static string SIGNING_CERT = "SigningCert";
        public static string ENCRYPTION_CERT = "EncryptionCert";
        public static string ENCRYPTION_CERT_MATCH_PATTERN = "EncryptionCertMatchPattern";
        public static string SSL_CERT = "SSLCert";
        public static string SSL_CERT_MATCH_PATTERN = "SSLCertMatchPattern";
        public static string HTTP_AUTHENTICATION = "HTTPAuth";
        public static string AUTH_SCHEME = "AuthScheme";
        public static string HTTP_USER = "HTTPUser";
        public static string HTTP_PASSWORD = "HTTPPassword";
        public static string ENCRYPTION_ALGORITHM = "EncryptionAlgorithm";
        public static string SIGNATURE_ALGORITHM = "SignatureAlgorithm";
        public static string SEND_FILENAME_IN_CONTENT_TYPE = "SendFilenameInContentType";
        public static string AllOW_SSL_V2_PROTOCOL = "AllowSSLv2Protocol";
        public static string AS2_VERSION = "AS2Version";
        public static string MDN_OPTIONS = "MDNOptions";
        public static string MESSAGE_ID = "MessageID";
        public static string DECODE_QUOTED_PRINTABLE = "DecodeQuotedPrintable";
        public static string FORCE_FIPS_COMPLIANCE = "ForceFIPSCompliance";
        public static string LOCAL_AS2_IDENTIFIER = "LocalAS2Identifier";
        public static string ALTERNATE_CERT = "AlternateCert";
        public static string ALTERNATE_CERT_PASSWORD = "AlternateCertPassword";
        public static string ALTERNATE_CERT_SUBJECT = "AlternateCertSubject";
        public static string SUPPORT_RESTART = "SupportRestart";
        public static string SUPPORT_CHUNKED_ENCODING = "SupportChunkedEncoding";
        public static string LOG_CHUNKED_REQUEST = "LogChunkedRequest";
        public static string ASYNC_MDN_TIMEOUT = "AsyncMDNTimeout";
        public static string DIR_INCOMING = "DirIncoming";
        public static string DIR_OUTGOING = "DirOutgoing";
        public static string DIR_SENT = "DirSent";
        public static string DIR_DECODE_TEMP = "DirDecodeTemp";
        public static string DIR_ENCODE_TEMP = "DirEncodeTemp";
        public static string RECURESE_SUB_DIRECTORIES = "RecurseSubdirectories";

        public static string REMOTE_HOST = "RemoteHost";
        public static string REMOTE_PORT = "RemotePort";
        public static string FTP_USER = "FTPUser";
        public static string FTP_PASSWORD = "FTPPassword";
        public static string UPLOAD = "Upload";
        public static string REMOTE_PATH_UPLOAD = "RemotePathUpload";
        public static string DOWNLOAD = "Download";
        public static string REMOTE_PATH_DOWNLOAD = "RemotePathDownload";
        public static string DOWNLOAD_FILE_MASK = "DownloadFileMask";
        public static string OVERWRITE_DOWNLOAD = "OverwriteDownload";
        public static string DELETE = "Delete";
        public static string POLL_INTERVAL = "PollInterval";
        public static string LAST_POLL = "LastPoll";
        public static string LOCAL_FILE_SCHEME = "LocalFileScheme";
        public static string AFTER_CONNECT = "AfterConnect";
        public static string BEFORE_PUT = "BeforePut";
        public static string AFTER_PUT = "AfterPut";
        public static string BEFORE_GET = "BeforeGet";
        public static string AFTER_GET = "AfterGet";
        public static string TEMP_DOWNLOAD_EXTENSION = "TempDownloadExtension";
        public static string TEMP_DOWNLOAD_PATH = "TempDownloadPath";
        public static string TEMP_EXTENSION = "TempExtension";
        public static string TEMP_PATH = "TempPath";
        public static string SYNC_DOWNLOAD_MODEL = "SyncDownloadModel";
        public static string SYNC_UPLOAD_MODEL = "SyncUploadModel";
        public static string SSL_MODE = "SSLMode";
        public static string SSL_SERVER_CERT = "SSLServerCert";
        public static string USE_SIMPLE_DIR_LIST = "UseSimpleDirList";
        public static string USE_PROT_WHEN_IMPLICIT = "UseProtWhenImplicit";
        public static string USE_CLEAR_DATA_CHANNEL = "UseClearDataChannel";
        public static string USE_CLEAR_CHANNEL = "UseClearChannel";
        public static string USE_OLD_AUTH_SSL = "UseOldAUTHSSL";
        public static string USE_EPSV = "UseEPSV";
        public static string USE_REMOTE_HOST_ADDRESS_FOR_PASSIVE = "UseRemoteHostAddressForPassive";
        public static string REUSE_SSL_SESSION_IN_DI = "ReuseSSLSessionInDI";
        public static string ACTIVE = "Active";
        public static string PORT_RANGE = "PortRange";
        public static string ACTIVE_MODE_PORT_ADDRESS = "ActiveModePORTAddress";
        public static string USE_F_SWITCH = "UseFSwitch";

        public static string AUTH_MODE = "AuthMode";
        public static string SSH_CLIENT_CERT = "SSHClientCert";
        public static string SSH_CLIENT_CERT_PASSWORD = "SSHClientCertPassword";
        public static string SERVER_HOST_KEY = "ServerHostKey";
        public static string SSH_MAC_ALGORITHMS = "SSHMacAlgorithms";
        public static string SSH_ENCRYPTION_ALGORITHMS = "SSHEncryptionAlgorithms";

        public static string ALTERNATE_SSID_CODE = "AlternateSSIDCode";
        public static string ALTERNATE_SFID_CODE = "AlternateSFIDCode";
        public static string ALTERNATE_PASSWORD = "AlternatePassword";
        public static string SERVER_SSID_CODE = "ServerSSIDCode";
        public static string SERVER_SFID_CODE = "ServerSFIDCode";
        public static string SERVER_PASSWORD = "ServerPassword";
        public static string OFTP_VERSION = "OFTPVersion";
        public static string USE_SSL = "UseSSL";
        public static string SECURE_AUTHENTICATION = "SecureAuthentication";
        public static string SIGNED_RECEIPT = "SignedReceipt";
        public static string Virtual_File_Format = "VirtualFileFormat";
        public static string SERVER_DOWNLOAD_FILES = "ServerDownloadFiles";
        public static string SERVER_UPLOAD_FILES = "ServerUploadFiles";

        public static string AUTH_CHALLENGE_CERT = "AuthChallengeCert";
        public static string AUTH_CHALLENGE_CERT_MATCH_PATTERN = "AuthChallengeCertMatchPattern";
        public static string SIGN_CERT_MATCH_PATTERN = "SignCertMatchPattern";

        public static string RECEIPT_SIGN_CERT = "ReceiptSignCert";
        public static string RECEIPT_SIGN_CERT_MATCH_PATTERN = "ReceiptSignCertMatchPattern";

        public static string ROLLOVER_CERT = "RolloverCert";
        public static string ROLLOVER_VERIFY_CERT = "RolloverVerifyCert";

        public static string ROUTING_PARTNER = "RoutingPartner";

        public static string MAX_RECORD_SIZE = "MaxRecordSize";
        public static string FILE_DESCRIPTION_MAP = "FileDescriptionMap";
        public static string VIRTUAL_FILENAME_MAP = "VirtualFilenameMap";
        public static string ENFORCE_PROTOCOL_VERSION = "EnforceProtocolVersion";
        public static string CONNECT_TO_RECEIVE = "ConnectToReceive";
    }

    /// <summary>
    /// Partner deletion exposed as an RSBOperation, which pairs Info metadata with the Exec
    /// behaviour.
    /// </summary>
    public class DeletePartner : PartnerOperationBase, RSBOperation
    {

        /// <summary>
        /// Returns the operation's descriptor as one XML string, built from shared fragments in
        /// Util and As2Info plus this operation's own 'orgname' input and 'success' output.
        /// </summary>
        public string Info()
        {
            return "<rsb:info desc='Delete specified trading partner'>"
                    + Util.NS + Util.DDIN
                    + As2Info.NAME_INPUT
                    + "<input name='orgname' desc='The organization Name.' required='true'/>"
                    + "<output name='success' desc='If true is success. Otherwise false.'/>"
                    + "</rsb:info>";
        }

        /// <summary>
        /// Does the whole delete in a single pass, and every failure comes back as one wrapped
        /// exception after success is set to False.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            try
            {
                // A directory already set through SetDataDir wins; otherwise the DATA_DIR input is
                // mapped through the context to a physical path.
                if (dataDir == null || dataDir == "")
                    dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));

                // hostName is the partner being deleted and is used in both DELETE statements and
                // in the log entry.
                string hostName = ctx.GetInput(PartnerApi.NAME_INPUT);
                // The organization name chooses which store As2Info queries and changes.
                string orgName = ctx.GetInput(As2Info.TABLE_NAME);

                // Counts how many of the two required table names show up in the organization's
                // listing.
                int i = 0;
                if (!Util.jisApiEmptyOrNull(orgName))
                {
                    // Each returned item stands for one entry whose "name" attribute is read; with
                    // an empty or null orgName the loop is skipped and i stays 0.
                    foreach (RSBItem item in As2Info.Select(ctx, orgName, 1))
                    {
                        string tableName = As2Info.getAttrofRSBItem(item, "name");
                        // For example, a listing of partners, properties and logs gives i = 2,
                        // while a listing with only partners gives i = 1.
                        if (tableName.Equals("partners") || tableName.Equals("properties"))
                        {
                            i++;
                        }
                    }
                }

                // Rows are deleted only when both tables were found; otherwise the code goes
                // straight on to logging and success output with nothing removed.
                if (i == 2)
                {
                    // Doubling each single quote keeps the name inside the SQL string literal, so
                    // a name like ab'c becomes 'ab''c'. The partners row goes first, and the
                    // properties cleanup below depends on it.
                    As2Info.Execute(ctx, orgName, "DELETE FROM partners WHERE name='" + hostName.Replace("'", "''") + "'", 1);

                    // This inner try lets a failed properties delete be met by putting the partner
                    // row back before the error continues.
                    try
                    {
                        // Removes every property row tied to this partner, matched on the partner
                        // column with the same quote escaping.
                        As2Info.Execute(ctx, orgName, "DELETE FROM properties WHERE partner='" + hostName.Replace("'", "''") + "'", 1);
                    }
                    catch (RSBException e)
                    {
                        // Inserts a partners row that holds only the name, so the partner is
                        // listed again when its properties could not be removed. The exception is
                        // then rethrown, and the outer catch reports failure.
                        As2Info.Execute(ctx, orgName, "INSERT OR REPLACE INTO partners(name) SELECT '" + hostName.Replace("'", "''") + "'", 1);
                        throw e;
                    }
                }

                // Logging happens only after the deletes have run without throwing, and it writes
                // under the same data directory resolved above.
                TransactionLogger tLogger = new TransactionLogger();
                tLogger.SetDataDir(dataDir);
                tLogger.LogPartnerDeleted(hostName);

                // Success is reported as the string "True", not as a boolean.
                ctx.SetOutput("success", "True");
            }
            catch (Exception e)
            {
                // Any exception, including the one rethrown after restoring the partner row, sets
                // success to "False" and is then rethrown as a new exception carrying the stack
                // trace text.
                ctx.SetOutput("success", "False");
                throw Util.CreateException("DeletePartner", Util.stackTrace(e));
            }
            finally
            {
                // The output item is pushed on both success and failure, so callers always get one
                // item holding the success value set along that path.
                ctx.PushItem();
            }
        }
    }
}
