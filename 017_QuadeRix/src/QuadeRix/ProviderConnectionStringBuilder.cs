namespace QuadeRix
{
    using System.Data.Common;

    /// <summary>
    /// Connection string builder of the SQLite provider that ProviderFactory hands out.
    /// </summary>
    internal sealed class ProviderConnectionStringBuilder : DbConnectionStringBuilder
    {
    }
}
