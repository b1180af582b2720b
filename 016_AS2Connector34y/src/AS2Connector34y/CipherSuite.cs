using System;
using System.Collections;
using System.Security.Cryptography;

namespace AS2Connector34y
{
	/// <summary>
	/// Implements a cipher suite.
	/// </summary>
	internal sealed class CipherSuite
	{
		/// <summary> Creates a new Cipher Suite. </summary>
		/// <param name="cipherName">        
		/// The name that the suite will be referenced by.
		/// </param>
		/// <param name="cipherId">          
		/// The numeric representation of the cipher. This is stored
		/// in the connection state.
		/// </param>
		/// <param name="authenticationType">
		/// The key exchange type used by the cipher.
		/// </param>
		/// <param name="hashType">    
		/// The hash type used by the cipher.
		/// </param>
		/// <param name="cipherMethodString">    
		/// The encryption method used by the cipher.
		/// </param>
		/// <param name="cipherMethodBits">    
		/// The number of bits of the cipher method.
		/// </param>
		/// <param name="ivLength">    
		/// The IV length reported for TLS 1.2.
		/// </param>
		/// <param name="flags">    
		/// The flags of the suite.
		/// </param>
		public CipherSuite(
			String cipherName,
			int cipherId,
			int authenticationType,
			int hashType,
			String cipherMethodString,
			int cipherMethodBits,
			int ivLength,
			int flags) : this(
				cipherName,
				cipherId,
				authenticationType,
				hashType,
				cipherMethodString,
				cipherMethodBits,
				ivLength,
				flags,
				true)
		{
		}
		
		/// <summary> Creates a new Cipher Suite. </summary>
		/// <param name="cipherName">        
		/// The name that the suite will be referenced by.
		/// </param>
		/// <param name="cipherId">          
		/// The numeric representation of the cipher. This is stored
		/// in the connection state.
		/// </param>
		/// <param name="authenticationType">
		/// The key exchange type used by the cipher.
		/// </param>
		/// <param name="hashType">    
		/// The hash type used by the cipher.
		/// </param>
		/// <param name="cipherMethodString">    
		/// The encryption method used by the cipher.
		/// </param>
		/// <param name="cipherMethodBits">    
		/// The number of bits of the cipher method.
		/// </param>
		/// <param name="ivLength">    
		/// The IV length reported for TLS 1.2.
		/// </param>
		/// <param name="flags">    
		/// The flags of the suite.
		/// </param>
		/// <param name="addToList">    
		/// True to add the cipher suite to the list of supported cipher suites.
		/// </param>
		public CipherSuite(
			String cipherName,
			int cipherId,
			int authenticationType,
			int hashType,
			String cipherMethodString,
			int cipherMethodBits,
			int ivLength,
			int flags, 
			bool addToList)
		{			
			// The suite id is kept in state.Depth and the key exchange type in state.Position.
			// GetVersion, ToSuiteCodes, Clone and the IsExport, IsAnonymous and Uses*Keys checks
			// all read them back from there.
			this.cipherName = cipherName;
			this.state.Depth = cipherId;
			this.state.Position = authenticationType;
			this.hashType = hashType;
			this.ivLength = ivLength;
			this.flags = flags;
			this.cipherMethodString = cipherMethodString;
			// The bit count is stored as bytes, so 256 becomes 32 and 40 becomes 5. Clone
			// multiplies by 8 again, which only round-trips for bit counts that are multiples of
			// 8.
			this.cipherMethodBytes = cipherMethodBits/8;
			// Clone passes false here, so copies never enter the static tables. Only the declared
			// suites do.
			if(addToList)
			{
				// Every registered suite is put in the id table that FindSuite and SelectSuite
				// look up.
				NetworkHelper.SetItem(allCipherIds, cipherId, this);
				// Only ids with no bits set in 0xFF0000 join the name list that FindByName and the
				// "*" branch of ToSuiteCodes walk. Every id declared below is small enough to
				// join.
				if ((cipherId & 0xFF0000) == 0)
				{
					// Static fields initialise in declaration order, so the order of the suite
					// fields below is the order ToSuiteCodes returns when "*" is given.
					nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object, System.Collections.ArrayList>(cipherSuites, this, 822, 837);
				}
			}
		}
		
		
		string cipherName;
		/// <summary> Setup the encryption algorithms </summary>
		public void Initialize()
		{
			
			// Initialize must run before any size, key, MAC or transform method, because it
			// creates both the engine and the HMAC they use. An unrecognised method name throws
			// instead of leaving the engine null.
			cipherMethodEngine = BitMath.CreateCipher(cipherMethodString);
			if (cipherMethodEngine == null)
			{
				throw new CryptographicException("Cipher Algorithm '" + cipherMethodString + "' not supported");
			}
			// No padding is added here, so data given to Encrypt and Decrypt must already be a
			// whole number of blocks.
			BitMath.SetCipherMode(cipherMethodEngine, CipherMode.CBC);
			BitMath.SetPaddingMode(cipherMethodEngine, PaddingMode.None);
			// state.Owner holds the keyed hash. It is null when hashType is not MD5, SHA1 or
			// SHA256.
			this.state.Owner = CreateHash();
		}
		/// <summary> Returns the name of the cipher method.
		/// 
		/// </summary>
		/// <returns> 
		/// A <code>String</code> representing the name of the cipher method.
		/// </returns>
		public String GetCipherName()
		{
			return cipherMethodString;
		}
		
		/// <summary> 
		/// Returns the number of bytes of hash data used by the
		/// cipher suite.
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the number of bytes of hash data.
		/// </returns>
		public int GetMacSize()
		{
			// The hash size is in bits. For example, a 160-bit hash gives a MAC of 20 bytes and a
			// 128-bit hash gives 16.
			int macSize=BitMath.GetHashSize((HashAlgorithm)state.Owner)/8;
			return macSize;
		}
		/// <summary> 
		/// Returns the key size of the cipher method in bits.
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the number of bits of key data.
		/// </returns>
		public int GetKeySizeBits()
		{
			int keyLength = LicenseValidator.GetCipherBlockSize<SymmetricAlgorithm>(cipherMethodEngine, 2, 49);
			return keyLength;
		}
		/// <summary> 
		/// Returns the length of the encryption block.
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the number of bytes in the encryption block.
		/// </returns>
		public int GetBlockSize()
		{
			// BlockSize is in bits, so AES (128) gives 16 and DES (64) gives 8.
			int blockSize = cipherMethodEngine.BlockSize / 8;
			return blockSize;
		}
		/// <summary> 
		/// Returns the number of bytes of data that will be in the IV block.
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the number of bytes being used for IV encryption.
		/// </returns>
		public int GetIvSize()
		{
			int blockLength;
			// Export suites do not use the engine's block size. DES gets 8 and any other method
			// gets 16; every export suite declared here uses DES, so all of them get 8.
			if (this.IsExport())
			{
				if (ConnectorBase.AreEqual<string, string>(cipherMethodString, "DES", 445, 'Ƅ'))
					blockLength=8;
				else
					blockLength = 16;
			}
			else blockLength=GetBlockSize();
			return blockLength;
		}
		/// <summary> Returns the key size of the cipher method in bytes.
		/// 
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the number of bytes of key data.
		/// </returns>
		public int GetKeySize()
		{
			// The bit count is truncated to whole bytes.
			int keySize = this.GetKeySizeBits() / 8;
			return keySize;
		}
		/// <summary> Returns a numeric representation of the key exchange.
		/// 
		/// </summary>
		/// <returns> 
		/// A <code>int</code> representing the key exchange.
		/// </returns>
		public int GetKeyExchange()
		{
			int type = state.Position;
			return type;
		}
		
		/// <summary> Returns a string representation of the key exchange.
		/// 
		/// </summary>
		/// <returns> 
		/// A <code>String</code> representing the key exchange.
		/// </returns>
		public String GetKeyExchangeName()
		{
			switch(GetKeyExchange())
			{
				case RSA:
				case RSA_EXPORT:
					return "RSA";
				case DH_DSS:
				case DH_RSA:
					return "DH";
				case DHE_DSS:
				case DHE_DSS_EXPORT:
				case DHE_RSA:
				case DHE_RSA_EXPORT:
					return "DH Ephemeral";
				case DH_ANONYMOUS:
				case DH_ANONYMOUS_EXPORT:
					return "DH Anonymous";
			}
			// Unknown key exchange values give null. DH_DSS and DH_RSA are mapped even though no
			// declared suite uses them.
			return null;		
		}
		
		/// <summary> 
		/// Sets the key and the IV of the cipher method.
		/// </summary>
		/// <param name="key">
		/// The key of the cipher method.
		/// </param>
		/// <param name="iv">
		/// The IV of the cipher method.
		/// </param>
		public void SetKeys(byte[] key, byte[] iv)
		{
			BitMath.SetIV(cipherMethodEngine, iv);
			BitMath.SetKey(cipherMethodEngine, key);
		}

		/// <summary> 
		/// Sets the secret used with the hash in hmac.
		/// </summary>
		/// <param name="innerPad">
		/// Keyed byte array to be used with the HMAC functions.
		/// </param>
		public void SetMacKey(byte[] innerPad)
		{
			// The caller's array is kept by reference, so GetMacKey returns that same array, and
			// later changes by the caller show through.
			BitMath.SetHashKey((KeyedHashAlgorithm)state.Owner, innerPad);
			mac_secret = innerPad;
		}

		/// <summary> 
		/// Returns the secret used with the hash in hmac.
		/// </summary>
		/// <returns> 
		/// The array used as the HMAC key.
		/// </returns>
		public byte[] GetMacKey()
		{
			return mac_secret;
		}
		
		/// <summary> 
		/// Tells whether the cipher method is a padded cipher.
		/// </summary>
		/// <returns> 
		/// True if the cipher method is a padded cipher.
		/// </returns>
		public bool IsAead()
		{
			// This is true only when the engine is a PaddedCipher. No other check is made.
			return (cipherMethodEngine is PaddedCipher);
		}
		
		/// <summary> Returns the encryptor of the cipher method. </summary>
		/// <returns> 
		/// Encrypting transform.
		/// </returns>
		public System.Security.Cryptography.ICryptoTransform GetEncryptor()
		{
			// The transform is built on first use and then reused, so consecutive calls continue
			// from the same transform state. SetKeys must therefore run before the first call.
			if (clientCipherStream == null)
			{
				clientCipherStream = ArrayHelper.CreateEncryptor<SymmetricAlgorithm>(cipherMethodEngine, 776, 785);
			}
			return clientCipherStream;
		}
		
		/// <summary> Returns the decryptor of the cipher method. </summary>
		/// <returns> 
		/// Decrypting transform.
		/// </returns>
		public System.Security.Cryptography.ICryptoTransform GetDecryptor()
		{
			// This is built once and cached in the same way as the encryptor, so keys must be set
			// before the first call.
			if (serverCipherStream == null)
			{
				serverCipherStream = BuilderRemover.CreateDecryptor<SymmetricAlgorithm>(cipherMethodEngine, 983, 908);
			}
			return serverCipherStream;
		}
		
		/// <summary> Returns the inner pad for the hash type of the cipher suite. </summary>
		/// <returns> 
		/// Array of 0x36 bytes used with an SSL3.0 manual HMAC calculation.
		/// </returns>
		public byte[] GetInnerPad()
		{
			byte[] v;
			// MD5 gets the 48-byte pads; SHA1, SHA256 and any other value get the 40-byte ones.
			if (hashType == MD5)
				v=innerPadMd5;
			else v=innerPadSha1;
			return v;
		}
		
		/// <summary> 
		/// Returns the outer pad for the hash type of the cipher suite.
		/// </summary>
		/// <returns> 
		/// Array of 0x5C bytes used with an SSL3.0 manual HMAC calculation.
		/// </returns>
		public byte[] GetOuterPad()
		{
			byte[] v;
			if (hashType == MD5)
				v=outerPadMd5;
			else v=outerPadSha1;
			return v;
		}
		
		/// <summary> 
		/// Returns the name of the MAC hash that this cipher suite uses.
		/// </summary>
		/// <returns> 
		/// A string representation of the hash being used ("MD5", "SHA1", or "SHA256").
		/// </returns>
		public String GetMacName()
		{
			String hashName;
			switch(hashType)
			{
				case MD5:
					hashName="MD5";break;
				case SHA1:
					hashName="SHA1";break;
				case SHA256:
					hashName="SHA256";break;
				default:
					// An unrecognised hashType gives null rather than throwing.
					hashName=null;break;
			}
			return hashName;
		}
		
		/// <summary> 
		/// Handle the computation of a hash.
		/// </summary>
		/// <param name="data">
		/// Data to be computed.
		/// </param>
		/// <returns> 
		/// Returns the computed result.
		/// </returns>
		public byte[] ComputeMac(byte[] data)
		{
			// This uses the keyed hash from Initialize, which has to be keyed by SetMacKey before
			// the result is meaningful.
			byte[] v=CipherBase.ComputeHash<System.Security.Cryptography.HashAlgorithm>(state.Owner, data, 719, 650);
			return v;
		}

		/// <summary>
		/// Performs a transformation (Encryption)
		/// </summary>
		/// <param name="data">
		/// Data to be encrypted.
		/// </param>
		/// <returns> 
		/// Returns the encrypted result.
		/// </returns>
		public byte[] Encrypt(byte[] data)
		{
			System.Security.Cryptography.ICryptoTransform v=GetEncryptor();
			// The output is written into the input array, so the caller's plaintext is overwritten
			// and the same array is returned.
			byte[] result=data;
			v.TransformBlock(data, 0, data.Length, result, 0);
			return result;
		}

		/// <summary>
		/// Performs a transformation (Decryption)
		/// </summary>
		/// <param name="data">
		/// Data to be decrypted.
		/// </param>
		/// <returns> 
		/// Returns the decrypted result.
		/// </returns>
		public byte[] Decrypt(byte[] data)
		{
			System.Security.Cryptography.ICryptoTransform v=GetDecryptor();
			// This decrypts in place, so the caller's ciphertext array is overwritten with the
			// plaintext.
			byte[] result=data;
			v.TransformBlock(data, 0, data.Length, result, 0);
			return result;
		}

		/// <summary>
		/// Obtains the identifier for this cipher suite.
		/// </summary>
		/// <returns>
		/// Returns the cipher identifier.
		/// </returns>
		public int GetVersion()
		{
			// This returns the suite id from state.Depth, not a protocol version.
			return state.Depth;
		}
		
		/// <summary>
		/// Returns whether this cipher suite uses an anonymous key exchange.
		/// </summary>
		public bool IsAnonymous()
		{
			bool v=state.Position == DH_ANONYMOUS || state.Position == DH_ANONYMOUS_EXPORT;
			return v;
		}

		/// <summary>
		/// Returns whether this cipher suite works with RSA keys.
		/// </summary>
		public bool UsesRsaKeys()
		{
			// SelectSuite pairs this with certificate key algorithm id 1. Anonymous exchanges are
			// never included.
			bool v=state.Position == RSA
				|| state.Position == RSA_EXPORT
				|| state.Position == DH_RSA
				|| state.Position == DHE_RSA
				|| state.Position == DHE_RSA_EXPORT;
			return v;
		}

		/// <summary>
		/// Returns whether this cipher suite works with DSS keys.
		/// </summary>
		public bool UsesDhKeys()
		{
			// Only DSS-signed exchanges count here, and SelectSuite pairs this with key algorithm
			// id 2. Anonymous exchanges are never included.
			bool v=state.Position == DH_DSS
				|| state.Position == DHE_DSS
				|| state.Position == DHE_DSS_EXPORT;
			return v;
		}

		/// <summary>
		/// True if the cipher suite is an export suite.
		/// </summary>
		public bool IsExport()
		{
			bool v=state.Position == RSA_EXPORT
				|| state.Position == DHE_RSA_EXPORT
				|| state.Position == DHE_DSS_EXPORT
				|| state.Position == DH_ANONYMOUS_EXPORT;
			return v;
		}

		/// <summary>
		/// True if the given cipher list contains the name of this cipher suite.
		/// </summary>
		/// <param name="padded">
		/// The cipher list to check.
		/// </param>
		/// <returns> 
		/// Returns true if the cipher list contains this cipher suite.
		/// </returns>
		public bool MatchesPattern(String padded)
		{
			// The suite's own name, via ToString, is compared against each ';'-separated entry.
			// Any one match makes the result true, and an empty list gives false.
			string v=GetTaskCommand.TransformString<string>(SmimeMessageBuilder.ConvertToString<object>(this, 11, 51), 'Α', 'Ϋ');
			string[] list = CertificateCodec.SplitValuesWithOptions(padded, ";", true);
			bool rc=false;
			for (int i=0; i<list.Length; i++)
			{
				if (ConnectorBase.AreEqual<string, string>(list[i], v, 931, 'Κ'))
				{
					rc=true;
				}
			}
			return rc;
		}

		/// <summary>
		/// True if the cipher suite may be used with the given protocol version.
		/// </summary>
		/// <param name="version">
		/// The protocol version.
		/// </param>
		/// <returns> 
		/// Returns true if the cipher suite may be used with the given protocol version.
		/// </returns>
		public bool SupportsVersion(int version)
		{
			// 771 is 0x0303, the TLS 1.2 version value. SHA256 suites are allowed only from that
			// version up; all other suites are allowed at any version.
			bool v=version>=771 || this.hashType!=SHA256;
			return v;
		}
		
		/// <summary>
		/// Returns the IV length for the given protocol version.
		/// </summary>
		public int GetIvLengthForVersion(int version)
		{
			int length = 0;
			// Only exactly 771 reports ivLength, which is 1 for every declared suite. Every other
			// version, lower or higher, gives 0.
			if (version == 771)
			{
				length = this.ivLength;
			}
			return length;
		}
		
		/// <summary>
		/// Returns the flags of the cipher suite.
		/// </summary>
		public int GetFlags()
		{
			int v = flags;
			return v;
		}
			
		/// <summary> Returns the supported cipher suites. </summary>
		/// <returns> 
		/// An array of cipher suite ids.
		/// </returns>
		public static int[] ToSuiteCodes(String padded, int version, bool allowExport)
		{
			SegmentArrayList v=cipherSuites;
			int i;
			// Without "*", the result follows the caller's list order. Unknown names and suites
			// unfit for the version are dropped without error, and a name listed twice yields its
			// id twice.
			if (StringIndexer.IndexOf<string,string>(padded, "*", 903, 928) == -1)
			{
				string[] list = CertificateCodec.SplitValuesWithOptions(padded, ";", true);
				v=new SegmentArrayList();
				for(i=0;i<list.Length;i++)
				{
					CipherSuite cn=FindByName(list[i]);
					if (cn!=null && cn.SupportsVersion(version))
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(v, cn, 313, 330);
				}
			}
			else
			{
				// With "*", every suite in the name list that fits the version is taken, in
				// declaration order.
				v=new SegmentArrayList();
				for(i=0;i<cipherSuites.CountItems();i++)
				{
					CipherSuite cn=(CipherSuite)cipherSuites.Get(i);
					if (cn.SupportsVersion(version))
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(v, cn, 313, 330);
				}
			}

			// The export filter runs after either branch, so an export suite named explicitly is
			// still removed.
			if (!allowExport)
			{
				SegmentArrayList v2=v;
				v=new SegmentArrayList();
				for(i=0;i<v2.CountItems();i++)
				{
					CipherSuite cn=(CipherSuite)v2.Get(i);
					if (!cn.IsExport())
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(v, cn, 870, 789);
				}
			}
			int[] cipherArray=new int[v.CountItems()];
			for(i=0;i<cipherArray.Length ;i++)
			{
				cipherArray[i]=((CipherSuite)v.Get(i)).state.Depth;
			}
			return cipherArray;
		}

		/// <summary>
		/// Returns the cipher suite by the given id.
		/// </summary>
		/// <param name="cipher">
		/// The cipher id.
		/// </param>
		/// <returns> 
		/// Returns a copy of the cipher suite by the given id.
		/// </returns>
		public static CipherSuite FindSuite(int cipher)
		{
			CipherSuite cipherObj = (CipherSuite)NetworkHelper.GetItem(allCipherIds, cipher);
			// A fresh, initialised copy is returned, so keys and cached transforms are never
			// shared with the registered instance. An unknown id gives null.
			CipherSuite nx=cipherObj != null ? cipherObj.Clone():null;
			return nx;
		}

		/// <summary>
		/// Returns the first cipher suite of the given ids that fits the certificate and the cipher list.
		/// </summary>
		/// <param name="leftSupported">
		/// The list of offered cipher ids.
		/// </param>
		/// <param name="certificate">
		/// The certificate whose key type the suite must fit.
		/// </param>
		/// <param name="cipherList">
		/// The allowed cipher suite names, or "*" for all.
		/// </param>
		/// <param name="excludeAnonymous">
		/// True to skip anonymous cipher suites.
		/// </param>
		/// <param name="allowExport">
		/// True to allow export cipher suites.
		/// </param>
		/// <returns> 
		/// Returns the selected cipher suite, or null.
		/// </returns>
		public static CipherSuite SelectSuite(int[] leftSupported, Certificate certificate, String cipherList, bool excludeAnonymous, bool allowExport)
		{
			// A "*" anywhere in the list allows every name.
			bool emptyCipher=StringIndexer.IndexOf<string,string>(cipherList, "*", 582, 609)>=0;
			SegmentArrayList serverSupported=new SegmentArrayList();
			int i;
			// Candidates keep the offered order, so the first acceptable offered suite is the one
			// chosen.
			for(i=0;i<leftSupported.Length;i++)
			{
				CipherSuite support=(CipherSuite)NetworkHelper.GetItem(allCipherIds,leftSupported[i]);
				if (support==null) continue;
				if (support.IsExport() && allowExport == false) continue;
				if (emptyCipher == false)
				{
					if (support.MatchesPattern(cipherList)==false) continue;
				}
				// Anonymous suites need no certificate. When excludeAnonymous is true they fall
				// through to the certificate branch, where both key checks are false for them, so
				// they are dropped.
				if (support.IsAnonymous() && excludeAnonymous == false)
				{
					nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(serverSupported, support, 192, 179);
				}
				else if (certificate!=null)
				{
					if (certificate.GetKeyAlgorithmId()==1
						&& support.UsesRsaKeys())
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(serverSupported, support, 6, 117);
					else if (certificate.GetKeyAlgorithmId()==2
						&& support.UsesDhKeys())
						nsoftware.Sys.Internal.Public.AdapterInfo.AddToList<object,System.Collections.ArrayList>(serverSupported, support, 575, 588);
				}
			}
			// Unlike FindSuite, this returns the shared registered instance rather than a copy. An
			// empty match gives null.
			CipherSuite offered = serverSupported.CountItems()>0 ? (CipherSuite)serverSupported.Get(0) : null;
			return offered;
		}

		/// <summary> Return a description of the cipher suite. </summary>
		public override String ToString()
		{
			return cipherName;
		}

		/// <summary>Returns a copy for this instance.</summary>
		/// <returns>
		/// clone of this istance.
		/// </returns>
		public CipherSuite Clone()
		{
			// Bits are rebuilt from the stored bytes. Passing false keeps the copy out of the
			// static tables.
			CipherSuite v=new CipherSuite(cipherName, state.Depth, state.Position, hashType, cipherMethodString, cipherMethodBytes * 8, ivLength, flags, false);
			v.Initialize();
			return v;
		}
		
		/// <summary>
		/// Creates the Hasher
		/// </summary>
		private KeyedHashBase CreateHash()
		{
			KeyedHashBase v;
			switch (this.hashType)
			{
				case MD5:
					v=new HmacMd5();
					break;
				case SHA1:
					v=new HmacSha1();
					break;
				case SHA256:
					v=new HmacHashSha256Placeholder();
					break;
				default:
					v=null;
					break;
			}
			return v;
		}

		/// <summary>
		/// This is a linear scan of the name list only, and the first matching suite wins.
		/// </summary>
		private static CipherSuite FindByName(String cipherName)
		{
			for (int i=0; i<cipherSuites.CountItems(); i++)
			{
				CipherSuite cipher=(CipherSuite)cipherSuites.Get(i);
				if (ConnectorBase.AreEqual<string, string>(cipherName, cipher.cipherName, 931, 'Κ'))
				{
					return cipher;
				}
			}
			return null;
		}

		private const int MD5 = 1;
		private const int SHA1 = 2;
		private const int SHA256 = 3;

		private const int RSA = 1;
		private const int RSA_EXPORT = 2;
		private const int DH_DSS = 3;
		private const int DH_RSA = 4;
		private const int DHE_DSS = 5;
		private const int DHE_DSS_EXPORT = 6;
		private const int DHE_RSA = 7;
		private const int DHE_RSA_EXPORT = 8;
		private const int DH_ANONYMOUS = 9;
		private const int DH_ANONYMOUS_EXPORT = 10;

		/// <summary>
		/// name of the cipher method.
		/// </summary>
		private String cipherMethodString;

		/// <summary>
		/// size of the cipher method in bytes.
		/// </summary>
		private int cipherMethodBytes;
		
		/// <summary>
		/// IV length reported for TLS 1.2.
		/// </summary>
		private int ivLength;
		
		/// <summary>
		/// flags of the suite.
		/// </summary>
		private int flags;

		private int hashType;
		private System.Security.Cryptography.ICryptoTransform clientCipherStream;
		private System.Security.Cryptography.ICryptoTransform serverCipherStream;
		private System.Security.Cryptography.SymmetricAlgorithm cipherMethodEngine;
		/// <summary>
		/// One state object carries the suite id (Depth), the key exchange type (Position) and the
		/// keyed hash (Owner).
		/// </summary>
		private LocalSettingsFeed.LocalSettingsState state = new LocalSettingsFeed.LocalSettingsState();
		private byte[] mac_secret;

		/// <summary>
		/// These two tables must stay declared above the suite fields. Static initialisers run in
		/// textual order, and each suite's constructor adds itself to both tables, so they must
		/// already exist.
		/// </summary>
		private static Hashtable allCipherIds = new Hashtable();
		private static SegmentArrayList cipherSuites = new SegmentArrayList();

		/// <summary> Inner pad used with MD5. </summary>
		public static byte[] innerPadMd5 = {
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6'
        };
		
		/// <summary> Inner pad used with the other hashes. </summary>
		public static byte[] innerPadSha1 = {
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6',
            (byte) '6', (byte) '6', (byte) '6', (byte) '6'
        };
		
		/// <summary> Outer pad used with MD5. </summary>
		public static byte[] outerPadMd5 = {
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\'
        };
		
		/// <summary> Outer pad used with the other hashes. </summary>
		public static byte[] outerPadSha1 = {
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\',
            (byte) '\\', (byte) '\\', (byte) '\\', (byte) '\\'
        };
		
		// supported cipher suites
		internal static CipherSuite DheRsaAes256CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA256",
			107, 
			DHE_RSA, SHA256,"AES", 256, 1, 12);

		internal static CipherSuite DheDssAes256CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA256",
			106, 
			DHE_DSS, SHA256,"AES", 256, 1, 12);
		
		internal static CipherSuite DheRsaAes256CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_256_CBC_SHA",
			57, 
			DHE_RSA, SHA1,"AES", 256, 1, 12);
		
		internal static CipherSuite DheDssAes256CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_256_CBC_SHA",
			56, 
			DHE_DSS, SHA1,"AES", 256, 1, 12);
		
		internal static CipherSuite DheRsaAes128CbcSha256 = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA256",
			103, 
			DHE_RSA, SHA256,"AES", 128, 1, 12);
		
		internal static CipherSuite DheDssAes128CbcSha256 = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA256",
			64, 
			DHE_DSS, SHA256,"AES", 128, 1, 12);
		
		internal static CipherSuite DheRsaAes128CbcSha = new CipherSuite("TLS_DHE_RSA_WITH_AES_128_CBC_SHA",
			51, 
			DHE_RSA, SHA1,"AES", 128, 1, 12);
		
		internal static CipherSuite DheDssAes128CbcSha = new CipherSuite("TLS_DHE_DSS_WITH_AES_128_CBC_SHA",
			50, 
			DHE_DSS, SHA1,"AES", 128, 1, 12);
			
		internal static CipherSuite DheRsaTripleDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_3DES_EDE_CBC_SHA",
			22, 
			DHE_RSA, SHA1,"3DES", 192, 1, 12);
		
		internal static CipherSuite DheDssTripleDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_3DES_EDE_CBC_SHA",
			19, 
			DHE_DSS, SHA1,"3DES", 192, 1, 12);

		internal static CipherSuite DheRsaDesCbcSha = new CipherSuite("TLS_DHE_RSA_WITH_DES_CBC_SHA",
			21, 
			DHE_RSA, SHA1,"DES", 64, 1, 12);
		
		internal static CipherSuite DheDssDesCbcSha = new CipherSuite("TLS_DHE_DSS_WITH_DES_CBC_SHA",
			18, 
			DHE_DSS, SHA1,"DES", 64, 1, 12);
		
		internal static CipherSuite DheDssExportDes40CbcSha = new CipherSuite("TLS_DHE_DSS_EXPORT_WITH_DES40_CBC_SHA",
			17, 
			DHE_DSS_EXPORT,SHA1,"DES",40, 1, 12);
		
		internal static CipherSuite DheRsaExportDes40CbcSha = new CipherSuite("TLS_DHE_RSA_EXPORT_WITH_DES40_CBC_SHA",
			20, 
			DHE_RSA_EXPORT, SHA1, "DES", 40, 1, 12);

		internal static CipherSuite RsaAes256CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA256",
			61, 
			RSA, SHA256,"AES",256, 1, 12);

		internal static CipherSuite DhAnonAes256CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA256",
			109, 
			DH_ANONYMOUS,SHA256,"AES", 256, 1, 12);
		
		internal static CipherSuite RsaAes256CbcSha = new CipherSuite("TLS_RSA_WITH_AES_256_CBC_SHA",
			53, 
			RSA, SHA1, "AES", 256, 1, 12);
		
		internal static CipherSuite DhAnonAes256CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_256_CBC_SHA",
			58, 
			DH_ANONYMOUS, SHA1, "AES", 256, 1, 12);
		
		internal static CipherSuite RsaAes128CbcSha256 = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA256",
			60, 
			RSA, SHA256,"AES", 128, 1, 12);

		internal static CipherSuite DhAnonAes128CbcSha256 = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA256",
			108, 
			DH_ANONYMOUS, SHA256,"AES", 128, 1, 12);
		
		internal static CipherSuite RsaAes128CbcSha = new CipherSuite("TLS_RSA_WITH_AES_128_CBC_SHA",
			47, 
			RSA, SHA1, "AES", 128, 1, 12);
		
		internal static CipherSuite DhAnonAes128CbcSha = new CipherSuite("TLS_DH_ANON_WITH_AES_128_CBC_SHA",
			52, 
			DH_ANONYMOUS, SHA1, "AES", 128, 1, 12);

		internal static CipherSuite RsaTripleDesCbcSha = new CipherSuite("TLS_RSA_WITH_3DES_EDE_CBC_SHA",
			10, 
			RSA, SHA1, "3DES", 192, 1, 12);
		
		internal static CipherSuite DhAnonTripleDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_3DES_EDE_CBC_SHA",
			27, 
			DH_ANONYMOUS, SHA1, "3DES", 192, 1, 12);

		internal static CipherSuite RsaDesCbcSha = new CipherSuite("TLS_RSA_WITH_DES_CBC_SHA",
			9, 
			RSA, SHA1, "DES", 64, 1, 12);
		
		internal static CipherSuite DhAnonDesCbcSha = new CipherSuite("TLS_DH_ANON_WITH_DES_CBC_SHA",
			26, 
			DH_ANONYMOUS, SHA1, "DES", 64, 1, 12);

		internal static CipherSuite RsaExportDes40CbcSha = new CipherSuite("TLS_RSA_EXPORT_WITH_DES40_CBC_SHA",
			8, 
			RSA_EXPORT, SHA1, "DES", 40, 1, 12);
		
		internal static CipherSuite DhAnonExportDes40CbcSha = new CipherSuite("TLS_DH_anon_EXPORT_WITH_DES40_CBC_SHA",
			25, 
			DH_ANONYMOUS_EXPORT, SHA1, "DES", 40, 1, 12);
		
		internal static CipherSuite RsaRc4128Md5 = new CipherSuite("TLS_RSA_WITH_RC4_128_MD5",
			4, 
			RSA, MD5, "RC4", 128, 1, 12);
		
		internal static CipherSuite RsaRc4128Sha = new CipherSuite("TLS_RSA_WITH_RC4_128_SHA",
			5, 
			RSA, SHA1, "RC4", 128, 1, 12);
		
		internal static CipherSuite DhAnonRc4128Md5 = new CipherSuite("TLS_DH_anon_WITH_RC4_128_MD5",
			24,
			DH_ANONYMOUS,MD5,"RC4",128, 1, 12);
	}
}
