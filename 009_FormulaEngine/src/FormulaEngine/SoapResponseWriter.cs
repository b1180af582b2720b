/*
 * Buffers feed items and then builds a single SOAP document from them. QueueItem stores a copy of
 * each item and SetError records an error. WriteResponse writes the envelope: a response element
 * with one Item per queued item, or a soap:Fault if an error was set. It then sends the whole text
 * as UTF-8 to the context's response stream; Complete does nothing, so output happens only in
 * WriteResponse.
 */
using System;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class SoapResponseWriter : FeedWriterBase, IFeedHost
	{
		public SoapResponseWriter()
		{
		}

		/// <summary>
		/// Copies taken in QueueItem, written out in the order they were queued.
		/// </summary>
		private ObjectList3 items = new ObjectList3();
		/// <summary>
		/// Holds the whole envelope as text, so nothing reaches the stream until WriteToResponse
		/// runs.
		/// </summary>
		private TextBuilder buffer = new TextBuilder();
		private NamespaceDeclaration declaration = new NamespaceDeclaration();
		private ObjectTable namespaces = new ObjectTable();
		/// <summary>
		/// Null unless SetError was called; once set, the fault replaces every queued item in the
		/// output.
		/// </summary>
		private MelmeTro.RSBException error;
		
		static internal String SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private void WriteStartElement(String name)
		{
			buffer.Append('<').Append(name).Append(" xmlns='").Append(WsdlBuilder.TargetNamespace).Append("'>");
		}

		private void WriteEnvelopeStart(FeedContext context)
		{
			buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			buffer.Append("<soap:Envelope xmlns:soap='").Append(SoapResponseWriter.SoapEnvelopeNamespace).Append("'>")
				.Append("<soap:Body>");
		}

		private void WriteEndElement(String name)
		{
			buffer.Append("</").Append(name).Append(">");
		}

		private void WriteEnvelopeEnd()
		{
			buffer.Append("</soap:Body></soap:Envelope>");
		}

		// IFeedHost
		public void QueueItem(FeedContext context, AttributeItem item)
		{
			AttributeItem copy = AttributeItem.CloneItem(item, false);

			items.Add(copy);
		}

		// IFeedHost
		public void WriteResponse(FeedContext context)
		{
			WriteEnvelopeStart(context);

			// Items queued before or after an error is recorded are left out of the output
			// completely.
			bool succeeded = (error == null);

			if (succeeded)
			{
				// The response element is named after the service, e.g. a service "feed" gives
				// "feedResponse", matching the response element declared by WsdlBuilder.
				String elementName = WsdlBuilder.GetServiceName() + "Response";
				WriteStartElement(elementName);

				for (int i = 0; i < items.CountItems(); i++)
				{
					AttributeItem item = (AttributeItem)items.GetItem(i);
					WriteItem(item);
				}

				WriteEndElement(elementName);
			}
			else
			{
				WriteFault();
			}

			WriteEnvelopeEnd();

			WriteToResponse(context);
		}

		private void WriteToResponse(FeedContext context)
		{
			try
			{
				byte[] bytes = TextConverter.StringToUtf8Bytes(buffer.Text());

				StreamWrapper3 stream = context.ResponseStream;

				// When the context has no response stream, the bytes are built and then dropped
				// without any error.
				if (stream != null)
				{
					stream.Write(bytes);
					stream.Flush();
				}
			}
			catch (Exception ex)
			{
				// Any encoding or write failure is rethrown as an RSBException that carries the
				// original exception's message.
				throw new MelmeTro.RSBException("rsb:soap_repsonse",
					"Unable to write SOAP to the response." +
					"The write failed because of the following error." +
					CodedException.GetExceptionMessage(ex));
			}
		}

		// IFeedHost
		public void SetError(FeedContext context, MelmeTro.RSBException exception)
		{
			error = exception;
		}

		private void WriteItem(AttributeItem item)
		{
			buffer.Append("<Item>");

			ObjectList3 names = item.SelectValues("*");

			if (names.CountItems() > 0)
			{
				// Sorting gives each Item a stable Attr order regardless of how the attributes
				// were set.
				names.Sort();
			}

			for (int i = 0; i < names.CountItems(); i++)
			{
				buffer.Append("<Attr>").Append("<Name");

				String name = (String)names.GetItem(i);

				int colon = name.IndexOf(':');
				if (colon > 0)
				{
					String prefix = TextHelper.Slice(name, 0, colon);
					String uri = item.GetNamespaceUri(prefix);
					if (uri == null)
					{
						uri = "http://backend.userland.com/rss2";
					}
					buffer.Append("").Append(prefix).Append("='")
						.Append(uri).Append("'");
				}

				buffer.Append(">").Append(name).Append("</Name>");

				// A name with several values gets one escaped Value element per value, counted
				// from 1 as GetNthValue expects.
				for (int n = 1; n <= item.CountValues(name); n++)
				{
					String value = RequestHelpers.EscapeXmlText(item.GetNthValue(name, n));

					buffer.Append("<Value>").Append(value).Append("</Value>");
				}
				buffer.Append("</Attr>");
			}

			buffer.Append("</Item>");
		}

		private void WriteFault()
		{
			// The whole exception text is escaped before it goes into the fault, so markup
			// characters in messages cannot break the envelope.
			String message = error.ToString();
			buffer.Append("<soap:Fault>")
				.Append("<faultcode>soap:Server</faultcode>")
				.Append("").Append(RequestHelpers.EscapeXmlText(message)).Append("")
				.Append("</soap:Fault>");
		}

		// IFeedHost
		public void Complete(FeedContext context)
		{
		}
	}
}
