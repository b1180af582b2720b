/*
 * Writes the service document as JSON by overriding the XML writer's header, entry, footer and
 * content-type hooks. The first WriteEntry runs InitializeBaseUri, which writes the header. Each
 * accepted entry then becomes one array item, shaped by ProtocolVersion. A per-instance counter
 * decides where separating commas go.
 */
using MelmeTro;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using EltaFen;

namespace EltaFen
{
	internal sealed class JsonServiceDocumentWriter : ServiceDocumentWriter
	{
		/// <summary>
		/// Counts items already written. Starts at 0 in the constructor and only grows in
		/// WriteEntry.
		/// </summary>
		private ExtendedCertificatesAndCertificates.Holder collectionCount;

		public override void WriteEntry(BusContext context, FeedData entry)
		{
			if (!HasContent)
			{
				InitializeBaseUri(context);
			}
			// Entries are filtered on odata:name and on odata:kind. The kind check compares
			// against "FunctionImport". Filtered entries write nothing and are not counted.
			if (entry != null && !LogSettings.EX(entry.o("odata:name")) && !ValueConverter.i(entry.o("odata:kind"), "FunctionImport"))
			{
				// A comma goes before every item except the first. For example, the third item
				// sees a count of 2 and is prefixed with ",".
				if (collectionCount.Value > 0)
				{
					OutputBuffer.Append(",");
				}
				// Above Version3 the item is {"name","kind","url"} and above Version2 it is
				// {"name","url"}. Older versions get a bare quoted name. In every form the url
				// repeats the name.
				if (ProtocolVersion > ODataWriterBase.Version3)
				{
					OutputBuffer.Append("{\"name\":\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:name"))).Append("\",\"kind\":\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:kind"))).Append("\",\"url\":\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:name"))).Append("\"}");
				}
				else
				{
					if (ProtocolVersion > ODataWriterBase.Version2)
					{
						OutputBuffer.Append("{\"name\":\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:name"))).Append("\",\"url\":\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:name"))).Append("\"}");
					}
					else
					{
						OutputBuffer.Append("\"").Append(TextHelpers.EscapeJsonString(entry.o("odata:name"))).Append("\"");
					}
				}
				collectionCount.Value++;
			}
			// The flush runs on every call, including calls whose entry was skipped.
			FlushResponse(context);
		}

		protected internal override bool IsJsonFormat()
		{
			bool result = true;
			return result;
		}

		protected internal override string GetContentType(BusContext context)
		{
			object obj = "application/json;charset=utf-8";
			return obj as string;
		}

		protected internal override void WriteServiceHeader(string title)
		{
			// The Version4 check comes first because the Version2 test would also match it. The
			// wrapper opens the value array that the footer closes with "]}".
			if (ProtocolVersion >= ODataWriterBase.Version4)
			{
				OutputBuffer.Append("{\"@odata.context\":\"" + BaseUri + "$metadata\",\"value\":[");
				return;
			}
			if (ProtocolVersion > ODataWriterBase.Version2)
			{
				OutputBuffer.Append("{\"odata.metadata\":\"" + BaseUri + "$metadata\",\"value\":[");
				return;
			}
			OutputBuffer.Append("{\r\n");
			OutputBuffer.Append("");
			OutputBuffer.Append("\"EntitySets\" : [\r\n");
		}

		protected internal override void WriteServiceFooter()
		{
			// The same version split as the header, so the object and array opened there are
			// closed here.
			if (ProtocolVersion > ODataWriterBase.Version2)
			{
				OutputBuffer.Append("]}");
				return;
			}
			OutputBuffer.Append("\r\n]");
			OutputBuffer.Append("\r\n}");
			OutputBuffer.Append("\r\n}");
		}

		public JsonServiceDocumentWriter()
		{
			collectionCount = new ExtendedCertificatesAndCertificates.Holder();
			collectionCount.Value = 0;
		}
	}
}
