using System;
using System.Collections;
using System.Web;
using System.Xml;
using MelmeTro;

namespace QuadeRix {
    /// <summary>
    /// Reads and writes the global profile, a flat set of name and value pairs kept in an XML file.
    /// When an HTTP context exists, the profile is also cached in application state under the root
    /// element name.
    /// </summary>
    internal sealed class ProfileManager2
    {
        public const string ProfileRootElement = "MelmeTroGlobalProfile";
        private const string ProfileNamespace = "http://www.melmetro.example/ns?Profile/v2/"; public static string RegistryKeyPath = "Software\\MelmeTro\\Profile"; public static string ConfigFileName = "MelmeTro.config";
        private CDataMySqlProvider.ProviderInfo settings;
        private Exception readError;

        public void Execute(RSBContext context){ // Execute
            Apply(context);
            // The response always reloads the profile, so it reflects the state after the commit
            // and cache update.
            RespondWith(context);
        }
        /// <summary>Applies the action of a profile request (rsbProfile's) to the stored profile.</summary>
        public void Apply(RSBContext context){
            string action = context.GetInput("action");
            // "get" skips all changes and just returns the profile. "update" merges inputs into
            // the stored profile, "delete" removes the named keys, and "replace" discards every
            // key not sent. Each case works on the "profile:" inputs with that prefix removed, so
            // "profile:Timeout" becomes the key "Timeout".
            if (!TextHelper2.Matches<string, string>(action, "get", 121, 78)) {
                string[] names = context.GetInputItem().ListAttrs("profile:*");
                if (TextHelper2.Matches<string, string>(action, "update", 330, 381)) {
                    ObjectTable profile = LoadProfile();
                    for (int i = 0; i < names.Length; i++) {
                        string name = names[i];
                        profile.Set(TextCodec.TailOfString(name, EncodeStream.GetStringLength<string>("profile:", 781, 826)), context.GetInput(name));
                    }

                    Commit(profile);
                } else {
                    if (TextHelper2.Matches<string, string>(action, "delete", 435, 388)) {
                        ObjectTable profile = LoadProfile();
                        for (int i = 0; i < names.Length; i++) {
                            string name = names[i];
                            profile.RemoveKey(TextCodec.TailOfString(name, EncodeStream.GetStringLength<string>("profile:", 530, 549)));
                        }

                        Commit(profile);
                    } else {
                        if (TextHelper2.Matches<string, string>(action, "replace", 106, 93)) {
                            // Replace starts from an empty table, so any stored key missing from
                            // the request is lost on commit.
                            ObjectTable profile = new ObjectTable();
                            for (int i = 0; i < names.Length; i++) {
                                string name = names[i];
                                profile.Set(TextCodec.TailOfString(name, EncodeStream.GetStringLength<string>("profile:", 431, 408)), context.GetInput(name));
                            }

                            Commit(profile);
                        } else {
                            // The check above is case-insensitive only if Matches is. Any other
                            // action fails before anything is written.
                            throw new RSBException("rsb:profile", "MelmeTro profile does not support '" + action + "', only get, update, delete, and replace methods are supported.");
                        }
                    }
                }
            }
        }
        public ObjectTable LoadProfile(){ // Get
            ObjectTable profile = null; FileReader reader = null;
            try {
                // The cached copy takes precedence over the file. Once cached, edits made directly
                // to the file are not seen until the cache is replaced.
                if (ContextProvider.GetCurrentContext('5', 'Q') != null) {
                    profile = (ObjectTable)ContextProvider.GetCurrentContext('ʶ', '˒').Application[ProfileRootElement];
                }

                if (profile == null) {
                    profile = new ObjectTable();
                    // A missing or unset config file yields an empty profile rather than an error.
                    bool unavailable = FileUtils.IsNullOrEmpty(settings.Value) || !new FileInfoWrapper(settings.Value).Exists();
                    if (!unavailable) {
                        XmlStreamParser parser = new XmlStreamParser(this, this);
                        parser.SetTreeEnabled(true);
                        reader = new FileReader(settings.Value);
                        ByteBuffer6 content = new ByteBuffer6();
                        byte[] buffer = new byte[4096];
                        int count;
                        while ((count = reader.ReadBuffer(buffer)) > 0) {
                            content.AppendRange(buffer, 0, count);
                        }

                        parser.FeedText(DataCodec.DecodeNullTerminated(content.ToArray()));
                        parser.ValidateXPath("/MelmeTroGlobalProfile/");
                        // Child elements are walked by 1-based position, each time returning to
                        // the root before selecting the next child.
                        for (int i = 1; i <= parser.documentRoot.GetCount(); i++) {
                            parser.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("/MelmeTroGlobalProfile/[", i, "]", 361, 265));
                            object elementName = parser.VL();
                            object elementValue = parser.VR(); profile.Set(TransferEventsBase.EncodeValue<string>(elementName as string, 'E', 94), elementValue as string);
                            parser.ValidateXPath("/MelmeTroGlobalProfile/");
                        }
                    }

                    // An empty profile is never cached, so the file is read again on each call
                    // until it has content.
                    bool skipCache = ContextProvider.GetCurrentContext('ž', 'Ě') == null || profile == null || !(PortOperationBase.CountEntries<Hashtable>(profile, 881, 786) > 0);
                    if (!skipCache) {
                        ContextProvider.GetCurrentContext('X', '<').Application[ProfileRootElement] = profile;
                    }
                }
            } catch (Exception ex) {
                // What was read is still served, but Commit will not write it over the file.
                readError = ex;
            } finally {
                if (reader != null) {
                    try {
                        reader.CloseStream();
                    } catch (Exception) {
                    }
                }
            }

            return profile;
        }
        public string GetValue(string name){ // Get
            // If LoadProfile returned null, this call throws NullReferenceException. A key that is
            // missing gives null.
            ObjectTable profile = LoadProfile(); string value = (string)profile.Get(TransferEventsBase.EncodeValue<string>(name, 'ɣ', 632));
            return value;
        }
        /// <summary>
        /// The config file is placed in the web application root when a file accessor is available.
        /// Otherwise it goes in the given directory, and otherwise it uses the bare name relative
        /// to the working directory.
        /// </summary>
        public ProfileManager2(string directory){
            settings = new CDataMySqlProvider.ProviderInfo();
            settings.Value = null;
            object accessor = ContextFactory.CreateWrapper();
            if (accessor is IFileAccessor) {
                settings.Value = ((IFileAccessor)accessor).MapPath(PathAndCryptoSupport.JoinPaths<string, string>("~/", ConfigFileName, 529, 566));
            } else {
                if (directory != null) {
                    settings.Value = RsbUtilities.CombinePath(directory, ConfigFileName);
                } else {
                    settings.Value = ConfigFileName;
                }
            }
        }
        private void RespondWith(RSBContext context){ // responseSet
            ObjectTable profile = LoadProfile(); ListCursor keys = (ListCursor)profile.KeyList();
            while (keys.HasNext()) {
                string key = (string)keys.Next();
                context.SetOutput(PathAndCryptoSupport.JoinPaths<string, string>("profile:", key, 241, 214), (string)profile.Get(key));
            }

            context.PushItem();
        }
        private void Commit(ObjectTable profile){ // Commit
            if (readError != null) {
                throw new RSBException("rsb:profile", "Could not read the profile in " + ConfigFileName + ". " + ProtocolException.GetMessage(readError));
            }

            ArchiveWriter2 writer = null;
            try {
                if (settings.Value != null) {
                    // The whole file is rewritten from the table. Each key becomes an element name
                    // and each value is XML-escaped, so order and content follow the table and not
                    // the previous file.
                    string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n"; xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "<MelmeTroGlobalProfile xmlns=\"http://www.melmetro.example/ns?Profile/v2/\">\n", 698, 669);
                    ListCursor keys = (ListCursor)profile.KeyList();
                    while (keys.HasNext()) {
                        string key = (string)keys.Next();
                        // A key that is not a valid XML name throws here, before the file is
                        // opened. That aborts the commit and leaves the old file intact.
                        XmlConvert.VerifyName(key);
                        string[] parts = new string[8];
                        parts[0] = xml;
                        parts[1] = "<";
                        parts[2] = key;
                        parts[3] = ">";
                        parts[4] = RsbUtilities.EscapeXml((string)profile.Get(key));
                        parts[5] = "</";
                        parts[6] = key;
                        parts[7] = ">\n";
                        xml = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 1014, 969);
                    }

                    xml = PathAndCryptoSupport.JoinPaths<string, string>(xml, "</MelmeTroGlobalProfile>", 726, 753);
                    writer = new ArchiveWriter2(settings.Value, false);
                    byte[] data = DataCodec.EncodeDefaultAlt(xml);
                    writer.WriteFrom(data, 0, data.Length);
                    // The cache is dropped only after the bytes are written, so the next read
                    // loads the file again, with its keys lowercased.
                    if (ContextProvider.GetCurrentContext('\u0096', 'ò') != null) {
                        ContextProvider.GetCurrentContext('Ȃ', 'ɦ').Application.Remove(ProfileRootElement);
                    }
                }
            } catch (Exception ex) {
                // Every failure, including an invalid key name, is rethrown as a profile error
                // that names only the config file, not its full path.
                throw new RSBException("rsb:profile", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Could not write to the profile in ", ConfigFileName, ". The write failed because of the following error. ", ProtocolException.GetMessage(ex), 'Ȼ', 543));
            } finally {
                if (writer != null) {
                    try {
                        writer.CloseStream();
                    } catch (Exception) {
                    }
                }
            }
        }
    }
}
