namespace DbOperations {
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.Common;
	using MelmeTro;
	using MelmeTro.DbOps;

	public class UpdateStatement : SelectQuery2 {
		private SelectQuery selectQuery;

		public UpdateStatement() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateStatement"/> class.
		/// </summary>
		/// <param name="aTokenizer">Tokenizer.</param>
		public UpdateStatement(SqlParser aTokenizer) {
			ReadTableName(aTokenizer);
			var next = aTokenizer.PeekToken();
			// A "(" right after the table name selects the column-list plus SELECT form; anything
			// else must be a SET list.
			if (next.Equals("(")) {
				aTokenizer.NextToken();
				ParseColumns(aTokenizer, ")");
				aTokenizer.ExpectKeyword("SELECT");
				selectQuery = new SelectQuery(aTokenizer);
				// Each listed column takes the select column at the same position, so both counts
				// must match exactly.
				if (selectQuery.Columns.Count() != this.Columns.Count()) {
					throw aTokenizer.CreateError(Messages.Format("SQL column count does not match.", new object[0]));
				}
				for (int i = 0; i < Columns.Count(); i++) {
					// "*" has no fixed position, so it cannot be paired one to one with a target
					// column.
					if (Columns.GetAt(i).Name.Equals("*") || selectQuery.Columns.GetAt(i).Name.Equals("*")) {
						throw Messages.Error("QueryException", "Column name '*' cannot be used for UPDATE-SELECT query.", new object[0]);
					}
					// Labels each select column with its target column name so the pairing is
					// carried into the rendered sub-select.
					selectQuery.Columns.GetAt(i).Alias = Columns.GetAt(i).Name;
				}
			} else {
				ParseAssignments(aTokenizer);
				ParseWhereClause(aTokenizer, true);
				// Runs after the WHERE clause, matching the order the clauses are read from the
				// text.
				ParseGroupBy(aTokenizer);
			}
		}

		protected internal override SelectQuery2 CreateInstance() {
			return new UpdateStatement();
		}

		/// <summary>
		/// 	Formats the statement as a properly quoted valid parsable SQL update
		/// 	statement.
		/// </summary>
		/// <param name="aDialect">Vendor and version specific SQL formatter.</param>
		/// <returns> The well formed well formatted SQL statement. </returns>
		public override string Render(QuoteStyle aDialect) {
			var buf = new TextBuffer();
			buf.Append("UPDATE ").Append(aDialect.QuoteIdentifier(this.TableName)).Append(" ");
			if (this.selectQuery != null) {
				buf.Append("(");
				for (int i = 0; i < this.Columns.Count(); i++) {
					if (i > 0) {
						buf.Append(",");
					}
					buf.Append(aDialect.QuoteIdentifier(this.Columns.GetAt(i).Name));
				}
				buf.Append(") ").Append(this.selectQuery.Render(aDialect));
			} else {
				buf.Append(" SET ");
				for (var i = 0; i < Columns.Count(); i++) {
					if (i > 0) {
						buf.Append(", ");
					}
					buf.Append(aDialect.QuoteIdentifier(this.Columns.GetAt(i).Name)).Append(" = ");
					// Variable values are resolved through the dialect instead of being rendered
					// as a literal expression.
					if (this.Columns.GetAt(i).Value.IsVariable()) {
						buf.Append(this.Columns.GetAt(i).Value.Resolve(aDialect));
					} else {
						buf.Append(SqlParser.Render(this.Columns.GetAt(i).Value, aDialect));
					}
				}
				// Only the SET form writes WHERE; the sub-select form carries its own filtering in
				// the rendered select.
				if (this.Where != null) {
					buf.Append(" WHERE ");
					this.WriteWhere(buf, aDialect);
				}
			}
			return buf.ToString();
		}

		/// <summary>
		/// 	Builds the table section of the statement.
		/// </summary>
		/// <param name="aTokenizer"> SQL tokenizer. </param>
		/// <exception cref="ParseException">
		/// 	If the current token is not a valid table name.
		/// </exception>
		public void ReadTableName(SqlParser aTokenizer) {
			var token = aTokenizer.NextToken();
			if (token.IsWord()) {
				throw aTokenizer.CreateError(Messages.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			// Keeps the table-name token itself alongside its text.
			EmptyToken = token as Token;
			this.TableName = token.Text;
		}

		/// <summary>
		/// 	Builds the SET list of field/value pairs.
		/// </summary>
		/// <param name="aTokenizer"> SQL Tokenizer </param>
		/// <exception cref="ParseException">
		/// 	If a malformed 'field = value' expression is found.
		/// </exception>
		public void ParseAssignments(SqlParser aTokenizer) {
			aTokenizer.ExpectKeyword("SET");
			while (true) {
				var field = aTokenizer.NextToken();
				var eq = aTokenizer.NextToken();
				// Reads exactly three tokens per assignment, so a value must be one token or a
				// parenthesised single token.
				var value = aTokenizer.NextToken();
				if (field.IsWord() || eq.IsWord() || value.IsWord()) {
					throw aTokenizer.CreateError(Messages.Format("Expected column=value expression but statement ended prematurely.", new object[0]));
				}

				// Each placeholder gets the next parameter number, e.g. the first two become "@0"
				// and "@1" if the counter starts at zero.
				if (value.Equals(Token.Placeholder)) {
					value = new Token("@" + this.ParameterIndex++, TokenKind.Symbol);
				} else if (value.Kind == TokenKind.Function && value.Equals("(")) {
					// Unwraps the parenthesised value to its inner token and requires the closing
					// ")".
					value = aTokenizer.NextToken();
					aTokenizer.ExpectToken(")");
				}
				Columns.Add(new ByteLookup(field.Text, "", value));
				var next = aTokenizer.PeekToken();
				// End of input or WHERE ends the list; any other token must be a comma.
				if (next.IsWord()) {
					return;
				}
				if (next.Equals("WHERE")) {
					return;
				}
				if (!next.Equals(",")) {
					throw aTokenizer.CreateError(Messages.Format("Expected ',', found '{0}'", new object[] { next }));
				} else {
					aTokenizer.NextToken(); // Discard comma.
				}
			}
		}

		internal static void SetItem<T0, T1>(T1 list, int index, T0 value, int k, int v) where T1 : ArrayList {
			list[index] = (object) value;
		}

		internal static char[] ToCharArrayOf<T0>(T0 text, short n, char d) where T0 : class {
			return ((string) (object) text).ToCharArray();
		}

		internal static DataTable GetSchemaTable<T0, T1>(T0 connection, T1 collectionName, short e, short k) where T0 : DbConnection where T1 : class {
			object schema = connection.GetSchema((string) (object) collectionName);
			// Returns null rather than throwing when the schema result is not a DataTable.
			return schema as DataTable;
		}
	}
}
