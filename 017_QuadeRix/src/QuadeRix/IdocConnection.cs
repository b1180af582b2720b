/*
 * Describes the settings of an IDOC port. ConfigKeys2 holds the lowercase setting keys and two
 * direction codes, and IdocConnection, a Port2, reads those settings through typed getters. A
 * static constructor fills PropertyNames, which MapKey uses to turn a lowercase key into its
 * stored name. It also fills DefaultValues, which PrepareSave and OnLoaded merge in through
 * AddMissing, so a loaded or saved port carries a value for each known key except the schemas
 * folder. That folder comes from CreateFolderSettings instead, and OnSaved creates its directory.
 */
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix {
    /// <summary>
    /// These key strings match the ones IdocConnection's static constructor puts into
    /// PropertyNames. SendDirection and ReceiveDirection equal the direction codes TransferTaskBase
    /// tests, where 1 selects the sent folder and any other value the received folder.
    /// </summary>
    public class ConfigKeys2 {
        public const string IdocType = "IDOC";

        public const int SendDirection = 1;

        public const int ReceiveDirection = 2;

        public const string SchemasFolderKey = "schemasfolder";

        public const string ConnectionTypeKey = "connectiontype";

        public const string SoapUrlKey = "soapurl";

        public const string HostKey = "host";

        public const string SystemNumberKey = "systemnumber";

        public const string TransferModeKey = "transfermode";

        public const string ClientKey = "client";

        public const string UserKey = "user";

        public const string PasswordKey = "password";

        public const string AutomationEnabledKey = "automationenabled";

        public const string ReceiverEnabledKey = "receiverenabled";

        public const string ProgramIdKey = "programid";

        public const string IdocFormatKey = "idocformat";

        public const string GatewayHostKey = "gatewayhost";

        public const string GatewayServiceKey = "gatewayservice";

        public const string DestinationKey = "destination";

        public const string LanguageKey = "language";

        public const string MessageServerKey = "messageserver";

        public const string SystemIdKey = "systemid";

        public const string GroupKey = "group";

        public const string SncModeKey = "sncmode";

        public const string SncNameKey = "sncname";

        public const string SncPartnerNameKey = "sncpartnername";

        public const string SncQopKey = "sncqop";

        public const string SncLibPathKey = "snclibpath";

        public const string OverwriteControlRecordKey = "overwritecontrolrecordinformation";

        public const string SapReleaseKey = "saprelease";

        public const string TestFlagKey = "testflag";

        public const string SenderPortKey = "senderport";

        public const string SenderPartnerNumberKey = "senderpartnernumber";

        public const string SenderPartnerTypeKey = "senderpartnertype";

        public const string SenderPartnerFunctionKey = "senderpartnerfunction";

        public const string SenderAddressKey = "senderaddress";

        public const string SenderLogicalAddressKey = "senderlogicaladdress";

        public const string ReceiverPortKey = "receiverport";

        public const string ReceiverPartnerNumberKey = "receiverpartnernumber";

        public const string ReceiverPartnerTypeKey = "receiverpartnertype";

        public const string ReceiverPartnerFunctionKey = "receiverpartnerfunction";

        public const string ReceiverAddressKey = "receiveraddress";

        public const string ReceiverLogicalAddressKey = "receiverlogicaladdress";

        public const string UseSystemDateTimeKey = "usesystemdatetime";

        public ConfigKeys2() {
        }
    }
    public class IdocConnection : Port2 {
        /// <summary>
        /// Maps each lowercase setting key to the name MapKey returns for it; a key missing here
        /// falls through to Port2's mapping.
        /// </summary>
        public static TypedTable<string, string> PropertyNames;

        /// <summary>
        /// Fallback values merged into a port by AddMissing; after the static constructor each
        /// PropertyNames key except schemasfolder has an entry, which is empty when no explicit
        /// default was given.
        /// </summary>
        public static TypedTable<string, string> DefaultValues;

        /// <summary>
        /// Passes both arguments to Port2 unchanged and marks the port with type IDOC, the same
        /// type string AutomationService passes to Port2.ListPorts.
        /// </summary>
        public IdocConnection(string a, string d) : base(a, d) {
            SetPortType("IDOC");
        }

        static IdocConnection() {
            PropertyNames = new TypedTable<string, string>();
            DefaultValues = new TypedTable<string, string>();
            PropertyNames.Put("connectiontype", "ConnectionType");
            PropertyNames.Put("soapurl", "SoapURL");
            PropertyNames.Put("host", "Host");
            PropertyNames.Put("systemnumber", "SystemNumber");
            PropertyNames.Put("transfermode", "TransferMode");
            PropertyNames.Put("client", "Client");
            PropertyNames.Put("user", "User");
            PropertyNames.Put("password", "Password");
            PropertyNames.Put("automationenabled", "Password");
            PropertyNames.Put("automationenabled", "AutomationEnabled");
            PropertyNames.Put("receiverenabled", "ReceiverEnabled");
            PropertyNames.Put("programid", "ProgramId");
            PropertyNames.Put("idocformat", "IDocFormat");
            PropertyNames.Put("destination", "Destination");
            PropertyNames.Put("gatewayhost", "GatewayHost");
            PropertyNames.Put("gatewayservice", "GatewayService");
            PropertyNames.Put("language", "Language");
            PropertyNames.Put("messageserver", "MessageServer");
            PropertyNames.Put("systemid", "SystemID");
            PropertyNames.Put("group", "Group");
            PropertyNames.Put("sncmode", "SNCMode");
            PropertyNames.Put("sncname", "SNCName");
            PropertyNames.Put("sncpartnername", "SNCPartnerName");
            PropertyNames.Put("sncqop", "SNCQop");
            PropertyNames.Put("snclibpath", "SNCLibPath");
            PropertyNames.Put("schemasfolder", "SchemasFolder");
            PropertyNames.Put("overwritecontrolrecordinformation", "OverwriteControlRecordInformation");
            PropertyNames.Put("saprelease", "SAPRelease");
            PropertyNames.Put("testflag", "TestFlag");
            PropertyNames.Put("senderport", "SenderPort");
            PropertyNames.Put("senderpartnernumber", "SenderPartnerNumber");
            PropertyNames.Put("senderpartnertype", "SenderPartnerType");
            PropertyNames.Put("senderpartnerfunction", "SenderPartnerFunction");
            PropertyNames.Put("senderaddress", "SenderAddress");
            PropertyNames.Put("senderlogicaladdress", "SenderLogicalAddress");
            PropertyNames.Put("receiverport", "ReceiverPort");
            PropertyNames.Put("receiverpartnernumber", "ReceiverPartnerNumber");
            PropertyNames.Put("receiverpartnertype", "ReceiverPartnerType");
            PropertyNames.Put("receiverpartnerfunction", "ReceiverPartnerFunction");
            PropertyNames.Put("receiveraddress", "ReceiverAddress");
            PropertyNames.Put("receiverlogicaladdress", "ReceiverLogicalAddress");
            PropertyNames.Put("usesystemdatetime", "UseSystemDateTime");
            // Explicit defaults; GetConnectionType, GetLanguage, GetPortId, GetSncQop and
            // GetIdocFormat use the same fallbacks in code, so an unset value reads the same
            // whether or not the defaults were merged.
            DefaultValues.Put("connectiontype", "NET_WEAVER");
            DefaultValues.Put("receiverenabled", "False");
            DefaultValues.Put("automationenabled", "False");
            DefaultValues.Put("transfermode", "Asynchronous");
            DefaultValues.Put("idocformat", "RawIDoc");
            DefaultValues.Put("overwritecontrolrecordinformation", "False");
            DefaultValues.Put("usesystemdatetime", "True");
            DefaultValues.Put("language", "EN");
            DefaultValues.Put("systemnumber", "0");
            DefaultValues.Put("sncmode", "False");
            DefaultValues.Put("sncqop", "-1");
            // Gives each remaining PropertyNames key an empty default, so AddMissing can supply
            // every known key; keys that already have an explicit default keep it.
            ListCursor keys = FileUtils.CopyMap<string, string>(PropertyNames);
            while (keys.HasNext()) {
                string d = (string)keys.Next();
                if (!DefaultValues.ContainsKey(d)) {
                     DefaultValues.Put(d, "");
                }
            }
            // Drops schemasfolder again, so AddMissing never adds an empty schemas path; that
            // setting is supplied by CreateFolderSettings instead.
            DefaultValues.RemoveAndGet("schemasfolder");
        }

        /// <summary>
        /// Fixed value that GetConnectionType also uses as its fallback.
        /// </summary>
        public string GetSendFolder() {
            return "NET_WEAVER";
        }

        /// <summary>
        /// Reads schemasfolder, and OnSaved creates this directory. Code that holds the port as a
        /// Port2 reaches Port2's own GetSentSubfolder, not this one.
        /// </summary>
        public string GetSentSubfolder() {
            return FileUtils.DefaultIfEmpty(GetValue("schemasfolder"), "");
        }
        
        /// <summary>
        /// Falls back to GetSendFolder, so an unset connection type reads as NET_WEAVER.
        /// </summary>
        public string GetConnectionType() {
            return FileUtils.DefaultIfEmpty(GetValue("connectiontype"), this.GetSendFolder());
        }

        /// <summary>
        /// Reads soapurl; CreateFolderSettings calls base.DataDirectory, so it uses Port2's method
        /// rather than this one.
        /// </summary>
        public string DataDirectory() {
            return FileUtils.DefaultIfEmpty(GetValue("soapurl"), "");
        }

        public string GetClient() {
            return FileUtils.DefaultIfEmpty(GetValue("client"), "");
        }

        public string GetUser() {
            return FileUtils.DefaultIfEmpty(GetValue("user"), "");
        }

        public string GetSentFolder() {
            return FileUtils.DefaultIfEmpty(GetValue("host"), "");
        }

        /// <summary>
        /// Reads the password setting, empty when unset.
        /// </summary>
        public string GetPortType() {
            return FileUtils.DefaultIfEmpty(GetValue("password"), "");
        }

        public string GetDestination() {
            return FileUtils.DefaultIfEmpty(GetValue("destination"), "");
        }

        public string GetGatewayHost() {
            return FileUtils.DefaultIfEmpty(GetValue("gatewayhost"), "");
        }

        public string GetGatewayService() {
            return FileUtils.DefaultIfEmpty(GetValue("gatewayservice"), "");
        }

        public string GetLanguage() {
            return FileUtils.DefaultIfEmpty(GetValue("language"), "EN");
        }

        /// <summary>
        /// Parses systemnumber as an int with 0 as the fallback. This hides Port2's GetPortId, so
        /// the string port id used by AutomationService and TransferTaskBase comes from Port2,
        /// reached through a Port2 reference or cast.
        /// </summary>
        public int GetPortId() {
            return FileUtils.ParseIntOrDefault(GetValue("systemnumber"), 0);
        }

        /// <summary>
        /// True only when transfermode equals synchronous in any letter case; the merged default
        /// Asynchronous, an empty value or any other text gives false.
        /// </summary>
        public bool Load() {
            return FileUtils.EqualsIgnoreCase(GetValue("transfermode"), "synchronous");
        }

        public string GetMessageServer() {
            return FileUtils.DefaultIfEmpty(GetValue("messageserver"), "");
        }

        public string GetSystemId() {
            return FileUtils.DefaultIfEmpty(GetValue("systemid"), "");
        }

        public string GetGroup() {
            return FileUtils.DefaultIfEmpty(GetValue("group"), "");
        }

        /// <summary>
        /// Parses sncmode, passing false as the fallback.
        /// </summary>
        public bool IsSncMode() {
            return FileUtils.ParseBool(GetValue("sncmode"), false);
        }

        public string GetSncName() {
            return FileUtils.DefaultIfEmpty(GetValue("sncname"), "");
        }

        public string GetSncPartnerName() {
            return FileUtils.DefaultIfEmpty(GetValue("sncpartnername"), "");
        }

        /// <summary>
        /// The fallback of -1 matches the sncqop entry in DefaultValues.
        /// </summary>
        public int GetSncQop() {
            return FileUtils.ParseIntOrDefault(GetValue("sncqop"), -1);
        }

        public string GetSncLibPath() {
            return FileUtils.DefaultIfEmpty(GetValue("snclibpath"), "");
        }

        public string GetProgramId() {
            return FileUtils.DefaultIfEmpty(GetValue("programid"), "");
        }

        public string GetIdocFormat() {
            return FileUtils.DefaultIfEmpty(GetValue("idocformat"), "RawIDoc");
        }

        public bool IsOverwriteControlRecord() {
            return FileUtils.ParseBool(GetValue("overwritecontrolrecordinformation"), false);
        }

        public string GetSapRelease() {
            return FileUtils.DefaultIfEmpty(GetValue("saprelease"), "");
        }

        public string GetTestFlag() {
            return FileUtils.DefaultIfEmpty(GetValue("testflag"), "");
        }

        public string GetSenderPort() {
            return FileUtils.DefaultIfEmpty(GetValue("senderport"), "");
        }

        public string GetSenderPartnerNumber() {
            return FileUtils.DefaultIfEmpty(GetValue("senderpartnernumber"), "");
        }

        public string GetSenderPartnerType() {
            return FileUtils.DefaultIfEmpty(GetValue("senderpartnertype"), "");
        }

        public string GetSenderPartnerFunction() {
            return FileUtils.DefaultIfEmpty(GetValue("senderpartnerfunction"), "");
        }

        public string GetSenderAddress() {
            return FileUtils.DefaultIfEmpty(GetValue("senderaddress"), "");
        }

        public string GetSenderLogicalAddress() {
            return FileUtils.DefaultIfEmpty(GetValue("senderlogicaladdress"), "");
        }

        public string GetReceiverPort() {
            return FileUtils.DefaultIfEmpty(GetValue("receiverport"), "");
        }

        public string GetReceiverPartnerNumber() {
            return FileUtils.DefaultIfEmpty(GetValue("receiverpartnernumber"), "");
        }

        public string GetReceiverPartnerType() {
            return FileUtils.DefaultIfEmpty(GetValue("receiverpartnertype"), "");
        }

        public string GetReceiverPartnerFunction() {
            return FileUtils.DefaultIfEmpty(GetValue("receiverpartnerfunction"), "");
        }

        public string GetReceiverAddress() {
            return FileUtils.DefaultIfEmpty(GetValue("receiveraddress"), "");
        }

        public string GetReceiverLogicalAddress() {
            return FileUtils.DefaultIfEmpty(GetValue("receiverlogicaladdress"), "");
        }

        /// <summary>
        /// Unlike the other flags, this one falls back to true, matching the True default merged
        /// for usesystemdatetime.
        /// </summary>
        public bool ShouldUseSystemDateTime() {
            return FileUtils.ParseBool(GetValue("usesystemdatetime"), true);
        }

        /// <summary>
        /// Appends FileInfoWrapper.d and idoc to Port2's test folder.
        /// </summary>
        public override string GetTestFolder() {
            return base.GetTestFolder() + FileInfoWrapper.d + "idoc";
        }

        /// <summary>
        /// Adds the schemas folder to Port2's folder settings as a Schemas subdirectory of the port
        /// directory. base.DataDirectory and base.GetPortId are Port2's methods, not the soapurl
        /// and systemnumber readers declared in this class.
        /// </summary>
        protected override TypedTable<string, string> CreateFolderSettings() {
            string portDirectory = Port2.GetPortDirectory(base.DataDirectory(), base.GetPortId());
            TypedTable<string, string> settings = base.CreateFolderSettings();
            settings.Put("schemasfolder", FileUtils.CombineRelativePath(portDirectory, "Schemas"));
            return settings;
        }

        /// <summary>
        /// Null or empty keys come back unchanged. A key in PropertyNames maps to its stored name,
        /// for example sncqop to SNCQop, and any other key is left to Port2.
        /// </summary>
        protected override string MapKey(string a) {
            if (FileUtils.IsNullOrEmpty(a)) {
                return a;
            }
            if (PropertyNames.ContainsKey(a)) {
                return PropertyNames.Get(a);
            }
            return base.MapKey(a);
        }

        /// <summary>
        /// Merges the defaults before Port2's save runs, so keys absent from the port get their
        /// default values in the saved settings.
        /// </summary>
        protected override void PrepareSave() {
            AddMissing(DefaultValues);
            base.PrepareSave();
        }

        /// <summary>
        /// Runs Port2's save handling first, then creates the directory named by the schemasfolder
        /// setting.
        /// </summary>
        protected override void OnSaved() {
            base.OnSaved();
            FileUtils.EnsureDirectory(this.GetSentSubfolder());
        }

        /// <summary>
        /// Fills missing keys with defaults before Port2's load handling runs, so code reached from
        /// base.OnLoaded already sees them.
        /// </summary>
        protected override void OnLoaded() {
            AddMissing(DefaultValues);
            base.OnLoaded();
        }

        protected override string GetSectionName() {
            return null;
        }
    }
}
