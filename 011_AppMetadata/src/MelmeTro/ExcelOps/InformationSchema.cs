using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Security.Permissions;
using RSBCSharpLib;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    ///   An information schema for an Excel workbook.
    /// </summary>
    public class InformationSchema
    {
        /// <summary>
        ///   Gets the list of worksheets for the connection.
        /// </summary>
        /// <param name="connection">The open database connection.</param>
        /// <returns>The names of the worksheets.</returns>
        public IEnumerable<string> GetTables(OleDbConnection connection)
        {
            // The restrictions array filters on catalog, schema, table name and type; only the
            // fourth is set, so every object of type TABLE is returned.
            var dataTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] {null, null, null, "TABLE"});
            // The schema table is fetched once before the first yield, so enumeration runs against
            // a snapshot rather than the live connection.
            foreach (DataRow t in dataTable.Rows)
                yield return (string) t["TABLE_NAME"];
        }
    }
}
