namespace QuadeRix {
    /// <summary>
    /// The HTTP client of RemoteFeedClient: the ISoapClientEngine under the names that class calls
    /// (Uk post data, UT user, UB password, fq auth scheme, Dq method, fy other headers, uOg
    /// timeout, fk response size limit, fH follow redirects, UI content type, UH proxy, NL
    /// firewall, y post, X get, gA the response body), and the charset the body is read with
    /// (settings).
    /// </summary>
    internal sealed class CookieAdapter : ISoapClientEngine {

        internal readonly BodyText settings = new BodyText();

        public CookieAdapter(object first, object second) :
        base(first, second) {
        }

        public void Uk(byte[] data) { SetRequestPostData(data); }
        public void UT(string user) { SetRequestUser(user); }
        public void UB(string password) { SetRequestPassword(password); }
        public void fq(int scheme) { SetRequestAuthScheme(scheme); }
        public void Dq(string method) { SetHttpVerb(method); }
        public void fy(string headers) { SetExtraHeaders(headers); }
        public void uOg(int seconds) { SetTimeoutSetting(seconds); }
        public void fk(long limit) { SetResponseKeepLimit((int)System.Math.Max(System.Math.Min(limit, int.MaxValue), -1L)); }
        public void fH(int follow) { SetRedirectPolicy(follow); }
        public void UI(string contentType) { Qd(contentType); }
        public new void y(string url) { DoPost(url); }
        public void X(string url) { DoGet(url); }
        public byte[] gA() { return GetReceivedBytes(); }

        /// <summary>
        /// The proxy, as ProxySettings3 holds it: GetPassword the server, GetHost the user, GetUser
        /// the password, GetState the auth scheme, GetFirstChild the mode.
        /// </summary>
        public void UH(ProxySettings3 proxy) {
            ProxySettings2 value = new ProxySettings2(proxy.GetPassword(), proxy.GetPort(), proxy.GetHost(), proxy.GetUser(), proxy.GetFirstChild(), proxy.IsEnabled());
            value.SetStatus(proxy.GetState());
            if (proxy.GetState() == 2) {
                value.SetAuthHeader(proxy.GetAuthHeader());
            }
            SetRequestProxy(value);
        }

        /// <summary>The firewall, as FirewallSettings2 holds it (GetNamespaceUri is the type).</summary>
        public void NL(FirewallSettings2 firewall) {
            FirewallSettings value = new FirewallSettings();
            value.SetAutoDetect(firewall.GetAutoDetect());
            value.SetHost(firewall.GetHost());
            value.SetPort(firewall.GetPort2());
            value.SetFirewallType(firewall.GetNamespaceUri());
            value.SetUser(firewall.GetUser());
            value.SetPassword(firewall.GetPassword());
            ApplyFirewallSettings(value);
        }

        /// <summary>The charset of the response body: y sets it, D reads it, A decodes a body by it.</summary>
        internal sealed class BodyText {
            private string charset = "";

            public void y(string value) { charset = value ?? ""; }

            public string D() { return charset; }

            public string A(byte[] data) { return System.Text.Encoding.GetEncoding(charset).GetString(data); }
        }
    }
}
