/*
 * Derives key, IV or MAC bytes from a password and salt in the PKCS #12 style. The setters store
 * the hash name, password and salt in fields that start as "MD5", an empty string and an empty
 * array; DeriveKey, DeriveIv and DeriveMac differ only in the diversifier byte (1, 2 or 3) they
 * pass to Derive. Derive stretches salt and password to 64-byte multiples, hashes the diversifier
 * plus that input, re-hashes the digest for the remaining iterations, and updates the input
 * between output blocks.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using nsoftware.Sys;
using nsoftware.Sys.Internal;

namespace XmlOpsu {
    internal sealed class Pkcs12KeyDerivation {
        public void SetHashName(string hashName) {
            this.hashName = hashName;
        }
        public void SetPassword(string password) {
            this.password = password;
        }
        public void SetSalt(byte[] salt) {
            this.salt = salt;
        }
        public byte[] DeriveKey(int iterations, int size) {
            // A 64-byte run of the ID byte 1 selects key material; 2 and 3 give the IV and MAC
            // variants below.
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++) {
                diversifier[i] = 0x01;
            }
            byte[] result = Derive(iterations, diversifier, size);
            return result;
        }
        public byte[] DeriveIv(int iterations, int size) {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++) {
                diversifier[i] = 0x02;
            }
            byte[] result = Derive(iterations, diversifier, size);
            return result;
        }
        public byte[] DeriveMac(int iterations, int size) {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++) {
                diversifier[i] = 0x03;
            }
            byte[] result = Derive(iterations, diversifier, size);
            return result;
        }
        byte[] Derive(int iterations, byte[] diversifier, int size) {
            HashAlgorithm hash = HashFactory.w(this.hashName, 150, 254);
            int hashLength = PacketBuffer.GetHashSize(hash, 926, 925) / 8;
            byte[] saltBlock = null;
            if (salt == null || salt.Length == 0) {
                // A null or empty salt contributes BufferDefaults.jr instead of a repeated block.
                saltBlock = BufferDefaults.jr;
            } else {
                // The salt is repeated cyclically to fill a whole number of 64-byte blocks; e.g.
                // with a 20-byte salt, position 25 takes salt[5].
                saltBlock = new byte[64 * (int) RsaPublicKey.RoundUp((salt.Length / (double) 64), 422, 469)];
                for (int i = 0; i < saltBlock.Length; i++) {
                    saltBlock[i] = salt[i % salt.Length];
                }
            }
            byte[] passwordBlock = null;
            byte[] passwordBytes = this.GetPasswordBytes();
            if (passwordBytes == null || passwordBytes.Length == 0) {
                passwordBlock = BufferDefaults.jr;
            } else {
                passwordBlock = new byte[64 * (int) RsaPublicKey.RoundUp((passwordBytes.Length / (double) 64), 358, 277)];
                for (int i = 0; i < passwordBlock.Length; i++) {
                    passwordBlock[i] = passwordBytes[i % passwordBytes.Length];
                }
            }
            ByteBuffer buffer = new ByteBuffer();
            buffer.hc(saltBlock);
            buffer.hc(passwordBlock);
            byte[] input = buffer.hI();
            // Each loop pass yields one hash output, so blockCount passes are needed to cover size
            // bytes.
            int blockCount = (int) RsaPublicKey.RoundUp((size / (double) hashLength), 30, 109);
            byte[] result = BufferDefaults.jr;

            for (int i = 0; i < blockCount; i++) {
                DigestHelper.InitializeHash(hash, 613, 565);
                ExplicitWrapper.HashBlock(hash, diversifier, 0, diversifier.Length, diversifier, 0, 243, 174);
                BlockEncryptor2.FinalTransform(hash, input, 0, input.Length, 364, 284);
                
                byte[] digest = CryptoConfig.M(hash);
                // iterations counts the first hash too, so a value of 1 or less means no
                // re-hashing.
                for (int j = 1; j < iterations; j++) {
                    DigestHelper.InitializeHash(hash, 459, 411);
                    digest = StreamWrapper.ComputeHash(hash, digest, 157, 167);
                }
                // The digest is repeated to 64 bytes to match the input block size.
                byte[] block = new byte[64];
                for (int j = 0; j < block.Length; j++) {
                    block[j] = digest[j % digest.Length];
                }
                // Each 64-byte chunk of input is treated as a big-endian number and replaced by
                // chunk + block + 1, dropping any carry out of the top byte; e.g. last bytes 0xFF
                // and 0x01 with the initial carry 1 give 0x01 and carry 1. This changes the input
                // for the next output block.
                for (int j = 0; j < input.Length / 64; j++) {
                    int carry = 1;
                    for (int k = 64 - 1; k >= 0; --k) {
                        carry += (input[j * 64 + k] & 0xFF) + (block[k] & 0xFF);
                        input[j * 64 + k] = (byte) carry;
                        carry >>= 8;
                    }
                }
                byte[] previous = ArrayHelper.hk(result);
                result = new byte[previous.Length + digest.Length];
                CryptoProvider.CopyArray(previous, 0, result, 0, previous.Length, 330, 297);
                // Digests accumulate in order, so result grows by one hash length per pass.
                Array.Copy(digest, 0, result, previous.Length, digest.Length);
            }
            buffer = new ByteBuffer();
            buffer.hc(result);
            byte[] output = buffer.R(0, size);
            return output;
        }
        byte[] GetPasswordBytes() {
            byte[] h0;
            if (CryptoProvider.GetStringLength(password, 968, 939) == 0) {
                h0 = BufferDefaults.jr;
            } else {
                // Room for two bytes per character plus two more; with a two-byte-per-character
                // encoding the final two stay zero, e.g. "ab" gives 6 bytes ending in 00 00.
                byte[] h1 = new byte[(CryptoProvider.GetStringLength(password, 455, 420) + 1) * 2];
                ContentInfoSequence.GetBigEndianEncoding(317, 268).GetBytes(password, 0, CryptoProvider.GetStringLength(password, 456, 427), h1, 0);
                h0 = h1;
            }
            return h0;
        }
        string hashName = "MD5";

        string password = "";

        byte[] salt = new byte[0];

        internal static nint OpenCertStore(int storeProvider, int encodingType, nint cryptProvider, int flags, string parameter, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.WinSSL.CertOpenStore(storeProvider, encodingType, cryptProvider, flags, parameter);
        }
    }
}
