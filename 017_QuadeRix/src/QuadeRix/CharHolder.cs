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
        public System.Collections.ArrayList GetHeaders() { return fX(); }
        public System.Collections.ArrayList GetFormFields() { return fo(); }
        public ElementList GetCookies() { return GetFormVars(); }
        public ProxySettings2 GetAuthentication() { return UX(); }
        // The settings and actions HttpConnectionFacade calls under these names (in the order of
        // ConnectionSettings11's calls to the same form component).
        public string GetStringValue() { return UT(); }
        public void SetStringValue(string value) { QR(value); }
        public string GetCharValue() { return Uk(); }
        public void SetCharValue(string value) { QL(value); }
        public int GetAuthType() { return Ul(); }
        public void SetAuthType(int value) { Qc(value); }
        public string GetOptionalText() { return Uo(); }
        public void SetOptionalText(string value) { Qd(value); }
        public int GetBodyEncoding() { return GetEncoding(); }
        public void SetBodyEncoding(int value) { SetEncoding(value); }
        public string GetAuthUserName() { return UB(); }
        public void SetAuthUserName(string value) { Qt(value); }
        public bool IsAuthenticationEnabled() { return UD(); }
        public string GetAuthDomain() { return uK(); }
        public void SetAuthDomain(string value) { uM(value); }
        public string GetAuthToken() { return fD(); }
        public void SetAuthToken(string value) { Qj(value); }
        public string GetRequestBody() { return Ur(); }
        public void SetRequestBody(string value) { Qp(value); }
        public void SetAuthentication(ProxySettings2 value) { QH(value); }
        public string GetBodyText() { return fU(); }
        public void SetBodyText(string value) { Qw(value); }
        public void SetBodyContent(CertificateRecord value) { Uf(value); }
        public void SetClientCertificateBody(CertificateRecord value) { uC(value); }
        public new CertificateRecord GetSigningCertificate() { return Hw(); }
        public string GetTimeoutSetting() { return fp(); }
        public int GetRetryCount() { return GetTimeoutSeconds(); }
        public byte[] GetResponseData() { return fj(); }
        public long GetMaxResponseSize() { return fa(); }
        public void SetMaxResponseSize(long value) { Qs(value); }
        public string GetResponseEncoding() { return fg(); }
        public void SetResponseEncoding(string value) { yf(value); }
        public void SetResponseContentType(string value) { Qa(value); }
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
