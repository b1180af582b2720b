namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing the load of a whole table ahead of a memory query.
    ///////////////////////////////////////////////////////////////////////////

    // SELECT * FROM <table> [WHERE ...] /*EntityFramework Load MemoryQuery*/ - loads the rows
    internal class LoadStatement : SqlParserBase {

        public string CommandText = "";

        public LoadStatement() {}

        public override string ToSqlWith(NameFormatter formatter) {
            return CommandText;
        }

        protected internal override SqlParserBase Clone() {
            LoadStatement copy = new LoadStatement();
            copy.CommandText = CommandText;
            return copy;
        }
    }
}
