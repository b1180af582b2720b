/*
 * Provides the same provider contract, but every algorithm object comes from a platform
 * System.Security.Cryptography class. The lists are smaller: two asymmetric names, two hash names,
 * two keyed-hash names, one generator name, and "aes" only when the platform AES type resolves.
 * That type is looked up once per process and shared by the constructor and CreateSymmetric.
 * Create methods convert the name, match it in order, and throw a CryptographicException that
 * quotes the original name when nothing matches.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class FipsCryptoProvider2 : CryptoProvider2
	{
		public const string ProviderName = "Contoso Default FIPS-Compliant Crypto Provider";
		private ArrayList asymmetricNames;
		private ArrayList hashNames;
		private ArrayList keyedHashNames;
		/// <summary>
		/// Resolved once, when the class initializes. A null result makes the constructor leave
		/// "aes" out of the symmetric list, and makes CreateSymmetric refuse "aes".
		/// </summary>
		private static readonly Type aesProviderType = XmlDecryptionHandler.ResolveType<string>("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 504, 388);

		public FipsCryptoProvider2()
		{
			asymmetricNames = new ArrayList();
			hashNames = new ArrayList();
			keyedHashNames = new ArrayList();
			ProviderNames = new ArrayList();
			ProviderTypes = new ArrayList();
			// The asymmetric, hash, keyed-hash and generator lists are filled through
			// SessionHandler.CollectState. The symmetric list is filled directly below.
			SessionHandler.CollectState<ArrayList, object>(asymmetricNames, "rsa", 798, 891);
			SessionHandler.CollectState<ArrayList, object>(asymmetricNames, "dsa", 166, 195);
			SessionHandler.CollectState<ArrayList, object>(hashNames, "sha1", 115, 22);
			SessionHandler.CollectState<ArrayList, object>(hashNames, "sha256", 155, 254);
			SessionHandler.CollectState<ArrayList, object>(keyedHashNames, "hmacsha1", 392, 493);
			SessionHandler.CollectState<ArrayList, object>(keyedHashNames, "hmacsha256", 806, 835);
			SessionHandler.CollectState<ArrayList, object>(ProviderNames, "rng", 750, 651);
			// The symmetric list has three entries when the AES type resolved ("aes", "3des",
			// "tripledes") and two when it did not.
			bool aesMissing = (object)aesProviderType == null;
			if (!aesMissing)
			{
				ProviderTypes.Add((object)"aes");
			}
			ProviderTypes.Add((object)"3des");
			ProviderTypes.Add((object)"tripledes");
		}

		public override string GetProviderName()
		{
			IComparable<string> name = ProviderName;
			return (object)name as string;
		}

		public override IList GetHashAlgorithmNames()
		{
			ICollection names = asymmetricNames;
			return (IList)(object)names;
		}

		/// <summary>
		/// Returns the hash list, "sha1" and "sha256".
		/// </summary>
		public override IList GetCipherAlgorithmNames()
		{
			IEnumerable names = hashNames;
			return (IList)(object)names;
		}

		public override IList GetKeyedHashNames()
		{
			object names = keyedHashNames;
			return (IList)names;
		}

		public override IList GetRandomNames()
		{
			object names = ProviderNames;
			return names as IList;
		}

		public override IList GetSignatureNames()
		{
			object names = ProviderTypes;
			return (IList)names;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			IComparable<string> key = TransferEventsBase.EncodeValue<string>(name, '\u01B0', 427);
			object algorithm;
			// "rsa" maps to RSACryptoServiceProvider and "dsa" to DSACryptoServiceProvider.
			bool unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "rsa", 135, 176);
			if (!unmatched)
			{
				algorithm = new RSACryptoServiceProvider();
			}
			else
			{
				unmatched = !TextHelper2.Matches<string, string>((object)key as string, "dsa", 830, 777);
				if (!unmatched)
				{
					algorithm = new DSACryptoServiceProvider();
				}
				else
				{
					throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
				}
			}
			return algorithm as AsymmetricAlgorithm;
		}

		public override HashAlgorithm CreateHash(string name)
		{
			ICloneable key = TransferEventsBase.EncodeValue<string>(name, '\u0209', 530);
			object algorithm;
			// Only "sha1" and "sha256" are accepted. Any other name, including ones the library's
			// own implementations know such as "md5", throws.
			bool unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "sha1", 493, 474);
			if (!unmatched)
			{
				algorithm = new SHA1CryptoServiceProvider();
			}
			else if (TextHelper2.Matches<string, string>((string)(object)key, "sha256", 493, 474))
			{
				algorithm = new SHA256CryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
			}
			return algorithm as HashAlgorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			IConvertible key = TransferEventsBase.EncodeValue<string>(name, '\u0230', 555);
			object algorithm;
			// Only "hmacsha1" and "hmacsha256" are accepted, and they map to the platform HMAC
			// classes.
			bool unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "hmacsha1", 591, 632);
			if (!unmatched)
			{
				algorithm = new HMACSHA1();
			}
			else if (TextHelper2.Matches<string, string>((string)(object)key, "hmacsha256", 591, 632))
			{
				algorithm = new HMACSHA256();
			}
			else
			{
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
			}
			return algorithm as KeyedHashAlgorithm;
		}

		public override RandomNumberGenerator CreateRandom(string name)
		{
			object key = TransferEventsBase.EncodeValue<string>(name, '\u0151', 330);
			object generator;
			bool unmatched = !TextHelper2.Matches<string, string>((string)key, "rng", 906, 957);
			if (!unmatched)
			{
				generator = new RNGCryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
			}
			return generator as RandomNumberGenerator;
		}

		public override SymmetricAlgorithm CreateSymmetric(string name)
		{
			IComparable key = TransferEventsBase.EncodeValue<string>(name, '\u02BD', 678);
			IDisposable algorithm;
			// The AES branch needs both a name match and a resolved type. If "aes" is asked for
			// while the type is null, the name fails both triple-DES tests and ends at the throw.
			bool unmatched = !TextHelper2.Matches<string, string>((object)key as string, "aes", 904, 959) || (object)aesProviderType == null;
			if (!unmatched)
			{
				// The instance comes from the resolved type and is cast to SymmetricAlgorithm. An
				// object of another type throws InvalidCastException here, not
				// CryptographicException.
				algorithm = (SymmetricAlgorithm)FileStreamService.CreateInstance<Type>(aesProviderType, 923, 957);
			}
			else
			{
				// "3des" and "tripledes" are aliases for TripleDESCryptoServiceProvider, and
				// either one selects it.
				unmatched = !TextHelper2.Matches<string, string>((object)key as string, "3des", 902, 945) && !TextHelper2.Matches<string, string>((object)key as string, "tripledes", 931, 916);
				if (!unmatched)
				{
					algorithm = new TripleDESCryptoServiceProvider();
				}
				else
				{
					throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
				}
			}
			return algorithm as SymmetricAlgorithm;
		}
	}
}
