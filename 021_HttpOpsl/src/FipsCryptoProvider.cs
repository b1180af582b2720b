/*
 * Creates algorithms chiefly from the platform's System.Security.Cryptography classes. The
 * SHA-256, SHA-384, SHA-512 and AES classes are resolved by assembly-qualified name when the type
 * is initialised and instantiated through a helper on each call. The constructor adds "aes" to the
 * symmetric list only if the AES type resolved, and the symmetric factory repeats that check, so
 * list and factory agree. MD5 is refused by the general hash factory but offered for TLS, where
 * CreateTlsHashAlgorithm matches "md5" and "md5sha1" before delegating. Unknown names throw
 * CryptographicException quoting the caller's input.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace HttpOpsl
{
    sealed class FipsCryptoProvider : CryptoProviderBase
    {
        private readonly static Type sha256Type = CipherModeTransform.GetTypeFromName("System.Security.Cryptography.SHA256CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 816, 867);
        /// <summary>
        /// Type.GetType returns null rather than throwing when the name cannot be resolved, so this
        /// field and the next may be null on a runtime without that System.Core version.
        /// </summary>
        private readonly static Type sha384Type = Type.GetType("System.Security.Cryptography.SHA384CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        private readonly static Type sha512Type = Type.GetType("System.Security.Cryptography.SHA512CryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        /// <summary>
        /// Of these four types, only this one is tested for null, in both the constructor and
        /// CreateSymmetricAlgorithm.
        /// </summary>
        private readonly static Type aesType = CipherModeTransform.GetTypeFromName("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", 945, 994);

        private ArrayList asymmetricNames;
        private ArrayList keyedHashNames;

        /// <summary>
        /// The symmetric names are kept in symmetricState.E, which GetSymmetricAlgorithmNames
        /// returns; the constructor must assign that list before adding to it.
        /// </summary>
        private Rc4RandomGenerator.Rc4State symmetricState;

        public FipsCryptoProvider()
        {
            this.asymmetricNames = new ArrayList();
            this.keyedHashNames = new ArrayList();
            this.j = new ArrayList();
            this.X = new ArrayList();
            this.o = new ArrayList();

            symmetricState.E = new ArrayList();

            this.asymmetricNames.Add("rsa");
            this.asymmetricNames.Add("dsa");
            this.asymmetricNames.Add("ecdsa");
            this.X.Add("sha1");
            this.X.Add("sha256");
            this.X.Add("sha-256");
            this.X.Add("sha384");
            this.X.Add("sha-384");
            this.X.Add("sha512");
            this.X.Add("sha-512");
            this.keyedHashNames.Add("hmacsha1");
            this.keyedHashNames.Add("hmacsha256");
            this.o.Add("rng");
            // With aesType null, the symmetric list holds just "3des" and "tripledes".
            if (aesType != null)
                this.symmetricState.E.Add("aes");
            this.symmetricState.E.Add("3des");
            this.symmetricState.E.Add("tripledes");
            // AddRange copies the hash names present at this moment, so the TLS list is a separate
            // list of nine: the seven hash names followed by "md5" and "md5sha1".
            this.j.AddRange(this.X);
            this.j.Add("md5");
            this.j.Add("md5sha1");
        }

        override public string GetProviderName()
        {
            return "Contoso Default FIPS-Compliant Crypto Provider";
        }

        override public System.Collections.IList GetAsymmetricAlgorithmNames()
        {
            return this.asymmetricNames;
        }

        override public System.Collections.IList GetHashAlgorithmNames()
        {
            return this.X;
        }

        override public System.Collections.IList GetTlsHashAlgorithmNames()
        {
            return this.j;
        }

        override public System.Collections.IList GetKeyedHashAlgorithmNames()
        {
            return this.keyedHashNames;
        }

        override public System.Collections.IList GetRandomNumberGeneratorNames()
        {
            return this.o;
        }

        override public System.Collections.IList GetSymmetricAlgorithmNames()
        {
            return this.symmetricState.E;
        }

        /// <summary>
        /// "ecdsa" returns a CurveRegistry after t(true) is called on it; "rsa" and "dsa" return
        /// the platform CSP classes.
        /// </summary>
        override public AsymmetricAlgorithm CreateAsymmetricAlgorithm(string b)
        {
            string text = NodeContext.NormalizeCase(b, 'ϳ', 'Ν');
            if (text.Equals("rsa"))
            {
                return new RSACryptoServiceProvider();
            }
            if (text.Equals("dsa"))
            {
                return new DSACryptoServiceProvider();
            }
            if (text.Equals("ecdsa"))
            {
                var curve = new CurveRegistry();
                curve.t(true);
                return curve;
            }
            throw new CryptographicException("Could not create asymmetric algorithm: \"" + b + "\" not supported.");
        }

        override public HashAlgorithm CreateHashAlgorithm(string b)
        {
            string text = NodeContext.NormalizeCase(b, 'ʴ', '˚');
            // Only the undashed "sha1" matches, so "sha-1" falls through to the generic
            // not-supported error.
            if (text.Equals("sha1"))
            {
                return new SHA1CryptoServiceProvider();
            }
            if (text.Equals("sha256") || text.Equals("sha-256"))
            {
                // The type resolved at initialisation is instantiated through Put.CreateInstance
                // on every call, and the result is cast to HashAlgorithm.
                return (HashAlgorithm)MelmeTro.HttpOps.Put.CreateInstance(sha256Type, 697, '˽');
            }
            if (text.Equals("sha384") || text.Equals("sha-384"))
            {
                return (HashAlgorithm)MelmeTro.HttpOps.Put.CreateInstance(sha384Type, 659, '˗');
            }
            if (text.Equals("sha512") || text.Equals("sha-512"))
            {
                return (HashAlgorithm)MelmeTro.HttpOps.Put.CreateInstance(sha512Type, 958, 'Ϻ');
            }
            // MD5 gets its own message saying it is refused in FIPS mode, distinct from the
            // unknown-name error; TLS callers reach MD5 through CreateTlsHashAlgorithm instead.
            if (text.Equals("md5") || text.Equals("md24"))
            {
                throw new CryptographicException("Hash algorithm \"" + b + "\" is not supported in FIPS compliance mode.");
            }
            throw new CryptographicException("Could not create hash algorithm: \"" + b + "\" not supported.");
        }

        /// <summary>
        /// "md5" and "md5sha1" are answered here with library implementations, bypassing the
        /// refusal in CreateHashAlgorithm. Every other name is passed on as the original string b,
        /// which CreateHashAlgorithm normalises again.
        /// </summary>
        override public HashAlgorithm CreateTlsHashAlgorithm(string b)
        {
            string text = NodeContext.NormalizeCase(b, 'Ɠ', 'ǽ');
            if (text.Equals("md5"))
            {
                return new Md5Hash();
            }
            if (text.Equals("md5sha1"))
            {
                return new Md5Sha1Hash();
            }
            return this.CreateHashAlgorithm(b);
        }

        /// <summary>
        /// Only two HMAC variants are accepted, matching the two names the constructor lists.
        /// </summary>
        override public KeyedHashAlgorithm CreateKeyedHashAlgorithm(string b)
        {
            string text = NodeContext.NormalizeCase(b, '\u0085', 'ë');
            if (text.Equals("hmacsha1"))
            {
                return new HMACSHA1();
            }
            if (text.Equals("hmacsha256"))
            {
                return new HMACSHA256();
            }
            throw new CryptographicException("Could not create keyed hash algorithm: \"" + b + "\" not supported.");
        }

        override public RandomNumberGenerator CreateRandomNumberGenerator(string b)
        {
            string text = NodeContext.NormalizeCase(b, '̽', '͓');
            if (text.Equals("rng"))
            {
                return new RNGCryptoServiceProvider();
            }
            throw new CryptographicException("Could not create random number generator: \"" + b + "\" not supported.");
        }

        override public SymmetricAlgorithm CreateSymmetricAlgorithm(string b)
        {
            string text = NodeContext.NormalizeCase(b, 'Π', 'ώ');
            // Both conditions must hold; when aesType is null, "aes" falls through to the generic
            // not-supported error.
            if (text.Equals("aes") && aesType != null)
            {
                return (SymmetricAlgorithm)MelmeTro.HttpOps.Put.CreateInstance(aesType, 117, '1');
            }
            if (text.Equals("3des") || text.Equals("tripledes"))
            {
                return new TripleDESCryptoServiceProvider();
            }
            throw new CryptographicException("Could not create symmetric algorithm: \"" + b + "\" not supported.");
        }
    }
}
