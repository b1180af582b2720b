/*
 * Derives key, IV or MAC bytes from a password and salt, using a 64-byte diversifier filled with
 * 1, 2 or 3, so the same inputs give unrelated bytes for each purpose. Derive stretches salt and
 * password to whole 64-byte blocks and hashes the diversifier followed by that input. It re-hashes
 * the result iterations - 1 times, then adds the digest into every input block before producing
 * the next output block. Hash name, password and salt are instance state read on each call.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
    internal sealed class PasswordDeriver2 {
        private string hashName = "MD5";
        private string password = "";
        private byte[] salt = new byte[0];
        /// <summary>
        /// Width in bytes of the diversifier, of each padded salt or password block, and of the
        /// carry addition.
        /// </summary>
        private const int BlockLength = 64;
        public string GetHashName() {
            return hashName;
        }
        public void SetHashName(string value) {
            hashName = value;
        }
        public string GetPassword() {
            return password;
        }
        public void SetPassword(string value) {
            password = value;
        }
        public byte[] GetSalt() {
            return this.salt;
        }
        public void SetSalt(byte[] value) {
            this.salt = value;
        }
        public byte[] DeriveKeyBytes(int iterations, int length) {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++) {
                diversifier[index] = 1;
            }
            return Derive(iterations, diversifier, length);
        }
        public byte[] DeriveIvBytes(int iterations, int length) {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++) {
                diversifier[index] = 2;
            }
            return Derive(iterations, diversifier, length);
        }
        public byte[] DeriveMacBytes(int iterations, int length) {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++) {
                diversifier[index] = 3;
            }
            return Derive(iterations, diversifier, length);
        }
        private byte[] Derive(int iterations, byte[] diversifier, int length) {
            HashAlgorithm hash = (HashAlgorithm)CryptoConfig.CreateFromName(hashName, null);
            int hashLength = hash.HashSize / 8;
            byte[] saltBlock = null;
            if (this.salt == null || this.salt.Length == 0) {
                saltBlock = ProviderBase.EmptyBytes;
            }
            else {
                // The salt is repeated to fill whole 64-byte blocks: an 8-byte salt becomes 64
                // bytes and a 65-byte salt becomes 128.
                saltBlock = new byte[BlockLength * (int)Math.Ceiling(this.salt.Length / (double)BlockLength)];
                for (int index = 0; index < saltBlock.Length; index++) {
                    saltBlock[index] = this.salt[index % this.salt.Length];
                }
            }
            byte[] passwordBlock = null;
            byte[] passwordBytes = GetPasswordBytes();
            if (passwordBytes == null || passwordBytes.Length == 0) {
                passwordBlock = ProviderBase.EmptyBytes;
            }
            else {
                // The password bytes are stretched the same way, so salt blocks come first in the
                // input and password blocks after them.
                passwordBlock = new byte[BlockLength * (int)Math.Ceiling(passwordBytes.Length / (double)BlockLength)];
                for (int index = 0; index < passwordBlock.Length; index++) {
                    passwordBlock[index] = passwordBytes[index % passwordBytes.Length];
                }
            }
            ByteBuffer6 buffer = new ByteBuffer6();
            buffer.Append(saltBlock);
            buffer.Append(passwordBlock);
            byte[] input = buffer.ToArray();
            // Output is built from whole digests and trimmed at the end: SHA-1 (20 bytes) with
            // length 24 runs 2 blocks, builds 40 bytes and keeps 24.
            int blockCount = (int)Math.Ceiling(length / (double)hashLength);
            byte[] result = ProviderBase.EmptyBytes;
            for (int index = 0; index < blockCount; index++) {
                hash.Initialize();
                hash.TransformBlock(diversifier, 0, diversifier.Length, diversifier, 0);
                hash.TransformFinalBlock(input, 0, input.Length);
                byte[] digest = hash.Hash;
                for (int round = 1; round < iterations; round++) {
                    hash.Initialize();
                    digest = hash.ComputeHash(digest);
                }
                // The digest is repeated out to 64 bytes; a 20-byte SHA-1 digest appears three
                // times, followed by its first 4 bytes.
                byte[] digestBlock = new byte[BlockLength];
                for (int position = 0; position < digestBlock.Length; position++) {
                    digestBlock[position] = digest[position % digest.Length];
                }
                for (int block = 0; block < input.Length / BlockLength; block++) {
                    // Each 64-byte input block becomes block + digestBlock + 1, added big-endian
                    // from the last byte. carry starts at 1 to supply the +1, and any carry out of
                    // the first byte is dropped.
                    int carry = 1;
                    for (int position = BlockLength - 1; position >= 0; position--) {
                        carry += (input[block * BlockLength + position] & 255) + (digestBlock[position] & 255);
                        input[block * BlockLength + position] = (byte)carry;
                        carry >>= 8;
                    }
                }
                // The result grows by one full digest on each pass, so it can be longer than
                // length until it is trimmed below.
                byte[] previous = DataCodec.CopyBytes(result);
                result = new byte[previous.Length + digest.Length];
                ArrayUtil.A(previous, 0, result, 0, previous.Length);
                ArrayUtil.A(digest, 0, result, previous.Length, digest.Length);
            }
            buffer = new ByteBuffer6();
            buffer.Append(result);
            byte[] derived = buffer.CopyRange(0, length);
            return derived;
        }
        private byte[] GetPasswordBytes() {
            if (password.Length != 0) {
                // The array holds 2 bytes per character plus 2 more.
                byte[] bytes = new byte[(password.Length + 1) * 2];
                dIU.H('!', 25).GetBytes(password, 0, password.Length, bytes, 0);
                return bytes;
            } else {
                return ProviderBase.EmptyBytes;
            }
        }

        /// <summary>
        /// Sets Name from name through an as cast, so a name that is not a string sets Name to
        /// null.
        /// </summary>
        internal static void ApplyControlName<T0, T1>(T0 control, T1 name, int key1, int key2) where T0 : System.Windows.Forms.Control where T1 : class
        {
            control.Name = name as string;
        }
    }
}
