/*
 * Runs one HTTP request from the settings held in the base class and collects what comes back.
 * ExecuteRequest copies the URL, authentication, proxy, firewall, cookie and header settings into
 * a fresh RequestBuilder, builds the body for the chosen method, sends the request, and decodes
 * the returned bytes into responseText using the charset from the response content type. The
 * builder reports back through the IHttpResponseSink methods, which set the status line, gather
 * response headers and Set-Cookie values, and store uploaded content. Multipart bodies share the
 * boundary and boundaryBytes fields, and AddFileContent must run before ExecuteRequest so its
 * parts are already in fileData when an upload body is built.
 */
using System;
using System.Text;
using System.IO;

/// <summary>
/// Acts both as the configured HTTP service and as the sink the request builder reports into, so
/// request settings and response state live on one object.
/// </summary>
public class HttpServiceResponse : HttpServiceBase, IHttpResponseSink
{
    public override int GetStatusCode()
    {
        return statusCode;
    }
    /// <summary>
    /// A header value is a plain string until a second value with the same name arrives, at which
    /// point the response-header AddCookie method turns it into an ObjectList; the first entry is
    /// returned in that case, and null if the header is absent.
    /// </summary>
    public override string GetContentType()
    {
        // either returns a string, or a vector of strings
        object o = responseHeaders.Get("content-type");
        if (o is string) return (string)o;
        if (o is ObjectList) return ((ObjectList)o).Get(0).ToString();
        return null;
    }
    public override string GetText()
    {
        return responseText;
    }
    public override byte[] GetBytes()
    {
        return responseBytes;
    }
    /// <summary>
    /// A new MemoryStream over the same response bytes is created on each call, so each caller gets
    /// its own read position; before any response has been received this returns null.
    /// </summary>
    public override Stream GetStream()
    {
        if (responseBytes != null) return new MemoryStream(responseBytes);

        return null;
    }
    public ObjectList GetCustomHeaders()
    {
        return customHeaders;
    }
    public byte[] GetFileContents()
    {
        return fileContents;
    }

    /// <summary>
    /// Returns the value after "charset=" among the semicolon-separated parts, or an empty string
    /// when there is none. Example: "text/html; charset=utf-8" splits into "text/html" and
    /// "charset=utf-8", and the second part splits on '=' into exactly two pieces, giving "utf-8".
    /// A part with more than one '=' is skipped.
    /// </summary>
    private string ParseCharset(string text)
    {
        string ret = "";

        if (text != null && text != "")
        {
            string[] contents = text.Split(';');
            for (int i = 0; i < contents.Length; i++)
            {
                string temp = contents[i].Trim();

                if (temp.ToLower().StartsWith("charset"))
                {
                    string[] sub = temp.Split('=');
                    if (sub.Length == 2) { ret = sub[1].Trim(); break; }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Joins version, code and reason as "HTTP/" + httpVersion + " " + statusCode + " " +
    /// statusText; with the defaults and a 200 OK report this gives "HTTP/1.1 200 OK".
    /// </summary>
    public override string GetStatusLine()
    {
        TextBuilder ws;
        int status = 999;
        ws = new TextBuilder();
        ws.Append("HTTP/");
        ws.Append(httpVersion);
        ws.Append(" ");

        status = statusCode;
        ws.Append(status);
        ws.Append(" ");
        ws.Append(statusText);

        return ws.GetString();
    }

    /// <summary>
    /// Produces the same full status line as GetStatusLine, not only the reason phrase.
    /// </summary>
    public override string GetStatusText()
    {
        TextBuilder ws;
        int status = 999;
        ws = new TextBuilder();
        ws.Append("HTTP/");
        ws.Append(httpVersion);
        ws.Append(" ");

        status = statusCode;
        ws.Append(status);
        ws.Append(" ");
        ws.Append(statusText);

        return ws.GetString();
    }

    /// <summary>
    /// Every constructor runs InitializeInstanceFields so the user agent, header list and status
    /// defaults are set before any request.
    /// </summary>
    public HttpServiceResponse()
    {
        InitializeInstanceFields();
    }

    public HttpServiceResponse(MelmeTro.RSBContext ctx)
        : base(ctx)
    {
        InitializeInstanceFields();
    }

    public HttpServiceResponse(string id, MelmeTro.RSBContext ctx)
        : base(id, ctx)
    {
        InitializeInstanceFields();
    }

    /// <summary>
    /// Sends the request synchronously and leaves the outcome in responseBytes, responseText,
    /// responseHeaders and responseCookies; failures surface as HttpServiceException.
    /// </summary>
    protected internal override void ExecuteRequest()
    {
        string joinedHeaders;
        RequestBuilder t_i;

        t_i = new RequestBuilder(this);
        if (NetUtilities.UsePlatformClient() == true)
        { t_i.Config("UsePlatformHTTPClient=true"); }
        // The response stores are replaced before sending so headers and cookies from an earlier
        // call on this object do not mix with the new ones.
        responseText = null;
        responseCookies = new MultiValueStore();
        responseHeaders = new MultiValueStore();

        t_i.SetUrl(url);

        // Scheme names map to the numeric codes the builder takes: basic 0, digest 1, ntlm 4; any
        // other name leaves the builder's default.
        if (!NetUtilities.IsNullOrEmpty(authScheme))
        {
            if (StringUtilities.EqualsIgnoreCase(authScheme, "basic"))
            { t_i.SetAuthScheme(0); }
            else if (StringUtilities.EqualsIgnoreCase(authScheme, "digest"))
            { t_i.SetAuthScheme(1); }
            else if (StringUtilities.EqualsIgnoreCase(authScheme, "ntlm"))
            { t_i.SetAuthScheme(4); }
        }
        // With query-string encoding, a POST is turned into a GET whose URL carries the form
        // fields, so the later method switch and dispatch both take the GET path.
        if (StringUtilities.EqualsIgnoreCase(method, "post"))
        {
            if (!NetUtilities.IsNullOrEmpty(postEncoding) && StringUtilities.EqualsIgnoreCase(postEncoding, "querystring"))
            {
                method = "get";
                t_i.SetUrl(url + "?" + BuildQueryString(formFields));
            }
        }

        t_i.Config("HTTPVersion=" + requestHttpVersion);

        t_i.Config("UserAgent=" + GetUserAgent());

        // A failure opening the post data file is rethrown as HttpServiceException carrying only
        // the original message.
        if (postDataFile != null)
        {
            System.IO.Stream dataStream = null;
            try
            {
                dataStream = NetUtilities.OpenFile(context, postDataFile);
            }
            catch (System.Exception ex) { throw new HttpServiceException(ex.Message); }
            t_i.SetPostStream(dataStream);
        }

        t_i.SetFollowRedirects(followRedirects ? 1 : 0);

        string cur;
        EntryEnumerator keys;

        if (cookies != null && cookies.Size() > 0)
        {
            keys = cookies.GetKeys();
            while (keys.HasMoreElements())
            {
                cur = (string)keys.NextElement();
                t_i.AddCookie(cur, (string)cookies.Get(cur));
            }
        }

        // Each entry becomes a "Name: value" line ending in CRLF, an empty value being written as
        // two double quotes; the final CRLF is cut off by the Substring. Example: a=1 and b empty
        // give "a: 1\r\nb: \"\"".
        if (otherHeaders != null && otherHeaders.Size() > 0)
        {
            TextBuilder ws;

            ws = new TextBuilder();
            keys = otherHeaders.GetKeys();
            while (keys.HasMoreElements())
            {
                cur = (string)keys.NextElement();

                string value;

                value = (string)otherHeaders.Get(cur);
                ws.Append(cur);
                ws.Append(": ");
                if (NetUtilities.IsNullOrEmpty(value)) ws.Append("\"\""); else ws.Append(value);
                ws.Append("\r\n");
            }
            t_i.SetOtherHeaders(ws.GetString().Substring(0, ws.GetLength() - 2));
        }

        if (!NetUtilities.IsNullOrEmpty(accept))
        {
            t_i.SetAccept(accept);
        }

        // The timeout setting is in seconds; zero or a negative value leaves the builder's own
        // timeout unchanged.
        int timeoutMs = timeout * 1000;
        if (timeoutMs > 0)
            t_i.SetTimeout(timeoutMs);

        if (!NetUtilities.IsNullOrEmpty(ifModifiedSince))
            t_i.SetIfModifiedSince(ifModifiedSince);

        if (!NetUtilities.IsNullOrEmpty(localHost))
        {
            t_i.SetLocalHost(localHost);
        }

        if (!NetUtilities.IsNullOrEmpty(referer))
        {
            t_i.SetReferer(referer);
        }

        // The auto-detect flag is compared case-sensitively with "true"; when it is set, the
        // explicit proxy block below is skipped entirely.
        if (proxyAutoDetect.Equals("true"))
        {
            t_i.SetProxyAutoDetect(true);
        }

        if (!NetUtilities.IsNullOrEmpty(proxyServer) && !proxyAutoDetect.Equals("true"))
        {
            t_i.SetProxy(proxyServer, proxyPort);
            // Proxy scheme names map to codes basic 0, digest 1, proprietary 2, none 3, ntlm 4;
            // unrecognised names send no scheme.
            joinedHeaders = GetProxyAuthScheme();
            if (!NetUtilities.IsNullOrEmpty(joinedHeaders))
            {
                if (StringUtilities.EqualsIgnoreCase(joinedHeaders, "basic"))
                    t_i.SetProxyAuthScheme(0);
                else if (StringUtilities.EqualsIgnoreCase(joinedHeaders, "digest"))
                    t_i.SetProxyAuthScheme(1);
                else if (StringUtilities.EqualsIgnoreCase(joinedHeaders, "proprietary"))
                    t_i.SetProxyAuthScheme(2);
                else if (StringUtilities.EqualsIgnoreCase(joinedHeaders, "none"))
                    t_i.SetProxyAuthScheme(3);
                else if (StringUtilities.EqualsIgnoreCase(joinedHeaders, "ntlm"))
                    t_i.SetProxyAuthScheme(4);
            }

            if (!NetUtilities.IsNullOrEmpty(proxyUser))
            {
                t_i.SetProxyUser(proxyUser);
            }

            if (!NetUtilities.IsNullOrEmpty(proxyPassword))
            {
                t_i.SetProxyPassword(proxyPassword);
            }

            string str;
            str = GetProxyAuthorization();
            if (!NetUtilities.IsNullOrEmpty(str))
                t_i.Config("ProxyAuthorization=" + str);

            // SSL handling through the proxy maps auto 0, always 1, never 2, tunnel 3; any other
            // value leaves the builder unchanged.
            string prompt = GetProxySsl();
            if (StringUtilities.EqualsIgnoreCase(prompt, "auto"))
                t_i.SetProxySsl(0);
            else if (StringUtilities.EqualsIgnoreCase(prompt, "always"))
                t_i.SetProxySsl(1);
            else if (StringUtilities.EqualsIgnoreCase(prompt, "never"))
                t_i.SetProxySsl(2);
            else if (StringUtilities.EqualsIgnoreCase(prompt, "tunnel"))
                t_i.SetProxySsl(3);
        }

        // Firewall settings are applied only when a firewall host is configured, and the builder
        // is reset first so none of its earlier firewall state remains.
        string userpass = GetFirewallHost();
        if (!NetUtilities.IsNullOrEmpty(userpass))
        {
            t_i.ResetFirewall();

            t_i.SetFirewallHost(GetFirewallHost());
            t_i.SetFirewallPort(GetFirewallPort());
            string proxytype;
            proxytype = GetFirewallUser();
            // The firewall password is sent only together with a non-empty user name.
            if (!NetUtilities.IsNullOrEmpty(proxytype))
            {
                t_i.SetFirewallUser(proxytype);

                t_i.SetFirewallPassword(GetFirewallPassword());
            }

            // Only none, tunnel, socks4 and socks5 are recognised; any other type leaves the type
            // the reset produced.
            string ty = GetFirewallType();
            if (StringUtilities.EqualsIgnoreCase(ty, "none"))
            {
                t_i.SetFirewallType(ProxyKind.None);
            }
            else if (StringUtilities.EqualsIgnoreCase(ty, "tunnel"))
            {
                t_i.SetFirewallType(ProxyKind.Tunnel);
            }
            else if (StringUtilities.EqualsIgnoreCase(ty, "socks4"))
            {
                t_i.SetFirewallType(ProxyKind.Socks4);
            }
            else if (StringUtilities.EqualsIgnoreCase(ty, "socks5"))
            {
                t_i.SetFirewallType(ProxyKind.Socks5);
            }
        }

        byte[] data = null;
        string filename = postData;
        if (!NetUtilities.IsNullOrEmpty(filename))
        {
            if (filename.StartsWith("file://"))
            { data = NetUtilities.ReadFile(context, filename); }
            else
                data = AsciiEncoder.GetBytes(filename);
        }

        // This switch sets the HTTP verb, content type and body; the actual send happens in the
        // dispatch below.
        if (StringUtilities.EqualsIgnoreCase(method, "put"))
        {
            t_i.SetHttpMethod("PUT");
            t_i.SetContentType(contentType);
            t_i.SetPostData(data);
        }
        else if (StringUtilities.EqualsIgnoreCase(method, "post"))
        {
            t_i.SetContentType(contentType);
            if (StringUtilities.EqualsIgnoreCase(postEncoding, "querystring"))
            {
                t_i.SetUrl(url + "?" + BuildQueryString(formFields));
                t_i.SetHttpMethod("GET");
            }
            else if (StringUtilities.EqualsIgnoreCase(postEncoding, "multipartformdata"))
            {
                // The multipart body starts with a newline, the boundary bytes and another
                // newline, followed by the encoded form fields. With a boundary of B bytes the
                // prefix is B + 2 bytes long before the field bytes are appended.
                if (NetUtilities.IsNullOrEmpty(boundary)) CreateBoundary();
                t_i.SetHttpMethod("POST");
                t_i.SetContentType("multipart/form-data; boundary=\"" + boundary + "\"");

                data = new byte[1];
                data[0] = (byte)'\n';
                int len = data.Length;
                data = CopyBytesResized(data, data.Length + boundaryBytes.Length + 1);
                CopyBytesInto(boundaryBytes, data, len);
                data[data.Length - 1] = (byte)'\n';

                string formvalues;
                byte[] values;
                formvalues = BuildMultipartFormData(formFields);
                values = AsciiEncoder.GetBytes(formvalues);
                len = data.Length;
                data = CopyBytesResized(data, data.Length + values.Length);
                CopyBytesInto(values, data, len);

                t_i.SetPostData(data);
            }
            else
            {
                t_i.SetHttpMethod("POST");
                // Form fields are used as the body only when no raw post data was supplied, and
                // the form content type is set only when none was given.
                if (data == null || data.Length == 0)
                {
                    data = AsciiEncoder.GetBytes(BuildQueryString(formFields));
                }

                string contenttype = t_i.GetContentType();
                if (NetUtilities.IsNullOrEmpty(contenttype)) t_i.SetContentType("application/x-www-form-urlencoded");

                t_i.SetPostData(data);
            }
        }
        else if (StringUtilities.EqualsIgnoreCase(method, "get"))
        {
            t_i.SetHttpMethod("GET");
        }
        else if (StringUtilities.EqualsIgnoreCase(method, "delete"))
            t_i.SetHttpMethod("DELETE");
        else if (StringUtilities.EqualsIgnoreCase(method, "upload"))
        {
            // The upload body is the boundary line, then the form fields if any names are set,
            // then the file parts built earlier by AddFileContent.
            if (NetUtilities.IsNullOrEmpty(boundary)) this.CreateBoundary();
            t_i.SetHttpMethod("POST");
            t_i.SetContentType("multipart/form-data; boundary=\"" + boundary + "\"");

            data = new byte[0];
            data = CopyBytesResized(data, boundaryBytes.Length + 1);
            CopyBytesInto(boundaryBytes, data, 0);
            data[boundaryBytes.Length] = (byte)'\n';
            // process the POST form values before the files
            if (formFieldNames != null && formFieldNames.Length > 0)
            {
                int len = data.Length;
                string formvalues;
                byte[] values;
                formvalues = BuildMultipartFormData(formFields);
                values = AsciiEncoder.GetBytes(formvalues);
                data = CopyBytesResized(data, data.Length + values.Length);
                CopyBytesInto(values, data, len);
            }
            if (fileData != null && fileData.Length > 0)
            {
                int len = data.Length;
                data = CopyBytesResized(data, data.Length + fileData.Length);
                CopyBytesInto(fileData, data, len);
            }
            t_i.SetPostData(data);
        }

        // Only get, head and put have their own builder calls; every other method, including post,
        // delete and upload, goes through Post, with the verb already set on the builder above.
        try
        {
            t_i.SetStartByte(0L);
            if (StringUtilities.EqualsIgnoreCase(method, "get"))
            {
                t_i.Get(t_i.GetUrl());
            }
            else if (StringUtilities.EqualsIgnoreCase(method, "head"))
            {
                t_i.Head(t_i.GetUrl());
            }
            else if (StringUtilities.EqualsIgnoreCase(method, "put"))
            {
                t_i.Put(t_i.GetUrl());
            }
            else
            {
                t_i.Post(t_i.GetUrl());
            }

            // The body is decoded with the charset named in the response content type; if no
            // charset is named or Encoding.GetEncoding rejects it, ASCII is used.
            string charset = ParseCharset(GetResponseContentType());
            bool defaultcs = charset.Equals("");
            responseBytes = t_i.GetTransferredData();
            Encoding dec = Encoding.ASCII;
            if (!defaultcs)
            {
                try
                {
                    dec = Encoding.GetEncoding(charset);
                }
                catch (System.Exception) { }
            }

            responseText = dec.GetString(responseBytes);
        }
        catch (System.Exception e)
        {
            Encoding ascii = new ASCIIEncoding();
            responseText = ascii.GetString(t_i.GetTransferredData());
            if (NetUtilities.IsNullOrEmpty(responseText) == false)
            {
                throw new HttpServiceException(responseText);
            }
            throw new HttpServiceException(e);
        }
    }

    /// <summary>
    /// Joins URL-encoded key=value pairs with '&amp;' in the store's key order; an empty store
    /// gives an empty string. Example: name "a b" with value "1" gives "a+b=1" or "a%20b=1",
    /// depending on how UrlEncode encodes spaces.
    /// </summary>
    private string BuildQueryString(MultiValueStore fields)
    {
        TextBuilder sb;
        EntryEnumerator keys;
        string key;

        sb = new TextBuilder();
        keys = fields.GetKeys();
        while (keys.HasMoreElements())
        {
            key = (string)keys.NextElement();
            if (sb.GetLength() > 0) sb.Append("&");

            sb.Append(NetUtilities.UrlEncode(key));
            sb.Append("=");
            sb.Append(NetUtilities.UrlEncode((string)fields.Get(key)));
        }

        return sb.GetString();
    }

    /// <summary>
    /// Each field becomes a Content-Disposition header line, a blank line, the URL-encoded value, a
    /// newline, the boundary text and another newline. The boundary is created here if missing
    /// because boundaryBytes is read for every field.
    /// </summary>
    private string BuildMultipartFormData(MultiValueStore fields)
    {
        TextBuilder sb;
        EntryEnumerator keys;
        string key;

        sb = new TextBuilder();
        keys = fields.GetKeys();
        while (keys.HasMoreElements())
        {
            key = (string)keys.NextElement();
            string formvar;

            formvar = "Content-Disposition: form-data; name=\"" + key + "\"\n\n";
            if (NetUtilities.IsNullOrEmpty(boundary)) CreateBoundary();

            sb.Append(formvar);
            sb.Append(NetUtilities.UrlEncode((string)fields.Get(key)));
            sb.Append('\n');
            sb.Append(AsciiEncoder.GetString(boundaryBytes));
            sb.Append('\n');
        }

        return sb.GetString();
    }

    /// <summary>
    /// The first argument becomes the part's name attribute, and the second is both the filename
    /// attribute and the path that is read. The part is appended to fileData, which must already be
    /// an array, as header, file bytes, newline, boundary and newline.
    /// </summary>
    public override void AddFileContent(string filename, string data)
    {
        int len;
        string header;
        byte[] b1;

        string file = data;
        string name = filename;
        header = "Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + file + "\"\n" + "Content-Type: application/octet-stream\n\n";

        len = fileData.Length;
        if (NetUtilities.IsNullOrEmpty(boundary) == true) CreateBoundary();

        fileData = CopyBytesResized(fileData, fileData.Length + Encoding.ASCII.GetBytes(header).Length);
        CopyBytesInto(AsciiEncoder.GetBytes(header), fileData, len);

        b1 = new byte[0];

        // A read failure is rethrown as HttpServiceException, but the header already appended
        // stays in fileData.
        try
        {
            b1 = NetUtilities.ReadFile(context, file);
        }
        catch (System.Exception ex)
        {
            throw new HttpServiceException(ex);
        }

        len = fileData.Length;
        fileData = CopyBytesResized(fileData, fileData.Length + b1.Length);
        CopyBytesInto(b1, fileData, len);

        // With len = L after the file bytes and a boundary of B bytes, the array grows to L + B +
        // 2: a newline at L, the boundary at L + 1, and a newline at L + 1 + B.
        len = fileData.Length;
        fileData = CopyBytesResized(fileData, fileData.Length + boundaryBytes.Length + 2);
        fileData[len] = (byte)'\n';
        CopyBytesInto(boundaryBytes, fileData, len + 1);
        fileData[boundaryBytes.Length + len + 1] = (byte)'\n';
    }

    public void SetStatus(int status, string reason)
    {
        statusCode = status;
        statusText = reason;
    }

    void IHttpResponseSink.SetStatus(int status, string reason)
    {
        SetStatus(status, reason);
    }

    public void ConfigureProxy(string protocol, int status, string reason)
    {
    }

    public void ResetStatus(int status, string reason)
    {
    }

    void IHttpResponseSink.ResetStatus(int status, string reason)
    {
        ResetStatus(status, reason);
    }

    public void SetMaxRedirects(int count)
    {
    }

    void IHttpResponseSink.SetMaxRedirects(int count)
    {
        SetMaxRedirects(count);
    }

    /// <summary>
    /// The reported status is taken only when the builder is not using the platform HTTP client.
    /// </summary>
    public void SetStatusFallback(int status, string reason)
    {
        if (NetUtilities.UsePlatformClient() == false)
        {
            statusCode = status;
            statusText = reason;
        }
    }

    /// <summary>
    /// Stores response headers under their lower-cased names, skipping Set-Cookie, which arrives
    /// through AddSetCookie. A repeated name turns the stored string into an ObjectList holding
    /// both values in arrival order, and later values are added to that list.
    /// </summary>
    public void AddCookie(string name, string value)
    {
        name = name.ToLower();

        if (StringUtilities.EqualsIgnoreCase(name, "Set-Cookie") == false)
        {
            if (responseHeaders.ContainsKey(name) == true)
            {
                if (responseHeaders.Get(name) is ObjectList)
                {
                    ((ObjectList)responseHeaders.Get(name)).Add(value);
                }
                else
                {
                    // make a new item..
                    ObjectList values = new ObjectList();
                    values.Add((string)responseHeaders.Get(name));
                    values.Add(value);
                    // remove the item, and add it again...
                    responseHeaders.Remove(name);
                    responseHeaders.Put(name, values);
                }
            }
            else
                responseHeaders.Put(name, value);
        }
    }

    void IHttpResponseSink.AddCookie(string name, string value)
    {
        AddCookie(name, value);
    }

    /// <summary>
    /// When redirects are followed, this sets the one-element flag and empties both response
    /// stores, so they keep only what later responses add.
    /// </summary>
    public void CheckCookieReset(string location, bool[] reset)
    {
        if (followRedirects == true)
        {
            reset[0] = true;
            responseHeaders.Clear();
            responseCookies.Clear();
        }
    }

    /// <summary>
    /// Attributes are appended to the value in a fixed order. Example: value "abc", domain "host",
    /// path "/" and secure true give "abc; domain=host; path=/; secure". Repeated names are
    /// gathered into an ObjectList as with headers.
    /// </summary>
    public void AddSetCookie(string name, string cookieValue, string expiry, string domainname, string path, bool secure)
    {
        string value;

        value = cookieValue;
        if (NetUtilities.IsNullOrEmpty(expiry) == false) value = value + "; expires=" + expiry;
        if (NetUtilities.IsNullOrEmpty(domainname) == false) value = value + "; domain=" + domainname;
        if (NetUtilities.IsNullOrEmpty(path) == false) value = value + "; path=" + path;
        if (secure != false) value = value + "; secure";

        if (responseCookies.ContainsKey(name) == true)
        {
            if (responseCookies.Get(name) is ObjectList)
            {
                ((ObjectList)responseCookies.Get(name)).Add(value);
            }
            else
            {
                // make a new item..
                ObjectList values = new ObjectList();
                values.Add((string)responseCookies.Get(name));
                values.Add(value);
                // remove the item, and add it again...
                responseCookies.Remove(name);
                responseCookies.Put(name, values);
            }
        }
        else
            responseCookies.Put(name, value);
    }

    public void SetVersionStatus(string vs, int status, string reason)
    {
        httpVersion = vs;
        statusCode = status;
        statusText = reason;
    }

    public void SetRedirectPolicy(int policy)
    {
    }

    void IHttpResponseSink.SetRedirectPolicy(int policy)
    {
        SetRedirectPolicy(policy);
    }

    /// <summary>
    /// The log file path is read from the context input named "logfile" on each call; when it is
    /// empty nothing is written, and any exception from reading the setting or writing is
    /// swallowed.
    /// </summary>
    public void WriteLogEntry(int direction, long position, int length, byte[] bytes)
    {
        if (context != null)
        {
            try
            {
                logFile = context.GetInput("logfile");
                if (NetUtilities.IsNullOrEmpty(logFile) == false) NetUtilities.WriteFile(context, bytes, logFile, false, true);
            }
            catch (System.Exception)
            {
            }
        }
    }

    public void AppendLogData(int direction, long position, byte[] bytes)
    {
    }

    public void AddCustomHeader(string header)
    {
        customHeaders.Add(header);
    }

    void IHttpResponseSink.AddCustomHeader(string header)
    {
        AddCustomHeader(header);
    }

    /// <summary>
    /// success[0] is set only when FileSaver.Save returns; if it throws, the flag keeps its
    /// previous value. The data, encoding and MIME type are stored either way.
    /// </summary>
    public void SetUploadContent(byte[] data, string mimetype, string encoding, string extension, bool[] success)
    {
        try
        {
            success[0] = FileSaver.Save(context, data);
        }
        catch (System.Exception)
        {
        }
        fileContents = data;
        contentEncoding = encoding;
        mimeType = mimetype;
    }

    /// <summary>
    /// Returns a new array of the given size holding the first min(size, source.Length) bytes;
    /// growing pads with zeros and shrinking truncates. Example: 3 bytes resized to 5 give the 3
    /// bytes followed by two zeros.
    /// </summary>
    public byte[] CopyBytesResized(byte[] source, int size)
    {
        byte[] e1 = new byte[size];
        int len = (size < source.Length ? size : source.Length);
        for (int i = 0; i < len; i++)
        {
            e1[i] = source[i];
        }

        return e1;
    }

    /// <summary>
    /// Copies at most dest.Length - di bytes so nothing is written past the end of dest; when di is
    /// at or beyond dest.Length the loop does not run.
    /// </summary>
    public void CopyBytesInto(byte[] src, byte[] dest, int di)
    {
        int len = dest.Length - di;

        len = len < src.Length ? len : src.Length;

        for (int i = 0; i < len; i++)
        {
            dest[di + i] = src[i];
        }
    }

    public string GetUserAgent()
    {
        return userAgent;
    }

    public void SetUserAgent(string v)
    {
        userAgent = v;
    }

    /*
     * start private members
     */
    private string userAgent; // user agent
    private string contentEncoding; // encoding
    private string mimeType; // mimetype
    private string postDataFile; // post data file
    private string logFile; // log file
    private byte[] fileContents;
    private ObjectList customHeaders;
    private string statusText; // reason
    private int statusCode;
    private string httpVersion; // http version
    /// <summary>
    /// httpVersion starts at "1.1" and the status at 0 with an empty reason until the builder
    /// reports through SetStatus or SetVersionStatus.
    /// </summary>
    private void InitializeInstanceFields()
    {
        userAgent = "MelmeTro HttpService - www.httpservice.example";
        logFile = null; // the log file
        fileContents = null; // binary
        customHeaders = new ObjectList();
        statusText = "";
        statusCode = 0;
        httpVersion = "1.1"; // default
    }
    /// <summary>
    /// The boundary embeds the current DateTime.Now.Ticks between fixed markers, and boundaryBytes
    /// holds it with the "--" prefix used for delimiter lines in the body.
    /// </summary>
    private void CreateBoundary()
    {
        boundary = "####MelmeTro.IHttpService." + System.Convert.ToString(System.DateTime.Now.Ticks) + ".MelmeTro.IHttpService####";
        boundaryBytes = AsciiEncoder.GetBytes("--" + boundary);
    }
}
