/*
 * Parses a SELECT statement from a SqlParser token stream into the query fields inherited from
 * SelectQuery2, renders those fields back to SQL text for a QuoteStyle, and can fold a nested FROM
 * subquery into the outer query. ParseQuery drives parsing in a fixed order: modifiers, the column
 * list up to FROM, table sources with joins, WHERE, then ORDER BY and GROUP BY in either order,
 * HAVING, a late ORDER BY, and LIMIT. The table-source methods share two stacks, one for table
 * tokens and one for aliases, plus a one-element bool array passed by reference. That array marks
 * a comma-separated source, which becomes a NATURAL join entry. MergeSubQuery rewrites column
 * references through both select lists before taking over the subquery's table and alias maps.
 */
using System;

namespace DbOperations {
	/// <summary>
	/// A SELECT query that can hold one nested query parsed from a parenthesised FROM source.
	/// </summary>
	public class SelectQuery: SelectQuery2 {
		/// <summary>
		/// Set only by ParseTableSource when a FROM source starts with "(SELECT"; MergeSubQuery
		/// clears it after merging.
		/// </summary>
		public SelectQuery SubQuery;
		public bool Distinct=false;
		public SelectQuery() { }
		public SelectQuery(SqlParser parser) { ParseQuery(parser, false); }
		public SelectQuery(SqlParser parser,bool nested) { ParseQuery(parser,nested); }
		/// <summary>
		/// Each clause parser is entered with the parser's current token on that clause's keyword
		/// and leaves the current token on whatever follows the clause, so the order of the checks
		/// below decides which clause orders are accepted.
		/// </summary>
		protected internal virtual void ParseQuery(SqlParser parser,bool nested) {
			ParseModifiers(parser);
			ParseColumns(parser, "FROM");
			if (!parser.CurrentToken().IsWord()){
				ParseFrom(parser);
				ParseWhere(parser,false,nested);
				// ORDER BY and GROUP BY may each appear once, in either order; the flags stop the
				// loop from parsing the same clause twice.
				bool orderParsed=false;
				bool groupParsed=false;
				while(true){
					if(parser.CurrentToken().Equals("ORDER")&&!orderParsed){
						ParseOrderBy(parser,nested);
						orderParsed=true;
					}else if(parser.CurrentToken().Equals("GROUP")&& !groupParsed){
						ParseGroupByClause(parser,nested);
						groupParsed=true;
					} else { break; }
				}
				// HAVING is read only after the ORDER/GROUP loop, so "GROUP BY g HAVING h ORDER BY
				// o" reaches the second ORDER check below.
				if(parser.CurrentToken().Equals("HAVING")){
					ParseHaving(parser);
				}
				if(parser.CurrentToken().Equals("ORDER")&&!orderParsed){
					ParseOrderBy(parser,nested);
				}
				if(parser.CurrentToken().Equals("LIMIT")){
					ParseLimit(parser);
				}
				ParseGroupBy(parser);
			}
		}
		/// <summary>
		/// Sets the subclass fields on the new instance: Distinct is copied and SubQuery is copied
		/// through its own Clone call.
		/// </summary>
		protected internal override SelectQuery2 CreateInstance() {
			SelectQuery2 copy=new SelectQuery();
			((SelectQuery)copy).Distinct=Distinct;
			if(SubQuery!=null){
				((SelectQuery)copy).SubQuery=(SelectQuery)SubQuery.Clone();
			}
			return copy;
		}
		/// <summary>
		/// Writes the clauses in fixed order: modifiers, columns, FROM with alias and joins, WHERE,
		/// GROUP BY, ORDER BY, LIMIT. With no table name only the SELECT part is returned.
		/// </summary>
		public override string Render(QuoteStyle style) {
			TextBuffer sql=new TextBuffer();
			sql.Append("SELECT ");
			if (IsAllColumns) sql.Append("_LAST_ ");
			// A negative Limit means no row limit. In ANSI mode the limit becomes a TOP prefix and
			// useLimit is cleared so no trailing LIMIT is written; e.g. Limit 10 gives "SELECT
			// TOP 10 ...".
			bool useLimit=Limit>=0;
			if(useLimit && style.IsAnsiMode()) {
				sql.Append(" TOP ").Append(Limit).Append(" ");
				useLimit=false;
			}
			if(Distinct)sql.Append("DISTINCT ");
			WriteColumns(sql, style);
			if (TableName == null || TableName.Length<1){return sql.ToString();}else {
				sql.Append(" FROM ").Append(style.QuoteIdentifier(TableName));
				if(Suffix!=null && !Suffix.Equals("")) sql.Append(" AS "+style.QuoteIdentifier(Suffix)) ;
				if(Joins!=null) {
					for(int i=0; i<Joins.Count();i++) {
						// NATURAL entries come from comma-separated FROM sources and are written
						// back as ", table"; every other prefix is written as "<prefix> JOIN".
						if(Joins.GetAt(i).Prefix.Equals("NATURAL")){sql.Append(", ") ;} else {
							sql.Append(" "+Joins.GetAt(i).Prefix+" JOIN ");
						}
					 sql.Append(style.QuoteIdentifier(Joins.GetAt(i).Suffix));
						if(Joins.GetAt(i).CharTable!=null && !Joins.GetAt(i).CharTable.Equals("")){ sql.Append(" AS "+style.QuoteIdentifier(Joins.GetAt(i).CharTable)); }	
						// Only a ComparisonCondition produces ON text, quoting both sides as
						// identifiers; other condition kinds add nothing.
						if(Joins.GetAt(i).Condition!=null) {
							if(Joins.GetAt(i).Condition is ComparisonCondition){
								ComparisonCondition on=(ComparisonCondition)Joins.GetAt(i).Condition;
								sql.Append(" ON " +style.QuoteIdentifier(on.LeftToken.Text)+" "+on.Operator +" "+ style.QuoteIdentifier(on.RightToken.Text)  ) ;
							}
						}
					}
				}
				if(Where!=null) {
					sql.Append(" WHERE ");
					WriteWhere(sql, style);
				}
				if(GroupBy.Count()>0) {
					sql.Append(" GROUP BY ");
					for(int i=0; i< GroupBy.Count();i++) {
						if(i>0) {
							sql.Append(", ");
						}
						sql.Append(style.QuoteIdentifier(GroupBy.GetAt(i).Text));
					}
				}
				if(OrderBy.Count()>0) {
					sql.Append(" ORDER BY ");
					for(int i=0; i<OrderBy.Count();i++) {
						if(i>0) {
							sql.Append(", "); 
						}
						sql.Append(style.QuoteIdentifier(OrderBy.GetAt(i).SourceName)).Append(" ").Append(GetDirectionText(OrderBy.GetAt(i).Listener));
					}
				}
				// Example: Limit 10 and Offset 5 with a style that is both wrapped and
				// schema-aware gives " LIMIT 5,10"; an Offset of -1 gives " LIMIT 10".
				if(useLimit && style.IsWrappedValue()) {
					sql.Append(" LIMIT ");
					if(Offset !=-1 && style.IsSchemaAwareValue()) {
						sql.Append(Offset +",");
					}
					sql.Append(Limit);
				}
			}
			return sql.ToString();
		}
		/// <summary>
		/// Any value other than Descending, including Ascending, is written as ASC.
		/// </summary>
		private string GetDirectionText(EventSink direction) {
			return direction==EventSink.Descending?"DESC":"ASC";
		}
		/// <summary>
		/// Accepts at most one of _LAST_, TOP or DISTINCT; the keyword is consumed only when it
		/// matches. For TOP, ParseRowCount starts from that keyword as the current token.
		/// </summary>
		public void ParseModifiers (SqlParser parser) {
			Token token = parser.PeekToken();
			if(token.IsKeyword("_LAST_")) {
				parser.NextToken();
				IsAllColumns=true;
			}else if(token.IsKeyword("TOP")) {
				parser.NextToken();
				ParseTop(parser);
			} else if(token.IsKeyword("DISTINCT")) {
				parser.NextToken();
				Distinct=true;
			}
		}
		/// <summary>
		/// Loops while the next tokens form a join, adding one SqlParameterHelper per join to
		/// Joins. It stops at the first token that neither names a join type nor is JOIN.
		/// </summary>
		public void ParseJoins(SqlParser parser,CriterionStack<Token> tables, CriterionStack<string> aliases,bool[] natural) {
			while(true) {
				Token token=parser.PeekToken();
				bool hasJoinType=false;
				string joinType="";
				// Join type words combine: "LEFT OUTER JOIN" yields "LEFT OUTER", while "LEFT"
				// alone still requires JOIN to follow.
				if(token.Equals("FULL")||token.Equals("LEFT")||token.Equals("RIGHT")||token.Equals("CROSS")) {
					joinType+=token.Text.ToUpper();
					parser.NextToken();
					token=parser.PeekToken();
					hasJoinType=true;
				}
				if(token.Equals("INNER")||token.Equals("OUTER")) {
					if(hasJoinType) {
						joinType+=" ";
					}
					joinType+=token.Text.ToUpper();
					parser.NextToken();
					token=parser.PeekToken();
					hasJoinType=true;
				}
				// A bare JOIN is recorded as INNER; any other token ends the loop without
				// consuming it.
				if(hasJoinType) {
					parser.ExpectKeyword("JOIN");
				} else if (token.Equals("JOIN")){
					joinType="INNER";
					parser.NextToken();
				} else {
					break;
				}
				ParseTableSource(parser,tables ,aliases,natural);
				SqlParameterHelper join= new SqlParameterHelper();
				join.Prefix=joinType;
				// The joined table was pushed last by ParseTableSource, so it is popped here. An
				// empty stack gives Token.Empty and an empty table name.
				join.Terminator=tables.Count()>0? tables.Pop():Token.Empty;
				join.Suffix=join.Terminator.Equals(Token.Empty) ? "" : join.Terminator.Text;
				join.CharTable=aliases.Count()>0?aliases.Pop():"";
				// The ON condition is optional; without it Condition stays unset and Render writes
				// no ON text.
				if(parser.PeekToken().Equals("ON")) {
					parser.ExpectKeyword("ON");
					join.Condition=ParseCriteria(parser);
				}
				Joins.Add(join);
			}
		}
		/// <summary>
		/// Expects the current token to be FROM. The first table stays on the stack through
		/// ParseTableSource, because later sources are popped into joins there, and is popped here
		/// as the main table.
		/// </summary>
		public void ParseFrom(SqlParser parser) {
			if(!parser.CurrentToken().Equals("FROM")) { throw parser.CreateError(Messages.Format("Expected FROM. Found: {0}",new object[]{parser.CurrentToken()})); }
			CriterionStack<Token> tables=new CriterionStack<Token>();
			CriterionStack<string> aliases=new CriterionStack<string>();
			ParseTableSource(parser,tables,aliases, new bool[]{false});
			// Example: "FROM a x, b" pushes a and x, then pushes b and turns it into a NATURAL
			// join, so a and x remain for TableName and Suffix.
			if(tables.Count()>0) {
				EmptyToken=tables.Pop();
				TableName= EmptyToken.Text;
				Suffix= aliases.Count()>0?aliases.Pop() : "";
			}
			if(ColumnAliases.Count()<=0) {
				parser.CreateError(Messages.Format("Syntax error near [{0}]",new object[]{parser.CurrentToken()}));
			}
		}
		/// <summary>
		/// Reads one source and then every following source, join or comma-separated entry, until
		/// ParseSelectList reports the end.
		/// </summary>
		public void ParseTableSource(SqlParser parser,CriterionStack<Token> tables, CriterionStack<string> aliases, bool[] natural) {
			Token token=parser.PeekToken();
			// For a source beginning with an open brace, the brace and the token after it are
			// consumed, and the token after those is peeked as the current source token.
			if(token.Equals(Token.OpenBrace)) {
				parser.NextToken();
				parser.NextToken();
				token=parser.PeekToken();
			}
			// A parenthesised SELECT becomes SubQuery, parsed in nested mode so its clauses stop
			// at ")". Any other parenthesised content is parsed as a group of sources.
			if(token.Equals("(")) {
				parser.NextToken();
				token=parser.PeekToken();
				if (token.Equals("SELECT")){
					parser.NextToken();
					SubQuery = new SelectQuery(parser,true);
				} else {
					ParseSourceGroup(parser,tables,aliases,natural);
				}
				if (parser.PeekToken().Equals(")")){
					parser.NextToken();
				}
			} 
			// natural[0] is set by ParseSelectList when it consumes a comma. The source just
			// pushed is then turned into a NATURAL join, and the flag is reset for the next
			// source.
			while(ParseSelectList(parser,tables,aliases,natural)) {
				if(natural[0]){
					SqlParameterHelper join=new SqlParameterHelper();
					join.Prefix="NATURAL";
					join.Terminator=tables.Count()>0? tables.Pop():Token.Empty;
					join.Suffix=join.Terminator.Equals(Token.Empty) ? "" : join.Terminator.Text;
					join.CharTable=aliases.Count()>0?aliases.Pop():"";
					Joins.Add(join);
				}
				natural[0]=false;
			}
		}
		/// <summary>
		/// parser.Offset is incremented on entry and decremented only when the closing ")" is
		/// consumed.
		/// </summary>
		private void ParseSourceGroup(SqlParser parser,CriterionStack<Token> tables, CriterionStack<string> aliases, bool[] natural) {
			parser.Offset++;
			while(true) {
				ParseTableSource(parser,tables ,aliases,natural);
				Token token=parser.PeekToken();
				if(token.IsWord() || !token.Equals(")")){
					throw parser.CreateError(Messages.Format("Missing closing parenthesis.",new object[0]));
				}
				if(token.Equals(")")) {
					parser.NextToken();
					parser.Offset--;
					break;
				}
			}
		}
		/// <summary>
		/// Consumes any joins, an optional comma and then one table with an optional alias. Returns
		/// true when a table was pushed and false at the end of the sources or on a closing brace.
		/// </summary>
		public bool ParseSelectList(SqlParser parser,CriterionStack<Token> tables, CriterionStack<string> aliases, bool[] natural) {
			Token token=parser.PeekToken();
			if(IsJoinKeyword(token)) {
				ParseJoins(parser,tables,aliases,natural);
				token=parser.PeekToken();
			}
			// A comma marks the next table as a NATURAL join. A clause keyword or end token right
			// after the comma is rejected.
			if(token.Equals(",")) {
				parser.NextToken();
				token=parser.PeekToken();
				natural[0]=true;
				if(token.IsWord() ||IsSourceEnd(token)) {
					throw parser.CreateError(Messages.Format("Syntax error near [{0}]",new object[]{token}));
				}
			}
			if(IsSourceEnd(token)) {
				return false;
			} else if(token.Equals(Token.CloseBrace)) {
				parser.NextToken();
				return false;
			} else {
				Token table=token;
				string alias="";
				parser.NextToken();
				token=parser.PeekToken();
				if(token.Equals("AS")) {
					parser.NextToken();
					token=parser.PeekToken();
				}
				// An alias is present only when the next token is not a comma, clause end or join
				// keyword, and it must be a Column or Note token.
				if(!token.Equals(",") && !IsSourceEnd(token) && !IsJoinKeyword(token)) {
					if(!IsAliasToken(token)) {
						throw parser.CreateError(Messages.Format("Syntax error near [{0}]",new object[]{parser.CurrentToken()}));
					}
					alias=token.Text;
					parser.NextToken();
				}
				// Rejects a repeated AS, such as "t AS AS x".
				if(parser.CurrentToken().Equals("AS")) {
					throw parser.CreateError(Messages.Format("Syntax error near [{0}]",new object[]{parser.CurrentToken()}));
				}
				token=parser.PeekToken();
				if(!token.Equals(",") && !IsSourceEnd(token) && !IsJoinKeyword(token)) {
					throw parser.CreateError(Messages.Format("Syntax error near [{0}]",new object[]{token}));
				}
				// The table is registered under its name in ColumnAliases and ColumnTokens;
				// TableAliases gets an entry only when an alias exists, mapping alias to table
				// name.
				ColumnAliases.Store(table.Text,alias);
				ColumnTokens.Store(table.Text,table);
				if (alias != null && !alias.Equals("")){
					TableAliases.Store(alias,table.Text);
				}
				// The alias is pushed before the table, and callers pop the table stack first;
				// each pair stays matched because both stacks grow together.
				aliases.Push(alias);
				tables.Push(table);
				return true;
			}
		}
		/// <summary>
		/// Does nothing without a subquery. Otherwise it combines WHERE, ORDER BY, GROUP BY,
		/// columns and limit, takes over the subquery's table and alias maps, and clears SubQuery
		/// so a later call returns at once.
		/// </summary>
		public void MergeSubQuery() {
			if(SubQuery==null) {
				return;
			}
			// ResolveCondition changes ComparisonCondition objects in place, so both trees refer
			// to the resolved names before they are joined.
			Condition outerWhere=Where;
			ResolveCondition(outerWhere, false);
			Condition innerWhere=SubQuery.Where;
			ResolveCondition(innerWhere,true);
			// The inner condition becomes the left side of the AND; when only one side exists it
			// is used alone.
			if(innerWhere!=null && outerWhere!=null) {
				Where=new BinaryCondition(ConditionOperator.And,innerWhere,outerWhere);
			}else if(innerWhere!=null) {
				Where=innerWhere;
			}else if(outerWhere!=null) {
				Where=outerWhere;
			}
			ColumnList<DomainContext> outerOrder=new ColumnList<DomainContext>();
			foreach(DomainContext item in OrderBy){
				outerOrder.Add(ResolveOrderItem(item, false));
			}
			// Subquery items come first, then the outer items. A subquery item is dropped when an
			// outer item names the same column with a different direction.
			ColumnList<DomainContext> mergedOrder=new ColumnList<DomainContext>();
			if(SubQuery.OrderBy!=null) {
				foreach(DomainContext item in SubQuery.OrderBy){
					DomainContext resolved=ResolveOrderItem(item,true);
					string name=resolved.SourceName;
					DomainContext conflict=null;
					foreach(DomainContext outer in outerOrder){
						if(name.Equals(outer.SourceName) && resolved.Listener !=outer.Listener){
							conflict =outer;
							break;
						}
					}
					if(conflict==null) {
						mergedOrder.Add(resolved);
					}
				}
			}
			foreach(DomainContext item in outerOrder) {
				mergedOrder.Add(item);
			}
			OrderBy=mergedOrder;
			ColumnList<Token> outerGroup=new ColumnList<Token>();
			foreach(Token item in GroupBy){
				outerGroup.Add(ResolveToken(item, false));
			}
			// Subquery GROUP BY tokens are kept once each; the outer tokens are then appended
			// after them.
			ColumnList<Token> mergedGroup=new ColumnList<Token>();
			if(SubQuery.GroupBy!=null) {
				foreach(Token item in SubQuery.GroupBy){
					Token resolved=ResolveToken(item,true);
					Token existing=null;
					foreach(Token other in mergedGroup){
						if(resolved.Equals(other)) {
							existing=other;
							break;
						}
					}
					if(existing==null) {
						mergedGroup.Add(resolved);
					}
				}
			}
			foreach(Token item in outerGroup) {
				mergedGroup.Add(item);
			}
			GroupBy=mergedGroup;
			// When the outer query selects all columns it takes the subquery's column list.
			// Otherwise each outer column is rewritten through ResolveColumn. A subquery that
			// itself selects all leaves the outer columns unchanged.
			if(!SubQuery.SelectsAllColumns()) {
				if(SelectsAllColumns()) {
					Columns=SubQuery.Columns;
				}else {
					ColumnList<ByteLookup> columns=new ColumnList<ByteLookup>();
					foreach(ByteLookup column in Columns) {
						columns.Add(ResolveColumn(column, false));
					}
					Columns=columns;
				}
			}
			// The smaller non-negative limit wins; e.g. outer 10 and inner 5 give 5, and outer -1
			// with inner 5 gives 5.
			if(Limit >-1 && SubQuery.Limit>-1) {
				if(SubQuery.Limit < Limit) {
					Limit=SubQuery.Limit;
				}
			}else if(SubQuery.Limit >-1){
				Limit=SubQuery.Limit;
			}
			TableName=SubQuery.TableName;
			Suffix=SubQuery.Suffix;
			ColumnAliases=SubQuery.ColumnAliases;
			TableAliases=SubQuery.TableAliases;
			SubQuery=null;
		}
		/// <summary>
		/// Rewrites the item's column name through ResolveToken; the original item is returned when
		/// no usable token results.
		/// </summary>
		private DomainContext ResolveOrderItem(DomainContext item,bool fromSubQuery) {
			Token token= ResolveToken(new Token(item.SourceName,TokenKind.Column),fromSubQuery);
			DomainContext result;
			if(token!=null && !token.IsWord()) {
				result=new DomainContext(token,item.Listener);
			}else {
				result=item;
			}
			return result;
		}
		/// <summary>
		/// Walks BinaryCondition trees recursively and rewrites both tokens and both expressions of
		/// each comparison; other condition kinds are left as they are.
		/// </summary>
		private void ResolveCondition(Condition condition,bool fromSubQuery) {
			if(condition is BinaryCondition) {
				BinaryCondition binary=(BinaryCondition)condition;
				ResolveCondition(binary.Left , fromSubQuery);
				ResolveCondition(binary.Right , fromSubQuery);
			}else if(condition is ComparisonCondition) {
				ComparisonCondition comparison=(ComparisonCondition)condition;
				comparison.LeftToken= ResolveToken(comparison.LeftToken,fromSubQuery);
				comparison.RightToken= ResolveToken(comparison.RightToken,fromSubQuery);
				comparison.LeftExpression= (FunctionExpression)ResolveColumn(comparison.LeftExpression,fromSubQuery);
				comparison.RightExpression= (FunctionExpression)ResolveColumn(comparison.RightExpression,fromSubQuery);
			}
		}
		/// <summary>
		/// Only Column-kind tokens are rewritten; null, word and other tokens come back unchanged,
		/// as does a name with no match.
		/// </summary>
		private Token ResolveToken(Token token,bool fromSubQuery) {
			if(token==null) {
				return token;
			}
			if (token.IsWord()){
				return token;
			}
			if(token.Kind !=TokenKind.Column){
				return token;
			}
			if(fromSubQuery) {
				ByteLookup inner=FindColumn(token.Text,SubQuery.Columns);
				if(inner!=null) {
					return new Token(inner.Name, token.Kind);
				}
			} else {
				// Example: outer selects x and the subquery selects "a AS x". The outer match x is
				// found in the subquery by alias, giving "a". When the inner entry is an
				// Expression, the outer alias is used instead.
				ByteLookup outer=FindColumn(token.Text,Columns);
				if(outer!=null) {
					ByteLookup inner=FindColumn(outer.Name,SubQuery.Columns);
					if(inner!=null) {
						string name=inner.Kind==ExpressionKind.Expression?outer.Alias:inner.Name;
						return new Token(name, token.Kind);
					}
				}
			}
			return token;
		}
		/// <summary>
		/// Function columns have their Token and ByteLookup arguments resolved recursively into a
		/// new argument list. Column entries are rebuilt from the matching subquery entry. Anything
		/// else is returned unchanged.
		/// </summary>
		private ByteLookup ResolveColumn(ByteLookup column,bool fromSubQuery) {
			if(column==null){
				return column;
			}
			if(column.Kind==ExpressionKind.Function && column is FunctionExpression) {
				FunctionExpression function=(FunctionExpression)column;
				if(function.Arguments!=null) {
					StringifiableArrayList arguments=new StringifiableArrayList();
					foreach(object argument in function.Arguments){
						if(argument is Token){
							arguments.Add(ResolveToken((Token)argument, fromSubQuery));
						}else if(argument is ByteLookup){
							arguments.Add(ResolveColumn((ByteLookup)argument, fromSubQuery));
						}else{
							arguments.Add(argument);
						}
					}
					function.Arguments=arguments;
					return function;
				}
			} else if(column.Kind==ExpressionKind.Column) {  
				// The subquery entry is found by name, then looked up again by its own alias. The
				// result keeps that second entry's table name and alias, but the alias only when
				// the original column had one.
				if(fromSubQuery) {
					ByteLookup inner=FindColumn(column.Name,SubQuery.Columns);
					if(inner!=null) {
						ByteLookup target=FindColumn(inner.Alias,SubQuery.Columns);
						if(target!=null) {
							string alias= InputHelper.IsEmpty(column.Alias)?"":target.Alias;
							return new ByteLookup(target.TableName,inner.Name, alias,inner.Value);
						}
					}
				}else {
					// The outer select list is consulted first so a reference by alias maps to the
					// outer column's table and name before the subquery lookup.
					string source=column.TableName;
					string name=column.Name;
					ByteLookup outer=FindColumn(name,Columns);
					if(outer!=null) {
						source=outer.TableName;
						name=outer.Name;
					}
					ByteLookup inner=FindColumn(name,SubQuery.Columns);
					if(inner!=null) {
						string alias= InputHelper.IsEmpty(column.Alias)?"": outer.Alias;
						ByteLookup result=new ByteLookup(source,inner.Name,alias,inner.Value);
						result.Kind=inner.Kind;
						return result;
					}
				}
			}
			return column;
		}
		/// <summary>
		/// Returns the first column whose Name or Alias equals name; a null name never matches.
		/// </summary>
		private static ByteLookup FindColumn(string name, ColumnList<ByteLookup> columns) {
			foreach(ByteLookup column in columns) {
				if(name!=null && (name.Equals(column.Name) || name.Equals(column.Alias))) {
					return column;
				}
			}
			return null;
		}
		/// <summary>
		/// Any column name containing "*", such as "t.*", counts as selecting all columns.
		/// </summary>
		public bool SelectsAllColumns() {
			foreach(ByteLookup column in Columns){
				if(column.Name!=null && column.Name.Contains("*")){
					return true;
				}
			}
			return false;
		}
		private bool IsJoinKeyword( Token token) { return ( token.IsKeyword("JOIN") || token.IsKeyword("INNER") || token.IsKeyword("OUTER") || token.IsKeyword("LEFT") || token.IsKeyword("RIGHT") || token.IsKeyword("CROSS") || token.IsKeyword("FULL") ); } 
		/// <summary>
		/// Tokens that end a list of table sources: clause keywords, ON, a closing parenthesis, end
		/// of input and word tokens.
		/// </summary>
		private bool IsSourceEnd(Token token) { return ( token.IsWord() || token.IsKeyword("WHERE") || token.IsKeyword("LIMIT") || token.Kind==TokenKind.Eof || token.IsKeyword("GROUP") || token.IsKeyword("ORDER") || token.IsKeyword("HAVING") || token.Equals("ON") || token.Equals(")") ); } 
		private bool IsAliasToken(Token token) { return (token.Kind==TokenKind.Column || token.Kind == TokenKind.Note); }
		/// <summary>
		/// Reads comma-separated items with optional ASC/DESC until a word token, unquoted GROUP or
		/// LIMIT, ")" in nested mode, or end of input.
		/// </summary>
		public void ParseOrderBy(SqlParser parser,bool nested) {
			Token token=parser.CurrentToken();
			if(token.IsWord()){return;}
			if(!token.Equals("ORDER")) {throw parser.CreateError(Messages.Format("Expected ORDER. Found: {0}",new object[]{token}));}
			parser.ExpectKeyword("BY");
			Token next=parser.NextToken();
			if(next.IsWord()) {throw parser.CreateError(Messages.Format("Expected identifier but found {0} with value {1} instead.",new object[]{next.Kind,next.Text}));}
			// Only an exact "*" counts here, unlike SelectsAllColumns, which accepts any name
			// containing "*".
			bool selectsAll=false;
			foreach(ByteLookup column in Columns){
				if(column.Name!=null && column.Name.Equals("*")) {
					selectsAll=true; break;
				}
			}
			while(true) {
				DomainContext item=ParseOrderItem(parser);
				// A numeric item refers to a select-list position from 1; e.g. "ORDER BY 2" over
				// columns a, b uses b, while 3 fails with "between 1 and 2".
				if(item.Source !=null && item.Source.Kind==TokenKind.Number && !selectsAll) {
					bool[] parsed=new bool[]{false};
					int index=ParseNumber(item.Source,parsed );
					if(!parsed[0]) {
						throw parser.CreateError(Messages.Format("Expected a number or ','. Found '{0}' instead.",new object[]{item.Source.Text}));
					}
					if(index>0 && index <=Columns.Count()) {
						ByteLookup column=Columns.GetAt(index-1);
						item.SourceName=column.Name;
					} else {
						throw parser.CreateError(Messages.Format("Index out of range: The index must be between 1 and {0}.",new object[]{Columns.Count()}));
					}
				}
				OrderBy.Add(item);
				next=parser.CurrentToken();
				if(next.IsWord()) {
					break;
				}
				if(next.Text.Equals(",")) {
					parser.NextToken();
				} else if((next.Text.Equals("GROUP") && !next.IsQuoted) || (next.Text.Equals("LIMIT") && !next.IsQuoted)
				|| (nested && next.Text.Equals(")") && !next.IsQuoted ) || next.Kind==TokenKind.Eof){
					break;
				}else{
					throw parser.CreateError(Messages.Format("Expected a column name or ','. Found '{0}' instead.",new object[]{next}));
				}
			}
		}
		/// <summary>
		/// Takes the current token as the column and consumes it, then consumes a following ASC or
		/// DESC if present; the default direction is ascending.
		/// </summary>
		private DomainContext ParseOrderItem(SqlParser parser) {
			Token column=parser.CurrentToken();
			EventSink direction= EventSink.Ascending;
			Token next=parser.NextToken();
			if(next.Equals("ASC")) {
				direction=EventSink.Ascending; parser.NextToken();
			} else if(next.Equals("DESC")) {
				direction=EventSink.Descending; parser.NextToken();
			}
			DomainContext item=new DomainContext(column,direction);
			return item;
		}
		private void ParseTop(SqlParser parser) {
			ParseRowCount(parser, "TOP");
		}
		private void ParseLimit(SqlParser parser) {
			ParseRowCount(parser,"LIMIT");
		}
		/// <summary>
		/// Sets Limit from "&lt;keyword&gt; n" or sets Offset and Limit from "&lt;keyword&gt; m,
		/// n"; e.g. "LIMIT 5, 10" gives Offset 5 and Limit 10.
		/// </summary>
		private void ParseRowCount(SqlParser parser, string keyword) {
			Token token = parser.CurrentToken();
			if(token.IsWord()) {return;}
			if(!token.Equals(keyword)) {throw parser.CreateError(Messages.Format("Expected {0}. Found: {1}",new object[]{keyword,token.Text}));}
			Token next=parser.NextToken();
			// A parenthesised count is accepted: the token after "(" is taken as the number and
			// ")" is expected right after it.
			if(next.Kind ==TokenKind.OpenParen && next.Equals("(")){
				next=parser.NextToken();
				parser.ExpectToken(")");
			}
			bool[] parsed=new bool[1];
			int first=ParseNumber(next, parsed);
			int count=first;
			if(!parsed[0]) {
				throw parser.CreateError(Messages.Format("Expected a number or ','. Found '{0}' instead.",new object[]{next.Text}));
			}
			// The position is saved before looking one token ahead for a comma, so that a
			// lookahead that finds no comma can be undone.
			int position=parser.Position();
			Token separator= parser.NextToken();
			if(separator.Equals(",")) {
				next = parser.NextToken();
				count=ParseNumber(next,parsed);
				if(!parsed[0]) {
					throw parser.CreateError(Messages.Format("Expected a number or ','. Found '{0}' instead.",new object[]{next.Text}));
				}
				Offset=first;
			} else {
				// Without a comma the parser backtracks to the saved position, leaving the token
				// after the number unconsumed for the next clause.
				while(parser.Position()>position) {
					parser.Backtrack();
				}
			}
			Limit=count;
		}
		/// <summary>
		/// Returns -1 with parsed[0] false for a non-number token or a FormatException. An int
		/// overflow raises OverflowException, which is not caught here.
		/// </summary>
		private int ParseNumber(Token token,bool[] parsed) {
			int value=-1;
			parsed[0]=false;
			try {
				if(token.Kind==TokenKind.Number){
					value=Int32.Parse(token.Text);
					parsed[0]=true;
				}
			} catch(FormatException) { }
			return value;
		}
		/// <summary>
		/// Unlike the other clause parsers, a wrong keyword is reported through Messages.Error.
		/// After ParseCriteria one more token is consumed.
		/// </summary>
		private void ParseHaving(SqlParser parser) {
			Token token=parser.CurrentToken() ;
			if(!token.Equals("HAVING")) {
				throw Messages.Error("QueryException", "Expected HAVING. Found: {0}", new object[]{token});
			}
			Having=ParseCriteria(parser); 
			parser.NextToken();
		}
		/// <summary>
		/// Each item must be an identifier. The list ends at a word token, an unquoted LIMIT,
		/// HAVING or ORDER, ")" in nested mode, or end of input.
		/// </summary>
		private void ParseGroupByClause(SqlParser parser,bool nested) {
			Token token=parser.CurrentToken() ;
			if(token.IsWord()) {return;}
			if(!token.Equals("GROUP")) {throw parser.CreateError(Messages.Format("Expected GROUP. Found: {0}",new object[]{token}));}
			parser.ExpectKeyword("BY");
			while(true) {
				GroupBy.Add(parser.ExpectIdentifier());
				Token next=parser.NextToken();
				if(next.IsWord()){break;}
				if(next.Equals(",")) {
					continue;
				} else if((((nested && next.Equals(")")) || next.Equals("LIMIT") || next.Equals("HAVING") || next.Equals("ORDER")) && !next.IsQuoted) || next.Kind==TokenKind.Eof) {
					break;
				}else{
					throw parser.CreateError(Messages.Format("Expected a column name or ','. Found '{0}' instead.",new object[]{next}));
				}
			}
		}

		/// <summary>
		/// Casts text to string and returns the character at index; the two reserved arguments are
		/// not read, and a non-string argument fails the cast.
		/// </summary>
		internal static char LookupChar<T0>(T0 text, int index, int reserved1, int reserved2) where T0 : class
		{
			return ((string)(object)text)[index];
		}
	}
}
