/*
 * Provides DSA signing and verification over a big-number type, DES and triple-DES block
 * transforms built on shared encryptor and decryptor bases, and read-only and write-only Stream
 * wrappers around an IByteChannel. DsaSignatureAlgorithm keeps P, Q, G, Y and X in fields that
 * ExportParameters, ImportParameters, SignHash and VerifySignature all share. If no values were
 * imported, the first export generates a key. The cipher classes set up their key material in
 * their constructors, and ResetState picks the routine to run from the cipher mode. Several static
 * helpers each wrap one library call behind two integer codes whose XOR must equal a fixed value.
 */
namespace shared30V
{
    using System;
    using System.IO;
    using System.Web;
    using System.Text;
    using System.Collections;
    using System.Windows.Forms;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Microsoft.Win32;
    using MelmeTro.core;
    using System.Net.Sockets;
    
    internal sealed partial class DsaSignatureAlgorithm : DsaAlgorithmBase
    {
        /// <summary>
        /// The parameterless form leaves key-size checking off, so ImportParameters skips the
        /// legal-size test.
        /// </summary>
        public DsaSignatureAlgorithm() : this(false)
        {

        }
        /// <summary>
        /// Fields start empty, so SignHash and VerifySignature throw until ImportParameters or
        /// ExportParameters fills j. checkKeySize is kept in cj for ImportParameters. The legal
        /// range of 512 to 1024 in steps of 64 allows 512, 576 and so on up to 1024, and 1024 is
        /// the size GenerateKey uses.
        /// </summary>
        public DsaSignatureAlgorithm(bool checkKeySize) 
        {
            ce = 0;
            // cf is passed first to every digest helper in this class (CipherCore.K,
            // StreamBytesReader.m and CHTTPServerRef.m), so one instance serves them all.
            cf = new EntropySource();
            cg = null;
            h = null;
            this.j = null;
            this.u = null;
            ch = null;
            ci = null;
            cj = false;
            cj = checkKeySize;
            System.Security.Cryptography.KeySizes[] keySizes = new System.Security.Cryptography.KeySizes[1];
            keySizes[0] = new System.Security.Cryptography.KeySizes(512, 1024, 64);
            LegalKeySizesValue = keySizes;
            KeySizeValue = 1024;
        }
        
        /// <summary>
        /// Needs both j (exported as G) and ch (exported as X), so a key holding only public values
        /// throws here. The per-signature value k has h.Kx()/8 random bytes.
        /// </summary>
        public override byte[] SignHash(byte[] rgbHash)
        {
            if (rgbHash == null) 
            {
	        	throw new System.ArgumentNullException("rgbHash");
	        }
	        if (this.j == null) 
	        {
	            throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
	        }
	        if (ch == null) 
	        {
	            throw new System.Security.Cryptography.CryptographicException("Cannot sign without a private key.");
	        }
	        // If h.Kx() returns 160, length is 20, so k and the truncated hash are both 20 bytes.
	        int length = h.Kx() / 8;
	        byte[] kBytes = BigIntegerBytes.G(length);
	        BigNumber k = new BigNumber(1, kBytes);
	        // Redraws k until it compares above bqw and below the Q value.
	        while(k.hy(BigNumber.bqw) <= 0 || k.hy(h) >= 0) 
	        {
	            kBytes = BigIntegerBytes.G(length);
	            k = new BigNumber(1, kBytes);
	        }
	        // Array.Resize keeps the leading bytes, so with a 20-byte limit a 32-byte digest is
	        // signed on its first 20 bytes, and shorter hashes are used as given. VerifySignature
	        // truncates the same way, so both sides work on the same value.
	        if (rgbHash.Length > h.Kx() / 8) Array.Resize(ref rgbHash, h.Kx() / 8);
	        BigNumber hashValue = new BigNumber(1, rgbHash);
	        // r depends only on k, j, cg and h and not on the hash. s combines kInverse with the
	        // hash and the product of ch and r.
	        BigNumber r = this.j.Z(k, cg).hm(h);
	        BigNumber kInverse = k.hh(h);
	        BigNumber sum = hashValue.Ky(ch.Kx(r));
	        BigNumber s = kInverse.Kx(sum).hm(h);
	        byte[] rBytes = BigIntegerBytes.s(r);
	        byte[] sBytes = BigIntegerBytes.s(s);
	        // The signature is r followed by s, each left-padded with zeros to 20 bytes.
	        // VerifySignature splits it at byte 20.
	        byte[] signature = new byte[40];
	        ArrayHelper.C(rBytes, 0, signature, 20 - rBytes.Length, rBytes.Length);
	        ArrayHelper.C(sBytes, 0, signature, 40 - sBytes.Length, sBytes.Length);
	        return signature;
        }
        
        /// <summary>
        /// Builds a whole key in three stages. A 20-byte seed yields a Q candidate. Up to 4096
        /// counter steps then try to build a P candidate sized from KeySizeValue. Finally G, X and
        /// Y are derived. Every result lands in the shared fields read by ExportParameters,
        /// SignHash and VerifySignature.
        /// </summary>
        private void GenerateKey()
        {
            RandomNumberGenerator random = new RNGCryptoServiceProvider();
            byte[] seed = new byte[20];
            bool found = false;
            do
            {
                do
                {
                    // The seed is always 20 bytes whatever KeySizeValue is, and ci keeps it for
                    // the P loop below.
                    random.GetBytes(seed);
                    ci = new BigNumber(1, seed);
                    // nextSeed comes from the seed combined with bqx and taken hm cd, so the two
                    // digests run on related but different inputs.
                    byte[] nextSeed = BigIntegerBytes.s(ci.Ky(BigNumber.bqx).hm(cd));
                    byte[] firstDigest = CipherCore.K(cf, seed, 159, 179);
                    byte[] secondDigest = CipherCore.K(cf, nextSeed, 196, 232);
                    byte[] qBytes = new byte[20];
                    for (int index = 0; index < qBytes.Length; index++) 
                    {
                        qBytes[index] = (byte)((firstDigest[index]) ^ (secondDigest[index]));
                    }
                    // Setting the top bit of the first byte and the low bit of the last gives an
                    // odd 20-byte value with its highest bit set. h.hE(20) then decides whether it
                    // is kept, and a rejection draws a new seed.
                    qBytes[0] |= (byte)128;
                    qBytes[19] |= (byte)1;
                    h = new BigNumber(1, qBytes);
                }
                while (!h.hE(20));
                // With the default 1024, blockCount is 1023 / 160 = 6 and remainder is 1023 % 160
                // = 63, so each try digests seven inputs. offset starts at 2 and grows by
                // blockCount + 1 per try (2, 9, 16, and so on), so each try uses new input
                // numbers.
                int offset = 2;
                int blockCount = (KeySizeValue-1) / 160;
                int remainder = (KeySizeValue-1) % 160;
                BigNumber w = null;
                // ce counts tries and keeps its value after the loop. After 4096 failed tries, the
                // outer loop starts again with a new seed and Q.
                for(ce=0; ce<4096;) 
                {
                    for (int block = 0; block<= blockCount; block++) 
                    {
                        byte[] digestInput = BigIntegerBytes.s(ci.Ky(BigNumber.Kl((long)offset)).Ky(BigNumber.Kl((long)block)).hm(cd));
                        BigNumber v = new BigNumber(1, CipherCore.K(cf, digestInput, 95, 115));
                        if (block == 0) 
                        {
                            w = v;
                        }
                        else
                        {
                            // Only the last block is first taken hm cc.KZ(remainder) before being
                            // combined with cc.KZ(block * 160). Earlier blocks are combined whole.
                            if(block==blockCount) 
                            {
                                w = w.Ky(v.hm(cc.KZ(remainder)).Kx(cc.KZ(block * 160)));
                            }
                            else 
                            {
                                w = w.Ky(v.Kx(cc.KZ(block * 160)));
                            }
                        }
                    }
                    BigNumber x = w.Ky(cc.KZ(KeySizeValue - 1));
                    // cg is built from x and c through KG. It is accepted only if it compares at
                    // least cc.KZ(KeySizeValue - 1) and passes hE(10). Otherwise offset and the
                    // counter advance.
                    BigNumber c = x.hm(cc.Kx(h));
                    cg = x.KG(c.KG(BigNumber.bqx));
                    if (cg.hy(cc.KZ(KeySizeValue - 1)) >= 0 && cg.hE(10)) 
                    {
                        found = true;
                        break;
                    }
                    offset = offset + blockCount + 1;
                    ce++;
                }
            } while(!(found));
            // The search starts at cc and steps by bqx. It stops at the first candidate whose j
            // compares above bqx, or when the candidate reaches cg.KG(bqx).
            BigNumber candidate = cc;
            BigNumber exponent = (cg.KG(BigNumber.bqx)).Ks(h);
            while(candidate.hy(cg.KG(BigNumber.bqx)) < 0) 
            {
                this.j = candidate.Z(exponent, cg);
                if (this.j.hy(BigNumber.bqx) > 0)
                {
                    break;
                }
                candidate = candidate.Ky(BigNumber.bqx);
            }
            // X takes 20 random bytes, redrawn until it lies between bqw and h under hy, the same
            // bounds SignHash uses for k. Y is then j.Z(ch, cg), stored in u.
            byte[] privateBytes = new byte[20];
            random.GetBytes(privateBytes);
            ch = new BigNumber(1, privateBytes);
            while(ch.hy(BigNumber.bqw) <= 0 || ch.hy(h) >= 0) 
            {
                random.GetBytes(privateBytes);
                ch = new BigNumber(1, privateBytes);
            }
            this.u = this.j.Z(ch, cg);
        }
        
        /// <summary>
        /// A key is generated lazily here: if nothing was imported, the first export runs
        /// GenerateKey, which may take many tries. P, Q, G and Y are always filled, and X only when
        /// asked for.
        /// </summary>
        public override System.Security.Cryptography.DSAParameters ExportParameters(bool includePrivateParameters)
        {
            if (this.j == null) 
            {
                this.GenerateKey();
            }
            DSAParameters parameters = new DSAParameters();
            parameters.P = BigIntegerBytes.s(cg);
            parameters.Q = BigIntegerBytes.s(h);
            parameters.G = BigIntegerBytes.s(this.j);
            parameters.Y = BigIntegerBytes.s(this.u);

            if (includePrivateParameters) 
            {
                parameters.X = BigIntegerBytes.s(ch);
            }
            DSAParameters result = parameters;
            return result;
        }
        
        public override void ImportParameters(System.Security.Cryptography.DSAParameters parameters) 
        {
            // Import requires non-null P and Q whose KB() is not zero, a non-null G, and at least
            // one of Y or X. Anything else throws before any field changes.
            BigNumber p = null;
            BigNumber q = null;
            if ((parameters.P != null) && ((p = new BigNumber(1, parameters.P)).KB() != 0) && parameters.Q != null && ((q = new BigNumber(1, parameters.Q)).KB() != 0) && parameters.G != null && (parameters.Y != null || parameters.X != null)) {} 
            else{
                throw new System.Security.Cryptography.CryptographicException("Specified DSA parameters are invalid.");
            }
            // With checking on, if BigIntegerBytes.A does not accept p.Ks() against the legal
            // sizes, BigIntegerBytes.mh is called with those sizes before the values are stored.
            if(cj && !(BigIntegerBytes.A(LegalKeySizesValue, p.Ks())))
            {
                BigIntegerBytes.mh(LegalKeySizesValue);
            }
            cg = p;
            h = q;
            this.j = new BigNumber(1, parameters.G);
            // An absent Y leaves the earlier value in place, and an absent X clears the private key.
            // Importing only X therefore keeps any public key already held.
            if (parameters.Y != null) 
            {
                this.u = new BigNumber(1, parameters.Y);
            }
            else
            {
                // Without Y, u is cleared, and VerifySignature then uses this.j.Z(ch, cg) in its
                // place, so a key imported with only X can still verify.
                this.u = null;
            }
            if (parameters.X != null) 
            {
                ch = new BigNumber(1, parameters.X);
            }
            else
            {
                // Without X, ch is cleared, and SignHash throws its private-key error until X is
                // imported or a key is generated.
                ch = null;
            }
        }

        /// <summary>
        /// The channel is cast straight to Stream, so input must also be a Stream or an
        /// InvalidCastException is thrown. The digest comes from StreamBytesReader.m with cf.
        /// </summary>
        public byte[] SignStream(IByteChannel input) {
            return this.SignHash(StreamBytesReader.m(cf, (System.IO.Stream)input, 6, 94));
        }

        /// <summary>
        /// Signs the whole buffer through SignRange. A null buffer fails at buffer.Length with a
        /// NullReferenceException before any digest is taken.
        /// </summary>
        public byte[] SignBytes(byte[] buffer) {
            return this.SignRange(buffer, 0, buffer.Length);
        }
        
        /// <summary>
        /// Digests count bytes starting at offset with CHTTPServerRef.m, then passes that digest to
        /// SignHash.
        /// </summary>
        public byte[] SignRange(byte[] buffer, int offset, int count) {
            return this.SignHash(MelmeTro.core.CHTTPServerRef.m(cf, buffer, offset, count, 140, 145));
        }

        /// <summary>
        /// A null name counts as accepted. Otherwise str must match "SHA1" or the OID 1.3.14.3.2.26
        /// through StringMatcher.u before the hash goes to SignHash.
        /// </summary>
        public byte[] SignHashSha1(byte[] rgbHash, string str)
        {
            if (rgbHash == null) 
            {
	        	throw new System.ArgumentNullException("rgbHash");
	        }
			if (!(str == null || StringMatcher.u(str, "SHA1", 936, 990) || StringMatcher.u(str, "1.3.14.3.2.26", 67, 53))) 
			{
                throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1.");
            }
            return this.SignHash(rgbHash);
        }
        
        /// <summary>
        /// Digests data with CipherCore.K and cf, then checks the signature against that digest.
        /// Unlike VerifyHashSha1, it takes no algorithm name.
        /// </summary>
        public bool VerifyData(byte[] data, byte[] signature) 
        {
            return this.VerifySignature(CipherCore.K(cf, data, 586, 614), signature);
        }
        
        public bool VerifyHashSha1(byte[] rgbHash, string str, byte[] rgbSignature) {
            if (rgbHash == null) 
            {
	        	throw new System.ArgumentNullException("rgbHash");
	        }
            if (!(str == null || StringMatcher.u(str, "SHA1", 309, 323) || StringMatcher.u(str, "1.3.14.3.2.26", 499, 389))) 
            {
                throw new System.Security.Cryptography.CryptographicException("DSA signatures require SHA1.");
            }
            return this.VerifySignature(rgbHash, rgbSignature);
        }
        
        /// <summary>
        /// Reads r from the first 20 signature bytes and s from the next 20, matching the 40-byte
        /// layout SignHash writes. Bytes after the fortieth are never read.
        /// </summary>
        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            if (rgbHash == null) {
	        	throw new System.ArgumentNullException("rgbHash");
	        }
	        if (rgbSignature == null) {
	        	throw new System.ArgumentNullException("rgbSignature");
	        }
	        if (this.j == null) {
	            throw new System.Security.Cryptography.CryptographicException("DSA parameters not set.");
	        }
	        byte[] rBytes = new byte[20];
	        ArrayHelper.C(rgbSignature, 0, rBytes, 0, 20);
	        byte[] sBytes = new byte[20];
	        ArrayHelper.C(rgbSignature, 20, sBytes, 0, 20);
	        BigNumber r = new BigNumber(1, rBytes);
	        BigNumber s = new BigNumber(1, sBytes);
	        // An out-of-range r or s returns false instead of throwing, so a malformed signature
	        // reads as a failed check.
	        if (r.hy(BigNumber.bqw) <= 0 || r.hy(h) >= 0 || s.hy(BigNumber.bqw) <= 0 || s.hy(h) >= 0) {
	            return false;
	        }
	        if (rgbHash.Length > h.Kx() / 8) Array.Resize(ref rgbHash, h.Kx() / 8);
	        BigNumber hashValue = new BigNumber(1, rgbHash);
	        // w is s.hh(h), and u1 and u2 are the hash and r each multiplied with w through Kx and
	        // taken hm h. v is taken hm cg and then hm h, and HashVerifier.K compares it with r to
	        // give the result.
	        BigNumber w = s.hh(h);
	        BigNumber u1 = hashValue.Kx(w).hm(h);
	        BigNumber u2 = r.Kx(w).hm(h);
	        BigNumber v1 = this.j.Z(u1, cg);
	        BigNumber v2 = (this.u ?? this.j.Z(ch, cg)).Z(u2, cg);
	        BigNumber v = v1.Kx(v2).hm(cg).hm(h);
	        bool verified = HashVerifier.K(v, r, 804, 888);
	        return verified;
        }

        /// <summary>
        /// No key-exchange algorithm is reported.
        /// </summary>
        public override System.String KeyExchangeAlgorithm
        {
            get 
	        {
	            System.String algorithm = null;
	            return algorithm;
	        }
        }

        /// <summary>
        /// Reports the XML Signature identifier for DSA with SHA-1, which fits the SHA1 names
        /// accepted by SignHashSha1 and VerifyHashSha1.
        /// </summary>
        public override System.String SignatureAlgorithm 
        {
            get 
	        {
	            System.String algorithm = "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
	            return algorithm;
	        }
        }

        /// <summary>
        /// The finalizer passes false to Dispose, whose override has an empty body, so the key
        /// fields are left as they are.
        /// </summary>
        ~DsaSignatureAlgorithm()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// cc and cd are static and shared by every instance. GenerateKey uses cd on the
        /// seed-derived inputs and cc for the P bounds and the start of the G search.
        /// </summary>
        static DsaSignatureAlgorithm()
        {
            cc = BigNumber.Kl(2L);
            cd = cc.KZ(160);
        }
    }

    internal sealed partial class DesCipher : EncryptorBase
    {
        /// <summary>
        /// The base receives the IV with 8 and 8, matching the 8-byte DES block. The value
        /// DesCore.Q returns for the key is kept in ds for every reset.
        /// </summary>
        internal DesCipher(Byte[] key, Byte[] iv, CipherMode transformMode, PaddingMode paddingMode)
        : base(iv, 8, 8, transformMode, paddingMode)
        {
            ds = DesCore.Q(key);
            af = true;
            ag = true;
        }

        /// <summary>
        /// The encryptor makes the same DesCore.i call in every mode.
        /// </summary>
        protected override void ResetState()
        { 
            DesCore.i(aj, ds);
        }

        /// <summary>
        /// Nothing in the loop changes code1 or code2, so the socket starts listening only when
        /// their XOR is 48, and any other pair never returns.
        /// </summary>
        internal static void StartListening(Socket socket, int backlog, int code1, int code2)
        {
            while ((code2 ^ code1) != 48)
            {
            }
	    	socket.Listen(backlog);
        }

        /// <summary>
        /// An XOR of 70 returns the column name at index and 71 returns the string value. Any other
        /// result repeats the switch without end, since neither code changes.
        /// </summary>
        internal static String ReadColumn(MelmeTro.oputils.sqlite.SqliteDatabase database, int index, int code1, int code2)
        {
            while (true)
            {
                switch (code2 ^ code1)
                {
                    case 70:
                        return database.GetColumnName(index);
                    case 71:
                        return database.GetString(index);
                }
            }
        }
    }
    
    internal sealed partial class DesFeedbackCipher : DecryptorBase
    {
        /// <summary>
        /// Both branches store DesCore.Q(key) in d, so the mode only matters later, in ResetState.
        /// </summary>
        internal DesFeedbackCipher(Byte[] key, Byte[] iv,CipherMode transformMode, PaddingMode paddingMode)
		: base(iv, 8, 8, transformMode, paddingMode)
        {
            if (al == CipherMode.CFB || al == CipherMode.OFB) {
                this.d = DesCore.Q(key);
            }
			else
            {
                this.d = DesCore.Q(key);
            }
            af = true;
            ag = true;
        }

        /// <summary>
        /// CFB and OFB run the block cipher forward even when decrypting, so they make the same
        /// DesCore.i call as DesCipher. Other modes call DesCore.v.
        /// </summary>
        protected override void ResetState() 
        {
			if (al == CipherMode.CFB || al == CipherMode.OFB)
            {
                DesCore.i(aj, d);
            }
			else
            {
                DesCore.v(aj, d);
            }
        }

        /// <summary>
        /// Returns the runtime type of value once code1 XOR code2 is 73. Other pairs never leave
        /// the loop, and a null value throws NullReferenceException.
        /// </summary>
        internal static System.Type GetObjectType(Object value, int code1, int code2)
        {
            while ((code2 ^ code1) != 73)
            {
            }
            return value.GetType();
        }
        /// <summary>
        /// Returns the issuer name only when code1 XOR code2 is 44.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X500DistinguishedName GetIssuerName(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, int code1, int code2)
        {
            while ((code2 ^ code1) != 44)
            {
            }
            return certificate.IssuerName;
        }
    }
    
    internal sealed partial class TripleDesCipher : EncryptorBase
    {
        /// <summary>
        /// KeyWordConverter.S reads from rgbKey at offsets 0, 8 and 16 into three 32-word arrays. A
        /// 24-byte key gives three separate parts. Any other length makes K the same array as ez,
        /// so the first and third keys match, as in two-key triple DES.
        /// </summary>
        internal TripleDesCipher(Byte[] rgbKey, Byte[] iv,CipherMode transformMode, PaddingMode paddingMode)
        : base(iv, 8, 8, transformMode, paddingMode)
        {
            ez = new System.UInt32[32];
            this.m = new System.UInt32[32];
            K = new System.UInt32[32];
            KeyWordConverter.S(rgbKey, 0, ez);
            KeyWordConverter.S(rgbKey, 8, this.m);
            if(rgbKey.Length == 24) 
            {
                K = new System.UInt32[32];
                KeyWordConverter.S(rgbKey, 16, K);
            }
            else 
            {
                K = ez;
            }
            af = true;
            ag = true;
        }
        
        /// <summary>
        /// The encryptor makes the same CipherCore.d call over all three arrays whatever the mode.
        /// </summary>
        protected override void ResetState()
        {
            CipherCore.d(aj, ez, this.m, K); 
        }

        /// <summary>
        /// Sets the mode only when code1 XOR code2 is 72, the same gate value CreateInstance and
        /// ToLowerCase use.
        /// </summary>
        internal static void SetMode(System.Security.Cryptography.SymmetricAlgorithm algorithm, System.Security.Cryptography.CipherMode mode, int code1, int code2)
        {
            while ((code2 ^ code1) != 72)
            {
            }
		    algorithm.Mode = mode;
        }
        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on type and throws if
        /// there is none.
        /// </summary>
        internal static System.Object CreateInstance(System.Type type, int code1, int code2)
        {
            while ((code2 ^ code1) != 72)
            {
            }
            return System.Activator.CreateInstance(type);
        }
        internal static System.String ToLowerCase(System.String text, int code1, int code2)
        {
            while ((code2 ^ code1) != 72)
            {
            }
            return text.ToLower();
        }
        /// <summary>
        /// Reads Application.MessageLoop, which is true when the calling thread runs a Windows
        /// Forms message loop, once the codes XOR to 11.
        /// </summary>
        internal static bool IsMessageLoopRunning(int code1, int code2)
        {
            while ((code2 ^ code1) != 11)
            {
            }
            return System.Windows.Forms.Application.MessageLoop;
        }

        /// <summary>
        /// Returns the status code of FreeCredentialsHandle unchanged once the codes XOR to 1.
        /// </summary>
        internal static int FreeCredentials(nsoftware.Sys.Internal.Public.SecHandle handle, int code1, int code2)
        {
            while ((code2 ^ code1) != 1)
            {
            }
            return nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(handle);
        }
    }

    internal sealed partial class TripleDesFeedbackCipher : DecryptorBase
    {
        /// <summary>
        /// Sets up key material the same way as TripleDesCipher, with d, fa and K in place of ez, m
        /// and K. A key of any length but 24 again makes K the same array as d.
        /// </summary>
        internal TripleDesFeedbackCipher(Byte[] rgbKey, Byte[] iv, CipherMode transformMode, PaddingMode paddingMode)
        : base(iv, 8, 8, transformMode, paddingMode)
        {
            d = new System.UInt32[32];
            fa = new System.UInt32[32];
            K = new System.UInt32[32];
            KeyWordConverter.S(rgbKey, 0, d);
            KeyWordConverter.S(rgbKey, 8, fa);
            if(rgbKey.Length == 24) 
            {
                K = new System.UInt32[32];
                KeyWordConverter.S(rgbKey, 16, K);
            }
            else 
            {
                K = d;
            }
            af = true;
            ag = true;
        }

        /// <summary>
        /// As with DES, CFB and OFB make the same CipherCore.d call the encryptor makes, and other
        /// modes call CipherCore.m.
        /// </summary>
        protected override void ResetState() 
        {
            if (al == CipherMode.CFB || al == CipherMode.OFB) 
            {
                CipherCore.d(aj, d, fa, K);
            }
            else 
            {
                CipherCore.m(aj, d, fa, K);
            }
        }

        /// <summary>
        /// Encoding.GetEncoding throws ArgumentException for a name it does not know. The gate
        /// value here is 123.
        /// </summary>
        internal static System.Text.Encoding GetEncodingByName(System.String name, int code1, int code2)
        {
            while ((code2 ^ code1) != 123)
            {
            }
            return System.Text.Encoding.GetEncoding(name);
        }
        
        internal static System.String GetEntryName(System.IO.FileSystemInfo entry, int code1, int code2)
        {
            while ((code2 ^ code1) != 63)
            {
            }
            return entry.Name;
        }
        
        /// <summary>
        /// ArrayList.Insert throws ArgumentOutOfRangeException when index is below zero or above
        /// the list's count.
        /// </summary>
        internal static void InsertIntoList(System.Collections.ArrayList list, int index, System.Object value, int code1, int code2)
        {
            while ((code2 ^ code1) != 63)
            {
            }
		    list.Insert(index, value);
        }
        
        /// <summary>
        /// Path.Combine returns path2 alone when path2 is rooted.
        /// </summary>
        internal static System.String CombinePaths(System.String path1, System.String path2, int code1, int code2)
        {
            while ((code2 ^ code1) != 31)
            {
            }
            return System.IO.Path.Combine(path1, path2);
        }
    }
    
    internal partial class ReadOnlyAdapterStream : System.IO.Stream
    {
        /// <summary>
        /// Only reading and closing reach the channel. Length, Position, Seek, SetLength and both
        /// write methods throw NotSupportedException, so callers must read in order.
        /// </summary>
        internal ReadOnlyAdapterStream(IByteChannel channel)
        {
            cba = channel;
        }

        public override System.Boolean CanRead
        {
            get 
	        {
	            System.Boolean result = true;
	            return result;
	        }
        }

        public override System.Boolean CanSeek 
        {
            get 
	        {
	            System.Boolean result = false;
	            return result;
	        }
        }

        public override System.Boolean CanWrite 
        {
            get 
	        {
	            System.Boolean result = false;
	            return result;
	        }
        }

        public override System.Int64 Length 
        {
            get 
            {
                throw new System.NotSupportedException("Length property not supported.");
            }
        }

        public override System.Int64 Position
        {
            get 
            {
                throw new System.NotSupportedException("Position property not supported.");
            }

            set 
            {
                throw new System.NotSupportedException("Length property not supported.");
            }
        }

        /// <summary>
        /// Close and Flush go straight to cba.n and cba.R with no buffering here.
        /// </summary>
        public override void Close() 
        {
            cba.n();
        }
        
        public override void Flush() 
        {
            cba.R();
        }
        
        /// <summary>
        /// The channel's -1 becomes 0, because Stream.Read signals the end of data with 0. Any
        /// other count passes through unchanged.
        /// </summary>
        public override System.Int32 Read(byte[] buffer, System.Int32 offset, System.Int32 count)
        {
            int bytesRead = cba.d(buffer, offset, count);
            int result;
            if (bytesRead == -1)
            {
                result = 0;
            }
            else
            {
                result = bytesRead;
            }

            return result;
        }
        
        /// <summary>
        /// The channel's value passes through unchanged, and Stream.ReadByte callers expect -1 at
        /// the end of data.
        /// </summary>
        public override System.Int32 ReadByte()
        {
            int value = cba.o();
            return value;
        }
        
        public override System.Int64 Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seeking not supported.");
        }
        
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("SetLength not supported.");
        }

        public override void Write(byte[] buffer, System.Int32 offset, System.Int32 count)
        {
            throw new System.NotSupportedException("Write not supported.");
        }
        
        public override void WriteByte(byte value)
        {
            throw new System.NotSupportedException("Write not supported.");
        }
        /// <summary>
        /// Returns whether the directory exists once code1 XOR code2 is 121.
        /// </summary>
        internal static System.Boolean DirectoryExists(System.String path, int code1, int code2)
        {
            while ((code2 ^ code1) != 121)
            {
            }
            return System.IO.Directory.Exists(path);
        }
    }
    
    internal partial class WriteOnlyAdapterStream : System.IO.Stream
    {
        /// <summary>
        /// Works like ReadOnlyAdapterStream but for output: Write, WriteByte, Close and Flush go to
        /// cbb, while reading, seeking, Length and Position throw NotSupportedException.
        /// </summary>
        internal WriteOnlyAdapterStream(IByteChannel channel)
        {
            cbb = channel;
        }

        public override bool CanRead
        {

            get 
	        {
	            bool result = false;
	            return result;
	        }
        }

        public override bool CanSeek 
        {

            get 
	        {
	            bool result = false;
	            return result;
	        }
        }

        public override bool CanWrite
        {

            get 
	        {
	            bool result = true;
	            return result;
	        }
        }

        public override long Length 
        {

            get 
	        {
	            throw new System.NotSupportedException("Length property not supported.");
	        }
        }
        
        public override long Position 
        {

            get 
	        {
	            throw new System.NotSupportedException("Position property not supported.");
	        }

            set 
	        {
	            throw new System.NotSupportedException("Length property not supported.");
	        }
        }
        
        public override void Close()
        {
            cbb.n();
        }
        
        public override void Flush()
        {
            cbb.R();
        }
        
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException("Reading not supported.");
        }
        
        public override int ReadByte()
        {
            throw new System.NotSupportedException("Reading not supported.");
        }
        
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seeking not supported.");
        }
        
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("SetLength not supported.");
        }
        
        /// <summary>
        /// The buffer range is forwarded unchanged to cbb.m.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            cbb.m(buffer, offset, count);
        }

        /// <summary>
        /// The byte widens to an int between 0 and 255 for cbb.t.
        /// </summary>
        public override void WriteByte(byte value)
        {
            cbb.t((int)value);
        }
    }
}
