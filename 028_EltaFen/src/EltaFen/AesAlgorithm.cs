/*
 * Sets up a symmetric cipher whose key setter passes each 8-byte key segment to SymmetricBase.g,
 * and whose decryptor and encryptor are built from the current mode and padding. CipherBlockOps
 * changes one 8-byte block in place. It packs the bytes into two little-endian words, runs
 * BlockOps steps with three key arrays, and unpacks the result. Decryption applies the same key
 * arrays in reverse order.
 */
using System.Security.Cryptography;

namespace EltaFen
{
    internal class AesAlgorithm : SymmetricBase
    {
        public AesAlgorithm()
        {
            // Allows only 128-bit and 192-bit keys (minimum 128, maximum 192, step 64), so the key
            // holds either two or three 8-byte segments.
            this.LegalKeySizesValue = new[] { new KeySizes(128, 192, 64) };
            this.KeySizeValue = 128;
        }

        public override ICryptoTransform CreateDecryptor(
            byte[] rgbKey,
            byte[] rgbIV)
        {
            object trans = new TripleDesFeedbackTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return trans as ICryptoTransform;
        }
        public override ICryptoTransform CreateEncryptor(
            byte[] rgbKey,
            byte[] rgbIV)
        {
            object trans = new TripleDesBlockTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
            return trans as ICryptoTransform;
        }

        public override void S(byte[] key)
        {
            base.S(key);
            SymmetricBase.g(this.KeyValue, 0);
            SymmetricBase.g(this.KeyValue, 8);
            // A 16-byte key has only segments 0 and 8 handled; a 24-byte key also has segment 16
            // handled.
            if (this.KeyValue.Length == 24)
                SymmetricBase.g(this.KeyValue, 16);
        }

        internal static void UnlockFileRange<T0>(T0 fs, long offset, long length, short tag, int seed) where T0 : System.IO.FileStream
        {
            // Releases the lock on length bytes starting at offset; the type constraint means only
            // a FileStream can be passed.
            fs.Unlock(offset, length);
        }

    }

    internal sealed class CipherBlockOps : AesAlgorithm
    {
        internal static void EncryptBlock(byte[] buff, uint[] kl, uint[] kr, uint[] kl2)
        {
            uint[] buf = new uint[2];

            for (int working = 0, counter = 0; working < 2; working++)
            {
                // The first byte goes into the low bits, so bytes 01 02 03 04 become 0x04030201.
                // The buffer must hold at least 8 bytes.
                buf[working] = ((uint)((buff[counter++]) & 0xff));
                buf[working] |= (uint)(buff[counter++] << 8) & 0xff00;
                buf[working] |= (uint)(buff[counter++] << 16) & 0xff0000;
                buf[working] |= ((uint)(buff[counter++] << 24) & 0xff000000);
            }

            BlockOps.i(buf, kl);
            BlockOps.R(buf, kr);
            BlockOps.i(buf, kl2);

            for (int working = 0, counter = 0; working < 2; working++)
            {
                // Writes the words back over the same 8 bytes, low byte first, which mirrors the
                // packing above.
                buff[counter++] = (byte)buf[working];
                buff[counter++] = (byte)(buf[working] >> 8);
                buff[counter++] = (byte)(buf[working] >> 16);
                buff[counter++] = (byte)(buf[working] >> 24);
            }
        }

        internal static void DecryptBlock(byte[] buff, uint[] kl, uint[] kr, uint[] kl2)
        {
            uint[] buf = new uint[2];

            for (int working = 0, counter = 0; working < 2; working++)
            {
                buf[working] = ((uint)((buff[counter++]) & 0xff));
                buf[working] |= (uint)(buff[counter++] << 8) & 0xff00;
                buf[working] |= (uint)(buff[counter++] << 16) & 0xff0000;
                buf[working] |= ((uint)(buff[counter++] << 24) & 0xff000000);
            }

            // Applies the key arrays in the opposite order to EncryptBlock: kl2 first and kl last.
            BlockOps.R(buf, kl2);
            BlockOps.i(buf, kr);
            BlockOps.R(buf, kl);

            for (int working = 0, counter = 0; working < 2; working++)
            {
                buff[counter++] = (byte)buf[working];
                buff[counter++] = (byte)(buf[working] >> 8);
                buff[counter++] = (byte)(buf[working] >> 16);
                buff[counter++] = (byte)(buf[working] >> 24);
            }
        }

    }

}
