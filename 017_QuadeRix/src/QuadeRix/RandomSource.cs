/*
 * Wraps an RNGCryptoServiceProvider. Fill hands a buffer to it through Union.K, and NextInt builds
 * a bounded integer from four bytes obtained that way.
 */
using MelmeTro.FeedOps;
using System.Security.Cryptography;
namespace QuadeRix
{
    internal sealed class RandomSource
    {
        private RNGCryptoServiceProvider rng;
        public RandomSource()
        {
            this.rng = new RNGCryptoServiceProvider();
        }

        public void Fill(byte[] buffer)
        {
            Union.K<RandomNumberGenerator>(this.rng, buffer, 450, 446);
        }

        /// <summary>
        /// Joins the four bytes high byte first, keeps 28 bits (0..268435455) and reduces the
        /// result modulo bound, so it lies below a positive bound. A bound of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int NextInt(int bound)
        {
            byte[] array = new byte[4];
            this.Fill(array);
            long num = (array[0] << 24 | array[1] << 16 | array[2] << 8 | array[3]) & 268435455;
            int result = (int)(num % bound);
            return result;
        }
    }
}
