namespace SqliteOpsx
{
    /// <summary>
    /// An UPSERT statement: written like INSERT, it inserts the row or updates the one that is there.
    /// </summary>
    public class GD : InsertStatement
    {
        public GD(SqlParser parser)
            : base(parser)
        {
            this.Keyword = "UPSERT";
        }
    }
}
