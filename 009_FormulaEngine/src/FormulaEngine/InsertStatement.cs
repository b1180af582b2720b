/*
 * Parses and writes an INSERT INTO statement. The constructor reads the table, then either DEFAULT
 * VALUES or a parenthesized column list into Fields, then either a SELECT subquery or a VALUES
 * list. VALUES assigns each value by position to the Field of the same index. The subquery form
 * instead checks that its column count matches and aliases each subquery column to its target
 * column name. ToSql emits whichever form was parsed.
 */
using System.Text;

namespace FormulaEngine
{
	/// <summary>Represents the INSERT query.</summary>
	/// <remarks>Represents the INSERT query.</remarks>
	public class InsertStatement : ColumnsRequest
	{
		private QueryResult selectQuery;

		public InsertStatement()
		{
		}

		public InsertStatement(SqlTokenizer tokenizer)
		{
			this.ParseInto(tokenizer);
			// DEFAULT VALUES replaces the column list, so Fields stays empty in that case.
			if (!this.ParseDefaultValues(tokenizer))
			{
				this.ParseColumnList(tokenizer);
			}
			ColumnSpec token = tokenizer.PeekToken();
			if (token.Equals("SELECT"))
			{
				tokenizer.NextToken();
				this.selectQuery = new QueryResult(tokenizer);
				// Columns are paired by position, so both lists must have the same length. For
				// example, (a, b) SELECT x FROM t is rejected.
				if (this.selectQuery.Fields.GetCount() != this.Fields.GetCount())
				{
					throw tokenizer.CreateError("SQL column count does not match.");
				}
				for (int i = 0; i < this.Fields.GetCount(); i++)
				{
					if (this.Fields.ElementAt(i).Name.Equals("*") || this.selectQuery.Fields.ElementAt(i).Name.Equals("*"))
					{
						throw new System.Exception("Column name \'*\' cannot be used for INSERT-SELECT query.");
					}
					// Each subquery column is aliased to its target column, so x in (a) SELECT x
					// ... is written as x with alias a.
					this.selectQuery.Fields.ElementAt(i).Alias = this.Fields.ElementAt(i).Name;
				}
			}
			else
			{
				// With DEFAULT VALUES there is no VALUES clause to read, but the statement must
				// still end here.
				if (!this.UseDefaultValues)
				{
					this.ParseValues(tokenizer);
				}
				this.ExpectEnd(tokenizer);
			}
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			return new InsertStatement();
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("INSERT INTO ").Append(formatter.FormatName(this.TableName));
			if (this.Fields.GetCount() > 0)
			{
				stringBuilder.Append(" (");
				for (int i = 0; i < this.Fields.GetCount(); i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(formatter.FormatName(this.Fields.ElementAt(i).Name));
				}
				stringBuilder.Append(")");
			}
			if (this.selectQuery != null)
			{
				stringBuilder.Append(" ").Append(this.selectQuery.ToSql(formatter));
			}
			else
			{
				if (this.UseDefaultValues)
				{
					stringBuilder.Append(" DEFAULT VALUES");
				}
				else
				{
					if (this.Fields.GetCount() > 0)
					{
						stringBuilder.Append(" VALUES (");
						for (int i = 0; i < this.Fields.GetCount(); i++)
						{
							if (i > 0)
							{
								stringBuilder.Append(", ");
							}
							if (this.Fields.ElementAt(i).Value.IsParameter())
							{
								stringBuilder.Append(this.Fields.ElementAt(i).Value.FormatParameter(formatter));
							}
							else
							{
								stringBuilder.Append(SqlTokenizer.FormatToken(this.Fields.ElementAt(i).Value, formatter));
							}
						}
						stringBuilder.Append(")");
					}
				}
			}
			return stringBuilder.ToString();
		}

		public void ParseInto(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("INTO");
			ColumnSpec token = tokenizer.NextToken();
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			this.TableName = token.Text;
		}

		public bool ParseDefaultValues(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.PeekToken();
			if (token.Equals("DEFAULT"))
			{
				tokenizer.NextToken();
				tokenizer.ExpectKeyword("VALUES");
				this.UseDefaultValues = true;
				return true;
			}
			return false;
		}

		public void ParseColumnList(SqlTokenizer tokenizer)
		{
			bool flag = tokenizer.NextToken().Equals("(");
			if (!flag)
			{
				// ParseColumnNames reads the names up to the closing ')', which this method hands
				// it as the terminator.
				throw tokenizer.CreateError("Expected \'(\' but found: " + tokenizer.LastToken());
			}
			this.ParseColumnNames(tokenizer, ")");
		}

		public void ParseValues(SqlTokenizer tokenizer)
		{
			bool flag = tokenizer.NextToken().Equals("VALUES");
			if (!flag)
			{
				throw tokenizer.CreateError("Expected \'VALUES\' but found: " + tokenizer.LastToken());
			}
			flag = tokenizer.NextToken().Equals("(");
			if (!flag)
			{
				throw tokenizer.CreateError("Expected \'(\' but found: " + tokenizer.LastToken());
			}
			// num is the index of the Field that receives the next value.
			int num = 0;

			for (; ; )
			{
				ColumnSpec token = tokenizer.NextToken();
				flag = token.IsEnd();
				if (flag)
				{
					throw tokenizer.CreateError("Expected value but statement ended prematurely.");
				}
				flag = num < this.Fields.GetCount();
				if (!flag)
				{
					throw tokenizer.CreateError("VALUE clause has more values than the column list.");
				}
				// Each '?' becomes '@' plus the current ParameterIndex, which then advances. In
				// (a, b) VALUES (?, ?) the two placeholders get consecutive numbers.
				flag = token.Equals(ColumnSpec.Placeholder);
				if (flag)
				{
					token = new ColumnSpec("@" + this.ParameterIndex++, ValueKind.Identifier);
				}
				this.Fields.ElementAt(num).Value = token;
				num++;
				token = tokenizer.NextToken();
				flag = token == null;
				if (flag)
				{
					throw tokenizer.CreateError("Expected \')\' but statement ended prematurely.");
				}
				flag = token.Equals(")");
				if (flag)
				{
					break;
				}
				flag = token.Equals(",");
				if (!flag)
				{
					throw tokenizer.CreateError("Expected \',\' but found: " + token);
				}
			}
			// Together with the check inside the loop, this requires exactly one value for each
			// listed column.
			flag = num >= this.Fields.GetCount();
			if (!flag)
			{
				throw tokenizer.CreateError("VALUES clause has fewer values than the column list.");
			}
		}

		public QueryResult GetSelect()
		{
			return this.selectQuery;
		}
	}
}
