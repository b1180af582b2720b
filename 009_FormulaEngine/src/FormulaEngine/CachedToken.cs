/*
 * Holds one cached credential handle along with a key built from user, domain and target, a
 * reference count and an expiry. Acquire and Release change the count under syncRoot, and IsInUse
 * and IsValid read the state under the same lock. FreeCredentials releases the handle and marks
 * the token invalid, so IsValid returns false afterward and cache lookups skip it.
 */
using System;

namespace FormulaEngine
{
	internal sealed class CachedToken
	{
		private string key;
		private nsoftware.Sys.Internal.Public.SecHandle credentialHandle;

		private int referenceCount;
		private bool valid;
		private DateTime expires;

		private object syncRoot;

		/*-----------------------------------------------------------------------*/
		public string GetKey()
		{
			string result = key;
			return result;
		}


		/*-----------------------------------------------------------------------*/
		public nsoftware.Sys.Internal.Public.SecHandle GetCredentialHandle()
		{
			nsoftware.Sys.Internal.Public.SecHandle result = credentialHandle;
			return result;
		}

		/*-----------------------------------------------------------------------*/
		public int Acquire()
		{
			int result;
			lock (syncRoot)
			{
				// Returns the count after the increment, so the first Acquire on an unused token
				// gives 1.
				result = ++referenceCount;
			}

			return result;
		}

		/*-----------------------------------------------------------------------*/
		public void Release()
		{
			lock (syncRoot)
			{
				referenceCount--;
			}
		}

		/*-----------------------------------------------------------------------*/
		public bool IsInUse()
		{
			bool result;

			lock (syncRoot)
			{
				result = (referenceCount > 0);
			}

			return result;
		}

		/*-----------------------------------------------------------------------*/
		public bool IsValid()
		{
			bool result;

			lock (syncRoot)
			{
				// The token counts as valid only while the flag is set and the expiry is later
				// than the current local time, so at the exact expiry instant it is already
				// expired.
				result = (valid && expires > DateTime.Now);
			}

			return result;
		}

		/*-----------------------------------------------------------------------*/
		public static string BuildKey(string userName, string domain, string target)
		{
			// The user and domain are prefixed with their lengths, so user "a" with domain null and
			// target "t" gives "1:a-0:-t", and parts containing '-' cannot give another's key.
			string result = (userName ?? "").Length + ":" + userName + "-" + (domain ?? "").Length + ":" + domain + "-" + target;
			return result;
		}


		/*-----------------------------------------------------------------------*/
		public void FreeCredentials()
		{
			lock (syncRoot)
			{
				// The null check turns a second call into a no-op, so the handle is freed at most
				// once.
				if (credentialHandle != null)
				{
					nsoftware.Sys.Internal.Public.SecurityBase.FreeCredentialsHandle(credentialHandle);
					credentialHandle = null;
					valid = false;
				}
			}
		}


	}

}
