/*
 * Represents a function-kind column whose argument list holds nested calls, column entries or raw
 * tokens. ToSql renders it recursively into SQL text, with CAST handled specially. GetOperands and
 * BuildKeyName walk the same argument list to collect column operands or build a joined key
 * string.
 */
using System;

namespace SqliteOpsx
{
	public class FunctionCall : ColumnAssignment
	{
		public ArgumentList Arguments = new ArgumentList();
		/// <summary>
		/// Each instance reuses its own buffer. ToSql clears it first, and a nested call writes
		/// into its own buffer, so recursion does not overwrite the outer text.
		/// </summary>
		private SqlBuilder buffer = new SqlBuilder();

		public FunctionCall(string val)
			: base(val)
		{
			Kind = ColumnKind.Function;
		}

		public override ColumnAssignment Clone()
		{
			FunctionCall copy = new FunctionCall("");
			copy.TableName = TableName;
			copy.Name = Name;
			copy.Alias = Alias;
			copy.Value = Value;
			copy.Arguments = new ArgumentList(Arguments);
			copy.Kind = ColumnKind.Function;
			return copy;
		}

		public string ToSql()
		{
			buffer.SetLength(0);
			buffer.Append(Name);
			buffer.Append("(");

			// CAST reads three items: the operand, the type and a length. For example, x, VARCHAR
			// and 10 give "CAST(x AS VARCHAR(10))". When the third item equals the string "-1", no
			// length is written.
			if (KeywordComparer.Matches(Name, "CAST"))
			{
				ColumnAssignment first = (ColumnAssignment)Arguments.GetItem(0);

				if (first is FunctionCall)
					buffer.Append(((FunctionCall)first).ToSql());
				else
					buffer.Append(first.Name);

				buffer.Append(" AS ").Append(Arguments.GetItem(1));

				if (!Equals(Arguments.GetItem(2), "-1"))
					buffer.Append("(").Append(Arguments.GetItem(2)).Append(")");
			}
			else
			{
				for (int i = 0; i < Arguments.GetCount(); i++)
				{
					if (i > 0)
						buffer.Append(",");

					object e = Arguments.GetItem(i);

					if (e is FunctionCall)
					{
						buffer.Append(((FunctionCall)e).ToSql());
					}
					else if (e is ColumnAssignment)
					{
						buffer.Append(((ColumnAssignment)e).Name);
					}
					else
					{
						Token token = (Token)e;

						// String tokens are wrapped in single quotes and quoted identifiers in
						// double quotes. Keywords and other tokens are written as they are.
						if (token.Kind == TokenKind.String)
							buffer.Append("'" + token.Text + "'");
						else if (token.Kind == TokenKind.Keyword)
							buffer.Append(token.Text);
						else if (token.IsQuoted)
							buffer.Append("\"" + token.Text + "\"");
						else
							buffer.Append(token.Text);
					}
				}
			}

			buffer.Append(")");
			return buffer.ToString();
		}

		public ItemList<ColumnAssignment> GetOperands()
		{
			ItemList<ColumnAssignment> operands = new ItemList<ColumnAssignment>();

			foreach (object e in Arguments)
			{
				// Nested FunctionCall items also qualify, since FunctionCall is a
				// ColumnAssignment. Raw tokens are skipped.
				if (e is ColumnAssignment)
					operands.Add((ColumnAssignment)e);
			}

			return operands;
		}

		/// <summary>
		/// Joins the names with underscores, recursing into nested calls and skipping raw tokens.
		/// For example, UPPER(TRIM(name)) gives "UPPER_TRIM_name", and ROUND(x, 2) gives "ROUND_x".
		/// </summary>
		public static string BuildKeyName(FunctionCall call)
		{
			SqlBuilder sb = new SqlBuilder();
			sb.Append(call.Name);

			for (int i = 0; i < call.Arguments.GetCount(); i++)
			{
				object e = call.Arguments.GetItem(i);

				if (e is FunctionCall)
					sb.Append("_" + BuildKeyName((FunctionCall)e));
				else if (e is ColumnAssignment)
					sb.Append("_" + ((ColumnAssignment)e).Name);
			}

			return sb.ToString();
		}
	}
}
