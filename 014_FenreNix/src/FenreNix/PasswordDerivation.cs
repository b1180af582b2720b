using System;
using System.Security.Cryptography;
using System.Text;

namespace FenreNix {
    /// <summary>
    /// The key derivation of encrypted PEM private keys (OpenSSL's EVP_BytesToKey with MD5 and one
    /// round): each MD5 block hashes the block before it, the password and, unless left out, the
    /// first eight bytes of the salt; the blocks fill the key and then the IV.
    /// </summary>
    internal sealed class PasswordDerivation {
        private byte[] password = new byte[0];
        private byte[] salt = new byte[0];

        public void SetPassword(string value) {
            password = Encoding.Default.GetBytes(value ?? "");
        }

        public void SetSalt(byte[] value) {
            salt = value ?? new byte[0];
        }

        /// <summary>
        /// Fills key from offset on, then iv when given; withoutSalt leaves the salt out.
        /// </summary>
        public void DeriveWithAffixes(int offset, byte[] key, byte[] iv, bool withoutSalt) {
            int saltLength = withoutSalt ? 0 : Math.Min(8, salt.Length);
            int keyLength = key.Length - offset;
            byte[] output = new byte[keyLength + (iv == null ? 0 : iv.Length)];
            byte[] previous = new byte[0];
            using (MD5 md5 = MD5.Create()) {
                for (int filled = 0; filled < output.Length; filled += previous.Length) {
                    byte[] input = new byte[previous.Length + password.Length + saltLength];
                    Array.Copy(previous, input, previous.Length);
                    Array.Copy(password, 0, input, previous.Length, password.Length);
                    Array.Copy(salt, 0, input, previous.Length + password.Length, saltLength);
                    previous = md5.ComputeHash(input);
                    Array.Copy(previous, 0, output, filled, Math.Min(previous.Length, output.Length - filled));
                }
            }
            Array.Copy(output, 0, key, offset, keyLength);
            if (iv != null) {
                Array.Copy(output, keyLength, iv, 0, iv.Length);
            }
        }
    }
}
