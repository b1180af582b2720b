/*
 * Fetches a remote feed over HTTP and parses it into the context. Fetch joins the base URL with
 * the source path set by SetSourceUrl, then looks up connection options for that URL in the
 * context bindings, falling back to the "" entry. It configures the reader with credentials,
 * headers, timeout and a proxy from those options. Proxy or firewall settings from the context
 * options are applied next. A GET is sent, or a form POST built from the popped item, and the
 * response body goes to a new FeedReader. The callback members this object receives from the
 * reader do nothing, and GetInfo always throws.
 */
namespace EltaFen {
    internal sealed class RemoteFeed : LoaderBase, IFeedCallbacks, SecureLogger {
        /// <summary>
        /// Replaced by a new reader on each Fetch; null until the first call.
        /// </summary>
        private FeedReader feedReader;
        internal sealed class WorkerState {
            internal ObjectList Entries;
            internal string Label;
            internal int Priority;
            internal int Attempts;
            internal System.Threading.Thread Runner;
            internal ResponseReader Reader;
            internal bool IsDone;
            internal WorkerState() {
            }
        }

        /// <summary>
        /// name holds the source path, description holds the base URL, and handle holds the reader
        /// for the current Fetch, which is replaced on every call.
        /// </summary>
        private PrivateKeyProvider.KeyInfoEntry request;
        public RemoteFeed(string baseUrl) {
            // With no SetSourceUrl call, the path stays empty and Fetch requests the base URL
            // alone.
            request.name = "";
            feedReader = null;
            request.description = baseUrl;
        }
        private void PreparePostData(FeedData item) {
            // The item is serialized as a query string and encoded as bytes to form the request
            // body. Fetch calls this only for methods other than GET.
            request.handle.SetPostData(CertificateCodec.EncodeDefaultBytes(ValueConverter.ToQueryString(item)));
        }
        private void ApplyProxySettings(RequestContext options, ListReader client) {
            ProxyCredentials proxy = new ProxyCredentials();
            // Any Protocol value other than null or "false" turns on automatic proxy detection,
            // and the explicit host, user, password, port, scheme and redirect settings below are
            // then ignored.
            if (options.Protocol != null && !S3FileService.S3Location.StringEquals<string, string>(options.Protocol, "false", 523, 625)) {
                proxy.SetProxyEnabled(true);
            } else {
                if (options.Cookie != null) {
                    proxy.SetHost(options.Cookie);
                }
                if (options.Charset != null) {
                    proxy.SetUser(options.Charset);
                }
                if (options.Host != null) {
                    proxy.SetPassword(options.Host);
                }
                if (options.Authorization != null) {
                    int port = ValueConverter.ParseInt(options.Authorization);
                    // A port that parses to 0 is not applied.
                    if (port != 0) {
                        proxy.SetPort(port);
                    }
                }
                if (options.Scheme != null) {
                    // Accepts a word or its digit: basic or 0 sets mode 0, digest or 1 sets 1,
                    // ntlm or 4 sets 4. Any other value leaves the mode unset.
                    if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Scheme, 832, 893), "basic", 590, 564) || S3FileService.S3Location.StringEquals<string, string>(options.Scheme, "0", 874, 784)) {
                        proxy.SetAuthMode(0);
                    } else if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Scheme, 302, 275), "digest", 379, 257) || S3FileService.S3Location.StringEquals<string, string>(options.Scheme, "1", 659, 745)) {
                        proxy.SetAuthMode(1);
                    } else if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Scheme, 212, 233), "ntlm", 203, 177) || S3FileService.S3Location.StringEquals<string, string>(options.Scheme, "4", 291, 345)) {
                        proxy.SetAuthMode(4);
                    }
                }
                if (options.Group != null) {
                    // Only the first choice is a prefix match, so "auto" and "automatic" both set
                    // 0; always or 1 sets 1, never or 2 sets 2, tunnel or 3 sets 3.
                    if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(options.Group, 91, 102), "auto", 571, 565) || S3FileService.S3Location.StringEquals<string, string>(options.Group, "0", 75, 49)) {
                        proxy.SetRedirectLimit(0);
                    } else if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Group, 130, 191), "always", 326, 316) || S3FileService.S3Location.StringEquals<string, string>(options.Group, "1", 786, 872)) {
                        proxy.SetRedirectLimit(1);
                    } else if (options.Group.ToLower().Equals("never") || options.Group.Equals("2")) {
                        proxy.SetRedirectLimit(2);
                    } else if (options.Group.ToLower().Equals("tunnel") || options.Group.Equals("3")) {
                        proxy.SetRedirectLimit(3);
                    }
                }
            }
            // The proxy object is handed to the client even when no option was set on it.
            client.SetProxy(proxy);
        }
        /// <summary>
        /// Mirrors ApplyProxySettings but sets firewall values. Fetch calls it only when Referer is
        /// neither null nor "http".
        /// </summary>
        private void ApplyFirewallSettings(RequestContext options, ListReader client) {
            FirewallSettings firewall = new FirewallSettings();
            if (options.Protocol != null && !S3FileService.S3Location.StringEquals<string, string>(options.Protocol, "false", 294, 348)) {
                firewall.SetAutoDetect(true);
            } else {
                if (options.Cookie != null) {
                    firewall.SetHost(options.Cookie);
                }
                if (options.Charset != null) {
                    firewall.SetUser(options.Charset);
                }
                if (options.Host != null) {
                    firewall.SetPassword(options.Host);
                }
                if (options.Authorization != null) {
                    int port = ValueConverter.ParseInt(options.Authorization);
                    if (port != 0) {
                        firewall.SetPort(port);
                    }
                }
                if (options.Referer != null) {
                    // tunnel or 1 sets type 1, socks4 or 2 sets type 2, socks5 or 3 sets type 3;
                    // other values leave the type unset.
                    if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Referer, 133, 184), "tunnel", 368, 266) || S3FileService.S3Location.StringEquals<string, string>(options.Referer, "1", 550, 604)) {
                        firewall.SetType(1);
                    } else if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(options.Referer, 243, 206), "socks4", 280, 354) || S3FileService.S3Location.StringEquals<string, string>(options.Referer, "2", 922, 992)) {
                        firewall.SetType(2);
                    } else if (ObjectStack.ToLowerText<string>(options.Referer, 920, 933).Equals("socks5") || options.Referer.Equals("3")) {
                        firewall.SetType(3);
                    }
                }
            }
            client.SetFirewall(firewall);
        }
        public void SetSourceUrl(string url) {
            request.name = url;
        }
        public void Fetch(BusContext context, bool flag) {
            // The URL is the base followed by the path with nothing inserted between them. For
            // example, base "A/" and path "b.rss" give "A/b.rss", so any separator must already be
            // in one of the parts.
            string url = EventDispatcher.JoinPair<string, string>(request.description, request.name, 938, 1006);
            try {
                // Options are looked up first under the normalized URL; the entry under "" serves
                // as the default for all other URLs.
                ConnectionOptions binding = (ConnectionOptions)context.Bindings.Find(ValueConverter.NormalizeKey(url));
                if (binding == null) {
                    binding = (ConnectionOptions)context.Bindings.Find("");
                }
                request.handle = new ListReader(this, this);
                request.handle.SetMaxResponseSize(-1L);
                if (binding != null) {
                    string headers = "";
                    if (binding.Server != null) {
                        headers = AttributeEncoder.JoinText<string, string, string>(AuthKeys.CdataAuthToken, ": ", binding.Server, '\u0004', 82);
                    }
                    if (binding.Server != null) {
                        headers = AttributeEncoder.JoinText<string, string, string>(AuthKeys.RssBusAuthToken, ": ", binding.Server, '\u01F2', 420);
                    }
                    if (binding.Database != null) {
                        request.handle.SetUser(binding.Database);
                    }
                    if (binding.Token != null) {
                        request.handle.SetPassword(binding.Token);
                    }
                    // A value of -1 in Retries or TimeoutSeconds means the setting is left as is.
                    if (binding.Retries != -1) {
                        request.handle.SetAuthScheme(binding.Retries);
                    }
                    if (binding.UserName != null) {
                        request.handle.SetMethod(binding.UserName);
                    }
                    if (binding.Host != null) {
                        // Host is appended after the token header, and the combined text is sent
                        // as the extra headers.
                        headers = EventDispatcher.JoinPair<string, string>(headers, binding.Host, 747, 687);
                    }
                    request.handle.SetOtherHeaders(headers);
                    if (binding.TimeoutSeconds > -1) {
                        request.handle.SetTimeout(binding.TimeoutSeconds);
                    }
                    if (binding.ConnectionString != null) {
                        ProxyCredentials proxy = new ProxyCredentials();
                        proxy.SetHost(binding.ConnectionString);
                        proxy.SetPort(binding.Mode);
                        // When MaxRows is -1, auth mode 3 is set and no proxy credentials are
                        // applied. Any other value is used as the mode, together with the user
                        // from Path and the password from Protocol.
                        if (binding.MaxRows == -1) {
                            proxy.SetAuthMode(3);
                        } else {
                            proxy.SetAuthMode(binding.MaxRows);
                            proxy.SetUser(binding.Path);
                            proxy.SetPassword(binding.Protocol);
                        }
                        proxy.SetRedirectLimit(binding.PageSize);
                        // ApplyProxySettings or ApplyFirewallSettings runs later and calls
                        // SetProxy or SetFirewall on this same handle.
                        request.handle.SetProxy(proxy);
                    }
                }
                ((TextProcessorBase)request.handle).ParseConfigString("useragent=FeedHub - http://www.feedhub.example");
                request.handle.SetFollowRedirects(1);
                string proxyType = context.Options.Referer;
                // A Referer of null or "http", ignoring case, selects proxy settings; any other
                // value selects firewall settings.
                if (proxyType != null && !ByteConverter.EqualsIgnoreCase(proxyType, "http")) {
                    ApplyFirewallSettings(context.Options, request.handle);
                } else {
                    ApplyProxySettings(context.Options, request.handle);
                }
                feedReader = new FeedReader(context);
                // The item is popped for every request, even a GET, where it is not used.
                object input = context.PopItem();
                // Any method other than "get", ignoring case, sends the popped item as a
                // form-encoded body; with no binding or no method, a GET is sent.
                if (binding != null && binding.UserName != null && !S3FileService.S3Location.StringEquals<string, string>("get", ObjectStack.ToLowerText<string>(binding.UserName, 614, 603), 664, 738)) {
                    PreparePostData((FeedData)input);
                    request.handle.SetMethod(binding.UserName);
                    request.handle.SetContentType("application/x-www-form-urlencoded");
                    request.handle.Post(url);
                } else {
                    request.handle.Get(url);
                }
                request.handle.Store.SetCharset("UTF-8");
                if (!S3FileService.S3Location.StringEquals<string, string>(request.handle.Store.GetCharset(), "", 259, 377)) {
                    // When the store reports a non-empty charset, the body is decoded to text;
                    // otherwise the raw bytes are parsed.
                    feedReader.ParseText(request.handle.Store.Decode(request.handle.GetResponseBody()));
                } else {
                    feedReader.ParseBytes(request.handle.GetResponseBody());
                }
                // A parse error is raised as an RSBException carrying the reader's message and
                // result text.
                if (feedReader.ErrorMessage() != null) {
                    throw new MelmeTro.RSBException(feedReader.ErrorMessage(), feedReader.ResultText());
                }
            } catch (ArchiveException ex) {
                // Transport failures are rethrown with the URL included in the message.
                throw new MelmeTro.RSBException("rsb:remote_feed_call", "Failed to get the feed '" + url + "' because of the following error. " + ex.GetMessage());
            }
        }
        /// <summary>
        /// This object is passed twice to the ListReader in Fetch. These callback members have
        /// empty bodies, so whatever the reader passes to them is dropped.
        /// </summary>
        public void SetIntOption(int code, string text) {
        }
        public void SetStringIntOption(string name, int code, string text) {
        }
        public void SetIntTextOption(int code, string text) {
        }
        public void SetIntFlag(int code) {
        }
        public void SetCodeText(int code, string text) {
        }
        public void SetStringPair(string name, string value) {
        }
        public void SetFlagArray(string name, bool[] flags) {
        }
        public void SetCredentials(string first, string second, string third, string fourth, string fifth, bool flag) {
        }
        public void ReadBytes(byte[] data, string first, string second, string third, bool[] accept) {
        }
        public void SetName(string name) {
        }
        public void SetSize(int size) {
        }
        public void SetNamedInt(string name, int code, string text) {
        }
        public void SetBlock(int code, long offset, int length, byte[] data) {
        }
        /// <summary>
        /// Remote feeds expose no operation info, so every call fails.
        /// </summary>
        public OperationInfo GetInfo(BusContext context) {
            throw new MelmeTro.RSBException("info_not_available", "Info is not available for remote calls.");
        }
    }
}
