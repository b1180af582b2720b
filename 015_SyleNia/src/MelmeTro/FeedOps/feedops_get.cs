#pragma warning disable 1591

namespace MelmeTro.FeedOps
{
	using System;
	using MelmeTro;
	using shared30f;

	/// <summary>
	/// Retrieves a feed, or the output of an operation, and adds its items to the context.
	/// When a cache file is given the feed is cached, and either all items or only the new ones are pushed.
	/// </summary>
	public class Get : MelmeTro.RSBOperation
	{
		/// <summary>
		/// Default Constructor for the Get Class
		/// </summary>
		public Get()
		{
		}
		/// <summary>
		/// Here is where the actual ResultSet gets filled out.  The context
		/// is filled out with Items during the running of this function and
		/// placed in the Request provided.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			// Container for the output; fetched items after the first are added to it.
			OutputItem _itemoutmaster = (OutputItem)((IBuilder)ctx).CreateItem();
			if (InputRestrictions.IsEnabled())
			{
				InputRestrictions.Verify(ctx, new string[] { "cachefile" });
			}
			// Declared outside the try so that finally can restore the proxy settings. It stays
			// null if setup throws before the assignment, and RestoreProxySettings then receives
			// null.
			object FeedOp_EnvVars = null;
			try
			{
				string[] _pathlist = new string[1];
				string _localita_path = ctx.GetMetaItem().GetAttr("_path");
				string _localita_cfilen = (string)(ctx.GetInput("cachefile"));
				// The feed URL is also put in _pathlist so CheckLocalAccess can check it when
				// nolocal is "true".
				string _xfeed = _pathlist[0] = ctx.GetInput("feed");
				string _localita_push = ctx.GetInput("push");

				// Load all the auth parameters.
				FeedOp.ProcessFeedAuthParamInput(ctx);
				FeedOp_EnvVars = FeedOp.ProcessProxyParamInput(ctx);
				if ("true".Equals(ctx.GetInput("nolocal")))
				{
					FeedOp.CheckLocalAccess(_pathlist);
				}
				// New items are found by comparing against the cache, so push=new without a
				// cachefile is refused before anything is fetched.
				if ("new".Equals(_localita_push) == true && _localita_cfilen == null)
				{
					throw new RSBException("feed:get", "Please specify a cache-file. A feed has to be cached to get 'new' items.");
				}

				FeedGetter _currFeedGet = new FeedGetter(_localita_path, _xfeed);
				_currFeedGet.FeedCacheFileName = ctx.MapPath(_localita_cfilen);
				_currFeedGet.CurrentStatus = FeedGetter.STATUS_NEW;

				// A push value other than "all" or "new" leaves the FeedGetter's own push mode.
				if ("all".Equals(_localita_push) == true)
				{
					_currFeedGet.PushMode = FeedGetter.PUSHMODE_ALL;
				}
				else if ("new".Equals(_localita_push) == true)
				{
					_currFeedGet.PushMode = FeedGetter.PUSHMODE_NEW;
				}

				// Produce our items.
				_currFeedGet.ProcessRSBItem(_itemoutmaster);

				FeedItem _rbsGroupItem = ((MetaItem)ctx.GetMetaItem()).CreateItem();
				_rbsGroupItem.SetAttr("*");

				// Item 0 is not output. Its attributes are copied to an item created from the meta
				// item, and its rsb:ecode or rsb:emessage mark a failed fetch. Only items from
				// index 1 are added to the output.
				FeedItem _itemoutclone = _currFeedGet.GetRSBItemAt(0);

				_rbsGroupItem.CopyFrom(_itemoutclone, false);

				for (int intAttIndex = 1; intAttIndex < _currFeedGet.GetItemCount(); intAttIndex++)
				{
					FeedItem _nextItem = _itemoutmaster.CreateItem();
					_nextItem.CopyFrom(_currFeedGet.GetRSBItemAt(intAttIndex), false);
					_itemoutmaster.AddItem(_nextItem);
				}

				string _localita_valore = _itemoutclone.GetAttr("rsb:ecode");
				string _localita_carrieroggetto = _itemoutclone.GetAttr("rsb:emessage");

				// The error is raised after the other items were added. Either attribute alone is
				// enough, and a missing code or message gets a default.
				if (_localita_valore != null || _localita_carrieroggetto != null)
				{
					if (_localita_valore == null) { _localita_valore = "feed:get"; }

					if (_localita_carrieroggetto == null) { _localita_carrieroggetto = "Error in retrieving feed " + _xfeed; }

					throw new RSBException(_localita_valore, _localita_carrieroggetto);
				}
			}
			finally
			{
				// Runs whether or not the fetch throws.
				FeedOp.RestoreProxySettings(ctx, FeedOp_EnvVars as HttpProxySettings);
			}
		}

		/// <summary>
		/// Provide information about this RSBOperation.
		/// This is where you provide the XMl PI for this Operation
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			return "<rsb:info desc='Gets a feed.'>" +
				"<ns prefix='feed' name='http://www.feedhub.example/ns?BeldeVio/v2/'/>" +
				
				"<input name=user desc='The user requesting authentication.'/>" +
				"<input name=password desc='The password to use for authentication.'/>" +
				"<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=authtoken desc='The authentication token to use for authentication.'/>" +
				"<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
				
				"<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
				"<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
				"<input name=proxy_server desc='The proxy server to use.'/>" +
				"<input name=proxy_port desc='The proxy port to use.'/>" +
				"<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
				"<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
				"<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
				
				"<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
				"<input name=feed desc='The url of the feed to fetch. This may also be the name of an operation.' required=true/>" +
				"<input name=cachefile desc='The cache to be used for this feed, if specified the feed is fetched and cached.'/>" +
				"<input name=uselink desc='If new items are requested and GUID is not available link will be used to determine if the item is available in the cached feed.' default='true'/>" +
				"<input name=push desc='The desired output, options being all and new. The options new is applicable only if a cachefile is also specified.' default='all' values='all,new'/>" +
				"<output name='*:*' desc='Attributes from the feeds specified.'/>" +
				"</rsb:info>";
		}
	}
	/// <summary>
	/// Proxy Settings
	/// </summary>
	public class HttpProxySettings
	{
		public string server;
		public string port;
		public string user;
		public string password;
		public string type;
		public string auto;
		public string auth;
		public string ssl;
	}
}
