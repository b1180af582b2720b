using System;

namespace SmtpOpsu
{
    /// <summary>
    /// Galois/Counter Mode over BlockCipherCore2's AES, keeping its state in a CertificateHelper:
    /// Hashes and Offset hold the forward key schedule and round count, Prime the hash subkey H,
    /// Remainder the pre-counter block J0, Wrapped the current key stream block, Certificate the
    /// running GHASH value, Flags the 32-bit counter, Mask and Handle the additional data and text
    /// lengths in bytes, and Counter the phase (2 once IV and additional data are in).
    /// </summary>
    internal static class GcmEngine
    {
        internal static void InitializeState(CertificateHelper state)
        {
            state.Prime = new byte[16];
            BlockCipherCore2.EncryptBlock(state.Prime, state.Hashes, state.Offset);
            state.Remainder = new byte[16];
            state.Wrapped = new byte[16];
            state.Certificate = new byte[16];
            state.Flags = 0;
            state.Mask = 0;
            state.Handle = 0;
            state.Counter = 0;
        }

        /// <summary>
        /// Takes the IV: twelve bytes give J0 = IV || 1, any other length is hashed into J0.
        /// </summary>
        internal static void UpdateAad(CertificateHelper state, byte[] iv)
        {
            if (iv.Length == 12)
            {
                Array.Copy(iv, state.Remainder, 12);
                state.Remainder[15] = 1;
            }
            else
            {
                byte[] hash = new byte[16];
                for (int i = 0; i < iv.Length; i += 16)
                {
                    for (int j = 0; j < 16 && i + j < iv.Length; j++) hash[j] ^= iv[i + j];
                    Multiply(hash, state.Prime);
                }
                PutLength(hash, 8, (ulong)iv.Length * 8);
                Multiply(hash, state.Prime);
                state.Remainder = hash;
            }
            state.Flags = ReadCounter(state.Remainder);
            state.Counter = 1;
        }

        /// <summary>
        /// Hashes the additional authenticated data (none when null).
        /// </summary>
        internal static void EncryptData(CertificateHelper state, byte[] additionalData)
        {
            if (additionalData != null)
            {
                for (int i = 0; i < additionalData.Length; i++)
                {
                    state.Certificate[i % 16] ^= additionalData[i];
                    if (i % 16 == 15) Multiply(state.Certificate, state.Prime);
                }
                if (additionalData.Length % 16 != 0) Multiply(state.Certificate, state.Prime);
                state.Mask = (ulong)additionalData.Length;
            }
            state.Counter = 2;
        }

        /// <summary>
        /// Runs the counter mode and hashes the cipher text. Encrypting reads first and writes
        /// second; decrypting reads second and writes first. May be called again with the next piece.
        /// </summary>
        internal static void DecryptData(CertificateHelper state, byte[] first, byte[] second, bool encrypting)
        {
            byte[] input = encrypting ? first : second;
            byte[] output = encrypting ? second : first;
            for (int i = 0; i < input.Length; i++)
            {
                int position = (int)(state.Handle % 16);
                if (position == 0)
                {
                    state.Flags++;
                    Array.Copy(state.Remainder, state.Wrapped, 12);
                    WriteCounter(state.Wrapped, state.Flags);
                    BlockCipherCore2.EncryptBlock(state.Wrapped, state.Hashes, state.Offset);
                }
                byte cipherByte = encrypting ? (byte)(input[i] ^ state.Wrapped[position]) : input[i];
                output[i] = (byte)(input[i] ^ state.Wrapped[position]);
                state.Certificate[position] ^= cipherByte;
                if (position == 15) Multiply(state.Certificate, state.Prime);
                state.Handle++;
            }
        }

        /// <summary>
        /// Closes the hash with the lengths and writes the first tag.Length bytes of the tag; the
        /// next message starts over from InitializeState.
        /// </summary>
        internal static void ComputeTag(CertificateHelper state, byte[] tag)
        {
            if (state.Handle % 16 != 0) Multiply(state.Certificate, state.Prime);
            byte[] lengths = new byte[16];
            PutLength(lengths, 0, state.Mask * 8);
            PutLength(lengths, 8, state.Handle * 8);
            for (int i = 0; i < 16; i++) state.Certificate[i] ^= lengths[i];
            Multiply(state.Certificate, state.Prime);
            byte[] first = (byte[])state.Remainder.Clone();
            BlockCipherCore2.EncryptBlock(first, state.Hashes, state.Offset);
            for (int i = 0; i < tag.Length && i < 16; i++) tag[i] = (byte)(first[i] ^ state.Certificate[i]);
            state.Counter = 0;
        }

        /// <summary>
        /// x = x * h in GF(2^128) with the GCM bit order.
        /// </summary>
        private static void Multiply(byte[] x, byte[] h)
        {
            byte[] z = new byte[16];
            byte[] v = (byte[])h.Clone();
            for (int i = 0; i < 128; i++)
            {
                if ((x[i / 8] & (0x80 >> (i % 8))) != 0)
                    for (int j = 0; j < 16; j++) z[j] ^= v[j];
                bool low = (v[15] & 1) != 0;
                for (int j = 15; j > 0; j--) v[j] = (byte)((v[j] >> 1) | (v[j - 1] << 7));
                v[0] >>= 1;
                if (low) v[0] ^= 0xE1;
            }
            Array.Copy(z, x, 16);
        }

        private static void PutLength(byte[] block, int offset, ulong bits)
        {
            for (int i = 0; i < 8; i++) block[offset + i] = (byte)(bits >> (56 - 8 * i));
        }

        private static uint ReadCounter(byte[] block)
        {
            return (uint)(block[12] << 24 | block[13] << 16 | block[14] << 8 | block[15]);
        }

        private static void WriteCounter(byte[] block, uint counter)
        {
            block[12] = (byte)(counter >> 24);
            block[13] = (byte)(counter >> 16);
            block[14] = (byte)(counter >> 8);
            block[15] = (byte)counter;
        }
    }
}
