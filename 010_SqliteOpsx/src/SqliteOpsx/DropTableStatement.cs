/*
 * Parses DROP TABLE from the TABLE keyword, accepting an optional IF EXISTS before the table name,
 * and renders it back as SQL. Clone copies the flag, the name and the token.
 */
namespace SqliteOpsx
{
	public class DropTableStatement : SqlSelectParser
	{
		public bool ifExists = false;

		public DropTableStatement()
		{
		}

		public DropTableStatement(SqlParser parser)
		{
			parser.ExpectKeyword("TABLE");
			ParseTableName(parser);
		}

		private void ParseTableName(SqlParser parser)
		{
			Token name = parser.NextToken();

			// After IF, the EXISTS keyword is required and the next token becomes the name.
			if (Equals(name, "IF"))
			{
				parser.ExpectKeyword("EXISTS");
				this.ifExists = true;
				name = parser.NextToken();
			}

			// Checked after the IF EXISTS step, so "DROP TABLE IF EXISTS" with nothing following
			// is also rejected.
			if (name.IsEmpty())
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely.", new object[0]));
			}

			RawText = name.Text;
			LastToken = name;
		}

		protected internal override SqlSelectParser Clone()
		{
			DropTableStatement copySqliteStatement = new DropTableStatement();
			copySqliteStatement.ifExists = this.ifExists;
			copySqliteStatement.RawText = RawText;
			copySqliteStatement.LastToken = LastToken;
			return copySqliteStatement;
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			SqlBuilder cmd = new SqlBuilder();
			cmd.Append("DROP TABLE ");

			if (ifExists == true)
				cmd.Append(" IF EXISTS ");

			cmd.Append(formatter.FormatParameter(RawText));

			return cmd.ToString();
		}

		internal static double ParseDouble(string text, int key1, int key2)
		{
			// The invariant culture makes "1.5" parse as 1.5 under any locale.
			return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
