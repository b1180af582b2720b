/*
 * Marks composite odd numbers in a bit array, where bit i stands for the odd value 2i+1, so the
 * bits left clear are prime candidates. A static 9600-bit sieve is built once, and its clear bits
 * supply the odd steps used to sieve a second array of d bits for a given BigNumber. FindCandidate
 * then walks that array's clear bits in order and returns the first derived BigNumber that passes
 * a test at the given confidence, or null.
 */
namespace SyleNia
{
    sealed internal class PrimeSieve
    {
        int limit;
        readonly static PrimeSieve smallSieve;
        AsnExtendedElement.LongBuffer bits = new AsnExtendedElement.LongBuffer();

        static PrimeSieve()
        {
            AsnResolverElement.RegisterResolver();
            smallSieve = new PrimeSieve();
        }

        PrimeSieve()
        {
            limit = 9600;
            bits.l = new long[WordIndex(limit - 1) + 1];
            // Setting bit 0 keeps 1 from being treated as prime. With c=1 and v=3, marking starts
            // at index 4 (value 9) and steps 3 indices, which is 6 in value: 15, 21 and so on. The
            // loop stops when NextClear returns -1 or v reaches the limit.
            Set(0);
            int c = 1, v = 3;
            do
            {
                MarkMultiples(limit, c + v, v);
                c = NextClear(limit, c + 1);
                v = 2 * c + 1;
            } while (c > 0 && v < limit);
        }

        internal PrimeSieve(BigNumber x, int d)
        {
            bits.l = new long[WordIndex(d - 1) + 1];
            limit = d;
            int c = 0, v = smallSieve.NextClear(smallSieve.limit, c);
            int w = v * 2 + 1;
            // sieve    
            BitSieve h = new BitSieve();
            var r = new BitSieve();
            do
            {
                h.IE(x.E);
                h.Q(w, r);
                c = h.a[h.ali];
                c = w - c;
                // Adding w when c is even makes c odd, so (c-1)/2 is the bit index for the value
                // c. A step of w indices is a step of 2w in value.
                if (c % 2 == 0)
                {
                    c += w;
                }
                MarkMultiples(d, (c - 1) / 2, w);
                // When the small sieve has no clear index left, NextClear returns -1, and the loop
                // ends.
                v = smallSieve.NextClear(smallSieve.limit, v + 1);
                w = v * 2 + 1;
            } while (v > 0);
        }

        /// <summary>
        /// Get the index into bits.l.
        /// </summary> 
        static int WordIndex(int g)
        {
            return BitMath.I(g, 6); // sizeof(Int64) == 64, 2^6 == 64
        }

        /// <summary>
        /// Convert index to a long where the bit correspoding to index 
        /// is set to 1 and all other bits are 0.
        /// </summary>
        static long BitMask(int v)
        {
            return 1L << (v & 63); // sizeof(Int64) == 64, 2^6 == 64
        }

        // test whether the bit correponding to index is 1
        bool IsSet(int v)
        {
            int i = WordIndex(v);
            return (bits.l[i] & BitMask(v)) != 0; // bit is 0?
        }

        void Set(int v)
        {
            int i = WordIndex(v);
            bits.l[i] |= BitMask(v);
        }

        /// <summary>
        /// Scans from x while i stays below v-1 and returns the first clear index. Returns -1 if x
        /// is at or past v, or if no clear bit is found.
        /// </summary>
        int NextClear(int v, int x)
        {
            if (x >= v) return -1;
            int i = x;
            do
            {
                if (!IsSet(i))
                {
                    return i;
                }
                i++;
            } while (i < v - 1);
            return -1;
        }

        void MarkMultiples(int v, int x, int c)
        {
            for (; x < v; x += c)
            {
                Set(x);
            }
        }

        internal BigNumber FindCandidate(BigNumber x, int confidence, System.Random random)
        {
            int v = 1; // start at 1 to skip zero
            for (int d = 0; d < bits.l.Length; d++)
            {
                long c = ~bits.l[d];
                // v grows by 2 with each bit, so it stays 2*(64*d+i)+1, the odd value for the
                // current bit. Inverting the word makes clear bits test as 1.
                for (int i = 0; i < 64; i++, c = BitMath.P(c, 1), v += 2)
                {
                    // Find bits that are clear (prime)
                    if ((c & 1) != 1) continue;

                    BigNumber candidate = x.N(BigNumber.I((long)v));
                    if (candidate.g(confidence, random))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }
    }
}
