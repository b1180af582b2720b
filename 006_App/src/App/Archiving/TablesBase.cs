using System;
using System.Data;
using System.Data.RSSBus.Excel;
using MelmeTro;

namespace App.Archiving
{
	/// <summary>
	/// The table listing of the provider's operations (excelado:GetTables): the sys_tables rows of
	/// the workbook the connection string names, narrowed by tablename; the form of 009's
	/// GetTablesOperation, on the provider's own connection.
	/// </summary>
	public class TablesBase : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Gets the table descriptors.'>" + "<input name='connectionobject' desc='The connection string used to initialize a connection.' req='true'/>" + "<input name='tablename' desc='The tablename used to narrow the results.'/>" + "<output name='*:*' desc='The table descriptors.'/>" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			SystemTableReader.Push(context, "adoGetTables", "Unable to get table meta-data. Error: ", "sys_tables", context.GetInput("tablename"));
		}
	}

	/// <summary>
	/// The column listing of the provider's operations (excelado:GetTableColumns): the
	/// sys_tablecolumns rows of query:table; the form of 009's GetTableColumnsOperation.
	/// </summary>
	public class TableColumnsBase : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Gets the column descriptor for the table specified.'>" + "<input name='connectionobject' desc='The connection string used to initialize a connection.' req='true'/>" + "<input name='query:table' desc='The table for which to list columns.' req='true'/>" + "<output name='*:*' desc='The data from sys_tablecolumns.'/>" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			SystemTableReader.Push(context, "adoGetTableColumns", "Unable to get table columns. ", "sys_tablecolumns", context.GetInput("query:table"));
		}
	}

	internal static class SystemTableReader
	{
		/// <summary>
		/// Pushes one item a row of the catalog table, its columns as attributes; a failure comes as
		/// the operation's error.
		/// </summary>
		public static void Push(RSBContext context, string code, string message, string table, string name)
		{
			DataTable rows = new DataTable();
			try
			{
				using (ExcelConnection connection = new ExcelConnection(context.GetInput("connectionobject")))
				{
					connection.Open();
					ExcelCommand command = connection.CreateCommand();
					command.CommandText = "SELECT * FROM " + table + (string.IsNullOrEmpty(name) ? "" : " WHERE TableName = @name");
					if (!string.IsNullOrEmpty(name))
						command.Parameters.AddWithValue("@name", name);
					new ExcelDataAdapter(command).Fill(rows);
				}
			}
			catch (Exception ex)
			{
				throw new RSBException(code, message + ex.Message);
			}
			foreach (DataRow row in rows.Rows)
			{
				foreach (DataColumn column in rows.Columns)
					context.SetOutput(column.ColumnName.ToLowerInvariant(), Convert.ToString(row[column]));
				context.PushItem();
			}
		}
	}
}
