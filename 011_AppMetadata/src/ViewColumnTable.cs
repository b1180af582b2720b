/*
 * A SchemaTable with no additions: same columns, key and defaults.
 */
namespace App.Metadata
{
    internal sealed class ViewColumnTable : SchemaTable
    {
        public ViewColumnTable()
        {
        }
    }
}
