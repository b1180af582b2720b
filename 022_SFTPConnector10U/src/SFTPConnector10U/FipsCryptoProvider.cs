/*
 * Limits algorithm creation to a small set backed mostly by the platform's CryptoServiceProvider
 * and HMAC classes. The static fields resolve the AES and SHA-256/384/512 provider types by
 * assembly-qualified name when the class loads. The Create methods then instantiate those types
 * through ReflectionHelpers.CreateInstance. The constructor fills the lists the *Names methods
 * return. Each Create method passes the name through SetOfAttributeEntries.ReadEnvironmentVariable
 * before matching and throws CryptographicException for anything unsupported. Only TLS hashing
 * also allows md5 and md5sha1, which it serves through this library's own classes.
 */
using SFTPConnector10U;
using MelmeTro.SftpconnectorOps;
using System;
using System.Collections;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class FipsCryptoProvider : CryptoProviderFactory
	{
		private static readonly Type aesProviderType = TypeHelpers.ResolveType<string>("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 955, '\u0381');

		private static readonly Type sha256ProviderType = TypeHelpers.ResolveType<string>("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 125, 'G');

		/// <summary>
		/// Type.GetType returns null when the type cannot be loaded, whereas the two fields above
		/// go through TypeHelpers.ResolveType.
		/// </summary>
		private static readonly Type sha384ProviderType = Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

		private static readonly Type sha512ProviderType = Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

		private ArrayList keyedHashNames;

		private ArrayList randomNames;

		/// <summary>
		/// pending holds the asymmetric names and completed holds the symmetric names, returned by
		/// AsymmetricNames and SymmetricNames respectively.
		/// </summary>
		private XmlNamespaceBuilder.NamePair algorithmNames;

		public FipsCryptoProvider()
		{
			algorithmNames = new XmlNamespaceBuilder.NamePair();
			algorithmNames.pending = new ArrayList();
			V = new ArrayList();
			this.o = new ArrayList();
			keyedHashNames = new ArrayList();
			randomNames = new ArrayList();
			algorithmNames.completed = new ArrayList();
			CipherDecryptor.AppendItem<ArrayList, object>(algorithmNames.pending, "rsa", 'ˈ', '˶');
			CipherDecryptor.AppendItem<ArrayList, object>(algorithmNames.pending, "dsa", 'Ȗ', 'Ȩ');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha1", 'Ș', 'Ȧ');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha256", '\u00AD', '\u0093');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha-256", '͗', 'ͩ');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha384", '\u0087', '¹');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha-384", 'Å', 'û');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha512", 'Ɍ', 'ɲ');
			CipherDecryptor.AppendItem<ArrayList, object>(V, "sha-512", 'ɵ', 'ɋ');
			CipherDecryptor.AppendItem<ArrayList, object>(keyedHashNames, "hmacsha1", 'K', 'u');
			CipherDecryptor.AppendItem<ArrayList, object>(keyedHashNames, "hmacsha256", 'ʦ', 'ʘ');
			CipherDecryptor.AppendItem<ArrayList, object>(randomNames, "rng", '˾', 'ˀ');
			// aes is listed only when the AES provider type resolved, which mirrors the same null
			// test in CreateSymmetricAlgorithm.
			if (aesProviderType != null)
			{
				algorithmNames.completed.Add("aes");
			}
			algorithmNames.completed.Add("3des");
			algorithmNames.completed.Add("tripledes");
			// AddRange copies whatever V holds after the AppendItem calls above, so this line must
			// stay after them. The TLS list ends up as the hash list plus md5 and md5sha1.
			this.o.AddRange(V);
			this.o.Add("md5");
			this.o.Add("md5sha1");
		}

		public override string ProviderName()
		{
			return "Zephyr Default FIPS-Compliant Crypto Provider";
		}

		public override IList AsymmetricNames()
		{
			return algorithmNames.pending;
		}

		public override IList HashNames()
		{
			return V;
		}

		public override IList TlsHashNames()
		{
			return this.o as IList;
		}

		public override IList KeyedHashNames()
		{
			return keyedHashNames as IList;
		}

		public override IList RandomNumberGeneratorNames()
		{
			return randomNames as IList;
		}

		public override IList SymmetricNames()
		{
			return algorithmNames.completed;
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 315, 335);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rsa", 'Ʀ', 402))
			{
				result = new RSACryptoServiceProvider();
			}
			else
			{
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(text, "dsa", '6', 2))
				{
					throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
				}
				result = new DSACryptoServiceProvider();
			}
			return result as AsymmetricAlgorithm;
		}

		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 205, 185);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha1", 'Þ', 234))
			{
				result = new SHA1CryptoServiceProvider();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha256", 'ƥ', 401) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-256", 'É', 253))
			{
				result = (HashAlgorithm) ReflectionHelpers.CreateInstance<Type>(sha256ProviderType, '͞', 840);
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha384", 'ˣ', 727) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-384", 'Ľ', 265))
			{
				result = (HashAlgorithm) ReflectionHelpers.CreateInstance<Type>(sha384ProviderType, 'i', 127);
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha512", 'ɮ', 602) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-512", '\u0002', 54))
			{
				result = (HashAlgorithm) ReflectionHelpers.CreateInstance<Type>(sha512ProviderType, 'ɘ', 590);
			}
			else
			{
				// md5 and md24 get a FIPS-specific message and every other unmatched name gets the
				// generic one. Either way the call throws.
				if (!text.Equals("md5") && !text.Equals("md24"))
				{
					throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
				}
				throw new CryptographicException("Hash algorithm \"" + name + "\" is not supported in FIPS compliance mode.");
			}
			return result as HashAlgorithm;
		}

		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 455, 435);
			object result;
			// This method handles md5 and md5sha1 itself before falling back. So
			// CreateTlsHashAlgorithm("md5") returns an Md5Hasher, while CreateHashAlgorithm("md5")
			// throws.
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md5", '\u0007', 51))
			{
				result = new Md5Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md5sha1", 'Υ', 913))
			{
				result = new ChainedHash();
			}
			else
			{
				// The original name is passed on, so CreateHashAlgorithm makes its own
				// ReadEnvironmentVariable call on it.
				result = CreateHashAlgorithm(name);
			}
			return result as HashAlgorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 376, 268);
			object result;
			// Only two keyed hashes exist here, both platform HMAC classes. Any other name throws.
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha1", 'ȴ', 512))
			{
				result = new HMACSHA1();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha256", 'ȴ', 512))
			{
				result = new HMACSHA256();
			}
			else
			{
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
			}
			return (KeyedHashAlgorithm)result;
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 903, 1011);
			object result;
			// rng is the only accepted name. rc4, which the default provider offers, throws here.
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rng", 'ƨ', 412))
			{
				result = new RNGCryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
			}
			return result as RandomNumberGenerator;
		}

		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 275, 359);
			object result;
			// If the AES type failed to resolve, aes falls through, fails the 3des tests and ends
			// in the not-supported exception.
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "aes", 'Ą', 304) && aesProviderType != null)
			{
				result = (SymmetricAlgorithm) ReflectionHelpers.CreateInstance<Type>(aesProviderType, '̓', 853);
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "3des", 'ɬ', 600) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "tripledes", 'ͅ', 881))
			{
				result = new TripleDESCryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
			}
			return result as SymmetricAlgorithm;
		}
	}
}
