/*
 * Fetches the feeds named by indexed inputs, loads each into a table of a named or in-memory
 * database, runs the sql input over those tables and pushes one output item per result row. Exec
 * sets the order: ProcessFeedInput fetches and names the feeds, GetConnection builds the tables
 * inside a transaction begun on the connection, and the query then reads the rows back. GetNames
 * and the tables map keep derived table names unique within one instance. AsyncState carries one
 * feed fetch with its contexts and completion event.
 */
using System;
using System.Collections;
using System.Text;
using MelmeTro;
using System.Threading;
using Basic;
using System.Data.Common;

namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Feed operation that loads one or more feeds into database tables and runs an SQL query over them.
	/// </summary>
	public class Sql : FeedOp, RSBOperation
	{
		/// <summary>
		/// Inputs ending in # are indexed, so the feed, user, password, auth and alias at the same
		/// index describe one feed in ProcessFeedInput.
		/// </summary>
		public string Info()
		{
			return "<rsb:info desc='Gets one or more feeds and allows querying their data using SQL.'>" +
				"<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" +
				"<input name='sql' desc='The SQL query. Use double-quotes, square brackets, or grave accents to quote identifiers that contain special characters. e.g. \"rsb:name\", [rsb:name] or `rsb:name`.' required='true'/>" +
				"<input name='feed#' desc='The urls of the feeds o which the SQL query should be executed.'/>" +
				"<input name='feedalias#' desc='The table name to be given to a feed. If none is provided, the operation name or the domain name will be used.'/>" +
				"<input name='database' desc='The name of the database in which the feeds should be stored. This parameter can be used to keep the feed results around for more than one call.'/>" +
				"<input name='separator' desc='The separator to be used separate the values of multi-valued attributes.' default=','/>" +

				"<input name=user# desc='The user requesting authentication.'/>" +
				"<input name=password# desc='The password to use for authentication.'/>" +
				"<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
				"<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
				"<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
				"<input name=proxy_server desc='The proxy server to use.'/>" +
				"<input name=proxy_port desc='The proxy port to use.'/>" +
				"<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
				"<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
				"<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
				"<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +

				"<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +

				"<output name='*:*' desc='Attributes from the feeds specified.'/>" +
				"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			// The context is stored in a field because ProcessFeedInput and GetConnection read
			// inputs through it.
			this.ctx = ctx;

			ArrayList feeds = ProcessFeedInput();
			Db conn = null;

			try
			{
				conn = GetConnection(feeds);

				string query = (string)ctx.GetInput("sql");
				// An empty query returns only after the feeds are already fetched and loaded, and
				// the finally block still runs.
				if (string.IsNullOrEmpty(query)) return;

				conn.Prepare(query);
				conn.Open();
				while (conn.Read())
				{
					int count = conn.FieldCount;
					for (int i = 0; i < count; i++)
					{
						object o = conn[i];
						if (o != null)
						{
							// Column names pass through MkName so each becomes a usable output
							// attribute name.
							ctx.SetOutput(MkName(conn.FieldName(i)), o as string);
						}
					}
					ctx.PushItem();
				}
			}
			catch (RSBException rsb)
			{
				// Any RSBException from fetching, loading or querying is rethrown under the
				// feed:sql code, keeping the message and inner exception.
				throw new RSBException("feed:sql", rsb.Message, rsb.InnerException);
			}
			finally
			{
				// Only the in-memory database is closed here; a named database stays open in the
				// connections cache for later calls.
				if (boo)
				{
					Db.CloseDatabase(conn);
				}
			}
		}

		/// <summary>
		/// Keeps letters, digits and - _ : # and collapses each run of other characters into one
		/// underscore, e.g. "first name!" becomes "first_name_".
		/// </summary>
		private static string MkName(string name)
		{
			if (name == null || name.Length == 0) return name;

			StringBuilder sb = new StringBuilder();
			char last = '.';
			foreach (char c in name)
			{

				if (Char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == ':' || c == '#')
				{
					last = c;
					sb.Append(c);
				}
				else
				{

					if (last != '_')
					{
						sb.Append('_');
						last = '_';
					}
				}
			}

			// An original underscore followed by a replaced character can still leave a double
			// underscore, which this pass shortens.
			return sb.Replace("__", "_").ToString();
		}

		/// <summary>
		/// Returns a connection with one table per non-empty feed and one row per item, with a
		/// transaction begun on it.
		/// </summary>
		private Db GetConnection(ArrayList feeds)
		{
			object value2 = ctx.GetInput("separator");
			// A missing or empty separator falls back to a comma for joining multi-valued
			// attributes.
			if (value2 == null || ((string)value2).Length == 0)
			{
				value2 = ",";
			}

			Db conn = null;

			object value = ctx.GetInput("database");
			// A database name is normalized with IntOs.FS and is the key into the context's
			// connection cache, so later calls naming the same database reuse one connection.
			if (value is string && ((string)value).Length > 0)
			{
				value = IntOs.FS(((string)value));
				Hashtable cache = ((ContextImpl)ctx).GetConnectionsCache().Cache;

				if (cache.Contains(((string)value)))
				{
					conn = (Db)cache[(string)value];
				}
				else
				{
					conn = Db.OpenDatabase((string)value);
				}


				cache[(string)value] = conn;
			}
			else
			{
				// Without a database name the tables live only for this call, and the flag tells
				// Exec to close the connection.
				conn = Db.OpenDatabase(":memory:");
				boo = true;
			}

			Db.Begin(conn);

			int feedCount = feeds.Count;
			for (int i = 0; i < feedCount; i++)
			{
				ZFeed feed = (ZFeed)feeds[i];
				string tableName = feed.Name;
				// Reloading a feed replaces any table of the same name left from an earlier call
				// on a cached database.
				if (Db.TableExists(conn, (string)tableName))
				{
					Db.DropTable(conn, (string)tableName);
				}

				// An empty feed leaves no table at all, since the old one was already dropped.
				if (feed.Items.Count == 0) continue;

				// Column names come only from the first item of the feed.
				ArrayList columns = HubOps.Copy.Columns(GetFirstItem(((ZFeed)feed).Items[0]), false);
				Db.CreateTable(conn, columns, (string)tableName);

				object insert = Db.GetInsert(tableName, columns);
				conn.Prepare((string)insert);
				int itemCount = ((ZFeed)feed).Items.Count;

				for (int j = 0; j < itemCount; j++)
				{
					// Each item fills the prepared insert and Update writes that row; multi-valued
					// attributes are joined with the separator.
					HubOps.Copy.Insert(conn, GetFirstItem(((ZFeed)feed).Items[j]), columns, (string)value2);
					conn.Update();
				}
			}

			return conn;
		}

		/// <summary>
		/// Returns the item's source as a PQ, or null when the item is null or its source is of
		/// another type.
		/// </summary>
		private static PQ GetFirstItem(RSBItem item)
		{
			object value;
			value = item == null ? null : item.Source;
			return value as PQ;
		}

		/// <summary>
		/// Support method that processes the feed inputs and fetches each feed.
		/// </summary>
		private ArrayList ProcessFeedInput()
		{
			// Every feed's inputs are read before any fetch starts, and the nolocal check covers
			// all URLs first.
			bool isParallelFetch = IntIlu.IsTrue(ctx.GetInput("parallel"));
			int count = ctx.GetInputCount("feed");
			ArrayList result = new ArrayList();

			ArrayList feeds = new ArrayList();
			for (int i = 0; i < count; i++)
			{
				ZFeed feed = (ZFeed)new ZFeed();
				feed.Feed = ctx.GetInput("feed", i);
				feed.OriginalContext = feed.ContextUsed = ctx;
				feed.UserName = ctx.GetInput("user", i);
				feed.Password = ctx.GetInput("password", i);
				feed.Auth = ctx.GetInput("auth", i);

				// An explicit alias is used as the table name as given; only feeds without one get
				// a derived name.
				feed.Name = ctx.GetInput("feedalias", i);
				if (feed.Name == null || feed.Name.Length == 0)
				{
					GetNames(feed);
				}

				feeds.Add(feed);
				result.Add(feed.Feed);
			}

			if (result.Count > 0 && IntIlu.IsTrue(ctx.GetInput("nolocal")))
			{
				CheckLocalAccess((string[])result.ToArray(typeof(string)));
			}

			if (feeds.Count > 0)
			{
				// Feeds after the first are either queued for another thread or fetched one by one
				// here before the first.
				for (int i = 1; i < feeds.Count; i++)
				{
					if (isParallelFetch)
						FeedOp.ProcessFeedParamsAsync((ZFeed)feeds[i]);
					else
						((ZFeed)feeds[i]).Invoke();
				}

				// We can use ourselves (execution) for the first path.
				ZFeed feed = (ZFeed)feeds[0];
				// The first feed always runs on the calling thread.
				feed.Invoke();

				feed.DoneEvent.WaitOne();

				if (isParallelFetch)
				{
					// In parallel mode, errors caught on worker threads are raised here after the
					// first feed completes.
					FeedOp.CheckWorkerThreadExceptions((ZFeed[])feeds.ToArray(typeof(ZFeed)));
				}
			}

			return feeds;
		}

		/// <summary>
		/// Derives a table name from the feed URL with any query or fragment removed: the main host
		/// label for http URLs, the file name for script files, otherwise the whole string.
		/// </summary>
		private void GetNames(ZFeed feed)
		{
			object value = feed.Feed;

			if (!(value is string) || ((string)value) == "")
			{
				throw new RSBException("rsb:url_check", "The URL was null or empty.");
			}

			int iIndex = ((string)value).IndexOf("?", StringComparison.OrdinalIgnoreCase);
			int iIndex2 = ((string)value).IndexOf("#");
			// Picks whichever of ? and # comes first, e.g. "a#b?c" cuts at the #.
			int iIndex3 = iIndex2 != -1 && (iIndex == -1 || iIndex2 < iIndex) ? iIndex2 : iIndex;

			string sFeed = IntOs.FS((string)value);

			if (iIndex3 != -1)
			{
				sFeed = sFeed.Substring(0, iIndex3);
			}

			value = null;

			if ((sFeed).StartsWith("http://"))
			{
				Uri u = new Uri(feed.Feed, UriKind.Absolute);

				string[] parts = ((string)u.Host).Split('.');
				if (parts.Length == 0)
				{
					value = u.Host;
				}
				else if (parts.Length == 1)
				{
					value = parts[0];
				}
				else if (parts.Length == 2)
				{
					value = parts[0];
				}
				else
				{
					// For three or more labels the second-to-last is used, so "feeds.site.org"
					// gives "site"; with two labels the first is used.
					value = parts[parts.Length - 2];
				}
			}
			else if (((string)sFeed).EndsWith(".rsb", StringComparison.OrdinalIgnoreCase) ||
				sFeed.EndsWith(".rst", StringComparison.OrdinalIgnoreCase) ||
				sFeed.EndsWith(".rsd", StringComparison.OrdinalIgnoreCase) ||
				sFeed.EndsWith(".torratia", StringComparison.OrdinalIgnoreCase))
			{
				int iIndex1 = (((string)sFeed).LastIndexOfAny(new char[] { '\\', '/' })) + 1;
				value = (sFeed).Substring(iIndex1, ((string)sFeed).Length - 4 - iIndex1);
			}
			else
			{
				value = sFeed;
			}

			// On a clash the earlier feed becomes name1 if it still holds the bare name, and the
			// new one takes the first free numbered name, e.g. three "site" feeds end as site1,
			// site2, site3.
			if (tables.ContainsKey((string)value))
			{
				ZFeed tidd = (ZFeed)tables[(string)value];
				if (((string)value).Equals(tidd.Name))
				{
					tidd.Name = tidd.Name + "1";
				}

				int num = 2;
				string candidate;
				do
				{
					candidate = (string)value + num++;
				}
				while (tables.ContainsKey(candidate));
				value = candidate;
			}

			tables.Add((string)value, feed);
			feed.Name = (string)value;
		}

		/// <summary>
		/// Maps each derived table name to its feed for duplicate detection in GetNames.
		/// </summary>
		Hashtable tables = new Hashtable();


		/// <summary>
		/// True when GetConnection opened an in-memory database that Exec must close.
		/// </summary>
		bool boo = false;
	}

	/// <summary>
	/// Carries one feed fetch: the feed URL, the context used for the call, the event that signals
	/// completion and the last exception.
	/// </summary>
	public abstract class AsyncState : RSBCallback
	{
		public ManualResetEvent DoneEvent = new ManualResetEvent(false);

		public abstract void FireItem(RSBItem item);

		/// <summary>
		/// Applies the auth and proxy inputs to the context, calls the feed with this object
		/// receiving items, then restores the proxy settings even if the call throws.
		/// </summary>
		public virtual void Invoke()
		{
			FeedOp.ProcessFeedAuthParamInput(ContextUsed);
			object http = FeedOp.ProcessProxyParamInput(ContextUsed);

			try
			{
				ContextUsed.Call(Feed, ContextUsed.CreateItem(), this, ContextUsed.GetOutputItem(), ContextUsed.CreateItem());
			}
			finally
			{
				FeedOp.RestoreProxySettings(ContextUsed, http as HttpProxySettings);
			}
		}

		public Exception LastException;

		public RSBContext OriginalContext;
		public RSBContext ContextUsed;
		public string Feed;
	}
}
