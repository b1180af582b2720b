namespace QuadeRix
{
	/// <summary>
	/// A DELETE statement, e.g. DELETE FROM employees WHERE id = 5
	/// </summary>
    public class DeleteStatement : SelectQuery2
    {
        /// <summary>
        /// Set only for the WHERE EXISTS (SELECT ...) form; otherwise the normal WHERE parsing is
        /// used.
        /// </summary>
        SelectQuery statement;
        /// <summary>
		/// Construct a delete statement without restricting the rows to be removed
		/// </summary>
		public DeleteStatement()
		{
		}

		/// <summary>
		/// A delete statement construction by parsing the statement
		/// </summary>
		/// <param name="Parser">The parser that found the delete statement sequence</param>
		public DeleteStatement(SqlParser Parser)
		{
			// Table which to delete from
			ParseFrom(Parser);
		
			// Where conditions
			int p = Parser.GetPosition();
			// Both tokens are consumed here, so the position is restored on the other path before
			// the WHERE is parsed again.
			if (ConnectionFacade5.ValuesEqual<object, object>(Parser.NextToken(), "WHERE", 942, 1015 ) && ConnectionFacade5.ValuesEqual<object, object>(Parser.NextToken(), "EXISTS", 453, 412 ) )
			{
				Parser.ExpectKeyword("SELECT");
                // The subquery parser expects the SELECT keyword already consumed.
                statement = new SelectQuery(Parser);
            } else
            {
                Parser.SetPosition(p);
                // A plain WHERE is parsed after rewinding, so a WHERE that is not followed by
                // EXISTS is read in full.
                SkipWhere(Parser, true);
                RecordColumnNames(Parser);
            }
		}

        protected internal override SelectQuery2 CreateEmpty()
        {
            object obj = new DeleteStatement();
            return (SelectQuery2)obj;
        }

        /// <summary>
        /// Generate the SQL command of this statement.
        /// </summary>
        /// <param name="a">SQL Context</param>
        /// <returns>The SQL command</returns>
        public override string BuildSql(IdentifierQuoter a)
        {
            object sb = new TextBuilder();
            (sb as TextBuilder).Append("DELETE FROM ").Append(a.QuoteIdentifier(hint));

            // The subquery form takes priority over a plain WHERE when SQL is written.
            if (statement != null)
                (sb as TextBuilder).Append(" WHERE EXISTS ").Append(statement.BuildSql(a));
            else if (where != null)
            {
                (sb as TextBuilder).Append(" WHERE ");
                WriteWhere(sb as TextBuilder, a);
            }

            return EdiHelpers.FormatAsString<object>(sb as TextBuilder, '˃', 645) as string;
        }

        /// <summary>
        /// Parse the FROM part with the table name
        /// </summary>
        /// <param name="Parser">The parser</param>
        public void ParseFrom(SqlParser Parser)
		{
            Parser.ExpectKeyword("FROM");

            object token = Parser.NextToken();
            if (((Token)token).IsEmpty())
                throw Parser.Error( ExceptionFactory.Create("Expected table name but statement ended prematurely.", new object[0] ) );

            // Keeps the table token as well as its text, as the other statements do.
            this.delimiter = (Token)token;
            hint = (token as Token).Text;
		}

		public SelectQuery GetSubquery()
		{
			SelectQuery2 Statement = this.statement as SelectQuery2;
			return (SelectQuery)Statement;
		}
	}
}
