/*
 * Maps algorithm names to new algorithm objects for a smaller set of names. It uses framework
 * classes such as RSACryptoServiceProvider, SHA1CryptoServiceProvider and
 * TripleDESCryptoServiceProvider, alongside classes such as Sha256Algorithm and MD5Hash. The
 * constructor builds the name lists, including a separate TLS hash list that adds md5 and md5sha1
 * to the ordinary hash names. Each Create method normalizes the name and either returns a fresh
 * instance or throws CryptographicException. AES depends on a type resolved once by name: when it
 * resolves, aes is both listed and created by reflection, and otherwise it is neither.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class FipsCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// The lists are ArrayList so that AddRange can copy the hash names into tlsHashAlgorithms.
        /// The getters hand out these objects themselves, not copies.
        /// </summary>
        private ArrayList asymmetricAlgorithms = new ArrayList();
        private ArrayList hashAlgorithms = new ArrayList();
        private ArrayList tlsHashAlgorithms = new ArrayList();
        private ArrayList keyedHashAlgorithms = new ArrayList();
        private ArrayList randomNumberGenerators = new ArrayList();
        private ArrayList symmetricAlgorithms = new ArrayList();
        public FipsCryptoProvider()
        {
            SetOfAttributeValues.AddItem(this.asymmetricAlgorithms, "rsa", 118, 12);
            SetOfAttributeValues.AddItem(this.asymmetricAlgorithms, "dsa", 701, 711);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha1", 944, 970);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha256", 282, 352);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha-256", 333, 311);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha384", 612, 542);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha-384", 18, 104);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha512", 413, 487);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha-512", 927, 997);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha224", 949, 975);
            SetOfAttributeValues.AddItem(this.hashAlgorithms, "sha-224", 926, 996);
            SetOfAttributeValues.AddItem(this.keyedHashAlgorithms, "hmacsha1", 563, 585);
            SetOfAttributeValues.AddItem(this.keyedHashAlgorithms, "hmacsha256", 821, 847);
            SetOfAttributeValues.AddItem(this.randomNumberGenerators, "rng", 579, 569);
            // When the AES type did not resolve, aes is left off the list. This matches
            // CreateSymmetricAlgorithm, which refuses aes in that case too.
            bool missingAes = FipsCryptoProvider.AesProviderType == null;
            if (!missingAes)
            {
                this.symmetricAlgorithms.Add("aes");
            }
            this.symmetricAlgorithms.Add("3des");
            this.symmetricAlgorithms.Add("tripledes");
            // AddRange copies the hash entries present at this moment, so it must stay after the
            // hash names are added. Later changes to hashAlgorithms do not reach the TLS list.
            this.tlsHashAlgorithms.AddRange(this.hashAlgorithms);
            this.tlsHashAlgorithms.Add("md5");
            this.tlsHashAlgorithms.Add("md5sha1");
        }
        public override string GetProviderName()
        {
            string result = "Contoso Default FIPS-Compliant Crypto Provider";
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
        public override IList GetTlsHashAlgorithmNames()
        {
            IList result = this.tlsHashAlgorithms;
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
        public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 317, 342);
            AsymmetricAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "rsa", 880, 826))
            {
                result = new RSACryptoServiceProvider();
            }
            else
            {
                bool isDsa = HmacSha1.StringsEqual(normalized, "dsa", 375, 317);
                if (isDsa)
                {
                    result = new DSACryptoServiceProvider();
                }
                else
                {
                    throw new CryptographicException("Could not create asymmetric algorithm: \"" + name + "\" not supported.");
                }
            }
            return result;
        }
        /// <summary>
        /// Only sha1 and the two spellings each of sha224, sha256, sha384 and sha512 are accepted.
        /// Unlike DefaultCryptoProvider, sha-1, md2, md4, md5sha1 and the ripemd names are not
        /// recognized here.
        /// </summary>
        public override HashAlgorithm CreateHashAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 27, 112);
            HashAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "sha1", 305, 379))
            {
                result = new SHA1CryptoServiceProvider();
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "sha224", 298, 352) || HmacSha1.StringsEqual(normalized, "sha-224", 288, 362))
                {
                    result = new StringFinder();
                }
                else
                {
                    if (HmacSha1.StringsEqual(normalized, "sha256", 998, 940) || HmacSha1.StringsEqual(normalized, "sha-256", 734, 660))
                    {
                        result = new Sha256Algorithm();
                    }
                    else
                    {
                        if (HmacSha1.StringsEqual(normalized, "sha384", 548, 622) || HmacSha1.StringsEqual(normalized, "sha-384", 213, 159))
                        {
                            result = new Sha384Algorithm();
                        }
                        else
                        {
                            if (HmacSha1.StringsEqual(normalized, "sha512", 808, 866) || HmacSha1.StringsEqual(normalized, "sha-512", 970, 896))
                            {
                                result = new Sha512Algorithm();
                            }
                            else
                            {
                                // md5 and md24 get a message that names FIPS compliance mode.
                                // Every other unknown name, md5sha1 included, gets the generic
                                // not-supported message.
                                if ((normalized.Equals("md5") || normalized.Equals("md24")))
                                {
                                    throw new CryptographicException("Hash algorithm \"" + name + "\" is not supported in FIPS compliance mode.");
                                }
                                throw new CryptographicException("Could not create hash algorithm: \"" + name + "\" not supported.");
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// md5 and md5sha1 are handled before falling back, so CreateTlsHashAlgorithm("md5")
        /// returns an MD5Hash while CreateHashAlgorithm("md5") throws. All other names are
        /// forwarded as the caller gave them and are normalized again there.
        /// </summary>
        public override HashAlgorithm CreateTlsHashAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 636, 535);
            HashAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "md5", 146, 216))
            {
                result = new MD5Hash();
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "md5sha1", 338, 280))
                {
                    result = new CombinedHash();
                }
                else
                {
                    result = this.CreateHashAlgorithm(name);
                }
            }
            return result;
        }
        /// <summary>
        /// Only hmacsha1 and hmacsha256 are accepted. The framework's parameterless HMAC
        /// constructors give each new instance a randomly generated key, so a caller that needs a
        /// specific key must assign Key.
        /// </summary>
        public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 854, 829);
            KeyedHashAlgorithm result;
            if (HmacSha1.StringsEqual(normalized, "hmacsha1", 559, 613))
            {
                result = new HMACSHA1();
            }
            else if (HmacSha1.StringsEqual(normalized, "hmacsha256", 559, 613))
            {
                result = new HMACSHA256();
            }
            else
            {
                throw new CryptographicException("Could not create keyed hash algorithm: \"" + name + "\" not supported.");
            }
            return result;
        }
        public override RandomNumberGenerator CreateRandomNumberGenerator(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 863, 820);
            RandomNumberGenerator result;
            if (HmacSha1.StringsEqual(normalized, "rng", 281, 339))
            {
                result = new RNGCryptoServiceProvider();
            }
            else
            {
                throw new CryptographicException("Could not create random number generator: \"" + name + "\" not supported.");
            }
            return result;
        }
        public override SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            string normalized = WideKeyCipher.NormalizeName(name, 955, 976);
            SymmetricAlgorithm result;
            // Both conditions must hold. If the AES type did not resolve, aes skips this branch,
            // fails the 3des and tripledes test, and ends in the not-supported exception.
            bool tryAES = HmacSha1.StringsEqual(normalized, "aes", 701, 759) && FipsCryptoProvider.AesProviderType != null;
            if (tryAES)
            {
                // The resolved type is instantiated through SetOfAttributeValues.CreateInstanceOf
                // and then cast. The cast throws InvalidCastException if the created object is not
                // a SymmetricAlgorithm.
                result = (SymmetricAlgorithm)SetOfAttributeValues.CreateInstanceOf(FipsCryptoProvider.AesProviderType, 996, 926);
            }
            else
            {
                if (HmacSha1.StringsEqual(normalized, "3des", 961, 907) || HmacSha1.StringsEqual(normalized, "tripledes", 769, 843))
                {
                    result = new TripleDESCryptoServiceProvider();
                }
                else
                {
                    throw new CryptographicException("Could not create symmetric algorithm: \"" + name + "\" not supported.");
                }
            }
            return result;
        }
        /// <summary>
        /// This is resolved once, during type initialization, from an assembly-qualified name. The
        /// constructor and CreateSymmetricAlgorithm both treat a null here as AES being
        /// unavailable.
        /// </summary>
        private static readonly Type AesProviderType = SignerInfo.ResolveType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 893, 803);
    }
}
