namespace Community.CsharpSqlite.SQLiteClient
{
    public partial class SqliteParameterCollection
    {
        /// <summary>
        /// A parsed statement, or the error that parsing it gave.
        /// </summary>
        internal sealed class ParseResult
        {
            internal System.Exception Error;
            internal DbOperations.SelectQuery2 Statement;
        }
    }
}
