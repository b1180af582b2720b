namespace QuadeRix {
    /// <summary>
    /// What PgpProcessor.ReadPackets carries from the one-pass signature packets to the signatures
    /// that close them: the hash algorithm ids still open (Logger), their running hashes (Options3)
    /// and the number of one-pass packets not yet matched (RetryCount).
    /// </summary>
    internal sealed class SessionState3 {
        internal TextBuffer2 Logger;
        internal ElementList Options3;
        internal int RetryCount;

        internal SessionState3() {
            Logger = new TextBuffer2();
            Options3 = new ElementList();
            RetryCount = 0;
        }
    }
}
