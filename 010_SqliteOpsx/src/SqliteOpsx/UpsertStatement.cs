namespace SqliteOpsx
{
    /// <summary>
    /// An UPSERT statement: written like INSERT, it inserts the row or updates the one that is there.
    /// </summary>
    public class UpsertStatement : InsertStatement
    {
        public UpsertStatement(SqlParser parser)
            : base(parser)
        {
            this.Keyword = "UPSERT";
        }
    }
}
