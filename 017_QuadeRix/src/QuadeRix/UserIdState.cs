namespace lCP {
    using QuadeRix;

    /// <summary>
    /// A user id's state in PgpKey2: its packet, the certifications by other keys with
    /// their texts, the buffer their key ids are written to and the self-signature's
    /// status.
    /// </summary>
    internal sealed class UserIdState {
        internal KeyMaterial Packet;
        internal ElementList Certifications;
        internal StringList CertificationTexts;
        internal TextBuffer2 KeyIdBuffer;
        internal int Status;
    }
}
