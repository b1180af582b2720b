/*
 * Calls one feed, collects a copy of each item it returns, sorts the copies by one or more
 * attributes and pushes them out in that order. Exec stores the context in Context before calling
 * the feed, because FireItem uses it to create the copies it adds to items. After the call, Exec
 * turns the sort and type inputs into three parallel arrays and builds a SortComparer from them.
 * It then sorts items and copies each one into the output item before pushing it. Proxy settings
 * read during Exec are restored in the finally block.
 */
using System;
using System.Collections;
using MelmeTro;
namespace MelmeTro.FeedOps
{
	/// <summary> The Sort class implements RSBOperation. It calls a feed
	/// and pushes its items sorted by the given attributes.
	/// </summary>
	public class Sort:QuadeRix.FeedRequestHelpers, RSBOperation, RSBCallback
	{
		
		/// <summary>
		/// Filled by FireItem during the feed call, and read by Exec only after that call returns.
		/// </summary>
		private QuadeRix.InsertionSortList items = new QuadeRix.InsertionSortList();
		
		/// <summary> Return operation info.  This method returns information about
		/// the RSB operation.  </summary>
		public System.String Info()
		{
			return "<rsb:info desc=\'Sort the items of a feed based on a particular item element.\'><ns prefix=\'feed\' name=\'http://www.melmetro.com/ns?BeldeVio/v2/\'/><input name=user desc=\'The user requesting authentication.\'/><input name=password desc=\'The password to use for authentication.\'/><input name=auth desc=\'The authentication scheme to use.\' values=\'BASIC,DIGEST,NTLM\'/><input name=authtoken desc=\'The authentication token to use for authentication.\'/><input name=http_headers desc=\'Other headers to be used with an HTTP request. Separate multiple headers with CRLF.\'/><input name=proxy_user desc=\'The proxy user requesting authentication.\'/><input name=proxy_password desc=\'The proxy password to use for authentication.\'/><input name=proxy_server desc=\'The proxy server to use.\'/><input name=proxy_port desc=\'The proxy port to use.\'/><input name=proxy_auto desc=\'If the proxy settings should automatically be detected from the system.\' values=\'TRUE,FALSE\'/><input name=proxy_authscheme desc=\'The authscheme to be used to authenticate with the proxy.\' values=\'BASIC,DIGEST,NTLM\'/><input name=proxy_ssl desc=\'If SSL should be used while connecting to the proxy.\' values=\'AUTO,ALWAYS,NEVER,TUNNEL\'/><input name=proxy_type desc=\'The type of firewall or proxy.\' values=\'HTTP,TUNNEL,SOCKS4,SOCKS5\' defaul=\'HTTP\'/><input name=\'nolocal\' desc=\'Prevent access to local feeds, operations, and files.\' def=\'false\' values=\'true, false\'/><input name=feed desc=\'The url of a feed to call and sort.\' required=\'true\' default=\'\'/><input name=sort desc=\'List of attributes to sort by, use the prefix + for ascending sort and - for descending. for e.g (+rss:pubdate, -rss:title) would sort by pudate ascending and title descending.\' required=\'true\' default=\'rss:title\'/><input name=type desc=\'The type of the sort:  text, date, textnocase, or numeric for e.g. date, text.\' values=\'date, text, numeric\' default=\'text\'/><output name=\'*:*\' desc=\'Attributes from the feeds specified.\'/></rsb:info>";
		}
		
		/// <summary> Execute the operation. This method is used to execute the
		/// code for the operation.
		/// </summary>
		/// <param name="context">the RSB context used by the operation.
		/// </param>
		public void  Exec(RSBContext context)
		{
			// Must be set before the feed call, since FireItem creates its copies through Context.
			Context = context;
			System.Object proxyState;
			// When IsDisabled reports true, the context goes through ValidateGaeOptions before the
			// operation continues.
			System.Boolean e = !QuadeRix.RsbUtilities.IsDisabled();
			if (!e)
			{
				QuadeRix.RsbUtilities.ValidateGaeOptions(context, null);
			}
			proxyState = null;
			try
			{
				System.Array feeds = new string[1];
				((string[])feeds)[0] = context.GetInput("feed");
				// When nolocal matches "true", the feed list goes through ValidateRemoteFeeds
				// before the feed is called.
				e = !QuadeRix.TextHelper2.Matches<string, string>("true", context.GetInput("nolocal"), 542, 553);
				if (!e)
				{
					QuadeRix.FeedRequestHelpers.ValidateRemoteFeeds((string[]) feeds);
				}
				QuadeRix.FeedRequestHelpers.ApplyFeedAuth(context);
				((QuadeRix.OperationContext)context).Call(context.GetInput("feed"), context.CreateItem(), this);
				// Read after the feed call; if the call fails first, the finally block receives
				// null.
				proxyState = QuadeRix.FeedRequestHelpers.GetProxySettings(context);
				// Sort names and types are split on spaces and commas and are matched by position:
				// the first type applies to the first sort name, and so on.
				System.Collections.ArrayList sortNames = QuadeRix.RsbUtilities.SplitTokens(context.GetInput("sort"), " ,");
				System.Collections.ArrayList sortTypeNames = QuadeRix.RsbUtilities.SplitTokens(context.GetInput("type"), " ,");
				// Three parallel arrays, sized by the number of sort names, with one entry per
				// sort key.
				string[] attributes = new string[((QuadeRix.UntypedList) sortNames).CountItems()];
				bool[] ascending = new bool[((QuadeRix.UntypedList) sortNames).CountItems()];
				int[] types = new int[((QuadeRix.UntypedList) sortNames).CountItems()];
				for (int index = 0; index < ((QuadeRix.UntypedList) sortNames).CountItems(); index++)
				{
					// Ascending order and the Text type are kept when there is no sign prefix or
					// no matching type.
					bool isAscending = true;
					int type = QuadeRix.SortComparer.Text;
					string name = (string) ((QuadeRix.UntypedList) sortNames).GetAt(index);
					// A leading '-' marks descending order and a leading '+' ascending order;
					// either sign is cut off so only the attribute name remains, e.g.
					// "-rss:pubdate" becomes rss:pubdate, descending.
					if (QuadeRix.DotStuffedReader.CharAt<string>(name, 0, '̚', 778) == '-')
					{
						isAscending = false;
						name = QuadeRix.TextCodec.TailOfString(name, 1);
					}
					else if (QuadeRix.DotStuffedReader.CharAt<string>(name, 0, 'ʍ', 669) == '+')
					{
						isAscending = true;
						name = QuadeRix.TextCodec.TailOfString(name, 1);
					}
					// Sort names beyond the count of types keep Text, and a type that matches none
					// of the three names also stays Text.
					if (((QuadeRix.UntypedList) sortTypeNames).CountItems() > index)
					{
						string typeName = (string) ((QuadeRix.UntypedList) sortTypeNames).GetAt(index);
						if (QuadeRix.TextHelper2.Matches<string, string>(QuadeRix.TransferEventsBase.EncodeValue<string>(typeName, 'Ϩ', 1011), "date", 522, 573))
						{
							type = QuadeRix.SortComparer.Date;
						}
						else if (QuadeRix.TextHelper2.Matches<string, string>(QuadeRix.TransferEventsBase.EncodeValue<string>(typeName, 'Ǖ', 462), "numeric", 446, 393))
						{
							type = QuadeRix.SortComparer.Numeric;
						}
						else if (QuadeRix.TextHelper2.Matches<string, string>(QuadeRix.TransferEventsBase.EncodeValue<string>(typeName, 'Ɔ', 413), "textnocase", 761, 718))
						{
							type = QuadeRix.SortComparer.TextNoCase;
						}
					}
					// For sort "-rss:pubdate,rss:title" and type "date", the arrays become
					// attributes [rss:pubdate, rss:title], ascending [false, true] and types
					// [Date, Text].
					attributes[index] = name;
					ascending[index] = isAscending;
					types[index] = type;
				}
				System.Object comparer = new QuadeRix.SortComparer(attributes, ascending, types);
				// The comparer orders by the first attribute and uses later attributes only to
				// break ties.
				QuadeRix.ProxySettings2.SortWithComparer<System.Collections.IComparer, System.Collections.ArrayList>(items, (QuadeRix.SortComparer) comparer, 773, 886);
				for (int index = 0; index < items.GetCount(); index++)
				{
					RSBItem item = (RSBItem) items.GetItem(index);
					// Each sorted item is copied into the output item and then pushed, so the
					// output order follows items.
					context.GetOutputItem().CopyFrom(item);
					context.PushItem();
				}
			}
			finally
			{
				QuadeRix.FeedRequestHelpers.RestoreProxySettings(context, (QuadeRix.RequestState) proxyState);
			}
		}
		
		/// <summary> The interface used by the SDK to call back with events. </summary>
		public void  FireItem(RSBItem item)
		{
			// The incoming item is copied into a new item created from Context, and only the copy
			// is added to items.
			System.Object copy = Context.CreateItem();
			((RSBItem)copy).CopyFrom(item);
			QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(items, copy as RSBItem, 494, 395);
		}
	}
}
