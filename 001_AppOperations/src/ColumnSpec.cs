/*
 * One parsed column selection entry: name, source name and ColumnKind.
 */
namespace App.Operations
{
    class ColumnSpec
    {
        public string Name;
        public string SourceName;
        public ColumnKind Kind;
    }
}
