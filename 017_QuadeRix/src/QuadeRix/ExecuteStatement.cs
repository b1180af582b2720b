/*
 * Parses an EXEC statement naming a stored procedure and a comma-separated list of arguments, then
 * writes it back out as SQL. The parsing constructor reads the procedure name into hint and
 * delimiter, then turns each argument into an entry in the inherited columns list. Each entry
 * pairs a parameter name with a value token. BuildSql reads that same list back, writing each
 * entry as "name = value". Arguments can be positional or "name = value", and both forms can
 * appear in one statement. When a name or value must be generated, the shared parameterCounter
 * supplies it and is then incremented.
 */
namespace QuadeRix
{
	/// <summary>
	/// Execute statement: calls a stored procedure
	/// </summary>
	public class ExecuteStatement : SelectQuery2
	{
		/// <summary>
		/// Construct an empty statement
		/// </summary>
		public ExecuteStatement()
		{
		}

        /// <summary>
        /// Construct an EXEC statement.
        /// </summary>
        /// <param name="Parser">The parser containing the EXEC statement</param>
        public ExecuteStatement(SqlParser Parser)
        {
            // The name must be read first: it stores hint and delimiter, and ParseArguments starts
            // at the token right after it.
            ParseProcedureName(Parser);
            ParseArguments(Parser);
        }

        /// <summary>
        /// Generate the SQL command of this statement.
        /// </summary>
        /// <param name="Context">SQL Context</param>
        /// <returns>The SQL command</returns>
        public override string BuildSql(IdentifierQuoter Context)
		{
			object SB = new TextBuilder();

			((TextBuilder)SB).Append("EXEC ").Append(Context.QuoteIdentifier(hint)).Append(" ");

			// Arguments are joined with ", ". With no arguments the output still ends in the space
			// that follows the procedure name.
			for (int i = 0; i < columns.GetItemCount(); i++)
			{
				if (i > 0)
					((TextBuilder)SB).Append(", ");

				((TextBuilder)SB).Append(Context.QuoteIdentifier(columns.GetAt(i).Alias)).Append(" = ");

                // Parameter tokens are resolved through the context; any other token is formatted
                // by the parser's token formatter.
                if (columns.GetAt(i).Transport.IsParameter())
                    (SB as TextBuilder).Append(columns.GetAt(i).Transport.Resolve(Context));
                else
                (SB as TextBuilder).Append(SqlParser.FormatToken(columns.GetAt(i).Transport, Context));
            }

			return EdiHelpers.FormatAsString<object>(SB as TextBuilder, 'ȹ', 639) as string;
		}

        /// <summary>
        /// Parse the stored procedure name
        /// </summary>
        /// <param name="Parser">The parser parsing the EXEC</param>
        private void ParseProcedureName(SqlParser Parser)
        {
            // Parse the function
            object func = Parser.NextToken();
            if ((func as Token).IsEmpty())
                throw Parser.Error( ExceptionFactory.Create("Expected stored procedure name but statement ended prematurely.", new object[0] ) );
            // Both the token and its text are kept, and BuildSql quotes hint as the procedure
            // name.
            this.delimiter = (Token)func;
            hint = ((Token)func).Text;
        }

        /// <summary>
        /// Parse the named arguments (i.e. procedure parameters)
        /// </summary>
        /// <param name="Parser">The parser</param>
        private void ParseArguments(SqlParser Parser)
        {
            // An empty argument list is accepted either at the end of input or at an empty next
            // token; the empty token is consumed so nothing is left behind.
            if (Parser.IsAtEnd())
                return;

            if (Parser.PeekToken().IsEmpty())
            {
                Parser.NextToken();
                return;
            }

            while (true)
            {
                object param;

                // This first token is the parameter name in the "name = value" form, and the value
                // itself in the positional form.
                param = Parser.NextToken();
                object param_e = param;

                if ((param as Token).IsEmpty())
                    throw Parser.Error( ExceptionFactory.Create("Expected parameter=value expression but statement ended prematurely.", new object[0]) );
                
                object eq = Parser.PeekToken();

                // Positional form: this token is the last one or is followed by a comma. Any other
                // next token is read as "name = value".
                if (Parser.IsAtEnd() || ConnectionFacade5.ValuesEqual<object, object>(eq as Token, ",", 211, 138 ) )
                {
                    // A State0 token stays the name, and its value token is built from "@" and its
                    // text unless it is already a parameter. Any other token stays the value, and
                    // it gets a generated name from parameterCounter.
                    if ( ((Token)param).Kind == ConnectionState2.State0 )
						param_e = new Token( ((Token)param).IsParameter() ? ((Token)param).Text : PathAndCryptoSupport.JoinPaths<string, string>( "@", ((Token)param).Text, 244, 211 ), ConnectionState2.State0 );
					else
                        param = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>( "@", parameterCounter ++, 489, 484 ), ConnectionState2.State0);
                }
                else
                    {
					// Expression mode

					// Read the '=' token
					eq = Parser.NextToken();
                    // The token after the name must be "=", and the token after that is the value.
                    // The checks below throw if either is empty or the first is not "=".
                    param_e = Parser.NextToken();

                    // Read the expression

                    if ((eq as Token).IsEmpty() || (param_e as Token).IsEmpty())
                    throw Parser.Error( ExceptionFactory.Create("Expected parameter=value expression but statement ended prematurely.", new object[0] ) );
                    
                    if (!ConnectionFacade5.ValuesEqual<object, object>((eq as Token), "=", 719, 662))
                    {
                        throw Parser.Error(ExceptionFactory.Create("Expected '=' but found '{0}'.", new object[1] { ((Token)eq).Text }));
                    }

                    // Placeholder value, generate a parameter name
                    if (ConnectionFacade5.ValuesEqual<object, object>( (Token)param_e, Token.Placeholder, 445, 484 ) )
                        param_e = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>( "@", parameterCounter ++, 500, 505), ConnectionState2.State0);
                }

                // Add the parameter
                columns.Add(new BusConnection9(((Token)param).Text, "", (Token)param_e));
                // Do we have more parameters?
                object d = Parser.PeekToken();
                // After each argument, an empty token ends the list and anything other than a
                // comma throws. The comma is consumed below so the next pass starts on the next
                // argument.
                if (((Token)d).IsEmpty()) break;
                if (!ConnectionFacade5.ValuesEqual<object, object>((Token)d, ",", 304, 361))
                {
                    throw Parser.Error(ExceptionFactory.Create("Expected ',', found '{0}'", new object[1] { ((Token)d).Text }));
                }

                Parser.NextToken();
            }
        }
	}
}
