/*
 * Defines the fixed seven-column layout that procedure parameter metadata is loaded into: names,
 * Mode and Description as text, Ordinal as int, and DataType and ProviderType as System.Type
 * values.
 */
namespace App.Metadata
{
    using System;
    using System.Data;

    internal sealed class ProcedureParameterTable : DataTable
    {
        public ProcedureParameterTable()
        {
            Columns.Add(new DataColumn("ProcedureName", typeof(string)));
            Columns.Add(new DataColumn("ParameterName", typeof(string)));
            Columns.Add(new DataColumn("Ordinal", typeof(int)));
            Columns.Add(new DataColumn("Mode", typeof(string)));
            Columns.Add(new DataColumn("DataType", typeof(Type)));
            Columns.Add(new DataColumn("ProviderType", typeof(Type)));
            Columns.Add(new DataColumn("Description", typeof(string)));
        }
    }
}
