/*
 * Pairs a source column item with the item used as its alias, and takes part in rendering as an
 * IHandler.
 */
namespace App.Data.Sql
{
    internal sealed class TableReference : IHandler
    {
        public ColumnItem Source;
        public ColumnItem Alias;

        public TableReference(ColumnItem source, ColumnItem alias)
        {
            Source = source;
            Alias = alias;
        }

        public void Handle(IndentedWriter writer, HandlerContext context)
        {
        }
    }
}
