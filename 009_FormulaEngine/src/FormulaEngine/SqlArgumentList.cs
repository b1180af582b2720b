/*
 * Collects value tokens and renders them as one parenthesized list with items joined by commas and
 * no spaces, such as (1,'a').
 */
using System.Collections.Generic;
using System.Text;

namespace FormulaEngine
{
	/// <summary>
	/// Parenthesized value list; quoted items are wrapped in single quotes with inner quotes
	/// doubled.
	/// </summary>
	internal class SqlArgumentList : ColumnSpec
	{
		public SqlArgumentList() : base("", ValueKind.List)
		{
		}

		public void Add(ColumnSpec value)
		{
			this.items.Add(value);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("(");
			for (int i = 0; i < this.items.GetCount(); i++)
			{
				ColumnSpec item = this.items.ElementAt(i);
				if (i > 0)
				{
					stringBuilder.Append(",");
				}
				if (item.IsQuoted)
				{
					// start points just past the opening quote appended next, so the Replace
					// covers only this item's text and not that quote or earlier items. O'Brien
					// becomes 'O''Brien'.
					int start = stringBuilder.Length + 1;
					stringBuilder.Append("'").Append(item.Value);
					stringBuilder.Replace("'", "''", start, stringBuilder.Length - start);
					stringBuilder.Append("'");
				}
				else
				{
					stringBuilder.Append(item.Value);
				}
			}
			stringBuilder.Append(")");
			string result = stringBuilder.ToString();
			return result;
		}

		private ListWrapper<ColumnSpec> items = new ListWrapper<ColumnSpec>();
	}
}
