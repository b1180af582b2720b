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
        // The other settings ConnectionSettings6 reads and sets, under its names (in the order of
        // ConnectionWrapper6's calls to the same engine).
        public string GetStringValue() { return UT(); }
        public void SetStringValue(string value) { QR(value); }
        public string GetNameValue() { return Uk(); }
        public void SetNameValue(string value) { QL(value); }
        public int GetAuthType() { return Ul(); }
        public void SetAuthType(int value) { Qc(value); }
        public bool GetBoolValue() { return TH(); }
        public void SetBoolValue(bool value) { Uj(value); }
        public string GetSecondaryName() { return Uo(); }
        public void SetSecondaryName(string value) { Qd(value); }
        public int GetSslMode() { return fw(); }
        public void SetSslMode(int value) { QK(value); }
        public string GetSslKeyPath() { return fc(); }
        public void SetSslKeyPath(string value) { dd(value); }
        public bool GetSslValidate() { return UD(); }
        public string GetSslServerName() { return fq(); }
        public void SetSslServerName(string value) { Qe(value); }
        public string GetUserAgent() { return GetLocalHost(); }
        public void SetUserAgent(string value) { SetLocalHost(value); }
        public string GetCustomData() { return fD(); }
        public void SetCustomData(string value) { Qj(value); }
        public string GetRequestBody() { return Ur(); }
        public void SetRequestBody(string value) { Qp(value); }
        public byte[] GetRawBody() { return Us(); }
        public void SetRawBody(byte[] value) { Qy(value); }
        public void SetProxySettings(ProxySettings2 value) { QH(value); }
        public string GetAuthDomain() { return fU(); }
        public void SetAuthDomain(string value) { Qw(value); }
        public string GetTimeoutText() { return fp(); }
        public byte[] GetTimeoutBytes() { return fj(); }
        public long GetTimeoutLong() { return fa(); }
        public void SetTimeoutLong(long value) { Qs(value); }
        public string GetRetryText() { return fg(); }
        public string GetRetryValue() { return Up(); }
        public void SetRetryValue(string value) { yf(value); }
        public string GetRetryName() { return Ue(); }
        public void SetRetryName(string value) { Qa(value); }
        public void SetDefaultPair(string name, string value) { h(name, value); }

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
