/*
 * Adds to TableCache the ability to bind an owning CacheConnection and to read schema tables,
 * either from an open data reader or through the driver.
 */
using System.Data;

namespace App.Metadata
{
	internal abstract class SchemaProviderBase : TableCache
	{
		protected internal void SetOwner(CacheConnection owner)
		{
			this.q = owner;
		}

		/// <summary>
		/// The base version ignores the query and parameters and returns the reader's own schema
		/// table; overrides may use them.
		/// </summary>
		internal virtual DataTable ReadSchemaTable(CacheDefinition query, IDataReader reader, ItemList<NamedValue> parameters)
		{
			DataTable schema = reader.GetSchemaTable();
			return schema;
		}

		public DataTable LoadSchema(string collectionName, string[] restrictions)
		{
			// The collection name and restrictions go unchanged to the driver.
			DataTable schema = this.GetDriver().I(collectionName, restrictions);
			return schema;
		}
	}
}
