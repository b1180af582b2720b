namespace QuadeRix
{
    using System;
    using MelmeTro;

    // Defines how to open and configure a SFTP connection.
    public class SftpSettings : Port2
    {
        public static TypedTable<string, string> SettingNames = new TypedTable<string, string>();
        public static TypedTable<string, string> DefaultValues = new TypedTable<string, string>();

        public SftpSettings(string instanceID, string type)
            : base(instanceID, type)
        {
            this.SetPortType("SFTP");
        }

        public int DataDirectory()
        {
            string authMode_local = FileUtils.DefaultIfEmpty(this.GetValue("sshauthmode"), "None");

            if (FileUtils.IsNullOrEmpty(authMode_local))
            {
                return ProxyConfiguration.AuthNone;
            }
            else if (TextCodec.EqualsIgnoreCase(authMode_local, "none"))
            {
                return ProxyConfiguration.AuthNone;
            }
            else if (TextCodec.EqualsIgnoreCase(authMode_local, "password"))
            {
                return ProxyConfiguration.AuthPassword;
            }
            else if (TextCodec.EqualsIgnoreCase(authMode_local, "keyboardinteractive"))
            {
                return ProxyConfiguration.AuthKeyboardInteractive;
            }
            else if (TextCodec.EqualsIgnoreCase(authMode_local, "publickey"))
            {
                return ProxyConfiguration.AuthPublicKey;
            }
            else if (TextCodec.EqualsIgnoreCase(authMode_local, "MultipleFactor"))
            {
                return ProxyConfiguration.AuthMultipleFactor;
            }
            else
            {
                throw new MelmeTro.RSBException("getAuthMode", "Unknown Auth Mode [" + authMode_local + "]");
            }
        }

        public String GetSettingsCursor()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("sshuser"), "") as string);
        }

        public String GetSettings()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("sshpassword"), "") as string);
        }

        public String Save()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("sshmacalgorithms"), "") as string);
        }

        public String Load()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("sshencryptionalgorithms"), "") as string);
        }

        public Boolean GetSendFolder()
        {
            return FileUtils.ParseBool(this.GetValue("deletelocaldirectories"), true);
        }

        public String GetPortId()
        {
            string serverCert_local = FileUtils.DefaultIfEmpty(this.GetValue("sshservercert"), "");

            if (serverCert_local == "*")
            {
                serverCert_local = "*";
            }
            else
            {
                serverCert_local = DbHelper.ResolvePath(base.DataDirectory(), serverCert_local);
            }

            return serverCert_local;
        }

        public String ServerThumbprint()
        {
            string hostkey_local = FileUtils.DefaultIfEmpty(DbHelper.ResolvePath(base.DataDirectory(), this.GetValue("sshclientcert")), "");

            return hostkey_local as string;
        }

        public String GetPendingInfoFolder()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("sshclientcertpassword"), "") as string;
        }

        public Boolean UnusedFlag()
        {
            return FileUtils.ParseBool(this.GetValue("logsshpackets"), false);
        }

        public Int32 MaxFilesToUpload()
        {
            return FileUtils.ParseIntOrDefault(this.GetValue("maxfilestoupload"), -1);
        }

        public Boolean EnableRecoveryLogs()
        {
            return FileUtils.ParseBool(this.GetValue("enablerecoverylogs"), false);
        }

        public Boolean RecurseSubDirectories()
        {
            return FileUtils.ParseBool(this.GetValue("recursesubdirectories"), false);
        }

        public Int32 AutomationDownloadInterval()
        {
            return FileUtils.ParseIntOrDefault(this.GetValue("automationdownloadinterval"), 60);
        }

        public FlexibleDateTime LastDownloadTimestamp()
        {
            return (FlexibleDateTime)FileUtils.ParseFlexibleDateOrDefault(this.GetValue("lastdownloadtimestamp"), new FlexibleDateTime(0L));
        }

        public void SetLastDownloadTimestamp(FlexibleDateTime arg_lastDownloadTime)
        {
            this.SetValue("lastdownloadtimestamp", arg_lastDownloadTime.ToString());
        }

        public String GetSentSubfolder()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("remotehost"), "") as string);
        }

        public Int32 RemotePort()
        {
            return FileUtils.ParseIntOrDefault(this.GetValue("remoteport"), 21);
        }

        public Int32 Timeout()
        {
            return FileUtils.ParseIntOrDefault(this.GetValue("timeout"), 60);
        }

        public String CmdAfterConnect()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("cmdafterconnect"), "") as string;
        }

        public String CmdBeforeGet()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("cmdbeforeget"), "") as string);
        }

        public String CmdBeforePut()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("cmdbeforeput"), "") as string;
        }

        public String CmdAfterGet()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("cmdafterget"), "") as string;
        }

        public String CmdAfterPut()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("cmdafterput"), "") as string;
        }

        public String UploadSyncMode()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("uploadsyncmodel"), "") as string;
        }

        public String DownloadSyncMode()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("downloadsyncmodel"), "") as string);
        }

        public String DownloadFileMask()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("downloadfilemask"), "") as string);
        }

        public Boolean DeleteDownloaded()
        {
            return FileUtils.ParseBool(this.GetValue("deletedownloaded"), false);
        }

        public String DownloadDirectory()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("downloaddirectory"), "") as string);
        }

        public String UploadDirectory()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("uploaddirectory"), "") as string;
        }

        public String LocalFileScheme()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("localfilescheme"), "") as string);
        }

        public String TempUploadPath()
        {
            return FileUtils.DefaultIfEmpty(this.GetValue("tempuploadpath"), "") as string;
        }

        public String TempUploadExtension()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("tempuploadextension"), "") as string);
        }

        public String TempReceivePath()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("tempreceivepath"), "") as string);
        }

        public String TempReceiveExtension()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("tempreceiveextension"), "") as string);
        }

        public Boolean OverwriteLocal()
        {
            return FileUtils.ParseBool(this.GetValue("overwritelocal"), false);
        }

        public Boolean AutomationUpload()
        {
            return FileUtils.ParseBool(this.GetValue("automationupload"), false);
        }

        public Boolean AutomationDownload()
        {
            return FileUtils.ParseBool(this.GetValue("automationdownload"), false);
        }

        public String DownloadCacheFile()
        {
            return (FileUtils.DefaultIfEmpty(this.GetValue("downloadcachefile"), "") as string);
        }

        protected override String MapKey(String name)
        {
            if (FileUtils.IsNullOrEmpty(name))
            {
                return name;
            }
            else if (SftpSettings.SettingNames.ContainsKey(name))
            {
                return (SftpSettings.SettingNames.Get(name) as String);
            }
            else
            {
                return base.MapKey(name);
            }
        }

        protected override void PrepareSave()
        {
            this.AddMissing(SftpSettings.DefaultValues);

            base.PrepareSave();
        }

        protected override void OnLoaded()
        {
            this.AddMissing(SftpSettings.DefaultValues);

            base.OnLoaded();
        }

        protected override string GetSectionName()
        {
            return null as string;
        }

        static SftpSettings()
        {
            #region Convert shortcut Params to full Attributes

            SftpSettings.SettingNames.Put("remotehost", "RemoteHost");
            SftpSettings.SettingNames.Put("remoteport", "RemotePort");
            SftpSettings.SettingNames.Put("timeout", "Timeout");
            SftpSettings.SettingNames.Put("sshauthmode", "SSHAuthMode");
            SftpSettings.SettingNames.Put("sshuser", "SSHUser");
            SftpSettings.SettingNames.Put("sshpassword", "SSHPassword");
            SftpSettings.SettingNames.Put("sshservercert", "SSHServerCert");
            SftpSettings.SettingNames.Put("sshclientcert", "SSHClientCert");
            SftpSettings.SettingNames.Put("sshclientcertpassword", "SSHClientCertPassword");
            SftpSettings.SettingNames.Put("uploaddirectory", "UploadDirectory");
            SftpSettings.SettingNames.Put("downloaddirectory", "DownloadDirectory");
            SftpSettings.SettingNames.Put("downloadfilemask", "DownloadFileMask");
            SftpSettings.SettingNames.Put("overwritelocal", "OverwriteLocal");
            SftpSettings.SettingNames.Put("deletedownloaded", "DeleteDownloaded");
            SftpSettings.SettingNames.Put("automationupload", "AutomationUpload");
            SftpSettings.SettingNames.Put("automationdownload", "AutomationDownload");
            SftpSettings.SettingNames.Put("automationdownloadinterval", "AutomationDownloadInterval");
            SftpSettings.SettingNames.Put("uploadsyncmodel", "UploadSyncModel");
            SftpSettings.SettingNames.Put("downloadsyncmodel", "DownloadSyncModel");
            SftpSettings.SettingNames.Put("cmdafterconnect", "CmdAfterConnect");
            SftpSettings.SettingNames.Put("cmdafterget", "CmdAfterGet");
            SftpSettings.SettingNames.Put("cmdafterput", "CmdAfterPut");
            SftpSettings.SettingNames.Put("cmdbeforeget", "CmdBeforeGet");
            SftpSettings.SettingNames.Put("cmdbeforeput", "CmdBeforePut");
            SftpSettings.SettingNames.Put("localfilescheme", "LocalFileScheme");
            SftpSettings.SettingNames.Put("recursesubdirectories", "RecurseSubDirectories");
            SftpSettings.SettingNames.Put("sshencryptionalgorithms", "SSHEncryptionAlgorithms");
            SftpSettings.SettingNames.Put("tempreceiveextension", "TempReceiveExtension");
            SftpSettings.SettingNames.Put("tempreceivepath", "TempReceivePath");
            SftpSettings.SettingNames.Put("tempuploadextension", "TempUploadExtension");
            SftpSettings.SettingNames.Put("tempuploadpath", "TempUploadPath");
            SftpSettings.SettingNames.Put("sshmacalgorithms", "SSHMacAlgorithms");
            SftpSettings.SettingNames.Put("deletelocaldirectories", "DeleteLocalDirectories");
            SftpSettings.SettingNames.Put("logsshpackets", "LogSSHPackets");
            SftpSettings.SettingNames.Put("maxfilestoupload", "MaxFilesToUpload");
            SftpSettings.SettingNames.Put("enablerecoverylogs", "EnableRecoveryLogs");
            SftpSettings.SettingNames.Put("lastdownloadtimestamp", "LastDownloadTimestamp");
            SftpSettings.SettingNames.Put("downloadcachefile", "DownloadCacheFile");

            #endregion

            #region Set defaults for attributes

            SftpSettings.DefaultValues.Put("remoteport", "22");
            SftpSettings.DefaultValues.Put("timeout", "60");
            SftpSettings.DefaultValues.Put("sshauthmode", "Password");
            SftpSettings.DefaultValues.Put("overwritelocal", "False");
            SftpSettings.DefaultValues.Put("deletedownloaded", "False");
            SftpSettings.DefaultValues.Put("automationupload", "False");
            SftpSettings.DefaultValues.Put("automationdownload", "False");
            SftpSettings.DefaultValues.Put("automationdownloadinterval", "60");
            SftpSettings.DefaultValues.Put("uploadsyncmodel", "None");
            SftpSettings.DefaultValues.Put("downloadsyncmodel", "None");
            SftpSettings.DefaultValues.Put("recursesubdirectories", "False");
            SftpSettings.DefaultValues.Put("deletelocaldirectories", "True");
            SftpSettings.DefaultValues.Put("logsshpackets", "False");
            SftpSettings.DefaultValues.Put("enablerecoverylogs", "False");

            ListCursor names = (ListCursor)FileUtils.CopyMap<string, string>(SftpSettings.SettingNames);
            while (names.HasNext())
            {
                string name = (string)names.Next();
                if (!SftpSettings.DefaultValues.ContainsKey(name))
                {
                    SftpSettings.DefaultValues.Put(name, "");
                }
            }

            #endregion
        }
    }

    #region Helper Classes

    /*! \cond PRIVATE */

    sealed class CacheRecord
    {
        public String Key;
        public String Value;
        public Int64 Timestamp;
        public String Label;
        public bool IsDirty;

        public CacheRecord()
        {
        }
    }

    /*! \endcond */
    #endregion
}
