/*
 * Lists table names from an OLE DB connection's schema, restricted to entries of type TABLE;
 * because the method is an iterator, the schema query runs only when enumeration starts.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;

namespace MelmeTro.ExcelOps
{
    public class InformationSchema
    {
        public IEnumerable<string> GetTables(OleDbConnection connection)
        {
			DataTable dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

			foreach (DataRow dr in dt.Rows)
			{
                string tableName = (string)dr["TABLE_NAME"];

                yield return tableName;
			}
		}
    }
}
