/*
 * Maps attribute names onto HTTP cookies under the provider name "_cookies". A name of the form
 * "prefix:key" addresses that key inside the multi-value cookie named by the prefix. A name
 * without a colon addresses a single cookie by its own name. Reads with a prefix come from the
 * request cookies of the current HttpContext, plain reads go through MergedValue (taken from
 * SessionHost.W() at construction), and writes go to the response cookies. WithKey makes a copy
 * bound to the same context whose Key also narrows listings.
 */
using MelmeTro;
using EltaFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
namespace EltaFen
{
	internal sealed class CookiesProvider : AttributeAccessor
	{
		public const string ProviderName = "_cookies";
		
		public string Key;
		
		
		
		public CookiesProvider(BusContext conn)
		{
			// The holder r must exist before r.k is assigned; r.k carries the bus context that
			// WithKey hands to new copies.
			r = new AssemblyCompanyReader.x();
			Key = "*";
			MergedValue = null;
			r.k = null;
			
			DynamicTempName = ProviderName;
			
			MergedValue = SessionHost.W();
			
			r.k = conn;
			
		}
		
		
		
		
		
		public override FeedData WithKey(string key, bool flag)
		{
			object provider = new CookiesProvider(this.r.k);
			
			(provider as CookiesProvider).Key = key;
			
			object a = provider as CookiesProvider;
			
			return (FeedData)a;
		}
		
		
		
		public override string GetAttr(string name, bool flag)
		{
			string prefix = "";
			string cookieName = name;
			
			// Starts as "", so a read that finds nothing returns "" rather than null, unless the
			// sub-value lookup itself yields null.
			IEnumerable<char> b = "";
			
			// Example: "prefs:theme" splits at the first colon into prefix "prefs" and cookieName
			// "theme"; "sid" keeps an empty prefix and cookieName "sid".
			int h = ItemFilter.IndexOfChar<string>(name, ':', 222, 212);
			if (h != -1)
			{
				prefix = ObjectStack.ToLowerText<string>(ByteConverter.SubstringRange(name, 0, h), 553, 532);
				cookieName = ByteConverter.SubstringFrom(name, h + 1);
			}
			
			if (ConnectionBase.MeasureLength<string>(prefix, 890, 'ͮ') <= 0)
			{
				if (MergedValue != null && MergedValue.qD().TS(cookieName) != null)
				{
					b = MergedValue.qD().TS(cookieName);
				}
			}
			else
			{
				object httpContext = ConfigLookup.P(956, 956);
				// The sub-value is read only when the request has a cookie named prefix and that
				// cookie has a values collection.
				if (ResourcePath.F<string, HttpCookieCollection>(AsnNull.H<HttpRequest>(MelmeTro.FeedOps.Search.SearchTerm.T<HttpContext>((HttpContext)httpContext, 480, 474), '̪', '͎'), prefix, 767, '˒') != null
					&& AsnNull.H<HttpRequest>(MelmeTro.FeedOps.Search.SearchTerm.T<HttpContext>(httpContext as HttpContext, 21, 47), 'Ϗ', 'Ϋ')[prefix].Values != null)
				{
					b = ((HttpContext)httpContext).Request.Cookies[prefix].Values[cookieName];
				}
			}
			
			return (string)b;
		}
		
		
		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			ObjectList a = new ObjectList();
			
			
			if (filter == null)
				filter = "*";
			
			
			
			// With MergedValue null the listing is empty.
			if (MergedValue != null)
			{
				object httpContext = ConfigLookup.P(203, 203);
				foreach (string f in Tokenizer.r<HttpCookieCollection>(AsnNull.H<HttpRequest>(MelmeTro.FeedOps.Search.SearchTerm.T<HttpContext>((HttpContext)httpContext, 29, 39), 'ú', '\u009E'), '\u0379', 856))
				{
					IConvertible m = f;
					
					
					
					
					object cookie = ResourcePath.F<string, HttpCookieCollection>(AsnNull.H<HttpRequest>(MelmeTro.FeedOps.Search.SearchTerm.T<HttpContext>(httpContext as HttpContext, 292, 286), '\u0093', '÷'), f, 449, 'Ǭ');
					
					// When the check on the cookie passes, each sub-key is offered as "cookie:key"
					// and must match both filter and Key; otherwise the bare cookie name is added
					// without either test.
					if (FinallyElement.L<HttpCookie>(cookie as HttpCookie, 'ʕ', 751))
					{
						foreach (string valueKey in MatchReader.GetAllKeys<NameValueCollection>(DataEnvelope.i<HttpCookie>((HttpCookie)cookie, 167, 242), 'Ų', 369))
						{
							m = AttributeEncoder.JoinText<string, string, string>(f, ":", valueKey, 'ˈ', 670);
							if (WildcardMatcher2.MatchCore((string)m, filter) && WildcardMatcher2.MatchCore((string)m, this.Key))
							{
								ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, (string)m, 374, 368);
							}
						}
					}
					else
					{
						a.Add(m);
					}
				}
			}
			
			return (ObjectList)a;
		}
		
		
		public override void SetAttr(string name, string value)
		{
			string prefix = "";
			string cookieName = name;
			object cookie;
			object httpContext = ConfigLookup.P(317, 317);
			int jt = ItemFilter.IndexOfChar<string>(name, ':', 43, 33);
			if (jt != -1)
			{
				prefix = ObjectStack.ToLowerText<string>(ByteConverter.SubstringRange(name, 0, jt), 437, 392);
				cookieName = ByteConverter.SubstringFrom(name, jt + 1);
			}
			
			
			
			// Writes happen only when MergedValue is set; otherwise the call returns without
			// effect.
			if (MergedValue != null)
			{
				if (ConnectionBase.MeasureLength<string>(prefix, 904, 'Μ') <= 0)
				{
					// Without a prefix, the response cookie named cookieName receives the value,
					// and is first created and added to the response if absent.
					cookie = ResourcePath.F<string, HttpCookieCollection>(ResourceExecutor.r<HttpResponse>(ContentInfoCodec.o<HttpContext>(httpContext as HttpContext, 295, 353), 905, 'Ϝ'), cookieName, 637, 'ɐ');
					if (cookie as HttpCookie == null)
					{
						cookie = new HttpCookie(cookieName);
						TextCodec.l<string, HttpCookie>(cookie as HttpCookie, value, 240, 248);
						
						MelmeTro.FileOps.ListDir.o<HttpCookieCollection, HttpCookie>(ResourceExecutor.r<HttpResponse>(ContentInfoCodec.o<HttpContext>(httpContext as HttpContext, 944, 1014), 749, 'ʸ'), cookie as HttpCookie, 907, 'Ϯ');
					}
					else
					{
						TextCodec.l<string, HttpCookie>((HttpCookie)cookie, value, 885, 893);
					}

				}
				else
				{
					// With a prefix, the value goes into a sub-key; e.g. "prefs:theme"="dark" sets
					// Values["theme"] on response cookie "prefs", creating and adding that cookie
					// if needed.
					cookie = ResourceExecutor.r<HttpResponse>(ContentInfoCodec.o<HttpContext>(httpContext as HttpContext, 162, 228), 725, 'ʀ')[prefix];
					if (cookie as HttpCookie == null)
					{
						cookie = new HttpCookie(prefix);
						(cookie as HttpCookie).Values[cookieName] = value;
						((HttpContext)httpContext).Response.Cookies.Add(cookie as HttpCookie);
					}
					else
					{
						((HttpCookie)cookie).Values[cookieName] = value;
					}

				}
			}
		}
		
		internal sealed class CookieState
		{
			internal ConfigNode node;
			internal ArgumentTable arguments;
			internal bool done;
		}
		
		internal sealed class CookieRecord
		{
			internal TextBuffer buffer;
			internal string text;
		}
	}
}
