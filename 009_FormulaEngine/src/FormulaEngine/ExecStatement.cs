/*
 * Parses a stored procedure call, a procedure name followed by comma-separated arguments, and
 * writes it back as EXEC name p = v, .... The procedure name is stored in TableName. Each argument
 * becomes a ColumnMapping in Fields, whose Name is the parameter and whose Value is the argument
 * token. ParameterIndex numbers generated parameter names as they are met.
 */
using System.Text;

namespace FormulaEngine
{
	public class ExecStatement : ColumnsRequest
	{
		public ExecStatement()
		{
		}

		public ExecStatement(SqlTokenizer tokenizer)
		{
			this.ParseName(tokenizer);
			this.ParseParameters(tokenizer);
		}

		private void ParseName(SqlTokenizer tokenizer)
		{
			ColumnSpec token = tokenizer.NextToken();
			if (token.IsEnd())
			{
				throw tokenizer.CreateError("Expected stored procedure name but statement ended prematurely.");
			}
			this.TableName = token.Text;
		}

		private void ParseParameters(SqlTokenizer tokenizer)
		{
			// A call with no arguments at all is accepted.
			if (tokenizer.IsAtEnd())
			{
				return;
			}
			for (; ; )
			{
				ColumnSpec name = tokenizer.NextToken();
				ColumnSpec value = name;
				if (name.IsEnd())
				{
					throw tokenizer.CreateError("Expected parameter=value expression but statement ended prematurely.");
				}
				ColumnSpec next = tokenizer.PeekToken();
				// An argument is written as name = value when another token follows it and that
				// token is not ','. Otherwise it is a bare argument.
				if (!(tokenizer.IsAtEnd()) && !next.Equals(","))
				{
					ColumnSpec op = tokenizer.NextToken();
					value = tokenizer.NextToken();
					if (op.IsEnd() || value.IsEnd())
					{
						throw tokenizer.CreateError("Expected parameter=value expression but statement ended prematurely.");
					}
					if (!op.Equals("="))
					{
						throw tokenizer.CreateError("Expected '=' but found: '" + op.Text + "'.");
					}
					// p = ? gets a generated parameter name, '@' plus the current ParameterIndex,
					// and the index then advances.
					if (value.Equals(ColumnSpec.Placeholder))
					{
						value = new ColumnSpec("@" + this.ParameterIndex++, ValueKind.Identifier);
					}
				}
				else
				{
					// A bare identifier keeps its name and binds to the parameter of the same
					// name: x becomes x = @x, and a name that is already a parameter keeps its
					// text. A bare literal such as 5 keeps its value under a generated @ name.
					if (name.Kind == ValueKind.Identifier)
					{
						value = new ColumnSpec((name.IsParameter() ? name.Text : ("@" + name.Text)), ValueKind.Identifier);
					}
					else
					{
						name = new ColumnSpec("@" + this.ParameterIndex++, ValueKind.Identifier);
					}
				}
				this.Fields.Add(new ColumnMapping(name.Text, string.Empty, value));
				next = tokenizer.PeekToken();
				if (next.IsEnd())
				{
					break;
				}
				if (!next.Equals(","))
				{
					throw tokenizer.CreateError("Expected ',' but found: '" + next.Text + "'.");
				}
				tokenizer.NextToken();
			}
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("EXEC ").Append(formatter.FormatName(this.TableName)).Append(" ");
			for (int i = 0; i < this.Fields.GetCount(); i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(formatter.FormatName(this.Fields.ElementAt(i).Name)).Append(" = ");
				if (this.Fields.ElementAt(i).Value.IsParameter())
				{
					stringBuilder.Append(this.Fields.ElementAt(i).Value.FormatParameter(formatter));
				}
				else
				{
					stringBuilder.Append(SqlTokenizer.FormatToken(this.Fields.ElementAt(i).Value, formatter));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
