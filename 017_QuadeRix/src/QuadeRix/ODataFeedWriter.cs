/*
 * Writes query results as an OData response, either as an Atom XML feed (ODataFeedWriter) or as
 * JSON (JsonFeedWriter), with CollectionWriter giving JSON collection output. ReadExNonRssFlag
 * must run first: it reads the request options into the writer, including single-entry mode, the
 * HTTP method, the entity type, the base URI, the selected properties, the column map and the key
 * columns. AddItem then writes the header once through WriteHeaderSafely, which sets isBatch so
 * the header is not repeated, and hands each row to WriteEntry. WriteEntry uses BuildKeyPredicate
 * for the entry's key and flushes once more than 150 entries are buffered. WriteEnd writes the
 * header if no row arrived and then the footer. The status code is set on the first flush or on
 * error.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	internal class ODataFeedWriter : ODataResponseWriter
	{
		private const string LinkKey = "odata:link";

		/// <summary>
		/// Request item that supplies every odata:* option. It is filled from p.PeekBaseItem() in
		/// ReadExNonRssFlag only if it is still null at that point.
		/// </summary>
		protected internal ChannelInfo Options;

		/// <summary>
		/// In single-entry mode, holds the XML declaration plus the one built entry until
		/// WriteFooter writes it out.
		/// </summary>
		private string singleEntryXml;

		/// <summary>
		/// Prefix for feed ids, entry ids and the Location header. It comes from odata:link and is
		/// cut just past ".torratia" when that text is present. A user name is added when one is
		/// found.
		/// </summary>
		protected internal string BaseUri;

		protected internal string SetName;

		/// <summary>
		/// True when the format lists "FormatAsEntry". A lone entry is then produced instead of a
		/// feed. WriteErrorBody also forces it to true, so the feed footer is not written after an
		/// error.
		/// </summary>
		protected internal bool IsSingleEntry;

		/// <summary>
		/// Encoded $select names mapped to their raw form. If the table is empty, or it holds "*",
		/// every column is written.
		/// </summary>
		protected internal ObjectTable SelectedProperties;

		/// <summary>
		/// Holds the current entry's parenthesized key, for example "(3)". It is rebuilt per entry
		/// and appended to the entry id, the edit link, the JSON uri and the POST Location header.
		/// </summary>
		protected internal TextBuilder KeyBuilder;

		/// <summary>
		/// Plain key text for the entry's &lt;title&gt;. It holds the key values separated by
		/// commas, or TotalCount when no key column is known.
		/// </summary>
		internal string Title;

		/// <summary>
		/// Maps an encoded column name to a ColumnInfo. The stored TargetName is what GetColumnName
		/// returns, and the stored ColumnType is what GetEdmType and the key builder read.
		/// </summary>
		protected internal ObjectTable ColumnMap;

		/// <summary>
		/// Names of the columns forming an entry's key. Null slots are skipped everywhere they are
		/// read.
		/// </summary>
		private TypedList<string> keyColumns;

		/// <summary>
		/// Entries appended since the last flush. It is reset to 0 after each mid-stream flush.
		/// </summary>
		protected internal int EntryCount;

		/// <summary>
		/// Entries written so far, counting the current one. When a key value is missing, this
		/// number stands in for it.
		/// </summary>
		protected internal int TotalCount;

		/// <summary>
		/// Makes sure the status code is decided only once, either on the first flush or on the
		/// first error.
		/// </summary>
		private bool statusWritten;

		/// <summary>
		/// When true, the property names come from each row's own children, not from ColumnMap, and
		/// are written without renaming.
		/// </summary>
		protected internal bool UseMappedColumns;

		/// <summary>
		/// Shared per-request state. Text holds the data:httpmethod value used to pick the status.
		/// Source holds the namespace attributes for a single &lt;entry&gt;. IsSet marks that the
		/// single entry has been captured.
		/// </summary>
		private ComparisonHelper.ValueState entryState;

		/// <summary>
		/// Pairs a column's output name with its declared type string, as stored in ColumnMap.
		/// </summary>
		protected internal sealed class ColumnInfo
		{
			public string TargetName;

			public string ColumnType;

			public ColumnInfo(string targetName, string columnType)
			{
				this.TargetName = targetName;
				this.ColumnType = columnType;
			}
		}

		internal sealed class SourceIterator
		{
			internal IEnumerator Enumerator;

			internal SourceIterator()
			{
			}
		}

		/// <summary>
		/// The header is normally written by the first AddItem. When no row arrived, it is written
		/// here so that an empty result still opens the feed before WriteFooter closes it.
		/// </summary>
		public override void WriteEnd(ScriptContext p)
		{
			bool condition = this.isBatch || IsSingleEntry;
			if (!condition)
			{
				this.WriteHeaderSafely(p, null);
			}
			this.WriteFooter(p);
		}

		/// <summary>
		/// Reads the request options once, before any row. The order matters: Options is set before
		/// it is read, and ColumnMap and keyColumns are filled before BuildKeyPredicate and
		/// BuildEntryXml use them. Key names that carry a prefix are handled at the end.
		/// </summary>
		public override void ReadExNonRssFlag(ScriptContext p)
		{
			base.ReadExNonRssFlag(p);
			bool condition;
			int index;
			condition = !RsbUtilities.ContainsLine("FormatAsEntry", p.Format);
			if (!condition)
			{
				this.IsSingleEntry = true;
			}
			condition = !(this.Options == null);
			if (!condition)
			{
				// Options is taken from the context only when no caller has already assigned it.
				this.Options = p.PeekBaseItem();
			}
			// The HTTP method is kept here so that SetResponseStatus can later choose 201 for POST
			// or 204 for DELETE.
			this.entryState.Text = (this.Options.GetAttributeValue("data:httpmethod") as string);
			// The entity type comes from the top of the validity stack when that stack is
			// non-empty. Otherwise it comes from the operation named by the _opname attribute.
			condition = p.Format.Validity.Depth() <= 0;
			if (!condition)
			{
				HelpPageBase entity = (HelpPageBase)p.Format.Validity.A();
				condition = !(entity is HelpPageBase);
				if (!condition)
				{
					this.entityType = entity.E();
				}
			}
			else
			{
				string operationName = this.Options.ResolveAttribute("_opname", false);
				condition = operationName == null;
				if (!condition)
				{
					this.entityType = (OperationInfo)p.Format.Operations.Get(operationName);
				}
			}
			// The set name, base URI and user suffix are read only when the request carries a
			// title annotation. Otherwise SetName and BaseUri keep their constructor value of "".
			condition = this.Options == null || this.Options.GetAttributeValue(ODataResponseWriter.TitleAnnotation) == null;
			if (!condition)
			{
				this.SetName = this.Options.GetAttributeValue(ODataResponseWriter.TitleAnnotation);
				this.BaseUri = this.Options.GetAttributeValue("odata:link");
				condition = !(this.BaseUri == null);
				if (!condition)
				{
					this.BaseUri = "";
				}
				int torratiaIndex;
				// If ".torratia" occurs in the base URI, everything after it is dropped and "/" is
				// added, so that ids are built relative to that segment.
				torratiaIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(this.BaseUri, ".torratia", 601, 561);
				condition = torratiaIndex <= -1;
				if (!condition)
				{
					this.BaseUri = PathAndCryptoSupport.JoinPaths<string, string>(TextCodec.Substring(this.BaseUri, 0, torratiaIndex + ".torratia".Length), "/", 314, 285);
				}
				string userName = RestrictKeyword.ExtractUserName(ContextFactory.CreateWrapper()) as string;
				condition = FileUtils.IsNullOrEmpty(userName);
				if (!condition)
				{
					this.BaseUri = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(this.BaseUri, "@", userName, "/", 'w', 83);
				}
			}
			// A single entry has no <feed> element to declare namespaces. The declarations are
			// therefore gathered here, and BuildEntryXml places them on the <entry> tag itself.
			condition = !this.IsSingleEntry || this.entryState.Source == null;
			if (!condition)
			{
				this.entryState.Source.Append(" xmlns:d=\"").Append(this.DataNamespace()).Append("\"");
				this.entryState.Source.Append(" xmlns=\"").Append("http://www.w3.org/2005/Atom").Append("\"");
				this.entryState.Source.Append(" xmlns:m=\"").Append(this.MetadataNamespace()).Append("\"");
				this.entryState.Source.Append(" xmlns:info=\"").Append("http://www.melmetro.com/ns?BeldeVio/v2/").Append("\"");
				this.entryState.Source.Append(" xml:base=\"").Append(this.BaseUri).Append("\"");
			}
			string select;
			select = this.Options.ResolveAttribute("odata:select", true);
			condition = RsbUtilities.IsNullOrEmpty(select);
			if (!condition)
			{
				// Each comma-separated $select name is stored under its encoded form, which is
				// also the form BuildEntryXml looks up.
				string[] properties = FileUtils.SplitByComma(select, true);
				index = 0;
				while (index < properties.Length)
				{
					this.SelectedProperties.Set(TransferEventsBase.EncodeValue<string>(properties[index], 'Ο', 900), properties[index]);
					index++;
				}
			}
			condition = this.entityType == null;
			if (!condition)
			{
				// An entity with exactly one output whose domain matches "*" has no fixed columns.
				// In that case the columns are read from each row instead of from ColumnMap.
				condition = this.entityType.Outputs == null || this.entityType.Outputs.CountItems() != 1 || !TextHelper2.Matches<string, string>(((ConnectionOptions)this.entityType.Outputs.GetAt(0)).domain, "*", 224, 215);
				if (!condition)
				{
					this.UseMappedColumns = true;
				}
				else
				{
					index = 0;
					while (index < this.entityType.Attributes.CountItems())
					{
						ConnectionOptions attribute = (ConnectionOptions)this.entityType.Attributes.GetAt(index);
						// A column's output name is its authRealm, or its domain when authRealm is
						// empty. Attributes with useDefaultCredentials set become key columns.
						string name = attribute.authRealm as string;
						if (FileUtils.IsNullOrEmpty(name))
						{
							name = attribute.domain;
						}
						string type = attribute.certificateSubject as string;

						this.ColumnMap.Set(TransferEventsBase.EncodeValue<string>(name, '^', 69), new ODataFeedWriter.ColumnInfo(name, type));
						condition = !attribute.useDefaultCredentials;
						if (!condition)
						{
							SessionHandler.CollectState<ArrayList, object>(this.keyColumns, name, 466, 439);
						}
						index++;
					}
				}
			}
			else
			{
				// With no entity type, the key columns come from the odata:key attribute, one
				// value per index.
				condition = this.Options.GetAttributeCount("odata:key") <= 0;
				if (!condition)
				{
					int keyCount = this.Options.GetAttributeCount("odata:key");
					index = 0;
					while (index < keyCount)
					{
						SessionHandler.CollectState<ArrayList, object>(this.keyColumns, this.Options.GetValueAt("odata:key", index), 895, 794);
						index++;
					}
				}
			}
			// A key name such as "d:Id" contains a colon. The text starting after its first colon
			// (index 2 in this example) is passed to InsertItem at the same list position.
			index = 0;
			while (index < this.keyColumns.CountItems())
			{
				string key = this.keyColumns.PeekAt(index);
				condition = key == null || !(SocketSupport.IndexOfChar<string>(key, ':', 442, 508) > -1);
				if (!condition)
				{
					this.keyColumns.InsertItem(TextCodec.TailOfString(key, key.IndexOf(':') + 1), index);
				}
				index++;
			}
		}

		/// <summary>
		/// Writes the header before the first row. A row is skipped when odata:top matches "0" or
		/// when the row carries odata:return_count, meaning only a count was asked for. The header
		/// is still written in that case.
		/// </summary>
		public override void AddItem(ScriptContext p, ChannelInfo item)
		{
			bool condition = this.isBatch || this.IsSingleEntry;
			if (!condition)
			{
				this.WriteHeaderSafely(p, item);
			}
			bool shouldWrite;
			shouldWrite = true;
			string text;
			text = (p.PeekBaseItem().GetAttributeValue("odata:top") as string);
			condition = FileUtils.IsNullOrEmpty(text) || !TextHelper2.Matches<string, string>(text, "0", 790, 801);
			if (!condition)
			{
				shouldWrite = false;
			}
			condition = FileUtils.IsNullOrEmpty(item.GetAttributeValue("odata:return_count"));
			if (!condition)
			{
				shouldWrite = false;
			}
			condition = !shouldWrite;
			if (!condition)
			{
				this.WriteEntry(p, item);
			}
		}

		/// <summary>
		/// Rebuilds KeyBuilder and Title for one row. With no non-null key column, both use
		/// TotalCount: the third entry gives Title "3" and key "(3)". Otherwise each key adds its
		/// value to Title, with a comma between values. A key typed as anything other than string
		/// adds its bare value to KeyBuilder. A string or untyped key adds its XML-escaped value
		/// inside quotes, prefixed by "name=" only when there is more than one key.
		/// </summary>
		protected internal void BuildKeyPredicate(ChannelInfo item)
		{
			this.KeyBuilder.SetLength(0);
			this.KeyBuilder.Append("(");
			this.Title = "";
			int keyCount;
			keyCount = 0;
			int index;
			index = 0;
			while (index < this.keyColumns.CountItems())
			{
				bool isNull = this.keyColumns.PeekAt(index) == null;
				if (!isNull)
				{
					keyCount++;
				}
				index++;
			}
			bool condition = keyCount <= 0;
			if (condition)
			{
				Title = string.Concat((object)"", (object)TotalCount);
				KeyBuilder.Append(Title);
				this.KeyBuilder.Append(")");
				return;
			}
			index = 0;
			while (index < this.keyColumns.CountItems())
			{
				string keyName = this.keyColumns.PeekAt(index);
				condition = keyName == null;
				if (!condition)
				{
					string keyValue = item.GetAttributeValue(keyName);
					condition = !(keyValue == null);
					if (!condition)
					{
						// A row missing a key value falls back to the running entry number, so
						// that every entry still gets an id.
						keyValue = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.TotalCount, 730, 727);
					}
					condition = RsbUtilities.IsNullOrEmpty(this.Title);
					if (!condition)
					{
						this.Title = PathAndCryptoSupport.JoinPaths<string, string>(this.Title, ",", 128, 167);
						this.KeyBuilder.Append(",");
					}
					this.Title = PathAndCryptoSupport.JoinPaths<string, string>(this.Title, keyValue, 294, 257);
					string columnType;
					columnType = this.GetColumnValue(TransferEventsBase.EncodeValue<string>(keyName, 'ʱ', 682));
					condition = !RsbUtilities.IsNullOrEmpty(columnType) && !TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(columnType, 'ǹ', 482), "string", 444, 395);

					if (condition)
					{
						this.KeyBuilder.Append(keyValue);
					}
					else
					{
						condition = keyCount <= 1;
						if (!condition)
						{
							this.KeyBuilder.Append(keyName).Append("=");
						}
						this.KeyBuilder.Append(TransferPump.ReplaceText<string, string, string>("'", RsbUtilities.EscapeXml(keyValue), "'", '̆', '̍'));
					}
				}
				index++;
			}
			this.KeyBuilder.Append(")");
		}

		/// <summary>
		/// Maps a column's declared type to an Edm type name. Versions below VersionFour get the
		/// Edm* constants, and later versions get the *TypeName constants. An empty, missing,
		/// "string" or unrecognised type maps to the string type.
		/// </summary>
		protected internal string GetEdmType(string column)
		{
			string type;
			type = GetColumnValue(column);
			bool condition = type is string && !TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(type, '·', 172), "string", 846, 889);
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmStringType : ODataResponseWriter.StringTypeName;
			}
			type = TransferEventsBase.EncodeValue<string>(type, 'ŏ', 340);
			condition = !TextHelper2.Matches<string, string>(type, "datetime", 789, 802) && !TextHelper2.Matches<string, string>(type, "date", 928, 919);
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmDateTimeType : ODataResponseWriter.DateTimeOffsetTypeName;
			}
			condition = !TextHelper2.Matches<string, string>(type, "int", 118, 65) && !TextHelper2.Matches<string, string>(type, "integer", 748, 731);
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmInt32Type : ODataResponseWriter.Int32TypeName;
			}
			condition = !TextHelper2.Matches<string, string>(type, "bool", 94, 105) && !TextHelper2.Matches<string, string>(type, "boolean", 908, 955);
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmBooleanType : ODataResponseWriter.BooleanTypeName;
			}
			condition = !TextHelper2.Matches<string, string>(type, "double", 709, 754);
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmDoubleType : ODataResponseWriter.DoubleTypeName;
			}
			// Unlike the other type checks, "decimal" is compared with Equals on the encoded type,
			// not with Matches.
			condition = !type.Equals("decimal");
			if (!condition)
			{
				return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmDecimalType : ODataResponseWriter.DecimalTypeName;
			}
			return maxVersion < ODataResponseWriter.VersionFour ? ODataResponseWriter.EdmStringType : ODataResponseWriter.StringTypeName;
		}

		/// <summary>
		/// The status is decided just before the first body chunk goes out through
		/// base.FlushResponse. Later flushes leave it alone.
		/// </summary>
		protected internal override void FlushResponse(ScriptContext p)
		{
			bool condition = this.statusWritten;
			if (!condition)
			{
				this.SetStatusCode(p);
				this.statusWritten = true;
			}
			base.FlushResponse(p);
		}

		protected internal void SetStatusCode(ScriptContext p)
		{
			this.SetResponseStatus(p, false);
		}

		/// <summary>
		/// Errors give 400. A POST with an HTTP header item gives 201 and, when a key was built, a
		/// Location header made from BaseUri, SetName and KeyBuilder. A DELETE with a header item
		/// gives 204. Any other method leaves the status untouched.
		/// </summary>
		protected internal virtual void SetResponseStatus(ScriptContext p, bool isError)
		{
			bool condition = !isError;
			if (!condition)
			{
				p.LookupItem("_response").AddAttribute("statuscode", "400");
				return;
			}
			condition = this.entryState.Text == null || !TextCodec.EqualsIgnoreCase(this.entryState.Text, "post");
			if (!condition)
			{
				condition = p.LookupItem(HttpHeaderItem.HttpHeaderName) == null;
				if (!condition)
				{
					condition = this.KeyBuilder == null || !(this.KeyBuilder.Length > 0);
					if (!condition)
					{
						p.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Location", Asn1BitString.JoinValues<object, object, object>(this.BaseUri, this.SetName, this.KeyBuilder, 1001, 905));
					}
					p.LookupItem("_response").AddAttribute("statuscode", "201");
				}
				return;
			}
			condition = this.entryState.Text == null || !TextCodec.EqualsIgnoreCase(this.entryState.Text, "delete");
			if (!condition)
			{
				condition = p.LookupItem(HttpHeaderItem.HttpHeaderName) == null;
				if (!condition)
				{
					p.LookupItem("_response").AddAttribute("statuscode", "204");
				}
			}
		}

		/// <summary>
		/// Any failure while setting the status is swallowed so that the error body is still
		/// written. Setting IsSingleEntry afterwards makes the XML footer skip the &lt;/feed&gt;
		/// close and write nothing unless an entry was captured.
		/// </summary>
		protected internal override void WriteErrorBody(ScriptContext p, RSBException x)
		{
			try
			{
				bool condition = this.statusWritten;
				if (!condition)
				{
					this.SetResponseStatus(p, true);
					// The error the port operations give for a port that does not exist (Port2.GetPort's)
					// answers 404, as the API's help page says of an entity that does not exist.
					condition = !TextCodec.EqualsIgnoreCase(x.GetCode(), "GetPort");
					if (!condition)
					{
						p.LookupItem("_response").AddAttribute("statuscode", "404");
					}
					this.statusWritten = true;
				}
			}
			catch (Exception)
			{
			}
			base.WriteErrorBody(p, x);
			this.IsSingleEntry = true;
		}

		/// <summary>
		/// Opens an Atom &lt;feed&gt; with its namespace declarations, title, id, update time,
		/// entity info, self link and an optional &lt;m:count&gt;. It leaves the element open for
		/// the entries.
		/// </summary>
		protected internal virtual void WriteHeader(ScriptContext p, ChannelInfo item)
		{
			textWriter.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
			textWriter.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			textWriter.Append(TransferPump.ReplaceText<string, string, string>("xml:base=\"", this.BaseUri, "\" ", '˖', '˝'));
			textWriter.Append(TransferPump.ReplaceText<string, string, string>("xmlns:m=\"", this.MetadataNamespace(), "\" ", 'ń', 'ŏ'));
			textWriter.Append("xmlns:info=\"http://www.melmetro.com/ns?BeldeVio/v2/\" ");
			textWriter.Append("xmlns:d=\"").Append(this.DataNamespace()).Append("\"");
			textWriter.Append(">\r\n");
			textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.IndentString, "<title type=\"text\">", 500, 467));
			textWriter.Append(this.SetName);
			textWriter.Append("</title>\r\n");
			textWriter.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]
			{
				ODataResponseWriter.IndentString,
				"<id>",
				this.BaseUri,
				this.SetName,
				"/</id>\r\n"
			}, 464, 495));
			textWriter.Append(PathAndCryptoSupport.JoinPaths<string, string>(ODataResponseWriter.IndentString, "<updated>", 526, 553));
			// <updated> uses the atom:updated option when it is given. Otherwise it uses the
			// current timestamp.
			bool condition = !(this.Options.ResolveAttribute("atom:updated", true) == null);
			if (!condition)
			{
				textWriter.Append(RsbUtilities.GetCurrentTimestamp());
			}
			else
			{
				textWriter.Append(this.Options.ResolveAttribute("atom:updated", true));
			}
			textWriter.Append("</updated>\r\n");
			condition = this.entityType == null;
			if (!condition)
			{
				textWriter.Append(this.entityType.BuildInfoXml());
			}
			textWriter.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]
			{
				ODataResponseWriter.IndentString,
				"<link rel=\"self\" title=\"",
				this.SetName,
				"\" href=\"",
				this.SetName,
				"\" />\r\n"
			}, 664, 679));
			string returnCount;
			returnCount = this.Options.ResolveAttribute("odata:return_count", true);
			condition = RsbUtilities.IsNullOrEmpty(returnCount);
			if (!condition)
			{
				textWriter.Append(string.Concat(new string[]
				{
					ODataResponseWriter.IndentString,
					"<m:count>",
					returnCount,
					"</m:count>"
				}));
			}
		}

		/// <summary>
		/// In single-entry mode, the first row is built and kept in singleEntryXml. A second row
		/// throws an exception and marks a server error, because a key lookup must match one row.
		/// In feed mode the entry is appended, and once EntryCount passes 150 the buffer is flushed
		/// and the count starts again.
		/// </summary>
		protected internal virtual void WriteEntry(ScriptContext p, ChannelInfo item)
		{
			this.TotalCount++;
			bool condition = !this.IsSingleEntry;
			if (!condition)
			{
				condition = this.entryState.IsSet;
				if (!condition)
				{
					this.singleEntryXml = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
					this.singleEntryXml = PathAndCryptoSupport.JoinPaths<string, string>(this.singleEntryXml, this.BuildEntryXml(p, item), 952, 927);
					this.entryState.IsSet = true;
				}
				else
				{
					this.isServerError = true;
					throw new RSBException("rsb:dataservices", "Multiple entries found for key-based query.");
				}
				return;
			}
			this.textWriter.Append(this.BuildEntryXml(p, item));
			this.EntryCount++;
			condition = this.EntryCount <= 150;
			if (!condition)
			{
				this.FlushResponse(p);
				this.EntryCount = 0;
			}
		}

		/// <summary>
		/// A feed gets an optional next link, with "&amp;" escaped as "&amp;amp;" for XML, then
		/// &lt;/feed&gt; and a flush. In single-entry mode only the captured entry is written. If
		/// none was captured, nothing is written.
		/// </summary>
		protected internal virtual void WriteFooter(ScriptContext p)
		{
			bool condition = this.IsSingleEntry;
			if (!condition)
			{
				string next;
				next = this.GetNextLink(p);
				condition = next == null;
				if (!condition)
				{
					this.textWriter.Append("<link rel=\"next\" href=\"").Append(TransferPump.ReplaceText<string, string, string>(next, "&", "&amp;", 'ƙ', 'ƕ')).Append("\" />\r\n");
				}
				this.textWriter.Append("</feed>\r\n");
				this.FlushResponse(p);
				return;
			}
			condition = !this.entryState.IsSet;
			if (!condition)
			{
				this.textWriter.Append(this.singleEntryXml);
				this.FlushResponse(p);
			}
		}

		/// <summary>
		/// A next link exists only when server paging is on and the last page was full. For
		/// example, a page size of 50, a skip of 100 and a prov:count of 50 give $skip=150. A count
		/// of 30 returns null.
		/// </summary>
		protected internal string GetNextLink(ScriptContext p)
		{
			int pageSize;
			pageSize = FileUtils.ParseIntOrDefault(p.PeekBaseItem().ResolveAttribute("odata:serverpagingsize", true), 0);
			bool condition = pageSize <= 0;
			if (!condition)
			{
				int skip;
				skip = FileUtils.ParseIntOrDefault(p.PeekBaseItem().ResolveAttribute("odata:skip", true), 0);
				int count;
				count = FileUtils.ParseIntOrDefault(p.PeekBaseItem().ResolveAttribute("prov:count", true), 0);
				condition = count < pageSize;
				if (!condition)
				{
					return this.BuildPageLink("$skip", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)(skip + count), "", 1009, 1020));
				}
			}
			return null;
		}

		/// <summary>
		/// Returns "" when the column is empty or is not in ColumnMap, and the stored TargetName
		/// otherwise.
		/// </summary>
		protected internal string GetColumnName(string column)
		{
			return (RsbUtilities.IsNullOrEmpty(column) || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.ColumnMap, column, 801, 'ͺ')) ? "" : ((ODataFeedWriter.ColumnInfo)this.ColumnMap.Get(column)).TargetName;
		}

		/// <summary>
		/// Returns "" when the column is empty or is not in ColumnMap, and the stored ColumnType
		/// otherwise.
		/// </summary>
		protected internal string GetColumnValue(string column)
		{
			return (RsbUtilities.IsNullOrEmpty(column) || !SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.ColumnMap, column, 530, 'ɉ')) ? "" : ((ODataFeedWriter.ColumnInfo)this.ColumnMap.Get(column)).ColumnType;
		}

		/// <summary>
		/// isBatch is set before writing so the header is never attempted twice, even if
		/// WriteHeader throws. Its errors are turned into an error response by WriteError.
		/// </summary>
		private void WriteHeaderSafely(ScriptContext p, ChannelInfo item)
		{
			this.isBatch = true;
			try
			{
				this.WriteHeader(p, item);
			}
			catch (RSBException ex)
			{
				this.WriteError(p, ex);
			}
		}

		/// <summary>
		/// Starts from the escaped base URI and set name. If the parameter name already occurs past
		/// the first character, the text from one character before it up to the next separator is
		/// dropped. The new name=value is then appended after "?" or after a separator.
		/// </summary>
		private string BuildPageLink(string name, string value)
		{
			TextBuilder link = new TextBuilder();
			string text = PathAndCryptoSupport.JoinPaths<string, string>(RsbUtilities.EscapeXml(this.BaseUri), RsbUtilities.EscapeXml(this.SetName), 999, 960);
			int start = ConnectionHandlerBase2.FindTextIndex<string, string>(text, name, 680, 704);
			if (start > 0)
			{
				int end = EventSinkBase6.FindIndexOf<string, string>(text, "&;", start + 1, 300, 'Ŕ');
				link.Append(TextCodec.Substring(text, 0, start - 1));
				if (end > start)
				{
					link.Append(TextCodec.TailOfString(text, end));
				}
			}
			else
			{
				link.Append(text);
			}
			if (SocketSupport.IndexOfChar<string>(EdiHelpers.FormatAsString<object>(link, 'Ŋ', 268), '?', 798, 856) > -1)
			{
				link.Append("&;");
			}
			else
			{
				link.Append("?");
			}
			link.Append(name).Append("=").Append(value);
			return link.ToString();
		}

		/// <summary>
		/// Builds one &lt;entry&gt; in the reused writer buffer and returns it as a string.
		/// BuildKeyPredicate runs first because the id and the edit link both need the current
		/// row's key.
		/// </summary>
		private string BuildEntryXml(ScriptContext p, ChannelInfo item)
		{
			this.writer.SetLength(0);
			this.BuildKeyPredicate(item);
			bool condition;
			condition = !this.IsSingleEntry;
			if (!condition)
			{
				this.writer.Append("<entry");
				this.writer.Append(EdiHelpers.FormatAsString<object>(this.entryState.Source, '\u0012', 84));
				this.writer.Append(">\n");
			}
			else
			{
				this.writer.Append("<entry>\n");
			}
			this.writer.Append("<title>").Append(RsbUtilities.EscapeXml(this.Title)).Append("</title>");
			this.writer.Append("<id>").Append(TransferPump.ReplaceText<string, string, string>(RsbUtilities.EscapeXml(this.BaseUri), RsbUtilities.EscapeXml(this.SetName), EdiHelpers.FormatAsString<object>(this.KeyBuilder, 'π', 902), 'Ħ', 'ĭ')).Append("</id>");
			condition = this.containerName == null || !(EncodeStream.GetStringLength<string>(this.containerName, 530, 549) > 0);
			if (!condition)
			{
				this.writer.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]
				{
					"<category term=\"",
					this.containerName,
					".",
					this.SetName,
					"\" scheme=\""
				}, 562, 525)).Append(this.SchemeNamespace()).Append("\" />");
			}
			// The edit link is written only when at least one key column has a non-empty value in
			// this row.
			bool hasKey;
			hasKey = false;
			int index;
			index = 0;
			while (index < this.keyColumns.CountItems())
			{
				condition = !RsbUtilities.IsNullOrEmpty(this.keyColumns.PeekAt(index)) && !RsbUtilities.IsNullOrEmpty(item.GetAttributeValue(this.keyColumns.PeekAt(index)));

				if (condition)
				{
					hasKey = true;
					break;
				}
				index++;
			}
			condition = !hasKey;
			if (!condition)
			{
				this.writer.Append("<link rel=\"edit\" title=\"").Append(this.SetName).Append("\" href=\"").Append(this.SetName).Append(EdiHelpers.FormatAsString<object>(this.KeyBuilder, 'ϒ', 916)).Append("\"/>");
			}
			this.writer.Append("<content type=\"application/xml\">\n").Append("\t\t<m:properties>\n");
			condition = !this.UseMappedColumns;
			ListCursor columns;
			if (!condition)
			{
				columns = item.FindChildList(null).n();
			}
			else
			{
				columns = this.ColumnMap.KeyList();
			}

			while (columns.HasNext())
			{
				string column = (string)columns.Next();

				// A column is written when no $select was given, when "*" was selected, or when
				// this column's encoded name was selected.
				condition = this.SelectedProperties.CountEntries() <= 0 || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.SelectedProperties, "*", 737, 'ʺ') || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.SelectedProperties, column, 565, 'ɮ');
				if (condition)
				{
					string value = item.GetAttributeValue(column);
					string edmType = this.GetEdmType(column);
					condition = this.UseMappedColumns;

					if (!condition)
					{
						// In mapped mode the row's own name is kept. Otherwise the output name is
						// taken from ColumnMap.
						column = this.GetColumnName(column);
					}
					this.writer.Append("<d:").Append(column);
					condition = RsbUtilities.IsNullOrEmpty(edmType);
					if (!condition)
					{
						// An empty value of a non-string type is turned into null, so it is
						// written as m:null="true" and not as an empty element.
						condition = !TextHelper2.Matches<string, string>("", value, 908, 955) || TextHelper2.Matches<string, string>(edmType, (this.maxVersion < ODataResponseWriter.VersionFour) ? ODataResponseWriter.EdmStringType : ODataResponseWriter.StringTypeName, 885, 834);
						if (!condition)
						{
							value = null;
						}
						this.writer.Append(" m:type=\"").Append(edmType).Append("\"");
						condition = !(value == null);
						if (!condition)
						{
							this.writer.Append(" m:null=\"true\"");
						}
						else
						{
							condition = !TextHelper2.Matches<string, string>(edmType, (this.maxVersion < ODataResponseWriter.VersionFour) ? ODataResponseWriter.EdmDateTimeType : ODataResponseWriter.DateTimeOffsetTypeName, 69, 114);
							if (!condition)
							{
								// Date values are parsed with the invariant culture and rewritten
								// in one fixed format. Boolean values are normalised to "true" or
								// "false".
								FlexibleDateTime date = FlexibleDateTime.ParseWithCulture(value, false, MelmeTro.ExcelOps.Open.GetInvariantCulture('ʀ', 'ʸ'));
								value = date.FormatWith("");
							}
							else
							{
								condition = !TextHelper2.Matches<string, string>(edmType, (this.maxVersion < ODataResponseWriter.VersionFour) ? ODataResponseWriter.EdmBooleanType : ODataResponseWriter.BooleanTypeName, 196, 243);
								if (!condition)
								{
									value = (FileUtils.ParseBool(value, false) ? "true" : "false");
								}
							}
						}
					}
					// A null value gives a self-closing element. Any other value is XML-escaped
					// and closed with the column name, which may have been renamed above.
					condition = !(value == null);
					if (!condition)
					{
						this.writer.Append("/>");
					}
					else
					{
						this.writer.Append(">").Append(RsbUtilities.EscapeXml(value)).Append("</d:").Append(column).Append(">");
					}
				}
			}
			this.writer.Append("\t\t</m:properties>\n");
			this.writer.Append("</content>\n");
			this.writer.Append("</entry>");
			return this.writer.ToString();
		}

		/// <summary>
		/// Starts every buffer, table and list empty, so that ReadExNonRssFlag and
		/// BuildKeyPredicate never meet a null collection.
		/// </summary>
		public ODataFeedWriter()
		{
			this.entryState = new ComparisonHelper.ValueState();
			bool isSet = false;
			this.entryState.IsSet = isSet;
			this.Options = null;
			this.singleEntryXml = "";
			this.BaseUri = "";
			this.SetName = "";
			this.IsSingleEntry = false;
			this.entryState.Text = null;
			this.SelectedProperties = new ObjectTable();
			this.writer = new TextBuilder();
			this.entryState.Source = new TextBuilder();
			this.KeyBuilder = new TextBuilder();
			this.Title = "";
			this.ColumnMap = new ObjectTable();
			this.keyColumns = new TypedList<string>();
			this.EntryCount = 0;
			this.TotalCount = 0;
			this.statusWritten = false;
			this.UseMappedColumns = false;
		}
	}

	/// <summary>
	/// Writes the same rows as JSON. The wrapper shape depends on maxVersion: versions 3 and up use
	/// odata context or metadata keys with a "value" array, and lower versions use the "d" wrapper
	/// with "__metadata" per entry. It also supports an optional JSONP callback.
	/// </summary>
	internal class JsonFeedWriter : ODataFeedWriter
	{
		public static string MetadataKey = "__metadata";

		public static string UriKey = "uri";

		public static string TypeKey = "type";

		/// <summary>
		/// Counts the entries written. Every entry after the first is preceded by ", ".
		/// </summary>
		private int entryIndex;

		/// <summary>
		/// Built from the container name and the feed title. It is written as the "type" in each
		/// entry's __metadata.
		/// </summary>
		private string schemaTypeName;

		private string entryUri;

		/// <summary>
		/// Set after an error body is written. WriteFooter then returns at once, so no closing
		/// brackets or flush follow the error.
		/// </summary>
		private PdfDocument.PdfFlags errorFlags;

		public JsonFeedWriter()
		{
			this.errorFlags = new PdfDocument.PdfFlags();
			this.entryIndex = 0;
			this.schemaTypeName = null;
			this.entryUri = null;
			bool enabled = false;
			this.errorFlags.enabled = enabled;
		}

		public override void ReadExNonRssFlag(ScriptContext p)
		{
			base.ReadExNonRssFlag(p);
			// schemaTypeName and entryUri depend on values that base.ReadExNonRssFlag has just
			// set, so they must be built after that call.
			this.schemaTypeName = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Internal", this.containerName, "Schema.", feedTitle, 'ʶ', 658);
			this.entryUri = this.BaseUri + this.SetName;
		}

		protected internal override bool UseJson()
		{
			bool result = true;
			return result;
		}

		protected internal override void WriteErrorBody(ScriptContext p, RSBException x)
		{
			base.WriteErrorBody(p, x);
			this.errorFlags.enabled = true;
		}

		protected internal override void WriteHeader(ScriptContext p, ChannelInfo item)
		{
			string callback;

			callback = this.GetCallback();

			bool condition = RsbUtilities.IsNullOrEmpty(callback);
			if (!condition)
			{
				this.textWriter.Append(callback).Append("(");
			}
			condition = !(this.maxVersion >= ODataResponseWriter.VersionThree);
			if (!condition)
			{
				condition = !(this.maxVersion >= ODataResponseWriter.VersionFour);
				if (!condition)
				{
					this.textWriter.Append("{\"@odata.context\":\"");
				}
				else
				{
					this.textWriter.Append("{\"odata.metadata\":\"");
				}
				this.textWriter.Append(this.BaseUri).Append("$metadata#").Append(this.SetName).Append("\",");
				string returnCount;
				returnCount = this.Options.ResolveAttribute("odata:return_count", true);
				condition = RsbUtilities.IsNullOrEmpty(returnCount);
				if (!condition)
				{
					condition = !(this.maxVersion >= ODataResponseWriter.VersionFour);
					if (!condition)
					{
						this.textWriter.Append(TransferPump.ReplaceText<string, string, string>("\"@odata.count\":", returnCount, ",", 'ϙ', 'ϒ'));
					}
					else
					{
						this.textWriter.Append(TransferPump.ReplaceText<string, string, string>("\"odata.count\":", returnCount, ",", 'Ž', 'Ŷ'));
					}
				}
				this.textWriter.Append("\"value\":[");
			}
			else
			{
				condition = !(this.maxVersion == ODataResponseWriter.VersionOne);
				if (!condition)
				{
					this.textWriter.Append("{\r\n");
					this.textWriter.Append("\"d\" : ");
				}
				else
				{
					this.textWriter.Append("{\r\n");
					this.textWriter.Append("\"d\" : {\r\n");
					this.textWriter.Append("\"results\": ");
				}
				this.textWriter.Append("[");
			}
		}

		/// <summary>
		/// BuildKeyPredicate runs first because WriteMetadata appends KeyBuilder to the uri. For a
		/// single entry the callback and context are written here, since no header is written in
		/// that mode.
		/// </summary>
		protected internal override void WriteEntry(ScriptContext p, ChannelInfo item)
		{
			this.TotalCount++;
			this.BuildKeyPredicate(item);
			bool condition = !this.IsSingleEntry;
			if (!condition)
			{
				string callback;
				callback = this.GetCallback();
				condition = RsbUtilities.IsNullOrEmpty(callback);
				if (!condition)
				{
					this.textWriter.Append(callback).Append("(");
				}
			}
			condition = this.entryIndex <= 0;
			if (!condition)
			{
				this.textWriter.Append(", ");
			}
			this.textWriter.Append("{");
			condition = !this.IsSingleEntry;
			if (!condition)
			{
				condition = !(this.maxVersion >= ODataResponseWriter.VersionThree);
				if (!condition)
				{
					condition = !(this.maxVersion >= ODataResponseWriter.VersionFour);
					if (!condition)
					{
						this.textWriter.Append("\"@odata.context\":\"").Append(this.BaseUri).Append("$metadata#").Append(this.SetName).Append("/$entity\"");
					}
					else
					{
						this.textWriter.Append("\"odata.metadata\":\"").Append(this.BaseUri).Append("$metadata#").Append(this.SetName).Append("/@Element\"");
					}
					this.WriteSeparator();
				}
				else
				{
					this.textWriter.Append("\"d\" : {\r\n");
				}
			}
			condition = !(this.maxVersion < ODataResponseWriter.VersionThree);
			if (!condition)
			{
				this.WriteMetadata(this.entryUri, this.schemaTypeName);
			}
			bool written;
			written = false;
			condition = !this.UseMappedColumns;
			ListCursor columns;
			if (!condition)
			{
				columns = item.FindChildList(null).n();
			}
			else
			{
				columns = this.ColumnMap.KeyList();
			}
			while (columns.HasNext())
			{
				string column;
				column = (string)columns.Next();
				condition = this.SelectedProperties.CountEntries() <= 0 || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.SelectedProperties, "*", 621, 'ȶ') || SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(this.SelectedProperties, column, 95, '\u0004');
				if (condition)
				{
					string value;
					value = item.GetAttributeValue(column);
					// Below version 3 a separator always follows the __metadata block. From
					// version 3 up, the first property gets none, because either nothing precedes
					// it or the single-entry context line already wrote its own separator.
					condition = !(this.maxVersion < ODataResponseWriter.VersionThree) && !written;
					if (!condition)
					{
						this.WriteSeparator();
					}
					string columnType;
					columnType = this.GetColumnValue(column);
					condition = this.UseMappedColumns;
					if (!condition)
					{
						column = this.GetColumnName(column);
					}
					this.WritePropertyValue(column, columnType, value);
					written = true;
				}
			}
			// A single entry below version 3 opened an extra "d" object, which this brace closes
			// before the entry's own brace.
			condition = !this.IsSingleEntry || !(this.maxVersion <= ODataResponseWriter.VersionTwo);
			if (!condition)
			{
				this.textWriter.Append("}");
			}
			this.textWriter.Append("}");
			this.EntryCount++;
			condition = this.EntryCount <= 150;
			if (!condition)
			{
				this.FlushResponse(p);
				this.EntryCount = 0;
			}
			this.entryIndex++;
		}

		protected internal override void WriteFooter(ScriptContext p)
		{
			bool condition = !this.errorFlags.enabled;
			if (!condition)
			{
				return;
			}
			condition = this.IsSingleEntry;
			if (!condition)
			{
				condition = !(this.maxVersion >= ODataResponseWriter.VersionThree);
				if (!condition)
				{
					string next;
					next = this.GetNextLink(p);
					condition = !RsbUtilities.IsNullOrEmpty(next);
					if (!condition)
					{
						this.textWriter.Append("]}");
					}
					else
					{
						this.textWriter.Append("],\r\n");
						condition = !(this.maxVersion >= ODataResponseWriter.VersionFour);
						if (!condition)
						{
							this.textWriter.Append("\"@odata.nextLink\":\"");
						}
						else
						{
							this.textWriter.Append("\"odata.nextLink\":\"");
						}
						this.textWriter.Append(next).Append("\"\r\n}");
					}
				}
				else
				{
					this.textWriter.Append("\r\n]");
					condition = !(this.maxVersion == ODataResponseWriter.VersionOne);
					if (!condition)
					{
						this.textWriter.Append("}");
					}
					else
					{
						string next;
						next = p.PeekBaseItem().GetAttributeValue("odata:nexturl");
						condition = !RsbUtilities.IsNullOrEmpty(next);
						if (!condition)
						{
							next = this.GetNextLink(p);
						}
						condition = RsbUtilities.IsNullOrEmpty(next);
						if (!condition)
						{
							this.textWriter.Append(",\r\n\"__next\": \"").Append(next).Append("\"");
						}
						string count;
						count = this.Options.ResolveAttribute("odata:count", true);
						condition = !RsbUtilities.IsNullOrEmpty(count);
						if (!condition)
						{
							count = this.Options.ResolveAttribute("odata:return_count", true);
						}
						condition = RsbUtilities.IsNullOrEmpty(count);
						if (!condition)
						{
							this.textWriter.Append(",\r\n\"__count\": \"").Append(count).Append("\"");
						}
						this.textWriter.Append("\r\n}\r\n");
						this.textWriter.Append("}");
					}
				}
			}
			string callback;
			callback = this.GetCallback();

			condition = RsbUtilities.IsNullOrEmpty(callback);
			if (!condition)
			{
				this.textWriter.Append(");");
			}
			this.FlushResponse(p);
		}

		/// <summary>
		/// Accepts the callback only when it is built from letters, '_' and '$', with digits and
		/// '.' allowed after the first character. "cb.fn1" passes. "1cb" and "a(b" both give null,
		/// so no wrapper is written.
		/// </summary>
		private string GetCallback()
		{
			string callback = this.Options.ResolveAttribute("odata:callback", true);
			if (RsbUtilities.IsNullOrEmpty(callback))
			{
				return callback;
			}
			for (int i = 0; i < callback.Length; i++)
			{
				char c = callback[i];
				bool valid = char.IsLetter(c) || c == '_' || c == '$' || (i > 0 && (char.IsDigit(c) || c == '.'));
				if (!valid)
				{
					return null;
				}
			}
			return callback;
		}

		/// <summary>
		/// Writes "__metadata" with the entry uri plus the current key, and the type name. A
		/// separator is written between them only when both are present.
		/// </summary>
		private void WriteMetadata(string uri, string typeName)
		{
			this.textWriter.Append("\r\n\"").Append(JsonFeedWriter.MetadataKey).Append("\": {\r\n");
			bool condition = uri == null;
			if (!condition)
			{
				this.textWriter.Append("\"").Append(JsonFeedWriter.UriKey).Append("\": \"").Append(uri).Append(EdiHelpers.FormatAsString<object>(this.KeyBuilder, '\u0013', 85)).Append("\"");
			}
			condition = typeName == null;
			if (!condition)
			{
				condition = uri == null;
				if (!condition)
				{
					this.WriteSeparator();
				}
				this.textWriter.Append("\"").Append(JsonFeedWriter.TypeKey).Append("\": \"").Append(typeName).Append("\"\r\n");
			}
			this.textWriter.Append("}");
		}
	}

	/// <summary>
	/// Writes an operation's output as a JSON collection, always in feed mode. Its SetName is
	/// "Collection(...Output)" and its columns come from the operation's outputs.
	/// </summary>
	internal sealed class CollectionWriter : JsonFeedWriter
	{
		public override void ReadExNonRssFlag(ScriptContext p)
		{
			base.ReadExNonRssFlag(p);
			this.IsSingleEntry = false;
			this.SetName = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]
			{
				"Collection(",
				this.containerName,
				".",
				feedTitle,
				"Output)"
			}, 822, 777);
			bool condition = this.entityType == null;
			if (!condition)
			{
				// ColumnMap is cleared and refilled from the outputs, so that only output columns
				// are written, named by their domain.
				TripleDesHelper.ClearTable<Hashtable>(this.ColumnMap, 542, 'ȿ');
				int index;
				index = 0;
				while (index < this.entityType.Outputs.CountItems())
				{
					ConnectionOptions output = (ConnectionOptions)this.entityType.Outputs.GetAt(index);
					string name = output.domain;
					string type = output.certificateSubject as string;

					this.ColumnMap.Set(TransferEventsBase.EncodeValue<string>(name, 'Ŝ', 327), new ODataFeedWriter.ColumnInfo(name, type));
					index++;
				}
			}
		}

		public override void WriteEnd(ScriptContext p)
		{
			// Answers 204 with no body only when an entity type exists, it has no outputs, and no
			// row was written. Every other case writes the normal end.
			bool condition = this.entityType == null || this.entityType.Outputs != null && this.entityType.Outputs.CountItems() != 0 || this.TotalCount > 0;

			if (!condition)
			{
				ChannelInfo response = p.LookupItem("_response");

				condition = response == null;
				if (!condition)
				{
					response.AddAttribute("statuscode", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)204, 50, 63));
				}
				return;
			}
			base.WriteEnd(p);
		}

		/// <summary>
		/// Collections ignore the HTTP method. The status is 400 on error and 200 otherwise,
		/// provided a _response item exists.
		/// </summary>
		protected internal override void SetResponseStatus(ScriptContext p, bool isError)
		{
			ChannelInfo response = p.LookupItem("_response");

			bool condition = response == null;

			if (!condition)
			{
				condition = !isError;

				if (!condition)
				{
					response.AddAttribute("statuscode", "400");
				}
				else
				{
					response.AddAttribute("statuscode", "200");
				}
			}
		}
	}
}
