/*
 * Writes the same rows as JSON, in the verbose shapes below Version3 or the lighter shapes from
 * Version3 on, reusing the base writer's option parsing, key predicates and property tables.
 * WriteFeedStart opens the wrapper and array, WriteEntry2 appends one object per row, and
 * WriteFeedEnd closes the array and adds the next link and count. A valid callback name wraps the
 * output for JSONP. After an error, flags.Enabled stops WriteFeedEnd from adding any closing text
 * or flushing.
 */
using System.Collections;
using MelmeTro;

namespace EltaFen {
internal class JsonFeedWriter : AtomFeedWriter {
  /// <summary>
  /// Number of objects already written; any nonzero value means the next object needs a leading
  /// comma.
  /// </summary>
  private int writtenCount = 0;
  /// <summary>
  /// Label holds the entity URI prefix used in verbose __metadata, and Enabled marks that an error
  /// was written.
  /// </summary>
  private MelmeTro.FeedOps.Diff.LocalFlags flags;
  public static string MetadataPropertyName = "__metadata";
  public static string UriPropertyName = "uri";
  public static string TypePropertyName = "type";

  public override void BeginWrite(BusContext context) {
    base.BeginWrite(context);
    this.SchemaName = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>("Internal", DatabaseName, "Schema.", ElementName, 525, 'Ȃ');
    // The label is built from BaseUri and EntityName; WriteMetadata appends each row's key
    // predicate to it.
    this.flags.Label = EventDispatcher.JoinPair<string, string>(this.BaseUri, this.EntityName, 380, 312);
  }

  protected internal override bool IsJsonFormat() {
    bool result = true;
    return result;
  }

  /// <summary>
  /// After the base error output, Enabled suppresses the closing brackets and the callback
  /// parenthesis in WriteFeedEnd.
  /// </summary>
  protected internal override void WriteError(BusContext context, RSBException error) {
    base.WriteError(context, error);
    this.flags.Enabled = true;
  }

  /// <summary>
  /// From Version3 on, the output opens an object with a context URL, an optional count and a value
  /// array. Version2 wraps the array in a results member, and Version1 opens an object followed by
  /// the bare array.
  /// </summary>
  protected internal override void WriteFeedStart(BusContext context, FeedData row) {
    string callback = this.GetCallbackName();
    if (!ValueConverter.b(callback)) OutputBuffer.Append(callback + "(");
    if (this.ProtocolVersion >= ODataWriterBase.Version3) {
      if (this.ProtocolVersion >= ODataWriterBase.Version4) OutputBuffer.Append("{\"@odata.context\":\"");
      else OutputBuffer.Append("{\"odata.metadata\":\"");
      OutputBuffer.Append(this.BaseUri).Append("$metadata#").Append(this.EntityName).Append("\",");
      string count = base.QueryOptions.yC("odata:return_count", true) as string;
      if (!ValueConverter.b(count)) {
        if (this.ProtocolVersion >= ODataWriterBase.Version4) OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("\"@odata.count\":", count, ",", 'Ĕ', 322));
        else OutputBuffer.Append(AttributeEncoder.JoinText<string, string, string>("\"odata.count\":", count, ",", 'U', 3));
      }
      OutputBuffer.Append("\"value\":[");
    } else {
      if (this.ProtocolVersion == ODataWriterBase.Version1) {
        OutputBuffer.Append("{\r\n");
        OutputBuffer.Append("");
      } else {
        OutputBuffer.Append("{\r\n");
        OutputBuffer.Append("");
        OutputBuffer.Append("\"results\": ");
      }
      OutputBuffer.Append("[");
    }
  }

  /// <summary>
  /// In single-entry mode no feed start was written, so the callback prefix and, from Version3 on,
  /// the entity context annotation are added here.
  /// </summary>
  protected internal override void WriteEntry2(BusContext context, FeedData row) {
    this.EntryCount++;
    this.BuildKeyPredicate(row);
    if (this.IsSingleEntry) {
      string callback = this.GetCallbackName();
      if (!ValueConverter.b(callback)) OutputBuffer.Append(callback + "(");
    }
    if (this.writtenCount > 0) OutputBuffer.Append(", ");
    OutputBuffer.Append("{");
    if (this.IsSingleEntry) {
      if (this.ProtocolVersion >= ODataWriterBase.Version3) {
        if (this.ProtocolVersion >= ODataWriterBase.Version4) OutputBuffer.Append("\"@odata.context\":\"" + this.BaseUri + "$metadata#" + this.EntityName + "/$entity\"");
        else OutputBuffer.Append("\"odata.metadata\":\"" + this.BaseUri + "$metadata#" + this.EntityName + "/@Element\"");
        this.WriteSeparator();
      } else OutputBuffer.Append("");
    }
    // Only the verbose formats below Version3 carry a __metadata object in each entry.
    if (this.ProtocolVersion < ODataWriterBase.Version3) this.WriteMetadata(this.flags.Label, this.SchemaName);
    bool wroteProperty = false;
    ListCursor cursor;
    if (this.SelectAllProperties) cursor = row.a(null).i();
    else cursor = this.PropertyMappings.i();
    while (cursor.HasNext()) {
      string name = (string)cursor.Next();
      bool skip = this.SelectedProperties.o() > 0 && !AesDecryptStream.TableHasKey<object, Hashtable>(this.SelectedProperties, "*", 'ˌ', 743) && !AesDecryptStream.TableHasKey<object, Hashtable>(this.SelectedProperties, name, 'Ë', 224);
      if (skip) continue;
      string value = row.o(name);
      // Below Version3 a separator always precedes each property, because __metadata comes first.
      // From Version3 on, the first property gets no separator; in single-entry mode the one after
      // the context annotation is already written.
      if (this.ProtocolVersion < ODataWriterBase.Version3 || wroteProperty) this.WriteSeparator();
      string type = this.GetTypeName(name);
      if (!this.SelectAllProperties) name = this.GetMappedName(name);
      this.WriteTypedProperty(name, type, value);
      wroteProperty = true;
    }
    if (this.IsSingleEntry && this.ProtocolVersion <= ODataWriterBase.Version2) OutputBuffer.Append("}");
    OutputBuffer.Append("}");
    this.ChunkEntryCount++;
    if (this.ChunkEntryCount > 150) {
      this.FlushResponse(context);
      this.ChunkEntryCount = 0;
    }
    this.writtenCount++;
  }

  /// <summary>
  /// Each closing form matches its opening in WriteFeedStart. The Version2 ending prefers an
  /// explicit odata:nexturl over the computed paging link, and odata:count over odata:return_count.
  /// </summary>
  protected internal override void WriteFeedEnd(BusContext context) {
    if (!this.flags.Enabled) {
      if (!this.IsSingleEntry) {
        if (this.ProtocolVersion >= ODataWriterBase.Version3) {
          string next = this.GetNextLink(context);
          if (ValueConverter.b(next)) OutputBuffer.Append("]}");
          else {
            OutputBuffer.Append("],\r\n");
            if (this.ProtocolVersion >= ODataWriterBase.Version4) OutputBuffer.Append("\"@odata.nextLink\":\"");
            else OutputBuffer.Append("\"odata.nextLink\":\"");
            OutputBuffer.Append(next).Append("\"\r\n}");
          }
        } else {
          OutputBuffer.Append("\r\n]");
          if (this.ProtocolVersion == ODataWriterBase.Version1) OutputBuffer.Append("}");
          else {
            string next = context.PeekItem().o("odata:nexturl");
            if (ValueConverter.b(next)) {
              next = this.GetNextLink(context);
            }
            if (!ValueConverter.b(next)) OutputBuffer.Append(",\r\n\"__next\": \"").Append(next).Append("\"");
            string count = base.QueryOptions.yC("odata:count", true) as string;
            if (ValueConverter.b(count)) count = base.QueryOptions.yC("odata:return_count", true) as string;
            if (!ValueConverter.b(count)) OutputBuffer.Append(",\r\n\"__count\": \"").Append(count).Append("\"");
            OutputBuffer.Append("\r\n}\r\n");
            OutputBuffer.Append("}");
          }
        }
      }
      string callback = this.GetCallbackName();
      if (!ValueConverter.b(callback)) OutputBuffer.Append(");");
      this.FlushResponse(context);
    }
  }

  /// <summary>
  /// Keeps the callback only if every character is a letter, '_' or '$', or, after the first
  /// position, a digit or '.'. For example, "cb.done" passes, while "1cb" and "a(b)" give null, so
  /// the output is not wrapped.
  /// </summary>
  private string GetCallbackName() {
    string callback = base.QueryOptions.yC("odata:callback", true) as string;
    if (ValueConverter.b(callback)) return callback;
    for (int i = 0; i < callback.Length; i++) {
      char c = callback[i];
      bool valid = char.IsLetter(c) || c == '_' || c == '$' || (i > 0 && (char.IsDigit(c) || c == '.'));
      if (!valid) return null;
    }
    return callback;
  }

  /// <summary>
  /// Writes the verbose __metadata object with uri first and then type, adding a separator only
  /// when both are present.
  /// </summary>
  private void WriteMetadata(string uri, string type) {
    OutputBuffer.Append("\r\n\"").Append(JsonFeedWriter.MetadataPropertyName).Append("\": {\r\n");
    if (uri != null) {
      OutputBuffer.Append("\"").Append(JsonFeedWriter.UriPropertyName).Append("\": \"").Append(uri).Append(AesCounter.FormatValue<object>(base.KeyPredicate, 148, 209)).Append("\"");
    }
    if (type != null) {
      if (uri != null) this.WriteSeparator();
      OutputBuffer.Append("\"").Append(JsonFeedWriter.TypePropertyName).Append("\": \"").Append(type).Append("\"\r\n");
    }
    OutputBuffer.Append("}");
  }

  public JsonFeedWriter() {
    this.flags = new MelmeTro.FeedOps.Diff.LocalFlags();
    this.writtenCount = 0;
    SchemaName = null;
    this.flags.Label = null;
    this.flags.Enabled = false;
  }
}

}
