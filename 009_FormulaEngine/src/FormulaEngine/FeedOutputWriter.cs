using MelmeTro;

using System;

namespace FormulaEngine {
/**
 * <strong>FeedOutputWriter</strong> is the low level handler for all data for
 * non-HTML output data.
 */
internal sealed class FeedOutputWriter : FeedWriterBase, IFeedHost {
	 static string  ContentType  = "application/xml";
	/** Reference to the feed formatter. */
	private GalveMexFormatter formatter = null;

	/** Reference to the response string buffer. */
	private TextBuilder buffer = new TextBuilder();
	/**
	 * Creates a new FeedOutputWriter instance.
	 * @param feedFormatter
	 */
	public FeedOutputWriter(GalveMexFormatter feedFormatter) : base() {
		formatter = feedFormatter;
	}

	/**
	 * Adds an item to the feed output.
	 *
	 * @param context The script handler
	 * @param item The item to publish
	 * @exception If an error occurs
	 */
	public void WriteItem(FeedContext context, AttributeItem item) {
		FeedItem2 feedItem = new FeedItem2(item);
		feedItem.SetResolveNames(false);
		string text = formatter.FormatItem(feedItem);
		if (text != null && !text.Equals("")) {
			buffer.Append(text);
			WriteResponse(context);
		}
	}

	/**
	 * Terminates a feed and writes a document footer.
	 *
	 * @param context The script handler
	 * @exception If an error occurs
	 */
	public void WriteFooter(FeedContext context) {
		String footer = formatter.FeedEnd();
		if (footer != null && !footer.Equals("")) {
			buffer.Append(footer);
			WriteResponse(context);
		}
	}

	/**
	 * Private method that writes the string buffer's contents out through the
	 * script.
	 * @param context The script handler
	 * @exception If an IO error occurs
	 */
	private void WriteResponse(FeedContext context) {
		try {
			byte[] bytes = TextConverter.StringToUtf8Bytes(buffer.Text());

			if (context.ResponseStream != null) {
				context.ResponseStream.Write(bytes);
				context.ResponseStream.Flush();
			}

			this.buffer = new TextBuilder();
		}
		catch (Exception ex) {
			throw new RSBException("rsb:repsonse", "Unable to write to the response." + "The write failed because of the following error." + CodedException.GetExceptionMessage(ex));
		}
	}

	/**
	 * Handles errors that are sent back to the consumer.
	 * @param context
	 * @param error
	 */
	public void WriteError(FeedContext context, RSBException error) {
		throw error;
	}

	/**
	 * Initializes the feed with a header.
	 * @param context
	 */
	public void WriteHeader(FeedContext context) {
		string header = formatter.FeedStart(new FeedItem2(context.CurrentItem()), null);
		if (header != null && !header.Equals("")) {
			buffer.Append(header);
			WriteResponse(context);
		}
	}
}
}
