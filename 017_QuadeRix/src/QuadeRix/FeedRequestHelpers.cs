/*
 * Runs SQL queries over data pulled from one or more feeds. Sql.Exec has FetchFeeds build one
 * NamedFeedRequest per feed input, fetch them on the calling thread or through the thread pool,
 * and collect each feed's items. LoadDatabase then writes each feed's items into a table named by
 * its alias, in an in-memory or named database, and the query's rows are pushed back out as items.
 * Each fetch goes through FeedRequest.Run, which registers credentials and swaps in proxy settings
 * on the server context, then restores the proxy afterwards. HttpFileService is a stream-only file
 * service over HTTP that reads or writes and rejects every other file operation.
 */
using MelmeTro;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using QuadeRix;
namespace QuadeRix
{
	/// <summary>
	/// Static helpers used by the feed requests, plus input-descriptor fragments; Sql inherits from
	/// it, and the instance Context field holds the context of the current Exec call.
	/// </summary>
	public class FeedRequestHelpers
	{
		/// <summary>
		/// Input descriptor fragments in the markup Info returns; names ending in '#' are the
		/// inputs the code reads per feed index, as GetInput("user", i) does.
		/// </summary>
		public const string NoLocalInput = "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>";
		public const string AuthInputs = "<input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
		public const string ProxyInputs = "<input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>";
		public const string FeedAuthInputs = "<input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/><input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
		public const string ParallelInput = "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>";
		public RSBContext Context = null;
		public static void ValidateRemoteFeeds(string[] feeds)
		{
			int i=0;
			while (i < feeds.Length)
			{
				string feed=feeds[i];
				if (!feed.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !feed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				{
					throw new MelmeTro.RSBException("feed:access_to_local_feed_denied", "Access to operations is restricted. Only remote feeds over HTTP/S may be accessed.");
				}
				i++;
			}
		}
		/// <summary>
		/// For each feed index i, registers a ServiceSettings on the server context that carries
		/// the i-th user, password, token and headers, with the feed URL as Link. The scheme is
		/// matched by prefix: basic maps to 0, digest to 1 and ntlm to 4; a null or other scheme
		/// leaves MaxItems as constructed.
		/// </summary>
		public static void ApplyFeedAuth(RSBContext context)
		{
			ScriptContext server=((OperationContext)context).GetServerContext();
			int i=0;
			while (i < context.GetInputCount("feed"))
			{
				string user=context.GetInput("user", i);
				string password=context.GetInput("password", i);
				string scheme=context.GetInput("auth", i);
				string authToken=context.GetInput("authtoken", i);
				string headers=context.GetInput("http_headers", i);
				ServiceSettings auth=new ServiceSettings();
				auth.Category=user;
				auth.Author=password;
				auth.Link=context.GetInput("feed", i);
				auth.Language=authToken;
				auth.Title=headers;
				if (scheme != null)
				{
					if (scheme.ToLower().StartsWith("basic", StringComparison.OrdinalIgnoreCase))
					{
						auth.MaxItems=0;
					}
					else  if (scheme.ToLower().StartsWith("digest", StringComparison.OrdinalIgnoreCase))
					{
						auth.MaxItems=1;
					}
					else  if (scheme.ToLower().StartsWith("ntlm", StringComparison.OrdinalIgnoreCase))
					{
						auth.MaxItems=4;
					}
				}
				// Registered once per feed, even when no credentials were given for that index.
				server.RegisterOperation(auth);
				i++;
			}
		}
		/// <summary>
		/// Acts only when proxy_server is supplied: it copies the eight current fields of the
		/// object from GetFormatting into a RequestState, overwrites them with the proxy_* inputs
		/// and returns the saved copy. Without proxy_server it returns null and changes nothing.
		/// Each call needs a matching RestoreProxySettings, as FeedRequest.Run does in a finally
		/// block, or the overrides stay in place for later calls.
		/// </summary>
		public static RequestState GetProxySettings(RSBContext context)
		{
			ScriptContext server=((OperationContext)context).GetServerContext();
			RequestState saved=new RequestState();
			RequestState result;
			if (context.GetInput("proxy_server") != null)
			{
				CertificateOptions proxy=server.GetFormatting();
				saved.Tag=proxy.Oid;
				saved.Label=proxy.Version;
				saved.Source=proxy.Policy;
				saved.Title=proxy.Extension;
				saved.Detail=proxy.Alias;
				saved.Reference=proxy.Signature;
				saved.Error=proxy.Purpose;
				saved.Key=proxy.Location;
				proxy.Oid=context.GetInput("proxy_server");
				proxy.Version=context.GetInput("proxy_user");
				proxy.Policy=context.GetInput("proxy_password");
				proxy.Extension=context.GetInput("proxy_port");
				proxy.Alias=context.GetInput("proxy_type");
				proxy.Signature=context.GetInput("proxy_auto");
				proxy.Purpose=context.GetInput("proxy_authscheme");
				proxy.Location=context.GetInput("proxy_ssl");
				result=saved;
			}
			else
			{
				result=null;
			}
			return result;
		}
		/// <summary>
		/// Writes each saved field back to the field it was read from in GetProxySettings (Tag to
		/// Oid, Label to Version, and so on). A null state, which GetProxySettings returns when no
		/// proxy was set, does nothing.
		/// </summary>
		public static void RestoreProxySettings(RSBContext context, RequestState saved)
		{
			if (saved == null)
			{
				return;
			}
			ScriptContext server=((OperationContext)context).GetServerContext();
			CertificateOptions proxy=server.GetFormatting();
			proxy.Oid=saved.Tag;
			proxy.Version=saved.Label;
			proxy.Policy=saved.Source;
			proxy.Extension=saved.Title;
			proxy.Signature=saved.Reference;
			proxy.Purpose=saved.Error;
			proxy.Location=saved.Key;
			proxy.Alias=saved.Detail;
		}
		/// <summary>
		/// Runs FetchFeedWorker for the request on a thread pool thread; the caller learns of
		/// completion only through request.Completed.
		/// </summary>
		internal static void QueueFeedFetch(FeedRequest request)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FetchFeedWorker), request);
		}
		/// <summary>
		/// Gives the request its own cloned context through FetchFeed before running it, so pooled
		/// fetches don't run on the caller's context. Any exception is kept in request.Error rather
		/// than rethrown on the pool thread. Completed is set in finally, so WaitForFeeds is
		/// released even when the fetch fails.
		/// </summary>
		internal static void FetchFeedWorker(object state)
		{
			FeedRequest request=(FeedRequest)state;
			try
			{
				try
				{
					request.CallContext=FetchFeed(request.SourceContext, request);
					request.Run();
				}
				catch (System.Exception ex)
				{
					request.Error=ex;
				}
			}
			finally
			{
				request.Completed.Set();
			}
		}
		/// <summary>
		/// Blocks until every request's Completed event is set. Requests run on the calling thread
		/// must have Completed set by hand, as FetchFeeds does for the first one, or this call
		/// never returns.
		/// </summary>
		internal static void WaitForFeeds(FeedRequest[] requests)
		{
			System.Threading.WaitHandle[] handles=new System.Threading.WaitHandle[requests.Length];
			int i=0;
			while (i < handles.Length)
			{
				handles[i]=requests[i].Completed;
				i++;
			}
			System.Threading.WaitHandle.WaitAll(handles);
		}
		/// <summary>
		/// Clones the server context with a CallbackItemHandler that reports items to callback,
		/// copies the original server's primary item into its "_input" item, and wraps the clone in
		/// a new OperationContext.
		/// </summary>
		public static RSBContext FetchFeed(RSBContext context, RSBCallback callback)
		{
			ScriptContext server=((OperationContext)context).GetServerContext();
			ScriptContext clone=server.Clone((IItemReporter)new CallbackItemHandler(callback), null, null);
			ChannelInfo input=server.GetOrCreateItem("_input");
			input.CopyFrom(server.PeekPrimaryItem(), true);
			return new OperationContext(clone);
		}
		public FeedRequestHelpers()
		{
		}
	}
}
namespace MelmeTro.FeedOps
{
	/// <summary>
	/// The feed SQL operation: Info describes its inputs and Exec runs it. Exec overwrites the
	/// inherited Context field, which FetchFeeds and LoadDatabase then read.
	/// </summary>
	public class Sql : QuadeRix.FeedRequestHelpers,MelmeTro.RSBOperation
	{
		/// <summary>The encoding of the given name; the last two arguments are not used.</summary>
		internal static System.Text.Encoding GetTextEncoding<T0>(T0 name, char check1, int check2) where T0 : class
		{
			// The cast throws InvalidCastException when name isn't a string, and GetEncoding
			// throws for a name it doesn't know.
			return System.Text.Encoding.GetEncoding((string)(object)name);
		}

		public string Info()
		{
			// Repeats verbatim the fragments in FeedAuthInputs, ProxyInputs, NoLocalInput and
			// ParallelInput, so a change to those constants doesn't reach this text.
			object info="<rsb:info desc='Gets one or more feeds and allows querying their data using SQL.'><ns prefix='feed' name='http://feeds.example/ns/v2/'/><input name='sql' desc='The SQL query. Use double-quotes, square brackets, or grave accents to quote identifiers that contain special characters. e.g. \"rsb:name\", [rsb:name] or `rsb:name`.' required='true'/><input name='feed#' desc='The urls of the feeds o which the SQL query should be executed.'/><input name='feedalias#' desc='The table name to be given to a feed. If none is provided, the operation name or the domain name will be used.'/><input name='database' desc='The name of the database in which the feeds should be stored. This parameter can be used to keep the feed results around for more than one call.'/><input name='separator' desc='The separator to be used separate the values of multi-valued attributes.' default=','/><input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/><input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
			return info as string;
		}
		public void Exec(RSBContext context)
		{
			this.Context=context;
			// Feeds are fetched before the try, so a fetch failure propagates without the feed:sql
			// wrapping and without the finally running.
			InsertionSortList requests=FetchFeeds();
			SqlDatabase database=null;
			try
			{
				database=LoadDatabase(requests);
				string sql=context.GetInput("sql");
				// An sql input of "true" stops once the feeds are loaded, which keeps them stored
				// in a named database for a later call; the finally still runs.
				if (string.Equals(sql, "true", StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				database.PrepareCommand(sql);
				database.ExecuteQuery();
				// Each result row becomes one output item emitted by PushItem. Only string values
				// are set as outputs; values that aren't strings, null included, produce no
				// output.
				while (database.HasRows())
				{
					int columnCount=database.FieldCount();
					int i=0;
					while (i < columnCount)
					{
						object value=database.GetObject(i);
						if ((value as string) != null)
						{
							// The output name is ToColumnName applied to database.GetString(i).
							context.SetOutput(ToColumnName(database.GetString(i)), value as string);
						}
						i++;
					}
					context.PushItem();
				}
			}
			catch (MelmeTro.RSBException ex)
			{
				// RSBExceptions from loading or querying are rethrown under the feed:sql code with
				// the original message; other exception types pass through unchanged.
				throw new MelmeTro.RSBException("feed:sql", ex.Message, ConnectionEventSink2.ComposeErrorText<RSBException>(ex, 246, 249));
			}
			finally
			{
				// Only an in-memory database opened for this call is closed; a named database
				// stays in server.locals so a later call can reuse it.
				if (this.temporaryDatabase)
				{
					DatabaseHelper.Close(database);
				}
			}
		}
		/// <summary>
		/// Keeps letters, digits and - _ : #, turns each run of other characters into one
		/// underscore, then replaces each "__" pair with "_". For "rsb name!" the space and the '!'
		/// each become '_', giving "rsb_name_". For "a _b" the space yields '_' and the kept '_'
		/// follows it, so "a__b" becomes "a_b". Null and empty names are returned unchanged.
		/// </summary>
		private static string ToColumnName(string name)
		{
			string result;
			if (name != null && name.Length > 0)
			{
				System.Text.StringBuilder builder=new System.Text.StringBuilder();
				// Starting at '.' rather than '_' lets a leading invalid character produce an
				// underscore.
				char previous='.';
				int i=0;
				while (i < name.Length)
				{
					char c=name[i];
					if (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == ':' || c == '#')
					{
						previous=c;
						builder.Append(c);
					}
					else  if (previous != '_')
					{
						builder.Append('_');
						previous='_';
					}
					i++;
				}
				result=builder.Replace("__", "_").ToString();
			}
			else
			{
				result=name;
			}
			return result;
		}
		/// <summary>
		/// Picks the database, then rebuilds one table per feed, named by its alias. An existing
		/// table is dropped first, the columns come from the feed's first item only, and the
		/// statement from BuildInsert is prepared once and executed once per item, with separator
		/// (default ",") passed to WriteJoinedRows. A feed that returned no items is left without a
		/// table.
		/// </summary>
		private SqlDatabase LoadDatabase(InsertionSortList requests)
		{
			string databaseName=this.Context.GetInput("database");
			string separator=this.Context.GetInput("separator");
			if (separator == null || separator.Length <= 0)
			{
				separator=",";
			}
			SqlDatabase database=null;
			if (databaseName != null && databaseName.Length > 0)
			{
				// Names are lowercased, so "News" and "news" share one database. An entry already
				// in server.locals is reused, otherwise a new database is opened, and either way
				// it is stored back under that name.
				databaseName=databaseName.ToLower();
				ScriptContext server=((OperationContext)this.Context).GetServerContext();
				if (server.locals.ContainsKey(databaseName))
				{
					database=(SqlDatabase)server.locals[databaseName];
				}
				else
				{
					database=DatabaseHelper.Open(databaseName);
				}
				server.locals.Set(databaseName, database);
			}
			else
			{
				// Without a name the database lasts only for this call, and the flag tells Exec to
				// close it.
				database=DatabaseHelper.Open(":memory:");
				this.temporaryDatabase=true;
			}
			DatabaseHelper.Initialize(database);
			int i=0;
			while (i < requests.GetCount())
			{
				NamedFeedRequest request=(NamedFeedRequest)requests.GetItem(i);
				string alias=request.Alias;
				if (DatabaseHelper.TableExists(database, alias))
				{
					DatabaseHelper.DropTable(database, alias);
				}
				if (request.Items.GetCount() > 0)
				{
					UntypedList columns=(UntypedList)CacheSerializer.CollectRows(ToElement((RSBItem)request.Items.GetItem(0)), false);
					DatabaseHelper.CreateTable(database, columns, alias);
					string insert=DatabaseHelper.BuildInsert(alias, columns);
					database.PrepareCommand(insert);
					int j=0;
					while (j < request.Items.GetCount())
					{
						CacheSerializer.WriteJoinedRows(database, ToElement((RSBItem)request.Items.GetItem(j)), columns, separator);
						database.ExecuteNonQuery();
						j++;
					}
				}
				i++;
			}
			return database;
		}
		/// <summary>
		/// Null stays null; any other item must be an ItemWrapper, and its record is returned.
		/// </summary>
		private static ChannelInfo ToElement(RSBItem item)
		{
			return (item == null) ? null : ((ItemWrapper)(object)item).GetRecord();
		}
		/// <summary>
		/// Builds one NamedFeedRequest per feed input, with that index's credentials and an alias,
		/// and checks the URLs against nolocal before any fetch starts. Requests 1 and up are run
		/// or queued first, and request 0 always runs last on the calling thread; with three
		/// sequential feeds the order is 1, 2, 0. In parallel mode the queued requests get cloned
		/// contexts and the call waits for them all, and their failures land in Error instead of
		/// being thrown here.
		/// </summary>
		private InsertionSortList FetchFeeds()
		{
			bool parallel=string.Equals(this.Context.GetInput("parallel"), "true", StringComparison.OrdinalIgnoreCase);
			int count=this.Context.GetInputCount("feed");
			InsertionSortList urls=new InsertionSortList();
			InsertionSortList requests=new InsertionSortList();
			int i=0;
			while (i < count)
			{
				NamedFeedRequest request=new NamedFeedRequest();
				request.Url=this.Context.GetInput("feed", i);
				request.SourceContext=this.Context;
				request.CallContext=this.Context;
				request.User=this.Context.GetInput("user", i);
				request.Password=this.Context.GetInput("password", i);
				request.AuthScheme=this.Context.GetInput("auth", i);
				request.Alias=this.Context.GetInput("feedalias", i);
				if (request.Alias == null || request.Alias.Length <= 0)
				{
					AssignAlias(request);
				}
				requests.Add(request);
				urls.Add(request.Url);
				i++;
			}
			if (urls.GetCount() > 0 && string.Equals(this.Context.GetInput("nolocal"), "true", StringComparison.OrdinalIgnoreCase))
			{
				FeedRequestHelpers.ValidateRemoteFeeds((string[])urls.ToArray(typeof(string)));
			}
			if (requests.GetCount() > 0)
			{
				int j=1;
				while (j < requests.GetCount())
				{
					if (parallel)
					{
						FeedRequestHelpers.QueueFeedFetch((NamedFeedRequest)requests.GetItem(j));
					}
					else
					{
						((NamedFeedRequest)requests.GetItem(j)).Run();
					}
					j++;
				}
				NamedFeedRequest first=(NamedFeedRequest)requests.GetItem(0);
				first.Run();
				// Request 0 never goes through FetchFeedWorker, so its Completed event is set here
				// for WaitForFeeds.
				first.Completed.Set();
				if (parallel)
				{
					FeedRequestHelpers.WaitForFeeds((NamedFeedRequest[])requests.ToArray(typeof(NamedFeedRequest)));
				}
			}
			return requests;
		}
		/// <summary>
		/// Derives a table name from the URL when no feedalias is given and makes it unique among
		/// the aliases this instance has assigned; explicit feedalias values aren't recorded in
		/// aliases.
		/// </summary>
		private void AssignAlias(NamedFeedRequest request)
		{
			object url=request.Url;
			if (!(url is string) || url.ToString().Length == 0)
			{
				throw new RSBException("rsb:url_check", "The URL was null or empty.");
			}
			int queryIndex=url.ToString().IndexOf('?');
			int fragmentIndex=url.ToString().IndexOf('#');
			int end;
			// The cut point is '#' only when it comes before a '?'; otherwise it is the '?' index.
			// With a '#' but no '?', end is -1 and nothing is cut.
			if (fragmentIndex != -1 && fragmentIndex < queryIndex)
			{
				end=fragmentIndex;
			}
			else
			{
				end=queryIndex;
			}
			string path=url.ToString().ToLower();
			if (end != -1)
			{
				path=path.Substring(0, end);
			}
			string alias=null;
			if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				System.Uri uri=new System.Uri(url.ToString(), System.UriKind.Absolute);
				string[] parts=uri.Host.Split(new char[]{'.'});
				if (parts.Length == 0)
				{
					alias=uri.Host;
				}
				else  if (parts.Length == 1)
				{
					alias=parts[0];
				}
				else  if (parts.Length == 2)
				{
					alias=parts[0];
				}
				else
				{
					alias=parts[parts.Length - 2];
				}
			}
			else  if (path.EndsWith(".rsb") || path.EndsWith(".rst") || path.EndsWith(".rsd") || path.EndsWith(".torratia"))
			{
				// Takes the name after the last slash or backslash and drops its last four
				// characters, so "c:\ops\news.rsb" gives "news".
				int start=Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/')) + 1;
				alias=path.Substring(start, path.Length - 4 - start);
			}
			else
			{
				alias=path;
			}
			// On a clash, the request that first took the bare alias is renamed with suffix 1
			// while its key stays the bare alias, and the new request gets the lowest free suffix
			// from 2. Three feeds from example.com end up as example1, example2 and example3: the
			// third finds the holder already renamed, skips the rename, sees example2 taken and
			// takes example3.
			if (aliases.ContainsKey(alias))
			{
				NamedFeedRequest existing=(NamedFeedRequest)aliases.Get(alias);
				if (alias.Equals(existing.Alias))
				{
					existing.Alias=existing.Alias + "1";
				}
				int number=2;
				while (true)
				{
					string candidate=alias + (number++).ToString();
					if (!aliases.ContainsKey(candidate))
					{
						alias=candidate;
						break;
					}
				}
			}
			aliases.Add(alias, request);
			request.Alias=alias;
		}
		/// <summary>
		/// Maps each automatically assigned alias to its request; only AssignAlias reads or writes
		/// it.
		/// </summary>
		private ObjectTable aliases=new ObjectTable();
		/// <summary>
		/// Set when LoadDatabase opens an in-memory database; Exec closes the database only in that
		/// case.
		/// </summary>
		private bool temporaryDatabase=false;
		public Sql()
		{
		}
	}
}
namespace QuadeRix
{
	/// <summary>
	/// One feed fetch: Run calls the feed URL on CallContext with this object as the callback, so
	/// each item the feed produces arrives at FireItem. Completed starts unset and Error starts
	/// null; FetchFeedWorker fills both in for pooled runs.
	/// </summary>
	public abstract class FeedRequest : RSBCallback
	{
		public System.Threading.ManualResetEvent Completed=new System.Threading.ManualResetEvent(false);
		public System.Exception Error;
		public RSBContext SourceContext;
		public RSBContext CallContext;
		public string Url;
		internal string Label;
		public abstract void FireItem(RSBItem item);
		/// <summary>
		/// Registers credentials for every feed input of CallContext, not just this one, then
		/// applies proxy overrides; the finally restores the proxy even when the call throws.
		/// </summary>
		public virtual void Run()
		{
			FeedRequestHelpers.ApplyFeedAuth(CallContext);
			RequestState saved=FeedRequestHelpers.GetProxySettings(CallContext);
			try
			{
				((OperationContext)CallContext).Call(this.Url, CallContext.CreateItem(), this as RSBCallback, CallContext.GetOutputItem(), CallContext.CreateItem());
			}
			finally
			{
				FeedRequestHelpers.RestoreProxySettings(CallContext, saved);
			}
		}
		protected FeedRequest()
		{
		}
	}
	/// <summary>
	/// Collects each item the feed reports into Items, and may register this request's own
	/// credentials before the base fetch.
	/// </summary>
	internal class AuthenticatedFeedRequest : FeedRequest
	{
		public InsertionSortList Items=new InsertionSortList();
		public string User;
		public string Password;
		public string AuthScheme;
		public ChannelInfo Session=null;
		public override void Run()
		{
			// Registers only when user, password and scheme are all set. Only the basic and digest
			// prefixes set MaxItems, so any other scheme is registered with MaxItems as
			// constructed.
			if (this.User != null && this.Password != null && this.AuthScheme != null)
			{
				ServiceSettings auth=new ServiceSettings();
				auth.Category=this.User;
				auth.Author=this.Password;
				auth.Link=base.Url;
				if (this.AuthScheme.StartsWith("basic", StringComparison.OrdinalIgnoreCase))
				{
					auth.MaxItems=0;
				}
				else  if (this.AuthScheme.StartsWith("digest", StringComparison.OrdinalIgnoreCase))
				{
					auth.MaxItems=1;
				}
				ScriptContext server=((OperationContext)CallContext).GetServerContext();
				server.RegisterOperation(auth);
			}
			base.Run();
		}
		/// <summary>
		/// Stores a copy made in CallContext rather than the item passed in, and records the
		/// server's top item as Session on the first item only.
		/// </summary>
		public override void FireItem(RSBItem item)
		{
			RSBItem copy=CallContext.CreateItem();
			if (this.Session == null)
			{
				this.Session=((OperationContext)CallContext).GetServerContext().PeekTopItem();
			}
			copy.CopyFrom(item);
			this.Items.Add(copy);
		}
	}
}
namespace QuadeRix
{
	/// <summary>
	/// Alias is the table name LoadDatabase gives this feed.
	/// </summary>
	internal sealed class NamedFeedRequest : QuadeRix.AuthenticatedFeedRequest
	{
		public string Alias;
	}
}
namespace QuadeRix
{
	internal sealed partial class HttpFileService : RSBFileService
	{
		/// <summary>
		/// Mode may ask for reading or writing but not both, and never '+'. A mode with 'w' returns
		/// an HttpWriteStream over the unsent request; any other mode sends the request at once and
		/// returns the response body stream. The path must be a URL for which WebRequest.Create
		/// yields an HttpWebRequest, or the cast fails.
		/// </summary>
		public System.IO.Stream Open(string path, string mode, bool overwrite)
		{
			if (mode.IndexOf('w') >= 0 && mode.IndexOf('r') >= 0)
			{
				throw new NotSupportedException("Can't read and write to HTTP files at the same time");
			}
			if (mode.IndexOf('+') >= 0)
			{
				throw new System.NotSupportedException("Appending to HTTP files not supported at this time");
			}
			System.Net.HttpWebRequest request=(System.Net.HttpWebRequest)System.Net.WebRequest.Create(path);
			UnsetElement.ConfigureWebRequest<System.Net.WebRequest>(request, true, 2, '\u0002');
			if (mode.IndexOf('w') >= 0)
			{
				return new HttpFileService.HttpWriteStream(request);
			}
			System.Net.HttpWebResponse response=(System.Net.HttpWebResponse)request.GetResponse();
			return response.GetResponseStream();
		}
		/// <summary>
		/// Moving, deleting, creating directories and reading modification times aren't available
		/// over HTTP; each of these throws NotSupportedException.
		/// </summary>
		public void Move(string source, string destination)
		{
			throw new System.NotSupportedException("Move() not supported for HTTP access");
		}
		public void Delete(string path)
		{
			throw new System.NotSupportedException("Delete() not supported for HTTP access");
		}
		public void CreateDir(string path)
		{
			throw new System.NotSupportedException("CreateDir() not supported for HTTP access");
		}
		public string GetFileName(string path)
		{
			System.Uri uri=new System.Uri(path);
			string absolutePath=uri.AbsolutePath;
			return absolutePath.Substring(absolutePath.LastIndexOf('/') + 1);
		}
		public long GetLastModified(string path)
		{
			throw new System.NotSupportedException("GetLastModified() not supported for HTTP access");
		}
		/// <summary>
		/// Appends 'w' to mode, so "r" becomes "rw" and Open rejects it.
		/// </summary>
		public System.IO.Stream OpenWrite(string path, string mode, bool overwrite)
		{
			return this.Open(path, mode + "w", overwrite);
		}
	}
}
