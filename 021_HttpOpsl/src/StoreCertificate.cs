/*
 * Wraps one X.509 certificate that is either built in memory or loaded from a certificate store,
 * and exposes its fields, extensions, key usage, keys and exported forms. The store format is kept
 * in base.Length and the store data in ValueBytes. CreateHandler picks an ICertificateLoader from
 * that format and opens the store, then FindCertificate yields the certificate object kept in
 * entry.Owner, and base.IsIndefinite becomes true so the store setters reject further changes.
 * Getters read through entry.Owner or the handler and fall back to empty values when either is
 * missing. Extensions are read lazily into a cached list, and edits to that list are allowed only
 * while writable is true.
 */
using System;
using System.Collections;

using System.Runtime;

namespace HttpOpsl {
    internal sealed class StoreCertificate : EncodedValueBase, CertificateBase, IDisposable {
        // Key usages
        protected internal static int[] KeyUsageBits;
        protected internal static string[] KeyUsageNames;

        /// <summary>
        /// Returned by GetSubject when no certificate object exists, and passed to the handler when
        /// a private key is requested.
        /// </summary>
        private string subjectName;
        /// <summary>
        /// Store password given to LoadCertificate or Initialize, and reused by GetStoredText and
        /// GetKeyInfo.
        /// </summary>
        private string password;
        /// <summary>
        /// Cached extension list taken from entry.Owner on first use; every extension read and edit
        /// goes through this cached list.
        /// </summary>
        private BracketList extensions;
        /// <summary>
        /// Null until CreateHandler runs; most key and store operations return null, empty or zero
        /// while it is null.
        /// </summary>
        private ICertificateLoader handler;
        /// <summary>
        /// Gates SetExtensionValue, SetKeyUsage and SetKeyUsageFlags, which throw error 202 when it
        /// is false.
        /// </summary>
        private bool writable;
        private bool useFullPrivateKey;

        /// <summary>
        /// Owner holds the certificate object, Value the subject passed to OpenStore, Key the
        /// password after Initialize, and Flags the cached key algorithm, where -1 means not yet
        /// computed.
        /// </summary>
        private BracketList.EntryInfo entry;

        /// <summary>
        /// Reports four property names, in this fixed order, through the explicit interface member.
        /// </summary>
        string[] CertificateBase.f() {
            return (string[]) new string[] { "StoreType", "Store", "StorePassword", "Subject" };
        }


        bool CertificateBase.M() {
            return true;
        }

        /// <summary>
        /// Closes the handler's store when one was created; a certificate that never got a handler
        /// has nothing to release.
        /// </summary>
        public void Dispose() {

            if (handler != null)
                handler.CloseStore();
        }

        #region Constructor
        /// <summary>
        /// Builds an empty, editable certificate with format 0, store data "MY" encoded as UTF-8,
        /// no certificate bytes and a fresh certificate object, so extensions can be added right
        /// away.
        /// </summary>
        public StoreCertificate() {

            entry = new BracketList.EntryInfo();
            TagBytes = CodecBase.EmptyBytes;
            ValueBytes = CertificateCodec.EncodeUtf8("MY");
            subjectName = "";
            entry.Key = (string) "";
            entry.Value = (string) "";
            password = "";
            entry.Flags = -1;
            base.Length = 0;
            entry.Owner = (CertificateInfo) null;
            extensions = null;
            handler = null;

            writable = false;
            base.IsIndefinite = false;
            // By default this is the inverse of the platform flag, so ShouldUseFallback then
            // returns true exactly when the platform security API is off.
            useFullPrivateKey = !ConfigurableBase.UsePlatformSecurityApi;

            writable = true;
            entry.Owner = (CertificateInfo) new CertificateInfo();
        }

        /// <summary>
        /// Wraps an existing certificate object read-only: writable ends false, so the extension
        /// and key-usage setters throw.
        /// </summary>
        public StoreCertificate(CertificateInfo io) {

            entry = new BracketList.EntryInfo();
            TagBytes = CodecBase.EmptyBytes;
            ValueBytes = CertificateCodec.EncodeUtf8("MY");
            subjectName = "";
            entry.Key = (string) "";
            entry.Value = (string) "";
            password = "";
            entry.Flags = -1;
            base.Length = 0;
            entry.Owner = (CertificateInfo) null;
            extensions = null;
            handler = null;

            writable = false;
            base.IsIndefinite = false;
            useFullPrivateKey = !ConfigurableBase.UsePlatformSecurityApi;

            entry.Owner = (CertificateInfo) io;
            writable = false;
        }

        public StoreCertificate(int storeFormat, byte[] store, string subject, string storePassword, byte[] byteCert)
            : this(storeFormat, store, subject, storePassword, byteCert, !ConfigurableBase.UsePlatformSecurityApi) {
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then makes the instance read-only, and
        /// Initialize replaces that constructor's empty certificate object with the one found in
        /// the store.
        /// </summary>
        public StoreCertificate(int storeFormat, byte[] store, string subject, string storePassword, byte[] byteCert, bool fullPrivateKey)
            : this() {

            useFullPrivateKey = fullPrivateKey;
            writable = false;

            Initialize(storeFormat, store, subject, storePassword, byteCert);
        }

        /// <summary>
        /// The store text is turned into bytes with the default charset, and no separate
        /// certificate bytes are passed.
        /// </summary>
        public StoreCertificate(int storeFormat, string store, string subject, string storePassword)
            : this(storeFormat, CertificateCodec.EncodeWithDefaultCharset(store), subject, storePassword, CodecBase.EmptyBytes) {
        }

        /// <summary>
        /// Uses store format 9 with the DER bytes as store data, an empty subject and "*" as the
        /// password.
        /// </summary>
        public StoreCertificate(byte[] derCert)
            : this(9, derCert, "", "*", CodecBase.EmptyBytes) {
        }

        /// <summary>
        /// Uses store format 8 with the subject encoded as the store data and an empty subject
        /// argument.
        /// </summary>
        public StoreCertificate(string subject)
            : this(8, CertificateCodec.EncodeWithDefaultCharset(subject), "", "*", CodecBase.EmptyBytes) {
        }
        #endregion

        #region Certificate props
        /// <summary>
        /// The order matters: the fields must be set before CreateHandler opens the store with
        /// them, and the handler must exist before FindCertificate is called. IsIndefinite is set
        /// last, which marks the certificate as loaded.
        /// </summary>
        private void Initialize(int storeFormat, byte[] store, string subject, string storePassword, byte[] byteCert) {

            base.Length = storeFormat;
            ValueBytes = CertificateCodec.CopyOrEmptyBytes(store);
            entry.Value = subject;
            password = storePassword;
            TagBytes = CertificateCodec.CopyOrEmptyBytes(byteCert);
            subjectName = subject;

            // Check and determine provider for the specified Store format
            CreateHandler();

            // This reads the certificate using TagBytes.
            // For CAPI types, CreateHandler may already have overwritten TagBytes with the store
            // bytes.
            entry.Owner = (CertificateInfo) handler.FindCertificate(storePassword, TagBytes);

            entry.Key = (string) storePassword;

            base.IsIndefinite = true;
        }

        /// <summary>
        /// Selects the loader by format. Formats 11 and 12 always use P7bCertificateLoader.
        /// Otherwise, when ShouldUseFallback is false, every format uses PemStoreHandler. When it
        /// is true, 0 or 1 use CertificateStore, 6 and above use CapiStoreHandler, 2 or 3 use
        /// ErrorText, and any other value (4, 5 or a negative one) throws error 271.
        /// </summary>
        private void CreateHandler() {

            if ((base.Length == 11) || (base.Length == 12))
                handler = new P7bCertificateLoader();
            else if (!ShouldUseFallback()) {
                handler = new PemStoreHandler();
            } else {
                if ((base.Length == 0) || (base.Length == 1))
                    handler = new CertificateStore();
                else if (base.Length >= 6) {
                    handler = new CapiStoreHandler();
                    // For CAPI formats other than 6 and 8, non-empty store data also becomes the
                    // certificate bytes that FindCertificate reads later. For example, format 9
                    // from the DER constructor searches with the DER bytes themselves.
                    if ((ValueBytes.Length > 0) && !((base.Length == 6) || (base.Length == 8)))
                        TagBytes = CertificateCodec.CopyOrEmptyBytes(ValueBytes);
                } else if ((base.Length == 3) || (base.Length == 2))
                    handler = new ErrorText();
                else
                    throw new HttpOpsException(271, "Store type not supported.");
            }
            // Runs for every format that did not throw, so any replaced handler reopens the store
            // with the current format, data and subject.
            handler.OpenStore(base.Length, ValueBytes, entry.Value);
        }

        /// <summary>
        /// Returns the store handler used for the certificate.
        /// </summary>
        public ICertificateLoader GetHandler() {
            object agg = (object) handler;
            return (ICertificateLoader) agg;
        }

        public bool GetAllowWrite() {
            return writable;
        }
        public void SetAllowWrite(bool ig) {
            writable = ig;
        }

        /// <summary>
        /// Only records the format and does not rebuild the handler; the new format takes effect on
        /// the next CreateHandler call, from SetPassword or from LoadCertificate when no handler
        /// exists yet.
        /// </summary>
        public void SetStoreType(int type) {

            if (base.IsIndefinite)
                throw new HttpOpsException(290, "This field cannot be set if a certificate is already loaded.");
            base.Length = type;
        }

        /// <summary>
        /// Like SetStoreType, this is rejected after loading, and the new data reaches the handler
        /// only on the next CreateHandler call.
        /// </summary>
        public void SetStoreData(byte[] store) {
            if (base.IsIndefinite)
                throw new HttpOpsException(290, "This field cannot be set if a certificate is already loaded.");
            ValueBytes = CertificateCodec.CopyOrEmptyBytes(store);
        }

        /// <summary>
        /// Stores the argument as the subject in both entry.Value and subjectName, then rebuilds
        /// and reopens the handler at once with the current format and data.
        /// </summary>
        public void SetPassword(string subject) {

            if (base.IsIndefinite)
                throw new HttpOpsException(290, "This field cannot be set if a certificate is already loaded.");

            entry.Value = subject;
            subjectName = subject;
            CreateHandler();
        }

        /// <summary>
        /// Creates a handler only if none exists, so a handler opened earlier keeps its format and
        /// data. Once this succeeds, the store setters throw error 290.
        /// </summary>
        public void LoadCertificate(string pass) {

            if (base.IsIndefinite)
                throw new HttpOpsException(290, "This field cannot be set if a certificate is already loaded.");

            password = pass;
            if (handler == null) {
                CreateHandler();
            }
            entry.Owner = (CertificateInfo) handler.FindCertificate(pass, TagBytes);

            base.IsIndefinite = true;
        }

        /// <summary>
        /// Returns null when no handler exists; any failure inside the chain lookup is rethrown as
        /// error 274, with the inner message appended.
        /// </summary>
        public StoreCertificate[] GetChain() {

            StoreCertificate[] a;
            if (handler == null) {
                a = null;
            } else {
                try {
                    a = handler.GetCertificateChain(entry.Owner.xp());
                } catch (Exception ex) {
                    throw new HttpOpsException(274, "Unable to retrieve certificate chain: "
                                               + HttpOpsException.GetMessage(ex));
                }
            }

            return a;
        }

        /// <summary>
        /// KeyConverter.ResultCounter equal to 1 selects the exported form; any other value selects
        /// the certificate bytes.
        /// </summary>
        public byte[] GetRawData() {
            if (KeyConverter.ResultCounter == 1) {
                return GetExportBytes();
            } else
                return GetCertificateBytes();
        }

        // Obtains s stream of bytes of the entire certificate (DER encoded).
        public byte[] GetCertificateBytes() {
            // Fills TagBytes lazily from the certificate object, and the result is cached for
            // later calls. Formats 10 and 13 keep the raw bytes unchanged, while other formats
            // extract the CERTIFICATE section from them and skip the step when they are empty.
            if ((TagBytes == null) || (TagBytes.Length == 0)) {
                object g = GetRawCertBytes();

                if (base.Length == 10 || base.Length == 13)
                    TagBytes = (byte[]) g;
                else {
                    if (((byte[]) g).Length > 0)
                        TagBytes = CertificateCodec.ReadPemSection((byte[]) g, "CERTIFICATE");
                }
            }

            return (byte[]) TagBytes;
        }

		public byte[] GetExportBytes() {
			return ExportData(true) as byte[];
		}

		/// <summary>
		/// Returns empty bytes without a certificate object. Otherwise it builds a text form and
		/// returns it as UTF-8.
		/// </summary>
		public byte[] ExportData(bool fc) {

			if (entry.Owner == null) {
				return CodecBase.EmptyBytes;
			} else {

				byte[] a = GetRawCertBytes();
				string str = "";

				// The text path is taken when Wr() is true or the raw bytes are empty. In that
				// path, fc first tries the private-key export, which is empty without a private
				// key, and any empty result falls back to GetPemBlock. In every other case the raw
				// bytes are base64-wrapped inside X509Data and X509Certificate tags.
				if ((!entry.Owner.Wr() && (a is byte[]) && ((byte[])a).Length > 0) == false) {

					if (fc) {
						str = GetPemWithChain();
					}
					if (CertificateCodec.IsNullOrEmpty(str) == true)
					{
						str = GetPemBlock();
					}
				} else {
					str = "<X509Data><X509Certificate>";
					// The raw bytes are passed to FormatBase64 from offset 0 over their full
					// length, with true and 72 as its last arguments.
					str = str + CertificateCodec.DecodeUtf8(CertificateCodec.FormatBase64(a, 0, a.Length, true, 72));
					str = str + "</X509Certificate></X509Data>";
				}
				return CertificateCodec.EncodeUtf8(str);
			}
		}


        public byte[] GetRawCertBytes() {

            if (entry.Owner == null) {
                return CodecBase.EmptyBytes;
            }

            return entry.Owner.p();
        }

        public string GetOsMajorVersion() {

            byte[] curSAN = GetExtensionValue("2.5.29.17");
            string one;

            if (curSAN is byte[] && ((byte[]) curSAN).Length > 0) {
                one = KeyConverter.FormatSubjectAltNames((byte[]) curSAN);
            } else {
                one = "";
            }

            return one;
        }

        /// <summary>
        /// Parses the text into an AltNameList and stores its encoding as the subjectAltName
        /// extension; this goes through SetExtensionValue and so needs writable.
        /// </summary>
        public void SetSubjectAltName(string adns) {
            AltNameList SANExt = (AltNameList) KeyConverter.ParseSubjectAltNames(adns);
            SetExtensionValue("2.5.29.17", SANExt.v());
        }

        // Gets the specified extension from the CertExt array, if it exists (checks for OID)
        public byte[] GetExtensionValue(string anOID) {
            // Checks out the array
            byte[] aValue = CodecBase.EmptyBytes;
            // Loads the list on first use; with no certificate object the list stays null and the
            // result is empty bytes.
            if (extensions == null) {
                GetExtensionCollection();
            }
            if (extensions != null) {

                for (int i = 0; i < extensions.GetCount(); ++i) {

                    ContentBlob nm = (ContentBlob)extensions.ElementAt(i);
                    // The first extension whose label matches the OID wins; later duplicates are
                    // never read.
                    if (CharsetComparer.y<string, string>(anOID, nm.GetLabel2(), 'Κ', 985)) {

                        aValue = ((ContentBlob)nm).GetData();
                        break;
                    }
                }
            }

            return (byte[]) aValue;
        }

        // Sets/Adds the specified extension to the CertExt array
        public void SetExtensionValue(string anOID, byte[] aValue) {

            // Rejected on read-only certificates; with no certificate object there is no list, and
            // the call does nothing.
            if (writable == false)
                throw new HttpOpsException(202, "This property may not be set when a certificate is loaded.");

            if (extensions == null) {
                GetExtensionCollection();
            }
            if (extensions != null) {

                int i;
                for (i = 0; i < extensions.GetCount(); ++i) {

                    ContentBlob nm = (ContentBlob)extensions.ElementAt(i);
                    if (CharsetComparer.y<string, string>(anOID, nm.GetLabel2(), '̽', 894)) {
                        // An existing entry is given aValue as passed, while a new entry gets a
                        // copy made by CopyOrEmptyBytes.
                        nm.SetData(aValue);
                        break;
                    }


                }
                // The loop reaches the list count only when no break happened, meaning no entry
                // with this OID exists yet.
                if (i == extensions.GetCount()) {
                    // add the extension pair	
                    SequencePipeline.AddUnique<object, System.Collections.ArrayList>(extensions, new ContentBlob(anOID, CertificateCodec.CopyOrEmptyBytes(aValue), false), 268, 'į');
                }
            }
        }

        /// <summary>
        /// Returns the extended attributes array of the certificate.
        /// To retreive an extension, iterate through the array and check
        /// for the agreed OID of the extension.
        /// To add or modify an extension use the SetExtensionValue function
        /// </summary>
        /// <returns>list containing all of certificate's extensions</returns>
        public BracketList GetExtensionCollection() {

            // Caches the owner's list once, so later Set calls edit this same list. It stays null
            // and is retried on the next call while no certificate object exists.
            if (extensions == null && entry.Owner != null) {
                extensions = entry.Owner.u();
            }

            return (BracketList) extensions;
        }

        /// <summary>
        /// Returns the Issuer Name of the certificate.
        /// </summary>
        /// <returns>string */</returns>
        public string GetIssuerName() {

            // Check and load the Certificate
            if (entry.Owner == null)
                return "";

            return entry.Owner.WW();
        }

        /// <summary>
        /// Returns the Valid From string of the certificate.
        /// </summary>
        /// <returns>string */</returns>
        public string GetNotBefore() {

            // Check and load the Certificate
            if (entry.Owner == null)
                return "";

            return entry.Owner.v();
        }

        /// <summary>
        /// Returns the Valid To string of the certificate.
        /// </summary>
        /// <returns>string */</returns>
        public string GetNotAfter() {

            // Check and load the Certificate
            if (entry.Owner == null)
                return "";

            return entry.Owner.h();
        }

        /// <summary>
        /// Checks the current certificate for its validity with respect to the date of
        /// the computer.
        /// </summary>
        /// <returns>-1 if not yet valid, 1 if expired, 0 otherwise</returns>
        public int GetValidityState() {

            // The current time is formatted and then parsed with the same parser as the
            // certificate dates, so all three values are compared on the same footing.
            DateTime today = HttpDate.ParseRfcDate(HttpDate.FormatCurrent("dd-MMM-yyyy HH:mm:ss"));
            DateTime validFrom = HttpDate.ParseRfcDate(GetNotBefore());

            DateTime validTo = HttpDate.ParseRfcDate(GetNotAfter());

            // Both bounds count as valid: a time exactly equal to NotBefore or NotAfter returns 0.
            if (today.CompareTo(validFrom) < 0)
                return -1;

            if (today.CompareTo(validTo) > 0)
                return 1;

            return 0;
        }

        public string GetSubject() {

            // Check and load the Certificate
            if (entry.Owner == null)
                return subjectName;

            return entry.Owner.xA();
        }

        public string GetKeyData() {

            // Check and load the Certificate
            if (entry.Owner == null)
                return "";

            return entry.Owner.A();
        }

        public bool HasPrivateKey() {

            // Without a handler the answer is false; otherwise the handler checks the certificate
            // object's xp() value.
            if (handler == null)
                return false;

            return handler.HasPrivateKeyFor(entry.Owner.xp());
        }

        public string GetDisplayText2() {
            // Uses the same ResultCounter switch as GetRawData.
            if (KeyConverter.ResultCounter == 1) {
                return GetPemBlock();
            }
            return GetStoredText();
        }

        public string GetStoredText() {
            if (handler == null)
                return "";

            return handler.ExportPublicKey(password, TagBytes);
        }

        /// <summary>
        /// Returns "" unless both a handler and a private key exist, which lets ExportData fall
        /// back to GetPemBlock.
        /// </summary>
        public string GetPemWithChain() {
            if (handler == null || !HasPrivateKey()) {
                return "";
            }

            return KeyConverter.ExportKeyXml(this, true);
        }

        public string GetPemBlock() {
            if (handler == null) {
                return "";
            }

            return KeyConverter.ExportKeyXml(this, false);
        }

        /// <summary>
        /// Computed once and cached in entry.Flags. The handler's GetIndex is tried first, and only
        /// a -1 answer falls back to the algorithm OID text: empty maps to 0, RSA_RSA to 1,
        /// X957_DSA to 2, IdEcPublicKey to 3, and anything else to 255. Later calls return the
        /// cached value, including 0.
        /// </summary>
        public int GetKeyAlgorithm() {
            if (handler == null) {
                return 0;
            } else {

                if (entry.Flags == -1) {
                    entry.Flags = handler.GetIndex();
                    if (entry.Flags == -1) {

                        object xc = GetKeyAlgorithmOid();

                        if ((string) xc == null || FileReadStream.GetStringLength<string>((string) xc, 945, 'Π') == 0) {
                            entry.Flags = 0;
                        } else if (CharsetComparer.y<string, string>((string) xc, "RSA_RSA", 'ʮ', 749)) {
                            entry.Flags = 1;
                        } else if (CharsetComparer.y<string, string>((string) xc, "X957_DSA", 'u', 54)) {
                            entry.Flags = 2;
                        } else if (CharsetComparer.y<string, string>((string) xc, "IdEcPublicKey", 'ʺ', 761)) {
                            entry.Flags = 3;
                        } else {
                            entry.Flags = 0xff; // Unknown;
                        }
                    }
                }
                return entry.Flags;
            }
        }

        public string GetKeyAlgorithmOid() {

            if (entry.Owner == null) {
                return "";
            }

            return entry.Owner.xv();
        }

        public string GetSignatureAlgorithm() {

            if (entry.Owner == null) {
                return "";
            }

            return entry.Owner.xh() as string;
        }

        public string GetSerial() {

            if (entry.Owner == null) {
                return "";
            }

            return entry.Owner.xu();
        }

        /// <summary>
        /// Unlike most getters here, these two read entry.Owner with no null check, so a
        /// certificate object must be present.
        /// </summary>
        public string GetPublicKeyParams() {
            return entry.Owner.Wg();
        }

        public string GetPublicKeyBytes() {
            return (string) entry.Owner.Wx();
        }

        /// <summary>
        /// Walks the bits from 128 down to 1, appending the matching name for each set bit and
        /// joining names with ", ". For example, flags 0xA0 (128 + 32) give "Digital Signatures,
        /// Key Encryption".
        /// </summary>
        public string GetKeyUsageText() {
            int key = GetKeyUsageFlags();
            object statement = "";

            // Build the string
            if (key != 0) {
                for (int i = 0; i < KeyUsageBits.Length; i++) {

                    if ((key & KeyUsageBits[i]) == KeyUsageBits[i]) {
                        if (FileReadStream.GetStringLength((string) statement, 926, 'Ώ') > 0)
                            statement = (string) statement + ", ";
                        statement = (string) statement + KeyUsageNames[i];
                    }
                    // Each examined bit is cleared whether or not it was set, so after the loop
                    // key keeps only bits outside the eight listed ones.
                    key &= ~KeyUsageBits[i];
                }
            }
            if (key != 0) {
                if (FileReadStream.GetStringLength((string) statement, 831, '̮') > 0)
                    statement = (string) statement + ", ";
                statement = (string) statement + "Other Purposes: " + CertificateCodec.EncodeLongToString(key, 4);
            }
            return (string) statement;
        }


        /// <summary>
        /// Sets the Key Ussage as specified.
        /// </summary>
        /// <param name="val"></param>
        public void SetKeyUsage(string val) {

            // Names are split on commas, trimmed through DecodeOrTrim and matched without regard
            // to case, and each match ORs its bit into the total. Unknown names are ignored and
            // repeats add nothing. For example, "Key Agreement, certificate signing" gives 8 | 4 =
            // 12.
            int pinned_usage = 0;

            if (writable == false)
                throw new HttpOpsException(202, "This property may not be set when a certificate is loaded.");

            // Separated by ","
            string[] basicUsages = CertificateCodec.SplitStringSimple(val, ",");
            for (int j = 0; j < ((string[]) basicUsages).Length; ++j) {

                string basicUsage = ByteBuffer.DecodeOrTrim<string>(((string[]) basicUsages)[j], 768, 775);
                for (int i = 0; i < KeyUsageNames.Length; i++) {
                    if (CertificateCodec.EqualsIgnoreCase(basicUsage, KeyUsageNames[i]))
                        pinned_usage |= KeyUsageBits[i];
                }
            }

            // A total of 0, such as when no name matched, removes the key usage extension instead
            // of storing an empty one.
            this.SetKeyUsageFlags(pinned_usage);
        }

        public int GetKeyUsageFlags() {

            byte[] curKU = GetExtensionValue("2.5.29.15");
            if (curKU == null || ((byte[]) curKU).Length == 0) {
                return 0;
            } else {
                BitStringEncoder obj = (new BitStringEncoder()) as BitStringEncoder;
                obj.v((byte[]) curKU);

                int i = (CertificateCodec.ReadIntLittleEndian(obj.g, 0, obj.g.Length));
                return (i & 255);
            }

        }

        //Set/add the specified key usage to the current certificate. 
        public void SetKeyUsageFlags(int pinned_usage) {

            if (writable == false)
                throw new HttpOpsException(202, "This property may not be set when a certificate is loaded.");

            // Positive flags are written as a fixed 2-byte value into the keyUsage extension,
            // while zero or negative flags remove the first keyUsage entry, if one exists.
            if (pinned_usage > 0) {
                AsnElement baObj = (AsnElement) new BitStringEncoder();
                ((BitStringEncoder) baObj).g = CertificateCodec.EncodeIntFixed(pinned_usage, 2);
                SetExtensionValue("2.5.29.15", ((BitStringEncoder) baObj).v());
            } else {
                // remove the key usage
                if (extensions == null)
                    GetExtensionCollection();
                if (extensions != null) {

                    for (int i = 0; i < extensions.GetCount(); ++i) {

                        ContentBlob nm = (ContentBlob)extensions.ElementAt(i);

                        if (CharsetComparer.y<string, string>("2.5.29.15", ((ContentBlob)nm).GetLabel2(), 'Ƹ', 507)) {
                            extensions.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes subjectName together with the certificate object's xp() value to the handler.
        /// </summary>
        public IPrivateKey GetPrivateKeyHandle() {

            if (handler == null) {
                return (IPrivateKey) null;
            } else {
                return handler.GetPrivateKey(entry.Owner.xp(), subjectName) as IPrivateKey;
            }
        }

        public IPublicKey GetKeyInfo() {

            if (handler == null) {
                return (IPublicKey) null;
            } else {
                // Uses the stored password and the current certificate bytes.
                return (IPublicKey) handler.GetCryptoKey(password, TagBytes);
            }
        }

        public IntPtr GetNativeHandle() {
            if (handler == null) {
                return IntPtr.Zero;
            } else {
                return handler.GetHandle();
            }
        }

        public bool HasLoadedCertificate() {
            return entry.Owner != null && entry.Owner.Wr();
        }

        /// <summary>
        /// True when full private key handling was requested or the platform security API is off;
        /// CreateHandler uses PemStoreHandler for all formats except 11 and 12 only when this is
        /// false.
        /// </summary>
        public bool ShouldUseFallback() {
            return (useFullPrivateKey || (!ConfigurableBase.UsePlatformSecurityApi));
        }

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares entry, handler and the extension
        /// list with the original, and disposing either one closes the shared store.
        /// </summary>
        public override object Clone() {
            return (object) (this.MemberwiseClone());
        }

        static StoreCertificate() {

            // The entry at index i equals 1 << (7 - i), so index 0 is the highest bit of the key
            // usage byte.
            KeyUsageBits = new int[] { 128/*1 << 7*/, 64/*1 << 6*/, 32/*1 << 5*/, 16/*1 << 4*/, 8/*1 << 3*/, 4/*1 << 2*/, 2/*1 << 1*/, 1 /*1 << 0*/};

            KeyUsageNames = (string[]) new string[] {
				"Digital Signatures",
				"Key Authentication",
				"Key Encryption",
				"Data Encryption",
				"Key Agreement",
				"Certificate Signing",
				"Key Signing",
				"Encryption Only"
			};
        }
        #endregion
    }
}
