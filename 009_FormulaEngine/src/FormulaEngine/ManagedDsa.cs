/*
 * Implements DSA over big integers. Parameters and a key pair come either from ImportParameters or
 * from generation on the first ExportParameters call, and SignHash and VerifySignature throw while
 * g is unset. Generation draws a 160-bit q from a seed, searches for a p with q dividing p - 1,
 * derives g, then picks x and y = g^x mod p. Callers pass already hashed data; the hash field
 * serves only parameter generation.
 */
using System;
using System.Security.Cryptography;

namespace FormulaEngine
{
    internal sealed class ManagedDsa : DsaBase
    {
        public ManagedDsa()
            : this(false)
        {

        }
        /// <summary>
        /// Counts the p candidates tried for the current seed; the search abandons a seed after
        /// 4096 tries.
        /// </summary>
        private int counter = 0;
        private HashAlgorithm hash = new DefaultHashAlgorithm();
        private BigNumber p = null;
        private BigNumber q = null;
        private BigNumber g = null;
        private BigNumber y = null; // y = g^x mod p
        private BigNumber x = null; // x, private key
        private BigNumber seed = null;
        private bool strictKeySize = false;

        public ManagedDsa(bool strictKeySize)
            : base()
        {
            this.strictKeySize = strictKeySize;
            // Allows key sizes from 512 to 4096 bits in steps of 64, with 1024 used for generation
            // unless an import changes it.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 4096, 64) };
            KeySizeValue = 1024;
        }

        public override byte[] SignHash(byte[] rgbHash)
        {
            if (rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (g == null)
            {
                throw new CryptographicException("DSA parameters not set.");
            }
            if (this.x == null)
            {
                throw new CryptographicException("Cannot sign without a private key.");
            }

            BigNumber Q;
            // With a 160-bit q this is 20, so a signature is 40 bytes, r followed by s.
            int sLength = q.wU() / 8;

            while (true)
            {
                byte[] qbuff = CryptoHelper.GenerateRandomBytes(sLength);
                // The random k is redrawn until it lies strictly between zero and q before the
                // byte-by-byte clamp.
                while (new BigNumber(1, qbuff).wf() == 0 || new BigNumber(1, qbuff).wH(q) >= 0)
                {
                    qbuff = CryptoHelper.GenerateRandomBytes(sLength);
                }
                int index = 0;
                byte[] qBytes = q.wM();

                while (index < sLength && qbuff[index] >= qBytes[index])
                {
                    if (qBytes[index] == 0)
                    {
                        qbuff[index++] = 0;
                    }
                    else
                    {
                        qbuff[index] = (byte)(qBytes[index] - 1);
                        break;
                    }
                }
                Q = new BigNumber(1, qbuff);

                // The hash is cut to q's byte length; for example, a 32-byte hash keeps its first
                // 20 bytes against a 160-bit q.
                if (rgbHash.Length > q.wU() / 8) Array.Resize(ref rgbHash, q.wU() / 8);
                BigNumber M = new BigNumber(1, rgbHash);
                BigNumber r = g.fk(Q, p).fL(q);                   // r = g^k mod p mod q
                BigNumber temp2 = M.fV(this.x.fx(r));             // M + x * r -> temp2
                BigNumber s = Q.fc(q).fx(temp2).fL(q);            // s = (k^-1 * (M + x * r)) mod q
                byte[] rbytes = CryptoHelper.ToUnsignedBytes(r);
                byte[] sbytes = CryptoHelper.ToUnsignedBytes(s);

                // Any other length would break the fixed r-then-s layout, so the whole signature
                // is redrawn with a new k.
                if (rbytes.Length == sLength && sbytes.Length == sLength)
                {
                    byte[] rawSignature = new byte[rbytes.Length + sbytes.Length];
                    Array.Copy(rbytes, 0, rawSignature, 0, rbytes.Length);
                    Array.Copy(sbytes, 0, rawSignature, rbytes.Length, sbytes.Length);
                    return rawSignature;
                }
            }
        }

        private void GenerateParameters()
        {
            bool fLegal = false;
            while (!fLegal)
            {
                while (true)
                {
                    byte[] seedBytes = CryptoHelper.GenerateRandomBytes(20);   // 160-bit seed
                    this.seed = new BigNumber(1, seedBytes);

                    // This hashes seed + 1 mod 2^160; XORing its hash with the seed's hash gives
                    // the 20 bytes of W.
                    byte[] nextBytes = CryptoHelper.ToUnsignedBytes(this.seed.fV(BigNumber.djj).fL(twoPow160));
                    byte[] seedHash = hash.ComputeHash(seedBytes);
                    byte[] nextHash = hash.ComputeHash(nextBytes);
                    byte[] W = new byte[20];

                    for (int i = 0; i < W.Length; i++)
                    {
                        W[i] = (byte)(seedHash[i] ^ nextHash[i]);
                    }

                    W[0] |= 0x80;                      // to ensure that the MSB is set
                    W[19] |= 0x01;                     // to ensure that LSB is set

                    q = new BigNumber(1, W);

                    if (q.wI(20 /*no of iterations, recommended by the standard*/))
                    {
                        break;
                    }
                }
                // With the default 1024 bits, b = 1023 / 160 = 6 and r = 1023 % 160 = 63, so each
                // candidate X uses seven hash outputs and n steps by 7.
                int n = 2;
                int b = (KeySizeValue - 1) / 160;
                int r = (KeySizeValue - 1) % 160;
                BigNumber X = null;
                counter = 0;
                while (counter < 4096)
                {
                    for (int j = 0; j <= b; j++)
                    {
                        // Vj is the hash of seed + n + j mod 2^160.
                        byte[] gj_sum_n_bytes = CryptoHelper.ToUnsignedBytes(this.seed.fV(BigNumber.fD(n)).fV(BigNumber.fD(j)).fL(twoPow160));
                        BigNumber Vj = new BigNumber(1, hash.ComputeHash(gj_sum_n_bytes));
                        if (j == 0)
                        {
                            X = Vj;
                        }
                        else if (j == b)
                        {
                            // The top word is cut to r bits so that X stays below 2^(L-1); for L =
                            // 1024, V6 mod 2^63 lands at bit 960.
                            X = X.fV(Vj.fL(two.fB(r)).fx(two.fB(j * 160)));
                        }
                        else
                        {
                            X = X.fV(Vj.fx(two.fB(j * 160)));
                        }
                    }
                    // Adding 2^(L-1) gives Y exactly L bits, and subtracting (Y mod 2q) - 1 makes
                    // p ≡ 1 mod 2q, so q divides p - 1.
                    BigNumber Y = X.fV(two.fB(KeySizeValue - 1));
                    BigNumber C = Y.fL(two.fx(q));
                    this.p = Y.fj(C.fj(BigNumber.djj));

                    // The subtraction can drop p below 2^(L-1), so such candidates are rejected
                    // along with those that fail the primality check.
                    if (this.p.wH(two.fB(KeySizeValue - 1)) >= 0 && this.p.wI(10))
                    {
                        fLegal = true;
                        break;
                    }

                    // After 4096 failed counters the loop exits with fLegal still false, and a
                    // fresh seed and q are drawn.
                    n = n + b + 1;
                    counter++;
                }
            }
            BigNumber E = two;
            // F = (p - 1) / q. E^F mod p is tried for E = 2, 3, ... until it exceeds 1, and that
            // value becomes g.
            BigNumber F = this.p.fj(BigNumber.djj).fr(q);

            while (E.wH(this.p.fj(BigNumber.djj)) < 0)
            {
                g = E.fk(F, this.p);

                if (g.wH(BigNumber.djj) > 0)
                {
                    break;
                }
                else
                {
                    E = E.fV(BigNumber.djj);
                }
            }

            // x comes from 20 random bytes, redrawn until it lies inside the range bounded above
            // by q.
            this.x = new BigNumber(1, CryptoHelper.GenerateRandomBytes(20));
            while (this.x.wH(BigNumber.dji) <= 0 || this.x.wH(q) >= 0)
            {
                this.x = new BigNumber(1, CryptoHelper.GenerateRandomBytes(20));
            }
            y = g.fk(this.x, this.p);
        }

        public override DSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (g == null)
            {
                // When nothing was imported, parameters and keys are generated here on first
                // export, which can take many primality tests.
                this.GenerateParameters();
            }
            DSAParameters parameters = new DSAParameters();

            parameters.P = CryptoHelper.ToUnsignedBytes(this.p);
            parameters.Q = CryptoHelper.ToUnsignedBytes(q);
            parameters.G = CryptoHelper.ToUnsignedBytes(g);
            parameters.Y = CryptoHelper.ToUnsignedBytes(y);
            if (includePrivateParameters)
            {
                parameters.X = CryptoHelper.ToUnsignedBytes(this.x);

            }
            return parameters;
        }

        public override void ImportParameters(DSAParameters parameters)
        {
            BigNumber P = null;
            BigNumber Q = null;
            // P and Q must be present and nonzero, G must be present, and at least one of Y or X
            // must be given.
            if (!(parameters.P != null && (P = new BigNumber(1, parameters.P)).wf() != 0 && parameters.Q != null && (Q = new BigNumber(1, parameters.Q)).wf() != 0 && parameters.G != null && (parameters.Y != null || parameters.X != null)))
            {
                throw new CryptographicException("Specified DSA parameters are invalid.");
            }
            if (strictKeySize && !CryptoHelper.IsValidKeySize(LegalKeySizesValue, P.wU()))
            {
                CryptoHelper.ValidateKeySizes(LegalKeySizesValue);
            }
            // The key size follows P's bit length, so a 1024-bit P sets it to 1024.
            KeySizeValue = P.wU();
            this.p = P;
            q = Q;
            g = new BigNumber(1, parameters.G);
            // Clearing whichever key part is absent drops any value left from an earlier
            // generation or import.
            if (parameters.Y != null)
            {
                y = new BigNumber(1, parameters.Y);
            }
            else
            {
                y = null;
            }
            if (parameters.X != null)
            {
                this.x = new BigNumber(1, parameters.X);
            }
            else
            {
                this.x = null;
            }
        }

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            if (rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }
            if (rgbSignature == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }
            if (g == null)
            {
                throw new CryptographicException("DSA parameters not set.");
            }
            byte[] rbuff = new byte[rgbHash.Length];
            Array.Copy(rgbSignature, 0, rbuff, 0, rgbHash.Length);

            byte[] sbuff = new byte[rgbSignature.Length - rgbHash.Length];
            Array.Copy(rgbSignature, rgbHash.Length, sbuff, 0, rgbSignature.Length - rgbHash.Length);

            BigNumber r = new BigNumber(1, rbuff);
            BigNumber s = new BigNumber(1, sbuff);
            // r and s must each lie strictly between 0 and q; anything else makes verification
            // return false instead of throwing.
            if (r.wf() <= 0 || r.wH(this.q) >= 0 || s.wf() <= 0 || s.wH(this.q) >= 0)
            {
                return false;
            }

            if (rgbHash.Length > this.q.wU() / 8) Array.Resize(ref rgbHash, this.q.wU() / 8);
            BigNumber h = new BigNumber(1, rgbHash);
            // w = s^-1 mod q, u1 = h·w mod q and u2 = r·w mod q; the signature holds when (g^u1 ·
            // y^u2 mod p) mod q equals r.
            BigNumber w = s.fc(this.q); //s^-1 mod q
            BigNumber U1 = h.fx(w).fL(this.q);
            BigNumber U2 = r.fx(w).fL(this.q);
            BigNumber v1 = this.g.fk(U1, p);
            // When only X was imported, y is recomputed as g^x mod p.
            BigNumber v2 = (this.y ?? g.fk(this.x, this.p)).fk(U2, p);
            BigNumber v = v1.fx(v2).fL(this.p).fL(this.q);
            bool bRes = v.Equals(r);
            return bRes;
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
            get
            {
                return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
            }
        }

        ~ManagedDsa()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
        }

        private static BigNumber two = BigNumber.fD(2);
        /// <summary>
        /// twoPow160 reads two during static initialization, which runs in textual order, so two
        /// must stay declared above it.
        /// </summary>
        private static BigNumber twoPow160 = two.fB(160);
    }
}
