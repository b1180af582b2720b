namespace QuadeRix {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// String-to-Key (S2K) specifier of the secret-key and symmetric-key session packets.
    /// <br/><br/>
    /// Reference: [RFC 4880] - 3.7.  String-to-Key (S2K) Specifiers <br/>
    /// Type 0 (simple) is followed by the hash algorithm, type 1 (salted) also by an 8-byte salt,
    /// and type 3 (iterated and salted) also by a count octet c, the number of bytes hashed being
    /// (16 + (c &amp; 15)) &lt;&lt; ((c &gt;&gt; 4) + 6). A new specifier is type 3 with SHA-1, a
    /// random salt and c = 96 (65536 bytes).
    /// </summary>
    internal sealed class ConnectionSettings15 : EdiNodeBase {
        private int type;
        private int hashAlgorithm;
        private TextBuffer2 salt;
        private int count;

        public ConnectionSettings15() : base() {
            salt = new TextBuffer2();
            type = 3;
            hashAlgorithm = 2;
            PgpUtil.AppendRandomBytes(salt, 8);
            count = 96;
        }

        /// <summary>Reads the specifier at offset and returns the number of bytes it takes.</summary>
        public int y(byte[] data, int offset) {
            if (offset + 2 > data.Length) {
                throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
            }
            type = data[offset] & 255;
            hashAlgorithm = data[offset + 1] & 255;
            salt.Clear();
            switch (type) {
            case 0:
                return 2;
            case 1:
            case 3:
                if (offset + 10 + (type == 3 ? 1 : 0) > data.Length) {
                    throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
                }
                salt.Append(EncodingHelper.SliceBytes(data, offset + 2, 8), 8);
                if (type == 1) {
                    return 10;
                }
                count = data[offset + 10] & 255;
                return 11;
            default:
                throw new ConnectionException(112, "Unsupported string-to-key specifier type " + type.ToString() + ".");
            }
        }

        public void b(TextBuffer2 output) {
            PgpPacket.WriteLength(output, type, 1);
            PgpPacket.WriteLength(output, hashAlgorithm, 1);
            if (type == 1 || type == 3) {
                output.Append(salt.ToArray(), salt.GetLength());
            }
            if (type == 3) {
                PgpPacket.WriteLength(output, count, 1);
            }
        }

        /// <summary>
        /// Appends keySize bits of key made from the passphrase. Where one hash is too short, more
        /// hashes are run, each preloaded with one more zero byte, and their results joined.
        /// </summary>
        public void DeriveKey(TextBuffer2 output, string passphrase, int keySize) {
            TextBuffer2 secret = new TextBuffer2();
            PgpUtil.AppendDecodedString(secret, passphrase);
            TextBuffer2 input = new TextBuffer2();
            input.Append(salt.ToArray(), salt.GetLength());
            input.Append(secret.ToArray(), secret.GetLength());
            long total = input.GetLength();
            if (type == 3) {
                total = (long)(16 + (count & 15)) << ((count >> 4) + 6);
                if (total < input.GetLength()) {
                    total = input.GetLength();
                }
            }
            int length = keySize / 8;
            TextBuffer2 key = new TextBuffer2();
            for (int preload = 0; key.GetLength() < length; preload++) {
                HashAlgorithm hash = PgpUtil.CreateHashAlgorithm(hashAlgorithm);
                PgpUtil.HashBlock(hash, new byte[preload], preload);
                long left = total;
                while (left > 0) {
                    int chunk = (int)Math.Min(left, (long)input.GetLength());
                    PgpUtil.HashBlock(hash, input.ToArray(), chunk);
                    left -= chunk;
                }
                PgpUtil.AppendHashResult(hash, key);
            }
            output.Append(key.ToArray(), length);
        }

        public void j(TextBuffer2 output, string passphrase, int keySize) {
            DeriveKey(output, passphrase, keySize);
        }

        public override string ToString() {
            TextBuffer2 text = new TextBuffer2();
            text.Append("type: " + type.ToString() + ", hash: " + PgpUtil.GetHashAlgorithmName(hashAlgorithm));
            if (type == 1 || type == 3) {
                text.Append(", salt: ");
                PgpUtil.AppendBase64(salt.ToArray(), salt.GetLength(), text);
            }
            if (type == 3) {
                text.Append(", count: " + count.ToString());
            }
            return text.GetText();
        }
    }
}
