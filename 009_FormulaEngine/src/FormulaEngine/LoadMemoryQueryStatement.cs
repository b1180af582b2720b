/*
 * Holds the single text argument of a LOADMEMORYQUERY command, which is read by PeekText and
 * written back as a quoted string literal.
 */
namespace FormulaEngine
{
	public class LoadMemoryQueryStatement : ColumnsRequest
	{
		public string Name;

		public LoadMemoryQueryStatement()
		{
		}

		public LoadMemoryQueryStatement(SqlTokenizer tokenizer)
		{
			// The command takes exactly this one argument; ExpectEnd rejects anything after it.
			this.Name = tokenizer.PeekText();
			this.ExpectEnd(tokenizer);
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			return "LOADMEMORYQUERY " + SqlTokenizer.FormatToken(new ColumnSpec(this.Name, ValueKind.String), formatter);
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			return new LoadMemoryQueryStatement { Name = this.Name };
		}
	}
}
