/*
 * Fetches a remote feed, passes the response to a FeedParser and turns any failure into an
 * RSBException. The constructor stores Label and SetContent stores Symbol. ReadFile joins the two
 * into the request URL, looks up ServiceSettings for it and builds a new CookieAdapter. It applies
 * those settings, plus proxy or firewall options from the context's Format, then sends the request
 * with or without a form-encoded body and hands what comes back to the parser. The callback
 * members have empty bodies, and GetInfo always throws.
 */
using System;

using MelmeTro;

namespace QuadeRix
{
    internal sealed class RemoteFeedClient : ITransferHandler, IPropertyWriter, IBlobHandler
    {
        /// <summary>
        /// ReadFile replaces this on every call, and WritePostData reads it, so WritePostData can
        /// only run after ReadFile has assigned it.
        /// </summary>
        private CookieAdapter client;

        /// <summary>
        /// Holds Label from the constructor, Symbol from SetContent and Handler, the FeedParser
        /// that ReadFile creates for each request.
        /// </summary>
        private SubtractOperator.SymbolInfo state;

        public RemoteFeedClient(string a)
        {
            this.state = new SubtractOperator.SymbolInfo();
            // Symbol starts as "" so that ReadFile still has a non-null value to join with Label
            // when SetContent is never called.
            this.state.Symbol = "";
            this.state.Handler = null;
            this.state.Label = "";
            this.state.Label = a;
        }

        /// <summary>
        /// Serializes the item with BuildFormEncodedBody and encodes the text with
        /// DataCodec.EncodeDefault before it goes to the client. ReadFile passes the primary item
        /// through an as-cast, so a primary item that is not a ChannelInfo arrives here as null.
        /// </summary>
        private void WritePostData(ChannelInfo item)
        {
            client.Uk(DataCodec.EncodeDefault(RsbUtilities.BuildFormEncodedBody(item)));
        }

        /// <summary>
        /// Builds a ProxySettings3 and applies it to target in every case, even when no option is
        /// set. A Signature that is present and does not match "false" calls SetEnabled(true) and
        /// skips every other option. Otherwise each non-null option fills one field.
        /// </summary>
        private void ConfigureProxy(CertificateOptions options, CookieAdapter target)
        {
            ProxySettings3 proxy = new ProxySettings3();
            if (options.Signature != null && !TextHelper2.Matches(options.Signature, "false", 654, 697))
            {
                proxy.SetEnabled(true);
            }
            else
            {
                if (options.Oid != null)
                {
                    proxy.SetPassword(options.Oid);
                }
                if (options.Version != null)
                {
                    proxy.SetDomain(options.Version);
                }
                if (options.Policy != null)
                {
                    proxy.SetUser(options.Policy);
                }
                if (options.Extension != null)
                {
                    // A port that parses to 0 is left unset, so Extension "8080" sets port 8080,
                    // while "0" leaves the port untouched.
                    int port = RsbUtilities.ParseIntOrZero(options.Extension);
                    if (port != 0)
                    {
                        proxy.SetPort(port);
                    }
                }
                // Purpose selects the state either by name after EncodeValue or by digit: "basic"
                // or "0" gives 0, "digest" or "1" gives 1, and "ntlm" or "4" gives 4. Any other
                // value leaves the state unset.
                if (options.Purpose != null)
                {
                    if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Purpose, (char)806, 829), "basic", 1010, 965) || TextHelper2.Matches(options.Purpose, "0", 925, 938))
                    {
                        proxy.SetState(0);
                    }
                    else if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Purpose, (char)451, 472), "digest", 539, 556) || TextHelper2.Matches(options.Purpose, "1", 787, 804))
                    {
                        proxy.SetState(1);
                    }
                    else if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Purpose, (char)683, 688), "ntlm", 407, 416) || TextHelper2.Matches(options.Purpose, "4", 563, 516))
                    {
                        proxy.SetState(4);
                    }
                }
                // Location selects retries the same way, from "auto"/"0" through "always"/"1" and
                // "never"/"2" to "tunnel"/"3". The last two names compare through ToLower, and an
                // unmatched value sets nothing.
                if (options.Location != null)
                {
                    if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Location, (char)328, 339), "auto", 827, 771) || TextHelper2.Matches(options.Location, "0", 945, 902))
                    {
                        proxy.SetRetries(0);
                    }
                    else if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Location, (char)396, 407), "always", 201, 254) || TextHelper2.Matches(options.Location, "1", 970, 1021))
                    {
                        proxy.SetRetries(1);
                    }
                    else if (options.Location.ToLower().Equals("never") || options.Location.Equals("2"))
                    {
                        proxy.SetRetries(2);
                    }
                    else if (options.Location.ToLower().Equals("tunnel") || options.Location.Equals("3"))
                    {
                        proxy.SetRetries(3);
                    }
                }
            }
            target.UH(proxy);
        }

        /// <summary>
        /// Works like ConfigureProxy but for a FirewallSettings2. A Signature not matching "false"
        /// enables only auto-detection. Otherwise Oid, Version, Policy and Extension fill host,
        /// user, password and port, with the same zero-port rule.
        /// </summary>
        private void ConfigureFirewall(CertificateOptions options, CookieAdapter target)
        {
            FirewallSettings2 firewall = new FirewallSettings2();
            if (options.Signature != null && !TextHelper2.Matches(options.Signature, "false", 656, 679))
            {
                firewall.SetAutoDetect(true);
            }
            else
            {
                if (options.Oid != null)
                {
                    firewall.SetHost(options.Oid);
                }
                if (options.Version != null)
                {
                    firewall.SetUser(options.Version);
                }
                if (options.Policy != null)
                {
                    firewall.SetPassword(options.Policy);
                }
                if (options.Extension != null)
                {
                    int port = RsbUtilities.ParseIntOrZero(options.Extension);
                    if (port != 0)
                    {
                        firewall.SetPort(port);
                    }
                }
                // Alias picks the firewall type: "tunnel" or "1" gives 1, "socks4" or "2" gives 2,
                // and "socks5" or "3" gives 3. An unmatched Alias leaves the type unset.
                if (options.Alias != null)
                {
                    if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Alias, (char)867, 888), "tunnel", 733, 746) || TextHelper2.Matches(options.Alias, "1", 685, 666))
                    {
                        firewall.SetFirewallType(1);
                    }
                    else if (TextHelper2.Matches(TransferEventsBase.EncodeValue(options.Alias, (char)728, 707), "socks4", 145, 166) || TextHelper2.Matches(options.Alias, "2", 129, 182))
                    {
                        firewall.SetFirewallType(2);
                    }
                    else if (TransferEventsBase.EncodeValue(options.Alias, (char)654, 661).Equals("socks5") || options.Alias.Equals("3"))
                    {
                        firewall.SetFirewallType(3);
                    }
                }
            }
            target.NL(firewall);
        }

        /// <summary>
        /// Sets the part that ReadFile joins after Label to form the URL, so it has to be called
        /// before ReadFile to take effect.
        /// </summary>
        public void SetContent(string a)
        {
            this.state.Symbol = a;
        }

        public void ReadFile(ScriptContext a, bool b)
        {
            string url = (string)PathAndCryptoSupport.JoinPaths(this.state.Label, this.state.Symbol, 580, 611);
            try
            {
                // The lookup uses the URL with its query string removed. When that returns null,
                // the lookup is repeated with "", and if settings are still null every
                // settings-based step below is skipped.
                ServiceSettings settings = (ServiceSettings)a.operations.k(RsbUtilities.StripQueryString(url));
                if (settings == null)
                {
                    settings = (ServiceSettings)a.operations.k("");
                }
                client = new CookieAdapter(this, this);
                client.fk(-1L);
                if (settings != null)
                {
                    string headers = "";
                    if (settings.Language != null)
                    {
                        headers = TransferPump.ReplaceText(ConnectionFieldNames.CDataAuthTokenField, ": ", settings.Language, (char)706, (char)713);
                    }
                    if (settings.Language != null)
                    {
                        headers = TransferPump.ReplaceText(ConnectionFieldNames.MelmeTroAuthTokenField, ": ", settings.Language, (char)453, (char)462);
                    }
                    if (settings.Category != null)
                    {
                        client.UT(settings.Category);
                    }
                    if (settings.Author != null)
                    {
                        client.UB(settings.Author);
                    }
                    // A MaxItems of -1 means not configured, so only other values reach the
                    // client.
                    if (settings.MaxItems != -1)
                    {
                        client.fq(settings.MaxItems);
                    }
                    if (settings.Description != null)
                    {
                        client.Dq(settings.Description);
                    }
                    if (settings.Title != null)
                    {
                        headers = (string)PathAndCryptoSupport.JoinPaths(headers, settings.Title, 767, 728);
                    }
                    client.fy(headers);
                    if (settings.TimeoutSeconds > -1)
                    {
                        client.uOg(settings.TimeoutSeconds);
                    }
                    // A Format in the settings produces its own proxy, with RetryCount as the
                    // port. StartIndex -1 selects state 3 with no domain or user. Any other
                    // StartIndex becomes the state, with Namespace as the domain and Version as
                    // the user. EndIndex sets the retries in both cases.
                    if (settings.Format != null)
                    {
                        ProxySettings3 proxy = new ProxySettings3();
                        proxy.SetPassword(settings.Format);
                        proxy.SetPort(settings.RetryCount);
                        if (settings.StartIndex == -1)
                        {
                            proxy.SetState(3);
                        }
                        else
                        {
                            proxy.SetState(settings.StartIndex);
                            proxy.SetDomain(settings.Namespace);
                            proxy.SetUser(settings.Version);
                        }
                        proxy.SetRetries(settings.EndIndex);
                        client.UH(proxy);
                    }
                }
                ((SessionBase)client).GetConfigValue("useragent=FeedConnect - http://www.feedconnect.example");
                client.fH(1);
                // A null Alias or "http" (ignoring case) uses ConfigureProxy; any other Alias,
                // such as "socks5", uses ConfigureFirewall.
                string scheme = a.Format.Alias;
                if (scheme == null || TextCodec.EqualsIgnoreCase(scheme, "http"))
                {
                    ConfigureProxy(a.Format, client);
                }
                else
                {
                    ConfigureFirewall(a.Format, client);
                }
                this.state.Handler = new FeedParser(a);
                object item = a.PeekPrimaryItem();
                // The body path is taken only when settings exist and Description is set and does
                // not match "get" after EncodeValue. A null Description or missing settings goes
                // to the other branch.
                if (settings != null && settings.Description != null && !TextHelper2.Matches("get", TransferEventsBase.EncodeValue(settings.Description, (char)810, 817), 128, 183))
                {
                    WritePostData(item as ChannelInfo);
                    client.Dq(settings.Description);
                    client.UI("application/x-www-form-urlencoded");
                    client.y(url);
                }
                else
                {
                    client.X(url);
                }
                client.settings.y("UTF-8");
                // When client.settings.D() does not match "", the parser receives text through
                // ProcessText. Otherwise it receives the value of gA unconverted through
                // ProcessBytes.
                if (!TextHelper2.Matches(client.settings.D(), "", 484, 467))
                {
                    this.state.Handler.ProcessText(client.settings.A(client.gA()));
                }
                else
                {
                    this.state.Handler.ProcessBytes(client.gA());
                }
                // The parser reports failure through an error code instead of throwing, so a
                // non-null code is turned into an RSBException carrying the parser's code and
                // message.
                if (this.state.Handler.GetErrorCode() != null)
                {
                    throw new RSBException(this.state.Handler.GetErrorCode(), this.state.Handler.GetErrorMessage());
                }
            }
            catch (ProtocolException ex)
            {
                // Protocol failures are rethrown under the code "rsb:remote_feed_call", with the
                // URL and the original message included.
                throw new RSBException("rsb:remote_feed_call", "Failed to get the feed '" + url + "' because of the following error. " + ex.GetErrorMessage());
            }
        }

        /// <summary>
        /// This callback and the following ones through OnDataChunk have empty bodies, so
        /// notifications delivered to this object have no effect.
        /// </summary>
        public void OnStatusReceived(int a, string b)
        {
        }

        public void OnCookieReceived(string a, int b, string d)
        {
        }

        public void OnHeaderStatus(int a, string b)
        {
        }

        public void SetTimeout(int a)
        {
        }

        public void OnInfo(int a, string b)
        {
        }

        public void OnWarning(string a, string b)
        {
        }

        public void OnFlags(string a, bool[] b)
        {
        }

        public void OnSslInfo(string a, string b, string d, string f, string h, bool i)
        {
        }

        public void ValidateCredentials(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
        }

        public void AppendText(string a)
        {
        }

        public void SetRedirectLimit(int a)
        {
        }

        public void OnAuthHeader(string a, int b, string d)
        {
        }

        public void OnDataChunk(int a, long b, int d, byte[] f)
        {
        }

        /// <summary>
        /// Always throws, because remote feed calls have no operation info to give.
        /// </summary>
        public OperationInfo GetInfo(ScriptContext a)
        {
            throw new RSBException("info_not_available", "Info is not available for remote calls.");
        }
    }
}
