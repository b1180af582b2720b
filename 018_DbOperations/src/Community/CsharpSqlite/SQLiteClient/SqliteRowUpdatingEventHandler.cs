/*
 * Handler delegate types for row-updating and row-updated events with standard ADO.NET event
 * arguments.
 */
namespace Community.CsharpSqlite.SQLiteClient
{
    public delegate void SqliteRowUpdatedEventHandler(object sender, System.Data.Common.RowUpdatedEventArgs e);
    public delegate void SqliteRowUpdatingEventHandler(object sender, System.Data.Common.RowUpdatingEventArgs e);
}
