/*
 * Derives key and IV bytes from a password and salt by chaining hash digests. Callers can use an
 * instance that holds hash name, password and salt and fills caller-supplied arrays, or call the
 * static methods directly. ComputeAndCopy sizes one output for key plus IV, calls
 * ComputeHashChain, and lays out the material with the key first and the IV after it.
 */
using System.Security.Cryptography;

namespace QuadeRix {
    internal sealed class HashChain {
        private string hashName = "MD5";
        private string password = "";
        private byte[] salt = new byte[0];
        private static byte[] EmptyBytes = new byte[0];
        public string GetHashNameValue() {
            return hashName;
        }
        public void SetHashNameValue(string value) {
            hashName = value;
        }
        public string GetPassword() {
            return this.password;
        }
        public void SetPassword(string value) {
            this.password = value;
        }
        public byte[] GetSalt() {
            return salt;
        }
        public void SetSalt(byte[] value) {
            salt = value;
        }
        public void ComputeWithDefaultCount(byte[] key, byte[] iv) {
            // A count of 1 uses each round's digest as produced, with no extra re-hashing.
            ComputeAndCopy(1, key, iv, false);
        }
        public void ComputeWithCount(int count, byte[] key, byte[] iv) {
            ComputeAndCopy(count, key, iv, false);
        }
        public void ComputeAndCopy(int count, byte[] key, byte[] iv, bool digestAfterPassword) {
            // A null array adds no length; if both are null the chain produces zero bytes.
            int length = 0;
            if (key != null) {
                length += key.Length;
            }
            if (iv != null) {
                length += iv.Length;
            }
            byte[] material = ComputeHashChain(count, hashName, this.password, salt, length, digestAfterPassword);
            // The key takes the first key.Length bytes of the material and the IV the bytes right
            // after, so with an 8-byte key the IV starts at offset 8.
            int offset = 0;
            if (key != null) {
                ArrayUtil.A(material, offset, key, 0, key.Length);
                offset += key.Length;
            }
            if (iv != null) {
                ArrayUtil.A(material, offset, iv, 0, iv.Length);
                offset += iv.Length;
            }
        }
        public static byte[] ComputeHash(int count, string hashName, string password, byte[] salt, int length) {
            byte[] material = ComputeHashChain(count, hashName, password, salt, length, false);
            return material;
        }
        public static byte[] ComputeHashChain(int count, string hashName, string password, byte[] salt, int length, bool digestAfterPassword) {
            // The algorithm is looked up by name through CryptoConfig on every call; instances
            // default to MD5.
            HashAlgorithm hash = (HashAlgorithm)CryptoConfig.CreateFromName(hashName, null);
            byte[] passwordBytes = EmptyBytes;
            if ((password != null) && (password.Length > 0)) {
                passwordBytes = DataCodec.EncodeDefault(password);
            }
            if (salt == null)
                salt = EmptyBytes;
            byte[] result = new byte[length];
            byte[] digest = EmptyBytes;
            int digestIndex = 0;
            int resultIndex = 0;
            while (resultIndex < length) {
                hash.Initialize();
                // Each round hashes the previous digest (empty on the first round), then the
                // password, then the salt; digestAfterPassword moves the digest after the
                // password.
                if (!digestAfterPassword) {
                    hash.TransformBlock(digest, 0, digest.Length, digest, 0);
                }
                hash.TransformBlock(passwordBytes, 0, passwordBytes.Length, passwordBytes, 0);
                if (digestAfterPassword) {
                    hash.TransformBlock(digest, 0, digest.Length, digest, 0);
                }
                hash.TransformFinalBlock(salt, 0, salt.Length);
                digest = hash.Hash;
                // count - 1 further plain re-hashes follow, so a count of 1 or less applies none.
                for (int round = 1; round < count; round++) {
                    hash.Initialize();
                    digest = hash.ComputeHash(digest);
                }
                // Copying stops when the output is full; MD5 with length 24 takes all 16 bytes of
                // round one and the first 8 of round two.
                while ((resultIndex < length) && (digestIndex < digest.Length)) {
                    result[resultIndex++] = digest[digestIndex++];
                }
                digestIndex = 0;
            }
            return result;
        }
    }
}
