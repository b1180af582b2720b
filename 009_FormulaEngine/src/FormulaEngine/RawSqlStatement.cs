/*
 * Holds a SQL string verbatim; BuildSql returns it unchanged and ignores the formatter, so no
 * dialect quoting is applied.
 */
namespace FormulaEngine
{
	public class RawSqlStatement : ColumnsRequest
	{
		public RawSqlStatement(string text)
		{
			this.text = text;
		}

		public string GetText()
		{
			string result = this.text;
			return result;
		}

		public override string BuildSql(SqlNameFormatter formatter)
		{
			string result = this.text;
			return result;
		}

		internal string text;
	}
}
