/*
 * Holds four public fields describing one column and has no behaviour of its own.
 */
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine {
    internal sealed class ColumnInfo {
        public string Name;

        public string Caption;

        public string DataType;

        public bool IsKey;
    }
}
