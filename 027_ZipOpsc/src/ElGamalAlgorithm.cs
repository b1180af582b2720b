/*
 * Implements ElGamal public-key encryption over big integers, together with an HMAC base class
 * that several hash-specific subclasses share. The ElGamal key is the prime, the generator held in
 * m_key.node, and the public and private values. ImportParameters fills them, or ExportParameters
 * generates them on first use. EncryptBlock pads a message into a block as wide as the modulus and
 * returns the pair (g^r, m·y^r) mod p, and ElGamalDecrypt reverses this and strips the padding.
 * KeyedHmacBase must size its blocks, create its two hash objects and derive its padded keys in
 * that order. After that, HashCore buffers input through the inner hash and HashFinal runs the
 * outer hash over the inner digest.
 */
using FenreNix;
using NO = FenreNix.BigIntegerWrapper;
using System;
using System.Text;
using System.Security.Cryptography;

namespace ZipOpsc
{    
    /// <summary>
    /// ElGamal engine whose key parts live in the prime, publicValue and privateValue members and
    /// in m_key.node, which always holds the generator.
    /// </summary>
    internal sealed class ElGamalAlgorithm : EncodingGuard
    {
        /// <summary>
        /// Only consulted by ImportParameters, where it turns on the legal key size check.
        /// </summary>
        private bool m_fOAEP;
        /// <summary>
        /// Its node member carries the generator: ExportParameters writes it out as Generator and
        /// ImportParameters reads it from Generator.
        /// </summary>
        private MatchEnumerator.Holder m_key;

         public ElGamalAlgorithm() : this(false) { }
 
        /// <summary>
        /// All key parts start null, so encryption and decryption throw until parameters are
        /// imported or generated.
        /// </summary>
        public ElGamalAlgorithm(bool fOAEP)
        {
            m_key = new MatchEnumerator.Holder();
            prime = null;
            m_key.node = null;
            publicValue = null;
            privateValue = null;
            m_fOAEP = false;
            m_fOAEP = fOAEP;
            LegalKeySizesValue = new KeySizes[1];
            // Legal sizes run from 512 to 4096 bits in steps of 64, and 1024 is the default used
            // when a key is generated.
            LegalKeySizesValue[0] = new KeySizes(512, 4096, 64);
            KeySizeValue = 1024;
        }

        public override byte[] DecryptKeyExchange(byte[][] rgb)
        {
            return ElGamalDecrypt(rgb);
        }

        public override byte[][] EncryptKeyExchange(byte[] rgb)
        {
            return EncryptBlock(rgb);
        }

        /// <summary>
        /// With no generator set, a new key is generated in quick mode first, so exporting never
        /// yields null prime or public value.
        /// </summary>
        public override ElGamalParameters ExportParameters(bool fIncludePrivateParameters)
        {
            if (m_key.node == null) GenerateNewElGamalKey(true);

            ElGamalParameters e = new ElGamalParameters();
            e.Prime = FenreNix.CryptoHelper.ToUnsignedByteArray(prime);
            e.Generator = FenreNix.CryptoHelper.ToUnsignedByteArray(m_key.node);
            e.PublicValue = FenreNix.CryptoHelper.ToUnsignedByteArray(publicValue);

            if (fIncludePrivateParameters) {
                e.PrivateValue = FenreNix.CryptoHelper.ToUnsignedByteArray(privateValue);
            }

            return e;
        }

        /// <summary>
        /// A prime is required and must be nonzero in its low int, and the generator and public
        /// value must be present. The private value is optional, and leaving it out clears any
        /// private value held before, which makes the instance encrypt-only.
        /// </summary>
        public override void ImportParameters(ElGamalParameters parameters)
        {
            NO p = null;
            bool valid = false;
            if (parameters.Prime != null) {
                p = new NO(1, parameters.Prime);
                valid = p.IntValue() != 0 && parameters.Generator != null && parameters.PublicValue != null;
            }
            if (!valid)
                throw new CryptographicException("Specified ElGamal parameters are invalid.");
            // The bit length is checked against 512–4096 in steps of 64 only when the flag from
            // the constructor is set. Otherwise any bit length is accepted and becomes
            // KeySizeValue.
            if (m_fOAEP && !FenreNix.CryptoHelper.IsLegalKeySize(LegalKeySizesValue, p.GetBitLength()))
                FenreNix.CryptoHelper.ThrowInvalidKeySize(LegalKeySizesValue);
            KeySizeValue = p.GetBitLength();
            prime = p;
            m_key.node = new NO(1, parameters.Generator);
            if (parameters.PublicValue != null)
                publicValue = new NO(1, parameters.PublicValue);
            if (parameters.PrivateValue != null)
                privateValue = new NO(1, parameters.PrivateValue);
            else
                privateValue = null;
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
                object l = "http://www.w3.org/2000/09/xmldsig#elgamal";
                return (object)(l) as string;
            }
        }

        // IDisposable
        ~ElGamalAlgorithm()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        override protected void Dispose(bool disposing)
        {
        }

        // ElGamal decryption transformation.
        private byte[] ElGamalDecrypt(byte[][] rgb)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            // Perform some sanity checks so that we don't waste our time on data that could not have been encrypted by ElGamal.
            if (rgb.Length != 2)
                throw new CryptographicException("Invlid ElGamal data.");
            if (m_key.node == null)
                throw new CryptographicException("ElGamal parameters not set.");
            if (privateValue == null)
                throw new CryptographicException("Cannot decrypt without a private key.");
            // Modulus width in bytes, rounded up: a 1024-bit prime gives (1024+7)/8 = 128.
            int cbModulus = (prime.GetBitLength() + 7) / 8;
            NO c1 = new NO(1, rgb[0]);
            NO c2 = new NO(1, rgb[1]);
            // For a prime p, c1^(p-1-x) equals the inverse of c1^x mod p, so multiplying by c2
            // recovers the padded block without a separate modular inverse.
            NO product = c1.ModPow(prime.Subtract(NO.One).Subtract(privateValue), prime);
            product = product.Multiply(c2).Mod(prime);
            Object plainText = product.ToByteArray();
            if (((byte[])plainText).Length > cbModulus)
                throw new CryptographicException("Invalid cipher text length.");
            // The block's leading byte must be at most 2, and padding is then scanned from index
            // 1.
            if (((byte[])plainText)[0] > 2) {
                Object o = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
                throw new CryptographicException((object)(o) as string);
            }

            // Pull off the header and then process the message correctly
            long lDelimit = 1;
            // Finds the first zero byte after index 1. It separates the nonzero padding from the
            // message.
            while ((lDelimit < ((byte[])plainText).Length) && (((byte[])plainText)[(int)lDelimit] != (byte)0))
                lDelimit++;
            // Bytes 1 to lDelimit-1 are padding, so lDelimit < 9 means fewer than 8 padding bytes.
            if (lDelimit < 9)
                throw new CryptographicException("Inadequate amount of padding in encrypted message.");
            if (lDelimit == ((byte[])plainText).Length)
                throw new CryptographicException("No delimiter between padding and encrypted data found.");
            // The message is everything after the delimiter: for a 128-byte block with the zero at
            // index 10, that is 128-10-1 = 117 bytes.
            Object rgbDecrypted = new byte[((byte[])plainText).Length-lDelimit-1];
            Array.Copy((byte[])plainText,lDelimit+1,(byte[])rgbDecrypted,0,((byte[])rgbDecrypted).Length);
            Object text = (byte[])rgbDecrypted;
            return (object)(text) as byte[];
        }
        //Elgamal encryption transformation.
        public byte[][] EncryptBlock(byte[] rgb)
        {
            // Needs the generator, prime and public value to be set.
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            if (m_key.node == null)
                throw new CryptographicException("ElGamal parameters not set.");
            int cbModulus = (prime.GetBitLength() + 7) / 8;
            // Eleven bytes are reserved for the two header bytes, at least eight padding bytes and
            // the zero delimiter. With a 128-byte modulus the message may be at most 117 bytes.
            if (rgb.Length > cbModulus-11)
                throw new CryptographicException("Message too long.");
            // Byte 0 stays zero and byte 1 is 2, and the random padding fills from index 2 up to
            // the delimiter.
            Object text = new byte[cbModulus];
            ((byte[])text)[1] = 2;
            FenreNix.CryptoHelper.SetNonZeroBytes((byte[])text,2,cbModulus-rgb.Length-3);
            // Rewrites any zero in the padding to 1, so the only zero after the header is at
            // cbModulus-rgb.Length-1. For 117 bytes into 128, padding is indices 2–9 and the
            // delimiter is index 10.
            for (int i=2; i<cbModulus-rgb.Length-1; i++)
                if (((byte[])text)[i] == 0)
                    ((byte[])text)[i] = 1;
            Array.Copy(rgb,0,(byte[])text,cbModulus-rgb.Length,rgb.Length);
            NO message = new NO(1,(byte[])text);
            // Random exponent r. A value above p-1 causes one fresh draw.
            NO rin = new NO(1, FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue-1));
            if (rin.CompareTo(prime.Subtract(NO.One)) > 0)
                rin = new NO(1, FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue-1));
            // Part 0 is g^r mod p and part 1 is m·y^r mod p, where y is the public value. This is
            // the order ElGamalDecrypt reads them in.
            byte[][] encryptedValue = new byte[2][];
            encryptedValue[0] = m_key.node.ModPow(rin,prime).ToByteArray();
            NO inv = publicValue.ModPow(rin,prime);
            encryptedValue[1] = message.Multiply(inv).Mod(prime).ToByteArray();
            return encryptedValue;
        }

        /// <summary>
        /// In quick mode the auxiliary value has KeySizeValue-1 bits, and otherwise its width comes
        /// from CalculatePrimeStrength.
        /// </summary>
        private void GenerateNewElGamalKey(bool fQuick)
        {
            Random a = new SecureRandom();
            int xbits = KeySizeValue-1;
            if (!fQuick)
                xbits = CalculatePrimeStrength(KeySizeValue);
            NO public_qVal = new NO(xbits,100,a);
            prime = new NO(KeySizeValue,100,a);
            NO gcdtest;
            NO ptest;
			// Draws generator candidates of half the key size until neither g raised to a random
			// exponent nor g^q reduces to 1 in its low int.
			do
            {
                m_key.node = new NO(KeySizeValue/2, a);
                gcdtest = m_key.node.ModPow(new NO(2, a),prime);
                ptest = m_key.node.ModPow(public_qVal,prime);
            } while (gcdtest.IntValue() == 1 || ptest.IntValue() == 1);

            // Redraws the private value until it is below p-1, then derives the public value y =
            // g^x mod p.
            do {
                privateValue = new NO(KeySizeValue,a);
            } while (privateValue.CompareTo(prime.Subtract(NO.One)) >= 0);
            publicValue = m_key.node.ModPow(privateValue,prime); 
        }

        /// <summary>
        /// Maps a key size to a bit count through ascending thresholds, where the first bound not
        /// below the size wins: 1024 gives 165 and 2048 gives 225. Past 5120 the result is
        /// size/8+200, so 8192 gives 1224.
        /// </summary>
        private int CalculatePrimeStrength(int KeySizeValue)
        {
            if (KeySizeValue <= 512) return 119;
            if (KeySizeValue <= 768) return 145;
            if (KeySizeValue <= 1024) return 165;
            if (KeySizeValue <= 1280) return 183;
            if (KeySizeValue <= 1536) return 198;
            if (KeySizeValue <= 1792) return 212;
            if (KeySizeValue <= 2048) return 225;
            if (KeySizeValue <= 2304) return 237;
            if (KeySizeValue <= 2560) return 249;
            if (KeySizeValue <= 2816) return 249;
            if (KeySizeValue <= 3072) return 259;
            if (KeySizeValue <= 3328) return 269;
            if (KeySizeValue <= 3584) return 279;
            if (KeySizeValue <= 3840) return 288;
            if (KeySizeValue <= 4096) return 296;
            if (KeySizeValue <= 4352) return 305;
            if (KeySizeValue <= 4608) return 313;
            if (KeySizeValue <= 4864) return 320;
            if (KeySizeValue <= 5120) return 328;
            if (KeySizeValue <= 2560) return 335;
            return KeySizeValue/8 + 200;
        }

        /// <summary>
        /// Random subclass backed by the platform cryptographic generator. It is handed to the
        /// big-integer constructors during key generation.
        /// </summary>
        private sealed class SecureRandom : Random
        {
            private readonly RandomNumberGenerator m_rng = RandomNumberGenerator.Create();

            public override void NextBytes(byte[] buffer)
            {
                m_rng.GetBytes(buffer);
            }

            /// <summary>
            /// Takes 32 random bits and shifts away one, leaving 0 to 2^31-1, then divides by 2^31.
            /// The result is in [0,1).
            /// </summary>
            protected override double Sample()
            {
                byte[] bytes = new byte[4];
                m_rng.GetBytes(bytes);
                return (BitConverter.ToUInt32(bytes, 0) >> 1) / (double)(1u << 31);
            }

            public override int Next()
            {
                // Scales the sample by int.MaxValue and truncates, giving 0 to int.MaxValue-1.
                return (int)(Sample() * int.MaxValue);
            }

            public override int Next(int minValue, int maxValue)
            {
                // The range is computed in long, so spans wider than int, such as int.MinValue to
                // int.MaxValue, do not overflow. Next(-5,5) with sample 0.5 gives -5+5 = 0, and
                // maxValue itself is never returned.
                return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
            }
        }
    }

    /// <summary>
    /// Plain carrier of the four key parts as byte arrays. ExportParameters leaves PrivateValue
    /// null unless private parts are asked for.
    /// </summary>
    internal sealed class ElGamalParameters
    {
        public byte[] Prime = null;
        public byte[] Generator = null;
        public byte[] PublicValue = null;
        public byte[] PrivateValue = null;

        public ElGamalParameters()
        {
        }

        /// <summary>
        /// Only assigns KeySize, so the algorithm's own validation decides whether keySize is
        /// accepted.
        /// </summary>
        internal static void SetKeySize<T0>(T0 algorithm, int keySize, int check, short seed) where T0 : SymmetricAlgorithm
        {
            algorithm.KeySize = keySize;
        }
    }

    /// <summary>
    /// HMAC over a named hash. m_hash1 computes the inner hash over the key XORed with 0x36
    /// (m_inner), and m_hash2 the outer hash over the key XORed with 0x5c (m_state.Data).
    /// </summary>
    internal abstract class KeyedHmacBase : System.Security.Cryptography.KeyedHashAlgorithm
    {
        private int m_blockSize = 64;
        /// <summary>
        /// Keeps the hash name, the outer key block in Data and the number of bytes buffered in
        /// m_HashData in Size.
        /// </summary>
        private TeaDecryptor.Record m_state = new TeaDecryptor.Record();
        private bool m_bHashing = false;
        private System.Security.Cryptography.HashAlgorithm m_hash1;
        private System.Security.Cryptography.HashAlgorithm m_hash2;
        private byte[] m_inner;
        /// <summary>
        /// Holds input until a full block can be fed to the inner hash. It is created on the first
        /// HashCore call after construction or Initialize.
        /// </summary>
        private byte[] m_HashData;

        // constructors
        protected KeyedHmacBase(string strHashName, byte[] rgbKey)
        {
            m_hash1 = null;
            m_hash2 = null;
            m_HashData = null;
            m_state.Size = 0;
            // The order matters: the block size sizes the key buffers, and SetKey needs both those
            // buffers and m_hash1.
            SetBlockSize(strHashName);
            InitializeHashes(strHashName);
            SetKey(rgbKey);
        }

        //
        // public methods
        //

        public void SetBlockSize(string strHashName)
        {
            // SHA384 and SHA512 use 128-byte blocks, and every other accepted name uses 64. Names
            // are compared without regard to case, and any other name throws.
            if (PemEncoding.IsEqualIgnoreCase(strHashName, "SHA1"))
                m_blockSize = 64;
            else {
                if (PemEncoding.IsEqualIgnoreCase(strHashName, "SHA224"))
                    m_blockSize = 64;
                else {
                    if (PemEncoding.IsEqualIgnoreCase(strHashName, "SHA256"))
                        m_blockSize = 64;
                    else {
                        if (PemEncoding.IsEqualIgnoreCase(strHashName, "SHA384"))
                            m_blockSize = 128;
                        else {
                            if (PemEncoding.IsEqualIgnoreCase(strHashName, "SHA512"))
                                m_blockSize = 128;
                            else {
                                if (PemEncoding.IsEqualIgnoreCase(strHashName, "MD5"))
                                    m_blockSize = 64;
                                else {
                                    if (PemEncoding.IsEqualIgnoreCase(strHashName, "RIPEMD160"))
                                        m_blockSize = 64;
                                    else
                                        throw new CryptographicException("Keyed hash algorithm " + strHashName + " is not supported.");
                                }
                            }
                        }
                    }
                }
            }
            // Reallocating drops any previously derived key blocks, so SetKey must run afterwards.
            m_inner = new byte[m_blockSize];
            m_state.Data = new byte[m_blockSize];
        }

        public void InitializeHashes(string strHashName)
        {
            m_state.Name = strHashName;
            m_hash1 = CreateHashAlgorithm(m_state.Name);
            m_hash2 = CreateHashAlgorithm(m_state.Name);
            m_bHashing = false;
            // The output size follows m_hash2, and HashValue is allocated at that many bytes
            // (bits/8).
            HashSizeValue = FenreNix.CryptoHelper.GetHashSize(m_hash2);
            HashValue = new byte[HashSizeValue / 8];
        }

        virtual protected System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(string strHashName)
        {
            object Y = FenreNix.CryptoHelper.CreateHash(strHashName);
            return Y as System.Security.Cryptography.HashAlgorithm;
        }

        public override byte[] Key {
            get {
byte[] a = (byte[])(base.Key);
                return (object)(a) as byte[];
            }

            set { SetKey(value); }
        }

        /// <summary>
        /// Refused once hashing has begun, until Initialize clears the flag.
        /// </summary>
        public void SetKey(byte[] value)
        {
            if (m_bHashing)
                throw new CryptographicException("Cannot set key once hashing has begun.");
            // zero out key if caller passes in NULL
            if (value == null)
                KeyValue = new byte[0];
            else if (value.Length > m_blockSize)
                KeyValue = Deflate64Decoder.F<System.Security.Cryptography.HashAlgorithm>(m_hash1,value,'\u0165','\u0165');
            else
                KeyValue = (byte[])HmacSha512.CloneValue<System.Array>(value,474,432);

            // Zeroes both blocks first, so no bytes from a longer previous key stay behind the new
            // one before the XOR.
            for (int index=0; index<m_blockSize; index++) {
                m_inner[index] = 0;
                m_state.Data[index] = 0;
            }
            System.Array.Copy(KeyValue,0,m_inner,0,KeyValue.Length);
            System.Array.Copy(KeyValue,0,m_state.Data,0,KeyValue.Length);
            for (int index=0; index<m_blockSize; index++) {
                m_inner[index] ^= 0x36;
                m_state.Data[index] ^= 0x5c;
            }
        }

        override protected void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clears the hashing flag and the buffered count. The next HashCore call therefore feeds
        /// the inner key block again.
        /// </summary>
        public override void Initialize()
        {
m_bHashing = false;
            m_state.Size = 0;
            FileEntry.ResetHash<System.Security.Cryptography.HashAlgorithm>(m_hash1, '\u0002', 13);
            m_hash2.Initialize();
        }

        protected override void HashCore(byte[] rgb, int ib, int cb)
        {
            int left, fill;
            // The first data after a reset primes the inner hash with the inner key block before
            // any message bytes.
            if (!m_bHashing) {
                FileEntry.ResetHash<System.Security.Cryptography.HashAlgorithm>(m_hash1, '\u0372', 893);
                CryptoTransformHelper.s<System.Security.Cryptography.HashAlgorithm>(m_hash1,m_inner,0,m_blockSize,m_inner,0,974,1002);
                m_HashData = new byte[m_blockSize];
                m_bHashing = true;
            }
            left = 0;
            // Copies into the block buffer and flushes each full block to the inner hash. With a
            // 64-byte block, 50 bytes buffered and 30 incoming, 14 bytes complete the block and
            // flush it, and the remaining 16 start the next one.
            while (left < cb) {
                fill = System.Math.Min(m_HashData.Length - this.m_state.Size,cb-left);
                System.Array.Copy(rgb,ib+left,m_HashData,this.m_state.Size,fill);
                m_state.Size += fill;
                left += fill;                
                if (m_state.Size == m_HashData.Length) {
                    CryptoTransformHelper.s<System.Security.Cryptography.HashAlgorithm>(m_hash1,m_HashData,0,m_HashData.Length,m_HashData,0,626,598);
                    m_state.Size = 0;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            // Hashing empty input still goes through HashCore, so the inner key block is always
            // included.
            if (!m_bHashing) {
                HashCore(new byte[0], 0, 0);
            }
            // Feeds the partial block left in the buffer, then the inner digest is read from
            // m_hash1.
            ZipOutputStream.H<System.Security.Cryptography.HashAlgorithm>(m_hash1,m_HashData,0,m_state.Size,913,906);
            m_state.Size = 0;
object HashValue1 = FenreNix.CryptoHelper.GetHash(m_hash1);
            FileEntry.ResetHash<System.Security.Cryptography.HashAlgorithm>(m_hash2, '\u02E2', 749);
            // The outer hash takes the outer key block followed by the inner digest. Its result is
            // copied into HashValue at the configured size.
            CryptoTransformHelper.s<System.Security.Cryptography.HashAlgorithm>(m_hash2,m_state.Data,0,m_blockSize,m_state.Data,0,838,866);
            ZipOutputStream.H<System.Security.Cryptography.HashAlgorithm>(m_hash2,(byte[])HashValue1,0,((byte[])HashValue1).Length,46,53);
            System.Array.Copy((System.Array)FenreNix.CryptoHelper.GetHash(m_hash2),0,HashValue,0,HashSizeValue/8);
            Object text = (byte[])(HashValue);
            return (object)(text) as byte[];
        }
    }

    internal sealed class HmacMd5 : KeyedHmacBase
    {
        /// <summary>
        /// Both type arguments are cast at run time, so a builder that is not a StringBuilder, or
        /// text that is not a string, throws InvalidCastException.
        /// </summary>
        internal static void AppendString<T0, T1>(T1 builder, T0 text, int key1, int key2) where T0 : class where T1 : class
        {
            ((System.Text.StringBuilder)(object)builder).Append((string)(object)text);
        }

        public HmacMd5() : this(null) { }
        public HmacMd5(byte[] rgbKey) : base("MD5", rgbKey) { }
    }

    internal sealed class HmacRipemd160 : KeyedHmacBase
    {
        internal static void AppendChar<T0>(T0 builder, char value, int key1, int key2) where T0 : class
        {
            ((System.Text.StringBuilder)(object)builder).Append(value);
        }

        public HmacRipemd160() : this(null) { }
        public HmacRipemd160(byte[] rgbKey) : base("RIPEMD160", rgbKey) { }
    }

    internal sealed class HmacSha1 : KeyedHmacBase
    {
        internal static void AppendChars<T0>(T0 builder, char[] chars, int offset, int count, int key1, int key2) where T0 : class
        {
            ((System.Text.StringBuilder)(object)builder).Append(chars, offset, count);
        }

        public HmacSha1() : this(null) { }
        public HmacSha1(byte[] rgbKey) : base("SHA1", rgbKey) { }

        /// <summary>
        /// Each argument is cast to string, and string.Concat treats a null argument as empty.
        /// </summary>
        internal static string Concatenate<T0, T1, T2, T3>(T2 first, T1 second, T3 third, T0 fourth, int check, int seed)
            where T0 : class
            where T1 : class
            where T2 : class
            where T3 : class
        {
            return string.Concat((string)((object)first), (string)((object)second), (string)((object)third), (string)((object)fourth));
        }

        internal sealed class WordBuffer
        {
            internal uint[] words;
            internal WordBuffer() {
            }
        }
    }

    internal sealed class HmacSha224 : KeyedHmacBase
    {
        public HmacSha224() : this(null) { }
        public HmacSha224(byte[] rgbKey) : base("SHA224", rgbKey) { }

        internal static void AddAllTo<T0, T1>(T1 list, T0 items, short check, short seed)
            where T0 : System.Collections.ICollection
            where T1 : System.Collections.ArrayList
        {
            // ArrayList.AddRange appends every item of the collection in enumeration order.
            list.AddRange(items);
        }

        internal static System.Type GetObjectType<T0>(T0 value, short check, short seed)
        {
            // Boxing a null value and calling GetType throws NullReferenceException.
            return ((object)value).GetType();
        }
    }

    internal sealed class HmacSha256 : KeyedHmacBase
    {
        public HmacSha256() : this(null) {}

        public HmacSha256(byte[] rgbKey) : base("SHA256", rgbKey) {}

        internal static void AddPair<T0, T1, T2>(T2 table, T0 key, T1 value, int check, int seed)
            where T2 : System.Collections.Hashtable
        {
            // Hashtable.Add throws on a null key or on a key already present.
            table.Add((object)key, (object)value);
        }

        internal static long GetStreamPosition<T0>(T0 stream, char check, short seed)
            where T0 : System.IO.Stream
        {
            // Stream.Position throws NotSupportedException for streams that cannot seek.
            return stream.Position;
        }

        internal static string ToLowerText<T0>(T0 text, char check, int seed)
            where T0 : class 
        {
            // string.ToLower uses the current culture, so results can differ between locales.
            return ((string)((object)text)).ToLower();
        }

        internal static System.Security.Cryptography.ICryptoTransform CreateDecryptorFor<T0>(T0 algorithm, byte[] key, byte[] iv, short check, int seed)
        where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            return algorithm.CreateDecryptor(key, iv);
        }

        internal static int IndexOfText<T0, T1>(T1 text, T0 value, int startIndex, int check, short seed)
            where T0 : class
            where T1 : class
        {
            // Returns -1 when the value does not occur at or after startIndex. This overload
            // compares by the current culture.
            return ((string)((object)text)).IndexOf((string)((object)value), startIndex);
        }

        internal static System.Text.Encoding GetUtf8Encoding(int check, int seed)
        {
            return System.Text.Encoding.UTF8;
        }

        internal sealed class HashState
        {
            internal ITarEvents state;
            internal HashState() {
            }
        }
    }

    internal sealed class HmacSha384 : KeyedHmacBase
    {
        public HmacSha384() : this(null) { }
        public HmacSha384(byte[] rgbKey) : base("SHA384", rgbKey) { }
    }
}
