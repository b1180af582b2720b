/*
 * Plain data holder pairing a label and a key with a column definition and the QueryItem it came
 * from.
 */
namespace App.Archiving
{
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal sealed class ItemInfo
	{
		public string Label;

		public string Key;

		public TableDefinition2 Columns;

		public QueryItem Source;

		public ItemInfo()
		{
		}
	}
}
