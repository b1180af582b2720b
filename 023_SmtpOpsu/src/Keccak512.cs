using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace SmtpOpsu
{
    /// <summary>
    /// The extendable-output Keccak hash (SHAKE256, a 512-bit capacity) that Ed448 signing and
    /// verification in EdDsa run on: SetHashSize picks the output length in bits, 912 for the
    /// 114-byte key expansion and challenge, 512 for the prehash. The sponge is BouncyCastle's.
    /// </summary>
    internal sealed class Keccak512 : HashAlgorithm
    {
        private readonly ShakeDigest digest = new ShakeDigest(256);

        public Keccak512()
        {
            HashSizeValue = 512;
        }

        public void SetHashSize(int bits)
        {
            HashSizeValue = bits;
        }

        public override void Initialize()
        {
            digest.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            digest.BlockUpdate(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            byte[] output = new byte[HashSizeValue / 8];
            digest.OutputFinal(output, 0, output.Length);
            return output;
        }
    }
}
