/*
 * Streams an Atom feed, one piece at a time. The first call to WriteEntry, WriteFooter or
 * WriteError writes the XML declaration and an open feed start tag that carries every namespace
 * prefix it needs. Each later entry or error is rendered into the buffer and flushed as UTF-8 to
 * the response. The header takes its feed-level fields from a feed item popped off the context.
 * ResolveOperation, if called first, adds operation info after the root tag. The prefix table
 * built here is passed to every FeedWriter, so entries reuse the prefixes already declared on the
 * root.
 */
using System;

namespace FormulaEngine
{

	internal sealed class AtomFeedWriter : FeedWriterBase, IFeedHost
	{

		/// <summary>
		/// Holds only text not yet flushed, because FlushOutput replaces it with an empty builder
		/// after each write.
		/// </summary>
		private TextBuilder buffer = new TextBuilder();

		private bool headerWritten = false;

		private AttributeItem info = null;

		public StreamWrapper3 ResponseStream = null;

		public bool IsEnabled = true;

		private NamespaceDeclaration namespaceParser = new NamespaceDeclaration();

		/// <summary>
		/// Maps each prefix to its declaration text, so a prefix goes onto the root element once
		/// even when several items use it.
		/// </summary>
		private ObjectTable declaredNamespaces = new ObjectTable();

		private OperationInfo operation = null;

		public static string AtomContentType = "application/atom+xml";

		public static string GeneratorName = "MelmeTro - http://www.feedvendor.example";

		public AtomFeedWriter()
		{
		}

		private void WriteHeader(FeedContext context, AttributeItem item)
		{
			this.headerWritten = true;
			this.buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			this.buffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			this.buffer.Append("xmlns:rsb=\"" + FeedProvider.BaseNamespace + "\" ");
			this.buffer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
			this.declaredNamespaces.Exchange("rsb", "xmlns:rsb=\"" + FeedProvider.BaseNamespace + "\"");
			this.buffer.Append(FeedWriter.XmlnsX + " ");
			this.declaredNamespaces.Exchange("x", FeedWriter.XmlnsX);
			this.declaredNamespaces.Exchange("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
			// The feed item is popped only while still null, so a WriteError that ran first keeps
			// its altered title and description.
			if (context != null && this.info == null)
			{
				this.info = context.PopItem();
			}
			// Prefixes from the feed item's namespace map are declared unless already known.
			// DeclareNamespaces then adds the prefixes used in its attribute names.
			if (this.info != null)
			{
				this.info.TrySetAttr("rss:generator", RequestHelpers.EscapeXmlText(RssFormatter.Generator));
				ObjectTable namespaces = this.info.GetNamespaceMap();
				ArrayListCursor cursor = namespaces.KeyList();
				while (cursor.IsAtEnd())
				{
					string str = (string)cursor.NextItem();
					string str2 = (string)namespaces.Lookup(str);
					this.namespaceParser.Declare(str, str2);
					if (this.declaredNamespaces.Lookup(str) == null)
					{
						this.declaredNamespaces.Exchange(str, this.namespaceParser.Declaration);
						this.buffer.Append(" " + this.namespaceParser.Declaration);
					}
				}
				this.DeclareNamespaces(this.info);
			}
			// The first entry's prefixes also go on the root, because that entry is rendered only
			// after the start tag is closed.
			if (item != null)
			{
				this.DeclareNamespaces(item);
			}
			// Closes the feed start tag, so every declaration must already be appended.
			this.buffer.Append(">");
			if (this.operation != null)
			{
				this.buffer.Append(this.operation.BuildInfoXml());
			}
			// With a feed item, its fields become feed-level elements using the shared prefix
			// table and no generated ids. Without one, only a generator element is written.
			if (this.info != null)
			{
				FeedWriter feedWriter = new FeedWriter(this.declaredNamespaces, true, this.info);
				feedWriter.isRss = true;
				feedWriter.generateIds = false;
				this.buffer.Append(feedWriter.GetXml());
				return;
			}
			this.buffer.Append(string.Concat(new string[]
			{
				"<generator uri=\"http://www.feedvendor.example\" version=\"",
				FeedProvider.Version,
				"\">",
				RequestHelpers.EscapeXmlText(AtomFeedWriter.GeneratorName),
				"</generator>"
			}));
		}

		/// <summary>
		/// Handles each attribute name of the form 'p:name'. Prefix p is declared with the item's
		/// URI for it, or with the anonymous namespace when the item has none; 'rss' and prefixes
		/// already known are skipped. For example, 'geo:lat' with no URI adds xmlns:geo bound to
		/// FeedProvider.AnonymousNamespace. A name without a colon needs the x namespace.
		/// </summary>
		private void DeclareNamespaces(AttributeItem item)
		{
			ObjectList3 jList = item.ListAttributeNames((string)null, false);
			for (int i = 0; i < jList.CountItems(); i++)
			{
				string str = (string)jList.GetObject(i);
				int num = 0;
				if ((num = str.IndexOf(":")) != -1)
				{
					string text = TextHelper.Slice(str, 0, num);
					if (!text.Equals("rss") && this.declaredNamespaces.Lookup(text) == null)
					{
						string aUri;
						if ((aUri = item.GetNamespaceUri(text)) != null)
						{
							this.namespaceParser.Declare(text, aUri);
							this.declaredNamespaces.Exchange(text, this.namespaceParser.Declaration);
							this.buffer.Append(" " + this.namespaceParser.Declaration);
						}
						else
						{
							this.declaredNamespaces.Exchange(text, "xmlns:" + text + "=\"" + FeedProvider.AnonymousNamespace + "\"");
							TextBuilder writer2 = this.buffer;
							string[] array = new string[5];
							array[0] = " xmlns:";
							array[1] = text;
							array[2] = "=\"";
							array[3] = FeedProvider.AnonymousNamespace;
							array[4] = "\"";
							writer2.Append(string.Concat(array));
						}
					}
				}
				else
				{
					if (this.declaredNamespaces.Lookup("x") == null)
					{
						this.declaredNamespaces.Exchange("x", FeedWriter.XmlnsX);
						this.buffer.Append(" " + FeedWriter.XmlnsX);
					}
				}
			}
		}

		/// <summary>
		/// Flushes after every entry, so the client receives entries as they are produced.
		/// </summary>
		public void WriteEntry(FeedContext context, AttributeItem item)
		{
			if (!this.headerWritten)
			{
				this.WriteHeader(context, item);
				this.headerWritten = true;
			}
			FeedWriter entryWriter = new FeedWriter(this.declaredNamespaces, false, item);
			entryWriter.isRss = true;
			this.buffer.Append(entryWriter.GetXml());
			this.FlushOutput(context);
		}

		/// <summary>
		/// Writes the header first if no entry came, so an empty result still yields a complete
		/// feed element.
		/// </summary>
		public void WriteFooter(FeedContext context)
		{
			if (!this.headerWritten)
			{
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.buffer.Append("</feed>\n");
			this.FlushOutput(context);
		}

		/// <summary>
		/// Sends the buffered text to ResponseStream, or to the context's stream when that field is
		/// null. With neither, the text is dropped when the buffer is reset. Any failure is
		/// rethrown as an RSBException that carries the original message.
		/// </summary>
		private void FlushOutput(FeedContext context)
		{
			try
			{
				byte[] a = null;
				StreamWrapper3 outputStream = this.ResponseStream;
				a = TextConverter.StringToUtf8Bytes(this.buffer.Text());
				if (outputStream == null && context.ResponseStream != null)
				{
					outputStream = context.ResponseStream;
				}
				if (outputStream != null)
				{
					outputStream.Write(a);
					outputStream.Flush();
				}
				this.buffer = new TextBuilder();
			}
			catch (Exception exception)
			{
				throw new MelmeTro.RSBException("rsb:atom_repsonse", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + CodedException.GetExceptionMessage(exception));
			}
		}

		/// <summary>
		/// If the error comes before the header, the feed item's title and description are replaced
		/// with the message. The code and message then follow as rsb elements.
		/// </summary>
		public void WriteError(FeedContext context, MelmeTro.RSBException exception)
		{
			string b = "";
			b += exception.GetMessage();
			if (!this.headerWritten)
			{
				if (context != null && this.info == null)
				{
					this.info = context.PopItem();
				}
				if (this.info != null)
				{
					this.info.SetAttr("rss:title", "Error code: " + exception.GetMessage());
					this.info.SetAttr("rss:description", "Error : " + exception.GetMessage());
				}
				this.WriteHeader(context, null);
				this.headerWritten = true;
			}
			this.buffer.Append("<rsb:ecode>" + RequestHelpers.EscapeXmlText(exception.GetCode()) + "</rsb:ecode>");
			this.buffer.Append("<rsb:emessage>" + RequestHelpers.EscapeXmlText(b) + "</rsb:emessage>");
			this.FlushOutput(context);
		}

		/// <summary>
		/// Picks the operation whose info XML the header includes: the top script on the script
		/// stack if there is one, otherwise the operation named by the feed item's '_opname' value.
		/// It affects output only if it runs before the header is written.
		/// </summary>
		public void ResolveOperation(FeedContext context)
		{
			if (this.info == null)
			{
				this.info = context.PopItem();
			}
			if (context.OutputOptions.Scripts.Count() > 0)
			{
				ScriptElement eZFunction = (ScriptElement)context.OutputOptions.Scripts.Peek();
				if (eZFunction != null)
				{
					this.operation = eZFunction.GetOperation();
					return;
				}
			}
			else
			{
				string str = this.info.FindFirstValue("_opname", false);
				if (str != null)
				{
					this.operation = (OperationInfo)context.OutputOptions.Operations.Lookup(str);
				}
			}
		}
	}
}
