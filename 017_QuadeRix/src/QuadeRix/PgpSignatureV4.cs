namespace QuadeRix {
    /// <summary>
    /// Public-Subkey Packet (Tag 14): the same body as a public-key packet, for a subkey.
    /// </summary>
    internal sealed class PgpSignatureV4 : KeyPacketBase {
        public PgpSignatureV4() : base() {
            BeginTag(14);
        }
    }
}
