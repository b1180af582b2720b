/*
 * Parses a LOADMEMORYQUERY statement holding one name and renders it back with that name as a
 * string literal; Clone copies the name.
 */
using System.Data.Common;
using MelmeTro;

namespace SqliteOpsx
{
	public class LoadMemoryStatement : SqlSelectParser
	{
		public string Name;

		public LoadMemoryStatement()
		{
		}

		public LoadMemoryStatement(SqlParser parser)
		{
            // The whole next token's text is taken as the name, whatever kind of token it is.
            this.Name = parser.NextTokenText();
			ReadColumnNames(parser);
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
            string sql = "LOADMEMORYQUERY " + SqlParser.RenderToken(new Token(this.Name, TokenKind.StringLiteral), formatter);
			return sql;
		}

		protected internal override SqlSelectParser Clone()
		{
			SqlSelectParser clone = new LoadMemoryStatement { Name = this.Name };
			return clone;
		}
	}

}
