using System.IO.Compression;

namespace QuadeRix
{
    /// <summary>
    /// Adds fields for writer, headers, signing and text buffers to the session. The constructor
    /// does no setup of its own, so all of these start out null or false.
    /// </summary>
    internal class MelmeTroSessionState : MelmeTroSession
    {
        // The accepted, SSL client and server certificates, the proxy, the parameters and the cookies, as the wrapper calls them.
        public CertificateRecord GetPrimaryCertificate() { return HM(); }
        public void SetPrimaryCertificate(CertificateRecord certificate) { Uf(certificate); }
        public CertificateRecord GetSecondaryCertificate() { return ug(); }
        public void SetSecondaryCertificate(CertificateRecord certificate) { uC(certificate); }
        public CertificateRecord GetTertiaryCertificate() { return Hw(); }
        public ProxySettings2 GetProxySettings() { return UX(); }
        public System.Collections.ArrayList GetCookieList() { return fo(); }
        public System.Collections.ArrayList GetListEntries() { return fX(); }

        internal IDocumentWriter connection;
        internal ElementList headers;
        internal RequestSigner config;
        internal TextBuffer2 primaryBuffer;
        internal TextBuffer2 secondaryBuffer;
        internal TextBuffer2 tertiaryBuffer;
        internal TextBuffer2 fallbackBuffer;
        internal TextBuffer2 cacheBuffer;
        internal bool isReady = false;
        public MelmeTroSessionState(object owner, object context) : base(owner, context) {}
    }
}
