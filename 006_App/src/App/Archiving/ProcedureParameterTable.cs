/*
 * Defines the typed, initially empty table that GetProcedureParameters passes to QueryTable; its
 * seven column names match that query's SELECT aliases, and DataType and ProviderType are declared
 * as Type columns.
 */
using System;
using System.Data.Common;
using System.Data;

namespace App.Archiving
{
	/// <summary>
	/// Schema table for procedure parameters.
	/// </summary>
	internal sealed class ProcedureParameterTable : DataTable
	{
		public ProcedureParameterTable()
		{
			// Set the column definitions
			this.Columns.Add(new DataColumn("ProcedureName", typeof(string)));
			this.Columns.Add(new DataColumn("ParameterName", typeof(string)));
			this.Columns.Add(new DataColumn("Ordinal", typeof(int)));
			this.Columns.Add(new DataColumn("Mode", typeof(string)));
			this.Columns.Add(new DataColumn("DataType", typeof(Type)));
			this.Columns.Add(new DataColumn("ProviderType", typeof(Type)));
			this.Columns.Add(new DataColumn("Description", typeof(string)));
		}
	}
}
