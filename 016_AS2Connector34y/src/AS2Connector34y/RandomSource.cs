/*
 * Supplies cryptographic randomness from one RNGCryptoServiceProvider kept in shared state:
 * FillRandom fills a buffer, and NextBounded reduces four fresh bytes to a value below the bound.
 */
namespace AS2Connector34y
{
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Security.Cryptography;
    using System.Text;
    using nsoftware.Sys.Internal.Public;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class RandomSource
    {
        private CertRef.RandomState state;
        public RandomSource()
        {
            RandomSource source = this;
            RandomNumberGenerator generator = new RNGCryptoServiceProvider();
            source.state.w = generator as RNGCryptoServiceProvider;
        }

        public void FillRandom(byte[] data)
        {
            this.state.w.GetBytes(data);
        }

        public int NextBounded(int bound)
        {
            int num2;
            byte[] bytes = new byte[4];
            this.FillRandom(bytes);
            // Bytes are read big-endian and masked to 28 bits, so the value is never negative; FF
            // FF FF FF gives 0x0FFFFFFF (268435455), and with bound 10 the result is 5.
            uint num = (uint) ((((bytes[0] << 0x18) | (bytes[1] << 0x10)) | (bytes[2] << 8) | bytes[3]) & 0xfffffff);
            num2 = (int) (num % bound);
            return num2;
        }
    }
}
