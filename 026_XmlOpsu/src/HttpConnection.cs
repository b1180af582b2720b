using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.IO;
using System.Windows.Forms;

using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using XmlOpsu;
namespace XmlOpsu
{
    internal class HttpConnection : StreamingConnection
    {
        internal static string HttpVersionTokenA = "1.0";
        internal static string HttpVersionTokenB = "1.1";
        internal static string ProxyHeaderPrefix = "x-nsproxy-";
        int currentAction = 0;
        protected internal int responseState = 0;
        int lengthMode = 0;
        protected internal int transferMode = 0;
        long remainingLength = 0;
        long bytesReceived = 0;
        bool keepAlive = false;
        bool keepConnection = false;
        bool allowCompression = true;
        bool useChunkedEncoding = false;
        string url = "";
        string urlScheme = "";
        string urlServer = "";
        string urlPath = "";
        UrlEncodingCodec urlEncoder = null;
        bool encodeUrl = false;
        bool encodeQueryString = true;
        bool encodeRedirectLocation = false;
        bool getOn302Redirect = false;
        int followRedirects = 0;
        string redirectLocation = "";
        string user = "";
        string password = "";
        string authorization = "";
        string accept = "";
        string acceptEncoding = "gzip, deflate";
        string fromHeader = "";
        string ifModifiedSince = "";
        string referer = "";
        string pragma = "";
        string otherHeaders = "";
        string statusLine = "";
        string httpVersion = HttpVersionTokenB;
        string userAgent = "/n software BribeNex HTTP/S Component - www.nsoftware.com";
        bool usePlatformClient = false;
        bool aborted = false;
        int authAttempts = 0;
        string wwwAuthenticate = ILogSink.Empty;
        string proxyAuthenticate = ILogSink.Empty;
        string negotiateScheme = "NTLM";
        string negotiateToken = ILogSink.Empty;
        bool authenticateAfterHeader = true;
        bool postDataAfterNegotiate = true;
        bool keepCookiesOnUrlChange = false;
        bool proxyAuthenticateAfterHeader = true;
        string digestRealm = "";
        string digestQop = "";
        string digestNonce = "";
        string digestOpaque = "";
        string digestAlgorithm = "";
        string digestCnonce = "";
        int digestNonceCount = 0;
        int urlPort = 80;
        int defaultPort = 80;
        protected internal string defaultScheme = "http";
        byte[] postData = ILogSink.EmptyBytes;
        string range = "";
        string contentType = "";
        string returnedContentType = "";
        string lastProxyScheme = "";
        string httpMethod = "";
        string requestMethod = "";
        long transferredDataLimit = 0;
        protected internal byte[] sentHeaderBytes = null;
        protected internal ByteBuffer transferredRequest = null;
        ObjectList cookies = new ObjectList();
        string cookieHeader = ILogSink.Empty;
        ByteBuffer receivedHeaders = new ByteBuffer();
        ByteBuffer transferredData = new ByteBuffer();
        protected internal ProxySettings proxySettings = new ProxySettings();
        IFieldSink fieldSink = null;
        int maxCookies = -1;
        int maxHeaders = -1;
        protected internal ObjectList parsedHeaders = new ObjectList();
        Inflater inflater = null;
        int compressionType = -1;
        GrowableBuffer decompressed = null;
        byte[] inflateBuffer = ILogSink.EmptyBytes;
        bool gzipHeaderRead = false;
        bool absoluteUri = false;
        int maxRedirectAttempts = 20;
        int chunkSize = 16384;
        protected internal string httpScheme = "HTTP";
        protected internal string httpsScheme = "HTTPS";
        bool allowIdenticalRedirectUrl = false;
        public HttpConnection(object x, object w)
          : base(x, w)
        {
            if (x is IFieldSink) { fieldSink = (IFieldSink)x; }
            urlEncoder = new UrlEncodingCodec(null, w);
            urlEncoder.SetMode(3);
            urlEncoder.SetEscape('&', true);
            base.SetAcceptData(false);
            IdleState = 80;
            this.ResetState();
            this.SetInBufferSize(262144);
            this.SetOutBufferSize(262144);
        }

        public override void Dispose3(bool x)
        {
            if (urlEncoder != null)
            {
                urlEncoder.Dispose();
            }
            base.Dispose3(x);
        }
        public void SetAbort(bool x)
        {
            keepAlive = x;
            if (!x && base.GetConnected()) { ((TimedSession)this).ThrowInterrupted(); }
        }

        public bool GetTargetPath()
        {
            bool keepAliveValue = keepAlive;
            return keepAliveValue;
        }
        public void SetTargetPath(string x)
        {
            range = (x != null ? x : ILogSink.Empty);
        }

        public virtual void SetSourcePath(string x)
        {
            this.Navigate(x);
            this.PerformAction(6);
        }

        public virtual void Get(string x)
        {
            this.Navigate(x);
            this.PerformAction(1);
        }

        public void SendRequestLine(string x)
        {
            this.Navigate(x);
            this.PerformAction(3);
        }

        public override void Interrupt()
        {
            aborted = true;
            base.Interrupt();
        }

        public virtual void Post(string x)
        {
            this.Navigate(x);
            this.PerformAction(2);
        }

        public virtual void Delete(string x)
        {
            this.Navigate(x);
            this.PerformAction(5);
        }
        public int FindCookieIndex(PortReader x)
        {
            for (int i = 0; i < cookies.ItemCount(); i++)
            {
                if (ConnectionInfoQuery.AreEqual(x, cookies.GetAt(i), 373, 345))
                {
                    return i;
                }
            }
            return -1;
        }

        public void GetSourcePath()
        {
            if (!keepCookiesOnUrlChange && cookies.ItemCount() != 0)
            {
                ObjectList kept = new ObjectList();
                for (int i = 0; i < cookies.ItemCount(); i++)
                {
                    PortReader cookie = (PortReader)cookies.ItemAt(i);
                    if (cookie.ShouldKeep())
                    {
                        kept.AddItem(cookie);
                    }
                }
                cookies = kept;
            }
        }

        public void SendBody(StreamWrapper2 x)
        {
            this.SetSourceStream(x);
            if (x != null)
            {
                SourcePath = ILogSink.Empty;
            }
        }
        void ConfigureFirewall(string x)
        {
            if (CryptoProvider.GetStringLength(lastProxyScheme, 923, 1016) != 0 && CryptoProvider.GetStringLength(x, 989, 958) == 0) { this.GetSourceSize(); }
            lastProxyScheme = x;

            if (firewall == null) { firewall = new FirewallSettings(); }
            firewall.SetHost(this.GetProxyHost(x));
            firewall.SetPort(this.GetProxyPort(x));
            string host = firewall.GetHost();
            int port = firewall.GetPort();

            if (CryptoProvider.GetStringLength(host, 988, 959) == 0 || port == 0)
            {
                firewall.SetFirewallType(0);
            }
            else
            {
                if (XmlOpsu.HmacSha1.StringsEqual(x, "http", 688, 762))
                {
                    firewall.SetFirewallType(7);
                }
                else
                    if (XmlOpsu.HmacSha1.StringsEqual(x, "https", 200, 130))
                    {
                        firewall.SetFirewallType(1);
                    }
                    else
                        if (XmlOpsu.HmacSha1.StringsEqual(x, "socks", 968, 898))
                        {
                            firewall.SetFirewallType(3);
                        }
                        else
                        {
                            firewall.SetFirewallType(0);
                        }
            }
        }
        string GetProxyHost(string x)
        {
            string token;
            int equalsIndex, colonIndex;
            if (ProxySettings.ReadProxyEnable(proxyRegistryFlag))
            {
                StringTokenizer tokenizer = new StringTokenizer(ProxySettings.ReadProxyServer(proxyRegistryFlag), ";");
                while (tokenizer.HasMoreTokens())
                {
                    token = tokenizer.NextToken();
                    equalsIndex = XmlOpsu.TextHelpers.IndexOfText(token, "=", 1005, 916);
                    colonIndex = XmlOpsu.TextHelpers.IndexOfText(token, ":", 106, 19);
                    if (equalsIndex < 0 && colonIndex > -1 && !XmlOpsu.HmacSha1.StringsEqual(x, "socks", 319, 373))
                    {
                        return CertificateEncoder.Substring(token, 0, colonIndex);
                    }
                    else
                        if (colonIndex > -1 && StreamWrapper.StartsWithText(token, MessageFormatter.Concat(x, "=", 941, 900), 524, 601))
                        {
                            return CertificateEncoder.Substring(token, equalsIndex + 1, colonIndex);
                        }
                }
            }
            return ILogSink.Empty;
        }

        int GetProxyPort(string x)
        {
            string token;
            int equalsIndex, colonIndex;
            if (ProxySettings.ReadProxyEnable(proxyRegistryFlag))
            {
                StringTokenizer tokenizer = new StringTokenizer(ProxySettings.ReadProxyServer(proxyRegistryFlag), ";");
                while (tokenizer.HasMoreTokens())
                {
                    token = tokenizer.NextToken();
                    equalsIndex = XmlOpsu.TextHelpers.IndexOfText(token, "=", 881, 776);
                    colonIndex = XmlOpsu.TextHelpers.IndexOfText(token, ":", 294, 351);
                    if (colonIndex > -1 && ((equalsIndex < 0 && !XmlOpsu.HmacSha1.StringsEqual(x, "socks", 663, 733)) || StreamWrapper.StartsWithText(token, MessageFormatter.Concat(x, "=", 903, 942), 675, 758)))
                    {
                        return int.Parse(CertificateEncoder.SubstringFrom(token, colonIndex + 1));
                    }
                }
            }
            return 0;
        }

        public void DetectProxy(string x)
        {
            this.ConfigureFirewall(x);
            if (firewall.GetFirewallType() == 0)
            {
                this.ConfigureFirewall("socks");
            }
            else
            {
                if (XmlOpsu.HmacSha1.StringsEqual(x, "http", 477, 407))
                {
                    proxySettings.SetHost(firewall.GetHost());
                    proxySettings.SetPort(firewall.GetPort());
                    firewall.SetFirewallType(0);
                }
            }
        }
        void ValidateUrl()
        {
            if (CryptoProvider.GetStringLength(urlServer, 706, 673) == 0) { throw new Command(152, "No server specified in URL."); }

            if (!CertificateEncoder.EqualsIgnoreCase(urlScheme, httpScheme))
            {
                if (!CertificateEncoder.EqualsIgnoreCase(urlScheme, httpsScheme))
                {
                    throw new Command(153, XmlOpsu.NoMoreElementsException.ConcatStrings("Specified URLScheme (", urlScheme, ") is invalid.", 869, 861));
                }
                if (!sslSupported)
                {
                    throw new Command(153, XmlOpsu.NoMoreElementsException.ConcatStrings("Specified URLScheme (", urlScheme, ") is invalid: this edition does not support SSL URLs.", 682, 658));
                }
            }

            if (proxySettings.IsEnabled()) { this.DetectProxy(urlScheme); }

            if (CryptoProvider.GetStringLength(proxySettings.GetHost(), 692, 727) > 0 && proxySettings.GetProxyKindOrDefault(CertificateEncoder.EqualsIgnoreCase(urlScheme, httpsScheme)) != 3)
            {
                base.SetServer(proxySettings.GetHost());
                this.SetServerPort(proxySettings.GetPort());
            }
            else
            {
                base.SetServer(urlServer);
                this.SetServerPort(urlPort);
            }

            if (CertificateEncoder.EqualsIgnoreCase(urlScheme, httpScheme))
            {
                this.SetSslStartMode(3);
            }
            else
            {
                if (sslSupported && CertificateEncoder.EqualsIgnoreCase(urlScheme, httpsScheme))
                {
                    this.SetSslStartMode(1);
                }
                else
                {
                    throw new Command(153, "Specified URLScheme is invalid.");
                }
            }

            if (CryptoProvider.GetStringLength(proxySettings.GetHost(), 86, 53) > 0)
            {
                switch (proxySettings.GetProxyKindOrDefault(CertificateEncoder.EqualsIgnoreCase(urlScheme, httpsScheme)))
                {
                    case 1: this.SetSslStartMode(1); break;
                    case 2: this.SetSslStartMode(3); break;
                    case 3:
                        switch (proxySettings.GetAuthMode())
                        {
                            case 0:
                            case 3:
                                firewall.SetFirewallType(1);
                                break;
                            case 4:
                                firewall.SetFirewallType(4);
                                break;
                            case 5:
                                firewall.SetFirewallType(5);
                                break;
                        }
                        firewall.SetHost(proxySettings.GetHost());
                        firewall.SetPort(proxySettings.GetPort());
                        firewall.SetUser(proxySettings.GetUserName());
                        firewall.SetPassword(proxySettings.GetPassword());
                        break;
                }
            }
        }
        public string BuildRequestText(string x)
        {
            string request = this.BuildRequest(x, true);
            return request;
        }
        public string BuildRequest(string x, bool w)
        {
            requestMethod = x;
            bool defaultPortUsed = (urlPort == 80);
            if (((INegotiationSink)this).GetSslStartMode() != 3) { defaultPortUsed = (urlPort == 443); };
            CharBuffer n = new CharBuffer();

            if (w)
            {
                n.Append(MessageFormatter.Concat(x, " ", 527, 550));
                if (CryptoProvider.GetStringLength(proxySettings.GetHost(), 422, 453) > 0)
                {
                    n.Append(urlScheme + "://" + urlServer);
                    if (!defaultPortUsed) { n.Append(":" + urlPort); }
                }
                if (absoluteUri) { n.Append(url); }
                else { n.Append(urlPath); }
                n.Append(" HTTP/" + httpVersion + ILogSink.NewLine);
            }

            string hostInserted = CryptoProvider.GetStringLength(otherHeaders, 414, 509) > 4 ? CertificateEncoder.Substring(otherHeaders, 0, 5) : "";
            bool hostHeaderSet = CertificateEncoder.EqualsIgnoreCase(hostInserted, "host:");

            if (!hostHeaderSet && !absoluteUri)
            {
                n.Append("Host: " + urlServer);
                if (!defaultPortUsed) { n.Append(":" + urlPort); }
                n.Append(ILogSink.NewLine);
            }

            if (CryptoProvider.GetStringLength(authorization, 293, 326) > 0) { n.Append("Authorization: " + authorization + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(proxySettings.GetAuthorizationHeader(), 976, 947) > 0) { n.Append("Proxy-Authorization: " + proxySettings.GetAuthorizationHeader() + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(accept, 369, 274) > 0) { n.Append("Accept: " + accept + ILogSink.NewLine); }
            if (allowCompression && CryptoProvider.GetStringLength(acceptEncoding, 948, 983) > 0) { n.Append("Accept-Encoding: " + acceptEncoding + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(fromHeader, 82, 49) > 0) { n.Append("From: " + fromHeader + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(userAgent, 535, 628) > 0) { n.Append("User-Agent: " + userAgent + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(ifModifiedSince, 474, 441) > 0) { n.Append("If-Modified-Since: " + ifModifiedSince + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(referer, 790, 885) > 0) { n.Append("Referer: " + referer + ILogSink.NewLine); }
            if (CryptoProvider.GetStringLength(pragma, 883, 784) > 0) { n.Append("Pragma: " + pragma + ILogSink.NewLine); }

            if (XmlOpsu.HmacSha1.StringsEqual(httpVersion, HttpConnection.HttpVersionTokenB, 617, 547))
            {
                if (CryptoProvider.GetStringLength(range, 393, 490) > 0) { n.Append("Range: bytes=" + range + ILogSink.NewLine); }

                if (!(keepAlive || keepConnection || CryptoProvider.GetStringLength(proxySettings.GetHost(), 149, 246) != 0)) { n.Append("Connection" + ": close" + ILogSink.NewLine); }
            }

            if (CryptoProvider.GetStringLength(cookieHeader, 776, 875) > 0)
            {
                n.Append("Cookie: ").Append(cookieHeader).Append(ILogSink.NewLine);
                cookieHeader = ILogSink.Empty;
            }
            else
            {
                if (cookies.ItemCount() > 0)
                {
                    n.Append("Cookie: ").Append(XmlOpsu.HmacSha384.ObjectToString(this.GetCookie(0), 705, 655));
                    int cookieCount = cookies.ItemCount();
                    for (int j = 1; j < cookieCount; j++)
                    {
                        n.Append("; ").Append(XmlOpsu.HmacSha384.ObjectToString(this.GetCookie(j), 837, 779));
                    }
                    n.Append(ILogSink.NewLine);
                }
            }

            this.AppendExtraHeaders(n);

            if (!((postData == null || postData.Length <= 0) && SourceStream == null && (SourcePath == null || CryptoProvider.GetStringLength(SourcePath, 461, 430) <= 0) && currentAction != 2 && currentAction != 5))
            {
                if (!this.ShouldSendBody()) { n.Append("Content-Length: 0" + ILogSink.NewLine); }
                else
                {
                    if (contentType.Length > 0) { n.Append("Content-Type: " + contentType + ILogSink.NewLine); }

                    if (useChunkedEncoding)
                    {
                        n.Append("Transfer-Encoding: chunked" + ILogSink.NewLine);
                    }
                    else
                    {
                        long length = (long)(postData.Length + base.GetSourceSize());
                        n.Append("Content-Length: " + length + ILogSink.NewLine);
                    }
                }
            }

            if (otherHeaders.Length > 0) { n.Append(otherHeaders); }
            n.Append(ILogSink.NewLine);

            string text = n.GetText();

            return text;
        }
        bool ShouldSendBody()
        {
            bool result;
            if (!postDataAfterNegotiate)
            {
                return true;
            }
            else
            {
                switch (TimeoutSeconds)
                {
                    case 1:
                        result = authAttempts > 0;
                        break;
                    case 4:
                    case 5:
                        result = (this.negotiateToken != null && CryptoProvider.GetStringLength(this.negotiateToken, 565, 598) > 0);
                        break;
                    default:
                        result = true;
                        break;
                }
            }
            return result;
        }

        protected internal byte[] ReadHeaderValue(string x)
        {
            byte[] bytes = ByteEncoder.GetBytes(this.BuildRequestText(x));
            return bytes;
        }

        protected internal virtual void AppendExtraHeaders(CharBuffer x) { }


        void SendWithPlatformClient(string x, bool w)
        {
            string requestUrl = urlScheme + "://" + urlServer + ":" + urlPort + urlPath;
            HttpWebRequest request = (HttpWebRequest)DsaKeyBase.CreateWebRequest(new Uri(requestUrl), 686, 743);
            HttpRequestSettings.SetMethod(request, x, 929, 948);

            bool sendAuthorizationHeader = false;

            if (TimeoutSeconds == 2)
            {
                RdnEntry.SetHeader(Asn1Identifier.GetHeaders(request, 751, 750), "Authorization", authorization, 147, 209);
            }

            if (!((user != null && CryptoProvider.GetStringLength(user, 505, 410) != 0) || (TimeoutSeconds != 4 && TimeoutSeconds != 5)))
            {
                SequencePair.SetCredentials(request, DigestAlgorithmIdentifier.GetDefaultCredentials(92, 14), 50, 84);
            }
            else
                if (user != null && CryptoProvider.GetStringLength(user, 1008, 915) != 0)
                {
                    SequencePair.SetCredentials(request, new NetworkCredential(user, password, domain), 143, 233);
                }
                else
                    if (TimeoutSeconds != 2)
                    {
                        sendAuthorizationHeader = true;
                    }

            XmlOpsu.TextHelpers.SetAllowAutoRedirect(request, followRedirects != 0, 556, 602);
            ByteTransport.ApplyChunkedMode(request, useChunkedEncoding, 128, 154);
            ConnectionHelpers.SetKeepAlive(request, keepAlive, 709, 644);
            AuthHelpers.SetPreAuthenticate(request, !authenticateAfterHeader, 195, 205);
            if (contentType != null && CryptoProvider.GetStringLength(contentType, 636, 543) > 0) { StringHelper.SetContentType(request, contentType, 549, 587); }
            SetOfAttributeValues.SetBufferingEnabled(request, false, 201, 208);

            ObjectList headers = new ObjectList();
            HeaderParser.ParseHeaders(headers, this.BuildRequest(x, false));

            IEnumerator headerItems = EnumerationHelper.EnumerateMatching(headers, 591, 627);
            try
            {
                while (headerItems.MoveNext())
                {
                    NameValuePair item = (NameValuePair)headerItems.Current;
                    switch (item.GetKey())
                    {
                        case "Authorization":
                            if (sendAuthorizationHeader)
                            {
                                RdnEntry.SetHeader(Asn1Identifier.GetHeaders(request, 830, 831), item.GetKey(), item.GetValue(), 593, 531);
                            }
                            break;
                        case "Connection":
                        case "Host":
                        case "Proxy-Authorization":
                        case "Transfer-Encoding":
                            break;
                        case "Accept":
                            MiscHelpers.SetAccept(request, item.GetValue(), 804, 875);
                            break;
                        case "Content-Type":
                            StringHelper.SetContentType(request, item.GetValue(), 504, 406);
                            break;
                        case "Content-Length":
                            SignerInfo.SetContentLength(request, NamespaceDeclaration.ParseInt64(item.GetValue(), 356, 308), 605, 514);
                            break;
                        case "If-Modified-Since":
                            DateHelpers.SetIfModifiedSince(request, KeyStoreProvider.ParseHttpDate(item.GetValue(), 551, 537), 593, 551);
                            break;
                        case "Referer":
                            MelmeTro.XmlOps.Get.SetReferer(request, item.GetValue(), 70, 81);
                            break;
                        case "User-Agent":
                            PortReader.SetUserAgent(request, item.GetValue(), 618, 613);
                            break;
                        default:
                            RdnEntry.SetHeader(Asn1Identifier.GetHeaders(request, 830, 831), item.GetKey(), item.GetValue(), 593, 531);
                            break;
                    }
                }
            }
            finally
            {
                IDisposable disposable = headerItems as IDisposable;
                if (disposable != null) { disposable.Dispose(); }
            }

            if (firewall.GetAutoDetect())
            {
                Asn1Envelope.SetWebProxy(request, DsaKeyBase.GetDefaultProxy(473, 384), 175, 134);
            }
            else
            {
                switch (firewall.GetFirewallType())
                {
                    case 1:
                    case 4:
                    case 5:
                        Asn1Envelope.SetWebProxy(request, new WebProxy(firewall.GetHost(), firewall.GetPort()), 913, 952);
                        if (firewall.GetUser() != null && CryptoProvider.GetStringLength(firewall.GetUser(), 929, 962) > 0)
                        {
                            ProxyAccessor.GetProxy(request, 458, 504).Credentials = new NetworkCredential(firewall.GetUser(), firewall.GetPassword());
                        }
                        else
                        {
                            ProxyAccessor.GetProxy(request, 899, 945).Credentials = DigestAlgorithmIdentifier.GetDefaultCredentials(0, 82);
                        }
                        break;
                    case 0:
                        break;
                    default:
                        throw new Command(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
                }
            }

            IAsyncResult result = null;
            AsyncFlag flag = new AsyncFlag();

            if (w)
            {
                Stream stream = null;
                try
                {
                    result = WebPacketBuffer.BeginWebRequest(request, new AsyncCallback(OnAsyncComplete), flag, 480, 486);
                    while (!flag.Done)
                    {
                        this.CheckAbort(request);
                        ((TimedSession)this).ApplyRemainingTimeout();
                        XmlOpsu.WaitHelpers.WaitShort(result.AsyncWaitHandle, 143, 173);
                    }
                    stream = KeyStoreProvider.EndGetRequestStream(request, result, 602, 616);
                }
                catch (WebException ex)
                {
                    throw new Command(ex, 151, MessageFormatter.Concat("Cannot get HTTP request stream: ", Command.Describe(ex), 577, 616));
                }

                using (Stream requestStream = stream)
                {
                    Stream ioStream = (Stream)SourceStream;
                    bool owned = closeSourceStream;
                    string streamType = "UploadStream";

                    if (ioStream == null)
                    {
                        if (SourcePath != null && CryptoProvider.GetStringLength(SourcePath, 227, 128) > 0)
                        {
                            try
                            {
                                ioStream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read);
                                streamType = "AttachedFile";
                                owned = true;
                            }
                            catch (IOException ex)
                            {

                                throw new Command(ex, 151, MessageFormatter.Concat("Cannot open AttachedFile: ", Command.Describe(ex), 677, 652));

                            }
                        }
                    }

                    ReceivedBytes = 0;
                    ReceiveSlots[0].Total = 0;

                    if (postData != null) { ReceiveSlots[0].Total += postData.Length; }
                    if (ioStream != null) { ReceiveSlots[0].Total += nsoftware.BribeNexSSL.BribeNexSSLException.GetStreamLength(ioStream, 909, 896); }

                    if (postData != null)
                    {
                        try
                        {
                            int numBytes = postData.Length;
                            int offset = 0;
                            int readBytes = (int)System.Math.Min(numBytes, (long)4096);
                            while (readBytes > 0)
                            {
                                this.CheckAbort(request);
                                requestStream.Write(postData, offset, readBytes);
                                ReceivedBytes += readBytes;
                                this.OnDataChunk(0, ReceivedBytes, postData);

                                numBytes -= readBytes;
                                offset += readBytes;
                                readBytes = (int)System.Math.Min(numBytes, (long)4096);
                            }
                        }
                        catch (IOException ex)
                        {
                            throw new Command(ex, 151, MessageFormatter.Concat("Cannot upload data: ", Command.Describe(ex), 406, 447));
                        }
                    }

                    if (ioStream != null)
                    {
                        try
                        {
                            int numBytes = 0;
                            byte[] buffer = new byte[4096];

                            while ((numBytes = ioStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                this.CheckAbort(request);
                                requestStream.Write(buffer, 0, numBytes);
                                ReceivedBytes += numBytes;
                                this.OnDataBlock(0, ReceivedBytes, buffer, 0, numBytes);
                            }
                        }
                        catch (IOException ex)
                        {
                            throw new Command(ex, 151, "Cannot upload " + streamType + ": " + Command.Describe(ex));
                        }
                        finally
                        {
                            if (owned == true) { ioStream.Close(); }
                        }
                    }
                }
            }

            int statusCode = 0;
            string statusText = "";
            flag.Done = false;
            HttpWebResponse response = null;
            try
            {
                result = WebPacketBuffer.BeginWebRequest(request, new AsyncCallback(this.OnAsyncComplete), flag, 26, 29);
                while (!flag.Done)
                {
                    this.CheckAbort(request);
                    ((TimedSession)this).ApplyRemainingTimeout();
                    XmlOpsu.WaitHelpers.WaitShort(result.AsyncWaitHandle, 90, 120);
                }
                response = (HttpWebResponse)HuffmanTree.EndGetResponse(request, result, 597, 566);
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                else
                {
                    throw new Command(ex, 151, "Cannot retrieve HTTP response: " + Command.Describe(ex));
                }
            }
            catch (Exception ex)
            {
                throw new Command(ex, 151, "Cannot retrieve HTTP response: " + Command.Describe(ex));
            }

            using (response)
            {
                statusCode = (int)XmlAttribute.GetStatusCode(response, 573, 564);
                statusText = XmlOpsu.RsaPrivateKeySpec.GetStatusDescription(response, 754, 737);

                this.OnDetail(this.GetUserAgentAlias(), statusCode, statusText);
                statusLine = "HTTP/" + this.GetUserAgentAlias() + " " + statusCode + " " + statusText;

                Asn1EnvelopedDecoder.ClearList(headers, 686, 701);

                foreach (string key in RegistryReader.GetKeysCollection(SequenceBlock.GetHeaders(response, 270, 338), 401, 412))
                {
                    foreach (string headerValue in DsaKeyAlgorithm.GetCollectionValues(SequenceBlock.GetHeaders(response, 622, 562), key, 130, 176))
                    {
                        this.ProcessHeader(key, headerValue);
                    }
                }

                try
                {
                    try
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            base.CloseStreams();
                            transferredData.Clear();
                            if (base.HasLocalOutput())
                            {
                                transferMode = 2;
                                if (TargetPath != null && CryptoProvider.GetStringLength(TargetPath, 667, 760) > 0) { this.OpenTargetFile(0L); }
                            }
                            else
                            {
                                transferMode = 1;
                            }

                            int numBytes = 0;
                            byte[] buffer = new byte[4096];

                            while ((numBytes = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                this.CheckAbort(request);
                                bytesReceived += numBytes;

                                if (transferMode == 1)
                                {
                                    if (transferredDataLimit > 0) { numBytes = (int)System.Math.Max(0, System.Math.Min(numBytes, transferredDataLimit - (bytesReceived - numBytes))); }
                                    if (numBytes > 0)
                                    {
                                        transferredData.Write(buffer, 0, numBytes);
                                    }
                                    this.OnDataChunk(1, bytesReceived, CertificateEncoder.CopyRange(buffer, 0, numBytes));
                                }
                                else
                                {
                                    if (transferMode == 2)
                                    {
                                        try
                                        {
                                            this.WriteToOutput(buffer, 0, numBytes, ILogSink.EmptyBytes);
                                            this.OnDataChunk(1, bytesReceived, ILogSink.EmptyBytes);
                                        }
                                        catch (Command ex)
                                        {
                                            transferMode = 0;
                                            this.SetPendingError(ex);
                                            this.FireError(ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Command(ex, 151, "HTTP protocol error. Cannot read reply: " + Command.Describe(ex));
                    }
                }
                finally
                {
                    this.CheckStatus();
                }
            }
        }

        void OnAsyncComplete(IAsyncResult x)
        {
            AsyncFlag state = x.AsyncState as AsyncFlag;
            state.Done = true;
        }

        void CheckAbort(HttpWebRequest x)
        {
            if (aborted)
            {
                DsaPublicKey.AbortRequest(x, 928, 942);
                ((ILogSink)this).ThrowPendingError();
            }
        }
        protected internal void SendRequest(string x, bool w)
        {
            ReceiveSlots[1].Total = 0;
            statusLine = "";
            wwwAuthenticate = "";
            this.proxyAuthenticate = "";
            Asn1EnvelopedDecoder.ClearList(parsedHeaders, 344, 331);
            receivedHeaders.Clear();

            if (!base.GetConnected()) { this.ValidateUrl(); }

            if (CryptoProvider.GetStringLength(httpMethod, 199, 164) > 0) { x = httpMethod; }

            if (usePlatformClient)
            {
                aborted = false;
                this.SendWithPlatformClient(x, w);
                return;
            }

            if (!base.GetConnected()) { base.ClearBuffer(); }

            sentHeaderBytes = this.ReadHeaderValue(x);
            Exception ex = null;
            try
            {
                this.Transmit(sentHeaderBytes, 1);
                if (useChunkedEncoding) { base.SetBuffering(true); }

                long bodyLength = 0;
                if (w && this.ShouldSendBody())
                {
                    bodyLength = base.GetSourceSize() + postData.Length;
                }
                if (bodyLength > 0 || (useChunkedEncoding && SourceStream != null))
                {
                    ReceiveSlots[0].Total = bodyLength;
                    ReceivedBytes = 0;

                    if (CryptoProvider.GetStringLength(redirectLocation, 994, 897) == 0) { this.OnTimeout(0); }

                    if (postData.Length > 0) { this.UploadStream(new ByteArraySource(postData), "PostData", true); }

                    if (SourceStream != null)
                    {
                        this.UploadStream(SourceStream, "UploadStream", closeSourceStream);
                        if (closeSourceStream) { SourceStream = null; }
                    }
                    else
                    {
                        if (SourcePath != null && CryptoProvider.GetStringLength(SourcePath, 506, 409) > 0)
                        {
                            try
                            {
                                this.UploadStream(new StreamWrapper(new StreamResizer(SourcePath)), "AttachedFile", true);
                            }
                            catch (IOException openError)
                            {
                                throw new Command(openError, 151, "Cannot open AttachedFile: " + Command.Describe(openError));
                            }
                        }
                    }
                    if (useChunkedEncoding) { base.SendText("0" + ILogSink.NewLine + ILogSink.NewLine, 1); }

                    if (CryptoProvider.GetStringLength(redirectLocation, 319, 348) == 0) { this.OnProgress(0); }
                }
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                this.WaitForResponse(ex);
                base.SetBuffering(false);
            }

            if (ex != null) { throw new Command(ex); }
        }
        void UploadStream(StreamWrapper2 x, string w, bool P)
        {
            try
            {
                int n = 0;
                byte[] buffer = null;
                if (useChunkedEncoding && chunkSize > 0)
                {
                    buffer = new byte[chunkSize];
                }
                else
                {
                    buffer = new byte[8192];
                }
                while ((n = x.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (useChunkedEncoding)
                    {
                        base.SendText(CertificateEncoder.ToHexString(n) + ILogSink.NewLine, 1);
                    }
                    this.TransmitBytes(buffer, 0, n, 2);
                    if (useChunkedEncoding) { this.Transmit(ILogSink.NewLineBytes, 1); }
                }
            }
            catch (Exception e)
            {
                string s;
                s = "Cannot upload " + w + ": " + Command.Describe(e);
                throw new Command(e, 151, s);
            }
            finally
            {
                if (P)
                {
                    try { x.Close(); }
                    catch (System.IO.IOException) { } // any exceptions here are effectively ignorable
                }
            }
        }

        protected internal string ParseStatusLine(string x)
        {
            try
            {
                StringTokenizer n = new StringTokenizer(x);
                n.NextToken();
                return n.NextToken();
            }
            catch (Exception)
            {
                string msg = "Http protocol error. Cannot parse status line";
                if (x != null)
                {
                    msg = msg + " \"" + x + "\"";
                }
                msg = msg + ".";
                throw new Command(151, msg);
            }
        }
        protected internal string ParseStatusText(string x)
        {
            try
            {
                StringTokenizer n = new StringTokenizer(x);
                n.NextToken();
                string code = n.NextToken();
                int start = XmlOpsu.TextHelpers.IndexOfText(x, code, 427, 466) + CryptoProvider.GetStringLength(code, 793, 890) + 1;
                return CertificateEncoder.SubstringFrom(x, start);
            }
            catch (Exception)
            {
                return ILogSink.Empty;
            }
        }

        void WaitForResponse(Exception x)
        {
            try
            {
                lineReader.SetWaiting(true);
                responseState = 0;
                this.SetReadLimit(true, 0);
                while (base.GetConnected() && responseState == 0)
                {
                    statusLine = base.ReadStatusLine();
                    try
                    {
                        string strCode = this.ParseStatusLine(statusLine);
                        string strPhrase = this.ParseStatusText(statusLine);
                        this.OnDetail(this.GetUserAgentAlias(), Asn1Envelope.ParseInt(strCode, 153, 135), strPhrase);
                    }
                    catch (FormatException)
                    {
                        string strMessage = "Http protocol error. Cannot parse response code in \"" + currentLine + "\".";
                        throw new Command(151, strMessage);
                    }

                    statusLine = currentLine;

                    receivedHeaders.Clear();
                    Asn1EnvelopedDecoder.ClearList(parsedHeaders, 327, 340);
                    responseState = 1;
                    base.SetAcceptData(true);
                    while (base.GetConnected() && responseState == 1)
                    {
                        ((TimedSession)this).ApplyRemainingTimeout();
                    }
                }

                while (base.GetConnected() && responseState != 3 && (currentAction != 3 || responseState != 2))
                {
                    ((TimedSession)this).ApplyRemainingTimeout();
                }

                if (x != null && CertificateEncoder.IsBlank(statusLine))
                {
                    throw new Command(x);
                }

                this.CheckStatus();
            }
            finally
            {
                base.SetAcceptData(false);
                lineReader.SetWaiting(false);
            }

            if (CryptoProvider.GetStringLength(redirectLocation, 310, 341) == 0) { this.OnProgress(1); }
        }

        void CheckStatus()
        {
            string code = this.ParseStatusLine(statusLine);

            if (CryptoProvider.GetStringLength(wwwAuthenticate, 724, 695) > 0 && TimeoutSeconds == 3)
            {
                throw new Command(160, "Server requires authentication and AuthScheme was set to authNone.");
            }

            if (CryptoProvider.GetStringLength(this.proxyAuthenticate, 104, 11) > 0 && proxySettings.GetAuthMode() == 3)
            {
                throw new Command(160, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
            }

            if (CryptoProvider.GetStringLength(range, 733, 702) > 0 && !XmlOpsu.HmacSha1.StringsEqual(code, "206", 150, 220))
            {
                string msg = "Range operation is not supported by server. Set range to empty to retrieve the entire page.";
                throw new Command(155, msg);
            }

            if (!(StreamWrapper.StartsWithText(code, "2", 447, 490) || XmlOpsu.HmacSha1.StringsEqual(code, "101", 88, 18)))
            {
                if ((currentAction == 1 || currentAction == 3) && (XmlOpsu.HmacSha1.StringsEqual(code, "304", 788, 862) || XmlOpsu.HmacSha1.StringsEqual(code, "305", 398, 452)))
                {
                    redirectLocation = "";
                }

                if (XmlOpsu.HmacSha1.StringsEqual(code, "303", 848, 794) || (XmlOpsu.HmacSha1.StringsEqual(code, "302", 347, 273) && getOn302Redirect))
                {
                    currentAction = 1;
                    postData = ILogSink.EmptyBytes;

                    if (closeSourceStream && SourceStream != null)
                    {
                        try
                        {
                            SourceStream.Close();
                        }
                        catch (IOException) { } // any exceptions here are effectively ignorable
                    }
                    SourceStream = null;
                }

                string msg = "HTTP protocol error. " + CertificateEncoder.SubstringFrom(statusLine, statusLine.IndexOf(' ') + 1) + ".";
                throw new Command(151, msg);
            }
        }
        long ParseNumber(string x, int w)
        {
            long value;
            try
            {
                value = w != 10 ? MemoryStoreProvider.ParseInRadix(x, w, 260, 303) : NamespaceDeclaration.ParseInt64(x, 501, 421);
                if (value >= 0)
                {
                    return value;
                }
            }
            catch (Exception) { }

            string msg = "HTTP protocol error. Value " + x + " not valid.";
            throw new Command(151, msg);
        }
        internal static string GetChallengeParam(string x, string w)
        {
            int start = 0;
            int end = -1;
            int quotes = 0;

            start = XmlOpsu.TextHelpers.IndexOfText(x, MessageFormatter.Concat(w, "=", 347, 370), 444, 453);
            if (start == -1)
            {
                return ILogSink.Empty;
            }
            start += CryptoProvider.GetStringLength(w, 538, 633) + 1;

            if (XmlOpsu.NoMoreElementsException.GetCharAt(x, start, 299, 275) == '"')
            {
                start += ++quotes;
            }

            for (int i = start; end == -1 && i < CryptoProvider.GetStringLength(x, 796, 895); i++)
            {
                switch (XmlOpsu.NoMoreElementsException.GetCharAt(x, i, 963, 1019))
                {
                    case ',':
                        if (quotes == 0) { end = i; }
                        if (end > 0 && XmlOpsu.NoMoreElementsException.GetCharAt(x, end - 1, 166, 158) == '"') { end--; }

                        break;

                    case '"':
                        quotes--;
                        break;
                }
            }

            if (end == -1)
            {
                end = x.Length;
                if (end > start && x[end - 1] == '"') { end--; }
            }

            return CertificateEncoder.Substring(x, start, end);
        }
        void ParseChallenge(string x)
        {
            if (CryptoProvider.GetStringLength(x, 82, 49) == 0) { return; }

            keepConnection = true;
            string scheme = XmlOpsu.WideKeyCipher.NormalizeName(x, 85, 62);
            if (StreamWrapper.StartsWithText(scheme, "ntlm", 341, 256) || StreamWrapper.StartsWithText(scheme, "negotiate", 797, 840))
            {
                StringTokenizer tokenizer = new StringTokenizer(x);
                this.negotiateScheme = tokenizer.NextToken();
                if (tokenizer.HasMoreTokens())
                {
                    this.negotiateToken = tokenizer.NextToken();
                }
                else
                {
                    this.negotiateToken = ILogSink.Empty;
                }
            }
            else
            {
                this.digestQop = GetChallengeParam(x, "qop");
                this.digestAlgorithm = GetChallengeParam(x, "algorithm");
                if (CryptoProvider.GetStringLength(this.digestAlgorithm, 997, 902) == 0) { this.digestAlgorithm = "MD5"; }
                this.digestRealm = GetChallengeParam(x, "realm");
                this.digestNonce = GetChallengeParam(x, "nonce");
                this.digestOpaque = GetChallengeParam(x, "opaque");

                if (CryptoProvider.GetStringLength(this.digestQop, 726, 693) > 0)
                {
                    string[] qops = CertificateEncoder.Split(this.digestQop, ",", true);
                    this.digestQop = "";

                    for (int j = 0; j < qops.Length; j++)
                    {
                        if (XmlOpsu.HmacSha1.StringsEqual(qops[j], "auth", 484, 430) || XmlOpsu.HmacSha1.StringsEqual(qops[j], "auth-int", 72, 2))
                        {
                            this.digestQop = qops[j];
                            break;
                        }
                    }
                }

                if (CryptoProvider.GetStringLength(this.digestQop, 40, 75) > 0 && !StreamWrapper.StartsWithText(digestCnonce, "*", 603, 526))
                {
                    digestCnonce = string.Concat(new object[] { this.digestQop, this.digestAlgorithm, this.digestRealm, this.digestNonce, this.digestOpaque, SystemHelpers2.UnixTimeMillis() });
                    digestCnonce = HashHex(6, digestCnonce);
                    digestNonceCount = 0;
                }
            }
        }

        void ProcessHeader(string x, string w)
        {
            if (CryptoProvider.GetStringLength(redirectLocation, 357, 262) == 0)
            {
                this.RecordHeader(x, w);
            }
            x = XmlOpsu.WideKeyCipher.NormalizeName(x, 707, 680);
            if (StreamWrapper.StartsWithText(x, "location", 257, 340) && followRedirects != 0)
            {
                try
                {
                    if (StreamWrapper.StartsWithText(this.ParseStatusLine(statusLine), "3", 406, 451))
                    {
                        redirectLocation = w;
                    }
                }
                catch (Command) { }
            }
            else
                if (StreamWrapper.StartsWithText(x, "www-authenticate", 777, 860))
                {
                    string challenge = XmlOpsu.WideKeyCipher.NormalizeName(w, 921, 1010);
                    if ((TimeoutSeconds == 7 || TimeoutSeconds == 0) && XmlOpsu.TextHelpers.IndexOfText(challenge, "basic", 110, 23) > -1)
                    {
                        wwwAuthenticate = w;
                        this.ParseChallenge(wwwAuthenticate);
                    }
                    else
                        if ((TimeoutSeconds == 7 || TimeoutSeconds == 1) && XmlOpsu.TextHelpers.IndexOfText(challenge, "digest", 206, 183) > -1)
                        {
                            wwwAuthenticate = w;
                            this.ParseChallenge(wwwAuthenticate);
                        }
                        else
                            if ((TimeoutSeconds == 7 || TimeoutSeconds == 4) && XmlOpsu.TextHelpers.IndexOfText(challenge, "ntlm", 108, 21) > -1)
                            {
                                wwwAuthenticate = w;
                                this.ParseChallenge(wwwAuthenticate);
                            }
                            else
                                if ((TimeoutSeconds == 7 || TimeoutSeconds == 5) && XmlOpsu.TextHelpers.IndexOfText(challenge, "negotiate", 502, 399) > -1)
                                {
                                    wwwAuthenticate = w;
                                    this.ParseChallenge(wwwAuthenticate);
                                }

                }
                else
                    if (StreamWrapper.StartsWithText(x, "proxy-authenticate", 1015, 930))
                    {
                        int authMode = proxySettings.GetAuthMode();
                        string challenge = XmlOpsu.WideKeyCipher.NormalizeName(w, 841, 802);

                        if ((authMode == 6 || authMode == 0) && XmlOpsu.TextHelpers.IndexOfText(challenge, "basic", 200, 177) > -1)
                        {
                            this.proxyAuthenticate = w;
                            this.ParseChallenge(this.proxyAuthenticate);
                        }
                        else
                            if ((authMode == 6 || authMode == 1) && XmlOpsu.TextHelpers.IndexOfText(challenge, "digest", 283, 354) > -1)
                            {
                                this.proxyAuthenticate = w;
                                this.ParseChallenge(this.proxyAuthenticate);
                            }
                            else
                                if ((authMode == 6 || authMode == 4) && (XmlOpsu.TextHelpers.IndexOfText(challenge, "ntlm", 141, 244) > -1 || XmlOpsu.TextHelpers.IndexOfText(challenge, "negotiate", 166, 223) > -1))
                                {
                                    this.proxyAuthenticate = w;
                                    this.ParseChallenge(this.proxyAuthenticate);
                                }
                    }
                    else
                        if (allowCompression && StreamWrapper.StartsWithText(x, "content-encoding", 882, 807))
                        {
                            if (XmlOpsu.TextHelpers.IndexOfText(w, "gzip", 446, 455) > -1) { compressionType = ConstantsHolder2.Gzip; }
                            else if (XmlOpsu.TextHelpers.IndexOfText(w, "deflate", 733, 676) > -1) { compressionType = ConstantsHolder2.Deflate; }

                            if (compressionType != -1)
                            {
                                inflater = new Inflater();
                                decompressed = new GrowableBuffer();
                                inflateBuffer = new byte[65536];
                                gzipHeaderRead = false;
                            }
                        }
                        else
                            if (StreamWrapper.StartsWithText(x, "content-length", 544, 629) && lengthMode == 0)
                            {
                                try
                                {
                                    remainingLength = this.ParseNumber(XmlOpsu.AssemblyMetadataAttribute.TrimText(w, 28, 114), 10);
                                    ReceiveSlots[1].Total = remainingLength;
                                    lengthMode = 1;
                                }
                                catch (Command ex)
                                {
                                    this.FireError(ex);
                                    try { this.Shutdown(false); }
                                    catch (Command) { }

                                    this.SetPendingError(ex);
                                }
                            }
                            else
                                if (StreamWrapper.StartsWithText(x, "transfer-encoding", 371, 294))
                                {
                                    lengthMode = 2;
                                }
                                else
                                    if (x.StartsWith("content-type"))
                                    {
                                        int separator = w.IndexOf(";");
                                        if (separator == -1) { separator = w.Length; }
                                        returnedContentType = CertificateEncoder.Substring(w, 0, separator);
                                    }
                                    else
                                        if (x.StartsWith("set-cookie"))
                                        {
                                            PortReader cookie = PortReader.Parse(w);
                                            if (cookie != null) { this.AddCookie(cookie); }
                                        }
        }
        public override void ReceiveData(byte[] x, bool w)
        {
            switch (responseState)
            {
                case 1:
                    if (x.Length > 0)
                    {
                        receivedHeaders.Append(x).AppendBytes(ILogSink.NewLineBytes);
                        string header = CertificateEncoder.GetLineString(x);
                        string name = HeaderParser.GetHeaderName(header);
                        string value = HeaderParser.GetHeaderValue(header);
                        this.ProcessHeader(name, value);
                    }
                    else
                    {
                        try
                        {
                            if (!(CryptoProvider.GetStringLength(statusLine, 557, 590) != 0 && (!StreamWrapper.StartsWithText(this.ParseStatusLine(statusLine), "1", 331, 286) || StreamWrapper.StartsWithText(this.ParseStatusLine(statusLine), "101", 651, 734))))
                            {
                                lengthMode = 0;
                                responseState = 0; // interim 1xx reply: wait for the next status line
                                base.SetAcceptData(false);
                                break;
                            }
                        }
                        catch (Command ex)
                        {
                            this.FireError(ex);
                        }

                        int code = Asn1Envelope.ParseInt(this.ParseStatusLine(statusLine), 65, 95);
                        bool hasBody = !(lengthMode == 1 && remainingLength == 0) && code != 204 && code != 304 && code != 101;
                        if (!hasBody)
                        {
                            responseState = 3;
                            this.SetReadLimit(true, 0);
                            break;
                        }

                        responseState = 2;
                        if (CryptoProvider.GetStringLength(redirectLocation, 105, 10) == 0)
                        {
                            bool toFile = base.HasLocalOutput();
                            switch (code)
                            {
                                case 200:
                                case 206:
                                    break;
                                default:
                                    if (CryptoProvider.GetStringLength(range, 314, 345) == 0)
                                    {
                                        toFile = false;
                                    }
                                    break;
                            }

                            if (toFile)
                            {
                                transferMode = 2;
                                if (CryptoProvider.GetStringLength(TargetPath, 814, 845) != 0)
                                {
                                    try
                                    {
                                        this.OpenTargetFile(0L);
                                    }
                                    catch (Command ex)
                                    {
                                        this.SetPendingError(ex);
                                        this.FireError(ex);
                                    }
                                }
                            }
                            else
                            {
                                transferMode = 1;
                            }
                            this.OnTimeout(1);
                        }

                        if (lengthMode != 2)
                        {
                            if (lengthMode == 1 && remainingLength < base.GetInBufferSize())
                            {
                                this.SetReadLimit(false, remainingLength);
                            }
                            else
                            {
                                this.SetReadLimit(false, base.GetInBufferSize());
                            }
                        }
                    }
                    break;
                case 2:
                    if (lengthMode == 2 && w)
                    {
                        if (x.Length > 0)
                        {
                            try
                            {
                                string sizeText = XmlOpsu.AssemblyMetadataAttribute.TrimText(CertificateEncoder.GetLineString(x), 696, 726);
                                int extensionStart = XmlOpsu.TextHelpers.IndexOfText(sizeText, ";", 364, 277);

                                if (extensionStart > 0) { sizeText = CertificateEncoder.Substring(sizeText, 0, extensionStart); }
                                remainingLength = this.ParseNumber(sizeText, 16);
                                if (remainingLength == 0)
                                {
                                    lengthMode = 4;
                                }
                                else
                                {
                                    lengthMode = 3;
                                    this.SetReadLimit(false, remainingLength);
                                }
                            }
                            catch (Command ex)
                            {
                                try
                                {
                                    this.Disconnect(false, false);
                                }
                                catch (Command) { }
                                this.SetPendingError(ex);
                            }
                        }
                    }
                    else
                        if (lengthMode == 4)
                        {
                            if (x.Length > 0)
                            {
                                receivedHeaders.Append(x).AppendBytes(ILogSink.NewLineBytes);
                                string header = CertificateEncoder.GetLineString(x);
                                string name = HeaderParser.GetHeaderName(header);
                                string value = HeaderParser.GetHeaderValue(header);
                                if (CryptoProvider.GetStringLength(redirectLocation, 275, 368) == 0)
                                {
                                    this.RecordHeader(name, value);
                                }
                            }
                            else
                            {
                                responseState = 3;
                            }
                        }
                        else
                        {
                            if (CryptoProvider.GetStringLength(redirectLocation, 461, 430) == 0)
                            {
                                int numBytes = x.Length;
                                if (lengthMode == 3 || lengthMode == 1)
                                {
                                    numBytes = (int)CapiStoreProvider.Min(numBytes, remainingLength, 756, 665);
                                    remainingLength -= numBytes;
                                }

                                int received = numBytes;
                                if (inflater != null)
                                {
                                    int index = 0;

                                    if (compressionType == ConstantsHolder2.Gzip && !gzipHeaderRead)
                                    {
                                        if (numBytes < 10 || !(x[index++] == 31 && x[index++] == 139 && x[index++] == 8))
                                        {
                                            throw new Command(102, "The GZIP header is invalid.");
                                        }

                                        byte flags = x[index++];
                                        if ((flags & 0xD0) != 0)
                                        {
                                            throw new Command(102, "The GZIP header is invalid.");
                                        }
                                        index += 4;
                                        index++;
                                        index++;

                                        if ((flags & 0x04) != 0)
                                        {
                                            if (index + 2 > numBytes) { throw new Command(102, "The GZIP header is invalid."); }
                                            int current = x[index++];
                                            if (current == -1) { throw new Command(102, "The GZIP header is invalid."); }
                                            byte lowByte = (byte)(current & 0xff);

                                            current = x[index++];
                                            if (current == -1) { throw new Command(102, "The GZIP header is invalid."); }
                                            byte highByte = (byte)(current & 0xff);

                                            byte[] extra = new byte[lowByte + (highByte << 8)];

                                            for (int j = 0; j < extra.Length; j++) { index++; }
                                            if (index > numBytes) { throw new Command(102, "The GZIP header is invalid."); }
                                        }

                                        if ((flags & 0x08) != 0)
                                        {
                                            do
                                            {
                                                if (index >= numBytes) { throw new Command(102, "The GZIP header is invalid."); }
                                                if (x[index++] == 0) { break; }
                                            }
                                            while (true);
                                        }

                                        if ((flags & 0x10) != 0)
                                        {
                                            do
                                            {
                                                if (index >= numBytes) { throw new Command(102, "The GZIP header is invalid."); }
                                                if (x[index++] == 0) { break; }
                                            }
                                            while (true);
                                        }

                                        if ((flags & 0x02) != 0)
                                        {
                                            index++;
                                            index++;
                                            if (index > numBytes) { throw new Command(102, "The GZIP header is invalid."); }
                                        }

                                        gzipHeaderRead = true;
                                    }

                                    inflater.SetInput(x, index, numBytes - index);
                                    int inflated = 0;
                                    do
                                    {
                                        inflated = inflater.Inflate(inflateBuffer, 0, inflateBuffer.Length);
                                        decompressed.Write(inflateBuffer, 0, inflated);
                                    }
                                    while (inflater.GetAvailableOutput() > 0);

                                    x = decompressed.ToArray();
                                    numBytes = x.Length;
                                    decompressed.Reset();
                                }
                                if (transferMode == 1 && transferredDataLimit > 0) { numBytes = XmlOpsu.HmacSha224.MinOf(numBytes, (int)(transferredDataLimit - bytesReceived), 158, 184); }

                                bytesReceived += received;
                                if (transferMode == 1)
                                {
                                    if (numBytes > 0)
                                    {
                                        transferredData.Write(x, 0, numBytes);
                                    }
                                    this.OnDataChunk(1, bytesReceived, x);
                                }
                                else
                                    if (transferMode == 2)
                                    {
                                        try
                                        {
                                            this.WriteToOutput(x, 0, numBytes, ILogSink.EmptyBytes);
                                            this.OnDataChunk(1, bytesReceived, ILogSink.EmptyBytes);
                                        }
                                        catch (Command ex)
                                        {
                                            transferMode = 0;
                                            this.SetPendingError(ex);
                                            this.FireError(ex);
                                        }
                                    }
                            }
                            else
                            {
                                bytesReceived += x.Length;
                            }

                            switch (lengthMode)
                            {
                                case 3:
                                    if (remainingLength == 0)
                                    {
                                        lengthMode = 2;
                                        this.SetReadLimit(true, 0);
                                    }
                                    else if (remainingLength < base.GetInBufferSize()) { this.SetReadLimit(false, remainingLength); }
                                    break;
                                case 1:
                                    if (remainingLength == 0)
                                    {
                                        responseState = 3;
                                        this.SetReadLimit(true, 0);
                                    }
                                    else if (remainingLength < base.GetInBufferSize()) { this.SetReadLimit(false, remainingLength); }

                                    if (redirectLocation.Length > 0 && bytesReceived + x.Length >= remainingLength)
                                    {
                                        responseState = 3;
                                    }

                                    break;
                            }
                        }
                    break;
            }
        }

        protected internal void SetReadLimit(bool x, long w)
        {
            bool old = base.GetAcceptData();
            base.SetAcceptData(false);
            this.SetLineMode(x);
            this.SetEol(x ? ILogSink.NewLineBytes : ILogSink.EmptyBytes);
            lineReader.SetMaxLineLength((int)w);
            base.SetAcceptData(old);
        }

        protected internal virtual void GetSourceSize()
        {
            this.ResetState();
        }

        internal void CloseStreams()
        {
            this.digestRealm = "";
            this.digestQop = "";
            this.digestAlgorithm = "md5";
            this.digestNonce = "";
            digestCnonce = "";
            digestNonceCount = 0;
            this.digestOpaque = "";
        }
        void ResetState()
        {
            urlPort = defaultPort;
            urlScheme = defaultScheme;
            postData = ILogSink.EmptyBytes;
            url = urlServer = urlPath = contentType = returnedContentType = accept = fromHeader = ifModifiedSince = referer = pragma = otherHeaders = statusLine = SourcePath = TargetPath = httpMethod = redirectLocation = range = requestMethod = "";

            this.CloseStreams();
            keepConnection = TimeoutSeconds == 4 || TimeoutSeconds == 5;
            this.negotiateToken = wwwAuthenticate = this.proxyAuthenticate = "";
            authAttempts = 0;
            proxySettings.SetUserName("");
            proxySettings.SetPassword("");
            proxySettings.AuthorizationHeader = "";
            user = password = authorization = ILogSink.Empty;
            Asn1EnvelopedDecoder.ClearList(cookies, 662, 645);
            Asn1EnvelopedDecoder.ClearList(parsedHeaders, 3, 16);

            this.ResetDecompression();
        }

        void ResetDecompression()
        {
            inflater = null;
            compressionType = -1;
            decompressed = null;
            inflateBuffer = ILogSink.EmptyBytes;
            gzipHeaderRead = false;
        }

        internal void ProcessInput()
        {
            base.Restart();
            remainingLength = 0;
            bytesReceived = 0;
            lengthMode = 0;
            transferMode = 0;
            if (transferredRequest != null) { transferredRequest.Clear(); }
        }

        bool HandleRedirect(int x)
        {
            if (CryptoProvider.GetStringLength(redirectLocation, 163, 192) != 0)
            {
                bool allowed = false;
                switch (followRedirects)
                {
                    case 1:
                        allowed = true;
                        break;
                    case 2:
                        string[] scheme = { urlScheme };
                        string[] host = { urlServer };
                        int[] port = { urlPort };
                        string[] path = { urlPath };
                        string[] userName = { user };
                        string[] userPassword = { password };
                        this.ParseUrl(redirectLocation, scheme, host, path, userName, userPassword, port, true);
                        allowed = CertificateEncoder.EqualsIgnoreCase(urlScheme, scheme[0]);
                        break;
                }

                if (allowed)
                {
                    if (x > 0)
                    {
                        bool[] accept = { true };
                        this.OnFlags(redirectLocation, accept);
                        if (accept[0])
                        {
                            this.SetPendingError(null);
                            this.SetUrl(redirectLocation, true);
                        }
                        return accept[0];
                    }
                    else
                    {
                        this.SetPendingError(null);
                        this.SetPendingError(new Command(310, "There were too many redirects."));
                        return false;
                    }
                }
            }
            return false;
        }
        bool HandleAuthChallenge(bool[] x)
        {
            if (CryptoProvider.GetStringLength(wwwAuthenticate, 593, 562) != 0 || CryptoProvider.GetStringLength(this.proxyAuthenticate, 547, 576) != 0)
            {
                bool forProxy = (CryptoProvider.GetStringLength(wwwAuthenticate, 428, 463) == 0);
                string challenge = forProxy ? XmlOpsu.WideKeyCipher.NormalizeName(this.proxyAuthenticate, 855, 828) : XmlOpsu.WideKeyCipher.NormalizeName(wwwAuthenticate, 92, 55);
                int authMode = forProxy ? proxySettings.GetAuthMode() : TimeoutSeconds;

                switch (authMode)
                {
                    case 0:
                    case 2:
                    case 6:
                    case 7:
                        break;
                    case 1:  // digest
                        if (StreamWrapper.StartsWithText(challenge, "digest", 688, 741))
                        {
                            if (authAttempts == 0)
                            {
                                this.SetPendingError(null);
                            }
                        }
                        break;
                    case 4:
                    case 5:
                        if (StreamWrapper.StartsWithText(challenge, "ntlm", 805, 880) || StreamWrapper.StartsWithText(challenge, "negotiate", 264, 349))
                        {
                            if (forProxy == true)
                            {
                                if (!(CryptoProvider.GetStringLength(proxySettings.AuthorizationHeader, 909, 1006) != 0 && CryptoProvider.GetStringLength(this.negotiateToken, 58, 89) == 0))
                                {
                                    this.SetPendingError(null);
                                }

                                NameValuePair proxyConnection = HeaderParser.FindHeader(parsedHeaders, "Proxy-Connection");
                                x[0] = proxyConnection == null ? false : CertificateEncoder.EqualsIgnoreCase(proxyConnection.GetValue(), "close");
                            }
                            else
                                if (!(CryptoProvider.GetStringLength(authorization, 656, 755) != 0 && this.negotiateToken.Length == 0))
                                {
                                    this.SetPendingError(null);
                                    x[0] = false;
                                }
                        }
                        break;
                }
            }
            return pendingError == null;
        }
        public void PerformAction(int x)
        {
            try { this.PerformActionCore(x); }
            finally { authAttempts = 0; }
        }
        public void PerformActionCore(int x)
        {
            if (x == 0) { ((TimedSession)this).ThrowInterrupted(); return; }
            if (currentAction != 0) { throw new Command(143, "Busy performing other action."); }
            currentAction = x;
            int redirectsLeft = maxRedirectAttempts;
            try
            {
                do
                {
                    this.ProcessInput();
                    Asn1EnvelopedDecoder.ClearList(parsedHeaders, 830, 813);
                    this.ResetDecompression();

                    statusLine = "";
                    redirectLocation = "";
                    returnedContentType = "";
                    responseState = 0;
                    receivedHeaders.Clear();
                    transferredData.Clear();

                    try
                    {
                        if (currentAction != 4) { this.UpdateAuthorization(); this.UpdateProxyAuthorization(); }

                        if (currentAction != 4 && CryptoProvider.GetStringLength(wwwAuthenticate, 868, 775) > 0 && CryptoProvider.GetStringLength(authorization, 38, 69) == 0)
                        {
                            string message = "Server requires authentication but valid authorization credentials could not be found.";
                            this.SetPendingError(new Command(160, message));
                        }
                        else
                            if (currentAction != 4 && CryptoProvider.GetStringLength(this.proxyAuthenticate, 362, 265) > 0 && CryptoProvider.GetStringLength(proxySettings.AuthorizationHeader, 520, 619) == 0)
                            {
                                string message = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
                                this.SetPendingError(new Command(160, message));
                            }
                            else
                            {
                                switch (currentAction)
                                {
                                    case 1: this.SendRequest("GET", false); break;
                                    case 2: this.SendRequest("POST", true); break;
                                    case 3: this.SendRequest("HEAD", false); break;
                                    case 4: this.GetSourceSize(); return;
                                    case 5: this.SendRequest("PUT", true); break;
                                    case 6: this.SendRequest("DELETE", false); break;
                                }
                            }
                    }
                    catch (Command e)
                    {
                        this.SetPendingError(new Command(e));
                    }

                    bool[] closeConnection = { !keepAlive };
                    bool repeat = false;
                    bool retryingAuth = false;
                    if (pendingError != null)
                    {
                        switch (pendingError.GetCode())
                        {
                            case 151:
                            case 32000:
                                if (this.HandleRedirect(redirectsLeft))
                                {
                                    --redirectsLeft;
                                    authAttempts = 0;
                                    repeat = true;
                                }
                                else
                                    if (this.HandleAuthChallenge(closeConnection))
                                    {
                                        ++authAttempts;
                                        repeat = true;
                                        retryingAuth = true;
                                    }
                                break;
                            case 201:
                                closeConnection[0] = true;
                                break;
                        }
                    }

                    bool waitForClose = !keepAlive && !closeConnection[0] && !retryingAuth;
                    if (closeConnection[0])
                    {
                        this.Disconnect(false, false);
                        waitForClose = true;
                    }
                    if (waitForClose)
                        while (base.GetConnected() || (firewall != null && firewall.IsConnected())) { ((TimedSession)this).ApplyRemainingTimeout(); };
                    if (!repeat) { break; }
                } while (true);
            }
            finally
            {
                currentAction = 0;
                ((INegotiationSink)this).EndOperation();

                redirectLocation = ILogSink.Empty;
                wwwAuthenticate = ILogSink.Empty;
                this.proxyAuthenticate = ILogSink.Empty;
                this.ResetDecompression();
                base.CloseStreams();
            }

            ((ILogSink)this).ThrowPendingError();
        }
        public string GetUrl()
        {
            string urlValue = url;
            return urlValue;
        }

        public void Navigate(string x)
        {
            this.SetUrl(x, false);
        }
        void SetUrl(string x, bool w)
        {
            int[] port = new int[1];
            string[] scheme = { "" };
            string[] host = { "" };
            string[] path = { "" };
            string[] userName = { "" };
            string[] userPassword = { "" };
            string oldHost = urlServer;
            int oldPort = urlPort;

            if (CryptoProvider.GetStringLength(x, 574, 605) == 0)
            {
                url = "";
                urlScheme = defaultScheme;
                urlServer = "";
                urlPort = defaultPort;
                urlPath = "";
                user = "";
                password = "";
                return;
            }
            else
            {
                if (w)
                {
                    if (allowIdenticalRedirectUrl == false && CertificateEncoder.EqualsIgnoreCase(x, url))
                    {
                        this.Disconnect(false, false);
                        string msg = "Attempting to redirect to identical URL.  Aborting connection.";
                        throw new Command(151, msg);
                    }
                    scheme[0] = urlScheme;
                    host[0] = urlServer;
                    port[0] = urlPort;
                    path[0] = urlPath;
                }
                else
                {
                    string prefix = HashFactory.NormalizeText(x, 1009, 921);
                    if (StreamWrapper.StartsWithText(prefix, MessageFormatter.Concat(httpScheme, ":", 149, 188), 949, 992))
                    {
                        defaultPort = 80;
                    }
                    else
                        if (StreamWrapper.StartsWithText(prefix, MessageFormatter.Concat(httpsScheme, ":", 779, 802), 712, 669))
                        {
                            defaultPort = 443;
                        }
                    port[0] = defaultPort;
                    scheme[0] = defaultScheme;
                }

                url = x;
                this.ParseUrl(x, scheme, host, path, userName, userPassword, port, w);
                urlPath = path[0];

                if (!CertificateEncoder.EqualsIgnoreCase(urlScheme, scheme[0]) || !CertificateEncoder.EqualsIgnoreCase(urlServer, host[0]) || urlPort != port[0])
                {
                    this.Disconnect(false, false);
                }

                if (CryptoProvider.GetStringLength(scheme[0], 815, 844) > 0)
                {
                    urlScheme = scheme[0];
                }

                if (CryptoProvider.GetStringLength(host[0], 820, 855) > 0)
                {
                    urlServer = host[0];
                }

                if (port[0] != 0)
                {
                    urlPort = port[0];
                }
                this.CloseStreams();
                urlScheme = scheme[0];
                urlServer = host[0];
                urlPort = port[0];

                if (!((!w || followRedirects == 1) && CryptoProvider.GetStringLength(userName[0], 416, 451) <= 0 && CryptoProvider.GetStringLength(userPassword[0], 435, 464) <= 0))
                {
                    user = userName[0];
                    password = userPassword[0];
                }

                if (!w && !(urlPort == oldPort && CertificateEncoder.EqualsIgnoreCase(urlServer, oldHost)))
                {
                    this.GetSourcePath();
                }
                this.UpdateAuthorization();
                authAttempts = 0;
            }
        }
        void ParseUrl(string x, string[] scheme, string[] host, string[] path, string[] userName, string[] userPassword, int[] port, bool relative)
        {
            int q;
            string query = "";
            string bracketHost = null;

            int index = XmlOpsu.TextHelpers.IndexOfText(x, "[", 137, 240);

            if (index > -1)
            {
                int closing = ObjectList2.IndexOfText(x, "]", index, 739, 745);
                bracketHost = CertificateEncoder.Substring(x, index, closing + 1);
                x = MessageFormatter.Concat(CertificateEncoder.Substring(x, 0, index), CertificateEncoder.SubstringFrom(x, closing + 1), 380, 341);
            }

            index = XmlOpsu.TextHelpers.IndexOfText(x, "?", 467, 426);
            if (index > -1)
            {
                query = CertificateEncoder.SubstringFrom(x, index + 1);
                x = CertificateEncoder.Substring(x, 0, index);
            }

            index = XmlOpsu.TextHelpers.IndexOfText(x, "://", 125, 4);

            if (index > -1)
            {
                string proto = scheme[0] = CertificateEncoder.Substring(x, 0, index);

                if (CertificateEncoder.EqualsIgnoreCase(proto, httpScheme))
                {
                    port[0] = 80;
                }
                else
                    if (CertificateEncoder.EqualsIgnoreCase(proto, httpsScheme))
                    {
                        port[0] = 443;
                    }

                x = CertificateEncoder.SubstringFrom(x, index + 3);
                path[0] = "";
            }

            if (index < 0 && relative)
            {
                if (XmlOpsu.NoMoreElementsException.GetCharAt(x, 0, 502, 462) == '/')
                {
                    path[0] = x;
                }
                else
                {
                    if (XmlOpsu.NoMoreElementsException.GetCharAt(x, 0, 163, 155) == '.' && (XmlOpsu.NoMoreElementsException.GetCharAt(x, 1, 718, 758) == '/'))
                    {
                        x = CertificateEncoder.SubstringFrom(x, 2);
                    }
                    for (q = CryptoProvider.GetStringLength(path[0], 876, 783); q > 0 && (XmlOpsu.NoMoreElementsException.GetCharAt(path[0], q - 1, 185, 129) != '/'); --q) ;
                    if (q == 0) { path[0] = MessageFormatter.Concat("/", x, 116, 93); }
                    else
                    {
                        path[0] = MessageFormatter.Concat(SubstringRange.Substring(path[0], 0, q, 959, 1003), x, 540, 565);
                    }
                }
            }
            else
            {
                if ((index = XmlOpsu.TextHelpers.IndexOfText(x, "/", 893, 772)) > -1)
                {
                    path[0] = CertificateEncoder.SubstringFrom(x, index);
                    x = CertificateEncoder.Substring(x, 0, index);
                }

                if ((index = XmlOpsu.TextHelpers.IndexOfText(x, ":", 550, 607)) > -1)
                {
                    if (ObjectList2.IndexOfText(x, "@", index, 386, 392) > -1) { index = ObjectList2.IndexOfText(x, ":", index + 1, 179, 185); }
                }
                if (index > -1)
                {
                    port[0] = Asn1Envelope.ParseInt(CertificateEncoder.SubstringFrom(x, index + 1), 47, 49);
                    x = CertificateEncoder.Substring(x, 0, index);
                }

                host[0] = x;

                if ((index = XmlOpsu.TextHelpers.IndexOfText(x, "@", 682, 723)) > -1)
                {
                    host[0] = CertificateEncoder.SubstringFrom(x, index + 1);
                    x = CertificateEncoder.Substring(x, 0, index);

                    if ((index = XmlOpsu.TextHelpers.IndexOfText(x, ":", 1007, 918)) > -1)
                    {
                        userPassword[0] = CertificateEncoder.SubstringFrom(x, index + 1);
                        x = CertificateEncoder.Substring(x, 0, index);
                    }

                    userName[0] = x;
                }
            }

            if (bracketHost != null)
            {
                host[0] = bracketHost;
                this.SetIPv6Mode(true);
            }

            bool encode;
            encode = relative ? encodeRedirectLocation : encodeUrl;

            if (CryptoProvider.GetStringLength(path[0], 852, 823) == 0) { path[0] = "/"; }

            if (encode)
            {
                if (CryptoProvider.GetStringLength(path[0], 326, 293) > 0)
                {
                    path[0] = this.EncodeUrlPart(path[0], false);
                }
                if (query.Length > 0)
                {
                    if (encodeQueryString)
                    {
                        query = this.EncodeUrlPart(query, true);
                    }
                }
            }
            if (query.Length > 0) { path[0] = path[0] + "?" + query; }
        }
        protected internal string EncodeUrlPart(string x, bool w)
        {
            urlEncoder.SetEscape('/', !w);
            urlEncoder.SetEscape('=', w);
            urlEncoder.SetInput(CertificateEncoder.GetBytes(x));
            urlEncoder.Encode();
            string encoded = CertificateEncoder.GetString(urlEncoder.GetOutput());
            return encoded;
        }
        public string GetUrlPath()
        {
            return urlPath;
        }
        public ProxySettings GetProxy()
        {
            ProxySettings proxy = proxySettings;
            return proxy;
        }
        public void SetProxy(ProxySettings x)
        {
            proxySettings = x;
        }

        public byte[] GetPostData()
        {
            byte[] data = postData;
            return data;
        }
        public void SetPostData(byte[] x)
        {
            postData = CertificateEncoder.CloneBytes(x);
        }
        public string GetContentType()
        {
            string value = contentType;
            return value;
        }

        public void SetContentType(string x)
        {
            contentType = (x != null ? x : ILogSink.Empty);
        }

        public string GetReturnedContentType()
        {
            string value = returnedContentType;
            return value;
        }

        public void SetTransferredRequestEnabled(bool x)
        {
            if (x)
            {
                transferredRequest = new ByteBuffer();
            }
            else
            {
                transferredRequest = null;
            }
        }
        public string GetTransferredRequest()
        {
            string value = (transferredRequest == null) ? "" : CertificateEncoder.GetString(transferredRequest.ToArray());
            return value;
        }

        public bool GetAllowCompression()
        {
            bool value = allowCompression;
            return value;
        }
        public void SetAllowCompression(bool x)
        {
            allowCompression = x;
        }

        public bool GetUseChunkedEncoding()
        {
            bool value = useChunkedEncoding;
            return value;
        }
        public void SetUseChunkedEncoding(bool x)
        {
            useChunkedEncoding = x;
        }
        public string GetAuthorization()
        {
            this.UpdateAuthorization();
            string value = authorization;
            return value;
        }
        void UpdateProxyAuthorization()
        {
            switch (proxySettings.GetAuthMode())
            {
                case 0:
                    proxySettings.AuthorizationHeader = ILogSink.Empty;
                    if (CryptoProvider.GetStringLength(proxySettings.GetUserName(), 936, 971) != 0 || CryptoProvider.GetStringLength(proxySettings.GetPassword(), 965, 934) != 0)
                    {
                        proxySettings.AuthorizationHeader = MessageFormatter.Concat("Basic ", CertificateEncoder.Encode(1, XmlOpsu.NoMoreElementsException.ConcatStrings(proxySettings.GetUserName(), ILogSink.Colon, proxySettings.GetPassword(), 182, 142)), 172, 133);
                    }
                    break;
                case 1:
                    proxySettings.AuthorizationHeader = ILogSink.Empty;
                    if ((CryptoProvider.GetStringLength(proxySettings.GetUserName(), 513, 610) != 0 || CryptoProvider.GetStringLength(proxySettings.GetPassword(), 78, 45) != 0) && CryptoProvider.GetStringLength(this.digestNonce, 407, 500) > 0)
                    {
                        proxySettings.AuthorizationHeader = this.BuildDigestAuth(proxySettings.GetUserName(), proxySettings.GetPassword(), this.proxyAuthenticate);
                    }
                    break;
                case 4:
                    proxySettings.AuthorizationHeader = ILogSink.Empty;
                    if (!(proxyAuthenticateAfterHeader && CryptoProvider.GetStringLength(this.proxyAuthenticate, 905, 1002) == 0))
                    {
                        proxySettings.AuthorizationHeader = this.negotiateScheme + " " + this.ComputeNegotiateToken(this.negotiateScheme, proxySettings.GetUserName(), proxySettings.GetPassword(), urlServer, this.negotiateToken);
                    }
                    break;
            }
        }
        void UpdateAuthorization()
        {
            string target;
            switch (TimeoutSeconds)
            {
                case 0:
                    authorization = ILogSink.Empty;
                    if (CryptoProvider.GetStringLength(user, 755, 656) != 0 || CryptoProvider.GetStringLength(password, 632, 539) != 0)
                    {
                        authorization = MessageFormatter.Concat("Basic ", CertificateEncoder.Encode(1, XmlOpsu.NoMoreElementsException.ConcatStrings(user, ILogSink.Colon, password, 700, 644)), 419, 394);
                    }
                    break;
                case 1:
                    authorization = ILogSink.Empty;
                    if ((CryptoProvider.GetStringLength(user, 550, 581) != 0 || CryptoProvider.GetStringLength(password, 65, 34) != 0) && CryptoProvider.GetStringLength(wwwAuthenticate, 908, 1007) > 0 && CryptoProvider.GetStringLength(this.digestNonce, 441, 474) > 0)
                    {
                        authorization = this.BuildDigestAuth(user, password, wwwAuthenticate);
                    }
                    break;
                case 4:
                    authorization = ILogSink.Empty;
                    if (!(authenticateAfterHeader && CryptoProvider.GetStringLength(wwwAuthenticate, 956, 991) <= 0))
                    {
                        authorization = XmlOpsu.NoMoreElementsException.ConcatStrings(this.negotiateScheme, " ", this.ComputeNegotiateToken(this.negotiateScheme, user, password, urlServer, this.negotiateToken), 153, 161);
                    }
                    break;
                case 5:
                    authorization = ILogSink.Empty;
                    if (!(authenticateAfterHeader && CryptoProvider.GetStringLength(wwwAuthenticate, 667, 760) <= 0))
                    {
                        target = ((INegotiationSink)this).GetTargetName();
                        if (target == null || target.Length == 0)
                        {
                            target = "HTTP/" + urlServer;
                        }
                        authorization = "Negotiate " + this.ComputeNegotiateToken("Negotiate", user, password, target, this.negotiateToken);
                    }
                    break;
            }
        }
        string BuildDigestAuth(string x, string w, string P)
        {
            string cnonce;
            if (CryptoProvider.GetStringLength(P, 149, 246) == 0) { return ILogSink.Empty; }
            CharBuffer header = new CharBuffer(XmlOpsu.NoMoreElementsException.ConcatStrings("Digest username=\"", x, "\"", 185, 129));
            header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", realm=\"", this.digestRealm, "\"", 176, 136));
            if (CryptoProvider.GetStringLength(this.digestQop, 404, 503) > 0) { header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", qop=\"", this.digestQop, "\"", 638, 582)); }
            header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", algorithm=\"", this.digestAlgorithm, "\"", 469, 493));
            header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", uri=\"", this.GetUrlPath(), "\"", 280, 288));
            header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", nonce=\"", this.digestNonce, "\"", 398, 438));
            byte[] nonceCount = CertificateEncoder.Transform(8, CertificateEncoder.IntToBytes(++digestNonceCount, 4));
            header.Append(MessageFormatter.Concat(", nc=", CertificateEncoder.GetString(nonceCount), 392, 417));
            cnonce = digestCnonce;
            if (StreamWrapper.StartsWithText(cnonce, "*", 532, 577)) { cnonce = CertificateEncoder.SubstringFrom(cnonce, 1); }
            header.Append(XmlOpsu.NoMoreElementsException.ConcatStrings(", cnonce=\"", cnonce, "\"", 767, 711));
            header.Append(", response=\"" + ComputeDigestResponse(x, w, cnonce) + "\"");
            if (this.digestOpaque.Length > 0) header.Append(", opaque=\"" + this.digestOpaque + "\"");
            return header.GetText();
        }
        string ComputeDigestResponse(string x, string w, string P)
        {
            int algorithm = -1;

            string ha1 = ILogSink.Empty;
            if (StreamWrapper.StartsWithText(this.digestAlgorithm, "MD5", 137, 220))
            {
                algorithm = 6;
                ha1 = XmlOpsu.WideEncryptor.ConcatStrings(new string[] { x, ILogSink.Colon, this.digestRealm, ILogSink.Colon, w }, 433, 403);
                if (XmlOpsu.HmacSha1.StringsEqual(this.digestAlgorithm, "MD5-sess", 607, 533)) { ha1 = XmlOpsu.WideEncryptor.ConcatStrings(new string[] { HashHex(algorithm, ha1), ILogSink.Colon, this.digestNonce, ILogSink.Colon, P }, 835, 865); }
            }
            string ha2 = XmlOpsu.NoMoreElementsException.ConcatStrings(requestMethod, ILogSink.Colon, this.GetUrlPath(), 827, 771);
            if (CertificateEncoder.EqualsIgnoreCase(this.digestQop, "auth-int")) { ha2 = XmlOpsu.NoMoreElementsException.ConcatStrings(ha2, ILogSink.Colon, HashHex(algorithm, CertificateEncoder.GetString(this.GetPostData())), 439, 399); }

            string data = MessageFormatter.Concat(this.digestNonce, ILogSink.Colon, 285, 308);
            if (CryptoProvider.GetStringLength(this.digestQop, 976, 947) > 0)
            {
                string nonceCount = CertificateEncoder.GetString(CertificateEncoder.Transform(8, CertificateEncoder.IntToBytes(digestNonceCount, 4)));
                data = data + nonceCount + ILogSink.Colon + P + ILogSink.Colon + this.digestQop + ILogSink.Colon;
            }
            data = data + HashHex(algorithm, ha2);

            data = KeyedDigest(algorithm, HashHex(algorithm, ha1), data);

            string response = data;

            return response;
        }
        static string HashHex(int x, string w)
        {
            byte[] a = CertificateEncoder.GetBytes(w);
            a = CertificateEncoder.Transform(x, a);
            a = CertificateEncoder.Transform(8, a);

            string hex = CertificateEncoder.GetString(a);
            return hex;
        }
        static string KeyedDigest(int x, string w, string P)
        {
            string digest = HashHex(x, XmlOpsu.NoMoreElementsException.ConcatStrings(w, ILogSink.Colon, P, 1013, 973));
            return digest;
        }
        public void SetUser(string x)
        {
            user = CertificateEncoder.NullToEmpty(x);
        }
        public void SetPassword(string x)
        {
            password = CertificateEncoder.NullToEmpty(x);
        }
        public void SetAuthorization(string x)
        {
            authorization = CertificateEncoder.NullToEmpty(x);
            if (TimeoutSeconds != 2 && TimeoutSeconds != 6)
            {
                TimeoutSeconds = 2;
            }
        }
        public void SetAuthScheme(int x)
        {
            if (TimeoutSeconds != x)
            {
                TimeoutSeconds = x;
                user = password = authorization = "";
            }
            keepConnection = TimeoutSeconds == 4 || TimeoutSeconds == 5;
        }
        public void SetAccept(string x)
        {
            accept = (x != null ? x : ILogSink.Empty);
        }
        public string GetUserAgent()
        {
            string value = userAgent;
            return value;
        }
        public void SetUserAgent(string x)
        {
            userAgent = (x != null ? x : ILogSink.Empty);
        }

        public string GetIfModifiedSince()
        {
            string value = ifModifiedSince;
            return value;
        }
        public void SetIfModifiedSince(string x)
        {
            ifModifiedSince = (x != null ? x : ILogSink.Empty);
        }
        public void SetReferer(string x)
        {
            referer = (x != null ? x : ILogSink.Empty);
        }
        public void SetOtherHeaders(string x)
        {
            otherHeaders = StreamingConnection.ExtractHeaders(x);
        }
        public bool GetUsePlatformClient()
        {
            bool value = usePlatformClient;
            return value;
        }
        public void SetUsePlatformClient(bool x)
        {
            usePlatformClient = x;
        }

        public string GetUserAgentAlias()
        {
            string value = httpVersion;
            return value;
        }
        public void SetHttpVersion(string x)
        {
            httpVersion = (x != null ? x : ILogSink.Empty);
        }
        public int GetFollowRedirects()
        {
            int value = followRedirects;
            return value;
        }
        public void SetFollowRedirects(int x)
        {
            followRedirects = x;
        }
        public void SetTransferredDataLimit(long x)
        {
            transferredDataLimit = (x >= 0 ? x : 0);
        }
        public ObjectList GetCookies()
        {
            ObjectList value = cookies;
            return value;
        }
        public PortReader GetCookie(int x)
        {
            this.EnsureCookie(x);
            PortReader cookie = (PortReader)cookies.GetAt(x);
            return cookie;
        }
        internal void EnsureCookie(int x)
        {
            if (x < 0 || x >= cookies.ItemCount())
            {
                throw new Command(156, "Invalid cookie index.");
            }
            if (cookies.GetAt(x) == null)
            {
                cookies.SetItem(new PortReader(), x);
            }
        }
        public void SetCookieHeader(string x)
        {
            httpMethod = CertificateEncoder.NullToEmpty(x);
        }

        public byte[] GetTransferredData()
        {
            byte[] value = transferredData.ToArray();
            return value;
        }

        public string GetSentHeaders()
        {
            string value = receivedHeaders.ToText();
            return value;
        }

        protected internal override string GetConfigValue(ConfigAttribute x)
        {
            if (x.IsNamed("UsePlatformHTTPClient"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject("", (object)this.GetUsePlatformClient(), 84, 120); }
                else { this.SetUsePlatformClient(x.GetBool()); }
            }
            else if (x.IsNamed("HttpVersion"))
            {
                if (x.IsGet()) { return this.GetUserAgentAlias(); }
                else { this.SetHttpVersion(x.GetString()); }
            }
            else if (x.IsNamed("UseChunkedEncoding"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject("", (object)this.GetUseChunkedEncoding(), 310, 282); }
                else { this.SetUseChunkedEncoding(x.GetBool()); }
            }
            else if (x.IsNamed("IgnoreInvalidChunkHeaders"))
            {
                return ILogSink.Empty;
            }
            else if (x.IsNamed("AllowHTTPCompression"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject("", (object)this.GetAllowCompression(), 995, 975); }
                else { this.SetAllowCompression(x.GetBool()); }
            }
            else if (x.IsNamed("UserAgent"))
            {
                if (x.IsGet()) { return this.GetUserAgent(); }
                else { this.SetUserAgent(x.GetString()); }
            }
            else if (x.IsNamed("Authorization"))
            {
                if (x.IsGet()) { return this.GetAuthorization(); }
                else { this.SetAuthorization(x.GetString()); }
            }
            else if (x.IsNamed("TransferredDataLimit") || x.IsNamed("MaxTransferredData"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)transferredDataLimit, 454, 490); }
                else { transferredDataLimit = x.GetLong(); }
            }
            else if (x.IsNamed("TransferredData") && x.IsGet())
            {
                return CertificateEncoder.GetString(this.GetTransferredData());
            }
            else if (x.IsNamed("TransferredRequest"))
            {
                if (x.IsGet()) { return MessageFormatter.Concat("", this.GetTransferredRequest(), 508, 469); }
                else { this.SetTransferredRequestEnabled(CertificateEncoder.EqualsIgnoreCase(x.GetText(), "On")); }
            }
            else if (x.IsNamed("SentHeaders") && x.IsGet())
            {
                return CertificateEncoder.GetString(sentHeaderBytes);
            }
            else if (x.IsNamed("ReturnedContentType") && x.IsGet())
            {
                return this.GetReturnedContentType();
            }
            else if (x.IsNamed("KeepAlive"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)this.GetTargetPath(), 259, 303); }
                else { this.SetAbort(x.GetBool()); }
            }
            else if (x.IsNamed("ProxyAuthScheme"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)proxySettings.GetAuthMode(), 120, 84); }
                else { proxySettings.SetAuthMode(x.GetInt()); }
            }
            else if (x.IsNamed("ProxyAuthorization"))
            {
                if (x.IsGet()) { return proxySettings.GetAuthorizationHeader(); }
                else { proxySettings.SetAuthorizationHeader(x.GetString()); }
            }
            else if (x.IsNamed("ProxyPassword"))
            {
                if (x.IsGet()) { return proxySettings.GetPassword(); }
                else { proxySettings.SetPassword(x.GetString()); }
            }
            else if (x.IsNamed("ProxyUser"))
            {
                if (x.IsGet()) { return proxySettings.GetUserName(); }
                else { proxySettings.SetUserName(x.GetString()); }
            }
            else if (x.IsNamed("ProxyServer"))
            {
                if (x.IsGet()) { return proxySettings.GetHost(); }
                else { proxySettings.SetHost(x.GetString()); }
            }
            else if (x.IsNamed("ProxyPort"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)proxySettings.GetPort(), 342, 378); }
                else { proxySettings.SetPort(x.GetInt()); }
            }
            else if (x.IsNamed("ProxySSL") && sslSupported)
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)proxySettings.GetProxyKind(), 485, 457); }
                else { proxySettings.SetProxyKind(x.GetInt()); }
            }
            else if (x.IsNamed("IfModifiedSince"))
            {
                if (x.IsGet()) { return this.GetIfModifiedSince(); }
                else { this.SetIfModifiedSince(x.GetText()); }
            }
            else if (x.IsNamed("LocalFile"))
            {
                if (x.IsGet()) { return base.GetTargetPath(); }
                else { base.SetTargetPath(x.GetText()); }
            }
            else if (x.IsNamed("MaxHTTPCookies"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)maxCookies, 502, 474); }
                else { maxCookies = x.GetInt(); }
            }
            else if (x.IsNamed("MaxHeaders"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)maxHeaders, 761, 725); }
                else { maxHeaders = x.GetInt(); }
            }
            else if (x.IsNamed("AcceptEncoding"))
            {
                if (x.IsGet()) { return MessageFormatter.Concat(ILogSink.Empty, acceptEncoding, 115, 90); }
                else { acceptEncoding = x.GetString(); }
            }
            else if (x.IsNamed("EncodeURL"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)encodeUrl, 529, 573); }
                else { encodeUrl = x.GetBool(); }
            }
            else if (x.IsNamed("EncodeQueryString"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)encodeQueryString, 339, 383); }
                else { encodeQueryString = x.GetBool(); }
            }
            else if (x.IsNamed("EncodeRedirectLocation"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)encodeRedirectLocation, 702, 658); }
                else { encodeRedirectLocation = x.GetBool(); }
            }
            else if (x.IsNamed("GetOn302Redirect"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)getOn302Redirect, 140, 160); }
                else { getOn302Redirect = x.GetBool(); }
            }
            else if (x.IsNamed("AbsoluteURI"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)absoluteUri, 759, 731); }
                else { absoluteUri = x.GetBool(); }
            }
            else if (x.IsNamed("AuthenticateAfterHeader"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)authenticateAfterHeader, 561, 541); }
                else { authenticateAfterHeader = x.GetBool(); }
            }
            else if (x.IsNamed("PostDataAfterNegotiate"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)postDataAfterNegotiate, 567, 539); }
                else { postDataAfterNegotiate = x.GetBool(); }
            }
            else if (x.IsNamed("DontClearCookiesOnUrlChange"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)keepCookiesOnUrlChange, 727, 763); }
                else { keepCookiesOnUrlChange = x.GetBool(); }
            }
            else if (x.IsNamed("FollowRedirects"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)this.GetFollowRedirects(), 232, 196); }
                else { this.SetFollowRedirects(x.GetInt()); }
            }
            else if (x.IsNamed("MaxRedirectAttempts"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)maxRedirectAttempts, 703, 659); }
                else { maxRedirectAttempts = x.GetInt(); }
            }
            else if (x.IsNamed("HttpCookies"))
            {
                if (x.IsGet()) { return MessageFormatter.Concat(ILogSink.Empty, cookieHeader, 15, 38); }
                else { cookieHeader = x.GetString(); }
            }
            else if (x.IsNamed("BytesTransferred") && x.IsGet())
            {
                return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)bytesReceived, 372, 344);
            }
            else if (x.IsNamed("ChunkSize"))
            {
                if (x.IsGet()) { return ReflectionMethodLocator.ConcatObject(ILogSink.Empty, (object)chunkSize, 1012, 984); }
                else { chunkSize = x.GetInt(); }
            }
            else if (x.IsNamed("AllowIdenticalRedirectURL"))
            {
                if (x.IsGet()) { return string.Concat((object)ILogSink.Empty, (object)allowIdenticalRedirectUrl); }
                else { allowIdenticalRedirectUrl = x.GetBool(); }
            }
            else if (x.IsNamed("ProxyAuthenticateAfterHeader"))
            {
                if (x.IsGet()) { return string.Concat((object)ILogSink.Empty, (object)proxyAuthenticateAfterHeader); }
                else { proxyAuthenticateAfterHeader = x.GetBool(); }
            }
            else
            {
                return base.GetConfigValue(x);
            }
            return ILogSink.Empty;
        }

        public override void OnFault(int x, string w)
        {
            if (fieldSink != null) { fieldSink.OnFault(x, w); }
        }

        public override void OnDataEvent(string x, int w, string P, string h)
        {
            if (fieldSink != null) { fieldSink.OnDataEvent(x, w, P); }
        }

        public override void OnNotice(int x, string w)
        {
            if (fieldSink != null) { fieldSink.OnNotice(x, w); }
        }

        public override void OnTimeout(int x)
        {
            if (fieldSink != null) { fieldSink.OnTimeout(x); }
        }
        public override void OnDataChunk(int x, long w, byte[] P)
        {
            this.OnTransfer(x, w, ReceiveSlots[x].PercentOf(w), P);
        }
        public virtual void OnTransfer(int x, long w, int P, byte[] h)
        {
            if (fieldSink != null) { fieldSink.OnTransfer(x, w, P, h); }
        }

        public override void OnData(int x, byte[] w)
        {
            if (transferredRequest != null) { transferredRequest.Write(w, 0, w.Length); }
            base.OnData(x, w);
        }

        public override void OnProgress(int u)
        {
            if (fieldSink != null) { fieldSink.OnProgress(u); }
        }

        public override void OnStatus(int x, string w)
        {
            if (fieldSink != null) { fieldSink.OnStatus(x, w); }
        }

        public void RecordHeader(string x, string w)
        {
            if (CryptoProvider.GetStringLength(x, 494, 397) == 0 && parsedHeaders.ItemCount() > 0 && !(maxHeaders != -1 && parsedHeaders.ItemCount() > maxHeaders))
            {
                ((NameValuePair)parsedHeaders.LastItem()).AppendValue(w);
            }
            else
                if (!(maxHeaders != -1 && parsedHeaders.ItemCount() >= maxHeaders)) { parsedHeaders.AddItem(new NameValuePair(x, w)); }
            this.OnHeader(x, w);
        }

        public virtual void OnHeader(string x, string w)
        {
            if (fieldSink != null && pendingError == null) { fieldSink.OnHeader(x, w); }
        }

        public virtual void OnDetail(string x, int w, string P)
        {
            if (fieldSink != null) { fieldSink.OnDetail(x, w, P); }
        }

        public void AddCookie(PortReader x)
        {
            int index = this.FindCookieIndex(x);
            if (index != -1) { cookies.SetItem(x, index); }
            else
                if (!(maxCookies != -1 && cookies.ItemCount() >= maxCookies))
                {
                    cookies.AddItem(x);
                }
            this.OnEvent(x.GetName(), x.GetValue(), x.GetExpires(), x.GetDomain(), x.GetPath(), x.GetSecure());
        }

        public virtual void OnEvent(string x, string w, string P, string h, string M, bool N)
        {
            if (fieldSink != null && pendingError == null)
            {
                fieldSink.OnEvent(x, w, P, h, M, N);
            }
        }

        public virtual void OnFlags(string x, bool[] w)
        {
            if (fieldSink != null) { fieldSink.OnFlags(x, w); }
        }
    }
}
