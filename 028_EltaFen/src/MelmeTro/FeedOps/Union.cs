/*
 * UnionState copies each item fired during a feed read into Items and keeps the cache manager's
 * meta item from the first one. Before invoking, it passes credentials from its own fields to the
 * cache manager's invalidate. SqlState adds only an Alias.
 */
using MelmeTro;

using System.Web;
using System.Collections;
using System.Runtime.CompilerServices;

using BeldeVioClass = MelmeTro.BeldeVio;

namespace MelmeTro.FeedOps
{
    internal class UnionState : AsyncState
    {
        public string User = null;
        public string Password = null;
        public string Auth = null;
        public ArrayList Items = new ArrayList();

        public MetaItem metaItem = null;

        /// <summary>
        /// Credentials come from fields set by the caller, not context inputs, and no lock is
        /// taken. Auth matching is case-sensitive; other values leave AuthType at its default.
        /// </summary>
        public override void Invoke()
		{
			if (User != null && Password != null && Auth != null)
			{
				AuthInfo au = new AuthInfo();
				au.UserName  = User;
				au.Password = Password;
				au.URL = Feed;
				if (Auth == "basic")
					au.AuthType = AuthenticationType.Basic;
				else if (Auth == "digest")
					au.AuthType = AuthenticationType.Digest;
                CacheManager cacheManager = ((EngineContext)ContextUsed).GetCacheManager();
				cacheManager.invalidate(au);
			}
			base.Invoke();
		}

		public override void FireItem(RSBItem item) 
		{
			RSBItem outItem = ContextUsed.CreateItem();
			// The meta item is fetched on the first fired item only and reused afterwards.
			if (metaItem == null)
			{
				metaItem = ((EngineContext)ContextUsed).GetCacheManager().GetMetaItem();
			}
			outItem.CopyFrom(item);
			Items.Add(outItem);
		}
	}


	// Below class is used by the sql rss operator.
	internal sealed class SqlState : UnionState
	{
		public string Alias;
	}
}
