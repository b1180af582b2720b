namespace QuadeRix
{
	/// <summary>
	/// A DROP-statement, e.g. DROP TABLE employees
	/// </summary>
    public class DropTableStatement : SelectQuery2
    {
        public bool ifExists = false;
        /// <summary>
        /// Construct an empty DROP TABLE statement.
        /// </summary>
        public DropTableStatement()
        {
        }

        /// <summary>
        /// Construct by parsing a statement
        /// </summary>
        public DropTableStatement(SqlParser Parser)
        {
            // The DROP keyword is consumed by the caller.
            Parser.ExpectKeyword("TABLE");
            ParseTableName(Parser);
        }

        protected internal override SelectQuery2 CreateEmpty()
		{
			// This copy keeps the table name and the IF EXISTS flag, unlike
			// DeleteStatement.CreateEmpty, which returns a blank statement.
			SelectQuery2 Clone = new DropTableStatement();
			(Clone as DropTableStatement).ifExists = ifExists;
			(Clone as DropTableStatement).hint = hint;
			((DropTableStatement)Clone).delimiter = this.delimiter;

			return Clone as DropTableStatement;
		}

        /// <summary>
        /// Parse the part after "DROP TABLE"
        /// </summary>
        /// <param name="Parser">The parser</param>
        private void ParseTableName(SqlParser Parser)
		{
			object token = Parser.NextToken();
			if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "IF", 394, 467 ) )
			{
				Parser.ExpectKeyword("EXISTS");
				ifExists = true;
				
				token = Parser.NextToken();
			 } 
			// Catches "DROP TABLE" or "DROP TABLE IF EXISTS" with nothing after it.
			if ((token as Token).IsEmpty())
					throw Parser.Error( ExceptionFactory.Create("Expected table name but statement ended prematurely.", new object[0] ) );
			
			hint = (token as Token).Text;
			this.delimiter = (Token)token;
		}

        /// <summary>
        /// Generate the SQL command of this statement.
        /// </summary>
        /// <param name="Context">SQL Context</param>
        /// <returns>The SQL command</returns>
        public override string BuildSql(IdentifierQuoter Context)
		{
			object SB = new TextBuilder();

			(SB as TextBuilder).Append("DROP TABLE ");

			// The leading space here, after "DROP TABLE ", gives two spaces, e.g. "DROP TABLE  IF
			// EXISTS [t]".
			if (ifExists)
				(SB as TextBuilder).Append(" IF EXISTS ");

			(SB as TextBuilder).Append(Context.QuoteIdentifier(hint));

			return EdiHelpers.FormatAsString<object>(SB as TextBuilder, 'ʙ', 735) as string;
		}
	}
}
