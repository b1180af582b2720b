/*
 * Wraps one X.509 certificate that is loaded from a certificate store picked by a numeric store
 * type, and exposes its fields, extensions, key details and an SSH-style key fingerprint. Open, or
 * the SetStoreType, SetData, SetStoreName and LoadBySubject/LoadFromBytes calls in that order,
 * choose an IFileSessionWriter store, open it, and put the returned CertificateInfo2 in
 * record.Options. After that, record.IsEnabled blocks further store setup. Extension getters and
 * setters share one lazily loaded extension list. Setters that change extensions work only on an
 * instance built with the parameterless constructor.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class Certificate : NodeBase2, IListHolder
	{
		/// <summary>
		/// Four property names are listed for the IListHolder view of this object.
		/// </summary>
		string[] IListHolder.GetNames()
		{
			string[] result = new string[]
			{
				"StoreType",
				"Store",
				"StorePassword",
				"Subject"
			};
			return result;
		}

		bool IListHolder.GetStoreName()
		{
			return true;
		}

		/// <summary>
		/// Builds an unloaded certificate: store type 0, store bytes holding the encoded text "MY",
		/// no store object, and an empty CertificateInfo2, so extension setters have a list to
		/// edit. isNew ends up true, which is the only state in which SetExtension, SetKeyUsage and
		/// similar setters are allowed.
		/// </summary>
		public Certificate()
		{
			this.record.Data = SessionBase.emptyBytes;
			this.record.Count = 0;
			this.record.Hash = DataCodec.EncodeDefault("MY");
			this.record.Options = null;
			this.record.Label = "";
			this.storePassword = "";
			base.nodeName = "";
			this.keyAlgorithm = -1;
			this.s = null;
			this.store = null;
			this.isNew = false;
			this.record.IsEnabled = false;
			this.isNew = true;
			this.record.Options = new CertificateInfo2();
		}

		/// <summary>
		/// Every loading constructor ends here, so isNew is false and the extension setters reject
		/// changes from then on.
		/// </summary>
		public Certificate(int Type, byte[] bStore, string Password, string Subject, byte[] pvk) : this()
		{
			this.isNew = false;
			this.Open(Type, bStore, Password, Subject, pvk);
		}

		public Certificate(int Type, byte[] bStore, string Password, string Subject) : this(Type, bStore, Password, Subject, SessionBase.emptyBytes)
		{
		}

		public Certificate(int Type, string sStore, string Password, string Subject) : this(Type, DataCodec.EncodeDefault(sStore), Password, Subject, SessionBase.emptyBytes)
		{
		}

		public Certificate(int Type, string sStore, string Password, byte[] pvk) : this(Type, DataCodec.EncodeDefault(sStore), Password, "", pvk)
		{
		}

		public Certificate(int Type, byte[] bStore, string Password, byte[] pvk) : this(Type, bStore, Password, "", pvk)
		{
		}

		/// <summary>
		/// Store type 9 with subject "*"; with non-empty bytes, Open also copies them into
		/// record.Data.
		/// </summary>
		public Certificate(byte[] bStore) : this(9, bStore, "", "*", SessionBase.emptyBytes)
		{
		}

		/// <summary>
		/// Store type 8 with subject "*", with the store text encoded to bytes first.
		/// </summary>
		public Certificate(string sStore) : this(8, DataCodec.EncodeDefault(sStore), "", "*", SessionBase.emptyBytes)
		{
		}

		/// <summary>
		/// Store type selects the backend: 11 or 12 always use Pkcs7CertificateStore; otherwise the
		/// platform flag forces WindowsStore; 0 or 1 use CertificateStore5; 6 and up use
		/// CertificateStore6; 2 or 3 use Pkcs12CertificateStore; 4, 5 and negative values throw
		/// error 271. The store is opened before the certificate is looked up by subject and pvk,
		/// and IsEnabled is set only after both succeed.
		/// </summary>
		private void Open(int Type, byte[] bStore, string Password, string Subject, byte[] pvk)
		{
			this.record.Count = Type;
			this.record.Hash = (DataCodec.CopyBytes(bStore) as byte[]);
			this.storePassword = Password;
			base.nodeName = Subject;
			this.record.Data = (DataCodec.CopyBytes(pvk) as byte[]);
			// The password is kept twice: as storePassword, returned by GetStoreName, and as
			// record.Label, which GetPassword returns and the private-key exports use.
			this.record.Label = Password;
			if (Type == 11 || Type == 12)
			{
				this.store = new Pkcs7CertificateStore();
			}
			else if (ProviderBase.UsePlatformSecurityApi)
			{
				this.store = new WindowsStore();
			}
			else if (Type == 0 || Type == 1)
			{
				this.store = new CertificateStore5();
			}
			else if (Type >= 6)
			{
				this.store = new CertificateStore6();
				// For types 7, 9, 10 and 13 up, a non-empty store buffer is also kept as
				// record.Data. GetRawBytes, GetIssuerSubject and GetKeyAlgorithmInfo then return
				// or pass those bytes.
				if (bStore.Length > 0 && Type != 6 && Type != 8)
				{
					this.record.Data = (DataCodec.CopyBytes(bStore) as byte[]);
				}
			}
			else
			{
				if (Type != 3 && Type != 2)
				{
					throw new ProtocolException(271, "Store type not supported.");
				}
				this.store = new Pkcs12CertificateStore();
			}
			this.store.OpenStore(Type, bStore, Password);
			this.record.Options = (this.store.GetCertificateInfo(Subject, pvk) as CertificateInfo2);
			this.record.IsEnabled = true;
		}

		public CertificateInfo2 GetNativeCertificate()
		{
			return this.record.Options;
		}

		/// <summary>
		/// Does nothing when no certificate info is held; otherwise the store deletes by the loaded
		/// subject.
		/// </summary>
		public void RemoveFromStore()
		{
			if (this.record.Options != null)
			{
				this.store.DeleteCertificate(this.record.Options.GetSubject());
			}
		}

		public IFileSessionWriter GetStore()
		{
			return this.store;
		}

		public byte[] GetCertificateData()
		{
			return (byte[])this.record.Hash;
		}

		public string GetStoreName()
		{
			return this.storePassword;
		}

		public int GetStoreType()
		{
			return this.record.Count;
		}

		/// <summary>
		/// Like the other store setters, this only works before a certificate is loaded, which
		/// means before IsEnabled becomes true.
		/// </summary>
		public void SetStoreType(int NewStoreType)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.record.Count = NewStoreType;
		}

		public void SetData(byte[] NewStore)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.record.Hash = (DataCodec.CopyBytes(NewStore) as byte[]);
		}

		public void SetDataRange(byte[] NewStore, int index, int count)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.record.Hash = (DataCodec.SliceBytes(NewStore, index, count) as byte[]);
		}

		/// <summary>
		/// This setter also opens the store, so SetStoreType and SetData must come first, and
		/// LoadBySubject or a LoadFrom method must follow. Those loaders call the store and need it
		/// to exist. Backend choice follows Open except that no type maps to Pkcs7CertificateStore
		/// here; any type from 6 upward uses CertificateStore6.
		/// </summary>
		public void SetStoreName(string NewPassword)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.storePassword = NewPassword;
			this.record.Label = NewPassword;
			if (ProviderBase.UsePlatformSecurityApi)
			{
				this.store = new WindowsStore();
			}
			else if (this.record.Count == 0 || this.record.Count == 1)
			{
				this.store = new CertificateStore5();
			}
			else if (this.record.Count < 6)
			{
				if (this.record.Count != 3 && this.record.Count != 2)
				{
					throw new ProtocolException(271, "Store type not supported.");
				}
				this.store = new Pkcs12CertificateStore();
			}
			else
			{
				this.store = new CertificateStore6();
				if (this.record.Hash.Length > 0 && this.record.Count != 6 && this.record.Count != 8)
				{
					this.record.Data = (DataCodec.CopyBytes(this.record.Hash) as byte[]);
				}
			}
			this.store.OpenStore(this.record.Count, this.record.Hash, NewPassword);
		}

		/// <summary>
		/// record.Data, which may hold store bytes copied by SetStoreName, is passed as the key
		/// material for the lookup.
		/// </summary>
		public void LoadBySubject(string NewSubject)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			base.nodeName = NewSubject;
			this.record.Options = (this.store.GetCertificateInfo(NewSubject, this.record.Data) as CertificateInfo2);
			this.record.IsEnabled = true;
		}

		/// <summary>
		/// The subject comes from nodeName, so it must already be set, for example by the
		/// constructor, or it stays empty.
		/// </summary>
		public void LoadFromBytes(byte[] NewSubject)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.record.Data = (DataCodec.CopyBytes(NewSubject) as byte[]);
			this.record.Options = (this.store.GetCertificateInfo(base.nodeName, NewSubject) as CertificateInfo2);
			this.record.IsEnabled = true;
		}

		public void LoadFromByteRange(byte[] NewSubject, int index, int count)
		{
			if (this.record.IsEnabled)
			{
				throw new ProtocolException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.record.Data = (DataCodec.SliceBytes(NewSubject, index, count) as byte[]);
			this.record.Options = (this.store.GetCertificateInfo(base.nodeName, this.record.Data) as CertificateInfo2);
			this.record.IsEnabled = true;
		}

		/// <summary>
		/// Returns null when no store exists. Any failure in the store lookup is rethrown as
		/// ProtocolException 274, with the inner message appended.
		/// </summary>
		public Certificate[] GetChain()
		{
			Certificate[] result;
			if (this.store == null)
			{
				result = null;
			}
			else
			{
				try
				{
					result = this.store.FindCertificates(this.record.Options.GetSubject());
				}
				catch (Exception ex)
				{
					throw new ProtocolException(274, "Unable to retrieve certificate chain: " + ProtocolException.GetMessage(ex));
				}
			}
			return result;
		}

		public void SetPassword(string NewSubject)
		{
			this.record.Label = NewSubject;
		}

		public string GetPassword()
		{
			return (this.record.Label == null) ? "" : ((string)this.record.Label);
		}

		/// <summary>
		/// The result is computed once and cached in record.Data; bytes already there, such as a
		/// key blob or store buffer stored by Open, are returned as they are. Type 10 caches the
		/// native bytes unchanged, even when empty. Other types wrap non-empty native bytes with
		/// the CERTIFICATE label and leave empty ones uncached, so the next call tries again.
		/// </summary>
		public byte[] GetRawBytes()
		{
			if (this.record.Data == null || this.record.Data.Length == 0)
			{
				object nativeBytes = this.GetNativeBytes();
				if (this.record.Count == 10)
				{
					this.record.Data = (byte[])nativeBytes;
				}
				else if (((byte[])nativeBytes).Length > 0)
				{
					this.record.Data = (byte[])DataCodec.WrapPem((byte[])nativeBytes, "CERTIFICATE");
				}
			}
			return (byte[])this.record.Data;
		}

		public byte[] GetNativeBytes()
		{
			object result;
			if (this.record.Options == null)
			{
				result = SessionBase.emptyBytes;
			}
			else
			{
				result = this.record.Options.GetRawData();
			}
			return result as byte[];
		}

		public string GetNamespaceUri()
		{
			string text = "";
			object extension = this.GetExtension("2.5.29.17");
			if (extension is byte[] && ((byte[])extension).Length > 0)
			{
				SecretList names = new SecretList();
				names.ReadFrom((byte[])extension);
				for (int i = 0; i < names.Entries.CountItems(); i++)
				{
					TextValue4 name = (TextValue4)names.Entries.PeekAt(i);
					if (name.Value != null)
					{
						if (EncodeStream.GetStringLength<string>(text, 568, 527) > 0)
						{
							text = PathAndCryptoSupport.JoinPaths<string, string>(text, ", ", 617, 590);
						}
						text = PathAndCryptoSupport.JoinPaths<string, string>(text, name.Value, 907, 940);
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Returns the bytes of the first extension whose identifier matches the requested OID.
		/// With no matching extension, or no certificate info to load extensions from, the result
		/// is an empty array.
		/// </summary>
		public byte[] GetExtension(string RequestedOID)
		{
			object result = SessionBase.emptyBytes;
			if (this.s == null)
			{
				this.LoadExtensions();
			}
			if (this.s != null)
			{
				for (int i = 0; i < this.s.CountItems(); i++)
				{
					BinaryPayload2 extension = (BinaryPayload2)this.s.GetAt(i);
					if (TextHelper2.Matches<string, string>(RequestedOID, extension.GetContent(), 671, 680))
					{
						result = extension.GetBytes();
						break;
					}
				}
			}
			return (byte[])result;
		}

		/// <summary>
		/// Either replaces the bytes of the first entry with the same OID or appends a new entry
		/// holding a copy of the data. When no extension list can be loaded, the call quietly does
		/// nothing.
		/// </summary>
		public void SetExtension(string RequestedOID, byte[] NewExtensionData)
		{
			if (!this.isNew)
			{
				throw new ProtocolException(202, "This property may not be set when a certificate is loaded.");
			}
			if (this.s == null)
			{
				this.LoadExtensions();
			}
			if (this.s != null)
			{
				for (int i = 0; i < this.s.CountItems(); i++)
				{
					BinaryPayload2 extension = (BinaryPayload2)this.s.GetAt(i);
					if (TextHelper2.Matches<string, string>(RequestedOID, extension.GetContent(), 215, 224))
					{
						extension.SetBytes(NewExtensionData);
						return;
					}
				}
				SessionHandler.CollectState<ArrayList, object>(this.s, new BinaryPayload2(RequestedOID, DataCodec.CopyBytes(NewExtensionData) as byte[]), 719, 682);
			}
		}

		/// <summary>
		/// Fetches the extension list from record.Options once and caches it in s. It stays null
		/// while Options is null, and every extension method checks for that.
		/// </summary>
		public UntypedList LoadExtensions()
		{
			if (this.s == null && this.record.Options != null)
			{
				this.s = this.record.Options.GetExtensions();
			}
			return this.s;
		}

		public string GetExtendedKeyUsage()
		{
			object extension = this.GetExtension("2.5.29.37");
			string result;
			if (extension is byte[] && ((byte[])extension).Length > 0)
			{
				object usages = "";
				ExtKeyUsage extKeyUsage = new ExtKeyUsage();
				extKeyUsage.ReadFrom((byte[])extension);
				for (int i = 0; i < extKeyUsage.Usages.CountItems(); i++)
				{
					string separator = (EncodeStream.GetStringLength<string>(usages as string, 880, 839) > 0) ? ", " : "";
					usages = TransferPump.ReplaceText<string, string, string>(usages as string, separator, ((Asn1ObjectIdentifier)extKeyUsage.Usages.PeekAt(i)).Oid, 'Ù', 'Ò');
				}
				result = usages as string;
			}
			else
			{
				result = "";
			}
			return result;
		}

		public void SetExtendedKeyUsage(string NewPolicyList)
		{
			if (!this.isNew)
			{
				throw new ProtocolException(202, "This property may not be set when a certificate is loaded.");
			}
			ExtKeyUsage extKeyUsage = new ExtKeyUsage();
			string[] policies = DataCodec.SplitSimple(NewPolicyList, ",");
			for (int i = 0; i < policies.Length; i++)
			{
				Asn1ObjectIdentifier oid = new Asn1ObjectIdentifier();
				oid.Oid = (string)EnumParser.TrimText<string>(policies[i], 660, 670);
				extKeyUsage.AddUsage(oid);
			}
			this.SetExtension("2.5.29.37", extKeyUsage.Encode2());
		}

		public string GetIssuerName()
		{
			string result = "";
			byte[] extension = this.GetExtension("2.5.29.35");
			if (extension != null && extension.Length > 0)
			{
				BerCodec2 reader = new BerCodec2(extension);
				reader.Trim();
				reader.ReadRawValue();
				reader.Trim();
				reader.Trim();
				reader.Trim();
				while (!reader.IsEndOfData())
				{
					BerCodec2 attribute = new BerCodec2(reader.ReadRawValue());
					attribute.Trim();
					if (TextHelper2.Matches<string, string>(attribute.ReadObjectIdentifierText(), "2.5.4.3", 798, 809))
					{
						result = DataCodec.DecodeDefault(attribute.ReadRawValue());
						break;
					}
				}
			}
			return result;
		}

		public string GetValidFrom()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetNotBefore();
		}

		public string GetValidTo()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetNotAfter();
		}

		/// <summary>
		/// The current time is obtained as text in the dd-MMM-yyyy HH:mm:ss form, so it goes
		/// through the same ParseLocalDate as both bounds. Result is -1 before the start, 1 after
		/// the end, and 0 inside; a moment equal to either bound counts as inside.
		/// </summary>
		public int GetValidityState()
		{
			DateTime now = RssDate.ParseLocalDate(RssDate.FormatWith("dd-MMM-yyyy HH:mm:ss"));
			DateTime validFrom = RssDate.ParseLocalDate(this.GetValidFrom());
			DateTime validTo = RssDate.ParseLocalDate(this.GetValidTo());
			int result;
			if (now.CompareTo(validFrom) < 0)
			{
				result = -1;
			}
			else if (now.CompareTo(validTo) > 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public string GetSubject()
		{
			return (this.record.Options == null) ? base.nodeName : this.record.Options.GetSubject();
		}

		public string GetIssuer()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetIssuer();
		}

		public string GetFriendlyName()
		{
			return (this.store == null) ? "" : this.store.GetKeyContainerName(this.record.Options.GetSubject());
		}

		public bool HasPrivateKey()
		{
			return this.store != null && this.store.HasPrivateKey(this.record.Options.GetSubject());
		}

		public string GetKeyContainer()
		{
			return (this.store == null) ? "" : this.store.ExportPrivateKey(this.record.Options.GetSubject(), this.record.Label);
		}

		public string GetIssuerSubject()
		{
			return (this.store == null) ? "" : this.store.ExportPublicKey(base.nodeName, this.record.Data);
		}

		/// <summary>
		/// Computed once and cached in keyAlgorithm, where -1 means not yet known. The store's slot
		/// index is tried first. Otherwise the algorithm name maps to 0 when empty, 1 for RSA_RSA,
		/// 2 for X957_DSA and 255 for anything else. GetSshPublicKey relies on 1 and 2.
		/// </summary>
		public int GetKeyUsage()
		{
			int result;
			if (this.store == null)
			{
				result = 0;
			}
			else
			{
				if (this.keyAlgorithm == -1)
				{
					this.keyAlgorithm = this.store.GetSlotIndex();
					if (this.keyAlgorithm == -1)
					{
						string algorithm = this.GetKeyAlgorithm();
						if (algorithm == null || EncodeStream.GetStringLength<string>(algorithm, 287, 296) == 0)
						{
							this.keyAlgorithm = 0;
						}
						else if (TextHelper2.Matches<string, string>(algorithm, "RSA_RSA", 25, 46))
						{
							this.keyAlgorithm = 1;
						}
						else if (TextHelper2.Matches<string, string>(algorithm, "X957_DSA", 98, 85))
						{
							this.keyAlgorithm = 2;
						}
						else
						{
							this.keyAlgorithm = 255;
						}
					}
				}
				result = this.keyAlgorithm;
			}
			return result;
		}

		public string GetKeyAlgorithm()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetKeyAlgorithm();
		}

		public void SetFriendlyName(string NewKeyName)
		{
			if (!this.isNew)
			{
				throw new ProtocolException(202, "This property may not be set when a certificate is loaded.");
			}
			if (this.record.Options != null)
			{
				this.record.Options.SetKeyAlgorithm(NewKeyName);
			}
		}

		public int GetVersion()
		{
			return (this.record.Options == null) ? 0 : this.record.Options.GetKeySize();
		}

		public string GetSignatureAlgorithm()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetSignatureAlgorithm();
		}

		public string GetPublicKeyAlgorithm()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetSerialNumber();
		}

		public string GetNameInfo()
		{
			return this.record.Options.GetMd5Thumbprint();
		}

		public string GetFormat()
		{
			return this.record.Options.GetSha1Thumbprint();
		}

		/// <summary>
		/// Bits are checked from 128 down to 1 against the parallel name table. For example, 160
		/// (128+32) yields "Digital Signatures, Key Encryption". Each table bit is cleared after
		/// its check; any bits beyond the eight entries survive and are appended after an "Other
		/// Purposes: " label.
		/// </summary>
		public string GetKeyUsageText()
		{
			int usage = this.GetKeyUsageBits();
			object text = "";
			if (usage != 0)
			{
				for (int i = 0; i < Certificate.KeyUsageBits.Length; i++)
				{
					if ((usage & Certificate.KeyUsageBits[i]) == Certificate.KeyUsageBits[i])
					{
						if (EncodeStream.GetStringLength<string>((string)text, 856, 879) > 0)
						{
							text = PathAndCryptoSupport.JoinPaths<string, string>((string)text, ", ", 102, 65);
						}
						text = PathAndCryptoSupport.JoinPaths<string, string>((string)text, Certificate.KeyUsageNames[i], 363, 332);
					}
					usage &= ~Certificate.KeyUsageBits[i];
				}
			}
			if (usage != 0)
			{
				if (EncodeStream.GetStringLength<string>((string)text, 491, 476) > 0)
				{
					text = PathAndCryptoSupport.JoinPaths<string, string>((string)text, ", ", 756, 723);
				}
				text = ((string)text) + "Other Purposes: " + DataCodec.FormatLongBytes(usage, 4);
			}
			return (string)text;
		}

		/// <summary>
		/// Each comma-separated name is trimmed and compared case-insensitively with the table, and
		/// unknown names are skipped. If no name matches, the mask is 0 and SetKeyUsageBits removes
		/// the key-usage extension.
		/// </summary>
		public void SetKeyUsage(string RequestKeyUsage)
		{
			if (!this.isNew)
			{
				throw new ProtocolException(202, "This property may not be set when a certificate is loaded.");
			}
			int usage = 0;
			string[] names = DataCodec.SplitSimple(RequestKeyUsage, ",");
			for (int i = 0; i < names.Length; i++)
			{
				string name = (string)EnumParser.TrimText<string>(names[i], 503, 509);
				for (int j = 0; j < Certificate.KeyUsageNames.Length; j++)
				{
					if (DataCodec.EqualsIgnoreCase(name, Certificate.KeyUsageNames[j]))
					{
						usage |= Certificate.KeyUsageBits[j];
					}
				}
			}
			this.SetKeyUsageBits(usage);
		}

		public int GetKeyUsageBits()
		{
			byte[] extension = this.GetExtension("2.5.29.15");
			int result;
			if (extension == null || extension.Length == 0)
			{
				result = 0;
			}
			else
			{
				Asn1BitString bitString = new Asn1BitString();
				bitString.ReadFrom(extension);
				int value = DataCodec.ReadInt32(bitString.Bits, 0, bitString.Bits.Length);
				result = (value & 255);
			}
			return result;
		}

		public void SetKeyUsageBits(int NewKeyUsage)
		{
			if (!this.isNew)
			{
				throw new ProtocolException(202, "This property may not be set when a certificate is loaded.");
			}
			if (NewKeyUsage > 0)
			{
				Asn1BitString bitString = new Asn1BitString();
				bitString.Bits = DataCodec.EncodeIntBigEndian(NewKeyUsage, 2);
				this.SetExtension("2.5.29.15", bitString.Encode2());
			}
			else
			{
				if (this.s == null)
				{
					this.LoadExtensions();
				}
				if (this.s != null)
				{
					for (int i = 0; i < this.s.CountItems(); i++)
					{
						BinaryPayload2 extension = (BinaryPayload2)this.s.GetAt(i);
						if (TextHelper2.Matches<string, string>("2.5.29.15", extension.GetContent(), 261, 306))
						{
							this.s.RemoveIndex(i);
							break;
						}
					}
				}
			}
		}

		public string GetKeyFormat()
		{
			return (this.record.Options == null) ? "" : this.record.Options.GetVersion();
		}

		public IPrivateKey GetKeyInfo()
		{
			IEntryBytes result;
			if (this.store == null)
			{
				result = null;
			}
			else
			{
				result = (IEntryBytes)this.store.GetPrivateKeyInfo(this.record.Options.GetSubject(), this.record.Label);
			}
			return (IPrivateKey)result;
		}

		public ICertificate GetKeyAlgorithmInfo()
		{
			object result;
			if (this.store == null)
			{
				result = null;
			}
			else
			{
				result = this.store.GetPublicKeyInfo(base.nodeName, this.record.Data);
			}
			return result as ICertificate;
		}

		/// <summary>
		/// Any key that is not an IEntryReader, including null when no store exists, makes this
		/// throw ProtocolException 0.
		/// </summary>
		private IEntryReader GetRsaPrivateKey()
		{
			object key = this.GetKeyInfo();
			if (!(key is IEntryReader))
			{
				throw new ProtocolException(0, "Private key found with algorithm other than RSA.");
			}
			return (IEntryReader)key;
		}

		public byte[] GetRsaModulus()
		{
			return (byte[])this.GetRsaPrivateKey().GetPublicExponent().ToByteArray();
		}

		public byte[] GetRsaExponent()
		{
			return (byte[])this.GetRsaPrivateKey().GetModulus().ToByteArray();
		}

		/// <summary>
		/// Returns IntPtr.Zero when no store has been created.
		/// </summary>
		public IntPtr GetStoreHandle()
		{
			IntPtr result;
			if (this.store == null)
			{
				result = IntPtr.Zero;
			}
			else
			{
				result = this.store.GetHandle();
			}
			return result;
		}

		/// <summary>
		/// Creates a WindowsStore if none exists yet, then passes the handle to whichever store is
		/// present.
		/// </summary>
		public void GetSettingNames(IntPtr cert)
		{
			if (this.store == null)
			{
				this.store = new WindowsStore();
			}
			this.store.SetHandle(cert);
		}

		/// <summary>
		/// Builds an SSH wire-format key blob and then formats a transformed hash of it. For key
		/// type 1 the blob is the string "ssh-rsa", the public exponent and the modulus. For type 2
		/// it is an empty name and the DSA p, q, g and public value. If no public key is found
		/// locally, one is looked up through a new certificate built from the text of
		/// GetIssuerSubject.
		/// </summary>
		public string GetSshPublicKey()
		{
			object fingerprint = "";
			try
			{
				PacketBuffer3 packet = new PacketBuffer3();
				ICertificate publicKey = this.GetKeyAlgorithmInfo();
				if (publicKey == null && EncodeStream.GetStringLength<string>(this.GetIssuerSubject(), 970, 1021) > 0)
				{
					Certificate publicCertificate = new Certificate(DataCodec.EncodeAsciiOrLatin1(this.GetIssuerSubject()));
					publicKey = publicCertificate.GetKeyAlgorithmInfo();
				}
				if (publicKey != null)
				{
					if (this.GetKeyUsage() == 1)
					{
						IEntryAccessor rsaKey = (IEntryAccessor)publicKey;
						if (rsaKey == null && EncodeStream.GetStringLength<string>(this.GetIssuerSubject(), 690, 645) > 0)
						{
							Certificate rsaCertificate = new Certificate(DataCodec.EncodeAsciiOrLatin1(this.GetIssuerSubject()));
							rsaKey = (IEntryAccessor)rsaCertificate.GetKeyAlgorithmInfo();
						}
						if (rsaKey != null)
						{
							packet.WriteString("ssh-rsa");
							packet.WriteArray(rsaKey.GetPublicExponent().ToByteArray());
							packet.WriteArray(rsaKey.GetModulus().ToByteArray());
						}
					}
					else if (this.GetKeyUsage() == 2)
					{
						IEntryUpdater dsaKey = (IEntryUpdater)publicKey;
						if (dsaKey != null)
						{
							packet.WriteString("");
							packet.WriteArray(dsaKey.GetParameters().GetPrimeP().ToByteArray());
							packet.WriteArray(dsaKey.GetParameters().GetSubprimeQ().ToByteArray());
							packet.WriteArray(dsaKey.GetParameters().GetGeneratorG().ToByteArray());
							packet.WriteArray(dsaKey.GetPublicValue().ToByteArray());
						}
					}
				}
				if (packet.GetLength() > 0)
				{
					// The hash bytes are appended two at a time as characters, with a colon
					// between pairs. For example, the six characters a1b2c3 become a1:b2:c3. A
					// ProtocolException anywhere leaves whatever text had been built, normally an
					// empty string.
					byte[] hash = DataCodec.TransformBytesRaw(8, DataCodec.TransformBytesRaw(6, packet.ToArray() as byte[])) as byte[];
					int index = 0;
					while (index < hash.Length)
					{
						fingerprint = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fingerprint as string, (object)(char)hash[index++], 263, 266);
						fingerprint = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(fingerprint as string, (object)(char)hash[index++], 524, 513);
						if (index < hash.Length)
						{
							fingerprint = PathAndCryptoSupport.JoinPaths<string, string>((string)fingerprint, ":", 428, 395);
						}
					}
				}
			}
			catch (ProtocolException)
			{
			}
			return fingerprint as string;
		}

		/// <summary>
		/// Scans up to the first 5000 bytes. If each one is a tab, LF, CR, space or lies in 43
		/// through 122, the whole buffer goes to DataCodec.DecodeBytes. Otherwise it is returned
		/// unchanged; for example, a leading 0x30 0x82 stops at 0x82 (130). An empty buffer skips
		/// the loop and is decoded.
		/// </summary>
		internal static byte[] DecodeBase64IfText(byte[] bStore)
		{
			int length = 5000;
			if (bStore.Length < 5000)
			{
				length = bStore.Length;
			}
			for (int i = 0; i < length; i++)
			{
				bool isText = (bStore[i] >= 43 || bStore[i] == 32 || bStore[i] == 13 || bStore[i] == 10 || bStore[i] == 9) && bStore[i] <= 122;
				if (!isText)
				{
					return bStore;
				}
			}
			return (byte[])(object)DataCodec.DecodeBytes(bStore);
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone points to the same store object as
		/// the original.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		public const string DateFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";

		public const string RsaAlgorithmName = "RSA_RSA";

		public const string DsaAlgorithmName = "X957_DSA";

		public const int TypeFile = 0;

		public const int TypeDirectory = 1;

		public const int TypeKeyStore = 2;

		/// <summary>
		/// Parallel to KeyUsageNames: an entry at a given index in each array describes the same
		/// bit, and both have eight entries.
		/// </summary>
		protected internal static int[] KeyUsageBits = new int[]
		{
			128,
			64,
			32,
			16,
			8,
			4,
			2,
			1
		};

		protected internal static string[] KeyUsageNames = new string[]
		{
			"Digital Signatures",
			"Key Authentication",
			"Key Encryption",
			"Data Encryption",
			"Key Agreement",
			"Certificate Signing",
			"Key Signing",
			"Encryption Only"
		};

		/// <summary>
		/// Set from the password argument, yet returned by GetStoreName.
		/// </summary>
		private string storePassword;

		private int keyAlgorithm;

		/// <summary>
		/// Null until Open, SetStoreName or GetSettingNames creates it; the getters that use it
		/// check for null first.
		/// </summary>
		private IFileSessionWriter store;

		/// <summary>
		/// True only for an instance made by the parameterless constructor. It gates every
		/// extension and key-usage setter.
		/// </summary>
		private bool isNew;

		/// <summary>
		/// Count holds the store type, Hash the store bytes, Data the key or certificate bytes,
		/// Label the password and Options the loaded certificate info. IsEnabled marks a loaded
		/// certificate.
		/// </summary>
		private KeyStore.KeyRecord record;

		private UntypedList s;
	}
}
