using System;
using System.Security.Cryptography;

namespace shared30b
{
    /// <summary>
    /// Managed implementation of DSA.
    /// </summary>
    internal sealed class DsaSignatureAlgorithm : DsaAlgorithmBase
    {
        private static readonly BigNumber TWO;
        private static readonly BigNumber SEED_MODULUS;

        private int certainty;
        private DigestAlgorithm digest;
        private BigNumber P, Q, G, Y, X, seed;
        private bool limited;

        public DsaSignatureAlgorithm() : this(false) { }

        public DsaSignatureAlgorithm(bool limited)
        {
            this.certainty = 0;
            this.digest = new DigestAlgorithm();
            Q = G = null;
            P = null;
            X = Y = null;
            this.limited = limited;

            base.LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 1024, 64) };
            base.KeySizeValue = 1024;
        }

        public override byte[] CreateSignature(byte[] rgbHash)
        {
            if (rgbHash == null) throw new ArgumentNullException("rgbHash");
            if (G == null) throw new CryptographicException("DSA parameters not set.");
            if (X == null) throw new CryptographicException("Cannot sign without a private key.");

            // DSA returns two numbers, r and s, which are both less than the modulus, q.
            int byteCount = Q.IK() / 8;

            // Make sure k is in the range [1, q - 1].
            byte[] sig = BigNumberHelpers.q(byteCount);
            SV k = new SV(1, sig);
            while (k.tU(BigNumber.aya) <= 0 || k.tU(Q) >= 0)
            {
                sig = BigNumberHelpers.q(byteCount);
                k = new SV(1, sig);
            }

            if (rgbHash.Length > Q.IK() / 8) Array.Resize(ref rgbHash, Q.IK() / 8);
            SV m = new SV(1, rgbHash);

            // r is calculated by raising G to k power mod P, then taking the modulus by Q.
            SV r = G.e(k, P).Im(Q);
            // s is k^-1(m + Xr) mod q, where k^-1 is the multiplicative inverse of k mod q.
            SV minv = k.Ix(Q);
            SV rXm = m.IU(X.IO(r));
            SV s = minv.IO(rXm).Im(Q);

            // Convert r and s to byte arrays
            byte[] rbin = BigNumberHelpers.f(r);
            byte[] sbin = BigNumberHelpers.f(s);

            byte[] buffer = new byte[rbin.Length + sbin.Length];
            BufferHelpers.U(rbin, 0, buffer, 0, rbin.Length);
            BufferHelpers.U(sbin, 0, buffer, rbin.Length, sbin.Length);
            return buffer;
        }

        // Generates the domain parameters P, Q and G and a key pair.
        private void GenerateKey()
        {
            Random rng = new CryptoRandom();
            byte[] seedBytes = new byte[20];

            bool done = false;
            while (!done)
            {
                // Pick random seeds until one yields a prime q.
                do
                {
                    MiscHelpers.a(rng, seedBytes, 593, 635);
                    seed = new BigNumber(1, seedBytes);
                    byte[] nextSeed = BigNumberHelpers.f(seed.IU(BigNumber.ayb).Im(SEED_MODULUS));
                    byte[] seedHash = BufferHelpers.I(digest, seedBytes, 634, 530);
                    byte[] nextHash = BufferHelpers.I(digest, nextSeed, 516, 620);

                    // Mask the two hashes against each other using exclusive OR.
                    byte[] maskedGen = new byte[20];
                    for (int i = 0; i < maskedGen.Length; i++)
                        maskedGen[i] = (byte)(seedHash[i] ^ nextHash[i]);

                    // Set the top bit and ensure low-order bit is 1 to ensure odd integer.
                    maskedGen[0] |= 128;
                    maskedGen[19] |= 1;
                    Q = new BigNumber(1, maskedGen);
                } while (!Q.ta(20));

                int counter = 2;
                int n = (KeySizeValue - 1) / 160;
                int b = (KeySizeValue - 1) % 160;
                BigNumber W = null;

                // Ensure that we do not loop on P.
                certainty = 0;
                while (certainty < 4096)
                {
                    // Create a series of 160-bit numbers for the expansion of q.
                    for (int k = 0; k <= n; k++)
                    {
                        byte[] fRS = BigNumberHelpers.f(seed.IU(BigNumber.Iy((long)counter)).IU(BigNumber.Iy((long)k)).Im(SEED_MODULUS));
                        BigNumber V = new BigNumber(1, BufferHelpers.I(digest, fRS, 856, 816));

                        if (k == 0)
                        {
                            W = V;
                        }
                        else if (k == n)
                        {
                            W = W.IU(V.Im(TWO.Id(b)).IO(TWO.Id(k * 160)));
                        }
                        else
                        {
                            W = W.IU(V.IO(TWO.Id(k * 160)));
                        }
                    }

                    BigNumber candidate = W.IU(TWO.Id(KeySizeValue - 1));
                    // Calculate c as candidate mod 2Q.
                    BigNumber c = candidate.Im(TWO.IO(Q));
                    P = candidate.Ig(c.Ig(BigNumber.ayb));

                    if (P.tU(TWO.Id(KeySizeValue - 1)) >= 0 && P.ta(10))
                    {
                        done = true;
                        break;
                    }

                    counter = counter + n + 1;
                    certainty++;
                }
            }

            // Find a generator of the subgroup of order q.
            BigNumber h = TWO;
            BigNumber e = P.Ig(BigNumber.ayb).IS(Q);
            while (h.tU(P.Ig(BigNumber.ayb)) < 0)
            {
                G = h.e(e, P);
                if (G.tU(BigNumber.ayb) > 0)
                    break;
                h = h.IU(BigNumber.ayb);
            }

            X = new BigNumber(160, rng);
            while (X.tU(BigNumber.aya) > 0 && X.tU(Q) < 0)
                X = new BigNumber(160, rng);

            Y = G.e(X, P);
        }

        public override DSAParameters ExportParameters(bool includePrivate)
        {
            // Check to see if parameters have actually been generated.
            if (G == null) GenerateKey();

            DSAParameters d = new DSAParameters();
            {
                d.P = BigNumberHelpers.f(P);
                d.Q = BigNumberHelpers.f(Q);
                d.G = BigNumberHelpers.f(G);
                d.Y = BigNumberHelpers.f(Y);

                // Only include private exponent in parameters if specified.
                if (includePrivate) d.X = BigNumberHelpers.f(X);
            }
            return d;
        }

        public override void ImportParameters(DSAParameters parameters)
        {
            SV p = null, q = null;
            if (parameters.P == null || (p = new SV(1, parameters.P)).IU() == 0 ||
                parameters.Q == null || (q = new SV(1, parameters.Q)).IU() == 0 ||
                parameters.G == null ||
                (parameters.Y == null && parameters.X == null))
            {
                throw new CryptographicException("Specified DSA parameters are invalid.");
            }

            if (limited && !BigNumberHelpers.J(LegalKeySizesValue, p.Iy())) BigNumberHelpers.Bt(LegalKeySizesValue);
            P = p;
            Q = q;
            G = new SV(1, parameters.G);
            if (parameters.Y != null)
                Y = new SV(1, parameters.Y);
            else
                Y = null;
            if (parameters.X != null)
                X = new SV(1, parameters.X);
            else
                X = null;
        }

        public byte[] SignStream(StreamSource source)
        {
            return CreateSignature(ZalroRex.ProjectInstaller.B(digest, (System.IO.Stream)source, 737, 688));
        }

        public byte[] SignData(byte[] rgbData)
        {
            return SignRange(rgbData, 0, rgbData.Length);
        }

        public byte[] SignRange(byte[] data, int offset, int count)
        {
            return CreateSignature(HashHelpers.I(digest, data, offset, count, 690, 662));
        }

        public byte[] SignHash(byte[] rgbHash, string str)
        {
            if (rgbHash == null) throw new ArgumentNullException("rgbHash");
            if (str != null && !MiscHelpers.g(str, "SHA1", 894, 852) && !MiscHelpers.g(str, "1.3.14.3.2.26", 257, 299))
                throw new CryptographicException("DSA signatures require SHA1.");

            return CreateSignature(rgbHash);
        }

        public bool VerifyData(byte[] rgbData, byte[] rgbSignature)
        {
            return VerifySignature(BufferHelpers.I(digest, rgbData, 557, 581), rgbSignature);
        }

        public bool VerifyHash(byte[] rgbData, string str, byte[] rgbSignature)
        {
            if (rgbData == null) throw new ArgumentNullException("rgbHash");
            if (str != null && !MiscHelpers.g(str, "SHA1", 994, 968) && !MiscHelpers.g(str, "1.3.14.3.2.26", 1014, 988))
                throw new CryptographicException("DSA signatures require SHA1.");

            return VerifySignature(rgbData, rgbSignature);
        }

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            if (rgbHash == null) throw new ArgumentNullException("rgbHash");
            if (rgbSignature == null) throw new ArgumentNullException("rgbSignature");
            if (G == null) throw new CryptographicException("DSA parameters not set.");

            byte[] r = new byte[20]; BufferHelpers.U(rgbSignature, 0, r, 0, 20);
            byte[] s = new byte[20]; BufferHelpers.U(rgbSignature, 20, s, 0, 20);

            SV sigR = new SV(1, r);
            SV sigS = new SV(1, s);
            if (sigR.tU(BigNumber.aya) <= 0 || sigR.tU(Q) >= 0 || sigS.tU(BigNumber.aya) <= 0 || sigS.tU(Q) >= 0)
                return false;
            if (rgbHash.Length > Q.IK() / 8) Array.Resize(ref rgbHash, Q.IK() / 8);
            SV m = new SV(1, rgbHash);
            SV v = sigS.Ix(Q);

            SV u1 = m.IO(v).Im(Q);
            SV u2 = sigR.IO(v).Im(Q);
            SV u1p = G.e(u1, P);
            SV u2p = (Y ?? G.e(X, P)).e(u2, P);

            SV va = u1p.IO(u2p).Im(P).Im(Q);
            return DsaVerifier.B(va, sigR, 941, 943);
        }

        public override string KeyExchangeAlgorithm { get { return null; } }
        public override string SignatureAlgorithmUri { get { return "http://www.w3.org/2000/09/xmldsig#dsa-sha1"; } }

        ~DsaSignatureAlgorithm()
        {
            Dispose(false);
        }

        protected override void Dispose(bool b) { }

        static DsaSignatureAlgorithm()
        {
            TWO = BigNumber.Iy(2L);
            SEED_MODULUS = TWO.Id(160);
        }

        // Random source backed by a cryptographic generator, used for key material.
        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();

            protected override double Sample()
            {
                byte[] bytes = new byte[8];
                source.GetBytes(bytes);
                return (BitConverter.ToUInt64(bytes, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int maxValue)
            {
                return (int)(Sample() * maxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                return minValue + (int)(Sample() * ((long)maxValue - minValue));
            }

            public override void NextBytes(byte[] buffer)
            {
                source.GetBytes(buffer);
            }
        }
    }
}
