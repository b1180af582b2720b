/*
 * Holds one selected output column: its name, an optional alias and an optional condition
 * expression.
 */
namespace FormulaEngine
{
	public class SelectColumn
	{
		public string Name = string.Empty;
		public string Alias = string.Empty;
		public Condition Expression = null;

		public SelectColumn()
		{
		}
	}
}
