using System;

using System.Data.RSSBus;


using System.Data.RSSBus.oputils.sqlite;

namespace App.Operations
{
	/// <summary>
	/// This utility class provides the basic APIs required to work with the RSSBus
	/// cache. All information is stored in SQLite. There are 3 tables: one for meta data, one for
	/// each object, and one to store extended properties for items in the objects.
	/// The caching classes and methods handle storing and reading back the cached data.
	/// The cache is implemented using the SQLite embedded DBMS provider. 
	/// </summary>
	internal sealed class CacheStore
	{
		/// <summary>
		/// Reserved namespace for the cache.
		/// </summary>
		private static string CacheNamespace = "mirorel:cache";
		/// <summary>
		/// Meta data table. One of three tables inside the endpoint SQLite file.
		/// </summary>
		private static string MetaTableName = "meta";			// Table names.
		/// <summary>
		/// Object data table. One of three tables inside the endpoint SQLite file.
		/// </summary>
		private static string DataTableName = "data";
		/// <summary>
		/// Extended traits table. One of three tables inside the endpoint SQLite file. 
		/// </summary>
		private static string NamespaceTableName = "namespace";
		
		private static string MetaType = "meta";
		private static string ItemType = "item";
		
		private static string TypeColumn = "type";
		private static string PrefixColumn = "prefix";
		private static string NamespaceColumn = "xnamespace";
		
		/// <summary>
		/// Reads the cached SQLite database back into the request. The metadata table
		/// is read first when present, then either the custom table or the raw cached table.
		/// </summary>
		/// <param name="context">The request to read the data into.</param>
		/// <param name="databasePath">The SQLite database to read.</param>
		/// <param name="tableName">The custom table to read, if any.</param>
		public static void SaveCache(RequestContext context, string databasePath, string tableName)
		{			
			SqliteDatabase database = null;			
			try 
			{
				// Clumsy code to wrap all the exceptions with RSBException.
				database = CacheDatabase.sM(databasePath);
								
				CacheDatabase.sH(database);
				
				if (CacheDatabase.sI(database, MetaTableName))
				{
					// We have metadata, read it.
					LoadMetadata(database, context);
				}

				if( tableName != null && tableName.Length > 0 && CacheDatabase.sI (database, tableName))
				{
					// We have a custom tablename and it has data.
					LoadTable(database, context, tableName);
				}
				else if (CacheDatabase.sI(database, DataTableName))
				{
					// Read the raw cached table, no extended properties.
					LoadTable(database, context, null);
				}				
			}
			catch(System.Exception ex)
			{
				throw new RSBException(CacheNamespace, ex.Message);
			}
			finally 
			{
				// Close database.
				CacheDatabase.so(database);
			}
		}

		/// <summary>
		/// This method takes an RSSBus table and stores it to SQLite.
		/// All the data to store in the SQLite is faulted so it could be quite 
		/// a lengthy operation on large tables.
		/// </summary>
		/// <param name="context">The current request.</param>
		/// <param name="items">The items to store; the first one holds the metadata.</param>
		/// <param name="databasePath">The SQLite database to store into.</param>
		/// <param name="tableName">The custom table to write to, if any.</param>
		public static void SaveItems(RequestContext context, ObjectList items, string databasePath, string tableName)
		{			
			if (databasePath == null || databasePath.Length <= 0 || items == null || items.ItemCount() < 1)
				// Can't do anything without a database and data!
				return;
			
			SqliteDatabase database = null;
			
			try 
			{
				// Clumsy code to wrap all the exceptions with RSBException.
				database = CacheDatabase.sM(databasePath);
				
				CacheDatabase.sH(database);
				
				if (tableName == null || tableName.Length == 0)
				{
					// Complete initialize the cache... drop and then re-create.
					CacheDatabase.sw(database, MetaTableName);
					CacheDatabase.sw(database, DataTableName);
					CacheDatabase.sw(database, NamespaceTableName);
					SaveMetadata(database, (Feed)items.GetAt(0));
					SaveRows(database, items, null);
				}
				else
				{
					// This is some custom table that we will be writing to.
					CacheDatabase.sw(database, tableName);
					SaveRows(database, items, tableName);
				}																				
			}
			catch(System.Exception ex)
			{
				throw new RSBException(CacheNamespace, ex.Message);
			}
			finally 
			{
				// Close database.
				CacheDatabase.so(database);
			}			
		}

		/// <summary>
		/// Loads namespace information from the SQL database and stores in a hash.
		/// </summary>
		/// <param name="database">An open connection to the SQLite database.</param>
		/// <param name="item">The hash to store the namespaces in.</param>
		/// <param name="type">The type of the namespace rows to read.</param>
		private static void LoadNamespaces(SqliteDatabase database, Feed item, string type)
		{						
			try
			{
				string query = CacheDatabase.su(NamespaceTableName, TypeColumn + "= ?");

				database.PrepareStatement(query);
				database.AddParameter(type);
				database.ExecuteReader();
				// Loop through quering each row.				
				while (database.Next() == true)
				{					
					int columnCount = database.GetColumnCount();
					string prefix = null;
					string uri = null;
						
					// Assemble hash from the column.
					for (int column = 0; column < columnCount; column++)
					{
						if (database.GetColumnName(column).Equals(PrefixColumn))
							prefix = database.GetString(column);
						else if (database.GetColumnName(column).Equals(NamespaceColumn))
							uri = database.GetString(column);
					}

					item.sg(prefix, uri);
				}
			}
			catch(System.Exception ex)
			{				
				throw new RSBException(CacheNamespace, ex.Message);
			}			
		}

		/// <summary>
		/// This is a generic method that allows a multitude of underlying 
		/// SQLite structures to be read back to the RSSBus Table.
		/// If the namespace table exists, its item namespaces are imported as well.
		/// </summary>
		/// <param name="database">The SQLite opened database.</param>
		/// <param name="context">The generated RSSBus table.</param>
		/// <param name="tableName">The tablename to export, if specified, it will read only from this table.</param>
		private static void LoadTable(SqliteDatabase database, RequestContext context, string tableName)
		{						
			try
			{
				string query = CacheDatabase.su(tableName != null && tableName.Length > 0 ? tableName : DataTableName, null);
				// Check if we have a namespace table defined and if so
				// import its values, before the rows take the statement.
				if (CacheDatabase.sI(database, NamespaceTableName))
				{
					// We have a namespace table! Let's retrieve it.
					// and import it into the hash.
					LoadNamespaces(database, context.nj(), ItemType);
				}
				database.PrepareStatement(query);
				database.ExecuteReader();
				// Loop through quering each row.				
				while (database.Next() == true)
				{
					Feed item = context.nj();
					
					// Assemble hash from the column.					
					int columnCount = database.GetColumnCount();
					for (int column = 0; column < columnCount; column++)
					{
						string value = database.GetString(column);
						if (value != null)
							item.so(database.GetColumnName(column), value);
					}
					context.sF(item);
					try
					{
						item.sg("*");
					}
					catch(RSBException) 
					{}
				}
			}
			catch(System.Exception ex)
			{				
				throw new RSBException(CacheNamespace, ex.Message);
			}
			
		}

		/// <summary>
		/// Reads the metadata table back into the request's metadata hash.
		/// </summary>
		/// <param name="database">The SQLite database</param>
		/// <param name="context">The RSSBus table.</param>
		private static void LoadMetadata(SqliteDatabase database, RequestContext context)
		{			
			Feed metadata = context.nL();
			
			try
			{
				// Check if we have a namespace table defined and if so
				// import its values.
				if (CacheDatabase.sI(database, NamespaceTableName))
				{
					// We have a namespace table! Let's retrieve it.
					// and import it into the hash.
					LoadNamespaces(database, metadata, MetaType);
				}			
	
				string query = CacheDatabase.su(MetaTableName, null);
				database.PrepareStatement(query);
				database.ExecuteReader();
				if (database.Next() == true)
				{
					// Assemble hash from the column.		
					int columnCount = database.GetColumnCount();
					for (int column = 0; column < columnCount; column++)
					{
						string value = database.GetString(column);
						if (value != null)
							metadata.so(database.GetColumnName(column), value);
					}
				}
			}
			catch(System.Exception ex)
			{				
				throw new RSBException(CacheNamespace, ex.Message);
			}						
		}

		/// <summary>
		/// Creates and populates a SQLite extended properties table. (Should not be called directly.)
		/// </summary>
		/// <param name="database">An open connection to the database.</param>
		/// <param name="item">The hash to store for extended properties. Must specify attributes!</param>
		/// <param name="type">The type to store the namespaces under.</param>
		private static void SaveNamespaces(SqliteDatabase database, Feed item, string type)
		{						
			ObjectList columns = GetNamespaceColumns();
			if (columns == null || columns.ItemCount() <= 0)
			{
				return;	// Should always have some attributes.
			}
			
			try
			{
				if (!CacheDatabase.sI(database, NamespaceTableName))
				{
					CacheDatabase.o(database, columns, NamespaceTableName);
				}
			
				string insert = CacheDatabase.sB(NamespaceTableName, columns);
				database.PrepareStatement(insert);
												
				AttributeCollection namespaces = item.sB();
				ObjectEnumerator prefixes = namespaces.sz();
				
				while (prefixes.HasNext() != false)
				{					
					string prefix = (string)prefixes.Next();
					string uri = (string)namespaces.sj(prefix);
					
					database.AddParameter(type);
					database.AddParameter(prefix);
					database.AddParameter(uri);
					database.ExecuteNonQuery();
				}
			}
			catch(System.Exception ex)
			{				
				throw new RSBException(CacheNamespace, ex.Message);
			}
		}

		/// <summary>
		/// Performs a complex insert on a SQLite table.
		/// This method is extremely extensible since it allows 
		/// a vector of hashes to be used to create the database.
		/// The first hash is skipped; the columns are taken from the second one.
		/// </summary>
		/// <param name="database">An open database.</param>
		/// <param name="rows">The vector of hashes (records) to store in the table.</param>
		/// <param name="tableName">The table name to use. (default is data)</param>
		private static void SaveRows(SqliteDatabase database, ObjectList rows, string tableName)
		{			
			string table = tableName == null || tableName.Length == 0 ? DataTableName : tableName;
			Feed first;
			ObjectList columns;
			string insert;
			int index;
			
			if (rows == null || rows.ItemCount() < 2)
			{
				// Not enough rows.
				return;
			}
				
			first = (Feed)rows.GetAt(1);
			columns = GetAttributeNames(first);
			
			
			if (columns != null && columns.ItemCount() > 0)
			{
				try
				{
					CacheDatabase.o(database, columns, table);
								
					// Store extended namespace info.
					if (tableName == null || tableName.Length == 0)
					{
						SaveNamespaces(database, first, ItemType);
					}
				
					insert = CacheDatabase.sB(table, columns);
					database.PrepareStatement(insert);
					for (index = 1; index < rows.ItemCount(); index++)
					{
						AddColumnParameters(database, (Feed)rows.GetAt(index), columns);					
						database.ExecuteNonQuery();
					}
				}
				catch(System.Exception ex)
				{					
					throw new RSBException(CacheNamespace, ex.Message);
				}
			}
			
		}

		/// <summary>
		/// Store metadata.
		/// </summary>
		/// <param name="database">An open database.</param>
		/// <param name="metadata">The metadata hash.</param>
		private static void SaveMetadata(SqliteDatabase database, Feed metadata)
		{
			ObjectList columns = GetAttributeNames(metadata);
			
			if (columns == null || columns.ItemCount() <= 0)
			{
				// Not enough rows.
				return;
			}
		
			metadata.so("mirorel:cached_date", System.DateTime.UtcNow.ToString("r"));	
			columns = GetAttributeNames(metadata);
			try
			{
				CacheDatabase.o(database, columns, MetaTableName);
				SaveNamespaces(database, metadata, MetaType);		
				string insert = CacheDatabase.sB(MetaTableName, columns);
				database.PrepareStatement(insert);		
				AddColumnParameters(database, metadata, columns);
				database.ExecuteNonQuery();					
			}
			catch(System.Exception ex)
			{
				throw new RSBException(CacheNamespace, ex.Message);

			}
		}
		#region Support methods.
		/// <summary>
		/// Create a list of necessary columns to use for an extended properties
		/// table. This is defined as the Type, Prefix, and Namespace.
		/// </summary>
		/// <returns>The list of the columns of the namespace table.</returns>
		private static ObjectList GetNamespaceColumns()
		{						
			ObjectList columns = new ObjectList();
			columns.Add(TypeColumn);
			columns.Add(PrefixColumn);
			columns.Add(NamespaceColumn);
			ObjectList result = columns;
			return result;
		}				

		/// <summary>
		/// Retrieve a list of attributes from the hash.
		/// </summary>
		/// <param name="item">The RSSBus hash table.</param>
		/// <returns>The attribute names, with multiple valued attributes expanded.</returns>
		public static ObjectList GetAttributeNames(Feed item)
		{						
			ObjectList names = CollectNames(item, true);
			return names;
		}

		/// <summary>
		/// Retrieves multiple valued attributes from the hash. 
		/// </summary>
		/// <remarks>
		/// Items with multiple valued attributes that are retrieved
		/// will be added multiple times to the vector. The number of times they occur
		/// corresponds to the number of values for the attribute.
		/// </remarks>
		/// <param name="item">The RSSBus hash table.</param>
		/// <param name="expandMultiple">If true, will also retrieve multiple valued attributes.</param>
		/// <returns>An expanded list of attributes to include if requested.</returns>
		public static ObjectList CollectNames(Feed item, bool expandMultiple)
		{			
			ObjectList names = item.so(null);

			// Find any multiple valued attributes.
			for (int index = 0; expandMultiple && index < names.ItemCount(); index++)
			{			
				try
				{
					string name = (string)names.ItemAt(index);
					int count = item.sM(name);
					if (count > 1)
					{					
						// Remove the original.
						names.RemoveAtIndex(index);
				
						// Add one numbered name per value.
						for (int valueIndex = 1; valueIndex <= count; valueIndex++)
						{
							names.InsertAt(name + "#" + valueIndex, index);
							index++;
						}
				
						index--; // Step back to the last inserted name.
					}
				}
				catch(System.Exception) 
				{}
			}
			return names;
		}

		/// <summary>
		/// Inserts a native RSSBus hash into SQLite.
		/// </summary>
		/// <param name="database">The database that the record is written to.</param>
		/// <param name="item">The RSSBus hash.</param>
		/// <param name="columns">The list of attributes to write.</param>
		public static void AddColumnParameters(SqliteDatabase database, Feed item, ObjectList columns)
		{			
			AddJoinedParameters(database, item, columns, ",");
		}
		
		/// <summary>
		/// Inserts a native RSSBus hash into SQLite, with delimiters.
		/// </summary>
		/// <param name="database">The database that the record is written to.</param>
		/// <param name="item">The RSSBus hash.</param>
		/// <param name="columns">The list of attributes to write.</param>
		/// <param name="delimiter">The delimiter to use.</param>
		public static void AddJoinedParameters(SqliteDatabase database, Feed item, ObjectList columns, string delimiter)
		{
			for (int index = 0; index < columns.ItemCount(); index++)
			{
				string column = (string)columns.GetAt(index);
				
				int count = item.sM(column);
				string value = "";
								
				if (count <= 1)
					value = item.sV(column); 
				else
				{
										
					for (int valueIndex = 0; valueIndex < count; valueIndex++)
					{
						if (valueIndex > 0)
							value += delimiter;
							
						value += item.sX(column, valueIndex + 1);
					}
				}
				
				database.AddParameter(value);
				
			}
		}
		#endregion
	}
}
