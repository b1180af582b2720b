/*
 * Records a table token with its text as TableName and its query scope.
 */
using MelmeTro;

namespace SqliteOpsx

{
    public class TableReference
	{
		public Token Token;
		public string TableName;
		public QueryScope Scope;

		public TableReference(Token token, QueryScope scope)
		{
			this.Token = token;
			TableName = token.Text;
			Scope = scope;
		}
    }
}
