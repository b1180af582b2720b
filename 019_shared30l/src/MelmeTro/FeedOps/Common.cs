/*
 * Implements an operation that keeps only the items found in every listed feed. Exec collects the
 * feed urls, applies the proxy and feed authentication inputs, then runs "feedUnion" over the same
 * input with this object as its callback. For each merged item the union produces, FireItem checks
 * the item's feed:source values and pushes it only when every requested url appears among them.
 * The proxy settings changed in Exec are restored in a finally block, even when the union call
 * throws.
 */
using System;


using MelmeTro;
using shared30l;

namespace MelmeTro.FeedOps
{
	public class Common:FeedOp, RSBOperation, RSBCallback
	{
		public string Info()
		{
			return "<rsb:info desc='Gets the items that exist in all the feeds, or in other words the intersection of the feeds specified.'>" +
				Core.FEEDNS + HTTP_INFO_LIST + PROXY_INFO + NO_LOCAL +
				"<input name=feed# desc='The urls of the feeds to compare.' required=true/>" +
				"<input name=filter desc='List of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +
				"<output name='feed:source#' desc='The source feeds of the item.' />" +
				"<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
				"<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
				"<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
				"<output name='feed:count' desc='The number of repetitions of this item.' />" +
				"<output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		/// <summary>
		/// Requested feed urls, filled by Exec before the union runs; FireItem reads them for each
		/// merged item.
		/// </summary>
		private string[] feeds = null;

		public void Exec(RSBContext ctx)
		{
			if(WebUtils.GetDefaultFlag())
				WebUtils.RejectUnsupportedInputs(ctx, null);

			// Stored so that FireItem, which runs as a callback during ctx.Call, can push output
			// on this context.
			this.ctx = ctx;

			HttpProxySettings oldProxy = null;

			try
			{
				ProcessFeedAuthParamInput(ctx);

				oldProxy = ProcessProxyParamInput(ctx);

				feeds = new string[ctx.GetInputCount("feed")];

				for (int i=0;i<feeds.Length;i++)
					feeds[i] = ctx.GetInput("feed", i);

				if ("true".Equals(ctx.GetInput("nolocal")))
				{
					CheckLocalAccess(feeds);
				}

				// This object is passed as the callback, so each item that feedUnion produces
				// arrives in FireItem below.
				ctx.Call("feedUnion", ctx.GetInputItem(), this);
			}
			finally
			{
				RestoreProxySettings(ctx, oldProxy);
			}
		}

		/// <summary>
		/// Every requested url must appear among the item's feed:source values, in any order. With
		/// feeds A and B, sources [B, A] pass, while sources [A] fail on B and the item is dropped.
		/// If no feeds were given, the loop does not run and every item is pushed.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			for (int i=0;i<feeds.Length;i++)
			{
				int j;
				for (j=0;j<item.GetAttrCount("feed:source");j++)
					if (item.GetAttr("feed:source",j).Equals(feeds[i]))
						break;

				// j reaching the count means the inner loop found no source equal to feeds[i], so
				// the item is skipped.
				if (j == item.GetAttrCount("feed:source"))
					return;
			}

			// Pushes the context's output item; it is not built from the item argument.
			ctx.PushItem();
		}
	}
}
