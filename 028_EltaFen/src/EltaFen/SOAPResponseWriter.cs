/*
 * Builds a SOAP response as text in one buffer and writes it to the connection. Callers queue
 * result items with AddItem or record a fault with SetFault, and ResolveOperation picks the
 * operation info that decides which fields writeItem emits, so it must run before WriteResponse
 * whenever items are queued. WriteResponse appends the XML declaration and envelope, then either a
 * response element holding one Item per queued entry or a single Fault, closes the envelope and
 * passes everything to close, which turns the text into bytes and writes them to the connection
 * source. Nothing here clears the buffer, so an instance builds one response.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Net.Sockets;
using System.Xml;

using MelmeTro;

namespace EltaFen
{
	/// <summary>
	///  converts the packet to a soap packet to be sent
	/// back to the client.
	/// </summary>
	internal sealed class SoapResponseWriter
   : EntryCollection
	,FeedBase
	{
		/// <summary>
		/// The standard SOAP 1.1 envelope namespace, bound to the soap prefix in startDocument.
		/// </summary>
		internal const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// Set by SetFault; when non-null, WriteResponse writes a Fault instead of any queued
		/// items.
		/// </summary>
		private RSBException _asException;
		private NamespaceDeclaration _namespaces;
		private ArgumentTable _arguments;
		/// <summary>
		/// Request item ResolveOperation reads _opname from; when still null there, it is taken
		/// from the connection.
		/// </summary>
		public FeedData Input;
		/// <summary>
		/// Holds the item list, the output text buffer and the operation info, all set up in the
		/// constructor.
		/// </summary>
		private Ly.k _writer;

		/// <summary>
		///   writes the whole document: header, the items or the fault, and the footer.
		/// </summary>
		/// <param name="cnn">
		///  connection handle
		/// </param>
		public void WriteResponse(BusContext cnn)
		{
			startDocument(cnn);
			if (this._asException == null)
			{
				// The wrapper element is the service name plus "Response", so a service
				// "GetOrders" gives "GetOrdersResponse".
				String str = WsdlBuilder.ResolveServiceName() + "Response";
				startElement(str);

				// Items are written in the order AddItem queued them.
				int i = 0;
				while (i < _writer.L.t())
				{
					FeedData obj = (FeedData)_writer.L.G(i);
					this.writeItem(obj);
					i = i + 1;
				}
				endElement(str);
			}
			else
			{
				// With a fault recorded, queued items are not written at all.
				writeError();
			}

			endDocument();
			// close runs after endDocument so the whole envelope goes out in one write.
			close(cnn);
		}


		/// <summary>
		/// Close the output packet
		/// </summary>
		/// <param name="cnn"></param>
		private void close(BusContext cnn)
		{
			// only closes the output
			// this doesn't do complex shutdown
			Object obj1;
			try
			{
				// The buffered text is sent only when the connection source is a StreamAdapter2;
				// other sources get nothing. Any exception from conversion or the write is wrapped
				// in an RSBException carrying the original message.
				byte[] bytes = CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(_writer.u, 250, 191) as string);
				obj1 = cnn.Source;
				if (obj1 as StreamAdapter2 != null)
				{
					(obj1 as StreamAdapter2).Write(bytes);
					(obj1 as StreamAdapter2).Flush();
				}
			}
			catch (Exception ex)
			{
				throw new RSBException(
				   "rsb:soap_repsonse",
				   "Unable to write SOAP to the response.The write failed because of the following error." + ArchiveException.k(ex)
				);
			}
		}

		// 
		// General plumbing
		// 

		/// <summary>
		///  constructor for a SOAP writer.
		/// </summary>
		public SoapResponseWriter()
		:base()
		{
			_writer = new Ly.k();

			_writer.L = new ObjectList();
			_writer.u = new TextBuffer();
			_namespaces = new NamespaceDeclaration();
			_arguments = new ArgumentTable();
			// Operation info starts null and is filled later by ResolveOperation.
			_writer.R = null;
			Input = null;
		}


		/// <summary>
		///  Open the start of a SOAP document
		/// </summary>
		/// <param name="cnn">
		///  connection handle
		/// </param>
		private void startDocument(BusContext cnn)
		{
			_writer.u.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			// The Body opened here stays open until endDocument, so all item or fault output must
			// be appended between the two calls.
			_writer.u.Append("<soap:Envelope xmlns:soap='").Append(SoapEnvelopeNamespace).Append("'>").Append("<soap:Body>");
		}

		private void endDocument()
		{
			_writer.u.Append("</soap:Body></soap:Envelope>");
		}

		public void AddItem(BusContext cnn, FeedData item)
		{
			// What gets queued is the result of FeedData.d for item, not item itself; writeItem
			// casts each entry back to FeedData.
			object copy = FeedData.d(item, false);
			_writer.L.Add(copy as FeedData);
		}

		public void SetFault(BusContext cnn, RSBException ex)
		{
			// Only the last fault is kept; a later call replaces an earlier one.
			_asException = ex;
		}

		// 
		// Output mechanisms for the query's content
		// 

		/// <summary>
		///  write an error SOAP packet
		/// </summary>
		private void writeError()
		{
			// The fault code defaults to soap:Server and becomes soap:Client when either check
			// against "soap:Client" or "Client" on the exception succeeds.
			String str = "soap:Server";
			if (ValueConverter.d("soap:Client", MelmeTro.FeedOps.Union.A<RSBException>(_asException, 959, 1023))
				|| ValueConverter.d("Client", MelmeTro.FeedOps.Union.A<RSBException>(_asException, 297, 361)))
				str = "soap:Client";
			_writer.u.Append("<soap:Fault>")
				.Append("<faultcode>").Append(str).Append("</faultcode>")
				.Append("<faultstring>").Append(ValueConverter.Q(ArchiveException.k(_asException))).Append("</faultstring>")
				.Append("<detail>").Append(ValueConverter.Q(AesCounter.FormatValue<object>(_asException, 63, 122) as string)).Append("</detail>")
				.Append("</soap:Fault>");
		}

		/// <summary>
		/// Opens the response wrapper; endElement closes it by the same name.
		/// </summary>
		private void startElement(string element)
		{
			_writer.u.Append('<').Append(element).Append("").Append("http://www.vendor.example/ns?BeldeVio/v2/anonymous/").Append("'>");
		}

		private void endElement(string element)
		{
			_writer.u.Append("</").Append(element).Append(">");
		}


		/// <summary>
		///   write a data packet
		/// </summary>
		/// <param name="response_packet">
		///   packet to process
		/// </param>
		private void writeItem(FeedData response_packet)
		{
			_writer.u.Append("<Item>");

			// Keys are sorted only when there is at least one.
			ObjectList keys = response_packet.a("*") as ObjectList;
			if (keys.t() > 0)
			{
				FeedRequest.SortList<ArrayList>(keys, 392, 'Ǥ');
			}

			// When the operation lists no outputs, or its only output has Separator "*", every key
			// is written as an Attr; otherwise only the listed outputs are written.
			bool allAttributes = _writer.R.Outputs == null
				|| (_writer.R.Outputs.t() == 1
				   && S3FileService.S3Location.StringEquals<string, string>(((FilterOptions)_writer.R.Outputs.G(0)).Separator, "*", 759, 653));
			if (allAttributes)
			{
				int i = 0;
				while (i < keys.t())
				{
					_writer.u.Append("<Attr>").Append("<Name");
					String key = (String)keys.G(i);
					// For a key such as "dc:title", pre is "dc" and its namespace comes from
					// GetClonedAttr("dc"), with a fixed default when that is null; a key starting
					// with ':' gets no declaration.
					int num2 = key.IndexOf(':');
					if (num2 > 0)
					{
						String pre = key.Substring(0, num2);
						Object obj3 = response_packet.GetClonedAttr(pre);
						if (obj3 == null)
						{
							obj3 = "http://backend.userland.com/rss2";
						}
						_writer.u.Append(" xmlns:").Append(pre).Append("='").Append(obj3 as string).Append("'");
					}
					_writer.u.Append(">").Append(key).Append("</Name>");

					// Indices are 1-based: when response_packet.E(key) returns 2, j takes 1 and 2
					// and two Value elements follow.
					int j = 1;
					while (j <= response_packet.E(key))
					{
						String theValue = ValueConverter.Q(response_packet.E(key, j));
						_writer.u.Append("<Value>").Append(theValue).Append("</Value>");
						j = j + 1;
					}

					_writer.u.Append("</Attr>");
					i = i + 1;
				}
			}
			else
			{
				int k = 0;
				while (k < _writer.R.Outputs.t())
				{
					FilterOptions param = (FilterOptions)_writer.R.Outputs.G(k);
					// The element name is Extension, or Separator when Extension is null or empty.
					String name = param.Extension;
					if (!(name != null && name.Length != 0))
					{
						name = param.Separator;
					}
					// When the "#" check passes, the last character is dropped, so "price#"
					// becomes "price".
					if (Matcher.R<string, string>(name, "#", 734, 747))
					{
						name = name.Substring(0, name.Length - 1);
					}

					int n = 1;
					// Lookup uses the name after ObjectStack.ToLowerText, while the written tag
					// keeps the configured name.
					while (n <= response_packet.E(ObjectStack.ToLowerText<string>(name, 953, 900)))
					{
						String theValue = ValueConverter.Q(response_packet.E(ObjectStack.ToLowerText<string>(name, 206, 243), n));
						_writer.u.Append("<").Append(name).Append(">").Append(theValue).Append("</").Append(name).Append(">");
						n++;
					}

					k++;
				}
			}
			_writer.u.Append("</Item>");
		}
		
		/// <summary>
		/// If Input is already set, the connection's item is not consulted. When cnn.Options.I.Q()
		/// is positive, the operation comes from the TemplateResult returned by cnn.Options.I.m(),
		/// skipped if null; otherwise Input's _opname selects it through cnn.Options.k.X. If
		/// neither applies, the previous operation info stays.
		/// </summary>
		public void ResolveOperation(BusContext cnn)
		{
			// this is important because it can control other settings
			// (such as the operation to execute, or authentication)
			if (Input == null)
				Input = cnn.PeekItem();
			if (cnn.Options.I.Q() > 0)
			{
				TemplateResult result = (TemplateResult)cnn.Options.I.m();
				if (result != null)
					_writer.R = (OperationInfo)result.v();
			}
			else
			{
				String opname = (String)Input.yC("_opname", false);
				if (opname != null)
					_writer.R = (OperationInfo)cnn.Options.k.X(opname);
			}
		}

		internal static Type GetRuntimeType<T0>(T0 value, char e, int f)
		{
			return ((object)value).GetType();
		}

		/// <summary>
		/// Path.GetTempFileName creates an empty file on disk and returns its path.
		/// </summary>
		internal static string CreateTempFilePath(char e, int f)
		{
			return Path.GetTempFileName();
		}

		/// <summary>
		/// string.Concat treats null array elements as empty strings.
		/// </summary>
		internal static string ConcatArgs(object[] args, char e, int f)
		{
			return string.Concat(args);
		}

		internal static bool IsEnabled<T0>(T0 option, short e, short f) where T0 : LingerOption
		{
			return option.Enabled;
		}

		internal static DataRow CreateRow<T0>(T0 table, int e, short f) where T0 : DataTable
		{
			return table.NewRow();
		}

		internal static XmlNodeType GetNodeType<T0>(T0 reader, int e, int f) where T0 : XmlReader
		{
			return reader.NodeType;
		}

		internal static double GetTotalMinutes(ref TimeSpan span, int e, int f)
		{
			return span.TotalMinutes;
		}

		/// <summary>
		/// Plain field holder; every field starts at its default (false, 0 or null).
		/// </summary>
		internal sealed class RequestState
		{
			internal bool IsSet;
			internal int Status;
			internal int Count;
			internal int Index;
			internal string Name;
			internal string Namespace;
			internal string Prefix;
			internal string Value;
			internal string Error;
			internal long Length;

			internal RequestState()
			{
			}
		}
	}
}
