/*
 * Reads table schemas: SetContext stores the connection as the base options, ReadSchema returns
 * the reader's schema table, and QueryTable passes the table name and columns to the db worker.
 */
using System.Data;

namespace App.Archiving
{
    internal abstract class TableSourceReader : CacheDatabase
    {
        protected internal void SetContext(ConnectionHandle connection)
        {
            base.options = connection;
        }

        internal virtual DataTable ReadSchema(QueryStatement statement, IDataReader datareader, ParamList<ParamDescriptor> parameters)
        {
            DataTable dt = datareader.GetSchemaTable();
            return dt;
        }

        public DataTable QueryTable(string tablename, string[] columns)
        {
            DataTable dt = this.GetDbWorker().GetWorkSheetSchemas(tablename, columns);
            return dt;
        }
    }
}
