/*
 * Implements DSA signing and verification with a Sha1Digest hash. P is kept in PublicKey, Q in
 * keyPair.First, G in keyPair.Second, Y in PrivateKey and X in SignatureBuffer, as ExportKey and
 * ImportKey map them. Parameters come from ImportKey or from GenerateParameters, which ExportKey
 * runs lazily when G is unset; CreateSignature and VerifySignature throw while G is unset.
 * keyPair.Index chooses a raw r-then-s layout or a DER SEQUENCE of two INTEGERs, and
 * VerifySignature reads either by probing with IsDerEncoded. A nested Random subclass backed by
 * RandomNumberGenerator supplies randomness during parameter generation.
 */
using BigInteger = FenreNix.BigIntegerWrapper;
namespace ZipOpsc
{
    internal sealed class ManagedDsaAlgorithm : DsaSignerBase
    {
        /// <summary>
        /// Counts P candidates tried for the current Q in GenerateParameters; it is reset for each
        /// new Q and capped at 4096.
        /// </summary>
        private int attempt;
        /// <summary>
        /// When true, ImportKey checks the imported P size against LegalKeySizesValue; it is set
        /// only through the constructor.
        /// </summary>
        private bool checkKeySize;
        /// <summary>
        /// First, Second and Index act as Q, G and the signature-layout selector, where 0 means raw
        /// and 1 means DER.
        /// </summary>
        private XteaEncryptor.KeyPair keyPair;

        /// <summary>
        /// The parameterless form leaves key-size checking off.
        /// </summary>
        public ManagedDsaAlgorithm() : this(false) {}
        public ManagedDsaAlgorithm(bool checkKeySizes)
        {
            attempt = 0;
            HashAlgorithm = new Sha1Digest();
            PublicKey = null;
            keyPair.First = null;
            keyPair.Second = null;
            PrivateKey = null;
            SignatureBuffer = null;
            HashBuffer = null;
            checkKeySize = false;
            keyPair.Index = 0;
            checkKeySize = checkKeySizes;
            LegalKeySizesValue = new System.Security.Cryptography.KeySizes[1];
            // Sizes from 512 to 4096 bits in steps of 64 are legal, so 1024 (512 + 8 × 64) is
            // accepted but 1000 is not.
            LegalKeySizesValue[0] = new System.Security.Cryptography.KeySizes(512, 4096, 64);
            // GenerateParameters uses this default size unless a key has been imported, since
            // ImportKey replaces it.
            KeySizeValue = 1024;
        }
        public override byte[] CreateSignature(byte[] rgbHash)
        {
            int size;
            byte[] randomBytes;
            if (rgbHash == null)
            {
                throw new System.ArgumentNullException("rgbHash");
            }
            if (keyPair.Second == null)
            {
                throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
            }
            // Signing needs X as well as G, so a key holding only Y can verify but cannot sign.
            if (SignatureBuffer == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Cannot sign without a private key.");
            }
            // Each half of the signature is size bytes long. With keyPair.First.Y() at 160, size
            // is 20, which gives a 40-byte raw signature or a 46-byte DER signature.
            size = keyPair.First.Y() / 8;
            while (true)
            {
                // k is taken from size fresh random bytes, read as an unsigned value, and is drawn
                // again on each pass through the loop.
                randomBytes = (byte[])FenreNix.CryptoHelper.GetRandomBytes(size);
                BigInteger k = new BigInteger(1, randomBytes);
                // A candidate outside 1 .. q-1 is discarded and a fresh one is drawn.
                if (k.lE(BigInteger.Zero) <= 0 || k.lE(keyPair.First) >= 0)
                {
                    continue;
                }
                // A hash longer than size bytes keeps only its leading bytes. With size 20, a
                // 32-byte hash is cut to its first 20 bytes.
                if (rgbHash.Length > keyPair.First.Y() / 8) System.Array.Resize(ref rgbHash, keyPair.First.Y() / 8);
                BigInteger hash = new BigInteger(1, rgbHash);
                // r and s are computed by the DSA signing scheme from k, the cut hash, G, P, Q and
                // X.
                BigInteger r = keyPair.Second.t(k, PublicKey).X(keyPair.First);
                BigInteger kInverse = k.D(keyPair.First);
                BigInteger sum = hash.B(SignatureBuffer.c(r));
                BigInteger s = kInverse.c(sum).X(keyPair.First);
                byte[] rBytes = FenreNix.CryptoHelper.ToUnsignedByteArray(r);
                byte[] sBytes = FenreNix.CryptoHelper.ToUnsignedByteArray(s);
                // If r or s does not convert to exactly size bytes, the whole attempt restarts
                // with a new k. Every returned signature therefore has fixed-width halves.
                if (rBytes.Length != size || sBytes.Length != size)
                {
                    continue;
                }
                byte[] signature = null;
                // In the raw layout, r is followed directly by s.
                if (keyPair.Index == 0)
                {
                    signature = new byte[rBytes.Length + sBytes.Length];
                    BufferedReadStream.K<System.Array, System.Array>(rBytes, 0, signature, 0, rBytes.Length, 720, 724);
                    BufferedReadStream.K<System.Array, System.Array>(sBytes, 0, signature, rBytes.Length, sBytes.Length, 244, 240);
                }
                else if (keyPair.Index == 1)
                {
                    // In the DER layout, a SEQUENCE (tag 48) holds two INTEGERs (tag 2), each with
                    // a one-byte length. For size 20 the bytes begin 48, 44, 2, 20, and s is
                    // preceded by 2, 20.
                    signature = new byte[rBytes.Length + sBytes.Length + 6];
                    int position = 0;
                    signature[position++] = 48;
                    signature[position++] = (byte)(rBytes.Length + sBytes.Length + 4 & 255);
                    signature[position++] = 2;
                    signature[position++] = (byte)(rBytes.Length & 255);
                    BufferedReadStream.K<System.Array, System.Array>(rBytes, 0, signature, position, rBytes.Length, 795, 799);
                    position += rBytes.Length;
                    signature[position++] = 2;
                    signature[position++] = (byte)(sBytes.Length & 255);
                    BufferedReadStream.K<System.Array, System.Array>(sBytes, 0, signature, position, sBytes.Length, 310, 306);
                }
                else
                {
                    // Any other Index value fails here instead of returning a signature in an
                    // unknown layout.
                    throw new System.Security.Cryptography.CryptographicException("Unknown signature format");
                }
                return signature;
            }
        }
        /// <summary>
        /// Builds fresh domain parameters and a key pair. It first derives Q from a random 20-byte
        /// seed, then tries up to 4096 P candidates for that Q, and draws a new seed if none is
        /// accepted. It then searches for G and finally draws X and derives Y. The seed is kept in
        /// HashBuffer, and attempt serves as the counter.
        /// </summary>
        private void GenerateParameters()
        {
            System.Random random = new CryptoRandom();
            byte[] seed = new byte[20];
            bool found = false;
            while (true)
            {
                while (true)
                {
                    // HashBuffer holds the seed as a number so the second hash input and every P
                    // block input can be derived from it.
                    TeaModeTransform.FillRandomBytes<System.Random>(random, seed, 652, 753);
                    HashBuffer = new BigInteger(1, seed);
                    byte[] nextSeed = FenreNix.CryptoHelper.ToUnsignedByteArray(HashBuffer.B(BigInteger.E).X(TwoPow160));
                    byte[] firstDigest = Deflate64Decoder.F<System.Security.Cryptography.HashAlgorithm>(HashAlgorithm, seed, 'Ε', 'Ε');
                    byte[] secondDigest = Deflate64Decoder.F<System.Security.Cryptography.HashAlgorithm>(HashAlgorithm, nextSeed, 'ƚ', 'ƚ');
                    byte[] orderBytes = new byte[20];
                    int i = 0;
                    while (i < orderBytes.Length)
                    {
                        // Q is the byte-by-byte XOR of the two digests.
                        orderBytes[i] = (byte)(firstDigest[i] ^ secondDigest[i]);
                        i++;
                    }
                    // Setting the top bit of the first byte makes Q a full 160-bit value, and
                    // setting the lowest bit of the last byte makes it odd.
                    orderBytes[0] |= 128;
                    orderBytes[19] |= 1;
                    keyPair.First = new BigInteger(1, orderBytes);
                    // The seed loop repeats until keyPair.First passes the li(20) check.
                    if (keyPair.First.li(20))
                    {
                        break;
                    }
                }
                // offset starts at 2 and advances by blockCount + 1 after each rejected candidate,
                // so every candidate hashes its own seed-derived inputs.
                int offset = 2;
                // For KeySizeValue 1024, blockCount is 6 and remainderBits is 63, since 1023 = 6 ×
                // 160 + 63. Blocks 0 to 6 each hash one derived seed.
                int blockCount = (KeySizeValue - 1) / 160;
                int remainderBits = (KeySizeValue - 1) % 160;
                BigInteger accumulated = null;
                attempt = 0;
                while (attempt < 4096)
                {
                    int block = 0;
                    while (block <= blockCount)
                    {
                        byte[] blockSeed = FenreNix.CryptoHelper.ToUnsignedByteArray(HashBuffer.B(BigInteger.l((long)offset)).B(BigInteger.l((long)block)).X(TwoPow160));
                        BigInteger digest = new BigInteger(1, Deflate64Decoder.F<System.Security.Cryptography.HashAlgorithm>(HashAlgorithm, blockSeed, 'Ʈ', 'Ʈ'));
                        // Block 0 starts the value. Later blocks are combined at a position set by
                        // block × 160, and the final block also uses remainderBits.
                        if (block == 0)
                        {
                            accumulated = digest;
                        }
                        else if (block == blockCount)
                        {
                            accumulated = accumulated.B(digest.X(Two.k(remainderBits)).c(Two.k(block * 160)));
                        }
                        else
                        {
                            accumulated = accumulated.B(digest.c(Two.k(block * 160)));
                        }
                        block++;
                    }
                    BigInteger candidate = accumulated.B(Two.k(KeySizeValue - 1));
                    BigInteger remainder = candidate.X(Two.c(keyPair.First));
                    PublicKey = candidate.Y(remainder.Y(BigInteger.E));
                    // A candidate is kept only if it passes both the comparison with
                    // Two.k(KeySizeValue - 1) and li(10); otherwise the next offset is tried.
                    if (PublicKey.lE(Two.k(KeySizeValue - 1)) >= 0 && PublicKey.li(10))
                    {
                        found = true;
                        break;
                    }
                    offset = offset + blockCount + 1;
                    attempt++;
                }
                // If all 4096 attempts fail, found stays false and the outer loop draws a new seed
                // and a new Q.
                if (found)
                {
                    break;
                }
            }
            // G is sought from successive base values starting at Two. The search stops at the
            // first result that compares greater than BigInteger.E, or when the bound derived from
            // PublicKey is reached.
            BigInteger baseValue = Two;
            BigInteger exponent = PublicKey.Y(BigInteger.E).w(keyPair.First);
            while (baseValue.lE(PublicKey.Y(BigInteger.E)) < 0)
            {
                keyPair.Second = baseValue.t(exponent, PublicKey);
                if (keyPair.Second.lE(BigInteger.E) > 0)
                {
                    break;
                }
                baseValue = baseValue.B(BigInteger.E);
            }
            // X is 160 random bits from CryptoRandom, drawn again until it passes the range check
            // against BigInteger.es and Q.
            SignatureBuffer = new BigInteger(160, random);
            while (SignatureBuffer.lE(BigInteger.es) <= 0 || SignatureBuffer.lE(keyPair.First) >= 0)
            {
                SignatureBuffer = new BigInteger(160, random);
            }
            // Y, stored in PrivateKey, is derived from G, X and P, so it matches the X just
            // generated.
            PrivateKey = keyPair.Second.t(SignatureBuffer, PublicKey);
        }
        /// <summary>
        /// Generates parameters on the first call if G is missing, which can take many hash rounds.
        /// Y is exported whenever it is known, and X only when includePrivateParameters is true.
        /// </summary>
        public override System.Security.Cryptography.DSAParameters ExportKey(bool includePrivateParameters)
        {
            System.Security.Cryptography.DSAParameters parameters;
            System.Security.Cryptography.DSAParameters result;
            if (keyPair.Second == null)
            {
                GenerateParameters();
            }
            parameters = new System.Security.Cryptography.DSAParameters();
            parameters.P = FenreNix.CryptoHelper.ToUnsignedByteArray(PublicKey);
            parameters.Q = FenreNix.CryptoHelper.ToUnsignedByteArray(keyPair.First);
            parameters.G = FenreNix.CryptoHelper.ToUnsignedByteArray(keyPair.Second);
            if (PrivateKey != null)
            {
                parameters.Y = FenreNix.CryptoHelper.ToUnsignedByteArray(PrivateKey);
            }
            if (includePrivateParameters)
            {
                parameters.X = FenreNix.CryptoHelper.ToUnsignedByteArray(SignatureBuffer);
            }
            result = parameters;
            return result;
        }
        /// <summary>
        /// The validity check runs before any field changes, so an import rejected by it leaves the
        /// current key in place. After it passes, every field is replaced, and a missing Y or X
        /// clears the old value instead of keeping it.
        /// </summary>
        public override void ImportKey(System.Security.Cryptography.DSAParameters parameters)
        {
            BigInteger prime = null;
            BigInteger order = null;
            bool valid = false;
            if (parameters.P != null)
            {
                prime = new BigInteger(1, parameters.P);
                if (prime.c() != 0 && parameters.Q != null)
                {
                    order = new BigInteger(1, parameters.Q);
                    if (order.c() != 0 && parameters.G != null)
                    {
                        // At least one of Y and X must be present. A key with only X can still
                        // verify because VerifySignature rebuilds Y from it.
                        valid = parameters.Y != null || parameters.X != null;
                    }
                }
            }
            if (!valid)
            {
                throw new System.Security.Cryptography.CryptographicException("Specified DSA parameters are invalid.");
            }
            // The legal-size check applies only when checkKeySize was set in the constructor.
            if (checkKeySize && !FenreNix.CryptoHelper.IsLegalKeySize(LegalKeySizesValue, prime.Y()))
            {
                FenreNix.CryptoHelper.ThrowInvalidKeySize(LegalKeySizesValue);
            }
            // KeySizeValue follows the imported P, so a later GenerateParameters call would use
            // that size.
            KeySizeValue = prime.Y();
            PublicKey = prime;
            keyPair.First = order;
            keyPair.Second = new BigInteger(1, parameters.G);
            if (parameters.Y != null)
            {
                PrivateKey = new BigInteger(1, parameters.Y);
            }
            else
            {
                PrivateKey = null;
            }
            if (parameters.X != null)
            {
                SignatureBuffer = new BigInteger(1, parameters.X);
            }
            else
            {
                SignatureBuffer = null;
            }
        }
        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            byte[] rBytes;
            byte[] sBytes;
            if (rgbHash == null)
            {
                throw new System.ArgumentNullException("rgbHash");
            }
            if (rgbSignature == null)
            {
                throw new System.ArgumentNullException("rgbSignature");
            }
            if (keyPair.Second == null)
            {
                throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
            }
            rBytes = null;
            sBytes = null;
            // A signature that passes the DER shape check is parsed from its tag-length-value
            // bytes. Anything else is split on the assumption that r is as long as the hash.
            if (IsDerEncoded(rgbSignature))
            {
                // Position 3 is r's length byte, after the SEQUENCE tag, the SEQUENCE length and
                // the INTEGER tag.
                int position = 3;
                rBytes = new byte[rgbSignature[position++]];
                BufferedReadStream.K<System.Array, System.Array>(rgbSignature, position, rBytes, 0, rBytes.Length, 587, 591);
                // Skips the bytes of r and the INTEGER tag of s to reach s's length byte.
                position += rBytes.Length + 1;
                sBytes = new byte[rgbSignature[position++]];
                BufferedReadStream.K<System.Array, System.Array>(rgbSignature, position, sBytes, 0, sBytes.Length, 97, 101);
            }
            else
            {
                // In the raw layout, the first rgbHash.Length bytes are r and the rest are s. A
                // 20-byte hash with a 40-byte signature gives r and s of 20 bytes each.
                rBytes = new byte[rgbHash.Length];
                BufferedReadStream.K<System.Array, System.Array>(rgbSignature, 0, rBytes, 0, rgbHash.Length, 1011, 1015);
                sBytes = new byte[rgbSignature.Length - rgbHash.Length];
                BufferedReadStream.K<System.Array, System.Array>(rgbSignature, rgbHash.Length, sBytes, 0, rgbSignature.Length - rgbHash.Length, 424, 428);
            }
            BigInteger r = new BigInteger(1, rBytes);
            BigInteger s = new BigInteger(1, sBytes);
            // An r or s outside its range makes verification return false instead of throwing.
            if (r.c() == 0 || r.lE(keyPair.First) >= 0 || s.c() == 0 || s.lE(keyPair.First) >= 0)
            {
                return false;
            }
            // The hash is cut the same way as in CreateSignature, so both sides work on the same
            // value.
            if (rgbHash.Length > keyPair.First.Y() / 8) System.Array.Resize(ref rgbHash, keyPair.First.Y() / 8);
            BigInteger hash = new BigInteger(1, rgbHash);
            BigInteger sInverse = s.D(keyPair.First);
            BigInteger u1 = hash.c(sInverse).X(keyPair.First);
            BigInteger u2 = r.c(sInverse).X(keyPair.First);
            BigInteger first = keyPair.Second.t(u1, PublicKey);
            // When PrivateKey is null, Y is rebuilt from G, X and P, which lets keys imported with
            // only X still verify.
            BigInteger second = (PrivateKey ?? keyPair.Second.t(SignatureBuffer, PublicKey)).t(u2, PublicKey);
            BigInteger v = first.c(second).X(PublicKey).X(keyPair.First);
            bool verified = v.Equals((object)r);
            return verified;
        }
        public override string KeyExchangeAlgorithm
        {
            get
            {
                return null;
            }
        }
        public override string SignatureAlgorithm
        {
            // Reports the XML signature identifier for DSA with SHA-1.
            get
            {
                return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
            }
        }
        ~ManagedDsaAlgorithm()
        {
            Dispose(false);
        }
        /// <summary>
        /// Nothing is released here, so the finalizer's call has no effect.
        /// </summary>
        protected override void Dispose(bool disposing) {}
        /// <summary>
        /// Checks the shape only: at least 6 bytes, a SEQUENCE tag 48 whose length byte does not
        /// run past the end, and an INTEGER tag 2. After skipping the first integer, it needs
        /// another tag 2 whose length fits within the array.
        /// </summary>
        private static bool IsDerEncoded(byte[] signature) {
            if (signature == null || signature.Length < 6)
            {
                return false;
            }
            int position = 0;
            if (signature[position++] != 48)
            {
                return false;
            }
            if (position + signature[position++] > signature.Length)
            {
                return false;
            }
            if (signature[position++] != 2)
            {
                return false;
            }
            // Skips the first INTEGER's length byte and contents to reach the second tag.
            position += signature[position] + 1;
            if (position >= signature.Length)
            {
                return false;
            }
            if (signature[position++] != 2)
            {
                return false;
            }
            return position + signature[position] < signature.Length;
        }
        /// <summary>
        /// Shared constants used by GenerateParameters; Two is also the first base tried when
        /// searching for G.
        /// </summary>
        private static BigInteger Two = BigInteger.l(2L);
        private static BigInteger TwoPow160 = Two.k(160);

        /// <summary>
        /// A Random subclass that draws every value from RandomNumberGenerator instead of from a
        /// seeded sequence.
        /// </summary>
        private sealed class CryptoRandom : System.Random
        {
            private readonly System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create();

            protected override double Sample()
            {
                byte[] bytes = new byte[8];
                generator.GetBytes(bytes);
                // Keeps the top 53 bits of a random 64-bit value and divides by 2^53, which gives
                // a double in [0, 1).
                return (System.BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }
            public override int Next()
            {
                return (int)(Sample() * int.MaxValue);
            }
            public override int Next(int minValue, int maxValue)
            {
                if (minValue > maxValue)
                {
                    throw new System.ArgumentOutOfRangeException("minValue");
                }
                // range is computed as a long so that spans such as int.MinValue to int.MaxValue
                // do not overflow; equal bounds return minValue.
                long range = (long)maxValue - minValue;
                return (int)((long)(Sample() * range) + minValue);
            }
            public override void NextBytes(byte[] buffer)
            {
                // Fills the buffer directly from the generator, without going through Sample.
                generator.GetBytes(buffer);
            }
        }
    }
}
