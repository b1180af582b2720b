/*
 * Holds the single text argument of a METAQUERY command, which is read by PeekText and written
 * back as a quoted string literal.
 */
using System;

namespace FormulaEngine
{
	public class MetaQueryStatement : ColumnsRequest
	{
		public string Query;

		public MetaQueryStatement()
		{
		}

		public MetaQueryStatement(SqlTokenizer tokenizer)
		{
			// This one argument is the whole command; ExpectEnd rejects anything after it.
			this.Query = tokenizer.PeekText();
			this.ExpectEnd(tokenizer);
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			return "METAQUERY " + SqlTokenizer.FormatToken(new ColumnSpec(this.Query, ValueKind.String), formatter);
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			return new MetaQueryStatement { Query = this.Query };
		}
	}
}
