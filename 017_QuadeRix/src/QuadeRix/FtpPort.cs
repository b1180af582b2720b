using System;
using System.Collections.Generic;
using MelmeTro;
using QuadeRix;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
    /// <summary>
    /// Port configuration type for FTP.
    /// </summary>
    public class FtpPort : Port2
    {
        public static TypedTable<string, string> PropertyNames;
        public static TypedTable<string, string> DefaultSettings2;

        /// <summary>
                /// Initializes a new instance of the FtpPort class.
                /// </summary>
        /// <param name="connectionstring">The machine connstring used to configure the port options.</param>
        /// <param name="userconnectionstring">The user connstring used to configure the port options.</param>
        public FtpPort(string connectionstring, string userconnectionstring) : base(connectionstring,
                                                                                           userconnectionstring)
        {
            SetPortType("FTP");
        }

        static FtpPort()
        {
            PropertyNames = new TypedTable<string, string>();
            DefaultSettings2 = new TypedTable<string, string>();

            PropertyNames.Put("remotehost", "RemoteHost");
            PropertyNames.Put("remoteport", "RemotePort");
            PropertyNames.Put("timeout", "Timeout");
            PropertyNames.Put("ssluser", "SSLUser");
            PropertyNames.Put("sslpassword", "SSLPassword");
            PropertyNames.Put("sslclientcert", "SSLClientCert");
            PropertyNames.Put("sslclientcertpassword", "SSLClientCertPassword");
            PropertyNames.Put("uploaddirectory", "UploadDirectory");
            PropertyNames.Put("downloaddirectory", "DownloadDirectory");
            PropertyNames.Put("downloadfilemask", "DownloadFileMask");
            PropertyNames.Put("overwritelocal", "OverwriteLocal");
            PropertyNames.Put("deletedownloaded", "DeleteDownloaded");
            PropertyNames.Put("automationupload", "AutomationUpload");
            PropertyNames.Put("automationdownload", "AutomationDownload");
            PropertyNames.Put("automationdownloadinterval", "AutomationDownloadInterval");
            PropertyNames.Put("ssltype", "SSLType");
            PropertyNames.Put("sslservercert", "SSLServerCert");
            PropertyNames.Put("uploadsyncmodel", "UploadSyncModel");
            PropertyNames.Put("downloadsyncmodel", "DownloadSyncModel");
            PropertyNames.Put("activemode", "ActiveMode");
            PropertyNames.Put("activeportrange", "ActivePortRange");
            PropertyNames.Put("activeportaddress", "ActivePortAddress");
            PropertyNames.Put("cmdafterconnect", "CmdAfterConnect");
            PropertyNames.Put("cmdafterget", "CmdAfterGet");
            PropertyNames.Put("cmdafterput", "CmdAfterPut");
            PropertyNames.Put("cmdbeforeget", "CmdBeforeGet");
            PropertyNames.Put("cmdbeforeput", "CmdBeforePut");
            PropertyNames.Put("localfilescheme", "LocalFileScheme");
            PropertyNames.Put("recursesubdirectories", "RecurseSubDirectories");
            PropertyNames.Put("tempuploadextension", "TempUploadExtension");
            PropertyNames.Put("tempuploadpath", "TempUploadPath");
            PropertyNames.Put("maxfilestoupload", "MaxFilesToUpload");
            PropertyNames.Put("uploadsingletransaction", "UploadSingleTransaction");
            PropertyNames.Put("useclearchannel", "UseClearChannel");
            PropertyNames.Put("usecleardatachannel", "UseClearDataChannel");
            PropertyNames.Put("useepsv", "UseEPSV");
            PropertyNames.Put("usefswitch", "UseFSwitch");
            PropertyNames.Put("useprotwhenimplicit", "UseProtWhenImplicit");
            PropertyNames.Put("useremotehostaddressforpassive", "UseRemoteHostAddressForPassive");
            PropertyNames.Put("usesimpledirlist", "UseSimpleDirList");
            PropertyNames.Put("lastdownloadtimestamp", "LastDownloadTimestamp");
            PropertyNames.Put("downloadcachefile", "DownloadCacheFile");
            PropertyNames.Put("sslenabledprotocols", "SSLEnabledProtocols");
            
            DefaultSettings2.Put("remoteport", "21");
            DefaultSettings2.Put("timeout", "60");
            DefaultSettings2.Put("overwritelocal", "False");
            DefaultSettings2.Put("deletedownloaded", "False");
            DefaultSettings2.Put("automationupload", "False");
            DefaultSettings2.Put("automationdownload", "False");
            DefaultSettings2.Put("automationdownloadinterval", "60");
            DefaultSettings2.Put("uploadsyncmodel", "None");
            DefaultSettings2.Put("downloadsyncmodel", "None");
            DefaultSettings2.Put("recursesubdirectories", "False");
            DefaultSettings2.Put("ssltype", "None");
            DefaultSettings2.Put("activemode", "False");
            DefaultSettings2.Put("uploadsingletransaction", "False");
            DefaultSettings2.Put("useclearchannel", "False");
            DefaultSettings2.Put("usecleardatachannel", "False");
            DefaultSettings2.Put("useepsv", "False");
            DefaultSettings2.Put("usefswitch", "False");
            DefaultSettings2.Put("useprotwhenimplicit", "False");
            DefaultSettings2.Put("useremotehostaddressforpassive", "True");
            DefaultSettings2.Put("usesimpledirlist", "False");
            DefaultSettings2.Put("enablerecoverylogs", "False");
            DefaultSettings2.Put("sslenabledprotocols", "TLSv1.1,TLSv1.2");

            ListCursor mapKeys = FileUtils.CopyMap<string, string>(PropertyNames);
            while (mapKeys.HasNext())
            {
                string key = (string)mapKeys.Next();
                if (!DefaultSettings2.ContainsKey(key))
                {
                    DefaultSettings2.Put(key, "");
                }
            }
        }

        /// <summary>
        /// RemoteHost controls the address of the server to send files to or collect files from. This property is a string that can be an IP address, or the hostname resolvable with DNS or the network.
        /// </summary>
        /// <returns>A string value that contains the remote hostname or IP address.</returns>
        public string GetReceiveFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("remotehost"), "");
            
        }

        /// <summary>
        /// RemotePort controls the port that the FTP server is running on. If this value is omitted, 21 will be used.
        /// </summary>
        /// <returns>An int indicating the remote port.</returns>
        public int GetSettingsCursor()
        {
            return FileUtils.ParseIntOrDefault(GetValue("remoteport"), 21);

        }

        /// <summary>
        /// Timeout controls the duration in seconds (s) before the FTP operation times out.
        /// </summary>
        /// <returns>An int indicating the FTP operation timeout in seconds.</returns>
        public int Timeout()
        {
            return FileUtils.ParseIntOrDefault(GetValue("timeout"), 60);
        }

        /// <summary>
        /// SSLUser contains the name of the user to authenticate with on the remote FTP server.
        /// </summary>
        /// <returns>A string with the username to authenticate with.</returns>
        public string SslUser()
        {
            return FileUtils.DefaultIfEmpty(GetValue("ssluser"), "");
        }

        /// <summary>
        /// SSLPassword contains the plain text password of the user to use for authentication.
        /// </summary>
        /// <returns>A string with the plain text password to use for authentication.</returns>
        public string SslPassword()
        {
            return FileUtils.DefaultIfEmpty(GetValue("sslpassword"), "");
        }

        /// <summary>
        /// SSLType specifies whether this operation uses explicit or implicit SSL. This an optional connection property, and the default value is None.
        /// </summary>
        /// <returns>A string with the SSL Type to use.</returns>
        public string SslType()
        {
            return FileUtils.DefaultIfEmpty(GetValue("ssltype"), "");
        }

        /// <summary>
        /// SSLServerCert specifies the certificate to accept from the server. A value of "*" is returned as is; any other value is resolved against the data directory.
        /// </summary>
        /// <returns>A string with the server certificate setting.</returns>
        public string Load()
        {
            string cert = FileUtils.DefaultIfEmpty(GetValue("sslservercert"), "");
            if (cert.Equals("*")) cert = "*";
            else
                cert = DbHelper.ResolvePath(DataDirectory(), cert);
            return cert as string;
        }

        /// <summary>
        /// UploadDirectory denotes the directory on the remote server that files are uploaded to.
        /// </summary>
        /// <returns>A string with the Upload Directory path.</returns>
        public string UploadDirectory()
        {
            return FileUtils.DefaultIfEmpty(GetValue("uploaddirectory"), "");
        }

        /// <summary>
        /// DownloadDirectory specifies the directory where files are placed when they are downloaded.
        /// </summary>
        /// <returns>A string with the Download Directory path.</returns>
        public string DownloadDirectory()
        {
            return FileUtils.DefaultIfEmpty(GetValue("downloaddirectory"), "");
        }

        /// <summary>
        /// DownloadFileMask contains a file mask used to determine which files to download from the remote server.
        /// </summary>
        /// <returns>A string with the Download Mask.</returns>
        public string DownloadFileMask()
        {
            return FileUtils.DefaultIfEmpty(GetValue("downloadfilemask"), "");
        }

        /// <summary>
        /// RecurseSubDirectories specifies whether the component should search sub-directories on the remote server for files to copy.
        /// </summary>
        /// <returns>A bool indicating whether to recurse sub directories.</returns>
        public bool GetPortId()
        {
            return FileUtils.ParseBool(GetValue("recursesubdirectories"), false);
        }

        /// <summary>
        /// AutomationDownloadInterval specifies the interval on which automated operations run.
        /// </summary>
        /// <returns>An int with the Automation Download Interval</returns>
        public int AutomationDownloadInterval()
        {
            return FileUtils.ParseIntOrDefault(GetValue("automationdownloadinterval"), 60);
        }

        /// <summary>
        /// LastDownloadTimestamp indicates when the last sync - download took place.
        /// </summary>
        /// <param name="lastDownload">The time of the last download.</param>
        public void SaveLastDownloadTimestamp(FlexibleDateTime lastDownload)
        {
            SetValue("lastdownloadtimestamp", Convert.ToString(lastDownload));
        }

        /// <summary>
        /// ActiveMode controls the connection mode to the server. If this property is true, port mode is used. If false, passive mode is used.
        /// </summary>
        /// <returns>A bool indicating whether or not active mode is being used.</returns>
        public bool GetSettings()
        {
            return FileUtils.ParseBool(GetValue("activemode"), false);
        }

        /// <summary>
        /// ActivePortRange defines a range of ports that can be used to connect to the remote server.
        /// </summary>
        /// <returns>A string with the Active Port Range</returns>
        public string ActivePortRange()
        {
            return FileUtils.DefaultIfEmpty(GetValue("activeportrange"), "");
        }

        /// <summary>
        /// ActivePortAddress specifies what IP address should be bound to for a connection to the FTP server.
        /// </summary>
        /// <returns>A string with the Active Port Address.</returns>
        public string ActivePortAddress()
        {
            return FileUtils.DefaultIfEmpty(GetValue("activeportaddress"), "");
        }

        /// <summary>
        /// CmdAfterConnect is a string of FTP commands or an INI file to load commands from after login is successful.
        /// </summary>
        /// <returns>A string with the command(s) to be sent after logging in.</returns>
        public string CmdAfterConnect()
        {
            return FileUtils.DefaultIfEmpty(GetValue("cmdafterconnect"), "");
        }

        /// <summary>
        /// CmdBeforeGet is a string of FTP commands or an INI file to load commands from before a get/download operation performed by the port.
        /// </summary>
        /// <returns>A string with the command(s) to be sent before a "Get" operation.</returns>
        public string CmdBeforeGet()
        {
            return FileUtils.DefaultIfEmpty(GetValue("cmdbeforeget"), "");
        }

        /// <summary>
        /// CmdBeforePut is a string of FTP commands or an INI file to load commands from before a put/upload operation performed by the port.
        /// </summary>
        /// <returns>A string with the command(s) to be sent before a "Put" operation.</returns>
        public string CmdBeforePut()
        {
            return FileUtils.DefaultIfEmpty(GetValue("cmdbeforeput"), "");
        }

        /// <summary>
        /// CmdAfterGet is a string of FTP commands or an INI file to load commands from after a get/download operation performed by the port.
        /// </summary>
        /// <returns>A string with the command(s) to be sent after a "Get" operation.</returns>
        public string CmdAfterGet()
        {
            return FileUtils.DefaultIfEmpty(GetValue("cmdafterget"), "");
        }

        /// <summary>
        /// CmdAfterPut is a string of FTP commands or an INI file to load commands from after a put/upload operation performed by the port.
        /// </summary>
        /// <returns>A string with the command(s) to be sent after a "Put" operation.</returns>
        public string CmdAfterPut()
        {
            return FileUtils.DefaultIfEmpty(GetValue("cmdafterput"), "");
        }

        /// <summary>
        /// UploadSyncModel specifies how to synchronize local and remote changes while performing a sync - upload.
        /// </summary>
        /// <returns>A string with the Upload Sync Model.</returns>
        public string UploadSyncModel()
        {
            return FileUtils.DefaultIfEmpty(GetValue("uploadsyncmodel"), "");
        }

        /// <summary>
        /// DownloadSyncModel specifies how to synchronize local and remote changes while performing a sync - download.
        /// </summary>
        /// <returns>A string with the Download Sync Model.</returns>
        public string DownloadSyncModel()
        {
            return FileUtils.DefaultIfEmpty(GetValue("downloadsyncmodel"), "");
        }

        /// <summary>
        /// DeleteDownloaded specifies whether downloaded remote files should be deleted after download.
        /// </summary>
        /// <returns>A bool indicating whether or not downloaded files should be deleted server side after download.</returns>
        public bool DeleteDownloaded()
        {
            return FileUtils.ParseBool(GetValue("deletedownloaded"), false);
        }

        /// <summary>
        /// LocalFileScheme controls the paths used on the local file system.
        /// </summary>
        /// <returns>A string with the local file scheme being used.</returns>
        public string LocalFileScheme()
        {
            return FileUtils.DefaultIfEmpty(GetValue("localfilescheme"), "");
        }

        /// <summary>
        /// TempUploadPath specifies the path to a directory to store temporary files in before they are uploaded. If the path is empty, files will be uploaded directly.
        /// </summary>
        /// <returns>A string with the path to the temp upload directory.</returns>
        public string TempUploadPath()
        {
            return FileUtils.DefaultIfEmpty(GetValue("tempuploadpath"), "");
        }

        /// <summary>
        /// TempUploadExtension is used to specify a temporary extension to add to a file's name during upload. If an extension is specified, the remote file will have the extension added to the file name (.e.g. "remote.txt.temp") and renamed to the actual file name after the upload has completed.
        /// </summary>
        /// <returns>A string with the temp upload extension.</returns>
        public string TempUploadExtension()
        {
            return FileUtils.DefaultIfEmpty(GetValue("tempuploadextension"), "");
        }

        /// <summary>
        /// OverwriteLocal specifies whether or not to overwrite the local file on download.
        /// </summary>
        /// <returns>A bool with the Overwrite Local setting.</returns>
        public bool OverwriteLocal()
        {
            return FileUtils.ParseBool(GetValue("overwritelocal"), false);
        }

        /// <summary>
        /// EnableRecoveryLogs specifies whether recovery logs are enabled.
        /// </summary>
        /// <returns>A bool indicating whether the recovery logs should be enabled.</returns>
        public bool EnableRecoveryLogs()
        {
            return FileUtils.ParseBool(GetValue("enablerecoverylogs"), false);
        }

        /// <summary>
        /// AutomationUpload specifies whether the component should automatically upload files on a specified interval. The interval is specified by AutomationDownloadInterval.
        /// </summary>
        /// <returns>A bool indicating whether or not to automate upload.</returns>
        public bool AutomationUpload()
        {
            return FileUtils.ParseBool(GetValue("automationupload"), false);
        }

        /// <summary>
        /// MaxFilesToUpload controls the maximum number of files to upload. Default value is -1 (unlimited).
        /// </summary>
        /// <returns>An int with the Max Files to Upload setting.</returns>
        public int MaxFilesToUpload()
        {
            return FileUtils.ParseIntOrDefault(GetValue("maxfilestoupload"), -1);
        }

        /// <summary>
        /// AutomationDownload specifies whether the component should automatically download files from the server on a specified interval. The interval is specified by AutomationDownloadInterval.
        /// </summary>
        /// <returns>A bool with the Automation Download setting.</returns>
        public bool AutomationDownload()
        {
            return FileUtils.ParseBool(GetValue("automationdownload"), false);
        }

        /// <summary>
        /// UploadSingleTransaction specifies whether the upload is finished as a single transaction.
        /// </summary>
        /// <returns>A bool with the Upload Single Transaction setting.</returns>
        public bool UploadSingleTransaction()
        {
            return FileUtils.ParseBool(GetValue("uploadsingletransaction"), false);
        }

        /// <summary>
        /// UseClearChannel specifies to use a clear control channel after login to the server.
        /// </summary>
        /// <returns>A bool with the Use Clear Channel setting.</returns>
        public bool UseClearChannel()
        {
            return FileUtils.ParseBool(GetValue("useclearchannel"), false);
        }

        /// <summary>
        /// UseClearDataChannel specifies whether we should encrypt the data connection or not.
        /// </summary>
        /// <returns>A bool indicating if we should use a clear data channel.</returns>
        public bool UseClearDataChannel()
        {
            return FileUtils.ParseBool(GetValue("usecleardatachannel"), false);
        }

        /// <summary>
        /// UseEPSV specifies whether EPSV should be tried before PASV.
        /// </summary>
        /// <returns>A bool indicating whether to use EPSV.</returns>
        public bool UseEpsv()
        {
            return FileUtils.ParseBool(GetValue("useepsv"), false);
        }

        /// <summary>
        /// UseFSwitch specifies whether LIST/NLST should include -F switch.
        /// </summary>
        /// <returns>A bool indicating whether to include the -F switch or not.</returns>
        public bool UseFSwitch()
        {
            return FileUtils.ParseBool(GetValue("usefswitch"), false);
        }

        /// <summary>
        /// UseProtWhenImplicit specifies whether the FTP Port should encrypt the data connection when doing an implicit connection.
        /// </summary>
        /// <returns>A bool with the Use Prot When Implicit setting.</returns>
        public bool UseProtWhenImplicit()
        {
            return FileUtils.ParseBool(GetValue("useprotwhenimplicit"), false);
        }

        /// <summary>
        /// UseRemoteHostAddressForPassive specifies whether the host address we use for the passive command should be the one set in the RemoteHost property or indicated by the PASV command.
        /// </summary>
        /// <returns>A bool with the Use Remote Host Address for Passive setting.</returns>
        public bool UseRemoteHostAddressForPassive()
        {
            return FileUtils.ParseBool(GetValue("useremotehostaddressforpassive"), true);
        }

        /// <summary>
        /// UseSimpleDirList indicates whether the Dir List command should ignore all information provided by NLST or LIST.
        /// </summary>
        /// <returns>A bool indicating whether or not to use just the file and directory names.</returns>
        public bool UseSimpleDirList()
        {
            return FileUtils.ParseBool(GetValue("usesimpledirlist"), false);
        }

        /// <summary>
        /// LastDownloadTimestamp indicates when the last sync - download took place.
        /// </summary>
        /// <returns>The time of the last download.</returns>
        public FlexibleDateTime LastDownloadTimestamp()
        {
            return FileUtils.ParseFlexibleDateOrDefault(GetValue("lastdownloadtimestamp"), new FlexibleDateTime(0L));
        }

        /// <summary>
        /// SSLClientCert contains the client certificate, resolved against the data directory.
        /// </summary>
        /// <returns>A string with the client certificate.</returns>
        public string GetPendingInfoFolder()
        {
            return FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(DataDirectory(), GetValue("sslclientcert")), "");
        }

        /// <summary>
        /// SSLClientCertPassword contains the password to the SSLClientCert file or store.
        /// </summary>
        /// <returns>A string with the password for the client cert.</returns>
        public string GetSentFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("sslclientcertpassword"), "");
        }

        /// <summary>
        /// SSLEnabledProtocols contains a comma-separated list of enabled SSL/TLS protocols for failover connection.
        /// </summary>
        /// <returns>The enabled SSL/TLS protocols.</returns>
        public string SslEnabledProtocols()
        {
            return FileUtils.DefaultIfEmpty(GetValue("sslenabledprotocols"), "TLSv1.1,TLSv1.2");
        }

        /// <summary>
        /// DownloadCacheFile specifies a download checkpoint file that will store the list of downloaded files which were downloaded and processed successfully.
        /// </summary>
        /// <returns>The path to the download cache file.</returns>
        public string DownloadCacheFile()
        {
            return FileUtils.DefaultIfEmpty(GetValue("downloadcachefile"), "");
        }

        protected override string MapKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key as string;
            }

            if (PropertyNames.ContainsKey(key))
            {
                return PropertyNames.Get(key);
            }

            return base.MapKey(key);
        }

        protected override void PrepareSave()
        {
            this.AddMissing(DefaultSettings2);
            base.PrepareSave();
        }

        protected override void OnLoaded()
        {
            this.AddMissing(DefaultSettings2);
            base.OnLoaded();
        }

        protected override string GetSectionName()
        {
            return null;
        }
    }
}
