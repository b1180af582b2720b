/*
 * Maps lowercase algorithm names to this library's own managed implementations and reports which
 * names it accepts. The constructor fills five lists: T, hashNames, H, Q and ft. The *Names
 * methods return those same list objects, not copies, so anything a caller does to a list changes
 * what later calls report. Each Create method first passes the name through
 * SetOfAttributeEntries.ReadEnvironmentVariable and compares the returned text against fixed names
 * in turn. It returns a new instance for the first match, or throws CryptographicException quoting
 * the caller's original name when nothing matches. The advertised lists and the accepted names
 * differ, so a name can be creatable without being listed.
 */
using SFTPConnector10U;
using MelmeTro.SftpconnectorOps;
using System;
using System.Collections;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal sealed class DefaultCryptoProvider : CryptoProviderFactory
	{
		/// <summary>
		/// ProviderName returns this unchanged. Because the field is static, one value serves every
		/// instance.
		/// </summary>
		public static string DefaultProviderName = "Zephyr Default Crypto Provider";

		/// <summary>
		/// HashNames and TlsHashNames both return this same list object, so the two always report
		/// identical hash names.
		/// </summary>
		private IList hashNames;

		public DefaultCryptoProvider()
		{
			T = new ArrayList();
			hashNames = new ArrayList();
			H = new ArrayList();
			Q = new ArrayList();
			ft = new ArrayList();
			// T holds only rsa and dsa, although CreateAsymmetricAlgorithm also accepts elgamal
			// and ecc.
			T.Add("rsa");
			T.Add("dsa");

			// Both spellings are listed because CreateHashAlgorithm accepts either form for the
			// SHA-2 sizes. It also accepts sha-1, ripemd160 and the sha3 names, none of which
			// appear here.
			hashNames.Add("sha1");
			hashNames.Add("sha256");
			hashNames.Add("sha-256");
			hashNames.Add("sha384");
			hashNames.Add("sha-384");
			hashNames.Add("sha512");
			hashNames.Add("sha-512");
			hashNames.Add("sha224");
			hashNames.Add("sha-224");
			hashNames.Add("md2");
			hashNames.Add("md4");
			hashNames.Add("md5");
			hashNames.Add("md5sha1");

			// H includes hmacripemd160, which CreateKeyedHashAlgorithm reaches only in its final
			// text.Equals branch.
			H.Add("hmacsha1");
			H.Add("hmacsha256");
			H.Add("hmacmd5");
			H.Add("hmacsha224");
			H.Add("hmacsha384");
			H.Add("hmacsha512");
			H.Add("hmacripemd160");


			// Q lists rc4 as a random number generator, which CreateRandomNumberGenerator maps to
			// Rc4RandomGenerator.
			Q.Add("rng");
			Q.Add("rc4");


			// ft omits twofish, idea, tea, xtea, blocktea, xxtea and correctedblocktea, which
			// CreateSymmetricAlgorithm still accepts. arcfour is listed and creates the same type
			// as rc4.
			ft.Add("aes");
			ft.Add("3des");
			ft.Add("tripledes");
			ft.Add("des");
			ft.Add("cast5");
			ft.Add("cast128");
			ft.Add("blowfish");
			ft.Add("arcfour");
			ft.Add("rc2");
		}

		public override string ProviderName()
		{
			return DefaultProviderName;
		}

		public override IList AsymmetricNames()
		{
			return (IList) T;
		}

		public override IList HashNames()
		{
			return hashNames as IList;
		}

		/// <summary>
		/// This hands back the general hash list itself, so TLS hashing advertises exactly the same
		/// names.
		/// </summary>
		public override IList TlsHashNames()
		{
			return HashNames() as IList;
		}

		public override IList KeyedHashNames()
		{
			return (IList) H;
		}

		public override IList RandomNumberGeneratorNames()
		{
			return Q as IList;
		}

		public override IList SymmetricNames()
		{
			return ft as IList;
		}

		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			// Matching uses the returned text, while the exception message quotes the caller's
			// original name.
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 682, 734);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rsa", 'θ', 908))
			{
				result = new PaddedRsa();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "dsa", 'į', 283))
			{
				result = new ManagedDsa();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "elgamal", '%', 17))
			{
				result = new ElGamalCipher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "ecc", 'ř', 365))
			{
				result = new EccAlgorithm();
			}
			else
			{
				throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
			}
			return result as AsymmetricAlgorithm;
		}

		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			// Branches are tried top to bottom and the first match wins. For example, sha-384
			// fails the sha1, md and sha224/256 tests, then matches the second test of the sha384
			// branch and yields a Sha384Algorithm.
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 585, 573);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha1", 'Ɏ', 634) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-1", 'ð', 196))
			{
				result = new Sha1Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md2", '͋', 895))
			{
				result = new Md2Algorithm();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md4", 'Ϻ', 974))
			{
				result = new Ripemd128Hash();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md5", 'Ž', 329))
			{
				result = new Md5Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "md5sha1", '\u0093', 167))
			{
				result = new ChainedHash();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha224", 'ϙ', 1005) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-224", '˪', 734))
			{
				result = new Sha224Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha256", 'Ā', 308) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-256", 'ț', 559))
			{
				result = new Sha256Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha384", 'ͽ', 841) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-384", 'V', 98))
			{
				result = new Sha384Algorithm();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha512", 'ϗ', 995) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha-512", 'ɾ', 586))
			{
				result = new Sha512Hasher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "ripemd160", 'ϯ', 987) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "ripemd-160", '\\', 104) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "md160", 'Ǳ', 453))
			{
				result = new StringParser();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha3_224", 'Ĩ', 284) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "sha3-224", '\u0080', 180))
			{
				result = new ConcatHelper();
			}
			else if (text.Equals("sha3_256") || text.Equals("sha3-256"))
			{
				result = new Sha3256Hash();
			}
			else if (text.Equals("sha3_384") || text.Equals("sha3-384"))
			{
				result = new Sha3384Hash();
			}
			else
			{
				// The two sha3-512 spellings are checked only after every earlier branch has
				// failed. Any other text throws.
				if (!text.Equals("sha3_512") && !text.Equals("sha3-512"))
				{
					throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
				}
				result = new Sha3512Hash();
			}
			return (HashAlgorithm)result;
		}

		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			// This delegates to CreateHashAlgorithm, so TLS hashing accepts the same names and
			// throws the same exceptions.
			ICryptoTransform value = CreateHashAlgorithm(name);
			return value as HashAlgorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 992, 916);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha1", '\u0015', 33))
			{
				result = new HmacSha1();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacmd5", 'ˇ', 755))
			{
				result = new HmacMd5();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha256", '͈', 892))
			{
				result = new HmacSha256();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha224", 'ȸ', 524))
			{
				result = new HmacSha224();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha384", '˶', 706))
			{
				result = new HmacSha384();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "hmacsha512", 'Ȩ', 540))
			{
				result = new HmacSha512();
			}
			else
			{
				if (!text.Equals("hmacripemd160"))
				{
					throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
				}
				result = new HmacRipemd160();
			}
			return (KeyedHashAlgorithm)result;
		}

		public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 550, 594);
			object result;
			// Only two names are accepted. rng yields the platform RNGCryptoServiceProvider and
			// rc4 yields Rc4RandomGenerator.
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rng", '\u0093', 167))
			{
				result = new RNGCryptoServiceProvider();
			}
			else
			{
				if (!CodeLengthEncoder.AreStringsEqual<string, string>(text, "rc4", 'ͩ', 861))
				{
					throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
				}
				result = new Rc4RandomGenerator();
			}
			return result as RandomNumberGenerator;
		}

		public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
		{
			string text = SetOfAttributeEntries.ReadEnvironmentVariable<string>(name, 185, 205);
			object result;
			if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "aes", 'û', 207))
			{
				result = new RijndaelCore();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "3des", 'ɲ', 582) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "tripledes", 'ɋ', 639))
			{
				result = new TripleDesCore();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "des", 'u', 65))
			{
				result = new DesPrimitives();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rc2", 'ʘ', 684))
			{
				result = new CipherCore();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "cast5", 'ˀ', 756) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "cast128", 'Ļ', 271))
			{
				result = new Cast128Algorithm();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "blowfish", 'Ʀ', 402))
			{
				result = new global::BlowfishAlgorithm();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "twofish", '6', 2))
			{
				result = new AesPrimitives();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "idea", 'Í', 249))
			{
				result = new IdeaCipher();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "rc4", 'Þ', 234) || CodeLengthEncoder.AreStringsEqual<string, string>(text, "arcfour", 'ƥ', 401))
			{
				result = new MaskUtil();
			}
			else if (CodeLengthEncoder.AreStringsEqual<string, string>(text, "tea", 'É', 253))
			{
				result = new TeaAlgorithm();
			}
			else if (text.Equals("xtea") || text.Equals("blocktea"))
			{
				result = new XteaCore();
			}
			else
			{
				if (!text.Equals("xxtea") && !text.Equals("correctedblocktea"))
				{
					throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
				}
				result = new BlockTeaCore();
			}
			return result as SymmetricAlgorithm;
		}
	}
}
