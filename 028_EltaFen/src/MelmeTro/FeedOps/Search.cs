/*
 * Runs a keyword query against every item of a feed and outputs only the items that pass, with the
 * most matches first. Exec reads the inputs and parses the query into SearchTerm objects, each
 * with a +, - or | mode and a match scheme. It then calls the feed with this object as the
 * callback, and FireItem tests each item received. FireItem annotates passing copies with
 * feed:matchcount and feed:match# and buffers them in feeditems. After the call returns, Exec
 * sorts the buffer and pushes every item. The fields carry state between Exec and FireItem, so
 * ctx, attrList and searchWords must be set before the feed is called.
 */
using System;
using System.Text.RegularExpressions;

using EltaFen;
namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Search a feed (for matching keywords), and output only those the entry matches the criteria.
	/// </summary>
	public class Search: FeedOp, RSBOperation,RSBCallback
	{

		private ItemList feeditems =  new ItemList();
		/// <summary>
		/// Attribute names to search. When searchAll is set, FireItem replaces it with each item's
		/// own attribute names.
		/// </summary>
		private ObjectList attrList;
		private bool searchAll = false;
		private bool stripMarkUp = false;
		/// <summary>
		/// Set by Filter before Exec; makes unprefixed query words Excluded instead of Optional.
		/// </summary>
		protected bool actAsFilter = false;
		private ItemList searchWords = new ItemList();
		/// <summary>
		/// One of the SearchTerm scheme constants. It is copied into each term as the term is
		/// parsed, so it must be set before ReadQuery.
		/// </summary>
		private int searchScheme = SearchTerm.CaseInsensitive;

		public virtual string Info()
		{
			return @"<rsb:info desc='Searches the items in a feed for the specified search string. You can add directives (inclusion criteria) to a search a keyword by adding a special character as the first character of the keyword. The character (-) excludes the items that match the keyword and the character (+) requires the items to match the keyword (in this case it is not sufficient to have some other matching keyword).'><ns prefix='feed' name='http://www.feedops.example/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed to be searched.' required='true'/><input name=attrs desc='A space separated list of attributes to search, use * to search all attributes.' default='*'/><input name=query desc='A space separated list of keywords. Use quotes to search for a multi-word phrase. Repeat a quote to escape it.' req='true'/><input name=scheme desc='The scheme used to match the keyword to the text.' default='CASE-INSENSITIVE' values='CASE-INSENSITIVE, CASE-SENSITIVE, GLOB, REGEX' req='true'/><input name=removexml desc='Strip the XML/HTML markup from attributes before searching.' default='false' values='false, true'/><output name=feed:match# desc='The attributes that matched the search criteria.'/><output name=feed:matchcount desc='The number of matches found in the item.'/><output name='*:*' desc='The attributes from the feeds specified.'/></rsb:info>";
		}

		public virtual void Exec(RSBContext ctx)
		{
			// FireItem creates its item copies from this stored context, so it must be assigned
			// before the feed call.
			this.ctx = ctx;
			if(ValueConverter.isLite())
			{
				ValueConverter.lazyLoad(ctx,null);
			}
			HttpProxySettings proxySettings =null;
			try
			{
				string[] feeds =new string[1];
				feeds[0]= ctx.GetInput("feed");
				string scheme = ctx.GetInput("scheme");
				stripMarkUp = Convert.ToBoolean(ctx.GetInput("removexml"));

				// A scheme value other than the four listed keeps the current searchScheme, which
				// starts as CaseInsensitive.
				if (scheme.Equals("CASE-INSENSITIVE"))
				{
					this.searchScheme = SearchTerm.CaseInsensitive;
				}
				else if (scheme.Equals("CASE-SENSITIVE"))
				{
					this.searchScheme = SearchTerm.CaseSensitive;
				}
				else if (scheme.Equals("GLOB"))
				{
					this.searchScheme = SearchTerm.Glob;
				}
				else if (scheme.Equals("REGEX"))
				{
					this.searchScheme = SearchTerm.Regex;
				}
				if ("true".Equals(ctx.GetInput("nolocal")))
				{
					FeedOp.CheckLocalAccess(feeds);
				}
				ProcessFeedAuthParamInput(ctx);
				proxySettings = ProcessProxyParamInput(ctx);
				attrList= ValueConverter.SplitToList(ctx.GetInput("attrs"), " ,");
				// A '*' anywhere in attrs turns on searching all attributes, and the loop stops at
				// the first one.
				for (int i = 0;(i < attrList.Size());i++)
				{
				    string attrName =(string) attrList.ElementAt(i);
					if ("*".Equals(attrName))
					{
						searchAll =true;
						break;
					}
				}
				ReadQuery(ctx.GetInput("query"));		
				((OperationContext)ctx).Call(ctx.GetInput("feed"),ctx.CreateItem(),this,ctx.CreateItem());
				// Sorts on feed:matchcount with ascending false, so items with the most matches
				// are pushed first.
				string[] sortElements= new string[]{"feed:matchcount"};
				bool[] ascending = new bool[]{false};
				int[] dataTypes =new int[]{ 4 };
				RSBItemSorter sorter = new RSBItemSorter(sortElements, ascending, dataTypes);
				feeditems.Sort(sorter);
				for(int i= 0;(i < feeditems.Size());i++)
				{
						RSBItem Item = (RSBItem)feeditems.Get(i);
						ctx.GetOutputItem().CopyFrom(Item);			
						ctx.PushItem();
				}
			}
			finally
			{
				FeedOp.RestoreProxySettings(ctx, proxySettings);
			}
		}
		
		
		/// <summary>
		/// ReadQuery calls this only with a non-empty word, so index 0 exists. A leading +, - or |
		/// sets the mode and is removed. Example: '-ads' becomes Excluded 'ads', while plain 'ads'
		/// becomes Optional, or Excluded when actAsFilter is set.
		/// </summary>
		protected void AddSearchelement(string searchWord)
		{
			SearchTerm searchElem = new SearchTerm();
			char firstChar = searchWord[0];
			switch (firstChar)
			{
				case '+':
					searchElem.Mode = SearchTerm.Required;
					searchWord = searchWord.Substring(1);
					break;
				case '-':
					searchElem.Mode = SearchTerm.Excluded;
					searchWord = searchWord.Substring(1);
					break;
				case '|':
					searchElem.Mode = SearchTerm.Optional;
					searchWord = searchWord.Substring(1);
					break;
                default:
                    if (actAsFilter)
                        searchElem.Mode = SearchTerm.Excluded;
                    else 
                        searchElem.Mode = SearchTerm.Optional;
                    break;
			}
			searchElem.Scheme = searchScheme;
			searchElem.Keyword = searchWord;
			searchWords.Add(searchElem);
		}

		/// <summary>
		/// Splits the query on spaces outside quotes. A double or single quote toggles quoting and
		/// is itself dropped, so spaces inside quotes stay in the word. Example: +rss "big news"
		/// -ad gives Required 'rss', Optional 'big news' and Excluded 'ad'. A run of spaces outside
		/// quotes adds no empty words.
		/// </summary>
		protected void ReadQuery(string query)
		{
			string searchWord = "";
			bool escaped = false;
			for (int i = 0; i < query.Length; i++)
			{
				char c = query[i];
			    switch (c)
			    {
			        case ' ':
			            if (!escaped && searchWord.Length > 0)
			            {
			                AddSearchelement(searchWord);
			                searchWord = "";
			            }
			            else if (escaped)
			            {
			                searchWord += c;
			            }
			            break;
			        case '"':
                    case '\'':
			            escaped = !escaped;
			            break;
			        default:
			            searchWord += c;
			            break;
			    }

			}
				// Adds the last word, which has no trailing space to end it; text after an
				// unclosed quote is added as well.
				if(searchWord.Length!=0)
				{
					AddSearchelement(searchWord);
				}
		}

		
		/// <summary>
		/// Works on a copy so the received item stays unchanged. Matched and Matches are reset on
		/// every term first, because the same SearchTerm objects are reused for each item.
		/// </summary>
		public void  FireItem(RSBItem outputItem)
		{ 
			RSBItem itemCopy =ctx.CreateItem();
			XmlTextHandler markupStripper = new XmlTextHandler();
			if(searchAll)  attrList = ((MelmeTroItem)outputItem).GetItem().GetAttrNames("*");
			itemCopy.CopyFrom(outputItem);
			for(int i = 0; i < searchWords.Size(); ++i)
			{
				SearchTerm element =(SearchTerm) searchWords.Get(i);
				element.Matched = false;
				element.Matches = new ItemList();
			}
			for (int i =0 ;i < attrList.Size();i++)
			{
				string value = "";
				string attrName =(string) attrList.ElementAt(i);
				// All values of one attribute are joined with no separator before matching, so a
				// keyword can match across the join. Markup is stripped from each value first when
				// removexml was true.
				for(int j= 0 ;j < itemCopy.GetAttrCount(attrName); j++)
				{					
					string attrValue = itemCopy.GetAttr(attrName,j);
					if (stripMarkUp)
						attrValue = markupStripper.TransformXml(attrValue);
					value += attrValue;
				}
				for (int index = 0; index < searchWords.Size();index++)
				{
					SearchTerm element =(SearchTerm) searchWords.Get(index);
					// The scheme picks the test. Regex uses Regex.IsMatch with the keyword as the
					// pattern, CaseSensitive a substring search, and Glob
					// ValueConverter.MatchesGlob. Any other value uses a substring search on
					// lower-cased text. A match records the attribute name once for that term.
					switch(element.Scheme)
					{
						case SearchTerm.Regex:
							if (Regex.IsMatch(value,element.Keyword))
							{
								element.Matches.Add(attrName);
							}
							break;
						case SearchTerm.CaseSensitive:
							if (value.IndexOf(element.Keyword) != -1)
							{
								element.Matches.Add(attrName);
							}
							break;
						case SearchTerm.Glob:
							if (ValueConverter.MatchesGlob(value, element.Keyword))
							{
								element.Matches.Add(attrName);
							}
							break;
						default :
							if (value.ToLower().IndexOf(element.Keyword.ToLower()) != -1)
							{
								element.Matches.Add(attrName);
							}
							break;				
					}
				}
			}
			// Sums, over non-excluded terms, how many attributes each one matched. Example:
			// Optional 'a' found in title and description, plus Required 'b' found in title, gives
			// 3.
			int matchCount = 0;
			for (int index =0 ;index < searchWords.Size();index++)
			{
				SearchTerm element =(SearchTerm) searchWords.Get(index);
				if (element.Mode != SearchTerm.Excluded)
				{
					matchCount += element.Matches.Size();
				}
			}
			// Excluded terms fail the item if they matched anything, and Required terms fail it if
			// they matched nothing. Optional terms fail it only when no non-excluded term matched
			// anywhere, because they test the shared matchCount rather than their own matches. A
			// query made only of Excluded terms therefore keeps every item that none of them
			// match.
			bool matched = true;
			for (int index =0 ; index< searchWords.Size() ; ++index)
			{
				SearchTerm element = (SearchTerm) searchWords.Get(index);
				if (element.Mode == SearchTerm.Excluded)
				{
					if (element.Matches.Size() == 0)
					{
						element.Matched = true;
					}
					else
					{
						matched = false;
					}
				}
				if (element.Mode == SearchTerm.Optional)
				{
					if (matchCount > 0)
					{
						element.Matched = true;
					}
					else
					{
						matched = false;
					}
				}
				if (element.Mode == SearchTerm.Required)
				{
					if (element.Matches.Size() > 0)
					{
						element.Matched = true;
					}
					else
					{
						matched = false;
					}
				}
			}
			if (matched)
			{
				// feed:match# is set once per matching attribute for each non-excluded term, so an
				// attribute matched by two terms is set twice.
				itemCopy.SetAttr("feed:matchcount",""+matchCount);
				for (int i = 0; i< searchWords.Size();++i)
				{
					SearchTerm element = (SearchTerm)searchWords.Get(i);
					if (element.Mode != SearchTerm.Excluded)
					{
						for (int j = 0 ; j < element.Matches.Size() ; j++)
						{
							string attr = (string) element.Matches.Get(j);
							itemCopy.SetAttr("feed:match#", attr);
						}
					}
				}
				
				// Only passing copies are buffered; Exec sorts and pushes them after the feed
				// call.
				feeditems.Add(itemCopy);
			}
		}
		/// <summary>
		/// The mode constants (Required, Excluded, Optional) and the scheme constants
		/// (CaseInsensitive, CaseSensitive, Regex, Glob) share numbers, so a value means something
		/// only by the field it is stored in. Glob is declared among the mode values but is stored
		/// only in Scheme.
		/// </summary>
		internal sealed class SearchTerm
		{
			public const int Required = 0;
			public const int Excluded = 1;
			public const int Optional = 2;
			public const int Glob = 3;
			public const int CaseInsensitive = 0;
			public const int CaseSensitive = 1;
			public const int Regex = 2;
			public string Keyword;
			public int Scheme=CaseSensitive;
			public int Mode=Required;
			public bool Matched=false;
			
			/// <summary>
			/// Names of the attributes this term matched in the current item; FireItem replaces the
			/// list for each item.
			/// </summary>
			public ItemList Matches =new ItemList();
		}
		
		
	}
}
