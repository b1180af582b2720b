namespace System.Data.RSSBus.Excel
{
	using System;
	using System.Data;
	using System.Data.Common;

	public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);

	/// <summary>
	/// Fills a DataSet through an ExcelCommand and writes changed rows back through the commands
	/// that ExcelCommandBuilder makes; the builder listens to RowUpdating.
	/// </summary>
	public class ExcelDataAdapter : DbDataAdapter, IDbDataAdapter
	{
		public event RowUpdatingEventHandler RowUpdating;

		public ExcelDataAdapter()
		{
		}

		public ExcelDataAdapter(ExcelCommand selectCommand)
		{
			SelectCommand = selectCommand;
		}

		public ExcelDataAdapter(string selectCommandText, ExcelConnection connection)
			: this(new ExcelCommand(selectCommandText, connection))
		{
		}

		public new ExcelCommand SelectCommand
		{
			get { return (ExcelCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new ExcelCommand InsertCommand
		{
			get { return (ExcelCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new ExcelCommand UpdateCommand
		{
			get { return (ExcelCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		public new ExcelCommand DeleteCommand
		{
			get { return (ExcelCommand)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (RowUpdating != null)
				RowUpdating(this, value);
		}
	}
}
