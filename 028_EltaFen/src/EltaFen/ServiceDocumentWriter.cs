/*
 * Writes an OData service document, as Atom/AtomPub XML by default. Subclasses can change the
 * format through the virtual header, collection, element and footer methods. The first WriteEntry
 * or FinishWriting call runs InitializeBaseUri, which sets HasContent, derives BaseUri from the
 * context's top FeedData and writes the header. Later calls therefore skip it. WriteEntry emits
 * one element per entity set, plus singletons only from Version4 on, and flushes after every call.
 * FinishWriting appends the footer. GetContentType chooses between two XML media types from the
 * odata:format value or the Accept header.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using MelmeTro;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using EltaFen;

namespace EltaFen
{
	internal class ServiceDocumentWriter : ODataWriterBase
	{
		public override void FinishWriting(BusContext context)
		{
			// Initialising here too makes a document with no entries still get its header before
			// the footer.
			if (!HasContent)
			{
				InitializeBaseUri(context);
			}
			WriteServiceFooter();
			FlushResponse(context);
		}

		public override void WriteEntry(BusContext context, FeedData entry)
		{
			if (!HasContent)
			{
				InitializeBaseUri(context);
			}
			// The kind is lowercased before comparing, so "EntitySet" and "entityset" both produce
			// a collection element.
			if (entry != null && !LogSettings.EX(entry.o("odata:kind")) && !LogSettings.EX(entry.o("odata:name")) && S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(entry.o("odata:kind"), 289, 284), "entityset", 46, 84))
			{
				WriteCollectionEntry(entry.o("odata:name"));
			}
			else
			{
				// Singletons are written only at Version4 or later. That matches the header, which
				// declares the metadata prefix only at Version4 or later.
				if (entry != null && !LogSettings.EX(entry.o("odata:kind")) && !LogSettings.EX(entry.o("odata:name")) && S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(entry.o("odata:kind"), 806, 795), "singleton", 503, 397) && ProtocolVersion >= ODataWriterBase.Version4)
				{
					WriteElement("metadata:singleton", entry.o("odata:name"));
				}
			}
			FlushResponse(context);
		}

		protected internal virtual void WriteServiceHeader(string title)
		{
			OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");
			OutputBuffer.Append("<service xml:base=\"");
			// A null title becomes "Default" in the workspace's atom:title.
			if (title == null)
			{
				title = "Default";
			}
			OutputBuffer.Append(BaseUri);
			OutputBuffer.Append("\" ");
			OutputBuffer.Append("xmlns:atom=\"http://www.w3.org/2005/Atom\" ");
			OutputBuffer.Append("xmlns:app=\"http://www.w3.org/2007/app\" ");
			if (ProtocolVersion >= ODataWriterBase.Version4)
			{
				OutputBuffer.Append("xmlns:metadata=\"").Append(ODataMetadataNamespace).Append("\" ");
				OutputBuffer.Append("metadata:context=\"$metadata\" ");
			}
			OutputBuffer.Append("xmlns=\"http://www.w3.org/2007/app\">\r\n");
			OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.Indent, "<workspace>\r\n", 940, 1000));
			OutputBuffer.Append(AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.DoubleIndent, "<atom:title>", title, "</atom:title>\r\n", 742, '˩'));
		}

		protected internal virtual void WriteCollectionEntry(string name)
		{
			WriteElement("collection", name);
		}

		/// <summary>
		/// Writes an element with an href and a nested atom:title, both carrying the name through
		/// ValueConverter.Q. For example, elementName "collection" and name "Orders" yield
		/// &lt;collection href="Orders"&gt; … &lt;/collection&gt;, using the double and triple
		/// indents.
		/// </summary>
		protected internal virtual void WriteElement(string elementName, string name)
		{
			OutputBuffer.Append(AuthenticateUser.Q<string, string, string, string>(ODataWriterBase.DoubleIndent, "<", elementName, " href=\"", 279, 'Ę'));
			OutputBuffer.Append(ValueConverter.Q(name));
			OutputBuffer.Append("\">\r\n");
			OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.TripleIndent, "<atom:title>", 838, 770));
			OutputBuffer.Append(ValueConverter.Q(name));
			OutputBuffer.Append("</atom:title>\r\n");
			OutputBuffer.Append(ODataWriterBase.DoubleIndent + "</" + elementName + ">\r\n");
		}

		protected internal virtual void WriteServiceFooter()
		{
			OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.Indent, "</workspace>\r\n</service>\r\n", 781, 841));
		}

		protected internal void InitializeBaseUri(BusContext context)
		{
			// HasContent is set before the header is written, so any later WriteEntry or
			// FinishWriting call does not write a second header.
			HasContent = true;
			object item = context.PeekItem();
			BaseUri = ((FeedData)item).o("rss:link");
			if (item is FeedData)
			{
				// BaseUri starts from "rss:link" and is replaced only when "odata:link" is
				// present. A null value becomes "".
				if (((FeedData)item).o("odata:link") != null)
				{
					BaseUri = (item as FeedData).o("odata:link");
					if (BaseUri == null)
					{
						BaseUri = "";
					}
					int index = ConnectionOptions.IndexOfText<string, string>(BaseUri, ".torratia", 838, 847);
					// When the marker text is found, BaseUri is cut to end four characters past
					// the marker's start, and a "/" is appended.
					if (index > -1)
					{
						BaseUri = EventDispatcher.JoinPair<string, string>(ByteConverter.SubstringRange(BaseUri, 0, index + 4), "/", 551, 611);
					}
					object userName = RestrictBlock.ExtractUserName(SessionHost.W());
					// If the value from ExtractUserName passes the check, BaseUri gains "@", that
					// value and "/".
					if (!LogSettings.EX(userName as string))
					{
						BaseUri = AuthenticateUser.Q<string, string, string, string>(BaseUri, "@", userName as string, "/", 66, 'M');
					}
				}
			}
			WriteServiceHeader(ElementName);
			FlushResponse(context);
		}

		protected internal override string GetContentType(BusContext context)
		{
			object item = context.PeekItem();
			object format = (item as FeedData).o("odata:format");
			string contentType;
			// The first branch consults the Accept header instead. An Accept containing
			// "application/xml" or "application/atom+xml" yields application/xml, and anything
			// else yields application/atomsvc+xml.
			if (ValueConverter.b(format as string))
			{
				string accept = context.FindItem("").o("Accept");
				if (!ValueConverter.b(accept) && (ConnectionOptions.IndexOfText<string, string>(accept, "application/xml", 1019, 1010) > -1 || ConnectionOptions.IndexOfText<string, string>(accept, "application/atom+xml", 486, 495) > -1))
				{
					contentType = "application/xml;charset=utf-8";
				}
				else
				{
					contentType = "application/atomsvc+xml;charset=utf-8";
				}
			}
			else if (ByteConverter.EqualsIgnoreCase(format as string, "xml") || ByteConverter.EqualsIgnoreCase(format as string, "application/atom+xml"))
			{
				contentType = "application/xml;charset=utf-8";
			}
			else
			{
				// Any format other than "xml" or "application/atom+xml" (compared ignoring case)
				// falls back to the AtomPub service type.
				contentType = "application/atomsvc+xml;charset=utf-8";
			}
			return contentType;
		}

		/// <summary>
		/// This is the prefix that InitializeBaseUri fills in. The header writes it as xml:base,
		/// and the JSON subclass places it before "$metadata".
		/// </summary>
		protected internal string BaseUri = "";

		/// <summary>
		/// Forwards to the collection's own enumerator.
		/// </summary>
		internal static IEnumerator GetEnumerator<T0>(T0 collection, char key, int seed) where T0 : NameObjectCollectionBase
		{
			return collection.GetEnumerator();
		}

		/// <summary>
		/// Compares the two values as strings with the given options. A value that is not a string
		/// is passed as null.
		/// </summary>
		internal static int CompareStrings<T0, T1, T2>(T1 compareInfo, T2 first, T0 second, CompareOptions options, short key, int seed) where T0 : class where T1 : CompareInfo where T2 : class
		{
			return compareInfo.Compare(first as string, second as string, options);
		}
	}
}
