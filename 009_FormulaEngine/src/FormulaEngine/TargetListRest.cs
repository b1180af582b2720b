/*
 * Stores feed output in an SQLite file and reads it back, and builds a WSDL description of the
 * current request as a SOAP service. SqliteCacheStore treats item 0 of a list as the feed's meta
 * item and the rest as rows. StoreCache writes the meta item to the meta table and the rest to the
 * data table, or to a named table while leaving meta alone; namespace prefixes go in a separate
 * table. LoadCache reverses this: it sets meta attributes on the context's current item and
 * dispatches one output item per row, and attributes with several values are widened into columns
 * suffixed #1, #2 and so on. WsdlBuilder builds WSDL text from the request path's file name and an
 * operation's input attributes.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Principal;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class SqliteCacheStore
	{
		public SqliteCacheStore()
		{
		}

		/// <summary>
		/// Error code given to every RSBException raised by this class, whatever the underlying
		/// failure.
		/// </summary>
		private static String ErrorCode = "rsb:cache";
		private static String MetaTableName = "meta";
		private static String DataTableName = "data";
		private static String NamespaceTableName = "namespace";
		/// <summary>
		/// Type values stored with each namespace row, so that meta and item prefixes can share one
		/// table.
		/// </summary>
		private static String MetaType = "meta";
		private static String ItemType = "item";
		private static String TypeColumn = "type";
		private static String PrefixColumn = "prefix";
		private static String UriColumn = "xnamespace";

		/// <summary>
		/// Opens the file, loads meta if its table exists, then loads rows from the named table or
		/// the default data table; the database is closed in finally whether or not loading
		/// succeeds.
		/// </summary>
		static public void LoadCache(FeedContext context, String fileName, String tableName)
		{
			MelmeTro.oputils.sqlite.SqliteDatabase db = null;
			try
			{
				db = SqlHelper.OpenDatabase(fileName);

				SqlHelper.ApplyPragmas(db);

				bool exists = SqlHelper.TableExists(db, MetaTableName);
				if (exists)
				{
					LoadMeta(db, context);
				}

				// A named table is read only if it exists. Otherwise the default data table is
				// read, and if neither exists, only the meta attributes are loaded.
				exists = (tableName != null && tableName.Length > 0 && SqlHelper.TableExists(db, tableName));
				if (exists)
				{
					LoadItems(db, context, tableName);
				}
				else if (SqlHelper.TableExists(db, DataTableName))
				{
					LoadItems(db, context, null);
				}
			}
			catch (Exception ex)
			{
				// Every failure surfaces as an RSBException with the cache error code and the
				// original message.
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
			finally
			{
				SqlHelper.SafeClose(db);
			}
		}

		static public void StoreCache(FeedContext context, ObjectList3 items, String fileName, String tableName)
		{
			// Nothing is opened at all when there is no file name or no items.
			bool empty = 
			(fileName == null || 
				fileName.Length <= 0 || 
				items == null || 
				items.CountItems() < 1);
			if (empty)
			{
				return;
			}

			MelmeTro.oputils.sqlite.SqliteDatabase db = null;
			try
			{
				db = SqlHelper.OpenDatabase(fileName);
				SqlHelper.ApplyPragmas(db);

				// Without a table name the whole cache is rewritten. The three default tables are
				// dropped, then item 0 becomes the meta row and the remaining items become data
				// rows.
				empty = (tableName == null || tableName.Length == 0);
				if (empty)
				{
					SqlHelper.DropTable(db, MetaTableName);
					SqlHelper.DropTable(db, DataTableName);
					SqlHelper.DropTable(db, NamespaceTableName);

					StoreMeta(db, (AttributeItem) items.GetObject(0));

					StoreItems(db, items, null);

					return;
				}

				// With a table name, only that table is replaced, from items 1 onward; the meta
				// and namespace tables keep their earlier contents.
				SqlHelper.DropTable(db, tableName);
				StoreItems(db, items, tableName);
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
			finally
			{
				SqlHelper.SafeClose(db);
			}
		}

		static private void LoadNamespaces(MelmeTro.oputils.sqlite.SqliteDatabase db, AttributeItem item, 
		String type)
		{
			try
			{
				// The type value picks out either meta or item prefixes from the shared namespace
				// table.
				String sql = SqlHelper.BuildSelect(NamespaceTableName, TypeColumn + "= '" + type + "'");
				db.PrepareStatement(sql);

				db.ExecuteReader();

				while (db.Next())
				{
					int columnCount = db.GetColumnCount();

					String prefix = null;
					String uri = null;

					// Columns are matched by name, so column order in the table does not matter; a
					// row missing one of them passes null for it to AddNamespace.
					for (int i = 0; i < columnCount; i++)
					{
						if (db.GetColumnName(i).Equals(PrefixColumn))
						{
							prefix = db.GetString(i);
						}
						else if (db.GetColumnName(i).Equals(UriColumn))
						{
							uri = db.GetString(i);
						}
					}

					item.AddNamespace(prefix, uri);
				}
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		static private void LoadItems(MelmeTro.oputils.sqlite.SqliteDatabase db, FeedContext context, 
			String tableName)
		{
			try
			{
				String sql = SqlHelper.BuildSelect((tableName != null && 
					tableName.Length > 0) ? tableName : DataTableName, null);

				// LoadNamespaces prepares and runs its own statement on the same database, so it
				// finishes before the row statement is prepared.
				if (SqlHelper.TableExists(db, NamespaceTableName))
				{
					LoadNamespaces(db, context.CurrentOutput(), ItemType);
				}

				db.PrepareStatement(sql);

				db.ExecuteReader();

				while (db.Next())
				{
					// The same output item is reused for every row. It is filled, dispatched and
					// then cleared of all attributes, so the next row starts empty; a failure
					// while clearing is ignored.
					AttributeItem item = context.CurrentOutput();

					int columnCount = db.GetColumnCount();
					for (int i = 0; i < columnCount; i++)
					{
						String value = db.GetString(i);
						// Null column values set no attribute, so the handler never sees them.
						if (value != null)
						{
							item.SetAttr(db.GetColumnName(i), value);
						}
					}

					context.DispatchToHandler(item);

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
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		static private void LoadMeta(MelmeTro.oputils.sqlite.SqliteDatabase db, FeedContext context)
		{
			// Meta attributes go onto the context's current item, while rows go onto the output
			// item.
			AttributeItem item = context.CurrentItem();

			try
			{
				if (SqlHelper.TableExists(db, NamespaceTableName))
				{
					LoadNamespaces(db, item, MetaType);
				}

				String sql = SqlHelper.BuildSelect(MetaTableName, null);
				db.PrepareStatement(sql);

				db.ExecuteReader();

				// Only the first row of the meta table is read; any further rows are ignored.
				if (db.Next())
				{
					int columnCount = db.GetColumnCount();
					for (int i = 0; i < columnCount; i++)
					{
						String value = db.GetString(i);

						if (value != null)
						{
							item.SetAttr(db.GetColumnName(i), value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		static private void StoreNamespaces(MelmeTro.oputils.sqlite.SqliteDatabase db, AttributeItem item, String type)
		{
			ObjectList3 columns = GetNamespaceColumns();
			if (columns == null || columns.CountItems() <= 0)
			{
				return;
			}

			try
			{
				// The namespace table is created once and shared by meta and item prefixes,
				// whereas data tables are dropped and recreated on each store.
				if (!SqlHelper.TableExists(db, NamespaceTableName))
				{
					SqlHelper.CreateTable(db, columns, NamespaceTableName);
				}

				String sql = SqlHelper.BuildInsert(NamespaceTableName, columns);

				db.PrepareStatement(sql);

				ObjectTable map = item.GetNamespaceMap();
				ArrayListCursor keys = map.KeyList();

				// IsAtEnd returns true while keys remain, so this runs once per prefix, binding
				// type, prefix and URI in the column order from GetNamespaceColumns.
				while (keys.IsAtEnd())
				{
					String prefix = (String)keys.NextItem();                   
					String uri = (String) map.Lookup(prefix);

					db.AddParameter(type); 
					db.AddParameter(prefix);
					db.AddParameter(uri); 

					db.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		/// <summary>
		/// Writes items 1 onward as rows, using columns taken from the expanded attribute names of
		/// item 1.
		/// </summary>
		static private void StoreItems(MelmeTro.oputils.sqlite.SqliteDatabase db, ObjectList3 items, String tableName)
		{
			String table = ((tableName == null) || (tableName.Length == 0)) ? DataTableName : tableName;

			// Item 0 is the meta item, so fewer than two items means there are no data rows to
			// write.
			if (items == null || items.CountItems() < 2)
			{
				return;
			}

			// Later items are written against item 1's columns, so any attribute that item 1 lacks
			// is not stored for them.
			AttributeItem first = (AttributeItem) items.GetObject(1);
			ObjectList3 columns = GetExpandedNames(first);
			if (columns == null || columns.CountItems() <= 0)
			{
				return;
			}

			try
			{
				SqlHelper.CreateTable(db, columns, table);

				if (tableName == null || tableName.Length == 0)
				{
					// Item namespaces are stored only for the default data table, and they are
					// taken from item 1.
					StoreNamespaces(db, first, ItemType);
				}

				String sql = SqlHelper.BuildInsert(table, columns);
				db.PrepareStatement(sql);

				for (int i = 1; i < items.CountItems(); i++)
				{
					AddRowValues(db, (AttributeItem) items.GetObject(i), columns);
					db.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		static private void StoreMeta(MelmeTro.oputils.sqlite.SqliteDatabase db, AttributeItem item)
		{
			ObjectList3 columns = GetExpandedNames(item);
			if (columns == null || columns.CountItems() <= 0)
			{
				return;
			}

			// The cache timestamp is added in RFC 1123 form ("r"), and the names are computed
			// again so the new column is included; the first call only decides whether there is
			// anything to store.
			item.SetAttr("rsb:cached_date", System.DateTime.UtcNow.ToString("r"));
			columns = GetExpandedNames(item);
			try
			{
				SqlHelper.CreateTable(db, columns, MetaTableName);
				StoreNamespaces(db, item, MetaType);

				String sql = SqlHelper.BuildInsert(MetaTableName, columns);

				db.PrepareStatement(sql);
				AddRowValues(db, item, columns);
				db.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException(ErrorCode, ex.Message);
			}
		}

		static private ObjectList3 GetNamespaceColumns()
		{
			ObjectList3 columns = new ObjectList3();

			columns.Add(TypeColumn);
			columns.Add(PrefixColumn);
			columns.Add(UriColumn);

			return columns;
		}

		static public ObjectList3 GetExpandedNames(AttributeItem item)
		{
			ObjectList3 names = ExpandDuplicateNames(item, true);

			return names;
		}

		static public ObjectList3 ExpandDuplicateNames(AttributeItem item, bool expand)
		{
			ObjectList3 names = item.SelectValues(null);

			// Each name with several values is replaced in place by name#1 to name#count. For
			// example, [a, b] where a has two values becomes [a#1, a#2, b]. At i=0, a is removed,
			// then a#1 and a#2 are inserted at 0 and 1 with i moving to 2. After that, i-- and the
			// loop's i++ leave i at 2, so b is checked next and the new names are not checked
			// again. A failure on one name leaves it unchanged, and with expand false the list is
			// returned as SelectValues gave it.
			for (int i = 0; i < names.CountItems() && expand; i++)
			{
				try
				{
					String name = (String) names.GetItem(i);
					int count = item.CountValues(name);

					if (count > 1)
					{
						names.RemoveAtIndex(i);

						for (int n = 1; n <= count; n++)
						{
							names.InsertObject(name + "#" + n, i);
							i++;
						}
						i--;
					}
				}
				catch (Exception)
				{
				}
			}

			return names;
		}

		static public void AddRowValues(MelmeTro.oputils.sqlite.SqliteDatabase db, AttributeItem item, ObjectList3 columns)
		{
			AddJoinedValues(db, item, columns, ",");
		}

		static public void AddJoinedValues(MelmeTro.oputils.sqlite.SqliteDatabase db, AttributeItem item, 
				ObjectList3 columns, String separator)
		{
			// One parameter is bound per column, in column order, so the order must match the list
			// given to BuildInsert for the prepared statement.
			for (int i = 0; i < columns.CountItems(); i++)
			{
				String name = (String)columns.GetObject(i);
				int count = item.CountValues(name);
				String value = "";

				// Several values are joined with the separator, e.g. x and y with "," give "x,y";
				// a single value or none is bound through GetValue.
				if (count > 1)
				{
					for (int n = 0; n < count; n++)
					{
						if (n > 0)
						{
							value += separator;
						}

						value += item.GetNthValue(name, n+1);
					}
				}
				else
				{
					value = item.GetValue(name);
				}

				db.AddParameter(value);
			}
		}
	}

	internal sealed class WsdlBuilder
	{

		static internal string GetServiceName()
		{
			// The service name is the request path's resolved file name cut at its first dot. It
			// falls back to "RSBCall" when there is no application info or any step throws.
			if (AppInfo.fU() != null)
			{
				HttpRequestReader request = AppInfo.fU().M();
				try
				{
					UriInfo uri = new UriInfo(request.k());
					String name = RequestHelpers.GetResolvedFileName(uri.GetAbsolutePath());
					
					int dot = name.IndexOf('.');
					// A dot at position 0 is left in place, so a name such as ".x" is kept whole.
					if (dot > 0)
					{
						name = TextHelper.Slice(name, 0, dot);
					}
					
					return name;
				}
				catch (Exception)
				{
				}
			}
			
			return "RSBCall";
		}

		/// <summary>
		/// Assembles the WSDL in the usual order: definitions, types, request and response
		/// messages, port type, binding and service. The request element is named after the service
		/// and the response element after it plus "Response".
		/// </summary>
		public String BuildWsdl(OperationInfo operation, AttributeItem item)
		{
			String baseUrl = GetBaseUrl();

			String targetNamespace = TargetNamespace;
			String serviceName = GetServiceName();
			String requestName = serviceName;
			String responseName = serviceName + "Response";

			TextBuilder sb = new TextBuilder();
			sb.Append("<definitions name='MelmeTro' ")
				.Append("targetNamespace='").Append(targetNamespace).Append("' ")
				.Append("").Append(targetNamespace).Append("' ")
				.Append("").Append(WsdlSoapNamespace).Append("' ")
				.Append("").Append(WsdlNamespace).Append("'>\r\n");

			sb.Append("<types>\r\n");
			WriteTypes(sb, requestName, responseName, operation.inputAttributes, item);
			sb.Append("</types>\r\n");

			WriteMessage(sb, RequestMessageName, TargetPrefix + ":" + requestName);
			WriteMessage(sb, WsdlBuilder.ResponseMessageName, TargetPrefix + ":" + responseName);

			WritePortType(sb, serviceName, RequestMessageName, WsdlBuilder.ResponseMessageName);
			WriteBinding(sb, serviceName);
			// The service address is the server base URL with "?@soap=" appended, so SOAP calls go
			// back to the same endpoint.
			WriteService(sb, serviceName, operation.Title, baseUrl + "?@soap=");

			sb.Append("</definitions>");

			String wsdl = sb.Text();

			return wsdl;
		}

		private String GetBaseUrl()
		{
			String url = RequestHelpers.GetServerBaseUrl();

			return url;
		}

		private bool HasMultipleAttributes(AttributeItem item)
		{
			bool multiple = item.SelectValues("*").CountItems() > 1;

			return multiple;
		}

		/// <summary>
		/// Declares a document/literal SOAP binding over HTTP whose soapAction is the target
		/// namespace, '#', and the service name.
		/// </summary>
		private void WriteBinding(TextBuilder sb, String name)
		{
			sb.Append("<binding name='").Append(name).Append("Binding' ")
				.Append("type='").Append(TargetPrefix).Append(':').Append(name).Append("PortType'>\r\n")

				.Append("<soap:binding transport='")
				.Append(SoapHttpTransport).Append("'/>\r\n")
				
				.Append("<operation name='").Append(name).Append("'>\r\n")

				.Append("<soap:operation style='document' soapAction='")
				.Append(TargetNamespace).Append('#').Append(name)
				.Append("'/>\r\n")

				.Append("<input>")
				.Append("<soap:body use='literal'/>")
				.Append("</input>\r\n")

				.Append("<output>")
				.Append("<soap:body use='literal'/>")
				.Append("</output>\r\n")

				.Append("</operation>\r\n")
				.Append("</binding>\r\n");
		}

		private void WriteMessage(TextBuilder sb, String name, String element)
		{
			sb.Append("<message name='").Append(name).Append("'>\r\n")
				.Append("<part name='parameters' element='")
				.Append(element).Append("'/>\r\n")
				.Append("</message>\r\n");
		}

		private void WritePortType(TextBuilder sb, String name, String inputMessage, String outputMessage)
		{
			sb.Append("<portType name='").Append(name).Append("PortType'>\r\n")
				.Append("<operation name='").Append(name).Append("'>\r\n")
				.Append("<input message='").Append(TargetPrefix).Append(':')
				.Append(inputMessage).Append("'/>\r\n")
				.Append("<output message='").Append(TargetPrefix).Append(':')
				.Append(outputMessage).Append("'/>\r\n")
				.Append("</operation>\r\n")
				.Append("</portType>\r\n");
		}

		private void WriteTypes(TextBuilder sb, String requestName, String responseName, ObjectList3 attributes, AttributeItem item)
		{
			// When the item has more than one attribute, only input attributes with at least one
			// value on it are declared; otherwise every input attribute is declared.
			bool onlyPresent = HasMultipleAttributes(item);

			sb.Append("<schema targetNamespace='").Append(TargetNamespace).Append("' ")
				.Append("").Append(XsdNamespace).Append("' ")
				.Append("elementFormDefault='qualified'>\r\n")

				.Append("<complexType name='RSBAttr'>\r\n")
				.Append("<sequence>\r\n")
				.Append("<element name='Name' type='string' />\r\n")
				.Append("<element name='Value' type='string' ")
				.Append("minOccurs='0' maxOccurs='unbounded' />\r\n")
				.Append("</sequence>\r\n")
				.Append("</complexType>\r\n")

				.Append("<complexType name='RSBItem'>\r\n")
				.Append("<sequence>\r\n")
				.Append("<element name='Attr' type='tns:RSBAttr' ")
				.Append("minOccurs='0' maxOccurs='unbounded' />\r\n")
				.Append("</sequence>\r\n")
				.Append("</complexType>\r\n")

				.Append("<element name='").Append(requestName).Append("'>\r\n")
				.Append("<complexType><sequence>\r\n");

			for (int i = 0; i < attributes.CountItems(); i++)
			{
				ProviderState attribute = (ProviderState)attributes.GetItem(i);
				String name = attribute.I;
				int count = 0;
				try
				{
					// If counting fails, count stays 0, so under onlyPresent the attribute is left
					// out.
					count = item.CountValues(name);
				}
				catch (Exception)
				{
				}

				if (onlyPresent && count < 1)
				{
					continue;
				}

				String maxOccurs = "1";
				// A '#' after the first character marks a repeatable attribute. The name is sliced
				// short by its last character, and the element allows unbounded occurrences.
				if (name.IndexOf('#')>0)
				{
					name = TextHelper.Slice(name,0,name.Length-1);
					maxOccurs = "unbounded";
				}

				sb.Append("<element name='").Append(name)
					.Append("' type='string' minOccurs='0' maxOccurs='")
					.Append(maxOccurs).Append("' />\r\n");
			}

			sb.Append("</sequence></complexType>\r\n")
				.Append("</element>\r\n")

				.Append("<complexType name='").Append(responseName).Append("'><sequence>\r\n")
				.Append("<element name='Item' type='tns:RSBItem' ")
				.Append("minOccurs='0' maxOccurs='unbounded'/>")
				.Append("</sequence></complexType>\r\n")

				.Append("<element name='").Append(responseName).Append("' type='tns:")
				.Append(responseName).Append("' />\r\n")

				.Append("</schema>\r\n");
		}

		private void WriteService(TextBuilder sb, String name, String documentation, String location)
		{
			sb.Append("<service name='").Append(name).Append("Service'>\r\n")
				.Append("<documentation>").Append(documentation).Append("</documentation>\r\n")

				.Append("<port name='").Append(name).Append("Port' binding='")
				.Append(TargetPrefix).Append(':').Append(name).Append("Binding'>\r\n")

				.Append("<soap:address location='").Append(location).Append("'/>\r\n")
				.Append("</port>\r\n")

				.Append("</service>\r\n");
		}

		internal static String RequestMessageName = "soapReq";
		internal static String ResponseMessageName = "soapResp";
		internal static String SoapHttpTransport = "http://schemas.xmlsoap.org/soap/http";
		internal static String WsdlSoapNamespace = "http://schemas.xmlsoap.org/wsdl/soap/";
		internal static String TargetPrefix = "tns";
		internal static String WsdlNamespace = "http://schemas.xmlsoap.org/wsdl/";
		internal static String XsdNamespace = "http://www.w3.org/2001/XMLSchema";
		/// <summary>
		/// The schema, the response element and soapAction all use the feed provider's anonymous
		/// namespace.
		/// </summary>
		internal static String TargetNamespace = FeedProvider.AnonymousNamespace;
	}
}
