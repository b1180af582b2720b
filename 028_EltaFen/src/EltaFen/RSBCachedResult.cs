/*
 * Caches feed responses in a database file and replays them. SaveCacheFile takes a list whose
 * element 0 is metadata and whose later elements are items, and writes them to meta, data and
 * namespace tables. LoadCacheFile reads those tables back into FeedData objects taken from a
 * BusContext and passes each item to the responder. Any failure on the cache path is rethrown as
 * RSBException with the "rsb:cache" code and only the original message. The file also builds a
 * WSDL document for an operation from a series of fragment writers, and holds connection settings,
 * namespace declaration strings, directory and timestamp helpers, and key-gated certificate and
 * command helpers.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace EltaFen 
{
  /// <summary>
  /// Static read/write pair for one cache file: writes run meta, then namespaces, then rows, and
  /// reads run in the same table order, so a change to a table or column name must be made on both
  /// sides.
  /// </summary>
  internal sealed class ResponseCacheWriter 
  {
    /// <summary>
    /// Error code attached to every RSBException thrown from the cache methods.
    /// </summary>
    private const string ErrorCode = "rsb:cache";
    private const string MetaTable = "meta";
    private const string DataTable = "data";
    private const string NamespaceTable = "namespace";
    private const string MetaType = "meta";
    private const string ItemType = "item";
    private const string TypeColumn = "type";
    private const string PrefixColumn = "prefix";
    /// <summary>
    /// Column names are matched by exact, case-sensitive comparison when reading, so changing one
    /// here makes older cache files read their namespaces as null.
    /// </summary>
    private const string NamespaceColumn = "xnamespace";

    /// <summary>
    /// Reads from a table named by the caller when that name is non-empty and DatabaseHelper.k
    /// returns true for it; otherwise it falls back to the default data table, if present.
    /// </summary>
    public static void LoadCacheFile(BusContext context, string file, string table) 
    {
      Database db = null;
      try
      {
        db = (Database)DatabaseHelper.v(file);

        DatabaseHelper.i(db);
        
        // Metadata is read before the items, so the output object is filled before any item
        // reaches the responder.
        if (DatabaseHelper.k(db, MetaTable))
          ReadMeta(db, context);
        
        if (table != null && table.Length > 0 && DatabaseHelper.k(db, table))
          ReadItems(db, context, table);
        
        else if (DatabaseHelper.k(db, DataTable))
          ReadItems(db, context, null);
      }
      catch (Exception ex)
      {
        // Only the message is carried over; the original exception type and stack are not wrapped.
        throw new RSBException(ErrorCode, ex.Message);
      }
      finally
      {
        // Runs on every exit path, including when the open or the read throws.
        DatabaseHelper.Y(db);
      }
    }

    /// <summary>
    /// Element 0 of items is the metadata record and the rows start at element 1; a list of three
    /// therefore stores one meta row and two data rows.
    /// </summary>
    public static void SaveCacheFile(BusContext context, ObjectList items, string file, string table) 
    {
      // Empty file names and empty lists return without opening the file, so no cache file is
      // created for them.
      if (file == null || file.Length <= 0 || items == null || items.t() < 1)
        return;

      Database db = null;
      try
      {
        db = (Database)DatabaseHelper.v(file);
        DatabaseHelper.i(db);

        // With no table name, the meta, data and namespace tables are each passed to
        // DatabaseHelper.c and all three are rewritten. With a named table, only that table is
        // touched, and element 0 is neither written nor stored as metadata.
        if (table == null || table.Length == 0)
        {
          DatabaseHelper.c(db, MetaTable);
          DatabaseHelper.c(db, DataTable);
          DatabaseHelper.c(db, NamespaceTable);
          WriteMeta(db, (FeedData)items.v(0));
          WriteItems(db, items, null);
        }
        else
        {
          DatabaseHelper.c(db, table);
          WriteItems(db, items, table);
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
      finally
      {
        DatabaseHelper.Y(db);
      }
    }

    /// <summary>
    /// Applies prefix/namespace pairs from the namespace table, filtered by the type column, to the
    /// given feed.
    /// </summary>
    private static void ReadNamespaces(Database db, FeedData feed, string type) 
    {
      try
      {
        string query = (string)DatabaseHelper.Q(NamespaceTable, "type= '" + type + "'");
        db.s(query);
        db.G();
        while (db.X()) 
        {
          int count = db.s();
          string prefix = null, ns = null;

          // Each column is matched by name, not position; a row lacking either column passes null
          // for it to feed.yz.
          for (int i = 0; i < count; i++)
          {
            if (string.Equals(db.H(i), PrefixColumn))
              prefix = db.R(i) as string;
            else if (string.Equals(db.H(i), NamespaceColumn))
              ns = db.R(i) as string;
          }

          feed.yz(prefix, ns);
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    /// <summary>
    /// The namespace rows of type "item" are applied to one object taken from the context before
    /// any rows are read, and each row then takes its own object from PopScope.
    /// </summary>
    private static void ReadItems(Database db, BusContext context, string table) 
    {
      try
      {
        string query = (string)DatabaseHelper.Q((table != null && table.Length > 0) ? table : DataTable, null);
        if (DatabaseHelper.k(db, NamespaceTable))
          ReadNamespaces(db, (FeedData)context.PopScope(), ItemType);
        db.s(query);
        db.G();
        while (db.X())
        {
          FeedData item = (FeedData)context.PopScope();

          int count = db.s();
          for (int i = 0; i < count; i++)
          {
            // Non-string column values are skipped, so such a column never becomes an attribute on
            // the item.
            string value = db.R(i) as string;
            if (value != null)
              item.yO(db.H(i), value);
          }
          
          context.NotifyResponder(item);

          // An RSBException here is swallowed, so a failure on one item does not stop the
          // remaining rows from being replayed.
          try
          {
            item.qw("*");
          }
          catch (RSBException)
          {
          }
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    /// <summary>
    /// Only the first row of the meta table is read; any further rows are ignored.
    /// </summary>
    private static void ReadMeta(Database db, BusContext context) 
    {
      FeedData meta = (FeedData)context.PopOutput();

      try
      {
        if (DatabaseHelper.k(db, NamespaceTable))
          ReadNamespaces(db, meta, MetaType);
        
        string query = (string)DatabaseHelper.Q(MetaTable, null);
        db.s(query);
        db.G();

        if (db.X())
        {
          int count = db.s();

          for (int i = 0; i < count; i++)
          {
            string value = db.R(i) as string;
            if (value != null)
              meta.yO(db.H(i), value);
          }
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    /// <summary>
    /// Adds one row per namespace prefix of the feed, tagged with type ("meta" or "item") so that
    /// the read side can tell the two sets apart.
    /// </summary>
    private static void WriteNamespaces(Database db, FeedData feed, string type) 
    {
      ObjectList columns = CreateNamespaceColumns();
      if (columns == null || columns.t() == 0) return;
      try
      {
        // DatabaseHelper.u is called with the column list only when DatabaseHelper.k returns false
        // for the namespace table, because both the meta and item writers reach this point during
        // one save.
        if (!DatabaseHelper.k(db, NamespaceTable))
          DatabaseHelper.u(db, columns, NamespaceTable);
        
        string insert = (string)DatabaseHelper.u(NamespaceTable, columns);
        db.s(insert);

        ArgumentTable namespaces = (ArgumentTable)feed.qq();
        ListCursor cursor = (ListCursor)ValueConverter.Gm(namespaces);

        while (cursor.HasNext())
        {
          string prefix = (string)cursor.Next();
          string ns = (string)namespaces.X(prefix);
          // The three values are bound in the order given by CreateNamespaceColumns (type, prefix,
          // xnamespace), and this order must stay matched to it.
          db.f(type);
          db.f(prefix);
          db.f(ns);
          db.v();
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    /// <summary>
    /// Column names come from the first item only, so attributes that appear only in later items
    /// are not stored, and later items that lack a column get that column's value as returned by
    /// feed.o.
    /// </summary>
    private static void WriteItems(Database db, ObjectList items, string table) 
    {
      string tableName = (table == null || table.Length == 0) ? DataTable : table;

      // Fewer than two elements means no item rows, because element 0 is the metadata.
      if (items == null || items.t() < 2) return;

      FeedData first = (FeedData)items.v(1);
      ObjectList columns = ListAttributeNames(first);
      if (columns == null || columns.t() == 0) return;
      
      try
      {
        DatabaseHelper.u(db, columns, tableName);
        // Namespaces are saved only for the default data table, matching SaveCacheFile, which
        // passes the namespace table to DatabaseHelper.c only in that case.
        if (table == null || table.Length == 0)
          WriteNamespaces(db, first, ItemType);
        
        string insert = (string)DatabaseHelper.u(tableName, columns);
        db.s(insert);

        // The loop starts at 1 to skip the metadata element.
        for (int i = 1; i < items.t(); i++)
        {
          WriteAttributes(db, (FeedData)items.v(i), columns);
          db.v();
        }
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    private static void WriteMeta(Database db, FeedData meta) 
    {
      ObjectList columns = ListAttributeNames(meta);
      // When the column list is empty, the method returns before the cached date is added, so no
      // meta row is written at all.
      if (columns == null || columns.t() == 0) return;

      // The timestamp is written in the "r" (RFC 1123) pattern and added as an attribute on the
      // meta feed object itself.
      DateTime now = DateTime.Now;
      meta.yO("rsb:cached_date", now.ToString("r"));
      // The names are listed again so that the column just added is part of the table and the
      // insert.
      columns = ListAttributeNames(meta);

      try 
      {
        DatabaseHelper.u(db, columns, MetaTable);
        WriteNamespaces(db, meta, MetaType);

        string insert = (string)DatabaseHelper.u(MetaTable, columns);
        db.s(insert);
        WriteAttributes(db, meta, columns);
        db.v();
      }
      catch (Exception ex)
      {
        throw new RSBException(ErrorCode, ex.Message);
      }
    }

    /// <summary>
    /// The order type, prefix, xnamespace fixes the bind order in WriteNamespaces.
    /// </summary>
    private static ObjectList CreateNamespaceColumns()
    {
      ObjectList columns = new ObjectList();
      columns.Add(TypeColumn);
      columns.Add(PrefixColumn);
      columns.Add(NamespaceColumn);

      return columns;
    }

    public static ObjectList ListAttributeNames(FeedData feed) 
    {
      return ExpandDuplicateKeys(feed, true);
    }

    /// <summary>
    /// When expand is false the loop does not run and the list from feed.a(null) is returned as is.
    /// </summary>
    public static ObjectList ExpandDuplicateKeys(FeedData feed, bool expand) 
    {
      ObjectList names = (ObjectList)feed.a(null);

      for (int i = 0; i < names.t() && expand; i++) 
      {
        try 
        {
          string name = (string)names.G(i);
          int count = feed.E(name);

          // For a name whose E count exceeds 1, names.s(i) is called, then names.u is given name#1
          // through name#count at indexes i, i+1 and so on. For count 2 on "b", the values passed
          // are "b#1" at i and "b#2" at i+1.
          if (count > 1) 
          {
            names.s(i);

            for (int n = 1; n <= count; n++)
            {
              names.u(name + "#" + n, i);
              i++;
            }

            // Steps back one so the loop's own increment lands just past the last numbered name.
            i--;
          }
        }
        catch (Exception) 
        {
        }
      }

      return names;
    }

    /// <summary>
    /// Binds one value for each column in column order, joining repeated values with a comma.
    /// </summary>
    public static void WriteAttributes(Database db, FeedData feed, ObjectList columns) 
    {
      WriteJoinedValues(db, feed, columns, ",");
    }

    public static void WriteJoinedValues(Database db, FeedData feed, ObjectList columns, string separator) 
    {
      for (int i = 0; i < columns.t(); i++) 
      {
        string name = (string)columns.v(i);
        int count = feed.E(name);
        string value = "";

        // When E returns 0 or 1, feed.o(name) supplies the single value.
        if (count <= 1)
          value = feed.o(name);

        else 
        {
          // When E returns more than 1, the values at positions 1 through count are joined; three
          // values v1, v2, v3 with "," give "v1,v2,v3".
          for (int n = 0; n < count; n++) 
          {
            if (n > 0)
              value = value + separator;

            value = value + feed.E(name, n + 1);
          }
        }
        
        db.f(value);
      }
    }

    public ResponseCacheWriter() {}

    /// <summary>
    /// Returns the certificate's serial number only when key1 XOR key2 equals 116, and null
    /// otherwise.
    /// </summary>
    internal static string GetCertificateSerialNumber<T0>(T0 certificate, int key1, int key2) where T0 : X509Certificate2
    {
      if ((key2 ^ key1) - 116 == 0)
        return certificate.SerialNumber;
      return null;
    }

    /// <summary>
    /// Converts value with Convert.ToInt16 only when key XOR fallback equals 83, and otherwise
    /// returns fallback unchanged.
    /// </summary>
    internal static short ConvertToShort<T0>(T0 value, char key, short fallback)
    {
      if ((key ^ fallback) - 83 == 0)
        return Convert.ToInt16((object)value);
      return fallback;
    }

    internal sealed class CacheEntry 
    {
      internal bool IsDirty;
      internal string Key;
      internal byte[] Payload;
      internal int Length;

      internal CacheEntry() {}
    }
  }

  /// <summary>
  /// Assembles a WSDL document as a string: definitions, types with an inline schema,
  /// request/response messages, port type, document/literal SOAP binding, and a service element.
  /// </summary>
  internal sealed class WsdlBuilder 
  {
    internal const string SoapRequestName="soapReq", SoapResponseName="soapResp", SoapHttpTransportUri="http://schemas.xmlsoap.org/soap/http", WsdlSoapUri="http://schemas.xmlsoap.org/wsdl/soap/", TargetNamespacePrefix="tns", WsdlUri="http://schemas.xmlsoap.org/wsdl/", XmlSchemaUri="http://www.w3.org/2001/XMLSchema", ServiceNamespaceUri="http://www.melmetro.com/ns?BeldeVio/v2/anonymous/";
   
    /// <summary>
    /// Takes the last path of the channel URI and cuts it at its first dot. A name whose first dot
    /// is at index 0 is kept whole. "RSBCall" is returned when SessionHost.W() is null or any step
    /// throws.
    /// </summary>
    internal static string ResolveServiceName()
    {
      if (SessionHost.W() != null)
      {
        object channel = SessionHost.W().qD();

        try
        {
          UriInfo uri = new UriInfo(((Channel)channel).qF());
          string name = (string)ValueConverter.bx(uri.AbsolutePath());
          int dot = name.IndexOf('.');
          if (dot > 0) name = ByteConverter.SubstringRange(name, 0, dot);
          return name;
        }
        catch (Exception)
        {
        }
      }

      return "RSBCall";
    }

    /// <summary>
    /// The request element is named after the service name, and the response element adds
    /// "Response" to it, so both messages and the schema refer to the same two names.
    /// </summary>
    public string BuildWsdl(OperationInfo operation, FeedData sample) 
    {
      string url = GetServerUrl(),
             ns = ServiceNamespaceUri,
             name = ResolveServiceName();
      string responseName = name + "Response";

      TextBuffer buffer = new TextBuffer();

      buffer.Append("<definitions name='MelmeTro' ")
       .Append("targetNamespace='")
       .Append(ns)
       .Append("' ")
       .Append("xmlns='")
       .Append(ns)
       .Append("' ")
       .Append("xmlns:soap='")
       .Append(WsdlSoapUri)
       .Append("' ")
       .Append("xmlns:wsdl='")
       .Append(WsdlUri)
       .Append("'>\r\n");

      buffer.Append("<types>\r\n");
      WriteSchema(buffer, name, responseName, operation.Inputs, operation.Outputs, sample);

      buffer.Append("</types>\r\n");

      WriteMessage(buffer, SoapRequestName, "tns:" + name);
      WriteMessage(buffer, SoapResponseName, "tns:" + responseName);
      WritePortType(buffer, name, SoapRequestName, SoapResponseName);
      WriteBinding(buffer, name);

      // The SOAP address is the server URL followed by the "?@soap=" query.
      WriteService(buffer, name, operation.Title, url + "?@soap=");
      buffer.Append("</definitions>");

      return buffer.ToString();
    }
   
    private string GetServerUrl()
    {
      return (string)ValueConverter.n();
    }

    private bool HasMultipleItems(FeedData sample)
    {
      return sample.a("*").t() > 1;
    }

    private void WriteBinding(TextBuffer buffer, string name) {
      buffer.Append("<binding name='"+name+"Binding' ")
       .Append("type='"+TargetNamespacePrefix+":"+name+"PortType'>\r\n")
       .Append("<soap:binding transport='"+SoapHttpTransportUri+"'/>\r\n")
       .Append("<operation name='"+name+"'>\r\n")
       .Append("<soap:operation style='document' soapAction='"+ServiceNamespaceUri+"#"+name+"'/>\r\n")
       .Append("<input>")
       .Append("<soap:body use='literal'/>")
       .Append("</input>\r\n")
       .Append("<output>")
       .Append("<soap:body use='literal'/>")
       .Append("</output>\r\n")
       .Append("</operation>\r\n")
       .Append("</binding>\r\n");
    }

    private void WriteMessage(TextBuffer buffer, string name, string element) {
      buffer.Append("<message name='"+name+"'>\r\n")
       .Append("<part name='parameters' element='"+element+"'/>\r\n")
       .Append("</message>\r\n");
    }

    private void WritePortType(TextBuffer buffer, string name, string input, string output) {
      buffer.Append("<portType name='"+name+"PortType'>\r\n")
       .Append("<operation name='"+name+"'>\r\n")
       .Append("<input message='"+TargetNamespacePrefix+":"+input+"'/>\r\n")
       .Append("<output message='"+TargetNamespacePrefix+":"+output+"'/>\r\n")
       .Append("</operation>\r\n")
       .Append("</portType>\r\n");
    }

    /// <summary>
    /// Writes the item type, the request element and the response type; the items take a generic
    /// name/value shape when any output is "*".
    /// </summary>
    private void WriteSchema(TextBuffer buffer, string operationName, string responseName, ObjectList inputs, ObjectList outputs, FeedData sample) {
      bool skipMissing = HasMultipleItems(sample);

      buffer.Append("<schema targetNamespace='"+ServiceNamespaceUri+"' ")
       .Append("xmlns='"+XmlSchemaUri+"' ")
       .Append("elementFormDefault='qualified'>\r\n");

      // A single output named "*" switches the whole response to the generic RSBAttr/RSBItem
      // types, and the per-field item type is not written.
      bool anyAttribute=false;
      for (int i=0; i<outputs.t(); i++)
      {
        FilterOptions option=(FilterOptions)outputs.G(i);
        if (string.Equals(option.Separator, "*"))
        {
          anyAttribute=true;
          break;
        }
      }

      if (anyAttribute)
      {
        buffer.Append("<complexType name='RSBAttr'>\r\n")
         .Append("<sequence>\r\n")
         .Append("<element name='Name' type='string' />\r\n")
         .Append("<element name='Value' type='string' minOccurs='0' maxOccurs='unbounded' />\r\n")
         .Append("</sequence>\r\n")
         .Append("</complexType>\r\n")
         .Append("<complexType name='RSBItem'>\r\n")
         .Append("<sequence>\r\n")
         .Append("<element name='Attr' type='tns:RSBAttr' minOccurs='0' maxOccurs='unbounded' />\r\n")
         .Append("</sequence>\r\n")
         .Append("</complexType>\r\n");
      }
      else
      {
        buffer.Append("<complexType name='"+responseName+"Item'>\r\n")
         .Append("<sequence>\r\n");

        for (int i=0; i<outputs.t(); i++)
        {
          FilterOptions option=(FilterOptions)outputs.G(i);
          string name=option.Separator;
          int count=0;
          try
          {
            count=sample.E(name);
          }
          catch (Exception)
          {
          }

          // When the sample holds several items, fields with no value in the sample are left out;
          // a failing E call leaves count at 0, so that field is also skipped.
          if (skipMissing && count<=0) continue;

          string maxOccurs="1";
          // A '#' after the first character marks a repeated field. The last character is dropped,
          // so "tag#" becomes "tag" with maxOccurs unbounded.
          if (name.IndexOf('#') > 0)
          {
            name=ByteConverter.SubstringRange(name, 0, name.Length-1);
            maxOccurs="unbounded";
          }

          buffer.Append("<element name='"+name+"' type='"+GetSchemaType(option)+"' minOccurs='0' maxOccurs='"+maxOccurs+"' />\r\n");
        }

        buffer.Append("</sequence>\r\n")
         .Append("</complexType>\r\n");
      }

      buffer.Append("<element name='"+operationName+"'>\r\n")
       .Append("<complexType><sequence>\r\n");

      for (int i=0; i<inputs.t(); i++)
      {
        FilterOptions option=(FilterOptions)inputs.G(i);
        string name=option.Separator;
        int count=0;
        try
        {
          count=sample.E(name);
        }
        catch (Exception)
        {
        }

        // The same skip and '#' rules as for outputs apply to input fields.
        if (skipMissing && count<=0) continue;

        string maxOccurs="1";
        if (name.IndexOf('#') > 0)
        {
          name=ByteConverter.SubstringRange(name, 0, name.Length-1);
          maxOccurs="unbounded";
        }

        buffer.Append("<element name='"+name+"' type='"+GetSchemaType(option)+"' minOccurs='0' maxOccurs='"+maxOccurs+"' />\r\n");
      }

      buffer.Append("</sequence></complexType>\r\n")
       .Append("</element>\r\n");

      // The response holds any number of Item elements of whichever item type was written above.
      buffer.Append("<complexType name='"+responseName+"'><sequence>\r\n");
      if (anyAttribute)
      {buffer.Append("<element name='Item' type='tns:RSBItem' minOccurs='0' maxOccurs='unbounded'/>");
      }
      else
      {buffer.Append("<element name='Item' type='tns:"+responseName+"Item' minOccurs='0' maxOccurs='unbounded'/>");
      }
      buffer.Append("</sequence></complexType>\r\n")
       .Append("<element name='"+responseName+"' type='tns:"+responseName+"' />\r\n")
       .Append("</schema>\r\n");
    }

    private void WriteService(TextBuffer buffer, string name, string documentation, string location) {
      buffer.Append("<service name='"+name+"Service'>\r\n")
       .Append("<documentation>"+documentation+"</documentation>\r\n")
       .Append("<port name='"+name+"Port' binding='"+TargetNamespacePrefix+":"+name+"Binding'>\r\n")
       .Append("<soap:address location='"+location+"'/>\r\n")
       .Append("</port>\r\n")
       .Append("</service>\r\n");
    }

    /// <summary>
    /// Falls back to "string" when ValueConverter.b is true for the header; otherwise the header
    /// text is used as the XSD type unchanged.
    /// </summary>
    private string GetSchemaType(FilterOptions option) {
      if (ValueConverter.b(option.Header))
        return "string";

      return option.Header;
    }

    public WsdlBuilder() {}
  }

  /// <summary>
  /// Plain holder of connection options; MaxAttempts starts at -1 and TimeoutSeconds at 60, and
  /// every other field starts null.
  /// </summary>
  public class ConnectionSettings2 
  { 
    public int MaxAttempts = -1;
    public string Server = null;
    public string Database = null;
    public string Username = null;
    public string Password = null;
    public string Domain = null;
    public string Schema = null;
    public int TimeoutSeconds = 60;
    public string Table = null;
    public string Query = null;
    public string Filter = null;
    public string SortOrder = null;
    public string Header = null;
    public string Folder = null;
    public string Alias = null;
    public string ExtraOptions = null;

    public ConnectionSettings2() {}

    /// <summary>
    /// Static, non-readonly level values 0, 1 and 2, so any code can reassign them.
    /// </summary>
    public static int LevelNone=0, LevelBasic=1, LevelFull=2;
  }

  internal sealed class ServiceCatalog 
  {
		/// <summary>
		/// Errors while checking or creating the directory are written to the console and not
		/// rethrown.
		/// </summary>
		internal static void EnsureDirectory(string path)
		{
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

    /// <summary>
    /// True only when the .info file was written after the matching .dll, or after the .exe when no
    /// .dll exists. Returns false when neither binary exists or when any call throws.
    /// </summary>
    internal static bool IsAssemblyOutdated(string infoFolder, string binaryFolder, string name) 
    {
      try
      {
        DateTime infoTime=File.GetLastWriteTime(Path.Combine(infoFolder, name+".info"));
        DateTime binaryTime=new DateTime();
        if (File.Exists(Path.Combine(binaryFolder, name+".dll")))
          binaryTime=File.GetLastWriteTime(Path.Combine(binaryFolder, name+".dll"));
        else if (File.Exists(Path.Combine(binaryFolder, name+".exe")))
          binaryTime=File.GetLastWriteTime(Path.Combine(binaryFolder, name + ".exe"));
        else return false;
        // A missing .info file gives a fixed early timestamp from File.GetLastWriteTime instead of
        // an exception, so it compares as older and the result is false.
        if (infoTime.CompareTo(binaryTime)>0)
          return true;
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Returns null when BuildInfoXml yields anything other than a string.
    /// </summary>
    internal static string GetRequestUrl(OperationInfo operation) {
      object info = operation.BuildInfoXml();
      return info as string;
    }

    public ServiceCatalog() {}

    /// <summary>
    /// Prefix declarations and the file names for the operation and evaluation lists.
    /// </summary>
    internal static string RfcNamespaceDeclaration="<ns prefix='rfc' name=http://www.melmetro.com/ns?rfc1123/>", 
                          RsbNamespaceDeclaration="<ns prefix='rsb' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>",
                          InfoNamespaceDeclaration="<ns prefix='info' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>",
                          FileNamespaceDeclaration="<ns prefix='file' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>",
                          FeedNamespaceDeclaration="<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>",
                          DateFormatterDeclaration="<ns prefix='date' name='http://www.melmetro.com/formatters/date' />", 
                          HtmlFormatterDeclaration="<ns prefix='html' name='http://www.melmetro.com/formatters/html' />", 
                          MiscFormatterDeclaration="<ns prefix='misc' name='http://www.melmetro.com/formatters/misc' />", 
                          MathFormatterDeclaration="<ns prefix='math' name='http://www.melmetro.com/formatters/math' />",
                          FormatFormatterDeclaration="<ns prefix='format' name='http://www.melmetro.com/formatters/format' />",
                          StringFormatterDeclaration="<ns prefix='string' name='http://www.melmetro.com/formatters/string' />", 
                          OpListFileName="oplist.xml", EvalListFileName="evallist.xml";
  }

  internal sealed class CertificateHelper2 
  {
    public string Title="", Subject="", Issuer="", Thumbprint="", StoreName="";

    public CertificateHelper2() {}

    /// <summary>
    /// Calls GetChain and GetCertContext on the handle, then returns a duplicated certificate
    /// context for it.
    /// </summary>
    internal static nint ResolveCertificateHandle(nint certificate, int key1, short key2)
    {
      CertMgrLib.GetChain(certificate);
      CertMgrLib.GetCertContext(certificate);
      return WinSSL.CertDuplicateCertificateContext(certificate);
    }

    /// <summary>
    /// Prepares the command only when key1 XOR key2 equals 72; otherwise the command is left
    /// untouched.
    /// </summary>
    internal static void PrepareCommand<T0>(T0 command, int key1, int key2) where T0 : DbCommand
    {
      if ((key2 ^ key1) - 72 == 0)
        command.Prepare();
    }
  }
}
