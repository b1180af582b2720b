/*
 * Parses and represents a column-oriented SQL request. A SqlTokenizer is read into Columns, a
 * Where condition tree and placeholder parameters, and subclasses render the result through
 * FormatSql and NewInstance, whose base versions return an empty string and null. Column lists are
 * read one item at a time by ParseColumn and ParseColumnExpression, and each alias is made unique
 * within its list. WHERE criteria are built by ParseCriteria from an operand stack and an operator
 * stack, with ParseCondition producing each comparison and ReduceCriteria combining them. Each '?'
 * placeholder met while parsing takes its number from ParameterIndex, so the numbering runs across
 * all parse calls on one instance.
 */
using System;
using System.Data.SqlTypes;
using System.Text;
namespace FormulaEngine {
public class ColumnsRequest 
{ 
	/// <summary>
	/// Copied onto each column by ParseColumn and passed as the table to ParseColumnExpression.
	/// </summary>
	private string tableName;
	public GenericTable<string, string> Aliases = new GenericTable<string, string>();
	public ListWrapper<ColumnMapping> Columns = new ListWrapper<ColumnMapping>();
	public string ProcedureName = "";
	public Condition Where = null;
	public Condition Having = null;
	public ListWrapper<TableReference> Orders = new ListWrapper<TableReference>();
	public ListWrapper<ColumnSpec> Parameters = new ListWrapper<ColumnSpec>();
	public ListWrapper<SelectColumn> GroupItems = new ListWrapper<SelectColumn>();
	public bool Distinct = false;
	public bool HasTop = false;
	public bool HasExpressions = false;
	public int Limit = -1;
	public int Offset = -1;
	//Starts with one so that @1 etc are ready to be replaced with actual params
	protected internal int ParameterIndex = 1;
	/// <summary>
	/// Collects keyword-kind tokens met before column names, in the order they are read.
	/// </summary>
	public ListWrapper<string> UsedNames = new ListWrapper<string>();

	protected internal ColumnsRequest() {
	}

	/// <summary>
	/// Builds the copy through the subclass's NewInstance, so it needs a subclass that returns an
	/// object there; the base version returns null and the next line would then throw. Columns are
	/// copied with ColumnMapping.Clone, order entries are rebuilt as new TableReference objects,
	/// and parameters and group items are added item by item from the source lists.
	/// </summary>
	public ColumnsRequest Clone() {
		ColumnsRequest copy = NewInstance();
		copy.Columns = new ListWrapper<ColumnMapping>();
		using(ListWrapperEnumerator<ColumnMapping> columns = Columns.CreateEnumerator()) {
			while(columns.MoveNext()) {
				ColumnMapping column = columns.Current;
				copy.Columns.Add(column.Clone());
			}
		}

		copy.ProcedureName = ProcedureName;
		if(Where != null) {
			copy.Where = Where.Negated();
		}
		if(Having != null) {
			copy.Having = Having.Negated();
		}

		copy.Orders = new ListWrapper<TableReference>();
		using(ListWrapperEnumerator<TableReference> orders = Orders.CreateEnumerator()) {
			while(orders.MoveNext()) {
				TableReference order = orders.Current;
				copy.Orders.Add(new TableReference(order.Name, order.Schema));
			}
		}

		using(ListWrapperEnumerator<ColumnSpec> parameters = Parameters.CreateEnumerator()) {
			while(parameters.MoveNext()) {
				copy.Parameters.Add(parameters.Current);
			}
		}

		using(ListWrapperEnumerator<SelectColumn> groupItems = GroupItems.CreateEnumerator()) {
			while(groupItems.MoveNext()) {
				copy.GroupItems.Add(groupItems.Current);
			}
		}

		if(this.Aliases != null) {
			copy.Aliases = new GenericTable<string, string>();
			ArrayListCursor keys = this.Aliases.KeyList();
			while(keys.IsAtEnd()) {
				string key = (string)keys.NextItem();
				copy.Aliases.Exchange(key, this.Aliases.Lookup(key));
			}
		}

		copy.Distinct = Distinct;
		copy.HasTop = HasTop;
		copy.Limit = Limit;
		copy.Offset = Offset;
		return copy;
	}

	/// <summary>
	/// Renders with the default name formatter; the base FormatSql returns an empty string, so the
	/// real output comes from subclasses such as StoredProcedureStatement.
	/// </summary>
	public string ToSql() {
		string sql = FormatSql(SqlNameFormatter.Default);
		return sql;
	}

	public virtual string FormatSql(SqlNameFormatter formatter) {
		return "";
	}

	protected internal virtual ColumnsRequest NewInstance() {
		return null;
	}

	/// <summary>
	/// Writes the select list as comma-separated items: plain columns by formatted name, functions
	/// by their own SQL, and literals by their formatted token, each with an alias where one
	/// applies.
	/// </summary>
	protected internal void AppendColumns(StringBuilder builder, SqlNameFormatter formatter) {
		bool needsComma = false;
		using(ListWrapperEnumerator<ColumnMapping> columns = Columns.CreateEnumerator()) {
			while(columns.MoveNext()) {
				ColumnMapping column = columns.Current;
				if(needsComma) {
					builder.Append(", ");
				}

				if(column.Kind == ColumnRole.Column) {
					if(column.Name.Equals("*")) {
						builder.Append(column.Name);
					}				
					else {
						builder.Append(formatter.FormatName(column.Name));
					}

					// Example: Name "price" with Alias "price" gives only the formatted price,
					// while Alias "cost" gives price AS cost, with both names passed through the
					// formatter.
					if(!(column.Alias == null || column.Alias.Equals("") || column.Alias.Equals(column.Name))) {
						builder.Append(" AS ").Append(formatter.FormatName(column.Alias));
					}
				}			
				else if(column.Kind == ColumnRole.Function) {
					// Kind alone decides this cast, so any item marked Function has to be a
					// FunctionCall.
					builder.Append(((FunctionCall)column).ToSql());
					if(!(column.Alias == null || column.Alias.Equals(""))) {
						builder.Append(" AS ").Append(formatter.FormatName(column.Alias));
					}
				}			
				else if(column.Kind == ColumnRole.Literal) {
					// Literal items always get an alias from ParseColumnExpression, such as
					// Column3, so AS is written without a check.
					builder.Append(SqlTokenizer.FormatToken(column.Token, formatter)).Append(" AS ").Append(formatter.FormatName(column.Alias));
				}

				needsComma = true;
			}
		}
	}

	/// <summary>
	/// Where has to be set before this call; when no WHERE clause was parsed it is null and the
	/// call would throw.
	/// </summary>
	protected internal void AppendWhere(StringBuilder builder, SqlNameFormatter formatter) {
		Where.AppendSql(builder, formatter);
	}

	/// <summary>
	/// Records the current token if it is a keyword, then every following keyword-kind token,
	/// stopping at the first token of another kind, which is peeked and left unread.
	/// </summary>
	protected internal void ParseNameList(SqlTokenizer tokenizer) {
		ColumnSpec token = tokenizer.LastToken();
		if(token.Kind == ValueKind.Keyword) {
			UsedNames.Add(token.Text);
		}

		while(tokenizer.PeekToken().Kind == ValueKind.Keyword) {
			ColumnSpec next = tokenizer.NextToken();
			UsedNames.Add(next.Text);
		}
	}

	/// <summary>
	/// The first NextToken positions the tokenizer so that ParseColumn can start from LastToken.
	/// After each item, the last token left by ParseColumn decides what comes next: the terminator
	/// or end of input stops, ',' moves on to the next item, and anything else is an error.
	/// </summary>
	protected internal void ParseColumnList(SqlTokenizer tokenizer, string terminator) {
		// Holds the aliases used so far in this list only; each call starts with an empty set.
		ObjectTable usedAliases = new ObjectTable();
		ColumnMapping column = null;
		ColumnSpec token = tokenizer.NextToken();

		while(true) {
			column = this.ParseColumn(tokenizer);
			AssignUniqueAlias(usedAliases, column);
			// Any function item marks the whole request as containing expressions.
			if(column is FunctionCall) {
				HasExpressions = true;
			}

			Columns.Add(column);
			token = tokenizer.LastToken();

			if(token.Equals(terminator) || token.IsEndOfInput()) {
				break;
			}

			if(token.Equals(",")) {
				tokenizer.NextToken();
			}			
			else {
				throw tokenizer.CreateError("Expected column name, ',', or '" + terminator + "', found '" + token + "' instead.");
			}
		}
	}

	/// <summary>
	/// An explicit alias is used as the base name; without one, the column name is the base.
	/// </summary>
	private void AssignUniqueAlias(ObjectTable usedAliases, ColumnMapping column) {
		if(!(column.Alias == null || column.Alias.Equals(""))) {
			column.Alias = MakeUniqueName(usedAliases, column.Alias);
		}		
		else {
			column.Alias = MakeUniqueName(usedAliases, column.Name);
		}
	}

	/// <summary>
	/// Passes the name through NameResolver.RemoveQualifier, then appends 1, 2 and so on while
	/// ContainsName reports a case-insensitive match. For example, with Total and Total1 taken,
	/// Total becomes Total2. The result is recorded so that later columns avoid it.
	/// </summary>
	private string MakeUniqueName(ObjectTable usedAliases, string name) {
		string baseName = name = NameResolver.RemoveQualifier(name);
		int suffix = 1;
		while(ContainsName(usedAliases, name)) {
			name = baseName + suffix;
			suffix++;
		}

		usedAliases.Exchange(name, name);
		return name;
	}

	private bool ContainsName(ObjectTable usedAliases, string name) {
		bool found = false;
		ArrayListCursor keys = usedAliases.KeyList();
		while(keys.IsAtEnd()) {
			if(TextConverter.EqualsIgnoreCase(ValueHelper.ToSafeString(keys.NextItem()), name)) {
				found = true;
				break;
			}
		}

		return found;
	}

	/// <summary>
	/// Parses one item starting at the tokenizer's last token, stamps it with tableName, then reads
	/// one more token. If that token is 'as', the next token becomes the alias and one more token
	/// is read. Either way the last token is the one after the item, which ParseColumnList checks
	/// for ',' or the terminator.
	/// </summary>
	protected internal ColumnMapping ParseColumn(SqlTokenizer tokenizer) {
		// A one-element array lets ParseColumnExpression hand back the built column along with the
		// token it returns.
		ColumnMapping[] result = new ColumnMapping[1];
		ParseColumnExpression(tokenizer, true, tableName, result);
		ColumnMapping column = result[0];
		column.TableName = tableName;
		ColumnSpec next = tokenizer.NextToken();
		if(next.Equals("as")) {
			column.Alias = tokenizer.NextToken().Text;
			tokenizer.NextToken();
		}
		return column;
	}

	/// <summary>
	/// Builds result[0] and returns the token holding the item's value. A leading keyword is
	/// recorded in UsedNames and skipped, 'table.column' keeps only the part after the dot, and a
	/// name followed by '(' becomes a FunctionCall whose arguments are read up to ')'. A token that
	/// is not an identifier becomes a literal item.
	/// </summary>
	protected internal ColumnSpec ParseColumnExpression(SqlTokenizer tokenizer, bool useLastToken, string table, ColumnMapping[] result) {
		result[0] = new ColumnMapping("");
		ColumnSpec token = useLastToken ? tokenizer.LastToken() : tokenizer.NextToken();
		if(token.Kind == ValueKind.Keyword) {
			UsedNames.Add(token.Text);
			token = tokenizer.NextToken();
		}

		if(token.IsEndOfInput()) {
			throw tokenizer.CreateError("Unexpected end of statement found while parsing column name.");
		}

		ColumnSpec next = tokenizer.PeekToken();
		if(next.Equals(".")) {
			tokenizer.NextToken();
			token = tokenizer.NextToken();
			if(token.IsEndOfInput()) {
				throw tokenizer.CreateError("Unexpected end of statement found; expected column name after table name.");
			}
		}		
		else if(next.Equals("(")) {
			FunctionCall function = new FunctionCall("");
			function.Name = tokenizer.LastToken().Text;
			// A function named expr, in any case, switches the tokenizer into expression mode and
			// lets arguments follow one another without commas; the mode is set again after each
			// token and cleared after ')'.
			bool isExpression = tokenizer.expressionMode = function.Name.ToLower().Equals("expr");
			bool expectingArgument = false;
			tokenizer.NextToken();
			token = next = tokenizer.NextToken();
			// The name and '(' have already been skipped. expectingArgument is true right after a
			// comma or an operator, so end of input at that point reports a missing parameter
			// rather than a missing parenthesis.
			while(!(next.Equals(")"))) {
				if(next.IsEndOfInput()) {
					if(expectingArgument) {
						throw tokenizer.CreateError("Unexpected end of statement found; expected parameter.");
					}					
					else {
						throw tokenizer.CreateError("Unexpected end of statement found; expected end parenthesis.");
					}
				}				
				else if(next.IsKeyword("FROM")) {
					throw tokenizer.CreateError("Expected end parenthesis. Found '" + next.Text + "'.");
				}				
				else if(next.Kind == ValueKind.Identifier && !next.IsParameter()) {
					token = this.ParseColumnExpression(tokenizer, true, table, result);
					function.Arguments.Add(result[0]);
					expectingArgument = false;
					// CAST(x AS type(length, scale)) adds the type, length and scale as three
					// extra arguments after x, with length and scale defaulting to -1; CAST(v AS
					// VARCHAR(20)) yields v, VARCHAR, 20 and -1.
					if(function.Name.ToUpper().Equals("CAST")) {
						tokenizer.ExpectToken("AS");
						ColumnSpec dataType = tokenizer.NextToken();
						if(dataType.Kind != ValueKind.Identifier) {
							throw tokenizer.CreateError("Syntax error near [" + dataType + "]. Expected datatype.");
						}

						ColumnSpec length = new ColumnSpec("-1", ValueKind.Number);
						ColumnSpec scale = new ColumnSpec("-1", ValueKind.Number);
						if(tokenizer.PeekToken().Equals("(")) {
							tokenizer.NextToken();
							length = tokenizer.NextToken();
							if(length.Kind != ValueKind.Number) {
								throw tokenizer.CreateError("Syntax error near [" + length + "]. Expected length.");
							}

							if(tokenizer.PeekToken().Equals(",")) {
								tokenizer.NextToken();
								scale = tokenizer.NextToken();
								if(scale.Kind != ValueKind.Number) {
									throw tokenizer.CreateError("Syntax error near [" + scale + "]. Expected scale.");
								}
							}

							tokenizer.ExpectToken(")");
						}

						function.Arguments.Add(dataType);
						function.Arguments.Add(length);
						function.Arguments.Add(scale);
					}
				}				
				else if(next.IsStringLiteral(",")) {
					// A comma is rejected as the first token of the list or directly after another
					// comma.
					if(function.Arguments.Mc() == 0 || expectingArgument) {
						throw tokenizer.CreateError("Unexpected delimiter '" + next.Text + "' found.");
					}

					expectingArgument = true;
				}				
				else {
					// Other tokens, such as literals, operators and parameters, are added as they
					// stand; outside expr they are allowed only first in the list or after a comma
					// or an operator.
					if(!(isExpression || function.Arguments.Mc() <= 0 || expectingArgument)) {
						throw tokenizer.CreateError("Expected ',', found '" + next.Text + "'.");
					}

					function.Arguments.Add(next);
					// An operator leaves the list expecting another operand.
					expectingArgument = next.Kind == ValueKind.Operator;
				}
				tokenizer.expressionMode = isExpression;
				next = tokenizer.NextToken();
			}
			result[0] = function;
			tokenizer.expressionMode = false;
		}

		ColumnMapping column = result[0];
		if(column is FunctionCall) {
			// Functions without an alias get one built by FunctionCall.BuildAlias.
			if(!(column.Alias != null && column.Alias.Length > 0)) {
				column.Alias = FunctionCall.BuildAlias((FunctionCall)column);
			}
		}		
		else {
			if(token.Kind != ValueKind.Identifier) {
				// With two columns already added, a literal becomes Column2 in both Name and Alias
				// and keeps its token for output.
				column.Name = column.Alias = "Column" + Columns.GetCount();
				column.Token = token;
				column.Kind = ColumnRole.Literal;
			}			
			else {
				column.Name = token.Text;
			}
		}
		return token;
	}

	/// <summary>
	/// Reads one token. End of input leaves Where null, 'WHERE' parses the criteria and reads one
	/// token past them, and any other token is an error only when required is true.
	/// </summary>
	public void ParseWhere(SqlTokenizer tokenizer, bool required) {
		ColumnSpec token = tokenizer.NextToken();
		if(token.IsEndOfInput()) {
			Where = null;
		}		
		else {
			if(!token.Equals("WHERE")) {
				if(required) {
					throw tokenizer.CreateError("Expected WHERE but found: " + tokenizer.LastToken());
				}
			}			
			else {
				Where = this.ParseCriteria(tokenizer);
				tokenizer.NextToken();
			}
		}	
	}

	/// <summary>
	/// Parses by operator precedence: comparisons go on the operand stack, and AND, OR, NOT and
	/// parentheses go on the operator stack. Before AND or OR is pushed, stacked operators whose
	/// LogicalOperator value is not lower are reduced. Parsing stops at end of input, at a second
	/// operand in a row, or when the outermost ')' closes and no AND, OR or operator follows.
	/// </summary>
	protected internal Condition ParseCriteria(SqlTokenizer tokenizer) {
		ColumnSpec first = tokenizer.PeekToken();
		if(first.IsEndOfInput()) {
			throw tokenizer.CreateError("Unexpected end of statement found; expected criteria after 'WHERE'.");
		}

		TypedStack<Condition> operands = new TypedStack<Condition>();
		TypedStack<LogicalOperator> operators = new TypedStack<LogicalOperator>();
		bool lastWasOperand = false;
		int depth = 0;
		while(true) {
			ColumnSpec token = tokenizer.PeekToken();
			if(token.IsEndOfInput()) {
				break;
			}

			LogicalOperator kind = GetOperatorKind(token.Text);
			if(kind == LogicalOperator.None) {
				// Two operands in a row mean the criteria have ended and the token belongs to the
				// next clause.
				if(lastWasOperand) {
					break;
				}
				operands.Push(this.ParseCondition(tokenizer));
				lastWasOperand = true;
			}			
			else {
				lastWasOperand = false;
				tokenizer.NextToken();
				if(kind == LogicalOperator.OpenParen) {
					depth++;
					operators.Push(kind);
				}				
				else if(kind == LogicalOperator.Not) {
					operators.Push(kind);
				}				
				else if(kind == LogicalOperator.CloseParen) {
					depth--;
					bool matched = false;
					while(operators.GetCount() > 0) {
						LogicalOperator top = operators.Pop();
						if(top == LogicalOperator.OpenParen) {
							matched = true;
							break;
						}

						ReduceCriteria(operands, top);
					}
					if(!matched) {
						if(tokenizer.unusedCounter > 0) {
							tokenizer.Rewind();
							break;
						}
						else {
							throw tokenizer.CreateError("Found ')' with no matching '('.");
						}
					}

					// At the outermost level a pending NOT applies to the whole group in
					// parentheses, so NOT (a = 1 AND b = 2) becomes a != 1 OR b != 2.
					if(depth == 0) {
						if(operators.GetCount() > 0 && operators.Peek() == LogicalOperator.Not) {
							operators.Pop();
							this.Negate(operands.Peek());
						}

						token = tokenizer.PeekToken();
						//end of this level
						if(!(token.Equals("AND") || token.Equals("OR") || token.Kind == ValueKind.Operator)) {
							break;
						}
					}
				}				
				else {
					while(operators.GetCount() > 0 && kind <= operators.Peek()) {
						LogicalOperator top = operators.Pop();
						ReduceCriteria(operands, top);
					}
					operators.Push(kind);
				}
			}

		}	
		// Leftover operators are reduced in stack order, and a leftover parenthesis means a '('
		// was never closed.
		while(operators.GetCount() > 0) {
			LogicalOperator remaining = operators.Pop();
			if(remaining == LogicalOperator.CloseParen || remaining == LogicalOperator.OpenParen) {
				throw tokenizer.CreateError("Found '(' with no matching ')'.");
			}

			ReduceCriteria(operands, remaining);
		}
		// The single remaining operand is the whole condition tree.
		return operands.Pop();
	}

	/// <summary>
	/// Negates in place by De Morgan's laws: AND and OR swap and both sides are negated, while a
	/// comparison takes its opposite operator, for example &lt; becomes &gt;=. Any operator not
	/// listed here, such as LIKE or IN, raises an exception.
	/// </summary>
	protected internal void Negate(Condition condition) {
		if(condition is LogicalExpression) {
			LogicalExpression logical = (LogicalExpression)condition;
			switch(logical.Operator) {
				case LogicalOperator.And:
					logical.Operator = LogicalOperator.Or;
					Negate(logical.Left);
					Negate(logical.Right);
					break;
				case LogicalOperator.Or:
					logical.Operator = LogicalOperator.And;
					Negate(logical.Left);
					Negate(logical.Right);
					break;
			}
		}		
		else {
			ComparisonExpression comparison = (ComparisonExpression)condition;
			if(comparison.Operator.Equals("=")) {
				comparison.Operator = "!=";
			}			
			else if(comparison.Operator.Equals("!=")) {
				comparison.Operator = "=";
			}			
			else if(comparison.Operator.Equals("<")) {
				comparison.Operator = ">=";
			}			
			else if(comparison.Operator.Equals(">")) {
				comparison.Operator = "<=";
			}			
			else if(comparison.Operator.Equals(">=")) {
				comparison.Operator = "<";
			}			
			else if(comparison.Operator.Equals("<=")) {
				comparison.Operator = ">";
			}			
			else if(comparison.Operator.Equals("IS")) {
				comparison.Operator = "IS NOT";
			}			
			else if(comparison.Operator.Equals("IS NOT")) {
				comparison.Operator = "IS";
			}			
			else {
				throw new System.Exception("Unable to negate the operator " + comparison.Operator);
			}
		}		
	}

	/// <summary>
	/// NOT negates the top operand in place and leaves it on the stack. Other operators pop right
	/// and then left, so a AND b is pushed back as And(a, b).
	/// </summary>
	protected internal void ReduceCriteria(TypedStack<Condition> operands, LogicalOperator logicalOperator) {		
		if(logicalOperator == LogicalOperator.Not) {
			this.Negate(operands.Peek());
		}		
		else {
			Condition right = operands.Pop();
			Condition left = operands.Pop();
			LogicalExpression combined = new LogicalExpression(logicalOperator, left, right);
			operands.Push(combined);
		}
	}

	/// <summary>
	/// The words match in any case, while parentheses must match exactly; anything else is None,
	/// which means an operand starts here.
	/// </summary>
	protected internal LogicalOperator GetOperatorKind(string text) {
		LogicalOperator kind;
		if(TextHelper.EqualsIgnoreCase(text, "and")) {
			kind = LogicalOperator.And;
		}		
		else if(TextHelper.EqualsIgnoreCase(text, "not")) {
			kind = LogicalOperator.Not;
		}		
		else if(TextHelper.EqualsIgnoreCase(text, "or")) {
			kind = LogicalOperator.Or;
		}		
		else if(text.Equals("(")) {
			kind = LogicalOperator.OpenParen;
		}		
		else if(text.Equals(")")) {
			kind = LogicalOperator.CloseParen;
		}		
		else {
			kind = LogicalOperator.None;
		}
		return kind;
	}

	/// <summary>
	/// Parses the left operand, the operator and the right operand, merging IS NOT, NOT LIKE and
	/// NOT IN into single operators. A function followed directly by AND or OR becomes a comparison
	/// with an empty operator and an empty right side.
	/// </summary>
	protected internal Condition ParseCondition(SqlTokenizer tokenizer) {
		ColumnMapping[] result = new ColumnMapping[1];
		ColumnSpec left = ParseColumnExpression(tokenizer, false, tableName, result);
		ColumnSpec op = tokenizer.PeekToken();
		bool isFunction = result[0] is FunctionCall;
		if((op.Equals("AND") || op.Equals("OR")) && isFunction) {
			return new ComparisonExpression((FunctionCall)result[0], "", new ColumnSpec("", ValueKind.Text));
		}

		tokenizer.NextToken();
		if(TextConverter.EqualsIgnoreCase("IS", op.Text)) {
			ColumnSpec next = tokenizer.PeekToken();
			if(TextConverter.EqualsIgnoreCase("NOT", next.Text)) {
				tokenizer.NextToken();
				op = new ColumnSpec("IS NOT", ValueKind.Operator);
			}
		}

		if(TextConverter.EqualsIgnoreCase("NOT", op.Text)) {
			ColumnSpec next = tokenizer.PeekToken();
			if(TextConverter.EqualsIgnoreCase("LIKE", next.Text)) {
				tokenizer.NextToken();
				op = new ColumnSpec("NOT LIKE", ValueKind.Operator);
			}			
			else if(TextConverter.EqualsIgnoreCase("IN", next.Text)) {
				tokenizer.NextToken();
				op = new ColumnSpec("NOT IN", ValueKind.Operator);
			}
		}

		ColumnSpec right = tokenizer.NextToken();
		// IN and NOT IN need a list in parentheses. A list starting with SELECT is joined back
		// into text such as (SELECT id FROM t); otherwise values are collected with commas dropped
		// and each '?' numbered.
		if(TextConverter.EqualsIgnoreCase("IN", op.Text) || TextConverter.EqualsIgnoreCase("NOT IN", op.Text)) {
			if(right.Equals("(")) {
				right = tokenizer.NextToken();
				StringBuilder subquery = null;
				SqlArgumentList values = null;
				if(right.Equals("SELECT")) {
					subquery = new StringBuilder();
				}				
				else {
					values = new SqlArgumentList();
				}

				while(!(right.IsEndOfInput() || right.Equals(")"))) {
					if(values != null) {
						if(right.Equals(ColumnSpec.Placeholder)) {
							values.Add(new ColumnSpec("@" + (this.ParameterIndex++), ValueKind.Identifier));
						}						
						else if(!right.Equals(",")) {
							values.Add(right);
						}
					}					
					else {
						if(subquery.Length > 0) {
							subquery.Append(" ");
						}

						// Quoted tokens are wrapped in single quotes again when the subquery text
						// is rebuilt.
						if(right.IsQuoted) {
							subquery.Append("'").Append(right.Text).Append("'");
						}						
						else {
							subquery.Append(right.Text);
						}

					}

					right = tokenizer.NextToken();
				}


				// The value list itself becomes the right operand, with its text set to the list's
				// string form.
				if(values != null) {
					right = values;
					right.Text = values.ToString();
				}				
				else {
					right = new ColumnSpec("(" + subquery.ToString() + ")", ValueKind.Text);
				}
			}			
			else {
				throw new System.Exception("The [" + op.Text + "] must be followed by a list of items enclosed in a parenthesis.");
			}
		}

		// End of input in any part is an error, except in a function condition.
		if(left.IsEndOfInput() || op.IsEndOfInput() || right.IsEndOfInput()) {
			if(!isFunction) {
				throw tokenizer.CreateError("Unexpected end of statement found while parsing criteria.");
			}
		}

		// A lone '?' becomes the next numbered parameter; on a fresh instance, a = ? AND b = ?
		// gives @1 and then @2.
		if(right.Equals(ColumnSpec.Placeholder)) {
			right = new ColumnSpec("@" + (this.ParameterIndex++), ValueKind.Identifier);
		}

		Condition condition = isFunction ? new ComparisonExpression((FunctionCall)result[0], op.Text, right) :
		new ComparisonExpression(left, op.Text, right);
		return condition;
	}
}
 }
