using System;

namespace EltaFen {
	internal sealed class Certificate : MessageBase, IStoreSettings {
		
		#region Formatting string constants
		//--------------------------------------------------------------------------------
		/// <summary>
		/// Date/time format string.
		/// </summary>
		public const String DateTimeFormat       = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
		//--------------------------------------------------------------------------------
		#endregion
		#region Fields
		//--------------------------------------------------------------------------------
		/// <summary>Key encoding algorithm &quot;RSA/RSA&quot;</summary>
		public const String RsaAlgorithmName     = "RSA_RSA";
		/// <summary>Key encoding algorithm &quot;X957/DSA&quot;</summary>
		public const String DsaAlgorithmName     = "X957_DSA";
		/// <summary>Key type could not be determined.</summary>
		public const int KeyTypeUnknown          = 0;
		/// <summary>Key type RSA.</summary>
		public const int KeyTypeRsa              = 1;
		/// <summary>Key type DSA.</summary>
		public const int KeyTypeDsa              = 2;
		/// <summary>Flags indicating key usage.</summary>
		protected static internal int[] KeyUsageBits = { 128, 64, 32, 16, 8, 4, 2, 1 };
		/// <summary>Names of the key usages, in the order of KeyUsageBits.</summary>
		protected static internal String[] KeyUsageNames = { "Digital Signatures",
	                                                         "Key Authentication",
	                                                         "Key Encryption",
	                                                         "Data Encryption",
	                                                         "Key Agreement",
	                                                         "Certificate Signing",
	                                                         "Key Signing",
	                                                         "Encryption Only" };

		private byte[] privateKeyData;
		private bool loaded;
		private AttributeEncoder.AttributeState state;

		#endregion
		#region Store settings
		string[] IStoreSettings.GetPropertyNames() {
			return new string[] { "StoreType", "Store", "StorePassword", "Subject" };
		}

		bool IStoreSettings.IsEnabled() {
			return true;
		}
		#endregion
		#region Constructors
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Creates an empty certificate object.
		/// </summary>
		public Certificate() : base() {
			state = new AttributeEncoder.AttributeState();

			privateKeyData = ProtocolConstants2.EmptyBytes;
			RawHeader = CertificateCodec.EncodeDefaultBytes("MY");

			Scheme = "";
			Authority = "";
			QueryString = "";
			state.Count = -1;
			StatusCode = 0;
			state.Value = null;
			Items = null;																	// Null extension list.
			state.Label = null;
			KeepAlive = false;
			loaded = false;
			KeepAlive = true;
			state.Value = new ArchiveMetadata();
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Creates a certificate object and loads it from the specified store.
		/// </summary>
		/// <param name="storeType">A number specifying the type of certificate store to open.</param>
		/// <param name="store">The certificate store or the encoded certificate data.</param>
		/// <param name="storePassword">The password of the certificate store.</param>
		/// <param name="subject">The certificate subject to look for.</param>
		/// <param name="keyPassword">The key data used when looking up the certificate.</param>
		public Certificate(int storeType, byte[] store, String storePassword, String subject, byte[] keyPassword) : this() {
			KeepAlive = false;

			// Load certificates.
			load(storeType, store, storePassword, subject, keyPassword);
		}
		public Certificate(int storeType, byte[] store, String storePassword, String subject) : this(storeType, store, storePassword, subject, ProtocolConstants2.EmptyBytes) { }
		public Certificate(int storeType, String store, String storePassword, String subject) : this(storeType, CertificateCodec.EncodeDefaultBytes(store), storePassword, subject, ProtocolConstants2.EmptyBytes) { }
		public Certificate(int storeType, String store, String storePassword, byte[] keyPassword) : this(storeType, CertificateCodec.EncodeDefaultBytes(store), storePassword, "", keyPassword) { }
		public Certificate(int storeType, byte[] store, String storePassword, byte[] keyPassword) : this(storeType, store, storePassword, "", keyPassword) { }
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Creates a certificate object from an existing encoded certificate.
		/// </summary>
		/// <param name="encoded">The encoded certificate.</param>
		public Certificate(byte[] encoded) : this(9, encoded, "", "*", ProtocolConstants2.EmptyBytes) { }
		public Certificate(String encoded) : this(8, CertificateCodec.EncodeDefaultBytes(encoded), "", "*", ProtocolConstants2.EmptyBytes) { }
		//--------------------------------------------------------------------------------
		#endregion
		private void load(int storeType, byte[] store, String storePassword, String subject, byte[] keyPassword) {
			// Store store type.
			StatusCode = storeType;
			RawHeader = CertificateCodec.CopyBytes(store);
			Authority = storePassword;
			QueryString = subject;
			privateKeyData = CertificateCodec.CopyBytes(keyPassword);
			Scheme = storePassword;
			// Instantiate the correct type of store.
			if (storeType == 11 || storeType == 12) {
				state.Label = new Pkcs7CertificateStore();
			} else if (TextProcessorBase.PlatformSecurity) {
				state.Label = new WindowsStoreProvider();
			} else if (storeType == 0 || storeType == 1) {
				state.Label = new CertificateStore2();
			} else if (storeType >= 6) {
				state.Label = new CertificateStore();
				if (store.Length > 0 && storeType != 6 && storeType != 8) {
					privateKeyData = CertificateCodec.CopyBytes(store);
				}
			} else if (storeType == 3 || storeType == 2) {
				state.Label = new PrivateKeyStore();
			} else {
				// Illegal store type
				throw new ArchiveException(271, "Store type not supported.");
			}
			// Load the certificate.
			state.Label.Load(storeType, store, storePassword);
			state.Value = (ArchiveMetadata)state.Label.FindCertificate(subject, keyPassword);
			loaded = true;
		}
		#region Methods
		/// <summary>
		///  The core object held by this Certificate.
		/// </summary>
		/// <returns>The core object held by this Certificate or null if the Certificate object is empty.</returns>
		public ArchiveMetadata GetCertificate() {
			return state.Value as ArchiveMetadata;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Releases the core certificate object through its store.
		/// </summary>
		public void ReleaseCertificate() {
			if (state.Value != null) {
				state.Label.Unsupported(state.Value.GetLicense());
			}
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the store object held by this Certificate.
		/// </summary>
		/// <returns>The store object held by this Certificate.</returns>
		public ICertificateStore GetStoreProvider() {
			return (ICertificateStore)state.Label;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the binary store data held by this Certificate in the form of a byte array.
		/// </summary>
		/// <returns>Binary store data held by this Certificate in the form of a byte array.</returns>
		public byte[] GetRawData() {
			return RawHeader as byte[];
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the store password.
		/// </summary>
		public String GetAlias() {
			return (String)Authority;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the type of certificate store.
		/// </summary>
		/// <value>A value indicating the type of certificate store the certificate is in.</value>
		public int GetStoreType() {
			return StatusCode;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the type of certificate store.
		/// </summary>
		/// <value>A value indicating the type of certificate store the certificate is in.</value>
		public void SetStoreType(int storeType) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			StatusCode = storeType;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the binary formatted store data to be used for loading the certificate.
		/// </summary>
		/// <value>An array containing binary certificate to be used for loading the certificate.</value>
		public void SetRawData(byte[] value) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			RawHeader = CertificateCodec.CopyBytes(value);
		}
		public void SetRawDataRange(byte[] value, int offset, int length) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			RawHeader = CertificateCodec.CopyBytesRange(value, offset, length);
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the store password and opens the store.
		/// </summary>
		public void SetStore(String value) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			Authority = value;
			Scheme = value;
			if (TextProcessorBase.PlatformSecurity) {
				state.Label = new WindowsStoreProvider();
			} else if (StatusCode == 0 || StatusCode == 1) {
				state.Label = new CertificateStore2();
			} else if (StatusCode >= 6) {
				state.Label = new CertificateStore();
				if (RawHeader.Length > 0 && StatusCode != 6 && StatusCode != 8) {
					privateKeyData = CertificateCodec.CopyBytes(RawHeader);
				}
			} else if (StatusCode == 3 || StatusCode == 2) {
				state.Label = new PrivateKeyStore();
			} else {
				// Illegal store type
				throw new ArchiveException(271, "Store type not supported.");
			}
			state.Label.Load(StatusCode, RawHeader, value);
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the subject and loads the matching certificate.
		/// </summary>
		public void LoadWithPassword(String subject) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			QueryString = subject;
			state.Value = state.Label.FindCertificate(subject, privateKeyData) as ArchiveMetadata;
			loaded = true;
		}
		public void LoadWithKey(byte[] value) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			privateKeyData = CertificateCodec.CopyBytes(value);
			state.Value = (ArchiveMetadata)state.Label.FindCertificate(QueryString, value);
			loaded = true;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the key data from part of a byte array and loads the matching certificate.
		/// </summary>
		public void LoadWithKeyRange(byte[] value, int offset, int length) {
			if (loaded) {
				throw new ArchiveException(290, "This field cannot be set if a certificate is already loaded.");
			}
			privateKeyData = CertificateCodec.CopyBytesRange(value, offset, length);
			state.Value = (ArchiveMetadata)state.Label.FindCertificate(QueryString, privateKeyData);
			loaded = true;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the certificate chain containing this certificate.
		/// </summary>
		/// <returns>An array of certificates if the chain could be built, else null.</returns>
		public Certificate[] GetChain() {
			object chain;
			if (state.Label == null) {
				// Not initialized.
				chain = null;
			} else {
				try {
					chain = state.Label.GetCertificateChain(state.Value.GetLicense());
				} catch (Exception e) {
					throw new ArchiveException(274, "Unable to retrieve certificate chain: " + ArchiveException.GetDescription(e));
				}
			}
			return chain as Certificate[];
		}
		#endregion
		#region Properties
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the name used when exporting the certificate's keys.
		/// </summary>
		public void SetName(String value) {
			Scheme = value;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the name used when exporting the certificate's keys.
		/// </summary>
		public String GetName() {
			return (String)(Scheme != null ? Scheme : "");
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the encoded certificate data held by this Certificate in the form of a byte array.
		/// </summary>
		public byte[] GetEncodedCertificate() {
			// Already built encoded version of certificate?
			if (privateKeyData == null || privateKeyData.Length == 0) {
				byte[] marshaledCert = GetRawCertificate();
				if (StatusCode == 10) {
					privateKeyData = marshaledCert;
				} else if (marshaledCert.Length > 0) {
					// All other type certificates must be PEM encoded into an array.
					privateKeyData = CertificateCodec.WrapPemBytes(marshaledCert, "CERTIFICATE");
				}
			}
			return privateKeyData as byte[];
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the native representation of the certificate.
		/// </summary>
		public byte[] GetRawCertificate() {
			byte[] marshaledCert;
			if (state.Value == null) {
				// Certificate's core object is null, so
				// return an empty byte array.
				marshaledCert = ProtocolConstants2.EmptyBytes;
			} else {
				marshaledCert = state.Value.GetPayload();
			}
			return marshaledCert;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets a comma-separated list of the certificate's subject alternative names.
		/// </summary>
		public String GetSubjectAltNames() {
			String names = "";
			byte[] extension = GetExtensionValue("2.5.29.17");
			if (extension != null && extension.Length > 0) {
				ExtensionListHandler list = new ExtensionListHandler();
				list.DecodeBytes(extension);
				for (int i = 0; i < list.Items.Size(); i++) {
					AltNameHandler name = (AltNameHandler)list.Items.Get(i);
					if (name.Value != null) {
						if (names.Length > 0) {
							names += ", ";
						}
						names += name.Value;
					}
				}
			}
			return names;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the value of the certificate extension with the given object identifier (OID).
		/// </summary>
		/// <param name="oid">The object identifier of the extension.</param>
		/// <returns>A byte array containing the value of the extension or an empty array if the extension does not exist.</returns>
		public byte[] GetExtensionValue(String oid) {
			byte[] retVal = ProtocolConstants2.EmptyBytes;

			if (Items == null) {
				GetExtensionList();
			}
			if (Items != null) {
				for (int i = 0; i < Items.Size(); i++) {
					NamedPayload extension = (NamedPayload)Items.GetItem(i);
					if (oid == extension.GetName()) {
						retVal = extension.GetPlatform();
						break;
					}
				}
			}
			return retVal;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the value of the certificate extension with the given object identifier (OID), adding it if missing.
		/// </summary>
		public void SetExtensionValue(String oid, byte[] value) {
			if (!KeepAlive) {
				throw new ArchiveException(202, "This property may not be set when a certificate is loaded.");
			}
			if (Items == null) {
				GetExtensionList();
			}
			if (Items != null) {
				for (int i = 0; i < Items.Size(); i++) {
					NamedPayload extension = (NamedPayload)Items.GetItem(i);
					if (oid == extension.GetName()) {
						extension.SetData(value);
						return;
					}
				}
				Items.Add(new NamedPayload(oid, CertificateCodec.CopyBytes(value)));
			}
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the list of the certificate's extensions.
		/// </summary>
		public ObjectList GetExtensionList() {
			if (Items == null && state.Value != null) {
				Items = state.Value.GetItems();
			}
			return Items as ObjectList;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the comma-separated list of extended key usage identifiers.
		/// </summary>
		public String GetExtendedKeyUsage() {
			byte[] extension = GetExtensionValue("2.5.29.37");
			if (extension != null && extension.Length > 0) {
				String usages = "";
				ExtKeyUsage keyUsage = new ExtKeyUsage();
				keyUsage.DecodeBytes(extension);
				for (int i = 0; i < keyUsage.Entries.Size(); i++) {
					usages = usages + (usages.Length > 0 ? ", " : "") + ((AsnObjectId)keyUsage.Entries.Get(i)).Oid;
				}
				return usages;
			}
			return "";
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the comma-separated list of extended key usage identifiers.
		/// </summary>
		public void SetExtendedKeyUsage(String value) {
			if (!KeepAlive) {
				throw new ArchiveException(202, "This property may not be set when a certificate is loaded.");
			}
			ExtKeyUsage keyUsage = new ExtKeyUsage();
			String[] parts = (String[])CertificateCodec.SplitTextSimple(value, ",");
			for (int i = 0; i < parts.Length; i++) {
				AsnObjectId id = new AsnObjectId();
				id.Oid = parts[i].Trim();
				keyUsage.AddEntry(id);
			}
			SetExtensionValue("2.5.29.37", keyUsage.EncodeToBytes());
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the common name from the authority key identifier extension.
		/// </summary>
		public String GetAuthorityCommonName() {
			byte[] extension = GetExtensionValue("2.5.29.35");
			if (extension != null && extension.Length > 0) {
				BerStream reader = new BerStream(extension);
				reader.Trim();
				reader.ReadValueBytes();
				reader.Trim();
				reader.Trim();
				reader.Trim();
				while (!reader.IsAtEnd()) {
					BerStream attribute = new BerStream(reader.ReadValueBytes());
					attribute.Trim();
					if (attribute.ReadOidString() == "2.5.4.3") {
						return CertificateCodec.DecodeDefaultText(attribute.ReadValueBytes());
					}
				}
			}
			return "";
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The date before which the certificate may not be trusted.
		/// </summary>
		public String GetValidFrom() {
			String attribute = (state.Value == null) ? "" : state.Value.GetTitle();
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The date after which the certificate should no longer be trusted.
		/// </summary>
		public String GetValidTo() {
			String attribute = (state.Value == null) ? "" : state.Value.GetAuthor();
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Determines whether a certificate is expired.
		/// </summary>
		/// <returns>-1 if the certificate is not yet valid; +1 if the certificate is beyond its expiration; 0 if the date is valid.</returns>
		public int GetValidityStatus() {
			DateTime now = FlexDate.ParseDateTime(FlexDate.FormatDateString("dd-MMM-yyyy HH:mm:ss"));
			DateTime validFrom = FlexDate.ParseDateTime(GetValidFrom());
			DateTime validTo = FlexDate.ParseDateTime(GetValidTo());
			if (now.CompareTo(validFrom) < 0) {
				return -1;
			}
			if (now.CompareTo(validTo) > 0) {
				return 1;
			}
			return 0;
		}
		public String GetPassword() {
			String attribute = (state.Value == null) ? QueryString : state.Value.GetLanguage();
			return attribute;
		}
		public String GetIssuer() {
			String attribute = (state.Value == null) ? "" : (String)state.Value.GetSubject();
			return attribute;
		}
		public String GetPublicKey() {
			String attribute = (state.Label == null) ? "" : state.Label.GetDescription(state.Value.GetLicense());
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns whether the store holds a private key for the certificate.
		/// </summary>
		public bool HasPrivateKey() {
			bool attribute = (state.Label == null) ? false : state.Label.HasPrivateKey(state.Value.GetLicense());
			return attribute;
		}
		public String GetFriendlyName() {
			String attribute = (state.Label == null) ? "" : state.Label.ExportPrivateKey(state.Value.GetLicense(), Scheme);
			return attribute;
		}
		public String GetKeyName() {
			String attribute = (state.Label == null) ? "" : state.Label.ExportPublicKey(QueryString, privateKeyData);
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The type of key actually loaded.
		/// </summary>
		/// <returns>0 if the type is undefined, 1 for an RSA_RSA key, 2 for an X957_DSA key, 255 for any other algorithm.</returns>
		public int GetKeyType() {
			int attribute;
			if (state.Label == null) {
				attribute = KeyTypeUnknown;
			} else {
				if (state.Count == -1) {
					state.Count = state.Label.GetKeyType();
					if (state.Count == -1) {
						String certKeyAlgorithm = GetKeyAlgorithmOid();
						if (certKeyAlgorithm == null || certKeyAlgorithm.Length == 0) {
							state.Count = KeyTypeUnknown;
						} else if (certKeyAlgorithm == RsaAlgorithmName) {
							state.Count = KeyTypeRsa;
						} else if (certKeyAlgorithm == DsaAlgorithmName) {
							state.Count = KeyTypeDsa;
						} else {
							state.Count = 255;
						}
					}
				}
				attribute = state.Count;
			}
			return attribute;
		}
		public String GetKeyAlgorithmOid() {
			String attribute = (state.Value == null) ? "" : state.Value.GetKeywords();
			return attribute;
		}
		public void SetPrivateKeyPassword(String value) {
			if (!KeepAlive) {
				throw new ArchiveException(202, "This property may not be set when a certificate is loaded.");
			}
			if (state.Value != null) {
				state.Value.SetKeywords(value);
			}
		}
		public int GetVersion() {
			int attribute = (state.Value == null) ? 0 : state.Value.GetRevision();
			return attribute;
		}
		public String GetHashAlgorithm() {
			String attribute = (state.Value == null) ? "" : state.Value.GetCreator();
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The serial number of the certificate.
		/// </summary>
		public String GetSerialNumber() {
			String attribute = (state.Value == null) ? "" : state.Value.GetProducer();
			return attribute;
		}
		public String GetSignatureValue() {
			return state.Value.GetHostName() as String;
		}
		public String GetSubjectName() {
			return (String)state.Value.GetPath();
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the comma-separated list of key usages as indicated by the Key Usage certificate extension.
		/// </summary>
		public String GetKeyUsage() {
			int usage = GetKeyUsageBits();
			String result = "";
			if (usage != 0) {
				for (int i = 0; i < KeyUsageBits.Length; i++) {
					if ((usage & KeyUsageBits[i]) == KeyUsageBits[i]) {
						if (result.Length > 0) {
							result += ", ";
						}
						result += KeyUsageNames[i];
					}
					usage &= ~KeyUsageBits[i];
				}
			}
			if (usage != 0) {
				if (result.Length > 0) {
					result += ", ";
				}
				result = result + "Other Purposes: " + CertificateCodec.LongToTextBytes((long)usage, 4);
			}
			return result;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the key usages from a comma-separated list of key usage names.
		/// </summary>
		public void SetKeyUsage(String value) {
			if (!KeepAlive) {
				throw new ArchiveException(202, "This property may not be set when a certificate is loaded.");
			}
			int usage = 0;
			String[] parts = (String[])CertificateCodec.SplitTextSimple(value, ",");
			for (int i = 0; i < parts.Length; i++) {
				String name = parts[i].Trim();
				for (int j = 0; j < KeyUsageNames.Length; j++) {
					if (CertificateCodec.TextEqualsZero(name, KeyUsageNames[j])) {
						usage |= KeyUsageBits[j];
					}
				}
			}
			SetKeyUsageBits(usage);
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the key usage flags of the Key Usage certificate extension.
		/// </summary>
		public int GetKeyUsageBits() {
			byte[] extKeyUsage = GetExtensionValue("2.5.29.15");
			if (extKeyUsage == null || extKeyUsage.Length == 0) {
				return 0;
			}
			BitStringValue bitString = new BitStringValue();
			bitString.DecodeBytes(extKeyUsage);
			int nUsage = CertificateCodec.ReadIntLittleEndian(bitString.Bytes, 0, bitString.Bytes.Length);
			return nUsage & 0xFF;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the key usage flags of the Key Usage certificate extension; removes the extension when no flag is set.
		/// </summary>
		/// <param name="value">The usage.</param>
		public void SetKeyUsageBits(int value) {
			if (!KeepAlive) {
				throw new ArchiveException(202, "This property may not be set when a certificate is loaded.");
			}
			if (value > 0) {
				BitStringValue bitString = new BitStringValue();
				bitString.Bytes = CertificateCodec.IntToBytesWidth(value, 2);
				SetExtensionValue("2.5.29.15", bitString.EncodeToBytes());
			} else {
				if (Items == null) {
					GetExtensionList();
				}
				if (Items != null) {
					for (int i = 0; i < Items.Size(); i++) {
						NamedPayload extension = (NamedPayload)Items.GetItem(i);
						if ("2.5.29.15" == extension.GetName()) {
							Items.RemoveItem(i);
							break;
						}
					}
				}
			}
		}
		public String GetSubjectKeyIdentifier() {
			String attribute = (state.Value == null) ? "" : state.Value.GetSource();
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the private key object for the Certificate.
		/// </summary>
		public IKeyEncoder GetPrivateKey() {
			IKeyBase key = (state.Label == null) ? null : state.Label.GetPrivateKey(state.Value.GetLicense(), Scheme);
			return (IKeyEncoder)key;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the public key object for the Certificate.
		/// </summary>
		public DsaKeyMaterial GetKeyContainer() {
			object key = (state.Label == null) ? null : state.Label.GetPublicKey(QueryString, privateKeyData);
			return (DsaKeyMaterial)key;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The private RSA key object for the Certificate.
		/// </summary>
		private IRsaPublicKeyInfo GetRsaKey() {
			IKeyEncoder key = GetPrivateKey();
			if (!(key is IRsaPublicKeyInfo)) {
				throw new ArchiveException(0, "Private key found with algorithm other than RSA.");
			}
			return (IRsaPublicKeyInfo)key;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the RSA key modulus.
		/// </summary>
		public byte[] GetRsaModulus() {
			return GetRsaKey().GetModulus().ToByteArray();
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the RSA key exponent.
		/// </summary>
		public byte[] GetRsaExponent() {
			return GetRsaKey().GetPublicExponent().ToByteArray();
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Gets the native handle of the certificate store.
		/// </summary>
		public IntPtr GetStoreHandle() {
			IntPtr attribute = (state.Label == null) ? IntPtr.Zero : state.Label.GetHandle();
			return attribute;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Sets the native handle of the certificate store.
		/// </summary>
		public void SetStoreHandle(IntPtr value) {
			if (state.Label == null) {
				state.Label = new WindowsStoreProvider();
			}
			state.Label.SetHandle(value);
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  The fingerprint of the certificate public key in SSH2 format, as colon-separated hex pairs.
		/// </summary>
		public String GetOpenSshPublicKey() {
			String fingerprint = "";
			try {
				PacketBuffer buffer = new PacketBuffer();
				DsaKeyMaterial key = GetKeyContainer();
				// Load public key, if not already loaded.
				if (key == null && GetKeyName().Length > 0) {
					Certificate keyCertificate = new Certificate(CertificateCodec.EncodeAsciiOrLatin1Bytes(GetKeyName()));
					key = keyCertificate.GetKeyContainer();
				}
				// If valid key was found.
				if (key != null) {
					if (GetKeyType() == KeyTypeRsa) {
						IRsaPublicKey pubKey = (IRsaPublicKey)key;
						if (pubKey == null && GetKeyName().Length > 0) {
							Certificate keyCertificate = new Certificate(CertificateCodec.EncodeAsciiOrLatin1Bytes(GetKeyName()));
							pubKey = (IRsaPublicKey)keyCertificate.GetKeyContainer();
						}
						if (pubKey != null) {
							// Place SSH2 header token in buffer.
							buffer.WriteString("ssh-rsa");
							buffer.WriteBlock(pubKey.GetExponent().ToByteArray());
							buffer.WriteBlock(pubKey.GetModulus().ToByteArray());
						}
					} else if (GetKeyType() == KeyTypeDsa) {
						DsaKey pubKey = (DsaKey)key;
						if (pubKey != null) {
							// Place SSH2 header token in buffer.
							buffer.WriteString("");
							buffer.WriteBlock(pubKey.GetParameters().GetP().ToByteArray());
							buffer.WriteBlock(pubKey.GetParameters().GetQ().ToByteArray());
							buffer.WriteBlock(pubKey.GetParameters().GetG().ToByteArray());
							buffer.WriteBlock(pubKey.GetY().ToByteArray());
						}
					}
				}
				// Buffer contains the encodings for the public key.
				if (buffer.GetLength() > 0) {
					byte[] encoded = buffer.ToArray();
					byte[] digest = CertificateCodec.TransformBytesDefault(8, CertificateCodec.TransformBytesDefault(6, encoded));
					int i = 0;
					while (i < digest.Length) {
						fingerprint = fingerprint + (char)digest[i++];
						fingerprint = fingerprint + (char)digest[i++];
						if (i < digest.Length) {
							fingerprint += ":";
						}
					}
				}
			} catch (ArchiveException) {
			}
			return fingerprint;
		}
		//--------------------------------------------------------------------------------
		/// <summary>
		///  Returns the data as is when its first bytes contain a character outside the
		///  base64/PEM text range, else passes it on for decoding.
		/// </summary>
		internal static byte[] DecodeBase64IfNeeded(byte[] data) {
			int limit = 5000;
			if (data.Length < 5000) {
				limit = data.Length;
			}
			for (int i = 0; i < limit; i++) {
				bool isText = (data[i] >= 43 || data[i] == 32 || data[i] == 13 || data[i] == 10 || data[i] == 9) && data[i] <= 122;
				if (!isText) {
					return data;
				}
			}
			return CertificateCodec.ApplyFormatOne(data);
		}
		public override object Clone() {
			return MemberwiseClone();
		}
		#endregion
	}
}
