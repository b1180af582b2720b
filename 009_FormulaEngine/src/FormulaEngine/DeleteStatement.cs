/*
 * Parses and writes a DELETE FROM statement. Its filter is either an ordinary WHERE condition or a
 * WHERE EXISTS subquery held as a QueryResult, and only one of the two is kept. ToSql writes the
 * EXISTS form whenever a subquery is present.
 */
using System.Text;

namespace FormulaEngine
{
	public class DeleteStatement : ColumnsRequest
	{
		private QueryResult existsQuery;

		public DeleteStatement()
		{
		}

		public DeleteStatement(SqlTokenizer tokenizer)
		{
			this.ParseFrom(tokenizer);
			// The position is saved so that, if the lookahead is not WHERE EXISTS, SeekTo rewinds
			// and ParseWhere sees those tokens again.
			int num = tokenizer.GetPosition();
			// The second NextToken runs only after WHERE matched. In either case the rewind below
			// restores the position.
			if (tokenizer.NextToken().Equals("WHERE") && tokenizer.NextToken().Equals("EXISTS"))
			{
				// The SELECT keyword is consumed here, so QueryResult receives the tokenizer
				// positioned just after it.
				tokenizer.ExpectKeyword("SELECT");
				this.existsQuery = new QueryResult(tokenizer);
			}
			else
			{
				tokenizer.SeekTo(num);
				this.ParseWhere(tokenizer, true);
				this.ExpectEnd(tokenizer);
			}
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			return new DeleteStatement();
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("DELETE FROM ").Append(formatter.FormatName(this.TableName));
			if (this.existsQuery != null)
			{
				stringBuilder.Append(" WHERE EXISTS ").Append(this.existsQuery.ToSql(formatter));
			}
			else
			{
				if (this.Where != null)
				{
					stringBuilder.Append(" WHERE ");
					this.AppendWhere(stringBuilder, formatter);
				}
			}
			return stringBuilder.ToString();
		}

		public void ParseFrom(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("FROM");
			ColumnSpec token = tokenizer.NextToken();
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			this.TableName = token.Text;
		}

		public QueryResult GetSubquery()
		{
			return this.existsQuery;
		}
	}
}
