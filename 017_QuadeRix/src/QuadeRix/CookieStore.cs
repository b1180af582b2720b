/*
 * Maps the cookies of the current HTTP request and response to named attributes under _cookies. A
 * path without a colon addresses a whole cookie by name, while 'cookie:key' addresses one subkey
 * of a multi-value cookie. Reads take values from the request's cookies and writes go to the
 * response's cookie collection. Listing walks the request cookies and keeps names that match both
 * the requested pattern and the clone's KeyFilter.
 */
using System.Collections;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class CookieStore : ItemBase
	{
		public const string CookiesKey = "_cookies";

		private const string KeySeparator = "___";

		public string KeyFilter;

		private MelmeTro.help.mft.RSSBus_SolviTia_rst.i scope;

		public CookieStore(ScriptContext context)
		{
			this.scope = new MelmeTro.help.mft.RSSBus_SolviTia_rst.i();
			KeyFilter = "*";
			this.ItemName = CookieStore.CookiesKey;
			this.scope.j = ContextFactory.CreateWrapper();
			this.scope.w = context;
		}

		public override ChannelInfo CopyAttributes(string name, bool eval)
		{
			CookieStore item = new CookieStore(this.scope.w);
			item.KeyFilter = name;
			return item;
		}

		/// <summary>
		/// Returns an empty string, not null, when the cookie or subkey is absent. For 'prefs:lang'
		/// it reads subkey lang of request cookie prefs; for 'lang' it reads the cookie lang
		/// through the request wrapper.
		/// </summary>
		public override string ResolveAttribute(string ixpath, bool eval)
		{
			string prefix = "";
			string name = ixpath;
			string value = "";
			int r = SocketSupport.IndexOfChar<string>(ixpath, ':', 189, 251);
			if (r != -1)
			{
				prefix = TransferEventsBase.EncodeValue<string>(TextCodec.Substring(ixpath, 0, r), 'ɼ', 615);
				name = TextCodec.TailOfString(ixpath, r + 1);
			}
			if (EncodeStream.GetStringLength<string>(prefix, 191, 136) <= 0)
			{
				if (this.scope.j.CreateRequest().GetCookieValue(name) != null)
				{
					value = this.scope.j.CreateRequest().GetCookieValue(name);
				}
			}
			else
			{
				HttpContext context = ContextProvider.GetCurrentContext('«', 'Ï');
				if (context.Request.Cookies[prefix] != null && context.Request.Cookies[prefix].Values != null)
				{
					value = context.Request.Cookies[prefix].Values[name];
				}
			}
			return value;
		}

		/// <summary>Gets a collection of strings representing the item.</summary>
		/// <param name="ixpath">The string representation of the XPath item addressed by the object.</param>
		/// <returns>A collection of strings.</returns>
		public override UntypedList FindChildren(string ixpath, bool eval)
		{
			if (ixpath == null)
			{
				ixpath = "*";
			}
			var r = new UntypedList();
			string hn = "";
			if (this.scope.j != null)
			{
				// Cookies accepted by IsNotNullCookie.l contribute one name per subkey, built from
				// the cookie and subkey names; any other cookie contributes its bare name.
				HttpContext context = ContextProvider.GetCurrentContext('ţ', 'ć');
				foreach (string c in context.Request.Cookies.AllKeys)
				{
					HttpCookie cookie = context.Request.Cookies[c];
					hn = c;
					if (IsNotNullCookie.l<HttpCookie>(cookie, 361, 'ŷ'))
					{
						foreach (string n in cookie.Values.AllKeys)
						{
							hn = TransferPump.ReplaceText<string, string, string>(c, ":", n, 'ʉ', 'ʂ');
							if (WildcardMatcher2.MatchPattern(hn, ixpath) && WildcardMatcher2.MatchPattern(hn, KeyFilter))
								SessionHandler.CollectState<ArrayList, object>(r, hn, 303, 330);
						}
					}
					else if (WildcardMatcher2.MatchPattern(hn, ixpath) && WildcardMatcher2.MatchPattern(hn, KeyFilter))
					{
						// Bare cookie names must also match the requested pattern and the clone's key filter.
						r.Add(hn);
					}
				}
			}
			return r;
		}

		/// <summary>Sets the string in the item.</summary>
		/// <param name="ix">The string representation of the XPath item addressed by the object.</param>
		/// <param name="s">The string value.</param>
		public override void UpdateAttribute(string ix, string s)
		{
			string cn = "";
			string n = ix;
			// The HttpContext is fetched before the null check below. Without a prefix, response
			// cookie n gets s as its value and is created and added if missing. With a prefix,
			// subkey n of cookie cn is set, and that cookie is created if needed.
			HttpContext context = ContextProvider.GetCurrentContext('ɐ', 'ȴ');
			int i = SocketSupport.IndexOfChar<string>(ix, ':', 744, 686);
			if (i != -1)
			{
				cn = TransferEventsBase.EncodeValue<string>(TextCodec.Substring(ix, 0, i), '̈', 787);
				n = TextCodec.TailOfString(ix, i + 1);
			}

			if (this.scope.j != null)
			{
				HttpCookie ck;
				if (EncodeStream.GetStringLength<string>(cn, 446, 393) <= 0)
				{
					ck = context.Response.Cookies[n];
					if (ck == null)
					{
						ck = new HttpCookie(n);
						IcmpConnection.N<string, HttpCookie>(ck, s, 14, '\u0006');
						MelmeTro.IdocportOps.WebStart.k<HttpCookie, HttpCookieCollection>(context.Response.Cookies, ck, 832, 792);
					}
					else
					{
						IcmpConnection.N<string, HttpCookie>(ck, s, 754, '˺');
					}
				}
				else
				{
					ck = context.Response.Cookies[cn];
					if (ck == null)
					{
						ck = new HttpCookie(cn);
						ck.Values[n] = s;
						context.Response.Cookies.Add(ck);
					}
					else
					{
						ck.Values[n] = s;
					}
				}
			}
		}
	}
}
