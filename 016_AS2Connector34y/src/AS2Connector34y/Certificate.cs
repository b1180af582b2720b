using System;
using System.Collections;
using nsoftware.Sys.Internal.Public.Ws2_32;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;
using Microsoft.VisualBasic.CompilerServices;
using nsoftware.Sys.Internal.Public.Openssl;
using nsoftware.Sys.Internal.Public.Crypto001;
using nsoftware.Sys.Internal.Public.Asn001;

namespace AS2Connector34y
{
	internal sealed class Certificate : EdiNodeBase, CertificateAdapter, IDisposable
	{
		protected internal static int[] KeyUsageBits;

		protected internal static string[] KeyUsageNames;
		private byte[] encodedCertificate;

		private string storeAlias;

		private int keyAlgorithmId;

		private int storeType;

		private SegmentArrayList extensions;
		private bool editable;
		nsoftware.Sys.Internal.Public.Ws2_32.HostRecord state = new nsoftware.Sys.Internal.Public.Ws2_32.HostRecord();

		string[] CertificateAdapter.J()
		{
			return new string[]
			{
				"StoreType",
				"Store",
				"StorePassword",
				"Subject"
			};
		}

		bool CertificateAdapter.GetCharsetName()
		{
			return true;
		}

		public void Dispose()
		{
			// Only the store is reset; the certificate settings and extension list are left
			// untouched.
			if (state.Connection != null) {
				state.Connection.Reset();
			}
		}

		public Certificate()
		{
			state.Address =  CertificateCodec.EncodeDefault("MY");
			state.HostName =  "";
			this.storeAlias = "";
			state.DomainName =  "";
			state.ScopeId =  "";
			this.keyAlgorithmId = -1;
			this.storeType = 0;
			this.encodedCertificate = ParserBase.EmptyBytes;
			state.Options =  null;
			extensions = null;
			state.Connection =  null;
			editable = false;
			state.IsEnabled = false;
			// A default-constructed certificate stays editable so properties and extensions can be
			// set on it; the settings and store constructors clear this flag.
			editable = true;
			state.Options =  new ConnectionSettings();
		}

		public Certificate(ConnectionSettings settings)
		{
			state.Address =  CertificateCodec.EncodeDefault("MY");
			state.HostName =  "";
			this.storeAlias = "";
			state.DomainName =  "";
			state.ScopeId =  "";
			this.keyAlgorithmId = -1;
			this.storeType = 0;
			this.encodedCertificate = ParserBase.EmptyBytes;
			state.Options =  null;
			extensions = null;
			state.Connection =  null;
			editable = false;
			state.IsEnabled = false;
			state.Options =  settings;
			editable = false;
		}

		public Certificate(int storeType, byte[] store, string storePassword, string subject, byte[] certEncoded) : this()
		{
			// Certificates loaded from a store are read-only, which turns the setters below into
			// exceptions.
			editable = false;
			Initialize(storeType, store, storePassword, subject, certEncoded);
		}

		public Certificate(int storeType, byte[] store, string storePassword, string subject) : this(storeType, store, storePassword, subject, ParserBase.EmptyBytes)
		{
		}

		public Certificate(int storeType, string store, string storePassword, string subject) : this(storeType, CertificateCodec.EncodeDefault(store), storePassword, subject, ParserBase.EmptyBytes)
		{
		}

		/// <summary>
		/// Raw bytes load as store type 9 and strings as type 8; the subject "*" is passed as the
		/// selector in both cases.
		/// </summary>
		public Certificate(byte[] certEncoded) : this(9, certEncoded, "", "*", ParserBase.EmptyBytes)
		{
		}

		public Certificate(string certEncoded) : this(8, CertificateCodec.EncodeDefault(certEncoded), "", "*", ParserBase.EmptyBytes)
		{
		}

		private void Initialize(int type, byte[] store, string password, string subject, byte[] encoded)
		{
			this.storeType = type;
			state.Address =  CertificateCodec.CopyBytes(store);
			state.DomainName =  password;
			state.ScopeId =  subject;
			this.encodedCertificate = CertificateCodec.CopyBytes(encoded);
			state.HostName =  password;
			// The store must exist before the lookup below, because GetCertificateByData runs on
			// the store that CreateStore creates.
			CreateStore();
			// The lookup is given the caller's encoded bytes, not encodedCertificate, which
			// CreateStore may have just replaced with the store bytes.
			state.Options =  state.Connection.GetCertificateByData(subject, encoded);
			this.storeAlias = subject;
			// IsEnabled becomes true only after the store has loaded and the lookup has finished,
			// so a throw in either step leaves it false.
			state.IsEnabled = true;
		}

		private void CreateStore()
		{
			// Types 11 and 12 always use the PKCS#7 store, even when the platform security API is
			// selected.
			if (this.storeType == 11 || this.storeType == 12)
			{
				state.Connection =  new Pkcs7CertificateStore();
			}
			else
			{
				if (ComponentBase.UsePlatformSecurityApi)
				{
					state.Connection =  new CertStore();
				}
				else
				{
					if (this.storeType == 0 || this.storeType == 1)
					{
						state.Connection =  new CertificateStore2();
					}
					else
					{
						if (this.storeType >= 6)
						{
							state.Connection =  new CertificateStore();
							// For file-based types other than 6 and 8, the store bytes are the
							// certificate itself, so they are copied into encodedCertificate here.
							if (state.Address.Length > 0 && this.storeType != 6 && this.storeType != 8)
							{
								this.encodedCertificate = CertificateCodec.CopyBytes(state.Address);
							}
						}
						else
						{
							if (this.storeType == 3 || this.storeType == 2)
							{
								state.Connection =  new Pkcs12CertificateStore();
							}
							else
							{
								// Only types 0-3, 6 and above, 11 and 12 are accepted here; types
								// 4 and 5 reach this throw unless the platform API is in use.
								throw new ConnectorException2(271, "Store type not supported.");
							}
						}
					}
				}
			}
			// Every branch either assigns Connection or throws, so Load never runs on a null
			// store.
			state.Connection.Load(this.storeType, state.Address, state.DomainName);
		}

		public void LoadStoreItem(string subject, string password)
		{
			state.Options =  state.Connection.GetCertificate(subject, password);
		}

		public ConnectionSettings GetCharsetName()
		{
			return state.Options;
		}

		public ICertificateStore GetStore()
		{
			return state.Connection;
		}

		public bool IsReadOnly()
		{
			return editable;
		}

		public void SetReadOnly(bool value)
		{
			editable = value;
		}

		public byte[] GetOsMajorVersion()
		{
			return state.Address;
		}

		public string GetPassword()
		{
			return state.DomainName;
		}

		public int GetStoreType()
		{
			return this.storeType;
		}

		public Certificate[] GetCertificateChain()
		{
			Certificate[] result;
			if (state.Connection != null) {
				try {
					// Any store error here is rethrown as error 274 carrying the inner message.
					result = state.Connection.FindCertificates(state.Options.O());
				}
				catch (Exception ex) {
					throw new ConnectorException2(274, "Unable to retrieve certificate chain: " + ConnectorException2.GetMessage(ex));
				}
				return result;
			}
			result = null;
			return result;
		}

		public byte[] GetData()
		{
			byte[] result;
			if (KeyConverter.SerialCounter == 1) {
				result = this.GetPkcs7();
			} else {
				result = this.GetCertificateBytes();
			}
			return result;
		}

		public byte[] GetCertificateBytes()
		{
			if (this.encodedCertificate == null || this.encodedCertificate.Length == 0)
			{
				byte[] array = this.GetItemData();
				// Types 13 and 10 keep the raw item bytes, and every other type wraps them as PEM
				// with the CERTIFICATE label; the result is cached, so later calls skip this step.
				if (this.storeType == 13 || this.storeType == 10) {
					this.encodedCertificate = array;
				} else {
					// Empty item bytes are not cached, so the next call tries again.
					if (array.Length > 0) {
						this.encodedCertificate = CertificateCodec.EncodePem(array, "CERTIFICATE");
					}
				}
			}
			return this.encodedCertificate;
		}

		public byte[] GetPkcs7Chain()
		{
			Certificate[] array = this.GetCertificateChain();
			ContentInfo contentInfo = Pkcs7CertificateStore.CreatePkcs7();
			int num = 0;
			// A null chain, returned when no store is loaded, throws at this loop.
			while (num < array.Length)
			{
				byte[] data = array[num].GetItemData();
				Pkcs7CertificateStore.AddContent(contentInfo, data);
				num++;
			}
			return contentInfo.W() as byte[];
		}

		public byte[] GetPkcs7()
		{
			byte[] result = this.GetEncodedData(true);
			return result;
		}

		public byte[] GetEncodedData(bool includePrivateKey)
		{
			byte[] result;
			if (state.Options == null) {
				result = ParserBase.EmptyBytes;
			} else {
				byte[] array = this.GetItemData();
				string text = "";
				// When the settings report enabled, or there are no item bytes, key XML is used;
				// otherwise the certificate is wrapped as base64 in an X509Data element.
				if (state.Options.IsEnabled() || array == null || array.Length <= 0) {
					if (includePrivateKey) {
						// Text from GetPublicKeyXml is tried first when requested, and
						// GetPrivateKeyXml is the fallback whenever it comes back null or empty.
						text = this.GetPublicKeyXml();
					}
					if (CertificateCodec.IsNullOrEmpty(text))
					{
						text = this.GetPrivateKeyXml();
					}
				}
				else
				{
					text = "<X509Data><X509Certificate>";
					text = text + CertificateCodec.BytesToString(CertificateCodec.RunTransform(array, 0, array.Length, true, 72));
					text = text + "</X509Certificate></X509Data>";
				}
				result = CertificateCodec.EncodeDefault(text);
			}
			return result;
		}

		public byte[] GetItemData()
		{
			byte[] array;
			byte[] result;
			if (state.Options == null) {
				array = ParserBase.EmptyBytes;
				result = array;
			} else {
				array = state.Options.GetKeyBytes();
				result = array;
			}
			return result;
		}

		public string GetSubjectAltName()
		{
			object obj = GetExtension("2.5.29.17");
			object result;
			if (obj != null && ((byte[])obj).Length > 0) {
				result = KeyConverter.FormatSubjectAltNames((byte[])obj);
			} else {
				result = "";
			}
			return (string)result;
		}

		public void SetSubjectAltName(string value)
		{
			this.SetExtension("2.5.29.17", KeyConverter.ParseSubjectAltNames(value).W());
		}

		public byte[] GetExtension(string oid)
		{
			byte[] result = ParserBase.EmptyBytes;
			if (extensions == null) {
				this.LoadExtensions();
			}
			if (extensions != null) {
				int num = 0;
				while (num < extensions.CountItems())
				{
					ContentPart part = (ContentPart)extensions.GetAt(num);
					// OIDs are compared as exact strings, and the first matching extension wins.
					if (ConnectorBase.AreEqual<string, string>(oid, part.GetText(), 186, '\u0083')) {
						result = part.GetData();
						return result;
					}
					num++;
				}
			}
			return result;
		}

		public void SetExtension(string oid, byte[] value)
		{
			// This check comes before the extension list is loaded, so a read-only certificate
			// never loads it just to throw.
			if (!editable) {
				throw new ConnectorException2(202, "This property may not be set when a certificate is loaded.");
			}
			if (extensions == null) {
				this.LoadExtensions();
			}
			if (extensions != null) {
				int num = 0;
				while (num < extensions.CountItems())
				{
					ContentPart part = (ContentPart)extensions.GetAt(num);
					if (ConnectorBase.AreEqual<string, string>(oid, part.GetText(), 354, 'ś')) {
						part.SetData(value);
						return;
					}
					num++;
				}
				// An OID that is not present is appended as a new extension holding a copy of the
				// value.
				nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(extensions, new ContentPart(oid, CertificateCodec.CopyBytes(value), false), 40, 91);
				return;
			}
		}

		public SegmentArrayList LoadExtensions()
		{
			if (extensions == null && state.Options != null)
			{
				extensions = state.Options.GetAttributes();
			}
			SegmentArrayList result = extensions;
			return result;
		}

		public string GetSubjectName()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.HB();
			}
			return result;
		}

		public string GetValidFrom()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.Title();
			}
			return result;
		}

		public string GetValidTo()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.F();
			}
			return result;
		}

		public int CheckValidity()
		{
			// The current time is formatted and reparsed so it goes through the same parser as the
			// validity dates; -1 means not yet valid, 1 means expired, and 0 means in range.
			DateTime dateTime = HttpDate.ParseWithDst(HttpDate.FormatNow("dd-MMM-yyyy HH:mm:ss"));
			DateTime dateTime2 = HttpDate.ParseWithDst(this.GetValidFrom());
			DateTime dateTime3 = HttpDate.ParseWithDst(this.GetValidTo());
			int result;
			if (dateTime.CompareTo(dateTime2) < 0) {
				result = -1;
			} else {
				if (dateTime.CompareTo(dateTime3) > 0) {
					result = 1;
				} else {
					result = 0;
				}
			}
			return result;
		}

		public string GetFriendlyName()
		{
			string result;
			if (state.Options == null) {
				result = state.ScopeId;
			} else {
				result = state.Options.U();
			}
			return result;
		}

		public string GetStoreAlias()
		{
			return this.storeAlias;
		}

		public string GetThumbprint()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.j();
			}
			return result;
		}

		public bool HasPrivateKey()
		{
			bool result;
			if (state.Connection == null) {
				result = false;
			} else {
				result = state.Connection.HasPrivateKey(state.Options.O());
			}
			return result;
		}

		public string GetKeyContainer()
		{
			string result;
			if (state.Connection == null) {
				result = "";
			} else {
				result = state.Connection.ExportPublicKey(state.ScopeId, this.encodedCertificate);
			}
			return result;
		}

		public string GetPublicKeyXml()
		{
			string result;
			// The public-key XML is empty unless the store reports a private key.
			if (state.Connection == null || !this.HasPrivateKey()) {
				result = "";
			} else {
				result = KeyConverter.ExportKeyXml(this, true);
			}
			return result;
		}

		public string GetPrivateKeyXml()
		{
			string result;
			if (state.Connection == null) {
				result = "";
			} else {
				result = KeyConverter.ExportKeyXml(this, false);
			}
			return result;
		}

		public int GetKeyAlgorithmId()
		{
			int result;
			if (state.Connection == null) {
				result = 0;
			} else {
				// -1 marks an unresolved algorithm, so the store is asked only once and the answer
				// is cached.
				if (this.keyAlgorithmId == -1) {
					this.keyAlgorithmId = state.Connection.GetKeyType();
					if (this.keyAlgorithmId == -1) {
						object obj = this.GetKeyAlgorithmName();
						// A blank name gives 0; an unrecognized name gives 255.
						if (obj is string && Operators.CompareString((string)obj, "", false) != 0) {
							if (ConnectorBase.AreEqual<string, string>((string)obj, "RSA_RSA", 177, '\u0088')) {
								this.keyAlgorithmId = 1;
							} else {
								if (ConnectorBase.AreEqual<string, string>((string)obj, "X957_DSA", 276, 'ĭ')) {
									this.keyAlgorithmId = 2;
								} else {
									this.keyAlgorithmId = 255;
								}
							}
						} else {
							this.keyAlgorithmId = 0;
						}
					}
				}
				result = this.keyAlgorithmId;
			}
			return result;
		}

		public string GetKeyAlgorithmName()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.s();
			}
			return result;
		}

		public string GetSignatureAlgorithm()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.i();
			}
			return result;
		}

		public string GetHashAlgorithm()
		{
			string result;
			if (state.Options == null) {
				result = "";
			} else {
				result = state.Options.x();
			}
			return result;
		}

		public string GetSerialNumber()
		{
			// Unlike the other getters, this one has no null check on the settings.
			return state.Options.P();
		}

		public string GetKeyUsages()
		{
			int num = this.GetKeyUsageFlags();
			string text = "";
			if (num != 0) {
				for (int i = 0; i < Certificate.KeyUsageBits.Length; i++) {
					if ((num & Certificate.KeyUsageBits[i]) == Certificate.KeyUsageBits[i]) {
						if (Operators.CompareString(text, "", false) > 0) {
							text += ", ";
						}
						text += Certificate.KeyUsageNames[i];
					}
					// Bits are cleared as they are checked, so whatever remains after the loop is
					// a bit not listed in KeyUsageBits; for example 0x1A0 keeps 0x100 after
					// clearing 0x80 and 0x20.
					num &= ~Certificate.KeyUsageBits[i];
				}
			}
			// Leftover bits are appended as hex text after the named usages, separated by a comma
			// when names came first.
			if (num != 0) {
				if (Operators.CompareString(text, "", false) > 0) {
					text += ", ";
				}
				text = text + "Other Purposes: " + CertificateCodec.LongToBytesText(num, 4);
			}
			return text;
		}

		public void SetKeyUsages(string value)
		{
			if (!editable) {
				throw new ConnectorException2(202, "This property may not be set when a certificate is loaded.");
			}
			int num = 0;
			string[] array = CertificateCodec.SplitValuesSimple(value, ",");
			int i = 0;
			while (i < array.Length) {
				string text = EdiElementNode2.NormalizeDirectory<string>(array[i], 153, 140);
				for (int j = 0; j < Certificate.KeyUsageNames.Length; j++) {
					if (CertificateCodec.EqualsIgnoreCase(text, Certificate.KeyUsageNames[j])) {
						num |= Certificate.KeyUsageBits[j];
					}
				}
				i++;
			}
			this.SetKeyUsageFlags(num);
		}

		public int GetKeyUsageFlags()
		{
			int result;
			object obj = this.GetExtension("2.5.29.15");
			if (!(obj is byte[]) || ((byte[])obj).Length == 0) {
				result = 0;
			} else {
				RequestSettings requestSettings = new RequestSettings();
				requestSettings.Q(obj as byte[]);
				int num = CertificateCodec.ReadBigEndianInt(requestSettings.ahh, 0, requestSettings.ahh.Length);
				// Only the low byte is kept, so bits above 0xFF read from the extension never
				// reach GetKeyUsages.
				result = (num & 255);
			}
			return result;
		}

		public void SetKeyUsageFlags(int flags)
		{
			if (!editable) {
				throw new ConnectorException2(202, "This property may not be set when a certificate is loaded.");
			}
			// Zero or negative flags remove the key usage extension rather than storing an empty
			// value.
			if (flags > 0) {
				RequestSettings requestSettings = new RequestSettings();
				// Flags are written as two big-endian bytes; for example 0xA0 (Digital Signatures
				// plus Key Encryption) becomes 00 A0.
				requestSettings.ahh = CertificateCodec.IntToFixedBytes(flags, 2);
				this.SetExtension("2.5.29.15", requestSettings.W());
			} else {
				if (extensions == null) {
					this.LoadExtensions();
				}
				if (extensions != null) {
					int num = 0;
					while (num < extensions.CountItems())
					{
						ContentPart part = (ContentPart)extensions.GetAt(num);
						if (ConnectorBase.AreEqual<string, string>("2.5.29.15", part.GetText(), 438, 'Ə')) {
							extensions.DeleteAt(num);
							return;
						}
						num++;
					}
				}
			}
		}

		public AsymmetricKey GetPrivateKey()
		{
			AsymmetricKey result;
			if (state.Connection == null) {
				result = null;
			} else {
				result = state.Connection.GetPrivateKey(state.Options.O(), state.HostName);
			}
			return result;
		}

		public IPublicKey GetPublicKey()
		{
			IPublicKey result;
			if (state.Connection == null) {
				result = null;
			} else {
				result = (IPublicKey)state.Connection.FindKey(state.ScopeId, this.encodedCertificate);
			}
			return result;
		}

		private IRsaPrivateKey GetRsaPrivateKey()
		{
			object obj = this.GetPrivateKey();
			IRsaPrivateKey result;
			if (!(obj is IRsaPrivateKey)) {
				throw new ConnectorException2(0, "Private key found with algorithm other than RSA.");
			}
			result = (IRsaPrivateKey)obj;
			return result;
		}

		public byte[] GetRsaModulus()
		{
			byte[] array = this.GetRsaPrivateKey().PublicExponent().F();
			return array;
		}

		public byte[] GetRsaExponent()
		{
			return this.GetRsaPrivateKey().Modulus().F();
		}

		public IntPtr GetNativeHandle()
		{
			IntPtr result;
			if (state.Connection == null) {
				result = IntPtr.Zero;
			} else {
				result = state.Connection.GetHandle();
			}
			return result;
		}

		/// <summary>
		/// Assigning a handle with no loaded store creates a platform store first, so the handle
		/// always has an owner.
		/// </summary>
		public void SetNativeHandle(IntPtr handle)
		{
			if (state.Connection == null) {
				state.Connection =  new CertStore();
			}
			state.Connection.SetHandle(handle);
		}

		public override object Clone()
		{
			// The clone is shallow, so the copy shares its store, settings and extension list with
			// the original.
			object result = base.MemberwiseClone();
			return result;
		}

		static Certificate()
		{
			// Table order must match KeyUsageNames index for index, because lookups in both
			// directions pair the two arrays by position.
			int[] bits = new int[8];
			bits[0] = 128;
			bits[1] = 64;
			bits[2] = 32;
			bits[3] = 16;
			bits[4] = 8;
			bits[5] = 4;
			bits[6] = 2;
			bits[7] = 1;
			Certificate.KeyUsageBits = bits;
			string[] array = new string[8];
			array[0] = "Digital Signatures";
			array[1] = "Key Authentication";
			array[2] = "Key Encryption";
			array[3] = "Data Encryption";
			array[4] = "Key Agreement";
			array[5] = "Certificate Signing";
			array[6] = "Key Signing";
			array[7] = "Encryption Only";
			Certificate.KeyUsageNames = array;
		}
	}
}
