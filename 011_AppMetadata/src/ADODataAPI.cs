/*
 * Turns request items into OData-style responses. AtomFeedWriter and JsonFeedWriter write entity
 * feeds, ServiceDocumentWriter and JsonServiceDocumentWriter write service documents that list
 * collections, FeedItemParser reads JSON text into item attributes, and LogServiceAdapter passes
 * log lines to the request's cache store. The feed writers expect Initialize first, then WriteItem
 * for each item, then Complete. The first item triggers the feed header, and entries collect in a
 * text buffer that is flushed to the response stream after every 151 entries and again at the end.
 * A key-based query keeps its single entry and writes it only at the end, instead of writing a
 * feed. Errors raise the HTTP status and write an error document in the writer's own format.
 */
using System;
using System.Text;

using MelmeTro;
using System.Data.Common;



// DATA SERVICES

namespace App.Metadata
{
	/// <summary>
	/// Adapts the log service interface onto the request's cache store, tagging each line with the
	/// current output name.
	/// </summary>
	internal sealed class LogServiceAdapter : RSBLogService
	{
		private RequestContext context;

		public LogServiceAdapter(RequestContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Only the exception's Message is logged, so the stack trace and any inner exceptions are
		/// dropped.
		/// </summary>
		public void LogError(Exception error)
		{
			Log("error", error.Message);
		}

		public void LogError(string message)
		{
			Log("error", message);
		}

		public void Log(string level, string message)
		{
			// A null output name is logged as an empty string, so WriteLog never receives a null
			// name.
			this.context.cacheStore.WriteLog((this.context.outputOptions.Name != null) ? this.context.outputOptions.Name : "", level, message);
		}
	}

	/// <summary>
	/// Copies the top-level scalar fields of a JSON document onto an item as attributes.
	/// </summary>
	internal sealed class FeedItemParser
	{
		public FeedItemParser()
		{
		}

		/// <summary>
		/// Only leaf children become attributes. The "__metadata" child and any child that has
		/// children of its own are skipped, so nested objects and arrays are never copied.
		/// </summary>
		private void ReadProperties(RsbItem item, TreeNode node)
		{
			ObjectList children = node.GetChildren();
			for (int i = 0; i < children.GetCount(); i++)
			{
				TreeNode child = (TreeNode)children.GetAt(i);
				string name = child.GetNewLine();
				bool isMetadata = StringHelper.EqualsIgnoreCase(name, FeedItemParser.MetadataKey);
				if (isMetadata)
				{
				}
				else
				{
					bool hasChildren = child.GetChildCount() > 0;
					if (!hasChildren)
					{
						string value = ParseValue(child.GetText());
						item.AppendAttribute(name, value);
					}
				}
			}
		}

		/// <summary>
		/// Any failure, whether from parsing or from reading properties, is rethrown as one
		/// RSBException with the code rsb:feed_parser, so callers see a single error type.
		/// </summary>
		public void Parse(RsbItem item, string text)
		{
			try
			{
				JsonDocument document = new JsonDocument(null, new object());
				// Lenient mode lets the parser accept text that strict JSON rules would reject.
				document.SetLenient(true);
				document.Parse(text);
				TreeNode root = document.SelectNode("/");
				string rootName = root.GetNewLine();
				// Properties are read only when the root node is named "json". Any other root
				// leaves the item unchanged and raises no error.
				bool notJson = !StringHelper.EqualsIgnoreCase(rootName, "json");
				if (!notJson)
				{
					this.ReadProperties(item, root);
				}
			}
			catch (Exception)
			{
				throw new RSBException("rsb:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
			}
		}

		/// <summary>
		/// Removes surrounding quotes and turns an embedded "/Date(n)" marker into a date string.
		/// Anything else is returned as it came in, and null stays null.
		/// </summary>
		private static string ParseValue(string text)
		{
			string value = text;
			bool hasValue = value != null;
			if (hasValue)
			{
				// Quotes are stripped only when the text has at least two characters and both ends
				// are '"'. For example, "\"abc\"" becomes abc, while a lone "\"" is kept.
				hasValue = value.Length > 1;
				if (hasValue)
				{
					char first = value[0];
					char last = value[value.Length - 1];
					bool quoted = first == '"' && last == '"';
					if (quoted)
					{
						value = StringHelper.Slice(value, 1, value.Length - 1);
					}
				}
				int start = value.IndexOf(FeedItemParser.DatePrefix);
				bool found = start > -1;
				if (found)
				{
					// The first ")" in the whole string is used as the end. It must come after the
					// prefix, otherwise the value is left as it is.
					int end = value.IndexOf(")");
					found = end > start;
					if (found)
					{
						// For "/Date(1000)/", start is 0 and end is 10, so the slice from 6 to 10
						// leaves "1000".
						value = StringHelper.Slice(value, start + FeedItemParser.DatePrefix.Length, end);
						long ticks = FeedItemParser.EpochTicks;
						try
						{
							// The number is scaled by 10000 and added to EpochTicks. If it cannot
							// be parsed, the error is swallowed and the date is built from
							// EpochTicks alone.
							ticks += NameMatcher.ParseLong(value) * 10000L;
						}
						catch (Exception)
						{
						}
						value = new DateParser(ticks).ToString();
					}
				}
			}
			string result = value;
			return result;
		}

		private static string MetadataKey = "__metadata";
		private static long EpochTicks = 621355968000000000L;
		private static string DatePrefix = "/Date(";
	}

	/// <summary>
	/// Writes query results as an Atom feed. In key-query mode it writes a single standalone entry
	/// instead. Shared buffers and flags carry state from Initialize through WriteItem to Complete,
	/// so one instance serves one response.
	/// </summary>
	internal class AtomFeedWriter : HandlerBase, IItemWriter
	{
		/// <summary>
		/// headerWritten is set before the attempt, so a failed header is never retried. On failure
		/// the partial header is discarded from the buffer, and headerFailed makes WriteItem drop
		/// every later item.
		/// </summary>
		private void EnsureHeader(RequestContext context, RsbItem item)
		{
			headerWritten = true;
			try
			{
				this.WriteFeedHeader(context, item);
			}
			catch (RSBException error)
			{
				FeedBuffer.SetLength(0);
				headerFailed = true;
				this.HandleError(context, error);
			}
		}

		/// <summary>
		/// Builds the "(key)" predicate used in entry titles, ids and links. The key attribute's
		/// value is used when it is present; otherwise entryCount is used. For example, id=42 gives
		/// "(42)". Because WriteEntry increments entryCount first, an item without a key gives
		/// "(1)" for the first entry.
		/// </summary>
		protected internal void WriteKeyPredicate(RsbItem item)
		{
			KeyBuffer.SetLength(0);
			KeyBuffer.Append("(");
			bool useIndex = keyName == null || WebUtils.IsNullOrEmpty(item.GetAttribute(keyName));
			if (!useIndex)
			{
				KeyBuffer.Append(item.GetAttribute(keyName));
			}
			else
			{
				KeyBuffer.Append(entryCount.ToString());
			}
			KeyBuffer.Append(")");
		}

		/// <summary>
		/// When no item ever arrived, Complete still writes the header so that an empty list
		/// produces a well-formed feed. Key queries skip the header, because they have no feed
		/// element.
		/// </summary>
		public void Complete(RequestContext context)
		{
			bool started = headerWritten || keyQuery;
			if (!started)
			{
				this.EnsureHeader(context, null);
			}
			this.WriteFeedFooter(context);
		}

		/// <summary>
		/// The status is changed only if it is not already an error (below 400). A second entry for
		/// a key query gives 500, and other errors give 400. Failures while reading or setting the
		/// status are ignored, so the error document is still written.
		/// </summary>
		public void HandleError(RequestContext context, RSBException error)
		{
			ServerPath server = AppContext.GetServer();
			bool hasServer = server != null;
			if (hasServer)
			{
				try
				{
					bool statusSet = server.GetResponse().GetStatusCode() >= 400;
					if (!statusSet)
					{
						bool single = !multipleEntries;
						if (!single)
						{
							server.GetResponse().SetStatusCode(500);
						}
						else
						{
							server.GetResponse().SetStatusCode(400);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			this.WriteError(context, error);
		}

		/// <summary>
		/// Reads every per-request setting from the output options and the query item. It must run
		/// before any item is written, because WriteFeedHeader and BuildEntry read Query,
		/// FeedTitle, BaseUri and the property maps.
		/// </summary>
		public virtual void Initialize(RequestContext context)
		{
			bool flag;
			flag = !WebUtils.ContainsTabbedLine(ExportConstants.KeyQueryOption, context.outputOptions);
			if (!flag)
			{
				keyQuery = true;
			}
			flag = !(Query == null);
			if (!flag)
			{
				// When no query item was assigned beforehand, the top meta item of the context is
				// used.
				Query = context.TopMetaItem();
			}
			httpMethod = Query.GetAttribute(ExportConstants.ParamPrefix + "httpmethod");
			flag = context.outputOptions.ScriptBlocks.Size() <= 0;
			if (!flag)
			{
				// A script block on the stack takes priority as the source of operation info. Only
				// when there is none is the operation looked up by the "_opname" value.
				ScriptBlock script = (ScriptBlock)context.outputOptions.ScriptBlocks.Peek();
				flag = script == null;
				if (!flag)
				{
					operation = script.GetInfo();
				}
			}
			else
			{
				string opName = Query.GetFirstValue("_opname", false);
				flag = opName == null;
				if (!flag)
				{
					operation = (OperationExporter)context.outputOptions.Operations.Get(opName);
				}
			}
			flag = Query == null || Query.GetAttribute(AtomFeedWriter.TitleKey) == null;
			if (!flag)
			{
				FeedTitle = Query.GetAttribute(AtomFeedWriter.TitleKey);
				BaseUri = Query.GetAttribute(AtomFeedWriter.LinkKey);
				flag = !(BaseUri == null);
				if (!flag)
				{
					BaseUri = "";
				}
				int index = BaseUri.IndexOf(".torratia");
				flag = index > -1;
				if (flag)
				{
					BaseUri = StringHelper.Slice(BaseUri, 0, index + 4) + "/";
				}
			}
			// The namespace attributes are collected only for key queries. There the entry is the
			// root element and must carry the declarations that the feed element would otherwise
			// hold.
			flag = !keyQuery || namespaceBuffer == null;
			if (!flag)
			{
				namespaceBuffer.Append(" xmlns:d=\"" + AtomFeedWriter.DataServicesNamespace + "\"");
				namespaceBuffer.Append("").Append(AtomFeedWriter.AtomNamespace).Append("\"");
				namespaceBuffer.Append("").Append(AtomFeedWriter.MetadataNamespace).Append("\"");
				namespaceBuffer.Append("").Append(EngineHost.NamespaceRoot).Append("\"");
				namespaceBuffer.Append(" xml:base=\"").Append(BaseUri).Append("\"");
			}
			string select = Query.GetFirstValue("odata:select", true);
			flag = WebUtils.IsNullOrEmpty(select);
			if (!flag)
			{
				string[] names = Utility.SplitCommaList(select, true);
				for (int i = 0; i < names.Length; i++)
				{
					// Selected names are stored under lower-case keys, so later lookups against
					// them are case-sensitive on the lower-cased form.
					SelectedProperties.Put(names[i].ToLower(), names[i]);
				}
			}
			flag = operation != null;
			if (flag)
			{
				// Each operation attribute becomes a mapping from its lower-cased alias, or its
				// name when the alias is empty, to the original spelling and data type. This map
				// decides which item attributes are written at all.
				for (int i = 0; i < operation.Attributes.GetCount(); i++)
				{
					ParameterInfo attribute = (ParameterInfo)operation.Attributes.GetItem(i);
					string name = attribute.Alias;
					flag = !Utility.IsNullOrEmpty(name);
					if (!flag)
					{
						name = attribute.Name;
					}
					string type = attribute.DataType;
					PropertyMappings.Put(name.ToLower(), new PropertyMapping(name, type));
				}
			}
			keyName = Query.GetAttribute("odata:key");
			flag = keyName == null || !(keyName.IndexOf(":") > -1);
			if (!flag)
			{
				// A prefixed key such as "sql:id" is reduced to "id", the part after the first
				// colon.
				keyName = StringHelper.SubstringFrom(keyName, keyName.IndexOf(":") + 1);
			}
			containerName = Query.GetAttribute("odata:container");
		}

		/// <summary>
		/// Items arriving after a failed header are silently dropped.
		/// </summary>
		public void WriteItem(RequestContext context, RsbItem item)
		{
			bool started = headerWritten || keyQuery;
			if (!started)
			{
				this.EnsureHeader(context, item);
			}
			if (headerFailed)
			{
				return;
			}
			this.WriteEntry(context, item);
		}

		/// <summary>
		/// Maps a property's declared data type to an Edm type name. A null type or "string" gives
		/// Edm.String. date/datetime, int/integer, bool/boolean and double map to the matching Edm
		/// types, ignoring case. Any other type, and any unmapped property, gives "".
		/// </summary>
		protected internal string MapEdmType(string name)
		{
			string type = this.GetEdmType(name);
			bool notString = type != null && !type.ToLower().Equals("string");
			string result;
			if (!notString)
			{
				result = AtomFeedWriter.EdmString;
			}
			else
			{
				bool other = !type.ToLower().Equals("datetime") && !type.ToLower().Equals("date");
				if (!other)
				{
					result = AtomFeedWriter.EdmDateTime;
				}
				else
				{
					other = !type.ToLower().Equals("int") && !type.ToLower().Equals("integer");
					if (!other)
					{
						result = AtomFeedWriter.EdmInt32;
					}
					else
					{
						other = !type.ToLower().Equals("bool") && !type.ToLower().Equals("boolean");
						if (!other)
						{
							result = AtomFeedWriter.EdmBoolean;
						}
						else
						{
							other = !type.ToLower().Equals("double");
							if (!other)
							{
								result = AtomFeedWriter.EdmDouble;
							}
							else
							{
								result = "";
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sends the buffered text and then clears the buffer. ResponseStream takes priority, with
		/// the context's stream as a fallback. When neither exists, the text is discarded. Any
		/// write failure is rethrown as rsb:ds_response.
		/// </summary>
		protected internal void Flush(RequestContext context)
		{
			try
			{
				byte[] data = null;
				OutputStreamWrapper stream = ResponseStream;
				data = NameMatcher.GetBytes(FeedBuffer.GetText());
				bool hasStream = stream != null || context.responseStream == null;
				if (!hasStream)
				{
					stream = context.responseStream;
				}
				hasStream = stream != null;
				if (hasStream)
				{
					stream.Write(data);
					stream.Flush();
				}
				FeedBuffer.SetLength(0);
			}
			catch (Exception error)
			{
				throw new RSBException("rsb:ds_response", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + ExceptionFormatter.Format(error));
			}
		}

		/// <summary>
		/// Only a POST with an HTTP headers item gets a Location header of BaseUri + FeedTitle +
		/// key, along with status 201.
		/// </summary>
		protected internal void SetLocationHeader(RequestContext context, string path)
		{
			bool notPost = httpMethod == null || !StringHelper.EqualsIgnoreCase(httpMethod, "post");
			if (!notPost)
			{
				bool hasHeaders = context.FindItem(HttpHeadersItem.HttpHeadersTempName) != null;
				if (!hasHeaders)
				{

				}
				else
				{
					context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Location", BaseUri + FeedTitle + path);
					context.FindItem(ResponseProvider.ProviderName).SetAttribute("statuscode", "201");
				}
			}
		}

		/// <summary>
		/// Writes an XML error document and flushes it at once. Setting keyQuery afterwards keeps
		/// Complete from adding a feed header or a closing feed tag after the error. Any failure
		/// here is swallowed.
		/// </summary>
		protected internal virtual void WriteError(RequestContext context, RSBException error)
		{
			try
			{
				context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "application/xml");
				FeedBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
				FeedBuffer.Append("<error xmlns=\"" + AtomFeedWriter.MetadataNamespace + "\">\r\n");
				FeedBuffer.Append("<code>" + WebUtils.XmlEscape(error.GetCode()) + "</code>\r\n");
				FeedBuffer.Append("<message>" + WebUtils.XmlEscape(error.GetMessage()) + "</message>\r\n");
				FeedBuffer.Append("</error>");
				this.Flush(context);
				keyQuery = true;
			}
			catch (Exception)
			{
			}
		}

		protected internal virtual void WriteFeedHeader(RequestContext context, RsbItem item)
		{
			FeedBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
			FeedBuffer.Append("<feed xmlns=\"" + AtomFeedWriter.AtomNamespace + "\" ");
			FeedBuffer.Append("xml:base=\"" + BaseUri + "\" ");
			FeedBuffer.Append("xmlns:m=\"" + AtomFeedWriter.MetadataNamespace + "\" ");
			FeedBuffer.Append("xmlns:info=\"" + EngineHost.NamespaceRoot + "\" ");
			FeedBuffer.Append("xmlns:d=\"" + AtomFeedWriter.DataServicesNamespace + "\"");
			FeedBuffer.Append(">\r\n");
			FeedBuffer.Append(AtomFeedWriter.Indent + "<title type=\"text\">");
			FeedBuffer.Append(FeedTitle);
			FeedBuffer.Append("</title>\r\n");
			FeedBuffer.Append(AtomFeedWriter.Indent + "<id>" + BaseUri + FeedTitle + "/</id>\r\n");
			FeedBuffer.Append(AtomFeedWriter.Indent + "<updated>");
			// atom:updated from the query overrides the current timestamp.
			bool hasUpdated = !(Query.GetFirstValue("atom:updated", true) == null);
			if (!hasUpdated)
			{
				FeedBuffer.Append(WebUtils.GetTimestamp());
			}
			else
			{
				FeedBuffer.Append(Query.GetFirstValue("atom:updated", true));
			}
			FeedBuffer.Append("</updated>\r\n");
			hasUpdated = operation != null;
			if (!hasUpdated)
			{

			}
			else
			{
				FeedBuffer.Append(operation.BuildInfoXml());
			}
			FeedBuffer.Append(AtomFeedWriter.Indent + "<link rel=\"self\" title=\"" + FeedTitle + "\" href=\"" + FeedTitle + "\" />\r\n");
			string count = Query.GetFirstValue("odata:count", true);
			hasUpdated = WebUtils.IsNullOrEmpty(count);
			if (!hasUpdated)
			{
				FeedBuffer.Append(AtomFeedWriter.Indent + "<m:count>" + WebUtils.XmlEscape(count) + "</m:count>");
			}
		}

		/// <summary>
		/// For key queries the first entry is only stored, with its own XML declaration, and is
		/// written by WriteFeedFooter. A second entry sets multipleEntries and throws, which makes
		/// HandleError choose status 500. In list mode entries go into FeedBuffer and are flushed
		/// once more than 150 have been buffered.
		/// </summary>
		protected internal virtual void WriteEntry(RequestContext context, RsbItem item)
		{
			entryCount++;
			bool listMode = !keyQuery;
			if (!listMode)
			{
				listMode = entryFound;
				if (!listMode)
				{
					singleEntry = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
					singleEntry += this.BuildEntry(context, item);
					entryFound = true;
				}
				else
				{
					multipleEntries = true;
					throw new RSBException("rsb:dataservices", "Multiple entries found for key-based query.");
				}
			}
			else
			{
				FeedBuffer.Append(this.BuildEntry(context, item));
				entriesWritten++;
				listMode = entriesWritten > 150;
				if (!listMode)
				{

				}
				else
				{
					this.Flush(context);
					entriesWritten = 0;
				}
			}
		}

		/// <summary>
		/// List mode adds an optional next link, closes the feed and flushes. Key mode writes the
		/// stored entry if one was found. If none was found, nothing at all is written.
		/// </summary>
		protected internal virtual void WriteFeedFooter(RequestContext context)
		{
			bool single = keyQuery;
			if (!single)
			{
				string nextUrl = context.TopMetaItem().GetAttribute("odata:nexturl");
				single = nextUrl != null;
				if (!single)
				{

				}
				else
				{
					FeedBuffer.Append("<link rel=\"next\" href=\"").Append(WebUtils.XmlEscape(nextUrl)).Append("\" />\r\n");
				}
				FeedBuffer.Append("</feed>\r\n");
				this.Flush(context);
			}
			else
			{
				single = !entryFound;
				if (!single)
				{
					FeedBuffer.Append(singleEntry);
					this.Flush(context);
				}
			}
		}

		/// <summary>
		/// Builds one entry's XML in entryBuffer. The content is returned as text, so the buffer
		/// can be reused for the next entry.
		/// </summary>
		private string BuildEntry(RequestContext context, RsbItem item)
		{
			entryBuffer.SetLength(0);
			this.WriteKeyPredicate(item);
			bool flag = !keyQuery;
			if (!flag)
			{
				entryBuffer.Append("<entry");
				entryBuffer.Append(namespaceBuffer.GetText());
				entryBuffer.Append(">\n");
			}
			else
			{
				entryBuffer.Append("<entry>\n");
				this.SetLocationHeader(context, KeyBuffer.GetText());
			}
			entryBuffer.Append("<title>").Append(WebUtils.XmlEscape(KeyBuffer.GetText())).Append("</title>");
			entryBuffer.Append("<id>").Append(WebUtils.XmlEscape(BaseUri + FeedTitle + KeyBuffer.GetText())).Append("</id>");
			flag = containerName == null || !(containerName.Length > 0);
			if (!flag)
			{
				entryBuffer.Append("<category term=\"Internal" + containerName + "Schema." + FeedTitle + "\" scheme=\"http://schemas.microsoft.com/ado/2007/08/dataservices/scheme\" />");
			}
			entryBuffer.Append("<link rel=\"edit\" title=\"").Append(FeedTitle).Append("\" href=\"").Append(FeedTitle).Append(WebUtils.XmlEscape(KeyBuffer.GetText())).Append("\"/>");
			entryBuffer.Append("<content type=\"application/xml\">\n").Append("\t\t<m:properties>\n");
			// Every mapped property that passes the select filter but is missing on the item is
			// added as an empty attribute. That way it still appears in the output, typed as
			// m:null.
			ObjectEnumerator keys = PropertyMappings.GetKeyEnumerator();
			while (keys.HasNext())
			{
				string key = (string)keys.NextItem();
				flag = SelectedProperties.GetCount() <= 0 || SelectedProperties.ContainsKey((object)key);
				if (flag)
				{
					flag = !(item.CountAttrValues(key) == 0);
					if (!flag)
					{
						item.SetAttribute(key, "");
					}
				}
			}
			ObjectList names = item.GetMatchingNames((string)null, false);
			// Sorting gives a stable, alphabetical property order in each entry.
			names.Sort();
			for (int i = 0; i < names.GetCount(); i++)
			{
				string name = (string)names.GetAt(i);
				flag = this.IsMappedProperty(name) && (SelectedProperties.GetCount() <= 0 || SelectedProperties.ContainsKey((object)name));
				if (flag)
				{
					string value = item.GetAttribute(name);
					string type = this.MapEdmType(name);
					name = this.GetElementName(name);
					entryBuffer.Append("<d:").Append(name);
					flag = WebUtils.IsNullOrEmpty(type);
					if (!flag)
					{
						entryBuffer.Append(" m:type=\"").Append(type).Append("\"");
						flag = !WebUtils.IsNullOrEmpty(value);
						if (!flag)
						{
							// A typed property with an empty value gets m:null="true" and is then
							// closed as an empty element, because the value check further down
							// finds it empty.
							entryBuffer.Append(" m:null=\"true\"");
						}
						else
						{
							flag = !type.Equals(AtomFeedWriter.EdmDateTime);
							if (!flag)
							{
								// Date values are parsed with the current culture and rewritten in
								// DateTimeFormat. Boolean values are normalized to "true" or
								// "false", with "false" for unparseable text.
								DateParser date = DateParser.Parse(value, false, System.Globalization.CultureInfo.CurrentCulture);
								value = date.Format(AtomFeedWriter.DateTimeFormat);
							}
							else
							{
								flag = !type.Equals(AtomFeedWriter.EdmBoolean);
								if (!flag)
								{
									value = Utility.ParseBoolOrDefault(value, false) ? "true" : "false";
								}
							}
						}
					}
					flag = !WebUtils.IsNullOrEmpty(value);
					if (!flag)
					{
						entryBuffer.Append("/>");
					}
					else
					{
						entryBuffer.Append(">").Append(WebUtils.XmlEscape(value)).Append("</d:").Append(name).Append(">");
					}
				}
			}
			entryBuffer.Append("\t\t</m:properties>\n");
			entryBuffer.Append("</content>\n");
			entryBuffer.Append("</entry>");
			return entryBuffer.GetText();
		}

		/// <summary>
		/// Unmapped or empty names return false, so BuildEntry and JsonFeedWriter skip those
		/// attributes.
		/// </summary>
		protected internal bool IsMappedProperty(string name)
		{
			bool result;
			bool hasName = !WebUtils.IsNullOrEmpty(name);
			if (!hasName)
			{
				result = false;
			}
			else
			{
				result = PropertyMappings.ContainsKey((object)name);
			}
			return result;
		}

		/// <summary>
		/// Returns the original-cased element name, or "" when the name is not mapped.
		/// </summary>
		protected internal string GetElementName(string name)
		{
			bool mapped = !WebUtils.IsNullOrEmpty(name) && PropertyMappings.ContainsKey((object)name);
			string result;
			if (!mapped)
			{
				result = "";
			}
			else
			{
				PropertyMapping mapping = (PropertyMapping)PropertyMappings.Get(name);
				result = mapping.ElementName;
			}
			return result;
		}

		/// <summary>
		/// Returns the declared data type of a mapped property. An unmapped or empty name gives "",
		/// and MapEdmType then turns that "" into no type at all.
		/// </summary>
		protected internal string GetEdmType(string name)
		{
			bool mapped = !WebUtils.IsNullOrEmpty(name) && PropertyMappings.ContainsKey((object)name);
			string result;
			if (!mapped)
			{
				result = "";
			}
			else
			{
				PropertyMapping mapping = (PropertyMapping)PropertyMappings.Get(name);
				result = mapping.EdmType;
			}
			return result;
		}

		protected internal TextBuilder FeedBuffer = new TextBuilder();
		private bool headerWritten = false;
		private bool headerFailed = false;
		private bool entryFound = false;
		private bool multipleEntries = false;
		public OutputStreamWrapper ResponseStream = null;
		protected internal RsbItem Query = null;
		private string singleEntry = "";
		protected internal string BaseUri = "";
		protected internal string FeedTitle = "";
		private bool keyQuery = false;
		private OperationExporter operation = null;
		private string httpMethod = null;
		protected internal DatePartMap SelectedProperties = new DatePartMap();
		private TextBuilder entryBuffer = new TextBuilder();
		private TextBuilder namespaceBuffer = new TextBuilder();
		protected internal TextBuilder KeyBuffer = new TextBuilder();
		protected internal DatePartMap PropertyMappings = new DatePartMap();
		private string keyName = null;
		/// <summary>
		/// Number of entries buffered since the last flush. It is reset to 0 at each periodic
		/// flush.
		/// </summary>
		protected internal int entriesWritten = 0;
		private string containerName = "";
		/// <summary>
		/// Running count of entries written. It stands in for the key when an item has no key
		/// value.
		/// </summary>
		protected internal int entryCount = 0;
		public AtomFeedWriter()
		{
		}

		public static string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
		public static string AtomNamespace = "http://www.w3.org/2005/Atom";
		public static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
		public static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
		private static string TitleKey = "odata:title";
		private static string LinkKey = "odata:link";
		public static string EdmString = "Edm.String";
		public static string EdmDateTime = "Edm.DateTime";
		public static string EdmInt32 = "Edm.Int32";
		public static string EdmBoolean = "Edm.Boolean";
		public static string EdmDouble = "Edm.Double";
		private static string Indent = "  ";

		/// <summary>
		/// Stores a property's output element name together with its declared data type.
		/// </summary>
		protected internal sealed class PropertyMapping
		{
			public string ElementName;
			public string EdmType;

			public PropertyMapping(string elementName, string edmType)
			{
				this.ElementName = elementName;
				this.EdmType = edmType;
			}
		}
	}

	/// <summary>
	/// Writes the same results as a verbose OData JSON array, optionally wrapped in a callback
	/// call. It reuses the base class's setup, buffering and key predicate.
	/// </summary>
	internal sealed class JsonFeedWriter : AtomFeedWriter
	{
		private string version;
		private int entryIndex;
		private string entityType = null;
		private string entityUri = null;

		public JsonFeedWriter() : base()
		{
			entryIndex = 0;
			this.version = JsonFormatter.Version2;
		}

		public override void Initialize(RequestContext context)
		{
			// The output format is cleared before the base setup runs.
			context.outputOptions.Format = null;
			base.Initialize(context);
			string container = Query.GetAttribute("odata:container");
			string title = Query.GetAttribute("odata:title");
			// The entity type written in each entry's metadata is built from the container and
			// title attributes.
			entityType = "Internal" + container + "Schema." + title;
			this.entityUri = BaseUri + FeedTitle;
		}

		/// <summary>
		/// Builds a JSON error object from the error's code and message, with a fixed "en-US"
		/// language value.
		/// </summary>
		protected internal override void WriteError(RequestContext context, RSBException error)
		{
			string code = JsonFormatter.EscapeJsonString(error.GetCode());
			string message = JsonFormatter.EscapeJsonString(error.GetMessage());
			FeedBuffer.Append("{\r\n");
			FeedBuffer.Append("\"error\": {\r\n");
			this.WriteProperty("code", AtomFeedWriter.EdmString, code);
			this.WriteSeparator();
			FeedBuffer.Append("\"message\": {\r\n");
			this.WriteProperty("lang", AtomFeedWriter.EdmString, "en-US");
			this.WriteSeparator();
			this.WriteProperty("value", AtomFeedWriter.EdmString, message);
			FeedBuffer.Append("\r\n}");
			FeedBuffer.Append("\r\n}");
			FeedBuffer.Append("\r\n}");
		}

		/// <summary>
		/// The callback name is accepted only if every character is a letter, a digit, '_', '$' or
		/// '.'. Any other character makes this return null, so no wrapper is written. An empty or
		/// null value is returned unchanged.
		/// </summary>
		private string GetCallback()
		{
			string callback = Query.GetFirstValue("odata:callback", true);
			if (WebUtils.IsNullOrEmpty(callback))
			{
				return callback;
			}
			for (int i = 0; i < callback.Length; i++)
			{
				char ch = callback[i];
				bool allowed = char.IsLetterOrDigit(ch) || ch == '_' || ch == '$' || ch == '.';
				if (!allowed)
				{
					return null;
				}
			}
			return callback;
		}

		protected internal override void WriteFeedHeader(RequestContext context, RsbItem item)
		{
			string callback = this.GetCallback();
			bool flag = WebUtils.IsNullOrEmpty(callback);
			if (!flag)
			{
				FeedBuffer.Append(callback).Append("(");
			}
			flag = !this.version.Equals(JsonFormatter.Version1);
			if (!flag)
			{
				FeedBuffer.Append("{\r\n");
				FeedBuffer.Append("");
			}
			else
			{
				FeedBuffer.Append("{\r\n");
				FeedBuffer.Append("");
				FeedBuffer.Append("\"results\": ");
			}
			FeedBuffer.Append("[");
		}

		/// <summary>
		/// Entries after the first are preceded by ", ". The metadata block always comes first, so
		/// each property's leading separator follows a value.
		/// </summary>
		protected internal override void WriteEntry(RequestContext context, RsbItem item)
		{
			entryCount++;
			this.WriteKeyPredicate(item);
			this.SetLocationHeader(context, KeyBuffer.GetText());
			bool flag = entryIndex > 0;
			if (!flag)
			{

			}
			else
			{
				FeedBuffer.Append(", ");
			}
			FeedBuffer.Append("\r\n{");
			this.WriteMetadata(this.entityUri, entityType);
			// As in BuildEntry, mapped and selected properties missing on the item are added as
			// empty values, which are written as JSON null.
			ObjectEnumerator keys = PropertyMappings.GetKeyEnumerator();
			while (keys.HasNext())
			{
				string key = (string)keys.NextItem();
				flag = SelectedProperties.GetCount() <= 0 || SelectedProperties.ContainsKey((object)key);
				if (flag)
				{
					flag = !(item.CountAttrValues(key) == 0);
					if (!flag)
					{
						item.SetAttribute(key, "");
					}
				}
			}
			ObjectList names = item.FindNames("*");
			for (int i = 0; i < names.GetCount(); i++)
			{
				string name = (string)names.GetItem(i);
				flag = this.IsMappedProperty(name);
				if (flag)
				{
					string type = this.MapEdmType(name);
					// Properties whose type maps to no Edm type are left out of the JSON entirely.
					flag = type.Length > 0;
					if (flag)
					{
						string value = item.GetAttribute(name);
						this.WriteSeparator();
						name = this.GetElementName(name);
						this.WriteProperty(name, type, value);
					}
				}
			}
			FeedBuffer.Append("\r\n}");
			entriesWritten++;
			flag = entriesWritten > 150;
			if (!flag)
			{

			}
			else
			{
				this.Flush(context);
				entriesWritten = 0;
			}
			entryIndex++;
		}

		/// <summary>
		/// The array is closed first. Then the __next and __count members are added outside it,
		/// followed by the closing braces and, when a callback was accepted, the ");" that closes
		/// the wrapper.
		/// </summary>
		protected internal override void WriteFeedFooter(RequestContext context)
		{
			FeedBuffer.Append("\r\n]");
			bool flag = !this.version.Equals(JsonFormatter.Version1);
			if (!flag)
			{
				FeedBuffer.Append("}");
			}
			else
			{
				string nextUrl = context.TopMetaItem().GetAttribute("odata:nexturl");
				flag = nextUrl != null;
				if (!flag)
				{
				}
				else
				{
					FeedBuffer.Append(", \"__next\": \"" + JsonFormatter.EscapeJsonString(nextUrl) + "\"\r\n");
				}
				string count = Query.GetFirstValue("odata:count", true);
				flag = WebUtils.IsNullOrEmpty(count);
				if (!flag)
				{
					FeedBuffer.Append(", \"__count\": \"" + JsonFormatter.EscapeJsonString(count) + "\"\r\n");
				}
				else
				{
					FeedBuffer.Append("\r\n");
				}
				FeedBuffer.Append("}\r\n");
				FeedBuffer.Append("}");
			}
			string callback = this.GetCallback();
			flag = WebUtils.IsNullOrEmpty(callback);
			if (!flag)
			{
				FeedBuffer.Append(");");
			}
			this.Flush(context);
		}

		/// <summary>
		/// Writes the "__metadata" object. The uri is the entity URI with the escaped key predicate
		/// appended, for example uri + "(42)". The type member is preceded by a separator only when
		/// a uri was written.
		/// </summary>
		private void WriteMetadata(string uri, string type)
		{
			FeedBuffer.Append("\r\n\"").Append(JsonFeedWriter.MetadataProperty).Append("\": {\r\n");
			bool flag = uri != null;
			if (!flag)
			{

			}
			else
			{
				FeedBuffer.Append("\"").Append(JsonFeedWriter.UriKey).Append("\": \"").Append(uri).Append(JsonFormatter.EscapeJsonString(KeyBuffer.GetText())).Append("\"");
			}
			flag = type != null;
			if (!flag)
			{

			}
			else
			{
				flag = uri != null;
				if (!flag)
				{

				}
				else
				{
					this.WriteSeparator();
				}
				FeedBuffer.Append("\"").Append(JsonFeedWriter.TypeKey).Append("\": \"").Append(type).Append("\"\r\n");
			}
			FeedBuffer.Append("}");
		}

		private void WriteSeparator()
		{
			FeedBuffer.Append(", ");
		}

		/// <summary>
		/// Nothing is written when the name or type is null, and an empty value is written as null.
		/// String and Double values are quoted and escaped, DateTime becomes a "\/Date(n)\/"
		/// string, Int32 is written unquoted as is, and Boolean is normalized.
		/// </summary>
		private void WriteProperty(string name, string type, string value)
		{
			bool flag = name != null && type != null;
			if (!flag)
			{

			}
			else
			{
				FeedBuffer.Append("\"").Append(name).Append("\": ");
				flag = !WebUtils.IsNullOrEmpty(value);
				if (!flag)
				{
					FeedBuffer.Append("null");
				}
				else
				{
					flag = !type.Equals(AtomFeedWriter.EdmString) && !type.Equals(AtomFeedWriter.EdmDouble);
					if (!flag)
					{
						FeedBuffer.Append("\"").Append(JsonFormatter.EscapeJsonString(value)).Append("\" ");
					}
					else
					{
						flag = !type.Equals(AtomFeedWriter.EdmDateTime);
						if (!flag)
						{
							FeedBuffer.Append("\"").Append(JsonFormatter.ToJsonDate(value)).Append("\"");
						}
						else
						{
							flag = !type.Equals(AtomFeedWriter.EdmInt32);
							if (!flag)
							{
								FeedBuffer.Append(value);
							}
							else
							{
								flag = !type.Equals(AtomFeedWriter.EdmBoolean);
								if (!flag)
								{
									FeedBuffer.Append(JsonFormatter.ToJsonBoolean(value));
								}
							}
						}
					}
				}
			}
		}

		public static string MetadataProperty = "__metadata";
		public static string UriKey = "uri";
		public static string TypeKey = "type";
	}

	internal sealed class JsonFormatter
	{
		/// <summary>
		/// The result is the tick difference from EpochTicks divided by 10000. A difference of
		/// 10,000,000 ticks gives "\/Date(1000)\/". If the text cannot be parsed, the value is 0.
		/// </summary>
		public static string ToJsonDate(string value)
		{
			long milliseconds = 0L;
			try
			{
				DateParser date = DateParser.Parse(value);
				milliseconds = (date.GetTicks() - JsonFormatter.EpochTicks) / 10000L;
			}
			catch (Exception)
			{
			}
			string result = string.Concat(new object[]
			{
				"\\/Date(",
				milliseconds,
				")\\/"
			});
			return result;
		}

		/// <summary>
		/// Any text that is unparseable or throws gives "false".
		/// </summary>
		public static string ToJsonBoolean(string value)
		{
			string result;
			try
			{
				result = (Utility.ParseBoolOrDefault(value, false) ? "true" : "false");
			}
			catch (Exception)
			{
				result = "false";
			}
			return result;
		}

		/// <summary>
		/// Escapes quotes, backslashes, '/', and newline, carriage return, tab, backspace and form
		/// feed characters. All other characters are copied unchanged, so "a/b" becomes "a\/b". The
		/// value must not be null, because its Length is read.
		/// </summary>
		public static string EscapeJsonString(string value)
		{
			string result = "";
			for (int i = 0; i < value.Length; i++)
			{
				char ch = value[i];
				bool other = ch != '"';
				if (!other)
				{
					result += "\\\"";
				}
				else
				{
					other = ch != '\n';
					if (!other)
					{
						result += "\\n";
					}
					else
					{
						other = ch != '\r';
						if (!other)
						{
							result += "\\r";
						}
						else
						{
							other = ch != '\t';
							if (!other)
							{
								result += "\\t";
							}
							else
							{
								other = ch != '\b';
								if (!other)
								{
									result += "\\b";
								}
								else
								{
									other = ch != '\f';
									if (!other)
									{
										result += "\\f";
									}
									else
									{
										other = ch != '/';
										if (!other)
										{
											result += "\\/";
										}
										else
										{
											other = ch != '\\';
											if (!other)
											{
												result += "\\\\";
											}
											else
											{
												result = string.Concat(result, ch);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		public JsonFormatter()
		{
		}

		public static string Version1 = "1.0";
		public static string Version2 = "2.0";
		public static string Version3 = "3.0";
		public static string JsonContentType = "application/json";
		private static long EpochTicks = 621355968000000000L;
	}

	/// <summary>
	/// Writes an Atom service document: one workspace holding one collection per item passed in.
	/// The header is written once, when it is first needed, and every call flushes its own output.
	/// </summary>
	internal class ServiceDocumentWriter : HandlerBase, IItemWriter
	{
		public void Finish(RequestContext context)
		{
			bool started = headerWritten;
			if (!started)
			{
				this.WriteHeader(context);
			}
			this.WriteServiceEnd();
			this.FlushOutput(context);
		}

		/// <summary>
		/// The error is reported through the top meta item's rss:title and rss:description
		/// attributes, which are set before the header is written when no header exists yet. The
		/// error code and message elements then follow whatever was already sent.
		/// </summary>
		public void HandleError(RequestContext context, RSBException error)
		{
			RsbItem item = null;
			string message = "";
			message += error.GetMessage();
			bool flag;
			flag = headerWritten;
			if (!flag)
			{
				flag = context == null || item != null;
				if (!flag)
				{
					item = context.TopMetaItem();
				}
				flag = item == null;
				if (!flag)
				{
					item.SetAttribute("rss:title", "Error code: " + error.GetMessage());
					item.SetAttribute("rss:description", "Error : " + error.GetMessage());
				}
				this.WriteHeader(context);
				headerWritten = true;
			}
			OutputBuffer.Append("<rsb:ecode>" + WebUtils.XmlEscape(error.GetCode()) + "</rsb:ecode>");
			OutputBuffer.Append("<rsb:emessage>" + WebUtils.XmlEscape(message) + "</rsb:emessage>");
			this.FlushOutput(context);
		}

		/// <summary>
		/// Headers are set only when an HTTP headers item exists. The version gets a trailing ";",
		/// for example "1.0;".
		/// </summary>
		public void SetContentHeaders(RequestContext context)
		{
			bool noHeaders = context.FindItem(HttpHeadersItem.HttpHeadersTempName) == null;
			if (!noHeaders)
			{
				context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", this.GetContentType());
				context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("DataServiceVersion", this.GetDataServiceVersion() + ";");
			}
		}

		public void WriteServiceDocument(RequestContext context, RsbItem item)
		{
			bool found;
			bool flag = headerWritten;
			if (!flag)
			{
				this.WriteHeader(context);
			}
			found = false;
			string name = "";
			string prefix = "";
			flag = item != null;
			if (!flag)
			{

			}
			else
			{
				// Searches the item's attribute names for one whose local part, after any prefix
				// and colon, is "title" in any case. The first match ends the search, and its
				// value becomes the collection name.
				ObjectList names = item.GetMatchingNames((string)null, false);
				for (int i = 0; i < names.GetCount(); i++)
				{
					name = (string)names.GetAt(i);
					int index = name.IndexOf(':');
					flag = index == -1;
					if (!flag)
					{
						prefix = StringHelper.Slice(name, 0, index);
						name = StringHelper.SubstringFrom(name, index + 1);
					}
					flag = !StringHelper.EqualsIgnoreCase(name, "title");
					if (!flag)
					{
						found = true;
						break;
					}
				}
				flag = !found;
				if (!flag)
				{
					this.WriteCollection(item.GetAttribute(prefix + ":" + name));
				}
			}
			this.FlushOutput(context);
		}

		protected internal virtual void WriteServiceStart(string title, string baseUri)
		{
			OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");
			OutputBuffer.Append("<service xml:base=\"");
			bool hasTitle = title != null;
			if (!hasTitle)
			{
				// A missing title falls back to "Default". The base URI is written without
				// escaping.
				title = "Default";
			}
			OutputBuffer.Append(baseUri);
			OutputBuffer.Append("\" ");
			OutputBuffer.Append("xmlns:atom=\"" + ServiceDocumentWriter.AtomNamespace + "\" ");
			OutputBuffer.Append("xmlns:app=\"" + ServiceDocumentWriter.AppNamespace + "\" ");
			OutputBuffer.Append("xmlns=\"" + ServiceDocumentWriter.AppNamespace + "\">\r\n");
			OutputBuffer.Append(ServiceDocumentWriter.Indent + "<workspace>\r\n");
			OutputBuffer.Append(ServiceDocumentWriter.Indent2 + "<atom:title>" + title + "</atom:title>\r\n");
		}

		protected internal virtual void WriteCollection(string name)
		{
			OutputBuffer.Append(ServiceDocumentWriter.Indent2 + "<collection href=\"");
			OutputBuffer.Append(WebUtils.XmlEscape(name));
			OutputBuffer.Append("\">\r\n");
			OutputBuffer.Append(ServiceDocumentWriter.Indent3 + "<atom:title>");
			OutputBuffer.Append(WebUtils.XmlEscape(name));
			OutputBuffer.Append("</atom:title>\r\n");
			OutputBuffer.Append(ServiceDocumentWriter.Indent2 + "</collection>\r\n");
		}

		protected internal virtual void WriteServiceEnd()
		{
			OutputBuffer.Append(ServiceDocumentWriter.Indent + "</workspace>\r\n</service>\r\n");
		}

		protected internal virtual string GetContentType()
		{
			string result = "application/xml;charset=utf-8";
			return result;
		}

		protected internal virtual string GetDataServiceVersion()
		{
			string result = "1.0";
			return result;
		}

		/// <summary>
		/// Works like the feed writer's Flush: OutputStream comes first, with the context's stream
		/// as a fallback. The buffer is replaced with a new one after each write, and failures are
		/// rethrown as RSBException.
		/// </summary>
		private void FlushOutput(RequestContext context)
		{
			try
			{
				byte[] data = null;
				OutputStreamWrapper stream = OutputStream;
				data = NameMatcher.GetBytes(OutputBuffer.GetText());
				bool hasStream = stream != null || context.responseStream == null;
				if (!hasStream)
				{
					stream = context.responseStream;
				}
				hasStream = stream != null;
				if (hasStream)
				{
					stream.Write(data);
					stream.Flush();
				}
				OutputBuffer = new TextBuilder();
			}
			catch (Exception error)
			{
				throw new RSBException("rsb:atom_repsonse", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + ExceptionFormatter.Format(error));
			}
		}

		/// <summary>
		/// odata:title and odata:link override the title and rss:link attributes when present. The
		/// header is flushed at once, so it goes out before any collection.
		/// </summary>
		private void WriteHeader(RequestContext context)
		{
			headerWritten = true;
			RsbItem item = context.TopMetaItem();
			string title = item.GetAttribute("title");
			string link = item.GetAttribute("rss:link");
			bool missing;
			missing = (item == null || item.GetAttribute("odata:title") == null);
			if (!missing)
			{
				title = item.GetAttribute("odata:title");
			}
			missing = (item == null || item.GetAttribute("odata:link") == null);
			if (!missing)
			{
				link = item.GetAttribute("odata:link");
				missing = !(link == null);
				if (!missing)
				{
					link = "";
				}
				int index = link.IndexOf(".torratia");
				missing = index > -1;
				if (missing)
				{
					link = StringHelper.Slice(link, 0, index + 4) + "/";
				}
			}
			this.WriteServiceStart(title, link);
			this.FlushOutput(context);
		}

		private bool headerWritten = false;
		protected internal TextBuilder OutputBuffer = new TextBuilder();
		public OutputStreamWrapper OutputStream = null;
		public ServiceDocumentWriter()
		{
		}

		private static string AppNamespace = "http://www.w3.org/2007/app";
		private static string AtomNamespace = "http://www.w3.org/2005/Atom";
		private static string Indent = "  ";
		/// <summary>
		/// Indent levels of two, four and six spaces are used for the nested XML elements.
		/// </summary>
		private static string Indent2 = string.Concat(new string[]
		{
			ServiceDocumentWriter.Indent,
			ServiceDocumentWriter.Indent
		});
		private static string Indent3 = string.Concat(new string[]
		{
			ServiceDocumentWriter.Indent2,
			ServiceDocumentWriter.Indent
		});
	}

	/// <summary>
	/// Writes the service document as a JSON object whose "EntitySets" array lists the collection
	/// names. Title and base URI are ignored.
	/// </summary>
	internal sealed class JsonServiceDocumentWriter : ServiceDocumentWriter
	{
		private int collectionCount;
		public JsonServiceDocumentWriter() : base()
		{
			this.collectionCount = 0;
		}

		protected internal override void WriteServiceStart(string title, string baseUri)
		{
			OutputBuffer.Append("{\r\n");
			OutputBuffer.Append("");
			OutputBuffer.Append("\"EntitySets\" : [\r\n");
		}

		/// <summary>
		/// Null names are skipped and not counted. Each later name is preceded by ", ", so the
		/// array stays comma-separated.
		/// </summary>
		protected internal override void WriteCollection(string name)
		{
			bool hasName = name != null;
			if (!hasName)
			{

			}
			else
			{
				hasName = this.collectionCount > 0;
				if (!hasName)
				{

				}
				else
				{
					OutputBuffer.Append(", ");
				}
				OutputBuffer.Append("\"").Append(JsonFormatter.EscapeJsonString(name)).Append("\"");
				this.collectionCount++;
			}
		}

		protected internal override void WriteServiceEnd()
		{
			OutputBuffer.Append("\r\n]");
			OutputBuffer.Append("\r\n}");
			OutputBuffer.Append("\r\n}");
		}

		protected internal override string GetContentType()
		{
			string result = "application/json;charset=utf-8";
			return result;
		}

		protected internal override string GetDataServiceVersion()
		{
			string result = "2.0";
			return result;
		}
	}
}
