/*
 * Pairs a table name with its TableSchema so that code can pass both together.
 */
namespace FormulaEngine
{
	public class TableReference
	{
		public string Name;
		public TableSchema Schema;

		public TableReference(string name, TableSchema schema)
		{
			this.Name = name;
			this.Schema = schema;
		}
	}
}
