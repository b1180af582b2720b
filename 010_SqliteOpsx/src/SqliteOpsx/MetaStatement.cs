/*
 * Represents a METAQUERY statement holding one name, read from the next token and rendered back as
 * a string literal.
 */
using MelmeTro;

namespace SqliteOpsx
{
	public class MetaStatement : SqlSelectParser
	{
		public string Name;

		public MetaStatement()
		{
		}

		public MetaStatement(SqlParser parser)
		{
			this.Name = parser.NextTokenText();
			ReadColumnNames(parser);
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			string sql = "METAQUERY " + SqlParser.RenderToken(new Token(this.Name, TokenKind.StringLiteral), formatter);
			return sql;
		}

		/// <summary>
		/// Only Name is copied into the clone.
		/// </summary>
		protected internal override SqlSelectParser Clone()
		{
			SqlSelectParser clone = new MetaStatement { Name = this.Name };
			return clone;
		}

		internal static int GetHashOf(object value, int key1, int key2)
		{
			return value.GetHashCode();
		}
    }

}
