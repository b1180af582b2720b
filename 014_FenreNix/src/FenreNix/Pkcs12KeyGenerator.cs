using System;
using System.Security.Cryptography;
using System.Text;

namespace FenreNix {
    /// <summary>
    /// The key derivation of PKCS #12 (RFC 7292, appendix B.2): keys (ID 1), IVs (ID 2) and MAC
    /// keys (ID 3) from a password and a salt, for the PBE ciphers and the MAC of PFX files.
    /// </summary>
    internal sealed class Pkcs12KeyGenerator {
        private byte[] salt = new byte[0];
        private byte[] password = new byte[0];
        private string hashName = "SHA1";

        public void SetSalt(byte[] value) {
            salt = value ?? new byte[0];
        }

        public void SetHashName(string value) {
            hashName = value;
        }

        public void SetHashAlgorithm(string value) {
            hashName = value;
        }

        /// <summary>
        /// The password as a big-endian BMPString with its two-byte terminator.
        /// </summary>
        public void SetPassword(string value) {
            password = value == null ? new byte[0] : Encoding.BigEndianUnicode.GetBytes(value + "\0");
        }

        public byte[] DeriveKey(int iterations, int length) {
            return Derive(1, iterations, length);
        }

        public byte[] DeriveIV(int iterations, int length) {
            return Derive(2, iterations, length);
        }

        public byte[] DeriveMacKey(int iterations, int length) {
            return Derive(3, iterations, length);
        }

        private byte[] Derive(byte id, int iterations, int length) {
            using (HashAlgorithm hash = HashAlgorithm.Create(hashName)) {
                int u = hash.HashSize / 8;
                int v = 64;
                byte[] diversifier = new byte[v];
                for (int index = 0; index < v; index++) {
                    diversifier[index] = id;
                }
                byte[] input = new byte[Fill(salt.Length, v) + Fill(password.Length, v)];
                Repeat(salt, input, 0, Fill(salt.Length, v));
                Repeat(password, input, Fill(salt.Length, v), Fill(password.Length, v));
                byte[] result = new byte[length];
                byte[] block = new byte[v];
                for (int offset = 0; offset < length; offset += u) {
                    byte[] a = new byte[v + input.Length];
                    Array.Copy(diversifier, a, v);
                    Array.Copy(input, 0, a, v, input.Length);
                    a = hash.ComputeHash(a);
                    for (int round = 1; round < iterations; round++) {
                        a = hash.ComputeHash(a);
                    }
                    Array.Copy(a, 0, result, offset, Math.Min(u, length - offset));
                    Repeat(a, block, 0, v);
                    // Each v-byte piece of the input becomes piece + block + 1.
                    for (int start = 0; start < input.Length; start += v) {
                        int carry = 1;
                        for (int index = v - 1; index >= 0; index--) {
                            carry += (input[start + index] & 0xff) + (block[index] & 0xff);
                            input[start + index] = (byte) carry;
                            carry >>= 8;
                        }
                    }
                }
                return result;
            }
        }

        private static int Fill(int length, int v) {
            return length == 0 ? 0 : v * ((length + v - 1) / v);
        }

        private static void Repeat(byte[] source, byte[] target, int offset, int count) {
            for (int index = 0; index < count; index++) {
                target[offset + index] = source[index % source.Length];
            }
        }
    }
}
