/*
 * Parses GETDELETED FROM table [WHERE condition] into TableName and Where, and writes it back as
 * SQL.
 */
using System.Text;

namespace FormulaEngine
{
	public class GetDeletedStatement : ColumnsRequest
	{
		public GetDeletedStatement()
		{
		}

		public GetDeletedStatement(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("FROM");
			this.ParseTable(tokenizer);
			this.ParseWhereClause(tokenizer);
		}

		/// <summary>
		/// The WHERE clause is optional only when the statement ends right after the table name.
		/// Any other token there must be WHERE.
		/// </summary>
		private void ParseWhereClause(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.PeekToken();
			if (token.IsEnd())
			{
				return;
			}
			tokenizer.ExpectKeyword("WHERE");
			this.Where = this.ParseCondition(tokenizer);
		}

		private void ParseTable(SqlTokenizer tokenizer)
		{
			// The table token is only peeked until it is checked, so an error is raised before
			// anything is consumed.
			ColumnSpec token = tokenizer.PeekToken();
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			if (token.Equals("WHERE"))
			{
				throw tokenizer.CreateError("Expected table name before WHERE keyword.");
			}
			this.TableName = token.Text;
			tokenizer.NextToken();
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			return new GetDeletedStatement();
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("GETDELETED FROM ").Append(formatter.FormatName(this.TableName));
			if (this.Where != null)
			{
				stringBuilder.Append(" WHERE ");
				// The condition is written directly through its own AppendTo.
				this.Where.AppendTo(stringBuilder, formatter);
			}
			return stringBuilder.ToString();
		}
	}
}
