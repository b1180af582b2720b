/*
 * Fetches one feed, keeps a copy of each item it delivers, sorts the copies by one or more
 * attributes and pushes them out in sorted order. Exec passes the instance itself as the callback
 * to the feed call, so FireItem fills the list that Exec later sorts. The context is saved in a
 * field so that FireItem can create items. Proxy settings are restored in a finally block, so they
 * are restored even when the sort or output throws.
 */
using System;
using System.Collections;

namespace MelmeTro.FeedOps
{
	public class Sort : FeedOp, RSBOperation, RSBCallback
	{
		public string Info()
		{
			return @"<rsb:info desc='Sort the items of a feed based on a particular item element.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of a feed to call and sort.' required='true' default=''/><input name=sort desc='List of attributes to sort by, use the prefix + for ascending sort and - for descending. for e.g (+rss:pubdate, -rss:title) would sort by pudate ascending and title descending.' required='true' default='rss:title'/><input name=type desc='The type of the sort:  text, date, textnocase, or numeric for e.g. date, text.' values='date, text, numeric' default='text'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			// Save ctx
			this.ctx=ctx;
			if (Config.IsLineItem) {
				LineItem.Decrement(ctx, null);
			}

			HttpProxySettings oldSettings = null;
			try
			{

				string[] feeds = new String[1];
				feeds[0]=ctx.GetInput("feed");

				// The input is upper-cased before comparing, so "true" and "TRUE" both run
				// CheckLocalAccess on the single feed URL.
				if (ctx.GetInput("nolocal").ToUpper() == "TRUE") CheckLocalAccess(feeds);

				ProcessFeedAuthParamInput(ctx);

				// Call the feed and get all the items.
				((NFRB.JobContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), this);

				oldSettings = ProcessProxyParamInput(ctx);

				// Both lists split on spaces and commas and pair up by position. For example, sort
				// "+rss:pubdate, -rss:title" with type "date" gives rss:pubdate ascending with
				// code 1, then rss:title descending with code 2, because the second key has no
				// type entry.
				ArrayList sort = Utils.ParseList(ctx.GetInput("sort")," ,");
				ArrayList types = Utils.ParseList(ctx.GetInput("type")," ,");
				string[] sortAtt = new string[sort.Count];
				bool[] sortAsc = new bool[sort.Count];
				int[] sortType = new int[sort.Count];

				for(int i = 0; i < sort.Count; i++)
				{
					bool asc = true;
					// Type code 2 is the default and covers "text" as well as any missing type
					// entry.
					int type = 2;
					object attType = (string)sort[i];

					// A leading "-" or "+" sets the direction and is stripped. Without either sign
					// the name is used whole and the sort is ascending.
					if(((string)attType).Substring(0,1) == "-") { asc = false; attType = ((string)attType).Substring(1); }
					else if(((string)attType).Substring(0,1) == "+") { asc = true; attType = ((string)attType).Substring(1); }

					if(types.Count > i)
					{
						object attForm = (string)types[i];

						// Names are matched case-insensitively. Any value other than date, numeric
						// or textnocase leaves code 2.
						if(((string)attForm).ToUpper() == "DATE") type = 1;
						else if(((string)attForm).ToUpper() == "NUMERIC") type = 4;
						else if(((string)attForm).ToUpper() == "TEXTNOCASE") type = 3;
					}

					sortAtt[i] = (string)attType;
					sortAsc[i] = asc;
					sortType[i] = type;
				}

				// Index i of each of the three arrays describes the same sort key.
				IComparer sorter = new RSBItemSorter(sortAtt,sortAsc,sortType);
				m.Sort(sorter);

				// Each item is copied into the output item and pushed in turn, so the output
				// follows the sorted order of m.
				for ( int i=0; i < m.Count; i++ )	{
					object temp=(RSBItem)m[i];
					ctx.GetOutputItem().CopyFrom((RSBItem)temp);
					ctx.PushItem();
				}

			}
			finally
			{
				RestoreProxySettings(ctx,oldSettings);
			}
		}

		/// <summary>
		/// Called once for each item the feed call delivers. The item is copied into a new context
		/// item before it is stored, so m holds its own item rather than the instance passed in.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			object clone = ctx.CreateItem();
			((RSBItem)clone).CopyFrom(item);

			m.Add((RSBItem)clone);
		}
		public Sort()
		{
			m = new ArrayList();
		}
	}
}
