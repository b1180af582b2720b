/*
 * Computes a 36-byte digest by running an MD5Hash and a second algorithm, obtained by the name
 * "SHA1", side by side over the same input, then placing the MD5 result first and the other result
 * after it. Both inner algorithms are created only in Initialize, so it must run before any data
 * is hashed.
 */
using System;
using System.Net.Sockets;  
using System.Security.Cryptography;  
using nsoftware.Sys;

namespace XmlOpsu {
    internal sealed class CombinedHash : HashAlgorithm {
        public CombinedHash() {
            // 288 bits is 36 bytes: 16 for the MD5 digest plus 20, the size of a SHA-1 digest.
            HashSizeValue = 288;
            try {
                DigestHelper.InitializeHash(this, 997, 949);
            } catch (Exception) {
            }
        }
        protected override void HashCore(byte[] data, int offset, int count) {
            if (data == null)
                throw new ArgumentNullException("data");
            // first, MD5
            ExplicitWrapper.HashBlock(this.md5Algorithm, data, offset, count, data, offset, 697, 740);
            // now the SHA-1 part
            this.sha1Algorithm.TransformBlock(data, offset, count, data, offset);
        }

        protected override byte[] HashFinal() {
            byte[] empty = new byte[0];
            BlockEncryptor2.FinalTransform(md5Algorithm, empty, 0, empty.Length, 443, 459);
            BlockEncryptor2.FinalTransform(sha1Algorithm, empty, 0, empty.Length, 460, 444);
            byte[] md5 = CryptoConfig.M(md5Algorithm);
            byte[] sh1 = CryptoConfig.M(sha1Algorithm);
            HashValue = new byte[HashSizeValue / 8];
            CryptoProvider.CopyArray(md5, 0, HashValue, 0, md5.Length, 247, 148);
            // The second digest starts right after the MD5 bytes, at offset 16.
            Array.Copy(sh1, 0, HashValue, md5.Length, sh1.Length);
            byte[] h0 = HashValue;
            return h0;
        }

        public override void Initialize() {
            md5Algorithm = new MD5Hash();
            sha1Algorithm = HashFactory.w("SHA1", 110, 6);
        }
        HashAlgorithm md5Algorithm;

        HashAlgorithm sha1Algorithm;

        internal static System.Net.EndPoint GetRemoteEndPoint(Socket socket, int key1, int key2) {
            return socket.RemoteEndPoint;
        }

        internal static object CloneTable(System.Collections.Hashtable table, int key1, int key2) {
            return table.Clone();
        }
    }
}
