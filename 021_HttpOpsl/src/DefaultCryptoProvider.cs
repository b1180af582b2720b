/*
 * Maps algorithm names to concrete hash, keyed-hash, random, symmetric and asymmetric
 * implementations, and publishes a name list for each family. The constructor fills the lists
 * once, and the Get methods hand back those same list objects, so a caller who changes a returned
 * list changes what later calls see. Each Create method passes the name through NormalizeCase and
 * compares the result with lowercase literals in a fixed order. It returns a new instance on the
 * first match and throws CryptographicException quoting the caller's string when nothing matches.
 * The lists are narrower than what the factories accept: "sha3-256" or "twofish" can be created
 * but are not listed.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace HttpOpsl
{
    sealed class DefaultCryptoProvider : CryptoProviderBase
    {
        /// <summary>
        /// Both the dashed and undashed SHA-2 spellings go in this list, because
        /// CreateHashAlgorithm accepts either form.
        /// </summary>
        private IList hashNames;
        private IList symmetricNames;

        /// <summary>
        /// The asymmetric names sit inside a ListHolder rather than a bare list, and
        /// GetAsymmetricAlgorithmNames returns its Items, so the constructor assigns Items before
        /// adding anything.
        /// </summary>
        private HmacSha512.ListHolder asymmetricNames;

        public DefaultCryptoProvider()
        {
            asymmetricNames = new HmacSha512.ListHolder();
            asymmetricNames.Items = new ArrayList();
            hashNames = new ArrayList();
            hf = new ArrayList();
            hg = new ArrayList();
            symmetricNames = new ArrayList();

            // Only "ecc" is listed, though CreateAsymmetricAlgorithm also accepts "ecdsa", "ecdh"
            // and "ecies" for the same curve branch.
            asymmetricNames.Items.Add("rsa");
            asymmetricNames.Items.Add("dsa");
            asymmetricNames.Items.Add("elgamal");
            asymmetricNames.Items.Add("ecc");
            // "sha-1" is accepted by CreateHashAlgorithm but is not added here, so a caller
            // checking this list before creating would not find it.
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
            // These seven keyed-hash names match the seven names CreateKeyedHashAlgorithm
            // recognises, so every listed name can be created.
            hf.Add("hmacsha1");
            hf.Add("hmacsha256");
            hf.Add("hmacmd5");
            hf.Add("hmacsha224");
            hf.Add("hmacsha384");
            hf.Add("hmacsha512");
            hf.Add("hmacripemd160");
            // The two random-generator names listed here are exactly the two
            // CreateRandomNumberGenerator accepts.
            hg.Add("rng");
            hg.Add("rc4");
            // Every symmetric name added below has a factory branch; "aes" and "aesgcm" lead to
            // different classes, so the two are not interchangeable.
            symmetricNames.Add("aes");
            symmetricNames.Add("aesgcm");
            symmetricNames.Add("3des");
            symmetricNames.Add("tripledes");
            symmetricNames.Add("des");
            symmetricNames.Add("cast5");
            symmetricNames.Add("cast128");
            symmetricNames.Add("blowfish");
            symmetricNames.Add("arcfour");
            symmetricNames.Add("rc2");
        }

        /// <summary>
        /// Returns the static DefaultProviderName field, so reassigning that public field changes
        /// the name every instance reports.
        /// </summary>
        override public string GetProviderName()
        {
            return DefaultProviderName;
        }

        override public IList GetAsymmetricAlgorithmNames()
        {
            return this.asymmetricNames.Items;
        }

        override public IList GetHashAlgorithmNames()
        {
            return (IList)this.hashNames;
        }

        override public IList GetTlsHashAlgorithmNames()
        {
            // TLS hashing reuses the ordinary hash list, so both getters return the same list
            // object.
            return (IList)this.GetHashAlgorithmNames();
        }

        override public IList GetKeyedHashAlgorithmNames()
        {
            return this.hf;
        }

        override public IList GetRandomNumberGeneratorNames()
        {
            return this.hg;
        }

        override public IList GetSymmetricAlgorithmNames()
        {
            return (IList)this.symmetricNames;
        }

        /// <summary>
        /// Four spellings reach the curve branch, e.g. "ecdh" fails the first three tests and
        /// matches the fourth. The object is returned only after t(false) is called on it.
        /// </summary>
        override public AsymmetricAlgorithm CreateAsymmetricAlgorithm(string b)
        {
            string a = NodeContext.NormalizeCase(b, 'Þ', '°');
            if (a.Equals("rsa"))
            {
                return new PaddedRsaProvider();
            }
            if (a.Equals("dsa"))
            {
                return new ManagedDsa();
            }
            if (a.Equals("elgamal"))
            {
                return new ElGamalCipher();
            }
            if (a.Equals("ecc") || a.Equals("ecdsa") || a.Equals("ecdh") || a.Equals("ecies"))
            {
                var curve = new CurveRegistry();
                curve.t(false);
                return curve;
            }
            // The message quotes b, the caller's string as passed, not the normalised form.
            throw new CryptographicException("Could not create asymmetric algorithm: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// Accepts more names than GetHashAlgorithmNames lists, including the SHA-512/224,
        /// SHA-512/256, RIPEMD-160, SHA-3 and SHAKE forms. The slash forms such as "sha-512/256"
        /// must match exactly after normalisation.
        /// </summary>
        override public HashAlgorithm CreateHashAlgorithm(string b)
        {
            string a = NodeContext.NormalizeCase(b, 'æ', '\u0088');
            if (a.Equals("sha1") || a.Equals("sha-1"))
            {
                return new Sha1Hash();
            }
            if (a.Equals("md2"))
            {
                return new Md2Algorithm();
            }
            if (a.Equals("md4"))
            {
                return new Hash128Algorithm();
            }
            if (a.Equals("md5"))
            {
                return new Md5Hash();
            }
            if (a.Equals("md5sha1"))
            {
                return new Md5Sha1Hash();
            }
            if (a.Equals("sha224") || a.Equals("sha-224"))
            {
                return new Sha224Hash();
            }
            if (a.Equals("sha256") || a.Equals("sha-256"))
            {
                return new Sha256Hash();
            }
            if (a.Equals("sha384") || a.Equals("sha-384"))
            {
                return new Sha384Hash();
            }
            if (a.Equals("sha512") || a.Equals("sha-512"))
            {
                return new Sha512Hash();
            }
            if (a.Equals("sha512/224") || a.Equals("sha-512/224"))
            {
                return new Sha512_224Algorithm();
            }
            if (a.Equals("sha512/256") || a.Equals("sha-512/256"))
            {
                return new Sha512_256Algorithm();
            }
            if (a.Equals("ripemd160") || a.Equals("ripemd-160") || a.Equals("md160"))
            {
                return new Ripemd160Algorithm();
            }
            if (a.Equals("sha3_224") || a.Equals("sha3-224"))
            {
                return new Sha3_224Algorithm();
            }
            if (a.Equals("sha3_256") || a.Equals("sha3-256"))
            {
                return new Sha3_256Algorithm();
            }
            if (a.Equals("sha3_384") || a.Equals("sha3-384"))
            {
                return new Sha3_384Algorithm();
            }
            if (a.Equals("sha3_512") || a.Equals("sha3-512"))
            {
                return new Sha3_512Algorithm();
            }
            if (a.Equals("shake256"))
            {
                return new Shake256Algorithm();
            }
            if (a.Equals("shake128"))
            {
                return new Shake128Algorithm();
            }
            throw new CryptographicException("Could not create hash algorithm: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// Defers entirely to CreateHashAlgorithm, so TLS and ordinary hashing accept and reject
        /// the same names.
        /// </summary>
        override public HashAlgorithm CreateTlsHashAlgorithm(string b)
        {
            return (HashAlgorithm)this.CreateHashAlgorithm(b);
        }

        /// <summary>
        /// Each branch returns a fresh HMAC object; no key is supplied here, so the caller must set
        /// one before hashing.
        /// </summary>
        override public KeyedHashAlgorithm CreateKeyedHashAlgorithm(string b)
        {
            string a = NodeContext.NormalizeCase(b, 'ˏ', 'ʡ');
            if (a.Equals("hmacsha1"))
            {
                return new HmacSha1();
            }
            if (a.Equals("hmacmd5"))
            {
                return new HmacMd5();
            }
            if (a.Equals("hmacsha256"))
            {
                return new HmacSha256();
            }
            if (a.Equals("hmacsha224"))
            {
                return new HmacSha224();
            }
            if (a.Equals("hmacsha384"))
            {
                return new HmacSha384();
            }
            if (a.Equals("hmacsha512"))
            {
                return new HmacSha512();
            }
            if (a.Equals("hmacripemd160"))
            {
                return new HmacRipemd160();
            }
            throw new CryptographicException("Could not create keyed hash algorithm: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// "rc4" here yields a random generator, while the same name in CreateSymmetricAlgorithm
        /// yields a cipher, so the family chosen decides the meaning.
        /// </summary>
        override public RandomNumberGenerator CreateRandomNumberGenerator(string b)
        {
            string a = NodeContext.NormalizeCase(b, '5', '[');
            if (a.Equals("rng"))
            {
                return new RNGCryptoServiceProvider();
            }
            if (a.Equals("rc4"))
            {
                return new Rc4RandomGenerator();
            }
            throw new CryptographicException("Could not create random number generator: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// Several aliases share a branch: "3des" and "tripledes", "cast5" and "cast128", "rc4" and
        /// "arcfour". So "arcfour" from the list and the unlisted "rc4" both return
        /// ArcfourAlgorithm.
        /// </summary>
        override public SymmetricAlgorithm CreateSymmetricAlgorithm(string b)
        {
            string a = NodeContext.NormalizeCase(b, 'ν', 'ϓ');
            if (a.Equals("aes"))
            {
                return new AesCore();
            }
            if (a.Equals("3des") || a.Equals("tripledes"))
            {
                return new BlockWordCodec();
            }
            if (a.Equals("des"))
            {
                // The global:: qualifier resolves DesAlgorithm from the global namespace, so a
                // type of the same name inside HttpOpsl cannot capture this lookup.
                return new global::DesAlgorithm();
            }
            if (a.Equals("rc2"))
            {
                return new Rc2Algorithm();
            }
            if (a.Equals("cast5") || a.Equals("cast128"))
            {
                return new BlockCipherEngine();
            }
            if (a.Equals("blowfish"))
            {
                return new BlowfishAlgorithm();
            }
            if (a.Equals("twofish"))
            {
                return new TwofishAlgorithm();
            }
            if (a.Equals("idea"))
            {
                return new IdeaCore();
            }
            if (a.Equals("rc4") || a.Equals("arcfour"))
            {
                return new ArcfourAlgorithm();
            }
            if (a.Equals("tea"))
            {
                return new XteaCore();
            }
            if (a.Equals("xtea") || a.Equals("blocktea"))
            {
                return new TeaCore();
            }
            if (a.Equals("xxtea") || a.Equals("correctedblocktea"))
            {
                return new XxteaCore();
            }
            if (a.Equals("rijndael"))
            {
                return new RijndaelAlgorithm();
            }
            if (a.Equals("aes-gcm") || a.Equals("aesgcm"))
            {
                return new GcmCore();
            }
            if (a.Equals("chacha20"))
            {
                return new RijndaelCipher();
            }
            if (a.Equals("chacha20-poly1305"))
            {
                return new AesCipher3();
            }
            throw new CryptographicException("Could not create symmetric algorithm: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// Public, static and not readonly, so the value is shared by all instances and any code
        /// may overwrite it.
        /// </summary>
        public static string DefaultProviderName = "Contoso Default Crypto Provider";
    }
}
