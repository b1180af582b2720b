/*
 * Parses a CREATE TABLE statement from a SqlParser token stream into column definitions, renders
 * it back as SQL, and also models one binary comparison of a condition. Parsing runs from the
 * constructor to the table name, then to the column list. Each column or PRIMARY KEY entry has its
 * own sub-parser, which hands back the peeked token that follows the entry. Render rebuilds the
 * statement from Columns2 and gathers all key columns into one trailing PRIMARY KEY clause.
 * ComparisonCondition writes its sides and operator in parentheses, can swap a function right side
 * for a formatted string, and can fold comparisons between constant tokens into a boolean.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

using Community.CsharpSqlite.SQLiteClient;

namespace DbOperations
{
	/// <summary>
	/// create table statement.
	/// </summary>
	public class CreateTableStatement : SelectQuery2
	{
		/// <summary>
		/// Columns in parse order; Render writes them in this order, and ParsePrimaryKey can only
		/// mark a column already in this list.
		/// </summary>
		public ColumnList<ColumnDefinition> Columns2 = new ColumnList<ColumnDefinition>();
		/// <summary>
		/// Set only when the statement carried IF NOT EXISTS; Render then writes the same clause
		/// after CREATE TABLE.
		/// </summary>
		public bool IfNotExists = false;

		public CreateTableStatement ()
		{
		}

		/// <summary>
		/// construct a create table statement.
		/// </summary>
		public CreateTableStatement (SqlParser tokens)
		{
			// Parsing starts at the TABLE keyword, so any word before it must already be consumed.
			tokens.ExpectKeyword("TABLE");

			// Order matters: the optional IF NOT EXISTS and the table name come before the
			// parenthesised column list.
			ParseIfNotExists(tokens);
			ParseTableDef(tokens);
		}

		private void ParseIfNotExists(SqlParser tokens)
		{
			// The first token is either IF or the table name, and it is consumed in both cases.
			object token = tokens.NextToken();
			// After IF, the words NOT and EXISTS must follow, and the token after them is the
			// name; e.g. 'TABLE IF NOT EXISTS t (' leaves t in token.
			if(DateFormat.AreEqual<object, object>((Token)token, "IF", 648, 746) == true)
			{
				tokens.ExpectKeyword("NOT");
				tokens.ExpectKeyword("EXISTS");

				IfNotExists = true;

				token = tokens.NextToken();
			}
			// A name token for which IsWord() returns true is rejected with the premature-end
			// error.
			if(((Token)token).IsWord() == true)
			{
				throw tokens.CreateError(Messages.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			// The name is kept both as a token and as plain text in the inherited fields.
			EmptyToken = (Token) token;
			TableName = ((Token)token).Text;
		}

		private void ParseTableDef(SqlParser tokens)
		{
			// Entries are parsed until the closing parenthesis; each entry is a column definition
			// or a table-level PRIMARY KEY clause.
			tokens.ExpectToken("(");

			while(true)
			{
				// The token is only peeked, so the chosen sub-parser consumes the entry from its
				// first word.
				object token = tokens.PeekToken();
				if(DateFormat.AreEqual<object, object>(token as Token, "PRIMARY", 733, 703) == true)
				{
					token = ParsePrimaryKey(tokens);
				}
				else if(DateFormat.AreEqual<object, object>((Token)token, "CONSTRAINT", 91, 57) == true)
				{
					throw tokens.CreateError(Messages.Format("Constraint is not supported yet. Only the primary key can be used.", new object[0]));
				}
				else
				{
					token = ParseColumnDef(tokens);
				}

				// The token returned by a sub-parser separates entries: ')' ends the list and ','
				// starts another entry. Anything else is a syntax error; e.g. a column followed by
				// CHECK stops the modifier loop and fails here with [CHECK].
				if(DateFormat.AreEqual<object, object>(token as Token, ")", 325, 295) == true)
				{
					// end of define table.
					tokens.NextToken();
					break;
				}
				else if(DateFormat.AreEqual<object, object>((Token)token, ",", 969, 939) == true)
				{
					// start of next column def.
					tokens.NextToken();
				}
				else
				{
					throw tokens.CreateError(Messages.Format("Syntax error near [{0}]", new object[] { ((Token)token).Text }));
				}
			}

			// One more token is read after the closing parenthesis; unless IsWord() is true for
			// it, its text is reported as a syntax error.
			object last = tokens.NextToken();
			if(((Token)last).IsWord() == false)
			{
				throw tokens.CreateError(Messages.Format("Syntax error near [{0}]", new object[] { ((Token)last).Text }));
			}

			// At least one column must have been defined, or the statement is refused.
			if(Columns2.Count() <= 0)
			{
				throw tokens.CreateError(Messages.Format("Expected column definition but statement ended prematurely.", new object[0]));
			}
		}

		/*
		PRIMARY KEY ( column_name1, column_name2...)
		*/
		private Token ParsePrimaryKey(SqlParser tokens)
		{
			object token = null;

			// Consumes the PRIMARY word that ParseTableDef only peeked, then requires KEY and an
			// opening parenthesis.
			tokens.NextToken();
			tokens.ExpectToken("KEY");
			tokens.ExpectToken("(");

			while(true)
			{
				// Each listed name must match a column defined earlier in the list, so a key
				// clause placed before its columns fails with the no-column-definition error.
				token = tokens.NextToken();
				if(((Token)token).IsWord())
				{
					throw tokens.CreateError(Messages.Format("Expected primary key but statement ended prematurely.", new object[0]));
				}

				bool set = false;
				foreach(ColumnDefinition col in Columns2)
				{
					// Both names go through ConvertToLower before StringEquals; the first matching
					// column is flagged and the search stops.
					if(SqliteDataSourceEnumerator.StringEquals<string, string>(SelectStatement2.ConvertToLower<string>(col.Name, 274, 353), SelectStatement2.ConvertToLower<string>(((Token)token).Text, 614, 533), 373, 'ĳ') == true)
					{
						col.PrimaryKey = true;
						set = true;
						break;
					}
				}

				if(set == false)
				{
					throw tokens.CreateError(Messages.Format("No column definition [{0}].", new object[] { ((Token)token).Text }));
				}

				// After each name, only ',' (another key column) or ')' (end of the clause) is
				// accepted.
				token = tokens.PeekToken();
				if(DateFormat.AreEqual<object, object>(token as Token, ",", 577, 547) == true)
				{
					// has more primary key.
					tokens.NextToken();
				}
				else if(DateFormat.AreEqual<object, object>((Token)token, ")", 651, 745) == true)
				{
					// no more primary key.
					tokens.NextToken();
					// The token after ')' is peeked, not consumed, and returned so ParseTableDef
					// can test it for ',' or ')'.
					token = tokens.PeekToken();
					break;
				}
				else
				{
					throw tokens.CreateError(Messages.Format("Syntax error near [{0}]", new object[] { ((Token)token).Text }));
				}
			}

			return (Token) token;
		}

		private Token ParseColumnDef(SqlParser tokens)
		{
			ColumnDefinition col = new ColumnDefinition();

			object token = null;

			// Name and data type are both consumed before either is checked, so a definition needs
			// at least two tokens, e.g. 'age INT'.
			token = tokens.NextToken();
			object dataType = tokens.NextToken();
			if(((Token)token).IsWord())
			{
				throw tokens.CreateError(Messages.Format("Expecting column name but statement ended prematurely.", new object[0]));
			}

			if(((Token)dataType).IsWord())
			{
				throw tokens.CreateError(Messages.Format("Expected data type but statement ended prematurely.", new object[0]));
			}

			col.Name = ((Token)token).Text;
			col.DataType = ((Token)dataType).Text;

			token = tokens.PeekToken();
			// An optional size holds exactly one token, kept as text; e.g. VARCHAR(50) gives Size
			// 50, while (10,2) does not meet the ')' that must follow.
			if(DateFormat.AreEqual<object, object>((Token)token, "(", 1011, 913) == true)
			{
				tokens.NextToken();
				token = tokens.NextToken();
				if(((Token)token).IsWord())
				{
					throw tokens.CreateError(Messages.Format("Expecting column size but statement ended prematurely.", new object[0]));
				}

				col.Size = ((Token)token).Text;

				tokens.ExpectToken(")");
			}

			// Modifiers may come in any order and may repeat; the loop stops at the first other
			// token and leaves it unconsumed.
			while(true)
			{
				token = tokens.PeekToken();
				if(DateFormat.AreEqual<object, object>(token as Token, "NOT", 415, 509) == true)
				{
					tokens.NextToken();
					tokens.ExpectToken("NULL");
					col.AllowNull = false;
				}
				else if(DateFormat.AreEqual<object, object>(token as Token, "PRIMARY", 106, 8) == true)
				{
					tokens.NextToken();
					tokens.ExpectToken("KEY");
					// An inline PRIMARY KEY sets the same flag as the table-level clause, so
					// Render merges both into one key list.
					col.PrimaryKey = true;
				}
				else if(DateFormat.AreEqual<object, object>((Token)token, "AUTOINCREMENT", 530, 624) == true)
				{
					tokens.NextToken();
					// The keyword itself is stored, and Render writes it back after a space.
					col.AutoIncrement = "AUTOINCREMENT";
				}
				else if(DateFormat.AreEqual<object, object>((Token)token, "DEFAULT", 644, 742) == true)
				{
					tokens.NextToken();
					// DEFAULT takes exactly one token as its value.
					object defaultValue = tokens.NextToken();
					if(((Token)defaultValue).IsQuoted)
					{
						// A quoted default value is written back between single quotes.
						col.DefaultValue = OracleProviderInfo.ConcatValues<string, string, string>("'", (defaultValue as Token).Text, "'", ']', '\u001F');
					}
					else
					{
						col.DefaultValue = ((Token)defaultValue).Text;
					}
				}
				else if(DateFormat.AreEqual<object, object>(token as Token, "UNIQUE", 568, 602) == true)
				{
					tokens.NextToken();
					col.Unique = true;
				}
				else
				{
					break;
				}
			}

			// The column is added only after all its modifiers have parsed, and the stop token is
			// handed back to ParseTableDef.
			Columns2.Add(col);

			return (Token) token;
		}

		/// <summary>
		/// Builds the statement in one pass, with Q standing for connection.QuoteIdentifier. For
		/// example, id INTEGER PRIMARY KEY and name TEXT(20) NOT NULL render as CREATE TABLE
		/// Q(t)(Q(id) INTEGER,Q(name) TEXT(20) NOT NULL,PRIMARY KEY(Q(id))). Data types, sizes and
		/// defaults are written verbatim.
		/// </summary>
		public override string Render(QuoteStyle connection)
		{
			object cmd = new TextBuffer();

			((TextBuffer)cmd).Append("CREATE TABLE ");
			if (IfNotExists)
			{
				((TextBuffer)cmd).Append("IF NOT EXISTS ");
			}

			((TextBuffer)cmd).Append(connection.QuoteIdentifier(TableName)).Append("(");

			// Key columns are collected while the column clauses are written, because the key is
			// emitted after all columns.
			object primaryKeyCols = new ColumnList<ColumnDefinition>();

			for (int i = 0; i < Columns2.Count(); i++)
			{
				object col = Columns2.GetAt(i);
				if(i > 0)
				{
					((TextBuffer)cmd).Append(",");
				}

				((TextBuffer)cmd).Append(connection.QuoteIdentifier((col as ColumnDefinition).Name)).Append(" ");
				((TextBuffer)cmd).Append((col as ColumnDefinition).DataType);
				// Size and DefaultValue are tested by length, so an empty string adds nothing.
				if(GetTextLength<string>((col as ColumnDefinition).Size, 320, 'š') > 0)
				{
					((TextBuffer)cmd).Append("(").Append((col as ColumnDefinition).Size).Append(")");
				}

				if(!(col as ColumnDefinition).AllowNull)
				{
					((TextBuffer)cmd).Append(" NOT NULL");
				}

				// Written when InputHelper.IsEmpty is false, with a leading space, e.g. '
				// AUTOINCREMENT'.
				if(!InputHelper.IsEmpty((col as ColumnDefinition).AutoIncrement))
				{
					((TextBuffer)cmd).Append(JoinText<string, string>(" ", (col as ColumnDefinition).AutoIncrement, 527, 522));
				}

				if(GetTextLength<string>((col as ColumnDefinition).DefaultValue, 999, 'φ') > 0)
				{
					((TextBuffer)cmd).Append(" DEFAULT ").Append((col as ColumnDefinition).DefaultValue);
				}

				if((col as ColumnDefinition).Unique)
				{
					((TextBuffer)cmd).Append(" UNIQUE");
				}

				if((col as ColumnDefinition).PrimaryKey)
				{
					(primaryKeyCols as ColumnList<ColumnDefinition>).Add(col as ColumnDefinition);
				}
			}

			// The key follows a comma inside the same parentheses and lists names in Columns2
			// order; e.g. PRIMARY KEY(b, a) over columns a, b renders PRIMARY KEY(a,b).
			if((primaryKeyCols as ColumnList<ColumnDefinition>).Count() > 0)
			{
				((TextBuffer)cmd).Append(",");
				((TextBuffer)cmd).Append("PRIMARY KEY(");

				for (int i = 0; i < ((ColumnList<ColumnDefinition>)primaryKeyCols).Count(); i++)
				{
					object col = ((ColumnList<ColumnDefinition>)primaryKeyCols).GetAt(i);
					if (i > 0)
					{
						((TextBuffer)cmd).Append(",");
					}

					((TextBuffer)cmd).Append(connection.QuoteIdentifier((col as ColumnDefinition).Name));
				}

				((TextBuffer)cmd).Append(")");
			}

			((TextBuffer)cmd).Append(")");

			object result = ((TextBuffer)cmd).ToString();
			return result as string;
		}

		/// <summary>
		/// Casts the text to string and returns its length; seed and key take no part in the
		/// result.
		/// </summary>
		internal static int GetTextLength<T0>(T0 text, short seed, char key) where T0 : class
		{
			return ((string)(object)text).Length;
		}

		/// <summary>
		/// Concatenates first then second; T1 types first and T0 types second, and seed and key are
		/// not read.
		/// </summary>
		internal static string JoinText<T0, T1>(T1 first, T0 second, short seed, int key) where T0 : class where T1 : class
		{
			return string.Concat((string)(object)first, (string)(object)second);
		}

		internal static DbCommand CreateDbCommand<T0>(T0 connection, short seed, char key) where T0 : DbConnection
		{
			return connection.CreateCommand();
		}

		/// <summary>
		/// Uses the invariant culture, so '2.5' parses the same on every machine; text that is not
		/// a number throws, and Evaluate catches that.
		/// </summary>
		internal static double ParseDouble<T0>(T0 text, char key, short seed) where T0 : class
		{
			return double.Parse((string)(object)text, CultureInfo.InvariantCulture);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ReaderHolder
		{
			internal IDataReader DataReader;
		}

		internal static int q(System.Text.StringBuilder builder, int reserved1, int reserved2)
		{
			return builder.Length;
		}

		/// <summary>
		/// Inserts value at index and returns the same builder, so calls can chain; index must lie
		/// between 0 and the current length.
		/// </summary>
		internal static System.Text.StringBuilder I(System.Text.StringBuilder builder, int index, string value, int reserved1, int reserved2)
		{
			return builder.Insert(index, value);
		}
	}

	/// <summary>
	/// Where Condition.
	/// </summary>
	public class ComparisonCondition : Condition
	{
		/// <summary>
		/// When an expression is set, WriteSql writes it instead of the token on the same side.
		/// </summary>
		public FunctionExpression LeftExpression;
		public FunctionExpression RightExpression;
		public Token LeftToken;
		/// <summary>
		/// Operator text such as '=', '&lt;&gt;', 'LIKE' or 'IS NOT'; when null or empty, WriteSql
		/// emits only the left side.
		/// </summary>
		public string Operator;
		public Token RightToken;
		/// <summary>
		/// Escape text for LIKE and NOT LIKE, written in single quotes after the right side when it
		/// is not empty.
		/// </summary>
		public string EscapeString;

		public ComparisonCondition ()
		{
			// Only the left side gets a placeholder token; RightToken and Operator stay null until
			// they are assigned.
			LeftToken = new Token("", TokenKind.Other);
		}

		/// <summary>
		/// RightToken becomes an empty Other token, the form that BindParameters checks before it
		/// formats the expression.
		/// </summary>
		public ComparisonCondition (Token l, string op, FunctionExpression r) : this(l, op, new Token("", TokenKind.Other))
		{
			this.RightExpression = r;
		}

		public ComparisonCondition (Token l, string op, Token r)
		{
			LeftToken = l;
			this.Operator = op;
			this.RightToken = r;
		}

		public ComparisonCondition (Token l, string op, Token r, string escape)
		{
			LeftToken = l;
			this.Operator = op;
			this.RightToken = r;
			this.EscapeString = escape;
		}

		public ComparisonCondition (FunctionExpression l, string op, FunctionExpression r) : this(new Token("", TokenKind.Other), op, r)
		{
			LeftExpression = l;
		}

		public ComparisonCondition (FunctionExpression l, string op, Token r) : this(new Token("", TokenKind.Other), op, r)
		{
			LeftExpression = l;
		}

		public override bool IsEmpty()
		{
			bool result = true;
			return result;
		}

		public override Condition CloneNode()
		{
			// The copy receives the same tokens, operator, escape and both expressions, so it
			// writes the same SQL as the original.
			Condition result = new ComparisonCondition(LeftToken, Operator, RightToken, EscapeString);
			((ComparisonCondition)result).RightExpression = this.RightExpression;
			((ComparisonCondition)result).LeftExpression = LeftExpression;
			object t = (ComparisonCondition)result;
			return (Condition)t;
		}

		public override void WriteSql(TextBuffer sb, QuoteStyle conn)
		{
			// Every comparison is wrapped in parentheses, e.g. 'a <> 1' is written as (a != 1).
			sb.Append("(");
			WriteLeft(sb, conn);

			if (Operator != null && CreateTableStatement.GetTextLength<string>(Operator, 946, 'Γ') > 0)
			{
				if (SqliteDataSourceEnumerator.StringEquals<string, string>(Operator, "<>", 267, 'ō') == true)
				{
					sb.Append(" ").Append("!=").Append(" ");
				}
				else
				{
					sb.Append(" ").Append(AccessTypeMapper.FormatUpperName<string>(Operator, 80, '\u001B')).Append(" ");
				}

				WriteRight(sb, RightToken, conn);

				// ESCAPE is added only when the operator, after FormatUpperName, equals LIKE or
				// NOT LIKE and EscapeString is neither null nor empty.
				if (SqliteDataSourceEnumerator.StringEquals<string, string>(AccessTypeMapper.FormatUpperName<string>(Operator, 690, '˹'), "LIKE", 262, 'ŀ') == true || SqliteDataSourceEnumerator.StringEquals<string, string>(AccessTypeMapper.FormatUpperName<string>(Operator, 737, 'ʪ'), "NOT LIKE", 898, 'τ') == true)
				{
					if (EscapeString != null && SqliteDataSourceEnumerator.StringEquals<string, string>(EscapeString, "", 191, 'ù') == false)
					{
						sb.Append(" ").Append("ESCAPE").Append(" '").Append(EscapeString).Append("'");
					}
				}
			}

			sb.Append(")");
		}

		private void WriteLeft(TextBuffer sb, QuoteStyle conn)
		{
			if(LeftExpression != null)
			{
				sb.Append(LeftExpression.ByteTableThree(conn));
			}
			else
			{
				// Variable tokens are resolved against the quote style; other tokens are rendered
				// by SqlParser.Render.
				if(LeftToken.IsVariable())
				{
					sb.Append(LeftToken.Resolve(conn));
				}
				else
				{
					sb.Append(SqlParser.Render(LeftToken, conn));
				}
			}
		}

		/// <summary>
		/// The node argument is used only when RightExpression is null.
		/// </summary>
		private void WriteRight(TextBuffer sb, Token node, QuoteStyle conn)
		{
			if (this.RightExpression != null)
			{
				sb.Append(this.RightExpression.ByteTableThree(conn));
			}
			else
			{
				if (node.IsVariable())
				{
					sb.Append(node.Resolve(conn));
				}
				else
				{
					sb.Append(SqlParser.Render(node, conn));
				}
			}
		}

		public override void BindParameters(IStatementFormatter formatter)
		{
			// Formatting needs a formatter, a RightToken equal to an empty string, and a function
			// expression on the right whose arguments pass IsResolvable.
			if (formatter != null
				&& DateFormat.AreEqual<object, object>(RightToken, "", 1007, 909)
				&& this.RightExpression != null
				&& this.RightExpression.Kind == ExpressionKind.Function)
			{
				if (IsResolvable(this.RightExpression))
				{
					try
					{
						// A string result replaces the expression with a String token, so WriteSql
						// renders the token and Evaluate can treat it as a constant; any other
						// result changes nothing.
						string value = formatter.Format(this.RightExpression) as string;
						if (value != null)
						{
							this.RightExpression = null;
							RightToken.Text = value;
							RightToken.Kind = TokenKind.String;
						}
					}
					catch (Exception)
					{
						// The expression stays as it is when it can not be formatted.
					}
				}
			}
		}

		/// <summary>
		/// Returns a boxed bool when both tokens are constants and the comparison can be decided;
		/// otherwise it returns this same condition.
		/// </summary>
		public override object Evaluate(IStatementFormatter formatter)
		{
			object result;
			if (!(IsConstant(LeftToken) && IsConstant(RightToken)))
			{
				result = this;
				return result;
			}

			object value = NoResult;
			// Parse failures, such as number text that double.Parse rejects, are caught and leave
			// value as NoResult.
			try
			{
				// Kinds are tried in the order Number, Boolean, String; e.g. 1 = 'a' goes to
				// CompareNumbers, where the text side becomes NoResult and the condition is kept.
				if (LeftToken.Kind == TokenKind.Number || RightToken.Kind == TokenKind.Number)
				{
					value = CompareNumbers(ToNumber(LeftToken), ToNumber(RightToken), Operator);
				}
				else if (LeftToken.Kind == TokenKind.Boolean || RightToken.Kind == TokenKind.Boolean)
				{
					value = CompareBooleans(ToBoolean(LeftToken), ToBoolean(RightToken), Operator);
				}
				else if (LeftToken.Kind == TokenKind.String || RightToken.Kind == TokenKind.String)
				{
					value = CompareText(ToText(LeftToken), ToText(RightToken), Operator);
				}
			}
			catch (Exception)
			{
				// Can not calculate the value; the condition is kept.
			}

			// Two Null tokens match no branch, so value stays NoResult and the condition is
			// returned.
			if (value == NoResult)
			{
				result = this;
			}
			else
			{
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Walks the argument tree recursively: a null expression, or a ByteLookup argument at any
		/// depth, makes it unresolvable, and other argument kinds are accepted.
		/// </summary>
		private static bool IsResolvable(FunctionExpression expression)
		{
			if (expression == null)
			{
				return false;
			}

			for (int i = 0; i < expression.Arguments.GetCount(); i++)
			{
				object argument = expression.Arguments.GetItem(i);
				if (argument is FunctionExpression)
				{
					if (!IsResolvable((FunctionExpression)argument))
					{
						return false;
					}
				}
				else if (argument is ByteLookup)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Other kinds map to NoResult, so a comparison can tell a type mismatch from a real value.
		/// </summary>
		private object ToNumber(Token token)
		{
			object result;
			if (token.Kind == TokenKind.Number)
			{
				result = CreateTableStatement.ParseDouble<string>(token.Text, 'ɱ', 530);
			}
			else
			{
				result = NoResult;
			}
			return result;
		}

		private object ToBoolean(Token token)
		{
			object result;
			if (token.Kind == TokenKind.Boolean)
			{
				result = MelmeTro.DbOps.Query.ParseBool<string>(token.Text, '\u008C', '£');
			}
			else
			{
				result = NoResult;
			}
			return result;
		}

		private object ToText(Token token)
		{
			object result;
			if (token.Kind == TokenKind.String)
			{
				result = token.Text;
			}
			else
			{
				result = NoResult;
			}
			return result;
		}

		private bool IsConstant(Token token)
		{
			bool result = token.Kind == TokenKind.Number
				|| token.Kind == TokenKind.Boolean
				|| token.Kind == TokenKind.String
				|| token.Kind == TokenKind.Null;
			return result;
		}

		/// <summary>
		/// IS and IS NOT are decided before the NoResult check; other operators need two doubles,
		/// e.g. 2 &gt;= 2.0 gives true, and an unknown operator such as LIKE gives NoResult.
		/// </summary>
		private object CompareNumbers(object val1, object val2, string op)
		{
			object result;
			if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS", 685, '˫') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 240, 146);
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS NOT", 578, 'Ȅ') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 839, 805) == false;
			}
			else if (val1 == NoResult || val2 == NoResult)
			{
				result = NoResult;
			}
			else
			{
				double d1 = (double)val1;
				double d2 = (double)val2;

				if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "=", 925, 'ϛ') == true)
				{
					// = and != compare the boxed values through AreEqual, while ordering operators
					// compare the unboxed doubles.
					result = DateFormat.AreEqual<object, object>(val1, val2, 11, 105);
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "!=", 68, '\u0002') == true
						 || SqliteDataSourceEnumerator.StringEquals<string, string>(op, "<>", 15, 'I') == true)
				{
					result = DateFormat.AreEqual<object, object>(val1, val2, 428, 462) == false;
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, ">", 549, 'ɣ') == true)
				{
					result = d1 > d2;
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "<", 618, 'Ȭ') == true)
				{
					result = d1 < d2;
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, ">=", 572, 'ɺ') == true)
				{
					result = d1 >= d2;
				}
				else if (op.Equals("<=") == true)
				{
					result = d1 <= d2;
				}
				else
				{
					result = NoResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Follows the same order as CompareNumbers, but ordering operators on booleans give
		/// NoResult.
		/// </summary>
		private object CompareBooleans(object val1, object val2, string op)
		{
			object result;
			if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS", 4, 'B') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 350, 316);
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS NOT", 1013, 'γ') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 892, 798) == false;
			}
			else if (val1 == NoResult || val2 == NoResult)
			{
				result = NoResult;
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "=", 141, 'Ë') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 1016, 922);
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "!=", 134, 'À') == true
					 || op.Equals("<>") == true)
			{
				result = !val1.Equals(val2);
			}
			else
			{
				result = NoResult;
			}
			return result;
		}

		private object CompareText(object val1, object val2, string op)
		{
			object result;
			// A null text on either side gives false for every operator, before IS is considered.
			if (val1 == null || val2 == null)
			{
				result = false;
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS", 515, 'Ʌ') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 135, 229);
			}
			else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "IS NOT", 180, 'ò') == true)
			{
				result = DateFormat.AreEqual<object, object>(val1, val2, 876, 782) == false;
			}
			else if (val1 == NoResult || val2 == NoResult)
			{
				result = NoResult;
			}
			else
			{
				// Both values are turned into strings for the ordering operators; = and != still
				// compare the original values.
				string s1 = SqliteSyntaxException.ToStringValue<object>(val1, 630, 'Ȯ') as string;
				string s2 = SqliteSyntaxException.ToStringValue<object>(val2, 86, '\u000E') as string;

				if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "=", 84, '\u0012') == true)
				{
					result = DateFormat.AreEqual<object, object>(val1, val2, 787, 881);
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "!=", 21, 'S') == true
						 || SqliteDataSourceEnumerator.StringEquals<string, string>(op, "<>", 931, 'ϥ') == true)
				{
					result = DateFormat.AreEqual<object, object>(val1, val2, 447, 477) == false;
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, ">", 187, 'ý') == true)
				{
					// > and < use TextComparer.Compare, while >= and <= use String.CompareTo,
					// which compares by the current culture.
					result = TextComparer.Compare<string, string>(s1, s2, 'Π', 'Ρ') > 0;
				}
				else if (SqliteDataSourceEnumerator.StringEquals<string, string>(op, "<", 888, '̾') == true)
				{
					result = TextComparer.Compare<string, string>(s1, s2, 'ϯ', 'Ϯ') < 0;
				}
				else if (op.Equals(">=") == true)
				{
					result = s1.CompareTo(s2) >= 0;
				}
				else if (op.Equals("<=") == true)
				{
					result = s1.CompareTo(s2) <= 0;
				}
				else
				{
					result = NoResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Sentinel for 'no value', compared by reference; it is distinct from null and from every
		/// boxed bool.
		/// </summary>
		private static object NoResult = new object();
	}
}
