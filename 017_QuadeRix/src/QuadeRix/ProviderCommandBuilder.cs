namespace QuadeRix
{
    using System;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Command builder of the SQLite provider that ProviderFactory hands out: SQLite takes named
    /// parameters written as @name.
    /// </summary>
    internal sealed class ProviderCommandBuilder : DbCommandBuilder
    {
        public ProviderCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override string GetParameterName(int parameterOrdinal)
        {
            return "@param" + parameterOrdinal;
        }

        protected override string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return GetParameterName(parameterOrdinal);
        }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            ProviderDataAdapter provider = adapter as ProviderDataAdapter;
            if (provider == null)
            {
                return;
            }
            if (adapter == DataAdapter)
            {
                provider.RowUpdating -= OnRowUpdating;
            }
            else
            {
                provider.RowUpdating += OnRowUpdating;
            }
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }
}
