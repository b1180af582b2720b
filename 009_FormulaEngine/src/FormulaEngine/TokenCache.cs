using System.Collections;

namespace FormulaEngine
{
	internal sealed class TokenCache
	{
		private System.Collections.ArrayList tokens = new ArrayList();

		/*-----------------------------------------------------------------------*/
		public CachedToken FindToken(string userName, string domain, string target)
		{
			string key = CachedToken.BuildKey(userName, domain, target);

			lock (this)
			{
				// Linear scan; the first entry whose key matches and is still valid wins, and
				// expired duplicates are skipped.
				foreach (CachedToken token in this.tokens)
				{
					if (key == token.GetKey() && token.IsValid())
					{
						return token;
					}
				}
			}

			return null;
		}

		/*-----------------------------------------------------------------------*/
		public void RemoveExpired()
		{
			lock (this)
			{
				// Walks backwards so RemoveAt does not shift entries not yet visited.
				for (int i = this.tokens.Count - 1; i >= 0; i--)
				{
					CachedToken token = (CachedToken)tokens[i];
					// Removes any entry that is currently unused, so even a still-valid token is
					// dropped once no client holds it; an expired token still held is kept.
					if (!token.IsInUse())
					{
						tokens.RemoveAt(i);
						// Freed after removal and inside the cache lock, so FindToken cannot hand
						// out a handle being freed.
						token.FreeCredentials();
					}
				}
			}

		}


	}
}
