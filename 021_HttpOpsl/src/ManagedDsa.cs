using System;
using System.Security.Cryptography;

namespace HttpOpsl{

    /// <summary>
    /// Managed implementation of the DSA signature algorithm.
    /// </summary>
    sealed class ManagedDsa : HashInitializer {

        //
        // private member variables
        //

        private BigNumber privateKey;
        
        private int signatureFormat;

        private DsaContext.HashContext hashContext;

        /// <summary>
        /// Creates an instance of a DSA signer.
        /// </summary>
        public ManagedDsa() : this(false) {}

        /// <summary>
        /// The flag decides whether ImportParameters checks P against LegalKeySizesValue.
        /// </summary>
        public ManagedDsa (bool useFips186) {
            hashContext = new DsaContext.HashContext();
            hp = 0;

            hashContext.H = new Sha1Hash(); 

            x = null;
            b = null;
            I = null;
            s = null;
            privateKey = null;

            r = null;
            
            n = false;
            signatureFormat = 0;

            n = useFips186;

            System.Security.Cryptography.KeySizes[] LegalKeySizesValue;

            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1];

            // 512 to 4096 bits in steps of 64; 1024 stays in force until a key is imported or
            // KeySizeValue is changed.
            LegalKeySizesValue[0] = new System.Security.Cryptography.KeySizes(512, 4096, 64);

            base.LegalKeySizesValue = LegalKeySizesValue;
            KeySizeValue = 1024; //default keysize.
        }


        /// <summary>
        /// 0 gives R followed by S, 1 gives a DER SEQUENCE of two INTEGERs; any other value is
        /// accepted here but makes CreateSignature throw.
        /// </summary>
        public void SetSignatureFormat (int format) {
            signatureFormat = format;
        }

        //
        // public methods
        //

        /// <summary>
        /// Creates the DSA signature.
        /// </summary>
        /// <param name="rgbHash">The signed hash value.</param>
        /// <returns>A valid DSA signature.</returns>
        public override byte[] CreateSignature (byte[] rgbHash) {
            if (rgbHash == null)
                throw new System.ArgumentNullException("rgbHash");
            if (I == null)
                throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
            if (privateKey == null)
                throw new System.Security.Cryptography.CryptographicException("Cannot sign without a private key.");

            // digitSize is b.m() divided by 8, truncated; R and S must each come out at exactly
            // this many bytes.
            int digitSize = b.m() / 8;
            byte[] arrayR;
            byte[] arrayS;

            while (true) {
                object rand = null;
                BigNumber randK = null; // ... and its bignum equivalent

                while (true) {
                    rand = CryptoHelpers.Q (digitSize);
                    randK = new BigNumber(1, rand as byte[]);

                    if (!SequenceCodec.CompareValues<object, object>(randK, BigNumber.si, 170, 245) && randK.jR(b) < 0)
                        break;
                }
                
                var hashNum = new BigNumber(1, rgbHash);
                // A hash longer than b.m() bits is reduced using two.t of the excess; e.g. a
                // 32-byte hash with b.m() of 160 gives an excess of 256 - 160 = 96.
                if (rgbHash.Length * 8 > b.m())
                    hashNum = hashNum.f(two.t(rgbHash.Length * 8 - b.m()));

                // compute R = (g ^ k mod p) mod q.
                var Rnum = I.Q (randK, x).i(b);

                // compute S = (k ^ -1 * (hashNum + x*R)) mod q.
                var Snum = randK.h(b);
                var sub = hashNum.G (privateKey.R (Rnum));
                var Snum2 = Snum.R (sub).i(b);


                // convert them into byte arrays.
                arrayR = CryptoHelpers.l (Rnum);
                arrayS = CryptoHelpers.l (Snum2);
                // Encodings of any other length discard the pair and restart with a fresh k, so
                // format 0 output is always exactly 2 * digitSize bytes.
                if (arrayR.Length == digitSize && arrayS.Length == digitSize)
                    break;
            }

            byte[] signature;
            if (signatureFormat == 0) {
                // concatenated R and S.
                signature = new byte[arrayR.Length + arrayS.Length];
                Buffer.BlockCopy(arrayR, 0, signature, 0, arrayR.Length);
                Buffer.BlockCopy(arrayS, 0, signature, arrayR.Length, arrayS.Length);
            }
            else if (signatureFormat == 1) {
                // R and S, encoded with DER Sequence
                signature = new byte[arrayR.Length + arrayS.Length + 6];
                var offset = 0;

                signature[offset++] = 0x30;
                // Lengths are written as single bytes, so the layout is 0x30 len 0x02 |R| R 0x02
                // |S| S with six header bytes in all.
                signature[offset++] = (byte) (arrayR.Length + arrayS.Length + 4);
            
                signature[offset++] = 0x02;
                signature[offset++] = (byte) (arrayR.Length & 0xff);

                Buffer.BlockCopy(arrayR, 0, signature, offset, arrayR.Length);
                offset += arrayR.Length;

                signature[offset++] = 0x02;
                signature[offset++] = (byte) (arrayS.Length & 0xff);
                Buffer.BlockCopy(arrayS, 0, signature, offset, arrayS.Length);
            } else {
                throw new System.Security.Cryptography.CryptographicException("Unknown signature format");
            }

            return signature;
        }

        /// <summary>
        /// Generates New random DSA key pair and assigns its parameters.
        /// </summary>
        private void GenerateKey() {
            var seed = 0;
            var random = new CryptoRandom();

            // Sizes below 2048 give 160, below 3072 give 224, otherwise 256; e.g. the default 1024
            // gives 160. Sizes outside 512 to 4096 or not a multiple of 64 leave seed at 0.
            if (!(KeySizeValue < 512 || KeySizeValue > 4096 || KeySizeValue % 64 != 0)) {
                if (KeySizeValue < 2048) 
                    seed = 160;            
                else if (KeySizeValue < 3072)     
                    seed = 224;          
                else 
                    seed = 256;
            }

            var qmin = two.t (seed - 1);
            var qmax = two.t(seed).N (BigNumber.W);
            var pmin = two.t (KeySizeValue - 1);
            var pmax = two.t(KeySizeValue).N (BigNumber.W);

            // A fresh Q is drawn on every pass until CryptoHelpers.L returns a non-null P for it;
            // there is no retry limit.
            for(;;) {
                // find a Random Q in the range [2^(N-1) - (2^N-1)]
                b = CryptoHelpers.L (qmin, qmax, BigNumber.si,
                    BigNumber.W, random);
                
                // find a Random candidate field P in the range [2^(L-1) - (2^L -1)]
                // L is the bit length of the public key
                // L is defined in KeySizeValue
                x = CryptoHelpers.L (pmin, pmax, BigNumber.W,
                    b, random);

                if (x != null) {
                    break;
                }
            }
            
            // caculate the G parameter
            var h = two;
            var exponent = x.N(BigNumber.W).f(b);

            while (h.jR(x.N(BigNumber.W)) < 0) {
                I = h.Q(exponent, x);
            
                // cacluate the number is bigger than one
                if (I.jR(BigNumber.W) > 0) {
                    break;
                }
            
                h = h.G(BigNumber.W);
            }

            // Candidates have seed bits and come from the same CryptoRandom as P and Q; there is
            // no retry limit.
            for(;;) {
                //generate private key x in [1 ~ (Q-1)]
                privateKey = new BigNumber(seed, random);

                // break if X is smaller than Q and larger than zero.
                if (privateKey.jR(BigNumber.si) > 0 && privateKey.jR(b) < 0) {
                    break;
                }
            }

            // compute public key Y = G ^ X mod P. 
            s = I.Q(privateKey, x);
        }

        /// <summary>
        /// Exports the DSA key parameters, generating a new key pair if none is set.
        /// </summary>
        /// <param name="includePrivateParameters"></param>
        /// <returns></returns>
        public override System.Security.Cryptography.DSAParameters ExportParameters(bool includePrivateParameters) 
        {
            // The first export with no parameters generates a key pair at the current
            // KeySizeValue; later exports return that same pair.
            if (I == null)
                GenerateKey();

            var parameters = new System.Security.Cryptography.DSAParameters();

            parameters.P = CryptoHelpers.l(x);
            parameters.Q = CryptoHelpers.l(b);
            parameters.G = CryptoHelpers.l(I);
            // Y stays null when only a private key was imported.
            if (s != null) 
                parameters.Y = CryptoHelpers.l(s);
            
            if (includePrivateParameters) 
                parameters.X = CryptoHelpers.l(privateKey);
            return parameters;
        }
    
        /// <summary>
        /// Imports DSA BN key pair used for signing
        /// <param name="parameters">DSA key BN pair parameters </param>
        /// </summary>
        public override void ImportParameters(System.Security.Cryptography.DSAParameters parameters) {
            BigNumber pBN = null;
            BigNumber qBN = null;
            bool valid = false;

            // Requires non-null P and Q with non-zero X(), a non-null G, and at least one of Y or
            // X; a failure throws before any field changes.
            if (parameters.P != null) {
                pBN = new BigNumber(1, parameters.P);
                
                if (pBN.X() != 0 && parameters.Q != null) {
                    qBN = new BigNumber(1, parameters.Q);

                    if (qBN.X() != 0 && parameters.G != null)  {
                        valid = parameters.Y != null || parameters.X != null;
                    }
                }
            }

            if (!valid)
                throw new System.Security.Cryptography.CryptographicException("Specified DSA parameters are invalid.");

            // With the flag from the constructor set, a P whose m() CryptoHelpers.M rejects goes
            // to CryptoHelpers.r before any field is assigned.
            if (n && !CryptoHelpers.M(LegalKeySizesValue, pBN.m()))            
                CryptoHelpers.r (LegalKeySizesValue);

            // KeySizeValue follows the imported P, replacing the 1024 default.
            KeySizeValue = pBN.m();

            x = pBN;
            b = qBN;
            I = new BigNumber(1, parameters.G);

            // Y and X are each set or cleared, so no part of an earlier key pair survives an
            // import.
            if (parameters.Y != null) {
                s = new BigNumber(1, parameters.Y);
            } else {
                s = null;
            }
            if (parameters.X != null) {
                privateKey = new BigNumber(1, parameters.X);
            } else {
                privateKey = null;
            }
        }

        /// Creates the DSA signature of a hash computed with the named algorithm

        public byte[] SignHash(byte[] rgbHash, string str) {
            if (rgbHash == null)
                throw new System.ArgumentNullException("rgbHash");

            // SHA1, SHA256, SHA384 and SHA512 are accepted by name or OID, SHA224 by name or exact
            // OID, and RIPEMD160 by exact name. The name only gates the call; the signature
            // depends on rgbHash alone.
            if (str == null || 
            !CharsetComparer.y<string, string> (str, "SHA1", '\u01A5', 486) && 
            !CharsetComparer.y<string, string> (str, "1.3.14.3.2.26", '-', 110) && 
            !CharsetComparer.y<string, string> (str, "SHA256", '\u01E3', 416) &&
            !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.1", '\u0317', 852) && 
            !CharsetComparer.y<string, string> (str, "SHA384", '\u036D', 814) && 
            !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.2", '\u021D', 606) && 
            !CharsetComparer.y<string, string> (str, "SHA512", '\u03E3', 928) && 
            !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.3", '\u0266', 549) &&
            !CharsetComparer.y<string, string> (str, "SHA224", 'H', 11) && 
            !str.Equals("2.16.840.1.101.3.4.2.4") &&
            !str.Equals("RIPEMD160"))
            {
                throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
            }

            byte[] Signature;
            Signature = CreateSignature (rgbHash);
       
            return Signature;
        }

        /// Verifies the DSA signature of a hash computed with the named algorithm

        public bool VerifyHash(byte[] rgbHash, string str, byte[] rgbSignature)
        {
            if (rgbHash == null)
                throw new System.ArgumentNullException("rgbHash");

            // Accepts the same names as SignHash; a null name throws rather than returning false.
            if (str == null || 
            !CharsetComparer.y<string, string> (str, "SHA1", '\u02C0', 643) && 
            !CharsetComparer.y<string, string> (str, "1.3.14.3.2.26", '\u03F8', 955) &&
            !CharsetComparer.y<string, string> (str, "SHA256", '1', 114) && !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.1", '\u024B', 520) && !CharsetComparer.y<string, string> (str, "SHA384", '\0', 67) && !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.2", '\u0141', 258) && !CharsetComparer.y<string, string> (str, "SHA512", '\u00C4', 135) && !CharsetComparer.y<string, string> (str, "2.16.840.1.101.3.4.2.3", '\u0197', 468) && !CharsetComparer.y<string, string> (str, "SHA224", '\u03AD', 1006) && !str.Equals("2.16.840.1.101.3.4.2.4") && !str.Equals("RIPEMD160"))
            {
                throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
            }

            bool result = VerifySignature (rgbHash, rgbSignature);

            return result;
        }

        public override bool VerifySignature (byte[] rgbHash, byte[] rgbSignature) {
            if (rgbHash == null)
                throw new System.ArgumentNullException("rgbHash");
            if (rgbSignature == null)
                throw new System.ArgumentNullException("rgbSignature");
            if (I == null)
                throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");


            // A signature shorter than the hash is rejected outright; e.g. a 20-byte hash needs at
            // least 20 signature bytes.
            if (rgbSignature.Length < rgbHash.Length) return false;


            byte[] signature;
            byte[] S_bytes;
            // construct R and S from the signature byte array
            if (IsValidDerEncoding (rgbSignature)) {
                // make sure we have a valid DER sequence, and extract R and S.
                var offset = 3;

                var signatureLength = rgbSignature[1];

                signature = new byte[rgbSignature[offset++]];
                Buffer.BlockCopy(rgbSignature, offset, signature, 0, signature.Length);
                offset += signature.Length + 1; // skip the marker

                var rSize = rgbSignature[offset++];
                if (rSize <= 0) 
                    return false;

                S_bytes = new byte[rSize];
                Buffer.BlockCopy(rgbSignature, offset, S_bytes, 0, S_bytes.Length);
                // The sequence length byte must equal both INTEGER bodies plus their four tag and
                // length bytes.
                if (signatureLength != (S_bytes.Length + signature.Length + 4))
                    return false;
            } else {
                // Raw format splits the bytes in half and S takes any odd byte; e.g. 41 bytes give
                // R 20 and S 21.
                var half = rgbSignature.Length / 2;
                signature = new byte[half];
                Buffer.BlockCopy(rgbSignature, 0, signature, 0, half);

                var len = rgbSignature.Length - half;
                if (len <= 0) 
                    return false;
            
                S_bytes = new byte[len];
                Buffer.BlockCopy(rgbSignature, half, S_bytes, 0, rgbSignature.Length - half);
            }

            var R_BN = new BigNumber(1, signature);
            var S_BN = new BigNumber(1, S_bytes);

            // R and S outside the range these jR checks allow return false before any modular
            // work.
            if (BigNumber.si.jR(R_BN) >= 0 || b.jR(R_BN) <= 0)
                return false;
            
            if (BigNumber.si.jR(S_BN) >= 0 || b.jR(S_BN) <= 0)
                return false;
            
            var hNum = new BigNumber(1, rgbHash);
            // This must match the reduction in CreateSignature exactly, or every signature over a
            // long hash fails to verify.
            if (rgbHash.Length * 8 > b.m())
                hNum = hNum.f(two.t(rgbHash.Length * 8 - b.m()));
            
            var sInverse = S_BN.h(b);
            
            var u1 = hNum.R (sInverse).i(b);
            
            var u2 = R_BN.R (sInverse).i(b);

            var gPowU1 = I.Q (u1, x);

            // With no stored public key, it is rebuilt by the same expression GenerateKey uses for
            // s, so an import carrying only X can still verify.
            var yPowU2 = (s ?? I.Q(privateKey, x)).Q (u2, x);
            var modVersion = gPowU1.R (yPowU2).i(x).i(b);

            return modVersion.Equals(R_BN);
        }

        /// Name of the key security exchange algorithm
        public override string KeyExchangeAlgorithm {
            get { 
                // DSA offers no key exchange, so this is null.
                return null;
            }
        }

        /// Verification signature algorithm name
        public override string SignatureAlgorithm {
            get { 
                string XmlDsigDSAUrl = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                return XmlDsigDSAUrl; 
            }
        }

        // IDisposable

        // Clean up resources

        ~ManagedDsa() {
            Dispose(false);
        }

        /// <internalonly/>
        protected override void Dispose(bool disposing) {
        }

        // this method just check if the buffer looks like a correctly encoded (DER) DSA sequence
        // it doesn't to an in-depth validation that we have 2 integer of the right length
        private static bool IsValidDerEncoding (byte[] derSignature) {
            // Six bytes is the smallest shape: three tag and length pairs with empty bodies.
            if (derSignature == null || derSignature.Length < 6)
                return false;

            int offset = 0;

            // Header: SEQUENCE
            if (derSignature[offset++] != 0x30) return false;
            // The declared sequence length must fit in the buffer after the two header bytes.
            if (offset + (derSignature[offset++] & 0xff) > derSignature.Length) return false;

            // Element 1: Integer R
            if (derSignature[offset++] != 0x02) return false;
            // Skips R's length byte and body, leaving offset at S's tag.
            offset += (derSignature[offset] & 0xff) + 1;
            if (offset >= derSignature.Length) return false;

            // Element 2: Integer S
            if (derSignature[offset++] != 0x02) return false;
            if (offset >= derSignature.Length) return false;
            // offset is at S's length byte, so the body's last index, offset plus that length,
            // must lie inside the buffer.
            if (offset + (derSignature[offset] & 0xff) >= derSignature.Length) return false;

            // if we are here the buffer looks like a valid DER sequence
            return true;
        }

        // random source for key generation backed by a cryptographic generator
        private sealed class CryptoRandom : System.Random {
            private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

            protected override double Sample() {
                var buffer = new byte[8];
                generator.GetBytes(buffer);
                // The top 53 of 64 random bits are scaled by 2^-53, giving a double in [0, 1);
                // e.g. all ones gives 1 - 2^-53.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double) (1UL << 53);
            }

            public override int Next() {
                // Sample stays below 1, so the result runs from 0 to int.MaxValue - 1.
                return (int) (Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue) {
                // Range math is done in long so maxValue - minValue cannot overflow; the result
                // lies in [minValue, maxValue).
                return (int) (minValue + (long) (Sample() * ((long) maxValue - minValue)));
            }

            public override void NextBytes(byte[] buffer) {
                // Bytes come straight from the generator, not through Sample.
                generator.GetBytes(buffer);
            }
        }

        // the number two
        static BigNumber two = BigNumber.c(2L);
        // two to the power of 160
        static BigNumber twoPow160 = two.t(160);
    }
}
