/*
 * Serializes query result rows as an Atom XML feed, or as one Atom entry when IsSingleEntry is
 * set. BeginWrite reads the request options once and fills the shared lookup state: the
 * selected-property table, the property-to-type mappings and the key bindings in state.Bindings.
 * The feed start is written lazily by the first WriteEntry or by FinishWriting. Each row then goes
 * through BuildKeyPredicate and BuildEntryXml, and WriteFeedEnd closes the document. Feed entries
 * are appended to OutputBuffer and flushed in chunks, while a single entry is held in state.Path
 * until the end; status headers are emitted once, before the first flush or the error output.
 */
using System;
using System.Collections;
using MelmeTro;

namespace EltaFen {

/// <summary>
/// Subclasses override WriteFeedStart, WriteEntry2, WriteFeedEnd and WriteError to change the
/// output format, while reusing the option parsing in BeginWrite and the key and type helpers.
/// </summary>
internal class AtomFeedWriter : ODataWriterBase {
  private const string LinkKey = "odata:link";
  /// <summary>
  /// Set once the single entry has been rendered into state.Path; a second row in single-entry mode
  /// throws instead of overwriting it.
  /// </summary>
  private bool singleEntryWritten;
  protected internal FeedData QueryOptions;
  protected internal string BaseUri;
  protected internal string EntityName;
  protected internal bool IsSingleEntry;
  private string requestMethod;
  protected internal ArgumentTable SelectedProperties;
  private TextBuffer entryBuffer;
  protected internal TextBuffer KeyPredicate;
  /// <summary>
  /// Comma-joined key values of the current row, used as the entry title; BuildKeyPredicate
  /// rebuilds it for each row.
  /// </summary>
  internal string KeyText = "";
  protected internal ArgumentTable PropertyMappings;
  /// <summary>
  /// Entries appended since the last flush; it is reset to zero after each flush triggered by
  /// passing 150.
  /// </summary>
  protected internal int ChunkEntryCount;
  /// <summary>
  /// Running count of rows written, including the current one, because WriteEntry2 increments it
  /// before the entry is built; it serves as the fallback key when a row has no key values.
  /// </summary>
  protected internal int EntryCount;
  /// <summary>
  /// Guards against writing status headers twice, whether the first attempt comes from
  /// FlushResponse or from WriteError.
  /// </summary>
  private bool headersWritten;
  /// <summary>
  /// Set when WriteFeedStart threw; every later row is then dropped, so no entries follow a
  /// discarded header.
  /// </summary>
  private bool headerFailed;
  protected internal bool SelectAllProperties;
  /// <summary>
  /// Per-request scratch state: Owner holds the extra namespace attributes for a single entry, Path
  /// holds the buffered single-entry document, and Bindings holds the key property names.
  /// </summary>
  private TemplatePage.RequestState state;
  internal string SchemaName;

  /// <summary>
  /// Ensures a feed start exists even when no row arrived, so an empty result still produces an
  /// opened and closed feed.
  /// </summary>
  public override void FinishWriting(BusContext context) {
    // Single-entry output has no feed header, so it counts as already started.
    bool started = base.HasContent || this.IsSingleEntry;
    if (!started) this.StartFeed(context, null);
    this.WriteFeedEnd(context);
  }

  /// <summary>
  /// Must run before any row is written. It resolves the entity description and fills
  /// SelectedProperties, PropertyMappings and state.Bindings, which every later method reads.
  /// </summary>
  public override void BeginWrite(BusContext context) {
    base.BeginWrite(context);
    if (ValueConverter.X("FormatAsEntry", context.Options)) this.IsSingleEntry = true;
    // A QueryOptions value that was already assigned is kept; only when it is null is the top item
    // of the context used.
    if (this.QueryOptions == null) this.QueryOptions = context.PeekItem();
    this.requestMethod = this.QueryOptions.o("");
    if (context.Options.I.Q() > 0) {
      TemplateResult result = (TemplateResult)context.Options.I.m();
      if (result != null) this.CurrentEntity = result.v();
    } else {
      string operationName = this.QueryOptions.yC("_opname", false) as string;
      if (operationName != null) this.CurrentEntity = (OperationInfo)context.Options.k.X(operationName);
    }
    // EntityName and BaseUri are replaced only when the TitleAnnotation lookup returns a non-null
    // value; otherwise they keep the empty strings set by the constructor.
    if (this.QueryOptions != null && this.QueryOptions.o(TitleAnnotation) != null) {
      this.EntityName = this.QueryOptions.o(TitleAnnotation);
      this.BaseUri = this.QueryOptions.o(LinkKey);
      // A null link becomes an empty string, so the text search and concatenations that follow
      // always have a string to work on.
      if (this.BaseUri == null) this.BaseUri = "";
      int index = ConnectionOptions.IndexOfText<string, string>(this.BaseUri, ".torratia", 572, 565);
      if (index > -1) this.BaseUri = EventDispatcher.JoinPair<string, string>(ByteConverter.SubstringRange(this.BaseUri, 0, index + 4), "/", 941, 1001);
      string user = RestrictBlock.ExtractUserName(SessionHost.W()) as string;
      if (!LogSettings.EX(user)) this.BaseUri = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(this.BaseUri, "@", user, "/", 50, '=');
    }
    // The namespace attributes are collected in state.Owner only for single-entry output. There,
    // BuildEntryXml places them on the entry element itself, because no feed element is written to
    // declare them.
    if (this.IsSingleEntry && this.state.Owner != null) {
      this.state.Owner.Append(" ").Append(this.GetDataNamespace()).Append("\"");
      this.state.Owner.Append("").Append(ODataWriterBase.AtomNamespace).Append("\"");
      this.state.Owner.Append("").Append(this.GetMetadataNamespace()).Append("\"");
      this.state.Owner.Append("").Append("http://www.feedvendor.example/ns/v2/").Append("\"");
      this.state.Owner.Append("").Append(this.BaseUri).Append("\"");
    }
    // Each name in the select option is stored under its lower-cased form, mapping to the name as
    // given.
    string select = this.QueryOptions.yC("odata:select", true) as string;
    if (!ValueConverter.b(select)) {
      string[] names = (string[])LogSettings.Ew(select, true);
      for (int i = 0; i < names.Length; i++) {
        this.SelectedProperties.p(ObjectStack.ToLowerText<string>(names[i], 950, 907), names[i]);
      }
    }
    if (this.CurrentEntity != null) {
      // A single output whose Separator is "*" means the row's own columns are written instead of
      // the declared attributes.
      bool selectAll = this.CurrentEntity.Outputs != null && this.CurrentEntity.Outputs.t() == 1 && S3FileService.S3Location.StringEquals<string, string>(((FilterOptions)this.CurrentEntity.Outputs.G(0)).Separator, "*", 885, 783);
      if (selectAll) {
        this.SelectAllProperties = true;
      } else {
        for (int i = 0; i < this.CurrentEntity.Attributes.t(); i++) {
          FilterOptions attribute = (FilterOptions)this.CurrentEntity.Attributes.G(i);
          string name = attribute.Extension;
          if (LogSettings.EX(name)) {
            // Separator is the fallback property name for an attribute.
            name = attribute.Separator;
          }
          string type = attribute.Header;
          // Mappings are keyed by the lower-cased name, so lookups elsewhere must use lower-cased
          // names: BuildKeyPredicate lowers each key first, and BuildEntryXml iterates these same
          // keys.
          this.PropertyMappings.p(ObjectStack.ToLowerText<string>(name, 159, 162), new PropertyMapping(name, type));
          // Attributes flagged Recursive become key bindings, which later form the key predicate
          // of each entry.
          if (attribute.Recursive) ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.state.Bindings, name, 646, 640);
        }
      }
    } else {
      // Without an entity description, the key names come from the odata:key option instead.
      if (this.QueryOptions.E("odata:key") > 0) {
        int keyCount = this.QueryOptions.E("odata:key");
        for (int i = 0; i < keyCount; i++) {
          ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.state.Bindings, this.QueryOptions.E("odata:key", i), 953, 959);
        }
      }
    }
    // A binding with a prefix is cut to the text after its first colon, e.g. "t:id" becomes "id".
    // The shorter name is what BuildKeyPredicate and BuildEntryXml then read from the row.
    for (int i = 0; i < this.state.Bindings.m(); i++) {
      string binding = this.state.Bindings.E(i);
      if (binding != null && ItemFilter.IndexOfChar<string>(binding, ':', 161, 171) > -1) {
        this.state.Bindings.E(ByteConverter.SubstringFrom(binding, binding.IndexOf(':') + 1), i);
      }
    }
  }

  /// <summary>
  /// Starts the feed on the first row, then writes the row unless the feed start failed or the
  /// request options suppress it.
  /// </summary>
  public override void WriteEntry(BusContext context, FeedData row) {
    bool started = base.HasContent || this.IsSingleEntry;
    if (!started) this.StartFeed(context, row);
    if (this.headerFailed) return;
    bool writeEntry = true;
    string top = context.PeekItem().o("odata:top");
    // An odata:top equal to "0" suppresses the row, but the feed frame is still written by
    // StartFeed and WriteFeedEnd.
    if (!LogSettings.EX(top) && S3FileService.S3Location.StringEquals<string, string>(top, "0", 62, 68)) writeEntry = false;
    if (!LogSettings.EX(row.o("odata:return_count"))) writeEntry = false;
    if (writeEntry) this.WriteEntry2(context, row);
  }

  /// <summary>
  /// Rebuilds KeyPredicate as a parenthesized key segment and KeyText as the plain comma-joined
  /// values, using the row's values for the binding names. Example: a single binding id mapped to
  /// type int with row value 7 gives "(7)" and KeyText "7".
  /// </summary>
  protected internal void BuildKeyPredicate(FeedData row) {
    this.KeyPredicate.SetLength(0);
    this.KeyPredicate.Append("(");
    this.KeyText = "";
    int keyCount = 0;
    // Non-null bindings are counted first, because the name= prefixes are written only when there
    // is more than one real key.
    for (int i = 0; i < this.state.Bindings.m(); i++) {
      if (this.state.Bindings.E(i) != null) keyCount++;
    }
    if (keyCount > 0) {
      for (int i = 0; i < this.state.Bindings.m(); i++) {
        string key = this.state.Bindings.E(i);
        if (key != null) {
          string value = row.o(key);
          if (value == null) value = RandomAccessFile.ConcatStrings<object, object>("", this.EntryCount, 'Ί', 932) as string;
          if (!ValueConverter.b(this.KeyText)) {
            this.KeyText = EventDispatcher.JoinPair<string, string>(this.KeyText, ",", 901, 961);
            this.KeyPredicate.Append(",");
          }
          this.KeyText = EventDispatcher.JoinPair<string, string>(this.KeyText, value, 728, 668);
          string type = this.GetTypeName(ObjectStack.ToLowerText<string>(key, 446, 387));
          // A value is quoted when its lower-cased type is "string" or when ValueConverter.b
          // accepts the type. Only quoted values get a name= prefix, and only in composite keys.
          bool quoted = ValueConverter.b(type) || S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(type, 700, 641), "string", 623, 533);
          if (quoted) {
            if (keyCount > 1) this.KeyPredicate.Append(key).Append("=");
            this.KeyPredicate.Append(AttributeEncoder.JoinText<string, string, string>("'", ValueConverter.Q(value), "'", 'ϋ', 925));
          } else this.KeyPredicate.Append(value);
        }
      }
    } else {
      // With no key bindings, the running row number is the key, e.g. the third row gets "(3)".
      this.KeyText = "" + this.EntryCount;
      this.KeyPredicate.Append(this.KeyText);
    }
    this.KeyPredicate.Append(")");
  }

  /// <summary>
  /// Translates a property's mapped type into the Edm type string for the writer's protocol
  /// version: below Version4 it uses the Edm* constants, otherwise the *TypeName constants.
  /// Matching is case-insensitive. datetime and date share one type, as do int and integer, and
  /// bool and boolean. Unmapped, unrecognized and string types all fall back to the string type.
  /// </summary>
  protected internal string MapEdmType(string name) {
    object type = this.GetTypeName(name);
    bool typed = type is string && !S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>((string)type, 910, 947), "string", 842, 816);
    string edmType;
    if (!typed) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmStringType : ODataWriterBase.StringTypeName;
    else {
      string lowered = ObjectStack.ToLowerText<string>((string)type, 545, 540);
      if (S3FileService.S3Location.StringEquals<string, string>(lowered, "datetime", 897, 1019) || S3FileService.S3Location.StringEquals<string, string>(lowered, "date", 585, 563)) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmDateTimeType : ODataWriterBase.DateTimeOffsetTypeName;
      else {
        if (S3FileService.S3Location.StringEquals<string, string>(lowered, "int", 525, 631) || S3FileService.S3Location.StringEquals<string, string>(lowered, "integer", 439, 461)) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmInt32Type : ODataWriterBase.Int32TypeName;
        else {
          if (S3FileService.S3Location.StringEquals<string, string>(lowered, "bool", 714, 688) || S3FileService.S3Location.StringEquals<string, string>(lowered, "boolean", 632, 514)) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmBooleanType : ODataWriterBase.BooleanTypeName;
          else {
            if (S3FileService.S3Location.StringEquals<string, string>(lowered, "double", 15, 117)) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmDoubleType : ODataWriterBase.DoubleTypeName;
            else {
              if (lowered.Equals("decimal")) edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmDecimalType : ODataWriterBase.DecimalTypeName;
              else edmType = (this.ProtocolVersion < ODataWriterBase.Version4) ? ODataWriterBase.EdmStringType : ODataWriterBase.StringTypeName;
            }
          }
        }
      }
    }
    return edmType;
  }

  /// <summary>
  /// Headers are written before the first flush and never again.
  /// </summary>
  protected internal override void FlushResponse(BusContext context) {
    if (!this.headersWritten) {
      this.WriteHeaders(context);
      this.headersWritten = true;
    }
    base.FlushResponse(context);
  }

  protected internal void WriteHeaders(BusContext context) {
    this.WriteStatusHeaders(context, false);
  }

  /// <summary>
  /// Chooses the status: 400 on failure, 201 for POST, 204 for DELETE. Any other method leaves the
  /// status untouched.
  /// </summary>
  protected internal virtual void WriteStatusHeaders(BusContext context, bool failed) {
    if (failed) {
      context.FindItem("_response").yO("statuscode", "400");
    } else {
      if (this.requestMethod != null && ByteConverter.EqualsIgnoreCase(this.requestMethod, "post")) {
        if (context.FindItem("") != null) {
          // Location is built from the last key predicate computed, so it reflects the most
          // recently written row.
          if (this.KeyPredicate != null && this.KeyPredicate.Length > 0) context.FindItem("").yO("Location", SystemHelpers.ConcatValues<object, object, object>(this.BaseUri, this.EntityName, this.KeyPredicate, 557, 586));
          context.FindItem("_response").yO("statuscode", "201");
        }
      } else {
        if (this.requestMethod != null && ByteConverter.EqualsIgnoreCase(this.requestMethod, "delete")) {
          if (context.FindItem("") != null) context.FindItem("_response").yO("statuscode", "204");
        }
      }
    }
  }

  /// <summary>
  /// A failure while writing headers is swallowed so the error body is still written. IsSingleEntry
  /// is set afterwards, so FinishWriting skips StartFeed and WriteFeedEnd does not append the
  /// feed's closing markup.
  /// </summary>
  protected internal override void WriteError(BusContext context, RSBException error) {
    try {
      if (!this.headersWritten) {
        this.WriteStatusHeaders(context, true);
        this.headersWritten = true;
      }
    } catch (Exception) {
    }
    base.WriteError(context, error);
    this.IsSingleEntry = true;
  }

  /// <summary>
  /// Writes the XML declaration, the feed element with its namespaces, the title, an id built from
  /// BaseUri, EntityName and "/", the updated value, the entity's info block, a self link and the
  /// count when one is given.
  /// </summary>
  protected internal virtual void WriteFeedStart(BusContext context, FeedData row) {
    OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
    OutputBuffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
    OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("xml:base=\"", this.BaseUri, "\" ", 'ĵ', 355));
    OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("xmlns:m=\"", this.GetMetadataNamespace(), "\" ", 'ȏ', 601));
    OutputBuffer.Append("xmlns:info=\"http://www.feedvendor.example/ns/v2/\" ");
    OutputBuffer.Append(" ").Append(this.GetDataNamespace()).Append("\"");
    OutputBuffer.Append(">\r\n");
    OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.Indent, "<title type=\"text\">", 664, 732));
    OutputBuffer.Append(this.EntityName);
    OutputBuffer.Append("</title>\r\n");
    string[] idParts = new string[5];
    idParts[0] = ODataWriterBase.Indent;
    idParts[1] = "<id>";
    idParts[2] = this.BaseUri;
    idParts[3] = this.EntityName;
    idParts[4] = "/</id>\r\n";
    OutputBuffer.Append(IncludeTag.ConcatenateParts(idParts, '2', '\u0011'));
    OutputBuffer.Append(EventDispatcher.JoinPair<string, string>(ODataWriterBase.Indent, "<updated>", 860, 792));
    if (this.QueryOptions.yC("atom:updated", true) == null) OutputBuffer.Append(ValueConverter.H());
    else OutputBuffer.Append(this.QueryOptions.yC("atom:updated", true));
    OutputBuffer.Append("</updated>\r\n");
    if (this.CurrentEntity != null) OutputBuffer.Append(this.CurrentEntity.BuildInfoXml());
    string[] linkParts = new string[6];
    linkParts[0] = ODataWriterBase.Indent;
    linkParts[1] = "<link rel=\"self\" title=\"";
    linkParts[2] = this.EntityName;
    linkParts[3] = "\" href=\"";
    linkParts[4] = this.EntityName;
    linkParts[5] = "\" />\r\n";
    OutputBuffer.Append(IncludeTag.ConcatenateParts(linkParts, 'έ', 'Ύ'));
    string count = this.QueryOptions.yC("odata:return_count", true) as string;
    if (!ValueConverter.b(count)) OutputBuffer.Append(ODataWriterBase.Indent + "<m:count>" + count + "</m:count>");
  }

  /// <summary>
  /// In single-entry mode the one entry is kept in state.Path with its own XML declaration and is
  /// written only by WriteFeedEnd. A second row raises an error, with UseErrorFallbackStatus set
  /// first.
  /// </summary>
  protected internal virtual void WriteEntry2(BusContext context, FeedData row) {
    this.EntryCount++;
    if (this.IsSingleEntry) {
      if (!this.singleEntryWritten) {
        this.state.Path = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
        this.state.Path = EventDispatcher.JoinPair<string, string>(this.state.Path, this.BuildEntryXml(context, row), 434, 502);
        this.singleEntryWritten = true;
      } else {
        this.UseErrorFallbackStatus = true;
        throw new RSBException("rsb:dataservices", "Multiple entries found for key-based query.");
      }
    } else {
      OutputBuffer.Append(this.BuildEntryXml(context, row));
      this.ChunkEntryCount++;
      // A flush is triggered every 151 entries since the last flush, which bounds the buffered
      // output; with 400 rows, flushes happen after rows 151 and 302.
      if (this.ChunkEntryCount > 150) {
        this.FlushResponse(context);
        this.ChunkEntryCount = 0;
      }
    }
  }

  /// <summary>
  /// Feed mode appends an optional next link, with &amp; escaped as &amp;amp; for XML, then the
  /// closing tag. Single-entry mode writes the buffered entry only if one was produced, so a query
  /// with no matching row outputs nothing here.
  /// </summary>
  protected internal virtual void WriteFeedEnd(BusContext context) {
    if (!this.IsSingleEntry) {
      string next = this.GetNextLink(context);
      if (next != null) OutputBuffer.Append("<link rel=\"next\" href=\"").Append(MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(next, "&", "&amp;", 153, 'Ù')).Append("\" />\r\n");
      OutputBuffer.Append("</feed>\r\n");
      this.FlushResponse(context);
    } else {
      if (this.singleEntryWritten) {
        OutputBuffer.Append(this.state.Path);
        this.FlushResponse(context);
      }
    }
  }

  /// <summary>
  /// A next link is offered only when odata:serverpagingsize is positive and prov:count reaches it,
  /// meaning the page came back full. The next $skip is skip plus count: skip 100, count 50 and
  /// page size 50 give $skip=150.
  /// </summary>
  protected internal string GetNextLink(BusContext context) {
    int pageSize = LogSettings.qj(context.PeekItem().yC("odata:serverpagingsize", true), 0);
    string next = null;
    if (pageSize > 0) {
      int skip = LogSettings.qj(context.PeekItem().yC("odata:skip", true), 0);
      int count = LogSettings.qj(context.PeekItem().yC("prov:count", true), 0);
      if (count >= pageSize) next = this.BuildPagingUrl("$skip", RandomAccessFile.ConcatStrings<object, object>(skip + count, "", 'ˍ', 739));
    }
    return next;
  }

  /// <summary>
  /// Returns an empty string for names not found in PropertyMappings; callers must pass the
  /// lower-cased key.
  /// </summary>
  protected internal string GetMappedName(string name) {
    string mapped;
    if (!ValueConverter.b(name) && AesDecryptStream.TableHasKey<object, Hashtable>(this.PropertyMappings, name, 'ǌ', 487)) {
      mapped = ((PropertyMapping)this.PropertyMappings.X(name)).MappedName;
    } else mapped = "";
    return mapped;
  }

  /// <summary>
  /// Follows the same lookup rules as GetMappedName. An empty result makes BuildKeyPredicate quote
  /// the value and makes MapEdmType fall through to the string type.
  /// </summary>
  protected internal string GetTypeName(string name) {
    string type;
    if (!ValueConverter.b(name) && AesDecryptStream.TableHasKey<object, Hashtable>(this.PropertyMappings, name, 'ĩ', 258)) {
      type = ((PropertyMapping)this.PropertyMappings.X(name)).TypeName;
    } else type = "";
    return type;
  }

  /// <summary>
  /// HasContent is set before writing, so a failure is not retried by later rows. On RSBException
  /// the partial header is discarded, headerFailed blocks every further entry, and the exception
  /// goes to HandleException.
  /// </summary>
  private void StartFeed(BusContext context, FeedData row) {
    base.HasContent = true;
    try {
      this.WriteFeedStart(context, row);
    } catch (RSBException ex) {
      OutputBuffer.SetLength(0);
      this.headerFailed = true;
      this.HandleException(context, ex);
    }
  }

  /// <summary>
  /// Builds a link from BaseUri and EntityName and appends name=value. If name already occurs after
  /// the first character, the text before it, minus the preceding character, is kept in place of
  /// the whole link.
  /// </summary>
  private string BuildPagingUrl(string name, string value) {
    TextBuffer url = new TextBuffer();
    string link = EventDispatcher.JoinPair<string, string>(ValueConverter.Q(this.BaseUri), ValueConverter.Q(this.EntityName), 411, 479);
    int index = ConnectionOptions.IndexOfText<string, string>(link, name, 747, 738);
    if (index > 0) {
      int end = CacheAccess.T<string, string>(link, "&;", index + 1, 486, 452);
      url.Append(ByteConverter.SubstringRange(link, 0, index - 1));
      if (end > index) url.Append(ByteConverter.SubstringFrom(link, end));
    } else url.Append(link);
    if (ItemFilter.IndexOfChar<string>(AesCounter.FormatValue<object>(url, 415, 474), '?', 97, 107) > -1) url.Append("&;");
    else url.Append("?");
    url.Append(name).Append("=").Append(value);
    return url.ToString();
  }

  /// <summary>
  /// Reuses entryBuffer and recomputes the key predicate for each row, so KeyPredicate and KeyText
  /// hold this row's key until the next call.
  /// </summary>
  private string BuildEntryXml(BusContext context, FeedData row) {
    this.entryBuffer.SetLength(0);
    this.BuildKeyPredicate(row);
    if (this.IsSingleEntry) {
      this.entryBuffer.Append("<entry");
      this.entryBuffer.Append(AesCounter.FormatValue<object>(this.state.Owner, 291, 358));
      this.entryBuffer.Append(">\n");
    } else this.entryBuffer.Append("<entry>\n");
    this.entryBuffer.Append("<title>").Append(this.KeyText).Append("</title>");
    this.entryBuffer.Append("<id>").Append(AttributeEncoder.JoinText<string, string, string>(ValueConverter.Q(this.BaseUri), ValueConverter.Q(this.EntityName), AesCounter.FormatValue<object>(this.KeyPredicate, 110, 43), 'Ϡ', 950)).Append("</id>");
    if (DatabaseName != null && ConnectionBase.MeasureLength<string>(DatabaseName, 33, '5') > 0) {
      string[] categoryParts = new string[5];
      categoryParts[0] = "<category term=\"";
      categoryParts[1] = DatabaseName;
      categoryParts[2] = ".";
      categoryParts[3] = this.EntityName;
      categoryParts[4] = "\" scheme=\"";
      this.entryBuffer.Append(IncludeTag.ConcatenateParts(categoryParts, 'Ĉ', 'ī')).Append(this.GetSchemeNamespace()).Append("\" />");
    }
    bool hasKey = false;
    // The loop stops at the first binding whose name and row value both fail the ValueConverter.b
    // check; only then is an edit link written.
    for (int i = 0; i < this.state.Bindings.m() && !hasKey; i++) hasKey = !ValueConverter.b(this.state.Bindings.E(i)) && !ValueConverter.b(row.o(this.state.Bindings.E(i)));
    if (hasKey) {
      this.entryBuffer.Append("<link rel=\"edit\" title=\"").Append(this.EntityName).Append("\" href=\"").Append(this.EntityName).Append(AesCounter.FormatValue<object>(this.KeyPredicate, 254, 187)).Append("\"/>");
    }
    this.entryBuffer.Append("<content type=\"application/xml\">\n").Append("\t\t<m:properties>\n");
    ListCursor cursor;
    // With select-all, the row's own column names drive the loop; otherwise the lower-cased
    // mapping keys do.
    if (this.SelectAllProperties) cursor = row.a(null).i();
    else cursor = this.PropertyMappings.i();
    while (cursor.HasNext()) {
      string name = (string)cursor.Next();
      // Select entries are stored under lower-cased keys, and the iterated name is matched as it
      // is; a "*" entry lets every property through.
      bool skip = this.SelectedProperties.o() > 0 && !AesDecryptStream.TableHasKey<object, Hashtable>(this.SelectedProperties, "*", 'Ƨ', 396) && !AesDecryptStream.TableHasKey<object, Hashtable>(this.SelectedProperties, name, '\u008C', 167);
      if (skip) continue;
      string value = row.o(name);
      string edmType = this.MapEdmType(name);
      // The type is looked up before renaming, because mappings are keyed by the lower-cased name
      // while the output uses the spelling stored in MappedName.
      if (!this.SelectAllProperties) name = this.GetMappedName(name);
      this.entryBuffer.Append("<d:").Append(name);
      if (!ValueConverter.b(edmType)) {
        // An empty value for a non-string type becomes null, so it is written as m:null="true"
        // rather than as an empty element.
        bool emptyNonString = S3FileService.S3Location.StringEquals<string, string>("", value, 95, 37) && !S3FileService.S3Location.StringEquals<string, string>(edmType, this.ProtocolVersion < ODataWriterBase.Version4 ? ODataWriterBase.EdmStringType : ODataWriterBase.StringTypeName, 261, 383);
        if (emptyNonString) value = null;
        this.entryBuffer.Append(" m:type=\"").Append(edmType).Append("\"");
        if (value == null) this.entryBuffer.Append(" m:null=\"true\"");
        else {
          // Date values are reparsed with FeedDate and reformatted, and boolean values are reduced
          // to the literal true or false.
          if (S3FileService.S3Location.StringEquals<string, string>(edmType, this.ProtocolVersion < ODataWriterBase.Version4 ? ODataWriterBase.EdmDateTimeType : ODataWriterBase.DateTimeOffsetTypeName, 477, 423)) {
            FeedDate date = (FeedDate)FeedDate.ParseInstance(value, false, MelmeTro.FeedOps.Sql.GetCulture(1011, 930));
            value = date.FormatWith("");
          } else {
            if (S3FileService.S3Location.StringEquals<string, string>(edmType, this.ProtocolVersion < ODataWriterBase.Version4 ? ODataWriterBase.EdmBooleanType : ODataWriterBase.BooleanTypeName, 415, 485)) value = LogSettings.qs(value, false) ? "true" : "false";
          }
        }
      }
      // A null value produces a self-closing element, e.g. <d:name m:type="..." m:null="true"/>.
      if (value == null) this.entryBuffer.Append("/>");
      else this.entryBuffer.Append(">").Append(ValueConverter.Q(value)).Append("</d:").Append(name).Append(">");
    }
    this.entryBuffer.Append("\t\t</m:properties>\n");
    this.entryBuffer.Append("</content>\n");
    this.entryBuffer.Append("</entry>");
    return this.entryBuffer.ToString();
  }

  /// <summary>
  /// Every buffer and table starts empty, so BeginWrite and the row methods can append to them
  /// directly. Bindings is filled only by BeginWrite.
  /// </summary>
  public AtomFeedWriter() {
    this.state = new TemplatePage.RequestState();
    this.singleEntryWritten = false;
    this.QueryOptions = null;
    this.state.Path = "";
    this.BaseUri = "";
    this.EntityName = "";
    this.IsSingleEntry = false;
    this.requestMethod = null;
    this.SelectedProperties = new ArgumentTable();
    this.entryBuffer = new TextBuffer();
    this.state.Owner = new TextBuffer();
    this.KeyPredicate = new TextBuffer();
    this.KeyText = "";
    this.PropertyMappings = new ArgumentTable();
    this.state.Bindings = new ItemRegistry<string>();
    this.ChunkEntryCount = 0;
    this.EntryCount = 0;
    this.headersWritten = false;
    this.SelectAllProperties = false;
  }

  /// <summary>
  /// Value stored in PropertyMappings: the output name in its original spelling, and the declared
  /// type name read by MapEdmType and BuildKeyPredicate.
  /// </summary>
  protected internal sealed class PropertyMapping {
    public string MappedName;
    public string TypeName;
    public PropertyMapping(string mappedName, string typeName) {
      this.MappedName = mappedName;
      this.TypeName = typeName;
    }
  }

  internal sealed class WriterBuffer {
    internal OperationInfo NamespaceAttributes;
    internal ArgumentTable Prologue;
    internal WriterBuffer() {
    }
  }
}

}
