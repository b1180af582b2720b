using System;

namespace QuadeRix
{
	/// <summary>
	/// A CREATE TABLE statement, e.g. CREATE TABLE employees (id INT PRIMARY KEY)
	/// </summary>
	public class CreateTableStatement : SelectQuery2
	{
		/// <summary>Where a capture starts in the text; the last two arguments are not used.</summary>
		internal static int GetCaptureIndex<T0>(T0 capture, int key1, int key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Capture)(object)capture).Index;
		}

		internal sealed class ColumnLayout {
			internal BigIntegerValue First, Fourth, Second, Third;
		}
		/// <summary>
		/// The table columns
		/// </summary>
		public ListWrapper<ColumnDefinition> Columns = new ListWrapper<ColumnDefinition>();

        /// <summary>
        /// Is "IF NOT EXISTS" used?
        /// </summary>
        public bool ifNotExists = false;

		/// <summary>
		/// Construct an empty CREATE TABLE statement.
		/// </summary>
		public CreateTableStatement()
		{
		}

        /// <summary>
        /// Construct by parsing a statement
        /// </summary>
        /// <param name="Parser">The parser that contains the statement</param>
        public CreateTableStatement(SqlParser Parser)
		{
			// The CREATE keyword is already consumed by the caller, so parsing starts at TABLE.
			Parser.ExpectKeyword("TABLE");

			ParseTableName(Parser);
			// Order matters: the table name and optional IF NOT EXISTS must be read before the
			// opening parenthesis of the definitions.
			ParseDefinitions(Parser);
		}

        /// <summary>
        /// Parse the part between "CREATE TABLE" and "("
        /// </summary>
        /// <param name="Parser">The parser</param>
        private void ParseTableName(SqlParser Parser)
		{
			object token = Parser.NextToken();
			if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "IF", 606, 519 ) )
			{
				Parser.ExpectKeyword("NOT");
				Parser.ExpectKeyword("EXISTS");
				ifNotExists = true;
				
				// After IF NOT EXISTS the table name is the next token, so the token is re-read
				// here.
				token = Parser.NextToken();
			 } 
			 // An empty token marks the end of input, e.g. "CREATE TABLE IF NOT EXISTS" with
			 // nothing after it.
			 if (((Token)token).IsEmpty())
				throw Parser.Error(ExceptionFactory.Create("Expected table name but statement ended prematurely.", new object[0] ) );

			// Keeps the name token as well as its text, so later code can use either one.
			this.delimiter = token as Token;
			hint = ((Token)token).Text;
		}

		/// <summary>
		/// Parse the part between the parenthesis
		/// </summary>
		/// <param name="Parser">The parser</param>
		private void ParseDefinitions(SqlParser Parser)
		{
			Parser.Expect("(");

			// Parse the (optional) column definitions
			while (true)
			{
				// Peek, because we don't know if it's a column definition or constraint definition yet
				object token = Parser.PeekToken();

                // The token is only peeked, so a column parser that does not match still sees this
                // token as its first token.
                if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "PRIMARY", 232, 177 ) )
				{
					// This is a PRIMARY KEY constraint, currently the only constraint we support
					token = ParsePrimaryKey(Parser);
                }
                else if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "CONSTRAINT", 1018, 931 ) )
					throw Parser.Error(ExceptionFactory.Create("Constraint is not supported yet. Only the primary key can be used.", new object[0] ) );
				else
				token = ParseColumn(Parser);

				// Next we can either have a closing ), or a , to separate this definition for the next item
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, ")", 55, 110 ) )
				{
					// Yay, we're done!
				Parser.NextToken();
				// The closing parenthesis is consumed before leaving, so the trailing-token check
				// that follows sees only what comes after the definitions.
				break;
				} else
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, ",", 937, 1008 ) )
				{
					// There's more to come!
				Parser.NextToken();
				}
				else
				throw Parser.Error(ExceptionFactory.Create("Syntax error near [{0}]", new object[1] {((Token)token).Text } ) );
			}

			// Arf, a statement without any columns? That's not going to fly!
			object trailing = Parser.NextToken();
			// Anything after the closing parenthesis is rejected, e.g. "CREATE TABLE t (id INT) x"
			// fails on x.
			if (!((Token)trailing).IsEmpty())
				throw Parser.Error(ExceptionFactory.Create("Syntax error near [{0}]", new object[1] {((Token)trailing).Text } ) );
			// An empty list such as "CREATE TABLE t ()" parses up to here and is rejected only
			// now.
			if (Columns.GetItemCount() <= 0)
				throw Parser.Error(ExceptionFactory.Create("Expected column definition but statement ended prematurely.", new object[0] ) );
		}

		/// <summary>
		/// Parse the PRIMARY KEY constraint defintion and marks the corresponding columns as the primary key
		/// </summary>
		/// <param name="Parser">The parser</param>
		private Token ParsePrimaryKey(SqlParser Parser)
		{
			// Consumes the PRIMARY keyword that the caller only peeked.
			Parser.NextToken();
			Parser.Expect("KEY");
			Parser.Expect("(");

			object token = null;
			while (true)
			{
				token = Parser.NextToken();
                if (((Token)token).IsEmpty())
					throw Parser.Error(ExceptionFactory.Create("Expected primary key but statement ended prematurely.", new object[0] ) );

				bool Found = false;
				// A table-level key can name only columns defined earlier in the statement,
				// because the search covers only columns added so far.
				using (ListWrapperEnumerator<ColumnDefinition> columnEnumerator = (ListWrapperEnumerator<ColumnDefinition>)Columns.GetTypedEnumerator())
				{
					while (columnEnumerator.MoveNext())
					{
						object o = columnEnumerator.Current;
						// Column names are compared after both go through the same kind of
						// encoding, so the match does not depend on raw text alone.
						if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>( (o as ColumnDefinition).Name, 'ɇ', 604 ), TransferEventsBase.EncodeValue<string>( (token as Token).Text, 'Õ', 206 ), 670, 681  ) )
						{
	                        (o as ColumnDefinition).IsPrimaryKey = true;
							Found = true;
							break;
						}
					}
				}

				// An unknown column name in PRIMARY KEY(...) is an error, not a silent no-op.
				if (!Found)
					throw Parser.Error(ExceptionFactory.Create("No column definition [{0}].", new object[1] {((Token)token).Text } ) );

				token = Parser.PeekToken();
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, ",", 721, 648 ) )
				{
					// Suppress the comma and continue reading the definitions
					Parser.NextToken();
				} else
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, ")", 919, 974 ) )
				{
					// Suppress the end and exit the loop
					Parser.NextToken();
					// Returns the token after ")" without consuming it, so ParseDefinitions can
					// check it for "," or ")" just as it does after a column.
					return Parser.PeekToken();
				}
				else
					throw Parser.Error(ExceptionFactory.Create("Syntax error near [{0}]", new object[1] {((Token)token).Text } ) );
			}
		}

		/// <summary>
		/// Parse the single column definition
		/// </summary>
		/// <param name="Parser">The parser</param>
		private Token ParseColumn(SqlParser Parser)
		{
			ColumnDefinition column = new ColumnDefinition();
			object cname = Parser.NextToken();
			// Name and type are both read before either is checked, so a lone name at the end
			// reports a missing data type.
			object ctype = Parser.NextToken();
			if ((cname as Token).IsEmpty())
				throw Parser.Error( ExceptionFactory.Create( "Expecting column name but statement ended prematurely.", new object[0]) );
			if ((ctype as Token).IsEmpty())
				throw Parser.Error( ExceptionFactory.Create( "Expected data type but statement ended prematurely.", new object[0] ) );
			column.Name = ((Token)cname).Text;
			column.DataType = (ctype as Token).Text;

			// If we detect a (, then the size for the column was specified
			object token = Parser.PeekToken();
			// An optional size such as VARCHAR(50) holds exactly one token, stored as text, so
			// "(10,2)" would fail at the Expect for ")".
			if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "(", 732, 645 ) )
			{
				Parser.NextToken();
					token = Parser.NextToken();
				if (((Token)token).IsEmpty())
					throw Parser.Error(ExceptionFactory.Create("Expecting column size but statement ended prematurely.", new object[0] ) );
				(column as ColumnDefinition).Size = (token as Token).Text;
				Parser.Expect(")");
			}

			// Now we go on until we either encounter a ), in which case we stop this column, or , in which case we have to read in the next column
			while (true)
			{
				// Peek
				token = Parser.PeekToken();
				// Column options may appear in any order and may repeat; the loop ends on the
				// first token it does not recognise.
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "NOT", 671, 710 ) )
				{
					Parser.NextToken();
					Parser.Expect("NULL");
                    (column as ColumnDefinition).AllowsNull = false;
				} else
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "PRIMARY", 381, 292 ) )
				{
					Parser.NextToken();
					Parser.Expect("KEY");
                    (column as ColumnDefinition).IsPrimaryKey = true;
				} else
				if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "AUTOINCREMENT", 875, 818 ) )
				{
					Parser.NextToken();
                    (column as ColumnDefinition).AutoIncrement = "AUTOINCREMENT";
                }
				else if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "DEFAULT", 843, 786 ) )
				{
					// Parse default declaration
					Parser.NextToken();
					token = Parser.NextToken();
                    // A quoted default is wrapped in single quotes again so that it is written
                    // back as a string literal.
                    if (((Token)token).Quoted)
                        (column as ColumnDefinition).DefaultValue = TransferPump.ReplaceText<string, string, string>("'", ((Token)token).Text, "'", 'Ȁ', 'ȋ' ); // quoted literal
                    else (column as ColumnDefinition).DefaultValue = ((Token)token).Text; // unquoted literal
				}
				else if (ConnectionFacade5.ValuesEqual<object, object>(token as Token, "UNIQUE", 196, 157 ) )
				{
					Parser.NextToken();
                    (column as ColumnDefinition).IsUnique = true;
                }
				else
					// If we encounter any of ") ," then we quit
					break;
			}

			// Add it to the list
			Columns.Add(column as ColumnDefinition);
			// Returns the peeked token that ended the options, normally "," or ")", without
			// consuming it.
			return token as Token;
		}

        /// <summary>
        /// Generate the SQL command of this statement.
        /// </summary>
        /// <param name="Context">SQL Context</param>
        /// <returns>The SQL command</returns>
        public override string BuildSql(IdentifierQuoter Context)
		{
			object SB = new TextBuilder();

			(SB as TextBuilder).Append("CREATE TABLE ");

			if (ifNotExists)
				(SB as TextBuilder).Append("IF NOT EXISTS ");

			((TextBuilder)SB).Append(Context.QuoteIdentifier(hint)).Append("(");

			// Primary key columns are gathered here and written as one table-level PRIMARY
			// KEY(...) clause, not inline, even when they were declared inline.
			ListWrapper<ColumnDefinition> PkColumns = new ListWrapper<ColumnDefinition>();
			for (int i = 0; i < Columns.GetItemCount(); i++)
			{
				object Column = Columns.GetAt(i);
				if (i > 0)
					((TextBuilder)SB).Append(",");

				((TextBuilder)SB).Append(Context.QuoteIdentifier(((ColumnDefinition)Column).Name)).Append(" ");
							((TextBuilder)SB).Append(((ColumnDefinition)Column).DataType);
                // A size is written only when it is non-empty, e.g. DataType INT with no size
                // gives "INT" and not "INT()".
                if (EncodeStream.GetStringLength<string>((Column as ColumnDefinition).Size, 11, 60) > 0 )
                    (SB as TextBuilder).Append("(").Append((Column as ColumnDefinition).Size).Append(")");

                if( !(Column as ColumnDefinition).AllowsNull )
				    ((TextBuilder)SB).Append(" NOT NULL");

                if (!FileUtils.IsNullOrEmpty( (Column as ColumnDefinition).AutoIncrement ) )
                    (SB as TextBuilder).Append(PathAndCryptoSupport.JoinPaths<string, string>(" ", (Column as ColumnDefinition).AutoIncrement, 770, 805));

                if (EncodeStream.GetStringLength<string>((Column as ColumnDefinition).DefaultValue, 2, 53) > 0 )
                    (SB as TextBuilder).Append( " DEFAULT " ).Append( ( Column as ColumnDefinition ).DefaultValue );
                if ((Column as ColumnDefinition).IsUnique == true)
                    (SB as TextBuilder).Append(" UNIQUE");

                if ((Column as ColumnDefinition).IsPrimaryKey == true )
					PkColumns.Add(Column as ColumnDefinition);
			}

			// If there's a primary key constraint, add it
			if (PkColumns.GetItemCount() > 0)
			{
				(SB as TextBuilder).Append(",");
				(SB as TextBuilder).Append("PRIMARY KEY(");

				for (int i = 0; i < PkColumns.GetItemCount(); i++)
				{
					object Constraint = PkColumns.GetAt(i);
					if (i > 0)
						(SB as TextBuilder).Append(",");
					(SB as TextBuilder).Append(Context.QuoteIdentifier((Constraint as ColumnDefinition).Name));
				}

				(SB as TextBuilder).Append(")");
			}

			((TextBuilder)SB).Append(")");

			// Example output: CREATE TABLE [t]([id] INT NOT NULL,PRIMARY KEY([id])), with the
			// bracket style set by the quoter.
			return (SB as TextBuilder).ToString();
		}
    }

	/// <summary>
	/// A binary condition comparing two operands, e.g. id = 5
	/// </summary>
	public class BinaryCondition2 : Condition
	{
        /// <summary>
        /// The left function before the operator
        /// </summary>
        public SqlFunction leftOperand;

        /// <summary>
		/// The right function after the operator
		/// </summary>
		public SqlFunction rightOperand;

		/// <summary>
		/// The left token before the operator
		/// </summary>
		public Token leftToken;

		/// <summary>
		/// The operator placed between the left and the right operand
		/// </summary>
		public string operatorText;

		/// <summary>
		/// The right token after the operator
		/// </summary>
		public Token rightToken;

		/// <summary>
		/// If LIKE is used, specify the ESCAPE character
		/// </summary>
		public string escapeText;

		/// <summary>
		/// Initializes this condition with an empty left token
		/// </summary>
		public BinaryCondition2()
		{
			// The left token is set to an empty token so that AppendLeft and Evaluate can read its
			// kind when no token was given.
			leftToken = new Token( "", ConnectionState2.State0 );
		}

		/// <summary>
		/// Initializes this condition with a function as right operand instead of
		/// a token.
		/// </summary>
		/// <param name="left">The left operand, e.g. [id]</param>
		/// <param name="op">The operator to interpolate, e.g. [=]</param>
        /// <param name="right">The right function</param>
        public BinaryCondition2(Token left, string op, SqlFunction right) : this( left, op, new Token( "", ConnectionState2.State0 ) )
		{
			// The right token stays an empty token of kind State0, so Evaluate treats the
			// condition as not constant and returns it unchanged.
			rightOperand = right;
		}

        public BinaryCondition2(Token left, string op, Token right)
        {
            leftToken = left;
            operatorText = op;
            rightToken = right;
        }

		/// <summary>
		/// Initializes this condition.
		/// </summary>
		/// <param name="left">The left operand, e.g. [id]</param>
		/// <param name="op">The operator to interpolate, e.g. [=]</param>
        /// <param name="right">The right operand</param>
        /// <param name="escape">The ESCAPE character used with LIKE</param>
        public BinaryCondition2(Token left, string op, Token right, string escape)
        {
            leftToken = left;
            operatorText = op;
            rightToken = right;
            escapeText = escape;
        }

        /// <summary>
        /// The left token is an empty placeholder; leftOperand takes priority when SQL is written.
        /// </summary>
        public BinaryCondition2(SqlFunction left, string op, SqlFunction right) : this(new Token("", ConnectionState2.State0), op, right)
        {
            leftOperand = left;
        }

        public BinaryCondition2(SqlFunction left, string op, Token right) : this(new Token("", ConnectionState2.State0), op, right) {
            leftOperand = left;
        }

        /// <summary>
        /// Returns true to indicate this condition can be evaluated
        /// </summary>
        public override bool IsEmpty()
		{
			bool Expression = true;
			return Expression;
		}

        /// <summary>
        /// Clone the object
        /// </summary>
        /// <returns>The cloned object</returns>
        public override Condition Clone()
        {
            // The escape text is carried over to the copy.
            Condition a = new BinaryCondition2(this.leftToken, this.operatorText, this.rightToken, this.escapeText);
            (a as BinaryCondition2).rightOperand = this.rightOperand;
            (a as BinaryCondition2).leftOperand = this.leftOperand;
            object expr = a as BinaryCondition2;
            return expr as Condition;
        }
        /// <summary>
        /// Append the SQL of this condition
        /// </summary>
        /// <param name="builder">The SQL string builder</param>
        /// <param name="context">SQL Context</param>
        public override void AppendTo(TextBuilder builder, IdentifierQuoter context)
        {
            builder.Append("(");
            AppendLeft(builder, context);
            // With no operator, only the left side is written inside the parentheses, e.g.
            // "(flag)".
            if ( operatorText != null && EncodeStream.GetStringLength<string>( operatorText, 643, 692 ) > 0 )
            {
                // "<>" is always written as "!=".
                if (TextHelper2.Matches<string, string>( operatorText, "<>", 500, 451 ) )
                    builder.Append(" ").Append("!=").Append( " " );
                else
                builder.Append(" ").Append(EnumParser.TrimText<string>( operatorText, 568, 561)).Append(" ");

                AppendRight(builder, rightToken, context);

                if ( TextHelper2.Matches<string, string>( EnumParser.TrimText<string>( operatorText, 183, 190), "LIKE", 895, 840 ) || TextHelper2.Matches<string, string>( EnumParser.TrimText<string>( operatorText, 784, 793), "NOT LIKE", 153, 174 ) )
                {
                    // ESCAPE is added only for LIKE or NOT LIKE and only when escape text is
                    // present, e.g. "(a LIKE 'x!%' ESCAPE '!')".
                    if (escapeText != null && !TextHelper2.Matches<string, string>( escapeText, "", 211, 228 ))
                    {
                        builder.Append(" ").Append("ESCAPE").Append(" '").Append(escapeText).Append("'");
                    }
                }
            }

            builder.Append(")");
        }

        private void AppendLeft(TextBuilder builder, IdentifierQuoter context)
        {
            // A function operand takes priority over the token, then a parameter that is resolved
            // through the context, then a plain formatted token.
            var hasLeft = null != leftOperand;
            if (hasLeft)
                builder.Append( leftOperand.ToSql( context ) );
            else if (leftToken.IsParameter())
                builder.Append(leftToken.Resolve(context));
            else
            builder.Append(SqlParser.FormatToken(leftToken,context));
        }

        private void AppendRight(TextBuilder builder, Token token, IdentifierQuoter context)
        {
            var hasRight = null != rightOperand;
            if (hasRight)
                builder.Append(rightOperand.ToSql(context));
            else if (token.IsParameter())
                builder.Append(token.Resolve(context));
            else
            builder.Append(SqlParser.FormatToken(token,context));
        }

        public override void Visit(IKeyResolver resolver)
        {
            // Binds only when a resolver is given, the right token is empty, and the right
            // function exists and is at Level2.
            if (null == resolver || !ConnectionFacade5.ValuesEqual<object, object>(rightToken, "", 169, 240) || this.rightOperand == null || this.rightOperand.Security != TraceLevel.Level2) return;
            if (IsConstantFunction(this.rightOperand)) {
                try {
                    // Any failure while resolving leaves the condition unchanged, because the
                    // exception is swallowed.
                    object obj = resolver.ResolveKey( this.rightOperand );
                    if (obj as string != null)
                    {
                        // The function is replaced by a string constant, so AppendRight and
                        // Evaluate use rightToken from now on.
                        this.rightOperand = null;
                        rightToken.Text = obj as string;
                        rightToken.Kind = ConnectionState2.State1;
                    }
                }
                catch(Exception) { }
            }
        }
        /// <summary>
        /// Evaluates the condition when both operands are constants.
        /// </summary>
        /// <param name="resolver">The key resolver</param>
        /// <returns>The result, or this condition if it can't be evaluated</returns>
        public override object Evaluate(IKeyResolver resolver)
		{
			// Both sides must be constant tokens; function operands are never evaluated here.
			if (!IsConstant(leftToken) || !IsConstant(rightToken))
				return this;

            object Result = NoResult;

			try
			{
				// Number comparison comes first: if either side is numeric, both sides are treated
				// as numbers, and a non-numeric side becomes NoResult.
				if ( leftToken.Kind == ConnectionState2.State3 || rightToken.Kind == ConnectionState2.State3 )
				{
					Result = CompareNumbers( ToNumber( leftToken ), ToNumber( rightToken ), operatorText);
				} else
				if (leftToken.Kind == ConnectionState2.State4 || rightToken.Kind == ConnectionState2.State4)
				{
					Result = CompareBooleans(ToBoolean(leftToken), ToBoolean(rightToken), operatorText);
				} else
					if (leftToken.Kind == ConnectionState2.State1 || rightToken.Kind == ConnectionState2.State1)
				{
					Result = CompareStrings(ToText(leftToken), ToText(rightToken), operatorText);
				}
			}
			catch (Exception)
			{ 
			}
			// NoResult, an exception, or an unmatched operator all make the condition return
			// itself, leaving evaluation to a later stage.
			return Result == (object)NoResult ? this : Result;
		}

        private static bool IsConstantFunction(SqlFunction function)
        {
            if (function != null)
            {
                // A function counts as constant only if no argument, at any depth of nesting, is a
                // BusConnection9.
                for (int i = 0; i < function.Arguments.CountItems(); i++)
                {
                    object obj = function.Arguments.GetAt( i );
                    if (obj is SqlFunction)
                    {
                        if (!IsConstantFunction((SqlFunction)obj)) return false;
                    }
                    else if (obj is BusConnection9) return false;
                }
                return true;
            }
            return false;
        }

        private object ToNumber(Token token)
		{
			object Value;
			if (token.Kind == ConnectionState2.State3)
				Value = EncodingStream.ComputeRatio<string>( token.Text, 974, 'Ϊ' );
			else 
				Value = NoResult;
			return Value;
		}

		private object ToBoolean(Token token)
		{
			object Value;
			if (token.Kind == ConnectionState2.State4)
				Value = ReadOnlyItemException.ParseBool<string>( token.Text, 898, 981 );
			else 
				Value = NoResult;
			return Value;
		}

		private object ToText(Token token)
		{
			object Value;
			if (token.Kind == ConnectionState2.State1)
				Value = (token.Text);
			else 
				Value = NoResult;
			return Value;
		}

		private bool IsConstant(Token token)
		{
			// State7 counts as constant but has no comparer in Evaluate, so a State7 token on its
			// own ends in NoResult.
			bool IsConst = (token.Kind == ConnectionState2.State3 || token.Kind == ConnectionState2.State4 || token.Kind == ConnectionState2.State1 || token.Kind == ConnectionState2.State7);
            return IsConst;
		}

		private object CompareNumbers(object left, object right, string op)
		{
			// IS and IS NOT are checked before the NoResult check, so they can compare a NoResult
			// side by reference.
			if (TextHelper2.Matches<string,string>( op, "IS" , 636, 587))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 806, 895 );
            if (TextHelper2.Matches<string,string>( op, "IS NOT", 648, 703 ))
										return !ConnectionFacade5.ValuesEqual<object, object>( left, right, 626, 555 );

			if (left == NoResult || right == NoResult)
				return NoResult;

			// Safe to cast only because both sides were proved to be numbers above.
			double dblNum1 = (double)left;
			double dblNum2 = (double)right;

			if (TextHelper2.Matches<string,string>( op, "=" , 417, 406 ))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 280, 321);
            if (TextHelper2.Matches<string,string>( op, "!=" , 620, 603) || TextHelper2.Matches<string,string>( op, "<>" , 493, 474))
                return !ConnectionFacade5.ValuesEqual<object, object>( left, right, 695, 750 );
            if (TextHelper2.Matches<string,string>( op, ">" , 685, 666))
				return dblNum1 > dblNum2;
			if (TextHelper2.Matches<string,string>( op, "<" , 406, 417))
				return dblNum1 < dblNum2;
			if (TextHelper2.Matches<string,string>( op, ">=", 269, 314))
				return dblNum1 >= dblNum2;
			if (op.Equals("<="))
				return dblNum1 <= dblNum2;

			return NoResult;
		}

		private object CompareBooleans(object left, object right, string op)
		{
			if (TextHelper2.Matches<string,string>( op, "IS" , 492, 475))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 764, 677);
            if (TextHelper2.Matches<string,string>( op, "IS NOT", 549, 530 ))
										return !ConnectionFacade5.ValuesEqual<object, object>( left, right, 218, 131 );

            if (left == NoResult || right == NoResult)
				return NoResult;

			if (TextHelper2.Matches<string,string>( op, "=" , 681, 670 ))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 312, 353 );
            if (TextHelper2.Matches<string,string>( op, "!=" , 124, 75) || op.Equals("<>"))
				return !left.Equals(right);

			return NoResult;
		}

		private object CompareStrings(object left, object right, string op)
		{
			// Null text gives false and not NoResult, so the condition folds to false.
			if (left == null || right == null)
				return false;

			if (TextHelper2.Matches<string,string>( op, "IS" , 348, 363))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 403, 458);
            if (TextHelper2.Matches<string,string>( op, "IS NOT", 704, 759 ))
										return !ConnectionFacade5.ValuesEqual<object, object>( left, right, 494, 439 );

            if (left == NoResult || right == NoResult)
				return NoResult;

			string str1 = EdiHelpers.FormatAsString<object>(left, '˦', 672) as string;
			string str2 = EdiHelpers.FormatAsString<object>(right, '͛', 797) as string;

			if (TextHelper2.Matches<string,string>( op, "=" , 395, 444 ))
                return ConnectionFacade5.ValuesEqual<object, object>( left, right, 538, 579 );
            if (TextHelper2.Matches<string,string>( op, "!=" , 88, 111) || TextHelper2.Matches<string,string>( op, "<>" , 108, 91))
                return !ConnectionFacade5.ValuesEqual<object, object>( left, right, 511, 422 );
            if (TextHelper2.Matches<string,string>( op, ">", 694, 641))
				return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str1, str2, 602, 'Ȧ') > 0;
			if (TextHelper2.Matches<string,string>( op, "<", 227, 212))
				return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str1, str2, 65, '=') < 0;
			if (op.Equals(">="))
				return str1.CompareTo(str2) >= 0;
			if (op.Equals("<="))
				return str1.CompareTo(str2) <= 0;

			return NoResult;
		}

		/// <summary>
		/// A private marker that no comparison can produce as a real value, used to mean "could not
		/// evaluate".
		/// </summary>
		private static object NoResult = new object();
	}
}
