/*
 * Supplies the library's non-FIPS algorithm set. The constructor fills fixed name lists, the
 * Get*Names methods hand those lists to the base class's Is*Supported checks, and the Create*
 * methods turn a name into a new algorithm object. Each Create* method first passes the caller's
 * name through TransferEventsBase.EncodeValue and then tests the result against the accepted
 * spellings in a fixed order, taking the first branch that matches. An unrecognised name ends in a
 * CryptographicException that quotes the caller's original name. Every instance builds its own
 * lists, so two instances never share a list object.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// The default cryptography provider class for SecureBCE.
	/// </summary>
	internal sealed class DefaultCryptoProvider : CryptoProvider
	{
		/// <summary>
		/// The default name of this crypto provider.
		/// </summary>
		public static string DefaultProviderName = "/n software Default Crypto Provider";

		/// <summary>
		/// Backs GetKeyedHashNames; the base class has no keyed-hash list field to hold these
		/// names.
		/// </summary>
		private IList keyedHashNames;

		/// <summary>
		/// Backs GetSymmetricNames; the base FipsSymmetricNames field is left null in this class.
		/// </summary>
		private IList symmetricNames;

		/// <summary>
		/// The asymmetric names live in this buffer's Items list, which GetAsymmetricNames reads;
		/// the base AsymmetricNames field stays null here.
		/// </summary>
		private SharePointSchemaWriter.ColumnBuffer asymmetricNames;


		/// <summary>
		/// Default constructor for this class.
		/// </summary>
		public DefaultCryptoProvider()
		{
			// The buffer is filled in a local and stored in the field only as the constructor's
			// last step.
			SharePointSchemaWriter.ColumnBuffer holder = new SharePointSchemaWriter.ColumnBuffer();
			holder.Items = (IList)(object)new ArrayList();

			// Of the base list fields, only HashNames and RandomNames are set here;
			// AsymmetricNames, TlsHashNames, FipsRandomNames and FipsSymmetricNames stay null, so
			// nothing in this class may read them.
			base.HashNames = new ArrayList();
			keyedHashNames = new ArrayList();
			RandomNames = new ArrayList();
			symmetricNames = new ArrayList();

			// Only rsa and dsa are listed, so IsAsymmetricSupported answers false for elgamal and
			// ecc even though CreateAsymmetricAlgorithm builds them.
			holder.Items.Add("rsa");
			holder.Items.Add("dsa");

			// Dashed and undashed SHA-2 spellings are both listed, so either form passes
			// IsHashSupported, and CreateHashAlgorithm maps each pair to one class. sha-1, the
			// ripemd names and the sha3 names can be created but are not listed here.
			base.HashNames.Add("sha1");
			base.HashNames.Add("sha256");
			base.HashNames.Add("sha-256");
			base.HashNames.Add("sha384");
			base.HashNames.Add("sha-384");
			base.HashNames.Add("sha512");
			base.HashNames.Add("sha-512");
			base.HashNames.Add("sha224");
			base.HashNames.Add("sha-224");
			base.HashNames.Add("md2");
			base.HashNames.Add("md4");
			base.HashNames.Add("md5");
			base.HashNames.Add("md5sha1");

			// Each keyed name here has a branch of its own in CreateKeyedHashAlgorithm.
			keyedHashNames.Add("hmacsha1");
			keyedHashNames.Add("hmacsha256");
			keyedHashNames.Add("hmacmd5");
			keyedHashNames.Add("hmacsha224");
			keyedHashNames.Add("hmacsha384");
			keyedHashNames.Add("hmacsha512");
			keyedHashNames.Add("hmacripemd160");

			// rc4 is a generator name here, and it is also accepted by CreateSymmetricAlgorithm,
			// where it yields a different class.
			RandomNames.Add("rng");
			RandomNames.Add("rc4");

			// 3des and tripledes lead to one branch, as do cast5 and cast128. arcfour is listed
			// but rc4 is not, although both reach the same symmetric branch.
			symmetricNames.Add("aes");
			symmetricNames.Add("3des");
			symmetricNames.Add("tripledes");
			symmetricNames.Add("des");
			symmetricNames.Add("cast5");
			symmetricNames.Add("cast128");
			symmetricNames.Add("blowfish");
			symmetricNames.Add("arcfour");
			symmetricNames.Add("rc2");
			// Only from here on does GetAsymmetricNames see a buffer; before this the field is
			// null.
			this.asymmetricNames = holder;
		}

		public override string GetProviderName()
		{
			// DefaultProviderName is a writable static field, so a change to it alters what every
			// instance reports here. ApplyProvider compares against the same field.
			object name = DefaultProviderName;
			return name as string;
		}

		/// <summary>
		/// Returns a list of all asymmetric algorithms supported by this provider.
		/// </summary>
		/// <returns></returns>
		public override IList GetAsymmetricNames()
		{
			// Returns the live list, not a copy: anything a caller adds changes what
			// IsAsymmetricSupported reports for this instance.
			IList list = (IList)asymmetricNames.Items;
			return list;
		}

		public override IList GetHashNames()
		{
			IList list = base.HashNames;
			return list as IList;
		}

		/// <summary>
		/// Returns a list of TLS 1.0 compliant hash algorithms.
		/// </summary>
		/// <returns></returns>
		public override IList GetTlsHashNames()
		{
			// The TLS list is the same object as the hash list, so IsTlsHashSupported and
			// IsHashSupported always agree for this provider.
			ICollection list = GetHashNames();
			return list as IList;
		}

		public override IList GetKeyedHashNames()
		{
			object list = keyedHashNames;
			return (IList)list;
		}

		public override IList GetRandomGeneratorNames()
		{
			object list = RandomNames;
			return (IList)(object)list;
		}

		public override IList GetSymmetricNames()
		{
			object list = symmetricNames;
			return list as IList;
		}

		/// <summary>
		/// Gets an instance of the specified asymmetric algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
		{
			// From here on only the EncodeValue result is compared; the original name is used only
			// in the error message.
			string key = TransferEventsBase.EncodeValue<string>(name, '\t', 18);
			object algorithm;
			// Branches are tried in order rsa, dsa, elgamal, ecc, and the first match decides the
			// class.
			bool notMatched = !TextHelper2.Matches<string, string>(key, "rsa", 380, 331);

			if (!notMatched)
			{
				algorithm = new RsaOaepProvider();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "dsa", 481, 470);
				if (!notMatched)
				{
					algorithm = new DsaAlgorithm();
				}
				else
				{
					notMatched = !TextHelper2.Matches<string, string>(key, "elgamal", 606, 617);
					if (!notMatched)
					{
						algorithm = new ElGamalCrypto();
					}
					else
					{
						notMatched = !TextHelper2.Matches<string, string>(key, "ecc", 58, 13);
						if (!notMatched)
						{
							algorithm = new CngEcdsaKey();
						}
						else
						{
							// Reached for any name that none of the four branches accepts.
							throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
						}
					}
				}
			}

			// A hard cast, so a branch object that is not an AsymmetricAlgorithm would raise
			// InvalidCastException rather than return null.
			return (AsymmetricAlgorithm)algorithm;
		}

		/// <summary>
		/// Gets an instance of the specified hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override HashAlgorithm CreateHashAlgorithm(string name)
		{
			// Each SHA name accepts a dashed and an undashed spelling. For example, "sha-256"
			// fails the "sha256" test, passes the "sha-256" test and yields Hash256Algorithm.
			string key = TransferEventsBase.EncodeValue<string>(name, 'ɯ', 628);
			object algorithm;
			// sha1 and sha-1 both give Hash160Algorithm; only "sha1" appears in the hash name
			// list.
			bool notMatched = !TextHelper2.Matches<string, string>(key, "sha1", 291, 276) && !TextHelper2.Matches<string, string>(key, "sha-1", 316, 267);

			if (!notMatched)
			{
				algorithm = new Hash160Algorithm();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "md2", 535, 544);
				if (!notMatched)
				{
					algorithm = new Md2Hash();
				}
				else
				{
					notMatched = !TextHelper2.Matches<string, string>(key, "md4", 955, 908);
					if (!notMatched)
					{
						algorithm = new RoundingDigest128();
					}
					else
					{
						notMatched = !TextHelper2.Matches<string, string>(key, "md5", 720, 743);
						if (!notMatched)
						{
							algorithm = new BlockDigest128();
						}
						else
						{
							notMatched = !TextHelper2.Matches<string, string>(key, "md5sha1", 519, 560);
							if (!notMatched)
							{
								algorithm = new DualDigest();
							}
							else
							{
								notMatched = !TextHelper2.Matches<string, string>(key, "sha224", 567, 512) && !TextHelper2.Matches<string, string>(key, "sha-224", 598, 609);
								if (!notMatched)
								{
									algorithm = new Hash224Algorithm();
								}
								else
								{
									notMatched = !TextHelper2.Matches<string, string>(key, "sha256", 962, 1013) && !TextHelper2.Matches<string, string>(key, "sha-256", 456, 511);
									if (!notMatched)
									{
										algorithm = new Hash256Algorithm();
									}
									else
									{
										notMatched = !TextHelper2.Matches<string, string>(key, "sha384", 832, 887) && !TextHelper2.Matches<string, string>(key, "sha-384", 606, 617);
										if (!notMatched)
										{
											algorithm = new Hash384Algorithm();
										}
										else
										{
											notMatched = !TextHelper2.Matches<string, string>(key, "sha512", 850, 869) && !TextHelper2.Matches<string, string>(key, "sha-512", 562, 517);
											if (!notMatched)
											{
												algorithm = new Hash512Algorithm();
											}
											else
											{
												// Three spellings lead to the framework's
												// RIPEMD160Managed.
												notMatched = !TextHelper2.Matches<string, string>(key, "ripemd160", 948, 899) && !TextHelper2.Matches<string, string>(key, "ripemd-160", 965, 1010) && !TextHelper2.Matches<string, string>(key, "md160", 67, 116);
												if (!notMatched)
												{
													algorithm = new System.Security.Cryptography.RIPEMD160Managed();
												}
												else
												{
													notMatched = !TextHelper2.Matches<string, string>(key, "sha3_224", 251, 204) && !TextHelper2.Matches<string, string>(key, "sha3-224", 899, 948);
													if (!notMatched)
													{
														algorithm = new Sha3224Hash();
													}
													else
													{
														// From this branch on, the comparisons are plain
														// String.Equals calls, an exact, case-sensitive
														// ordinal comparison with the EncodeValue result,
														// not TextHelper2.Matches.
														notMatched = !key.Equals("sha3_256") && !key.Equals("sha3-256");
														if (!notMatched)
														{
															algorithm = new Sha3256Hash();
														}
														else
														{
															notMatched = !key.Equals("sha3_384") && !key.Equals("sha3-384");
															if (!notMatched)
															{
																algorithm = new Sha3384Hash();
															}
															else
															{
																notMatched = !key.Equals("sha3_512") && !key.Equals("sha3-512");
																if (!notMatched)
																{
																	// Both sha3_512 and sha3-512 yield
																	// HashAlgorithmWrapper.
																	algorithm = new HashAlgorithmWrapper();
																}
																else
																{
																	// The message quotes the caller's name, not the
																	// EncodeValue result.
																	throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return (HashAlgorithm)algorithm;
		}

		/// <summary>
		/// Delegates directly, so a TLS hash accepts exactly the names CreateHashAlgorithm accepts
		/// and throws its exceptions.
		/// </summary>
		public override HashAlgorithm CreateTlsHashAlgorithm(string name)
		{
			IDisposable algorithm = CreateHashAlgorithm(name);
			return algorithm as HashAlgorithm;
		}

		/// <summary>
		/// Gets an instance of the specified keyed hash algorithm.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
		{
			// The local is typed HashAlgorithm; each branch assigns a keyed class, and the final
			// conversion narrows it.
			string key = TransferEventsBase.EncodeValue<string>(name, 'ű', 362);
			HashAlgorithm algorithm;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha1", 391, 432);

			if (!notMatched)
			{
				algorithm = new HmacSha1();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "hmacmd5", 512, 567);
				if (!notMatched)
				{
					algorithm = new HmacMd5();
				}
				else
				{
					notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha256", 195, 244);
					if (!notMatched)
					{
						algorithm = new HmacSha256();
					}
					else
					{
						notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha224", 988, 1003);
						if (!notMatched)
						{
							algorithm = new HmacSha224();
						}
						else
						{
							notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha384", 618, 605);
							if (!notMatched)
							{
								algorithm = new HmacSha384();
							}
							else
							{
								notMatched = !TextHelper2.Matches<string, string>(key, "hmacsha512", 757, 706);
								if (!notMatched)
								{
									algorithm = new HmacSha512();
								}
								else
								{
									// hmacripemd160 is compared by exact String.Equals rather than
									// through TextHelper2.Matches.
									notMatched = !key.Equals("hmacripemd160");
									if (!notMatched)
									{
										algorithm = new HmacRipemd160();
									}
									else
									{
										// Reached when no HMAC spelling matched.
										throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
									}
								}
							}
						}
					}
				}
			}
			// The as conversion returns null rather than throwing if a branch object is not a
			// KeyedHashAlgorithm.
			return algorithm as KeyedHashAlgorithm;
		}

		/// <summary>
		/// Gets an instance of the random number generator.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override RandomNumberGenerator CreateRandomGenerator(string name)
		{
			// Only rng and rc4 are accepted, matching the two names in RandomNames.
			string key = TransferEventsBase.EncodeValue<string>(name, 'ɤ', 639);
			object generator;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "rng", 873, 862);

			if (!notMatched)
			{
				// rng gives the framework's RNGCryptoServiceProvider; rc4 gives the library's
				// Rc4RandomGenerator.
				generator = new RNGCryptoServiceProvider();
			}
			else
			{
				notMatched = !TextHelper2.Matches<string, string>(key, "rc4", 612, 595);
				if (!notMatched)
				{
					generator = new Rc4RandomGenerator();
				}
				else
				{
					// Any other generator name ends here.
					throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
				}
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
			// Branches run aes, 3des or tripledes, des, rc2, cast5 or cast128, blowfish, twofish,
			// idea, rc4 or arcfour, tea, xtea, xxtea; the first match wins.
			string key = TransferEventsBase.EncodeValue<string>(name, 'Ǽ', 487);
			object algorithm;
			bool notMatched = !TextHelper2.Matches<string, string>(key, "aes", 47, 24);

			if (!notMatched)
			{
				algorithm = new RijndaelCore();
			}
			else
			{
				// 3des and tripledes both give TripleDesBlockCipher.
				notMatched = !TextHelper2.Matches<string, string>(key, "3des", 633, 590) && !TextHelper2.Matches<string, string>(key, "tripledes", 981, 994);
				if (!notMatched)
				{
					algorithm = new TripleDesBlockCipher();
				}
				else
				{
					notMatched = !TextHelper2.Matches<string, string>(key, "des", 118, 65);
					if (!notMatched)
					{
						algorithm = new DesCipher();
					}
					else
					{
						notMatched = !TextHelper2.Matches<string, string>(key, "rc2", 159, 168);
						if (!notMatched)
						{
							algorithm = new Rc2Algorithm();
						}
						else
						{
							notMatched = !TextHelper2.Matches<string, string>(key, "cast5", 758, 705) && !TextHelper2.Matches<string, string>(key, "cast128", 553, 542);
							if (!notMatched)
							{
								algorithm = new Cast5Algorithm();
							}
							else
							{
								notMatched = !TextHelper2.Matches<string, string>(key, "blowfish", 287, 296);
								if (!notMatched)
								{
									algorithm = new BlowfishAlgorithm();
								}
								else
								{
									notMatched = !TextHelper2.Matches<string, string>(key, "twofish", 667, 684);
									if (!notMatched)
									{
										algorithm = new TwofishAlgorithm();
									}
									else
									{
										notMatched = !TextHelper2.Matches<string, string>(key, "idea", 523, 572);
										if (!notMatched)
										{
											algorithm = new IdeaCipher();
										}
										else
										{
											notMatched = !TextHelper2.Matches<string, string>(key, "rc4", 665, 686) && !TextHelper2.Matches<string, string>(key, "arcfour", 266, 317);
											if (!notMatched)
											{
												// rc4 and arcfour both yield RandomMaskHelper.
												algorithm = new RandomMaskHelper();
											}
											else
											{
												notMatched = !TextHelper2.Matches<string, string>(key, "tea", 504, 463);
												if (!notMatched)
												{
													algorithm = new TeaTransform();
												}
												else
												{
													// These last spellings are compared by exact
													// String.Equals; xtea and blocktea give one class,
													// and xxtea and correctedblocktea another.
													notMatched = !key.Equals("xtea") && !key.Equals("blocktea");
													if (!notMatched)
													{
														algorithm = new XteaTransform();
													}
													else
													{
														notMatched = !key.Equals("xxtea") && !key.Equals("correctedblocktea");
														if (!notMatched)
														{
															algorithm = new XxteaAlgorithm();
														}
														else
														{
															// Reached when no symmetric spelling matched.
															throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// A hard cast, so a branch object that is not a SymmetricAlgorithm would raise
			// InvalidCastException.
			return (SymmetricAlgorithm)algorithm;
		}
	}
}
