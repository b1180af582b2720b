/*
 * Fetches a remote feed for a named service through a SocketHelper and parses the reply with a
 * FeedReader. Open supplies the user suffix that Commit appends to the service name. Commit then
 * looks up per-feed connection settings, applies HTTP or TCP proxy options from the session
 * settings, sends a GET or a form-encoded request, and turns a reported error code into an
 * RSBException. The sink and Write methods do nothing except Emit, and Load always throws.
 */
using System;

namespace shared30l
{
	using MelmeTro;

	internal sealed class RemoteFeedHandler: IContentStore, ICommandSink, ISinkHandler
	{
		/// <summary>
		/// Created anew by each Commit call, and CommonProxy30u needs it to be set.
		/// </summary>
		private SocketHelper feedcaller = null;
        private string user = "";
		private FeedReader feederror = null;
        private string serviceName = "";
        public RemoteFeedHandler(String nameService)
		{
            serviceName = nameService;
		}

        private void CommonProxy30u(ItemAttributes input)
		{
			feedcaller.MR(ByteConverter.rU(WebUtils.BuildQueryFromItems(input)));
		}
        /// <summary>
        /// A non-null Icon other than "false" selects the system proxy and ignores every other
        /// field. Logo maps basic, digest or ntlm (or 0, 1, 4) to auth types 0, 1 and 4, and
        /// Subtitle maps auto, always, never or tunnel (or 0 to 3) to 0 to 3 in that order.
        /// </summary>
        private void HttpProxyInit30u(FeedEntry src, SocketHelper dest) {
			ProxySettings proxy = new ProxySettings();

			if (src.Icon != null && !src.Icon.Equals("false")) {
					proxy.SetUseSystemProxy(true);
			} else {
				if (src.Published != null) {
						proxy.SetServer(src.Published);
				}

				if (src.Contributor != null) {
						proxy.SetPassword(src.Contributor);
				}

				if (src.Generator != null) {
						proxy.SetUserName(src.Generator);
				}

				if (src.Rights != null) {
					// A parsed port of 0 leaves the port unset.
					int port = WebUtils.TryParseInt(src.Rights);

						if (port != 0) {
								proxy.SetPort(port);
						}
				}

				if (src.Logo != null) {
						if (src.Logo.ToLower().Equals("basic") || src.Logo.Equals("0")) {
								proxy.SetAuthType(0);
						}else if (src.Logo.ToLower().Equals("digest") || src.Logo.Equals("1")) {
								proxy.SetAuthType(1);
						}else if (src.Logo.ToLower().Equals("ntlm") || src.Logo.Equals("4")) {
								proxy.SetAuthType(4);
						}
				}

				if (src.Subtitle != null) {
						if (src.Subtitle.ToLower().Equals("auto") || src.Subtitle.Equals("0")) {
								proxy.SetTimeout(0);
						}else if (src.Subtitle.ToLower().Equals("always") || src.Subtitle.Equals("1")) {
								proxy.SetTimeout(1);
						}else if (src.Subtitle.ToLower().Equals("never") || src.Subtitle.Equals("2")) {
								proxy.SetTimeout(2);
						}else if (src.Subtitle.ToLower().Equals("tunnel") || src.Subtitle.Equals("3")) {
								proxy.SetTimeout(3);
						}
				}
			}

			dest.Mp(proxy);
		}

		/// <summary>
		/// Follows the same shape as HttpProxyInit30u, but Contributor goes to SetUser and
		/// Generator goes to SetPassword, and Updated picks proxy type 1, 2 or 3 from tunnel,
		/// socks4 or socks5.
		/// </summary>
		private void TcpProxyInit30u(FeedEntry src, SocketHelper dest) {
			FirewallSettings proxy = new FirewallSettings();

			if (src.Icon != null && !src.Icon.Equals("false")) {
					proxy.SetAutoDetect(true);
			} else {
				if (src.Published != null) {
						proxy.SetHost(src.Published);
				}

				if (src.Contributor != null) {
						proxy.SetUser(src.Contributor);
				}

				if (src.Generator != null) {
						proxy.SetPassword(src.Generator);
				}

				if (src.Rights != null) {
					int port = WebUtils.TryParseInt(src.Rights);

						if (port != 0) {
								proxy.SetPort(port);
						}
				}

				if (src.Updated != null) {
						if (src.Updated.ToLower().Equals("tunnel") || src.Updated.Equals("1")) {
								proxy.SetProxyType(1);
						}else if (src.Updated.ToLower().Equals("socks4") || src.Updated.Equals("2")) {
								proxy.SetProxyType(2);
						}else if (src.Updated.ToLower().Equals("socks5") || src.Updated.Equals("3")) {
								proxy.SetProxyType(3);
						}
				}
			}

			dest.Mn(proxy);
		}





        public void Open(string v)
        {
            user = v;
        }



		public void Commit(QuerySession request, Boolean output) {
			
                    String proc_sql;
                    String process = serviceName;
                    // Example: service name feeds and user /a give feeds/a. The lookup strips any
                    // query string, and a missing entry falls back to a second lookup with an
                    // empty key.
                    proc_sql = process + user;

                    
			try {
				NativeInteropHelpers feed = (NativeInteropHelpers)request.cos.nq(WebUtils.StripQueryString(proc_sql));

				if (feed == null)
					feed = (NativeInteropHelpers)request.cos.nq("");
                
				feedcaller = new SocketHelper(this, this);

				if (feed != null) {
					String endpoint = "";
					// The endpoint starts as the auth header line built from FriendlyName, with
					// StoreName appended directly after it, and is passed to nx even when empty.
					if (feed.FriendlyName != null) {
						endpoint = AuthFields.AuthTokenHeader + ": " + feed.FriendlyName;
					}

					if (feed.Password != null) {
						feedcaller.Mq(feed.Password);
					}
					if (feed.StoreLocation != null) {
						feedcaller.Mt(feed.StoreLocation);
					}
					if (feed.Handle != -1) {
						feedcaller.MG(feed.Handle);
					}
					if (feed.Thumbprint != null) {
						feedcaller.np(feed.Thumbprint);
					}
					if (feed.StoreName != null) {
						endpoint = endpoint + feed.StoreName;
					}
					feedcaller.nx(endpoint);
                    // Zero is accepted as a timeout here; only negative values skip the call.
                    if (feed.TimeoutSeconds > -1)
                    {
                        feedcaller.H(feed.TimeoutSeconds);//Se le agrego la configuracion del timeout
                    }
				}

                feedcaller.l("useragent=MelmeTro - http://www.melmetro.example");

				feedcaller.nc(1);

				String protocol = request.settings.Updated;

				// A null protocol, or one starting with http, uses the HTTP proxy setup; any other
				// value uses the TCP firewall setup.
				if (protocol == null || protocol.StartsWith("http"))
					this.HttpProxyInit30u(request.settings, feedcaller);
				else {
					this.TcpProxyInit30u(request.settings, feedcaller);
				}

				feederror = new FeedReader(request);
                
				ItemAttributes inputitem = request.PeekItem();
                
				// Any Thumbprint other than get, in any letter case, sends the input item as a
				// form-encoded body through Yd. No feed or no Thumbprint falls through to Yp with
				// the same proc_sql.
				if (feed != null && feed.Thumbprint != null && !("get").Equals(feed.Thumbprint.ToLower())) {
					this.CommonProxy30u(inputitem);
					feedcaller.np(feed.Thumbprint);
					feedcaller.Md("application/x-www-form-urlencoded");
					feedcaller.Yd(proc_sql);
				}
				else {
					feedcaller.Yp(proc_sql);
				}

				// After the charset is set, a non-empty value read back means the response bytes
				// are decoded and parsed as text; otherwise the raw bytes are parsed.
				feedcaller.agj.h("UTF-8");
				if (!"".Equals(feedcaller.agj.h())) {
					feederror.ParseText(feedcaller.agj.T(feedcaller.nv()));
				}
				else {
					feederror.ParseBytes(feedcaller.nv());
				}

				if (feederror.GetErrorCode() != null)
					throw new MelmeTro.RSBException(feederror.GetErrorCode(), feederror.GetErrorMessage());

			}catch (ServiceException se) {
				// ServiceException failures are rewrapped with the service-plus-user name, so the
				// caller sees which remote feed failed.
				throw new MelmeTro.RSBException("rsb:remote_feed_call", "Failed to get the feed '" + proc_sql + "' because of the following error. " + se.BuildMessage());
			}
		}

		public void WriteTag(int p0, string p1)
		{
		}

		public void WriteAttribute(string p0, int p1, string p2)
		{
		}

		public void WriteByte(int p0, string p1)
		{
		}

		public void WriteEnd(int p0)
		{
		}

		public void WriteValue(int p0, string p1)
		{
		}

		public void WriteName(string p0, string p1)
		{
		}

		public void WriteFlags(string p0, Boolean[] p1)
		{
		}

		public void WriteRecord(string p0, string p1, string p2, string p3, string p4, Boolean p5)
		{
		}

		public void Emit(byte[] p0, string p1, string p2, string p3, Boolean[] p4)
		{
			// Expects p4 to have at least one element and always sets its first flag to true.
			p4[0] = true;
		}

		public void Begin(string p0)
		{
		}

		public void WriteClose(int p0)
		{
		}

		public void WriteHeader(string p0, int p1, string p2)
		{
		}

		public void WriteBlock(int p0, long p1, int p2, byte[] p3)
		{
		}
        
        public FeedInfo Load(QuerySession request) {
			throw new MelmeTro.RSBException("info_not_available", "Info is not available for remote calls.");
		}
	}
}
