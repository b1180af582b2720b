/*
 * Represents a MEMORYQUERY statement naming a table identifier and a name string, parsed from
 * tokens or built directly. RenderPrefix writes the table as an identifier and the name as a
 * string literal; Clone rebuilds through the two-argument constructor.
 */
using MelmeTro;

namespace SqliteOpsx
{
	public class MemoryStatement : SqlSelectParser
	{
        public string Name;

        public MemoryStatement()
		{
		}

        /// <summary>
        /// Builds the same state the parser constructor sets, so Clone needs no parser.
        /// </summary>
        public MemoryStatement(string tableName, string name)
        {
            LastToken = new Token(tableName, false, TokenKind.Identifier);
            RawText = tableName;
            this.Name = name;
        }

        public MemoryStatement(SqlParser parser)
		{
			// The table must be an identifier; the name that follows may be any token.
			LastToken = parser.ExpectIdentifier();
            RawText = LastToken.Text;
            this.Name = parser.NextTokenText();

			ReadColumnNames(parser);
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
            string sql = "MEMORYQUERY " + SqlParser.RenderToken(new Token(RawText, TokenKind.Identifier), formatter) + " " + SqlParser.RenderToken(new Token(this.Name, TokenKind.StringLiteral), formatter);
			return sql;
		}

		protected internal override SqlSelectParser Clone()
		{
			SqlSelectParser clone = new MemoryStatement(RawText, this.Name);
			return clone;
		}
    }

}
