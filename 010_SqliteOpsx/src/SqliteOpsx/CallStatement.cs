/*
 * Parses a stored procedure call, a procedure name optionally followed by a parenthesized list of
 * '?' placeholders, and renders it back as an escaped CALL. The constructor consumes tokens from
 * the SqlParser in order. GetSpName puts the name into RawText and LastToken, then GetParams turns
 * each placeholder into a numbered parameter entry in the inherited Columns list. RenderPrefix
 * later reads RawText and the count of Columns, so parsing must finish first.
 */
using System;
using System.Data.Common;

namespace SqliteOpsx {
	/// <summary>
	/// Handles Stored Procedure Calling.
	/// </summary>
	public class CallStatement : SqlSelectParser {

		public CallStatement() {}
		public CallStatement(SqlParser reader) {
			GetSpName(reader);

			Token token = reader.PeekToken();
			if (DriverDescriptor.EqualsWithMask(token, "(", 982, 976)) {
				reader.NextToken();
				GetParams(reader);
			}
		}

		private void GetSpName(SqlParser reader) {
			Token token = reader.NextToken();
			if (token.IsEmpty()) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Expected stored procedure name but statement ended prematurely.", new object[0]));
			}
			LastToken = token;
			RawText = token.Text;
		}

		private void GetParams(SqlParser reader) {
			while (true) {
				Token token = reader.NextToken();
				Token after;
				if (token.IsEmpty()) 
					throw reader.CreateSyntaxError(ErrorFactory.Format("Statement ended prematurely before ')'.", new object[0]));
				// An empty list, "name()", is a call without arguments.
				if (DriverDescriptor.EqualsWithMask(token, ")", 642, 644) && Columns.Count() == 0)
					break;
				
				if (DriverDescriptor.EqualsWithMask(token, Token.Placeholder, 37, 35)) {
					// Each '?' is named from the shared NextParameterIndex counter, so two
					// placeholders read while the counter is n become @n and @n+1.
					token = new Token("@" + NextParameterIndex++, TokenKind.Name);
				} else {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Expected '?' but found: {0}.", new object[] { token.Text }));
				}

				Columns.Add(new ColumnAssignment(token.Text, "", token));

				after = reader.PeekToken();
				if (DriverDescriptor.EqualsWithMask(after, ")", 642, 644)) {
					reader.NextToken();
					break;
				} else if (!DriverDescriptor.EqualsWithMask(after, ",", 513, 519)) {
					throw reader.CreateSyntaxError(ErrorFactory.Format("Expected ',', found '{0}'", new object[] { after.Text }));
				}

				reader.NextToken(); // Move past ','.
			}
			// The loop ends only on a closing ')', and no token may follow it.
			bool parmEnd = reader.IsAtEnd();
			
			if (!parmEnd) {
				throw reader.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]",
						new object[] { reader.PeekToken().Text }));
			}
		}

		public override string RenderPrefix(SqlParameterFormatter data) {
			SqlBuilder sqlb = new SqlBuilder();

			sqlb.Append("{")
			.Append("CALL ")
			.Append(data.FormatParameter(RawText))
			.Append("(");
			// One '?' is written per entry in Columns, so two parameters give {CALL name(?, ?)}
			// and none give {CALL name()}.
			for (int i = 0; i < Columns.Count(); i++) {
				if (i > 0) sqlb.Append(", ");
				sqlb.Append("?");
			}
			sqlb.Append(")}");

			return MelmeTro.SqliteOps.DeleteRow.ToText(sqlb, 381, 295);
		}

		internal static string GetSourceColumn(DbParameter param, int t0, int t1) {
			return param.SourceColumn;
		}

		internal static void PrepareCommand(DbCommand cmd, int t0, int t1) {
			cmd.Prepare();
		}
	} // class
}
