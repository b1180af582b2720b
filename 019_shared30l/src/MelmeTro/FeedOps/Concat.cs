/*
 * Implements an operation that concatenates several feeds into one output stream. Exec builds one
 * ConcatState per feed, each with its own item limit and the shared lock object. Every state
 * except the last is started in the background when parallel is "true", or run in turn otherwise;
 * the last one always runs on the calling thread. Each state pushes its own items through
 * ConcatState.FireItem, so in parallel mode items from different feeds can interleave. After a
 * parallel run, Exec waits for all states and rethrows the first recorded failure in feed order.
 */
using System;
using System.Web;

using MelmeTro;
using MelmeTro.FeedOps;
using shared30l;

namespace MelmeTro.FeedOps
{
	public class Concat:FeedOp, RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Concatenates the feeds specified.'>" + Core.FEEDNS + HTTP_INFO_LIST + PROXY_INFO + NO_LOCAL +
				"<input name=feed# desc='The urls of the feeds to be concatenated.' required=true />" +
				"<input name=maxitems# desc='The maximum number of items to picked from each feed, use -1 for all.' default='-1'/>" +
				PARALLEL_SWITCH +
				"<output name='feed:source' desc='The feed that the item belongs to.'/>" +
				"<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
				"<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
				"<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
				"<output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		/// <summary>
		/// Shared by every ConcatState created in Exec, so pushes from parallel feeds happen one at
		/// a time.
		/// </summary>
		private object mAsyncItemLock = new object();
		

		public void Exec(RSBContext ctx)
		{
			if(WebUtils.GetDefaultFlag())
				WebUtils.RejectUnsupportedInputs(ctx, null);

			long maxitems = -1;

			ConcatState[] states = new ConcatState[ctx.GetInputCount("feed")];
			// Holds the same urls as the states; only CheckLocalAccess reads it.
			String[] strStates = new String[ctx.GetInputCount("feed")];
			
			for (int i=0;i<states.Length;i++)
			{
				/* ************************* *
				 * Fine-grain maximum resing *
				 * ************************* */
				try
				{
					// The limit is read per feed index, so maxitems#2 applies to feed#2. A missing
					// value or one that fails to parse (such as "ten") becomes -1, meaning no
					// limit.
					string maxinput = ctx.GetInput("maxitems", i);
					if( maxinput == null )
						maxitems = -1;
					else
						maxitems = Core.GetAsLong( maxinput );
				}
				catch (System.Exception e )
				{
					maxitems = -1;
				}
				
				ConcatState bs = new ConcatState();
				// Both contexts are the caller's, so ConcatState.FireItem writes straight to the
				// caller's output.
				bs.OriginalContext = bs.ContextUsed = ctx;
				bs.Feed = ctx.GetInput("feed", i);
				bs.maxItems = maxitems;
				bs.syncLock = mAsyncItemLock;
				states[i] = bs;
				strStates[i] = ctx.GetInput("feed",i);
			}

			if ("true".Equals(ctx.GetInput("nolocal")))
			{
				CheckLocalAccess(strStates);
			}
			
			bool async;
			async = "true".Equals(ctx.GetInput("parallel"));

			// Invoke the async starts on all the states
			for (int i=0;i<states.Length-1;i++)
			{
				ConcatState bs = states[i];
				if (async)
					StartAsync(bs);
				else
					bs.Invoke();
			}

			// invoke the last state synchronously
			states[states.Length-1].Invoke();

			// The last state ran synchronously, so its done event is set by hand and WaitForAll
			// does not wait on it.
			states[states.Length-1].DoneEvent.Set();

			// Propagate the exceptions if they exist;
			if (async)
			{
				// Only failures from background states are collected here; the synchronously run
				// last state is not checked by this loop.
				WaitForAll( states );

				for (int i=0;i<states.Length-1;i++)
				{
					ConcatState bs = states[i];
					if (bs.LastException != null)
						throw new RSBException("feed:concat", ServiceException.DescribeException(bs.LastException));
				}
			}
		}
	}
}
