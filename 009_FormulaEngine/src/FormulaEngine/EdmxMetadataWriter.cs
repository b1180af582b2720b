/*
 * Builds an OData metadata (EDMX) document describing entity sets. The header, written lazily on
 * the first call, opens the Edmx, DataServices and Schema elements. Each WriteEntitySet call
 * writes one EntityType and flushes it, while its EntitySet line is kept in a string.
 * WriteMetadata then emits that string inside the EntityContainer and closes the document. So
 * every table must go through WriteEntitySet before WriteMetadata, or the container lists fewer
 * sets. Errors are reported as HTTP status codes, not inside the document.
 */
using System;

namespace FormulaEngine
{

	internal sealed class EdmxMetadataWriter : FeedWriterBase, IFeedHost
	{

		private TextBuilder outputBuffer = new TextBuilder();

		private bool headerWritten = false;

		private bool serverError = false;

		public StreamWrapper3 ResponseStream = null;

		private AttributeItem info = null;

		/// <summary>
		/// Collects EntitySet lines across WriteEntitySet calls. WriteMetadata emits them only
		/// inside the container.
		/// </summary>
		private string entitySets = "";

		private string containerName = "";

		internal string schemaPrefix = "";

		public static string AtomContentType = "application/atom+xml";

		private static string EdmxVersion = "1.0";

		private static string EdmxNamespace = "http://schemas.microsoft.com/ado/2007/06/edmx";

		private static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";

		private static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

		private static string EdmNamespace = "http://schemas.microsoft.com/ado/2007/05/edm";

		private static string Indent1 = "  ";

		private static string Indent2 = string.Concat(Indent1, Indent1);

		private static string Indent3 = string.Concat(Indent2, Indent1);

		private static string Indent4 = string.Concat(Indent3, Indent1);

		private static string Indent5 = string.Concat(Indent4, Indent1);

		public EdmxMetadataWriter()
		{
		}

		/// <summary>
		/// The container name comes from the feed item's 'odata:container' value, falling back to
		/// ConfigKeys.DbName. The schema namespace wraps it: container Sales gives
		/// InternalSalesSchema.
		/// </summary>
		private void WriteHeader(FeedContext context)
		{
			headerWritten = true;
			string b = "";
			try
			{
				if (info == null)
				{
					info = context.PopItem();
				}
				// Switches the response content type to XML only when the context carries an HTTP
				// headers item.
				if (context.GetItem(HttpHeadersItem.HttpHeadersLabel) != null)
				{
					context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Type", "application/xml");
				}
				this.containerName = info.GetValue("odata:container");
				if (this.containerName == null || this.containerName.Length <= 0)
				{
					this.containerName = ConfigKeys.DbName;
				}
				b += "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>\r\n";
				string str = b;
				b = string.Concat(new string[]
				{
					str,
					"<edmx:Edmx Version=\"",
					EdmxVersion,
					"\" xmlns:edmx=\"",
					EdmxNamespace,
					"\">\r\n"
				});
				b = b + Indent1 + "<edmx:DataServices xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\" m:DataServiceVersion=\"2.0\">\r\n";
				str = b;
				b = string.Concat(new string[]
				{
					str,
					Indent2,
					"<Schema Namespace=\"Internal",
					this.containerName,
					"Schema\" xmlns:d=\"",
					DataServicesNamespace,
					"\" xmlns:m=\"",
					MetadataNamespace,
					"\" xmlns=\"",
					EdmNamespace,
					"\">\r\n"
				});
				this.outputBuffer.Append(b);
			}
			catch (MelmeTro.RSBException exception)
			{
				this.WriteError(context, exception);
			}
		}

		public void WriteMetadata(FeedContext context)
		{
			if (!headerWritten)
			{
				this.WriteHeader(context);
			}
			this.outputBuffer.Append(Indent3 + "<EntityContainer Name=\"" + this.containerName + "\" m:IsDefaultEntityContainer=\"true\">\r\n");
			this.outputBuffer.Append(this.entitySets);
			this.outputBuffer.Append(Indent3 + "</EntityContainer>\r\n");
			this.outputBuffer.Append(Indent2 + "</Schema>\r\n");
			this.outputBuffer.Append(Indent1 + "</edmx:DataServices>\r\n</edmx:Edmx>\r\n");
			this.FlushOutput(context);
		}

		/// <summary>
		/// Sends 500 when serverError is set and 400 otherwise, but only if the status is still
		/// below 400, so an earlier error code is kept. Failures while sending or flushing are
		/// ignored.
		/// </summary>
		public void WriteError(FeedContext context, MelmeTro.RSBException exception)
		{
			HttpContextInfo hTTPServletResponse = AppInfo.GetHttpContext();
			try
			{
				if (hTTPServletResponse.GetResponse().GetStatus() < 400)
				{
					if (serverError)
					{
						hTTPServletResponse.GetResponse().SendError(500, exception.GetMessage());
					}
					else
					{
						hTTPServletResponse.GetResponse().SendError(400, exception.GetMessage());
					}
				}
				hTTPServletResponse.GetResponse().FlushBuffer();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Maps the declared type by its lowercased prefix: datetime, int (which also matches
		/// integer), double and bool become their Edm types. Anything else becomes an unbounded,
		/// non-fixed Edm.String. Key columns get Nullable false: ('Id', 'Int', 'True') gives
		/// Edm.Int32 with Nullable false.
		/// </summary>
		private string BuildProperty(string name, string dataType, string isKey)
		{
			string b = "Max";
			string a = "true";
			if (isKey.ToLower().Equals("true"))
			{
				a = "false";
			}
			string str = "\t<Property Name=\"" + name + "\" Type=\"";
			string text = dataType.ToLower().Trim();
			if (text.StartsWith("datetime"))
			{
				str = str + "Edm.DateTime\" Nullable=\"" + a + "\"";
			}
			else
			{
				if (text.StartsWith("int"))
				{
					str = str + "Edm.Int32\" Nullable=\"" + a + "\"";
				}
				else
				{
					if (text.StartsWith("double"))
					{
						str = str + "Edm.Double\" Nullable=\"" + a + "\"";
					}
					else
					{
						if (text.StartsWith("bool") || text.StartsWith("boolean"))
						{
							str += "Edm.Boolean\"";
						}
						else
						{
							string str2 = str;
							str = string.Concat(new string[]
							{
								str2,
								"Edm.String\" Nullable=\"",
								a,
								"\" MaxLength=\"",
								b,
								"\" "
							});
							str += "FixedLength=\"false\" ";
						}
					}
				}
			}
			return str + "/>\r\n";
		}

		public void OnBeginRequest(FeedContext context)
		{
		}

		/// <summary>
		/// Reads three parallel lists (column names, key flags and data types) by the same index,
		/// so they must have equal length. Without any 'odata:cname' value, the item adds nothing
		/// beyond the header.
		/// </summary>
		public void WriteEntitySet(FeedContext context, AttributeItem item)
		{
			if (!headerWritten)
			{
				this.WriteHeader(context);
			}
			ObjectList3 c = item.FindValues("odata:cname", false);
			string text = item.GetValue("odata:table");
			string str = "";
			string str2 = "";
			string str3 = "";
			if (c == null)
			{
				return;
			}
			this.entitySets = this.entitySets + Indent4 + "<EntitySet Name=\"" + text + "\" EntityType=\"Internal" + this.containerName + "Schema." + text + "\" />\r\n";
			for (int i = 0; i < c.CountItems(); i++)
			{
				// Column prefixes are stripped. Key columns are also listed in the Key element as
				// PropertyRef entries.
				string text2 = RequestHelpers.StripPrefix((string)c.GetItem(i));
				string text3 = (string)item.FindValues("odata:iskey", false).GetObject(i);
				string text4 = (string)item.FindValues("odata:cdatatype", false).GetObject(i);
				if (text3.ToLower().Equals("true"))
				{
					string str4 = str2;
					str2 = str4 + Indent5 + "<PropertyRef Name=\"" + text2 + "\" />\r\n";
				}
				str3 += this.BuildProperty(text2, text4, text3);
			}
			str = Indent3 + "<EntityType Name=\"" + text + "\">\r\n";
			str = str + Indent4 + "<Key>\r\n";
			str += str2;
			str = str + Indent4 + "</Key>\r\n";
			str += str3;
			str = str + Indent3 + "</EntityType>\r\n";
			this.outputBuffer.Append(str);
			this.FlushOutput(context);
		}

		/// <summary>
		/// Writes the buffer as UTF-8 to ResponseStream or the context's stream, then resets it.
		/// Failures are rethrown as RSBException.
		/// </summary>
		private void FlushOutput(FeedContext context)
		{
			try
			{
				byte[] a = null;
				StreamWrapper3 outputStream = this.ResponseStream;
				a = TextConverter.StringToUtf8Bytes(this.outputBuffer.Text());
				if (outputStream == null && context.ResponseStream != null)
				{
					outputStream = context.ResponseStream;
				}
				if (outputStream != null)
				{
					outputStream.Write(a);
					outputStream.Flush();
				}
				this.outputBuffer = new TextBuilder();
			}
			catch (Exception exception)
			{
				throw new MelmeTro.RSBException("rsb:ds_response", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + CodedException.GetExceptionMessage(exception));
			}
		}
	}
}
