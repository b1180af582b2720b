/*
 * Keeps certificate-management state for a Windows-based certificate component.
 * CertificateRequestSettings holds store, key and output settings and serves named get/set
 * requests. It also lists stores, certificates or chain validation results as tab-separated text,
 * passing each row to an optional IBodyWriter as well. CertificateCache keeps CertificateBlob
 * entries keyed by the text encoding of their data and drops them once they pass a shared age
 * limit. SocketEndpoint wraps an address with a port, a ready flag and a sequence counter, and
 * SecurityContextHandle frees a native credentials handle once.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

namespace XmlOpsu 
{
	/// <summary>
	/// Address must be assigned before SendData or SendDataPair, since both call straight into it.
	/// The ready flag and the sequence counter only take their working values after ResetState.
	/// </summary>
	internal sealed class SocketEndpoint 
	{
		public EndpointAddress Address;
		
		public void SetAddressFromInt(int value)
		{
			this.Address = EndpointAddress.FromInt(value);
		}
		
		/// <summary>
		/// Stores the result of Clone rather than the argument itself, so the endpoint keeps its
		/// own address object apart from the caller's.
		/// </summary>
		public void SetAddress(EndpointAddress address)
		{
			this.Address = address.Clone();
		}

		public int GetPort()
		{
			int result = this.port;
			return result;
		}

		public void SetPort(int value)
		{
			this.port = value;
		}

		public void ResetState()
		{
			this.ready = true;
			this.sequence = 0;
		}

		public bool IsReady()
		{
			bool result = this.ready;
			return result;
		}

		/// <summary>
		/// Returns the value from before the increment. After ResetState the first call returns 0,
		/// the next returns 1, and so on.
		/// </summary>
		public long NextSequence()
		{
			long result, current;
			this.sequence = (current = this.sequence) + 1; result = current;

			return result;
		}

		public void SendData(byte[] data)
		{
			this.Address.Send(data);
		}

		public void SendDataPair(byte[] first, byte[] second)
		{
			this.Address.SendPair(first, second);
		}
		
		private bool ready = false;
		
		private long sequence = 0;
		
		private int port;

		/// <summary>
		/// Only forwards to IPAddress.Parse, which throws FormatException for text that is not a
		/// valid address; the two int arguments are not read.
		/// </summary>
		internal static System.Net.IPAddress ParseAddress(string text, int key1, int key2)
		{
			return System.Net.IPAddress.Parse(text);
		}
	}

	/// <summary>
	/// Pairs a data buffer with a key buffer and records its creation time in Unix milliseconds,
	/// which drives IsFresh and IsOlderThan. Both arrays are kept as given, not copied.
	/// </summary>
	internal sealed class CertificateBlob 
	{
		private byte[] data;
		
		private byte[] key;

		private long createdAt;

		public CertificateBlob(byte[] data, byte[] key)
		{
			this.data = data;
			this.key = key;

			this.createdAt = SystemHelpers2.UnixTimeMillis();
		}

		public byte[] GetData()
		{
			byte[] result = this.data;
			return result;
		}

		public byte[] GetKey()
		{
			byte[] result = this.key;
			return result;
		}

		public void SetName(string value)
		{
			this.name = value;
		}
		
		/// <summary>
		/// A null argument gives false without calling the comparer. Otherwise the result comes
		/// from HmacSha1.StringsEqual against the stored name, which is still null if SetName was
		/// never called.
		/// </summary>
		public bool NameEquals(string value)
		{
			bool result;
			if(
			value != null)
			{
				result = HmacSha1.StringsEqual(value, this.name, 337, 283);
			}
			else
			{
				result = false;
			}
			return result;
		}

		public string GetDataAsText()
		{
			string result = EncodeToText(this.data);

			return result;
		}

		/// <summary>
		/// Missing or empty data always counts as stale. Otherwise the blob is fresh while the
		/// current time is strictly below createdAt + MaxAgeMilliseconds. For example, a blob
		/// created at 1,000 ms is fresh at 36,000,999 and stale from 36,001,000.
		/// </summary>
		public bool IsFresh()
		{
			bool result;
			if(
			this.data != null && this.data.Length != 0)
			{
				result = SystemHelpers2.UnixTimeMillis() < (this.createdAt + MaxAgeMilliseconds);
			}
			else
			{
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// A null other counts as newer, so the first entry compared against a null oldest always
		/// wins; this seeds the minimum search in CertificateCache.RemoveExpired. Equal timestamps
		/// return false, so the entry seen earlier stays the oldest.
		/// </summary>
		public bool IsOlderThan(CertificateBlob other)
		{
			bool result;
			if(
			other == null)
			{
				result = true;
			}
			else
			{
				result = (this.createdAt < other.createdAt);
			}
			return result;
		}

		/// <summary>
		/// Store and Fetch both derive their cache keys through this method, so a lookup only hits
		/// when it produces the same text that the store produced.
		/// </summary>
		public static string EncodeToText(byte[] value)
		{
			string result = CertificateEncoder.BytesToString(DataEncoder.Encode(value, true));
			return result;
		} 

		/// <summary>
		/// Checks the length first, then compares byte by byte until the first mismatch; both value
		/// and the stored data must be non-null. Example: {1,2,3} against {1,2,4} stops at index 2
		/// and returns false.
		/// </summary>
		public bool DataEquals(byte[] value)
		{
			int index;
			bool result;

			if(value.Length != this.data.Length) 
			{
				result = false;
			} 
			else 
			{
				result = true;
				for(index = 0; index < value.Length; index++) 
				{
					if(value[index] != this.data[index]) 
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}
		
		private string name;

		/// <summary>
		/// Shared by all blobs and read at check time, so changing it re-times existing entries as
		/// well as new ones.
		/// </summary>
		public static long MaxAgeMilliseconds = 36000000; // 10 hours
	}

	
	/// <summary>
	/// All access to entries goes through syncRoot, so Store and Fetch can be called from several
	/// threads. RemoveExpired runs only inside Store's lock.
	/// </summary>
	internal sealed class CertificateCache 
	{
		/// <summary>
		/// A blob with the same encoded data replaces the earlier one. Cleanup starts only when the
		/// count passes maxEntries, for example on the 201st distinct entry with the default of
		/// 200.
		/// </summary>
		public void Store(CertificateBlob blob)
		{
			lock(this.syncRoot)
			{
				NetworkHelpers.SetDictionaryValue(this.entries, blob.GetDataAsText(), blob);

				if(NetworkHelpers.GetDictionaryCount(this.entries) > this.maxEntries)
				{
					this.RemoveExpired();
				}
			}
		}

		/// <summary>
		/// A stale entry is cleared at lookup time and reported as a miss, so callers never receive
		/// an expired blob.
		/// </summary>
		public CertificateBlob Fetch(byte[] data)
		{
			string key;
			CertificateBlob entry, result;

			lock(this.syncRoot)
			{
				key = CertificateBlob.EncodeToText(data);
				entry = (CertificateBlob)NetworkHelpers.GetDictionaryValue(this.entries, key);
				if(
				entry != null)
				{
					if(!entry.IsFresh())
					{
						NetworkHelpers.SetDictionaryValue(this.entries, key, null);
						entry = null;
					}
				}
				result = entry;
			}
			return result;

		}
		
		/// <summary>
		/// One pass over the keys gathers the expired keys and tracks the blob with the smallest
		/// createdAt. Removals wait until after the loop, so the table stays unchanged while its
		/// key enumerator is in use. The oldest entry is cleared even when it is still fresh.
		/// </summary>
		private void RemoveExpired()
		{
			CertificateBlob oldest = null;
			System.Collections.IEnumerator keys = NetworkHelpers.GetKeysEnumerator(this.entries);
			ObjectList expired = new ObjectList();
			while(keys.MoveNext())
			{
				System.String key = (System.String)keys.Current;
				CertificateBlob entry = (CertificateBlob)NetworkHelpers.GetDictionaryValue(this.entries, key);
				if(!entry.IsFresh())
				{
					SetOfAttributeValues.AddItem(expired, key, 786, 872);
				}
				// Keeps the minimum: entries created at 5, 3 and 9 leave oldest pointing at the
				// one created at 3.
				if(
				entry.IsOlderThan(oldest))
				{
					oldest = entry;
				}
			}

			if(
			oldest != null)
			{
				NetworkHelpers.SetDictionaryValue(this.entries, oldest.GetDataAsText(), null);
			}

			for(int index = 0; index < expired.ItemCount(); index++)
			{
				NetworkHelpers.SetDictionaryValue(this.entries, (string)expired.ItemAt(index), null);
			}
		}
		
		/// <summary>
		/// Keyed by CertificateBlob.EncodeToText of each blob's data.
		/// </summary>
		private System.Collections.Hashtable entries = new System.Collections.Hashtable();
		
		private object syncRoot = new Object();
		
		private int maxEntries = 200;

		/// <summary>
		/// Forwards to the native certificate library; the two int arguments are not read.
		/// </summary>
		internal static nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO GetPublicKeyInfo(System.IntPtr certificate, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.CertLib.GetSubjectPublicKeyInfo(certificate);
		}

		/// <summary>
		/// Forwards to the native security library and returns its status; the two int arguments
		/// are not read.
		/// </summary>
		internal static int FreeCredentials(nsoftware.Sys.Internal.Public.SecHandle handle, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(handle);
		}
	}

	/// <summary>
	/// Each Write method sends its row to two places: the optional IBodyWriter given at
	/// construction, and the StringWriter that the current listing method creates and returns as
	/// text.
	/// </summary>
	internal sealed class CertificateRequestSettings : ILogSink
	{
		/// <summary>
		/// The writer is kept only when it implements IBodyWriter; anything else leaves
		/// resultWriter null, and rows then go to the text buffer alone.
		/// </summary>
		internal CertificateRequestSettings(object writer, object owner) : base(owner)
		{
			if(
			writer is IBodyWriter)
			{
				this.resultWriter = (IBodyWriter)writer;
			}

			this.storeEnumCallback = new nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate(this.OnSystemStore);

			this.Initialize();
		}
		
		/// <summary>
		/// Kept in a field so the delegate handed to the native store enumeration stays reachable
		/// for as long as this object is.
		/// </summary>
		private nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate storeEnumCallback;

		internal CertificateStore GetCertificate()
		{
			CertificateStore result = this.certificate;
			return result;
		}
		
		/// <summary>
		/// A null certificate keeps the previous certificateChain. This is why Initialize's
		/// SetCertificate(null) clears the certificate but not the chain.
		/// </summary>
		internal void SetCertificate(CertificateStore value)
		{
			this.certificate = value;
			if(
			value != null)
			{
				this.certificateChain = value.GetStoreChain();
			}
		}
		
		private CertificateStore certificate = new CertificateStore();
		
		private ObjectList certificateChain = new ObjectList();

		private int keyLength = 1024;

		private int importCertAction = 3;

		private int keyType = 0;

		private int publicExponent = 0;

		private int storeType = 0;

		private int validityDays = 365;

		private string certComment = "";

		private string certSubject = "";

		private string friendlyName = "";

		private string signatureAlgorithm = "";

		private string storeName = ILogSink.EmptyText;

		private string certIssuer = "";

		private string keyContainer = "";

		private string cryptoProvider = "Microsoft Base Cryptographic Provider v1.0";

		private byte[] storeKey = CertificateEncoder.StringToBytes("MY");

		private string[] outputFormats = new string[]{""};

		private StringWriter output = null;

		private IBodyWriter resultWriter = null;
		
		internal void SetStoreType(int value)
		{
			this.storeType = value;
		}
		
		internal void SetStoreKey(byte[] value)
		{
			this.SetStoreKeyRange(value, 0, value.Length);
		}
		
		internal void SetStoreKeyRange(byte[] value, int offset, int count)
		{
			this.storeKey = CertificateEncoder.CopyRange(value, offset, count);
		}
		
		internal void SetStoreName(string value)
		{
			this.storeName = value;
		}
		
		internal int GetValidityDays()
		{
			int result = (int)this.validityDays;
			return result;
		}
		
		internal void SetValidityDays(int value)
		{
			this.validityDays = value;
		}
		
		internal int GetBufferSize()
		{
			int result = (int)this.keyLength;
			return result;
		}
		
		internal void SetBufferSize(int value)
		{
			this.keyLength = value;
		}
		
		internal int GetKeyType()
		{
			int result = this.keyType;
			return result;
		}
		
		/// <summary>
		/// Only 1 and 2 are accepted. Any other value throws Command with code 202 and leaves
		/// keyType unchanged.
		/// </summary>
		internal void SetKeyType(int value)
		{
			if(
			value != 2 && value != 1)
			{
				throw new Command(202, "KeyType must be either 1 or 2.");
			}
			this.keyType = value;
		}
		
		internal string GetCryptoProvider()
		{
			string result = this.cryptoProvider;
			return result;
		}

		internal void SetCryptoProvider(string value)
		{
			this.cryptoProvider = value;
		}
		
		/// <summary>
		/// Null becomes empty text before it is formatted by CertificateEncoder.FormatText.
		/// </summary>
		internal void SetFriendlyName(string value)
		{
			if(
			value == null)
			{
				value = "";
			}
			this.friendlyName = CertificateEncoder.FormatText(8, value);
		}
		
		internal void SetSignatureAlgorithm(string value)
		{
			this.signatureAlgorithm = value != null ? value : "";
		}
		
		internal string GetSignatureAlgorithm()
		{
			string result = this.signatureAlgorithm;
			return result;
		}

		/// <summary>
		/// Serves both directions: a get returns the current value as text, and a set updates the
		/// field and returns empty text. Unknown names go to the base class. CertFriendlyName is
		/// get-only here and reads from the current certificate rather than the friendlyName field;
		/// a set for it changes nothing.
		/// </summary>
		protected internal override string GetSettingValue(ConfigAttribute setting) 
		{
			string result = ILogSink.EmptyText;
			if(
			setting.IsNamed("CertValidityTime"))
			{
				if(
				setting.IsGet())
				{
					result = ReflectionMethodLocator.FormatValue(ILogSink.EmptyText, this.GetValidityDays(), 337, 381);
				}
				else
				{
					this.SetValidityDays(setting.GetInt());
				}
			}
			else if(
			setting.IsNamed("CertKeyLength"))
			{
				if(
				setting.IsGet())
				{
					result = ReflectionMethodLocator.FormatValue(ILogSink.EmptyText, this.GetBufferSize(), 974, 994);
				}
				else
				{
					this.SetBufferSize(setting.GetInt());
				}
			}
			else if(
			setting.IsNamed("CSP"))
			{
				if(
				setting.IsGet())
				{
					result = this.GetCryptoProvider();
				}
				else
				{
					this.SetCryptoProvider(setting.GetText());
				}
			}
			else if(
			setting.IsNamed("CertKeyType"))
			{
				if(
				setting.IsGet())
				{
					result = ReflectionMethodLocator.FormatValue("", this.GetKeyType(), 918, 954);
				}
				else
				{
					// Goes through SetKeyType, so an out-of-range value throws code 202 instead of
					// being stored.
					this.SetKeyType(setting.GetInt());
				}
			}
			else if(
			setting.IsNamed("CertFriendlyName"))
			{
				if(
				setting.IsGet() && this.certificate != null)
				{
					result = this.certificate.GetFriendlyName();
				}
			}
			else if(
			setting.IsNamed("CertificateOutputFormat"))
			{
				if(
				setting.IsGet())
				{
					result = CertificateEncoder.Join(this.outputFormats, "|");
				}
				else
				{
					// The text is split on '|' into an array, and a get joins that array back with
					// the same separator.
					this.outputFormats = CertificateEncoder.Split(setting.GetText(), "|", true);
				}
			}
			else if(
			setting.IsNamed("CertComment"))
			{
				if(
				setting.IsGet())
				{
					result = this.certComment;
				}
				else
				{
					this.certComment = setting.GetText();
				}
			}
			else if(
			setting.IsNamed("ImportCertAction"))
			{
				if(
				setting.IsGet())
				{
					result = ReflectionMethodLocator.FormatValue("", this.importCertAction, 759, 731);
				}
				else
				{
					// Stored as given, with no range check.
					this.importCertAction = setting.GetInt();
				}
			}
			else if(
			setting.IsNamed("CertSignatureAlgorithm"))
			{
				if(
				setting.IsGet())
				{
					result = this.GetSignatureAlgorithm();
				}
				else
				{
					this.SetSignatureAlgorithm(setting.GetText());
				}
			}
			else
			{
				result = base.GetSettingValue(setting);
			}

			return result;
		}

		internal void ResetSettings() 
		{
			this.Initialize();
		}

		/// <summary>
		/// Restores the store, key-type and naming defaults. keyLength, validityDays,
		/// cryptoProvider, certComment, outputFormats, importCertAction and signatureAlgorithm keep
		/// their current values. The default friendly name is built from the current time.
		/// </summary>
		private void Initialize() 
		{
			this.keyContainer = ILogSink.EmptyText;
			this.publicExponent = 65537;
			this.keyType = 1;
			this.SetCertificate(null);
			this.storeType = 0;
			this.storeKey = CertificateEncoder.StringToBytes("MY");
			this.storeName = ILogSink.EmptyText;
			this.certIssuer = ILogSink.EmptyText;
			this.certSubject = ILogSink.EmptyText;
			string prefix = "";
			DateTime now = BlowfishDecryptor.GetCurrentTime(786, 894);
			this.SetFriendlyName(string.Concat(prefix, CipherTransformBase.GetDateValue(ref now, 667, 705)));
		}

		/// <summary>
		/// Each call replaces output, so the returned text holds only this listing. With native
		/// stores, each store name arrives through OnSystemStore; a failed enumeration calls
		/// OnError and then throws Command code 279 with the system error text. Otherwise the names
		/// come from the current user's registry.
		/// </summary>
		internal string EnumerateSystemStores() 
		{
			this.output = new StringWriter();
			if(
			ILogSink.UseNativeStores)
			{
				if(
				!JsonDomBuilder.EnumerateSystemStore(65536, System.IntPtr.Zero, System.IntPtr.Zero, this.storeEnumCallback, 409, 408))
				{
					this.OnError();

					string message = TransportHelpers.FormatString("Error enumerating certificate stores: {0}", WideDecryptor.FormatLastErrorText(692, 744), 395, 439);
					throw new Command(279, message);
				}
			}
			else
			{
				this.ListRegistryStores(Microsoft.Win32.Registry.CurrentUser);
			}

			string result = this.output.ToString();
			return result;
		}

		/// <summary>
		/// Works like EnumerateSystemStores except for the enumeration flag and the local-machine
		/// registry root.
		/// </summary>
		internal string EnumerateMachineStores() 
		{
			this.output = new StringWriter();
			if(
			ILogSink.UseNativeStores)
			{
				if(
				!JsonDomBuilder.EnumerateSystemStore(131072, System.IntPtr.Zero, System.IntPtr.Zero, this.storeEnumCallback, 912, 913))
				{
					this.OnError();

					string message = TransportHelpers.FormatString("Error enumerating certificate stores: {0}", WideDecryptor.FormatLastErrorText(866, 830), 10, 54);
					throw new Command(279, message);
				}
			}
			else
			{
				this.ListRegistryStores(Microsoft.Win32.Registry.LocalMachine);
			}

			string result = this.output.ToString();
			return result;
		}

		/// <summary>
		/// A missing SystemCertificates key returns quietly and leaves the listing empty. Each
		/// subkey name goes through CertificateEncoder.DecodeText before it is written as a line.
		/// </summary>
		private void ListRegistryStores(Microsoft.Win32.RegistryKey root) 
		{
			Microsoft.Win32.RegistryKey storesKey = HmacSha1.OpenRegistrySubKey(root, @"Software\Microsoft\SystemCertificates", 957, 954);

			if(
			storesKey == null)
			{
				
				return;
			}

			string[] names = IntHexFormatter.GetSubKeyNames(storesKey, 199, 250);
			for(int index = 0; index < names.Length; index++)
			{

				string name = CertificateEncoder.DecodeText(names[index]);
				this.WriteText(name);
			}
		}
		
		/// <summary>
		/// The provider is handed this object during Enumerate. Close runs in finally even when
		/// Enumerate throws.
		/// </summary>
		internal string ListCertificates()
		{
			this.output = new StringWriter();

			IConnectionHandler provider = this.CreateStoreProvider();
			try
			{
				provider.Enumerate(this);
			}
			finally
			{
				provider.Close();
			}
			string result = HmacSha384.ObjectToString(this.output, 960, 910);
			return result;
		}

		/// <summary>
		/// The native-store flag takes priority over storeType. Otherwise 0 or 1 opens a
		/// PfxStoreProvider, 6 and above a KeyStoreProvider, and 2 or 3 a MemoryStoreProvider; 4, 5
		/// and negative values throw code 271. Example: storeType 7 selects KeyStoreProvider. The
		/// chosen provider is opened with the current type, key and name before it is returned.
		/// </summary>
		private IConnectionHandler CreateStoreProvider() 
		{
			IConnectionHandler provider = null;

			if(
			ILogSink.UseNativeStores)
			{
				provider = new ManagedStoreProvider();
			}
			else if(
			this.storeType == 0 || this.storeType == 1)
			{
				provider = new PfxStoreProvider();
			}
			else if(
			this.storeType >= 6)
			{
				provider = new KeyStoreProvider();
			}
			else if(
			this.storeType == 3 || this.storeType == 2)
			{
				provider = new MemoryStoreProvider();
			}
			else
			{
				throw new Command(271, "Store type not supported.");
			}

			provider.Open(this.storeType, this.storeKey, this.storeName);

			IConnectionHandler result = provider;
			return result;
		}

		/// <summary>
		/// Throws code 272 when no certificate is set. The error and info status it computes apply
		/// to the whole chain: each chain element is written with the same two values.
		/// </summary>
		internal string ValidateCertificates() 
		{
			if(
			this.certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new Command(272, message);
			}

			this.output = new StringWriter();

			
			int errorStatus = 0;
			int infoStatus = 0;

			CertificateStore[] chain = this.certificate.GetChain();

			if(
			ILogSink.UseNativeStores)
			{
				IntPtr chainContext = System.IntPtr.Zero;
				IntPtr certHandle = this.certificate.GetNativeHandle();
				// A zero native handle skips the trust check and leaves both statuses at 0.
				if(
				SafeContents.IsDifferentHandle(certHandle, System.IntPtr.Zero, 423, 484))
				{
					try
					{
						chainContext = SystemHelpers.GetChainContext(certHandle, 898, 946);
						nsoftware.Sys.Internal.Public.CERT_TRUST_STATUS trustStatus = CommonUtilities.GetCertTrustStatus(chainContext, 318, 275);
						errorStatus = trustStatus.dwErrorStatus;
						infoStatus = trustStatus.dwInfoStatus;
					}
					catch(nsoftware.Sys.Internal.Public.NSSystemException ex)
					{
						throw new Command(ex, 274, HttpConnection2.GetErrorMessage(ex, 636, 554));
					}
					finally
					{
						if(
						SafeContents.IsDifferentHandle(chainContext, System.IntPtr.Zero, 510, 445))
						{
							CertChainHelper.FreeChain(chainContext, 330, 336);
						}
					}
				}
			}
			else
			{
				// Takes the last chain element as the root, so the chain must hold at least one
				// certificate. The root is looked up in the Root store by subject and by friendly
				// name. Only when both lookups return an empty name is errorStatus set to 32, and
				// infoStatus stays 0 on this path.
				CertificateStore root = chain[chain.Length - 1];
				PfxStoreProvider rootStore = new PfxStoreProvider();
				rootStore.Open(0, CertificateEncoder.StringToBytes("Root"), string.Empty);

				try
				{
					if(
					CryptoUtil.IsEmptyString(rootStore.Find(root.GetSubjectName(), ILogSink.DefaultFindType).GetName(), 382, 328) && CryptoUtil.IsEmptyString(rootStore.Find(root.GetFriendlyName(), ILogSink.DefaultFindType).GetName(), 578, 628))
					{
						errorStatus = 32;
					}
				}
				finally
				{
					rootStore.Close();
				}
			}

			CertificateStore[] items = chain;
			for(int index = 0; index < items.Length; index++)
			{
				CertificateStore item = items[index];
				this.WriteCertificateLine(item.GetPemData(), item.GetSubjectName(), item.GetFriendlyName(), item.GetThumbprint(), errorStatus, infoStatus);
			}

			string result = this.output.ToString();
			return result;
		}

		/// <summary>
		/// Callback for the native store enumeration: writes the store name and returns whether
		/// lastError is still null. That result is handed back to the enumerator.
		/// </summary>
		private bool OnSystemStore(IntPtr storeName, uint flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument)
		{
			this.WriteText(PropertyTable.ReadUnicodeString(storeName, 30, 92));
			bool result = this.lastError == null;
			return result;
		}

		internal void WriteCertificateLine(byte[] data, string subject, string friendlyName, string thumbprint, int errorStatus, int infoStatus)
		{
			if(
			this.resultWriter != null)
			{
				this.resultWriter.OnCertificate(data, subject, friendlyName, thumbprint, errorStatus, infoStatus);
			}

			// Rows are tab-separated, with both statuses in hex, so errorStatus 32 prints as 20.
			// The data bytes go only to resultWriter, not into the text.
			DigestedData.WriteLineFormatted(this.output, "{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[]{subject, friendlyName, thumbprint, errorStatus, infoStatus}, 454, 482);
		}
		
		internal void WriteBoolLine(byte[] data, string subject, string friendlyName, string thumbprint, bool flag)
		{
			if(
			this.resultWriter != null)
			{
				this.resultWriter.OnCertificateEntry(data, subject, friendlyName, thumbprint, flag);
			}
			// The flag prints as True or False in the text row.
			DigestedData.WriteLineFormatted(this.output, "{0}\t{1}\t{2}\t{3}", new object[]{subject, friendlyName, thumbprint, flag}, 474, 510);
		}
		
		internal void WriteStoreLine(string name, int type, string detail, int count)
		{
			if(
			this.resultWriter != null)
			{
				this.resultWriter.OnStore(name, type, detail, count);
			}

			DigestedData.WriteLineFormatted(this.output, "{0}\t{1}\t{2}\t{3}", new object[]{name, type, detail, count}, 735, 763);
		}

		/// <summary>
		/// Messages go only to resultWriter and are not added to the text output.
		/// </summary>
		public override void OnMessage(int code, string message)
		{
			if(
			this.resultWriter != null)
			{
				this.resultWriter.OnMessage(code, message);
			}
		}
		
		internal void WriteText(string text)
		{
			if(
			this.resultWriter != null)
			{
				this.resultWriter.OnText(text);
			}
			KeyValueEntry.WriteLineTo(this.output, text, 466, 422);
		}

		/// <summary>
		/// Forwards to MethodBase.Invoke, which wraps any exception thrown by the invoked method in
		/// TargetInvocationException.
		/// </summary>
		internal static object InvokeMethod(System.Reflection.MethodBase method, object target, object[] arguments, int key1, int key2)
		{
			return method.Invoke(target, arguments);
		}
	}

	/// <summary>
	/// Owns one native credentials handle and frees it through CertificateCache.FreeCredentials at
	/// most once, from Dispose or from the finalizer.
	/// </summary>
	internal sealed class SecurityContextHandle : System.IDisposable 
	{
		private nsoftware.Sys.Internal.Public.SecHandle handle = null;
		private bool disposed = false;
		
		public SecurityContextHandle(nsoftware.Sys.Internal.Public.SecHandle handle)
		{
			this.handle = handle;
		}

		~SecurityContextHandle()
		{
			this.Release(false);
		}

		public nsoftware.Sys.Internal.Public.SecHandle GetHandle()
		{
			nsoftware.Sys.Internal.Public.SecHandle result = this.handle;
			return result;
		}

		public void Dispose() 
		{
			this.Release(true);
			JsonDomBuilder.Synchronize(this, 337, 373);
		}

		/// <summary>
		/// Errors from freeing are swallowed, so a failed free does not propagate. The handle is
		/// nulled in finally, so a second call finds nothing to free. disposed is set even when the
		/// handle was already null.
		/// </summary>
		private void Release(bool disposing)
		{
			if(
			!this.disposed && this.handle != null)
			{
				try
				{
					try
					{
						CertificateCache.FreeCredentials(this.handle, 786, 844);
					}
					catch
					{
					}
				}
				finally
				{
					this.handle = null;
				}
			}

			this.disposed = true;
		}
		
		/// <summary>
		/// Two instances are equal only when both hold a handle and the handles' dwLower and
		/// dwUpper match. An instance whose handle is null, for example after Dispose, equals
		/// nothing, not even itself.
		/// </summary>
		public override bool Equals(Object value)
		{
			SecurityContextHandle other;
			bool result;
			if(
			value != null && value is SecurityContextHandle)
			{
				other = value as SecurityContextHandle;
				if(
				this.handle != null && other.GetHandle() != null)
				{
					result = this.handle.dwLower == other.GetHandle().dwLower && this.handle.dwUpper == other.GetHandle().dwUpper;
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Assigning Key on a SymmetricAlgorithm throws CryptographicException when the length is
		/// not a valid key size for that algorithm.
		/// </summary>
		internal static void SetSymmetricKey(System.Security.Cryptography.SymmetricAlgorithm algorithm, byte[] keyBytes, int key1, int key2)
		{
			algorithm.Key = keyBytes;
		}

		/// <summary>
		/// String.Trim treats a null or empty trimChars as a request to trim whitespace.
		/// </summary>
		internal static string TrimChars(string text, char[] trimChars, int key1, int key2)
		{
			return text.Trim(trimChars);
		}
	}
}
