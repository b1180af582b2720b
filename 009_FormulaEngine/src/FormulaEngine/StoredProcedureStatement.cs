/*
 * Parses a stored procedure call written as name or name(?, ...) and renders it as a {CALL name(?,
 * ...)} escape. Each '?' argument is stored as a column named @1, @2 and so on, taken from
 * ParameterIndex, and only placeholders are accepted as arguments.
 */
using System.Text;
using System.Data.SqlTypes;
namespace FormulaEngine {
public class StoredProcedureStatement : ColumnsRequest { 
	public StoredProcedureStatement() : base() {
	}

	/// <summary>
	/// Without '(' only the name is read, and no check for trailing tokens runs.
	/// </summary>
	public StoredProcedureStatement(SqlTokenizer tokenizer) : base() {
		ParseProcedureName(tokenizer);
		ColumnSpec next = tokenizer.PeekToken();
		if(next.Equals("(")) {
			tokenizer.NextToken();
			ParseArguments(tokenizer);
		}		
	}

	private void ParseProcedureName(SqlTokenizer tokenizer) {
		ColumnSpec token = tokenizer.NextToken();
		if(token.IsEndOfInput()) {
			throw tokenizer.CreateError("Expected stored procedure name but statement ended prematurely.");
		}

		ProcedureName = token.Text;
	}

	/// <summary>
	/// Reads one argument at a time after the '('; the list has to close with ')', and nothing may
	/// follow it.
	/// </summary>
	private void ParseArguments(SqlTokenizer tokenizer) {
		while(true) {
			ColumnSpec token = tokenizer.NextToken();
			if(token.IsEndOfInput()) {
				throw tokenizer.CreateError("Statement ended prematurely before ')'.");
			}

			// An empty list, "name()", is a call without arguments.
			if(token.Equals(")") && Columns.GetCount() == 0) {
				break;
			}

			if(token.Equals(ColumnSpec.Placeholder)) {
				token = new ColumnSpec("@" + (ParameterIndex++), ValueKind.Identifier);
			}			
			else {
				throw tokenizer.CreateError("Expected '?' but found: " + token.Text + ".");
			}

			Columns.Add(new ColumnMapping(token.Text, "", token));
			ColumnSpec next = tokenizer.PeekToken();
			if(next.Equals(")")) {
				tokenizer.NextToken();
				break;
			}

			if(!next.Equals(",")) {
				throw tokenizer.CreateError("Expected ',' but found: '" + next.Text + "'.");
			}

			tokenizer.NextToken();
		}	
		if(!tokenizer.IsAtEnd()) {
			throw tokenizer.CreateError("Syntax error near: '" + tokenizer.PeekToken().Text + "'.");
		}
	}

	public override string FormatSql(SqlNameFormatter formatter) {
		StringBuilder sql = new StringBuilder();
		sql.Append("{").Append("CALL ").Append(formatter.FormatName(ProcedureName)).Append("(");
		// Writes one '?' for each stored argument, so two arguments give {CALL name(?, ?)}, with
		// the name passed through the formatter.
		for(int index = 0; index < Columns.GetCount(); index++) {
			if(index > 0) {
				sql.Append(", ");
			}

			sql.Append("?");
		}

		sql.Append(")}");
		return sql.ToString();
	}
}
 }
