/*
 * Supplies the FIPS-mode algorithm set, mostly built on the framework's CryptoServiceProvider and
 * HMAC classes. Four framework types are resolved by name once, when the class is first
 * initialised. The constructor then fills the name lists, adding aes only when the AES type
 * resolved. The Get*Names methods return those lists for the base class's Is*Supported checks, and
 * the Create* methods map a name, after TransferEventsBase.EncodeValue, to a new instance or throw
 * CryptographicException. TLS hashing widens the set: md5 and md5sha1 are accepted there, but
 * CreateHashAlgorithm refuses them.
 */
using System;
using System.Security.Cryptography;
using System.Collections;


namespace QuadeRix
{
	/// <summary>
	/// The FIPS-compliant cryptography provider class for SecureBCE.
	/// </summary>
	internal sealed class FipsCryptoProvider : CryptoProvider
	{
		/// <summary>
		/// The name of this crypto provider.
		/// </summary>
		public const string FipsProviderName = "/n software Default FIPS-Compliant Crypto Provider";

		/// <summary>
		/// Static and readonly, so the lookup runs once and every instance sees the same result. If
		/// it yields null, aes is neither listed nor creatable.
		/// </summary>
		private static readonly Type AesProviderType = XmlDecryptionHandler.ResolveType<string>("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 607, 547);

		/// <summary>
		/// The keyed names live in this holder's Entries list, which GetKeyedHashNames returns.
		/// </summary>
		private MelmeTro.includes.statusChart_rst.ArrayListHolder keyedHashHolder;

		private static readonly Type Sha256ProviderType = XmlDecryptionHandler.ResolveType<string>("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 417, 477);

		/// <summary>
		/// Type.GetType with only a name returns null, without throwing, when the type cannot be
		/// found.
		/// </summary>
		private static readonly Type Sha384ProviderType = Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

		private static readonly Type Sha512ProviderType = Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

		/// <summary>
		/// Backs GetHashNames; the base HashNames field stays null in this class.
		/// </summary>
		private ArrayList fipsHashNames;


		/// <summary>
		/// Default constructor for the FIPS Crypto Provider.
		/// </summary>
		public FipsCryptoProvider()
		{
			keyedHashHolder = new MelmeTro.includes.statusChart_rst.ArrayListHolder();
			// Base HashNames and RandomNames stay null here; this class reads fipsHashNames and
			// FipsRandomNames in their place.
			base.AsymmetricNames = new ArrayList();
			fipsHashNames = new ArrayList();
			base.TlsHashNames = new ArrayList();
			bool noAes;
			ICollection keyedNames = new ArrayList();
			// The as cast stores the same ArrayList, so keyedNames and Entries are one list.
			keyedHashHolder.Entries = (object)keyedNames as ArrayList;

			base.FipsRandomNames = new ArrayList();
			base.FipsSymmetricNames = new ArrayList();
			SessionHandler.CollectState<ArrayList, object>(base.AsymmetricNames, "rsa", 820, 849);
			SessionHandler.CollectState<ArrayList, object>(base.AsymmetricNames, "dsa", 256, 357);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha1", 922, 1023);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha256", 234, 143);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha-256", 162, 199);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha384", 17, 116);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha-384", 805, 832);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha512", 437, 464);
			SessionHandler.CollectState<ArrayList, object>(fipsHashNames, "sha-512", 840, 813);
			SessionHandler.CollectState<ArrayList, object>(keyedHashHolder.Entries, "hmacsha1", 688, 725);
			SessionHandler.CollectState<ArrayList, object>(keyedHashHolder.Entries, "hmacsha256", 920, 1021);
			SessionHandler.CollectState<ArrayList, object>(base.FipsRandomNames, "rng", 821, 848);
			// Worked case: when AesProviderType is null, noAes is true, the Add below is skipped,
			// and the symmetric list holds only 3des and tripledes.
			noAes = (object)AesProviderType == null;
			if (!noAes)
			{
				base.FipsSymmetricNames.Add("aes");
			}
			base.FipsSymmetricNames.Add("3des");
			base.FipsSymmetricNames.Add("tripledes");
			// AddRange copies the elements fipsHashNames holds at this moment. It must run after
			// the hash names are collected above, and later changes to fipsHashNames do not reach
			// the TLS list.
			base.TlsHashNames.AddRange((ICollection)fipsHashNames);
			// md5 and md5sha1 go only into the TLS list, matching the two extra branches of
			// CreateTlsHashAlgorithm.
			base.TlsHashNames.Add("md5");
			base.TlsHashNames.Add("md5sha1");
		}

		/// <summary>
		/// Returns the constant that ApplyProvider also compares against when choosing this
		/// provider by name.
		/// </summary>
		public override string GetProviderName()
		{
			object name = FipsProviderName;
			return name as string;
		}

		/// <summary>
		/// Returns a list of all asymmetric algorithms supported by this provider.
		/// </summary>
		/// <returns></returns>
		public override IList GetAsymmetricNames()
		{
			// Returns the live list, so changes made by a caller affect later
			// IsAsymmetricSupported checks.
			ICollection list = base.AsymmetricNames;
			return list as IList;
		}

		public override IList GetHashNames()
		{
			object list = fipsHashNames;
			return list as IList;
		}

		/// <summary>
		/// Returns a list of TLS 1.0 compliant hash algorithms.
		/// </summary>
		/// <returns></returns>
		public override IList GetTlsHashNames()
		{
			ICollection list = base.TlsHashNames;
			return list as IList;
		}

		public override IList GetKeyedHashNames()
		{
			object list = keyedHashHolder.Entries;
			return list as IList;
		}

		public override IList GetRandomGeneratorNames()
		{
			IList list = base.FipsRandomNames;
			return list as IList;
		}

		public override IList GetSymmetricNames()
		{
			ArrayList list = base.FipsSymmetricNames;
			return list as IList;
		}

		/// <summary>
		/// Gets an instance of the specified asymmetric algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			// Only rsa and dsa are accepted; any other name throws.
			string key = TransferEventsBase.EncodeValue<string>(name, 'ĺ', 289);
			object algorithm;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "rsa", 240, 199);

			if (!notMatched)
			{
				// rsa and dsa give the framework's RSACryptoServiceProvider and
				// DSACryptoServiceProvider.
				algorithm = new RSACryptoServiceProvider();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "dsa", 626, 581);
				if (!notMatched)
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

		/// <summary>
		/// Gets an instance of the specified hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			// sha1 gives the framework's SHA1CryptoServiceProvider, and the SHA-2 sizes are
			// created from the types resolved at class initialisation.
			string key = TransferEventsBase.EncodeValue<string>(name, '\u0097', 140);
			object algorithm;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "sha1", 938, 925);

			if (!notMatched)
			{
				algorithm = new SHA1CryptoServiceProvider();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "sha256", 996, 979) && !TextHelper2.Matches<string, string>(key, "sha-256", 964, 1011);
				if (!notMatched)
				{
					// The instance is built from the resolved type and hard-cast, so an object
					// that is not a HashAlgorithm raises InvalidCastException.
					algorithm = (HashAlgorithm)FileStreamService.CreateInstance<Type>(Sha256ProviderType, 967, 993);
				}
				else
				{
					notMatched = !TextHelper2.Matches<string, string>(key, "sha384", 407, 416) && !TextHelper2.Matches<string, string>(key, "sha-384", 245, 194);
					if (!notMatched)
					{
						algorithm = (HashAlgorithm)FileStreamService.CreateInstance<Type>(Sha384ProviderType, 354, 324);
					}
					else
					{
						notMatched = !TextHelper2.Matches<string, string>(key, "sha512", 856, 879) && !TextHelper2.Matches<string, string>(key, "sha-512", 226, 213);
						if (!notMatched)
						{
							algorithm = (HashAlgorithm)FileStreamService.CreateInstance<Type>(Sha512ProviderType, 519, 545);
						}
						else
						{
							// md5 gets a message saying it is refused in FIPS compliance mode,
							// instead of the generic unsupported message.
							notMatched = !key.Equals("md5") && !key.Equals("md24");
							if (!notMatched)
							{
								throw new CryptographicException("Hash algorithm \"" + name + "\" is not supported in FIPS compliance mode.");
							}
							else
							{
								throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
							}
						}
					}
				}
			}

			return algorithm as HashAlgorithm;
		}

		/// <summary>
		/// Worked case: "md5" yields BlockDigest128 here, whereas CreateHashAlgorithm("md5") throws
		/// the FIPS refusal.
		/// </summary>
		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			string key = TransferEventsBase.EncodeValue<string>(name, 'Τ', 959);
			ICryptoTransform algorithm;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "md5", 705, 758);

			if (!notMatched)
			{
				// The same class that the default provider returns for md5.
				algorithm = new BlockDigest128();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "md5sha1", 537, 558);
				if (!notMatched)
				{
					algorithm = new DualDigest();
				}
				else
				{
					// Every other name goes through CreateHashAlgorithm, so its results and its
					// exceptions, including the md5 refusal, reach the caller unchanged.
					algorithm = CreateHashAlgorithm(name);
				}
			}
			return (HashAlgorithm)(object)algorithm;
		}

		/// <summary>
		/// Gets an instance of the specified keyed hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			string key = TransferEventsBase.EncodeValue<string>(name, 'Ͽ', 996);
			HashAlgorithm algorithm;
			// Only HMAC-SHA1 and HMAC-SHA256 can be created in FIPS mode.
			bool notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha1", 357, 338);

			if (!notMatched)
			{
				// hmacsha1 and hmacsha256 give the framework's HMACSHA1 and HMACSHA256.
				algorithm = new HMACSHA1();
			}
			else if (TextHelper2.Matches<string, string>(key, "hmacsha256", 357, 338))
			{
				algorithm = new HMACSHA256();
			}
			else
			{
				// Any other keyed name, including ones the default provider accepts, ends here.
				throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
			}
			return (KeyedHashAlgorithm)(object)algorithm;
		}

		/// <summary>
		/// Gets an instance of the random number generator.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override RandomNumberGenerator CreateRandomGenerator(string name)
		{
			string key = TransferEventsBase.EncodeValue<string>(name, 'ǃ', 472);
			object generator;
			// rng is the only accepted generator name; rc4 is refused in this provider.
			bool notMatched = !TextHelper2.Matches<string, string>(key, "rng", 765, 714);

			if (!notMatched)
			{
				generator = new RNGCryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
			}
			return (RandomNumberGenerator)generator;
		}

		/// <summary>
		/// Gets an instance of the specified symmetric algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			string key = TransferEventsBase.EncodeValue<string>(name, 'Ǆ', 479);
			object algorithm;
			// Worked case: for "aes" with AesProviderType null, notMatched becomes true, the 3des
			// and tripledes tests fail, and the generic not-supported exception is thrown.
			bool notMatched = !TextHelper2.Matches<string, string>(key, "aes", 911, 952) || (object)AesProviderType == null;

			if (!notMatched)
			{
				// The AES instance is built from the resolved type and hard-cast to
				// SymmetricAlgorithm.
				algorithm = (SymmetricAlgorithm)FileStreamService.CreateInstance<Type>(AesProviderType, 189, 155);
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "3des", 6, 49) && !TextHelper2.Matches<string, string>(key, "tripledes", 74, 125);
				if (!notMatched)
				{
					// 3des and tripledes give the framework's TripleDESCryptoServiceProvider.
					algorithm = new TripleDESCryptoServiceProvider();
				}
				else
				{
					// Reached for every name other than aes, when its type resolved, and the two
					// triple-DES spellings.
					throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
				}
			}

			return (SymmetricAlgorithm)algorithm;
		}
	}
}
