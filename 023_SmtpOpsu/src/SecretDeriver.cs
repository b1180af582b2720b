/*
 * Derives keys, IVs and MAC keys from a password and a salt by iterated hashing. A 64-byte
 * diversifier of repeated 1, 2 or 3 bytes makes the three outputs differ for the same inputs. Salt
 * and password are each tiled to a multiple of 64 bytes and concatenated. Each output block hashes
 * the diversifier and that input and rehashes the digest, then adds the digest into every 64-byte
 * input block so the next output block differs. Defaults are MD5, an empty password and an empty
 * salt.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// Password-based derivation of keys, IVs and MAC keys using diversifier blocks.
    /// </summary>
    internal sealed class SecretDeriver
    {
        private byte[] salt;

        private PasswordDeriver.DeriveOptions options;

        public void SetHashAlgorithm(string value)
        {
            options.HashName = value;
        }

        public void SetPassword(string value)
        {
            options.Password = value;
        }

        public void SetKeyBytes(byte[] value)
        {
            salt = value;
        }

        public byte[] DeriveEncryptionKey(int iterations, int length)
        {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 1;
            }

            return Derive(iterations, diversifier, length);
        }

        public byte[] DeriveIV(int iterations, int length)
        {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 2;
            }

            return Derive(iterations, diversifier, length);
        }

        public byte[] DeriveMacKey(int iterations, int length)
        {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 3;
            }

            return Derive(iterations, diversifier, length);
        }

        /// <summary>
        /// Returns exactly length bytes, taken from the front of the concatenated digests.
        /// </summary>
        private byte[] Derive(int iterations, byte[] diversifier, int length)
        {
            HashAlgorithm hash = ArrayZeroer.CreateHashAlgorithm(options.HashName);
            int hashLength = SmtpTcpConnection.ComputeHashCode<HashAlgorithm>(hash, 254, 234) / 8;

            byte[] saltBlock;
            // Tiling repeats the salt cyclically: a 10-byte salt fills 64 bytes with its bytes 0-9
            // six times, then bytes 0-3. An empty or null salt adds nothing.
            if (salt != null && salt.Length != 0)
            {
                saltBlock = new byte[64 * (int)RoundingHolder.RoundUp(salt.Length / 64d, 788, 882)];
                for (int i = 0; i < saltBlock.Length; i++)
                {
                    saltBlock[i] = salt[i % salt.Length];
                }
            }
            else
            {
                saltBlock = CodecBase.EmptyBytes;
            }

            byte[] passwordBytes = GetPasswordBytes();
            byte[] passwordBlock;
            if (passwordBytes != null && passwordBytes.Length != 0)
            {
                // The password bytes are tiled the same way, and an empty password contributes
                // nothing.
                passwordBlock = new byte[64 * (int)RoundingHolder.RoundUp(passwordBytes.Length / 64d, 703, 729)];
                for (int i = 0; i < passwordBlock.Length; i++)
                {
                    passwordBlock[i] = passwordBytes[i % passwordBytes.Length];
                }
            }
            else
            {
                passwordBlock = CodecBase.EmptyBytes;
            }

            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(saltBlock);
            buffer.Append(passwordBlock);
            byte[] input = buffer.ToArray();

            int blockCount = (int)RoundingHolder.RoundUp((double)length / (double)hashLength, 943, 969);
            byte[] result = CodecBase.EmptyBytes;
            for (int index = 0; index < blockCount; index++)
            {
                SetOfEncoder.InitializeHash<HashAlgorithm>(hash, 944, 917);
                DsaEncodedKey.TransformHashBlock<HashAlgorithm>(hash, diversifier, 0, diversifier.Length, diversifier, 0, 'ʲ', 712);
                BlockEncryptor2.TransformFinal<HashAlgorithm>(hash, input, 0, input.Length, 357, 284);
                byte[] digest = (byte[])ArrayZeroer.GetHashValue(hash);
                // Rounds after the first rehash the digest alone; with iterations of 1 or less,
                // the first digest is kept.
                for (int round = 1; round < iterations; round++)
                {
                    SetOfEncoder.InitializeHash<HashAlgorithm>(hash, 444, 409);
                    digest = MacDataEncoder.ComputeMac<HashAlgorithm>(hash, digest, 898, 942);
                }

                // The digest is repeated out to 64 bytes so it lines up with each input block.
                byte[] expanded = new byte[64];
                for (int i = 0; i < expanded.Length; i++)
                {
                    expanded[i] = digest[i % digest.Length];
                }

                // Each 64-byte block of the input is incremented by the expanded digest plus one.
                for (int blockIndex = 0; blockIndex < input.Length / 64; blockIndex++)
                {
                    // Adds expanded plus one to the block as a big-endian 512-bit number, starting
                    // with carry 1 at the last byte. The carry out of byte 0 is dropped, so the
                    // sum wraps modulo 2^512. Example: input byte 0xFF plus expanded 0x00 plus
                    // carry 1 gives 0x100, which stores 0x00 and carries 1 to the byte before.
                    int carry = 1;
                    for (int pos = 63; pos >= 0; pos--)
                    {
                        carry += (input[blockIndex * 64 + pos] & 255) + (expanded[pos] & 255);
                        input[blockIndex * 64 + pos] = (byte)carry;
                        carry >>= 8;
                    }
                }

                // result grows by one digest per pass. When the input is empty, no block is
                // changed, so every pass appends the same digest.
                byte[] previous = CertificateCodec.CopyBytesOrEmpty(result);
                result = new byte[previous.Length + digest.Length];
                ElGamalParameters.CopyBlock<Array, Array>(previous, 0, result, 0, previous.Length, 3, 'b');
                Array.Copy(digest, 0, result, previous.Length, digest.Length);
            }

            buffer = new ByteBuffer();
            buffer.Append(result);
            return buffer.Slice(0, length);
        }

        private byte[] GetPasswordBytes()
        {
            if (LimitedStream.GetStringLength<string>(options.Password, 729, 720) == 0)
            {
                return CodecBase.EmptyBytes;
            }

            // The buffer holds two bytes per character plus two more. Bytes the encoder does not
            // write stay zero and are still part of the returned password bytes.
            byte[] bytes = new byte[(LimitedStream.GetStringLength<string>(options.Password, 837, 844) + 1) * 2];
            EntryCache.GetEncoding(876, 862).GetBytes(options.Password, 0, LimitedStream.GetStringLength<string>(options.Password, 965, 972), bytes, 0);
            return bytes;
        }

        public SecretDeriver()
        {
            options = new PasswordDeriver.DeriveOptions();
            options.HashName = "MD5";
            options.Password = "";
            salt = new byte[0];
        }
    }
}
