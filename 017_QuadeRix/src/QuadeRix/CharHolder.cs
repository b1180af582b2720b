namespace QuadeRix
{
    internal sealed class CharHolder : UrlEncodedFormRequest
    {
        /// <summary>
        /// Shared static array, null until assigned.
        /// </summary>
        internal static char[] Chars;

        public CharHolder(object first, object second) : base(first, second)
        {
        }

        // The lists and settings HttpConnectionFacade reaches under these names: the cookies,
        // the named values, the form variables and the proxy.
        public System.Collections.ArrayList GetHeaders() { return GetRequestCookies(); }
        public System.Collections.ArrayList GetFormFields() { return GetParameters(); }
        public ElementList GetCookies() { return GetFormVars(); }
        public ProxySettings2 GetAuthentication() { return GetRequestProxy(); }
        // The settings and actions HttpConnectionFacade calls under these names (in the order of
        // ConnectionSettings11's calls to the same form component).
        public string GetStringValue() { return GetRequestAccept(); }
        public void SetStringValue(string value) { SetRequestAccept(value); }
        public string GetCharValue() { return GetRequestAuthorization(); }
        public void SetCharValue(string value) { SetRequestAuthorization(value); }
        public int GetAuthType() { return GetRequestAuthScheme(); }
        public void SetAuthType(int value) { SetRequestAuthScheme(value); }
        public string GetOptionalText() { return Uo(); }
        public void SetOptionalText(string value) { Qd(value); }
        public int GetBodyEncoding() { return GetEncoding(); }
        public void SetBodyEncoding(int value) { SetEncoding(value); }
        public string GetAuthUserName() { return GetFrom(); }
        public void SetAuthUserName(string value) { SetFrom(value); }
        public bool IsAuthenticationEnabled() { return IsRequestIdle(); }
        public string GetAuthDomain() { return GetRangeHeader(); }
        public void SetAuthDomain(string value) { SetRangeHeader(value); }
        public string GetAuthToken() { return GetExtraHeaders(); }
        public void SetAuthToken(string value) { SetExtraHeaders(value); }
        public string GetRequestBody() { return GetRequestPassword(); }
        public void SetRequestBody(string value) { SetRequestPassword(value); }
        public void SetAuthentication(ProxySettings2 value) { SetRequestProxy(value); }
        public string GetBodyText() { return GetRequestReferer(); }
        public void SetBodyText(string value) { SetRequestReferer(value); }
        public void SetBodyContent(CertificateRecord value) { SetTrustedServerCertificate(value); }
        public void SetClientCertificateBody(CertificateRecord value) { SetSslClientCertificate(value); }
        public new CertificateRecord GetSigningCertificate() { return GetPeerCertificate(); }
        public string GetTimeoutSetting() { return GetStatusLine(); }
        public int GetRetryCount() { return GetTimeoutSeconds(); }
        public byte[] GetResponseData() { return GetReceivedBytes(); }
        public long GetMaxResponseSize() { return GetStartOffset(); }
        public void SetMaxResponseSize(long value) { SetStartOffset(value); }
        public string GetResponseEncoding() { return GetResponseHeaderText(); }
        public void SetResponseEncoding(string value) { SetTargetUrl(value); }
        public void SetResponseContentType(string value) { SetRequestUser(value); }
        public void SetRequestPair(string name, string value) { h(name, value); }
        public void SetRequestValue(string name, string value) { AddFormVar(name, value); }
        public string GetRequestOption(string name) { return GetConfigValue(name); }
        public void ExecuteRequest() { WaitShort(); }
        public void ExecuteRequestAsync() { Finish(); }
        public void ResetRequest() { Reset(); }
        public void CancelRequest() { SendMultipart(); }
        public void SetRequestTarget(string url) { SendToUrl(url); }
    }
}
