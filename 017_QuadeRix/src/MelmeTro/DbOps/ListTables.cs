/*
 * Lists the tables visible through a database connection. Exec opens the connection through
 * SqliteConnector from the provider, conn, user and password inputs, loads the "Tables" schema
 * collection, restricted by the Schema input when one is given, and turns each schema row into one
 * output item. For every row it walks the collection's columns and copies the values of TABLE_NAME
 * or TBL_NAME, TABLE_TYPE, TABLE_SCHEMA and TABLE_CATALOG into the name, type, schema and catalog
 * attributes. Errors are rethrown as an RSBException, and the connection is closed in every case.
 */
namespace MelmeTro.DbOps
{
using QuadeRix;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;

using MelmeTro.DatabaseOps;
using MelmeTro.includes;
using MelmeTro.ScpportOps;

public class ListTables : DbOperationBase, RSBOperation
{
    /// <summary>
    /// This operation uses BuildSourceInput instead of the driver inputs used by the other
    /// operations, and adds a Schema input; the fragments are joined in array order.
    /// </summary>
    public string Info()
    {
        string[] parts = new string[9]
        {
            ListTablesInfo,
            BuildSourceInput("db", ""),
            "<input name='Schema' desc='The name of a schema, only for Oracle.'/>",
            this.BuildNamespaceInput("db", "DbOps", ""),
            BuildOutputInput("db", NameAttr, TableNameText),
            BuildOutputInput("db", TypeAttr, TableTypeText),
            BuildOutputInput("db", SchemaAttr, TableSchemaText),
            BuildOutputInput("db", CatalogAttr, TableCatalogText),
            "</rsb:info>"
        };
        return DownloadFile.JoinStrings(parts, 65, 126);
    }
    public void Exec(RSBContext context)
    {
        // Declared outside both try blocks so the outer finally can close it; it stays null if
        // Open fails.
        IDbConnection connection = null;
        object provider = GetProvider(context);
        object connector;
        DataTable tables;
        string schema;
        DataRow row;
        DataColumn column;
        bool check;
        try
        {
            try
            {
                connector = new SqliteConnector();
                (connector as SqliteConnector).SetServer(provider as string);
                (connector as SqliteConnector).SetDatabase(context.GetInput("conn"));
                ((SqliteConnector)connector).SetUser(context.GetInput("user"));
                (connector as SqliteConnector).SetPassword(context.GetInput("password"));
                ((SqliteConnector)connector).Open();
                connection = (DbConnection)((SqliteConnector)connector).GetConnection();
                tables = null;
                schema = context.GetInput("Schema");
                // With no Schema input the whole "Tables" collection is loaded; otherwise a
                // one-element restriction array holding the schema is passed along with the
                // collection name.
                check = !FileUtils.IsNullOrEmpty(schema);
                string[] restrictions;
                if (!check)
                {
                    tables = (DataTable)DbSchemaLoaderBase.LoadSchemaTable<DbConnection, string>(connection as DbConnection, "Tables", (char)508, (char)434);
                }
                else
                {
                    DbConnection dbConnection = connection as DbConnection;
                    string collection = "Tables";
                    restrictions = new string[1]
                    {
                        schema
                    };
                    tables = (DataTable)LocalFolders_rst.GetSchemaTable<DbConnection, string>(dbConnection, collection, restrictions, '\u0093', '\u008F');
                }
                // The row enumerator is disposed in the finally below when it implements
                // IDisposable, even if an output call throws midway through the rows.
                IEnumerator rows = CleanFunction.GetRowEnumerator<InternalDataCollectionBase>(SqrtPiImplementation.k<DataTable>(tables, '\u0399', '\u03CB'), '\u0192', 423) as IEnumerator;
                IEnumerator columns;
                IDisposable disposable;
                try
                {
                    while (rows.MoveNext())
                    {
                        row = (DataRow)rows.Current;
                        // Each row starts from cleared db attributes with type set to "Table", so
                        // a row whose TABLE_TYPE is missing or not a string keeps the "Table"
                        // value.
                        context.GetOutputItem().ClearAttrs("db");
                        context.SetOutput(TypeAttr, "Table");
                        // The column enumerator is rebuilt for every row because each row is
                        // checked against all columns of the collection.
                        columns = CleanFunction.GetRowEnumerator<InternalDataCollectionBase>(ResultSinkBase.GetColumns<DataTable>(tables, 182, '\u0084'), '5', 0) as IEnumerator;
                        try
                        {
                            while (columns.MoveNext())
                            {
                                column = (DataColumn)columns.Current;
                                // A column sets an attribute only when its name matches and the
                                // row's value is a string; a DBNull value fails the is string test
                                // and leaves that attribute unset for this row.
                                check = !TextHelper2.Matches<string, string>(EnumParser.I<string>(UpperFunction.ReadColumnName<DataColumn>(column, 696, 695), 65, 72), "TABLE_NAME", 614, 593) || !(AutomationService.GetRowValue<string, DataRow>(row, "TABLE_NAME", 421, 403) is string);
                                if (!check)
                                {
                                    context.SetOutput(NameAttr, (string)AutomationService.GetRowValue<string, DataRow>(row, "TABLE_NAME", 953, 911));
                                }
                                else
                                {
                                    // TBL_NAME is a second name column; when present with a string
                                    // value it writes the same name attribute as TABLE_NAME.
                                    check = !TextHelper2.Matches<string, string>(EnumParser.I<string>(UpperFunction.ReadColumnName<DataColumn>(column, 684, 675), 824, 817), "TBL_NAME", 114, 69) || !(AutomationService.GetRowValue<string, DataRow>(row, "TBL_NAME", 306, 260) is string);
                                    if (!check)
                                    {
                                        context.SetOutput(NameAttr, (string)AutomationService.GetRowValue<string, DataRow>(row, "TBL_NAME", 51, 5));
                                    }
                                    else
                                    {
                                        // A string TABLE_TYPE sets the type attribute a second
                                        // time, after the "Table" value written at the start of
                                        // the row.
                                        check = !TextHelper2.Matches<string, string>(EnumParser.I<string>(UpperFunction.ReadColumnName<DataColumn>(column, 592, 607), 878, 871), "TABLE_TYPE", 992, 983) || !(AutomationService.GetRowValue<string, DataRow>(row, "TABLE_TYPE", 960, 1014) is string);
                                        if (!check)
                                        {
                                            context.SetOutput(TypeAttr, (string)AutomationService.GetRowValue<string, DataRow>(row, "TABLE_TYPE", 809, 799));
                                        }
                                        else
                                        {
                                            check = !TextHelper2.Matches<string, string>(EnumParser.I<string>(UpperFunction.ReadColumnName<DataColumn>(column, 789, 794), 741, 748), "TABLE_SCHEMA", 408, 431) || !(AutomationService.GetRowValue<string, DataRow>(row, "TABLE_SCHEMA", 438, 384) is string);
                                            if (!check)
                                            {
                                                context.SetOutput(SchemaAttr, (string)AutomationService.GetRowValue<string, DataRow>(row, "TABLE_SCHEMA", 227, 213));
                                            }
                                            else
                                            {
                                                // The catalog value is read straight through the row
                                                // indexer once the same name and string checks have
                                                // passed.
                                                check = !TextHelper2.Matches<string, string>(EnumParser.I<string>(UpperFunction.ReadColumnName<DataColumn>(column, 681, 678), 387, 394), "TABLE_CATALOG", 407, 416) || !(AutomationService.GetRowValue<string, DataRow>(row, "TABLE_CATALOG", 918, 928) is string);
                                                if (!check)
                                                {
                                                    context.SetOutput(CatalogAttr, (string)row["TABLE_CATALOG"]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            disposable = columns as IDisposable;
                            check = disposable != null;
                            if (check)
                            {
                                disposable.Dispose();
                            }
                        }
                        // One item is pushed per schema row, after all of its columns have been
                        // examined.
                        context.PushItem();
                    }
                }
                finally
                {
                    disposable = rows as IDisposable;
                    check = disposable != null;
                    if (check)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one while loading the schema, is rethrown with the
                // "db:ListTables" code and the original message in brackets.
                throw new RSBException("db:ListTables", "Error listing tables [" + e.Message + "].");
            }
        }
        finally
        {
            // Runs after the rethrow as well, closing the connection whenever it was opened and is
            // not already closed.
            check = (connection as DbConnection) != null && (connection as DbConnection).State != ConnectionState.Closed;
            if (check)
            {
                ((DbConnection)connection).Close();
            }
        }
    }
}
}
