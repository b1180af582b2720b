namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a statement whose SQL text is given as it is.
    ///////////////////////////////////////////////////////////////////////////

    // Holds the command text of the generic command-tree generator.
    internal class RawStatement : SqlParserBase {

        public string CommandText;

        public RawStatement(string commandText) {
            CommandText = commandText;
        }

        public override string ToSqlWith(NameFormatter formatter) {
            return CommandText;
        }

        protected internal override SqlParserBase Clone() {
            return new RawStatement(CommandText);
        }
    }
}
