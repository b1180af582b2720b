/*
 * Describes one port that is stored as a port.cfg file in its own folder under a data directory,
 * and supplies the static routines that create, find and list ports. Settings live in the base
 * class table under lowercase keys. The getters here read those settings with fixed fallbacks,
 * while the load and save hooks fill in DefaultSettings and the per-port folder paths and strip or
 * restore those paths around each write. CreateInstance picks the subclass from the port type, so
 * GetPort first loads a plain Port2 just to read that type and then loads the typed instance.
 * LoadPortIds scans the data directory for folders holding port.cfg and caches the id lists per
 * type under SyncRoot.
 */
using System;
using System.IO;
using System.Collections;

namespace QuadeRix
{
    ///<summary>
    /// Port
    ///</summary>
    public class Port2 : PortBase2
    {
        /// <summary>
        /// Name of the settings file inside each port folder; PortExists and LoadPortIds count a
        /// folder as a port only when this file is present.
        /// </summary>
        private const String CONFIGFILE = "port.cfg";

        ///<summary>
        /// Display names of the Port Properties
        ///</summary>
        private static TypedTable<String, String> KeyNames;

        // Global settings
        public static TypedTable<String, String> DefaultSettings;
        /// <summary>
        /// Lock object that guards PortIdCache and CacheTimestamp together, so no reader pairs a
        /// cache entry with a stamp from a different scan.
        /// </summary>
        private static Object SyncRoot;
        /// <summary>
        /// Cached id lists keyed by lowercase port type, or "*" for the unfiltered list; the stored
        /// list objects are returned to callers as they are, so every caller for one key shares the
        /// same instance.
        /// </summary>
        private static TypedTable<String, TypedList<String>> PortIdCache;
        /// <summary>
        /// Stamp taken from the data directory when the cache was last filled; -1 means no entry
        /// can be trusted, and any different stamp empties the cache.
        /// </summary>
        private static Int64 CacheTimestamp;

        ///<summary>
        /// Constructor
        ///</summary>
        protected Port2(String pDataDir, String pPortId) : base(pDataDir)
        {
            // PortId is held by the base class, so this constructor only records it; nothing is
            // read from disk until Load is called.
            PortId = pPortId;
        }

        ///<summary>
        /// Static members
        ///</summary>
        static Port2()
        {
            // Maps the lowercase keys that Load produces to the display names that MapKey writes
            // back into port.cfg, so a key read as "logfolder" is saved again as "LogFolder".
            KeyNames = new TypedTable<String, String>();

            // Shared by every port: AddMissing copies these entries into a port on load and before
            // save, so a change to this public table affects every port handled afterwards.
            DefaultSettings = new TypedTable<String, String>();
            SyncRoot = new object();

            PortIdCache = new TypedTable<String, TypedList<String>>();
            // Starts with no valid cache, so the first LoadPortIds call always scans the
            // directory.
            CacheTimestamp = -1;

            // Add property pairs:
            KeyNames.Put("porttype", "PortType");
            KeyNames.Put("logmessages", "LogMessages");
            KeyNames.Put("outputformat", "OutputFormat");
            KeyNames.Put("logfolder", "LogFolder");
            KeyNames.Put("receivefolder", "ReceiveFolder");
            KeyNames.Put("sendfolder", "SendFolder");
            KeyNames.Put("pendingfolder", "PendingFolder");
            KeyNames.Put("pendinginfofolder", "PendingInfoFolder");
            KeyNames.Put("sentfolder", "SentFolder");
            KeyNames.Put("lockfolder", "LockFolder");
            KeyNames.Put("automationretryinterval", "AutomationRetryInterval");
            KeyNames.Put("automationmaxattempts", "AutomationMaxAttempts");
            KeyNames.Put("logdebug", "LogDebug");
            KeyNames.Put("excludedextensions", "ExcludedExtensions");
            KeyNames.Put("safeinterval", "SafeInterval");

            // safeinterval has a display name but no default here, so GetSafeInterval falls back
            // to its own value of 10 when the key is absent.
            DefaultSettings.Put("logmessages", "True");
            DefaultSettings.Put("outputformat", "raw");
            DefaultSettings.Put("automationretryinterval", "60");
            DefaultSettings.Put("automationmaxattempts", "5");
            DefaultSettings.Put("logdebug", "false");
            DefaultSettings.Put("excludedextensions", "");
        }

        ///<summary>
        /// Get Port Id
        ///</summary>
        public String GetPortId()
        {
            return PortId;
        }

        ///<summary>
        /// Get Port Type
        ///</summary>
        public String GetPortType()
        {
            // porttype has no default; PrepareSave and OnLoaded both throw when it is empty.
            return GetValue("porttype");
        }

        ///<summary>
        /// Set Port Type
        ///</summary>
        public void SetPortType(String pType)
        {
            SetValue("porttype", pType);
        }

        ///<summary>
        /// Get Log folder path
        ///</summary>
        public String GetLogFolder()
        {
            // The folder getters turn an unset key into an empty string, because HasValue treats a
            // null value as absent and GetValue then returns null.
            return FileUtils.DefaultIfEmpty(GetValue("logfolder"), "");
        }

        ///<summary>
        /// Get Receive folder path
        ///</summary>
        public String GetReceiveFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("receivefolder"), "");
        }

        ///<summary>
        /// Get Send folder path
        ///</summary>
        public String GetSendFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("sendfolder"), "");
        }

        ///<summary>
        /// Get Pending folder path
        ///</summary>
        public String GetPendingFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("pendingfolder"), "");
        }

        ///<summary>
        /// Get PendingInfo folder path
        ///</summary>
        public String GetPendingInfoFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("pendinginfofolder"), "");
        }

        ///<summary>
        /// Get Sent folder path
        ///</summary>
        public String GetSentFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("sentfolder"), "");
        }

        ///<summary>
        /// Get Sent Files folder path
        ///</summary>
        public String GetSentSubfolder()
        {
            String cLog = GetLogFolder();
            // Unlike the folder getters above, the three log subfolder getters return null, not an
            // empty string, when no log folder is set; otherwise they place Sent, Received or
            // AsyncMDN under the log folder.
            return FileUtils.IsNullOrEmpty(cLog) ? null : FileUtils.CombineRelativePath(cLog, "Sent");
        }

        ///<summary>
        /// Get Received Files folder path
        ///</summary>
        public String GetReceivedSubfolder()
        {
            String cLog = GetLogFolder();
            return FileUtils.IsNullOrEmpty(cLog) ? null : FileUtils.CombineRelativePath(cLog, "Received");
        }

        ///<summary>
        /// Get AsyncMDN folder path
        ///</summary>
        public string GetAsyncMdnFolder()
        {
            String cLog = GetLogFolder();
            return FileUtils.IsNullOrEmpty(cLog) ? null : FileUtils.CombineRelativePath(cLog, "AsyncMDN");
        }

        ///<summary>
        /// Get Lock folder path
        ///</summary>
        public String GetLockFolder()
        {
            return FileUtils.DefaultIfEmpty(GetValue("lockfolder"), "");
        }

        ///<summary>
        /// Get beforeSend Event script path
        ///</summary>
        public String GetBeforeSendScript()
        {
            // Event scripts are found by name under the port folder rather than through a settings
            // key; see GetEventScriptPath.
            return GetEventScriptPath(DataDirectory(), GetPortId(), "beforeSend");
        }

        ///<summary>
        /// Get afterSend Event script path
        ///</summary>
        public String GetAfterSendScript()
        {
            return GetEventScriptPath(DataDirectory(), GetPortId(), "afterSend");
        }

        ///<summary>
        /// Get afterReceive Event script path
        ///</summary>
        public String GetAfterReceiveScript()
        {
            return GetEventScriptPath(DataDirectory(), GetPortId(), "afterReceive");
        }

        ///<summary>
        /// Get AutomationRetryInterval
        ///</summary>
        public Int32 GetAutomationRetryInterval()
        {
            // A missing or unparsable value falls back to 60, the same value DefaultSettings
            // supplies; the max-attempts getter below does the same with 5.
            return FileUtils.ParseIntOrDefault(GetValue("automationretryinterval"), 60);
        }

        ///<summary>
        /// Get AutomationMaxAttempts
        ///</summary>
        public Int32 GetAutomationMaxAttempts()
        {
            return FileUtils.ParseIntOrDefault(GetValue("automationmaxattempts"), 5);
        }

        ///<summary>
        /// Check if Port is in Log Debug mode.
        ///</summary>
        public Boolean IsLogDebug()
        {
            // A missing or unparsable logdebug value counts as false, while logmessages below
            // counts as true, in line with the "false" and "True" strings in DefaultSettings.
            return FileUtils.ParseBool(GetValue("logdebug"), false);
        }

        ///<summary>
        /// Get Excluded file extensions
        ///</summary>
        public string GetExcludedExtensions()
        {
            return FileUtils.DefaultIfEmpty(GetValue("excludedextensions"), "");
        }

        ///<summary>
        /// Get SafeInterval
        ///</summary>
        public Int32 GetSafeInterval()
        {
            return FileUtils.ParseIntOrDefault(GetValue("safeinterval"), 10);
        }

        ///<summary>
        /// Get Test Data folder name
        ///</summary>
        public virtual String GetTestFolder()
        {
            // Subclasses may override these two; the base port always reports "testdata" and
            // reports itself as active.
            return "testdata";
        }

        ///<summary>
        /// Check if Port is active
        ///</summary>
        public virtual Boolean IsActive()
        {
            return true;
        }

        ///<summary>
        /// Check if log messages is enabled
        ///</summary>
        public Boolean IsLogMessages()
        {
            return FileUtils.ParseBool(GetValue("logmessages"), true);
        }

        ///<summary>
        /// Check if output format is message
        ///</summary>
        public Boolean IsMessageFormat()
        {
            // The comparison ignores case, so "Message" also matches; with the default
            // outputformat "raw" this returns false.
            return FileUtils.EqualsIgnoreCase(GetValue("outputformat"), "message");
        }

        ///<summary>
        /// Get default folder Properties
        ///</summary>
        protected virtual TypedTable<String, String> CreateFolderSettings()
        {
            // The defaults are derived from the port folder, for example Logs, Receive and Send
            // under it. The pending and pending-info folders get no default here, so they stay
            // empty unless port.cfg stores them.
            var cPath = GetPortDirectory(DataDirectory(), GetPortId());

            TypedTable<String, String> cProps = new TypedTable<String, String>();

            cProps.Put("logfolder", FileUtils.CombineRelativePath(cPath, "Logs"));
            cProps.Put("receivefolder", FileUtils.CombineRelativePath(cPath, "Receive"));
            cProps.Put("sendfolder", FileUtils.CombineRelativePath(cPath, "Send"));
            cProps.Put("sentfolder", FileUtils.CombineRelativePath(cPath, "Sent"));
            cProps.Put("lockfolder", FileUtils.CombineRelativePath(cPath, "Locks"));

            return cProps;
        }

        ///<summary>
        /// Remove the given Properties
        ///</summary>
        protected new virtual void ReplaceSettings(TypedTable<String, String> pPortProps)
        {
            // This hides the base ReplaceSettings, which swaps the whole table. This version
            // instead sets each key of pPortProps to null in the current table and ignores the
            // values in pPortProps.
            if (pPortProps == null)
                return;

            for (ListCursor cProps = FileUtils.CopyMap<String, String>(pPortProps); cProps.HasNext(); )
            {
                // RemoveValue stores null instead of deleting the key, and HasValue treats null as
                // absent, so a later AddMissing refills these keys.
                RemoveValue((string)cProps.Next());
            }
        }

        ///<summary>
        /// Post-Process Port Property
        ///</summary>
        protected override String MapKey(String pVal)
        {
            // Empty names pass through unchanged, and Save drops any property whose mapped name is
            // empty.
            if (FileUtils.IsNullOrEmpty(pVal)) {
                return pVal;
            }
            else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(KeyNames, pVal, 936, 'ϳ'))
            {
                // Known keys take their display name; any other key goes to the base mapping,
                // which returns it as it is.
                return KeyNames.Get(pVal);
            }
            else
            {
                return base.MapKey(pVal);
            }
        }

        ///<summary>
        /// Prepare to SAVE Port Properties
        ///</summary>
        protected override void PrepareSave()
        {
            //Validate the Port Id
            if (!IsValidPortId(GetPortId()))
                throw new MelmeTro.RSBException("SavePortProperty", "Illegal Port Id: Port Ids cannot contain the following characters: \\ / : * ? \" < > | and whitespace");

            //Validate the Port Type
            if (FileUtils.IsNullOrEmpty(GetPortType()))
                throw new MelmeTro.RSBException("SavePortProperty", "Port Type can't be null");

            //Add default props if missing
            this.AddMissing(DefaultSettings);

            // When this check returns true, every folder key is nulled, so Save passes null for
            // all of them to the ini file. Otherwise only the folder values equal to the computed
            // defaults are removed, so custom paths stay in port.cfg.
            if (MelmeTro.PortOps.GetLicenseInfo.IsEnabled())
            {
                ReplaceSettings(CreateFolderSettings());
            } else
            {
                UpdateChanged(CreateFolderSettings());
            }

            //Pre-Process Base
            base.PrepareSave();
        }

        ///<summary>
        /// On SAVE Port Properties
        ///</summary>
        protected override void OnSaved()
        {
            // PrepareSave may have nulled the folder keys. They must be refilled with the computed
            // paths before the directory calls below, or the folder getters would return empty
            // strings.
            this.AddMissing(CreateFolderSettings());

            // The folders are ensured after every write of port.cfg, so a folder removed from disk
            // is recreated on the next save.
            FileUtils.EnsureDirectory(GetLogFolder());
            FileUtils.EnsureDirectory(GetReceiveFolder());
            FileUtils.EnsureDirectory(GetSendFolder());
            FileUtils.EnsureDirectory(GetSentFolder());
            FileUtils.EnsureDirectory(GetLockFolder());

            //Post-Process Base
            base.OnSaved();
        }

        ///<summary>
        /// On LOAD Port Properties
        ///</summary>
        protected override void OnLoaded()
        {
            TypedTable<String, String> cPath;

            //Throw exception if Port Type is missing
            if (FileUtils.IsNullOrEmpty(GetPortType()))
                throw new MelmeTro.RSBException("LoadPortProperty", "Port Type can't be null");

            //Add default Props if missing
            this.AddMissing(DefaultSettings);

            // When the check below returns true, stored folder paths are discarded and replaced by
            // the computed ones. Otherwise the stored paths win and AddMissing fills only the
            // missing ones.
            cPath = CreateFolderSettings();

            if (MelmeTro.PortOps.GetLicenseInfo.IsEnabled())
            {
                ReplaceSettings(cPath);
            }

            //Add default Props if missing
            this.AddMissing(cPath);
            //Post-Process Base
            base.OnLoaded();
        }

        ///<summary>
        /// Get Port configuration file path
        ///</summary>
        protected override String GetConfigPath()
        {
            // port.cfg sits in the same folder that GetPortDirectory returns and that PortExists
            // checks.
            return FileUtils.CombineRelativePath(GetPortDirectory(DataDirectory(), GetPortId()), CONFIGFILE);
        }

        ///<summary>
        /// Get configuration section name
        ///</summary>
        protected override string GetSectionName()
        {
            // A null section makes the base Load read the top-level keys plus every named section,
            // with the section name as a key prefix. It also makes Save write keys without a colon
            // at the top level.
            string cFileDirName = null;
            return cFileDirName;
        }

        ///<summary>
        /// List all Ports.
        ///</summary>
        public static TypedList<Port2> ListAllPorts(String pDDir)
        {
            // A null type maps to the "*" cache key in LoadPortIds, so every port is listed.
            return ListPorts(pDDir, (string)null);
        }

        ///<summary>
        /// List Ports of a type.
        ///</summary>
        public static TypedList<Port2> ListPorts(String pDDir, String pPType)
        {
            // Each id is fully loaded through GetPort, which reads port.cfg twice. Nothing here
            // catches exceptions, so a port that fails to load stops the whole listing with its
            // exception.
            TypedList<String> cIds = LoadPortIds(pDDir, pPType);
            TypedList<Port2> cPorts = new TypedList<Port2>();

            foreach (String pPortId in cIds)
            {
                Port2 cPort = GetPort(pDDir, pPortId);
                SessionHandler.CollectState<ArrayList, object>(cPorts, cPort, 262, 355);
            }
            return cPorts;
        }

        ///<summary>
        /// Get Port idList
        ///</summary>
        public static TypedList<string> ListPortIds(String pDDir)
        {
            return LoadPortIds(pDDir, (string)null);
        }

        ///<summary>
        /// Get Port id list filtered by type
        ///</summary>
        public static TypedList<string> LoadPortIds(String pDDir, String pPtype)
        {
            // An empty data directory is rejected before the cache is touched.
            if (FileUtils.IsNullOrEmpty(pDDir))
                throw new MelmeTro.RSBException("ListPortId", "Data Directory can't be null or empty.");

            // Cache key is "*" without a type filter and the lowercased type otherwise, so "AS2"
            // and "as2" share one entry.
            String cKey = FileUtils.IsNullOrEmpty(pPtype) ? "*" : FileUtils.ToLowerCase(pPtype);
            Int64 cStamp = -1;

            try
            {
                // The value FileUtils.GetFileSize returns for the data directory serves as the
                // cache stamp; an IOException leaves it at -1.
                cStamp = FileUtils.GetFileSize(pDDir);
            }
            catch (IOException)
            {
                // ignore errors
            }

            // Caching applies only to a positive stamp; with zero or -1 the cache is neither read
            // nor written.
            if (cStamp > 0)
            {
                lock (SyncRoot)
                {
                    // A changed stamp empties the cache and falls through to a fresh scan; an
                    // unchanged stamp returns the cached list for this key if one exists.
                    if (cStamp != CacheTimestamp)
                    {
                        // Clear the cache
                        TripleDesHelper.ClearTable<Hashtable>(PortIdCache, 473, 'Ǹ');
                        CacheTimestamp = -1;
                    }
                    else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(PortIdCache, cKey, 267, 'Ő'))
                    {
                        return PortIdCache.Get(cKey);
                    }
                }
            }

            TypedList<string> r = new TypedList<string>();
            try
            {
                // Each entry from SplitStringStrict is treated as a candidate port folder, and the
                // folder name becomes the port id.
                string[] cDirs = (string[])FileUtils.SplitStringStrict(pDDir, "*");
                for (var ikw = 0; ikw < cDirs.Length; ikw++)
                {
                    string cDir = cDirs[ikw];

                    // Folders without port.cfg are skipped without error.
                    if (!FileUtils.FileExists(FileUtils.CombineRelativePath(cDir, CONFIGFILE)))
                        continue;

                    // Any exception from one folder, including a failing Load, drops only that
                    // folder from the list.
                    try
                    {
                        string cPortId = FileUtils.GetPathName(cDir);

                        // Names that fail IsValidPortId are skipped, so every listed id passes the
                        // checks in GetPort.
                        if (IsValidPortId(cPortId))
                        {
                            // If file's porttype does not match the checked porttype, ignore it
                            if (!FileUtils.IsNullOrEmpty(pPtype))
                            {
                                // A plain Port2 is loaded only to read its type; its OnLoaded
                                // throws when the type is missing, and the catch below then skips
                                // that port.
                                Port2 cPort = new Port2(pDDir, cPortId);
                                cPort.Load();

                                if (TextCodec.EqualsIgnoreCase(pPtype, cPort.GetPortType()))
                                {
                                    SessionHandler.CollectState<ArrayList, object>(r, cPortId, 117, 16);
                                }
                            }
                            else
                                SessionHandler.CollectState<ArrayList, object>(r, cPortId, 741, 640);
                        }
                    }
                    catch (Exception)
                    {
                        // Don't error on old deprecated or invalid port ids
                    }
                }
            }
            catch (IOException ikq)
            {
                // An IOException from the scan itself becomes an RSBException that keeps the
                // original as its inner exception.
                throw new MelmeTro.RSBException("ListPortId", FileUtils.ExceptionMessage(ikq), ikq);
            }

            // The stamp is read again after the scan, so the stored entry is tagged with the
            // directory state seen after listing.
            cStamp = -1;

            try
            {
                cStamp = FileUtils.GetFileSize(pDDir);
            }
            catch (IOException)
            {
                // ignore errors
            }

            if (cStamp > 0)
            {
                lock (SyncRoot)
                {
                    // If the stamp has moved since the cache was last filled, older entries for
                    // other types are discarded before this list is stored.
                    if (cStamp != CacheTimestamp)
                    {
                        // Clear the cache
                        TripleDesHelper.ClearTable<Hashtable>(PortIdCache, 876, '͍');
                    }

                    CacheTimestamp = cStamp;
                    // The same list object is cached and returned.
                    PortIdCache.Put(cKey, r);
                }
            }

            return r;
        }

        ///<summary>
        /// Check if Port exists.
        ///</summary>
        public static Boolean PortExists(String pDDir, String pPortId)
        {
            // This never throws: empty arguments simply mean no port, and existence means only
            // that port.cfg is present in the port folder.
            if (FileUtils.IsNullOrEmpty(pDDir) || FileUtils.IsNullOrEmpty(pPortId))
                return false;

            return FileUtils.FileExists(FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(pDDir, pPortId), CONFIGFILE));
        }

        ///<summary>
        /// Create a new Port
        ///</summary>
        public static Port2 CreatePort(String pDDir, String pPortId, String pPType)
        {
            // The checks run in this order, so an empty id is reported before an invalid one, and
            // an existing port is refused rather than overwritten.
            if (FileUtils.IsNullOrEmpty(pDDir))
                throw new MelmeTro.RSBException("CreateNewPort", "Data Directory can't be null or empty.");

            if (FileUtils.IsNullOrEmpty(pPortId))
                throw new MelmeTro.RSBException("CreateNewPort", "Port Id can't be null or empty.");

            if (FileUtils.IsNullOrEmpty(pPType))
                throw new MelmeTro.RSBException("CreateNewPort", "Port Type can't be null or empty.");

            if (!IsValidPortId(pPortId))
                throw new MelmeTro.RSBException("CreateNewPort", "Illegal Port Id: Port Ids cannot contain the following characters: \\ / : * ? \" < > | and whitespace");

            if (PortExists(pDDir, pPortId))
                throw new MelmeTro.RSBException("CreateNewPort", TransferPump.ReplaceText<string, string, string>("Port [", pPortId, "] already exists.", '®', '¥'));

            // The subclass is chosen from pPType before the type is stored in its settings.
            Port2 cTBu = CreateInstance(pDDir, pPortId, pPType);
            cTBu.SetPortType(pPType);
            cTBu.OnCreated();

            return cTBu;
        }

        ///<summary>
        /// Get an instance of Port
        ///</summary>
        public static Port2 GetPort(String pDDir, String pPortId)
        {
            if (FileUtils.IsNullOrEmpty(pDDir))
                throw new MelmeTro.RSBException("GetPort", "Data Directory can't be null or empty.");

            if (FileUtils.IsNullOrEmpty(pPortId))
                throw new MelmeTro.RSBException("GetPort", "Port Id can't be null or empty.");

            if (!IsValidPortId(pPortId))
                throw new MelmeTro.RSBException("GetPort", "Illegal Port Id: Port Ids cannot contain the following characters: \\ / : * ? \" < > | and whitespace");

            if (!PortExists(pDDir, pPortId))
                throw new MelmeTro.RSBException("GetPort", TransferPump.ReplaceText<string, string, string>("Port [", pPortId, "] doesn't exists.", 'ç', 'ì'));

            // GetPortTypeOf loads the config once with a plain Port2 to learn the type; the typed
            // instance then loads it again so that its own hooks run.
            Port2 cTBu = CreateInstance(pDDir, pPortId, GetPortTypeOf(pDDir, pPortId));
            cTBu.Load();
            return cTBu;
        }

        ///<summary>
        /// Delete Port.
        ///</summary>
        public static void DeletePort(String pDDir, String pPortId)
        {
            // A port that does not exist is ignored without error. Any exception from the call is
            // replaced by a BusException with a fixed message, and the original exception is not
            // kept.
            if (PortExists(pDDir, pPortId))
            {
                try
                {
                    FileUtils.CreateFolderRecursive(FileUtils.CombineRelativePath(pDDir, pPortId));
                }
                catch (Exception)
                {
                    throw new BusException("Unable to delete this port.");
                }
            }
        }

        ///<summary>
        /// Get Port Type
        ///</summary>
        public static String GetPortTypeOf(String pDDir, String pPortId)
        {
            if (!PortExists(pDDir, pPortId))
                throw new MelmeTro.RSBException("GetPort", TransferPump.ReplaceText<string, string, string>("Port [", pPortId, "] doesn't exists.", 'ȕ', 'Ȟ'));

            // A base Port2 is enough here because only the porttype key is needed; its OnLoaded
            // still throws if that key is missing.
            Port2 cPort = new Port2(pDDir, pPortId);
            cPort.Load();
            return cPort.GetPortType();
        }

        ///<summary>
        /// Get Port Home folder
        ///</summary>
        public static string GetPortDirectory(string pDDir, string pPortId)
        {
            // Neither argument is checked, so an empty or unsanitised id goes straight into the
            // path.
            string cPortHome = FileUtils.CombineRelativePath(pDDir, pPortId);
            return cPortHome;
        }

        ///<summary>
        /// Get the particular Port instance.
        ///</summary>
        private static Port2 CreateInstance(String pDDir, String pPortId, String pPType)
        {
            Port2 rtn;
            // Type names match without regard to case, so "sftp" and "SFTP" both give
            // SftpSettings; any other value ends in the RSBException below.
            if (TextCodec.EqualsIgnoreCase(pPType, "AS2"))
            {
                rtn = new AS2Port(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "SFTP"))
            {
                rtn = new SftpSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "FTP"))
            {
                rtn = new FtpPort(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "SCP"))
            {
                rtn = new ScpSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "S3"))
            {
                rtn = new S3Profile(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "X12"))
            {
                rtn = new X12Settings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "OFTP"))
            {
                rtn = new OftpPort(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "Script"))
            {
                rtn = new ScriptPort(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "Excel"))
            {
                rtn = new ExcelPort(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "EDIFACT"))
            {
                rtn = new EdifactConnection(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "IDOC"))
            {
                rtn = new IdocConnection(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "OpenPGP"))
            {
                rtn = new PgpSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "PDF"))
            {
                rtn = new PdfPortSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "RNIF"))
            {
                rtn = new RnifPortSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "ARIS"))
            {
                rtn = new SellaNex(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "SQLServer"))
            {
                rtn = new SqlServerConnection(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "MySQL"))
            {
                rtn = new MySqlConnection(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "Oracle"))
            {
                rtn = new OracleSettings(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "AS4"))
            {
                rtn = new PortInfo(pDDir, pPortId);
            }
            else if (TextCodec.EqualsIgnoreCase(pPType, "Soap"))
            {
                rtn = new SoapEndpointSettings(pDDir, pPortId);
            }
            else
            {
                throw new MelmeTro.RSBException("GetInstance", PathAndCryptoSupport.JoinPaths<string, string>("Unknown port type: ", pPType, 425, 398));
            }

            return rtn;
        }

        ///<summary>
        /// Validate Port Id for invalid characters
        ///</summary>
        public static Boolean IsValidPortId(String pPortId)
        {
            // An empty id is invalid; otherwise the result rests on TextHelper2.Matches applied to
            // the sanitised form and the original id.
            return FileUtils.IsNullOrEmpty(pPortId) ? false : TextHelper2.Matches<string, string>(SanitizePortId(pPortId), pPortId, 480, 471);
        }

        ///<summary>
        /// Canonicalize Port Id.
        ///</summary>
        public static String SanitizePortId(String pPortId)
        {
            if (FileUtils.IsNullOrEmpty(pPortId))
                return null;

            // The regex alternatives are backslash, forward slash, colon, asterisk, question mark,
            // double quote, less-than, greater-than, pipe, tilde or any whitespace character.
            // Replacing each match in "a:b c" with "_" gives "a_b_c".
            string cPattern = "\\\\|/|:|\\*|\\?|\"|<|>|\\||~|\\s";
            return FileUtils.ReplaceIfNotEmpty(pPortId, cPattern, "_");
        }

        ///<summary>
        /// Get Event script path
        ///</summary>
        public static string GetEventScriptPath(string pDDir, string pPortId, string pPD)
        {
            // An empty event name yields an empty path, not null.
            if (FileUtils.IsNullOrEmpty(pPD))
                return "";

            // ".rsb" is appended through JoinPaths only when the suffix check fails, so a name
            // that already ends in ".rsb" is used as it is.
            if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(pPD, ".rsb", 665, 'ʄ'))
                pPD = PathAndCryptoSupport.JoinPaths<string, string>(pPD, ".rsb", 309, 274);

            // Scripts sit in the Events folder of the port folder, which is built the same way as
            // in GetPortDirectory.
            return FileUtils.CombineRelativePath(FileUtils.CombineRelativePath(GetPortDirectory(pDDir, pPortId), "Events"), pPD);
        }
    }
}
