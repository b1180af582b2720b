/*
 * Lists the columns of one table. Exec opens a connection through SqliteConnector from the
 * provider, conn, user and password inputs, reads column descriptions for the table input through
 * SchemaColumnReader, and pushes one output item per column with its name, type, size, key flag
 * and nullability. Any failure is rethrown as an RSBException, and the connection is closed
 * afterwards if it is still open.
 */
namespace MelmeTro.DbOps
{
using QuadeRix;
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;

using MelmeTro.ScpportOps;

public class ListColumns : DbOperationBase, RSBOperation
{
    public string Info()
    {
        string[] parts = new string[7]
        {
            ListColumnsInfo,
            BuildDriverInputs("db", "", true, true, true),
            TableInput,
            BuildNamespaceInput("db", "DbOps", ""),
            BuildOutputInput("db", ColumnNameAttr, ColumnNameText),
            BuildOutputInput("db", DataTypeAttr, DataTypeText),
            "</rsb:info>"
        };
        return DownloadFile.JoinStrings(parts, 378, 325);
    }
    public void Exec(RSBContext context)
    {
        object connection = null;
        object connector;
        string table;
        object reader;
        string[] message;
        bool check;
        try
        {
            try
            {
                connector = new SqliteConnector();
                ((SqliteConnector)connector).SetServer(GetProvider(context));
                ((SqliteConnector)connector).SetDatabase(context.GetInput("conn"));
                (connector as SqliteConnector).SetUser(context.GetInput("user"));
                (connector as SqliteConnector).SetPassword(context.GetInput("password"));
                ((SqliteConnector)connector).Open();
                // connection is assigned only after Open returns, so if opening fails it stays
                // null and the finally block has nothing to close.
                connection = (DbConnection)((SqliteConnector)connector).GetConnection();
                table = context.GetInput(TableAttr);
                reader = new SchemaColumnReader();
                foreach (SchemaColumnReader.ColumnInfo column in ((SchemaColumnReader)reader).GetColumns(connection as IDbConnection, table, context.GetInput("provider")))
                {
                    // Clearing the db attributes before each column keeps values set for the
                    // previous column off the next pushed item.
                    context.GetOutputItem().ClearAttrs("db");
                    context.SetOutput(ColumnNameAttr, column.ColumnName);
                    context.SetOutput(DataTypeAttr, column.DbType);
                    context.SetOutput("columnsize", column.Size);
                    context.SetOutput("iskey", column.IsKey);
                    context.SetOutput(NullableAttr, column.AllowNull);
                    message = new string[5]
                    {
                        "Column ",
                        column.ColumnName,
                        " is of type ",
                        column.DbType,
                        "."
                    };
                    // The item is pushed under the column name, together with a short text built
                    // from the column's name and type.
                    context.PushItem(column.ColumnName, DownloadFile.JoinStrings(message, 741, 730));
                }
            }
            catch (Exception exception)
            {
                // Exceptions from opening, reading or pushing are all wrapped with the
                // "db:ListColumns" code and a message built from the original exception's message.
                throw new RSBException("db:ListColumns", TransferPump.ReplaceText<string, string, string>("Error listing columns [", ExceptionMessageReader.GetExceptionMessage<Exception>(exception, 468, 391), "].", (char)153, (char)146));
            }
        }
        finally
        {
            // Runs after the rethrow in catch as well, so the connection is released whether
            // listing succeeded or failed.
            check = (connection as IDbConnection) != null && (connection as IDbConnection).State != ConnectionState.Closed;
            if (check)
            {
                ((IDbConnection)connection).Close();
            }
        }
    }
}
}
