/*
 * Outputs the items of one feed that have no match in a base feed. Exec fetches both feeds through
 * FeedRequest objects, optionally fetching the base on another thread, then passes every feed item
 * and then every base item through FireItem. FireItem builds a key from the filter attributes: in
 * the first pass it records one group per new key, and in the second pass it deletes any group
 * whose key a base item reproduces. Each group left in feeditems becomes one output item.
 * FeedRequest applies per-feed credentials from prefixed inputs before fetching and keeps copies
 * of the fetched items.
 */
using System;
using System.Threading;
using MelmeTro;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FeedOps
{
	public class Diff : FeedOp, RSBOperation
	{
		/// <summary>
		/// Maps each match key built by FireItem to its DiffGroup; after both passes it holds only
		/// the unmatched feed items.
		/// </summary>
		private ArgumentTable feeditems = new ArgumentTable();
		/// <summary>
		/// Attribute names from the filter input; their order fixes the order of parts in each key.
		/// </summary>
		private ObjectList diffby = new ObjectList();
		private string feed1 = "";
		private string feed2 = "";
		/// <summary>
		/// Running position within the current feed, used in keys for items lacking a filter
		/// attribute; reset between the two passes.
		/// </summary>
		private int itemCount = 0;
		/// <summary>
		/// True while feed items are being processed (add groups), false for base items (remove
		/// groups).
		/// </summary>
		internal bool feedSuper = true;


		public string Info()
		{
			return "<rsb:info desc='Gets the difference between two feeds, " +
				"returning items that are present in feed but not in base.'>" +
				"<ns prefix='feed' name='http://www.feedtools.example/ns?BeldeVio/v2/'/>" +

				"<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
				"<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
				"<input name=proxy_server desc='The proxy server to use.'/>" +
				"<input name=proxy_port desc='The proxy port to use.'/>" +
				"<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
				"<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
				"<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +

				"<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +

				"<input name=feed desc='The url of the feed that is the superset.' required=true/>" +
				"<input name=base desc='The url of the feed that is the subset.' required=true/>" +

				"<input name=feed:user desc='The user requesting authentication.'/>" +
				"<input name=feed:password desc='The password to use for authentication.'/>" +
				"<input name=feed:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +

				"<input name=base:user desc='The user requesting authentication.'/>" +
				"<input name=base:password desc='The password to use for authentication.'/>" +
				"<input name=base:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +

				"<input name=filter desc='A comma separated list of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +

				"<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +

				"<output name='feed:source' desc='The source feed of the item.' />" +
				"<output name='*:*' desc='Attributes from the feeds specified.'/>" +

				"</rsb:info>";
		}

		/// <summary>
		/// Holds the first feed item seen for a key and the list of source urls reported as
		/// feed:source.
		/// </summary>
		internal sealed class DiffGroup
		{
			public RSBItem Item;
			public ItemList Feeds = new ItemList();
		}

		internal sealed class LocalFlags
		{
			internal string Label;
			internal bool Enabled;
		}

		public void Exec(RSBContext ctx)
		{
			if (ValueConverter.d())
				ValueConverter.db(ctx, null);

			string[] feeds = new string[2];

			// Base fetch starts first so that, in parallel mode, it overlaps with fs1.Invoke
			// running on this thread.
			bool inParallel = ListFormatters.TryGetBool(ctx.GetInput("parallel"), 562, 'ɲ');

			diffby = ValueConverter.di(ctx.GetInput("filter"), " ,");

			FeedRequest fs1 = new FeedRequest();
			fs1.ContextUsed = fs1.OriginalContext = ctx;
			fs1.Feed = feed1 = ctx.GetInput("feed");
			fs1.Prefix = "feed" + ":";

			FeedRequest fs2 = new FeedRequest();
			fs2.ContextUsed = fs2.OriginalContext = ctx;
			fs2.Feed = feed2 = ctx.GetInput("base");
			fs2.Prefix = "base" + ":";

			feeds[0] = feed1;
			feeds[1] = feed2;

			if (S3FileService.S3Location.StringEquals("true", ctx.GetInput("nolocal"), 563, 585))
				CheckLocalAccess(feeds);

			if (inParallel)
				CallAsync(fs2);
			else 
				fs2.Invoke();

			fs1.Invoke();

			// Exec must wait before reading fs2.Sources; a captured exception is rethrown as an
			// RSBException tagged feed:diff.
			if (inParallel)
				fs2.DoneEvent.WaitOne();
			if (inParallel && fs2.LastException != null)
				throw new RSBException("feed:diff", ArchiveException.k(fs2.LastException));

			// All feed items must be fired before any base item, since base items can only remove
			// groups that already exist.
			for (int i = 0; i < fs1.Sources.t(); i++)
			{
				RSBItem item = (RSBItem)fs1.Sources.L(i);
				FireItem(item);
			}

			// Resetting here gives base items missing an attribute keys like b1, b2, which differ
			// from the feed's f1, f2.
			itemCount = 0;
			feedSuper = false;

			for (int i = 0; i < fs2.Sources.t(); i++)
			{
				RSBItem item = (RSBItem)fs2.Sources.L(i);
				this.FireItem(item);
			}

			ListCursor en = feeditems.i();

			while (en.HasNext())
			{
				// Clears attributes left from the previous group so they don't leak into this
				// output item.
				ctx.GetOutputItem().ClearAttrs("*");

				string key = (string)en.Next();
				DiffGroup group = (DiffGroup)feeditems.X(key);

				ctx.SetOutput("feed:count", "" + group.Feeds.t());
				for (int i = 0; i < group.Feeds.t(); i++)
				{
					ctx.SetOutput("feed:source", (string)group.Feeds.L(i), i);
				}

				ctx.GetOutputItem().CopyFrom(group.Item);

				ctx.PushItem();

			}

		}


		/// <summary>
		/// With filter "rss:guid", an item whose guid is 42 gets key "rss:guid:42"; with several
		/// values they are concatenated without separators after "name:".
		/// </summary>
		public void FireItem(RSBItem item)
		{
			RSBItem newitem = item;
			String hash = "";
			itemCount++;
			for (int i = 0; i < diffby.t(); i++)
			{
				String name = (String)diffby.v(i);
				hash += name + ":";

				// When an item lacks an attribute, its running position stands in, so such items
				// never collapse together, within one feed or across both.
				if (item.GetAttrCount(name) == 0)
				{
					hash += (feedSuper ? "f" : "b") + itemCount;
				}

				for (int j = 0; j < item.GetAttrCount(name); j++)
				{
					hash += item.GetAttr(name, j);
				}
			}

			// In the feed pass a repeated key is ignored, so the first item wins; in the base pass
			// a base item with no matching group changes nothing.
			DiffGroup group = (DiffGroup)feeditems.X(hash);
			if (group == null)
			{
				if (feedSuper)
				{
					group = new DiffGroup();
					group.Item = newitem;
					group.Feeds.Add(feed1);

					feeditems.p(hash, group);
				}
			}
			else
			{
				if (!feedSuper) {
					feeditems.J(hash);
				}
			}
		}
	}

}

namespace EltaFen
{
	internal sealed class FeedRequest : MelmeTro.FeedOps.AsyncState
	{
		public string Prefix;
		public ItemList Sources = new ItemList();

		/// <summary>
		/// The lock on the shared context keeps the credential reads and session binding of the two
		/// requests from interleaving when one runs on another thread.
		/// </summary>
		public override void Invoke()
		{
			MelmeTro.RSBContext lockTarget = this.OriginalContext;
			bool locked = false;
			try
			{
				Monitor.Enter(lockTarget);
				locked = true;
				string user = OriginalContext.GetInput(Prefix + "user");
				string pass = OriginalContext.GetInput(Prefix + "password");
				string authscheme = OriginalContext.GetInput(Prefix + "auth");

				// Credentials are applied only when user, password and auth are all given, e.g.
				// feed:user, feed:password and feed:auth for the feed request.
				if (user != null && pass != null && authscheme != null)
				{
					ConnectionOptions authentication = new ConnectionOptions();
					authentication.Database = user;
					authentication.Token = pass;
					authentication.Password = Feed;
					// Scheme names are compared in lower case; basic sets Retries to 0, digest to
					// 1, ntlm to 4, and any other name leaves Retries unchanged.
					if (S3FileService.S3Location.StringEquals(authscheme.ToLower(), "basic", 191, 197))
					{
						authentication.Retries = 0;
					}
					else if (S3FileService.S3Location.StringEquals(authscheme.ToLower(), "digest", 484, 414))
					{
						authentication.Retries = 1;
					}
					else if (S3FileService.S3Location.StringEquals(authscheme.ToLower(), "ntlm", 689, 715))
					{
						authentication.Retries = 4;
					}

					object authManager = ((OperationContext)(object)ContextUsed).GetSession();
					(authManager as BusContext).SetBinding(authentication);
				}
			}
			finally
			{
				if (locked) Monitor.Exit(lockTarget);
			}
			// Runs after the lock is released, so fetching itself is not serialized.
			base.Invoke();
		}

		/// <summary>
		/// Stores a copy made by ContextUsed in Sources, which Exec reads after Invoke returns.
		/// </summary>
		public override void FireItem(MelmeTro.RSBItem item)
		{
			object newItem = ContextUsed.CreateItem();
			(newItem as MelmeTro.RSBItem).CopyFrom(item);
			Sources.Add(newItem);
		}
	}
}
