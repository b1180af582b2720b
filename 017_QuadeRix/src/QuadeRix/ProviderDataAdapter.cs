namespace QuadeRix
{
    using System;
    using System.Data.Common;

    /// <summary>
    /// Data adapter of the SQLite provider that ProviderFactory hands out; a ProviderCommandBuilder
    /// hears its row updates.
    /// </summary>
    internal sealed class ProviderDataAdapter : DbDataAdapter
    {
        internal event EventHandler<System.Data.Common.RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(System.Data.Common.RowUpdatingEventArgs value)
        {
            EventHandler<System.Data.Common.RowUpdatingEventArgs> handler = RowUpdating;
            if (handler != null)
            {
                handler(this, value);
            }
        }
    }
}
