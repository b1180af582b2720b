/*
 * Plain field holder for one column's name, source, alias and completeness flag.
 */
using System.Data.Common;
using System.Data.OleDb;
using MelmeTro;

namespace App.Metadata
{
internal sealed class ColumnSpec2
{
        public string Name;
        public string Source;
        public string Alias;
        public bool IsComplete;
}
}
