/*
 * Gives the session's request settings and response data a second set of names, which the wrapper
 * classes call. Each accessor passes straight to a base getter or setter, and the names often do
 * not describe the value; the base call in each body is what counts. The class also declares
 * connection, header, signer and buffer fields for other code to fill.
 */
using System.IO.Compression;

namespace QuadeRix
{
    internal class MelmeTroSessionState : MelmeTroSession
    {
        // The accepted, SSL client and server certificates, the proxy, the parameters and the cookies, as the wrapper calls them.
        public CertificateRecord GetPrimaryCertificate() { return GetTrustedServerCertificate(); }
        public void SetPrimaryCertificate(CertificateRecord certificate) { SetTrustedServerCertificate(certificate); }
        public CertificateRecord GetSecondaryCertificate() { return GetSslClientCertificate(); }
        public void SetSecondaryCertificate(CertificateRecord certificate) { SetSslClientCertificate(certificate); }
        public CertificateRecord GetTertiaryCertificate() { return GetPeerCertificate(); }
        public ProxySettings2 GetProxySettings() { return GetRequestProxy(); }
        public System.Collections.ArrayList GetCookieList() { return GetParameters(); }
        public System.Collections.ArrayList GetListEntries() { return GetRequestCookies(); }
        // The other settings ConnectionSettings6 reads and sets, under its names (in the order of
        // ConnectionWrapper6's calls to the same engine).
        public string GetStringValue() { return GetRequestAccept(); }
        public void SetStringValue(string value) { SetRequestAccept(value); }
        public string GetNameValue() { return GetRequestAuthorization(); }
        public void SetNameValue(string value) { SetRequestAuthorization(value); }
        public int GetAuthType() { return GetRequestAuthScheme(); }
        public void SetAuthType(int value) { SetRequestAuthScheme(value); }
        /// <summary>
        /// Reads IsSessionConnected but writes through SetRequestConnected, so the two halves of
        /// this pair use different base members.
        /// </summary>
        public bool GetBoolValue() { return IsSessionConnected(); }
        public void SetBoolValue(bool value) { SetRequestConnected(value); }
        public string GetSecondaryName() { return Uo(); }
        /// <summary>
        /// Writes the same setting that Initialize resets to "text/xml" through Qd.
        /// </summary>
        public void SetSecondaryName(string value) { Qd(value); }
        public int GetSslMode() { return GetRedirectPolicy(); }
        public void SetSslMode(int value) { SetRedirectPolicy(value); }
        public string GetSslKeyPath() { return GetHttpMethod(); }
        public void SetSslKeyPath(string value) { SetHttpVerb(value); }
        /// <summary>
        /// Read-only: no setter for IsRequestIdle is offered here.
        /// </summary>
        public bool GetSslValidate() { return IsRequestIdle(); }
        public string GetSslServerName() { return GetRequestIfModifiedSince(); }
        public void SetSslServerName(string value) { SetRequestIfModifiedSince(value); }
        public string GetUserAgent() { return GetLocalHost(); }
        public void SetUserAgent(string value) { SetLocalHost(value); }
        public string GetCustomData() { return GetExtraHeaders(); }
        public void SetCustomData(string value) { SetExtraHeaders(value); }
        public string GetRequestBody() { return GetRequestPassword(); }
        public void SetRequestBody(string value) { SetRequestPassword(value); }
        /// <summary>
        /// This is the post body that Initialize resets to empty bytes.
        /// </summary>
        public byte[] GetRawBody() { return GetRequestPostData(); }
        public void SetRawBody(byte[] value) { SetRequestPostData(value); }
        public void SetProxySettings(ProxySettings2 value) { SetRequestProxy(value); }
        public string GetAuthDomain() { return GetRequestReferer(); }
        public void SetAuthDomain(string value) { SetRequestReferer(value); }
        public string GetTimeoutText() { return GetStatusLine(); }
        /// <summary>
        /// Returns the bytes received for the last request, the same buffer ProcessResponse sends
        /// to a parser or to SendBytes.
        /// </summary>
        public byte[] GetTimeoutBytes() { return GetReceivedBytes(); }
        public long GetTimeoutLong() { return GetStartOffset(); }
        /// <summary>
        /// Sets the start offset, which Initialize resets to -1.
        /// </summary>
        public void SetTimeoutLong(long value) { SetStartOffset(value); }
        public string GetRetryText() { return GetResponseHeaderText(); }
        public string GetRetryValue() { return GetTargetUrl(); }
        /// <summary>
        /// DoGet, DoPost and DoPut overwrite this target URL with their argument, so a value set
        /// here lasts only until the next request.
        /// </summary>
        public void SetRetryValue(string value) { SetTargetUrl(value); }
        public string GetRetryName() { return GetRequestUser(); }
        public void SetRetryName(string value) { SetRequestUser(value); }
        public void SetDefaultPair(string name, string value) { h(name, value); }

        /// <summary>
        /// This class only declares these fields; they stay null, and isReady false, until other
        /// code assigns them.
        /// </summary>
        internal IDocumentWriter connection;
        internal ElementList headers;
        internal RequestSigner config;
        internal TextBuffer2 primaryBuffer;
        internal TextBuffer2 secondaryBuffer;
        internal TextBuffer2 tertiaryBuffer;
        internal TextBuffer2 fallbackBuffer;
        internal TextBuffer2 cacheBuffer;
        internal bool isReady = false;
        /// <summary>
        /// The base constructor adopts the owner as the event target when it implements
        /// IDocumentWriter2, and it runs Initialize.
        /// </summary>
        public MelmeTroSessionState(object owner, object context) : base(owner, context) {}
    }
}
