/*
 * Parses an EXEC call into a stored procedure name and an optional comma-separated argument list,
 * storing each argument as a ByteLookup in Columns. An argument is either positional or written as
 * name=value. Render writes EXEC, the quoted name and each name = value pair. Generated parameter
 * names come from the ParameterIndex counter, and each generated name advances it.
 */
namespace DbOperations {
	using System;
	using System.Text;
	using System.Data.SqlClient;
	using System.Data.Common;
	
	using MelmeTro;
	using MelmeTro.DbOps;

	public class ExecStatement : SelectQuery2
	{
		public ExecStatement()
		{}
		
		/// <summary>
		/// The procedure name is read first, and the argument loop relies on that token already
		/// being consumed.
		/// </summary>
		public ExecStatement(SqlParser sqltokens)
		{
			DoStep1(sqltokens);
			DoStep2(sqltokens);
		}
		
		private void DoStep1(SqlParser sqltokens)
		{
			Token element;
			
			element = sqltokens.NextToken();
			
			if (element.IsWord()) {
				throw sqltokens.CreateError(Messages.Format("Expected stored procedure name but statement ended prematurely.", new object[0]));
			}
			
			TableName = element.Text;
			
			EmptyToken = element;
		}
		
		private void DoStep2(SqlParser sqltokens)
		{
			Token paramname, param, un;
			
			// An EXEC with nothing after the name leaves Columns empty.
			if (sqltokens.AtEnd()) {
				return;
			}
			
			while (true) {
				
				paramname = sqltokens.NextToken();
				param = paramname;
				if (paramname.IsWord()) {
					throw sqltokens.CreateError(Messages.Format("Expected parameter=value expression but statement ended prematurely.", new object[0]));
				}

				un = sqltokens.PeekToken();
				// When the statement ends after this token, or the check against a comma passes,
				// the argument is positional and no = is read.
				if (sqltokens.AtEnd() || DateFormat.q<object, object>(un, ",", 99, 1)) {
					// An identifier becomes its own value, prefixed with @ unless it is already a
					// variable, so foo yields name foo and value @foo. Any other token keeps
					// itself as the value and gets a generated name: with ParameterIndex at 0, a
					// literal 5 becomes @0 = 5 and the index moves to 1.
					if (paramname.Kind == TokenKind.Identifier) {
						param = new Token(paramname.IsVariable() ? paramname.Text : "@" + paramname.Text, TokenKind.Identifier);
					} else {
						paramname = new Token("@" + ParameterIndex++, TokenKind.Identifier);
					}
				} else {
					Token nameEquals = sqltokens.NextToken();
					// The named form reads two more tokens, the separator and the value, and is
					// rejected unless the separator passes the = check.
					param = sqltokens.NextToken();
					if (nameEquals.IsWord() || param.IsWord()) {
						throw sqltokens.CreateError(Messages.Format("Expected parameter=value expression but statement ended prematurely.", new object[0]));
					}
					if (!DateFormat.q<object, object>(nameEquals, "=", 843, 809)) {
						throw sqltokens.CreateError(Messages.Format("Expected '=' but found '{0}'.", new object[] { nameEquals.Text }));
					}
					// When the value passes the Token.Placeholder check, it is replaced by a new
					// numbered @ identifier, advancing ParameterIndex just as positional arguments
					// do.
					if (DateFormat.q<object, object>(param, Token.Placeholder, 175, 205)) {
						param = new Token("@" + ParameterIndex++, TokenKind.Identifier);
					}
				}
				
				// The argument name becomes the entry name and the value token its Value, and
				// Render reads them back in this order.
				this.Columns.Add( new ByteLookup(paramname.Text, "", param) );
				
				un = sqltokens.PeekToken();
				
				if (un.IsWord()) {
					break;
				}
				
				// Anything after an argument that fails the comma check is rejected; the comma
				// itself is consumed before the next pass.
				if (!DateFormat.q<object, object>(un, ",", 522, 616)) {
					throw sqltokens.CreateError(Messages.Format("Expected ',', found '{0}'", new object[] { un.Text }));
				}
				
				//discard ','
				sqltokens.NextToken();
				
			} //while
		}
		
		public override String Render(QuoteStyle providers) 
		{
			StringBuilder sql;
			int i;
			
			sql = new StringBuilder();
			
			sql.Append("EXEC");
			sql.Append(" ").Append(providers.QuoteIdentifier(TableName));
			// This space is written even when Columns is empty.
			sql.Append(" ");
			
			for (i=0; i < this.Columns.Count(); i++) {
				if (i > 0) {
					sql.Append(", "); //SP params are separated by comma
				}
				
				sql.Append(providers.QuoteIdentifier(this.Columns.GetAt(i).Name));
				sql.Append(" = ");
				
				// Variable values go through Resolve with the QuoteStyle, and every other token is
				// written by SqlParser.Render.
				if (this.Columns.GetAt(i).Value.IsVariable()) {
					sql.Append(this.Columns.GetAt(i).Value.Resolve(providers));
				} else {
					sql.Append(SqlParser.Render(this.Columns.GetAt(i).Value, providers));
				}
			}
			
			return sql.ToString();
		}

		/// <summary>
		/// Casts text to string and returns the index of value, or -1 when it is absent, so a
		/// non-string argument fails the cast; the two int arguments are not read.
		/// </summary>
		internal static int FindIndexOf<T0>(T0 text, char value, int reserved1, int reserved2) where T0 : class
		{
			return ((string)(object)text).IndexOf(value);
		}
	}
}
