namespace QuadeRix {
    /// <summary>
    /// Public-Subkey Packet (Tag 14): the same body as a public-key packet, for a subkey.
    /// </summary>
    internal sealed class PgpSignatureV4 : KeyPacketBase {
        public PgpSignatureV4() : base() {
            BeginTag(14);
        }
        internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] decoded, ref int decodedLength, int key, int check) { return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, decoded, ref decodedLength); }
    }
}
