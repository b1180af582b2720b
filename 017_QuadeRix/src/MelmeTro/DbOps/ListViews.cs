/*
 * Lists the database's views as output items. Info assembles the operation description from the
 * description text, the source and namespace inputs, and the name, type, schema and catalog
 * outputs. Exec opens a connection through SqliteConnector, reads the ADO.NET "Views" schema
 * collection, and pushes one item per view that has a name. VIEW_* columns overwrite, while
 * TABLE_* columns only fill values that are still empty, so VIEW_* values win whatever the column
 * order. Any failure is rethrown as RSBException carrying the original message, and the connection
 * is closed in finally.
 */
using System;
using System.Data;
using System.Data.Common;

using MelmeTro;
using QuadeRix;

namespace MelmeTro.DbOps
{
	/// <summary>
	/// A operation for "db:Views".
	/// </summary>
	public class ListViews : DbOperationBase, RSBOperation
	{
		public string Info()
		{
			string[] parts = new string[8];
			parts[0] = ListViewsInfo;
			parts[1] = BuildSourceInput("db", "");
			parts[2] = BuildNamespaceInput("db", "DbOps", "");
			parts[3] = BuildOutputInput("db", NameAttr, TableNameText);
			parts[4] = BuildOutputInput("db", TypeAttr, TableTypeText);
			parts[5] = BuildOutputInput("db", SchemaAttr, TableSchemaText);
			parts[6] = BuildOutputInput("db", CatalogAttr, TableCatalogText);
			parts[7] = "</rsb:info>";
			return MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 622, 593) as string;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		public void Exec(RSBContext context)
		{
			IDbConnection inner = null;
			// The provider is cast to string later, both to pass it as the server and to compare
			// it with the MySQL client name.
			System.Object provider = GetProvider(context);

			try
			{
				SqliteConnector connector = new SqliteConnector();
				connector.SetServer((string)provider);
				connector.SetDatabase(context.GetInput("conn"));
				connector.SetUser(context.GetInput("user"));
				connector.SetPassword(context.GetInput("password"));
				connector.Open();
				// inner is declared outside the try so that finally can close whatever connection
				// was opened.
				inner = (DbConnection)connector.GetConnection();

				DataTable views = ((DbConnection) inner).GetSchema("Views");

				foreach (DataRow view in views.Rows)
				{
					// Clearing the attributes for each row keeps the previous view's values out of
					// this item; the type defaults to "View" until the row supplies its own.
					context.GetOutputItem().ClearAttrs("db");
					context.SetOutput(TypeAttr, "View");

					string name = null;
					string type = null;
					string schema = null;
					string catalog = null;

					foreach (DataColumn col in views.Columns)
					{
						// The is-string test skips DBNull cells, so an empty cell never overwrites
						// or sets a value.
						if (col.ColumnName.Equals("VIEW_NAME") && view["VIEW_NAME"] is string)
						{
							name = (string)view["VIEW_NAME"];
						}
						else if (col.ColumnName.Equals("VIEW_TYPE") && view["VIEW_TYPE"] is string)
						{
							type = (string)view["VIEW_TYPE"];
						}
						else if (col.ColumnName.Equals("VIEW_SCHEMA") && view["VIEW_SCHEMA"] is string)
						{
							schema = (string)view["VIEW_SCHEMA"];
						}
						else if (col.ColumnName.Equals("VIEW_CATALOG") && view["VIEW_CATALOG"] is string)
						{
							catalog = (string)view["VIEW_CATALOG"];
						}
						else if (col.ColumnName.Equals("TABLE_NAME") && view["TABLE_NAME"] is string && String.IsNullOrEmpty(name))
						{
							name = (string)view["TABLE_NAME"];
						}
						else if (col.ColumnName.Equals("TABLE_TYPE") && view["TABLE_TYPE"] is string && String.IsNullOrEmpty(type))
						{
							type = (string)view["TABLE_TYPE"];
						}
						else if (col.ColumnName.Equals("TABLE_SCHEMA") && view["TABLE_SCHEMA"] is string && String.IsNullOrEmpty(schema))
						{
							schema = (string)view["TABLE_SCHEMA"];
						}
						else if (col.ColumnName.Equals("TABLE_CATALOG") && view["TABLE_CATALOG"] is string && String.IsNullOrEmpty(catalog))
						{
							catalog = (string)view["TABLE_CATALOG"];
						}
					}

					// With the MySQL provider, rows whose schema differs from the connection's
					// current database are skipped, compared case-insensitively; for example,
					// Database "shop" keeps schema "Shop" and skips "mysql", and rows with an
					// empty schema are kept.
					if (((String)provider).ToLower().Equals("mysql.data.mysqlclient"))
					{
						if (!String.IsNullOrEmpty(schema) && !schema.ToLower().Equals(((DbConnection) inner).Database.ToLower()))
						{
							continue;
						}
					}

					if (!String.IsNullOrEmpty(name))
						context.SetOutput(NameAttr, name);

					if (!String.IsNullOrEmpty(type))
						context.SetOutput(TypeAttr, type);

					if (!String.IsNullOrEmpty(schema))
						context.SetOutput(SchemaAttr, schema);

					if (!String.IsNullOrEmpty(catalog))
						context.SetOutput(CatalogAttr, catalog);

					// Rows without a name are never pushed; their attributes are cleared on the
					// next pass.
					if (!String.IsNullOrEmpty(name))
						context.PushItem();
				}
			}
			catch (System.Exception ex)
			{
				throw new RSBException("db:ListTables", "Error listing tables [" + ex.Message + "].");
			}
			finally
			{
				// The type test also covers Open failing, when inner is still null and there is
				// nothing to close.
				if (inner is DbConnection && ((DbConnection)inner).State != ConnectionState.Closed)
					((DbConnection) inner).Close();
			}
		}
	}
}
