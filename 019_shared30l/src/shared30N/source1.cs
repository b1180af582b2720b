/*
 * Provides several 8-byte block cipher transforms, a DSA signer and verifier, three forwarding
 * stream wrappers and a DbCommand subclass. Each cipher class builds its key schedules once in its
 * constructor and then picks a block routine in ProcessBlocks, in most cases by cipher mode.
 * DsaSignatureAlgorithm keeps P, Q, G, Y and X as shared state: ImportParameters or a lazy
 * GenerateParameters fills them, and every Sign and Verify entry point ends in CreateSignature or
 * VerifySignature. The stream classes hold one inner stream and pass each call to helper methods
 * until Dispose releases it. SqliteCommand stores text, connection and transaction, binds
 * parameters by runtime type, and routes every Execute call through this.j.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.AppOps;
using MelmeTro.oputils;

namespace shared30N {
    internal sealed partial class SingleKeyCipher : BlockDecryptorBase {
        /// <summary>
        /// Passes the IV, 8 and 8, the mode and the padding to the base, so the key schedule R is
        /// the only state this class adds.
        /// </summary>
        internal SingleKeyCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            R = new uint[32];
            // DesCore.K reads the key from offset 0 into the 32-entry R; the multi-key classes
            // below call the same routine at offsets 8 and 16.
            DesCore.K(rgbKey, 0, R);
            ok = true;
            ol = true;
        }

        protected override void ProcessBlocks() {
            // CFB and OFB share one call and every other mode uses the other. In these feedback
            // modes the block function runs in one direction for both encryption and decryption,
            // which is why the mode decides the call.
            if (oz == CipherMode.CFB || oz == CipherMode.OFB)
                DesCore.S(ox, R);
            else
                DesCore.L(ox, R);
        }

        /// <summary>
        /// Both int arguments are ignored and the Key property of a is returned; a null a throws
        /// NullReferenceException.
        /// </summary>
        internal static byte[] GetKeyBytes(KeyedHashAlgorithm a, int guard1, int guard2) {
            return a.Key;
        }

        /// <summary>
        /// Forwards to DateTime.ParseExact with f, t and s; k1 and k2 are unused, and input that
        /// does not match f makes ParseExact throw FormatException.
        /// </summary>
        internal static System.DateTime ParseExactDate(string a, string f, IFormatProvider t, System.Globalization.DateTimeStyles s, int k1, int k2) {
            return System.DateTime.ParseExact(a, f, t, s);
        }
    }

    internal sealed class DsaSignatureAlgorithm : q {
        /// <summary>
        /// Two and TwoPow160 are filled once by the static constructor and are shared by every
        /// instance during parameter generation.
        /// </summary>
        private static readonly dX Two;
        private static readonly dX TwoPow160;
        /// <summary>
        /// Counts the P candidates tried for the current Q; GenerateParameters resets it each time
        /// a new Q is found.
        /// </summary>
        private int counter;
        /// <summary>
        /// The single KF instance used by GenerateParameters for seeds and by SignStream,
        /// SignBuffer and VerifyData, so all of these calls share it.
        /// </summary>
        private KF hash;
        private dX P;
        private dX Q;
        private dX G;
        private dX Y;
        /// <summary>
        /// Stays null after a public-only import; CreateSignature then refuses to sign, while
        /// VerifySignature can still run off Y.
        /// </summary>
        private dX X;
        private dX seed;
        /// <summary>
        /// Read only by ImportParameters, where it turns on the key-size test against
        /// LegalKeySizesValue.
        /// </summary>
        private bool useFipsKeySizes;

        public DsaSignatureAlgorithm() : this(false) {}
        /// <summary>
        /// Starts with no key material, so G stays null until ImportParameters or the first
        /// ExportParameters call, and signing and verifying throw until then.
        /// </summary>
        public DsaSignatureAlgorithm(bool useFIPSKeySizes) {
            counter = 0;
            hash = new KF();
            P = null;
            Q = null;
            G = null;
            Y = null;
            X = null;
            seed = null;
            this.useFipsKeySizes = false;
            this.useFipsKeySizes = useFIPSKeySizes;
            System.Security.Cryptography.KeySizes[] array1 = new System.Security.Cryptography.KeySizes[1];
            // Sizes from 512 to 1024 in steps of 64 are legal, nine in all; the default of 1024
            // sets how many hash outputs GenerateParameters combines into P.
            array1[0] = new System.Security.Cryptography.KeySizes(512, 1024, 64);
            LegalKeySizesValue = array1;
            KeySizeValue = 1024;
        }

        /// <summary>
        /// Checks state, draws a fresh random k on each call, truncates the digest, builds r and s,
        /// and returns their byte forms joined with r first. Because k is new each time, signing
        /// the same digest twice gives different signatures.
        /// </summary>
        public override byte[] CreateSignature(byte[] rgbHash) {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            if (G == null)
                throw new CryptographicException("DSA parameters not set.");
            if (X == null)
                throw new CryptographicException("Cannot sign without a private key.");
            // Q.So() divided by 8 sets both the byte length of k and the digest limit; a result of
            // 160 gives 20 bytes.
            int length = Q.So() / 8;
            dX kValue;
            // k is drawn again until it lies above dX.bzq and below Q.
            do {
                kValue = new dX(1, d.p(length));
            } while (kValue.LA(dX.bzq) <= 0 || kValue.LA(Q) >= 0);
            // A longer digest keeps only its leading bytes: with a limit of 20, a 32-byte digest
            // loses its last 12. Array.Resize assigns a new array to the local parameter, so the
            // caller's array is left as it was.
            if (rgbHash.Length > Q.So() / 8) Array.Resize(ref rgbHash, Q.So() / 8);
            dX digest = new dX(1, rgbHash);
            // r is built from G, k, P and Q first; s then combines the value named kInverse with
            // the digest combined with X and r, so r must exist before sum and s are formed.
            dX r = G.Km(kValue, P).Ae(Q);
            dX kInverse = kValue.Ad(Q);
            dX sum = digest.AA(X.Av(r));
            dX s = kInverse.Av(sum).Ae(Q);
            // d.q gives each part's byte form without forcing a fixed width here, so sigBytes is
            // exactly as long as the two forms added together.
            byte[] rBytes = d.q(r);
            byte[] sBytes = d.q(s);
            byte[] sigBytes = new byte[rBytes.Length + sBytes.Length];
            ArrayCopier.H(rBytes, 0, sigBytes, 0, rBytes.Length);
            ArrayCopier.H(sBytes, 0, sigBytes, rBytes.Length, sBytes.Length);
            return sigBytes;
        }

        /// <summary>
        /// The outer loop derives Q from a random seed, the inner loop tries up to 4096 P
        /// candidates for that Q, and then G, X and Y are derived in turn from the result.
        /// </summary>
        private void GenerateParameters() {
            // Uses the nested SecureRandom, so every seed and private-key draw comes from
            // RandomNumberGenerator instead of the default pseudo-random generator.
            Random rnd = new SecureRandom();
            // The seed is 20 bytes, the same width as the QBytes built from its hashes.
            byte[] array = new byte[20];
            bool found = false;
            while (!found) {
                while (true) {
                    WF.W(rnd, array, 728, 672);
                    seed = new dX(1, array);
                    // nextSeed is the seed combined with dX.bzr and TwoPow160; its hash b is mixed
                    // below with the hash a of the original seed.
                    byte[] nextSeed = d.q(seed.AA(dX.bzr).Ae(TwoPow160));
                    byte[] a = GA.A(hash, array, 604, 576);
                    byte[] b = GA.A(hash, nextSeed, 87, 75);
                    byte[] QBytes = new byte[20];
                    int i = 0;
                    // Each of the 20 QBytes is the XOR of the matching bytes of a and b, so both
                    // hash outputs must be at least 20 bytes long.
                    while (i < QBytes.Length) {
                        QBytes[i] = (byte)(a[i] ^ b[i]);
                        i++;
                    }
                    // The high bit of the first byte and the low bit of the last byte are forced
                    // to 1 whatever the hashes produced.
                    QBytes[0] |= 128;
                    QBytes[19] |= 1;
                    Q = new dX(1, QBytes);
                    // Only a candidate passing Q.LS(20) leaves this loop; otherwise a new seed is
                    // drawn and the whole Q derivation repeats.
                    if (Q.LS(20)) break;
                }
                int offset = 2;
                // For the default size, n = 1023 / 160 = 6 and remainder = 1023 % 160 = 63, so
                // seven hash outputs (k = 0 to 6) feed w and the last one is cut with remainder.
                // For 512, n = 3 and remainder = 31.
                int n = (KeySizeValue - 1) / 160;
                int remainder = (KeySizeValue - 1) % 160;
                dX w = null;
                counter = 0;
                // If none of the 4096 attempts passes, found stays false and the outer loop starts
                // over with a new seed and a new Q.
                while (counter < 4096) {
                    int k = 0;
                    while (k <= n) {
                        // Each hash input mixes the seed with offset and k, so every k within an
                        // attempt, and every attempt, hashes a different value.
                        byte[] bytes = d.q(seed.AA(dX.AK((long)offset)).AA(dX.AK((long)k)).Ae(TwoPow160));
                        dX v = new dX(1, GA.A(hash, bytes, 541, 513));
                        // The first output starts w, the last is first combined with
                        // Two.Am(remainder), and each middle output is combined with Two.Am(k *
                        // 160) before joining w.
                        if (k == 0) {
                            w = v;
                        } else if (k == n) {
                            w = w.AA(v.Ae(Two.Am(remainder)).Av(Two.Am(k * 160)));
                        } else {
                            w = w.AA(v.Av(Two.Am(k * 160)));
                        }
                        k++;
                    }
                    // x joins w with Two.Am(KeySizeValue - 1), c comes from x against Two and Q,
                    // and the candidate P is derived from x, c and dX.bzr.
                    dX x = w.AA(Two.Am(KeySizeValue - 1));
                    dX c = x.Ae(Two.Av(Q));
                    P = x.AL(c.AL(dX.bzr));
                    // A candidate is kept only if its LA test against Two.Am(KeySizeValue - 1) is
                    // not negative and P.LS(10) holds; the break leaves the counter loop and found
                    // ends the outer one.
                    if (P.LA(Two.Am(KeySizeValue - 1)) >= 0 && P.LS(10)) {
                        found = true;
                        break;
                    }
                    // offset moves on by n + 1, which is 7 at the default size, so the next
                    // attempt starts past every value the previous attempt hashed.
                    offset = offset + n + 1;
                    counter++;
                }
            }
            // h starts at Two and steps by dX.bzr; e is computed once from P, dX.bzr and Q, and
            // the first h whose G passes the LA test against dX.bzr is kept.
            dX h = Two;
            dX e = P.AL(dX.bzr).AX(Q);
            while (h.LA(P.AL(dX.bzr)) < 0) {
                G = h.Km(e, P);
                if (G.LA(dX.bzr) > 0) break;
                h = h.AA(dX.bzr);
            }
            // X is drawn with 160 and the secure generator under the same bounds test as k in
            // CreateSignature; Y is then derived from G, X and P so the pair matches.
            do {
                X = new dX(160, rnd);
            } while (X.LA(dX.bzq) <= 0 || X.LA(Q) >= 0);
            Y = G.Km(X, P);
        }

        /// <summary>
        /// On a fresh instance with nothing set, the first export generates a new key pair at
        /// KeySizeValue, which can take many loop rounds.
        /// </summary>
        public override DSAParameters ExportParameters(bool includePrivateParameters) {
            if (G == null)
                GenerateParameters();
            DSAParameters parameters = default(DSAParameters);
            parameters.P = d.q(P);
            parameters.Q = d.q(Q);
            parameters.G = d.q(G);
            parameters.Y = d.q(Y);
            // Without the flag X stays null in the returned structure, so the result carries only
            // public values.
            if (includePrivateParameters)
                parameters.X = d.q(X);
            return parameters;
        }

        /// <summary>
        /// All checks run before any field is written, so a rejected structure leaves the current
        /// key in place.
        /// </summary>
        public override void ImportParameters(DSAParameters parameters) {
            dX pValue = null;
            dX qValue = null;
            // The && chain runs left to right, so pValue and qValue are assigned only after their
            // arrays are known to be non-null, and each must give a nonzero SY(). G must be
            // present, with at least one of Y and X.
            bool valid = parameters.P != null && (pValue = new dX(1, parameters.P)).SY() != 0
                && parameters.Q != null && (qValue = new dX(1, parameters.Q)).SY() != 0
                && parameters.G != null && (parameters.Y != null || parameters.X != null);
            if (!valid)
                throw new CryptographicException("Specified DSA parameters are invalid.");
            // Runs only when useFipsKeySizes is set: pValue.Su() is tested against
            // LegalKeySizesValue and d.KA is called on failure.
            if (useFipsKeySizes && !d.W(LegalKeySizesValue, pValue.Su()))
                d.KA(LegalKeySizesValue);
            P = pValue;
            Q = qValue;
            G = new dX(1, parameters.G);
            // A missing Y or X clears the old value instead of keeping it, so a public-only import
            // drops any private key held before.
            if (parameters.Y != null)
                Y = new dX(1, parameters.Y);
            else
                Y = null;
            if (parameters.X != null)
                X = new dX(1, parameters.X);
            else
                X = null;
        }

        public byte[] SignStream(ByteSink inputStream) {
            // The stream is digested with the shared hash through eK.K, and that digest is signed.
            byte[] hashValue = eK.K(hash, inputStream, 18, 31);
            return CreateSignature(hashValue);
        }

        public byte[] SignData(byte[] input) {
            // A null input throws NullReferenceException at input.Length, before any hashing.
            return SignBuffer(input, 0, input.Length);
        }

        public byte[] SignBuffer(byte[] buffer, int offset, int count) {
            byte[] hashValue = ItemStreamFileService.L(hash, buffer, offset, count, 107, 90);
            return CreateSignature(hashValue);
        }

        public byte[] SignHash(byte[] rgbHash, string str) {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            // A null str skips the check; otherwise it must match "SHA1" or its dotted identifier
            // form through GetSettings.K.
            if (str != null && !GetSettings.K(str, "SHA1", 504, 423) && !GetSettings.K(str, "1.3.14.3.2.26", 197, 154))
                throw new CryptographicException("DSA signatures require SHA1.");
            return CreateSignature(rgbHash);
        }

        public bool VerifyData(byte[] rgbData, byte[] rgbSignature) {
            // rgbData is hashed with the shared hash through GA.A; unlike VerifyHash, no algorithm
            // name is checked.
            return VerifySignature(GA.A(hash, rgbData, 164, 184), rgbSignature);
        }

        public bool VerifyHash(byte[] rgbHash, string str, byte[] rgbSignature) {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            if (str != null && !GetSettings.K(str, "SHA1", 16, 79) && !GetSettings.K(str, "1.3.14.3.2.26", 736, 703))
                throw new CryptographicException("DSA signatures require SHA1.");
            return VerifySignature(rgbHash, rgbSignature);
        }

        /// <summary>
        /// Null arguments and unset parameters throw, but an out-of-range r or s returns false.
        /// </summary>
        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature) {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            if (rgbSignature == null)
                throw new ArgumentNullException("rgbSignature");
            if (G == null)
                throw new CryptographicException("DSA parameters not set.");
            // The first 20 bytes of rgbSignature are read as r and the next 20 as s.
            byte[] rSig = new byte[20];
            ArrayCopier.H(rgbSignature, 0, rSig, 0, 20);
            byte[] sSig = new byte[20];
            ArrayCopier.H(rgbSignature, 20, sSig, 0, 20);
            dX r = new dX(1, rSig);
            dX s = new dX(1, sSig);
            if (r.LA(dX.bzq) <= 0 || r.LA(Q) >= 0 || s.LA(dX.bzq) <= 0 || s.LA(Q) >= 0)
                return false;
            // Truncated exactly as in CreateSignature, so a digest that was cut when signing is
            // cut the same way when checked.
            if (rgbHash.Length > Q.So() / 8) Array.Resize(ref rgbHash, Q.So() / 8);
            dX digest = new dX(1, rgbHash);
            dX w = s.Ad(Q);
            dX u1 = digest.Av(w).Ae(Q);
            dX u2 = r.Av(w).Ae(Q);
            dX gu1 = G.Km(u1, P);
            // When only X was imported, the value used in place of Y is derived from G, X and P on
            // each call instead of being stored.
            dX yu2 = (Y ?? G.Km(X, P)).Km(u2, P);
            dX v = gu1.Av(yu2).Ae(P).Ae(Q);
            // v is reduced by P and then by Q, and the verdict is whatever qq.K returns for v and
            // r.
            return qq.K(v, r, 501, 473);
        }

        public override string KeyExchangeAlgorithm {
            // Always null: this class offers no key-exchange form.
            get { return null; }
        }

        public override string SignatureAlgorithm {
            // Returns the XML Signature identifier for DSA with SHA-1.
            get { return "http://www.w3.org/2000/09/xmldsig#dsa-sha1"; }
        }

        /// <summary>
        /// Dispose(bool) is empty, so finalization releases nothing.
        /// </summary>
        ~DsaSignatureAlgorithm() {
            Dispose(false);
        }

        protected override void Dispose(bool disposing) { }

        /// <summary>
        /// Builds Two and TwoPow160 once, before any instance uses them.
        /// </summary>
        static DsaSignatureAlgorithm() {
            Two = dX.AK(2L);
            TwoPow160 = Two.Am(160);
        }

        /// <summary>
        /// A Random subclass backed by RandomNumberGenerator, so WF.W and new dX(160, rnd) draw
        /// from the system generator.
        /// </summary>
        private sealed class SecureRandom : Random {
            private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

            public override int Next() {
                byte[] buffer = new byte[4];
                generator.GetBytes(buffer);
                // Clearing the sign bit gives 0 to int.MaxValue, and mapping int.MaxValue to 0
                // keeps results below int.MaxValue as Random.Next requires; 0 is therefore twice
                // as likely as any other value.
                int value = BitConverter.ToInt32(buffer, 0) & int.MaxValue;
                return value == int.MaxValue ? 0 : value;
            }

            protected override double Sample() {
                // Because Next stays below int.MaxValue, the sample lies in [0, 1).
                return Next() / (double)int.MaxValue;
            }

            public override void NextBytes(byte[] buffer) {
                generator.GetBytes(buffer);
            }
        }
    }

    internal sealed partial class SimpleKeyCipher : BlockCipherTransform {
        /// <summary>
        /// A single schedule, ta, comes from Kd.m, and ProcessBlocks uses the same Kd.X call for
        /// every mode and direction.
        /// </summary>
        internal SimpleKeyCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            ta = Kd.m(rgbKey);
            ok = true;
            ol = true;
        }

        protected override void ProcessBlocks() {
            Kd.X(ox, ta);
        }
    }

    internal sealed partial class CommandAccessor : BlockDecryptorBase {
        /// <summary>
        /// Builds the schedule R through Kd.m; ProcessBlocks then picks Kd.X or Kd.t by mode.
        /// </summary>
        internal CommandAccessor(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            if (oz == CipherMode.CFB || oz == CipherMode.OFB)
                R = Kd.m(rgbKey);
            else
                R = Kd.m(rgbKey);
            ok = true;
            ol = true;
        }

        protected override void ProcessBlocks() {
            // Feedback modes use Kd.X, the call SimpleKeyCipher uses for everything; all other
            // modes use Kd.t.
            if (oz == CipherMode.CFB || oz == CipherMode.OFB)
                Kd.X(ox, R);
            else
                Kd.t(ox, R);
        }

        /// <summary>
        /// Returns a.Parameters; b and c are unused.
        /// </summary>
        internal static System.Data.Common.DbParameterCollection GetParameters(System.Data.Common.DbCommand a, int b, int c) {
            return a.Parameters;
        }
    }

    internal sealed partial class TripleKeyCipher : BlockCipherTransform {
        /// <summary>
        /// Builds schedules from key offsets 0, 8 and 16. A 24-byte key gives three separate
        /// schedules; any other length reuses the first as the third, so a 16-byte key runs as
        /// first, second, first.
        /// </summary>
        internal TripleKeyCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            vi = new uint[32];
            K = new uint[32];
            S = new uint[32];
            DesCore.K(rgbKey, 0, vi);
            DesCore.K(rgbKey, 8, K);
            if (rgbKey.Length == 24) {
                S = new uint[32];
                DesCore.K(rgbKey, 16, S);
            }
            else {
                S = vi;
            }
            ok = true;
            ol = true;
        }

        protected override void ProcessBlocks() {
            // Every mode calls Kp.R with the schedules in the order vi, K, S.
            Kp.R(ox, vi, K, S);
        }
    }

    internal sealed partial class DoubleKeyCipher : BlockDecryptorBase {
        /// <summary>
        /// Uses the same key layout as TripleKeyCipher, but derives from BlockDecryptorBase and
        /// picks its block routine by mode.
        /// </summary>
        internal DoubleKeyCipher(byte[] rgbKey, byte[] rgbIV, CipherMode mode, PaddingMode padding)
            : base(rgbIV, 8, 8, mode, padding)
        {
            R = new uint[32];
            vk = new uint[32];
            S = new uint[32];
            DesCore.K(rgbKey, 0, R);
            DesCore.K(rgbKey, 8, vk);
            if (rgbKey.Length == 24) {
                S = new uint[32];
                DesCore.K(rgbKey, 16, S);
            }
            else {
                S = R;
            }
            ok = true;
            ol = true;
        }

        protected override void ProcessBlocks() {
            // CFB and OFB use Kp.R, as TripleKeyCipher does for all modes; other modes use Kp.K
            // with the same schedule order.
            if (oz == CipherMode.CFB || oz == CipherMode.OFB)
                Kp.R(ox, R, vk, S);
            else
                Kp.K(ox, R, vk, S);
        }
    }

    internal sealed class RequestStreamFileService : MelmeTro.RSBFileService {
        /// <summary>
        /// Wraps the stream obtained from an HttpWebRequest and ties the request's cleanup to this
        /// stream's Dispose.
        /// </summary>
        private sealed class HttpRequestStream : System.IO.Stream {
            private System.Net.HttpWebRequest request;
            private System.IO.Stream stream;

            public HttpRequestStream(System.Net.HttpWebRequest source) {
                request = source;
                // The "POST" verb is passed to the request before the stream is obtained from it,
                // and this constructor keeps that order.
                ItemStreamFileService.X(request, "POST", 519, 526);
                stream = MelmeTro.FeedOps.Concat.K(source, 332, 281);
            }
            /// <summary>
            /// Closes the inner stream and then passes the request to KZ.R; setting stream to null
            /// makes any later Dispose call skip both steps.
            /// </summary>
            protected override void Dispose(bool disposing) {
                if (disposing && stream != null) {
                    mZ.K(stream, 938, 1007);
                    KZ.R(request, 860, 818);
                    stream = null;
                }
            }
            /// <summary>
            /// This member and each one after it forward to the inner stream through a helper, so
            /// seeking, length and position behave however the inner stream supports them.
            /// </summary>
            public override int EndRead(IAsyncResult asyncResult) {
                return FN.K(stream, asyncResult, 984, 935);
            }
            public override void EndWrite(IAsyncResult asyncResult) {
                Au.K(stream, asyncResult, 166, 220);
            }
            public override void Flush() {
                GF.S(stream, 316, 364);
            }
            public override int Read(byte[] array, int offset, int count) {
                return KS.R(stream, array, offset, count, 635, 523);
            }
            public override int ReadByte() {
                return XK.S(stream, 239, 143);
            }
            public override long Seek(long offset, System.IO.SeekOrigin origin) {
                return StringUtil.v(stream, offset, origin, 555, 581);
            }
            public override void SetLength(long value) {
                qj.K(stream, value, 155, 211);
            }
            public override void Write(byte[] array, int offset, int count) {
                tS.R(stream, array, offset, count, 887, 830);
            }
            public override void WriteByte(byte value) {
                oc.K(stream, value, 780, 806);
            }
            public override bool CanWrite { get { return MelmeTro.BeldeVio.WriteItem.S(stream, 132, 189); } }
            public override bool CanRead { get { return ParameterBufferClearer.v(stream, 101, 43); } }
            public override bool CanSeek { get { return FW.R(stream, 381, 338); } }
            public override long Length { get { return vv.R(stream, 696, 653); } }
            public override long Position {
                get { return Fd.R(stream, 848, 829); }
                set { MelmeTro.BeldeVio.ReadItem.R(stream, value, 638, 595); }
            }
        }
    }

    internal sealed partial class ItemStreamFileService : MelmeTro.RSBFileService {
        /// <summary>
        /// Obtains its inner stream from a provider built from the source and releases both
        /// together on Dispose.
        /// </summary>
        private sealed class ItemStream : System.IO.Stream {
            private ItemStreamFileService.j provider;
            private System.IO.Stream stream;

            public ItemStream(ItemStreamFileService.b source) {
                provider = new ItemStreamFileService.j(source);
                stream = provider.Ld();
            }
            /// <summary>
            /// Closes the inner stream through Ac.K before calling provider.Lc(); setting stream to
            /// null makes a repeated Dispose skip both steps.
            /// </summary>
            protected override void Dispose(bool disposing) {
                if (disposing && stream != null) {
                    Ac.K(stream, 862, 776);
                    provider.Lc();
                    stream = null;
                }
            }
            /// <summary>
            /// Like every member after it, this forwards to the inner stream through a helper.
            /// </summary>
            public override int EndRead(IAsyncResult asyncResult) {
                return FN.K(stream, asyncResult, 602, 549);
            }
            public override void EndWrite(IAsyncResult asyncResult) {
                Au.K(stream, asyncResult, 307, 329);
            }
            public override void Flush() {
                GF.S(stream, 169, 249);
            }
            public override int Read(byte[] array, int offset, int count) {
                return KS.R(stream, array, offset, count, 541, 621);
            }
            public override int ReadByte() {
                return XK.S(stream, 668, 764);
            }
            public override long Seek(long offset, System.IO.SeekOrigin origin) {
                return StringUtil.v(stream, offset, origin, 977, 959);
            }
            public override void SetLength(long value) {
                qj.K(stream, value, 340, 284);
            }
            public override void Write(byte[] array, int offset, int count) {
                tS.R(stream, array, offset, count, 73, 0);
            }
            public override void WriteByte(byte value) {
                oc.K(stream, value, 411, 433);
            }
            public override bool CanWrite { get { return MelmeTro.BeldeVio.WriteItem.S(stream, 42, 19); } }
            public override bool CanRead { get { return ParameterBufferClearer.v(stream, 377, 311); } }
            public override bool CanSeek { get { return FW.R(stream, 403, 444); } }
            public override long Length { get { return vv.R(stream, 553, 540); } }
            public override long Position {
                get { return Fd.R(stream, 246, 155); }
                set { MelmeTro.BeldeVio.ReadItem.R(stream, value, 808, 773); }
            }
        }
    }

    internal sealed partial class ResultStreamFileService : MelmeTro.RSBFileService {
        /// <summary>
        /// Same pattern as ItemStream, but the provider is a KK built from a KR and the stream
        /// comes from LW.
        /// </summary>
        private sealed class ResultStream : System.IO.Stream {
            private ResultStreamFileService.KK provider;
            private System.IO.Stream stream;

            public ResultStream(ResultStreamFileService.KR source) {
                provider = new ResultStreamFileService.KK(source);
                stream = provider.LW();
            }
            /// <summary>
            /// Closes the stream before calling provider.Lc(); setting stream to null makes later
            /// calls skip both steps.
            /// </summary>
            protected override void Dispose(bool disposing) {
                if (disposing && stream != null) {
                    Ac.K(stream, 38, 112);
                    provider.Lc();
                    stream = null;
                }
            }
            public override int EndRead(IAsyncResult asyncResult) {
                return FN.K(stream, asyncResult, 700, 707);
            }
            public override void EndWrite(IAsyncResult asyncResult) {
                Au.K(stream, asyncResult, 992, 922);
            }
            public override void Flush() {
                GF.S(stream, 801, 881);
            }
            public override int Read(byte[] array, int offset, int count) {
                return shared30N.KS.R(stream, array, offset, count, 537, 617);
            }
            public override int ReadByte() {
                return XK.S(stream, 761, 665);
            }
            public override long Seek(long offset, System.IO.SeekOrigin origin) {
                return StringUtil.v(stream, offset, origin, 864, 782);
            }
            public override void SetLength(long value) {
                qj.K(stream, value, 906, 962);
            }
            public override void Write(byte[] array, int offset, int count) {
                tS.R(stream, array, offset, count, 929, 1000);
            }
            public override void WriteByte(byte value) {
                oc.K(stream, value, 852, 894);
            }
            public override bool CanWrite { get { return MelmeTro.BeldeVio.WriteItem.S(stream, 901, 956); } }
            public override bool CanRead { get { return ParameterBufferClearer.v(stream, 584, 518); } }
            public override bool CanSeek { get { return FW.R(stream, 722, 765); } }
            public override long Length { get { return vv.R(stream, 684, 665); } }
            public override long Position {
                get { return Fd.R(stream, 962, 943); }
                set { MelmeTro.BeldeVio.ReadItem.R(stream, value, 153, 180); }
            }
        }
    }

    internal partial class SqliteCommand : System.Data.Common.DbCommand, System.ICloneable {
        /// <summary>
        /// Set only by Prepare and cleared whenever CommandText changes.
        /// </summary>
        private bool prepared;
        private bool designTimeVisible;
        private string commandText;
        private SqliteConnectionHandle connection;
        private jK transaction;
        private int commandTimeout;
        private System.Data.CommandType commandType;
        private System.Data.UpdateRowSource updatedRowSource;
        /// <summary>
        /// Stays null until Parameters is first read.
        /// </summary>
        private bq parameters;

        /// <summary>
        /// Starts with empty text and no connection, transaction or parameters, with
        /// designTimeVisible true.
        /// </summary>
        public SqliteCommand() {
            prepared = false;
            designTimeVisible = true;
            commandText = "";
        }

        public SqliteCommand(string szSql) {
            prepared = false;
            designTimeVisible = true;
            commandText = szSql;
        }

        public SqliteCommand(string szSql, SqliteConnectionHandle conn) {
            prepared = false;
            designTimeVisible = true;
            commandText = szSql;
            connection = conn;
        }

        public SqliteCommand(string szSql, SqliteConnectionHandle conn, jK tr) {
            prepared = false;
            designTimeVisible = true;
            commandText = szSql;
            connection = conn;
            transaction = tr;
        }

        public override string CommandText {
            get { return commandText; }
            // Changing the text clears prepared, so Prepare sets it again afterwards.
            set { commandText = value; prepared = false; }
        }

        public override int CommandTimeout {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        public override System.Data.CommandType CommandType {
            get { return commandType; }
            set { commandType = value; }
        }

        protected override System.Data.Common.DbConnection DbConnection {
            get { return connection; }
            // A connection of another type makes the cast throw InvalidCastException; null is
            // accepted.
            set { connection = (SqliteConnectionHandle)value; }
        }

        public new SqliteConnectionHandle Connection {
            get { return connection; }
            set { connection = value; }
        }

        /// <summary>
        /// Created lazily on first read, so if Parameters is never read, parameters stays null and
        /// BindParameters returns at once.
        /// </summary>
        public new bq Parameters {
            get {
                if (parameters == null) {
                    parameters = new bq();
                }
                return parameters;
            }
        }

        protected override System.Data.Common.DbTransaction DbTransaction {
            get { return transaction; }
            // A transaction that is not a jK makes the cast throw InvalidCastException.
            set { transaction = (jK)value; }
        }

        public override bool DesignTimeVisible {
            get { return designTimeVisible; }
            set { designTimeVisible = value; }
        }

        public override System.Data.UpdateRowSource UpdatedRowSource {
            get { return updatedRowSource; }
            set { updatedRowSource = value; }
        }

        /// <summary>
        /// Does nothing when parameters is null or jG.S returns 0; otherwise binds each placeholder
        /// of ppStmt in turn, stopping with an exception at the first type it cannot handle or the
        /// first failed bind.
        /// </summary>
        private void BindParameters(bX.mr ppStmt) {
            if (parameters == null || jG.S(parameters, 267, 358) == 0) {
                return;
            }
            int nParams = bX.YS(ppStmt);
            // Placeholder indices are 1-based, so i runs from 1 to nParams inclusive, while the
            // positional lookup uses i - 1: placeholder 1 takes collection entry 0.
            for (int i = 1; i <= nParams; i++) {
                string name = bX.NZ(ppStmt, i);
                bY dbp = null;
                // When cX.A accepts the name, the parameter is taken by position; otherwise it is
                // looked up by name.
                if (!cX.A(name, 192, 224)) {
                    dbp = Aq.A(parameters, name, 528, 536) as bY;
                }
                else {
                    dbp = MelmeTro.oputils.sqlite.SqliteDatabase.GetParameterAt(parameters, i - 1, 332, 373) as bY;
                }
                // A null Value is bound through bX.Nj and does not go through the result check
                // below.
                if (dbp.Value == null) {
                    bX.Nj(ppStmt, i);
                }
                else {
                    // The runtime type, possibly replaced through IX.S when SignScript.L accepts
                    // it, drives the chain below; the first matching branch wins, so the order of
                    // tests matters.
                    Type type = Aes128Cipher.GetObjectType(dbp.Value, 584, 581);
                    if (MelmeTro.BeldeVio.SignScript.L(type, 633, 533)) {
                        type = IX.S(type, 123, 102);
                    }
                    bN res;
                    if (type.Equals(typeof(string))) {
                        string value = (string)dbp.Value;
                        res = bX.AL(ppStmt, i, value, -1, null);
                    }
                    else if (type.Equals(typeof(DBNull))) {
                        res = bX.Nj(ppStmt, i);
                    }
                    else if (type.Equals(typeof(bool))) {
                        bool value = (bool)dbp.Value;
                        // Booleans are stored as 1 or 0.
                        res = bX.eH(ppStmt, i, value ? 1 : 0);
                    }
                    else if (type.Equals(typeof(byte))) {
                        res = bX.eH(ppStmt, i, (byte)dbp.Value);
                    }
                    else if (type.Equals(typeof(char))) {
                        // A char is bound as its numeric code, so 'A' becomes 65.
                        res = bX.eH(ppStmt, i, (int)((char)dbp.Value));
                    }
                    else if (MelmeTro.BeldeVio.SignScript.L(type, 861, 817)) {
                        res = bX.eH(ppStmt, i, (int)dbp.Value);
                    }
                    else if (type.Equals(typeof(short))) {
                        res = bX.eH(ppStmt, i, (short)dbp.Value);
                    }
                    else if (type.Equals(typeof(int))) {
                        res = bX.eH(ppStmt, i, (int)dbp.Value);
                    }
                    else if (type.Equals(typeof(sbyte))) {
                        res = bX.eH(ppStmt, i, (sbyte)dbp.Value);
                    }
                    else if (type.Equals(typeof(ushort))) {
                        res = bX.eH(ppStmt, i, (ushort)dbp.Value);
                    }
                    else if (type.Equals(typeof(DateTime))) {
                        DateTime value = (DateTime)dbp.Value;
                        // DateTime is bound as text in the format "yyyy-MM-dd HH:mm:ss.fff", so
                        // anything finer than milliseconds is dropped.
                        res = bX.AL(ppStmt, i, GR.A(ref value, "yyyy-MM-dd HH:mm:ss.fff", 643, 682), -1, null);
                    }
                    else if (type.Equals(typeof(decimal))) {
                        // A decimal is bound as text, formatted with the provider from eu.K and
                        // with the length HH.R gives, so its digits are not converted to double.
                        string value = ((decimal)dbp.Value).ToString(eu.K(51, 69));
                        res = bX.AL(ppStmt, i, value, HH.R(value, 60, 23), null);
                    }
                    else if (type.Equals(typeof(double))) {
                        res = bX.eX(ppStmt, i, (double)dbp.Value);
                    }
                    else if (type.Equals(typeof(float))) {
                        // A float is widened to double and uses the same call as double.
                        res = bX.eX(ppStmt, i, (double)((float)dbp.Value));
                    }
                    else if (type.Equals(typeof(uint))) {
                        // A uint goes through et like long rather than through eH, so values above
                        // int.MaxValue, up to 4294967295, are not cast into int.
                        res = bX.et(ppStmt, i, (uint)dbp.Value);
                    }
                    else if (type.Equals(typeof(long))) {
                        res = bX.et(ppStmt, i, (long)dbp.Value);
                    }
                    else if (type.Equals(typeof(byte[]))) {
                        byte[] value = (byte[])dbp.Value;
                        // A byte array is bound with its full length.
                        res = bX.Av(ppStmt, i, value, value.Length, null);
                    }
                    else if (type.Equals(typeof(System.Guid))) {
                        // A Guid is bound as its string form, with that string's length.
                        res = bX.AL(ppStmt, i, dbp.Value.ToString(), dbp.Value.ToString().Length, null);
                    }
                    else {
                        // Any other type throws, and placeholders bound earlier in the loop stay
                        // bound.
                        throw new System.ApplicationException("Unkown Parameter Type");
                    }
                    // Any result other than bN.R throws, with the result appended to the message.
                    if (res != bN.R) {
                        throw new System.ApplicationException("Sqlite error in bind " + res);
                    }
                }
            }
        }

        private void ExecuteStatement(bX.mr ppStmt) {
            int changes;
            IntPtr tail;
            IntPtr handle;
            // Runs ppStmt through this.m and discards the changes, tail and handle it outputs.
            this.m(ppStmt, out changes, out tail, out handle);
        }

        object System.ICloneable.Clone() {
            // The copy gets only the text, connection and transaction; parameters, timeout,
            // command type and prepared start fresh.
            return new SqliteCommand(commandText, connection, transaction);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Cancel() {}

        /// <summary>
        /// Only sets prepared; no statement is compiled here.
        /// </summary>
        public override void Prepare() {
            if (!prepared) {
                prepared = true;
            }
        }

        protected override System.Data.Common.DbParameter CreateDbParameter() {
            return new bY();
        }

        public override int ExecuteNonQuery() {
            int n;
            // Passes false to this.j, so no reader is kept, and returns the count j outputs.
            this.j(System.Data.CommandBehavior.Default, false, out n);
            int r = n;
            return r;
        }

        /// <summary>
        /// Returns column 0 of the first row, or null when there is no reader or ReaderAdvancer.S
        /// reports no row.
        /// </summary>
        public override object ExecuteScalar() {
            bW reader = this.ExecuteReader();
            object obj;
            if (reader == null || !ReaderAdvancer.S(reader, 421, 449)) {
                obj = null;
            }
            else {
                object val = Z.N(reader, 0, 619, 524);
                ReaderDisposer.K(reader, 811, 784);
                obj = val;
            }
            return obj;
        }

        public bW ExecuteReaderCore(System.Data.CommandBehavior behavior) {
            int rows;
            // Makes the same this.j call as ExecuteNonQuery but with true, returning the reader
            // and ignoring the row count.
            bW reader = this.j(behavior, true, out rows);
            return reader;
        }

        public bW ExecuteReader() {
            bW reader = this.ExecuteReaderCore(System.Data.CommandBehavior.Default);
            return reader;
        }

        protected override System.Data.Common.DbDataReader ExecuteDbDataReader(System.Data.CommandBehavior behavior) {
            // DbCommand.ExecuteReader arrives here, carrying the caller's behavior through to
            // ExecuteReaderCore.
            System.Data.Common.DbDataReader reader = this.ExecuteReaderCore(behavior);
            return reader;
        }

        public int GetConnectionTimeout() {
            // Reads connection.K; with no connection set this throws NullReferenceException.
            int timeout = connection.K;
            return timeout;
        }
    }
}
