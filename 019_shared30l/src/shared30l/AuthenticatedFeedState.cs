/*
 * Fetches a single feed on behalf of Diff, first applying that feed's own credentials. Invoke
 * reads the user, password and auth inputs under its prefix. When all three are set, it registers
 * them with the session and then runs the base fetch. FireItem buffers a copy of each item instead
 * of pushing it, so Diff can compare both feeds after they finish.
 */
using System;

using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l
{
	internal sealed class AuthenticatedFeedState : AsyncState
	{
		public string authPrefix;
		public FeedList resultItems = new FeedList();

		public override void Invoke()
		{
			// Diff can run two of these at once on the same context, so reading inputs and adding
			// the registration are serialized on that context.
			lock (OriginalContext)
			{
				string user = OriginalContext.GetInput(authPrefix + "user");
				string password = OriginalContext.GetInput(authPrefix + "password");
				string auth = OriginalContext.GetInput(authPrefix + "auth");

				if (user != null && password != null && auth != null)
				{
					NativeInteropHelpers registration = new NativeInteropHelpers();
					registration.Password = user;
					registration.StoreLocation = password;
					registration.SubjectName = Feed;

					// The scheme name is matched without regard to case. Any other value leaves
					// Handle unchanged, but the registration is still added.
					if ("basic".Equals(auth.ToLower()))
						registration.Handle = 0;
					else if ("digest".Equals(auth.ToLower()))
						registration.Handle = 1;
					else if ("ntlm".Equals(auth.ToLower()))
						registration.Handle = 4;

					QuerySession session = ((RssScriptContext)ContextUsed).GetContext();
					session.AddRegistration(registration);
				}
			}

			base.Invoke();
		}

		public override void FireItem(RSBItem item)
		{
			// A copy is stored, and it is made through ContextUsed.
			RSBItem copiedItem = ContextUsed.CreateItem();
			copiedItem.CopyFrom(item);

			resultItems.Add(copiedItem);
		}
	}
}
