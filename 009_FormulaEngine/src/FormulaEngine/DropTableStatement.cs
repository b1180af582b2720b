/*
 * Parses DROP TABLE [IF EXISTS] name, starting at the TABLE keyword, and writes it back using only
 * the table name and the IfExists flag.
 */
using System.Text;

namespace FormulaEngine
{
	public class DropTableStatement : ColumnsRequest
	{
		public bool IfExists = false;

		public DropTableStatement()
		{
		}

		public DropTableStatement(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("TABLE");
			this.ParseName(tokenizer);
		}

		private void ParseName(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.NextToken();
			// IF must be followed by EXISTS, and the table name is the token after that.
			if (token.Equals("IF"))
			{
				tokenizer.ExpectKeyword("EXISTS");
				this.IfExists = true;
				token = tokenizer.NextToken();
			}
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			this.TableName = token.Text;
		}

		/// <summary>
		/// Unlike the other statements here, the empty clone keeps the table name and flag, the
		/// only state this statement sets.
		/// </summary>
		protected internal override ColumnsRequest CloneEmpty()
		{
			DropTableStatement copy = new DropTableStatement();
			copy.IfExists = this.IfExists;
			copy.TableName = this.TableName;
			return copy;
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("DROP TABLE ");
			if (this.IfExists)
			{
				stringBuilder.Append(" IF EXISTS ");
			}
			stringBuilder.Append(formatter.FormatName(this.TableName));
			return stringBuilder.ToString();
		}
	}
}
