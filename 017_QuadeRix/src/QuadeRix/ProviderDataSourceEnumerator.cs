namespace QuadeRix
{
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Data source enumerator of the SQLite provider: SQLite has no servers to list, so the table
    /// stays empty (ProviderFactory.CanCreateDataSourceEnumerator says false).
    /// </summary>
    internal sealed class ProviderDataSourceEnumerator : DbDataSourceEnumerator
    {
        public override DataTable GetDataSources()
        {
            DataTable table = new DataTable("DataSources");
            table.Columns.Add("ServerName", typeof(string));
            table.Columns.Add("InstanceName", typeof(string));
            table.Columns.Add("IsClustered", typeof(bool));
            table.Columns.Add("Version", typeof(string));
            return table;
        }
    }
}
