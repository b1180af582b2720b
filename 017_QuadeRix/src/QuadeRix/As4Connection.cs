namespace QuadeRix
{
    /// <summary>
    /// Wraps one AS4Server and exposes its settings, lists and actions as flat getters and setters.
    /// Setters and actions turn a ConnectionException into an MelmeTroErrorException. Most getters
    /// and list helpers leave exceptions unwrapped.
    /// </summary>
    internal class As4Connection: ConnectionBase, System.IDisposable
    {
        /// <summary>
        /// Public mode and status codes. Nothing in this class reads them, so their meaning is set
        /// by the callers that use them.
        /// </summary>
        public const int ModeDefault = 0;
        public const int ModeEnabled = 1;
        public const int StatusOk = 0;
        public const int StatusFailed = 1;
        public const int StatusPending = 2;
        /// <summary>
        /// Builds a connection with no listener. Every On... forwarder is a no-op until SetHandler
        /// supplies one.
        /// </summary>
        public As4Connection() : this((IEventSink)null)
        {
        }
        private AS4Server server = null;
        private IEventSink eventSink = null;
        /// <summary>
        /// The sink is stored before the server is built, so events raised while the server is
        /// being built can already reach it.
        /// </summary>
        public As4Connection(IEventSink sink)
        {
            eventSink = sink;
            // The defaults below are applied in order. A ConnectionException from any of them is
            // swallowed, so the steps after the failing one are skipped. The object is still
            // returned, but later calls see whatever the server had at that point.
            try
            {
                // The connection is passed twice, which makes it both of the two collaborators the
                // server constructor takes.
                server = new AS4Server(this, this);
                server.SetAgreementRef("");
                server.SetAgreementType("");
                server.SetConversationId("");
                // This is the only non-empty default apart from the two URIs and the digest name
                // below. GetDefaultValue reads it back through a different call.
                server.SetEncryptionAlgorithm("3DES");
                server.SetOriginalMessageId("");
                server.SetLogDirectory("");
                server.SetMpc("");
                server.SetProfile(0);
                server.SetProcessingMode(0);
                server.SetPayload("");
                // These standard ebMS AS4 service and action URIs are the starting values for
                // PayloadLabel and PayloadSource. Any setter can replace them.
                server.SetService("http://docs.oasis-open.org/ebxml-msg/as4/200902/service");
                server.SetAction("http://docs.oasis-open.org/ebxml-msg/as4/200902/action");
                server.SetServiceType("");
                // Starting value for PayloadMode.
                server.SetSigningAlgorithm("sha256");
            }
            catch(ConnectionException)
            {
            }
        }
        /// <summary>
        /// Safe to call more than once. The field is cleared after the first dispose, so later
        /// calls skip the server. Any other member called after Dispose fails with a
        /// NullReferenceException, which is not wrapped.
        /// </summary>
        public void Dispose()
        {
            bool isNull = server == null;
            if (!isNull)
            {
                server.Dispose();
                server = null;
            }
        }
        /// <summary>
        /// Replaces the listener, or removes it when given null. There is no lock, so an event
        /// already being forwarded may still reach the old sink.
        /// </summary>
        public void SetHandler(IEventSink sink)
        {
            eventSink = sink;
        }
        /// <summary>
        /// Getters like this one pass exceptions through as they are. Only the setters convert
        /// ConnectionException.
        /// </summary>
        public string GetSessionName()
        {
            string value = server.GetAgreementRef();
            return value;
        }
        public void SetSessionName(string value)
        {
            try
            {
                server.SetAgreementRef(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Installs a fresh, empty PartyInfo instead of clearing the current one. Objects fetched
        /// earlier through GetConnectionParty no longer affect the server.
        /// </summary>
        public void ResetConnection()
        {
            try
            {
                server.SetFromParty(new PartyInfo());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Replaces the connection party as a whole; it does not append to it. The three-argument
        /// overload below also sets a role.
        /// </summary>
        public void AddConnection(string id, string type)
        {
            try
            {
                server.SetFromParty(new PartyInfo(id, type));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddConnectionWithOptions(string id, string type, string role)
        {
            try
            {
                server.SetFromParty(new PartyInfo(id, type, role));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Alias, Password and KeyAlgorithm are views over the current connection party's id, type
        /// and role. Once Reset or Add has swapped that party, they read and write the new one.
        /// </summary>
        public string GetAlias()
        {
            string value = server.GetFromParty().GetLookupText();
            return value;
        }
        public void SetAlias(string value)
        {
            try
            {
                server.GetFromParty().SetPartyId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPassword()
        {
            string value = server.GetFromParty().GetDotNetLabelText();
            return value;
        }
        public void SetPassword(string value)
        {
            try
            {
                server.GetFromParty().SetPartyType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetKeyAlgorithm()
        {
            string value = server.GetFromParty().GetFrameworkLabel();
            return value;
        }
        public void SetKeyAlgorithm(string value)
        {
            try
            {
                server.GetFromParty().SetRole(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Same replacement rule as ResetConnection, applied to the certificate party.
        /// </summary>
        public void ResetCertificate()
        {
            try
            {
                server.SetToParty(new PartyInfo());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificate(string id, string type)
        {
            try
            {
                server.SetToParty(new PartyInfo(id, type));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateWithOptions(string id, string type, string role)
        {
            try
            {
                server.SetToParty(new PartyInfo(id, type, role));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// CertificatePath, CertificateData and CertificateThumbprint map to the certificate
        /// party's id, type and role, in the same way Alias, Password and KeyAlgorithm do for the
        /// connection party.
        /// </summary>
        public string GetCertificatePath()
        {
            string value = server.GetToParty().GetLookupText();
            return value;
        }
        public void SetCertificatePath(string value)
        {
            try
            {
                server.GetToParty().SetPartyId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateData()
        {
            string value = server.GetToParty().GetDotNetLabelText();
            return value;
        }
        public void SetCertificateData(string value)
        {
            try
            {
                server.GetToParty().SetPartyType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateThumbprint()
        {
            string value = server.GetToParty().GetFrameworkLabel();
            return value;
        }
        public void SetCertificateThumbprint(string value)
        {
            try
            {
                server.GetToParty().SetRole(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateSubject()
        {
            string value = server.GetAgreementType();
            return value;
        }
        public void SetCertificateSubject(string value)
        {
            try
            {
                server.SetAgreementType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Replaces the signing certificate record with an empty one. The EncryptionKey,
        /// SigningKey, Endpoint and Protocol accessors below all read the record installed here.
        /// </summary>
        public void ResetSigningCertificate()
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddSigningCertificate(string subject)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// A null array is passed on as null. A non-null array goes through SinkBase.CloneObject
        /// before the record is built. The same null check appears in every byte[] setter in this
        /// class.
        /// </summary>
        public void AddSigningCertificateBytes(byte[] data)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 874, 'ͧ') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// storeType uses the store codes listed in GetProtocolTypeName. For example, 2 means
        /// PFXFILE, so store is then taken as a file path.
        /// </summary>
        public void AddCertificateEntry(int storeType, string store, string password, string subject)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryBytes(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 826, '̷') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryData(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 626, 'ɿ') : null, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryFull(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                server.SetSignerCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 149, '\u0098') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 296, 'ĥ') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// EncryptionKey, SigningKey, Endpoint* and Protocol* all work on the single record
        /// returned by GetSignerCertificate. A getter and a setter that share a name can still
        /// touch different fields: SetSigningKey writes enhanced key usage, while GetSigningKey
        /// reads valid-to text.
        /// </summary>
        public string GetEncryptionKey()
        {
            string value = server.GetSignerCertificate().GetValidFromText();
            return value;
        }
        public byte[] GetEncryptionKeyBytes()
        {
            byte[] value = server.GetSignerCertificate().GetExportData();
            return value;
        }
        public void SetEncryptionKeyBytes(byte[] data)
        {
            try
            {
                server.GetSignerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 455, 'Ǌ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// SliceBytes receives the raw array and range, with no null check here, so the handling of
        /// a null array or an out-of-range offset and length is up to SliceBytes.
        /// </summary>
        public void SetEncryptionKeySegment(byte[] data, int offset, int length)
        {
            try
            {
                server.GetSignerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Text goes through EncodingHelper.EncodeDefault before loading, so the same text can give
        /// different bytes under a different encoding.
        /// </summary>
        public void SetEncryptionKeyText(string value)
        {
            try
            {
                server.GetSignerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSigningKey()
        {
            string value = server.GetSignerCertificate().GetValidToText();
            return value;
        }
        public string GetSigningAlgorithm()
        {
            string value = server.GetSignerCertificate().GetEnhancedKeyUsage();
            return value;
        }
        public void SetSigningKey(string value)
        {
            try
            {
                server.GetSignerCertificate().SetEnhancedKeyUsage(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSigningKeyText()
        {
            string value = server.GetSignerCertificate().GetSshPublicKey();
            return value;
        }
        public string GetEndpointName()
        {
            string value = server.GetSignerCertificate().GetSerialNumber();
            return value;
        }
        public string GetEndpointUrl()
        {
            string value = server.GetSignerCertificate().GetTextData();
            return value;
        }
        public bool IsEndpointEnabled()
        {
            bool value = server.GetSignerCertificate().HasPrivateKey();
            return value;
        }
        public string GetEndpointAddress()
        {
            string value = server.GetSignerCertificate().GetKeyContainer();
            return value;
        }
        public string GetEndpointPath()
        {
            string value = server.GetSignerCertificate().GetCharData();
            return value;
        }
        public string GetEndpointFilter()
        {
            string value = server.GetSignerCertificate().GetKeyAlgorithmName();
            return value;
        }
        public void SetEndpointFilter(string value)
        {
            try
            {
                server.GetSignerCertificate().SetKeyAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetEndpointTimeout()
        {
            int value = server.GetSignerCertificate().GetVersion();
            return value;
        }
        public string GetEndpointHost()
        {
            string value = server.GetSignerCertificate().GetFriendlyName();
            return value;
        }
        public string GetEndpointPort()
        {
            string value = server.GetSignerCertificate().GetSubjectSummary();
            return value;
        }
        public byte[] GetEndpointPayload()
        {
            byte[] value = server.GetSignerCertificate().GetStoreBytes();
            return value;
        }
        public void SetEndpointPayload(byte[] data)
        {
            try
            {
                server.GetSignerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 415, 'ƒ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEndpointPayloadSegment(byte[] data, int offset, int length)
        {
            try
            {
                server.GetSignerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEndpointPayloadText(string value)
        {
            try
            {
                server.GetSignerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEndpointMode()
        {
            string value = server.GetSignerCertificate().GetDotNetLabelText();
            return value;
        }
        public void SetEndpointMode(string value)
        {
            try
            {
                server.GetSignerCertificate().SetStorePath(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Returns the numeric store type. GetProtocolTypeName turns it into a name.
        /// </summary>
        public int GetProtocolType()
        {
            int value = server.GetSignerCertificate().GetStoreType();
            return value;
        }
        /// <summary>
        /// Maps store codes 0 to 17 to names. This list must stay in step with the dictionary in
        /// SetProtocolTypeName and with the two other copies for the payload and entry
        /// certificates. Any other code raises a ConnectionException, which the catch below
        /// rewraps.
        /// </summary>
        public string GetProtocolTypeName()
        {
            try
            {
                int value = GetProtocolType();
                switch(value)
                {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 657, 753));
                }
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetProtocolType(int value)
        {
            try
            {
                server.GetSignerCertificate().SetStoreType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Reverse of GetProtocolTypeName. Null is rejected first, and the text is normalised
        /// before lookup, so spelling is governed by EnumParser.Normalize. A name that is not in
        /// the table also throws.
        /// </summary>
        public void SetProtocolTypeName(string value)
        {
            try
            {
                bool notNull = !(value == null);
                if (!notNull)
                {
                    throw new ConnectionException("The Enum string value can\u0027t be null.");
                }
                object normalized = QuadeRix.EnumParser.Normalize<string>(value, 541, 532);
                if (normalized != null)
                {
                    // The table is built lazily, on first use, and kept in a shared static. Two
                    // threads racing here may each build one, and the last assignment wins. Both
                    // tables hold the same contents.
                    if (LookupTables.LookupTable085 == null)
                    {
                        // The capacity of 18 equals the number of names. A duplicate Add would
                        // throw ArgumentException, and that exception is not caught here.
                        System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
                        dictionary.Add("USER", 0);
                        dictionary.Add("MACHINE", 1);
                        dictionary.Add("PFXFILE", 2);
                        dictionary.Add("PFXBLOB", 3);
                        dictionary.Add("JKSFILE", 4);
                        dictionary.Add("JKSBLOB", 5);
                        dictionary.Add("PEMKEY_FILE", 6);
                        dictionary.Add("PEMKEY_BLOB", 7);
                        dictionary.Add("PUBLIC_KEY_FILE", 8);
                        dictionary.Add("PUBLIC_KEY_BLOB", 9);
                        dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
                        dictionary.Add("P7BFILE", 11);
                        dictionary.Add("P7BBLOB", 12);
                        dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
                        dictionary.Add("PPKFILE", 14);
                        dictionary.Add("PPKBLOB", 15);
                        dictionary.Add("XMLFILE", 16);
                        dictionary.Add("XMLBLOB", 17);
                        LookupTables.LookupTable085 = dictionary;
                    }
                    int num;
                    if (LookupTables.LookupTable085.TryGetValue((string)normalized, out num))
                    {
                        // Each table value maps to the same code, so this is the same as
                        // SetProtocolType(num) for 0 to 17.
                        switch (num)
                        {
                            case 0:
                                this.SetProtocolType(0);
                                return;
                            case 1:
                                this.SetProtocolType(1);
                                return;
                            case 2:
                                this.SetProtocolType(2);
                                return;
                            case 3:
                                this.SetProtocolType(3);
                                return;
                            case 4:
                                this.SetProtocolType(4);
                                return;
                            case 5:
                                this.SetProtocolType(5);
                                return;
                            case 6:
                                this.SetProtocolType(6);
                                return;
                            case 7:
                                this.SetProtocolType(7);
                                return;
                            case 8:
                                this.SetProtocolType(8);
                                return;
                            case 9:
                                this.SetProtocolType(9);
                                return;
                            case 10:
                                this.SetProtocolType(10);
                                return;
                            case 11:
                                this.SetProtocolType(11);
                                return;
                            case 12:
                                this.SetProtocolType(12);
                                return;
                            case 13:
                                this.SetProtocolType(13);
                                return;
                            case 14:
                                this.SetProtocolType(14);
                                return;
                            case 15:
                                this.SetProtocolType(15);
                                return;
                            case 16:
                                this.SetProtocolType(16);
                                return;
                            case 17:
                                this.SetProtocolType(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \u0027", value, "\u0027 is invalid.", 'ʓ', 'ʘ'));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetProtocolLabel()
        {
            string value = server.GetSignerCertificate().GetSubjectName();
            return value;
        }
        /// <summary>
        /// Loads the certificate by subject and does not just rename it. The other fields read back
        /// afterwards come from whatever the load found.
        /// </summary>
        public void SetProtocolLabel(string value)
        {
            try
            {
                server.GetSignerCertificate().LoadBySubject(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetProtocolValue()
        {
            string value = server.GetSignerCertificate().GetSubjectAltNameText();
            return value;
        }
        public string GetProtocolKey()
        {
            string value = server.GetSignerCertificate().GetThumbprintText();
            return value;
        }
        public string GetProtocolDescription()
        {
            string value = server.GetSignerCertificate().GetIssuerText();
            return value;
        }
        public string GetProtocolNote()
        {
            string value = server.GetSignerCertificate().GetKeyUsageText();
            return value;
        }
        public void SetProtocolNote(string value)
        {
            try
            {
                server.GetSignerCertificate().SetKeyUsageText(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetProtocolRetryCount()
        {
            int value = server.GetSignerCertificate().GetKeyUsageFlags();
            return value;
        }
        /// <summary>
        /// Sets the key usage flags of the signer record.
        /// </summary>
        public void SetSignerKeyUsageFlags(int value)
        {
            try
            {
                server.GetSignerCertificate().SetKeyUsageFlags(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetProtocolTarget()
        {
            string value = server.GetSignerCertificate().GetPrivateKeyName();
            return value;
        }
        public string GetProtocolSource()
        {
            string value = server.GetConversationId();
            return value;
        }
        public void SetProtocolSource(string value)
        {
            try
            {
                server.SetConversationId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Segments are the payload attachments in server.GetPayloads(). Each indexed accessor
        /// below fetches the item by position and casts it to EdiAttachment. A wrong index is
        /// handled by ListItemGetter.GetItem, and a foreign item type fails the cast with an
        /// InvalidCastException, which is not wrapped.
        /// </summary>
        public void RemoveSegmentAt(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ê', '\u008C');
        }
        public void ClearSegments()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(server.GetPayloads(), 'ˊ', 'ʙ');
        }
        public void AddSegment()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetPayloads(), new EdiAttachment(), 666, 767);
        }
        /// <summary>
        /// Adds the attachment to the list directly instead of going through
        /// SessionHandler.CollectState as the other Add methods do.
        /// </summary>
        public void AddSegmentData(byte[] content, string name)
        {
            server.GetPayloads().Add(new EdiAttachment(content != null ? (byte[])SinkBase.CloneObject<System.Array>(content, 280, 'ĕ') : null, name));
        }
        public void AddSegmentPair(string source, string name)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetPayloads(), new EdiAttachment(source, name), 517, 608);
        }
        public int GetSegmentCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(server.GetPayloads(), 166, 'ê');
            return count;
        }
        public byte[] GetSegmentData(int index)
        {
            byte[] value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '\u0014', 37)).GetContent();
            return value;
        }
        /// <summary>
        /// The digest text depends on the session's current signing certificate setting, so
        /// changing that setting changes the result for the same content.
        /// </summary>
        public string GetSegmentHash(int index)
        {
            try
            {
                string value = CodecHelper.GetString(((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ċ', 314)).GetContent(), ((SessionBase)server).GetSigningCertificate());
                return value;
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetSegmentData(int index, byte[] data)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '˲', 707)).SetContent(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 403, 'ƞ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetSegmentDataRange(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ă', 307)).SetContent(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetSegmentText(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '̂', 819)).SetContent(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentName(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ʹ', 837)).GetDotNetLabelText();
            return value;
        }
        public void SetSegmentName(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ͩ', 856)).SetContentType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentValue(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'σ', 1010)).GetRawValue();
            return value;
        }
        public void SetSegmentValue(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Έ', 953)).ParseHeaderValue(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// The stored header object is cast to Stream on read.
        /// </summary>
        public System.IO.Stream GetSegmentStream(int index)
        {
            System.IO.Stream value = (System.IO.Stream)((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '̫', 794)).GetHeader();
            return value;
        }
        /// <summary>
        /// Only a StreamWrapper is accepted. Any other Stream fails the cast before the try, so the
        /// caller sees an InvalidCastException and not an MelmeTroErrorException.
        /// </summary>
        public void SetSegmentStream(int index, System.IO.Stream stream)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '±', 128)).SetHeader((StreamWrapper)stream);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentLabel(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ī', 283)).GetFileName();
            return value;
        }
        public void SetSegmentLabel(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ƛ', 426)).SetFileName(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public System.IO.Stream GetSegmentReference(int index)
        {
            System.IO.Stream value = (System.IO.Stream)((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '\u001B', 42)).GetSecurity();
            return value;
        }
        /// <summary>
        /// Same StreamWrapper-only rule as SetSegmentStream.
        /// </summary>
        public void SetSegmentReference(int index, System.IO.Stream stream)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ŭ', 348)).SetSecurity((StreamWrapper)stream);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Length and Offset read and write the attachment's property count and index.
        /// SetSegmentLength resizes the property list.
        /// </summary>
        public int GetSegmentLength(int index)
        {
            int value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '΅', 948)).GetPropertyCount();
            return value;
        }
        public void SetSegmentLength(int index, int value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Õ', 228)).ResizeProperties(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetSegmentOffset(int index)
        {
            int value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ŏ', 383)).GetPropertyIndex();
            return value;
        }
        public void SetSegmentOffset(int index, int value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ƛ', 426)).SetPropertyIndex(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentBody(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '˼', 717)).GetPropertyName();
            return value;
        }
        public void SetSegmentBody(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '̒', 803)).SetPropertyName(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentTag(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ƈ', 438)).GetPropertyValue();
            return value;
        }
        public void SetSegmentTag(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ʌ', 701)).SetPropertyValue(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentKind(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '\u0005', 52)).GetDescription();
            return value;
        }
        public void SetSegmentKind(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ɉ', 632)).SetDescription(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentTitle(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, '̀', 817)).GetContentLocation();
            return value;
        }
        public void SetSegmentTitle(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ȗ', 551)).SetContentLocation(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetSegmentNote(int index)
        {
            string value = ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'Ɯ', 429)).GetSubject();
            return value;
        }
        public void SetSegmentNote(int index, string value)
        {
            try
            {
                ((EdiAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetPayloads(), index, 'ǭ', 476)).SetSubject(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Reads the header list through the EbmsMessageHandler view of the server. The value it
        /// returns is not necessarily the one SetDefaultValue stored.
        /// </summary>
        public string GetDefaultValue()
        {
            string value = ((EbmsMessageHandler)server).GetHeaderList();
            return value;
        }
        public void SetDefaultValue(string value)
        {
            try
            {
                server.SetEncryptionAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Items are the error details in server.GetErrors(), and the indexed accessors cast them to
        /// ErrorDetail. The same index and cast rules as for segments apply.
        /// </summary>
        public void RemoveItemAt(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(server.GetErrors(), index, 'ƿ', 'ǹ');
        }
        public void ClearItems()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(server.GetErrors(), 'Ϫ', 'ι');
        }
        public void AddItem()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetErrors(), new ErrorDetail(), 467, 438);
        }
        /// <summary>
        /// severity is stored as given; nothing here checks its range.
        /// </summary>
        public void AddItemPair(string errorCode, int severity)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetErrors(), new ErrorDetail(errorCode, severity), 947, 982);
        }
        public void AddItemDetailed(string errorCode, int severity, string shortDescription, string description)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetErrors(), new ErrorDetail(errorCode, severity, shortDescription, description), 179, 214);
        }
        public int GetItemCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(server.GetErrors(), 614, 'Ȫ');
            return count;
        }
        public string GetItemName(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'λ', 906)).GetCategory();
            return value;
        }
        public void SetItemName(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'Ļ', 266)).SetCategory(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// GetItemBody and SetItemBody use different fields: the getter reads GetOsMajorVersion and
        /// the setter writes the error code.
        /// </summary>
        public string GetItemBody(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'ˉ', 760)).GetOsMajorVersion();
            return value;
        }
        public void SetItemBody(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'g', 86)).SetErrorCode(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetItemValue(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'υ', 1012)).GetDescription();
            return value;
        }
        public void SetItemValue(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, '̉', 824)).SetDescription(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetItemTag(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'Ò', 227)).GetOrigin();
            return value;
        }
        public void SetItemTag(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'Ɵ', 430)).SetOrigin(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetItemKind(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'ʜ', 685)).GetProtocol();
            return value;
        }
        public void SetItemKind(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'î', 223)).SetProtocol(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetItemTitle(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'ŧ', 342)).GetReference();
            return value;
        }
        public void SetItemTitle(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'x', 73)).SetReference(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetItemOrder(int index)
        {
            int value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'ɸ', 585)).GetSeverity();
            return value;
        }
        public void SetItemOrder(int index, int value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, '̞', 815)).SetSeverity(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetItemNote(int index)
        {
            string value = ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, '̔', 805)).GetShortDescription();
            return value;
        }
        public void SetItemNote(int index, string value)
        {
            try
            {
                ((ErrorDetail)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetErrors(), index, 'ǅ', 500)).SetShortDescription(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetTargetName()
        {
            string value = server.GetOriginalMessageId();
            return value;
        }
        public void SetTargetName(string value)
        {
            try
            {
                server.SetOriginalMessageId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Reads the action of the received message info, which is separate from the TargetName
        /// setting.
        /// </summary>
        public string GetTargetPath()
        {
            string value = server.GetMessageInfo().GetAction();
            return value;
        }
        public string GetTargetValue()
        {
            string value = server.GetMessageInfo().GetOsMajorVersion();
            return value;
        }
        public string GetTargetText()
        {
            string value = server.GetResponseFileName();
            return value;
        }
        public void SetTargetKey(string value)
        {
            try
            {
                server.SetLogDirectory(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetTargetKey()
        {
            string value = server.GetLogFilename();
            return value;
        }
        public string GetTargetMode()
        {
            string value = server.GetMessageId();
            return value;
        }
        public void SetTargetMode(string value)
        {
            try
            {
                server.SetMessageId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Tags are the message properties in server.GetMessageProperties(). The indexed accessors cast them to
        /// MessageProperty.
        /// </summary>
        public void RemoveTagAt(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'Ώ', 'ω');
        }
        public void ClearTags()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(server.GetMessageProperties(), ':', 'i');
        }
        public void AddTag()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetMessageProperties(), new MessageProperty(), 425, 460);
        }
        public void AddTagPair(string name, string value)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetMessageProperties(), new MessageProperty(name, value), 257, 356);
        }
        public void AddTagDetailed(string name, string value, string propertyNamespace)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetMessageProperties(), new MessageProperty(name, value, propertyNamespace), 900, 993);
        }
        public int GetTagCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(server.GetMessageProperties(), 101, ')');
            return count;
        }
        public string GetTagName(int index)
        {
            string value = ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'ƍ', 444)).GetName();
            return value;
        }
        public void SetTagName(int index, string value)
        {
            try
            {
                ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'ʸ', 649)).SetName(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetTagBody(int index)
        {
            string value = ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, '\u0002', 51)).GetNamespace();
            return value;
        }
        public void SetTagBody(int index, string value)
        {
            try
            {
                ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'Ş', 367)).SetNamespace(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetTagValue(int index)
        {
            string value = ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'ǌ', 509)).GetLookupText();
            return value;
        }
        public void SetTagValue(int index, string value)
        {
            try
            {
                ((MessageProperty)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetMessageProperties(), index, 'ǖ', 487)).SetValue(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Calls ReceiveRequest through the EbmsMessageHandler view. The result depends on that
        /// call, so this getter may do more than read a stored value.
        /// </summary>
        public string GetHeaderName()
        {
            string value = ((EbmsMessageHandler)server).ReceiveRequest();
            return value;
        }
        public void SetHeaderName(string value)
        {
            try
            {
                server.SetMpc(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetHeaderValue()
        {
            string value = server.GetOriginalMessage();
            return value;
        }
        /// <summary>
        /// Writes through the EbmsMessageHandler view's SetPayload, while GetHeaderValue reads
        /// server.GetHeaderValue.
        /// </summary>
        public void SetHeaderValue(string value)
        {
            try
            {
                ((EbmsMessageHandler)server).SetPayload(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetHeaderText()
        {
            string value = server.GetPModeId();
            return value;
        }
        public void SetHeaderText(string value)
        {
            try
            {
                server.SetPModeId(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetHeaderMode()
        {
            int value = server.GetProfile();
            return value;
        }
        /// <summary>
        /// Header mode 0 is STANDARD and 1 is ENTSOG. Any other code throws.
        /// </summary>
        public string GetHeaderModeName()
        {
            try
            {
                int value = GetHeaderMode();
                switch(value)
                {
                case 0:
                    return "STANDARD";
                case 1:
                    return "ENTSOG";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 398, 494));
                }
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetHeaderMode(int value)
        {
            try
            {
                server.SetProfile(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Compares the normalised name against each mode in turn. Only the two names map; anything
        /// else, including null, throws.
        /// </summary>
        public void SetHeaderModeName(string value)
        {
            try
            {
                bool notNull = !(value == null);
                if (!notNull)
                {
                    throw new ConnectionException("The Enum string value can\u0027t be null.");
                }
                object normalized = QuadeRix.EnumParser.Normalize<string>(value, 888, 881);
                if (normalized is string)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)normalized, "STANDARD", 'ˠ', '˝'))
                    {
                        this.SetHeaderMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)normalized, "ENTSOG", 'Ŋ', 'ŷ'))
                    {
                        this.SetHeaderMode(1);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \u0027", value, "\u0027 is invalid.", 'ç', 'ì'));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Replaces the service and action record with an empty ServiceAction. GetRecordName and
        /// GetRecordValue then read from it.
        /// </summary>
        public void ResetRecords()
        {
            try
            {
                server.SetReceipt(new ServiceAction());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddRecord(string service, string action)
        {
            try
            {
                server.SetReceipt(new ServiceAction(service, action));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetRecordName()
        {
            string value = server.GetReceipt().GetAction();
            return value;
        }
        public string GetRecordValue()
        {
            string value = server.GetReceipt().GetOsMajorVersion();
            return value;
        }
        public int GetRecordMode()
        {
            int value = server.GetProcessingMode();
            return value;
        }
        /// <summary>
        /// Record mode 0 is SYNC, 1 is ASYNC and 2 is NONE. Other codes throw.
        /// </summary>
        public string GetRecordModeName()
        {
            try
            {
                int value = GetRecordMode();
                switch(value)
                {
                case 0:
                    return "SYNC";
                case 1:
                    return "ASYNC";
                case 2:
                    return "NONE";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 436, 468));
                }
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetRecordMode(int value)
        {
            try
            {
                server.SetProcessingMode(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetRecordModeName(string value)
        {
            try
            {
                bool notNull = !(value == null);
                if (!notNull)
                {
                    throw new ConnectionException("The Enum string value can\u0027t be null.");
                }
                object normalized = QuadeRix.EnumParser.Normalize<string>(value, 443, 434);
                if (normalized is string)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)normalized, "SYNC", 'ɷ', 'Ɋ'))
                    {
                        this.SetRecordMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)normalized, "ASYNC", 'ȶ', 'ȋ'))
                    {
                        this.SetRecordMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)normalized, "NONE", 'Û', 'æ'))
                    {
                        this.SetRecordMode(2);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value \u0027" + value + "\u0027 is invalid.");
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Entries are the CertificateRecord list in server.GetEncryptionCertificates(). Its accessor names mirror
        /// the single-certificate ones, but each takes an index.
        /// </summary>
        public void RemoveEntryAt(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ɛ', 'ǖ');
        }
        public void ClearEntries()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(server.GetEncryptionCertificates(), 'Π', 'ϳ');
        }
        public void AddEntry()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetEncryptionCertificates(), new CertificateRecord(), 576, 549);
        }
        public void AddEntryNamed(string subject)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetEncryptionCertificates(), new CertificateRecord(subject), 999, 898);
        }
        public void AddEntryData(byte[] data)
        {
            server.GetEncryptionCertificates().Add(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 1008, 'Ͻ') : null));
        }
        public void AddEntryDetailed(int storeType, string store, string password, string subject)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetEncryptionCertificates(), new CertificateRecord(storeType, store, password, subject), 791, 882);
        }
        public void AddEntryBytes(int storeType, string store, string password, byte[] encoded)
        {
            server.GetEncryptionCertificates().Add(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 226, 'ï') : null));
        }
        public void AddEntryDataNamed(int storeType, byte[] storeData, string password, string subject)
        {
            server.GetEncryptionCertificates().Add(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 647, 'ʊ') : null, password, subject));
        }
        public void AddEntryDataBytes(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            server.GetEncryptionCertificates().Add(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 926, 'Γ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 638, 'ɳ') : null));
        }
        public int GetEntryCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(server.GetEncryptionCertificates(), 728, 'ʔ');
            return count;
        }
        public string GetEntryName(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '4', 5)).GetValidFromText();
            return value;
        }
        public byte[] GetEntryData(int index)
        {
            byte[] value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ϯ', 990)).GetExportData();
            return value;
        }
        /// <summary>
        /// Like GetSegmentHash, the result depends on the session's signing certificate setting.
        /// </summary>
        public string GetEntryHash(int index)
        {
            try
            {
                string value = CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ũ', 344)).GetExportData(), ((SessionBase)server).GetSigningCertificate());
                return value;
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryData(int index, byte[] data)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ȋ', 571)).LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 945, 'μ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryDataRange(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ˡ', 720)).LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryText(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '͕', 868)).LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryLabel(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'έ', 924)).GetValidToText();
            return value;
        }
        public string GetEntryValue(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '\u0010', 33)).GetEnhancedKeyUsage();
            return value;
        }
        public void SetEntryValue(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'e', 84)).SetEnhancedKeyUsage(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryTitle(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ɧ', 598)).GetSshPublicKey();
            return value;
        }
        public string GetEntryKey(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ļ', 269)).GetSerialNumber();
            return value;
        }
        public string GetEntryIdentifier(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '˻', 714)).GetTextData();
            return value;
        }
        public bool IsEntryEnabled(int index)
        {
            bool value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '\u0011', 32)).HasPrivateKey();
            return value;
        }
        public string GetEntryLocation(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '̪', 795)).GetKeyContainer();
            return value;
        }
        public string GetEntryReference(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ȑ', 545)).GetCharData();
            return value;
        }
        public string GetEntryPath(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ϯ', 990)).GetKeyAlgorithmName();
            return value;
        }
        public void SetEntryPath(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Α', 928)).SetKeyAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetEntryOrder(int index)
        {
            int value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ã', 242)).GetVersion();
            return value;
        }
        public string GetEntryNote(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ū', 346)).GetFriendlyName();
            return value;
        }
        public string GetEntryDescription(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'É', 248)).GetSubjectSummary();
            return value;
        }
        public byte[] GetEntryBytes(int index)
        {
            byte[] value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ι', 904)).GetStoreBytes();
            return value;
        }
        public string GetEntryDigest(int index)
        {
            try
            {
                string value = CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ˣ', 722)).GetStoreBytes(), ((SessionBase)server).GetSigningCertificate());
                return value;
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryBytes(int index, byte[] data)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ʓ', 674)).SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 437, 'Ƹ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryBytesRange(int index, byte[] data, int offset, int length)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ˀ', 753)).SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetEntryBytesText(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ν', 940)).SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryMarker(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'u', 68)).GetDotNetLabelText();
            return value;
        }
        public void SetEntryMarker(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ɶ', 583)).SetStorePath(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetEntryLevel(int index)
        {
            int value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ǖ', 487)).GetStoreType();
            return value;
        }
        public void SetEntryLevel(int index, int value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'Ż', 330)).SetStoreType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryComment(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ǀ', 497)).GetSubjectName();
            return value;
        }
        public void SetEntryComment(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '͎', 895)).LoadBySubject(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryCaption(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '˽', 716)).GetSubjectAltNameText();
            return value;
        }
        public string GetEntryHeading(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ř', 360)).GetThumbprintText();
            return value;
        }
        public string GetEntryCategory(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '\u0382', 947)).GetIssuerText();
            return value;
        }
        public string GetEntryGroup(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ų', 322)).GetKeyUsageText();
            return value;
        }
        public void SetEntryGroup(int index, string value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ͭ', 860)).SetKeyUsageText(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// An overload of the parameterless GetEntryCount. This one returns the key usage flags of
        /// one entry, not the size of the list.
        /// </summary>
        public int GetEntryCount(int index)
        {
            int value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ĵ', 260)).GetKeyUsageFlags();
            return value;
        }
        public void SetEntryCount(int index, int value)
        {
            try
            {
                ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, '˒', 739)).SetKeyUsageFlags(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetEntryDetail(int index)
        {
            string value = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetEncryptionCertificates(), index, 'ɝ', 620)).GetPrivateKeyName();
            return value;
        }
        /// <summary>
        /// The single payload body. It is separate from the list of name and value pairs in
        /// GetHeaderList below.
        /// </summary>
        public byte[] GetPayloadBytes()
        {
            byte[] value = server.GetInputData();
            return value;
        }
        /// <summary>
        /// Unlike most byte[] setters here, the array goes to the server as it is, without the
        /// CloneObject step.
        /// </summary>
        public void SetPayloadBytes(byte[] data)
        {
            try
            {
                server.SetInputData(data);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetPayloadRange(byte[] data, int offset, int length)
        {
            try
            {
                server.SetInputData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetPayloadText(string value)
        {
            try
            {
                server.SetInputData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// The payload list is server.GetHeaderList(), and its items are TextAccumulator2 name and
        /// value pairs.
        /// </summary>
        public void RemovePayloadAt(int index)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(server.GetHeaderList(), index, '˛', 'ʝ');
        }
        public void ClearPayloads()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(server.GetHeaderList(), 'ƨ', 'ǻ');
        }
        public void AddPayload()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetHeaderList(), new TextAccumulator2(), 129, 228);
        }
        public void AddPayloadPair(string name, string value)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(server.GetHeaderList(), new TextAccumulator2(name, value), 879, 778);
        }
        public int GetPayloadCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(server.GetHeaderList(), 695, '˻');
            return count;
        }
        public string GetPayloadName(int index)
        {
            string value = ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetHeaderList(), index, '\u0344', 885)).GetFrameworkLabel();
            return value;
        }
        public void SetPayloadName(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetHeaderList(), index, 'ϕ', 996)).SetText(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadValue(int index)
        {
            string value = ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetHeaderList(), index, 'Å', 244)).GetBuffer();
            return value;
        }
        public void SetPayloadValue(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(server.GetHeaderList(), index, 'Ć', 311)).SetBuffer(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadKey()
        {
            string value = server.GetRawBody();
            return value;
        }
        public void SetPayloadKey(string value)
        {
            try
            {
                server.SetPayload(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadLabel()
        {
            string value = server.GetService();
            return value;
        }
        public void SetPayloadLabel(string value)
        {
            try
            {
                server.SetService(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadStream()
        {
            string value = server.GetAction();
            return value;
        }
        public void SetPayloadSource(string value)
        {
            try
            {
                server.SetAction(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadTarget()
        {
            string value = server.GetServiceType();
            return value;
        }
        public void SetPayloadTarget(string value)
        {
            try
            {
                server.SetServiceType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetPayloadMode()
        {
            string value = server.GetSigningAlgorithm();
            return value;
        }
        public void SetPayloadMode(string value)
        {
            try
            {
                server.SetSigningAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Replaces the payload certificate. The CertificateSerial through CertificateExtension
        /// accessors read this record.
        /// </summary>
        public void ResetPayloadItems()
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItem(string subject)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItemBytes(byte[] data)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 243, 'þ') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItemDetailed(int storeType, string store, string password, string subject)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItemBytesDetailed(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 757, '˸') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItemDataDetailed(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 730, '˗') : null, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddPayloadItemFull(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                server.SetDecryptionCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 274, 'ğ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 527, 'Ȃ') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateSerial()
        {
            string value = server.GetDecryptionCertificate().GetValidFromText();
            return value;
        }
        public byte[] GetCertificateBytes()
        {
            byte[] value = server.GetDecryptionCertificate().GetExportData();
            return value;
        }
        public void SetCertificateBytes(byte[] data)
        {
            try
            {
                server.GetDecryptionCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 123, 'v') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateRange(byte[] data, int offset, int length)
        {
            try
            {
                server.GetDecryptionCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateText(string value)
        {
            try
            {
                server.GetDecryptionCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateIssuer()
        {
            string value = server.GetDecryptionCertificate().GetValidToText();
            return value;
        }
        public string GetCertificateName()
        {
            string value = server.GetDecryptionCertificate().GetEnhancedKeyUsage();
            return value;
        }
        public void SetCertificateName(string value)
        {
            try
            {
                server.GetDecryptionCertificate().SetEnhancedKeyUsage(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateAlias()
        {
            string value = server.GetDecryptionCertificate().GetSshPublicKey();
            return value;
        }
        public string GetCertificateKey()
        {
            string value = server.GetDecryptionCertificate().GetSerialNumber();
            return value;
        }
        public string GetCertificatePassword()
        {
            string value = server.GetDecryptionCertificate().GetTextData();
            return value;
        }
        public bool IsCertificateEnabled()
        {
            bool value = server.GetDecryptionCertificate().HasPrivateKey();
            return value;
        }
        public string GetCertificateStore()
        {
            string value = server.GetDecryptionCertificate().GetKeyContainer();
            return value;
        }
        public string GetCertificateSource()
        {
            string value = server.GetDecryptionCertificate().GetCharData();
            return value;
        }
        public string GetCertificateLocation()
        {
            string value = server.GetDecryptionCertificate().GetKeyAlgorithmName();
            return value;
        }
        public void SetCertificateLocation(string value)
        {
            try
            {
                server.GetDecryptionCertificate().SetKeyAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateFlags()
        {
            int value = server.GetDecryptionCertificate().GetVersion();
            return value;
        }
        public string GetCertificateAlgorithm()
        {
            string value = server.GetDecryptionCertificate().GetFriendlyName();
            return value;
        }
        public string GetCertificateUsage()
        {
            string value = server.GetDecryptionCertificate().GetSubjectSummary();
            return value;
        }
        public byte[] GetCertificateHash()
        {
            byte[] value = server.GetDecryptionCertificate().GetStoreBytes();
            return value;
        }
        public void SetCertificateHash(byte[] data)
        {
            try
            {
                server.GetDecryptionCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 268, 'ā') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateHashRange(byte[] data, int offset, int length)
        {
            try
            {
                server.GetDecryptionCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateHashText(string value)
        {
            try
            {
                server.GetDecryptionCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateSubjectName()
        {
            string value = server.GetDecryptionCertificate().GetDotNetLabelText();
            return value;
        }
        public void SetCertificateSubjectName(string value)
        {
            try
            {
                server.GetDecryptionCertificate().SetStorePath(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateKeyUsage()
        {
            int value = server.GetDecryptionCertificate().GetStoreType();
            return value;
        }
        /// <summary>
        /// A copy of the store type names from GetProtocolTypeName, applied to the payload
        /// certificate.
        /// </summary>
        public string GetCertificateKeyUsageName()
        {
            try
            {
                int value = GetCertificateKeyUsage();
                switch(value)
                {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 726, 694));
                }
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateKeyUsage(int value)
        {
            try
            {
                server.GetDecryptionCertificate().SetStoreType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Uses its own lazy table, LookupTable086, under the same rules as LookupTable085.
        /// </summary>
        public void SetCertificateKeyUsageName(string value)
        {
            try
            {
                bool notNull = !(value == null);
                if (!notNull)
                {
                    throw new ConnectionException("The Enum string value can\u0027t be null.");
                }
                object normalized = QuadeRix.EnumParser.Normalize<string>(value, 93, 84);
                if (normalized != null)
                {
                    if (LookupTables.LookupTable086 == null)
                    {
                        System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
                        dictionary.Add("USER", 0);
                        dictionary.Add("MACHINE", 1);
                        dictionary.Add("PFXFILE", 2);
                        dictionary.Add("PFXBLOB", 3);
                        dictionary.Add("JKSFILE", 4);
                        dictionary.Add("JKSBLOB", 5);
                        dictionary.Add("PEMKEY_FILE", 6);
                        dictionary.Add("PEMKEY_BLOB", 7);
                        dictionary.Add("PUBLIC_KEY_FILE", 8);
                        dictionary.Add("PUBLIC_KEY_BLOB", 9);
                        dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
                        dictionary.Add("P7BFILE", 11);
                        dictionary.Add("P7BBLOB", 12);
                        dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
                        dictionary.Add("PPKFILE", 14);
                        dictionary.Add("PPKBLOB", 15);
                        dictionary.Add("XMLFILE", 16);
                        dictionary.Add("XMLBLOB", 17);
                        LookupTables.LookupTable086 = dictionary;
                    }
                    int num;
                    if (LookupTables.LookupTable086.TryGetValue((string)normalized, out num))
                    {
                        switch (num)
                        {
                            case 0:
                                this.SetCertificateKeyUsage(0);
                                return;
                            case 1:
                                this.SetCertificateKeyUsage(1);
                                return;
                            case 2:
                                this.SetCertificateKeyUsage(2);
                                return;
                            case 3:
                                this.SetCertificateKeyUsage(3);
                                return;
                            case 4:
                                this.SetCertificateKeyUsage(4);
                                return;
                            case 5:
                                this.SetCertificateKeyUsage(5);
                                return;
                            case 6:
                                this.SetCertificateKeyUsage(6);
                                return;
                            case 7:
                                this.SetCertificateKeyUsage(7);
                                return;
                            case 8:
                                this.SetCertificateKeyUsage(8);
                                return;
                            case 9:
                                this.SetCertificateKeyUsage(9);
                                return;
                            case 10:
                                this.SetCertificateKeyUsage(10);
                                return;
                            case 11:
                                this.SetCertificateKeyUsage(11);
                                return;
                            case 12:
                                this.SetCertificateKeyUsage(12);
                                return;
                            case 13:
                                this.SetCertificateKeyUsage(13);
                                return;
                            case 14:
                                this.SetCertificateKeyUsage(14);
                                return;
                            case 15:
                                this.SetCertificateKeyUsage(15);
                                return;
                            case 16:
                                this.SetCertificateKeyUsage(16);
                                return;
                            case 17:
                                this.SetCertificateKeyUsage(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \u0027", value, "\u0027 is invalid.", 'ð', 'û'));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateThumb()
        {
            string value = server.GetDecryptionCertificate().GetSubjectName();
            return value;
        }
        public void SetCertificateThumb(string value)
        {
            try
            {
                server.GetDecryptionCertificate().LoadBySubject(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateDisplay()
        {
            string value = server.GetDecryptionCertificate().GetSubjectAltNameText();
            return value;
        }
        public string GetCertificateSerialNumber()
        {
            string value = server.GetDecryptionCertificate().GetThumbprintText();
            return value;
        }
        public string GetCertificateNotes()
        {
            string value = server.GetDecryptionCertificate().GetIssuerText();
            return value;
        }
        public string GetCertificateRevocation()
        {
            string value = server.GetDecryptionCertificate().GetKeyUsageText();
            return value;
        }
        public void SetCertificateRevocation(string value)
        {
            try
            {
                server.GetDecryptionCertificate().SetKeyUsageText(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateValidity()
        {
            int value = server.GetDecryptionCertificate().GetKeyUsageFlags();
            return value;
        }
        public void SetCertificateValidity(int value)
        {
            try
            {
                server.GetDecryptionCertificate().SetKeyUsageFlags(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateExtension()
        {
            string value = server.GetDecryptionCertificate().GetPrivateKeyName();
            return value;
        }
        /// <summary>
        /// Replaces the certificate entry record. The CertificateEntry* accessors read it.
        /// </summary>
        public void ResetCertificateEntries()
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord());
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryNamed(string subject)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryBytesOnly(byte[] data)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 836, '͉') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryFull2(int storeType, string store, string password, string subject)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryMixed(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 735, '˒') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryDataText(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 310, 'Ļ') : null, password, subject));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void AddCertificateEntryDataFull(int storeType, byte[] storeData, string password, byte[] encoded)
        {
            try
            {
                server.SetRecipientCertificate(new CertificateRecord(storeType, storeData != null ? (byte[])SinkBase.CloneObject<System.Array>(storeData, 570, 'ȷ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 745, 'ˤ') : null));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryName()
        {
            string value = server.GetRecipientCertificate().GetValidFromText();
            return value;
        }
        public byte[] GetCertificateEntryBytes()
        {
            byte[] value = server.GetRecipientCertificate().GetExportData();
            return value;
        }
        public void SetCertificateEntryBytes(byte[] data)
        {
            try
            {
                server.GetRecipientCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 166, '«') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateEntryRange(byte[] data, int offset, int length)
        {
            try
            {
                server.GetRecipientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateEntryText(string value)
        {
            try
            {
                server.GetRecipientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryLabel()
        {
            string value = server.GetRecipientCertificate().GetValidToText();
            return value;
        }
        public string GetCertificateEntryValue()
        {
            string value = server.GetRecipientCertificate().GetEnhancedKeyUsage();
            return value;
        }
        public void SetCertificateEntryValue(string value)
        {
            try
            {
                server.GetRecipientCertificate().SetEnhancedKeyUsage(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryKey()
        {
            string value = server.GetRecipientCertificate().GetSshPublicKey();
            return value;
        }
        public string GetCertificateEntryPassword()
        {
            string value = server.GetRecipientCertificate().GetSerialNumber();
            return value;
        }
        public string GetCertificateEntryStore()
        {
            string value = server.GetRecipientCertificate().GetTextData();
            return value;
        }
        public bool IsCertificateEntryEnabled()
        {
            bool value = server.GetRecipientCertificate().HasPrivateKey();
            return value;
        }
        public string GetCertificateEntryFormat()
        {
            string value = server.GetRecipientCertificate().GetKeyContainer();
            return value;
        }
        public string GetCertificateEntryText()
        {
            string value = server.GetRecipientCertificate().GetCharData();
            return value;
        }
        public string GetCertificateEntryMode()
        {
            string value = server.GetRecipientCertificate().GetKeyAlgorithmName();
            return value;
        }
        public void SetCertificateEntryMode(string value)
        {
            try
            {
                server.GetRecipientCertificate().SetKeyAlgorithm(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateEntryFlags()
        {
            int value = server.GetRecipientCertificate().GetVersion();
            return value;
        }
        public string GetCertificateEntryAlgorithm()
        {
            string value = server.GetRecipientCertificate().GetFriendlyName();
            return value;
        }
        public string GetCertificateEntryUsage()
        {
            string value = server.GetRecipientCertificate().GetSubjectSummary();
            return value;
        }
        public byte[] GetCertificateEntryHash()
        {
            byte[] value = server.GetRecipientCertificate().GetStoreBytes();
            return value;
        }
        public void SetCertificateEntryHash(byte[] data)
        {
            try
            {
                server.GetRecipientCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 493, 'Ǡ') : null);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateEntryHashRange(byte[] data, int offset, int length)
        {
            try
            {
                server.GetRecipientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateEntryHashText(string value)
        {
            try
            {
                server.GetRecipientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryDigest()
        {
            string value = server.GetRecipientCertificate().GetDotNetLabelText();
            return value;
        }
        public void SetCertificateEntryDigest(string value)
        {
            try
            {
                server.GetRecipientCertificate().SetStorePath(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateEntryKeyUsage()
        {
            int value = server.GetRecipientCertificate().GetStoreType();
            return value;
        }
        public string GetCertificateEntryKeyUsageName()
        {
            try
            {
                int value = GetCertificateEntryKeyUsage();
                switch(value)
                {
                case 0:
                    return "USER";
                case 1:
                    return "MACHINE";
                case 2:
                    return "PFXFILE";
                case 3:
                    return "PFXBLOB";
                case 4:
                    return "JKSFILE";
                case 5:
                    return "JKSBLOB";
                case 6:
                    return "PEMKEY_FILE";
                case 7:
                    return "PEMKEY_BLOB";
                case 8:
                    return "PUBLIC_KEY_FILE";
                case 9:
                    return "PUBLIC_KEY_BLOB";
                case 10:
                    return "SSHPUBLIC_KEY_BLOB";
                case 11:
                    return "P7BFILE";
                case 12:
                    return "P7BBLOB";
                case 13:
                    return "SSHPUBLIC_KEY_FILE";
                case 14:
                    return "PPKFILE";
                case 15:
                    return "PPKBLOB";
                case 16:
                    return "XMLFILE";
                case 17:
                    return "XMLBLOB";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 1022, 926));
                }
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void SetCertificateEntryKeyUsage(int value)
        {
            try
            {
                server.GetRecipientCertificate().SetStoreType(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Uses its own lazy table, LookupTable087, under the same rules as the other store type
        /// tables.
        /// </summary>
        public void SetCertificateEntryKeyUsageName(string value)
        {
            try
            {
                bool notNull = !(value == null);
                if (!notNull)
                {
                    throw new ConnectionException("The Enum string value can\u0027t be null.");
                }
                object normalized = QuadeRix.EnumParser.Normalize<string>(value, 689, 696);
                if (normalized != null)
                {
                    if (LookupTables.LookupTable087 == null)
                    {
                        System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
                        dictionary.Add("USER", 0);
                        dictionary.Add("MACHINE", 1);
                        dictionary.Add("PFXFILE", 2);
                        dictionary.Add("PFXBLOB", 3);
                        dictionary.Add("JKSFILE", 4);
                        dictionary.Add("JKSBLOB", 5);
                        dictionary.Add("PEMKEY_FILE", 6);
                        dictionary.Add("PEMKEY_BLOB", 7);
                        dictionary.Add("PUBLIC_KEY_FILE", 8);
                        dictionary.Add("PUBLIC_KEY_BLOB", 9);
                        dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
                        dictionary.Add("P7BFILE", 11);
                        dictionary.Add("P7BBLOB", 12);
                        dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
                        dictionary.Add("PPKFILE", 14);
                        dictionary.Add("PPKBLOB", 15);
                        dictionary.Add("XMLFILE", 16);
                        dictionary.Add("XMLBLOB", 17);
                        LookupTables.LookupTable087 = dictionary;
                    }
                    int num;
                    if (LookupTables.LookupTable087.TryGetValue((string)normalized, out num))
                    {
                        switch (num)
                        {
                            case 0:
                                this.SetCertificateEntryKeyUsage(0);
                                return;
                            case 1:
                                this.SetCertificateEntryKeyUsage(1);
                                return;
                            case 2:
                                this.SetCertificateEntryKeyUsage(2);
                                return;
                            case 3:
                                this.SetCertificateEntryKeyUsage(3);
                                return;
                            case 4:
                                this.SetCertificateEntryKeyUsage(4);
                                return;
                            case 5:
                                this.SetCertificateEntryKeyUsage(5);
                                return;
                            case 6:
                                this.SetCertificateEntryKeyUsage(6);
                                return;
                            case 7:
                                this.SetCertificateEntryKeyUsage(7);
                                return;
                            case 8:
                                this.SetCertificateEntryKeyUsage(8);
                                return;
                            case 9:
                                this.SetCertificateEntryKeyUsage(9);
                                return;
                            case 10:
                                this.SetCertificateEntryKeyUsage(10);
                                return;
                            case 11:
                                this.SetCertificateEntryKeyUsage(11);
                                return;
                            case 12:
                                this.SetCertificateEntryKeyUsage(12);
                                return;
                            case 13:
                                this.SetCertificateEntryKeyUsage(13);
                                return;
                            case 14:
                                this.SetCertificateEntryKeyUsage(14);
                                return;
                            case 15:
                                this.SetCertificateEntryKeyUsage(15);
                                return;
                            case 16:
                                this.SetCertificateEntryKeyUsage(16);
                                return;
                            case 17:
                                this.SetCertificateEntryKeyUsage(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value \u0027", value, "\u0027 is invalid.", 'Ψ', 'Σ'));
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryThumb()
        {
            string value = server.GetRecipientCertificate().GetSubjectName();
            return value;
        }
        public void SetCertificateEntryThumb(string value)
        {
            try
            {
                server.GetRecipientCertificate().LoadBySubject(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryDisplay()
        {
            string value = server.GetRecipientCertificate().GetSubjectAltNameText();
            return value;
        }
        public string GetCertificateEntryNotes()
        {
            string value = server.GetRecipientCertificate().GetThumbprintText();
            return value;
        }
        public string GetCertificateEntrySerial()
        {
            string value = server.GetRecipientCertificate().GetIssuerText();
            return value;
        }
        public string GetCertificateEntryRevocation()
        {
            string value = server.GetRecipientCertificate().GetKeyUsageText();
            return value;
        }
        public void SetCertificateEntryRevocation(string value)
        {
            try
            {
                server.GetRecipientCertificate().SetKeyUsageText(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public int GetCertificateEntryValidity()
        {
            int value = server.GetRecipientCertificate().GetKeyUsageFlags();
            return value;
        }
        public void SetCertificateEntryValidity(int value)
        {
            try
            {
                server.GetRecipientCertificate().SetKeyUsageFlags(value);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public string GetCertificateEntryExtension()
        {
            string value = server.GetRecipientCertificate().GetPrivateKeyName();
            return value;
        }
        /// <summary>
        /// Reads a configuration value from the session by name. How unknown names are handled is
        /// up to GetConfigValue.
        /// </summary>
        public string GetCertificateEntryLookup(string name)
        {
            try
            {
                string value = ((SessionBase)server).GetConfigValue(name);
                return value;
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Session actions map one to one onto server calls, and their names differ from the calls
        /// they make. For example, CloseSession calls ReceiveRequest and OpenSession calls
        /// ReadRequest, so check the called method, not the name.
        /// </summary>
        public void ResetSession()
        {
            try
            {
                server.WaitShort();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void ResetSessionState()
        {
            try
            {
                server.Abort();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void CloseSession()
        {
            try
            {
                server.ReceiveRequest();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void OpenSession()
        {
            try
            {
                server.ReadRequest();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void CommitSession()
        {
            try
            {
                server.Reset();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Sends the acknowledgment for the received message.
        /// </summary>
        public void FlushSession()
        {
            try
            {
                server.SendAck();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Sends the reply through SendReplySafely.
        /// </summary>
        public void StartSession()
        {
            try
            {
                server.SendReplySafely();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Only a StreamWrapper is accepted. The cast sits inside the try, but an
        /// InvalidCastException is not a ConnectionException, so it is not rewrapped.
        /// </summary>
        public void LoadSessionStream(System.IO.Stream stream)
        {
            try
            {
                server.SetRequestStream((StreamWrapper)stream);
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        public void EndSession()
        {
            try
            {
                server.FlushResponse();
            }
            catch(ConnectionException ex)
            {
                throw new MelmeTroErrorException(ex);
            }
        }
        /// <summary>
        /// Each On... method forwards one server event to the sink, or does nothing without one.
        /// They are virtual, so a subclass can intercept an event without a sink.
        /// </summary>
        public virtual void OnEntryChanged(int code, string message)
        {
            bool hasSink = eventSink != null;
            if (hasSink)
            {
                eventSink.OnAllocate(code, message);
            }
        }
        public virtual void OnRecordChanged(string name, string value)
        {
            bool hasSink = eventSink != null;
            if (hasSink)
            {
                eventSink.OnNameChanged(name, value);
            }
        }
        public virtual void OnCertificateChanged(string name, string value, string type, string extra)
        {
            bool hasSink = eventSink != null;
            if (hasSink)
            {
                eventSink.OnFieldsWritten(name, value, type, extra);
            }
        }
        public virtual void OnPayloadChanged(string name, string value, string type)
        {
            bool hasSink = eventSink != null;
            if (hasSink)
            {
                eventSink.OnValueSet(name, value, type);
            }
        }
        /// <summary>
        /// The arrays are passed on as they are, so the sink sees the same instances the server
        /// provided.
        /// </summary>
        public virtual void OnSegmentsChanged(string name, string[] values, string type, bool[] flags)
        {
            bool hasSink = eventSink != null;
            if (hasSink)
            {
                eventSink.OnArraysUpdated(name, values, type, flags);
            }
        }
    }
}
