/*
 * Implements a feed search operation and its inverse, a filter. Search reads the feed URL,
 * matching scheme, attribute list and query from the context, and parses the query into keywords,
 * each tagged with a directive. It then calls the feed with itself as the callback. Each item the
 * feed fires reaches FireItem, which tests every keyword against the chosen attributes, decides
 * whether the item passes, and buffers passing copies with match annotations. After the call
 * returns, Exec sorts the buffer by match count and pushes each item. Filter reuses all of this
 * but turns unprefixed keywords into exclusions, and CredentialedAsyncState applies prefixed HTTP
 * credentials under a context lock before running its base call.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MelmeTro;
using MelmeTro.FeedOps;
using shared30f;

namespace shared30f {
	/// <summary>
	/// Runs an asynchronous call whose credentials come from inputs named with InputPrefix, and
	/// keeps a copy of every item fired back.
	/// </summary>
	internal sealed class CredentialedAsyncState : AsyncState {
		/// <summary>
		/// Prepended to "user", "password" and "auth" to form input names; with prefix "a_" the
		/// keys become "a_user", "a_password" and "a_auth".
		/// </summary>
		public string InputPrefix;

		public override void Invoke() {
			RSBContext rSBContext = OriginalContext;
			// Holds the original context's monitor while its inputs are read and credentials
			// applied; finally releases it before base.Invoke, so the call itself runs unlocked.
			Monitor.Enter(rSBContext);
			try {
				object input = OriginalContext.GetInput(InputPrefix + "user");
				object input2 = OriginalContext.GetInput(InputPrefix + "password");
				object input3 = OriginalContext.GetInput(InputPrefix + "auth");
				// Credentials are applied only when user is non-null and both password and auth
				// are strings; otherwise nothing is set and the call proceeds without them.
				if (input != null && input2 is string && input3 is string) {
					fr httpCredentials = new fr {
						bhs = input as string,
						L = (input2 as string),
						d = Feed
					};
					// Scheme names match case-insensitively to codes 0, 1 and 4; any other value
					// leaves p at whatever a new fr holds by default.
					if (String.Equals((input3 as string), "basic", StringComparison.OrdinalIgnoreCase)) {
						httpCredentials.p = 0;
					} else if (String.Equals((input3 as string), "digest", StringComparison.OrdinalIgnoreCase)) {
						httpCredentials.p = 1;
					} else if (String.Equals((input3 as string), "ntlm", StringComparison.OrdinalIgnoreCase)) {
						httpCredentials.p = 4;
					}
					((jG)ContextUsed).C().H(httpCredentials);
				}
			} finally {
				Monitor.Exit(rSBContext);
			}
			base.Invoke();
		}

		public override void FireItem(RSBItem ri) {
			// The fired item is copied into a fresh item from ContextUsed, so Items holds its own
			// instance rather than the one passed in.
			RSBItem rSBItem = ContextUsed.CreateItem();
			rSBItem.CopyFrom(ri);
			Items.Add(rSBItem);
		}

		public Gf Items = new Gf();
	}
}

namespace MelmeTro.FeedOps {
	/// <summary>
	/// Keyword search over feed items that acts as its own feed callback: FireItem fills results
	/// during Exec's feed call.
	/// </summary>
	public class Search : FeedOp, RSBOperation, RSBCallback {
		/// <summary>
		/// Annotated copies of items that passed FireItem; sorted and pushed at the end of Exec.
		/// </summary>
		private Gf results;

		/// <summary>
		/// When true, keywords with no prefix character become exclusions instead of optional
		/// matches; Filter sets it.
		/// </summary>
		protected internal bool actAsFilter;

		/// <summary>
		/// Parsed query keywords in query order; each carries per-item match state that FireItem
		/// resets.
		/// </summary>
		private Gf searchElements;

		public virtual String Info() {
			return "<rsb:info desc='Searches the items in a feed for the specified search string. You can add directives (inclusion criteria) to a search " + "a keyword by adding a special character as the first character of the keyword. The character (-) excludes the items that match the keyword and the character (+) requires the items to match the keyword (in this case it is not sufficient to have some other matching keyword).'>" + "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" + "<input name=user desc='The user requesting authentication.'/>" + "<input name=password desc='The password to use for authentication.'/>" + "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" + "<input name=authtoken desc='The authentication token to use for authentication.'/>" + "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" + "<input name=proxy_user desc='The proxy user requesting authentication.'/>" + "<input name=proxy_password desc='The proxy password to use for authentication.'/>" + "<input name=proxy_server desc='The proxy server to use.'/>" + "<input name=proxy_port desc='The proxy port to use.'/>" + "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" + "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" + "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" + "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" + "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" + "<input name=feed desc='The url of the feed to be searched.' required='true'/>" + "<input name=attrs desc='A space separated list of attributes to search, use * to search all attributes.' default='*'/>" + "<input name=query desc='A space separated list of keywords. Use quotes to search for a multi-word phrase. Repeat a quote to escape it.' req='true'/>" + "<input name=scheme desc='The scheme used to match the keyword to the text.' default='CASE-INSENSITIVE' values='CASE-INSENSITIVE, CASE-SENSITIVE, GLOB, REGEX' req='true'/>" + "<input name=removexml desc='Strip the XML/HTML markup from attributes before searching.' default='false' values='false, true'/>" + "<output name=feed:match# desc='The attributes that matched the search criteria.'/>" + "<output name=feed:matchcount desc='The number of matches found in the item.'/>" + "<output name='*:*' desc='The attributes from the feeds specified.'/>" + "</rsb:info>";
		}

		/// <summary>
		/// Order matters: the scheme code n must be set before ReadQuery, because AddSearchelement
		/// copies the current n into each element.
		/// </summary>
		public virtual void Exec(RSBContext ctx) {
			this.ctx = ctx;
			if (WG.q()) {
				WG.Gb(ctx, null);
			}
			HttpProxySettings proxySettings = null;
			try {
				String[] feeds = new String[1];
				feeds[0] = ctx.GetInput("feed");
				String scheme = (String)ctx.GetInput("scheme");
				// A removexml value of "true" in any case makes FireItem strip markup from
				// attribute values before matching.
				base.o = String.Equals(ctx.GetInput("removexml"), "true", StringComparison.OrdinalIgnoreCase);
				// The codes match SearchElement's scheme constants; a missing or unrecognised
				// scheme leaves n unchanged, which is 0 (case-insensitive) from the constructor.
				if (String.Equals(scheme, "CASE-INSENSITIVE", StringComparison.OrdinalIgnoreCase)) {
					this.n = 0;
				} else if (String.Equals(scheme, "CASE-SENSITIVE", StringComparison.OrdinalIgnoreCase)) {
					this.n = 1;
				} else if (String.Equals(scheme, "GLOB", StringComparison.OrdinalIgnoreCase)) {
					this.n = 3;
				} else if (String.Equals(scheme, "REGEX", StringComparison.OrdinalIgnoreCase)) {
					this.n = 2;
				}
				if (String.Equals("true", ctx.GetInput("nolocal"), StringComparison.OrdinalIgnoreCase)) {
					CheckLocalAccess(feeds);
				}
				ProcessFeedAuthParamInput(ctx);
				proxySettings = ProcessProxyParamInput(ctx);
				// bon records whether any listed attribute is "*"; if so, FireItem replaces the
				// list with each item's own attributes.
				this.x = WG.Gv(ctx.GetInput("attrs"), " ,");
				for (int i = 0; i < this.x.f(); ++i) {
					if (String.Equals("*", (String)this.x.Y(i), StringComparison.OrdinalIgnoreCase)) {
						this.bon = true;
						break;
					}
				}
				// The query must be parsed before the feed call, since FireItem reads
				// searchElements for every item.
				this.ReadQuery(ctx.GetInput("query"));
				((jG)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), this, ctx.CreateItem());
				// Sorting happens only after the whole feed has been read, so results are buffered
				// in memory and nothing is pushed until the call returns.
				RSBItemSorter sorter = new RSBItemSorter(new String[]{"feed:matchcount"}, new bool[]{false}, new int[]{4});
				this.results.Sort(sorter);
				for (int i = 0; i < this.results.Count; ++i) {
					RSBItem resultItem = (RSBItem)this.results[i];
					// Each buffered item is copied into the context's output item and pushed one
					// at a time.
					ctx.GetOutputItem().CopyFrom(resultItem);
					ctx.PushItem();
				}
			} finally {
				// Runs even when parsing or the feed call throws, so proxy settings changed by
				// ProcessProxyParamInput are put back.
				RestoreProxySettings(ctx, proxySettings);
			}
		}

		/// <summary>
		/// The first character picks the directive and is removed: "+a" gives Required "a", "-a"
		/// Excluded "a", "|a" Optional "a". ReadQuery never passes an empty word, which would throw
		/// on searchWord[0]; a lone "+" yields an empty keyword.
		/// </summary>
		protected internal void AddSearchelement(String searchWord) {
			Search.SearchElement s = new Search.SearchElement();
			switch (searchWord[0]) {
			case '+':
				s.Directive = Search.SearchElement.Required;
				searchWord = searchWord.Substring(1);
				break;
			case '-':
				s.Directive = Search.SearchElement.Excluded;
				searchWord = searchWord.Substring(1);
				break;
			case '|':
				s.Directive = Search.SearchElement.Optional;
				searchWord = searchWord.Substring(1);
				break;
			default:
				// Unprefixed words are Optional for Search and Excluded for Filter.
				if (!this.actAsFilter) {
					s.Directive = Search.SearchElement.Optional;
				} else {
					s.Directive = Search.SearchElement.Excluded;
				}
				break;
			}
			s.Scheme = this.n;
			s.Keyword = searchWord;
			searchElements.Add(s);
		}

		/// <summary>
		/// Splits on spaces outside quotes. Single and double quotes toggle one shared flag and are
		/// never copied into the word. Example: +rss "big cat" -dog yields Required "rss", Optional
		/// "big cat" and Excluded "dog". Because the quote is dropped, a quoted "+x" still gets the
		/// + directive.
		/// </summary>
		protected internal void ReadQuery(String query) {
			String word = "";
			bool inQuotes = false;
			for (int i = 0; i < query.Length; i++) {
				char current = query[i];
				switch (current) {
				case '"':
				case '\'':
					if (inQuotes == false) {
						inQuotes = true;
					} else {
						inQuotes = false;
					}
					break;
				case ' ':
					// Runs of spaces outside quotes produce no empty words, because only a
					// non-empty word is added.
					if (!inQuotes && (word.Length > 0)) {
						AddSearchelement((String) word);
						word = "";
					} else if (inQuotes) {
						word = (String)(word + current);
					}
					break;
				default:
					word = (String)(word + current);
					break;
				}
			}
			// Adds the last word, which has no trailing space to end it; an unclosed quote lets
			// that word run to the end of the query.
			if (word.Length != 0) {
				AddSearchelement((String)word);
			}
		}

		/// <summary>
		/// Called for each feed item. Every keyword is tested against each searched attribute, then
		/// the directives decide whether a copy of the item enters results.
		/// </summary>
		public void FireItem(RSBItem outputItem) {
			RSBItem rSBItem = ctx.CreateItem();
			Ilv markupStripper = new Ilv();
			if (bon) {
				// With "*", the attribute list is rebuilt from this item, so different items can
				// be searched on different attributes.
				x = ((AA) outputItem).yy().WO("*");
			}

			rSBItem.CopyFrom(outputItem);
			int num;
			// Match state lives on the shared elements, so it must be cleared before each item or
			// earlier items' matches would carry over.
			for (num = 0; num < searchElements.Count; num++) {
				Search.SearchElement element = (Search.SearchElement)searchElements[num];
				element.Satisfied = false;
				element.MatchedAttrs = new Gf();
			}

			for (num = 0; num < x.f(); num++) {
				String str = "";
				String attrName = (String)x.Y(num);
				// All values of a multi-valued attribute are joined with no separator into one
				// string before matching; a match adds the attribute name once per element.
				for (int num3 = 0; num3 < rSBItem.GetAttrCount(attrName); num3++) {
					Object attr = rSBItem.GetAttr(attrName, num3);
					if (base.o) {
						attr = markupStripper.hR((String) attr);
					}

					str = str + (String) attr;
				}

				for (int num4 = 0; num4 < searchElements.Count; num4++) {
					Search.SearchElement element = (Search.SearchElement) searchElements[num4];
					switch (element.Scheme) {
					// Handles codes 2, 1 and 3; anything else, including 0, is matched
					// case-insensitively by lowering both sides.
					case Search.SearchElement.Regex:
						if (WG.Gj(element.Keyword, (String) str)) {
							element.MatchedAttrs.Add(attrName);
						}

						break;
					case Search.SearchElement.CaseSensitive:
						if (str.IndexOf(element.Keyword) != -1) {
							element.MatchedAttrs.Add(attrName);
						}

						break;
					case Search.SearchElement.Glob:
						if (WG.GA((String)str, element.Keyword)) {
							element.MatchedAttrs.Add(attrName);
						}

						break;
					default:
						if (str.ToLower().IndexOf(element.Keyword.ToLower()) != -1) {
							element.MatchedAttrs.Add(attrName);
						}

						break;
					}
				}
			}

			// num5 totals matched attribute names over Required and Optional elements; a title
			// matched by two keywords counts 2. It becomes feed:matchcount.
			int num5 = 0;
			for (num = 0; num < searchElements.Count; num++) {
				Search.SearchElement element = (Search.SearchElement) searchElements[num];
				if (element.Directive != Search.SearchElement.Excluded) {
					num5 += element.MatchedAttrs.Count;
				}
			}

			bool flag = true;
			for (num = 0; num < searchElements.Count; num++) {
				Search.SearchElement element = (Search.SearchElement) searchElements[num];
				// An excluded keyword fails the item if it matched any attribute.
				if (element.Directive == Search.SearchElement.Excluded) {
					if (element.MatchedAttrs.Count == 0) {
						element.Satisfied = true;
					} else {
						flag = false;
					}
				}

				// An optional keyword passes when any non-excluded keyword matched, not
				// necessarily itself. For "+a b" with only a found, num5 is 1, so b is satisfied
				// too and the item is kept.
				if (element.Directive == Search.SearchElement.Optional) {
					if (num5 > 0) {
						element.Satisfied = true;
					} else {
						flag = false;
					}
				}

				if (element.Directive == Search.SearchElement.Required) {
					if (element.MatchedAttrs.Count > 0) {
						element.Satisfied = true;
					} else {
						flag = false;
					}
				}
			}

			// With no elements, or only unmatched exclusions as a plain Filter query gives, flag
			// stays true and the item is kept with matchcount 0.
			if (flag) {
				rSBItem.SetAttr("feed:matchcount", "" + num5);
				for (num = 0; num < searchElements.Count; num++) {
					Search.SearchElement element = (Search.SearchElement) searchElements[num];
					if (element.Directive != Search.SearchElement.Excluded) {
						for (int num6 = 0; num6 < element.MatchedAttrs.Count; num6++) {
							String itemToAdd = (String) element.MatchedAttrs[num6];
							// Set once per matched name per non-excluded element, so an attribute
							// matched by two keywords is set twice.
							rSBItem.SetAttr("feed:match#", itemToAdd);
						}
					}
				}

				results.Add(rSBItem);
			}
		}

		/// <summary>
		/// Defaults: case-insensitive scheme, no markup stripping, search rather than filter mode,
		/// and no "*" attribute.
		/// </summary>
		public Search() {
			results = new Gf();
			bon = false;
			base.o = false;
			actAsFilter = false;
			searchElements = new Gf();
			n = 0;
		}

		/// <summary>
		/// One parsed keyword with its match scheme, its directive and its per-item match state.
		/// </summary>
		internal sealed class SearchElement {
			/// <summary>
			/// Both defaults are replaced by AddSearchelement before the element is used.
			/// </summary>
			public SearchElement() {
				Scheme = 1;
				Directive = CaseInsensitive;
				Satisfied = false;
				MatchedAttrs = new Gf();
			}

			public const int CaseInsensitive = 0;

			public const int CaseSensitive = 1;

			public const int Regex = 2;

			public const int Glob = 3;

			/// <summary>
			/// Directive codes reuse the values 0 to 2 of the scheme codes; each set is compared
			/// only against its own field.
			/// </summary>
			public const int Required = 0;

			public const int Excluded = 1;

			public const int Optional = 2;

			public String Keyword;

			public int Scheme;

			public int Directive;

			public bool Satisfied;

			/// <summary>
			/// Names of attributes matched for the current item; recreated for each item in
			/// FireItem.
			/// </summary>
			public Gf MatchedAttrs;
		}
	}

    public class Filter: Search
    {
        public override string Info()
        {
            return "<rsb:info desc=\'Filters the items in a feed that contain the specified filter string. This operation is simply the opposite of feedSearch.\'>" + 
                "<ns prefix=\'feed\' name=\'http://www.melmetro.com/ns?BeldeVio/v2/\'/>" + 
                "<input name=user desc=\'The user requesting authentication.\'/>" + 
                "<input name=password desc=\'The password to use for authentication.\'/>" + 
                "<input name=auth desc=\'The authentication scheme to use.\' values=\'BASIC,DIGEST,NTLM\'/>" + 
                "<input name=authtoken desc=\'The authentication token to use for authentication.\'/>" + 
                "<input name=http_headers desc=\'Other headers to be used with an HTTP request. Separate multiple headers with CRLF.\'/>" + 
                "<input name=proxy_user desc=\'The proxy user requesting authentication.\'/>" + 
                "<input name=proxy_password desc=\'The proxy password to use for authentication.\'/>" + 
                "<input name=proxy_server desc=\'The proxy server to use.\'/>" + 
                "<input name=proxy_port desc=\'The proxy port to use.\'/>" + 
                "<input name=proxy_auto desc=\'If the proxy settings should automatically be detected from the system.\' values=\'TRUE,FALSE\'/>" + 
                "<input name=proxy_authscheme desc=\'The authscheme to be used to authenticate with the proxy.\' values=\'BASIC,DIGEST,NTLM\'/>" + 
                "<input name=proxy_ssl desc=\'If SSL should be used while connecting to the proxy.\' values=\'AUTO,ALWAYS,NEVER,TUNNEL\'/>" + 
                "<input name=proxy_type desc=\'The type of firewall or proxy.\' values=\'HTTP,TUNNEL,SOCKS4,SOCKS5\' defaul=\'HTTP\'/>" + 
                "<input name=\'nolocal\' desc=\'Prevent access to local feeds, operations, and files.\' def=\'false\' values=\'true, false\'/>" +
                "<input name=feed desc=\'The url of the feed to be searched.\' required=\'true\'/>" + 
                "<input name=attrs desc=\'A space separated list of attributes (rss:title, rss:description etc.) used to compare with the query words.\' default=\'*\'/>" + 
                "<input name=query desc=\'A space separated list of keywords used to remove items from the feed. Use quotes to search for a multi-word phrase.\' req=\'true\'/>" + 
                "<input name=removexml desc=\'A boolean to decide whether or not to strip the XML/HTML markup from attributes before searching.\' default=\'false\' values=\'false, true\'/>" + 
                "<input name=scheme desc=\'The scheme used to match the keyword to the text.\' default=\'CASE-INSENSITIVE\' values=\'CASE-INSENSITIVE, CASE-SENSITIVE, REGEX, GLOB\' req=\'true\'/>" + 
                "<output name=feed:match# desc=\'Attributes that matched the search criteria. Only available if you include search words (+ or |).\'/>" + 
                "<output name=feed:matchcount desc=\'Number of matches found in the item. Only available if you include search words (+ or |).\'/>" + 
                "<output name=\'*:*\' desc=\'Attributes from the feeds specified.\'/>" + 
                "</rsb:info>";
        }

        public override void Exec(RSBContext ctx)
        {
            // Must be set before base.Exec, because ReadQuery runs inside it and reads the flag
            // when assigning default directives.
            this.actAsFilter = true;
            bool flag = WG.q();
            if (flag)
            {
                WG.Gb(ctx, null);
            }
            base.Exec(ctx);
        }

        /// <summary>
        /// Casts the message to String and shows it in a message box, returning the button the user
        /// chose.
        /// </summary>
        internal static DialogResult DisplayModalMessage(Object messageToDisplay, int i, short c) {
            DialogResult result = DialogResult.None;
            result = MessageBox.Show((String) messageToDisplay);

            return result;
        }
    }

}
