using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;

namespace FormulaEngine
{
    /// <summary>
    /// A single point of contact for accessing spreadsheet files.
    /// </summary>
    internal class DatabaseHelper
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated; every member is static.
        /// </summary>
        private DatabaseHelper()
        {
        }

        /// <summary>
        /// Use this method to retrieve a connection to a spreadsheet file (.xls or .xlsx file).
        /// </summary>
        /// <param name="pathToFile">Path to the spreadsheet file.</param>
        /// <param name="connectionString">A string to be passed into a DbConnection object before attempting to open the file.  This string includes options like whether to treat the first data row as the header.</param>
        public static DatabaseAccess CreateConnection(string pathToFile, string connectionString)
        {
            DatabaseAccess access = new DatabaseAccess(pathToFile, connectionString);
            return access;
        }

        /// <summary>
        /// Use this method to retrieve table names from a spreadsheet file (.xls or .xlsx file).  Each spreadsheet is listed as a table name with a "$" on the end of the string.
        /// </summary>
        /// <param name="connection">Connection to the open spreadsheet Workbook.</param>
        public static string[] GetTableNames(DbConnection connection)
        {
            List<string> tableNames = new List<string>();
            DataTable schema = connection.GetSchema("Tables");
            string columnName = "TABLE_NAME";
            // Providers name the schema column differently, so TABLE_NAME is tried first and NAME
            // is the fallback.
            if (!schema.Columns.Contains(columnName))
            {
                columnName = "NAME";
            }
            // If neither column exists the result is an empty array rather than an exception.
            if (schema.Columns.Contains(columnName))
            {
                foreach (DataRow row in schema.Rows)
                {
                    tableNames.Add(row[columnName].ToString());
                }
            }
            string[] result = tableNames.ToArray();
            return result;
        }

        /// <summary>
        /// Check if a worksheet exists in the open spreadsheet Workbook.  The comparison ignores case.
        /// </summary>
        /// <param name="connection">Connection to the open spreadsheet Workbook.</param>
        /// <param name="sheetName">The name of the worksheet we are checking exists.</param>
        public static bool TableExists(DatabaseAccess connection, string sheetName)
        {
            // Opens the connection only if it is closed and leaves it open afterwards; closing it
            // is the caller's job.
            if (connection.IsClosed()) connection.Open();
            string[] tableNames = connection.GetTables();
            foreach (string tableName in tableNames)
            {
                // Names are compared without regard to case, so "Sheet1$" matches "SHEET1$".
                if (TextHelper.EqualsIgnoreCase(tableName, sheetName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve a SELECT SQL query string.
        /// </summary>
        /// <param name="connection">Connection used to format the sheet name.</param>
        /// <param name="sheetName">The name of the worksheet we are querying.</param>
        /// <param name="whereClause">A filtering clause to follow the WHERE keyword.</param>
        public static string BuildSelectQuery(DatabaseAccess connection, string sheetName, string whereClause)
        {
            // The sheet name goes through FormatIdentifier, but whereClause is appended verbatim,
            // so callers must pass text that is already valid SQL for the provider.
            string query = "SELECT * FROM " + connection.FormatIdentifier(sheetName);
            // Both null and an empty string mean no filter; whitespace-only text still adds a
            // WHERE keyword.
            if (whereClause != null && !whereClause.Equals(""))
            {
                query += " WHERE " + whereClause;
            }
            return query;
        }

        /// <summary>
        /// Delete a worksheet in an open spreadsheet Workbook.
        /// </summary>
        /// <param name="connection">Connection to the open spreadsheet Workbook.</param>
        /// <param name="sheetName">The name of the worksheet to delete.</param>
        public static void DropTable(DatabaseAccess connection, string sheetName)
        {
            if (connection.IsClosed()) connection.Open();
            // Dropping a missing sheet is a silent no-op, so callers cannot tell whether anything
            // was removed.
            if (!TableExists(connection, sheetName)) return;
            string statement = "DROP TABLE " + connection.FormatIdentifier(sheetName);
            connection.PrepareCommand(statement, false);
            connection.ExecuteNonQuery();
        }

        /// <summary>
        /// Execute a SQL statement against the open spreadsheet Workbook.
        /// </summary>
        /// <param name="connection">Connection to the open spreadsheet Workbook.</param>
        /// <param name="statement">The SQL statement to execute.</param>
        public static void ExecuteStatement(DatabaseAccess connection, string statement)
        {
            if (connection.IsClosed()) connection.Open();
            connection.PrepareCommand(statement, false);
            connection.ExecuteNonQuery();
        }

        /// <summary>
        /// Execute a SQL statement with a list of parameter values within the scope of an open connection.
        /// </summary>
        /// <param name="connection">Connection to the open spreadsheet Workbook.</param>
        /// <param name="statement">The SQL statement to execute.</param>
        /// <param name="values">The values passed to the statement as string parameters.</param>
        public static void ExecuteBatch(DatabaseAccess connection, string statement, ObjectList3 values)
        {
            if (connection.IsClosed()) connection.Open();
            connection.PrepareCommand(statement, false);
            // One string parameter is added per value, in list order, so the count and order must
            // match the placeholders in the statement.
            for (int index = 0; index < values.CountItems(); index++)
            {
                // Every value is bound as DefaultStringType whatever its actual type.
                connection.AddParameter(DatabaseAccess.DefaultStringType, values.GetItem(index));
            }
            // The statement runs once with all parameters bound; an empty list runs it with no
            // parameters.
            connection.ExecuteNonQuery();
        }
    }
}
