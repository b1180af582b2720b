/*
 * Adapts a GalveMexFormatter to the item-writer calls. BeginFeed, WriteItem and EndFeed each ask
 * the formatter for text. When the text is non-empty, it is buffered and written to the response
 * at once. Errors are not rendered: WriteError rethrows them.
 */
using System;

namespace App.Metadata
{
	internal sealed class FormatterFeedWriter : HandlerBase, IItemWriter
	{
		private TextBuilder buffer = new TextBuilder();
		private static String contentType = "application/xml";

		private MelmeTro.GalveMexFormatter formatter = null;

		public FormatterFeedWriter(MelmeTro.GalveMexFormatter myfixed)
		{
			this.formatter = myfixed;
		}

		public void WriteItem(RequestContext cxt, RsbItem nprops)
		{
			ItemWrapper props = new ItemWrapper(nprops);
			props.SetUseNamespace(false);
			String dummy = formatter.FormatItem(props);
			if (dummy != null && !dummy.Equals("")) {
				this.buffer.uk(dummy);
				this.WriteBuffer(cxt);
			}
		}

		public void EndFeed(RequestContext cxt)
		{
			String dummy = formatter.FeedEnd();
			if (dummy != null && !dummy.Equals("")) {
				this.buffer.uk(dummy);
				this.WriteBuffer(cxt);
			}
		}

		/// <summary>
		/// Encodes the buffer and flushes it to the response if one exists, then starts a fresh
		/// buffer; any failure becomes an RSBException.
		/// </summary>
		private void WriteBuffer(RequestContext cxt)
		{
			try {
				byte[] outputBytes = NameMatcher.ut(this.buffer.Nq());
				if (cxt.responseStream != null) {
					cxt.responseStream.Write(outputBytes);
					cxt.responseStream.Flush();
				}
				this.buffer = new TextBuilder();
			} catch(Exception e) {
				throw new MelmeTro.RSBException("rsb:repsonse",
					"Unable to write to the response." +
					"The write failed because of the following error." +
					ExceptionFormatter.uL(e));
			}
		}

		public void WriteError(RequestContext cxt, MelmeTro.RSBException reason)
		{
			throw reason;
		}

		public void BeginFeed(RequestContext cxt)
		{
			// The feed start is built from the context's current item, with null as the second
			// argument.
			String dummy = formatter.FeedStart(new ItemWrapper(cxt.PeekItem()), null);
			if (dummy != null && !dummy.Equals("")) {
				this.buffer.uk(dummy);
				this.WriteBuffer(cxt);
			}
		}
	}
}
