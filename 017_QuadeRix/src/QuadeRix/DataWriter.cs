namespace QuadeRix {
    /// <summary>
    /// One-Pass Signature Packet (Tag 4).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.4.  One-Pass Signature Packets <br/>
    /// The body is the version (3), the signature type, the hash and public-key algorithms, the
    /// signer's 8-byte key id and a flag that is 0 when another one-pass packet for the same data
    /// follows and 1 otherwise. The matching signature packet comes after the signed data.
    /// </summary>
    internal sealed class DataWriter : PgpPacket {
        private int signatureType;
        private int hashAlgorithm;
        private int publicKeyAlgorithm;
        private TextBuffer2 keyId;
        private bool followed;

        public DataWriter() : base() {
            keyId = new TextBuffer2();
            signatureType = 0;
            hashAlgorithm = 2;
            publicKeyAlgorithm = 1;
            followed = false;
            BeginTag(4);
        }

        public void H(int value) {
            signatureType = value;
            BeginEncode();
        }

        public int D() {
            Parse();
            return hashAlgorithm;
        }

        public void n(byte value) {
            hashAlgorithm = value;
            BeginEncode();
        }

        public void y(int value) {
            publicKeyAlgorithm = value;
            BeginEncode();
        }

        public void P(byte[] value, int length) {
            keyId.Assign(value, length);
            BeginEncode();
        }

        /// <summary>True when another one-pass packet for the same data follows this one.</summary>
        public void L(bool value) {
            Parse();
            followed = value;
            BeginEncode();
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            PgpPacket.WriteLength(output, 3, 1);
            PgpPacket.WriteLength(output, signatureType, 1);
            PgpPacket.WriteLength(output, hashAlgorithm, 1);
            PgpPacket.WriteLength(output, publicKeyAlgorithm, 1);
            PgpPacket.WriteFixed8(output, keyId.ToArray(), keyId.GetLength());
            PgpPacket.WriteLength(output, followed ? 0 : 1, 1);
        }

        protected internal override void ParseBody() {
            if (ReadLength(1) != 3) {
                throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
            }
            signatureType = ReadLength(1);
            hashAlgorithm = ReadLength(1);
            publicKeyAlgorithm = ReadLength(1);
            keyId.Clear();
            ReadEightBytes(keyId);
            followed = ReadLength(1) == 0;
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tsignature type: ");
            Builder.Append(PgpUtil.GetSignatureTypeName(signatureType));
            Builder.Append("\r\n\thash algorithm: ");
            Builder.Append(PgpUtil.GetHashAlgorithmName(D()));
            Builder.Append("\r\n\tkey id: ");
            PgpUtil.AppendBase64(keyId.ToArray(), keyId.GetLength(), Builder);
            string ret = Builder.GetText();
            return ret;
        }
    }
}
