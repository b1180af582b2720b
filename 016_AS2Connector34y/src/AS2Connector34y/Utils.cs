/*
 * Holds three things: per-connection cipher state, a bounded, lock-guarded cache of token entries
 * keyed by their data bytes, and a settings object that drives certificate store operations.
 * ResponseCache stores CacheEntry objects under the text that DecodeText produces from each
 * entry's data, and Find looks them up the same way, dropping entries that fail the lifetime
 * check. CertificateExportSettings keeps its options in its own fields and in a shared
 * ProcessingState, and ApplyConfig reads and writes them by name. OpenStore picks a store class
 * from state.depth, and the listing and chain methods collect text in state.writer while also
 * forwarding it to an optional IDataSink owner.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    /// <summary>
    /// Cipher state of a single connection.
    /// </summary>
    internal sealed class ConnectionState
    {
        /// <summary>
        /// The negotiated cipher suite.
        /// </summary>
        public CipherSuite Session;

        /// <summary>
        /// Selects the cipher suite by its code.
        /// </summary>
        /// <param name="value"></param>
        public void InitSession(int value)
        {
            // FindSuite maps the code to a suite. WriteBytes and WriteBlocks later act on whatever
            // ends up in Session, so this method or AssignSession must run before them.
            Session = CipherSuite.FindSuite(value);
        }

        /// <summary>
        /// Sets a copy of the given cipher suite.
        /// </summary>
        /// <param name="value"></param>
        public void AssignSession(CipherSuite value)
        {
            // Session receives the result of value.Clone() rather than value itself, so later key
            // calls act on that result.
            Session = value.Clone();
        }

        public int GetTimestamp()
        {
            // The value lives in a CSystemTime.IntHolder field, so both the getter and the setter
            // go through its Value property.
            return timestamp.Value;
        }

        public void SetTimestamp(int value)
        {
            timestamp.Value = value;
        }

        /// <summary>
        /// Starts false. Only Reset sets it, and nothing in this class sets it back to false.
        /// </summary>
        private bool ready = false;

        public void Reset()
        {
            // Marks the state ready and restarts the counter, so the next NextCounter call returns
            // 0.
            ready = true;
            counter = 0;
        }

        public bool IsReady()
        {
            return ready;
        }

        private long counter = 0;
        private CSystemTime.IntHolder timestamp = new CSystemTime.IntHolder();

        public long NextCounter()
        {
            // Post-increment: returns the value from before adding one, so successive calls after
            // Reset yield 0, 1, 2 and so on.
            long num = counter;
            counter = num + 1L;
            return num;
        }

        public void WriteBytes(byte[] value)
        {
            // Session must already be set by InitSession or AssignSession, because the bytes go
            // straight to the suite.
            Session.SetMacKey(value);
        }

        public void WriteBlocks(byte[] k1, byte[] k2)
        {
            Session.SetKeys(k1, k2);
        }
    }

    /// <summary>
    /// A cached entry with a timestamp.
    /// </summary>
    internal sealed class CacheEntry
    {
        /// <summary>
        /// Static and public, so changing it affects the IsExpired check of every entry, including
        /// entries already cached.
        /// </summary>
        public static long ExpirationMs = 36000000L; // 36,000 seconds = 10 hours

        private byte[] data = null;
        private string label = null;

        /// <summary>
        /// The first array is the key material. The second array and the creation time in
        /// milliseconds go into a TokenData, so IsExpired and IsOlderThan can compare timestamps.
        /// </summary>
        public CacheEntry(byte[] authNtlmServer, byte[] authenticateMessage)
        {
            data = authNtlmServer;
            this.arg.TokenBytes = authenticateMessage;
            this.arg.Timestamp = TimeUtilities.UnixTimeMilliseconds();
        }

        private SystemNTLM.TokenData arg = new SystemNTLM.TokenData();

        public byte[] GetData()
        {
            return data;
        }

        public byte[] GetToken()
        {
            // TokenBytes is read back with an as-cast, so a stored value that is not a byte array
            // comes out as null.
            return this.arg.TokenBytes as byte[];
        }

        public void SetLabel(string value)
        {
            label = value;
        }

        public bool MatchesLabel(string category)
        {
            // A null category always yields false, without looking at the stored label.
            return (category != null) &&
                ConnectorBase.AreEqual<string, string>(category, label, 334, '\u0177');
        }

        public string GetText()
        {
            // Produces the same text that Find computes from raw bytes, so this is the entry's key
            // in ResponseCache.
            return DecodeText(this.data);
        }

        public bool IsExpired()
        {
            // Returns false when data is null or empty. Otherwise it returns true while the
            // current time is before Timestamp plus ExpirationMs. For example, an entry created at
            // 1,000 ms returns true until 36,001,000 ms and false from then on. Find and
            // RemoveOldest drop entries for which this returns false.
            return (this.data == null || this.data.Length == 0) ? false : TimeUtilities.UnixTimeMilliseconds() < this.arg.Timestamp + ExpirationMs;
        }

        public bool IsOlderThan(CacheEntry other)
        {
            // A null other counts as newer, so the first entry RemoveOldest visits becomes its
            // starting candidate. Equal timestamps return false, so the entry visited earlier is
            // kept.
            return other == null || this.arg.Timestamp < other.arg.Timestamp;
        }

        public static string DecodeText(byte[] key)
        {
            // The bytes are hex-encoded and the result is converted with DecodeLatin. Store and
            // Find both key the table with this text.
            return CertificateCodec.DecodeLatin(MultiFormatCodec.HexEncodeBytes(key, true));
        }

        public bool MatchesData(byte[] my_ntlm_key2)
        {
            // The length check comes first so the loop never indexes past the end of either array.
            if (my_ntlm_key2.Length != this.data.Length)
            {
                return false;
            }
            else
            {
                // Stops at the first differing byte. Equal lengths with no difference return true,
                // and two empty arrays match.
                for (int i = 0; i < my_ntlm_key2.Length; i++)
                {
                    if (my_ntlm_key2[i] != this.data[i])
                    {
                        return false; // found a mismatch
                    }
                }
                return true; // no mismatch was found
            }
        }
    }

    /// <summary>
    /// Cache of entries keyed by their data.
    /// </summary>
    internal sealed class ResponseCache
    {
        /// <summary>
        /// Maps the key text from CacheEntry.GetText to its CacheEntry. Every access goes through
        /// the lock object held in lockHolder.
        /// </summary>
        private Hashtable entries;
        /// <summary>
        /// Store trims only once the count exceeds this limit, so the table briefly holds 201
        /// entries before RemoveOldest runs.
        /// </summary>
        private int maxEntries = 200;
        private SspiNative.Holder lockHolder;

        public ResponseCache()
        {
            this.lockHolder = new SspiNative.Holder();
            this.entries = new Hashtable();
            object thisLock = new object();
            // A fresh object serves as the lock. It is kept in lockHolder.R and fetched by both
            // Find and Store.
            this.lockHolder.R = thisLock;
            this.maxEntries = 200;
        }

        /// <summary>
        /// Gets the entry for the given data. If not available or expired returns null.
        /// </summary>
        /// <param name="ntlm"></param>
        /// <returns></returns>
        public CacheEntry Find(byte[] ntlm)
        {
            CacheEntry record;
            object sync = this.lockHolder.R;
            // Called before the try and paired with ReleaseMonitor in finally, so the release runs
            // on every exit, including a throw from DecodeText.
            DsaReaderKey.DisposeLocked<object>(sync, 182, 238);
            try
            {
                string key = CacheEntry.DecodeText(ntlm);
                // The as-cast yields null for a missing key.
                record = NetworkHelper.GetItem(this.entries, key) as CacheEntry;
                // An entry whose IsExpired returns false (its window has elapsed or its data is
                // empty) has its key set to null and is not returned.
                if (record != null && record.IsExpired() == false)
                {
                    NetworkHelper.SetItem(this.entries, key, null);
                    record = null; // expired key
                }
            }
            finally
            {
                CipherUtilities.ReleaseMonitor<object>(sync, '\u03F4', 911);
            }

            return record;
        }

        /// <summary>
        /// Removes the expired entries and the oldest entry in the cache. Must be entered with lock.
        /// </summary>
        private void RemoveOldest()
        {
            // Starts null so the first visited entry replaces it through IsOlderThan(null).
            CacheEntry oldestRecord = null;
            IEnumerator it = (IEnumerator)NetworkHelper.GetKeyEnumerator(this.entries);
            SegmentArrayList keysToRemove = new SegmentArrayList();

            while (it.MoveNext())
            {
                string currentKey = (string)it.Current;
                CacheEntry currentRecord = NetworkHelper.GetItem(this.entries, currentKey) as CacheEntry;
                // remove expired records
                if (currentRecord.IsExpired() == false)
                {
                    // Collects the keys of entries whose IsExpired returns false. The numeric
                    // arguments are passed through as given.
                    AdapterInfo.w<object, ArrayList>(keysToRemove, currentKey, 793, 874);
                }
                // Every entry is a candidate for the oldest, whether or not it was just collected
                // for removal.
                if (currentRecord.IsOlderThan(oldestRecord))
                {
                    oldestRecord = currentRecord;
                }
            }

            // it's not necessary to remove the records in above loop because is not allowed to modify collection while enumerating.
            if (oldestRecord != null)
            {
                // The oldest entry is removed by its GetText key, which is the same key Store used
                // for it.
                NetworkHelper.SetItem(this.entries, oldestRecord.GetText(), null);
            }
            for (int i = 0; i < keysToRemove.CountItems(); ++i)
            {
                NetworkHelper.SetItem(this.entries, (string)keysToRemove.Get(i), null);
            }
        }

        /// <summary>
        /// Keys the entry by its data text, so a new entry with the same bytes replaces the old
        /// one. The table is then trimmed.
        /// </summary>
        public void Store(CacheEntry ntlm)
        {
            object sync = this.lockHolder.R;
            DsaReaderKey.DisposeLocked<object>(sync, 1017, 929);
            try
            {
                NetworkHelper.SetItem(this.entries, ntlm.GetText(), ntlm);
                // remove the oldest to keep list small
                if (NetworkHelper.GetCount(this.entries) > this.maxEntries)
                {
                    // RemoveOldest runs while this method holds the lock, as its summary requires.
                    this.RemoveOldest();
                }
            }
            finally
            {
                CipherUtilities.ReleaseMonitor<object>(sync, '\u032B', 848);
            }
        }
    }

    /// <summary>
    /// Settings and operations for certificate stores. ApplyConfig sets options by name. OpenStore
    /// builds a store from state.depth, storeName and state.prefix, and the import, listing and
    /// chain methods use that store. Output text accumulates in state.writer, which each listing
    /// method replaces first, and the same lines also go to state.owner when the container is an
    /// IDataSink.
    /// </summary>
    internal sealed class CertificateExportSettings : ComponentBase
    {
        /// <summary>
        /// Created once in the constructor and reused by both store-listing methods as the
        /// enumeration callback.
        /// </summary>
        private WinSSL.StoreEnumCallbackDelegate storeEnumCallback;
        private SegmentArrayList certificates;
        private int keyLength;
        private int keyType;
        private string comment;
        private string password;
        private string signatureAlgorithm;
        private byte[] storeName;
        private string[] outputFormat;
        /// <summary>
        /// Shared state: reader holds the current certificate, depth selects the store type, and
        /// prefix is passed to store loading. flags holds CertValidityTime, text the provider name,
        /// writer the output buffer, and owner the optional sink.
        /// </summary>
        private LegacyEncryptor.ProcessingState state;

        // Constructors.

        internal CertificateExportSettings(object container, object logStream) : base(logStream)
        {
            this.state = new LegacyEncryptor.ProcessingState();
            this.state.reader = new Certificate();
            this.certificates = new SegmentArrayList();
            // Reported and set through CertKeyLength, and passed to the store on import.
            this.keyLength = 1024;
            this.state.position = 3;
            this.keyType = 0;
            this.state.length = 0;
            this.state.depth = 0;
            // This 365 is the value CertValidityTime reports until it is changed.
            this.state.flags = 365;
            this.comment = "";
            this.state.name = "";
            this.password = "";
            this.signatureAlgorithm = "SHA1";
            this.state.prefix = "";
            this.state.h = "";
            this.state.namespaceUri = "";
            this.state.text = "Microsoft Base Cryptographic Provider v1.0";
            this.state.isEmpty = false;
            this.storeName = CertificateCodec.EncodeDefault("MY");

            this.outputFormat = new string[1] { "" };

            this.state.writer = null;

            this.state.owner = null;
            this.Label = "";

            // Only an IDataSink container becomes the owner. Any other object, including null,
            // leaves owner null, and output then goes only to the writer.
            if (container is IDataSink)
            {
                this.state.owner = (IDataSink)container;
            }

            this.storeEnumCallback = new WinSSL.StoreEnumCallbackDelegate(this.OnStoreEnumerated);
            // Reset runs last, so its values replace several set above: keyType becomes 1,
            // state.length becomes 65537, reader becomes null, and the password is derived from
            // the current time.
            this.Reset();
        }

        // Code.

        internal SegmentArrayList GetCertificates()
        {
            return this.certificates;
        }

        internal Certificate GetBufferSize()
        {
            return this.state.reader;
        }

        internal void SetCertificate(Certificate value)
        {
            this.state.reader = value;
            if (value != null)
            {
                // Only a non-null certificate refreshes the list. SetCertificate(null) clears
                // reader but leaves the previous certificates list in place.
                this.certificates = value.LoadExtensions();
            }
        }

        internal void SetKeyLength(int value)
        {
            // Writes state.depth, the value OpenStore uses to pick the store class and then passes
            // to Load.
            this.state.depth = value;
        }

        internal void SetRawData(byte[] certData)
        {
            // Covers the whole array, starting at index 0.
            this.SetRawData(certData, 0, certData.Length);
        }

        internal void SetRawData(byte[] certData, int index, int count)
        {
            // The slice becomes storeName, replacing the default "MY" that the constructor and
            // Reset assign.
            this.storeName = CertificateCodec.SliceBytes(certData, index, count);
        }

        internal void SetCommentText(string value)
        {
            // state.prefix is passed as the third argument both to store loading and to
            // Certificate creation after an import.
            this.state.prefix = value;
        }

        internal int GetException()
        {
            return this.state.flags;
        }

        internal void SetValidityDays(int value)
        {
            // This is the same field that CertValidityTime reads and writes, and that
            // ImportCertificate passes to the store.
            this.state.flags = value;
        }

        internal int GetBufferSize2()
        {
            return this.keyLength;
        }

        internal void SetBufferSize2(int value)
        {
            this.keyLength = value;
        }

        internal int GetDoubleByteFlag()
        {
            return this.keyType;
        }

        internal void SetKeyType(int value)
        {
            // Only 1 and 2 are accepted. Any other value throws error 202 and keeps the previous
            // value.
            if ((value != 2) && (value != 1))
            {
                throw new ConnectorException2(202, "KeyType must be either 1 or 2.");
            }

            this.keyType = value;
        }

        internal String GetProvider() // CSP.
        {
            return this.state.text;
        }

        internal void SetText(String value) // CSP.
        {
            this.state.text = value;
        }

        internal void SetPassword(string msg)
        {
            if (msg == null)
            {
                // Null is treated as an empty string before the transformation.
                msg = "";
            }

            this.password = CertificateCodec.TransformStringToText(8, msg);
        }

        internal void SetSignatureAlgorithm(string value) // SigAlg.
        {
            // Null becomes empty. The value is passed to the store on import and reported by
            // CertSignatureAlgorithm.
            this.signatureAlgorithm = (value == null) ? "" : value;
        }

        internal string GetSignatureAlgorithm()
        {
            return this.signatureAlgorithm;
        }

        protected internal override string ApplyConfig(IOptionReader name)
        {
            // Each branch matches one option name through name.e. When name.M() is true the branch
            // returns the current value as text. Otherwise it stores the incoming value, and the
            // method returns "". Names not listed here go to the base class.
            if (name.e("CertValidityTime"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", this.GetException(), '\u0018', 60) as string;
                }

                this.SetValidityDays(name.G());
            }
            else if (name.e("CertKeyLength"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", this.GetBufferSize2(), '\u0133', 279) as string;
                }

                this.SetBufferSize2(name.G());
            }
            else if (name.e("CSP"))
            {
                if (name.M())
                {
                    return this.GetProvider();
                }

                this.SetText(name.O());
            }
            else if (name.e("CertKeyType"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", this.GetDoubleByteFlag(), '\u00A4', 128) as string;
                }

                this.SetKeyType(name.G());
            }
            else if (name.e("CertFriendlyName"))
            {
                // There is no setter. Without M(), or without a certificate, the method returns
                // "".
                if (name.M() && this.state.reader != null)
                {
                    return this.state.reader.GetSubjectName();
                }
            }
            else if (name.e("CertificateOutputFormat"))
            {
                if (name.M())
                {
                    return CertificateCodec.JoinWithSeparator(this.outputFormat, "|");
                }
                // Splits on "|". For example, "SSH2PublicKey|64" gives the format followed by the
                // line length that ExportCertificate reads from the second element.
                this.outputFormat = CertificateCodec.SplitValuesWithOptions(name.O(), "|", true);
            }
            else if (name.e("CertComment"))
            {
                if (name.M())
                {
                    return this.comment;
                }
                this.comment = name.O();
            }
            else if (name.e("ImportCertAction"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", this.state.position, '3', 23) as string;
                }

                this.state.position = name.G();
            }
            else if (name.e("CertSignatureAlgorithm"))
            {
                if (name.M())
                {
                    return this.GetSignatureAlgorithm();
                }

                this.SetSignatureAlgorithm(name.O());
            }
            else if (name.e("ReplaceKey"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", this.state.isEmpty, '\u02ED', 713) as string;
                }

                this.state.isEmpty = name.D();
            }
            else if (name.e("KeyFormat"))
            {
                if (name.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", KeyConverter.SerialCounter, '\u0299', 701) as string;
                }

                // KeyConverter.SerialCounter is static, so this setting is not limited to this
                // instance.
                KeyConverter.SerialCounter = name.G();
            }
            else if (name.e("RequestSubjectAltNames"))
            {
                if (name.M())
                {
                    return this.Label;
                }

                this.Label = name.e();
            }
            else if (name.e("CertUsageFlags"))
            {
                if (name.M())
                {
                    return (this.state.reader == null) ? "0" : RandomAccessFile.JoinStrings<object, object>("", this.state.reader.GetKeyUsageFlags(), '\u02A1', 645) as string;
                }

                if (this.state.reader != null)
                {
                    // The previous read-only flag is saved, forced to true during the call, and
                    // restored in finally, so the certificate's mode is unchanged even if the
                    // setter throws.
                    bool wasBound = this.state.reader.IsReadOnly();
                    try
                    {
                        this.state.reader.SetReadOnly(true);
                        this.state.reader.SetKeyUsageFlags(name.G());
                    }
                    finally
                    {
                        this.state.reader.SetReadOnly(wasBound);
                    }
                }
            }
            else if (name.e("CertUsage"))
            {
                if (name.M())
                {
                    return (this.state.reader == null) ? "" : this.state.reader.GetKeyUsages();
                }

                if (this.state.reader != null)
                {
                    // Uses the same save, force and restore pattern as CertUsageFlags.
                    bool wasBound = this.state.reader.IsReadOnly();
                    try
                    {
                        this.state.reader.SetReadOnly(true);
                        this.state.reader.SetKeyUsages(name.O());
                    }
                    finally
                    {
                        this.state.reader.SetReadOnly(wasBound);
                    }
                }
            }
            else if (name.e("SubjectAltNames"))
            {
                if (name.M())
                {
                    return (this.state.reader == null) ? "" : this.state.reader.GetSubjectAltName();
                }

                if (this.state.reader != null)
                {
                    // Uses the same save, force and restore pattern as CertUsageFlags.
                    bool wasBound = this.state.reader.IsReadOnly();
                    try
                    {
                        this.state.reader.SetReadOnly(true);
                        this.state.reader.SetSubjectAltName(name.O());
                    }
                    finally
                    {
                        this.state.reader.SetReadOnly(wasBound);
                    }
                }
            }
            else if (name.e("CertThumbprintSHA256") && name.M())
            {
                // The condition also requires M(), so without it this name falls through to the
                // base class. The returned value comes from GetSerialNumber.
                return (this.state.reader == null) ? "" : this.state.reader.GetSerialNumber();
            }
            else
            {
                return base.ApplyConfig(name);
            }

            // Reached after any setter branch, and after CertFriendlyName when it returns nothing.
            return "";
        }

        internal void ExportCertificate(string pfxFilePath)
        {
            // A current certificate is required. Without one the method throws error 272 before
            // any file is touched.
            if (this.state.reader == null)
            {
                throw new ConnectorException2(272, "A certificate must be specified prior to this operation.");
            }

            // The first element of outputFormat picks the encoding. An empty array counts as "",
            // which exports GetCertificateBytes.
            string certFormat = this.outputFormat.Length > 0 ? this.outputFormat[0] : "";

            byte[] data = null;
            switch (certFormat)
            {
                case "OpenSSHPublicKey":
                case "SSH2PublicKey":
                    PacketBuffer record = new PacketBuffer();
                    // Key algorithm id 1 writes the type name, then the exponent and the modulus,
                    // as blocks. Id 2 writes an empty type name and then four values from the DSA
                    // key. Any other id leaves the record empty.
                    if (this.state.reader.GetKeyAlgorithmId() == 1)
                    {
                        record.WriteBlockString("ssh-rsa");
                        IRsaPublicKey rsaKey = (IRsaPublicKey)this.state.reader.GetPublicKey();
                        record.WriteBlock(rsaKey.PublicExponent().F());
                        record.WriteBlock(rsaKey.Modulus().F());
                    }
                    else if (this.state.reader.GetKeyAlgorithmId() == 2)
                    {
                        record.WriteBlockString("");
                        IDsaPublicKey dsaKey = (IDsaPublicKey)this.state.reader.GetPublicKey();
                        record.WriteBlock(dsaKey.Parameters().q().F());
                        record.WriteBlock(dsaKey.Parameters().R().F());
                        record.WriteBlock(dsaKey.Parameters().f().F());
                        record.WriteBlock(dsaKey.PublicValue().F());
                    }

                    if (MelmeTro.As2connectorOps.DummyClass.CompareStrings<string, string>(certFormat, "SSH2PublicKey", '\u0329', 865))
                    {
                        // Lines are 72 characters unless outputFormat has a second element. For
                        // example, "SSH2PublicKey|64" gives 64.
                        int lineLength = 72;
                        if (this.outputFormat.Length > 1)
                        {
                            lineLength = SignedPartStream.ParseInteger<string>(this.outputFormat[1], 327, '\u0120');
                        }
                        // The record bytes are wrapped under the "SSH2 PUBLIC KEY" header, with
                        // this.comment passed along.
                        data = CertificateCodec.BuildPemBlock(record.ToArray(), "SSH2 PUBLIC KEY", 4, lineLength, this.comment);
                    }
                    else
                    {
                        // One-line form: the type prefix, then the record text (produced by
                        // Inflate and BytesToString) with "\r\n" removed, then the comment after a
                        // space when the comment is non-empty.
                        string out2 = "";
                        if (this.state.reader.GetKeyAlgorithmId() == 1)
                        {
                            out2 = "ssh-rsa ";
                        }
                        else if (this.state.reader.GetKeyAlgorithmId() == 2)
                        {
                            out2 = "ssh-dsa ";
                        }
                        out2 = ContextHelper.JoinStrings<string, string>(out2, MatchReader.JoinOrReplace<string, string, string>(CertificateCodec.BytesToString(CertificateCodec.Inflate(record.ToArray())), "\r\n", "", 592, 529), '\u030B', '\u0342');
                        if (HashDeriveBytes.GetStringLength<string>(this.comment, '\u0285', '\u0296') > 0)
                        {
                            out2 = MatchReader.JoinOrReplace<string, string, string>(out2, " ", this.comment, 797, 861);
                        }
                        data = CertificateCodec.EncodeDefault(out2);
                    }
                    break;

                case "XML":
                    data = this.state.reader.GetPkcs7();
                    break;

                case "P7B":
                    data = this.state.reader.GetPkcs7Chain();
                    break;

                case "PEM":
                case "":
                    data = this.state.reader.GetCertificateBytes();
                    break;

                default:
                    // Unknown formats throw error 202, with the requested format filled into the
                    // message.
                    string str8 = AdapterItem.o<string>("CertificateOutputFormat \"{0}\" not supported.", this.outputFormat, 680, 683) as string;
                    throw new ConnectorException2(202, str8);
            }

            EdiStream file = null;
            try
            {
                // If the constructor throws, file stays null and the catch reports 303. A failure
                // after assignment reports 305. Only ConnectorException2 is translated, and
                // finally closes the writer whenever it was created.
                file = new LocalFileWriter(pfxFilePath);
                ((LocalFileWriter)file).Write(data);
            }
            catch (ConnectorException2)
            {
                if ((file as LocalFileWriter) == null)
                {
                    throw new ConnectorException2(303, "Can't open certificate file.");
                }

                throw new ConnectorException2(305, "Can't read from certificate file.");
            }
            finally
            {
                if ((file as LocalFileWriter) != null)
                {
                    ((LocalFileWriter)file).Close();
                }
            }
        }

        internal void ImportCertificate(string pfxFilePath, int password)
        {
            // The store type comes from state.depth. Reset runs in finally whether or not the
            // import throws.
            ICertificateStore certStore = this.OpenStore();
            try
            {
                // Passes the flags, the reader's charset name when a certificate is set, the
                // certificates list, the provider, the key length and the signature algorithm.
                certStore.ImportCertificate(pfxFilePath, password, this.state.flags, null, (this.state.reader == null) ? null : this.state.reader.GetCharsetName(), this.GetCertificates(), this.state.text, this.keyLength, this.signatureAlgorithm);
            }
            finally
            {
                certStore.Reset();
            }

            // Runs only if the import returned normally. reader then points at a new Certificate
            // built from the store settings and the path.
            this.state.reader = new Certificate(this.state.depth, this.storeName, this.state.prefix, pfxFilePath);
        }

        internal void SetStoreOption(string certPassword, string fileName)
        {
            // Needs a current certificate, because the store comes from reader.
            object nativeStore = this.state.reader.GetStore();
            ((ICertificateStore)nativeStore).RenameCertificate(certPassword, fileName);
        }

        internal void GetText()
        {
            // Restores the defaults that Reset assigns.
            this.Reset();
        }

        private void Reset()
        {
            this.state.namespaceUri = "";
            this.state.length = 65537;
            this.keyType = 1;
            this.SetCertificate(null);
            this.state.depth = 0;
            this.storeName = CertificateCodec.EncodeDefault("MY");
            this.state.prefix = "";
            this.state.h = "";
            this.state.name = "";
            // The default password is built from the current time's tick value, so it changes with
            // the clock on each Reset.
            DateTime now = SSLSockFilter.GetCurrentTime(28, 3);
            this.SetPassword("" + EdiComponent.ComputeTicks(ref now, 529, 593));
        }

        internal string GetCurrentUserStores()
        {
            // A fresh writer is created on each call, so the result holds only this enumeration.
            this.state.writer = new StringWriter();
            if (ComponentBase.UsePlatformSecurityApi)
            {
                // Each store found is reported through OnStoreEnumerated. A false return first
                // throws any pending error, then throws error 279 with the system error text.
                if (!WinSSL.CertEnumSystemStore(65536, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
                {
                    this.ThrowPending();
                    string message = As2Exception.FormatMessage<string, object>("Error enumerating certificate stores: {0}", NSSystem.FormatLastError(), 697, 669);
                    throw new ConnectorException2(279, message);
                }
            }
            else
            {
                // Without the platform API, names are read from the registry under the current
                // user.
                this.ListRegistryStores(Registry.CurrentUser);
            }
            return SmimeMessageBuilder.ConvertToString<object>(this.state.writer, 923, 931);
        }

        internal string GetLocalMachineStores()
        {
            this.state.writer = new StringWriter();
            if (ComponentBase.UsePlatformSecurityApi)
            {
                // Same flow as GetCurrentUserStores, with a different scope flag and the local
                // machine registry root.
                if (!WinSSL.CertEnumSystemStore(131072, IntPtr.Zero, IntPtr.Zero, this.storeEnumCallback))
                {
                    this.ThrowPending();
                    string message = As2Exception.FormatMessage<string, object>("Error enumerating certificate stores: {0}", NSSystem.FormatLastError(), 96, 68);
                    throw new ConnectorException2(279, message);
                }
            }
            else
            {
                this.ListRegistryStores(Registry.LocalMachine);
            }
            return SmimeMessageBuilder.ConvertToString<object>(this.state.writer, 633, 577);
        }

        private void ListRegistryStores(RegistryKey root)
        {
            // Opens the key for Software\Microsoft\SystemCertificates under root. A null result
            // lists nothing and returns normally.
            RegistryKey key = MelmeTro.As2connectorOps.As2ReceiveFile.S<string, RegistryKey>(root, "Software\\Microsoft\\SystemCertificates", 275, 382) as RegistryKey;
            if (key != null)
            {
                string[] names = (string[])NI.R<RegistryKey>(key, 330, '\u0104');
                for (int i = 0; i < names.Length; i++)
                {
                    // Each name has its first letter capitalized before it is written to the owner
                    // and the writer.
                    this.WriteLogLine(CertificateCodec.CapitalizeFirstLetter(names[i]));
                }
            }
        }

        internal string ListStoreContents()
        {
            this.state.writer = new StringWriter();
            ICertificateStore certStore = this.OpenStore();
            try
            {
                // The writer is replaced before the store runs, and Reset runs in finally even if
                // the export throws.
                certStore.ExportChain(this);
            }
            finally
            {
                certStore.Reset();
            }
            return SmimeMessageBuilder.ConvertToString<object>(this.state.writer, 654, 694);
        }

        private ICertificateStore OpenStore()
        {
            ICertificateStore certStore = null;
            // Order matters. Depths 11 and 12 always get a PKCS7 store, even with the platform
            // API, and the platform API then takes every other depth. Without it, 0–1 use
            // CertificateStore2, 6 and above use CertificateStore, and 2–3 use
            // Pkcs12CertificateStore. A depth of 4, 5 or below 0 throws error 271. For example,
            // depth 7 gives CertificateStore.
            if (this.state.depth == 11 || this.state.depth == 12)
            {
                certStore = new Pkcs7CertificateStore();
            }
            else if (ComponentBase.UsePlatformSecurityApi)
            {
                certStore = new CertStore();
            }
            else if (this.state.depth == 0 || this.state.depth == 1)
            {
                certStore = new CertificateStore2();
            }
            else if (this.state.depth >= 6)
            {
                certStore = new CertificateStore();
            }
            else if (this.state.depth == 3 || this.state.depth == 2)
            {
                certStore = new Pkcs12CertificateStore();
            }
            else
            {
                throw new ConnectorException2(271, "Store type not supported.");
            }

            // Every store is loaded with the same depth, name and prefix. Callers own the returned
            // store and call Reset on it.
            certStore.Load(this.state.depth, this.storeName, this.state.prefix);
            return certStore;
        }

        internal string GetChainInfo()
        {
            if (this.state.reader == null)
            {
                throw new ConnectorException2(272, "A certificate must be specified prior to this operation.");
            }

            this.state.writer = new StringWriter();
            // Both start at 0. With the platform API they are overwritten only when the chain
            // lookup runs.
            int errorStatus = 0;
            int infoStatus = 0;
            Certificate[] chain = (Certificate[])this.state.reader.GetCertificateChain();
            if (ComponentBase.UsePlatformSecurityApi)
            {
                IntPtr chainContext = IntPtr.Zero;
                IntPtr handle = this.state.reader.GetNativeHandle();
                if (Keccak256.CompareHandles(handle, IntPtr.Zero, '\u039C', '\u03E6'))
                {
                    try
                    {
                        // The chain context is freed in finally once it has been set. A lookup
                        // failure is rethrown as error 274 with the original exception attached.
                        chainContext = CertMgrLib.GetChainContext(handle);
                        CERT_TRUST_STATUS status = CertMgrLib.GetTrustStatus(chainContext);
                        errorStatus = status.dwErrorStatus;
                        infoStatus = status.dwInfoStatus;
                    }
                    catch (NSSystemException ex)
                    {
                        throw new ConnectorException2(ex, 274, FeedItemCallback.GetExceptionMessage<Exception>(ex, '\u0017', 97));
                    }
                    finally
                    {
                        if (Keccak256.CompareHandles(chainContext, IntPtr.Zero, '\u0105', '\u017F'))
                        {
                            WinSSL.CertFreeCertificateChain(chainContext);
                        }
                    }
                }
            }
            else
            {
                // The fallback starts at 32 and drops to 0 only when the last chain element
                // matches a certificate in "Root" or "CA". infoStatus stays 0 here.
                errorStatus = 32;
                Certificate root = chain[chain.Length - 1];
                CertificateStore2 rootStores = new CertificateStore2();
                string[] storeNames = new string[2] { "Root", "CA" };
                for (int i = 0; i < storeNames.Length; i++)
                {
                    rootStores.Load(0, CertificateCodec.EncodeDefault(storeNames[i]), string.Empty);
                    try
                    {
                        // First test: a certificate found by the root's friendly name, whose U()
                        // value parses as false and whose key bytes equal the root's item data.
                        object candidate = rootStores.GetCertificateByData(root.GetFriendlyName(), ComponentBase.EmptyBytes);
                        if (candidate is ConnectionSettings
                            && !CipherUtilities.ParseBoolFlag<string>(((ConnectionSettings)candidate).U(), 829, '\u0301')
                            && ByteBuffer.ContentEquals(root.GetItemData(), ((ConnectionSettings)candidate).GetKeyBytes()))
                        {
                            errorStatus = 0;
                            break;
                        }

                        // Second test: a certificate found by the root's thumbprint that passes
                        // the same flag test and whose key bytes verify the signature on the
                        // root's item data.
                        ConnectionSettings issuer = rootStores.GetCertificateByData(root.GetThumbprint(), ComponentBase.EmptyBytes) as ConnectionSettings;
                        if (issuer != null
                            && !CipherUtilities.ParseBoolFlag<string>(issuer.U(), 844, '\u0330')
                            && KeyConverter.VerifyDataSignature(root.GetItemData(), issuer.GetKeyBytes()))
                        {
                            errorStatus = 0;
                            break;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Lookup errors are ignored, so that store simply does not match. The
                        // store is reset before the next name is loaded.
                        rootStores.Reset();
                    }
                }
            }

            // Every certificate in the chain is logged with the same two status values.
            foreach (Certificate cert in chain)
            {
                this.LogCertificate(cert.GetCertificateBytes(), cert.GetFriendlyName(), cert.GetThumbprint(), cert.GetSignatureAlgorithm(), errorStatus, infoStatus);
            }

            return this.state.writer.ToString();
        }

        private bool OnStoreEnumerated(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr arg)
        {
            // Each enumerated name is written. Once Error is set the callback returns false, which
            // stops the enumeration.
            this.WriteLogLine(BlockCipherTransform.PtrToString(storeName, 233, '\u00B4'));
            return this.Error == null;
        }

        /// <summary>
        /// Writes a certificate with its trust status.
        /// </summary>
        internal void LogCertificate(byte[] ticket, string name, string label, string description, int type, int index)
        {
            if (this.state.owner != null)
            {
                this.state.owner.WriteBlock(ticket, name, label, description, type, index);
            }
            // Type and index are written in hex, so an errorStatus of 32 appears as 20. The line
            // goes to the writer whether or not an owner exists.
            EdiStream.WriteFormattedLine<string, TextWriter>(this.state.writer, "{0}\t{1}\t{2}\t{3:x}\t{4:x}",
                new object[] { name, label, description, type, index }, 369, '\u017A');
        }

        /// <summary>
        /// Writes a certificate with a flag.
        /// </summary>
        internal void LogCertificateFlags(byte[] ticket, string name, string label, string description, bool flag)
        {
            if (this.state.owner != null)
            {
                this.state.owner.WriteFlaggedBlock(ticket, name, label, description, flag);
            }
            // Uses the same tab-separated layout as LogCertificate, with the flag written as
            // given.
            EdiStream.WriteFormattedLine<string, TextWriter>(this.state.writer, "{0}\t{1}\t{2}\t{3}",
                new object[] { name, label, description, flag }, 638, '\u0275');
        }

        /// <summary>
        /// Writes a named record.
        /// </summary>
        internal void LogCertificateEvent(string value, int name, string label, int usage)
        {
            if (this.state.owner != null)
            {
                this.state.owner.WriteNamedRecord(value, name, label, usage);
            }
            // Uses the same tab-separated layout, with both integers written in decimal.
            EdiStream.WriteFormattedLine<string, TextWriter>(this.state.writer, "{0}\t{1}\t{2}\t{3}",
                new object[] { value, name, label, usage }, 835, '\u0348');
        }

        /// <summary>
        /// Reports errors to the owner.
        /// </summary>
        public override void OnError(int value, String msg)
        {
            if (this.state.owner != null)
            {
                // Without an owner the error is not recorded by this method.
                this.state.owner.WriteIndexedText(value, msg);
            }
        }

        /// <summary>
        /// Writes a line to the owner and to the output.
        /// </summary>
        internal void WriteLogLine(string str)
        {
            if (this.state.owner != null)
            {
                this.state.owner.WriteLabel(str);
            }
            // The writer must already exist. Each listing method creates one before anything is
            // written.
            SignedPayloadCodec.WriteValue<TextWriter, string>(this.state.writer, str, 998, 921);
        }

        /// <summary>
        /// Converts the time to local time.
        /// </summary>
        internal static DateTime ToLocalDate(ref DateTime origin, char first, char second)
        {
            return origin.ToLocalTime();
        }

        internal sealed class StateHolder
        {
            internal HeaderEntry context;

            internal StateHolder()
            {
            }
        }
    }
}
