namespace lCP {
    using QuadeRix;

    /// <summary>
    /// A user id's state in PgpKey2: its packet (a), the certifications by other keys (h) with
    /// their texts (Y), the buffer their key ids are written to (L) and the self-signature's
    /// status (o).
    /// </summary>
    internal sealed class UserIdState {
        internal KeyMaterial a;
        internal ElementList h;
        internal StringList Y;
        internal TextBuffer2 L;
        internal int o;
    }
}
