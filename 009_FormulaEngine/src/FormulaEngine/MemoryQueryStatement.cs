/*
 * Holds a MEMORYQUERY command: a table name read as an identifier and one parameter text read by
 * PeekText.
 */
using System;

namespace FormulaEngine
{
	public class MemoryQueryStatement : ColumnsRequest
	{
		public string Parameter;

		public MemoryQueryStatement()
		{
		}

		public MemoryQueryStatement(string tableName, string parameter)
		{
			this.TableName = tableName;
			this.Parameter = parameter;
		}

		public MemoryQueryStatement(SqlTokenizer tokenizer)
		{
			this.TableName = tokenizer.ExpectIdentifier().Text;
			this.Parameter = tokenizer.PeekText();
			this.ExpectEnd(tokenizer);
		}

		public override string ToSql(SqlNameFormatter formatter)
		{
			// The table is written as an identifier and the parameter as a quoted string,
			// mirroring how the tokenizer constructor reads them.
			return "MEMORYQUERY " + SqlTokenizer.FormatToken(new ColumnSpec(this.TableName, ValueKind.Identifier), formatter) + " " + SqlTokenizer.FormatToken(new ColumnSpec(this.Parameter, ValueKind.String), formatter);
		}

		protected internal override ColumnsRequest CloneEmpty()
		{
			// The empty clone keeps both values, since they are the only state this statement
			// sets.
			return new MemoryQueryStatement(this.TableName, this.Parameter);
		}
	}
}
