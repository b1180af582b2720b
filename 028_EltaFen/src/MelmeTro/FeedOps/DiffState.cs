using MelmeTro;

using System.Web;
using System.Collections;

using BeldeVioClass = MelmeTro.BeldeVio;


namespace MelmeTro.FeedOps
{
	/// Diff Autentication Invoke.
	internal class DiffState : AsyncState
	{ 

		public ArrayList Items = new ArrayList();
		
		public string AuthPrefix = null;

		/// <summary>
		/// The lock on the shared context keeps the reading of credentials and the cache update for
		/// each feed in order.
		/// </summary>
		public override void Invoke()  { 
			// Needs to lock the the Original Context here
			// as we need to synchronize the invocation
			// order
			lock(OriginalContext)
			{
				// AuthPrefix lets each feed read its own user, password and auth inputs. The auth
				// match here ignores case and also accepts "ntlm".
				string user = OriginalContext.GetInput(AuthPrefix + "user");
				string password = OriginalContext.GetInput(AuthPrefix + "password");
				string auth = OriginalContext.GetInput(AuthPrefix + "auth");
				
				if (user != null && password != null && auth != null)
				{
					AuthInfo au = new AuthInfo();
					au.UserName  = user;
					au.Password = password;
					au.URL = Feed;
					if (string.Compare(auth, "basic", true) == 0)
						au.AuthType = AuthenticationType.Basic;
					else if (string.Compare(auth, "digest", true) == 0)
						au.AuthType = AuthenticationType.Digest;
					else if (string.Compare(auth, "ntlm", true) == 0)
						au.AuthType = AuthenticationType.NTLM;
					
                    CacheManager cacheManager = ((EngineContext)ContextUsed).GetCacheManager();
					cacheManager.invalidate(au);
				}
			}
			base.Invoke();
		}

		public override void FireItem(RSBItem item) 
		{
			// Cloning wont copy the bindings.. we need to do that!!
			RSBItem outItem = ContextUsed.CreateItem();
			outItem.CopyFrom(item);
			Items.Add(outItem);
		}
	}
}
