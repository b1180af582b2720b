namespace shared30c
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using MelmeTro;

    ///*************************************************************************
    /// <summary>
    /// Managed implementation of the DSA signature algorithm. This class cannot
    /// be inherited.
    /// </summary>
    ///
    /// <remarks>
    /// This DSA implementation supports the following key sizes: 512, 576,
    /// 640, 704, 768, 832, 896, 960, 1024. The default key size is 1024 bits.
    /// Only SHA1 hashes are accepted.
    /// </remarks>
    ///*************************************************************************
    internal sealed class DsaSignatureProvider : DsaBase
    {
        /// <summary>
        /// Stores the counter used when iterating for generating '<i>p</i>'.
        /// </summary>
        private int _counter;

        /// <summary>Stores the context used to compute the digests.</summary>
        private ProfileContext _hashContext;

        /// <summary>Stores the prime '<i>p</i>'.</summary>
        private BigNumber _p;

        /// <summary>Stores the prime '<i>q</i>'.</summary>
        private BigNumber _q;

        /// <summary>Stores the domain parameter '<i>g</i>'.</summary>
        private BigNumber _g;

        /// <summary>Stores the public key '<i>y</i>'.</summary>
        private BigNumber _y;

        /// <summary>Stores the private key '<i>x</i>'.</summary>
        private BigNumber _x;

        /// <summary>Stores the seed used to generate '<i>q</i>' and '<i>p</i>'.</summary>
        private BigNumber _seed;

        /// <summary>
        /// Stores whether imported parameters must match a legal key size.
        /// </summary>
        private bool _restrictKeySizes;


        //*********************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="DsaSignatureProvider"/>
        /// class without key size restriction on import.
        /// </summary>
        //*********************************************************************

        public DsaSignatureProvider()
            : this(false)
        {
        }


        //*********************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="DsaSignatureProvider"/>
        /// class.
        /// </summary>
        ///
        /// <param name="keyLengthRestricted">
        /// If <c>true</c>, imported parameters must match a legal key size.
        /// </param>
        //*********************************************************************

        public DsaSignatureProvider(bool keyLengthRestricted)
        {
            _counter = 0;
            _hashContext = new ProfileContext();
            _p = null;
            _q = null;
            _g = null;
            _y = null;
            _x = null;
            _seed = null;
            _restrictKeySizes = false;

            _restrictKeySizes = keyLengthRestricted;

            // Legal sizes run from 512 to 1024 bits in steps of 64, which gives the nine sizes
            // listed in the class remarks.
            this.LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 1024, 64) };
            // GenerateKey uses this size when a key is exported before any import.
            this.KeySizeValue = 1024;
        }


        //*********************************************************************
        /// <summary>
        /// Creates the <i>DSA</i> signature of the specified hash value.
        /// </summary>
        ///
        /// <param name="rgbHash">The hash value to sign.</param>
        ///
        /// <returns>The signature, '<i>r</i>' followed by '<i>s</i>'.</returns>
        //*********************************************************************

        public override byte[] SignHash(byte[] rgbHash)
        {
            if(rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }

            if(_g == null)
            {
                throw new CryptographicException("DSA parameters not set.");
            }

            if(_x == null)
            {
                throw new CryptographicException("Cannot sign without a private key.");
            }

            int length = _q.OV() / 8;
            BigNumber k;

            // Pick the nonce in the range (0, q).
            do
            {
                // Drawn values outside the range are discarded and redrawn, not reduced.
                k = new BigNumber(1, ByteConverter.x(length));
            }
            while(k.Uc(BigNumber.bom) <= 0 || k.Uc(_q) >= 0);

            // A hash longer than _q.OV() / 8 bytes keeps only its leading bytes; for example, 32
            // bytes cut to 20 keeps the first 20. Array.Resize assigns a new array to the local
            // parameter, so the caller's array is unchanged.
            if (rgbHash.Length > _q.OV() / 8) Array.Resize(ref rgbHash, _q.OV() / 8);
            BigNumber h = new BigNumber(1, rgbHash);
            BigNumber r = _g.Wa(k, _p).OF(_q);
            BigNumber kInverse = k.OZ(_q);
            BigNumber sum = h.Oc(_x.Oh(r));
            BigNumber s = kInverse.Oh(sum).OF(_q);

            // VerifySignature accepts only 40 bytes split 20 and 20, so a signature round-trips
            // only when each part encodes to exactly 20 bytes.
            byte[] rBytes = ByteConverter.D(r);
            byte[] sBytes = ByteConverter.D(s);
            byte[] signature = new byte[rBytes.Length + sBytes.Length];
            ByteArrayOps.a(rBytes, 0, signature, 0, rBytes.Length);
            ByteArrayOps.a(sBytes, 0, signature, rBytes.Length, sBytes.Length);

            return signature;
        }


        //*********************************************************************
        /// <summary>
        /// Generates a new set of domain parameters and a new key pair of the
        /// current key size.
        /// </summary>
        //*********************************************************************

        private void GenerateKey()
        {
            // CryptoRandom draws from RandomNumberGenerator. It supplies both the 20-byte seed and
            // the private key.
            Random random = new CryptoRandom();
            byte[] seed = new byte[20];
            bool found = false;

            do
            {
                // Find the prime q from a random seed.
                do
                {
                    MelmeTro.BeldeVio.VerifyMelmeTro.U(random, seed, 532, 559);

                    _seed = new BigNumber(1, seed);

                    // The q candidate hashes two inputs: the seed itself and a second value
                    // derived from it with TwoPow160.
                    byte[] nextSeed = ByteConverter.D(_seed.Oc(BigNumber.bon).OF(TwoPow160));
                    byte[] first = MelmeTro.BeldeVio.GetProfile.O(_hashContext, seed, 552, 587);
                    byte[] second = MelmeTro.BeldeVio.GetProfile.O(_hashContext, nextSeed, 995, 896);

                    byte[] u = new byte[20];

                    for(int i = 0; i < u.Length; i++)
                    {
                        // The two digests are combined by XOR into one 20-byte value.
                        u[i] = (byte)(first[i] ^ second[i]);
                    }

                    // Forces the highest bit of the first byte and the lowest bit of the last
                    // byte. Read big-endian, the candidate is odd and spans the full 160 bits.
                    u[0] |= 0x80;
                    u[19] |= 0x01;

                    _q = new BigNumber(1, u);
                }
                while(!_q.Un(20));

                // Search for the prime p.
                int offset = 2;
                // This splits KeySizeValue - 1 bits into 160-bit blocks. For 1024 bits, n = 1023 /
                // 160 = 6 and b = 1023 % 160 = 63, giving seven hashed blocks.
                int n = (KeySizeValue - 1) / 160;
                int b = (KeySizeValue - 1) % 160;
                BigNumber w = null;

                // At most 4096 counter values are tried for each q. If none yields p, found stays
                // false and the outer loop draws a new seed and q.
                for(_counter = 0; _counter < 4096; _counter++)
                {
                    for(int k = 0; k <= n; k++)
                    {
                        // Each block hashes a distinct input built from seed, offset and k, and is
                        // placed k * 160 bits up. Only the last block (k == n) also uses b.
                        byte[] input = ByteConverter.D(_seed.Oc(BigNumber.Oj((long)offset)).Oc(BigNumber.Oj((long)k)).OF(TwoPow160));
                        BigNumber v = new BigNumber(1, MelmeTro.BeldeVio.GetProfile.O(_hashContext, input, 230, 133));

                        if(k == 0)
                        {
                            w = v;
                        }
                        else if(k == n)
                        {
                            w = w.Oc(v.OF(Two.OM(b)).Oh(Two.OM(k * 160)));
                        }
                        else
                        {
                            w = w.Oc(v.Oh(Two.OM(k * 160)));
                        }
                    }

                    BigNumber candidate = w.Oc(Two.OM(KeySizeValue - 1));
                    BigNumber c = candidate.OF(Two.Oh(_q));
                    _p = candidate.OP(c.OP(BigNumber.bon));

                    if(_p.Uc(Two.OM(KeySizeValue - 1)) >= 0 && _p.Un(10))
                    {
                        found = true;
                        break;
                    }

                    // Offsets never repeat across counter values: with n = 6 they go 2, 9, 16, and
                    // so on.
                    offset = offset + n + 1;
                }
            }
            while(!found);

            // Find the generator g.
            BigNumber h = Two;
            // e is computed once from p and q; only h changes between tries.
            BigNumber e = _p.OP(BigNumber.bon).OE(_q);

            while(h.Uc(_p.OP(BigNumber.bon)) < 0)
            {
                _g = h.Wa(e, _p);

                if(_g.Uc(BigNumber.bon) > 0)
                {
                    break;
                }

                // h goes up by BigNumber.bon per try, starting from Two, until _g passes the
                // check.
                h = h.Oc(BigNumber.bon);
            }

            // Pick the private key in the range (0, q).
            do
            {
                _x = new BigNumber(160, random);
            }
            while(_x.Uc(BigNumber.bom) <= 0 || _x.Uc(_q) >= 0);

            // y is derived from g and x, so it must follow both of them. After this, every field
            // tested as "_g != null" elsewhere is set.
            _y = _g.Wa(_x, _p);
        }


        //*********************************************************************
        /// <summary>
        /// Returns the domain parameters and keys.
        /// </summary>
        ///
        /// <param name="includePrivateParameters">
        /// Set to <c>true</c> to include the private key; otherwise, do not
        /// include it.
        /// </param>
        ///
        /// <remarks>
        /// If the key object has not yet been initialized, this method will
        /// generate a new key pair.
        /// </remarks>
        //*********************************************************************

        public override DSAParameters ExportParameters(bool includePrivateParameters)
        {
            // Check that the key has been initialized.

            if(_g == null)
            {
                // Only the first export of an uninitialized instance generates. Later exports
                // return the same key pair.
                GenerateKey();
            }

            // Generate the return structure.

            DSAParameters parameters = new DSAParameters();

            parameters.P = ByteConverter.D(_p);
            parameters.Q = ByteConverter.D(_q);
            parameters.G = ByteConverter.D(_g);
            parameters.Y = ByteConverter.D(_y);

            // X is filled only on request; otherwise it stays null in the returned structure.
            if(includePrivateParameters)
            {
                parameters.X = ByteConverter.D(_x);
            }

            return parameters;
        }


        //*********************************************************************
        /// <summary>
        /// Imports the domain parameters and keys.
        /// </summary>
        ///
        /// <param name="parameters">The parameters to import.</param>
        ///
        /// <exception cref="CryptographicException">
        /// Thrown when the parameter set is invalid.
        /// </exception>
        //*********************************************************************

        public override void ImportParameters(DSAParameters parameters)
        {
            BigNumber p = null;
            BigNumber q = null;

            // p and q are assigned inside the condition, so short-circuit evaluation leaves them
            // null once an earlier check fails. G and at least one of Y or X must also be present.
            bool valid = parameters.P != null && (p = new BigNumber(1, parameters.P)).OG() != 0 &&
                 parameters.Q != null && (q = new BigNumber(1, parameters.Q)).OG() != 0 &&
                 parameters.G != null &&
                 (parameters.Y != null || parameters.X != null);

            if(!valid)
            {
                throw new CryptographicException("Specified DSA parameters are invalid.");
            }

            // The size check applies only when the instance was built with keyLengthRestricted
            // set; otherwise any size of P is accepted.
            if(_restrictKeySizes && !ByteConverter.n(LegalKeySizesValue, p.Ot()))
            {
                ByteConverter.WU(LegalKeySizesValue);
            }

            // Fields are assigned only after the presence checks, so an import rejected by them
            // leaves the previous key in place.
            _p = p;
            _q = q;
            _g = new BigNumber(1, parameters.G);

            // A missing Y or X clears that field, so values from a previous key never mix with the
            // imported set.
            if(parameters.Y != null)
            {
                _y = new BigNumber(1, parameters.Y);
            }
            else
            {
                _y = null;
            }

            if(parameters.X != null)
            {
                _x = new BigNumber(1, parameters.X);
            }
            else
            {
                _x = null;
            }
        }


        //*********************************************************************
        /// <summary>
        /// Hashes the data of the specified channel and signs the hash.
        /// </summary>
        //*********************************************************************

        public byte[] SignStream(IByteChannel channel)
        {
            // The channel is cast to Stream; a channel that is not a Stream throws
            // InvalidCastException.
            return SignHash(MelmeTro.FeedOps.Concat.O(_hashContext, (Stream)channel, 823, 780));
        }


        //*********************************************************************
        /// <summary>
        /// Hashes the specified data and signs the hash.
        /// </summary>
        //*********************************************************************

        public byte[] SignBytes(byte[] buffer)
        {
            // A null buffer throws NullReferenceException here, because buffer.Length is read
            // before anything else.
            return SignSegment(buffer, 0, buffer.Length);
        }


        //*********************************************************************
        /// <summary>
        /// Hashes a segment of the specified data and signs the hash.
        /// </summary>
        ///
        /// <param name="buffer">The data.</param>
        /// <param name="offset">Starting position of data within the array.</param>
        /// <param name="count">Number of bytes to use.</param>
        //*********************************************************************

        public byte[] SignSegment(byte[] buffer, int offset, int count)
        {
            return SignHash(ByteRangeReader.W(_hashContext, buffer, offset, count, 75, 58));
        }


        //*********************************************************************
        /// <summary>
        /// Signs a hash value created with the specified hash algorithm.
        /// </summary>
        ///
        /// <exception cref="CryptographicException">
        /// Thrown when the hash algorithm is neither SHA1 nor its OID.
        /// </exception>
        //*********************************************************************

        public byte[] SignHashChecked(byte[] rgbHash, string str)
        {
            if(rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }

            // Only accept SHA1 (and its OID) as hash algorithms.

            if((str != null) && !AlgorithmNames.t(str, "SHA1", 484, 464) && !AlgorithmNames.t(str, "1.3.14.3.2.26", 895, 843))
            {
                throw new CryptographicException("DSA signatures require SHA1.");
            }

            // A null algorithm name passes the check, and the hash is signed as given.
            return SignHash(rgbHash);
        }


        //*********************************************************************
        /// <summary>
        /// Hashes the specified data and verifies the signature against the
        /// hash.
        /// </summary>
        //*********************************************************************

        public bool VerifyData(byte[] buffer, byte[] rgbSignature)
        {
            // Hashes with the same context that SignSegment and SignStream use.
            return VerifySignature(MelmeTro.BeldeVio.GetProfile.O(_hashContext, buffer, 345, 314), rgbSignature);
        }


        //*********************************************************************
        /// <summary>
        /// Verifies a signature against a hash created with the specified hash
        /// algorithm.
        /// </summary>
        ///
        /// <exception cref="CryptographicException">
        /// Thrown when the hash algorithm is neither SHA1 nor its OID.
        /// </exception>
        //*********************************************************************

        public bool VerifyHashChecked(byte[] rgbHash, string str, byte[] rgbSignature)
        {
            if(rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }

            // Only accept SHA1 (and its OID) as hash algorithms.

            if((str != null) && !AlgorithmNames.t(str, "SHA1", 218, 238) && !AlgorithmNames.t(str, "1.3.14.3.2.26", 678, 658))
            {
                throw new CryptographicException("DSA signatures require SHA1.");
            }

            // As with signing, a null algorithm name skips the check.
            return VerifySignature(rgbHash, rgbSignature);
        }


        //*********************************************************************
        /// <summary>
        /// Verifies a signature against a hash.
        /// </summary>
        ///
        /// <returns>
        /// Returns <c>true</c> if the signature is valid for the hash;
        /// otherwise, <c>false</c>.
        /// </returns>
        //*********************************************************************

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            if(rgbHash == null)
            {
                throw new ArgumentNullException("rgbHash");
            }

            if(rgbSignature == null)
            {
                throw new ArgumentNullException("rgbSignature");
            }

            // Check that the key has been initialized.
            if(_g == null)
            {
                throw new CryptographicException("DSA parameters not set.");
            }

            // A wrong length returns false rather than throwing; only a null signature throws.
            if(rgbSignature.Length != 40)
            {
                return false;
            }

            byte[] rBytes = new byte[20];
            ByteArrayOps.a(rgbSignature, 0, rBytes, 0, 20);

            byte[] sBytes = new byte[20];
            ByteArrayOps.a(rgbSignature, 20, sBytes, 0, 20);

            BigNumber r = new BigNumber(1, rBytes);
            BigNumber s = new BigNumber(1, sBytes);
            // Same truncation as SignHash, so signing and verifying work on the same value.
            if (rgbHash.Length > _q.OV() / 8) Array.Resize(ref rgbHash, _q.OV() / 8);
            BigNumber h = new BigNumber(1, rgbHash);

            // Both signature components must lie in the range (0, q).
            if(r.Uc(BigNumber.bom) <= 0 || r.Uc(_q) >= 0 ||
               s.Uc(BigNumber.bom) <= 0 || s.Uc(_q) >= 0)
            {
                return false;
            }

            BigNumber w = s.OZ(_q);
            BigNumber u1 = h.Oh(w).OF(_q);
            BigNumber u2 = r.Oh(w).OF(_q);

            BigNumber v1 = _g.Wa(u1, _p);
            // When only X was imported, the public value is recomputed from _x on every call.
            // ImportParameters guarantees at least one of the two is set.
            BigNumber v2 = (_y ?? _g.Wa(_x, _p)).Wa(u2, _p);
            BigNumber v = v1.Oh(v2).OF(_p).OF(_q);

            return MelmeTro.RSBLinkButton.L(v, r, 653, 653);
        }


        //*********************************************************************
        /// <summary>
        /// Gets the name of the algorithm; always <c>null</c>.
        /// </summary>
        //*********************************************************************

        public override string HashAlgorithmName
        {
            get
            {
                string name = null;

                return name;
            }
        }


        //*********************************************************************
        /// <summary>
        /// Gets the URI of the signature algorithm.
        /// </summary>
        //*********************************************************************

        public override string SignatureAlgorithmUri
        {
            get
            {
                string uri = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";

                return uri;
            }
        }


        //*********************************************************************
        /// <summary>
        /// Finalizes an instance of the <see cref="DsaSignatureProvider"/> class.
        /// </summary>
        //*********************************************************************

        ~DsaSignatureProvider()
        {
            // Dispose releases nothing in this class, so finalization has no further effect.
            Dispose(false);
        }


        protected override void Dispose(bool disposing)
        {
        }


        //*********************************************************************
        /// <summary>
        /// Random source backed by a cryptographic generator.
        /// </summary>
        //*********************************************************************

        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator _generator = RandomNumberGenerator.Create();

            protected override double Sample()
            {
                byte[] buffer = new byte[8];
                _generator.GetBytes(buffer);
                // The top 53 bits divided by 2^53 give a double in [0, 1). The largest value is
                // (2^53 - 1) / 2^53, and every value is exactly representable.
                return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
            }

            public override int Next()
            {
                // Because Sample is below 1, the result lies in [0, int.MaxValue).
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                // Equal bounds are allowed and return minValue.
                if(minValue > maxValue)
                {
                    throw new ArgumentOutOfRangeException("minValue");
                }

                // The long arithmetic keeps wide ranges from overflowing; Next(int.MinValue,
                // int.MaxValue) spans 2^32 - 1. The result lies in [minValue, maxValue).
                return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
            }

            public override void NextBytes(byte[] buffer)
            {
                // Bypasses Sample and fills the whole buffer straight from the generator.
                _generator.GetBytes(buffer);
            }
        }


        private static readonly BigNumber Two = BigNumber.Oj(2L);
        /// <summary>
        /// Static initializers run in textual order, so Two must stay declared above TwoPow160,
        /// which is built from it.
        /// </summary>
        private static readonly BigNumber TwoPow160 = Two.OM(160);
    }
}
