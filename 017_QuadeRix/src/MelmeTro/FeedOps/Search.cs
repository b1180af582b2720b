/*
 * Searches the items of a feed for keywords and outputs the matching items, ordered by
 * feed:matchcount. Exec reads the inputs and parses the query into Criterion objects. It then
 * calls the feed with this object as the callback. Items that FireItem accepts are buffered in
 * outputItems, then sorted and pushed out. Keyword parsing, matching and selection share the
 * instance fields set during Exec: flags, atbuts, all_attrs, usexml and isFilter.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FeedOps
{
	public class Search : FeedRequestHelpers, RSBOperation, RSBCallback
	{
		/// <summary>
		/// The parsed criteria, in query order. FireItem resets their per-item match state on each
		/// call.
		/// </summary>
		InsertionSortList queryList = new InsertionSortList();
		/// <summary>
		/// The names of the attributes to search. When "*" is requested, FireItem replaces this
		/// with the attribute list of each incoming item.
		/// </summary>
		UntypedList atrbuts;
		InsertionSortList outputItems = new InsertionSortList();
		/// <summary>
		/// The Criterion scheme constant chosen from the scheme input. It is copied into each
		/// criterion as that criterion is created.
		/// </summary>
		int flags = 0;
		protected internal bool isFilter = false;
		bool all_attrs = false;
		bool usexml = false;

		public virtual string Info()
		{
		  return "<rsb:info desc='Searches the items in a feed for the specified search string. You can add directives (inclusion criteria) to a search a keyword by adding a special character as the first character of the keyword. The character (-) excludes the items that match the keyword and the character (+) requires the items to match the keyword (in this case it is not sufficient to have some other matching keyword).'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed to be searched.' required='true'/>" +
			 "<input name=attrs desc='A space separated list of attributes to search, use * to search all attributes.' default='*'/><input name=query desc='A space separated list of keywords. Use quotes to search for a multi-word phrase. Repeat a quote to escape it.' req='true'/><input name=scheme desc='The scheme used to match the keyword to the text.' default='CASE-INSENSITIVE' values='CASE-INSENSITIVE, CASE-SENSITIVE, GLOB, REGEX' req='true'/><input name=removexml desc='Strip the XML/HTML markup from attributes before searching.' default='false' values='false, true'/><output name=feed:match# desc='The attributes that matched the search criteria.'/><output name=feed:matchcount desc='The number of matches found in the item.'/><output name='*:*' desc='The attributes from the feeds specified.'/></rsb:info>";
		}

		/// <summary>
		/// Connects the pieces of one request. It parses the scheme and query, calls the feed so
		/// that FireItem collects the accepted items, sorts them and pushes each one. The proxy
		/// settings are restored in the finally block.
		/// </summary>
		public virtual void Exec(RSBContext ctx)
		{
		  Context = ctx;
		  if (RsbUtilities.IsDisabled())
		  {
			RsbUtilities.ValidateGaeOptions(ctx, null);
		  }
		  RequestState f = null;
		  try
		  {
			string[] args = new string[1];
			args[0] = ctx.GetInput("feed");
			usexml = ReadOnlyItemException.ParseBool(ctx.GetInput("removexml"), 696, 736);
			string scheme = ctx.GetInput("scheme");
			// If the scheme matches none of the four names, flags keeps its current value. Its
			// initial value is 0, the case-insensitive scheme.
			if (scheme.Equals("CASE-INSENSITIVE"))
			  flags = Criterion.SchemeCaseInsensitive;
			else if (scheme.Equals("CASE-SENSITIVE"))
			  flags = Criterion.SchemeCaseSensitive;
			else if (scheme.Equals("GLOB"))
			  flags = Criterion.SchemeGlob;
			else if (scheme.Equals("REGEX"))
			  flags = Criterion.SchemeRegex;
			if ("true".Equals(ctx.GetInput("nolocal")))
			{
			  ValidateRemoteFeeds(args);
			}
			ApplyFeedAuth(ctx);
			f = GetProxySettings(ctx);
			// Attributes may be separated by spaces or commas. A single "*" anywhere in the list
			// switches on all-attribute mode, and the scan stops there.
			atrbuts = RsbUtilities.SplitTokens(ctx.GetInput("attrs"), " ,");
			for (int i = 0; i < atrbuts.CountItems(); i++)
			{
			  string att = (string)atrbuts.GetAt(i);
			  if (att.Equals("*"))
			  {
				all_attrs = true;
				break;
			  }
			}
			ParseQuery(ctx.GetInput("query"));
			((OperationContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), this, ctx.CreateItem());
			// Items are held back until the feed has been fully read, so that they can be sorted
			// by match count before any is pushed.
			String[] atrs = {"feed:matchcount"};
			bool[] lowers = new bool[1];
			int[] orders = { 4 };
			SortComparer mc = new SortComparer(atrs, lowers, orders);
			outputItems.InsertionSort(mc);
			for (int i = 0; i < outputItems.GetCount();i++)
			{
			  RSBItem outp = (RSBItem)outputItems.GetItem(i);
			  ctx.GetOutputItem().CopyFrom(outp);
			  ctx.PushItem();
			}
		  }
		  finally
		  {
			RestoreProxySettings(ctx, f);
		  }
		}

		/// <summary>
		/// Turns one query token into a criterion. A leading '+' gives Kind 0 (required), '-' gives
		/// Kind 1 (excluded) and '|' gives Kind 2 (optional), and the character is removed. A token
		/// without a directive is optional in a search and excluded in a filter. A lone "+" leaves
		/// an empty keyword, which the two IndexOf schemes find in every attribute value.
		/// </summary>
		protected internal void AddCriterion(string q)
		{
		  //a query can have a directive in front: + - |
		  char dir = q[0];
		  Search.Criterion qu = new Search.Criterion();
		  switch (dir)
		  {
			case '+':
			  qu.Kind = 0;
			  q = q.Substring(1);
			  break;
			case '-':
			  qu.Kind = 1;
			  q = q.Substring(1);
			  break;
			case '|':
			  qu.Kind = 2;
			  q = q.Substring(1);
			  break;
			default:
			  if (isFilter == false)
			  {
				qu.Kind = 2;
			  }
			  else
			  {
				qu.Kind = 1;
			  }
			  break;
		  }
		  qu.Scheme = flags;
		  qu.Keyword = q;
		  queryList.Add(qu);
		}

		/// <summary>
		/// Splits the query on spaces that lie outside quotes. Either quote character switches
		/// quoting on or off and is dropped. For example, +foo "a b" -c gives the tokens +foo, a b
		/// and -c. The directive is checked after the quotes are removed, so "+x y" still counts as
		/// required.
		/// </summary>
		protected internal void ParseQuery(string query)
		{
		  string q = "";
		  bool isInSpecial = false;
		  for (int i = 0; i < query.Length; i++)
		  {
		    char c2 = query[i];
		    switch (c2)
		    {
		      case ' ':
			    if (isInSpecial == false && q.Length > 0)
			    {
				  AddCriterion(q);
				  q = "";
			    }
			    else if (isInSpecial)
			  {
				q = q + c2;
			  }
			    break;
		      case '"':
			  case '\'':
				isInSpecial = !isInSpecial;
			    break;
		      default:
			   q = q + c2;
			    break;
		    }
		  }
		  // The last token has no trailing space to close it, so it is added here. An empty query
		  // adds no criteria.
		  if (q.Length != 0)
		  {
			AddCriterion(q);
		  }
		}

		/// <summary>
		/// Exec hands this object to Call as the callback. For each item received, FireItem
		/// records, for each criterion, which searched attributes match its keyword. It then
		/// decides whether the item is kept, and if so, buffers a copy with feed:matchcount and
		/// feed:match# attributes set.
		/// </summary>
		public void FireItem(RSBItem item)
		{
		  RSBItem outp = Context.CreateItem();
		  XmlTransformer transformer = new XmlTransformer();
		  if (all_attrs == true)
		  {
			atrbuts = ((ItemWrapper)item).GetRecord().FindChildList("*");
		  }
		  outp.CopyFrom(item);
		  for (int i = 0; i < queryList.GetCount(); i++)
		  {
			Criterion qu = (Criterion)queryList.GetItem(i);
			qu.matched = false;
			qu.matches = new InsertionSortList();
		  }
		  for (int attIdx = 0; attIdx < atrbuts.CountItems(); attIdx++)
		  {
			// Repeated values of one attribute are joined with no separator, after stripping
			// markup if removexml is set. For example, categories "a" and "b" are searched as
			// "ab".
			string atrVal = "";
			String atrKey = (string)atrbuts.GetAt(attIdx);
			for (int j = 0; j < outp.GetAttrCount(atrKey);j++)
			{
			  String atr = outp.GetAttr(atrKey, j);
			  if (usexml == true)
			  {
				atr = transformer.Transform(atr);
			  }
			  atrVal += atr;
			}
			// we have to check all of the different queries
			for (int i = 0; i < queryList.GetCount(); i++)
			{
			  Criterion qu = (Criterion)queryList.GetItem(i);
			  switch (qu.Scheme)
			  {
				case Criterion.SchemeRegex:
				  if (RsbUtilities.MatchesPattern(qu.Keyword, atrVal))
				  {
					qu.matches.Add(atrKey);
				  }
				  break;
				case Criterion.SchemeCaseSensitive:
				  if (atrVal.IndexOf(qu.Keyword) != -1)
				  {
					qu.matches.Add(atrKey);
				  }
				  break;
				case Criterion.SchemeGlob:
				  // The glob scheme compares the whole joined value through EqualsExact, while the
				  // other schemes search within it.
				  if (RsbUtilities.EqualsExact(atrVal, qu.Keyword))
				  {
					qu.matches.Add(atrKey);
				  }
				  break;
				default: // CASE-INSENSITIVE
				   if (atrVal.ToLower().IndexOf(qu.Keyword.ToLower()) != -1)
				   {
					 qu.matches.Add(atrKey);
				   }
				   break;
			  }
			}
		  }

		  // see if the item matches all of the search criteria
		  // by default it does if there are no search criteria
		  int matchesneeded = 0; // how many matches we need before we fire it
		  for (int i = 0; i < queryList.GetCount(); i++)
		  {
			Criterion qu = (Criterion)queryList.GetItem(i);
			if (qu.Kind != 1) // if it is not exclude we want to save it later for the fire
			{
			  matchesneeded += qu.matches.GetCount();
			}
		  }
		  bool canuse = true; // have some matches for things that were required
		  for (int i = 0; i < queryList.GetCount(); i++)
		  {
			Criterion qu = (Criterion)queryList.GetItem(i);

			if (qu.Kind == 1) // remove the item if an exclude query has been met
			{
			  if (qu.matches.GetCount() == 0)
			  {
				qu.matched = true;
			  }
			  else
			  {
				canuse = false;
			  }
			}
			if (qu.Kind == 2) // remove the item if an optional query has not been met
			{
			  // An optional criterion passes whenever any non-exclude criterion matched. So with
			  // "+foo bar", an item matching only foo is still kept.
			  if (matchesneeded > 0)
			  {
				qu.matched = true;
			  }
			  else
			  {
				canuse = false;
			  }
			}
			if (qu.Kind == 0) // remove the item if a require query has not been met
			{
			  if (qu.matches.GetCount() > 0)
			  {
				qu.matched = true;
			  }
			  else
			  {
				canuse = false;
			  }
			}
		  }
		  if (canuse == true) // add the item to our output
		  {
			// The same total becomes the sort key. In a filter made only of exclusions it is
			// always "0".
			outp.SetAttr("feed:matchcount", "" + matchesneeded);
			for (int i = 0;i < queryList.GetCount();i++)
			{
			  Criterion qu = (Criterion)queryList.GetItem(i);
			  if (qu.Kind != 1)
			  {
				for (int j = 0; j < qu.matches.GetCount(); j++)
				{
				  String q = (string)qu.matches.GetItem(j);
				  outp.SetAttr("feed:match#", q);
				}
			  }
			}
			outputItems.Add(outp);
		  }
		}

		/// <summary>
		/// Holds the state of one criterion: the keyword, the scheme, the kind set by AddCriterion,
		/// and the names of the attributes it matched in the current item. The Scheme and Kind
		/// defaults here are overwritten whenever AddCriterion creates a criterion.
		/// </summary>
		internal sealed class Criterion
		{
		  public const int SchemeCaseInsensitive = 0;
		  public const int SchemeCaseSensitive = 1;
		  public const int SchemeRegex = 2;
		  public const int SchemeGlob = 3;
		  public const int KindInclude = 0;
		  public const int KindExclude = 1;
		  public const int KindRequire = 2;
		  public string Keyword;
		  public int Scheme = 1;
		  public int Kind = 0;
		  public bool matched = false;
		  public InsertionSortList matches = new InsertionSortList();
		}
	}
}
