/*
 * Represents a SQL function call whose Arguments hold nested FunctionCall, ColumnMapping or
 * ColumnSpec items, and renders it back to SQL text. ToSql recurses into nested calls and treats
 * CAST specially, as an operand, a type and a size. GetOperands and BuildAlias walk the same
 * argument list but use only the column and call items. BuildAlias turns them into an
 * identifier-safe alias through Sanitize.
 */
namespace FormulaEngine
{
	public class FunctionCall : ColumnMapping
	{
		/// <summary>
		/// For CAST this list holds exactly three items: the operand, the type name and the size
		/// text.
		/// </summary>
		public ObjectList3 Arguments = new ObjectList3();

		/// <summary>
		/// Each ToSql call on this instance reuses this builder. A nested call writes into its own
		/// instance's builder.
		/// </summary>
		private TextBuilder builder = new TextBuilder();

		public FunctionCall(string name) : base(name)
		{
			this.Role = ColumnRole.Function;
		}

		public override ColumnMapping Clone()
		{
			FunctionCall copy = new FunctionCall(string.Empty);
			copy.Table = this.Table;
			copy.Name = this.Name;
			copy.Alias = this.Alias;
			copy.Value = this.Value;
			copy.Arguments = new ObjectList3(this.Arguments);
			copy.Role = ColumnRole.Function;
			return copy;
		}

		public string ToSql()
		{
			// Clears the output of the previous call on this instance before writing.
			this.builder.Truncate(0);
			this.builder.Append(this.Name);
			this.builder.Append("(");
			// CAST is matched case-insensitively and is rendered as CAST(operand AS type(size)).
			// For example, the items x, VARCHAR and 20 give CAST(x AS VARCHAR(20)).
			if (TextHelper.EqualsIgnoreCase(this.Name, "CAST") == true)
			{
				ColumnMapping column = (ColumnMapping)this.Arguments.GetItem(0);
				if (column is FunctionCall)
				{
					this.builder.Append(((FunctionCall)column).ToSql());
				}
				else
				{
					this.builder.Append(column.Name);
				}
				this.builder.Append(" AS ").Append(this.Arguments.GetItem(1));
				// A size of "-1" means no size, so CAST(x AS INT) gets no parentheses.
				if (!this.Arguments.GetItem(2).Equals("-1"))
				{
					this.builder.Append("(").Append(this.Arguments.GetItem(2)).Append(")");
				}
			}
			else
			{
				for (int i = 0; i < this.Arguments.CountItems(); i++)
				{
					if (i > 0)
					{
						this.builder.Append(",");
					}
					object obj = this.Arguments.GetItem(i);
					if (obj is FunctionCall)
					{
						FunctionCall function = (FunctionCall)obj;
						this.builder.Append(function.ToSql());
					}
					else
					{
						// For a plain column, only its Name is written; its Table and Alias are
						// not.
						if (obj is ColumnMapping)
						{
							ColumnMapping column2 = (ColumnMapping)obj;
							this.builder.Append(column2.Name);
						}
						else
						{
							// Any item that is neither a call nor a column is treated as a
							// ColumnSpec. A String literal is wrapped in single quotes, a Keyword
							// is written as is, and a quoted identifier is wrapped in double
							// quotes.
							ColumnSpec token = (ColumnSpec)obj;
							if (token.Kind == ValueKind.String)
							{
								this.builder.Append("'" + token.Text + "'");
							}
							else
							{
								if (token.Kind == ValueKind.Keyword)
								{
									this.builder.Append(token.Text);
								}
								else
								{
									if (token.IsQuoted == true)
									{
										this.builder.Append("\"" + token.Text + "\"");
									}
									else
									{
										this.builder.Append(token.Text);
									}
								}
							}
						}
					}
				}
			}
			this.builder.Append(")");
			return this.builder.Text();
		}

		/// <summary>
		/// Keeps only ColumnMapping items. Nested FunctionCalls count as operands because they
		/// derive from ColumnMapping, while ColumnSpec literals are skipped.
		/// </summary>
		public ListWrapper<ColumnMapping> GetOperands()
		{
			ListWrapper<ColumnMapping> list = new ListWrapper<ColumnMapping>();
			foreach (System.Object current in this.Arguments)
			{
				if (current is ColumnMapping)
				{
					list.Add((ColumnMapping)current);
				}
			}
			return list;
		}

		/// <summary>
		/// Joins the function name with each column or nested-call argument using '_', skips
		/// literals, then sanitizes the result. For example, SUM with a column price gives
		/// SUM_price. COUNT with a column named * gives "COUNT_*", which is sanitized to COUNT_.
		/// </summary>
		public static string BuildAlias(FunctionCall function)
		{
			TextBuilder text = new TextBuilder();
			text.Append(function.Name);
			for (int i = 0; i < function.Arguments.CountItems(); i++)
			{
				object obj = function.Arguments.GetItem(i);
				if (obj is FunctionCall)
				{
					text.Append("_" + FunctionCall.BuildAlias((FunctionCall)obj));
				}
				else
				{
					if (obj is ColumnMapping)
					{
						ColumnMapping column = (ColumnMapping)obj;
						text.Append("_" + column.Name);
					}
				}
			}
			return FunctionCall.Sanitize(text.Text());
		}

		/// <summary>
		/// Keeps ASCII letters and digits and collapses each run of other characters into a single
		/// '_'. Null or empty input is returned unchanged.
		/// </summary>
		private static string Sanitize(string value)
		{
			if (value == null || value.Length == 0)
			{
				return value;
			}
			TextBuilder text = new TextBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
				{
					text.Append(c);
				}
				else
				{
					if (text.GetLength() <= 0 || !(text.GetCharAt(text.GetLength() - 1) == '_'))
					{
						text.Append("_");
					}
				}
			}
			return text.Text();
		}
	}
}
