/*
 * Finds probable primes by sieving the odd numbers just above a base value, and wraps a few
 * framework calls. A fixed sieve of small odd primes is built once and shared. A per-base sieve
 * uses those primes to mark the odd offsets that have a small factor. FindProbablePrime then tests
 * only the offsets left clear. AsyncOperationResult reports a completion state that is fixed when
 * it is built.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;
using nsoftware.Sys.Internal.Public;
namespace EltaFen {
    internal sealed class PrimeSieve {
        /// <summary>
        /// Holds the bit words and the number of bits in use; bit k stands for the odd number 2k+1
        /// in the shared sieve, and for y+2k+1 in a per-base sieve.
        /// </summary>
        private HuffmanNode.ScratchState state = new HuffmanNode.ScratchState();
        static PrimeSieve smallSieve = new PrimeSieve();
        private PrimeSieve() {
            this.state.Count = 9600;
            this.state.Values = new long[PrimeSieve.WordIndex(this.state.Count - 1) + 1];
            // Bit 0 stands for 1, which is not prime, so it is set by hand.
            this.SetBit(0);
            int i = 1;
            int p = 3;
            do {
                // Marking starts at bit i+p, which is p squared: for p=3 (i=1) that is bit 4, the
                // value 9. Each step of p bits moves the value by 2p, so 9, 15, 21 are marked.
                this.MarkMultiples(this.state.Count, i + p, p);
                i = this.NextClear(this.state.Count, i + 1);
                // The next clear bit is the next prime, so the loop stops once p reaches the bit
                // count.
                p = 2 * i + 1;
            } while (i > 0 && p < this.state.Count);
        }
        private static int WordIndex(int i) {
            return KeyUtility.k(i, 6);
        }
        private static long BitMask(int i) {
            return 1L << (i & 0x3F);
        }
        private bool IsSet(int i) {
            int num = PrimeSieve.WordIndex(i);
            return (this.state.Values[num] & PrimeSieve.BitMask(i)) != 0L;
        }
        private void SetBit(int i) {
            int index = PrimeSieve.WordIndex(i);
            this.state.Values[index] |= PrimeSieve.BitMask(i);
        }
        /// <summary>
        /// Scans upward from i1 for a clear bit below the limit i. It returns -1 when i1 is already
        /// at or past the limit, or when none is found.
        /// </summary>
        private int NextClear(int i, int i1) {
            if (i1 >= i)
                return -1;
            int num = i1;
            do {
                if (!this.IsSet(num))
                    return num;
                num++;
            } while (num < i - 1);
            return -1;
        }
        private void MarkMultiples(int ii, int i, int i1) {
            while (i < ii) {
                this.SetBit(i);
                i += i1;
            }
        }
        internal PrimeSieve(BigNumber y, int i) {
            this.state.Values = new long[PrimeSieve.WordIndex(i - 1) + 1];
            this.state.Count = i;
            // Bit 0 is set, so the first clear index is 1, which is the prime 3.
            int index = PrimeSieve.smallSieve.NextClear(PrimeSieve.smallSieve.state.Count, 0);
            int prime = index * 2 + 1;
            CultureDateParser remainder = new CultureDateParser();
            CultureDateParser quotient = new CultureDateParser();
            do {
                remainder.R(y.bjd);
                remainder.i(prime, quotient);
                int offset = prime - remainder.bki[remainder.h];
                // Bit k stands for y+2k+1, so only odd offsets have a bit. An even offset is moved
                // to the next hit, offset+prime, which is odd. For example, prime 5 with offset 2
                // gives 7, which marks bits 3, 8 and 13.
                if (offset % 2 == 0)
                    offset += prime;
                this.MarkMultiples(i, (offset - 1) / 2, prime);
                index = PrimeSieve.smallSieve.NextClear(PrimeSieve.smallSieve.state.Count, index + 1);
                prime = index * 2 + 1;
            } while (index > 0);
        }
        /// <summary>
        /// Tests each clear bit as the candidate y+offset, with offset 1 for bit 0 and 2 more for
        /// each later bit, and returns the first candidate that passes n. It returns null if none
        /// passes.
        /// </summary>
        internal BigNumber FindProbablePrime(BigNumber y, int i, Random random) {
            int offset = 1;
            for (int i1 = 0; i1 < this.state.Values.Length; i1++) {
                // After the complement, set bits in num are the offsets not yet ruled out.
                long num = ~this.state.Values[i1];
                for (int bit = 0; bit < 64; bit++) {
                    if ((num & 1L) == 1L) {
                        BigNumber candidate = y.R(BigNumber.L((long)offset));
                        if (candidate.n(i, random))
                            return candidate;
                    }
                    num = KeyUtility.Q(num, 1);
                    offset += 2;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Reports fixed state only. AsyncWaitHandle is null, so callers must poll IsCompleted or use a
    /// callback instead of waiting.
    /// </summary>
    internal sealed class AsyncOperationResult : IAsyncResult {
        internal object state;
        internal bool completedSynchronously;
        internal bool completed;
        internal AsyncOperationResult(object o) {
            this.state = o;
        }
        internal AsyncOperationResult(object o, bool b) : this(o) {
            this.completedSynchronously = b;
        }
        internal AsyncOperationResult(object o, bool b, bool b1) : this(o, b) {
            this.completed = b1;
        }
        public object AsyncState {
            get { return this.state; }
        }
        public bool CompletedSynchronously {
            get { return this.completedSynchronously; }
        }
        public bool IsCompleted {
            get { return this.completed; }
        }
        public WaitHandle AsyncWaitHandle {
            get {
                return null;
            }
        }
        internal static Type LoadType<T>(T typeName, int seed, char key) where T : class {
            // The casts through object throw InvalidCastException unless the argument is a string.
            return Type.GetType((string)(object)typeName);
        }
        internal static object ReadConfig<T>(T sectionName, int seed, char key) where T : class {
            return System.Configuration.ConfigurationSettings.GetConfig((string)(object)sectionName);
        }
        internal static byte[] EncryptData<T>(T rsa, byte[] bs, short seed, char key) where T : RSA {
            return rsa.EncryptValue(bs);
        }
        internal static bool ExportCertStore<T>(IntPtr store, CRYPT_BLOB blob, T password, uint flags, int seed, int key) where T : class {
            return WinSSL.PFXExportCertStore(store, blob, (string)(object)password, flags);
        }
        internal static bool TryParseShort<T, T1>(T text, NumberStyles styles, T1 provider, ref short s, char c, char c1) where T : class where T1 : IFormatProvider {
            return short.TryParse((string)(object)text, styles, (IFormatProvider)provider, out s);
        }
    }
}
