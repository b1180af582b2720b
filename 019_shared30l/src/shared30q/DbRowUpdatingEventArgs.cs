/*
 * Sealed subclass of RowUpdatingEventArgs that adds nothing; its constructor passes the row,
 * command, statement type and mapping to the base.
 */
using System.Data;
using System.Data.Common;

namespace shared30q
{
    /// <summary>
    /// 行更新已启动事件的参数
    /// </summary>
    internal sealed class DbRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public DbRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) : base(row, command, statementType, tableMapping)
        {
        }
    }
}
