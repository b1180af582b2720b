using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace QuadeRix
{
    /// <summary>
    /// Keeps one AS2 profile at a time: "self" (me.cfg in the data directory) or a partner
    /// (partner.cfg in that partner's escaped subfolder). Ported from 016's
    /// AS2Connector34y.ProfileManager under the member names 017's callers use; an aggregate is
    /// the same XML given as text (root MyInfo or PartnerInfo).
    /// </summary>
    internal sealed class ProfileManager : SessionBase, ConnectionBase2
    {
        private Hashtable properties = new Hashtable();
        private IPartnerListener listener;
        private string dataDir = "";
        private string partner = "";
        private bool createDirs = true;
        private CertificateRecord encryptionCert, signingCert, sslCert;

        public ProfileManager(object owner, object context) : base(context)
        {
            // Without an IPartnerListener owner the events are skipped and the profile still works.
            listener = owner as IPartnerListener;
        }

        /// <summary>
        /// The SFTP connector's partner operations (022) listen through their IDirectoryOps: the
        /// status, partner (name, URL), partner folders and each setting reach its four setters.
        /// </summary>
        public ProfileManager(SFTPConnector10U.IDirectoryOps owner, object context) : this(owner == null ? null : new DirectoryListener(owner), context) { }

        private sealed class DirectoryListener : IPartnerListener
        {
            private readonly SFTPConnector10U.IDirectoryOps target;
            public DirectoryListener(SFTPConnector10U.IDirectoryOps target) { this.target = target; }
            public void NotifyStatusChanged(int code, string message) { target.SetIndexedInput(code, message); }
            public void NotifyNameChanged(string name, string value) { target.SetInputValue(name, value); }
            public void NotifyListChanged(string name, string[] values) { target.SetInputValues(name, values); }
            public void NotifyValueChanged(string name, string value) { target.SetHeaderInput(name, value); }
        }

        /// <summary>
        /// URL-encodes a partner name into its folder name: '*' becomes "%2a", "%20" a space and a
        /// final '.' "%2E". DecodePartnerName reverses it.
        /// </summary>
        public static string EncodePartnerName(string name)
        {
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetInputBytes(DataCodec.EncodeDefault(name));
            codec.SetMode(MultiFormatCodec.FormatUrl);
            codec.RunOperation(2);
            string encoded = DataCodec.DecodeDefault(codec.GetOutputBytes());
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < encoded.Length; i++)
            {
                char c = encoded[i];
                if (c == '*') result.Append("%2a");
                else if (i < encoded.Length - 3 && c == '%' && encoded[i + 1] == '2' && encoded[i + 2] == '0') { result.Append(' '); i += 2; }
                else if (i == encoded.Length - 1 && c == '.') result.Append("%2E");
                else result.Append(c);
            }
            return result.ToString();
        }

        private string DecodePartnerName(string name)
        {
            StringBuilder buffer = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == ' ') buffer.Append("%20");
                else if (i < name.Length - 3 && c == '%' && name[i + 1] == '2' && name[i + 2] == 'a') { buffer.Append('*'); i += 2; }
                else buffer.Append(c);
            }
            MultiFormatCodec codec = new MultiFormatCodec(null, this);
            codec.SetOutputBytes(DataCodec.EncodeDefault(buffer.ToString()));
            codec.SetMode(MultiFormatCodec.FormatUrl);
            codec.RunOperation(1);
            return DataCodec.DecodeDefault(codec.GetInputBytes());
        }

        private string PartnerDir(string name)
        {
            return Path.Combine(dataDir, EncodePartnerName(name));
        }

        private void RequireDataDir()
        {
            if (dataDir == null || dataDir.Length == 0)
            {
                throw new ConnectionException(602, "This operation requires data directory to be set.");
            }
        }

        private static bool IsSelf(string name)
        {
            return string.Equals(name, "self", StringComparison.OrdinalIgnoreCase);
        }

        private void Clear()
        {
            properties = new Hashtable();
            encryptionCert = signingCert = sslCert = null;
        }

        /// <summary>
        /// Returns null when no store is given. Without a stored store type, the type follows from
        /// whether a password is given and whether the store exists as a file (2/3 or 8/9); a
        /// relative store that does not exist is looked up under the data directory.
        /// </summary>
        private CertificateRecord CreateCertificate(string prefix)
        {
            string store = (string)properties[prefix];
            if (store == null)
            {
                return null;
            }
            string password = (string)properties[prefix + "Password"];
            string subject = (string)properties[prefix + "Subject"];
            string storeTypeText = (string)properties[prefix + "StoreType"];
            int storeType;
            if (storeTypeText == null)
            {
                bool exists = File.Exists(store) || (!Path.IsPathRooted(store) && File.Exists(Path.Combine(dataDir ?? "", store)));
                storeType = password != null ? (exists ? 2 : 3) : (exists ? 8 : 9);
            }
            else
            {
                storeType = int.Parse(storeTypeText);
            }
            return new CertificateRecord(storeType, store, password, subject == null ? "*" : subject);
        }

        private void StoreCertificate(string prefix, CertificateRecord cert)
        {
            if (cert == null)
            {
                properties.Remove(prefix);
                return;
            }
            byte[] store = cert.GetStoreBytes();
            properties[prefix] = store == null ? "" : DataCodec.DecodeDefault(store);
            properties[prefix + "StoreType"] = cert.GetStoreType().ToString();
            properties[prefix + "Password"] = cert.GetDotNetLabelText();
            properties[prefix + "Subject"] = cert.GetSubjectName();
        }

        private static string XmlEscape(string text)
        {
            if (text == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c > 127) result.Append("&#" + (int)c + ";");
                else if (c == '<') result.Append("&lt;");
                else if (c == '>') result.Append("&gt;");
                else if (c == '\'') result.Append("&apos;");
                else if (c == '"') result.Append("&quot;");
                else if (c == '&') result.Append("&amp;");
                else result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Loads a profile from a file or from XML text. With no rootName the root element decides
        /// the profile kind and the current partner; any other root throws 607. DataDir goes through
        /// the data-directory setter, every other child is stored under its element name.
        /// </summary>
        private void LoadProfile(string source, string rootName, bool isFile)
        {
            XmlDocument doc = new XmlDocument();
            if (isFile) doc.Load(source); else doc.LoadXml(source);
            XmlElement root = doc.DocumentElement;
            if (rootName == null)
            {
                if (root.Name == "MyInfo")
                {
                    partner = "self";
                }
                else if (root.Name == "PartnerInfo")
                {
                    XmlElement organization = root["Organization"];
                    partner = organization == null ? "" : organization.InnerText;
                }
                else
                {
                    throw new ConnectionException(607, "Invalid aggregate, the root element should either be MyInfo or PartnerInfo.");
                }
            }
            else if (root.Name != rootName)
            {
                throw new ConnectionException(607, "The root element should be " + rootName + ".");
            }
            foreach (System.Xml.XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element) continue;
                if (node.Name == "DataDir") ParseIntValue2(node.InnerText);
                else properties[node.Name] = node.InnerText;
            }
        }

        /// <summary>
        /// Writes each non-empty property as an element named by its key (keys are not escaped).
        /// </summary>
        private string BuildProfileXml(string rootName)
        {
            if (encryptionCert != null) StoreCertificate("EncryptionCert", encryptionCert);
            if (signingCert != null) StoreCertificate("SigningCert", signingCert);
            if (sslCert != null) StoreCertificate("SslCert", sslCert);
            StringBuilder xml = new StringBuilder();
            xml.Append("<" + rootName + ">\n");
            foreach (DictionaryEntry entry in properties)
            {
                string value = (string)entry.Value;
                if (value != "")
                {
                    xml.Append("<" + entry.Key + ">" + XmlEscape(value) + "</" + entry.Key + ">\n");
                }
            }
            xml.Append("</" + rootName + ">\n");
            return xml.ToString();
        }

        private void WriteProfile(string fileName, string xml, int code, string what)
        {
            try
            {
                File.WriteAllBytes(fileName, DataCodec.EncodeDefault(xml));
            }
            catch (Exception ex)
            {
                throw new ConnectionException(code, "Cannot save " + what + " profile: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the profile and sets the current partner before loading, so a failed load leaves
        /// an empty profile named after the requested partner. A missing me.cfg is not an error.
        /// </summary>
        private void OpenProfile(string name, bool notify)
        {
            RequireDataDir();
            if (name == null || name == "")
            {
                throw new ConnectionException(606, "Partner name not specified.");
            }
            Clear();
            partner = name;
            if (IsSelf(name))
            {
                try
                {
                    string file = Path.Combine(dataDir, "me.cfg");
                    if (File.Exists(file)) LoadProfile(file, "MyInfo", true);
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(604, "Cannot load self profile: " + ex.Message);
                }
                return;
            }
            try
            {
                string[] directories = new string[] { PartnerDir(name) };
                // The listener hears of the partner's folder before partner.cfg is checked.
                if (notify && listener != null)
                {
                    listener.NotifyListChanged(name, directories);
                }
                string file = Path.Combine(directories[0], "partner.cfg");
                if (!File.Exists(file))
                {
                    throw new ConnectionException(606, "No such partner. [" + name + "] Directory expected [" + EncodePartnerName(name) + "]");
                }
                LoadProfile(file, "PartnerInfo", true);
            }
            catch (Exception ex)
            {
                throw new ConnectionException(606, "Cannot load partner profile. " + ex.Message);
            }
        }

        /// <summary>
        /// Organization is always the name saved under; the flags missing from the profile get
        /// their defaults. The working subfolders are made only when the partner folder is new.
        /// </summary>
        private void SavePartnerProfile(string name)
        {
            string directory = PartnerDir(name);
            properties["Organization"] = name;
            string[] defaults = { "RequestMDNSigned", "true", "RequestMDNSynchronous", "true", "RequestMDN", "false", "RequireSign", "false",
                "RequireEncrypt", "false", "OptionSign", "false", "OptionEncrypt", "false", "OptionCompress", "false" };
            for (int i = 0; i < defaults.Length; i += 2)
            {
                if (properties[defaults[i]] == null) properties[defaults[i]] = defaults[i + 1];
            }
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                    if (createDirs)
                    {
                        foreach (string sub in new string[] { "Incoming", "Logs", "Outgoing", "Pending", "PendingInfo", "Sent" })
                        {
                            Directory.CreateDirectory(Path.Combine(directory, sub));
                        }
                    }
                }
                catch (Exception)
                {
                    throw new ConnectionException(605, "Cannot save partner profile: cannot create the partner directory structure.");
                }
            }
            WriteProfile(Path.Combine(directory, "partner.cfg"), BuildProfileXml("PartnerInfo"), 605, "partner");
        }

        /// <summary>
        /// Full path of a subfolder of the current partner's folder, or null for no partner or
        /// "self". The folder need not exist.
        /// </summary>
        private string GetPartnerFolder(string folderName)
        {
            try
            {
                if (partner != "" && partner != "self")
                {
                    return Path.GetFullPath(Path.Combine(PartnerDir(partner), folderName));
                }
            }
            catch (Exception) { }
            return null;
        }

        public string GetDataDir() { return dataDir; }

        /// <summary>
        /// Sets the data directory. Null or empty is stored as is (later partner operations then
        /// throw 602); anything else must be an existing directory, or 601 is thrown.
        /// </summary>
        public new void ParseIntValue2(string directory)
        {
            if (directory != null && directory != "" && !Directory.Exists(directory))
            {
                throw new ConnectionException(601, "Cannot access data directory.");
            }
            dataDir = directory;
        }

        public bool GetCreateDirectories() { return createDirs; }
        public void k(bool value) { createDirs = value; }
        public string GetCurrentPartner() { return partner; }

        public string GetDeletedDir() { return GetPartnerFolder("Deleted"); }
        public string GetIncomingDir() { return GetPartnerFolder("Incoming"); }
        public string GetLogsDir() { return GetPartnerFolder("Logs"); }
        public string GetOutgoingDir() { return GetPartnerFolder("Outgoing"); }
        public string GetPendingDir() { return GetPartnerFolder("Pending"); }
        public string GetPendingInfoFile() { return GetPartnerFolder("PendingInfo"); }
        public string GetSentDir() { return GetPartnerFolder("Sent"); }

        public string GetEmail() { return (string)properties["Email"]; }
        public void SetEmail(string value) { properties["Email"] = value; }
        public string GetAsyncMdnUrl() { return (string)properties["AsyncMDNUrl"]; }
        public void SetAsyncMdnUrl(string value) { properties["AsyncMDNUrl"] = value; }
        public string GetUrl() { return (string)properties["Url"]; }
        public void SetUrl(string value) { properties["Url"] = value; }
        public string GetOrganization() { return (string)properties["Organization"]; }
        public void SetOrganization(string value) { properties["Organization"] = value; }
        public string GetSslCertPassword() { return (string)properties["SslCertPassword"]; }

        public CertificateRecord GetEncryptionCert() { return encryptionCert ?? (encryptionCert = CreateCertificate("EncryptionCert")); }
        public void SetEncryptionCert(CertificateRecord value) { encryptionCert = value; StoreCertificate("EncryptionCert", value); }
        public CertificateRecord GetSigningCert() { return signingCert ?? (signingCert = CreateCertificate("SigningCert")); }
        public void SetSigningCert(CertificateRecord value) { signingCert = value; StoreCertificate("SigningCert", value); }
        public CertificateRecord GetSslCert() { return sslCert ?? (sslCert = CreateCertificate("SslCert")); }
        public void SetSslCert(CertificateRecord value) { sslCert = value; StoreCertificate("SslCert", value); }

        private bool GetFlag(string name) { return string.Equals((string)properties[name], "true", StringComparison.OrdinalIgnoreCase); }
        private void SetFlag(string name, bool value) { properties[name] = value ? "true" : "false"; }
        public bool GetOptionSign() { return GetFlag("OptionSign"); }
        public void SetOptionSign(bool value) { SetFlag("OptionSign", value); }
        public bool GetOptionEncrypt() { return GetFlag("OptionEncrypt"); }
        public void SetOptionEncrypt(bool value) { SetFlag("OptionEncrypt", value); }
        public bool GetOptionCompress() { return GetFlag("OptionCompress"); }
        public void SetOptionCompress(bool value) { SetFlag("OptionCompress", value); }
        public bool GetRequireSign() { return GetFlag("RequireSign"); }
        public void SetRequireSign(bool value) { SetFlag("RequireSign", value); }
        public bool GetRequireEncrypt() { return GetFlag("RequireEncrypt"); }
        public void SetRequireEncrypt(bool value) { SetFlag("RequireEncrypt", value); }
        public bool GetRequestMdn() { return GetFlag("RequestMDN"); }
        public void SetRequestMdn(bool value) { SetFlag("RequestMDN", value); }
        public bool GetRequestMdnSigned() { return GetFlag("RequestMDNSigned"); }
        public void SetRequestMdnSigned(bool value) { SetFlag("RequestMDNSigned", value); }
        public bool GetRequestMdnSynchronous() { return GetFlag("RequestMDNSynchronous"); }
        public void SetRequestMdnSynchronous(bool value) { SetFlag("RequestMDNSynchronous", value); }

        // The names the SFTP connector's partner operations (022) call these by.
        public void GetConfigValue(string directory) { ParseIntValue2(directory); }
        public void SetPartnerName(string name) { SelectPartnerForRead(name); }
        public void LoadAllPartners() { ApplySslCertToPartners(); }
        public void SyncSettings() { PushAllSettings(); }
        public string GetTimeout() { return GetDeletedDir(); }
        public string GetIncomingProfile() { return GetIncomingDir(); }
        public string GetLogsProfile() { return GetLogsDir(); }
        public string GetOutgoingProfile() { return GetOutgoingDir(); }
        public string GetPendingProfile() { return GetPendingDir(); }
        public string GetPendingInfo() { return GetPendingInfoFile(); }
        public string GetHostName() { return GetSentDir(); }
        public string GetSetting(string name) { return (string)properties[name]; }
        public void SetSetting(string name, string value) { properties[name] = value; }

        /// <summary>
        /// Loads a profile given as aggregate XML text; its root names the profile (self or the
        /// partner in Organization).
        /// </summary>
        public void ImportAggregateProfile(string aggregate)
        {
            Clear();
            LoadProfile(aggregate, null, false);
        }

        /// <summary>
        /// Loads the named profile and returns it as aggregate XML, the form ImportAggregateProfile reads.
        /// </summary>
        public string ExportProfile(string name)
        {
            OpenProfile(name, false);
            return BuildProfileXml(IsSelf(name) ? "MyInfo" : "PartnerInfo");
        }

        /// <summary>Loads the named profile ("self" or a partner) and tells the listener of its folder.</summary>
        public void SelectPartnerForRead(string name)
        {
            OpenProfile(name, true);
        }

        /// <summary>
        /// Saves the current profile under the given name. The name becomes current before the
        /// data-directory check, so it changes even when 602 is thrown.
        /// </summary>
        public void SavePartner(string name)
        {
            partner = name;
            RequireDataDir();
            if (IsSelf(name)) WriteProfile(Path.Combine(dataDir, "me.cfg"), BuildProfileXml("MyInfo"), 603, "self");
            else SavePartnerProfile(name);
        }

        /// <summary>
        /// Despite its name, this empties and rewrites me.cfg for "self", or deletes the partner's
        /// folder (only when it holds partner.cfg). The current partner is cleared either way.
        /// </summary>
        public void LoadPartner(string name)
        {
            partner = "";
            RequireDataDir();
            Clear();
            if (IsSelf(name))
            {
                WriteProfile(Path.Combine(dataDir, "me.cfg"), BuildProfileXml("MyInfo"), 603, "self");
                return;
            }
            try
            {
                string directory = PartnerDir(name);
                if (File.Exists(Path.Combine(directory, "partner.cfg"))) Directory.Delete(directory, true);
            }
            catch (Exception)
            {
                throw new ConnectionException(606, "Cannot load partner profile: no such partner.");
            }
        }

        /// <summary>Number of partner folders (those holding partner.cfg) in the data directory.</summary>
        public int CountPartners()
        {
            RequireDataDir();
            if (!Directory.Exists(dataDir))
            {
                throw new ConnectionException(601, "Cannot access data directory.");
            }
            int count = 0;
            foreach (string directory in Directory.GetDirectories(dataDir))
            {
                if (File.Exists(Path.Combine(directory, "partner.cfg"))) count++;
            }
            return count;
        }

        /// <summary>
        /// Loads each partner folder in turn and reports name and URL to the listener when the
        /// stored Organization matches the folder name. A folder that fails to load is skipped; the
        /// partner current before is loaded again at the end.
        /// </summary>
        public void ApplySslCertToPartners()
        {
            string current = partner;
            RequireDataDir();
            if (!Directory.Exists(dataDir))
            {
                throw new ConnectionException(601, "Cannot access data directory.");
            }
            try
            {
                foreach (string directory in Directory.GetDirectories(dataDir))
                {
                    try
                    {
                        string name = DecodePartnerName(Path.GetFileName(directory));
                        OpenProfile(name, false);
                        if (listener != null && string.Equals(GetOrganization(), name, StringComparison.OrdinalIgnoreCase))
                        {
                            listener.NotifyNameChanged(GetOrganization(), GetUrl());
                        }
                    }
                    catch (Exception) { }
                }
            }
            finally
            {
                if (current != null && current != "") OpenProfile(current, false);
            }
        }

        /// <summary>Sends every stored setting, including null ones, to the listener.</summary>
        public void PushAllSettings()
        {
            if (listener == null) return;
            foreach (DictionaryEntry entry in properties)
            {
                listener.NotifyValueChanged((string)entry.Key, (string)entry.Value);
            }
        }

        /// <summary>Returns the data directory, current partner, create flag and settings to their starting values.</summary>
        public void ResetProfile()
        {
            dataDir = "";
            partner = "";
            createDirs = true;
            Clear();
        }

        public override void OnResult(int code, string text)
        {
            if (listener != null) listener.NotifyStatusChanged(code, text);
        }

        internal static void SetIpAddress<T0>(T0 entry, int address, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY
        {
            entry.ipaddr = ToRasIpAddr(address);
        }

        /// <summary>An address as the int RasDialer parses and prints (first octet in the low byte) to a RASIPADDR and back.</summary>
        internal static nsoftware.Sys.Internal.Public.RASIPADDR ToRasIpAddr(int address)
        {
            byte[] b = BitConverter.GetBytes(address);
            return new nsoftware.Sys.Internal.Public.RASIPADDR { Octet1 = b[0], Octet2 = b[1], Octet3 = b[2], Octet4 = b[3] };
        }

        internal static int FromRasIpAddr(nsoftware.Sys.Internal.Public.RASIPADDR address)
        {
            return BitConverter.ToInt32(new byte[] { address.Octet1, address.Octet2, address.Octet3, address.Octet4 }, 0);
        }
    }
}
