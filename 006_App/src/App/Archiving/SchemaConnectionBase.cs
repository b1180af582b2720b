/*
 * Serves ADO.NET schema collections for a connection built on a ConnectionHandle. GetSchema2 hands
 * the request to the handle's schemaSource when one is set. Otherwise it dispatches on the
 * collection name: MetaDataCollections, ReservedWords and DataTypes are built in memory, with
 * DataTypes built once and then cached. The remaining collections compose SQL over sys_ catalog
 * views, which the abstract QueryTable runs with one @p1 parameter. Indexes and IndexColumns are
 * derived from the Tables and Columns results instead of being queried. The handle's open state
 * blocks property changes and gates TestConnection, and GetAttributeMap flattens the attributes of
 * the handle's last result item into a Hashtable.
 */
using System;
using System.Data;
using System.IO;
using System.Data.Common;
using System.Collections.Generic;
using MelmeTro;

namespace App.Archiving
{

	/// <summary>
	/// Base connection that answers schema collection requests.
	/// </summary>
	public abstract class SchemaConnectionBase : DbConnection
	{

		internal abstract DataTable QueryTable(string collectionName, string restrictionKeyname, string restrictionKeyValue, DataTable schemaTable);
		/// <summary>
		/// Called by GetSchema2 for the DataSourceInformation collection on every request, with no
		/// caching.
		/// </summary>
		internal abstract DataTable BuildDataSourceInformation();

		/// <summary>
		/// Column names for implementations of BuildDataSourceInformation; the ones ending in Key
		/// reuse the framework's DbMetaDataColumnNames constants, the rest are literal strings.
		/// </summary>
		protected static readonly string SupportsAnsi92SqlName = "SupportsAnsi92Sql";
		protected static readonly string SupportsQuotedIdentifierPartsName = "SupportsQuotedIdentifierParts";
		protected static readonly string IdentifierOpenQuoteName = "IdentifierOpenQuote";
		protected static readonly string IdentifierCloseQuoteName = "IdentifierCloseQuote";
		protected static readonly string ParameterPrefixName = "ParameterPrefix";
		protected static readonly string ParameterPrefixInNameName = "ParameterPrefixInName";
		protected static readonly string SupportsVerifySqlName = "SupportsVerifySQL";
		protected static readonly string ColumnAliasSupportedName = "ColumnAliasSupported";
		protected static readonly string TableAliasSupportedName = "TableAliasSupported";
		protected static readonly string TableSupportedName = "TableSupported";
		protected static readonly string UserSupportedName = "UserSupported";
		protected static readonly string SchemaSupportedName = "SchemaSupported";
		protected static readonly string CatalogSupportedName = "CatalogSupported";
		protected static readonly string SupportedJoinOperatorsKey = DbMetaDataColumnNames.SupportedJoinOperators;
		protected static readonly string ParameterNamePatternKey = DbMetaDataColumnNames.ParameterNamePattern;
		protected static readonly string ParameterMarkerFormatKey = DbMetaDataColumnNames.ParameterMarkerFormat;
		protected static readonly string ParameterNameMaxLengthKey = DbMetaDataColumnNames.ParameterNameMaxLength;
		protected static readonly string DataSourceProductNameKey = DbMetaDataColumnNames.DataSourceProductName;
		protected static readonly string DataSourceProductVersionKey = DbMetaDataColumnNames.DataSourceProductVersion;
		/// <summary>
		/// XML rows that BuildMetaDataCollections loads; each MetaDataCollections element becomes
		/// one row naming a collection with its restriction and identifier-part counts. Tables
		/// declares 4 restrictions, matching GetTables, which reads the table name from index 2 and
		/// the type from index 3.
		/// </summary>
		private static readonly string MetaDataCollectionsXml = "<?xml version='1.0' encoding='utf-8'?>" +
				"<DocumentElement>" +
				"<MetaDataCollections>" +
				"<CollectionName>MetaDataCollections</CollectionName>" +
				"<NumberOfRestrictions>0</NumberOfRestrictions>" +
				"<NumberOfIdentifierParts>0</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
				"<MetaDataCollections>" +
				"<CollectionName>DataSourceInformation</CollectionName>" +
				"<NumberOfRestrictions>0</NumberOfRestrictions>" +
				"<NumberOfIdentifierParts>0</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
				"<MetaDataCollections>" +
				"<CollectionName>DataTypes</CollectionName>" +
				"<NumberOfRestrictions>0</NumberOfRestrictions>" +
				"<NumberOfIdentifierParts>0</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" + 
                "<MetaDataCollections>" + 
                "<CollectionName>ReservedWords</CollectionName>" + 
                "<NumberOfRestrictions>0</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>0</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" + 
                "<MetaDataCollections>" + 
                "<CollectionName>DataTypes</CollectionName>" + 
                "<NumberOfRestrictions>0</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>0</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
				"<MetaDataCollections>" + 
				"<CollectionName>DataTypes</CollectionName>" + 
				"<NumberOfRestrictions>0</NumberOfRestrictions>" + 
				"<NumberOfIdentifierParts>0</NumberOfIdentifierParts>"+
				"</MetaDataCollections>" +
                "<MetaDataCollections>" + 
                "<CollectionName>Tables</CollectionName>" + 
                "<NumberOfRestrictions>4</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>3</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
                "<MetaDataCollections>" + 
                "<CollectionName>Columns</CollectionName>" + 
                "<NumberOfRestrictions>4</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>4</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
                "<MetaDataCollections>" + 
                "<CollectionName>Views</CollectionName>" + 
                "<NumberOfRestrictions>3</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>3</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
                "<MetaDataCollections>" + 
                "<CollectionName>ViewColumns</CollectionName>" +  
                "<NumberOfRestrictions>4</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>4</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" + 
                "<MetaDataCollections>" + 
                "<CollectionName>Indexes</CollectionName>" + 
                "<NumberOfRestrictions>4</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>3</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" + 
                "<MetaDataCollections>" + 
                "<CollectionName>IndexColumns</CollectionName>" + 
                "<NumberOfRestrictions>5</NumberOfRestrictions>" + 
                "<NumberOfIdentifierParts>4</NumberOfIdentifierParts>" +
				"</MetaDataCollections>" +
				"</DocumentElement>";
		
		protected SchemaConnectionBase()
		{
		}

		/// <summary>
		/// One handle per connection, created with the object; its open state, result items,
		/// connection test, query-processor flag and optional schemaSource drive most members of
		/// this class.
		/// </summary>
		internal ConnectionHandle nativeSession = new ConnectionHandle();

		/// <summary>
		/// The finalizer always calls Release on the handle, even after Dispose has run.
		/// </summary>
		~SchemaConnectionBase()
		{
			nativeSession.Release();
		}

		/// <summary>
		/// Builds a map from the attributes of the last item that GetResultItems returns; an attribute with
		/// several values gets keys suffixed #1, #2 and so on.
		/// </summary>
		public System.Collections.Hashtable GetAttributeMap()
		{
			System.Collections.Hashtable result = new System.Collections.Hashtable();
			// GetResultItems is called with null and its result cast to List<RSBItem>; a non-null
			// result of another type throws InvalidCastException before the empty check is
			// reached.
			List<RSBItem> rsbItems = (List<RSBItem>)nativeSession.GetResultItems(null); 

			// RSB Connection should have been validated by now, but double check
			if (rsbItems == null || rsbItems.Count == 0)
			{
				// A null or empty result gives an empty map rather than an error.
				return result;
			}
			RSBItem winner = rsbItems[rsbItems.Count-1];
			// The item must be an ItemWrapper for this cast; the custom attributes of its record
			// decide below whether a name containing a colon also gets a key for its second part.
			QuadeRix.ObjectTable schema = ((QuadeRix.ItemWrapper)winner).GetRecord().GetCustomAttributes();

			//this table contains all the information being sent from the server 
			//we preprocess it so that each column has the table name in it
			List<string> attrnames = new List<string>(winner.ListAttrs());
			// attrnames, filled above from the same ListAttrs call, lets the loop check whether a
			// derived key would equal a real attribute name.
			foreach(string name in winner.ListAttrs())
			{
				// A name is split at its first colon: "a:b" gives columnname "a" and tablename
				// "b"; a name with no colon leaves tablename null and gets no extra key.
				int index = name.IndexOf(":");
				string tablename = null;
				string columnname = null;
				if (index > -1)
				{
					columnname = name.Substring(0, index);
					tablename = name.Substring(index+1);
					// The extra key survives only when the part before the colon is in schema; for
					// example, "a:b" with no "a" in schema adds only the key "a:b".
					if (schema.Contains(columnname) == false)
						tablename = null;
				}
			
				for (int i = 0; i < winner.GetAttrCount(name); i++)
				{
					// A single value keeps the plain name with no suffix; only attributes with two
					// or more values get 1-based suffixes, so three values of "x" become "x#1",
					// "x#2" and "x#3".
					if (winner.GetAttrCount(name) == 1)
					{
						// The extra key is skipped when an attribute already has that name;
						// when two names map to one table key, the later value is kept.
						if (tablename != null && attrnames.Contains(tablename) == false)
						{
							result[tablename] = winner.GetAttr(name, i);
						}
						// Unlike the indexer used for the extra key, Add throws ArgumentException
						// on a key already present, as when a generated key such as "t#1" from one
						// attribute equals another attribute's own name.
						result.Add(name, winner.GetAttr(name, i));
					}
					else
					{
						if (tablename != null && attrnames.Contains(tablename) == false)
						{
							result[tablename +"#"+(i+1)] = winner.GetAttr(name, i);
						}
						result.Add(name + "#" +(i+1), winner.GetAttr(name, i));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Throws the ErrorFactory error while the handle reports open and does nothing when it is
		/// closed, so settings guarded by this call can change only before opening.
		/// </summary>
		protected void CheckStateForProperties()
		{
			if (nativeSession.IsOpen())
			{
				throw ErrorFactory.CreateErrorWithMessage(200, "Can't change connection string after the connection has been opened.");
			}
		}
		
		/// <summary>
		/// Requires an open handle: when it is closed, this throws a plain Exception and never
		/// reaches the handle's own test.
		/// </summary>
		public void TestConnection()
		{
			if (!nativeSession.IsOpen())
				throw new Exception("A connection must be opened before it can be tested.");
			nativeSession.TestConnection();
		}

		internal bool IsOpenState()
		{
			return nativeSession.IsOpen();
		}
	 
		/// <summary>
		/// True only when the handle is both open and using a query processor.
		/// </summary>
		internal bool IsReady()
		{
			// Uses the non-short-circuit &, so UsesQueryProcessor is called even when the connection is not open.
			return this.IsOpenState() & nativeSession.UsesQueryProcessor();
		}
		
		
		/// <summary>
		/// When schemaSource is set, the whole request is delegated to it and nothing below runs.
		/// </summary>
		protected DataTable GetSchema2(string collectionName, string[] restrictions)
		{
			DataTable dataTable;
			if(nativeSession.schemaSource != null)
			{
				// The collection name and restrictions are passed on as received, a null array
				// included, because the substitution below is skipped on this path.
				return nativeSession.schemaSource.O(collectionName, restrictions);
			}
			else
			{

				// If no restrictions exist, create an array with one empty element
				if( restrictions == null)
				{
					// A one-element {""} array lets the builders read restrictions[0]. GetTables
					// then sees length 1 and applies no name or type filter, while GetColumns,
					// GetViews and the others read "" and add no WHERE clause. A non-null empty
					// array is not replaced, and builders that read restrictions[0] then throw
					// IndexOutOfRangeException.
					string[] restr = {""};
					restrictions = restr;
				}

				// Switch on the collection name
				if( nameComparer.Compare( collectionName, DbMetaDataCollectionNames.MetaDataCollections ) == 0)
				{
					dataTable = BuildMetaDataCollections();
				}
				else if( nameComparer.Compare( collectionName, DbMetaDataCollectionNames.DataSourceInformation) == 0 )
				{
					dataTable = this.BuildDataSourceInformation();
				}
				else  if( nameComparer.Compare( collectionName, DbMetaDataCollectionNames.ReservedWords) == 0 )
				{
					dataTable = BuildReservedWords();
				}
				else if( nameComparer.Compare( collectionName, DbMetaDataCollectionNames.DataTypes ) == 0 )
				{
					// Built on the first DataTypes request; after that the same instance is
					// returned each time, so a caller that edits it changes what later callers
					// get.
					if( dataTypesCache == null)
					{
						dataTypesCache = this.BuildDataTypes();
					}
					dataTable = dataTypesCache;
				}
				else if( nameComparer.Compare( collectionName, "Tables") == 0 )
				{
					dataTable = this.GetTables(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "Columns") == 0 )
				{
					dataTable = GetColumns(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "Views") == 0 )
				{
					dataTable = this.GetViews(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "ViewColumns") == 0 )
				{
					dataTable = this.GetViewColumns(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "Procedures") == 0 )
				{
					dataTable = GetProcedures(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "ProcedureParameters") == 0 )
				{
					dataTable = this.GetProcedureParameters(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "Indexes" ) == 0 || nameComparer.Compare( collectionName, "Index" ) == 0 )
				{
					dataTable = this.GetIndexes(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "IndexColumns" ) == 0 )
				{
					dataTable = this.GetIndexColumns(restrictions);
				}
				else if( nameComparer.Compare( collectionName, "ForeignKeys" ) == 0 )
				{
					dataTable = this.GetForeignKeys(restrictions);
				}
				else 
					dataTable = new DataTable();

				// Unrecognized collection names arrive here with an empty DataTable that has no
				// columns, not an exception.
				return dataTable;
			}

		}

		/// <summary>
		/// Each call builds a fresh table from MetaDataCollectionsXml; the method is static and
		/// reads no connection state, so it also works on a closed connection.
		/// </summary>
		private static DataTable BuildMetaDataCollections()
		{
			DataTable dataTable = new DataTable("MetaDataCollections");
			// InvariantCulture fixes how the table compares and formats strings, whatever the
			// thread's culture.
			dataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
			dataTable.Columns.Add("CollectionName", typeof(string));
			dataTable.Columns.Add("NumberOfRestrictions", typeof(int));
			dataTable.Columns.Add("NumberOfIdentifierParts", typeof(int));
			// BeginLoadData suspends notifications, index maintenance and constraints until
			// EndLoadData below.
			dataTable.BeginLoadData();
			
            var stringReader = new StringReader(MetaDataCollectionsXml);
            try 
            {
                // ReadXml maps each MetaDataCollections element to a row and its child elements to
                // the columns defined above by name, so the table and column names must match the
                // XML element names.
                dataTable.ReadXml(stringReader);
            } 
            finally 
            {
                stringReader.Close();
            }
			// AcceptChanges marks the loaded rows Unchanged, so callers see no pending Added rows.
			dataTable.AcceptChanges();
			dataTable.EndLoadData();

			return dataTable;
		}
		
		/// <summary>
		/// Returns a single ReservedWord column with no rows; subclasses override this to supply
		/// words.
		/// </summary>
		protected virtual DataTable BuildReservedWords()
		{
			DataTable resTable = new DataTable();
			resTable.Columns.Add("ReservedWord",typeof(string));
			return resTable;
		}

		/// <summary>
		/// Virtual so subclasses can replace the set; the default adds one row for each listed CLR
		/// type, 16 in all, through AddDataTypeRow.
		/// </summary>
		protected virtual DataTable BuildDataTypes()
		{
			// Declare variables.
			DataTable dataTypeTable = BuildDataTypeSchema();
			Type[] supportedTypes = 
				new Type[] { typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(string), typeof(object), typeof(bool) };

			foreach( Type type in supportedTypes)
			{
				this.AddDataTypeRow(dataTypeTable, type);
			}

			return dataTypeTable;
		}

		/// <summary>
		/// Declares 22 columns named by DbMetaDataColumnNames; AddDataTypeRow fills only some of
		/// them, so ColumnSize, CreateFormat, the scale columns and the other unset columns stay
		/// DBNull.
		/// </summary>
		protected DataTable BuildDataTypeSchema()
		{
			// Create the DataType Schema table
			DataTable dataTypeTable = new DataTable();

			dataTypeTable.Columns.Add(DbMetaDataColumnNames.TypeName, typeof(string));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.ProviderDbType, typeof(Int32));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.ColumnSize, typeof(Int32));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.CreateFormat, typeof(string));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.CreateParameters, typeof(string));
			// DataType is a string column here; AddDataTypeRow stores type.ToString() in it, for
			// example "System.Int32".
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.DataType, typeof(string));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsAutoIncrementable, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsBestMatch, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsCaseSensitive, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsConcurrencyType, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsFixedLength, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsFixedPrecisionScale, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsLiteralSupported, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsLong, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsNullable, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsSearchable, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsSearchableWithLike, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.IsUnsigned, typeof(bool));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.LiteralPrefix, typeof(string));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.LiteralSuffix, typeof(string));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.MaximumScale, typeof(Int32));
			dataTypeTable.Columns.Add(DbMetaDataColumnNames.MinimumScale, typeof(Int32));

			return dataTypeTable;
		}

		protected void AddDataTypeRow(DataTable dataTypeTable, Type type)
		{
			// Worked cases: typeof(string) gives TypeName "String", IsLiteralSupported true,
			// IsFixedLength false and an apostrophe as literal prefix and suffix. typeof(decimal)
			// is not primitive, so IsLiteralSupported is false though IsFixedLength is true.
			// typeof(object) gets IsSearchable false.
			DataRow row = dataTypeTable.NewRow();
			row[DbMetaDataColumnNames.TypeName] = type.Name;
			// ProviderDbType stores the integer value of whatever TypeMapper.ToDbType returns for
			// the CLR type.
			row[DbMetaDataColumnNames.ProviderDbType] = (int)App.Data.Sql.TypeMapper.ToDbType(type);
			row[DbMetaDataColumnNames.DataType] = type.ToString();
			row [DbMetaDataColumnNames.IsBestMatch] = true;
			row[DbMetaDataColumnNames.IsLiteralSupported] = type.IsPrimitive || type == typeof(string);
			row[DbMetaDataColumnNames.IsNullable] = true;
			row[DbMetaDataColumnNames.IsFixedLength] = type != typeof(string);
			row[DbMetaDataColumnNames.IsSearchable] = type != typeof(object);
			// Only the four unsigned integer types are flagged; byte counts as unsigned and sbyte
			// does not.
			row[DbMetaDataColumnNames.IsUnsigned] = (type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong));

			if( type == typeof(string))
			{
				// If we are dealing with a string type, then set the literal
				//  prefix and suffix to a single apostrophe.
				row[DbMetaDataColumnNames.LiteralPrefix] = "'";
				row[DbMetaDataColumnNames.LiteralSuffix] = "'";
			}

			// Add the data to our data table
			dataTypeTable.Rows.Add(row);
		}

		/// <summary>
		/// GetTables receives the same restrictions, so restrictions[2] and [3] filter tables
		/// exactly as they do for the Tables collection.
		/// </summary>
		protected DataTable GetIndexes(string[] restrictions)
		{
			// First get the list of tables
			DataTable tableData = this.GetTables(restrictions);
		 
			
			// Create and fill the DataTable
			DataTable dataTable = new DataTable("Index");
			dataTable.Columns.Add("TableName", typeof(string));
			dataTable.Columns.Add("IndexName", typeof(string));
			dataTable.Columns.Add("IsUnique", typeof(bool));
			dataTable.Columns.Add("IsPrimary", typeof(bool));
 
			// Each table or view returned yields one synthetic row named "PrimaryKeys", marked
			// unique and primary, and no index catalog is read. The "Table_Name" lookup relies on
			// DataTable matching column names case-insensitively when no exact match exists, for
			// example against the TABLE_NAME alias.
			foreach(DataRow tableRow in tableData.Rows)
			{
				DataRow row = dataTable.NewRow();
				row[0] = tableRow["Table_Name"];
				row[1] = "PrimaryKeys";
				row[2] = true;
				row[3] = true;
				dataTable.Rows.Add(row);
			}

			return dataTable;
		}

		protected DataTable GetIndexColumns(string[] restrictions)
		{
			// First get the list of columns
			DataTable tableData = GetColumns(restrictions);
		 
			
			// Create and fill the DataTable
			DataTable dataTable = new DataTable("IndexColumns");
			dataTable.Columns.Add("TableName", typeof(string));
			dataTable.Columns.Add("IndexName", typeof(string));
			dataTable.Columns.Add("ColumnName", typeof(string));
			dataTable.Columns.Add("Ordinal", typeof(int));
 
			// Only columns whose IsKey converts to true produce a row, all under the single index
			// name "PrimaryKeys"; Ordinal takes the column's ColumnOrdinal, not its position
			// within the key.
			foreach(DataRow tableRow in tableData.Rows)
			{
				if(Convert.ToBoolean(tableRow["IsKey"]))
				{
					DataRow row = dataTable.NewRow();
					row[0] = tableRow["TableName"];
					row[1] = "PrimaryKeys";
					row[2] = tableRow["ColumnName"];
					row[3] = tableRow["ColumnOrdinal"];
					dataTable.Rows.Add(row);
				}
				
			}

			return dataTable;
		}
		
		protected DataTable GetForeignKeys(string[] restrictions)
		{
			string sql = "SELECT TableName, ColumnName, IsForeignKey, ReferencedTableName, ReferencedColumnName FROM sys_keycolumns";
			string tableName = string.Empty;
			// The table name comes from index 2 when exactly four restrictions are given, so
			// {null, null, "Orders", null} filters on "Orders". Any other length uses index 0,
			// which for the default {""} means no WHERE clause.
			if (restrictions.Length == 4)
				tableName = restrictions[2];
			else
				tableName = restrictions[0];
			if (string.IsNullOrEmpty(tableName) == false)
				sql += " WHERE TableName=@p1";  
			// The restriction is never spliced into the SQL text; it is only passed as the @p1
			// value.
			DataTable tableData = QueryTable(sql, "@p1", tableName, new DataTable());
			DataTable dataTable = new DataTable("ForgeinKeys");
			dataTable.Columns.Add("TABLE_NAME", typeof(string));
			dataTable.Columns.Add("COLUMN_NAME", typeof(string));
			dataTable.Columns.Add("FOREIGN_KEY_TABLE_NAME", typeof(string));
			dataTable.Columns.Add("FOREIGN_KEY_COLUMN_NAME", typeof(string));
			dataTable.Columns.Add("TYPE", typeof(string));
			dataTable.Columns.Add("IS_DEFERRABLE", typeof(string));
			dataTable.Columns.Add("INITIALLY_DEFERRED", typeof(string));
 
			foreach (DataRow tableRow in tableData.Rows)
			{
				// A key row is kept only when ExpressionUtil.ParseBool, given IsForeignKey's text
				// and false, returns true; the remaining output columns are filled with constants.
				if (ExpressionUtil.ParseBool(tableRow["IsForeignKey"].ToString(), false))
				{
					DataRow row = dataTable.NewRow();
					row[0] = tableRow["TableName"];
					row[1] = tableRow["ColumnName"];
					row[2] = tableRow["ReferencedTableName"];
					row[3] = tableRow["ReferencedColumnName"];
					row[4] = "FOREIGN KEY";
					row[5] = "NO";
					row[6] = "NO";
					dataTable.Rows.Add(row);
				}
				
			}

			return dataTable;
		}

		protected DataTable GetTables(string[] restrictions)
		{
			// {0} becomes the TABLE_TYPE literal and {1} the catalog view. The placeholders are
			// filled only after the optional WHERE clause is appended, so one template serves both
			// sys_tables and sys_views.
			string sql = "SELECT CatalogName as TABLE_CATALOG, SchemaName as TABLE_SCHEMA, TableName as TABLE_NAME, '{0}' as TABLE_TYPE FROM {1}";

			// Index 2 holds the table name; with two or fewer restrictions, including the default
			// {""}, no name filter is applied.
			string tableName = "";

			// Set the tableName to NULL if they didn't restrict the user
			if( restrictions.Length > 2 )
			{
				// The last restriction is the table
				tableName = restrictions[2];
			}

			// tableType 0 queries both catalogs and merges them, 1 queries only sys_tables and 2
			// only sys_views. Index 3 chooses the value case-insensitively, so "table", "Base
			// Table" and "view" all match; a null or missing index 3 means 0.
			int tableType = 0;

			// show only tables
			if( restrictions.Length > 3 )
			{
				if ( restrictions[3] == null ) 
				{
					tableType = 0;
				}
				else if ( string.Compare("TABLE", restrictions[3], true) == 0 || 
					string.Compare("BASE TABLE", restrictions[3], true) == 0)
				{
					tableType = 1;
				}
				else if (string.Compare("VIEW", restrictions[3], true) == 0 )
				{
					tableType = 2;
				}
				else 
				{
					// Any other type string returns the result of a query whose WHERE 0=1 matches
					// no rows; the name filter is not added on this path, though @p1 is still
					// passed.
					sql = string.Format(sql, "BASE TABLE", "sys_tables") + " WHERE 0=1 ";
					return this.QueryTable(sql, "@p1", tableName, new DataTable());
				}

			} 

			// Put the where clause in the string
			if( string.IsNullOrEmpty(tableName) == false )
			{
				sql += " WHERE TableName=@p1";
			}

			// Example: restrictions {null, null, "Orders", "VIEW"} select case 2 and run viewSql,
			// ending "'VIEW' as TABLE_TYPE FROM sys_views WHERE TableName=@p1", with @p1 set to
			// "Orders".
			string tableSql = string.Format(sql, "BASE TABLE", "sys_tables");
			string viewSql = string.Format(sql, "VIEW",  "sys_views");


			switch (tableType)
			{
				case 1:
					return this.QueryTable(tableSql, "@p1", tableName, new DataTable());
				case 2:
					return this.QueryTable(viewSql, "@p1", tableName, new DataTable());
				default:
					DataTable dataTable = this.QueryTable(tableSql, "@p1", tableName, new DataTable());
					DataTable viewTable = this.QueryTable(viewSql, "@p1", tableName, new DataTable());
					// Merge adds the view rows into the table result, matching columns by name;
					// both queries use the same aliases.
					dataTable.Merge(viewTable);
					return dataTable;
			}
			 
		}

		protected DataTable GetColumns(string[] restrictions)
		{
			// The aliases map catalog columns onto SchemaTable names: IsKey fills both IsUnique
			// and IsKey, SystemDataType fills DataType, NonVersionedProviderType and ProviderType,
			// and ProviderType becomes CompactDataType.
			string sqlQuery = @"SELECT 
                       ColumnName, Ordinal as ColumnOrdinal, TableName, ColumnSize,
                       IsDBGenerated as IsAutoIncrement,
                       IsKey as IsUnique, IsKey, SystemDataType as DataType,
                       SystemDataType as NonVersionedProviderType,
                       IsNullable as AllowDBNull, SystemDataType as ProviderType,
                       ProviderType as CompactDataType,
                       IsExpression, IsReadOnly,
                       Description, NumericScale, 
					   NumericPrecision,
                       ORDINAL_POSITION					   
                     FROM sys_tablecolumns";
			string tableName = string.Empty;
			// Same rule as GetForeignKeys: index 2 when exactly four restrictions are given,
			// otherwise index 0.
			if (restrictions.Length == 4)
				tableName = restrictions[2];
			else
				tableName = restrictions[0];

			if (string.IsNullOrEmpty(tableName) == false)
				sqlQuery += " WHERE TableName=@p1";

			// Filling a SchemaTable supplies its column types and defaults. Its ColumnName key is
			// dropped, as the columns of two tables can share a name.
			DataTable dataTable = QueryTable(sqlQuery, "@p1", tableName, (DataTable)new SchemaTable() { PrimaryKey = null });
			return dataTable;
		}

		protected DataTable GetViews(string[] restrictions)
		{
			string sql = "SELECT CatalogName as TABLE_CATALOG, SchemaName as TABLE_SCHEMA, TableName as TABLE_NAME, 'NONE' as CHECK_OPTION, 'NO' as IS_UPDATEABLE FROM sys_views";

			// Only restrictions[0] is read and compared with TableName; a null array never reaches
			// here from GetSchema2, which substitutes {""}.
			string tableName = restrictions[0];

			// Put the where clause in the string
			if( string.IsNullOrEmpty(tableName) == false )
			{
				sql += " WHERE TableName=@p1";
			}
 
			return this.QueryTable(sql, "@p1", tableName, new DataTable());
		}

		protected DataTable GetViewColumns(string[] restrictions)
		{
			string sqlQuery = @"SELECT 
                       ColumnName, Ordinal as ColumnOrdinal, TableName, ColumnSize,
                       IsDBGenerated as IsAutoIncrement,
                       IsKey as IsUnique, IsKey, SystemDataType as DataType,
                       SystemDataType as NonVersionedProviderType,
                       IsNullable as AllowDBNull, SystemDataType as ProviderType,
                       ProviderType as CompactDataType,
                       IsExpression, IsReadOnly,
                       Description,NumericScale, 
                       NumericPrecision
                     FROM sys_viewcolumns"; 
			// As in GetViews, index 0 is the view name; the result fills a ViewColumnTable, a
			// SchemaTable subclass, so it gets the same typed columns and defaults.
			string tableName = restrictions[0];

			if( string.IsNullOrEmpty(tableName) == false )
			{
				sqlQuery += " WHERE TableName=@p1";
			}
			
			return this.QueryTable(sqlQuery, "@p1", tableName, (DataTable) new ViewColumnTable());
		}

		protected DataTable GetProcedures(string[] restrictions)
		{
			string sqlQuery = "SELECT CatalogName as PROCEDURE_CATALOG, SchemaName as PROCEDURE_SCHEMA, ProcedureName as PROCEDURE_NAME FROM sys_procedures";

			// Index 0 is matched against ProcedureName despite the variable's name; a null or
			// empty value lists every procedure.
			string tableName = restrictions[0];

			// Put the where clause in the string
			if( string.IsNullOrEmpty(tableName) == false )
			{
				sqlQuery += " WHERE ProcedureName=@p1";
			}

			return this.QueryTable(sqlQuery, "@p1", tableName, new DataTable());
		}

		protected DataTable GetProcedureParameters(string[] restrictions)
		{
			string sqlQuery = @"SELECT
                       ProcedureName, ParameterName, Ordinal,
                       Direction as Mode, SystemDataType as DataType,
                       SystemDataType as ProviderType, Description
                     FROM sys_procedureparameters";

			string tableName = restrictions[0];
			// Same effect as the IsNullOrEmpty checks in the sibling builders: a null or empty
			// value means no WHERE clause.
			if( (tableName != null) && (tableName.Length > 0) )
			{
				sqlQuery += " WHERE ProcedureName=@p1";
			}

			// ProcedureParameterTable supplies the typed columns that the aliases Mode, DataType
			// and ProviderType line up with.
			return this.QueryTable(sqlQuery, "@p1", tableName, (DataTable) new ProcedureParameterTable());
		}

		/// <summary>
		/// Component.Dispose() calls this with disposing true and then calls GC.SuppressFinalize,
		/// so after an explicit Dispose the finalizer and its Release call do not run. Close runs
		/// only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Null until the first DataTypes request fills it; nothing here clears it, so the same
		/// table lasts for the connection's lifetime.
		/// </summary>
		private DataTable dataTypesCache = null;
		/// <summary>
		/// Protected and not readonly, so a subclass can swap the comparison that GetSchema2 uses
		/// for collection names.
		/// </summary>
		protected StringComparer nameComparer = StringComparer.InvariantCultureIgnoreCase;
	}
}
