/*
 * Maps algorithm names to new algorithm objects, using classes such as RsaAlgorithm,
 * Sha256Algorithm and RijndaelCore for most names and the framework's RNGCryptoServiceProvider for
 * rng. The constructor fills five name lists once, and the getters return those lists. Each Create
 * method passes the requested name through WideKeyCipher.NormalizeName, compares the result with a
 * fixed set of spellings, and returns a fresh instance for the first match. Any other name raises
 * CryptographicException. TLS hash requests share the ordinary hash list and factory, so both
 * paths accept and refuse the same names.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class DefaultCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// Each list is filled once by the constructor. The matching getter returns the list object
        /// itself, not a copy, so a caller that adds or removes entries changes what every later
        /// caller of that getter sees.
        /// </summary>
        private IList asymmetricAlgorithms = new ArrayList();
        private IList hashAlgorithms = new ArrayList();
        private IList keyedHashAlgorithms = new ArrayList();
        private IList randomNumberGenerators = new ArrayList();
        private IList symmetricAlgorithms = new ArrayList();
        /// <summary>
        /// Several algorithms are listed under two spellings, such as sha256 and sha-256, or 3des
        /// and tripledes, and the matching Create method accepts both. The lists do not cover every
        /// accepted name: CreateHashAlgorithm also takes sha-1, ripemd160, ripemd-160 and md160,
        /// and CreateSymmetricAlgorithm also takes twofish, idea and rc4.
        /// </summary>
        public DefaultCryptoProvider()
        {
            this.asymmetricAlgorithms.Add("rsa");
            this.asymmetricAlgorithms.Add("dsa");
            this.hashAlgorithms.Add("sha1");
            this.hashAlgorithms.Add("sha256");
            this.hashAlgorithms.Add("sha-256");
            this.hashAlgorithms.Add("sha384");
            this.hashAlgorithms.Add("sha-384");
            this.hashAlgorithms.Add("sha512");
            this.hashAlgorithms.Add("sha-512");
            this.hashAlgorithms.Add("sha224");
            this.hashAlgorithms.Add("sha-224");
            this.hashAlgorithms.Add("md2");
            this.hashAlgorithms.Add("md4");
            this.hashAlgorithms.Add("md5");
            this.hashAlgorithms.Add("md5sha1");
            this.keyedHashAlgorithms.Add("hmacsha1");
            this.keyedHashAlgorithms.Add("hmacsha256");
            this.keyedHashAlgorithms.Add("hmacmd5");
            this.keyedHashAlgorithms.Add("hmacsha224");
            this.keyedHashAlgorithms.Add("hmacsha384");
            this.keyedHashAlgorithms.Add("hmacsha512");
            this.keyedHashAlgorithms.Add("hmacripemd160");
            this.randomNumberGenerators.Add("rng");
            this.symmetricAlgorithms.Add("aes");
            this.symmetricAlgorithms.Add("3des");
            this.symmetricAlgorithms.Add("tripledes");
            this.symmetricAlgorithms.Add("des");
            this.symmetricAlgorithms.Add("cast5");
            this.symmetricAlgorithms.Add("cast128");
            this.symmetricAlgorithms.Add("blowfish");
            this.symmetricAlgorithms.Add("rc2");
        }
        /// <summary>
        /// The result is read from the static ProviderName field on each call, so whatever that
        /// field holds at the time is what every instance reports.
        /// </summary>
        public override string GetProviderName()
        {
            string result = DefaultCryptoProvider.ProviderName;
            return result;
        }
        public override IList GetAsymmetricAlgorithmNames()
        {
            IList result = this.asymmetricAlgorithms;
            return result;
        }
        public override IList GetHashAlgorithmNames()
        {
            IList result = this.hashAlgorithms;
            return result;
        }
        /// <summary>
        /// The result is the same list object that GetHashAlgorithmNames returns, so the two
        /// getters always show identical contents.
        /// </summary>
        public override IList GetTlsHashAlgorithmNames()
        {
            IList result = this.GetHashAlgorithmNames();
            return result;
        }
        public override IList GetKeyedHashAlgorithmNames()
        {
            IList result = this.keyedHashAlgorithms;
            return result;
        }
        public override IList GetRandomNumberGeneratorNames()
        {
            IList result = this.randomNumberGenerators;
            return result;
        }
        public override IList GetSymmetricAlgorithmNames()
        {
            IList result = this.symmetricAlgorithms;
            return result;
        }
        /// <summary>
        /// The normalized name is tested against rsa, then dsa, and a new RsaAlgorithm or
        /// DsaAlgorithm is returned. The exception message quotes the caller's name as given, not
        /// the normalized form.
        /// </summary>
        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 797, 886);
            AsymmetricAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "rsa", 628, 574))
            {
                result = new RsaAlgorithm();
            }
            else
            {
                bool isDsa = HmacSha1.StringsEqual(normalized, "dsa", 983, 925);
                if (isDsa)
                {
                    result = new DsaAlgorithm();
                }
                else
                {
                    throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
                }
            }
            return result;
        }
        /// <summary>
        /// The normalized name is tested against one spelling group after another, and a new
        /// instance is returned for the first match, so no hash state is shared between callers.
        /// For example, a name that normalizes to sha-384 fails the sha1, md2, md4, md5, md5sha1,
        /// sha224 and sha256 tests and then yields a Sha384Algorithm.
        /// </summary>
        public override HashAlgorithm CreateHashAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 118, 29);
            HashAlgorithm result;
            // Both sha1 and sha-1 produce a Sha1Algorithm, although only sha1 appears in the hash
            // list.
            if (HmacSha1.StringsEqual(normalized, "sha1", 701, 759) || HmacSha1.StringsEqual(normalized, "sha-1", 944, 1018))
            {
                result = new Sha1Algorithm();
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "md2", 282, 336))
                {
                    result = new BlockHash128();
                }
                else
                {
                    if (HmacSha1.StringsEqual(normalized, "md4", 333, 263))
                    {
                        result = new MD4Hash();
                    }
                    else
                    {
                        if (HmacSha1.StringsEqual(normalized, "md5", 612, 558))
                        {
                            result = new MD5Hash();
                        }
                        else
                        {
                            // The combined name md5sha1 has its own branch and produces a
                            // CombinedHash. Plain md5 is matched separately just above.
                            if (HmacSha1.StringsEqual(normalized, "md5sha1", 18, 88))
                            {
                                result = new CombinedHash();
                            }
                            else
                            {
                                // Both sha224 spellings produce a StringFinder. FipsCryptoProvider
                                // maps the same two spellings to the same class.
                                if (HmacSha1.StringsEqual(normalized, "sha224", 413, 471) || HmacSha1.StringsEqual(normalized, "sha-224", 927, 981))
                                {
                                    result = new StringFinder();
                                }
                                else
                                {
                                    if (HmacSha1.StringsEqual(normalized, "sha256", 949, 1023) || HmacSha1.StringsEqual(normalized, "sha-256", 926, 980))
                                    {
                                        result = new Sha256Algorithm();
                                    }
                                    else
                                    {
                                        if (HmacSha1.StringsEqual(normalized, "sha384", 563, 633) || HmacSha1.StringsEqual(normalized, "sha-384", 821, 895))
                                        {
                                            result = new Sha384Algorithm();
                                        }
                                        else
                                        {
                                            // The hyphenated sha-512 and the three ripemd
                                            // spellings below are compared with string.Equals, an
                                            // exact ordinal match on the normalized text, not
                                            // through HmacSha1.StringsEqual.
                                            if (HmacSha1.StringsEqual(normalized, "sha512", 579, 521) || normalized.Equals("sha-512"))
                                            {
                                                result = new Sha512Algorithm();
                                            }
                                            else
                                            {
                                                if (normalized.Equals("ripemd160") || normalized.Equals("ripemd-160") || normalized.Equals("md160"))
                                                {
                                                    result = new Digest160();
                                                }
                                                else
                                                {
                                                    // This is reached only when no spelling matched. The
                                                    // message quotes the name exactly as the caller
                                                    // passed it.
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
            return result;
        }
        /// <summary>
        /// The request is forwarded unchanged to CreateHashAlgorithm, so md5 and md5sha1 work here
        /// just as on the ordinary path. FipsCryptoProvider differs, allowing those two names only
        /// on its TLS path.
        /// </summary>
        public override HashAlgorithm CreateTlsHashAlgorithm(string name)
        {
            HashAlgorithm result = this.CreateHashAlgorithm(name);
            return result;
        }
        /// <summary>
        /// Each keyed-hash name maps to exactly one class, and a new object is returned on every
        /// call. hmacripemd160 is matched with string.Equals on the normalized name, while the
        /// other names go through HmacSha1.StringsEqual.
        /// </summary>
        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 825, 850);
            KeyedHashAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "hmacsha1", 176, 250))
            {
                result = new HmacSha1();
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "hmacmd5", 859, 785))
                {
                    result = new HmacMd5Algorithm();
                }
                else
                {
                    if (HmacSha1.StringsEqual(normalized, "hmacsha256", 317, 375))
                    {
                        result = new HmacSha256();
                    }
                    else
                    {
                        if (HmacSha1.StringsEqual(normalized, "hmacsha224", 880, 826))
                        {
                            result = new HmacSha224();
                        }
                        else
                        {
                            if (HmacSha1.StringsEqual(normalized, "hmacsha384", 375, 317))
                            {
                                result = new HmacSha384();
                            }
                            else
                            {
                                if (HmacSha1.StringsEqual(normalized, "hmacsha512", 27, 81))
                                {
                                    result = new HmacSha512();
                                }
                                else
                                {
                                    if (normalized.Equals("hmacripemd160"))
                                    {
                                        result = new RipeMd160Hmac();
                                    }
                                    else
                                    {
                                        throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Only rng is recognized; any other name, after normalization, throws
        /// CryptographicException.
        /// </summary>
        public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 305, 346);
            RandomNumberGenerator result;
            if (HmacSha1.StringsEqual(normalized, "rng", 298, 352))
            {
                result = new RNGCryptoServiceProvider();
            }
            else
            {
                throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
            }
            return result;
        }
        /// <summary>
        /// The normalized name is tested in the order aes, 3des or tripledes, des, rc2, cast5 or
        /// cast128, blowfish, twofish, idea, rc4. aes produces a RijndaelCore and rc2 a
        /// KeyScheduleCore. A new spelling needs its own branch ahead of the final throw.
        /// </summary>
        public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 288, 331);
            SymmetricAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "aes", 998, 940))
            {
                result = new RijndaelCore();
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "3des", 734, 660) || HmacSha1.StringsEqual(normalized, "tripledes", 548, 622))
                {
                    result = new TripleDesAlgorithm();
                }
                else
                {
                    if (HmacSha1.StringsEqual(normalized, "des", 213, 159))
                    {
                        result = new DesCore();
                    }
                    else
                    {
                        if (HmacSha1.StringsEqual(normalized, "rc2", 808, 866))
                        {
                            result = new KeyScheduleCore();
                        }
                        else
                        {
                            // cast5 and cast128 are two spellings for the same Cast128Algorithm.
                            if (HmacSha1.StringsEqual(normalized, "cast5", 970, 896) || HmacSha1.StringsEqual(normalized, "cast128", 636, 566))
                            {
                                result = new Cast128Algorithm();
                            }
                            else
                            {
                                if (HmacSha1.StringsEqual(normalized, "blowfish", 146, 216))
                                {
                                    result = new BlowfishCore();
                                }
                                else
                                {
                                    if (HmacSha1.StringsEqual(normalized, "twofish", 338, 280))
                                    {
                                        result = new CipherCore();
                                    }
                                    else
                                    {
                                        // idea and rc4 are compared with string.Equals on the
                                        // normalized name, and neither appears in the symmetric
                                        // list.
                                        if (normalized.Equals("idea"))
                                        {
                                            result = new IdeaCore();
                                        }
                                        else
                                        {
                                            if (normalized.Equals("rc4"))
                                            {
                                                result = new StreamCipherCore();
                                            }
                                            else
                                            {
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
            return result;
        }
        /// <summary>
        /// This field is public and not readonly. GetProviderName reads it on each call, so
        /// assigning it changes the name every instance reports.
        /// </summary>
        public static string ProviderName = "Contoso Default Crypto Provider";
    }
}
