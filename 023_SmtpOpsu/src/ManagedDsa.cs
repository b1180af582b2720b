/*
 * Implements DSA signing and verification over big integers, holding p (base.Prime), q, g and the
 * key pair in fields that every operation reads. Parameters come from ImportParameters, or from
 * GenerateKeyPair when ExportParameters finds no generator, and one of these must run before
 * CreateSignature or VerifySignature, which otherwise throw. SignHash and VerifyHash check the
 * hash name and then delegate. Signatures are raw r||s or a DER-style SEQUENCE of two INTEGERs,
 * chosen by SignatureFormat when signing and detected by IsDerEncoded when verifying. CryptoRandom
 * supplies the Random used in key generation.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed class ManagedDsa : ManagedDsaBase
    {
		private HashAlgorithm m_hash;
        private BigNum q;
        private BigNum pub_key;
        /// <summary>
        /// Its connection field holds the generator g; null there means no parameters are loaded,
        /// which signing and verifying reject and ExportParameters answers by generating a key
        /// pair.
        /// </summary>
        private ExtendedMailClient.ConnectionState m_dsaKeyPair;
        private static BigNum BigTwo = BigNum.ValueOf(2L);
        private static BigNum TwoPow160 = BigTwo.Pow(160);
        public ManagedDsa() : this(false)
        {
        }
        /// <summary>
        /// Legal key sizes run from 512 to 4096 bits in steps of 64, with 1024 as the default;
        /// DecryptOnly ends up as the argument, and only when it is true does ImportParameters
        /// enforce those sizes.
        /// </summary>
        public ManagedDsa(bool decryptOnly)
        {
            this.m_dsaKeyPair = new ExtendedMailClient.ConnectionState();
            this.KeySizeFlag = 0;
            this.m_hash = new Hash160Algorithm();
            base.Prime = null;
            this.q = null;
            this.m_dsaKeyPair.connection = null;
            this.pub_key = null;
            this.PrivateKey = null;
            this.keyContext = null;
            this.DecryptOnly = false;
            this.SignatureFormat = 0;
            this.DecryptOnly = decryptOnly;
            KeySizes[] ks = new KeySizes[1];
            ks[0] = new KeySizes(0x200, 0x1000, 0x40);
            this.LegalKeySizesValue = ks;
            base.KeySizeValue = 0x400;
        }
        public void SetSignatureFormat(int a)
        {
            this.SignatureFormat = a;
        }
        /// <summary>
        /// Computes r = (g^k mod p) mod q and s = k^-1 (H + x r) mod q with a fresh random k on
        /// each attempt, looping until r and s each encode to exactly xLen bytes.
        /// </summary>
        public override byte[] CreateSignature(byte[] rgbHash)
        {
            if (rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (this.m_dsaKeyPair.connection == null)
            {
                throw new CryptographicException("DSA parameters not set.");
            }
            if (this.PrivateKey == null)
            {
                throw new CryptographicException("Cannot sign without a private key.");
            }
            // xLen is q's length in whole bytes; for a 160-bit q it is 20, so k is drawn as 20
            // random bytes.
            int xLen = this.q.BitLength()/8;
            while (true)
            {
                byte[] k = ArrayZeroer.GetRandomBytes(xLen);
                BigNum kint = new BigNum(1, k);
                // k is redrawn unless it passes the zero check and is below q.
                if(ValueFrame.ValuesEqual<object, object>(kint, BigNum.Zero, 370, 290) || !(kint.CompareTo(this.q) < 0))
                    continue;
                BigNum bigHash = new BigNum(1, rgbHash);
                // A hash wider than q keeps only its leftmost bits: a 32-byte hash with a 160-bit
                // q is divided by 2^96, leaving 160 bits.
                if (rgbHash.Length * 8 > this.q.BitLength())
                    bigHash = bigHash.Divide(BigTwo.Pow(rgbHash.Length * 8 - this.q.BitLength()));
                BigNum r = this.m_dsaKeyPair.connection.ModPow(kint, base.Prime).Mod(this.q);
                BigNum kInv = kint.ModInverse(this.q);
                BigNum temp = bigHash.Add(this.PrivateKey.Multiply(r));
                BigNum s = kInv.Multiply(temp).Mod(this.q);
                byte[] rarray = ArrayZeroer.GetBytes(r);
                byte[] sarray = ArrayZeroer.GetBytes(s);
                // The signature is redrawn when r or s encodes to a length other than xLen. That
                // keeps the raw output at a fixed 2*xLen bytes, which the raw branch of
                // VerifySignature relies on when it splits the signature in half.
                if((rarray.Length != xLen) || (sarray.Length != xLen))
                    continue;
                byte[] sigBits = null;
                // Format 0 is the plain concatenation r||s, 2*xLen bytes, for example 40 for a
                // 160-bit q.
                if (this.SignatureFormat == 0)
                {
                    sigBits = new byte[rarray.Length + sarray.Length];
                    ElGamalParameters.b<Array, Array>(rarray, 0, sigBits, 0, rarray.Length, 464, 'Ʊ');
                    ElGamalParameters.b<Array, Array>(sarray, 0, sigBits, rarray.Length, sarray.Length, 308, 'ŕ');
                }
                else if (this.SignatureFormat == 1)
                {
                    // Format 1 lays out 0x30, total length, 0x02, r length, r, 0x02, s length, s;
                    // the six header bytes account for the +6, and the stored total leaves out the
                    // first two. For xLen 20 the length byte is 44 and the array is 46 bytes; each
                    // length occupies a single byte.
                    sigBits = new byte[rarray.Length + sarray.Length + 0x6];
                    int index = 0;
                    sigBits[index++] = 0x30;
                    sigBits[index++] = (byte) ((rarray.Length + sarray.Length + 4) & 0xff);
                    sigBits[index++] = 0x2;
                    sigBits[index++] = (byte) (rarray.Length & 0xff);
                    ElGamalParameters.b<Array, Array>(rarray, 0, sigBits, index, rarray.Length, 618, 'ȋ');
                    index += rarray.Length;
                    sigBits[index++] = 0x2;
                    sigBits[index++] = (byte) (sarray.Length & 0xff);
                    ElGamalParameters.b<Array, Array>(sarray, 0, sigBits, index, sarray.Length, 978, 'γ');
                }
                else
                {
                    throw new CryptographicException("Unknown signature format");
                }
                return sigBits;
            }
        }
        
		/// <summary>
		/// Picks q's bit length L from the key size (160 below 2048, 224 below 3072, otherwise
		/// 256), finds q and then p, and then derives g, the private key and the public key in that
		/// order, since each step needs the results before it.
		/// </summary>
		private void GenerateKeyPair()
		{
			int L = 0;
			Random rng = new CryptoRandom();
			if (KeySizeValue < 512 || KeySizeValue > 4096)
			{
			}
			else if (KeySizeValue%64 != 0)
			{
			}
			else if(KeySizeValue < 2048)
			{
			    L = 160;
			}
			else if(KeySizeValue < 3072)
			{
			    L = 224;
			}
			else
			{
			    L = 256;
			}

			// i..j spans the L-bit numbers for q and M..N the KeySizeValue-bit numbers for p; L =
			// 160 gives 2^159 to 2^160-1.
			BigNum i = BigTwo.Pow(L - 1);
			BigNum j = BigTwo.Pow(L).Subtract(BigNum.One);
			BigNum M = BigTwo.Pow(KeySizeValue - 1);
			BigNum N = BigTwo.Pow(KeySizeValue).Subtract(BigNum.One);
            // When no p is found for the current q, the loop draws a new q and tries again.
            do
            {
                q = ArrayZeroer.FindPrime(i, j, BigNum.Zero, BigNum.One, rng);
                base.Prime = ArrayZeroer.FindPrime(M, N, BigNum.One, q, rng);
            }
            while(base.Prime == null);
            // g is h^((p-1)/q) mod p for h = 2, 3 and so on, keeping the first result greater than
            // 1.
            BigNum g = BigTwo;
            BigNum head = base.Prime.Subtract(BigNum.One).Divide(q);
            while(g.CompareTo(base.Prime.Subtract(BigNum.One)) < 0)
            {
                m_dsaKeyPair.connection = g.ModPow(head, base.Prime);
                if (m_dsaKeyPair.connection.CompareTo(BigNum.One) > 0)
                    break;
                g = g.Add(BigNum.One);
            }
            // The private key is redrawn until it lies strictly between 0 and q.
            this.PrivateKey = new BigNum(L, rng);
            while (this.PrivateKey.CompareTo(BigNum.Zero) <= 0 || this.PrivateKey.CompareTo(this.q) >= 0)
            {
                this.PrivateKey = new BigNum(L, rng);
            }
            this.pub_key = m_dsaKeyPair.connection.ModPow(PrivateKey, base.Prime);
		}

		/// <summary>
		/// Generates a key pair on first use when no generator is loaded. Y is exported only when a
		/// public key is held, so after an import that supplied only X it is absent.
		/// </summary>
		public override DSAParameters ExportParameters(bool includePrivate)
		{
            if (this.m_dsaKeyPair.connection == null)
			{
				GenerateKeyPair();
			}

			DSAParameters r = new DSAParameters();

			r.P = ArrayZeroer.GetBytes(base.Prime);
			r.Q = ArrayZeroer.GetBytes(q);
			r.G = ArrayZeroer.GetBytes(m_dsaKeyPair.connection);

			if(pub_key != null)
			{
                    r.Y = ArrayZeroer.GetBytes(pub_key);
			}

			if(includePrivate == false)
				return r;

			r.X = ArrayZeroer.GetBytes(PrivateKey);

			return r;
		}

		/// <summary>
		/// Accepts parameters only when P and Q are nonzero, G is present and at least one of Y and
		/// X is given; all fields are then replaced, and a missing Y or X clears the previous
		/// value.
		/// </summary>
		public override void ImportParameters(DSAParameters p)
		{
			BigNum P = null;
			BigNum Q = null;
			bool paramsValid = false;

            if (p.P != null)
            {
                P = new BigNum(1, p.P);
                if((P.Signum() != 0) && (p.Q != null))
                {
                    Q = new BigNum(1, p.Q);
                    if((Q.Signum() != 0) && (p.G != null))
                        paramsValid = (p.Y != null) || (p.X != null);
                }
            }

			if (!paramsValid)
				throw new CryptographicException("Specified DSA parameters are invalid.");

            // The legal-size check runs only when DecryptOnly is set, and KeySizeValue is written
            // directly, so the KeySize property's own validation is not applied.
            if (this.DecryptOnly && !ArrayZeroer.IsLegalKeySize(LegalKeySizesValue, P.BitLength()))
                ArrayZeroer.ThrowIllegalKeySize(LegalKeySizesValue);
			KeySizeValue = P.BitLength();
			base.Prime = P;
			this.q = Q;
            this.m_dsaKeyPair.connection = new BigNum(1, p.G);

			if (p.Y != null)
				pub_key = new BigNum(1, p.Y);
			else
				pub_key = null;

			if (p.X != null)
                PrivateKey = new BigNum(1, p.X);
			else
                PrivateKey = null;
		}

        /// <summary>
        /// Checks only that str names an accepted hash by name or dotted identifier, throwing on
        /// null; the name is not passed on, so CreateSignature treats every hash alike and
        /// truncates it to q's bit length.
        /// </summary>
        public byte[] SignHash(byte[] rgb, string str)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgbHash");
            if ((str == (string) null) || (!NodeLocation.MatchesText<string, string>(str, "SHA1", 350, 'š') && !NodeLocation.MatchesText<string, string>(str, "1.3.14.3.2.26", 351, 'Š') && !NodeLocation.MatchesText<string, string>(str, "SHA256", 680, 'ʗ') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.1", 199, 'ø') && !NodeLocation.MatchesText<string, string>(str, "SHA384", 545, 'Ȟ') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.2", 712, '˷') && !NodeLocation.MatchesText<string, string>(str, "SHA512", 853, 'ͪ') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.3", 728, '˧') && !NodeLocation.MatchesText<string, string>(str, "SHA224", 137, '¶') && !str.Equals("2.16.840.1.101.3.4.2.4") && !str.Equals("RIPEMD160")))
            {
                throw new CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
            }
            return this.CreateSignature(rgb);
        }

        /// <summary>
        /// Applies the same hash-name check as SignHash before delegating to VerifySignature.
        /// </summary>
        public bool VerifyHash(byte[] rgb, string str, byte[] rgbSig)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgbHash");
            if ((str == (string) null) || (!NodeLocation.MatchesText<string, string>(str, "SHA1", 189, '\u0082') && !NodeLocation.MatchesText<string, string>(str, "1.3.14.3.2.26", 249, 'Æ') && !NodeLocation.MatchesText<string, string>(str, "SHA256", 930, 'Ν') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.1", 600, 'ɧ') && !NodeLocation.MatchesText<string, string>(str, "SHA384", 649, 'ʶ') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.2", 988, 'ϣ') && !NodeLocation.MatchesText<string, string>(str, "SHA512", 266, 'ĵ') && !NodeLocation.MatchesText<string, string>(str, "2.16.840.1.101.3.4.2.3", 829, '\u0302') && !NodeLocation.MatchesText<string, string>(str, "SHA224", 147, '¬') && !str.Equals("2.16.840.1.101.3.4.2.4") && !str.Equals("RIPEMD160")))
            {
                throw new CryptographicException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
            }
            return this.VerifySignature(rgb, rgbSig);
        }

		/// <summary>
		/// Accepts either signature format, rejects r or s outside 1..q-1, and checks that (g^u1 *
		/// y^u2 mod p) mod q equals r, where w = s^-1 mod q, u1 = H w mod q and u2 = r w mod q.
		/// </summary>
		public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
		{
			if (rgbHash == null)
				throw new ArgumentNullException("rgbHash");
			if (rgbSignature == null)
				throw new ArgumentNullException("rgbSignature");

            if (this.m_dsaKeyPair.connection == null)
                throw new CryptographicException("DSA parameters not set.");

            // A raw signature is r||s, split in half. A signature shorter than the hash is
            // refused.
            if (rgbSignature.Length < rgbHash.Length)
                return false;

		    byte[] sigBitsR = null;
		    byte[] sigBitsS = null;

		    if (IsDerEncoded(rgbSignature))
		    {
		        // Index 3 holds r's length: index 0 is the SEQUENCE tag, 1 the total length and 2
		        // the INTEGER tag.
		        int index = 1;
		        index += 2;
		        sigBitsR = new byte[rgbSignature[index++]];
		        ElGamalParameters.b<Array, Array>(rgbSignature, index, sigBitsR, 0, sigBitsR.Length, 211, '²');
		        // Skips r's bytes and the INTEGER tag before s, landing on s's length byte.
		        index += sigBitsR.Length + 1;

		        int sLen = rgbSignature[index++];
		        if (sLen <= 0)
		            return false;
		        sigBitsS = new byte[sLen];
		        ElGamalParameters.b<Array, Array>(rgbSignature, index, sigBitsS, 0, sigBitsS.Length, 667, '˺');
		        // The total length byte must equal both content lengths plus 4 for the two
		        // tag-and-length pairs.
		        if (rgbSignature[1] != (sigBitsS.Length + sigBitsR.Length + 4))
		            return false;
		    }
		    else
		    {
		        // An odd length gives s the extra byte, so 41 bytes split into 20 for r and 21 for
		        // s.
		        int half = rgbSignature.Length / 2;
		        sigBitsR = new byte[half];
		        ElGamalParameters.b<Array, Array>(rgbSignature, 0, sigBitsR, 0, half, 755, 'ʒ');
		        int sLen = rgbSignature.Length - half;
		        if (sLen <= 0)
		            return false;
		        sigBitsS = new byte[sLen];
		        ElGamalParameters.b<Array, Array>(rgbSignature, half, sigBitsS, 0, rgbSignature.Length - half, 7, 'f');
		    }
                
		    BigNum r = new BigNum(1, sigBitsR);
			if(BigNum.Zero.CompareTo(r) >= 0 || q.CompareTo(r) <= 0)
				return false;

			BigNum s = new BigNum(1, sigBitsS);
            if (BigNum.Zero.CompareTo(s) >= 0 || q.CompareTo(s) <= 0)
				return false;

			// The hash is truncated to q's bit length exactly as in CreateSignature, so signer and
			// verifier work with the same H.
			BigNum bigHash = new BigNum(1, rgbHash);
            if (rgbHash.Length * 8 > q.BitLength())
                bigHash = bigHash.Divide(BigTwo.Pow(rgbHash.Length * 8 - q.BitLength()));
            BigNum w = s.ModInverse(q);
            BigNum u1 = bigHash.Multiply(w as BigNum).Mod(q);
            BigNum u2 = r.Multiply(w).Mod(q);
            BigNum v1 = this.m_dsaKeyPair.connection.ModPow(u1 as BigNum, base.Prime);
            // When no public key is held, y is recomputed from the private key as g^x mod p.
            BigNum v2 = (this.pub_key ?? this.m_dsaKeyPair.connection.ModPow(this.PrivateKey, base.Prime)).ModPow(u2 as BigNum, base.Prime);
            BigNum v = v1.Multiply(v2 as BigNum).Mod(base.Prime).Mod(q);
            return v.Equals(r as BigNum);
		}

        /// <summary>
        /// Returns null, so no key exchange algorithm is reported.
        /// </summary>
        public override string KeyExchangeAlgorithm
        {
            get
            {
                ICloneable temp = null;
                return temp as string;
            }
        }

        /// <summary>
        /// Returns the XML-signature identifier for DSA with SHA-1.
        /// </summary>
        public override string SignatureAlgorithm
        {
            get
            {
                IEquatable<string> temp = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
                return temp as string;
            }
        }

        ~ManagedDsa()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}
        
        /// <summary>
        /// Tests only the header shape: at least 6 bytes, a 0x30 tag whose length fits, an INTEGER
        /// tag, and, after r, a second INTEGER tag whose content ends inside the array.
        /// </summary>
        private static bool IsDerEncoded(byte[] encodedSignature)
        {
            if ((encodedSignature == null) || (encodedSignature.Length < 6))
                return false;

            int index = 0;
            if (encodedSignature[index++] != 0x30)
                return false;

            // index is read before the increment, so this compares 1 + the declared length with
            // the array length and leaves index at 2.
            if (index + (encodedSignature[index++] & 0xff) > encodedSignature.Length)
                return false;

            if (encodedSignature[index++] != 0x2)
                return false;

            // From r's length byte at index 3, this skips that byte and r's content to reach the
            // tag for s.
            index += (encodedSignature[index] & 0xff) + 1;
            if (index >= encodedSignature.Length)
                return false;

            if (encodedSignature[index++] != 0x2)
                return false;

            // index sits on s's length byte, so s's last byte falls at index + length and must lie
            // inside the array.
            if (index + (encodedSignature[index] & 0xff) >= encodedSignature.Length)
                return false;

            return true;
        }

        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator m_rng = RandomNumberGenerator.Create();

            /// <summary>
            /// Keeps the top 53 of 64 random bits and divides by 2^53, giving a double in [0, 1)
            /// that a double holds exactly.
            /// </summary>
            protected override double Sample()
            {
                byte[] data = new byte[8];
                m_rng.GetBytes(data);
                return (BitConverter.ToUInt64(data, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                return (int)(Sample() * int.MaxValue);
            }

            /// <summary>
            /// Returns a value in [minValue, maxValue); reversed bounds go to the base
            /// implementation, which throws ArgumentOutOfRangeException.
            /// </summary>
            public override int Next(int minValue, int maxValue)
            {
                if (minValue > maxValue)
                    return base.Next(minValue, maxValue);
                return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
            }

            /// <summary>
            /// Bytes come straight from the cryptographic generator rather than through Sample.
            /// </summary>
            public override void NextBytes(byte[] buffer)
            {
                m_rng.GetBytes(buffer);
            }
        }
        
    }
}
