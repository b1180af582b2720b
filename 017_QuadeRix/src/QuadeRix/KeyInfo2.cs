namespace QuadeRix {
    /// <summary>
    /// The packets that name a key's owner: the User ID packet (Tag 13) and the User Attribute
    /// packet (Tag 17). Their bodies are hashed as they are when a certification is made.
    /// </summary>
    internal class KeyInfo2 : PgpPacket {
        public KeyInfo2() : base() {
        }
    }
}
