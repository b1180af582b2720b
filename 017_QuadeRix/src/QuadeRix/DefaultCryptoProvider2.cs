/*
 * Publishes a fixed set of algorithm names and builds algorithm objects from implementations
 * inside this library. The constructor fills five name lists once. Each getter returns the stored
 * list object itself, so anything a caller adds to it shows up in later calls. Each Create method
 * first converts the requested name with TransferEventsBase.EncodeValue. It then tests the
 * converted value against literal names in a fixed order, and the first match decides the result.
 * When nothing matches, it throws a CryptographicException whose message quotes the caller's
 * unconverted name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class DefaultCryptoProvider2 : CryptoProvider2
	{
		public const string ProviderName2 = "Contoso Default Crypto Provider";
		/// <summary>
		/// Holds "rsa" and "dsa", in that order, after construction.
		/// </summary>
		private IList asymmetricNames;
		/// <summary>
		/// Three lists share this field: Values gets the six hash names, Names gets the three
		/// keyed-hash names and Items gets the five symmetric names.
		/// </summary>
		private RsaParametersKeyReader.RsaParameterLists algorithmLists;

		public DefaultCryptoProvider2()
		{
			asymmetricNames = new UntypedList();
			ICollection hashList = new UntypedList();
			algorithmLists.Values = hashList as IList;
			IEnumerable keyedHashList = new UntypedList();
			algorithmLists.Names = (IList)(object)keyedHashList;
			// Providers is inherited and is filled here with the single random-generator name
			// "rng".
			Providers = new UntypedList();
			IEnumerable symmetricList = new UntypedList();
			algorithmLists.Items = symmetricList as IList;
			asymmetricNames.Add((object)"rsa");
			asymmetricNames.Add((object)"dsa");
			algorithmLists.Values.Add((object)"sha1");
			algorithmLists.Values.Add((object)"sha256");
			algorithmLists.Values.Add((object)"md2");
			algorithmLists.Values.Add((object)"md4");
			algorithmLists.Values.Add((object)"md5");
			algorithmLists.Values.Add((object)"md5sha1");
			algorithmLists.Names.Add((object)"hmacsha1");
			algorithmLists.Names.Add((object)"hmacsha256");
			algorithmLists.Names.Add((object)"hmacmd5");
			Providers.Add((object)"rng");
			algorithmLists.Items.Add((object)"aes");
			algorithmLists.Items.Add((object)"3des");
			algorithmLists.Items.Add((object)"tripledes");
			algorithmLists.Items.Add((object)"des");
			algorithmLists.Items.Add((object)"rc2");
		}

		public override string GetProviderName()
		{
			IEnumerable<char> name = ProviderName2;
			return (string)(object)name;
		}

		public override IList GetHashAlgorithmNames()
		{
			ICollection names = asymmetricNames;
			return (IList)(object)names;
		}

		public override IList GetCipherAlgorithmNames()
		{
			object names = algorithmLists.Values;
			return names as IList;
		}

		public override IList GetKeyedHashNames()
		{
			ICollection names = algorithmLists.Names;
			return (IList)(object)names;
		}

		public override IList GetRandomNames()
		{
			IEnumerable names = Providers;
			return (IList)(object)names;
		}

		public override IList GetSignatureNames()
		{
			object names = algorithmLists.Items;
			return names as IList;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			// Only the converted key is matched below. The message at the throw uses the original
			// name, so the caller sees what they passed in.
			IConvertible key = TransferEventsBase.EncodeValue<string>(name, '\u0210', 523);
			object algorithm;
			// "rsa" is tested before "dsa". CustomRsaProvider and DsaAlgorithm are the two classes
			// this method can return.
			bool unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "rsa", 43, 28);
			if (!unmatched)
			{
				algorithm = new CustomRsaProvider();
			}
			else
			{
				unmatched = !TextHelper2.Matches<string, string>(key as string, "dsa", 721, 742);
				if (!unmatched)
				{
					algorithm = new DsaAlgorithm();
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
			// Six names are tried in order: sha1, md2, md4, md5, md5sha1, sha256. The first one
			// that matches chooses the class.
			object key = TransferEventsBase.EncodeValue<string>(name, '\u013E', 293);
			object algorithm;
			bool unmatched = !TextHelper2.Matches<string, string>(key as string, "sha1", 195, 244);
			if (!unmatched)
			{
				algorithm = new Sha1HashAlgorithm();
			}
			else
			{
				unmatched = !TextHelper2.Matches<string, string>(key as string, "md2", 675, 660);
				if (!unmatched)
				{
					algorithm = new Md2Hash();
				}
				else
				{
					unmatched = !TextHelper2.Matches<string, string>(key as string, "md4", 260, 307);
					if (!unmatched)
					{
						algorithm = new RoundingDigest128();
					}
					else
					{
						unmatched = !TextHelper2.Matches<string, string>((string)key, "md5", 867, 852);
						if (!unmatched)
						{
							algorithm = new BlockDigest128();
						}
						else
						{
							unmatched = !TextHelper2.Matches<string, string>(key as string, "md5sha1", 476, 491);
							if (!unmatched)
							{
								algorithm = new DualDigest();
							}
							else
							{
								// This is the only test in the method that uses an ordinal,
								// case-sensitive string.Equals on the converted key instead of
								// TextHelper2.Matches.
								unmatched = !(key as string).Equals("sha256");
								if (!unmatched)
								{
									algorithm = new Sha256HashAlgorithm();
								}
								else
								{
									throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
								}
							}
						}
					}
				}
			}
			return (HashAlgorithm)algorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			IComparable<string> key = TransferEventsBase.EncodeValue<string>(name, '\u02B5', 686);
			HashAlgorithm algorithm;
			// Three names are tried in order: hmacsha1, hmacmd5, hmacsha256. The result is typed
			// as HashAlgorithm here and cast down to KeyedHashAlgorithm on return.
			bool unmatched = !TextHelper2.Matches<string, string>((object)key as string, "hmacsha1", 302, 281);
			if (!unmatched)
			{
				algorithm = new HmacSha1();
			}
			else
			{
				unmatched = !TextHelper2.Matches<string, string>((object)key as string, "hmacmd5", 183, 128);
				if (!unmatched)
				{
					algorithm = new HmacMd5();
				}
				else
				{
					unmatched = !TextHelper2.Matches<string, string>((object)key as string, "hmacsha256", 788, 803);
					if (!unmatched)
					{
						algorithm = new HmacSha256();
					}
					else
					{
						throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
					}
				}
			}
			return (object)algorithm as KeyedHashAlgorithm;
		}

		public override RandomNumberGenerator CreateRandom(string name)
		{
			IComparable<string> key = TransferEventsBase.EncodeValue<string>(name, '\u02DF', 708);
			object generator;
			bool unmatched = !TextHelper2.Matches<string, string>((object)key as string, "rng", 642, 693);
			if (!unmatched)
			{
				// "rng" is the only accepted name, and it maps to the platform's
				// RNGCryptoServiceProvider.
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
			IEquatable<string> key = TransferEventsBase.EncodeValue<string>(name, '\u033C', 807);
			object algorithm;
			// "aes" maps to RijndaelCore. It is the first name tested.
			bool unmatched = !TextHelper2.Matches<string, string>((object)key as string, "aes", 393, 446);
			if (!unmatched)
			{
				algorithm = new RijndaelCore();
			}
			else
			{
				// The two aliases share one branch, and the name counts as unmatched only when
				// both tests fail. For example, both "3des" and "tripledes" give a
				// TripleDesBlockCipher.
				unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "3des", 1020, 971) && !TextHelper2.Matches<string, string>((string)(object)key, "tripledes", 754, 709);
				if (!unmatched)
				{
					algorithm = new TripleDesBlockCipher();
				}
				else
				{
					// "des" is tried only after both triple-DES aliases have failed. "rc2" is the
					// last candidate before the throw.
					unmatched = !TextHelper2.Matches<string, string>((string)(object)key, "des", 892, 843);
					if (!unmatched)
					{
						algorithm = new DesCipher();
					}
					else
					{
						unmatched = !TextHelper2.Matches<string, string>((object)key as string, "rc2", 296, 287);
						if (!unmatched)
						{
							algorithm = new Rc2Algorithm();
						}
						else
						{
							throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
						}
					}
				}
			}
			return algorithm as SymmetricAlgorithm;
		}
	}
}
