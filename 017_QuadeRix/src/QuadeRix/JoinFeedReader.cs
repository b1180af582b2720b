using System;
using MelmeTro;

namespace QuadeRix
{
    // callback class that collects the items of one of the joined feeds
    internal sealed class JoinFeedReader : FeedRequest
	{
		public UntypedList Results = new UntypedList();

		internal JoinFeedReader(RSBContext ctx, string url, string prefix)
		{
			SourceContext = ctx;
			// A context of its own, so the called feed builds its items on a fresh output item rather than
			// on the join's, which holds the join's inputs.
			CallContext = FeedRequestHelpers.FetchFeed(ctx, this);
			Url = url;
			Label = prefix;
		}

		public override void FireItem(RSBItem item)
		{
			// Each item is copied into an item owned by this context before being kept.
			object oitem = CallContext.CreateItem();
			try
			{
				((RSBItem)oitem).CopyFrom((RSBItem)item);
			}
			catch (RSBException)
			{
			}
			Results.Add((RSBItem)oitem);
		}

		public override void Run()
		{
			RSBContext ctx = SourceContext;
			// The context is locked because in parallel mode this runs on a worker thread while
			// the master reader uses the same context.
			lock (ctx)
			{
				// Label is the input prefix, so "master:" reads "master:user", "master:password"
				// and "master:auth".
				object user = ctx.GetInput(Label + "user");
				object password = ctx.GetInput(Label + "password");
				object auth = ctx.GetInput(Label + "auth");
				// A login is registered only when user, password and auth are all given.
				if (user != null && password != null && auth != null)
				{
					ServiceSettings loginReq = new ServiceSettings();
					loginReq.Category = (string)user;
					loginReq.Author = (string)password;
					loginReq.Link = Url;
					if ("basic".Equals((string)auth, StringComparison.InvariantCultureIgnoreCase))
					{
						loginReq.MaxItems = 0;
					}
					else if ("digest".Equals((string)auth, StringComparison.InvariantCultureIgnoreCase))
					{
						loginReq.MaxItems = 1;
					}
					ScriptContext server = ((OperationContext)CallContext).GetServerContext() as ScriptContext;
					server.RegisterOperation(loginReq);
				}
			}
			base.Run();
		}
	}
}
