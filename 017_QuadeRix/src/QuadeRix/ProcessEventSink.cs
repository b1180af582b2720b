namespace QuadeRix {
    /// <summary>
    /// The events a PgpProcessor raises to the component that owns it: a result code, a passphrase
    /// request, progress, the key of a recipient, the keys and algorithms of a signature, a status
    /// message and a signature's check result.
    /// </summary>
    internal interface ProcessEventSink {
        void O(int code, string message);
        void ui(string userId, string keyId, string[] passphrase);
        void K(long total, int percent, int direction, bool[] cancel);
        void QN(string keyId, string algorithm);
        void uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm);
        void Yg(string message);
        void Ql(string keyId, int status);
    }
}
