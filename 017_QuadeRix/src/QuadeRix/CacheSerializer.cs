/*
 * Connects script items to app settings, SOAP messages and a database cache. SettingsItem maps
 * attribute reads and writes onto "appSettings" operations under a "settings:" prefix, and every
 * instance shares one static cached settings item guarded by a static lock. SoapInputHandler
 * parses a SOAP body into the "_input" item, storing each element's text as a numbered attribute
 * value. SoapResponseWriter gathers reported items or an error, then in WriteEnd renders a single
 * SOAP envelope and writes it to the context's stream. CacheSerializer stores a list whose first
 * item is channel metadata and whose later items are rows, and LoadCache feeds them back into the
 * context.
 */
using System;
using System.IO;

namespace QuadeRix
{ 
   /// <summary>
   /// Exposes application settings as attributes of the "_settings" item. Every read goes through
   /// LoadSettings. Every write sends a SET or DELETE request and then clears the shared cache, so
   /// the next read issues a full GET.
   /// </summary>
   internal sealed class SettingsItem : ItemBase, IItemReporter
   {
      public const string SettingsKey = "_settings";
      private const string AppSettingsOperation = "appSettings";
      private const string SettingsPrefix = "settings";
      /// <summary>
      /// Only its Context is used; settings values live in the static cachedSettings, not in the
      /// instance.
      /// </summary>
      private ConnectionHost2.ItemSettings settings;
      
      public SettingsItem(ScriptContext context)
      {
         this.settings.Context = context;
         this.ItemName = SettingsKey;
      }
      
      public override ChannelInfo CopyAttributes(string name, bool flag)
      {
         // Returns a fresh item on the same context; because the cache is static, the copy sees
         // the same settings.
         return new SettingsItem(this.settings.Context);
      }
      
      public override string ResolveAttribute(string name, bool flag)
      {
         // A name may carry a 1-based value index after '#': "host#2" reads the second value of
         // "host", while a plain "host" reads value 1.
         int index = 1;
         if (!FileUtils.IsNullOrEmpty(name))
         {
            string[] parts = FileUtils.SplitByChar(name, true, '#');
            name = parts[0];
            if (parts.Length > 1)
            {
               try
               {
                  index = FileUtils.ParseIntOrDefault(parts[1], 1);
               }
               catch (Exception)
               {
               }
            }
         }
         return this.ResolveIndexedValue(name, flag, index);
      }
      
      public override string ResolveIndexedValue(string name, bool flag, int index)
      {
         // Settings attributes are stored under a "settings:" prefix, so "host" is looked up as
         // "settings:host".
         return LoadSettings(this.settings.Context, this).GetAttrValue("settings:" + name, index);
      }
      
      public override UntypedList FindValues(string name, bool flag)
      {
         try
         {
            // An RSBException from loading or lookup yields null here instead of propagating.
            return LoadSettings(this.settings.Context, this).GetAttrValues("settings:" + name, flag);
         }
         catch (MelmeTro.RSBException)
         {
            return null;
         }
      }
      
      public override void UpdateAttribute(string name, string value)
      {
         ChannelInfo request = this.settings.Context.CreateBlankItem();
         request.WriteAttr("action", "SET");
         request.WriteAttr("settings:" + name, value);
         // The request and the cache reset run under the same lock as LoadSettings, so a
         // concurrent read cannot refill the cache between the write and the reset.
         lock (SyncRoot)
         {
            Invoke(this.settings.Context, AppSettingsOperation, request, this);
            ResetCache();
         }
      }
      
      public override UntypedList FindChildren(string pattern, bool flag)
      {
         UntypedList names = new UntypedList();
         if (FileUtils.IsNullOrEmpty(pattern))
         {
            // An empty pattern lists every setting.
            pattern = "*";
         }
         try
         {
            UntypedList found = LoadSettings(this.settings.Context, this).GetAttrNames("settings:" + pattern);
            foreach (object attr in found)
            {
               // Strips the prefix plus its colon (9 characters), so "settings:timeout" is
               // returned as "timeout".
               names.Add(((string)attr).Substring(SettingsPrefix.Length + 1));
            }
         }
         catch (Exception ex)
         {
            // Failures are logged through the context's "log.service", and the names collected so
            // far are returned.
            MelmeTro.RSBLogService log = (MelmeTro.RSBLogService)this.settings.Context.CreateService("log.service");
            log.LogError(ex);
         }
         return names;
      }
      
      public override void RemoveAttribute(string name)
      {
         // A ':' in the name is rejected, so each call deletes one plain setting name.
         if (name.IndexOf(':') > -1)
         {
            throw new MelmeTro.RSBException("clearAttr", "The Settings item only supports delete one attribute at one time.");
         }
         ChannelInfo request = this.settings.Context.CreateBlankItem();
         request.WriteAttr("action", "DELETE");
         // The DELETE request names the setting and leaves its value empty.
         request.WriteAttr("settings:" + name, "");
         lock (SyncRoot)
         {
            Invoke(this.settings.Context, AppSettingsOperation, request, this);
            ResetCache();
         }
      }
      
      public override void CopyFrom(ChannelInfo source, bool flag)
      {
         ChannelInfo request = this.settings.Context.CreateBlankItem();
         request.WriteAttr("action", "SET");
         // Builds one SET request holding every value of every source attribute, so all settings
         // go out in a single operation.
         foreach (object attr in source.GetAttrNames("*"))
         {
            string name = attr.ToString();
            for (int i = 0; i < source.GetAttrCount(name); i++)
            {
               // Source values are read with 1-based indexes, hence i + 1.
               string value = source.GetAttrValue(attr.ToString(), i + 1);
               // Each value is written under the prefixed name followed by '#', with one write per
               // value.
               request.WriteAttr("settings:" + name + "#", value);
            }
         }
         lock (SyncRoot)
         {
            Invoke(this.settings.Context, AppSettingsOperation, request, this);
            ResetCache();
         }
      }
      
      public override int CountAttributeValues(string name, bool flag)
      {
         return LoadSettings(this.settings.Context, this).GetAttrCount("settings:" + name);
      }
      
      /// <summary>
      /// Receives the settings item reported back to this IItemReporter and stores a copy of it as
      /// the shared cache that LoadSettings returns.
      /// </summary>
      public void AddItem(ScriptContext context, ChannelInfo item)
      {
         lock (SyncRoot)
         {
            cachedSettings = this.settings.Context.CreateBlankItem();
            cachedSettings.CopyFrom(item, false);
         }
      }
      
      /// <summary>
      /// Makes the next LoadSettings send GET instead of GETIFNEW.
      /// </summary>
      private static void ResetCache()
      {
         lock (SyncRoot)
         {
            cachedSettings = null;
         }
      }
      
      /// <summary>
      /// Sends GET when nothing is cached and GETIFNEW otherwise, passing the reporter so that a
      /// returned item can replace cachedSettings through AddItem. It then returns the cache, which
      /// stays null if no item was ever reported.
      /// </summary>
      private static ChannelInfo LoadSettings(ScriptContext context, IItemReporter reporter)
      {
         lock (SyncRoot)
         {
            ChannelInfo request = context.CreateBlankItem();
            request.WriteAttr("action", cachedSettings == null ? "GET" : "GETIFNEW");
            Invoke(context, AppSettingsOperation, request, reporter);
         }
         return cachedSettings;
      }
      
      private static void Invoke(ScriptContext context, string operation, ChannelInfo request, IItemReporter reporter)
      {
         context.Execute(operation, request, reporter, context.CreateBlankItem(), null);
      }
      /// <summary>
      /// A static lock shared by every SettingsItem, guarding cachedSettings.
      /// </summary>
      private static object SyncRoot = new object();
      private static ChannelInfo cachedSettings = null;
   }
   
   /// <summary>
   /// Turns a SOAP request body into attributes of the context's "_input" item.
   /// </summary>
   internal sealed class SoapInputHandler : IItemFactory
   {
		/// <summary>A replacement pattern expanded with a match's groups; the last two arguments are not used.</summary>
		internal static string ResolveResultText<T0, T1>(T0 match, T1 replacement, int key1, int key2) where T0 : class where T1 : class
		{
			// Both arguments are cast, so match must be a regex Match and replacement a string, or
			// an InvalidCastException is thrown.
			return ((System.Text.RegularExpressions.Match)(object)match).Result((string)(object)replacement);
		}

      private string FormatParseError(Exception error)
      {
         return "Failure parsing SOAP: " + error.ToString();
      }
      
      private void ParseSoap(string text, ChannelInfo input)
      {
         try
         {
            SoapParseHandler handler = new SoapParseHandler(input);
            XmlStreamParser parser = new XmlStreamParser(handler, new object());
            parser.SetValidate(false);
            parser.ParseText(text);
         }
         catch (Exception ex)
         {
            // Any parser or handler failure surfaces as "rsb:parse_soap_packet" with the full
            // exception text.
            throw new MelmeTro.RSBException("rsb:parse_soap_packet", FormatParseError(ex));
         }
      }
      
      public ChannelInfo ReadSoapInput(ScriptContext context, IFileInfoReader reader)
      {
         ChannelInfo input = context.GetOrCreateItem("_input");
         // The shared "_input" item is cleared first so values from an earlier request do not mix
         // in; "@soap" marks it as SOAP input.
         input.ClearAttr("*");
         input.WriteAttr("@soap", "@soap");
         try
         {
            // ReadBodyText runs before ParseSoap's own try block, so an IOException from reading
            // the body is reported under the separate "rsb:soap_input_check" code.
            this.ParseSoap(reader.ReadBodyText(), input);
         }
         catch (IOException ex)
         {
            throw new MelmeTro.RSBException("rsb:soap_input_check", FormatParseError(ex));
         }
         return input;
      }
      
      public SoapInputHandler()
      {
      }
      
      /// <summary>
      /// Gathers element text in a buffer, and on each ProcessEntry stores it as the next value of
      /// the element's name.
      /// </summary>
      private sealed class SoapParseHandler : IFolderWriter
      {
         private ChannelInfo item;
         /// <summary>
         /// Holds the current element's text; it is cleared at each element start and after each
         /// stored entry.
         /// </summary>
         private TextBuilder text = new TextBuilder(16);
         
         public SoapParseHandler(ChannelInfo input)
         {
            item = input;
         }
         
         public void OnStartDocument(string value)
         {
            // Appends incoming text to the current element's buffer.
            text.Append(value);
         }
         
         public void OnEndDocument(string value)
         {
         }
         
         public void ProcessEntry(string prefix, string name, string uri, bool isEmpty)
         {
            if (!RsbUtilities.IsNullOrEmpty(name))
            {
               try
               {
                  // Values are numbered from the current count, so a second "m:city" element
                  // writes "m:city#2".
                  int count = item.GetAttrCount(name);
                  item.WriteAttr(name + '#' + (count + 1), text.ToString());
                  // A prefixed name is also stored without its prefix, so "m:city" also yields
                  // "city#1" and callers can read it either way.
                  int colon = name.IndexOf(':');
                  if (colon != -1)
                  {
                     name = TextCodec.TailOfString(name, colon + 1);
                     count = item.GetAttrCount(name);
                     item.WriteAttr(name + '#' + (count + 1), text.ToString());
                  }
                  // Cleared so the next element does not inherit this text.
                  text.SetLength(0);
               }
               catch (Exception)
               {
               }
            }
         }
         
         public void OnComment(string value)
         {
         }
         
         public void NotifyRecordUpdated(int code, string value)
         {
         }
         
         public void OnAttributeList(string name, string[] values)
         {
         }
         
         public void OnEntityReference(string name)
         {
         }
         
         public void OnDoctype(string value)
         {
         }
         
         public void OnXmlDeclaration(string value)
         {
         }
         
         public void OnCData(string name, string value)
         {
         }
         
         /// <summary>
         /// Starting a new element drops any text gathered before it.
         /// </summary>
         public void OnStartElement(string prefix, string name, string uri, bool isEmpty)
         {
            text.SetLength(0);
         }
         
         public void OnEndElement(string name, string value)
         {
         }
      }
      internal sealed class SoapParseState
      {
         internal SnppPagerClient Payload;
         
         internal SoapParseState()
         {
         }
      }
   }
   
   /// <summary>
   /// Buffers reported items and any error, then in WriteEnd renders the whole SOAP envelope in one
   /// pass and flushes it; nothing is output before WriteEnd.
   /// </summary>
   internal sealed class SoapResponseWriter : IProgressHandler, IItemReporter
   {
      internal const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
      private TextBuilder output;
      private ObjectTable prefixes;
      /// <summary>
      /// Item whose "_opname" attribute names the operation when no help page is on the validity
      /// stack; it is taken from the context if unset.
      /// </summary>
      public ChannelInfo RootItem;
      /// <summary>
      /// Holds the collected items (Detail), the recorded error (Error) and the operation (Handler)
      /// that shapes each written item.
      /// </summary>
      private MelmeTro.help.mft.pg_op_excelclose_rst.ExcelCloseResult state;
      private void WriteResponseStart(string name)
      {
         output.Append('<').Append(name).Append(" xmlns='").Append("http://www.vendor.example/ns?BeldeVio/v2/anonymous/").Append("'>");
      }
      
      private void WriteEnvelopeStart(ScriptContext context)
      {
         output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
         output.Append("<soap:Envelope xmlns:soap='").Append("http://schemas.xmlsoap.org/soap/envelope/").Append("'>").Append("<soap:Body>");
      }
      
      private void WriteElementEnd(string name)
      {
         output.Append("</").Append(name).Append(">");
      }
      
      private void WriteEnvelopeEnd()
      {
         output.Append("</soap:Body></soap:Envelope>");
      }
      
      public void AddItem(ScriptContext context, ChannelInfo item)
      {
         // Items are kept in report order, and WriteEnd writes them in that order.
         state.Detail.Add(ChannelInfo.Copy(item, false));
      }
      
      public void WriteEnd(ScriptContext context)
      {
         WriteEnvelopeStart(context);
         // A recorded error replaces the whole response body with a fault, and the collected items
         // are not written.
         if (state.Error == null)
         {
            // The response element is named after the operation, e.g. "GetQuote" becomes
            // "GetQuoteResponse".
            string name = WsdlBuilder.GetOperationName() + "Response";
            this.WriteResponseStart(name);
            for (int i = 0; i < state.Detail.CountItems(); i++)
            {
               this.WriteItem((ChannelInfo)state.Detail.PeekAt(i));
            }
            WriteElementEnd(name);
         }
         else
         {
            WriteFault();
         }
         WriteEnvelopeEnd();
         // Output is sent only once the envelope is complete.
         Flush(context);
      }
      
      private void Flush(ScriptContext context)
      {
         try
         {
            byte[] data = DataCodec.EncodeDefaultAlt(output.ToString());
            // No bytes are written when the context has no configSource stream.
            InputStream stream = context.configSource;
            if (stream != null)
            {
               stream.Write(data);
               stream.Flush();
            }
         }
         catch (Exception ex)
         {
            // Any encoding or write failure becomes an RSBException with the underlying message
            // appended.
            throw new MelmeTro.RSBException("rsb:soap_repsonse", "Unable to write SOAP to the response.The write failed because of the following error." + ProtocolException.GetMessage(ex));
         }
      }
      
      public void WriteError(ScriptContext context, MelmeTro.RSBException error)
      {
         // Only recorded here; the fault itself is produced later in WriteEnd.
         this.state.Error = error;
      }
      
      private void WriteItem(ChannelInfo item)
      {
         output.Append("<Item>");
         UntypedList names = item.GetAttrNames("*");
         if (names.CountItems() > 0)
         {
            // Sorting gives the attributes a name-ordered output.
            names.Sort();
         }
         // All attributes are written generically when the operation declares no outputs, or
         // exactly one output whose domain matches "*". Otherwise only the declared outputs are
         // written, as named elements.
         bool allAttributes = state.Handler.Outputs == null || state.Handler.Outputs.CountItems() == 1 && TextHelper2.Matches(((ConnectionOptions)state.Handler.Outputs.PeekAt(0)).domain, "*", 207, 248);
         if (allAttributes)
         {
            for (int i = 0; i < names.CountItems(); i++)
            {
               output.Append("<Attr>").Append("<Name");
               string name = (string)names.PeekAt(i);
               int colon = name.IndexOf(':');
               // A prefixed name such as "dc:creator" declares its prefix on the Name element. The
               // namespace comes from the item's "dc" attribute, or from a fixed default when that
               // attribute is absent.
               if (colon > 0)
               {
                  string prefix = TextCodec.Substring(name, 0, colon);
                  string ns = item.GetAttrNull(prefix);
                  if (ns == null)
                  {
                     ns = "http://backend.userland.com/rss2";
                  }
                  output.Append(" xmlns:").Append(prefix).Append("='").Append(ns).Append("'");
               }
               output.Append(">").Append(name).Append("</Name>");
               // Values are 1-based, and each one becomes its own escaped Value element.
               for (int j = 1; j <= item.GetAttrCount(name); j++)
               {
                  string value = RsbUtilities.EscapeXml(item.GetAttrValue(name, j));
                  output.Append("<Value>").Append(value).Append("</Value>");
               }
               output.Append("</Attr>");
            }
         }
         else
         {
            for (int i = 0; i < state.Handler.Outputs.CountItems(); i++)
            {
               ConnectionOptions option = (ConnectionOptions)state.Handler.Outputs.PeekAt(i);
               // The element name is authRealm when set and domain otherwise; a trailing '#' is
               // removed, so "price#" becomes "price".
               string name = option.authRealm;
               if (!(name != null && name.Length != 0))
               {
                  name = option.domain;
               }
               if (name.EndsWith("#"))
               {
                  name = TextCodec.Substring(name, 0, name.Length - 1);
               }
               // The name passes through TransferEventsBase.EncodeValue before the attribute
               // lookup, while the element tag uses it unchanged.
               for (int j = 1; j <= item.GetAttrCount(TransferEventsBase.EncodeValue(name, 'Ȣ', 569)); j++)
               {
                  string value = RsbUtilities.EscapeXml(item.GetAttrValue(TransferEventsBase.EncodeValue(name, 'Ϡ', 1019), j));
                  output.Append("<").Append(name).Append(">").Append(value).Append("</").Append(name).Append(">");
               }
            }
         }
         output.Append("</Item>");
      }
      
      private void WriteFault()
      {
         // The fault code defaults to soap:Server and becomes soap:Client only when the error's
         // composed text matches "soap:Client" or "Client".
         string faultCode = "soap:Server";
         if (RsbUtilities.MatchesOrBothNull("soap:Client", ConnectionEventSink2.ComposeErrorText(state.Error, 831, 817)) || RsbUtilities.MatchesOrBothNull("Client", ConnectionEventSink2.ComposeErrorText(state.Error, 265, 263)))
         {
            faultCode = "soap:Client";
         }
         // The message and the full exception text are XML-escaped into faultstring and detail.
         output.Append("<soap:Fault>").Append("<faultcode>").Append(faultCode).Append("</faultcode>").Append("<faultstring>").Append(RsbUtilities.EscapeXml(ProtocolException.GetMessage(state.Error))).Append("</faultstring>").Append("<detail>").Append(RsbUtilities.EscapeXml(state.Error.ToString())).Append("</detail>").Append("</soap:Fault>");
      }
      
      /// <summary>
      /// Chooses the operation that shapes WriteItem output. It must run before WriteEnd, since the
      /// constructor leaves Handler null and WriteItem reads it.
      /// </summary>
      public void ReadExNonRssFlag(ScriptContext context)
      {
         if (RootItem == null)
         {
            RootItem = context.PeekBaseItem();
         }
         // A help page on top of the validity stack supplies the operation; otherwise it is looked
         // up by the root item's "_opname" attribute.
         if (context.Format.Validity.Depth() > 0)
         {
            HelpPageBase page = (HelpPageBase)context.Format.Validity.Peek();
            if (page != null)
            {
               this.state.Handler = page.GetOperation();
            }
         }
         else
         {
            string operationName = RootItem.ResolveAttribute("_opname", false);
            if (operationName != null)
            {
               this.state.Handler = (OperationInfo)context.Format.Operations.Get(operationName);
            }
         }
      }
      
      public SoapResponseWriter()
      {
         // Handler and RootItem start null and are filled by ReadExNonRssFlag.
         state = new MelmeTro.help.mft.pg_op_excelclose_rst.ExcelCloseResult();
         state.Detail = new UntypedList();
         output = new TextBuilder();
         state.Result = new NamespaceDeclaration();
         prefixes = new ObjectTable();
         state.Handler = null;
         RootItem = null;
      }
   }
   
   /// <summary>
   /// Item 0 of a saved list is metadata, stored as one row in "meta", and items from index 1 are
   /// rows in "data" or a named table. Namespace prefixes go to "namespace", tagged "meta" or
   /// "item" in its type column. On save, multi-valued attributes become columns "name#1" to
   /// "name#n".
   /// </summary>
   internal sealed class CacheSerializer
   {
      private const string ErrorCode = "rsb:cache";
      private const string MetaTable = "meta";
      private const string DataTable = "data";
      private const string NamespaceTable = "namespace";
      private const string MetaType = "meta";
      private const string ItemType = "item";
      private const string TypeColumn = "type";
      private const string PrefixColumn = "prefix";
      private const string NamespaceColumn = "xnamespace";
      /// <summary>
      /// Reads metadata into the context's top item when a meta table exists, then replays rows
      /// from the named table if it exists, else from the default data table. Failures are rethrown
      /// as "rsb:cache", and the finally block closes the database on every path.
      /// </summary>
      public static void LoadCache(ScriptContext context, string path, string table)
      {
         SqlDatabase db = null;
         try
         {
            try
            {
               db = DatabaseHelper.Open(path);
               DatabaseHelper.Initialize(db);
               if (DatabaseHelper.TableExists(db, MetaTable))
               {
                  ReadMeta(db, context);
               }
               if (table != null && table.Length > 0 && DatabaseHelper.TableExists(db, table))
               {
                  ReadData(db, context, table);
               }
               else
               {
                  if (DatabaseHelper.TableExists(db, DataTable))
                  {
                     ReadData(db, context, null);
                  }
               }
            }
            catch (Exception ex)
            {
               throw new MelmeTro.RSBException(ErrorCode, ExceptionMessageReader.GetExceptionMessage(ex, 126, 45));
            }
         }
         finally
         {
            DatabaseHelper.Close(db);
         }
      }
      
      public static void SaveCache(ScriptContext context, UntypedList items, string path, string table)
      {
         // Nothing is saved without a path and at least one item.
         if (path != null && path.Length > 0 && items != null && items.CountItems() >= 1)
         {
            SqlDatabase db = null;
            try
            {
               try
               {
                  db = DatabaseHelper.Open(path);
                  DatabaseHelper.Initialize(db);
                  // With a table name, only that table is replaced and no metadata or namespaces
                  // are written. Without one, all three default tables are dropped so that the
                  // save replaces the whole cache.
                  if (table != null && table.Length != 0)
                  {
                     DatabaseHelper.DropTable(db, table);
                     WriteItems(db, items, table);
                  }
                  else
                  {
                     DatabaseHelper.DropTable(db, MetaTable);
                     DatabaseHelper.DropTable(db, DataTable);
                     DatabaseHelper.DropTable(db, NamespaceTable);
                     // Item 0 is the metadata; WriteItems starts from item 1.
                     WriteMeta(db, (ChannelInfo)items.GetAt(0));
                     WriteItems(db, items, null);
                  }
               }
               catch (Exception ex)
               {
                  throw new MelmeTro.RSBException(ErrorCode, ExceptionMessageReader.GetExceptionMessage(ex, 521, 602));
               }
            }
            finally
            {
               DatabaseHelper.Close(db);
            }
         }
      }
      
      private static void ReadNamespaces(SqlDatabase db, ChannelInfo item, string type)
      {
         try
         {
            // The type is placed directly into the query text; callers pass only the MetaType or
            // ItemType constants.
            string query = DatabaseHelper.BuildSelect(NamespaceTable, "type= '" + type + "'");
            db.PrepareCommand(query);
            db.ExecuteQuery();
            // Each row is one prefix/namespace pair, and columns are matched by name, so their
            // order in the table does not matter.
            while (db.HasRows())
            {
               int count = db.FieldCount();
               string prefix = null;
               string ns = null;
               for (int i = 0; i < count; i++)
               {
                  if (TextHelper2.Matches(db.GetString(i), PrefixColumn, 743, 720))
                  {
                     prefix = db.GetText(i);
                  }
                  else
                  {
                     if (TextHelper2.Matches(db.GetString(i), NamespaceColumn, 982, 993))
                     {
                        ns = db.GetText(i);
                     }
                  }
               }
               // If a row has no matching column for a part, null is passed for that part.
               item.SetCustomAttribute(prefix, ns);
            }
         }
         catch (Exception ex)
         {
            throw new MelmeTro.RSBException(ErrorCode, ex.Message);
         }
      }
      
      /// <summary>
      /// One extra item from the context is reused for every row. The item namespaces are applied
      /// once, before the rows are read, as the database runs one statement at a time. Null
      /// fields are skipped. The item is cleared after each notification, so the next row does
      /// not inherit stale attributes.
      /// </summary>
      private static void ReadData(SqlDatabase db, ScriptContext context, string table)
      {
         try
         {
            // A null or empty table name falls back to the default data table.
            string query = DatabaseHelper.BuildSelect(table != null && table.Length > 0 ? table : DataTable, null);
            if (DatabaseHelper.TableExists(db, NamespaceTable))
            {
               ReadNamespaces(db, context.PeekExtraItem(), ItemType);
            }
            db.PrepareCommand(query);
            db.ExecuteQuery();
            while (db.HasRows())
            {
               ChannelInfo item = context.PeekExtraItem();
               int count = db.FieldCount();
               for (int i = 0; i < count; i++)
               {
                  string value = db.GetText(i);
                  if (value != null)
                  {
                     // Column names become attribute names, so an expanded column such as
                     // "category#2" is written back under that exact name.
                     item.WriteAttr(db.GetString(i), value);
                  }
               }
               context.NotifyService(item);
               try
               {
                  item.ClearAttr("*");
               }
               catch (MelmeTro.RSBException)
               {
               }
            }
         }
         catch (Exception ex)
         {
            throw new MelmeTro.RSBException(ErrorCode, ExceptionMessageReader.GetExceptionMessage(ex, 781, 862));
         }
      }
      
      private static void ReadMeta(SqlDatabase db, ScriptContext context)
      {
         // Metadata goes into the context's top item, and only the first row is read.
         ChannelInfo meta = context.PeekTopItem();
         try
         {
            if (DatabaseHelper.TableExists(db, NamespaceTable))
            {
               ReadNamespaces(db, meta, MetaType);
            }
            string query = DatabaseHelper.BuildSelect(MetaTable, null);
            db.PrepareCommand(query);
            db.ExecuteQuery();
            if (db.HasRows())
            {
               int count = db.FieldCount();
               for (int i = 0; i < count; i++)
               {
                  string value = db.GetText(i);
                  if (value != null)
                  {
                     meta.WriteAttr(db.GetString(i), value);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            throw new MelmeTro.RSBException(ErrorCode, ExceptionMessageReader.GetExceptionMessage(ex, 956, 1007));
         }
      }
      
      private static void WriteNamespaces(SqlDatabase db, ChannelInfo item, string type)
      {
         // Type, prefix and namespace columns, in the same order as the three parameters added for
         // each row.
         UntypedList columns = CreateNamespaceColumns();
         if (columns != null && columns.CountItems() > 0)
         {
            try
            {
               // The table is shared by metadata and item namespaces, so it is created once and
               // then appended to.
               if (!DatabaseHelper.TableExists(db, NamespaceTable))
               {
                  DatabaseHelper.CreateTable(db, columns, NamespaceTable);
               }
               string insert = DatabaseHelper.BuildInsert(NamespaceTable, columns);
               db.PrepareCommand(insert);
               // One row is inserted per declared prefix, read from the item's attribute table.
               ObjectTable prefixes = item.CreateAttributeTable() as ObjectTable;
               ListCursor cursor = (ListCursor)RsbUtilities.GetCurrentRecord(prefixes);
               while (cursor.HasNext())
               {
                  string prefix = (string)cursor.Next();
                  string ns = (string)prefixes.Get(prefix);
                  db.AddParameter(type);
                  db.AddParameter(prefix);
                  db.AddParameter(ns);
                  db.ExecuteNonQuery();
               }
            }
            catch (Exception ex)
            {
               throw new MelmeTro.RSBException(ErrorCode, ExceptionMessageReader.GetExceptionMessage(ex, 577, 530));
            }
         }
      }
      
      private static void WriteItems(SqlDatabase db, UntypedList items, string name)
      {
         // A null or empty name means the default data table.
         string table = name == null || name.Length == 0 ? DataTable : name;
         // At least two items are needed, since item 0 is metadata and rows start at index 1.
         if (items != null && items.CountItems() >= 2)
         {
            // The column set comes from the first row item only; attributes that appear only in
            // later items have no column and are not saved.
            ChannelInfo first = (ChannelInfo)items.GetAt(1);
            UntypedList columns = GetItemRows(first);
            if (columns != null && columns.CountItems() > 0)
            {
               try
               {
                  DatabaseHelper.CreateTable(db, columns, table);
                  // Item namespaces are saved only for the default table, taken from the first row
                  // item.
                  if (!(name != null && name.Length != 0))
                  {
                     WriteNamespaces(db, first, ItemType);
                  }
                  string insert = DatabaseHelper.BuildInsert(table, columns);
                  db.PrepareCommand(insert);
                  // The insert is prepared once and then run once per item with that item's
                  // parameters.
                  for (int i = 1; i < items.CountItems(); i++)
                  {
                     WriteRows(db, (ChannelInfo)items.GetAt(i), columns);
                     db.ExecuteNonQuery();
                  }
               }
               catch (Exception ex)
               {
                  throw new MelmeTro.RSBException(ErrorCode, ex.Message);
               }
            }
         }
      }
      
      private static void WriteMeta(SqlDatabase db, ChannelInfo meta)
      {
         UntypedList columns = GetItemRows(meta);
         if (columns != null && columns.CountItems() > 0)
         {
            // A cached-date attribute is written into the passed metadata item itself, and the
            // columns are collected again so it gets a column too.
            DateTime now = OpmlReader.GetTimestamp(506, 508);
            meta.WriteAttr("rsb:cached_date", MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue(ref now, "r", 164, 205));
            columns = GetItemRows(meta);
            try
            {
               DatabaseHelper.CreateTable(db, columns, MetaTable);
               WriteNamespaces(db, meta, MetaType);
               string insert = DatabaseHelper.BuildInsert(MetaTable, columns);
               db.PrepareCommand(insert);
               WriteRows(db, meta, columns);
               db.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
               throw new MelmeTro.RSBException(ErrorCode, ex.Message);
            }
         }
      }
      
      private static UntypedList CreateNamespaceColumns()
      {
         UntypedList columns = new UntypedList();
         columns.Add(CacheSerializer.TypeColumn);
         columns.Add(PrefixColumn);
         columns.Add(NamespaceColumn);
         return columns;
      }
      
      public static UntypedList GetItemRows(ChannelInfo item)
      {
         return CollectRows(item, true);
      }
      
      public static UntypedList CollectRows(ChannelInfo item, bool expand)
      {
         // With expand set, each name with more than one value is replaced in place by numbered
         // names: [title, cat (3 values), link] becomes [title, cat#1, cat#2, cat#3, link].
         UntypedList names = item.GetAttrNames(null);
         for (int i = 0; expand && i < names.CountItems(); i++)
         {
            try
            {
               string name = (string)names.PeekAt(i);
               int count = item.GetAttrCount(name);
               if (count > 1)
               {
                  names.RemoveIndex(i);
                  for (int j = 1; j <= count; j++)
                  {
                     names.InsertValue(name + "#" + j, i);
                     i++;
                  }
                  // After n inserts, i points past them; stepping back one lets the loop's i++
                  // land on the next original name.
                  i--;
               }
            }
            catch (Exception)
            {
            }
         }
         return names;
      }
      
      public static void WriteRows(SqlDatabase db, ChannelInfo item, UntypedList columns)
      {
         WriteJoinedRows(db, item, columns, ",");
      }
      
      public static void WriteJoinedRows(SqlDatabase db, ChannelInfo item, UntypedList columns, string separator)
      {
         for (int i = 0; i < columns.CountItems(); i++)
         {
            string name = (string)columns.GetAt(i);
            int count = item.GetAttrCount(name);
            // A column with one or no value uses GetAttributeValue. A column with several values
            // joins them with the separator, so "a" and "b" give "a,b" through WriteRows.
            object value = "";
            if (count <= 1)
            {
               value = item.GetAttributeValue(name);
            }
            else
            {
               for (int j = 0; j < count; j++)
               {
                  if (j > 0)
                  {
                     value = (string)value + separator;
                  }
                  value = (string)value + item.GetAttrValue(name, j + 1);
               }
            }
            // One parameter per column, in column order, matching the prepared insert.
            db.AddParameter(value as string);
         }
      }
      
      public CacheSerializer()
      {
      }
   }
}
