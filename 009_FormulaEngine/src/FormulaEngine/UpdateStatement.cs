/*
 * Parses an UPDATE statement from a tokenizer and writes it back out as SQL for a given name
 * formatter. It accepts two forms: a column list followed by a SELECT, kept as subSelect, or a SET
 * list of assignments stored in Columns. The SET form may be followed by WHERE and whatever the
 * base class's ParseTail reads. BuildSql picks its output form by whether subSelect is set.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	public class UpdateStatement : ColumnsRequest
	{
		public UpdateStatement()
		{
		}

		/// <summary>
		/// The token after the table name decides the form, and "(" starts the
		/// column-list-and-SELECT form, which returns without parsing WHERE or a tail. The SELECT's
		/// column count must equal the list's, and no column on either side may be "*". Each SELECT
		/// column's TargetName is set to the listed name at the same position.
		/// </summary>
		public UpdateStatement(SqlTokenizer tokenizer)
		{
			this.ParseTable(tokenizer);
			ColumnSpec token = tokenizer.PeekToken();
			if (token.Equals("("))
			{
				tokenizer.NextToken();
				this.ParseColumnNames(tokenizer, ")");
				tokenizer.ExpectKeyword("SELECT");
				this.subSelect = new QueryResult(tokenizer);
				if (this.subSelect.Columns.GetCount() != this.Columns.GetCount())
				{
					throw tokenizer.CreateError("SQL column count does not match.");
				}
				for (int i = 0; i < this.Columns.GetCount(); i++)
				{
					if (this.Columns.ElementAt(i).ColumnName.Equals("*") || this.subSelect.Columns.ElementAt(i).ColumnName.Equals("*"))
					{
						throw new Exception("Column name '*' cannot be used for UPDATE-SELECT query.");
					}
					this.subSelect.Columns.ElementAt(i).TargetName = this.Columns.ElementAt(i).ColumnName;
				}
				return;
			}
			this.ParseAssignments(tokenizer);
			this.ParseWhere(tokenizer, true);
			base.ParseTail(tokenizer);
		}

		protected internal override ColumnsRequest CreateNew()
		{
			ColumnsRequest result = new UpdateStatement();
			return result;
		}

		public override string BuildSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("UPDATE ").Append(formatter.FormatName(this.TableName)).Append(" ");
			if (this.subSelect != null)
			{
				stringBuilder.Append("(");
				for (int i = 0; i < this.Columns.GetCount(); i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(formatter.FormatName(this.Columns.ElementAt(i).ColumnName));
				}
				stringBuilder.Append(") ").Append(this.subSelect.BuildSql(formatter));
			}
			else
			{
				stringBuilder.Append(" SET ");
				for (int i = 0; i < this.Columns.GetCount(); i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(formatter.FormatName(this.Columns.ElementAt(i).ColumnName)).Append(" = ");
					if (this.Columns.ElementAt(i).Value.IsExpression())
					{
						stringBuilder.Append(this.Columns.ElementAt(i).Value.Render(formatter));
					}
					else
					{
						stringBuilder.Append(SqlTokenizer.FormatToken(this.Columns.ElementAt(i).Value, formatter));
					}
				}
				if (this.WhereClause != null)
				{
					stringBuilder.Append(" WHERE ");
					this.AppendWhere(stringBuilder, formatter);
				}
			}
			string result = stringBuilder.ToString();
			return result;
		}

		/// <summary>
		/// The next token's text becomes the table name, whatever its kind.
		/// </summary>
		public void ParseTable(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.NextToken();
			if (token.IsEmpty())
			{
				throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
			}
			this.TableName = token.Value;
		}

		public void ParseAssignments(SqlTokenizer tokenizer)
		{
			tokenizer.ExpectKeyword("SET");
			for (;;)
			{
				ColumnSpec name = tokenizer.NextToken();
				ColumnSpec equalsSign = tokenizer.NextToken();
				ColumnSpec value = tokenizer.NextToken();
				if (name.IsEmpty() || equalsSign.IsEmpty() || value.IsEmpty())
				{
					break;
				}
				if (value.Equals(ColumnSpec.Parameter))
				{
					int num = this.ParameterCount;
					this.ParameterCount = num + 1;
					value = new ColumnSpec("@" + num, ValueKind.Identifier);
				}
				this.Columns.Add(new ColumnMapping(name.Value, "", value));
				ColumnSpec next = tokenizer.PeekToken();
				if (next.IsEmpty() || next.Equals("WHERE"))
				{
					return;
				}
				if (!next.Equals(","))
				{
					throw tokenizer.CreateError("Expected ',' but found: " + next);
				}
				tokenizer.NextToken();
			}
			throw tokenizer.CreateError("Expected column=value expression but statement ended prematurely.");
		}

		public QueryResult GetSubSelect()
		{
			QueryResult result = this.subSelect;
			return result;
		}

		private QueryResult subSelect;
	}
}
