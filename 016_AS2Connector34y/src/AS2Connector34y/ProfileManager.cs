/*
 * Keeps AS2 trading-partner profiles as small XML files under a data directory: "me.cfg" for the
 * local side, and "partner.cfg" inside one encoded subdirectory per partner. Opening a profile
 * parses its file into the _properties table, where the getters and setters read and write it;
 * saving writes the table back as XML. Path holds the open profile's name, "self" or "". A data
 * directory must be set before any open, save, select or import call. The optional owner listener
 * receives directory lists, organization/URL pairs, option values and errors.
 */
using System;
using System.Collections;
using System.IO;

namespace AS2Connector34y
{
    internal sealed class ProfileManager : ComponentBase, ITransferWriter
    {
        /// <summary>
        /// Profile values for the open profile, keyed by XML element name. OpenProfile replaces the
        /// table, and ResetState clears it.
        /// </summary>
        private Hashtable _properties;
        /// <summary>
        /// The owner, when it implements IOptionSetter; otherwise null, and every notification is
        /// skipped.
        /// </summary>
        private IOptionSetter _optionSetter;
        /// <summary>
        /// Root folder for me.cfg and the partner subdirectories. An empty string means no
        /// directory is set, and most operations then fail with code 602.
        /// </summary>
        private string _dataDirectory;
        /// <summary>
        /// When true, saving a new partner also creates its six working subfolders.
        /// </summary>
        private bool _createDirectories;
        /// <summary>
        /// One DOM-mode parser, reused for every load; LoadProfile restarts it each time.
        /// </summary>
        private XmlParser _parser;

        public ProfileManager(object owner, object context) : base(context)
        {
            // These defaults repeat what ResetState sets, but _properties must exist before
            // ResetState calls Clear on it.
            _dataDirectory = "";
            Path = "";
            _createDirectories = true;
            _properties = new Hashtable();
            _optionSetter = null;
            // Any other owner type leaves notifications off without an error.
            if (owner is IOptionSetter)
            {
                _optionSetter = (IOptionSetter)owner;
            }
            // The parser gets this instance as its writer, so its errors arrive in OnError below.
            _parser = new XmlParser(this, context);
            ResetState();
        }

        // Helper: URL-encode directory-style name
        public static string EscapeDirectoryName(string name)
        {
            // Runs the name through MultiFormatCodec with format 3 and mode 2, then adjusts the
            // text. "*" becomes "%2a", "%20" turns back into a space, and a final "." becomes
            // "%2E". Example: codec output "a*b." becomes "a%2ab%2E".
            MultiFormatCodec codec = new MultiFormatCodec(null, new object());
            codec.SetPayload(CertificateCodec.EncodeDefault(name));
            codec.SetFormat(3);
            codec.RunMode(2);
            string encoded = CertificateCodec.BytesToString(codec.GetException());
            TextBuffer result = new TextBuffer();
            for (int i = 0; i < encoded.Length; i++)
            {
                char c = encoded[i];
                if (c == '*')
                {
                    result.AppendText("%2a");
                }
                else if (i < encoded.Length - 3 && c == '%' && encoded[i + 1] == '2' && encoded[i + 2] == '0')
                {
                    result.AppendChar(' ');
                    i += 2;
                }
                else if (i == encoded.Length - 1 && c == '.')
                {
                    result.AppendText("%2E");
                }
                else
                {
                    result.AppendChar(c);
                }
            }
            return result.ToText();
        }

        /// <summary>
        /// Builds a Certificate from the stored profile strings, or returns null when no store is
        /// given. With no explicit store type, the type is inferred from whether a password is set
        /// and whether the store file can be found. Example: store "certs/a.pfx" is not found as
        /// given but exists under the data directory, with a password set; store becomes the full
        /// path and the type is 2.
        /// </summary>
        private Certificate CreateCertificate(string storeTypeText, string store, string password, string subject)
        {
            int storeType;
            SafeFile storeFile;
            if (store == null)
            {
                return null;
            }
            storeType = 0;
            if (storeTypeText == null)
            {
                storeFile = new SafeFile(store);
                // A relative store that is not found as given is tried again under the data
                // directory. When it is found there, store is replaced by its full path.
                if (!storeFile.Exists() && !storeFile.IsRooted())
                {
                    storeFile = new SafeFile(_dataDirectory + SafeFile.DirectorySeparator() + store);
                    if (storeFile.Exists())
                    {
                        store = storeFile.FullName();
                    }
                }
                // storeFile may now be the data-directory candidate, so a miss there also gives
                // type 3 or 9, while store keeps the original text.
                if (password != null)
                {
                    if (storeFile.Exists())
                    {
                        storeType = 2;
                    }
                    else
                    {
                        storeType = 3;
                    }
                }
                else
                {
                    if (storeFile.Exists())
                    {
                        storeType = 8;
                    }
                    else
                    {
                        storeType = 9;
                    }
                }
            }
            else
            {
                // An explicit store type text overrides the inference and is parsed as an integer.
                storeType = SignedPartStream.ParseInteger(storeTypeText, 140, 'ë');
            }
            if (subject == null)
            {
                // A missing subject defaults to "*".
                subject = "*";
            }
            return new Certificate(storeType, store, password, subject);
        }

        /// <summary>
        /// Reverses EscapeDirectoryName for directory entries. Spaces go back to "%20" and "%2a"
        /// back to "*" before the codec runs in mode 1. The same Length - 3 bound applies, so "%2a"
        /// in the last three characters is left for the codec.
        /// </summary>
        private string UnescapeDirectoryName(string name)
        {
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == ' ')
                {
                    buffer.AppendText("%20");
                }
                else if (i < name.Length - 3 && c == '%' && name[i + 1] == '2' && name[i + 2] == 'a')
                {
                    buffer.AppendChar('*');
                    i += 2;
                }
                else
                {
                    buffer.AppendChar(c);
                }
            }
            MultiFormatCodec codec = new MultiFormatCodec(null, this);
            codec.SetKeyBytes(CertificateCodec.EncodeDefault(buffer.ToText()));
            codec.SetFormat(3);
            codec.RunMode(1);
            return CertificateCodec.BytesToString(codec.AttachCurrentThread());
        }

        /// <summary>
        /// Returns null for null input. Characters above 127 become numeric references, such as "é"
        /// to "&amp;#233;". The five markup characters become named entities, and tab, line feed
        /// and carriage return are copied unchanged.
        /// </summary>
        private string XmlEscape(string text)
        {
            if (text == null)
            {
                return null;
            }
            TextBuffer result = new TextBuffer(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Checked first, so non-ASCII characters never reach the entity switch.
                if (c > 127)
                {
                    result.AppendText("&#" + (int)c + ";");
                }
                else if (c >= ' ' || c != '\t' && c != '\n' && c != '\r')
                {
                    switch (c)
                    {
                        case '<':
                            result.AppendText("&lt;");
                            continue;
                        case '>':
                            result.AppendText("&gt;");
                            continue;
                        case '\'':
                            result.AppendText("&apos;");
                            continue;
                        case '"':
                            result.AppendText("&quot;");
                            continue;
                        case '&':
                            result.AppendText("&amp;");
                            continue;
                        default:
                            result.AppendChar(c);
                            continue;
                    }
                }
                else
                {
                    result.AppendChar(c);
                }
            }
            return result.ToText();
        }

        /// <summary>
        /// When file.IsHidden() is true, each entry from GetNormalizedSegments is deleted first,
        /// depth first. The first failure or exception stops the walk and returns false, and the
        /// rest stays in place. Otherwise the file itself is deleted, and the result of TryDelete
        /// is returned.
        /// </summary>
        private bool DeleteRecursive(SafeFile file)
        {
            if (file.IsHidden())
            {
                string[] entries = file.GetNormalizedSegments() as string[];
                for (int i = 0; i < entries.Length; i++)
                {
                    bool deleted;
                    try
                    {
                        deleted = DeleteRecursive(new SafeFile(file.FullName(), entries[i]));
                    }
                    catch (Exception) { deleted = false; }
                    if (!deleted)
                    {
                        return false;
                    }
                }
            }
            return file.TryDelete();
        }

        /// <summary>
        /// Lowercase text, matching the "true"/"false" defaults written by SavePartnerProfile.
        /// </summary>
        private string BoolToString(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Parses XML from a file path, or from text when isFile is false, and copies each child of
        /// the root into _properties. It adds to the current table without clearing it, so callers
        /// start with a fresh table. A DataDir child goes to SetDataDirectory instead and can move
        /// the data directory, or throw 601.
        /// </summary>
        private void LoadProfile(string source, string rootName, bool isFile)
        {
            int count;
            object currentRoot;
            object children;
            int index;
            object node, key;
            string text;
            // Restart and SetDomMode must come before parsing so the previous document is
            // discarded and a DOM is built for the XPath calls.
            _parser.Restart();
            _parser.SetDomMode(true);
            count = 0;
            if (isFile)
            {
                _parser.ParseFile(source);
            }
            else
            {
                _parser.Write(source);
            }
            // A null root name means the root is detected. MyInfo marks the self profile,
            // PartnerInfo takes Path from its Organization element, and any other root fails with
            // 607.
            if (rootName == null)
            {
                _parser.ValidateXPath("/[1]");
                currentRoot = _parser.GetCurrentLocalName();
                if ((currentRoot as string) == "MyInfo")
                {
                    rootName = "MyInfo";
                    Path = "self";
                }
                else if ((currentRoot as string) == "PartnerInfo")
                {
                    rootName = "PartnerInfo";
                    _parser.ValidateXPath("/PartnerInfo/Organization");
                    Path = _parser.GetCurrentDataValue();
                }
                else
                {
                    string message = "Invalid aggregate, the root element should either be MyInfo or PartnerInfo.";
                    throw new ConnectorException2(607, message);
                }
            }
            _parser.ValidateXPath("/" + rootName);
            children = _parser.GetCurrentChildren();
            count = (children as SegmentArrayList).CountItems();
            for (index = 0; index < count; index++)
            {
                // Each child element becomes one entry. A repeated element name overwrites the
                // earlier value, so the last one wins.
                node = (XmlNode2)(children as SegmentArrayList).GetAt(index);
                key = ((XmlNode2)node).GetKey();
                text = ((XmlNode2)node).GetText();
                if ((key as string) == "DataDir")
                {
                    SetDataDirectory(text);
                }
                else
                {
                    _properties[(string)key] = text;
                }
            }
        }

        /// <summary>
        /// A missing me.cfg is not an error; the self profile simply opens empty. A parse or access
        /// failure is rethrown as 604 with the original message appended.
        /// </summary>
        private void LoadSelfProfile()
        {
            SafeFile file;
            try
            {
                file = new SafeFile(_dataDirectory + SafeFile.Separator() + "me.cfg");
                if (file.Exists())
                {
                    LoadProfile(file.FullName(), "MyInfo", true);
                }
            }
            catch (Exception ex)
            {
                string message = "Cannot load self profile: " + ConnectorException2.GetMessage(ex);
                throw new ConnectorException2(604, message);
            }
        }

        /// <summary>
        /// Writes one element per property, named by its key, inside rootName. Entries whose value
        /// is "" are omitted, so clearing a value with "" drops it from the saved file. Keys come
        /// out in Hashtable order, which is not the insertion order.
        /// </summary>
        private TextBuffer BuildProfileXml(string rootName, bool includeDataDirectory)
        {
            TextBuffer xml = new TextBuffer();
            xml.AppendText("<" + XmlEscape(rootName) + ">\n");
            IEnumerator keys = _properties.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                string key = (string)keys.Current;
                string value = (string)_properties[key];

                if (value != "")
                {
                    xml.AppendText("<" + key + ">" + XmlEscape(value) + "</" + key + ">\n");
                }
            }
            // Both callers here pass false, so DataDir is never written by this file's save paths.
            // When it is requested, the full path is written only if IsHidden holds; otherwise an
            // empty element is written.
            if (includeDataDirectory)
            {
                string dataDirectory = "";
                try
                {
                    SafeFile directory = new SafeFile(_dataDirectory);
                    if (directory.IsHidden())
                    {
                        dataDirectory = directory.FullName();
                    }
                }
                catch (Exception) { }
                xml.AppendText("<DataDir>" + dataDirectory + "</DataDir>\n");
            }
            xml.AppendText("</" + XmlEscape(rootName) + ">\n");
            return xml;
        }

        /// <summary>
        /// Serialises the current table as MyInfo and writes it to me.cfg, opening LocalFileWriter
        /// with false as its second argument. Any write failure becomes 603.
        /// </summary>
        private void SaveSelfProfile()
        {
            TextBuffer xml = BuildProfileXml("MyInfo", false);
            byte[] data = CertificateCodec.EncodeDefault(xml.ToText());
            string fileName = _dataDirectory + SafeFile.Separator() + "me.cfg";
            EdiStream writer = null;
            try
            {
                writer = new LocalFileWriter(fileName, false);
                writer.WriteBytes(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                string message = "Cannot save self profile: " + ConnectorException2.GetMessage(ex);
                throw new ConnectorException2(603, message);
            }
            finally
            {
                // Close runs even after a failed write. An IOException from Close is swallowed so
                // it cannot hide the 603 error.
                try
                {
                    if (writer as LocalFileWriter != null)
                    {
                        ((LocalFileWriter)writer).Close();
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Shared by OpenPartner, which notifies the listener, and ImportAllPartners, which does
        /// not. Both checks run before any state changes. After that the table is replaced, so a
        /// failed load leaves an empty table with Path set to the requested name.
        /// </summary>
        private void OpenProfile(string partner, bool notify)
        {
            if (_dataDirectory == null || _dataDirectory.Length == 0)
            {
                throw new ConnectorException2(602, "This operation requires data directory to be set.");
            }
            if (partner == null || partner == "")
            {
                throw new ConnectorException2(606, "Partner name not specified.");
            }
            _properties = new Hashtable();
            Path = partner;
            // "self" is matched without regard to case, so "SELF" also opens me.cfg.
            if (CertificateCodec.EqualsIgnoreCase(partner, "self"))
            {
                LoadSelfProfile();
            }
            else
            {
                LoadPartnerProfile(partner, notify);
            }
        }

        /// <summary>
        /// Writes an empty MyInfo document, wiping every saved local setting.
        /// </summary>
        private void ResetSelfProfile()
        {
            _properties = new Hashtable();
            SaveSelfProfile();
        }

        /// <summary>
        /// Looks for partner.cfg in the partner's encoded subdirectory. When notify is set, the
        /// listener first receives that one-element directory list, even if the partner does not
        /// exist. Every failure, including the "No such partner" 606 thrown inside, is caught and
        /// rethrown as 606 with "Cannot load partner profile." in front.
        /// </summary>
        private void LoadPartnerProfile(string partner, bool notify)
        {
            string[] directories;
            SafeFile file;
            string message;
            try
            {
                directories = new string[1];
                directories[0] = _dataDirectory + SafeFile.Separator() + EscapeDirectoryName(partner);
                if (notify && _optionSetter != null)
                {
                    _optionSetter.OptionList(partner, directories);
                }
                file = new SafeFile(directories[0] + SafeFile.Separator() + "partner.cfg");
                if (file.Exists())
                {
                    LoadProfile(file.FullName(), "PartnerInfo", true);
                }
                else
                {
                    string[] parts = new string[] { "No such partner. [", partner, "] Directory expected [", EscapeDirectoryName(partner), "]" };
                    message = string.Concat(parts);
                    throw new ConnectorException2(606, message);
                }
            }
            catch (Exception ex)
            {
                message = "Cannot load partner profile. " + ConnectorException2.GetMessage(ex);
                throw new ConnectorException2(606, message);
            }
        }

        /// <summary>
        /// Stamps Organization with the partner name and fills in defaults for the eight flag keys
        /// that are not already set. RequestMDNSigned and RequestMDNSynchronous default to "true",
        /// the others to "false". It creates the partner directory if needed, then writes
        /// partner.cfg as PartnerInfo.
        /// </summary>
        private void SavePartnerProfile(string partner)
        {
            string directoryName = EscapeDirectoryName(partner);
            SafeFile directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName);
            _properties["Organization"] = partner;

            // The defaults are tested for null, so existing values, including "false" or "", are
            // kept.
            if (_properties["RequestMDNSigned"] == null)
            {
                string s1 = "RequestMDNSigned"; string s2 = "true";
                _properties[s1] = s2;
            }
            if (_properties["RequestMDNSynchronous"] == null)
            {
                string s1 = "RequestMDNSynchronous"; string s2 = "true";
                _properties[s1] = s2;
            }
            if (_properties["RequestMDN"] == null)
            {
                string s1 = "RequestMDN"; string s2 = "false";
                _properties[s1] = s2;
            }
            if (_properties["RequireSign"] == null)
            {
                string s1 = "RequireSign"; string s2 = "false";
                _properties[s1] = s2;
            }
            if (_properties["RequireEncrypt"] == null)
            {
                string s1 = "RequireEncrypt"; string s2 = "false";
                _properties[s1] = s2;
            }
            if (_properties["OptionSign"] == null)
            {
                string s1 = "OptionSign"; string s2 = "false";
                _properties[s1] = s2;
            }
            if (_properties["OptionEncrypt"] == null)
            {
                string s1 = "OptionEncrypt"; string s2 = "false";
                _properties[s1] = s2;
            }
            if (_properties["OptionCompress"] == null)
            {
                string s1 = "OptionCompress"; string s2 = "false";
                _properties[s1] = s2;
            }
            // The six working subfolders are created only when the partner directory itself is
            // new. Saving an existing partner never adds missing subfolders.
            if (!directory.Exists())
            {
                if (!directory.TryCreateDirectory())
                {
                    string message = "Cannot save partner profile: cannot create the partner directory.";
                    throw new ConnectorException2(605, message);
                }
                if (_createDirectories)
                {
                    bool created = true;
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "Incoming");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "Logs");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "Outgoing");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "Pending");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "PendingInfo");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    directory = new SafeFile(_dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "Sent");
                    if (!directory.Exists())
                    {
                        created = directory.TryCreateDirectory();
                    }
                    // created holds only the result of the last TryCreateDirectory that ran, and
                    // stays true when every folder already existed.
                    if (!created)
                    {
                        string message = "Could not create partner directory structure.";
                        throw new ConnectorException2(605, message);
                    }
                }
            }
            TextBuffer xml = BuildProfileXml("PartnerInfo", false);
            byte[] data = CertificateCodec.EncodeDefault(xml.ToText());
            string fileName = _dataDirectory + SafeFile.Separator() + directoryName + SafeFile.Separator() + "partner.cfg";
            object writer = null;
            try
            {
                writer = new LocalFileWriter(fileName, false);
                (writer as LocalFileWriter).WriteBytes(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                string message = "Cannot save partner profile: " + ConnectorException2.GetMessage(ex);
                throw new ConnectorException2(605, message);
            }
            finally
            {
                // Same close pattern as SaveSelfProfile: an IOException from Close is swallowed so
                // it cannot replace the 605 error.
                try
                {
                    if (writer as LocalFileWriter != null)
                    {
                        (writer as LocalFileWriter).Close();
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// The table is cleared whether or not anything is deleted. The partner directory is
        /// removed only when its partner.cfg exists, so an unknown name is a silent no-op. Any
        /// exception becomes 606.
        /// </summary>
        private void DeletePartnerDirectory(string partner)
        {
            _properties = new Hashtable();
            SafeFile file;
            try
            {
                string fileName = _dataDirectory + SafeFile.Separator() + EscapeDirectoryName(partner) + SafeFile.Separator() + "partner.cfg";
                file = new SafeFile(fileName);
                if (file.Exists())
                {
                    DeleteRecursive(new SafeFile(_dataDirectory + SafeFile.Separator() + EscapeDirectoryName(partner)));
                }
            }
            catch (Exception)
            {
                throw new ConnectorException2(606, "Cannot load partner profile: no such partner.");
            }
        }

        /// <summary>
        /// Null or "" is stored as is and unsets the directory. Any other path is stored only when
        /// IsHidden() holds for it; otherwise, or if the check throws, 601 is raised and the old
        /// value stays.
        /// </summary>
        public void SetDataDirectory(string directory)
        {
            SafeFile file;
            if (directory == null || directory == "")
            {
                _dataDirectory = directory;
            }
            else
            {
                try
                {
                    file = new SafeFile(directory);
                    if (!file.IsHidden())
                    {
                        throw new ConnectorException2(601, "Cannot access data directory.");
                    }
                    _dataDirectory = directory;
                }
                catch (Exception)
                {
                    throw new ConnectorException2(601, "Cannot access data directory.");
                }
            }
        }

        public void SetCreateDirectories(bool value)
        {
            _createDirectories = value;
        }

        /// <summary>
        /// This and the six getters below map to one partner folder each, through GetPartnerFolder.
        /// GetDoubleByteFlag gives Incoming, GetException gives Pending and ThrowPending gives
        /// Sent.
        /// </summary>
        public string GetDeletedFolder()
        {
            return GetPartnerFolder("Deleted");
        }

        public string GetDoubleByteFlag()
        {
            return GetPartnerFolder("Incoming");
        }

        public string GetLogsFolder()
        {
            return GetPartnerFolder("Logs");
        }

        public string GetOutgoingFolder()
        {
            return GetPartnerFolder("Outgoing");
        }

        public string GetException()
        {
            return GetPartnerFolder("Pending");
        }

        public string GetPendingInfoFolder()
        {
            return GetPartnerFolder("PendingInfo");
        }

        public string ThrowPending()
        {
            return GetPartnerFolder("Sent");
        }

        /// <summary>
        /// Builds dataDir/encoded(Path)/folderName and returns its full name without checking that
        /// it exists. For the self profile, with nothing open, or when building the path throws, it
        /// returns null.
        /// </summary>
        private string GetPartnerFolder(string folderName)
        {
            SafeFile folder;
            try
            {
                if (Path != "" && Path != "self")
                {
                    string[] parts = new string[] { _dataDirectory, SafeFile.Separator(), EscapeDirectoryName(Path), SafeFile.Separator(), folderName };
                    folder = new SafeFile(string.Concat(parts));
                    return folder.FullName();
                }
            }
            catch (Exception) { }
            return null;
        }

        public void SetEmail(string value)
        {
            _properties["Email"] = value;
        }

        /// <summary>
        /// Property getters return null when the key is absent from the open profile.
        /// </summary>
        public string GetAsyncMdnUrl()
        {
            return (string)_properties["AsyncMDNUrl"];
        }

        public void SetAsyncMdnUrl(string value)
        {
            _properties["AsyncMDNUrl"] = value;
        }

        public string GetUrl()
        {
            string url = (string)_properties["Url"];
            return url;
        }

        public void SetUrl(string value)
        {
            _properties["Url"] = value;
        }

        public string GetOrganization()
        {
            return (string)_properties["Organization"];
        }

        public void SetOrganization(string value)
        {
            _properties["Organization"] = value;
        }

        /// <summary>
        /// Reads EncryptionCert, EncryptionCertStoreType, EncryptionCertSubject and
        /// EncryptionCertPassword from the open profile. It returns null when EncryptionCert is
        /// absent; otherwise CreateCertificate resolves the store type and path.
        /// </summary>
        public Certificate GetEncryptionCertificate()
        {
            string storeType = (string)_properties["EncryptionCertStoreType"];
            string subject = (string)_properties["EncryptionCertSubject"];
            string store = (string)_properties["EncryptionCert"];
            string password;
            Certificate certificate;
            if (store == null)
            {
                certificate = null;
            }
            else
            {
                password = (string)_properties["EncryptionCertPassword"];
                certificate = CreateCertificate(storeType, store, password, subject);
            }
            return certificate;
        }

        /// <summary>
        /// Each boolean setter stores "true" or "false" text through BoolToString, the same form
        /// SavePartnerProfile uses for its defaults.
        /// </summary>
        public void SetOptionSign(bool value)
        {
            _properties["OptionSign"] = BoolToString(value);
        }

        public void SetOptionEncrypt(bool value)
        {
            _properties["OptionEncrypt"] = BoolToString(value);
        }

        public void SetOptionCompress(bool value)
        {
            _properties["OptionCompress"] = BoolToString(value);
        }

        public void SetRequireSign(bool value)
        {
            _properties["RequireSign"] = BoolToString(value);
        }

        public void SetRequestMdn(bool value)
        {
            _properties["RequestMDN"] = BoolToString(value);
        }

        public void SetRequireEncrypt(bool value)
        {
            _properties["RequireEncrypt"] = BoolToString(value);
        }

        public void SetRequestMdnSigned(bool value)
        {
            _properties["RequestMDNSigned"] = BoolToString(value);
        }

        public void SetRequestMdnSynchronous(bool value)
        {
            _properties["RequestMDNSynchronous"] = BoolToString(value);
        }

        /// <summary>
        /// Loads the named profile and lets the listener see the partner directory list first.
        /// </summary>
        public void OpenPartner(string partner)
        {
            OpenProfile(partner, true);
        }

        /// <summary>
        /// Path is set before the data-directory check, so it changes even when the save fails with
        /// 602. A partner save also writes Organization into the table.
        /// </summary>
        public void SavePartner(string partner)
        {
            Path = partner;
            if (_dataDirectory == null || _dataDirectory.Length == 0)
            {
                throw new ConnectorException2(602, "This operation requires data directory to be set.");
            }
            if (CertificateCodec.EqualsIgnoreCase(partner, "self"))
            {
                SaveSelfProfile();
            }
            else
            {
                SavePartnerProfile(partner);
            }
        }

        /// <summary>
        /// Path is cleared first. For "self", me.cfg is overwritten empty; for a partner, its whole
        /// directory is deleted when partner.cfg is present. The table ends up empty in both cases.
        /// </summary>
        public void SelectPartner(string partner)
        {
            Path = "";
            if (_dataDirectory == null || _dataDirectory.Length == 0)
            {
                throw new ConnectorException2(602, "This operation requires data directory to be set.");
            }
            if (CertificateCodec.EqualsIgnoreCase(partner, "self"))
            {
                ResetSelfProfile();
            }
            else
            {
                DeletePartnerDirectory(partner);
            }
        }

        /// <summary>
        /// Treats every entry of the data directory for which IsHidden holds as a partner. Each one
        /// is loaded without notification and reported through OptionPair when its Organization
        /// equals the unescaped directory name, ignoring case. Entries that fail to load are
        /// skipped silently.
        /// </summary>
        public void ImportAllPartners()
        {
            // Remembered so the previously open profile can be reloaded at the end, since each
            // OpenProfile here replaces the table and Path.
            string currentPartner = Path;
            SafeFile dataDirectory;
            int index;
            string[] entries;
            string organization;

            if (_dataDirectory == null || _dataDirectory.Length == 0)
            {
                throw new ConnectorException2(602, "This operation requires data directory to be set.");
            }
            dataDirectory = new SafeFile(_dataDirectory);
            try
            {
                if (dataDirectory.IsHidden())
                {
                    entries = dataDirectory.GetNormalizedSegments() as string[];
                    if (entries != null)
                    {
                        index = 0;
                        while (index < entries.Length)
                        {
                            try
                            {
                                SafeFile entry = new SafeFile(dataDirectory.FullName(), entries[index]);
                                if (entry.IsHidden())
                                {
                                    OpenProfile(UnescapeDirectoryName(entries[index]), false);
                                    organization = GetOrganization();
                                    if (_optionSetter != null && CertificateCodec.EqualsIgnoreCase(organization, UnescapeDirectoryName(entries[index])))
                                    {
                                        _optionSetter.OptionPair(GetOrganization(), GetUrl());
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            index++;
                        }
                    }
                }
                else
                {
                    throw new ConnectorException2(601, "Cannot access data directory.");
                }
            }
            finally
            {
                // Reopening reads the saved file again, so unsaved edits to the previous profile
                // are lost. With no previous profile, the last partner scanned stays loaded.
                if (currentPartner != null && currentPartner != "")
                {
                    OpenProfile(currentPartner, false);
                }
            }
        }

        public string GetOption(string name)
        {
            return (string)_properties[name];
        }

        /// <summary>
        /// A null value is stored too, and BuildProfileXml then writes it as an empty element.
        /// </summary>
        public void SetOption(string name, string value)
        {
            _properties[name] = value;
        }

        /// <summary>
        /// Sends every property to the listener through OptionValue, in Hashtable order. Nothing
        /// happens without a listener.
        /// </summary>
        public void PushOptionsToListener()
        {
            if (_optionSetter != null)
            {
                IEnumerator keys = _properties.Keys.GetEnumerator();
                while (keys.MoveNext())
                {
                    string key = (string)keys.Current;
                    string value = (string)_properties[key];
                    _optionSetter.OptionValue(key, value);
                }
            }
        }

        /// <summary>
        /// Called by the constructor and available for reuse. It returns the parser, data
        /// directory, Path, directory creation flag and table to their starting values.
        /// </summary>
        public void ResetState()
        {
            this._parser.Restart();
            this._parser.SetDomMode(true);
            _dataDirectory = "";
            Path = "";
            _createDirectories = true;
            _properties.Clear();
        }

        /// <summary>
        /// The ITransferWriter streaming callbacks have empty bodies; profile data is read from the
        /// parser's DOM in LoadProfile instead.
        /// </summary>
        public void TransferBytes(byte[] data)
        {
        }

        public void TransferText(string text)
        {
        }

        public void TransferRecord(string first, string second, string third, bool flag)
        {
        }

        public void TransferLabel(string label)
        {
        }

        /// <summary>
        /// Parser and base-class errors are passed to the listener's OptionIndexed with their code,
        /// and dropped when there is no listener.
        /// </summary>
        public override void OnError(int code, string message)
        {
            if (_optionSetter != null)
            {
                _optionSetter.OptionIndexed(code, message);
            }
        }

        public void TransferList(string name, string[] values)
        {
        }

        public void TransferName(string name)
        {
        }

        public void TransferValue(string value)
        {
        }

        public void TransferTag(string tag)
        {
        }

        public void TransferPair(string name, string value)
        {
        }

        public void TransferFlagged(string first, string second, string third, bool flag)
        {
        }

        public void TransferKey(string name, string value)
        {
        }
    }
}
